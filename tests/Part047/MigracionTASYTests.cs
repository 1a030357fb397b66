/*
 * Checks the TASY migration service end to end. Origen writes a source database file with a
 * patients' table and a staff table, and Iniciar restarts the shared service on it. Lanzar then
 * sends a launch event and collects the lines the run logs, and the tests read the destination
 * through BDDataContext. Source rows are matched to destination records through ID, which asks
 * MigradorBase for the ID recorded for a source key under a table name. One lazily run migration
 * over fixed rows serves the step tests; the scheduling, update and failure tests build their own
 * tables, and Calendario checks the date arithmetic alone.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BD;
using Eventos;
using PAComun.Clases.ServicioMigracion;
using PGNucleo;
using Servicio_Migracion;
using SqlServer;
using Xunit;

namespace PAServidor.Tests.Part047
{
    [Collection("MigracionTASY")]
    public class MigracionTASYTests
    {
        /// <summary>
        /// Taken once when the class is first used, so the admission dates written and the start
        /// date asserted use the same day.
        /// </summary>
        private static readonly DateTime Ayer = DateTime.Today.AddDays(-1);

        /// <summary>The source (TASY) database: a file with the patients' table P and the staff's table U.</summary>
        private static ConfiguracionServicioMigracionTASY Origen(string p, string u, string filas)
        {
            // The old file is deleted so each call starts from only the rows given. The script
            // beside it holds both CREATE TABLE statements followed by filas. The connection is
            // given both the file and the script, opened once and closed by the using block.
            string fichero = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, p + ".db");
            File.Delete(fichero);
            File.WriteAllText(fichero + ".sql",
                "CREATE TABLE " + p + " (CD_PESSOA_FISICA TEXT, NR_IDENTIDADE TEXT, NM_PACIENTE TEXT, DT_NASCIMENTO DATETIME, TAG_BIOCAM DECIMAL, " +
                "DT_ENTRADA DATETIME, DT_ALTA DATETIME, DS_SETOR_ATENDIMENTO TEXT, NM_UNIDADE_BASICA TEXT, NM_UNIDADE_COMPL TEXT);" +
                "CREATE TABLE " + u + " (CD_PESSOA_FISICA TEXT, NR_IDENTIDADE TEXT, NM_PESSOA_FISICA TEXT, CD_CARGO DECIMAL, DS_CARGO TEXT);" + filas);
            using (ConexionSqlServer conexion = new ConexionSqlServer(fichero, fichero + ".sql"))
                conexion.Open();
            // Names the file relative to the base directory and one table pair, patients first and
            // staff second. The same table names are used in ID lookups, with the suffixes
            // _Recurso for tags and _Grupo for groups.
            return new ConfiguracionServicioMigracionTASY { BaseDatos = p + ".db", tablas = new[] { new[] { p, u } } };
        }

        /// <summary>
        /// Quotes a moment as an SQL text literal with seconds on a 24-hour clock, e.g. 14:05
        /// becomes the day's digits followed by 14:05:00, all inside single quotes.
        /// </summary>
        private static string Fecha(DateTime fecha) => "'" + fecha.ToString("yyyy-MM-dd HH:mm:ss") + "'";

        /// <summary>
        /// Gives the log text in order from column 1 of every row of the ListaMensajes grid, read
        /// on the window's thread.
        /// </summary>
        private static string[] Lineas(PGServicio servicio)
        {
            DataGridView lista = (DataGridView)servicio.Ventana.Controls.Find("ListaMensajes", true).Single();
            return Programa.EnVentana(() => lista.Rows.Cast<DataGridViewRow>().Select(f => (string)f.Cells[1].Value).ToArray());
        }

        /// <summary>Starts the service as the program would behind the licence check; gives the window's line count.</summary>
        private static int Iniciar(Servicio_MigracionTASY.Servicio_MigracionTASY servicio, ConfiguracionServicioMigracionTASY configuracion)
        {
            // The configuration is set between stop and start, so the restarted service already
            // works on the new source.
            Programa.Servidor.FinalizarServicio(servicio);
            servicio.Configuracion = configuracion;
            Programa.Servidor.IniciarServicio(servicio);
            return Lineas(servicio).Length;
        }

        /// <summary>Launches a run and gives the lines it wrote.</summary>
        private static string[] Lanzar(Servicio_MigracionTASY.Servicio_MigracionTASY servicio, PGEvento_LanzarMigracion evento)
        {
            // Counting before sending means only this run's lines are returned. The run counts as
            // finished once its next-date line appears, and the assertion fails after 20 s without
            // it.
            int antes = Lineas(servicio).Length;
            Programa.Servidor.EnviarEvento(null, evento);
            Assert.True(Programa.Esperar(() => Lineas(servicio).Skip(antes).Any(l => l.StartsWith("Fecha de la siguiente migración")), 20000));
            return Lineas(servicio).Skip(antes).ToArray();
        }

        /// <summary>
        /// Null means no destination record is mapped for that source key under that table.
        /// Patients and staff are looked up by NR_IDENTIDADE when it is set and by CD_PESSOA_FISICA
        /// otherwise.
        /// </summary>
        private static int? ID(string objeto, string tabla) => MigradorBase.BuscarIDQualetoDesdeIDOrigen(objeto, tabla);

        // One launched run over both tables; the tests below each look at one step of it.
        private static readonly Lazy<string[]> _Migracion = new Lazy<string[]>(() =>
        {
            // Lazy's default mode runs this once even when several tests ask at the same time, and
            // an exception thrown here is kept and rethrown to each of them.
            var servicio = Programa.Servicio<Servicio_MigracionTASY.Servicio_MigracionTASY>();
            // The first patient has a document, a birth date, tag 123456 and an admission
            // yesterday with no discharge, in bed 101 A of Planta 1. The second has no document,
            // birth date or tag, and was admitted ten days before today and discharged yesterday.
            // One staff row has a document and cargo 5; the other has neither.
            ConfiguracionServicioMigracionTASY cfg = Origen("TASY_P", "TASY_U",
                "INSERT INTO TASY_P VALUES ('1', 'DOC-A', 'Ana', '1950-02-03 00:00:00', 123456, " + Fecha(Ayer) + ", NULL, 'Planta 1', '101', 'A');" +
                "INSERT INTO TASY_P VALUES ('2', NULL, 'Bruno', NULL, NULL, " + Fecha(Ayer.AddDays(-9)) + ", " + Fecha(Ayer) + ", 'Planta 1', '102', 'B');" +
                "INSERT INTO TASY_U VALUES ('10', 'DOC-U1', 'Carla', 5, 'Enfermería');" +
                "INSERT INTO TASY_U VALUES ('11', NULL, 'Dario', NULL, NULL);");
            Iniciar(servicio, cfg);
            try
            {
                // ID 29 is the launch this service answers to; the scheduling test shows a launch
                // for 30 starting nothing.
                return Lanzar(servicio, new LanzarMigracionEventArgs { IDServicioMigracion = 29 });
            }
            finally
            {
                Programa.Servidor.FinalizarServicio(servicio);
            }
        });

        [Fact]
        public void Pacientes_PorDocumentoOCodigo_ConNacimientoO1900()
        {
            Assert.Contains("Creado cliente: Ana", _Migracion.Value);
            using (BDDataContext dc = new BDDataContext())
            {
                // A patient with a document is mapped under the document, not its code, which is
                // why code 1 finds nothing below. A missing birth date takes the 1900 default.
                PAC_Persona ana = dc.PAC_Personas.Single(p => p.ID == ID("DOC-A", "TASY_P"));
                PAC_Persona bruno = dc.PAC_Personas.Single(p => p.ID == ID("2", "TASY_P"));
                Assert.Equal(new DateTime(1950, 2, 3), ana.FechaNacimiento);
                Assert.Equal(new DateTime(1900, 1, 1), bruno.FechaNacimiento);
                Assert.Equal("Bruno", bruno.NombreCompleto);
                Assert.True(dc.CLI_Clientes.Any(c => c.IDPersona == ana.ID));
                Assert.Null(ID("1", "TASY_P"));
            }
        }

        [Fact]
        public void Personal_ATrabajadores()
        {
            Assert.Contains("Creado trabajador: Dario", _Migracion.Value);
            using (BDDataContext dc = new BDDataContext())
            {
                Assert.Equal("Carla", dc.TRA_Trabajadors.Single(t => t.IDPersona == ID("DOC-U1", "TASY_U")).NombreCompleto);
                Assert.Equal("Dario", dc.TRA_Trabajadors.Single(t => t.IDPersona == ID("11", "TASY_U")).NombreCompleto);
            }
        }

        [Fact]
        public void Tags_RecursoTagMedicoDelPaciente()
        {
            Assert.Contains("Creado tag: 123456", _Migracion.Value);
            using (BDDataContext dc = new BDDataContext())
            {
                // The tag becomes a medical-tag resource whose serial is the tag's text and whose
                // owner is the patient. The patient with a null tag gets no resource at all.
                REC_Recurso tag = dc.REC_Recursos.Single(r => r.ID == ID("123456", "TASY_P_Recurso"));
                Assert.Equal("123456", tag.NSerie);
                Assert.Equal((int)REC_TipoRecurso.EnumTipoSistema.TAG_Medico, tag.IDTipoRecurso);
                Assert.Equal(ID("DOC-A", "TASY_P"), tag.IDPersona);
                Assert.False(dc.REC_Recursos.Any(r => r.IDPersona == ID("2", "TASY_P")));
            }
        }

        [Fact]
        public void Grupos_PorCargo_SinCargoElGrupoNULL_YSuPersonalEnEllos()
        {
            Assert.Contains("Trabajador Carla en el grupo Enfermería", _Migracion.Value);
            using (BDDataContext dc = new BDDataContext())
            {
                // Each CD_CARGO becomes a group mapped under its number as text. Staff with no
                // cargo share one group mapped under the text NULL, and each worker here ends in
                // exactly one group.
                TRA_GrupoTrabajador enfermeria = dc.TRA_GrupoTrabajadors.Single(g => g.ID == ID("5", "TASY_U_Grupo"));
                Assert.Equal("Enfermería", enfermeria.Nombre);
                Assert.Equal(new[] { enfermeria.ID }, dc.TRA_Trabajadors.Single(t => t.IDPersona == ID("DOC-U1", "TASY_U")).ListaGruposTrabajadores.Select(g => g.ID));
                int? sinCargo = ID("NULL", "TASY_U_Grupo");
                Assert.NotNull(sinCargo);
                Assert.Equal(new[] { sinCargo.Value }, dc.TRA_Trabajadors.Single(t => t.IDPersona == ID("11", "TASY_U")).ListaGruposTrabajadores.Select(g => g.ID));
            }
        }

        [Fact]
        public void IngresosYAltas_ActivaAlIngresadoYDaDeBajaAlDeAlta()
        {
            Assert.Contains("Baja de cliente: Bruno", _Migracion.Value);
            using (BDDataContext dc = new BDDataContext())
            {
                // The patient with no discharge stays active; the one discharged yesterday is
                // marked inactive.
                Assert.True(dc.PAC_Personas.Single(p => p.ID == ID("DOC-A", "TASY_P")).Activo);
                Assert.False(dc.PAC_Personas.Single(p => p.ID == ID("2", "TASY_P")).Activo);
            }
        }

        [Fact]
        public void Camas_PlantaHabitacionYCama_ConLaPlazaDelIngresado()
        {
            Assert.Contains("Asignada la plaza 101 A a Ana", _Migracion.Value);
            using (BDDataContext dc = new BDDataContext())
            {
                // Zones form a tree. The ward named by DS_SETOR_ATENDIMENTO sits under zone 1, the
                // room named by NM_UNIDADE_BASICA sits under the ward, and the bed, named basic
                // unit, space, complement, sits under the room.
                PLA_Zona planta = dc.PLA_Zonas.Single(z => z.Nombre == "Planta 1" && z.IDPadre == 1);
                PLA_Zona habitacion = dc.PLA_Zonas.Single(z => z.Nombre == "101" && z.IDPadre == planta.ID);
                PLA_Zona cama = dc.PLA_Zonas.Single(z => z.Nombre == "101 A" && z.IDPadre == habitacion.ID);
                int ana = ID("DOC-A", "TASY_P").Value;
                PLA_AsignacionPlaza plaza = dc.PLA_AsignacionPlazas.Single(a => a.IDCliente == ana);
                Assert.Equal(cama.IDPlaza, plaza.IDPlaza);
                // The assignment starts at the admission date and has no end, since the patient
                // has not been discharged.
                Assert.Equal(Ayer, plaza.FechaInicio);
                Assert.Null(plaza.FechaFin);
                // The discharged patient's bed is made, but not given to him.
                Assert.True(dc.PLA_Zonas.Any(z => z.Nombre == "102 B"));
                int bruno = ID("2", "TASY_P").Value;
                Assert.False(dc.PLA_AsignacionPlazas.Any(a => a.IDCliente == bruno));
            }
        }

        [Fact]
        public void Tick_MigraDiezSegundosTrasIniciar_YLanzamientosSoloDeSuID()
        {
            var servicio = Programa.Servicio<Servicio_MigracionTASY.Servicio_MigracionTASY>();
            ConfiguracionServicioMigracionTASY cfg = Origen("TASY_TP", "TASY_TU",
                "INSERT INTO TASY_TP VALUES ('7', 'DOC-T', 'Tomas', NULL, NULL, NULL, NULL, NULL, NULL, NULL);");
            // Five minutes keeps the next run far off, so only the first run, due ten seconds
            // after the start, can happen during the wait.
            cfg.UnidadesMigracion = TipoUnidadTiempoMigracion.MINUTOS;
            cfg.TiempoMigracion = 5;
            int antes = Iniciar(servicio, cfg);
            try
            {
                // Launch ID 30 is not this service's, so it must not start a run; the single start
                // line checked below shows it did not.
                Programa.Servidor.EnviarEvento(null, new PGEvento_LanzarMigracion { IDServicioMigracion = 30 });
                // The server's own 10 s tick runs it once due.
                Assert.True(Programa.Esperar(() => Lineas(servicio).Skip(antes).Any(l => l.StartsWith("Fecha de la siguiente migración")), 60000));
                string[] nuevas = Lineas(servicio).Skip(antes).ToArray();
                Assert.Equal(1, nuevas.Count(l => l == "*** Inicio del proceso de migración de TASY ***"));
                Assert.Contains("Creado cliente: Tomas", nuevas);
                Assert.Contains("*** El servicio de migración ha finalizado correctamente ***", nuevas);
                Assert.NotNull(ID("DOC-T", "TASY_TP"));

                // Known now: a second run updates; and a PGEvento_LanzarMigracion runs it as well.
                Assert.Contains("Actualizado cliente: Tomas", Lanzar(servicio, new PGEvento_LanzarMigracion { IDServicioMigracion = 29 }));
            }
            finally
            {
                Programa.Servidor.FinalizarServicio(servicio);
            }
        }

        [Fact]
        public void SegundaMigracion_ActualizaYDaDeBajaAlQueYaNoEsta()
        {
            var servicio = Programa.Servicio<Servicio_MigracionTASY.Servicio_MigracionTASY>();
            Iniciar(servicio, Origen("TASY_SP", "TASY_SU",
                "INSERT INTO TASY_SP VALUES ('1', NULL, 'Eva', NULL, NULL, NULL, NULL, NULL, NULL, NULL);" +
                "INSERT INTO TASY_SP VALUES ('2', NULL, 'Fede', NULL, NULL, NULL, NULL, NULL, NULL, NULL);"));
            try
            {
                // The first run creates both patients and maps them under their codes, since
                // neither has a document.
                Lanzar(servicio, new LanzarMigracionEventArgs { IDServicioMigracion = 29 });
                // The source is rebuilt with only code 1, renamed, so code 2 is now absent from
                // it.
                Origen("TASY_SP", "TASY_SU", "INSERT INTO TASY_SP VALUES ('1', NULL, 'Eva Maria', NULL, NULL, NULL, NULL, NULL, NULL, NULL);");
                string[] nuevas = Lanzar(servicio, new LanzarMigracionEventArgs { IDServicioMigracion = 29 });
                Assert.Contains("Actualizado cliente: Eva Maria", nuevas);
                Assert.Contains("Baja de cliente: Fede", nuevas);
                using (BDDataContext dc = new BDDataContext())
                {
                    Assert.Equal("Eva Maria", dc.PAC_Personas.Single(p => p.ID == ID("1", "TASY_SP")).NombreCompleto);
                    Assert.False(dc.PAC_Personas.Single(p => p.ID == ID("2", "TASY_SP")).Activo);
                    // Exactly one mapping row for code 1 shows the update reused the first run's
                    // mapping instead of adding another.
                    Assert.Single(dc.MIG_Migracions.Where(m => m.Tabla == "TASY_SP" && m.Objeto == "1"));
                }
            }
            finally
            {
                Programa.Servidor.FinalizarServicio(servicio);
            }
        }

        [Fact]
        public void SinOrigen_LineaDeErrorYReintentoEnDiezMinutos()
        {
            var servicio = Programa.Servicio<Servicio_MigracionTASY.Servicio_MigracionTASY>();
            // No file of that name is written by these tests, so connecting fails; the table list
            // is left unset.
            int antes = Iniciar(servicio, new ConfiguracionServicioMigracionTASY { BaseDatos = "no_existe.db" });
            try
            {
                Programa.Servidor.EnviarEvento(null, new LanzarMigracionEventArgs { IDServicioMigracion = 29 });
                Assert.True(Programa.Esperar(() => Lineas(servicio).Skip(antes).Any(l => l.StartsWith("!!!ERROR realizando la conexión con TASY")), 10000));
                // No run until the retry: the server's ticks leave it be.
                Programa.Servidor.EnviarEvento(null, new PGEvento_Timer10s());
                System.Threading.Thread.Sleep(500);
                // Exactly two lines since the start, the error among them; a run started by the
                // tick would have added more.
                Assert.Equal(2, Lineas(servicio).Length - antes);
            }
            finally
            {
                Programa.Servidor.FinalizarServicio(servicio);
            }
        }

        [Fact]
        public void Calendario_PrimeraYSiguienteMigracion()
        {
            // Only the time of day, 9:30, decides the cases below.
            DateTime ahora = new DateTime(2026, 3, 5, 9, 30, 0);
            var diaria = new ConfiguracionServicioMigracionBase { UnidadesMigracion = TipoUnidadTiempoMigracion.DIAS, HoraMigracion = 8, TiempoMigracion = 2 };
            // Hour 8 has already passed at 9:30, so the first run is the next day at 8:00.
            Assert.Equal(new DateTime(2026, 3, 6, 8, 0, 0), Servicio_MigracionBase.PrimeraMigracion(diaria, ahora));
            diaria.HoraMigracion = 10;
            // Hour 10 is still ahead, so the first run is the same day at 10:00. The one after
            // counts TiempoMigracion days from that day, giving two days on at 10:00.
            Assert.Equal(new DateTime(2026, 3, 5, 10, 0, 0), Servicio_MigracionBase.PrimeraMigracion(diaria, ahora));
            Assert.Equal(new DateTime(2026, 3, 7, 10, 0, 0), Servicio_MigracionBase.SiguienteMigracion(diaria, ahora));
            var horas = new ConfiguracionServicioMigracionBase { UnidadesMigracion = TipoUnidadTiempoMigracion.HORAS, TiempoMigracion = 2 };
            // Hour-based first runs come ten seconds after the given moment. Later runs add
            // TiempoMigracion in the chosen unit: 2 hours, or 2 minutes with Minutos.
            Assert.Equal(ahora.AddSeconds(10), Servicio_MigracionBase.PrimeraMigracion(horas, ahora));
            Assert.Equal(ahora.AddHours(2), Servicio_MigracionBase.SiguienteMigracion(horas, ahora));
            horas.UnidadesMigracion = TipoUnidadTiempoMigracion.Minutos;
            Assert.Equal(ahora.AddMinutes(2), Servicio_MigracionBase.SiguienteMigracion(horas, ahora));
        }
    }
}
