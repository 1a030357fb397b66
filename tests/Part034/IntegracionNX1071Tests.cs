/*
 * Integration tests drive the NX1071 service through a fake console taken from the shared
 * EntornoNX1071 fixture. A test sends the console's XML messages with Enviar, waits for the
 * service's replies with Esperar, and checks the outcome in the service window's grids, in its log
 * or in the database. Every test shares one service and one console connection. A test that closes
 * the connection, renames the console or reconfigures the service therefore restores that state in
 * a finally block and accepts the console again. Grid cells are polled with Programa.Esperar,
 * because the window changes some time after the messages that cause the change.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using PAComun.Clases.Areas.Servicios.Servicio_IntegracionNX1071.ConfiguracionServicio;
using System.Windows.Forms;
using System.Xml.Linq;
using PAComun.Clases.NewSistemaCodificaciones.Eventos;
using PAComun.SistemaAvisos;
using Xunit;

namespace PAServidor.Tests.Part034
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, and the single shared console
    /// connection needs that.
    /// </summary>
    [Collection("NX1071")]
    public class IntegracionNX1071Tests
    {
        private readonly EntornoNX1071 _E;

        /// <summary>
        /// Every test starts with a connected console and an empty inbox. An earlier test may have
        /// left the connection closed, and replies it left behind could otherwise satisfy this
        /// test's Esperar calls.
        /// </summary>
        public IntegracionNX1071Tests(EntornoNX1071 entorno)
        {
            _E = entorno;
            if (_E.Consola.Cerrada)
                _E.AceptarConsola();
            _E.Consola.Vaciar();
        }

        /// <summary>
        /// Find searches nested controls, and Single throws if the grid is missing or its name
        /// appears twice.
        /// </summary>
        private DataGridView Rejilla(string nombre) => (DataGridView)_E.Servicio.Ventana.Controls.Find(nombre, true).Single();

        /// <summary>The console's row of the window: column name → text.</summary>
        private string Celda(string columna) => Programa.EnVentana(() => Rejilla("_DGVConsolas").Rows.Cast<DataGridViewRow>()
            .Where(f => (f.Tag as int?) == _E.IDConsola).Select(f => f.Cells[columna].Value as string).FirstOrDefault());

        /// <summary>
        /// Returns the message column of every event row in grid order. Rows without text give
        /// null, which is why the callers check m != null.
        /// </summary>
        private string[] Log() => Programa.EnVentana(() => Rejilla("_DGVEventos").Rows.Cast<DataGridViewRow>()
            .Select(f => f.Cells["_CEVentoMensaje"].Value as string).ToArray());

        /// <summary>
        /// Returns the first element with that name anywhere under the reply. The result is null
        /// when Esperar gave no reply or the element is absent.
        /// </summary>
        private static string Valor(XElement x, string nombre) => x?.Descendants(nombre).Select(e => e.Value).FirstOrDefault();

        [Fact]
        public void Inicio_UnaFilaPorConsolaMenos94_YLogIniciadoCorrectamente()
        {
            // Celda returns null until the console's row exists, so waiting for a non-null state
            // means waiting for the row to be added.
            Assert.True(Programa.Esperar(() => Celda("_CConsolaEstado") != null));
            Assert.Equal(new[] { "Consola 1071", "127.0.0.1", EntornoNX1071.MAC, "Habitación 1071" },
                new[] { Celda("_CConsolaNombre"), Celda("_CConsolaIP"), Celda("_CConsolaMAC"), Celda("_CConsolaZona") });
            Assert.Contains("Servicio de integracion con consolas NX1071 iniciado correctamente", Log());
        }

        [Fact]
        public void InfoConsola_ClaveDeLaMAC_PingYConfigConsolaCifrados_YTipoEnLaRejilla()
        {
            // The service must answer INFO_CONSOLA with a PING and then a CONFIG_CONSOLA whose
            // FinTransmision is 1, and the reported hardware reference must appear as the
            // console's type.
            _E.Consola.Enviar("<INFO_CONSOLA><Mac>" + EntornoNX1071.MACSinSeparar + "</Mac><Hard_refTxt>NX1071-B</Hard_refTxt><Version>258</Version></INFO_CONSOLA>");
            Assert.NotNull(_E.Consola.Esperar("PING"));
            Assert.Equal("1", Valor(_E.Consola.Esperar("CONFIG_CONSOLA"), "FinTransmision"));
            Assert.True(Programa.Esperar(() => Celda("_CConsolaTipo") == "NX1071-B"));
        }

        [Fact]
        public void Peticiones_RecibenConexionesPersonalYMotivos_YLaDesconocidaSeAnota()
        {
            _E.Consola.Enviar("<GET_CONEXIONES/>");
            Assert.NotNull(_E.Consola.Esperar("CONFIG_CONEXIONES", x => x.Descendants().Any(e => e.Value == "127.0.0.2")));
            _E.Consola.Enviar("<GET_PERSONAL/>");
            XElement personal = _E.Consola.Esperar("CONFIG_PERSONAL");
            Assert.Contains("Enfermera 1071", personal.Descendants().Select(e => e.Value));
            _E.Consola.Enviar("<GET_MOTIVOS_CODIFICACION/>");
            Assert.Contains("Atendida 1071", _E.Consola.Esperar("MOTIVOS_CODIFICACION").Descendants().Select(e => e.Value));
            _E.Consola.Enviar("<GET_NADA/>");
            // The unknown request is checked through the log instead of a reply, by polling for a
            // line that starts as shown and names GET_NADA.
            Assert.True(Programa.Esperar(() => Log().Any(m => m != null && m.StartsWith("Recibido mensaje Desconocido") && m.Contains("GET_NADA"))));
        }

        [Fact]
        public void GetPacientes_ListaLosClientesDeLaHabitacionDeUnTerminalIP()
        {
            // A client placed in a room whose terminal is an IP terminal (−500) is that terminal's patient.
            int terminal, cama, habitacion, cliente, plaza;
            // Two submits are needed because the bed zone, the terminal, the client and the place
            // assignment refer to the IDs of the room, the place and the person, and those IDs
            // exist only after the first submit.
            using (global::BD.BDDataContext dc = new global::BD.BDDataContext())
            {
                var zona = new global::BD.PLA_Zona { Nombre = "Habitación 1074", IDPadre = _E.IDHabitacion, IDTipoZona = 1 };
                var p = new global::BD.PLA_Plaza { Nombre = "Cama 1074" };
                var persona = new global::BD.PAC_Persona { NombreCompleto = "Paciente 1074", Activo = true };
                dc.PLA_Zonas.InsertOnSubmit(zona);
                dc.PLA_Plazas.InsertOnSubmit(p);
                dc.PAC_Personas.InsertOnSubmit(persona);
                dc.SubmitChanges();
                var c = new global::BD.PLA_Zona { Nombre = "Cama 1074", IDPadre = zona.ID, IDPlaza = p.ID };
                var t = new global::BD.REC_Recurso { Nombre = "Terminal 1074", IDTipoRecurso = -500, IDZona = zona.ID, Configuracion = "<NewTerminalIP><DireccionIP>127.0.0.4</DireccionIP></NewTerminalIP>" };
                dc.PLA_Zonas.InsertOnSubmit(c);
                dc.REC_Recursos.InsertOnSubmit(t);
                dc.CLI_Clientes.InsertOnSubmit(new global::BD.CLI_Cliente { IDPersona = persona.ID });
                dc.PLA_AsignacionPlazas.InsertOnSubmit(new global::BD.PLA_AsignacionPlaza { IDCliente = persona.ID, IDPlaza = p.ID, FechaInicio = DateTime.Now });
                dc.SubmitChanges();
                (terminal, cama, habitacion, cliente, plaza) = (t.ID, c.ID, zona.ID, persona.ID, p.ID);
            }
            // The cleanup sits in finally, so the rows are removed even when an assertion fails.
            try
            {
                Programa.Servidor.EnviarEvento(null, new PAComun.Clases.PAEvento_NotificacionCambio { Tipo = PAComun.Clases.PAEvento_NotificacionCambio.TipoNotificacion.ConfigModificadaReglasAlarma });
                Assert.NotNull(_E.Consola.Esperar("CONFIG_CONEXIONES", x => x.Descendants().Any(e => e.Value == "127.0.0.4")));
                // The terminal is named by its IP. Its patient is the person assigned to the place
                // of the bed zone under the terminal's room.
                _E.Consola.Enviar("<GET_PACIENTES><IP>127.0.0.4</IP></GET_PACIENTES>");
                Assert.NotNull(_E.Consola.Esperar("PACIENTES_TERMINAL", x => x.Descendants().Any(e => e.Value == "Paciente 1074")));
            }
            finally
            {
                using (global::BD.BDDataContext dc = new global::BD.BDDataContext())
                {
                    dc.ExecuteCommand("DELETE FROM REC_Recursos WHERE ID = {0}", terminal);
                    dc.ExecuteCommand("DELETE FROM PLA_Zonas WHERE ID = {0} OR ID = {1}", cama, habitacion);
                    dc.ExecuteCommand("DELETE FROM PLA_AsignacionPlazas WHERE IDCliente = {0}", cliente);
                    dc.ExecuteCommand("DELETE FROM CLI_Clientes WHERE IDPersona = {0}", cliente);
                    dc.ExecuteCommand("DELETE FROM PAC_Personas WHERE ID = {0}", cliente);
                    dc.ExecuteCommand("DELETE FROM PLA_Plaza WHERE ID = {0}", plaza);
                }
            }
        }

        [Fact]
        public void CambioDeZonasSinListaDeRecursos_SeAtiendeHastaRefrescarLasConsolas()
        {
            // The notice is sent without RecursosModificados.
            Programa.Servidor.EnviarEvento(null, new PAComun.Clases.PAEvento_NotificacionCambio { Tipo = PAComun.Clases.PAEvento_NotificacionCambio.TipoNotificacion.ConfigModificadaZonas });
            // Even without a resource list, the notice must reach the point where the service logs
            // that it is refreshing the consoles.
            Assert.True(Programa.Esperar(() => Log().Contains("Refrescando las consolas en el servidor UDP")));
        }

        /// <summary>
        /// Renames the console in the database and announces the update. The test then requires the
        /// service to drop the console connection, and it accepts the reconnection so that the
        /// console is connected again as the constructor expects.
        /// </summary>
        private void RenombrarConsola(string nombre)
        {
            using (global::BD.BDDataContext dc = new global::BD.BDDataContext())
                dc.ExecuteCommand("UPDATE REC_Recursos SET Nombre = {0} WHERE ID = {1}", nombre, _E.IDConsola);
            Programa.Servidor.EnviarEvento(null, new PAComun.Clases.PAEvento_RecursoModificado { IDRecurso = _E.IDConsola, IDTipoRecurso = -94, AccionRealizada = PAComun.Clases.PAEvento_RecursoModificado.TipoAccion.Actualizado });
            Assert.True(Programa.Esperar(() => _E.Consola.Cerrada));
            _E.AceptarConsola();
        }

        [Fact]
        public void ConsolaModificada_SeReconectaConSuNuevoNombre()
        {
            RenombrarConsola("Consola 1071 B");
            try
            {
                Assert.True(Programa.Esperar(() => Celda("_CConsolaNombre") == "Consola 1071 B"));
            }
            finally
            {
                // The old name is restored in finally, because Inicio expects "Consola 1071" and
                // the fixture is shared.
                RenombrarConsola("Consola 1071");
            }
        }

        [Fact]
        public void InicioSesion_MuestraAlTrabajadorYSusTareas_FinSesionLoQuita()
        {
            _E.Consola.Enviar("<INICIO_SESION_CONSOLA><IDEmpleado>" + _E.IDTrabajador + "</IDEmpleado></INICIO_SESION_CONSOLA>");
            Assert.NotNull(_E.Consola.Esperar("LISTA_TAREAS"));
            Assert.True(Programa.Esperar(() => Celda("_CConsolaLogin") == "Enfermera 1071"));
            _E.Consola.Enviar("<FIN_SESION_CONSOLA/>");
            // After logout the login cell must hold an empty string, not null.
            Assert.True(Programa.Esperar(() => Celda("_CConsolaLogin") == ""));
        }

        [Fact]
        public void Ventana_LogDe200Filas_YAlDetenerSeCierraTodo()
        {
            // Sends 210 messages, ten more than the grid keeps. The grid must hold exactly 200
            // rows and still contain "evento 209", so the newest rows are the ones kept.
            for (int i = 0; i < 210; i++)
                _E.Servicio.LogEventos.MensajeAtencion("", "", "evento " + i, "0x0");
            Assert.True(Programa.Esperar(() => Log().Length == 200 && Log().Contains("evento 209")));

            // Stopping the service must close the console connection. The finally restarts the
            // service and reconnects whatever the result.
            Programa.Servidor.FinalizarServicio(_E.Servicio);
            try
            {
                Assert.True(Programa.Esperar(() => _E.Consola.Cerrada));
            }
            finally
            {
                Programa.Servidor.IniciarServicio(_E.Servicio);
                _E.AceptarConsola();
            }
        }
    
        [Fact]
        public void DeteccionUDP_PideConsolas_CambiaSuIPYLaReinicia_YLuegoConectaPorTCP()
        {
            // The socket is bound to loopback port 10378 before the service restarts with UDP
            // detection. That way the service's detection frames sent to this port are caught from
            // the start.
            using (UdpClient red = new UdpClient(new IPEndPoint(IPAddress.Loopback, 10378)))
            {
                Programa.Servidor.FinalizarServicio(_E.Servicio);
                _E.Servicio.Configuracion = new ServicioIntegracionNX1071 { Puerto = EntornoNX1071.Puerto, PuertoUDP = 10391, HabilitarDeteccionUDP = true, DireccionBroadcast = "127.0.0.1" };
                Programa.Servidor.IniciarServicio(_E.Servicio);
                try
                {
                    IPEndPoint servidor = null;
                    // Fires a one-second timer event up to 100 times, pausing 100 ms between
                    // tries, which is about ten seconds in all. It returns the first frame that
                    // starts with the command and the console's MAC and drops other frames, or
                    // returns null after the last try. The sender's endpoint lands in servidor for
                    // Responder.
                    string Recibir(string comando)
                    {
                        for (int i = 0; i < 100; i++)
                        {
                            Programa.Servidor.EnviarEvento(null, new Eventos.PGEvento_Timer1s());
                            if (red.Available > 0)
                            {
                                string trama = Encoding.ASCII.GetString(red.Receive(ref servidor));
                                if (trama.StartsWith(comando + EntornoNX1071.MACSinSeparar))
                                    return trama;
                            }
                            System.Threading.Thread.Sleep(100);
                        }
                        return null;
                    }
                    // Builds a fixed 108-byte reply: command, MAC, "OK" and three fields padded to
                    // 16 characters, with the rest left zero. It must follow a Recibir, which sets
                    // servidor.
                    void Responder(string comando, string ip)
                    {
                        byte[] trama = new byte[108];
                        Encoding.ASCII.GetBytes(comando + EntornoNX1071.MACSinSeparar + "OK" + ip.PadRight(16) + "255.0.0.0".PadRight(16) + "127.0.0.1".PadRight(16)).CopyTo(trama, 0);
                        red.Send(trama, trama.Length, servidor);
                    }
                    Assert.NotNull(Recibir("03"));
                    Responder("03", "10.0.0.5");
                    Assert.Equal("127.0.0.1", Recibir("01")?.Substring(14, 16).Trim());
                    Responder("01", "");
                    Assert.NotNull(Recibir("00"));
                    Responder("03", "127.0.0.1");
                    // Twenty more timer ticks give the service time to act on the last reply
                    // before the TCP connection is accepted.
                    for (int i = 0; i < 20; i++)
                        Programa.Servidor.EnviarEvento(null, new Eventos.PGEvento_Timer1s());
                    _E.AceptarConsola();
                }
                finally
                {
                    // Brings the service back without UDP detection and reconnects the console, so
                    // later tests find their usual setup.
                    Programa.Servidor.FinalizarServicio(_E.Servicio);
                    _E.Servicio.Configuracion = new ServicioIntegracionNX1071 { Puerto = EntornoNX1071.Puerto, DireccionBroadcast = "127.0.0.1", MostrarMensajesDebug = true };
                    Programa.Servidor.IniciarServicio(_E.Servicio);
                    _E.AceptarConsola();
                }
            }
        }
    }
}
