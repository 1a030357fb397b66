extern alias UCSAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using LectorHuellaVirdiLib;
using UCSAPI::RentaLia;
using Xunit;

namespace PAServidor.Tests.Part011
{
    /// <summary>
    /// Part 011: Virdi terminals over the UCSAPI server's stand-in, driven as part 030 does (a
    /// VServidor, VDispositivo subclasses with the database hooks, OnMetodoPeriodico every tick).
    /// </summary>
    [Collection("LectorHuellaVirdiLib")]
    public class LectorHuellaVirdiTests : IDisposable
    {
        private readonly VServidor _Servidor = new VServidor();
        private readonly Notas _Notas = new Notas();
        private UCSAPIClass Ucs => _Servidor.Virdi;

        public LectorHuellaVirdiTests()
        {
            _Servidor.vNotificadorInterfaz = _Notas;
            _Servidor.Iniciar();
        }

        public void Dispose() => _Servidor.Finalizar();

        private class Notas : VNotificadorInterfazBasico
        {
            public readonly List<string> Lineas = new List<string>();
            public override void Escribir(int idTerminal, string direccionIP, string texto) { lock (Lineas) Lineas.Add(idTerminal + ": " + texto); }
        }

        /// <summary>A reader with its database side in memory, as 030's VLectorHuellaVirdi keeps it in BD.</summary>
        private class Lector : VDispositivo
        {
            public Func<IEnumerable<VPermiso>> PermisosBD = () => new VPermiso[0];
            public readonly List<VFichaje> Fichajes = new List<VFichaje>(), Accesos = new List<VFichaje>();
            public readonly List<VPermiso> HuellasGuardadas = new List<VPermiso>();
            public bool FallarGuardado;
            public bool TiempoReal => _DescargaTiempoReal;

            public Lector(VServidor servidor, int id) : base(servidor, id) { }

            public override bool LeerPermisosPresenciaBaseDatos() { foreach (VPermiso p in PermisosBD()) SetPermisoBaseDatos(p); return true; }
            public override bool LeerPermisosAccesosBaseDatos() => LeerPermisosPresenciaBaseDatos();
            public override bool GuardarFichajeEnBaseDatos(VFichaje f) { Fichajes.Add(f); return !FallarGuardado; }
            public override bool GuardarAccesoEnBaseDatos(VFichaje f) { Accesos.Add(f); return !FallarGuardado; }
            public override void GuardarHuellasEnBaseDatos(VPermiso p) => HuellasGuardadas.Add(p);
        }

        private static VPermiso Permiso(int id, string tarjeta = null, byte[] huella = null, string pin = null)
        {
            VPermiso p = new VPermiso { Identificador = id, UsarTarjeta = tarjeta != null, UsarHuella = huella != null, UsarPassword = pin != null, Password = pin };
            if (tarjeta != null) p.CodigosTarjetas.Add(tarjeta);
            if (huella != null)
            {
                VPermiso.Huella h = new VPermiso.Huella { IdDedo = 1 };
                foreach (int m in new[] { 0, 1 }) h.ListaSampleHuella.Add(new VPermiso.SampleHuella { TamDatos = huella.Length, Datos = huella.Select(b => (byte)(b + m)).ToArray() });
                p.Huellas.Add(h);
            }
            return p;
        }

        private Lector Registrar(int id)
        {
            Lector lector = new Lector(_Servidor, id);
            _Servidor.Set(lector);
            return lector;
        }

        /// <summary>Ticks as the service does, letting the terminal answer in between, until the condition holds.</summary>
        private void Ticks(Func<bool> hasta)
        {
            for (int i = 0; i < 200 && !hasta(); i++)
            {
                _Servidor.OnMetodoPeriodico();
                Ucs.EsperarEventos();
            }
            Assert.True(hasta(), string.Join("\n", _Notas.Lineas));
        }

        private static bool En(VDispositivo d, string estado) => d.EstadoDispositivo?.GetNombre() == estado;

        // Job 1: the server starts UCSAPI on 9870; the periodic tick skips the terminal that is not
        // connected and activates the connected one; Finalizar stops the server.
        [Fact]
        public void ElServidorActivaElTerminalConectadoYSeDetiene()
        {
            Lector ausente = Registrar(1), presente = Registrar(2);
            Assert.True(Ucs.Iniciado);
            Assert.Equal(9870, Ucs.Puerto);
            Ucs.ConectarTerminal(2, "127.0.0.1");
            Ucs.EsperarEventos();

            _Servidor.OnMetodoPeriodico();
            Ucs.EsperarEventos();

            Assert.True(En(ausente, "EstadoSinConectar"));
            Assert.False(En(presente, "EstadoSinInicializar") || En(presente, "EstadoSinConectar"));
            Assert.Contains(_Notas.Lineas, l => l.Contains("Se va a activar el dispositivo con identificador 2"));
            _Servidor.Finalizar();
            Assert.False(Ucs.Iniciado);
        }

        // Job 2: the server's events reach the handlers: an unknown terminal is kept unregistered
        // and not started; a registered one starts; the firmware version turns live punches on.
        [Fact]
        public void LosEventosDelServidorLleganALosManejadores()
        {
            Lector lector = Registrar(7);
            Ucs.ConectarTerminal(9, "127.0.0.2");
            Ucs.ConectarTerminal(7, "127.0.0.1");
            Ucs.EnviarVersion(7, "AC6000 v2.1");
            Ucs.EsperarEventos();

            Assert.True(_Servidor.EsIdentificador(9));
            Assert.Contains(_Notas.Lineas, l => l.StartsWith("9: ") && l.Contains("NO ESTA REGISTRADO"));
            Assert.True(En(lector, "EstadoSinInicializar"));
            Assert.Equal("127.0.0.1", lector.DireccionIP);
            Assert.True(lector.TiempoReal);
        }

        // Job 3: one cycle leaves the terminal holding the database users: the one missing from the
        // database is removed, the new one is sent with its card, fingerprint and PIN, and the
        // unchanged one is left alone.
        [Fact]
        public void ElCicloSincronizaLosUsuariosDelTerminal()
        {
            Lector lector = Registrar(3);
            lector.PermisosBD = () => new[] { Permiso(10, tarjeta: "00AB12CD34"), Permiso(11, tarjeta: "0011223344", huella: new byte[] { 1, 2, 3, 4 }, pin: "1234") };
            TerminalVirdi terminal = Ucs.ConectarTerminal(3, "127.0.0.1");
            terminal.Usuarios[10] = new UsuarioVirdi { UserID = 10, IsCard = 1, IsIdentify = 1, Tarjetas = { "00ab12cd34" } };
            terminal.Usuarios[12] = new UsuarioVirdi { UserID = 12, IsFinger = 1 };
            terminal.Usuarios[13] = new UsuarioVirdi { UserID = 13, IsAdmin = 1, IsPassword = 1, Password = "9" };

            Ticks(() => En(lector, "EstadoDesactivado"));

            Assert.Equal(new[] { 10, 11 }, terminal.Usuarios.Keys.OrderBy(k => k));
            UsuarioVirdi nuevo = terminal.Usuarios[11];
            Assert.Equal(new[] { "0011223344" }, nuevo.Tarjetas);
            Assert.Equal("1234", nuevo.Password);
            Assert.Equal(new byte[] { 2, 3, 4, 5 }, nuevo.Huellas.Single().Value[1]);
            Assert.Equal(1, nuevo.IsFinger & nuevo.IsCard & nuevo.IsPassword);
            Assert.DoesNotContain(_Notas.Lineas, l => l.Contains("SOLICITAR ALTA DEL USUARIO 10"));

            // A second cycle finds nothing to change.
            _Notas.Lineas.Clear();
            lector.FechaUltimaActualizacion = DateTime.Now.AddHours(-1);
            Ticks(() => _Notas.Lineas.Any(l => l.Contains("SOLICITAR NUMERO DE USUARIOS")) && En(lector, "EstadoDesactivado"));
            Assert.DoesNotContain(_Notas.Lineas, l => l.Contains("SOLICITAR ALTA") || l.Contains("SOLICITAR BAJA"));
        }

        // Job 3, deferred enrolment: a user enrolled on the terminal has its prints saved to the database.
        [Fact]
        public void UnAltaDiferidaGuardaLasHuellasDelTerminal()
        {
            Lector lector = Registrar(4);
            lector.PermisosBD = () => { VPermiso p = Permiso(20, huella: new byte[] { 9 }); p.Huellas.Clear(); p.EsAltaDiferida = true; return new[] { p }; };
            TerminalVirdi terminal = Ucs.ConectarTerminal(4, "127.0.0.1");
            terminal.Usuarios[20] = new UsuarioVirdi { UserID = 20, IsFinger = 1 };
            terminal.Usuarios[20].Huellas[1] = new List<byte[]> { new byte[] { 5, 6 }, new byte[] { 7, 8 } };

            Ticks(() => En(lector, "EstadoDesactivado"));

            VPermiso guardado = Assert.Single(lector.HuellasGuardadas);
            Assert.Equal(new byte[] { 7, 8 }, guardado.Huellas.Single().ListaSampleHuella[1].Datos);
            Assert.True(terminal.Usuarios.ContainsKey(20));
        }

        // Job 4: downloaded punches become VFichajes (identification, F keys, extended keys) for the
        // attendance table; an access terminal's live punch goes to the access table.
        [Fact]
        public void LosFichajesDescargadosYEnTiempoRealSeGuardan()
        {
            Lector lector = Registrar(5);
            TerminalVirdi terminal = Ucs.ConectarTerminal(5, "127.0.0.1");
            DateTime hora = new DateTime(2024, 5, 6, 7, 8, 9);
            terminal.Registros.Add(new RegistroAccesoVirdi { UserID = 30, Fecha = hora, AuthType = 3, AuthMode = 1 });
            terminal.Registros.Add(new RegistroAccesoVirdi { UserID = 31, Fecha = hora, AuthType = 0, AuthMode = 105 });
            terminal.Registros.Add(new RegistroAccesoVirdi { UserID = 32, Fecha = hora, IsAuthorized = 0 });

            Ticks(() => En(lector, "EstadoDesactivado"));

            Assert.Equal(new[] { 30, 31 }, lector.Fichajes.Select(f => f.IdTrabajador));
            Assert.Equal(hora, lector.Fichajes[0].Fecha);
            Assert.Equal(VFichaje.TipoModoIdentificacion.Tarjeta, lector.Fichajes[0].ModoIdentificacion);
            Assert.Equal(VFichaje.TipoIncidencia.ManualTipo1, lector.Fichajes[0].Incidencia);
            Assert.Equal(VFichaje.TipoModoIdentificacion.Huella, lector.Fichajes[1].ModoIdentificacion);
            Assert.Equal(105, (int)lector.Fichajes[1].Incidencia);
            Assert.Equal(5, lector.Fichajes[0].IdLector);
            Assert.Empty(terminal.Registros);

            lector.DispositivoAccesos = true;
            Ucs.FichajeTiempoReal(5, new RegistroAccesoVirdi { UserID = 33, Fecha = hora, AuthType = 3 });
            Ucs.EsperarEventos();
            Assert.Empty(lector.Accesos);   // this model sends no live punches
            Ucs.EnviarVersion(5, "AC1100");
            Ucs.FichajeTiempoReal(5, new RegistroAccesoVirdi { UserID = 33, Fecha = hora, AuthType = 3 });
            Ucs.EsperarEventos();
            Assert.Equal(33, Assert.Single(lector.Accesos).IdTrabajador);
        }

        // A punch the database refuses stops the download and parks the terminal.
        [Fact]
        public void UnFichajeQueNoSeGuardaDetieneLaDescarga()
        {
            Lector lector = Registrar(6);
            lector.FallarGuardado = true;
            TerminalVirdi terminal = Ucs.ConectarTerminal(6, "127.0.0.1");
            terminal.Registros.Add(new RegistroAccesoVirdi { UserID = 40, Fecha = DateTime.Now });
            terminal.Registros.Add(new RegistroAccesoVirdi { UserID = 41, Fecha = DateTime.Now });

            Ticks(() => lector.Fichajes.Count == 2);

            Assert.True(En(lector, "EstadoDesactivado"));
            Assert.Contains(_Notas.Lineas, l => l.Contains("SE ACTUALIZA ESTADO POR ERROR"));
        }

        // A request to a terminal that went away ends the cycle in error instead of waiting.
        [Fact]
        public void UnTerminalDesconectadoTerminaElCicloConError()
        {
            Lector lector = Registrar(8);
            lector.PermisosBD = () => new[] { Permiso(50, tarjeta: "AAAA000001") };
            Ucs.ConectarTerminal(8, "127.0.0.1");
            Ticks(() => En(lector, "EstadoDarAltaUsuariosBaseDatos"));
            Ucs.DesconectarTerminal(8);

            Ticks(() => En(lector, "EstadoDesactivado"));

            Assert.Contains(_Notas.Lineas, l => l.Contains("AL SOLICITAR EL ALTA DEL USUARIO"));
            Assert.Empty(Ucs.Terminal(8).Usuarios);
        }
    }
}
