/*
 * Reloads the patient cache, then sends each console its own connection list of main and backup
 * connections for its resource id, together with the id-to-IP map of all consoles. The message is
 * built inside the loop because it depends on each console's IP and resource id. With
 * PacientesRepository, a failed reload is caught inside RefreshAll and returned as a None result,
 * which is not checked here, so consoles are still sent lists.
 */
using System;
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaConexiones;
using Servicio_IntegracionNX1071.Shared;

namespace Servicio_IntegracionNX1071.Pacientes.Aplicacion.UseCases
{
    public class UseCasePacienteCambioPlaza
    {
        /// <summary>
        /// Interfaz de servicio
        /// </summary>
        private InterfacesServicio _RepoServicio;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="repoServicio">Repositorios generales</param>
        public UseCasePacienteCambioPlaza(InterfacesServicio repoServicio)
        {
            _RepoServicio = repoServicio;
        }

        public void DoAction()
        {
            try
            {
                // Actualizamos la caché de pacientes
                UseCaseResult result = _RepoServicio.RepoPacientes.RefreshAll(_RepoServicio.RepoTerminales);
            }
            catch (Exception ex)
            {
                _RepoServicio.LogEventos.MensajeExcepcion("", "", "Error actualizando la información de los pacientes para enviarla a las consolas", "0x0009A4", ex);
                // Returning here means no console is updated after a reload exception.
                return;
            }

            // Obtenemos la lista de consolas
            foreach (Consola consola in _RepoServicio.RepoConsolas.GetAll())
            {
                // Enviamos la información a las consolas
                MensajeListaConexiones mensaje = new MensajeListaConexiones(consola.DireccionIP, _RepoServicio.RepoTerminales.GetConexionesPrincipales(consola.IDRecurso), _RepoServicio.RepoTerminales.GetConexionesReserva(consola.IDRecurso), _RepoServicio.RepoConsolas.GetConsolesIdIPAddress());
                // Logged before sending, so the log records the attempt even when the send fails.
                _RepoServicio.LogEventos.MensajeInformacion(consola.DireccionIP, consola.DireccionMAC, "Actualizando lista de terminales en la consola", "0x0009A5");
                // A failure sending to one console is logged and the loop continues with the remaining consoles.
                try
                {
                    consola.EnviarMensaje(mensaje);
                }
                catch (Exception ex)
                {
                    // Uses the same event code as the informational entry above, pairing the
                    // attempt with its failure.
                    _RepoServicio.LogEventos.MensajeExcepcion(consola.DireccionIP, consola.DireccionMAC, "Error enviando la lista de conexiones a la consola", "0x0009A5", ex);
                }
            }
        }
    }
}
