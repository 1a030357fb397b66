using PGNucleo;

namespace PAComun.ServicioTelefonia
{
    /// <summary>A call between a handset (ExtensionDECT) and a terminal (ExtensionTerminal, resource IDTerminal) is connected, for the alarm IDAviso.</summary>
    public class ConversacionIniciada : PGEvento
    {
        public string ExtensionDECT { get; set; }
        public string ExtensionTerminal { get; set; }
        public int? IDTerminal { get; set; }
        public int? IDAviso { get; set; }
    }

    /// <summary>That call has ended.</summary>
    public class ConversacionFinalizada : PGEvento
    {
        public string ExtensionDECT { get; set; }
        public string ExtensionTerminal { get; set; }
        public int? IDTerminal { get; set; }
        public int? IDAviso { get; set; }
    }
}
