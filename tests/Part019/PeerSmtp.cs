/*
 * Plays an SMTP server on a loopback port chosen by the OS, and the tests point the service at it.
 * The constructor starts the listener and one background thread that serves connections one at a
 * time. Each message ended by DATA is added to Recibidos, a thread-safe collection that the test
 * thread reads. Dispose stops the listener, which makes the pending accept throw and ends the
 * thread. Correo keeps the RCPT addresses and the raw DATA text, and decodes the subject and body
 * only when asked.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace PAServidor.Tests.Part019
{
    /// <summary>The SMTP server that the service mails through, played on 127.0.0.1: it accepts every message.</summary>
    public sealed class PeerSmtp : IDisposable
    {
        public class Correo
        {
            public List<string> Para { get; } = new List<string>();
            public string Datos { get; set; }

            /// <summary>The text of the body, decoded from base64 or quoted-printable.</summary>
            public string Cuerpo
            {
                get
                {
                    // Headers end at the first blank line; a message without one makes IndexOf
                    // return -1, and Substring then throws.
                    int fin = Datos.IndexOf("\r\n\r\n");
                    string cabecera = Datos.Substring(0, fin), cuerpo = Datos.Substring(fin + 4);
                    // The word is searched for anywhere in the headers; line breaks are removed
                    // from the body before base64 decoding.
                    if (cabecera.IndexOf("base64", StringComparison.OrdinalIgnoreCase) >= 0)
                        return Encoding.UTF8.GetString(Convert.FromBase64String(cuerpo.Replace("\r\n", "")));
                    if (cabecera.IndexOf("quoted-printable", StringComparison.OrdinalIgnoreCase) < 0)
                        return cuerpo;
                    // Soft line breaks are removed first so that "=\r\n" is never read as a hex
                    // escape.
                    cuerpo = cuerpo.Replace("=\r\n", "");
                    List<byte> bytes = new List<byte>();
                    for (int i = 0; i < cuerpo.Length; i++)
                    {
                        // An "=" followed by two hex digits becomes one byte, so "=C3=A9" gives C3
                        // A9, which UTF-8 decodes to é. Any other character is taken as a single
                        // byte.
                        if (cuerpo[i] == '=' && i + 2 < cuerpo.Length)
                        {
                            bytes.Add(Convert.ToByte(cuerpo.Substring(i + 1, 2), 16));
                            i += 2;
                        }
                        else
                            bytes.Add((byte)cuerpo[i]);
                    }
                    return Encoding.UTF8.GetString(bytes.ToArray());
                }
            }

            /// <summary>
            /// Text after the 8 characters of the first "Subject:" line, trimmed; null if there is
            /// no such header.
            /// </summary>
            public string Asunto => Datos.Split(new[] { "\r\n" }, StringSplitOptions.None)
                .FirstOrDefault(l => l.StartsWith("Subject:", StringComparison.OrdinalIgnoreCase))?.Substring(8).Trim();
        }

        /// <summary>
        /// Port 0 lets the OS pick a free port; Puerto reads it from the endpoint once Start has
        /// bound it.
        /// </summary>
        private readonly TcpListener _Escucha = new TcpListener(IPAddress.Loopback, 0);

        /// <summary>
        /// Filled by the server thread while tests read it; tests take a ToList snapshot before
        /// asserting on single items.
        /// </summary>
        public BlockingCollection<Correo> Recibidos { get; } = new BlockingCollection<Correo>();

        public int Puerto => ((IPEndPoint)_Escucha.LocalEndpoint).Port;

        public PeerSmtp()
        {
            _Escucha.Start();
            // A background thread, so a listener still running can't keep the test process alive.
            new Thread(Atender) { IsBackground = true }.Start();
        }

        private void Atender()
        {
            try
            {
                while (true)
                {
                    // The next client is accepted only after this conversation ends, so
                    // connections are served one at a time.
                    TcpClient aceptado = _Escucha.AcceptTcpClient();
                    try
                    {
                        // An IOException, such as a read timeout or a dropped client, ends only
                        // this connection; the loop goes on accepting.
                        Conversar(aceptado);
                    }
                    catch (IOException)
                    {
                    }
                }
            }
            catch (Exception)
            {
                // stopped
            }
        }

        private void Conversar(TcpClient aceptado)
        {
            using (TcpClient cliente = aceptado)
            using (NetworkStream flujo = cliente.GetStream())
            {
                // A client that falls silent for 10 s gets an IOException, which frees the accept
                // loop.
                cliente.ReceiveTimeout = 10000;
                StreamReader lector = new StreamReader(flujo, Encoding.ASCII);
                // SMTP lines end in CRLF, and AutoFlush sends each reply at once, before the next
                // read waits on the client.
                StreamWriter escritor = new StreamWriter(flujo, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                escritor.WriteLine("220 localhost");
                Correo correo = new Correo();
                for (string linea; (linea = lector.ReadLine()) != null;)
                {
                    // Commands are matched on their first four characters, uppercased; shorter
                    // lines are compared whole and fall to the default reply.
                    string orden = linea.Length >= 4 ? linea.Substring(0, 4).ToUpperInvariant() : linea;
                    if (orden == "EHLO")
                        escritor.WriteLine("250-localhost\r\n250 8BITMIME");
                    else if (orden == "RCPT")
                    {
                        // From "RCPT TO:<x@y>" keeps the text after '<' with the trailing '>'
                        // trimmed.
                        correo.Para.Add(linea.Substring(linea.IndexOf('<') + 1).TrimEnd('>'));
                        escritor.WriteLine("250 OK");
                    }
                    else if (orden == "DATA")
                    {
                        escritor.WriteLine("354 Fin con .");
                        StringBuilder datos = new StringBuilder();
                        // Reads up to the lone "." line; lines starting ".." lose their first dot,
                        // undoing SMTP dot-stuffing.
                        for (string l; (l = lector.ReadLine()) != null && l != ".";)
                            datos.Append(l.StartsWith("..") ? l.Substring(1) : l).Append("\r\n");
                        correo.Datos = datos.ToString();
                        Recibidos.Add(correo);
                        // A new Correo, so a second message on the same connection starts with no
                        // recipients.
                        correo = new Correo();
                        escritor.WriteLine("250 OK");
                    }
                    else if (orden == "QUIT")
                    {
                        escritor.WriteLine("221 Adios");
                        break;
                    }
                    else
                        escritor.WriteLine("250 OK");
                }
            }
        }

        public void Dispose()
        {
            // Stopping the listener makes the blocked AcceptTcpClient throw, which ends Atender.
            _Escucha.Stop();
        }
    }
}
