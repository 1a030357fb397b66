/*
 * Manages one client TCP connection to a device, driven by polling rather than callbacks.
 * IniciarConexion starts an asynchronous connect and sets EstadoConexion to Conectando; the caller
 * then polls ComprobarEstadoConexion, which finishes the connect and sets Conectado. While
 * connected, the caller polls Recibir to take complete '<'...'>' framed messages out of a pending
 * text buffer, and ComprobarPing to enforce an inactivity limit and send a periodic "<TU>"
 * keep-alive. Both timers rely on _UltimaRecepcionPing and _UltimaEmisionPing, which are reset
 * whenever a connection completes. Any received bytes count as activity.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Data;
using System.Text;
using PAComun;

namespace Servicio_IntegracionMatrix
{
    // Clase para la gestion de sockets TCP en la parte Cliente
    class ClienteTCP
    {
        private int _identificador;
        private string _DireccionIP;
        private int _PuertoTCP;
        /// <summary>
        /// A value of 0 turns off keep-alive sending in ComprobarPing.
        /// </summary>
        private int _SegundosEmisionPing = 10;  // Periodo en segundos de emision de un paquete Ping
        /// <summary>
        /// A value of 0 turns off the inactivity check. Otherwise it is measured from the last time
        /// Recibir actually read bytes.
        /// </summary>
        private int _SegundosInactividad = 30;  // Periodo en segundos maximo para que entre ese tiempo se haya recibido informacion del concentrador,
        private DateTime _UltimaEmisionPing = DateTime.UtcNow;
        private DateTime _UltimaRecepcionPing = DateTime.UtcNow;
        private char _CaracterInicioRecepcion = '<';
        private char _CaracterFinRecepcion = '>';
        public string DireccionMAC;
        /// <summary>
        /// Holds received text that has not yet been returned as a complete frame. Between calls it
        /// is empty or begins with '&lt;' as a partial frame.
        /// </summary>
        private string _RecepcionPendiente;
        private Socket _Conexion = null;

        private bool _Procesado = false;

        /// <summary>
        /// Set by IniciarConexion. Null means no connect has been started, so
        /// ComprobarEstadoConexion starts one.
        /// </summary>
        public IAsyncResult _AsyncConnect = null; // Utilizado para ver si se ha realizado correctamente la conexion
        public TipoEstadoConexion EstadoConexion = TipoEstadoConexion.SinConexion;

        public string DireccionIP
        {
            get => _DireccionIP;
            set
            {
                _DireccionIP = value;
            }
        }

        public int PuertoTCP
        {
            get => _PuertoTCP;
            set {
                _PuertoTCP = value;
            }
        }

        public int Identificador { get => _identificador; set => _identificador = value; }

        public bool Procesado { get => _Procesado; set => _Procesado = value; }

        public enum TipoEstadoConexion
        {
            SinConexion,
            Conectando,
            Conectado
        }

        public ClienteTCP()
        {
            _RecepcionPendiente = "";
            _Conexion = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            EstadoConexion = TipoEstadoConexion.SinConexion;
        }

        /// <summary>
        /// Connects synchronously and resets both timers first. Any exception is printed and turned
        /// into false. EstadoConexion is left unchanged.
        /// </summary>
        private bool Conectar(String direccionIP, int puertoTCP)
        {
            _UltimaRecepcionPing = DateTime.UtcNow;
            _UltimaEmisionPing = DateTime.UtcNow;
            DireccionIP = direccionIP;
            PuertoTCP = puertoTCP;

            if (_Conexion.Connected)
            {
                _Conexion.Close();
            }

            try
            {
                _Conexion = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                _Conexion.Connect(direccionIP, puertoTCP);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
            return true;
        }

        public void Enviar(int tamBuffer, byte[] buffer)
        {
            SocketFlags flags;
            flags = SocketFlags.None;
            _Conexion.Send(buffer, tamBuffer, flags);
        }

        public void Enviar(String mensaje)
        {
            // Encoding.ASCII turns characters outside 0-127 into '?', so the bytes sent can differ
            // from the string.
            Byte[] byteDatos = System.Text.Encoding.ASCII.GetBytes(mensaje);
            Enviar(byteDatos.Length, byteDatos);
        }

        /// <summary>
        /// Reads only when Available is non-zero, so the call does not wait for data. It takes at
        /// most 255 bytes per call, so a long frame may need several calls. It returns one frame
        /// per call without its delimiters, or null when no complete frame is buffered.
        /// </summary>
        public string Recibir()
        {
            string mensaje = "";
            int posInicio;
            if (_Conexion.Available != 0)
            {
                int numBytes;
                Byte[] buffer = new Byte[255];
                numBytes = _Conexion.Receive(buffer);
                _UltimaRecepcionPing = DateTime.UtcNow;
                mensaje = System.Text.Encoding.ASCII.GetString(buffer, 0, numBytes);
                _RecepcionPendiente = _RecepcionPendiente + mensaje;
            }

            if (String.IsNullOrEmpty(_RecepcionPendiente))
            {
                return null;
            }
            // Example: the pending text "xx<AB><C" gives posInicio 2 and posFin 5. The call
            // returns "AB" and keeps "<C". A later call with no new data finds no '>' and returns
            // null, keeping "<C" for the next read.
            posInicio = _RecepcionPendiente.IndexOf(_CaracterInicioRecepcion);
            if (posInicio != -1)
            {
                int posFin = _RecepcionPendiente.IndexOf(_CaracterFinRecepcion, posInicio);
                if (posFin != -1)
                {
                    String mensajeRecibido = _RecepcionPendiente.Substring(posInicio + 1, posFin - posInicio - 1);
                    _RecepcionPendiente = _RecepcionPendiente.Substring(posFin + 1);
                    return mensajeRecibido;
                }
                // Drops anything before the '<' so that only the partial frame is carried over.
                _RecepcionPendiente = _RecepcionPendiente.Substring(posInicio);
                return null;
            }
            // If there is no start character, all buffered text is discarded.
            _RecepcionPendiente = "";
            return null;
        }

        /// <summary>
        /// Returns true only when a keep-alive was sent on this call. The inactivity check runs
        /// first, so an expired link throws before any ping goes out. Example: 31 s since the last
        /// receipt with a 30 s limit throws. 11 s since the last ping with a 10 s period sends
        /// "&lt;TU&gt;".
        /// </summary>
        public bool ComprobarPing()
        {
            DateTime actual = DateTime.UtcNow;

            if (_SegundosInactividad != 0)
            {
                if (_SegundosInactividad < (actual - _UltimaRecepcionPing).TotalSeconds)
                {
                    throw new Exception(string.Format("ERROR: Falta de actividad con la dirección IP {0}", DireccionIP));
                }
            }

            if (_SegundosEmisionPing != 0)
            {
                if (_SegundosEmisionPing < (actual - _UltimaEmisionPing).TotalSeconds)
                {
                    Enviar("<TU>");
                    _UltimaEmisionPing = DateTime.UtcNow;
                    return true;
                }
            }

            return false;
        }

        // Inicia la secuencia de conexion
        // No hace comprobaciones de que la conexion se realiza correctamente
        public void IniciarConexion(string direccionIP, int puertoTCP)
        {
            DireccionIP = direccionIP;
            PuertoTCP = puertoTCP;
            IniciarConexion();
        }
        /// <summary>
        /// Sets EstadoConexion before parsing, so a DireccionIP that IPAddress.Parse rejects throws
        /// with the state already set to Conectando. Each call replaces _Conexion with a new
        /// socket.
        /// </summary>
        public void IniciarConexion()
        {
          
            EstadoConexion = TipoEstadoConexion.Conectando;
            _Conexion = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            IPAddress ipAddress = IPAddress.Parse(DireccionIP);

            IPEndPoint ipEndPoint = new IPEndPoint(ipAddress, PuertoTCP);

            // No callback is passed, so completion is seen only when ComprobarEstadoConexion polls
            // IsCompleted.
            _AsyncConnect = _Conexion.BeginConnect(ipEndPoint, null, this);
        }

        public void ComprobarEstadoConexion()
        {
            if (_AsyncConnect != null)
            {
                if (_AsyncConnect.IsCompleted)
                {
                    // EndConnect throws if the connect failed. The exception reaches the caller
                    // and the state stays Conectando.
                    _Conexion.EndConnect(_AsyncConnect);
                    EstadoConexion = TipoEstadoConexion.Conectado;
                    // Restarts both timers so that ComprobarPing counts from the moment of
                    // connection.
                    _UltimaEmisionPing = DateTime.UtcNow;
                    _UltimaRecepcionPing = _UltimaEmisionPing;
                }
            }
            else
            {
                IniciarConexion();
            }
        }

        public void Desconectar()
        {
            EstadoConexion = TipoEstadoConexion.SinConexion;
            if (_Conexion != null)
            {
                _Conexion.Close();
            }
        }
    }
}
