/*
 * Empty request chosen by CrearMensaje for a GET_MOTIVOS_CODIFICACION root.
 */
namespace Servicio_IntegracionNX0418
{
    public class MensajeGetMotivosCodificacion : MensajeNX0418Recibido
    {
        public MensajeGetMotivosCodificacion() { }
    }
}
