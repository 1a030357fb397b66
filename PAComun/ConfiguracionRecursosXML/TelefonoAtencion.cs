namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>Configuration of an attention phone (resource type -61) hanging from a terminal: its extension.</summary>
    public partial class TelefonoAtencion : ConfiguracionRecursoXML
    {
        public string Extension { get; set; }
    }
}
