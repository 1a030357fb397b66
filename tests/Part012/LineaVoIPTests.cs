/*
 * Exercises `LineaVoIP` and the SIP `Proxy` against the WFSIP native library, whose `Remoto_`
 * entry points play the far end of each line by port. `LineaPrueba` turns every engine callback
 * into a text entry in a queue, and the tests poll that queue or the text the line sent, for up to
 * five seconds. Every line created is remembered and finished in `Dispose`, and the extension
 * substitution is reset there too. Each test uses its own local ports, so registrations from
 * different tests do not collide. The tests cover proxy start and stop, registration, calls both
 * ways, tones, FSK, audio, bridging, the worker loop and resampling.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using VoIP;
using Xunit;

namespace PAServidor.Tests.Part012
{
    /// <summary>The far end of a line, played through the engine stand-in (stubs/WFSIP).</summary>
    static class Remoto
    {
        /// <summary>
        /// Places a call to the line on `puerto`, from `numero` to `uri`.
        /// </summary>
        [DllImport("WFSIP")] public static extern void Remoto_Llamar(int puerto, string numero, string uri);
        [DllImport("WFSIP")] public static extern void Remoto_Descolgar(int puerto);
        /// <summary>
        /// `razon` is a `CallEndReason` value as an int; `q931` is the cause reported with it.
        /// </summary>
        [DllImport("WFSIP")] public static extern void Remoto_Colgar(int puerto, int razon, uint q931);
        [DllImport("WFSIP")] public static extern void Remoto_DTMF(int puerto, byte tono, int duracion);
        [DllImport("WFSIP")] public static extern void Remoto_FSK(int puerto, byte[] datos, int n);
        [DllImport("WFSIP")] public static extern void Remoto_Audio(int puerto, byte[] datos, int n);
        /// <summary>
        /// Copies up to `max` characters of the line's sent text into `dest` and returns an int.
        /// </summary>
        [DllImport("WFSIP")] static extern int Remoto_Leer(int puerto, StringBuilder dest, int max);

        /// <summary>
        /// Everything read so far per port, so `Enviado` returns the full history rather than only
        /// the latest read.
        /// </summary>
        static readonly Dictionary<int, string> Leido = new Dictionary<int, string>();
        /// <summary>All the line has sent so far.</summary>
        public static string Enviado(int puerto)
        {
            // The buffer holds up to 65536 characters per read.
            var sb = new StringBuilder(65536);
            Remoto_Leer(puerto, sb, sb.Capacity);
            Leido.TryGetValue(puerto, out string antes);
            // Appends the new text to what the port had before, stores it and returns the whole.
            return Leido[puerto] = antes + sb.ToString();
        }
    }

    class LineaPrueba : LineaVoIP
    {
        /// <summary>
        /// Callbacks arrive from the engine's thread, hence a concurrent queue that the test thread
        /// can search at the same time.
        /// </summary>
        public readonly ConcurrentQueue<string> Eventos = new ConcurrentQueue<string>();
        /// <summary>
        /// What `OnLlamando` answers to incoming calls; tests change it between calls.
        /// </summary>
        public RespuestaEntrante Respuesta = RespuestaEntrante.ACEPTAR;
        /// <summary>
        /// The target `OnSiguienteLinea` offers; null means there is no next line.
        /// </summary>
        public string Siguiente;
        /// <summary>
        /// Counted with `Interlocked`, since `Worker` runs on the engine's thread.
        /// </summary>
        public int Workers;
        public readonly int Puerto;

        /// <summary>
        /// Shared by all tests so `Dispose` can finish every line created.
        /// </summary>
        public static readonly List<LineaPrueba> Creadas = new List<LineaPrueba>();

        public LineaPrueba(int puerto, string extension)
        {
            Creadas.Add(this);
            Puerto = puerto;
            // `Iniciar` runs before `Registrar`; a null extension leaves the line unregistered.
            Iniciar(puerto);
            // The extension is used as user, display name and password alike.
            if (extension != null) Registrar("127.0.0.1", extension, extension, extension);
        }
        public override void OnDTMF(char tono, int duracion) { Eventos.Enqueue("DTMF " + tono + " " + duracion); }
        public override void OnDescolgar(string CallID) { Eventos.Enqueue("Descolgar"); }
        public override void OnColgar(string CallID, CallEndReason Razon, bool Pendiente, uint q931) { Eventos.Enqueue("Colgar " + Razon + " " + q931); }
        public override RespuestaEntrante OnLlamando(string CallID, string Numero, string URI) { Eventos.Enqueue("Llamando " + Numero + " " + URI); return Respuesta; }
        /// <summary>
        /// Returns true only when `Siguiente` is set.
        /// </summary>
        public override bool OnSiguienteLinea(out string Destino) { Destino = Siguiente; return Siguiente != null; }
        public override void Worker() { Interlocked.Increment(ref Workers); }
        public override void OnRegistro(bool Correcto) { Eventos.Enqueue("Registro " + Correcto); }
        public override void OnFSK(DatoFSK TipoDato, byte valor) { Eventos.Enqueue("FSK " + TipoDato + " " + valor); }
        public override void OnCambioEstado() { Eventos.Enqueue("Estado"); }
        public override void OnFinBuffer() { Eventos.Enqueue("FinBuffer"); }
        /// <summary>
        /// The entry records the direction, the size and the first byte of the buffer.
        /// </summary>
        public override unsafe void OnBufferAudio(int direccion, byte* buffer, int tamano, string formato) { Eventos.Enqueue("Audio " + direccion + " " + tamano + " " + buffer[0]); }

        /// <summary>
        /// Waits for an exact entry, not a prefix.
        /// </summary>
        public bool Tiene(string evento) { return Esperar(() => Eventos.Contains(evento)); }
        public string Enviado() { return Remoto.Enviado(Puerto); }
        public bool HaEnviado(string texto) { return Esperar(() => Enviado().Contains(texto)); }

        /// <summary>
        /// Polls every 20 ms for up to 5 seconds, then checks once more, so a condition met at the
        /// deadline still counts.
        /// </summary>
        public static bool Esperar(Func<bool> condicion)
        {
            for (DateTime fin = DateTime.Now.AddSeconds(5); DateTime.Now < fin; Thread.Sleep(20))
                if (condicion()) return true;
            return condicion();
        }
    }

    class Sustitucion : ISustituirExtension
    {
        public bool SustituirExtension(string user, string ip, ref string nueva)
        {
            if (!user.StartsWith("1333") || ip != "127.0.0.1") return false;
            nueva = "1333";
            return true;
        }
    }

    [Collection("WFSIP")]
    public class LineaVoIPTests : IDisposable
    {
        /// <summary>
        /// Runs once per test run, before any test in the class, so the proxy listens on the
        /// loopback interface from the start.
        /// </summary>
        static LineaVoIPTests()
        {
            Proxy.SetInterface("127.0.0.1");
            Proxy.InitProxy();
        }

        /// <summary>Ends every line, so the engine's thread ends with the last one.</summary>
        public void Dispose()
        {
            // The substitution is reset so it cannot carry over into the next test.
            Proxy.SetSustituirExtension(null);
            LineaPrueba.Creadas.ForEach(x => x.Finalizar());
            LineaPrueba.Creadas.Clear();
        }

        [Fact]
        public void ProxyListaLasLineasRegistradasYSeDetiene()
        {
            // `InitProxy` returns true again when the proxy is already running.
            Assert.True(Proxy.InitProxy());
            Assert.True(Proxy.IsInited());
            Assert.Equal(0, Proxy.GetInitError());
            var l = new LineaPrueba(16001, "2001");
            // Registrations are listed as extension@address:port.
            Assert.True(LineaPrueba.Esperar(() => Proxy.ListaRegistros().Contains("2001@127.0.0.1:16001")));

            Proxy.StopProxy();
            Assert.False(Proxy.IsInited());
            Assert.Empty(Proxy.ListaRegistros());
            Proxy.SetInterface("192.0.2.254"); // not this machine's
            Assert.False(Proxy.InitProxy());
            // Failing to bind to the interface gives init error -5.
            Assert.Equal(-5, Proxy.GetInitError());
            Proxy.SetInterface("127.0.0.1");
            Assert.True(Proxy.InitProxy());
            // After a restart the line's registration is listed again.
            Assert.Contains("2001@127.0.0.1:16001", Proxy.ListaRegistros());
        }

        [Fact]
        public void SustituirExtensionLlevaLaLlamadaALaLineaQueNombra()
        {
            var a = new LineaPrueba(16011, "2011");
            var dect = new LineaPrueba(16012, "1333");
            Proxy.SetSustituirExtension(new Sustitucion());
            // The call to 13334567 is substituted by `Sustitucion` and rung on the line registered
            // as "1333", which reports it with the caller's extension 2011.
            Assert.True(a.Llamar("sip:13334567@127.0.0.1", "Alarma"));
            Assert.True(dect.Tiene("Llamando 2011 sip:13334567@127.0.0.1"));
            Assert.True(a.Tiene("Descolgar"));
            Assert.Equal(LineaVoIP.EstadoLinea.SIP_ACTIVA, dect.Estado);
            a.Colgar();
            // Hanging up at `a` ends the call on `dect` as ended by the remote user, with Q.931
            // cause 0.
            Assert.True(dect.Tiene("Colgar EndedByRemoteUser 0"));
        }

        [Fact]
        public void RegistrarYDesRegistrarUnaLinea()
        {
            var l = new LineaPrueba(16021, null);
            Assert.False(l.EstaRegistrada());
            // The password given here is used only for this registration.
            Assert.True(l.Registrar("127.0.0.1", "2021", "2021", "secreto"));
            Assert.True(l.Tiene("Registro True"));
            Assert.True(l.EstaRegistrada());
            // The far end sees a REGISTER for 2021.
            Assert.Contains("REGISTER 2021@127.0.0.1", l.Enviado());
            l.DesRegistrar();
            Assert.False(l.EstaRegistrada());
        }

        [Fact]
        public void LlamarDescolgarYColgar()
        {
            var l = new LineaPrueba(16031, "2031");
            // The impersonated extension "23" appears as "De:23" in the INVITE below.
            Assert.True(l.SuplantarExtension("23"));
            Assert.True(l.Llamar("sip:600123@127.0.0.1", "Habitacion 12"));
            Assert.Equal(LineaVoIP.EstadoLinea.SIP_RINGING, l.Estado);
            // A second call while the first is still ringing is refused.
            Assert.False(l.Llamar("sip:600124@127.0.0.1", "otra"));
            Assert.Contains("INVITE sip:600123@127.0.0.1 De:23 Texto:Habitacion 12", l.Enviado());

            Remoto.Remoto_Descolgar(l.Puerto);
            Assert.True(l.Tiene("Descolgar"));
            Assert.Equal(LineaVoIP.EstadoLinea.SIP_ACTIVA, l.Estado);
            l.Colgar();
            // A local hang-up ends as `EndedByLocalUser` and sends BYE.
            Assert.True(l.Tiene("Colgar EndedByLocalUser 0"));
            Assert.Contains("BYE", l.Enviado());

            Assert.True(l.Llamar("sip:600125@127.0.0.1", "x"));
            // The far end ends the call with Q.931 cause 34; the line reports it and returns to
            // `SIP_REPOSO`.
            Remoto.Remoto_Colgar(l.Puerto, (int)LineaVoIP.CallEndReason.EndedByQ931Cause, 34);
            Assert.True(l.Tiene("Colgar EndedByQ931Cause 34"));
            Assert.Equal(LineaVoIP.EstadoLinea.SIP_REPOSO, l.Estado);
            // State changes are also reported through `OnCambioEstado`.
            Assert.Contains("Estado", l.Eventos);
        }

        [Fact]
        public void LlamadaEntranteAceptadaOcupadaYRechazada()
        {
            var l = new LineaPrueba(16041, "2041");
            var siguiente = new LineaPrueba(16042, "2042");

            Remoto.Remoto_Llamar(l.Puerto, "600", "sip:2041@127.0.0.1");
            Assert.True(l.Tiene("Llamando 600 sip:2041@127.0.0.1"));
            // The default answer `ACEPTAR` picks the call up, and the line sends "200 OK".
            Assert.True(l.Tiene("Descolgar"));
            Assert.Equal(LineaVoIP.EstadoLinea.SIP_ACTIVA, l.Estado);
            Assert.Contains("200 OK", l.Enviado());

            l.Respuesta = LineaVoIP.RespuestaEntrante.OCUPADO;
            l.Siguiente = "sip:2042@127.0.0.1";
            Remoto.Remoto_Llamar(l.Puerto, "601", "sip:2041@127.0.0.1");
            Assert.True(l.HaEnviado("302 sip:2042@127.0.0.1"));
            Assert.True(siguiente.Tiene("Llamando 601 sip:2042@127.0.0.1"));

            // When busy with no next line, the answer is "486 Busy Here"; `RECHAZAR` answers "603
            // Decline".
            l.Siguiente = null;
            Remoto.Remoto_Llamar(l.Puerto, "602", "sip:2041@127.0.0.1");
            Assert.True(l.HaEnviado("486 Busy Here"));
            l.Respuesta = LineaVoIP.RespuestaEntrante.RECHAZAR;
            Remoto.Remoto_Llamar(l.Puerto, "603", "sip:2041@127.0.0.1");
            Assert.True(l.HaEnviado("603 Decline"));
        }

        [Fact]
        public void ElExtremoRemotoRecibeTonosFSKYAudio()
        {
            var l = new LineaPrueba(16051, "2051");
            // Volumes are reported to the far end as percentages: 2 as 200% and 0.5 as 50%.
            l.SetVolumen(2f);
            l.SetVolumenFSK(0.5f);
            l.GeneraDTMF('5', 40);
            // The FSK bytes are sent as hex "01A203"; `true` is reported as 1.
            l.EmiteFSK(new byte[] { 0x01, 0xA2, 0x03 }, true);
            l.GeneraSilencio(40);
            l.AnadirBloqueBuffer(new byte[320]);
            // The queued block has not finished playing yet; `OnFinBuffer` marks the point where
            // `BufferTerminado` turns true.
            Assert.False(l.BufferTerminado());
            Assert.True(l.Tiene("FinBuffer"));
            Assert.True(l.BufferTerminado());
            string enviado = l.Enviado();
            Assert.Contains("DTMF 5 40 200%\nFSK 01A203 1 50%\nSILENCIO 40\nAUDIO 320\n", enviado);

            // With transmit audio off, the in-band tone '6' is not sent. After switching to
            // out-of-band, '7' goes as "DTMF-OOB 7 60".
            l.SetTXAudio(false);
            l.GeneraDTMF('6');
            l.EnviarDTMFOutOfBand(true);
            l.GeneraDTMF('7', 60);
            Assert.True(l.HaEnviado("DTMF-OOB 7 60"));
            Assert.DoesNotContain("DTMF 6", l.Enviado());
            l.SetTXAudio(true);

            l.SetCapturarAudio(true);
            // Direction 1 is captured audio going out. Three or more "AUDIO 160" lines show the
            // 160-byte buffer is sent repeatedly until `StopBuffer`.
            l.ReproducirBuffer(new byte[160], true);
            Assert.True(l.Tiene("Audio 1 160 0"));
            Assert.True(LineaPrueba.Esperar(() => l.Enviado().Split('\n').Count(x => x == "AUDIO 160") >= 3));
            l.StopBuffer();
            Assert.True(l.BufferTerminado());
        }

        [Fact]
        public void LaLineaRecibeDTMFFSKYAudio()
        {
            var l = new LineaPrueba(16061, "2061");
            Remoto.Remoto_DTMF(l.Puerto, (byte)'#', 80);
            Assert.True(l.Tiene("DTMF # 80"));

            // The 0x55 sent before detection is switched on produces no event.
            Remoto.Remoto_FSK(l.Puerto, new byte[] { 0x55 }, 1);
            l.DetectarFSK(true);
            Remoto.Remoto_FSK(l.Puerto, new byte[] { 0x10, 0x20 }, 2);
            Assert.True(l.Tiene("FSK FSK_DESYNC 0"));
            // Once detection is on, the two bytes arrive as a sync, two data values (0x10 = 16,
            // 0x20 = 32) and a desync, in that order.
            Assert.Equal(new[] { "FSK FSK_SYNC 0", "FSK FSK_DATO 16", "FSK FSK_DATO 32", "FSK FSK_DESYNC 0" },
                l.Eventos.Where(x => x.StartsWith("FSK")).ToArray());

            l.SetCapturarAudio(true);
            // Direction 0 is captured audio coming in; the first byte is 7.
            Remoto.Remoto_Audio(l.Puerto, new byte[] { 7, 0, 7, 0 }, 4);
            Assert.True(l.Tiene("Audio 0 4 7"));
        }

        [Fact]
        public void PuenteEntreDosLineas()
        {
            var a = new LineaPrueba(16071, "2071");
            var b = new LineaPrueba(16072, "2072");
            // While bridged, tones and audio from either far end are sent out on the other line.
            a.ConectarLineaPuente(b);
            Remoto.Remoto_DTMF(a.Puerto, (byte)'9', 60);
            Remoto.Remoto_Audio(a.Puerto, new byte[160], 160);
            Assert.True(b.HaEnviado("DTMF 9 60\nAUDIO 160\n"));
            Remoto.Remoto_DTMF(b.Puerto, (byte)'1', 60);
            Assert.True(a.HaEnviado("DTMF 1 60"));

            // After disconnecting, tones from `a`'s far end reach `a` itself and are not forwarded
            // to `b`.
            a.DesconectarLineaPuente();
            Remoto.Remoto_DTMF(a.Puerto, (byte)'8', 60);
            Assert.True(a.Tiene("DTMF 8 60"));
            Assert.DoesNotContain("DTMF 8", b.Enviado());
        }

        [Fact]
        public void ElMotorLlamaAWorkerHastaFinalizar()
        {
            var l = new LineaPrueba(16081, null);
            // The engine keeps calling `Worker` repeatedly while the line is running.
            Assert.True(LineaPrueba.Esperar(() => l.Workers >= 3));
            l.Finalizar();
            // The first pause lets any call already under way finish; the count must then stay the
            // same for a further 300 ms.
            Thread.Sleep(150);
            int workers = l.Workers;
            Thread.Sleep(300);
            Assert.Equal(workers, l.Workers);
        }

        [Fact]
        public void ResampleA8kHz()
        {
            byte[] origen = { 1, 2, 3, 4, 5, 6, 7, 8 };
            // From 16 kHz to 8 kHz, every other 2-byte sample is kept: samples {1,2}, {3,4},
            // {5,6}, {7,8} become {1,2} and {5,6}.
            Assert.True(LineaVoIP.Resample(origen, 16000, false, true, out byte[] destino));
            Assert.Equal(new byte[] { 1, 2, 5, 6 }, destino);
            Assert.True(LineaVoIP.Resample(origen, 8000, false, true, out destino));
            // At 8 kHz already, the same array comes back unchanged.
            Assert.Same(origen, destino);
            // With the third argument true, the call returns false.
            Assert.False(LineaVoIP.Resample(origen, 16000, true, true, out destino));
            var l = new LineaPrueba(16091, null);
            // `Transfer` on a line with no call throws `VoIPException`.
            Assert.Throws<VoIPException>(() => l.Transfer("600"));
        }

        [Fact]
        public void ResampleDeVariosSegundosA8kHz()
        {
            // 300000 bytes of 44.1 kHz 16-bit mono (3.4 s) make 54421 bytes at 8 kHz.
            Assert.True(LineaVoIP.Resample(new byte[300000], 44100, false, true, out byte[] destino));
            // 300000 × 8000 / 44100 = 54421.77, cut to 54421 bytes.
            Assert.Equal(54421, destino.Length);
        }
    }
}
