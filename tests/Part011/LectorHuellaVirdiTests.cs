/*
 * The extern alias `UCSAPI` brings in the `RentaLia` types of the aliased assembly, so
 * `UCSAPIClass` and the terminal types resolve to it. The tests drive a `VServidor` against
 * simulated Virdi terminals reachable through `_Servidor.Virdi`. A `VDispositivo` subclass keeps
 * the database side in memory and can be told to fail saves. `Ticks` alternates the server's
 * periodic method with waiting for terminal events until a condition holds. Each test registers a
 * reader, connects its terminal, ticks to a named state and checks the server's notes.
 */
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
        /// <summary>
        /// A new server for each test instance, started in the constructor and finished in
        /// `Dispose`.
        /// </summary>
        private readonly VServidor _Servidor = new VServidor();
        private readonly Notas _Notas = new Notas();
        /// <summary>
        /// The terminal side the tests connect, disconnect and inspect.
        /// </summary>
        private UCSAPIClass Ucs => _Servidor.Virdi;

        public LectorHuellaVirdiTests()
        {
            // The notifier is set before `Iniciar`, so notes written during startup are captured.
            _Servidor.vNotificadorInterfaz = _Notas;
            _Servidor.Iniciar();
        }

        public void Dispose() => _Servidor.Finalizar();

        private class Notas : VNotificadorInterfazBasico
        {
            public readonly List<string> Lineas = new List<string>();
            /// <summary>
            /// Writes are locked, since notes may come from more than one thread.
            /// </summary>
            public override void Escribir(int idTerminal, string direccionIP, string texto) { lock (Lineas) Lineas.Add(idTerminal + ": " + texto); }
        }

        /// <summary>A reader with its database side in memory, as 030's VLectorHuellaVirdi keeps it in BD.</summary>
        private class Lector : VDispositivo
        {
            public Func<IEnumerable<VPermiso>> PermisosBD = () => new VPermiso[0];
            public readonly List<VFichaje> Fichajes = new List<VFichaje>(), Accesos = new List<VFichaje>();
            public readonly List<VPermiso> HuellasGuardadas = new List<VPermiso>();
            public bool FallarGuardado;
            /// <summary>
            /// Exposes the base class's real-time download flag to the tests.
            /// </summary>
            public bool TiempoReal => _DescargaTiempoReal;

            public Lector(VServidor servidor, int id) : base(servidor, id) { }

            /// <summary>
            /// Both permission reads load the same `PermisosBD` list through `SetPermisoBaseDatos`.
            /// </summary>
            public override bool LeerPermisosPresenciaBaseDatos() { foreach (VPermiso p in PermisosBD()) SetPermisoBaseDatos(p); return true; }
            public override bool LeerPermisosAccesosBaseDatos() => LeerPermisosPresenciaBaseDatos();
            /// <summary>
            /// The record is kept even when the save reports failure, so `Fichajes` counts every
            /// attempt.
            /// </summary>
            public override bool GuardarFichajeEnBaseDatos(VFichaje f) { Fichajes.Add(f); return !FallarGuardado; }
            public override bool GuardarAccesoEnBaseDatos(VFichaje f) { Accesos.Add(f); return !FallarGuardado; }
            public override void GuardarHuellasEnBaseDatos(VPermiso p) => HuellasGuardadas.Add(p);
        }

        private static VPermiso Permiso(int id, string tarjeta = null, byte[] huella = null, string pin = null)
        {
            // Each credential given switches on its `Usar` flag; a null PIN also leaves `Password`
            // null.
            VPermiso p = new VPermiso { Identificador = id, UsarTarjeta = tarjeta != null, UsarHuella = huella != null, UsarPassword = pin != null, Password = pin };
            if (tarjeta != null) p.CodigosTarjetas.Add(tarjeta);
            if (huella != null)
            {
                VPermiso.Huella h = new VPermiso.Huella { IdDedo = 1 };
                // Two samples are added for finger 1. The second has every byte plus one, wrapping
                // 255 to 0 through the byte cast, so the samples differ.
                foreach (int m in new[] { 0, 1 }) h.ListaSampleHuella.Add(new VPermiso.SampleHuella { TamDatos = huella.Length, Datos = huella.Select(b => (byte)(b + m)).ToArray() });
                p.Huellas.Add(h);
            }
            return p;
        }

        private Lector Registrar(int id)
        {
            Lector lector = new Lector(_Servidor, id);
            // `Set` registers the reader with the server under its id.
            _Servidor.Set(lector);
            return lector;
        }

        /// <summary>Ticks as the service does, letting the terminal answer in between, until the condition holds.</summary>
        private void Ticks(Func<bool> hasta)
        {
            // Up to 200 rounds; waiting for events between ticks lets the terminal's answers be
            // handled before the next tick.
            for (int i = 0; i < 200 && !hasta(); i++)
            {
                _Servidor.OnMetodoPeriodico();
                Ucs.EsperarEventos();
            }
            Assert.True(hasta(), string.Join("\n", _Notas.Lineas));
        }

        /// <summary>
        /// Compares the state's `GetNombre()`; false when there is no state yet.
        /// </summary>
        private static bool En(VDispositivo d, string estado) => d.EstadoDispositivo?.GetNombre() == estado;

        // A punch the database refuses stops the download and parks the terminal.
        [Fact]
        public void UnFichajeQueNoSeGuardaDetieneLaDescarga()
        {
            Lector lector = Registrar(6);
            // Every save now returns false.
            lector.FallarGuardado = true;
            TerminalVirdi terminal = Ucs.ConectarTerminal(6, "127.0.0.1");
            terminal.Registros.Add(new RegistroAccesoVirdi { UserID = 40, Fecha = DateTime.Now });
            terminal.Registros.Add(new RegistroAccesoVirdi { UserID = 41, Fecha = DateTime.Now });

            // Both records are offered for saving before the reader ends up in
            // "EstadoDesactivado".
            Ticks(() => lector.Fichajes.Count == 2 && En(lector, "EstadoDesactivado"));

            // The note shows the state change was caused by the failed save.
            Assert.Contains(_Notas.Lineas, l => l.Contains("SE ACTUALIZA ESTADO POR ERROR"));
        }

        // A request to a terminal that went away ends the cycle in error instead of waiting.
        [Fact]
        public void UnTerminalDesconectadoTerminaElCicloConError()
        {
            Lector lector = Registrar(8);
            // One user with a card, so the reader has a user to send to the terminal.
            lector.PermisosBD = () => new[] { Permiso(50, tarjeta: "AAAA000001") };
            Ucs.ConectarTerminal(8, "127.0.0.1");
            // The terminal is removed only once the reader is in the state that sends users.
            Ticks(() => En(lector, "EstadoDarAltaUsuariosBaseDatos"));
            Ucs.DesconectarTerminal(8);

            // The request to the absent terminal fails, and the reader reaches "EstadoDesactivado"
            // within the tick limit instead of waiting.
            Ticks(() => En(lector, "EstadoDesactivado"));

            Assert.Contains(_Notas.Lineas, l => l.Contains("AL SOLICITAR EL ALTA DEL USUARIO"));
            // The user never reached the terminal.
            Assert.Empty(Ucs.Terminal(8).Usuarios);
        }
    }
}
