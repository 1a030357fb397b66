/*
 * Tests the client-control service over real TCP. ClientePC plays a client PC connected to the
 * gateway port from the core configuration. It frames each event as a 4-byte length followed by
 * the PGGestorEventosTCP encoding, and reads events back the same way. The Servicio property
 * starts the service on a free port the first time it is needed. Tests then activate apartados
 * from clients, publish events on the server bus and check which clients receive them. They also
 * read the service window's grid to follow each client's state. A shared counter gives each test
 * event IDs not used before in the process.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Eventos;
using PAComun.SistemaAvisos;
using PGNucleo;
using PGNucleo.Clases.Eventos.PGDestino;
using Xunit;

namespace PAServidor.Tests.Part020
{
    /// <summary>A client PC: one TCP connection to the client gateway, with the events framed as it frames them.</summary>
    internal class ClientePC : IDisposable
    {
        public TcpClient Tcp { get; } = new TcpClient();

        public ClientePC()
        {
            // Connects to the port the service was started on; Servicio sets that port before
            // starting it.
            Tcp.Connect(IPAddress.Loopback, Programa.Servidor.ConfiguracionNucleo.DireccionServidor.Puerto);
            // A short timeout, so Recibir's reads return often enough for it to check its
            // deadline.
            Tcp.ReceiveTimeout = 300;
        }

        /// <summary>
        /// Wraps a connection the test accepted itself, for events the service sends outward.
        /// </summary>
        public ClientePC(TcpClient tcp)
        {
            Tcp = tcp;
            Tcp.ReceiveTimeout = 300;
        }

        /// <summary>
        /// The local endpoint, as the service sees this client; compared with grid column 0 and
        /// with stamped origins.
        /// </summary>
        public string Direccion => "127.0.0.1:" + ((IPEndPoint)Tcp.Client.LocalEndPoint).Port;

        public void Enviar(PGEvento evento)
        {
            // The length prefix is written with BitConverter, so it uses the machine's byte order;
            // then the payload follows.
            byte[] datos = PGGestorEventosTCP.Codificar(evento);
            Tcp.GetStream().Write(BitConverter.GetBytes(datos.Length), 0, 4);
            Tcp.GetStream().Write(datos, 0, datos.Length);
        }

        public void ActivarApartado(int idApartado, bool activo, int idUsuario = 0, params string[] clases)
        {
            PGEvento_InformarActivacionApartado ev = new PGEvento_InformarActivacionApartado { IDApartado = idApartado, Activo = activo, IDUsuario = idUsuario };
            // Event class names this apartado asks to have forwarded; an empty list asks for none.
            ev.ListaRecepcionEventos.Clases.AddRange(clases);
            Enviar(ev);
        }

        /// <summary>The first event of type T received within ms that meets the condition (others are skipped), or null.</summary>
        public T Recibir<T>(Func<T, bool> condicion = null, int ms = 5000) where T : PGEvento
        {
            DateTime fin = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < fin)
            {
                byte[] datos;
                try
                {
                    // If no length arrives within 300 ms, the read throws IOException and the loop
                    // retries until the deadline.
                    datos = Leer(4);
                    int n = BitConverter.ToInt32(datos, 0);
                    // Once a length has been read, the body gets 5 s, so a frame isn't cut in half
                    // by the short timeout.
                    Tcp.ReceiveTimeout = 5000;
                    datos = Leer(n);
                    Tcp.ReceiveTimeout = 300;
                    // A zero-length frame carries no event and is skipped.
                    if (n == 0)
                        continue;
                }
                catch (IOException)
                {
                    // Timeouts and closed connections both come here; either way the loop retries
                    // until the deadline and then returns null.
                    continue;
                }
                // Events of other types, or failing the condition, are dropped, not kept, so a
                // later Recibir can't see them.
                if (PGGestorEventosTCP.Decodificar(datos) is T t && (condicion == null || condicion(t)))
                    return t;
            }
            return null;
        }

        /// <summary>
        /// Loops because Read may return fewer bytes than asked; a return of 0 means the peer
        /// closed, reported as IOException.
        /// </summary>
        private byte[] Leer(int n)
        {
            byte[] datos = new byte[n];
            for (int leidos = 0; leidos < n;)
            {
                int r = Tcp.GetStream().Read(datos, leidos, n - leidos);
                if (r <= 0)
                    throw new IOException("cerrada");
                leidos += r;
            }
            return datos;
        }

        public void Dispose() => Tcp.Close();
    }

    [Collection("ControlClientes")]
    public class ControlClientesTests
    {
        /// <summary>
        /// The start value is random, and each test increments the counter, so every test gets
        /// event IDs not used before in this process.
        /// </summary>
        private static int _Contador = new Random().Next(100000, 900000);

        private static Servicio_ControlClientes.Servicio_ControlClientes Servicio
        {
            get
            {
                var s = Programa.Servicio<Servicio_ControlClientes.Servicio_ControlClientes>();
                if (!s.Iniciado)
                {
                    // The port is set before starting so that the listener binds a free port;
                    // later calls find the service running and return it as it is.
                    Programa.Servidor.ConfiguracionNucleo.DireccionServidor.Puerto = PuertoLibre();
                    Programa.Servidor.IniciarServicio(s);
                }
                return s;
            }
        }

        private static int PuertoLibre()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int puerto = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return puerto;
        }

        /// <summary>
        /// Each grid row as an array of strings; empty when DataSource isn't a DataTable, for
        /// example while it is still null.
        /// </summary>
        private static string[][] Filas(Servicio_ControlClientes.Servicio_ControlClientes s)
        {
            DataGridView rejilla = (DataGridView)s.Ventana.Controls.Find("_GridClientes", true).Single();
            return Programa.EnVentana(() => ((rejilla.DataSource as DataTable)?.Rows.Cast<DataRow>() ?? Enumerable.Empty<DataRow>())
                .Select(f => f.ItemArray.Select(c => c.ToString()).ToArray()).ToArray());
        }

        [Fact]
        public void Iniciar_EscuchaEnElPuertoYPideLasAccionesPendientes()
        {
            var s = Programa.Servicio<Servicio_ControlClientes.Servicio_ControlClientes>();
            // The probe is created before the restart so the startup request isn't missed.
            Sonda sonda = Sonda.Escuchar(typeof(SAEvento_SolicitarAccionesPendientes));
            // Stopped and started again even if already running, so the test sees a real startup
            // on a new port.
            Programa.Servidor.FinalizarServicio(s);
            Programa.Servidor.ConfiguracionNucleo.DireccionServidor.Puerto = PuertoLibre();
            Programa.Servidor.IniciarServicio(s);

            Assert.True(s.Iniciado);
            Assert.NotNull(sonda.Esperar<SAEvento_SolicitarAccionesPendientes>(e => e.IDServicioOrigen == 1));
            using (ClientePC cliente = new ClientePC())
                Assert.True(cliente.Tcp.Connected);
        }

        [Fact]
        public void SolicitarConexionBD_RespondeConLaCadenaDeConexion()
        {
            Assert.True(Servicio.Iniciado);
            using (ClientePC cliente = new ClientePC())
            {
                cliente.Enviar(new PGEvento_SolicitarConexionBD());
                PGEvento_InformarConexionBD respuesta = cliente.Recibir<PGEvento_InformarConexionBD>();
                Assert.NotNull(respuesta);
                // The client gets exactly the application's configured connection string.
                Assert.Equal(global::BD.Properties.Settings.Default.ConexionBD, respuesta.CadenaConexion);
                Assert.EndsWith("PAServidor.db", respuesta.CadenaConexion);
            }
        }

        [Fact]
        public void EventoDeCliente_VaAlBusConElOrigenSellado()
        {
            Assert.True(Servicio.Iniciado);
            Sonda sonda = Sonda.Escuchar(typeof(PGEvento_CodigoInicializacionSistema), typeof(PGEventoIP));
            using (ClientePC cliente = new ClientePC())
            {
                cliente.Enviar(new PGEvento_CodigoInicializacionSistema { Codigo = "C020" });
                cliente.Enviar(new PGEventoIP { Origen = new PGDireccionTCP("10.1.1.1", 1) });
                Assert.NotNull(sonda.Esperar<PGEvento_CodigoInicializacionSistema>(e => e.Codigo == "C020"));
                // The exact-type check excludes subclasses of PGEventoIP, which the probe can also
                // catch.
                PGEventoIP ip = sonda.Esperar<PGEventoIP>(e => e.GetType() == typeof(PGEventoIP));
                Assert.Equal(cliente.Direccion, ip.Origen.ToString());
            }
        }

        [Fact]
        public void ActivacionApartado_CuentaInstanciasReenviaEventosVivosYActualizaLaRejilla()
        {
            var s = Servicio;
            int id = ++_Contador;
            // A kept event for all destinations, sent before any client connects; only the resend
            // on activation can deliver it.
            Programa.Servidor.EnviarEvento(null, new PGEventoUsuario { IDEventoUsuario = id, Mantener = true, Destinos = { new PGDestino_Todos() } });
            // Gives the service time to store the event before the client activates.
            System.Threading.Thread.Sleep(300);
            using (ClientePC cliente = new ClientePC())
            {
                cliente.ActivarApartado(7, true);
                Assert.NotNull(cliente.Recibir<PGEventoUsuario>(e => e.IDEventoUsuario == id));
                // Column 1 lists the client's active apartados; Programa.Esperar is used because
                // the grid updates asynchronously.
                Assert.True(Programa.Esperar(() => Filas(s).Any(f => f[0] == cliente.Direccion && f[1] == "7")));

                cliente.ActivarApartado(7, true);
                cliente.ActivarApartado(8, true);
                // Activations are counted per apartado: a second 7 shows as "7(x2)", and apartados
                // are separated by ';'.
                Assert.True(Programa.Esperar(() => Filas(s).Any(f => f[0] == cliente.Direccion && f[1] == "7(x2);8")));

                cliente.ActivarApartado(7, false);
                cliente.ActivarApartado(8, false);
                // Each deactivation removes one instance, so 7 falls back to a single instance and
                // 8 disappears.
                Assert.True(Programa.Esperar(() => Filas(s).Any(f => f[0] == cliente.Direccion && f[1] == "7")));
                cliente.ActivarApartado(7, false);
                // With no apartados left, the client's row disappears.
                Assert.True(Programa.Esperar(() => !Filas(s).Any(f => f[0] == cliente.Direccion)));
            }
        }

        [Fact]
        public void EventoUsuario_VaALosDestinosMenosExcepcionesYSeMantieneHastaEliminarlo()
        {
            Assert.True(Servicio.Iniciado);
            int id = ++_Contador;
            using (ClientePC a = new ClientePC())
            using (ClientePC b = new ClientePC())
            {
                a.ActivarApartado(1, true, 201);
                b.ActivarApartado(1, true, 202);
                // Gives both activations time to register users 201 and 202 before the event is
                // sent.
                System.Threading.Thread.Sleep(500);
                // The exception for user 202 must hold even though PGDestino_Todos includes b.
                Programa.Servidor.EnviarEvento(null, new PGEventoUsuario { IDEventoUsuario = id, Mantener = true, Destinos = { new PGDestino_Todos() }, Excepciones = { new PGDestino_Usuario(202) } });
                Assert.NotNull(a.Recibir<PGEventoUsuario>(e => e.IDEventoUsuario == id));
                // Negative checks wait 1 s rather than 5 s; a late delivery after that would go
                // unnoticed.
                Assert.Null(b.Recibir<PGEventoUsuario>(e => e.IDEventoUsuario == id, 1000));

                // Pending actions from part 016 go each to its destinations
                SAEvento_InformacionAccionesPendientes info = new SAEvento_InformacionAccionesPendientes();
                // Addressed to user 202 only, with an ID different from the kept event's.
                info.ListaEventosAccionPendientes.Add(new SAEvento_NuevaAccionPendiente { IDEventoUsuario = id + 1, Destinos = { new PGDestino_Usuario(202) } });
                Programa.Servidor.EnviarEvento(null, info);
                Assert.NotNull(b.Recibir<SAEvento_NuevaAccionPendiente>(e => e.IDEventoUsuario == id + 1));
                Assert.Null(a.Recibir<SAEvento_NuevaAccionPendiente>(e => e.IDEventoUsuario == id + 1, 1000));

                // Kept: a screen opened later gets it, until it is dropped
                a.ActivarApartado(2, true, 201);
                // A new activation by the same client gets the kept event again.
                Assert.NotNull(a.Recibir<PGEventoUsuario>(e => e.IDEventoUsuario == id));
                Programa.Servidor.EnviarEvento(null, new PGEvento_EliminarEventoUsuario { IDEventoUsuario = id });
                // Gives the removal time to be processed before the next activation.
                System.Threading.Thread.Sleep(300);
                a.ActivarApartado(3, true, 201);
                Assert.Null(a.Recibir<PGEventoUsuario>(e => e.IDEventoUsuario == id, 1000));
            }
        }

        [Fact]
        public void EnviarEventoTCP_LlegaALaDireccion()
        {
            Assert.True(Servicio.Iniciado);
            TcpListener escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            try
            {
                int puerto = ((IPEndPoint)escucha.LocalEndpoint).Port;
                // The service opens an outbound connection to this address and sends the event,
                // framed the same way.
                Programa.Servidor.EnviarEvento(null, new PGEvento_EnviarEventoTCP
                {
                    DireccionTCP = new PGDireccionTCP("127.0.0.1", puerto),
                    Evento = new PGEvento_InformarConexionBD { CadenaConexion = "directo" }
                });
                // Accepted after sending: the started listener queues the incoming connection
                // until then.
                var aceptar = escucha.AcceptTcpClientAsync();
                Assert.True(aceptar.Wait(5000));
                using (ClientePC par = new ClientePC(aceptar.Result))
                    Assert.NotNull(par.Recibir<PGEvento_InformarConexionBD>(e => e.CadenaConexion == "directo"));
            }
            finally
            {
                escucha.Stop();
            }
        }

        [Fact]
        public void EventoDelBus_VaALosClientesCuyosApartadosLoPidieron()
        {
            Assert.True(Servicio.Iniciado);
            using (ClientePC pide = new ClientePC())
            using (ClientePC otro = new ClientePC())
            {
                // Each client asks only for the class named here, so only pide subscribes to the
                // code event.
                pide.ActivarApartado(4, true, 0, typeof(PGEvento_CodigoInicializacionSistema).FullName);
                otro.ActivarApartado(4, true, 0, typeof(PGEvento_Timer1m).FullName);
                System.Threading.Thread.Sleep(500);
                string codigo = "B" + ++_Contador;
                Programa.Servidor.EnviarEvento(null, new PGEvento_CodigoInicializacionSistema { Codigo = codigo });
                Assert.NotNull(pide.Recibir<PGEvento_CodigoInicializacionSistema>(e => e.Codigo == codigo));
                Assert.Null(otro.Recibir<PGEvento_CodigoInicializacionSistema>(e => e.Codigo == codigo, 1000));
            }
        }

        [Fact]
        public void ConexionPerdida_QuitaElCliente_YFinalizarCierraElServidor()
        {
            var s = Servicio;
            string direccion;
            // Dispose closes the socket; the service must notice the lost connection by itself.
            using (ClientePC cliente = new ClientePC())
            {
                direccion = cliente.Direccion;
                cliente.ActivarApartado(5, true);
                Assert.True(Programa.Esperar(() => Filas(s).Any(f => f[0] == direccion)));
            }
            Assert.True(Programa.Esperar(() => !Filas(s).Any(f => f[0] == direccion)));

            // Once the service stops, nothing listens on the port, so a new connection is refused
            // with SocketException.
            Programa.Servidor.FinalizarServicio(s);
            try
            {
                Assert.Throws<SocketException>(() => new ClientePC());
            }
            finally
            {
                // Restarted in finally, so later tests find the service running on the same port.
                Programa.Servidor.IniciarServicio(s);
            }
        }
    }
}
