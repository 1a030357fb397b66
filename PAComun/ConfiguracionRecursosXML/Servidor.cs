namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>Configuration of a presence server resource: the kind of presence it records ("RFIDFichaje"...).</summary>
    public partial class Servidor : ConfiguracionRecursoXML
    {
        public string TipoPresencia { get; set; }
    }
}
