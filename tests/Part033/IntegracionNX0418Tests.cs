/*
 * Integration tests for the NX0418 console service, sharing one collection fixture that hosts the
 * service and a simulated console. Each test provokes the server in one of three ways: events sent
 * through Programa.Servidor.EnviarEvento, rows written to the database, or XML sent from the
 * simulated console. It then checks the outcome in the console's queue, in the service window's
 * grids, or through a Sonda. Waits on the console consume and drop non-matching messages, so each
 * test waits for replies in the order they are sent. Tests that stop the service or open sessions
 * undo it so that the next test starts connected and logged out.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using BD;
using Eventos;
using PAComun.Clases;
using PAComun.Clases.Areas.SistemaAvisos.Eventos;
using PAComun.SistemaAvisos;
using Xunit;

namespace PAServidor.Tests.Part033
{
    [Collection("NX0418")]
    public class IntegracionNX0418Tests
    {
        private readonly EntornoNX0418 _E;

        /// <summary>
        /// Runs before every test: if the previous test left the console disconnected, it accepts
        /// the service's new connection. It then drains leftover messages so that no stale reply
        /// satisfies this test's waits.
        /// </summary>
        public IntegracionNX0418Tests(EntornoNX0418 entorno)
        {
            _E = entorno;
            if (_E.Consola.Cerrada)
                _E.AceptarConsola();
            _E.Consola.Vaciar();
        }

        private string[] FilaConsola(int id)
        {
            // Single() requires exactly one grid with that name anywhere in the window's control
            // tree.
            DataGridView rejilla = (DataGridView)_E.Servicio.Ventana.Controls.Find("_GridClientes", true).Single();
            // Each row becomes an array of its cell values, with non-string cells as null. The
            // result is the first row whose column 0 is the id's text, or null when there is none.
            return Programa.EnVentana(() => rejilla.Rows.Cast<DataGridViewRow>()
                .Select(f => f.Cells.Cast<DataGridViewCell>().Select(c => c.Value as string).ToArray())
                .FirstOrDefault(f => f[0] == id.ToString()));
        }

        /// <summary>
        /// Searches all descendants, not just children, and returns null when the element is
        /// absent.
        /// </summary>
        private static string Valor(XElement x, string nombre) => x.Descendants(nombre).Select(e => e.Value).FirstOrDefault();

        /// <summary>
        /// Raises the one-minute timer event directly with no sender, so tests do not wait for real
        /// minutes.
        /// </summary>
        private static void Timer1m() => Programa.Servidor.EnviarEvento(null, new PGEvento_Timer1m());

        [Fact]
        public void Inicio_UnaConsolaPorRecursoMenos65_ConectandoYConSuFila()
        {
            Servicio_IntegracionNX0418.ConsolaNX0418 consola = Assert.Single(_E.Servicio.ConsolasRegistradas, c => c.ID == _E.IDConsola);
            Assert.Equal(EntornoNX0418.MAC, consola.MAC);
            // The null-conditional keeps the poll false, not throwing, until the row exists.
            Assert.True(Programa.Esperar(() => FilaConsola(_E.IDConsola)?[4] == "CONECTADO"));
            string[] fila = FilaConsola(_E.IDConsola);
            // Columns 1 and 2 of the row hold the IP and the MAC.
            Assert.Equal(new[] { "127.0.0.1", EntornoNX0418.MAC }, fila.Skip(1).Take(2));
        }

        [Fact]
        public void InfoConsola_FijaLaClaveDeLaMAC_YRecibePingYConfigConsolaCifrados()
        {
            // Restarting the service makes it connect anew, so the console must be accepted again
            // and resend its clear INFO_CONSOLA.
            Programa.Servidor.FinalizarServicio(_E.Servicio);
            Programa.Servidor.IniciarServicio(_E.Servicio);
            _E.AceptarConsola();
            // PING is awaited first; a CONFIG_CONSOLA arriving before it would be dropped by this
            // wait.
            Assert.NotNull(_E.Consola.Esperar("PING"));
            XElement config = _E.Consola.Esperar("CONFIG_CONSOLA");
            Assert.Equal("1", Valor(config, "FinTransmision"));
            Assert.True(Programa.Esperar(() => FilaConsola(_E.IDConsola)?[3] == "01.02"));
        }

        [Fact]
        public void ConexionFallida_BuscaPorUDP_CambiaLaIPYReinicia()
        {
            const string mac = "00:1A:2B:3C:4D:99";
            int id = 0;
            bool quitada;
            // With the listener stopped, the service's TCP connection to the new console fails,
            // which leads it to the UDP search.
            _E.Escucha.Stop();
            try
            {
                // Binding 10378 on loopback receives the service's broadcasts; the 5 s receive
                // timeout makes Receive throw instead of hanging.
                using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 10378)))
                {
                    udp.Client.ReceiveTimeout = 5000;
                    using (BDDataContext dc = new BDDataContext())
                    {
                        REC_Recurso r = EntornoNX0418.CrearConsola(mac);
                        dc.REC_Recursos.InsertOnSubmit(r);
                        dc.SubmitChanges();
                        id = r.ID;
                    }
                    Timer1m();
                    IPEndPoint remoto = null;
                    byte[] busqueda = udp.Receive(ref remoto);
                    Assert.Equal(108, busqueda.Length);
                    // The first 14 ASCII bytes are a two-character code followed by the MAC
                    // without separators.
                    Assert.Equal("03001A2B3C4D99", Encoding.ASCII.GetString(busqueda, 0, 14));

                    // The reply reuses the search header and puts an address at offset 16; the
                    // rest of the 108 bytes stays zero.
                    byte[] respuesta = new byte[108];
                    Encoding.ASCII.GetBytes("03001A2B3C4D99").CopyTo(respuesta, 0);
                    Encoding.ASCII.GetBytes("192.168.7.7").CopyTo(respuesta, 16);
                    udp.Send(respuesta, 108, new IPEndPoint(IPAddress.Loopback, 10377));
                    byte[] nuevaIP = udp.Receive(ref remoto);
                    Assert.Equal("01001A2B3C4D99", Encoding.ASCII.GetString(nuevaIP, 0, 14));
                    // The address and the mask each fill a 16-byte NUL-padded field, at offsets 14
                    // and 30.
                    Assert.Equal("127.0.0.1", Encoding.ASCII.GetString(nuevaIP, 14, 16).TrimEnd('\0'));
                    Assert.Equal("255.0.0.0", Encoding.ASCII.GetString(nuevaIP, 30, 16).TrimEnd('\0'));

                    // The same reply sent a second time is answered with the packet that carries
                    // the restart code.
                    udp.Send(respuesta, 108, new IPEndPoint(IPAddress.Loopback, 10377));
                    byte[] reinicio = udp.Receive(ref remoto);
                    Assert.Equal("00001A2B3C4D99", Encoding.ASCII.GetString(reinicio, 0, 14));
                }
            }
            finally
            {
                using (BDDataContext dc = new BDDataContext())
                {
                    // Deletes by name, not by id, so the cleanup works even when the insert failed
                    // and id is still 0.
                    dc.REC_Recursos.DeleteAllOnSubmit(dc.REC_Recursos.Where(x => x.Nombre == "Consola " + mac));
                    dc.SubmitChanges();
                }
                Timer1m();
                // The port listens again only once the console is gone: a connection it made meanwhile would wait there,
                // and the next test would take it for the console of the collection.
                quitada = Programa.Esperar(() => !_E.Servicio.ConsolasRegistradas.Any(c => c.ID == id));
                _E.Escucha.Start();
            }
            // Asserted after finally, so the listener is always restarted first.
            Assert.True(quitada);
        }

        [Fact]
        public void LasSeisPeticiones_RecibenConexionesPersonalMotivosPacientesAlarmasYTareas()
        {
            // Each reply is awaited before the next request, so one request's reply is never
            // dropped by another's wait.
            _E.Consola.Enviar("<GET_CONEXIONES/>");
            XElement conexiones = _E.Consola.Esperar("CONFIG_CONEXIONES");
            Assert.Contains(conexiones.Descendants("Conexion"), c => Valor(c, "IP") == "127.0.0.1" && Valor(c, "TipoConexion") == "1");

            _E.Consola.Enviar("<GET_PERSONAL/>");
            // The condition skips any CONFIG_PERSONAL that does not yet list the fixture's worker.
            XElement personal = _E.Consola.Esperar("CONFIG_PERSONAL", x => x.Descendants("Empleado").Any(e => Valor(e, "ID") == _E.IDTrabajador.ToString()));
            XElement empleado = personal.Descendants("Empleado").First(e => Valor(e, "ID") == _E.IDTrabajador.ToString());
            Assert.Equal(new[] { "Enfermera NX", "1234", "1" }, new[] { Valor(empleado, "Nombre"), Valor(empleado, "Pin"), Valor(empleado, "Tipo") });

            _E.Consola.Enviar("<GET_MOTIVOS_CODIFICACION/>");
            XElement motivos = _E.Consola.Esperar("MOTIVOS_CODIFICACION", x => x.Descendants("Motivo").Any(m => Valor(m, "ID") == _E.IDMotivo.ToString()));
            Assert.Contains(motivos.Descendants("Motivo"), m => Valor(m, "Texto") == "Atendida NX" && Valor(m, "Tipo") == "1");

            _E.Consola.Enviar("<GET_PACIENTES><IP>127.0.0.1</IP></GET_PACIENTES>");
            XElement pacientes = _E.Consola.Esperar("PACIENTES_TERMINAL");
            Assert.Equal("Paciente NX", Valor(Assert.Single(pacientes.Descendants("Paciente")), "Nombre"));

            _E.Consola.Enviar("<GET_LISTA_ALARMAS><IP>127.0.0.1</IP></GET_LISTA_ALARMAS>");
            XElement alarmas = _E.Consola.Esperar("LISTA_ALARMAS");
            XElement alarma = alarmas.Descendants("Alarma").First(a => Valor(a, "IDAlarma") == _E.IDAlarma.ToString());
            Assert.Equal(new[] { "Llamada NX", "Habitación NX", _E.IDPaciente.ToString() }, new[] { Valor(alarma, "TextoAlarma"), Valor(alarma, "Zona"), Valor(alarma, "IDPaciente") });

            _E.Consola.Enviar("<GET_LISTA_TAREAS><IDEmpleado>" + _E.IDTrabajador + "</IDEmpleado></GET_LISTA_TAREAS>");
            XElement tareas = _E.Consola.Esperar("LISTA_TAREAS");
            Assert.Equal(_E.IDTrabajador.ToString(), Valor(tareas, "IDEmpleado"));
            // The task text is the zone name, then ": ", then the notice text.
            Assert.Contains(tareas.Descendants("Tarea"), t => Valor(t, "IDTarea") == _E.IDTarea.ToString() && Valor(t, "Texto") == "Habitación NX: Tarea NX");
        }

        [Fact]
        public void InicioSesion_MuestraAlTrabajadorYSusTareas_DesconocidoRecibePersonal_FinSesionLoQuita()
        {
            _E.Consola.Enviar("<INICIO_SESION_CONSOLA><IDEmpleado>" + _E.IDTrabajador + "</IDEmpleado></INICIO_SESION_CONSOLA>");
            XElement tareas = _E.Consola.Esperar("LISTA_TAREAS");
            Assert.Contains(tareas.Descendants("Tarea"), t => Valor(t, "IDTarea") == _E.IDTarea.ToString());
            // Column 6 of the console's row shows the logged-in worker's name.
            Assert.True(Programa.Esperar(() => FilaConsola(_E.IDConsola)?[6] == "Enfermera NX"));

            // An unknown employee id gets the staff list back instead of a task list.
            _E.Consola.Enviar("<INICIO_SESION_CONSOLA><IDEmpleado>987654</IDEmpleado></INICIO_SESION_CONSOLA>");
            Assert.NotNull(_E.Consola.Esperar("CONFIG_PERSONAL"));
            Assert.True(Programa.Esperar(() => FilaConsola(_E.IDConsola)?[6] == "Empleado desconocido"));

            _E.Consola.Enviar("<FIN_SESION_CONSOLA/>");
            // After logout the cell holds an empty string rather than null.
            Assert.True(Programa.Esperar(() => FilaConsola(_E.IDConsola)?[6] == ""));
        }

        [Fact]
        public void ListaTareas_UnaTareaDeGrupo_NoDejaSinTareasAQuienNoTieneUsuario()
        {
            // A task addressed to a worker group, used to check that requesting tasks for an
            // employee with no user still returns the fixture's own task.
            int deGrupo = _E.CrearAviso(2, "Tarea de grupo NX", new SAActorAviso_GrupoTrabajador { ID = 1 });
            try
            {
                _E.Consola.Enviar("<GET_LISTA_TAREAS><IDEmpleado>987654</IDEmpleado></GET_LISTA_TAREAS>");
                XElement tareas = _E.Consola.Esperar("LISTA_TAREAS");
                Assert.Contains(tareas.Descendants("Tarea"), t => Valor(t, "IDTarea") == _E.IDTarea.ToString());
                Assert.DoesNotContain(tareas.Descendants("Tarea"), t => Valor(t, "IDTarea") == deGrupo.ToString());
            }
            finally
            {
                using (BDDataContext dc = new BDDataContext())
                    dc.ExecuteCommand("UPDATE SBA_DisparoAvisos SET Vivo = 0 WHERE ID = {0}", deGrupo);
            }
        }

        [Fact]
        public void Codificar_EnviaRealizarAccion_YSinRespuestaEn5sFinalizaConResultado0()
        {
            // The probe listens before the request is sent, so the event cannot be missed.
            Sonda sonda = Sonda.Escuchar(typeof(SAEvento_RealizarAccion));
            _E.Consola.Enviar("<CODIFICAR_ALARMA><IP>127.0.0.1</IP><IDAlarma>" + _E.IDAlarma + "</IDAlarma><IDMotivo>" + _E.IDMotivo + "</IDMotivo><Observaciones>Hecho</Observaciones></CODIFICAR_ALARMA>");
            SAEvento_RealizarAccion alarma = sonda.Esperar<SAEvento_RealizarAccion>(e => e.AccionRealizada.DisparoAviso.IDDisparoAviso == _E.IDAlarma);
            Assert.Equal(SBA_TipoAccion.CODIF, alarma.AccionRealizada.IDTipoAccion);
            Assert.Equal(_E.IDMotivo, alarma.AccionRealizada.IDMotivoAccion);
            // The console's own resource id is recorded as the medium of the action.
            Assert.Equal(_E.IDConsola, alarma.AccionRealizada.IDRecursoMedio);
            Assert.Equal("Hecho", alarma.AccionRealizada.Observaciones);
            // The 8 s wait covers the server's 5 s wait for an answer plus margin.
            XElement fin = _E.Consola.Esperar("ALARMA_FINALIZADA", ms: 8000);
            Assert.Equal(new[] { _E.IDAlarma.ToString(), "0" }, new[] { Valor(fin, "IDAlarma"), Valor(fin, "Resultado") });

            _E.Consola.Enviar("<CODIFICAR_TAREA><IDTarea>" + _E.IDTarea + "</IDTarea></CODIFICAR_TAREA>");
            SAEvento_RealizarAccion tarea = sonda.Esperar<SAEvento_RealizarAccion>(e => e.AccionRealizada.DisparoAviso.IDDisparoAviso == _E.IDTarea);
            // Coding a task produces a manual action, where coding an alarm produced a coding
            // action.
            Assert.Equal(SBA_TipoAccion.MANUAL, tarea.AccionRealizada.IDTipoAccion);
            XElement finTarea = _E.Consola.Esperar("TAREA_FINALIZADA", ms: 8000);
            Assert.Equal("0", Valor(finTarea, "Resultado"));
        }

        [Fact]
        public void Timer1Minuto_AltasYBajasDeConsolas_YCadaDecimoReenviaConexiones()
        {
            int id;
            using (BDDataContext dc = new BDDataContext())
            {
                REC_Recurso r = EntornoNX0418.CrearConsola("00:1A:2B:3C:4D:77");
                dc.REC_Recursos.InsertOnSubmit(r);
                dc.SubmitChanges();
                id = r.ID;
            }
            Timer1m();
            // The timer registers the new console and the service connects to it; accepting within
            // 5 s proves the registration.
            var aceptar = _E.Escucha.AcceptTcpClientAsync();
            Assert.True(aceptar.Wait(5000));
            using (TcpClient otra = aceptar.Result)
            {
                // Bounds the Read below: if the server failed to close the socket, Read would
                // throw instead of hanging.
                otra.ReceiveTimeout = 3000;
                Assert.True(Programa.Esperar(() => FilaConsola(id)?[4] == "CONECTADO"));
                using (BDDataContext dc = new BDDataContext())
                {
                    dc.REC_Recursos.DeleteOnSubmit(dc.REC_Recursos.Single(x => x.ID == id));
                    dc.SubmitChanges();
                }
                Timer1m();
                Assert.True(Programa.Esperar(() => !_E.Servicio.ConsolasRegistradas.Any(c => c.ID == id)));
                // A read of 0 bytes means the server closed the connection when it removed the
                // console.
                Assert.Equal(0, otra.GetStream().Read(new byte[1], 0, 1));
            }

            XElement conexiones = null;
            // Ten ticks cover any position of the server's tick counter; each waits 1 s for the
            // resent connections.
            for (int i = 0; i < 10 && conexiones == null; i++)
            {
                Timer1m();
                conexiones = _E.Consola.Esperar("CONFIG_CONEXIONES", ms: 1000);
            }
            Assert.NotNull(conexiones);
            Assert.Contains(conexiones.Descendants("Conexion"), c => Valor(c, "TipoConexion") == "1");
        }

        [Fact]
        public void NuevaAccionPendiente_EnviaNuevaAlarmaYTarea_YDisparoFinalizadoLasFinalizaConResultado1()
        {
            int alarma = _E.CrearAviso(3, "Nueva llamada NX");
            Programa.Servidor.EnviarEvento(null, new SAEvento_NuevaAccionPendiente
            {
                Aviso = new SAAviso { IDTipoAviso = 3 },
                AccionPendiente = new SAAccion_Pendiente { IDTipoAccion = 5, DisparoAviso = new SADisparoAviso { IDDisparoAviso = alarma } }
            });
            // The new alarm is sent with the console's IP, its id and its text.
            XElement nueva = _E.Consola.Esperar("NUEVA_ALARMA");
            Assert.Equal(new[] { "127.0.0.1", alarma.ToString(), "Nueva llamada NX" }, new[] { Valor(nueva, "IP"), Valor(nueva, "IDAlarma"), Valor(nueva, "TextoAlarma") });
            Programa.Servidor.EnviarEvento(null, new SAEvento_DisparoAvisoFinalizado { Aviso = new SAAviso { IDTipoAviso = 3 }, DisparoAviso = new SADisparoAviso { IDDisparoAviso = alarma } });
            XElement fin = _E.Consola.Esperar("ALARMA_FINALIZADA");
            // Result 1 marks a firing finished by the server, where 0 marked the coding timeout.
            Assert.Equal(new[] { alarma.ToString(), "127.0.0.1", "1" }, new[] { Valor(fin, "IDAlarma"), Valor(fin, "IP"), Valor(fin, "Resultado") });

            // A task reaches the console only with a worker logged in there, so the test logs in
            // first and logs out at the end.
            _E.Consola.Enviar("<INICIO_SESION_CONSOLA><IDEmpleado>" + _E.IDTrabajador + "</IDEmpleado></INICIO_SESION_CONSOLA>");
            Assert.NotNull(_E.Consola.Esperar("LISTA_TAREAS"));
            int tarea = _E.CrearAviso(2, "Nueva tarea NX");
            Programa.Servidor.EnviarEvento(null, new SAEvento_NuevaAccionPendiente
            {
                Aviso = new SAAviso { IDTipoAviso = 2 },
                AccionPendiente = new SAAccion_Pendiente { IDTipoAccion = 2, DisparoAviso = new SADisparoAviso { IDDisparoAviso = tarea } }
            });
            XElement nuevaTarea = _E.Consola.Esperar("NUEVA_TAREA");
            Assert.Equal(new[] { tarea.ToString(), "Habitación NX: Nueva tarea NX" }, new[] { Valor(nuevaTarea, "IDTarea"), Valor(nuevaTarea, "Texto") });
            Programa.Servidor.EnviarEvento(null, new SAEvento_DisparoAvisoFinalizado { Aviso = new SAAviso { IDTipoAviso = 2 }, DisparoAviso = new SADisparoAviso { IDDisparoAviso = tarea } });
            XElement finTarea = _E.Consola.Esperar("TAREA_FINALIZADA");
            Assert.Equal(new[] { tarea.ToString(), "1" }, new[] { Valor(finTarea, "IDTarea"), Valor(finTarea, "Resultado") });
            _E.Consola.Enviar("<FIN_SESION_CONSOLA/>");
        }

        [Fact]
        public void RecursoModificado_DeUnaConsola_ReenviaConfigConsola()
        {
            Programa.Servidor.EnviarEvento(null, new PAEvento_RecursoModificado { IDRecurso = _E.IDTerminal, IDTipoRecurso = -44 });
            // A change to a resource of another id and type must not resend the console
            // configuration within 1 s.
            Assert.Null(_E.Consola.Esperar("CONFIG_CONSOLA", ms: 1000));
            Programa.Servidor.EnviarEvento(null, new PAEvento_RecursoModificado { IDRecurso = _E.IDConsola, IDTipoRecurso = -65 });
            Assert.NotNull(_E.Consola.Esperar("CONFIG_CONSOLA"));
        }

        [Fact]
        public void Ventana_LogDe500Filas_YAlDetenerSeCierraTodo()
        {
            DataGridView log = (DataGridView)_E.Servicio.Ventana.Controls.Find("_GridLog", true).Single();
            for (int i = 0; i < 510; i++)
                _E.Servicio.SetEvento("prueba", "evento " + i);
            // After 510 entries only 500 rows remain, and the last row is the newest entry, so the
            // oldest rows are removed.
            Assert.Equal(500, Programa.EnVentana(() => log.Rows.Count));
            Assert.Equal("evento 509", Programa.EnVentana(() => (string)log.Rows[499].Cells[2].Value));

            Programa.Servidor.FinalizarServicio(_E.Servicio);
            try
            {
                // Stopping the service closes the console's connection, which the simulated
                // console reports through Cerrada.
                Assert.True(Programa.Esperar(() => _E.Consola.Cerrada));
                Assert.Equal("NO_CONECTADO", FilaConsola(_E.IDConsola)[4]);
                // The last two log rows must be the end message followed by a line starting with
                // dashes.
                Assert.True(Programa.Esperar(() => Programa.EnVentana(() => (string)log.Rows[log.Rows.Count - 1].Cells[2].Value).StartsWith("-----")
                    && Programa.EnVentana(() => (string)log.Rows[log.Rows.Count - 2].Cells[2].Value) == "FIN DEL SERVICIO DE CONSOLAS DE ENFERMERA"));
            }
            finally
            {
                // The restart makes the service connect again; the next test's constructor accepts
                // that connection.
                Programa.Servidor.IniciarServicio(_E.Servicio);
            }
        }
    }
}
