/*
 * Carries no data; CrearMensaje returns it for a PING root element.
 */
namespace Servicio_IntegracionNX0418
{
    public class MensajePingRecibido : MensajeNX0418Recibido
    {
        public MensajePingRecibido() { }
    }
}
