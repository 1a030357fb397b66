/*
 * Simulates the console side of the protocol for the tests: the server connects and the test wraps
 * the accepted socket in this class. The constructor derives the AES key from the MAC. It then
 * starts a reader thread that decodes each incoming frame into Recibidos and a thread that pings.
 * Last it sends INFO_CONSOLA in clear. After that, every frame in either direction is encrypted.
 * Tests send with Enviar and pick replies with Esperar, which consumes the queue in arrival order.
 * The queue, the AES instance and the stream are shared by the test thread, the reader and the
 * pinger.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace PAServidor.Tests.Part033
{
    /// <summary>
    /// Plays an NX0418 console on 127.0.0.1:6661: frames are STX, text, ETX; the first (INFO_CONSOLA) goes in clear, then
    /// every frame is Base64 of AES (key SHA-256 of the MAC, IV the first 16 bytes of SHA-256 of the key, zero padding)
    /// over 4 salt bytes and the XML. It sends PING every 5 s, as a console does, so the server does not drop it.
    /// </summary>
    public class ConsolaNX0418Simulada : IDisposable
    {
        /// <summary>
        /// Owned here: Dispose closes it, which ends the reader thread.
        /// </summary>
        private readonly TcpClient _Cliente;
        private readonly NetworkStream _Flujo;
        /// <summary>
        /// Zero padding pads only up to the block boundary and strips nothing on decryption, so
        /// Enviar appends a NUL and Descifrar trims trailing NULs.
        /// </summary>
        private readonly AesManaged _Aes = new AesManaged { Padding = PaddingMode.Zeros };
        /// <summary>
        /// Serializes whole frames, because the ping thread and the test thread both write to the
        /// same stream.
        /// </summary>
        private readonly object _BloqueoEnvio = new object();
        /// <summary>
        /// Stays false until INFO_CONSOLA has gone out, so no encrypted PING can precede the clear
        /// frame.
        /// </summary>
        private volatile bool _Cifrado;
        private volatile bool _Cerrar;

        /// <summary>
        /// Fed only by the reader thread; a frame that fails to decode ends the reader rather than
        /// being queued.
        /// </summary>
        public BlockingCollection<XElement> Recibidos { get; } = new BlockingCollection<XElement>();

        /// <summary>
        /// Set by the reader when the stream ends or fails; test constructors use it to reconnect.
        /// </summary>
        public bool Cerrada { get; private set; }

        public ConsolaNX0418Simulada(TcpClient cliente, string mac)
        {
            _Cliente = cliente;
            _Flujo = cliente.GetStream();
            using (SHA256Managed sha = new SHA256Managed())
            {
                // The key is the 32-byte SHA-256 of the MAC string exactly as given, so
                // "001A2B3C4D71" and "00:1A:2B:3C:4D:71" give different keys.
                byte[] clave = sha.ComputeHash(Encoding.ASCII.GetBytes(mac));
                _Aes.Key = clave;
                byte[] iv = new byte[16];
                Array.Copy(sha.ComputeHash(clave), iv, 16);
                _Aes.IV = iv;
            }
            // The reader starts before INFO_CONSOLA is sent, so any reply to it is already being
            // read.
            new Thread(Leer) { IsBackground = true }.Start();
            new Thread(() =>
            {
                while (!_Cerrar)
                {
                    // Sleeps before each check, so the first PING goes out about 5 s after
                    // connecting, and the thread stops at most 5 s after Dispose.
                    Thread.Sleep(5000);
                    if (_Cifrado && !_Cerrar)
                        Enviar("<PING/>");
                }
            }) { IsBackground = true }.Start();
            EnviarFrame(Encoding.UTF8.GetBytes("<INFO_CONSOLA><Mac>" + mac + "</Mac><IP>127.0.0.1</IP><Version>258</Version></INFO_CONSOLA>"));
            _Cifrado = true;
        }

        public void Enviar(string xml)
        {
            // Example: "<PING/>" becomes 4 + 7 + 1 = 12 bytes, padded with zeros to one 16-byte
            // block, then 24 Base64 characters.
            byte[] datos = Encoding.UTF8.GetBytes("SALT" + xml + "\0");
            using (ICryptoTransform cifrador = _Aes.CreateEncryptor())
            {
                byte[] cifrado = cifrador.TransformFinalBlock(datos, 0, datos.Length);
                EnviarFrame(Encoding.ASCII.GetBytes(Convert.ToBase64String(cifrado)));
            }
        }

        private void EnviarFrame(byte[] contenido)
        {
            // An IOException after the peer has closed is swallowed, so sending to a dead
            // connection is silently lost; Cerrada reports the loss.
            lock (_BloqueoEnvio)
            {
                try
                {
                    _Flujo.WriteByte(0x02);
                    _Flujo.Write(contenido, 0, contenido.Length);
                    _Flujo.WriteByte(0x03);
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>The first message received (within ms) whose root is raiz and that meets the condition, or null.</summary>
        public XElement Esperar(string raiz, Func<XElement, bool> condicion = null, int ms = 5000)
        {
            // A wall-clock deadline; each TryTake blocks at most 100 ms, so the wait overruns ms
            // by at most about that.
            DateTime fin = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < fin)
            {
                // Every message taken that fails the root or the condition is dropped, so a test
                // must wait for replies in the order the server sends them.
                if (Recibidos.TryTake(out XElement x, 100) && x.Name.LocalName == raiz && (condicion == null || condicion(x)))
                    return x;
            }
            return null;
        }

        public void Vaciar()
        {
            // Non-blocking: returns as soon as the queue is empty.
            while (Recibidos.TryTake(out XElement x))
            {
            }
        }

        private void Leer()
        {
            StringBuilder trama = new StringBuilder();
            try
            {
                int b;
                while ((b = _Flujo.ReadByte()) != -1)
                {
                    // STX restarts the buffer, so bytes before a frame's start are discarded; each
                    // byte is appended as a char, which fits the ASCII Base64 text.
                    if (b == 0x02)
                        trama.Clear();
                    else if (b == 0x03)
                        Recibidos.Add(Descifrar(trama.ToString()));
                    else
                        trama.Append((char)b);
                }
            }
            catch (Exception)
            {
            }
            // Reached on end of stream (ReadByte returns -1) and on any exception, including a bad
            // frame from Descifrar.
            Cerrada = true;
        }

        private XElement Descifrar(string base64)
        {
            byte[] cifrado = Convert.FromBase64String(base64);
            using (ICryptoTransform descifrador = _Aes.CreateDecryptor())
            {
                byte[] datos = descifrador.TransformFinalBlock(cifrado, 0, cifrado.Length);
                // Skips the 4 salt bytes and trims the zero padding before parsing; a frame
                // shorter than 4 bytes or holding invalid XML throws and stops the reader.
                return XElement.Parse(Encoding.UTF8.GetString(datos, 4, datos.Length - 4).TrimEnd('\0'));
            }
        }

        public void Dispose()
        {
            // Setting the flag first keeps the pinger from sending once it wakes; closing the
            // client ends the reader's blocking read.
            _Cerrar = true;
            _Cliente.Close();
        }
    }
}
