/*
 * Declares a hash over a byte array that returns the hash as bytes.
 */
namespace Servicio_IntegracionNX1071.Imagenes.Dominio
{
    public interface IHash
    {
        byte[] GetHash(byte[] element);
    }
}
