/*
 * Checks the ElectroNeX alarm service against hubs played by loopback TcpListeners. The fixture
 * stores a zone, a hub whose configuration points at the listener's OS-chosen port, and one button
 * device. It then starts the service and accepts the connection the service opens. Tests write raw
 * frames on that connection and catch the CrearAlarma or GenerarAtencion events the service
 * raises, or they read the hub's row in the service window. One fixture serves every test in the
 * class, so devices a test adds stay in the database for later tests unless that test removes
 * them.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using BD;
using PAComun.Clases;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos;
using PAComun.ConfiguracionRecursosXML;
using PAComun.ServicioAlarmas;
using PGNucleo;
using Xunit;

namespace PAServidor.Tests.Part021
{
    /// <summary>The NX8751 hubs are played by listeners on 127.0.0.1; the service connects to them and reads their frames.</summary>
    public class ElectroNeXFixture : IDisposable
    {
        public ServicioElectroNeXLib.ServicioElectroNeX Servicio;
        /// <summary>
        /// Port 0 lets the OS pick a free port; it is read back from LocalEndpoint and stored in
        /// the hub's configuration.
        /// </summary>
        public TcpListener Hub = new TcpListener(IPAddress.Loopback, 0);
        public NetworkStream Conexion;
        public int IDHub, IDZona, IDDetector;

        /// <summary>
        /// Inserts the row and returns the ID the database assigned on SubmitChanges; tests use it
        /// as the resource ID and as the expected alarm origin.
        /// </summary>
        public static int Crear(REC_Recurso r)
        {
            using (BDDataContext dc = new BDDataContext())
            {
                dc.REC_Recursos.InsertOnSubmit(r);
                dc.SubmitChanges();
                return r.ID;
            }
        }

        public ElectroNeXFixture()
        {
            Assert.NotNull(Programa.Servidor); // the program starts on a new database: start it before making rows
            Hub.Start();
            using (BDDataContext dc = new BDDataContext())
            {
                PLA_Zona zona = new PLA_Zona { Nombre = "Habitación 7", IDTipoZona = (int)PAComun.TipoZona.Zona, IDPadre = 1 };
                dc.PLA_Zonas.InsertOnSubmit(zona);
                dc.SubmitChanges();
                IDZona = zona.ID;
            }
            IDHub = Crear(new REC_Recurso { Nombre = "Hub 1", IDTipoRecurso = PAComun.TipoRecurso.Codigo_ElectroNeX_ConcentradorAlarmas,
                Configuracion = new ConcentradorElectroNeX { DireccionIP = "127.0.0.1", PuertoTCP = ((IPEndPoint)Hub.LocalEndpoint).Port }.Serializar() });
            // The device code "A1B2C3" is the text form of the three code bytes the alarm test
            // sends, A1 B2 C3.
            IDDetector = Crear(new REC_Recurso { Nombre = "Pulsador", IDTipoRecurso = PAComun.TipoRecurso.Codigo_ElectroNeX_Mando, IDZona = IDZona,
                Configuracion = new DispositivoElectroNeX { Codigo = "A1B2C3", TipoAlarma = 0, TextoAlarmaLargo = "Pulsador", TextoAlarmaCorto = "Puls" }.Serializar() });
            Servicio = Programa.Servicio<ServicioElectroNeXLib.ServicioElectroNeX>();
            Programa.Servidor.IniciarServicio(Servicio);
            // Limits blocking reads on the listener's socket to 5 s.
            Hub.Server.ReceiveTimeout = 5000;
            // If the service does not connect within Esperar's wait, Conexion stays null; the
            // start test then fails on its NotNull check instead of the fixture throwing here.
            if (Programa.Esperar(() => Hub.Pending()))
                Conexion = Hub.AcceptTcpClient().GetStream();
        }

        /// <summary>A button frame (AA C3, 04 01 B1, length byte 12, type at 9, code at 17-19, ends 55).</summary>
        public void EnviarTrama(byte tipo, byte[] codigo)
        {
            // Size traced: the length byte 12 plus 9 gives 21 bytes, indices 0 to 20. The type
            // goes at 9, the code at 17 to 19 and 0x55 at 20; every other byte stays zero.
            byte[] t = new byte[12 + 9];
            t[0] = 0xAA; t[1] = 0xC3; t[3] = 0x04; t[4] = 0x01; t[5] = 0xB1; t[6] = 12; t[9] = tipo;
            Array.Copy(codigo, 0, t, 17, 3);
            t[t.Length - 1] = 0x55;
            // an ACK frame before it is skipped
            byte[] ack = { 0xAA, 0xC3, 0, 0x01, 0x01, 0x81, 1, 0, 0, 0x55 };
            // Both frames are written back to back on one stream, so the service must find the
            // second frame after the first.
            Conexion.Write(ack, 0, ack.Length);
            Conexion.Write(t, 0, t.Length);
        }

        public void Dispose()
        {
            Programa.Servidor.FinalizarServicio(Servicio);
            Hub.Stop();
        }
    }

    [Collection("ElectroNeX")]
    public class ElectroNeXTests : IClassFixture<ElectroNeXFixture>
    {
        private readonly ElectroNeXFixture _F;

        public ElectroNeXTests(ElectroNeXFixture f)
        {
            _F = f;
        }

        [Fact]
        public void Inicio_ConectaConCadaConcentrador_YUnoNuevoSeConectaAlModificarse()
        {
            // Also serves as the check that the fixture's hub was connected at start.
            Assert.NotNull(_F.Conexion);
            TcpListener hub2 = new TcpListener(IPAddress.Loopback, 0);
            hub2.Start();
            try
            {
                int id = ElectroNeXFixture.Crear(new REC_Recurso { Nombre = "Hub 2", IDTipoRecurso = PAComun.TipoRecurso.Codigo_ElectroNeX_ConcentradorAlarmas,
                    Configuracion = new ConcentradorElectroNeX { DireccionIP = "127.0.0.1", PuertoTCP = ((IPEndPoint)hub2.LocalEndpoint).Port }.Serializar() });
                // The event flags a configuration change for the new hub's ID; Pending on hub2
                // turns true only once the service opens a connection to its port.
                Programa.Servidor.EnviarEvento(null, new PAEvento_RecursoModificado { IDRecurso = id, IDTipoRecurso = PAComun.TipoRecurso.Codigo_ElectroNeX_ConcentradorAlarmas, ConfiguracionModificada = true });
                Assert.True(Programa.Esperar(() => hub2.Pending()));
            }
            finally
            {
                // The second listener closes even on failure; its resource row stays in the shared
                // database.
                hub2.Stop();
            }
        }

        [Fact]
        public void TramaDeAlarma_CreaAlarmaDelDispositivoEnSuZona()
        {
            Sonda sonda = Sonda.Escuchar(typeof(CrearAlarma));
            // Frame type 0x0C with code A1 B2 C3 must map to the fixture's detector. The
            // assertions fix the long text "Alarma de <device> en <zone>", a short text made of
            // "Hab 7" and the device's short text, the technical alarm type, the zone and the
            // single destination.
            _F.EnviarTrama(0x0C, new byte[] { 0xA1, 0xB2, 0xC3 });
            CrearAlarma alarma = sonda.Esperar<CrearAlarma>(a => a.IDTerminalOrigen == _F.IDDetector);
            Assert.NotNull(alarma);
            Assert.Equal("Alarma de Pulsador en Habitación 7", alarma.Aviso.Texto);
            Assert.Equal("Hab 7.Puls", alarma.DescripcionAlarmaCorto);
            Assert.Equal(PAComun.TipoAlarma.AlarmaTecnica, alarma.TipoAlarma);
            Assert.Equal(_F.IDZona, alarma.Aviso.IDZona);
            Assert.Equal(new[] { _F.IDDetector }, alarma.IDRecursosDestino);
        }

        // A device with only a long text keeps it; one with no long text is named by its code.
        [Fact]
        public void TramaDeAlarma_SinTextoCorto_UsaElLargo_YSinLargo_ElCodigo()
        {
            // Radar has only a long text and Mudo only a short one. Their codes differ only in the
            // last byte, 99 against 9A, so each alarm must be matched on the full code.
            int radar = ElectroNeXFixture.Crear(new REC_Recurso { Nombre = "Radar", IDTipoRecurso = PAComun.TipoRecurso.Codigo_ElectroNeX_Mando, IDZona = _F.IDZona,
                Configuracion = new DispositivoElectroNeX { Codigo = "0F1E99", TipoAlarma = 0, TextoAlarmaLargo = "Radar" }.Serializar() });
            int mudo = ElectroNeXFixture.Crear(new REC_Recurso { Nombre = "Mudo", IDTipoRecurso = PAComun.TipoRecurso.Codigo_ElectroNeX_Mando, IDZona = _F.IDZona,
                Configuracion = new DispositivoElectroNeX { Codigo = "0F1E9A", TipoAlarma = 0, TextoAlarmaCorto = "Mu" }.Serializar() });
            Sonda sonda = Sonda.Escuchar(typeof(CrearAlarma));
            _F.EnviarTrama(0x0C, new byte[] { 0x0F, 0x1E, 0x99 });
            _F.EnviarTrama(0x0C, new byte[] { 0x0F, 0x1E, 0x9A });
            Assert.Equal("Alarma de Radar en Habitación 7", sonda.Esperar<CrearAlarma>(a => a.IDTerminalOrigen == radar)?.Aviso.Texto);
            // Mudo's short text does not take the place of its missing long text; the alarm names
            // it by "Código" and its code in hex.
            Assert.Equal("Alarma de Código 0F1E9A en Habitación 7", sonda.Esperar<CrearAlarma>(a => a.IDTerminalOrigen == mudo)?.Aviso.Texto);
        }

        [Fact]
        public void TramaDeCancelar_GeneraAtencionEnLaZona()
        {
            Sonda sonda = Sonda.Escuchar(typeof(GenerarAtencion));
            // Frame type 0x0A gives an attention, not an alarm. Its last code byte C9 differs from
            // the stored A1B2C3, yet the attention is expected for the fixture's detector, in its
            // zone, with AtenderTodo set.
            _F.EnviarTrama(0x0A, new byte[] { 0xA1, 0xB2, 0xC9 });
            GenerarAtencion atencion = sonda.Esperar<GenerarAtencion>(a => a.Atencion.IDTerminal == _F.IDDetector);
            Assert.NotNull(atencion);
            Assert.Equal(_F.IDZona, atencion.Atencion.IDHabitacion);
            Assert.True(atencion.Atencion.AtenderTodo);
        }

        // A device stored with a code shorter than five characters does not stop the cancel of the devices after it.
        [Fact]
        public void TramaDeCancelar_ConUnCodigoCortoGuardado_AtiendeLosDemas()
        {
            // Corto's two-character code is the case under test; Mando 2 holds the full code the
            // frame carries.
            int corto = ElectroNeXFixture.Crear(new REC_Recurso { Nombre = "Corto", IDTipoRecurso = PAComun.TipoRecurso.Codigo_ElectroNeX_Mando, IDZona = _F.IDZona,
                Configuracion = new DispositivoElectroNeX { Codigo = "7D", TipoAlarma = 0 }.Serializar() });
            int mando = ElectroNeXFixture.Crear(new REC_Recurso { Nombre = "Mando 2", IDTipoRecurso = PAComun.TipoRecurso.Codigo_ElectroNeX_Mando, IDZona = _F.IDZona,
                Configuracion = new DispositivoElectroNeX { Codigo = "7D6E5F", TipoAlarma = 0 }.Serializar() });
            try
            {
                Sonda sonda = Sonda.Escuchar(typeof(GenerarAtencion));
                _F.EnviarTrama(0x0A, new byte[] { 0x7D, 0x6E, 0x5F });
                Assert.NotNull(sonda.Esperar<GenerarAtencion>(a => a.Atencion.IDTerminal == mando));
            }
            finally
            {
                using (BDDataContext dc = new BDDataContext())
                {
                    // Only the short-code row is removed, and it is removed in finally so later
                    // tests on the shared fixture never meet it; Mando 2 stays.
                    dc.REC_Recursos.DeleteOnSubmit(dc.REC_Recursos.Single(r => r.ID == corto));
                    dc.SubmitChanges();
                }
            }
        }

        [Fact]
        public void Ventana_MuestraElConcentradorConectado()
        {
            DataGridView rejilla = (DataGridView)_F.Servicio.Ventana.Controls.Find("_Adaptadores", true).Single();
            // Rows are matched on a Tag holding the hub's resource ID. Each call to fila reads
            // them again on the window thread and gives null when no row has that Tag.
            Func<string[]> fila = () => Programa.EnVentana(() => rejilla.Rows.Cast<DataGridViewRow>()
                .Where(f => (int)f.Tag == _F.IDHub).Select(f => f.Cells.Cast<DataGridViewCell>().Select(c => c.Value as string).ToArray()).FirstOrDefault());
            // The state cell is polled until it reads "Conectado"; the name and "IP : port" cells
            // are then read from the same row.
            Assert.True(Programa.Esperar(() => fila()?[3] == "Conectado"));
            Assert.Equal("Hub 1", fila()[1]);
            Assert.Equal("127.0.0.1 : " + ((IPEndPoint)_F.Hub.LocalEndpoint).Port, fila()[2]);
        }
    }
}
