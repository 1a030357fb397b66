/*
 * Answers a console's request for employee image hashes: it logs the request, builds a
 * MensajeListaHashImagenesEmpleados from the service interfaces, logs that the update is under way
 * and sends the list to the requesting console.
 */
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaHashImagenesEmpleados;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.Shared;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Recibidos
{
    class MensajeGetHashImagenesEmpleados : MensajeRecibido
    {
        public override void ProcesarMensaje(Consola consola, InterfacesServicio repoServicio)
        {
            repoServicio.LogEventos.MensajeInformacion(consola.DireccionIP, consola.DireccionMAC, "Recibida petición de actualizar las imágenes de empleados en la consola", "0x000C16");

            // The message receives the whole repoServicio, not a prepared list.
            MensajeListaHashImagenesEmpleados mensaje = new MensajeListaHashImagenesEmpleados(repoServicio);

            repoServicio.LogEventos.MensajeInformacion(consola.DireccionIP, consola.DireccionMAC, "Actualizando imágenes de los empleados en la consola", "0x000C17");

            consola.EnviarMensaje(mensaje);
        }
    }
}
