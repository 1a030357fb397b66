/*
 * Handles a console's request for the coding reasons. The request carries no data. ProcesarMensaje
 * builds MensajeListaMotivos from the reasons repository and sends it back to the same console,
 * logging the request and the send.
 */
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaMotivos;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.Shared;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Recibidos
{
    public class MensajeGetMotivosCodificacion : MensajeRecibido
    {
        public override void ProcesarMensaje(Consola consola, InterfacesServicio repoServicio)
        {
            repoServicio.LogEventos.MensajeInformacion(consola.DireccionIP, consola.DireccionMAC, "Recibida petición de actualizar los motivos de codificacion en la consola", "0x009E3");
            MensajeListaMotivos mensaje = new MensajeListaMotivos(repoServicio.RepoMotivos);

            repoServicio.LogEventos.MensajeInformacion(consola.DireccionIP, consola.DireccionMAC, "Actualizando lista de motivos en la consola", "0x000810");
            consola.EnviarMensaje(mensaje);
        }
    }
}
