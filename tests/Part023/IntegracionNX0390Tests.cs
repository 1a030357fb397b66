/*
 * Tests the NX0390 integration service over rows inserted with raw SQL at fixed IDs in the 2300s.
 * These are zones, a bed, a resident assigned to it, two action reasons, three consoles of type
 * -66 and two terminals of type -44. The constructor inserts these rows once per process, guarded
 * by a static flag. It then moves every other -44 terminal to type -4400 and starts the service,
 * so the service sees only these terminals. Dispose stops the service and restores the type. Tests
 * check the service's console list, its shared reason lists, the log and connection grids read on
 * the window thread, and the events it sends.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using BD;
using PAComun.Clases;
using PAComun.ConfiguracionRecursosXML;
using PAComun.SistemaAvisos;
using Xunit;
using Servicio = Servicio_IntegracionNX0390.Servicio_IntegracionNX0390;
using Consola = Servicio_IntegracionNX0390.NX0390MA;

namespace PAServidor.Tests.Part023
{
    /// <summary>
    /// The service as the program makes it, started just behind the licence check, over consoles and terminals made
    /// here: console 2301 (zone 2301, rooms 2302 and bed 2303 below), console 2310 (zone 2310, no terminal yet) and
    /// console 2320 without zone. Other parts' −44 terminals (other configurations) are set aside during each test.
    /// </summary>
    [Collection("IntegracionNX0390")]
    public class IntegracionNX0390Tests : IDisposable
    {
        /// <summary>
        /// Static, so the fixed-ID rows are inserted only by the first test instance. Running the
        /// inserts again would repeat the same IDs.
        /// </summary>
        private static bool _Datos;
        /// <summary>
        /// Each test instance holds the program's one service and starts and stops it around the
        /// test.
        /// </summary>
        private readonly Servicio _Servicio = Programa.Servicio<Servicio>();

        private static void Sql(string sql, params object[] valores)
        {
            // ExecuteCommand passes the {n} placeholders as parameters.
            using (BDDataContext dc = new BDDataContext())
                dc.ExecuteCommand(sql, valores);
        }

        private static void Recurso(int id, int tipo, int? zona, object configuracion)
        {
            // A null zone is written into the statement as the literal NULL, and any other zone as
            // its number. The configuration is stored in its serialized XML form.
            Sql("INSERT INTO REC_Recursos (ID, Nombre, IDTipoRecurso, IDZona, Configuracion) VALUES ({0}, {1}, {2}, " + (zona?.ToString() ?? "NULL") + ", {3})",
                id, "NX390 " + id, tipo, ((PGNucleo.PGObjetoSerializableXML)configuracion).Serializar());
        }

        public IntegracionNX0390Tests()
        {
            if (!_Datos)
            {
                _Datos = true;
                // The bed's plaza and zone share ID 2303, and the resident is assigned to that
                // plaza.
                Sql("INSERT INTO PLA_Plaza (ID, Nombre) VALUES (2303, 'Cama 2303')");
                Sql("INSERT INTO PLA_Zonas (ID, Nombre) VALUES (2301, 'Planta 23')");
                Sql("INSERT INTO PLA_Zonas (ID, Nombre, IDPadre) VALUES (2302, 'Hab 2302', 2301)");
                Sql("INSERT INTO PLA_Zonas (ID, Nombre, IDPadre, IDPlaza) VALUES (2303, 'Cama 2303', 2302, 2303)");
                Sql("INSERT INTO PLA_Zonas (ID, Nombre) VALUES (2310, 'Planta 23 B')");
                Sql("INSERT INTO PAC_Personas (ID, NombreCompleto) VALUES (2301, 'Elena Soto')");
                Sql("INSERT INTO CLI_Clientes (IDPersona) VALUES (2301)");
                // The assignment starts now, so it is current when the service loads residents.
                Sql("INSERT INTO PLA_AsignacionPlazas (IDCliente, IDPlaza, FechaInicio) VALUES (2301, 2303, {0})", DateTime.Now);
                // Reason 2301 has action type 5, and the start-up test expects it among avisos,
                // all of which have type 5. Reason 2302 is expected among tareas.
                Sql("INSERT INTO SBA_TipoMotivoAccions (ID, Nombre, IDTipoAccion) VALUES (2301, 'Caída', 5)");
                Sql("INSERT INTO SBA_TipoMotivoAccions (ID, Nombre, IDTipoAccion) VALUES (2302, 'Aseo', 2)");
                // Only this console sets its options, and the start-up test reads them back as
                // flags.
                Recurso(2301, -66, 2301, new NX0390MA { IP = "127.0.0.1", PermitirAlarmas = true, PresenciaConTarjeta = true, AlarmasConAudio = true });
                // 2310 has a zone but no terminal yet, and 2320 has no zone. Neither is expected
                // in the list at start-up.
                Recurso(2310, -66, 2310, new NX0390MA { IP = "127.0.0.1" });
                Recurso(2320, -66, null, new NX0390MA { IP = "127.0.0.1" });
                Recurso(2302, -44, 2302, new NX0015 { IP = "127.0.0.1" });
                Recurso(2303, -44, 2303, new NX0015 { IP = "127.0.0.1" });
            }
            // The ID range leaves this class's own terminals, including 2311 added later, at type
            // -44.
            Sql("UPDATE REC_Recursos SET IDTipoRecurso = -4400 WHERE IDTipoRecurso = -44 AND ID NOT BETWEEN 2300 AND 2399");
            Programa.Servidor.IniciarServicio(_Servicio);
        }

        public void Dispose()
        {
            Programa.Servidor.FinalizarServicio(_Servicio);
            // Puts back exactly the terminals the constructor moved aside.
            Sql("UPDATE REC_Recursos SET IDTipoRecurso = -44 WHERE IDTipoRecurso = -4400");
        }

        private string[][] Filas(string rejilla) => Programa.EnVentana(() =>
            ((DataGridView)_Servicio.Ventana.Controls.Find(rejilla, true).Single()).Rows.Cast<DataGridViewRow>()
                .Select(f => f.Cells.Cast<DataGridViewCell>().Select(c => c.Value as string).ToArray()).ToArray());

        [Fact]
        public void Arranque_UnaConsolaConZonaYTerminales_ConSusResidentesYMotivos()
        {
            Assert.True(_Servicio.Iniciado);
            // Only console 2301 is listed. The change test shows 2310 joining once a terminal sits
            // in its zone.
            Consola consola = Assert.Single(_Servicio.Lista390);
            Assert.Equal(2301, consola.idRecurso);
            Assert.Equal("Planta 23", consola.zona);
            Assert.Equal(2301, consola.IDZona);
            Assert.True(consola.botonAlarma && consola.presenciaTarjeta && consola.alarmaAudio && !consola.presenciaVerde);
            // Zones 2302 and 2303 lie beneath the console's zone. OrderBy makes the comparison
            // independent of their order.
            Assert.Equal(new[] { 2302, 2303 }, consola.listaZonas.OrderBy(z => z));
            Assert.Equal(2, consola.terminales.Count);
            // Each terminal points back to its own console object.
            Assert.All(consola.terminales, t => Assert.Same(consola, t.consola));
            Consola.Cliente cliente = Assert.Single(consola.clientes);
            Assert.Equal("Elena Soto", cliente.persona.NombreCompleto);
            Assert.Equal("Cama 2303", cliente.NombrePlaza);
            Assert.Contains(Consola.avisos, m => m.ID == 2301);
            Assert.Contains(Consola.tareas, m => m.ID == 2302);
            Assert.All(Consola.avisos, m => Assert.Equal(5, m.IDTipoAccion));
            Assert.Contains(Filas("_GridLog"), f => f[1] == "NX390" && f[2] == "Servicio iniciado");
        }

        [Fact]
        public void CambioDeTerminalesOProcesos_RehaceLaLista()
        {
            Consola antes = Assert.Single(_Servicio.Lista390);
            // An event for another resource type comes first. The expected change has to follow
            // from the -44 event below.
            Programa.Servidor.EnviarEvento(null, new PAEvento_RecursoModificado { IDRecurso = 1, IDTipoRecurso = -65 });
            Recurso(2311, -44, 2310, new NX0015 { IP = "127.0.0.1" });
            try
            {
                Programa.Servidor.EnviarEvento(null, new PAEvento_RecursoModificado { IDRecurso = 2311, IDTipoRecurso = -44 });
                Assert.True(Programa.Esperar(() => _Servicio.Lista390.Count == 2));
                // The old console object is gone, so the list is rebuilt with new objects rather
                // than edited in place.
                Assert.DoesNotContain(antes, _Servicio.Lista390);
            }
            finally
            {
                // Deleting terminal 2311 in finally keeps console 2310 empty for later tests. The
                // process-change event then rebuilds the list back to one console.
                Sql("DELETE FROM REC_Recursos WHERE ID = 2311");
            }
            Programa.Servidor.EnviarEvento(null, new PAEvento_NotificacionCambio { Tipo = PAEvento_NotificacionCambio.TipoNotificacion.CambioProcesos });
            Assert.True(Programa.Esperar(() => _Servicio.Lista390.Count == 1));
        }

        [Fact]
        public void EjecutarCodificacion_VaPorElServidor()
        {
            Sonda sonda = Sonda.Escuchar(typeof(SAEvento_RealizarAccion));
            _Servicio.EjecutarCodificacion(new SAEvento_RealizarAccion { AccionRealizada = new SAAccion_Realizada { IDTipoAccion = 5, DisparoAviso = new SADisparoAviso { IDDisparoAviso = 2390 } } });
            SAEvento_RealizarAccion ev = sonda.Esperar<SAEvento_RealizarAccion>(e => e.AccionRealizada.DisparoAviso.IDDisparoAviso == 2390);
            // The action is sent out through the server, which shows up as this service's origin
            // ID on the event.
            Assert.Equal(34, ev.IDServicioOrigen);
        }

        [Fact]
        public void Log_GuardaLosUltimos500()
        {
            // Writes 510 entries. Only the last 500 stay, so the last row holds entry 509.
            for (int i = 0; i < 510; i++)
                _Servicio.Log("C" + i, "suceso " + i);
            string[][] filas = Filas("_GridLog");
            Assert.Equal(500, filas.Length);
            // Skip(1) leaves out the first column and compares the source and the text.
            Assert.Equal(new[] { "C509", "suceso 509" }, filas.Last().Skip(1));
        }

        [Fact]
        public void Conexion_UnaFilaPorIP()
        {
            _Servicio.Conexion("127.0.0.1", "", "Conectado");
            _Servicio.Conexion("127.0.0.2", "127.0.0.1", "Conectado");
            _Servicio.Conexion("127.0.0.1", null, "Desconectado");
            string[][] filas = Filas("_GridClientes");
            Assert.Equal(new[] { "NX0390", "127.0.0.1", null, "Desconectado" }, Assert.Single(filas, f => f[2] == "127.0.0.1").Skip(1));
            Assert.Equal(new[] { "Terminal", "127.0.0.2", "127.0.0.1", "Conectado" }, Assert.Single(filas, f => f[2] == "127.0.0.2").Skip(1));
        }
    }
}
