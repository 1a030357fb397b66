/*
 * Drives one terminal line through a state machine that advances one step per call: each call
 * first deals with a finished send buffer and periodic protocol upkeep, then runs the case for
 * _EstadoDescarga, and finally applies a shared timeout that jumps to _EstadoTimeout. Most TX
 * cases send one request through _CommTerminal, move to the matching RX state and count the
 * attempt in _NReintentos, resetting the protocol on retries; when attempts run out they hang up,
 * move to an error state or go to REPOSO. The INICIAR cases load firmware, dataflash, overlay or
 * peripheral images from the database into _Firmware or the S19 fields. The transfer cases then
 * write those images in slices tracked by _PosicionFW. Error cases mark every entry of
 * _TeleprogsActuales, log an incident with the first entry's text and hang up, while event
 * download, alarm calls, teleprogramming, queries and audio setup share the same counters, _Motivo
 * and retry pattern.
 */
using Servicio_Telefonia.Drivers_Lineas;
using PAComun.ServicioTelefonia;
using Protocolo;
using PGNucleo;
using System;
using System.Linq;
using BD;
using PAComun;
using ConfiguracionRecursosXML = PAComun.ConfiguracionRecursosXML;
using ControladorLineasIP = Servicio_Telefonia;

namespace Servicio_Telefonia.IP
{
    partial class LineaFenbeniaIP_NX0370: LineaFenbeniaIP, Protocolo.IFSK
    {
        /// <summary>
        /// Runs a single pass and returns, so nothing here loops on its own. Progress depends on
        /// the method being called again, and each case shown here sends at most one request per
        /// pass.
        /// </summary>
        private void Worker()
        {
            // _FinBuffer is cleared before OnFinBuffer runs, so if that call raises the flag again
            // the new value survives for the next pass instead of being wiped by this one.
            if (_FinBuffer)
            {
                _FinBuffer = false;
                _CommTerminal.OnFinBuffer();
                // In this method only TXACTUALIZARFW sets _ResetProtoFinTx, just before it sends
                // the update request, so the protocol reset it asks for is done here, after the
                // buffer-finished notice rather than at send time.
                if (_ResetProtoFinTx)
                {
                    _CommTerminal.Reset();
                    // Cleared after the reset so that later buffer notices do not reset the
                    // protocol again until the flag is set anew.
                    _ResetProtoFinTx = false;
                }
            }

            // Called on every pass before the state is examined, including passes where the state
            // is REPOSO and nothing else happens.
            _CommTerminal.ActualizarPeriodico();

            // Most TX cases share one shape: give up once _NReintentos exceeds _MaxReintentos,
            // reset the protocol on any attempt but the first, send one request, switch to the
            // matching RX state with a wait value and a fallback state, then count the attempt. If
            // no reply moves things on and the state comes back to the same TX case, the counter
            // decides between resending and giving up.
            switch (_EstadoDescarga)
            {
                case EstadoDescarga.TXCAUSA: //Paso 2 - Comprobamos si el terminal no ha colgado por su cuenta
                    // The pattern "> _MaxReintentos" allows six sends, with counter values 0 to 5, before
                    // giving up. Attempt 0 skips the protocol reset, and every retry resets it to
                    // drop any half-received frame.
                    if (_NReintentos > _MaxReintentos)
                    {
                        _Motivo = Protocolo.MotivoFinalizacion.FINALIZACIONCICLO; //Simplemente para fases tardías
                        Colgar();
                        return;
                    }

                    if (_NReintentos != 0)
                        _CommTerminal.Reset();

                    PeticionCausa PCausa = new PeticionCausa();
                    _CommTerminal.EnviarPeticion(PCausa);
                    // RXCAUSA is where the reply is awaited, and TXCAUSA is named again as the
                    // fallback, which is the route by which this case can run again and resend.
                    CambiarEstado(EstadoDescarga.RXCAUSA, 5, EstadoDescarga.TXCAUSA);
                    // The counter rises after the send, so on the first pass it is 0 when tested,
                    // which skips the reset, and 1 afterwards.
                    _NReintentos++;
                    break;

                // Does not hang up directly: it sets FINALIZACIONCICLO and goes to FINALIZAR,
                // which for that motive sends TXMOTIVOFIN so the terminal is told the end motive
                // first. COLGAR is the fallback if FINALIZAR is not left in time.
                case EstadoDescarga.COLGARNORESP:
                    _Motivo = Protocolo.MotivoFinalizacion.FINALIZACIONCICLO; //Simplemente para fases tardías
                    CambiarEstado(EstadoDescarga.FINALIZAR,2,EstadoDescarga.COLGAR);
                    break;

                case EstadoDescarga.COLGAR:
                    // The associated line, when there is one, is hung up before this one so both
                    // are released in the same pass.
                    if (_LineaAsociada != null)
                        _LineaAsociada.Colgar();
                    Colgar();
                    break;

                case EstadoDescarga.FINALIZAR: //Paso 4 - Preparamos las variables de control de la descarga de eventos
                    // Both event counters are zeroed so that nothing left from an earlier download
                    // is used by TXNUMEVENTOS or TXPETICIONEVENTOS.
                    _EventosPendientes = 0;
                    _EventoActual = 0;
                    // FINPARATX and FINALIZACIONCICLO skip the event download and go straight to
                    // sending the end motive. Any other motive, such as COMUNICACIONESOLICITADA,
                    // starts the event download at TXNUMEVENTOS instead.
                    if (_Motivo == Protocolo.MotivoFinalizacion.FINPARATX ||
                        _Motivo == Protocolo.MotivoFinalizacion.FINALIZACIONCICLO)
                        CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                    else
                        CambiarEstado(EstadoDescarga.TXNUMEVENTOS, 5, EstadoDescarga.TXNUMEVENTOS);
                    // The counter is zeroed after CambiarEstado so whichever TX state was chosen
                    // starts at attempt 0, sending without a protocol reset.
                    _NReintentos = 0;
                    break;
                    
                case EstadoDescarga.TXNUMEVENTOS: //Paso 5 - Preguntamos hasta 5 veces por el número de eventos
                    
                    // Unlike TXCAUSA, running out of attempts here hangs up without setting
                    // _Motivo, so whatever motive was in place stays.
                    if (_NReintentos > _MaxReintentos)
                    {
                        Colgar();
                        return;
                    }

                    if (_NReintentos != 0)
                        _CommTerminal.Reset();


                    _CommTerminal.EnviarPeticion(new Protocolo.PeticionNumEventos());
                    // The fallback is TXNUMEVENTOS itself, so an unanswered count request returns
                    // here and is sent again until the counter runs out.
                    CambiarEstado(EstadoDescarga.RXNUMEVENTOS, 5, EstadoDescarga.TXNUMEVENTOS);
                    _NReintentos++;

                    break;

                case EstadoDescarga.TXFECHA: //Paso 6 - Preguntamos por la fecha del terminal hasta 5 veces
                    if (_NReintentos > _MaxReintentos)
                    {
                        Colgar();
                        return;
                    }

                    if (_NReintentos != 0)
                        _CommTerminal.Reset();

                    _CommTerminal.EnviarPeticion(new Protocolo.PeticionHora());
                    // Same retry shape as the event count; the time reply is awaited in RXFECHA.
                    CambiarEstado(EstadoDescarga.RXFECHA, 5, EstadoDescarga.TXFECHA);
                    _NReintentos++;

                    break;

                case EstadoDescarga.TXPETICIONEVENTOS: //Paso 7 - Pedimos los eventos
                    if (_NReintentos > _MaxReintentos)
                    {
                        Colgar();
                        return;
                    }

                    if (_NReintentos != 0)
                        _CommTerminal.Reset();

                    // Asks for at most 16 events starting at _EventoActual. With 40 pending it
                    // asks for 16; with 10 pending it asks for 10. Both values are cast to byte
                    // for the request.
                    if (_EventosPendientes > 16)
                        _CommTerminal.EnviarPeticion(new PeticionDescargaEventos((byte)_EventoActual, 16));
                    else
                        _CommTerminal.EnviarPeticion(new PeticionDescargaEventos((byte)_EventoActual, (byte)_EventosPendientes));

                    // On a retry the same _EventoActual and count are sent again, since nothing in
                    // this case moves them.
                    CambiarEstado(EstadoDescarga.RXPETICIONEVENTOS, 5, EstadoDescarga.TXPETICIONEVENTOS);
                    _NReintentos++;

                    break;

                case EstadoDescarga.TXBORRAREVENTOS: //Paso 8 - Borramos 1 evento
                    if (_NReintentos > _MaxReintentos)
                    {
                        Colgar();
                        return;
                    }

                    if (_NReintentos != 0)
                        _CommTerminal.Reset();

                    // Only the current event index is passed, so each delete request names one
                    // event.
                    _CommTerminal.EnviarPeticion(new PeticionBorrarEventos((byte)_EventoActual));
                    CambiarEstado(EstadoDescarga.RXBORRAREVENTOS, 5, EstadoDescarga.TXBORRAREVENTOS);
                    _NReintentos++;

                    break;

                case EstadoDescarga.TXPONERENHORA: //En caso de peticion de puesta en hora
                    if (_NReintentos > _MaxReintentos)
                    {
                        Colgar();
                        return;
                    }

                    if (_NReintentos != 0)
                        _CommTerminal.Reset();

                    // DateTime.Now is read when the request is built, so each retry sends the
                    // current local time rather than the time of the first attempt.
                    _CommTerminal.EnviarPeticion(new PeticionPonerEnHora(DateTime.Now));
                    CambiarEstado(EstadoDescarga.RXPONERENHORA, 5, EstadoDescarga.TXPONERENHORA);
                    _NReintentos++;
                    break;

                case EstadoDescarga.TXNUMPRUEBAS: //Paso 6(B) - Preguntamos hasta 5 veces por el número de Pruebas
                    if (_NReintentos > _MaxReintentos)
                    {
                        Colgar();
                        return;
                    }

                    if (_NReintentos != 0)
                        _CommTerminal.Reset();

                    // The test count is awaited in RXNUMPRUEBAS; the same counter and reset rules
                    // as the event steps apply.
                    _CommTerminal.EnviarPeticion(new PeticionNumPruebas());
                    CambiarEstado(EstadoDescarga.RXNUMPRUEBAS, 5, EstadoDescarga.TXNUMPRUEBAS);
                    _NReintentos++;
                    break;
                case EstadoDescarga.TXPETICIONPRUEBAS: //Paso 7(B) - Descargamos las pruebas
                    if (_NReintentos > _MaxReintentos)
                    {
                        Colgar();
                        return;
                    }

                    if (_NReintentos != 0)
                        _CommTerminal.Reset();

                    // Tests use the same counters as events, _EventosPendientes and _EventoActual,
                    // with the same cap of 16 per request: 20 pending asks for 16, while 7 pending
                    // asks for 7.
                    if (_EventosPendientes > 16)
                        _CommTerminal.EnviarPeticion(new PeticionDescargaPruebas((byte)_EventoActual, 16));
                    else
                        _CommTerminal.EnviarPeticion(new PeticionDescargaPruebas((byte)_EventoActual, (byte)_EventosPendientes));

                    CambiarEstado(EstadoDescarga.RXPETICIONPRUEBAS, 5, EstadoDescarga.TXPETICIONPRUEBAS);
                    _NReintentos++;
                    break;
                case EstadoDescarga.TXBORRARPRUEBAS: //paso 8(B) - Borramos una prueba
                    if (_NReintentos > _MaxReintentos)
                    {
                        Colgar();
                        return;
                    }

                    if (_NReintentos != 0)
                        _CommTerminal.Reset();

                    // Unlike TXBORRAREVENTOS, this delete request carries no index.
                    _CommTerminal.EnviarPeticion(new PeticionBorrarPruebas());
                    CambiarEstado(EstadoDescarga.RXBORRARPRUEBAS, 5, EstadoDescarga.TXBORRARPRUEBAS);
                    _NReintentos++;
                    break;

                case EstadoDescarga.TXMOTIVOFIN: //paso 9 - devolvemos el motivo de finalización
                    if (_NReintentos > _MaxReintentos)
                    {
                        Colgar();
                        return;
                    }

                    if (_NReintentos != 0)
                        _CommTerminal.Reset();

                    // _Motivo is sent as it stands. The paths through FINALIZAR only arrive here
                    // with FINPARATX or FINALIZACIONCICLO.
                    _CommTerminal.EnviarPeticion(new PeticionFinalizarLlamada(_Motivo));
                    CambiarEstado(EstadoDescarga.RXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                    _NReintentos++;
                    break;

                case EstadoDescarga.TXVERUCR: //(Yo me lo guiso, yo me lo como) Verificación de UCRs
                    if (_NReintentos > _MaxReintentos)
                    {
                        Colgar();
                        return;
                    }

                    if (_NReintentos != 0)
                        _CommTerminal.Reset();

                    // Same retry shape; the UCR state reply is awaited in RXVERUCR.
                    _CommTerminal.EnviarPeticion(new PeticionEstadoUCRs());
                    CambiarEstado(EstadoDescarga.RXVERUCR, 5, EstadoDescarga.TXVERUCR);
                    _NReintentos++;
                    break;

                case EstadoDescarga.TXVERPERIS: //(Yo me lo guiso, yo me lo como) Verificación de Periféricos conectados
                    if (_NReintentos > _MaxReintentos)
                    {
                        Colgar();
                        return;
                    }

                    if (_NReintentos != 0)
                        _CommTerminal.Reset();

                    // Sends the same alive request as TXTIPOSPERI, but the reply is awaited in
                    // RXVERPERIS, so what happens next depends on the RX state and not on the
                    // request.
                    _CommTerminal.EnviarPeticion(new PeticionOperacionFirmwarePeriferico(OperacionFirmwarePeriferico.OPPALIVE, 0, 0, 0, 0,0));
                    CambiarEstado(EstadoDescarga.RXVERPERIS, 5, EstadoDescarga.TXVERPERIS);
                    _NReintentos++;
                    break;

                case EstadoDescarga.TXACEPTARYCOLGAR: //En caso de problemas con la linea asociada en la descarga HW
                    if (_NReintentos > _MaxReintentos)
                    {
                        Colgar();
                        return;
                    }
                    // This case resets the protocol on every attempt, including the first, and
                    // passes a wait value of 2 rather than 5.
                    _CommTerminal.Reset();
                    _CommTerminal.EnviarPeticion(new PeticionControlAudio(ControlAudio.ASOCIAR, 1));
                    CambiarEstado(EstadoDescarga.RXACEPTARYCOLGAR, 2, EstadoDescarga.TXACEPTARYCOLGAR);
                    _NReintentos++;
                    break;

                case EstadoDescarga.ERRORLLAMADA: //Si ha habido problemas a la hora de comunicar.
                    // The failure is reported under IDLlamadaAlarma before _IDAvisoAsociado is
                    // cleared and the line hung up.
                    _ControlLineas.OnErrorLlamadaDirecta(IDLlamadaAlarma);
                    _IDAvisoAsociado = null;
                    Colgar();
                    break;
                    
                case EstadoDescarga.TXSETALARMA: //En caso de realizar llamadas alarma
                    // The test here is >=, so this case sends one request fewer than the cases
                    // that use >. When attempts run out it does not hang up directly but passes
                    // through ERRORLLAMADA, so the failed call is reported to _ControlLineas.
                    if (_NReintentos >= _MaxReintentos) //Tras 5 intentos desistimos
                    {
                        CambiarEstado(EstadoDescarga.ERRORLLAMADA, 1, EstadoDescarga.ERRORLLAMADA);
                        return;
                    }

                    _CommTerminal.Reset(); //Reseteamos el protocolo por si quedan basuras.


                    _CommTerminal.EnviarPeticion(new PeticionAlarmaRemota(1, 1));
                    // Waits with 2 and falls back to TXSETALARMA, so an unanswered alarm request
                    // comes back here to be resent.
                    CambiarEstado(EstadoDescarga.RXSETALARMA, 2, EstadoDescarga.TXSETALARMA);
                    _NReintentos++;

                    break;

                case EstadoDescarga.INICIARTP:

                    //En cuanto detectamos la conexión al terminal comenzamos con la descarga y reseteamos los reintentos.
                    _Motivo = MotivoFinalizacion.COMUNICACIONESOLICITADA;
                    _NReintentos = 0;

                    // The fallback equals the target, so a missed step still lands in TXTRAMATP.
                    CambiarEstado(EstadoDescarga.TXTRAMATP, 1,EstadoDescarga.TXTRAMATP);

                    break;

                case EstadoDescarga.TXTRAMATP:

                    //Se reintenta 5 veces o hasta que se hayan terminado las teleprogramaciones pendientes
                    if (_NReintentos > _MaxReintentos)
                    {
                        // The list is locked while every entry is marked, as in the other places
                        // in this method that change all entries at once.
                        lock (_TeleprogsActuales)
                        {
                            foreach (ControladorLineasIP.ATControlLineas.Teleprogramacion t in _TeleprogsActuales)
                            {
                                t.Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.ERROR;
                                t.TextoError = global::Servicio_Telefonia.Properties.Resources.LineaVelbevel_AgotadosReintentos;
                            }
                        }

                        using(BD.BDDataContext bd=new BDDataContext())
                        {
                            // The incident text is read from entry 0, which the loop above has
                            // just set, so all entries share that one message.
                            bd.REC_CrearNuevaIncidencia(DateTime.Now, _IDTerminalPadre, (int)REC_Incidencia.TiposIncidencia.ErrorTeleprogramacion, _TeleprogsActuales[0].TextoError);
                            bd.SubmitChanges();

                            DarBloqueTeleprogs(null);
                            _NReintentos = 0;
                            if (_TeleprogsActuales.Count == 0)
                            {
                                Colgar();
                                return;
                            }
                        }
                        
                    }

                    // Unlike the other TX cases, the counter rises before the send and the
                    // protocol is reset even on the first attempt. After a block change, the first
                    // send therefore leaves the counter at 1.
                    _NReintentos++;

                    // Any exception from the reset or from EnviarTramaTP marks every entry ERROR
                    // with the exception message, logs an incident and calls
                    // DarBloqueTeleprogs(null). The catch path itself does not call CambiarEstado,
                    // so if the list is not empty the state is left as it was when the exception
                    // came.
                    try
                    {
                        _CommTerminal.Reset();
                        EnviarTramaTP(); //Enviamos la trama
                    }
                    catch (Exception e)
                    {
                        lock (_TeleprogsActuales)
                        {
                            foreach (ControladorLineasIP.ATControlLineas.Teleprogramacion t in _TeleprogsActuales)
                            {
                                t.Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.ERROR;
                                t.TextoError = e.Message;
                            }
                        }

                        using (BD.BDDataContext bd = new BDDataContext())
                        {
                            bd.REC_CrearNuevaIncidencia(DateTime.Now, _IDTerminalPadre, (int)REC_Incidencia.TiposIncidencia.ErrorTeleprogramacion, _TeleprogsActuales[0].TextoError);
                            bd.SubmitChanges();

                            _NReintentos = 0;
                            DarBloqueTeleprogs(null);
                            if (_TeleprogsActuales.Count == 0)
                            {
                                Colgar();
                                return;
                            }

                            // The counter has already been zeroed before DarBloqueTeleprogs; this
                            // second zeroing leaves the value unchanged.
                            _NReintentos = 0;
                        }
                        

                    }

                    break;

                case EstadoDescarga.ERRORTP:

                    // Acts only when there are entries to mark. With an empty list nothing is
                    // done, and the state is left to the timeout check at the end of the method.
                    if (_TeleprogsActuales.Count != 0)
                    {
                        lock (_TeleprogsActuales)
                        {
                            foreach (ControladorLineasIP.ATControlLineas.Teleprogramacion t in _TeleprogsActuales)
                            {
                                t.Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.ERROR;
                                // Marked with the teleprogramming-timeout text; the incident then
                                // repeats it from entry 0.
                                t.TextoError = global::Servicio_Telefonia.Properties.Resources.LineaVelbevel_TimeoutEnMensajeDeTeleprogramacion;
                            }
                        }

                        using (BD.BDDataContext bd = new BDDataContext())
                        {
                            bd.REC_CrearNuevaIncidencia(DateTime.Now, _IDTerminalPadre, (int)REC_Incidencia.TiposIncidencia.ErrorTeleprogramacion, _TeleprogsActuales[0].TextoError);
                            bd.SubmitChanges();

                            Colgar();
                        }
                    }
                    break;

                case EstadoDescarga.INICIARFW: //Empezamos con la descarga del firmware, reseteamos el motivo de finalización y la posición inicial
                    _Motivo = MotivoFinalizacion.COMUNICACIONESOLICITADA;
                    _PosicionFW = 0;
                    using (BD.BDDataContext bd = new BDDataContext())
                    {
                        // The terminal is found from entry 0's IDTerminal and its stored
                        // configuration. Only a configuration that is a Terminal gives a type, and
                        // the first SAT_Firmware row with that type is used.
                        REC_Recurso recurso = bd.REC_Recursos.FirstOrDefault(x => x.ID == _TeleprogsActuales[0].IDTerminal);
                        ConfiguracionRecursosXML.Terminal term = recurso.LeerConfiguracion() as ConfiguracionRecursosXML.Terminal;
                        SAT_Firmware firm = null;

                        if(term != null)
                            firm = bd.SAT_Firmwares.FirstOrDefault(x => x.IDTipoTerminal == (int)term.TipoTerminal); //Obtenemos el firmware asociado a este terminal
                        
                        // A missing firmware row stops every entry as PARADO rather than ERROR and
                        // hangs up. Unlike the transfer-time failures further down, no incident is
                        // logged here.
                        if (firm == null) //Si no lo hay, cancelamos la descarga
                        {
                            lock (_TeleprogsActuales)
                            {
                                foreach (ControladorLineasIP.ATControlLineas.Teleprogramacion t in _TeleprogsActuales)
                                {
                                    t.Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.PARADO;
                                    t.TextoError = global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_NoHayFirmwareParaElTerminalEspecificado;
                                }
                            }

                            Colgar();
                            return;
                        }
                        else
                        {
                            // A row whose Firmware column is null gets the same PARADO text and
                            // hang-up as a missing row.
                            if (firm.Firmware == null) //Si el firmware es null...por algún casual
                            {
                                lock (_TeleprogsActuales)
                                {
                                    foreach (ControladorLineasIP.ATControlLineas.Teleprogramacion t in _TeleprogsActuales)
                                    {
                                        t.Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.PARADO;
                                        t.TextoError = global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_NoHayFirmwareParaElTerminalEspecificado;
                                    }
                                }
                                Colgar();
                                return;
                            }
                            else //Obtenemos los bytes del firmware
                            {
                                // The bytes are copied into _Firmware and the counter is zeroed,
                                // so TXTRAMAFW starts at attempt 0 from position 0.
                                _Firmware = firm.Firmware.ToArray();
                                _NReintentos = 0;
                                CambiarEstado(EstadoDescarga.TXTRAMAFW, 1, EstadoDescarga.TXTRAMAFW);
                            }
                        }
                    }
                        
                    break;

                case EstadoDescarga.TXTRAMAFW: //Paso central de la descarga del firmware
                    // When attempts run out, every entry is marked ERROR with the firmware-write
                    // text, an incident is logged from entry 0 and the line is hung up.
                    if (_NReintentos > _MaxReintentos) //Tras 5 intentos dejamos de insistir y paramos la descarga
                    {
                        lock (_TeleprogsActuales)
                        {
                            foreach (ControladorLineasIP.ATControlLineas.Teleprogramacion t in _TeleprogsActuales)
                            {
                                t.Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.ERROR;
                                t.TextoError = global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_ExcedidosReintentosEscrituraFirmware;
                            }
                        }

                        using (BD.BDDataContext bd = new BDDataContext())
                        {
                            bd.REC_CrearNuevaIncidencia(DateTime.Now, _IDTerminalPadre, (int)REC_Incidencia.TiposIncidencia.ErrorTeleprogramacion, _TeleprogsActuales[0].TextoError);
                            bd.SubmitChanges();

                            Colgar();
                        }
                        return;
                    }

                    if (_NReintentos != 0)
                        _CommTerminal.Reset();

                    //Obtenemos los siguientes 128 bytes correspondientes a la posición actual y preparamos la trama y número de trama en caso de reintentos
                    byte[] Datos = new byte[128];
                    Array.Copy(_Firmware,_PosicionFW,Datos,0,128);

                    // The address sent is 65536 plus the position: at _PosicionFW 384 it is 65920.
                    // The last argument is 0 on every frame.
                    PeticionEscribirFirmware PFirm = new PeticionEscribirFirmware((UInt32)(1024 * 64) + (UInt32)_PosicionFW, Datos.ToList(),0);
                    _CommTerminal.EnviarPeticion(PFirm); //Enviamos la trama y esperamos respuesta

                    // The wait value here is 1, shorter than most request cases, with TXTRAMAFW as
                    // the fallback for a resend.
                    CambiarEstado(EstadoDescarga.RXTRAMAFW, 1, EstadoDescarga.TXTRAMAFW);
                    _NReintentos++;

                    break;

                case EstadoDescarga.TXVALIDARFW: //Paso final de la descarga del firmware - paso 1: Validación
                    if (_NReintentos > _MaxReintentos) //Tras 5 intentos dejamos de insistir y paramos la descarga
                    {
                        // When attempts run out, this case goes to REPOSO instead of hanging up.
                        // REPOSO is excluded from the timeout check at the end, so the line stays
                        // there until the state is changed elsewhere.
                        CambiarEstado(EstadoDescarga.REPOSO,1,EstadoDescarga.REPOSO);
                        return;
                    }

                    if (_NReintentos != 0)
                        _CommTerminal.Reset();

                    // Only the total length of _Firmware goes with the verification request; no
                    // checksum is computed in this case.
                    _CommTerminal.EnviarPeticion(new PeticionOperacionFirmware(OperacionFirmware.VERIFICACION,(uint)_Firmware.Length)); //Enviamos la trama y esperamos respuesta

                    CambiarEstado(EstadoDescarga.RXVALIDARFW, 2, EstadoDescarga.TXVALIDARFW);
                    _NReintentos++;
                    break;

                case EstadoDescarga.TXACTUALIZARFW: //Paso final de la descarga del firmware - paso 2: Actualización

                    if (_NReintentos > _MaxReintentos) //Tras 5 intentos dejamos de insistir y paramos la descarga
                    {
                        CambiarEstado(EstadoDescarga.REPOSO, 1, EstadoDescarga.REPOSO);
                        return;
                    }

                    if (_NReintentos != 0)
                        _CommTerminal.Reset();

                    // Set before the send, so that the protocol reset at the top of Worker, done
                    // on the next _FinBuffer, follows this request.
                    _ResetProtoFinTx = true;
                    _CommTerminal.EnviarPeticion(new PeticionOperacionFirmware(OperacionFirmware.ACTUALIZACION, (uint)_Firmware.Length)); //Enviamos la trama y esperamos respuesta

                    // The wait value is 10, twice the usual 5, for the update reply.
                    CambiarEstado(EstadoDescarga.RXACTUALIZARFW, 10, EstadoDescarga.TXACTUALIZARFW);
                    _NReintentos++;
                    break;

                case EstadoDescarga.ERRORFW: //Problemas con la respuesta de la actualización del firmware
                    // Same pattern as ERRORTP, with the firmware-update timeout text; an empty
                    // list leaves the state untouched.
                    if (_TeleprogsActuales.Count != 0)
                    {
                        lock (_TeleprogsActuales)
                        {
                            foreach (ControladorLineasIP.ATControlLineas.Teleprogramacion t in _TeleprogsActuales)
                            {
                                t.Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.ERROR;
                                t.TextoError = global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_TimeoutEnMensajeDeActualizarFirmware;
                            }
                        }

                        using (BD.BDDataContext bd = new BDDataContext())
                        {
                            bd.REC_CrearNuevaIncidencia(DateTime.Now, _IDTerminalPadre, (int)REC_Incidencia.TiposIncidencia.ErrorTeleprogramacion, _TeleprogsActuales[0].TextoError);
                            bd.SubmitChanges();

                            Colgar();
                        }
                    }
                    break;

                case EstadoDescarga.INICIARFWPERI: //Empezamos con la descarga del firmware de periféricos, reseteamos el motivo de finalización
                    _Motivo = MotivoFinalizacion.COMUNICACIONESOLICITADA;
                    using (BD.BDDataContext bd = new BDDataContext())
                    {
                        // The device firmware row is matched by entry 0's TipoDispositivo. Its
                        // Firmware column is turned into a string and read as XML into a
                        // FirmwareDispositivoFenbenia that supplies two S19 images, the firmware
                        // and the updater.
                        SAT_FirmwareDispositivo firm = bd.SAT_FirmwareDispositivos.FirstOrDefault(x => x.IDTipoDispositivo == _TeleprogsActuales[0].TipoDispositivo); //Obtenemos el firmware asociado a este periférico

                        // Each of the three failure branches below stops only entry 0 as PARADO,
                        // logs its own incident and moves to REPOSO without hanging up, unlike the
                        // main firmware path.
                        if (firm != null)
                        {
                            FirmwareDispositivoFenbenia firmware = PGObjetoSerializableXML.Deserializar(typeof(FirmwareDispositivoFenbenia), firm.Firmware.ToString()) as FirmwareDispositivoFenbenia;
                            if (firmware != null)
                            {
                                _S19Firmware = firmware.Firmware;
                                _S19Updater = firmware.Updater;

                                // The deserialised image carries its own TipoPeriferico, and a
                                // mismatch with the requested device stops the job before any
                                // frame is sent.
                                if (_S19Firmware.TipoPeriferico != _TeleprogsActuales[0].TipoDispositivo) //Si no esperabamos ese firmware...
                                {
                                    _TeleprogsActuales[0].Estado = EstadoTeleprogramacion.PARADO;
                                    bd.REC_CrearNuevaIncidencia(DateTime.Now, _IDTerminalPadre, (int)REC_Incidencia.TiposIncidencia.ErrorTeleprogramacion, global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_ElFirmwareDelDispositivoSeleccionadoNoEsCorrec_Etc);
                                    bd.SubmitChanges();
                                    CambiarEstado(EstadoDescarga.REPOSO, 1, EstadoDescarga.REPOSO);
                                }
                                else
                                {
                                    // Only after both images are loaded and the type matches does
                                    // the flow ask the terminal for its peripherals.
                                    CambiarEstado(EstadoDescarga.TXTIPOSPERI, 1, EstadoDescarga.TXTIPOSPERI);
                                }
                            }
                            else
                            {
                                _TeleprogsActuales[0].Estado = EstadoTeleprogramacion.PARADO;
                                bd.REC_CrearNuevaIncidencia(DateTime.Now, _IDTerminalPadre, (int)REC_Incidencia.TiposIncidencia.ErrorTeleprogramacion, global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_ElFirmwareAlmacenadoNoEsCorrecto);
                                bd.SubmitChanges();
                                CambiarEstado(EstadoDescarga.REPOSO,1,EstadoDescarga.REPOSO);
                            }
                        }
                        else
                        {
                            _TeleprogsActuales[0].Estado = EstadoTeleprogramacion.PARADO;
                            bd.REC_CrearNuevaIncidencia(DateTime.Now, _IDTerminalPadre, (int)REC_Incidencia.TiposIncidencia.ErrorTeleprogramacion, global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_NoExisteFirmwareParaElDispositivoSeleccionado);
                            bd.SubmitChanges();
                            CambiarEstado(EstadoDescarga.REPOSO, 1, EstadoDescarga.REPOSO);
                        }
                    }

                    break;

                case EstadoDescarga.TXTIPOSPERI:  //Se piden los periféricos asociados al terminal
                    if (_NReintentos > _MaxReintentos)
                    {
                        Colgar();
                        return;
                    }

                    if (_NReintentos != 0)
                        _CommTerminal.Reset();

                    // The reply, awaited in RXTIPOSPERI, is requested after the image checks pass
                    // and before any data frame is written.
                    _CommTerminal.EnviarPeticion(new PeticionOperacionFirmwarePeriferico(OperacionFirmwarePeriferico.OPPALIVE, 0, 0, 0, 0,0));
                    CambiarEstado(EstadoDescarga.RXTIPOSPERI, 5, EstadoDescarga.TXTIPOSPERI);
                    _NReintentos++;
                    break;

                case EstadoDescarga.TXTRAMAFWPERI: //Se envían los datos al periférico
                    if (_NReintentos > _MaxReintentos)
                    {
                        // When attempts run out, every entry is marked ERROR with the
                        // peripheral-write text, an incident is logged and the line is hung up.
                        lock (_TeleprogsActuales)
                        {
                            foreach (ControladorLineasIP.ATControlLineas.Teleprogramacion t in _TeleprogsActuales)
                            {
                                t.Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.ERROR;
                                t.TextoError = global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_ExcedidosReintentosEscrituraFirmwareDispositivos;
                            }
                        }

                        using (BD.BDDataContext bd = new BDDataContext())
                        {
                            bd.REC_CrearNuevaIncidencia(DateTime.Now, _IDTerminalPadre, (int)REC_Incidencia.TiposIncidencia.ErrorTeleprogramacion, _TeleprogsActuales[0].TextoError);
                            bd.SubmitChanges();

                            Colgar();
                        }
                        return;
                    }

                    if (_NReintentos != 0)
                        _CommTerminal.Reset();

                    S19 ToSend;

                    // _EnUpdaterPeri selects which of the two images is being written. The same
                    // flag goes into the request as 1 for the updater or 0 for the firmware.
                    if (_EnUpdaterPeri)
                        ToSend = _S19Updater;
                    else
                        ToSend = _S19Firmware;

                    byte[] Datos2;
                    // Frames are 128 bytes except the last, which takes the remainder. With 300
                    // data bytes, position 128 gives 128 bytes (172 remain) and position 256 gives
                    // 44.
                    if ((ToSend.Datos.Length - _PosicionFW)>128) //Seleccionamos los 128 bytes para la trama o lo que quede
                        Datos2 = new byte[128];
                    else
                        Datos2 = new byte[ToSend.Datos.Length - _PosicionFW];

                    Array.Copy(ToSend.Datos, _PosicionFW, Datos2, 0, Datos2.Length);
                    // The offset sent is _PosicionFW itself with no base added, unlike the
                    // 65536-based address used for the main firmware.
                    PeticionEscribirFirmwarePeriferico PFirmPeri = new PeticionEscribirFirmwarePeriferico(_EnUpdaterPeri ? (byte)1 : (byte)0,(uint)_PosicionFW, Datos2.ToList());

                    _CommTerminal.EnviarPeticion(PFirmPeri); //Enviamos la trama y esperamos respuesta
                    // _NumTramasEnviadas counts every send, retries included.
                    _NumTramasEnviadas++;
                    CambiarEstado(EstadoDescarga.RXTRAMAFWPERI, 5, EstadoDescarga.TXTRAMAFWPERI);
                    _NReintentos++;

                    break;

                case EstadoDescarga.TXVALIDARFWPERI:
                    if (_NReintentos > _MaxReintentos)
                    {
                        // When attempts run out here, the line is hung up without marking entries
                        // or logging an incident.
                        Colgar();
                        return;
                    }

                    if (_NReintentos != 0)
                        _CommTerminal.Reset();

                    // The CRC starts at 0xFFFF and folds every byte of the chosen image through
                    // LineaFenbenia.crcAdd, recomputed on each attempt. The request carries the
                    // image length, its Base and the CRC, with OPPVALIDARUPDATER or OPPVALIDAR
                    // chosen by _EnUpdaterPeri.
                    ushort CrcS19;

                    if (_EnUpdaterPeri)
                    {
                        CrcS19 = UInt16.MaxValue;

                        foreach (byte DatoS19 in _S19Updater.Datos)
                            CrcS19 = LineaFenbenia.crcAdd(CrcS19, DatoS19);

                        _CommTerminal.EnviarPeticion(new PeticionOperacionFirmwarePeriferico(OperacionFirmwarePeriferico.OPPVALIDARUPDATER, (uint)_S19Updater.Datos.Length, _S19Updater.Base, CrcS19, 0,0));

                    }
                    else
                    {
                        CrcS19 = UInt16.MaxValue;

                        foreach (byte DatoS19 in _S19Firmware.Datos)
                            CrcS19 = LineaFenbenia.crcAdd(CrcS19, DatoS19);

                        _CommTerminal.EnviarPeticion(new PeticionOperacionFirmwarePeriferico(OperacionFirmwarePeriferico.OPPVALIDAR, (uint)_S19Firmware.Datos.Length, _S19Firmware.Base, CrcS19, 0,0));

                    }

                    CambiarEstado(EstadoDescarga.RXVALIDARFWPERI, 5, EstadoDescarga.TXVALIDARFWPERI);
                    _NReintentos++;
                    break;

                case EstadoDescarga.TXACTUALIZARFWPERI:
                    if (_NReintentos > _MaxReintentos)
                    {
                        // When attempts run out, every entry is marked ERROR with the
                        // peripheral-update text, an incident is logged and the line is hung up.
                        lock (_TeleprogsActuales)
                        {
                            foreach (ControladorLineasIP.ATControlLineas.Teleprogramacion t in _TeleprogsActuales)
                            {
                                t.Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.ERROR;
                                t.TextoError = global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_ExcedidosReintentosActualizacionDispositivos;
                            }
                        }

                        using (BD.BDDataContext bd = new BDDataContext())
                        {
                            bd.REC_CrearNuevaIncidencia(DateTime.Now, _IDTerminalPadre, (int)REC_Incidencia.TiposIncidencia.ErrorTeleprogramacion, _TeleprogsActuales[0].TextoError);
                            bd.SubmitChanges();

                            Colgar();
                        }
                        return;
                    }

                    if (_NReintentos != 0)
                        _CommTerminal.Reset();

                    // The update request puts _PosicionFW and entry 0's device type, each cast to
                    // byte, in the last two slots, with zeros for length, base and CRC.
                    _CommTerminal.EnviarPeticion(new PeticionOperacionFirmwarePeriferico(OperacionFirmwarePeriferico.OPPACTUALIZAR, 0, 0, 0, (byte)_PosicionFW,(byte)_TeleprogsActuales[0].TipoDispositivo));

                    // 20 is the longest wait given to a request in this method.
                    CambiarEstado(EstadoDescarga.RXACTUALIZARFWPERI, 20, EstadoDescarga.TXACTUALIZARFWPERI);
                    _NReintentos++;
                    break;

                case EstadoDescarga.ERRORFWPERI:
                    // Same pattern as ERRORFW, with the peripheral-update timeout text.
                    if (_TeleprogsActuales.Count != 0)
                    {
                        lock (_TeleprogsActuales)
                        {
                            foreach (ControladorLineasIP.ATControlLineas.Teleprogramacion t in _TeleprogsActuales)
                            {
                                t.Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.ERROR;
                                t.TextoError = global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_TimeoutEnMensajeDeActualizarFirmwareDePerifericos;
                            }
                        }

                        using (BD.BDDataContext bd = new BDDataContext())
                        {
                            bd.REC_CrearNuevaIncidencia(DateTime.Now, _IDTerminalPadre, (int)REC_Incidencia.TiposIncidencia.ErrorTeleprogramacion, _TeleprogsActuales[0].TextoError);
                            bd.SubmitChanges();

                            Colgar();
                        }
                    }
                    break;

                case EstadoDescarga.INICIARDF: //Empezamos con la descarga de dataflash, reseteamos el motivo de finalización y la posición inicial
                    // Unlike the firmware and overlay starts, the position comes from entry 0's
                    // PosDF instead of 0, so a dataflash load can begin part-way through the
                    // image.
                    _PosicionFW = _TeleprogsActuales[0].PosDF;
                    _Motivo = MotivoFinalizacion.COMUNICACIONESOLICITADA;
                    using (BD.BDDataContext bd = new BDDataContext())
                    {
                        REC_Recurso recurso = bd.REC_Recursos.FirstOrDefault(x => x.ID == _TeleprogsActuales[0].IDTerminal);
                        ConfiguracionRecursosXML.Terminal term = recurso.LeerConfiguracion() as ConfiguracionRecursosXML.Terminal;
                        SAT_Firmware firm = null;

                        if (term != null)
                            firm = bd.SAT_Firmwares.FirstOrDefault(x => x.IDTipoTerminal == (int)term.TipoTerminal); //Obtenemos el firmware asociado a este terminal

                        // The terminal and firmware row are found exactly as in INICIARFW; here a
                        // missing row or a null DataFlash column stops every entry as PARADO and
                        // hangs up.
                        if (firm == null) //Si no lo hay, cancelamos la descarga
                        {
                            lock (_TeleprogsActuales)
                            {
                                foreach (ControladorLineasIP.ATControlLineas.Teleprogramacion t in _TeleprogsActuales)
                                {
                                    t.Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.PARADO;
                                    t.TextoError = global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_NoHayDataflashParaElTerminalEspecificado;
                                }
                            }

                            Colgar();
                            return;
                        }
                        else
                        {
                            if (firm.DataFlash == null) //Si no hay firmware de dataflash...
                            {
                                lock (_TeleprogsActuales)
                                {
                                    foreach (ControladorLineasIP.ATControlLineas.Teleprogramacion t in _TeleprogsActuales)
                                    {
                                        t.Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.PARADO;
                                        t.TextoError = global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_NoHayDataflashParaElTerminalEspecificado;
                                    }
                                }
                                Colgar();
                                return;
                            }
                            else //Obtenemos los bytes del firmware (dataflash) y pasamos a pedir tipos de terminal, necesario para generar el dataflash ecualizado
                            {
                                // The dataflash bytes replace _Firmware. The data phase does not
                                // start yet: TXTIPODF comes first so that the page layout is known
                                // before the image is reshaped.
                                _Firmware = firm.DataFlash.ToArray();
                                CambiarEstado(EstadoDescarga.TXTIPODF, 1, EstadoDescarga.TXTIPODF);
                            }
                        }
                    }
                    break;

                case EstadoDescarga.TXTIPODF:
                    // After four sends that leave the state in TXTIPODF, a default layout is used:
                    // 1024 pages of 264 bytes with a 264-byte erase block. The write accumulators
                    // and counter are then zeroed.
                    if (_NReintentos > 3)
                    {
                        _DFPages = 1024;
                        _DFPageSize = 264;
                        _DFEraseSize = 264;
                        _AccumDF = 0;
                        _UltimaEscrituraDF = 0;
                        _NReintentos = 0;

                        //Tamaño del firmware es mayor que de lo que dice el terminal
                        if ((_DFPages * _DFPageSize) < _Firmware.Length)
                        {
                            lock(_TeleprogsActuales)
                            {
                                foreach(ControladorLineasIP.ATControlLineas.Teleprogramacion t in _TeleprogsActuales)
                                {
                                    t.Estado=PAComun.ServicioTelefonia.EstadoTeleprogramacion.PARADO;
                                    t.TextoError="Dataflash incompatible con el terminal seleccionado";
                                }
                            }

                            using (BD.BDDataContext bd = new BDDataContext())
                            {
                                bd.REC_CrearNuevaIncidencia(DateTime.Now, _IDTerminalPadre, (int)REC_Incidencia.TiposIncidencia.ErrorTeleprogramacion, _TeleprogsActuales[0].TextoError);
                                bd.SubmitChanges();

                                Colgar();
                            }
                        }
                        else
                        {
                            //Ecualizamos su maldito tamaño
                            _Firmware = LineaFenbenia.OptimizarDataflash(_Firmware, _DFEraseSize);
                            // The image is reshaped with the erase size before sending. TXTRAMADF
                            // is both target and fallback, so writing starts on the next pass.
                            CambiarEstado(EstadoDescarga.TXTRAMADF, 5, EstadoDescarga.TXTRAMADF);
                        }

                        // The return skips the request below, so this fallback path sends nothing
                        // to the terminal on this pass.
                        return;
                    }

                    if (_NReintentos != 0)
                        _CommTerminal.Reset();

                    //Pedimos los tipos de terminal
                    PeticionDatosTerminal PTerminal = new PeticionDatosTerminal();
                    _CommTerminal.EnviarPeticion(PTerminal);

                    // The terminal data reply is awaited in RXTIPODF, and TXTIPODF is the
                    // fallback, which is how the counter reaches the default-layout branch above.
                    CambiarEstado(EstadoDescarga.RXTIPODF, 5, EstadoDescarga.TXTIPODF);
                    _NReintentos++;
                    break;

                case EstadoDescarga.TXTRAMADF: //Paso central de la descarga de Dataflash, se añadió un poco de inteligencia para hacer entradas más cortas, según la página en la que nos encontremos
                    // When attempts run out, every entry is marked ERROR with the dataflash-write
                    // text, an incident is logged and the line is hung up.
                    if (_NReintentos > _MaxReintentos) //Tras 5 intentos dejamos de insistir y paramos la descarga
                    {
                        lock (_TeleprogsActuales)
                        {
                            foreach (ControladorLineasIP.ATControlLineas.Teleprogramacion t in _TeleprogsActuales)
                            {
                                t.Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.ERROR;
                                t.TextoError = global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_ExcedidosReintentosEscrituraDataflash;
                            }
                        }

                        using (BD.BDDataContext bd = new BDDataContext())
                        {
                            bd.REC_CrearNuevaIncidencia(DateTime.Now, _IDTerminalPadre, (int)REC_Incidencia.TiposIncidencia.ErrorTeleprogramacion, _TeleprogsActuales[0].TextoError);
                            bd.SubmitChanges();

                            Colgar();
                        }
                        return;
                    }

                    if (_NReintentos != 0)
                        _CommTerminal.Reset();

                    //Datos de control
                    bool Retorno = false;
                    byte[] Datos1;
                    ushort DatosCRC = 0x0000;
                    byte Ultima = 0x00;

                    //Si la página es menor a 64 (tamaño default del bloque de escritura que también es el tamaño máximo de la petición, seleccionamos un número menor de bytes, en caso de 128, seleccionamos los siguientes 128 bytes que nos queden
                    //En caso de que queden < 128 bytes, seleccionamos los bytes que nos quedan
                    //Se usará la posición inicial de la petición para saber en qué página y offset de la página debemos escribir.
                    if ((_AccumDF + 128) >= _DFEraseSize)
                    {
                        _UltimaEscrituraDF = _DFEraseSize - _AccumDF;
                        Retorno = true;
                    }
                    else
                        _UltimaEscrituraDF = 128;

                    //Obtenemos el paquete de datos
                    Datos1 = new byte[_UltimaEscrituraDF];

                    //En el caso de pasar página, es necesario calcular el tamaño completo de la misma para que le dataflash pueda calcular el CRC la página
                    if (Retorno)
                    {
                        // For the closing frame, the CRC covers the whole erase block that holds
                        // _PosicionFW, not only this frame's bytes. At _PosicionFW 520 the base is
                        // (520 / 264) × 264 = 264, and bytes 264 to 527 are folded in starting
                        // from 0x0000.
                        int _posBase = (_PosicionFW / _DFEraseSize) * _DFEraseSize;
                        for (int i = 0; i < _DFEraseSize; i++)
                            DatosCRC = LineaFenbenia.CrcDFAdd(DatosCRC, _Firmware[_posBase+i]);

                        Ultima = 0x01;
                    }

                    Array.Copy(_Firmware, _PosicionFW, Datos1, 0, _UltimaEscrituraDF);

                    // The block number and the offset inside it come from the same division:
                    // position 520 gives block 1, offset 256. Ultima is 1 with the block CRC on a
                    // closing frame, and 0 with CRC 0 otherwise.
                    PeticionEscribirDataflash PFirmDf = new PeticionEscribirDataflash((UInt32)(_PosicionFW / _DFEraseSize), (UInt32)(_PosicionFW % _DFEraseSize), Datos1.ToList(), Ultima, DatosCRC);

                    _CommTerminal.EnviarPeticion(PFirmDf); //Enviamos la trama y esperamos respuesta
                    // Counts every frame sent, retries included, as in the peripheral and overlay
                    // transfers.
                    _NumTramasEnviadas++;
                    CambiarEstado(EstadoDescarga.RXTRAMADF, 5, EstadoDescarga.TXTRAMADF);
                    _NReintentos++;

                    break;

                case EstadoDescarga.ERRORDF: //En caso de agotar el tiempo máximo de espera de todas las respuestas de dataflash
                    // Same pattern as the other error states, with the dataflash timeout text.
                    if (_TeleprogsActuales.Count != 0)
                    {
                        lock (_TeleprogsActuales)
                        {
                            foreach (ControladorLineasIP.ATControlLineas.Teleprogramacion t in _TeleprogsActuales)
                            {
                                t.Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.ERROR;
                                t.TextoError = global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_TimeoutEnMensajeDeActualizarDataflash;
                            }
                        }

                        using (BD.BDDataContext bd = new BDDataContext())
                        {
                            bd.REC_CrearNuevaIncidencia(DateTime.Now, _IDTerminalPadre, (int)REC_Incidencia.TiposIncidencia.ErrorTeleprogramacion, _TeleprogsActuales[0].TextoError);
                            bd.SubmitChanges();

                            Colgar();
                        }
                    }
                    break;

                case EstadoDescarga.TXACCION:
                    if (_NReintentos > _MaxReintentos)
                    {
                        Colgar();
                        return;
                    }

                    if (_NReintentos != 0)
                        _CommTerminal.Reset();

                    // Only the first queued action is sent on each pass; with no actions queued
                    // the line hangs up. REFRESCARPERIFERICOS is the only action sent with Param1
                    // and Param2, and the others go out as a bare PeticionAccionAlarma.
                    if (_AccionesATX.Count != 0)
                    {
                        if (_AccionesATX[0].Accion == OperacionAlarma.REFRESCARPERIFERICOS) //Si manda pedir los periféricos
                        {
                            _CommTerminal.EnviarPeticion(new PeticionAccionAlarmaParams(_AccionesATX[0].Accion, _AccionesATX[0].Param1, _AccionesATX[0].Param2, 0, 0)); //Enviamos la trama y esperamos respuesta
                            
                        }
                        else
                            _CommTerminal.EnviarPeticion(new PeticionAccionAlarma(_AccionesATX[0].Accion)); //Enviamos la trama y esperamos respuesta
                        
                        // The reply is awaited in RXACCION, with TXACCION as fallback so an
                        // unanswered action is resent.
                        CambiarEstado(EstadoDescarga.RXACCION, 5, EstadoDescarga.TXACCION);
                    }
                    else
                    {
                        Colgar();
                    }
                    _NReintentos++;
                    break;

                case EstadoDescarga.TXTRAMAATENCION:
                case EstadoDescarga.TXTRAMAACCESOS:
                    // Both access-related states are handled entirely by WorkerAccesos.
                    WorkerAccesos();
                    break;

                case EstadoDescarga.INICIAROVL: //Empezamos con la descarga del overlay, reseteamos el motivo de finalización y la posición inicial
                    _Motivo = MotivoFinalizacion.COMUNICACIONESOLICITADA;
                    _PosicionFW = 0;
                    using (BD.BDDataContext bd = new BDDataContext())
                    {
                        REC_Recurso recurso = bd.REC_Recursos.FirstOrDefault(x => x.ID == _TeleprogsActuales[0].IDTerminal);
                        ConfiguracionRecursosXML.Terminal term = recurso.LeerConfiguracion() as ConfiguracionRecursosXML.Terminal;
                        SAT_Firmware firm = null;

                        if (term != null)
                            firm = bd.SAT_Firmwares.FirstOrDefault(x => x.IDTipoTerminal == (int)term.TipoTerminal); //Obtenemos el firmware asociado a este terminal

                        if (firm == null) //Si no lo hay, cancelamos la descarga
                        {
                            lock (_TeleprogsActuales)
                            {
                                foreach (ControladorLineasIP.ATControlLineas.Teleprogramacion t in _TeleprogsActuales)
                                {
                                    t.Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.PARADO;
                                    t.TextoError = global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_NoHayFirmwareParaElTerminalEspecificado;
                                }
                            }

                            Colgar();
                            return;
                        }
                        else
                        {
                            // Both the Firmware and Overlay columns must be present, although only
                            // the Overlay bytes are loaded into _Firmware below.
                            if (firm.Firmware == null || firm.Overlay == null) //Si el firmware es null...por algún casual
                            {
                                lock (_TeleprogsActuales)
                                {
                                    foreach (ControladorLineasIP.ATControlLineas.Teleprogramacion t in _TeleprogsActuales)
                                    {
                                        t.Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.PARADO;
                                        t.TextoError = global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_NoHayFirmwareParaElTerminalEspecificado;
                                    }
                                }
                                Colgar();
                                return;
                            }
                            else //Obtenemos los bytes del overlay
                            {
                                _Firmware = firm.Overlay.ToArray();
                                CambiarEstado(EstadoDescarga.TXTRAMAOVL, 1, EstadoDescarga.TXTRAMAOVL);
                            }
                        }
                    }

                    break;

                case EstadoDescarga.TXTRAMAOVL: //Paso central de la descarga del overlay
                    // When attempts run out, every entry is marked ERROR with the firmware-write
                    // text, an incident is logged and the line is hung up.
                    if (_NReintentos > _MaxReintentos) //Tras 5 intentos dejamos de insistir y paramos la descarga
                    {
                        lock (_TeleprogsActuales)
                        {
                            foreach (ControladorLineasIP.ATControlLineas.Teleprogramacion t in _TeleprogsActuales)
                            {
                                t.Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.ERROR;
                                t.TextoError = global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_ExcedidosReintentosEscrituraFirmware;
                            }
                        }

                        using (BD.BDDataContext bd = new BDDataContext())
                        {
                            bd.REC_CrearNuevaIncidencia(DateTime.Now, _IDTerminalPadre, (int)REC_Incidencia.TiposIncidencia.ErrorTeleprogramacion, _TeleprogsActuales[0].TextoError);
                            bd.SubmitChanges();

                            Colgar();
                        }
                        return;
                    }

                    if (_NReintentos != 0)
                        _CommTerminal.Reset();

                    //Obtenemos los siguientes 128 bytes correspondientes a la posición actual y preparamos la trama y número de trama en caso de reintentos
                    byte[] DatosOvl = new byte[128];
                    // For positions below 1024, each frame carries 128 zero bytes instead of image
                    // data; from position 1024 on, the image bytes are copied.
                    if (_PosicionFW < 1024)
                    {
                        for (int i = 0; i < 128; i++)
                            DatosOvl[i] = 0x00;
                    }
                    else
                    {
                        Array.Copy(_Firmware, _PosicionFW, DatosOvl, 0, 128);
                    }

                    // The overlay address is the raw position with no base added, and the last
                    // argument is 0.
                    PeticionEscribirOverlay POvrl = new PeticionEscribirOverlay((UInt32)_PosicionFW, DatosOvl.ToList(),0);
                    _CommTerminal.EnviarPeticion(POvrl); //Enviamos la trama y esperamos respuesta
                    _NumTramasEnviadas++;
                    CambiarEstado(EstadoDescarga.RXTRAMAOVL, 5, EstadoDescarga.TXTRAMAOVL);
                    _NReintentos++;

                    break;

                case EstadoDescarga.TXVALIDAROVL: //Paso final de la descarga del overlay - paso 1: Validación
                    if (_NReintentos > _MaxReintentos) //Tras 5 intentos dejamos de insistir y paramos la descarga
                    {
                        Colgar();
                        return;
                    }

                    if (_NReintentos != 0)
                        _CommTerminal.Reset();

                    // Only bytes from index 1024 on are checked, matching the zeroed start. A
                    // 5120-byte image sends length 4096 and a CRC-16 folded from 0 with
                    // PGUtilidades.Crc16, which uses a different start value and routine from the
                    // peripheral CRC.
                    ushort CrcOVL = 0;
                    for (int i = 1024; i < _Firmware.Length; i++)
                        CrcOVL = PGUtilidades.Crc16(CrcOVL,_Firmware[i]);

                    _CommTerminal.EnviarPeticion(new PeticionVerificarOverlay((uint)(_Firmware.Length-1024), CrcOVL)); //Enviamos la trama y esperamos respuesta

                    CambiarEstado(EstadoDescarga.RXVALIDAROVL, 5, EstadoDescarga.TXVALIDAROVL);
                    _NReintentos++;
                    break;

                case EstadoDescarga.TXACTUALIZAROVL:
                    // When attempts run out, every entry is marked ERROR with the firmware-write
                    // text, an incident is logged and the line is hung up.
                    if (_NReintentos > _MaxReintentos) //Tras 5 intentos dejamos de insistir y paramos la descarga
                    {
                        lock (_TeleprogsActuales)
                        {
                            foreach (ControladorLineasIP.ATControlLineas.Teleprogramacion t in _TeleprogsActuales)
                            {
                                t.Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.ERROR;
                                t.TextoError = global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_ExcedidosReintentosEscrituraFirmware;
                            }
                        }

                        using (BD.BDDataContext bd = new BDDataContext())
                        {
                            bd.REC_CrearNuevaIncidencia(DateTime.Now, _IDTerminalPadre, (int)REC_Incidencia.TiposIncidencia.ErrorTeleprogramacion, _TeleprogsActuales[0].TextoError);
                            bd.SubmitChanges();

                            Colgar();
                        }
                        return;
                    }

                    if (_NReintentos != 0)
                        _CommTerminal.Reset();

                    //Obtenemos los siguientes 128 bytes correspondientes a la posición actual y preparamos la trama y número de trama en caso de reintentos
                    byte[] Datos3 = new byte[128];
                    // Writes 128 image bytes from _PosicionFW with no zero-fill below 1024, and
                    // awaits RXACTUALIZAROVL.
                    Array.Copy(_Firmware, _PosicionFW, Datos3, 0, 128);

                    PeticionEscribirOverlay POvrl2 = new PeticionEscribirOverlay((UInt32)_PosicionFW, Datos3.ToList(), 0);
                    _CommTerminal.EnviarPeticion(POvrl2); //Enviamos la trama y esperamos respuesta
                    _NumTramasEnviadas++;
                    CambiarEstado(EstadoDescarga.RXACTUALIZAROVL, 5, EstadoDescarga.TXACTUALIZAROVL);
                    _NReintentos++;
                    break;

                case EstadoDescarga.TXRESETOVL:
                    if (_NReintentos > _MaxReintentos) //Tras 5 intentos dejamos de insistir y paramos la descarga
                    {
                        Colgar();
                        return;
                    }

                    // No protocol reset precedes this request on any attempt. The wait value of 15
                    // is longer than the other overlay steps.
                    _CommTerminal.EnviarPeticion(new PeticionReset()); //Enviamos la trama y esperamos respuesta
                    _NumTramasEnviadas++;
                    CambiarEstado(EstadoDescarga.RXRESETOVL, 15, EstadoDescarga.TXRESETOVL);
                    _NReintentos++;
                    break;

                case EstadoDescarga.ERROROVL: //Problemas con la respuesta de la actualización del overlay
                    // Same pattern as ERRORFW and uses the same firmware-update timeout text.
                    if (_TeleprogsActuales.Count != 0)
                    {
                        lock (_TeleprogsActuales)
                        {
                            foreach (ControladorLineasIP.ATControlLineas.Teleprogramacion t in _TeleprogsActuales)
                            {
                                t.Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.ERROR;
                                t.TextoError = global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_TimeoutEnMensajeDeActualizarFirmware;
                            }
                        }

                        using (BD.BDDataContext bd = new BDDataContext())
                        {
                            bd.REC_CrearNuevaIncidencia(DateTime.Now, _IDTerminalPadre, (int)REC_Incidencia.TiposIncidencia.ErrorTeleprogramacion, _TeleprogsActuales[0].TextoError);
                            bd.SubmitChanges();

                            Colgar();
                        }
                    }
                    break;

                case EstadoDescarga.INICIARCONSULTA:
                    // Only the motive is set before moving to TXTRAMACONSULTA on the next pass.
                    _Motivo = MotivoFinalizacion.COMUNICACIONESOLICITADA;
                    CambiarEstado(EstadoDescarga.TXTRAMACONSULTA,1,EstadoDescarga.TXTRAMACONSULTA);
                    break;

                case EstadoDescarga.TXTRAMACONSULTA:
                    // This case allows 3 sends. When they run out, or when no query is pending, it
                    // goes to ERRORCONSULTA so the requester receives an error reply.
                    if (_NReintentos>=3 || _ConsultaDatos==null)
                    {
                        CambiarEstado(EstadoDescarga.ERRORCONSULTA,1,EstadoDescarga.ERRORCONSULTA);
                        return;
                    }

                    if (_NReintentos != 0)
                        _CommTerminal.Reset();
                    
                    // ALIVE is the only query type handled. Any other type is answered as an error
                    // through ERRORCONSULTA without sending anything to the terminal.
                    if(_ConsultaDatos.Consulta==PAComun.ServicioTelefonia.ConsultarDatoTerminal.TipoConsulta.ALIVE)
                    {
                        PeticionConsultarDato PD = new PeticionConsultarDato();
                        PD.Consulta = Protocolo.ConsultaDato.ALIVE;
                       _CommTerminal.EnviarPeticion(PD);
                    }
                    else
                    {
                        CambiarEstado(EstadoDescarga.ERRORCONSULTA,1,EstadoDescarga.ERRORCONSULTA);
                        return;
                    }

                    CambiarEstado(EstadoDescarga.RXTRAMACONSULTA,5,EstadoDescarga.TXTRAMACONSULTA);
                    _NReintentos++;
                    break;
                case EstadoDescarga.ERRORCONSULTA:
                    if(_ConsultaDatos!=null)
                    {
                        // The ERROR reply carries the query's GUID as Referencia so it can be
                        // matched to its request. _ConsultaDatos is then cleared, and the line is
                        // hung up whether or not a query was pending.
                        PAComun.ServicioTelefonia.RespuestaDatoTerminal R = new PAComun.ServicioTelefonia.RespuestaDatoTerminal();
                        R.Referencia = _ConsultaDatos.GUID;
                        R.Respuesta = PAComun.ServicioTelefonia.RespuestaDatoTerminal.TipoRespuesta.ERROR;
                        _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, R);
                        _ConsultaDatos= null;
                    }

                    Colgar();
                    break;

                case EstadoDescarga.SETPROGOVL:
                    using(BD.BDDataContext bd=new BDDataContext())
                    {
                        // The overlay update is requested through _ControlLineas only when the
                        // terminal type's firmware row has a non-empty overlay.
                        REC_Recurso recurso = bd.REC_Recursos.FirstOrDefault(x => x.ID == _TeleprogsActuales[0].IDTerminal);
                        ConfiguracionRecursosXML.Terminal term = recurso.LeerConfiguracion() as ConfiguracionRecursosXML.Terminal;

                        if(term!=null)
                        {
                            SAT_Firmware firm= bd.SAT_Firmwares.FirstOrDefault(x=>x.IDTipoTerminal==(int)term.TipoTerminal);
                            if (firm != null && firm.Overlay != null && firm.Overlay.Length != 0)
                                _ControlLineas.ActualizarOverlay(_TeleprogsActuales[0].IDTerminal);
                        }
                        // The line is hung up in every case, including when the configuration is
                        // not a Terminal or there is no overlay.
                        Colgar();
                    }
                    break;

                case EstadoDescarga.ESPERANDOLLAMADAS: //Timeout de espera de llamdas, colgamos si no entran.
                    // Ends only if more than 10 seconds have passed since _TiempoEsperandoLlamadas
                    // and no call is in progress; otherwise this case does nothing and is checked
                    // again on the next pass. The end goes through FINALIZAR with FINPARATX, so
                    // the terminal is sent the end motive first.
                    if ((DateTime.Now - _TiempoEsperandoLlamadas).TotalSeconds > 10 && !_LlamadaEnCurso)
                    {
                        _Motivo = Protocolo.MotivoFinalizacion.FINPARATX;
                        CambiarEstado(EstadoDescarga.FINALIZAR, 2, EstadoDescarga.COLGAR);
                    }
                    break;

                case EstadoDescarga.TXCONECTARAUDIO: //Se conecta el audio en caso de ser llamada alarma o llamada full
                    // _Audio selects full-call audio association; otherwise the plain association
                    // also used by TXACEPTARYCOLGAR is sent. No attempt counter is kept in this
                    // case.
                    if (_Audio)
                        _CommTerminal.EnviarPeticion(new PeticionControlAudio(ControlAudio.ASOCIAR_LLAMADA_FULL, 1));
                    else
                        _CommTerminal.EnviarPeticion(new PeticionControlAudio(ControlAudio.ASOCIAR, 1));

                    CambiarEstado(EstadoDescarga.RXCONECTARAUDIO, 2, EstadoDescarga.TXCONECTARAUDIO);
                    break;

                case EstadoDescarga.FINPROTOCONV:
                    // TX audio is switched on only when an alarm line is set. The conversation
                    // state then runs with COLGAR as its fallback.
                    if (_LineaAlarma != null)
                        _LineaAlarma.SetTXAudio(true);

                    CambiarEstado(EstadoDescarga.CONVERSACION, 300, EstadoDescarga.COLGAR); //Una llamada de 5 minutos? noway
                    break;

                case EstadoDescarga.TXACTIVARCODIFICACIONONLINE:
                    // The expected call is registered with _ControlLineas, with the person and
                    // response data, before the one-byte message is sent to the terminal. The
                    // fallback is COLGAR rather than this case, so nothing is resent here.
                    _ControlLineas.EsperarLlamada(_ID, _IDTerminalPadre, _ExtensionPadre, ControladorLineasIP.ATControlLineas.LlamadaEsperada.TTipoLlamada.CODIFICACION, _IDPersonaTarjeta, _RespuestaCodificacion);
                    _NReintentos = 0;
                    CambiarEstado(EstadoDescarga.RXACTIVARCODIFICACIONONLINE,10,EstadoDescarga.COLGAR);
                    this.EnviarMensaje(new byte[] { 0xE4 });
                    break;

            }

            // Shared timeout for every state except REPOSO. Once more milliseconds than
            // _TimeoutEstado have passed since _TiempoUltimoEstado, the state jumps to
            // _EstadoTimeout. ResetTimeout runs right after the jump, before OnDesconexion and
            // OnCambioEstado are raised.
            if (_EstadoDescarga != EstadoDescarga.REPOSO && (DateTime.Now - _TiempoUltimoEstado).TotalMilliseconds > _TimeoutEstado)
            {
                // The console line names the state being left and the one being entered.
                System.Console.WriteLine("Cambio por timeout de {0} a {1}", _EstadoDescarga.ToString(), _EstadoTimeout.ToString());
                _EstadoDescarga = _EstadoTimeout;
                ResetTimeout();
                OnDesconexion();
                OnCambioEstado();
            }
        }
    }
}
