using System;
using System.Linq;
using System.Text;
using BD;
using PAComun;
using PAComun.ConfiguracionRecursosXML;
using Xunit;

namespace PAServidor.Tests.Part030
{
    [Collection("IntegracionBravero")]
    public class BraveroTests
    {
        private readonly EntornoBravero _E;

        public BraveroTests(EntornoBravero entorno)
        {
            _E = entorno;
        }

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
            Assert.True(Programa.Esperar(() => { lock (_E.Log) return _E.Log.ToString().Contains("Se inicia el servicio de fichajes"); }));
        }

        [Fact]
        public void RespuestaUDP_CambiaLaIPReseteaYGuardaConfiguradoCOM()
        {
            _E.Responder(2, "10.0.0.5");
            Assert.True(_E.HayTrama(t => t[0] == 3 && Encoding.ASCII.GetString(t, 66, 4) == "5101" && t[70] == 127 && t[73] == 1));
            _E.Responder(4, "127.0.0.1", "512D");
            Assert.True(_E.HayTrama(t => t[0] == 5 && t[90] == 0x00 && t[95] == 0xAA));
            Assert.True(Programa.Esperar(() => Leer(dc => ((DispositivoBravero)dc.REC_Recursos.Single(r => r.ID == _E.IDTerminal).LeerConfiguracion()).ConfiguradoCOM), 10000));
            Assert.True(Programa.Esperar(() => _E.Terminal.Pending(), 20000));
        }

        [Fact]
        public void Pantalla_GuardaLaMarcaYLaBorra()
        {
            string fecha = DateTime.Now.ToString("yyMMddHHmm") + "00";
            lock (_E.Marcas)
                _E.Marcas.Enqueue(EntornoBravero.TARJETA + fecha + "11" + "00");
            Assert.True(Programa.Esperar(() => Leer(dc => dc.PREA_Fichajes.Any(f => f.IDTrabajador == _E.IDTrabajador && f.IDRecursoLector == _E.IDPantalla)), 30000));
            Assert.True(Programa.Esperar(() => { lock (_E.Marcas) return _E.Marcas.Count == 0; }, 15000));
            lock (_E.PeticionesPantalla)
                Assert.Contains(_E.PeticionesPantalla, p => p.StartsWith("50A"));
        }
    }
}
