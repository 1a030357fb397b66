/*
 * Outgoing-only voice line for alarm calls: LlamarAlarma or LlamarAlarmaDirecta stores the notice
 * data, marks the line as waiting and dials with an ALARMA or ALARMADIR tag, while incoming calls
 * are always rejected. When another line connects, OnConexion looks for the IP line carrying the
 * same alarm call id and, if found, moves to CONVERSACION, keeps the connected line and hands
 * itself to that IP line. Tones from the far end or from a master line are relayed; hanging up
 * hangs up the associated line or aborts the alarm call, then clears both links.
 */
using PAComun.ServicioVoz;
using PGNucleo;
using System;
using System.Collections.Generic;
using System.Linq;
using VoIP;
using Servicio_Telefonia.IP;

namespace Servicio_Telefonia.Drivers_Lineas
{
    internal class LineaVozNX0015 : LineaLogGenerico, IAlarmaOnline
    {
        // Linea a la que esta conectada
        private ATLinea _LineaAsociada;
        /// <summary>
        /// Notice id from the last LlamarAlarma or LlamarAlarmaDirecta call, returned by
        /// DarIDAvisoAsociado.
        /// </summary>
        private int? _IDAviso;

        private TEstadoLinea _EstadoLinea;

        /// <summary>
        /// Alarm call id shared with an IP line: OnConexion matches on it and OnColgar aborts the
        /// call by it when no line is associated.
        /// </summary>
        private Guid? _IDLlamada;

        /// <summary>
        /// Set only by LlamarAlarma; LlamarAlarmaDirecta leaves the previous value in place.
        /// </summary>
        private string _GuidAlarma;

        private enum TEstadoLinea
        {
            ESPERANDOLLAMADAS,
            CONVERSACION
        }

        #region Propiedades

        public override string TextoEstado
        {
            get
            {
                // The enum name, ESPERANDOLLAMADAS or CONVERSACION, is shown only while SIP is
                // active.
                if (Estado != LineaVoIP.EstadoLinea.SIP_ACTIVA)
                    return Properties.Resources.ATLinea_Reposo;

                return _EstadoLinea.ToString();
            }
        }

        public override string NombreTipoLinea
        {
            get { return Properties.Resources.LineaVozTerminalIP; }
        }

        public override string ConfiguracionXML
        {
            set
            {
            }

            get
            {
                return "";
            }
        }

        public override bool TieneConfiguracion
        {
            get { return false; }
        }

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

        #endregion

        #region Eventos

        public override void OnColgar(string CallID, LineaVoIP.CallEndReason Razon, bool Pendiente,uint q931)
        {
            // An associated line takes priority and is hung up; only without one is the alarm call
            // aborted by its id.
            if (_LineaAsociada != null)
                _LineaAsociada.Colgar();
            else if(_IDLlamada.HasValue)
                // Pudo ser una directa de alarma
                _ControlLineas.AbortarLlamadas(_IDLlamada.Value);
            _IDLlamada = null;
            _LineaAsociada = null;
        }

        public Guid? IDLlamadaAlarma
        {
            get
            {
                return _IDLlamada;
            }
            set
            {
                _IDLlamada = value;
            }
        }

        public override void OnDTMF(char tono, int duracion)
        {
            // Out-of-band DTMF sending is switched on before each relayed tone, here and for tones
            // from the master line.
            EnviarDTMFOutOfBand(true);
            GeneraDTMF(tono, duracion);
        }

        public override void OnLineaMasterDTMFPulsado(ATLinea lineaMaster, char tono, int duracion)
        {
            EnviarDTMFOutOfBand(true);
            GeneraDTMF(tono, duracion);
        }

        public override void OnDescolgar(string CallID)
        {
            _ControlLineas.OnLlamadaDirectaDescolgada(this);
        }

        public override void OnFSK(LineaVoIP.DatoFSK TipoDato, byte valor)
        {            
        }

        public override LineaVoIP.RespuestaEntrante OnLlamando(string CallID, string Numero, string URI)
        {
            return LineaVoIP.RespuestaEntrante.RECHAZAR;  // no se deberia poder hacer nunca nunca 
        }

        public override void OnLineaMasterColgada(ATLinea lineaMaster, bool ip)
        {
            Colgar();
        }

        public override void Worker()
        {
        }

        public override void OnConexion(ATLinea linea, bool ip)
        {
            // Nullable equality treats two nulls as equal, so with no alarm id set this matches
            // the first IP line that also has none; with no match the connection is ignored and
            // the state is unchanged.
            LineaFenbeniaIP li = _ControlLineas.LineasIP.FirstOrDefault(x => x.IDLlamadaAlarma == this.IDLlamadaAlarma);
            if (li != null)
            {
                // The state is changed before OnCambioEstado so the log window shows CONVERSACION.
                _EstadoLinea = TEstadoLinea.CONVERSACION;
                OnCambioEstado();
                _LineaAsociada = linea;
                li.OnConexion(this);                
            }
        }

        public int? DarIDAvisoAsociado()
        {
            return _IDAviso;
        }

        public string DarGuidAlarma()
        {
            return _GuidAlarma;
        }

        public void LlamarAlarma(string extension, int? idAviso, string guidAlarma = null)
        {
            _IDAviso = idAviso;
            _GuidAlarma = guidAlarma;

            // The state is set and announced before Llamar, so the window shows the waiting state
            // while dialing.
            _EstadoLinea = TEstadoLinea.ESPERANDOLLAMADAS;
            OnCambioEstado();
            Llamar(extension, "ALARMA");
        }

        public void LlamarAlarmaDirecta(string extension, int? idAviso)
        {
            _IDAviso = idAviso;

            _EstadoLinea = TEstadoLinea.ESPERANDOLLAMADAS;
            OnCambioEstado();

            // For example idAviso 42 dials with the tag ALARMADIR42; without an id the tag is
            // plain ALARMADIR.
            if (idAviso.HasValue)
                Llamar(extension, "ALARMADIR" + idAviso);
            else
                Llamar(extension, "ALARMADIR");
        }
        #endregion
    }
}
