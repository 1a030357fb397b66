/*
 * Drives one IP-connected NX0015 board as a polled state machine. Actualizar is called repeatedly:
 * it opens a TCP connection on _Puerto, cuts received bytes into STX/ETX frames of XML for
 * ProcesarMensaje (AES-decrypting them when _Encriptacion is set), and, when a connect fails,
 * falls back to UDP discovery and IP assignment through _ControlLineas. Worker runs at the end of
 * Actualizar and, while connected, sends a PING every 10 seconds and a PONER_HORA time sync about
 * once an hour. OnEventoRecibido answers system events by building board messages with
 * CrearMensaje and EnviarMensaje, but only when an event's Referencia matches one of the
 * expected-ID fields. State changes are published through OnCambioEstado, so Iniciar must set
 * _ControlLineas before the other calls, and SetParams supplies the address data that the TCP and
 * UDP steps use.
 */
using Protocolo;
using PAComun;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases;
using PGNucleo;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos;
using PAComun.ServicioAlarmas;
using BD;
using System.Globalization;
using System.Data.Linq;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales;
using System.Xml;
using System.Xml.Xsl;
using System.Security.Cryptography;
using Servicio_Telefonia.Properties;
using static Servicio_Telefonia.Servicio_Telefonia;

namespace Servicio_Telefonia.IP
{
    partial class LineaFenbeniaIP_NX0015 : LineaFenbeniaIP, IProgramacion
    {
        /// <summary>
        /// AES transform for incoming frames. While it is null, frames are parsed as plain text,
        /// and each successful connect in Actualizar resets it to null.
        /// </summary>
        protected AesManaged _Encriptacion = null;
        protected string _IP;
        protected string _Mascara;
        protected string _Gateway;
        protected string _Mac;
        protected int _ID;
        protected int _IDTerminalPadre;
        protected string _ExtensionPadre;
        /// <summary>
        /// Result of the pending BeginConnect. When non-null, a connect is in flight, and
        /// Actualizar only checks whether it has completed instead of starting another.
        /// </summary>
        protected IAsyncResult _AsyncConnect = null;
        protected Guid _GUID;
        protected ATLinea _LineaAlarma;
        protected CultureInfo _Idioma;
        protected Guid? _IDLlamadaAlarma;
        /// <summary>
        /// Reference that an AlarmaCreada event must carry for OnEventoRecibido to answer the board
        /// with RESPUESTA_ALARMA; it is compared there but not cleared.
        /// </summary>
        protected Guid? _IDAlarmaEsperada;
        protected string _ExtensionSIP;
        /// <summary>
        /// Resource type read from the database in SetParams.
        /// </summary>
        protected int _TipoRecurso;


        public override string Mac
        {
            get { return _Mac; }
        }

        public override string IP
        {
            get { return _IP; }
        }

        public override int ID
        {
            get { return _ID; }
        }

        public override Guid GUID
        {
            get { return _GUID; }
        }

        /// <summary>
        /// Returns the SIP extension passed to SetParams as extensionSIP.
        /// </summary>
        public override string Extension
        {
            get { return _ExtensionPadre; }
        }

        public override int IDTerminalPadre
        {
            get { return _IDTerminalPadre; }
        }



        /// <summary>
        /// True only when a client exists, its socket reports connected and the state is CONECTADO.
        /// A socket that is connected while the state is still NO_CONECTADO counts as not
        /// connected.
        /// </summary>
        public override bool Conectada
        {
            get { return _Conexion != null && _Conexion.Connected && _EstadoConexion == EstadoConexion.CONECTADO; }
        }


        public override bool Reposo
        {
            get { return true; }
        }

        /// <summary>
        /// Set to null after a drop or a failed connect; Actualizar creates a fresh TcpClient
        /// before the next BeginConnect.
        /// </summary>
        protected TcpClient _Conexion = null;
        /// <summary>
        /// TCP port passed to BeginConnect.
        /// </summary>
        protected int _Puerto = 6660;

        /// <summary>
        /// Moved by Actualizar and OnTramaUDP. NO_CONECTADO retries TCP and CONECTADO reads data.
        /// The three UDP states cover discovery, IP assignment and reset, and each falls back to
        /// NO_CONECTADO after 5 seconds.
        /// </summary>
        private EstadoConexion _EstadoConexion = EstadoConexion.NO_CONECTADO;
        protected ATControlLineas _ControlLineas;
        /// <summary>
        /// Start of the current UDP recovery window. It is set when a connect fails, just before
        /// DiscoverUDP, and when the delayed-incident check finds the link up; incoming UDP frames
        /// do not touch it.
        /// </summary>
        protected DateTime _UltimoMsgConexion;
        protected DateTime _UltimoPing = DateTime.Now;
        /// <summary>
        /// Time the TCP link was last lost. While it is set, Actualizar writes a terminal incident
        /// once it is more than 60 seconds old.
        /// </summary>
        protected DateTime? TiempoDesc = null;

        /// <summary>
        /// Time of the last ping check in Worker. It is also reset on each successful connect, so
        /// the first PING comes 10 seconds later.
        /// </summary>
        protected DateTime _TiempoPing = DateTime.Now;
        /// <summary>
        /// Holds the characters of the frame being received. STX clears it, and at ETX it is
        /// replaced with the decrypted text when encryption is on.
        /// </summary>
        protected StringBuilder _Buffer = new StringBuilder();
        protected string _VersionFirmware = "";
        protected byte[] _BufferBytes = new byte[0];

        /// <summary>
        /// Exposes the enum name of the current connection state.
        /// </summary>
        public override string TextoEstadoConectado
        {
            get { return _EstadoConexion.ToString(); }
        }

        public override string TextoEstadoDescarga
        {
            get
            {
                return "";
            }
        }

        public override ATLinea LineaAlarma
        {
            get
            {
                return _LineaAlarma;
            }
            set
            {
                _LineaAlarma = value;
            }
        }

        public override Guid? IDLlamadaAlarma
        {
            get
            {
                return _IDLlamadaAlarma;
            }
            set
            {
                _IDLlamadaAlarma = value;
            }
        }

        /// <summary>
        /// Each instance gets its own random GUID, which the GUID property exposes.
        /// </summary>
        public LineaFenbeniaIP_NX0015()
        {
            _GUID = Guid.NewGuid();
        }

        /// <summary>
        /// Must run before anything that calls OnCambioEstado, because that method uses
        /// _ControlLineas. It also publishes the initial NO_CONECTADO state.
        /// </summary>
        public override void Iniciar(ATControlLineas control)
        {
            _ControlLineas = control;
            _Conexion = new TcpClient();
            OnCambioEstado();
        }

        /// <summary>
        /// Closes the stream only while the socket is still connected, then closes the client; the
        /// _Conexion reference itself stays non-null.
        /// </summary>
        public override void Finalizar()
        {
            if (_Conexion != null)
            {
                if (_Conexion.Client?.Connected == true) _Conexion.GetStream().Close(); // closed elsewhere: no socket
                _Conexion.Close();
            }
        }

        /// <summary>
        /// Byte-level framer. STX (2) starts a new frame, ETX (3) ends it and triggers decoding and
        /// dispatch, and any other byte is appended as the char with the same code, so plain frames
        /// are read one byte per char.
        /// </summary>
        private void OnByteEth(byte b)
        {
            if (b == 2)
            {
                _Buffer = new StringBuilder();
            }
            else if (b == 3)
            {
                // Encrypted frames arrive as base64 text. They are decrypted block by block, then
                // the first 4 plaintext bytes are dropped and the rest is decoded as UTF-8.
                if (_Encriptacion != null)
                {
                    ICryptoTransform transform = _Encriptacion.CreateDecryptor();
                    var datosCifrados = Convert.FromBase64String(_Buffer.ToString());
                    List<byte> buffer = new List<byte>();
                    byte[] outputBuffer = new byte[transform.OutputBlockSize];
                    int total = datosCifrados.Length;
                    int offset = 0;
                    // Example: with 48 cipher bytes and 16-byte blocks the loop runs 3 times,
                    // leaving offset 48 and total 0, so TransformFinalBlock gets an empty range.
                    // With 40 bytes it runs twice and the last 8 bytes go to TransformFinalBlock.
                    for (int i = 0; i < datosCifrados.Length / transform.InputBlockSize; ++i)
                    {
                        transform.TransformBlock(datosCifrados, offset, transform.InputBlockSize, outputBuffer, 0);
                        buffer.AddRange(outputBuffer);
                        offset += transform.InputBlockSize;
                        total -= transform.InputBlockSize;
                    }
                    byte[] lastBytes = transform.TransformFinalBlock(datosCifrados, offset, total);
                    if (lastBytes.Count() != 0)
                    {
                        buffer.AddRange(lastBytes);
                    }
                    // List.RemoveRange throws if fewer than 4 bytes were produced.
                    buffer.RemoveRange(0, 4);
                    string textoDescifrado = Encoding.UTF8.GetString(buffer.ToArray());
                    _Buffer = new StringBuilder();
                    _Buffer.Append(textoDescifrado);
                }
                // Trailing NUL characters are removed before parsing.
                String texto = _Buffer.ToString().TrimEnd('\0');
                ATControlLineas.IncluirInformacionControlPlaca(String.Format("Se va a procesar un mensaje recibido desde la placa: {0}", texto), null);
                XmlDocument d = new XmlDocument();
                // LoadXml, like the base64 and decrypt steps above, sits outside the try. A
                // malformed frame therefore reaches the catch in Actualizar, which drops the
                // connection. Only ProcesarMensaje failures are merely logged.
                d.LoadXml(texto);
                ATControlLineas.IncluirInformacionControlPlaca("Creado el objeto XML", null);
                try
                {
                    ProcesarMensaje(d, true, DateTime.Now);
                }
                catch (Exception ex)
                {
                    PGLog.LogError("Error procesando mensaje ethernet", ex);
                }
            }
            else
            {
                _Buffer.Append((char)b);
            }
        }

        /// <summary>
        /// Polling entry point. It handles the delayed disconnect incident and the UDP timeouts,
        /// then either reads data or connects depending on state. It ends with Worker unless a
        /// connect attempt has just failed.
        /// </summary>
        public override void Actualizar()
        {
            if (TiempoDesc != null)
            {
                // A reconnect does not clear TiempoDesc. So 60 seconds after each drop exactly one
                // incident is written for the parent terminal, even if the link came back in the
                // meantime.
                if ((DateTime.Now - TiempoDesc.Value).TotalSeconds > 60)
                {
                    using (BDDataContext dc = new BDDataContext())
                    {
                        // If no resource row matches _IDTerminalPadre, no incident is written, but
                        // TiempoDesc is still cleared below.
                        REC_Recurso term = dc.REC_Recursos.FirstOrDefault(x => x.ID == _IDTerminalPadre);
                        if (term != null)
                        {
                            dc.REC_CrearNuevaIncidencia(DateTime.Now, term.ID, -16, Resources.FServicio_Telefonia_Terminal + " " + term.Descripcion + ". " + Resources.LineaFenbenia_NSerie + " " + term.NSerie);
                            dc.SubmitChanges();
                        }
                        // Conectada already requires CONECTADO, so this only refreshes
                        // _UltimoMsgConexion, logs and republishes the state.
                        if (Conectada)
                        {
                            _EstadoConexion = EstadoConexion.CONECTADO;
                            ATControlLineas.IncluirInformacionControlPlaca(String.Format("({1}): Placa {0} pasa a estado CONECTADO 1", _IP, DateTime.Now), null);
                            _UltimoMsgConexion = DateTime.Now;
                            OnCambioEstado();
                        }
                        TiempoDesc = null;
                    }
                }
            }


            if (_EstadoConexion == EstadoConexion.BUSCAR_UDP || _EstadoConexion == EstadoConexion.SET_IP_UDP || _EstadoConexion == EstadoConexion.RESET_UDP)
            {
                // After 5 seconds in any UDP state, counted from _UltimoMsgConexion, the state
                // returns to NO_CONECTADO so the next call retries TCP. RESET_UDP has no other
                // exit.
                if ((DateTime.Now - _UltimoMsgConexion).TotalSeconds > 5)
                {
                    _EstadoConexion = EstadoConexion.NO_CONECTADO;
                    ATControlLineas.IncluirInformacionControlPlaca(String.Format("({1}): Placa {0} pasa a estado NO_CONECTADO desde algún estado UDP", _IP, DateTime.Now), null);
                    OnCambioEstado();
                }
            }
            if (_EstadoConexion == EstadoConexion.CONECTADO)
            {
                if (_Conexion != null && _Conexion.Connected)
                {
                    NetworkStream st = _Conexion.GetStream();
                    try
                    {
                        // Drains every byte available during this call, so a whole backlog is
                        // framed at once.
                        while (st.DataAvailable)
                        {
                            int ch = st.ReadByte();
                            // -1 means the peer closed the stream. The client is closed and
                            // nulled, TiempoDesc starts the incident timer, and the state returns
                            // to NO_CONECTADO.
                            if (ch == -1)
                            {
                                if (_Conexion != null)
                                {
                                    if (_Conexion.Connected) _Conexion.GetStream().Close();
                                    _Conexion.Close();
                                }
                                _Conexion = null;
                                TiempoDesc = DateTime.Now;
                                _EstadoConexion = EstadoConexion.NO_CONECTADO;
                                ATControlLineas.IncluirInformacionControlPlaca(String.Format("({1}): Placa {0} pasa a estado NO_CONECTADO por error en RX", _IP, DateTime.Now), null);

                                OnCambioEstado();

                                break;
                            }
                            OnByteEth((byte)ch);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A read or framing exception is handled like a remote close, including
                        // starting the incident timer.
                        if (_Conexion != null)
                        {
                            if (_Conexion.Connected) _Conexion.GetStream().Close();
                            _Conexion.Close();
                        }
                        TiempoDesc = DateTime.Now;

                        _Conexion = null;
                        _EstadoConexion = EstadoConexion.NO_CONECTADO;
                        ATControlLineas.IncluirInformacionControlPlaca(String.Format("({1}): Placa {0} pasa a estado NO_CONECTADO 1 por error en RX", _IP, DateTime.Now), null);

                        ATControlLineas.IncluirInformacionControlPlaca(ex.Message, null);
                        OnCambioEstado();
                    }
                }
            }
            else if (_EstadoConexion == EstadoConexion.NO_CONECTADO)
            {
                if (_AsyncConnect != null)
                {
                    // Nothing happens until the connect in flight completes.
                    if (_AsyncConnect.IsCompleted)
                    {
                        try
                        {
                            // EndConnect throws when the connect failed, which sends control to
                            // the UDP recovery path below.
                            _Conexion.EndConnect(_AsyncConnect);
                            _EstadoConexion = EstadoConexion.CONECTADO;
                            ATControlLineas.IncluirInformacionControlPlaca(String.Format("({1}): Placa {0} pasa a estado CONECTADO", _IP, DateTime.Now), null);
                            _TiempoPing = DateTime.Now;
                            // A new connection starts unencrypted.
                            _Encriptacion = null;
                        }
                        catch
                        {
                            // On a failed connect the client is discarded, the UDP window starts
                            // and UDP discovery for _Mac is requested. The early return skips
                            // Worker for this call.
                            if (_Conexion != null)
                            {
                                _Conexion.Close();
                                _Conexion = null;
                            }
                            _UltimoMsgConexion = DateTime.Now;
                            _ControlLineas.DiscoverUDP(_Mac);
                            _AsyncConnect = null;
                            return;
                        }
                        _AsyncConnect = null;
                        OnCambioEstado();
                    }
                }
                else
                {
                    try
                    {
                        // After a drop _Conexion is null, so a new TcpClient is created for this
                        // attempt.
                        if (_Conexion == null) _Conexion = new TcpClient();
                        // Non-blocking; later Actualizar calls poll its completion through
                        // IsCompleted.
                        _AsyncConnect = _Conexion.BeginConnect(_IP, _Puerto, null, this);
                    }
                    catch (Exception ex)
                    {
                        // If BeginConnect throws right away, everything is reset and the next call
                        // starts a new attempt. This path does not trigger UDP discovery.
                        _AsyncConnect = null;
                        if (_Conexion != null) _Conexion.Close();
                        _Conexion = null;
                        _EstadoConexion = EstadoConexion.NO_CONECTADO;
                        ATControlLineas.IncluirInformacionControlPlaca(String.Format("({1}): Placa {0} pasa a estado NO_CONECTADO 2", _IP, DateTime.Now), null);

                        ATControlLineas.IncluirInformacionControlPlaca(ex.Message, null);
                    }
                }
            }
            Worker();
        }

        /// <summary>
        /// Reference that a RespuestaConsultaTarjeta must match for OnEventoRecibido to act on it.
        /// </summary>
        protected Guid? _ConsultaEsperada = null;
        /// <summary>
        /// Reference that a RespuestaCodificacion or RespuestaAccionesPendientes must match; it is
        /// cleared once either one is handled.
        /// </summary>
        protected Guid? _EjecucionEsperada = null;
        /// <summary>
        /// Module number echoed as Modulo in replies. When it is null, a card-query reply takes the
        /// PREPARARCODIFICACIONONLINE path instead.
        /// </summary>
        protected int? _NodoEsperado = null;
        /// <summary>
        /// Time the next PONER_HORA is due. It stays null until the first connected Worker call
        /// schedules it.
        /// </summary>
        protected DateTime? _TiempoSiguientePuestaEnHora = null;
        protected Codificacion _CodificacionPendiente;

        /// <summary>
        /// Runs at the end of each Actualizar call that does not return early.
        /// </summary>
        private void Worker()
        {
            // The ping timer is reset even when not connected. A PING is therefore sent only when
            // a 10-second tick falls while the state is CONECTADO.
            if ((DateTime.Now - _TiempoPing).TotalSeconds > 10)
            {
                if (_EstadoConexion == EstadoConexion.CONECTADO)
                {
                    var mensaje = CrearMensaje("PING");
                    EnviarMensaje(mensaje);
                }
                _TiempoPing = DateTime.Now;
            }

            if (_EstadoConexion == EstadoConexion.CONECTADO)
            {
                if (_TiempoSiguientePuestaEnHora != null)
                {
                    if (_TiempoSiguientePuestaEnHora < DateTime.Now)
                    {
                        DateTime ahora = DateTime.Now;
                        // Hora is month, day, hour and minute as two digits each, then the
                        // four-digit year, a dot and two-digit seconds.
                        string fecha = ahora.Month.ToString("D2") + ahora.Day.ToString("D2") + ahora.Hour.ToString("D2") + ahora.Minute.ToString("D2") + ahora.Year.ToString("D4") + "." + ahora.Second.ToString("D2");
                        var ponerHora = CrearMensaje("PONER_HORA");
                        SetParamStr(ponerHora, "Hora", fecha);
                        // HoraTime is Unix epoch seconds taken from UTC. ToString() formats it
                        // with the current culture, so it may carry a fractional part with that
                        // culture's decimal separator.
                        SetParamStr(ponerHora, "HoraTime", (DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc))).TotalSeconds.ToString());
                        SetParamStr(ponerHora, "ZonaHoraria", TimeZoneInfo.Local.Id);
                        EnviarMensaje(ponerHora);
                        Random rnd = new Random();
                        // The next sync is one hour plus 0 to 118 seconds in even steps, because
                        // rnd.Next(60) returns 0 to 59 and the result is doubled.
                        _TiempoSiguientePuestaEnHora = DateTime.Now.AddHours(1).AddSeconds(2 * rnd.Next(60));
                    }
                }
                else
                {
                    // The first connected call only schedules a sync, so no PONER_HORA goes out
                    // until that time arrives. The schedule is kept across reconnects.
                    Random rnd = new Random();
                    _TiempoSiguientePuestaEnHora = DateTime.Now.AddHours(1).AddSeconds(2 * rnd.Next(60));
                }
            }
        }


        public override List<int> ListaTiposConocidos
        {
            get
            {
                return _ListaTerminalesFenbenia;
            }
        }

        /// <summary>
        /// Stores address and identity data. id must match a REC_Recurso row; otherwise recu is
        /// null and reading IDTipoRecurso throws. The firmware version is taken only when the
        /// stored configuration is an NX0015 one.
        /// </summary>
        public override void SetParams(string ip, string mac, int id, int idTerminalPadre, string extensionSIP, CultureInfo idioma, string mascara, string gateway)
        {
            _IP = ip;
            _Mascara = mascara;
            _Gateway = gateway;
            _Mac = mac;
            _ID = id;
            _IDTerminalPadre = idTerminalPadre;
            _ExtensionPadre = extensionSIP;
            _Idioma = idioma;
            using (BDDataContext dc = new BDDataContext())
            {
                REC_Recurso recu = dc.REC_Recursos.FirstOrDefault(x => x.ID == id);
                _TipoRecurso = recu.IDTipoRecurso;
                PAComun.ConfiguracionRecursosXML.NX0015 conf = recu.LeerConfiguracion() as PAComun.ConfiguracionRecursosXML.NX0015;
                if (conf != null)
                {
                    _VersionFirmware = conf.VersionFW;
                }
            }
        }

        /// <summary>
        /// Returns an empty string for null or empty input, otherwise at most the first longitudMax
        /// characters.
        /// </summary>
        private string GetSubstring(string texto, int longitudMax)
        {
            if (String.IsNullOrEmpty(texto))
                return "";
            if (texto.Length > longitudMax)
                return texto.Substring(0, longitudMax);
            return texto;
        }

        /// <summary>
        /// Fills in missing long, medium and short forms of a label. Example: largo "Front door
        /// contact sensor" (25 chars) with empty medio and corto gives corto "Front do" (8 chars)
        /// and medio "Front door contact s" (20 chars). With corto "FD" and medio empty, medio
        /// becomes "FD". With corto empty and medio "Door", corto becomes "Door" without
        /// truncation.
        /// </summary>
        private void ControlTextos(string largoPorDefecto, ref string largo, ref string medio, ref string corto)
        {
            bool hayCorto = true;
            // Only largo takes the default; medio and corto are derived from it.
            if (String.IsNullOrEmpty(largo))
                largo = largoPorDefecto;
            if (String.IsNullOrEmpty(corto))
            {
                hayCorto = false;
                corto = medio;
                if (String.IsNullOrEmpty(corto))
                    corto = GetSubstring(largo, 8);
            }
            if (String.IsNullOrEmpty(medio))
            {
                if (hayCorto)
                    medio = corto;
                else
                    medio = GetSubstring(largo, 20);
            }
        }

        /// <summary>
        /// Each branch acts only when the event's Referencia equals the matching expected-ID field.
        /// Unmatched events, and event types not listed here, are ignored.
        /// </summary>
        public override void OnEventoRecibido(PGEvento evento)
        {
            if (evento is AlarmaCreada)
            {
                AlarmaCreada alarma = evento as AlarmaCreada;
                // _IDAlarmaEsperada is not cleared, so a second AlarmaCreada with the same
                // reference would be answered again.
                if (_IDAlarmaEsperada != null && _IDAlarmaEsperada == alarma.Referencia)
                {
                    var rs = CrearMensaje("RESPUESTA_ALARMA");
                    SetParamInt(rs, "Resultado", alarma.Resultado ? 1 : 0);
                    // IDAviso must have a value here; .Value throws on null.
                    SetParamInt(rs, "IDAlarma", alarma.IDAviso.Value);
                    SetParamStr(rs, "IDAlarmaInterno", alarma.GuidAlarma);
                    string texto = alarma.Texto;
                    string textoMedio = alarma.TextoMedio;
                    string textoCorto = alarma.TextoCorto;
                    string nombreOrigen = alarma.NombreOrigen;
                    string nombreOrigenMedio = alarma.NombreOrigenMedio;
                    string nombreOrigenCorto = alarma.NombreOrigenCorto;
                    string zona = alarma.Zona;
                    string zonaMedio = alarma.ZonaMedio;
                    string zonaCorto = alarma.ZonaCorto;
                    ControlTextos("Desconocido", ref zona, ref zonaMedio, ref zonaCorto);
                    ControlTextos("Desconocido", ref texto, ref textoMedio, ref textoCorto);
                    ControlTextos("Desconocido", ref nombreOrigen, ref nombreOrigenMedio, ref nombreOrigenCorto);
                    // Each label is encoded with code page 1251 and passed as bytes to
                    // SetParamStrBase64.
                    SetParamStrBase64(rs, "Nombre", Encoding.GetEncoding(1251).GetBytes(texto));
                    SetParamStrBase64(rs, "NombreMedio", Encoding.GetEncoding(1251).GetBytes(textoMedio));
                    SetParamStrBase64(rs, "NombreCorto", Encoding.GetEncoding(1251).GetBytes(textoCorto));
                    SetParamStrBase64(rs, "NombreOrigen", Encoding.GetEncoding(1251).GetBytes(nombreOrigen));
                    SetParamStrBase64(rs, "NombreOrigenMedio", Encoding.GetEncoding(1251).GetBytes(nombreOrigenMedio));
                    SetParamStrBase64(rs, "NombreOrigenCorto", Encoding.GetEncoding(1251).GetBytes(nombreOrigenCorto));
                    SetParamStrBase64(rs, "Zona", Encoding.GetEncoding(1251).GetBytes(zona));
                    SetParamStrBase64(rs, "ZonaMedio", Encoding.GetEncoding(1251).GetBytes(zonaMedio));
                    SetParamStrBase64(rs, "ZonaCorto", Encoding.GetEncoding(1251).GetBytes(zonaCorto));
                    if (alarma.Aviso != null && alarma.Aviso.Referencia != null)
                    {
                        // Only actor types 1 and 2 are looked up as persons. The full name is cut
                        // to 20 characters, and Usuario is left out when no person is found.
                        if (alarma.Aviso.Referencia.IDTipoActor == 1 || alarma.Aviso.Referencia.IDTipoActor == 2)
                        {
                            using (BDDataContext dc = new BDDataContext())
                            {
                                var persona = dc.PAC_Personas.FirstOrDefault(x => x.ID == alarma.Aviso.Referencia.ID);
                                var who = persona != null ? persona.NombreCompleto : null;
                                if (who != null)
                                {
                                    if (who.Length > 20)
                                        who = who.Substring(0, 20);
                                    SetParamStrBase64(rs, "Usuario", Encoding.GetEncoding(1251).GetBytes(who));
                                }
                            }
                        }
                    }
                    EnviarMensaje(rs);
                    return;
                }
            }
            else if (evento is RespuestaConsultaTarjeta)
            {
                RespuestaConsultaTarjeta respuesta = evento as RespuestaConsultaTarjeta;
                if (_ConsultaEsperada != null && _ConsultaEsperada == respuesta.Referencia)
                {
                    // When a module is waiting, the card query is answered directly to that
                    // module, and both _ConsultaEsperada and _NodoEsperado are cleared.
                    if (_NodoEsperado != null)
                    {
                        _ConsultaEsperada = null;
                        var msg = CrearMensaje("RESPUESTAACCIONTARJETA");
                        SetParamInt(msg, "Modulo", _NodoEsperado.Value);
                        SetParamInt(msg, "Accion", (int)respuesta.Resultado);
                        if (respuesta.IDAviso != null)
                        {
                            SetParamInt(msg, "ID", respuesta.IDAviso.Value);
                            // For a ZONA result the name is "T:" plus the zone name, or a fallback
                            // resource text when the zone is missing. It is cut to 20 characters
                            // and sent both plain and as base64 of code page 1251.
                            if (respuesta.Resultado == RespuestaConsultaTarjeta.ResultadoConsulta.ZONA)
                            {
                                using (BDDataContext dc = new BDDataContext())
                                {
                                    PLA_Zona zona = dc.PLA_Zonas.FirstOrDefault(x => x.ID == respuesta.IDZona);
                                    string texto = "T:";
                                    if (zona != null)
                                    {
                                        texto += zona.Nombre;
                                    }
                                    else
                                        texto += Resources.LineaFenbenia_PruebaDesconocida;
                                    if (texto.Length > 20)
                                        texto = texto.Substring(0, 20);
                                    SetParamStr(msg, "Nombre", texto);
                                    SetParamStrBase64(msg, "Nombre64", Encoding.GetEncoding(1251).GetBytes(texto));
                                }
                            }
                            else
                            {
                                // Texto must not be null here; it is cut to 20 characters.
                                string nombre = respuesta.Texto;
                                if (nombre.Length > 20)
                                    nombre = nombre.Substring(0, 20);
                                SetParamStr(msg, "Nombre", nombre);
                                SetParamStrBase64(msg, "Nombre64", Encoding.GetEncoding(1251).GetBytes(nombre));
                            }
                        }
                        EnviarMensaje(msg);
                        _NodoEsperado = null;
                        return;
                    }
                    else if (respuesta.Resultado == RespuestaConsultaTarjeta.ResultadoConsulta.PERSONA || respuesta.Resultado == RespuestaConsultaTarjeta.ResultadoConsulta.ZONA)
                    {
                        var msg = CrearMensaje("PREPARARCODIFICACIONONLINE");
                        SetParamInt(msg, "IDAviso", respuesta.IDAviso.Value);
                        SetParamInt(msg, "IDZona", respuesta.IDZona.Value);
                        SetParamInt(msg, "IDPersona", respuesta.IDPersona ?? 0);
                        SetParamInt(msg, "TiempoCodificacion", _ControlLineas.Servicio.MiConfiguracion.SegundosCodificacionTarjeta);
                        EnviarMensaje(msg);
                        return;
                    }
                }
            }
            else if (evento is RespuestaCodificacion)
            {
                RespuestaCodificacion codificacion = evento as RespuestaCodificacion;
                if (_EjecucionEsperada != null && _EjecucionEsperada == codificacion.Referencia)
                {
                    if (_NodoEsperado != null)
                    {
                        var msg = CrearMensaje("RESULTADOCODIFICACION");
                        SetParamInt(msg, "Modulo", _NodoEsperado.Value);
                        SetParamInt(msg, "Resultado", (int)(codificacion.Resultado));
                        EnviarMensaje(msg);
                        _NodoEsperado = null;
                    }
                    // Cleared whether or not a module was waiting, so any later response with the
                    // same reference is ignored.
                    _EjecucionEsperada = null;
                    return;
                }
            }
            else if (evento is RespuestaAccionesPendientes)
            {
                RespuestaAccionesPendientes respuesta = evento as RespuestaAccionesPendientes;
                if (_EjecucionEsperada != null && _EjecucionEsperada == respuesta.Referencia)
                {
                    if (_NodoEsperado != null)
                    {
                        using (BDDataContext dc = new BDDataContext())
                        {
                            var msg = CrearMensaje("PENDIENTES");
                            SetParamInt(msg, "Modulo", _NodoEsperado.Value);
                            var pend = respuesta.AccionesPendientes;
                            // At most 9 pending actions are sent. For example, 12 pending gives
                            // NumPendientes 9 with fields ID_0 to ID_8, Tipo_0 to Tipo_8 and
                            // Nombre_0 to Nombre_8.
                            if (pend.Count > 9)
                            {
                                pend = pend.Take(9).ToList();
                            }
                            List<CodificacionPendiente> pendientes = new List<CodificacionPendiente>();
                            foreach (var p in pend)
                            {
                                CodificacionPendiente tmp = new CodificacionPendiente();
                                tmp.ID = (uint)p.IDAviso;
                                // Use notices are type 0 and show their own text. Any other notice
                                // is type 1 and shows "T:" plus the zone name. Both are cut to 18
                                // characters and encoded with code page 1251.
                                if (p.Tipo == PAComun.SistemaAvisos.SATipoAviso.AVISO_USO)
                                {
                                    tmp.Tipo = 0;
                                    // The truncation is written back into the event's own item, so
                                    // its Texto is changed.
                                    if (p.Texto.Length > 18)
                                        p.Texto = p.Texto.Substring(0, 18);
                                    tmp.Nombre = Encoding.GetEncoding(1251).GetBytes(p.Texto);
                                }
                                else
                                {
                                    tmp.Tipo = 1;
                                    PLA_Zona zona = dc.PLA_Zonas.FirstOrDefault(x => x.ID == p.IDZona);
                                    string texto = "T:";
                                    if (zona != null)
                                    {
                                        texto += zona.Nombre;
                                    }
                                    else
                                        texto += Resources.LineaFenbenia_PruebaDesconocida;
                                    if (texto.Length > 18)
                                        texto = texto.Substring(0, 18);
                                    tmp.Nombre = Encoding.GetEncoding(1251).GetBytes(texto);
                                }
                                pendientes.Add(tmp);
                            }

                            SetParamInt(msg, "NumPendientes", pendientes.Count);
                            for (int i = 0; i < pendientes.Count; i++)
                            {
                                SetParamInt(msg, "ID_" + i, (int)(pendientes[i].ID));
                                SetParamInt(msg, "Tipo_" + i, pendientes[i].Tipo);
                                SetParamStrBase64(msg, "Nombre_" + i, pendientes[i].Nombre);
                            }
                            EnviarMensaje(msg);
                        }
                    }
                    _EjecucionEsperada = null;
                    return;
                }
            }
        }

        /// <summary>
        /// Publishes an ATEvento_ActualizarEstadoIP carrying this line's ID through the service's
        /// server.
        /// </summary>
        private void OnCambioEstado()
        {
            var ev = new ATEvento_ActualizarEstadoIP();
            ev.IDLinea = ID;
            _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, ev);
        }

        /// <summary>
        /// Handles UDP replies during recovery. While the state is BUSCAR_UDP or NO_CONECTADO, the
        /// ASCII text in bytes 16 to 31, trimmed of spaces and NULs, is compared with _IP; b must
        /// hold at least 32 bytes. A mismatch sends the configured IP, mask and gateway and moves
        /// to SET_IP_UDP, while a match changes nothing. In SET_IP_UDP any frame requests a reset
        /// and moves to RESET_UDP.
        /// </summary>
        public override void OnTramaUDP(byte[] b)
        {
            if (_EstadoConexion == EstadoConexion.BUSCAR_UDP || _EstadoConexion == EstadoConexion.NO_CONECTADO)
            {
                if (Encoding.ASCII.GetString(b, 16, 16).Trim(new char[] { ' ', '\0' }) != _IP)
                {
                    _ControlLineas.SetIPUDP(_Mac, _IP, _Mascara, _Gateway);
                    _EstadoConexion = EstadoConexion.SET_IP_UDP;
                    OnCambioEstado();
                    return;
                }
            }
            else if (_EstadoConexion == EstadoConexion.SET_IP_UDP)
            {
                _ControlLineas.ResetUDP(_Mac);
                _EstadoConexion = EstadoConexion.RESET_UDP;
                OnCambioEstado();
            }
        }

        /// <summary>
        /// When a call line connects, the board first receives ACEPTAR_ALARMA with the line's
        /// associated notice ID. The ID is -1 when the line has none or is of another type, and
        /// LineaVozNX0015 lines also send the internal alarm GUID when it is present.
        /// </summary>
        public override void OnConexion(ATLinea linea)
        {
            var mensaje = CrearMensaje("ACEPTAR_ALARMA");
            if (linea is Drivers_Lineas.LineaVozNX0015)
            {
                SetParamInt(mensaje, "IDAlarma", (linea as Drivers_Lineas.LineaVozNX0015).DarIDAvisoAsociado() ?? -1);
                string guidAlarma = (linea as Drivers_Lineas.LineaVozNX0015).DarGuidAlarma();
                if (!String.IsNullOrEmpty(guidAlarma))
                    SetParamStr(mensaje, "IDAlarmaInterno", guidAlarma);
            }
            else if (linea is Drivers_Lineas.LineaLlamar)
                SetParamInt(mensaje, "IDAlarma", (linea as Drivers_Lineas.LineaLlamar).DarIDAvisoAsociado() ?? -1);
            else
                SetParamInt(mensaje, "IDAlarma", -1);
            EnviarMensaje(mensaje);

            // ABRIR_CANAL is always sent right after ACEPTAR_ALARMA, in that order.
            mensaje = CrearMensaje("ABRIR_CANAL");
            EnviarMensaje(mensaje);

        }
    }
}
