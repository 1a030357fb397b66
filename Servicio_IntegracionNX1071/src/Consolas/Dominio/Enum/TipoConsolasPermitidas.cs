/*
 * Holds console type codes as an enum with a single member, Consola_NX1071.
 */
namespace Servicio_IntegracionNX1071.Consolas.Dominio.Enum
{
    public enum TipoConsolasPermitidas
    {
        Consola_NX1071 = -94
    }
}
