/*
 * Declares employee lookup by id, the full list, and a refresh of all employees that returns a
 * UseCaseResult.
 */
using System.Collections.Generic;

using Servicio_IntegracionNX1071.Shared;

namespace Servicio_IntegracionNX1071.Empleados.Dominio
{
    public interface IEmpleadoRepository
    {
        Empleado Get(int idEmpleado);
        List<Empleado> GetAll();

        UseCaseResult RefreshAll();
    }
}
