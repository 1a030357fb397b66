namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>What a corridor light does on an alarm, on its acceptance and on pending tasks: whether it lights, how
    /// (steady, blinking with TiempoOn/TiempoOff in ms, toggling), how strong (PotenciaLuz*) and, for tasks, its colour.</summary>
    public class ConfiguracionAccionesLuz
    {
        public enum ModoLuz
        {
            On,
            OnOff,
            Toggle
        }

        public enum ModoLuzOn
        {
            On,
            OnOff
        }

        public bool ActivarEnAlarma { get; set; }
        public bool ProgresivoAlarma { get; set; }
        public int PotenciaLuzAlarma { get; set; }
        public ModoLuz ModoLuzAlarma { get; set; }
        public int TiempoOnAlarma { get; set; }
        public int TiempoOffAlarma { get; set; }

        public bool ActivarEnAceptar { get; set; }
        public bool ProgresivoAceptar { get; set; }
        public int PotenciaLuzAceptar { get; set; }
        public ModoLuz ModoLuzAceptar { get; set; }
        public int TiempoOnAceptar { get; set; }
        public int TiempoOffAceptar { get; set; }

        public bool ActivarEnTareas { get; set; }
        public bool ProgresivoTareas { get; set; }
        public int PotenciaLuzTareas { get; set; }
        public int ColorTareas { get; set; }
        public ModoLuzOn ModoLuzTareas { get; set; }
        public int TiempoOnTareas { get; set; }
        public int TiempoOffTareas { get; set; }
    }
}
