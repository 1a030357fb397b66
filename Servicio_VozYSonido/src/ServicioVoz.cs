/*
 * Turns text into speech with SAPI 5 or SAPI 4 voices, serves prerecorded sound files, and answers
 * each request with an audio event sent back to the sender. OnIniciar lists the installed voices
 * into the configuration, loads the cache index and selects the active voice, which sets which
 * engine later requests use. OnProcesarEvento either reads a prerecorded file, or synthesizes
 * speech and writes it to a file or sends it back. Speech results can be kept in a
 * least-recently-used disk cache. The cache index lives in memory while the service runs and is
 * saved to cache.xml by OnFinalizar, ready for the next start.
 */
using PAComun.ServicioVoz;
using PGNucleo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Speech.AudioFormat;
using System.Speech.Synthesis;
using System.Threading;
using Eventos;
using Servicio_VozYSonido.Properties;
using Sapi4Voz;

namespace Servicio_VozYSonido
{
    public class ServicioVoz : PGServicio
    {
        /// <summary>
        /// Typed view of the base Configuracion; the cast assumes it holds the instance created
        /// from ClaseConfiguracion.
        /// </summary>
        public ConfiguracionServicioVoz MiConfiguracion => (ConfiguracionServicioVoz)Configuracion;

        /// <summary>
        /// Engine used by OnProcesarEvento for every synthesis; SeleccionarVoz sets it from the
        /// active voice.
        /// </summary>
        private ConfiguracionServicioVoz.TipoSAPI _TipoMotor;
        private SpeechSynthesizer _GeneradorVozSAPI5;
        private Speech _GeneradorVozSAPI4;

        private const string CarpetaMensajes = "Mensajes";
        /// <summary>
        /// Relative to the working directory, like CarpetaMensajes, so cached paths look like
        /// Mensajes/Cache/123.snd.
        /// </summary>
        private static readonly string CarpetaCache = Path.Combine(CarpetaMensajes, "Cache");

        /// <summary>
        /// In-memory index of the cache folder; each entry's Fichero names one .snd file there.
        /// </summary>
        private List<MensajeCacheado> _CacheMensajes;
        private List<ConfiguracionServicioVoz.Voz> _Voces;

        /// <summary>
        /// Ensures the request for prerecorded messages is sent only once in response to
        /// service-information events.
        /// </summary>
        private bool _PeticionRealizada = false;
        /// <summary>
        /// UI culture name captured at start, such as "en-US", which DarFicheroSonido uses as a
        /// subfolder.
        /// </summary>
        private string _CarpetaIdioma = "";

        public class MensajeCacheado : PGObjetoSerializableXML
        {
            public DateTime UltimoUso { get; set; }
            public string Texto { get; set; }

            /// <summary>
            /// Bare file name with no folder or extension; DarFicheroCache turns it into a full
            /// path.
            /// </summary>
            public string Fichero { get; set; }

            /// <summary>
            /// Part of the cache lookup key; an entry whose Frecuencia is 0 matches a request of
            /// any format.
            /// </summary>
            public FormatoAudio Formato { get; set; }

            /// <summary>
            /// Speed the client asked for, before any per-voice override, so a repeat request with
            /// that speed finds the entry.
            /// </summary>
            public int Velocidad { get; set; }
        }

        public class SVGenerarMensajeVoz : PGEvento
        {
            public MensajePregrabado Mensaje { get; set; }
        }

        internal void GrabarConfiguracion()
        {
            this.EscribirConfiguracionBD();
        }

        internal List<ConfiguracionServicioVoz.Voz> Voces => _Voces;

        internal void SeleccionarVoz()
        {
            // ID and engine type must both match, because one ID could exist under both engines;
            // with no active voice nothing matches and the current selection stays.
            ConfiguracionServicioVoz.Voz voz = _Voces.FirstOrDefault((x) => ((MiConfiguracion.VozActiva != null) && (x.ID == MiConfiguracion.VozActiva.ID) && (x.TipoSapi == MiConfiguracion.VozActiva.TipoSapi)));
            if (voz != null)
            {
                if (voz.TipoSapi == ConfiguracionServicioVoz.TipoSAPI.SAPI5)
                {
                    _TipoMotor = ConfiguracionServicioVoz.TipoSAPI.SAPI5;
                    // If the saved SAPI 5 voice is no longer installed, the engine type still
                    // becomes SAPI 5 but the synthesizer keeps its current voice.
                    InstalledVoice voz5 = _GeneradorVozSAPI5.GetInstalledVoices().FirstOrDefault((x) => (x.VoiceInfo.Id == voz.ID));
                    if (voz5 != null)
                    {
                        _GeneradorVozSAPI5.SelectVoice(voz5.VoiceInfo.Name);
                    }
                }
                else if (voz.TipoSapi == ConfiguracionServicioVoz.TipoSAPI.SAPI4)
                {
                    _TipoMotor = ConfiguracionServicioVoz.TipoSAPI.SAPI4;
                    Speech.Voz voz4 = _GeneradorVozSAPI4.Voces.FirstOrDefault(x => x.IDVoz == voz.ID);
                    _GeneradorVozSAPI4.SeleccionarVoz(voz4);
                }
            }
        }

        public override int IDServicio => 4;

        public override string Nombre => Resources.Servicio_VozYSonido_ServicioDeVozYSonido;

        public override string Descripcion => Resources.Servicio_VozYSonido_ServicioQueGeneraMensajesDeVozYSonidosPregrabados;

        public override System.Drawing.Image Imagen => PAComun.Properties.Resources.Servicio_VozYSonido;

        /// <summary>
        /// Event types this service receives; each one has a branch in OnProcesarEvento.
        /// </summary>
        public override List<Type> ClasesEventoRecepcion => new List<Type> { typeof(SVPeticionMensajePregrabado), typeof(SVPeticionMensajeVoz), typeof(SVRespuestaMensajesPregrabados),
                                                                             typeof(SVGenerarMensajeVoz), typeof(PGEvento_InformacionServicios)};
        public override bool RequiereLicencia => true;

        protected override Type ClaseConfiguracion => typeof(ConfiguracionServicioVoz);

        protected override Type ClaseVentana => typeof(FServicio_VozYSonido);

        protected override void OnIniciar()
        {
            // Read once here, so a later change of UI culture does not move the message folders
            // until the next start.
            this._CarpetaIdioma = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
            // The whole start-up sequence is in a try block, so a failure rebuilds the
            // synthesizers and voice list from scratch on the next pass.
            for (int reintentos = 0; reintentos < 3; reintentos++)
            {
                try
                {
                    Directory.CreateDirectory(CarpetaMensajes);
                    Directory.CreateDirectory(CarpetaCache);

                    _GeneradorVozSAPI5 = new SpeechSynthesizer();
                    _GeneradorVozSAPI4 = new Speech();

                    _Voces = new List<ConfiguracionServicioVoz.Voz>();

                    // SAPI 5 voices are listed first, so with no saved active voice the first SAPI
                    // 5 voice becomes the default.
                    foreach (InstalledVoice v in _GeneradorVozSAPI5.GetInstalledVoices())
                    {
                        ConfiguracionServicioVoz.Voz voz = new ConfiguracionServicioVoz.Voz();
                        voz.TipoSapi = ConfiguracionServicioVoz.TipoSAPI.SAPI5;
                        voz.ID = v.VoiceInfo.Id;
                        voz.Nombre = v.VoiceInfo.Name;
                        _Voces.Add(voz);
                    }

                    // SAPI 4 voices are added only when that engine started correctly, so a host
                    // without it still offers its SAPI 5 voices.
                    if (_GeneradorVozSAPI4.InicioCorrecto())
                    {
                        foreach (Speech.Voz v in _GeneradorVozSAPI4.Voces)
                        {
                            ConfiguracionServicioVoz.Voz voz = new ConfiguracionServicioVoz.Voz();
                            voz.TipoSapi = ConfiguracionServicioVoz.TipoSAPI.SAPI4;
                            voz.ID = v.IDVoz;
                            voz.Nombre = v.Nombre;
                            _Voces.Add(voz);
                        }
                    }

                    MiConfiguracion.Voces = _Voces;
                    if ((MiConfiguracion.VozActiva == null) && (_Voces.Count >= 1))
                    {
                        MiConfiguracion.VozActiva = _Voces[0];
                    }

                    // Saves the refreshed voice list and any default voice before the cache is
                    // loaded.
                    this.EscribirConfiguracionBD();

                    try
                    {
                        // A missing cache.xml, as on first run, gives an empty cache; other read
                        // errors go to the retry handler.
                        _CacheMensajes = (List<MensajeCacheado>)PGObjetoSerializableXML.DeserializarFichero(typeof(List<MensajeCacheado>), Path.Combine(CarpetaCache, "cache.xml"));
                    }
                    catch (FileNotFoundException)
                    {
                        _CacheMensajes = new List<MensajeCacheado>();
                    }
                   
                    //Eliminamos los ficheros que no están en la lista
                    foreach (string fichero in Directory.GetFiles(CarpetaCache, "*.snd"))
                    {
                        // Directory.GetFiles returns paths built from the same relative
                        // CarpetaCache, so this string comparison matches entries written by
                        // DarFicheroCache.
                        if (!_CacheMensajes.Exists(x => this.DarFicheroCache(x.Fichero) == fichero))
                        {
                            File.Delete(fichero);
                        }
                    }

                    base.Ventana?.ActualizarControles(this);
                    // Runs after the voice list is complete, so the saved active voice can be
                    // found in _Voces.
                    SeleccionarVoz();
                    break;
                }
                catch
                {                    
                    // The synthesizer is disposed before the next pass creates a new one.
                    _GeneradorVozSAPI5?.Dispose();
                    reintentos++;
                    if (reintentos >= 3)
                    {
                        // Once the retry counter reaches the limit, the original exception is
                        // rethrown and start-up fails.
                        throw;
                    }
                    continue;
                }
            }
            // Sent after every start, apart from the one-time request made when a service reports
            // it has started.
            SVSolicitarMensajesPregrabados peticion = new SVSolicitarMensajesPregrabados();
            this.Servidor.EnviarEvento(this, peticion);
        }

        protected override void OnFinalizar()
        {
            // Writes the index that OnIniciar reads back; cached .snd files not listed in it are
            // deleted on the next start.
            PGObjetoSerializableXML.SerializarAFichero(_CacheMensajes, Path.Combine(CarpetaCache, "cache.xml"));            
        }

        internal string DarFicheroSonido(int IDMensaje, bool soloIdiomaActual)
        {
            // Spanish cultures use the base "Mensajes" folder. Other cultures use a subfolder
            // named after the UI culture, e.g. "Mensajes/en-US/12.snd" versus "Mensajes/12.snd".
            string ficheroPathActual = Path.Combine(CarpetaMensajes, _CarpetaIdioma, IDMensaje.ToString() + @".snd");
            // Used for Spanish cultures and as the fallback when the current culture's file is
            // missing.
            string ficheroPathEspanol = Path.Combine(CarpetaMensajes, IDMensaje.ToString() + @".snd");
            // For example, with culture "fr-FR" and soloIdiomaActual false, if
            // Mensajes/fr-FR/12.snd is missing but Mensajes/12.snd exists, the Spanish file is
            // returned.
            if (_CarpetaIdioma.StartsWith("es"))
            {
                return ficheroPathEspanol;
            }
            else if (soloIdiomaActual)
            {
                // Used when writing, so a newly generated message always goes to the current
                // culture's folder and never replaces the Spanish file.
                return ficheroPathActual;
            }
            else if (!File.Exists(ficheroPathActual) && File.Exists(ficheroPathEspanol))
            {
                return ficheroPathEspanol;
            }
            return ficheroPathActual;
        }

        internal string DarFicheroCache(string fichero)
        {
            return Path.Combine(CarpetaCache, fichero + @".snd");
        }

        protected override void OnProcesarEvento(PGEvento evento)
        {
            if (evento is SVPeticionMensajePregrabado)
            {
                SVPeticionMensajePregrabado peticion = evento as SVPeticionMensajePregrabado;
                MensajeAudio audio = null;
                try
                {
                    // A missing or unreadable file leaves audio null; the response is still sent,
                    // with no audio.
                    audio = MensajeAudio.LeerArchivoSonido(DarFicheroSonido(peticion.IDMensaje, false));
                }
                catch (System.Exception)
                {
                    
                }
                SVRespuestaAudioGenerado respuesta = new SVRespuestaAudioGenerado();
                // The request GUID is returned as Referencia, so the sender can match the response
                // to its request.
                respuesta.Referencia = peticion.GUID;
                respuesta.Repetir = peticion.Repetir;
                respuesta.Encolar = peticion.Encolar;
                respuesta.IDMensaje = peticion.IDMensaje;
                respuesta.Destinos = new List<PGNucleo.Clases.Eventos.PGDestino.PGDestino>();
                respuesta.Destinos.Add(new PGNucleo.Clases.Eventos.PGDestino.PGDestino_IP(peticion.Origen));
                if (peticion != null)
                {
                    if (peticion.Formato.HasValue)
                    {
                        if (audio != null)
                        {
                            // Audio already in the requested format is sent as it is; otherwise it
                            // is converted.
                            if (audio.Formato.Equals(peticion.Formato.Value))
                            {
                                respuesta.Audio = audio;
                            }
                            else
                            {
                                respuesta.Audio = audio.ConvertirFormato(peticion.Formato.Value);
                            }
                        }
                    }
                    else
                    {
                        respuesta.Audio = audio;
                    }
                }
                else
                {
                    respuesta.Audio = audio;
                }                
                this.Servidor.EnviarEvento(this, respuesta);
            }
            else if (evento is SVPeticionMensajeVoz)
            {
                SVPeticionMensajeVoz peticion = evento as SVPeticionMensajeVoz;
                SVRespuestaAudioGenerado respuesta = new SVRespuestaAudioGenerado();

                if (!(peticion.Mensaje == null || peticion.Mensaje == string.Empty))
                {
                    respuesta.Destinos = new List<PGNucleo.Clases.Eventos.PGDestino.PGDestino>();
                }
                respuesta.Destinos.Add(new PGNucleo.Clases.Eventos.PGDestino.PGDestino_IP(peticion.Origen));

                MensajeAudio audio;
                // The lookup uses the requested speed and ignores letter case in the text, so
                // "Hola" and "HOLA" at the same speed share one entry.
                MensajeCacheado cache = _CacheMensajes.FirstOrDefault((x) => (x.Texto.Equals(peticion.Mensaje, StringComparison.CurrentCultureIgnoreCase) && x.Velocidad == peticion.Velocidad && (x.Formato.Frecuencia == 0 || x.Formato.Equals(peticion.Formato))));
                // A cache hit counts only for a cacheable request, and then UltimoUso is
                // refreshed, which keeps the entry from being evicted.
                if ((cache != null) && peticion.Cacheable)
                {
                    cache.UltimoUso = DateTime.Now;
                    respuesta.Referencia = peticion.GUID;
                    respuesta.Repetir = peticion.Repetir;
                    respuesta.Encolar = peticion.Encolar;
                    respuesta.Texto = peticion.Mensaje;
                    if (File.Exists(DarFicheroCache(cache.Fichero)))
                    {
                        audio = MensajeAudio.LeerArchivoSonido(DarFicheroCache(cache.Fichero));
                        if (audio != null)
                        {
                            if (peticion.Formato.HasValue)
                            {
                                if (audio.Formato.Equals(peticion.Formato.Value))
                                {
                                    respuesta.Audio = audio;
                                }
                                else
                                {
                                    respuesta.Audio = audio.ConvertirFormato(peticion.Formato.Value);
                                }
                            }
                            else
                            {
                                respuesta.Audio = audio;
                            }                            
                            // The cached audio is sent and synthesis is skipped; if the file could
                            // not be read, execution continues to synthesis.
                            this.Servidor.EnviarEvento(this, respuesta);
                            return;
                        }
                    }
                    else
                    {
                        // The index entry is dropped when its file has gone, and the message is
                        // synthesized again below.
                        this.EliminarDeCache(cache);
                    }
                }
                // Kept before the override below, so the cache entry is stored under the speed the
                // client asked for.
                int velocidadPedida = peticion.Velocidad;
                // Voices whose name contains IVONA always speak at rate -2; for example, a request
                // at speed 3 is synthesized at -2 but cached under 3.
                if (MiConfiguracion.VozActiva.Nombre.ToUpper().Contains("IVONA"))
                {
                    peticion.Velocidad = -2;
                }

                if (this._TipoMotor == ConfiguracionServicioVoz.TipoSAPI.SAPI5)
                {
                    MemoryStream ms = new MemoryStream();           
                    // Raw 16-bit mono PCM at 44100 Hz, matching the FormatoAudio assigned after
                    // the synthesis.
                    SpeechAudioFormatInfo f = new SpeechAudioFormatInfo(44100, AudioBitsPerSample.Sixteen, AudioChannel.Mono);
                    _GeneradorVozSAPI5.Rate = peticion.Velocidad;
                    _GeneradorVozSAPI5.SetOutputToAudioStream(ms, f);
                    // Only the first 500 characters are spoken; the longer text is still returned
                    // in Texto and used as the cache key.
                    if (peticion.Mensaje.Length > 500)
                    {
                        _GeneradorVozSAPI5.Speak(peticion.Mensaje.Substring(0, 500));
                    }
                    else
                    {
                        _GeneradorVozSAPI5.Speak(peticion.Mensaje);
                    }
                    // Speak leaves the stream position at the end, so it is rewound before the
                    // bytes are copied out.
                    ms.Seek(0, SeekOrigin.Begin);
                    audio = new MensajeAudio();
                    audio.Formato = new FormatoAudio(44100, false, 16);
                    audio.Datos = new byte[ms.Length];
                    ms.Read(audio.Datos, 0, (int)ms.Length);
                    ms.Close();
                }
                else if (this._TipoMotor == ConfiguracionServicioVoz.TipoSAPI.SAPI4)
                {
                    byte[] Wav;
                    if (peticion.Mensaje.Length > 500)
                    {
                        Wav = _GeneradorVozSAPI4.Generar(peticion.Mensaje.Substring(0, 500));
                    }
                    else
                    {
                        Wav = _GeneradorVozSAPI4.Generar(peticion.Mensaje);
                    }
                    // SAPI 4 returns a complete WAV file, parsed by LeerWav; a null result gives
                    // an empty MensajeAudio.
                    if (Wav != null)
                    {
                        MemoryStream ms = new MemoryStream(Wav);
                        audio = MensajeAudio.LeerWav(ms);
                        ms.Close();
                    }
                    else
                    {
                        audio = new MensajeAudio();
                    }
                }
                else
                {
                    throw new Exception("Motor de voz desconocido");
                }

                respuesta.Referencia = peticion.GUID;
                respuesta.Repetir = peticion.Repetir;
                respuesta.Encolar = peticion.Encolar;
                respuesta.Texto = peticion.Mensaje;
                if (peticion.Formato.HasValue)
                {
                    if (audio.Formato.Equals(peticion.Formato.Value))
                    {
                        respuesta.Audio = audio;
                    }
                    else
                    {
                        respuesta.Audio = audio.ConvertirFormato(peticion.Formato.Value);
                    }
                }
                else
                {
                    respuesta.Audio = audio;
                }
                this.Servidor.EnviarEvento(this, respuesta);

                if (peticion.Cacheable)
                {
                    // The audio is cached in the engine's own format, before any conversion, so
                    // one entry can serve later requests in other formats through
                    // ConvertirFormato.
                    this.CachearMensaje(audio, peticion.Mensaje, velocidadPedida);
                }
            }
            else if (evento is SVGenerarMensajeVoz)
            {
                SVGenerarMensajeVoz peticion = evento as SVGenerarMensajeVoz;
                // A prerecorded message with no text produces no file.
                if (peticion.Mensaje.Texto == null)
                {
                    return;
                }

                MensajeAudio audio;
                if (this._TipoMotor == ConfiguracionServicioVoz.TipoSAPI.SAPI5)
                {
                    MemoryStream ms = new MemoryStream();
                    SpeechAudioFormatInfo f = new SpeechAudioFormatInfo(44100, AudioBitsPerSample.Sixteen, AudioChannel.Mono);
                    // Unlike speech requests, this path sets no rate and does not limit length, so
                    // the SAPI 5 rate is whatever the last speech request set.
                    _GeneradorVozSAPI5.SetOutputToAudioStream(ms, f);
                    _GeneradorVozSAPI5.Speak(peticion.Mensaje.Texto);
                    ms.Seek(0, SeekOrigin.Begin);
                    audio = new MensajeAudio();
                    audio.Formato = new FormatoAudio(44100, false, 16);
                    audio.Datos = new byte[ms.Length];
                    ms.Read(audio.Datos, 0, (int)ms.Length);
                    ms.Close();
                }
                else if (this._TipoMotor == ConfiguracionServicioVoz.TipoSAPI.SAPI4)
                {
                    byte[] Wav = _GeneradorVozSAPI4.Generar(peticion.Mensaje.Texto);
                    if (Wav != null)
                    {
                        MemoryStream ms = new MemoryStream(Wav);
                        audio = MensajeAudio.LeerWav(ms);
                        ms.Close();
                    }
                    else
                    {
                        audio = new MensajeAudio();
                    }
                }
                else
                {
                    throw new Exception("Motor de voz desconocido");
                }
                // Overwrites the message file for the current culture, or the base folder for
                // Spanish cultures.
                audio.GrabarArchivoSonido(DarFicheroSonido(peticion.Mensaje.IDMensaje, true));

            }
            else if(evento is SVRespuestaMensajesPregrabados)
            {
                (this.Ventana as FServicio_VozYSonido).ActualizarMensajesPregrabados((evento as SVRespuestaMensajesPregrabados));
            }
            else if (evento is PGEvento_InformacionServicios)
            {
                // The first service-information event that shows any service as started triggers
                // one request for the prerecorded message list.
                if (((evento as PGEvento_InformacionServicios).InfoServicios.Count(x => x.Estado == TipoEstadoServicio.Iniciado) != 0) && !_PeticionRealizada)
                {
                    SVSolicitarMensajesPregrabados peticion = new SVSolicitarMensajesPregrabados();
                    this.Servidor.EnviarEvento(this, peticion);
                    _PeticionRealizada = true;
                }                
            }
        }

        private void CachearMensaje(MensajeAudio sonido, string Texto, int velocidad)
        {
            // Evicts least-recently-used entries until there is room; for example, with a limit of
            // 3 and 3 entries, the oldest is removed and the new one brings the count back to 3.
            if (_CacheMensajes.Count >= this.MiConfiguracion.NumMensajesEnCache)
            {
                int i = 0;
                List<MensajeCacheado> cacheOrdenada = _CacheMensajes.OrderBy(x => x.UltimoUso).ToList();
                while (this._CacheMensajes.Count >= this.MiConfiguracion.NumMensajesEnCache && i < cacheOrdenada.Count)
                {
                    this.EliminarDeCache(cacheOrdenada[i]);
                    i++;
                }
            }     
            
            MensajeCacheado mensaje = new MensajeCacheado();
            mensaje.UltimoUso = DateTime.Now;
            mensaje.Texto = Texto;
            mensaje.Velocidad = velocidad;

            // Random names are drawn until one does not exist yet in the cache folder, so no
            // cached file is overwritten.
            Random random = new Random();
            do
            {
                mensaje.Fichero = random.Next().ToString();
            } while (File.Exists(this.DarFicheroCache(mensaje.Fichero)));
            sonido.GrabarArchivoSonido(this.DarFicheroCache(mensaje.Fichero));

            // Added only after the file was written, so a failed write leaves no index entry
            // without a file.
            this._CacheMensajes.Add(mensaje);
        }

        private void EliminarDeCache(MensajeCacheado mensaje)
        {
            // The entry leaves the index even if its file cannot be deleted; such a file is
            // removed on the next start if it is not in cache.xml.
            _CacheMensajes.Remove(mensaje);
            try
            {
                File.Delete(DarFicheroCache(mensaje.Fichero));                
            }
            catch
            {

            }
        }
    }
}
