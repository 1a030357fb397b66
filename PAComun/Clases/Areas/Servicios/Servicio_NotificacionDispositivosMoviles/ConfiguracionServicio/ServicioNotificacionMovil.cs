using PGNucleo;

namespace PAComun.Clases.Areas.Servicios.Servicio_NotificacionDispositivosMoviles.ConfiguracionServicio
{
    /// <summary>Configuration of the mobile notification service (017); part 016 reads how a mobile is notified.</summary>
    public partial class ServicioNotificacionMovil : PGConfiguracion
    {
        /// <summary>How an alarm is shown on a mobile device: with sound, a visual notice, both or neither.</summary>
        public enum TipoNotificacion
        {
            Nada,
            Sonido,
            NotificacionVisual,
            Ambos
        }
    }
}
