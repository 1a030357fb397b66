/*
 * Implements IHash with SHA-256. Each call creates and disposes its own hasher, so concurrent
 * calls share no hasher state.
 */
using System.Security.Cryptography;

using Servicio_IntegracionNX1071.Imagenes.Dominio;

namespace Servicio_IntegracionNX1071.Imagenes.Infraestructura
{
    public class HashSHA256: IHash
    {
        public byte[] GetHash(byte[] element)
        {
            using (var sha = new SHA256Managed())
            {
                return sha.ComputeHash(element);
            }
        }
    }
}
