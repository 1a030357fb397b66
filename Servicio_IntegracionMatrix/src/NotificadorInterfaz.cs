/*
 * Sends device and event notices to two optional outputs. One is a window, which gets each update
 * through its Invoke as an Action. The other is a text channel: each line goes as an ASCII UDP
 * datagram to DireccionIP:PuertoUDPEmision and is also written to the console. The window is used
 * only after Ventana is assigned, and UDP is used only if the socket was created. UDP send
 * failures are written to the console and are not thrown to callers.
 */
using System;
using System.Text;

using System.Net;
using System.Net.Sockets;

namespace Servicio_IntegracionMatrix
{
    public class NotificadorInterfaz
    {
        /// <summary>
        /// The endpoint is built on every send, so changing this port or DireccionIP affects later
        /// messages right away.
        /// </summary>
        private int _PuertoUDPEmision = 27876;
        private string _DireccionIP = "127.0.0.1";

        private Socket _SocketUDP;
        private FServicioMatrix _Ventana;

        public int PuertoUDPEmision { get => _PuertoUDPEmision; set => _PuertoUDPEmision = value; }
        public string DireccionIP { get => _DireccionIP; set => _DireccionIP = value; }
        public FServicioMatrix Ventana { get => _Ventana; set => _Ventana = value; }

        public NotificadorInterfaz()
        {
            try
            {
                // The socket is neither bound nor connected. SendTo names the destination on each
                // datagram.
                _SocketUDP = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            }
            catch (Exception ex)
            {
                // With the socket null, Send writes only to the console, so these two messages
                // reach only the console.
                _SocketUDP = null;
                Send("Excepcion creando el socket de debug");
                Send(ex.Message);
            }
        }

        /// <summary>
        /// An invalid DireccionIP makes IPAddress.Parse throw inside the try, where it is caught
        /// and logged. The console line is written whether or not the UDP send succeeded.
        /// </summary>
        private void Send(string mensaje)
        {
            if (_SocketUDP != null)
            {
                var data = System.Text.Encoding.ASCII.GetBytes(mensaje);
                try
                {
                    _SocketUDP.SendTo(data, new IPEndPoint(IPAddress.Parse(_DireccionIP), _PuertoUDPEmision));
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error enviando informacíon de DEBUG");
                    Console.WriteLine(ex);
                }
            }
            Console.WriteLine(mensaje);
        }

        public void NuevoDispositivo(int identificador, string direccionMAC, string direccionIP, string texto)
        {
            if (_Ventana != null)
            {
                _Ventana.Invoke(new Action(() => _Ventana.SetDispositivo(identificador, direccionMAC, direccionIP, texto)));
            }

            Send("========================================");
            Send(string.Format("Nuevo Dispositivo: Identificador ({3}) / MAC({0}) IP({1}) / {2}", direccionMAC, direccionIP, texto, identificador));
            Send("========================================");
        }

        /// <summary>
        /// Produces the same window update and the same "Nuevo Dispositivo" text as
        /// NuevoDispositivo.
        /// </summary>
        public void NuevaConfiguracionCOM(int identificador, string direccionMAC, string direccionIP, string texto)
        {
            if (_Ventana != null)
            {
                _Ventana.Invoke(new Action(() => _Ventana.SetDispositivo(identificador, direccionMAC, direccionIP, texto)));
            }

            Send("========================================");
            Send(string.Format("Nuevo Dispositivo: Identificador ({3}) / MAC({0}) IP({1}) / {2}", direccionMAC, direccionIP, texto, identificador));
            Send("========================================");
        }

        /// <summary>
        /// Updates only the window. Nothing is sent by UDP or written to the console.
        /// </summary>
        public void NuevosEstadoDispositivo(int identificador, string direccionMAC, string direccionIP, string strEstado)
        {
            if (_Ventana != null)
            {
                _Ventana.Invoke(new Action(() => _Ventana.SetDispositivo(identificador, direccionMAC, direccionIP, strEstado)));
            }
        }

        /// <summary>
        /// Window only. Without Ventana set, the call does nothing.
        /// </summary>
        public void EliminarDispositivo(int identificador)
        {
            if (_Ventana != null)
            {
                _Ventana.Invoke(new Action(() => _Ventana.EliminarDispositivo(identificador)));
            }
        }


        public void Evento(string direccionMAC, string direccionIP, string texto)
        {
            if (_Ventana != null)
            {
                _Ventana.Invoke(new Action(() => _Ventana.SetSuceso(direccionMAC, direccionIP, texto)));
            }
            // Uses local time, formatted by the current culture. In the format string, placeholder
            // {3} is the date, even though it is the last argument.
            DateTime fecha = DateTime.Now;
            string fechastr = fecha.ToString();
            Send(string.Format("Evento: Fecha({3}) MAC({0}) IP({1}) / {2}", direccionMAC, direccionIP, texto, fechastr));

        }

        public void Error(string direccionMAC, string direccionIP, string texto)
        {
            if (_Ventana != null)
            {
                _Ventana.Invoke(new Action(() => _Ventana.SetSuceso(direccionMAC, direccionIP, texto)));
            }
            DateTime fecha = DateTime.Now;
            string fechastr = fecha.ToString();
            // Each error goes out as five separate lines (two '?' lines, the error, two '?'
            // lines), and each one is its own datagram.
            Send("???????????????????????????????????????????");
            Send("???????????????????????????????????????????");
            Send(string.Format("Error: Fecha({3}) MAC({0}) IP({1}) / {2}", direccionMAC, direccionIP, texto, fechastr));
            Send("???????????????????????????????????????????");
            Send("???????????????????????????????????????????");
        }

        /// <summary>
        /// Sends marca unchanged, with no window update.
        /// </summary>
        public void Separador(string marca)
        {
            Send(marca);
        }
    }
}
