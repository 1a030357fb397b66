/*
 * Drives a phone line where a caller assigns the DECT handset on their extension to a staff member
 * by typing a personal code, or releases it with '*'. OnLlamando accepts the call and records the
 * extension, and OnDescolgar checks that the extension is a DECT before prompting. OnDTMF collects
 * digits and looks up the person by PIN. If the DECT already has a holder, it first sends a
 * pending-coding query for that holder. OnEventoRecibido, a '#' confirmation, or Worker after 2
 * seconds without a reply then completes the change. Worker also hangs up after 15 seconds without
 * tones, or once a final message has played.
 */
using System;
using BD;
using System.Collections.Generic;
using System.Linq;
using PAComun;
using PGNucleo;
using VoIP;
using ServicioAlarmas = PAComun.ServicioAlarmas;
using ServicioVoz = PAComun.ServicioVoz;
using ServicioTelefonia = PAComun.ServicioTelefonia;

namespace Servicio_Telefonia.Drivers_Lineas
{
    internal sealed class LineaAsignar : LineaLogGenerico
    {
        /// <summary>
        /// Set on pickup and on every DTMF tone; Worker hangs up once more than 15 seconds have
        /// passed since this moment.
        /// </summary>
        private DateTime _TiempoUltimoTono;
        /// <summary>
        /// Caller's extension, taken from CallID on an ATIPASTERISK central and from the calling
        /// number otherwise, then passed through ProcesarTelefonoRecibido; every DECT lookup uses
        /// it.
        /// </summary>
        private string _Telefono;
        /// <summary>
        /// Digits typed so far; it is emptied on pickup, on '#', on an unknown PIN and after a
        /// failed assign or release.
        /// </summary>
        private string _CodigoPersonal = "";
        /// <summary>
        /// A code is looked up only when it reaches exactly this length, so with 4 the lookup
        /// happens on the fourth digit and "1234" is checked as a whole.
        /// </summary>
        private int _TamanoCodigo = 4;
        private EstadoAsignacion _EstadoAsignacion;
        /// <summary>
        /// Set only while FINALIZANDO, once the final message audio has arrived; Worker hangs up as
        /// soon as playback finishes.
        /// </summary>
        private bool _ColgarAlAcabar;
        /// <summary>
        /// When the pending-coding query was sent; Worker completes the operation unchecked if no
        /// reply arrives within 2 seconds.
        /// </summary>
        private DateTime _TiempoEnvioEvento;
        /// <summary>
        /// GUID of the outstanding query, so only the matching reply is acted on.
        /// </summary>
        private Guid? _ReferenciaEvento;
        /// <summary>
        /// Identifiers for the recorded prompts; later members follow the first consecutively,
        /// giving 1001 to 1007.
        /// </summary>
        private enum Mensajes
        {
            TECLEE_CODIGO = 1001,
            NO_SE_PUEDE,
            ASIGNACION_CORRECTA,
            DESASIGNACION_CORRECTA,
            ERROR_ASIGNANDO,
            NO_EXISTE,
            CODIFICACIONES
        }
        /// <summary>
        /// Handed to the voice service through OnPeticionMensajesPregrabados; each entry pairs a
        /// Mensajes id with two resource texts, and Decir/DecirDespues refer to prompts by that id.
        /// </summary>
        private static PAComun.ServicioVoz.MensajePregrabado[] ListaMensajes = new PAComun.ServicioVoz.MensajePregrabado[] {
        new ServicioVoz.MensajePregrabado((int)Mensajes.TECLEE_CODIGO, Properties.Resources.LineaAsignar_TeclearCodigoDePersonal,
        Properties.Resources.LineaAsignar_TecleeSuCodigoDePersonalParaAsignarElTelefonoOPulseAsteriscoParaDesasignarlo),

        new ServicioVoz.MensajePregrabado((int)Mensajes.NO_SE_PUEDE,Properties.Resources.LineaAsignar_NoSePuedeAsignarDECTActual,
        Properties.Resources.LineaAsignar_NoSePuedeEfectuarLaAsignacionDesdeEsteTelefono),

        new ServicioVoz.MensajePregrabado((int)Mensajes.ASIGNACION_CORRECTA,Properties.Resources.LineaAsignar_AsignacionCorrecta,
        Properties.Resources.LineaAsignar_ElTelefonoSeHaAsignadoCorrectamente),

        new ServicioVoz.MensajePregrabado((int)Mensajes.DESASIGNACION_CORRECTA,Properties.Resources.LineaAsignar_DesasignacionCorrecta,
        Properties.Resources.LineaAsignar_ElTelefonoSeHaDesasignadoCorrectamente),

        new ServicioVoz.MensajePregrabado((int)Mensajes.ERROR_ASIGNANDO,Properties.Resources.LineaAsignar_ErrorAsignandoDECT,
        Properties.Resources.LineaAsignar_SeHaProducidoUnErrorAlAsignarElTelefono),

        new ServicioVoz.MensajePregrabado((int)Mensajes.NO_EXISTE,Properties.Resources.LineaAsignar_CodigoDePersonalIncorrecto,
        Properties.Resources.LineaAsignar_ElCodigoDePersonalEspecificadoNoEsCorrecto),

        new ServicioVoz.MensajePregrabado((int)Mensajes.CODIFICACIONES,Properties.Resources.LineaAsignar_CodificacionesPendientes,
        Properties.Resources.LineaAsignar_ElUsuarioDeEsteTelefonoTieneCodificacionesPendientesDeRealizarPulseParaConfirmarLaDesasignacion)
        };

        /// <summary>
        /// RECIBIENDO accepts digits, '*' and '#'; ASIGNANDO and DESASIGNANDO wait for the query
        /// reply or a '#' confirmation; FINALIZANDO ignores further input until hang-up.
        /// </summary>
        private enum EstadoAsignacion
        {
            RECIBIENDO,
            FINALIZANDO,
            DESASIGNANDO,
            ASIGNANDO
        }
        /// <summary>
        /// Shows the extension being handled while the call is active, and the idle text otherwise.
        /// </summary>
        public override string TextoEstado
        {
            get 
            {
                if (Estado == EstadoLinea.SIP_ACTIVA)
                    return Properties.Resources.LineaAsignar_AsignandoDECT + _Telefono;
                else
                    return Properties.Resources.ATLinea_Reposo;
            }
        }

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
                return Properties.Resources.LineaAsignar_LineaDeAsignacionDeDECTsAPersonal;
            }
        }

        /// <summary>
        /// On success it moves to FINALIZANDO, which stops both the Worker retry check and further
        /// digit input. On failure it clears the code but keeps the current phase.
        /// </summary>
        public void EjecutarDesasignar(string telefono)
        {
            if (DesasignarTelefono(telefono))
            {
                _EstadoAsignacion = EstadoAsignacion.FINALIZANDO;
                Decir((int)Mensajes.DESASIGNACION_CORRECTA);
            }
            else
            {
                Decir((int)Mensajes.ERROR_ASIGNANDO);
                    _CodigoPersonal = "";
            }
        }
            
        /// <summary>
        /// Mirrors EjecutarDesasignar, assigning the DECT to the person whose PIN is in codigo.
        /// </summary>
        private void EjecutarAsignar(string telefono, string codigo)
        {
            if (AsignarTelefono(telefono, codigo))
            {
                _EstadoAsignacion = EstadoAsignacion.FINALIZANDO;
                Decir((int)Mensajes.ASIGNACION_CORRECTA);
            }
            else
            {
                Decir((int)Mensajes.ERROR_ASIGNANDO);
                    _CodigoPersonal = "";
            }
            
        }

        /// <summary>
        /// Returns the person currently holding the DECT on this extension, or null when no DECT
        /// exists or it has no holder.
        /// </summary>
        private BD.PAC_Persona DarPersonaDECT(string extension, BD.BDDataContext dc)
        {
            var dect = ATControlLineas.DarDect(extension, dc);
            if (dect == null)
                return null;
            return dect.PAC_Persona;
        }

        public override void OnColgar(string CallID, CallEndReason Razon, bool Pendiente, uint q931)
        {
            Log("Colgado: {0}", Razon.ToString());
        }

        /// <summary>
        /// Input handler: '*' starts a release, '#' restarts or confirms, and any other tone is
        /// appended to the code while RECIBIENDO.
        /// </summary>
        public override void OnDTMF(char tono, int duracion)
        {
            Log("Tono {0}", tono);

            // Each tone restarts the 15-second inactivity window checked by Worker.
            ResetTimeout();
            //El primer tono que se reciba parará el audio
            if (!BufferTerminado())
                StopBuffer();

            if (tono == '*')
            {
                Log("Desasignando teléfono");
                // '*' is ignored outside RECIBIENDO.
                if (_EstadoAsignacion == EstadoAsignacion.RECIBIENDO)
                {
                    using (BDDataContext dc = new BDDataContext())
                    {
                        var persona = DarPersonaDECT(_Telefono, dc);
                        // With no current holder there is no one to ask about pending codings, so
                        // the release is done at once.
                        if (persona == null)
                        {
                            EjecutarDesasignar(_Telefono);
                            return;
                        }
                            // Phase and timestamp are set before sending, so both the reply
                            // handler and Worker's 2-second fallback see DESASIGNANDO.
                            _TiempoEnvioEvento = DateTime.Now;
                        _EstadoAsignacion = EstadoAsignacion.DESASIGNANDO;
                        var evento = new ServicioAlarmas.ConsultarCodificacionPendientePersona();
                        evento.IDPersonal = persona.ID;
                        _ReferenciaEvento = evento.GUID;
                        _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, evento);
                    }
                }
            }
            else if (tono == '#')
            {
                // In RECIBIENDO '#' discards the digits and replays the prompt. In ASIGNANDO or
                // DESASIGNANDO it confirms the pending operation despite the pending-codings
                // warning.
                if (_EstadoAsignacion == EstadoAsignacion.RECIBIENDO)
                {
                    Log("Reiniciando");
                    _CodigoPersonal = "";
                    Decir((int)Mensajes.TECLEE_CODIGO);
                }
                else if (_EstadoAsignacion == EstadoAsignacion.DESASIGNANDO)
                {
                    EjecutarDesasignar(_Telefono);
                }
                else if (_EstadoAsignacion == EstadoAsignacion.ASIGNANDO)
                {
                    EjecutarAsignar(_Telefono, _CodigoPersonal);
                }
            }
            else if (_EstadoAsignacion == EstadoAsignacion.RECIBIENDO)
            {
                // Digits only count while RECIBIENDO, so after FINALIZANDO typed tones are
                // dropped.
                _CodigoPersonal += tono.ToString();

                if (_CodigoPersonal.Length == _TamanoCodigo)
                {
                    using (BDDataContext dc = new BDDataContext())
                    {
                        // An unknown PIN plays the error, queues the prompt again and restarts
                        // collection; for example, "9999" with no match resets the code to "".
                        if (DarPersona(_CodigoPersonal, dc) == null)
                        {
                            Decir((int)Mensajes.NO_EXISTE);
                            DecirDespues((int)Mensajes.TECLEE_CODIGO);
                            _CodigoPersonal = "";
                            return;
                        }

                        Log("Asignando teléfono al personal {0}", _CodigoPersonal);

                        using (BDDataContext dcPersona = new BDDataContext())
                        {
                            // The query concerns the DECT's current holder, not the person who
                            // typed the code; with no holder the assignment proceeds directly.
                            var persona = DarPersonaDECT(_Telefono, dcPersona);
                            if (persona == null)
                            {
                                EjecutarAsignar(_Telefono, _CodigoPersonal);
                                return;
                            }

                            _TiempoEnvioEvento = DateTime.Now;
                            _EstadoAsignacion = EstadoAsignacion.ASIGNANDO;
                            var evento = new ServicioAlarmas.ConsultarCodificacionPendientePersona();
                            evento.IDPersonal = persona.ID;
                            _ReferenciaEvento = evento.GUID;
                            _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, evento);
                        }
                    }
                }
            }

        }



        /// <summary>
        /// Matches the PIN exactly and takes the first match, or returns null.
        /// </summary>
        private BD.PAC_Persona DarPersona(string codigoPersona, BDDataContext dc)
        {
            return (from x in dc.PAC_Personas where x.PIN == codigoPersona select x).FirstOrDefault();
        }

        /// <summary>
        /// Uses its own data context, reloads both person and DECT, and returns false if either is
        /// missing or if the assignment or save throws.
        /// </summary>
        private bool AsignarTelefono(string telefono, string codPersonal)
        {
            BDDataContext dc = new BDDataContext();

            var persona = DarPersona(codPersonal, dc);
            var dect = ATControlLineas.DarDect(telefono, dc);

            if (persona == null || dect == null)
            {
                Log("Error en la persona o el DECT");
                return false;
            }

            try
            {
                dect.AsignarRecurso(persona);
                dc.SubmitChanges();
                return true;
            }
            catch (Exception ex)
            {
                Log("Error asignando recurso: {0}", ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Any exception from the release or the save is logged and turned into a false result.
        /// </summary>
        private bool DesasignarTelefono(string telefono)
        {

            BDDataContext dc = new BDDataContext();
            var dect = ATControlLineas.DarDect(telefono, dc);
            try
            {
                dect.LiberarRecurso();
                dc.SubmitChanges();
                return true;
            }
            catch (Exception ex)
            {
                Log("Error liberando recurso: {0}", ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Starts each call: it drops queued prompts and restarts the timeout. It then decides from
        /// the DECT lookup whether the caller may proceed.
        /// </summary>
        public override void OnDescolgar(string CallID)
        {
            ResetTimeout();
            VaciarColaMensajes();
            Log("Descolgando");
            GeneraSilencio(1000);
            using (BDDataContext dc = new BDDataContext())
            {
                var dect = ATControlLineas.DarDect(_Telefono, dc);
                // An extension with no DECT goes straight to FINALIZANDO, so once the refusal
                // message has been delivered the line hangs up.
                if (dect == null)
                {
                    _ColgarAlAcabar = false;
                    _EstadoAsignacion = EstadoAsignacion.FINALIZANDO;
                    DecirDespues((int)Mensajes.NO_SE_PUEDE);
                }
                else
                {
                    DecirDespues((int)Mensajes.TECLEE_CODIGO);
                    _CodigoPersonal = "";
                    _ColgarAlAcabar = false;
                    _EstadoAsignacion = EstadoAsignacion.RECIBIENDO;
                }
            }

        }

        private void ResetTimeout()
        {
            _TiempoUltimoTono = DateTime.Now;
        }

        public override void OnFSK(DatoFSK TipoDato, byte valor)
        {
            
        }

        /// <summary>
        /// Only one call is served at a time; a second caller gets busy while a call is active.
        /// </summary>
        public override RespuestaEntrante OnLlamando(string CallID, string Numero, string URI)
        {
            Log("Llamada Recibida de extension {0} ({1}) URI: {2} ", Numero, CallID, URI);
            if (Estado == EstadoLinea.SIP_ACTIVA)
            {
                Log("Respuesta: OCUPADO");
                return RespuestaEntrante.OCUPADO;
            }

            if (_ControlLineas.Servicio.MiConfiguracion.TipoCentral == ServicioTelefonia.ConfiguracionServicioTelefonia.TipoCentralIP.ATIPASTERISK)
            {
                _Telefono = string.Copy(CallID);
            }
            else
            {
                _Telefono = string.Copy(Numero);
            }

            _Telefono = ProcesarTelefonoRecibido(_Telefono);

            Log("Extensión: {0}", _Telefono);
            

            Log("Respuesta: ACEPTAR");
            return RespuestaEntrante.ACEPTAR;
        }

       
        /// <summary>
        /// Polled periodically and does nothing unless a call is active. For example, with a query
        /// sent at second 10 and no reply, the check at second 13 completes the operation without
        /// the coding check.
        /// </summary>
        public override void Worker()
        {
            if (Estado != EstadoLinea.SIP_ACTIVA)
                return;

            // More than 15 seconds without a tone since pickup or the last digit ends the call.
            if (((System.DateTime.Now - _TiempoUltimoTono).TotalSeconds) > 15)
            {
                Log("Colgando por timeout");
                Colgar();
            }

            if (_ColgarAlAcabar && BufferTerminado())
            {
                Log("Colgando por finalización de mensaje de texto");
                Colgar();
            }


            if (_EstadoAsignacion == EstadoAsignacion.DESASIGNANDO && _ReferenciaEvento != null)
            {
                if (((System.DateTime.Now - _TiempoEnvioEvento).TotalSeconds) > 2)
                {
                    EjecutarDesasignar(_Telefono);
                }
            }
            // The 2-second fallback runs only while the query is still outstanding; once a reply
            // clears the reference, only '#' can confirm.
            if (_EstadoAsignacion == EstadoAsignacion.ASIGNANDO && _ReferenciaEvento != null)
            {
                if (((System.DateTime.Now - _TiempoEnvioEvento).TotalSeconds) > 2)
                {
                    EjecutarAsignar(_Telefono, _CodigoPersonal);
                }
            }

        }

        public override List<PAComun.ServicioVoz.MensajePregrabado> OnPeticionMensajesPregrabados()
        {
            return ListaMensajes.ToList();
        }
        public override String Configurar(String config)
        {
            return "";
        }
        public override bool TieneConfiguracion
        {
            get { return false; }
        }

        /// <summary>
        /// Handles the reply to the pending-coding query sent by OnDTMF.
        /// </summary>
        public override void OnEventoRecibido(PGNucleo.PGEvento evento)
        {
            if (evento is ServicioAlarmas.RespuestaConsultaCodificacion)
            {
                var respuesta = evento as ServicioAlarmas.RespuestaConsultaCodificacion;

                if (respuesta.Referencia == _ReferenciaEvento)
                {
                    _ReferenciaEvento = null; //limpiar para que si llegan varias no se procesen

                    if (_EstadoAsignacion == EstadoAsignacion.DESASIGNANDO)
                    {
                        // OK completes the release. Any other result plays the pending-codings
                        // warning and leaves the phase unchanged, so a '#' afterwards confirms it.
                        if (respuesta.Resultado == ServicioAlarmas.RespuestaConsultaCodificacion.ResultadoConsulta.OK)
                        {
                            EjecutarDesasignar(_Telefono);
                        }
                        else
                            Decir((int)Mensajes.CODIFICACIONES);
                    }
                    else if (_EstadoAsignacion == EstadoAsignacion.ASIGNANDO)
                    {
                        if (respuesta.Resultado == ServicioAlarmas.RespuestaConsultaCodificacion.ResultadoConsulta.OK)
                        {
                            EjecutarAsignar(_Telefono, _CodigoPersonal);
                        }
                        else
                            Decir((int)Mensajes.CODIFICACIONES);
                    }
                }
            }
        }

        /// <summary>
        /// Subscribes this line only to coding-query replies, the one event type handled in
        /// OnEventoRecibido.
        /// </summary>
        public override List<Type> OnPeticionEventos()
        {
            return new List<Type>() { typeof(PAComun.ServicioAlarmas.RespuestaConsultaCodificacion) };
        }

        /// <summary>
        /// After a success or a refusal the phase is FINALIZANDO, so hang-up is scheduled for the
        /// end of that message's playback.
        /// </summary>
        public override void OnMensajeAudioRecibido()
        {
            if (_EstadoAsignacion == EstadoAsignacion.FINALIZANDO)
            {
                Log("Recibido el texto del mensaje, programando finalización");
                _ColgarAlAcabar = true;
            }
        }

        public override void OnIniciar()
        {
           
        }

        public override void OnConexion(ATLinea linea, bool ip)
        {
            
        }
    }
}
