using System.Collections.Generic;
using System.Linq;
using Servicio_IntegracionNX1071.Empleados.Dominio;
using Servicio_IntegracionNX1071.Shared.Loggers;
using Servicio_IntegracionNX1071.Empleados.Dominio.Exceptions;
using Servicio_IntegracionNX1071.Shared;

namespace Servicio_IntegracionNX1071.Empleados.Infraestructura
{
    /// <summary>
    /// Repositorio de caché de empleados
    /// </summary>
    class EmpleadoRepository : IEmpleadoRepository
    {
        // Clase de persistencia
        private IEmpleadoPersistence _RepoPersistence;
        // Interfaz de log de eventos
        private ILoggerEventos _LogEventos;
        // Listado de empleados
        private List<Empleado> _Repository = new List<Empleado>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="repoPersistence">Interfaz de persistencia</param>
        /// <param name="logEventos">Interfaz de log de eventos</param>
        public EmpleadoRepository(IEmpleadoPersistence repoPersistence, ILoggerEventos logEventos)
        {
            // The persistence object supplies the list that RefreshAll loads into the cache.
            _RepoPersistence = repoPersistence;
            _LogEventos = logEventos;
        }

        /// <summary>
        /// Obtiene la información de un empleado
        /// </summary>
        /// <param name="idEmpleado">Id del empleado a obtener</param>
        /// <returns>La información del empleado</returns>
        public Empleado Get(int idEmpleado)
        {
            // The lookup runs under the lock, but the not-found check runs after it is released.
            Empleado buscado = null;
            lock (_Repository)
            {
                // Only the first entry with a matching ID is returned if the list holds more than
                // one.
                buscado = _Repository.FirstOrDefault(x => x.ID == idEmpleado);
            }
            // A missing employee is reported by throwing ExceptionEmpleadoNotFound, never by
            // returning null. Callers such as UseCaseEmpleadoAccessInfoModified depend on this
            // exception to stop early.
            if (buscado == null)
                throw new ExceptionEmpleadoNotFound(idEmpleado);
            return buscado;
        }

        /// <summary>
        /// Obtiene la información de todos los empleados
        /// </summary>
        /// <returns>Lista con la información de los empleados</returns>
        public List<Empleado> GetAll()
        {
            lock (_Repository)
            {
                // Callers get a new list built under the lock, so adding or removing items in it
                // leaves the cache unchanged. The Empleado objects inside are shared with the
                // cache.
                return _Repository.ToList();
            }            
        }

        /// <summary>
        /// Actualiza la información de todos los empleados
        /// </summary>
        /// <returns>El resultado de la operación</returns>
        public UseCaseResult RefreshAll()
        {
            // Cargamos la lista de empleados
            List<Empleado> nuevaLista = _RepoPersistence.GetAll();
            // Actualizamos la información de todos los empleados
            lock (_Repository)
            {
                // Actualizamos la lista
                _Repository = nuevaLista.ToList();
            }

            // AllFine is always returned, even when the loaded list is empty. Any exception from
            // the persistence layer reaches the caller instead.
            UseCaseResult resultado = new UseCaseResult();
            resultado.SetResult((int)UseCaseResult.Result.AllFine);
            return resultado;
        }
    }
}
