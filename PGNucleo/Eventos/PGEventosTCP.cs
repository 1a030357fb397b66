using System.Collections.Generic;
using System.Xml.Serialization;
using PGNucleo;

namespace Eventos
{
    /// <summary>An event that comes from a client PC over TCP: the event server stamps the client's address in Origen.</summary>
    public class PGEventoIP : PGEvento
    {
        public PGDireccionTCP Origen { get; set; }
    }

    /// <summary>A client asks for the database connection string.</summary>
    public class PGEvento_SolicitarConexionBD : PGEventoIP
    {
    }

    /// <summary>The answer to PGEvento_SolicitarConexionBD.</summary>
    public class PGEvento_InformarConexionBD : PGEvento
    {
        public string CadenaConexion { get; set; }
    }

    /// <summary>A client's screen (apartado) opens or closes, with the event classes it wants to receive.</summary>
    public class PGEvento_InformarActivacionApartado : PGEventoIP
    {
        public int IDApartado { get; set; }

        public bool Activo { get; set; }

        public int IDUsuario { get; set; }

        public List<int> Perfiles { get; set; } = new List<int>();

        public int? IDRecurso { get; set; }

        public ListaRecepcionEventos ListaRecepcionEventos { get; set; } = new ListaRecepcionEventos();
    }

    /// <summary>Asks the client gateway to send Evento over TCP to DireccionTCP.</summary>
    public class PGEvento_EnviarEventoTCP : PGEvento
    {
        public PGDireccionTCP DireccionTCP { get; set; }

        [XmlIgnore]
        public PGEvento Evento { get; set; }
    }
}
