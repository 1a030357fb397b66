/*
 * Read and write access to a console's connection state as an EstadoConexion value.
 */
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Enum;

namespace Servicio_IntegracionNX1071.Comunicacion.Dominio
{
    public interface IEstadoConexionConsola
    {
        EstadoConexion GetEstadoConsola();
        void SetEstadoConsola(EstadoConexion estado);
    }
}
