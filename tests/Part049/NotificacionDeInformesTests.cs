/*
 * Drives the report and notification service end to end against a local SMTP server that the test
 * owns. Each test first closes any open incidences and points the core mail settings at that
 * server. It then writes a service configuration and restarts the service with it, and reads what
 * arrives at the server or back from the stored configuration. The service is stopped after every
 * test, so each one starts from its own configuration. Incidences, rules, workers and reports are
 * created straight in the database before the service starts, because it reads them while it runs.
 */
using System;
using System.IO;
using System.Linq;
using BD;
using PAComun.Clases;
using PAComun.Clases.Areas.Servicios.Servicio_NotificacionDeInformes.Clases;
using PAComun.Clases.Areas.Servicios.Servicio_NotificacionDeInformes.ConfiguracionServicio;
using PAComun.Clases.Areas.Servicios.Servicio_NotificacionDeInformes.Enum;
using PAComun.Clases.Areas.Servicios.Servicio_NotificacionDeInformes.Eventos;
using PAComun.ServicioEnvioSMS;
using PAServidor.Tests.Part019;
using PGNucleo;
using PGNucleo.Clases.Areas.PGBuscador;
using Xunit;
using Servicio = Servicio_NotificacionDeInformes.Servicio_NotificacionDeInformes;

namespace PAServidor.Tests.Part049
{
    /// <summary>
    /// Classes in the same xUnit collection never run in parallel, so only one test at a time
    /// restarts the shared service instance and writes configuration row 9.
    /// </summary>
    [Collection("NotificacionDeInformes")]
    public class NotificacionDeInformesTests : IDisposable
    {
        /// <summary>
        /// The instance comes from the running program each time, so stopping and starting it here
        /// acts on the server's own service.
        /// </summary>
        private static Servicio Servicio => Programa.Servicio<Servicio>();

        /// <summary>The service is left stopped, as the program leaves it without a licence.</summary>
        public void Dispose() => Programa.Servidor.FinalizarServicio(Servicio);

        /// <summary>The core settings point the mails at the test's SMTP server on 127.0.0.1.</summary>
        private static void Nucleo(PeerSmtp smtp)
        {
            // The settings are read from the database, changed and written back under the core
            // configuration ID. The service therefore picks them up from storage, not from this
            // object.
            PGConfiguracionNucleo nucleo = PGConfiguracionNucleo.DeBD();
            nucleo.ServidorSMTP = "127.0.0.1";
            nucleo.PuertoServidorSMTP = smtp.Puerto;
            nucleo.UsuarioEmailOrigen = "informes@centro.test";
            nucleo.UsuarioServidorSMTP = "informes";
            nucleo.PasswordEmailOrigen = "clave";
            nucleo.NombreCentro = "Residencia Prueba";
            nucleo.EscribirEnBD(PGConfiguracion.TipoConfiguracion.Host, PGConfiguracionNucleo.IDConfiguracionNucleo);
        }

        /// <summary>Stores the configuration in row 9 and starts the service as just behind the licence check.</summary>
        private static void Iniciar(Configuracion_Servicio_NotificacionDeInformes cfg)
        {
            // The configuration is written first so that anything the service saves back later
            // lands in row 9, which the tests read again. Stopping before assigning makes the new
            // object take effect on the following start.
            cfg.EscribirEnBD(PGConfiguracion.TipoConfiguracion.Servicio, 9);
            Programa.Servidor.FinalizarServicio(Servicio);
            Servicio.Configuracion = cfg;
            Programa.Servidor.IniciarServicio(Servicio);
            Assert.True(Servicio.Iniciado);
        }

        /// <summary>Incidences start only in the test that wants them: the others leave none pending.</summary>
        private static void SinIncidenciasPendientes()
        {
            // Closing every open incidence with the current time leaves nothing for the incidence
            // pass to report, so only the incidences a test creates can trigger mail or SMS.
            using (BDDataContext dc = new BDDataContext())
                dc.ExecuteCommand("UPDATE REC_Incidencias SET FechaFinalizacion = {0} WHERE FechaFinalizacion IS NULL", DateTime.Now);
        }

        /// <summary>
        /// Polls the server's received mails for up to 20 seconds, using a snapshot list on each
        /// check because the server adds to it while the test reads. It fails the test on timeout
        /// and otherwise returns the first mail that meets the condition.
        /// </summary>
        private static PeerSmtp.Correo Esperar(PeerSmtp smtp, Func<PeerSmtp.Correo, bool> condicion)
        {
            PeerSmtp.Correo correo = null;
            Assert.True(Programa.Esperar(() => smtp.Recibidos.ToList().Any(c => condicion(correo = c)), 20000));
            return smtp.Recibidos.First(condicion);
        }

        /// <summary>
        /// Sends an email event straight on the server bus and checks what reaches SMTP:
        /// recipients, the attachment and a hidden blind copy.
        /// </summary>
        [Fact]
        public void EnviarEmail_SaleProSmtpConDestinosAdjuntosYPie()
        {
            Assert.NotNull(Programa.Servidor);
            SinIncidenciasPendientes();
            using (PeerSmtp smtp = new PeerSmtp())
            {
                Nucleo(smtp);
                Iniciar(new Configuracion_Servicio_NotificacionDeInformes());
                // The attachment bytes are arbitrary; only its file name is looked for in the raw
                // message.
                Programa.Servidor.EnviarEvento(null, new Evento_EnviarEmail
                {
                    Destinos = { "a@centro.test" },
                    DestinosCC = { "b@centro.test" },
                    DestinosBCC = { "c@centro.test" },
                    Asunto = "Aviso de prueba",
                    Cuerpo = "<P>Cuerpo del aviso</P>",
                    IncluirPieEstandar = true,
                    Adjuntos = { new Adjunto { Nombre = "datos.txt", Datos = new byte[] { 65, 66, 67 }, TipoMIME = "text/plain" } }
                });
                PeerSmtp.Correo correo = Esperar(smtp, c => c.Asunto == "Aviso de prueba");
                // The envelope recipients hold To, CC and BCC alike. They are sorted because the
                // order in which they reach the server is not fixed.
                Assert.Equal(new[] { "a@centro.test", "b@centro.test", "c@centro.test" }, correo.Para.OrderBy(x => x));
                Assert.Contains("datos.txt", correo.Datos);
                // The headers end at the first blank line, so this checks that the blind-copy
                // address is sent to the server but never written into the headers.
                Assert.DoesNotContain("c@centro.test", correo.Datos.Substring(0, correo.Datos.IndexOf("\r\n\r\n")));

                // A mail with no recipient is dropped: the next one is the only one that arrives.
                Programa.Servidor.EnviarEvento(null, new Evento_EnviarEmail { Asunto = "Sin destinos", Cuerpo = "x" });
                // This mail is waited for before the absence check below, which gives the
                // recipient-less mail time to have been handled before its absence is asserted.
                Programa.Servidor.EnviarEvento(null, new Evento_EnviarEmail { Destinos = { "a@centro.test" }, Asunto = "Sin pie", Cuerpo = "x" });
                Esperar(smtp, c => c.Asunto == "Sin pie");
                Assert.DoesNotContain(smtp.Recibidos.ToList(), c => c.Asunto == "Sin destinos");
            }
        }

        /// <summary>
        /// Two incidences of one type on one resource, two notification rules, and a check that
        /// only the rule with the lower Orden acts on them.
        /// </summary>
        [Fact]
        public void Incidencias_LaPrimeraReglaPorOrdenEnviaSmsYEmail()
        {
            Assert.NotNull(Programa.Servidor);
            SinIncidenciasPendientes();
            // The probe listens on the bus before the service starts, so the SMS and email events
            // raised during the first pass are not missed.
            Sonda sonda = Sonda.Escuchar(typeof(EnviarSMS), typeof(Evento_EnviarEmail));
            using (PeerSmtp smtp = new PeerSmtp())
            {
                Nucleo(smtp);
                using (BDDataContext dc = new BDDataContext())
                {
                    // INSERT OR IGNORE keeps these fixed-ID rows from failing when the test runs
                    // again on the same database.
                    dc.ExecuteCommand("INSERT OR IGNORE INTO REC_TipoRecursos (ID, Nombre) VALUES (-4901, 'Pulsador')");
                    dc.ExecuteCommand("INSERT OR IGNORE INTO REC_TipoIncidencias (ID, Nombre) VALUES (4901, 'Batería baja')");
                    REC_Recurso recurso = new REC_Recurso { Nombre = "Pulsador 12", IDTipoRecurso = -4901 };
                    dc.REC_Recursos.InsertOnSubmit(recurso);
                    dc.SubmitChanges();
                    // Both incidences are open, which is what makes the SMS count read 2.
                    dc.REC_CrearNuevaIncidencia(DateTime.Now, recurso.ID, 4901, "Cambiar pila");
                    dc.REC_CrearNuevaIncidencia(DateTime.Now, recurso.ID, 4901, "Otra vez");
                    // Every existing rule is removed so that only the two below can match.
                    dc.REC_ReglaNotificacions.DeleteAllOnSubmit(dc.REC_ReglaNotificacions.ToList());
                    // The rule of any type comes second: the first one by Orden claims the incidences.
                    dc.REC_ReglaNotificacions.InsertOnSubmit(new REC_ReglaNotificacion
                    {
                        Orden = 2,
                        Configuracion = new ConfiguracionAccionesNotificacion { Acciones = { new AccionNotificacion_EnviarEmail { EMails = { "todas@centro.test" } } } }.Serializar()
                    });
                    // This rule filters on both the incidence type and the resource type created
                    // above, and its Orden 1 places it ahead of the catch-all rule.
                    dc.REC_ReglaNotificacions.InsertOnSubmit(new REC_ReglaNotificacion
                    {
                        Orden = 1,
                        IDTipoIncidencia = 4901,
                        IDTipoRecurso = -4901,
                        Configuracion = new ConfiguracionAccionesNotificacion
                        {
                            Acciones =
                            {
                                new AccionNotificacion_EnviarEmail { EMails = { "mantenimiento@centro.test" } },
                                new AccionNotificacion_EnviarSMS { Telefonos = { "600000001", "600000001" } }
                            }
                        }.Serializar()
                    });
                    dc.SubmitChanges();
                }
                // The notification start time is midnight today, a time already past when the
                // service starts, and incidence notifications go out on this start.
                Iniciar(new Configuracion_Servicio_NotificacionDeInformes { HoraInicioEnvioNotificaciones = DateTime.Today });

                // The same number is listed twice in the rule, yet a single SMS is expected; the
                // later check on a second SMS proves the duplicate is sent only once.
                EnviarSMS sms = sonda.Esperar<EnviarSMS>(null, 10000);
                Assert.Equal("600000001", sms.NumeroDestino);
                // The text begins with the count of incidences and ends with the count, the
                // incidence type name and the resource type name. The middle part varies and is
                // not checked.
                Assert.StartsWith("QUALETO: 2 incidencias en ", sms.Texto);
                Assert.EndsWith(":2 Batería baja de Pulsador", sms.Texto);
                PeerSmtp.Correo correo = Esperar(smtp, c => c.Para.Contains("mantenimiento@centro.test"));
                Assert.Contains("Pulsador 12", correo.Cuerpo);
                Assert.Contains("Cambiar pila", correo.Cuerpo);
                // Skip(1) over the SMS events seen by the probe must give nothing, which means
                // exactly one SMS was raised.
                Assert.Null(sonda.Recibidos.ToList().OfType<EnviarSMS>().Skip(1).FirstOrDefault());
                Assert.DoesNotContain(smtp.Recibidos.ToList(), c => c.Para.Contains("todas@centro.test"));
                // The service writes the times of its last email and SMS notification back into
                // row 9, so reading it again shows that both channels were used.
                var guardada = (Configuracion_Servicio_NotificacionDeInformes)PGConfiguracion.LeerDeBD(typeof(Configuracion_Servicio_NotificacionDeInformes), PGConfiguracion.TipoConfiguracion.Servicio, 9);
                Assert.NotNull(guardada.UltimaFechaNotificacionEmail);
                Assert.NotNull(guardada.UltimaFechaNotificacionSMS);
            }
            // The two incidences are closed again so later tests do not find them pending.
            SinIncidenciasPendientes();
        }

        /// <summary>
        /// A daily summary goes to the workers of a configured group, with each address only in the
        /// envelope.
        /// </summary>
        [Fact]
        public void Resumen_DiarioEnCopiaOcultaALosTrabajadoresDelGrupo()
        {
            Assert.NotNull(Programa.Servidor);
            SinIncidenciasPendientes();
            using (PeerSmtp smtp = new PeerSmtp())
            {
                Nucleo(smtp);
                using (BDDataContext dc = new BDDataContext())
                {
                    // The group's profile ID matches the profile given to the user below. That
                    // chain, group to profile to user to worker to person with an email, is how
                    // the recipient is reached.
                    dc.ExecuteCommand("INSERT OR IGNORE INTO TRA_GrupoTrabajadors (ID, Nombre, IDPerfil) VALUES (4901, 'Supervisores', 4901)");
                    PGT_Usuario usuario = new PGT_Usuario();
                    dc.PGT_Usuarios.InsertOnSubmit(usuario);
                    PAC_Persona persona = new PAC_Persona { NombreCompleto = "Ana Supervisora", Email = "ana@centro.test" };
                    dc.PAC_Personas.InsertOnSubmit(persona);
                    dc.SubmitChanges();
                    // This link can only be made after the first SubmitChanges, which gives the
                    // user its ID.
                    dc.PGT_Usuario_Perfils.InsertOnSubmit(new PGT_Usuario_Perfil { IDUsuario = usuario.ID, IDPerfil = 4901 });
                    dc.TRA_Trabajadors.InsertOnSubmit(new TRA_Trabajador { IDPersona = persona.ID, NombreCompleto = persona.NombreCompleto, IDUsuario = usuario.ID });
                    // The clock-in is manual and dated yesterday, so it is counted in the daily
                    // summary checked below.
                    dc.PREA_Fichajes.InsertOnSubmit(new PREA_Fichaje { IDTrabajador = persona.ID, Fecha = DateTime.Today.AddDays(-1).AddHours(9), EsFichajeManual = true });
                    dc.SubmitChanges();
                }
                // The send hour is midnight today, already past, so the daily summary is due at
                // once. The notification start is set to the last second of today.
                Iniciar(new Configuracion_Servicio_NotificacionDeInformes
                {
                    Activo = true,
                    EnvioDiario = true,
                    HoraEnvio = DateTime.Today,
                    GruposEnvio = { 4901 },
                    HoraInicioEnvioNotificaciones = DateTime.Today.AddDays(1).AddSeconds(-1)
                });

                // The worker's address is matched on the envelope, as the summary is sent to the
                // group by blind copy.
                PeerSmtp.Correo correo = Esperar(smtp, c => c.Para.Contains("ana@centro.test"));
                Assert.Contains("Residencia Prueba", correo.Cuerpo);
                // The header part, up to the first blank line, must not hold the address, because
                // the summary is sent as a blind copy.
                Assert.DoesNotContain("ana@centro.test", correo.Datos.Substring(0, correo.Datos.IndexOf("\r\n\r\n")));
                // The summary table must show the single manual clock-in created above, in bold.
                Assert.Matches("Fichajes manuales</td><td[^>]*><b>1</b>", correo.Cuerpo);
                Assert.Contains("Supervisores. ", correo.Cuerpo);
                // Checks that no double at sign is left anywhere in the generated body.
                Assert.DoesNotContain("@@", correo.Cuerpo);
            }
        }

        /// <summary>
        /// An automatic report is mailed with CSV and PDF attachments and saved as a CSV file. A
        /// second, missing report must stay unsent.
        /// </summary>
        [Fact]
        public void InformeGuardado_SeEnviaConCsvYPdfYGuardaElCsv()
        {
            Assert.NotNull(Programa.Servidor);
            SinIncidenciasPendientes();
            // A fresh folder per run keeps the saved CSV apart from files left by other runs.
            string carpeta = Path.Combine(Path.GetTempPath(), "informes049_" + Guid.NewGuid().ToString("N"));
            int idInforme;
            using (BDDataContext dc = new BDDataContext())
            {
                PAC_Persona persona = new PAC_Persona { NombreCompleto = "Luis Fichador" };
                dc.PAC_Personas.InsertOnSubmit(persona);
                dc.SubmitChanges();
                dc.TRA_Trabajadors.InsertOnSubmit(new TRA_Trabajador { IDPersona = persona.ID, NombreCompleto = persona.NombreCompleto });
                dc.PREA_Fichajes.InsertOnSubmit(new PREA_Fichaje { IDTrabajador = persona.ID, Fecha = DateTime.Today.AddMinutes(1) });
                // The view defines the two result columns that become the CSV header. INSERT OR
                // REPLACE lets the fixed view ID be reused across runs.
                dc.ExecuteCommand("INSERT OR REPLACE INTO PGT_Vistas (ID, Configuracion) VALUES (11009, {0})", new PGConfigBuscadorDataTableDelegate
                {
                    CamposResultado = { new PGCampoResultado("Trabajador", "Trabajador", true), new PGCampoResultado("Fecha", "Fecha", true) }
                }.Serializar());
                // The report is tied to the view above by its ID, and its own ID is kept for the
                // service configuration.
                PGT_Informe informe = new PGT_Informe { Nombre = "Fichajes de hoy", IDVista = 11009 };
                dc.PGT_Informes.InsertOnSubmit(informe);
                dc.SubmitChanges();
                idInforme = informe.ID;
            }
            using (PeerSmtp smtp = new PeerSmtp())
            {
                Nucleo(smtp);
                // The notification start is the last second of today, and automatic report sending
                // is switched on for the two entries.
                Iniciar(new Configuracion_Servicio_NotificacionDeInformes
                {
                    HoraInicioEnvioNotificaciones = DateTime.Today.AddDays(1).AddSeconds(-1),
                    ActivarEnvioAutomaticoInformes = true,
                    ListaInformesEnviar =
                    {
                        // A report that is missing stops the pass, so it comes after the good one.
                        new InformesAEnviar
                        {
                            // The part of the file name after # is a date format that is filled
                            // with the sending date. The checked file name is therefore the
                            // prefix, today in that format, and the .csv extension.
                            IdInformeAEnviar = idInforme, InformeAEnviar = "Fichajes de hoy", Periodicidad = TipoPeriodicidad.Diaria, HoraEnvio = 0,
                            Destinos = { new DestinoInforme { Destinatario = "rrhh@centro.test" } }, RutaFichero = carpeta, NombreFichero = "Fichajes#yyyyMMdd"
                        },
                        new InformesAEnviar { IdInformeAEnviar = -1, InformeAEnviar = "Perdido", Periodicidad = TipoPeriodicidad.Diaria, Destinos = { new DestinoInforme { Destinatario = "x@centro.test" } } }
                    }
                });

                // The attachment names are fixed as informe.csv and informe.pdf, whatever the
                // report is called.
                PeerSmtp.Correo correo = Esperar(smtp, c => c.Para.Contains("rrhh@centro.test"));
                Assert.Contains("informe.csv", correo.Datos);
                Assert.Contains("informe.pdf", correo.Datos);
                // The file is named by today's date, the same way the service fills in the
                // pattern.
                string csv = File.ReadAllText(Path.Combine(carpeta, "Fichajes" + DateTime.Now.ToString("yyyyMMdd") + ".csv"));
                Assert.StartsWith("Trabajador;Fecha", csv);
                Assert.Contains("Luis Fichador", csv);
                var guardada = (Configuracion_Servicio_NotificacionDeInformes)PGConfiguracion.LeerDeBD(typeof(Configuracion_Servicio_NotificacionDeInformes), PGConfiguracion.TipoConfiguracion.Servicio, 9);
                // The sent report gets today as its last notification date. The missing one keeps
                // the default value, so it is never marked as sent.
                Assert.Equal(DateTime.Today, guardada.ListaInformesEnviar[0].UltimaNotificacionInforme.Date);
                Assert.Equal(default(DateTime), guardada.ListaInformesEnviar[1].UltimaNotificacionInforme);
            }
            // The folder is removed only after every assertion has passed.
            Directory.Delete(carpeta, true);
        }
    }
}
