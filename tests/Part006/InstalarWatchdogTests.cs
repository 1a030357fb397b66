/*
 * Runs InstalarWatchdog.exe with install and uninstall through the Servicios helpers. It checks
 * the service's registry values and whether FenlaRio.exe is running under mono-service. Each test
 * removes the service before starting and again in finally, so neither an earlier run nor a failed
 * assertion leaves it installed. The shared collection keeps these tests from running in parallel
 * with others that use the same helpers.
 */
using System.IO;
using PAServidor.Tests.Part013;
using Xunit;

namespace PAServidor.Tests.Part006
{
    /// <summary>
    /// InstalarWatchdog installs and removes the service PAServidorWatchdog (the watchdog FenlaRio.exe beside
    /// PAServidor.exe) through the sc stand-in, on a registry in a test folder.
    /// </summary>
    [Collection(Servicios.Coleccion)]
    public class InstalarWatchdogTests
    {
        private const string Servicio = "PAServidorWatchdog";

        /// <summary>
        /// The same full path is passed to the installer and used to find the running process.
        /// </summary>
        private static string Watchdog => Path.Combine(Servicios.Programa, "FenlaRio.exe");

        /// <summary>
        /// The service counts as running when some mono-service process is found with this path.
        /// </summary>
        private static bool WatchdogEnMarcha() => Servicios.Procesos("mono-service", Watchdog).Count > 0;

        [Fact]
        public void Install_CreaElServicioYLoInicia()
        {
            try
            {
                Servicios.Quitar(Servicio);

                // The path is quoted so a folder containing spaces stays a single argument.
                string salida = Servicios.Ejecutar("InstalarWatchdog.exe", "install \"" + Watchdog + "\"");

                Assert.Contains("Instalación correcta.", salida);
                Assert.Equal(Watchdog, Servicios.Valor(Servicio, "ImagePath"));
                Assert.Equal("PAServidor - Wachdog de Qualeto", Servicios.Valor(Servicio, "DisplayName"));
                Assert.Contains("comprueba que PAServidor funciona", (string)Servicios.Valor(Servicio, "Description"));
                // Install must also start the service, not only register it.
                Assert.True(WatchdogEnMarcha());
            }
            finally
            {
                Servicios.Quitar(Servicio);
            }
        }

        [Fact]
        public void Uninstall_DetieneElServicioYLoBorra()
        {
            try
            {
                Servicios.Quitar(Servicio);
                Servicios.Ejecutar("InstalarWatchdog.exe", "install \"" + Watchdog + "\"");
                Assert.True(WatchdogEnMarcha());

                string salida = Servicios.Ejecutar("InstalarWatchdog.exe", "uninstall");

                Assert.Contains("Desinstalando el servicio de watchdog...", salida);
                Assert.False(WatchdogEnMarcha());
                // A null ImagePath shows the service's registry entry was removed, not only its
                // process stopped.
                Assert.Null(Servicios.Valor(Servicio, "ImagePath"));
            }
            finally
            {
                Servicios.Quitar(Servicio);
            }
        }
    }
}
