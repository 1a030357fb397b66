/*
 * Drives the ProfaceX push integration service end to end by acting as a reader that sends raw
 * HTTP over TCP to the service's listener on 127.0.0.1. ProfaceXFixture runs once for the class.
 * It stores a reader resource and a person with a worker row and a ProfaceX user row, writes the
 * service configuration with the test port, then restarts the service so it reads that
 * configuration. Each test talks through Pedir and then checks the plain-text answers, the rows
 * the service writes, or the grids and log menu of its window.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using BD;
using ComponentFactory.Krypton.Toolkit;
using PAComun.ConfiguracionRecursosXML;
using PGNucleo;
using Servicio_IntegracionZKTecoProfaceX;
using Xunit;
using Servicio = Servicio_IntegracionZKTecoProfaceX.Servicio_IntegracionZKTecoProfaceX;

namespace PAServidor.Tests.Part038
{
    public class ProfaceXFixture : IDisposable
    {
        /// <summary>
        /// Written into the service configuration and dialled by Pedir, so the listener and the
        /// client meet only if both use this value.
        /// </summary>
        public const int Puerto = 47038;
        public Servicio Servicio;
        /// <summary>
        /// Filled from the IDs the database assigns on the first SubmitChanges; tests use IDEva
        /// both as the PIN the service sends to the reader and as the pin in event lines.
        /// </summary>
        public int IDLector, IDEva;

        public ProfaceXFixture()
        {
            Assert.NotNull(Programa.Servidor);
            using (BDDataContext dc = new BDDataContext())
            {
                // The serial number ZK38 inside the serialized configuration is what every
                // request's SN=ZK38 has to match for the service to tie it to this resource.
                REC_Recurso lector = new REC_Recurso { Nombre = "ProfaceX 38", IDTipoRecurso = -238,
                    Configuracion = new LectorZKTecoProfaceX { NumeroSerie = "ZK38", TipoLector = LectorZKTecoProfaceX.TipoLectorZKTeco.ACCESOS_PRESENCIA }.Serializar() };
                PAC_Persona eva = new PAC_Persona { NombreCompleto = "Eva Sanz", PIN = "3838" };
                dc.REC_Recursos.InsertOnSubmit(lector);
                dc.PAC_Personas.InsertOnSubmit(eva);
                // This first submit is needed so that lector.ID and eva.ID exist before the worker
                // and ProfaceX user rows that refer to them are built.
                dc.SubmitChanges();
                IDLector = lector.ID;
                IDEva = eva.ID;
                dc.TRA_Trabajadors.InsertOnSubmit(new TRA_Trabajador { IDPersona = eva.ID, NombreCompleto = "Eva Sanz" });
                dc.ZK_ProfaceX_Usuarios.InsertOnSubmit(new ZK_ProfaceX_Usuario { IDPersona = eva.ID, IDLector = lector.ID, UsaCara = true, UsaPalma = true });
                dc.SubmitChanges();
            }
            new ConfiguracionServicioZKTecoProfaceX { Puerto = Puerto }.EscribirEnBD(PGConfiguracion.TipoConfiguracion.Servicio, 60);
            Servicio = Programa.Servicio<Servicio>();
            // Stopping, setting the configuration read back from the database, then starting again
            // makes the listener open on Puerto.
            Programa.Servidor.FinalizarServicio(Servicio);
            Servicio.Configuracion = PGConfiguracion.LeerDeBD(typeof(ConfiguracionServicioZKTecoProfaceX), PGConfiguracion.TipoConfiguracion.Servicio, 60);
            Programa.Servidor.IniciarServicio(Servicio);
        }

        /// <summary>
        /// Stops the service once every test of the class has run.
        /// </summary>
        public void Dispose() => Programa.Servidor.FinalizarServicio(Servicio);
    }

    [Collection("ProfaceX")]
    public class ProfaceXTests : IClassFixture<ProfaceXFixture>
    {
        private readonly ProfaceXFixture _F;

        public ProfaceXTests(ProfaceXFixture f)
        {
            _F = f;
        }

        /// <summary>What a reader sends: one HTTP request to the push server on 127.0.0.1; the body of the answer.</summary>
        private static string Pedir(string ruta, string cuerpo = null)
        {
            using (TcpClient c = new TcpClient("127.0.0.1", ProfaceXFixture.Puerto))
            {
                // A null body sends a GET, and any other body (even an empty one) sends a POST.
                // Both carry a Content-Length.
                byte[] b = Encoding.UTF8.GetBytes(cuerpo ?? "");
                string cabecera = (cuerpo == null ? "GET " : "POST ") + ruta + " HTTP/1.1\r\nHost: 127.0.0.1\r\nContent-Length: " + b.Length + "\r\n\r\n";
                NetworkStream s = c.GetStream();
                // Uses the header's character count as its byte count, which holds only while the
                // route stays ASCII.
                s.Write(Encoding.ASCII.GetBytes(cabecera), 0, cabecera.Length);
                s.Write(b, 0, b.Length);
                // ReadToEnd returns only when the service closes the connection. The answer is cut
                // after the first blank line, so status line and headers are dropped; without a
                // blank line the whole text comes back.
                string r = new StreamReader(s, Encoding.UTF8).ReadToEnd();
                int i = r.IndexOf("\r\n\r\n");
                return i < 0 ? r : r.Substring(i + 4);
            }
        }

        /// <summary>
        /// Registers ZK38 with a device description; the answer must open with the code the service
        /// gives it.
        /// </summary>
        private void Registrar() => Assert.StartsWith("RegistryCode=", Pedir("/iclock/registry?SN=ZK38", "DeviceType=acc,FirmVer=ZAM180,IPAddress=127.0.0.1"));

        [Fact]
        public void Push_ResponseALasPeticionesDelLector()
        {
            Assert.Equal("PushProtVer=3.1.2", Pedir("/iclock/cdata?SN=ZK38&table=PushVersion"));
            Assert.Contains("RequestDelay=5", Pedir("/iclock/push?SN=ZK38"));
            // An unknown path is answered with the text 404 as body, and a ping from a serial that
            // is not configured still gets OK.
            Assert.Equal("404", Pedir("/iclock/otra?SN=ZK38"));
            Assert.Equal("OK", Pedir("/iclock/ping?SN=NADIE"));
            Assert.Equal("OK", Pedir("/iclock/cdata?SN=ZK38&table=options", "IPAddress=127.0.0.1,MAC=00:17:61:38:38:38,FWVersion=ZAM180,PushVersion=3.1.2"));
            // The MAC from the options POST is stored on the device entry, and Single also checks
            // that ZK38 is the only device the service knows.
            Assert.Equal("00:17:61:38:38:38", _F.Servicio.DeviceList.Single().MAC);
        }

        [Fact]
        public void Registro_DaCodigo_YEntregaLosComandosUnaVez()
        {
            Registrar();
            // After registration, a plain cdata GET returns registry=ok and the same code the
            // service holds for the device, in newline-separated lines.
            Assert.Contains("registry=ok\nRegistryCode=" + _F.Servicio.DeviceList.Single().RegistryCode + "\n", Pedir("/iclock/cdata?SN=ZK38"));
            string comandos = Pedir("/iclock/getrequest?SN=ZK38");
            Assert.Contains("DATA UPDATE timezone TimezoneId=2", comandos);
            Assert.Contains("DATA QUERY tablename=user", comandos);
            // A second getrequest answers only OK, so queued commands are handed out once and then
            // dropped.
            Assert.Equal("OK", Pedir("/iclock/getrequest?SN=ZK38"));
        }

        [Fact]
        public void Usuarios_SeSincronizanConLaBD()
        {
            Registrar();
            Pedir("/iclock/getrequest?SN=ZK38");
            // The reader reports a user with PIN 999 that the database does not know; the service
            // answers with the count, then queues a delete for 999 and an update for Eva keyed by
            // her person ID, not by her PIN 3838.
            Assert.Equal("user=1", Pedir("/iclock/querydata?SN=ZK38&type=tabledata&tablename=user&cmdid=2&count=1", "user PIN=999\tName=Nadie\n"));
            string comandos = Pedir("/iclock/getrequest?SN=ZK38");
            Assert.Contains("DATA DELETE user PIN=999", comandos);
            Assert.Contains("DATA UPDATE user PIN=" + _F.IDEva + "\tName=Eva Sanz", comandos);

            // Palm template of Type 8 must land in the biometrics table with Tipo "8" and the Tmp
            // text as content.
            Assert.Equal("biodata=1", Pedir("/iclock/cdata?SN=ZK38&table=tabledata&tablename=biodata&count=1", "biodata Pin=" + _F.IDEva + "\tNo=0\tIndex=0\tType=8\tTmp=PALMA38\n"));
            string foto = Convert.ToBase64String(Jpeg());
            // The face photo is kept as the same base64 text and also becomes the person's image,
            // which needs a decodable JPEG because a 32-pixel icon is built from it.
            Assert.Equal("biophoto=1", Pedir("/iclock/cdata?SN=ZK38&table=tabledata&tablename=biophoto&count=1", "biophoto PIN=" + _F.IDEva + "\tType=9\tContent=" + foto + "\n"));
            using (BDDataContext dc = new BDDataContext())
            {
                Assert.Equal("PALMA38", dc.ZK_ProfaceX_Biometrics.Single(b => b.IDPersona == _F.IDEva && b.Tipo == "8").Contenido);
                Assert.Equal(foto, dc.ZK_ProfaceX_Caras.Single(c => c.IDPersona == _F.IDEva).Contenido);
                PAC_Imagen imagen = dc.PAC_Personas.Single(p => p.ID == _F.IDEva).PAC_Imagen;
                Assert.Equal(("JPG", "Eva Sanz"), (imagen.Formato, imagen.Nombre));
                Assert.NotNull(imagen.Icono32);
            }
        }

        /// <summary>
        /// Makes a real JPEG from a blank 64×64 bitmap so the service can decode it as an image.
        /// </summary>
        private static byte[] Jpeg()
        {
            using (System.Drawing.Bitmap b = new System.Drawing.Bitmap(64, 64))
            using (MemoryStream m = new MemoryStream())
            {
                b.Save(m, System.Drawing.Imaging.ImageFormat.Jpeg);
                return m.ToArray();
            }
        }

        [Fact]
        public void Eventos_SeGuardanComoAccesoYFichaje()
        {
            Pedir("/iclock/cdata?SN=ZK38&table=rtlog", "time=2026-12-13 10:38:00\tpin=" + _F.IDEva + "\tevent=0\tinoutstatus=1\tverifytype=15\tmaskflag=1\ttemperature=36.5\n");
            Pedir("/iclock/cdata?SN=ZK38&table=rtlog", "time=2026-12-13 10:39:00\tpin=777\tevent=27\tinoutstatus=0\tverifytype=15\n");
            using (BDDataContext dc = new BDDataContext())
            {
                ACC_Acceso a = dc.ACC_Accesos.Single(x => x.IDRecurso == _F.IDLector && x.IDPersona == _F.IDEva);
                Assert.Equal((true, 1, (byte)15, true, 36.5), (a.Permitido, a.IDTipoEstado, a.IDTipoIdentificacion, a.UsaMascara.Value, a.Temperatura.Value));
                Assert.False(dc.ACC_Accesos.Single(x => x.IDRecurso == _F.IDLector && x.IDPersona == null).Permitido);
                // The clock-in row takes the time field of Eva's event line, not the time the line
                // arrived.
                Assert.Equal(new DateTime(2026, 12, 13, 10, 38, 0), dc.PREA_Fichajes.Single(f => f.IDRecursoLector == _F.IDLector).Fecha);
            }
        }

        [Fact]
        public void Ventana_DispositivosLogYMenu()
        {
            // A ping makes ZK38 show up in the device grid with a status, which the wait below
            // looks for.
            Pedir("/iclock/ping?SN=ZK38");
            Control v = _F.Servicio.Ventana;
            DataGridView log = (DataGridView)v.Controls.Find("_DGVLog", true).Single();
            Assert.True(Programa.Esperar(() => Programa.EnVentana(() => ((DataGridView)v.Controls.Find("_DGVDevice", true).Single()).Rows
                .Cast<DataGridViewRow>().Any(r => (string)r.Cells["C_Dev_SerialNumber"].Value == "ZK38" && r.Cells["C_Dev_Status"].Value != null))));
            // Runs on the window's thread (inside EnVentana): a call of EnVentana from there would wait on itself.
            Func<string, KryptonContextMenuItem> menu = texto =>
            {
                // Calls the private right-click handler of the log grid for cell (0,0) to build
                // the context menu, then reads the private _Menu field; entries are found by text
                // prefix in the first item group.
                typeof(FServicio_IntegracionZKTecoProfaceX).GetMethod("_DGVLog_CellMouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(v, new object[] { log, new DataGridViewCellMouseEventArgs(0, 0, 0, 0, new MouseEventArgs(MouseButtons.Right, 1, 0, 0, 0)) });
                var m = (KryptonContextMenu)typeof(FServicio_IntegracionZKTecoProfaceX).GetField("_Menu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(v);
                return ((KryptonContextMenuItems)m.Items[0]).Items.OfType<KryptonContextMenuItem>().Single(i => i.Text.StartsWith(texto));
            };
            // Waits for at least one log row so that the Limpiar check proves rows were really
            // cleared.
            Assert.True(Programa.Esperar(() => Programa.EnVentana(() => log.Rows.Count > 0)));
            Programa.EnVentana(() => { menu("Limpiar").PerformClick(); return 0; });
            Assert.Equal(0, Programa.EnVentana(() => log.Rows.Count));
            Programa.EnVentana(() => { menu("Mostrar mensajes de DEBUG").PerformClick(); return 0; });
            Assert.NotNull(Programa.EnVentana(() => menu("Ignorar mensajes de DEBUG")));
            Programa.EnVentana(() => { menu("Ignorar").PerformClick(); return 0; });
        }
    }
}
