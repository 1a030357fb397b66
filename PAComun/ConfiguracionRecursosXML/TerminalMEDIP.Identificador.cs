namespace PAComun.ConfiguracionRecursosXML
{
    public partial class TerminalMEDIP
    {
        /// <summary>The bed's identifier (IDCama) by which the Dravavio gateway names the terminal.</summary>
        public string Identificador { get; set; }
    }
}
