namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>Configuration of a latching button: the input it is wired to (Modulo, Posicion), the light it drives
    /// (ModuloLuz, PosicionLuz) and its alarm priority.</summary>
    public partial class Boton_Enclavamiento : ConfiguracionRecursoXML
    {
        public Dispositivo_Cableado.ModuloCableado Modulo { get; set; }
        public int? Posicion { get; set; }
        public Dispositivo_Cableado.ModuloCableado ModuloLuz { get; set; }
        public int? PosicionLuz { get; set; }
        public Dispositivo_Cableado.TipoPrioridadAlarma Prioridad { get; set; }
    }
}
