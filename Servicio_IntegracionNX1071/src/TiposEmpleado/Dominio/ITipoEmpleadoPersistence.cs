/*
 * Declares one read operation that returns every TipoEmpleado as a list.
 */
using System.Collections.Generic;

namespace Servicio_IntegracionNX1071.TiposEmpleado.Dominio
{
    public interface ITipoEmpleadoPersistence
    {
        List<TipoEmpleado> GetAll();
    }
}
