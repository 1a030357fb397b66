/*
 * A terminal state that, when its periodic method runs, asks the terminal to apply its agendas and
 * then moves to the next state. The boolean from ConfigurarAgendas only chooses which message is
 * reported: true means the programmed agenda changed, false means it did not. Either way the step
 * is reported as finished and CambiarEstado follows. UDP datagrams received meanwhile are reported
 * but not otherwise processed. An exception reports the error text and sends the terminal to its
 * error state instead.
 */
using System;
using NewServicioConfiguracionIPLib.ObjetosConfiguracionTerminal.Agendas;
using NewServicioConfiguracionIPLib.ObjetosConfiguracionTerminal;

namespace NewServicioConfiguracionIPLib.EstadosTerminalIP
{
    class EstadoGestionarAgenda : IEstadoTerminalIP
    {
        public EstadoGestionarAgenda(TerminalIP terminal)
            : base(terminal)
        {
        }

        /// <summary>
        /// The datagram is logged as a warning with its bytes and as text, and nothing else
        /// happens.
        /// </summary>
        public override void UDPMensajeRecibido(byte[] bRecepcion)
        {
            _Terminal.InterfazMensajeUDP(FServicioConfiguracionIP.TipoMensaje.Atencion, (uint)ComentariosDepuracion.RecepcionUDPActualizAgenda, false, "Recibido UDP actualizando las agendas", bRecepcion);
            _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, (uint)ComentariosDepuracion.RecepcionUDPActualizAgenda, "Recibido UDP actualizando las agendas");
        }

        protected override void MetodoPeriodicoExt()
        {
            try
            {
                _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, (uint)ComentariosDepuracion.ConfigurarAgendaUpdateAgenda, "Se carga la agenda a configurar en el terminal");
                // The work happens inside this call; a false result is not a failure, only "no
                // changes".
                if (!_Terminal.ConfigurarAgendas())
                    _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, (uint)ComentariosDepuracion.ConfigurarAgendaFinalizado, "No hay cambios en el contenido de la agenda programada en el terminal");
                else
                {
                    _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, (uint)ComentariosDepuracion.ConfigurarAgendaFinalizado, "Hay cambios en el contenido de la agenda programada en el terminal");
                }

                // Also reported when ConfigurarAgendas found nothing to change.
                _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, (uint)ComentariosDepuracion.ConfigurarAgendaFinalizado, "Finaliza correctamente el proceso de actualización de la agenda en el terminal");
                CambiarEstado();
            }
            catch (Exception e)
            {
                _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, (uint)ComentariosDepuracion.ConfigurarAgendaExcepcion, "Excepción actualizando la información de la agenda");
                _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, (uint)ComentariosDepuracion.ConfigurarAgendaExcepcion, e.Message);
                _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, (uint)ComentariosDepuracion.ConfigurarAgendaFinalizado, "Se cancela el proceso de configuración de la agenda en el terminal");

                // Replaces the normal CambiarEstado transition when any step above throws.
                _Terminal.CambiarEstadoError("Error actualizando la información de la agenda");
            }
        }

        /// <summary>
        /// Fixed text naming this state's action.
        /// </summary>
        public override string DescripcionAccion
        {
            get
            {
                return "configuración de las agendas";
            }
        }
    }
}
