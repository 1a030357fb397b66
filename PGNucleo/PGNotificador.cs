namespace PGNucleo
{
    /// <summary>
    /// Notice to the installation's maintainers about an unexpected situation, sent as an instant message by mail.
    /// No mail account is configured here, so the message goes to the server log.
    /// </summary>
    public class PGNotificador
    {
        public enum TipoNotificacion
        {
            Icono1,
            Icono2,
            Icono3
        }

        public TipoNotificacion Tipo { get; set; }

        public string Cabecera { get; set; }

        public string Cuerpo { get; set; }

        public string ObservacionesUsuario { get; set; }

        public void EnviarMensajeInstantaneoPorMail()
        {
            PGLog.LogInfo("Notificación (" + Tipo + "): " + Cabecera + " " + Cuerpo + " " + ObservacionesUsuario);
        }
    }
}
