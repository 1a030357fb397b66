namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>Configuration of an NX0173 corridor light (with display) on a terminal's bus.</summary>
    public partial class Luz_Pasillo_NX0173 : ConfiguracionRecursoXML
    {
        public int ModuloBus { get; set; }
        public int Luminosidad { get; set; }
        public bool AvisoAcustico { get; set; }
        public bool MostrarEstadoGlobal { get; set; }
        public bool MostrarEstadoOtrosTerminales { get; set; }
    }
}
