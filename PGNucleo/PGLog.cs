/*
 * Writes each entry as a millisecond timestamp, a level and the text, plus the exception's full
 * text when given, first to the console and then appended to the log file, both under one lock so
 * lines from different threads do not interleave.
 */
using System;
using System.IO;

namespace PGNucleo
{
    /// <summary>
    /// Server log: one line per entry in Log/PAServidor.log beside the program, also written to the console.
    /// </summary>
    public static class PGLog
    {
        private static readonly object _Bloqueo = new object();

        /// <summary>
        /// On by default; false drops only LogInfoDebug entries.
        /// </summary>
        public static bool Debug { get; set; } = true;

        public static void LogInfo(string texto) => Escribir("INFO", texto, null);

        public static void LogInfoDebug(string texto)
        {
            if (Debug) Escribir("DEBUG", texto, null);
        }

        public static void LogError(string texto) => Escribir("ERROR", texto, null);

        public static void LogError(string texto, Exception e) => Escribir("ERROR", texto, e);

        /// <summary>
        /// A null exception still logs an ERROR line, with empty text.
        /// </summary>
        public static void LogError(Exception e) => Escribir("ERROR", e?.Message, e);

        private static void Escribir(string tipo, string texto, Exception e)
        {
            string linea = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + tipo + " " + texto + (e != null ? " " + e : "");
            lock (_Bloqueo)
            {
                Console.WriteLine(linea);
                // A failing file write is swallowed so it does not throw into the caller; the
                // console line is already out.
                try
                {
                    string carpeta = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                    Directory.CreateDirectory(carpeta);
                    File.AppendAllText(Path.Combine(carpeta, "PAServidor.log"), linea + Environment.NewLine);
                }
                catch
                {
                }
            }
        }
    }
}
