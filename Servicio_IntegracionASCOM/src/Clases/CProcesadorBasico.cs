/*
 * Contract for handlers that turn a request buffer into a reply buffer.
 */
namespace Servicio_IntegracionASCOM.Clases
{
    interface CProcesadorBasico
    {
        void Procesar(ref byte[] pregunta, out byte[] respuesta);
        
    }
}
