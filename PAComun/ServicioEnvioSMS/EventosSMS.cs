using System;
using PGNucleo;

namespace PAComun.ServicioEnvioSMS
{
    /// <summary>How an EnviarSMS ended; Referencia is the GUID of that EnviarSMS.</summary>
    public class ResultadoEnvioSMS : PGEvento
    {
        public Guid Referencia { get; set; }

        public TipoResultado Resultado { get; set; }

        public enum TipoResultado
        {
            OK,
            Fallo,
            ModemNoDisponible
        }
    }

    /// <summary>An SMS received by a modem: the sender's number without its country code, and the text.</summary>
    public class SMSRecibido : PGEvento
    {
        public string NumeroOrigen { get; set; }

        public string Texto { get; set; }
    }
}
