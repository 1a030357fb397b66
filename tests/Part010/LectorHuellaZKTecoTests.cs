/*
 * Drives a `ZKServidor` against simulated `LectorZKTeco` devices reachable at loopback addresses.
 * A `ZKDispositivo` subclass keeps the database side in lists and delegates, so a test can feed
 * users and incidents in and read stored punches, accesses and fingerprints back. Helpers register
 * and connect readers and tick the server's periodic method until a condition holds. They match
 * the state by its type name and build users with only the credentials given. The server's notes
 * are collected so that a failed wait reports them. Disposal stops the server before removing the
 * simulated devices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LectorHuellaZKTecoLib;
using Xunit;
using zkemkeeper;

namespace PAServidor.Tests.Part010
{
    /// <summary>
    /// Part 010: ZKTeco readers over the zkemkeeper stand-in, driven as part 030 does (a ZKServidor,
    /// ZKDispositivo subclasses with the database hooks, OnMetodoPeriodico every tick).
    /// </summary>
    [Collection("LectorHuellaZKTecoLib")]
    public class LectorHuellaZKTecoTests : IDisposable
    {
        /// <summary>
        /// One server per test instance, since xUnit creates a new class instance for each test.
        /// </summary>
        private readonly ZKServidor _Servidor = new ZKServidor();
        private readonly Notas _Notas = new Notas();
        /// <summary>
        /// Every simulated device created, so `Dispose` can remove them all.
        /// </summary>
        private readonly List<LectorZKTeco> _Lectores = new List<LectorZKTeco>();

        public LectorHuellaZKTecoTests()
        {
            // Set before any reader is added, so every note from the server is captured.
            _Servidor.NotificadorInterfaz = _Notas;
        }

        public void Dispose()
        {
            // The server is finished first, so no tick can reach a device after it is removed.
            _Servidor.Finalizar();
            _Lectores.ForEach(l => l.Retirar());
        }

        private class Notas : ZKNotificadorInterfazBasico
        {
            public readonly List<string> Lineas = new List<string>();
            /// <summary>
            /// Keeps only the terminal id and text of each note; the MAC and IP are dropped.
            /// </summary>
            public override void Escribir(int idTerminal, string direccionMAC, string direccionIP, string texto) => Lineas.Add(idTerminal + ": " + texto);
        }

        /// <summary>A reader with its database side in memory, as 030's ZKLectorHuellaZKTeco keeps it in BD.</summary>
        private class Lector : ZKDispositivo
        {
            /// <summary>
            /// A delegate rather than a list, so a test can change the users returned on later
            /// reads.
            /// </summary>
            public Func<IEnumerable<ZKUsuario>> UsuariosBD = () => new ZKUsuario[0];
            public List<ZKIncidencia> IncidenciasBD = new List<ZKIncidencia>();
            public readonly List<ZKAcceso> Fichajes = new List<ZKAcceso>(), Accesos = new List<ZKAcceso>();
            public readonly List<ZKUsuario> HuellasGuardadas = new List<ZKUsuario>();

            public Lector(ZKServidor servidor, string ip) : base(servidor, ip) { }

            /// <summary>
            /// Users are stored by `EnrollNumber`; a duplicate number keeps the last one.
            /// </summary>
            public override bool LeerUsuariosBaseDatos() { foreach (ZKUsuario u in UsuariosBD()) UsuariosBBDD[u.EnrollNumber] = u; return true; }
            /// <summary>
            /// Returns copies, so changes the device logic makes to incidents do not alter
            /// `IncidenciasBD`.
            /// </summary>
            public override List<ZKIncidencia> LeerIncidenciasBaseDatos() => IncidenciasBD.Select(i => new ZKIncidencia { Identificador = i.Identificador, Texto = i.Texto }).ToList();
            /// <summary>
            /// The hooks record the record and always report success.
            /// </summary>
            public override bool GuardarFichajeEnBaseDatos(ZKAcceso a) { Fichajes.Add(a); return true; }
            public override bool GuardarAccesoEnBaseDatos(ZKAcceso a) { Accesos.Add(a); return true; }
            public override void GuardarHuellasEnBaseDatos(ZKUsuario u) => HuellasGuardadas.Add(u);
        }

        private LectorZKTeco Aparato(string ip)
        {
            LectorZKTeco aparato = new LectorZKTeco(ip) { MAC = "00:17:61:AA:BB:" + ip.Substring(ip.Length - 2), NumeroSerie = "SN" + ip, Firmware = "Ver 6.60", DesfaseReloj = TimeSpan.FromHours(2) };
            _Lectores.Add(aparato);
            return aparato;
        }

        private Lector Conectado(string ip, int id = 0)
        {
            // The id defaults to 0; a reader must be added to the server before
            // `ConectarDispositivo` is called on it.
            Lector lector = new Lector(_Servidor, ip) { IdentificadorDispositivo = id };
            _Servidor.AddDispositivo(lector);
            _Servidor.ConectarDispositivo(lector);
            return lector;
        }

        private void Ticks(Func<bool> hasta)
        {
            // At most 200 ticks; the condition is checked before each one, so a condition that
            // already holds costs no tick.
            for (int i = 0; i < 200 && !hasta(); i++) _Servidor.OnMetodoPeriodico();
            // On failure the message lists every note the server wrote.
            Assert.True(hasta(), string.Join("\n", _Notas.Lineas));
        }

        /// <summary>
        /// False when the device has no state yet.
        /// </summary>
        private static bool En(ZKDispositivo d, string estado) => d.EstadoDispositivo?.GetType().Name == estado;

        /// <summary>
        /// Each credential given switches on its `Usar` flag. The fingerprint goes on finger 6 with
        /// `Longitud` equal to the template's character count.
        /// </summary>
        private static ZKUsuario Usuario(string id, string tarjetaRFID = null, string plantilla = null, string pin = null)
        {
            ZKUsuario u = new ZKUsuario { EnrollNumber = id, Name = "Persona " + id, Password = pin, Enabled = true, Privilege = ZKUsuario.Privilegio.Usuario,
                UsarTarjeta = tarjetaRFID != null, UsarHuella = plantilla != null, UsarPassword = pin != null, Huellas = new List<ZKUsuario.Huella>(),
                VerifyStyle = ZKUsuario.EstiloVerificacion.FP_OR_PW_OR_RF };
            if (tarjetaRFID != null) u.CodigoTarjetaRFID = tarjetaRFID;
            if (plantilla != null) u.Huellas.Add(new ZKUsuario.Huella { IdDedo = 6, Plantilla = plantilla, Longitud = plantilla.Length });
            return u;
        }

        // Connecting sets the reader's clock and reads its MAC, serial number and firmware;
        // a reader that refuses the communication password is not connected.
        [Fact]
        public void ConectarPoneLaHoraYLeeLosDatosDelLector()
        {
            LectorZKTeco aparato = Aparato("127.0.0.21");
            Lector lector = Conectado("127.0.0.21");

            // The two-hour offset set in `Aparato` is zero after connecting, which shows the
            // connection wrote the clock.
            Assert.Equal(TimeSpan.Zero, aparato.DesfaseReloj);
            Assert.Equal("00:17:61:AA:BB:21", lector.DireccionMAC);
            Assert.Equal("SN127.0.0.21", lector.NumeroSerie);
            Assert.Equal("Ver 6.60", lector.VersionFirmware);

            // The device at .22 demands communication password 1234. The `Lector` below is created
            // without any password being set on it, and its connection is refused.
            Aparato("127.0.0.22").ClaveComunicacion = 1234;
            Lector rechazado = new Lector(_Servidor, "127.0.0.22");
            _Servidor.AddDispositivo(rechazado);
            Assert.False(_Servidor.ConectarDispositivo(rechazado));
            // A refused connection reads none of the device's data, so the MAC stays null.
            Assert.Null(rechazado.DireccionMAC);
        }

    }
}
