/*
 * Empty request that CrearMensaje creates for a GET_PERSONAL root.
 */
namespace Servicio_IntegracionNX0418
{
    public class MensajeGetPersonal : MensajeNX0418Recibido
    {
        public MensajeGetPersonal() { }
    }
}
