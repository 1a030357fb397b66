using System;

namespace PAComun.ConfiguracionRecursosXML
{
    public partial class ConfiguracionTerminalFenbenia
    {
        /// <summary>What the terminal's built-in card reader does.</summary>
        public Lector_RFID_Fenbenia.AccionTarjeta AccionTarjeteroInterno { get; set; }

        /// <summary>Incidence type (PREA_TipoIncidencia) of the clock-ins at the terminal's reader.</summary>
        public int? AccionPresencia { get; set; }

        /// <summary>The access output the reader opens: module (128 and up: expansion), output (from 1) and pulses.</summary>
        public int? ModuloDestinoCA { get; set; }
        public int? SalidaModuloCA { get; set; }
        public int? NumeroPulsos { get; set; }
        public double? DuracionPulso { get; set; }

        /// <summary>Temperature alarms, between TempMin and TempMax (°C).</summary>
        public bool GenerarAlarmasTemperatura { get; set; }
        public double TempMin { get; set; }
        public double TempMax { get; set; }

        /// <summary>When the night mode starts and ends (time of day).</summary>
        public DateTime InicioNoche { get; set; }
        public DateTime FinNoche { get; set; }

        public int GetHoraInicioNoche() => InicioNoche.Hour;
        public int GetMinutoInicioNoche() => InicioNoche.Minute;
        public int GetHoraFinNoche() => FinNoche.Hour;
        public int GetMinutoFinNoche() => FinNoche.Minute;
    }
}
