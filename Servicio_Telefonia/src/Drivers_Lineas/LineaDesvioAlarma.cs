/*
 * Places outgoing calls in three modes and reacts to their progress. A diversion hands a DECT call
 * over to this line, an alarm call reports its outcome to the line controller, and a call to a
 * Norlador terminal gets a DTMF tone after pickup. LlamarDesvio, LlamarAlarma and
 * EjecutarAccionAlarma set _Modo and dial, and OnDescolgar, OnColgar and the DTMF handlers then
 * branch on that mode. SetDatos must supply the DECT line before a diversion is answered. Worker
 * runs the delayed steps: the tone 2 s after a Norlador pickup and the deferred hangup flagged by
 * _ColgarYa.
 */
using BD;
using PAComun;
using PAComun.ConfiguracionRecursosXML;
using PAComun.ServicioTelefonia;
using PAComun.ServicioVoz;
using PGNucleo;
using Servicio_Telefonia.Properties;
using System;
using System.Collections.Generic;
using VoIP;

namespace Servicio_Telefonia.Drivers_Lineas
{
    internal class LineaDesvioAlarma : LineaLogGenerico, ILineaDesvioAlarma, IAccion
    {
        private enum ModoLlamada
        {
            DESVIO = 0,
            ALARMAONLINE = 1,
            ATENDERNORLADOR = 2,
        }
        /// <summary>
        /// Set by the last LlamarDesvio, LlamarAlarma or EjecutarAccionAlarma call; DESVIO is the
        /// default.
        /// </summary>
        ModoLlamada _Modo = ModoLlamada.DESVIO;
        ATLinea _LineaAsociada;
        int? _IDAvisoAsociado;
        ATLinea _LineaAlarma;
        ATLinea _LineaDECT;
        /// <summary>
        /// Hangup request that Worker carries out only once the line is SIP_ACTIVA, then clears.
        /// </summary>
        bool _ColgarYa = false;
        /// <summary>
        /// True while the DECT call is reconnected to this line, so hanging up here also hangs up
        /// the DECT line.
        /// </summary>
        bool _EnConexion = false;
        DateTime? _TiempoDescolgado;

        /// <summary>
        /// Resource type -50, the only type EjecutarAccionAlarma acts on.
        /// </summary>
        private List<int> _ListaTerminalesNorlador = new List<int>() { -50 };

        #region Override

        public override List<int> ListaTiposConocidos => _ListaTerminalesNorlador;

        public override string TextoEstado => Resources.ATLinea_Reposo;

        public override string NombreTipoLinea => Resources.LineaDesvioAlarmas;

        public override string ConfiguracionXML
        {
            get { return ""; }
            set { }
        }

        public override bool TieneConfiguracion => false;

        public override string Configurar(string config)
        {
            return config;
        }

        public override List<MensajePregrabado> OnPeticionMensajesPregrabados()
        {
            return null;
        }

        public override void OnEventoRecibido(PGEvento evento)
        {
        }

        public override List<Type> OnPeticionEventos()
        {
            return null;
        }

        public override void OnMensajeAudioRecibido()
        {
        }

        public override void OnColgar(string CallID, LineaVoIP.CallEndReason Razon, bool Pendiente, uint q931)
        {
            if (_Modo == ModoLlamada.ALARMAONLINE)
            {
                // The Q.931 cause is logged only when the call ended by such a cause.
                Log("Colgar, razón {0} {1}", Razon.ToString(), Razon == LineaVoIP.CallEndReason.EndedByQ931Cause ? q931.ToString() : "");
                var respuesta = ProgresoLlamada.TipoAccion.DESCONOCIDO;
                if (Razon == LineaVoIP.CallEndReason.EndedByRemoteBusy || Razon == LineaVoIP.CallEndReason.EndedByRemoteBusy)
                {
                    respuesta = ProgresoLlamada.TipoAccion.OCUPADO;
                }
                else if (Razon == LineaVoIP.CallEndReason.EndedByNoAnswer || Razon == LineaVoIP.CallEndReason.EndedByNoAnswer)
                {
                    // An unanswered call returns here, before any error report and without hanging
                    // up the associated line.
                    return;
                }
                else if (Razon == LineaVoIP.CallEndReason.EndedByRemoteUser)
                {
                    respuesta = ProgresoLlamada.TipoAccion.ALERTANDO;
                }
                // Only endings other than busy, no answer and remote hangup are reported as a
                // failed direct call, and those also clear the linked notice.
                if (respuesta == ProgresoLlamada.TipoAccion.DESCONOCIDO)
                {
                    _ControlLineas.OnErrorLlamadaDirecta(IDLlamadaAlarma);
                    _IDAvisoAsociado = null;
                }
                if (_LineaAsociada != null)
                {
                    _LineaAsociada.Colgar();
                }
            }
            else
            {
                // Outside alarm mode, a hangup during the diversion also ends the reconnected DECT
                // call.
                if (_EnConexion)
                {
                    _LineaDECT.Colgar();
                }
            }
        }

        public override void OnConexion(ATLinea linea, bool ip)
        {
            _LineaAsociada = linea;
            // Expects linea to be a LineaLlamar; with any other type the as-cast yields null and
            // this line throws.
            _IDAvisoAsociado = (linea as LineaLlamar).IDAvisoAsociado;
            SetTXAudio(true);
        }

        public override void OnDTMF(char tono, int duracion)
        {
        }

        public override void OnLineaMasterDTMFPulsado(ATLinea lineaMaster, char tono, int duracion)
        {
            if (_Modo == ModoLlamada.ALARMAONLINE)
            {
                // Only in alarm mode are the master's tones replayed here, each with duration
                // 1000.
                GeneraDTMF(tono, 1000);
            }
        }

        public override void OnDescolgar(string CallID)
        {
            _EnConexion = false;
            if (_Modo == ModoLlamada.ALARMAONLINE)
            {
                _ControlLineas.OnLlamadaDirectaDescolgada(this);
            }
            else if (_Modo == ModoLlamada.ATENDERNORLADOR)
            {
                _TiempoDescolgado = DateTime.Now;
            }
            else
            {
                // In diversion mode the DECT call is moved onto this line only when it is an
                // ILlamada with an origin line; otherwise the call is flagged for hangup.
                if ((_LineaDECT is ILlamada) == false)
                {
                    _ColgarYa = true;
                    return;
                }
                Guid? id1 = (_LineaDECT as ILlamada).DarLineaOrigenAsociada();
                if (id1 == null)
                {
                    _ColgarYa = true;
                    return;
                }
                // Cambio de información
                _ColgarYa = false; // Esperar a conexión
                // Detaches the DECT line from its origin before reconnecting it to this line's
                // GUID.
                _ControlLineas.Desconectar(_LineaDECT, id1.Value);
                (_LineaDECT as ILlamada).Reconectar(GUID);
                _EnConexion = true;
            }
        }

        public override void OnFSK(LineaVoIP.DatoFSK TipoDato, byte valor)
        {
        }

        public override LineaVoIP.RespuestaEntrante OnLlamando(string CallID, string Numero, string URI)
        {
            return LineaVoIP.RespuestaEntrante.ACEPTAR;
        }

        public override void Worker()
        {
            
            // Sends '8' once, 2 s after a Norlador pickup, then clears the stamp so it is not
            // repeated.
            if (_Modo == ModoLlamada.ATENDERNORLADOR)
            {
                if (_TiempoDescolgado != null)
                {
                double s = (DateTime.Now - _TiempoDescolgado.Value).TotalSeconds;
                    if (s >= 2)
                    {
                        GeneraDTMF('8', 500);
                        _TiempoDescolgado = null;
                    }
                }
            }
            // Arreglar problema central lenta
            if (_ColgarYa && Estado == LineaVoIP.EstadoLinea.SIP_ACTIVA)
            {
                Colgar();
                _ColgarYa = false;
            }
        }

        /// <summary>
        /// Ending the master line flags this one for hangup on the next Worker pass once it is
        /// active.
        /// </summary>
        public override void OnLineaMasterColgada(ATLinea lineaMaster, bool ip)
        {
            _ColgarYa = true;
        }
        #endregion

        public void SetDatos(ATLinea lalarma, ATLinea ldect)
        {
            _LineaAlarma = lalarma;
            _LineaDECT = ldect;
        }

        public void LlamarDesvio(string extension)
        {
            _Modo = ModoLlamada.DESVIO;
            // On this central type, SuplantarExtension is called with this line's own Extension
            // before dialing.
            if (_ControlLineas.Servicio.MiConfiguracion.TipoCentral == ConfiguracionServicioTelefonia.TipoCentralIP.INTEGRADO_EXTERNALINUX)
            {
                base.SuplantarExtension(Extension);
            }
            Llamar(extension, Resources.ATControlLineas_DesvioAlarma);
        }

        public void LlamarAlarma(string extension, int? idAviso)
        {
            String txt = "Alarma";
            _Modo = ModoLlamada.ALARMAONLINE;
            if (_ControlLineas.Servicio.MiConfiguracion.TipoCentral == ConfiguracionServicioTelefonia.TipoCentralIP.INTEGRADO_EXTERNALINUX)
            {
                SuplantarExtension(Extension);
            }
            Llamar(extension, txt);
        }

        public void EjecutarAccionAlarma(REC_Recurso terminal, NotificarAccionAlarmaTerminal.TipoAccion accion, bool encolar, string param)
        {
            // Acts only on a LLAMAR action for type -50, dialing a SIP URI of the form
            // sip:<Telefono>@<IPCentral> from the terminal's configuration and the service
            // settings.
            if (accion == NotificarAccionAlarmaTerminal.TipoAccion.LLAMAR && terminal.IDTipoRecurso == -50)
            {
                Terminal_Norlador conf = terminal.LeerConfiguracion() as Terminal_Norlador;
                _TiempoDescolgado = null;
                // The mode is set after Llamar, so any callback raised during Llamar still sees
                // the previous mode. Assumes the terminal's configuration is a Terminal_Norlador.
                Llamar("sip:" + conf.Telefono + "@" + _ControlLineas.Servicio.MiConfiguracion.IPCentral, "");
                _Modo = ModoLlamada.ATENDERNORLADOR;
            }
        }

        public void ConsultarDatoTerminal(string extension, ConsultarDatoTerminal consulta)
        {
        }

        /// <summary>
        /// Always reports that the action cannot run now.
        /// </summary>
        public bool PuedeEjecutarAhora(REC_Recurso terminal, NotificarAccionAlarmaTerminal.TipoAccion accion)
        {
            return false;
        }

        public void SetLlamadaEnCurso()
        {
        }
    }
}
