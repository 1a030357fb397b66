using System;
using System.Linq;
using Xunit;

namespace PAServidor.Tests.Part030
{
    /// <summary>
    /// Issue 030-b, job 4 (and the window of job 5): the -97 XPass2 card reader (id 9701, attendance, pending
    /// configuration) that the service's start made, on the BioStar 2 stand-in, driven by the service's ticks.
    /// </summary>
    [Collection("IntegracionBravero")]
    public class XPass2Tests
    {
        private readonly EntornoBravero _E;

        public XPass2Tests(EntornoBravero entorno)
        {
            _E = entorno;
        }

        // Configured (clock, log cleared), then the reader's users are read, the database's worker card written.
        [Fact]
        public void ConfiguraElLectorYLeEscribeLosUsuarios()
        {
            Assert.True(EntornoBravero.Esperar(() => _E.XPass2.Usuarios.Values.Any(u => u.Tarjetas.Any(t => t.Skip(27).SequenceEqual(new byte[] { 0x1A, 0, 0, 0, 0xC1 })))));
            Assert.InRange(_E.XPass2.Hora, (uint)(DateTime.Now.AddMinutes(-5) - new DateTime(1970, 1, 1)).TotalSeconds, uint.MaxValue);
        }

        // A card pass on the reader is downloaded and saved as the worker's punch.
        [Fact]
        public void LosEventosSeGuardanComoFichajes()
        {
            // Other parts' workers with cards are on the attendance reader too: the pass is the worker's card.
            string usuario = null;
            Assert.True(EntornoBravero.Esperar(() => (usuario = _E.XPass2.Usuarios.FirstOrDefault(u => u.Value.Tarjetas.Any(t => t.Skip(27).SequenceEqual(new byte[] { 0x1A, 0, 0, 0, 0xC1 }))).Key) != null));
            DateTime hora = EntornoBravero.HoraFichaje.AddHours(2);
            _E.XPass2.Registrar(0x1006, usuario, hora);

            Assert.True(EntornoBravero.Esperar(() => EntornoBravero.Leer(dc => dc.PREA_Fichajes.Any(f => f.IDRecursoLector == _E.IDXPass2 && f.IDTrabajador == _E.IDTrabajador && f.Fecha == hora))));
        }

        // 030-b job 5: each family's notifier keeps its reader's row in the window.
        [Fact]
        public void LaVentanaListaLosLectoresDeCadaFamilia()
        {
            foreach (int id in new[] { EntornoBravero.ID_VIRDI, EntornoBravero.ID_XPASS, EntornoBravero.ID_XPASS2, _E.IDZK })
                Assert.True(EntornoBravero.Esperar(() => _E.FilaDispositivo(id)?[4]?.Length > 0, 10000), id.ToString());
            Assert.True(EntornoBravero.Esperar(() => _E.FilaDispositivo(EntornoBravero.ID_XPASS2)[4] == "EnReposo", 30000));
        }
    }
}
