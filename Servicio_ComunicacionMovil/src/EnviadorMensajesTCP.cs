/*
 * Sends text messages to mobile clients over TCP and declares an event for reporting failed sends.
 * DestinoMensajeTCP groups a destination's client, its thread and a queue of pending messages.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using PAComun;
using PGNucleo;

namespace Servicio_ComunicacionMovil
{
    public class EnviadorMensajesTCP
    {
        private SortedList<PGDireccionTCP, DestinoMensajeTCP> _Destinos = new SortedList<PGDireccionTCP, DestinoMensajeTCP>();

        public class DestinoMensajeTCP
        {
            public TcpClient ClienteTCP { get; set; }
            public Queue<string> ColaMensajes { get; set; }
            public Thread Thread { get; set; }

            public DestinoMensajeTCP(
                TcpClient clienteTCP,
                Thread thread
            )
            {
                ClienteTCP = clienteTCP;
                Thread = thread;
                // Each destination starts with its own empty queue.
                ColaMensajes = new Queue<string>();
            }
        }

        public delegate void Delegate_MensajeEnviadoFallido(
            Conexion direccion,
            string mensaje,
            Exception ex
        );
        public event Delegate_MensajeEnviadoFallido MensajeEnviadoFallido;

        public void EnviarMensajePorClienteTCP(
            TcpClient clienteTCP,
            string mensaje
        )
        {
            // Exceptions from the stream propagate to the caller, since nothing here catches them.
            NetworkStream flujoTCP = clienteTCP.GetStream();

            String msg = mensaje;
            // The text is sent as UTF-8 exactly as given, with no delimiter or length prefix
            // added, so any message framing must already be in mensaje.
            byte[] data = Encoding.UTF8.GetBytes(msg);

            flujoTCP.Write(data, 0, data.Length);
            flujoTCP.Flush();
        }
    }
}
