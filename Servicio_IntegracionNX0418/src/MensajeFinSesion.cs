/*
 * Carries no data; CrearMensaje picks it for a FIN_SESION_CONSOLA root.
 */
namespace Servicio_IntegracionNX0418
{
    public class MensajeFinSesion : MensajeNX0418Recibido
    {
        public MensajeFinSesion() { }
    }
}
