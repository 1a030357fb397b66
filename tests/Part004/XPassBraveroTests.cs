using System;
using System.Linq;
using BSSDKLib;
using PAComun;
using PAComun.ConfiguracionRecursosXML;
using PAServidor.Tests.Part030;
using Xunit;

namespace PAServidor.Tests.Part004
{
    /// <summary>
    /// Part 004 run by part 030: its -45 X-Pass reader (id 4501, attendance, pending configuration) made by the service's
    /// start as a SprDispositivo, on the BioStar 1 stand-in, driven by the service's ticks.
    /// </summary>
    [Collection("IntegracionBravero")]
    public class XPassBraveroTests
    {
        private readonly EntornoBravero _E;

        public XPassBraveroTests(EntornoBravero entorno)
        {
            _E = entorno;
        }

        // The start initialised the SDK and listed the reader.
        [Fact]
        public void ElInicioListaElLector()
        {
            Assert.Equal("127.0.0.1", _E.FilaDispositivo(EntornoBravero.ID_XPASS)?[2]);
        }

        // The sync writes the worker's card (attendance: every card of a worker) in the reader's built-in
        // always-open group, which the attendance schedule and group of the database map to (none written).
        [Fact]
        public void LaSincronizacionEscribeLosUsuariosEnElGrupoSiempre()
        {
            Assert.True(EntornoBravero.Esperar(() => _E.XPass.Usuarios.Any(u => u.cardCustomID == 0x1A && u.cardID == 0xC1 && u.accessGroupMask == DispositivoSupremaLib.SprGrupo.IdGrupoSiempre)));
            Assert.Empty(_E.XPass.Horarios);
            Assert.Empty(_E.XPass.Grupos);
        }

        // A card pass in the reader's log is saved as the worker's punch, and the next event to read is kept in
        // the resource's configuration.
        [Fact]
        public void LosEventosSeGuardanComoFichajes()
        {
            // Other parts' workers with cards are on the attendance reader too: the pass is the worker's card.
            BSSDK.BEUserHdr? usuario = null;
            Assert.True(EntornoBravero.Esperar(() => (usuario = _E.XPass.Usuarios.Cast<BSSDK.BEUserHdr?>().FirstOrDefault(u => u.Value.cardCustomID == 0x1A && u.Value.cardID == 0xC1)) != null));
            DateTime hora = EntornoBravero.HoraFichaje.AddHours(1);
            int segundos = (int)(hora - new DateTime(1970, 1, 1)).TotalSeconds;
            lock (_E.XPass.Registro)
                _E.XPass.Registro.Add(new BSSDK.BSLogRecord { eventType = (byte)BSSDK.EventTypes.E_EVENT_CARD_SUCCESS, eventTime = segundos, userID = usuario.Value.userID });

            Assert.True(EntornoBravero.Esperar(() => EntornoBravero.Leer(dc => dc.PREA_Fichajes.Any(f => f.IDRecursoLector == _E.IDXPass && f.IDTrabajador == _E.IDTrabajador && f.Fecha == hora))));
            Assert.Equal(segundos + 1, EntornoBravero.Leer(dc => ((TarjeteroXPass)dc.REC_Recursos.Single(r => r.ID == _E.IDXPass).LeerConfiguracion()).NextEventoDescargar));
        }

        // The pending reader got its clock, an empty log and the relay pulses of its resource, and is saved as
        // configured.
        [Fact]
        public void ElLectorPendienteSeConfigura()
        {
            Assert.True(EntornoBravero.Esperar(() => !EntornoBravero.Leer(dc => ((TarjeteroXPass)dc.REC_Recursos.Single(r => r.ID == _E.IDXPass).LeerConfiguracion()).PendienteConfigurar)));
            Assert.InRange(_E.XPass.Hora, (int)(DateTime.Now.AddMinutes(-5) - new DateTime(1970, 1, 1)).TotalSeconds, int.MaxValue);
            BSSDK.BSOutputEvent rele = _E.XPass.Salida.outputEvent[0];
            Assert.Equal((1, (ushort)3000, (ushort)2), (_E.XPass.Salida.numOfEvent, rele.high, rele.count));
        }

        // The LAN search found the reader at another address and wrote it the resource's address, mask, gateway
        // and port.
        [Fact]
        public void ElServidorUDPEscribeLaRedDelLector()
        {
            Assert.Equal(("127.0.0.1", "255.0.0.0", "127.0.0.254", 1470, false), (_E.XPass.DireccionIP, _E.XPass.MascaraRed, _E.XPass.Gateway, _E.XPass.Puerto, _E.XPass.DHCP));
        }
    }
}
