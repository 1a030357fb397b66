using System.Collections.Generic;
using PGNucleo;

namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>What the telephony service keeps of an NX0015 board: its SIP account, and its parameter table as read
    /// from the board (Configuracion, the form XML; Params, the values; Enums, the value lists).</summary>
    public partial class NX0015
    {
        public string Telefono { get; set; }
        public string ServidorSIP { get; set; }
        public string PasswordSIP { get; set; }
        public string Configuracion { get; set; }
        public List<Protocolo.Configuracion.ParConfig> Params { get; set; } = new List<Protocolo.Configuracion.ParConfig>();
        public List<ParamEnum> Enums { get; set; } = new List<ParamEnum>();
        /// <summary>The board's parameters are to be read again at its next connection.</summary>
        public bool LeerConfiguracionDeTerminal { get; set; }
    }
}

namespace PAComun
{
    /// <summary>One enumeration of an NX0015 board's parameter table (TER_Enums): its ID and its values for a combo.</summary>
    public class ParamEnum
    {
        public int IDEnum { get; set; }
        public List<ParCombo> Valores { get; set; }
    }
}
