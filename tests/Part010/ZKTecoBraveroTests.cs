using System;
using System.Linq;
using PAServidor.Tests.Part030;
using Xunit;
using zkemkeeper;

namespace PAServidor.Tests.Part010
{
    /// <summary>
    /// Part 010 run by part 030: the service's ZKServidor with its -601 reader (access, at 127.0.0.61) added and
    /// connected at the start, driven through 030's ZKLectorHuellaZKTeco with its database hooks on the service's ticks.
    /// </summary>
    [Collection("IntegracionBravero")]
    public class ZKTecoBraveroTests
    {
        private readonly EntornoBravero _E;

        public ZKTecoBraveroTests(EntornoBravero entorno)
        {
            _E = entorno;
        }

        // The reader of the -601 resource was added under the resource's id and connected (its row in the
        // window shows the MAC read from it).
        [Fact]
        public void ElServicioAñadeYConectaElLector()
        {
            Assert.True(EntornoBravero.Esperar(() => _E.FilaDispositivo(_E.IDZK)?[1] == _E.ZK.MAC, 10000));
            Assert.Equal(EntornoBravero.IP_ZK, _E.FilaDispositivo(_E.IDZK)[2]);
        }

        // Connecting set the reader's clock.
        [Fact]
        public void ConectarPoneElRelojEnHora()
        {
            Assert.Equal(TimeSpan.Zero, _E.ZK.DesfaseReloj);
        }

        // The cycle writes the worker of the access profile with his card (the code after its first two
        // characters, in decimal), his print and his verification style.
        [Fact]
        public void ElCicloEscribeLosUsuariosDelPerfil()
        {
            string id = _E.IDTrabajador.ToString();
            Assert.True(EntornoBravero.Esperar(() => _E.ZK.Usuarios.TryGetValue(id, out LectorZKTeco.Usuario u) && u.Plantillas.ContainsKey(6)));
            LectorZKTeco.Usuario usuario = _E.ZK.Usuarios[id];
            Assert.Equal(("Luis Gil", "193", "PLANTILLA-BD", 0x80), (usuario.Nombre, usuario.Tarjeta, usuario.Plantillas[6], usuario.EstiloVerificacion));
        }

        // The access in the reader's log is saved to ACC_Accesos (a card access) and removed from the reader.
        [Fact]
        public void LosAccesosSeGuardanYSeBorranDelLector()
        {
            Assert.True(EntornoBravero.Esperar(() => EntornoBravero.Leer(dc => dc.ACC_Accesos.Any(a => a.IDRecurso == _E.IDZK && a.IDPersona == _E.IDTrabajador
                && a.Fecha == EntornoBravero.HoraFichaje && a.IDTipoIdentificacion == (byte)global::BD.ACC_TipoIdentificacion.EnumTipoSistema.Tarjeta))));
            Assert.True(EntornoBravero.Esperar(() => _E.ZK.Registros.Count == 0));
        }

        // Ana's print, enrolled on the reader, is saved to ZK_Huellas and her deferred enrolment cleared.
        [Fact]
        public void LasHuellasEnroladasSeGuardan()
        {
            Assert.True(EntornoBravero.Esperar(() => EntornoBravero.Leer(dc => dc.ZK_Huellas.Any(h => h.IDPersona == _E.IDAna && h.FingerID == 2 && h.Plantilla == "PLANTILLA-LECTOR")
                && !dc.ZK_Personas.Single(p => p.IDPersona == _E.IDAna).AltaDiferida)));
        }
    }
}
