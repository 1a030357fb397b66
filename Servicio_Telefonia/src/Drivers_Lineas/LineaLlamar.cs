/*
 * Drives one outgoing VoIP call line. SetDatos loads the target extension, the alarm notice and an
 * optional origin line. When the line answers, OnDescolgar either keys a bridge prefix and the
 * extension as DTMF tones and lets Worker continue two seconds later, or proceeds at once. The
 * call then either plays the long alarm text first until playback ends or the callee presses '1',
 * or goes straight to the connection step. That step records an acceptance of the notice and
 * bridges audio to the origin line, reporting conversation start and end events. Worker enforces
 * hang-up requests and time limits, and OnColgar maps the end reason to a progress result for the
 * line controller.
 */
using BD;
using PAComun;
using PAComun.ServicioTelefonia;
using PAComun.ServicioVoz;
using PGNucleo;
using Servicio_Telefonia.IP;
using System;
using System.Collections.Generic;
using System.Linq;
using VoIP;

namespace Servicio_Telefonia.Drivers_Lineas
{
    /// <summary>
    /// Implements ILlamada on top of the generic logged line. State is split between EstadoLlamada,
    /// which drives the message and connection flow, and _EstadoLlamada, which holds the outcome
    /// read back through DarEstadoProgresoLlamada.
    /// </summary>
    class LineaLlamar : LineaLogGenerico, ILlamada
    {
        /// <summary>
        /// Public accessors over the same backing fields that SetDatos and the Dar/Set methods use.
        /// </summary>
        public string ExtensionDestino { get => _ExtensionDestino; set => _ExtensionDestino = value; }
        public Guid IDLlamada { get => _IDLlamada; set => _IDLlamada = value; }
        public Guid? LineaOrigenAsociada { get => _LineaOrigenAsociada; set => _LineaOrigenAsociada = value; }
        public int? IDAvisoAsociado { get => _IDAvisoAsociado; set => _IDAvisoAsociado = value; }
        public bool SinAudio { get => _SinAudio; set => _SinAudio = value; }

        /// <summary>
        /// Current flow stage. SetDatos and every answer reset it to INICIO.
        /// </summary>
        private TipoEstado EstadoLlamada = TipoEstado.INICIO;

        private int? _IDAvisoAsociado;
        private Guid? _LineaOrigenAsociada;
        private Guid _IDLlamada;


        private string _ExtensionDestino;
        private string _TextoAsociado;
        private string _TextoAsociadoLargo;
        /// <summary>
        /// True once the callee has been joined to the origin line, or, without audio, once the
        /// origin line has been told of the connection. OnColgar sends ConversacionFinalizada and
        /// OnDTMF relays tones only while this is set.
        /// </summary>
        private bool _EnConexion = false;
        private bool _SinAudio = false;
        private int? _IDPersonaAsignada;
        private PAComun.ServicioTelefonia.EfectuarLlamada.TipoLlamada _TipoLlamada;
        DateTime _FechaComprobacion = DateTime.Now;

        /// <summary>
        /// When set, the moment after which Worker runs the delayed EjecutarDescolgado following
        /// bridge dialling. It is cleared as soon as that runs.
        /// </summary>
        private DateTime? TiempoConexion;
        /// <summary>
        /// Pending hang-up request. SolicitarColgar sets it, and Worker acts on it only when the
        /// line is active or ringing, so it survives until the line reaches one of those states.
        /// </summary>
        private bool _ColgarYa = false;
        /// <summary>
        /// Start point of the time limits checked by Worker. Both SetDatos and OnDescolgar set it,
        /// so the limits count from whichever ran last; it is cleared when a limit fires.
        /// </summary>
        private DateTime? TiempoDescolgado;

        /// <summary>
        /// Always reports the idle text, whatever the call state.
        /// </summary>
        public override string TextoEstado
        {
            get
            {
                return Properties.Resources.ATLinea_Reposo;
            }
        }
        public override string NombreTipoLinea
        {
            get
            {
                return Properties.Resources.LineaLlamar_LineaParaEfectuarLlamadasSalientes;
            }
        }

        /// <summary>
        /// Outcome passed to the controller by OnColgar, or null after SetDatos.
        /// </summary>
        private ProgresoLlamada.TipoAccion? _EstadoLlamada;


        /// <summary>
        /// The line has no settings: the XML is empty, writes are dropped, and Configurar returns
        /// its input unchanged.
        /// </summary>
        public override string ConfiguracionXML { get => ""; set { } }

        public override bool TieneConfiguracion
        {
            get
            {

                return false;
            }
        }

        public override string Configurar(string config)
        {
            return config;
        }

        /// <summary>
        /// No prerecorded messages are offered; null is returned rather than an empty list.
        /// </summary>
        public override List<MensajePregrabado> OnPeticionMensajesPregrabados()
        {
            return null;
        }

        public override void OnEventoRecibido(PGEvento evento)
        {

        }


        /// <summary>
        /// Subscribes to no events and returns null, so OnEventoRecibido has nothing to handle.
        /// </summary>
        public override List<Type> OnPeticionEventos()
        {
            return null;
        }

        public override void OnMensajeAudioRecibido()
        {

        }


        /// <summary>
        /// Maps the end reason to a progress result. Unreachable or busy become Ocupado, and
        /// temporary failure becomes ErrorDesconocido. Caller abort with an origin line, and every
        /// reason not named here, stay CuelgueRemoto. Remote user, transport failure, gatekeeper,
        /// and caller abort without an origin line return early, skipping the controller
        /// notification and leaving _IDLlamada and _EstadoLlamada as they were.
        /// </summary>
        public override void OnColgar(string CallID, VoIP.LineaVoIP.CallEndReason Razon, bool Pendiente, uint q931)
        {
            try
            {
                // The Q.931 cause code is logged only when the reason is EndedByQ931Cause;
                // otherwise an empty string fills its slot.
                Log("Colgar {2}, razón {0} {1}", Razon.ToString(), Razon == LineaVoIP.CallEndReason.EndedByQ931Cause ? q931.ToString() : "",_ExtensionDestino);

                ProgresoLlamada.TipoAccion estado = ProgresoLlamada.TipoAccion.CuelgueRemoto;
                if (Razon == VoIP.LineaVoIP.CallEndReason.EndedByUnreachable || Razon == VoIP.LineaVoIP.CallEndReason.EndedByRemoteBusy)
                    estado = ProgresoLlamada.TipoAccion.Ocupado;
                else
                {
                    if (Razon == VoIP.LineaVoIP.CallEndReason.EndedByRemoteUser || Razon == VoIP.LineaVoIP.CallEndReason.EndedByTransportFail)
                    {
                        // éxito, se ha establecido la comunicación y ésta se ha ido.
                        return;
                    }
                    else
                    {
                        if (Razon == VoIP.LineaVoIP.CallEndReason.EndedByCallerAbort)
                        {
                            if (_LineaOrigenAsociada == null)
                                return; //sólo lo gestionamos si viene de otra línea, si no sería debido a recibir justo la llamada mientras salía.
                        }
                        else
                        {
                            if (Razon == VoIP.LineaVoIP.CallEndReason.EndedByGatekeeper)
                            {
                                // no se ha podido realizar la llamada pq no está registrada la línea saliente. ignorar, la línea reintentará.
                                return;
                            }
                            else
                            {
                                if (Razon == VoIP.LineaVoIP.CallEndReason.EndedByTemporaryFailure)
                                    estado = ProgresoLlamada.TipoAccion.ErrorDesconocido;
                            }
                        }
                    }
                }
                // Stored before the controller is notified, so DarEstadoProgresoLlamada already
                // returns this outcome while OnLlamadaColgada runs.
                _EstadoLlamada = estado;
                _ControlLineas.OnLlamadaColgada(this, estado);
                // se ha acabado la llamada. recalcular prioridades.
                if (_LineaOrigenAsociada != null)
                {
                    // si aún estábamos llegando, notificar
                    if (estado== ProgresoLlamada.TipoAccion.Ocupado || estado==ProgresoLlamada.TipoAccion.ErrorDesconocido)
                    {
                        _ControlLineas.NotificarColgado(this, (Guid)_LineaOrigenAsociada);
                    }
                    // si se han llegado a conectar, generar un informe de la llamada
                    if (_EnConexion)
                    {
                        // informar final de la comunicación
                        ConversacionFinalizada ev = new ConversacionFinalizada();
                        ev.ExtensionDECT = this._ExtensionDestino;
                        // The origin line is looked up first in Lineas, then in LineasIP. The
                        // terminal extension comes from UltimoTelefono or Extension respectively,
                        // and IDTerminal stays unset when no resource matches.
                        ATLinea otralinea = _ControlLineas.Lineas.FirstOrDefault(x => x.GUID == this._LineaOrigenAsociada);
                        if (otralinea != null)
                        {
                            ev.ExtensionTerminal = otralinea.UltimoTelefono;
                            using (BDDataContext dc = new BDDataContext())
                            {
                                REC_Recurso telefono = DarTerminal(ev.ExtensionTerminal, dc);
                                if (telefono != null)
                                    ev.IDTerminal = telefono.ID;
                            }
                        }
                        else
                        {
                            LineaFenbeniaIP linip = _ControlLineas.LineasIP.FirstOrDefault(x => x.GUID == this._LineaOrigenAsociada);
                            if (linip != null)
                            {
                                ev.ExtensionTerminal = linip.Extension;
                                using (BDDataContext dc = new BDDataContext())
                                {
                                    REC_Recurso telefono = DarTerminal(ev.ExtensionTerminal, dc);
                                    if (telefono != null)
                                        ev.IDTerminal = telefono.ID;
                                }
                            }
                        }
                        ev.IDAviso = IDAvisoAsociado;
                        _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, ev);
                    }
                }
                // An empty call ID marks the line as free; a later OnDescolgar that finds it empty
                // only requests a hang-up.
                _IDLlamada = Guid.Empty;
            }
            catch(Exception ex)
            {
                // Any failure while reporting is only logged, so this handler does not throw to
                // its caller.
                Log("Colgando {1}. Excepcion : {0}", ex.Message, this._ExtensionDestino);
            }
        }


        /// <summary>
        /// Tones are relayed to the origin line only while connected. A '1' during the initial
        /// message cuts playback short and connects at once, the same transition OnFinBuffer makes
        /// when the message finishes on its own.
        /// </summary>
        public override void OnDTMF(char tono, int duracion)
        {
            
            if(_EnConexion && _LineaOrigenAsociada != null)
            {
                _ControlLineas.NotificarDTMF(this, (Guid)_LineaOrigenAsociada, tono, duracion);
            }
            if (EstadoLlamada==TipoEstado.MENSAJEINICIAL && tono=='1')
            {
                VaciarColaMensajes();
                StopBuffer();
                EjecutarConexion();
                EstadoLlamada = TipoEstado.HABLANDO;
            }
        }

        /// <summary>
        /// Returns the person linked to the DECT resource for the extension, or null when no DECT
        /// matches.
        /// </summary>
        private PAC_Persona DarPersonaDECT(string extension, BDDataContext dc)
        {

            REC_Recurso dect = ATControlLineas.DarDect(extension, dc);
            if (dect == null)
                return null;
            return dect.PAC_Persona;
        }
        /// <summary>
        /// Loads every resource of type ID -5 or -26 that has a configuration into memory, then
        /// lets BuscarTerminalPorCampo match its "Telefono" field against the extension. Callers
        /// check the result for null.
        /// </summary>
        private REC_Recurso DarTerminal(string extension, BDDataContext dc)
        {
            Log("Entrando en DarTerminal()");
            REC_Recurso terminal = ATControlLineas.BuscarTerminalPorCampo(dc.REC_Recursos.Where(x => (x.IDTipoRecurso == (int)-5 || x.IDTipoRecurso == (int)-26) && x.Configuracion!=null).ToList(), "Telefono", extension);
            Log("saliendo de DarTerminal()");
            return terminal;
        }
        /// <summary>
        /// Runs once the call is ready to talk. If a notice is associated, it first builds an
        /// acceptance stamped now and passes it to EjecutarAceptar. The person comes from
        /// _IDPersonaAsignada or, failing that, from the owner of the extension's DECT, and the
        /// medium comes from that DECT. It then bridges to the origin line or, with no origin line,
        /// only plays the alarm text.
        /// </summary>
        private void EjecutarConexion()
        {
            // One data context serves both the acceptance lookups and the terminal lookups for the
            // start event.
            BDDataContext dc = new BDDataContext();
            if (this.IDAvisoAsociado != null)
            {
                PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Aceptacion aceptacion = new PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Aceptacion();
                aceptacion.FechaAceptacion = DateTime.Now;
                aceptacion.IDAviso = (int)IDAvisoAsociado;


                if (_IDPersonaAsignada == null)
                {
                    PAC_Persona persona = DarPersonaDECT(_ExtensionDestino, dc);
                    if (persona != null)
                        aceptacion.IDPersona = persona.ID;
                    else
                        aceptacion.IDPersona = null;
                }
                else
                    aceptacion.IDPersona = _IDPersonaAsignada;


                REC_Recurso dect = ATControlLineas.DarDect(_ExtensionDestino, dc);
                if (dect != null)
                {
                    aceptacion.IDRecursoMedio = dect.ID;
                }
                else
                    aceptacion.IDRecursoMedio = null;


                aceptacion.FechaRecepcion = DateTime.Now;
                aceptacion.EncolarSiNoPendientes = false;
                _ControlLineas.Servicio.EjecutarAceptar(aceptacion);
            }

            if (_LineaOrigenAsociada != null)
            {
                if(_SinAudio)
                {
                    // no conectamos para dejar que se oiga nuestro mensaje
                    // generar mensaje sonoro
                    if(this._ControlLineas.Servicio.MiConfiguracion.MensajeAlarma)
                    {
                        Decir(_TextoAsociadoLargo, true);
                        Log("Se emite el texto {0}", _TextoAsociadoLargo);
                    }

                    ATLinea otralinea = _ControlLineas.Lineas.FirstOrDefault(x => x.GUID == this._LineaOrigenAsociada);
                    if (otralinea != null)
                    {
                        otralinea.OnConexion(this, false);
                    }
                    else
                    {
                        LineaFenbeniaIP linip = _ControlLineas.LineasIP.FirstOrDefault(x => x.GUID == this._LineaOrigenAsociada);
                        if (linip != null)
                        {
                            linip.OnConexion(this);
                        }
                    }
                    // The call is marked connected even though audio is not bridged, so OnColgar
                    // still sends ConversacionFinalizada and DTMF keeps being relayed.
                    _EnConexion = true;

                   
                }
                else
                {
                    // Only a successful bridge reports ConversacionIniciada and marks the call
                    // connected; a failure requests a hang-up, which Worker carries out.
                    if (_ControlLineas.ConectarConLinea(this, (Guid)this._LineaOrigenAsociada))
                    {
                        // informar init de comunicación
                        ConversacionIniciada ev = new ConversacionIniciada();
                        ev.ExtensionDECT = this._ExtensionDestino;
                        ATLinea otralinea = _ControlLineas.Lineas.FirstOrDefault(x => x.GUID == this._LineaOrigenAsociada);
                        if (otralinea != null)
                        {
                            ev.ExtensionTerminal = otralinea.UltimoTelefono;
                            REC_Recurso telefono = DarTerminal(ev.ExtensionTerminal, dc);
                            if (telefono != null)
                                ev.IDTerminal = telefono.ID;
                        }
                        else
                        {
                            LineaFenbeniaIP linip = _ControlLineas.LineasIP.FirstOrDefault(x => x.GUID == this._LineaOrigenAsociada);
                            if (linip != null)
                            {
                                ev.ExtensionTerminal = linip.Extension;
                                REC_Recurso telefono = DarTerminal(ev.ExtensionTerminal, dc);
                                if (telefono != null)
                                    ev.IDTerminal = telefono.ID;
                            }
                        }
                        ev.IDAviso = IDAvisoAsociado;
                        _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, ev);

                        _EnConexion = true;
                    }
                    else
                    {
                        // no se ha podido conectar a la línea. colgar.
                        _EnConexion = false;
                        SolicitarColgar();
                    }
                }
            }
            else
            {
                // no había una línea origen, no conectar.
                // generar aviso sonoro.
                if (this._ControlLineas.Servicio.MiConfiguracion.MensajeAlarma)
                {
                    Decir(_TextoAsociadoLargo,true);
                    Log("Se emite el texto {0}", _TextoAsociadoLargo);
                }

                // Without an origin line the call never counts as connected, so OnColgar sends no
                // conversation events.
                _EnConexion = false;
            }
        }

        /// <summary>
        /// Repeated requests just keep the flag set; Worker performs the actual Colgar and clears
        /// it.
        /// </summary>
        internal override void SolicitarColgar()
        {
            if (_ColgarYa)
                return;
            _ColgarYa = true;
        }

        /// <summary>
        /// Flow runs INICIO → MENSAJEINICIAL while EjecutarDescolgado's text plays → HABLANDO via
        /// OnFinBuffer or DTMF '1'. When no message is played it goes from INICIO straight to
        /// HABLANDO.
        /// </summary>
        enum TipoEstado
        {
            INICIO,
            HABLANDO,
            MENSAJEINICIAL
        }
        /// <summary>
        /// Runs when the line goes off-hook. It reports the pickup to the controller first and, if
        /// no call is assigned, only requests a hang-up. With ExtensionPuenteSaliente configured,
        /// the number is keyed through the bridge: 500 ms of silence, then each prefix and
        /// extension digit as a 100 ms tone plus a 100 ms gap. Example: prefix "0" and extension
        /// "12" give 0.5 + 3×0.2 = 1.1 s of audio, and the next step is scheduled 2 s from now.
        /// </summary>
        public override void OnDescolgar(string CallID)
        {
            // siempre colgamos si nos llaman
            _ColgarYa = false;
            _ControlLineas.OnLlamadaDescolgada(this);
            if (_IDLlamada == Guid.Empty)
            {
                SolicitarColgar();
                return;
            }
            EstadoLlamada = TipoEstado.INICIO;
            TiempoDescolgado = DateTime.Now;
            if (!string.IsNullOrEmpty(this._ControlLineas.Servicio.MiConfiguracion.ExtensionPuenteSaliente))
            {
                // generar silencio previo
                GeneraSilencio(500); // medio segundo.

                // el marcado se hace con el prefijo saliente
                if (!string.IsNullOrEmpty(this._ControlLineas.Servicio.MiConfiguracion.PrefijoSaliente))
                {
                    foreach (char c in _ControlLineas.Servicio.MiConfiguracion.PrefijoSaliente)
                    {
                        GeneraDTMF(c, 100);
                        GeneraSilencio(100);
                    }
                }
                // tecleamos la extensión... recordar que aquí no se tiene que pulsar el '9'
                foreach (char c in this._ExtensionDestino)
                {
                    GeneraDTMF(c, 100);
                    GeneraSilencio(100);
                }

                // programar conexión en breve (2 segundos)
                TiempoConexion = DateTime.Now.AddSeconds(2);

            }
            else
            {
                // With no bridge there is nothing to key, so the message or connection step runs
                // immediately.
                EjecutarDescolgado();
            }
        }

        /// <summary>
        /// Plays the long alarm text first only when MensajeAlarma is on, the text is not null and
        /// the call is not SinAudio. Playback then continues and the flow resumes in OnFinBuffer or
        /// OnDTMF. In every other case it switches to HABLANDO and connects at once.
        /// </summary>
        private void EjecutarDescolgado()
        {
            // no hay que teclear nada
            if (this._ControlLineas.Servicio.MiConfiguracion.MensajeAlarma)
            {
                if (this._TextoAsociadoLargo != null && !SinAudio)
                {
                    EstadoLlamada = TipoEstado.MENSAJEINICIAL;
                    // The text is the same either way; only Decir's second argument differs, true
                    // when a bridge extension is configured and false otherwise.
                    if (!string.IsNullOrEmpty(_ControlLineas.Servicio.MiConfiguracion.ExtensionPuenteSaliente))
                    {
                        Decir(_TextoAsociadoLargo, true);
                        Log("Se emite el texto {0}", _TextoAsociadoLargo);
                    }
                    else
                    {
                        Decir(_TextoAsociadoLargo, false);
                        Log("Se emite el texto {0}", _TextoAsociadoLargo);
                    }
                    return;
                }
            }
            EstadoLlamada = TipoEstado.HABLANDO;
            EjecutarConexion();

        }
        /// <summary>
        /// Calls the base handler first. Then, if the initial message was playing, it marks
        /// HABLANDO before clearing queued speech and connecting, so a later end of buffer does not
        /// repeat the connection.
        /// </summary>
        public override void OnFinBuffer()
        {
            base.OnFinBuffer();
            if(EstadoLlamada==TipoEstado.MENSAJEINICIAL)
            {
                EstadoLlamada = TipoEstado.HABLANDO;
                VaciarColaMensajes();
                StopBuffer();
                EjecutarConexion();
            }
            
        }
        public override void OnFSK(LineaVoIP.DatoFSK TipoDato, byte valor)
        {

        }
        /// <summary>
        /// Incoming calls on this line are always accepted; OnDescolgar then hangs up when no call
        /// is assigned.
        /// </summary>
        public override LineaVoIP.RespuestaEntrante OnLlamando(string CallID, string Numero, string URI)
        {
            return LineaVoIP.RespuestaEntrante.ACEPTAR;
        }

        /// <summary>
        /// Each call checks four things in order: the delayed post-dial step, the no-audio duration
        /// limit, the 30 s limit for the bridge-mode initial message, and a pending hang-up
        /// request.
        /// </summary>
        public override void Worker()
        {

            if (TiempoConexion != null)
            {
                if (DateTime.Now > TiempoConexion)
                {
                    EjecutarDescolgado();
                    TiempoConexion = null;
                }
            }
            if (TiempoDescolgado != null && _SinAudio && Estado == LineaVoIP.EstadoLinea.SIP_ACTIVA)
            {
                // Example: with DuracionLlamadaSinAudio 20 and TiempoDescolgado 10:00:00, the line
                // hangs up the first time Worker runs after 10:00:20. The check applies only while
                // the line is SIP_ACTIVA.
                if (DateTime.Now > ((DateTime)TiempoDescolgado).AddSeconds(_ControlLineas.Servicio.MiConfiguracion.DuracionLlamadaSinAudio))
                {
                    TiempoDescolgado = null;
                    Colgar();
                }
            }
            // In bridge mode, a message still playing 30 s after TiempoDescolgado ends the call.
            // Worker hangs up and reports Ocupado to the controller and, if there is one, to the
            // origin line.
            if (TiempoDescolgado != null && !string.IsNullOrEmpty(_ControlLineas.Servicio.MiConfiguracion.ExtensionPuenteSaliente) && EstadoLlamada == TipoEstado.MENSAJEINICIAL
                && Estado == LineaVoIP.EstadoLinea.SIP_ACTIVA)
            {
                if (DateTime.Now > ((DateTime)TiempoDescolgado).AddSeconds(30))
                {
                    TiempoDescolgado = null;
                    Colgar();
                    // se ha acabado la llamada. recalcular prioridades.
                    _ControlLineas.OnLlamadaColgada(this, ProgresoLlamada.TipoAccion.Ocupado);
                    if (_LineaOrigenAsociada != null)
                    {
                        // si aún estábamos llegando, notificar

                        _ControlLineas.NotificarColgado(this, (Guid)_LineaOrigenAsociada);
                        
                    }
                }
            }
            if (_ColgarYa)
            {
                // The request waits until the line is active or ringing; in any other state the
                // flag stays set for a later pass.
                if (Estado== LineaVoIP.EstadoLinea.SIP_ACTIVA || Estado== LineaVoIP.EstadoLinea.SIP_RINGING)
                {
                    Colgar();
                    _ColgarYa = false;
                }
                
            }
        }

        public override void OnConexion(ATLinea linea, bool ip)
        {
            
        }

        /// <summary>
        /// Loads a new call onto the line and resets per-call state: the outcome becomes null, the
        /// flow INICIO, and any pending hang-up is cleared. TiempoDescolgado starts now, so
        /// Worker's limits count from here until OnDescolgar sets it again.
        /// </summary>
        public void SetDatos(PAComun.ServicioTelefonia.EfectuarLlamada.TipoLlamada tipo, int? idAvisoAsociado, string extensionDestino, Guid? lineaOrigenAsociada, Guid idLlamada, string textoAsociado, string textoAsociadoLargo, bool sinAudio, int? idPersonaAsignada)
        {
            this._IDAvisoAsociado = idAvisoAsociado;
            this._ExtensionDestino = extensionDestino;
            this._LineaOrigenAsociada = lineaOrigenAsociada;
            this._IDLlamada = idLlamada;
            this._TipoLlamada = tipo;
            this._TextoAsociado = textoAsociado;
            this._TextoAsociadoLargo = textoAsociadoLargo;
            this._SinAudio = sinAudio;
            this._IDPersonaAsignada = idPersonaAsignada;
            _EstadoLlamada = null;
            EstadoLlamada = TipoEstado.INICIO;

            _ColgarYa = false;
            TiempoDescolgado = DateTime.Now;

        }

        /// <summary>
        /// Only Simple calls are accepted; every other type returns false.
        /// </summary>
        public bool PuedeLlamar(PAComun.ServicioTelefonia.EfectuarLlamada.TipoLlamada tipo)
        {
            switch (tipo)
            {
                case PAComun.ServicioTelefonia.EfectuarLlamada.TipoLlamada.Simple:
                    {
                        return true;
                    }
                default:
                    {
                        break;
                    }
            }
            return false;
        }

        public Guid DarIDLlamada()
        {
            return IDLlamada;
        }

        public void SetIDLlamada(Guid id)
        {
            IDLlamada = id;
        }

        public string DarExtensionDestino()
        {
            return _ExtensionDestino;
        }

        public int? DarIDAvisoAsociado()
        {
            return this._IDAvisoAsociado;
        }

        public Guid? DarLineaOrigenAsociada()
        {
            return this._LineaOrigenAsociada;
        }

        /// <summary>
        /// Attaches an origin line. If the call is already HABLANDO, it bridges immediately,
        /// reports ConversacionIniciada whatever ConectarConLinea returns, and returns true.
        /// Otherwise it returns false and EjecutarConexion makes the bridge later. In the HABLANDO
        /// case lineaasociada must not be null, because it is cast to Guid.
        /// </summary>
        public bool SetLineaOrigenAsociada(Guid? lineaasociada)
        {
            this._LineaOrigenAsociada = lineaasociada;
            if (EstadoLlamada == TipoEstado.HABLANDO)
            {
                BDDataContext dc = new BDDataContext();
                _ControlLineas.ConectarConLinea(this, (Guid)lineaasociada);
                // informar init de comunicación
                ConversacionIniciada ev = new ConversacionIniciada();
                ev.ExtensionDECT = this._ExtensionDestino;
                ATLinea otralinea = _ControlLineas.Lineas.FirstOrDefault(x => x.GUID == this._LineaOrigenAsociada);
                if (otralinea != null)
                {
                    ev.ExtensionTerminal = otralinea.UltimoTelefono;
                    REC_Recurso telefono = DarTerminal(ev.ExtensionTerminal, dc);
                    if (telefono != null)
                        ev.IDTerminal = telefono.ID;
                }
                else
                {
                    LineaFenbeniaIP linip = _ControlLineas.LineasIP.FirstOrDefault(x => x.GUID == this._LineaOrigenAsociada);
                    if (linip != null)
                    {
                        ev.ExtensionTerminal = linip.Extension;
                        REC_Recurso telefono = DarTerminal(ev.ExtensionTerminal, dc);
                        if (telefono != null)
                            ev.IDTerminal = telefono.ID;
                    }
                }
                ev.IDAviso = IDAvisoAsociado;
                _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, ev);
                _EnConexion = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Replaces the origin line and bridges again without sending any conversation event or
        /// changing _EnConexion. linea must not be null, as it is cast to Guid.
        /// </summary>
        public void Reconectar(Guid? linea)
        {
            this._LineaOrigenAsociada = linea;
            _ControlLineas.ConectarConLinea(this, (Guid)linea);
        }

        /// <summary>
        /// Null until OnColgar records an outcome; end reasons that return early leave it
        /// unchanged.
        /// </summary>
        public ProgresoLlamada.TipoAccion? DarEstadoProgresoLlamada()
        {
            return this._EstadoLlamada;
        }
    }
}
