/*
 * Turns each reply the terminal line receives into the next step of a per-call state machine.
 * OnRespuestaRecibida picks a branch by reply type, then checks _EstadoDescarga so that only the
 * reply the current step awaits is used. Branches update shared fields (the event and test
 * counters, _PosicionFW, _NReintentos and the _TeleprogsActuales block), write results to the
 * database, and call CambiarEstado or CambiarEstadoMs to set the next request and the state used
 * if it times out. A call opens with the cause reply. Event download, tests, alarm actions, clock
 * setting and the end reason follow in that order, while programming and firmware loads loop on
 * their own TX and RX pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PGNucleo;
using Protocolo;
using PAComun;
using Servicio_Telefonia.Drivers_Lineas;
using BD;
using ConfiguracionRecursosXML = PAComun.ConfiguracionRecursosXML;
using ServicioAlarmas = PAComun.ServicioAlarmas;
using ServicioTelefonia = PAComun.ServicioTelefonia;

namespace Servicio_Telefonia.IP
{
    partial class LineaFenbeniaIP_NX0370 : LineaFenbeniaIP, IFSK
    {
        #region Recepcion de respuestas


        /// <summary>
        /// Handles every reply from the terminal. The type of reply, together with the current
        /// download state, decides the next state. A reply that does not fit the current state is
        /// ignored, so a delayed reply cannot move the state machine on.
        /// </summary>
        public void OnRespuestaRecibida(Respuesta respuesta)
        {

            // Any exception is logged and the reply is dropped. The state machine then continues
            // through its own timeout.
            try
            {
                // The reply types are tested one after another with `is`, and only the first
                // matching branch runs. A reply type that none of the branches name falls through
                // the whole chain and is dropped without a log entry or a state change.
                if (respuesta is RespuestaCausa)
                {
                    // The cause is only processed while the call cause is being awaited. A
                    // repeated cause is ignored.
                    if (_EstadoDescarga == EstadoDescarga.RXCAUSA)
                    {
                        //Procesamos la causa de la llamada
                        BDDataContext bd = new BDDataContext();
                        // The `as` cast cannot give null here, because the `is` test above already
                        // matched RespuestaCausa. The same holds for the other `as` casts that
                        // follow an `is` test in this method.
                        RespuestaCausa causa = respuesta as RespuestaCausa;
                        // This inner try covers identifying the terminal, reading the flags and
                        // processing the events. Any exception inside it, including the deliberate
                        // throw for an unknown terminal, sets the error reason and moves to
                        // TXMOTIVOFIN. The following try, which updates the download date, still
                        // runs afterwards.
                        try
                        {
                            // extension starts as the calling number and may be replaced below by
                            // the number configured for the terminal that was found.
                            string extension = _ExtensionPadre;
                            // UltimoTelefono is set from the calling extension before any lookup.
                            // It therefore keeps the calling number even when the terminal turns
                            // out to be unknown and the throw below abandons the rest of the
                            // processing.
                            UltimoTelefono = _ExtensionPadre;
                            // The terminal version is kept in a field because the later event
                            // download branch has no cause object to read it from. That branch
                            // compares _VersionTerminal with 265 before it checks the last event
                            // as a card.
                            _VersionTerminal = causa.VersionTerminal;
                            // All IP terminals that have a configuration are loaded into memory
                            // once. The three lookups below run as LINQ to Objects over this list,
                            // because reading the XML configuration cannot be translated to SQL.
                            List<REC_Recurso> terminales = bd.REC_Recursos.Where(x => (x.IDTipoRecurso == (int)global::BD.REC_Recurso.TiposRecurso.TerminalIP || x.IDTipoRecurso == (int)global::BD.REC_Recurso.TiposRecurso.TerminalIP2) && x.Configuracion != null).ToList();
                            // The first lookup matches the calling extension against the phone
                            // number in each terminal's XML configuration. A configuration that
                            // cannot be read or cast counts as "no match" rather than failing the
                            // whole call.
                            REC_Recurso terminal = terminales.FirstOrDefault(x =>
                            {
                                // The try inside the lambda covers two failures: LeerConfiguracion
                                // throwing, and the `as` cast giving null for a configuration of
                                // another type, which makes the .Telefono access throw a
                                // NullReferenceException. Either way this one resource is treated
                                // as not matching.
                                try
                                {
                                    // This is an ordinal string comparison, so the stored number
                                    // must equal the calling extension exactly. For example,
                                    // "0105" and "105" do not match here, although the third
                                    // lookup would treat them as the same number.
                                    return (PAComun.ExtensionBD.LeerConfiguracion(x) as ConfiguracionRecursosXML.Terminal).Telefono == extension;
                                }
                                catch
                                {
                                    // Returning false only skips this resource. FirstOrDefault
                                    // goes on to the next terminal in the list, so one damaged
                                    // configuration does not stop the search.
                                    return false;
                                }
                            });
                            // When the first lookup matched, extension keeps the calling number,
                            // which is already the configured number. The replacement further down
                            // is only needed for terminals found by serial number or by ID.
                            if (terminal == null)
                            {
                                // The second lookup runs over the same in-memory list, so it makes
                                // no new database query.
                                terminal = terminales.FirstOrDefault(x =>
                                {
                                    try
                                    {
                                        // This is the second lookup: it matches the serial number
                                        // stored in the database against the one in the cause. An
                                        // NSerie that is not a uint is skipped through the catch
                                        // instead of aborting the search.
                                        return uint.Parse(x.NSerie) == causa.NumSerie;
                                    }
                                    catch
                                    {
                                        // This also covers an NSerie that is null or empty,
                                        // because uint.Parse throws for both and the catch turns
                                        // that into "no match".
                                        return false;
                                    }
                                });
                                // The third lookup is nested inside the second, so it is only
                                // reached when both earlier lookups returned null.
                                if (terminal == null)
                                {
                                    // The third lookup treats the configured phone number as a
                                    // numeric terminal ID and compares it with IDTerminal from the
                                    // cause. It is only tried when neither the extension nor the
                                    // serial number matched.
                                    terminal = terminales.FirstOrDefault(x =>
                                    {
                                        // As in the other lookups, a configuration that cannot be
                                        // read or cast, or whose Telefono cannot be parsed, is
                                        // caught and counts as not matching.
                                        try
                                        {
                                            // Because the configured number is parsed as a number,
                                            // leading zeros are ignored. For example, a Telefono
                                            // of "00042" matches IDTerminal 42, although the plain
                                            // string comparison in the first lookup would not
                                            // match it.
                                            return ulong.Parse((PAComun.ExtensionBD.LeerConfiguracion(x) as ConfiguracionRecursosXML.Terminal).Telefono) == causa.IDTerminal;
                                        }
                                        catch
                                        {
                                            // A false here lets the search continue with the
                                            // remaining terminals.
                                            return false;
                                        }
                                    });
                                }
                                // When the terminal was found by serial number or ID, the
                                // extension is replaced with its configured phone number. Incident
                                // texts and the tag and room lookups below then use the registered
                                // number rather than the one that called.
                                if (terminal != null) extension = (PAComun.ExtensionBD.LeerConfiguracion(terminal) as ConfiguracionRecursosXML.Terminal).Telefono;
                            }
                            // An unknown terminal is recorded as an incident in its own context
                            // and committed before the throw. The throw then sends control to the
                            // catch, which ends the call with an error reason.
                            if (terminal == null)
                            {

                                // The incident is written through its own context bd2, so its
                                // commit does not depend on anything pending in bd. The using
                                // block disposes bd2 when the throw leaves it.
                                using (BDDataContext bd2 = new BDDataContext())
                                {
                                    // The second argument is null because no terminal record
                                    // exists for this caller. The dataflash incident further down
                                    // passes _IDTerminalPadre in the same position.
                                    bd2.REC_CrearNuevaIncidencia(DateTime.Now, null,
                                        (int)global::BD.REC_Incidencia.TiposIncidencia.LlamadaTerminalNoRegistrado,
                                        Properties.Resources.LineaFenbenia_Extension + " " + extension);
                                    // SubmitChanges has to run before the throw. Once the throw
                                    // leaves the using block, bd2 is disposed and an unsubmitted
                                    // incident would be lost.
                                    bd2.SubmitChanges();
                                    // Throwing here skips all cause processing. The outer catch
                                    // sets _Motivo to Error and moves to TXMOTIVOFIN.
                                    throw new Exception(String.Format("Llamada desde un terminal desconocido, extensión {0}", extension));
                                }
                            }
                            // The flags are saved for later steps of this call.
                            _FlagsCausa = causa.Flags;
                            // _FueraDeHora is only ever set to true in this branch and is never
                            // cleared here. A later RespuestaNumEventos, RespuestaNumPruebas or
                            // RespuestaBorrarEventos then routes through TXPONERENHORA before the
                            // end reason.
                            if ((causa.Flags & CausaLlamadaFlags.FueraHoraEN) != 0)
                                _FueraDeHora = true;
                            // The terminal model from the cause is stored for later steps of this
                            // call.
                            _ModeloTerminal = causa.ModeloTerminal;

                            // A cause with no events is handled as an automatic check call. Both
                            // flags are forced on, so the session later goes through setting the
                            // clock as well.
                            if (causa.Eventos.Count == 0)
                            {
                                _FueraDeHora = true;
                                _EsAutochk = true;
                            }
                            // Unlike an unknown terminal, a corrupted firmware only records an
                            // incident. The cause processing goes on, and the events are still
                            // handled.
                            if ((causa.Flags & CausaLlamadaFlags.CorrupcionFirmware) != 0)
                            {
                                // A separate context is used again, so the incident is committed
                                // at once and independently of bd.
                                using (BDDataContext bd3 = new BDDataContext())
                                {
                                    bd3.REC_CrearNuevaIncidencia(DateTime.Now, null,
                                        (int)global::BD.REC_Incidencia.TiposIncidencia.CorrupciónFirmwareTerminal,
                                        Properties.Resources.LineaFenbenia_Extension + " " + extension + ". " + Properties.Resources.LineaFenbenia_DetectadaCorrupcionEnElProgramaDelTerminal);
                                    // The incident text is built from the resource prefix, the
                                    // extension and a resource sentence, so it names the number
                                    // that was resolved above, not necessarily the calling one.
                                    bd3.SubmitChanges();
                                }
                            }
                            if ((causa.Flags & CausaLlamadaFlags.LeerTodoCuandoTermineLlamada) != 0)
                            {
                                // _LeerTodoAlAcabar is only set here and is not read in this
                                // method.
                                _LeerTodoAlAcabar = true;
                            }

                            if ((causa.Flags & CausaLlamadaFlags.HayPruebasPendientesPorDescarga) != 0)
                            {
                                // _PruebasPendientes makes the next steps ask for the number of
                                // tests before the alarm actions. It is cleared only when the
                                // RespuestaBorrarPruebas reply arrives.
                                _PruebasPendientes = true;
                            }

                            if ((causa.Flags & CausaLlamadaFlags.TieneAlarmasRemotas) != 0)
                            {
                                // terminal cannot be null at this point, because a null terminal
                                // already threw above. The overlay refresh is requested for the
                                // terminal's database ID.
                                _ControlLineas.ActualizarOverlay(terminal.ID);
                            }
                            if ((causa.Flags & CausaLlamadaFlags.ComprobarCoherenciaTareasTxKoMasivo) != 0)
                            {
                                // This builds the consistency-check event for the terminal's
                                // tasks. Estado is set to true and the event is sent to the
                                // server.
                                ServicioAlarmas.ComprobarCoherenciaTareasTerminal c = new ServicioAlarmas.ComprobarCoherenciaTareasTerminal();
                                c.IDTerminal = terminal.ID;
                                c.Estado = true;
                                // The event is sent through the server of the service that owns
                                // this line, with that service as the sender.
                                _ControlLineas.Servicio.Servidor.EnviarEvento((PGServicio)_ControlLineas.Servicio, c);
                            }
                            if ((causa.Flags & CausaLlamadaFlags.ComprobarCoherenciaPresenciaTerminal) != 0)
                            {
                                // This event asks for the terminal's presence to be checked. It is
                                // built and sent in the same way as the task check above, and both
                                // can be sent for the same cause.
                                ServicioAlarmas.ComprobarCoherenciaPresenciaTerminal c = new ServicioAlarmas.ComprobarCoherenciaPresenciaTerminal();
                                c.IDTerminal = terminal.ID;
                                c.Estado = true;
                                _ControlLineas.Servicio.Servidor.EnviarEvento((PGServicio)_ControlLineas.Servicio, c);
                            }
                            // Hospital mode is set again on every cause, so it always reflects the
                            // current call.
                            _ModoHospital = false;
                            if ((causa.Flags & CausaLlamadaFlags.ModoHospitalActual) != 0)
                            {
                                _ModoHospital = true;
                            }
                            // UsarCIUExtension is read from the service configuration on every
                            // cause, so a change to it takes effect on the next call.
                            if (_ControlLineas.Servicio.MiConfiguracion.UsarCIUExtension)
                            {
                                // This is a direct cast rather than `as`. A configuration of
                                // another type throws InvalidCastException, which the outer catch
                                // turns into an error ending.
                                var conf = (ConfiguracionRecursosXML.Terminal)PAComun.ExtensionBD.LeerConfiguracion(terminal);
                                // A null configuration skips the CIU check completely, and _CIUMal
                                // keeps its previous value.
                                if (conf != null)
                                {
                                    try
                                    {
                                        // When extension-based identity is in use, a phone number
                                        // that does not match the terminal's own ID marks the CIU
                                        // as wrong. A phone number that is not numeric leaves
                                        // _CIUMal unchanged.
                                        if (uint.Parse(conf.Telefono) != causa.IDTerminal)
                                        {
                                            // For example, with Telefono "105" and IDTerminal 105
                                            // nothing changes, but with IDTerminal 106 _CIUMal
                                            // becomes true. The RespuestaNumEventos branch then
                                            // skips the event download and deletes the events
                                            // directly.
                                            _CIUMal = true;
                                        }
                                    }
                                    catch { }
                                }
                            }
                            else
                            {
                                // _CIUMal is reset only when the option is off. With the option on
                                // and a matching ID, the previous value is kept.
                                _CIUMal = false;
                            }
                            // This time is the reference for correcting the dates of the events
                            // carried in the cause. A RespuestaHora received in RXFECHA replaces
                            // it before the separate event download.
                            _HoraTerminal = causa.FechaTerminal;
                            // hayEventos collects the results of ProcesarEvento over the whole
                            // loop. It decides below whether the call finishes at once or waits
                            // for the events to be downloaded.
                            bool hayEventos = false;
                            // difSeg is the offset between server time and terminal time. It is
                            // added to every event whose date the terminal did not flag as
                            // correct. For example, if the terminal clock is 90 s behind, each
                            // such event moves forward 90 s.
                            TimeSpan dif = DateTime.Now - _HoraTerminal;
                            // If the terminal clock is ahead instead, difSeg is negative. For
                            // example, a terminal 30 s ahead gives -30, and each event without a
                            // correct date moves back 30 s.
                            double difSeg = dif.TotalSeconds;
                            // When the terminal reports that its RTC is not configured,
                            // ProcessEvent is told to correct the time.
                            bool corregirHora = (causa.Flags & CausaLlamadaFlags.RtcNoConfigurado) != 0;
                            // Success is assumed up front. Tag lookups and event processing may
                            // change it to an error through the ref parameter.
                            _Motivo = MotivoFinalizacion.CorrectoServicioFin;
                            // respuestaATX records whether a card query was actually sent to the
                            // alarm service. Only the last event can set it.
                            bool respuestaATX = false;
                            // ie counts the events so that the loop can tell when it is on the
                            // last one.
                            int ie = 0;
                            // The events are processed in the order the terminal sent them.
                            foreach (Evento e in causa.Eventos)
                            {
                                // Events that the terminal already flagged with FechaCorrecta keep
                                // their date unchanged.
                                if ((e.Flags & EventoFlags.FechaCorrecta) == 0)
                                {
                                    // Because the Fecha property is reassigned on the event
                                    // object, the corrected date is what ProcesarEvento and the
                                    // card query receive.
                                    e.Fecha = e.Fecha.AddSeconds(difSeg);
                                    // The shifted date is capped at the current time, so an offset
                                    // that overshoots never records an event in the future.
                                    if (e.Fecha > DateTime.Now) e.Fecha = DateTime.Now;
                                }

                                // ProcesarEvento runs for every event; hayEventos is true if any
                                // of them returns true.
                                hayEventos = ProcesarEvento(e.Origen, e.Flags, e.DatosEvento, e.Fecha, _ExtensionPadre, bd, true, false, corregirHora) || hayEventos;
                                // solo para las tarjetas hogar. El tipo de respuesta no aporta informacion sobre la tarjeta que se esta controlando
                                if (e.Origen == Origen.Tarjeta && ie == causa.Eventos.Count - 1 && causa.VersionTerminal >= 265 && _ControlLineas.Servicio.MiConfiguracion.SegundosCodificacionTarjeta != 0)
                                {
                                    // The answer defaults to TimeOut until the alarm service
                                    // replies to the query whose GUID is stored in
                                    // _ConsultaEsperada.
                                    _RespuestaCodificacion = global::PAComun.ServicioAlarmas.RespuestaConsultaTarjeta.ResultadoConsulta.TimeOut;
                                    if (_ModoHospital)
                                    {
                                        // In hospital mode, a card event qualifies when bytes 5
                                        // and 6 are both zero or byte 6 has bit 0x01 or 0x08 set.
                                        // In addition, bit 0x80 of byte 7 must be clear. Outside
                                        // hospital mode, the byte 7 test does not apply.
                                        if (((e.DatosEvento[5] == 0 && e.DatosEvento[6] == 0) || (e.DatosEvento[6] & 0x09) != 0) && (e.DatosEvento[7] & 0x80) != 0x80)
                                        {
                                            // respuestaATX is set before the lookup and cleared
                                            // again if no person or room is found. It stays true
                                            // only when a query was actually sent.
                                            respuestaATX = true;
                                            // OrigenTarjeta is built from the raw event bytes, and
                                            // its Codigo is used as the tag to look up the person.
                                            OrigenTarjeta o = new OrigenTarjeta(e.DatosEvento);
                                            // The lookup receives _Motivo by reference, so a
                                            // failed tag lookup can switch the end reason to an
                                            // error. That error then stops the immediate finish
                                            // further below.
                                            PAC_Persona per = LineaFenbenia.DarPersonaPorTag(extension, o.Codigo, bd, false, ref _Motivo);
                                            // A card query is only sent when both the person and
                                            // the room are found.
                                            PLA_Zona zh = LineaFenbenia.DarHabitacion(extension, bd);
                                            // With either the person or the room missing, no event
                                            // is sent, _ConsultaEsperada keeps its previous value,
                                            // and respuestaATX is cleared.
                                            if (per != null && zh != null)
                                            {
                                                // The person ID is kept in a field for the later
                                                // steps that handle the answer to this card query.
                                                _IDPersonaTarjeta = per.ID;
                                                // The query event carries the room, the person and
                                                // the corrected date of the card event.
                                                ServicioAlarmas.ConsultarAccionPendienteTarjeta ev = new global::PAComun.ServicioAlarmas.ConsultarAccionPendienteTarjeta();
                                                ev.IDZona = zh.ID;
                                                ev.Fecha = e.Fecha;
                                                ev.IDPersona = per.ID;
                                                // The GUID of the query is remembered so that only
                                                // the matching answer from the alarm service is
                                                // accepted for this call.
                                                _ConsultaEsperada = ev.GUID;
                                                // The query is only sent here. Its answer arrives
                                                // later and outside this method, and
                                                // _RespuestaCodificacion holds TimeOut until then.
                                                _ControlLineas.Servicio.Servidor.EnviarEvento((PGServicio)_ControlLineas.Servicio, ev);
                                            }
                                            else
                                            {
                                                // Clearing the flag makes this card event count as
                                                // if no query had been made.
                                                respuestaATX = false;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The same card test is used as in hospital mode, but
                                        // without the byte 7 condition.
                                        if ((e.DatosEvento[5] == 0 && e.DatosEvento[6] == 0) || (e.DatosEvento[6] & 0x09) != 0)
                                        {
                                            // In this non-hospital branch, byte 7 is not tested,
                                            // so a card event with bit 0x80 of byte 7 set still
                                            // qualifies.
                                            respuestaATX = true;
                                            // The person and room lookups below match those in the
                                            // hospital branch.
                                            OrigenTarjeta o = new OrigenTarjeta(e.DatosEvento);
                                            // _Motivo is passed by reference here as well, so a
                                            // failed lookup can mark the call as an error.
                                            PAC_Persona per = LineaFenbenia.DarPersonaPorTag(extension, o.Codigo, bd, false, ref _Motivo);
                                            // The room is looked up from the resolved extension,
                                            // not from the calling number.
                                            PLA_Zona zh = LineaFenbenia.DarHabitacion(extension, bd);
                                            // Both lookups must succeed before anything is sent.
                                            if (per != null && zh != null)
                                            {
                                                _IDPersonaTarjeta = per.ID;
                                                ServicioAlarmas.ConsultarAccionPendienteTarjeta ev = new global::PAComun.ServicioAlarmas.ConsultarAccionPendienteTarjeta();
                                                ev.IDZona = zh.ID;
                                                ev.Fecha = e.Fecha;
                                                ev.IDPersona = per.ID;
                                                // As in the hospital branch, the GUID is stored so
                                                // that only the matching answer is accepted.
                                                _ConsultaEsperada = ev.GUID;
                                                // The query is sent to the server with this line's
                                                // service as the sender.
                                                _ControlLineas.Servicio.Servidor.EnviarEvento((PGServicio)_ControlLineas.Servicio, ev);
                                            }
                                            else
                                            {
                                                // The flag is cleared when no query could be sent,
                                                // as in the hospital branch.
                                                respuestaATX = false;
                                            }
                                        }
                                    }


                                }
                                // ie is incremented at the end of every iteration, so inside the
                                // loop it equals the index of the current event.
                                ie++;
                            }
                            // When a card query is pending and no event needed handling, the call
                            // waits 200 ms and then finishes, leaving time for the query answer.
                            if (!hayEventos && respuestaATX)
                            {
                                // This uses a millisecond delay rather than the seconds-based
                                // timeout used everywhere else.
                                CambiarEstadoMs(EstadoDescarga.DELAY, 200, EstadoDescarga.FINALIZAR);
                            }
                            else
                                if (!hayEventos && _Motivo != MotivoFinalizacion.Error)
                                {
                                    // From version 258 on, a call with no events triggers a UCR
                                    // reading, but only when the last download is more than 24
                                    // hours old. For example, if the last download was 30 hours
                                    // ago, the UCRs are read; if it was 5 hours ago, the call
                                    // finishes. Without a stored download record, the call just
                                    // finishes.
                                    if (causa.Eventos.Count == 0 && causa.VersionTerminal >= 258)
                                    {
                                        // The last-download record is read from bd before the
                                        // second try below updates it, so dif2 measures the gap
                                        // since the previous call.
                                        SAT_TerminalUltimaDescarga st = bd.SAT_TerminalUltimaDescargas.FirstOrDefault(x => x.IDRecurso == terminal.ID);
                                        // A terminal without a record has never had a download
                                        // stored, and it goes straight to FINALIZAR.
                                        if (st != null)
                                        {
                                            // The age of the last download is measured against the
                                            // record before it is updated further down this
                                            // method.
                                            TimeSpan dif2 = DateTime.Now - st.FechaUltimaDescarga;
                                            // TotalHours includes fractions, so 24.5 hours counts
                                            // as more than 24, while exactly 24 hours does not.
                                            if (dif2.TotalHours > 24)
                                            {
                                                // The UCR reading goes on to the peripheral versions
                                                // and then to FINALIZAR, through the
                                                // RespuestaEstadoUCRs and RXVERPERIS branches.
                                                CambiarEstado(EstadoDescarga.TXVERUCR, 2, EstadoDescarga.COLGAR);
                                            }
                                            else
                                            {
                                                // A recent download means no UCR reading is needed,
                                                // and the call moves to FINALIZAR with COLGAR as the
                                                // fallback.
                                                CambiarEstado(EstadoDescarga.FINALIZAR, 2, EstadoDescarga.COLGAR);
                                            }
                                        }
                                        else
                                        {
                                            // This is the same ending as the recent-download case.
                                            CambiarEstado(EstadoDescarga.FINALIZAR, 2, EstadoDescarga.COLGAR);
                                        }
                                    }
                                    else
                                        CambiarEstado(EstadoDescarga.FINALIZAR, 2, EstadoDescarga.COLGAR);
                                }
                        }
                        catch (Exception ex)
                        {
                            // The logged exception also covers the deliberate throw for an unknown
                            // terminal, so that case appears in the log as well as in the
                            // incident.
                            PGLog.LogError("Error procesando comando de causa", ex);
                            // This overrides the success reason set up front, so the end reason
                            // sent to the terminal reports an error.
                            _Motivo = MotivoFinalizacion.Error;
                            // The error path asks for the end reason (TXMOTIVOFIN) instead of
                            // going straight to FINALIZAR.
                            CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 2, EstadoDescarga.COLGAR);
                        }
                        // The last download date is updated even when the cause failed above, so
                        // the 24-hour UCR check sees this call. It uses the same context bd.
                        try
                        {
                            {
                                // DarTerminal looks the terminal up again by the calling
                                // extension, not through the search above. If it returns null, the
                                // catch logs the error and the date is not updated.
                                REC_Recurso terminal = LineaFenbenia.DarTerminal(_ExtensionPadre, bd);
                                // When DarTerminal returns null, reading terminal.ID throws, and
                                // the catch below skips both the date update and the configuration
                                // update.
                                SAT_TerminalUltimaDescarga st = bd.SAT_TerminalUltimaDescargas.FirstOrDefault(x => x.IDRecurso == terminal.ID);
                                if (st != null)
                                {
                                    // An existing record only has its date changed, so there is at
                                    // most one record per terminal from this code.
                                    st.FechaUltimaDescarga = DateTime.Now;
                                }
                                else
                                {
                                    // A missing record is created and queued for insertion in bd,
                                    // and the SubmitChanges below commits it.
                                    SAT_TerminalUltimaDescarga st2 = new SAT_TerminalUltimaDescarga();
                                    st2.IDRecurso = terminal.ID;
                                    st2.FechaUltimaDescarga = DateTime.Now;
                                    // InsertOnSubmit only queues the row. Nothing is written until
                                    // SubmitChanges.
                                    bd.SAT_TerminalUltimaDescargas.InsertOnSubmit(st2);
                                }
                            }
                            // The date change is committed before the configuration is checked. An
                            // error in the configuration block below therefore does not lose the
                            // date.
                            bd.SubmitChanges();

                            {
                                // The terminal is looked up again by the calling extension in the
                                // same context, so it is the same tracked entity as above.
                                REC_Recurso terminal = LineaFenbenia.DarTerminal(_ExtensionPadre, bd);
                                // The `as` cast gives null for a configuration that is not a
                                // Terminal, and the conf != null test below then skips the whole
                                // block.
                                ConfiguracionRecursosXML.Terminal conf = PAComun.ExtensionBD.LeerConfiguracion(terminal) as ConfiguracionRecursosXML.Terminal;
                                // cambios marks whether the version, the serial number or the
                                // access tables changed. It alone decides whether the
                                // configuration is written back.
                                bool cambios = false;
                                // cambioConf keeps the CambioConfiguracion value as it was before
                                // the write, so it can be put back afterwards.
                                bool cambioConf = false;
                                // estado stays null unless something changed. A null estado skips
                                // the restore step below.
                                REC_EstadoConfiguracionRecurso estado = null;
                                if (conf != null)
                                {
                                    // Each terminal type is handled in its own branch. Types other
                                    // than the two named here leave cambios false, so nothing is
                                    // written.
                                    if (conf.TipoTerminal == ConfiguracionRecursosXML.Terminal.TipoModeloTerminal.FENBENIA)
                                    {
                                        // Only Fenbenia and NX0340 configurations have their
                                        // version, accesses and serial number updated. Other
                                        // terminal types pass through unchanged.
                                        ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia confEx = conf.ConfiguracionTerminal as ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia;
                                        // The `as` cast gives null when the inner configuration is
                                        // of another class, and that skips every update in this
                                        // branch.
                                        if (confEx != null)
                                        {
                                            // The firmware version reported in the call cause is
                                            // rendered as "high byte.low byte" in decimal. For
                                            // example, 265 (0x0109) becomes "1.9" and 0x020A
                                            // becomes "2.10". The minor part is not zero-padded
                                            // here, unlike the peripheral versions.
                                            string fServer = ((causa.VersionTerminal >> 8) & 0xFF) + "." + (causa.VersionTerminal & 0xFF);
                                            // The version is only written when the text differs. A
                                            // terminal reporting the same firmware on every call
                                            // does not mark the configuration as changed.
                                            if (confEx.VersionFW != fServer)
                                            {
                                                confEx.VersionFW = fServer;
                                                cambios = true;
                                            }
                                            // When the terminal says it will have its
                                            // configuration read, any pending or previous access
                                            // tables are dropped. The pending programming flag is
                                            // cleared as well.
                                            if ((causa.Flags & CausaLlamadaFlags.ConfiguracionTerminalSeraLeida) != 0)
                                            {
                                                // The tables are only cleared when at least one of
                                                // them is set. Tables that are already empty do not
                                                // count as a change.
                                                if (confEx.ConfiguracionAccesos.AccesosAnterior != null || confEx.ConfiguracionAccesos.AccesosAAplicar != null)
                                                {
                                                    confEx.ConfiguracionAccesos.AccesosAAplicar = null;
                                                    confEx.ConfiguracionAccesos.AccesosAnterior = null;
                                                    confEx.ConfiguracionAccesos.ProgAccesosPendiente = false;
                                                    cambios = true;
                                                }
                                            }
                                            // The serial number is stored zero-padded to ten
                                            // digits. For example, 12345 is stored as
                                            // "0000012345". The comparison uses the same format,
                                            // so an unchanged serial does not mark the
                                            // configuration as changed.
                                            if (terminal.NSerie != causa.NumSerie.ToString("D10"))
                                            {
                                                // uint.MaxValue is 4294967295, which has ten digits,
                                                // so the D10 format pads every serial number and
                                                // never cuts one short.
                                                terminal.NSerie = causa.NumSerie.ToString("D10");
                                                cambios = true;
                                            }
                                            // The configuration state is read only when something
                                            // changed. Its CambioConfiguracion value is kept so it
                                            // can be restored after the write.
                                            if (cambios)
                                            {
                                                // The state row is read through bd, the same context
                                                // that later submits the configuration.
                                                estado = bd.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID);
                                                // A terminal with no state row keeps cambioConf
                                                // false, and the restore step below is skipped.
                                                if (estado != null) cambioConf = estado.CambioConfiguracion;
                                            }
                                            // This check runs whether or not anything else changed
                                            // in the configuration.
                                            if ((causa.Flags & CausaLlamadaFlags.HayTerminalHospital) != 0)
                                            {
                                                // A terminal reporting the hospital flag gets remote
                                                // programming of parameter 9006 with an empty value
                                                // queued.
                                                _ControlLineas.Teleprogramar(terminal.ID, 9006, "");
                                            }
                                        }
                                    }
                                    else
                                        if (conf.TipoTerminal == ConfiguracionRecursosXML.Terminal.TipoModeloTerminal.NX0340)
                                        {
                                            // This NX0340 branch repeats the Fenbenia branch above
                                            // against ConfiguracionNX0340. Changes to one should
                                            // be mirrored in the other.
                                            ConfiguracionRecursosXML.ConfiguracionNX0340 confEx = conf.ConfiguracionTerminal as ConfiguracionRecursosXML.ConfiguracionNX0340;
                                            // As in the FENBENIA branch, a failed cast to
                                            // ConfiguracionNX0340 skips every update.
                                            if (confEx != null)
                                            {
                                                // The version is formatted in the same way as in the
                                                // FENBENIA branch, with no zero padding of the minor
                                                // part.
                                                string fServer = ((causa.VersionTerminal >> 8) & 0xFF) + "." + (causa.VersionTerminal & 0xFF);
                                                if (confEx.VersionFW != fServer)
                                                {
                                                    confEx.VersionFW = fServer;
                                                    cambios = true;
                                                }
                                                // The same ConfiguracionTerminalSeraLeida flag drops
                                                // the access tables in this branch too.
                                                if ((causa.Flags & CausaLlamadaFlags.ConfiguracionTerminalSeraLeida) != 0)
                                                {
                                                    if (confEx.ConfiguracionAccesos.AccesosAnterior != null || confEx.ConfiguracionAccesos.AccesosAAplicar != null)
                                                    {
                                                        confEx.ConfiguracionAccesos.AccesosAAplicar = null;
                                                        confEx.ConfiguracionAccesos.AccesosAnterior = null;
                                                        confEx.ConfiguracionAccesos.ProgAccesosPendiente = false;
                                                        cambios = true;
                                                    }
                                                }
                                                // The same ten-digit padding is used, so the
                                                // comparison matches the stored format.
                                                if (terminal.NSerie != causa.NumSerie.ToString("D10"))
                                                {
                                                    terminal.NSerie = causa.NumSerie.ToString("D10");
                                                    cambios = true;
                                                }
                                                // The state row is read only when something changed,
                                                // as in the other branch.
                                                if (cambios)
                                                {
                                                    estado = bd.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID);
                                                    if (estado != null) cambioConf = estado.CambioConfiguracion;
                                                }
                                            }
                                        }
                                    // The configuration is written and committed only when the
                                    // version, the serial number or the access tables actually
                                    // changed.
                                    if (cambios)
                                    {
                                        // EscribirConfiguracion writes conf back into the terminal
                                        // entity, which bd tracks, so the next SubmitChanges
                                        // stores it.
                                        PAComun.ExtensionBD.EscribirConfiguracion(terminal, conf);
                                        // This commit stores the configuration and the serial
                                        // number together, because both were changed on entities
                                        // tracked by bd.
                                        bd.SubmitChanges();
                                        // Without a state row there is nothing to restore, and the
                                        // method moves on.
                                        if (estado != null)
                                        {
                                            // A fresh context re-reads the state row, so it sees
                                            // what the configuration write committed rather than
                                            // the copy cached in bd.
                                            using (BDDataContext bd2 = new BDDataContext())
                                            {
                                                // estado is replaced by the row read through bd2.
                                                // The original entity from bd is no longer used.
                                                estado = bd2.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID);
                                                // The flag is assigned the opposite value and then
                                                // the saved one. The row therefore ends with the
                                                // value read before the configuration was written.
                                                estado.CambioConfiguracion = !cambioConf;
                                                estado.CambioConfiguracion = cambioConf;
                                                // Only bd2 is committed here. bd was already
                                                // committed above.
                                                bd2.SubmitChanges();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Errors in the date or configuration update are only logged. The
                            // state chosen by the cause processing stands.
                            PGLog.LogError("Error actualizando fecha descarga", ex);
                        }
                    }
                }
                else
                    if (respuesta is RespuestaDatosTerminal)
                    {
                        // Terminal data is only used while the dataflash type is being awaited.
                        if (_EstadoDescarga == EstadoDescarga.RXTIPODF)
                        {
                            // The three dataflash geometry values come from the terminal and are
                            // used for the capacity check and for the erase-block grouping in
                            // RespuestaEscribirDataflash.
                            RespuestaDatosTerminal datos = respuesta as RespuestaDatosTerminal;
                            // _DFPages and _DFPageSize are multiplied in the check below to get
                            // the capacity.
                            _DFPages = datos.DFPaginas;
                            _DFPageSize = datos.DFPageSize;
                            // _DFEraseSize is the threshold that _AccumDF is compared with in the
                            // write branch. It also drives the image optimisation.
                            _DFEraseSize = datos.DFEraseSize;
                            // The dataflash counters and retries are reset for every new dataflash
                            // transfer.
                            _AccumDF = 0;
                            _UltimaEscrituraDF = 0;
                            // The retry counter starts from zero for the new transfer.
                            _NReintentos = 0;
                            // When the dataflash capacity (pages × page size) is smaller than the
                            // image, every current remote programming is failed and the line hangs
                            // up. For example, 512 pages of 256 bytes hold 131072 bytes, so a
                            // 140000-byte image is rejected.
                            if (_DFPages * _DFPageSize < _Firmware.Length)
                            {
                                // The lock is held while the job states change, because the same
                                // list is read elsewhere. The incident below uses the error text
                                // of job 0, so the list must not be empty here.
                                lock (_TeleprogsActuales)
                                {
                                    // Every job in the current block is marked as failed, not only
                                    // the first one.
                                    foreach (ATControlLineas.Teleprogramacion t in _TeleprogsActuales)
                                    {
                                        // FinalizadaKO is used here, not FinalizadaError, the
                                        // state used by the firmware validation failures.
                                        t.Estado = global::PAComun.ServicioTelefonia.EstadoTeleprogramacion.FinalizadaKO;
                                        t.TextoError = "Dataflash incompatible con el terminal seleccionado";
                                    }
                                }
                                // The incident is linked to _IDTerminalPadre, the terminal this
                                // line was handling.
                                using (BDDataContext bd = new BDDataContext())
                                {
                                    bd.REC_CrearNuevaIncidencia(DateTime.Now, _IDTerminalPadre,
                                        (int)global::BD.REC_Incidencia.TiposIncidencia.ErrorTeleprogramacionDesdeMaterial, _TeleprogsActuales[0].TextoError);
                                    bd.SubmitChanges();
                                    // Colgar is called after the incident is committed and before
                                    // the using block disposes the context. No CambiarEstado
                                    // follows on this path.
                                    Colgar();
                                }
                            }
                            else
                            {
                                // The image is optimised against the erase size only after the
                                // size check, so the check uses the length before optimisation.
                                _Firmware = LineaFenbenia.OptimizarDataflash(_Firmware, _DFEraseSize);
                                // The first dataflash frame is requested after a 5-second timeout
                                // window, and on timeout TXTRAMADF is entered again, so the frame
                                // is sent again.
                                CambiarEstado(EstadoDescarga.TXTRAMADF, 5, EstadoDescarga.TXTRAMADF);
                            }
                        }
                    }
                    else
                        if (respuesta is RespuestaFinalizarLlamada)
                        {
                            // The end-of-call reply always closes the transmission. The 200 ms
                            // pause before hanging up happens only when the end reason was being
                            // awaited.
                            _CommTerminal.FinalizarTransmision();
                            // In any state other than RXMOTIVOFIN, this reply only closes the
                            // transmission and leaves the state as it is.
                            if (_EstadoDescarga == EstadoDescarga.RXMOTIVOFIN)
                            {
                                // The short delay goes through DELAY, and COLGAR follows when it
                                // runs out.
                                CambiarEstadoMs(EstadoDescarga.DELAY, 200, EstadoDescarga.COLGAR);
                            }
                        }
                        else
                            if (respuesta is RespuestaControlAudio)
                            {
                                // The audio reply finishes the FSK protocol when audio was
                                // requested. In RXACEPTARYCOLGAR it sends the end reason instead.
                                // In any other state it only closes the transmission.
                                if (_EstadoDescarga == EstadoDescarga.TXCONECTARAUDIO || _EstadoDescarga == EstadoDescarga.RXCONECTARAUDIO)
                                {
                                    // The retries are reset because the audio request succeeded.
                                    _NReintentos = 0;
                                    // The transmission is closed before the move to FINPROTOCONV,
                                    // so nothing more is sent over FSK.
                                    _CommTerminal.FinalizarTransmision();
                                    // FINPROTOCONV is both the next state and the timeout state,
                                    // with a 3-second window.
                                    CambiarEstado(EstadoDescarga.FINPROTOCONV, 3, EstadoDescarga.FINPROTOCONV);
                                }
                                else
                                    if (_EstadoDescarga == EstadoDescarga.RXACEPTARYCOLGAR)
                                    {
                                        // Accept-and-hang-up goes on to ask for the end reason.
                                        _NReintentos = 0;
                                        // TXMOTIVOFIN is both the next state and the timeout
                                        // state.
                                        CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                                    }
                                    else
                                        _CommTerminal.FinalizarTransmision();
                            }
                            else
                                if (respuesta is RespuestaNumEventos)
                                {
                                    // In the programming and access states, this reply only
                                    // acknowledges the start of the block, and the frame counter
                                    // starts again at zero.
                                    if (_EstadoDescarga == EstadoDescarga.RXTRAMATP)
                                    {
                                        // CambiarEstado is called before the counter is reset, so
                                        // the counter must not be read by anything that
                                        // CambiarEstado runs straight away.
                                        CambiarEstado(EstadoDescarga.TXTRAMATP, 5, EstadoDescarga.TXTRAMATP);
                                        _NumTramasEnviadas = 0;
                                    }
                                    else
                                        if (_EstadoDescarga == EstadoDescarga.RXTRAMAACCESOS)
                                        {
                                            // The access block restarts the same way, with its own
                                            // TX state.
                                            CambiarEstado(EstadoDescarga.TXTRAMAACCESOS, 5, EstadoDescarga.TXTRAMAACCESOS);
                                            _NumTramasEnviadas = 0;
                                        }
                                        else
                                        if (_EstadoDescarga == EstadoDescarga.RXTRAMAATENCION)
                                        {
                                            // The attention block restarts the same way as the
                                            // access block.
                                            CambiarEstado(EstadoDescarga.TXTRAMAATENCION, 5, EstadoDescarga.TXTRAMAATENCION);
                                            _NumTramasEnviadas = 0;
                                        }
                                        else
                                    {
                                        // In any state not named above, the reply is only used
                                        // when RXNUMEVENTOS is being awaited. Otherwise it is
                                        // dropped.
                                        RespuestaNumEventos resp = respuesta as RespuestaNumEventos;
                                        if (_EstadoDescarga == EstadoDescarga.RXNUMEVENTOS)
                                        {
                                            // The card flag is cleared for every new event
                                            // download, so a card from an earlier download is not
                                            // carried over.
                                            _HayTarjeta = false;
                                            // Zero events skips the date and download steps
                                            // completely.
                                            if (resp.NumEventos == 0)
                                            {
                                                // The retries are reset once the count is known.
                                                _NReintentos = 0;
                                                // The order after a download with no events is:
                                                // pending tests, then alarm actions, then setting
                                                // the clock, then the end reason. The same order is
                                                // used after the events are deleted and after the
                                                // tests are deleted.
                                                if (_PruebasPendientes)
                                                {
                                                    // TXNUMPRUEBAS is taken first, so pending tests are
                                                    // downloaded before the alarm actions.
                                                    CambiarEstado(EstadoDescarga.TXNUMPRUEBAS, 5, EstadoDescarga.TXNUMPRUEBAS);
                                                }
                                                else
                                                    if (_AccionesATX.Count != 0)
                                                    {
                                                        // Alarm actions come next when the queue is not
                                                        // empty.
                                                        CambiarEstado(EstadoDescarga.TXACCION, 5, EstadoDescarga.TXACCION);
                                                    }
                                                    else
                                                        if (_FueraDeHora)
                                                        {
                                                            // Setting the clock comes only after the tests and
                                                            // actions.
                                                            CambiarEstado(EstadoDescarga.TXPONERENHORA, 5, EstadoDescarga.TXPONERENHORA);
                                                        }
                                                        else
                                                        {
                                                            // With nothing left to do, the end reason is
                                                            // requested.
                                                            CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                                                        }
                                            }
                                            else
                                                if (!_CIUMal)
                                                {
                                                    // The download starts at index 0 and counts down the
                                                    // number of pending events.
                                                    _EventoActual = 0;
                                                    // _EventosPendientes is decremented by the size of
                                                    // each RespuestaDescargaEventos until it reaches
                                                    // zero.
                                                    _EventosPendientes = resp.NumEventos;
                                                    _NReintentos = 0;
                                                    // The terminal time is read first, so the events in
                                                    // this download are corrected against it.
                                                    CambiarEstado(EstadoDescarga.TXFECHA, 5, EstadoDescarga.TXFECHA);
                                                }
                                                else
                                                {
                                                    // With a wrong CIU, _EventoActual is set to the full
                                                    // count and nothing is marked pending. The events
                                                    // are then deleted without being downloaded.
                                                    _EventoActual = resp.NumEventos;
                                                    _EventosPendientes = 0;
                                                    _NReintentos = 0;
                                                    // The move goes straight to deleting, and the
                                                    // downloading states are skipped.
                                                    CambiarEstado(EstadoDescarga.TXBORRAREVENTOS, 5, EstadoDescarga.TXBORRAREVENTOS);
                                                }
                                        }
                                    }
                                }
                                else
                                    if (respuesta is RespuestaNumPruebas)
                                    {
                                        // resp is cast before the state check, and it is only used
                                        // inside it.
                                        RespuestaNumPruebas resp = respuesta as RespuestaNumPruebas;
                                        if (_EstadoDescarga == EstadoDescarga.RXNUMPRUEBAS)
                                        {
                                            // Zero tests skips the download and deletion of tests.
                                            if (resp.NumPruebas == 0)
                                            {
                                                // The retries are reset before the next step.
                                                _NReintentos = 0;

                                                // With no tests left, the pending actions are sent
                                                // next, as after events are deleted.
                                                if (_AccionesATX.Count != 0)
                                                {
                                                    // Actions go next when any are queued.
                                                    CambiarEstado(EstadoDescarga.TXACCION, 5, EstadoDescarga.TXACCION);
                                                }
                                                else
                                                if (_FueraDeHora)
                                                {
                                                    // Clock setting follows when the out-of-hours flag
                                                    // is set.
                                                    CambiarEstado(EstadoDescarga.TXPONERENHORA, 5, EstadoDescarga.TXPONERENHORA);
                                                }
                                                else
                                                {
                                                    // Otherwise the end reason is requested.
                                                    CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                                                }
                                            }
                                            else
                                            {
                                                // Tests reuse the event counters _EventoActual and
                                                // _EventosPendientes, because tests and events are
                                                // never downloaded at the same time.
                                                _EventoActual = 0;
                                                _EventosPendientes = resp.NumPruebas;
                                                _NReintentos = 0;
                                                // The first batch of tests is requested.
                                                CambiarEstado(EstadoDescarga.TXPETICIONPRUEBAS, 5, EstadoDescarga.TXPETICIONPRUEBAS);
                                            }
                                        }
                                    }
                                    else
                                        if (respuesta is RespuestaDescargaPruebas)
                                        {
                                            // resp is cast before the state check, and it is only
                                            // used when RXPETICIONPRUEBAS is awaited.
                                            RespuestaDescargaPruebas resp = respuesta as RespuestaDescargaPruebas;
                                            if (_EstadoDescarga == EstadoDescarga.RXPETICIONPRUEBAS)
                                            {
                                                // Each test is registered against the calling
                                                // extension, with _HoraTerminal as the time
                                                // reference.
                                                foreach (Evento e in resp.Pruebas)
                                                {
                                                    // RegistrarPrueba may switch _Motivo to an error
                                                    // through the ref parameter.
                                                    LineaFenbenia.RegistrarPrueba(e, _ExtensionPadre, _HoraTerminal, ref _Motivo);
                                                }
                                                // The counters move by the number of tests in each
                                                // reply. The download continues until the pending
                                                // count reaches exactly zero.
                                                _EventoActual += resp.Pruebas.Count;
                                                // For example, with 10 tests pending and replies of
                                                // 4, 4 and 2, the pending count goes 6, 2, 0, and
                                                // only the third reply moves on to deletion.
                                                _EventosPendientes -= resp.Pruebas.Count;
                                                // Zero pending means every test was received, and
                                                // deletion follows.
                                                if (_EventosPendientes == 0)
                                                {
                                                    _NReintentos = 0;
                                                    // Deletion is requested after all the tests are
                                                    // stored.
                                                    CambiarEstado(EstadoDescarga.TXBORRARPRUEBAS, 5, EstadoDescarga.TXBORRARPRUEBAS);
                                                }
                                                else
                                                {
                                                    _NReintentos = 0;
                                                    // More tests are pending, so the next batch is
                                                    // requested.
                                                    CambiarEstado(EstadoDescarga.TXPETICIONPRUEBAS, 5, EstadoDescarga.TXPETICIONPRUEBAS);
                                                }
                                            }
                                        }
                                        else
                                            if (respuesta is RespuestaBorrarPruebas)
                                            {
                                                // This reply is only used in RXBORRARPRUEBAS.
                                                if (_EstadoDescarga == EstadoDescarga.RXBORRARPRUEBAS)
                                                {
                                                    _NReintentos = 0;
                                                    // Clearing the flag stops the tests from being
                                                    // requested again in this call.
                                                    _PruebasPendientes = false;
                                                    if (_AccionesATX.Count != 0)
                                                    {
                                                        // After the tests, the order is the same as after
                                                        // the events: actions first.
                                                        CambiarEstado(EstadoDescarga.TXACCION, 5, EstadoDescarga.TXACCION);
                                                    }
                                                    else
                                                        if (_FueraDeHora)
                                                        {
                                                            // Then clock setting.
                                                            CambiarEstado(EstadoDescarga.TXPONERENHORA, 5, EstadoDescarga.TXPONERENHORA);
                                                        }
                                                        else
                                                        {
                                                            // Then the end reason.
                                                            CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                                                        }
                                                }
                                            }
                                            else
                                                if (respuesta is RespuestaHora)
                                                {
                                                    // rh is cast before the state check.
                                                    RespuestaHora rh = respuesta as RespuestaHora;
                                                    if (_EstadoDescarga == EstadoDescarga.RXFECHA)
                                                    {
                                                        // The time the terminal reports before the download
                                                        // is the reference for correcting event dates in
                                                        // this download.
                                                        _HoraTerminal = rh.Hora;
                                                        // The retries are reset before the first event batch
                                                        // is requested.
                                                        _NReintentos = 0;
                                                        // The event download starts here.
                                                        CambiarEstado(EstadoDescarga.TXPETICIONEVENTOS, 5, EstadoDescarga.TXPETICIONEVENTOS);
                                                    }
                                                }
                                                else
                                                    if (respuesta is RespuestaDescargaEventos)
                                                    {
                                                        // resp is cast before the state check.
                                                        RespuestaDescargaEventos resp = respuesta as RespuestaDescargaEventos;
                                                        if (_EstadoDescarga == EstadoDescarga.RXPETICIONEVENTOS)
                                                        {
                                                            // The offset is measured against the time from
                                                            // RespuestaHora, not the time from the cause.
                                                            TimeSpan dif = DateTime.Now - _HoraTerminal;
                                                            // The seconds offset works as in the cause, and it
                                                            // can be negative.
                                                            double difSeg = dif.TotalSeconds;
                                                            // ie marks the position within this reply only.
                                                            int ie = 0;
                                                            // The events in this reply are processed in order.
                                                            foreach (Evento e in resp.Eventos)
                                                            {

                                                                // Events with FechaCorrecta keep their date.
                                                                if ((e.Flags & EventoFlags.FechaCorrecta) == 0)
                                                                {
                                                                    // The corrected date is written back to the event
                                                                    // before it is processed.
                                                                    e.Fecha = e.Fecha.AddSeconds(difSeg);
                                                                    // The date is capped at now, as in the cause.
                                                                    if (e.Fecha > DateTime.Now) e.Fecha = DateTime.Now;
                                                                }
                                                                // Only the very last event of the whole download is
                                                                // checked as a card: the last one in the reply, and
                                                                // only when this reply empties the pending count.
                                                                if (e.Origen == Origen.Tarjeta && ie == resp.Eventos.Count - 1 && _EventosPendientes - resp.Eventos.Count == 0 && _VersionTerminal >= 265
                                                                    && _ControlLineas.Servicio.MiConfiguracion.SegundosCodificacionTarjeta > 0)
                                                                {
                                                                    // The answer is set to TimeOut before the query is
                                                                    // sent.
                                                                    _RespuestaCodificacion = PAComun.ServicioAlarmas.RespuestaConsultaTarjeta.ResultadoConsulta.TimeOut;
                                                                    // The hospital-mode card test matches the one in the
                                                                    // cause branch.
                                                                    if (_ModoHospital)
                                                                    {
                                                                        // Bit 0x80 of byte 7 must be clear in hospital mode.
                                                                        if (((e.DatosEvento[5] == 0 && e.DatosEvento[6] == 0) || (e.DatosEvento[6] & 0x09) != 0) && (e.DatosEvento[7] & 0x80) != 0x80)
                                                                        {
                                                                            // A new context is used for the lookups in this
                                                                            // branch.
                                                                            BDDataContext bdContext = new BDDataContext();
                                                                            OrigenTarjeta o = new OrigenTarjeta(e.DatosEvento);
                                                                            // The lookups here use _ExtensionPadre, the calling
                                                                            // number, unlike the cause branch, which uses the
                                                                            // resolved extension.
                                                                            PAC_Persona per = LineaFenbenia.DarPersonaPorTag(_ExtensionPadre, o.Codigo, bdContext, false, ref _Motivo);
                                                                            // The room is found from the calling number.
                                                                            PLA_Zona zh = LineaFenbenia.DarHabitacion(_ExtensionPadre, bdContext);
                                                                            // Both the person and the room are needed before the
                                                                            // query is sent.
                                                                            if (per != null && zh != null)
                                                                            {
                                                                                // The person ID is stored for the answer to this
                                                                                // query.
                                                                                _IDPersonaTarjeta = per.ID;
                                                                                ServicioAlarmas.ConsultarAccionPendienteTarjeta ev = new global::PAComun.ServicioAlarmas.ConsultarAccionPendienteTarjeta();
                                                                                ev.IDZona = zh.ID;
                                                                                ev.Fecha = e.Fecha;
                                                                                ev.IDPersona = per.ID;
                                                                                // The GUID of the query is stored, so only the
                                                                                // matching answer is accepted.
                                                                                _ConsultaEsperada = ev.GUID;
                                                                                // The query is sent to the alarm service through the
                                                                                // server.
                                                                                _ControlLineas.Servicio.Servidor.EnviarEvento((PGServicio)_ControlLineas.Servicio, ev);
                                                                                // _HayTarjeta records that a card query is pending
                                                                                // from this download. The RespuestaNumEventos branch
                                                                                // clears it at the start of the next download.
                                                                                _HayTarjeta = true;
                                                                            }
                                                                            else
                                                                            {
                                                                                // No person or room means no pending card.
                                                                                _HayTarjeta = false;
                                                                            }
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        // Outside hospital mode, byte 7 is not tested.
                                                                        if ((e.DatosEvento[5] == 0 && e.DatosEvento[6] == 0) || (e.DatosEvento[6] & 0x09) != 0)
                                                                        {
                                                                            // A separate context is used again.
                                                                            BDDataContext bdContext = new BDDataContext();
                                                                            OrigenTarjeta o = new OrigenTarjeta(e.DatosEvento);
                                                                            // The tag lookup can change _Motivo.
                                                                            PAC_Persona per = LineaFenbenia.DarPersonaPorTag(_ExtensionPadre, o.Codigo, bdContext, false, ref _Motivo);
                                                                            // The room comes from the calling number.
                                                                            PLA_Zona zh = LineaFenbenia.DarHabitacion(_ExtensionPadre, bdContext);
                                                                            if (per != null && zh != null)
                                                                            {
                                                                                // The person ID is stored for the answer.
                                                                                _IDPersonaTarjeta = per.ID;
                                                                                ServicioAlarmas.ConsultarAccionPendienteTarjeta ev = new global::PAComun.ServicioAlarmas.ConsultarAccionPendienteTarjeta();
                                                                                ev.IDZona = zh.ID;
                                                                                ev.Fecha = e.Fecha;
                                                                                ev.IDPersona = per.ID;
                                                                                // The GUID is stored for matching the answer.
                                                                                _ConsultaEsperada = ev.GUID;
                                                                                // The query goes out to the server.
                                                                                _ControlLineas.Servicio.Servidor.EnviarEvento((PGServicio)_ControlLineas.Servicio, ev);
                                                                                // The pending card is recorded.
                                                                                _HayTarjeta = true;
                                                                            }
                                                                            else
                                                                            {
                                                                                // The flag is cleared when the query cannot be sent.
                                                                                _HayTarjeta = false;
                                                                            }
                                                                        }
                                                                    }
                                                                }

                                                                // Each event is processed in its own context, so an
                                                                // error while saving one event does not discard the
                                                                // others.
                                                                using (BDDataContext bd3 = new BDDataContext())
                                                                {
                                                                    // In this download, the time is never corrected
                                                                    // through ProcesarEvento, unlike in the cause.
                                                                    ProcesarEvento(e.Origen, e.Flags, e.DatosEvento, e.Fecha, _ExtensionPadre, bd3, false, false, false);
                                                                }
                                                                // ie follows the index within the reply.
                                                                ie++;
                                                            }
                                                            // _EventoActual counts the events received so far.
                                                            _EventoActual += resp.Eventos.Count;
                                                            // For example, with 25 pending and replies of 10, 10
                                                            // and 5, the count goes 15, 5, 0, and deletion
                                                            // follows the third reply.
                                                            _EventosPendientes -= resp.Eventos.Count;
                                                            // Zero pending means the download is complete.
                                                            if (_EventosPendientes == 0)
                                                            {
                                                                // The retries are reset before deletion.
                                                                _NReintentos = 0;
                                                                // The received events are deleted next.
                                                                CambiarEstado(EstadoDescarga.TXBORRAREVENTOS, 5, EstadoDescarga.TXBORRAREVENTOS);
                                                            }
                                                            else
                                                            {
                                                                // The retries are reset before the next batch.
                                                                _NReintentos = 0;
                                                                // Another batch of events is requested.
                                                                CambiarEstado(EstadoDescarga.TXPETICIONEVENTOS, 5, EstadoDescarga.TXPETICIONEVENTOS);
                                                            }
                                                        }
                                                    }
                                                    else
                                                        if (respuesta is RespuestaBorrarEventos)
                                                        {
                                                            // This reply is only used in RXBORRAREVENTOS.
                                                            if (_EstadoDescarga == EstadoDescarga.RXBORRAREVENTOS)
                                                            {
                                                                // The retries are reset when the deletion is
                                                                // acknowledged.
                                                                _NReintentos = 0;
                                                                // This flag is always true, so the branch below
                                                                // always runs after the events are deleted.
                                                                bool noHayTarjetasPendientes = true;
                                                                if (noHayTarjetasPendientes)
                                                                {
                                                                    // After the events, pending tests come first.
                                                                    if (_PruebasPendientes)
                                                                    {
                                                                        // The test count is requested.
                                                                        CambiarEstado(EstadoDescarga.TXNUMPRUEBAS, 5, EstadoDescarga.TXNUMPRUEBAS);
                                                                    }
                                                                    else
                                                                        if (_AccionesATX.Count != 0)
                                                                        {
                                                                            // Alarm actions follow.
                                                                            CambiarEstado(EstadoDescarga.TXACCION, 5, EstadoDescarga.TXACCION);
                                                                        }
                                                                        else
                                                                            if (_FueraDeHora)
                                                                            {
                                                                                // Clock setting follows.
                                                                                CambiarEstado(EstadoDescarga.TXPONERENHORA, 5, EstadoDescarga.TXPONERENHORA);
                                                                            }
                                                                            else
                                                                            {
                                                                                // The end reason follows.
                                                                                CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                                                                            }

                                                                }
                                                            }
                                                        }
                                                        else
                                                            if (respuesta is RespuestaPonerEnHora)
                                                            {
                                                                // Only used while the clock-setting reply is
                                                                // awaited.
                                                                if (_EstadoDescarga == EstadoDescarga.RXPONERENHORA)
                                                                {
                                                                    // The retries are reset.
                                                                    _NReintentos = 0;
                                                                    // Clock setting is the last step before the end
                                                                    // reason.
                                                                    CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                                                                }
                                                            }
                                                            else
                                                                if (respuesta is RespuestaTeleprogramar ||
                                                                    respuesta is RespuestaTeleprogramarTexto ||
                                                                    respuesta is RespuestaTeleprogramarAndOr)
                                                                {
                                                                    // All three programming reply types are only used in
                                                                    // RXTRAMATP.
                                                                    if (_EstadoDescarga == EstadoDescarga.RXTRAMATP)
                                                                    {
                                                                        // The reply type is tested again, so only its own
                                                                        // result list is read.
                                                                        if (respuesta is RespuestaTeleprogramar)
                                                                        {
                                                                            // Each item of the result list belongs to the job at
                                                                            // the same position.
                                                                            RespuestaTeleprogramar rp = (RespuestaTeleprogramar)respuesta;
                                                                            // Results are matched to _TeleprogsActuales by
                                                                            // position. The terminal must answer in the order
                                                                            // the block was sent, and with no more items than
                                                                            // the block holds.
                                                                            for (int i = 0; i < rp.Resultado.Count; i++)
                                                                            {
                                                                                // Ok marks the job FinalizadaOK. Any other result
                                                                                // marks it FinalizadaKO with the same error text.
                                                                                if (rp.Resultado[i].Resultado == ResultadoTeleprogramacionVal.Ok)
                                                                                    _TeleprogsActuales[i].Estado = global::PAComun.ServicioTelefonia.EstadoTeleprogramacion.FinalizadaOK;
                                                                                else
                                                                                {
                                                                                    // Any result other than Ok fails the job.
                                                                                    _TeleprogsActuales[i].Estado = global::PAComun.ServicioTelefonia.EstadoTeleprogramacion.FinalizadaKO;
                                                                                    // Every failure uses the same resource text,
                                                                                    // whatever the actual result.
                                                                                    _TeleprogsActuales[i].TextoError = Properties.Resources.LineaFenbenia_ElParametroNoExisteEnEsteFirmware;
                                                                                }
                                                                            }
                                                                        }
                                                                        // The AND/OR variant maps its results to jobs by
                                                                        // position in the same way.
                                                                        if (respuesta is RespuestaTeleprogramarAndOr)
                                                                        {
                                                                            // The cast is safe because of the is test.
                                                                            RespuestaTeleprogramarAndOr rp = (RespuestaTeleprogramarAndOr)respuesta;
                                                                            for (int i = 0; i < rp.Resultado.Count; i++)
                                                                            {
                                                                                // Ok means the job succeeded.
                                                                                if (rp.Resultado[i].Resultado == ResultadoTeleprogramacionVal.Ok)
                                                                                    _TeleprogsActuales[i].Estado = global::PAComun.ServicioTelefonia.EstadoTeleprogramacion.FinalizadaOK;
                                                                                else
                                                                                {
                                                                                    // Any other result fails the job.
                                                                                    _TeleprogsActuales[i].Estado = global::PAComun.ServicioTelefonia.EstadoTeleprogramacion.FinalizadaKO;
                                                                                    // The same error text is used.
                                                                                    _TeleprogsActuales[i].TextoError = Properties.Resources.LineaFenbenia_ElParametroNoExisteEnEsteFirmware;
                                                                                }
                                                                            }
                                                                        }
                                                                        // The text variant maps its results in the same way.
                                                                        if (respuesta is RespuestaTeleprogramarTexto)
                                                                        {
                                                                            // The cast follows the is test.
                                                                            RespuestaTeleprogramarTexto rp = (RespuestaTeleprogramarTexto)respuesta;
                                                                            for (int i = 0; i < rp.Resultado.Count; i++)
                                                                            {
                                                                                // Ok means success.
                                                                                if (rp.Resultado[i].Resultado == ResultadoTeleprogramacionVal.Ok)
                                                                                    _TeleprogsActuales[i].Estado = global::PAComun.ServicioTelefonia.EstadoTeleprogramacion.FinalizadaOK;
                                                                                else
                                                                                {
                                                                                    // Anything else is a failure.
                                                                                    _TeleprogsActuales[i].Estado = global::PAComun.ServicioTelefonia.EstadoTeleprogramacion.FinalizadaKO;
                                                                                    // The same error text.
                                                                                    _TeleprogsActuales[i].TextoError = Properties.Resources.LineaFenbenia_ElParametroNoExisteEnEsteFirmware;
                                                                                }
                                                                            }
                                                                        }
                                                                        // The retries are reset before the next block is
                                                                        // sent, so each block gets its own full set of
                                                                        // retries.
                                                                        _NReintentos = 0;
                                                                        // DarBloqueTeleprogs(null) loads the next block. An
                                                                        // empty list afterwards means every job is finished
                                                                        // and the call can end.
                                                                        DarBloqueTeleprogs(null);
                                                                        // Zero jobs left ends the programming session.
                                                                        if (_TeleprogsActuales.Count == 0)
                                                                        {
                                                                            // The end reason is requested once every job is
                                                                            // done.
                                                                            CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                                                                        }
                                                                        else
                                                                        {
                                                                            // Otherwise the next block is sent.
                                                                            CambiarEstado(EstadoDescarga.TXTRAMATP, 5, EstadoDescarga.TXTRAMATP);
                                                                        }
                                                                    }
                                                                }
                                                                else
                                                                    if (respuesta is RespuestaTeleprogramarExtra ||
                                                                        respuesta is RespuestaTeleprogramarTextoExtra)
                                                                    {
                                                                        // The extra reply types are used in the same state
                                                                        // as the plain ones.
                                                                        if (_EstadoDescarga == EstadoDescarga.RXTRAMATP)
                                                                        {
                                                                            // The plain extra variant.
                                                                            if (respuesta is RespuestaTeleprogramarExtra)
                                                                            {
                                                                                // The cast follows the is test.
                                                                                RespuestaTeleprogramarExtra rp = (RespuestaTeleprogramarExtra)respuesta;
                                                                                // Results are mapped by position, as above.
                                                                                for (int i = 0; i < rp.Resultado.Count; i++)
                                                                                {
                                                                                    // Ok marks success.
                                                                                    if (rp.Resultado[i].Resultado == ResultadoTeleprogramacionVal.Ok)
                                                                                        _TeleprogsActuales[i].Estado = global::PAComun.ServicioTelefonia.EstadoTeleprogramacion.FinalizadaOK;
                                                                                    else
                                                                                    {
                                                                                        // Anything else marks failure.
                                                                                        _TeleprogsActuales[i].Estado = global::PAComun.ServicioTelefonia.EstadoTeleprogramacion.FinalizadaKO;
                                                                                        // The error text is shared with the other variants.
                                                                                        _TeleprogsActuales[i].TextoError = Properties.Resources.LineaFenbenia_ElParametroNoExisteEnEsteFirmware;
                                                                                    }
                                                                                }
                                                                            }
                                                                            // The extra text variant.
                                                                            if (respuesta is RespuestaTeleprogramarTextoExtra)
                                                                            {
                                                                                // The cast follows the is test.
                                                                                RespuestaTeleprogramarTextoExtra rp = (RespuestaTeleprogramarTextoExtra)respuesta;
                                                                                // Results are mapped by position.
                                                                                for (int i = 0; i < rp.Resultado.Count; i++)
                                                                                {
                                                                                    // Ok marks success.
                                                                                    if (rp.Resultado[i].Resultado == ResultadoTeleprogramacionVal.Ok)
                                                                                        _TeleprogsActuales[i].Estado = global::PAComun.ServicioTelefonia.EstadoTeleprogramacion.FinalizadaOK;
                                                                                    else
                                                                                    {
                                                                                        // Anything else is a failure.
                                                                                        _TeleprogsActuales[i].Estado = global::PAComun.ServicioTelefonia.EstadoTeleprogramacion.FinalizadaKO;
                                                                                        // The same text.
                                                                                        _TeleprogsActuales[i].TextoError = Properties.Resources.LineaFenbenia_ElParametroNoExisteEnEsteFirmware;
                                                                                    }
                                                                                }
                                                                            }
                                                                            // The retries are reset before the next block.
                                                                            _NReintentos = 0;
                                                                            // The next block is loaded.
                                                                            DarBloqueTeleprogs(null);
                                                                            // An empty block means everything is done.
                                                                            if (_TeleprogsActuales.Count == 0)
                                                                            {
                                                                                // The session ends with the end reason.
                                                                                CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                                                                            }
                                                                            else
                                                                            {
                                                                                // Otherwise the next block is sent.
                                                                                CambiarEstado(EstadoDescarga.TXTRAMATP, 5, EstadoDescarga.TXTRAMATP);
                                                                            }
                                                                        }
                                                                    }
                                                                    else
                                                                        if (respuesta is RespuestaLeerTeleprog ||
                                                                            respuesta is RespuestaLeerTeleprogTexto)
                                                                        {
                                                                            // Read replies are used in RXTRAMATP too.
                                                                            if (_EstadoDescarga == EstadoDescarga.RXTRAMATP)
                                                                            {
                                                                                // The numeric read variant.
                                                                                if (respuesta is RespuestaLeerTeleprog)
                                                                                {
                                                                                    // Parameters are matched to jobs by position.
                                                                                    RespuestaLeerTeleprog rp = (RespuestaLeerTeleprog)respuesta;
                                                                                    // Each parameter is handled on its own, so the loop
                                                                                    // runs once per item in the reply.
                                                                                    for (int i = 0; i < rp.Parametros.Count; i++)
                                                                                    {
                                                                                        // Ok means the value was read.
                                                                                        if (rp.Parametros[i].Resultado == ResultadoTeleprogramacionVal.Ok)
                                                                                        {
                                                                                            // The job is marked OK before the value is stored.
                                                                                            _TeleprogsActuales[i].Estado = global::PAComun.ServicioTelefonia.EstadoTeleprogramacion.FinalizadaOK;
                                                                                            // actualizar tabla SAT_ProgramacionActual
                                                                                            using (BDDataContext bdContext = new BDDataContext())
                                                                                            {
                                                                                                // The value read is recorded per terminal and
                                                                                                // parameter. An existing row is updated and a
                                                                                                // missing one is inserted, so there is at most one
                                                                                                // row per pair from this code.
                                                                                                SAT_ProgramacionActual programacion = bdContext.SAT_ProgramacionActuals.FirstOrDefault(x => x.IDRecurso == _TeleprogsActuales[i].IDTerminal && x.IDParametro == (int)rp.Parametros[i].Parametro);
                                                                                                // Null means no row yet exists for this terminal and
                                                                                                // parameter.
                                                                                                if (programacion == null)
                                                                                                {
                                                                                                    // A new row is created for this pair.
                                                                                                    programacion = new SAT_ProgramacionActual();
                                                                                                    programacion.IDRecurso = _TeleprogsActuales[i].IDTerminal;
                                                                                                    programacion.IDParametro = (int)rp.Parametros[i].Parametro;
                                                                                                    // The numeric value is stored as its decimal text.
                                                                                                    programacion.Valor = rp.Parametros[i].Valor.ToString();
                                                                                                    // The read time is stamped.
                                                                                                    programacion.UltimaActualizacion = DateTime.Now;
                                                                                                    // The row is queued for insertion.
                                                                                                    bdContext.SAT_ProgramacionActuals.InsertOnSubmit(programacion);
                                                                                                }
                                                                                                else
                                                                                                {
                                                                                                    // An existing row gets the new value.
                                                                                                    programacion.Valor = rp.Parametros[i].Valor.ToString();
                                                                                                    // The time stamp is refreshed.
                                                                                                    programacion.UltimaActualizacion = DateTime.Now;
                                                                                                }
                                                                                                // Each parameter is committed in its own context.
                                                                                                bdContext.SubmitChanges();
                                                                                            }
                                                                                            // Parameters 1101 to 1116 hold RF codes of wireless
                                                                                            // pull cords. A non-zero value read back is copied
                                                                                            // into the pull-cord configuration. A value of zero
                                                                                            // leaves the stored code unchanged.
                                                                                            if (_TeleprogsActuales[i].Parametro > 1100 && _TeleprogsActuales[i].Parametro <= 1116)
                                                                                            {
                                                                                                // The pull cord resource is looked up by the job's
                                                                                                // IDRecurso, not by the terminal ID.
                                                                                                using (BDDataContext bd = new BDDataContext())
                                                                                                {
                                                                                                    // The lookup is by primary ID.
                                                                                                    REC_Recurso tirador = bd.REC_Recursos.FirstOrDefault(x => x.ID == _TeleprogsActuales[i].IDRecurso);
                                                                                                    // No resource means nothing to update.
                                                                                                    if (tirador != null)
                                                                                                    {
                                                                                                        // The direct cast throws for another configuration
                                                                                                        // type. The outer catch then drops the rest of this
                                                                                                        // reply.
                                                                                                        ConfiguracionRecursosXML.Tirador_Inalambrico conf = (ConfiguracionRecursosXML.Tirador_Inalambrico)PAComun.ExtensionBD.LeerConfiguracion(tirador);
                                                                                                        // A null configuration is skipped.
                                                                                                        if (conf != null)
                                                                                                        {
                                                                                                            // Zero is treated as no code, and the stored code is
                                                                                                            // kept.
                                                                                                            if (rp.Parametros[i].Valor != 0)
                                                                                                            {
                                                                                                                // The state row is read before the configuration is
                                                                                                                // written.
                                                                                                                REC_EstadoConfiguracionRecurso estado = bd.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == tirador.ID);
                                                                                                                // The configuration change flag is read before
                                                                                                                // writing and then written back, so storing the RF
                                                                                                                // code does not leave the change flag different from
                                                                                                                // before.
                                                                                                                bool actualizado = false;
                                                                                                                // No state row means nothing to restore.
                                                                                                                if (estado != null)
                                                                                                                {
                                                                                                                    // The flag is saved before the write.
                                                                                                                    actualizado = estado.CambioConfiguracion;
                                                                                                                }
                                                                                                                // The code is stored as decimal text.
                                                                                                                conf.CodigoRF = rp.Parametros[i].Valor.ToString();
                                                                                                                // The configuration is written into the resource
                                                                                                                // entity.
                                                                                                                PAComun.ExtensionBD.EscribirConfiguracion(tirador, conf);
                                                                                                                // The first commit stores the configuration.
                                                                                                                bd.SubmitChanges();
                                                                                                                // The flag is restored only when a row exists.
                                                                                                                if (estado != null)
                                                                                                                {
                                                                                                                    // The flag is put back to the saved value.
                                                                                                                    estado.CambioConfiguracion = actualizado;
                                                                                                                    // A second commit stores the restored flag.
                                                                                                                    bd.SubmitChanges();
                                                                                                                }
                                                                                                            }
                                                                                                        }
                                                                                                    }
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                        else
                                                                                            if (_TeleprogsActuales[i].IDRecurso == 0)
                                                                                            {
                                                                                                // A failed read for a job with no resource counts as
                                                                                                // OK.
                                                                                                _TeleprogsActuales[i].Estado = global::PAComun.ServicioTelefonia.EstadoTeleprogramacion.FinalizadaOK;
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                // Otherwise the job fails.
                                                                                                _TeleprogsActuales[i].Estado = global::PAComun.ServicioTelefonia.EstadoTeleprogramacion.FinalizadaKO;
                                                                                                // The same error text as above.
                                                                                                _TeleprogsActuales[i].TextoError = Properties.Resources.LineaFenbenia_ElParametroNoExisteEnEsteFirmware;
                                                                                            }
                                                                                    }
                                                                                }
                                                                                // The text read variant.
                                                                                if (respuesta is RespuestaLeerTeleprogTexto)
                                                                                {
                                                                                    // The cast follows the is test.
                                                                                    RespuestaLeerTeleprogTexto rp = (RespuestaLeerTeleprogTexto)respuesta;
                                                                                    // Each parameter is handled in order.
                                                                                    for (int i = 0; i < rp.Parametros.Count; i++)
                                                                                    {
                                                                                        // Ok means the value was read.
                                                                                        if (rp.Parametros[i].Resultado == ResultadoTeleprogramacionVal.Ok)
                                                                                        {
                                                                                            // The job is marked OK.
                                                                                            _TeleprogsActuales[i].Estado = global::PAComun.ServicioTelefonia.EstadoTeleprogramacion.FinalizadaOK;
                                                                                            // actualizar tabla SAT_ProgramacionActual
                                                                                            using (BDDataContext bdContext = new BDDataContext())
                                                                                            {
                                                                                                // The row is looked up per terminal and parameter.
                                                                                                SAT_ProgramacionActual programacion = bdContext.SAT_ProgramacionActuals.FirstOrDefault(x => x.IDRecurso == _TeleprogsActuales[i].IDTerminal && x.IDParametro == (int)rp.Parametros[i].Parametro);
                                                                                                // No row means a new one is created.
                                                                                                if (programacion == null)
                                                                                                {
                                                                                                    // New row.
                                                                                                    programacion = new SAT_ProgramacionActual();
                                                                                                    // The terminal ID is set.
                                                                                                    programacion.IDRecurso = _TeleprogsActuales[i].IDTerminal;
                                                                                                    // The parameter ID is set.
                                                                                                    programacion.IDParametro = (int)rp.Parametros[i].Parametro;
                                                                                                    // Text parameters are decoded as Windows-1252 and
                                                                                                    // cut at the first NUL, because the terminal pads
                                                                                                    // them with zeros.
                                                                                                    programacion.Valor = Encoding.GetEncoding(1252).GetString(rp.Parametros[i].Valor);
                                                                                                    // Without this cut, the padding zeros would be
                                                                                                    // stored as part of the value.
                                                                                                    if (programacion.Valor.IndexOf('\0') != -1)
                                                                                                        programacion.Valor = programacion.Valor.Substring(0, programacion.Valor.IndexOf('\0'));
                                                                                                    // The read time is stamped.
                                                                                                    programacion.UltimaActualizacion = DateTime.Now;
                                                                                                    // The row is queued for insertion.
                                                                                                    bdContext.SAT_ProgramacionActuals.InsertOnSubmit(programacion);
                                                                                                }
                                                                                                else
                                                                                                {
                                                                                                    // An existing row is decoded in the same way.
                                                                                                    programacion.Valor = Encoding.GetEncoding(1252).GetString(rp.Parametros[i].Valor);
                                                                                                    // The cut at the first NUL applies here too.
                                                                                                    if (programacion.Valor.IndexOf('\0') != -1)
                                                                                                        programacion.Valor = programacion.Valor.Substring(0, programacion.Valor.IndexOf('\0'));
                                                                                                    // The time stamp is refreshed.
                                                                                                    programacion.UltimaActualizacion = DateTime.Now;
                                                                                                }
                                                                                                // The row is committed.
                                                                                                bdContext.SubmitChanges();
                                                                                            }
                                                                                        }
                                                                                        else
                                                                                            if (_TeleprogsActuales[i].IDRecurso == 0)
                                                                                            {
                                                                                                // A failed read with no resource counts as OK.
                                                                                                _TeleprogsActuales[i].Estado = global::PAComun.ServicioTelefonia.EstadoTeleprogramacion.FinalizadaOK;
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                // Otherwise the job fails.
                                                                                                _TeleprogsActuales[i].Estado = global::PAComun.ServicioTelefonia.EstadoTeleprogramacion.FinalizadaKO;
                                                                                                // The same error text.
                                                                                                _TeleprogsActuales[i].TextoError = Properties.Resources.LineaFenbenia_ElParametroNoExisteEnEsteFirmware;
                                                                                            }
                                                                                    }
                                                                                }
                                                                                // The retries are reset.
                                                                                _NReintentos = 0;
                                                                                // The next block is loaded.
                                                                                DarBloqueTeleprogs(null);
                                                                                // An empty block ends the session.
                                                                                if (_TeleprogsActuales.Count == 0)
                                                                                {
                                                                                    // The end reason is requested.
                                                                                    CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                                                                                }
                                                                                else
                                                                                {
                                                                                    // The next block is sent.
                                                                                    CambiarEstado(EstadoDescarga.TXTRAMATP, 5, EstadoDescarga.TXTRAMATP);
                                                                                }
                                                                            }
                                                                        }
                                                                        else
                                                                            if (respuesta is RespuestaLeerTeleprogExtra ||
                                                                                respuesta is RespuestaLeerTeleprogTextoExtra)
                                                                            {
                                                                                // Extra read replies are also used only in
                                                                                // RXTRAMATP.
                                                                                if (_EstadoDescarga == EstadoDescarga.RXTRAMATP)
                                                                                {
                                                                                    // The numeric extra read variant.
                                                                                    if (respuesta is RespuestaLeerTeleprogExtra)
                                                                                    {
                                                                                        // The cast follows the is test.
                                                                                        RespuestaLeerTeleprogExtra rp = (RespuestaLeerTeleprogExtra)respuesta;
                                                                                        // Parameters are mapped by position.
                                                                                        for (int i = 0; i < rp.Parametros.Count; i++)
                                                                                        {
                                                                                            // Ok means the value was read.
                                                                                            if (rp.Parametros[i].Resultado == ResultadoTeleprogramacionVal.Ok)
                                                                                            {
                                                                                                // The job is marked OK.
                                                                                                _TeleprogsActuales[i].Estado = global::PAComun.ServicioTelefonia.EstadoTeleprogramacion.FinalizadaOK;
                                                                                                // actualizar tabla SAT_ProgramacionActual
                                                                                                using (BDDataContext bdContext = new BDDataContext())
                                                                                                {
                                                                                                    // The row is matched per terminal and parameter.
                                                                                                    SAT_ProgramacionActual programacion = bdContext.SAT_ProgramacionActuals.FirstOrDefault(x => x.IDRecurso == _TeleprogsActuales[i].IDTerminal && x.IDParametro == rp.Parametros[i].Parametro);
                                                                                                    // A missing row is created.
                                                                                                    if (programacion == null)
                                                                                                    {
                                                                                                        // New row.
                                                                                                        programacion = new SAT_ProgramacionActual();
                                                                                                        // The terminal ID is set.
                                                                                                        programacion.IDRecurso = _TeleprogsActuales[i].IDTerminal;
                                                                                                        // The parameter ID is set.
                                                                                                        programacion.IDParametro = (int)rp.Parametros[i].Parametro;
                                                                                                        // The value is stored as decimal text.
                                                                                                        programacion.Valor = rp.Parametros[i].Valor.ToString();
                                                                                                        // The time stamp is set.
                                                                                                        programacion.UltimaActualizacion = DateTime.Now;
                                                                                                        // The row is queued.
                                                                                                        bdContext.SAT_ProgramacionActuals.InsertOnSubmit(programacion);
                                                                                                    }
                                                                                                    else
                                                                                                    {
                                                                                                        // The value is updated.
                                                                                                        programacion.Valor = rp.Parametros[i].Valor.ToString();
                                                                                                        // The time stamp is updated.
                                                                                                        programacion.UltimaActualizacion = DateTime.Now;
                                                                                                    }
                                                                                                    // The row is committed.
                                                                                                    bdContext.SubmitChanges();
                                                                                                }
                                                                                            }
                                                                                            else
                                                                                                if (_TeleprogsActuales[i].IDRecurso == 0)
                                                                                                {
                                                                                                    // A failed read with no resource counts as OK.
                                                                                                    _TeleprogsActuales[i].Estado = global::PAComun.ServicioTelefonia.EstadoTeleprogramacion.FinalizadaOK;
                                                                                                }
                                                                                                else
                                                                                                {
                                                                                                    // Otherwise the job fails.
                                                                                                    _TeleprogsActuales[i].Estado = global::PAComun.ServicioTelefonia.EstadoTeleprogramacion.FinalizadaKO;
                                                                                                    // The same error text.
                                                                                                    _TeleprogsActuales[i].TextoError = Properties.Resources.LineaFenbenia_ElParametroNoExisteEnEsteFirmware;
                                                                                                }
                                                                                        }
                                                                                    }
                                                                                    // The extra text variant.
                                                                                    if (respuesta is RespuestaLeerTeleprogTextoExtra)
                                                                                    {
                                                                                        // The cast follows the is test.
                                                                                        RespuestaLeerTeleprogTextoExtra rp = (RespuestaLeerTeleprogTextoExtra)respuesta;
                                                                                        // Each parameter is handled in order.
                                                                                        for (int i = 0; i < rp.Parametros.Count; i++)
                                                                                        {
                                                                                            // Ok means the value was read.
                                                                                            if (rp.Parametros[i].Resultado == ResultadoTeleprogramacionVal.Ok)
                                                                                            {
                                                                                                // The job is marked OK.
                                                                                                _TeleprogsActuales[i].Estado = global::PAComun.ServicioTelefonia.EstadoTeleprogramacion.FinalizadaOK;
                                                                                                // actualizar tabla SAT_ProgramacionActual
                                                                                                using (BDDataContext bdContext = new BDDataContext())
                                                                                                {
                                                                                                    // The row is looked up per terminal and parameter.
                                                                                                    SAT_ProgramacionActual programacion = bdContext.SAT_ProgramacionActuals.FirstOrDefault(x => x.IDRecurso == _TeleprogsActuales[i].IDTerminal && x.IDParametro == rp.Parametros[i].Parametro);
                                                                                                    // A missing row is created.
                                                                                                    if (programacion == null)
                                                                                                    {
                                                                                                        // New row.
                                                                                                        programacion = new SAT_ProgramacionActual();
                                                                                                        // The terminal ID is set.
                                                                                                        programacion.IDRecurso = _TeleprogsActuales[i].IDTerminal;
                                                                                                        // The parameter ID is set.
                                                                                                        programacion.IDParametro = (int)rp.Parametros[i].Parametro;
                                                                                                        // The extra text variant decodes as ASCII, so bytes
                                                                                                        // above 0x7F become '?', unlike the Windows-1252
                                                                                                        // decoding above.
                                                                                                        programacion.Valor = Encoding.ASCII.GetString(rp.Parametros[i].Valor);
                                                                                                        // The text is cut at the first NUL.
                                                                                                        if (programacion.Valor.IndexOf('\0') != -1)
                                                                                                            programacion.Valor = programacion.Valor.Substring(0, programacion.Valor.IndexOf('\0'));
                                                                                                        // Unlike the other read branches, this variant does
                                                                                                        // not set UltimaActualizacion.
                                                                                                        bdContext.SAT_ProgramacionActuals.InsertOnSubmit(programacion);
                                                                                                    }
                                                                                                    else
                                                                                                    {
                                                                                                        // An existing row is decoded as ASCII too.
                                                                                                        programacion.Valor = Encoding.ASCII.GetString(rp.Parametros[i].Valor);
                                                                                                        // The text is cut at the NUL.
                                                                                                        if (programacion.Valor.IndexOf('\0') != -1)
                                                                                                            programacion.Valor = programacion.Valor.Substring(0, programacion.Valor.IndexOf('\0'));
                                                                                                    }
                                                                                                    // The row is committed.
                                                                                                    bdContext.SubmitChanges();
                                                                                                }
                                                                                            }
                                                                                            else
                                                                                                if (_TeleprogsActuales[i].IDRecurso == 0)
                                                                                                {
                                                                                                    // A failed read with no resource counts as OK.
                                                                                                    _TeleprogsActuales[i].Estado = global::PAComun.ServicioTelefonia.EstadoTeleprogramacion.FinalizadaOK;
                                                                                                }
                                                                                                else
                                                                                                {
                                                                                                    // Otherwise the job fails.
                                                                                                    _TeleprogsActuales[i].Estado = global::PAComun.ServicioTelefonia.EstadoTeleprogramacion.FinalizadaKO;
                                                                                                    // The same error text.
                                                                                                    _TeleprogsActuales[i].TextoError = Properties.Resources.LineaFenbenia_ElParametroNoExisteEnEsteFirmware;
                                                                                                }
                                                                                        }
                                                                                    }
                                                                                    // The retries are reset.
                                                                                    _NReintentos = 0;
                                                                                    // The next block is loaded.
                                                                                    DarBloqueTeleprogs(null);
                                                                                    // An empty block ends the session.
                                                                                    if (_TeleprogsActuales.Count == 0)
                                                                                    {
                                                                                        // The end reason is requested.
                                                                                        CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        // The next block is sent.
                                                                                        CambiarEstado(EstadoDescarga.TXTRAMATP, 5, EstadoDescarga.TXTRAMATP);
                                                                                    }
                                                                                }
                                                                            }
                                                                            else if (respuesta is RespuestaEscribirFirmware)
                                                                            {
                                                                                // Only taken while a frame's acknowledgement is
                                                                                // awaited, as for the overlay reply. A repeated one
                                                                                // would move the position past the image.
                                                                                if (_EstadoDescarga == EstadoDescarga.RXTRAMAFW)
                                                                                {
                                                                                    // Only Correcto equal to 1 counts as acknowledged.
                                                                                    // Any other value resends the frame.
                                                                                    if ((respuesta as RespuestaEscribirFirmware).Correcto == 1)
                                                                                    {
                                                                                        // Every acknowledged firmware frame moves the
                                                                                        // position by 128 bytes. A frame that is not
                                                                                        // acknowledged is sent again from the same position.
                                                                                        _PosicionFW += 128;
                                                                                        // The retries are reset after a good frame.
                                                                                        _NReintentos = 0;
                                                                                        // The progress percentage uses integer division. For
                                                                                        // example, 384 bytes of a 1024-byte image gives 37,
                                                                                        // not 37.5.
                                                                                        _TeleprogsActuales[0].PorcentajeFirmware = (int)_PosicionFW * 100 / _Firmware.Length;
                                                                                        // Completion is tested with ==. The load only
                                                                                        // finishes when the image length is an exact
                                                                                        // multiple of the 128-byte step.
                                                                                        if (_PosicionFW == _Firmware.Length)
                                                                                        {
                                                                                            // Validation is requested once the image is fully
                                                                                            // sent.
                                                                                            CambiarEstado(EstadoDescarga.TXVALIDARFW, 5, EstadoDescarga.TXVALIDARFW);
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            // The next frame is sent.
                                                                                            CambiarEstado(EstadoDescarga.TXTRAMAFW, 5, EstadoDescarga.TXTRAMAFW);
                                                                                        }
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        // The same frame is sent again from the unchanged
                                                                                        // position.
                                                                                        CambiarEstado(EstadoDescarga.TXTRAMAFW, 5, EstadoDescarga.TXTRAMAFW);
                                                                                    }
                                                                                }
                                                                            }
                                                                            else
                                                                                if (respuesta is RespuestaEscribirOverlay)
                                                                                {
                                                                                    // The same write reply is used both for sending the
                                                                                    // overlay and for the overlay update step. The
                                                                                    // current state decides which counter applies.
                                                                                    RespuestaEscribirOverlay resp = respuesta as RespuestaEscribirOverlay;
                                                                                    // In the sending phase, progress is measured against
                                                                                    // the whole image.
                                                                                    if (_EstadoDescarga == EstadoDescarga.RXTRAMAOVL)
                                                                                    {
                                                                                        // Only Correcto equal to 1 counts.
                                                                                        if (resp.Correcto == 1)
                                                                                        {
                                                                                            // The position moves by one frame.
                                                                                            _PosicionFW += 128;
                                                                                            // The retries are reset.
                                                                                            _NReintentos = 0;
                                                                                            // The percentage uses integer division, as for the
                                                                                            // firmware.
                                                                                            _TeleprogsActuales[0].PorcentajeFirmware = (int)_PosicionFW * 100 / _Firmware.Length;
                                                                                            // A complete image moves on to validation.
                                                                                            if (_PosicionFW == _Firmware.Length)
                                                                                            {
                                                                                                // Validation comes next.
                                                                                                CambiarEstado(EstadoDescarga.TXVALIDAROVL, 5, EstadoDescarga.TXVALIDAROVL);
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                // The next frame is sent.
                                                                                                CambiarEstado(EstadoDescarga.TXTRAMAOVL, 5, EstadoDescarga.TXTRAMAOVL);
                                                                                            }
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            // The same frame is sent again.
                                                                                            CambiarEstado(EstadoDescarga.TXTRAMAOVL, 5, EstadoDescarga.TXTRAMAOVL);
                                                                                        }
                                                                                    }
                                                                                    else if (_EstadoDescarga == EstadoDescarga.RXACTUALIZAROVL)
                                                                                    {
                                                                                        // Correcto must be 1 in the update phase too.
                                                                                        if (resp.Correcto == 1)
                                                                                        {
                                                                                            // The position moves by one frame.
                                                                                            _PosicionFW += 128;
                                                                                            // The retries are reset.
                                                                                            _NReintentos = 0;
                                                                                            // The overlay update step sends 0x0400 bytes (1024)
                                                                                            // in 128-byte frames, that is 8 frames, before the
                                                                                            // overlay is reset.
                                                                                            if (_PosicionFW == 0x0400)
                                                                                            {
                                                                                                // After 1024 bytes, the reset is sent.
                                                                                                CambiarEstado(EstadoDescarga.TXRESETOVL, 5, EstadoDescarga.TXRESETOVL);
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                // The next update frame is sent.
                                                                                                CambiarEstado(EstadoDescarga.TXACTUALIZAROVL, 5, EstadoDescarga.TXACTUALIZAROVL);
                                                                                            }
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            // The update frame is sent again.
                                                                                            CambiarEstado(EstadoDescarga.TXACTUALIZAROVL, 5, EstadoDescarga.TXACTUALIZAROVL);
                                                                                        }
                                                                                    }
                                                                                }
                                                                                else if (respuesta is RespuestaVerificarOverlay)
                                                                                {
                                                                                    // When the overlay fails verification, it is
                                                                                    // validated again rather than resent.
                                                                                    if ((respuesta as RespuestaVerificarOverlay).Correcto == 1)
                                                                                    {
                                                                                        // After the overlay is verified, the position goes
                                                                                        // back to zero, because the update phase counts its
                                                                                        // own 1024 bytes from the start.
                                                                                        _PosicionFW = 0;
                                                                                        _NReintentos = 0;
                                                                                        CambiarEstado(EstadoDescarga.TXACTUALIZAROVL, 5, EstadoDescarga.TXACTUALIZAROVL);
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        CambiarEstado(EstadoDescarga.TXVALIDAROVL, 5, EstadoDescarga.TXVALIDAROVL);
                                                                                    }
                                                                                }
                                                                                else if (respuesta is RespuestaEscribirDataflash)
                                                                                {
                                                                                    // Only Correcto equal to 1 counts as a written
                                                                                    // block.
                                                                                    if ((respuesta as RespuestaEscribirDataflash).Correcto == 1)
                                                                                    {
                                                                                        // Dataflash blocks advance by the size of the last
                                                                                        // write, not a fixed 128. The position is saved in
                                                                                        // PosDF each time at least one erase block has been
                                                                                        // written, so an interrupted load can resume from an
                                                                                        // erase-block boundary. For example, with 4096-byte
                                                                                        // erase blocks and 256-byte writes, PosDF is updated
                                                                                        // every 16 writes.
                                                                                        _PosicionFW += _UltimaEscrituraDF;
                                                                                        // _AccumDF is cast to ushort, so a single write
                                                                                        // larger than 65535 bytes would wrap.
                                                                                        _AccumDF += (ushort)_UltimaEscrituraDF;
                                                                                        // The write counters are reset in the terminal data
                                                                                        // reply before every dataflash load.
                                                                                        if (_AccumDF >= _DFEraseSize)
                                                                                        {
                                                                                            // The resume position is stored in the job.
                                                                                            _TeleprogsActuales[0].PosDF = _PosicionFW;
                                                                                            // The accumulator starts again for the next erase
                                                                                            // block.
                                                                                            _AccumDF = 0;
                                                                                        }
                                                                                        // The retries are reset.
                                                                                        _NReintentos = 0;
                                                                                        // The percentage uses integer division.
                                                                                        _TeleprogsActuales[0].PorcentajeFirmware = (int)_PosicionFW * 100 / _Firmware.Length;
                                                                                        // Completion uses ==, as for the firmware.
                                                                                        if (_PosicionFW == _Firmware.Length)
                                                                                        {
                                                                                            // The dataflash load is marked OK when the last byte
                                                                                            // is written, with no separate validation step.
                                                                                            _TeleprogsActuales[0].Estado = global::PAComun.ServicioTelefonia.EstadoTeleprogramacion.FinalizadaOK;
                                                                                            // The end reason follows.
                                                                                            CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            // The next dataflash block is sent.
                                                                                            CambiarEstado(EstadoDescarga.TXTRAMADF, 5, EstadoDescarga.TXTRAMADF);
                                                                                        }
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        // The block is sent again.
                                                                                        CambiarEstado(EstadoDescarga.TXTRAMADF, 5, EstadoDescarga.TXTRAMADF);
                                                                                    }
                                                                                }
                                                                                else if (respuesta is RespuestaOperacionFirmware)
                                                                                {
                                                                                    // rp is shared by the validation and update
                                                                                    // branches.
                                                                                    RespuestaOperacionFirmware rp = respuesta as RespuestaOperacionFirmware;
                                                                                    // A validated firmware image is followed by the
                                                                                    // update request. A failed validation ends the job
                                                                                    // as an error without a retry.
                                                                                    if (_EstadoDescarga == EstadoDescarga.RXVALIDARFW)
                                                                                    {
                                                                                        // Only 1 counts as valid.
                                                                                        if (rp.Correcto == 1)
                                                                                        {
                                                                                            // The retries are reset.
                                                                                            _NReintentos = 0;
                                                                                            // The update is requested.
                                                                                            CambiarEstado(EstadoDescarga.TXACTUALIZARFW, 5, EstadoDescarga.TXACTUALIZARFW);
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            // The job ends with FinalizadaError.
                                                                                            _TeleprogsActuales[0].Estado = global::PAComun.ServicioTelefonia.EstadoTeleprogramacion.FinalizadaError;
                                                                                            // The error text for a failed write.
                                                                                            _TeleprogsActuales[0].TextoError = Properties.Resources.LineaFenbenia_ErrorEscribiendoFirmwareEnTerminal;
                                                                                            // The retries are reset.
                                                                                            _NReintentos = 0;
                                                                                            // The end reason is requested.
                                                                                            CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                                                                                        }
                                                                                    }
                                                                                    else if (_EstadoDescarga == EstadoDescarga.RXACTUALIZARFW)
                                                                                    {
                                                                                        // In RXACTUALIZARFW, this reply marks the job as an
                                                                                        // error whatever Correcto holds, because Correcto is
                                                                                        // not tested in this branch.
                                                                                        _TeleprogsActuales[0].Estado = global::PAComun.ServicioTelefonia.EstadoTeleprogramacion.FinalizadaError;
                                                                                        // The error text for a failed update.
                                                                                        _TeleprogsActuales[0].TextoError = Properties.Resources.LineaFenbenia_ErrorActualizandoFirmwareEnTerminal;
                                                                                        // The retries are reset.
                                                                                        _NReintentos = 0;
                                                                                        // The end reason is requested.
                                                                                        CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                                                                                    }
                                                                                }
                                                                                else if (respuesta is RespuestaEscribirFirmwarePeriferico)
                                                                                {
                                                                                    // As for the firmware, only taken while a frame's
                                                                                    // acknowledgement is awaited.
                                                                                    if (_EstadoDescarga == EstadoDescarga.RXTRAMAFWPERI)
                                                                                    {
                                                                                        // Only 1 counts as acknowledged.
                                                                                        if ((respuesta as RespuestaEscribirFirmwarePeriferico).Correcto == 1)
                                                                                        {
                                                                                            int longFW = 0;
                                                                                            // A peripheral load runs in two passes: first the
                                                                                            // updater image, then the firmware image. The length
                                                                                            // chosen here depends on which pass is active.
                                                                                            if (_EnUpdaterPeri)
                                                                                                longFW = _S19Updater.Datos.Length;
                                                                                            else
                                                                                                longFW = _S19Firmware.Datos.Length;
                                                                                            // The position moves by 128.
                                                                                            _PosicionFW += 128;
                                                                                            // The retries are reset.
                                                                                            _NReintentos = 0;
                                                                                            // Progress is reported only for the firmware pass.
                                                                                            // The updater pass does not move the percentage
                                                                                            // shown.
                                                                                            if (!_EnUpdaterPeri)
                                                                                                _TeleprogsActuales[0].PorcentajeFirmware = (int)_PosicionFW * 100 / longFW;
                                                                                            // >= is used here rather than ==, so a last frame
                                                                                            // that overshoots the image length still ends the
                                                                                            // pass.
                                                                                            if (_PosicionFW >= longFW)
                                                                                            {
                                                                                                // Validation of the current pass follows.
                                                                                                CambiarEstado(EstadoDescarga.TXVALIDARFWPERI, 5, EstadoDescarga.TXVALIDARFWPERI);
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                // The next frame is sent.
                                                                                                CambiarEstado(EstadoDescarga.TXTRAMAFWPERI, 5, EstadoDescarga.TXTRAMAFWPERI);
                                                                                            }
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            // The frame is sent again.
                                                                                            CambiarEstado(EstadoDescarga.TXTRAMAFWPERI, 5, EstadoDescarga.TXTRAMAFWPERI);
                                                                                        }
                                                                                    }
                                                                                }
                                                                                else if (respuesta is RespuestaOperacionFirmwarePeriferico)
                                                                                {
                                                                                    // One reply type serves validation, update and the
                                                                                    // type query.
                                                                                    RespuestaOperacionFirmwarePeriferico rp = respuesta as RespuestaOperacionFirmwarePeriferico;
                                                                                    if (_EstadoDescarga == EstadoDescarga.RXVALIDARFWPERI)
                                                                                    {
                                                                                        // Only 1 counts as valid.
                                                                                        if (rp.Correcto == 1)
                                                                                        {
                                                                                            // When the updater is validated, the firmware pass
                                                                                            // starts from position zero on the same peripheral.
                                                                                            if (_EnUpdaterPeri)
                                                                                            {
                                                                                                // The updater pass is over.
                                                                                                _EnUpdaterPeri = false;
                                                                                                // The firmware pass starts at zero.
                                                                                                _PosicionFW = 0;
                                                                                                // The retries are reset.
                                                                                                _NReintentos = 0;
                                                                                                // The first firmware frame is sent.
                                                                                                CambiarEstado(EstadoDescarga.TXTRAMAFWPERI, 5, EstadoDescarga.TXTRAMAFWPERI);
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                // _PosicionFW is reused as an index into _TiposPeri
                                                                                                // to find the first slot whose type matches the
                                                                                                // programmed device type.
                                                                                                _PosicionFW = 0;
                                                                                                // For example, with _TiposPeri types 0, 7 and 3 and
                                                                                                // a target of 3, the loop stops at index 2. A target
                                                                                                // of 9 runs the index up to 3, which equals Count.
                                                                                                while (_PosicionFW < _TiposPeri.Count)
                                                                                                {
                                                                                                    if (_TiposPeri[_PosicionFW].Tipo == _TeleprogsActuales[0].TipoDispositivo)
                                                                                                        break;
                                                                                                    _PosicionFW++;
                                                                                                }
                                                                                                // The retries are reset.
                                                                                                _NReintentos = 0;
                                                                                                // No matching slot means there is nothing to update,
                                                                                                // and the job is reported as finished correctly.
                                                                                                if (_PosicionFW == _TiposPeri.Count)
                                                                                                {
                                                                                                    // The job is marked OK.
                                                                                                    _TeleprogsActuales[0].Estado = global::PAComun.ServicioTelefonia.EstadoTeleprogramacion.FinalizadaOK;
                                                                                                    // The end reason follows.
                                                                                                    CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                                                                                                }
                                                                                                else
                                                                                                {
                                                                                                    // The update of the slot found is requested.
                                                                                                    CambiarEstado(EstadoDescarga.TXACTUALIZARFWPERI, 5, EstadoDescarga.TXACTUALIZARFWPERI);
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            // A failed validation fails the job.
                                                                                            _TeleprogsActuales[0].Estado = global::PAComun.ServicioTelefonia.EstadoTeleprogramacion.FinalizadaError;
                                                                                            // The error text for a peripheral write.
                                                                                            _TeleprogsActuales[0].TextoError = Properties.Resources.LineaFenbenia_ErrorEscribiendoFirmwareDePerifericoEnElTerminal;
                                                                                            // The end reason is requested.
                                                                                            CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                                                                                        }
                                                                                    }
                                                                                    else if (_EstadoDescarga == EstadoDescarga.RXACTUALIZARFWPERI)
                                                                                    {
                                                                                    }
                                                                                    else if (_EstadoDescarga == EstadoDescarga.RXTIPOSPERI)
                                                                                    {
                                                                                        // Only 1 counts as a valid list.
                                                                                        if (rp.Correcto == 1)
                                                                                        {
                                                                                            // existe records whether the target type is present.
                                                                                            bool existe = false;
                                                                                            // The peripheral list is kept, because the
                                                                                            // validation step later searches it for the slot to
                                                                                            // update.
                                                                                            _TiposPeri = rp.TiposPerifericos;
                                                                                            // The search stops at the first match.
                                                                                            foreach (TipoPeriferico t in _TiposPeri)
                                                                                            {
                                                                                                if (t.Tipo == _TeleprogsActuales[0].TipoDispositivo)
                                                                                                {
                                                                                                    existe = true;
                                                                                                    break;
                                                                                                }
                                                                                            }
                                                                                            // If the terminal has no peripheral of the target
                                                                                            // type, the job ends as OK without sending anything.
                                                                                            // Otherwise the updater pass begins.
                                                                                            if (existe)
                                                                                            {
                                                                                                // The updater pass begins.
                                                                                                _EnUpdaterPeri = true;
                                                                                                // The position starts at zero.
                                                                                                _PosicionFW = 0;
                                                                                                // The retries are reset.
                                                                                                _NReintentos = 0;
                                                                                                // The first updater frame is sent.
                                                                                                CambiarEstado(EstadoDescarga.TXTRAMAFWPERI, 5, EstadoDescarga.TXTRAMAFWPERI);
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                // The retries are reset.
                                                                                                _NReintentos = 0;
                                                                                                // The job ends as OK.
                                                                                                _TeleprogsActuales[0].Estado = global::PAComun.ServicioTelefonia.EstadoTeleprogramacion.FinalizadaOK;
                                                                                                // The end reason is requested.
                                                                                                CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                    else if (_EstadoDescarga == EstadoDescarga.RXTRAMATP)
                                                                                    {
                                                                                        // This reply also carries the peripheral list when
                                                                                        // the terminal is asked for it as part of remote
                                                                                        // programming.
                                                                                        BDDataContext bd2 = new BDDataContext();
                                                                                        // The peripheral list read during remote programming
                                                                                        // replaces the terminal's stored peripheral list
                                                                                        // completely.
                                                                                        if (_TeleprogsActuales.Count > 0)
                                                                                        {
                                                                                            // Only the first job is marked OK.
                                                                                            _TeleprogsActuales[0].Estado = global::PAComun.ServicioTelefonia.EstadoTeleprogramacion.FinalizadaOK;
                                                                                            // The terminal is found by the job's IDTerminal.
                                                                                            REC_Recurso terminal = bd2.REC_Recursos.FirstOrDefault(x => x.ID == _TeleprogsActuales[0].IDTerminal);
                                                                                            // No terminal means no update.
                                                                                            if (terminal != null)
                                                                                            {
                                                                                                // The `as` cast gives null for other configurations.
                                                                                                ConfiguracionRecursosXML.Terminal conf = PAComun.ExtensionBD.LeerConfiguracion(terminal) as ConfiguracionRecursosXML.Terminal;
                                                                                                // cambioConf keeps the flag from before the write.
                                                                                                bool cambioConf = false;
                                                                                                // estado stays null without a row.
                                                                                                REC_EstadoConfiguracionRecurso estado = null;
                                                                                                // A null configuration skips the update.
                                                                                                if (conf != null)
                                                                                                {
                                                                                                    if (conf.TipoTerminal == ConfiguracionRecursosXML.Terminal.TipoModeloTerminal.FENBENIA)
                                                                                                    {
                                                                                                        // The `as` cast gives null for another class.
                                                                                                        ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia confEx = conf.ConfiguracionTerminal as ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia;
                                                                                                        if (confEx != null)
                                                                                                        {
                                                                                                            // cont counts every slot.
                                                                                                            int cont = 0;
                                                                                                            // The state row is read first.
                                                                                                            estado = bd2.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID);
                                                                                                            // The flag is saved.
                                                                                                            if (estado != null) cambioConf = estado.CambioConfiguracion;
                                                                                                            // The list is rebuilt from scratch, so peripherals
                                                                                                            // no longer reported disappear from the
                                                                                                            // configuration.
                                                                                                            confEx.Perifericos = new List<ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia>();
                                                                                                            foreach (TipoPeriferico t in rp.TiposPerifericos)
                                                                                                            {
                                                                                                                // Types 0 and 255 mark an empty peripheral slot and
                                                                                                                // are not stored. The slot still counts toward the
                                                                                                                // position through cont.
                                                                                                                if (t.Tipo != 0 && t.Tipo != 255)
                                                                                                                {
                                                                                                                    // A new peripheral entry is created for this slot.
                                                                                                                    ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia p = new ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia();
                                                                                                                    // Posicion is the physical slot index.
                                                                                                                    p.Posicion = cont;
                                                                                                                    try
                                                                                                                    {
                                                                                                                        // This casts the raw type to the enum without
                                                                                                                        // checking that the value is defined. An undefined
                                                                                                                        // number is kept as that number; only an exception
                                                                                                                        // here leads to the TPVacio fallback below.
                                                                                                                        p.Tipo = (ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia)(int)t.Tipo;
                                                                                                                        // The version word is split into major and minor
                                                                                                                        // bytes, with the minor byte padded to two digits.
                                                                                                                        // For example, 0x0203 becomes "2.03" and 0x0A05
                                                                                                                        // becomes "10.05".
                                                                                                                        p.Version = (t.Version >> 8) + "." + (t.Version & 0xFF).ToString("D2");
                                                                                                                        // The serial number is copied.
                                                                                                                        p.NumSerie = t.NumSerie;
                                                                                                                    }
                                                                                                                    catch
                                                                                                                    {
                                                                                                                        // The fallback when the cast throws.
                                                                                                                        p.Tipo = ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia.TPVacio;
                                                                                                                        // An empty version.
                                                                                                                        p.Version = "";
                                                                                                                        // A zero serial number.
                                                                                                                        p.NumSerie = 0;
                                                                                                                    }

                                                                                                                    // The state name is translated, except that Correcto
                                                                                                                    // uses its own resource text.
                                                                                                                    p.NombreEstado = p.Estado.ToStringTrans();
                                                                                                                    if (p.Estado == ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.EstadoPeriferico.Correcto)
                                                                                                                        p.NombreEstado = Properties.Resources.LineaFenbenia_Correcto;

                                                                                                                    // The type name is translated.
                                                                                                                    p.NombreTipo = p.Tipo.ToStringTrans();
                                                                                                                    // The entry is added to the rebuilt list.
                                                                                                                    confEx.Perifericos.Add(p);
                                                                                                                }
                                                                                                                // cont advances for every reported slot, including
                                                                                                                // types 0 and 255. That way Posicion keeps the
                                                                                                                // physical slot number even when empty slots are
                                                                                                                // left out of Perifericos.
                                                                                                                cont++;
                                                                                                            }
                                                                                                            // The configuration is written into the entity.
                                                                                                            PAComun.ExtensionBD.EscribirConfiguracion(terminal, conf);
                                                                                                            // It is committed.
                                                                                                            bd2.SubmitChanges();
                                                                                                            // The context is disposed before the flag is
                                                                                                            // restored.
                                                                                                            bd2.Dispose();

                                                                                                            // The restore is skipped when no state row exists.
                                                                                                            if (estado != null)
                                                                                                            {
                                                                                                                // bd2 is reassigned to a fresh context.
                                                                                                                bd2 = new BDDataContext();
                                                                                                                // The row is re-read.
                                                                                                                estado = bd2.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID);
                                                                                                                // It is toggled and then restored to the saved
                                                                                                                // value.
                                                                                                                estado.CambioConfiguracion = !cambioConf;
                                                                                                                estado.CambioConfiguracion = cambioConf;
                                                                                                                // Committed.
                                                                                                                bd2.SubmitChanges();
                                                                                                            }
                                                                                                        }
                                                                                                    }
                                                                                                    else
                                                                                                        if (conf.TipoTerminal == ConfiguracionRecursosXML.Terminal.TipoModeloTerminal.NX0340)
                                                                                                        {
                                                                                                            // The `as` cast gives null for another class.
                                                                                                            ConfiguracionRecursosXML.ConfiguracionNX0340 confEx = conf.ConfiguracionTerminal as ConfiguracionRecursosXML.ConfiguracionNX0340;
                                                                                                            if (confEx != null)
                                                                                                            {

                                                                                                                // cont counts every slot.
                                                                                                                int cont = 0;
                                                                                                                // The state row is read.
                                                                                                                estado = bd2.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID);
                                                                                                                // The flag is saved.
                                                                                                                if (estado != null) cambioConf = estado.CambioConfiguracion;
                                                                                                                // The list is rebuilt.
                                                                                                                confEx.Perifericos = new List<ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia>();
                                                                                                                foreach (TipoPeriferico t in rp.TiposPerifericos)
                                                                                                                {
                                                                                                                    // Types 0 and 255 are skipped.
                                                                                                                    if (t.Tipo != 0 && t.Tipo != 255)
                                                                                                                    {
                                                                                                                        // New entry.
                                                                                                                        ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia p = new ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia();
                                                                                                                        // The slot index is set.
                                                                                                                        p.Posicion = cont;
                                                                                                                        try
                                                                                                                        {
                                                                                                                            // An unchecked enum cast.
                                                                                                                            p.Tipo = (ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia)(int)t.Tipo;
                                                                                                                            // The version is formatted with a padded minor part.
                                                                                                                            p.Version = (t.Version >> 8) + "." + (t.Version & 0xFF).ToString("D2");
                                                                                                                            // The serial number is copied.
                                                                                                                            p.NumSerie = t.NumSerie;
                                                                                                                        }
                                                                                                                        catch
                                                                                                                        {
                                                                                                                            // Fallback type.
                                                                                                                            p.Tipo = ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia.TPVacio;
                                                                                                                            // An empty version.
                                                                                                                            p.Version = "";
                                                                                                                            // A zero serial number.
                                                                                                                            p.NumSerie = 0;
                                                                                                                        }

                                                                                                                        // The state name is translated.
                                                                                                                        p.NombreEstado = p.Estado.ToStringTrans();
                                                                                                                        if (p.Estado == ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.EstadoPeriferico.Correcto)
                                                                                                                            p.NombreEstado = Properties.Resources.LineaFenbenia_Correcto;

                                                                                                                        // The type name is translated.
                                                                                                                        p.NombreTipo = p.Tipo.ToStringTrans();
                                                                                                                        // The entry is added.
                                                                                                                        confEx.Perifericos.Add(p);
                                                                                                                    }
                                                                                                                    // cont counts every slot.
                                                                                                                    cont++;
                                                                                                                }
                                                                                                                // The configuration is written.
                                                                                                                PAComun.ExtensionBD.EscribirConfiguracion(terminal, conf);
                                                                                                                // Committed.
                                                                                                                bd2.SubmitChanges();
                                                                                                                // Disposed.
                                                                                                                bd2.Dispose();

                                                                                                                // The restore is skipped without a row.
                                                                                                                if (estado != null)
                                                                                                                {
                                                                                                                    // A fresh context.
                                                                                                                    using (BDDataContext bdTmp = new BDDataContext())
                                                                                                                    {
                                                                                                                        // The row is re-read.
                                                                                                                        estado = bdTmp.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID);
                                                                                                                        // It is toggled and then restored.
                                                                                                                        estado.CambioConfiguracion = !cambioConf;
                                                                                                                        estado.CambioConfiguracion = cambioConf;
                                                                                                                        // Committed.
                                                                                                                        bdTmp.SubmitChanges();
                                                                                                                    }
                                                                                                                }
                                                                                                            }
                                                                                                        }
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                        // The retries are reset.
                                                                                        _NReintentos = 0;
                                                                                        // The next block is loaded.
                                                                                        DarBloqueTeleprogs(null);
                                                                                        // An empty block ends the session.
                                                                                        if (_TeleprogsActuales.Count == 0)
                                                                                        {
                                                                                            // The end reason is requested.
                                                                                            CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            // The next block is sent.
                                                                                            CambiarEstado(EstadoDescarga.TXTRAMATP, 5, EstadoDescarga.TXTRAMATP);
                                                                                        }

                                                                                    }
                                                                                    else if (_EstadoDescarga == EstadoDescarga.RXVERPERIS)
                                                                                    {
                                                                                        // This runs when peripheral versions are read at the
                                                                                        // end of a UCR reading, with the terminal found by
                                                                                        // the calling extension.
                                                                                        BDDataContext bd2 = new BDDataContext();
                                                                                        // The terminal is found by the calling extension.
                                                                                        REC_Recurso terminal = LineaFenbenia.DarTerminal(_ExtensionPadre, bd2);
                                                                                        // No terminal means no update.
                                                                                        if (terminal != null)
                                                                                        {
                                                                                            // The `as` cast gives null for other configurations.
                                                                                            ConfiguracionRecursosXML.Terminal conf = PAComun.ExtensionBD.LeerConfiguracion(terminal) as ConfiguracionRecursosXML.Terminal;
                                                                                            // cambioConf keeps the previous flag.
                                                                                            bool cambioConf = false;
                                                                                            // estado stays null without a row.
                                                                                            REC_EstadoConfiguracionRecurso estado = null;
                                                                                            // A null configuration skips the update.
                                                                                            if (conf != null)
                                                                                            {
                                                                                                if (conf.TipoTerminal == ConfiguracionRecursosXML.Terminal.TipoModeloTerminal.FENBENIA)
                                                                                                {
                                                                                                    // The `as` cast gives null for another class.
                                                                                                    ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia confEx = conf.ConfiguracionTerminal as ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia;
                                                                                                    if (confEx != null)
                                                                                                    {
                                                                                                        // cont counts every slot.
                                                                                                        int cont = 0;
                                                                                                        // The state row is read.
                                                                                                        estado = bd2.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID);
                                                                                                        // The flag is saved.
                                                                                                        if (estado != null) cambioConf = estado.CambioConfiguracion;
                                                                                                        // The list is rebuilt.
                                                                                                        confEx.Perifericos = new List<ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia>();
                                                                                                        foreach (TipoPeriferico t in rp.TiposPerifericos)
                                                                                                        {
                                                                                                            // Types 0 and 255 are skipped.
                                                                                                            if (t.Tipo != 0 && t.Tipo != 255)
                                                                                                            {
                                                                                                                // tt starts as TPVacio and stays so unless a defined
                                                                                                                // value matches.
                                                                                                                ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia tt = ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia.TPVacio;
                                                                                                                // New entry.
                                                                                                                ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia p = new ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia();
                                                                                                                // The slot index is set.
                                                                                                                p.Posicion = cont;
                                                                                                                // This walks the defined enum values so that an
                                                                                                                // unknown type number becomes TPVacio instead of
                                                                                                                // being cast blindly. A value of 0 would also end up
                                                                                                                // as TPVacio, but 0 is already filtered out above.
                                                                                                                foreach (ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia current in Enum.GetValues(typeof(ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia)))
                                                                                                                {
                                                                                                                    // Defined values are compared with the raw type.
                                                                                                                    if ((int)current == t.Tipo)
                                                                                                                    {
                                                                                                                        // A match keeps the type.
                                                                                                                        tt = (ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia)t.Tipo;
                                                                                                                        break;
                                                                                                                    }
                                                                                                                }
                                                                                                                // tt stays TPVacio when the raw type is not a
                                                                                                                // defined enum value. In that case the peripheral is
                                                                                                                // stored as an empty slot with no version or serial
                                                                                                                // number.
                                                                                                                if (tt != ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia.TPVacio)
                                                                                                                {
                                                                                                                    // The raw type is stored.
                                                                                                                    p.Tipo = (ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia)(int)t.Tipo;
                                                                                                                    // The version is formatted.
                                                                                                                    p.Version = (t.Version >> 8) + "." + (t.Version & 0xFF).ToString("D2");
                                                                                                                    // The serial number is copied.
                                                                                                                    p.NumSerie = t.NumSerie;
                                                                                                                    // Peripheral Estado 1 marks the peripheral as out of
                                                                                                                    // date. Any other value leaves the default state
                                                                                                                    // that the object was created with.
                                                                                                                    if (t.Estado == 1)
                                                                                                                    {
                                                                                                                        // The out-of-date state is set.
                                                                                                                        p.Estado = ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.EstadoPeriferico.Desactualizado;
                                                                                                                    }
                                                                                                                }
                                                                                                                else
                                                                                                                {
                                                                                                                    // TPVacio is stored for an unknown type.
                                                                                                                    p.Tipo = ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia.TPVacio;
                                                                                                                    // An empty version.
                                                                                                                    p.Version = "";
                                                                                                                    // A zero serial number.
                                                                                                                    p.NumSerie = 0;
                                                                                                                }

                                                                                                                // The type name is translated.
                                                                                                                p.NombreTipo = p.Tipo.ToStringTrans();
                                                                                                                // The state name is translated.
                                                                                                                p.NombreEstado = p.Estado.ToStringTrans();
                                                                                                                // Correcto uses its own text.
                                                                                                                if (p.Estado == ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.EstadoPeriferico.Correcto)
                                                                                                                    p.NombreEstado = Properties.Resources.LineaFenbenia_Correcto;

                                                                                                                // The entry is added.
                                                                                                                confEx.Perifericos.Add(p);
                                                                                                            }
                                                                                                            // cont counts every slot.
                                                                                                            cont++;
                                                                                                        }
                                                                                                        // The configuration is written.
                                                                                                        PAComun.ExtensionBD.EscribirConfiguracion(terminal, conf);
                                                                                                        // Committed.
                                                                                                        bd2.SubmitChanges();
                                                                                                        // The restore is skipped without a row.
                                                                                                        if (estado != null)
                                                                                                        {
                                                                                                            // A fresh context.
                                                                                                            using (BDDataContext bdTmp = new BDDataContext())
                                                                                                            {
                                                                                                                // The row is re-read.
                                                                                                                estado = bdTmp.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID);
                                                                                                                // It is toggled and then restored.
                                                                                                                estado.CambioConfiguracion = !cambioConf;
                                                                                                                estado.CambioConfiguracion = cambioConf;
                                                                                                                // Committed.
                                                                                                                bdTmp.SubmitChanges();
                                                                                                            }
                                                                                                        }
                                                                                                    }
                                                                                                }
                                                                                                else
                                                                                                    if (conf.TipoTerminal == ConfiguracionRecursosXML.Terminal.TipoModeloTerminal.NX0340)
                                                                                                    {
                                                                                                        // The `as` cast gives null for another class.
                                                                                                        ConfiguracionRecursosXML.ConfiguracionNX0340 confEx = conf.ConfiguracionTerminal as ConfiguracionRecursosXML.ConfiguracionNX0340;
                                                                                                        if (confEx != null)
                                                                                                        {
                                                                                                            // cont counts every slot.
                                                                                                            int cont = 0;
                                                                                                            // The state row is read.
                                                                                                            estado = bd2.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID);
                                                                                                            // The flag is saved.
                                                                                                            if (estado != null) cambioConf = estado.CambioConfiguracion;
                                                                                                            // The list is rebuilt.
                                                                                                            confEx.Perifericos = new List<ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia>();
                                                                                                            foreach (TipoPeriferico t in rp.TiposPerifericos)
                                                                                                            {
                                                                                                                // Types 0 and 255 are skipped.
                                                                                                                if (t.Tipo != 0 && t.Tipo != 255)
                                                                                                                {
                                                                                                                    // tt defaults to TPVacio.
                                                                                                                    ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia tt = ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia.TPVacio;
                                                                                                                    // New entry.
                                                                                                                    ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia p = new ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia();
                                                                                                                    // The slot index is set.
                                                                                                                    p.Posicion = cont;
                                                                                                                    // The defined enum values are walked.
                                                                                                                    foreach (ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia current in Enum.GetValues(typeof(ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia)))
                                                                                                                    {
                                                                                                                        // A matching value.
                                                                                                                        if ((int)current == t.Tipo)
                                                                                                                        {
                                                                                                                            // The match is kept.
                                                                                                                            tt = (ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia)t.Tipo;
                                                                                                                            break;
                                                                                                                        }
                                                                                                                    }
                                                                                                                    // Only a known type keeps its data.
                                                                                                                    if (tt != ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia.TPVacio)
                                                                                                                    {
                                                                                                                        // The raw type is stored.
                                                                                                                        p.Tipo = (ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia)(int)t.Tipo;
                                                                                                                        // The version is formatted.
                                                                                                                        p.Version = (t.Version >> 8) + "." + (t.Version & 0xFF).ToString("D2");
                                                                                                                        // The serial number is copied.
                                                                                                                        p.NumSerie = t.NumSerie;
                                                                                                                        // Estado 1 marks out of date.
                                                                                                                        if (t.Estado == 1)
                                                                                                                        {
                                                                                                                            // The out-of-date state is set.
                                                                                                                            p.Estado = ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.EstadoPeriferico.Desactualizado;
                                                                                                                        }
                                                                                                                    }
                                                                                                                    else
                                                                                                                    {
                                                                                                                        // TPVacio for an unknown type.
                                                                                                                        p.Tipo = ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia.TPVacio;
                                                                                                                        // An empty version.
                                                                                                                        p.Version = "";
                                                                                                                        // A zero serial number.
                                                                                                                        p.NumSerie = 0;
                                                                                                                    }

                                                                                                                    // The type name is translated.
                                                                                                                    p.NombreTipo = p.Tipo.ToStringTrans();
                                                                                                                    // The state name is translated.
                                                                                                                    p.NombreEstado = p.Estado.ToStringTrans();
                                                                                                                    // Correcto uses its own text.
                                                                                                                    if (p.Estado == ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.EstadoPeriferico.Correcto)
                                                                                                                        p.NombreEstado = Properties.Resources.LineaFenbenia_Correcto;

                                                                                                                    // The entry is added.
                                                                                                                    confEx.Perifericos.Add(p);
                                                                                                                }
                                                                                                                // cont counts every slot.
                                                                                                                cont++;
                                                                                                            }
                                                                                                            // The configuration is written.
                                                                                                            PAComun.ExtensionBD.EscribirConfiguracion(terminal, conf);
                                                                                                            // Committed.
                                                                                                            bd2.SubmitChanges();
                                                                                                            // The restore is skipped without a row.
                                                                                                            if (estado != null)
                                                                                                            {
                                                                                                                // A fresh context.
                                                                                                                using (BDDataContext bdTmp = new BDDataContext())
                                                                                                                {
                                                                                                                    // The row is re-read.
                                                                                                                    estado = bdTmp.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID);
                                                                                                                    // It is toggled and then restored.
                                                                                                                    estado.CambioConfiguracion = !cambioConf;
                                                                                                                    estado.CambioConfiguracion = cambioConf;
                                                                                                                    // Committed.
                                                                                                                    bdTmp.SubmitChanges();
                                                                                                                }
                                                                                                            }
                                                                                                        }
                                                                                                    }
                                                                                            }
                                                                                        }
                                                                                        // Reading the peripherals is the last step of the
                                                                                        // UCR reading. The call ends after it whether or not
                                                                                        // the terminal was found.
                                                                                        CambiarEstado(EstadoDescarga.FINALIZAR, 5, EstadoDescarga.COLGAR);
                                                                                    }
                                                                                }
                                                                                else if (respuesta is RespuestaEstadoUCRs)
                                                                                {
                                                                                    // rp is cast before the state check.
                                                                                    RespuestaEstadoUCRs rp = respuesta as RespuestaEstadoUCRs;
                                                                                    // The context is created before the state check, so
                                                                                    // it exists even when the reply is ignored.
                                                                                    BDDataContext bdContext = new BDDataContext();
                                                                                    // UCR battery and version data are only taken after
                                                                                    // the UCRs have been requested.
                                                                                    if (_EstadoDescarga == EstadoDescarga.RXVERUCR) // Se reciben los datos de bateria y versiones de los UCR
                                                                                    {
                                                                                        // The terminal is found by the calling extension.
                                                                                        REC_Recurso terminal = LineaFenbenia.DarTerminal(_ExtensionPadre, bdContext);
                                                                                        // No terminal skips the update, but the peripherals
                                                                                        // are still requested.
                                                                                        if (terminal != null)
                                                                                        {
                                                                                            // The `as` cast gives null for other configurations.
                                                                                            ConfiguracionRecursosXML.Terminal conf = PAComun.ExtensionBD.LeerConfiguracion(terminal) as ConfiguracionRecursosXML.Terminal;
                                                                                            // cambioConf keeps the previous flag.
                                                                                            bool cambioConf = false;
                                                                                            // estado stays null without a row.
                                                                                            REC_EstadoConfiguracionRecurso estado = null;
                                                                                            // Only Fenbenia terminals store UCR data. Other
                                                                                            // models only move on to the peripheral request.
                                                                                            if (conf != null && conf.TipoTerminal == ConfiguracionRecursosXML.Terminal.TipoModeloTerminal.FENBENIA)
                                                                                            {
                                                                                                // The `as` cast gives null for another class.
                                                                                                ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia confEx = conf.ConfiguracionTerminal as ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia;
                                                                                                if (confEx != null)
                                                                                                {
                                                                                                    // cont counts every slot.
                                                                                                    int cont = 0;
                                                                                                    // The state row is read.
                                                                                                    estado = bdContext.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID);
                                                                                                    // The flag is saved.
                                                                                                    if (estado != null) cambioConf = estado.CambioConfiguracion;
                                                                                                    // The UCR list is rebuilt from scratch each time.
                                                                                                    confEx.UCRs = new List<ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia>();
                                                                                                    foreach (TipoUCR t in rp.UCRs)
                                                                                                    {
                                                                                                        // A serial number of 0 or uint.MaxValue marks an
                                                                                                        // empty UCR slot, so nothing is added for it. The
                                                                                                        // slot still uses up a position, because cont is
                                                                                                        // incremented outside this if.
                                                                                                        if (t.NumSerie != 0 && t.NumSerie != uint.MaxValue)
                                                                                                        {
                                                                                                            // New entry.
                                                                                                            ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia p = new ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia();
                                                                                                            // The slot index is set.
                                                                                                            p.Posicion = cont;
                                                                                                            try
                                                                                                            {
                                                                                                                // Enum.IsDefined guards the cast, so a UCR type the
                                                                                                                // server does not know is stored as TPVacio rather
                                                                                                                // than as a bare number.
                                                                                                                if (Enum.IsDefined(typeof(ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia), t.Tipo))
                                                                                                                {
                                                                                                                    // A defined type is kept.
                                                                                                                    p.Tipo = (ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia)(int)t.Tipo;
                                                                                                                }
                                                                                                                else
                                                                                                                {
                                                                                                                    // An unknown type becomes TPVacio.
                                                                                                                    p.Tipo = ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia.TPVacio;
                                                                                                                }
                                                                                                                // For example, a version of 0x010C becomes "1.12".
                                                                                                                p.Version = (t.Version >> 8) + "." + (t.Version & 0xFF).ToString("D2");
                                                                                                                // The serial number is copied.
                                                                                                                p.NumSerie = t.NumSerie;
                                                                                                                // A UCR that reports version zero gets no battery
                                                                                                                // text in Otros. Its type, version string "0.00" and
                                                                                                                // serial number are still stored.
                                                                                                                if (t.Version != 0)
                                                                                                                {
                                                                                                                    // Bateria = 1000/(VDD/(3*RB/(RA+2*RB)*2412)), RA = 30k, RB = 10k, VDD = VBatRx/25.5*5
                                                                                                                    float bateria = 4792.32F / (t.VBat);
                                                                                                                    // For example, a VBat of 200 gives 4792.32 / 200,
                                                                                                                    // about 23.96. A VBat of 0 gives float Infinity,
                                                                                                                    // because float division by zero does not throw.
                                                                                                                    p.Otros = String.Format(Properties.Resources.LineaFenbenia_Bateria0F2V, bateria);
                                                                                                                }
                                                                                                            }
                                                                                                            catch
                                                                                                            {
                                                                                                                // The fallback after an exception.
                                                                                                                p.Tipo = ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia.TPVacio;
                                                                                                                // An empty version.
                                                                                                                p.Version = "";
                                                                                                                // A zero serial number.
                                                                                                                p.NumSerie = 0;
                                                                                                            }

                                                                                                            // The type name is translated.
                                                                                                            p.NombreTipo = p.Tipo.ToStringTrans();
                                                                                                            // The state name is translated.
                                                                                                            p.NombreEstado = p.Estado.ToStringTrans();
                                                                                                            // Correcto uses its own text.
                                                                                                            if (p.Estado == ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.EstadoPeriferico.Correcto)
                                                                                                                p.NombreEstado = Properties.Resources.LineaFenbenia_Correcto;
                                                                                                            // The entry is added.
                                                                                                            confEx.UCRs.Add(p);
                                                                                                        }
                                                                                                        // cont counts every slot the terminal reports,
                                                                                                        // including skipped empty ones. Posicion is
                                                                                                        // therefore the slot index on the terminal, not the
                                                                                                        // index in the UCRs list.
                                                                                                        cont++;
                                                                                                    }
                                                                                                    // The configuration is written.
                                                                                                    PAComun.ExtensionBD.EscribirConfiguracion(terminal, conf);
                                                                                                    // Committed.
                                                                                                    bdContext.SubmitChanges();
                                                                                                    // The restore is skipped without a row.
                                                                                                    if (estado != null)
                                                                                                    {
                                                                                                        // A fresh context.
                                                                                                        using (BDDataContext bdTmp = new BDDataContext())
                                                                                                        {
                                                                                                            // The row is re-read.
                                                                                                            estado = bdTmp.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID);
                                                                                                            // It is toggled and then restored.
                                                                                                            estado.CambioConfiguracion = !cambioConf;
                                                                                                            estado.CambioConfiguracion = cambioConf;
                                                                                                            // Committed.
                                                                                                            bdTmp.SubmitChanges();
                                                                                                        }
                                                                                                    }
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                        // After the UCRs, the peripherals are requested. The
                                                                                        // terminal is asked even when its configuration is
                                                                                        // not a Fenbenia configuration.
                                                                                        CambiarEstado(EstadoDescarga.TXVERPERIS, 5, EstadoDescarga.TXVERPERIS); // Se piden los datos de versiones de los perifericos
                                                                                    }
                                                                                }
                                                                                else if (respuesta is RespuestaAccionAlarma ||
                                                                                    respuesta is RespuestaAccionAlarmaParams)
                                                                                {
                                                                                    // Action replies either move through the queue of
                                                                                    // alarm actions or, during remote programming,
                                                                                    // acknowledge the current job.
                                                                                    if (_EstadoDescarga == EstadoDescarga.RXACCION)
                                                                                    {
                                                                                        // _VolverAConv chooses between continuing the queue
                                                                                        // and going back to conversation.
                                                                                        if (!_VolverAConv)
                                                                                        {
                                                                                            // The action just acknowledged is removed only if
                                                                                            // the list still holds one, so a duplicate reply
                                                                                            // does not remove the next action.
                                                                                            if (_AccionesATX.Count != 0)
                                                                                                _AccionesATX.RemoveAt(0);
                                                                                            // Remaining actions are sent one per reply.
                                                                                            if (_AccionesATX.Count != 0)
                                                                                            {
                                                                                                // The next action is sent.
                                                                                                CambiarEstado(EstadoDescarga.TXACCION, 5, EstadoDescarga.TXACCION);
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                // With no return state, the call ends. Otherwise the
                                                                                                // line goes back to the state saved before the
                                                                                                // actions.
                                                                                                if (!_EstadoVuelta.HasValue)
                                                                                                {
                                                                                                    // The end reason is requested.
                                                                                                    CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                                                                                                }
                                                                                                else
                                                                                                {
                                                                                                    // Going back to waiting for calls restarts the wait
                                                                                                    // timer, and the line times out with COLGARNORESP
                                                                                                    // after TiempoMaxRespuesta.
                                                                                                    if (_EstadoVuelta.Value == EstadoDescarga.ESPERANDOLLAMADAS)
                                                                                                    {
                                                                                                        // The wait start time is reset.
                                                                                                        _TiempoEsperandoLlamadas = DateTime.Now;
                                                                                                        // The call is marked as not in progress.
                                                                                                        _LlamadaEnCurso = false;
                                                                                                        // The wait uses the configured maximum response
                                                                                                        // time.
                                                                                                        CambiarEstado(EstadoDescarga.ESPERANDOLLAMADAS, _ControlLineas.Servicio.MiConfiguracion.TiempoMaxRespuesta, EstadoDescarga.COLGARNORESP);
                                                                                                    }
                                                                                                    else
                                                                                                        CambiarEstado(_EstadoVuelta.Value, 1, _EstadoVuelta.Value);
                                                                                                    // The return state is used once and then cleared.
                                                                                                    _EstadoVuelta = null;
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            // When the call has to return to conversation, audio
                                                                                            // is reconnected and the FSK exchange is closed once
                                                                                            // that finishes. The flag is cleared so this happens
                                                                                            // once.
                                                                                            _Audio = true;
                                                                                            // The audio connect request is sent straight away.
                                                                                            _CommTerminal.EnviarPeticion(new PeticionControlAudio(ControlAudio.Conectar, 1));
                                                                                            // This flag marks that FSK should end when audio
                                                                                            // finishes.
                                                                                            _FinFSKAlTerminar = true;
                                                                                            // The wait for the audio reply falls back to
                                                                                            // FINPROTOCONV on timeout.
                                                                                            CambiarEstado(EstadoDescarga.TXCONECTARAUDIO, 5, EstadoDescarga.FINPROTOCONV);
                                                                                            // The flag is cleared after one use.
                                                                                            _VolverAConv = false;
                                                                                        }
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        // An action reply that arrives during remote
                                                                                        // programming is treated as the acknowledgement of
                                                                                        // the first job in the block.
                                                                                        if (_EstadoDescarga == EstadoDescarga.RXTRAMATP)
                                                                                        {
                                                                                            // The retries are reset.
                                                                                            _NReintentos = 0;
                                                                                            // Only the first job is acknowledged, and only when
                                                                                            // the list is not empty.
                                                                                            if (_TeleprogsActuales.Count > 0) _TeleprogsActuales[0].Estado = global::PAComun.ServicioTelefonia.EstadoTeleprogramacion.FinalizadaOK;
                                                                                            // The next block is loaded.
                                                                                            DarBloqueTeleprogs(null);
                                                                                            // An empty block ends the session.
                                                                                            if (_TeleprogsActuales.Count == 0)
                                                                                            {
                                                                                                // The end reason is requested.
                                                                                                CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                // The next block is sent.
                                                                                                CambiarEstado(EstadoDescarga.TXTRAMATP, 5, EstadoDescarga.TXTRAMATP);
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                                else
                                                                                    if (respuesta is RespuestaTablaAccesos)
                                                                                    {
                                                                                        // Access table replies go to the attention-table
                                                                                        // handlers only in the RXTRAMAATENCION state. In
                                                                                        // every other state they go to the general access
                                                                                        // handlers.
                                                                                        if (_EstadoDescarga == EstadoDescarga.RXTRAMAATENCION)
                                                                                            AccesosRespuestaOperacionTablaAtencion(respuesta as RespuestaTablaAccesos);
                                                                                        else
                                                                                            AccesosRespuestaOperacionTabla(respuesta as RespuestaTablaAccesos);
                                                                                    }
                                                                                    else if (respuesta is RespuestaEscribirElementoAccesos)
                                                                                    {
                                                                                        // The state decides between the attention handler
                                                                                        // and the general handler.
                                                                                        if (_EstadoDescarga == EstadoDescarga.RXTRAMAATENCION)
                                                                                            AccesosRespuestaEscribirElementoAtencion(respuesta as RespuestaEscribirElementoAccesos);
                                                                                        else
                                                                                            AccesosRespuestaEscribirElemento(respuesta as RespuestaEscribirElementoAccesos);
                                                                                    }
                                                                                    else if (respuesta is RespuestaActivarCodificacionOnline)
                                                                                    {
                                                                                        // There is no dependence on the current state: this
                                                                                        // reply always moves to the online coding wait and
                                                                                        // ends with FINALIZAR.
                                                                                        CambiarEstado(EstadoDescarga.RXACTIVARCODIFICACIONONLINE, 5, EstadoDescarga.FINALIZAR);
                                                                                    }
                                                                                    else if (respuesta is RespuestaConsultarDato)
                                                                                    {
                                                                                        // The data query answer is passed to the requester,
                                                                                        // and then the call ends.
                                                                                        RespuestaConsultarDato rp = respuesta as RespuestaConsultarDato;
                                                                                        // The answer event is built.
                                                                                        ServicioTelefonia.RespuestaDatoTerminal ev = new global::PAComun.ServicioTelefonia.RespuestaDatoTerminal();
                                                                                        // The answer is tied to the query through its GUID,
                                                                                        // and the query is cleared afterwards, so a second
                                                                                        // reply would find _ConsultaDatos null.
                                                                                        ev.Referencia = _ConsultaDatos.GUID;
                                                                                        // Any non-zero Correcto counts as acknowledged.
                                                                                        if (rp.Correcto != 0)
                                                                                        {
                                                                                            // A non-zero Correcto means Acked.
                                                                                            ev.Respuesta = global::PAComun.ServicioTelefonia.RespuestaDatoTerminal.TipoRespuesta.Acked;
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            // Zero means NotAcked.
                                                                                            ev.Respuesta = global::PAComun.ServicioTelefonia.RespuestaDatoTerminal.TipoRespuesta.NotAcked;
                                                                                        }
                                                                                        // The result is sent as an int.
                                                                                        ev.Valor = (int)rp.Resultado;
                                                                                        // The answer is sent to the server.
                                                                                        _ControlLineas.Servicio.Servidor.EnviarEvento((PGServicio)_ControlLineas.Servicio, ev);
                                                                                        // The query is cleared.
                                                                                        _ConsultaDatos = null;
                                                                                        // The end reason is requested.
                                                                                        CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                                                                                    }
                                                                                    else if (respuesta is RespuestaAlarmaRemota)
                                                                                    {
                                                                                        // Audio is flagged before the direct call, so that
                                                                                        // the call is handled as a voice call.
                                                                                        _Audio = true;
                                                                                        // The retries are reset.
                                                                                        _NReintentos = 0;
                                                                                        // The remote alarm is answered by waiting 10 seconds
                                                                                        // for the direct call, and ERRORLLAMADA is used when
                                                                                        // it does not arrive.
                                                                                        CambiarEstado(EstadoDescarga.ESPERANDOLLAMADADIRECTA, 10, EstadoDescarga.ERRORLLAMADA);
                                                                                    }
            }
            catch (Exception ex)
            {
                // The exception is logged and the reply is dropped.
                PGLog.LogError("Error en procesando respuesta", ex);
            }
        }
        
        #endregion
    }
}
