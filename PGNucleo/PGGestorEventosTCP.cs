/*
 * Keeps one TcpClient per peer address in a shared concurrent map, each with its own background
 * reader thread, so a connection is used both ways whichever side opened it. Sends go through
 * Conexion, which reuses or dials, and Escribir, which frames the bytes under a per-client lock;
 * Leer runs until the stream ends or fails, then drops the entry and reports the loss.
 * XmlSerializer instances are cached per event type. Send and probe failures do not reach the
 * caller: they close the connection and surface as events.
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
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace PGNucleo
{
    /// <summary>
    /// The TCP connections that carry events between the server and its peers (client PCs), one per address.
    /// Protocol: each message is a 4-byte little-endian length and that many UTF-8 bytes: the event's class full name,
    /// a line feed and the event as XML (XmlSerializer). A message of length 0 is a connection probe and is ignored.
    /// Events are sent over the peer's open connection; to an address without one, a connection is opened.
    /// </summary>
    public class PGGestorEventosTCP
    {
        public delegate void Delegate_EventoRecibido(PGDireccionTCP direccion, PGEvento evento);
        public delegate void Delegate_EventoEnviadoFallido(PGDireccionTCP direccion, PGEvento evento, Exception ex);
        public delegate void Delegate_EventoRecibidoFallido(PGDireccionTCP direccion, Exception ex);
        public delegate void Delegate_ConexionProbada(PGDireccionTCP direccion, bool conectado);

        public event Delegate_EventoRecibido EventoRecibido;
        public event Delegate_EventoEnviadoFallido EventoEnviadoFallido;
        public event Delegate_EventoRecibidoFallido EventoRecibidoFallido;
        /// <summary>Result of a probe; also raised with false when a connection is lost.</summary>
        public event Delegate_ConexionProbada ConexionProbada;

        private readonly ConcurrentDictionary<PGDireccionTCP, TcpClient> _Conexiones = new ConcurrentDictionary<PGDireccionTCP, TcpClient>();
        /// <summary>
        /// Static, so every manager shares one serializer per type; GetOrAdd may run the factory
        /// twice under contention, but only one result is kept.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, XmlSerializer> _Serializadores = new ConcurrentDictionary<Type, XmlSerializer>();

        /// <summary>Joins an open connection (accepted by the server) and reads its events.</summary>
        public PGDireccionTCP AgregarConexion(TcpClient conexion)
        {
            IPEndPoint remoto = (IPEndPoint)conexion.Client.RemoteEndPoint;
            PGDireccionTCP direccion = new PGDireccionTCP(remoto.Address.ToString(), remoto.Port);
            // Replaces any entry for the same address; the old connection's reader then finds it
            // is no longer the owner and leaves the new entry alone.
            _Conexiones[direccion] = conexion;
            new Thread(() => Leer(direccion, conexion)) { IsBackground = true, Name = "Eventos TCP " + direccion }.Start();
            return direccion;
        }

        private TcpClient Conexion(PGDireccionTCP direccion)
        {
            if (_Conexiones.TryGetValue(direccion, out TcpClient conexion))
                return conexion;
            conexion = new TcpClient();
            // Connect blocks the sending thread; an unreachable address throws into EnviarEvento's
            // catch.
            conexion.Connect(direccion.IP, direccion.Puerto);
            _Conexiones[direccion] = conexion;
            new Thread(() => Leer(direccion, conexion)) { IsBackground = true, Name = "Eventos TCP " + direccion }.Start();
            return conexion;
        }

        public void EnviarEvento(PGDireccionTCP direccion, PGEvento evento)
        {
            try
            {
                Escribir(Conexion(direccion), Codificar(evento));
            }
            catch (Exception ex)
            {
                // Any failure drops the connection, including one in Codificar before anything is
                // sent, so the next send dials again.
                Cerrar(direccion);
                EventoEnviadoFallido?.Invoke(direccion, evento, ex);
            }
        }

        /// <summary>Sends a probe to the address in the background and raises ConexionProbada.</summary>
        public void ProbarConexion_Asincrono(PGDireccionTCP direccion)
        {
            Task.Run(() =>
            {
                bool conectado;
                try
                {
                    TcpClient conexion;
                    // A probe never dials: an address with no open connection reports false
                    // without touching the network.
                    conectado = _Conexiones.TryGetValue(direccion, out conexion);
                    if (conectado)
                        Escribir(conexion, new byte[0]);
                }
                catch
                {
                    conectado = false;
                    Cerrar(direccion);
                }
                ConexionProbada?.Invoke(direccion, conectado);
            });
        }

        public void CerrarTodas()
        {
            // Keys are copied to a list first, since Cerrar removes entries as the loop runs.
            foreach (PGDireccionTCP direccion in _Conexiones.Keys.ToList())
                Cerrar(direccion);
        }

        private void Cerrar(PGDireccionTCP direccion)
        {
            // Only the caller whose TryRemove succeeds closes the client, so closing the same
            // address twice is harmless.
            if (_Conexiones.TryRemove(direccion, out TcpClient conexion))
                conexion.Close();
        }

        private static void Escribir(TcpClient conexion, byte[] datos)
        {
            // The lock keeps the length and body of two concurrent sends on one client from
            // interleaving.
            lock (conexion)
            {
                NetworkStream flujo = conexion.GetStream();
                // Example: a 300-byte body is preceded by 2C 01 00 00 on a little-endian machine;
                // BitConverter uses the machine's byte order, as ToInt32 in Leer does.
                flujo.Write(BitConverter.GetBytes(datos.Length), 0, 4);
                flujo.Write(datos, 0, datos.Length);
                flujo.Flush();
            }
        }

        private void Leer(PGDireccionTCP direccion, TcpClient conexion)
        {
            try
            {
                NetworkStream flujo = conexion.GetStream();
                byte[] cabecera = new byte[4];
                while (LeerBytes(flujo, cabecera))
                {
                    int longitud = BitConverter.ToInt32(cabecera, 0);
                    // A negative length makes this allocation throw, which ends the reader through
                    // the outer catch.
                    byte[] datos = new byte[longitud];
                    if (!LeerBytes(flujo, datos))
                        break;
                    if (longitud == 0)
                        continue;
                    PGEvento evento;
                    try
                    {
                        // A bad body only skips that message; its bytes are already read, so the
                        // framing stays aligned.
                        evento = Decodificar(datos);
                    }
                    catch (Exception ex)
                    {
                        EventoRecibidoFallido?.Invoke(direccion, ex);
                        continue;
                    }
                    EventoRecibido?.Invoke(direccion, evento);
                }
            }
            catch (Exception)
            {
            }
            // The connection is lost (unless it was replaced or closed here)
            bool propia = _Conexiones.TryGetValue(direccion, out TcpClient actual) && actual == conexion;
            // Only the owning reader removes the entry and reports the loss; one whose connection
            // was replaced for the same address, or removed by Cerrar, ends without an event.
            if (propia)
                Cerrar(direccion);
            // Closed in every case, since a replaced connection is no longer in the map for Cerrar
            // to reach.
            conexion.Close();
            if (propia)
                ConexionProbada?.Invoke(direccion, false);
        }

        private static bool LeerBytes(Stream flujo, byte[] buffer)
        {
            int leidos = 0;
            while (leidos < buffer.Length)
            {
                int n = flujo.Read(buffer, leidos, buffer.Length - leidos);
                // Read returns 0 at end of stream, so a header or body cut short counts as a lost
                // connection.
                if (n <= 0)
                    return false;
                leidos += n;
            }
            return true;
        }

        public static byte[] Codificar(PGEvento evento)
        {
            using (StringWriter escritor = new StringWriter())
            {
                // The full type name goes first on its own line so Decodificar knows which
                // serializer to use before parsing the XML.
                escritor.Write(evento.GetType().FullName + "\n");
                Serializador(evento.GetType()).Serialize(escritor, evento);
                return Encoding.UTF8.GetBytes(escritor.ToString());
            }
        }

        public static PGEvento Decodificar(byte[] datos)
        {
            string texto = Encoding.UTF8.GetString(datos);
            // A body with no line feed gives -1 here and Substring throws, which Leer reports
            // through EventoRecibidoFallido.
            int salto = texto.IndexOf('\n');
            Type tipo = BuscarTipo(texto.Substring(0, salto));
            if (tipo == null || !typeof(PGEvento).IsAssignableFrom(tipo))
                throw new InvalidDataException("Clase de evento desconocida: " + texto.Substring(0, salto));
            using (StringReader lector = new StringReader(texto.Substring(salto + 1)))
                return (PGEvento)Serializador(tipo).Deserialize(lector);
        }

        private static XmlSerializer Serializador(Type tipo) => _Serializadores.GetOrAdd(tipo, t => new XmlSerializer(t));

        /// <summary>The loaded class of that full name, or null.</summary>
        public static Type BuscarTipo(string nombre)
        {
            // Searches the assemblies loaded in this process, first match wins; a type in an
            // assembly not yet loaded is not found.
            foreach (var ensamblado in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type tipo = ensamblado.GetType(nombre, false);
                if (tipo != null)
                    return tipo;
            }
            return null;
        }
    }
}
