/*
 * Reloads the employee cache, then sends every console returned by the console repository both the
 * employee list and the list of employee image hashes. All repositories are read on each access
 * from the single InterfacesServicio given to the constructor. If the reload throws, the error is
 * logged and nothing is sent, so consoles keep what they last received.
 */
using System;
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.Shared;
using Servicio_IntegracionNX1071.Shared.Loggers;
using Servicio_IntegracionNX1071.Empleados.Dominio.Exceptions;
using Servicio_IntegracionNX1071.Empleados.Dominio;
using Servicio_IntegracionNX1071.TiposEmpleado.Dominio;
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaEmpleados;
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaHashImagenesEmpleados;

namespace Servicio_IntegracionNX1071.Empleados.Aplicacion.UseCases
{
    public class UseCaseAllEmpleadosModified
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
        /// Constructor
        /// </summary>
        /// <param name="repoServicio">Repositorios generales</param>
        public UseCaseAllEmpleadosModified(InterfacesServicio repoServicio)
        {
            _RepoServicio = repoServicio;
        }

        public void DoAction()
        {
            // Actualizamos la caché de empleados
            try
            {
                // The returned result is not inspected: any reload that does not throw leads to
                // sending.
                UseCaseResult result = _RepoEmpleado.RefreshAll();
            }
            catch (Exception ex)
            {
                _LogEventos.MensajeExcepcion("", "", "Error actualizando la información de los trabajadores para enviarla a las consolas", "0x000550", ex);
                // Returning here skips sending, so consoles never receive a list the reload failed
                // to build.
                return;
            }

            // Enviamos la información a las consolas
            MensajeListaEmpleados mensajeEmpleados = new MensajeListaEmpleados(_RepoEmpleado, _RepoTipoEmpleado);
            // Both messages are built once and the same instances are sent to each console.
            MensajeListaHashImagenesEmpleados mensajeHash = new MensajeListaHashImagenesEmpleados(_RepoServicio);
            // EnviarMensaje is not wrapped in try here, so an exception from one console ends the
            // loop and reaches the caller, leaving the remaining consoles unsent.
            foreach (Consola consola in _RepoConsola.GetAll())
            {
                // Each console gets the employee list first, then the hash list.
                consola.EnviarMensaje(mensajeEmpleados);
                consola.EnviarMensaje(mensajeHash);
            }
        }
    }
}
