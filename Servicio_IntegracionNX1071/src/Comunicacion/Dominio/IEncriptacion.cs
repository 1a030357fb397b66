/*
 * Encryption contract: initialise with a key, encrypt strings to bytes, decrypt bytes back.
 */
namespace Servicio_IntegracionNX1071.Comunicacion.Dominio
{
    public interface IEncriptacion
    {
        void Inicializar(string key);
        void Finalizar();
        bool EstaInicializado { get; }
        byte[] EncriptarMensaje(string mensaje);
        string DesencriptarMensaje(byte[] mensaje);
    }
}
