using System.Collections.Concurrent;
using CSTA;
using Xunit;

namespace PAServidor.Tests.Part002
{
    // The PBX stand-in is registered by address; tests that play it share this collection.
    [Collection("CSTA")]
    public class CSTATests
    {
        private const string IP = "127.0.0.1";

        private class Notificaciones : ICSTANotificacion
        {
            /// <summary>
            /// Each callback is queued as one line of text in arrival order, so a test can compare
            /// the exact sequence of events with plain string equality.
            /// </summary>
            private readonly BlockingCollection<string> _Recibidas = new BlockingCollection<string>();
            public void OnEstadoLlamando(string extension, string llamante, string marcado) { _Recibidas.Add("Llamando " + extension + " " + llamante + " " + marcado); }
            public void OnEstadoHablando(string extension, string llamante, string marcado) { _Recibidas.Add("Hablando " + extension + " " + llamante + " " + marcado); }
            public void OnEstadoReposo(string extension) { _Recibidas.Add("Reposo " + extension); }
            /// <summary>
            /// TryTake waits at most 3000 ms and leaves s null on timeout, so an event that never
            /// arrives fails the next Assert.Equal instead of blocking the test.
            /// </summary>
            public string Siguiente() { string s; _Recibidas.TryTake(out s, 3000); return s; }
        }

        [Fact]
        public void Conectar_AbreElEnlaceSoloSiHayCentralita()
        {
            // No switchboard is registered at IP yet, so the connection must fail.
            Assert.False(new CSTA.CSTA().Conectar(IP, new Notificaciones()));
            using (CentralitaCSTA centralita = new CentralitaCSTA(IP))
            {
                CSTA.CSTA csta = new CSTA.CSTA();
                Assert.True(csta.Conectar(IP, new Notificaciones()));
                // The switchboard counts one open link for the single Conectar above.
                Assert.Equal(1, centralita.EnlacesAbiertos);
                csta.Desconectar();
            }
        }

        [Fact]
        public void Monitorizar_FalseSinRespuestaPeroLaExtensionQuedaMonitorizada()
        {
            using (CentralitaCSTA centralita = new CentralitaCSTA(IP))
            {
                Notificaciones notificaciones = new Notificaciones();
                CSTA.CSTA csta = new CSTA.CSTA();
                Assert.True(csta.Conectar(IP, notificaciones));
                Assert.True(csta.Monitorizar("100"));
                // While replies are held back, the second Monitorizar must return false.
                centralita.RetenerRespuestas = true;
                Assert.False(csta.Monitorizar("200"));
                centralita.RetenerRespuestas = false;
                // Replies flow again before the event is raised. Its arrival shows that extension
                // 200 was monitored even though Monitorizar reported failure.
                centralita.Llamando("200", "200", "900");
                Assert.Equal("Llamando 200 200 900", notificaciones.Siguiente());
                csta.Desconectar();
            }
        }

        [Fact]
        public void FinMonitorizar_LaExtensionDejaDeNotificarse()
        {
            using (CentralitaCSTA centralita = new CentralitaCSTA(IP))
            {
                Notificaciones notificaciones = new Notificaciones();
                CSTA.CSTA csta = new CSTA.CSTA();
                Assert.True(csta.Conectar(IP, notificaciones));
                csta.Monitorizar("100");
                // The same extension is requested twice. The test expects one FinMonitorizar to be
                // enough to stop its events.
                csta.Monitorizar("100");
                csta.Monitorizar("101");
                csta.FinMonitorizar("100");
                centralita.Llamando("100", "100", "900");
                centralita.Llamando("101", "101", "900");
                // 101's event is the first one taken, although 100's was raised earlier, so the
                // event for the unmonitored 100 was dropped.
                Assert.Equal("Llamando 101 101 900", notificaciones.Siguiente());
                csta.Desconectar();
            }
        }

        [Fact]
        public void FinMonitorizar_LaCentralitaDejaDeMonitorizarEsaExtension()
        {
            using (CentralitaCSTA centralita = new CentralitaCSTA(IP))
            {
                CSTA.CSTA csta = new CSTA.CSTA();
                Assert.True(csta.Conectar(IP, new Notificaciones()));
                Assert.True(csta.Monitorizar("100"));
                Assert.True(csta.Monitorizar("101"));
                csta.FinMonitorizar("100");
                // The switchboard itself must stop monitoring 100 while it keeps 101.
                Assert.False(centralita.Monitorizada("100"));
                Assert.True(centralita.Monitorizada("101"));
                csta.Desconectar();
            }
        }

        [Fact]
        public void Eventos_DeUnaExtensionMonitorizadaLleganAlInterface()
        {
            using (CentralitaCSTA centralita = new CentralitaCSTA(IP))
            {
                Notificaciones notificaciones = new Notificaciones();
                CSTA.CSTA csta = new CSTA.CSTA();
                Assert.True(csta.Conectar(IP, notificaciones));
                Assert.True(csta.Monitorizar("100"));
                // Extension 300 is not monitored, so its event must not be queued ahead of 100's.
                centralita.Llamando("300", "300", "900");
                centralita.Llamando("100", "100", "900");
                centralita.Hablando("100", "100", "900");
                centralita.Reposo("100");
                // The three states must arrive in the order they were raised.
                Assert.Equal("Llamando 100 100 900", notificaciones.Siguiente());
                Assert.Equal("Hablando 100 100 900", notificaciones.Siguiente());
                Assert.Equal("Reposo 100", notificaciones.Siguiente());
                csta.Desconectar();
            }
        }

        [Fact]
        public void Desconectar_SinEnlaceAbiertoNoFalla()
        {
            CSTA.CSTA csta = new CSTA.CSTA();
            Assert.False(csta.Conectar(IP, new Notificaciones()));
            // The test passes only if disconnecting after a failed Conectar throws nothing.
            csta.Desconectar();
        }

        [Fact]
        public void Desconectar_CierraElEnlace()
        {
            using (CentralitaCSTA centralita = new CentralitaCSTA(IP))
            {
                CSTA.CSTA csta = new CSTA.CSTA();
                Assert.True(csta.Conectar(IP, new Notificaciones()));
                Assert.True(csta.Monitorizar("100"));
                csta.Desconectar();
                // Closing releases the link even while an extension is still monitored.
                Assert.Equal(0, centralita.EnlacesAbiertos);
            }
        }
    }
}
