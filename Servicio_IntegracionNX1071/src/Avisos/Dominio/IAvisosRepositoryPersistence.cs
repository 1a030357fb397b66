/*
 * Storage contract for avisos: RefreshAll loads data for the given terminals, then the getters
 * return it.
 */
using PAComun.SistemaAvisos;
using System.Collections.Generic;

namespace Servicio_IntegracionNX1071.Avisos.Dominio
{
    public interface IAvisosRepositoryPersistence
    {
        void RefreshAll(List<int> idTerminales);
        List<Task> GetAllTasks();
        List<Alarm> GetAlarmas();
    }
}
