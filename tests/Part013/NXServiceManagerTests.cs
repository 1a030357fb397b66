/*
 * Drives the service manager end to end: each test installs the service with NXServiceManager.exe
 * or NXServiceInstaller, starts and stops it with sc or the installer, and checks the registry
 * values through Servicios.Valor and the processes running PAServidorExe through
 * Servicios.Procesos. Every test begins with Instalar, which first removes any leftover service,
 * and ends in a finally block that removes it again, so one test's service never reaches the next.
 * The shared collection keeps these tests from running in parallel with the watchdog tests, which
 * use the same registry and processes.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace PAServidor.Tests.Part013
{
    /// <summary>
    /// NXServiceManager installs, runs, restarts and removes PAServidor as the service "PAServidor", on a registry in
    /// a test folder, with the sc stand-in as the service manager and mono-service as the service host.
    /// </summary>
    [Collection(Servicios.Coleccion)]
    public class NXServiceManagerTests
    {
        /// <summary>
        /// One fixed name for every test, used both as the install argument and as the registry key
        /// to read, which is why each test must remove it when done.
        /// </summary>
        private const string Servicio = "PAServidor";

        /// <summary>
        /// Expected start of ImagePath: the manager itself, not PAServidor.exe, is registered as
        /// the program the service runs.
        /// </summary>
        private static string Exe => Path.Combine(Servicios.Bin, "NXServiceManager.exe");

        private static void Instalar()
        {
            // Removing first means a service left behind by an earlier failed run can't make the
            // install find the name already taken.
            Servicios.Quitar(Servicio);
            // The program path is quoted so a folder with spaces still reaches the manager as a
            // single argument.
            Servicios.Ejecutar("NXServiceManager.exe", "install " + Servicio + " \"" + Servicios.PAServidorExe + "\"");
        }

        /// <summary>
        /// True while at least one process runs PAServidorExe, whoever started it.
        /// </summary>
        private static bool ProgramaEnMarcha() => Servicios.Procesos(Servicios.PAServidorExe).Count > 0;

        [Fact]
        public void Install_RegistraEsteProgramaConElNombreYElProgramaEnParameters()
        {
            try
            {
                Instalar();

                // ImagePath holds the manager followed by the service name, while the program to
                // run is kept apart in Parameters\Arguments (checked on the next line).
                Assert.Equal(Exe + " " + Servicio, Servicios.Valor(Servicio, "ImagePath"));
                Assert.Equal(Servicios.PAServidorExe, Servicios.Valor(Servicio, "Arguments", "Parameters"));
                Assert.Equal("Servicio de Qualeto: PAServidor.", Servicios.Valor(Servicio, "Description"));
                Assert.Equal(2, Servicios.Valor(Servicio, "Start"));
            }
            finally
            {
                Servicios.Quitar(Servicio);
            }
        }

        [Fact]
        public void ComoServicio_IniciaElProgramaDeParametersYAlDetenerseLoTermina()
        {
            try
            {
                Instalar();

                Servicios.Ejecutar("sc", "start " + Servicio);
                // Starting gets 30 s because the host must launch PAServidor first, while stopping
                // gets 10 s.
                Assert.True(Servicios.Esperar(ProgramaEnMarcha, 30000));

                Servicios.Ejecutar("sc", "stop " + Servicio);
                Assert.True(Servicios.Esperar(() => !ProgramaEnMarcha(), 10000));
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
                Instalar();
                Servicios.Ejecutar("sc", "start " + Servicio);
                Assert.True(Servicios.Esperar(ProgramaEnMarcha, 30000));

                // The asserts right after this call don't wait, so uninstall must have stopped the
                // program and deleted the key before it returns.
                Servicios.Ejecutar("NXServiceManager.exe", "uninstall " + Servicio);

                Assert.False(ProgramaEnMarcha());
                Assert.Null(Servicios.Valor(Servicio, "ImagePath"));
            }
            finally
            {
                Servicios.Quitar(Servicio);
            }
        }

        [Fact]
        public void Restart_DetieneEIniciaElServicio()
        {
            try
            {
                Instalar();
                Servicios.Ejecutar("sc", "start " + Servicio);
                Assert.True(Servicios.Esperar(ProgramaEnMarcha, 30000));
                // Single also checks that exactly one instance is running; its process id is kept
                // so the restart can be told apart from it.
                int antes = Servicios.Procesos(Servicios.PAServidorExe).Single();

                Servicios.Ejecutar("NXServiceManager.exe", "restart " + Servicio);

                // Waiting for a different id and then checking the old one is gone shows that
                // restart both stopped and started, and didn't just start a second copy.
                Assert.True(Servicios.Esperar(() => Servicios.Procesos(Servicios.PAServidorExe).Any(p => p != antes), 30000));
                Assert.DoesNotContain(antes, Servicios.Procesos(Servicios.PAServidorExe));
            }
            finally
            {
                Servicios.Quitar(Servicio);
            }
        }

        [Fact]
        public void Restart_ConElServicioDetenidoLoInicia()
        {
            try
            {
                Instalar();

                // Restart on a service that was never started must still start it, rather than
                // fail on the stop step.
                Servicios.Ejecutar("NXServiceManager.exe", "restart " + Servicio);

                Assert.True(Servicios.Esperar(ProgramaEnMarcha, 30000));
            }
            finally
            {
                Servicios.Quitar(Servicio);
            }
        }

        [Fact]
        public void LlamadasPublicas_InstalanInicianReinicianDetienenYDesinstalan()
        {
            // The same operations through the public API, with ExecutableCommand taking the place
            // of the install command's program argument.
            NXServiceInstaller instalador = new NXServiceInstaller { ServiceName = Servicio, ExecutableCommand = Servicios.PAServidorExe };
            try
            {
                Servicios.Quitar(Servicio);

                instalador.Install();
                Assert.True(instalador.IsServiceInstalled());
                // Install alone leaves the service stopped.
                Assert.False(instalador.IsServiceRunning());

                instalador.Start();
                // The service already counts as running here, but the program may still be
                // starting, hence the wait that follows.
                Assert.True(instalador.IsServiceRunning());
                Assert.True(Servicios.Esperar(ProgramaEnMarcha, 30000));
                int antes = Servicios.Procesos(Servicios.PAServidorExe).Single();

                instalador.RestartService();
                Assert.True(Servicios.Esperar(() => Servicios.Procesos(Servicios.PAServidorExe).Any(p => p != antes), 30000));

                instalador.Stop();
                Assert.False(instalador.IsServiceRunning());
                Assert.True(Servicios.Esperar(() => !ProgramaEnMarcha(), 10000));

                instalador.Uninstall();
                Assert.False(instalador.IsServiceInstalled());
            }
            finally
            {
                Servicios.Quitar(Servicio);
            }
        }
    }
}
