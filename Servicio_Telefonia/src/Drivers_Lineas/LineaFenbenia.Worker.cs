/*
 * Runs one step of the per-line state machine that talks to a terminal over the FSK link. On
 * incoming calls it asks for the cause, downloads and deletes events and tests, sets the clock and
 * sends the end reason. On outgoing calls it dials for teleprogramming, firmware, dataflash,
 * overlay, queries and direct alarms. Each TX state sends one request through _CommTerminal and
 * uses CambiarEstado to wait in an RX state with a timeout and a fallback. Progress lives in
 * fields such as _EstadoDescarga, _NReintentos, _PosicionFW and _TeleprogsActuales, so Worker must
 * be called repeatedly.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Xml.Serialization;
using PAComun;
using PAComun.ServicioTelefonia;
using Protocolo;
using BD;
using PGNucleo;

namespace Servicio_Telefonia.Drivers_Lineas
{
    internal partial class LineaFenbenia : LineaLogGenerico,
        Protocolo.IFSK, IProgramacion, IAccion, IAlarmaOnline
    {
        /// <summary>
        /// Advances the line's download state machine by one step on each call. The whole step runs
        /// under lock(this), so state changes made from other threads on this line are never seen
        /// half done.
        /// </summary>
        public override void Worker()
        {
            // Nothing is rolled back when an exception is thrown partway through a step. The
            // fields keep whatever values they had at the throw, and the lock on the line is
            // released as the exception leaves the lock block.
            try
            {
                lock (this)
                {
                    #region TIMEOUT GENERICO
                    //Entrada a  los estados se considera tiempo 0
                    //Si se tarda + del tiempo maximo -> timeout ->  ..
                    //Sale de los estados con tiempo 0
                    if (_EstadoDescarga == EstadoDescarga.LLAMANDOTP ||
                        _EstadoDescarga == EstadoDescarga.LLAMANDODF ||
                        _EstadoDescarga == EstadoDescarga.LLAMANDOFW ||
                        _EstadoDescarga == EstadoDescarga.LLAMANDOFWPERI ||
                        _EstadoDescarga == EstadoDescarga.LLAMANDOOVL)
                    {
                        // This timeout check for the outgoing-dial states runs before the
                        // busy-line test below. While dialling, the line is not yet Ocupada, so
                        // the generic check at the end would never be reached for these states.
                        TimeSpan ts = DateTime.Now - _TiempoUltimoEstado;
                        // TotalSeconds includes fractions, so with a limit of 10 the hang-up fires
                        // on the first step after 10 seconds have passed, for example at 10.2 s.
                        // The limit is the 7 or 10 seconds given by the INICIAR* state that
                        // entered the dial state.
                        if (ts.TotalSeconds > _TimeoutEstado)
                        {
                            // The call never connected, so every pending teleprogramming job in
                            // the current block is marked as failed before hanging up.
                            Log("Colgando por timeout de {0}", _EstadoDescarga.ToString());

                            // The job list is shared with other threads, so it is locked while the
                            // states are rewritten.
                            lock (_TeleprogsActuales)
                            {
                                foreach (ATControlLineas.Teleprogramacion tep in _TeleprogsActuales)
                                {
                                    // Every job in the block fails together, because they all
                                    // depended on the same outgoing call connecting.
                                    tep.Estado = EstadoTeleprogramacion.Error;
                                    tep.TextoError = Properties.Resources.LineaFenbenia_TimeoutLlamandoATerminal;
                                }
                            }

                            // The state goes to REPOSO and listeners are notified before hanging
                            // up. COLGANDO is then set with a 2-second fallback to COLGAR in case
                            // the hang-up does not complete.
                            _EstadoDescarga = EstadoDescarga.REPOSO;
                            OnCambioEstado();
                            Colgar();
                            // The COLGAR case calls Colgar again and re-enters COLGANDO, so an
                            // incomplete hang-up is retried every 2 seconds. Once the line is no
                            // longer active, the early return stops the COLGAR case and the
                            // generic timeout from running, and the loop ends by itself.
                            CambiarEstado(EstadoDescarga.COLGANDO, 2, EstadoDescarga.COLGAR);

                        }
                    }

                    // An idle line only gets past this point in a state that starts an outgoing
                    // call (INICIAR*) or follows one (LLAMANDOLLAMADA, ERRORLLAMADA,
                    // LLAMANDOCONSULTA, ERRORCONSULTA). Every other state needs an active call,
                    // so the step returns here.
                    if (Estado != EstadoLinea.SIP_ACTIVA &&
                        _EstadoDescarga != EstadoDescarga.INICIARTP &&
                        _EstadoDescarga != EstadoDescarga.INICIARFW &&
                        _EstadoDescarga != EstadoDescarga.INICIARFWPERI &&
                        _EstadoDescarga != EstadoDescarga.INICIARDF &&
                        _EstadoDescarga != EstadoDescarga.INICIAROVL &&
                        _EstadoDescarga != EstadoDescarga.INICIARCONSULTA &&
                        _EstadoDescarga != EstadoDescarga.INICIARLLAMADA &&
                        _EstadoDescarga != EstadoDescarga.LLAMANDOLLAMADA &&
                        _EstadoDescarga != EstadoDescarga.LLAMANDOCONSULTA &&
                        _EstadoDescarga != EstadoDescarga.ERRORCONSULTA &&
                        _EstadoDescarga != EstadoDescarga.ERRORLLAMADA)
                        return;
                    // The periodic update of the terminal link only runs on lines that passed the
                    // check above.
                    _CommTerminal.ActualizarPeriodico();
                    #endregion


                    // Most TX* states share one retry pattern. Above 5 the attempt is abandoned,
                    // so at most six requests are sent (counter 0 to 5). The first send goes
                    // straight out, and only retries call IniciarTransmision again. Each send
                    // moves to the matching RX* state with a timeout whose fallback is the same
                    // TX* state, and the RX side advances the flow when a reply arrives.
                    switch (_EstadoDescarga)
                    {
                        // TXCAUSA is the first request on an incoming call. The expected-call
                        // lookup runs again on every pass, including retries after a timeout. An
                        // expected call registered between two cause requests therefore still
                        // takes over the call.
                        case (EstadoDescarga.TXCAUSA):
			    // The controller fills this through the out parameter.
			    ATControlLineas.LlamadaEsperada LlamadaEsperada;
                            
                            // An expected call registered for this phone number takes priority
                            // over the normal cause request.
                            _ControlLineas.HayLlamadaEsperada(_Telefono, out LlamadaEsperada);
                            // Only a null result runs the normal cause exchange. An expected call
                            // of a type other than the three handled below sends nothing in this
                            // step and leaves the state unchanged.
                            if (LlamadaEsperada != null)
                            {
                                // For an ATX expected call, the line waits for further calls for
                                // up to TiempoMaxRespuesta. If nothing happens in that time it
                                // falls to COLGARNORESP.
                                if (LlamadaEsperada.TipoLlamada == ATControlLineas.LlamadaEsperada.TTipoLlamada.ATX)
                                {
				    // ESPERANDOLLAMADAS measures its idle time from this timestamp. Clearing
				    // _LlamadaEnCurso lets the idle rule end the call once that time has run out.
				    _TiempoEsperandoLlamadas = DateTime.Now;
                                    _LlamadaEnCurso = false;
                                    // TiempoMaxRespuesta comes from the service configuration and
                                    // is the outer limit. If the idle rule has not already ended
                                    // the call, the generic timeout moves the line to COLGARNORESP
                                    // after that many seconds.
                                    CambiarEstado(EstadoDescarga.ESPERANDOLLAMADAS, _ControlLineas.Servicio.MiConfiguracion.TiempoMaxRespuesta, EstadoDescarga.COLGARNORESP);
                                    // The state is changed before the controller is notified, so
                                    // the line is already in ESPERANDOLLAMADAS when the controller
                                    // handles the expected call.
                                    _ControlLineas.LlamadaEsperadaRecibida(LlamadaEsperada, this);
                                }
                                else
                                    if (LlamadaEsperada.TipoLlamada == ATControlLineas.LlamadaEsperada.TTipoLlamada.ALARMADIRECTA)
                                    {
                                        // A direct alarm call. The audio path is opened only if
                                        // the controller accepts the picked-up call; otherwise the
                                        // line goes back to waiting for calls.
                                        _ControlLineas.LlamadaEsperadaRecibida(LlamadaEsperada, this);
                                        // The expected call is reported first, and the
                                        // controller's answer about the picked-up call then
                                        // decides between audio and waiting.
                                        bool Aceptada = _ControlLineas.OnLlamadaDirectaDescolgada(this);
                                        // With _Audio true, TXCONECTARAUDIO sends Conectar instead
                                        // of Desconectar.
                                        _Audio = true;
                                        _NReintentos = 0;
                                        // Transmission is started here for the first audio
                                        // request. TXCONECTARAUDIO itself also calls
                                        // IniciarTransmision on every pass.
                                        _CommTerminal.IniciarTransmision();
                                        // If no reply comes within 5 seconds, the fallback
                                        // FINPROTOCONV still takes the line into conversation.
                                        if (Aceptada)
                                            CambiarEstado(EstadoDescarga.TXCONECTARAUDIO, 5, EstadoDescarga.FINPROTOCONV);
                                        else
                                        {
                                            // The refused call is marked as no longer in progress,
                                            // so the idle rule in ESPERANDOLLAMADAS can close the
                                            // line.
                                            _LlamadaEnCurso = false;
                                            _TiempoEsperandoLlamadas = DateTime.Now;
                                            CambiarEstado(EstadoDescarga.ESPERANDOLLAMADAS, _ControlLineas.Servicio.MiConfiguracion.TiempoMaxRespuesta, EstadoDescarga.COLGARNORESP);
                                        }
                                        // Returns at once so that nothing below in this step acts
                                        // on the state just chosen.
                                        return;
                                    }
                                    else
                                    if (LlamadaEsperada.TipoLlamada == ATControlLineas.LlamadaEsperada.TTipoLlamada.CODIFICACION)
                                    {
                                        // For a card-coding call, Extra must hold an int person id
                                        // and Extra2 a ResultadoConsulta. Any other type throws
                                        // here, and the outer catch logs it.
                                        _IDPersonaTarjeta = (int)LlamadaEsperada.Extra;
                                        // Both values stay on the line so that later steps of the
                                        // coding exchange can read them.
                                        _RespuestaCodificacion = (PAComun.ServicioAlarmas.RespuestaConsultaTarjeta.ResultadoConsulta)LlamadaEsperada.Extra2;
                                        // The coding request is sent on the next step from
                                        // TXACTIVARCODIFICACIONONLINE, which has its own retry
                                        // limit.
                                        CambiarEstado(EstadoDescarga.TXACTIVARCODIFICACIONONLINE, 2, EstadoDescarga.COLGAR);
                                    }
                            }
                            else
                            {
                                // After six unanswered cause requests the call ends with reason
                                // ErrorCausa.
                                if (_NReintentos > 5)
                                {
                                    // With ErrorCausa, FINALIZAR skips the event count and goes
                                    // straight to sending the end reason.
                                    _Motivo = MotivoFinalizacion.ErrorCausa;
                                    CambiarEstado(EstadoDescarga.FINALIZAR, 2, EstadoDescarga.COLGAR);
                                    return;
                                }
                                if (_NReintentos != 0)
                                    _CommTerminal.IniciarTransmision();
                                PeticionCausa Causa = new PeticionCausa();
                                _CommTerminal.EnviarPeticion(Causa);
                                // A full trace with no reply: counter 0 sends and waits 5 s in
                                // RXCAUSA, the timeout returns here, counter 1 restarts
                                // transmission and sends again, and so on. After the sixth send
                                // the counter is 6, and the next pass ends the call, about 30
                                // seconds after the first request.
                                CambiarEstado(EstadoDescarga.RXCAUSA, 5, EstadoDescarga.TXCAUSA);
                                // The counter is increased after the state change, so it always
                                // equals the number of cause requests sent.
                                _NReintentos++;

                            }
                            break;
                        // COLGARNORESP is reached as the fallback when ESPERANDOLLAMADAS runs past
                        // TiempoMaxRespuesta. ErrorCausa makes FINALIZAR skip the event download.
                        case (EstadoDescarga.COLGARNORESP):
                            _Motivo = MotivoFinalizacion.ErrorCausa;
                            CambiarEstado(EstadoDescarga.FINALIZAR, 2, EstadoDescarga.COLGAR);
                            break;
                        // COLGAR is used as a fallback by many states. It always ends in COLGANDO
                        // with itself as fallback, which makes the 2-second hang-up loop described
                        // above.
                        case (EstadoDescarga.COLGAR):
                            Colgar();
                            CambiarEstado(EstadoDescarga.COLGANDO, 2, EstadoDescarga.COLGAR);
                            break;
                        // There are two ways out of this state. One is the idle rule below, which
                        // needs no call in progress. The other is the TiempoMaxRespuesta timeout
                        // to COLGARNORESP. While _LlamadaEnCurso is true, only the timeout
                        // applies.
                        case (EstadoDescarga.ESPERANDOLLAMADAS):
                            TimeSpan ts = DateTime.Now - _TiempoEsperandoLlamadas;
                            // Waits more than 10 seconds with no call in progress, then ends the
                            // call with reason SoloLlamada.
                            if (ts.Seconds > 10 && !_LlamadaEnCurso)
                            {
                                // SoloLlamada tells FINALIZAR there is nothing to download, so the
                                // next request is the end reason itself.
                                _Motivo = MotivoFinalizacion.SoloLlamada;
                                CambiarEstado(EstadoDescarga.FINALIZAR, 2, EstadoDescarga.COLGAR);
                            }
                            break;
                        // Every path that ends an incoming call passes through here with _Motivo
                        // already set. The next state is given itself as fallback, so a timeout
                        // before its first send only re-enters it.
                        case (EstadoDescarga.FINALIZAR):
                            // The event counters are reset before the end-of-call path is chosen.
                            _EventosPendientes = 0;
                            _EventoActual = 0;
                            // When there is nothing to download (only a call, or no cause
                            // received), the line goes straight to sending the end reason. Every
                            // other reason first asks for the event count.
                            if (_Motivo == MotivoFinalizacion.SoloLlamada ||
                                _Motivo == MotivoFinalizacion.ErrorCausa)
                                CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                            else
                                CambiarEstado(EstadoDescarga.TXNUMEVENTOS, 5, EstadoDescarga.TXNUMEVENTOS);
                            // The retry counter is reset so the next TX state starts with a fresh
                            // send.
                            _NReintentos = 0;
                            break;
                        case (EstadoDescarga.TXNUMEVENTOS):
                            // Giving up here only hangs up. The state is not changed and no end
                            // reason is sent, and the early return for an inactive line then keeps
                            // the step idle. Every TX state that calls Colgar when its retries run
                            // out behaves the same way.
                            if (_NReintentos > 5) { Colgar(); return; }
                            if (_NReintentos != 0) _CommTerminal.IniciarTransmision();
                            // The request carries no parameters. Only the state it leads to,
                            // RXNUMEVENTOS, tells the reply apart from the keep-alive use of the
                            // same request in TXTRAMATP.
                            _CommTerminal.EnviarPeticion(new PeticionNumEventos());
                            CambiarEstado(EstadoDescarga.RXNUMEVENTOS, 5, EstadoDescarga.TXNUMEVENTOS);
                            _NReintentos++;
                            break;
                        case (EstadoDescarga.TXFECHA):
                            if (_NReintentos > 5) { Colgar(); return; }
                            if (_NReintentos != 0) _CommTerminal.IniciarTransmision();
                            // The terminal's clock is read in this exchange, before it is set in
                            // TXPONERENHORA.
                            _CommTerminal.EnviarPeticion(new PeticionHora());
                            CambiarEstado(EstadoDescarga.RXFECHA, 5, EstadoDescarga.TXFECHA);
                            _NReintentos++;
                            break;
                        case (EstadoDescarga.TXPETICIONEVENTOS):
                            if (_NReintentos > 5) { Colgar(); return; }
                            // Within this method, _EventoActual and _EventosPendientes are only
                            // reset in FINALIZAR. A retry therefore asks for exactly the same
                            // batch as the attempt that timed out.
                            if (_NReintentos != 0) _CommTerminal.IniciarTransmision();
                            // Events are requested in batches of at most 16. For example, 40
                            // pending events give requests of 16, 16 and 8, with _EventoActual
                            // marking the start of each batch.
                            if (_EventosPendientes > 16)
                                _CommTerminal.EnviarPeticion(new PeticionDescargaEventos((byte)_EventoActual, (byte)16));
                            else
                                _CommTerminal.EnviarPeticion(new PeticionDescargaEventos((byte)_EventoActual, (byte)_EventosPendientes));
                            CambiarEstado(EstadoDescarga.RXPETICIONEVENTOS, 5, EstadoDescarga.TXPETICIONEVENTOS);
                            _NReintentos++;
                            break;
                        case (EstadoDescarga.TXBORRAREVENTOS):
                            if (_NReintentos > 5) { Colgar(); return; }
                            if (_NReintentos != 0) _CommTerminal.IniciarTransmision();
                            // The delete request carries the same _EventoActual counter that marks
                            // where each downloaded batch starts.
                            _CommTerminal.EnviarPeticion(new PeticionBorrarEventos((byte)_EventoActual));
                            CambiarEstado(EstadoDescarga.RXBORRAREVENTOS, 5, EstadoDescarga.TXBORRAREVENTOS);
                            _NReintentos++;
                            break;
                        case (EstadoDescarga.TXPONERENHORA):
                            if (_NReintentos > 5) { Colgar(); return; }
                            if (_NReintentos != 0) _CommTerminal.IniciarTransmision();
                            // DateTime.Now is read at send time, so every retry sends the current
                            // time rather than the time of the first attempt.
                            _CommTerminal.EnviarPeticion(new PeticionPonerEnHora(DateTime.Now));
                            CambiarEstado(EstadoDescarga.RXPONERENHORA, 5, EstadoDescarga.TXPONERENHORA);
                            _NReintentos++;
                            break;
                        case (EstadoDescarga.TXNUMPRUEBAS):
                            if (_NReintentos > 5) { Colgar(); return; }
                            if (_NReintentos != 0) _CommTerminal.IniciarTransmision();
                            _CommTerminal.EnviarPeticion(new PeticionNumPruebas());
                            CambiarEstado(EstadoDescarga.RXNUMPRUEBAS, 5, EstadoDescarga.TXNUMPRUEBAS);
                            _NReintentos++;
                            break;
                        // Tests reuse _EventosPendientes and _EventoActual. Those counters
                        // therefore have to hold the test figures by the time this state runs,
                        // because FINALIZAR resets them only before the event phase.
                        case (EstadoDescarga.TXPETICIONPRUEBAS):
                            if (_NReintentos > 5) { Colgar(); return; }
                            if (_NReintentos != 0) _CommTerminal.IniciarTransmision();
                            // Tests are requested in batches the same way as events, at most 16
                            // per request.
                            if (_EventosPendientes > 16)
                                _CommTerminal.EnviarPeticion(new PeticionDescargaPruebas((byte)_EventoActual, (byte)16));
                            else
                                _CommTerminal.EnviarPeticion(new PeticionDescargaPruebas((byte)_EventoActual, (byte)_EventosPendientes));
                            CambiarEstado(EstadoDescarga.RXPETICIONPRUEBAS, 5, EstadoDescarga.TXPETICIONPRUEBAS);
                            _NReintentos++;
                            break;
                        case (EstadoDescarga.TXBORRARPRUEBAS):
                            if (_NReintentos > 5) { Colgar(); return; }
                            if (_NReintentos != 0) _CommTerminal.IniciarTransmision();
                            // Unlike the event delete, this request carries no position.
                            _CommTerminal.EnviarPeticion(new PeticionBorrarPruebas());
                            CambiarEstado(EstadoDescarga.RXBORRARPRUEBAS, 5, EstadoDescarga.TXBORRARPRUEBAS);
                            _NReintentos++;
                            
                            break;
                        // TXMOTIVOFIN is entered both at the normal end of a download and as the
                        // common exit of the teleprogramming, firmware, dataflash, overlay, query
                        // and action paths. That is why the reuse checks below sit here.
                        case (EstadoDescarga.TXMOTIVOFIN):

                            // This flag starts true and is cleared by any branch that reuses the
                            // call. The end-reason request at the bottom runs only while it is
                            // still true.
                            bool SeguirEnviandoMotivo = true;
                            // The time of the last hang-up on this phone is recorded whichever
                            // branch follows.
                            ColgadoUltimoTelefono = DateTime.Now;

                            // Before the end reason is sent, the call may be reused: first to
                            // enter coding mode, then, on auto-check calls when
                            // TeleprogSoloAutochk is set, for pending teleprogramming, firmware or
                            // overlay. Any branch that takes over clears SeguirEnviandoMotivo.
                            if (_EntrarEnModoCodificacionAlAcabar)
                            {
                                // The flag is cleared when giving up, so the next call does not
                                // try coding mode again.
                                if (_NReintentos > 5) { _EntrarEnModoCodificacionAlAcabar = false; Colgar(); return; }
                                if (_NReintentos != 0) _CommTerminal.IniciarTransmision();
                                _CommTerminal.EnviarPeticion(new PeticionActivarModoCodificar());
                                // A timeout on the coding-mode reply comes back to TXMOTIVOFIN.
                                CambiarEstado(EstadoDescarga.RXMODOCODIFICAR, 5, EstadoDescarga.TXMOTIVOFIN);
                                SeguirEnviandoMotivo = false;
                            }
                            else
                            if (_EsAutochk && _ControlLineas.Servicio.MiConfiguracion.TeleprogSoloAutochk)
                            {
                                // A new data context is opened for this step. It finds the
                                // terminal by phone number and, further down, loads the firmware
                                // row for that terminal's type.
                                BDDataContext bd = new BDDataContext();

                                // A null result means no terminal record matches _Telefono.
                                // Nothing is reused, and the end reason goes out as normal.
                                REC_Recurso dato = DarTerminal(_Telefono, bd);
                                if (dato != null)
                                {
                                    // The terminal id is kept on the line so that the firmware and
                                    // overlay lookups below, and the jobs they return, refer to
                                    // the same terminal.
                                    _IDTerminalProgramando = dato.ID;
                                    // Loads the next block of pending teleprogramming jobs for the
                                    // terminal into _TeleprogsActuales.
                                    DarBloqueTeleprogs(null);
                                    // A non-empty block reuses the open call for teleprogramming
                                    // right away, instead of hanging up and dialling out later.
                                    if (_TeleprogsActuales.Count != 0)
                                    {
                                        // The counter is reset so that the teleprogramming frames
                                        // get their own full set of attempts.
                                        _NReintentos = 0;
                                        // Terminals with a version below 265 get keep-alive
                                        // requests between frames. See TXTRAMATP.
                                        if (_VersionTerminal < 265)
                                            _TeleprogKeepAlive = true;
                                        else
                                            _TeleprogKeepAlive = false;

                                        // The frame count starts at zero, so on a keep-alive
                                        // terminal three frames go out before the first
                                        // event-count request takes a frame's turn.
                                        _NumTramasEnviadas = 0;
                                        // TXTRAMATP is its own fallback, so a missed first step
                                        // only re-enters it.
                                        CambiarEstado(EstadoDescarga.TXTRAMATP, 5, EstadoDescarga.TXTRAMATP);
                                        SeguirEnviandoMotivo = false;
                                    }
                                    // Firmware and overlay are looked at only when there was no
                                    // teleprogramming block. Main firmware goes first, and only
                                    // when the controller allows a firmware update now.
                                    if (SeguirEnviandoMotivo)
                                    {
                                        // Both pending jobs are fetched before either is chosen.
                                        ATControlLineas.Teleprogramacion telefw = _ControlLineas.DarTeleprogFWPendiente(_IDTerminalProgramando);
                                        ATControlLineas.Teleprogramacion telefwovl = _ControlLineas.DarTeleprogOVLPendiente(_IDTerminalProgramando);
                                        // Overlay is considered only when there is no firmware job
                                        // or the controller does not allow a firmware update now.
                                        // A pending firmware job that is not allowed yet therefore
                                        // does not block a pending overlay.
                                        if (telefw != null &&
                                            _ControlLineas.SePuedeActualizarFW())
                                        {
                                            // Any failure while loading the firmware (no resource,
                                            // configuration or firmware row) lands in the empty
                                            // catch. SeguirEnviandoMotivo then stays true, so the
                                            // call ends normally.
                                            try
                                            {
                                                REC_Recurso r = bd.REC_Recursos.FirstOrDefault(x => x.ID == _IDTerminalProgramando);
                                                // The as-cast yields null when the stored
                                                // configuration is not a Terminal. Reading
                                                // TipoTerminal on the next line then throws into the
                                                // empty catch.
                                                PAComun.ConfiguracionRecursosXML.Terminal Conf = r.LeerConfiguracion() as PAComun.ConfiguracionRecursosXML.Terminal;
                                                // Firmware is matched by terminal type only. The
                                                // first SAT_Firmware row with that IDTipoTerminal is
                                                // used.
                                                SAT_Firmware fw = bd.SAT_Firmwares.FirstOrDefault(x => x.IDTipoTerminal == (int)Conf.TipoTerminal);
                                                // The firmware of the terminal's type is sent in
                                                // full, starting from position 0.
                                                _Firmware = fw.Firmware.ToArray();
                                                // The current job list is replaced by the single
                                                // firmware job.
                                                _TeleprogsActuales.Clear();
                                                _TeleprogsActuales.Add(telefw);
                                                // The job is marked as starting only after the image
                                                // is loaded. A failure before this point leaves the
                                                // job untouched.
                                                telefw.Estado = EstadoTeleprogramacion.Comenzando;
                                                // _PosicionFW is the byte offset in _Firmware of the
                                                // next frame. TXTRAMAFW reads 128 bytes from there.
                                                _PosicionFW = 0;
                                                // TXTRAMAFW is its own fallback with a 1-second
                                                // limit, so the first frame goes out on the next
                                                // step either way.
                                                CambiarEstado(EstadoDescarga.TXTRAMAFW, 1, EstadoDescarga.TXTRAMAFW);
                                                SeguirEnviandoMotivo = false;
                                            }
                                            catch
                                            {
                                            }
                                        }
                                        else
                                            if (telefwovl != null)
                                            {
                                                try
                                                {
                                                    REC_Recurso r = bd.REC_Recursos.FirstOrDefault(x => x.ID == _IDTerminalProgramando);
                                                    PAComun.ConfiguracionRecursosXML.Terminal Conf = r.LeerConfiguracion() as PAComun.ConfiguracionRecursosXML.Terminal;
                                                    SAT_Firmware fw = null;

                                                    // The row is looked up by terminal type exactly as
                                                    // for the main firmware. Only the column that is
                                                    // read differs.
                                                    fw = bd.SAT_Firmwares.FirstOrDefault(x => x.IDTipoTerminal == (int)Conf.TipoTerminal);
                                                    // The overlay is taken from the same firmware row as
                                                    // the main image.
                                                    _Firmware = fw.Overlay.ToArray();
                                                    _TeleprogsActuales.Clear();
                                                    _TeleprogsActuales.Add(telefwovl);
                                                    telefwovl.Estado = EstadoTeleprogramacion.Comenzando;
                                                    _PosicionFW = 0;
                                                    // The overlay is streamed from TXTRAMAOVL, where
                                                    // frames below position 0x400 are sent as zeros.
                                                    CambiarEstado(EstadoDescarga.TXTRAMAOVL, 1, EstadoDescarga.TXTRAMAOVL);
                                                    SeguirEnviandoMotivo = false;
                                                }
                                                catch
                                                {
                                                }
                                            }
                                    }
                                }

                            }
                            // Runs when no other branch took over the call.
                            if (SeguirEnviandoMotivo)
                            {
                                // After six unanswered end-reason requests the line only hangs up.
                                if (_NReintentos > 5) { Colgar(); return; }
                                if (_NReintentos != 0) _CommTerminal.IniciarTransmision();
                                // Telling the terminal why the call ends is the last exchange
                                // before hanging up.
                                _CommTerminal.EnviarPeticion(new PeticionFinalizarLlamada(_Motivo));
                                // ColgadoUltimoTelefono is refreshed on every pass through
                                // TXMOTIVOFIN. Because retries pass through it too, it records the
                                // time of the last attempt.
                                CambiarEstado(EstadoDescarga.RXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                                _NReintentos++;
                            }
                            break;
                        case (EstadoDescarga.TXVERUCR):
                            if (_NReintentos > 5) { Colgar(); return; }
                            if (_NReintentos != 0) _CommTerminal.IniciarTransmision();
                            // This sends a request for the state of the UCRs and waits in
                            // RXVERUCR. It uses the common six-send limit.
                            _CommTerminal.EnviarPeticion(new PeticionEstadoUCRs());
                            CambiarEstado(EstadoDescarga.RXVERUCR, 5, EstadoDescarga.TXVERUCR);
                            _NReintentos++;
                            break;
                        case (EstadoDescarga.TXVERPERIS):
                            if (_NReintentos > 5) { Colgar(); return; }
                            if (_NReintentos != 0) _CommTerminal.IniciarTransmision();
                            // This is the same GetVersion request that TXTIPOSPERI sends. Only the
                            // RX state it waits in differs, and that is what decides how the reply
                            // is handled.
                            _CommTerminal.EnviarPeticion(new PeticionOperacionFirmwarePeriferico(OperacionFirmwarePeriferico.GetVersion, 0, 0, 0, 0, 0));
                            CambiarEstado(EstadoDescarga.RXVERPERIS, 5, EstadoDescarga.TXVERPERIS);
                            _NReintentos++;
                            break;
                        // The INICIAR* states start on an idle line, and the busy-line check above
                        // lets them through. A job list that is empty at this point makes the line
                        // hang up instead of dialling.
                        case (EstadoDescarga.INICIARTP):
                            if (_TeleprogsActuales.Count != 0)
                            {
                                string Destino;
                                // Building the SIP destination. With no bridge extension, the
                                // terminal's own extension is dialled with the outgoing prefix.
                                // With a bridge extension, the bridge is dialled instead. The host
                                // is IPCentralTeleprog when it is set, otherwise IPCentral. For
                                // example, prefix "9", extension "2001" and IPCentral "pbx" give
                                // "sip:92001@pbx". The same rules are repeated in every INICIAR*
                                // state.
                                if (String.IsNullOrEmpty(_ControlLineas.Servicio.MiConfiguracion.ExtensionPuenteTeleprog))
                                {
                                    if (String.IsNullOrEmpty(_ControlLineas.Servicio.MiConfiguracion.IPCentralTeleprog))
                                        Destino = "sip:" + _ControlLineas.Servicio.MiConfiguracion.PrefijoSalienteTeleprog + _TeleprogsActuales[0].Extension + "@" + _ControlLineas.Servicio.MiConfiguracion.IPCentral;
                                    else
                                        Destino = "sip:" + _ControlLineas.Servicio.MiConfiguracion.PrefijoSalienteTeleprog + _TeleprogsActuales[0].Extension + "@" + _ControlLineas.Servicio.MiConfiguracion.IPCentralTeleprog;
                                }
                                else
                                {
                                    // With a bridge, the terminal's own extension is not part of
                                    // the URI at all. For example, bridge extension "800" and
                                    // IPCentralTeleprog "tp" give "sip:800@tp".
                                    if (String.IsNullOrEmpty(_ControlLineas.Servicio.MiConfiguracion.IPCentralTeleprog))
                                        Destino = "sip:" + _ControlLineas.Servicio.MiConfiguracion.ExtensionPuenteTeleprog + "@" + _ControlLineas.Servicio.MiConfiguracion.IPCentral;
                                    else
                                        Destino = "sip:" + _ControlLineas.Servicio.MiConfiguracion.ExtensionPuenteTeleprog + "@" + _ControlLineas.Servicio.MiConfiguracion.IPCentralTeleprog;
                                }
                                // The caller id presented depends on the exchange type. Three
                                // types use CallIDTeleprog and NoAplica uses this line's
                                // extension. Any other type presents nothing extra.
                                if (_ControlLineas.Servicio.MiConfiguracion.TipoCentral == ConfiguracionServicioTelefonia.TipoCentralIP.Bticino ||
                                    _ControlLineas.Servicio.MiConfiguracion.TipoCentral == ConfiguracionServicioTelefonia.TipoCentralIP.Panasonic ||
                                    _ControlLineas.Servicio.MiConfiguracion.TipoCentral == ConfiguracionServicioTelefonia.TipoCentralIP.Archcom)
                                    SuplantarExtension(_ControlLineas.Servicio.MiConfiguracion.CallIDTeleprog);
                                else
                                    if (_ControlLineas.Servicio.MiConfiguracion.TipoCentral == ConfiguracionServicioTelefonia.TipoCentralIP.NoAplica)
                                        SuplantarExtension(Extension);

                                // CallIDTeleprog is passed to Llamar whatever the exchange type.
                                // SuplantarExtension, where it applies, is called before the call
                                // is placed.
                                Llamar(Destino, _ControlLineas.Servicio.MiConfiguracion.CallIDTeleprog);
                                
                                // The extension dialled is kept as the line's last phone.
                                UltimoTelefono = _TeleprogsActuales[0].Extension;

                                // A Bticino exchange gets 7 seconds to connect and the others 10.
                                // The first check in this method handles that timeout.
                                if (_ControlLineas.Servicio.MiConfiguracion.TipoCentral == ConfiguracionServicioTelefonia.TipoCentralIP.Bticino)
                                    CambiarEstado(EstadoDescarga.LLAMANDOTP, 7, EstadoDescarga.ERRORTP);
                                else
                                    CambiarEstado(EstadoDescarga.LLAMANDOTP, 10, EstadoDescarga.ERRORTP);
                            }
                            else
                                Colgar();

                            break;

                        case (EstadoDescarga.TXTRAMATP):
                            // Through a bridge extension only two frame attempts are allowed
                            // (counter 0 and 1). After that the block fails and the call is
                            // dropped without fetching another block.
                            if (!String.IsNullOrEmpty(_ControlLineas.Servicio.MiConfiguracion.ExtensionPuenteTeleprog))
                            {
                                if (_NReintentos >= 2)
                                {
                                    lock (_TeleprogsActuales)
                                    {
                                        foreach (ATControlLineas.Teleprogramacion telep in _TeleprogsActuales)
                                        {
                                            telep.Estado = EstadoTeleprogramacion.Error;
                                            telep.TextoError = Properties.Resources.LineaVelbevel_AgotadosReintentos;
                                        }
                                    }

                                    BDDataContext bd = new BDDataContext();
                                    // Each failure of a teleprogramming or update is also stored
                                    // as an ErrorTPAuto incident against the first job's terminal,
                                    // with that job's error text.
                                    bd.REC_CrearNuevaIncidencia(DateTime.Now, DarIDTerminal(_TeleprogsActuales[0].Extension, bd), (int)REC_Incidencia.TiposIncidencia.ErrorTeleprogramacion, _TeleprogsActuales[0].TextoError);
                                    bd.SubmitChanges();
                                    CambiarEstado(EstadoDescarga.COLGAR, 5, EstadoDescarga.COLGAR);
                                    return;
                                }
                            }
                            else if (_NReintentos > 5)
                            {

                                lock (_TeleprogsActuales)
                                {
                                    foreach (ATControlLineas.Teleprogramacion telep in _TeleprogsActuales)
                                    {
                                        telep.Estado = EstadoTeleprogramacion.Error;
                                        telep.TextoError = Properties.Resources.LineaVelbevel_AgotadosReintentos;
                                    }
                                }

                                BDDataContext bd = new BDDataContext();
                                bd.REC_CrearNuevaIncidencia(DateTime.Now, DarIDTerminal(_TeleprogsActuales[0].Extension, bd), (int)REC_Incidencia.TiposIncidencia.ErrorTeleprogramacion, _TeleprogsActuales[0].TextoError);
                                bd.SubmitChanges();
                                // Without a bridge, a block that ran out of retries is followed by
                                // the next block on the same call. The counter restarts at 0, so
                                // the new block gets six attempts of its own.
                                DarBloqueTeleprogs(null);
                                _NReintentos = 0;
                                if (_TeleprogsActuales.Count == 0)
                                {
                                    // When no blocks remain, the end reason is sent with COLGAR as
                                    // its fallback. A timeout here hangs up instead of sending the
                                    // end reason again, unlike most other entries to TXMOTIVOFIN.
                                    CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.COLGAR);
                                    return;
                                }
                            }
                            // The counter is increased before sending, so an exception in the send
                            // still counts as an attempt.
                            _NReintentos++;
                            try
                            {
                                // Every pass restarts transmission before sending, including the
                                // first. This differs from the common TX pattern, where only
                                // retries do.
                                _CommTerminal.IniciarTransmision();
                                // On keep-alive terminals, once 3 frames have been sent, an
                                // event-count request is sent in place of the next frame. Its
                                // reply comes back through RXTRAMATP.
                                if (_NumTramasEnviadas >= 3 && _TeleprogKeepAlive)
                                {
                                    PeticionNumEventos Pet = new PeticionNumEventos();
                                    _CommTerminal.EnviarPeticion(Pet);
                                    // The keep-alive reply comes back through RXTRAMATP, the same
                                    // state used for frame replies, and its fallback sends from
                                    // TXTRAMATP again.
                                    CambiarEstado(EstadoDescarga.RXTRAMATP, 5, EstadoDescarga.TXTRAMATP);
                                }
                                else
                                {
                                    EnviarTramaTP();
                                    // Only real frames are counted. The keep-alive request does
                                    // not increase _NumTramasEnviadas.
                                    _NumTramasEnviadas++;
                                }
                            }
                            catch (Exception exc)
                            {
                                lock (_TeleprogsActuales)
                                {
                                    foreach (ATControlLineas.Teleprogramacion telep in _TeleprogsActuales)
                                    {
                                        telep.Estado = EstadoTeleprogramacion.Error;
                                        // The exception message becomes the error text of every
                                        // job in the block, and the stored incident uses it too.
                                        telep.TextoError = exc.Message;
                                    }
                                }

                                BDDataContext bd = new BDDataContext();
                                bd.REC_CrearNuevaIncidencia(DateTime.Now, DarIDTerminal(_TeleprogsActuales[0].Extension, bd), (int)REC_Incidencia.TiposIncidencia.ErrorTeleprogramacion, _TeleprogsActuales[0].TextoError);
                                bd.SubmitChanges();
                                _NReintentos = 0;
                                // The state stays TXTRAMATP while the next block is loaded, so the
                                // following step sends the first frame of that block.
                                DarBloqueTeleprogs(null);
                                if (_TeleprogsActuales.Count == 0)
                                {
                                    // Here the end reason falls back to itself, while the
                                    // retry-exhaustion path above falls back to COLGAR.
                                    CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                                    return;
                                }
                                _NReintentos = 0;
                            }
                            break;
                        case (EstadoDescarga.ERRORTP):
                            // The dial or frame timeout failed the current jobs. The call is then
                            // closed through the end reason.
                            if (_TeleprogsActuales.Count != 0)
                            {
                                lock (_TeleprogsActuales)
                                {
                                    foreach (ATControlLineas.Teleprogramacion telep in _TeleprogsActuales)
                                    {
                                        telep.Estado = EstadoTeleprogramacion.Error;
                                        telep.TextoError = Properties.Resources.LineaVelbevel_TimeoutEnMensajeDeTeleprogramacion;
                                    }
                                }

                                BDDataContext bd = new BDDataContext();
                                bd.REC_CrearNuevaIncidencia(DateTime.Now, DarIDTerminal(_TeleprogsActuales[0].Extension, bd), (int)REC_Incidencia.TiposIncidencia.ErrorTeleprogramacion, _TeleprogsActuales[0].TextoError);
                                bd.SubmitChanges();
                                // With an empty job list nothing is recorded and the state is left
                                // as ERRORTP.
                                CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                            }
                            break;
                        // This dials exactly like INICIARTP. Only the dial state and the error
                        // fallback differ: LLAMANDOFW and ERRORFW.
                        case (EstadoDescarga.INICIARFW):
                            if (_TeleprogsActuales.Count != 0)
                            {
                                string Destino;
                                if (String.IsNullOrEmpty(_ControlLineas.Servicio.MiConfiguracion.ExtensionPuenteTeleprog))
                                {
                                    if (String.IsNullOrEmpty(_ControlLineas.Servicio.MiConfiguracion.IPCentralTeleprog))
                                        Destino = "sip:" + _ControlLineas.Servicio.MiConfiguracion.PrefijoSalienteTeleprog + _TeleprogsActuales[0].Extension + "@" + _ControlLineas.Servicio.MiConfiguracion.IPCentral;
                                    else
                                        Destino = "sip:" + _ControlLineas.Servicio.MiConfiguracion.PrefijoSalienteTeleprog + _TeleprogsActuales[0].Extension + "@" + _ControlLineas.Servicio.MiConfiguracion.IPCentralTeleprog;
                                }
                                else
                                {
                                    if (String.IsNullOrEmpty(_ControlLineas.Servicio.MiConfiguracion.IPCentralTeleprog))
                                        Destino = "sip:" + _ControlLineas.Servicio.MiConfiguracion.ExtensionPuenteTeleprog + "@" + _ControlLineas.Servicio.MiConfiguracion.IPCentral;
                                    else
                                        Destino = "sip:" + _ControlLineas.Servicio.MiConfiguracion.ExtensionPuenteTeleprog + "@" + _ControlLineas.Servicio.MiConfiguracion.IPCentralTeleprog;
                                }
                                if (_ControlLineas.Servicio.MiConfiguracion.TipoCentral == ConfiguracionServicioTelefonia.TipoCentralIP.Bticino ||
                                    _ControlLineas.Servicio.MiConfiguracion.TipoCentral == ConfiguracionServicioTelefonia.TipoCentralIP.Panasonic ||
                                    _ControlLineas.Servicio.MiConfiguracion.TipoCentral == ConfiguracionServicioTelefonia.TipoCentralIP.Archcom)
                                    SuplantarExtension(_ControlLineas.Servicio.MiConfiguracion.CallIDTeleprog);
                                else
                                    if (_ControlLineas.Servicio.MiConfiguracion.TipoCentral == ConfiguracionServicioTelefonia.TipoCentralIP.NoAplica)
                                        SuplantarExtension(Extension);

                                Llamar(Destino, _ControlLineas.Servicio.MiConfiguracion.CallIDTeleprog);
                                
                                UltimoTelefono = _TeleprogsActuales[0].Extension;

                                if (_ControlLineas.Servicio.MiConfiguracion.TipoCentral == ConfiguracionServicioTelefonia.TipoCentralIP.Bticino)
                                    CambiarEstado(EstadoDescarga.LLAMANDOFW, 7, EstadoDescarga.ERRORFW);
                                else
                                    CambiarEstado(EstadoDescarga.LLAMANDOFW, 10, EstadoDescarga.ERRORFW);
                            }
                            else
                                Colgar();

                            break;
                        case (EstadoDescarga.TXTRAMAFW):
                            // Six failed frame writes abort the firmware update.
                            if (_NReintentos > 5)
                            {
                                lock (_TeleprogsActuales)
                                {
                                    foreach (ATControlLineas.Teleprogramacion telep in _TeleprogsActuales)
                                    {
                                        telep.Estado = EstadoTeleprogramacion.Error;
                                        telep.TextoError = Properties.Resources.LineaFenbenia_ExcedidosReintentosEscrituraFirmware;
                                    }
                                }

                                BDDataContext bd = new BDDataContext();
                                bd.REC_CrearNuevaIncidencia(DateTime.Now, DarIDTerminal(_TeleprogsActuales[0].Extension, bd), (int)REC_Incidencia.TiposIncidencia.ErrorTeleprogramacion, _TeleprogsActuales[0].TextoError);
                                bd.SubmitChanges();
                                CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                                return;
                            }
                            // _PosicionFW is not moved in this state, so a retry resends the same
                            // 128 bytes.
                            if (_NReintentos != 0) _CommTerminal.IniciarTransmision();
                            // The main firmware goes out in fixed 128-byte frames. The write
                            // address is the position plus 0x00010000; for example, position 256
                            // gives address 0x00010100.
                            Byte[] Paquete = new Byte[128];
                            // The image is read in whole 128-byte frames, so _PosicionFW plus 128
                            // must not exceed _Firmware.Length.
                            Array.Copy(_Firmware, _PosicionFW, Paquete, 0, 128);
                            // Every frame also carries _VersionArchivoFW, and the data is passed
                            // as a list.
                            PeticionEscribirFirmware Petwr = new PeticionEscribirFirmware((uint)(0x00010000 + _PosicionFW), Paquete.ToList(), _VersionArchivoFW);
                            _CommTerminal.EnviarPeticion(Petwr);
                            // _NumTramasEnviadas counts every send, retries included, not only the
                            // distinct frames.
                            _NumTramasEnviadas++;
                            CambiarEstado(EstadoDescarga.RXTRAMAFW, 5, EstadoDescarga.TXTRAMAFW);
                            _NReintentos++;
                            break;
                        case (EstadoDescarga.TXVALIDARFW):
                            if (_NReintentos > 5) { Colgar(); return; }
                            if (_NReintentos != 0) _CommTerminal.IniciarTransmision();
                            // Validation and programming both send the total firmware length. For
                            // example, a 65536-byte image sends 65536.
                            _CommTerminal.EnviarPeticion(new PeticionOperacionFirmware(OperacionFirmware.Validar, (uint)_Firmware.Length));
                            CambiarEstado(EstadoDescarga.RXVALIDARFW, 5, EstadoDescarga.TXVALIDARFW);
                            _NReintentos++;
                            break;
                        case (EstadoDescarga.TXACTUALIZARFW):
                            if (_NReintentos > 5) { Colgar(); return; }
                            if (_NReintentos != 0) _CommTerminal.IniciarTransmision();
                            // Grabar sends the same total length as the validation request. The
                            // two states differ only in the operation and the RX state they wait
                            // in.
                            _CommTerminal.EnviarPeticion(new PeticionOperacionFirmware(OperacionFirmware.Grabar, (uint)_Firmware.Length));
                            CambiarEstado(EstadoDescarga.RXACTUALIZARFW, 5, EstadoDescarga.TXACTUALIZARFW);
                            _NReintentos++;
                            break;
                        case (EstadoDescarga.ERRORFW):
                            if (_TeleprogsActuales.Count != 0)
                            {
                                lock (_TeleprogsActuales)
                                {
                                    foreach (ATControlLineas.Teleprogramacion telep in _TeleprogsActuales)
                                    {
                                        telep.Estado = EstadoTeleprogramacion.Error;
                                        // The error text names the firmware update whether the
                                        // failure was the dial or a reply timeout.
                                        telep.TextoError = Properties.Resources.LineaFenbenia_TimeoutEnMensajeDeActualizarFirmware;
                                    }
                                }
                                BDDataContext bd = new BDDataContext();
                                bd.REC_CrearNuevaIncidencia(DateTime.Now, DarIDTerminal(_TeleprogsActuales[0].Extension, bd), (int)REC_Incidencia.TiposIncidencia.ErrorTeleprogramacion, _TeleprogsActuales[0].TextoError);
                                bd.SubmitChanges();
                                CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                            }
                            break;
                        // This dials exactly like INICIARTP and uses LLAMANDOFWPERI and
                        // ERRORFWPERI.
                        case (EstadoDescarga.INICIARFWPERI):
                            if (_TeleprogsActuales.Count != 0)
                            {
                                string Destino;
                                if (String.IsNullOrEmpty(_ControlLineas.Servicio.MiConfiguracion.ExtensionPuenteTeleprog))
                                {
                                    if (String.IsNullOrEmpty(_ControlLineas.Servicio.MiConfiguracion.IPCentralTeleprog))
                                        Destino = "sip:" + _ControlLineas.Servicio.MiConfiguracion.PrefijoSalienteTeleprog + _TeleprogsActuales[0].Extension + "@" + _ControlLineas.Servicio.MiConfiguracion.IPCentral;
                                    else
                                        Destino = "sip:" + _ControlLineas.Servicio.MiConfiguracion.PrefijoSalienteTeleprog + _TeleprogsActuales[0].Extension + "@" + _ControlLineas.Servicio.MiConfiguracion.IPCentralTeleprog;
                                }
                                else
                                {
                                    if (String.IsNullOrEmpty(_ControlLineas.Servicio.MiConfiguracion.IPCentralTeleprog))
                                        Destino = "sip:" + _ControlLineas.Servicio.MiConfiguracion.ExtensionPuenteTeleprog + "@" + _ControlLineas.Servicio.MiConfiguracion.IPCentral;
                                    else
                                        Destino = "sip:" + _ControlLineas.Servicio.MiConfiguracion.ExtensionPuenteTeleprog + "@" + _ControlLineas.Servicio.MiConfiguracion.IPCentralTeleprog;
                                }
                                if (_ControlLineas.Servicio.MiConfiguracion.TipoCentral == ConfiguracionServicioTelefonia.TipoCentralIP.Bticino ||
                                    _ControlLineas.Servicio.MiConfiguracion.TipoCentral == ConfiguracionServicioTelefonia.TipoCentralIP.Panasonic ||
                                    _ControlLineas.Servicio.MiConfiguracion.TipoCentral == ConfiguracionServicioTelefonia.TipoCentralIP.Archcom)
                                    SuplantarExtension(_ControlLineas.Servicio.MiConfiguracion.CallIDTeleprog);
                                else
                                    if (_ControlLineas.Servicio.MiConfiguracion.TipoCentral == ConfiguracionServicioTelefonia.TipoCentralIP.NoAplica)
                                        SuplantarExtension(Extension);
                                Llamar(Destino, _ControlLineas.Servicio.MiConfiguracion.CallIDTeleprog);
                                UltimoTelefono = _TeleprogsActuales[0].Extension;

                                if (_ControlLineas.Servicio.MiConfiguracion.TipoCentral == ConfiguracionServicioTelefonia.TipoCentralIP.Bticino)
                                    CambiarEstado(EstadoDescarga.LLAMANDOFWPERI, 7, EstadoDescarga.ERRORFWPERI);
                                else
                                    CambiarEstado(EstadoDescarga.LLAMANDOFWPERI, 10, EstadoDescarga.ERRORFWPERI);
                                // A peripheral update sends the updater image first.
                                // _EnUpdaterPeri selects which image is streamed and validated.
                                _EnUpdaterPeri = true;
                            }
                            else
                                Colgar();
                            break;

                        case (EstadoDescarga.TXTIPOSPERI):
                            if (_NReintentos > 5) { Colgar(); return; }
                            if (_NReintentos != 0) _CommTerminal.IniciarTransmision();
                            // This is the same GetVersion request as TXVERPERIS. It waits in
                            // RXTIPOSPERI, so its reply is handled as part of the peripheral
                            // update.
                            _CommTerminal.EnviarPeticion(new PeticionOperacionFirmwarePeriferico(OperacionFirmwarePeriferico.GetVersion, 0, 0, 0, 0, 0));
                            CambiarEstado(EstadoDescarga.RXTIPOSPERI, 5, EstadoDescarga.TXTIPOSPERI);
                            _NReintentos++;
                            break;


                        case (EstadoDescarga.TXTRAMAFWPERI):
                            if (_NReintentos > 5)
                            {
                                lock (_TeleprogsActuales)
                                {
                                    foreach (ATControlLineas.Teleprogramacion telep in _TeleprogsActuales)
                                    {
                                        telep.Estado = EstadoTeleprogramacion.Error;
                                        telep.TextoError = Properties.Resources.LineaFenbenia_ExcedidosReintentosEscrituraFirmwareDispositivos;
                                    }
                                }

                                BDDataContext bd = new BDDataContext();
                                bd.REC_CrearNuevaIncidencia(DateTime.Now, DarIDTerminal(_TeleprogsActuales[0].Extension, bd), (int)REC_Incidencia.TiposIncidencia.ErrorTeleprogramacion, _TeleprogsActuales[0].TextoError);
                                bd.SubmitChanges();
                                CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);

                                return;
                            }
                            if (_NReintentos != 0) _CommTerminal.IniciarTransmision();

                            S19 Firmw;

                            // Both images stay loaded. The flag alone chooses whose Datos the
                            // frames are read from, at the current _PosicionFW.
                            if (_EnUpdaterPeri)
                                Firmw = _S19Updater;
                            else
                                Firmw = _S19Firmware;

                            Byte[] PaqueteFirmwarePeriferico;

                            // Frames are at most 128 bytes, and the last one carries only what is
                            // left. For example, 300 bytes of data at position 256 give a final
                            // frame of 44 bytes.
                            if ((Firmw.Datos.Length - _PosicionFW) > 128)
                                PaqueteFirmwarePeriferico = new Byte[128];
                            else
                                PaqueteFirmwarePeriferico = new Byte[Firmw.Datos.Length - _PosicionFW];


                            // The copy length is the size of the frame buffer, so the last frame
                            // never reads past the end of Datos.
                            Array.Copy(Firmw.Datos, _PosicionFW, PaqueteFirmwarePeriferico, 0, PaqueteFirmwarePeriferico.Length);
                            // The first argument is 1 for updater frames and 0 for firmware
                            // frames. The address is the plain position within the image.
                            PeticionEscribirFirmwarePeriferico PetFwPeriferico = new PeticionEscribirFirmwarePeriferico((byte)(_EnUpdaterPeri ? 1 : 0), (uint)_PosicionFW, PaqueteFirmwarePeriferico.ToList());
                            _CommTerminal.EnviarPeticion(PetFwPeriferico);
                            _NumTramasEnviadas++;
                            CambiarEstado(EstadoDescarga.RXTRAMAFWPERI, 5, EstadoDescarga.TXTRAMAFWPERI);
                            _NReintentos++;
                            break;
                        case (EstadoDescarga.TXVALIDARFWPERI):
                            if (_NReintentos > 5) { Colgar(); return; }
                            if (_NReintentos != 0) _CommTerminal.IniciarTransmision();
                            if (_EnUpdaterPeri)
                            {
                                // The CRC starts at 0xFFFF and covers every byte of the image. It
                                // is sent with the length and base address. The updater image uses
                                // the Validar operation and the peripheral firmware uses Grabar.
                                ushort CrcUpdater = 0xFFFF;
                                foreach (byte b in _S19Updater.Datos)
                                    CrcUpdater = crcAdd(CrcUpdater, b);
                                // The updater's length, base address and CRC are sent together.
                                // The last two arguments are zero.
                                _CommTerminal.EnviarPeticion(new PeticionOperacionFirmwarePeriferico(OperacionFirmwarePeriferico.Validar, (uint)_S19Updater.Datos.Length, _S19Updater.Base, CrcUpdater, 0, 0));
                            }
                            else
                            {
                                ushort CrcFwPeriferico = 0xFFFF;
                                foreach (byte b in _S19Firmware.Datos)
                                    CrcFwPeriferico = crcAdd(CrcFwPeriferico, b);
                                // The firmware image sends the same set of fields as the updater:
                                // length, Base and CRC.
                                _CommTerminal.EnviarPeticion(new PeticionOperacionFirmwarePeriferico(OperacionFirmwarePeriferico.Grabar, (uint)_S19Firmware.Datos.Length, _S19Firmware.Base, CrcFwPeriferico, 0, 0));
                            }
                            CambiarEstado(EstadoDescarga.RXVALIDARFWPERI, 5, EstadoDescarga.TXVALIDARFWPERI);
                            _NReintentos++;
                            break;

                        case (EstadoDescarga.TXACTUALIZARFWPERI):
                            if (_NReintentos > 5)
                            {
                                lock (_TeleprogsActuales)
                                {
                                    foreach (ATControlLineas.Teleprogramacion telep in _TeleprogsActuales)
                                    {
                                        telep.Estado = EstadoTeleprogramacion.Error;
                                        telep.TextoError = Properties.Resources.LineaFenbenia_ExcedidosReintentosActualizacionDispositivos;
                                    }
                                }

                                BDDataContext bd = new BDDataContext();
                                bd.REC_CrearNuevaIncidencia(DateTime.Now, DarIDTerminal(_TeleprogsActuales[0].Extension, bd), (int)REC_Incidencia.TiposIncidencia.ErrorTeleprogramacion, _TeleprogsActuales[0].TextoError);
                                bd.SubmitChanges();
                                CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);

                                return;
                            }
                            if (_NReintentos != 0) _CommTerminal.IniciarTransmision();
                            // The position and the device type of the first job are passed as
                            // bytes.
                            _CommTerminal.EnviarPeticion(new PeticionOperacionFirmwarePeriferico(OperacionFirmwarePeriferico.Actualizar, 0, 0, 0, (byte)_PosicionFW, (byte)_TeleprogsActuales[0].TipoDispositivo));
                            // This operation gets 20 seconds instead of the usual 5.
                            CambiarEstado(EstadoDescarga.RXACTUALIZARFWPERI, 20, EstadoDescarga.TXACTUALIZARFWPERI);
                            _NReintentos++;
                            break;
                        case (EstadoDescarga.ERRORFWPERI):
                            if (_TeleprogsActuales.Count != 0)
                            {
                                lock (_TeleprogsActuales)
                                {
                                    foreach (ATControlLineas.Teleprogramacion telep in _TeleprogsActuales)
                                    {
                                        telep.Estado = EstadoTeleprogramacion.Error;
                                        telep.TextoError = Properties.Resources.LineaFenbenia_TimeoutEnMensajeDeActualizarFirmwareDePerifericos;
                                    }
                                }
                                BDDataContext bd = new BDDataContext();
                                bd.REC_CrearNuevaIncidencia(DateTime.Now, DarIDTerminal(_TeleprogsActuales[0].Extension, bd), (int)REC_Incidencia.TiposIncidencia.ErrorTeleprogramacion, _TeleprogsActuales[0].TextoError);
                                bd.SubmitChanges();
                                CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                            }
                            break;

                        // This dials exactly like INICIARTP and uses LLAMANDODF and ERRORDF.
                        case (EstadoDescarga.INICIARDF):
                            if (_TeleprogsActuales.Count != 0)
                            {
                                string Destino;
                                if (String.IsNullOrEmpty(_ControlLineas.Servicio.MiConfiguracion.ExtensionPuenteTeleprog))
                                {
                                    if (String.IsNullOrEmpty(_ControlLineas.Servicio.MiConfiguracion.IPCentralTeleprog))
                                        Destino = "sip:" + _ControlLineas.Servicio.MiConfiguracion.PrefijoSalienteTeleprog + _TeleprogsActuales[0].Extension + "@" + _ControlLineas.Servicio.MiConfiguracion.IPCentral;
                                    else
                                        Destino = "sip:" + _ControlLineas.Servicio.MiConfiguracion.PrefijoSalienteTeleprog + _TeleprogsActuales[0].Extension + "@" + _ControlLineas.Servicio.MiConfiguracion.IPCentralTeleprog;
                                }
                                else
                                {
                                    if (String.IsNullOrEmpty(_ControlLineas.Servicio.MiConfiguracion.IPCentralTeleprog))
                                        Destino = "sip:" + _ControlLineas.Servicio.MiConfiguracion.ExtensionPuenteTeleprog + "@" + _ControlLineas.Servicio.MiConfiguracion.IPCentral;
                                    else
                                        Destino = "sip:" + _ControlLineas.Servicio.MiConfiguracion.ExtensionPuenteTeleprog + "@" + _ControlLineas.Servicio.MiConfiguracion.IPCentralTeleprog;
                                }
                                if (_ControlLineas.Servicio.MiConfiguracion.TipoCentral == ConfiguracionServicioTelefonia.TipoCentralIP.Bticino ||
                                    _ControlLineas.Servicio.MiConfiguracion.TipoCentral == ConfiguracionServicioTelefonia.TipoCentralIP.Panasonic ||
                                    _ControlLineas.Servicio.MiConfiguracion.TipoCentral == ConfiguracionServicioTelefonia.TipoCentralIP.Archcom)
                                    SuplantarExtension(_ControlLineas.Servicio.MiConfiguracion.CallIDTeleprog);
                                else
                                    if (_ControlLineas.Servicio.MiConfiguracion.TipoCentral == ConfiguracionServicioTelefonia.TipoCentralIP.NoAplica)
                                        SuplantarExtension(Extension);
                                Llamar(Destino, _ControlLineas.Servicio.MiConfiguracion.CallIDTeleprog);

                                UltimoTelefono = _TeleprogsActuales[0].Extension;

                                if (_ControlLineas.Servicio.MiConfiguracion.TipoCentral == ConfiguracionServicioTelefonia.TipoCentralIP.Bticino)
                                    CambiarEstado(EstadoDescarga.LLAMANDODF, 7, EstadoDescarga.ERRORDF);
                                else
                                    CambiarEstado(EstadoDescarga.LLAMANDODF, 10, EstadoDescarga.ERRORDF);
                            }
                            else
                                Colgar();
                            break;
                        case (EstadoDescarga.TXTIPODF):
                            // If the terminal has not reported its dataflash after four requests,
                            // a default layout is assumed: 1024 pages of 264 bytes, erased in
                            // 264-byte blocks. That is 270336 bytes in all.
                            if (_NReintentos > 3)
                            {
                                _DFPages = 1024;
                                _DFPageSize = 264;
                                _DFEraseSize = 264;
                                // Both values start at 0, so the first frame of the first block is
                                // 128 bytes.
                                _AccumDF = 0;
                                _UltimaEscrituraDF = 0;
                                // The counter is reset so that TXTRAMADF starts with a fresh send
                                // and a full six attempts.
                                _NReintentos = 0;

                                // An image larger than the whole dataflash cancels the job rather
                                // than failing it, and an incident is recorded.
                                if ((_DFPages * _DFPageSize) < _Firmware.Length)
                                {
                                    lock (_TeleprogsActuales)
                                    {
                                        foreach (ATControlLineas.Teleprogramacion telep in _TeleprogsActuales)
                                        {
                                            telep.Estado = EstadoTeleprogramacion.Cancelada;
                                            // Cancelada, not Error, marks this job. The literal
                                            // text is stored as the error and also becomes the
                                            // incident text.
                                            telep.TextoError = "Dataflash incompatible con el terminal seleccionado";
                                        }
                                    }

                                    BDDataContext bd = new BDDataContext();
                                    bd.REC_CrearNuevaIncidencia(DateTime.Now, DarIDTerminal(_TeleprogsActuales[0].Extension, bd), (int)REC_Incidencia.TiposIncidencia.ErrorTeleprogramacion, _TeleprogsActuales[0].TextoError);
                                    bd.SubmitChanges();
                                    CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);

                                    return;
                                }
                                // The image is prepared with the erase size before any frame is
                                // sent. From here on, _Firmware holds the prepared data.
                                _Firmware = OptimizarDataflash(_Firmware, _DFEraseSize);
                                // With the image ready, the first dataflash frame goes out on the
                                // next step.
                                CambiarEstado(EstadoDescarga.TXTRAMADF, 5, EstadoDescarga.TXTRAMADF);
                                return;
                            }
                            if (_NReintentos != 0) _CommTerminal.IniciarTransmision();
                            PeticionDatosTerminal PetTipoDF = new PeticionDatosTerminal();
                            _CommTerminal.EnviarPeticion(PetTipoDF);
                            // Four requests are sent at most (counter 0 to 3). The fifth pass
                            // takes the default layout instead of waiting any longer.
                            CambiarEstado(EstadoDescarga.RXTIPODF, 5, EstadoDescarga.TXTIPODF);
                            _NReintentos++;
                            break;
                        case (EstadoDescarga.TXTRAMADF):
                            if (_NReintentos > 5)
                            {
                                lock (_TeleprogsActuales)
                                {
                                    foreach (ATControlLineas.Teleprogramacion telep in _TeleprogsActuales)
                                    {
                                        telep.Estado = EstadoTeleprogramacion.Error;
                                        telep.TextoError = Properties.Resources.LineaFenbenia_ExcedidosReintentosEscrituraDataflash;
                                    }
                                }

                                BDDataContext bd = new BDDataContext();
                                bd.REC_CrearNuevaIncidencia(DateTime.Now, DarIDTerminal(_TeleprogsActuales[0].Extension, bd), (int)REC_Incidencia.TiposIncidencia.ErrorTeleprogramacion, _TeleprogsActuales[0].TextoError);
                                bd.SubmitChanges();
                                CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);

                                return;
                            }
                            if (_NReintentos != 0) _CommTerminal.IniciarTransmision();

                            bool UltimaEscritura = false;
                            // Frames never cross an erase block. Each frame is 128 bytes until the
                            // end of the block, and the last one is whatever is left. For example,
                            // with 264-byte blocks the frames are 128, 128 and 8 bytes.
                            if ((_AccumDF + 128) >= _DFEraseSize)
                            {
                                // _AccumDF counts the bytes already written in the current block.
                                // For example, with _AccumDF 256 and 264-byte blocks, 256 + 128 >=
                                // 264, so this frame is 8 bytes and closes the block. With
                                // _AccumDF 136, the sum is exactly 264, so a full 128-byte frame
                                // also counts as the last one.
                                _UltimaEscrituraDF = (_DFEraseSize - _AccumDF);
                                UltimaEscritura = true;
                            }
                            else
                                _UltimaEscrituraDF = 128;
                            // The frame buffer is sized to the computed write, so every frame
                            // length matches what was copied.
                            Byte[] PaqueteDataflash = new Byte[_UltimaEscrituraDF];

                            // Frames that do not close a block are sent with CRC 0 and
                            // UltimoPaquete 0.
                            ushort CrcAcumulado = 0;
                            byte UltimoPaquete = 0;

                            Array.Copy(_Firmware, _PosicionFW, PaqueteDataflash, 0, _UltimaEscrituraDF);
                            if (UltimaEscritura)
                            {
                                // Only the last frame of a block carries a CRC. It is computed
                                // over the whole block, from its first byte, and UltimoPaquete is
                                // set to 1.
                                int iniciobloque = (_PosicionFW / _DFEraseSize) * _DFEraseSize;
                                // iniciobloque rounds _PosicionFW down to the start of its block,
                                // for example position 536 with 264-byte blocks gives 528. The
                                // loop reads _DFEraseSize bytes from there, so _Firmware must
                                // reach the end of the block.
                                for (int i = 0; i < _DFEraseSize; i++)
                                    CrcAcumulado = CrcDFAdd(CrcAcumulado, _Firmware[iniciobloque + i]);
                                UltimoPaquete = 1;
                            }
                            // The block number and the offset within it come from the position.
                            // For example, position 600 with 264-byte blocks gives block 2, offset
                            // 72.
                            PeticionEscribirDataflash PetWrDf = new PeticionEscribirDataflash((uint)(_PosicionFW / _DFEraseSize), (uint)(_PosicionFW % _DFEraseSize), PaqueteDataflash.ToList(), UltimoPaquete, CrcAcumulado);
                            // Retries resend the same frame, because _PosicionFW and _AccumDF are
                            // not changed in this state.
                            _CommTerminal.EnviarPeticion(PetWrDf);
                            _NumTramasEnviadas++;
                            CambiarEstado(EstadoDescarga.RXTRAMADF, 5, EstadoDescarga.TXTRAMADF);
                            _NReintentos++;
                            break;
                        case (EstadoDescarga.ERRORDF):
                            if (_TeleprogsActuales.Count != 0)
                            {
                                lock (_TeleprogsActuales)
                                {
                                    foreach (ATControlLineas.Teleprogramacion telep in _TeleprogsActuales)
                                    {
                                        telep.Estado = EstadoTeleprogramacion.Error;
                                        // The error text names the dataflash update whether the
                                        // failure was the dial or a reply timeout.
                                        telep.TextoError = Properties.Resources.LineaFenbenia_TimeoutEnMensajeDeActualizarDataflash;
                                    }
                                }
                                
                                BDDataContext bd = new BDDataContext();
                                bd.REC_CrearNuevaIncidencia(DateTime.Now, DarIDTerminal(_TeleprogsActuales[0].Extension, bd), (int)REC_Incidencia.TiposIncidencia.ErrorTeleprogramacion, _TeleprogsActuales[0].TextoError);
                                bd.SubmitChanges();
                                CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                            }
                            break;
                        case (EstadoDescarga.TXACCION):
                            if (_NReintentos > 5) { Colgar(); return; }
                            if (_NReintentos != 0) _CommTerminal.IniciarTransmision();
                            // Actions are taken from the head of _AccionesATX. With none left, the
                            // call moves on to the end reason.
                            if (_AccionesATX.Count != 0)
                            {
                                // Only the Prueba action carries its two parameters.
                                if (_AccionesATX[0].Accion == OperacionAlarma.Prueba)
                                    _CommTerminal.EnviarPeticion(new PeticionAccionAlarmaParams(_AccionesATX[0].Accion, _AccionesATX[0].Param1, _AccionesATX[0].Param2, 0, 0));
                                else
                                    _CommTerminal.EnviarPeticion(new PeticionAccionAlarma(_AccionesATX[0].Accion));
                                // This state never removes the head entry, so a retry resends
                                // _AccionesATX[0].
                                CambiarEstado(EstadoDescarga.RXACCION, 5, EstadoDescarga.TXACCION);
                            }
                            else
                                CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                            // The counter also increases when the state moves on to TXMOTIVOFIN.
                            // The end reason then starts with a non-zero counter and restarts
                            // transmission before its first send.
                            _NReintentos++;
                            break;
                        case (EstadoDescarga.TXTRAMAACCESOS):
                            // Both access states are handed to WorkerAccesos. The generic timeout
                            // below releases the link for TXTRAMAACCESOS when it times out into
                            // itself.
                            WorkerAccesos();
                            
                            break;
                        case (EstadoDescarga.TXTRAMAATENCION):
                            WorkerAccesos();
                            break;
                        case (EstadoDescarga.TXCONECTARAUDIO):
                            _CommTerminal.IniciarTransmision();
                            if (_Audio)
                                _CommTerminal.EnviarPeticion(new PeticionControlAudio(ControlAudio.Conectar, 1));
                            else
                                _CommTerminal.EnviarPeticion(new PeticionControlAudio(ControlAudio.Desconectar, 1));

                            // This state has no retry limit. Each 2-second timeout returns here
                            // and sends the audio request again, until a reply moves the line on.
                            CambiarEstado(EstadoDescarga.RXCONECTARAUDIO, 2, EstadoDescarga.TXCONECTARAUDIO);
                            break;
                        case (EstadoDescarga.TXACTIVARCODIFICACIONONLINE):
                            if (_NReintentos > 5) { Colgar(); return; }
                            if (_NReintentos != 0) _CommTerminal.IniciarTransmision();
                            // The coding window is sent as a single byte. For example, 30 seconds
                            // gives a request of 30 and a reply timeout of 31 seconds.
                            _CommTerminal.EnviarPeticion(new PeticionActivarCodificacionOnline((byte)_ControlLineas.Servicio.MiConfiguracion.SegundosCodificacionTarjeta));
                            // The reply timeout is one second longer than the coding window given
                            // to the terminal.
                            CambiarEstado(EstadoDescarga.RXACTIVARCODIFICACIONONLINE, _ControlLineas.Servicio.MiConfiguracion.SegundosCodificacionTarjeta + 1, EstadoDescarga.TXACTIVARCODIFICACIONONLINE);
                            _NReintentos++;
                            break;
                        case (EstadoDescarga.CODIFICANDO):
                            // The whole coding exchange is handled by WorkerCodificar on each step
                            // while the state is CODIFICANDO.
                            WorkerCodificar();
                            break;
                        case (EstadoDescarga.FINPROTOCONV):
                            // Waits up to about three one-second delays for the send buffer to
                            // empty. Then FSK is turned off and audio is enabled for a
                            // conversation of at most 300 seconds.
                            if (BufferTerminado() || _NReintentos >= 3)
                            {
                                // FSK is switched off before audio transmission is enabled, so the
                                // data link is released before the voice path opens.
                                ActivarFSK(false);
                                SetTXAudio(true);
                                // The conversation is limited to 300 seconds, after which the
                                // generic timeout moves the line to COLGAR.
                                CambiarEstado(EstadoDescarga.CONVERSACION, 300, EstadoDescarga.COLGAR);
                            }
                            else
                            {
                                // DELAY has no case of its own. It only waits for its 1-second
                                // timeout to return to FINPROTOCONV, and the counter allows this
                                // three times (0, 1, 2) before audio is enabled anyway.
                                CambiarEstado(EstadoDescarga.DELAY, 1, EstadoDescarga.FINPROTOCONV);
                                _NReintentos++;
                            }

                            break;
                        // This dials exactly like INICIARTP and uses LLAMANDOOVL and ERROROVL.
                        case (EstadoDescarga.INICIAROVL):
                            if (_TeleprogsActuales.Count != 0)
                            {
                                string Destino;
                                if (String.IsNullOrEmpty(_ControlLineas.Servicio.MiConfiguracion.ExtensionPuenteTeleprog))
                                {
                                    if (String.IsNullOrEmpty(_ControlLineas.Servicio.MiConfiguracion.IPCentralTeleprog))
                                        Destino = "sip:" + _ControlLineas.Servicio.MiConfiguracion.PrefijoSalienteTeleprog + _TeleprogsActuales[0].Extension + "@" + _ControlLineas.Servicio.MiConfiguracion.IPCentral;
                                    else
                                        Destino = "sip:" + _ControlLineas.Servicio.MiConfiguracion.PrefijoSalienteTeleprog + _TeleprogsActuales[0].Extension + "@" + _ControlLineas.Servicio.MiConfiguracion.IPCentralTeleprog;
                                }
                                else
                                {
                                    if (String.IsNullOrEmpty(_ControlLineas.Servicio.MiConfiguracion.IPCentralTeleprog))
                                        Destino = "sip:" + _ControlLineas.Servicio.MiConfiguracion.ExtensionPuenteTeleprog + "@" + _ControlLineas.Servicio.MiConfiguracion.IPCentral;
                                    else
                                        Destino = "sip:" + _ControlLineas.Servicio.MiConfiguracion.ExtensionPuenteTeleprog + "@" + _ControlLineas.Servicio.MiConfiguracion.IPCentralTeleprog;
                                }
                                if (_ControlLineas.Servicio.MiConfiguracion.TipoCentral == ConfiguracionServicioTelefonia.TipoCentralIP.Bticino ||
                                    _ControlLineas.Servicio.MiConfiguracion.TipoCentral == ConfiguracionServicioTelefonia.TipoCentralIP.Panasonic ||
                                    _ControlLineas.Servicio.MiConfiguracion.TipoCentral == ConfiguracionServicioTelefonia.TipoCentralIP.Archcom)
                                    SuplantarExtension(_ControlLineas.Servicio.MiConfiguracion.CallIDTeleprog);
                                else
                                    if (_ControlLineas.Servicio.MiConfiguracion.TipoCentral == ConfiguracionServicioTelefonia.TipoCentralIP.NoAplica)
                                        SuplantarExtension(Extension);
                                Llamar(Destino, _ControlLineas.Servicio.MiConfiguracion.CallIDTeleprog);
                                
                                UltimoTelefono = _TeleprogsActuales[0].Extension;

                                if (_ControlLineas.Servicio.MiConfiguracion.TipoCentral == ConfiguracionServicioTelefonia.TipoCentralIP.Bticino)
                                    CambiarEstado(EstadoDescarga.LLAMANDOOVL, 7, EstadoDescarga.ERROROVL);
                                else
                                    CambiarEstado(EstadoDescarga.LLAMANDOOVL, 10, EstadoDescarga.ERROROVL);
                            }
                            else
                                Colgar();

                            break;
                        case (EstadoDescarga.TXTRAMAOVL):
                            if (_NReintentos > 5)
                            {
                                lock (_TeleprogsActuales)
                                {
                                    foreach (ATControlLineas.Teleprogramacion telep in _TeleprogsActuales)
                                    {
                                        telep.Estado = EstadoTeleprogramacion.Error;
                                        telep.TextoError = Properties.Resources.LineaFenbenia_ExcedidosReintentosEscrituraFirmware;
                                    }
                                }
                                BDDataContext bd = new BDDataContext();
                                bd.REC_CrearNuevaIncidencia(DateTime.Now, DarIDTerminal(_TeleprogsActuales[0].Extension, bd), (int)REC_Incidencia.TiposIncidencia.ErrorTeleprogramacion, _TeleprogsActuales[0].TextoError);
                                bd.SubmitChanges();
                                CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                                return;
                            }
                            if (_NReintentos != 0) _CommTerminal.IniciarTransmision();
                            Byte[] Paqueteovl = new Byte[128];

                            // The first 0x400 bytes of the overlay are never sent as data. Frames
                            // below that position are all zeros.
                            if (_PosicionFW < 0x400)
                            {
                                for (int i = 0; i < 128; i++)
                                    Paqueteovl[i] = 0x00;

                            }
                            else
                                Array.Copy(_Firmware, _PosicionFW, Paqueteovl, 0, 128);

                            // The overlay address is the plain position, with no base offset added
                            // as there is for the main firmware. Each frame is 128 bytes and
                            // carries _VersionArchivoFW.
                            PeticionEscribirOverlay Petwrovl = new PeticionEscribirOverlay((uint)(_PosicionFW), Paqueteovl.ToList(), _VersionArchivoFW);
                            _CommTerminal.EnviarPeticion(Petwrovl);
                            _NumTramasEnviadas++;
                            CambiarEstado(EstadoDescarga.RXTRAMAOVL, 5, EstadoDescarga.TXTRAMAOVL);
                            _NReintentos++;

                            break;
                        case (EstadoDescarga.TXVALIDAROVL):
                            if (_NReintentos > 5) { Colgar(); return; }
                            if (_NReintentos != 0) _CommTerminal.IniciarTransmision();
                            // This CRC starts at 0 and uses PGUtilidades.Crc16, unlike the
                            // dataflash and peripheral CRCs.
                            ushort CrcFwovl = 0;
                            // The CRC and the length cover only the part after 0x400. For example,
                            // a 0x1400-byte image reports 0x1000 bytes.
                            for (int i = 0x400; i < _Firmware.Length; i++)
                                CrcFwovl = PGUtilidades.Crc16(CrcFwovl, _Firmware[i]);
                            _CommTerminal.EnviarPeticion(new PeticionVerificarOverlay((uint)(_Firmware.Length - 0x400), CrcFwovl));
                            CambiarEstado(EstadoDescarga.RXVALIDAROVL, 5, EstadoDescarga.TXVALIDAROVL);
                            _NReintentos++;
                            break;
                        case (EstadoDescarga.TXACTUALIZAROVL):
                            if (_NReintentos > 5)
                            {
                                lock (_TeleprogsActuales)
                                {
                                    foreach (ATControlLineas.Teleprogramacion telep in _TeleprogsActuales)
                                    {
                                        telep.Estado = EstadoTeleprogramacion.Error;
                                        telep.TextoError = Properties.Resources.LineaFenbenia_ExcedidosReintentosEscrituraFirmware;
                                    }
                                }

                                BDDataContext bd = new BDDataContext();
                                bd.REC_CrearNuevaIncidencia(DateTime.Now, DarIDTerminal(_TeleprogsActuales[0].Extension, bd), (int)REC_Incidencia.TiposIncidencia.ErrorTeleprogramacion, _TeleprogsActuales[0].TextoError);
                                bd.SubmitChanges();
                                CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                                return;
                            }
                            if (_NReintentos != 0) _CommTerminal.IniciarTransmision();
                            Byte[] Paqueteupdovl = new Byte[128];
                            // This sends the same write request as TXTRAMAOVL but copies real data
                            // at every position, without the zero frames below 0x400. It waits in
                            // RXACTUALIZAROVL instead.
                            Array.Copy(_Firmware, _PosicionFW, Paqueteupdovl, 0, 128);
                            PeticionEscribirOverlay Petwrupdovl = new PeticionEscribirOverlay((uint)(_PosicionFW), Paqueteupdovl.ToList(), _VersionArchivoFW);
                            _CommTerminal.EnviarPeticion(Petwrupdovl);
                            _NumTramasEnviadas++;
                            CambiarEstado(EstadoDescarga.RXACTUALIZAROVL, 5, EstadoDescarga.TXACTUALIZAROVL);
                            _NReintentos++;

                            break;
                        case (EstadoDescarga.TXRESETOVL):
                            if (_NReintentos > 5)
                            {
                                CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                                return;
                            }
                            // The reset is sent without IniciarTransmision, and after six attempts
                            // the call simply ends.
                            _CommTerminal.EnviarPeticion(new PeticionReset());
                            _NumTramasEnviadas++;
                            CambiarEstado(EstadoDescarga.RXRESETOVL, 5, EstadoDescarga.TXRESETOVL);
                            _NReintentos++;

                            break;
                        case (EstadoDescarga.ERROROVL):
                            if (_TeleprogsActuales.Count != 0)
                            {
                                lock (_TeleprogsActuales)
                                {
                                    foreach (ATControlLineas.Teleprogramacion telep in _TeleprogsActuales)
                                    {
                                        telep.Estado = EstadoTeleprogramacion.Error;
                                        telep.TextoError = Properties.Resources.LineaFenbenia_TimeoutEnMensajeDeActualizarFirmware;
                                    }
                                }
                                BDDataContext bd = new BDDataContext();
                                bd.REC_CrearNuevaIncidencia(DateTime.Now, DarIDTerminal(_TeleprogsActuales[0].Extension, bd), (int)REC_Incidencia.TiposIncidencia.ErrorTeleprogramacion, _TeleprogsActuales[0].TextoError);
                                bd.SubmitChanges();
                                CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                            }
                            break;
                        // A status query needs no job list. The extension comes from
                        // _ExtensionConsulta, and the same destination and caller-id rules as
                        // teleprogramming apply.
                        case EstadoDescarga.INICIARCONSULTA:
                            {
                                // Status queries dial _ExtensionConsulta with the same destination
                                // rules as teleprogramming.
                                string Ext = _ExtensionConsulta;
                                string Destino;

                                if (String.IsNullOrEmpty(_ControlLineas.Servicio.MiConfiguracion.ExtensionPuenteTeleprog))
                                {
                                    if (String.IsNullOrEmpty(_ControlLineas.Servicio.MiConfiguracion.IPCentralTeleprog))
                                        Destino = "sip:" + _ControlLineas.Servicio.MiConfiguracion.PrefijoSalienteTeleprog + Ext + "@" + _ControlLineas.Servicio.MiConfiguracion.IPCentral;
                                    else
                                        Destino = "sip:" + _ControlLineas.Servicio.MiConfiguracion.PrefijoSalienteTeleprog + Ext + "@" + _ControlLineas.Servicio.MiConfiguracion.IPCentralTeleprog;
                                }
                                else
                                {
                                    if (String.IsNullOrEmpty(_ControlLineas.Servicio.MiConfiguracion.IPCentralTeleprog))
                                        Destino = "sip:" + _ControlLineas.Servicio.MiConfiguracion.ExtensionPuenteTeleprog + "@" + _ControlLineas.Servicio.MiConfiguracion.IPCentral;
                                    else
                                        Destino = "sip:" + _ControlLineas.Servicio.MiConfiguracion.ExtensionPuenteTeleprog + "@" + _ControlLineas.Servicio.MiConfiguracion.IPCentralTeleprog;
                                }
                                if (_ControlLineas.Servicio.MiConfiguracion.TipoCentral == ConfiguracionServicioTelefonia.TipoCentralIP.Bticino ||
                                    _ControlLineas.Servicio.MiConfiguracion.TipoCentral == ConfiguracionServicioTelefonia.TipoCentralIP.Panasonic ||
                                    _ControlLineas.Servicio.MiConfiguracion.TipoCentral == ConfiguracionServicioTelefonia.TipoCentralIP.Archcom)
                                    SuplantarExtension(_ControlLineas.Servicio.MiConfiguracion.CallIDTeleprog);
                                else
                                    if (_ControlLineas.Servicio.MiConfiguracion.TipoCentral == ConfiguracionServicioTelefonia.TipoCentralIP.NoAplica)
                                        SuplantarExtension(Extension);
                                Llamar(Destino, _ControlLineas.Servicio.MiConfiguracion.CallIDTeleprog);
                                // The queried extension is recorded as the line's last phone.
                                UltimoTelefono = Ext;

                                if (_ControlLineas.Servicio.MiConfiguracion.TipoCentral == ConfiguracionServicioTelefonia.TipoCentralIP.Bticino)
                                    CambiarEstado(EstadoDescarga.LLAMANDOCONSULTA, 7, EstadoDescarga.ERRORCONSULTA);
                                else
                                    CambiarEstado(EstadoDescarga.LLAMANDOCONSULTA, 10, EstadoDescarga.ERRORCONSULTA);
                                

                            }
                            break;
                        // This dials _ExtensionConsulta the same way as INICIARCONSULTA. A failed
                        // dial falls back to ERRORLLAMADA, which reports the direct-call error.
                        case EstadoDescarga.INICIARLLAMADA:
                            {
                                string Ext = _ExtensionConsulta;
                                string Destino;

                                if (String.IsNullOrEmpty(_ControlLineas.Servicio.MiConfiguracion.ExtensionPuenteTeleprog))
                                {
                                    if (String.IsNullOrEmpty(_ControlLineas.Servicio.MiConfiguracion.IPCentralTeleprog))
                                        Destino = "sip:" + _ControlLineas.Servicio.MiConfiguracion.PrefijoSalienteTeleprog + Ext + "@" + _ControlLineas.Servicio.MiConfiguracion.IPCentral;
                                    else
                                        Destino = "sip:" + _ControlLineas.Servicio.MiConfiguracion.PrefijoSalienteTeleprog + Ext + "@" + _ControlLineas.Servicio.MiConfiguracion.IPCentralTeleprog;
                                }
                                else
                                {
                                    if (String.IsNullOrEmpty(_ControlLineas.Servicio.MiConfiguracion.IPCentralTeleprog))
                                        Destino = "sip:" + _ControlLineas.Servicio.MiConfiguracion.ExtensionPuenteTeleprog + "@" + _ControlLineas.Servicio.MiConfiguracion.IPCentral;
                                    else
                                        Destino = "sip:" + _ControlLineas.Servicio.MiConfiguracion.ExtensionPuenteTeleprog + "@" + _ControlLineas.Servicio.MiConfiguracion.IPCentralTeleprog;
                                }
                                if (_ControlLineas.Servicio.MiConfiguracion.TipoCentral == ConfiguracionServicioTelefonia.TipoCentralIP.Bticino ||
                                    _ControlLineas.Servicio.MiConfiguracion.TipoCentral == ConfiguracionServicioTelefonia.TipoCentralIP.Panasonic ||
                                    _ControlLineas.Servicio.MiConfiguracion.TipoCentral == ConfiguracionServicioTelefonia.TipoCentralIP.Archcom)
                                    SuplantarExtension(_ControlLineas.Servicio.MiConfiguracion.CallIDTeleprog);
                                else
                                    if (_ControlLineas.Servicio.MiConfiguracion.TipoCentral == ConfiguracionServicioTelefonia.TipoCentralIP.NoAplica)
                                        SuplantarExtension(Extension);
                                Llamar(Destino, _ControlLineas.Servicio.MiConfiguracion.CallIDTeleprog);
                                UltimoTelefono = _ExtensionConsulta;

                                if (_ControlLineas.Servicio.MiConfiguracion.TipoCentral == ConfiguracionServicioTelefonia.TipoCentralIP.Bticino)
                                    CambiarEstado(EstadoDescarga.LLAMANDOLLAMADA, 7, EstadoDescarga.ERRORLLAMADA);
                                else
                                    CambiarEstado(EstadoDescarga.LLAMANDOLLAMADA, 10, EstadoDescarga.ERRORLLAMADA);
                            }

                            break;
                        case EstadoDescarga.TXTRAMACONSULTA:
                            // A query gets three attempts. With no query pending it goes straight
                            // to the error path.
                            if (_NReintentos >= 3 || _ConsultaDatos == null)
                            {
                                // ERRORCONSULTA is its own fallback with a 1-second limit, so the
                                // error reply is sent on the next step.
                                CambiarEstado(EstadoDescarga.ERRORCONSULTA, 1, EstadoDescarga.ERRORCONSULTA);
                                return;
                            }
                            if (_NReintentos != 0) _CommTerminal.IniciarTransmision();
                            // Only the Estado query is sent. Any other query type is answered as
                            // an error.
                            if (_ConsultaDatos.Consulta == PAComun.ServicioTelefonia.ConsultarDatoTerminal.TipoConsulta.Estado)
                            {
                                PeticionConsultarDato Petcons = new PeticionConsultarDato();
                                Petcons.Consulta = ConsultaDato.Estado;
                                _CommTerminal.EnviarPeticion(Petcons);
                            }
                            else
                            {
                                CambiarEstado(EstadoDescarga.ERRORCONSULTA, 1, EstadoDescarga.ERRORCONSULTA);
                                return;
                            }
                            


                            // The query gets a 5-second reply window, falling back here for one of
                            // its three attempts.
                            CambiarEstado(EstadoDescarga.RXTRAMACONSULTA, 5, EstadoDescarga.TXTRAMACONSULTA);
                            _NReintentos++;
                            break;
                        case EstadoDescarga.ERRORCONSULTA:
                            // The requester is sent an error reply carrying the query's GUID. The
                            // query is then cleared so the reply is sent only once.
                            if (_ConsultaDatos != null)
                            {
                                RespuestaDatoTerminal Resp = new RespuestaDatoTerminal();

                                Resp.Referencia = _ConsultaDatos.GUID;
                                Resp.Respuesta = RespuestaDatoTerminal.TipoRespuesta.Error;
                                // The reply goes out through the service's Servidor, with the
                                // service passed as the sender.
                                _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, Resp);
                                _ConsultaDatos = null;
                            }
                            // A query call that was never answered is hung up, as ERRORLLAMADA does.
                            if (Estado != EstadoLinea.SIP_ACTIVA)
                            {
                                Colgar();
                                break;
                            }
                            // On a connected call the end reason is still sent before hanging up.
                            CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                            break;
                        case EstadoDescarga.TXACEPTARYCOLGAR:
                            if (_NReintentos > 5)
                            {
                                CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                                return;
                            }
                            // Every attempt restarts the transmission before sending, including
                            // the first.
                            _CommTerminal.IniciarTransmision();
                            _CommTerminal.EnviarPeticion(new PeticionControlAudio(ControlAudio.Desconectar, 1));
                            // The reply gets a 2-second window. After six attempts the call moves
                            // on to the end reason without waiting for confirmation.
                            CambiarEstado(EstadoDescarga.RXACEPTARYCOLGAR, 2, EstadoDescarga.TXACEPTARYCOLGAR);
                            _NReintentos++;
                            break;
                        case EstadoDescarga.ERRORLLAMADA:
                            // The controller is told that the direct call failed, and the linked
                            // notice is dropped before hanging up.
                            _ControlLineas.OnErrorLlamadaDirecta(IDLlamadaAlarma);
                            // The linked notice is cleared before hanging up.
                            _IDAvisoAsociado = null;
                            Colgar();


                            break;
                        case EstadoDescarga.TXSETALARMA:
                            // Five attempts at most (counter 0 to 4) before the call is treated as
                            // failed.
                            if (_NReintentos >= 5)
                            {
                                // ERRORLLAMADA is its own fallback with a 1-second limit, so the
                                // failure is reported on the next step.
                                CambiarEstado(EstadoDescarga.ERRORLLAMADA, 1, EstadoDescarga.ERRORLLAMADA);
                                return;
                            }
                            _CommTerminal.IniciarTransmision();
                            // Every attempt restarts transmission before the remote-alarm request
                            // is sent.
                            _CommTerminal.EnviarPeticion(new PeticionAlarmaRemota(1, 1));
                            CambiarEstado(EstadoDescarga.RXSETALARMA, 5, EstadoDescarga.TXSETALARMA);

                            _NReintentos++;

                            break;
                    }

                    #region TIMEOUT GENERICO
                    // Generic timeout. When the current state outlives its limit, the machine
                    // moves to the fallback state set by CambiarEstado. A TX fallback sends again
                    // with the retry counter kept.
                    TimeSpan ts2 = DateTime.Now - _TiempoUltimoEstado;
                    // This check follows the switch, so a state that CambiarEstado entered in this
                    // step starts with a fresh time and cannot time out at once. A case that
                    // returned early skips this check for that step.
                    if (ts2.TotalSeconds > _TimeoutEstado)
                    {
                        // For these write and access exchanges the link layer is still waiting for
                        // a reply. It is released first so that the retry can send.
                        if ((_EstadoDescarga == EstadoDescarga.RXTRAMAFW && _EstadoTimeout == EstadoDescarga.TXTRAMAFW) ||
                            (_EstadoDescarga == EstadoDescarga.RXTRAMAOVL && _EstadoTimeout == EstadoDescarga.TXTRAMAOVL) ||
                            (_EstadoDescarga == EstadoDescarga.TXTRAMAACCESOS && _EstadoTimeout == EstadoDescarga.TXTRAMAACCESOS))
                            _CommTerminal.SalirEsperandoRespuesta();
                        Log("Cambio por timeout de {0} a {1}", _EstadoDescarga.ToString(), _EstadoTimeout.ToString());
                        // For example, if no reply arrives within 5 seconds of a TXNUMEVENTOS
                        // request, RXNUMEVENTOS times out and the state returns to TXNUMEVENTOS
                        // with the counter at 1. The next step then restarts transmission and
                        // sends again.
                        _EstadoDescarga = _EstadoTimeout;
                        ResetTimeout();
                        // Listeners are told about the change only after the new state and timeout
                        // are in place.
                        OnCambioEstado();
                    }
                    #endregion
                }

            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the next call to Worker continues from the
                // current state.
                PGLog.LogError("Error en Actualización de líneas", ex);
            }
        }
    }
}
