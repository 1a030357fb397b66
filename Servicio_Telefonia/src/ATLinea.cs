/*
 * Abstract base for a telephone line built on LineaVoIP. Iniciar attaches the line to its
 * ATControlLineas, applies its configuration, starts the VoIP base and then calls the subclass's
 * OnIniciar. Registration results and state changes reported by the base update the flags and send
 * ATEvento_ActualizarEstadoLineas through the service's server. Decir and DecirDespues send voice
 * requests as events and record their GUIDs in a pending list. OnMensajeAudioRecibido plays a
 * reply only while its reference is still in that list, then removes it. Subclasses supply the
 * status text, the configuration, and the handlers for master-line and incoming events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VoIP;
using PGNucleo;
using PAComun.ServicioVoz;
using System.Globalization;
using System.Threading;
using PAComun;
using PAComun.ConfiguracionRecursosXML;
using System.Xml.Serialization;
using static Servicio_Telefonia.Servicio_Telefonia;

namespace Servicio_Telefonia
{
    public abstract partial class ATLinea : LineaVoIP
    {
        /// <summary>
        /// Set only by Iniciar and used by registration, dialing and speech. It is null before
        /// Iniciar, so those members need Iniciar to have run first.
        /// </summary>
        protected ATControlLineas _ControlLineas;
        private bool _Registrada = false;
        public string IPServidor { get; set; }
        public Guid IDLlamadaAlarma { get; set; }
        public string UltimoTelefono { get; set; }
        public DateTime ColgadoUltimoTelefono { get; set; }
        public CultureInfo Idioma { get; set; }
        /// <summary>
        /// Set to true by OnExcepcion. Nothing here clears it or re-registers the line.
        /// </summary>
        public bool ReRegistrar { get; set; }
        /// <summary>
        /// Unlike Registrada, a later failed registration does not clear this, so it remembers that
        /// the line was registered at least once.
        /// </summary>
        public bool EstabaRegistrada { get; set; }
        private string _Extension;
        public string Extension
        {
            get { return _Extension; }
            set { _Extension = value; }
        }
        /// <summary>
        /// Holds a random GUID until Iniciar replaces it with the configured one.
        /// </summary>
        private Guid _GUIDLinea = Guid.NewGuid();
        public Guid GUID
        {
            get { return _GUIDLinea; }
        }
        public bool Registrada
        {
            get { return _Registrada; }
            set { _Registrada = value; }
        }

        public abstract string TextoEstado { get; }
        public abstract string NombreTipoLinea { get; }
        public abstract string ConfiguracionXML { get; set; }
        public abstract bool TieneEstadoExtra { get; }
        public abstract void MostrarEstado();

        public abstract bool TieneConfiguracion { get; }
        public abstract string Configurar(string config);
        
        public virtual bool Teleprogramando { get { return false; } }

        /// <summary>
        /// Builds a new ConfigLinea on every read from the current GUID, the extension, the runtime
        /// type's full name and the subclass's XML.
        /// </summary>
        public PAComun.ServicioTelefonia.ConfiguracionServicioTelefonia.ConfigLinea Configuracion
        {
            get
            {
                PAComun.ServicioTelefonia.ConfiguracionServicioTelefonia.ConfigLinea retorno = new PAComun.ServicioTelefonia.ConfiguracionServicioTelefonia.ConfigLinea();
                retorno.GUID = GUID;
                retorno.Extension = Extension;
                System.Type tipoLinea = GetType();
                retorno.TipoLinea = tipoLinea.FullName;
                retorno.Configuracion = ConfiguracionXML;
                return retorno;
            }
        }
        /// <summary>
        /// The default null means the line declares no list of known types.
        /// </summary>
        public virtual List<int> ListaTiposConocidos
        {
            get { return null; }
        }
        /// <summary>
        /// GUIDs of voice requests that have been sent but not yet answered. It filters the replies
        /// in OnMensajeAudioRecibido.
        /// </summary>
        private List<Guid> _MensajeVozEsperado = new List<Guid>();

        internal ATLinea()
        {

        }

        /// <summary>
        /// Control, extension and flags are set before the ConfiguracionXML setter runs, so the
        /// setter can use them. The forced IP is bound before base.Iniciar starts the VoIP layer,
        /// and OnIniciar runs only after that start.
        /// </summary>
        internal void Iniciar(ATControlLineas control, string extension, string configuracion, Guid guid)
        {
            _GUIDLinea = guid;
            _ControlLineas = control;
            _Extension = extension;
            Registrada = false;
            EstabaRegistrada = false;
            ConfiguracionXML = configuracion;
            // An empty or null IPForzada leaves the base's default binding.
            if (!string.IsNullOrEmpty(_ControlLineas.Servicio.MiConfiguracion.IPForzada))
                SetIPBind(_ControlLineas.Servicio.MiConfiguracion.IPForzada);
            base.Iniciar(ATControlLineas.PuertoBase);
            OnIniciar();

            if(_ControlLineas.Servicio.MiConfiguracion.DTMFsOutOfBand)
                base.EnviarDTMFOutOfBand(true);
        }

        /// <summary>
        /// La línea se ha registrado
        /// </summary>
       public sealed override void OnRegistro(bool Correcto)
       {
           // On failure only Registrada is cleared, so EstabaRegistrada keeps any earlier success.
           if (Correcto)
           {
               Registrada = true;
               EstabaRegistrada = true;
           }
           else
           {
               PGLog.LogInfo("Error registro linea " + Extension);
               Registrada = false;
           }

           // Notificar a la GUI
           ATEvento_ActualizarEstadoLineas ae;
           ae = new ATEvento_ActualizarEstadoLineas();
           _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, ae);
       }

       /// <summary>
       /// Ha cambiado el estado de la línea
       /// </summary>
       public override void OnCambioEstado()
       {
           // Notificar a la GUI
           ATEvento_ActualizarEstadoLineas ae;
           ae = new ATEvento_ActualizarEstadoLineas();
           _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, ae);
       }

       /// <summary>
       /// Va a llamar la línea
       /// </summary>
       public virtual void OnInicioLlamadaSaliente()
       {

       }

       /// <summary>
       /// Obtiene la siguiente dirección para llamar a la central
       /// </summary>
       public sealed override bool OnSiguienteLinea(out string Destino)
       {
           // Looks for a free line of the same runtime type. If there is none, the method returns
           // false with an empty destination.
           ATLinea l = _ControlLineas.BuscarLineaLibre(GetType());
           if (l == null)
           {
               Destino = "";
               return false;
           }
           else
           {
               if (string.IsNullOrEmpty(_ControlLineas.Servicio.MiConfiguracion.IPCentralReentrante))
                   Destino = "sip:" + _ControlLineas.Servicio.MiConfiguracion.PrefijoEntrante + l.Extension + "@" + _ControlLineas.Servicio.MiConfiguracion.IPCentral;
               else
                   Destino = "sip:" + _ControlLineas.Servicio.MiConfiguracion.PrefijoEntrante + l.Extension + "@" + _ControlLineas.Servicio.MiConfiguracion.IPCentralReentrante;
               return true;
           }
       }


       public sealed override void OnExcepcion(Exception ex)
       {
           PGLog.LogError("Error en línea telefónica", ex);
           // Only logs the exception and sets the flag. No re-registration happens in this method.
           ReRegistrar = true;
       }

        /// <summary>
        /// Llamar a un teléfono
        /// </summary>
        public bool Llamar(string Numero, string Texto)
        {
            // Subclass hook that runs before any dialing, whatever the central type.
            OnInicioLlamadaSaliente();
            // On a SIP trunk the proxy goes in the dialed string, for example "600123456;proxy="
            // followed by IPServidor.
            if (_ControlLineas.Servicio.MiConfiguracion.TipoCentral == PAComun.ServicioTelefonia.ConfiguracionServicioTelefonia.TipoCentralIP.TrunkSIP)
                return base.Llamar(Numero + ";proxy=" + IPServidor, Texto);
            else
            {
                // For a PhoneIM central, the extension is replaced by a fixed value before
                // dialing.
                if (_ControlLineas.Servicio.MiConfiguracion.TipoCentral == PAComun.ServicioTelefonia.ConfiguracionServicioTelefonia.TipoCentralIP.PhoneIM)
                {
                    int idc = 23;
                    SuplantarExtension(idc.ToString());
                }
                return base.Llamar(Numero, Texto);
            }
        }

        /// <summary>
        /// Only three states have their own text. Every other state gets the fallback resource.
        /// </summary>
        internal static string NombreEstado(EstadoLinea estado)
        {
            switch (estado)
            {
                case EstadoLinea.SIP_ACTIVA:
                    return Properties.Resources.ATLinea_Conversacion;
                case EstadoLinea.SIP_REPOSO:
                    return Properties.Resources.ATLinea_Reposo;
                case EstadoLinea.SIP_RINGING:
                    return Properties.Resources.ATLinea_Llamando;
                default:
                    return Properties.Resources.LineaFenbenia_PruebaDesconocida;
            }
        }

        /// <summary>
        /// Strips the first DigitosEliminar characters. With 2, "00600" becomes "600". Substring
        /// throws if the number is shorter than that count.
        /// </summary>
        internal string ProcesarTelefonoRecibido(string telefono)
        {
            return telefono.Substring(_ControlLineas.Servicio.MiConfiguracion.DigitosEliminar);
        }
        public void Decir(string texto, bool repetir)
        {
            // Changes the UI culture of the calling thread itself, and the change persists after
            // the method returns.
            Thread.CurrentThread.CurrentUICulture = Idioma;
            SVPeticionMensajeVoz pmv;
            pmv = new SVPeticionMensajeVoz();
            pmv.Mensaje = texto;
            pmv.Formato = new FormatoAudio(8000, false, 16);
            pmv.Encolar = false;
            pmv.Repetir = repetir;

            // A non-queued request replaces whatever was pending. Clearing the list first means
            // replies to earlier requests are dropped when they arrive.
            VaciarColaMensajes();
            _MensajeVozEsperado.Add(pmv.GUID);
            _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, pmv);
        }
        public void Decir(int ID, bool repetir)
        {
            SVPeticionMensajePregrabado pmv;
            pmv = new SVPeticionMensajePregrabado();
            pmv.IDMensaje = ID;
            pmv.Formato = new FormatoAudio(8000, false, 16);
            pmv.Encolar = false;
            pmv.Repetir = repetir;

            VaciarColaMensajes();
            _MensajeVozEsperado.Add(pmv.GUID);
            _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, pmv);
        }
        /// <summary>
        /// Queued variant. It keeps the pending list, so earlier requests still play.
        /// </summary>
        public void DecirDespues(int ID)
        {
            SVPeticionMensajePregrabado pmv;
            pmv = new SVPeticionMensajePregrabado();
            pmv.IDMensaje = ID;
            pmv.Formato = new FormatoAudio(8000, false, 16);
            pmv.Encolar = true;
            pmv.Repetir = false;

            _MensajeVozEsperado.Add(pmv.GUID);
            _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, pmv);
        }
        public void DecirDespues(string texto)
        {
            SVPeticionMensajeVoz pmv;
            pmv = new SVPeticionMensajeVoz();
            pmv.Mensaje = texto;
            pmv.Formato = new FormatoAudio(8000, false, 16);
            pmv.Encolar = true;
            pmv.Repetir = false;
            _MensajeVozEsperado.Add(pmv.GUID);
            _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, pmv);
        }

        /// <summary>
        /// Any reply that arrives after this is ignored by OnMensajeAudioRecibido.
        /// </summary>
        internal void VaciarColaMensajes()
        {
            _MensajeVozEsperado.Clear();
        }

        /// <summary>
        /// Virtual so subclasses can act before or instead of the plain hang-up.
        /// </summary>
        internal virtual void SolicitarColgar()
        {
            Colgar();
        }

        internal void OnMensajeAudioRecibido(SVRespuestaAudioGenerado mensaje)
        {
            // Ignores replies to requests that were cleared or never made by this line.
            if (_MensajeVozEsperado.Contains(mensaje.Referencia) == false)
                return;

            // Queued audio is appended after what is already playing, followed by 500 of silence.
            if (mensaje.Encolar)
            {
                AnadirBloqueBuffer(mensaje.Audio.Datos);
                GeneraSilencio(500);
            }
            else
            {
                // Non-queued audio stops the current playback first.
                StopBuffer();
                if (mensaje.Repetir)
                {
                    // Bytes per second of the reply format. For 16 bits, 8000 Hz and mono this is
                    // 2*8000*1 = 16000. Bits/8 is integer division.
                    double t_segundos = (mensaje.Audio.Formato.Bits / 8) * mensaje.Audio.Formato.Frecuencia * (mensaje.Audio.Formato.Stereo ? 2 : 1);
                    // 2.5 seconds of bytes: 16000*2.5 = 40000 extra bytes.
                    t_segundos = t_segundos * 2.5;
                    byte[] Buffer = new byte[mensaje.Audio.Datos.Length + (int)t_segundos];
                    // The audio is copied at offset 20000, so the zero-filled array leaves 20000
                    // bytes before it and 20000 after. These bracket each repetition.
                    Array.Copy(mensaje.Audio.Datos, 0, Buffer, (int)(t_segundos*0.5), mensaje.Audio.Datos.Length);
                    ReproducirBuffer(Buffer, true);
                }
                else
                {
                    // A single play is framed by 500 of silence on both sides.
                    GeneraSilencio(500);
                    AnadirBloqueBuffer(mensaje.Audio.Datos);
                    GeneraSilencio(500);
                }
            }

            
            // The subclass hook runs after the audio has been handed to the buffer.
            OnMensajeAudioRecibido();

            // Removing the reference makes any duplicate reply with the same GUID be ignored.
            _MensajeVozEsperado.Remove(mensaje.Referencia);
        }

        internal virtual void OnConfiguracionCambiada()
        {

        }

        /// <summary>
        /// The default false means this line type does not support teleprogramming.
        /// </summary>
        internal virtual bool Teleprogramar(ATControlLineas.Teleprogramacion teleprogramacion)
        {
            return false;
        }

        /// <summary>
        /// The default reports the line as not connected. Subclasses override this.
        /// </summary>
        public virtual bool EstaConectada
        {
            get { return false; }
        }

        public virtual void OnLineaMasterDTMFPulsado(ATLinea lineaMaster, char tono, int duracion)
        {

        }
        /// <summary>
        /// Llegó un mensaje de audio
        /// </summary>
        public abstract void OnMensajeAudioRecibido();

        /// <summary>
        /// Called at the end of Iniciar, after the VoIP base has started.
        /// </summary>
        public abstract void OnIniciar();

        public virtual void OnLineaMasterColgada(ATLinea lineaMaster, bool ip)
        {

        }

        /// <summary>
        /// Línea de control se desconectó
        /// </summary>
        public virtual void OnDesconexion(ATLinea lineaMaster)
        {
        }

        /// <summary>
        /// Línea de control se conectó
        /// </summary>
        public abstract void OnConexion(ATLinea lineaMaster, bool ip);

        /// <summary>
        /// Supplies the prerecorded messages this line type can play by ID through Decir and
        /// DecirDespues.
        /// </summary>
        public abstract List<MensajePregrabado> OnPeticionMensajesPregrabados();
        /// <summary>
        /// Alguien solicitó un evento
        /// </summary>
        public abstract void OnEventoRecibido(PGEvento evento);
        /// <summary>
        /// Tipos de eventos que escuchará esta línea
        /// </summary>
        public abstract List<Type> OnPeticionEventos();
    }
}
