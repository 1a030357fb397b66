using PGNucleo;

namespace PAComun.ServicioEnvioSMS
{
    /// <summary>Asks the SMS service (022) to send a text to a number.</summary>
    public class EnviarSMS : PGEvento
    {
        public string NumeroDestino { get; set; }

        public string Texto { get; set; }
    }
}
