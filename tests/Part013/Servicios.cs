using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BD;
using Microsoft.Win32;
using PGNucleo;
using SqlServer;

namespace PAServidor.Tests.Part013
{
    /// <summary>
    /// Windows' service machinery as the tests of parts 013, 006 and 014 use it: Mono's registry in a test folder
    /// (MONO_REGISTRY_PATH), the sc stand-in on PATH, and a program folder holding PAServidor.exe (with the platform
    /// it needs and no services) and the watchdog FenlaRio.exe beside it. Set once for the test process; the tests
    /// that use it share the collection "Servicios de Windows" and run one after another.
    /// </summary>
    public static class Servicios
    {
        public const string Coleccion = "Servicios de Windows";

        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        public static string Carpeta { get; }

        /// <summary>The folder of PAServidor.exe and FenlaRio.exe.</summary>
        public static string Programa { get; }

        static Servicios()
        {
            Carpeta = Path.Combine(Bin, "ServiciosWindows");
            Programa = Path.Combine(Carpeta, "Programa");
            if (Directory.Exists(Carpeta))
                Directory.Delete(Carpeta, true);
            Directory.CreateDirectory(Programa);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Carpeta, "Registro"));
            Environment.SetEnvironmentVariable("PATH", Bin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            foreach (string fichero in new[] { "PAServidor.exe", "PAServidor.exe.config", "FenlaRio.exe", "BD.sql", "PGNucleo.dll",
                "SqlServer.dll", "Mono.Data.Sqlite.dll", "ComponentFactory.Krypton.Toolkit.dll" }
                .Concat(Directory.GetFiles(Bin, "System.*.dll").Select(Path.GetFileName))
                .Concat(typeof(PGServidor).Assembly.GetReferencedAssemblies().Select(a => a.Name + ".dll").Where(f => File.Exists(Path.Combine(Bin, f)))).Distinct())
                File.Copy(Path.Combine(Bin, fichero), Path.Combine(Programa, fichero), true);
        }

        public static string PAServidorExe => Path.Combine(Programa, "PAServidor.exe");

        /// <summary>Runs a program (a .exe under Mono) in the program folder and returns what it writes.</summary>
        public static string Ejecutar(string programa, string argumentos)
        {
            bool exe = programa.EndsWith(".exe");
            ProcessStartInfo inicio = new ProcessStartInfo(exe ? "mono" : programa,
                exe ? "\"" + Path.Combine(Bin, programa) + "\" " + argumentos : argumentos)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = Programa
            };
            using (Process p = Process.Start(inicio))
            {
                Task<string> salida = p.StandardOutput.ReadToEndAsync();
                p.WaitForExit(60000);
                return salida.Wait(5000) ? salida.Result : "";
            }
        }

        /// <summary>The processes whose command line holds every one of those texts.</summary>
        public static List<int> Procesos(params string[] textos)
        {
            List<int> r = new List<int>();
            foreach (string dir in Directory.GetDirectories("/proc"))
            {
                int pid;
                if (!int.TryParse(Path.GetFileName(dir), out pid) || pid == Process.GetCurrentProcess().Id)
                    continue;
                try
                {
                    string linea = File.ReadAllText(Path.Combine(dir, "cmdline")).Replace('\0', ' ');
                    if (linea.Length > 0 && textos.All(linea.Contains))
                        r.Add(pid);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
            return r;
        }

        public static bool Esperar(Func<bool> condicion, int ms)
        {
            for (int t = 0; t < ms; t += 200)
            {
                if (condicion())
                    return true;
                Thread.Sleep(200);
            }
            return condicion();
        }

        /// <summary>A value of HKLM\System\CurrentControlSet\Services\{servicio}[\subclave], or null.</summary>
        public static object Valor(string servicio, string nombre, string subclave = null)
        {
            string ruta = @"System\CurrentControlSet\Services\" + servicio + (subclave == null ? "" : @"\" + subclave);
            using (RegistryKey clave = Registry.LocalMachine.OpenSubKey(ruta))
                return clave?.GetValue(nombre);
        }

        /// <summary>Leaves no service of that name and no process of the program folder.</summary>
        public static void Quitar(string servicio)
        {
            Ejecutar("sc", "stop " + servicio);
            Ejecutar("sc", "delete " + servicio);
            foreach (int pid in Procesos(Programa))
            {
                try
                {
                    Process.GetProcessById(pid).Kill();
                }
                catch (Exception)
                {
                }
            }
            Esperar(() => Procesos(Programa).Count == 0, 5000);
        }

        /// <summary>Stores the server's settings (PGConfiguracionNucleo) in the program folder's database.</summary>
        public static void EscribirConfiguracionNucleo(PGConfiguracionNucleo configuracion)
        {
            using (ConexionSqlServer conexion = new ConexionSqlServer(Path.Combine(Programa, "PAServidor.db"), Path.Combine(Programa, "BD.sql")))
            using (DataContext dc = new DataContext(conexion))
            {
                Table<PGT_Servicio> servicios = dc.GetTable<PGT_Servicio>();
                PGT_Servicio fila = servicios.FirstOrDefault(x => x.ID == PGConfiguracionNucleo.IDConfiguracionNucleo);
                if (fila == null)
                {
                    fila = new PGT_Servicio { ID = PGConfiguracionNucleo.IDConfiguracionNucleo };
                    servicios.InsertOnSubmit(fila);
                }
                fila.Configuracion = configuracion.Serializar();
                dc.SubmitChanges();
            }
        }
    }
}
