/*
 * Checks the RH Pro migration service against a MariaDB instance on port 3308, which the fixture
 * fills with staff, residents and cards. _Migracion makes a single launched run lazily, the first
 * time any test reads it. Before launching, it adds to the local database the group, access
 * profile, plaza and zone chain that the origin rows refer to, and keeps their IDs in static
 * fields. Each test then checks one step of that run through its window lines and through the
 * records that map origin IDs to local ones. The last test restarts the service on minutes and
 * waits for the run that follows start.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using BD;
using Eventos;
using PAComun.Clases.ServicioMigracion;
using PGNucleo;
using Servicio_Migracion;
using Xunit;

namespace PAServidor.Tests.Part044
{
    /// <summary>The RH Pro database: Debian's MariaDB on 127.0.0.1:3308 in a fresh data folder, its three tables filled.</summary>
    public class BaseDatosRHPro : ServidorMariaDB
    {
        /// <summary>
        /// Yesterday's date in dd/MM/yyyy, computed once when the class loads. The staff rows use
        /// it for their start and end dates.
        /// </summary>
        public static readonly string Ayer = DateTime.Today.AddDays(-1).ToString("dd/MM/yyyy");

        /// <summary>
        /// Each row targets a different branch. 4401 starts yesterday, has the text 'NULL' as
        /// FechaFin and is in group 10. 4402 has an empty start, ends yesterday and has the unknown
        /// group 99. 4403's start is written as yyyy-MM-dd and its end is NULL. Card '4499' has no
        /// staff row, and resident 499 has no bed code.
        /// </summary>
        private static readonly string Datos = @"CREATE DATABASE RHPRO;
CREATE USER 'rhpro'@'%' IDENTIFIED BY 'clave044';
GRANT ALL ON RHPRO.* TO 'rhpro'@'%';
USE RHPRO;
CREATE TABLE Personal (IDOrigen INT, Pasaporte TEXT, Nombre1 TEXT, Nombre2 TEXT, Apellido1 TEXT, Apellido2 TEXT, CodigoGrupo INT, FechaInicio TEXT, FechaFin TEXT);
CREATE TABLE Residentes (numorden INT, nombre1 TEXT, nombre2 TEXT, apellido1 TEXT, apellido2 TEXT, numdoc TEXT, fechanac DATETIME, edificio TEXT, planta TEXT, sala TEXT, codigocama TEXT);
CREATE TABLE Tarjetas (IDOrigen TEXT, IDTag TEXT);
INSERT INTO Personal VALUES (4401, 'P-4401', 'Ana', 'María', 'Pérez', 'López', 10, '" + Ayer + @"', 'NULL');
INSERT INTO Personal VALUES (4402, 'P-4402', 'Bruno', NULL, 'Gil', NULL, 99, '', '" + Ayer + @"');
INSERT INTO Personal VALUES (4403, NULL, 'Carla', NULL, 'Sanz', '', 10, '2099-01-01', NULL);
INSERT INTO Tarjetas VALUES ('4401', '1234567'), ('4499', '555');
INSERT INTO Residentes VALUES (499, 'Iker', NULL, 'Sol', NULL, 'D-499', '1950-01-01', 'Edificio RH', 'Planta RH', '101', NULL);
INSERT INTO Residentes VALUES (500, 'Eva', 'Luz', 'Ruiz', 'Mora', 'D-500', '1940-05-06', 'Edificio RH', 'Planta RH', '101', '12-A');
";

        public BaseDatosRHPro() : base(3308, "pas044", Datos)
        {
        }
    }

    [CollectionDefinition("MigracionRHPro")]
    public class ColeccionRHPro : ICollectionFixture<BaseDatosRHPro>
    {
    }

    [Collection("MigracionRHPro")]
    public class MigracionRHProTests
    {
        /// <summary>
        /// Each call builds a new object, so a test that changes its copy leaves the other tests
        /// untouched.
        /// </summary>
        private static ConfiguracionServicioMigracionRHPro Configuracion() => new ConfiguracionServicioMigracionRHPro
        {
            Servidor = "127.0.0.1:3308", BaseDatos = "RHPRO", Usuario = "rhpro", Password = "clave044"
        };

        private static string[] Lineas(PGServicio servicio)
        {
            DataGridView lista = (DataGridView)servicio.Ventana.Controls.Find("ListaMensajes", true).Single();
            return Programa.EnVentana(() => lista.Rows.Cast<DataGridViewRow>().Select(f => (string)f.Cells[1].Value).ToArray());
        }

        /// <summary>Starts the service as the program would behind the licence check; gives the window's line count.</summary>
        private static int Iniciar(Servicio_MigracionRHPro.Servicio_MigracionRHPro servicio, ConfiguracionServicioMigracionRHPro configuracion)
        {
            // The service is stopped first so that the configuration is set while it is idle.
            Programa.Servidor.FinalizarServicio(servicio);
            servicio.Configuracion = configuracion;
            Programa.Servidor.IniciarServicio(servicio);
            return Lineas(servicio).Length;
        }

        /// <summary>
        /// Once the next-date line appears, returns the lines after antes. Fails after ms
        /// milliseconds.
        /// </summary>
        private static string[] Esperar(PGServicio servicio, int antes, int ms)
        {
            Assert.True(Programa.Esperar(() => Lineas(servicio).Skip(antes).Any(l => l.StartsWith("Fecha de la siguiente migración")), ms));
            return Lineas(servicio).Skip(antes).ToArray();
        }

        /// <summary>
        /// Gives null when nothing with that origin ID was migrated into that table.
        /// </summary>
        private static int? ID(string objeto, string tabla) => MigradorBase.BuscarIDQualetoDesdeIDOrigen(objeto, tabla);

        /// <summary>
        /// These are set by the first evaluation of _Migracion, so tests read them only after
        /// touching _Migracion.Value.
        /// </summary>
        private static int _Grupo, _Perfil, _Plaza;

        // One launched run over the three tables; the tests below each look at one step of it.
        private static readonly Lazy<string[]> _Migracion = new Lazy<string[]>(() =>
        {
            var servicio = Programa.Servicio<Servicio_MigracionRHPro.Servicio_MigracionRHPro>();
            using (BDDataContext dc = new BDDataContext())
            {
                // Group code 10: a group of workers and an access profile here; the resident's bed already exists.
                TRA_GrupoTrabajador grupo = new TRA_GrupoTrabajador { ID = (dc.TRA_GrupoTrabajadors.Max(g => (int?)g.ID) ?? 0) + 1, Nombre = "Limpieza RH" };
                ACC_Perfil perfil = new ACC_Perfil { Nombre = "Acceso RH" };
                PLA_Plaza plaza = new PLA_Plaza { Nombre = "Cama 12A" };
                dc.TRA_GrupoTrabajadors.InsertOnSubmit(grupo);
                dc.ACC_Perfils.InsertOnSubmit(perfil);
                dc.PLA_Plazas.InsertOnSubmit(plaza);
                // Submitted first so that perfil.ID is known for the relation row.
                dc.SubmitChanges();
                // CodigoGrupo 10 maps to both the group and the profile. Code 99 has no row, which
                // the run reports with a warning.
                dc.RHPRO_Relaciones.InsertOnSubmit(new RHPRO_Relacione { CodigoGrupo = 10, IDPerfilUsuario = grupo.ID, IDPerfilAcceso = perfil.ID });
                // The zones hang one below the other from zone 1: Edificio RH, Planta RH, 101,
                // Cama 12A. Only the last zone is tied to the plaza, and the first three names
                // follow resident 500's edificio, planta and sala.
                int? padre = 1;
                foreach (string nombre in new[] { "Edificio RH", "Planta RH", "101", "Cama 12A" })
                {
                    PLA_Zona zona = new PLA_Zona { Nombre = nombre, IDPadre = padre, IDPlaza = nombre == "Cama 12A" ? plaza.ID : (int?)null };
                    dc.PLA_Zonas.InsertOnSubmit(zona);
                    // Each zone is saved before the next one, so that its ID can become the next
                    // zone's IDPadre.
                    dc.SubmitChanges();
                    padre = zona.ID;
                }
                _Grupo = grupo.ID;
                _Perfil = perfil.ID;
                _Plaza = plaza.ID;
            }
            // The service is started only after the local rows exist, so the run can find them.
            int antes = Iniciar(servicio, Configuracion());
            try
            {
                // If the launch or the wait throws, Lazy keeps the exception, and every test that
                // reads Value rethrows it.
                Programa.Servidor.EnviarEvento(null, new PGEvento_LanzarMigracion { IDServicioMigracion = 30 });
                return Esperar(servicio, antes, 20000);
            }
            finally
            {
                Programa.Servidor.FinalizarServicio(servicio);
            }
        });

        [Fact]
        public void Personal_ATrabajadores()
        {
            Assert.Contains("Creado trabajador: Ana María Pérez López", _Migracion.Value);
            using (BDDataContext dc = new BDDataContext())
            {
                // Nombre1 and Nombre2 are joined into Nombre, and Pasaporte goes to Documento.
                PAC_Persona ana = dc.PAC_Personas.Single(p => p.ID == ID("4401", "Personal"));
                Assert.Equal("Ana María", ana.Nombre);
                Assert.Equal("P-4401", ana.Documento);
                Assert.True(dc.TRA_Trabajadors.Any(t => t.IDPersona == ana.ID));
            }
        }

        [Fact]
        public void Tarjetas_DecimalAHexWiegand_ConFabricante_SinDuenoNinguna()
        {
            // Tag 1234567 is 12D687 in hexadecimal, which forms the end of the expected serial
            // 6F0012D687.
            Assert.Contains("Creado tarjeta: 6F0012D687", _Migracion.Value);
            using (BDDataContext dc = new BDDataContext())
            {
                REC_Recurso tarjeta = dc.REC_Recursos.Single(r => r.ID == ID("6F0012D687", "Tarjetas_Recurso"));
                Assert.Equal((int)REC_TipoRecurso.EnumTipoSistema.Wiegand, tarjeta.IDTipoRecurso);
                Assert.Equal(ID("4401", "Personal"), tarjeta.IDPersona);
                // Card '4499' (tag 555, which is 22B in hexadecimal) has no staff row, so no card
                // is made under either form of its serial.
                Assert.Null(ID("000000022B", "Tarjetas_Recurso"));
                Assert.Null(ID("6F0000022B", "Tarjetas_Recurso"));
            }
        }

        [Fact]
        public void CodigoGrupo_PorRHPRO_Relaciones_GrupoYPerfil_ElDesconocidoConAviso()
        {
            Assert.Contains("Trabajador Ana María Pérez López en el grupo Limpieza RH", _Migracion.Value);
            Assert.Contains("Perfil de acceso de Ana María Pérez López: Acceso RH", _Migracion.Value);
            Assert.Contains("** Atención: El CodigoGrupo 99 no existe en la base de datos **", _Migracion.Value);
            using (BDDataContext dc = new BDDataContext())
            {
                int ana = ID("4401", "Personal").Value;
                // 4401's worker is in exactly one group, the one made for code 10.
                Assert.Equal(new[] { _Grupo }, dc.TRA_Trabajadors.Single(t => t.IDPersona == ana).ListaGruposTrabajadores.Select(g => g.ID));
                Assert.Equal(_Perfil, dc.ACC_Personas.Single(a => a.IDPersona == ana).IDPerfil);
                int bruno = ID("4402", "Personal").Value;
                // Group 99 is unknown, so 4402 gets no access profile.
                Assert.False(dc.ACC_Personas.Any(a => a.IDPersona == bruno));
            }
        }

        [Fact]
        public void Fechas_LaBajaDaDeBaja_LaMalEscritaNoCuenta()
        {
            Assert.Contains("Baja de trabajador: Bruno Gil", _Migracion.Value);
            using (BDDataContext dc = new BDDataContext())
            {
                // 4402's FechaFin is yesterday, so that person is inactive. 4401's end is the text
                // 'NULL', so she stays active.
                Assert.False(dc.PAC_Personas.Single(p => p.ID == ID("4402", "Personal")).Activo);
                Assert.True(dc.PAC_Personas.Single(p => p.ID == ID("4401", "Personal")).Activo);
                // Carla's "2099-01-01" is no dd/MM/yyyy: no start date, so her profile holds from now.
                int carla = ID("4403", "Personal").Value;
                Assert.Equal(_Perfil, dc.ACC_Personas.Single(a => a.IDPersona == carla).IDPerfil);
                // There is no end date either, because 4403's FechaFin is NULL.
                Assert.Null(dc.ACC_Personas.Single(a => a.IDPersona == carla).FechaFin);
            }
        }

        [Fact]
        public void Residentes_AClientes_EnSuCamaYaExistente()
        {
            Assert.Contains("Creado cliente: Eva Ruiz Mora", _Migracion.Value);
            Assert.Contains("Asignada la plaza Cama 12A a Eva Ruiz Mora", _Migracion.Value);
            using (BDDataContext dc = new BDDataContext())
            {
                // Residents are found under table Residentes by numorden, and 500's fechanac of
                // 1940-05-06 becomes FechaNacimiento.
                PAC_Persona eva = dc.PAC_Personas.Single(p => p.ID == ID("500", "Residentes"));
                Assert.Equal(new DateTime(1940, 5, 6), eva.FechaNacimiento);
                Assert.Equal("D-500", eva.Documento);
                Assert.True(dc.CLI_Clientes.Any(c => c.IDPersona == eva.ID));
                // Only the open assignment counts, that is, the one with no FechaFin.
                Assert.Equal(_Plaza, dc.PLA_AsignacionPlazas.Single(a => a.IDCliente == eva.ID && a.FechaFin == null).IDPlaza);
            }
        }

        [Fact]
        public void Residentes_SinCodigoDeCama_NoParanLasPlazasDeLosDemas()
        {
            Assert.NotNull(_Migracion.Value);
            // Resident 499 has no bed code but is still migrated, and the assignment for 500 is
            // still made.
            Assert.NotNull(ID("499", "Residentes"));
            Assert.Contains("Asignada la plaza Cama 12A a Eva Ruiz Mora", _Migracion.Value);
        }

        [Fact]
        public void Tick_MigraDiezSegundosTrasIniciar()
        {
            // Reading _Migracion first makes the launched run and its setup happen before this
            // restart rather than during it.
            Assert.NotNull(_Migracion.Value);
            var servicio = Programa.Servicio<Servicio_MigracionRHPro.Servicio_MigracionRHPro>();
            ConfiguracionServicioMigracionRHPro cfg = Configuracion();
            // On minutes the service runs about ten seconds after start, so no launch event is
            // sent. The 60 s wait below covers that delay and the run itself.
            cfg.UnidadesMigracion = TipoUnidadTiempoMigracion.MINUTOS;
            int antes = Iniciar(servicio, cfg);
            try
            {
                string[] nuevas = Esperar(servicio, antes, 60000);
                Assert.Equal("*** Inicio del proceso de migración de RH Pro ***", nuevas[0]);
                // 4401 already exists from the first run, so this run updates that worker.
                Assert.Contains("Actualizado trabajador: Ana María Pérez López", nuevas);
                Assert.Contains("*** El servicio de migración ha finalizado correctamente ***", nuevas);
            }
            finally
            {
                Programa.Servidor.FinalizarServicio(servicio);
            }
        }
    }
}
