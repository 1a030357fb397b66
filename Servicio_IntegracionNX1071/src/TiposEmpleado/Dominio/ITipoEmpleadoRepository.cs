/*
 * Declares TipoEmpleado lookup by id or as a full list, and a refresh that returns nothing.
 */
using System.Collections.Generic;

namespace Servicio_IntegracionNX1071.TiposEmpleado.Dominio
{
    public interface ITipoEmpleadoRepository
    {
        TipoEmpleado Get(int idTipoEmpleado);
        List<TipoEmpleado> GetAll();

        void RefreshAll();
    }
}
