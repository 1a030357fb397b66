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
        private readonly ZKServidor _Servidor = new ZKServidor();
        private readonly Notas _Notas = new Notas();
        private readonly List<LectorZKTeco> _Lectores = new List<LectorZKTeco>();

        public LectorHuellaZKTecoTests()
        {
            _Servidor.NotificadorInterfaz = _Notas;
        }

        public void Dispose()
        {
            _Servidor.Finalizar();
            _Lectores.ForEach(l => l.Retirar());
        }

        private class Notas : ZKNotificadorInterfazBasico
        {
            public readonly List<string> Lineas = new List<string>();
            public override void Escribir(int idTerminal, string direccionMAC, string direccionIP, string texto) => Lineas.Add(idTerminal + ": " + texto);
        }

        /// <summary>A reader with its database side in memory, as 030's ZKLectorHuellaZKTeco keeps it in BD.</summary>
        private class Lector : ZKDispositivo
        {
            public Func<IEnumerable<ZKUsuario>> UsuariosBD = () => new ZKUsuario[0];
            public List<ZKIncidencia> IncidenciasBD = new List<ZKIncidencia>();
            public readonly List<ZKAcceso> Fichajes = new List<ZKAcceso>(), Accesos = new List<ZKAcceso>();
            public readonly List<ZKUsuario> HuellasGuardadas = new List<ZKUsuario>();

            public Lector(ZKServidor servidor, string ip) : base(servidor, ip) { }

            public override bool LeerUsuariosBaseDatos() { foreach (ZKUsuario u in UsuariosBD()) UsuariosBBDD[u.EnrollNumber] = u; return true; }
            public override List<ZKIncidencia> LeerIncidenciasBaseDatos() => IncidenciasBD.Select(i => new ZKIncidencia { Identificador = i.Identificador, Texto = i.Texto }).ToList();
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
            Lector lector = new Lector(_Servidor, ip) { IdentificadorDispositivo = id };
            _Servidor.AddDispositivo(lector);
            _Servidor.ConectarDispositivo(lector);
            return lector;
        }

        private void Ticks(Func<bool> hasta)
        {
            for (int i = 0; i < 200 && !hasta(); i++) _Servidor.OnMetodoPeriodico();
            Assert.True(hasta(), string.Join("\n", _Notas.Lineas));
        }

        private static bool En(ZKDispositivo d, string estado) => d.EstadoDispositivo?.GetType().Name == estado;

        private static ZKUsuario Usuario(string id, string tarjetaRFID = null, string plantilla = null, string pin = null)
        {
            ZKUsuario u = new ZKUsuario { EnrollNumber = id, Name = "Persona " + id, Password = pin, Enabled = true, Privilege = ZKUsuario.Privilegio.Usuario,
                UsarTarjeta = tarjetaRFID != null, UsarHuella = plantilla != null, UsarPassword = pin != null, Huellas = new List<ZKUsuario.Huella>(),
                VerifyStyle = ZKUsuario.EstiloVerificacion.FP_OR_PW_OR_RF };
            if (tarjetaRFID != null) u.CodigoTarjetaRFID = tarjetaRFID;
            if (plantilla != null) u.Huellas.Add(new ZKUsuario.Huella { IdDedo = 6, Plantilla = plantilla, Longitud = plantilla.Length });
            return u;
        }

        // Job 1: identifiers are handed out from the highest one; a new reader waits unconnected;
        // the tick skips a reader that is not connected and activates the connected one; Finalizar
        // disconnects.
        [Fact]
        public void ElServidorActivaElLectorConectadoYLoDesconectaAlFinal()
        {
            LectorZKTeco aparato = Aparato("127.0.0.12");
            Lector ausente = new Lector(_Servidor, "127.0.0.11") { IdentificadorDispositivo = 4 };
            _Servidor.AddDispositivo(ausente);
            Lector lector = Conectado("127.0.0.12");

            Assert.Equal(5, lector.IdentificadorDispositivo);
            Assert.True(En(ausente, "EstadoSinConectar"));
            Assert.Equal(1, aparato.Conexiones);
            _Servidor.OnMetodoPeriodico();
            Assert.True(En(lector, "EstadoInicializarIncidencias"));
            Assert.Contains(_Notas.Lineas, l => l.Contains("Se va a activar el dispositivo con identificador 5"));

            _Servidor.Finalizar();
            Assert.Equal(0, aparato.Conexiones);
            Assert.True(En(lector, "EstadoSinConectar"));
        }

        // Job 2: connecting sets the reader's clock and reads its MAC, serial number and firmware;
        // a reader that refuses the communication password is not connected.
        [Fact]
        public void ConectarPoneLaHoraYLeeLosDatosDelLector()
        {
            LectorZKTeco aparato = Aparato("127.0.0.21");
            Lector lector = Conectado("127.0.0.21");

            Assert.Equal(TimeSpan.Zero, aparato.DesfaseReloj);
            Assert.Equal("00:17:61:AA:BB:21", lector.DireccionMAC);
            Assert.Equal("SN127.0.0.21", lector.NumeroSerie);
            Assert.Equal("Ver 6.60", lector.VersionFirmware);

            Aparato("127.0.0.22").ClaveComunicacion = 1234;
            Lector rechazado = new Lector(_Servidor, "127.0.0.22");
            _Servidor.AddDispositivo(rechazado);
            Assert.False(_Servidor.ConectarDispositivo(rechazado));
            Assert.Null(rechazado.DireccionMAC);
        }

        // Job 3: one cycle leaves on the reader the work codes and users of the database: the
        // stale user is removed, the new one written with card, template and PIN, and the reader is
        // enabled again afterwards.
        [Fact]
        public void ElCicloSincronizaIncidenciasYUsuarios()
        {
            LectorZKTeco aparato = Aparato("127.0.0.31");
            aparato.Usuarios["7"] = new LectorZKTeco.Usuario { EnrollNumber = "7", Nombre = "Antigua", EstiloVerificacion = 0x81 };
            aparato.WorkCodes[9] = "Vieja";
            Lector lector = Conectado("127.0.0.31");
            lector.IncidenciasBD = new List<ZKIncidencia> { new ZKIncidencia { Identificador = 1, Texto = "Médico" }, new ZKIncidencia { Identificador = 2, Texto = "Comida" } };
            lector.UsuariosBD = () => new[] { Usuario("8", tarjetaRFID: "0x00A1B2C3", plantilla: "TPL-8-derecho", pin: "4321") };

            Ticks(() => En(lector, "EstadoDesactivado"));

            Assert.Equal(new[] { "Médico", "Comida" }, aparato.WorkCodes.Values);
            LectorZKTeco.Usuario nuevo = Assert.Single(aparato.Usuarios.Values);
            Assert.Equal("8", nuevo.EnrollNumber);
            Assert.Equal("Persona 8", nuevo.Nombre);
            Assert.Equal("10597059", nuevo.Tarjeta);
            Assert.Equal("4321", nuevo.Password);
            Assert.Equal("TPL-8-derecho", nuevo.Plantillas[6]);
            Assert.Equal(0x80, nuevo.EstiloVerificacion);
            Assert.True(aparato.Habilitado);
            Assert.Equal(0, aparato.Conexiones);
        }

        // Job 4: accesses go to the attendance or access table by the reader's control type and
        // leave the reader; a later download only asks for the range since the last saved one.
        [Fact]
        public void LosAccesosSeGuardanSegunElTipoDeControlYSeBorranDelLector()
        {
            LectorZKTeco aparato = Aparato("127.0.0.41");
            DateTime hora = DateTime.Now.AddMinutes(-5);
            hora = hora.AddTicks(-(hora.Ticks % TimeSpan.TicksPerSecond));
            aparato.Registros.Add(new LectorZKTeco.Registro { EnrollNumber = "8", Fecha = hora, Tipo = 1, ModoVerificacion = 4, WorkCode = 2 });
            Lector lector = Conectado("127.0.0.41");
            lector.TipoControl = ZKDispositivo.TipoControlDispositivo.Dispositivo_Presencia;

            Ticks(() => En(lector, "EstadoDesactivado"));

            ZKAcceso fichaje = Assert.Single(lector.Fichajes);
            Assert.Equal("8", fichaje.EnrollNumber);
            Assert.Equal(hora, fichaje.Fecha);
            Assert.Equal(ZKAcceso.TipoAcceso.Salida, fichaje.Tipo);
            Assert.Equal(ZKAcceso.ModoVerificacionAcceso.Tarjeta, fichaje.ModoVerificacion);
            Assert.Equal(2, fichaje.WorkCode);
            Assert.Empty(aparato.Registros);

            // Idle: after SegundosDescarga the reader is asked again, for the new access only.
            lector.TipoControl = ZKDispositivo.TipoControlDispositivo.Accesos;
            lector.SegundosDescarga = 0;
            aparato.Registros.Add(new LectorZKTeco.Registro { EnrollNumber = "9", Fecha = hora.AddMinutes(1), ModoVerificacion = 8 });
            aparato.Registros.Add(new LectorZKTeco.Registro { EnrollNumber = "10", Fecha = hora.AddMinutes(-1) });
            Ticks(() => lector.Accesos.Count > 0 && En(lector, "EstadoDesactivado"));
            Assert.Equal("9", Assert.Single(lector.Accesos).EnrollNumber);
            Assert.Equal(ZKAcceso.ModoVerificacionAcceso.Huella_y_PIN, lector.Accesos[0].ModoVerificacion);
            Assert.Single(lector.Fichajes);
        }

        // Job 5: for a deferred enrolment, the prints enrolled on the reader are saved to the
        // database and nothing is sent back.
        [Fact]
        public void LasHuellasEnroladasEnElLectorSeGuardan()
        {
            LectorZKTeco aparato = Aparato("127.0.0.51");
            aparato.Usuarios["12"] = new LectorZKTeco.Usuario { EnrollNumber = "12", Nombre = "Persona 12", EstiloVerificacion = 0x81 };
            aparato.Usuarios["12"].Plantillas[3] = "PLANTILLA-DEL-LECTOR";
            Lector lector = Conectado("127.0.0.51");
            ZKUsuario diferido = Usuario("12", plantilla: "x");
            diferido.Huellas.Clear();
            diferido.EsAltaDiferida = true;
            diferido.VerifyStyle = ZKUsuario.EstiloVerificacion.FP;
            lector.UsuariosBD = () => new[] { diferido };

            Ticks(() => En(lector, "EstadoDesactivado"));

            ZKUsuario guardado = Assert.Single(lector.HuellasGuardadas);
            Assert.Equal("PLANTILLA-DEL-LECTOR", guardado.Huellas.Single(h => h.IdDedo == 3).Plantilla);
            Assert.DoesNotContain(_Notas.Lineas, l => l.Contains("SOLICITAR ALTA"));
        }
    }
}
