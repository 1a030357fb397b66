using System;
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar;
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaEmpleados;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.Shared;
using Servicio_IntegracionNX1071.Shared.Loggers;
using Servicio_IntegracionNX1071.Empleados.Dominio.Exceptions;
using Servicio_IntegracionNX1071.Empleados.Dominio;
using Servicio_IntegracionNX1071.TiposEmpleado.Dominio;

namespace Servicio_IntegracionNX1071.Empleados.Aplicacion.UseCases
{
    /// <summary>
    /// Refreshes the staff cache after one employee's access data changes, or after all of it when
    /// the ID is null, and sends the staff list to every console.
    /// </summary>
    public class UseCaseEmpleadoAccessInfoModified
    {
        /// <summary>
        /// Interfaz de servicio
        /// </summary>
        private InterfacesServicio _RepoServicio;
        /// <summary>
        /// Repositorio de consolas
        /// </summary>
        private IConsolasRepository _RepoConsola { get => _RepoServicio.RepoConsolas; }
        /// <summary>
        /// Repositorio de empleados
        /// </summary>
        private IEmpleadoRepository _RepoEmpleado { get => _RepoServicio.RepoEmpleados; }
        /// <summary>
        /// Repositorio de tipos de trabajador
        /// </summary>
        private ITipoEmpleadoRepository _RepoTipoEmpleado { get => _RepoServicio.RepoTipoEmpleados; }
        /// <summary>
        /// Repositorio de log de eventos
        /// </summary>
        private ILoggerEventos _LogEventos { get => _RepoServicio.LogEventos; }


        /// <summary>
        /// Id del empleado a actualizar
        /// </summary>
        private int? _IdEmpleado;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="repoServicio">Repositorios generales</param>
        /// <param name="idEmpleado">Id del empleado a actualizar</param>
        public UseCaseEmpleadoAccessInfoModified(InterfacesServicio repoServicio, int? idEmpleado)
        {
            _RepoServicio = repoServicio;
            // A null ID means the whole staff list should be refreshed.
            _IdEmpleado = idEmpleado;
        }

        public void DoAction()
        {
            // Comprobamos que el empleado exista
            bool existeEmpleado = false;
            if (_IdEmpleado != null)
            {
                try
                {
                    // Checks that the employee is in the current cache. The result is not used.
                    _RepoEmpleado.Get(_IdEmpleado.Value);
                    // Employees missing from the cache cause nothing to be refreshed or sent.
                    existeEmpleado = true;
                }
                catch (ExceptionEmpleadoNotFound)
                {
                    // El empleado no existe, salimos y no hacemos nada
                    return;
                }
                catch (Exception ex)
                {
                    _LogEventos.MensajeExcepcion("", "", string.Format("Error buscando empleado con ID {0}", _IdEmpleado.Value), "0x00582", ex);
                    return;
                }
            }
            else
            {
                // Si no se indica el Id estamos pidiendo que se actualice la información de todos
                existeEmpleado = true;
            }

            // Reached with false only if the code above changes, because every failing path
            // returns early.
            if (existeEmpleado)
            {
                // Actualizamos la caché de empleados
                try
                {
                    // The cache is always rebuilt in full, even when only one employee changed.
                    UseCaseResult result = _RepoEmpleado.RefreshAll();
                    // Miramos si ha habido cambios
                    if (result.ContainsResult((int)UseCaseResult.Result.AllFine))
                    {
                        // Enviamos la información a las consolas
                        MensajeListaEmpleados mensaje = new MensajeListaEmpleados(_RepoEmpleado, _RepoTipoEmpleado);
                        // A failure while sending to one console goes to the catch below and skips
                        // the remaining consoles.
                        foreach (Consola consola in _RepoConsola.GetAll())
                        {
                            consola.EnviarMensaje(mensaje);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors from the refresh and from sending share this log code.
                    _LogEventos.MensajeExcepcion("", "", "Error actualizando la información de los trabajadores para enviarla a las consolas", "0x000550", ex);
                }
            }                        
        }
    }
}
