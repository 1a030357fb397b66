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
        public Func<List<SprUsuario>> UsuariosBD = () => new List<SprUsuario>();
        public bool FallaLecturaUsuarios;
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

        // Database schedule 10: weekdays 8:00 to 14:00; group 20 on it.
        public override bool LeerHorariosBaseDatos()
        {
            SprHorario horario = new SprHorario { Identificador = 10 };
            for (int dia = 0; dia < 5; dia++)
            {
                horario.SetInicio(dia, 0, 480);
                horario.SetFin(dia, 0, 840);
            }
            _HorariosBaseDatos = new List<SprHorario> { horario };
            return true;
        }

        public override bool LeerGruposBaseDatos()
        {
            _GruposBaseDatos = new List<SprGrupo> { new SprGrupo { Identificador = 20, IdHorario = 10 } };
            return true;
        }

        public override bool LeerUsuariosBaseDatos()
        {
            _UsuariosBaseDatos = UsuariosBD();
            return !FallaLecturaUsuarios;
        }

        public override bool GuardarListaEventos(List<SprEvento> eventos, int nextEventoDescargar)
        {
            Guardados.AddRange(eventos);
            return base.GuardarListaEventos(eventos, nextEventoDescargar);
        }

        public string NombreEstado => Estado.GetType().Name;
    }

    public class Notificador : SprNotificadorInterfazBasico
    {
        public readonly List<string> Textos = new List<string>(), Estados = new List<string>();

        public override void Enviar(int idTerminal, string direccionIP, string texto) => Textos.Add($"{idTerminal} {direccionIP}: {texto}");

        public override void EnviarEstado(int idTerminal, string direccionIP, string estado) => Estados.Add($"{idTerminal} {direccionIP}: {estado}");
    }

    [Collection("DispositivoSuprema")]
    public class DispositivoSupremaTests
    {
        private static BSSDK.Lector Lector(uint id = 7, string ip = "127.0.0.1", int tipo = 3)
        {
            BSSDK.Lector lector = new BSSDK.Lector { ID = id, DireccionIP = ip, Tipo = tipo };
            BSSDK.Lectores.Add(lector);
            return lector;
        }

        private static SprUsuario Usuario(uint idBD, string tarjeta) => new SprUsuario
        {
            IdBaseDatos = idBD, Tarjeta = tarjeta, IdGrupoBD = 20, FechaAlta = new DateTime(2026, 1, 1), FechaBaja = new DateTime(2027, 1, 1)
        };

        /// <summary>Runs the reader's periodic step until the condition holds (at most 5 s).</summary>
        private static bool Hasta(Terminal t, Func<bool> condicion)
        {
            for (int i = 0; i < 250 && !condicion(); i++)
            {
                t.OnMetodoPeriodico();
                Thread.Sleep(20);
            }
            return condicion();
        }

        private static Terminal Iniciado(Notificador notificador = null, params SprUsuario[] usuarios)
        {
            BSSDK.Lectores.Clear();
            SprDispositivoBasico.InicializarLib();
            return new Terminal { Notificador = notificador, UsuariosBD = () => usuarios.ToList() };
        }

        private static int Ahora => (int)(DateTime.Now - new DateTime(1970, 1, 1)).TotalSeconds;

        // Job 2: connect, read the reader, read the database, write schedules, groups and users, set the clock, rest;
        // the resync 1 s later writes what the database changed (a user gone, another new).
        [Fact]
        public void Sincronizacion_EscribeHorariosGruposUsuariosYHoraYResincroniza()
        {
            SprUsuario[] usuarios = { Usuario(30, "1A000000FF") };
            Terminal t = Iniciado();
            t.UsuariosBD = () => usuarios.ToList();
            BSSDK.Lector lector = Lector();
            t.Iniciar();

            Assert.True(Hasta(t, () => t.NombreEstado == "EnReposo"));
            BSSDK.BSTimeScheduleEx horario = Assert.Single(lector.Horarios);
            Assert.Equal(1, horario.scheduleID);
            Assert.Equal(480, horario.timeCode[4].codeElement[0].startTime);
            Assert.Equal(840, horario.timeCode[4].codeElement[0].endTime);
            Assert.Equal(0, horario.timeCode[5].codeElement[0].endTime);
            BSSDK.BSAccessGroupEx grupo = Assert.Single(lector.Grupos);
            Assert.Equal(new uint[] { 7 }, grupo.readerID.Take(grupo.numOfReader));
            Assert.Equal(1, grupo.scheduleID[0]);
            BSSDK.BEUserHdr usuario = Assert.Single(lector.Usuarios);
            Assert.Equal(((byte)0x1A, 0xFFu, (uint)grupo.groupID), (usuario.cardCustomID, usuario.cardID, usuario.accessGroupMask));
            Assert.Equal(new DateTime(2026, 1, 1), new DateTime(1970, 1, 1).AddSeconds(usuario.startTime));
            Assert.InRange(lector.Hora, Ahora - 5, Ahora);

            usuarios = new[] { Usuario(31, "1A00000100") };
            Assert.True(Hasta(t, () => lector.Usuarios.Count == 1 && lector.Usuarios[0].cardID == 0x100 && t.NombreEstado == "EnReposo"));
            Assert.Single(lector.Horarios);
            Assert.Single(lector.Grupos);
        }

        // Job 2, errors: an unreachable reader stays pending; a failed step goes to error mode and starts over.
        [Fact]
        public void Sincronizacion_SinLectorEsperaYUnFalloVuelveAConectar()
        {
            Notificador notificador = new Notificador();
            Terminal t = Iniciado(notificador);
            t.Iniciar();
            t.OnMetodoPeriodico();
            Assert.Equal("PendienteConexion", t.NombreEstado);
            Assert.Contains("7 127.0.0.1: No se puede establecer la conexión con el dispositivo 7", notificador.Textos);

            Lector();
            t.FallaLecturaUsuarios = true;
            Assert.True(Hasta(t, () => t.NombreEstado == "LeyendoUsuariosBaseDatos"));
            t.OnMetodoPeriodico();
            Assert.Equal("PendienteConexion", t.NombreEstado);
            Assert.Contains(notificador.Textos, x => x.EndsWith("ATENCIÓN SE PASA A MODO ERROR **********"));
        }

        // Job 3: the log is read from NextEventoDescargar; finger and card successes of known users and finger failures
        // are saved, the rest dropped, and the next read starts after the last record.
        [Fact]
        public void DescargaEventos_GuardaLosDeUsuariosConocidosYAvanza()
        {
            Terminal t = Iniciado(null, Usuario(30, "1A000000FF"));
            BSSDK.Lector lector = Lector();
            t.Iniciar();
            Assert.True(Hasta(t, () => t.NombreEstado == "EnReposo"));
            uint id = lector.Usuarios[0].userID;
            int t0 = 1780000000;
            foreach (var (tipo, segundos, usuario) in new[] {
                (BSSDK.EventTypes.E_EVENT_CARD_SUCCESS, 0, id), (BSSDK.EventTypes.E_EVENT_FINGERAUTH_FAILED, 5, 0u),
                (BSSDK.EventTypes.E_EVENT_ACCESS_WARNING_ANTI_PASSBACK, 10, 99u), (BSSDK.EventTypes.E_EVENT_FINGERAUTH_SUCCESS, 15, id) })
                lector.Registro.Add(new BSSDK.BSLogRecord { eventType = (byte)tipo, eventTime = t0 + segundos, userID = usuario });

            Assert.True(Hasta(t, () => t.NextEventoDescargar == t0 + 16 && t.NombreEstado == "EnReposo"));
            Assert.Equal(new[] { (30u, "1A000000FF", 0), (0u, null, 5), (30u, "1A000000FF", 15) },
                t.Guardados.Select(e => (e.IdUsuario.Value, e.Tarjeta, (int)(e.Fecha - new DateTime(1970, 1, 1)).TotalSeconds - t0)));
            Assert.Equal(new[] { false, true }, t.Guardados.Skip(1).Select(e => e.AccesoPermitido));
            lector.Registro.Add(new BSSDK.BSLogRecord { eventType = (byte)BSSDK.EventTypes.E_EVENT_FINGERAUTH_FAILED, eventTime = t0 + 30 });
            Assert.True(Hasta(t, () => t.Guardados.Count == 4));
            Assert.Equal(t0 + 31, t.NextEventoDescargar);
        }

        // Job 4: a reader pending configuration gets its clock, an empty log and its relay pulses, then is saved configured;
        // an unreachable one is tried again.
        [Fact]
        public void Configurar_PoneHoraBorraRegistroYProgramaElRele()
        {
            Notificador notificador = new Notificador();
            Terminal t = Iniciado(notificador);
            t.PendienteConfigurar = true;
            t.TiempoON = 3;
            t.TiempoOFF = 2;
            t.NumCiclos = 4;
            t.Iniciar();
            t.OnMetodoPeriodico();
            Assert.Equal("ConfigurarDispositivo", t.NombreEstado);
            Assert.Contains("7 127.0.0.1: El dispositivo 7 no ha podido ser configurado correctamente", notificador.Textos);

            BSSDK.Lector lector = Lector();
            lector.Registro.Add(new BSSDK.BSLogRecord { eventTime = 1 });
            lector.Registro.Add(new BSSDK.BSLogRecord { eventTime = 2 });
            t.OnMetodoPeriodico();
            Assert.Equal("LeyendoHorariosDispositivo", t.NombreEstado);
            Assert.False(t.PendienteConfigurar);
            Assert.Empty(lector.Registro);
            Assert.InRange(lector.Hora, Ahora - 5, Ahora);
            BSSDK.BSOutputEvent rele = lector.Salida.outputEvent[0];
            Assert.Equal((1, 1, (ushort)3000, (ushort)2000, (ushort)4), (lector.Salida.numOfEvent, (int)rele.relayOn, rele.high, rele.low, rele.count));
        }

        // Job 5: the LAN search finds the X-Pass readers; each pending one found gets its fixed IP, mask, gateway and port.
        [Fact]
        public void ServidorUDP_EscribeLaRedDeLosLectoresPendientesEncontrados()
        {
            Notificador notificador = new Notificador();
            Terminal t = Iniciado();
            BSSDK.Lector xpass = Lector(7, "127.0.0.9"), otro = Lector(9, "127.0.0.8", 5);
            xpass.EnLAN = otro.EnLAN = true;
            Terminal t9 = new Terminal { Identificador = 9, DireccionIP = "127.0.0.1", PendienteConfigurar = true };
            t.PendienteConfigurar = true;
            t.MascaraRed = t9.MascaraRed = "255.255.0.0";
            t.Gateway = t9.Gateway = "127.0.0.254";
            t.PuertoTCP = 1471;

            Assert.True(new SprServidorUDPBasico { Notificador = notificador }.ConfigurarDispositivos(new List<SprDispositivoBasico> { t, t9 }));

            Assert.Equal(("127.0.0.1", "255.255.0.0", "127.0.0.254", 1471, false), (xpass.DireccionIP, xpass.MascaraRed, xpass.Gateway, xpass.Puerto, xpass.DHCP));
            Assert.Equal(("127.0.0.8", true), (otro.DireccionIP, otro.DHCP));
            Assert.True(t.Conectar());
            Assert.Equal("0 Servidor UDP: :) Todos los dispositivos pendientes se han configurado correctamente", notificador.Textos.Last());
        }

        // Job 6: each change of state is told as text and as the new state's name.
        [Fact]
        public void Notificador_RecibeCadaCambioDeEstado()
        {
            Notificador notificador = new Notificador();
            Terminal t = Iniciado(notificador);
            Lector();
            t.Iniciar();
            t.OnMetodoPeriodico();
            Assert.Contains("7 127.0.0.1: Se pasa de PendienteConexion a LeyendoHorariosDispositivo", notificador.Textos);
            Assert.Equal(new[] { "7 127.0.0.1: LeyendoHorariosDispositivo" }, notificador.Estados);
        }
    }
}
