using System;

namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>Configuration of an NX0320 wireless bed sensor (also read for the NX0324 perimeter pull cord): how it
    /// raises its alarm, the minutes out of bed allowed, and up to two time ranges when it is watched.</summary>
    public partial class Sensor_Cama_NX0320 : Dispositivo_RF
    {
        public enum ModoAlarma
        {
            RangoActivo,
            CambioEstado,
            CampoInactivo,
            Programacion,
            Aviso,
            SignoVida
        }

        /// <summary>A time range (only the time of day counts).</summary>
        public struct Rango
        {
            public DateTime? Desde { get; set; }
            public DateTime? Hasta { get; set; }
        }

        public ModoAlarma ModoGeneracionAlarma { get; set; }

        public int MinutosFuera { get; set; }

        public bool AbrirCanalAudio { get; set; }

        public Rango? Rango1 { get; set; }

        public Rango? Rango2 { get; set; }
    }
}
