/*
 * Tests drive the state machine of DispositivoSupremaLib's SprDispositivoBasico through Terminal,
 * whose database hooks return what each test sets, against readers added to BSSDK.Lectores, the
 * list where the terminal finds a reader. Iniciado clears that list, initializes the library and
 * builds a Terminal. Lector registers a reader that each test removes in finally, so later tests
 * on the same address don't find it. Hasta calls OnMetodoPeriodico repeatedly to step the machine,
 * and the current state is read by the type name of Estado. Notificador records every notice as
 * "id ip: text" for exact or suffix matching.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BSSDKLib;
using DispositivoSupremaLib;
using Xunit;

namespace PAServidor.Tests.Part004
{
    /// <summary>A reader as part 030 makes it: the database hooks give what a test sets.</summary>
    public class Terminal : SprDispositivoBasico
    {
        /// <summary>
        /// The function is called on every LeerUsuariosBaseDatos, so the users it returns can
        /// change between steps. Iniciado replaces this empty default.
        /// </summary>
        public Func<List<SprUsuario>> UsuariosBD = () => new List<SprUsuario>();
        /// <summary>
        /// Each entry is one schedule's end, in minutes from midnight: 840 / 60 = 14, so 14:00.
        /// </summary>
        public int[] FinesHorariosBD = { 840 };
        /// <summary>
        /// LeerUsuariosBaseDatos still fills the list but reports failure, which makes the
        /// user-reading step fail.
        /// </summary>
        public bool FallaLecturaUsuarios;
        /// <summary>
        /// Keeps every event list passed to GuardarListaEventos, before the base class saves it.
        /// </summary>
        public readonly List<SprEvento> Guardados = new List<SprEvento>();

        public Terminal()
        {
            _NumSegundoActualizacion = 1;
            _NumSegundosDescarga = 1;
            Identificador = 7;
            DireccionIP = "127.0.0.1";
            PuertoTCP = 1470;
            Tipo = TipoDispositivo.XPASS;
        }

        // Database schedule 10: weekdays 8:00 to 14:00 (the next ones, 11, 12...: 8:00 to the other ends); group 20 on it.
        public override bool LeerHorariosBaseDatos()
        {
            _HorariosBaseDatos = new List<SprHorario>();
            foreach (int fin in FinesHorariosBD)
            {
                // Ids follow position in FinesHorariosBD. For example, {840, 900} gives 10 to
                // 14:00 and 11 to 15:00.
                SprHorario horario = new SprHorario { Identificador = (uint)(10 + _HorariosBaseDatos.Count) };
                for (int dia = 0; dia < 5; dia++)
                {
                    // 480 minutes is 8:00, the same start on days 0 to 4.
                    horario.SetInicio(dia, 0, 480);
                    horario.SetFin(dia, 0, fin);
                }
                _HorariosBaseDatos.Add(horario);
            }
            return true;
        }

        public override bool LeerGruposBaseDatos()
        {
            // Group 20 is the one Usuario puts every user in.
            _GruposBaseDatos = new List<SprGrupo> { new SprGrupo { Identificador = 20, IdHorario = 10 } };
            return true;
        }

        public override bool LeerUsuariosBaseDatos()
        {
            // The list is stored before the failure flag is returned, so even a failed read leaves
            // _UsuariosBaseDatos set.
            _UsuariosBaseDatos = UsuariosBD();
            return !FallaLecturaUsuarios;
        }

        public override bool GuardarListaEventos(List<SprEvento> eventos, int nextEventoDescargar)
        {
            Guardados.AddRange(eventos);
            // The base class still saves the events, so recording them here does not change what
            // the terminal does.
            return base.GuardarListaEventos(eventos, nextEventoDescargar);
        }

        public string NombreEstado => Estado.GetType().Name;
    }

    public class Notificador : SprNotificadorInterfazBasico
    {
        public readonly List<string> Textos = new List<string>(), Estados = new List<string>();

        /// <summary>
        /// Notices are formatted as "id ip: text", the exact strings the tests match.
        /// </summary>
        public override void Enviar(int idTerminal, string direccionIP, string texto) => Textos.Add($"{idTerminal} {direccionIP}: {texto}");

        public override void EnviarEstado(int idTerminal, string direccionIP, string estado) => Estados.Add($"{idTerminal} {direccionIP}: {estado}");
    }

    [Collection("DispositivoSuprema")]
    public class DispositivoSupremaTests
    {
        /// <summary>
        /// The defaults match Terminal's id and address. The caller must remove the reader from
        /// BSSDK.Lectores.
        /// </summary>
        private static BSSDK.Lector Lector(uint id = 7, string ip = "127.0.0.1", int tipo = 3)
        {
            BSSDK.Lector lector = new BSSDK.Lector { ID = id, DireccionIP = ip, Tipo = tipo };
            BSSDK.Lectores.Add(lector);
            return lector;
        }

        /// <summary>
        /// IdGrupoBD 20 matches the only group that Terminal.LeerGruposBaseDatos gives.
        /// </summary>
        private static SprUsuario Usuario(uint idBD, string tarjeta) => new SprUsuario
        {
            IdBaseDatos = idBD, Tarjeta = tarjeta, IdGrupoBD = 20, FechaAlta = new DateTime(2026, 1, 1), FechaBaja = new DateTime(2027, 1, 1)
        };

        /// <summary>Runs the reader's periodic step until the condition holds (at most 5 s).</summary>
        private static bool Hasta(Terminal t, Func<bool> condicion)
        {
            // The loop allows 250 steps with 20 ms pauses, at most 5 s. The condition is checked
            // before each step, so it stops as soon as the condition holds, and the final check
            // gives the result.
            for (int i = 0; i < 250 && !condicion(); i++)
            {
                t.OnMetodoPeriodico();
                Thread.Sleep(20);
            }
            return condicion();
        }

        private static Terminal Iniciado(Notificador notificador = null, params SprUsuario[] usuarios)
        {
            // The list is cleared so that a reader left by another test cannot answer at this
            // address.
            BSSDK.Lectores.Clear();
            SprDispositivoBasico.InicializarLib();
            // The params array is captured, so UsuariosBD returns a new list of the same users on
            // each call.
            return new Terminal { Notificador = notificador, UsuariosBD = () => usuarios.ToList() };
        }

        private static int Ahora => (int)(DateTime.Now - new DateTime(1970, 1, 1)).TotalSeconds;

        // Errors: an unreachable reader stays pending; a failed step goes to error mode and starts over.
        [Fact]
        public void Sincronizacion_SinLectorEsperaYUnFalloVuelveAConectar()
        {
            Notificador notificador = new Notificador();
            Terminal t = Iniciado(notificador);
            // No reader is registered, so one step must leave the terminal waiting for a
            // connection and send the notice checked below.
            t.Iniciar();
            t.OnMetodoPeriodico();
            Assert.Equal("PendienteConexion", t.NombreEstado);
            Assert.Contains("7 127.0.0.1: No se puede establecer la conexión con el dispositivo 7", notificador.Textos);

            // The reader leaves the SDK's list: 030's X-Pass (IntegracionBravero, run later) is on the same address.
            BSSDK.Lector lector = Lector();
            // Set before the reader appears, so the read fails once the machine reaches the
            // user-reading state.
            t.FallaLecturaUsuarios = true;
            // finally removes the reader even if Hasta fails.
            try { Assert.True(Hasta(t, () => t.NombreEstado == "LeyendoUsuariosBaseDatos")); }
            finally { BSSDK.Lectores.Remove(lector); }
            // The failing read must move the machine to error mode, whose notice ends as checked,
            // and back to PendienteConexion.
            t.OnMetodoPeriodico();
            Assert.Equal("PendienteConexion", t.NombreEstado);
            Assert.Contains(notificador.Textos, x => x.EndsWith("ATENCIÓN SE PASA A MODO ERROR **********"));
        }

        // New database schedules take the reader's free ids and leave the schedules it keeps as they are.
        [Fact]
        public void Horarios_LosNuevosTomanIdentificadoresLibres()
        {
            Terminal t = Iniciado();
            BSSDK.Lector lector = Lector();
            try
            {
                Assert.True(t.Conectar());
                // Three rounds of database schedules: {14:00, 15:00, 16:00}, then {16:00} alone,
                // then {16:00, 17:00, 18:00, 19:00} (960, 1020, 1080, 1140 minutes).
                foreach (int[] fines in new[] { new[] { 840, 900, 960 }, new[] { 960 }, new[] { 960, 1020, 1080, 1140 } })
                {
                    t.FinesHorariosBD = fines;
                    // && stops at the first failing step, so a round fails the assert if reading
                    // the device, reading the database, processing or updating returns false.
                    Assert.True(t.LeerHorariosDispositivo() && t.LeerHorariosBaseDatos() && t.ProcesarHorarios() && t.ActualizarHorariosDispositivo());
                }
                // 16:00 stays on id 3; 17:00, 18:00 and 19:00 take 1, 2 and 4.
                Assert.Equal(new[] { 1, 2, 3, 4 }, lector.Horarios.Select(h => h.scheduleID).OrderBy(x => x));
                // End 960 on id 3 shows the 16:00 schedule was kept rather than rewritten with
                // another end.
                Assert.Equal(960, lector.Horarios.Single(h => h.scheduleID == 3).timeCode[0].codeElement[0].endTime);
            }
            finally
            {
                t.Desconectar();
                BSSDK.Lectores.Remove(lector);
            }
        }

        // A user is enrolled with the card only: the reader keeps no PIN for it.
        [Fact]
        public void Usuarios_SeDanDeAltaSinPIN()
        {
            Terminal t = Iniciado();
            BSSDK.Lector lector = Lector();
            try
            {
                Assert.True(t.Conectar());
                SprUsuario usuario = Usuario(5, "1A000000FF");
                // The reader-side Identificador 1 is set apart from IdBaseDatos 5.
                usuario.Identificador = 1;
                Assert.True(t.InsertarUsuarioDispositivo(usuario, true));
                // Single also proves exactly one user reached the reader.
                BSSDK.BEUserHdr guardado = lector.Usuarios.Single();
                // The test expects cardID 0xFF (255) from the card text "1A000000FF".
                Assert.Equal(0xFFu, guardado.cardID);
                // Every password byte must be zero, so no PIN is stored.
                Assert.All(guardado.password, b => Assert.Equal(0, b));
            }
            finally
            {
                t.Desconectar();
                BSSDK.Lectores.Remove(lector);
            }
        }

    }
}
