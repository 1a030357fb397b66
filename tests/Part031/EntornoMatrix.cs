/*
 * Builds the shared environment for the Matrix tests. It seeds BD with a zone, a hub resource, a
 * reader under it, a worker with PIN, card and access profile. It seeds the hub database with a
 * permission row and a card that BD lacks, so their removal can be observed, and then starts the
 * service. The test side plays the hub's network ends: a TcpListener on 16666 that the service
 * connects to, with a thread per connection that records what it receives, and a UdpClient on
 * 10378 that RecibirUdp filters. Tests talk to the hub link through Enviar and Recibir, and read
 * the window through FilaDispositivo.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BD;
using PAComun.ConfiguracionRecursosXML;
using PAComun.ServicioIntegracionMatrix;
using Xunit;

namespace PAServidor.Tests.Part031
{
    /// <summary>
    /// Makes xUnit create one BaseDatosHub for every class in the "IntegracionMatrix" collection
    /// and pass it to EntornoMatrix's constructor.
    /// </summary>
    [CollectionDefinition("IntegracionMatrix")]
    public class ColeccionMatrix : ICollectionFixture<BaseDatosHub>
    {
    }

    /// <summary>
    /// An NX0410 hub at 127.0.0.1 (its MySQL is BaseDatosHub, its TCP 16666 and UDP 10378 are played here) with a zoned PL3000
    /// reader, a worker with a card, and the service started as the program does just behind the licence check.
    /// </summary>
    public class EntornoMatrix : IDisposable
    {
        /// <summary>
        /// Colon form, as stored in the hub's configuration; frames carry the same address without
        /// colons, which is RecibirUdp's default mac.
        /// </summary>
        public const string MAC = "00:1A:2B:3C:4D:5E";
        public const string LECTOR = "LECTOR0001";
        public const string TARJETA = "12345678AB";

        public BaseDatosHub Hub;
        public Servicio_IntegracionMatrix.Servicio_IntegracionMatrix Servicio;
        /// <summary>
        /// Both sockets are bound when the fixture is built, so ports 16666 and 10378 must be free
        /// on loopback at that moment.
        /// </summary>
        public TcpListener Escucha = new TcpListener(IPAddress.Loopback, 16666);
        public UdpClient Udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 10378));
        /// <summary>
        /// Written by the accept thread and read by Enviar on test threads, hence volatile; it
        /// always holds the most recent connection only.
        /// </summary>
        public volatile NetworkStream Conexion;
        public int IDZona, IDHub, IDLector, IDTrabajador, IDTarjeta, IDPerfil;

        /// <summary>
        /// Inserts one row in its own context and returns its key, read by reflection from property
        /// ID or, failing that, IDPersona, as it stands after SubmitChanges. A type with neither
        /// property, or a null value, yields 0; that is why link rows such as ACC_Perfil_Recurso
        /// are created without using the result.
        /// </summary>
        public static int Crear<T>(T fila) where T : class
        {
            using (BDDataContext dc = new BDDataContext())
            {
                dc.GetTable<T>().InsertOnSubmit(fila);
                dc.SubmitChanges();
                return (int)((typeof(T).GetProperty("ID") ?? typeof(T).GetProperty("IDPersona"))?.GetValue(fila) ?? 0);
            }
        }

        public EntornoMatrix(BaseDatosHub hub)
        {
            Hub = hub;
            // The fixture depends on the program's server already running; without it, nothing
            // below can start the service.
            Assert.NotNull(Programa.Servidor);
            // Started before the service so that the service's first connection attempt is queued
            // and Escucha.Pending() can see it.
            Escucha.Start();
            IDZona = Crear(new PLA_Zona { Nombre = "Recepción", IDTipoZona = 1, IDPadre = 1 });
            // ConfiguradoCOM true with Configurado false marks a hub that already has its address
            // but still needs configuring; the new-hub test uses ConfiguradoCOM false to get UDP
            // addressing instead.
            IDHub = Crear(new REC_Recurso { Nombre = "Concentrador", IDTipoRecurso = -20,
                Configuracion = new NX0410 { DireccionMAC = MAC, DireccionIP = "127.0.0.1", MascaraRed = "255.0.0.0", Gateway = "127.0.0.1", ConfiguradoCOM = true, Configurado = false }.Serializar() });
            IDLector = Crear(new REC_Recurso { Nombre = "Lector", Descripcion = "Puerta principal", IDTipoRecurso = (int)REC_Recurso.Tipo.PL3000_Lector, IDRecursoPadre = IDHub, NSerie = LECTOR, IDZona = IDZona,
                Configuracion = new NX0120_En_NX0410().Serializar() });
            IDTrabajador = Crear(new PAC_Persona { NombreCompleto = "Ana Pérez", PIN = "4321" });
            Crear(new TRA_Trabajador { IDPersona = IDTrabajador, NombreCompleto = "Ana Pérez" });
            IDTarjeta = Crear(new REC_Recurso { Nombre = "Tarjeta", IDTipoRecurso = -3, NSerie = TARJETA, IDPersona = IDTrabajador });
            IDPerfil = Crear(new ACC_Perfil { Nombre = "Personal" });
            Crear(new ACC_Perfil_Recurso { IDPerfil = IDPerfil, IDRecurso = IDLector });
            Crear(new ACC_Persona { IDPersona = IDTrabajador, IDPerfil = IDPerfil });
            // Seeded so that tests can watch them go: _Permiso is expected empty after
            // configuration, and card 999 is expected removed by the sync.
            Hub.Sql("INSERT INTO _Permiso VALUES (1)");
            Hub.Sql("INSERT INTO ACC_Tarjeta (ID, Codigo, IDPerfil) VALUES (999, 'SOBRANTE01', 1)"); // a card that BD no longer has

            Servicio = Programa.Servicio<Servicio_IntegracionMatrix.Servicio_IntegracionMatrix>();
            // The broadcast address is loopback, where Udp listens. The other two flags are what
            // make known card passes become PREA_Fichajes rows and card passes produce
            // localizations in the tests.
            Servicio.Configuracion = new CfgServicioIntegracionMatrix { DireccionBroadcast = "127.0.0.1", UsarPasosTarjetaControlPresencia = true, LocalizarAccesoTarjeta = true };
            Programa.Servidor.IniciarServicio(Servicio);
            // Only recorded, not asserted, so a service that never connects shows up as the single
            // failing link test rather than as a failed fixture.
            Conectado = Programa.Esperar(() => Escucha.Pending());
            // Background thread, so the endless accept loop does not keep the test process alive.
            new Thread(Atender) { IsBackground = true }.Start();
        }

        /// <summary>Plays the hub's TCP side: takes each (re)connection, answers the service's pings and keeps what it sends.</summary>
        private void Atender()
        {
            try
            {
                while (true)
                {
                    // Every accept replaces Conexion, so after the service reconnects (for example
                    // after a restart) Enviar writes on the new link.
                    NetworkStream conexion = Escucha.AcceptTcpClient().GetStream();
                    Conexion = conexion;
                    new Thread(() =>
                    {
                        byte[] buffer = new byte[1024];
                        int n;
                        try
                        {
                            // Each read of up to 1024 bytes is appended to _Recibido and answered
                            // with "<TU>" when it contains one. The loop ends when Read returns 0
                            // because the service closed the link, or when it throws.
                            while ((n = conexion.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                string texto = Encoding.ASCII.GetString(buffer, 0, n);
                                lock (_Recibido)
                                    _Recibido.Append(texto);
                                if (texto.Contains("<TU>"))
                                    conexion.Write(Encoding.ASCII.GetBytes("<TU>"), 0, 4);
                            }
                        }
                        catch (Exception) { }
                    }) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Collects text from every connection for the fixture's whole life and is never cleared,
        /// so Recibir also matches text sent before the call.
        /// </summary>
        private readonly StringBuilder _Recibido = new StringBuilder();
        /// <summary>
        /// Set once in the constructor, after the service has had Esperar's default wait to
        /// connect.
        /// </summary>
        public bool Conectado;

        public void Enviar(string mensaje)
        {
            // Wraps the message in angle brackets, so Enviar("BO") writes "<BO>". A connection
            // must have been accepted first, because Conexion is used as it is.
            byte[] datos = Encoding.ASCII.GetBytes("<" + mensaje + ">");
            Conexion.Write(datos, 0, datos.Length);
        }

        /// <summary>Waits until the service has sent texto on the hub's link.</summary>
        public bool Recibir(string texto, int ms)
        {
            return Programa.Esperar(() => { lock (_Recibido) return _Recibido.ToString().Contains(texto); }, ms);
        }

        /// <summary>The next UDP frame that the service sends to the hub of that MAC (this one's by default) with command byte orden (null: none within ms).</summary>
        public byte[] RecibirUdp(char orden, int ms, out IPEndPoint origen, string mac = "001A2B3C4D5E")
        {
            origen = null;
            // The deadline bounds the whole search, not each receive, so frames that do not match
            // still use up the wait.
            DateTime fin = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < fin)
            {
                // Each receive waits only for the time left. It is never less than 1 ms, because a
                // timeout of 0 would make Receive block with no limit.
                Udp.Client.ReceiveTimeout = Math.Max(1, (int)(fin - DateTime.Now).TotalMilliseconds);
                try
                {
                    // origen is set to the sender, which lets a test reply to the service's own
                    // UDP endpoint.
                    byte[] trama = Udp.Receive(ref origen);
                    // Accepts only 108-byte frames of the form '0', orden, then the 12-character
                    // MAC. For example, RecibirUdp('2', ...) matches a frame starting
                    // "02001A2B3C4D5E". Non-matching frames are read and dropped, so a later call
                    // cannot see them.
                    if (trama.Length == 108 && trama[0] == '0' && trama[1] == orden && Encoding.ASCII.GetString(trama, 2, 12) == mac)
                        return trama;
                }
                catch (SocketException) { }
            }
            // Also reached when only non-matching frames arrived before the deadline.
            return null;
        }

        /// <summary>The hub's row in the window's device list: its cells as text.</summary>
        public string[] FilaDispositivo(int id)
        {
            // Each row becomes an array of its cell texts, and the row whose first cell equals id
            // is returned; the result is null when the hub is not listed yet. The tests read index
            // 1 as the MAC and index 4 as the state.
            System.Windows.Forms.DataGridView lista = ((Servicio_IntegracionMatrix.FServicioMatrix)Servicio.Ventana).listaDispositivos;
            return Programa.EnVentana(() => lista.Rows.Cast<System.Windows.Forms.DataGridViewRow>()
                .Select(f => f.Cells.Cast<System.Windows.Forms.DataGridViewCell>().Select(c => c.Value?.ToString()).ToArray())
                .FirstOrDefault(c => c[0] == id.ToString()));
        }

        /// <summary>
        /// The service is stopped first, then the listener and UDP socket are closed; closing the
        /// listener makes AcceptTcpClient throw, which ends the accept loop.
        /// </summary>
        public void Dispose()
        {
            Programa.Servidor.FinalizarServicio(Servicio);
            Escucha.Stop();
            Udp.Close();
        }
    }
}
