namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>Configuration of a Norlador room terminal: a phone device reached at IP.</summary>
    public partial class Terminal_Norlador : Dispositivo_Telefonico
    {
        public string IP { get; set; }
    }
}
