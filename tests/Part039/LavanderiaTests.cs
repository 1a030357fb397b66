/*
 * Runs the laundry service's websocket server on /Lav and plays both sides around it. On one side
 * are the handhelds and clients that connect to it; on the other is the remote client's server,
 * which the service itself connects to. Arrancar restarts the shared service with a given
 * configuration, Conectar opens a connection with the cookies the service checks, and Orden builds
 * binary messages. Results are read from the database, from the replies, or from the window's
 * message grid through Filas and Registrado. Tests that add companies delete them all in finally,
 * since the service checks their count against the licence when it starts.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using BD;
using Eventos;
using PAComun.Clases;
using PAComun.Clases.ServicioMigracion;
using PGNucleo;
using WebSocketSharp;
using WebSocketSharp.Server;
using Xunit;
using Servicio = Servicio_Lavanderia.Servicio_Lavanderia;

namespace PAServidor.Tests.Part039
{
    /// <summary>The remote laundry client's server, played by the tests: what it receives, and its session.</summary>
    public class ClienteRemoto : WebSocketBehavior
    {
        /// <summary>
        /// Static because the server makes a new behaviour instance per session; the tests reach
        /// the latest session, its type cookie and everything it received through these fields.
        /// </summary>
        public static BlockingCollection<MessageEventArgs> Recibidos = new BlockingCollection<MessageEventArgs>();
        public static ClienteRemoto Sesion;
        public static string Tipo;

        protected override void OnOpen()
        {
            // The service identifies itself with the TIPO cookie; the start test expects CLIENT.
            Tipo = Context.CookieCollection["TIPO"]?.Value;
            Sesion = this;
        }

        /// <summary>
        /// Every message, text or binary, goes into one queue that the tests drain with TryTake.
        /// </summary>
        protected override void OnMessage(MessageEventArgs e) => Recibidos.Add(e);

        public void Enviar(string texto) => Send(texto);

        public void Enviar(byte[] datos) => Send(datos);
    }

    [Collection("Lavanderia")]
    public class LavanderiaTests
    {
        // The service's websocket server is static and keeps the port it was first made with.
        private static readonly int Puerto = PuertoLibre();
        /// <summary>
        /// Port for the fake remote client server, set as ClientePuerto by ConCliente.
        /// </summary>
        private static readonly int PuertoCliente = PuertoLibre();
        private const string Clave = "clave-pistola";

        // The program starts on a new database: before a test writes its data.
        static LavanderiaTests() => Assert.NotNull(Programa.Servidor);

        /// <summary>
        /// Port 0 gets a free port from the system; it is read and released at once for later use.
        /// </summary>
        private static int PuertoLibre()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }

        /// <summary>
        /// The shared service is stopped before its configuration is set and started again, so each
        /// test runs on its own configuration. With none given, only the port and the handheld
        /// password are set.
        /// </summary>
        private static Servicio Arrancar(object configuracion = null)
        {
            Servicio servicio = Programa.Servicio<Servicio>();
            Programa.Servidor.FinalizarServicio(servicio);
            servicio.Configuracion = configuracion ?? new ConfiguracionLavanderias { Puerto = Puerto, Password = Clave };
            Programa.Servidor.IniciarServicio(servicio);
            Assert.True(servicio.Iniciado);
            return servicio;
        }

        /// <summary>
        /// Adds the remote client's address and login, a migration every 5 minutes and 30 days of
        /// history; the Timer10s tests change single fields of it.
        /// </summary>
        private static ConfiguracionLavanderias ConCliente() => new ConfiguracionLavanderias
        {
            Puerto = Puerto, Password = Clave, IpCliente = "127.0.0.1", ClientePuerto = PuertoCliente, Usuario = "lavanderia", ClientePass = "secreto",
            TiempoMigracion = 5, UnidadesMigracion = TipoUnidadTiempoMigracion.minutos, DiasBorrarHistorial = 30
        };

        /// <summary>The remote client's server on 127.0.0.1; the service connects to it on start.</summary>
        private static WebSocketServer Remoto()
        {
            // Empties what earlier tests received and forgets their session, so waiting on Sesion
            // != null sees only the connection to this server.
            while (ClienteRemoto.Recibidos.TryTake(out _)) { }
            ClienteRemoto.Sesion = null;
            WebSocketServer servidor = new WebSocketServer(IPAddress.Loopback, PuertoCliente);
            servidor.AddWebSocketService<ClienteRemoto>("/Lav");
            servidor.Start();
            return servidor;
        }

        private static string[][] Filas(Servicio servicio)
        {
            // Rows are read on the window's thread. Column 1 holds the sender, column 2 the
            // receiver and column 3 the text, as the LogSrv test shows.
            DataGridView rejilla = (DataGridView)servicio.Ventana.Controls.Find("ListaMensajes", true).Single();
            return Programa.EnVentana(() => rejilla.Rows.Cast<DataGridViewRow>()
                .Select(f => f.Cells.Cast<DataGridViewCell>().Select(c => (string)c.Value).ToArray()).ToArray());
        }

        /// <summary>
        /// True once some row's text equals texto exactly within the wait.
        /// </summary>
        private static bool Registrado(Servicio servicio, string texto) => Programa.Esperar(() => Filas(servicio).Any(f => f[3] == texto));

        /// <summary>A handheld (GUN) or client (CLIENT) on "/Lav", with its cookies; answers go to respuestas.</summary>
        private static WebSocket Conectar(BlockingCollection<MessageEventArgs> respuestas, string tipo = "GUN", string pass = Clave, string id = null)
        {
            // The cookies carry the type, IP and password; ID is sent only for a client, whose
            // company user name it holds.
            WebSocket ws = new WebSocket($"ws://127.0.0.1:{Puerto}/Lav");
            ws.SetCookie(new WebSocketSharp.Net.Cookie("TIPO", tipo));
            ws.SetCookie(new WebSocketSharp.Net.Cookie("IP", "127.0.0.9"));
            ws.SetCookie(new WebSocketSharp.Net.Cookie("PASS", pass));
            if (id != null)
                ws.SetCookie(new WebSocketSharp.Net.Cookie("ID", id));
            ws.OnMessage += (s, e) => respuestas.Add(e);
            // A refused connection leaves ReadyState other than Open, and the tests check that
            // state rather than catching anything.
            ws.Connect();
            return ws;
        }

        /// <summary>
        /// Protocol byte, order byte, then the UTF-8 text; Orden(0xFF, 1, "x") gives FF 01 78.
        /// </summary>
        private static byte[] Orden(byte protocolo, byte orden, string texto) =>
            new[] { protocolo, orden }.Concat(Encoding.UTF8.GetBytes(texto)).ToArray();

        /// <summary>
        /// Decodes RawData, so it works for binary replies as well as text ones.
        /// </summary>
        private static string Texto(MessageEventArgs e) => Encoding.UTF8.GetString(e.RawData);

        private static LAV_Prenda Prenda(string tag, Action<LAV_Prenda> datos = null)
        {
            using (BDDataContext dc = new BDDataContext())
            {
                // IDTipoPrenda is 1 unless datos changes it. datos runs before the insert, so its
                // values go into the row.
                LAV_Prenda p = new LAV_Prenda { IDTag = tag, IDTipoPrenda = 1 };
                datos?.Invoke(p);
                dc.LAV_Prendas.InsertOnSubmit(p);
                dc.SubmitChanges();
                return p;
            }
        }

        /// <summary>
        /// Reads the stamp the database gave the row, for requests that ask for changes after it.
        /// </summary>
        private static long Stamp(string tag)
        {
            using (BDDataContext dc = new BDDataContext())
                return Convert.ToInt64(dc.EjecutarConsultaSQL($"select stamp from LAV_Prenda where IDTag = '{tag}'").Rows[0][0]);
        }

        private static void Empresa(int id, string usuario, string pass, string nombre = "Residencia")
        {
            using (BDDataContext dc = new BDDataContext())
            {
                dc.LAV_Empresas.InsertOnSubmit(new LAV_Empresa { ID = id, Usuario = usuario, Pass = pass, Nombre = nombre });
                dc.SubmitChanges();
            }
        }

        private static void BorrarEmpresas()
        {
            // Removes every company, not just the test's own.
            using (BDDataContext dc = new BDDataContext())
                dc.ExecuteCommand("DELETE FROM LAV_Empresa");
        }

        [Fact]
        public void Arranque_MasEmpresasQueLaLicencia_NoSirveLav()
        {
            // One company exists but the licence allows none, so at start the service refuses to
            // serve /Lav.
            Empresa(901, "usuario901", "p");
            try
            {
                Servicio servicio = Arrancar();
                Assert.True(Registrado(servicio, "La licencia solo permite gestionar 0 empresas"));
                var respuestas = new BlockingCollection<MessageEventArgs>();
                // No handheld connection can open.
                using (WebSocket ws = Conectar(respuestas))
                    Assert.NotEqual(WebSocketState.Open, ws.ReadyState);
            }
            finally
            {
                // Removed in finally so that later starts aren't refused.
                BorrarEmpresas();
            }
        }

        [Fact]
        public void Arranque_SirveLavYConectaConElClienteRemoto_LaParadaQuitaLav()
        {
            // The fake remote server is up before the service starts, so the service's connect at
            // start finds it.
            WebSocketServer remoto = Remoto();
            try
            {
                Servicio servicio = Arrancar(ConCliente());
                // The service connects as soon as it starts and identifies itself as CLIENT.
                Assert.True(Programa.Esperar(() => ClienteRemoto.Sesion != null));
                Assert.Equal("CLIENT", ClienteRemoto.Tipo);
                Assert.True(Registrado(servicio, "Abierta conexión con servidor remoto"));
                using (WebSocket ws = Conectar(new BlockingCollection<MessageEventArgs>()))
                    Assert.Equal(WebSocketState.Open, ws.ReadyState);

                // Stopping the service removes /Lav, so the same port no longer accepts a
                // connection there.
                Programa.Servidor.FinalizarServicio(servicio);
                using (WebSocket ws = Conectar(new BlockingCollection<MessageEventArgs>()))
                    Assert.NotEqual(WebSocketState.Open, ws.ReadyState);
            }
            finally
            {
                remoto.Stop();
            }
        }

        [Fact]
        public void Conexion_PistolaYClienteIdentificados_LosDemasCerrados()
        {
            Servicio servicio = Arrancar();
            // The company is added after the start, so the licence count made at start doesn't
            // keep /Lav shut.
            Empresa(902, "cliente902", "pass902", "Residencia Norte");
            try
            {
                var respuestas = new BlockingCollection<MessageEventArgs>();
                using (WebSocket pistola = Conectar(respuestas))
                {
                    // A handheld with the service password is identified.
                    Assert.True(Registrado(servicio, "Identificada conexión"));
                    Assert.Equal(WebSocketState.Open, pistola.ReadyState);
                }
                using (WebSocket cliente = Conectar(respuestas, "CLIENT", "pass902", "cliente902"))
                {
                    // A client is logged under "Cliente " plus its company's Nombre once ID and
                    // PASS match that company's Usuario and Pass.
                    Assert.True(Programa.Esperar(() => Filas(servicio).Any(f => f[1] == "Cliente Residencia Norte" && f[3] == "Identificada conexión")));
                    Assert.Equal(WebSocketState.Open, cliente.ReadyState);
                }
                // A wrong handheld password, a wrong client password and an unknown type are each
                // closed by the service.
                using (WebSocket mala = Conectar(respuestas, "GUN", "otra"))
                    Assert.True(Programa.Esperar(() => mala.ReadyState == WebSocketState.Closed));
                using (WebSocket mala = Conectar(respuestas, "CLIENT", "mal", "cliente902"))
                    Assert.True(Programa.Esperar(() => mala.ReadyState == WebSocketState.Closed));
                using (WebSocket mala = Conectar(respuestas, "OTRO"))
                    Assert.True(Programa.Esperar(() => mala.ReadyState == WebSocketState.Closed));
                Assert.True(Registrado(servicio, "Datos de conexión incorrectos"));
                Assert.True(Registrado(servicio, "Tipo de conexión desconocida"));
            }
            finally
            {
                BorrarEmpresas();
            }
        }

        [Fact]
        public void Texto_TagsInidataYApk()
        {
            Arrancar();
            // The apk files are read from an Update folder under the current directory, which is
            // deleted in finally.
            string carpeta = Path.Combine(Environment.CurrentDirectory, "Update");
            Directory.CreateDirectory(carpeta);
            var respuestas = new BlockingCollection<MessageEventArgs>();
            try
            {
                using (WebSocket ws = Conectar(respuestas))
                {
                    // With no tags known the reply is "tags0", and with no apk in the folder the
                    // version is "0.0.0". TryTake waits up to 5 s for each reply.
                    ws.Send("tags");
                    Assert.True(respuestas.TryTake(out MessageEventArgs r, 5000));
                    Assert.Equal("tags0", r.Data);

                    ws.Send("tagnex");
                    Assert.True(respuestas.TryTake(out r, 5000));
                    Assert.Equal("0.0.0", r.Data);

                    File.WriteAllBytes(Path.Combine(carpeta, "TagNex_1.2.3.apk"), new byte[] { 1, 2, 3 });
                    File.WriteAllBytes(Path.Combine(carpeta, "TagNex_1.10.0.apk"), new byte[] { 4 });
                    // Versions compare part by part as numbers, so 1.10.0 is newer than 1.2.3 even
                    // though it sorts first as text.
                    ws.Send("TagNex-demo");
                    Assert.True(respuestas.TryTake(out r, 5000));
                    Assert.Equal("1.10.0", r.Data);
                    // update sends the bytes of the newest apk, here the single byte 4.
                    ws.Send("update");
                    Assert.True(respuestas.TryTake(out r, 5000));
                    Assert.Equal(new byte[] { 4 }, r.RawData);

                    using (BDDataContext dc = new BDDataContext())
                        dc.ExecuteCommand("INSERT INTO LAV_Talla (Nombre) VALUES ('XL')");
                    // The dump starts with "ID\n0\n" and then gives each table by name with its
                    // rows; the inserted size XL shows up under LAV_Talla.
                    ws.Send("inidata");
                    Assert.True(respuestas.TryTake(out r, 5000));
                    string datos = Texto(r);
                    Assert.StartsWith("ID\n0\nLAV_Talla\n", datos);
                    Assert.Contains("\nXL\n", datos);
                    Assert.Contains("\nLAV_Empresa\n", datos);
                }
            }
            finally
            {
                Directory.Delete(carpeta, true);
            }
        }

        [Fact]
        public void Binario_TablasDesdeUnStamp()
        {
            Arrancar();
            // Unique tags keep these rows apart from those of other tests in the same database.
            string a = "A-" + Guid.NewGuid(), b = "B-" + Guid.NewGuid(), c = "C-" + Guid.NewGuid();
            Prenda(a);
            // The stamp of a, taken before b and c exist; only later changes count.
            long desde = Stamp(a);
            Prenda(b);
            Prenda(c);
            // Deleting c after it was made puts it among the deleted tags.
            using (BDDataContext dc = new BDDataContext())
                dc.ExecuteCommand("DELETE FROM LAV_Prenda WHERE IDTag = {0}", c);

            var respuestas = new BlockingCollection<MessageEventArgs>();
            using (WebSocket ws = Conectar(respuestas))
            {
                // Protocol 0xFF, order 0, then the stamp as the 8 little-endian bytes BitConverter
                // writes on this platform.
                ws.Send(new byte[] { 0xFF, 0 }.Concat(BitConverter.GetBytes(desde)).ToArray());
                Assert.True(respuestas.TryTake(out MessageEventArgs r, 5000));
                string datos = Texto(r);
                Assert.StartsWith("ID\n0\n", datos);
                // a's own stamp equals desde and a is not sent, so only rows with a greater stamp
                // come back.
                Assert.DoesNotContain(a, datos);
                Assert.Contains("\n" + b + "\n", datos);
                // c comes back under LAV_TagBorrado, the list of deleted tags.
                Assert.Contains("LAV_TagBorrado\n", datos);
                Assert.Contains("\n" + c + "\n", datos);
                Assert.Contains("\nVLAV_Permiso\n", datos);
                Assert.Contains("\nPAC_Persona\n", datos);
            }
        }

        [Fact]
        public void Binario_PistolaGuardaEstadosPrendasYBusquedas()
        {
            Servicio servicio = Arrancar();
            string tag = "P-" + Guid.NewGuid(), otra = "O-" + Guid.NewGuid();
            // One garment as fields, one per line; a second garment is appended whole after it.
            // Logs and garments are emptied below so that the demo count starts at zero.
            string prenda = tag + "\n0\n1\n1\n1\n1\n4\n1\n3\n1\n2\n1\n1\n\n\nLavandería\nK1\n2026-01-02\n2026-01-03\n\nTrue\n\n\n";
            // Demo mode registers up to 20 garments in all.
            using (BDDataContext dc = new BDDataContext())
                dc.ExecuteCommand("DELETE FROM LAV_Log; DELETE FROM LAV_Prenda");
            var respuestas = new BlockingCollection<MessageEventArgs>();
            using (WebSocket ws = Conectar(respuestas))
            {
                // The licence allows no garments: not even one is registered outside demo mode.
                ws.Send(Orden(0xFF, 2, prenda));
                // The same garment sent as order 20 under protocol 0xDE is registered, and the log
                // counts 1.
                ws.Send(Orden(0xDE, 20, prenda));
                Assert.True(Registrado(servicio, "Recibidas 1 altas desde pistola"));
                // A garment that can't be stored (its tag is there already) doesn't keep out the next one.
                ws.Send(Orden(0xDE, 20, prenda + prenda.Replace(tag, otra)));
                // State change: tag, state 5, time, a 0 and user 7, which land in a LAV_Log row.
                ws.Send(Orden(0xFF, 1, tag + "\n5\n2026-05-01 10:00:00\n0\n7\n"));
                Assert.True(Registrado(servicio, "Recibidos 1 cambios de estado"));
                // Search: fields split by '|' into title, time, version and CSV.
                ws.Send(Orden(0xFF, 4, "Sábanas|2026-05-01 11:00:00|3|a;b\n"));
                Assert.True(Registrado(servicio, "Busquedas: 1 busquedas desde pistola"));
            }
            using (BDDataContext dc = new BDDataContext())
            {
                LAV_Prenda p = dc.LAV_Prendas.Single(x => x.IDTag == tag);
                // These values come from the garment text: the single 4 for IDTipoPrenda, True for
                // Perdida, and the first date for FechaCompra.
                Assert.Equal(4, p.IDTipoPrenda);
                Assert.True(p.Perdida);
                Assert.Equal(new DateTime(2026, 1, 2), p.FechaCompra);
                LAV_Log log = dc.LAV_Logs.Single(x => x.IDPrenda == p.ID);
                Assert.Equal(5, log.IDEstado);
                Assert.Equal(7, log.IDUsuario);
                // The second garment of the two-garment message was stored even though the first
                // was a duplicate.
                Assert.True(dc.LAV_Prendas.Any(x => x.IDTag == otra));
                Assert.Single(dc.LAV_Busquedas.Where(x => x.Titulo == "Sábanas" && x.Version == 3 && x.Csv == "a;b"));
            }
        }

        [Fact]
        public void Binario_ClienteBorraYActualizaSusPrendas_DevuelveElStampMayor()
        {
            Servicio servicio = Arrancar();
            Empresa(903, "cliente903", "pass903");
            try
            {
                string viejo = "V-" + Guid.NewGuid(), nuevo = "N-" + Guid.NewGuid(), ajeno = "J-" + Guid.NewGuid();
                Prenda(viejo, p => p.IDEmpresa = 903);
                Prenda(ajeno, p => p.IDEmpresa = 904);
                // Deletion record: a leading 1, the tag, the company, three blanks, then the
                // stamp.
                string Borrado(string tag, int empresa, int stamp) => $"1\n{tag}\n{empresa}\n\n\n\n{stamp}\n";
                // New-garment record for company 903 that ends in its stamp.
                string Alta(string tag, int stamp) => "1\n903\n2\n1\n1\n1\n6\n1\n\n8\n\n\n\n\n" + tag + "\n3\n\n\n\n\n\n\n2026-02-03\n\n\n\n\n\n" + stamp + "\n";
                var respuestas = new BlockingCollection<MessageEventArgs>();
                using (WebSocket ws = Conectar(respuestas, "CLIENT", "pass903", "cliente903"))
                {
                    // Order 3 carries two sections, bajas and cambios, each with its count. The
                    // service replies with the greatest stamp it saw: of 40, 41 and 55, that is
                    // 55.
                    ws.Send(Orden(0xFF, 3, "bajas\n2\n" + Borrado(viejo, 903, 40) + Borrado(ajeno, 903, 41) + "cambios\n1\n" + Alta(nuevo, 55)));
                    Assert.True(respuestas.TryTake(out MessageEventArgs r, 5000));
                    Assert.Equal("55", r.Data);
                }
                Assert.True(Registrado(servicio, "Cliente actualizado"));
                using (BDDataContext dc = new BDDataContext())
                {
                    // viejo belongs to company 903 and is deleted.
                    Assert.False(dc.LAV_Prendas.Any(x => x.IDTag == viejo));
                    // ajeno belongs to company 904, so a deletion sent by client 903 leaves it in
                    // place.
                    Assert.True(dc.LAV_Prendas.Any(x => x.IDTag == ajeno));
                    LAV_Prenda p = dc.LAV_Prendas.Single(x => x.IDTag == nuevo);
                    Assert.Equal(903, p.IDEmpresa);
                    Assert.Equal(6, p.IDTipoPrenda);
                    Assert.Equal(8, p.NumLavados);
                    Assert.True(p.AltaEnCliente);
                    Assert.Equal(new DateTime(2026, 2, 3), p.FechaCompra);
                }
            }
            finally
            {
                BorrarEmpresas();
            }
        }

        [Fact]
        public void ClienteRemoto_DatosSeGuardanYSeDevuelvenLosCambios_UnNumeroLimpiaLosCambios()
        {
            string local = "L-" + Guid.NewGuid(), remota = "R-" + Guid.NewGuid();
            Prenda(local);
            // A pending change for the local garment, which the service is to send to the remote
            // client.
            using (BDDataContext dc = new BDDataContext())
                dc.ExecuteCommand("INSERT INTO LAV_CambiosCliente (IDTag, EsBorrado) VALUES ({0}, 0)", local);
            WebSocketServer remoto = Remoto();
            try
            {
                Servicio servicio = Arrancar(ConCliente());
                Assert.True(Programa.Esperar(() => ClienteRemoto.Sesion != null));
                // The remote client sends a dump: company 905, colour 77 and one garment whose
                // last field, 900, is stored as rowcolumn.
                ClienteRemoto.Sesion.Enviar(Encoding.UTF8.GetBytes("ID\n905\nLAV_Color\n1\n77\nRojo\n#f00\nLAV_Prenda\n1\n"
                    + remota + "\n905\n77\n\n\n\n2\n\n4\n\n2026-03-04\n\n900\n"));
                // The request for changes (a stamp) may come first.
                MessageEventArgs r;
                // A request for changes is 9 bytes, a 0 followed by an 8-byte long as in the
                // Timer10s test, and is skipped.
                do Assert.True(ClienteRemoto.Recibidos.TryTake(out r, 10000));
                while (r.RawData.Length == 9);
                string datos = Texto(r);
                // The reply lists the pending changes, starting with LAV_TagBorrado. It holds the
                // local garment but not the one just received from the client.
                Assert.StartsWith("\u0003LAV_TagBorrado\n", datos);
                Assert.Contains("\n" + local + "\n", datos);
                Assert.DoesNotContain(remota, datos);
                Assert.True(Registrado(servicio, "Registros creados: 2, actualizados: 0, borrados: 0"));
                using (BDDataContext dc = new BDDataContext())
                {
                    Assert.Equal("Rojo", dc.EjecutarConsultaSQL("select Nombre from LAV_Color where ID = 77").Rows[0][0]);
                    LAV_Prenda p = dc.LAV_Prendas.Single(x => x.IDTag == remota);
                    Assert.Equal(905, p.IDEmpresa);
                    Assert.Equal(new DateTime(2026, 3, 4), p.FechaCompra);
                    Assert.True(dc.LAV_Empresas.Any(x => x.ID == 905));
                }
                // The last stamp received is kept in the stored service configuration as
                // rowcolumn.
                Assert.Equal(900, ((ConfiguracionLavanderias)PGConfiguracion.LeerDeBD(typeof(ConfiguracionLavanderias), PGConfiguracion.TipoConfiguracion.Servicio, 27)).rowcolumn);

                long stamp = Stamp(local);
                using (BDDataContext dc = new BDDataContext())
                    dc.ExecuteCommand("INSERT INTO LAV_CambiosCliente (IDTag, EsBorrado) VALUES ('otro', 1)");
                // A message that is just a number clears the changes up to that stamp. The local
                // garment's change goes, while 'otro', inserted after the stamp was read, stays.
                ClienteRemoto.Sesion.Enviar(Convert.ToInt64(new BDDataContext().EjecutarConsultaSQL("select max(stamp) from LAV_CambiosCliente where IDTag = '" + local + "'").Rows[0][0]).ToString());
                Assert.True(Registrado(servicio, "Limpieza finalizada"));
                using (BDDataContext dc = new BDDataContext())
                {
                    Assert.Equal(0, dc.EjecutarConsultaSQL("select count(*) from LAV_CambiosCliente where IDTag = '" + local + "'").Rows[0][0]);
                    Assert.Equal(1, dc.EjecutarConsultaSQL("select count(*) from LAV_CambiosCliente where IDTag = 'otro'").Rows[0][0]);
                }
            }
            finally
            {
                remoto.Stop();
            }
            // Company 905 arrived with the remote dump and is removed here.
            BorrarEmpresas();
        }

        [Fact]
        public void Timer1m_ReconectaYActualizaPlazasUnaVezAlDia()
        {
            int cliente, plaza;
            string tag = "Z-" + Guid.NewGuid();
            using (BDDataContext dc = new BDDataContext())
            {
                PAC_Persona persona = new PAC_Persona { NombreCompleto = "Residente" };
                PLA_Plaza p = new PLA_Plaza { Nombre = "Habitación 12" };
                dc.PAC_Personas.InsertOnSubmit(persona);
                dc.PLA_Plazas.InsertOnSubmit(p);
                dc.SubmitChanges();
                cliente = persona.ID;
                plaza = p.ID;
                // The zone links its name to the plaza.
                dc.PLA_Zonas.InsertOnSubmit(new PLA_Zona { Nombre = "Hab. 12", IDPlaza = plaza });
                dc.SubmitChanges();
                // The garment's owner is assigned the plaza. The update copies the plaza's Nombre,
                // not the zone's, into the garment's Situacion.
                dc.ExecuteCommand("INSERT INTO PLA_AsignacionPlazas (IDCliente, IDPlaza) VALUES ({0}, {1})", cliente, plaza);
            }
            Prenda(tag, x => x.IDPropietario = cliente);

            // The remote client is down at start; the minute tick connects again.
            Servicio servicio = Arrancar(ConCliente());
            // Set to yesterday by reflection so that the daily plaza update is due on the next
            // tick.
            FieldInfo ultima = typeof(Servicio).GetField("_UltimaActualizacionPlazas", BindingFlags.NonPublic | BindingFlags.Instance);
            ultima.SetValue(servicio, DateTime.Today.AddDays(-1));
            // The remote server starts only now, so at start the service found nothing to connect
            // to.
            WebSocketServer remoto = Remoto();
            try
            {
                Programa.Servidor.EnviarEvento(null, new PGEvento_Timer1m());
                Assert.True(Programa.Esperar(() => ClienteRemoto.Sesion != null, 10000));
                using (BDDataContext dc = new BDDataContext())
                    Assert.True(Programa.Esperar(() => dc.EjecutarConsultaSQL($"select Situacion from LAV_Prenda where IDTag = '{tag}'").Rows[0][0] as string == "Habitación 12"));
                using (BDDataContext dc = new BDDataContext())
                    Assert.Equal(plaza, dc.LAV_Prendas.Single(x => x.IDTag == tag).IDPlaza);
                // After the update, the stored day is today.
                Assert.Equal(DateTime.Today, ultima.GetValue(servicio));

                // Later the same day, nothing is updated again.
                using (BDDataContext dc = new BDDataContext())
                    dc.ExecuteCommand("UPDATE LAV_Prenda SET Situacion = 'a mano' WHERE IDTag = {0}", tag);
                Programa.Servidor.EnviarEvento(null, new PGEvento_Timer1m());
                // Gives the tick time to act before checking that Situacion was not rewritten.
                System.Threading.Thread.Sleep(1000);
                using (BDDataContext dc = new BDDataContext())
                    Assert.Equal("a mano", dc.LAV_Prendas.Single(x => x.IDTag == tag).Situacion);
            }
            finally
            {
                remoto.Stop();
            }
        }

        [Fact]
        public void Timer10s_CuandoTocaBorraPrendasViejasYPideCambiosAlCliente()
        {
            string vieja = "O-" + Guid.NewGuid(), reciente = "N-" + Guid.NewGuid(), otra = "O2-" + Guid.NewGuid();
            using (BDDataContext dc = new BDDataContext())
            {
                // Antenna state 66 is marked as an error; it is created once and reused by later
                // runs.
                if (!dc.LAV_TipoAntenaLogs.Any(x => x.ID == 66))
                {
                    dc.LAV_TipoAntenaLogs.InsertOnSubmit(new LAV_TipoAntenaLog { ID = 66, Nombre = "Fallo", Error = true });
                    dc.SubmitChanges();
                }
            }
            // Last seen 40 and 5 days ago, against DiasBorrarHistorial 30, so only the first is
            // old enough to delete.
            Prenda(vieja, p => { p.IDEstado = 66; p.FechaUltimaDeteccion = DateTime.Now.AddDays(-40); });
            Prenda(reciente, p => { p.IDEstado = 66; p.FechaUltimaDeteccion = DateTime.Now.AddDays(-5); });
            ConfiguracionLavanderias configuracion = ConCliente();
            // The stamp sent in the request for changes.
            configuracion.rowcolumn = 1234;
            WebSocketServer remoto = Remoto();
            try
            {
                Servicio servicio = Arrancar(configuracion);
                Assert.True(Programa.Esperar(() => ClienteRemoto.Sesion != null));
                System.Threading.Thread.Sleep(5500);
                Programa.Servidor.EnviarEvento(null, new PGEvento_Timer10s());
                Assert.True(ClienteRemoto.Recibidos.TryTake(out MessageEventArgs r, 15000));
                // The request for changes is byte 0 followed by rowcolumn as 8 little-endian
                // bytes.
                Assert.Equal(new byte[] { 0 }.Concat(BitConverter.GetBytes(1234L)).ToArray(), r.RawData);
                Assert.True(Registrado(servicio, "Se han borrado 1 registros de prendas viejas"));
                using (BDDataContext dc = new BDDataContext())
                {
                    Assert.False(dc.LAV_Prendas.Any(x => x.IDTag == vieja));
                    Assert.True(dc.LAV_Prendas.Any(x => x.IDTag == reciente));
                }

                // The next run is 5 minutes ahead: a tick before then does nothing.
                Prenda(otra, p => { p.IDEstado = 66; p.FechaUltimaDeteccion = DateTime.Now.AddDays(-40); });
                Programa.Servidor.EnviarEvento(null, new PGEvento_Timer10s());
                // No request arrives within 2 s, and the newly added old garment stays.
                Assert.False(ClienteRemoto.Recibidos.TryTake(out _, 2000));
                using (BDDataContext dc = new BDDataContext())
                    Assert.True(dc.LAV_Prendas.Any(x => x.IDTag == otra));
            }
            finally
            {
                remoto.Stop();
            }
        }

        [Fact]
        public void Timer10s_EnSegundos_MigraDeNuevoTrasEsosSegundos()
        {
            ConfiguracionLavanderias configuracion = ConCliente();
            configuracion.UnidadesMigracion = TipoUnidadTiempoMigracion.segundos;
            // A 2-second interval, so the second tick, 2.5 s after the first run, finds a run due
            // again.
            configuracion.TiempoMigracion = 2;
            WebSocketServer remoto = Remoto();
            try
            {
                Arrancar(configuracion);
                Assert.True(Programa.Esperar(() => ClienteRemoto.Sesion != null));
                System.Threading.Thread.Sleep(5500);
                Programa.Servidor.EnviarEvento(null, new PGEvento_Timer10s());
                Assert.True(ClienteRemoto.Recibidos.TryTake(out _, 15000));
                System.Threading.Thread.Sleep(2500);
                Programa.Servidor.EnviarEvento(null, new PGEvento_Timer10s());
                Assert.True(ClienteRemoto.Recibidos.TryTake(out _, 15000));
            }
            finally
            {
                remoto.Stop();
            }
        }

        [Fact]
        public void ConfiguracionWebsockets_SeGuardaComoPrivadaSinTocarLaDelServicio()
        {
            // The stored service configuration holds one password.
            new ConfiguracionLavanderias { Puerto = Puerto, Password = "guardada" }.EscribirEnBD(PGConfiguracion.TipoConfiguracion.Servicio, 27);
            // Started with the base websocket configuration type. It ends up stored as a private
            // ConfiguracionLavanderias, while the service entry keeps its own password.
            Arrancar(new ConfiguracionWebsockets { Puerto = Puerto, Password = "antigua" });
            var servicio = (ConfiguracionLavanderias)PGConfiguracion.LeerDeBD(typeof(ConfiguracionLavanderias), PGConfiguracion.TipoConfiguracion.Servicio, 27);
            var privada = (ConfiguracionLavanderias)PGConfiguracion.LeerDeBD(typeof(ConfiguracionLavanderias), PGConfiguracion.TipoConfiguracion.Privada, 27);
            Assert.Equal("guardada", servicio.Password);
            Assert.Equal("antigua", privada.Password);
        }

        [Fact]
        public void Ventana_GuardaLosUltimos500Mensajes()
        {
            Servicio servicio = Arrancar();
            // 510 messages go through the static LogSrv; the grid keeps the last 500, with the
            // newest at the end.
            for (int i = 0; i < 510; i++)
                Servicio.LogSrv("Mensaje " + i, "De", "A");
            string[][] filas = Filas(servicio);
            Assert.Equal(500, filas.Length);
            // Column 0 is skipped; the rest are sender, receiver and text.
            Assert.Equal(new[] { "De", "A", "Mensaje 509" }, filas.Last().Skip(1).ToArray());
        }
    }
}
