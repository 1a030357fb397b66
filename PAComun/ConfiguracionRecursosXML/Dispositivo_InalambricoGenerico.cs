namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>A wireless device of no fixed kind, shown by the name it is given.</summary>
    public partial class Dispositivo_InalambricoGenerico : Dispositivo_RF
    {
        public string NombreAMostrar { get; set; }
    }
}
