/*
 * Drives the residential-alarm engine end to end through the server's event bus and database. Each
 * test restarts the shared service with Iniciar, seeds resources and alarms with Recurso and
 * Alarma, and sends events with Programa.Servidor.EnviarEvento. It then waits for the replies on a
 * Sonda, which is always created before the send so that nothing raised during processing is
 * missed. Results are checked both in the replies and in the SBA_ tables the engine writes. The
 * helpers are internal static so the other class of the same collection can reuse them, and the
 * Parada fixture stops the engine once, after every class of the collection has run.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BD;
using Eventos;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.ConfiguracionServicio;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos;
using PAComun.SistemaAvisos;
using PAComun.SistemaAvisos.Eventos;
using PGNucleo;
using Xunit;
using Servicio = Servicio_AlarmasResidenciales.Servicio_AlarmasResidenciales;

namespace PAServidor.Tests.Part016
{
    /// <summary>Stops the alarm engine after the collection, so that other parts' tests don't meet it running.</summary>
    public class Parada : IDisposable
    {
        /// <summary>
        /// Runs once, after the last test of every class in the AlarmasResidenciales collection, so
        /// the engine stays up between tests and is stopped only at the end.
        /// </summary>
        public void Dispose()
        {
            Programa.Servidor.FinalizarServicio(Programa.Servicio<Servicio>());
            // The alarms' origins are Belrimex terminals (-95) without configuration: part 029 takes the first as its default.
            using (BDDataContext dc = new BDDataContext())
                dc.ExecuteCommand("DELETE FROM REC_Recursos WHERE IDTipoRecurso = -95 AND Nombre = 'Recurso -95'");
        }
    }

    /// <summary>
    /// Binds the collection name to the Parada fixture. Both test classes must carry exactly this
    /// string in [Collection], or they lose the fixture and xUnit may run them in parallel.
    /// </summary>
    [CollectionDefinition("AlarmasResidenciales")]
    public class Coleccion : ICollectionFixture<Parada> { }

    [Collection("AlarmasResidenciales")]
    public class AlarmasTests
    {
        /// <summary>
        /// Static, so the clearing of live notices below happens once per test run rather than once
        /// per test. There is no locking; the collection's serial execution keeps it consistent.
        /// </summary>
        private static bool _Datos;

        /// <summary>The engine (re)started just behind the licence check.</summary>
        internal static Servicio Iniciar()
        {
            Servicio servicio = Programa.Servicio<Servicio>();
            if (!_Datos)
            {
                // Set before the update runs, so a failing update is not retried by every later
                // test.
                _Datos = true;
                using (BDDataContext dc = new BDDataContext())
                {
                    // Live notices that other parts' tests wrote by hand, without the firings the engine recovers.
                    dc.ExecuteCommand("UPDATE SBA_Avisos SET Vivo = 0");
                }
            }
            // Stopping first makes every call a fresh start, even when the previous test left the
            // engine running.
            Programa.Servidor.FinalizarServicio(servicio);
            // Replaced while stopped, so the start sees MinutosAsociacionRedisparo = 5 and loses
            // any setting a previous test changed on the live configuration
            // (MinutosAsociacionAtencion, ProgramarPermisosTarjetas, UrlExportacionAlarmas, etc.).
            servicio.Configuracion = new ConfiguracionServicioAlarmasResidenciales { MinutosAsociacionRedisparo = 5 };
            Programa.Servidor.IniciarServicio(servicio);
            // Fails the test here, rather than letting later waits time out against a stopped
            // engine.
            Assert.True(servicio.Iniciado);
            return servicio;
        }

        /// <summary>
        /// Reads the third column (index 2) of the window's private _GridLogAlarmas grid on the
        /// window's thread, since WinForms controls may only be touched there. Cells that don't
        /// hold a string come out as null.
        /// </summary>
        internal static string[] Log(Servicio servicio) => Programa.EnVentana(() =>
            Campo<DataGridView>(servicio.Ventana, "_GridLogAlarmas").Rows.Cast<DataGridViewRow>().Select(r => r.Cells[2].Value as string).ToArray());

        /// <summary>
        /// Reads a private instance field by reflection. A wrong name makes GetField return null
        /// and the call throw NullReferenceException; a wrong T throws InvalidCastException.
        /// </summary>
        internal static T Campo<T>(object o, string nombre) => (T)o.GetType().GetField(nombre, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        /// <summary>
        /// After SubmitChanges the entity carries its generated ID, which callers use as the
        /// alarm's origin. The name is "Recurso " plus the type, e.g. "Recurso -95", which is
        /// exactly what Parada deletes.
        /// </summary>
        internal static REC_Recurso Recurso(int idTipo, int? idZona = null)
        {
            using (BDDataContext dc = new BDDataContext())
            {
                REC_Recurso r = new REC_Recurso { Nombre = "Recurso " + idTipo, IDTipoRecurso = idTipo, IDZona = idZona };
                dc.REC_Recursos.InsertOnSubmit(r);
                dc.SubmitChanges();
                return r;
            }
        }

        /// <summary>
        /// Each call gets a fresh GuidAlarma, so the AlarmaCreada of this request can be told apart
        /// from others on the bus. The notice type 3 is the one the export test marks with
        /// ExportarDatos.
        /// </summary>
        internal static CrearAlarma Alarma(int idRecurso, string texto, int? idZona = null) => new CrearAlarma
        {
            Aviso = new SAAviso { IDTipoAviso = 3, Texto = texto, IDZona = idZona, TipoAsignacion = SATipoAsignacionAviso.CualquierRecurso, Origen = SAActorAviso.De(SATipoActor.Recurso, idRecurso) },
            TipoAlarma = 1,
            GuidAlarma = Guid.NewGuid().ToString()
        };

        // The start loads the types and live notices and logs the end of its start.
        [Fact]
        public void Inicio_TerminaConElLogDeInicializacion()
        {
            Servicio servicio = Iniciar();
            Assert.Contains("Inicialización finalizada", Log(servicio));
        }

        // Over the types BD.sql ships: CrearAlarma makes the notice, live, its firing
        // and pending action, and tells them.
        [Fact]
        public void CrearAlarma_CreaAvisoDisparoYAccionPendiente()
        {
            Servicio servicio = Iniciar();
            REC_Recurso origen = Recurso(-95);
            Sonda sonda = Sonda.Escuchar(typeof(AlarmaCreada), typeof(SAEvento_NuevoAvisoCreado), typeof(SAEvento_NuevaAccionPendiente));
            CrearAlarma alarma = Alarma(origen.ID, "Alarma de prueba");

            Programa.Servidor.EnviarEvento(null, alarma);

            // Matched by GuidAlarma, because any earlier alarm's AlarmaCreada may still reach this
            // probe.
            AlarmaCreada creada = sonda.Esperar<AlarmaCreada>(x => x.GuidAlarma == alarma.GuidAlarma);
            Assert.NotNull(creada);
            Assert.True(creada.Resultado);
            using (BDDataContext dc = new BDDataContext())
            {
                SBA_Aviso aviso = dc.SBA_Avisos.Single(x => x.ID == creada.IDAviso);
                Assert.Equal("Alarma de prueba", aviso.Texto);
                Assert.True(aviso.Vivo);
                // Single also asserts that the new notice got exactly one firing; the pending
                // action hangs from that firing's ID, not from the notice's.
                int disparo = dc.SBA_DisparoAvisos.Single(x => x.IDAviso == aviso.ID).ID;
                Assert.True(dc.SBA_AccionPendientes.Any(x => x.IDDisparoAviso == disparo));
            }
        }

        // The reply's short origin name is the request's short origin, not the short alarm text.
        [Fact]
        public void CrearAlarma_ResponderConElNombreCortoDelOrigen()
        {
            Iniciar();
            Sonda sonda = Sonda.Escuchar(typeof(AlarmaCreada));
            CrearAlarma alarma = Alarma(Recurso(-95).ID, "Alarma origen corto");
            // The two short texts differ, so the assertion shows which of them the reply copied.
            alarma.DescripcionAlarmaCorto = "Alarma.C";
            alarma.DescripcionOrigenCorto = "Origen.C";

            Programa.Servidor.EnviarEvento(null, alarma);

            AlarmaCreada creada = sonda.Esperar<AlarmaCreada>(x => x.GuidAlarma == alarma.GuidAlarma);
            Assert.NotNull(creada);
            Assert.Equal("Origen.C", creada.NombreOrigenCorto);
        }

        // The window lists the live notice and fills the generator's notice types from SBA_TipoAvisos.
        [Fact]
        public void Ventana_ListaElAvisoVivoYLlenaElGenerador()
        {
            Servicio servicio = Iniciar();
            int id = Crear(Alarma(Recurso(-95).ID, "Alarma en la ventana"));
            int disparo;
            using (BDDataContext dc = new BDDataContext())
                disparo = dc.SBA_DisparoAvisos.Single(x => x.IDAviso == id).ID;

            // An error while the window loads is kept on the window's thread, which the other tests still need.
            Exception error = Programa.EnVentana(() => { try { servicio.Ventana.Show(); return null; } catch (Exception e) { return e; } });
            try
            {
                Assert.Null(error);
                // Polls until the row appears. The grid's rows carry the firing ID in Tag, which
                // is why the firing was looked up above.
                Assert.True(Programa.Esperar(() => Programa.EnVentana(() =>
                    Campo<DataGridView>(servicio.Ventana, "_DGVAvisosVivos").Rows.Cast<DataGridViewRow>().Any(r => r.Tag is int t && t == disparo))));
                // The generator's IDTipoAviso field is a combo. Its DataSource is read on the
                // window thread, and the cast below throws if it is bound to anything other than
                // SBA_TipoAviso rows.
                object tipos = Programa.EnVentana(() => ((GestorClase.CampoCombo)Campo<GestorClase>(servicio.Ventana, "_GCAviso").CampoNombre("IDTipoAviso")).DataSource);
                Assert.Contains(((System.Collections.Generic.IEnumerable<SBA_TipoAviso>)tipos), x => x.Nombre == "Alarma");
            }
            finally
            {
                // Hidden in finally, so a failed assertion doesn't leave the window open. It
                // returns 0 only because EnVentana takes a function.
                Programa.EnVentana(() => { servicio.Ventana.Hide(); return 0; });
            }
        }

        /// <summary>Sends CrearAlarma and waits for its AlarmaCreada: the ID of the notice made.</summary>
        internal static int Crear(CrearAlarma alarma)
        {
            Sonda sonda = Sonda.Escuchar(typeof(AlarmaCreada));
            Programa.Servidor.EnviarEvento(null, alarma);
            AlarmaCreada creada = sonda.Esperar<AlarmaCreada>(x => x.GuidAlarma == alarma.GuidAlarma);
            Assert.NotNull(creada);
            // .Value throws if the reply carries no notice ID; NotNull above only checks that a
            // reply came.
            return creada.IDAviso.Value;
        }

        // The stop keeps the pending actions in SAR_AccionesPendientes.xml and withdraws them from
        // the users; the next start announces them again.
        [Fact]
        public void Parada_GuardaYRetiraLasAccionesPendientes_ElInicioLasAnuncia()
        {
            Servicio servicio = Iniciar();
            int id = Crear(Alarma(Recurso(-95).ID, "Alarma antes de parar"));
            int accion;
            using (BDDataContext dc = new BDDataContext())
                accion = dc.SBA_AccionPendientes.Single(x => x.SBA_DisparoAviso.IDAviso == id).ID;
            Sonda sonda = Sonda.Escuchar(typeof(PGEvento_EliminarEventoUsuario), typeof(SAEvento_NuevaAccionPendiente));
            string fichero = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SAR_AccionesPendientes.xml");
            // Deleted before the stop, so File.Exists below proves this stop wrote the file.
            File.Delete(fichero);

            Programa.Servidor.FinalizarServicio(servicio);

            // Checked as soon as FinalizarServicio returns, so the test relies on the stop writing
            // the file before it returns.
            Assert.True(File.Exists(fichero));
            Assert.NotNull(sonda.Esperar<PGEvento_EliminarEventoUsuario>(x => x.IDEventoUsuario == accion));
            // The same probe catches the restart's announcements; the action must come back for
            // the same notice ID.
            Programa.Servidor.IniciarServicio(servicio);
            Assert.NotNull(sonda.Esperar<SAEvento_NuevaAccionPendiente>(x => x.Aviso.IDAviso == id));
        }

        // With Solo1Disparo a repeat of a pending alarm is dropped; EsRedisparo fires the same alarm again.
        [Fact]
        public void Repeticiones_Solo1DisparoLaDescarta_RedisparoLaAnota()
        {
            Iniciar();
            REC_Recurso origen = Recurso(-95);
            CrearAlarma primera = Alarma(origen.ID, "Alarma repetida");
            int id = Crear(primera);

            // The Solo1Disparo repeat has its own GuidAlarma and nobody waits for its reply. That
            // it was dropped shows only in the count of one notice with this text below.
            CrearAlarma repetida = Alarma(origen.ID, "Alarma repetida");
            repetida.Solo1Disparo = true;
            Programa.Servidor.EnviarEvento(null, repetida);
            CrearAlarma redisparo = Alarma(origen.ID, "Alarma repetida");
            redisparo.EsRedisparo = true;
            // Reusing the first alarm's GuidAlarma ties the refire to that alarm.
            redisparo.GuidAlarma = primera.GuidAlarma;
            // Created after the repeat was sent. It matches on Referencia, the refire event's own
            // GUID, because the first alarm's AlarmaCreada shares the same GuidAlarma.
            Sonda sonda = Sonda.Escuchar(typeof(AlarmaCreada));
            Programa.Servidor.EnviarEvento(null, redisparo);

            AlarmaCreada creada = sonda.Esperar<AlarmaCreada>(x => x.Referencia == redisparo.GUID);
            Assert.NotNull(creada);
            Assert.Equal(id, creada.IDAviso);
            using (BDDataContext dc = new BDDataContext())
            {
                Assert.Equal(1, dc.SBA_Avisos.Count(x => x.Texto == "Alarma repetida"));
                int disparo = dc.SBA_DisparoAvisos.Single(x => x.IDAviso == id).ID;
                // SBA_RedisparoAlarmas.IDAlarma holds the firing ID, not the notice ID.
                Assert.True(dc.SBA_RedisparoAlarmas.Any(x => x.IDAlarma == disparo));
            }
        }

        // A notice that another service creates is made here too.
        [Fact]
        public void CrearNuevoAviso_DeOtroServicio_CreaElAviso()
        {
            Iniciar();
            Sonda sonda = Sonda.Escuchar(typeof(SAEvento_NuevoAvisoCreado));
            // A bare SAEvento_CrearNuevoAviso with a system origin gets no AlarmaCreada, so the
            // created notice is found by its text.
            SAEvento_CrearNuevoAviso ev = new SAEvento_CrearNuevoAviso
            {
                Aviso = new SAAviso { IDTipoAviso = 1, Texto = "Aviso de otro servicio", TipoAsignacion = SATipoAsignacionAviso.CualquierRecurso, Origen = new SAActorAviso_Sistema() }
            };

            Programa.Servidor.EnviarEvento(null, ev);

            SAEvento_NuevoAvisoCreado creado = sonda.Esperar<SAEvento_NuevoAvisoCreado>(x => x.Aviso.Texto == "Aviso de otro servicio");
            Assert.NotNull(creado);
            using (BDDataContext dc = new BDDataContext())
                Assert.True(dc.SBA_DisparoAvisos.Any(x => x.IDAviso == creado.Aviso.IDAviso));
        }

        // Once the users' service (2) is up, the engine asks for and tells the pending actions.
        [Fact]
        public void InformacionServicios_ConElGestorIniciado_PideYCuentaLasAccionesPendientes()
        {
            Iniciar();
            int id = Crear(Alarma(Recurso(-95).ID, "Alarma pendiente"));
            Sonda sonda = Sonda.Escuchar(typeof(SAEvento_SolicitarAccionesPendientes), typeof(SAEvento_InformacionAccionesPendientes));
            PGEvento_InformacionServicios info = new PGEvento_InformacionServicios();
            // Announces service 2 as started; this is what triggers the engine's request for
            // pending actions.
            info.InfoServicios.Add(new PGInfoServicio { IDServicio = 2, Estado = PGServicio.TipoEstadoServicio.Iniciado });

            Programa.Servidor.EnviarEvento(null, info);

            // Only requests with IDServicioOrigen 5 count.
            Assert.NotNull(sonda.Esperar<SAEvento_SolicitarAccionesPendientes>(x => x.IDServicioOrigen == 5));
            // Unfiltered: the first information event received must already list this test's
            // alarm.
            SAEvento_InformacionAccionesPendientes lista = sonda.Esperar<SAEvento_InformacionAccionesPendientes>();
            Assert.Contains(lista.ListaEventosAccionPendientes, x => x.Aviso.IDAviso == id);
        }
    }
}
