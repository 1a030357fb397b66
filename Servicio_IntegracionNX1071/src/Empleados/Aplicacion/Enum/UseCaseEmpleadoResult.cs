/*
 * Result code for employee use cases, with a single member whose value is 1.
 */
namespace Servicio_IntegracionNX1071.Empleados.Aplicacion.Enum
{
    public enum UseCaseEmpleadoResult
    {
        EMPLEADO_ALL_UDPDATED = 0x0001
    }
}
