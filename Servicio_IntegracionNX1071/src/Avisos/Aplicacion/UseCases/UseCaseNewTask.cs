/*
 * Registers a new staff task and sends it to the consoles tied to the task's terminal, but only to
 * those whose logged-in worker is among the aviso's destination workers. When the task has no
 * terminal and its aviso refers to a client, the terminal is taken from that patient and written
 * onto the task before it is stored. The terminal must be managed and the task new to the
 * repository, otherwise DoAction returns after at most a debug log.
 */
using PAComun.SistemaAvisos;
using Servicio_IntegracionNX1071.Avisos.Aplicacion.UseCases.Enum;
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeTareaNueva;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.Consolas.Dominio.Exceptions;
using Servicio_IntegracionNX1071.Pacientes.Dominio;
using Servicio_IntegracionNX1071.Shared;
using Servicio_IntegracionNX1071.Terminales.Dominio;
using Servicio_IntegracionNX1071.Terminales.Dominio.Exceptions;
using System;
using System.Linq;

namespace Servicio_IntegracionNX1071.Avisos.Aplicacion.UseCases
{
    public class UseCaseNewTask
    {
        private InterfacesServicio _Repo;
        private Shared.Loggers.ILoggerEventos _LogEventos => _Repo.LogEventos;

        private Avisos.Dominio.Task _Tarea = null;

        public UseCaseNewTask(InterfacesServicio repo, SAAviso saAviso, SADisparoAviso saDisparo)
        {
            this._Repo = repo;
            this._Tarea = new Avisos.Dominio.Task(saDisparo.IDDisparoAviso, saAviso.FechaCreacion, saAviso);
        }

        public void DoAction()
        {
            // If the task has no terminal and its reference is not a client, -1 is passed to the
            // terminal repository below.
            int idTerminal = -1;
            if (_Tarea.IDTerminal != null)
                idTerminal = _Tarea.IDTerminal.Value;
            else
            {
                if(_Tarea.Aviso.Referencia != null && _Tarea.Aviso.Referencia is SAActorAviso_Cliente)
                {
                    //Cambio 7562: Si la alarma es para una persona en concreto, asignarle el terminal donde esté planificada para saber dónde visualizarla
                    try
                    {
                        var paciente = _Repo.RepoPacientes.Get(_Tarea.Aviso.Referencia.ID);
                        idTerminal = paciente.IDTerminal;
                        // Written back so the stored task and the message built below both carry
                        // the patient's terminal.
                        _Tarea.IDTerminal = idTerminal;
                    }
                    catch (Exception)
                    {
                        this._LogEventos.MensajeDebug("", "", $"La tarea pendiente de codificar con ID {_Tarea.IDTarea} no tiene terminal asociado", "0x001333");
                        return;
                    }
                }
            }
            Terminal terminal = null;
            try
            {
                terminal = _Repo.RepoTerminales.Get(idTerminal);
            }
            catch (ExceptionTerminalNotFound)
            {
                this._LogEventos.MensajeDebug("", "", $"La alarma pendiente de codificar con ID {_Tarea.IDTarea} no está asociada a ningún terminal gestionado", "0x001334");
                return;
            }

            //Añadir tarea
            var resultado = this._Repo.RepoAvisos.NewTask(_Tarea);
            if (resultado.ContainsResult((int)UseCaseAlarmResult.ITEM_ALREADY_EXISTS))
                return;

            var consolasIds = terminal.ConsolasAsociadas;

            var mensaje = new MensajeTareaNueva(_Tarea, terminal.IP);
            
            foreach (var idConsola in consolasIds)
            {
                try
                {
                    var consola = this._Repo.RepoConsolas.Get(idConsola);
                    // Consoles without a logged-in worker receive nothing; for example, with
                    // worker 12 logged in the console gets the task only if 12 is in
                    // GetIdTrabajadoresDestino().
                    var idInterno = consola.GetIDTrabajadorLogado();
                    if (idInterno != null)
                    {
                        if (_Tarea.Aviso.GetIdTrabajadoresDestino().Contains(idInterno.Value))
                        {
                            consola.EnviarMensaje(mensaje);
                            this._LogEventos.MensajeDebug(consola.DireccionIP, consola.DireccionMAC, $"Notificando a la consola una nueva alarma cno ID {_Tarea.IDTarea}", "0x001335");
                        }
                    }
                }
                catch (ExceptionConsolaNotFound) { }
            }
        }
    }
}
