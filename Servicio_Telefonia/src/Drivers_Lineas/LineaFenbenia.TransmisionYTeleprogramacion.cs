/*
 * Runs the call side and the teleprogramming side of a terminal line and drives both through a
 * state machine via CambiarEstado. The connect, hang-up and keypress callbacks from the master
 * line set the finish reason in _Motivo, set _LineaAsociada and pick the next state, and the FSK,
 * DTMF and silence methods pass audio through to the generators. Teleprogramar loads
 * _TeleprogsActuales with either a single bulk job or a batch of pending requests of one kind.
 * EnviarTramaTP then turns that list into one protocol request chosen from its first entry. Every
 * access to the list during these updates is taken under a lock on the list itself. Two database
 * routines queue RF device codes for a terminal's zones and clear pending access programming in
 * its stored configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.Odbc;
using BD;
using PAComun;
using PAComun.ServicioAlarmas;
using PGNucleo;
using Protocolo;
using PAComun.ServicioTelefonia;
using PAComun.ConfiguracionRecursosXML;
namespace Servicio_Telefonia
{
    namespace Drivers_Lineas
    {
        partial class LineaFenbenia : LineaLogGenerico, Protocolo.IFSK, IProgramacion, IAccion, IAlarmaOnline {
            /// <summary>
            /// Called when a transmission ends; FinalizarTransmision runs only if OnConexion armed
            /// the flag for a non-IP connection, and the flag is cleared afterwards either way, so
            /// at most one transmission end per arming closes the terminal transmission.
            /// </summary>
            public void OnTxFinalizada() {
                if(_FinFSKAlTerminar) {
                    _CommTerminal.FinalizarTransmision();
                }

                _FinFSKAlTerminar = false;
            }

            public void TransmitirDTMF(char tono, int duracion) {
                GeneraDTMF(tono, duracion);
            }

            public void TransmitirFSK(byte[] datos) {
                EmiteFSK(datos, true);
            }

            public void TransmitirSilencio(int duracion) {
                GeneraSilencio(duracion);
            }

            /// <summary>
            /// Decides whether the call carries audio and moves to the first conversation state,
            /// which differs between IP and non-IP connections.
            /// </summary>
            public override void OnConexion(ATLinea linea, bool ip) {
                bool hablar = true;
                // Only a LineaLlamar supplies an associated line and notice id; any other line
                // type leaves both fields as they were and always gets audio.
                if(linea is LineaLlamar) {
                    _LineaAsociada = linea;
                    _IDAvisoAsociado = (linea as LineaLlamar).IDAvisoAsociado;
                    if(((linea as LineaLlamar).SinAudio)) {
                        hablar = false;
                    }
                }
                _Motivo = MotivoFinalizacion.OK;
                if(hablar) {
                    _Audio = true;
                } else {
                    _Audio = false;
                }
                // A non-IP connection arms _FinFSKAlTerminar so the next finished transmission
                // also ends the terminal transmission, then goes to TXCONECTARAUDIO with
                // FINPROTOCONV as the second state; an IP connection goes straight to CONVERSACION
                // with a value of 300 and COLGAR.
                if(!ip) {
                    _FinFSKAlTerminar = true;
                    CambiarEstado(EstadoDescarga.TXCONECTARAUDIO, 5, EstadoDescarga.FINPROTOCONV);
                } else {
                    CambiarEstado(EstadoDescarga.CONVERSACION, 300, EstadoDescarga.COLGAR);
                }
            }
            /// <summary>
            /// Records a user-side finish and clears the associated line after queuing the
            /// FINALIZAR state, so later master-line callbacks see no linked call.
            /// </summary>
            public override void OnDesconexion(ATLinea lineaMaster) {
                _Motivo = MotivoFinalizacion.USUARIO;

                CambiarEstado(EstadoDescarga.FINALIZAR, 2, EstadoDescarga.COLGAR);
                _LineaAsociada = null;
            }

            /// <summary>
            /// Keys 0 and 5 from the master line end the session with an OK reason and ask the
            /// master line to hang up; every other key is repeated toward the terminal with the
            /// same duration.
            /// </summary>
            public override void OnLineaMasterDTMFPulsado(ATLinea lineaMaster, char tono, int duracion) {
                if((tono == '0') || (tono == '5')) {
                    _Motivo = MotivoFinalizacion.OK;

                    CambiarEstado(EstadoDescarga.FINALIZAR, 2, EstadoDescarga.COLGAR);
                    lineaMaster.SolicitarColgar();
                } else {
                    GeneraDTMF(tono, duracion);
                }
            }

            /// <summary>
            /// When the master hangs up on a non-IP line with no associated call, the service
            /// setting FinalizarMsgVozSinHablar chooses between finishing as a user hang-up and
            /// reporting an audio error; both branches reset the retry counter to 0.
            /// </summary>
            public override void OnLineaMasterColgada(ATLinea lineaMaster, bool ip) {
                if(!ip) {
                    if(_LineaAsociada == null) {
                        if(_ControlLineas.Servicio.MiConfiguracion.FinalizarMsgVozSinHablar) {
                            _Motivo = MotivoFinalizacion.USUARIO;
                            _NReintentos = 0;
                            CambiarEstado(EstadoDescarga.TXACEPTARYCOLGAR, 2, EstadoDescarga.COLGAR);
                        } else {
                            _Motivo = MotivoFinalizacion.ERRAUDIO;
                            _NReintentos = 0;
                            CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 2, EstadoDescarga.COLGAR);
                        }
                    } else {
                        _Motivo = MotivoFinalizacion.USUARIO;
                        CambiarEstado(EstadoDescarga.FINALIZAR, 2, EstadoDescarga.COLGAR);
                        _LineaAsociada = null;
                    }
                } else {
                    // IP connections only wait in DELAY before COLGAR, without touching the finish
                    // reason or the associated line.
                    CambiarEstado(EstadoDescarga.DELAY, 5, EstadoDescarga.COLGAR);
                }
            }

            /// <summary>
            /// Resets the per-session flags and the finish reason before each job, so nothing left
            /// from an earlier call or job affects the new state sequence.
            /// </summary>
            internal override bool Teleprogramar(ATControlLineas.Teleprogramacion teleprogramacion) {
                _IDTerminalProgramando = teleprogramacion.IDTerminal;
                _Colgando = false;
                _IDAvisoAsociado = null;
                _LineaAsociada = null;
                _FueraDeHora = false;
                _PruebasPendientes = false;
                _LeerTodoAlAcabar = false;
                _CIUMal = false;
                _Motivo = MotivoFinalizacion.USUARIO;

                // Firmware, data flash, device firmware and overlay jobs each replace the whole
                // current list with the single request, because they are never batched with other
                // parameters; each goes to its own start state and error state.
                if(teleprogramacion.Tipo == ATControlLineas.Teleprogramacion.TipoProgramacion.FIRMWARE) {
                    lock(_TeleprogsActuales) {
                        _TeleprogsActuales.Clear();
                        _TeleprogsActuales.Add(teleprogramacion);
                    }

                    CambiarEstado(EstadoDescarga.INICIARFW, 10, EstadoDescarga.ERRORTP);
                } else if(teleprogramacion.Tipo == ATControlLineas.Teleprogramacion.TipoProgramacion.DATAFLASH) {
                    lock(_TeleprogsActuales) {
                        _TeleprogsActuales.Clear();
                        _TeleprogsActuales.Add(teleprogramacion);
                    }

                    CambiarEstado(EstadoDescarga.INICIARDF, 10, EstadoDescarga.ERRORDF);
                } else if(teleprogramacion.Tipo == ATControlLineas.Teleprogramacion.TipoProgramacion.FIRMWAREDISPOSITIVO) {
                    lock(_TeleprogsActuales) {
                        _TeleprogsActuales.Clear();
                        _TeleprogsActuales.Add(teleprogramacion);
                    }

                    CambiarEstado(EstadoDescarga.INICIARFWPERI, 10, EstadoDescarga.ERRORTP);
                } else if (teleprogramacion.Tipo == ATControlLineas.Teleprogramacion.TipoProgramacion.OVERLAY)
                {
                    lock (_TeleprogsActuales)
                    {
                        _TeleprogsActuales.Clear();
                        _TeleprogsActuales.Add(teleprogramacion);
                    }

                    CambiarEstado(EstadoDescarga.INICIAROVL, 10, EstadoDescarga.ERROROVL);
                } else {
                    // Every other type goes through DarBloqueTeleprogs, which marks the request in
                    // process and may append more pending requests of the same kind.
                    DarBloqueTeleprogs(teleprogramacion);

                    CambiarEstado(EstadoDescarga.INICIARTP, 10, EstadoDescarga.ERRORTP);
                }

                // The result is true for every type; problems are reported later through the state
                // machine and the request states.
                return true;
            }

            /// <summary>
            /// Maps a request to a numeric kind by read or write and by parameter range; for
            /// example a read of 3200 gives 7, a write of 3600 gives 10, a write of 9001 gives 5,
            /// and a write of 1500 gives 6 if it has a mask and 1 if it has none.
            /// </summary>
            internal static int DarTipoTeleprog(ATControlLineas.Teleprogramacion teleprog) {
                // Lectura
                if(teleprog.Tipo == ATControlLineas.Teleprogramacion.TipoProgramacion.TELELEER) {
                    // texto
                    if((teleprog.Parametro >= 2000) && (teleprog.Parametro < 3000)) {
                        return 4;
                        // extra
                    } else if((teleprog.Parametro >= 3000) && (teleprog.Parametro <= 3499)) {
                        return 7;
                        // texto extra
                    } else if((teleprog.Parametro >= 3500) && (teleprog.Parametro <= 3999)) {
                        return 8;
                    } else {
                        return 3;
                    }

                    // Escritura
                } else {
                    // texto
                    if((teleprog.Parametro >= 2000) && (teleprog.Parametro < 3000)) {
                        return 2;
                        // extra
                    } else if((teleprog.Parametro >= 3000) && (teleprog.Parametro <= 3499)) {
                        return 9;
                        // texto extra
                    } else if((teleprog.Parametro >= 3500) && (teleprog.Parametro <= 3999)) {
                        return 10;
                        // alarma
                    } else if(teleprog.Parametro > 9000) {
                        return 5;
                        // andor
                    } else if(!string.IsNullOrEmpty(teleprog.Mascara)) {
                        return 6;
                    } else {
                        return 1;
                    }
                }
            }

            /// <summary>
            /// Darle nuevo TP: una teleprogramación que acaba de llegar
            /// </summary>
            private void DarBloqueTeleprogs(ATControlLineas.Teleprogramacion teleprog) {
                // Stays -1 only when no incoming request is given, in which case the first pending
                // request found sets the kind for the batch.
                int tipo = -1;

                // The list is cleared and refilled under one lock, so other users of
                // _TeleprogsActuales never see a half-built batch.
                lock(_TeleprogsActuales) {
                    _TeleprogsActuales.Clear();

                    if(teleprog != null) {
                        teleprog.Estado = EstadoTeleprogramacion.ENPROCESO;
                        _TeleprogsActuales.Add(teleprog);

                        tipo = DarTipoTeleprog(teleprog);
                    }

                    // Pending requests for the terminal stored in _IDTerminalProgramando;
                    // Teleprogramar sets that field before calling here.
                    List<ATControlLineas.Teleprogramacion> lista = _ControlLineas.DarListaTeleprogsPendientes(_IDTerminalProgramando);
                    int pendientes = 0;
                    // x counts requests added from the pending list and stops at 10, while
                    // pendientes counts requests examined and stops the loop when the pending list
                    // runs out; skipped entries advance only pendientes.
                    for(int x = 0; x < 10; ) {
                        if(pendientes >= lista.Count) {
                            break;
                        }
                        // soltar
                        if(tipo == 5) {
                            return;
                        }
			// txt
                        if((tipo == 2) || (tipo == 10) || (tipo == 4) || (tipo == 8)) {
                            if(pendientes >= 3) {
                                return;
                            }
                        }

                        ATControlLineas.Teleprogramacion t = lista[pendientes];
                        pendientes++;

                        // With a kind already fixed, a pending request joins only if it has the
                        // same kind and its parameter is not above 9000; others are skipped and
                        // stay pending.
                        if(tipo == -1) {
                            tipo = DarTipoTeleprog(t);
                        } else {
                            if((t.Parametro > 9000) || (tipo != DarTipoTeleprog(t))) {
                                continue;
                            }
                        }

                        t.Estado = EstadoTeleprogramacion.ENPROCESO;
                        t.FechaUltimoIntento = DateTime.Now;
                        t.nIntentos++;
                        _TeleprogsActuales.Add(t);

                        // Marking, timestamp and attempt count are set only for requests actually
                        // added to the batch.
                        x++;
                    }

                }
            }

            /// <summary>
            /// Builds one request frame for the whole batch from the kind of its first entry,
            /// relying on DarBloqueTeleprogs having grouped requests of one kind, then waits in
            /// RXTRAMATP for the reply.
            /// </summary>
            private void EnviarTramaTP() {
                // A read with a parameter of exactly 9000 does not match the above-9000 branch and
                // is sent as an ordinary numeric read.
                if(_TeleprogsActuales[0].Tipo == ATControlLineas.Teleprogramacion.TipoProgramacion.TELELEER) {
                    if((_TeleprogsActuales[0].Parametro >= 2000) && (_TeleprogsActuales[0].Parametro < 3000)) {
                        PeticionLeerTeleprogTexto peticion = new PeticionLeerTeleprogTexto();
                        peticion.Parametros = new List<ParametroTeleprogTexto>();

                        lock(_TeleprogsActuales) {
                            foreach(ATControlLineas.Teleprogramacion tp in _TeleprogsActuales) {
                                peticion.Parametros.Add((ParametroTeleprogTexto)tp.Parametro);
                            }
                        }

                        _CommTerminal.EnviarPeticion(peticion);
                    } else if((_TeleprogsActuales[0].Parametro >= 3000) && (_TeleprogsActuales[0].Parametro <= 3499)) {
                        PeticionLeerTeleprogExtra peticion = new PeticionLeerTeleprogExtra();
                        peticion.Parametros = new List<ushort>();

                        lock(_TeleprogsActuales) {
                            foreach(ATControlLineas.Teleprogramacion tp in _TeleprogsActuales) {
                                // Extra parameters are sent as their offset within a block of 500;
                                // for example 3200 is sent as 200 and 3499 as 499.
                                peticion.Parametros.Add((ushort)(tp.Parametro % 500));
                            }
                        }

                        _CommTerminal.EnviarPeticion(peticion);
                    } else if((_TeleprogsActuales[0].Parametro >= 3500) && (_TeleprogsActuales[0].Parametro <= 3999)) {
                        PeticionLeerTeleprogTextoExtra peticion = new PeticionLeerTeleprogTextoExtra();
                        peticion.Parametros = new List<ushort>();

                        lock(_TeleprogsActuales) {
                            foreach(ATControlLineas.Teleprogramacion tp in _TeleprogsActuales) {
                                // The text-extra block uses the same offset; for example 3600 is
                                // sent as 100.
                                peticion.Parametros.Add((ushort)(tp.Parametro % 500));
                            }
                        }

                        _CommTerminal.EnviarPeticion(peticion);
                    } else if(_TeleprogsActuales[0].Parametro > 9000) {
                        if(_TeleprogsActuales[0].Parametro == 9001) {
                            _CommTerminal.EnviarPeticion(new PeticionOperacionFirmwarePeriferico(OperacionFirmwarePeriferico.OBTENERVERSION, 0, 0, 0, 0, 0));
                        }
                    } else {
                        PeticionLeerTeleprog peticion = new PeticionLeerTeleprog();
                        peticion.Parametros = new List<ParametroTeleprog>();

                        lock(_TeleprogsActuales) {
                            foreach(ATControlLineas.Teleprogramacion tp in _TeleprogsActuales) {
                                peticion.Parametros.Add((ParametroTeleprog)tp.Parametro);
                            }
                        }

                        _CommTerminal.EnviarPeticion(peticion);
                    }
                } else {
                    if((_TeleprogsActuales[0].Parametro >= 3000) && (_TeleprogsActuales[0].Parametro <= 3499)) {
                        PeticionTeleprogramarExtra enveloparecibida = new PeticionTeleprogramarExtra();
                        enveloparecibida.Teleprogramaciones = new List<TeleprogramacionParamExtra>();

                        lock(_TeleprogsActuales) {
                            foreach(ATControlLineas.Teleprogramacion tp in _TeleprogsActuales) {
                                try {
                                    TeleprogramacionParamExtra teleprogramacion = new TeleprogramacionParamExtra();

                                    teleprogramacion.Parametro = (ushort)(tp.Parametro % 500);

                                    // An empty or null value, or a parameter of 9000 or more, is
                                    // sent as 0 rather than parsed.
                                    if((tp.Parametro >= 9000) || (tp.Valor == null) || (tp.Valor == "")) {
                                        teleprogramacion.Valor = 0;
                                    } else {
                                        teleprogramacion.Valor = uint.Parse(tp.Valor);
                                    }

                                    enveloparecibida.Teleprogramaciones.Add(teleprogramacion);
                                } catch {
                                    tp.Estado = EstadoTeleprogramacion.ERROR;
                                    tp.TextoError = Properties.Resources.LineaFenbenia_ErrorConvirtiendoValorDelParametro;
                                }
                            }
                        }

                        _CommTerminal.EnviarPeticion(enveloparecibida);
                    } else if((_TeleprogsActuales[0].Parametro >= 3500) && (_TeleprogsActuales[0].Parametro <= 3999)) {
                        PeticionTeleprogramarTextoExtra peticion = new PeticionTeleprogramarTextoExtra();
                        peticion.Teleprogramaciones = new List<TeleprogramacionTextoExtra>();

                        lock(_TeleprogsActuales) {
                            foreach(ATControlLineas.Teleprogramacion tp in _TeleprogsActuales) {
                                TeleprogramacionTextoExtra p = new TeleprogramacionTextoExtra();

                                p.Parametro = (ushort)(tp.Parametro % 500);

                                // Text values are encoded with code page 1252; a null value
                                // becomes an empty string, so the field is all zeros.
                                byte[] datosValor = Encoding.GetEncoding(1252).GetBytes(tp.Valor == null ? "" : tp.Valor);
                                byte[] valorRelleno = new byte[33];

                                // Copies at most the first 32 bytes and fills the rest with zeros,
                                // so longer text is cut to 32 bytes; for example a 5-byte value
                                // gives 5 data bytes and 28 zero bytes in the 33-byte field.
                                for(int i = 0; i < 32; i++) {
                                    if(i < datosValor.Length) {
                                        valorRelleno[i] = datosValor[i];
                                    } else {
                                        valorRelleno[i] = 0;
                                    }
                                }
                                // The last of the 33 bytes is always zero, which keeps the field
                                // terminated even when the first 32 bytes are all text.
                                valorRelleno[32] = 0;

                                p.Valor = valorRelleno;

                                peticion.Teleprogramaciones.Add(p);
                            }
                        }

                        _CommTerminal.EnviarPeticion(peticion);
                    } else if((_TeleprogsActuales[0].Parametro >= 2000) && (_TeleprogsActuales[0].Parametro < 3000)) {
                        PeticionTeleprogramarTexto envelopatramado = new PeticionTeleprogramarTexto();
                        envelopatramado.Teleprogramaciones = new List<TeleprogramacionTexto>();

                        lock(_TeleprogsActuales) {
                            foreach(ATControlLineas.Teleprogramacion tp in _TeleprogsActuales) {
                                TeleprogramacionTexto teleprogramacion = new TeleprogramacionTexto();

                                teleprogramacion.Parametro = (ParametroTeleprogTexto)tp.Parametro;

                                byte[] datosValor = Encoding.GetEncoding(1252).GetBytes(tp.Valor == null ? "" : tp.Valor);
                                byte[] valorRelleno = new byte[33];

                                for(int i = 0; i < 32; i++) {
                                    if(i < datosValor.Length) {
                                        valorRelleno[i] = datosValor[i];
                                    } else {
                                        valorRelleno[i] = 0;
                                    }
                                }
                                valorRelleno[32] = 0;

                                teleprogramacion.Valor = valorRelleno;

                                envelopatramado.Teleprogramaciones.Add(teleprogramacion);
                            }
                        }

                        _CommTerminal.EnviarPeticion(envelopatramado);
                    } else if(_TeleprogsActuales[0].Parametro >= 9000) {
                        // Write actions from 9000 up are handled one at a time from the first
                        // entry only; values with no branch here send no request.
                        if(_TeleprogsActuales[0].Parametro == 9002) {
                            _CommTerminal.EnviarPeticion(new PeticionAccionAlarma(OperacionAlarma.RESET));
                        } else  if(_TeleprogsActuales[0].Parametro == 9004) {
                            // Any non-empty value other than the literal "0" turns the delay on;
                            // an empty value or "0" turns it off.
                            if(!string.IsNullOrEmpty(_TeleprogsActuales[0].Valor) && (_TeleprogsActuales[0].Valor != "0")) {
                                _CommTerminal.EnviarPeticion(new PeticionAccionAlarma(OperacionAlarma.RETARDO_ACTIVAR));
                            } else {
                                _CommTerminal.EnviarPeticion(new PeticionAccionAlarma(OperacionAlarma.RETARDO_DESACTIVAR));
                            }
                        } else if(_TeleprogsActuales[0].Parametro == 9003) {
                            // These two actions hand over to their own programming sequence and
                            // return before the RXTRAMATP change, so the state stays under that
                            // sequence's control.
                            IniciarProgramacionAccesos(_TeleprogsActuales[0].IDTerminal);
                            return;
                        } else if(_TeleprogsActuales[0].Parametro == 9006) {
                            IniciarProgramacionAtencion(_TeleprogsActuales[0].IDTerminal);
                            return;
                        } else if(_TeleprogsActuales[0].Parametro == 9005) {
                            // The value is read as hexadecimal; the low 32 bits and the next 8
                            // bits become the first two action parameters, so "1FF00000001" gives
                            // 0x00000001 and 0xFF.
                            ulong n = ulong.Parse(_TeleprogsActuales[0].Valor, System.Globalization.NumberStyles.HexNumber);

                            _CommTerminal.EnviarPeticion(new PeticionAccionAlarmaParams(OperacionAlarma.ESCENARIO_ACTIVAR, (uint)(n & 0xFFFFFFFF), (uint)((n >> 32) & 0xFF), 0, 0));
                        }
                    } else if(!string.IsNullOrEmpty(_TeleprogsActuales[0].Mascara)) {
                        PeticionTeleprogramarAndOr peticion = new PeticionTeleprogramarAndOr();
                        peticion.Teleprogramaciones = new List<TeleprogramacionAndOr>();

                        lock(_TeleprogsActuales) {
                            foreach(ATControlLineas.Teleprogramacion tp in _TeleprogsActuales) {
                                try {
                                    TeleprogramacionAndOr teleprogramacion = new TeleprogramacionAndOr();

                                    teleprogramacion.Parametro = (ParametroTeleprog)tp.Parametro;

                                    // Both values go through uint.Parse, so any parse failure
                                    // drops that entry and marks it failed in the catch block.
                                    if((tp.Parametro >= 9000) || (tp.Valor == null) || (tp.Valor == "")) {
                                        teleprogramacion.ValorOr = 0;
                                    } else {
                                        teleprogramacion.ValorOr = uint.Parse(tp.Valor);
                                    }

                                    // A missing mask becomes all ones, so the AND step keeps every
                                    // bit and only the OR value takes effect.
                                    if((tp.Mascara == null) || (tp.Mascara == "")) {
                                        teleprogramacion.ValorAnd = 0xFFFFFFFF;
                                    } else {
                                        teleprogramacion.ValorAnd = uint.Parse(tp.Mascara);
                                    }

                                    peticion.Teleprogramaciones.Add(teleprogramacion);
                                } catch {
                                    tp.Estado = EstadoTeleprogramacion.ERROR;
                                    tp.TextoError = Properties.Resources.LineaFenbenia_ErrorConvirtiendoValorDelParametro;
                                }
                            }
                        }

                        _CommTerminal.EnviarPeticion(peticion);
                    } else {
                        PeticionTeleprogramar peticion = new PeticionTeleprogramar();
                        peticion.Teleprogramaciones = new List<Protocolo.Teleprogramacion>();

                        lock(_TeleprogsActuales) {
                            foreach(ATControlLineas.Teleprogramacion tp in _TeleprogsActuales) {
                                try {
                                    Protocolo.Teleprogramacion teleprogramacion = new Protocolo.Teleprogramacion();

                                    teleprogramacion.Parametro = (ParametroTeleprog)tp.Parametro;

                                    if((tp.Parametro >= 9000) || (tp.Valor == null) || (tp.Valor == "")) {
                                        teleprogramacion.Valor = 0;
                                    } else {
                                        teleprogramacion.Valor = uint.Parse(tp.Valor);
                                    }

                                    peticion.Teleprogramaciones.Add(teleprogramacion);
                                } catch {
                                    tp.Estado = EstadoTeleprogramacion.ERROR;
                                    tp.TextoError = Properties.Resources.LineaFenbenia_ErrorConvirtiendoValorDelParametro;
                                }
                            }
                        }

                        _CommTerminal.EnviarPeticion(peticion);
                    }
                }

                // Reached for every frame except the two hand-offs above, including the cases that
                // sent nothing.
                CambiarEstado(EstadoDescarga.RXTRAMATP, 5, EstadoDescarga.TXTRAMATP);
            }

            /// <summary>
            /// Event types this line asks to receive; only the first two are handled directly here,
            /// and all received events are also passed to the coding handler.
            /// </summary>
            public override List<Type> OnPeticionEventos() {
                return new List<Type> {
                    typeof(RespuestaLlamada),
                    typeof(ErrorEjecucionAcciones),
                    typeof(RespuestaConsultaTarjeta),
                    typeof(RespuestaCodificacion),
                    typeof(RespuestaAccionesPendientes)
                };
            }

            public override void OnEventoRecibido(PGEvento evento) {
                if(evento is RespuestaLlamada) {
                    RespuestaLlamada respuestaLlamada = evento as RespuestaLlamada;
                    // Events are filtered by the originating line's GUID, so replies meant for
                    // other lines are ignored; only an aborted call ends the session here.
                    if((respuestaLlamada.IDLineaOrigen != null) && (respuestaLlamada.IDLineaOrigen == GUID)) {
                        if(respuestaLlamada.Resultado == RespuestaLlamada.ResultadoLlamada.ABORTADO) {
                            // llamada abortada -> finalizar
                            _Motivo = MotivoFinalizacion.CODIGOERR;
                            CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                        }
                    }
                } else if(evento is ErrorEjecucionAcciones) {
                    // An action execution error from this line also ends with a code error, using
                    // the same state for both arguments.
                    if((evento as ErrorEjecucionAcciones).LineaOrigen == GUID) {
                        // ha dado un error de ejecucion -> finalizar
                        _Motivo = MotivoFinalizacion.CODIGOERR;
                        CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                    }
                }

                // Runs for every received event, including the two handled above.
                ProcesarEventoCodifiacion(evento);
            }

            #region IAlarmaOnline Miembros

            /// <summary>
            /// Queues one numbered teleprogramming per RF device in the terminal's zone and its
            /// child zones, then fills numbers up to 1008 with "0"; for example three devices give
            /// 1001 to 1003 with their codes and 1004 to 1008 with "0".
            /// </summary>
            public void ReprogramarTodasUCRs(REC_Recurso terminal) {
                // Does nothing unless automatic teleprogramming is enabled in the service
                // settings.
                if(!_ControlLineas.Servicio.MiConfiguracion.AutoTeleprogramacion) {
                    return;
                }

                using(BDDataContext db = new BDDataContext()) {
                    int j = 0;
                    // The terminal's own zone is added after its child zones, so its devices get
                    // the later numbers.
                    var res = db.PLA_LeerZonasHijas(terminal.IDZona).Select(x => x.IDZona).ToList();
                    res.Add(terminal.IDZona);

                    foreach (int? idzona in res)
                    {
                        foreach(int idrecurso in db.VREC_RecursoPlazas.Where(x => x.IDZona == idzona).Select(x => x.IDRecurso)) {
                            // Only resources of type -3 with a readable RF configuration take a
                            // number; other resources in the zones are skipped without using one.
                            REC_Recurso terminalrf = db.REC_Recursos.FirstOrDefault(x => x.ID == idrecurso && x.IDTipoRecurso == -3);

                            if(terminalrf == null) {
                                continue;
                            }

                            Dispositivo_RF rf = (Dispositivo_RF)terminalrf.LeerConfiguracion();
                            if(rf == null) {
                                continue;
                            }

                            _ControlLineas.Teleprogramar(terminal.ID, 1000 + j + 1, rf.CodigoRF_Int.ToString());
                            j++;
                        }
                    }

                    // Pads to eight entries; if more than eight devices were found, j is already
                    // past 8, numbers above 1008 are used and no padding runs.
                    while(j < 8) {
                        _ControlLineas.Teleprogramar(terminal.ID, 1000 + j + 1, "0");
                        j++;
                    }
                }
            }

            /// <summary>
            /// Clears any pending access programming in the stored configuration, for the Fenbenia
            /// model or the NX0340 model. It saves the configuration to force a read of the
            /// terminal, then puts the change flag back as it was before the save.
            /// </summary>
            public void ResincronizarAccesos(REC_Recurso terminal1) {
                // Like ReprogramarTodasUCRs, this is skipped unless automatic teleprogramming is
                // enabled.
                if(!_ControlLineas.Servicio.MiConfiguracion.AutoTeleprogramacion) {
                    return;
                }

                using(BDDataContext db = new BDDataContext()) {
                    // The terminal is loaded again in this data context so the configuration write
                    // below is tracked and saved by this context's SubmitChanges.
                    REC_Recurso terminal = db.REC_Recursos.FirstOrDefault(x => x.ID == terminal1.ID);

                    // borro las de programar accesos
                    Terminal c = terminal.LeerConfiguracion() as Terminal;
                    ConfiguracionTerminalFenbenia conf = c.ConfiguracionTerminal as ConfiguracionTerminalFenbenia;
                    if(conf != null) {
                        // Pending values are cleared only when either access list is set; the
                        // configuration is saved below in every case.
                        if((conf.ConfiguracionAccesos.AccesosAnterior != null) || (conf.ConfiguracionAccesos.AccesosAAplicar != null)) {
                            conf.ConfiguracionAccesos.AccesosAAplicar = null;
                            conf.ConfiguracionAccesos.AccesosAnterior = null;
                            conf.ConfiguracionAccesos.ProgAccesosPendiente = false;
                        }
                    } else {
                        ConfiguracionNX0340 conf2 = c.ConfiguracionTerminal as ConfiguracionNX0340;
                        if(conf2 != null) {
                            if((conf2.ConfiguracionAccesos.AccesosAnterior != null) || (conf2.ConfiguracionAccesos.AccesosAAplicar != null)) {
                                conf2.ConfiguracionAccesos.AccesosAAplicar = null;
                                conf2.ConfiguracionAccesos.AccesosAnterior = null;
                                conf2.ConfiguracionAccesos.ProgAccesosPendiente = false;
                            }
                        }
                    }

                    // The change flag is read before the save so its earlier value can be put back
                    // afterwards.
                    REC_EstadoConfiguracionRecurso cambio = db.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID);
                    // fuerzo leer terminal
                    terminal.EscribirConfiguracion(c);
                    db.SubmitChanges();

                    // reactualizo el flag del cambio de la configuracion
        using(BDDataContext ndb = new BDDataContext()) {
                        // A separate context reads the status row as it stands after the first
                        // SubmitChanges and writes back the value captured before the save.
                        ndb.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID).CambioConfiguracion = cambio.CambioConfiguracion;
                        ndb.SubmitChanges();
                    }
                }
            }
            #endregion

        }
    }
}
