using System.Collections.Generic;
using PGNucleo;
using PGNucleo.Clases.Eventos.PGDestino;

namespace Eventos
{
    /// <summary>
    /// An event meant for users' client screens: the destinations say whose (users, profiles, PCs, all). While
    /// Mantener is set, the client gateway keeps it alive under IDEventoUsuario until a PGEvento_EliminarEventoUsuario.
    /// </summary>
    public class PGEventoUsuario : PGEvento
    {
        public List<PGDestino> Destinos { get; set; } = new List<PGDestino>();

        public List<PGDestino> Excepciones { get; set; } = new List<PGDestino>();

        public int IDEventoUsuario { get; set; }

        public bool Mantener { get; set; }
    }

    /// <summary>Ends the user event IDEventoUsuario on the clients.</summary>
    public class PGEvento_EliminarEventoUsuario : PGEvento
    {
        public int IDEventoUsuario { get; set; }
    }

    /// <summary>State of the server's services.</summary>
    public class PGEvento_InformacionServicios : PGEvento
    {
        public List<PGInfoServicio> InfoServicios { get; set; } = new List<PGInfoServicio>();
    }

    /// <summary>One service in PGEvento_InformacionServicios.</summary>
    public class PGInfoServicio
    {
        public int IDServicio { get; set; }

        public string Nombre { get; set; }

        public PGServicio.TipoEstadoServicio Estado { get; set; }
    }

    /// <summary>Asks the services to initialise the remote system with a code.</summary>
    public class PGEvento_CodigoInicializacionSistema : PGEvento
    {
        public string Codigo { get; set; }
    }

    /// <summary>Asks a service to raise an exception (diagnostics).</summary>
    public class PGEvento_LanzarExcepcion : PGEvento
    {
    }
}
