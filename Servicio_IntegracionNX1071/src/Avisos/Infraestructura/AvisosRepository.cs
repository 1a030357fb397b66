/*
 * Keeps in-memory task and alarm lists that RefreshAll reloads from persistence and the other
 * methods query, add to and remove from by id. Each list is locked on itself. The Get methods
 * throw the not-found exceptions, which the write and delete methods catch as a normal outcome.
 * Read methods return new lists holding the same objects.
 */
using PAComun.SistemaAvisos;
using Servicio_IntegracionNX1071.Avisos.Dominio;
using Servicio_IntegracionNX1071.Avisos.Dominio.Exceptions;
using Servicio_IntegracionNX1071.Empleados.Dominio;
using Servicio_IntegracionNX1071.Shared;
using Servicio_IntegracionNX1071.Shared.Loggers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Task = Servicio_IntegracionNX1071.Avisos.Dominio.Task;

namespace Servicio_IntegracionNX1071.Avisos.Infraestructura
{
    public class AvisosRepository : IAvisosRepository
    {
        #region Atributos
        private IAvisosRepositoryPersistence _RepoPersistence;
        private ILoggerEventos _LogEventos;
        /// <summary>
        /// NewTask rejects a repeated IDTarea, while RefreshAll adds whatever persistence returns
        /// without checking.
        /// </summary>
        private List<Task> _RepoTareas = new List<Task>();
        private List<Alarm> _RepoAlarmas = new List<Alarm>();
        #endregion

        #region Getters y Setters

        #endregion

        #region Constructors

        public AvisosRepository(IAvisosRepositoryPersistence repoPersistence, ILoggerEventos logEventos)
        {
            _RepoPersistence = repoPersistence;
            _LogEventos = logEventos;
        }

        #endregion
        #region Busquedas
        /// <summary>
        /// The not-found exception is thrown after the lock is released; with duplicate ids the
        /// first match wins.
        /// </summary>
        public Alarm GetAlarm(int idAlarma)
        {
            Alarm alarm;
            lock (_RepoAlarmas)
            {
                alarm = _RepoAlarmas.FirstOrDefault(x => x.IDAlarma == idAlarma);
            }
            if (alarm == null)
                throw new ExceptionAlarmNotFound(idAlarma);

            return alarm;
        }

        public Task GetTask(int idTarea)
        {
            Task tarea;
            lock (_RepoTareas)
            {
                tarea = _RepoTareas.FirstOrDefault(x => x.IDTarea == idTarea);
            }
            if (tarea == null)
                throw new ExceptionTaskNotFound(idTarea);

            return tarea;
        }

        #endregion
        #region Write
        /// <summary>
        /// Check and add happen under one lock, so two concurrent calls with the same IDAlarma
        /// cannot both add. GetAlarm's nested lock on the same list works because C# locks are
        /// reentrant. Adding id 5 twice gives OK, then Error, leaving one entry.
        /// </summary>
        public UseCaseResult NewAlarm(Alarm alarm)
        {
            lock (_RepoAlarmas)
            {
                try
                {
                    Alarm tareaExistente = GetAlarm(alarm.IDAlarma);
                    return new UseCaseResult(UseCaseResult.Results.Error);
                }
                catch (Dominio.Exceptions.ExceptionAlarmNotFound)
                {
                    _RepoAlarmas.Add(alarm);
                    return new UseCaseResult(UseCaseResult.Results.OK);
                }
            }
        }
        /// <summary>
        /// Same as NewAlarm for tasks: Error if the IDTarea exists, otherwise the task is added and
        /// the result is OK.
        /// </summary>
        public UseCaseResult NewTask(Task task)
        {
            lock (_RepoTareas)
            {
                try
                {
                    Task tareaExistente = GetTask(task.IDTarea);
                    return new UseCaseResult(UseCaseResult.Results.Error);
                }
                catch (Dominio.Exceptions.ExceptionTaskNotFound)
                {
                    _RepoTareas.Add(task);
                    return new UseCaseResult(UseCaseResult.Results.OK);
                }
            }
        }
        #endregion

        #region Read
        /// <summary>
        /// Alarms with a null IDTerminal never match.
        /// </summary>
        public List<Alarm> GetAllAlarms(int idTerminal)
        {
            lock (_RepoAlarmas)
            {
                return _RepoAlarmas.Where(x => x.IDTerminal == idTerminal).ToList();
            }
        }
        /// <summary>
        /// Filters by the aviso's destination workers, not by the task's IDTerminal.
        /// </summary>
        public List<Task> GetAllTasks(int idEmpleado)
        {
            lock (_RepoTareas)
            {
                return _RepoTareas.Where(x => x.Aviso.GetIdTrabajadoresDestino().Contains(idEmpleado)).ToList();
            }
        }
        #endregion
        #region Delete

        /// <summary>
        /// Persistence is refreshed for the given terminals before all tasks and alarms are read.
        /// If any of the three calls throws, the error is logged and both lists stay unchanged.
        /// </summary>
        public void RefreshAll(List<int> idTerminales)
        {
            List<Task> TodasTareas = new List<Task>();
            List<Alarm> TodasAlarmas = new List<Alarm>();

            try
            {
                _RepoPersistence.RefreshAll(idTerminales);
                TodasTareas = _RepoPersistence.GetAllTasks();
                TodasAlarmas = _RepoPersistence.GetAlarmas();
            }
            catch (Exception ex)
            {
                _LogEventos.MensajeExcepcion("", "", "Error actualizando la lista de avisos", "0x002011", ex);
                return;
            }

            // The lists are reloaded in place only after both reads succeeded, so tasks and
            // alarms never come from different reloads on failure.
            lock (_RepoTareas)
            {
                _RepoTareas.Clear();
                _RepoTareas.AddRange(TodasTareas);
            }
            lock (_RepoAlarmas)
            {
                _RepoAlarmas.Clear();
                _RepoAlarmas.AddRange(TodasAlarmas);
            }
            return;
        }

        /// <summary>
        /// Lookup and removal take the lock separately. Remove drops the exact instance GetAlarm
        /// found and does nothing if it is already gone. Unknown ids return without error.
        /// </summary>
        public void RemoveAlarm(int idAlarma)
        {
            Alarm alarm;
            try
            {
                // Nos aseguramos que la alarma existe devolviendo una excepcion si no existe
                alarm = GetAlarm(idAlarma);
            }
            catch (Dominio.Exceptions.ExceptionAlarmNotFound)
            {
                // Si la excepcion es que la alarma no existe no hay que borrarla
                return;
            }
            lock (_RepoAlarmas)
            {
                _RepoAlarmas.Remove(alarm);
            }
        }

        /// <summary>
        /// Same as RemoveAlarm for tasks.
        /// </summary>
        public void RemoveTask(int idTarea)
        {
            Task tarea;
            try
            {
                // Nos aseguramos que la tarea existe devolviendo una excepcion si no existe
                tarea = GetTask(idTarea);
            }
            catch (Dominio.Exceptions.ExceptionTaskNotFound)
            {
                // Si la excepcion es que la tarea no existe no hay que borrarla
                return;
            }
            lock (_RepoTareas)
            {
                _RepoTareas.Remove(tarea);
            }
        }

        #endregion
    }
}
