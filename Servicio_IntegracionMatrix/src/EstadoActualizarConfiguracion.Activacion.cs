using PAComun;

namespace Servicio_IntegracionMatrix
{
    /// <summary>
    /// Clase donde se almacenan las configuraciones recibidas del concentrador.
    /// </summary>
    partial class EstadoActualizarConfiguracion : EstadoConcentrador
    {
        /// <summary>
        /// Activar reads Concentrador, so the hub passed here must not be null.
        /// </summary>
        public EstadoActualizarConfiguracion(Concentrador concentrador)
        {
            Concentrador = concentrador;
        }

        public override void Activar()
        {
            // Activating this state only records an event keyed by the hub's MAC and IP addresses;
            // it sends nothing to the hub.
            Notificador.Evento(Concentrador.DireccionMAC, Concentrador.DireccionIP, "Se activa la actualización de la configuracion de concentrador");
        }
    }
}
