/*
 * Drives a VoIP line that lets a caller close pending location alarms from the keypad. OnLlamando
 * accepts a call and stores the caller identity in _Telefono. OnDescolgar checks that this
 * identity is a known DECT extension and then prompts for a device code. OnDTMF advances the
 * _Estado state machine key by key and sends requests to the server, and OnEventoRecibido matches
 * each reply by the GUID kept in _ReferenciaConsulta and moves the call on. Worker runs alongside
 * these callbacks and hangs up after 60 seconds without tones, or once the last message has
 * played, a path that starts when _ColgarAlAcabar is set to COLGAR.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VoIP;
using System.Threading;
using PAComun;
using PGNucleo;
using BD;
using PAComun.ServicioAlarmas;
using PAComun.ServicioVoz;
using System.Data.SqlClient;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases;
using PAComun.ServicioTelefonia;
using Servicio_Telefonia.Properties;

namespace Servicio_Telefonia.Drivers_Lineas
{
    public sealed class LineaAtencionLocalizacion : LineaLogGenerico
    {
        /// <summary>
        /// Steps of a call: collect a six-key device code, wait for the alarm list, pick an alarm,
        /// enter a PIN, then enter an action code.
        /// </summary>
        enum EstadoGeneral
        {
            INICIAL,
            CONSULTANDO,
            SELECCIONAR,
            PERSONAL,
            CODIFICAR,
            ESPERANDORESPUESTA,
        }

        /// <summary>
        /// Hang-up sequence: COLGAR marks the next message as the last one, OnMensajeAudioRecibido
        /// turns it into ESPERANDOFIN, and Worker hangs up once the buffer has finished and then
        /// resets this to NO.
        /// </summary>
        enum EstadoColgarAcabar
        {
            NO,
            COLGAR,
            ESPERANDOFIN
        }

        /// <summary>
        /// Numeric message IDs passed to Decir and DecirDespues, used alongside the localized
        /// Resources strings.
        /// </summary>
        private const int MensajeIntroduzcaSuPin = 2003;
        private const int MensajeCodifiqueMotivoAccion = 2004;
        private const int MensajeTelefonoNoPermitido = 2005;
        private const int MensajePersonaNoExiste = 2008;
        private const int MensajeCodigoAccionNoExiste = 2009;
        private const int MensajeErrorCodificacion = 2010;
        private const int MensajeAlarmasCodificadas = 2011;

        private EstadoGeneral _Estado = EstadoGeneral.INICIAL;
        /// <summary>
        /// GUID of the request whose reply is awaited. Replies carrying any other Referencia are
        /// ignored, and the value is cleared once a reply has been handled.
        /// </summary>
        private Guid? _ReferenciaConsulta;
        /// <summary>
        /// Alarms from the last matching reply. Selection keys and _AlarmaAFinalizar index into
        /// this list.
        /// </summary>
        private List<RespuestaAlarmasPendientesLocalizacion.AlarmaPendienteLocalizacion> _ListaAlarmas;
        /// <summary>
        /// Zero-based index of the chosen alarm in _ListaAlarmas. Key '1' selects 0, and with a
        /// single alarm it is set to 0 directly.
        /// </summary>
        private int _AlarmaAFinalizar;
        private EstadoColgarAcabar _ColgarAlAcabar = EstadoColgarAcabar.NO;
        /// <summary>
        /// Time of the last key or of pick-up. Worker compares it with now for the 60-second
        /// timeout.
        /// </summary>
        private DateTime _TiempoUltimoTono;

        public override void OnColgar(string CallID, VoIP.LineaVoIP.CallEndReason Razon, bool Pendiente, uint q931)
        {
            Log("Colgado: {0}", Razon.ToString());
        }

        /// <summary>
        /// Looks up a reason code by its trimmed stored Codigo; the typed code is not trimmed. It
        /// returns the linked action only when that action's IDTipoAccion is 5. No match, another
        /// type or any exception gives null, which the caller treats as an unknown code.
        /// </summary>
        private SBA_TipoMotivoAccion DarAccion(string codigo, BDDataContext dc)
        {
            try
            {
                var r = (from x in dc.SAT_TipoMotivoAccions
                         where x.Codigo.Trim() == codigo
                         select x).FirstOrDefault();
                if (r == null)
                    return null;
                if (r.SBA_TipoMotivoAccion.IDTipoAccion != 5)
                    return null;
                return r.SBA_TipoMotivoAccion;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Exact PIN match, or null when no person has that PIN. The caller supplies the data
        /// context.
        /// </summary>
        private PAC_Persona DarPersona(string codigo, BDDataContext dc)
        {
            return (from x in dc.PAC_Personas
                    where x.PIN == codigo
                    select x).FirstOrDefault();
        }

        /// <summary>
        /// _Tonos buffers the keys of the current step and is emptied at each step change or on
        /// '#'. _Accion, _Personal and _Telefono keep the action code, the PIN and the caller
        /// identity for the rest of the call.
        /// </summary>
        private string _Tonos = "";
        private string _Accion = "";
        private string _Personal = "";
        private string _Telefono = "";

        /// <summary>
        /// Name read out for an alarm's client. With _DecirNombrePlaza off it is the person's full
        /// name. With it on, it is the name of a zone of the person's first current plaza, and it
        /// falls back to the full name when there is no plaza or no zone. An unknown ID gives an
        /// empty string.
        /// </summary>
        private string DarNombreCliente(int idcliente)
        {
            using (var dc = new BDDataContext())
            {
                var r = (from x in dc.PAC_Personas
                         where x.ID == idcliente
                         select x).FirstOrDefault();
                if (!_DecirNombrePlaza)
                {
                    if (r!=null)
                        return r.NombreCompleto;
                }
                else
                if (r != null)
                {
                    var plazas = dc.PLA_LeerPlazasCliente(r.ID, -1, DateTime.Now);
                    if (plazas.Count() >= 1)
                    {
                        // Only the first plaza returned is used, even when there are several.
                        var plaza = plazas.FirstOrDefault();
                        var z = (from x in dc.PLA_Zonas where x.IDPlaza == plaza.IDPlaza select x).FirstOrDefault();
                        if (z != null)
                            return z.Nombre;
                        else
                            return r.NombreCompleto;
                    }
                    else
                        return r.NombreCompleto;
                }

                return "";
            }
        }

        /// <summary>
        /// Zone name for an alarm. It is empty when the alarm has no zone or the ID is not found,
        /// so the spoken sentence still reads through.
        /// </summary>
        private string DarNombreZona(int? idzona)
        {
            using (var dc = new BDDataContext())
            {
                if (idzona.HasValue)
                {
                    var r = (from x in dc.PLA_Zonas
                             where x.ID == idzona
                             select x).FirstOrDefault();
                    if (r != null)
                        return r.Nombre;
                }
                return "";
            }
        }

        /// <summary>
        /// Per-key state machine. Each key first resets the inactivity timer. Any exception is
        /// logged and swallowed, and _Estado stays as it was, so the caller can keep keying. Keys
        /// pressed in CONSULTANDO, or in any state without a case, only log and reset the timer.
        /// </summary>
        public override void OnDTMF(char tono, int duracion)
        {
            Log("Tono {0}",tono);
            _TiempoUltimoTono = DateTime.Now;
            try
            {

                switch (_Estado)
                {

                    case EstadoGeneral.INICIAL:
                        // '#' restarts device-code entry and repeats the prompt, '*' is ignored,
                        // and any other key is added to the code.
                        if (tono == '#')
                        {
                            _Tonos = "";
                            Decir(Resources.LineaAtencionLocalizacion_IntroduzcaElCodigoDeDispositivo, false);
                        }
                        else if (tono == '*')
                        {
                        }
                        else
                        {
                            _Tonos += tono.ToString();
                            // At exactly six keys the code is sent as CodigoTag. The reply is
                            // handled in OnEventoRecibido, and until it arrives keys fall into
                            // CONSULTANDO, which has no case.
                            if (_Tonos.Length == 6)
                            {
                                ConsultarAlarmasPendientesLocalizacion req = new ConsultarAlarmasPendientesLocalizacion();
                                req.CodigoTag = _Tonos;
                                // The reference is stored before the event is sent, so the reply
                                // can be matched against it.
                                _ReferenciaConsulta = req.GUID;
                                _Estado = EstadoGeneral.CONSULTANDO;
                                _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio,req);
                            }
                        }
                        break;
                    case EstadoGeneral.SELECCIONAR:
                        // Only keys 1 to 9 count, which matches the nine alarms at most that are
                        // read out. For example, '3' gives p = 2, which is rejected when the list
                        // holds two alarms; the state then stays SELECCIONAR.
                        if (tono >='1' && tono<='9')
                        {
                            int p = tono - '1';
                            if (p >= _ListaAlarmas.Count)
                            {
                                Decir(Resources.LineaAtencionLocalizacion_LaAlarmaSeleccionadaNoExiste, false);
                            }
                            else
                            {
                                // A PIN already known from the DECT owner skips the PIN step.
                                if (String.IsNullOrEmpty(_Personal))
                                {
                                    Decir(MensajeIntroduzcaSuPin,false);
                                    _Estado = EstadoGeneral.PERSONAL;
                                }
                                else
                                {
                                    Decir(MensajeCodifiqueMotivoAccion, false);
                                    _Estado = EstadoGeneral.CODIFICAR;
                                }
                                _Tonos = "";
                                _AlarmaAFinalizar = p;
                            }
                        }
                        break;
                    case EstadoGeneral.PERSONAL:
                        // The key is appended before the checks, so '#' empties the buffer and
                        // reprompts, while '*' counts as a PIN character.
                        _Tonos += tono.ToString();
                        if (tono == '#')
                        {
                            _Tonos = "";
                            Decir(MensajeIntroduzcaSuPin,false);
                        }
                        else
                        if (_Tonos.Length >= 4)
                        {
                            // After four keys, for example 1234, the PIN is kept in _Personal even
                            // when no person matches. In that case the state stays PERSONAL, and
                            // the next four keys are tried as a new PIN.
                            BDDataContext dc = new BDDataContext();
                            _Personal = _Tonos;
                            _Tonos = "";
                            if (DarPersona(_Personal, dc) == null)
                            {
                                Decir(MensajePersonaNoExiste,false);
                                DecirDespues(MensajeIntroduzcaSuPin);
                            }
                            else
                            {
                                Decir(MensajeCodifiqueMotivoAccion,false);
                                _Estado = EstadoGeneral.CODIFICAR;
                            }
                        }
                        break;
                    case EstadoGeneral.CODIFICAR:
                        // As in the PIN step, the key is appended first and '#' restarts the code.
                        _Tonos += tono.ToString();
                        if (tono == '#')
                        {
                            _Tonos = "";
                            Decir(MensajeCodifiqueMotivoAccion,false);
                        }
                        else
                        if (_Tonos.Length >= _ControlLineas.Servicio.MiConfiguracion.DigitosAccion)
                        {
                            // The code length comes from the service setting DigitosAccion. With
                            // 3, the keys 4, 1, 2 give "412". An unknown code is announced and the
                            // state stays CODIFICAR for another try.
                            BDDataContext dc = new BDDataContext();
                            _Accion = _Tonos;
                            _Tonos = "";
                            if (DarAccion(_Accion, dc) == null)
                            {
                                Decir(MensajeCodigoAccionNoExiste,false);
                                DecirDespues(MensajeCodifiqueMotivoAccion);
                            }
                            else
                            {
                                // Every pending alarm of the same client as the selected one gets
                                // its own GenerarCodificacion request, all with the same action,
                                // the same PIN owner and the caller's DECT resource. Alarms of
                                // other clients are skipped. The zone is copied only when the
                                // alarm has one.
                                foreach (var alarma in _ListaAlarmas)
                                {
                                    PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Codificacion cod = new PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Codificacion();
                                    cod.FechaCodificacion = DateTime.Now;
                                    cod.IDAccion = DarAccion(_Accion, dc).ID;
                                    cod.IDPersona = DarPersona(_Personal, dc).ID;
                                    cod.IDRecursoMedio = ATControlLineas.DarDect(_Telefono, dc).ID;
                                    if (alarma.IDCliente == _ListaAlarmas[this._AlarmaAFinalizar].IDCliente)
                                    {
                                        cod.IDAviso = alarma.IDAviso;
                                        if (alarma.IDZona.HasValue)
                                            cod.IDHabitacion = alarma.IDZona.Value;
                                        cod.IDPersonaReferencia = alarma.IDCliente;
                                        GenerarCodificacion gen = new GenerarCodificacion();
                                        gen.Codificacion = cod;
                                        // Each request overwrites the reference, so
                                        // OnEventoRecibido matches only the reply to the last
                                        // request sent.
                                        _ReferenciaConsulta = gen.GUID;
                                        _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio,gen);
                                    }
                                }
                            }

                        }
                        break;
                }

            }
            catch (Exception ex)
            {
                PGLog.LogError("Error procesando DTMF",ex);
            }

            

        }

        /// <summary>
        /// Owner of the caller's DECT extension, or null when the extension is unknown.
        /// </summary>
        private PAC_Persona DarPersonaDECT(string extension, BDDataContext dc)
        {
            var r = ATControlLineas.DarDect(extension, dc);
            if (r == null)
                return null;
            return r.PAC_Persona;
        }

        /// <summary>
        /// False when there is no person or no merged task configuration; otherwise the merged
        /// PuedeAtenderAlarmas flag.
        /// </summary>
        private bool PuedeAtenderAlarmas(int? idPersona)
        {
            if (!idPersona.HasValue)
                return false;
            var r = DarConfiguracionTareas(idPersona.Value);
            if (r == null)
                return false;
            return r.PuedeAtenderAlarmas;
        }

        /// <summary>
        /// Merges the configurations of every worker group whose IDGrupoTrabajador equals one of
        /// the person's user profile IDs. The first group with a configuration is the base. Later
        /// groups can only turn flags on, fill a missing default action code, and raise
        /// ModoRealizacionTareas (compared as an integer) and TiempoMaximoDeTarea. Returns null
        /// when the person is not a worker or no matching group has a configuration.
        /// </summary>
        private ConfiguracionGrupoTrabajador DarConfiguracionTareas(int idPersona)
        {
            using (BDDataContext dc = new BDDataContext())
            {
                ConfiguracionGrupoTrabajador ret = null;
                var r = (from x in dc.TRA_Trabajadors
                         where x.IDPersona == idPersona
                         select x).FirstOrDefault();
                if (r != null)
                {
                    foreach (var grupo in r.PGT_Usuario.PGT_Usuario_Perfils.Select(z => z.IDPerfil).ToList())
                    {
                        var g = (from x in dc.SAT_GrupoTrabajadors
                                 where x.IDGrupoTrabajador == grupo
                                 select x).FirstOrDefault();
                        if (g != null)
                        {
                            if (g.Configuracion != null)
                            {
                                if (ret == null)
                                {
                                    // The object read from the first group is itself changed by
                                    // the later merges and is what gets returned.
                                    ret = g.LeerConfiguracion();
                                }
                                else
                                {
                                    var c = g.LeerConfiguracion();
                                    if (c.PuedeAtenderAlarmas)
                                    {
                                        ret.PuedeAtenderAlarmas = true;
                                    }
                                    if (c.PuedeCodificarTareas)
                                    {
                                        ret.PuedeCodificarTareas = true;
                                    }
                                    if (c.RequiereCodigoCama)
                                    {
                                        ret.RequiereCodigoCama = true;
                                    }
                                    if (c.CodigoAccionPorDefecto.HasValue)
                                    {
                                        if (!ret.CodigoAccionPorDefecto.HasValue)
                                            ret.CodigoAccionPorDefecto = c.CodigoAccionPorDefecto;
                                    }
                                    if ((int)c.ModoRealizacionTareas>(int)ret.ModoRealizacionTareas)
                                    {
                                        ret.ModoRealizacionTareas = c.ModoRealizacionTareas;
                                    }
                                    if (c.TiempoMaximoDeTarea>ret.TiempoMaximoDeTarea)
                                    {
                                        ret.TiempoMaximoDeTarea = c.TiempoMaximoDeTarea;
                                    }
                                }


                            
                            }


                        }
                    }
                    return ret;
                }
                return null;
            }
        }

        /// <summary>
        /// Resets the per-call fields, since the same line object serves one call after another. It
        /// then sets the thread's UI culture to Idioma, so Resources strings resolve in that
        /// language.
        /// </summary>
        public override void OnDescolgar(string CallID)
        {
            Log("Descolgando");
            _Estado = EstadoGeneral.INICIAL;
            _Tonos = "";
            _ReferenciaConsulta = null;
            _TiempoUltimoTono = DateTime.Now;
            _Personal = "";
            _ColgarAlAcabar = EstadoColgarAcabar.NO;
            System.Threading.Thread.CurrentThread.CurrentUICulture = Idioma;
            using (var dc = new BDDataContext())
            {
                // The service row with ID 11 supplies DecirNombrePlaza. When that row is missing,
                // clients are named by their full names.
                var servicio = (from x in dc.PGT_Servicios where x.ID == 11 select x).FirstOrDefault();
                _DecirNombrePlaza = false;
                if (servicio != null)
                {
                    var conf = (PAComun.Clases.Areas.Servicios.Servicio_IntegracionRoamAlert.ConfiguracionServicioRoamAlert)(object)servicio.LeerConfiguracion();
                    _DecirNombrePlaza = conf.DecirNombrePlaza;
                }
                
               
                // A caller whose identity is not a DECT extension hears the refusal message and is
                // hung up after it plays. The device-code prompt is never given in that case.
                if (ATControlLineas.DarDect(_Telefono, dc) == null)
                {
                    Log("La llamada proviene de un teléfono no permitido");
                    _ColgarAlAcabar = EstadoColgarAcabar.COLGAR;
                    Decir(MensajeTelefonoNoPermitido, false);
                    return;
                }
                // The extension owner's PIN is preloaded, so the PIN step is skipped later.
                PAC_Persona p = DarPersonaDECT(_Telefono, dc);
                if (p != null)
                    _Personal = p.PIN;
            }
            Decir(Resources.LineaAtencionLocalizacion_IntroduzcaElCodigoDeDispositivo,false);
        }

        public override void OnFSK(VoIP.LineaVoIP.DatoFSK TipoDato, byte valor)
        {
            
        }
        /// <summary>
        /// Answers busy when the line already has an active call. The caller identity comes from
        /// CallID on a Broadworks exchange and from Numero otherwise, and is stored in _Telefono
        /// for OnDescolgar and for coding.
        /// </summary>
        public override VoIP.LineaVoIP.RespuestaEntrante OnLlamando(string CallID, string Numero, string URI)
        {
            Log("Llamada Recibida");
            if (this.Estado == LineaVoIP.EstadoLinea.SIP_ACTIVA)
            {
                Log("Respuesta: OCUPADO");
                return VoIP.LineaVoIP.RespuestaEntrante.OCUPADO;
            }
            if (_ControlLineas.Servicio.MiConfiguracion.TipoCentral == ConfiguracionServicioTelefonia.TipoCentralIP.Broadworks)
            {
                _Telefono = String.Copy(CallID);
            }
            else
            {
                _Telefono = String.Copy(Numero);
            }
            Log("Respuesta: ACEPTAR");
            return VoIP.LineaVoIP.RespuestaEntrante.ACEPTAR;
        }


        public override void Worker()
        {
            // Does nothing unless a call is active.
            if (this.Estado != VoIP.LineaVoIP.EstadoLinea.SIP_ACTIVA)
                return;
            // Sixty seconds without a key since pick-up or the last key ends the call in any
            // state, including while a reply is awaited.
            if ((DateTime.Now-_TiempoUltimoTono).TotalSeconds > 60)
            {
                Log("Colgando por timeout");
                this.Colgar();
            }

            // Hangs up only after the last message has finished playing, then clears the flag so
            // it fires once.
            if (_ColgarAlAcabar == EstadoColgarAcabar.ESPERANDOFIN)
            {
                if (this.BufferTerminado())
                {
                    Log("Colgando por finalización de mensaje de texto");
                    this.Colgar();
                    _ColgarAlAcabar = EstadoColgarAcabar.NO;
                }
            }
            

        }

        public override string TextoEstado
        {
            get { return Resources.ATLinea_Reposo; }
        }
        public override string NombreTipoLinea
        {
            get { return Resources.LineaAtencionLocalizacion_AtencionDeLlamadasDeLocalizacion; }
        }

        public override string ConfiguracionXML
        {
            // The line has no settings: it reports an empty configuration and ignores assigned
            // values.
            get { return ""; }
            set { }
        }

        public override string Configurar(string config)
        {
            return config;
        }

        public override List<MensajePregrabado> OnPeticionMensajesPregrabados()
        {
            return new List<MensajePregrabado>();
        }

        public override bool TieneConfiguracion
        {
            get { return false; }
        }
       
        /// <summary>
        /// A reply whose Referencia differs from _ReferenciaConsulta, or one arriving when no
        /// request is pending, is dropped.
        /// </summary>
        public override void OnEventoRecibido(PGNucleo.PGEvento evento)
        {
            if (evento is RespuestaAlarmasPendientesLocalizacion)
            {
                var alarmas = evento as RespuestaAlarmasPendientesLocalizacion;
                if (_ReferenciaConsulta.HasValue && (_ReferenciaConsulta.Value == alarmas.Referencia))
                {
                    _ListaAlarmas = alarmas.AlarmasPendientesLocalizacion;
                    // No alarms: say so and hang up after the message. One alarm: read it out and
                    // go straight to the PIN or action step with index 0. More than one: read a
                    // numbered list and wait for a key.
                    if (alarmas.AlarmasPendientesLocalizacion.Count == 0)
                    {
                        _ColgarAlAcabar = EstadoColgarAcabar.COLGAR;
                        Decir(Resources.LineaAtencionLocalizacion_NoSeHanEncontradoAlarmasParaElDispositivoIndic_Etc, false);
                    }
                    else if (alarmas.AlarmasPendientesLocalizacion.Count==1)
                    {
                        Decir(Resources.LineaAtencionLocalizacion_AlarmaDe + " " + DarNombreCliente(alarmas.AlarmasPendientesLocalizacion[0].IDCliente) + " " + Resources.LineaConsulta_En + " " + DarNombreZona(alarmas.AlarmasPendientesLocalizacion[0].IDZona) + ".", false);
                        if (String.IsNullOrEmpty(_Personal))
                        {
                            DecirDespues(MensajeIntroduzcaSuPin);
                            _Estado = EstadoGeneral.PERSONAL;
                        }
                        else
                        {
                            DecirDespues(MensajeCodifiqueMotivoAccion);
                            _Estado = EstadoGeneral.CODIFICAR;
                        }
                        _Tonos = "";
                        _AlarmaAFinalizar = 0;
                    }
                    else
                    {
                        String tonos = "";
                        for (int c = 0; c < alarmas.AlarmasPendientesLocalizacion.Count; c++)
                        {
                            // Only the first nine alarms are listed, since selection takes single
                            // keys 1 to 9. For example, with 12 alarms, entries 10 to 12 are not
                            // read.
                            if (c + 1 > 9)
                                break;
                            tonos += (c + 1).ToString() + ". " + Resources.LineaAtencionLocalizacion_AlarmaDe + " " + DarNombreCliente(alarmas.AlarmasPendientesLocalizacion[c].IDCliente) + " " + Resources.LineaConsulta_En + " " + DarNombreZona(alarmas.AlarmasPendientesLocalizacion[c].IDZona) + ". ";
                        }
                        tonos += Resources.LineaAtencionLocalizacion_SeleccioneLaAlarmaAFinalizar;
                        _Estado = EstadoGeneral.SELECCIONAR;
                        _Tonos = "";
                        Decir(tonos, false);
                    }
                    // Cleared so that a repeated reply is not processed twice.
                    _ReferenciaConsulta = null;
                }
            }
            else if (evento is RespuestaCodificacion)
            {
                var cod = evento as RespuestaCodificacion;
                if (_ReferenciaConsulta.HasValue && _ReferenciaConsulta.Value == cod.Referencia)
                {
                    // Stops whatever is playing so the result is heard at once, and marks the
                    // result as the last message before hanging up.
                    StopBuffer();
                    _ColgarAlAcabar = EstadoColgarAcabar.COLGAR;
                    if (cod.Resultado == RespuestaCodificacion.ResultadoCodificacion.Error)
                        Decir(MensajeErrorCodificacion,false);
                    else
                        Decir(MensajeAlarmasCodificadas, false);
                    _ReferenciaConsulta = null;

                }
            }
        }

        /// <summary>
        /// Reply types this line asks to receive; both are handled in OnEventoRecibido.
        /// </summary>
        public override List<Type> OnPeticionEventos()
        {
            return new List<Type>() { typeof(RespuestaAlarmasPendientesLocalizacion), 
                                      typeof(RespuestaCodificacion),
        
            };
        }

        public override void OnMensajeAudioRecibido()
        {
            // Advances COLGAR to ESPERANDOFIN, so Worker starts waiting for the buffer to finish.
            if (_ColgarAlAcabar == EstadoColgarAcabar.COLGAR)
                _ColgarAlAcabar = EstadoColgarAcabar.ESPERANDOFIN;
        }

        /// <summary>
        /// Set on each pick-up from the service configuration and read by DarNombreCliente.
        /// </summary>
        private bool _DecirNombrePlaza;


    }
}
