/*
 * Plays the mobile app over one TCP link to the loopback port. Enviar wraps content in an
 * Envelope, appends the <EOF> marker and writes UTF-8 bytes, while EnviarTexto and EnviarBytes let
 * tests write raw or split data. Esperar pulls bytes into a shared text buffer and cuts it at each
 * <EOF>, so envelopes arriving in pieces or several per read are all handled. Cerrada records that
 * the server ended the link, and EsperarCierre relies on it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Servicio_ComunicacionMovil.Models;

namespace PAServidor.Tests.Part017
{
    /// <summary>The staff mobile app as the tests play it: JSON envelopes ended by &lt;EOF&gt; over TCP on 127.0.0.1.</summary>
    public sealed class App : IDisposable
    {
        private readonly TcpClient _Cliente;
        private readonly NetworkStream _Flujo;
        /// <summary>
        /// Text read from the stream but not yet consumed. A partial envelope waits here for the
        /// rest of its bytes, and envelopes after the one returned stay here for the next Esperar.
        /// </summary>
        private readonly StringBuilder _Recibido = new StringBuilder();

        public bool Cerrada { get; private set; }

        public App(int puerto)
        {
            _Cliente = new TcpClient();
            _Cliente.Connect(IPAddress.Loopback, puerto);
            _Flujo = _Cliente.GetStream();
        }

        public void Enviar(string tipo, object contenido, string id = null)
        {
            // A string content is sent as it is, since callers often pass ToJson output; any other
            // object is serialized first, so the envelope carries its content as JSON text inside
            // JSON.
            string texto = JsonConvert.SerializeObject(new Envelope(tipo, contenido as string ?? JsonConvert.SerializeObject(contenido), id)) + "<EOF>";
            EnviarTexto(texto);
        }

        public void EnviarTexto(string texto)
        {
            EnviarBytes(Encoding.UTF8.GetBytes(texto));
        }

        public void EnviarBytes(byte[] datos)
        {
            _Flujo.Write(datos, 0, datos.Length);
        }

        /// <summary>The next envelope of that type (others are skipped), or null when none comes within ms or the link closes.</summary>
        public Envelope Esperar(string tipo, int ms = 10000)
        {
            DateTime fin = DateTime.Now.AddMilliseconds(ms);
            byte[] buffer = new byte[65536];
            while (true)
            {
                string texto = _Recibido.ToString();
                int i = texto.IndexOf("<EOF>", StringComparison.Ordinal);
                if (i >= 0)
                {
                    // The 5 removed past the index is the length of "<EOF>", so the buffer starts
                    // at the next envelope; the text parsed below comes from the snapshot taken
                    // before the removal.
                    _Recibido.Remove(0, i + 5);
                    Envelope e = JsonConvert.DeserializeObject<Envelope>(texto.Substring(0, i));
                    if (e.MessageType == tipo)
                        return e;
                    // An envelope of another type is dropped for good, and the loop looks for the
                    // next one in the buffer before reading again.
                    continue;
                }
                // The time left until the deadline becomes the socket's receive timeout, so a
                // blocking Read can't outlast the ms the caller allowed.
                int resto = (int)(fin - DateTime.Now).TotalMilliseconds;
                if (resto <= 0 || Cerrada)
                    return null;
                _Cliente.ReceiveTimeout = resto;
                try
                {
                    int n = _Flujo.Read(buffer, 0, buffer.Length);
                    // A read of zero bytes means the server closed the link; appending nothing is
                    // harmless, and the next pass returns null once the buffer holds no more
                    // envelopes.
                    if (n == 0)
                        Cerrada = true;
                    _Recibido.Append(Encoding.UTF8.GetString(buffer, 0, n));
                }
                catch (System.IO.IOException e) when (e.InnerException is SocketException se && (se.SocketErrorCode == SocketError.TimedOut || se.SocketErrorCode == SocketError.WouldBlock))
                {
                    // The receive timeout ran out, so no envelope came within ms.
                    return null;
                }
                catch (System.IO.IOException)
                {
                    Cerrada = true;
                }
            }
        }

        /// <summary>Whether the server closes the link within ms.</summary>
        public bool EsperarCierre(int ms)
        {
            // No envelope of type "-" is awaited, so Esperar only drains the link until it closes
            // or ms pass; either way the loop ends after one call.
            while (!Cerrada && Esperar("-", ms) != null) { }
            return Cerrada;
        }

        public void Dispose()
        {
            _Cliente.Close();
        }
    }
}
