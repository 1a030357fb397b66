/*
 * Tests the time service listening on UDP port 12321 on loopback. A 48-byte request is built with
 * a timestamp in seconds since 1900-01-01 UTC at bytes 40–43, and the reply's bytes are checked.
 * The window is also checked for one row per terminal address, and the server is expected to
 * finish the service when the port is already taken.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using PAServidor.Tests;
using Xunit;

namespace PAServidor.Tests.Part053
{
    [Collection("SincroHora")]
    public class SincroHoraTests
    {
        private static readonly DateTime Epoca = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Byte 7 is a marker that the reply must keep. The seconds are written big-endian:
        /// 0x12345678 becomes 0x12, 0x34, 0x56, 0x78 in bytes 40 to 43.
        /// </summary>
        private static byte[] Peticion(uint segundos, byte primero = 27)
        {
            byte[] datos = new byte[48];
            datos[0] = primero;
            datos[7] = 77;
            datos[40] = (byte)(segundos >> 24);
            datos[41] = (byte)(segundos >> 16);
            datos[42] = (byte)(segundos >> 8);
            datos[43] = (byte)segundos;
            return datos;
        }

        private static byte[] Enviar(UdpClient cliente, byte[] datos)
        {
            cliente.Send(datos, datos.Length, new IPEndPoint(IPAddress.Loopback, 12321));
            IPEndPoint remoto = null;
            try
            {
                // With the 2 s ReceiveTimeout set by the tests, a request that gets no reply ends
                // in a SocketException here and returns null.
                return cliente.Receive(ref remoto);
            }
            catch (SocketException)
            {
                return null;
            }
        }

        [Fact]
        public void Responde_ConLaHoraUTCSoloAPeticionesDe48BytesQueEmpiezanPor27()
        {
            Servicio_SincroHora.Servicio_SincroHora servicio = Programa.Servicio<Servicio_SincroHora.Servicio_SincroHora>();
            Assert.True(servicio.Iniciado);
            using (UdpClient cliente = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                cliente.Client.ReceiveTimeout = 2000;
                uint antes = (uint)(DateTime.UtcNow - Epoca).TotalSeconds;
                // The request's clock is an hour behind, so a reply inside [antes, despues] shows
                // the server sends its own time rather than echoing the request's.
                byte[] respuesta = Enviar(cliente, Peticion(antes - 3600));
                uint despues = (uint)(DateTime.UtcNow - Epoca).TotalSeconds;

                Assert.Equal(48, respuesta.Length);
                Assert.Equal(28, respuesta[0]);
                Assert.Equal(77, respuesta[7]);
                uint hora = (uint)(respuesta[40] << 24 | respuesta[41] << 16 | respuesta[42] << 8 | respuesta[43]);
                Assert.InRange(hora, antes, despues);

                // A first byte of 26 or a length of 47 gets no reply.
                Assert.Null(Enviar(cliente, Peticion(antes, 26)));
                Assert.Null(Enviar(cliente, Peticion(antes).Take(47).ToArray()));
            }
        }

        [Fact]
        public void Ventana_UnaFilaPorTerminalQueSeActualiza()
        {
            Servicio_SincroHora.Servicio_SincroHora servicio = Programa.Servicio<Servicio_SincroHora.Servicio_SincroHora>();
            DataGridView rejilla = (DataGridView)servicio.Ventana.Controls.Find("LVEstadoIP", true).Single();
            using (UdpClient cliente = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                cliente.Client.ReceiveTimeout = 2000;
                DateTime terminal = new DateTime(2026, 5, 1, 10, 0, 0, DateTimeKind.Utc);
                Enviar(cliente, Peticion((uint)(terminal - Epoca).TotalSeconds));
                // Two requests from the same address, an hour apart in their own clocks, must
                // leave a single row that holds the later time.
                Enviar(cliente, Peticion((uint)(terminal.AddHours(1) - Epoca).TotalSeconds));
            }
            // The grid is updated once the reply has gone out.
            string esperada = new DateTime(2026, 5, 1, 11, 0, 0, DateTimeKind.Utc).ToLocalTime().ToString();
            string[][] filas = null;
            // Polls the grid on the window's thread until the loopback row shows the terminal's
            // later time in local form.
            Assert.True(Programa.Esperar(() => (filas = Programa.EnVentana(() => rejilla.Rows.Cast<DataGridViewRow>()
                .Select(f => f.Cells.Cast<DataGridViewCell>().Select(c => (string)c.Value).ToArray()).ToArray())).Any(f => f[0] == "127.0.0.1" && f[2] == esperada)));
            string[] fila = Assert.Single(filas, f => f[0] == "127.0.0.1");
            // Column 1 holds the local time of the last contact, so it must be recent.
            Assert.True(DateTime.Now - DateTime.Parse(fila[1]) < TimeSpan.FromMinutes(1));
        }

        [Fact]
        public void PuertoOcupado_ElServidorLoFinaliza()
        {
            Servicio_SincroHora.Servicio_SincroHora servicio = Programa.Servicio<Servicio_SincroHora.Servicio_SincroHora>();
            Programa.Servidor.FinalizarServicio(servicio);
            try
            {
                using (Socket ocupante = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                {
                    // Mono binds with SO_REUSEADDR; without it here, the port is really taken.
                    ocupante.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);
                    ocupante.Bind(new IPEndPoint(IPAddress.Any, 12321));
                    Programa.Servidor.IniciarServicio(servicio);
                    // The service is started while the port is held, and the test waits for the
                    // server to mark it as no longer started.
                    Assert.True(Programa.Esperar(() => !servicio.Iniciado));
                }
            }
            finally
            {
                // Restarted in finally so that later tests find the service running even when an
                // assertion above fails.
                Programa.Servidor.IniciarServicio(servicio);
            }
            Assert.True(servicio.Iniciado);
        }
    }
}
