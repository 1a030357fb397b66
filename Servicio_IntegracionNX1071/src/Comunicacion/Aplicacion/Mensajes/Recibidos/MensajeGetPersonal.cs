/*
 * Handles a console's request for the personnel list. ProcesarMensaje builds the full
 * MensajeListaEmpleados from the employee and employee type repositories and sends it to the same
 * console, logging the request and the send.
 */
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaEmpleados;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.Shared;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Recibidos
{
    public class MensajeGetPersonal : MensajeRecibido
    {
        public override void ProcesarMensaje(Consola consola, InterfacesServicio repoServicio)
        {
            repoServicio.LogEventos.MensajeInformacion(consola.DireccionIP, consola.DireccionMAC, "Recibida petición de actualizar la lista de personal en la consola", "0x000915");
            // An employee with an unmapped type makes this constructor throw, and nothing here
            // catches it, so nothing is sent.
            MensajeListaEmpleados mensaje = new MensajeListaEmpleados(repoServicio.RepoEmpleados, repoServicio.RepoTipoEmpleados);

            repoServicio.LogEventos.MensajeInformacion(consola.DireccionIP, consola.DireccionMAC, "Actualizando lista de personal en la consola", "0x000824");
            consola.EnviarMensaje(mensaje);
        }
    }
}
