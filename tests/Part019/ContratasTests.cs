/*
 * Runs the contractor-notification service end to end against a shared database and one running
 * service instance from Programa. Each test writes its own rows, tagged with a unique suffix, then
 * calls Ejecutar. Ejecutar saves a configuration whose SMTP port points at a local PeerSmtp (or at
 * a port where nothing listens), restarts the service and sends one timer tick. The test then
 * checks the mail captured by PeerSmtp and the rows and flags left in the database. Tick alone is
 * used when the service is already configured and only another tick is needed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using BD;
using Eventos;
using PAComun;
using PAComun.ServicioContratas;
using PGNucleo;
using Xunit;

namespace PAServidor.Tests.Part019
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, which these need because every run
    /// rewrites the configuration row and restarts the same service object.
    /// </summary>
    [Collection("Contratas")]
    public class ContratasTests
    {
        /// <summary>Sent after a tick: when the probe gets it, the dispatcher has handed the tick to the service.</summary>
        public class Marca : PGEvento
        {
        }

        /// <summary>
        /// Created on first use and shared by all tests, so every Tick waits on one listener and
        /// tells its own marker apart by GUID instead of subscribing again for each tick.
        /// </summary>
        private static readonly Lazy<Sonda> _Sonda = new Lazy<Sonda>(() => Sonda.Escuchar(typeof(Marca)));

        /// <summary>
        /// xUnit builds a new instance for each test, so this check runs before every test body.
        /// </summary>
        public ContratasTests()
        {
            // The program starts on a new database: start it before making rows.
            Assert.NotNull(Programa.Servidor);
        }

        /// <summary>
        /// Looked up again on each use; Ejecutar stops and restarts this same object rather than
        /// replacing it.
        /// </summary>
        private static Servicio_Contratas.Servicio_Contratas Servicio => Programa.Servicio<Servicio_Contratas.Servicio_Contratas>();

        /// <summary>
        /// Only the port varies, so a test can aim mail at a listening PeerSmtp or at a dead port;
        /// callers set the flags they need (NotificacionUnica, EnviarCorreoAdmin,
        /// BorrarDocumentosTrasMeses) on the returned object.
        /// </summary>
        private static ConfiguracionServicioContratas Configuracion(int puerto) => new ConfiguracionServicioContratas
        {
            NombreEmpresa = "Constructora Prueba",
            SmtpHost = "127.0.0.1",
            SmtpPort = puerto,
            SmtpUser = "portal@contratas.test",
            SmtpPass = "clave"
        };

        /// <summary>
        /// Starts the service with that configuration (stored in row 44, as the program reads it) and gives it one
        /// 1-minute tick at HoraNotificacion = this hour. The run is allowed up to minute 50 of the hour: later, no
        /// setting reaches it, and then it checks that nothing is done and returns false.
        /// </summary>
        private static bool Ejecutar(ConfiguracionServicioContratas cfg, PeerSmtp smtp)
        {
            // Waits out minute 50 itself, so the check below never sees that boundary minute: at
            // 10:50:30 the loop sleeps until 10:51:00, and the run is then treated as out of
            // window.
            while (DateTime.Now.Minute == 50)
                Thread.Sleep(1000);
            bool enVentana = DateTime.Now.Minute < 50;
            // Setting the notification hour to the current hour puts the single tick inside it; at
            // 23:15 this is 23.
            cfg.HoraNotificacion = DateTime.Now.Hour;
            // Saved before the restart so that the row read back later by the tests starts from
            // the same values as the in-memory configuration assigned below.
            cfg.EscribirEnBD(PGConfiguracion.TipoConfiguracion.Servicio, 44);
            // The configuration is replaced only between FinalizarServicio and IniciarServicio, so
            // the service never runs while Configuracion is being swapped.
            Programa.Servidor.FinalizarServicio(Servicio);
            Servicio.Configuracion = cfg;
            Programa.Servidor.IniciarServicio(Servicio);
            Tick();
            if (!enVentana)
            {
                // Out of the window the service must neither stamp a notification date nor send
                // any mail; callers then skip their own assertions.
                Assert.Null(Servicio.MiConfiguracion.FechaUltimaNotificacion);
                Assert.Empty(smtp.Recibidos);
            }
            return enVentana;
        }

        private static void Tick()
        {
            // A fresh marker per tick, so its GUID identifies exactly this tick and not an earlier
            // one.
            Marca marca = new Marca();
            Sonda sonda = _Sonda.Value;
            // The timer is sent before the marker, so seeing the marker shows the timer was
            // dispatched first. If the marker doesn't arrive within 30 s, Esperar's result fails
            // the NotNull assertion.
            Programa.Servidor.EnviarEvento(null, new PGEvento_Timer1m());
            Programa.Servidor.EnviarEvento(null, marca);
            Assert.NotNull(sonda.Esperar<Marca>(m => m.GUID == marca.GUID, 30000));
        }

        /// <summary>
        /// Runs a parameterised insert and returns the new id from SQLite's last_insert_rowid(),
        /// which is kept per connection. Callers open dc.Connection first so that both statements
        /// run on that same connection.
        /// </summary>
        private static int Insertar(BDDataContext dc, string sql, params object[] valores)
        {
            dc.ExecuteCommand(sql, valores);
            // The long from SQLite is narrowed to int.
            return (int)dc.ExecuteQuery<long>("SELECT last_insert_rowid()").Single();
        }

        /// <summary>A company with one portal user and one active worker; returns the worker's id.</summary>
        private static int Empresa(BDDataContext dc, string nombre, string email, out int idEmpresa)
        {
            CTT_Empresa empresa = new CTT_Empresa { Nombre = nombre };
            // Inserted through LINQ to SQL so that SubmitChanges fills in the generated ID used by
            // the rows below.
            dc.CTT_Empresas.InsertOnSubmit(empresa);
            dc.SubmitChanges();
            idEmpresa = empresa.ID;
            // A fresh GUID string per call, so each company gets its own portal user.
            string usuario = Guid.NewGuid().ToString();
            dc.ExecuteCommand("INSERT INTO AspNetUsers (Id, Email) VALUES ({0}, {1})", usuario, email);
            // This link row is what ties the email address to the company in these rows; the
            // summary test expects that address to receive the company's mail.
            dc.ExecuteCommand("INSERT INTO AspNetUserEmpresas (ApplicationUser_Id, IdEmpresa) VALUES ({0}, {1})", usuario, empresa.ID);
            // The entity goes in with Tipo 3 and Activa 1; it is this id, not the company's, that
            // the document rows point to.
            return Insertar(dc, "INSERT INTO CTT_Entidades (Tipo, Nombre, IDEmpresa, Activa) VALUES (3, {0}, {1}, 1)", "Operario de " + nombre, empresa.ID);
        }

        /// <summary>
        /// Eight hex characters from a new GUID, used as a suffix so that names and emails from one
        /// test can't match rows other tests left in the shared database.
        /// </summary>
        private static string Unico() => Guid.NewGuid().ToString("N").Substring(0, 8);

        [Fact]
        public void Resumen_CadaEmpresaRecibeSusIncidenciasUnaVezAlDia()
        {
            string n = Unico(), email = "a" + n + "@contratas.test";
            int error, caduca, rehusado;
            using (PeerSmtp smtp = new PeerSmtp())
            using (BDDataContext dc = new BDDataContext())
            {
                // Opened explicitly so that Insertar's last_insert_rowid() reads the connection
                // that did the insert.
                dc.Connection.Open();
                int entidad = Empresa(dc, "Contrata " + n, email, out int idEmpresa);
                // A second company with a user but no documents; the last check below requires
                // that it gets no mail.
                Empresa(dc, "Sin incidencias " + n, "b" + n + "@contratas.test", out _);
                // INSERT OR IGNORE keeps error 1 if an earlier test already created it; its name
                // must then appear in the body.
                dc.ExecuteCommand("INSERT OR IGNORE INTO CTT_Errores (ID, Nombre) VALUES (1, 'Documento caducado')");
                int seguro = Insertar(dc, "INSERT INTO CTT_TipoDocumentos (Nombre, Avisar) VALUES ({0}, 0)", "Seguro " + n);
                // Only this type has Avisar = 1, with 10 days' notice, which the expiry case below
                // relies on.
                int carne = Insertar(dc, "INSERT INTO CTT_TipoDocumentos (Nombre, Avisar, DiasAntelacion) VALUES ({0}, 1, 10)", "Carné PRL " + n);
                int formacion = Insertar(dc, "INSERT INTO CTT_TipoDocumentos (Nombre, Avisar) VALUES ({0}, 0)", "Formación " + n);
                // One template for all three documents, with Orden fixed at 1; the arguments give
                // entity, type, state, the three dates, the observation, Vigente and Error in that
                // order.
                string img = "INSERT INTO CTT_Imagens (IDEntidad, IDTipoDoc, IDEstado, FechaSubida, FechaInicio, FechaFin, Observaciones, Orden, Vigente, Error) VALUES ({0}, {1}, {2}, {3}, {4}, {5}, {6}, 1, {7}, {8})";
                DateTime hoy = DateTime.Today;
                // Error = 1 with an end date of yesterday: expected in the summary and then
                // flagged NotifError.
                error = Insertar(dc, img, entidad, seguro, 1, hoy.AddYears(-1), hoy.AddYears(-1), hoy.AddDays(-1), "", 1, 1);
                // Ends in 5 days, within its type's 10-day notice: expected to be reported as
                // expiring and flagged NotifCaduca.
                caduca = Insertar(dc, img, entidad, carne, 1, hoy.AddYears(-1), hoy.AddYears(-1), hoy.AddDays(5), "", 1, 0);
                // State -5, not in force, with an observation text: the observation must reach the
                // body and the row must get NotifRehusado.
                rehusado = Insertar(dc, img, entidad, formacion, -5, hoy.AddDays(-1), hoy, hoy.AddYears(1), "Ilegible " + n, 0, 0);
                // Closed before the run so the service isn't competing with this test's open
                // connection.
                dc.Connection.Close();

                ConfiguracionServicioContratas cfg = Configuracion(smtp.Puerto);
                // With NotificacionUnica each document is mailed once; the second run at the end
                // checks this.
                cfg.NotificacionUnica = true;
                if (!Ejecutar(cfg, smtp))
                    return;

                // Filtered by recipient because rows from other tests may make the service mail
                // other companies in the same run.
                PeerSmtp.Correo correo = Assert.Single(smtp.Recibidos.ToList(), c => c.Para.Contains(email));
                Assert.Equal("Resumen de incidencias", correo.Asunto);
                Assert.Contains("Constructora Prueba", correo.Cuerpo);
                foreach (string texto in new[] { "Operario de Contrata " + n, "Seguro " + n, "Documento caducado", "Ilegible " + n, "Carné PRL " + n })
                    Assert.Contains(texto, correo.Cuerpo);
                Assert.DoesNotContain(smtp.Recibidos, c => c.Para.Contains("b" + n + "@contratas.test"));
            }
            using (BDDataContext dc = new BDDataContext())
            {
                // The three flags are checked from a new context, so they come from the database
                // and not from cached objects.
                Assert.True(dc.CTT_Imagens.Single(x => x.ID == error).NotifError);
                Assert.True(dc.CTT_Imagens.Single(x => x.ID == caduca).NotifCaduca);
                Assert.True(dc.CTT_Imagens.Single(x => x.ID == rehusado).NotifRehusado);
                // Read back from row 44: the service itself must have saved today's date there
                // after mailing.
                var guardada = (ConfiguracionServicioContratas)dc.PGT_Servicios.Single(x => x.ID == 44).LeerConfiguracion();
                Assert.Equal(DateTime.Today, guardada.FechaUltimaNotificacion.Value.Date);
            }

            using (PeerSmtp smtp = new PeerSmtp())
            {
                // Later ticks of the day send nothing.
                Servicio.MiConfiguracion.SmtpPort = smtp.Puerto;
                // Same day, after FechaUltimaNotificacion was set: this tick must send nothing at
                // all.
                Tick();
                Assert.Empty(smtp.Recibidos);
                // Another day: with NotificacionUnica, what was mailed is not mailed again.
                ConfiguracionServicioContratas cfg = Configuracion(smtp.Puerto);
                cfg.NotificacionUnica = true;
                // A new configuration has no FechaUltimaNotificacion, so this run acts as a new
                // day's first run. Its result is ignored because out of the window the assertion
                // below holds anyway.
                Ejecutar(cfg, smtp);
                Assert.DoesNotContain(smtp.Recibidos, c => c.Para.Contains(email));
            }
        }

        [Fact]
        public void Resumen_QueNoSePudoEnviar_SeEnviaEnLaSiguienteNotificacion()
        {
            string n = Unico(), email = "f" + n + "@contratas.test";
            int rehusado;
            using (BDDataContext dc = new BDDataContext())
            {
                dc.Connection.Open();
                // A company whose only incident is one rejected document.
                int entidad = Empresa(dc, "Contrata caída " + n, email, out _);
                int formacion = Insertar(dc, "INSERT INTO CTT_TipoDocumentos (Nombre, Avisar) VALUES ({0}, 0)", "Formación " + n);
                DateTime hoy = DateTime.Today;
                rehusado = Insertar(dc, "INSERT INTO CTT_Imagens (IDEntidad, IDTipoDoc, IDEstado, FechaSubida, FechaInicio, FechaFin, Observaciones, Orden, Vigente, Error) VALUES ({0}, {1}, -5, {2}, {3}, {4}, {5}, 1, 0, 0)",
                    entidad, formacion, hoy.AddDays(-1), hoy, hoy.AddYears(1), "Ilegible " + n);
                dc.Connection.Close();
            }
            using (PeerSmtp smtp = new PeerSmtp())
            {
                int cerrado;
                // A PeerSmtp is opened only to learn a free port and is disposed at once, so
                // nothing listens there and the first run's mail fails to connect.
                using (PeerSmtp caido = new PeerSmtp())
                    cerrado = caido.Puerto;
                ConfiguracionServicioContratas cfg = Configuracion(cerrado);
                cfg.NotificacionUnica = true;
                if (!Ejecutar(cfg, smtp))
                    return;
                using (BDDataContext dc = new BDDataContext())
                    Assert.NotEqual(true, dc.CTT_Imagens.Single(x => x.ID == rehusado).NotifRehusado);

                // The second run reaches a live server, so the document left unflagged by the
                // failure is mailed now.
                cfg = Configuracion(smtp.Puerto);
                cfg.NotificacionUnica = true;
                if (!Ejecutar(cfg, smtp))
                    return;
                Assert.Contains("Ilegible " + n, Assert.Single(smtp.Recibidos.ToList(), c => c.Para.Contains(email)).Cuerpo);
            }
        }

        [Fact]
        public void Administradores_RecibenLasValidacionesPendientes()
        {
            string email = "adm" + Unico() + "@contratas.test";
            using (PeerSmtp smtp = new PeerSmtp())
            {
                using (BDDataContext dc = new BDDataContext())
                {
                    // A user with an email but no company link.
                    dc.ExecuteCommand("INSERT INTO AspNetUsers (Id, Email) VALUES ({0}, {1})", Guid.NewGuid().ToString(), email);
                    // One image in state -2 and nothing else; this test expects it to produce the
                    // pending-validations mail.
                    dc.CTT_Imagens.InsertOnSubmit(new CTT_Imagen { IDEstado = -2 });
                    dc.SubmitChanges();
                }
                ConfiguracionServicioContratas cfg = Configuracion(smtp.Puerto);
                cfg.EnviarCorreoAdmin = true;
                if (!Ejecutar(cfg, smtp))
                    return;
                PeerSmtp.Correo correo = Assert.Single(smtp.Recibidos.ToList(), c => c.Para.Contains(email));
                Assert.Equal("Validaciones pendientes", correo.Asunto);
                Assert.Contains("pendiente", correo.Cuerpo);
                // That fixed address must not appear among the recipients of the test user's mail.
                Assert.DoesNotContain("admin@admin.com", correo.Para);
            }
        }

        [Fact]
        public void Purga_BorraLosDocumentosCaducadosHaceMasDeLosMesesIndicados()
        {
            CTT_Imagen viejo, reciente;
            // File row attached only to the old document; the test checks that it is deleted along
            // with that document.
            PAC_Imagen fichero = new PAC_Imagen();
            using (PeerSmtp smtp = new PeerSmtp())
            {
                using (BDDataContext dc = new BDDataContext())
                {
                    // Thirteen and eleven months ago sit on either side of the 12-month limit set
                    // below, so only the first should be purged.
                    viejo = new CTT_Imagen { FechaFin = DateTime.Today.AddMonths(-13), PAC_Imagen = fichero };
                    reciente = new CTT_Imagen { FechaFin = DateTime.Today.AddMonths(-11) };
                    dc.CTT_Imagens.InsertAllOnSubmit(new[] { viejo, reciente });
                    dc.SubmitChanges();
                }
                ConfiguracionServicioContratas cfg = Configuracion(smtp.Puerto);
                cfg.BorrarDocumentosTrasMeses = 12;
                if (!Ejecutar(cfg, smtp))
                    return;
            }
            using (BDDataContext dc = new BDDataContext())
            {
                Assert.False(dc.CTT_Imagens.Any(x => x.ID == viejo.ID));
                // The linked file row must go too, not only the document that pointed to it.
                Assert.False(dc.PAC_Imagens.Any(x => x.ID == fichero.ID));
                Assert.True(dc.CTT_Imagens.Any(x => x.ID == reciente.ID));
            }
        }

        [Fact]
        public void Ventana_MuestraCadaLineaDelLog_LosErroresTeñidos()
        {
            string n = Unico();
            // Binds port 0 to get a free port and stops at once, so nothing listens on it during
            // the run.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            int cerrado = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            using (PeerSmtp smtp = new PeerSmtp())
            {
                using (BDDataContext dc = new BDDataContext())
                {
                    dc.Connection.Open();
                    int entidad = Empresa(dc, "Contrata " + n, "c" + n + "@contratas.test", out _);
                    int tipo = Insertar(dc, "INSERT INTO CTT_TipoDocumentos (Nombre, Avisar) VALUES ({0}, 0)", "Seguro " + n);
                    // A document in error gives the company an incident, so the service tries to
                    // mail it and fails on the dead port.
                    Insertar(dc, "INSERT INTO CTT_Imagens (IDEntidad, IDTipoDoc, IDEstado, Vigente, Error) VALUES ({0}, {1}, 1, 1, 1)", entidad, tipo);
                }
                // No SMTP server listens there: the company's mail fails.
                if (!Ejecutar(Configuracion(cerrado), smtp))
                    return;
            }
            // Searched by name through all nested controls of the service window; Single fails if
            // the grid is absent or duplicated.
            DataGridView log = (DataGridView)Servicio.Ventana.Controls.Find("_DGVLog", true).Single();
            // The rows are copied into plain objects inside Programa.EnVentana, so nothing touches
            // the grid after that call returns.
            var filas = Programa.EnVentana(() => log.Rows.Cast<DataGridViewRow>()
                .Select(f => new { Texto = (string)f.Cells[1].Value, Color = f.DefaultCellStyle.BackColor }).ToList());
            // Colours are compared with ToArgb because Color equality also compares names; only
            // the error line must carry the (255, 200, 200) tint.
            Assert.Contains(filas, f => f.Texto == "Inicio de notificación periódica de correos" && f.Color.ToArgb() != Color.FromArgb(255, 200, 200).ToArgb());
            Assert.Contains(filas, f => f.Texto == "Error enviando correo de notificación a la empresa Contrata " + n && f.Color.ToArgb() == Color.FromArgb(255, 200, 200).ToArgb());
        }
    }
}
