/*
 * Keeps one TCP link to a device at DireccionIP:PuertoTCP and turns the bytes it receives into
 * MensajeElectroNeX messages. The connection is a polled state machine: StartConexion begins a
 * non-blocking connect, and repeated ComprobarEstadoConexion calls finish it or restart it after a
 * failure. State changes raise CambiadoEstadoConexion, and connect failures raise ErrorConectando.
 * GetMensaje needs an open stream. It appends the available bytes to _BufferRecepcion and scans
 * for frames that start with 0xAA 0xC3 and end with 0x55.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;

namespace ServicioElectroNeXLib
{
    internal class AdaptadorEthernet
    {
        /// <summary>
        /// Desconocido is the state after construction, and ComprobarEstadoConexion does nothing in
        /// it, so StartConexion must be called once before polling takes over.
        /// </summary>
        public enum TipoEstadoConexion
        {
            Desconocido,
            NoConectado,
            Conectando,
            Conectado
        }

        #region Eventos
        public delegate void OnCambiadoEstadoConexion(AdaptadorEthernet adaptador, TipoEstadoConexion oldEstadoConexion);
        public delegate void OnErrorConectando(AdaptadorEthernet adaptador, string mensaje);
        #endregion

        #region Variables

        private TcpClient _Conexion;
        /// <summary>
        /// Handle of the pending BeginConnect, polled by CompletarConexion; it is null when no
        /// connect is in progress.
        /// </summary>
        private IAsyncResult _AsyncConnect;
        private NetworkStream _Stream;

        public int Identificador;
        public string Nombre;
        public string DireccionIP;
        public int PuertoTCP;

        public bool Procesado;

        /// <summary>
        /// Bytes persist across GetMensaje calls, so a frame split over several reads is
        /// reassembled, and an incomplete frame stays at the front until the rest arrives.
        /// </summary>
        List<Byte> _BufferRecepcion;

        private TipoEstadoConexion _EstadoConexion;
        public TipoEstadoConexion EstadoConexion
        {
            get { return _EstadoConexion; }
            set
            {
                // The event fires only on a real change; assigning the current state again raises
                // nothing.
                if (value != _EstadoConexion)
                {
                    TipoEstadoConexion oldEstadoConexion = _EstadoConexion;
                    _EstadoConexion = value;
                    OnCambiandoEstadoConexion(oldEstadoConexion);
                }
            }
        }

        /// <summary>
        /// Desconocido and any value outside the enum both map to "Desconocido".
        /// </summary>
        public static string TipoEstadoConexionToString(TipoEstadoConexion estadoConexion)
        {
            if (estadoConexion == TipoEstadoConexion.NoConectado)
                return "No conectado";
            else if (estadoConexion == TipoEstadoConexion.Conectando)
                return "Conectando";
            else if (estadoConexion == TipoEstadoConexion.Conectado)
                return "Conectado";
            else
                return "Desconocido";
        }

        public bool EstaConectado
        {
            get { return EstadoConexion == TipoEstadoConexion.Conectado; }
        }
        #endregion

        #region Constructor / Destructor
        public AdaptadorEthernet()
        {
            _Conexion = null;
            _AsyncConnect = null;

            _EstadoConexion = TipoEstadoConexion.Desconocido;

            _BufferRecepcion = new List<byte>();
        }
        #endregion

        #region Methods
        #region Métodos de conexión
        public void StartConexion()
        {
            if (_Conexion != null)
                StopConexion();

            _Conexion = new TcpClient();
            // No callback is passed, so completion is detected only by polling IsCompleted in
            // CompletarConexion.
            _AsyncConnect = _Conexion.BeginConnect(DireccionIP, PuertoTCP, null, this);

            EstadoConexion = TipoEstadoConexion.Conectando;
        }
        private void CompletarConexion()
        {
            // Returns at once if the connect is still pending, leaving the state at Conectando for
            // the next poll.
            if (_AsyncConnect.IsCompleted)
            {
                try
                {
                    _Conexion.EndConnect(_AsyncConnect);
                    // Handlers of the state change run before _Stream is assigned on the next
                    // line.
                    EstadoConexion = TipoEstadoConexion.Conectado;

                    _Stream = _Conexion.GetStream();
                }
                catch (Exception ex)
                {
                    // Setting NoConectado makes the next ComprobarEstadoConexion call start a
                    // fresh connect, giving automatic retries.
                    _Conexion = null;
                    _AsyncConnect = null;
                    EstadoConexion = TipoEstadoConexion.NoConectado;
                    OnErrorConexion(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Meant to be called periodically: Conectado is left alone, NoConectado reconnects and
        /// Conectando tries to complete.
        /// </summary>
        public void ComprobarEstadoConexion()
        {
            if (EstadoConexion == TipoEstadoConexion.Conectado)
                return;

            if (EstadoConexion == TipoEstadoConexion.NoConectado)
                StartConexion();
            else if (EstadoConexion == TipoEstadoConexion.Conectando)
                CompletarConexion();
        }

        public void StopConexion()
        {
            // Only an established connection is closed; in any other state nothing is released or
            // changed.
            if (_EstadoConexion != TipoEstadoConexion.Conectado)
                return;

            _Stream.Close();

            _Conexion.Dispose();
            _Stream.Dispose();

            _Conexion = null;
            _AsyncConnect = null;
            _Stream = null;

            EstadoConexion = TipoEstadoConexion.NoConectado;
        }
        #endregion

        /// <summary>
        /// Returns at most one pulsador message per call, or null when the buffer holds no complete
        /// one; ACK frames and bytes that don't form a frame are consumed silently.
        /// </summary>
        internal MensajeElectroNeX GetMensaje()
        {
            MensajeElectroNeX mensaje = null;

            // Sacar datos del stream y pasarlos al vector
            if (_Stream.DataAvailable)
            {
                // Reads exactly the bytes the socket reports as available, so the call does not
                // wait for more data.
                int count = _Conexion.Available;
                Byte[] rawBytes = new Byte[count];
                _Stream.Read(rawBytes, 0, count);
                _BufferRecepcion.AddRange(rawBytes);
            }

            // Comprobar si existe algún mensaje y sacar los bytes correspondientes
            while (true)
            {
                // Es imposible que tenga información
                if (_BufferRecepcion.Count() < 2)
                    return null;

                // Cabecera mensaje
                if (_BufferRecepcion[0] != 0xAA || _BufferRecepcion[1] != 0xC3)
                {
                    // Descartar bytes hasta encontrar una cabecera
                    _BufferRecepcion.RemoveRange(0, 1);
                }
                else
                {
                    // Wrapper, falta tamaño mensaje
                    if (_BufferRecepcion.Count() < 7)
                        return null;

                    // Byte 6 holds the payload length and 9 bytes of framing are added; e.g. byte
                    // 6 = 12 gives len 21, with the 0x55 terminator expected at index 20.
                    int len = _BufferRecepcion[6] + 9;

                    // ACK TCP
                    if (_BufferRecepcion[3] == 0x01 && _BufferRecepcion[4] == 0x01 && _BufferRecepcion[5] == 0x81)
                    {
                        // Falta mensaje por recibir
                        if (_BufferRecepcion.Count() < len)
                        {
                            return null;
                        }

                        // A complete ACK is removed and the loop goes on to look for a following
                        // frame.
                        if (_BufferRecepcion[len - 1] == 0x55)
                        {
                            _BufferRecepcion.RemoveRange(0, len);
                        }
                        else // En principio no debería pasar nunca
                        {
                            // Dropping 6 bytes removes this header, so scanning restarts after it
                            // instead of on the same bytes.
                            _BufferRecepcion.RemoveRange(0, 6);      // No termina en 0x55
                        }
                    }
                    // Datos desde pulsador
                    else if (_BufferRecepcion[3] == 0x04 && _BufferRecepcion[4] == 0x01 && _BufferRecepcion[5] == 0xB1)
                    {
                        // Falta mensaje por recibir
                        if (_BufferRecepcion.Count() < len)
                        {
                            return null;
                        }

                        // Trama demasiado corta para contener los datos del pulsador
                        if (len < 20)
                        {
                            // Bytes 17 to 19 are read below, so shorter frames are thrown away
                            // whole.
                            _BufferRecepcion.RemoveRange(0, len);
                            continue;
                        }

                        if (_BufferRecepcion[len - 1] == 0x55)
                        {
                            // The code is built from bytes 17 to 19 as uppercase hex, e.g. 0x12
                            // 0x3A 0xFF gives "123AFF".
                            mensaje = new MensajeElectroNeX();

                            // Datos del pulsador
                            mensaje.Codigo = _BufferRecepcion[17].ToString("X2") + _BufferRecepcion[18].ToString("X2") + _BufferRecepcion[19].ToString("X2");
                            mensaje.Tipo = MensajeElectroNeX.TipoMensaje.Desconocido;
                            // The message type comes from byte 9; any value other than 0x0A, 0x0C
                            // or 0x0E stays Desconocido.
                            if (_BufferRecepcion[9] == 0x0A)
                                mensaje.Tipo = MensajeElectroNeX.TipoMensaje.Cancelar;
                            else if (_BufferRecepcion[9] == 0x0C)
                                mensaje.Tipo = MensajeElectroNeX.TipoMensaje.Alarma;
                            else if (_BufferRecepcion[9] == 0x0E)
                                mensaje.Tipo = MensajeElectroNeX.TipoMensaje.BajaBateria;

                            mensaje.Fecha = DateTime.Now;

                            // Borrar los bytes del mensaje antes de salir
                            _BufferRecepcion.RemoveRange(0, len);
                            // Any further frames already in the buffer stay there for the next
                            // call.
                            return mensaje;
                        }
                        else // En principio no debería pasar nunca
                        {
                            _BufferRecepcion.RemoveRange(0, 6);      // No termina en 0x55
                        }
                    }
                    else // Mensaje desconocido
                    {
                        // An unknown command after a valid header is skipped one byte at a time,
                        // so a real header inside it can still be found.
                        _BufferRecepcion.RemoveRange(0, 1);
                    }
                }
            }
        }

        #endregion

        #region Eventos
        public event OnCambiadoEstadoConexion CambiadoEstadoConexion;
        /// <summary>
        /// Runs after _EstadoConexion is updated, so handlers read the new state from the property
        /// and get the previous one as the argument.
        /// </summary>
        private void OnCambiandoEstadoConexion(TipoEstadoConexion oldEstado)
        {
            if (CambiadoEstadoConexion == null)
                return;

            // Handlers run synchronously inside the EstadoConexion setter, on the thread that set
            // it.
            CambiadoEstadoConexion(this, oldEstado);
        }

        public event OnErrorConectando ErrorConectando;
        private void OnErrorConexion(string descripcionError)
        {
            if (ErrorConectando == null)
                return;

            // This is raised only from CompletarConexion, after the state has already been set to
            // NoConectado.
            ErrorConectando(this, descripcionError);      
        }
        #endregion
    }
}
