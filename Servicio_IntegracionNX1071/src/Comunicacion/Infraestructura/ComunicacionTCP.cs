/*
 * Keeps a framed, encrypted TCP link to one console on a dedicated polling thread. The thread
 * follows the shared connection state. While NO_CONECTADO it starts or completes an asynchronous
 * connect. While CONECTADO it feeds incoming bytes to OnByteEth, which cuts frames between bytes 2
 * and 3, decrypts them, parses the XML and raises OnMensajeRecibido. On every pass Worker sends
 * pings and drops a silent link. Any error closes the link through CerrarConexion, which also
 * discards the key and returns the state to NO_CONECTADO, so the next pass reconnects. Callers
 * must run SetCommInfo before Connect and supply a key through SetCryptoKey after each connection
 * before anything can be sent.
 */
using System;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using Servicio_IntegracionNX1071.Comunicacion.Dominio;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using Servicio_IntegracionNX1071.Shared;
using Servicio_IntegracionNX1071.Shared.Loggers;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Enum;
using System.Xml;
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Recibidos;
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar;

namespace Servicio_IntegracionNX1071.Comunicacion.Infraestructura
{ 

    class ComunicacionTCP : IDisposable
    {
        InterfacesServicio _InterfaceServicios;
        /// <summary>
        /// Seconds without any received message, ping replies included, after which Worker drops
        /// the connection.
        /// </summary>
        private const int MAX_TIEMPO_SIN_MENSAJE_RECIBIDO = 30;
        /// <summary>
        /// Used twice: as the seconds between pings in Worker and as the millisecond pause between
        /// passes of the receive loop.
        /// </summary>
        private const int TIEMPO_PING = 10;

        public delegate void MensajeRecibidoHandler(MensajeRecibido mensaje);
        /// <summary>
        /// Raised on the receive thread once per complete frame, after decryption and XML parsing.
        /// </summary>
        public event MensajeRecibidoHandler OnMensajeRecibido;
        TcpClient _ClienteTCP;

        IEstadoConexionConsola _IEstadoTerminal;
        private ILoggerEventos _LogEventos { get => _InterfaceServicios.LogEventos; }
        string _DireccionIP = "";
        string _DireccionMAC = "";
        DateTime _UltimoPingEnviado = DateTime.Now;
        /// <summary>
        /// OnCambioEstado resets this and the ping time when a connection is made, so a new link
        /// gets the full 30 s before it times out.
        /// </summary>
        DateTime? _UltimoMensajeRecibido = DateTime.Now;
        /// <summary>
        /// Default until SetCommInfo supplies the configured port.
        /// </summary>
        int _PuertoTCP = 6661;
        Thread _ThreadComunicacionTCP = null;
        /// <summary>
        /// Pending BeginConnect result; null means no attempt is in progress, so the next
        /// NO_CONECTADO pass starts one.
        /// </summary>
        IAsyncResult _AsyncConnect = null;
        /// <summary>
        /// Set by Disconnect to end the loop in ThreadComunicacionTCP.
        /// </summary>
        bool _FinalizarEscuchaTCP = false;
        /// <summary>
        /// Collects the characters of the frame between byte 2 and byte 3.
        /// </summary>
        StringBuilder _Buffer = new StringBuilder();
        IEncriptacion _Encriptador = null;

        public ComunicacionTCP(InterfacesServicio interfaceServicios, IEstadoConexionConsola estado, IEncriptacion encriptador)
        {
            _InterfaceServicios = interfaceServicios;
            _IEstadoTerminal = estado;
            _Encriptador = encriptador;
        }

        public void SetCommInfo(int puerto, Consolas.Dominio.Consola consola)
        {
            _PuertoTCP = puerto;
            _DireccionIP = consola.DireccionIP;
            _DireccionMAC = consola.DireccionMAC;
        }
        public void SetCryptoKey(string key)
        {
            _Encriptador.Inicializar(key);
        }
        /// <summary>
        /// Only starts the thread; the actual connect happens in ThreadComunicacionTCP once the
        /// shared state is NO_CONECTADO.
        /// </summary>
        public void Connect()
        {
            _ClienteTCP = new TcpClient();
            _FinalizarEscuchaTCP = false;
            _LogEventos.MensajeInformacion(_DireccionIP, _DireccionMAC, "Iniciando proceso de conexión a la consola", "0x000020");
            _ThreadComunicacionTCP = new Thread(new ThreadStart(ThreadComunicacionTCP));
            _ThreadComunicacionTCP.Start();
        }

        /// <summary>
        /// Requires Connect to have run, since it joins the thread Connect started. The thread gets
        /// up to 1000 ms to see the flag and leave its loop before it is aborted. CerrarConexion
        /// then runs even if the thread already closed the link.
        /// </summary>
        public void Disconnect()
        {
            _FinalizarEscuchaTCP = true;
            if (!_ThreadComunicacionTCP.Join(1000))
                _ThreadComunicacionTCP.Abort();
            CerrarConexion();
        }

        /// <summary>
        /// Each string in the message goes out as its own frame: byte 2, the encrypted text as
        /// Base64 ASCII, then byte 3. This is the framing OnByteEth expects on receive.
        /// </summary>
        public void EnviarMensaje(MensajeAEnviar mensajeEnviar)
        {
            bool mostrarMensaje = true;
            if (mensajeEnviar is MensajePingEnviar)
            {
                // The ping time is stamped before sending, so Worker waits another TIEMPO_PING
                // seconds even if this send is dropped or fails.
                _UltimoPingEnviado = DateTime.Now;
                // With MostrarMensajesPING off, MostrarMensajePingEnLog(false, true) is false and
                // the ping is not logged; other messages are always logged.
                if (!MostrarMensajePingEnLog(_InterfaceServicios.GetConfiguracionServicio.MostrarMensajesPING, true))
                    mostrarMensaje = false;
            }

            // Serializes writes from Worker's pings on the receive thread with sends from other
            // callers, so frames do not interleave.
            lock (this)
            {
                try
                {
                    if(_ClienteTCP.Connected)
                    {
                        foreach (string texto in mensajeEnviar.Mensaje)
                        {
                            // Relabels the text as utf-8, the encoding EncriptarMensaje uses to
                            // turn it into bytes.
                            string textoAEnviar = texto.Replace("utf-16", "utf-8");
                            if (mostrarMensaje )
                                _LogEventos.MensajeDebug(_DireccionIP, _DireccionMAC, "Enviando mensaje: " + textoAEnviar, "0x000026"); 
                            NetworkStream stream = _ClienteTCP.GetStream();
                            try
                            {
                                // The encryptor is cleared on every connect and close. Until
                                // SetCryptoKey is called after a connection, every send, pings
                                // included, takes the else branch and is only logged.
                                if (_Encriptador.EstaInicializado)
                                {
                                    stream.WriteByte(2);
                                    byte[] msgEncriptado = _Encriptador.EncriptarMensaje(textoAEnviar);
                                    stream.Write(msgEncriptado, 0, msgEncriptado.Length);
                                    stream.WriteByte(3);
                                }
                                else
                                {
                                    _LogEventos.MensajeError(_DireccionIP, _DireccionMAC, "No se puede enviar el mensaje. No se ha recibido la información necesaria de la consola", "0x000027"); 
                                }
                            }
                            catch (Exception ex1)
                            {
                                _LogEventos.MensajeExcepcion(_DireccionIP, _DireccionMAC, "ERROR enviando mensaje a la consola con IP " + _DireccionIP + ". Mensaje: " + textoAEnviar, "0x0000028", ex1); 
                                // A write failure closes the link and drops the remaining texts of
                                // this message; the receive loop reconnects on its next pass.
                                CerrarConexion();
                                return;
                            }
                        }

                    }
                }
                catch (Exception ex)
                {
                    // Any other failure, including a missing client, is logged under its own code
                    // and also closes the link.
                    _LogEventos.MensajeExcepcion(_DireccionIP, _DireccionMAC, "Error enviando mensaje a la consola con IP " + _DireccionIP, "0x0000029", ex);
                    CerrarConexion();
                    return;
                }
            }
        }
        private void OnCambioEstado(EstadoConexion nuevoEstado)
        {
            _IEstadoTerminal.SetEstadoConsola(nuevoEstado);
            if (nuevoEstado == EstadoConexion.CONECTADO)
            {
                // A fresh connection restarts both timers, so Worker neither times out nor pings
                // at once.
                _UltimoMensajeRecibido = _UltimoPingEnviado = DateTime.Now;
            }
        }
       
        /// <summary>
        /// Leaves the object ready for a new attempt: the client and pending connect are cleared,
        /// the key is discarded and the state becomes NO_CONECTADO. That state makes the receive
        /// loop start a new BeginConnect on its next pass, unless Disconnect has set the stop flag.
        /// </summary>
        private void CerrarConexion()
        {
            if (_ClienteTCP != null)
            {
                if (_ClienteTCP.Connected)
                    _ClienteTCP.GetStream().Close();
                _ClienteTCP.Close();
                _ClienteTCP.Dispose();
            }

            _ClienteTCP = null;
            _AsyncConnect = null;
            // From here on, sends are refused until a new key arrives through SetCryptoKey.
            _Encriptador.Finalizar();

            OnCambioEstado(EstadoConexion.NO_CONECTADO);
            _LogEventos.MensajeInformacion(_DireccionIP, _DireccionMAC, "Cerrando la conexión con la consola", "0x000021"); 
        }

        /// <summary>
        /// Polling loop driven by the shared state. When CONECTADO it drains all bytes already
        /// available into OnByteEth. When NO_CONECTADO it starts or completes an asynchronous
        /// connect. Any other state, such as BUSCAR_UDP, only idles.
        /// </summary>
        private void ThreadComunicacionTCP()
        {
            while (!_FinalizarEscuchaTCP)
            {
                if (_IEstadoTerminal.GetEstadoConsola() == EstadoConexion.CONECTADO)
                {
                    if (_ClienteTCP != null)
                    {
                        if (_ClienteTCP.Connected)
                        {
                            NetworkStream stream = _ClienteTCP.GetStream();
                            try
                            {
                                while (stream.DataAvailable)
                                {
                                    // ReadByte returns -1 when the peer has closed the stream,
                                    // which ends the connection.
                                    int readByte = stream.ReadByte();
                                    if (readByte != -1)
                                    {
                                        OnByteEth((byte)readByte);
                                    }
                                    else
                                    {
                                        CerrarConexion();
                                        break;
                                    }
                                }
                            }
                            catch (Exception ex2)
                            {
                                // This also catches failures thrown from OnByteEth, such as bad
                                // Base64 or XML, so a malformed frame closes the connection.
                                _LogEventos.MensajeExcepcion(_DireccionIP, _DireccionMAC, "Error recibiendo mensaje TCP de la consola", "0x001000",ex2); 
                                CerrarConexion();
                            }

                        }
                    }
                }
                else if (_IEstadoTerminal.GetEstadoConsola() == EstadoConexion.NO_CONECTADO)
                {
                    // One attempt at a time: a pending BeginConnect is only checked for
                    // completion, never restarted.
                    if (_AsyncConnect != null)
                    {
                        if (_AsyncConnect.IsCompleted)
                        {
                            try
                            {
                                // EndConnect throws if the attempt failed, which skips the state
                                // change below.
                                _ClienteTCP.EndConnect(_AsyncConnect);
                                OnCambioEstado(EstadoConexion.CONECTADO);
                                _Encriptador.Finalizar(); 
                                //cuando el cliente se conecta es mandatorio esperar a que el servidor mande la clave de cifrado
                                //antes de mandar ningún otro mensaje
                                _LogEventos.MensajeAtencion(_DireccionIP, _DireccionMAC, "Conexión establecida con la consola", "0x000022"); 
                            }

                            catch (Exception)
                            {
                                if (_ClienteTCP != null)
                                {
                                    // On failure the client is discarded; with _AsyncConnect
                                    // cleared below, the next pass builds a new TcpClient and
                                    // tries again.
                                    _ClienteTCP.Close();
                                    _ClienteTCP.Dispose();
                                }
                                _ClienteTCP = null;
                            }
                            _AsyncConnect = null;
                        }
                    }
                    else
                    {
                        try
                        {
                            if (_ClienteTCP == null)
                                _ClienteTCP = new TcpClient();
                            _AsyncConnect = _ClienteTCP.BeginConnect(_DireccionIP, _PuertoTCP, null, this);
                        }
                        catch (Exception)//excepción de tiempo de espera
                        {
                            // Returns to a clean NO_CONECTADO so the next pass retries.
                            _AsyncConnect = null;
                            CerrarConexion();
                        }
                    }

                }
                // Runs whatever the state, but Worker only acts when connected.
                Worker();
                Thread.Sleep(TIEMPO_PING);
            }
        }

        /// <summary>
        /// Example: the last message and the last ping both at 0 s. The first pass after 10 s sends
        /// a ping. If nothing at all arrives, the first pass after 30 s logs 0x000024 and closes
        /// the link.
        /// </summary>
        private void Worker()
        {
            if (_IEstadoTerminal.GetEstadoConsola() == EstadoConexion.CONECTADO)
            {
                if ((DateTime.Now - _UltimoMensajeRecibido.Value).TotalSeconds > MAX_TIEMPO_SIN_MENSAJE_RECIBIDO)
                {
                    _LogEventos.MensajeError(_DireccionIP, _DireccionMAC, "Desconectando la consola por timeout", "0x000024"); 
                    CerrarConexion();
                }
                else if ((DateTime.Now - _UltimoPingEnviado).TotalSeconds > TIEMPO_PING)
                {
                    MensajePingEnviar ping = new MensajePingEnviar();
                    EnviarMensaje(ping);
                }
            }
        }
        /// <summary>
        /// Byte 2 starts a frame and discards anything buffered, so bytes that arrived before it
        /// are lost. Byte 3 ends the frame. Every other byte is appended as a char.
        /// </summary>
        private void OnByteEth(byte dato)
        {
           
            if (dato == 2)
            {
                _Buffer = new StringBuilder();
            }
            else if (dato == 3)
            {
                string mensaje;
                if (_Encriptador.EstaInicializado)
                {
                    string encriptado = _Buffer.ToString();
                    byte[] bytesDesencriptados = Convert.FromBase64String(encriptado);
                    // The buffered Base64 text is decoded and decrypted. The result still carries
                    // the trailing \0 and zero fill, which the TrimEnd below strips.
                    string sdesencriptado = _Encriptador.DesencriptarMensaje(bytesDesencriptados);
                    _Buffer = new StringBuilder(sdesencriptado); 
                }
                else
                {
                    // Unencrypted frames are turned into UTF-8 bytes and read back with the system
                    // default encoding.
                    byte[] bytes = Encoding.UTF8.GetBytes(_Buffer.ToString());
                    _Buffer = new StringBuilder(Encoding.Default.GetString(bytes));
                }

                // Removes the \0 terminator and the zero fill left by the cipher's Zeros padding.
                mensaje = _Buffer.ToString().TrimEnd('\0');
                XmlDocument xdoc = new XmlDocument();
                // With no resolver, external references in the received XML are not fetched.
                xdoc.XmlResolver = null;
                // Malformed XML throws out of OnByteEth, and the receive loop's handler turns that
                // into a disconnect.
                xdoc.LoadXml(mensaje);
                var mensajeRecibido = MensajeRecibido.CrearMensaje(xdoc);

                if (MostrarMensajePingEnLog(_InterfaceServicios.GetConfiguracionServicio.MostrarMensajesPING, mensajeRecibido is MensajePingRecibido))
                    _LogEventos.MensajeDebug(_DireccionIP, _DireccionMAC, "Recibido mensaje: " + mensaje, "0x000025"); 
                // Any message, ping replies included, resets the timeout in Worker.
                _UltimoMensajeRecibido = DateTime.Now;

                OnMensajeRecibido?.Invoke(mensajeRecibido);
            }
            else
                _Buffer.Append((char)dato);
        }

        /// <summary>
        /// False only for a ping when ping logging is off.
        /// </summary>
        private bool MostrarMensajePingEnLog(bool mostrarMensajesPing, bool esMensajePing)
        {
            return mostrarMensajesPing || !esMensajePing;
        }
        /// <summary>
        /// Releases only the client; the thread is stopped by Disconnect, which ComunicacionConsola
        /// calls first.
        /// </summary>
        public void Dispose()
        {
            if (_ClienteTCP != null)
                _ClienteTCP.Dispose();
            _ClienteTCP = null;
        }
    }
}
