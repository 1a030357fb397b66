using System.Xml.Serialization;

namespace PGNucleo.Clases.Eventos.PGDestino
{
    /// <summary>Who a user event (Eventos.PGEventoUsuario) is for.</summary>
    [XmlInclude(typeof(PGDestino_Todos)), XmlInclude(typeof(PGDestino_Usuario)), XmlInclude(typeof(PGDestino_Perfil)),
     XmlInclude(typeof(PGDestino_PCCliente)), XmlInclude(typeof(PGDestino_IP))]
    public abstract class PGDestino
    {
    }

    /// <summary>Every connected client.</summary>
    public class PGDestino_Todos : PGDestino
    {
    }

    /// <summary>The clients where that user is logged in.</summary>
    public class PGDestino_Usuario : PGDestino
    {
        public int IDUsuario { get; set; }

        public PGDestino_Usuario() { }

        public PGDestino_Usuario(int idUsuario) { IDUsuario = idUsuario; }
    }

    /// <summary>The clients of users with that profile.</summary>
    public class PGDestino_Perfil : PGDestino
    {
        public int IDPerfil { get; set; }

        public PGDestino_Perfil() { }

        public PGDestino_Perfil(int idPerfil) { IDPerfil = idPerfil; }
    }

    /// <summary>The client PC registered as that resource.</summary>
    public class PGDestino_PCCliente : PGDestino
    {
        public int IDPCCliente { get; set; }

        public PGDestino_PCCliente() { }

        public PGDestino_PCCliente(int idPCCliente) { IDPCCliente = idPCCliente; }
    }

    /// <summary>The client at that address.</summary>
    public class PGDestino_IP : PGDestino
    {
        public string Direccion { get; set; }

        public PGDestino_IP() { }

        public PGDestino_IP(string direccion) { Direccion = direccion; }
    }
}
