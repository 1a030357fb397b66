extern alias UCSAPI;
using System.Linq;
using PAServidor.Tests.Part030;
using UCSAPI::RentaLia;
using Xunit;

namespace PAServidor.Tests.Part011
{
    /// <summary>
    /// Part 011 run by part 030: its VServidor made and started by the service, and its Virdi terminal (-36, access
    /// reader, id 3601) driven through 030's VLectorHuellaVirdi with its database hooks, on the service's ticks.
    /// </summary>
    [Collection("IntegracionBravero")]
    public class VirdiBraveroTests
    {
        private readonly EntornoBravero _E;

        public VirdiBraveroTests(EntornoBravero entorno)
        {
            _E = entorno;
        }

        // The service's start created the UCSAPI server on 9870 and registered the -36 reader; its
        // terminal, once connected, is driven by the service's ticks (it asks for the user count).
        [Fact]
        public void ElServicioIniciaElServidorYActivaElTerminal()
        {
            Assert.True(_E.Virdi.Iniciado);
            Assert.Equal(9870, _E.Virdi.Puerto);
            Assert.True(EntornoBravero.Esperar(() => _E.TerminalVirdi.Registros.Count == 0));
        }

        // The server's events reach the handlers: an unknown terminal is kept unregistered; the firmware
        // version of the registered one turns live punches on, and a live punch is saved as an access.
        [Fact]
        public void LosEventosLleganAlLectorDelServicio()
        {
            _E.Virdi.ConectarTerminal(3699, "127.0.0.37");
            _E.Virdi.EnviarVersion(EntornoBravero.ID_VIRDI, "AC1100");
            _E.Virdi.FichajeTiempoReal(EntornoBravero.ID_VIRDI, new RegistroAccesoVirdi { UserID = _E.IDTrabajador, Fecha = EntornoBravero.HoraFichaje.AddMinutes(30), AuthType = 3 });
            _E.Virdi.EsperarEventos();

            Assert.True(_E.Campo<LectorHuellaVirdiLib.VServidor>("_vServidor").EsIdentificador(3699));
            Assert.True(EntornoBravero.Esperar(() => EntornoBravero.Leer(dc => dc.ACC_Accesos.Any(a => a.IDRecurso == _E.IDVirdi && a.Fecha == EntornoBravero.HoraFichaje.AddMinutes(30))), 5000));
        }

        // The cycle sends the people of the reader's access profile (the worker and his card) and saves the
        // print of the deferred enrolment (Ana) to VIR_Huellas.
        [Fact]
        public void ElCicloEnviaLosUsuariosYGuardaLasHuellasEnroladas()
        {
            Assert.True(EntornoBravero.Esperar(() => _E.TerminalVirdi.Usuarios.TryGetValue(_E.IDTrabajador, out UsuarioVirdi u) && u.Tarjetas.SequenceEqual(new[] { EntornoBravero.TARJETA }) && u.IsCard == 1));
            Assert.True(EntornoBravero.Esperar(() => EntornoBravero.Leer(dc => dc.VIR_Huellas.Any(h => h.IDPersona == _E.IDAna) && !dc.VIR_Personas.Single(p => p.IDPersona == _E.IDAna).AltaDiferida)));
        }

        // The punch in the terminal's log becomes an access of the reader (an access reader: ACC_Accesos).
        [Fact]
        public void ElFichajeDescargadoSeGuardaComoAcceso()
        {
            Assert.True(EntornoBravero.Esperar(() => EntornoBravero.Leer(dc => dc.ACC_Accesos.Any(a => a.IDRecurso == _E.IDVirdi && a.IDPersona == _E.IDTrabajador && a.Fecha == EntornoBravero.HoraFichaje && a.Permitido))));
        }
    }
}
