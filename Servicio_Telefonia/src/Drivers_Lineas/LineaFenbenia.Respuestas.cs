/*
 * Reacts to each reply frame the terminal sends during a call and drives the download state
 * machine from it. OnRespuestaRecibida picks a branch by the reply's runtime type, checks
 * _EstadoDescarga, updates per-call fields, and usually ends with CambiarEstado, which names the
 * next state, a delay and the state given last. The cause frame comes first and fills the fields
 * that later replies read: _Telefono, _VersionTerminal, _FueraDeHora, _PruebasPendientes,
 * _ModoHospital and _CIUMal. Events, tests, remote-programming results, firmware, overlay and
 * dataflash frames, peripheral lists and UCR state then each advance counters such as
 * _EventosPendientes, _PosicionFW or the _TeleprogsActuales block. When a terminal's stored
 * configuration is rewritten, its CambioConfiguracion flag is read first and, if a state row
 * exists, written back afterwards from a new data context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Reflection;
using BD;
using PGNucleo;
using PAComun;
using PAComun.ServicioAlarmas;
using System.Xml.Schema;
using PAComun.Clases;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales;
using PAComun.ConfiguracionRecursosXML;
using System.Linq.Expressions;
using System.Data.SqlClient;
using ConfiguracionRecursosXML = PAComun.ConfiguracionRecursosXML;

namespace Servicio_Telefonia.Drivers_Lineas
{
    internal partial class LineaFenbenia : LineaLogGenerico, Protocolo.IFSK, IProgramacion, IAccion, IAlarmaOnline
    {
        /// <summary>
        /// Handles one reply from the terminal. Each reply type acts only when the download state
        /// machine is in the matching RX state, except where a branch says otherwise. Replies that
        /// arrive in any other state are ignored, so a late or repeated frame cannot move the call
        /// forward. Every exception is logged and swallowed here, so a failing reply leaves the
        /// state unchanged and recovery is left to the state timers set by CambiarEstado.
        /// </summary>
        public void OnRespuestaRecibida(Protocolo.Respuesta respuesta)
        {
            try
            {
                // Branches are tested in order by runtime type, and only the first match runs. A
                // reply type with no branch here is dropped with no log entry and no state change.
                if (respuesta is Protocolo.RespuestaCausa)
                {
                    // Cause frame: identifies the calling terminal and sets the per-call flags.
                    // Every later step in the call depends on these flags.
                    if (_EstadoDescarga == EstadoDescarga.RXCAUSA)
                    {
                        // One context serves the whole cause frame. ProcesarEvento, the card
                        // lookups and the last-download update that follows the try all use it.
                        // The SubmitChanges in that update therefore also writes any other changes
                        // tracked in this context.
                        BDDataContext bd = new BDDataContext();

                        // The type test above means this cast never yields null.
                        Protocolo.RespuestaCausa causa = respuesta as Protocolo.RespuestaCausa;
                        // Declared outside the try so that the last-download update after the
                        // catch can still read it. It stays null when no terminal matches the
                        // caller.
                        REC_Recurso terminal = null;
                        try
                        {
                            // Starts as the number the line was called from. It is replaced by the
                            // configured phone only when the terminal is found by serial or by
                            // CIU, not when the phone lookup succeeds.
                            string extension = _Telefono;

                            // Taken before _Telefono is overwritten with the resolved extension
                            // near the end of this block, so UltimoTelefono keeps the line's own
                            // number.
                            UltimoTelefono = _Telefono;

                            // Kept in a field because the bulk-download card check and the
                            // online-encoding decision compare it with 265 after this frame has
                            // been handled.
                            _VersionTerminal = causa.VersionTerminal;

                            Log("RXCAUSA: buscando la lista de terminales");
                            // Only resources of types -5 and -26 that have a configuration are
                            // candidates for the caller.
                            List<REC_Recurso> lTerminal = bd.REC_Recursos.Where(x => (x.IDTipoRecurso == -5 || x.IDTipoRecurso == -26) && x.Configuracion != null).ToList();

                            Log("RXCAUSA: Buscando el temrinal por extensión");
                            // Lookup order: by configured phone number, then by serial number,
                            // then by the terminal ID (CIU) taken as a phone number. The first
                            // match wins.
                            terminal = ATControlLineas.BuscarTerminalPorCampo(lTerminal, "Telefono", extension);

                            // The phone lookup failed. The two fallbacks below run only in this
                            // case, so a terminal found by phone keeps the line's extension
                            // unchanged.
                            if (terminal == null)
                            {
                                Log("RXCAUSA: Buscando el terminal por nSerie");
                                // Stored serials that are not numeric are skipped instead of
                                // aborting the search.
                                terminal = lTerminal.FirstOrDefault(delegate (REC_Recurso x) { try { return UInt32.Parse(x.NSerie) == causa.NumSerie; } catch { return false; } });

                                if (terminal == null)
                                {
                                    Log("RXCAUSA: Buscando el terminal por CIU");
                                    terminal = ATControlLineas.BuscarTerminalPorCampo(lTerminal, "Telefono", causa.IDTerminal.ToString());
                                }
                                if (terminal != null)
                                {
                                    Log("RXCAUSA: Extension = telefono del terminal");
                                    // When the terminal was found by serial or CIU, the configured
                                    // phone replaces the line's extension, so all later records
                                    // use the terminal's own number.
                                    extension = ATControlLineas.GetCampoConfig(terminal, "Telefono");
                                }
                            }
                            // An unknown caller is recorded as an incident in its own context,
                            // committed before the throw. The outer catch then aborts the call
                            // with motive Abortada.
                            if (terminal == null)
                            {
                                using (BDDataContext bd2 = new BDDataContext())
                                {
                                    // Incident type -3 is created with no resource (the null
                                    // argument). Its text is the localized extension label, a
                                    // space and the extension that was searched for.
                                    bd2.REC_CrearNuevaIncidencia(DateTime.Now, null, -3, $"{Properties.Resources.LineaFenbenia_Extension} {extension}");
                                    bd2.SubmitChanges();
                                }
                                // Throwing here skips every flag update below. _FlagsCausa,
                                // _ModeloTerminal and the other per-call fields keep whatever
                                // values they held before this frame.
                                throw new Exception($"Llamada desde un terminal desconocido, extensión {extension}");
                            }

                            // Only this field copy outlives the handler. Every test in this block
                            // reads causa.Flags directly.
                            _FlagsCausa = causa.Flags;

                            // _FueraDeHora is only set true in this method. Once set, the paths
                            // that follow an empty download, deleted tests, deleted events or the
                            // last action choose TXPONERENHORA before the end motive.
                            if ((causa.Flags & Protocolo.FlagsCausa.FuerasDeHora) != 0)
                            {
                                _FueraDeHora = true;
                            }
                            // Stored as reported. Nothing in this method reads it again.
                            _ModeloTerminal = causa.ModeloTerminal;

                            // A cause frame with no events counts as an automatic check. The clock
                            // is then always set at the end of the call.
                            if (causa.Eventos.Count == 0)
                            {
                                _FueraDeHora = true;
                                // _EsAutochk is raised only here and is never lowered in this
                                // method.
                                _EsAutochk = true;
                            }

                            // A corrupted-program flag raises incident -13 in its own committed
                            // context but does not stop the call. Processing goes on with the next
                            // flag.
                            if ((causa.Flags & Protocolo.FlagsCausa.ErrProgram) != 0)
                            {
                                using (BDDataContext bd2 = new BDDataContext())
                                {
                                    bd2.REC_CrearNuevaIncidencia(DateTime.Now, null, -13, $"{Properties.Resources.LineaFenbenia_Extension} {extension}. {Properties.Resources.LineaFenbenia_DetectadaCorrupcionEnElProgramaDelTerminal}");
                                    bd2.SubmitChanges();
                                }
                            }

                            // These flags are latched for the rest of the call. They are only set
                            // true here, never cleared, so a value left from an earlier call on
                            // this line would persist.
                            if ((causa.Flags & Protocolo.FlagsCausa.LeerTodoAlAcabar) != 0)
                            {
                                // Only stored here. No branch of this method reads
                                // _LeerTodoAlAcabar.
                                _LeerTodoAlAcabar = true;
                            }

                            if ((causa.Flags & Protocolo.FlagsCausa.TX_Pruebas) != 0)
                            {
                                // Pending tests are the first thing checked after an empty event
                                // download or after events are deleted. The flag is cleared only
                                // when the terminal confirms that the tests were erased.
                                _PruebasPendientes = true;
                            }

                            if ((causa.Flags & Protocolo.FlagsCausa.RX_Overlay) != 0)
                            {
                                // The overlay refresh is requested before any event is processed.
                                // The same RX_Overlay bit also suppresses the teleupdate task in
                                // the last-download step.
                                _ControlLineas.ActualizarOverlay(terminal.ID);
                            }

                            // Each of the two programming-change flags sends its own check event
                            // to the server, naming the terminal with Estado true. Both events are
                            // sent when both flags are set in one frame.
                            if ((causa.Flags & Protocolo.FlagsCausa.CambioProgramacionTareas) != 0)
                            {
                                ComprobarCoherenciaTareasTerminal msg = new ComprobarCoherenciaTareasTerminal();
                                msg.IDTerminal = terminal.ID;
                                msg.Estado = true;
                                _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, msg);
                            }

                            if ((causa.Flags & Protocolo.FlagsCausa.CambioProgramacionPresencia) != 0)
                            {
                                ComprobarCoherenciaPresenciaTerminal msg = new ComprobarCoherenciaPresenciaTerminal();
                                msg.IDTerminal = terminal.ID;
                                msg.Estado = true;
                                _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, msg);
                            }

                            // Hospital mode is reset on every cause frame and then set only by the
                            // flag, so it always reflects the current terminal.
                            _ModoHospital = false;
                            if ((causa.Flags & Protocolo.FlagsCausa.ModoHospital) != 0)
                            {
                                _ModoHospital = true;
                            }

                            // With CIU checking enabled, a configured phone that differs from the
                            // CIU reported by the terminal marks the CIU as wrong. A wrong CIU
                            // later discards events instead of downloading them. A non-numeric
                            // configured phone is ignored and leaves the flag unchanged.
                            if (_ControlLineas.Servicio.MiConfiguracion.UsarCIUExtension)
                            {
                                // The explicit cast throws if the stored configuration is not a
                                // Terminal, and the catch of this block then aborts the call. A
                                // null configuration skips the check and leaves _CIUMal as it was.
                                ConfiguracionRecursosXML.Terminal conf = (ConfiguracionRecursosXML.Terminal)ExtensionBD.LeerConfiguracion(terminal);
                                if (conf != null)
                                {
                                    try
                                    {
                                        if (UInt32.Parse(conf.Telefono) != causa.IDTerminal)
                                        {
                                            // When the numbers match, this branch does not reset
                                            // _CIUMal. Only the branch for a disabled setting
                                            // writes false.
                                            _CIUMal = true;
                                        }
                                    }
                                    catch
                                    { }
                                }
                            }
                            else
                            {
                                // With the setting off the flag is forced false, so no events are
                                // discarded because of a CIU mismatch.
                                _CIUMal = false;
                            }

                            // From here on _Telefono holds the resolved extension. The bulk
                            // download, the test registration and the peripheral and UCR replies
                            // pass it on or look the terminal up through it.
                            _Telefono = extension;

                            // This first clock reading is replaced when RXFECHA re-reads the clock
                            // before a bulk download.
                            _HoraTerminal = causa.FechaTerminal;

                            // Starts false and becomes true only if ProcesarEvento returns true
                            // for at least one event of this frame.
                            bool hayEventos = false;
                            // Offset between the server clock and the terminal clock at the start
                            // of the call. It is added to each event date that is not flagged as
                            // optimal time. Example: the terminal reports 10:00:00 while the
                            // server reads 10:00:30, so 30 s is added to every event.
                            TimeSpan horaDif = DateTime.Now - _HoraTerminal;
                            // Negative when the terminal clock is ahead of the server, so
                            // AddSeconds then moves the events back. Example: terminal at 10:00:20
                            // and server at 10:00:05 gives -15.
                            double segundos = horaDif.TotalSeconds;
                            // ReqConf reaches ProcesarEvento only from this cause frame. The
                            // deferred processing after a bulk download always passes false.
                            bool reqConf = (causa.Flags & Protocolo.FlagsCausa.ReqConf) != 0;

                            // Defaults to rejected. Card handling and event processing may change
                            // it through ref.
                            _Motivo = Protocolo.MotivoFinalizacion.Rechazada;

                            // Local to this frame. The bulk download uses the _HayTarjeta field
                            // instead, and the two never share a value.
                            bool hayTarjeta = false;

                            // Index of the current event within causa.Eventos, used to tell
                            // whether it is the last one.
                            int nEvento = 0;
                            foreach (Protocolo.Evento e in causa.Eventos)
                            {
                                //Utilizamos óptimo en vez de horario de verano, ya que el terminal manda sus eventos con la hora que tenia antes de apagarse (modificada por DST) y en su posterior 
                                //encendido ya habia cambiado el DST, por tanto hay discordancia horaria y se ha de utilizar óptimo como referencia
                                if ((e.Flags & Protocolo.FlagsEvento.HeraDstOptimo) == 0)
                                {
                                    // Moves the terminal timestamp onto the server clock. It is
                                    // then capped at the server's current time, so a corrected
                                    // event is never dated in the future.
                                    e.Fecha = e.Fecha.AddSeconds(segundos);
                                    // The cap also absorbs a terminal clock that runs ahead of the
                                    // server, because that gives a negative offset plus rounding.
                                    if (e.Fecha > DateTime.Now) e.Fecha = DateTime.Now;
                                }
                                // Cause-frame events are processed immediately, whereas
                                // bulk-downloaded events wait for the terminal to confirm
                                // deletion. hayEventos is true if any of them asks to continue.
                                hayEventos = ProcesarEvento(e.Origen, e.Flags, e.DatosEvento, e.Fecha, extension, bd, true, false, reqConf) || hayEventos;

                                //Tarjeta del último evento
                                if (e.Origen == Protocolo.Origen.TarjetaHabitacion && nEvento == causa.Eventos.Count - 1 && causa.VersionTerminal >= 265 && _ControlLineas.Servicio.MiConfiguracion.SegundosCodificacionTarjeta != 0)
                                {
                                    // Starts pessimistic. Until the server answers the
                                    // pending-action query, the later encoding step treats the
                                    // card as failed and does nothing.
                                    _RespuestaCodificacion = PAComun.ServicioAlarmas.RespuestaConsultaTarjeta.ResultadoConsulta.Fallo;

                                    // In hospital mode the card is accepted only when the
                                    // additional bit in byte 7 of the event data is clear.
                                    // Otherwise the same byte 5 and 6 rule as residence mode
                                    // applies.
                                    if (_ModoHospital)
                                    {
                                        // Indexes 5, 6 and 7 of DatosEvento are read directly, so
                                        // a room-card event is expected to carry at least 8 data
                                        // bytes.
                                        if (((e.DatosEvento[5] == 0 && e.DatosEvento[6] == 0) || (e.DatosEvento[6] & 9) != 0)
                                                        && (e.DatosEvento[7] & 128) != 128)
                                        {
                                            // Raised before the lookups and lowered again below if
                                            // the person or the room is missing, so it ends true
                                            // only when a query was actually sent.
                                            hayTarjeta = true;
                                            // OrigenTarjeta is built from the full event data.
                                            // Only its Codigo is used, as the tag to look the
                                            // person up by.
                                            Protocolo.OrigenTarjeta origenTarjeta = new Protocolo.OrigenTarjeta(e.DatosEvento);
                                            // The lookup receives _Motivo by ref, so it can change
                                            // how the call ends even when no person is found.
                                            PAC_Persona persona = DarPersonaPorTag(extension, origenTarjeta.Codigo, bd, false, ref _Motivo);

                                            // The room is resolved from the extension, not from
                                            // the card.
                                            PLA_Zona zona = DarHabitacion(extension, bd);
                                            if (persona != null && zona != null)
                                            {
                                                // Kept for the VacioCodificable answer after a bulk
                                                // download, where PuedeCodificarTareas decides by
                                                // this person.
                                                _IDPersonaTarjeta = persona.ID;
                                                // The query carries the room, the person and the
                                                // event date after the clock correction above.
                                                ConsultarAccionPendienteTarjeta cons = new ConsultarAccionPendienteTarjeta();
                                                cons.IDZona = zona.ID;
                                                cons.Fecha = e.Fecha;
                                                cons.IDPersona = persona.ID;

                                                // Remembers the GUID of this query so that only the
                                                // matching answer from the server is taken as the
                                                // card result.
                                                _ConsultaEsperada = cons.GUID;

                                                // This method never reads the server's reply to the
                                                // query. It only checks _RespuestaCodificacion after
                                                // events have been deleted in a bulk download.
                                                _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, cons);
                                            }
                                            else
                                            {
                                                // Without both a person and a room no query is sent,
                                                // so the call must not wait for a card answer.
                                                hayTarjeta = false;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Residence mode accepts the card when bytes 5 and 6 are
                                        // both zero, or when byte 6 has bit 0 or bit 3 set (mask
                                        // 9). Example: byte 5 = 4 and byte 6 = 8 passes through
                                        // the mask, while byte 5 = 4 and byte 6 = 2 fails both
                                        // tests.
                                        if (((e.DatosEvento[5] == 0 && e.DatosEvento[6] == 0) || (e.DatosEvento[6] & 9) != 0))
                                        {
                                            hayTarjeta = true;
                                            Protocolo.OrigenTarjeta origenTarjeta = new Protocolo.OrigenTarjeta(e.DatosEvento);
                                            PAC_Persona persona = DarPersonaPorTag(extension, origenTarjeta.Codigo, bd, false, ref _Motivo);

                                            PLA_Zona zona = DarHabitacion(extension, bd);
                                            if (persona != null && zona != null)
                                            {
                                                _IDPersonaTarjeta = persona.ID;
                                                ConsultarAccionPendienteTarjeta cons = new ConsultarAccionPendienteTarjeta();
                                                cons.IDZona = zona.ID;
                                                cons.Fecha = e.Fecha;
                                                cons.IDPersona = persona.ID;

                                                _ConsultaEsperada = cons.GUID;

                                                _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, cons);

                                            }
                                            else
                                            {
                                                hayTarjeta = false;
                                            }
                                        }
                                    }
                                }

                                // nEvento counts every event, card or not, so the "last event"
                                // test compares against the total count.
                                nEvento++;

                            }

                            // When the only thing in the call is a recognised card, the line waits
                            // _TamanyoDelayTarjeta for the server's card answer instead of
                            // finishing at once.
                            if (!hayEventos && hayTarjeta)
                            {
                                // The last state passed here is FINALIZAR, not COLGAR as in the
                                // other exits. When hayEventos is true, neither this branch nor
                                // the next runs and the handler leaves _EstadoDescarga unchanged.
                                // A frame with no events whose motive became Abortada is left
                                // unchanged the same way.
                                CambiarEstado(EstadoDescarga.DELAY, _TamanyoDelayTarjeta, EstadoDescarga.FINALIZAR);
                            }
                            else if (!hayEventos && _Motivo != Protocolo.MotivoFinalizacion.Abortada)
                            {
                                // An empty cause frame from firmware 258 or later is an automatic
                                // check. Peripherals/UCR state are asked for at most once every 24
                                // hours, measured from the last recorded download. A terminal with
                                // no download record simply finishes.
                                if (causa.Eventos.Count == 0 && causa.VersionTerminal >= 258)
                                {
                                    // Read before the last-download update further down rewrites
                                    // the date, so the 24-hour test measures from the previous
                                    // call and not from this one.
                                    SAT_TerminalUltimaDescarga ultimaConexion = bd.SAT_TerminalUltimaDescargas.FirstOrDefault(x => x.IDRecurso == terminal.ID);
                                    if (ultimaConexion != null)
                                    {
                                        TimeSpan periodo = DateTime.Now - ultimaConexion.FechaUltimaDescarga;
                                        // Example: last download yesterday at 09:00 and a check
                                        // today at 10:00 gives 25 h, so UCR status is requested. A
                                        // check at 08:00 gives 23 h, so the call just finishes.
                                        if (periodo.TotalHours > 24)
                                        {
                                            // Asking for UCR status starts a chain: the UCR reply
                                            // always moves on to a peripheral request, and the
                                            // peripheral reply finishes the call.
                                            CambiarEstado(EstadoDescarga.TXVERUCR, _TamanyoDelayVerUCR, EstadoDescarga.COLGAR);
                                        }
                                        else
                                        {
                                            CambiarEstado(EstadoDescarga.FINALIZAR, _TamanyoDelayTerminar, EstadoDescarga.COLGAR);
                                        }
                                    }
                                    else
                                    {
                                        // No download record yet, so the call finishes now. The
                                        // update below creates the record, giving the next
                                        // automatic check a date to compare with.
                                        CambiarEstado(EstadoDescarga.FINALIZAR, _TamanyoDelayTerminar, EstadoDescarga.COLGAR);
                                    }
                                }
                                else
                                {
                                    // Either the frame had events that asked for nothing more, or
                                    // the firmware is older than 258. Both finish the call.
                                    CambiarEstado(EstadoDescarga.FINALIZAR, _TamanyoDelayTerminar, EstadoDescarga.COLGAR);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            PGLog.LogError("Error procesando comando de causa", e);

                            _Motivo = Protocolo.MotivoFinalizacion.Abortada;
                            // Any failure in cause handling ends the call with an aborted motive
                            // after _PausaTXMotivoFin.
                            CambiarEstado(EstadoDescarga.TXMOTIVOFIN, _PausaTXMotivoFin, EstadoDescarga.COLGAR);
                        }

                        // Actualizamos la fecha de la última descarga del terminal
                        try
                        {
                            // Runs even when the cause block above failed. If the terminal was not
                            // found, terminal is null here, the access throws, and it is logged as
                            // a date-update error.
                            SAT_TerminalUltimaDescarga ultimaConexion = bd.SAT_TerminalUltimaDescargas.FirstOrDefault(x => x.IDRecurso == terminal.ID);

                            // An existing row is updated in place, otherwise a new one is
                            // inserted. Later calls keep reusing the first row found for the
                            // terminal.
                            if (ultimaConexion != null)
                            {
                                ultimaConexion.FechaUltimaDescarga = DateTime.Now;
                            }
                            else
                            {
                                ultimaConexion = new SAT_TerminalUltimaDescarga();
                                ultimaConexion.IDRecurso = terminal.ID;
                                ultimaConexion.FechaUltimaDescarga = DateTime.Now;

                                bd.SAT_TerminalUltimaDescargas.InsertOnSubmit(ultimaConexion);
                            }

                            // Submitted through the shared context, so changes tracked in it
                            // earlier in this frame are written at the same time.
                            bd.SubmitChanges();

                            //Actualización de versión fw y número de serie en aplicaciones
                            ConfiguracionRecursosXML.Terminal configTerminal = ExtensionBD.LeerConfiguracion(terminal) as ConfiguracionRecursosXML.Terminal;
                            // Raised by a version, access or serial change. The configuration is
                            // written back only when this is true.
                            bool configTerminalCambia = false;
                            // Holds the CambioConfiguracion value from before the write, to be
                            // restored afterwards.
                            bool configTerminalEstadoCambia = false;
                            REC_EstadoConfiguracionRecurso estadoConfigTerminal = null;


                            // Only Fenbenia and NX0340 terminal configurations get the version,
                            // serial and access refresh. Other types are left untouched.
                            if (configTerminal != null)
                            {
                                /* ------FENBENIA-------- */
                                if (configTerminal.TipoTerminal == ConfiguracionRecursosXML.Terminal.TipoModeloTerminal.Fenbenia)
                                {
                                    // A Fenbenia terminal whose inner configuration is of another
                                    // type is left untouched.
                                    ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia conf = configTerminal.ConfiguracionTerminal as ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia;
                                    if (conf != null)
                                    {
                                        // The firmware version is packed as major in the high byte
                                        // and minor in the low byte of the low 16 bits. Example:
                                        // 0x0109 becomes "1.9". The minor part is not zero-padded,
                                        // unlike peripheral versions.
                                        string version = (((causa.VersionTerminal >> 8) & 0xff)) + "." + ((causa.VersionTerminal & 0xff));
                                        // Compared as text, so a stored version in another format,
                                        // such as "1.09", also counts as a change and is
                                        // overwritten with "1.9".
                                        if (conf.VersionFW != version)
                                        {
                                            conf.VersionFW = version;
                                            configTerminalCambia = true;
                                        }

                                        //Solo se busca la tarea si realmente se ha pedido que programe, de lo contrario se accedería a la base de datos en cada reconexión del terminal
                                        if ((causa.Flags & Protocolo.FlagsCausa.ProgramsDone) != 0 && _ControlLineas.Servicio.MiConfiguracion.TeleprogSoloAutochk == false)
                                        {
                                            // Programs are done and remote programming is not
                                            // limited to the automatic check, so any pending or
                                            // previous access set is discarded. Nothing is sent to
                                            // the terminal in this step.
                                            if (conf.ConfiguracionAccesos.AccesosAnterior != null || conf.ConfiguracionAccesos.AccesosAAplicar != null)
                                            {
                                                conf.ConfiguracionAccesos.AccesosAAplicar = null;
                                                conf.ConfiguracionAccesos.AccesosAnterior = null;
                                                conf.ConfiguracionAccesos.ProgAccesosPendiente = false;

                                                configTerminalCambia = true;
                                            }
                                        }

                                        // The serial number is stored as ten zero-padded digits.
                                        // Example: 12345 becomes "0000012345". Any other stored
                                        // format counts as a change and is rewritten.
                                        if (terminal.NSerie != causa.NumSerie.ToString("D10"))
                                        {
                                            terminal.NSerie = causa.NumSerie.ToString("D10");
                                            configTerminalCambia = true;
                                        }

                                        // CambioConfiguracion is captured before the write so it
                                        // can be restored afterwards.
                                        if (configTerminalCambia)
                                        {
                                            //Se guarda el valor anterior de CambioConfiguracion para conservarlo tras la descarga y no marcar un cambio de configuración innecesario
                                            estadoConfigTerminal = bd.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID);
                                            if (estadoConfigTerminal != null)
                                            {
                                                configTerminalEstadoCambia = estadoConfigTerminal.CambioConfiguracion;
                                            }

                                        }

                                        //Si el FlagsCausa mandado por el terminal trae un FLAG a 1 de la tarea telepeticion, mando la tarea
                                        if ((causa.Flags & Protocolo.FlagsCausa.Teleupdate) != 0 && (causa.Flags & Protocolo.FlagsCausa.RX_Overlay) == 0)
                                        {
                                            // Service 5 is looked up only when the frame asks for
                                            // a teleupdate and does not carry an overlay change.
                                            PGT_Servicio srv =
                                                bd.PGT_Servicios.FirstOrDefault(
                                                    x => x.ID == 5);

                                            if (srv != null)
                                            {
                                                // The explicit cast throws if service 5 holds
                                                // another configuration type. The catch of this
                                                // block then logs it as a date-update error, and the
                                                // writes below are skipped.
                                                PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.ConfiguracionServicio.ConfiguracionServicioAlarmasResidenciales confServicio = (PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.ConfiguracionServicio.ConfiguracionServicioAlarmasResidenciales)ExtensionBD.LeerConfiguracion(srv);
                                                if (confServicio != null)
                                                {
                                                    // Queued with an empty value, whether or not the
                                                    // terminal's configuration changed.
                                                    if (confServicio.ProgramarPermisosTarjetas) _ControlLineas.Teleprogramar(terminal.ID, 9006, "");
                                                }
                                            }
                                        }
                                    }
                                }
                                /* ------NX0340-------- */
                                else if (configTerminal.TipoTerminal == ConfiguracionRecursosXML.Terminal.TipoModeloTerminal.NX0340)
                                {
                                    // The NX0340 branch repeats the version, access and serial
                                    // steps of the Fenbenia branch but has no teleupdate step.
                                    ConfiguracionRecursosXML.ConfiguracionNX0340 conf = configTerminal.ConfiguracionTerminal as ConfiguracionRecursosXML.ConfiguracionNX0340;
                                    if (conf != null)
                                    {
                                        string version = (((causa.VersionTerminal >> 8) & 0xff)) + "." + ((causa.VersionTerminal & 0xff));
                                        if (conf.VersionFW != version)
                                        {
                                            conf.VersionFW = version;
                                            configTerminalCambia = true;
                                        }

                                        if ((causa.Flags & Protocolo.FlagsCausa.ProgramsDone) != 0 && _ControlLineas.Servicio.MiConfiguracion.TeleprogSoloAutochk == false)
                                        {
                                            if (conf.ConfiguracionAccesos.AccesosAnterior != null || conf.ConfiguracionAccesos.AccesosAAplicar != null)
                                            {
                                                conf.ConfiguracionAccesos.AccesosAAplicar = null;
                                                conf.ConfiguracionAccesos.AccesosAnterior = null;
                                                conf.ConfiguracionAccesos.ProgAccesosPendiente = false;

                                                configTerminalCambia = true;
                                            }
                                        }

                                        if (terminal.NSerie != causa.NumSerie.ToString("D10"))
                                        {
                                            terminal.NSerie = causa.NumSerie.ToString("D10");
                                            configTerminalCambia = true;
                                        }

                                        if (configTerminalCambia)
                                        {

                                            estadoConfigTerminal = bd.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID);
                                            if (estadoConfigTerminal != null)
                                            {
                                                configTerminalEstadoCambia = estadoConfigTerminal.CambioConfiguracion;
                                            }

                                        }

                                    }
                                }

                                // Shared by both terminal types. Nothing is written unless one of
                                // their checks changed something.
                                if (configTerminalCambia)
                                {
                                    // The serial number lives on the resource entity itself, so
                                    // this SubmitChanges writes it together with the
                                    // configuration.
                                    ExtensionBD.EscribirConfiguracion(terminal, configTerminal);
                                    bd.SubmitChanges();

                                    // A terminal without a state row still gets its configuration
                                    // written, but nothing is restored.
                                    if (estadoConfigTerminal != null)
                                    {

                                        using (BD.BDDataContext bd2 = new BD.BDDataContext())
                                        {
                                            // Re-read in the new context because the first one has
                                            // already submitted.
                                            estadoConfigTerminal = bd2.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID);

                                            // Writes back the CambioConfiguracion value read
                                            // before the configuration was saved, in a fresh
                                            // context. The download then does not leave the
                                            // terminal marked as changed just because version or
                                            // serial were refreshed. The value is assigned negated
                                            // and then restored, and the restored value is the one
                                            // submitted.
                                            estadoConfigTerminal.CambioConfiguracion = !configTerminalEstadoCambia;
                                            estadoConfigTerminal.CambioConfiguracion = configTerminalEstadoCambia;

                                            bd2.SubmitChanges();
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Also catches the failure when terminal is null because no terminal
                            // matched the caller, so an unknown caller never gets a download date
                            // or a version update.
                            PGLog.LogError("Error actualizando fecha descarga", e);
                        }
                    }
                }
                else if (respuesta is Protocolo.RespuestaDatosTerminal)
                {
                    // Dataflash download: the terminal first reports its geometry. The image must
                    // fit in pages × page size, or every current task fails.
                    if (_EstadoDescarga == EstadoDescarga.RXTIPODF)
                    {
                        Protocolo.RespuestaDatosTerminal datos = respuesta as Protocolo.RespuestaDatosTerminal;
                        // The geometry is kept for the whole dataflash upload: pages and page size
                        // for the fit test, and erase size for optimisation and for resume points.
                        _DFPages = datos.DFPaginas;
                        _DFPageSize = datos.DFPageSize;
                        _DFEraseSize = datos.DFEraseSize;
                        // _AccumDF counts bytes written since the last saved resume point, and
                        // _UltimaEscrituraDF the size of the frame in flight. Both start at zero
                        // for a new upload.
                        _AccumDF = 0;
                        _UltimaEscrituraDF = 0;
                        _NReintentos = 0;

                        // Example: 2048 pages of 264 bytes hold 540672 bytes, so a larger image is
                        // rejected before anything is written.
                        if (_DFPages * _DFPageSize < _Firmware.Length)
                        {
                            // Every current task is marked failed, not only the first, while
                            // holding a lock on the list itself.
                            lock (_TeleprogsActuales)
                            {
                                foreach (ATControlLineas.Teleprogramacion t in _TeleprogsActuales)
                                {
                                    t.Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Error;
                                    t.TextoError = "Dataflash incompatible con el terminal seleccionado";
                                }
                            }

                            // A separate context is opened just for this incident.
                            BDDataContext bd = new BDDataContext();

                            // The incident is attributed to the first task's extension. The error
                            // text is the one set just above.
                            bd.REC_CrearNuevaIncidencia(DateTime.Now, DarIDTerminal(_TeleprogsActuales[0].Extension, bd), -10, _TeleprogsActuales[0].TextoError);
                            bd.SubmitChanges();

                            // The end motive follows at once, and no dataflash frame is sent.
                            CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                        }
                        else
                        {
                            // The image is optimised for the erase-block size before the first
                            // frame is sent.
                            _Firmware = OptimizarDataflash(_Firmware, _DFEraseSize);

                            // The first dataflash frame is sent next. _PosicionFW is not reset in
                            // this branch.
                            CambiarEstado(EstadoDescarga.TXTRAMADF, 5, EstadoDescarga.TXTRAMADF);
                        }
                    }
                }
                else if (respuesta is Protocolo.RespuestaFinalizarLlamada)
                {
                    // The end-of-call reply always stops transmission. Only in RXMOTIVOFIN does it
                    // also lead to hanging up after the finish delay.
                    _CommTerminal.FinalizarTransmision();

                    if (_EstadoDescarga == EstadoDescarga.RXMOTIVOFIN)
                    {
                        // The hang-up comes after the finish delay spent in DELAY.
                        CambiarEstado(EstadoDescarga.DELAY, _TamanyoDelayTerminar, EstadoDescarga.COLGAR);
                    }
                }
                else if (respuesta is Protocolo.RespuestaControlAudio)
                {
                    // An audio-control reply during audio connection ends the FSK protocol and
                    // moves to conversation.
                    if (_EstadoDescarga == EstadoDescarga.TXCONECTARAUDIO || _EstadoDescarga == EstadoDescarga.RXCONECTARAUDIO)
                    {
                        // Transmission ends and audio TX is switched off before the pause that
                        // leads out of the FSK protocol.
                        _NReintentos = 0;

                        _CommTerminal.FinalizarTransmision();
                        SetTXAudio(false);
                        CambiarEstado(EstadoDescarga.FINPROTOCONV, _PausaFinProtoConv, EstadoDescarga.FINPROTOCONV);
                    }
                    else if (_EstadoDescarga == EstadoDescarga.RXACEPTARYCOLGAR)
                    {
                        // In RXACEPTARYCOLGAR the audio reply leads to sending the end motive
                        // rather than to conversation.
                        _NReintentos = 0;

                        CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                    }
                    else
                    {
                        // In any other state the reply only ends transmission, and the state stays
                        // as it was.
                        _CommTerminal.FinalizarTransmision();
                    }
                }
                else if (respuesta is Protocolo.RespuestaNumEventos)
                {
                    // RespuestaNumEventos also acknowledges the start of remote programming,
                    // access and attention table transfers. In those states its count is ignored
                    // and the frame counter restarts.
                    if (_EstadoDescarga == EstadoDescarga.RXTRAMATP)
                    {
                        // Each table transfer restarts its frame counter when the terminal
                        // acknowledges the start of that table.
                        CambiarEstado(EstadoDescarga.TXTRAMATP, 5, EstadoDescarga.TXTRAMATP);
                        _NumTramasEnviadas = 0;
                    }
                    else if (_EstadoDescarga == EstadoDescarga.RXTRAMAACCESOS)
                    {
                        CambiarEstado(EstadoDescarga.TXTRAMAACCESOS, 5, EstadoDescarga.TXTRAMAACCESOS);
                        _NumTramasEnviadas = 0;
                    }
                    else if (_EstadoDescarga == EstadoDescarga.RXTRAMAATENCION)
                    {
                        CambiarEstado(EstadoDescarga.TXTRAMAATENCION, 5, EstadoDescarga.TXTRAMAATENCION);
                        _NumTramasEnviadas = 0;
                    }
                    else
                    {
                        Protocolo.RespuestaNumEventos numEventos = respuesta as Protocolo.RespuestaNumEventos;

                        // Outside RXNUMEVENTOS and the three table states, this reply is ignored.
                        if (_EstadoDescarga == EstadoDescarga.RXNUMEVENTOS)
                        {
                            // The card flag is reset before each bulk download. It is set again
                            // only if the last downloaded event is a valid card.
                            _HayTarjeta = false;
                            // Priority after an empty download: tests, then queued actions, then
                            // the clock, then the end motive. The same order is used after
                            // deleting events.
                            if (numEventos.NumEventos == 0)
                            {
                                // _NReintentos is cleared as each step succeeds, so the count
                                // refers to the step now starting.
                                _NReintentos = 0;

                                if (_PruebasPendientes)
                                {
                                    CambiarEstado(EstadoDescarga.TXNUMPRUEBAS, 5, EstadoDescarga.TXNUMPRUEBAS);
                                }
                                else if (_AccionesATX.Count != 0)
                                {
                                    CambiarEstado(EstadoDescarga.TXACCION, 5, EstadoDescarga.TXACCION);
                                }
                                else if (_FueraDeHora)
                                {
                                    CambiarEstado(EstadoDescarga.TXPONERENHORA, 5, EstadoDescarga.TXPONERENHORA);
                                }
                                else
                                {
                                    CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                                }
                            }
                            else if (!_CIUMal)
                            {
                                // A bulk download starts at event 0 with the reported count
                                // pending. TXFECHA comes first, so the terminal clock is read
                                // again before any batch is requested.
                                _EventoActual = 0;
                                _EventosPendientes = numEventos.NumEventos;
                                _NReintentos = 0;
                                CambiarEstado(EstadoDescarga.TXFECHA, 5, EstadoDescarga.TXFECHA);
                            }
                            else
                            {
                                // With a wrong CIU nothing is downloaded, and no downloaded event
                                // is added to the pending list, so the deletion confirmation has
                                // nothing new to process.
                                _EventoActual = numEventos.NumEventos;
                                _EventosPendientes = 0;
                                _NReintentos = 0;
                                CambiarEstado(EstadoDescarga.TXBORRAREVENTOS, 5, EstadoDescarga.TXBORRAREVENTOS);
                            }
                        }
                    }
                }
                else if (respuesta is Protocolo.RespuestaNumPruebas)
                {
                    Protocolo.RespuestaNumPruebas numPruebas = respuesta as Protocolo.RespuestaNumPruebas;

                    // Tests are counted only in RXNUMPRUEBAS. Tests are not offered again when
                    // choosing the next step, since they are the step just done.
                    if (_EstadoDescarga == EstadoDescarga.RXNUMPRUEBAS)
                    {
                        // No tests to read: the same order as after events, minus tests, so
                        // actions, then clock, then end.
                        if (numPruebas.NumPruebas == 0)
                        {
                            _NReintentos = 0;

                            if (_AccionesATX.Count != 0)
                            {
                                CambiarEstado(EstadoDescarga.TXACCION, 5, EstadoDescarga.TXACCION);
                            }
                            else if (_FueraDeHora)
                            {
                                CambiarEstado(EstadoDescarga.TXPONERENHORA, 5, EstadoDescarga.TXPONERENHORA);
                            }
                            else
                            {
                                CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                            }
                        }
                        else
                        {
                            // The test download reuses the event counters _EventoActual and
                            // _EventosPendientes, so they no longer describe events here.
                            _EventoActual = 0;
                            _EventosPendientes = numPruebas.NumPruebas;
                            _NReintentos = 0;
                            CambiarEstado(EstadoDescarga.TXPETICIONPRUEBAS, 5, EstadoDescarga.TXPETICIONPRUEBAS);
                        }
                    }
                }
                else if (respuesta is Protocolo.RespuestaDescargaPruebas)
                {
                    Protocolo.RespuestaDescargaPruebas eventos = respuesta as Protocolo.RespuestaDescargaPruebas;

                    if (_EstadoDescarga == EstadoDescarga.RXPETICIONPRUEBAS)
                    {
                        foreach (Protocolo.Evento t in eventos.Pruebas)
                        {
                            // Tests are registered as they arrive and are not held back until the
                            // terminal confirms deletion.
                            RegistrarPrueba(t, _Telefono, _HoraTerminal, ref _Motivo);
                        }

                        // The counters advance by the number received in this frame. The terminal
                        // sends tests in batches until none remain.
                        _EventoActual += eventos.Pruebas.Count;
                        // Example: 7 tests pending and a batch of 4 leaves 3, so another request
                        // follows. A batch of 3 then leaves 0 and the tests are deleted.
                        _EventosPendientes -= eventos.Pruebas.Count;

                        // Zero pending ends the test download with a delete request. Otherwise the
                        // next batch is requested.
                        if (_EventosPendientes == 0)
                        {
                            _NReintentos = 0;

                            CambiarEstado(EstadoDescarga.TXBORRARPRUEBAS, 5, EstadoDescarga.TXBORRARPRUEBAS);
                        }
                        else
                        {
                            _NReintentos = 0;

                            CambiarEstado(EstadoDescarga.TXPETICIONPRUEBAS, 5, EstadoDescarga.TXPETICIONPRUEBAS);
                        }
                    }
                }

                else if (respuesta is Protocolo.RespuestaBorrarPruebas)
                {
                    if (_EstadoDescarga == EstadoDescarga.RXBORRARPRUEBAS)
                    {
                        _NReintentos = 0;
                        // Cleared only after the terminal confirms deletion, so tests are not
                        // requested twice in this call.
                        _PruebasPendientes = false;

                        if (_AccionesATX.Count != 0)
                        {
                            CambiarEstado(EstadoDescarga.TXACCION, 5, EstadoDescarga.TXACCION);
                        }
                        else if (_FueraDeHora)
                        {
                            CambiarEstado(EstadoDescarga.TXPONERENHORA, 5, EstadoDescarga.TXPONERENHORA);
                        }
                        else
                        {
                            CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                        }
                    }
                }
                else if (respuesta is Protocolo.RespuestaHora)
                {
                    Protocolo.RespuestaHora hora = respuesta as Protocolo.RespuestaHora;

                    // The terminal clock is re-read before the bulk download. This value is the
                    // reference for the offset applied to each event.
                    if (_EstadoDescarga == EstadoDescarga.RXFECHA)
                    {
                        _HoraTerminal = hora.Hora;
                        _NReintentos = 0;
                        // The first batch of events is requested next.
                        CambiarEstado(EstadoDescarga.TXPETICIONEVENTOS, 5, EstadoDescarga.TXPETICIONEVENTOS);
                    }
                }
                else if (respuesta is Protocolo.RespuestaDescargaEventos)
                {
                    Protocolo.RespuestaDescargaEventos eventos = respuesta as Protocolo.RespuestaDescargaEventos;

                    if (_EstadoDescarga == EstadoDescarga.RXPETICIONEVENTOS)
                    {
                        // The offset is recomputed from the clock read in RXFECHA, so it can
                        // differ from the one used for events in the cause frame.
                        TimeSpan horaDif = DateTime.Now - _HoraTerminal;
                        double segundos = horaDif.TotalSeconds;
                        int nEvento = 0;

                        foreach (Protocolo.Evento t in eventos.Eventos)
                        {
                            //Utilizamos óptimo en vez de horario de verano, ya que el terminal manda sus eventos con la hora que tenia antes de apagarse (modificada por DST) y en su posterior 
                            //encendido ya habia cambiado el DST, por tanto hay discordancia horaria y se ha de utilizar óptimo como referencia
                            if ((t.Flags & Protocolo.FlagsEvento.HeraDstOptimo) == 0)
                            {
                                t.Fecha = t.Fecha.AddSeconds(segundos);
                                if (t.Fecha > DateTime.Now) t.Fecha = DateTime.Now;
                            }

                            // Same card rule as the cause frame, applied only to the last event of
                            // the last batch. _EventosPendientes still holds the count before this
                            // batch is subtracted.
                            if (t.Origen == Protocolo.Origen.TarjetaHabitacion && nEvento == eventos.Eventos.Count - 1 && (_EventosPendientes - eventos.Eventos.Count) == 0 && _VersionTerminal >= 265 && _ControlLineas.Servicio.MiConfiguracion.SegundosCodificacionTarjeta > 0)
                            {
                                // Example of the last-batch test: 5 events pending and a batch of
                                // 5 gives 5 - 5 = 0, so only the fifth event of that batch (index
                                // 4) can start a card query.
                                _RespuestaCodificacion = PAComun.ServicioAlarmas.RespuestaConsultaTarjeta.ResultadoConsulta.Fallo;

                                if (_ModoHospital)
                                {
                                    // The same hospital rule as in the cause frame: byte 5 and 6
                                    // test, plus the top bit of byte 7 clear.
                                    if (((t.DatosEvento[5] == 0 && t.DatosEvento[6] == 0) || (t.DatosEvento[6] & 9) != 0)
                                                    && (t.DatosEvento[7] & 128) != 128)
                                    {
                                        // Each accepted card opens its own context for the person
                                        // and room lookups.
                                        BDDataContext bd = new BDDataContext();
                                        // In this branch the flag is raised before the lookups,
                                        // while the residence branch raises it only after the
                                        // query is sent. In both it ends true only when a query
                                        // was sent.
                                        _HayTarjeta = true;

                                        Protocolo.OrigenTarjeta origenTarjeta = new Protocolo.OrigenTarjeta(t.DatosEvento);
                                        // Uses _Telefono, the extension resolved in the cause
                                        // frame.
                                        PAC_Persona persona = DarPersonaPorTag(_Telefono, origenTarjeta.Codigo, bd, false, ref _Motivo);

                                        PLA_Zona zona = DarHabitacion(_Telefono, bd);
                                        if (persona != null && zona != null)
                                        {
                                            _IDPersonaTarjeta = persona.ID;
                                            ConsultarAccionPendienteTarjeta cons = new ConsultarAccionPendienteTarjeta();
                                            cons.IDZona = zona.ID;
                                            cons.Fecha = t.Fecha;
                                            cons.IDPersona = persona.ID;

                                            _ConsultaEsperada = cons.GUID;

                                            _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, cons);
                                        }
                                        else
                                        {
                                            _HayTarjeta = false;
                                        }
                                    }
                                }
                                else
                                {
                                    if (((t.DatosEvento[5] == 0 && t.DatosEvento[6] == 0) || (t.DatosEvento[6] & 9) != 0))
                                    {
                                        BDDataContext bd = new BDDataContext();

                                        Protocolo.OrigenTarjeta origenTarjeta = new Protocolo.OrigenTarjeta(t.DatosEvento);
                                        PAC_Persona persona = DarPersonaPorTag(_Telefono, origenTarjeta.Codigo, bd, false, ref _Motivo);

                                        PLA_Zona zona = DarHabitacion(_Telefono, bd);
                                        if (persona != null && zona != null)
                                        {
                                            _IDPersonaTarjeta = persona.ID;
                                            ConsultarAccionPendienteTarjeta cons = new ConsultarAccionPendienteTarjeta();
                                            cons.IDZona = zona.ID;
                                            cons.Fecha = t.Fecha;
                                            cons.IDPersona = persona.ID;

                                            _ConsultaEsperada = cons.GUID;

                                            _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, cons);
                                            _HayTarjeta = true;
                                        }
                                        else
                                        {
                                            _HayTarjeta = false;
                                        }
                                    }
                                }
                            }

                            // Events are queued and processed only after the terminal confirms
                            // deletion, in RespuestaBorrarEventos.
                            _ListaEventosPendientes.Add(t);
                            nEvento++;
                        }
                        // The counters move by the batch size. Example: 12 pending and a batch of
                        // 5 leaves 7, so another batch is requested.
                        _EventoActual += eventos.Eventos.Count;
                        _EventosPendientes -= eventos.Eventos.Count;

                        if (_EventosPendientes == 0)
                        {
                            _NReintentos = 0;

                            CambiarEstado(EstadoDescarga.TXBORRAREVENTOS, 5, EstadoDescarga.TXBORRAREVENTOS);
                        }
                        else
                        {
                            _NReintentos = 0;

                            CambiarEstado(EstadoDescarga.TXPETICIONEVENTOS, 5, EstadoDescarga.TXPETICIONEVENTOS);
                        }
                    }
                }

                else if (respuesta is Protocolo.RespuestaBorrarEventos)
                {
                    // Queued events are processed only once the terminal has confirmed their
                    // deletion, and then the queue is cleared.
                    if (_EstadoDescarga == EstadoDescarga.RXBORRAREVENTOS)
                    {
                        _NReintentos = 0;
                        // Stays true unless online encoding is chosen below.
                        bool procesadaDirectamente = true;

                        // A new context is opened for processing the queued events.
                        BDDataContext bd = new BDDataContext();
                        foreach (Protocolo.Evento evento in _ListaEventosPendientes)
                        {
                            // The last three arguments are all false here, unlike the cause frame,
                            // which passes true for immediate processing.
                            ProcesarEvento(evento.Origen, evento.Flags, evento.DatosEvento, evento.Fecha, _Telefono, bd, false, false, false);
                        }
                        // The queue is emptied after processing, so a later deletion confirmation
                        // does not process these events again.
                        _ListaEventosPendientes.Clear();

                        // Online encoding is activated only when a card was seen and the server's
                        // answer is not Fallo. Empty-not-encodable and previous-task answers
                        // always activate it on firmware 265 or later. Empty-encodable answers
                        // activate it only if the person may encode tasks.
                        if (_HayTarjeta && _RespuestaCodificacion != PAComun.ServicioAlarmas.RespuestaConsultaTarjeta.ResultadoConsulta.Fallo)
                        {
                            if (_RespuestaCodificacion == PAComun.ServicioAlarmas.RespuestaConsultaTarjeta.ResultadoConsulta.VacioNoCodificable)
                            {
                                //send codificar online
                                if (_VersionTerminal >= 265)
                                {
                                    // Activation uses a delay of 2 with COLGAR as the last state.
                                    // Clearing procesadaDirectamente skips the tests, actions and
                                    // clock steps below on this path.
                                    CambiarEstado(EstadoDescarga.TXACTIVARCODIFICACIONONLINE, 2, EstadoDescarga.COLGAR);
                                    procesadaDirectamente = false;
                                }
                            }
                            else if (_RespuestaCodificacion == PAComun.ServicioAlarmas.RespuestaConsultaTarjeta.ResultadoConsulta.TareaPrevia)
                            {
                                //send codificar online
                                if (_VersionTerminal >= 265)
                                {
                                    CambiarEstado(EstadoDescarga.TXACTIVARCODIFICACIONONLINE, 2, EstadoDescarga.COLGAR);
                                    procesadaDirectamente = false;
                                }
                            }
                            else if (_RespuestaCodificacion == PAComun.ServicioAlarmas.RespuestaConsultaTarjeta.ResultadoConsulta.Error)
                            {
                                //no fer res
                            }
                            else if (_RespuestaCodificacion == PAComun.ServicioAlarmas.RespuestaConsultaTarjeta.ResultadoConsulta.VacioCodificable)
                            {
                                //si es teleprog o manual no fer res, si es online send codificar online
                                if (_VersionTerminal >= 265 && PuedeCodificarTareas(_IDPersonaTarjeta))
                                {
                                    CambiarEstado(EstadoDescarga.TXACTIVARCODIFICACIONONLINE, 2, EstadoDescarga.COLGAR);
                                    procesadaDirectamente = false;
                                }
                            }
                        }

                        // If encoding was not activated, the usual order applies: tests, actions,
                        // clock, end.
                        if (procesadaDirectamente)
                        {
                            if (_PruebasPendientes)
                            {
                                CambiarEstado(EstadoDescarga.TXNUMPRUEBAS, 5, EstadoDescarga.TXNUMPRUEBAS);
                            }
                            else if (_AccionesATX.Count != 0)
                            {
                                CambiarEstado(EstadoDescarga.TXACCION, 5, EstadoDescarga.TXACCION);
                            }
                            else if (_FueraDeHora)
                            {
                                CambiarEstado(EstadoDescarga.TXPONERENHORA, 5, EstadoDescarga.TXPONERENHORA);
                            }
                            else
                            {
                                CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                            }
                        }
                    }
                }

                else if (respuesta is Protocolo.RespuestaPonerEnHora)
                {
                    if (_EstadoDescarga == EstadoDescarga.RXPONERENHORA)
                    {
                        _NReintentos = 0;
                        CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                    }
                }
                else if (respuesta is Protocolo.RespuestaTeleprogramar || respuesta is Protocolo.RespuestaTeleprogramarTexto || respuesta is Protocolo.RespuestaTeleprogramarAndOr)
                {
                    // Each result is matched by position to _TeleprogsActuales. The reply is
                    // expected to list results in the same order as the tasks sent.
                    if (_EstadoDescarga == EstadoDescarga.RXTRAMATP)
                    {
                        // Results are walked by index n into _TeleprogsActuales. A reply that
                        // lists more results than there are tasks throws on the index, and the
                        // outer catch logs it with the state left as it was.
                        if (respuesta is Protocolo.RespuestaTeleprogramar)
                        {
                            Protocolo.RespuestaTeleprogramar r = (Protocolo.RespuestaTeleprogramar)respuesta;
                            for (int n = 0; n < r.Resultado.Count; n++)
                            {
                                // Every result other than ProgramacionCorrecta gets the same
                                // resource text about the parameter not existing in this firmware,
                                // whatever the result code.
                                if (r.Resultado[n].Resultado == Protocolo.ResultadoTeleprogramacionVal.ProgramacionCorrecta)
                                {
                                    _TeleprogsActuales[n].Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Correcto;
                                }
                                else
                                {
                                    _TeleprogsActuales[n].Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Error;
                                    _TeleprogsActuales[n].TextoError = Properties.Resources.LineaFenbenia_ElParametroNoExisteEnEsteFirmware;
                                }
                            }
                        }

                        // The three type tests are separate if statements, each handling its own
                        // result list in the same way.
                        if (respuesta is Protocolo.RespuestaTeleprogramarAndOr)
                        {
                            Protocolo.RespuestaTeleprogramarAndOr r = (Protocolo.RespuestaTeleprogramarAndOr)respuesta;
                            for (int n = 0; n < r.Resultado.Count; n++)
                            {
                                if (r.Resultado[n].Resultado == Protocolo.ResultadoTeleprogramacionVal.ProgramacionCorrecta)
                                {
                                    _TeleprogsActuales[n].Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Correcto;
                                }
                                else
                                {
                                    _TeleprogsActuales[n].Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Error;
                                    _TeleprogsActuales[n].TextoError = Properties.Resources.LineaFenbenia_ElParametroNoExisteEnEsteFirmware;
                                }
                            }
                        }

                        if (respuesta is Protocolo.RespuestaTeleprogramarTexto)
                        {
                            Protocolo.RespuestaTeleprogramarTexto r = (Protocolo.RespuestaTeleprogramarTexto)respuesta;
                            for (int n = 0; n < r.Resultado.Count; n++)
                            {
                                if (r.Resultado[n].Resultado == Protocolo.ResultadoTeleprogramacionVal.ProgramacionCorrecta)
                                {
                                    _TeleprogsActuales[n].Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Correcto;
                                }
                                else
                                {
                                    _TeleprogsActuales[n].Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Error;
                                    _TeleprogsActuales[n].TextoError = Properties.Resources.LineaFenbenia_ElParametroNoExisteEnEsteFirmware;
                                }
                            }
                        }

                        _NReintentos = 0;

                        // The next block of tasks is loaded. An empty list ends the call,
                        // otherwise the next block is sent.
                        DarBloqueTeleprogs(null);

                        // An empty next block means every task is done, so the end motive follows.
                        if (_TeleprogsActuales.Count == 0)
                        {
                            CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                        }
                        else
                        {
                            CambiarEstado(EstadoDescarga.TXTRAMATP, 5, EstadoDescarga.TXTRAMATP);
                        }
                    }
                }
                else if (respuesta is Protocolo.RespuestaTeleprogramarExtra || respuesta is Protocolo.RespuestaTeleprogramarTextoExtra)
                {
                    // The extra variants follow the same rules as the plain ones, including the
                    // index match and the common error text.
                    if (_EstadoDescarga == EstadoDescarga.RXTRAMATP)
                    {
                        if (respuesta is Protocolo.RespuestaTeleprogramarExtra)
                        {
                            Protocolo.RespuestaTeleprogramarExtra r = (Protocolo.RespuestaTeleprogramarExtra)respuesta;
                            for (int n = 0; n < r.Resultado.Count; n++)
                            {
                                if (r.Resultado[n].Resultado == Protocolo.ResultadoTeleprogramacionVal.ProgramacionCorrecta)
                                {
                                    _TeleprogsActuales[n].Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Correcto;
                                }
                                else
                                {
                                    _TeleprogsActuales[n].Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Error;
                                    _TeleprogsActuales[n].TextoError = Properties.Resources.LineaFenbenia_ElParametroNoExisteEnEsteFirmware;
                                }
                            }
                        }

                        if (respuesta is Protocolo.RespuestaTeleprogramarTextoExtra)
                        {
                            Protocolo.RespuestaTeleprogramarTextoExtra r = (Protocolo.RespuestaTeleprogramarTextoExtra)respuesta;
                            for (int n = 0; n < r.Resultado.Count; n++)
                            {
                                if (r.Resultado[n].Resultado == Protocolo.ResultadoTeleprogramacionVal.ProgramacionCorrecta)
                                {
                                    _TeleprogsActuales[n].Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Correcto;
                                }
                                else
                                {
                                    _TeleprogsActuales[n].Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Error;
                                    _TeleprogsActuales[n].TextoError = Properties.Resources.LineaFenbenia_ElParametroNoExisteEnEsteFirmware;
                                }
                            }
                        }

                        _NReintentos = 0;

                        DarBloqueTeleprogs(null);

                        if (_TeleprogsActuales.Count == 0)
                        {
                            CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                        }
                        else
                        {
                            CambiarEstado(EstadoDescarga.TXTRAMATP, 5, EstadoDescarga.TXTRAMATP);
                        }
                    }
                }
                else if (respuesta is Protocolo.RespuestaLeerTeleprog || respuesta is Protocolo.RespuestaLeerTeleprogTexto)
                {
                    if (_EstadoDescarga == EstadoDescarga.RXTRAMATP)
                    {
                        if (respuesta is Protocolo.RespuestaLeerTeleprog)
                        {
                            Protocolo.RespuestaLeerTeleprog r = (Protocolo.RespuestaLeerTeleprog)respuesta;
                            // A successful read stores the value as the current programming of
                            // that parameter, inserting the row if missing.
                            for (int n = 0; n < r.Parametros.Count; n++)
                            {
                                if (r.Parametros[n].Resultado == Protocolo.ResultadoTeleprogramacionVal.ProgramacionCorrecta)
                                {
                                    _TeleprogsActuales[n].Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Correcto;
                                    // A new context is opened for each parameter, and each value
                                    // is submitted on its own.
                                    using (BDDataContext bd = new BDDataContext())
                                    {
                                        // The row is keyed by the task's terminal and by the
                                        // parameter number from the reply, not by the task's own
                                        // Parametro.
                                        SAT_ProgramacionActual p = bd.SAT_ProgramacionActuals.FirstOrDefault(x => x.IDRecurso == _TeleprogsActuales[n].IDTerminal && x.IDParametro == ((int)r.Parametros[n].Parametro));
                                        if (p == null)
                                        {
                                            p = new SAT_ProgramacionActual();
                                            p.IDRecurso = _TeleprogsActuales[n].IDTerminal;
                                            p.IDParametro = (int)r.Parametros[n].Parametro;
                                            // Numeric values are stored as decimal text, so a
                                            // value of 25 is stored as "25".
                                            p.Valor = r.Parametros[n].Valor.ToString();
                                            p.UltimaActualizacion = DateTime.Now;

                                            bd.SAT_ProgramacionActuals.InsertOnSubmit(p);
                                        }
                                        else
                                        {
                                            p.Valor = r.Parametros[n].Valor.ToString();
                                            p.UltimaActualizacion = DateTime.Now;
                                        }
                                        bd.SubmitChanges();
                                    }

                                    // Parameters 1101 to 1116 also carry the RF code of a wireless
                                    // pull-cord resource. A value of 0 leaves the stored code
                                    // unchanged.
                                    if (_TeleprogsActuales[n].Parametro > 1100 && _TeleprogsActuales[n].Parametro <= 1116)
                                    {
                                        using (BDDataContext bd = new BDDataContext())
                                        {
                                            // The pull cord is found through the task's IDRecurso.
                                            // A missing resource leaves nothing to update.
                                            REC_Recurso tirador = bd.REC_Recursos.FirstOrDefault(x => x.ID == _TeleprogsActuales[n].IDRecurso);
                                            if (tirador != null)
                                            {
                                                // The explicit cast throws if the resource holds
                                                // another configuration type. The outer catch then
                                                // drops the rest of this reply, and the state stays
                                                // as it was.
                                                Tirador_Inalambrico configTirador = (Tirador_Inalambrico)ExtensionBD.LeerConfiguracion(tirador);
                                                if (configTirador != null)
                                                {
                                                    if (r.Parametros[n].Valor != 0)
                                                    {
                                                        // The state row is read before the write so that its
                                                        // flag can be put back.
                                                        REC_EstadoConfiguracionRecurso estadoConfig = bd.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == tirador.ID);
                                                        bool cambioEstado = false;
                                                        if (estadoConfig != null)
                                                        {
                                                            cambioEstado = estadoConfig.CambioConfiguracion;
                                                        }

                                                        // The RF code is stored as the decimal text of the
                                                        // value read.
                                                        configTirador.CodigoRF = r.Parametros[n].Valor.ToString();
                                                        ExtensionBD.EscribirConfiguracion(tirador, configTirador);
                                                        bd.SubmitChanges();

                                                        // Restores the resource's previous
                                                        // CambioConfiguracion, so storing the RF code does
                                                        // not leave a pending configuration change.
                                                        if (estadoConfig != null)
                                                        {
                                                            // This restore reuses the same context, whereas the
                                                            // terminal restores elsewhere in this method open a
                                                            // new one.
                                                            estadoConfig.CambioConfiguracion = cambioEstado;
                                                            bd.SubmitChanges();
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (_TeleprogsActuales[n].IDRecurso == 0) //Estamos leyendo un parámetro extra
                                {
                                    // A failed read still counts as correct when the task has
                                    // IDRecurso 0. Only tasks tied to a resource get the error
                                    // text.
                                    _TeleprogsActuales[n].Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Correcto;
                                }
                                else
                                {
                                    _TeleprogsActuales[n].Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Error;
                                    _TeleprogsActuales[n].TextoError = Properties.Resources.LineaFenbenia_ElParametroNoExisteEnEsteFirmware;
                                }
                            }
                        }
                        if (respuesta is Protocolo.RespuestaLeerTeleprogTexto)
                        {
                            // Text reads store their values like numeric reads but have no
                            // pull-cord step.
                            Protocolo.RespuestaLeerTeleprogTexto r = (Protocolo.RespuestaLeerTeleprogTexto)respuesta;
                            for (int n = 0; n < r.Parametros.Count; n++)
                            {
                                if (r.Parametros[n].Resultado == Protocolo.ResultadoTeleprogramacionVal.ProgramacionCorrecta)
                                {
                                    _TeleprogsActuales[n].Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Correcto;
                                    using (BDDataContext bd = new BDDataContext())
                                    {
                                        SAT_ProgramacionActual p = bd.SAT_ProgramacionActuals.FirstOrDefault(x => x.IDRecurso == _TeleprogsActuales[n].IDTerminal && x.IDParametro == ((int)r.Parametros[n].Parametro));
                                        if (p == null)
                                        {
                                            p = new SAT_ProgramacionActual();
                                            p.IDRecurso = _TeleprogsActuales[n].IDTerminal;
                                            p.IDParametro = (int)r.Parametros[n].Parametro;
                                            // Text values are decoded with code page 1252 and cut
                                            // at the first NUL. Example: bytes "AB\0\0" are stored
                                            // as "AB".
                                            p.Valor = Encoding.GetEncoding(1252).GetString(r.Parametros[n].Valor);
                                            if (p.Valor.IndexOf('\0') != -1) p.Valor = p.Valor.Substring(0, p.Valor.IndexOf('\0'));
                                            p.UltimaActualizacion = DateTime.Now;

                                            bd.SAT_ProgramacionActuals.InsertOnSubmit(p);
                                        }
                                        else
                                        {
                                            p.Valor = Encoding.GetEncoding(1252).GetString(r.Parametros[n].Valor);
                                            if (p.Valor.IndexOf('\0') != -1) p.Valor = p.Valor.Substring(0, p.Valor.IndexOf('\0'));
                                            p.UltimaActualizacion = DateTime.Now;
                                        }
                                        bd.SubmitChanges();
                                    }
                                }
                                else if (_TeleprogsActuales[n].IDRecurso == 0)
                                {
                                    _TeleprogsActuales[n].Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Correcto;
                                }
                                else
                                {
                                    _TeleprogsActuales[n].Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Error;
                                    _TeleprogsActuales[n].TextoError = Properties.Resources.LineaFenbenia_ElParametroNoExisteEnEsteFirmware;
                                }
                            }
                        }
                        _NReintentos = 0;

                        DarBloqueTeleprogs(null);

                        if (_TeleprogsActuales.Count == 0)
                        {
                            CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                        }
                        else
                        {
                            CambiarEstado(EstadoDescarga.TXTRAMATP, 5, EstadoDescarga.TXTRAMATP);
                        }
                    }
                }
                else if (respuesta is Protocolo.RespuestaLeerTeleprogExtra || respuesta is Protocolo.RespuestaLeerTeleprogTextoExtra)
                {
                    if (_EstadoDescarga == EstadoDescarga.RXTRAMATP)
                    {
                        if (respuesta is Protocolo.RespuestaLeerTeleprogExtra)
                        {
                            // The extra numeric read stores values like the plain read but never
                            // updates a pull cord's RF code.
                            Protocolo.RespuestaLeerTeleprogExtra r = (Protocolo.RespuestaLeerTeleprogExtra)respuesta;
                            for (int n = 0; n < r.Parametros.Count; n++)
                            {
                                if (r.Parametros[n].Resultado == Protocolo.ResultadoTeleprogramacionVal.ProgramacionCorrecta)
                                {
                                    _TeleprogsActuales[n].Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Correcto;
                                    using (BDDataContext bd = new BDDataContext())
                                    {
                                        SAT_ProgramacionActual p = bd.SAT_ProgramacionActuals.FirstOrDefault(x => x.IDRecurso == _TeleprogsActuales[n].IDTerminal && x.IDParametro == r.Parametros[n].Parametro);
                                        if (p == null)
                                        {
                                            p = new SAT_ProgramacionActual();
                                            p.IDRecurso = _TeleprogsActuales[n].IDTerminal;
                                            p.IDParametro = (int)r.Parametros[n].Parametro;
                                            p.Valor = r.Parametros[n].Valor.ToString();
                                            p.UltimaActualizacion = DateTime.Now;

                                            bd.SAT_ProgramacionActuals.InsertOnSubmit(p);
                                        }
                                        else
                                        {
                                            p.Valor = r.Parametros[n].Valor.ToString();
                                            p.UltimaActualizacion = DateTime.Now;
                                        }
                                        bd.SubmitChanges();
                                    }
                                }
                                else if (_TeleprogsActuales[n].IDRecurso == 0)
                                {
                                    _TeleprogsActuales[n].Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Correcto;
                                }
                                else
                                {
                                    _TeleprogsActuales[n].Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Error;
                                    _TeleprogsActuales[n].TextoError = Properties.Resources.LineaFenbenia_ElParametroNoExisteEnEsteFirmware;
                                }
                            }
                        }
                        if (respuesta is Protocolo.RespuestaLeerTeleprogTextoExtra)
                        {
                            Protocolo.RespuestaLeerTeleprogTextoExtra r = (Protocolo.RespuestaLeerTeleprogTextoExtra)respuesta;
                            for (int n = 0; n < r.Parametros.Count; n++)
                            {
                                if (r.Parametros[n].Resultado == Protocolo.ResultadoTeleprogramacionVal.ProgramacionCorrecta)
                                {
                                    _TeleprogsActuales[n].Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Correcto;
                                    using (BDDataContext bd = new BDDataContext())
                                    {
                                        SAT_ProgramacionActual p = bd.SAT_ProgramacionActuals.FirstOrDefault(x => x.IDRecurso == _TeleprogsActuales[n].IDTerminal && x.IDParametro == r.Parametros[n].Parametro);
                                        if (p == null)
                                        {
                                            p = new SAT_ProgramacionActual();
                                            p.IDRecurso = _TeleprogsActuales[n].IDTerminal;
                                            p.IDParametro = (int)r.Parametros[n].Parametro;
                                            // The extra text variant decodes as ASCII instead of
                                            // code page 1252, then cuts at the first NUL.
                                            p.Valor = Encoding.ASCII.GetString(r.Parametros[n].Valor);
                                            if (p.Valor.IndexOf('\0') != -1) p.Valor = p.Valor.Substring(0, p.Valor.IndexOf('\0'));
                                            p.UltimaActualizacion = DateTime.Now;
                                            bd.SAT_ProgramacionActuals.InsertOnSubmit(p);
                                        }
                                        else
                                        {
                                            p.Valor = Encoding.ASCII.GetString(r.Parametros[n].Valor);
                                            if (p.Valor.IndexOf('\0') != -1) p.Valor = p.Valor.Substring(0, p.Valor.IndexOf('\0'));
                                            p.UltimaActualizacion = DateTime.Now;
                                        }
                                        bd.SubmitChanges();
                                    }
                                }
                                else if (_TeleprogsActuales[n].IDRecurso == 0)
                                {
                                    _TeleprogsActuales[n].Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Correcto;
                                }
                                else
                                {
                                    _TeleprogsActuales[n].Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Error;
                                    _TeleprogsActuales[n].TextoError = Properties.Resources.LineaFenbenia_ElParametroNoExisteEnEsteFirmware;
                                }
                            }
                        }
                        _NReintentos = 0;

                        DarBloqueTeleprogs(null);

                        if (_TeleprogsActuales.Count == 0)
                        {
                            CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                        }
                        else
                        {
                            CambiarEstado(EstadoDescarga.TXTRAMATP, 5, EstadoDescarga.TXTRAMATP);
                        }
                    }
                }
                else if (respuesta is Protocolo.RespuestaEscribirFirmware)
                {
                    if (_EstadoDescarga == EstadoDescarga.RXTRAMAFW)
                    {
                        // Only Correcto equal to 1 advances. Any other value resends the same
                        // frame.
                        if ((respuesta as Protocolo.RespuestaEscribirFirmware).Correcto == 1)
                        {
                            // Firmware advances in 128-byte frames. Completion is detected only when
                            // the position equals the image length exactly.
                            _PosicionFW += 128;
                            _NReintentos = 0;
                            // Integer percentage. Example: 384 of 1000 bytes gives 38.
                            _TeleprogsActuales[0].PorcentajeFirmware = ((_PosicionFW * 100) / _Firmware.Length);

                            if (_PosicionFW == _Firmware.Length)
                            {
                                // The whole image has been accepted, so validation comes next.
                                CambiarEstado(EstadoDescarga.TXVALIDARFW, 5, EstadoDescarga.TXVALIDARFW);
                            }
                            else
                            {
                                CambiarEstado(EstadoDescarga.TXTRAMAFW, 5, EstadoDescarga.TXTRAMAFW);
                            }
                        }
                        else
                        {
                            // A rejected frame is resent from the same position, since the position is
                            // only advanced on success.
                            CambiarEstado(EstadoDescarga.TXTRAMAFW, 5, EstadoDescarga.TXTRAMAFW);
                        }
                    }
                }

                else if (respuesta is Protocolo.RespuestaEscribirOverlay)
                {
                    Protocolo.RespuestaEscribirOverlay rr = respuesta as Protocolo.RespuestaEscribirOverlay;

                    if (_EstadoDescarga == EstadoDescarga.RXTRAMAOVL)
                    {
                        // Overlay frames follow the firmware rules: 128 bytes per accepted frame,
                        // and exact equality with the image length before validation.
                        if (rr.Correcto == 1)
                        {
                            _PosicionFW += 128;
                            _NReintentos = 0;
                            _TeleprogsActuales[0].PorcentajeFirmware = ((_PosicionFW * 100) / _Firmware.Length);

                            if (_PosicionFW == _Firmware.Length)
                            {
                                CambiarEstado(EstadoDescarga.TXVALIDAROVL, 5, EstadoDescarga.TXVALIDAROVL);
                            }
                            else
                            {
                                CambiarEstado(EstadoDescarga.TXTRAMAOVL, 5, EstadoDescarga.TXTRAMAOVL);
                            }
                        }
                        else
                        {
                            CambiarEstado(EstadoDescarga.TXTRAMAOVL, 5, EstadoDescarga.TXTRAMAOVL);
                        }
                    }
                    else if (_EstadoDescarga == EstadoDescarga.RXACTUALIZAROVL)
                    {
                        // The update step counts _PosicionFW from zero again and does not report a
                        // percentage.
                        if (rr.Correcto == 1)
                        {
                            _PosicionFW += 128;
                            _NReintentos = 0;

                            // The overlay update step sends exactly 8 frames of 128 bytes (1024
                            // bytes) before resetting the overlay.
                            if (_PosicionFW == 1024)
                            {
                                CambiarEstado(EstadoDescarga.TXRESETOVL, 5, EstadoDescarga.TXRESETOVL);
                            }
                            else
                            {
                                CambiarEstado(EstadoDescarga.TXACTUALIZAROVL, 5, EstadoDescarga.TXACTUALIZAROVL);
                            }
                        }
                        else
                        {
                            CambiarEstado(EstadoDescarga.TXACTUALIZAROVL, 5, EstadoDescarga.TXACTUALIZAROVL);
                        }
                    }
                }

                else if (respuesta is Protocolo.RespuestaVerificarOverlay)
                {
                    // This reply is handled in any state, with no check of _EstadoDescarga.
                    if ((respuesta as Protocolo.RespuestaVerificarOverlay).Correcto == 1)
                    {
                        // After a correct overlay verification, the position restarts at 0 for the
                        // update step.
                        _PosicionFW = 0;
                        _NReintentos = 0;
                        CambiarEstado(EstadoDescarga.TXACTUALIZAROVL, 5, EstadoDescarga.TXACTUALIZAROVL);
                    }
                    else
                    {
                        // A failed verification repeats the validation request.
                        CambiarEstado(EstadoDescarga.TXVALIDAROVL, 5, EstadoDescarga.TXVALIDAROVL);
                    }
                }

                else if (respuesta is Protocolo.RespuestaEscribirDataflash)
                {
                    // Handled in any state, with no check of _EstadoDescarga.
                    if ((respuesta as Protocolo.RespuestaEscribirDataflash).Correcto == 1)
                    {
                        // Dataflash frames are variable-length, so the position advances by the
                        // size of the last write.
                        _PosicionFW += _UltimaEscrituraDF;
                        _AccumDF += (UInt16)_UltimaEscrituraDF;
                        // The resume point PosDF is saved only at erase-block boundaries. Example:
                        // with a 4096-byte erase size and 1024-byte writes, it is saved every
                        // fourth write.
                        if (_AccumDF >= _DFEraseSize)
                        {
                            // Example: with a 4096-byte erase size and 1000-byte writes, _AccumDF
                            // reaches 5000 after five writes. PosDF is saved at that position and
                            // the counter restarts at 0, so the extra 904 bytes are not carried
                            // over.
                            _TeleprogsActuales[0].PosDF = _PosicionFW;
                            _AccumDF = 0;
                        }
                        _NReintentos = 0;
                        _TeleprogsActuales[0].PorcentajeFirmware = ((_PosicionFW * 100) / _Firmware.Length);

                        // Dataflash has no validation step. Reaching the exact image length marks
                        // the task correct and ends the call.
                        if (_PosicionFW == _Firmware.Length)
                        {
                            _TeleprogsActuales[0].Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Correcto;
                            CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                        }
                        else
                        {
                            CambiarEstado(EstadoDescarga.TXTRAMADF, 5, EstadoDescarga.TXTRAMADF);
                        }
                    }
                    else
                    {
                        // A rejected write changes neither the position nor _AccumDF, so the same
                        // data is sent again.
                        CambiarEstado(EstadoDescarga.TXTRAMADF, 5, EstadoDescarga.TXTRAMADF);
                    }
                }

                else if (respuesta is Protocolo.RespuestaOperacionFirmware)
                {
                    Protocolo.RespuestaOperacionFirmware rr = respuesta as Protocolo.RespuestaOperacionFirmware;

                    if (_EstadoDescarga == EstadoDescarga.RXVALIDARFW)
                    {
                        // Validation passed, so the update command follows.
                        if (rr.Correcto == 1)
                        {
                            _NReintentos = 0;
                            CambiarEstado(EstadoDescarga.TXACTUALIZARFW, 5, EstadoDescarga.TXACTUALIZARFW);
                        }
                        else
                        {
                            // A validation failure ends the call with PreparadoYError.
                            _TeleprogsActuales[0].Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.PreparadoYError;
                            _TeleprogsActuales[0].TextoError = Properties.Resources.LineaFenbenia_ErrorEscribiendoFirmwareEnTerminal;
                            _NReintentos = 0;
                            CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                        }
                    }
                    else if (_EstadoDescarga == EstadoDescarga.RXACTUALIZARFW)
                    {
                        // In RXACTUALIZARFW every operation reply is treated as a failure.
                        _TeleprogsActuales[0].Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.PreparadoYError;
                        _TeleprogsActuales[0].TextoError = Properties.Resources.LineaFenbenia_ErrorActualizandoFirmwareEnTerminal;
                        _NReintentos = 0;
                        CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                    }
                }

                else if (respuesta is Protocolo.RespuestaEscribirFirmwarePeriferico)
                {
                    if (_EstadoDescarga == EstadoDescarga.RXTRAMAFWPERI)
                    {
                        if ((respuesta as Protocolo.RespuestaEscribirFirmwarePeriferico).Correcto == 1)
                        {
                            int tam = 0;

                            // The peripheral update sends the updater image first and then the
                            // firmware. The percentage is shown only for the firmware.
                            if (_EnUpdaterPeri)
                            {
                                // The size tested depends on which image is being sent.
                                tam = _S19Updater.Datos.Length;
                            }
                            else
                            {
                                tam = _S19Firmware.Datos.Length;
                            }

                            _PosicionFW += 128;
                            _NReintentos = 0;

                            if (!_EnUpdaterPeri)
                            {
                                // Example: 640 bytes sent of a 2000-byte firmware gives 640 × 100
                                // / 2000 = 32.
                                _TeleprogsActuales[0].PorcentajeFirmware = ((_PosicionFW * 100) / tam);
                            }

                            // Uses >= because the last 128-byte frame can pass the end of the S19
                            // data.
                            if (_PosicionFW >= tam)
                            {
                                CambiarEstado(EstadoDescarga.TXVALIDARFWPERI, 5, EstadoDescarga.TXVALIDARFWPERI);
                            }
                            else
                            {
                                CambiarEstado(EstadoDescarga.TXTRAMAFWPERI, 5, EstadoDescarga.TXTRAMAFWPERI);
                            }
                        }
                        else
                        {
                            CambiarEstado(EstadoDescarga.TXTRAMAFWPERI, 5, EstadoDescarga.TXTRAMAFWPERI);
                        }
                    }
                }

                else if (respuesta is Protocolo.RespuestaOperacionFirmwarePeriferico)
                {
                    Protocolo.RespuestaOperacionFirmwarePeriferico rr = respuesta as Protocolo.RespuestaOperacionFirmwarePeriferico;

                    if (_EstadoDescarga == EstadoDescarga.RXVALIDARFWPERI)
                    {
                        if (rr.Correcto == 1)
                        {
                            // After the updater is validated, the position restarts at 0 and the
                            // firmware image is sent.
                            if (_EnUpdaterPeri)
                            {
                                // Once the updater is validated, the firmware image is sent,
                                // starting from byte 0.
                                _EnUpdaterPeri = false;
                                _PosicionFW = 0;
                                _NReintentos = 0;

                                CambiarEstado(EstadoDescarga.TXTRAMAFWPERI, 5, EstadoDescarga.TXTRAMAFWPERI);
                            }
                            else
                            {
                                // _PosicionFW is reused as an index into _TiposPeri to find the
                                // first peripheral of the target type. Reaching Count means none
                                // is left, and the task is marked correct.
                                for (_PosicionFW = 0; _PosicionFW < _TiposPeri.Count; _PosicionFW++)
                                {
                                    if (_TiposPeri[_PosicionFW].Tipo == _TeleprogsActuales[0].TipoDispositivo)
                                    {
                                        break;
                                    }
                                }

                                _NReintentos = 0;
                                if (_PosicionFW == _TiposPeri.Count)
                                {
                                    _TeleprogsActuales[0].Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Correcto;
                                    CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                                }
                                else
                                {
                                    // _PosicionFW is left at the index of the first peripheral of
                                    // the target type.
                                    CambiarEstado(EstadoDescarga.TXACTUALIZARFWPERI, 5, EstadoDescarga.TXACTUALIZARFWPERI);
                                }
                            }

                        }
                        else
                        {
                            // A validation failure ends the call with PreparadoYError and the
                            // peripheral-firmware error text.
                            _TeleprogsActuales[0].Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.PreparadoYError;
                            _TeleprogsActuales[0].TextoError = Properties.Resources.LineaFenbenia_ErrorEscribiendoFirmwareDePerifericoEnElTerminal;

                            CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                        }
                    }
                    else if (_EstadoDescarga == EstadoDescarga.RXACTUALIZARFWPERI)
                    {
                        //A veces pone el peri a M y recibe la respuesta y esta recibida a "S" me crea estado incorrecto y se pierde la posibilidad de realizar la reprog del peri
                    }
                    else if (_EstadoDescarga == EstadoDescarga.RXTIPOSPERI)
                    {
                        if (rr.Correcto == 1)
                        {
                            bool encontradoFirmware = false;

                            // The task finishes as correct without sending anything if no
                            // peripheral of the target type is connected.
                            _TiposPeri = rr.TiposPerifericos;

                            foreach (Protocolo.TipoPeriferico i in _TiposPeri)
                            {
                                if (i.Tipo == _TeleprogsActuales[0].TipoDispositivo)
                                {
                                    encontradoFirmware = true;
                                    break;
                                }
                            }

                            if (encontradoFirmware)
                            {
                                // The updater image goes first. _EnUpdaterPeri switches to the
                                // firmware once the updater has been validated.
                                _EnUpdaterPeri = true;

                                _PosicionFW = 0;
                                _NReintentos = 0;
                                CambiarEstado(EstadoDescarga.TXTRAMAFWPERI, 5, EstadoDescarga.TXTRAMAFWPERI);
                            }
                            else
                            {
                                _NReintentos = 0;
                                _TeleprogsActuales[0].Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Correcto;
                                CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                            }
                        }
                    }
                    else if (_EstadoDescarga == EstadoDescarga.RXTRAMATP)
                    {
                        // A peripheral list received during remote programming rebuilds the stored
                        // peripheral list, marks the first task correct, and moves to the next
                        // block.
                        BDDataContext bd = new BDDataContext();
                        // Only the first task is marked. An empty list goes straight to loading
                        // the next block.
                        if (_TeleprogsActuales.Count > 0)
                        {
                            _TeleprogsActuales[0].Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Correcto;

                            // The terminal comes from the task's IDTerminal, not from _Telefono.
                            REC_Recurso terminal = bd.REC_Recursos.FirstOrDefault(x => x.ID == _TeleprogsActuales[0].IDTerminal);

                            if (terminal != null)
                            {
                                ConfiguracionRecursosXML.Terminal configTerminal = ExtensionBD.LeerConfiguracion(terminal) as ConfiguracionRecursosXML.Terminal;
                                bool configTerminalEstadoCambia = false;
                                REC_EstadoConfiguracionRecurso estadoConfigTerminal = null;

                                if (configTerminal != null)
                                {
                                    /*IBR*/
                                    if (configTerminal.TipoTerminal == ConfiguracionRecursosXML.Terminal.TipoModeloTerminal.Fenbenia)
                                    {
                                        ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia conf = configTerminal.ConfiguracionTerminal as ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia;
                                        if (conf != null)
                                        {
                                            int posicion = 0;
                                            estadoConfigTerminal = bd.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID);

                                            if (estadoConfigTerminal != null)
                                            {
                                                configTerminalEstadoCambia = estadoConfigTerminal.CambioConfiguracion;
                                            }

                                            // The stored peripheral list is replaced entirely, not
                                            // merged.
                                            conf.Perifericos = new List<ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia>();
                                            foreach (Protocolo.TipoPeriferico p in rr.TiposPerifericos)
                                            {
                                                // Types 0 and 255 are skipped as empty slots.
                                                // Posicion still advances, so it keeps the slot
                                                // index reported by the terminal.
                                                if (p.Tipo != 0 && p.Tipo != 255)
                                                {
                                                    ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia pt = new ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia();
                                                    // Example: reported types 5, 0 and 7 give entries at
                                                    // positions 0 and 2.
                                                    pt.Posicion = posicion;

                                                    try
                                                    {
                                                        pt.Tipo = (ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia)(int)p.Tipo;
                                                        // Peripheral version: high byte, then the low byte
                                                        // padded to two digits. Example: 0x0105 becomes
                                                        // "1.05".
                                                        pt.Version = (p.Version >> 8) + "." + (p.Version & 0xff).ToString("D2");
                                                        pt.NumSerie = p.NumSerie;
                                                    }
                                                    catch
                                                    {
                                                        pt.Tipo = ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia.Desconocido;
                                                        pt.Version = "";
                                                        pt.NumSerie = 0;
                                                    }

                                                    // pt.Estado is not set in this branch, so its name
                                                    // comes from the state a new object starts with. A
                                                    // Correcto state is shown with the
                                                    // LineaFenbenia_Correcto resource text instead of
                                                    // the enum translation.
                                                    pt.NombreEstado = ExtensionesEnum.ToStringTrans(pt.Estado);
                                                    if(pt.Estado == ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.EstadoPeriferico.Correcto)
                                                    {
                                                        pt.NombreEstado = Properties.Resources.LineaFenbenia_Correcto;
                                                    }
                                                    pt.NombreTipo = ExtensionesEnum.ToStringTrans(pt.Tipo);

                                                    conf.Perifericos.Add(pt);
                                                }
                                                posicion++;
                                            }

                                            ExtensionBD.EscribirConfiguracion(terminal, configTerminal);
                                            bd.SubmitChanges();
                                            // The context is disposed here and the restore uses a
                                            // new one.
                                            bd.Dispose();

                                            if (estadoConfigTerminal != null)
                                            {
                                                // bd is pointed at a fresh context for the restore.
                                                bd = new BDDataContext();
                                                estadoConfigTerminal = bd.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID);
                                                estadoConfigTerminal.CambioConfiguracion = !configTerminalEstadoCambia;
                                                estadoConfigTerminal.CambioConfiguracion = configTerminalEstadoCambia;
                                                bd.SubmitChanges();
                                            }
                                        }
                                    }
                                    /*NX0340*/
                                    else if (configTerminal.TipoTerminal == ConfiguracionRecursosXML.Terminal.TipoModeloTerminal.NX0340)
                                    {
                                        // NX0340 gets the same rebuild of the list. Only its
                                        // restore uses a using block.
                                        ConfiguracionRecursosXML.ConfiguracionNX0340 conf = configTerminal.ConfiguracionTerminal as ConfiguracionRecursosXML.ConfiguracionNX0340;
                                        if (conf != null)
                                        {
                                            int posicion = 0;
                                            estadoConfigTerminal = bd.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID);

                                            if (estadoConfigTerminal != null)
                                            {
                                                configTerminalEstadoCambia = estadoConfigTerminal.CambioConfiguracion;
                                            }

                                            conf.Perifericos = new List<ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia>();
                                            foreach (Protocolo.TipoPeriferico p in rr.TiposPerifericos)
                                            {
                                                if (p.Tipo != 0 && p.Tipo != 255)
                                                {
                                                    ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia pt = new ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia();
                                                    pt.Posicion = posicion;

                                                    try
                                                    {
                                                        pt.Tipo = (ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia)(int)p.Tipo;
                                                        pt.Version = (p.Version >> 8) + "." + (p.Version & 0xff).ToString("D2");
                                                        pt.NumSerie = p.NumSerie;
                                                    }
                                                    catch
                                                    {
                                                        pt.Tipo = ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia.Desconocido;
                                                        pt.Version = "";
                                                        pt.NumSerie = 0;
                                                    }

                                                    pt.NombreEstado = ExtensionesEnum.ToStringTrans(pt.Estado);
                                                    if (pt.Estado == ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.EstadoPeriferico.Correcto)
                                                    {
                                                        pt.NombreEstado = Properties.Resources.LineaFenbenia_Correcto;
                                                    }
                                                    pt.NombreTipo = ExtensionesEnum.ToStringTrans(pt.Tipo);

                                                    conf.Perifericos.Add(pt);
                                                }
                                                posicion++;
                                            }

                                            ExtensionBD.EscribirConfiguracion(terminal, configTerminal);
                                            bd.SubmitChanges();
                                            bd.Dispose();

                                            if (estadoConfigTerminal != null)
                                            {
                                                using (BDDataContext db = new BDDataContext())
                                                {
                                                    estadoConfigTerminal = db.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID);
                                                    estadoConfigTerminal.CambioConfiguracion = !configTerminalEstadoCambia;
                                                    estadoConfigTerminal.CambioConfiguracion = configTerminalEstadoCambia;
                                                    db.SubmitChanges();

                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // The next block is loaded whether or not a terminal or configuration was
                        // found.
                        _NReintentos = 0;
                        DarBloqueTeleprogs(null);

                        if (_TeleprogsActuales.Count == 0)
                        {
                            CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                        }
                        else
                        {
                            CambiarEstado(EstadoDescarga.TXTRAMATP, 5, EstadoDescarga.TXTRAMATP);
                        }
                    }
                    else if (_EstadoDescarga == EstadoDescarga.RXVERPERIS)
                    {
                        // The peripheral list from the automatic check replaces the stored one,
                        // and the call then finishes.
                        BDDataContext bd = new BDDataContext(); ;

                        // The terminal is resolved from _Telefono, the extension set by the cause
                        // frame.
                        REC_Recurso terminal = DarTerminal(_Telefono, bd);

                        if (terminal != null)
                        {
                            ConfiguracionRecursosXML.Terminal configTerminal = ExtensionBD.LeerConfiguracion(terminal) as ConfiguracionRecursosXML.Terminal;
                            bool configTerminalEstadoCambia = false;
                            REC_EstadoConfiguracionRecurso estadoConfigTerminal = null;

                            if (configTerminal != null)
                            {
                                /* ===========IBR========= */
                                if (configTerminal.TipoTerminal == ConfiguracionRecursosXML.Terminal.TipoModeloTerminal.Fenbenia)
                                {
                                    ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia conf = configTerminal.ConfiguracionTerminal as ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia;
                                    if (conf != null)
                                    {
                                        int posicion = 0;
                                        estadoConfigTerminal = bd.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID);

                                        if (estadoConfigTerminal != null)
                                        {
                                            configTerminalEstadoCambia = estadoConfigTerminal.CambioConfiguracion;
                                        }

                                        conf.Perifericos = new List<ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia>();

                                        foreach (Protocolo.TipoPeriferico p in rr.TiposPerifericos)
                                        {
                                            if (p.Tipo != 0 && p.Tipo != 255)
                                            {
                                                // Starts as Desconocido and changes only if the
                                                // reported type matches a defined enum value.
                                                ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia tipo = ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia.Desconocido;
                                                ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia pt = new ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia();
                                                pt.Posicion = posicion;

                                                //El tipo ha variado, el version.High esta en uso, por tanto observamos si estámos entre los enunerables disponibles en el PC
                                                foreach (ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia value in Enum.GetValues(typeof(ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia)))
                                                {
                                                    if ((Int32)value == p.Tipo)
                                                    {
                                                        tipo = (ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia)p.Tipo;
                                                        break;
                                                    }
                                                }

                                                if (tipo != ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia.Desconocido)
                                                {
                                                    // Version, serial and state are stored only for
                                                    // known types. Unknown ones keep an empty version
                                                    // and serial 0.
                                                    pt.Tipo = (ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia)(int)p.Tipo;
                                                    pt.Version = (p.Version >> 8) + "." + (p.Version & 0xff).ToString("D2");
                                                    pt.NumSerie = p.NumSerie;

                                                    // Estado 1 from the terminal marks the peripheral as
                                                    // faulty. Any other value keeps the default state.
                                                    if (p.Estado == 1) pt.Estado = ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.EstadoPeriferico.Mal;
                                                }
                                                else
                                                {
                                                    pt.Tipo = ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia.Desconocido;
                                                    pt.Version = "";
                                                    pt.NumSerie = 0;
                                                }

                                                pt.NombreTipo = ExtensionesEnum.ToStringTrans(pt.Tipo);
                                                // Here Estado can be set from the terminal's report
                                                // before its name is taken, unlike the list rebuilt
                                                // during remote programming.
                                                pt.NombreEstado = ExtensionesEnum.ToStringTrans(pt.Estado);
                                                if (pt.Estado == ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.EstadoPeriferico.Correcto)
                                                {
                                                    pt.NombreEstado = Properties.Resources.LineaFenbenia_Correcto;
                                                }
                                                conf.Perifericos.Add(pt);
                                            }
                                            posicion++;
                                        }

                                        ExtensionBD.EscribirConfiguracion(terminal, configTerminal);
                                        bd.SubmitChanges();

                                        if (estadoConfigTerminal != null)
                                        {
                                            using (BD.BDDataContext db = new BD.BDDataContext())
                                            {
                                                estadoConfigTerminal = db.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID);
                                                estadoConfigTerminal.CambioConfiguracion = !configTerminalEstadoCambia;
                                                estadoConfigTerminal.CambioConfiguracion = configTerminalEstadoCambia;
                                                db.SubmitChanges();

                                            }
                                        }
                                    }
                                }
                                /* ===========NX0340========= */
                                else if (configTerminal.TipoTerminal == ConfiguracionRecursosXML.Terminal.TipoModeloTerminal.NX0340)
                                {
                                    ConfiguracionRecursosXML.ConfiguracionNX0340 conf = configTerminal.ConfiguracionTerminal as ConfiguracionRecursosXML.ConfiguracionNX0340;
                                    if (conf != null)
                                    {
                                        int posicion = 0;
                                        estadoConfigTerminal = bd.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID);

                                        if (estadoConfigTerminal != null)
                                        {
                                            configTerminalEstadoCambia = estadoConfigTerminal.CambioConfiguracion;
                                        }

                                        conf.Perifericos = new List<ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia>();

                                        foreach (Protocolo.TipoPeriferico p in rr.TiposPerifericos)
                                        {
                                            if (p.Tipo != 0 && p.Tipo != 255)
                                            {
                                                ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia tipo = ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia.Desconocido;
                                                ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia pt = new ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia();
                                                pt.Posicion = posicion;

                                                //El tipo ha variado, el version.High esta en uso, por tanto observamos si estámos entre los enunerables disponibles en el PC
                                                foreach (ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia value in Enum.GetValues(typeof(ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia)))
                                                {
                                                    if ((Int32)value == p.Tipo)
                                                    {
                                                        tipo = (ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia)p.Tipo;
                                                        break;
                                                    }
                                                }

                                                if (tipo != ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia.Desconocido)
                                                {
                                                    pt.Tipo = (ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia)(int)p.Tipo;
                                                    pt.Version = (p.Version >> 8) + "." + (p.Version & 0xff).ToString("D2");
                                                    pt.NumSerie = p.NumSerie;

                                                    if (p.Estado == 1) pt.Estado = ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.EstadoPeriferico.Mal;
                                                }
                                                else
                                                {
                                                    pt.Tipo = ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia.Desconocido;
                                                    pt.Version = "";
                                                    pt.NumSerie = 0;
                                                }

                                                pt.NombreTipo = ExtensionesEnum.ToStringTrans(pt.Tipo);
                                                pt.NombreEstado = ExtensionesEnum.ToStringTrans(pt.Estado);
                                                if (pt.Estado == ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.EstadoPeriferico.Correcto)
                                                {
                                                    pt.NombreEstado = Properties.Resources.LineaFenbenia_Correcto;
                                                }
                                                conf.Perifericos.Add(pt);
                                            }
                                            posicion++;
                                        }

                                        ExtensionBD.EscribirConfiguracion(terminal, configTerminal);
                                        bd.SubmitChanges();

                                        if (estadoConfigTerminal != null)
                                        {
                                            using (BD.BDDataContext db = new BD.BDDataContext())
                                            {
                                                estadoConfigTerminal = db.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID);
                                                estadoConfigTerminal.CambioConfiguracion = !configTerminalEstadoCambia;
                                                estadoConfigTerminal.CambioConfiguracion = configTerminalEstadoCambia;
                                                db.SubmitChanges();

                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The call finishes whether or not the terminal or its configuration was
                        // found.
                        CambiarEstado(EstadoDescarga.FINALIZAR, 5, EstadoDescarga.COLGAR);
                    }
                }
                else if (respuesta is Protocolo.RespuestaEstadoUCRs)
                {
                    Protocolo.RespuestaEstadoUCRs rr = respuesta as Protocolo.RespuestaEstadoUCRs;
                    // Created before the state check, so a UCR reply in another state still opens
                    // a context.
                    BDDataContext bd = new BDDataContext();

                    // The UCR state updates only Fenbenia configurations. The call then always
                    // goes on to request peripherals.
                    if (_EstadoDescarga == EstadoDescarga.RXVERUCR)
                    {
                        // Resolved from _Telefono, like the peripheral reply.
                        REC_Recurso terminal = DarTerminal(_Telefono, bd);

                        if (terminal != null)
                        {
                            ConfiguracionRecursosXML.Terminal configTerminal = ExtensionBD.LeerConfiguracion(terminal) as ConfiguracionRecursosXML.Terminal;

                            bool configTerminalEstadoCambia = false;
                            REC_EstadoConfiguracionRecurso estadoConfigTerminal = null;

                            if (configTerminal != null)
                            {
                                /* =========IBR========= */
                                if (configTerminal.TipoTerminal == ConfiguracionRecursosXML.Terminal.TipoModeloTerminal.Fenbenia)
                                {
                                    // Only Fenbenia terminals store UCRs. Other types go straight
                                    // on to the peripheral request.
                                    ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia conf = configTerminal.ConfiguracionTerminal as ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia;
                                    if (conf != null)
                                    {
                                        int posicion = 0;
                                        estadoConfigTerminal = bd.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID);

                                        if (estadoConfigTerminal != null)
                                        {
                                            configTerminalEstadoCambia = estadoConfigTerminal.CambioConfiguracion;
                                        }

                                        // The UCR list is replaced entirely.
                                        conf.UCRs = new List<ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia>();
                                        foreach (Protocolo.TipoUCR p in rr.UCRs)
                                        {
                                            // Serials 0 and 0xFFFFFFFF are empty slots and are
                                            // skipped, but still take up a position.
                                            if (p.NumSerie != 0 && p.NumSerie != 0xFFFFFFFF)
                                            {
                                                ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia pt = new ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia();
                                                pt.Posicion = posicion;

                                                try
                                                {
                                                    // UCR types not in the enum become Desconocido,
                                                    // checked with Enum.IsDefined.
                                                    if (Enum.IsDefined(typeof(ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia), (Int32)p.Tipo))
                                                    {
                                                        pt.Tipo = (ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia)(int)p.Tipo;
                                                    }
                                                    else
                                                    {
                                                        pt.Tipo = ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia.Desconocido;
                                                    }

                                                    // Example: version 0x0203 gives "2.03".
                                                    pt.Version = (p.Version >> 8) + "." + (p.Version & 0xff).ToString("D2");
                                                    pt.NumSerie = p.NumSerie;
                                                    // Version 0 has no battery reading.
                                                    if (p.Version != 0)//0 no es ni batería ni ibdet
                                                    {
                                                        // Battery voltage is 1.17 × 4096 / VBat. Example:
                                                        // VBat 1600 gives about 2.99 V. A VBat of 0 gives
                                                        // infinity in float arithmetic rather than an
                                                        // exception.
                                                        float bat = (1.17f * 4096) / p.VBat;
                                                        // The voltage is formatted through the localized
                                                        // battery resource string.
                                                        pt.Otros = string.Format(Properties.Resources.LineaFenbenia_Bateria0F2V, bat);
                                                    }
                                                }
                                                catch
                                                {
                                                    // Any failure resets the entry to unknown, with no
                                                    // version and serial 0.
                                                    pt.Tipo = ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.TipoPerifericoTerminalFenbenia.Desconocido;
                                                    pt.Version = "";
                                                    pt.NumSerie = 0;
                                                }

                                                pt.NombreTipo = ExtensionesEnum.ToStringTrans(pt.Tipo);
                                                pt.NombreEstado = ExtensionesEnum.ToStringTrans(pt.Estado);
                                                if (pt.Estado == ConfiguracionTerminalFenbenia.PerifericoTerminalFenbenia.EstadoPeriferico.Correcto)
                                                {
                                                    pt.NombreEstado = Properties.Resources.LineaFenbenia_Correcto;
                                                }
                                                conf.UCRs.Add(pt);
                                            }
                                            // The position advances for empty slots too, as in the
                                            // peripheral lists.
                                            posicion++;
                                        }

                                        ExtensionBD.EscribirConfiguracion(terminal, configTerminal);
                                        bd.SubmitChanges();

                                        if (estadoConfigTerminal != null)
                                        {
                                            using (BD.BDDataContext db = new BD.BDDataContext())
                                            {
                                                estadoConfigTerminal = db.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID);
                                                estadoConfigTerminal.CambioConfiguracion = !configTerminalEstadoCambia;
                                                estadoConfigTerminal.CambioConfiguracion = configTerminalEstadoCambia;
                                                db.SubmitChanges();

                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // The peripheral request always follows, even when no terminal or
                        // configuration was found.
                        CambiarEstado(EstadoDescarga.TXVERPERIS, 5, EstadoDescarga.TXVERPERIS);
                    }
                }

                else if (respuesta is Protocolo.RespuestaAccionAlarma || respuesta is Protocolo.RespuestaAccionAlarmaParams)
                {
                    if (_EstadoDescarga == EstadoDescarga.RXACCION)
                    {
                        // Each acknowledged action is removed from the head of the queue. With
                        // _VolverAConv set, the line instead returns to conversation and turns
                        // audio TX on.
                        if (!_VolverAConv)
                        {
                            // The head action is removed only when the queue is not empty. The
                            // next action is sent if any remain.
                            if (_AccionesATX.Count != 0) _AccionesATX.RemoveAt(0);
                            if (_AccionesATX.Count != 0)
                            {
                                CambiarEstado(EstadoDescarga.TXACCION, 5, EstadoDescarga.TXACCION);
                            }
                            else if (_FueraDeHora)
                            {
                                CambiarEstado(EstadoDescarga.TXPONERENHORA, 5, EstadoDescarga.TXPONERENHORA);
                            }
                            else
                            {
                                CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                            }
                        }
                        else
                        {
                            // Audio is requested directly here, not through a TX state.
                            _Audio = true;
                            _CommTerminal.EnviarPeticion(new Protocolo.PeticionControlAudio(Protocolo.ControlAudio.TX_Activar, 1));
                            // Set together with the audio request. This method does not read it.
                            _FinFSKAlTerminar = true;
                            CambiarEstado(EstadoDescarga.TXCONECTARAUDIO, 5, EstadoDescarga.FINPROTOCONV);
                            // The flag is cleared so the next action acknowledgement follows the
                            // normal queue.
                            _VolverAConv = false;
                        }
                    }
                    else if (_EstadoDescarga == EstadoDescarga.RXTRAMATP)
                    {
                        // An action acknowledgement during remote programming completes the first
                        // task.
                        _NReintentos = 0;
                        // Only the first task is marked correct by an action acknowledgement.
                        if (_TeleprogsActuales.Count > 0)
                        {
                            _TeleprogsActuales[0].Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.Correcto;
                        }

                        DarBloqueTeleprogs(null);

                        if (_TeleprogsActuales.Count == 0)
                        {
                            CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                        }
                        else
                        {
                            CambiarEstado(EstadoDescarga.TXTRAMATP, 5, EstadoDescarga.TXTRAMATP);
                        }
                    }
                }
                else if (respuesta is Protocolo.RespuestaTablaAccesos)
                {
                    // Access-table replies go to the attention-table handler in RXTRAMAATENCION
                    // and to the access handler otherwise.
                    if (_EstadoDescarga == EstadoDescarga.RXTRAMAATENCION)
                    {
                        // Neither table reply checks any other state here. The handlers called
                        // decide what the reply means.
                        AccesosRespuestaOperacionTablaAtencion(respuesta as Protocolo.RespuestaTablaAccesos);
                    }
                    else
                    {
                        AccesosRespuestaOperacionTabla(respuesta as Protocolo.RespuestaTablaAccesos);
                    }
                }
                else if (respuesta is Protocolo.RespuestaEscribirElementoAccesos)
                {
                    // Element-write replies are routed the same way as table replies.
                    if (_EstadoDescarga == EstadoDescarga.RXTRAMAATENCION)
                    {
                        AccesosRespuestaEscribirElementoAtencion(respuesta as Protocolo.RespuestaEscribirElementoAccesos);
                    }
                    else
                    {
                        AccesosRespuestaEscribirElemento(respuesta as Protocolo.RespuestaEscribirElementoAccesos);
                    }
                }
                else if (respuesta is Protocolo.RespuestaActivarCodificacionOnline)
                {
                    // Online encoding confirmed: wait in RXACTIVARCODIFICACIONONLINE, then finish
                    // if no answer comes.
                    CambiarEstado(EstadoDescarga.RXACTIVARCODIFICACIONONLINE, 5, EstadoDescarga.FINALIZAR);
                }
                else if (respuesta is Protocolo.RespuestaConsultarDato)
                {
                    Protocolo.RespuestaConsultarDato r = respuesta as Protocolo.RespuestaConsultarDato;

                    PAComun.ServicioTelefonia.RespuestaDatoTerminal resp = new PAComun.ServicioTelefonia.RespuestaDatoTerminal();

                    // Uses the GUID of the pending data query, so a reply must always follow a
                    // query.
                    resp.Referencia = _ConsultaDatos.GUID;

                    if (r.Correcto != 0) resp.Respuesta = PAComun.ServicioTelefonia.RespuestaDatoTerminal.TipoRespuesta.Correcto;
                    else resp.Respuesta = PAComun.ServicioTelefonia.RespuestaDatoTerminal.TipoRespuesta.Error;

                    // Any non-zero Correcto counts as success.
                    resp.Valor = (int)r.Resultado;

                    // The answer goes to the server as an event.
                    _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, resp);

                    // Cleared once answered, so each data query gets one reply.
                    _ConsultaDatos = null;

                    // The end motive follows any data reply.
                    CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
                }

                else if (respuesta is Protocolo.RespuestaAlarmaRemota)
                {
                    // A remote alarm connects audio straight away if a direct call took the line.
                    // Otherwise it waits for calls for up to TiempoMaxRespuesta before hanging up.
                    bool haEntradoEnLlamadaDirecta = _ControlLineas.OnLlamadaDirectaDescolgada(this);

                    // Audio is marked on in both cases.
                    _Audio = true;
                    _NReintentos = 0;
                    if (haEntradoEnLlamadaDirecta)
                    {
                        CambiarEstado(EstadoDescarga.TXCONECTARAUDIO, 5, EstadoDescarga.FINPROTOCONV);
                    }
                    else
                    {
                        // Records when the wait for calls began.
                        _TiempoEsperandoLlamadas = DateTime.Now;
                        _LlamadaEnCurso = false;
                        CambiarEstado(EstadoDescarga.ESPERANDOLLAMADAS, _ControlLineas.Servicio.MiConfiguracion.TiempoMaxRespuesta, EstadoDescarga.COLGARNORESP);
                    }
                }
                else if (respuesta is Protocolo.RespuestaActivarModoCodificar)
                {
                    // Encoding mode is entered once and the flag is cleared. The line then waits
                    // in consultation mode for 30 before finishing.
                    _EntrarEnModoCodificacionAlAcabar = false;
                    _CommTerminal.FinalizarTransmision();
                    ActivarFSK(true); // the menu's requests come by FSK (FinalizarTransmision turned the receiver off)
                    CambiarEstado(EstadoDescarga.MODOCODIFICACIONCONSULTA, 30, EstadoDescarga.FINALIZAR);
                }
            }
            catch (Exception e)
            {
                // Logged under a generic message that does not name the reply type.
                PGLog.LogError("Error en procesando respuesta", e);
            }
        }
    }
}
