/*
 * Drives the database maintenance service through the server's one-minute timer and checks its
 * daily run. Rows older than the configured age are purged a few at a time, while rows marked live
 * or still open survive, and a backup is written to a fresh temporary folder. The service is
 * stopped, reconfigured and restarted before the first tick, and each tick is confirmed through a
 * probe before the database is read. A second test uses reflection to check that every
 * configuration field on the settings form has its label and description in the service's
 * resources.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BD;
using Eventos;
using PAComun.ServicioMantenimientoBD;
using PGNucleo;
using SqlServer;
using Xunit;

namespace PAServidor.Tests.Part040
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel, so no other test in it changes
    /// this service's settings or tables mid-run.
    /// </summary>
    [Collection("MantenimientoBD")]
    public class MantenimientoBDTests
    {
        /// <summary>Sent after a tick: when the probe gets it, the dispatcher has handed the tick to the service.</summary>
        public class Marca : PGEvento
        {
        }

        /// <summary>
        /// Raises one timer tick and blocks until it has been handed on; fails the test if the mark
        /// is not seen within 15 seconds.
        /// </summary>
        private static void Tick(Sonda sonda)
        {
            Marca marca = new Marca();
            Programa.Servidor.EnviarEvento(null, new PGEvento_Timer1m());
            Programa.Servidor.EnviarEvento(null, marca);
            // Matching on the GUID stops a mark left over from an earlier tick from satisfying the
            // wait.
            Assert.NotNull(sonda.Esperar<Marca>(m => m.GUID == marca.GUID, 15000));
        }

        [Fact]
        public void TrasLaHora_PurgaLoAntiguoYHaceLaCopia_UnaSolaVezAlDia()
        {
            var servicio = Programa.Servicio<Servicio_MantenimientoBD.Servicio_MantenimientoBD>();
            Sonda sonda = Sonda.Escuchar(typeof(Marca));
            // The 1990 dates are past the 360-month limit set below, and yesterday's are well
            // inside it.
            DateTime viejo = new DateTime(1990, 1, 1), reciente = DateTime.Now.AddDays(-1);
            string carpeta = Path.Combine(Path.GetTempPath(), "pas040_" + Guid.NewGuid().ToString("N"));
            // The live notice is as old as the purged one, so its survival shows the Vivo flag
            // keeps a row from age-based deletion.
            SBA_Aviso avisoViejo = new SBA_Aviso { FechaCreacion = viejo }, avisoVivo = new SBA_Aviso { FechaCreacion = viejo, Vivo = true },
                avisoReciente = new SBA_Aviso { FechaCreacion = reciente };
            ACC_Acceso accesoViejo = new ACC_Acceso { Fecha = viejo }, accesoReciente = new ACC_Acceso { Fecha = reciente };
            // The open visit has no FechaFin and is expected to survive the purge.
            VIS_Visita visitaVieja = new VIS_Visita { FechaFin = viejo }, visitaAbierta = new VIS_Visita();
            using (BDDataContext dc = new BDDataContext())
            {
                dc.SBA_Avisos.InsertAllOnSubmit(new[] { avisoViejo, avisoVivo, avisoReciente });
                dc.ACC_Accesos.InsertAllOnSubmit(new[] { accesoViejo, accesoReciente });
                dc.VIS_Visitas.InsertAllOnSubmit(new[] { visitaVieja, visitaAbierta });
                dc.SubmitChanges();
                // A second SubmitChanges is needed because visitaVieja.ID is only filled in once
                // the visit is inserted; the attached person row checks that purging a visit also
                // removes its people.
                dc.VIS_VisitaPersonas.InsertOnSubmit(new VIS_VisitaPersona { IDVisita = visitaVieja.ID });
                dc.SubmitChanges();
            }
            // 360 months: only this test's 1990 rows are old enough; two rows a pass.
            Func<EliminacionDatos, EliminacionDatos> paso = e => { e.Activo = true; e.MaxTiempo = 360; e.TipoUnidad = TipoUnidad.Meses; e.NRegistrosEliminados = 2; return e; };
            // The service is stopped before its configuration is replaced and started again
            // afterwards, so the first tick runs with the new settings.
            Programa.Servidor.FinalizarServicio(servicio);
            // HoraEjecucion at today's midnight means the run hour has already passed when the
            // first tick arrives.
            servicio.Configuracion = new Configuracion_Servicio_MantenimientoBD
            {
                HoraEjecucion = DateTime.Today,
                EliminacionDatosAvisos = (EliminacionDatosAvisos)paso(new EliminacionDatosAvisos()),
                EliminacionDatosAccesos = (EliminacionDatosAccesos)paso(new EliminacionDatosAccesos()),
                EliminacionDatosVisitas = (EliminacionDatosVisitas)paso(new EliminacionDatosVisitas()),
                CopiasSeguridadBD = new CopiasSeguridadBD { Activo = true, Carpeta = carpeta }
            };
            Programa.Servidor.IniciarServicio(servicio);

            // First tick of the day, which runs both the purge and the backup.
            Tick(sonda);
            using (BDDataContext dc = new BDDataContext())
            {
                Assert.False(dc.SBA_Avisos.Any(x => x.ID == avisoViejo.ID));
                Assert.Equal(2, dc.SBA_Avisos.Count(x => x.ID == avisoVivo.ID || x.ID == avisoReciente.ID));
                Assert.False(dc.ACC_Accesos.Any(x => x.ID == accesoViejo.ID));
                Assert.True(dc.ACC_Accesos.Any(x => x.ID == accesoReciente.ID));
                Assert.False(dc.VIS_Visitas.Any(x => x.ID == visitaVieja.ID));
                Assert.False(dc.VIS_VisitaPersonas.Any(x => x.IDVisita == visitaVieja.ID));
                Assert.True(dc.VIS_Visitas.Any(x => x.ID == visitaAbierta.ID));
            }
            // Assert.Single returns the path and fails unless exactly one backup file was written.
            string copia = Assert.Single(Directory.GetFiles(carpeta));
            using (ConexionSqlServer conexion = new ConexionSqlServer(copia, null))
            {
                conexion.Open();
                var orden = conexion.CreateCommand();
                // A count of 1 shows the copy was taken after the purge: the recent notice is in
                // it and the old one is not.
                orden.CommandText = "SELECT COUNT(*) FROM SBA_Avisos WHERE ID IN (" + avisoViejo.ID + ", " + avisoReciente.ID + ")";
                Assert.Equal(1L, Convert.ToInt64(orden.ExecuteScalar()));
            }

            // The same day, a later tick does nothing.
            SBA_Aviso otroViejo = new SBA_Aviso { FechaCreacion = viejo };
            using (BDDataContext dc = new BDDataContext())
            {
                dc.SBA_Avisos.InsertOnSubmit(otroViejo);
                dc.SubmitChanges();
            }
            Tick(sonda);
            using (BDDataContext dc = new BDDataContext())
                Assert.True(dc.SBA_Avisos.Any(x => x.ID == otroViejo.ID));
            // Still one file, so no second backup was written.
            Assert.Single(Directory.GetFiles(carpeta));
            // Reached only if every assertion passed; a failed run leaves the temporary folder
            // behind.
            Directory.Delete(carpeta, true);
        }

        [Fact]
        public void FormularioDeConfiguracion_CadaCategoriaYCampoTieneSuEtiquetaEnRecursosGestorClase()
        {
            // ResourceManager.GetString returns null for a missing key, which is what the NotNull
            // checks catch.
            var recursos = Servicio_MantenimientoBD.RecursosGestorClase.ResourceManager;
            foreach (PropertyInfo p in typeof(Configuracion_Servicio_MantenimientoBD).GetProperties())
            {
                var categoria = p.GetCustomAttribute<System.ComponentModel.CategoryAttribute>();
                // Only properties with a Category appear on the form; the rest are skipped.
                if (categoria != null)
                {
                    // Each field needs three entries: its category label under Categoria_ plus the
                    // category name, its own label under its name, and a description under its
                    // name plus _D.
                    Assert.NotNull(recursos.GetString("Categoria_" + categoria.Category));
                    Assert.NotNull(recursos.GetString(p.Name));
                    Assert.NotNull(recursos.GetString(p.Name + "_D"));
                }
            }
            // Every property of the shared EliminacionDatos base needs a label and a description,
            // with no category filter.
            foreach (PropertyInfo p in typeof(EliminacionDatos).GetProperties())
            {
                Assert.NotNull(recursos.GetString(p.Name));
                Assert.NotNull(recursos.GetString(p.Name + "_D"));
            }
        }
    }
}
