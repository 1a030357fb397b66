/*
 * Runs the FTP migration service against a local FTP server whose folder the tests fill with
 * fixed-width access files. The tests then check the window's message log, the migrated workers,
 * cards and profiles in the database, and the files left on the server. Each test stores the
 * service's settings under ID 36, reloads and restarts it, and records how many log lines already
 * exist so that only new ones are read. A run counts as over when a line announcing the next
 * migration date appears. Runs are triggered either by the server's own timer or by a launch event
 * carrying the service's ID, and every test stops the service in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BD;
using Eventos;
using PAComun.Clases.Areas.Servicios;
using PAComun.Clases.ServicioMigracion;
using PAServidor.Tests.Part009;
using PGNucleo;
using Servicio_Migracion;
using Servicio_MigracionDraviNo;
using Xunit;

namespace PAServidor.Tests.Part041
{
    /// <summary>The AS400's files are on a local FTP server (python3-pyftpdlib on 127.0.0.1:21, part 009's).</summary>
    [Collection("MigracionDraviNo")]
    public class MigracionDraviNoTests : IClassFixture<ServidorFtpLocal>
    {
        /// <summary>
        /// Shared by all tests in the class; its folder is what the service reads over FTP.
        /// </summary>
        private readonly ServidorFtpLocal _Ftp;

        public MigracionDraviNoTests(ServidorFtpLocal ftp)
        {
            _Ftp = ftp;
        }

        /// <summary>A line of an acceso file: RFID 10, numOper 5, nombreOper 40, nombrePerfil 35, numPerfil 3.</summary>
        private static string Linea(string rfid, string oper, string nombre, string perfil, string num) =>
            rfid.PadRight(10) + oper.PadRight(5) + nombre.PadRight(40) + perfil.PadRight(35) + num + "\n";

        /// <summary>
        /// Path inside the FTP server's folder; writing there is how a test hands a file to the
        /// service.
        /// </summary>
        private string Fichero(string nombre) => Path.Combine(_Ftp.Directorio, nombre);

        private static string[] Lineas(PGServicio servicio)
        {
            // Find searches nested controls, and Single fails if the log grid is missing or found
            // twice.
            DataGridView lista = (DataGridView)servicio.Ventana.Controls.Find("ListaMensajes", true).Single();
            // Rows are read on the window's thread; column 1 holds the message text.
            return Programa.EnVentana(() => lista.Rows.Cast<DataGridViewRow>().Select(f => (string)f.Cells[1].Value).ToArray());
        }

        /// <summary>
        /// Stores the FTP settings in PGT_Servicios, loads and starts the service as the program does behind the licence
        /// check; gives the window's line count.
        /// </summary>
        private static int Iniciar(Servicio_MigracionFTP servicio, TipoUnidadTiempoMigracion unidades)
        {
            // Stopping first lets the service pick up the settings written below when it is
            // started again.
            Programa.Servidor.FinalizarServicio(servicio);
            // Stored for service ID 36, the same ID the launch events carry.
            new Servicio_MigracionFTP.ConfiguracionServicioMigracionAS400
            {
                ServidorFTP = "127.0.0.1", UsuarioFTP = ServidorFtpLocal.Usuario, PasswordFTP = ServidorFtpLocal.Clave,
                UnidadesMigracion = unidades, TiempoMigracion = 5
            }.EscribirEnBD(PGConfiguracion.TipoConfiguracion.Servicio, 36);
            // Cargar runs on the window's thread before the service is started.
            Programa.EnVentana(() => { servicio.Cargar(Programa.Servidor); return 0; });
            Programa.Servidor.IniciarServicio(servicio);
            // The count returned is the index from which later waits read new lines.
            return Lineas(servicio).Length;
        }

        private static string[] Esperar(PGServicio servicio, int antes, int ms)
        {
            // Only lines past antes are searched, so a closing line from an earlier run cannot end
            // the wait.
            Assert.True(Programa.Esperar(() => Lineas(servicio).Skip(antes).Any(l => l.StartsWith("Fecha de la siguiente migración")), ms));
            return Lineas(servicio).Skip(antes).ToArray();
        }

        private static string[] Lanzar(Servicio_MigracionFTP servicio)
        {
            int antes = Lineas(servicio).Length;
            // The event carries 36, matching the ID stored by Iniciar, and the run is awaited for
            // up to 20 seconds.
            Programa.Servidor.EnviarEvento(null, new PGEvento_LanzarMigracion { IDServicioMigracion = 36 });
            return Esperar(servicio, antes, 20000);
        }

        /// <summary>
        /// Returns the ID created for an origin key in the given migration table, or null when that
        /// key was never migrated.
        /// </summary>
        private static int? ID(string objeto, string tabla) => MigradorBase.BuscarIDQualetoDesdeIDOrigen(objeto, tabla);

        [Fact]
        public void Tick_ImportaElUltimoAcceso_RenombraLosOld_YSubeLasEmpresas()
        {
            var servicio = Programa.Servicio<Servicio_MigracionFTP>();
            int idEmpresa;
            using (BDDataContext dc = new BDDataContext())
            {
                // A person with a worker record is the company's chief, and the company gets two
                // types, so the exported company line lists both types and the chief's name.
                PAC_Persona jefe = new PAC_Persona { NombreCompleto = "Jefe Obra" };
                dc.PAC_Personas.InsertOnSubmit(jefe);
                dc.SubmitChanges();
                dc.TRA_Trabajadors.InsertOnSubmit(new TRA_Trabajador { IDPersona = jefe.ID, NombreCompleto = "Jefe Obra" });
                CTT_Empresa empresa = new CTT_Empresa { Nombre = "Limpiezas Sol", IDTrabajador = jefe.ID };
                dc.CTT_Empresas.InsertOnSubmit(empresa);
                CTT_TipoEmpresa limpieza = new CTT_TipoEmpresa { Nombre = "Limpieza" }, jardin = new CTT_TipoEmpresa { Nombre = "Jardinería" };
                dc.CTT_TipoEmpresas.InsertAllOnSubmit(new[] { limpieza, jardin });
                dc.SubmitChanges();
                dc.CTT_Empresa_Tipos.InsertAllOnSubmit(new[] { new CTT_Empresa_Tipo { IDEmpresa = empresa.ID, IDTipoEmpresa = limpieza.ID }, new CTT_Empresa_Tipo { IDEmpresa = empresa.ID, IDTipoEmpresa = jardin.ID } });
                dc.SubmitChanges();
                idEmpresa = empresa.ID;
            }
            // Of these two access files only the later one is imported, so operator 00099 from the
            // earlier, upper-case one must not be migrated, yet both files are renamed.
            File.WriteAllText(Fichero("ACCESO20260101.TXT"), Linea("FF01", "00099", "Viejo", "Antiguo", "001"));
            File.WriteAllText(Fichero("acceso20260102.txt"), Linea("ab12", "00012", "Ana Lopez", "Limpieza", "007"));
            // Stale content that the export must replace rather than add to.
            File.WriteAllText(Fichero("empresas.txt"), "vieja\n");
            // MINUTOS with TiempoMigracion 5 lets the server's own timer start the first run.
            int antes = Iniciar(servicio, TipoUnidadTiempoMigracion.MINUTOS);
            try
            {
                // Ten seconds after the start, the server's own tick (every 10 s) runs it; a loaded machine takes longer.
                string[] nuevas = Esperar(servicio, antes, 60000);
                Assert.Equal("*** Inicio del proceso de migración de AS400 ***", nuevas[0]);
                Assert.Contains("Creado trabajador: Ana Lopez", nuevas);
                Assert.Contains("*** El servicio de migración ha finalizado correctamente ***", nuevas);
                using (BDDataContext dc = new BDDataContext())
                {
                    // The operator number is the worker's origin key, and its mapped ID is the
                    // person ID.
                    int ana = ID("00012", "FTP").Value;
                    Assert.Equal("Ana Lopez", dc.TRA_Trabajadors.Single(t => t.IDPersona == ana).NombreCompleto);
                    // RFID ab12 is stored upper-cased and left-padded with zeros to 10 characters,
                    // giving 000000AB12.
                    REC_Recurso tarjeta = dc.REC_Recursos.Single(r => r.ID == ID("000000AB12", "FTP_Recurso"));
                    Assert.Equal("000000AB12", tarjeta.NSerie);
                    Assert.Equal((int)REC_TipoRecurso.EnumTipoSistema.RecursoQualeto, tarjeta.IDTipoRecurso);
                    Assert.Equal(ana, tarjeta.IDPersona);
                    // Profile 007 from the file maps to the access profile migrated under
                    // FTP_Acceso.
                    int perfil = dc.ACC_Personas.Single(a => a.IDPersona == ana).IDPerfil.Value;
                    Assert.Equal(ID("007", "FTP_Acceso"), perfil);
                    Assert.Null(ID("00099", "FTP"));
                }
                // Renaming applies to both files whatever their case, and the .txt name is gone
                // afterwards.
                Assert.True(File.Exists(Fichero("ACCESO20260101.old")));
                Assert.True(File.Exists(Fichero("acceso20260102.old")));
                Assert.False(File.Exists(Fichero("acceso20260102.txt")));
                // Company line format: ID; name; each type followed by a pipe; the chief's name;
                // then a newline.
                Assert.Contains(idEmpresa + "; Limpiezas Sol; Limpieza| Jardinería| ; Jefe Obra\n", File.ReadAllText(Fichero("empresas.txt")));
                Assert.DoesNotContain("vieja", File.ReadAllText(Fichero("empresas.txt")));
            }
            finally
            {
                // Stopping in finally keeps a failed test from leaving the service running for the
                // next one.
                Programa.Servidor.FinalizarServicio(servicio);
            }
        }

        [Fact]
        public void Lanzamiento_DeSuID_Importa()
        {
            File.WriteAllText(Fichero("acceso20260201.txt"), Linea("B0B0", "00013", "Bruno Gil", "Obra", "008"));
            var servicio = Programa.Servicio<Servicio_MigracionFTP>();
            // DIAS keeps the timer from starting a run during this test, so only a launch can
            // trigger one.
            int antes = Iniciar(servicio, TipoUnidadTiempoMigracion.DIAS);
            try
            {
                // A launch for another ID and a ten-second tick must both leave the log unchanged
                // after half a second.
                Programa.Servidor.EnviarEvento(null, new PGEvento_LanzarMigracion { IDServicioMigracion = 999 });
                Programa.Servidor.EnviarEvento(null, new PGEvento_Timer10s());
                System.Threading.Thread.Sleep(500);
                Assert.Equal(antes, Lineas(servicio).Length);
                // A launch carrying the service's own ID imports the new file.
                Assert.Contains("Creado trabajador: Bruno Gil", Lanzar(servicio));
                Assert.NotNull(ID("000000B0B0", "FTP_Recurso"));
                // The migrated card is not of the type of 036's MEDIP terminals.
                using (BDDataContext dc = new BDDataContext())
                    Assert.DoesNotContain(dc.REC_Recursos.Where(r => r.IDTipoRecurso == (int)SIdentificadoresRecursos.MEDIP_01), r => r.ID == ID("000000B0B0", "FTP_Recurso"));
            }
            finally
            {
                Programa.Servidor.FinalizarServicio(servicio);
            }
        }

        [Fact]
        public void TarjetaSinUsuario_NoSeCrea_YFicheroVacio_NoMigraNada()
        {
            // A card line with no operator, name or profile: its user cannot be found, so no card
            // is created.
            File.WriteAllText(Fichero("acceso20260301.txt"), Linea("c3", "", "", "", ""));
            var servicio = Programa.Servicio<Servicio_MigracionFTP>();
            Iniciar(servicio, TipoUnidadTiempoMigracion.DIAS);
            try
            {
                // The warning shows the RFID zero-padded to 00000000C3.
                Assert.Contains("** Atención: El usuario de la tarjeta 00000000C3 no existe en la base de datos **", Lanzar(servicio));
                Assert.Null(ID("00000000C3", "FTP_Recurso"));

                // An empty newer file must report no new data and add no migration records.
                File.WriteAllText(Fichero("acceso20260302.txt"), "");
                int migrados;
                using (BDDataContext dc = new BDDataContext())
                    migrados = dc.MIG_Migracions.Count();
                string[] nuevas = Lanzar(servicio);
                Assert.Contains("AVISO: No hay datos nuevos a migrar.", nuevas);
                // No line may report a created or removed record.
                Assert.DoesNotContain(nuevas, l => l.StartsWith("Creado") || l.StartsWith("Baja"));
                using (BDDataContext dc = new BDDataContext())
                    Assert.Equal(migrados, dc.MIG_Migracions.Count());
            }
            finally
            {
                Programa.Servidor.FinalizarServicio(servicio);
            }
        }
    }
}
