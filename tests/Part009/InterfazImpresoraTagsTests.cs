using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using InterfazImpresoraTags;
using Xunit;

namespace PAServidor.Tests.Part009
{
    /// <summary>
    /// Servidor FTP local (python3-pyftpdlib de Debian) en 127.0.0.1:21, el puerto que usa
    /// FtpClient(host), en lugar del de la impresora.
    /// </summary>
    public class ServidorFtpLocal : IDisposable
    {
        /// <summary>
        /// The same credentials are given to the server's command line and to the printer interface
        /// in the test constructor, so the login succeeds.
        /// </summary>
        public const string Usuario = "ftpprint";
        public const string Clave = "clave009";
        public readonly string Directorio;
        private readonly Process _Proceso;

        public ServidorFtpLocal()
        {
            // A new directory per fixture keeps files from earlier runs out of the comparison.
            Directorio = Path.Combine(Path.GetTempPath(), "ftp009_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Directorio);
            _Proceso = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                "-m pyftpdlib -i 127.0.0.1 -p 21 -w -u " + Usuario + " -P " + Clave + " -d " + Directorio)
            { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            // The redirected output and error are drained asynchronously, so a full pipe cannot
            // stall the child process.
            _Proceso.BeginErrorReadLine();
            _Proceso.BeginOutputReadLine();

            // Startup is polled every 100 ms for at most 10 seconds.
            DateTime limite = DateTime.Now.AddSeconds(10);
            while (true)
            {
                // The first successful connection ends the constructor; the connection is closed
                // at once.
                try { using (new TcpClient("127.0.0.1", 21)) return; }
                catch (SocketException)
                {
                    // An exited process means the server failed to start, for example when port 21
                    // cannot be bound, so there is no point waiting out the deadline.
                    if (_Proceso.HasExited || DateTime.Now > limite)
                        throw new InvalidOperationException("No arranca el servidor FTP en 127.0.0.1:21");
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Throws if nothing has been uploaded yet.
        /// </summary>
        public string LeerTags()
        {
            return File.ReadAllText(Path.Combine(Directorio, "tags.txt"));
        }

        public void Dispose()
        {
            // The process may already have exited if it failed; `Kill` is only called on a running
            // one.
            if (!_Proceso.HasExited) _Proceso.Kill();
            _Proceso.WaitForExit(5000);
            // Recursive, so uploaded files go with the directory.
            Directory.Delete(Directorio, true);
        }
    }

    /// <summary>
    /// One server serves every test in the class; tests share its directory, so each must fully
    /// overwrite tags.txt.
    /// </summary>
    public class InterfazImpresoraTagsTests : IClassFixture<ServidorFtpLocal>
    {
        /// <summary>
        /// The expected files use the platform newline between lines and after the last one.
        /// </summary>
        private static readonly string NL = Environment.NewLine;
        /// <summary>
        /// The fixed lines every uploaded tags file begins with, before the label text lines.
        /// </summary>
        private static readonly string Cabecera = "m m" + NL + "J" + NL + "H 80" + NL + "S l1;0,0,23,25,84" + NL + "O R" + NL;
        private readonly ServidorFtpLocal _Servidor;
        private readonly InterfazImpresoraTags.InterfazImpresoraTags _Impresora;

        public InterfazImpresoraTagsTests(ServidorFtpLocal servidor)
        {
            _Servidor = servidor;
            _Impresora = new InterfazImpresoraTags.InterfazImpresoraTags("127.0.0.1", ServidorFtpLocal.Usuario, ServidorFtpLocal.Clave);
        }

        [Fact]
        public void ImprimirEtiquetasNombre_SubeTagsEnMayusculasYUtf8()
        {
            // The name goes to row 10 and the surnames to row 18, both upper-cased with their
            // accents kept; "A 2" carries the copy count.
            _Impresora.ImprimirEtiquetasNombre("Ana", "García López", 2);

            Assert.Equal(Cabecera + "T 5,10,0,596,5;ANA" + NL + "T 5,18,0,596,4;GARCÍA LÓPEZ" + NL + "A 2" + NL,
                _Servidor.LeerTags());
        }

        [Fact]
        public void ImprimirEtiquetasPlaza_SubeTagsYUnaSegundaLlamadaLoSustituye()
        {
            // This first upload is longer and uses 9 copies; the assertion shows none of it
            // survives the second call, so the upload replaces the file.
            _Impresora.ImprimirEtiquetasNombre("Nombre de una etiqueta anterior larga", "Apellidos", 9);
            _Impresora.ImprimirEtiquetasPlaza("b-12", 3);

            // The place text is upper-cased ("b-12" to "B-12") and placed on row 15.
            Assert.Equal(Cabecera + "T 5,15,0,596,5;B-12" + NL + "A 3" + NL, _Servidor.LeerTags());
        }

        [Fact]
        public void ImprimirEtiquetasNombreYPlaza_SubeTresLineasEnFilas10_15_20()
        {
            _Impresora.ImprimirEtiquetasNombreYPlaza("Luis", "Pérez", "Mesa 4", 1);

            Assert.Equal(Cabecera + "T 5,10,0,596,4;LUIS" + NL + "T 5,15,0,596,4;PÉREZ" + NL + "T 5,20,0,596,4;MESA 4" + NL + "A 1" + NL,
                _Servidor.LeerTags());
        }

        [Fact]
        public void PrevisualizacionEtiqueta_CortaLineasA33Y26Caracteres()
        {
            // 40 characters, 30 'x' followed by "abcdefghij", longer than both cut lengths.
            string largo = new string('x', 30) + "abcdefghij";

            // A name label shows the first text cut to 26 characters at 18px and the second cut to
            // 33 at 15px; the null place is not used.
            Assert.Equal("<html><body><pre style=\"font-family:'Consolas';font-size:18px\">" + largo.Substring(0, 26) + "</pre>"
                + "<pre style=\"font-family:'Consolas';font-size:15px\">" + largo.Substring(0, 33) + "</pre></body></html>",
                UtilesPrevisualizacion.PrevisualizacionEtiqueta(TipoEtiqueta.Nombre, largo, largo, null));
            // A name-and-place label puts all three texts in one 15px block, and only the place,
            // at 33 characters, needs cutting.
            Assert.Equal("<html><body><pre style=\"font-family:'Consolas';font-size:15px\">Ana" + NL + "Ruiz" + NL + largo.Substring(0, 33) + "</pre></body></html>",
                UtilesPrevisualizacion.PrevisualizacionEtiqueta(TipoEtiqueta.NombrePlaza, "Ana", "Ruiz", largo));
            // A place-only label shows the place cut to 26 characters in an 18px paragraph after a
            // line break; the null names are not used.
            Assert.Equal("<html><body><br><p style=\"font-family:'Consolas';font-size:18px\">" + largo.Substring(0, 26) + "</p></body></html>",
                UtilesPrevisualizacion.PrevisualizacionEtiqueta(TipoEtiqueta.Plaza, null, null, largo));
        }
    }
}
