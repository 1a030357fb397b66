// Stand-in for Windows' sc.exe and the service control manager behind it, which Mono lacks on Linux.
// A service is kept where Windows keeps it, the key HKLM\System\CurrentControlSet\Services\<name> of Mono's file
// registry (MONO_REGISTRY_PATH names its folder). "start" runs the service's ImagePath under mono-service; the
// service's state is mono-service's lock file <registry folder>/sc/<name>.lock (the host's pid): running while
// that process lives. "stop" sends it SIGTERM (mono-service then calls OnStop and ends). The failure actions are
// kept in the key; nothing acts on them. Commands: create, failure, description, start, stop, delete, query.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;

namespace Sc
{
    internal static class Program
    {
        private const string Servicios = @"System\CurrentControlSet\Services\";
        private const int NoExiste = 1060, YaExiste = 1073, YaIniciado = 1056, NoIniciado = 1062, SinRespuesta = 1053;

        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Uso: sc <create|failure|description|start|stop|delete|query> <servicio> [opción= valor]...");
                return 1;
            }
            string servicio = args[1];
            switch (args[0].ToLowerInvariant())
            {
                case "create": return Crear(servicio, Opciones(args));
                case "failure": return Fallo(servicio, Opciones(args));
                case "description": return Descripcion(servicio, args.Length > 2 ? args[2] : "");
                case "start": return Iniciar(servicio);
                case "stop": return Detener(servicio);
                case "delete": return Borrar(servicio);
                case "query": return Consultar(servicio);
                default:
                    Console.WriteLine("[SC] Orden desconocida: " + args[0]);
                    return 1;
            }
        }

        /// <summary>The "name= value" pairs after the service name (the value is the next argument).</summary>
        private static Dictionary<string, string> Opciones(string[] args)
        {
            Dictionary<string, string> r = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 2; i + 1 < args.Length; i += 2)
                r[args[i].TrimEnd('=')] = args[i + 1];
            return r;
        }

        private static RegistryKey Clave(string servicio, bool escritura = false)
        {
            return Registry.LocalMachine.OpenSubKey(Servicios + servicio, escritura);
        }

        private static int Error(string operacion, int codigo, string texto)
        {
            Console.WriteLine("[SC] {0} FAILED {1}:\n\n{2}", operacion, codigo, texto);
            return codigo;
        }

        private static int Crear(string servicio, Dictionary<string, string> opciones)
        {
            using (RegistryKey existente = Clave(servicio))
                if (existente != null)
                    return Error("CreateService", YaExiste, "The specified service already exists.");
            string inicio;
            opciones.TryGetValue("start", out inicio);
            int tipoInicio = Array.IndexOf(new[] { "boot", "system", "auto", "demand", "disabled" }, inicio ?? "demand");
            // Only ImagePath, Start and DisplayName are written; the Windows service control
            // manager also writes values such as Type, ErrorControl and ObjectName.
            using (RegistryKey clave = Registry.LocalMachine.CreateSubKey(Servicios + servicio))
            {
                clave.SetValue("ImagePath", opciones.ContainsKey("binPath") ? opciones["binPath"] : "", RegistryValueKind.ExpandString);
                clave.SetValue("Start", tipoInicio < 0 ? 3 : tipoInicio, RegistryValueKind.DWord);
                clave.SetValue("DisplayName", opciones.ContainsKey("DisplayName") ? opciones["DisplayName"] : servicio);
            }
            Console.WriteLine("[SC] CreateService SUCCESS");
            return 0;
        }

        private static int Fallo(string servicio, Dictionary<string, string> opciones)
        {
            using (RegistryKey clave = Clave(servicio, true))
            {
                if (clave == null)
                    return Error("OpenService", NoExiste, "The specified service does not exist as an installed service.");
                string valor;
                // Windows keeps the reset period and the actions together in one binary
                // FailureActions value; here reset is a separate DWORD and actions is the text as
                // typed.
                if (opciones.TryGetValue("reset", out valor))
                    clave.SetValue("FailureReset", int.Parse(valor), RegistryValueKind.DWord);
                if (opciones.TryGetValue("actions", out valor))
                    clave.SetValue("FailureActions", valor);
            }
            Console.WriteLine("[SC] ChangeServiceConfig2 SUCCESS");
            return 0;
        }

        private static int Descripcion(string servicio, string texto)
        {
            using (RegistryKey clave = Clave(servicio, true))
            {
                if (clave == null)
                    return Error("OpenService", NoExiste, "The specified service does not exist as an installed service.");
                clave.SetValue("Description", texto);
            }
            Console.WriteLine("[SC] ChangeServiceConfig2 SUCCESS");
            return 0;
        }

        private static string FicheroEstado(string servicio)
        {
            string registro = Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH");
            string carpeta = Path.Combine(string.IsNullOrEmpty(registro) ? Path.GetTempPath() : registro, "sc");
            Directory.CreateDirectory(carpeta);
            return Path.Combine(carpeta, servicio.ToLowerInvariant() + ".lock");
        }

        /// <summary>The pid of the service's host while it runs, else 0.</summary>
        private static int Proceso(string servicio)
        {
            int pid;
            string fichero = FicheroEstado(servicio);
            if (!File.Exists(fichero) || !int.TryParse(File.ReadAllText(fichero).Trim(), out pid))
                return 0;
            return Vive(pid) ? pid : 0;
        }

        private static bool Vive(int pid)
        {
            try
            {
                using (Process p = Process.GetProcessById(pid))
                    return !p.HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>ImagePath's program (quoted, or the first prefix that is a file) and its arguments.</summary>
        private static string[] Programa(string ruta)
        {
            ruta = Environment.ExpandEnvironmentVariables(ruta.Trim());
            if (ruta.StartsWith("\""))
            {
                int fin = ruta.IndexOf('"', 1);
                return new[] { ruta.Substring(1, fin - 1), ruta.Substring(fin + 1).Trim() };
            }
            for (int i = ruta.IndexOf(' '); i > 0; i = ruta.IndexOf(' ', i + 1))
                if (File.Exists(ruta.Substring(0, i)))
                    return new[] { ruta.Substring(0, i), ruta.Substring(i + 1).Trim() };
            return new[] { ruta, "" };
        }

        private static void Estado(string servicio, int pid)
        {
            Console.WriteLine("\nSERVICE_NAME: {0}\n        STATE              : {1}\n        PID                : {2}",
                servicio, pid != 0 ? "4  RUNNING" : "1  STOPPED", pid);
        }

        /// <summary>
        /// Windows refuses to start a service whose Start is disabled (4), but this never reads
        /// Start. It also waits up to about 10 s (100 × 100 ms) for the lock file and reports
        /// RUNNING, where sc.exe returns at once, usually with START_PENDING.
        /// </summary>
        private static int Iniciar(string servicio)
        {
            string[] programa;
            using (RegistryKey clave = Clave(servicio))
            {
                if (clave == null)
                    return Error("StartService", NoExiste, "The specified service does not exist as an installed service.");
                programa = Programa(Convert.ToString(clave.GetValue("ImagePath")));
            }
            if (Proceso(servicio) != 0)
                return Error("StartService", YaIniciado, "An instance of the service is already running.");
            string estado = FicheroEstado(servicio);
            File.Delete(estado);
            ProcessStartInfo inicio = new ProcessStartInfo("mono-service",
                string.Format("-l:{0} -d:{1} {2} {3}", estado, Path.GetDirectoryName(programa[0]), programa[0], programa[1]));
            inicio.UseShellExecute = false;
            using (Process host = Process.Start(inicio))
                host.WaitForExit();
            for (int i = 0; i < 100 && Proceso(servicio) == 0; i++)
                Thread.Sleep(100);
            int pid = Proceso(servicio);
            if (pid == 0)
                return Error("StartService", SinRespuesta, "The service did not respond to the start or control request in a timely fashion.");
            Estado(servicio, pid);
            return 0;
        }

        private static int Detener(string servicio)
        {
            int pid = Proceso(servicio);
            if (pid == 0)
            {
                using (RegistryKey clave = Clave(servicio))
                    return clave == null
                        ? Error("OpenService", NoExiste, "The specified service does not exist as an installed service.")
                        : Error("ControlService", NoIniciado, "The service has not been started.");
            }
            using (Process kill = Process.Start(new ProcessStartInfo("kill", pid.ToString()) { UseShellExecute = false }))
                kill.WaitForExit();
            for (int i = 0; i < 100 && Vive(pid); i++)
                Thread.Sleep(100);
            if (Vive(pid))
                return Error("ControlService", SinRespuesta, "The service did not respond to the start or control request in a timely fashion.");
            File.Delete(FicheroEstado(servicio));
            Estado(servicio, 0);
            return 0;
        }

        private static int Borrar(string servicio)
        {
            using (RegistryKey clave = Clave(servicio))
                if (clave == null)
                    return Error("OpenService", NoExiste, "The specified service does not exist as an installed service.");
            // The key goes at once even while the service runs; Windows only marks a running
            // service for deletion and removes it after it stops.
            Registry.LocalMachine.DeleteSubKeyTree(Servicios + servicio);
            Console.WriteLine("[SC] DeleteService SUCCESS");
            return 0;
        }

        private static int Consultar(string servicio)
        {
            using (RegistryKey clave = Clave(servicio))
                if (clave == null)
                    return Error("EnumQueryServicesStatus:OpenService", NoExiste, "The specified service does not exist as an installed service.");
            // sc.exe query prints no PID (queryex does) and shows more fields, such as TYPE and
            // WIN32_EXIT_CODE; here only the state and the PID are printed.
            Estado(servicio, Proceso(servicio));
            return 0;
        }
    }
}
