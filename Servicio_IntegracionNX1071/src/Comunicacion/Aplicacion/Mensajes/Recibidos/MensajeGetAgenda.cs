/*
 * Answers a console's agenda-configuration request by building a MensajeAgenda from every agenda
 * in the repository and sending it back to the same console.
 */
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeAgenda;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.Shared;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Recibidos
{
    class MensajeGetAgenda : MensajeRecibido
    {
        public override void ProcesarMensaje(Consola consola, InterfacesServicio repoServicio)
        {
            // GetAll is read at the moment the request arrives.
            MensajeAgenda mensajeAgenda = new MensajeAgenda(repoServicio.RepoAgendas.GetAll());

            //Envía la respuesta
            consola.EnviarMensaje(mensajeAgenda);
        }
    }
}
