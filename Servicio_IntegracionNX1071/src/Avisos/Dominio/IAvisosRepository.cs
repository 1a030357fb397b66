using Servicio_IntegracionNX1071.Shared;
using System.Collections.Generic;

namespace Servicio_IntegracionNX1071.Avisos.Dominio
{
    public interface IAvisosRepository
    {
        Task GetTask(int idTarea);
        Alarm GetAlarm(int idAlarma);

        /// <summary>
        /// Añadir una nueva alarma. Si ya existe alarma con el mismo ID, no se añade alarma
        /// </summary>
        /// <param name="alarm"></param>
        /// <returns></returns>
        UseCaseResult NewAlarm(Alarm alarm);

        /// <summary>
        /// Añadir una nueva tarea. Si ya existe tarea con el mismo ID, no se añade tarea
        /// </summary>
        /// <param name="task"></param>
        /// <returns></returns>
        UseCaseResult NewTask(Task task);

        /// <summary>
        /// Eliminar tarea. Si no está, no se elimina nada
        /// </summary>
        /// <param name="idTarea"></param>
        void RemoveTask(int idTarea);

        /// <summary>
        /// Eliminar alarma. Si no está, no se elimina nada
        /// </summary>
        /// <param name="idAlarma"></param>
        void RemoveAlarm(int idAlarma);

        /// <summary>
        /// Alarms for one terminal.
        /// </summary>
        List<Alarm> GetAllAlarms(int idTerminal);

        /// <summary>
        /// Tasks for one employee.
        /// </summary>
        List<Task> GetAllTasks(int idEmpleado);


        /// <summary>
        /// Refrescar las tareas y avisos
        /// </summary>
        /// <param name="idTerminales">Id de los terminales que se gestionarán</param>
        void RefreshAll(List<int> idTerminales);
    }
}
