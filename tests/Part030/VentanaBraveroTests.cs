/*
 * Starts the Bravero service over one NX0381 screen made for the test and plays that screen's TCP
 * port and the log's UDP port. Every other row of the device types the service handles is moved
 * off its type while the test runs, so the screen is the only device the service takes in. The
 * test checks that the window lists the screen with its address, that a log line names it, that
 * the service connects, and that the server's stop event ends the service and closes the link. The
 * finally block restores the types and deletes the screen's row.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using BD;
using PAComun;
using PAComun.ConfiguracionRecursosXML;
using Xunit;
using Servicio = Servicio_IntegracionBravero.Servicio_IntegracionBravero;

namespace PAServidor.Tests.Part030
{
    /// <summary>
    /// The service started again after the Bravero collection, just behind the licence check,
    /// over one NX0381 screen (127.0.0.38:16666, played here); the other devices of its types are set aside meanwhile.
    /// </summary>
    [Collection("IntegracionBraveroVentana")]
    public class VentanaBraveroTests
    {
        private static void Sql(string sql, params object[] valores)
        {
            using (BDDataContext dc = new BDDataContext())
                dc.ExecuteCommand(sql, valores);
        }

        // The window lists the screen, its log line also goes to 127.0.0.1:27875, and the stop closes its link.
        [Fact]
        public void LaVentanaListaYRegistraElDispositivoYLaParadaLoDesconecta()
        {
            Servicio servicio = Programa.Servicio<Servicio>();
            int id = EntornoBravero.Crear(new REC_Recurso { Nombre = "Pantalla ventana", IDTipoRecurso = -67,
                Configuracion = new NX0381 { DireccionIP = "127.0.0.38", Identificador = 38 }.Serializar() });
            // Shifting by 100000 turns -15 into -100015, and so on. The test's own screen is left
            // out by its ID, so it keeps -67.
            Sql("UPDATE REC_Recursos SET IDTipoRecurso = IDTipoRecurso - 100000 WHERE IDTipoRecurso IN (-15, -36, -45, -67, -96, -97, -601) AND ID <> {0}", id);
            TcpListener pantalla = new TcpListener(IPAddress.Parse("127.0.0.38"), 16666);
            UdpClient log = new UdpClient(new IPEndPoint(IPAddress.Loopback, 27875));
            pantalla.Start();
            try
            {
                // Both waits start before the service does, so the connection and the log line
                // sent at start are caught while it starts.
                Task<TcpClient> conexion = pantalla.AcceptTcpClientAsync();
                Task<string> linea = Task.Run(() =>
                {
                    IPEndPoint origen = null;
                    string texto;
                    // Skips every datagram until one names this screen's identifier. If none
                    // comes, Receive blocks and the later Wait(10000) fails.
                    while (!(texto = Encoding.ASCII.GetString(log.Receive(ref origen))).Contains($"Identificador ({id})")) { }
                    return texto;
                });
                servicio.Configuracion = new Configuracion_Servicio_Integracion_BRAVERO { DireccionBroadcast = "127.0.0.1" };
                Programa.Servidor.IniciarServicio(servicio);
                Assert.True(servicio.Iniciado);

                DataGridView lista = ((Servicio_IntegracionBravero.FServicioBravero)servicio.Ventana).listaDispositivos;
                // Column 0 holds the ID as an int and column 2 the IP as a string. With `as`, a
                // cell of any other type gives null and does not match.
                Assert.True(EntornoBravero.Esperar(() => Programa.EnVentana(() => lista.Rows.Cast<DataGridViewRow>()
                    .Any(f => f.Cells[0].Value as int? == id && f.Cells[2].Value as string == "127.0.0.38")), 10000));
                Assert.True(linea.Wait(10000));
                Assert.True(conexion.Wait(10000));

                // Stopped by the server's stop event, on its event thread between two ticks (one may wait 10 s for a reply first).
                Programa.Servidor.EnviarEvento(null, new Eventos.PGEvento_FinalizarServicio { IDServicio = servicio.IDServicio });
                Assert.True(Programa.Esperar(() => !servicio.Iniciado, 20000));
                NetworkStream red = conexion.Result.GetStream();
                red.ReadTimeout = 15000;
                byte[] buffer = new byte[1024];
                // Read returns 0 once the service closes its end. The 15 s timeout makes it throw
                // rather than hang if the link stays open.
                while (red.Read(buffer, 0, buffer.Length) > 0) { }
            }
            finally
            {
                Programa.Servidor.FinalizarServicio(servicio);
                log.Close();
                pantalla.Stop();
                // Adds the 100000 back, so -100067 becomes -67 again. The unshifted test screen is
                // then deleted on its own.
                Sql("UPDATE REC_Recursos SET IDTipoRecurso = IDTipoRecurso + 100000 WHERE IDTipoRecurso IN (-100015, -100036, -100045, -100067, -100096, -100097, -100601)");
                Sql("DELETE FROM REC_Recursos WHERE ID = {0}", id);
            }
        }
    }
}
