/*
 * Runs a private MariaDB server for the tests. The constructor creates a data folder, starts the
 * server on loopback and runs the setup script; Ejecutar sends more SQL, and Dispose kills the
 * server and deletes its folder. Every external program goes through Correr, which fails the test
 * on a non-zero exit code.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using Xunit;

namespace PAServidor.Tests
{
    /// <summary>Debian's MariaDB on 127.0.0.1:<c>puerto</c> in a fresh data folder (Path.GetTempPath()/<c>carpeta</c>-guid),
    /// the script run on it as root; Dispose stops it and removes the folder.</summary>
    public class ServidorMariaDB : IDisposable
    {
        public readonly string Carpeta;
        private readonly Process _Servidor;

        public ServidorMariaDB(int puerto, string carpeta, string script)
        {
            // A GUID in the folder name lets several servers, or leftovers from earlier runs, sit
            // side by side.
            Carpeta = Path.Combine(Path.GetTempPath(), carpeta + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Carpeta);
            // Initialises the data folder, which must be done before the server can start on it.
            Correr("mariadb-install-db", $"--no-defaults --datadir={Carpeta}/datos --user=root --auth-root-authentication-method=normal --skip-test-db", null);
            // --no-defaults ignores any option files on the machine. The socket is kept inside the
            // folder, so Ejecutar can reach the server as root.
            _Servidor = Process.Start(new ProcessStartInfo("mariadbd", $"--no-defaults --datadir={Carpeta}/datos --bind-address=127.0.0.1 --port={puerto} --socket={Carpeta}/sock --user=root --log-error={Carpeta}/error.log")
                { UseShellExecute = false });
            // Readiness is checked by opening TCP connections, polled for up to 30 seconds, before
            // the script runs.
            Assert.True(Programa.Esperar(() => { try { using (new TcpClient("127.0.0.1", puerto)) return true; } catch (SocketException) { return false; } }, 30000));
            Ejecutar(script);
        }

        /// <summary>Runs an SQL script as root through the server's socket.</summary>
        public void Ejecutar(string script) => Correr("mariadb", $"--no-defaults -S {Carpeta}/sock -uroot", script);

        private static void Correr(string programa, string argumentos, string entrada)
        {
            using (Process p = Process.Start(new ProcessStartInfo(programa, argumentos) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true }))
            {
                if (entrada != null)
                    p.StandardInput.Write(entrada);
                // Standard input is closed even when nothing was written, so the client sees the
                // end of its input and exits.
                p.StandardInput.Close();
                // Output is read to the end before waiting, so a full pipe cannot stall the child
                // process.
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
            }
        }

        public void Dispose()
        {
            // The server is killed rather than shut down, and it is waited for before its folder
            // is deleted.
            _Servidor.Kill();
            _Servidor.WaitForExit();
            Directory.Delete(Carpeta, true);
        }
    }
}
