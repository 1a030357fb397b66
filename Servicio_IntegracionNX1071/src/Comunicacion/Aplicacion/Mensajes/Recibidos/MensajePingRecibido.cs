/*
 * Handles a PING from a console by writing a debug line, and only when MostrarMensajesPING is
 * enabled in the service configuration. Nothing is sent back.
 */
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.Shared;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Recibidos
{
    public class MensajePingRecibido : MensajeRecibido
    {
        public override void ProcesarMensaje(Consola consola, InterfacesServicio repoServicio)
        {
            if (repoServicio.GetConfiguracionServicio.MostrarMensajesPING)
                repoServicio.LogEventos.MensajeDebug(consola.DireccionIP, consola.DireccionMAC, "Recibido mensaje PING", "0x000102");
        }
    }
}
