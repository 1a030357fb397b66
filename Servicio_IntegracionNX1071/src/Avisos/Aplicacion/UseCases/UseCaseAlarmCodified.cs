/*
 * Handles an alarm that has ended. DoAction reads the alarm for the ID fixed at construction,
 * finds its terminal, sends an end message to every console associated with that terminal, and
 * then removes the alarm from the avisos repository. Removal runs only after both lookups succeed
 * and the notification loop finishes. A missing alarm or missing terminal is logged as an error
 * and the repository is left unchanged; any other exception is logged with its details.
 */
using BD;
using Servicio_IntegracionNX1071.Avisos.Dominio.Exceptions;
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeAlarmaCodificada;
using Servicio_IntegracionNX1071.Consolas.Dominio.Exceptions;
using Servicio_IntegracionNX1071.Shared;
using Servicio_IntegracionNX1071.Terminales.Dominio;
using Servicio_IntegracionNX1071.Terminales.Dominio.Exceptions;
using System;

namespace Servicio_IntegracionNX1071.Avisos.Aplicacion.UseCases
{
    public class UseCaseAlarmCodified
    {
        private InterfacesServicio _Repo;
        private Shared.Loggers.ILoggerEventos _LogEventos => _Repo.LogEventos;

        int _IDAlarma = 0;

        public UseCaseAlarmCodified(InterfacesServicio repo, int idAlarma)
        {
            this._Repo = repo;
            this._IDAlarma = idAlarma;
        }

        public void DoAction()
        {
            Avisos.Dominio.Alarm alarma = null;
            Terminal terminal = null;
            try
            {
                alarma = this._Repo.RepoAvisos.GetAlarm(_IDAlarma);
                //Obtener posibles consolas que estén monitorizando el terminal destino
                var repoT = this._Repo.RepoTerminales;
                // An alarm without a terminal looks up ID 0, which leads to the terminal-not-found
                // branch if no terminal 0 exists.
                terminal = repoT.Get(alarma.IDTerminal ?? 0);
                var consolasIds = terminal.ConsolasAsociadas;
                
                // A single message, built from the alarm ID, the constant 1 and the alarm's UUID,
                // is shared by every console.
                var mensaje = new MensajeAlarmaFinalizada(_IDAlarma, 1, alarma.UUID);

                foreach(var idConsola in consolasIds)
                {
                    // Any failure for one console, including an unknown console ID, is swallowed
                    // so the others are still notified and the alarm is still removed.
                    try
                    {
                        var consola = this._Repo.RepoConsolas.Get(idConsola);
                        consola.EnviarMensaje(mensaje);
                        this._LogEventos.MensajeDebug(consola.DireccionIP, consola.DireccionMAC, $"Notificando a la consola que la alarma con ID {_IDAlarma} ha finalizado", "0x001CFF");
                    }
                    catch(Exception) { }
                }
                this._Repo.RepoAvisos.RemoveAlarm(_IDAlarma);
            }
            catch (ExceptionAlarmNotFound)
            {
                this._LogEventos.MensajeError("", "", $"No se ha podido encontrar la alarma con ID {_IDAlarma} para eliminarla", "0x001CFD");
            }
            catch (ExceptionTerminalNotFound)
            {
                this._LogEventos.MensajeError("", "", $"No se ha podido encontrar el terminal asociado con la alarma con ID {_IDAlarma} para eliminarla", "0x001CFE");
            }
            catch (Exception ex)
            {
                this._LogEventos.MensajeExcepcion("", "", "Error notificando a la consola una alarma finalizada", "0x001CFA", ex);
            }
        }
    }
}
