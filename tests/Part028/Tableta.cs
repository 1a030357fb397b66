/*
 * Simulates a nurse-console tablet on loopback port 54321. The constructor connects and starts a
 * background thread that cuts the received bytes into frames and queues them, answering PING
 * itself. Tests send with Enviar and consume the queue with Vaciar, Esperar and EsperarLista, the
 * last built from repeated Esperar calls. Cerrada reports that the read loop has ended.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PAServidor.Tests.Part028
{
    /// <summary>
    /// Plays a nurse-console tablet: a TCP client of 127.0.0.1:54321 that sends and reads '&gt;'…'&lt;' frames, and answers
    /// the server's PING as a tablet does.
    /// </summary>
    public sealed class Tableta : IDisposable
    {
        private readonly TcpClient _Cliente = new TcpClient();
        private readonly BlockingCollection<string> _Tramas = new BlockingCollection<string>();

        /// <summary>
        /// Volatile because the reader thread writes it while tests read it.
        /// </summary>
        public volatile bool Cerrada;

        public Tableta()
        {
            _Cliente.Connect(IPAddress.Loopback, 54321);
            new Thread(Leer) { IsBackground = true, Name = "Tableta" }.Start();
        }

        private void Leer()
        {
            byte[] buffer = new byte[4096];
            string resto = "";
            try
            {
                NetworkStream stream = _Cliente.GetStream();
                int n;
                while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // Text is kept in resto until a '<' arrives, so a frame split across reads is
                    // rebuilt.
                    resto += Encoding.ASCII.GetString(buffer, 0, n);
                    int fin;
                    while ((fin = resto.IndexOf('<')) >= 0)
                    {
                        // The frame is the text after the last '>' before the '<'; for "x>AB>CD<"
                        // it is "CD". Without a '>', everything up to the '<' is dropped.
                        int inicio = resto.LastIndexOf('>', fin);
                        string trama = inicio >= 0 ? resto.Substring(inicio + 1, fin - inicio - 1) : null;
                        // PING is answered here and never queued, so tests never see it.
                        if (trama == "PING")
                            Enviar("PONG");
                        else if (trama != null)
                            _Tramas.Add(trama);
                        resto = resto.Substring(fin + 1);
                    }
                }
            }
            catch
            {
            }
            // Reached when Read returns 0 because the connection closed, or when it throws.
            Cerrada = true;
        }

        public void Enviar(string mensaje)
        {
            byte[] datos = Encoding.ASCII.GetBytes(">" + mensaje + "<");
            // Locked because the reader thread may send PONG while a test is writing.
            lock (_Cliente)
                _Cliente.GetStream().Write(datos, 0, datos.Length);
        }

        public void Vaciar()
        {
            while (_Tramas.TryTake(out _))
            {
            }
        }

        /// <summary>The first frame (within ms) that meets the condition; earlier frames are dropped.</summary>
        public string Esperar(Func<string, bool> condicion, int ms = 5000)
        {
            DateTime fin = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < fin)
            {
                // Frames that fail the condition are taken and lost; null is returned once ms have
                // passed.
                if (_Tramas.TryTake(out string trama, 100) && condicion(trama))
                    return trama;
            }
            return null;
        }

        /// <summary>The frames between ILIS and FLIS of the first alarm list (within ms) that meets the condition.</summary>
        public List<string> EsperarLista(Func<List<string>, bool> condicion, int ms = 5000)
        {
            DateTime fin = DateTime.Now.AddMilliseconds(ms);
            // Frames before ILIS are skipped. A list cut off by the deadline or rejected by the
            // condition is dropped and the next ILIS awaited, all within one shared deadline.
            while (DateTime.Now < fin && Esperar(t => t == "ILIS", (int)(fin - DateTime.Now).TotalMilliseconds) != null)
            {
                List<string> lista = new List<string>();
                string trama;
                while ((trama = Esperar(t => true, (int)Math.Max(0, (fin - DateTime.Now).TotalMilliseconds))) != null && trama != "FLIS")
                    lista.Add(trama);
                if (trama == "FLIS" && condicion(lista))
                    return lista;
            }
            return null;
        }

        public void Dispose()
        {
            _Cliente.Close();
        }
    }
}
