namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>An NX0360 door controller on a RoamAlert bus (part 035): door sensor, auxiliary light and bypass input.</summary>
    public partial class NX0360 : DispositivoRoamAlert
    {
        public bool UtilizarSensorPuerta { get; set; }
        public int EntradaSensorPuerta { get; set; }
        public bool ActivarLuzAuxiliar { get; set; }
        public int SalidaLuzAuxiliar { get; set; }
        public bool UtilizarBypass { get; set; }
        public int EntradaBypass { get; set; }
        public int SegundosBypass { get; set; }
    }
}
