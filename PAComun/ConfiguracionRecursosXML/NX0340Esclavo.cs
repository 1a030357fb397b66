namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>Configuration of an NX0340 unit working as a slave on a terminal's bus: the access output it drives
    /// (the terminal's own, Interno, or a module's) and its pulses.</summary>
    public partial class NX0340Esclavo : ConfiguracionRecursoXML
    {
        public enum ModuloCableado
        {
            Interno = 0
        }

        public int ModuloBus { get; set; }
        public ModuloCableado ModuloDestinoCA { get; set; }
        public int SalidaModuloCA { get; set; }
        public double DuracionPulso { get; set; }
        public int NumeroPulsos { get; set; } = 1;
    }
}
