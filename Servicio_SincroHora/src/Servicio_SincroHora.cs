/*
 * Runs a UDP responder on port 12321 in a worker thread that OnIniciar creates and OnFinalizar
 * ends. Each 48-byte datagram whose first byte is 27 is sent back with that byte set to 28 and
 * bytes 40 to 43 replaced by the current UTC seconds. The sender's address and both times are then
 * pushed to the window. The loop checks _Salir between 100 ms waits, which is what lets
 * OnFinalizar stop it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.Net;
using System.Net.Sockets;

using PGNucleo;
using PAComun;

namespace Servicio_SincroHora
{
    public class Servicio_SincroHora : PGServicio
    {
        private Thread _THSincro;
        /// <summary>
        /// Written by OnIniciar and OnFinalizar and read by the worker loop, which notices a change
        /// within about one Select timeout.
        /// </summary>
        private bool _Salir;

        public override int IDServicio
        {
            get { return 23; }
        }

        public override string Nombre
        {
            get { return Properties.Resources.ServicioDeSincronizacionHoraria; }
        }

        public override string Descripcion
        {
            get { return Properties.Resources.ServicioQueSirveLaHoraParaSincronizarLosTerminalesIP; }
        }

        public override System.Drawing.Image Imagen
        {
            get { return PAComun.Properties.Resources.Servicio_SincronizacionHoraria; }
        }

        public override List<Type> ClasesEventoRecepcion
        {
            get { return new List<Type>(); }
        }

        public override bool RequiereLicencia
        {
            get { return false; }
        }

        protected override Type ClaseVentana
        {
            get { return typeof(FServicio_SincroHora); }
        }

        private void ThreadHora()
        {
            byte[] Datos = new byte[1024];

            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, true);
            try
            {
                socket.Bind(new IPEndPoint(IPAddress.Any, 12321));
            }
            catch
            {
                // If the port cannot be bound, the failure is logged and the server is asked to
                // finish this service. The thread then ends without entering the loop.
                PGLog.LogError("Error bind socket de puesta en hora", null);

                // Fatal error enviar m finalizar servicio
                Eventos.PGEvento_FinalizarServicio ev;

                ev = new Eventos.PGEvento_FinalizarServicio();
                ev.IDServicio = this.IDServicio;

                base.Servidor.EnviarEvento(this, ev);
                return;
            }
            while (!_Salir)
            {
                List<Socket> sockets = new List<Socket>();
                sockets.Add(socket);

                // Waits up to 100000 microseconds (100 ms). Select removes the socket from the
                // list when nothing is readable, which is why the list is rebuilt on each pass.
                Socket.Select(sockets, null, null, 100000);
                
                if (sockets.Count != 0)
                {
                    EndPoint HostRemoto = new IPEndPoint(IPAddress.Any, 12321);

                    try
                    {
                        int recibidos = socket.ReceiveFrom(Datos, ref HostRemoto);

                        // Datagrams of any other length or first byte get no reply.
                        if(recibidos == 48 && Datos[0] == 27)
                        {
                            Datos[0] = 28;

                            // Valor de la hora recibida
                            uint segundosRecibidos = 0;
                            // Endian mode
                            segundosRecibidos |= ((uint)Datos[40] << 24);
                            segundosRecibidos |= ((uint)Datos[41] << 16);
                            segundosRecibidos |= ((uint)Datos[42] << 8);
                            // Bytes 40 to 43 form a big-endian seconds count added to
                            // DateTime(1900,1,1). For example, 00 00 0E 10 gives 3600, one hour
                            // past that base.
                            segundosRecibidos |= ((uint)Datos[43] << 0);


                            // Convertimos a unhora a partir de los segundos
                            DateTime hora = new DateTime (1900, 1, 1).AddSeconds (segundosRecibidos);
                            // The decoded time is only shown in the window and is not used in the
                            // reply.
                            hora = hora.ToLocalTime();
                            // Obtenemos los segundos de la hora universal
                            uint segundosLocales = (uint)(DateTime.UtcNow - new DateTime(1900, 1, 1)).TotalSeconds;

                            // lo convertimos a bytes y lo enviamos
                            Datos[40] = (byte)((segundosLocales >> 24) & 0xFF);
                            Datos[41] = (byte)((segundosLocales >> 16) & 0xFF);
                            Datos[42] = (byte)((segundosLocales >>  8) & 0xFF);
                            Datos[43] = (byte)((segundosLocales >>  0) & 0xFF);

                            // Sends back only the received 48 bytes, to the endpoint that
                            // ReceiveFrom filled in.
                            socket.SendTo(Datos, recibidos, SocketFlags.None, HostRemoto);

                            // Invoke blocks until the UI thread runs the update. The window's
                            // second argument is the server's local time now, and the third is the
                            // request's decoded time.
                            Ventana.Invoke (new Action (() =>
                                {
                                    ((FServicio_SincroHora)this.Ventana).SetHoraActualizada(((IPEndPoint)HostRemoto).Address.ToString(), DateTime.Now.ToString(), hora.ToString());
                                }));
                        }
                    }
                    catch
                    {
                    }
                }
            }

            socket.Close();
        }

        protected override void OnIniciar()
        {
            _Salir = false;

            _THSincro = new Thread(ThreadHora);
            _THSincro.Start();
        }

        protected override void OnFinalizar()
        {
            _Salir = true;

            // Gives the thread 2000 ms, about twenty Select timeouts, to see _Salir and close its
            // socket before aborting it.
            if (!_THSincro.Join(2000))
            {
                _THSincro.Abort();
            }
        }

        protected override void OnProcesarEvento(PGEvento evento)
        {
        }
    }
}
