using System;
using PGNucleo;

namespace PAComun.ServicioContratas
{
    /// <summary>
    /// Configuration of the contractors' service (part 019): hour of the daily digest, its options, the purge of
    /// expired documents and the SMTP server that sends the mails.
    /// </summary>
    public class ConfiguracionServicioContratas : PGConfiguracion
    {
        /// <summary>Hour (0-23) from which the daily digest is sent.</summary>
        public int HoraNotificacion { get; set; } = 8;

        /// <summary>When the last digest was sent.</summary>
        public DateTime? FechaUltimaNotificacion { get; set; }

        /// <summary>Also tells the administrators how many documents wait for validation.</summary>
        public bool EnviarCorreoAdmin { get; set; }

        /// <summary>Each error, rejection or expiry is mailed only once.</summary>
        public bool NotificacionUnica { get; set; }

        /// <summary>Name of the company that owns the portal, as the mails show it.</summary>
        public string NombreEmpresa { get; set; } = "";

        /// <summary>Months after their expiry when documents are deleted; 0 keeps them all.</summary>
        public int BorrarDocumentosTrasMeses { get; set; }

        /// <summary>Login of the SMTP server, also the sender's address.</summary>
        public string SmtpUser { get; set; } = "";

        public string SmtpPass { get; set; } = "";

        public string SmtpHost { get; set; } = "";

        public int SmtpPort { get; set; } = 25;

        public bool SmtpSSL { get; set; }
    }
}
