/*
 * Installs or removes a Windows service named by NombreServicio, driving the Service Control
 * Manager through the "sc" tool and reading its state through a ServiceController. Main sends
 * "install <path>" to Instalar and "uninstall" to Desinstalar, and does nothing for any other
 * argument or none. Both entry points set the shared static serviceController in a using block
 * before calling IsServiceInstalled, Start or Stop, which all read that field, so those helpers
 * belong inside that block. Installing over a present service stops it and starts it again without
 * running sc create.
 */
using System;
using System.ServiceProcess;
using System.Diagnostics;
using System.Reflection;
using System.Security.Principal;
using Microsoft.Win32;

namespace InstalarWatchdog
{
    class Program
    {
        /// <summary>
        /// Assigned by Instalar and Desinstalar; the status helpers below read it rather than
        /// taking a parameter.
        /// </summary>
        static ServiceController serviceController = null;
        static string NombreServicio = "PAServidorWatchdog";

        static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                if (args[0] == "install")
                {
                    // Expects the service executable path as the second argument.
                    Instalar(args[1]);
                }
                else if (args[0] == "uninstall")
                {
                    Desinstalar();
                }
            }
        }
        /// <summary>
        /// Runs a command and blocks until it exits; on Windows Vista and later the "runas" verb
        /// asks for elevation, which works only because UseShellExecute is true.
        /// </summary>
        private static void EjecutarProceso(string command, string arguments)
        {
            Process proceso = new Process();
            proceso.StartInfo = new ProcessStartInfo(command, arguments);
            // We need to force an elevated execution process
            if (Environment.OSVersion.Version.Major >= 6)
            {
                proceso.StartInfo.Verb = "runas";
            }
            proceso.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
            proceso.StartInfo.UseShellExecute = true;
            proceso.Start();
            proceso.WaitForExit();
        }
        static void InstalarServicio(string rutaEjecutable)
        {
            string RutaEjecutableActual = Assembly.GetExecutingAssembly().Location; // Raiz Instalador
            string CommandoSc = "sc";
            // Strips double quotes so the path sits inside one pair of quotes in binPath; a null
            // path becomes empty.
            string rutaSegura = (rutaEjecutable ?? "").Replace("\"", "");
            // sc needs a space after each "option=", which the string supplies; "start= auto"
            // makes the service start with Windows.
            EjecutarProceso(CommandoSc, "create \"" + NombreServicio + "\"  DisplayName= \"PAServidor - Wachdog de Qualeto\"  start= auto  binPath= \"" + rutaSegura + "\"");
            EjecutarProceso(CommandoSc, "description \"" + NombreServicio + "\" \"Servicio de Wachdog de Qualeto que comprueba que PAServidor funciona correctamente\" ");
        }

        static bool Instalar(string rutaEjecutable)
        {
            Console.WriteLine("Instalando watchdog de PAServidor");
            Console.WriteLine("Ruta de instalación: " + rutaEjecutable);
            try
            {
                // The controller is disposed at the end of this block while the field still refers
                // to it.
                using (serviceController = new ServiceController(NombreServicio))
                {
                    if (IsServiceInstalled())
                    {
                        Console.WriteLine("El servicio de Watchdog estaba instalado. Deteniendo");
                        // The service is only stopped here; the Start call below then runs for
                        // both branches, so reinstalling amounts to a restart.
                        Stop();
                    }
                    else
                    {
                        Console.WriteLine("Instalando el servicio");
                        InstalarServicio(rutaEjecutable);
                    }
                    Console.WriteLine("Servicio instalado. Iniciando el servicio de Watchdog");
                    Start();
                    Console.WriteLine("Instalación correcta.");
                    return true;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error en la instalación del watchdog: " + e.Message);
                return false;
            }

        }

        /// <summary>
        /// Stops the service, deletes it with sc, then opens
        /// HKLM\System\CurrentControlSet\Services\&lt;name&gt; writable and removes its Parameters
        /// subtree; any registry error is swallowed.
        /// </summary>
        static void DesinstalarServicio()
        {
            Stop();
            EjecutarProceso("sc", "delete \"" + NombreServicio + "\"");
            try
            {
                var system = Registry.LocalMachine.OpenSubKey("System");
                var currentControlSet = system.OpenSubKey("CurrentControlSet");
                var services = currentControlSet.OpenSubKey("Services");
                var claveServicio = services.OpenSubKey(NombreServicio, true);
                if (claveServicio != null)
                    claveServicio.DeleteSubKeyTree("Parameters");
            }
            catch (Exception)
            {
            }
        }

        static bool Desinstalar()
        {
            Console.WriteLine("Desinstalando watchdog de PAServidor");

            try
            {
                using (serviceController = new ServiceController(NombreServicio))
                {
                    if (!IsServiceInstalled())
                    {
                        Console.WriteLine("El servicio de Watchdog no estaba instalado.");
                        return true;
                    }

                    Console.WriteLine("Desinstalando el servicio de watchdog...");
                    DesinstalarServicio();
                    return true;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error en la desinstalación del watchdog: " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Polls once per second up to 30 times (about 30 seconds), calling Refresh so Status is
        /// queried again, and throws if the target status is never reached.
        /// </summary>
        static void WaitForStatusChange(ServiceController serviceController, ServiceControllerStatus newStatus)
        {
            for (int i = 0; serviceController.Status != newStatus && i < 30; i++)
            {
                System.Threading.Thread.Sleep(1000);
                serviceController.Refresh();
            }

            if (serviceController.Status != newStatus)
            {
                throw new Exception("Failed to change status of service. New status: " + newStatus);
            }
        }

        /// <summary>
        /// Reading Status throws when no service has this name, so any exception is taken to mean
        /// it is not installed.
        /// </summary>
        static bool IsServiceInstalled()
        {
            try
            {
                ServiceControllerStatus status = serviceController.Status;
            }
            catch
            {
                return false;
            }

            return true;
        }

        static bool IsServiceRunning()
        {
            if (!IsServiceInstalled())
            {
                return false;
            }

            return (serviceController.Status == ServiceControllerStatus.Running);
        }

        static void Start()
        {
            if (IsServiceRunning())
            {
                return;
            }

            // Issues the start request and returns without waiting for the service to reach
            // Running.
            EjecutarProceso("sc", "start " + NombreServicio);
        }

        static void Stop()
        {
            if (!IsServiceRunning())
            {
                return;
            }

            EjecutarProceso("sc", "stop " + NombreServicio);
            // Waits for Stopped only when the status still reads Running after sc stop; otherwise
            // it returns at once.
            if (serviceController.Status != ServiceControllerStatus.Running)
            {
                return;
            }

            WaitForStatusChange(serviceController, ServiceControllerStatus.Stopped);

        }
    }
}
