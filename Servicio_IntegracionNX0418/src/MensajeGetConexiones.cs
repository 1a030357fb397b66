/*
 * Empty request chosen by CrearMensaje when the root is GET_CONEXIONES.
 */
namespace Servicio_IntegracionNX0418
{
    public class MensajeGetConexiones : MensajeNX0418Recibido
    {
        public MensajeGetConexiones() { }
    }
}
