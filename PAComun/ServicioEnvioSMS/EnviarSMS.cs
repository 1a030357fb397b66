using PGNucleo;

namespace PAComun.ServicioEnvioSMS
{
    /// <summary>Asks the SMS service (022) to send a text to a number.</summary>
    public class EnviarSMS : PGEvento
    {
        public string NumeroDestino { get; set; }

        public string GuidAlarma { get; set; }

        public string Texto { get; set; }

        public TipoSMS Tipo { get; set; }

        /// <summary>Flash: shown at once on the phone's screen (PDU data coding 0x10).</summary>
        public enum TipoSMS
        {
            Normal,
            Alarma,
            Flash
        }
    }
}
