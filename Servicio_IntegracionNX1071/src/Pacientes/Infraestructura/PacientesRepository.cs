using System;
using System.Collections.Generic;
using System.Linq;
using Servicio_IntegracionNX1071.Pacientes.Dominio;
using Servicio_IntegracionNX1071.Shared.Loggers;
using Servicio_IntegracionNX1071.Pacientes.Aplicacion.Exceptions;
using Servicio_IntegracionNX1071.Shared;
using Servicio_IntegracionNX1071.Terminales.Dominio;

namespace Servicio_IntegracionNX1071.Pacientes.Infraestructura
{
    /// <summary>
    /// Clase de caché de la lista de pacientes. Es capaz de actualizar la información de los pacientes.
    /// </summary>
    public class PacientesRepository : IPacientesRepository
    {
        // Clase de persistencia
        private IPacientesPersistence _RepoPersistence;
        // Interfaz de log de eventos
        private ILoggerEventos _LogEventos;
        // Listado de pacientes
        private List<Paciente> _ListaPacientes = new List<Paciente>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="repoPersistence">Interfaz de persistencia</param>
        /// <param name="logEventos">Interfaz de log de eventos</param>
        public PacientesRepository(IPacientesPersistence repoPersistence, ILoggerEventos logEventos)
        {
            // Persistence is used both for single-patient refreshes and for full reloads.
            _RepoPersistence = repoPersistence;
            _LogEventos = logEventos;
        }

        /// <summary>
        /// Obtiene la información de un paciente
        /// </summary>
        /// <param name="idPaciente">Id del paciente a obtener</param>
        /// <returns>La información del paciente</returns>
        public Paciente Get(int idPaciente)
        {
            // As with employees, the search runs under the lock and the missing case throws after
            // the lock is released.
            Paciente pac = null;
            lock (_ListaPacientes)
            {
                pac = _ListaPacientes.FirstOrDefault(x => x.ID == idPaciente);
            }
            // A missing patient always causes ExceptionPacienteNotFound. Remove relies on this to
            // report None.
            if (pac == null)
                throw new ExceptionPacienteNotFound(idPaciente);
            return pac;
        }

        /// <summary>
        /// Obtiene la información de todos los pacientes
        /// </summary>
        /// <returns>Lista con la información de los pacientes</returns>
        public List<Paciente> GetAll()
        {
            lock (_ListaPacientes)
            {
                // Returns a copy of the list. The Paciente objects are shared with the cache.
                return _ListaPacientes.ToList();
            }            
        }

        /// <summary>
        /// Elimina un paciente de la lista
        /// </summary>
        /// <param name="idPaciente">Id del paciente a actualizar</param>
        /// <returns>El resultado de la operación</returns>
        public UseCaseResult Remove(int idPaciente)
        {
            // Returns Removed if the patient was found and removed, or None if not found or any
            // error occurred. It never throws.
            UseCaseResult result = new UseCaseResult();
            try
            {
                Paciente pac = Get(idPaciente);
                lock (_ListaPacientes)
                {
                    // Removes the instance found by Get. If the list was reloaded by RefreshAll in
                    // between, this has no effect on the new contents.
                    _ListaPacientes.Remove(pac);
                }
                result.SetResult((int)UseCaseResult.Result.Removed);
            }
            catch (Exception)
            {
                result.SetResult((int)UseCaseResult.Result.None);
            }
            return result;
        }

        /// <summary>
        /// Actualiza la información de un paciente
        /// </summary>
        /// <param name="idPaciente">Id del paciente a actualizar</param>
        /// <returns>El resultado de la operación</returns>
        public UseCaseResult Refresh(int idPaciente)
        {
            // The new data is loaded before anything is removed, so a failing load leaves the
            // cache unchanged except in the handled cases below.
            UseCaseResult result = new UseCaseResult();
            try
            {
                // Obtenemos el paciente con la información actualizada
                Paciente pac = _RepoPersistence.Get(idPaciente);
                // Primero lo eliminamos
                result.SetResults(Remove(idPaciente));

                // Añadimos el paciente
                if (pac != null)
                {
                    lock (_ListaPacientes)
                    {
                        _ListaPacientes.Add(pac);
                    }
                    // A successful refresh can carry both Removed and AllFine. Removed comes from
                    // the previous entry being deleted first.
                    result.SetResult((int)UseCaseResult.Result.AllFine);
                }
                else
                {
                    result.SetResult((int)UseCaseResult.Result.AllFine);
                }
                
            }
            catch (ExceptionPacienteNotFound)
            {
                // A patient that is no longer valid is removed from the cache and reported as
                // Removed. The log code tells the reasons apart.
                _LogEventos.MensajeError("", "", string.Format("Error al actualizar el paciente con ID {0}. Ya no existe.", idPaciente), "0x00A989");
                Remove(idPaciente);
                result.SetResult((int)UseCaseResult.Result.Removed);
            }
            catch (ExceptionPacienteInactive)
            {
                _LogEventos.MensajeError("", "", string.Format("Error al actualizar el paciente con ID {0}. El paciente está de baja", idPaciente), "0x00A990");
                Remove(idPaciente);
                result.SetResult((int)UseCaseResult.Result.Removed);
            }
            catch (ExceptionPacienteNoRoom)
            {
                _LogEventos.MensajeError("", "", string.Format("Error al actualizar el paciente con ID {0}. No tiene habitación asiganda", idPaciente), "0x00A991");
                Remove(idPaciente);
                result.SetResult((int)UseCaseResult.Result.Removed);
            }
            catch (ExceptionPacienteNoTerminal)
            {
                _LogEventos.MensajeError("", "", string.Format("Error al actualizar el paciente con ID {0}. Su habitación no tiene terminal asignado", idPaciente), "0x00A992");
                Remove(idPaciente);
                result.SetResult((int)UseCaseResult.Result.Removed);
            }
            catch (Exception ex)
            {
                _LogEventos.MensajeExcepcion("", "", string.Format("Error al actualizar el paciente con ID {0}", idPaciente), "0x00A993", ex);
                // An unexpected error leaves the cached entry as it was and returns None.
                result.SetResult((int)UseCaseResult.Result.None);
            }
            return result;
        }

        /// <summary>
        /// Actualiza la información de todos los pacientes
        /// </summary>
        /// <param name="repoTerminales">Clase para obtener información de terminales</param>
        /// <returns>El resultado de la operación</returns>
        public UseCaseResult RefreshAll(ITerminalRepository repoTerminales)
        {
            // The list is replaced only if loading and filtering both succeed. Otherwise the old
            // cache is kept and None is returned.
            UseCaseResult result = new UseCaseResult();
            // Cargamos la lista de pacientes
            try
            {
                List<Paciente> nuevaLista = _RepoPersistence.GetAll();
                // Obtenemos la lista de terminales que hay en consolas
                List<int> listaTerminales = repoTerminales.GetAll().Select(x=>x.ID).ToList();
                // Actualizamos la información filtrando sólo los pacientes de terminales que están en consolas
                List<Paciente> nuevaListaFiltrada = nuevaLista.Where(x => listaTerminales.Contains(x.IDTerminal)).ToList();
                lock (_ListaPacientes)
                {
                    // Only patients whose terminal ID is among the known terminals are kept. For
                    // example, terminals 3 and 7 keep a patient on 7 and drop one on 9.
                    _ListaPacientes.Clear();
                    _ListaPacientes.AddRange(nuevaListaFiltrada);
                }
                // AllFine is returned even if the filter leaves no patients.
                result.SetResult((int)UseCaseResult.Result.AllFine);
            }
            catch (Exception ex)
            {
                _LogEventos.MensajeExcepcion("", "", "Error al actualizar la lista de pacientes", "0x00A994", ex);
                // Errors are logged and reported as None instead of being thrown, so callers must
                // check the result to detect a failure.
                result.SetResult((int)UseCaseResult.Result.None);
            }
            return result;
        }
    }
}
