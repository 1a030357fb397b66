namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>What the telephony service last read from, and programmed into, an NX0340 terminal (the same as a
    /// Fenbenia terminal's).</summary>
    public partial class ConfiguracionNX0340 : ConfiguracionTerminalFenbenia
    {
    }
}
