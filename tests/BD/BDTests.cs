/*
 * Checks the server's database layer on the SQLite file PAServidor.db in the test output folder,
 * with Programa.Servidor already started. One test lists the tables from sqlite_master. One writes
 * a service configuration through Cargar, Iniciar and Finalizar, then loads it again into a second
 * instance. One adds an incident with REC_CrearNuevaIncidencia and reads it back through a new
 * data context.
 */
using System;
using System.IO;
using System.Linq;
using BD;
using PGNucleo;
using Xunit;

namespace PAServidor.Tests.BD
{
    public class BDTests
    {
        /// <summary>
        /// ServicioPrueba names this type as its ClaseConfiguracion. Valor starts at 1, so a value
        /// that was never written differs from the 42 the test stores.
        /// </summary>
        public class ConfiguracionPrueba : PGConfiguracion
        {
            public int Valor { get; set; } = 1;
        }

        /// <summary>A service the server does not find by itself (no public constructor): the test loads it.</summary>
        public class ServicioPrueba : PGServicio
        {
            private ServicioPrueba() { }
            public static ServicioPrueba Crear() => new ServicioPrueba();
            public override int IDServicio => 9999;
            public override string Nombre => "Prueba";
            public override string Descripcion => "";
            public override System.Drawing.Image Imagen => null;
            public override System.Collections.Generic.List<Type> ClasesEventoRecepcion => new System.Collections.Generic.List<Type>();
            public override bool RequiereLicencia => false;
            protected override Type ClaseConfiguracion => typeof(ConfiguracionPrueba);
            protected override void OnIniciar() { }
            /// <summary>
            /// OnFinalizar writes the current configuration with EscribirConfiguracionBD. The
            /// round-trip test needs that write to find 42 on the next load.
            /// </summary>
            protected override void OnFinalizar() => EscribirConfiguracionBD();
            protected override void OnProcesarEvento(PGEvento evento) { }
        }

        [Fact]
        public void ElProgramaArrancaSobreUnaBaseDeDatosNuevaHechaConBDsql()
        {
            Assert.NotNull(Programa.Servidor);
            Assert.True(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PAServidor.db")));
            using (BDDataContext dc = new BDDataContext())
            {
                // The type filter keeps only tables, so an index or view with one of these names
                // would not pass the checks.
                string[] tablas = dc.ExecuteQuery<string>("SELECT name FROM sqlite_master WHERE type = 'table'").ToArray();
                Assert.Contains("PGT_Servicios", tablas);
                Assert.Contains("REC_Incidencias", tablas);
            }
        }

        [Fact]
        public void LaConfiguracionEscritaSeLeeAlArrancarDeNuevo()
        {
            ServicioPrueba servicio = ServicioPrueba.Crear();
            servicio.Cargar(Programa.Servidor);
            Assert.Equal(1, ((ConfiguracionPrueba)servicio.Configuracion).Valor);
            servicio.Iniciar();
            ((ConfiguracionPrueba)servicio.Configuracion).Valor = 42;
            servicio.Finalizar();

            // This is a separate instance, so the 42 can only come back through Cargar, not from
            // the first object.
            ServicioPrueba otro = ServicioPrueba.Crear();
            otro.Cargar(Programa.Servidor);
            Assert.Equal(42, ((ConfiguracionPrueba)otro.Configuracion).Valor);
        }

        [Fact]
        public void REC_CrearNuevaIncidencia_RegistraLaIncidenciaDelRecurso()
        {
            Assert.NotNull(Programa.Servidor);
            int idRecurso;
            using (BDDataContext dc = new BDDataContext())
            {
                // Type -5 is inserted only when it is missing, so running the test again on the
                // same database does not add a duplicate key.
                if (!dc.REC_TipoRecursos.Any(t => t.ID == -5))
                    dc.REC_TipoRecursos.InsertOnSubmit(new REC_TipoRecurso { ID = -5, Nombre = "Terminal" });
                REC_Recurso recurso = new REC_Recurso { Nombre = "Hab. 101", IDTipoRecurso = -5 };
                dc.REC_Recursos.InsertOnSubmit(recurso);
                dc.SubmitChanges();
                // The ID is read after SubmitChanges, once the inserted row has been given its
                // key.
                idRecurso = recurso.ID;
                dc.REC_CrearNuevaIncidencia(new DateTime(2026, 1, 2, 3, 4, 5), idRecurso, -7, "Tarjeta 1234");
            }
            // A fresh context makes the query go to the database instead of objects cached by the
            // first context.
            using (BDDataContext dc = new BDDataContext())
            {
                // Single throws on zero rows or on more than one, so the procedure must add
                // exactly one incident for this new resource.
                REC_Incidencia incidencia = dc.REC_Incidencias.Single(i => i.IDRecurso == idRecurso);
                Assert.Equal(-7, incidencia.IDTipoIncidencia);
                Assert.Equal("Tarjeta 1234", incidencia.Descripcion);
                Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), incidencia.Fecha);
            }
        }
    }
}
