/*
 * Reports device and traffic activity to two places: the FServicioBravero window when Ventana is
 * set, and a UDP datagram stream plus the console through Send. Each public method passes a
 * SetDispositivo, EliminarDispositivo or SetSuceso call to the window's UI thread with Invoke,
 * which blocks the caller until the window has handled it, and most then format a line for Send.
 * The destination address and port are read on every send, so a change to DireccionIP or
 * PuertoUDPEmision applies to the next message. With neither socket nor window, messages still
 * reach the console.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

namespace Servicio_IntegracionBravero
{
    public class kNotificadorInterfaz
    {
        /// <summary>
        /// Default destination port; the address below defaults to the local loopback address.
        /// </summary>
        private int               _PuertoUDPEmision = 27875;
        private string            _DireccionIP      = "127.0.0.1";
		/// <summary>
		/// Created once in the constructor and reused for every datagram; null when creation
		/// failed.
		/// </summary>
		private Socket            _SocketUDP        = null;
        private FServicioBravero  _Ventana;
        public int                     PuertoUDPEmision
            {
            get { return _PuertoUDPEmision; }
            set { _PuertoUDPEmision = value; }
            }
        public string                  DireccionIP
            {
            get { return _DireccionIP; }
            set { _DireccionIP = value; }
            }
        public FServicioBravero        Ventana
            {
            get { return _Ventana; }
            set { _Ventana = value; }
            }


        public kNotificadorInterfaz()
            {
            try
                {
		        // A Dgram socket using Udp is connectionless, so each SendTo carries its own
		        // destination and nothing is connected up front.
		        _SocketUDP = new Socket(AddressFamily.InterNetwork, 
                                        SocketType.Dgram, 
                                        ProtocolType.Udp);
                }
            catch (Exception Ex)
                {
                // With the socket null, the two Send calls below reach only the console.
                _SocketUDP = null;
                Send("Excepcion creando el socket de debug");
                Send(Ex.Message);
                }
            }


        /// <summary>
        /// Sends mensaje as one ASCII datagram and also always writes it to the console; non-ASCII
        /// characters are encoded as '?'. IPAddress.Parse is inside the try, so a DireccionIP that
        /// cannot be parsed is reported on the console and does not propagate.
        /// </summary>
        private void Send(string mensaje)
            {
            if (_SocketUDP != null)
                {
                byte[] datos  = Encoding.ASCII.GetBytes(mensaje);

                try
                    {
                    _SocketUDP.SendTo(datos, new IPEndPoint(IPAddress.Parse(_DireccionIP), 
                                                            _PuertoUDPEmision));
                    }
                catch (Exception e)
                    {
                    System.Console.WriteLine("Error enviando infomracion de DEBUG");
                    System.Console.WriteLine(e);
                    }
                }
            System.Console.WriteLine(mensaje);
            }


        /// <summary>
        /// Updates or adds the device row, then sends a rule of '=' characters, the description and
        /// another rule. The format puts the identifier ({3}) first: identifier 7, MAC "M", IP "I"
        /// and text "T" give "Nuevo Dispositivo: Identificador (7) / MAC(M) IP(I) / T". Invoke
        /// throws if the window handle has not been created yet.
        /// </summary>
        public void NuevoDispositivo(int identificador, string direccionMAC, string direccionIP, string texto)
            {

            // *****
            // UI Application
            // *****
            if (_Ventana != null) _Ventana.Invoke(new Action (() => { _Ventana.SetDispositivo(identificador, direccionMAC, direccionIP, texto); }));

            // *****
            // EXTERNO
            // *****
                Send ("========================================");
            Send (string.Format("Nuevo Dispositivo: Identificador ({3}) / MAC({0}) IP({1}) / {2}", direccionMAC, direccionIP, texto, identificador));
                
                Send ("========================================");
            }

		/// <summary>
		/// Does the same as NuevoDispositivo, down to the "Nuevo Dispositivo" wording, so the UDP
		/// output cannot tell the two apart.
		/// </summary>
		public void NuevaConfiguracionCOM(int identificador, string direccionMAC, string direccionIP, string texto)
		{
			// *****
			// UI Application
			// *****
			if (_Ventana != null) _Ventana.Invoke(new Action (() => { _Ventana.SetDispositivo(identificador, direccionMAC, direccionIP, texto); }));

			// *****
			// EXTERNO
			// *****
			Send ("========================================");
			Send (string.Format("Nuevo Dispositivo: Identificador ({3}) / MAC({0}) IP({1}) / {2}", direccionMAC, direccionIP, texto, identificador));

			Send ("========================================");
		}

		/// <summary>
		/// Updates the device row only; unlike the two methods above, it sends nothing over UDP or
		/// to the console.
		/// </summary>
		public void NuevosEstadoDispositivo(int identificador, string direccionMAC, string direccionIP, string strEstado)
		{
			// *****
			// UI Application
			// *****
			if (_Ventana != null) _Ventana.Invoke(new Action (() => { _Ventana.SetDispositivo(identificador, direccionMAC, direccionIP, strEstado); }));
		}

        /// <summary>
        /// Removes the device row from the window only, with no UDP or console output.
        /// </summary>
        public void ElliminarDispositivo(int identificador)
            {
            // *****
            // UI Application
            // *****
            if (_Ventana != null) _Ventana.Invoke(new Action(() => { _Ventana.EliminarDispositivo(identificador);}));
            }

         
        /// <summary>
        /// Treats the first and last bytes as delimiters and decodes only the bytes between them,
        /// so a 10-byte frame gives 8 characters from bytes 1 to 8. A 2-byte frame gives an empty
        /// string, and a shorter one makes GetString throw.
        /// </summary>
        public void Recepcion(string direccionMAC, string direccionIP, byte[] recepcion)
            {
            string        strRecepcion;

            strRecepcion = Encoding.ASCII.GetString(recepcion, 1, recepcion.Length - 2);
            
            // *****
            // UI Application
            // *****
            if (_Ventana != null) _Ventana.Invoke(new Action (() => { _Ventana.SetSuceso(direccionMAC, direccionIP, strRecepcion); }));

            // *****
            // EXTERNO
            // *****
            Send (string.Format("Recibido: Fecha({3}) MAC({0}) IP({1}) / {2}", direccionMAC, direccionIP, strRecepcion, DateTime.Now.ToString()));
            }


        /// <summary>
        /// Uses the same framing as Recepcion: bytes 1 to Length-2 are decoded and the first and
        /// last bytes are dropped.
        /// </summary>
        public void Emision(string direccionMAC, string direccionIP, byte[] emision)
            {
            string        strEmision;

            strEmision = Encoding.ASCII.GetString(emision, 1, emision.Length - 2);

            // *****
            // UI Application
            // *****
            if (_Ventana != null) _Ventana.Invoke(new Action (() => { _Ventana.SetSuceso(direccionMAC, direccionIP, strEmision); }));

            // *****
            // EXTERNO
            // *****
            Send (string.Format("Emitido: Fecha({3}) MAC({0}) IP({1}) / {2}", direccionMAC, direccionIP, strEmision, DateTime.Now.ToString()));
            }


        /// <summary>
        /// Takes text that is already decoded, so nothing is stripped; the log line has the same
        /// form as in the byte overload.
        /// </summary>
        public void Emision(string direccionMAC, string direccionIP, string strEmision)
            {
            // *****
            // UI Application
            // *****
            if (_Ventana != null) _Ventana.Invoke(new Action (() => { _Ventana.SetSuceso(direccionMAC, direccionIP, strEmision); }));

            // *****
            // EXTERNO
            // *****
            Send (string.Format("Emitido: Fecha({3}) MAC({0}) IP({1}) / {2}", direccionMAC, direccionIP, strEmision, DateTime.Now.ToString()));
            }



        /// <summary>
        /// Logs free text in the events grid and sends it with an "Evento:" prefix and the current
        /// local time.
        /// </summary>
        public void Evento(string direccionMAC, string direccionIP, string texto)
            {
            // *****
            // UI Application
            // *****
            if (_Ventana != null) _Ventana.Invoke(new Action(() => { _Ventana.SetSuceso(direccionMAC, direccionIP, texto); }));

            // *****
            // EXTERNO
            // *****
            Send (string.Format("Evento: Fecha({3}) MAC({0}) IP({1}) / {2}", direccionMAC, direccionIP, texto, DateTime.Now.ToString()));
            }


        /// <summary>
        /// Logs like Evento, but sends the line between two pairs of '?' rule lines so that errors
        /// stand out in the UDP stream.
        /// </summary>
        public void Error(string direccionMAC, string direccionIP, string texto)
            {
            // *****
            // UI Application
            // *****
            if (_Ventana != null) _Ventana.Invoke(new Action(() => { _Ventana.SetSuceso(direccionMAC, direccionIP, texto); }));

            // *****
            // EXTERNO
            // *****
                Send ("???????????????????????????????????????????");
                Send ("???????????????????????????????????????????");
            Send (string.Format("Error: Fecha({3}) MAC({0}) IP({1}) / {2}", direccionMAC, direccionIP, texto, DateTime.Now.ToString()));
                Send ("???????????????????????????????????????????");
                Send ("???????????????????????????????????????????");
            }


        /// <summary>
        /// Sends marca unchanged to UDP and the console; the window is not touched.
        /// </summary>
        public void Separador(string marca)
            {
            Send (marca);
            }
        }
}
