/*
 * Wraps one accepted TCP client as a text message channel. Outgoing messages are framed between >
 * and < in ASCII. Incoming bytes pile up in a buffer, from which complete framed messages are cut
 * out. The caller is expected to call MetodoPeriodico repeatedly. Each call reads what is waiting,
 * hands at most one message to the notifier, and runs a keep-alive that sends PING as silence
 * grows and disconnects after 50 seconds. Connection, disconnection, sent and received messages
 * are all reported to the same notifier object.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;


namespace Servicio_IntegracionConsola
{
    public class ConexionBasicaTCP
    {

        private char _InicioMensaje = '>';
        private char _FinMensaje = '<';

        private TcpClient _Conexion;
        private string _DireccionIP;
        private NetworkStream _ClienteStream;
        private string _Recepcion;

        protected ComunicacionTCP.NotifConexionBasicaTCP _Notificador;
        /// <summary>
        /// These are silence thresholds in seconds, measured from the last complete message. Under
        /// the first, nothing happens. Under the second, a ping goes out every 5 s. Under the
        /// third, a ping goes out every 1 s. Past the third, the link is dropped.
        /// </summary>
        private int _MaxNumSegudosRecepcion1 = 10;
        private int _MaxNumSegudosRecepcion2 = 30;
        private int _MaxNumSegudosRecepcion3 = 50;
        private DateTime _FechaUltimaRecepcion;
        private int _NumSegundosEmisionPing1 = 5;
        private int _NumSegundosEmisionPing2 = 1;
        private DateTime _FechaUltimaEmisionPing;



        public ConexionBasicaTCP(ComunicacionTCP.NotifConexionBasicaTCP notificador, TcpClient conexion)
        {
            _Conexion = conexion;
            _DireccionIP = ((IPEndPoint)_Conexion.Client.RemoteEndPoint).Address.ToString();
            _ClienteStream = _Conexion.GetStream();
            _Recepcion = "";
            _FechaUltimaRecepcion = System.DateTime.Now;
            _FechaUltimaEmisionPing = System.DateTime.Now;

            _Notificador = notificador;
            // This notification is raised last, so the handler already sees the address, stream
            // and clocks set.
            NotificarConexion();
        }

        /// <summary>
        /// The peer's address, kept from the connection so that it is still known once Desconectar has closed it.
        /// </summary>
        public string DireccionIP { get { return _DireccionIP; } }
        public bool Conectada { get { if (_Conexion == null) return false; return _Conexion.Connected; } }

        /// <summary>
        /// Can be called again after the connection is gone. The fields are already null, so only
        /// NotificarDesconexion runs again, and the notifier may hear of one disconnection more
        /// than once.
        /// </summary>
        public void Desconectar()
        {
            if (_Conexion != null)
            {
                _ClienteStream.Close();
                _Conexion.Close();
            }

            _Conexion = null;
            _ClienteStream = null;
            NotificarDesconexion();
        }

        public bool Emitir(string mensaje)
        {
            if (!Conectada) { Desconectar(); return false; }

            try
            {
                Byte[] bufferInformacion =
                            System.Text.Encoding.ASCII.GetBytes(_InicioMensaje + mensaje + _FinMensaje);

                _ClienteStream.Write(bufferInformacion, 0, bufferInformacion.Length);

                NotificarEmisionMensaje(mensaje);                
            }
            catch
            {
                Desconectar(); return false;
            }

            return true;
        }

        public bool Recibir()
        {
            if (!Conectada) { Desconectar(); return false; }
   
            try
            {
                // Available is the count the socket has already buffered, so the Read below does
                // not wait for more bytes.
                int bytes_disponibles_cliente = _Conexion.Available;

                if (bytes_disponibles_cliente > 0)
                {
                    // Buffer de datos que se va a recibir así que contendrá data del cliente
                    Byte[] bufferInformacion = new Byte[bytes_disponibles_cliente];
                    // A short read returns false without storing the bytes or dropping the
                    // connection.
                    if (bytes_disponibles_cliente != _ClienteStream.Read(bufferInformacion, 0, bytes_disponibles_cliente))
                        return false;

                    _Recepcion += System.Text.Encoding.ASCII.GetString(bufferInformacion, 0, bytes_disponibles_cliente);
                }

                if (string.IsNullOrEmpty(_Recepcion))
                    return false;

                // Only one message is taken per call. Further complete messages stay in _Recepcion
                // and are taken on later calls, which is why this runs even when no new bytes
                // arrived.
                GetMensaje();
            }
            catch
            {
                Desconectar(); return false;
            }


            return true;
        }

        public bool MetodoPeriodico()
        {
            bool operacionCorrecta = true;

            // The single & evaluates both sides, so the ping check runs even when Recibir returns
            // false. Recibir also returns false on every call where nothing is buffered.
            operacionCorrecta = operacionCorrecta & Recibir();

            operacionCorrecta = operacionCorrecta & GestionPing();

            return operacionCorrecta;
        }

        private bool GestionPing()
        {
            bool operacionCorrecta = true;

            DateTime ahora = System.DateTime.Now;
            // Example: with the last message 20 s ago and the last ping 6 s ago, the second band
            // applies and a ping is sent. With the last message 55 s ago, the link is closed.
            if ((ahora - _FechaUltimaRecepcion).TotalSeconds < _MaxNumSegudosRecepcion1)
            {
                return operacionCorrecta;
            }

            if ((ahora - _FechaUltimaRecepcion).TotalSeconds < _MaxNumSegudosRecepcion2)
            {
                if ((ahora - _FechaUltimaEmisionPing).TotalSeconds > _NumSegundosEmisionPing1)
                    return EmitirPING();
                else
                    return operacionCorrecta;
            }

            if ((ahora - _FechaUltimaRecepcion).TotalSeconds < _MaxNumSegudosRecepcion3) 
            {
                if ((ahora - _FechaUltimaEmisionPing).TotalSeconds > _NumSegundosEmisionPing2)
                    return EmitirPING();
                else
                    return operacionCorrecta;
            }

          
            //... Superado el tiempo de espera
            Desconectar();

            // Returns true even after disconnecting, so the caller learns of the timeout through
            // the notifier or Conectada rather than through the result.
            return operacionCorrecta;
        }

        public bool EmitirPING()
        {
            // The ping time is recorded before sending, so a failed send still spaces out the next
            // attempt.
            _FechaUltimaEmisionPing = System.DateTime.Now;

            return Emitir("PING");
        }

        /// <summary>
        /// Cuts the first complete message out of _Recepcion. The start marker used is the last
        /// &gt; before the first &lt;, so &gt;A&gt;B&lt; yields B and the unfinished A is lost.
        /// </summary>
        private string GetMensaje()
        {
            int indexCaracterFin = _Recepcion.IndexOf(_FinMensaje);
            int indexCaracterInicio = -1;
            if (indexCaracterFin != -1)
                indexCaracterInicio = _Recepcion.Substring(0, indexCaracterFin).LastIndexOf(_InicioMensaje);
            else
            {
                indexCaracterInicio = _Recepcion.LastIndexOf(_InicioMensaje);
            }

            if (indexCaracterInicio == -1)
            {
                //... No está el inicio. No hay mensaje válido ---> Borramos Recepcion
                _Recepcion = "";
                // This is also reached when a < comes with no > before it. The whole buffer is
                // then discarded, including anything after that <.
                return null;
            }

            if (indexCaracterFin == -1)
            {        
                //... Tenemos un inicio pero no tenemos fin
                _Recepcion = _Recepcion.Substring(indexCaracterInicio);
                // Everything before the last > is dropped, and the partial message waits for more
                // bytes.
                return null;
            }

            if (indexCaracterInicio >= indexCaracterFin)
            {
                _Recepcion = _Recepcion.Substring(indexCaracterInicio);
                return GetMensaje();
            }

            string msg = _Recepcion.Substring(indexCaracterInicio + 1, indexCaracterFin - indexCaracterInicio - 1);

            if (indexCaracterFin == _Recepcion.Length - 1)
                _Recepcion = "";
            else
            {
                // Keeps the remainder from the end marker, then trims it to the next >, so stray
                // text between messages is dropped. Example: x>AB<>C gives AB and leaves >C.
                _Recepcion = _Recepcion.Substring(indexCaracterFin);
                //... Recalculamos, porque si ha habido error en los caracteres de control, no quiero perder 
                //... el mensaje entero.
                indexCaracterInicio = _Recepcion.IndexOf(_InicioMensaje);
                if (indexCaracterInicio == -1)
                {
                    //... No está el inicio. No hay mensaje válido ---> Borramos Recepcion
                    _Recepcion = "";
                }
                else
                {
                    _Recepcion = _Recepcion.Substring(indexCaracterInicio);
                }
            }

            // Only a complete message resets the silence clock; partial data does not keep the
            // link alive.
            _FechaUltimaRecepcion = System.DateTime.Now;

            NotificarRecepcionMensaje(msg);

            return msg;
        }

        private void NotificarConexion()    
        {
            if (_Notificador == null) return;

            _Notificador.Conexion(this);
        }

        private void NotificarDesconexion()
        {
            if (_Notificador == null) return;

            _Notificador.Desconexion(this);
        }

        private void NotificarRecepcionMensaje(string mensaje)  
        {
            if (_Notificador == null) return;

            _Notificador.RecepcionMensaje(this, mensaje);
        }

        private void NotificarEmisionMensaje(string mensaje)
        {
            if (_Notificador == null) return;

            _Notificador.EmisionMensaje(this, mensaje);
        }
    }
}
