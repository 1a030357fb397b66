namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>Configuration of an NX0062 pull cord (knob): the input it is wired to, the light it drives and its alarm
    /// priority.</summary>
    public partial class Tirador_NX0062 : ConfiguracionRecursoXML
    {
        public Dispositivo_Cableado.ModuloCableado Modulo { get; set; }
        public int? Posicion { get; set; }
        public Dispositivo_Cableado.ModuloCableado ModuloLuz { get; set; }
        public int? PosicionLuz { get; set; }
        public Dispositivo_Cableado.TipoPrioridadAlarma Prioridad { get; set; }
    }
}
