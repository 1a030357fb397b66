/*
 * Tests the watchdog FenlaRio.exe in two ways: installed as a service with InstalarWatchdog.exe
 * while a PAServidor process is killed under it, and run directly with mono against a mail server
 * played by the test. Both tests first write the core configuration through
 * Servicios.EscribirConfiguracionNucleo, because that is where the watchdog reads its SMTP server,
 * port and addresses. In the restart test the SMTP port is one that nothing listens on, so only
 * the restart is measured. In the mail test the listener's own port is written, and RecibirCorreo
 * plays one SMTP conversation to capture what the watchdog sends.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PAServidor.Tests.Part013;
using PGNucleo;
using Xunit;

namespace PAServidor.Tests.Part014
{
    /// <summary>
    /// The watchdog FenlaRio.exe beside PAServidor.exe: after 20 s without a process named PAServidor… it starts
    /// PAServidor.exe again and mails the restart through the server's mail settings (a peer on 127.0.0.1 here).
    /// </summary>
    [Collection(Servicios.Coleccion)]
    public class WatchdogTests
    {
        /// <summary>
        /// The watchdog's service name, removed before and after each test so an installed watchdog
        /// can't outlive the test.
        /// </summary>
        private const string Servicio = "PAServidorWatchdog";

        private static string Watchdog => Path.Combine(Servicios.Programa, "FenlaRio.exe");

        /// <summary>
        /// Port 0 makes the system pick a free port; the listener is stopped at once, so the port
        /// is free but nothing listens on it.
        /// </summary>
        private static int PuertoLibre()
        {
            TcpListener escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            int puerto = ((IPEndPoint)escucha.LocalEndpoint).Port;
            escucha.Stop();
            return puerto;
        }

        /// <summary>
        /// PAServidor.exe run as a process named PAServidor (under Mono a program's process is named after the
        /// runtime, so the runtime runs it from a copy named PAServidor).
        /// </summary>
        private static Process IniciarPAServidorConNombre()
        {
            // The copy is made only when it is missing, so later runs reuse it.
            string runtime = Path.Combine(Servicios.Programa, "PAServidor");
            if (!File.Exists(runtime))
            {
                File.Copy(Process.GetCurrentProcess().MainModule.FileName, runtime);
                // Marks the copy executable so Process.Start can run it directly.
                Servicios.Ejecutar("chmod", "+x \"" + runtime + "\"");
            }
            // Runs from the program folder, the same working folder the watchdog gets in the mail
            // test.
            return Process.Start(new ProcessStartInfo(runtime, "\"" + Servicios.PAServidorExe + "\"")
            {
                UseShellExecute = false,
                WorkingDirectory = Servicios.Programa
            });
        }

        [Fact]
        public void Tick_PAServidorParado20sSeIniciaDeNuevo()
        {
            try
            {
                Servicios.Quitar(Servicio);
                // A free port with no listener, so any mail the watchdog tries to send finds no
                // server.
                Servicios.EscribirConfiguracionNucleo(new PGConfiguracionNucleo { ServidorSMTP = "127.0.0.1", PuertoServidorSMTP = PuertoLibre() });
                int parado;
                using (Process paServidor = IniciarPAServidorConNombre())
                {
                    // The id is read before the Process is disposed, so the wait below can tell a
                    // restarted PAServidor from this one.
                    parado = paServidor.Id;
                    Servicios.Ejecutar("InstalarWatchdog.exe", "install \"" + Watchdog + "\"");
                    // Exactly one mono-service process hosts the watchdog, which shows the
                    // installer also started it.
                    Assert.Single(Servicios.Procesos("mono-service", Watchdog));
                    // More than a tick with PAServidor seen running: the countdown starts only once it stops.
                    Thread.Sleep(6000);
                    paServidor.Kill();
                }
                // Timing starts after the kill, so the elapsed time below counts from when
                // PAServidor stopped.
                Stopwatch reloj = Stopwatch.StartNew();

                // Waits for a PAServidor process whose id differs from the killed one.
                Assert.True(Servicios.Esperar(() => Servicios.Procesos(Servicios.PAServidorExe).Any(p => p != parado), 45000));
                // Not before 19 s, one second under the 20 s threshold as slack, and not after the
                // 45 s the wait allows.
                Assert.InRange(reloj.Elapsed.TotalSeconds, 19, 45);
            }
            finally
            {
                Servicios.Quitar(Servicio);
            }
        }

        [Fact]
        public void Correo_AvisaDelReinicioConLaConfiguracionDelNucleo()
        {
            // This listener is the mail server; its system-chosen port goes into the
            // configuration.
            TcpListener smtp = new TcpListener(IPAddress.Loopback, 0);
            smtp.Start();
            try
            {
                Servicios.Quitar(Servicio);
                Servicios.EscribirConfiguracionNucleo(new PGConfiguracionNucleo
                {
                    NombreCentro = "Residencia Prueba",
                    ServidorSMTP = "127.0.0.1",
                    PuertoServidorSMTP = ((IPEndPoint)smtp.LocalEndpoint).Port,
                    UsuarioEmailOrigen = "watchdog",
                    PasswordEmailOrigen = "clave",
                    EmailNotificacionErrorServidorDestino = "soporte@residencia.example"
                });
                Process.Start(new ProcessStartInfo("mono", "\"" + Watchdog + "\"") { UseShellExecute = false, WorkingDirectory = Servicios.Programa }).Dispose();

                // Polls Pending until the watchdog connects, for up to 45 s.
                Assert.True(Servicios.Esperar(smtp.Pending, 45000));
                string usuario;
                string correo = RecibirCorreo(smtp, out usuario);

                // The recipient and the subject both come from the configuration written above.
                Assert.Contains("RCPT TO:<soporte@residencia.example>", correo);
                Assert.Contains("Subject: Reinicio del Servidor en Residencia Prueba", correo);
                Assert.Equal("watchdog", usuario);
            }
            finally
            {
                smtp.Stop();
                Servicios.Quitar(Servicio);
            }
        }

        /// <summary>Plays the mail server for one message: what the client sent, and the user it logged in as.</summary>
        private static string RecibirCorreo(TcpListener escucha, out string usuario)
        {
            // Stays null if the client never authenticates.
            usuario = null;
            StringBuilder correo = new StringBuilder();
            using (TcpClient cliente = escucha.AcceptTcpClient())
            {
                // With a 10 s receive timeout a silent client makes ReadLine throw instead of
                // hanging the test.
                cliente.ReceiveTimeout = 10000;
                NetworkStream red = cliente.GetStream();
                StreamReader lector = new StreamReader(red, Encoding.ASCII);
                // SMTP lines end in CRLF, and AutoFlush sends every reply as soon as it is
                // written, since the client waits for each one.
                StreamWriter escritor = new StreamWriter(red, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                Func<string, string> base64 = s => Encoding.UTF8.GetString(Convert.FromBase64String(s));
                // The client waits for this 220 greeting before it sends anything.
                escritor.WriteLine("220 localhost ESMTP");
                for (string linea; (linea = lector.ReadLine()) != null;)
                {
                    // The uppercased copy is used only to match commands; the original line is
                    // kept for data.
                    string orden = linea.ToUpperInvariant();
                    if (orden.StartsWith("EHLO"))
                    {
                        // A multiline reply: "250-" continues it and "250 " ends it; it offers
                        // LOGIN and PLAIN so the client will log in.
                        escritor.WriteLine("250-localhost");
                        escritor.WriteLine("250 AUTH LOGIN PLAIN");
                    }
                    else if (orden.StartsWith("AUTH LOGIN"))
                    {
                        // AUTH LOGIN takes two challenge rounds: the first answer is the user in
                        // base64, the second, the password, is read and ignored.
                        escritor.WriteLine("334 VXNlcm5hbWU6");
                        usuario = base64(lector.ReadLine());
                        escritor.WriteLine("334 UGFzc3dvcmQ6");
                        lector.ReadLine();
                        escritor.WriteLine("235 OK");
                    }
                    else if (orden.StartsWith("AUTH PLAIN"))
                    {
                        // "AUTH PLAIN " is 11 characters, so credentials sent on the same line
                        // start at index 11; a bare "AUTH PLAIN" (10 characters) gets an empty 334
                        // challenge and the next line is read instead.
                        string datos = linea.Length > 11 ? linea.Substring(11) : null;
                        if (datos == null)
                        {
                            escritor.WriteLine("334 ");
                            datos = lector.ReadLine();
                        }
                        // A PLAIN payload is authorization identity, user and password separated
                        // by NUL characters, so element 1 is the user.
                        usuario = base64(datos).Split('\0')[1];
                        escritor.WriteLine("235 OK");
                    }
                    else if (orden == "DATA")
                    {
                        escritor.WriteLine("354 Fin con .");
                        // Body lines are collected up to the line holding only ".", which ends the
                        // message.
                        for (string l; (l = lector.ReadLine()) != null && l != ".";)
                            correo.AppendLine(l);
                        escritor.WriteLine("250 OK");
                    }
                    else if (orden == "QUIT")
                    {
                        escritor.WriteLine("221 Adios");
                        // QUIT ends the conversation, and the using block then closes the
                        // connection.
                        break;
                    }
                    else
                    {
                        // Any other command, such as MAIL FROM or RCPT TO, is recorded and
                        // accepted, which is how the RCPT TO line reaches the returned text.
                        correo.AppendLine(linea);
                        escritor.WriteLine("250 OK");
                    }
                }
            }
            return correo.ToString();
        }
    }
}
