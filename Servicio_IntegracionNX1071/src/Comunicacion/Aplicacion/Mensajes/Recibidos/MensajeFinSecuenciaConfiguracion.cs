/*
 * Handles the console's end-of-configuration message by writing one attention-level entry to the
 * event log, tagged with the console's IP and MAC; nothing is sent back.
 */
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.Shared;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Recibidos
{
    public class MensajeFinSecuenciaConfiguracion : MensajeRecibido
    {
        public override void ProcesarMensaje(Consola consola, InterfacesServicio repoServicio)
        {
            repoServicio.LogEventos.MensajeAtencion(consola.DireccionIP, consola.DireccionMAC, "Fin del proceso de configuración de la consola", "0x06FF3D");
        }
    }
}
