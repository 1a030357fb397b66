/*
 * Checks that the telephony tariff service downloads tariffs from a remote MySQL-protocol server.
 * Each test gets a fresh server on port 3307, seeded by Esquema with a login, one operator and two
 * tariff versions, and the shared service is stopped again afterwards. The test writes a
 * configuration and restarts the service with it. It then waits for the window log to announce the
 * next download and reads back what was stored locally.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using BD;
using PAComun.Clases.ServicioTarificacionTelefonica;
using PAComun.TarificacionTelefonica;
using PGNucleo;
using Xunit;
using Servicio = Servicio_TarificacionTelefonica.Servicio_TarificacionTelefonica;

namespace PAServidor.Tests.Part054
{
    /// <summary>The tariff server, played by Debian's MariaDB on 127.0.0.1:3307 in a fresh data folder, under the code's placeholder names.</summary>
    [Collection("TarificacionTelefonica")]
    public class TarifasTests : IDisposable
    {
        /// <summary>
        /// Seeds one login that matches the test's download credentials, operator 7, and two
        /// versions of it that differ only in international prefix ('00' and '011'). This lets the
        /// test see that only the configured country's version is taken.
        /// </summary>
        private const string Esquema = @"CREATE DATABASE DB_NAME_PLACEHOLDER;
CREATE USER 'DB_USER_PLACEHOLDER'@'%' IDENTIFIED BY 'DB_PASSWORD_PLACEHOLDER';
GRANT ALL ON DB_NAME_PLACEHOLDER.* TO 'DB_USER_PLACEHOLDER'@'%';
USE DB_NAME_PLACEHOLDER;
CREATE TABLE Usuarios (Usuario VARCHAR(50), Password VARCHAR(50));
CREATE TABLE Operadores (ID INT PRIMARY KEY, Nombre VARCHAR(50));
CREATE TABLE Versiones (ID INT PRIMARY KEY, IDOperador INT, PrefijoInternacional VARCHAR(5), FechaAplicacion DATETIME, PrecioEstablecimiento FLOAT, PrecioMinuto FLOAT);
INSERT INTO Usuarios VALUES ('residencia', 'clave');
INSERT INTO Operadores VALUES (7, 'Operador Siete');
INSERT INTO Versiones VALUES (3, 7, '00', '2026-01-01', 0.15, 0.05), (4, 7, '011', '2026-01-01', 0.2, 0.1);
";

        private readonly ServidorMariaDB _MariaDB;

        public TarifasTests()
        {
            Assert.NotNull(Programa.Servidor);
            _MariaDB = new ServidorMariaDB(3307, "pas054", Esquema);
        }

        public void Dispose()
        {
            Programa.Servidor.FinalizarServicio(Programa.Servicio<Servicio>());
            _MariaDB.Dispose();
        }

        [Fact]
        public void Tarifas_SeDescarganLasDelPaisYSeAnunciaLaProximaDescarga()
        {
            Servicio servicio = Programa.Servicio<Servicio>();
            // Points the database connection used for the download at the server the constructor
            // started.
            ConexionMySql.Servidor = "127.0.0.1:3307";
            ConfiguracionServicioTarificacion cfg = new ConfiguracionServicioTarificacion
            {
                Tarificacion = TipoTarificacion.No_Facturacion, PuertoIP = 1, PrefijoInternacional = "00",
                UsuarioDescargas = "residencia", PasswordDescargas = "clave", BusquedaTarifas = 1, TipoTiempoBusquedaTarifas = TiempoBusqueda.Dias
            };
            cfg.EscribirEnBD(PGConfiguracion.TipoConfiguracion.Servicio, 12);
            Programa.Servidor.FinalizarServicio(servicio);
            servicio.Configuracion = cfg;
            Programa.Servidor.IniciarServicio(servicio);

            DataGridView log = (DataGridView)servicio.Ventana.Controls.Find("ListaMensajes", true).Single();
            // The next-download message is taken as the sign that the download finished; the wait
            // allows up to 20000 ms.
            Assert.True(Programa.Esperar(() => Programa.EnVentana(() => log.Rows.Cast<DataGridViewRow>()
                .Any(f => (f.Cells[1].Value as string ?? "").StartsWith("Fecha de la próxima descarga de tarifas"))), 20000));
            using (BDDataContext dc = new BDDataContext())
            {
                // Single proves that version 4, with prefix '011', was not stored, since the
                // configuration asks for '00'.
                TAR_VersionTarifaTiempo version = dc.TAR_VersionTarifaTiempos.Single();
                Assert.Equal(3, version.IDVersionRemota);
                // The FLOAT column is compared to three decimal places.
                Assert.Equal(0.05f, version.PrecioMinuto, 3);
                Assert.Equal(7, version.TAR_Operador.IDOperadorRemoto);
                Assert.Equal(new DateTime(2026, 1, 1), version.TAR_VersionTarifa.FechaAplicacion);
            }
            Assert.True(Programa.EnVentana(() => log.Rows.Cast<DataGridViewRow>().Any(f => (f.Cells[1].Value as string ?? "").Contains("Operador Siete"))));
        }
    }
}
