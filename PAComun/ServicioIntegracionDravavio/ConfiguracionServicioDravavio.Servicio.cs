using System.Collections.Generic;
using PGNucleo;

namespace PAComun.ServicioIntegracionDravavio
{
    /// <summary>What the Dravavio service itself (036) reads of its settings.</summary>
    public partial class ConfiguracionServicioDravavio
    {
        /// <summary>TCP port the gateway connects to.</summary>
        public int Puerto { get; set; } = 10016;

        /// <summary>Profiles (PGT_Usuario_Perfils.IDPerfil) of doctors and of nurses.</summary>
        public List<int> IDsMedico { get; set; } = new List<int>();
        public List<int> IDsEnfermera { get; set; } = new List<int>();

        /// <summary>An alarm from a terminal also goes to the PC client or NX0015 of its zone.</summary>
        public bool AlarmaPorTerminal { get; set; }
    }

    /// <summary>A worker logged in on a MEDIP terminal.</summary>
    public class TrabajadorLogadoEnTerminalMEDIP : PGEvento
    {
        public int IDPersona { get; set; }
        public int IDTerminalMEDIP { get; set; }
        public int? IDZona { get; set; }
    }

    /// <summary>A worker logged out of a MEDIP terminal.</summary>
    public class TrabajadorDeslogadoEnTerminalMEDIP : PGEvento
    {
        public int IDPersona { get; set; }
        public int IDTerminalMEDIP { get; set; }
        public int? IDZona { get; set; }
    }
}
