using System.Xml.Serialization;
using PGNucleo;

namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>Configuration of a terminal reached by phone or IP (the telephony service's -5, -28, -35, -44, -500/-516
    /// resources): its model, its address and what was last read from or programmed into it (ConfiguracionTerminal).</summary>
    public partial class Terminal : Dispositivo_Telefonico
    {
        /// <summary>Terminal models; the values are the types the lines know (ListaTiposConocidos).</summary>
        public enum TipoModeloTerminal
        {
            CenterComM = 1,
            Loomis = 2,
            FENBENIA = 3,
            Fenbenia = FENBENIA,
            Geneva = 4,
            Portero = Geneva,
            ST1200 = 5,
            ST2100 = 6,
            SNT170 = 7,
            SNT260 = 8,
            NX0247 = 9,
            NX0340 = 10,
            Fenbenia_Radio = 11,
            Fenbenia_754 = -28,
            Fenbenia_Telefono = -44
        }

        public TipoModeloTerminal TipoTerminal { get; set; }

        public string IP { get; set; }

        /// <summary>The terminal's state as last read (ConfiguracionTerminalFenbenia, ConfiguracionNX0340…).</summary>
        [XmlElement(typeof(ConfiguracionTerminalFenbenia))]
        [XmlElement(typeof(ConfiguracionNX0340)), XmlElement(typeof(ConfiguracionTerminal1200)), XmlElement(typeof(ConfiguracionTerminal2100))]
        public object ConfiguracionTerminal { get; set; }
    }
}
