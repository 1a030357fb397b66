/*
 * Reacts to a change in one patient's data: it reloads the patient, then resends the patient list
 * and the patient-image hashes to the consoles linked to that patient's terminal. DoAction calls
 * Refresh outside any try block, so a failure there goes straight to the caller. The patient
 * lookup and the terminal lookup that follow each log and return early if they fail. Each console
 * is handled in its own try block, so a failure on one console is logged and the loop continues
 * with the next.
 */
using System;

using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaHashImagenesPacientes;
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaPacientes;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.Pacientes.Dominio;
using Servicio_IntegracionNX1071.Shared;
using Servicio_IntegracionNX1071.Terminales.Dominio;

namespace Servicio_IntegracionNX1071.Pacientes.Aplicacion.UseCases
{
    public class UseCasePacienteInfoModified
    {
        #region Atributos
        private InterfacesServicio _RepoServicio;
        #endregion

        #region Constructores
        public UseCasePacienteInfoModified(InterfacesServicio repoServicio) 
        {
            _RepoServicio = repoServicio;
        }
        #endregion

        #region Operaciones
        public void DoAction(int idPaciente)
        {

            //Se carga la información actualizada del paciente
            _RepoServicio.RepoPacientes.Refresh(idPaciente);
            // The patient is read only after Refresh, so the terminal and the messages below use
            // the freshly loaded data.
            Paciente paciente;
            Terminal terminal;
            try
            {
                paciente = _RepoServicio.RepoPacientes.Get(idPaciente);
            }
            catch (Exception e) 
            {
                _RepoServicio.LogEventos.MensajeExcepcion("", "", String.Format("Error actualizando la información del paciente con ID {0}", idPaciente), "0x001022", e);//0x001022
                return;
            }
            try
            {
                // The terminal is looked up by the patient's IDTerminal. Its ID and IP set which
                // patients the list message covers and appear in the log text.
                terminal = _RepoServicio.RepoTerminales.Get(paciente.IDTerminal);
            }
            catch (Exception e) 
            {
                _RepoServicio.LogEventos.MensajeExcepcion("", "", String.Format("Error buscando el terminal asociado al paciente con ID {0}", idPaciente), "0x0009F2", e);//0x0009F2
                return;
            }
            //Se procede a notificar los cambios realizados
            //Por cada consola asociada al terminal asociado al paciente notificar el nuevo estado de los pacientes en el sistema
            foreach (int idConsola in _RepoServicio.RepoTerminales.GetIdConsolasAsociadasATerminal(paciente.IDTerminal))
            {
                try
                {
                    Consola consola = _RepoServicio.RepoConsolas.Get(idConsola);
                    // New message objects are built for each console inside the try block, so a
                    // failure while building them is logged under the console error code and skips
                    // only that console.
                    MensajeListaPacientes mensajeListaPacientes = new MensajeListaPacientes(_RepoServicio.RepoPacientes, terminal.ID, terminal.IP, false);
                    MensajeListaHashImagenesPacientes mensajeListaIds = new MensajeListaHashImagenesPacientes(_RepoServicio);

                    _RepoServicio.LogEventos.MensajeInformacion(consola.DireccionIP, consola.DireccionMAC, "Actualizando los pacientes asociados al terminal con IP " + terminal.IP, "0x0009B4");
                    // The patient list is sent before the image-hash list. If the first send
                    // throws, the second is not sent to that console.
                    consola.EnviarMensaje(mensajeListaPacientes);
                    consola.EnviarMensaje(mensajeListaIds);
                }
                catch (Exception e) 
                {
                    _RepoServicio.LogEventos.MensajeExcepcion("", "", String.Format("Error buscando la consola con ID {0} para notificar el cambio de pacientes ", idConsola) , "0x001033", e);//0x001033
                }

            }
        }
        #endregion
    }
}
