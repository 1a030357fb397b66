/*
 * Declares a single read operation that returns every Empleado as a list.
 */
using System.Collections.Generic;

namespace Servicio_IntegracionNX1071.Empleados.Dominio
{
    public interface IEmpleadoPersistence
    {
        List<Empleado> GetAll();
    }
}
