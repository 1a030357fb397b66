/*
 * Runs a DTMF protocol with Velbevel terminals over a SIP line. On an answered incoming call it
 * asks for the CIU frame, reads the log pages in checksummed chunks, asks for the minutes since
 * reset and hangs up; on an outgoing call it sends a password and then teleprogramming frames.
 * OnDTMF collects reply tones in _Trama and moves _EstadoDescarga forward, while Worker sends the
 * request for each TX state and applies the per-state and idle timeouts. A finished read is posted
 * as an ATVelbevelProcesarDatos event; OnEventoRecibido queues it and ProcesarDatos decodes its
 * 7-byte records into alarms, attendances, acceptances and incidents in the database. Processing
 * pauses after an alarm until a matching pending action or a 5 s fallback resumes it from
 * _PosicionDatos. State changes go through CambiarEstado so the timeout, fallback and timer move
 * together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BD;
using PAComun;
using VoIP;

namespace Servicio_Telefonia.Drivers_Lineas
{
    public sealed class LineaVelbevel : LineaLogGenerico
    {
        /// <summary>
        /// Terminal type codes returned by ListaTiposConocidos; the list is static, so every
        /// instance hands out the same list object.
        /// </summary>
        static List<int> _ListaTerminalesVelbevel = new List<int>()
        {
             1,
             2
        };

        /// <summary>
        /// Carries one completed log read from the call side to ProcesarDatos. It is sent through
        /// the server, and OnEventoRecibido acts on it only in the line whose GUID equals
        /// GUIDLinea. An instance with Datos null carries no records and is used only to restart a
        /// paused download.
        /// </summary>
        public class ATVelbevelProcesarDatos : PGNucleo.PGEvento
        {
            /// <summary>
            /// Set to now minus MinutosReset when the event is built; each record's minute stamp is
            /// added to it to date the record.
            /// </summary>
            public DateTime FechaReset;
            /// <summary>
            /// Raw log bytes, already decoded from hex tone pairs, read by ProcesarDatos as
            /// consecutive 7-byte records.
            /// </summary>
            public byte[] Datos;
            /// <summary>
            /// Extension taken from the incoming call; ProcesarDatos replaces it with the
            /// identifier from DatosAlarma when no terminal matches it.
            /// </summary>
            public String Extension;
            /// <summary>
            /// The 12 data tones of the last valid CIU frame, kept as text.
            /// </summary>
            public String DatosAlarma;
            /// <summary>
            /// Minutes since reset reported in the RXMINUTOS reply; record stamps larger than it
            /// are rebuilt, and it is stored in the terminal configuration once the download ends.
            /// </summary>
            public int MinutosReset;
            public Guid GUIDLinea;
        }
        /// <summary>
        /// Queue of reads waiting to be decoded. The head stays in place while its processing is
        /// paused and is removed only when it is finished or has failed.
        /// </summary>
        List<ATVelbevelProcesarDatos> _ListaDescargas = new List<ATVelbevelProcesarDatos>();
        /// <summary>
        /// Guards _ListaDescargas and _PosicionDatos between OnEventoRecibido and ProcesarDatos; it
        /// is separate from the lock(this) used by OnDTMF, CambiarEstado and Worker.
        /// </summary>
        object _LockDatos = new object();

        /// <summary>
        /// Worker acts on the TX states, INICIARTP and ERRORTP by sending a request or placing or
        /// ending a call, and OnDTMF collects replies in the RX states. REPOSO, ESPERA, COLGANDO
        /// and LLAMANDOTP have no action of their own and are left only by a timeout, an answer or
        /// a hang-up.
        /// </summary>
        enum EstadoDescarga
        {
            REPOSO,
            TXPETICIONCIU,
            RXCIU,
            TXPETICIONOCUPACION,
            RXOCUPACION,
            TXPETICIONDATOS,
            RXDATOS,
            /// <summary>
            /// Worker sends EnviarPeticion(1, 2, 255) here and then waits in RXMINUTOS for the
            /// 8-tone minutes reply.
            /// </summary>
            TXBORRARLOG,
            RXMINUTOS,
            /// <summary>
            /// Set after Colgar once the output buffer has drained; its fallback is itself, so it
            /// lasts until OnColgar sets REPOSO or a new call is answered.
            /// </summary>
            COLGANDO,
            /// <summary>
            /// A pause with no action; the timeout given to CambiarEstado then moves the line to
            /// the fallback, usually the send step to retry.
            /// </summary>
            ESPERA,
            INICIARTP,
            /// <summary>
            /// Outgoing teleprogramming call is ringing; OnDescolgar moves on to TXPASSTP when it
            /// is answered, and the 60 s idle hang-up does not apply here.
            /// </summary>
            LLAMANDOTP,
            TXPASSTP,
            RXPASSTP,
            TXTRAMATP,
            RXTRAMATP,
            ERRORTP
        }

        /// <summary>
        /// Written under lock(this) by CambiarEstado and Worker, and assigned directly by OnColgar
        /// and OnDescolgar; TextoEstado and Teleprogramando read it.
        /// </summary>
        EstadoDescarga _EstadoDescarga = EstadoDescarga.REPOSO;
        /// <summary>
        /// Time of the last tone or answer; Worker hangs up after 60 s without one, except in
        /// LLAMANDOTP.
        /// </summary>
        DateTime _TiempoUltimoTono = DateTime.Now;
        /// <summary>
        /// Start of the per-state timer, restarted by every state change and by some valid tones,
        /// and compared with _TimeoutEstado in Worker.
        /// </summary>
        DateTime _TiempoUltimoEstado = DateTime.Now;
        /// <summary>
        /// Seconds the current state may last before Worker switches to _EstadoTimeout.
        /// </summary>
        int _TimeoutEstado;
        /// <summary>
        /// Extension of the incoming call, normalised in OnLlamando and copied into each data
        /// event.
        /// </summary>
        String _Telefono;
        /// <summary>
        /// Attempts made by the current send step. Each valid reply that starts a new step sets it
        /// back to 0, and Worker hangs up once it exceeds the step's limit.
        /// </summary>
        int _NumReps;
        /// <summary>
        /// Log page being read; it starts at 2 after the CIU and goes up by one per full page, up
        /// to 15.
        /// </summary>
        int _Pagina;
        /// <summary>
        /// Bytes still to read on the current page, taken from the occupancy reply and reduced by
        /// each data chunk.
        /// </summary>
        int _NumBytesPend;
        /// <summary>
        /// Byte offset within the page for the next data request; it starts at 0 for each page.
        /// </summary>
        int _Offset;
        /// <summary>
        /// Number of tones the RXDATOS reply must have, set by Worker when it sends the data
        /// request.
        /// </summary>
        int _TamRespuestaEsperada;
        /// <summary>
        /// When set, Worker hangs up as soon as BufferTerminado reports the queued tones have been
        /// played.
        /// </summary>
        bool _ColgarAlAcabar;
        /// <summary>
        /// True while ProcesarDatos is paused after an alarm; a matching pending-action event or
        /// Worker's 5 s fallback clears it.
        /// </summary>
        bool _EsperandoRespuesta;
        /// <summary>
        /// Record date of the awaited alarm, compared with the alarm's FechaCreacion.
        /// </summary>
        DateTime _FechaEsperada;
        /// <summary>
        /// Room ID of the awaited alarm, compared with the alarm's IDZona.
        /// </summary>
        int _HabitacionEsperada;
        /// <summary>
        /// Time the wait started, used for Worker's 5 s fallback.
        /// </summary>
        DateTime _FechaPeticion;

        /// <summary>
        /// Tones of the reply being collected; cleared before each request is sent.
        /// </summary>
        List<char> _Trama = new List<char>();
        
        /// <summary>
        /// Index in the head download's Datos of the next record to decode; it grows in steps of 7
        /// and is kept across a pause.
        /// </summary>
        int _PosicionDatos;

        /// <summary>
        /// State Worker switches to when _TimeoutEstado has passed.
        /// </summary>
        EstadoDescarga _EstadoTimeout = EstadoDescarga.REPOSO;
        /// <summary>
        /// Set from tones 2 to 13 of a valid CIU frame and copied into the data event.
        /// </summary>
        String _DatosAlarma;
        /// <summary>
        /// Hex tones gathered over all chunks and pages of one call; OnDescolgar empties it and
        /// EnviarEventoDatos decodes it.
        /// </summary>
        String _DatosRecibidos;

        /// <summary>
        /// Teleprogramming job in progress, or null when there is none.
        /// </summary>
        ATControlLineas.Teleprogramacion _TeleprogActual;
        /// <summary>
        /// Frames still to send for a multi-frame parameter; 0 means the next frame is the first
        /// one, or that the job is done once its reply is acknowledged.
        /// </summary>
        int _TramasPend;
        /// <summary>
        /// A tone's value is its index here, so ConvertirADTMF is Tonos[value] and ConvertirAValor
        /// is the reverse lookup.
        /// </summary>
        const String Tonos = "D1234567890*#ABC";
        /// <summary>
        /// Sent by EnviarPass, which reads each of its four characters as a hex digit.
        /// </summary>
        const String PasswordTP = "2001";
        /// <summary>
        /// Shows the protocol state only when the line state is SIP_RINGING or SIP_REPOSO, and the
        /// idle resource text otherwise.
        /// </summary>
        public override string TextoEstado
        {
            get
            {
                if (Estado == EstadoLinea.SIP_RINGING || Estado == EstadoLinea.SIP_REPOSO)
                {
                    return _EstadoDescarga.ToString();
                }
                else
                {
                    return Properties.Resources.ATLinea_Reposo;
                }
            }            
        }

        /// <summary>
        /// This line has no XML configuration: the getter gives an empty string and the setter
        /// ignores what it is given.
        /// </summary>
        public override String ConfiguracionXML
        {
            get
            {
                return "";
            }
            set
            {

            }
        }

        public override string NombreTipoLinea
        {
            get
            {
                return Properties.Resources.LineaDeRecepcionDeDatosVelbevel;
            }
        }


        /// <summary>
        /// Returns the shared static list, so a caller that changes it changes it for every
        /// instance.
        /// </summary>
        public override List<int> ListaTiposConocidos
        {
            get { return _ListaTerminalesVelbevel; }
        }

        /// <summary>
        /// INICIARTP and ERRORTP also count, so the line reports teleprogramming from the moment
        /// Teleprogramar accepts a job until the state leaves these values, normally when OnColgar
        /// sets REPOSO.
        /// </summary>
        public override bool Teleprogramando
        {
            get
            {
                // Teleprogramming also counts TXBORRARLOG, since the export test uses the same
                // request.
                if (_EstadoDescarga == EstadoDescarga.INICIARTP ||
                _EstadoDescarga == EstadoDescarga.LLAMANDOTP ||
                _EstadoDescarga == EstadoDescarga.TXPASSTP ||
                _EstadoDescarga == EstadoDescarga.RXPASSTP ||
                _EstadoDescarga == EstadoDescarga.TXTRAMATP ||
                _EstadoDescarga == EstadoDescarga.RXTRAMATP ||
                _EstadoDescarga == EstadoDescarga.TXBORRARLOG ||
                _EstadoDescarga == EstadoDescarga.ERRORTP)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Ends the protocol run for a hang-up and settles any teleprogramming job still waiting.
        /// _Trama, _NumReps and _DatosRecibidos are not touched here; OnDescolgar clears them when
        /// the next call is answered.
        /// </summary>
        public override void OnColgar(string CallID, CallEndReason Razon, bool Pendiente, uint q931)
        {
            // A hang-up with reason EXTRANGERO is ignored and the download state is kept.
            if (Razon == CallEndReason.EndedByRefusal)
            {
                
                return;
            }

            // REPOSO has no Worker action, so any request or retry loop stops from here on.
            _EstadoDescarga = EstadoDescarga.REPOSO;
            if (_TeleprogActual != null)
            {
                // A job still waiting when the terminal hangs up is marked failed, and an incident
                // is logged.
                if (_TeleprogActual.Estado == PAComun.ServicioTelefonia.EstadoTeleprogramacion.ESPERANDO)
                {
                    _TeleprogActual.Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.ERROR;
                    _TeleprogActual.TextoError = Properties.Resources.LineaVelbevel_ElTerminalHaColgado;

                    // The incident is written inside try because DarIDTerminal throws for an
                    // unknown extension; the error is only logged, and _TeleprogActual is still
                    // cleared below.
                    try
                    {
                        BDDataContext dc = new BDDataContext();
                        dc.REC_CrearNuevaIncidencia(DateTime.Now, DarIDTerminal(_TeleprogActual.Extension, dc), -10, _TeleprogActual.TextoError);
                        dc.SubmitChanges();
                    }
                    catch (Exception ex)
                    {
                        PGNucleo.PGLog.LogError("Error teleprogramacion", ex);
                    }
                }
            }
            // Cleared on every hang-up except a refusal, whether the job ended OK, failed or was
            // still waiting.
            _TeleprogActual = null;
            Log("Colgado: {0}", Razon.ToString());
        }

        /// <summary>
        /// Firmware and parameter-reading jobs are refused; other jobs start an outgoing call, and
        /// after 10 s the line falls back to ERRORTP.
        /// </summary>
        internal override bool Teleprogramar(ATControlLineas.Teleprogramacion teleprogramacion)
        {
            if (teleprogramacion.Tipo == ATControlLineas.Teleprogramacion.TipoProgramacion.FIRMWARE)
            {
                teleprogramacion.Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.NOSOPORTADO;
                teleprogramacion.TextoError = Properties.Resources.LineaVelbevel_ElTerminalNoAdmiteActualizacionDeFirmware;
                return false;
            }
            else if (teleprogramacion.Tipo == ATControlLineas.Teleprogramacion.TipoProgramacion.TELELEER)
            {
                teleprogramacion.Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.NOSOPORTADO;
                teleprogramacion.TextoError = Properties.Resources.LineaVelbevel_ElTerminalNoAdmiteLecturaDeParametros;
                return false;
            }


            // Stored before the state change because Worker's INICIARTP step reads _TeleprogActual
            // to build the call URL.
            _TeleprogActual = teleprogramacion;
            // Worker runs INICIARTP even while the line is not in a call, so the outgoing call is
            // placed on the next Worker tick.
            CambiarEstado(EstadoDescarga.INICIARTP, 10, EstadoDescarga.ERRORTP);
            return true;
        }

        /// <summary>
        /// Packs the finished read into an event and posts it to the server; it is called from
        /// OnDTMF while lock(this) is held, and the record decoding and database work run where the
        /// event is received, in OnEventoRecibido.
        /// </summary>
        void EnviarEventoDatos(int minutosReset)
        {
            ATVelbevelProcesarDatos ev = new ATVelbevelProcesarDatos();
            // The terminal's reset time is found by going back the reported minutes from now; each
            // record is dated relative to it.
            ev.FechaReset = DateTime.Now.AddMinutes(-minutosReset);
            // Integer division drops an odd last tone, e.g. 37 tones give 18 bytes.
            ev.Datos = new byte[_DatosRecibidos.Length / 2];
            ev.Extension = _Telefono;
            ev.DatosAlarma = _DatosAlarma;
            ev.MinutosReset = minutosReset;
            ev.GUIDLinea = GUID;
            for (int i = 0; i < ev.Datos.Length; i++)
            {
                // Two hex tones make one byte, e.g. "2C" gives 0x2C.
                byte val = (byte)(ConvertirAValor(_DatosRecibidos[2 * i]) * 16 + ConvertirAValor(_DatosRecibidos[2 * i + 1]));
                ev.Datos[i] = val;
            }
            // Posted through the server instead of queued directly, so this line receives it in
            // OnEventoRecibido like any other event.
            _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, ev);
        }


        /// <summary>
        /// Searches every configured resource of type -5, loaded into memory, for one whose
        /// "Telefono" configuration field equals the extension, using
        /// ATControlLineas.BuscarTerminalPorCampo. When none matches it records a -3 incident and
        /// throws, so it never returns null.
        /// </summary>
        REC_Recurso DarTerminal(String extension, BDDataContext dc)
        {
            REC_Recurso zParaLlamar = ATControlLineas.BuscarTerminalPorCampo(dc.REC_Recursos.Where(x => 
            x.IDTipoRecurso == -5 &&
            x.Configuracion != null).ToList(), "Telefono", extension);
            if (zParaLlamar == null)
            {
                using (BDDataContext DC = new BDDataContext())
                {
                    // The incident goes through its own context and is submitted before the throw,
                    // so it is stored whether or not the caller ever submits dc.
                    DC.REC_CrearNuevaIncidencia(DateTime.Now, null, -3, Properties.Resources.LineaFenbenia_Extension + " " + extension);
                    DC.SubmitChanges();
                    throw new Exception("No se ha encontrado la habitación a partir de la extension");
                }

            }
            return zParaLlamar;
        }

        /// <summary>
        /// Same search as DarTerminal but returns the terminal's PLA_Zona, which is null when the
        /// terminal has no zone; only a missing terminal throws.
        /// </summary>
        PLA_Zona DarHabitacion(String extension, BDDataContext dc)
        {
            REC_Recurso zParaLlamar = ATControlLineas.BuscarTerminalPorCampo(dc.REC_Recursos.Where(x =>
            x.IDTipoRecurso == -5 &&
            x.Configuracion != null).ToList(), "Telefono", extension);
            if (zParaLlamar == null)
            {
                using (BDDataContext DC = new BDDataContext())
                {
                    DC.REC_CrearNuevaIncidencia(DateTime.Now, null, -3, Properties.Resources.LineaFenbenia_Extension + " " + extension);
                    DC.SubmitChanges();
                    throw new Exception("No se ha encontrado la habitación a partir de la extension");
                }

            }
            return zParaLlamar.PLA_Zona;
        }

        /// <summary>
        /// Unlike DarHabitacion, also throws when the terminal exists but has no zone, after
        /// logging the same -3 incident.
        /// </summary>
        int DarIDHabitacion(String extension, BDDataContext dc)
        {
            PLA_Zona z = DarHabitacion(extension, dc);

            if (z == null)
            {
                using (BDDataContext DC = new BDDataContext())
                {
                    DC.REC_CrearNuevaIncidencia(DateTime.Now, null, -3, Properties.Resources.LineaFenbenia_Extension + " " + extension);
                    DC.SubmitChanges();
                    throw new Exception("El terminal no esta asociado a una habitación");
                }
            }

            return z.ID;
        }

        /// <summary>
        /// Returns the ID of the resource found by DarTerminal, which throws after logging its
        /// incident when the extension is unknown.
        /// </summary>
        int DarIDTerminal(String extension, BDDataContext dc)
        {
            REC_Recurso z = DarTerminal(extension, dc);
            if (z == null)
            {
                using (BDDataContext DC = new BDDataContext())
                {
                    DC.REC_CrearNuevaIncidencia(DateTime.Now, null, -3, Properties.Resources.LineaFenbenia_Extension + " " + extension);
                    DC.SubmitChanges();
                    throw new Exception("No se ha encontrado el terminal");
                }
            }
            return z.ID;
        }

        /// <summary>
        /// Returns the configured resources with no parent in the room or its child zones, plus
        /// those whose parent is the terminal.
        /// </summary>
        List<REC_Recurso> DarRecursosEnHabitacion(String extension, BDDataContext dc)
        {
            REC_Recurso terminal = DarTerminal(extension, dc);
            // habitacion.ID is read without a check below, so a terminal with no zone makes this
            // method throw.
            PLA_Zona habitacion = terminal.PLA_Zona;
            var hijas = dc.PLA_LeerZonasHijas(habitacion.ID).Select(x => x.IDZona).ToList();
            // The room itself is added so resources placed directly in it match, not only those in
            // its child zones.
            hijas.Add(habitacion.ID);
            // Filters only by zone, parent and a non-null configuration; each caller then keeps
            // the resources whose configuration is the class it needs.
            return dc.REC_Recursos.Where(x=>((x.IDRecursoPadre == null && hijas.Contains(x.IDZona)) || (x.IDRecursoPadre != null && x.IDRecursoPadre == terminal.ID)) && x.Configuracion != null).ToList();

        }

        /// <summary>
        /// Finds the wired device at the given position in the terminal's room. The display name is
        /// the generic device's own name, or the type name plus its 1-based rank by Orden among
        /// devices of that type.
        /// </summary>
        REC_Recurso DarDispositivoCableado(String extension, int numero, out String nombre, BDDataContext dc)
        {
            List<REC_Recurso> listaiCab = DarRecursosEnHabitacion(extension, dc);
            foreach (REC_Recurso dispositivo in listaiCab)
            {
                // The 'as' cast gives null for resources whose configuration is another class, so
                // those are skipped.
                PAComun.ConfiguracionRecursosXML.Dispositivo_Cableado dicab = PAComun.ExtensionBD.LeerConfiguracion(dispositivo) as PAComun.ConfiguracionRecursosXML.Dispositivo_Cableado;
                if (dicab != null)
                {
                    // The first device with a matching Posicion is returned; a second device at
                    // the same position is never chosen.
                    if (dicab.Posicion == numero)
                    {
                        int indice = 1;
                        nombre = null;
                        // A -12 resource whose configuration is the generic class takes its name
                        // from NombreAMostrar and skips the ranking; if that cast fails it falls
                        // through to the ranking below.
                        if (dispositivo.IDTipoRecurso == -12)
                        {
                            //Genérico
                            PAComun.ConfiguracionRecursosXML.Dispositivo_CableadoGenerico dicabG = dicab as PAComun.ConfiguracionRecursosXML.Dispositivo_CableadoGenerico;
                            if (dicabG != null)
                            {
                                nombre = dicabG.NombreAMostrar;
                                
                                return dispositivo;
                            }
                        }
                        // The rank counts only devices of the same type that have a wired
                        // configuration, ordered by Orden, e.g. the second such button is "<type>
                        // 2".
                        foreach (var dcab in listaiCab.Where(x => x.IDTipoRecurso == dispositivo.IDTipoRecurso && (PAComun.ExtensionBD.LeerConfiguracion(x) as PAComun.ConfiguracionRecursosXML.Dispositivo_Cableado) != null).OrderBy(x => (PAComun.ExtensionBD.LeerConfiguracion(x) as PAComun.ConfiguracionRecursosXML.Dispositivo_Cableado).Orden))
                        {
                            if (dispositivo.ID == dcab.ID)
                            {
                                nombre = String.Format("{0} {1}", dispositivo.REC_TipoRecurso.Nombre, indice);
                                break;
                            }
                            indice++;
                        }

                        // The description is used only when the ranking loop left nombre null.
                        if (nombre == null)
                        {
                            nombre = dispositivo.Descripcion;
                        }

                        return dispositivo;
                    }
                }
            }

            // No device at that position: an incident is logged and null is returned, so the
            // caller falls back to the terminal.
            using (BDDataContext DC = new BDDataContext())
            {
                // DarIDTerminal uses the caller's dc while the incident goes through DC; if the
                // terminal lookup throws, no -5 incident is written and the exception reaches the
                // caller.
                DC.REC_CrearNuevaIncidencia(DateTime.Now, DarIDTerminal(extension, dc), -5, String.Format(Properties.Resources.LineaVelbevel_RecursoEntrada0EnLaHabitacion1, numero, extension));
                DC.SubmitChanges();
                nombre = "Terminal";
                return null;
            }
        }

        /// <summary>
        /// Returns the -3 resource in the child zone of the terminal's room whose Posicion equals
        /// numero, or null after logging a -5 incident.
        /// </summary>
        REC_Recurso DarUCR(String extension, int numero, BDDataContext dc)
        {
            // Throws if the terminal or its room cannot be found, before any zone is searched.
            int idhab = DarIDHabitacion(extension, dc);

            // A UCR is looked up by the Posicion of a child zone; the first zone that matches ends
            // the search, even if it holds no UCR.
            var zonas = dc.PLA_LeerZonasHijas(idhab).Select(x => x.IDZona).ToList();
            foreach(var zid in zonas)
            {
                if (dc.PLA_Zonas.FirstOrDefault(x => x.ID == zid).Posicion == numero)
                {
                    // Only the first -3 resource in that zone is taken.
                    REC_Recurso ucr = dc.REC_Recursos.FirstOrDefault(x => x.IDZona == zid && x.IDTipoRecurso == -3);
                    if (ucr != null)
                    {
                        return ucr;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            using (BDDataContext DC = new BDDataContext())
            {
                DC.REC_CrearNuevaIncidencia(DateTime.Now, DarIDTerminal(extension, dc), -5, String.Format(Properties.Resources.LineaVelbevel_UCR0EnLaHabitacion1, numero, extension));
                DC.SubmitChanges();
                return null;
            }
        }

        /// <summary>
        /// Returns the first resource in the terminal's room whose configuration is
        /// Tirador_Inalambrico with the given Posicion, or null after logging a -5 incident.
        /// </summary>
        REC_Recurso DarIDTiradorIn(String extension, int numero, BDDataContext dc)
        {
            List<REC_Recurso> listaiCab = DarRecursosEnHabitacion(extension, dc);
            foreach (REC_Recurso recurso in listaiCab)
            {
                PAComun.ConfiguracionRecursosXML.Tirador_Inalambrico dicab = PAComun.ExtensionBD.LeerConfiguracion(recurso) as PAComun.ConfiguracionRecursosXML.Tirador_Inalambrico;
                if (dicab != null)
                {
                    if (dicab.Posicion == numero)
                    {
                        return recurso;
                    }
                }
            }

            using (BDDataContext DC = new BDDataContext())
            {
                DC.REC_CrearNuevaIncidencia(DateTime.Now, DarIDTerminal(extension, dc), -5, String.Format(Properties.Resources.LineaVelbevel_TiradorInalambrico0EnLaHabitacion1, numero, extension));
                DC.SubmitChanges();
                return null;
            }
        }

        /// <summary>
        /// Finds the person linked to an RFID card by comparing each card's CodigoRFID with the
        /// tag, ignoring case.
        /// </summary>
        PAC_Persona DarPersonaPorTag(String tag, BDDataContext dc)
        {
           

            // Every configured -2 resource is loaded and its configuration cast to
            // Dispositivo_RFID, so the comparison runs in memory, not in the database.
            REC_Recurso tarjeta = dc.REC_Recursos.Where(x =>
            x.IDTipoRecurso == -2 &&
            x.Configuracion != null).ToList().Where(x => (((PAComun.ConfiguracionRecursosXML.Dispositivo_RFID) x.LeerConfiguracion()).CodigoRFID).Equals(tag, StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault();

            if (tarjeta == null)
            {
                using (BDDataContext DC = new BDDataContext())
                {
                    DC.REC_CrearNuevaIncidencia(DateTime.Now, null, -7, String.Format("Tarjeta {0}", tag));
                    DC.SubmitChanges();
                    throw new Exception(String.Format("No se ha encontrado la tarjeta {0} en la BD", tag));
                }
            }

            // A card with no person logs a -15 incident but does not throw; null is returned.
            if (tarjeta.PAC_Persona == null)
            {
                using (BDDataContext DC = new BDDataContext())
                {
                    DC.REC_CrearNuevaIncidencia(DateTime.Now, null, -15, String.Format("Tarjeta {0}", tag));
                    DC.SubmitChanges();
                }
            }
            return tarjeta.PAC_Persona;
        }

        /// <summary>
        /// ProcesarEventoFlash's answer to ProcesarDatos: CONTINUAR goes on with the next record,
        /// ESPERAR pauses the download until the alarm just raised is confirmed.
        /// </summary>
        enum EjecucionEvento
        {
            CONTINUAR,
            ESPERAR
        }

        /// <summary>
        /// GenerarAlarma maps PULSADOR1 and PULSADOR2 to wired positions 1 and 2, TIRADOR1 and
        /// TIRADOR2 to wired positions 3 and 4, TIRADORIN1 and TIRADORIN2 to wireless positions 1
        /// and 2, and UCR1 to UCR6 to child-zone positions 1 to 6.
        /// </summary>
        internal enum TipoAlarma
        {
            BOTON,
            TIRADOR1,
            TIRADOR2,
            PULSADOR1,
            PULSADOR2,
            TIRADORIN1,
            TIRADORIN2,
            UCR1,
            UCR2,
            UCR3,
            UCR4,
            UCR5,
            UCR6
        }

        /// <summary>
        /// Resolves the resource that caused the alarm, falling back to the terminal itself when
        /// the sub-device is not configured, then raises an alarm addressed to all workers.
        /// </summary>
        void GenerarAlarma(TipoAlarma tipoAlarma, DateTime fecha, String extension, BDDataContext dc)
        {
            // Referencia is set only for UCR alarms whose UCR has a person linked; every other
            // alarm leaves it at its default.
            PAComun.SistemaAvisos.SAAviso evento = new PAComun.SistemaAvisos.SAAviso();
            PAComun.SistemaAvisos.SAActorAviso_Recurso rec = new PAComun.SistemaAvisos.SAActorAviso_Recurso();
            String texto = "";
            switch (tipoAlarma)
            {
                case TipoAlarma.BOTON:
                    rec.IDTipoRecurso = -5;
                    rec.ID = DarIDTerminal(extension, dc);
                    // Lookup helpers throw when the extension is unknown, after logging an
                    // incident; callers rely on that exception instead of a null.
                    texto = String.Format(global::Servicio_Telefonia.Properties.Resources.ATMonitorCSTA_AlarmaDeBotonEn0, DarHabitacion(extension, dc).Nombre);
                    break;
                case TipoAlarma.PULSADOR1:
                    {
                        String basura;
                        // basura receives the device's display name; when no device is found it
                        // comes back as "Terminal" and is then replaced by the push-button test
                        // text below.
                        REC_Recurso pul1 = DarDispositivoCableado(extension, 1, out basura, dc);

                        if (pul1 != null)
                        {
                            rec.IDTipoRecurso = pul1.IDTipoRecurso;
                            rec.ID = pul1.ID;
                            texto = String.Format(global::Servicio_Telefonia.Properties.Resources.LineaVelbevel_AlarmaDe0En1, basura, DarHabitacion(extension, dc).Nombre);
                        }
                        else
                        {
                            // When the button is not configured the alarm is still raised but
                            // attributed to the terminal; DarDispositivoCableado has already
                            // logged a -5 incident.
                            REC_Recurso ter = DarTerminal(extension, dc);
                            basura = global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_PruebaEventoPulsador;
                            rec.IDTipoRecurso = ter.IDTipoRecurso;
                            rec.ID = ter.ID;
                            texto = String.Format(global::Servicio_Telefonia.Properties.Resources.LineaVelbevel_AlarmaDe0En1, basura, DarHabitacion(extension, dc).Nombre);
                        }

                        break;
                    }
                case TipoAlarma.PULSADOR2:
                    {
                        String basura;
                        REC_Recurso pul1 = DarDispositivoCableado(extension, 2, out basura, dc);

                        if (pul1 != null)
                        {
                            rec.IDTipoRecurso = pul1.IDTipoRecurso;
                            rec.ID = pul1.ID;
                            texto = String.Format(global::Servicio_Telefonia.Properties.Resources.LineaVelbevel_AlarmaDe0En1, basura, DarHabitacion(extension, dc).Nombre);
                        }
                        else
                        {
                            REC_Recurso ter = DarTerminal(extension, dc);
                            basura = global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_PruebaEventoPulsador;
                            rec.IDTipoRecurso = ter.IDTipoRecurso;
                            rec.ID = ter.ID;
                            texto = String.Format(global::Servicio_Telefonia.Properties.Resources.LineaVelbevel_AlarmaDe0En1, basura, DarHabitacion(extension, dc).Nombre);
                        }
                        break;
                    }
                case TipoAlarma.TIRADOR1:
                    {
                        String basura;
                        // Wired position 3, after the two push buttons at positions 1 and 2.
                        REC_Recurso tir1 = DarDispositivoCableado(extension, 3, out basura, dc);

                        if (tir1 != null)
                        {
                            rec.IDTipoRecurso = tir1.IDTipoRecurso;
                            rec.ID = tir1.ID;
                            texto = String.Format(global::Servicio_Telefonia.Properties.Resources.LineaVelbevel_AlarmaDe0En1, basura, DarHabitacion(extension, dc).Nombre);
                        }
                        else
                        {
                            REC_Recurso ter = DarTerminal(extension, dc);
                            basura = global::Servicio_Telefonia.Properties.Resources.ATControlLineas_Tirador;
                            rec.IDTipoRecurso = ter.IDTipoRecurso;
                            rec.ID = ter.ID;
                            texto = String.Format(global::Servicio_Telefonia.Properties.Resources.LineaVelbevel_AlarmaDe0En1, basura, DarHabitacion(extension, dc).Nombre);
                        }
                        break;
                    }
                case TipoAlarma.TIRADOR2:
                    {
                        String basura;
                        REC_Recurso tir2 = DarDispositivoCableado(extension, 4, out basura, dc);

                        if (tir2 != null)
                        {
                            rec.IDTipoRecurso = tir2.IDTipoRecurso;
                            rec.ID = tir2.ID;
                            texto = String.Format(global::Servicio_Telefonia.Properties.Resources.LineaVelbevel_AlarmaDe0En1, basura, DarHabitacion(extension, dc).Nombre);
                        }
                        else
                        {
                            REC_Recurso ter = DarTerminal(extension, dc);
                            basura = global::Servicio_Telefonia.Properties.Resources.ATControlLineas_Tirador;
                            rec.IDTipoRecurso = ter.IDTipoRecurso;
                            rec.ID = ter.ID;
                            texto = String.Format(global::Servicio_Telefonia.Properties.Resources.LineaVelbevel_AlarmaDe0En1, basura, DarHabitacion(extension, dc).Nombre);
                        }
                        break;
                    }
                case TipoAlarma.TIRADORIN1:
                    {
                        REC_Recurso tir1 = DarIDTiradorIn(extension, 1, dc);
                        if (tir1 != null)
                        {
                            // The -8 type is set directly here, while wired devices copy their own
                            // IDTipoRecurso.
                            rec.IDTipoRecurso = -8;
                            rec.ID = tir1.ID;
                            texto = String.Format(global::Servicio_Telefonia.Properties.Resources.ATMonitorCSTA_AlarmaDeTiradorInalambrico1En0, DarHabitacion(extension, dc).Nombre);
                        }
                        else
                        {
                            REC_Recurso ter = DarTerminal(extension, dc);
                            String basura = global::Servicio_Telefonia.Properties.Resources.LineaVelbevel_TiradorInalambrico;
                            rec.IDTipoRecurso = ter.IDTipoRecurso;
                            rec.ID = ter.ID;
                            texto = String.Format(global::Servicio_Telefonia.Properties.Resources.LineaVelbevel_AlarmaDe0En1, basura, DarHabitacion(extension, dc).Nombre);
                        }
                        break;
                    }
                case TipoAlarma.TIRADORIN2:
                    {
                        REC_Recurso tir2 = DarIDTiradorIn(extension, 2, dc);
                        if (tir2 != null)
                        {
                            rec.IDTipoRecurso = -8;
                            rec.ID = tir2.ID;
                            texto = String.Format(global::Servicio_Telefonia.Properties.Resources.ATMonitorCSTA_AlarmaDeTiradorInalambrico2En0, DarHabitacion(extension, dc).Nombre);
                        }
                        else
                        {
                            REC_Recurso ter = DarTerminal(extension, dc);
                            String basura = global::Servicio_Telefonia.Properties.Resources.LineaVelbevel_TiradorInalambrico;
                            rec.IDTipoRecurso = ter.IDTipoRecurso;
                            rec.ID = ter.ID;
                            texto = String.Format(global::Servicio_Telefonia.Properties.Resources.LineaVelbevel_AlarmaDe0En1, basura, DarHabitacion(extension, dc).Nombre);
                        }
                        break;
                    }
                case TipoAlarma.UCR1:
                    {
                        REC_Recurso ucr1 = DarUCR(extension, 1, dc);
                        if (ucr1 != null)
                        {
                            rec.IDTipoRecurso = -3;
                            rec.ID = ucr1.ID;
                            if (ucr1.PAC_Persona != null)
                            {
                                evento.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Cliente();
                                evento.Referencia.ID = ucr1.PAC_Persona.ID;
                            }
                        }
                        else
                        {
                            REC_Recurso ter = DarTerminal(extension, dc);
                            rec.IDTipoRecurso = ter.IDTipoRecurso;
                            rec.ID = ter.ID;
                        }
                        // The text names only the room, so it is the same whether the UCR or the
                        // terminal fallback is the origin.
                        texto = String.Format(global::Servicio_Telefonia.Properties.Resources.ATMonitorCSTA_AlarmaDeUCREn0, DarHabitacion(extension, dc).Nombre);
                        break;
                    }
                case TipoAlarma.UCR2:
                    {
                        REC_Recurso ucr1 = DarUCR(extension, 2, dc);
                        if (ucr1 != null)
                        {
                            rec.IDTipoRecurso = -3;
                            rec.ID = ucr1.ID;
                            if (ucr1.PAC_Persona != null)
                            {
                                evento.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Cliente();
                                evento.Referencia.ID = ucr1.PAC_Persona.ID;
                            }
                        }
                        else
                        {
                            REC_Recurso ter = DarTerminal(extension, dc);
                            rec.IDTipoRecurso = ter.IDTipoRecurso;
                            rec.ID = ter.ID;
                        }
                        texto = String.Format(global::Servicio_Telefonia.Properties.Resources.ATMonitorCSTA_AlarmaDeUCREn0, DarHabitacion(extension, dc).Nombre);
                        break;
                    }
                case TipoAlarma.UCR3:
                    {
                        REC_Recurso ucr1 = DarUCR(extension, 3, dc);
                        if (ucr1 != null)
                        {
                            rec.IDTipoRecurso = -3;
                            rec.ID = ucr1.ID;
                            if (ucr1.PAC_Persona != null)
                            {
                                evento.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Cliente();
                                evento.Referencia.ID = ucr1.PAC_Persona.ID;
                            }
                        }
                        else
                        {
                            REC_Recurso ter = DarTerminal(extension, dc);
                            rec.IDTipoRecurso = ter.IDTipoRecurso;
                            rec.ID = ter.ID;
                        }
                        texto = String.Format(global::Servicio_Telefonia.Properties.Resources.ATMonitorCSTA_AlarmaDeUCREn0, DarHabitacion(extension, dc).Nombre);
                        break;
                    }
                case TipoAlarma.UCR4:
                    {
                        REC_Recurso ucr1 = DarUCR(extension, 4, dc);
                        if (ucr1 != null)
                        {
                            rec.IDTipoRecurso = -3;
                            rec.ID = ucr1.ID;
                            if (ucr1.PAC_Persona != null)
                            {
                                evento.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Cliente();
                                evento.Referencia.ID = ucr1.PAC_Persona.ID;
                            }
                        }
                        else
                        {
                            REC_Recurso ter = DarTerminal(extension, dc);
                            rec.IDTipoRecurso = ter.IDTipoRecurso;
                            rec.ID = ter.ID;
                        }
                        texto = String.Format(global::Servicio_Telefonia.Properties.Resources.ATMonitorCSTA_AlarmaDeUCREn0, DarHabitacion(extension, dc).Nombre);
                        break;
                    }
                case TipoAlarma.UCR5:
                    {
                        REC_Recurso ucr1 = DarUCR(extension, 5, dc);

                        if (ucr1 != null)
                        {
                            rec.IDTipoRecurso = -3;
                            rec.ID = ucr1.ID;
                            if (ucr1.PAC_Persona != null)
                            {
                                evento.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Cliente();
                                evento.Referencia.ID = ucr1.PAC_Persona.ID;
                            }
                        }
                        else
                        {
                            REC_Recurso ter = DarTerminal(extension, dc);
                            rec.IDTipoRecurso = ter.IDTipoRecurso;
                            rec.ID = ter.ID;
                        }
                        texto = String.Format(global::Servicio_Telefonia.Properties.Resources.ATMonitorCSTA_AlarmaDeUCREn0, DarHabitacion(extension, dc).Nombre);
                        break;
                    }
                case TipoAlarma.UCR6:
                    {
                        REC_Recurso ucr1 = DarUCR(extension, 6, dc);

                        if (ucr1 != null)
                        {
                            rec.IDTipoRecurso = -3;
                            rec.ID = ucr1.ID;
                            if (ucr1.PAC_Persona != null)
                            {
                                evento.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Cliente();
                                evento.Referencia.ID = ucr1.PAC_Persona.ID;
                            }
                        }
                        else
                        {
                            REC_Recurso ter = DarTerminal(extension, dc);
                            rec.IDTipoRecurso = ter.IDTipoRecurso;
                            rec.ID = ter.ID;
                        }
                        texto = String.Format(global::Servicio_Telefonia.Properties.Resources.ATMonitorCSTA_AlarmaDeUCREn0, DarHabitacion(extension, dc).Nombre);
                        break;
                    }
                // Reached only by a value outside the enum; no alarm is raised.
                default:
                    return;
            }

            // Looked up again to get the zone and ID the alarm needs, even when Origen points to a
            // sub-device.
            REC_Recurso terminal = DarTerminal(extension, dc);
            evento.TipoAsignacion = PAComun.SistemaAvisos.SATipoAsignacionAviso.ASIGNADO;
            // Type 3 is the IDTipoAviso OnEventoRecibido looks for when it releases a paused
            // download.
            evento.IDTipoAviso = 3;
            evento.Origen = rec;
            if (terminal.PLA_Zona != null)
            {
                evento.IDZona = terminal.PLA_Zona.ID;
            }
            evento.FechaCreacion = fecha;
            evento.Texto = texto;
            evento.Destinos = new List<PAComun.SistemaAvisos.SAActorAviso>() { new PAComun.SistemaAvisos.SAActorAviso_TodosTrabajadores() };

            // When this duplicate check returns early no alarm is created here, yet the caller
            // still receives ESPERAR; the paused download then ends its wait only if some other
            // matching pending action arrives or Worker's 5 s fallback fires.
            if (_ControlLineas.Servicio.MiConfiguracion.MonitorizacionCSTA)
            {
                // With CSTA monitoring on, an alarm already raised online for the same room and
                // time is not raised again.
                if (_ControlLineas.Servicio.ExisteAlarmaEnviadaOnline(evento.IDZona.Value, evento.FechaCreacion))
                {
                    return;
                }
            }
            // The terminal's ID and extension and the text built above are passed to the service
            // along with the event.
            _ControlLineas.Servicio.CrearAlarma(this, evento, false, true, false, null, terminal.ID, extension, BD.SBA_TipoAlarma.EnumTipoSistema.OPERATIVO, null, texto);
        }

        /// <summary>
        /// Interprets one 7-byte record using bytes 0 to 4; the stamp in bytes 5 and 6 has already
        /// become fechaEvento in ProcesarDatos. It returns ESPERAR from the button and UCR branches
        /// and from the code-251 wired-device branch, and CONTINUAR otherwise. Lookup exceptions
        /// are not caught here; they reach ProcesarDatos, which logs them and skips the record.
        /// </summary>
        EjecucionEvento ProcesarEventoFlash(byte[] datos, String extension, DateTime fechaEvento, BDDataContext dc)
        {
            Log("Procesando evento {0} {1} {2} {3} {4}", datos[0].ToString("X2"), datos[1].ToString("X2"), datos[2].ToString("X2"), datos[3].ToString("X2"), datos[4].ToString("X2"));
            // A record whose first three bytes are all zero is a reset marker and produces no
            // event.
            if (datos[0] != 0 || datos[1] != 0 || datos[2] != 0)
            {
                // A first byte of 0xFF marks a terminal event coded in byte 4; any other value
                // means bytes 0 to 4 are an RFID tag.
                if (datos[0] == 0xFF)
                {
                    // Codes 255, 250 and 249 all send the same removal request for the terminal's
                    // room.
                    if (datos[4] == 255)
                    {
                        // The removal is dated now rather than with the record's date, and Minutos
                        // is fixed at 10.
                        PAComun.ServicioAlarmas.EliminarAlarma eliminacion = new PAComun.ServicioAlarmas.EliminarAlarma();
                        eliminacion.IDZona = DarHabitacion(extension, dc).ID;
                        eliminacion.FechaAlarma = DateTime.Now;
                        eliminacion.Minutos = 10;
                        _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, eliminacion);
                    }
                    else if (datos[4] == 0xFE)
                    {
                        // Code 0xFE records a staff visit: an attendance when AtenderConDECT is
                        // set, otherwise an acceptance. The attendance is flagged as not queued
                        // and unable to become an activity; the acceptance is flagged to be
                        // queued.
                        if (_ControlLineas.Servicio.MiConfiguracion.AtenderConDECT)
                        {
                            PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion at = new PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion();
                            at.FechaAtencion = fechaEvento;
                            at.IDHabitacion = DarHabitacion(extension, dc).ID;
                            at.IDTerminal = DarTerminal(extension, dc).ID;
                            at.IDPersona = null;
                            at.IDRecursoMedio = at.IDTerminal;
                            at.FechaRecepcion = DateTime.Now;
                            at.EncolarSiNoPendientes = false;
                            at.PuedeSerActividad = false;
                            at.PuedeSerAtencion = true;
                            // With CSTA monitoring on, a visit already sent online for the same
                            // room and date is skipped, like the alarm check in GenerarAlarma.
                            if (_ControlLineas.Servicio.MiConfiguracion.MonitorizacionCSTA)
                            {
                                if (_ControlLineas.Servicio.ExisteAtenciónEnviadaOnline(at.IDHabitacion, at.FechaAtencion))
                                {
                                    return EjecucionEvento.CONTINUAR;
                                }
                            }
                            _ControlLineas.Servicio.EjecutarAtencion(at);

                        }
                        else
                        {
                            PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Aceptacion ac = new PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Aceptacion();
                            ac.FechaAceptacion = fechaEvento;
                            ac.IDHabitacion = DarHabitacion(extension, dc).ID;
                            ac.IDTerminal = DarTerminal(extension, dc).ID;
                            ac.IDPersona = null;
                            ac.IDRecursoMedio = ac.IDTerminal;
                            ac.FechaRecepcion = DateTime.Now;
                            ac.EncolarSiNoPendientes = true;
                            if (_ControlLineas.Servicio.MiConfiguracion.MonitorizacionCSTA)
                            {
                                if (_ControlLineas.Servicio.ExisteAceptarEnviadaOnline(ac.IDHabitacion, ac.FechaAceptacion))
                                {
                                    return EjecucionEvento.CONTINUAR;
                                }
                            }
                            _ControlLineas.Servicio.EjecutarAceptar(ac);
                        }
                    }
                    else if ((datos[4] == 253) || (datos[4] == 252))
                    {
                    }
                    else if (datos[4] == 251)
                    {
                        // For code 251 the low nibble of byte 3 gives the event type and the high
                        // nibble gives the sub-device index.
                        int tipo = datos[3] & 0xf;
                        // Example: byte 3 = 0x21 gives type 1 and index 2, which raises UCR3.
                        switch (tipo)
                        {
                            case 0:
                                GenerarAlarma(TipoAlarma.BOTON, fechaEvento, extension, dc);
                                return EjecucionEvento.ESPERAR;
                            case 1:
                                {
                                    // UCR indices 0 to 5 map to UCR1 to UCR6, and indices 6 and 7
                                    // map to the two wireless pulls; any other index raises no
                                    // alarm but still waits.
                                    int ucr = (datos[3] >> 4) & 0xf;
                                    switch (ucr)
                                    {
                                        case 0:
                                            GenerarAlarma(TipoAlarma.UCR1, fechaEvento, extension, dc);
                                            break;
                                        case 1:
                                            GenerarAlarma(TipoAlarma.UCR2, fechaEvento, extension, dc);
                                            break;
                                        case 2:
                                            GenerarAlarma(TipoAlarma.UCR3, fechaEvento, extension, dc);
                                            break;
                                        case 3:
                                            GenerarAlarma(TipoAlarma.UCR4, fechaEvento, extension, dc);
                                            break;
                                        case 4:
                                            GenerarAlarma(TipoAlarma.UCR5, fechaEvento, extension, dc);
                                            break;
                                        case 5:
                                            GenerarAlarma(TipoAlarma.UCR6, fechaEvento, extension, dc);
                                            break;
                                        case 6:
                                            GenerarAlarma(TipoAlarma.TIRADORIN1, fechaEvento, extension, dc);
                                            break;
                                        case 7:
                                            GenerarAlarma(TipoAlarma.TIRADORIN2, fechaEvento, extension, dc);
                                            break;
                                    }
                                    return EjecucionEvento.ESPERAR;
                                }
                            // Types 3 and 5 log incidents -14 and -11 against the terminal, dated
                            // with the record; they use a new context for both the lookup and the
                            // insert.
                            case 3:
                                {
                                    BDDataContext DC = new BDDataContext();
                                    DC.REC_CrearNuevaIncidencia(fechaEvento, DarIDTerminal(extension, DC), -14, Properties.Resources.LineaFenbenia_Extension + " " + extension);
                                    DC.SubmitChanges();
                                    break;
                                }
                            case 5:
                                {
                                    BDDataContext DC = new BDDataContext();
                                    DC.REC_CrearNuevaIncidencia(fechaEvento, DarIDTerminal(extension, DC), -11, Properties.Resources.LineaFenbenia_Extension + " " + extension);
                                    DC.SubmitChanges();
                                    break;
                                }
                            // Index 0 to 3 selects TIRADOR1, TIRADOR2, PULSADOR1 or PULSADOR2; any
                            // other index raises nothing but still returns ESPERAR.
                            case 9:
                                {
                                    int func = (datos[3] >> 4) & 0xf;
                                    switch (func)
                                    {
                                        case 0:
                                            GenerarAlarma(TipoAlarma.TIRADOR1, fechaEvento, extension, dc);
                                            break;
                                        case 1:
                                            GenerarAlarma(TipoAlarma.TIRADOR2, fechaEvento, extension, dc);
                                            break;
                                        case 2:
                                            GenerarAlarma(TipoAlarma.PULSADOR1, fechaEvento, extension, dc);
                                            break;
                                        case 3:
                                            GenerarAlarma(TipoAlarma.PULSADOR2, fechaEvento, extension, dc);
                                            break;
                                    }
                                    return EjecucionEvento.ESPERAR;
                                }
                            // Types 14 and 15 log incidents -11 and -13 against the UCR itself,
                            // with its 1-based number added to the text.
                            case 14:
                                {
                                    int ucr = (datos[3] >> 4) & 0xf;
                                    // The nibble is 0-based, so DarUCR and the incident text both
                                    // use it plus one.
                                    REC_Recurso ucr1 = DarUCR(extension, ucr + 1, dc);
                                    // DarUCR has already logged a -5 incident when no UCR matches,
                                    // so nothing more is written.
                                    if (ucr1 == null)
                                    {
                                        break;
                                    }
                                    using (BDDataContext DC = new BDDataContext())
                                    {
                                        DC.REC_CrearNuevaIncidencia(fechaEvento, ucr1.ID, -11, Properties.Resources.LineaFenbenia_Extension + " " + extension + " " + Properties.Resources.LineaFenbenia_PruebaEventoUCR + " " + (ucr + 1));
                                        DC.SubmitChanges();
                                    }
                                    break;
                                }
                            case 15:
                                {
                                    int ucr = (datos[3] >> 4) & 0xf;
                                    REC_Recurso ucr1 = DarUCR(extension, ucr + 1, dc);
                                    if (ucr1 == null)
                                    {
                                        break;
                                    }
                                    using (BDDataContext DC = new BDDataContext())
                                    {
                                        DC.REC_CrearNuevaIncidencia(fechaEvento, ucr1.ID, -13, Properties.Resources.LineaFenbenia_Extension + " " + extension + " " + Properties.Resources.LineaFenbenia_PruebaEventoUCR + " " + (ucr + 1));
                                        DC.SubmitChanges();
                                    }

                                    break;
                                }
                        }
                    }
                    else if (datos[4] == 250)
                    {
                        // Same removal request as for code 255.
                        PAComun.ServicioAlarmas.EliminarAlarma eliminacion = new PAComun.ServicioAlarmas.EliminarAlarma();
                        eliminacion.IDZona = DarHabitacion(extension, dc).ID;
                        eliminacion.FechaAlarma = DateTime.Now;
                        eliminacion.Minutos = 10;
                        _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, eliminacion);
                    }
                    else if (datos[4] == 249)
                    {
                        PAComun.ServicioAlarmas.EliminarAlarma eliminacion = new PAComun.ServicioAlarmas.EliminarAlarma();
                        eliminacion.IDZona = DarHabitacion(extension, dc).ID;
                        eliminacion.FechaAlarma = DateTime.Now;
                        eliminacion.Minutos = 10;
                        _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, eliminacion);
                    }
                    else if ((datos[4] == 248) ||
                        (datos[4] < 0) ||
                        (datos[4] >= 128))
                    {

                    }
                    else
                    {
                        // Values from 0 to 127 carry the event type in the low nibble and the
                        // index in the high nibble of byte 4 itself.
                        int tipo = datos[4] & 0xf;
                        // Example: byte 4 = 0x31 gives type 1 and index 3, which raises UCR4.
                        switch (tipo)
                        {
                            case 0:
                                GenerarAlarma(TipoAlarma.BOTON, fechaEvento, extension, dc);
                                return EjecucionEvento.ESPERAR;
                            case 1:
                                {
                                    int ucr = (datos[4] >> 4) & 0xf;
                                    switch (ucr)
                                    {
                                        case 0:
                                            GenerarAlarma(TipoAlarma.UCR1, fechaEvento, extension, dc);
                                            break;
                                        case 1:
                                            GenerarAlarma(TipoAlarma.UCR2, fechaEvento, extension, dc);
                                            break;
                                        case 2:
                                            GenerarAlarma(TipoAlarma.UCR3, fechaEvento, extension, dc);
                                            break;
                                        case 3:
                                            GenerarAlarma(TipoAlarma.UCR4, fechaEvento, extension, dc);
                                            break;
                                        case 4:
                                            GenerarAlarma(TipoAlarma.UCR5, fechaEvento, extension, dc);
                                            break;
                                        case 5:
                                            GenerarAlarma(TipoAlarma.UCR6, fechaEvento, extension, dc);
                                            break;
                                        case 6:
                                            GenerarAlarma(TipoAlarma.TIRADORIN1, fechaEvento, extension, dc);
                                            break;
                                        case 7:
                                            GenerarAlarma(TipoAlarma.TIRADORIN2, fechaEvento, extension, dc);
                                            break;
                                    }
                                    return EjecucionEvento.ESPERAR;
                                }
                            case 3:
                                {
                                    BDDataContext DC = new BDDataContext();
                                    DC.REC_CrearNuevaIncidencia(fechaEvento, DarIDTerminal(extension, DC), -14, Properties.Resources.LineaFenbenia_Extension + " " + extension);
                                    DC.SubmitChanges();
                                    break;
                                }
                            case 5:
                                {
                                    BDDataContext DC = new BDDataContext();
                                    DC.REC_CrearNuevaIncidencia(fechaEvento, DarIDTerminal(extension, DC), -11, Properties.Resources.LineaFenbenia_Extension + " " + extension);
                                    DC.SubmitChanges();
                                    break;
                                }
                            // In this branch type 9 ignores the high nibble and always raises
                            // TIRADOR1, and it breaks rather than returning ESPERAR, so the
                            // download does not pause for it.
                            case 9:
                                {
                                    GenerarAlarma(TipoAlarma.TIRADOR1, fechaEvento, extension, dc);
                                    break;
                                }
                            // Here types 14 and 15 log against the terminal, not a UCR, and the
                            // text carries no UCR number.
                            case 14:
                                {
                                    REC_Recurso ter = DarTerminal(extension, dc);
                                    if (ter == null)
                                    {
                                        break;
                                    }
                                    using (BDDataContext DC = new BDDataContext())
                                    {
                                        DC.REC_CrearNuevaIncidencia(fechaEvento, ter.ID, -11, Properties.Resources.LineaFenbenia_Extension + " " + extension + " "+Properties.Resources.LineaFenbenia_PruebaEventoUCR);
                                        DC.SubmitChanges();
                                    }
                                    break;
                                }
                            case 15:
                                {
                                    REC_Recurso ter = DarTerminal(extension, dc);
                                    if (ter == null)
                                    {
                                        break;
                                    }
                                    using (BDDataContext DC = new BDDataContext())
                                    {
                                        DC.REC_CrearNuevaIncidencia(fechaEvento, ter.ID, -13, Properties.Resources.LineaFenbenia_Extension + " " + extension + " " + Properties.Resources.LineaFenbenia_PruebaEventoUCR);
                                        DC.SubmitChanges();
                                    }
                                    break;
                                }
                        }

                    }
                }
                else
                {
                    //Es una identificación de persona
                    String tag = "";
                    // Five bytes give a 10-character upper-case hex tag, e.g. 0x12 0xAB gives
                    // "12AB".
                    for (int i = 0; i < 5; i++)
                    {
                        tag += (datos[i] / 16).ToString("X1");
                        tag += (datos[i] % 16).ToString("X1");
                    }
                    {
                        // A tag record always sends an attendance that may become an activity,
                        // even when none of the lookups succeed; this path has no CSTA duplicate
                        // check.
                        PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion at = new PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion();
                        at.FechaAtencion = fechaEvento;
                        // Each lookup is done separately, so an unknown room, terminal or tag
                        // still records the attendance with that field left at its default.
                        try
                        {
                            at.IDHabitacion = DarHabitacion(extension, dc).ID;
                        }
                        catch
                        {
                        }
                        try
                        {
                            at.IDTerminal = DarTerminal(extension, dc).ID;
                        }
                        catch
                        {
                        }
                        try
                        {
                            // DarPersonaPorTag returns null for a card with no person, so .ID
                            // throws and IDPersona keeps its default.
                            at.IDPersona = DarPersonaPorTag(tag, dc).ID;
                        }
                        catch
                        {
                        }
                        // Copied after the lookups, so it also keeps the default when the terminal
                        // was not found.
                        at.IDRecursoMedio = at.IDTerminal;
                        at.FechaRecepcion = DateTime.Now;
                        at.EncolarSiNoPendientes = false;
                        at.PuedeSerActividad = true;
                        at.PuedeSerAtencion = true;

                        _ControlLineas.Servicio.EjecutarAtencion(at);
                    }
                }
            }

            // Reset markers, ignored codes and records that only log incidents all end here.
            return EjecucionEvento.CONTINUAR;
        }

        /// <summary>
        /// Same search as DarTerminal but with no incident and no exception, so ProcesarDatos can
        /// test the calling number before falling back to the CIU identifier.
        /// </summary>
        bool ExisteTerminalPorExtension(String extension, BDDataContext dc)
        {
            return ATControlLineas.BuscarTerminalPorCampo(dc.REC_Recursos.Where(x =>
                x.IDTipoRecurso == -5 &&
                x.Configuracion != null).ToList(), "Telefono", extension) != null;
        }

        /// <summary>
        /// Processes queued downloads in order under _LockDatos. It may stop partway through a
        /// download while it waits for an alarm to be confirmed.
        /// </summary>
        void ProcesarDatos()
        {
            // One data context serves every record and every download handled in this call.
            BDDataContext dc = new BDDataContext();
            // The lock is held across all the database and alarm work, so another thread that
            // calls OnEventoRecibido for this line waits until this pass ends or pauses.
            lock (_LockDatos)
            {
                while (_ListaDescargas.Count > 0)
                {
                    // Defaults to now when the terminal has no SAT_TerminalUltimaDescarga row.
                    DateTime? ultimaDescarga = DateTime.Now;
                    // Stays -1 when the terminal is not an ST1200 or ST2100 or its configuration
                    // cannot be read; the rebuild below then subtracts -1 minutes, which adds one
                    // minute.
                    int minutosDesdeReset = -1;
                    // The head is read, not removed, so a pause leaves it queued for the next
                    // call.
                    ATVelbevelProcesarDatos descarga = _ListaDescargas.First();
                    bool desconectarInterfono = false;
                    try
                    {
                        REC_Recurso terminal = null;

                        // If the calling number matches no terminal, the identifier inside the CIU
                        // frame is used instead: up to 8 characters from position 4 of
                        // DatosAlarma, stopping at the first '*'.
                        if (!ExisteTerminalPorExtension(descarga.Extension, dc))
                        {
                            //PUede estar usando el codigo cid
                            String cid = "";
                            // Example: DatosAlarma "0000123*0000" gives the identifier "123".
                            for (int j = 0; j < 8; j++)
                            {
                                if (descarga.DatosAlarma.Substring(4 + j, 1)[0] == '*')
                                {
                                    break;
                                }
                                else
                                {
                                    cid += descarga.DatosAlarma.Substring(4 + j, 1);
                                }
                            }
                            descarga.Extension = cid;
                            Log("Usando como extension el CIU {0}", descarga.Extension);
                        }
                        // DarTerminal throws for an unknown extension, which skips every record of
                        // this download; the outer catch logs it and the download is still removed
                        // below.
                        terminal = DarTerminal(descarga.Extension, dc);
                        try
                        {
                            // Reading the stored state is best effort: any failure leaves
                            // minutosDesdeReset at -1 and desconectarInterfono false.
                            PAComun.ConfiguracionRecursosXML.Terminal ter = PAComun.ExtensionBD.LeerConfiguracion(terminal) as PAComun.ConfiguracionRecursosXML.Terminal;
                            if (ter != null)
                            {
                                BD.REC_EstadoConfiguracionRecurso edr = dc.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID);
                                if (edr != null)
                                {
                                    // The configuration-changed flag is read before processing and
                                    // written back afterwards, so the events handled in between
                                    // cannot overwrite it.
                                    desconectarInterfono = edr.CambioConfiguracion;
                                }
                                // Only these two models keep NMinutosDesdeReset; any other model
                                // leaves -1.
                                if (ter.TipoTerminal == PAComun.ConfiguracionRecursosXML.Terminal.TipoModeloTerminal.ST1200)
                                {
                                    PAComun.ConfiguracionRecursosXML.ConfiguracionTerminal1200 ter1200 = ter.ConfiguracionTerminal as PAComun.ConfiguracionRecursosXML.ConfiguracionTerminal1200;
                                    if (ter1200 != null)
                                    {
                                        minutosDesdeReset = ter1200.NMinutosDesdeReset;
                                    }
                                }
                                else if (ter.TipoTerminal == PAComun.ConfiguracionRecursosXML.Terminal.TipoModeloTerminal.ST2100)
                                {
                                    PAComun.ConfiguracionRecursosXML.ConfiguracionTerminal2100 ter2100 = ter.ConfiguracionTerminal as PAComun.ConfiguracionRecursosXML.ConfiguracionTerminal2100;
                                    if (ter2100 != null)
                                    {
                                        minutosDesdeReset = ter2100.NMinutosDesdeReset;
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                        // Its stored time feeds the date rebuild below and is updated once all
                        // records are done.
                        SAT_TerminalUltimaDescarga ter_suq = dc.SAT_TerminalUltimaDescargas.FirstOrDefault(x => x.IDRecurso == terminal.ID);
                        if (ter_suq != null)
                        {
                            ultimaDescarga = ter_suq.FechaUltimaDescarga;
                        }
                        // _PosicionDatos is not reset here, so after a pause the loop resumes at
                        // the record after the one that raised the alarm.
                        while (_PosicionDatos < descarga.Datos.Length)
                        {
                            byte[] datos;
                            datos = new byte[7];
                            // Array.Copy sits outside the per-record try, so if fewer than 7 bytes
                            // remain the whole download ends in the outer catch.
                            Array.Copy(descarga.Datos, _PosicionDatos, datos, 0, 7);
                            _PosicionDatos += 7;
                            try
                            {
                                // Each log record is 7 bytes; bytes 5 and 6 hold a big-endian
                                // minute count since the terminal's last reset, e.g. 0x01,0x2C
                                // gives 300 minutes after FechaReset.
                                int minutosDecode = (datos[5] * 256 + datos[6]);
                                DateTime fecha = descarga.FechaReset.AddMinutes(minutosDecode);
                                // A stamp larger than the current minutes-since-reset cannot
                                // belong to the current reset period, so the record predates a
                                // counter wrap or a reset and its date must be rebuilt.
                                if (minutosDecode > descarga.MinutosReset)
                                {
                                    // An all-zero record further on means the log was broken by a
                                    // reset, so the old stamp is measured from the previous
                                    // download rather than from this reset.
                                    bool sesalto = false;
                                    // Only records after the current one are scanned; a marker is
                                    // three zero bytes at the start of a record.
                                    for (int i = _PosicionDatos; i < descarga.Datos.Length; i += 7)
                                    {
                                        if ((descarga.Datos[i] == 0) && (descarga.Datos[i + 1] == 0) && (descarga.Datos[i + 2] == 0))
                                        {
                                            sesalto = true;
                                            break;
                                        }
                                    }
                                    // Example of the wrap rule: FechaReset 100 minutes ago with a
                                    // stamp of 65000 lands 64900 minutes in the future, and taking
                                    // off 65536 puts the record 636 minutes in the past.
                                    if (!sesalto || ultimaDescarga == null)
                                    {
                                        // No reset marker found: the 16-bit counter is taken to
                                        // have wrapped once, so one full cycle of 65536 minutes is
                                        // taken off.
                                        fecha = fecha.AddMinutes(-65536);
                                    }
                                    else
                                    {
                                        // Rebuild from the last download: back off the
                                        // minutes-since-reset stored at that time, then add this
                                        // record's stamp.
                                        fecha = ultimaDescarga.Value;
                                        // Example: last download at 10:00 with 500 stored minutes
                                        // and a stamp of 450 gives 10:00 - 500 min + 450 min =
                                        // 09:10.
                                        fecha = fecha.AddMinutes(-minutosDesdeReset);
                                        fecha = fecha.AddMinutes(minutosDecode);
                                    }
                                }

                                // Rebuilt dates are clamped so that no event is ever dated in the
                                // future.
                                if (fecha > DateTime.Now)
                                {
                                    // The rebuild can still overshoot, e.g. when the stored
                                    // minutes are -1.
                                    fecha = DateTime.Now;
                                }

                                // When an event raises an alarm, processing stops here and the
                                // current position is kept in _PosicionDatos; it resumes when the
                                // matching alarm comes back as a pending action, or after the 5 s
                                // fallback in Worker.
                                if (ProcesarEventoFlash(datos, descarga.Extension, fecha, dc) == EjecucionEvento.ESPERAR)
                                {
                                    _FechaEsperada = fecha;
                                    // OnEventoRecibido compares this room and the record date with
                                    // the IDZona and FechaCreacion that GenerarAlarma gave the
                                    // alarm.
                                    _HabitacionEsperada = DarHabitacion(descarga.Extension, dc).ID;
                                    _EsperandoRespuesta = true;
                                    _FechaPeticion = DateTime.Now;
                                    
                                    // Returning keeps the download at the head of the queue, so
                                    // the next ProcesarDatos call continues from the same record
                                    // instead of starting over.
                                    return;
                                }

                            }
                            catch (Exception ex)
                            {
                                // A failing record is logged and skipped, and the loop goes on
                                // with the next one.
                                Log("Error procesando el evento: {0}", ex.Message);
                            }
                        }
                        // Runs only after the last record; a pause returns before this point. Any
                        // error here is dropped, and the download still leaves the queue.
                        try
                        {
                            PAComun.ConfiguracionRecursosXML.Terminal ter = PAComun.ExtensionBD.LeerConfiguracion(terminal) as PAComun.ConfiguracionRecursosXML.Terminal;
                            if (ter != null)
                            {
                                if (ter.TipoTerminal == PAComun.ConfiguracionRecursosXML.Terminal.TipoModeloTerminal.ST1200)
                                {
                                    PAComun.ConfiguracionRecursosXML.ConfiguracionTerminal1200 ter1200 = ter.ConfiguracionTerminal as PAComun.ConfiguracionRecursosXML.ConfiguracionTerminal1200;
                                    if (ter1200 != null)
                                    {
                                        // The new minutes-since-reset and the download time are
                                        // saved together; the next download needs both to rebuild
                                        // dates of records from an earlier reset period.
                                        ter1200.NMinutosDesdeReset = descarga.MinutosReset;
                                    }
                                }
                                else if (ter.TipoTerminal == PAComun.ConfiguracionRecursosXML.Terminal.TipoModeloTerminal.ST2100)
                                {
                                    PAComun.ConfiguracionRecursosXML.ConfiguracionTerminal2100 ter2100 = ter.ConfiguracionTerminal as PAComun.ConfiguracionRecursosXML.ConfiguracionTerminal2100;
                                    if (ter2100 != null)
                                    {
                                        ter2100.NMinutosDesdeReset = descarga.MinutosReset;
                                    }
                                }
                                // Written back with the new minutes so the next download can
                                // rebuild dates from an earlier reset period.
                                PAComun.ExtensionBD.EscribirConfiguracion(terminal, ter);
                                if (ter_suq != null)
                                {
                                    ter_suq.FechaUltimaDescarga = DateTime.Now;
                                }
                                else
                                {
                                    SAT_TerminalUltimaDescarga suq = new SAT_TerminalUltimaDescarga();
                                    suq.FechaUltimaDescarga = DateTime.Now;
                                    suq.IDRecurso = terminal.ID;
                                    dc.SAT_TerminalUltimaDescargas.InsertOnSubmit(suq);
                                }
                                // The first submit saves the configuration and download time; the
                                // second writes CambioConfiguracion back to the value read before
                                // processing.
                                dc.SubmitChanges();
                                BD.REC_EstadoConfiguracionRecurso edr = dc.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID);
                                if (edr != null)
                                {
                                    edr.CambioConfiguracion = desconectarInterfono;
                                }
                                dc.SubmitChanges();
                            }
                        }
                        catch
                        {
                        }
                    }
                    catch (Exception ex)
                    {
                        PGNucleo.PGLog.LogError("Error procesando bloque de descargas", ex);
                    }
                    // Alarms sent online for the room are cleared even if processing failed, so
                    // stale duplicates are not held back forever.
                    try
                    {
                        // DarHabitacion throws for an unknown extension and returns null for a
                        // terminal with no zone; both cases skip the clean-up.
                        PLA_Zona z = DarHabitacion(descarga.Extension, dc);
                        if (z != null)
                        {
                            _ControlLineas.Servicio.EliminarAlarmasEnviadasOnline(z.ID);
                        }
                    }
                    catch (Exception ex)
                    {
                        PGNucleo.PGLog.LogError("Error limpiando alarmas online", ex);
                    }
                    // A download leaves the queue only once it is fully processed or has failed;
                    // _PosicionDatos is reset for the next one.
                    _ListaDescargas.RemoveAt(0);
                    // Reset under _LockDatos, so the next queued download starts at its first
                    // record.
                    _PosicionDatos = 0;
                }
            }
        }


        /// <summary>
        /// Returns the index in Tonos, so 'D' is 0, '1' to '9' are 1 to 9, '0' is 10, '*' 11, '#'
        /// 12, 'A' to 'C' 13 to 15; other characters give -1.
        /// </summary>
        int ConvertirAValor(char tono)
        {
            return Tonos.IndexOf(Char.ToUpper(tono));
        }

        /// <summary>
        /// Reverse of ConvertirAValor; a value outside 0 to 15 throws IndexOutOfRangeException.
        /// </summary>
        char ConvertirADTMF(int valor)
        {
            return Tonos[valor];
        }

        /// <summary>
        /// DTMF checksum: '*' and '#' count 13 and other tones count their index in Tonos. The
        /// result is (324 - sum mod 100) mod 100; results ending in 0 have 90 added mod 100, so no
        /// checksum digit is ever 0.
        /// </summary>
        int CalcularChecksum(char[] mensaje, int numCaracteres, int inicial)
        {
            // inicial is 1 for CIU frames and 0 for the rest; every tone from index 0 is summed,
            // and the leading 'D' adds 0.
            int ch = inicial;

            for (int i = 0; i < numCaracteres; i++)
            {
                if ((mensaje[i] == '*') || (mensaje[i] == '#'))
                {
                    ch += 13;
                }
                else
                {
                    // A character not in Tonos adds -1.
                    ch += ConvertirAValor(mensaje[i]);
                }
            }
            // Example: a sum of 57 gives (324-57)%100 = 67; a sum of 34 gives 90, which becomes
            // (90+90)%100 = 80.
            ch = (324 - ch % 100) % 100;
            if ((ch % 10) == 0)
            {
                ch = (ch + 90) % 100;
            }
            return ch;
        }

        /// <summary>
        /// Compares the computed value with the two received tones read as decimal tens and units.
        /// </summary>
        bool ComprobarChecksumCIU(char[] mensaje, int numCaracteres, char checksumh, char checksuml)
        {
            // CIU frames start the sum at 1, while all other frames start at 0.
            int validar = CalcularChecksum(mensaje, numCaracteres, 1);
            int val_h = ConvertirAValor(checksumh);
            int val_l = ConvertirAValor(checksuml);

            // The tone '0' has index 10 in Tonos, so it is read back as the digit 0.
            if (val_h == 10)
            {
                val_h = 0;
            }
            if (val_l == 10)
            {
                val_l = 0;
            }
            // Example: received tones '6' and '7' give 6*10 + 7 = 67, which must equal the
            // computed checksum.
            bool valido = (validar == (val_h * 10 + val_l));

            if (valido)
            {
                Log("Checksum correcto"); 
            }
            else
            {
                Log("Checksum incorrecto. Recibido {0}, Esperado {1}", (val_h * 10 + val_l), validar); 
            }
            return valido;
        }

        /// <summary>
        /// Same comparison as ComprobarChecksumCIU, with the sum started at 0.
        /// </summary>
        bool ComprobarChecksum(char[] mensaje, int numCaracteres, char checksumh, char checksuml)
        {
            int validar = CalcularChecksum(mensaje, numCaracteres, 0);

            int val_h = ConvertirAValor(checksumh);
            int val_l = ConvertirAValor(checksuml);

            if (val_h == 10)
            {
                val_h = 0;
            }
            if (val_l == 10)
            {
                val_l = 0;
            }

            bool valido = (validar == (val_h * 10 + val_l));
            if (valido)
            {
                Log("Checksum correcto"); 
            }
            else
            {
                Log("Checksum incorrecto. Recibido {0}, Esperado {1}", (val_h * 10 + val_l), validar); 
            }
            return valido;
        }


        /// <summary>
        /// All tones but the last two are summed, the "D*" header included, and the last two are
        /// the checksum; the list needs at least two tones.
        /// </summary>
        bool ComprobarTrama(List<char> trama)
        {
            return ComprobarChecksum(trama.ToArray(), trama.Count - 2, trama[trama.Count - 2], trama[trama.Count - 1]);
        }

        /// <summary>
        /// Builds request "D#3" followed by size, page and the offset as two nibbles, then the
        /// checksum. The offset must stay below 256, and size and page below 16.
        /// </summary>
        void EnviarPeticion(int numBytes, int pagina, int offset)
        {
            string pet = "D#3";
            pet += ConvertirADTMF(numBytes).ToString();
            pet += ConvertirADTMF(pagina).ToString();
            pet += ConvertirADTMF(offset / 16).ToString();
            pet += ConvertirADTMF(offset % 16).ToString();
            // Example: EnviarPeticion(1, 2, 255) builds "D#312CC", which sums to 0+13+3+1+2+15+15
            // = 49, so the checksum is (324-49)%100 = 75 and the frame sent is "D#312CC75".
            int val = CalcularChecksum(pet.ToCharArray(), pet.Length, 0);
            int val_h = val / 10;
            // A zero checksum digit is sent as index 10, which is the '0' tone, because index 0 is
            // 'D', the frame start marker.
            if (val_h == 0) val_h = 10;
            pet += ConvertirADTMF(val_h).ToString();
            int val_l = val % 10;
            if (val_l == 0) val_l = 10;
            pet += ConvertirADTMF(val_l).ToString();
            EmitirCadena(pet);
        }

        /// <summary>
        /// Builds "D#4", four tones and a checksum, like EnviarPeticion. A password shorter than
        /// four characters throws on indexing, and a non-hex character throws in int.Parse.
        /// </summary>
        void EnviarPass(String password)
        {
            String pet = "D#4";
            // Each password character is read as a hex digit and sent as the tone at that index,
            // e.g. '2' becomes the tone '2'.
            pet += ConvertirADTMF(int.Parse(password[0].ToString(), System.Globalization.NumberStyles.HexNumber)).ToString();
            pet += ConvertirADTMF(int.Parse(password[1].ToString(), System.Globalization.NumberStyles.HexNumber)).ToString();
            pet += ConvertirADTMF(int.Parse(password[2].ToString(), System.Globalization.NumberStyles.HexNumber)).ToString();
            pet += ConvertirADTMF(int.Parse(password[3].ToString(), System.Globalization.NumberStyles.HexNumber)).ToString();
            int val = CalcularChecksum(pet.ToCharArray(), pet.Length, 0);
            int val_h = val / 10;
            if (val_h == 0) val_h = 10;
            pet += ConvertirADTMF(val_h).ToString();
            int val_l = val % 10;
            if (val_l == 0) val_l = 10;
            pet += ConvertirADTMF(val_l).ToString();
            EmitirCadena(pet);
        }


        /// <summary>
        /// Two tones per byte, high nibble first, e.g. 0x2B gives "2" then Tonos[11], "*".
        /// </summary>
        string DtmfByte(byte b)
        {
            return Tonos[(b >> 4) & 0x0F].ToString() + Tonos[b & 0x0F].ToString();
        }

        /// <summary>
        /// Builds a 16-tone teleprogramming body padded with 'D'. Type 1 is a phone number, type 2
        /// a code written as 2 digits per byte, and 128 a masked byte write.
        /// </summary>
        String CrearTramaParam(byte addr, byte mask, byte tipo, byte max, String valor, byte valbyte)
        {
            int cont = 0;
            String trama = "";

            switch (tipo)
            {
                case 1: //String de telefono
                    {
                        // Byte count is inclusive of both addresses, e.g. 0x2B to 0x34 gives 10
                        // digits.
                        byte nbytes = (byte)(max - addr + 1);
                        // The literal "0091" leads the body, then one tone for the length and two
                        // for the address, e.g. addr 0x2B and max 0x34 give "0091" + Tonos[10] "0"
                        // + "2*".
                        trama += "0091" + Tonos[nbytes] + DtmfByte(addr);
                        // Digits beyond the field length are dropped.
                        for (; cont < Math.Min(nbytes, valor.Length); cont++)
                        {
                            try
                            {
                                // Each digit is parsed from 0 to 9 and used as an index into
                                // Tonos; a non-digit throws the error below.
                                trama += Tonos[byte.Parse(valor[cont].ToString())];
                            }
                            catch (Exception)
                            {
                                // The parse error is replaced by this message, which Worker then
                                // stores as the job's TextoError.
                                throw new Exception("El valor de teléfono especificado no es válido");
                            }
                        }
                        // A phone number shorter than the field gets a single 'C' tone as
                        // terminator; a code is padded with 'C' up to the full length.
                        if (cont != nbytes)
                        {
                            trama += Tonos[15];
                            cont++;
                        }
                        // The three header tones count toward the 16-tone total before padding.
                        cont += 3;  //Cabecera TP
                        break;
                    }
                case 2: //Codigo de actividad
                    {
                        // Two digits per byte, e.g. 0x27 to 0x2A is 4 bytes and 8 digits, so the
                        // length tone is Tonos[8].
                        byte nbytes = (byte)((max - addr + 1) * 2);
                        trama += "0091" + Tonos[nbytes] + DtmfByte(addr);
                        for (; cont < Math.Min(nbytes, valor.Length); cont++)
                        {
                            try
                            {
                                trama += Tonos[byte.Parse(valor[cont].ToString())];
                            }
                            catch (Exception)
                            {
                                throw new Exception("El valor de código especificado no es válido");
                            }
                        }
                        while (cont < nbytes)
                        {
                            trama += Tonos[15];
                            cont++;
                        }
                        cont += 3;  //Cabecera TP
                        break;
                    }
                case 128: //Bit
                    {
                        // Example: addr 0x77, mask 0x40 and value 1 give "0090" + "77" + "4D" +
                        // "D1"; cont becomes 6, so ten 'D' tones are added.
                        trama += "0090" + DtmfByte(addr) + DtmfByte(mask) + DtmfByte(valbyte);
                        cont += 6;
                        break;
                    }
                // An unknown type gives 16 'D' tones with no header.
                default:
                    {
                        break;
                    }
            }

            // cont counts digits, any terminator or padding, plus 3 for the header, e.g. 10 digits
            // give cont 13 and three 'D' tones.
            while (cont < 16)
            {
                trama += Tonos[0];
                cont++;
            }
            return trama;
        }

        /// <summary>
        /// Sends the frame for the current job's Parametro: "D#", then a body from CrearTramaParam,
        /// ProgramarUCR or the raw Valor, then a two-tone checksum. Parametro 12 sends the minutes
        /// request instead, and RXTRAMATP checks its reply as an 8-tone frame. Exceptions from
        /// parsing Valor reach Worker, which fails the job.
        /// </summary>
        void EnviarTramaTP()
        {
            if (_TeleprogActual.Parametro == 12) //Prueba: Pedir estado eventos (exportar datos)
            {
                EnviarPeticion(1, 2, 255);
                return;
            }
            String pet = "D#";
            // A Parametro not listed here sends only "D#" and its checksum.
            switch (_TeleprogActual.Parametro)
            {
                // With _TramasPend 0 the first frame writes 0x27 to 0x2A and sets it to 1; the
                // next writes 0x5D to 0x60 with the same Valor and sets it back to 0, which
                // RXTRAMATP treats as the job finished.
                case 0: //Dirección SS
                    {
                        // The SS address is written in two frames to separate address ranges;
                        // _TramasPend tracks which one is next.
                        if (_TramasPend == 0)
                        {
                            pet += CrearTramaParam(0x27, 255, 2, 0x2A, _TeleprogActual.Valor, 0);
                            _TramasPend = 1;
                        }
                        else if (_TramasPend == 1)
                        {
                            pet += CrearTramaParam(0x5D, 255, 2, 0x60, _TeleprogActual.Valor, 0);
                            _TramasPend--;
                        }
                        break;
                    }
                case 10: //DNI
                    {
                        // Phone-number field at 0x2B to 0x34; DNI2 uses 0x61 to 0x6A in the same
                        // way.
                        pet += CrearTramaParam(0x2B, 255, 1, 0x34, _TeleprogActual.Valor, 0);
                        break;
                    }
                case 11://DNI2
                    {
                        pet += CrearTramaParam(0x61, 255, 1, 0x6A, _TeleprogActual.Valor, 0);
                        break;
                    }
                case 13://Respuesta Silencio
                    {
                        // Raw tones from Valor are sent as they are, with only the checksum added.
                        pet += _TeleprogActual.Valor;
                        break;
                    }
                case 2: //UCR1
                    {
                        pet += ProgramarUCR(9, 0x35, 0x82, 0x81, _TeleprogActual.Valor);
                        break;
                    }
                case 3: //UCR2
                    {
                        pet += ProgramarUCR(0x0a, 0x36, 0x83, 0x84, _TeleprogActual.Valor);
                        break;
                    }
                case 4: //UCR3
                    {
                        pet += ProgramarUCR(0x0b, 0x47, 0x85, 0x86, _TeleprogActual.Valor);
                        break;
                    }
                case 5: //UCR4
                    {
                        pet += ProgramarUCR(0x0c, 0x48, 0x87, 0x88, _TeleprogActual.Valor);
                        break;
                    }
                case 6: //UCR5
                    {
                        pet += ProgramarUCR(0x0d, 0x59, 0x89, 0x8a, _TeleprogActual.Valor);
                        break;
                    }
                case 7: //UCR6
                    {
                        pet += ProgramarUCR(0x0e, 0x5A, 0x8b, 0x8c, _TeleprogActual.Valor);
                        break;
                    }
                case 8: //UCR7
                    {
                        pet += ProgramarUCR(0x0f, 0x6b, 0x8d, 0x8e, _TeleprogActual.Valor);
                        break;
                    }
                case 9: //UCR8
                    {
                        pet += ProgramarUCR(0x10, 0x6c, 0x8f, 0x90, _TeleprogActual.Valor);
                        break;
                    }
                case 14: //Grabar parametros teleinstalador
                    {
                        // Valor must parse as a byte, 0 to 255, or byte.Parse throws and Worker
                        // fails the job.
                        pet += CrearTramaParam(0x77, 0x40, 128, 0, "", byte.Parse(_TeleprogActual.Valor));
                        break;
                    }
            }



            // Same checksum encoding as EnviarPeticion: a zero digit is sent as the '0' tone.
            int val = CalcularChecksum(pet.ToCharArray(), pet.Length, 0);
            int val_h = val / 10;
            if (val_h == 0) val_h = 10;
            pet += ConvertirADTMF(val_h).ToString();
            int val_l = val % 10;
            if (val_l == 0) val_l = 10;
            pet += ConvertirADTMF(val_l).ToString();
            EmitirCadena(pet);
        }

        /// <summary>
        /// Writes a 32-bit hex value over four frames, least significant byte first; _TramasPend
        /// goes 0, then 3, 2, 1 and back to 0 once all four frames are sent.
        /// </summary>
        String ProgramarUCR(byte UCR, byte UCREx, byte UCRExLSB, byte UCRExMSB, String valor)
        {
            String trama = "";
            UInt32 valorUCR = 0;
            try
            {
                // An empty or non-hex value throws the message below, which becomes the
                // teleprogramming error text.
                valorUCR = UInt32.Parse(valor,System.Globalization.NumberStyles.HexNumber);
            }
            catch (Exception)
            {
                throw new Exception("El valor de UCR especificado no es válido");
            }
            
            // Example: Valor "12345678" writes 0x78 to UCR, 0x56 to UCREx, 0x34 to UCRExLSB and
            // 0x12 to UCRExMSB, over four calls; Valor is parsed again on each one.
            if (_TramasPend == 0)
            {
                trama = CrearTramaParam(UCR, 0xFF, 128, 0, null, (byte)((valorUCR) & 0xFF));
                _TramasPend = 3;
            }
            else if (_TramasPend == 3)
            {
                trama = CrearTramaParam(UCREx, 0xFF, 128, 0, null, (byte)((valorUCR >> 8) & 0xFF));
                _TramasPend--;
            }
            else if (_TramasPend == 2)
            {
                trama = CrearTramaParam(UCRExLSB, 0xFF, 128, 0, null, (byte)((valorUCR >> 16) & 0xFF));
                _TramasPend--;
            }
            else if (_TramasPend == 1)
            {
                trama = CrearTramaParam(UCRExMSB, 0xFF, 128, 0, null, (byte)((valorUCR >> 24) & 0xFF));
                _TramasPend--;
            }
            return trama;
            
        }

        /// <summary>
        /// Size 0 with offset 127 is the occupancy query; RXOCUPACION reads the page's byte count
        /// from the reply.
        /// </summary>
        void PedirOcupacion(int pagina)
        {
            EnviarPeticion(0, pagina, 127);
        }

        /// <summary>
        /// tamano is passed unchanged as the size field, so callers give the byte count minus one.
        /// </summary>
        void PedirDatos(int pagina, int offset, int tamano)
        {
            //Tamano en bytes
            EnviarPeticion(tamano, pagina, offset);
        }


        /// <summary>
        /// With borrar true it goes on to the minutes request; otherwise it hangs up at once, so an
        /// empty log (occupancy 0 or 255) posts no data event.
        /// </summary>
        void FinLectura(bool borrar)
        {
            if (borrar)
            {
                CambiarEstado(EstadoDescarga.TXBORRARLOG, 1, EstadoDescarga.TXBORRARLOG);
            }
            else
            {
                Colgar();
            }
        }

        /// <summary>
        /// Feeds each tone to the reply parser of the current RX state, under the lock(this) shared
        /// with Worker and CambiarEstado; in any other state the tone only refreshes the 60 s idle
        /// timer. In the download states a bad header sends the line to ESPERA with the matching
        /// send step as fallback, and a bad checksum goes straight back to the send step.
        /// </summary>
        public override void OnDTMF(char tono, int duracion)
        {
            Log("Tono {0}", tono);
            ResetTimeoutGlobal();
            lock (this)
            {
                switch (_EstadoDescarga)
                {
                    case EstadoDescarga.RXCIU:
                        {
                            // A long '1' tone over 500 ms makes the driver ask for the CIU again.
                            if ((tono == '1') && (duracion > 500))
                            {
                                // The repeat goes straight to TXPETICIONCIU, so it counts against
                                // the CIU retry limit.
                                CambiarEstado(EstadoDescarga.TXPETICIONCIU, 1, EstadoDescarga.TXPETICIONCIU);
                            }
                            else
                            {
                                // The first tone must be 'D' and the second '#'; an out-of-place
                                // tone waits 5 s before the CIU is asked for again.
                                if ((_Trama.Count == 0) && (tono != 'D'))
                                {
                                    CambiarEstado(EstadoDescarga.ESPERA, 5, EstadoDescarga.TXPETICIONCIU);
                                    break;
                                }
                                else if ((_Trama.Count == 1) && (tono != '#'))
                                {
                                    CambiarEstado(EstadoDescarga.ESPERA, 5, EstadoDescarga.TXPETICIONCIU);
                                    break;
                                }
                                // Only CIU tones that pass the header check restart the per-state
                                // timer, so a steady stream of valid tones keeps RXCIU from timing
                                // out.
                                ResetTimeout();

                                _Trama.Add(tono);
                                // A CIU frame is 16 tones: "D#", 12 data tones, then 2 checksum
                                // tones.
                                if (_Trama.Count == 16)
                                {
                                    // The sum covers the first 14 tones, "D#" included, starting
                                    // from 1.
                                    if (ComprobarChecksumCIU(_Trama.ToArray(), 14, _Trama[14], _Trama[15]))
                                    {
                                        _DatosAlarma = "";
                                        for (int i = 2; i < 14; i++)
                                        {
                                            _DatosAlarma += _Trama[i].ToString();
                                        }
                                        // "DB" acknowledges the CIU; the log read then starts at
                                        // page 2.
                                        EmitirCadena("DB");
                                        // Reset so the occupancy step gets its own retry budget.
                                        _NumReps = 0;
                                        _Pagina = 2;
                                        CambiarEstado(EstadoDescarga.TXPETICIONOCUPACION, 1, EstadoDescarga.TXPETICIONOCUPACION);
                                    }
                                    else
                                    {
                                        CambiarEstado(EstadoDescarga.TXPETICIONCIU, 1, EstadoDescarga.TXPETICIONCIU);
                                    }
                                }
                            }
                            break;
                        }
                    case EstadoDescarga.RXOCUPACION:
                        {
                            _Trama.Add(tono);
                            if (_Trama.Count >= 2)
                            {
                                if ((_Trama[0] != 'D') || (_Trama[1] != '*'))
                                {
                                    CambiarEstado(EstadoDescarga.ESPERA, 3, EstadoDescarga.TXPETICIONOCUPACION);
                                    break;
                                }
                                ResetTimeout();
                            }
                            // The occupancy reply is 6 tones: "D*", two tones giving the byte
                            // count as a hex byte, and two checksum tones, e.g. '7' and 'C' give
                            // 7*16 + 15 = 127.
                            if (_Trama.Count == 6)
                            {
                                if (ComprobarTrama(_Trama))
                                {
                                    //Tengo la trama válida de respuesta
                                    int numBytes = ConvertirAValor(_Trama[2]) * 16 + ConvertirAValor(_Trama[3]);
                                    if ((numBytes == 0) || (numBytes == 255))
                                    {
                                        FinLectura(false);
                                    }
                                    else
                                    {
                                        _NumBytesPend = numBytes;
                                        _Offset = 0;
                                        _NumReps = 0;
                                        CambiarEstado(EstadoDescarga.TXPETICIONDATOS, 1, EstadoDescarga.TXPETICIONDATOS);
                                    }
                                }
                                else
                                {
                                    CambiarEstado(EstadoDescarga.TXPETICIONOCUPACION, 1, EstadoDescarga.TXPETICIONOCUPACION);
                                }
                            }
                            break;
                        }
                    case EstadoDescarga.RXDATOS:
                        {
                            _Trama.Add(tono);
                            if (_Trama.Count >= 2)
                            {
                                if ((_Trama[0] != 'D') || (_Trama[1] != '*'))
                                {
                                    CambiarEstado(EstadoDescarga.ESPERA, 5, EstadoDescarga.TXPETICIONDATOS);
                                    break;
                                }
                            }
                            // _TamRespuestaEsperada was set by Worker when the request was sent.
                            if (_Trama.Count == _TamRespuestaEsperada)
                            {
                                if (ComprobarTrama(_Trama))
                                {
                                    // Only the payload between the "D*" header and the checksum is
                                    // kept, as hex tones, decoded two per byte later.
                                    for (int i = 2; i < _Trama.Count - 2; i++)
                                    {
                                        _DatosRecibidos += _Trama[i].ToString();
                                    }
                                    _NumReps = 0;
                                    // Example: a 36-tone reply holds (36-4)/2 = 16 bytes, taken
                                    // off _NumBytesPend and added to _Offset.
                                    _NumBytesPend -= (_Trama.Count - 4) / 2;
                                    _Offset += (_Trama.Count - 4) / 2;
                                    if (_NumBytesPend == 0)
                                    {
                                        // An offset of 126 means the page was full, so the next
                                        // page is read, up to page 15; otherwise the log has
                                        // ended.
                                        if (_Offset != 126)
                                        {
                                            FinLectura(true);
                                            
                                        }
                                        else
                                        {
                                            _Pagina++;
                                            // Pages 2 to 15 can be read, so reaching 16 ends the
                                            // read.
                                            if (_Pagina == 16)
                                            {
                                                FinLectura(true);
                                            }
                                            else
                                            {
                                                CambiarEstado(EstadoDescarga.TXPETICIONOCUPACION, 1, EstadoDescarga.TXPETICIONOCUPACION);
                                            }
                                        }
                                        break;
                                    }
                                }
                                // A bad checksum, or a chunk with more data still pending, sends
                                // another data request; _NumReps limits the retries.
                                CambiarEstado(EstadoDescarga.TXPETICIONDATOS, 1, EstadoDescarga.TXPETICIONDATOS);
                            }
                            break;
                        }
                    case EstadoDescarga.RXMINUTOS:
                        {
                            _Trama.Add(tono);
                            if (_Trama.Count >= 2)
                            {
                                if ((_Trama[0] != 'D') || (_Trama[1] != '*'))
                                {
                                    CambiarEstado(EstadoDescarga.ESPERA, 5, EstadoDescarga.TXBORRARLOG);
                                    break;
                                }
                            }
                            // The minutes reply is 8 tones: "D*", four hex tones and two checksum
                            // tones.
                            if (_Trama.Count == 8)
                            {
                                if (ComprobarTrama(_Trama))
                                {
                                    // Two long '5' tones tell the terminal the session is over,
                                    // and the line hangs up once the output buffer drains.
                                    GeneraDTMF('5', 2000);
                                    GeneraSilencio(2000);
                                    GeneraDTMF('5', 2000);
                                    // The minutes are decoded and posted after the closing tones
                                    // are queued; Worker hangs up once they have played.
                                    _ColgarAlAcabar = true;
                                    //NOTA: Tenemos minutos desde ultimo reset
                                    int minutos = ConvertirAValor(_Trama[2]) * 16 * 16 * 16 + ConvertirAValor(_Trama[3]) * 16 * 16 + ConvertirAValor(_Trama[4]) * 16 + ConvertirAValor(_Trama[5]);
                                    EnviarEventoDatos(minutos);
                                }
                                else
                                {
                                    CambiarEstado(EstadoDescarga.TXBORRARLOG, 1, EstadoDescarga.TXBORRARLOG);
                                }
                            }
                            break;
                        }
                    case EstadoDescarga.RXPASSTP:
                        {
                            _Trama.Add(tono);
                            if (_Trama.Count == 2)
                            {
                                // Any answer starting with 'D' or ending with 'B' is taken as an
                                // acknowledgement.
                                if ((_Trama[0] == 'D') || (_Trama[1] == 'B'))
                                {
                                    CambiarEstado(EstadoDescarga.TXTRAMATP, 5, EstadoDescarga.TXTRAMATP);
                                }
                                else
                                {
                                    // A 2-tone reply that is not an acknowledgement is discarded
                                    // and collection starts again in the same state, until the 10
                                    // s timeout returns to TXPASSTP.
                                    _Trama.Clear();
                                }
                            }
                            break;
                        }
                    case EstadoDescarga.RXTRAMATP:
                        {
                            _Trama.Add(tono);
                            // The export test reads back an 8-tone minutes frame instead of a
                            // 2-tone acknowledgement.
                            if (_TeleprogActual.Parametro == 12) //Exportar
                            {
                                if (_Trama.Count == 8)
                                {
                                    if (ComprobarTrama(_Trama))
                                    {
                                        // More frames still pending for a multi-frame parameter
                                        // are sent before the next queued teleprogramming.
                                        if (_TramasPend == 0)
                                        {
                                            _TeleprogActual.Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.OK;
                                            // The next job for the same terminal is sent on this
                                            // call, with the retry count and frame counter reset.
                                            ATControlLineas.Teleprogramacion sig = _ControlLineas.SiguienteTeleprogramacion(_TeleprogActual.IDTerminal);
                                            if (sig == null)
                                            {
                                                GeneraDTMF('5', 2000);
                                                GeneraSilencio(2000);
                                                GeneraDTMF('5', 2000);
                                                _ColgarAlAcabar = true;
                                            }
                                            else
                                            {
                                                _TeleprogActual = sig;
                                                _NumReps = 0;
                                                _TramasPend = 0;
                                                CambiarEstado(EstadoDescarga.TXTRAMATP, 5, EstadoDescarga.TXTRAMATP);
                                            }
                                        }
                                        else
                                        {
                                            // A frame of a multi-frame parameter was acknowledged;
                                            // the next frame gets a fresh retry count.
                                            _NumReps = 0;
                                            CambiarEstado(EstadoDescarga.TXTRAMATP, 5, EstadoDescarga.TXTRAMATP);
                                        }
                                    }
                                    else
                                    {
                                        CambiarEstado(EstadoDescarga.TXTRAMATP, 5, EstadoDescarga.TXTRAMATP);
                                    }
                                }
                            }
                            else
                            {
                                // Every parameter except 12 is acknowledged by a 2-tone reply,
                                // checked the same way as the password answer.
                                if (_Trama.Count == 2)
                                {
                                    if ((_Trama[0] == 'D') || (_Trama[1] == 'B'))
                                    {
                                        if (_TramasPend == 0)
                                        {
                                            _TeleprogActual.Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.OK;
                                            ATControlLineas.Teleprogramacion sig = _ControlLineas.SiguienteTeleprogramacion(_TeleprogActual.IDTerminal);
                                            if (sig == null)
                                            {

                                                GeneraDTMF('5', 2000);
                                                GeneraSilencio(2000);
                                                GeneraDTMF('5', 2000);
                                                _ColgarAlAcabar = true;
                                            }
                                            else
                                            {
                                                _TeleprogActual = sig;
                                                _NumReps = 0;
                                                _TramasPend = 0;
                                                CambiarEstado(EstadoDescarga.TXTRAMATP, 5, EstadoDescarga.TXTRAMATP);
                                            }
                                        }
                                        else
                                        {
                                            _NumReps = 0;
                                            CambiarEstado(EstadoDescarga.TXTRAMATP, 5, EstadoDescarga.TXTRAMATP);
                                        }
                                    }
                                    else
                                    {
                                        _Trama.Clear();
                                    }
                                }
                            }
                            break;
                        }

                }
            }
        }

        /// <summary>
        /// Called when either the incoming data call or the outgoing teleprogramming call is
        /// answered. It clears the reply buffer, retry count and received data and calls
        /// VaciarColaMensajes before starting the protocol.
        /// </summary>
        public override void OnDescolgar(string CallID)
        {
            ResetTimeoutGlobal();
            VaciarColaMensajes();
            Log("Descolgando");
            // An answered outgoing call starts the password exchange; any other answered call
            // starts a CIU request after 1 s.
            if (_EstadoDescarga == EstadoDescarga.LLAMANDOTP)
            {
                // Assigned directly, without CambiarEstado, so the LLAMANDOTP timeout and ERRORTP
                // fallback stay in force until Worker sends the password and calls CambiarEstado.
                _EstadoDescarga = EstadoDescarga.TXPASSTP;
                _Trama.Clear();
                _NumReps = 0;
                _DatosRecibidos = "";
                _ColgarAlAcabar = false;
                // Cleared so a multi-frame parameter starts with its first frame.
                _TramasPend = 0;
                GeneraSilencio(2000);
            }
            else
            {
                _EstadoDescarga = EstadoDescarga.ESPERA;
                _Trama.Clear();
                _NumReps = 0;
                _DatosRecibidos = "";
                _ColgarAlAcabar = false;
                GeneraSilencio(2000);
                // Waits 1 s in ESPERA and then falls back to TXPETICIONCIU; this overwrites the
                // direct assignment above with the same state plus its timeout.
                CambiarEstado(EstadoDescarga.ESPERA, 1, EstadoDescarga.TXPETICIONCIU);
            }

        }

        /// <summary>
        /// Restarts the 60 s idle timer Worker checks; called on every tone and on answer.
        /// </summary>
        void ResetTimeoutGlobal()
        {
            _TiempoUltimoTono = DateTime.Now;
        }

        /// <summary>
        /// Restarts the per-state timer that Worker compares with _TimeoutEstado.
        /// </summary>
        void ResetTimeout()
        {
            _TiempoUltimoEstado = DateTime.Now;
        }

        /// <summary>
        /// Sets the state, its timeout in seconds and the state to fall back to, and restarts the
        /// per-state timer.
        /// </summary>
        void CambiarEstado(EstadoDescarga nuevoEstado, int timeout, EstadoDescarga estadoTimeout)
        {
            lock (this)
            {
                Log("Cambio de {0} a {1}, timeout de {2}s a {3}", _EstadoDescarga, nuevoEstado, timeout, estadoTimeout);
                _EstadoDescarga = nuevoEstado;
                _EstadoTimeout = estadoTimeout;
                _TimeoutEstado = timeout;
                ResetTimeout();
            }
            // Called after the inner lock is released, although callers such as OnDTMF and Worker
            // still hold lock(this) at this point.
            OnCambioEstado();
        }

        /// <summary>
        /// FSK input is ignored; this line works only with DTMF tones.
        /// </summary>
        public override void OnFSK(DatoFSK TipoDato, byte valor)
        {

        }

        /// <summary>
        /// Each tone is 80 ms followed by 80 ms of silence, after an initial 500 ms gap.
        /// </summary>
        public void EmitirCadena(String cadena)
        {
            Log("Emitiendo {0}", cadena);
            GeneraSilencio(500);
            // Example: "DB" takes 500 + 2*(80+80) = 820 ms of output.
            foreach (char c in cadena)
            {
                GeneraDTMF(c, 80);
                GeneraSilencio(80);
            }
        }

        /// <summary>
        /// Decides on an incoming call and stores the extension in _Telefono for the data event; it
        /// does not touch _EstadoDescarga, and the protocol starts only when OnDescolgar runs.
        /// </summary>
        public override RespuestaEntrante OnLlamando(string CallID, string Numero, string URI)
        {
            Log("Llamada Recibida de extension {0} ({1}) URI: {2} ", Numero, CallID, URI);
            // An incoming call is refused while the line is LIBRE.
            if (Estado == EstadoLinea.SIP_REPOSO)
            {
                Log("Respuesta: OCUPADO");
                return RespuestaEntrante.OCUPADO;
            }
            // The extension is taken from the call ID on Yeastar exchanges and from the calling
            // number on others.
            if (_ControlLineas.Servicio.MiConfiguracion.TipoCentral == PAComun.ServicioTelefonia.ConfiguracionServicioTelefonia.TipoCentralIP.YEASTAR)
            {
                _Telefono = String.Copy(CallID);
            }
            else
            {
                _Telefono = String.Copy(Numero);
            }
            // Both sources are copied first and then passed through ProcesarTelefonoRecibido.
            _Telefono = ProcesarTelefonoRecibido(_Telefono);
            Log("Extensión: {0}", _Telefono);
            Log("Respuesta: ACEPTAR");
            return RespuestaEntrante.ACEPTAR;
        }

        /// <summary>
        /// Runs the send side under lock(this): the 5 s fallback for a paused download, the hang-up
        /// once queued tones have played, the action of the current TX or teleprogramming state,
        /// then the per-state and 60 s idle timeouts. Each TX step sends its request and moves to
        /// the matching RX state, where OnDTMF takes over.
        /// </summary>
        public override void Worker()
        {
            lock (this)
            {
                if (_EsperandoRespuesta)
                {
                    // If no matching alarm action arrives within 5 seconds, a data-less event is
                    // sent to this line so that processing of the paused download carries on.
                    if ((DateTime.Now - _FechaPeticion).TotalSeconds > 5)
                    {
                        _EsperandoRespuesta = false;
                        // Only Datos and GUIDLinea are set; OnEventoRecibido queues nothing for it
                        // and just calls ProcesarDatos.
                        ATVelbevelProcesarDatos ev = new ATVelbevelProcesarDatos();
                        ev.Datos = null;
                        ev.GUIDLinea = GUID;
                        _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, ev);
                    }
                }
                // An idle line only runs the INICIARTP step here; in a call every step runs.
                if (Estado != EstadoLinea.SIP_ACTIVA)
                {
                    if (_EstadoDescarga != EstadoDescarga.INICIARTP)
                    {
                        return;
                    }
                }
                // Until the buffer has played the switch below still runs, but the RX states that
                // set this flag have no action here.
                if (_ColgarAlAcabar)
                {
                    //Comprobar si ha terminado de emitir el mensaje
                    if (BufferTerminado())
                    {
                        _ColgarAlAcabar = false;
                        Colgar();
                        // COLGANDO falls back to itself, so it lasts until OnColgar sets REPOSO or
                        // a new call is answered.
                        CambiarEstado(Drivers_Lineas.LineaVelbevel.EstadoDescarga.COLGANDO, 10, EstadoDescarga.COLGANDO);
                        return;
                    }
                }
                switch (_EstadoDescarga)
                {
                    case EstadoDescarga.TXPETICIONCIU:
                        {
                            // Each request step hangs up after its retry limit instead of looping
                            // forever.
                            if (_NumReps > 6)
                            {
                                Colgar();
                                return;
                            }
                            // Seven attempts at most: _NumReps goes from 0 to 6 before the check
                            // above hangs up, while the other steps allow six.
                            EmitirCadena("D0");
                            _NumReps++;
                            _Trama.Clear();
                            CambiarEstado(EstadoDescarga.RXCIU, 3, EstadoDescarga.TXPETICIONCIU);
                            break;
                        }
                    case EstadoDescarga.TXPETICIONOCUPACION:
                        {
                            if (_NumReps > 5)
                            {
                                Colgar();
                                return;
                            }
                            _NumReps++;
                            _Trama.Clear();
                            PedirOcupacion(_Pagina);
                            // The occupancy reply has 5 s to arrive before the request is
                            // repeated.
                            CambiarEstado(EstadoDescarga.RXOCUPACION, 5, EstadoDescarga.TXPETICIONOCUPACION);
                            break;
                        }
                    case EstadoDescarga.TXPETICIONDATOS:
                        {
                            if (_NumReps > 5)
                            {
                                Colgar();
                                return;
                            }
                            _NumReps++;
                            _Trama.Clear();
                            // Data comes in chunks of up to 16 bytes; the size field is the byte
                            // count minus 1, and the reply is "D*" plus 2 tones per byte plus 2
                            // checksum tones, e.g. 16 bytes give 36 tones.
                            if (_NumBytesPend > 16)
                            {
                                _TamRespuestaEsperada = 36;
                                PedirDatos(_Pagina, _Offset, 15);
                            }
                            else
                            {
                                _TamRespuestaEsperada = 2 + (2 * _NumBytesPend) + 2;
                                // Example: 5 pending bytes send size 4 and expect 2 + 10 + 2 = 14
                                // tones.
                                PedirDatos(_Pagina, _Offset, _NumBytesPend - 1);
                            }
                            // Each data chunk has 10 s before the same request is sent again.
                            CambiarEstado(EstadoDescarga.RXDATOS, 10, EstadoDescarga.TXPETICIONDATOS);
                            break;
                        }
                    case EstadoDescarga.TXBORRARLOG:
                        {
                            if (_NumReps > 5)
                            {
                                Colgar();
                                return;
                            }
                            _NumReps++;
                            _Trama.Clear();
                            // The same request EnviarTramaTP sends for Parametro 12; the reply is
                            // the 8-tone minutes frame.
                            EnviarPeticion(1, 2, 255);
                            CambiarEstado(EstadoDescarga.RXMINUTOS, 10, EstadoDescarga.TXBORRARLOG);
                            break;
                        }
                    case EstadoDescarga.INICIARTP:
                        {
                            // With no job stored this step does nothing, and the state stays
                            // INICIARTP until its timeout moves it to ERRORTP.
                            if (_TeleprogActual != null)
                            {
                                if (_ControlLineas.Servicio.MiConfiguracion.TipoCentral == PAComun.ServicioTelefonia.ConfiguracionServicioTelefonia.TipoCentralIP.YEASTAR
                                    || _ControlLineas.Servicio.MiConfiguracion.TipoCentral == PAComun.ServicioTelefonia.ConfiguracionServicioTelefonia.TipoCentralIP.ALCATEL_OXE
                                    || _ControlLineas.Servicio.MiConfiguracion.TipoCentral == PAComun.ServicioTelefonia.ConfiguracionServicioTelefonia.TipoCentralIP.ALCATEL_400)
                                {
                                    // On the three exchange types listed, the line first calls
                                    // SuplantarExtension with CallIDTeleprog, the same ID then
                                    // passed to Llamar.
                                    SuplantarExtension(_ControlLineas.Servicio.MiConfiguracion.CallIDTeleprog);
                                }
                                String url;
                                // The URL is "sip:", the outgoing prefix, the job's extension, '@'
                                // and the exchange IP, using IPCentralTeleprog when it is set and
                                // IPCentral otherwise.
                                if (String.IsNullOrEmpty(_ControlLineas.Servicio.MiConfiguracion.IPCentralTeleprog))
                                {
                                    url = "sip:" + _ControlLineas.Servicio.MiConfiguracion.PrefijoSalienteTeleprog + _TeleprogActual.Extension + "@" + _ControlLineas.Servicio.MiConfiguracion.IPCentral;
                                }
                                else
                                {
                                    url = "sip:" + _ControlLineas.Servicio.MiConfiguracion.PrefijoSalienteTeleprog + _TeleprogActual.Extension + "@" + _ControlLineas.Servicio.MiConfiguracion.IPCentralTeleprog;
                                }
                                Llamar(url, _ControlLineas.Servicio.MiConfiguracion.CallIDTeleprog);
                                // The call has 90 s to be answered; OnDescolgar then moves to
                                // TXPASSTP.
                                CambiarEstado(EstadoDescarga.LLAMANDOTP, 90, EstadoDescarga.ERRORTP);
                            }
                            break;
                        }
                    case EstadoDescarga.TXPASSTP:
                        {
                            if (_NumReps > 5)
                            {
                                Colgar();
                                return;
                            }
                            _NumReps++;
                            _Trama.Clear();
                            // The password answer has 10 s before the password is sent again.
                            EnviarPass(PasswordTP);
                            CambiarEstado(EstadoDescarga.RXPASSTP, 10, EstadoDescarga.TXPASSTP);
                            break;
                        }
                    case EstadoDescarga.TXTRAMATP:
                        {
                            // When retries run out the current job fails and the next queued one
                            // for the same terminal is tried on the same call.
                            if (_NumReps > 5)
                            {
                                _TeleprogActual.Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.ERROR;
                                _TeleprogActual.TextoError = Properties.Resources.LineaVelbevel_AgotadosReintentos;
                                BDDataContext dc = new BDDataContext();
                                // Recorded as a -10 incident against the job's terminal, as in
                                // OnColgar and ERRORTP.
                                dc.REC_CrearNuevaIncidencia(DateTime.Now, DarIDTerminal(_TeleprogActual.Extension, dc), -10, _TeleprogActual.TextoError);
                                dc.SubmitChanges();
                                ATControlLineas.Teleprogramacion sig = _ControlLineas.SiguienteTeleprogramacion(_TeleprogActual.IDTerminal);
                                if (sig == null)
                                {
                                    GeneraDTMF('5', 2000);
                                    GeneraSilencio(2000);
                                    GeneraDTMF('5', 2000);
                                    _ColgarAlAcabar = true;
                                    return;
                                }
                                else
                                {
                                    _TeleprogActual = sig;
                                    _NumReps = 0;
                                    _TramasPend = 0;
                                }
                            }
                            // After a switch to the next job, execution continues here and that
                            // job's first frame is sent on this same tick.
                            _NumReps++;
                            _Trama.Clear();
                            try
                            {
                                EnviarTramaTP();
                                // A lost or unacknowledged reply repeats the frame after 10 s and
                                // counts as another attempt.
                                CambiarEstado(EstadoDescarga.RXTRAMATP, 10, EstadoDescarga.TXTRAMATP);
                            }
                            catch (Exception ex)
                            {
                                // An invalid Valor ends this job with the exception message as its
                                // error text; the state stays TXTRAMATP, so the next queued job is
                                // sent on the next tick.
                                _TeleprogActual.Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.ERROR;
                                _TeleprogActual.TextoError = ex.Message;
                                BDDataContext dc = new BDDataContext();
                                dc.REC_CrearNuevaIncidencia(DateTime.Now, DarIDTerminal(_TeleprogActual.Extension, dc), -10, _TeleprogActual.TextoError);
                                dc.SubmitChanges();
                                ATControlLineas.Teleprogramacion sig = _ControlLineas.SiguienteTeleprogramacion(_TeleprogActual.IDTerminal);
                                if (sig == null)
                                {
                                    GeneraDTMF('5', 2000);
                                    GeneraSilencio(2000);
                                    GeneraDTMF('5', 2000);
                                    _ColgarAlAcabar = true;
                                    return;
                                }
                                else
                                {
                                    _TeleprogActual = sig;
                                    _NumReps = 0;
                                    _TramasPend = 0;
                                }
                            }
                            break;
                        }
                    // Fails the job with the timeout text, records a -10 incident and hangs up;
                    // OnColgar then clears the job and sets REPOSO.
                    case EstadoDescarga.ERRORTP:
                        {
                            if (_TeleprogActual != null)
                            {
                                _TeleprogActual.Estado = PAComun.ServicioTelefonia.EstadoTeleprogramacion.ERROR;
                                _TeleprogActual.TextoError = Properties.Resources.LineaVelbevel_TimeoutEnMensajeDeTeleprogramacion;

                                BDDataContext dc = new BDDataContext();
                                dc.REC_CrearNuevaIncidencia(DateTime.Now, DarIDTerminal(_TeleprogActual.Extension, dc), -10, _TeleprogActual.TextoError);
                                dc.SubmitChanges();

                                Colgar();
                            }
                            break;
                        }
                }
                // A state that has been silent longer than its timeout moves to its fallback
                // state, which is usually the send step so the request is repeated.
                if ((DateTime.Now - _TiempoUltimoEstado).TotalSeconds > _TimeoutEstado)
                {
                    Log("Cambio por timeout de {0} a {1}", _EstadoDescarga.ToString(), _EstadoTimeout.ToString());
                    // The fallback is assigned directly and the old _TimeoutEstado is kept, so a
                    // fallback to a TX state is acted on at the next Worker tick.
                    _EstadoDescarga = _EstadoTimeout;
                    ResetTimeout();
                    OnCambioEstado();
                }
                // After 60 s without tones the call is dropped, except while an outgoing
                // teleprogramming call is still ringing.
                if ((DateTime.Now - _TiempoUltimoTono).TotalSeconds > 60 && _EstadoDescarga != EstadoDescarga.LLAMANDOTP)
                {
                    Log("Colgando por timeout");
                    Colgar();
                }


            }
        }
        /// <summary>
        /// The line has no prerecorded messages to offer.
        /// </summary>
        public override List<PAComun.ServicioVoz.MensajePregrabado> OnPeticionMensajesPregrabados()
        {
            return null;
        }

        /// <summary>
        /// This line type has no settings: Configurar returns an empty string and
        /// TieneConfiguracion is false.
        /// </summary>
        public override string Configurar(string config)
        {
            return "";
        }

        public override bool TieneConfiguracion
        {
            get { return false; }
        }

        /// <summary>
        /// Handles this line's own data events and pending-action notices; data events whose
        /// GUIDLinea belongs to another line are ignored.
        /// </summary>
        public override void OnEventoRecibido(PGNucleo.PGEvento evento)
        {
            if (evento is ATVelbevelProcesarDatos)
            {
                if ((evento as ATVelbevelProcesarDatos).GUIDLinea == GUID)
                {
                    lock (_LockDatos)
                    {
                        if ((evento as ATVelbevelProcesarDatos).Datos != null)
                        {
                            // The position is reset only when the queue is empty, because a
                            // download that is paused partway through must keep its offset.
                            if (_ListaDescargas.Count == 0)
                            {
                                _PosicionDatos = 0;
                            }
                            // New reads go to the tail, so a read that arrives during a pause
                            // waits behind the paused one.
                            _ListaDescargas.Add(evento as ATVelbevelProcesarDatos);
                        }
                    }
                    // ProcesarDatos is called even for a null-data event; that is how the 5 s
                    // timeout in Worker restarts a paused download.
                    ProcesarDatos();
                }
            }
            else if (evento is PAComun.SistemaAvisos.SAEvento_NuevaAccionPendiente)
            {
                PAComun.SistemaAvisos.SAEvento_NuevaAccionPendiente aviso = evento as PAComun.SistemaAvisos.SAEvento_NuevaAccionPendiente;
                // Pending-action notices matter only while a download is paused.
                if (_EsperandoRespuesta)
                {   
                    if (aviso.Aviso == null)
                    {
                        return;
                    }
                    // Only the type-3 alarm created for the awaited record, matched by creation
                    // date and room, releases the wait.
                    if (aviso.Aviso.IDTipoAviso == 3 && aviso.Aviso.FechaCreacion == _FechaEsperada)
                    {
                        if (aviso.Aviso.IDZona == _HabitacionEsperada)
                        {
                            _EsperandoRespuesta = false;
                            // ProcesarDatos resumes from _PosicionDatos and may pause again at the
                            // next alarm.
                            ProcesarDatos();
                        }
                    }
                }
            }
            else
            {

            }
        }
        /// <summary>
        /// Event types this line asks to have delivered to OnEventoRecibido.
        /// </summary>
        public override List<Type> OnPeticionEventos()
        {
            return new List<Type>() { typeof(ATVelbevelProcesarDatos), typeof(PAComun.SistemaAvisos.SAEvento_NuevaAccionPendiente), typeof(PAComun.SistemaAvisos.SAEvento_AvisoEliminado) };
        }

        public override void OnMensajeAudioRecibido()
        {
            
        }

        /// <summary>
        /// No start-up work is needed; the protocol state begins at REPOSO from the field
        /// initialisers.
        /// </summary>
        public override void OnIniciar()
        {
            
        }

        public override void OnConexion(ATLinea linea, bool ip)
        {
            
        }
    }
}
