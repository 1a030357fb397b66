namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>What was last read from an ST2100 terminal: the minutes since its last reset.</summary>
    public partial class ConfiguracionTerminal2100 : ConfiguracionRecursoXML
    {
        public int NMinutosDesdeReset { get; set; }
    }
}
