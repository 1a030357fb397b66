namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>What was last read from an ST1200 terminal: the minutes since its last reset.</summary>
    public partial class ConfiguracionTerminal1200 : ConfiguracionRecursoXML
    {
        public int NMinutosDesdeReset { get; set; }
    }
}
