/*
 * Decides whether a newer console app is waiting in the Update folder, and pushes it to a nurse
 * console over adb. ActualizacionNecesaria compares the major.minor text in Update/version with
 * the version the caller passes in. ActualizaNuevaVersion then runs four adb.exe steps in order:
 * connect to the IP, install Update/Consola.apk on port 5555, start the app's main activity, and
 * disconnect. Each step blocks until its process exits. The steps share one ProcessStartInfo, so
 * each one overwrites the arguments of the one before.
 */
using System;


using System.Diagnostics;

using System.IO;

using System.Net;

using System.Threading;

using PGNucleo;

namespace Servicio_IntegracionConsola
{
    public static class ActualizarVersion
    {
        /// <summary>
        /// Only the first line of the file is read. Example: a line of 2.5 against a current 2.3
        /// gives true, against 3.0 gives false, and an equal version gives false. An empty first
        /// line gives false.
        /// </summary>
        public static bool ActualizacionNecesaria(int major, int minor)
        {
            using (StreamReader reader = new StreamReader(Path.Combine(".", "Update", "version")))
            {
                string linea = reader.ReadLine();
                reader.Close();

                if (string.IsNullOrEmpty(linea))
                    return false;

                int nMajor;
                int nMinor;

                try
                {
                    nMajor = int.Parse(linea.Split('.')[0]);
                    nMinor = int.Parse(linea.Split('.')[1]);
                }
                catch
                {
                    // A line that does not parse as two dot-separated integers, such as 7 with no
                    // dot, ends up here. 1000.1000 is then newer than any current version with a
                    // major up to 999, so the update is treated as needed.
                    nMinor = nMajor = 1000;
                }

                return nMajor > major || (nMajor == major && nMinor > minor);
            }
        }

        public static bool ActualizaNuevaVersion(string ip)
        {
            IPAddress direccion;
            // The parse is only a check: a host name or empty text returns false before any
            // process starts, and the original text is what goes into the adb arguments.
            if (string.IsNullOrEmpty(ip) || !IPAddress.TryParse(ip, out direccion))
                return false;

            ProcessStartInfo processInfo = new ProcessStartInfo();

            try
            {
                using (Process process = new Process())
                {
                    processInfo.WindowStyle = ProcessWindowStyle.Hidden;

                    processInfo.FileName = "adb.exe";
                    processInfo.Arguments = string.Format(" connect {0}", ip);

                    process.StartInfo = processInfo;
                    process.Start();
                    // WaitForExit(10) waits at most 10 milliseconds. The loop below then polls
                    // every 100 ms with no upper limit, so the step does not finish until adb
                    // ends.
                    process.WaitForExit(10);

                    while (!process.HasExited)
                    {
                        Thread.Sleep(100);
                    }
                }
            }
            catch (Exception ex)
            {
                PGLog.LogError(@"Error actualizando la aplicación en la consola de enfermera", ex);
                return false;
            }

            try
            {
                using (Process process = new Process())
                {
                    processInfo.WindowStyle = ProcessWindowStyle.Hidden;

                    processInfo.FileName = "adb.exe";
                    // -s picks the device at ip:5555, the port adb connect uses when none is
                    // given, and install -r replaces the installed app while keeping its data.
                    processInfo.Arguments = string.Format(" -s {0}:5555 install -r {1}", ip, Path.Combine(".", "Update", "Consola.apk"));

                    process.StartInfo = processInfo;
                    process.Start();
                    process.WaitForExit(10);

                    while (!process.HasExited)
                    {
                        Thread.Sleep(100);
                    }
                }
            }
            catch (Exception ex)
            {
                PGLog.LogError(@"Error actualizando la aplicación en la consola de enfermera", ex);
                return false;
            }

            try
            {
                using (Process process = new Process())
                {
                    processInfo.WindowStyle = ProcessWindowStyle.Hidden;

                    processInfo.FileName = "adb.exe";
                    processInfo.Arguments = string.Format(" -s {0}:5555 shell am start -n \"es.fenbenia.qualeto/es.fenbenia.qualeto.MainActivity\" -a android.intent.action.MAIN -c android.intent.category.LAUNCHER", ip);

                    process.StartInfo = processInfo;
                    process.Start();
                    process.WaitForExit(10);

                    while (!process.HasExited)
                    {
                        Thread.Sleep(100);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure to start the app is only logged. Unlike the other steps, the method
                // still goes on to disconnect and can return true.
                PGLog.LogError(@"Error actualizando la aplicación en la consola de enfermera", ex);
            }

            try
            {
                using (Process process = new Process())
                {
                    processInfo.WindowStyle = ProcessWindowStyle.Hidden;

                    processInfo.FileName = "adb.exe";
                    processInfo.Arguments = string.Format(" disconnect");

                    process.StartInfo = processInfo;
                    process.Start();
                    process.WaitForExit(10);

                    while (!process.HasExited)
                    {
                        Thread.Sleep(100);
                    }
                }

                // true means the disconnect step ran; the exit codes of the adb runs are never
                // read.
                return true;
            }
            catch (Exception ex)
            {
                PGLog.LogError(@"Error actualizando la aplicación en la consola de enfermera", ex);
                return false;
            }

        }
    }
}
