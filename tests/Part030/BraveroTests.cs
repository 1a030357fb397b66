/*
 * Integration tests that drive the service's handling of Bravero devices through one shared
 * environment. Each test usually starts work with ConfigurarCOM, then polls with Programa.Esperar
 * until the expected result shows up. That result may be in the simulated devices' recorded frames
 * and requests, the window's device list, or the BD tables. The environment's collections (Log,
 * PeticionesTerminal, MarcasTerminal, Marcas, PeticionesPantalla) are shared with its device side,
 * so every read here locks the collection itself. Marks are queued before the trigger so the next
 * exchange picks them up. Each test filters on its own date or prefix, because state builds up
 * across tests.
 */
using System;
using System.Linq;
using System.Text;
using BD;
using PAComun;
using PAComun.ConfiguracionRecursosXML;
using Xunit;

namespace PAServidor.Tests.Part030
{
    /// <summary>
    /// Ties the class to the "IntegracionBravero" collection, so its tests share that collection's
    /// fixture and xUnit does not run them in parallel with others in the same collection.
    /// </summary>
    [Collection("IntegracionBravero")]
    public class BraveroTests
    {
        private readonly EntornoBravero _E;

        /// <summary>
        /// The same injected instance serves every test, so queued marks, recorded requests and
        /// database rows carry over from one test to the next.
        /// </summary>
        public BraveroTests(EntornoBravero entorno)
        {
            _E = entorno;
        }

        /// <summary>
        /// Opens a new context on each call so that every poll sees the rows as they are now. The
        /// context is disposed once f returns, so f must produce a finished value (Any, Single, a
        /// property) rather than a deferred query.
        /// </summary>
        private static T Leer<T>(Func<BDDataContext, T> f)
        {
            using (BDDataContext dc = new BDDataContext())
                return f(dc);
        }

        [Fact]
        public void AlIniciar_ListaLosDispositivosYConsultaLaRed()
        {
            Assert.True(_E.HayTrama(t => t.Length == 100 && t[0] == 1 && t[66] == 1));
            Assert.Equal(EntornoBravero.MAC, _E.FilaDispositivo(_E.IDTerminal)?[1]);
            Assert.Equal("127.0.0.1", _E.FilaDispositivo(_E.IDPantalla)?[2]);
            // The log is appended to from elsewhere, so it is read only under its own lock;
            // Esperar's default wait applies.
            Assert.True(Programa.Esperar(() => { lock (_E.Log) return _E.Log.ToString().Contains("Se inicia el servicio de fichajes"); }));
        }

        [Fact]
        public void RespuestaUDP_CambiaLaIPReseteaYGuardaConfiguradoCOM()
        {
            _E.ConfigurarCOM();
            // Besides command byte 3, this frame must carry the text "5101" at offsets 66 to 69
            // and bytes 127 and 1 at offsets 70 and 73; bytes 71 and 72 are not checked.
            Assert.True(_E.HayTrama(t => t[0] == 3 && Encoding.ASCII.GetString(t, 66, 4) == "5101" && t[70] == 127 && t[73] == 1));
            Assert.True(_E.HayTrama(t => t[0] == 5 && t[90] == 0x00 && t[95] == 0xAA));
            // Re-reads the terminal's saved configuration on every poll, for up to 10 s, until
            // ConfiguradoCOM is true.
            Assert.True(Programa.Esperar(() => Leer(dc => ((DispositivoBravero)dc.REC_Recursos.Single(r => r.ID == _E.IDTerminal).LeerConfiguracion()).ConfiguradoCOM), 10000));
            Assert.True(Programa.Esperar(() => { lock (_E.PeticionesTerminal) return _E.PeticionesTerminal.Count > 0; }, 20000));
        }

        /// <summary>
        /// Prefix match, so only the leading command text has to agree; for example, Pedido("566")
        /// matches any recorded request starting with 566.
        /// </summary>
        private bool Pedido(string inicio)
        {
            lock (_E.PeticionesTerminal)
                return _E.PeticionesTerminal.Any(p => p.StartsWith(inicio));
        }

        // On TCP, the unconfigured terminal (no Configuracion.txt, empty default) is set as access-only (access
        // on, attendance off) with its relay time, and saved configured.
        [Fact]
        public void Terminal_SeConfiguraComoSoloAccesos()
        {
            _E.ConfigurarCOM();
            Assert.True(Programa.Esperar(() => Leer(dc => ((DispositivoBravero)dc.REC_Recursos.Single(r => r.ID == _E.IDTerminal).LeerConfiguracion()).Configurado), 40000));
            // Checked once without waiting, so both requests must already be recorded by the time
            // Configurado is saved.
            Assert.True(Pedido("3110211") && Pedido("3110100"));
        }

        // After reading the terminal's (empty) lists, the worker of the terminal's access profile is sent with his
        // card.
        [Fact]
        public void Terminal_RecibeLosPermisosDeLaBaseDeDatos()
        {
            _E.ConfigurarCOM();
            Assert.True(Programa.Esperar(() => Pedido("564" + EntornoBravero.TARJETA), 60000));
            // These are checked right after the card request, so they must have arrived no later
            // than it.
            Assert.True(Pedido("566") && Pedido("576") && Pedido("546"));
        }

        // The terminal's punch (an access of the card, allowed) is saved to ACC_Accesos and deleted from it; the
        // clock is set.
        [Fact]
        public void Terminal_GuardaLasMarcasYPoneLaHora()
        {
            // The offset from HoraFichaje (3 h here, 4 h in the next test) gives each test its own
            // timestamp, so its ACC_Accesos row can be found by Fecha alone.
            DateTime fecha = EntornoBravero.HoraFichaje.AddHours(3);
            lock (_E.MarcasTerminal)
                _E.MarcasTerminal.Enqueue(EntornoBravero.TARJETA + fecha.ToString("yyMMddHHmmss") + "2" + "0" + "00");
            _E.ConfigurarCOM();
            // Fecha is compared exactly, so the second-precision timestamp written as yyMMddHHmmss
            // in the mark must come back unchanged in the stored row.
            Assert.True(Programa.Esperar(() => Leer(dc => dc.ACC_Accesos.Any(a => a.IDRecurso == _E.IDTerminal && a.IDPersona == _E.IDTrabajador && a.Fecha == fecha && a.Permitido)), 60000));
            Assert.True(Programa.Esperar(() => { lock (_E.MarcasTerminal) return _E.MarcasTerminal.Count == 0; }));
            Assert.True(Programa.Esperar(() => Pedido("504"), 10000));
        }

        // An access mark in state 1 (entry) is an allowed access.
        [Fact]
        public void Terminal_GuardaLaEntradaComoPermitida()
        {
            DateTime fecha = EntornoBravero.HoraFichaje.AddHours(4);
            lock (_E.MarcasTerminal)
                _E.MarcasTerminal.Enqueue(EntornoBravero.TARJETA + fecha.ToString("yyMMddHHmmss") + "2" + "1" + "00");
            _E.ConfigurarCOM();
            Assert.True(Programa.Esperar(() => Leer(dc => dc.ACC_Accesos.Any(a => a.IDRecurso == _E.IDTerminal && a.Fecha == fecha)), 60000));
            // Single also fails if the mark was stored twice for this terminal and time.
            Assert.True(Leer(dc => dc.ACC_Accesos.Single(a => a.IDRecurso == _E.IDTerminal && a.Fecha == fecha).Permitido));
        }

        [Fact]
        public void Pantalla_GuardaLaMarcaYLaBorra()
        {
            // Minutes come from the current time and seconds are forced to "00", which gives the
            // 12-digit timestamp the screen mark carries.
            string fecha = DateTime.Now.ToString("yyMMddHHmm") + "00";
            lock (_E.Marcas)
                _E.Marcas.Enqueue(EntornoBravero.TARJETA + fecha + "11" + "00");
            // Only worker and screen are matched, not the time, so any punch by this worker on the
            // screen satisfies the wait.
            Assert.True(Programa.Esperar(() => Leer(dc => dc.PREA_Fichajes.Any(f => f.IDTrabajador == _E.IDTrabajador && f.IDRecursoLector == _E.IDPantalla)), 30000));
            Assert.True(Programa.Esperar(() => { lock (_E.Marcas) return _E.Marcas.Count == 0; }, 15000));
            lock (_E.PeticionesPantalla)
                Assert.Contains(_E.PeticionesPantalla, p => p.StartsWith("50A"));
        }
    }
}
