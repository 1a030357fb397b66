/*
 * Keeps a named application running. Each call of MetodoPeriodico looks for a process whose name
 * starts with NombreAplicacion, and once it has been missing for NumSegundosParo seconds, it
 * restarts it. The restart goes either through sc, when a service of that name exists, or by
 * launching an executable beside this assembly. The stop time, restart times and last mail time
 * live in private fields across calls, so the same Watchdog instance must be reused from tick to
 * tick. Restarts are collected into a notification mail built from PGConfiguracionNucleo settings
 * and sent at most once per _MinMinutosEnvioCorreo minutes. Events are logged to the console and
 * to Log/Watchdog.log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceProcess;

namespace FenlaRio
{
    internal class Watchdog
    {
        public int NumSegundosParo { get; set; }
        public string NombreAplicacion { get; set; }

        private DateTime _UltimaComprobacion;
        /// <summary>
        /// Null while the process is running or right after a restart; otherwise holds the UTC time
        /// the process was first seen missing.
        /// </summary>
        private DateTime? _UltimaParada;
        /// <summary>
        /// UTC restart times gathered since the last mail attempt, cleared only when a mail is
        /// attempted.
        /// </summary>
        private List<DateTime> _UltimosReinicios;
        /// <summary>
        /// UTC time of the last mail attempt, null until the first one; together with
        /// _MinMinutosEnvioCorreo it gates EnviarCorreo.
        /// </summary>
        private DateTime? _UltimoEnvioCorreo;
        private int _MinMinutosEnvioCorreo = 60;

        /// <summary>
        /// Defaults to watching PAServidor with a 20-second delay. IncluirLog already catches its
        /// own file errors, so this catch only sees failures from its formatting or console output.
        /// </summary>
        public Watchdog()
        {
            NombreAplicacion = "PAServidor";
            _UltimaParada = null;
            NumSegundosParo = 20;
            _UltimosReinicios = new List<DateTime>();
            try
            {
                IncluirLog("Se inicia aplicacion WATCHDOG");
            }
            catch (Exception ex)
            {
                String registro = String.Format("{0} {1}", DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss"), ex.Message);
                Console.WriteLine(registro);
            }
        }
        /// <summary>
        /// Returns true when any process name starts with NombreAplicacion, so PAServidor also
        /// matches PAServidorX. If listing processes throws, it also returns true, so that tick is
        /// treated as running and does not lead to a restart.
        /// </summary>
        public bool ComprobarByNombreEjecutable()
        {
            bool EncontradoProceso = false;
            try
            {
                _UltimaComprobacion = DateTime.UtcNow;
                Process[] procesos = Process.GetProcesses();
                foreach (Process proceso in procesos)
                {
                    // Under Mono the name is read only now, and a process that has ended since the
                    // list was taken throws: it is skipped.
                    string nombre;
                    try { nombre = proceso.ProcessName; }
                    catch (InvalidOperationException) { continue; }
                    if (nombre.StartsWith(NombreAplicacion))
                    {
                        EncontradoProceso = true;
                        break;
                    }
                }
                return EncontradoProceso;
            }
            catch (Exception ex)
            {
                IncluirLog(ex.Message);
                return true;
            }
        }
        /// <summary>
        /// The start method is chosen by whether NombreAplicacion exists as an installed service;
        /// the initial true is always overwritten.
        /// </summary>
        public bool Ejecutar()
        {
            bool JobDone = true;

            if (EsServicio())
            {
                JobDone = EjecutarServicio();
            }
            else
            {
                JobDone = EjecutarAplicacion();
            }

            return JobDone;
        }

        /// <summary>
        /// Called on each tick; the first tick without the process only records the stop time, and
        /// the restart happens on a later tick once the delay has passed. With 20 seconds and a
        /// 5-second tick, the restart comes on the fifth miss. Each restart is noted for the mail that EnviarCorreo
        /// sends at most once per _MinMinutosEnvioCorreo.
        /// </summary>
        public void MetodoPeriodico()
        {
            bool solicitarEjecutar = !ComprobarByNombreEjecutable();

            if (!solicitarEjecutar)
            {
                // A stored stop time means the process was missing on an earlier tick and came
                // back by itself before the delay ran out, and only then is its return logged.
                if (_UltimaParada.HasValue)
                {
                    IncluirLog(String.Format("La aplicación {0} se ha iniciado.", NombreAplicacion));
                }
                _UltimaParada = null;
            }
            else
            {
                if (!_UltimaParada.HasValue)
                {
                    _UltimaParada = DateTime.UtcNow;
                    IncluirLog(String.Format("La aplicación {0} está parada.", NombreAplicacion));
                    IncluirLog(String.Format("Se reiniciara en {0} segundos.", NumSegundosParo));
                }
                else
                {
                    // Elapsed time is measured from the first miss. With NumSegundosParo 20 and
                    // the first miss at t=0, a tick at t=15 waits and a tick at t=21 restarts.
                    if ((DateTime.UtcNow - _UltimaParada.Value).TotalSeconds >= NumSegundosParo)
                    {
                        IncluirLog(String.Format("La aplicación {0} se va a reiniciar", NombreAplicacion));
                        // Clearing before Ejecutar makes the next miss start a fresh delay whether
                        // or not the start works. The restart is recorded even when Ejecutar
                        // returns false.
                        _UltimaParada = null;
                        Ejecutar();
                        _UltimosReinicios.Add(DateTime.UtcNow);
                    }
                }
            }
            // Runs on every tick; EnviarCorreo returns at once when there is nothing to report or
            // the interval has not passed.
            EnviarCorreo();
        }
        /// <summary>
        /// Runs "sc start NombreAplicacion" through the shell. UseShellExecute must be true for the
        /// runas verb, which is added on OS major version 6 or higher to request elevation. Success
        /// only means the sc process launched, not that the service itself started.
        /// </summary>
        private bool EjecutarServicio()
        {
            bool JobDone = false;
            try
            {
                Process Proceso = new Process();
                Proceso.StartInfo = new ProcessStartInfo("sc", "start " + NombreAplicacion);
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    Proceso.StartInfo.Verb = "runas";
                }
                Proceso.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                Proceso.StartInfo.UseShellExecute = true;
                JobDone = Proceso.Start();

                if (JobDone)
                {
                    IncluirLog(String.Format("El servicio {0} se ha iniciado correctamente", NombreAplicacion));
                }
                else
                {
                    IncluirLog(String.Format("ERROR iniciando el servicio {0}", NombreAplicacion));
                }

            }
            catch (Exception ex)
            {
                IncluirLog(String.Format("EXCEPCION en EjecutarServicio"));
                IncluirLog(ex.Message);
            }
            return JobDone;
        }
        /// <summary>
        /// Looks for NombreAplicacion plus .exe in the directory of the executing assembly, not the
        /// working directory. For example, with the assembly in C:\App, PAServidor starts
        /// C:\App\PAServidor.exe. A null from Process.Start counts as failure.
        /// </summary>
        public bool EjecutarAplicacion()
        {
            bool JobDone = false;

            try
            {
                string NombreApp;
                string Ruta;

                NombreApp = Assembly.GetExecutingAssembly().Location;
                Ruta = Path.GetDirectoryName(NombreApp);

                NombreApp = Path.Combine(Ruta, NombreAplicacion + ".exe");

                IncluirLog("Se va a ejecutar la aplicacion " + NombreApp);
                Process proceso = Process.Start(NombreApp);

                JobDone = (proceso != null);

                if (JobDone)
                {
                    IncluirLog(String.Format("La aplicacion {0} se ha iniciado correctamente", NombreAplicacion));
                }
                else
                {
                    IncluirLog(String.Format("ERROR iniciando la aplicacion {0}", NombreAplicacion));
                }
            }
            catch (Exception ex)
            {
                IncluirLog(String.Format("EXCEPCION en EjecutarAplicacion"));
                IncluirLog(ex.Message);
            }
            return JobDone;

        }

        /// <summary>
        /// Reading Status succeeds only for an existing service. InvalidOperationException, raised
        /// when no such service exists, means not a service, and any other error is logged and also
        /// treated as not a service.
        /// </summary>
        bool EsServicio()
        {
            ServiceController Sc = new ServiceController(NombreAplicacion);

            try
            {
                var resultado = Sc.Status;
            }
            catch (System.InvalidOperationException)
            {
                return false;
            }
            catch (Exception ex)
            {
                IncluirLog("EXCEPCION en EsServicio");
                IncluirLog(ex.Message);
                return false;
            }

            return true;
        }
        /// <summary>
        /// The timestamped line goes to the console first, then is appended to Log/Watchdog.log
        /// under the current working directory. The Log folder is not created here, so when it is
        /// missing only a console message results. Log timestamps use local time, while the restart
        /// times in mails are UTC.
        /// </summary>
        void IncluirLog(string informacion)
        {
            string registro = String.Format("{0} {1}", DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss"), informacion);
            Console.WriteLine(registro);
            StreamWriter log;
            try
            {
                log = new StreamWriter(Path.Combine(".", "Log", "Watchdog.log"), true);
                log.WriteLine(registro);
                log.Flush();
                log.Close();
                log.Dispose();
            }
            catch (Exception ex)
            {
                registro = String.Format("{0} {1}", DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss"), ex.Message);
                Console.WriteLine(registro);
            }
        }
        /// <summary>
        /// Returns 1 when a mail was attempted and 0 when skipped, either because there is nothing
        /// to report or because fewer than _MinMinutosEnvioCorreo minutes have passed since the
        /// last attempt. The result of envio.Send is not checked, so a failed send still clears the
        /// list and restarts the interval.
        /// </summary>
        int EnviarCorreo()
        {
            int EnviadoCorreoLocal = 1;

            if (_UltimosReinicios == null)
            {
                return 0;
            }
            if (_UltimosReinicios.Count == 0)
            {
                return 0;
            }
            if (_UltimoEnvioCorreo.HasValue)
            {
                double totalMinutos = (DateTime.UtcNow - _UltimoEnvioCorreo.Value).TotalMinutes;
                if (totalMinutos < this._MinMinutosEnvioCorreo)
                {
                    return 0;
                }
            }

            string asunto, cuerpo;

            // DeBD is called for each mail, and if it throws, the exception leaves MetodoPeriodico
            // because nothing on this path catches it.
            PGNucleo.PGConfiguracionNucleo config = PGNucleo.PGConfiguracionNucleo.DeBD();
            asunto = String.Format("Reinicio del Servidor en {0}", config.NombreCentro);
            // One or two restarts list each time; three or more give the count with the first and
            // last. For example, restarts at t1, t2 and t3 report 3 with t1 and t3.
            if (_UltimosReinicios.Count == 1)
            {
                cuerpo = String.Format("En {0}, el servidor de QUALETO se ha reiniciado a las {1} (Hora UTC)", config.NombreCentro, _UltimosReinicios[0]);
            }
            else if (_UltimosReinicios.Count == 2)
            {
                cuerpo = String.Format("En {0}, el servidor de QUALETO se ha reiniciado a las {1} y a las {2} (Hora UTC)", config.NombreCentro, _UltimosReinicios[0], _UltimosReinicios[1]);
            }
            else
            {
                cuerpo = String.Format("En {0}, el servidor de QUALETO se ha reiniciado {3}. La primera a las {1} y la última a las {2} (Hora UTC)",
                    config.NombreCentro, _UltimosReinicios.First(), _UltimosReinicios.Last(), _UltimosReinicios.Count);
            }
            // Origen is not set here, so the sender is EnviarCorreo's built-in default, and any
            // empty configured value also falls back to its default there.
            EnviarCorreo envio = new EnviarCorreo();
            envio.Servidor = config.ServidorSMTP;
            envio.Puerto = config.PuertoServidorSMTP;
            envio.Usuario = config.UsuarioEmailOrigen;
            envio.Password = config.PasswordEmailOrigen;
            envio.Destino = config.EmailNotificacionErrorServidorDestino;
            envio.Send(asunto, cuerpo);
            _UltimosReinicios.Clear();
            _UltimoEnvioCorreo = DateTime.UtcNow;
            return EnviadoCorreoLocal;
        }

    }
}
