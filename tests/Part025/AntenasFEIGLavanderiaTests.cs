/*
 * Drives the laundry UHF integration service end to end against LectorFEIG, which plays the reader
 * side on local ports. The fixture creates a laundry concentrator, a disabled concentrator, an
 * antenna on connection 1 with garment state 3 and one garment. It then shortens the service's
 * cache-reload and notification timers and starts the service; Dispose stops it and removes the
 * UHF resources. Tests feed tag reads and diagnostics through LectorFEIG, then check garment logs
 * in the database and the rows of the service window. All tests share the fixture's garment and
 * the service's list of notified tags, so a read in one test can hold back the log of the same tag
 * in another until the list is cleared.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BD;
using PAComun.Clases;
using PAComun.ConfiguracionRecursosXML;
using PAServidor.Tests.Part024;
using Xunit;
using static PAComun.ConfiguracionRecursosXML.Concentrador_ID_ISC_LRU1002_EU;

namespace PAServidor.Tests.Part025
{
    /// <summary>
    /// xUnit builds this once for the test class, so every test sees the same resources, the same
    /// garment and the same running service.
    /// </summary>
    public class AntenasFEIGLavanderiaFixture : IDisposable
    {
        public Servicio_IntegracionAntenasFEIGLavanderia.Servicio_IntegracionAntenasFEIGLavanderia Servicio;
        /// <summary>
        /// Two distinct free ports. The laundry concentrator notifies on Puerto and the disabled
        /// one on PuertoApagado, which the service is expected to leave unbound.
        /// </summary>
        public int Puerto = LectorFEIG.PuertoLibre(), PuertoApagado = LectorFEIG.PuertoLibre();
        public int IDConcentrador, IDApagado, IDAntena, IDPrenda;

        /// <summary>
        /// Static so that tests can add concentrators of their own. The name is also used as the
        /// serial number, and the result is the new resource's ID as returned by LectorFEIG.Crear.
        /// </summary>
        public static int Concentrador(string nombre, int puerto, ServicioConcentrador servicio) => LectorFEIG.Crear(new REC_Recurso { Nombre = nombre, IDTipoRecurso = -86,
            Configuracion = new Concentrador_ID_ISC_LRU1002_EU { IPConcentrador = "127.0.0.1", PuertoNotificacion = puerto, SerialNumber = nombre, Servicio = servicio }.Serializar() });

        /// <summary>
        /// Reads IDConcentrador as the parent, so it is only valid once the constructor has created
        /// the laundry concentrator. The tests compare Logs against estado * 100000 + the antenna's
        /// ID, so estado is the garment state expected for reads on that connection.
        /// </summary>
        public int Antena(int conexion, int estado) => LectorFEIG.Crear(new REC_Recurso { Nombre = "Antena " + conexion, IDTipoRecurso = -87, IDRecursoPadre = IDConcentrador, NSerie = "ANT-" + conexion,
            Configuracion = new Antena_ABGSystems { Servicio = ServicioConcentrador.LavanderiaUHF, ConexionConcentrador = conexion, EstadoPrenda = estado, Power = 27 }.Serializar() });

        public AntenasFEIGLavanderiaFixture()
        {
            Assert.NotNull(Programa.Servidor); // the program starts on a new database: start it before making rows
            IDConcentrador = Concentrador("LRU lavandería", Puerto, ServicioConcentrador.LavanderiaUHF);
            IDApagado = Concentrador("LRU apagado", PuertoApagado, ServicioConcentrador.Desactivado);
            // The antenna is created after both concentrators because Antena reads IDConcentrador.
            IDAntena = Antena(1, 3);
            using (BDDataContext dc = new BDDataContext())
            {
                // Reads of E280689411223344 in the tests are expected to log against this garment.
                // The insert sets its ID for use by Logs.
                LAV_Prenda prenda = new LAV_Prenda { IDTag = "11223344TT" };
                dc.LAV_Prendas.InsertOnSubmit(prenda);
                dc.SubmitChanges();
                IDPrenda = prenda.ID;
            }
            // The timers are set before IniciarServicio so that the started service runs with
            // them. The values are in minutes: 0.02 × 60 gives the 1.2 s in the comment.
            Servicio = Programa.Servicio<Servicio_IntegracionAntenasFEIGLavanderia.Servicio_IntegracionAntenasFEIGLavanderia>();
            Servicio.MiConfiguracion.TiempoEntreActualizacionesCacheBD = 0.02; // reload every 1.2 s
            Servicio.MiConfiguracion.TiempoEntreNotificaciones = 0.05; // repeats cleared every 3 s
            Programa.Servidor.IniciarServicio(Servicio);
        }

        /// <summary>
        /// Undoes the constructor in order: the service is stopped before
        /// LectorFEIG.BorrarRecursosUHF removes the UHF resources.
        /// </summary>
        public void Dispose()
        {
            Programa.Servidor.FinalizarServicio(Servicio);
            LectorFEIG.BorrarRecursosUHF();
        }
    }

    /// <summary>
    /// Classes in the same named collection never run in parallel with each other; xUnit already
    /// runs the tests within this class one at a time.
    /// </summary>
    [Collection("AntenasFEIGLavanderia")]
    public class AntenasFEIGLavanderiaTests : IClassFixture<AntenasFEIGLavanderiaFixture>
    {
        private readonly AntenasFEIGLavanderiaFixture _F;

        public AntenasFEIGLavanderiaTests(AntenasFEIGLavanderiaFixture f)
        {
            _F = f;
        }

        /// <summary>
        /// Searches the service window's controls recursively by name. Single throws if the grid is
        /// missing or if two controls share the name.
        /// </summary>
        private DataGridView Rejilla(string nombre) => (DataGridView)_F.Servicio.Ventana.Controls.Find(nombre, true).Single();

        /// <summary>
        /// Returns the cell values of the row whose Tag holds the given resource ID, or null while
        /// no such row exists. The grid is read through Programa.EnVentana so it is touched on the
        /// window's thread; callers index column 5 for the state shown.
        /// </summary>
        private object[] Fila(string rejilla, int id) => Programa.EnVentana(() => Rejilla(rejilla).Rows.Cast<DataGridViewRow>().Where(f => (int)f.Tag == id)
            .Select(f => f.Cells.Cast<DataGridViewCell>().Select(c => c.Value).ToArray()).FirstOrDefault());

        /// <summary>
        /// Encodes each log of the garment, in insertion order, as IDEstado * 100000 + IDAntena,
        /// with 0 for a log without an antenna. For example, state 3 on antenna 412 gives 300412.
        /// The pair reads back unambiguously only while antenna IDs stay below 100000.
        /// </summary>
        private static int[] Logs(int idPrenda)
        {
            using (BDDataContext dc = new BDDataContext())
                return dc.LAV_Logs.Where(l => l.IDPrenda == idPrenda).OrderBy(l => l.ID).Select(l => l.IDEstado * 100000 + (l.IDAntena ?? 0)).ToArray();
        }

        [Fact]
        public void Inicio_EscuchaSoloEnLosConcentradoresDeLavanderia()
        {
            // Only the laundry concentrator's port gets a listener; the one set to
            // ServicioConcentrador.Desactivado is skipped.
            Assert.True(_F.Servicio.Iniciado);
            Assert.True(LectorFEIG.Escucha(_F.Puerto));
            Assert.False(LectorFEIG.Escucha(_F.PuertoApagado));
        }

        [Fact]
        public void Lectura_RegistraElEstadoDeLaPrendaUnaVez_YUnTagDesconocidoEsIncidencia()
        {
            // Counted before reading because earlier tests may already have logged this garment.
            int antes = Logs(_F.IDPrenda).Length;
            using (LectorFEIG lector = new LectorFEIG(_F.Puerto))
                lector.Leer("1;E280689411223344", "1;E280689411223344", "1;E2806894DEADBEEF");
            Assert.True(Programa.Esperar(() => LectorFEIG.Incidencias(_F.IDAntena, -5, "DEADBEEFTT") == 1));
            Assert.True(Programa.Esperar(() => Logs(_F.IDPrenda).Length == antes + 1));
            // The last log carries the antenna's configured garment state 3 and the antenna's ID,
            // that is 300000 + IDAntena.
            Assert.Equal(3 * 100000 + _F.IDAntena, Logs(_F.IDPrenda).Last());
        }

        [Fact]
        public void Lectura_UnTagLeidoDeNuevoDentroDeSusMinutosEntreNotificaciones_NoSeRegistraOtraVez()
        {
            // the setting's default, 1 minute (the list of notified tags is then cleared every minute)
            Programa.Servidor.FinalizarServicio(_F.Servicio);
            // Changed between FinalizarServicio and IniciarServicio, as the fixture does, so the
            // restarted service runs with a one-minute window.
            _F.Servicio.MiConfiguracion.TiempoEntreNotificaciones = 1;
            Programa.Servidor.IniciarServicio(_F.Servicio);
            try
            {
                int antes = Logs(_F.IDPrenda).Length;
                using (LectorFEIG lector = new LectorFEIG(_F.Puerto))
                    lector.Leer("1;E280689411223344");
                Assert.True(Programa.Esperar(() => Logs(_F.IDPrenda).Length == antes + 1));
                // The pause makes the second read arrive on its own connection, well inside the
                // one-minute window.
                Thread.Sleep(2000);
                using (LectorFEIG lector = new LectorFEIG(_F.Puerto))
                    lector.Leer("1;E280689411223344");
                // Esperar with a 3000 ms limit is expected to time out, because no log beyond
                // antes + 1 may appear.
                Assert.False(Programa.Esperar(() => Logs(_F.IDPrenda).Length > antes + 1, 3000));
            }
            finally
            {
                // Restores the fixture's 0.05-minute value the same way, so later tests again see
                // the list cleared every few seconds.
                Programa.Servidor.FinalizarServicio(_F.Servicio);
                _F.Servicio.MiConfiguracion.TiempoEntreNotificaciones = 0.05;
                Programa.Servidor.IniciarServicio(_F.Servicio);
            }
        }

        [Fact]
        public void Temporizadores_RecarganLasAntenas_YVacianLosTagsNotificados()
        {
            // This antenna is added after the service started, so it can only reach the grid
            // through the periodic cache reload.
            int idAntena2 = _F.Antena(2, 5);
            Assert.True(Programa.Esperar(() => Fila("_DGVAntenas", idAntena2) != null));
            // Logs are enabled only while waiting for the clearing message in _DGVLog. The finally
            // block turns them off even when the wait fails.
            _F.Servicio.HabilitaLogs = true;
            try
            {
                // Waits up to 8 s, which covers more than two of the fixture's 3 s clearing
                // periods.
                Assert.True(Programa.Esperar(() => Programa.EnVentana(() => Rejilla("_DGVLog").Rows.Cast<DataGridViewRow>()
                    .Any(f => (string)f.Cells[1].Value == "Lista de tags notificados vaciada")), 8000));
            }
            finally
            {
                _F.Servicio.HabilitaLogs = false;
            }
            // the tag read by the other cases is notified again once the list is cleared
            using (LectorFEIG lector = new LectorFEIG(_F.Puerto))
                lector.Leer("2;E280689411223344");
            // The expected last log is state 5 from the new antenna plus its ID. This proves both
            // that the reload worked (connection 2 resolves) and that the list was cleared (the
            // tag is logged again).
            Assert.True(Programa.Esperar(() => Logs(_F.IDPrenda).LastOrDefault() == 5 * 100000 + idAntena2));
        }

        [Fact]
        public void RecursoModificado_AltaBajaYCambioDeServicio()
        {
            int puerto = LectorFEIG.PuertoLibre();
            int id = AntenasFEIGLavanderiaFixture.Concentrador("LRU nuevo", puerto, ServicioConcentrador.LavanderiaUHF);
            // An Alta event makes the service listen on the new concentrator's port without a
            // restart.
            Programa.Servidor.EnviarEvento(null, new PAEvento_RecursoModificado { IDRecurso = id, IDTipoRecurso = -86, AccionRealizada = PAEvento_RecursoModificado.TipoAccion.Alta });
            Assert.True(Programa.Esperar(() => LectorFEIG.Escucha(puerto)));
            using (BDDataContext dc = new BDDataContext())
            {
                // The replacement configuration sets no Servicio, so after ConfiguracionModificada
                // the concentrator no longer counts as laundry and its listener is dropped.
                dc.REC_Recursos.Single(r => r.ID == id).Configuracion = new Concentrador_ID_ISC_LRU1002_EU { IPConcentrador = "127.0.0.1", PuertoNotificacion = puerto }.Serializar();
                dc.SubmitChanges();
            }
            Programa.Servidor.EnviarEvento(null, new PAEvento_RecursoModificado { IDRecurso = id, IDTipoRecurso = -86, ConfiguracionModificada = true });
            Assert.True(Programa.Esperar(() => !LectorFEIG.Escucha(puerto)));

            // Reuses the same port, so listening again also shows that the earlier listener
            // released it.
            int id2 = AntenasFEIGLavanderiaFixture.Concentrador("LRU otro", puerto, ServicioConcentrador.LavanderiaUHF);
            Programa.Servidor.EnviarEvento(null, new PAEvento_RecursoModificado { IDRecurso = id2, IDTipoRecurso = -86, AccionRealizada = PAEvento_RecursoModificado.TipoAccion.Alta });
            Assert.True(Programa.Esperar(() => LectorFEIG.Escucha(puerto)));
            using (BDDataContext dc = new BDDataContext())
            {
                // The row is deleted before Baja is sent.
                dc.REC_Recursos.DeleteOnSubmit(dc.REC_Recursos.Single(r => r.ID == id2));
                dc.SubmitChanges();
            }
            Programa.Servidor.EnviarEvento(null, new PAEvento_RecursoModificado { IDRecurso = id2, IDTipoRecurso = -86, AccionRealizada = PAEvento_RecursoModificado.TipoAccion.Baja });
            Assert.True(Programa.Esperar(() => !LectorFEIG.Escucha(puerto)));
        }

        [Fact]
        public void Diagnostico_FijaElEstadoDeLasAntenas()
        {
            // The reader repeats its diagnostic, as a reader does: the fixture's 1.2 s reload lists the antennas anew as idle.
            Assert.True(Programa.Esperar(() =>
            {
                using (LectorFEIG lector = new LectorFEIG(_F.Puerto))
                {
                    lector.Diagnostico("Sin lineas de antenas"); // changes nothing, and the next report on the connection is still read
                    lector.Diagnostico("\t0: No\n\t1: No\n\t2: Sí\n\t3: No");
                }
                // Waits 1 s inside each attempt. The outer Esperar keeps retrying for up to 15 s
                // until a report lands after a reload and both grids show it in column 5.
                return Programa.Esperar(() => "Funcionando".Equals(Fila("_DGVAntenas", _F.IDAntena)?[5]?.ToString())
                    && "Antenas: 1 OK, 2 OK, 3 ERROR, 4 OK".Equals(Fila("_DGVConcentradores", _F.IDConcentrador)?[5]), 1000);
            }, 15000));
        }

        [Fact]
        public void Ventana_ListaLosRecursosDeLavanderia_YSuMenuCambiaLosLogs()
        {
            // Waits for the first reload to fill the grid before any cells are compared.
            Assert.True(Programa.Esperar(() => Fila("_DGVConcentradores", _F.IDConcentrador) != null));
            // The first three concentrator columns are ID, name and IP.
            Assert.Equal(new object[] { _F.IDConcentrador, "LRU lavandería", "127.0.0.1" }, Fila("_DGVConcentradores", _F.IDConcentrador).Take(3));
            // Only laundry concentrators are listed, so the disabled one has no row.
            Assert.Null(Fila("_DGVConcentradores", _F.IDApagado));
            // The antenna columns are ID, parent concentrator, connection, NSerie and Power.
            Assert.Equal(new object[] { _F.IDAntena, _F.IDConcentrador, 1, "ANT-1", 27 }, Fila("_DGVAntenas", _F.IDAntena).Take(5));
            bool antes = _F.Servicio.HabilitaLogs;
            // Menu item 0 toggles HabilitaLogs. The lambda returns 0 only because EnVentana takes
            // a function. The second click restores the value for the other tests.
            Programa.EnVentana(() => { Rejilla("_DGVLog").ContextMenuStrip.Items[0].PerformClick(); return 0; });
            Assert.Equal(!antes, _F.Servicio.HabilitaLogs);
            Programa.EnVentana(() => { Rejilla("_DGVLog").ContextMenuStrip.Items[0].PerformClick(); return 0; });
        }
    }
}
