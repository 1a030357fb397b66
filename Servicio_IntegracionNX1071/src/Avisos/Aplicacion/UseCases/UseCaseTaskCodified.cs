/*
 * Handles a staff task that has been coded. DoAction reads the task for the ID fixed at
 * construction, finds its terminal, sends a coded-task message to every associated console and
 * then removes the task from the avisos repository. If either lookup fails the task stays in the
 * repository: a missing task is logged at debug level, a missing terminal as an error, and any
 * other exception with its details.
 */
using BD;
using Servicio_IntegracionNX1071.Avisos.Dominio.Exceptions;
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeTareaCodificada;
using Servicio_IntegracionNX1071.Consolas.Dominio.Exceptions;
using Servicio_IntegracionNX1071.Shared;
using Servicio_IntegracionNX1071.Terminales.Dominio.Exceptions;
using System;

namespace Servicio_IntegracionNX1071.Avisos.Aplicacion.UseCases
{
    public class UseCaseTaskCodified
    {
        private InterfacesServicio _Repo;
        private Shared.Loggers.ILoggerEventos _LogEventos => _Repo.LogEventos;

        int _IDTarea = 0;

        public UseCaseTaskCodified(InterfacesServicio repo, int idTarea)
        {
            this._Repo = repo;
            this._IDTarea = idTarea;
        }

        public void DoAction()
        {
            Avisos.Dominio.Task tarea = null;
            Terminales.Dominio.Terminal terminal = null;
            try
            {
                tarea = this._Repo.RepoAvisos.GetTask(_IDTarea);
                //Obtener posibles consolas que estén monitorizando el terminal destino
                var repoT = this._Repo.RepoTerminales;
                // A task without a terminal looks up ID 0, which leads to the terminal-not-found
                // branch unless terminal 0 exists.
                terminal = repoT.Get(tarea.IDTerminal ?? 0);

                var consolasIds = terminal.ConsolasAsociadas;

                // Built once from the task ID and the constant 1 and reused for each console.
                var mensaje = new MensajeTareaCodificada(_IDTarea, 1);

                foreach (var idConsola in consolasIds)
                {
                    // Per-console errors of any kind are swallowed, so removal still runs after
                    // the loop.
                    try
                    {
                        var consola = this._Repo.RepoConsolas.Get(idConsola);
                        consola.EnviarMensaje(mensaje);
                        this._LogEventos.MensajeDebug(consola.DireccionIP, consola.DireccionMAC, $"Notificando a la consola que la tarea con ID {_IDTarea} ha finalizado", "0x0013FF");
                    }
                    catch (Exception) { }
                }
                this._Repo.RepoAvisos.RemoveTask(_IDTarea);
            }
            catch (ExceptionTaskNotFound)
            {
                this._LogEventos.MensajeDebug("", "", $"No se ha podido encontrar la tarea con ID {_IDTarea} para eliminarla", "0x0013FD");
            }
            catch (ExceptionTerminalNotFound)
            {
                this._LogEventos.MensajeError("", "", $"No se ha podido encontrar el terminal asociado con la tarea con ID {_IDTarea} para eliminarla", "0x001CFE");
            }
            catch (Exception ex)
            {
                this._LogEventos.MensajeExcepcion("", "", "Error notificando a la consola una tarea finalizada", "0x0013FA", ex);
            }
        }
    }
}
