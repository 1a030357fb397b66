/*
 * Runs the BRIDANIA migration service against a throwaway MariaDB instance on port 3309 and checks
 * what it writes into the local database. The BaseDatosBRIDANIA fixture is shared by every test in
 * the collection, so each test first empties USUARIOS and inserts its own rows before it calls
 * Migrar. Migrar restarts the service with a configuration that points at that instance, fires one
 * launch event and waits for the line that closes a run. The tests then read the window lines it
 * returns and query BDDataContext through the records that map origin IDs to local ones.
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
using Servicio = Servicio_MigracionBRIDANIA.Servicio_MigracionBRIDANIA;

namespace PAServidor.Tests.Part042
{
    /// <summary>The BRIDANIA database: Debian's MariaDB on 127.0.0.1:3309 in a fresh data folder, its users' table.</summary>
    public class BaseDatosBRIDANIA : ServidorMariaDB
    {
        /// <summary>
        /// The script creates the database, a user with rights on that database only, and the
        /// single USUARIOS table the migration reads. ServidorMariaDB receives the port, a name and
        /// this script.
        /// </summary>
        public BaseDatosBRIDANIA() : base(3309, "pas042", @"CREATE DATABASE BRIDANIA; CREATE USER 'bridania'@'%' IDENTIFIED BY 'clave042'; GRANT ALL ON BRIDANIA.* TO 'bridania'@'%';
USE BRIDANIA; CREATE TABLE USUARIOS (IdUsuario INT, CodPerfil INT, RFID TEXT, DNI TEXT, Nombre TEXT, Apellido1 TEXT, Apellido2 TEXT);")
        {
        }
    }

    /// <summary>
    /// xUnit builds one BaseDatosBRIDANIA for all test classes tagged with this collection name and
    /// disposes it after them. Tests in one collection never run in parallel with each other.
    /// </summary>
    [CollectionDefinition("MigracionBRIDANIA")]
    public class ColeccionBRIDANIA : ICollectionFixture<BaseDatosBRIDANIA> { }

    [Collection("MigracionBRIDANIA")]
    public class MigracionBRIDANIATests
    {
        private readonly BaseDatosBRIDANIA _BD;

        public MigracionBRIDANIATests(BaseDatosBRIDANIA bd)
        {
            // Every test goes through Programa.Servidor, so failing here stops the test before it
            // touches the database.
            Assert.NotNull(Programa.Servidor);
            _BD = bd;
        }

        private static string[] Lineas(PGServicio servicio)
        {
            // Single throws unless the service window holds exactly one control named
            // ListaMensajes.
            DataGridView lista = (DataGridView)servicio.Ventana.Controls.Find("ListaMensajes", true).Single();
            // Rows are read on the window's thread through Programa.EnVentana, because WinForms
            // controls belong to the thread that created them. The text of each line is taken from
            // the second cell.
            return Programa.EnVentana(() => lista.Rows.Cast<DataGridViewRow>().Select(f => (string)f.Cells[1].Value).ToArray());
        }

        /// <summary>Starts the service as the program would behind the licence check, launches one run and gives its lines.</summary>
        private static string[] Migrar()
        {
            Servicio servicio = Programa.Servicio<Servicio>();
            // The service is stopped first so that the new configuration is set while it is idle,
            // and IniciarServicio then starts it with that configuration.
            Programa.Servidor.FinalizarServicio(servicio);
            servicio.Configuracion = new ConfiguracionServicioMigracionBRIDANIA { Servidor = "127.0.0.1:3309", BaseDatos = "BRIDANIA", Usuario = "bridania", Password = "clave042" };
            Programa.Servidor.IniciarServicio(servicio);
            // Lines already in the window are counted so that only this run's lines are returned.
            int antes = Lineas(servicio).Length;
            try
            {
                Programa.Servidor.EnviarEvento(null, new PGEvento_LanzarMigracion { IDServicioMigracion = 38 });
                // The run counts as over once a line starting with "Fecha de la siguiente
                // migración" appears after the earlier lines. If none appears within 20 seconds,
                // the test fails.
                Assert.True(Programa.Esperar(() => Lineas(servicio).Skip(antes).Any(l => l.StartsWith("Fecha de la siguiente migración")), 20000));
                return Lineas(servicio).Skip(antes).ToArray();
            }
            finally
            {
                // The service is stopped even when the wait fails, so the next test starts from a
                // stopped service.
                Programa.Servidor.FinalizarServicio(servicio);
            }
        }

        [Fact]
        public void Lanzamiento_ImportaUsuariosTarjetasYPerfiles_YDaAccesoEnLosVirdi()
        {
            // User 4202 has no DNI and no second surname. Only user 4201 is checked below.
            _BD.Ejecutar("USE BRIDANIA; DELETE FROM USUARIOS; INSERT INTO USUARIOS VALUES (4201, 7, 'ab12', '4201X', 'Rosa', 'Vidal', 'Mar'), (4202, 7, 'cd34', NULL, 'Tomás', 'Ruiz', NULL);");
            string[] lineas = Migrar();
            using (BDDataContext dc = new BDDataContext())
            {
                // The local person ID is looked up from origin ID "4201" in table USUARIOS. .Value
                // throws if the user was not migrated.
                int rosa = MigradorBase.BuscarIDQualetoDesdeIDOrigen("4201", "USUARIOS").Value;
                Assert.Equal("Rosa Vidal Mar", dc.PAC_Personas.Single(p => p.ID == rosa).NombreCompleto);
                REC_Recurso tarjeta = dc.REC_Recursos.Single(r => r.IDPersona == rosa);
                // The RFID 'ab12' comes back uppercased and left-padded with zeros to ten
                // characters: ab12 → 000000AB12.
                Assert.Equal("000000AB12", tarjeta.NSerie);
                Assert.Equal((int)REC_TipoRecurso.EnumTipoSistema.SistemaDeControl_DoorEnvironment_MifareDESFire_ASIC_UHF_GEN_Based, tarjeta.IDTipoRecurso);
                // CodPerfil 7 becomes an access profile named "Perfil 7".
                Assert.Equal("Perfil 7", dc.ACC_Personas.Single(a => a.IDPersona == rosa).ACC_Perfil.Nombre);
                Assert.True(dc.VIR_Personas.Single(v => v.IDPersona == rosa).FichajeConTarjeta);
            }
            Assert.Contains(lineas, l => l.StartsWith("Permisos de tarjeta en los lectores VIRDI"));
        }

        // A row whose user can't be migrated (no name) leaves its card unmade, with a warning line.
        [Fact]
        public void TarjetaDeUnUsuarioNoMigrado_AvisaYNoLaCrea()
        {
            // Nombre is NULL, so user 4203 is not migrated and the card 'ef56' (000000EF56) has no
            // owner.
            _BD.Ejecutar("USE BRIDANIA; DELETE FROM USUARIOS; INSERT INTO USUARIOS VALUES (4203, 7, 'ef56', '4203X', NULL, 'Sanz', NULL);");
            string[] lineas = Migrar();
            Assert.Contains("** Atención: El usuario de la tarjeta 000000EF56 no existe en la base de datos **", lineas);
            using (BDDataContext dc = new BDDataContext())
                Assert.False(dc.REC_Recursos.Any(r => r.NSerie == "000000EF56"));
        }

        [Fact]
        public void TablaVacia_SoloAviso()
        {
            _BD.Ejecutar("USE BRIDANIA; DELETE FROM USUARIOS;");
            // People are counted before the run so the test can check that an empty USUARIOS table
            // adds none.
            int personas;
            using (BDDataContext dc = new BDDataContext())
                personas = dc.PAC_Personas.Count();
            Assert.Contains("AVISO: No hay datos nuevos que migrar", Migrar());
            using (BDDataContext dc = new BDDataContext())
                Assert.Equal(personas, dc.PAC_Personas.Count());
        }
    }
}
