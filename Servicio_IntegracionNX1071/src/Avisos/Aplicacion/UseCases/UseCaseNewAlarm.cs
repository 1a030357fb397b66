/*
 * Registers a newly triggered alarm and announces it to the consoles tied to its terminal. The
 * constructor builds the Alarm from the trigger ID, the aviso creation date, the aviso and the
 * pending action ID, using 0 when that ID is null. DoAction returns with at most a debug log when
 * the alarm has no terminal or the terminal is not managed, and returns silently when the
 * repository already holds the alarm, so a repeated trigger sends no second message.
 */
using BD;
using PAComun.SistemaAvisos;
using Servicio_IntegracionNX1071.Avisos.Aplicacion.UseCases.Enum;
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeAlarmaNueva;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.Consolas.Dominio.Exceptions;
using Servicio_IntegracionNX1071.Shared;
using Servicio_IntegracionNX1071.Shared.Loggers;
using Servicio_IntegracionNX1071.Terminales.Dominio;
using Servicio_IntegracionNX1071.Terminales.Dominio.Exceptions;

namespace Servicio_IntegracionNX1071.Avisos.Aplicacion.UseCases
{
    public class UseCaseNewAlarm
    {
        private InterfacesServicio _Repo;
        private ILoggerEventos _LogEventos => _Repo.LogEventos;

        private Avisos.Dominio.Alarm _Alarma = null;

        public UseCaseNewAlarm(InterfacesServicio repo, SAAviso saAviso, SAAccion_Pendiente accionPendiente)
        {
            this._Repo = repo;

            // accionPendiente.DisparoAviso must not be null, since its ID is read here and a null
            // value throws.
            this._Alarma = new Avisos.Dominio.Alarm(accionPendiente.DisparoAviso.IDDisparoAviso, saAviso.FechaCreacion, saAviso, accionPendiente.IDAccionPendiente ?? 0);
        }

        public void DoAction()
        {
            if (_Alarma.IDTerminal == null)
            {
                _LogEventos.MensajeDebug("", "", $"La alarma pendiente de codificar con ID {_Alarma.IDAlarma} no tiene terminal asociado", "0x001233");
                return;
            }

            Terminal terminal = null;
            try
            {
                terminal = _Repo.RepoTerminales.Get(_Alarma.IDTerminal.Value);
            }
            catch (ExceptionTerminalNotFound)
            {
                this._LogEventos.MensajeDebug("", "", $"La alarma pendiente de codificar con ID {_Alarma.IDAlarma} no está asociada a ningún terminal gestionado", "0x001234");
                return;
            }

            //Añadir alarma
            var resultado = this._Repo.RepoAvisos.NewAlarm(_Alarma);
            // The duplicate check comes before any send, so the consoles are only notified the
            // first time an alarm is added.
            if (resultado.ContainsResult((int)UseCaseAlarmResult.ITEM_ALREADY_EXISTS))
                return;

            var consolasIds = terminal.ConsolasAsociadas;

            var mensaje = new MensajeAlarmaNueva(_Alarma, terminal.IP);

            // Only ExceptionConsolaNotFound is swallowed per console; any other exception from a
            // lookup or send leaves DoAction and skips the remaining consoles.
            foreach (var idConsola in consolasIds)
            {
                try
                {
                    var consola = this._Repo.RepoConsolas.Get(idConsola);
                    consola.EnviarMensaje(mensaje);
                    this._LogEventos.MensajeDebug(consola.DireccionIP, consola.DireccionMAC, $"Notificando a la consola una nueva alarma cno ID {_Alarma.IDAlarma}", "0x001235");
                }
                catch (ExceptionConsolaNotFound) { }
            }
        }
    }
}
