namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>Configuration of an NX0110 attention button: the input it is wired to.</summary>
    public partial class Boton_Atencion : ConfiguracionRecursoXML
    {
        public Dispositivo_Cableado.ModuloCableado Modulo { get; set; }
        public int? Posicion { get; set; }
    }
}
