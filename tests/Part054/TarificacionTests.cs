/*
 * Exercises the telephone charging service against simulated exchanges and checks the calls it
 * stores. A room with two beds, one resident assigned to each bed, and the room's line are built
 * once per process into static fields, guarded by a lock. Each test then writes a configuration,
 * restarts the service through Iniciar and plays the exchange side in one of three ways: a
 * TcpListener the service connects to, a TcpClient that connects to the service's own port, or
 * tickets queued in CentralitaCAP. The tests poll TAR_Llamadas with fresh data contexts until the
 * expected row appears, and they read the service window's log grid on its UI thread. Dispose
 * stops the service after every test.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using BD;
using CAPService;
using PAComun.Clases.ServicioTarificacionTelefonica;
using PGNucleo;
using Xunit;
using Servicio = Servicio_TarificacionTelefonica.Servicio_TarificacionTelefonica;

namespace PAServidor.Tests.Part054
{
    /// <summary>
    /// xUnit runs the tests of one collection one at a time. These tests all restart the same
    /// service instance and share the static room.
    /// </summary>
    [Collection("TarificacionTelefonica")]
    public class TarificacionTests : IDisposable
    {
        /// <summary>
        /// The lock keeps two constructors from building the room twice. _ClienteCama1 stays 0
        /// until the room exists, because it is set only after the final SubmitChanges.
        /// </summary>
        private static readonly object _Bloqueo = new object();
        /// <summary>
        /// The person IDs of the residents in beds 1 and 2 and the place ID of bed 2, compared with
        /// the stored calls.
        /// </summary>
        private static int _ClienteCama1, _ClienteCama2, _PlazaCama2;

        /// <summary>
        /// Fetched from Programa on every use rather than kept in a field.
        /// </summary>
        private static Servicio Servicio => Programa.Servicio<Servicio>();

        /// <summary>
        /// Runs before each test. Only the first call in a process, when the room does not exist
        /// yet, runs Habitacion.
        /// </summary>
        public TarificacionTests()
        {
            Assert.NotNull(Programa.Servidor);
            lock (_Bloqueo)
                if (_ClienteCama1 == 0)
                    Habitacion();
        }

        /// <summary>The service is left stopped, as the program leaves it without a licence.</summary>
        public void Dispose() => Programa.Servidor.FinalizarServicio(Servicio);

        /// <summary>Room 101 with two beds (positions 1 and 2), a resident in each, and the room's line, extension 101.</summary>
        private static void Habitacion()
        {
            // The room zone is saved first, so its ID can be the parent of both bed zones and the
            // zone of the line.
            using (BDDataContext dc = new BDDataContext())
            {
                PLA_Zona habitacion = new PLA_Zona { Nombre = "Habitación 101", IDPadre = 1 };
                dc.PLA_Zonas.InsertOnSubmit(habitacion);
                dc.SubmitChanges();
                int[] clientes = new int[2];
                for (int cama = 1; cama <= 2; cama++)
                {
                    PLA_Plaza plaza = new PLA_Plaza { Nombre = "Cama " + cama, IDTipoPlaza = (int)PLA_Plaza.TipoPlaza.Cama };
                    PAC_Persona persona = new PAC_Persona { NombreCompleto = "Residente " + cama };
                    dc.PLA_Plazas.InsertOnSubmit(plaza);
                    dc.PAC_Personas.InsertOnSubmit(persona);
                    // Submitting here assigns the IDs of the place and the person, which the bed
                    // zone, client and assignment below refer to.
                    dc.SubmitChanges();
                    // Posicion holds the bed number, 1 or 2, that the call tests later expect as
                    // Cama.
                    dc.PLA_Zonas.InsertOnSubmit(new PLA_Zona { Nombre = "Cama " + cama, IDPadre = habitacion.ID, IDPlaza = plaza.ID, Posicion = cama });
                    // The client row and the place assignment both use the person's ID as the
                    // client key.
                    dc.CLI_Clientes.InsertOnSubmit(new CLI_Cliente { IDPersona = persona.ID });
                    // The assignment starts yesterday, so it is in force on the day of every call
                    // record the tests send.
                    dc.PLA_AsignacionPlazas.InsertOnSubmit(new PLA_AsignacionPlaza { IDCliente = persona.ID, IDPlaza = plaza.ID, FechaInicio = DateTime.Today.AddDays(-1) });
                    clientes[cama - 1] = persona.ID;
                    // Overwritten on each pass; after the loop it holds bed 2's place.
                    _PlazaCama2 = plaza.ID;
                }
                // NSerie "101" matches the extension written into every call record and ticket,
                // which ties those calls to this room.
                dc.REC_Recursos.InsertOnSubmit(new REC_Recurso { Nombre = "Línea 101", IDTipoRecurso = (int)REC_Recurso.TipoRecurso.Linea, NSerie = "101", IDZona = habitacion.ID });
                dc.SubmitChanges();
                // Set last: a nonzero _ClienteCama1 tells later constructors that the room is
                // complete.
                _ClienteCama1 = clientes[0];
                _ClienteCama2 = clientes[1];
            }
        }

        /// <summary>Stores the configuration in row 12 and starts the service as just behind the licence check.</summary>
        private static void Iniciar(ConfiguracionServicioTarificacion cfg)
        {
            // The configuration is written to the database and also assigned to the service. The
            // service is stopped before the assignment and started after it, so a test that calls
            // Iniciar twice, like the first one, gets a real restart each time.
            cfg.EscribirEnBD(PGConfiguracion.TipoConfiguracion.Servicio, 12);
            Programa.Servidor.FinalizarServicio(Servicio);
            Servicio.Configuracion = cfg;
            Programa.Servidor.IniciarServicio(Servicio);
            // Fails at once if the service did not start.
            Assert.True(Servicio.Iniciado);
        }

        /// <summary>
        /// Finds the log grid by its name anywhere in the window. Single throws unless exactly one
        /// control has that name.
        /// </summary>
        private static DataGridView Log => (DataGridView)Servicio.Ventana.Controls.Find("ListaMensajes", true).Single();

        /// <summary>
        /// Runs on the window's thread through Programa.EnVentana and searches the text in column 1
        /// of every row. A cell that is not text counts as empty.
        /// </summary>
        private static bool EnLog(string texto) => Programa.EnVentana(() => Log.Rows.Cast<DataGridViewRow>().Any(f => (f.Cells[1].Value as string ?? "").Contains(texto)));

        /// <summary>A NEC call record: the fields at their columns.</summary>
        private static string RegistroNEC(string info, DateTime hora, string duracion, string extension, string numero, int pasos, string codigo)
        {
            // Fills an 82-character line of spaces at fixed offsets and ends it with CR LF. CopyTo
            // throws if a value would run past the end, and a later value overwrites an earlier
            // one where they overlap.
            char[] l = new string(' ', 82).ToCharArray();
            void Poner(int i, string v) => v.CopyTo(0, l, i, v.Length);
            Poner(0, "1");
            Poner(3, info);
            Poner(9, hora.ToString("HH:mm"));
            Poner(15, hora.ToString("dd/MM"));
            Poner(26, duracion);
            Poner(35, extension);
            Poner(46, numero);
            // Steps are right-aligned in six characters: 12 becomes four spaces and "12" at
            // offsets 64 to 69.
            Poner(64, pasos.ToString().PadLeft(6));
            Poner(71, codigo);
            return new string(l) + "\r\n";
        }

        [Fact]
        public void Inicio_AjustaLosInformesDeLosPerfilesSegunLaTarificacion()
        {
            using (BDDataContext dc = new BDDataContext())
            {
                // Clears the report permissions of every profile, then gives profile 5401 report
                // -8 and profile 5402 report 77.
                dc.ExecuteCommand("DELETE FROM PGT_Permiso_Perfil_Informes");
                dc.ExecuteCommand("INSERT INTO PGT_Permiso_Perfil_Informes (IDPerfil, IDInforme) VALUES (5401, -8), (5402, 77)");
            }
            // Reads with a new context each time so that rows changed by the service are seen. The
            // IDs are sorted in memory after ToList.
            int[] Informes(int perfil)
            {
                using (BDDataContext dc = new BDDataContext())
                    return dc.PGT_Permiso_Perfil_Informes.Where(x => x.IDPerfil == perfil).Select(x => x.IDInforme).ToList().OrderBy(x => x).ToArray();
            }
            // Profile 5401 starts with only -8. After a start with Si_Facturacion_PPV it has -9
            // and -3, and after a start with SoloInterna it has -8, -7, -5 and -4.
            Iniciar(new ConfiguracionServicioTarificacion { Tarificacion = TipoTarificacion.Si_Facturacion_PPV, PuertoIP = 1 });
            Assert.Equal(new[] { -9, -3 }, Informes(5401));
            Iniciar(new ConfiguracionServicioTarificacion { Tarificacion = TipoTarificacion.SoloInterna, PuertoIP = 1 });
            Assert.Equal(new[] { -8, -7, -5, -4 }, Informes(5401));
            // Report 77 of profile 5402 stays as it was through both starts.
            Assert.Equal(new[] { 77 }, Informes(5402));
        }

        [Fact]
        public void NEC_LlamadaTarificadaConResidenteYCama_YAlDetenerSeCierra()
        {
            // Port 0 lets the system pick a free port. The test reads it back from LocalEndpoint
            // and gives it to the service, which connects out to it.
            TcpListener centralita = new TcpListener(IPAddress.Loopback, 0);
            centralita.Start();
            try
            {
                // Switches log display on in the window. EnVentana takes a function with a result,
                // so the lambda returns 0.
                Programa.EnVentana(() => { ((CheckBox)Servicio.Ventana.Controls.Find("MostrarLog", true).Single()).CheckState = CheckState.Checked; return 0; });
                Iniciar(new ConfiguracionServicioTarificacion
                {
                    Centralita = TipoCentralita.NEC, DireccionIP = "127.0.0.1", PuertoIP = ((IPEndPoint)centralita.LocalEndpoint).Port,
                    Tarificacion = TipoTarificacion.SoloInterna, CodigoNegocio = TipoCodigoNegocio.CamaCodigo
                });
                // Blocks until the service has connected.
                using (TcpClient enlace = centralita.AcceptTcpClient())
                {
                    Assert.True(Programa.Esperar(() => EnLog("Conexión establecida con la centralita")));
                    DateTime hora = DateTime.Today.AddHours(10).AddMinutes(15);
                    // A record for extension 101 at 10:15 today. Its duration of 00:02:15 is 2 ×
                    // 60 + 15 = 135 seconds, it has 12 steps, and with CamaCodigo its code "2"
                    // leads to bed 2 and that bed's resident.
                    byte[] registro = Encoding.ASCII.GetBytes(RegistroNEC("POT", hora, "00:02:15", "101", "912345678", 12, "2"));
                    enlace.GetStream().Write(registro, 0, registro.Length);

                    TAR_Llamada llamada = null;
                    // Polls with a new context on every try so that a row inserted by the service
                    // becomes visible. llamada keeps the row found, for the checks that follow.
                    Assert.True(Programa.Esperar(() =>
                    {
                        using (BDDataContext dc = new BDDataContext())
                            return (llamada = dc.TAR_Llamadas.FirstOrDefault(x => x.TelefonoDestino == "912345678")) != null;
                    }, 10000));
                    Assert.Equal(hora, llamada.HoraInicio);
                    Assert.Equal(135, llamada.Duracion);
                    Assert.Equal(12, llamada.Pasos);
                    Assert.Equal(2, llamada.Cama);
                    Assert.Equal(_ClienteCama2, llamada.IDCliente);
                    Assert.Equal(_PlazaCama2, llamada.IDPlaza);
                    Assert.True(llamada.LlamadaCliente);
                    using (BDDataContext dc = new BDDataContext())
                        Assert.Equal("En conversación", dc.TAR_LlamadaActividads.Single(x => x.IDLlamada == llamada.ID).Actividad);
                    Assert.True(Programa.Esperar(() => EnLog("Llamada habitación")));

                    Programa.Servidor.FinalizarServicio(Servicio);
                    // Checked without waiting: the closing message is already in the log when
                    // FinalizarServicio returns.
                    Assert.True(EnLog("Conexión con la centralita cerrada"));
                    // Read returns 0 once the service has closed its end. The 5000 ms timeout
                    // makes Read throw instead of hanging if the service has not closed it.
                    enlace.ReceiveTimeout = 5000;
                    Assert.Equal(0, enlace.GetStream().Read(new byte[16], 0, 16));
                }
            }
            finally
            {
                // Releases the listener's port even when an assert fails.
                centralita.Stop();
            }
        }

        [Fact]
        public void NEC_LlamadaEntranteNoSeGuarda_YLaVentanaOcultaLoNoForzado()
        {
            TcpListener centralita = new TcpListener(IPAddress.Loopback, 0);
            centralita.Start();
            try
            {
                // Log display is switched off. The connection message is still awaited below, but
                // the message checked at the end must not appear.
                Programa.EnVentana(() => { ((CheckBox)Servicio.Ventana.Controls.Find("MostrarLog", true).Single()).CheckState = CheckState.Unchecked; return 0; });
                Iniciar(new ConfiguracionServicioTarificacion
                {
                    Centralita = TipoCentralita.NEC, DireccionIP = "127.0.0.1", PuertoIP = ((IPEndPoint)centralita.LocalEndpoint).Port,
                    Tarificacion = TipoTarificacion.SoloInterna, CodigoNegocio = TipoCodigoNegocio.CamaCodigo
                });
                using (TcpClient enlace = centralita.AcceptTcpClient())
                {
                    Assert.True(Programa.Esperar(() => EnLog("Conexión establecida con la centralita")));
                    // Two records in a single write, both on code "1". The test expects the "PIN"
                    // record not to be stored and the "POT" record to be stored.
                    byte[] registro = Encoding.ASCII.GetBytes(RegistroNEC("PIN", DateTime.Today.AddHours(11), "00:01:00", "101", "600111222", 0, "1")
                        + RegistroNEC("POT", DateTime.Today.AddHours(11), "00:01:00", "101", "600333444", 3, "1"));
                    enlace.GetStream().Write(registro, 0, registro.Length);
                    // Waits for the second record's row, so the absence of the first is checked
                    // only after the service has stored the second.
                    Assert.True(Programa.Esperar(() =>
                    {
                        using (BDDataContext dc = new BDDataContext())
                            return dc.TAR_Llamadas.Any(x => x.TelefonoDestino == "600333444");
                    }, 10000));
                    using (BDDataContext dc = new BDDataContext())
                    {
                        Assert.False(dc.TAR_Llamadas.Any(x => x.TelefonoDestino == "600111222"));
                        // Code "1" leads to the resident of bed 1.
                        Assert.Equal(_ClienteCama1, dc.TAR_Llamadas.Single(x => x.TelefonoDestino == "600333444").IDCliente);
                    }
                    Assert.False(EnLog("Llamada entrante: Sólo se tarificará"));
                }
            }
            finally
            {
                centralita.Stop();
            }
        }

        [Fact]
        public void Siemens_EscuchaEnSuPuertoYGuardaLaLlamadaDeLaCama()
        {
            // With this Centralita type the service listens on PuertoIP, so the test connects to
            // it instead of accepting a connection.
            const int puerto = 5454;
            Iniciar(new ConfiguracionServicioTarificacion
            {
                Centralita = TipoCentralita.Siemens_Picafax_eTelWin, PuertoIP = puerto,
                Tarificacion = TipoTarificacion.SoloInterna, CodigoNegocio = TipoCodigoNegocio.Automatico
            });
            // A 90-character record. It holds the date and time as dd/MM/yyHH:mm:ss from offset 0,
            // extension 101 at 19, the duration 00:03:20 = 200 seconds at 30, the number at 38 and
            // the steps at 63, plus "2" at offsets 75 and 76. The call is expected to go to the
            // resident of bed 2.
            char[] l = new string(' ', 90).ToCharArray();
            void Poner(int i, string v) => v.CopyTo(0, l, i, v.Length);
            DateTime hora = DateTime.Today.AddHours(12).AddMinutes(5);
            Poner(0, hora.ToString("dd/MM/yyHH:mm:ss"));
            Poner(19, "101");
            Poner(30, "00:03:20");
            Poner(38, "915550001");
            Poner(63, "7");
            Poner(75, "2");
            Poner(76, "2");
            TcpClient pbx = null;
            // Retries until the service's listener accepts, within the 10000 limit. Each refused
            // attempt throws SocketException and counts as not ready yet.
            Assert.True(Programa.Esperar(() => { try { pbx = new TcpClient("127.0.0.1", puerto); return true; } catch (SocketException) { return false; } }, 10000));
            // pbx holds the successful connection and is closed when the block ends.
            using (pbx)
            {
                byte[] registro = Encoding.ASCII.GetBytes(new string(l) + "\r\n");
                pbx.GetStream().Write(registro, 0, registro.Length);
                TAR_Llamada llamada = null;
                Assert.True(Programa.Esperar(() =>
                {
                    using (BDDataContext dc = new BDDataContext())
                        return (llamada = dc.TAR_Llamadas.FirstOrDefault(x => x.TelefonoDestino == "915550001")) != null;
                }, 10000));
                Assert.Equal(hora, llamada.HoraInicio);
                Assert.Equal(200, llamada.Duracion);
                Assert.Equal(7, llamada.Pasos);
                Assert.Equal(_ClienteCama2, llamada.IDCliente);
            }
        }

        [Fact]
        public void Siemens_RegistroEnviadoUnMomentoDespuesDeConectar_SeGuarda()
        {
            // This test uses its own port, different from the 5454 of the test above.
            const int puerto = 5455;
            Iniciar(new ConfiguracionServicioTarificacion
            {
                Centralita = TipoCentralita.Siemens_Picafax_eTelWin, PuertoIP = puerto,
                Tarificacion = TipoTarificacion.SoloInterna, CodigoNegocio = TipoCodigoNegocio.Automatico
            });
            char[] l = new string(' ', 90).ToCharArray();
            void Poner(int i, string v) => v.CopyTo(0, l, i, v.Length);
            DateTime hora = DateTime.Today.AddHours(13).AddMinutes(10);
            Poner(0, hora.ToString("dd/MM/yyHH:mm:ss"));
            Poner(19, "101");
            Poner(30, "00:01:05");
            Poner(38, "915550002");
            Poner(63, "3");
            // Unlike the previous test, "2" is written only at offset 75. The duration 00:01:05 is
            // 65 seconds.
            Poner(75, "2");
            TcpClient pbx = null;
            Assert.True(Programa.Esperar(() => { try { pbx = new TcpClient("127.0.0.1", puerto); return true; } catch (SocketException) { return false; } }, 10000));
            using (pbx)
            {
                // The record is written 300 ms after the connection is made, which is the case
                // this test covers.
                System.Threading.Thread.Sleep(300);
                byte[] registro = Encoding.ASCII.GetBytes(new string(l) + "\r\n");
                pbx.GetStream().Write(registro, 0, registro.Length);
                TAR_Llamada llamada = null;
                Assert.True(Programa.Esperar(() =>
                {
                    using (BDDataContext dc = new BDDataContext())
                        return (llamada = dc.TAR_Llamadas.FirstOrDefault(x => x.TelefonoDestino == "915550002")) != null;
                }, 10000));
                Assert.Equal(hora, llamada.HoraInicio);
                Assert.Equal(65, llamada.Duracion);
            }
        }

        /// <summary>
        /// Reads exactly n bytes. Read may return fewer bytes than asked, so it loops; a 0 means
        /// the service closed the connection and fails the assert. With ReceiveTimeout set, a
        /// silent service makes Read throw.
        /// </summary>
        private static string Leer(NetworkStream flujo, int n)
        {
            byte[] datos = new byte[n];
            for (int leidos = 0; leidos < n;)
            {
                int r = flujo.Read(datos, leidos, n - leidos);
                Assert.True(r > 0);
                leidos += r;
            }
            return Encoding.ASCII.GetString(datos);
        }

        [Fact]
        public void OXE_SaludoKeepAliveYAckDeCadaRegistro()
        {
            TcpListener centralita = new TcpListener(IPAddress.Loopback, 0);
            centralita.Start();
            try
            {
                Iniciar(new ConfiguracionServicioTarificacion
                {
                    Centralita = TipoCentralita.OXE, DireccionIP = "127.0.0.1", PuertoIP = ((IPEndPoint)centralita.LocalEndpoint).Port,
                    Tarificacion = TipoTarificacion.SoloInterna, CodigoNegocio = TipoCodigoNegocio.CamaCodigo
                });
                using (TcpClient enlace = centralita.AcceptTcpClient())
                {
                    // This timeout applies to every Leer call below.
                    enlace.ReceiveTimeout = 5000;
                    NetworkStream flujo = enlace.GetStream();
                    void Enviar(string m) { byte[] b = Encoding.ASCII.GetBytes(m); flujo.Write(b, 0, b.Length); }
                    // The exchange runs in lockstep: each expected reply is read in full before
                    // the next message is sent, and any differing byte fails the test.
                    Assert.Equal("\u0000\u0001S", Leer(flujo, 3));
                    Enviar("\u0000\u0001P");
                    Assert.Equal("\u0000\u0002\u0000\u0000", Leer(flujo, 4));
                    Enviar("\u0003\u0004");
                    Assert.Equal("\u0000\u0008TEST_RSP", Leer(flujo, 10));
                    Enviar("\u0000\u0008TEST_REQ");
                    Assert.Equal("\u0000\u0008TEST_RSP", Leer(flujo, 10));

                    // A 772-character record. It holds a four-byte prefix at 0, the number at 9,
                    // extension 101 at 39, "00" at 170, the steps "4" at 190, the duration "95" at
                    // 205 read as 95 seconds, "12" at 230, and the start time as yyyyMMdd HH:mm:ss
                    // at 445.
                    char[] l = new string(' ', 772).ToCharArray();
                    void Poner(int i, string v) => v.CopyTo(0, l, i, v.Length);
                    DateTime hora = DateTime.Today.AddHours(8).AddMinutes(40).AddSeconds(5);
                    Poner(0, "\u0001\u0000\u0002\u0000");
                    Poner(9, "917770002");
                    Poner(39, "101");
                    Poner(170, "00");
                    Poner(190, "4");
                    Poner(205, "95");
                    Poner(230, "12");
                    Poner(445, hora.ToString("yyyyMMdd HH:mm:ss"));
                    Enviar(new string(l));
                    // The service answers the record with four bytes, and these are read before
                    // the database is polled.
                    Assert.Equal("\u0000\u0002\u0000\u0003", Leer(flujo, 4));
                    TAR_Llamada llamada = null;
                    Assert.True(Programa.Esperar(() =>
                    {
                        using (BDDataContext dc = new BDDataContext())
                            return (llamada = dc.TAR_Llamadas.FirstOrDefault(x => x.TelefonoDestino == "917770002")) != null;
                    }, 10000));
                    Assert.Equal(hora, llamada.HoraInicio);
                    Assert.Equal(95, llamada.Duracion);
                    Assert.Equal(4, llamada.Pasos);
                    Assert.Equal(2, llamada.Cama);
                    Assert.Equal(_ClienteCama2, llamada.IDCliente);
                }
            }
            finally
            {
                centralita.Stop();
            }
        }

        // A call ticket of the OXO's accounting service, as CentralitaCAP hands it on, dated today.
        static string TicketOXO(int checksum, string tipo, string comunicacion, string hora, string numero, string duracion) =>
            "<CallAccounting><Checksum>" + checksum + "</Checksum><TicketType>" + tipo + "</TicketType><CommunicationType>" + comunicacion +
            "</CommunicationType><Date>" + DateTime.Today.ToString("yyyy-MM-dd") + "</Date><Time>" + hora + "</Time><DialledNumber>" + numero +
            "</DialledNumber><CallDuration>" + duracion + "</CallDuration><TaxesAmount>3</TaxesAmount><ChargedUserID>101</ChargedUserID>" +
            "<BusinessCode>1</BusinessCode></CallAccounting>";

        [Fact]
        public void OXO_TicketsDelServicioCAP_SeGuardanYSeBorran()
        {
            CentralitaCAP cap = CentralitaCAP.Registrar("127.0.0.54", "tarificador", "clave");
            try
            {
                // Both tickets are dated today at 09:30:00 with a duration of 00:01:05 = 65
                // seconds, TaxesAmount 3, ChargedUserID 101 and BusinessCode 1. Only the checksum,
                // the ticket type and the number differ.
                string Ticket(int checksum, string tipo, string numero) => TicketOXO(checksum, tipo, "Outgoing", "09:30:00", numero, "00:01:05");
                // Queued before the service starts, so both tickets are already pending when it
                // first reads from CentralitaCAP.
                cap.AgregarTicket(Ticket(71, "Fax", "0034600555666"));
                cap.AgregarTicket(Ticket(72, "Call", "0034600777888"));
                Iniciar(new ConfiguracionServicioTarificacion
                {
                    Centralita = TipoCentralita.OXO, DireccionIP = "127.0.0.54", Usuario = "tarificador", Password = "clave",
                    Tarificacion = TipoTarificacion.SoloInterna, CodigoNegocio = TipoCodigoNegocio.NumeroCompleto
                });
                // Finished once CentralitaCAP has no pending tickets left, the stored one and the
                // one left out alike.
                Assert.True(Programa.Esperar(() => cap.Pendientes().Count == 0, 10000));
                using (BDDataContext dc = new BDDataContext())
                {
                    // The stored number lacks the leading "00" of the dialled number.
                    TAR_Llamada llamada = dc.TAR_Llamadas.Single(x => x.TelefonoDestino == "34600777888");
                    Assert.Equal(65, llamada.Duracion);
                    // Steps equal the ticket's TaxesAmount, 3, and the call goes to the resident
                    // of bed 1.
                    Assert.Equal(3, llamada.Pasos);
                    Assert.Equal(_ClienteCama1, llamada.IDCliente);
                    // The Fax ticket produces no call row.
                    Assert.False(dc.TAR_Llamadas.Any(x => x.TelefonoDestino == "34600555666"));
                }
            }
            finally
            {
                // Removes the registration even when an assert fails, so it does not outlive the
                // test.
                CentralitaCAP.Quitar("127.0.0.54");
            }
        }

        [Fact]
        public void OXO_TramoTransferidoConPrefijoInternacional_SeSumaASuLlamada()
        {
            CentralitaCAP cap = CentralitaCAP.Registrar("127.0.0.55", "tarificador", "clave");
            try
            {
                // Both tickets share the type, date, time and number; they differ in communication
                // type and duration.
                string Ticket(int checksum, string comunicacion, string duracion) => TicketOXO(checksum, "Call", comunicacion, "10:30:00", "0034600999111", duracion);
                cap.AgregarTicket(Ticket(81, "Outgoing", "00:01:05"));
                cap.AgregarTicket(Ticket(82, "OutgoingTransfer", "00:00:30"));
                Iniciar(new ConfiguracionServicioTarificacion
                {
                    Centralita = TipoCentralita.OXO, DireccionIP = "127.0.0.55", Usuario = "tarificador", Password = "clave",
                    Tarificacion = TipoTarificacion.SoloInterna, CodigoNegocio = TipoCodigoNegocio.NumeroCompleto
                });
                Assert.True(Programa.Esperar(() => cap.Pendientes().Count == 0, 10000));
                using (BDDataContext dc = new BDDataContext())
                {
                    // Single fails if the transferred leg became a row of its own. The leg is
                    // added to the call: 65 + 30 = 95 seconds and 3 + 3 = 6 steps.
                    TAR_Llamada llamada = dc.TAR_Llamadas.Single(x => x.TelefonoDestino == "34600999111");
                    Assert.Equal(95, llamada.Duracion);
                    Assert.Equal(6, llamada.Pasos);
                }
            }
            finally
            {
                CentralitaCAP.Quitar("127.0.0.55");
            }
        }
    }
}
