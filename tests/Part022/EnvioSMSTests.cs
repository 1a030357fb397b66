/*
 * Tests the SMS sending service against GSM modems simulated on pseudo-terminals. ModemSimulado
 * opens a pty pair and gives the slave's path to the service as its serial port. A background
 * thread reads what the service writes on the master end, cuts it into lines, queues each one and
 * writes back whatever Responder returns. Each test writes a configuration listing its modems
 * under service configuration 15 and restarts the service over it. It then drives the service with
 * EnviarSMS events or raw modem output and watches the results through a probe, the modem's line
 * queue and the window's port grid. Dispose stops the service and closes every modem the test
 * used.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using PAComun.ServicioEnvioSMS;
using PGNucleo;
using Xunit;
using Servicio = Servicio_EnvioSMS.Servicio_EnvioSMS;

namespace PAServidor.Tests.Part022
{
    /// <summary>
    /// A GSM modem on a pseudo-terminal: the service opens the slave end (Puerto), this plays the modem on the master end.
    /// Mono opens a pty as a serial port only under the shim stubs/SerieShim (LD_PRELOAD, set for the test host by tests.csproj).
    /// </summary>
    public sealed class ModemSimulado : IDisposable
    {
        /// <summary>
        /// openpty returns 0 on success and writes both descriptors. The null name, termios and
        /// window-size pointers leave those at their defaults.
        /// </summary>
        [DllImport("libc")] private static extern int openpty(out int maestro, out int esclavo, IntPtr nombre, IntPtr termios, IntPtr ventana);
        [DllImport("libc")] private static extern IntPtr ttyname(int fd);
        /// <summary>
        /// read and write return ssize_t, which is why these return IntPtr.
        /// </summary>
        [DllImport("libc")] private static extern IntPtr read(int fd, byte[] b, IntPtr n);
        [DllImport("libc")] private static extern IntPtr write(int fd, byte[] b, IntPtr n);
        [DllImport("libc")] private static extern int close(int fd);
        /// <summary>
        /// poll waits on a single descriptor and returns the count of ready descriptors, 0 on
        /// timeout or -1 on error.
        /// </summary>
        [DllImport("libc")] private static extern int poll(ref PollFd fd, uint n, int ms);
        /// <summary>
        /// Mirrors struct pollfd (int fd, short events, short revents), so the field order and
        /// sizes must stay as they are.
        /// </summary>
        private struct PollFd { public int Fd; public short Eventos, Devueltos; }

        private readonly int _Maestro, _Esclavo;
        private readonly Thread _Hilo;
        /// <summary>
        /// volatile so the Servir loop sees the flag that Dispose sets from another thread.
        /// </summary>
        private volatile bool _Salir;
        public readonly string Puerto;
        /// <summary>Each line the service wrote: commands, and a PDU ended by Ctrl-Z.</summary>
        public readonly BlockingCollection<string> Lineas = new BlockingCollection<string>();
        /// <summary>The answer to a line (without line ends), or null for none.</summary>
        public Func<string, string> Responder;
        /// <summary>
        /// A null Pin makes the modem report that no PIN is needed.
        /// </summary>
        public string Pin;

        public ModemSimulado()
        {
            // A failing openpty fails the test at construction.
            Assert.Equal(0, openpty(out _Maestro, out _Esclavo, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero));
            // ttyname gives the slave's device path. The configuration lists that path as the
            // modem's port.
            Puerto = Marshal.PtrToStringAnsi(ttyname(_Esclavo));
            Responder = Modem;
            // A background thread does not keep the test process alive if a modem is never
            // disposed.
            _Hilo = new Thread(Servir) { IsBackground = true };
            _Hilo.Start();
        }

        /// <summary>A ready modem. "+CPIN:" goes without its OK: the service takes the next OK as the answer to its next command.</summary>
        public string Modem(string linea)
        {
            if (linea == "AT+CPIN?")
                return Pin == null ? "+CPIN: READY" : "+CPIN: SIM PIN";
            // Only the exact quoted PIN is accepted. For example, with Pin "1234", AT+CPIN="1234"
            // gets OK and any other PIN gets ERROR.
            if (linea.StartsWith("AT+CPIN="))
                return linea == "AT+CPIN=\"" + Pin + "\"" ? "OK" : "ERROR";
            // The ">" prompt invites the service to send the PDU.
            if (linea.StartsWith("AT+CMGS="))
                return ">";
            if (linea.StartsWith("AT"))
                return "OK";
            // Any line not starting with AT is taken as the PDU. It gets a message reference, a
            // blank line and OK.
            return "+CMGS: 7\r\n\r\nOK";
        }

        public void Enviar(string texto)
        {
            byte[] b = Encoding.ASCII.GetBytes(texto);
            // Bytes written on the master end reach the service as modem output on the slave end.
            write(_Maestro, b, (IntPtr)b.Length);
        }

        /// <summary>The next line the service wrote, or null after ms.</summary>
        public string Siguiente(int ms = 5000) => Lineas.TryTake(out string l, ms) ? l : null;

        private void Servir()
        {
            byte[] b = new byte[256];
            StringBuilder linea = new StringBuilder();
            PollFd p = new PollFd { Fd = _Maestro, Eventos = 1 };
            while (!_Salir)
            {
                // The 100 ms timeout makes the loop recheck _Salir regularly. A timeout (0) or an
                // error (-1) skips the read.
                if (poll(ref p, 1, 100) <= 0)
                    continue;
                // A line can span several reads, because linea keeps its partial text between loop
                // passes.
                int n = (int)read(_Maestro, b, (IntPtr)b.Length);
                for (int i = 0; i < n; i++)
                {
                    char c = (char)b[i];
                    // CR, LF and Ctrl-Z all end a line. The PDU ends with Ctrl-Z rather than a
                    // line end, so it still arrives as a line of its own.
                    if (c != '\r' && c != '\n' && c != '\x1A')
                    {
                        linea.Append(c);
                        continue;
                    }
                    // A CR LF pair would otherwise give an empty second line. Empty lines are
                    // skipped, so "AT\r\n" yields only "AT".
                    if (linea.Length == 0)
                        continue;
                    string l = linea.ToString();
                    linea.Clear();
                    // The line is queued before Responder runs, so a test sees it even while a
                    // reply is being held back.
                    Lineas.Add(l);
                    string r = Responder(l);
                    if (r != null)
                        Enviar("\r\n" + r + (r == ">" ? " " : "\r\n"));
                }
            }
        }

        public void Dispose()
        {
            _Salir = true;
            // Join returns within about one poll period once _Salir is set.
            _Hilo.Join();
            // The descriptors are closed only after the thread has stopped, so read never runs on
            // a closed descriptor.
            close(_Maestro);
            close(_Esclavo);
        }
    }

    [Collection("EnvioSMS")]
    public class EnvioSMSTests : IDisposable
    {
        /// <summary>
        /// Every modem passed to Arrancar, so Dispose can close them all.
        /// </summary>
        private readonly List<ModemSimulado> _Modems = new List<ModemSimulado>();

        /// <summary>
        /// Always the program's single instance, so each test reconfigures the same service.
        /// </summary>
        private static Servicio Servicio => Programa.Servicio<Servicio>();

        /// <summary>Starts the service as the program does, from just behind the licence check, over these modems.</summary>
        private Servicio Arrancar(ConfiguracionServicioEnvioSMS.TipoModoEnvio modo, params ModemSimulado[] modems)
        {
            Servicio s = Servicio;
            _Modems.AddRange(modems);
            // "COM9" is a seed that the start-up test expects the service to replace with the
            // machine's real port names.
            ConfiguracionServicioEnvioSMS cfg = new ConfiguracionServicioEnvioSMS { ModoEnvio = modo, ListaPuertos = { "COM9" } };
            foreach (ModemSimulado m in modems)
                cfg.ModemsGSM.Add(new ConfiguracionServicioEnvioSMS.ModemGSM { Puerto = m.Puerto, BPS = 115200, PIN = "1234" });
            // The service reads its configuration from the database, so it is stored first,
            // stopped, and reloaded into s.Configuracion before it starts again.
            cfg.EscribirEnBD(PGConfiguracion.TipoConfiguracion.Servicio, 15);
            Programa.Servidor.FinalizarServicio(s);
            s.Configuracion = PGConfiguracion.LeerDeBD(typeof(ConfiguracionServicioEnvioSMS), PGConfiguracion.TipoConfiguracion.Servicio, 15);
            Programa.Servidor.IniciarServicio(s);
            // Iniciado only means the service started. The modems may still be talking to it,
            // which ArrancarListo waits for.
            Assert.True(s.Iniciado);
            return s;
        }

        private Servicio ArrancarListo(ConfiguracionServicioEnvioSMS.TipoModoEnvio modo, params ModemSimulado[] modems)
        {
            Servicio s = Arrancar(modo, modems);
            // Waits until every grid row shows LISTO. The failure message lists the states seen.
            // With no modems, All is true at once.
            Assert.True(Programa.Esperar(() => Celdas().All(f => f[1] == "LISTO")), string.Join(";", Celdas().Select(f => f[1])));
            return s;
        }

        /// <summary>The window's grid: port, state and count of each row.</summary>
        private static List<string[]> Celdas() => Programa.EnVentana(() =>
        {
            DataGridView g = (DataGridView)Servicio.Ventana.Controls.Find("_DGPuertos", true)[0];
            // ToString turns the numeric count cells into text, such as "1", to compare against.
            return g.Rows.Cast<DataGridViewRow>().Select(r => r.Cells.Cast<DataGridViewCell>().Select(c => c.Value?.ToString()).ToArray()).ToList();
        });

        /// <summary>
        /// Every test message is Flash, and the expected PDUs depend on that.
        /// </summary>
        private static EnviarSMS SMS(string numero, string texto) => new EnviarSMS { NumeroDestino = numero, Texto = texto, Tipo = EnviarSMS.TipoSMS.Flash };

        private static void Esperar(ModemSimulado m, string linea) =>
            Assert.Equal(linea, Enumerable.Range(0, 10).Select(_ => m.Siguiente()).FirstOrDefault(l => l == null || l == linea));

        public void Dispose()
        {
            // The service stops before the modems close, so it is not left holding ports whose
            // other end has gone.
            Programa.Servidor.FinalizarServicio(Servicio);
            foreach (ModemSimulado m in _Modems)
                m.Dispose();
        }

        // The main window opens the window of a stopped service (as it lists those with no licence) and goes on: the
        // window's first refresh read what only a started service has, and Mono ended the window thread on it.
        [Fact]
        public void Ventana_DelServicioDetenido_SeAbreSinCerrarElPrograma()
        {
            // A fresh instance, not the program's, so its window has never seen a started service.
            Servicio nuevo = new Servicio(); // as the program has it before any start
            // EnVentana runs a function, so the action returns a dummy 0.
            Programa.EnVentana(() => { nuevo.Ventana.Show(); return 0; });
            // Both windows still being visible shows the window thread survived the first refresh.
            Assert.True(Programa.EnVentana(() => nuevo.Ventana.Visible && Programa.Ventana.Visible));
            Programa.EnVentana(() => { nuevo.Ventana.Dispose(); return 0; });
        }

        [Fact]
        public void Inicio_GuardaLosPuertosDelEquipoYMuestraUnaFilaPorModem()
        {
            ModemSimulado a = new ModemSimulado(), b = new ModemSimulado();
            ArrancarListo(ConfiguracionServicioEnvioSMS.TipoModoEnvio.PRIMERO_LIBRE, a, b);

            ConfiguracionServicioEnvioSMS leida = (ConfiguracionServicioEnvioSMS)PGConfiguracion.LeerDeBD(typeof(ConfiguracionServicioEnvioSMS), PGConfiguracion.TipoConfiguracion.Servicio, 15);
            // On start the service replaces the seeded port list with the ports the machine
            // reports.
            Assert.Equal(SerialPort.GetPortNames(), leida.ListaPuertos);
            // There is one grid row per modem, in configuration order.
            Assert.Equal(new[] { a.Puerto, b.Puerto }, Celdas().Select(f => f[0]));
        }

        [Fact]
        public void Modem_DaElPINYConfiguraLaRecepcionEnPDU()
        {
            ModemSimulado m = new ModemSimulado { Pin = "1234" };
            ArrancarListo(ConfiguracionServicioEnvioSMS.TipoModoEnvio.PRIMERO_LIBRE, m);

            // The service has already reached LISTO, so these five lines are already queued.
            // AT+CMGF=0 selects PDU mode.
            Assert.Equal(new[] { "ATE0", "AT+CPIN?", "AT+CPIN=\"1234\"", "AT+CNMI=3,2,1,1", "AT+CMGF=0" }, m.Lineas.Take(5));
        }

        [Fact]
        public void Modem_QueNoContesta_ReabreElPuertoYEmpiezaDeNuevo()
        {
            ModemSimulado m = new ModemSimulado();
            bool callado = true;
            // The lambda captures callado itself, so setting it later changes the replies from
            // then on.
            m.Responder = l => callado ? null : m.Modem(l);
            Arrancar(ConfiguracionServicioEnvioSMS.TipoModoEnvio.PRIMERO_LIBRE, m);
            Assert.Equal("ATE0", m.Siguiente());
            // The grid shows this state while the service waits for its first command to be
            // answered.
            Assert.True(Programa.Esperar(() => Celdas()[0][1] == "ENVIARATE0"));
            // 2 s without an answer, the port is closed, 5 s later it is opened again. The modem speaks only once
            // the port is closed, so the first ATE0 stays unanswered however late the modem's reply is decided.
            Assert.True(Programa.Esperar(() => Celdas()[0][1] == "Desconectado"));
            callado = false;

            // Ten seconds leaves room for the 5 s pause before the port reopens.
            Assert.Equal("ATE0", m.Siguiente(10000));
            Assert.True(Programa.Esperar(() => Celdas()[0][1] == "LISTO"));
        }

        [Fact]
        public void EnviarSMS_MandaLaPDUYDevuelveOK()
        {
            ModemSimulado m = new ModemSimulado();
            ArrancarListo(ConfiguracionServicioEnvioSMS.TipoModoEnvio.PRIMERO_LIBRE, m);
            Sonda sonda = Sonda.Escuchar(typeof(ResultadoEnvioSMS));
            // The spaces, dashes and plus sign must be stripped from the number, as the expected
            // PDU shows.
            EnviarSMS sms = SMS("+34 600-11-12-22", "Hola");

            Programa.Servidor.EnviarEvento(null, sms);
            // Digits only, national numbering; Flash (0x10), GSM 7-bit "Hola"; the length leaves out the SMSC byte.
            Esperar(m, "AT+CMGS=18");
            // The CMGS length is the PDU's byte count minus the SMSC byte. These 38 hex digits are
            // 19 bytes, so the length is 18.
            Assert.Equal("0011000BA14306101122F20010AA04C8373B0C", m.Siguiente());
            // A result is matched to its message through Referencia, which carries the message's
            // GUID.
            ResultadoEnvioSMS r = sonda.Esperar<ResultadoEnvioSMS>(x => x.Referencia == sms.GUID);
            Assert.Equal(ResultadoEnvioSMS.TipoResultado.OK, r?.Resultado);
            // Column 2 counts the messages this modem has sent.
            Assert.True(Programa.Esperar(() => Celdas()[0][2] == "1"));
        }

        [Fact]
        public void EnviarSMS_MasIgualYLlaves_SeCodificanConSuLongitudEnSeptetos()
        {
            ModemSimulado m = new ModemSimulado();
            ArrancarListo(ConfiguracionServicioEnvioSMS.TipoModoEnvio.PRIMERO_LIBRE, m);
            Programa.Servidor.EnviarEvento(null, SMS("34600111222", "1+1={2}"));
            // '+' is 0x2B and '=' 0x3D; each brace goes as escape 0x1B and its code: 9 septets.
            Esperar(m, "AT+CMGS=22");
            // 46 hex digits are 23 bytes, so 22 goes with AT+CMGS.
            Assert.Equal("0011000BA14306101122F20010AA09B155ACB741C93629", m.Siguiente());
        }

        [Fact]
        public void EnviarSMS_SinPromptDelModem_EsFallo()
        {
            ModemSimulado m = new ModemSimulado();
            // Only AT+CMGS goes unanswered, so start-up still reaches LISTO and only the send
            // fails for lack of a prompt.
            m.Responder = l => l.StartsWith("AT+CMGS") ? null : m.Modem(l);
            ArrancarListo(ConfiguracionServicioEnvioSMS.TipoModoEnvio.PRIMERO_LIBRE, m);
            Sonda sonda = Sonda.Escuchar(typeof(ResultadoEnvioSMS));
            EnviarSMS sms = SMS("600111222", "uno");
            Programa.Servidor.EnviarEvento(null, sms);
            // Fifteen seconds leaves room for the service to give up waiting for the prompt.
            Assert.Equal(ResultadoEnvioSMS.TipoResultado.Fallo, sonda.Esperar<ResultadoEnvioSMS>(x => x.Referencia == sms.GUID, 15000)?.Resultado);
        }

        [Fact]
        public void EnviarSMS_RechazadoOSinContestar_EsFallo()
        {
            ModemSimulado m = new ModemSimulado();
            bool callado = false;
            // AT commands are answered normally. The PDU line gets ERROR, or nothing once callado
            // is set.
            m.Responder = l => l.StartsWith("AT") ? m.Modem(l) : callado ? null : "ERROR";
            ArrancarListo(ConfiguracionServicioEnvioSMS.TipoModoEnvio.PRIMERO_LIBRE, m);
            Sonda sonda = Sonda.Escuchar(typeof(ResultadoEnvioSMS));

            EnviarSMS rechazado = SMS("600111222", "uno");
            Programa.Servidor.EnviarEvento(null, rechazado);
            Assert.Equal(ResultadoEnvioSMS.TipoResultado.Fallo, sonda.Esperar<ResultadoEnvioSMS>(x => x.Referencia == rechazado.GUID)?.Resultado);
            // After a rejected send the modem returns to LISTO and can take the next message.
            Assert.True(Programa.Esperar(() => Celdas()[0][1] == "LISTO"));

            callado = true;
            EnviarSMS perdido = SMS("600111222", "dos");
            Programa.Servidor.EnviarEvento(null, perdido);
            // The count stays "0" because neither message was sent successfully.
            Assert.Equal(ResultadoEnvioSMS.TipoResultado.Fallo, sonda.Esperar<ResultadoEnvioSMS>(x => x.Referencia == perdido.GUID, 20000)?.Resultado);
            Assert.Equal("0", Celdas()[0][2]);
        }

        [Fact]
        public void SinModemListo_ModemNoDisponible_YOcupados_LoEnviaElReintento()
        {
            // With no modems configured, the service answers straight away that no modem is
            // available.
            Arrancar(ConfiguracionServicioEnvioSMS.TipoModoEnvio.PRIMERO_LIBRE);
            Sonda sonda = Sonda.Escuchar(typeof(ResultadoEnvioSMS));
            EnviarSMS sinModem = SMS("600111222", "nadie");
            Programa.Servidor.EnviarEvento(null, sinModem);
            Assert.Equal(ResultadoEnvioSMS.TipoResultado.ModemNoDisponible, sonda.Esperar<ResultadoEnvioSMS>(x => x.Referencia == sinModem.GUID)?.Resultado);

            // The modem holds its prompt: the second message waits for the retry timer, which runs after its first 5 s.
            ModemSimulado m = new ModemSimulado();
            ManualResetEvent soltar = new ManualResetEvent(false);
            // WaitOne blocks the modem's reader thread for up to 4 s. Meanwhile nothing else is
            // answered. If soltar is not set in time, the prompt is never sent.
            m.Responder = l => l.StartsWith("AT+CMGS") ? (soltar.WaitOne(4000) ? ">" : null) : m.Modem(l);
            ArrancarListo(ConfiguracionServicioEnvioSMS.TipoModoEnvio.PRIMERO_LIBRE, m);
            Thread.Sleep(5500);
            EnviarSMS primero = SMS("600111222", "uno"), segundo = SMS("600111333", "dos");
            Programa.Servidor.EnviarEvento(null, primero);
            // "uno" to a 9-digit number gives a length of 16.
            Esperar(m, "AT+CMGS=16");
            Programa.Servidor.EnviarEvento(null, segundo);
            // While the only modem is busy, the second message gets no result within one second.
            Assert.Null(sonda.Esperar<ResultadoEnvioSMS>(x => x.Referencia == segundo.GUID, 1000));
            soltar.Set();
            Assert.Equal(ResultadoEnvioSMS.TipoResultado.OK, sonda.Esperar<ResultadoEnvioSMS>(x => x.Referencia == primero.GUID)?.Resultado);
            // The retry timer sends the second message only after the first has finished, hence
            // the longer 8 s wait.
            Assert.Equal(ResultadoEnvioSMS.TipoResultado.OK, sonda.Esperar<ResultadoEnvioSMS>(x => x.Referencia == segundo.GUID, 8000)?.Resultado);
        }

        [Fact]
        public void PorTurnos_CadaMensajeVaAlSiguienteModem()
        {
            ModemSimulado a = new ModemSimulado(), b = new ModemSimulado();
            ArrancarListo(ConfiguracionServicioEnvioSMS.TipoModoEnvio.POR_TURNOS, a, b);
            Sonda sonda = Sonda.Escuchar(typeof(ResultadoEnvioSMS));

            foreach (string texto in new[] { "uno", "dos", "tres" })
            {
                EnviarSMS sms = SMS("600111222", texto);
                Programa.Servidor.EnviarEvento(null, sms);
                Assert.NotNull(sonda.Esperar<ResultadoEnvioSMS>(x => x.Referencia == sms.GUID));
            }
            // Counts of 1 and 2 show the three messages were split between the two modems rather
            // than all going to one.
            Assert.True(Programa.Esperar(() => Celdas().Select(f => f[2]).SequenceEqual(new[] { "1", "2" })));
        }

        [Fact]
        public void SMSEntrante_SeDecodificaYSeAnunciaSinPrefijoDePais()
        {
            ModemSimulado m = new ModemSimulado();
            ArrancarListo(ConfiguracionServicioEnvioSMS.TipoModoEnvio.PRIMERO_LIBRE, m);
            Sonda sonda = Sonda.Escuchar(typeof(SMSRecibido));

            // From +34600111222 (international), GSM 7-bit "Recibido".
            m.Enviar("\r\n+CMT: ,26\r\n07911326040000F0040B914306101122F200006221314152000008D2F2382D4E93DF\r\n");
            SMSRecibido r = sonda.Esperar<SMSRecibido>();
            // The number arrives in international form and is expected back without the country
            // prefix.
            Assert.Equal("600111222", r?.NumeroOrigen);
            Assert.Equal("Recibido", r.Texto);
        }

        [Fact]
        public void SMSEntrante_EnUCS2_SeDecodifica()
        {
            ModemSimulado m = new ModemSimulado();
            ArrancarListo(ConfiguracionServicioEnvioSMS.TipoModoEnvio.PRIMERO_LIBRE, m);
            Sonda sonda = Sonda.Escuchar(typeof(SMSRecibido));

            // DCS 0x08: UCS-2, big-endian as GSM sends it, "¡Olé!".
            m.Enviar("\r\n+CMT: ,29\r\n07911326040000F0040B914306101122F20008622131415200000A00A1004F006C00E90021\r\n");
            SMSRecibido r = sonda.Esperar<SMSRecibido>();
            Assert.Equal("¡Olé!", r?.Texto);
        }

        [Fact]
        public void Parada_CierraLosPuertos()
        {
            ModemSimulado m = new ModemSimulado();
            Servicio s = ArrancarListo(ConfiguracionServicioEnvioSMS.TipoModoEnvio.PRIMERO_LIBRE, m);
            // Counts this process's open descriptors that link to the modem's slave path.
            Func<int> abiertos = () => new DirectoryInfo("/proc/self/fd").GetFileSystemInfos().Count(f => Destino(f.FullName) == m.Puerto);
            // Two are open: the service's port and the slave descriptor that ModemSimulado itself
            // keeps open.
            Assert.Equal(2, abiertos());

            Programa.Servidor.FinalizarServicio(s);
            // Only the modem's own descriptor is left, which shows the service closed its port.
            Assert.Equal(1, abiertos());
            Assert.True(Programa.Esperar(() => Celdas()[0][1] == "Desconectado"));
        }

        /// <summary>
        /// readlink returns the byte count without a terminating zero, or -1 on failure.
        /// </summary>
        [DllImport("libc")] private static extern IntPtr readlink(string ruta, byte[] b, IntPtr n);

        private static string Destino(string enlace)
        {
            byte[] b = new byte[256];
            int n = (int)readlink(enlace, b, (IntPtr)b.Length);
            // A failed or empty readlink gives null, so that descriptor never matches the port.
            return n > 0 ? Encoding.ASCII.GetString(b, 0, n) : null;
        }
    }
}
