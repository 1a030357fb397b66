/*
 * Employee type configuration outcome: 0 means error and 1 means success.
 */
namespace Servicio_IntegracionNX1071.TiposEmpleado.Aplicacion.Enum
{
    public enum UseCaseTipoEmpleadoResult
    {
        TIPOEMPLEADO_CONFIG_ERROR = 0,
        TIPOEMPLEADO_CONFIG_OK = 1
    }
}
