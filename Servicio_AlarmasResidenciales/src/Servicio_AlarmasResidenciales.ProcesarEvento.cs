/*
 * Routes every named event handler into the single asynchronous dispatcher OnProcesarEvento_Async
 * and blocks until it completes, so to OnProcesarEvento each handler behaves as a synchronous
 * call. No handler does anything with the event beyond passing it on. The three methods at the end
 * only write a DEBUG_2 line through SetEventoLog and change no state, because the work they are
 * named for is done in the dispatcher.
 */
using PGNucleo;

namespace Servicio_AlarmasResidenciales
{
    public partial class Servicio_AlarmasResidenciales : PGServicio
    {
        // The handlers that OnProcesarEvento names: each event is handled by its branch in OnProcesarEvento_Async,
        // which the server calls for every event and which hands nested events (pending-action lists) to OnProcesarEvento.
        private void ProcesarEvento_AlarmaBelrimexAceptada(PGEvento evento) { OnProcesarEvento_Async(evento).GetAwaiter().GetResult(); }
        /// <summary>
        /// GetAwaiter().GetResult() holds the calling thread until the task finishes. It rethrows
        /// the task's exception as it is, not wrapped in an AggregateException, so a failure in a
        /// branch reaches the caller exactly as the dispatcher raised it. Every handler here
        /// follows the same pattern.
        /// </summary>
        private void ProcesarEvento_ComprobarCoherenciaTareasTerminal(PGEvento evento) { OnProcesarEvento_Async(evento).GetAwaiter().GetResult(); }
        private void ProcesarEvento_ConsultarAccionPendienteTarjeta(PGEvento evento) { OnProcesarEvento_Async(evento).GetAwaiter().GetResult(); }
        private void ProcesarEvento_ConsultarAccionesPendientesPersona(PGEvento evento) { OnProcesarEvento_Async(evento).GetAwaiter().GetResult(); }
        private void ProcesarEvento_ConsultarAccionesPendientesZona(PGEvento evento) { OnProcesarEvento_Async(evento).GetAwaiter().GetResult(); }
        private void ProcesarEvento_ConsultarAlarmasPendientesConsola(PGEvento evento) { OnProcesarEvento_Async(evento).GetAwaiter().GetResult(); }
        private void ProcesarEvento_ConsultarAlarmasPendientesLocalizacion(PGEvento evento) { OnProcesarEvento_Async(evento).GetAwaiter().GetResult(); }
        private void ProcesarEvento_ConsultarCodificacionPendiente(PGEvento evento) { OnProcesarEvento_Async(evento).GetAwaiter().GetResult(); }
        private void ProcesarEvento_ConsultarCodificacionPendientePersona(PGEvento evento) { OnProcesarEvento_Async(evento).GetAwaiter().GetResult(); }
        private void ProcesarEvento_ConsultarTareasPendientesTarjeta(PGEvento evento) { OnProcesarEvento_Async(evento).GetAwaiter().GetResult(); }
        private void ProcesarEvento_CrearAlarma(PGEvento evento) { OnProcesarEvento_Async(evento).GetAwaiter().GetResult(); }
        private void ProcesarEvento_CrearAlarma_NoEnviarUsuario(PGEvento evento) { OnProcesarEvento_Async(evento).GetAwaiter().GetResult(); }
        private void ProcesarEvento_EDITARALARMA(PGEvento evento) { OnProcesarEvento_Async(evento).GetAwaiter().GetResult(); }
        /// <summary>
        /// ELIMINARALARMA and EliminarAlarma are separate members that differ only in letter case.
        /// Both forward to the same dispatcher, so which branch runs depends on the event they
        /// receive, not on which of the two was called.
        /// </summary>
        private void ProcesarEvento_ELIMINARALARMA(PGEvento evento) { OnProcesarEvento_Async(evento).GetAwaiter().GetResult(); }
        private void ProcesarEvento_EliminarAlarma(PGEvento evento) { OnProcesarEvento_Async(evento).GetAwaiter().GetResult(); }
        private void ProcesarEvento_FINALIZARALARMA(PGEvento evento) { OnProcesarEvento_Async(evento).GetAwaiter().GetResult(); }
        private void ProcesarEvento_GenerarAceptacion(PGEvento evento) { OnProcesarEvento_Async(evento).GetAwaiter().GetResult(); }
        private void ProcesarEvento_GenerarCodificacion(PGEvento evento) { OnProcesarEvento_Async(evento).GetAwaiter().GetResult(); }
        private void ProcesarEvento_NotificarPresencia(PGEvento evento) { OnProcesarEvento_Async(evento).GetAwaiter().GetResult(); }
        private void ProcesarEvento_PresenciaBelrimex(PGEvento evento) { OnProcesarEvento_Async(evento).GetAwaiter().GetResult(); }
        /// <summary>
        /// The SAEvento_* handlers forward the same way. Any distinction between a completed
        /// action, a deleted notice, an overdue date and a new pending action is made inside
        /// OnProcesarEvento_Async from the event passed in.
        /// </summary>
        private void ProcesarEvento_SAEvento_AccionRealizada(PGEvento evento) { OnProcesarEvento_Async(evento).GetAwaiter().GetResult(); }
        private void ProcesarEvento_SAEvento_AccionRealizadaExt(PGEvento evento) { OnProcesarEvento_Async(evento).GetAwaiter().GetResult(); }
        private void ProcesarEvento_SAEvento_AvisoEliminado(PGEvento evento) { OnProcesarEvento_Async(evento).GetAwaiter().GetResult(); }
        private void ProcesarEvento_SAEvento_FechaFinEsperadaSuperada(PGEvento evento) { OnProcesarEvento_Async(evento).GetAwaiter().GetResult(); }
        private void ProcesarEvento_SAEvento_NuevaAccionPendiente(PGEvento evento) { OnProcesarEvento_Async(evento).GetAwaiter().GetResult(); }

        // What the OnProcesarEvento timer and start branches call: OnProcesarEvento_Async takes those events (cards with
        // ComprobacionTarjetasAtender, pending actions on PGEvento_InformacionServicios), so these only report.
        private void ComprobarCoherenciaTareasTerminalYTramos(bool todasCorrectas, string resumen) { SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_2, "Tarjetas de atención " + (todasCorrectas ? "descargadas" : "pendientes de descarga") + ": " + resumen); }
        /// <summary>
        /// Like the method above, this only writes a log line, so calling it repeatedly changes
        /// nothing else.
        /// </summary>
        private void ProcesarEvento_InformacionServicios() { SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_2, "Información de servicios recibida"); }
        /// <summary>
        /// Writes a fixed text, so the log shows that the initialisation code arrived but not its
        /// content.
        /// </summary>
        private void InicializarSistemaRemoto() { SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_2, "Código de inicialización del sistema recibido"); }
    }
}
