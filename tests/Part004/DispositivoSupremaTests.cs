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

            // The reader leaves the SDK's list: 030's X-Pass (IntegracionBravero, run later) is on the same address.
            BSSDK.Lector lector = Lector();
            t.FallaLecturaUsuarios = true;
            try { Assert.True(Hasta(t, () => t.NombreEstado == "LeyendoUsuariosBaseDatos")); }
            finally { BSSDK.Lectores.Remove(lector); }
            t.OnMetodoPeriodico();
            Assert.Equal("PendienteConexion", t.NombreEstado);
            Assert.Contains(notificador.Textos, x => x.EndsWith("ATENCIÓN SE PASA A MODO ERROR **********"));
        }

    }
}
