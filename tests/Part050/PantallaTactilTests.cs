/*
 * Runs the touch-screen service end to end over a real local TCP socket. The fixture seeds the
 * database with a room and bed zone, a staff member with card and PIN, a patient, terminal and
 * screen resources, live and finished alarms and a live task. It then writes the service port,
 * restarts the service so it reads that port, and connects a Pasarela that plays the screens'
 * gateway. Tests send messages through that gateway and wait for replies on it, listen on the
 * event bus with a Sonda, or fire timer and notice events into the server. Every test shares one
 * fixture and one connection, so terminal state, timers and added screens left by one test are
 * visible to the others.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using BD;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases;
using PAComun.ConfiguracionRecursosXML;
using PAComun.ServicioAlarmas;
using PAComun.ServicioPantallaTactil;
using PAComun.SistemaAvisos;
using PGNucleo;
using Servicio_PantallaTactil;
using Xunit;
using Servicio = Servicio_PantallaTactil.Servicio_PantallaTactil;
using Finalizado = PAComun.Clases.Areas.SistemaAvisos.Eventos.SAEvento_DisparoAvisoFinalizado;

namespace PAServidor.Tests.Part050
{
    /// <summary>The gateway of the touch screens: a TCP client of the service that sends and receives UTF-16 XML between the tokens.</summary>
    public sealed class Pasarela : IDisposable
    {
        /// <summary>
        /// The one connection: Leer reads it on a background thread while Enviar writes to it from
        /// the test thread.
        /// </summary>
        private readonly TcpClient _Cliente = new TcpClient();
        /// <summary>
        /// Filled only by Leer and drained only by Esperar, so messages come out in the order they
        /// arrived on the stream.
        /// </summary>
        private readonly BlockingCollection<MensajesPantallaTactil> _Recibidos = new BlockingCollection<MensajesPantallaTactil>();

        public Pasarela(int puerto)
        {
            // Connect blocks and throws if nothing is listening, which is why the fixture restarts
            // the service before building the gateway.
            _Cliente.Connect("127.0.0.1", puerto);
            // A background thread does not keep the test process alive once the tests end.
            new Thread(Leer) { IsBackground = true }.Start();
        }

        private void Leer()
        {
            // Holds decoded text not yet consumed as a whole frame, so a frame split across
            // several reads waits here until its end token arrives.
            string texto = "";
            byte[] b = new byte[4096];
            // Any exception ends reading quietly, whether from the socket closing in Dispose or
            // from a frame that fails to deserialize or cast. After that, Esperar can only time
            // out.
            try
            {
                for (int n; (n = _Cliente.GetStream().Read(b, 0, b.Length)) > 0;)
                {
                    // UTF-16, matching what Enviar writes.
                    texto += Encoding.Unicode.GetString(b, 0, n);
                    // Each pass takes one complete frame and then cuts the buffer just past its
                    // end token. For example, with start token S and end token E, "S<a/>ES<b"
                    // yields <a/> and keeps "S<b" for the next read.
                    for (int fin; (fin = texto.IndexOf(Servicio.Token_FinMensaje)) >= 0; texto = texto.Substring(fin + Servicio.Token_FinMensaje.Length))
                    {
                        // The start is searched from the beginning of the buffer, so any text
                        // before the start token is skipped.
                        int ini = texto.IndexOf(Servicio.Token_InicioMensaje) + Servicio.Token_InicioMensaje.Length;
                        // Deserializar builds the concrete message type named by the XML, and
                        // Esperar later filters on that type.
                        _Recibidos.Add((MensajesPantallaTactil)PGObjetoSerializableXML.Deserializar(texto.Substring(ini, fin - ini)));
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public void Enviar(string xml)
        {
            // Wraps the XML in the same start and end tokens the reader looks for, encoded as
            // UTF-16.
            byte[] b = Encoding.Unicode.GetBytes(Servicio.Token_InicioMensaje + xml + Servicio.Token_FinMensaje);
            _Cliente.GetStream().Write(b, 0, b.Length);
        }

        public void Enviar(MensajesPantallaTactil m)
        {
            // A message with no terminal is sent as the seeded screen PT50. Tests set PT99
            // explicitly to act as a screen the service does not know.
            m.IDTerminal = m.IDTerminal ?? "PT50";
            Enviar(m.Serializar());
        }

        /// <summary>The first message of type T (within ms) that meets the condition; others are dropped.</summary>
        public T Esperar<T>(Func<T, bool> condicion = null, int ms = 5000) where T : MensajesPantallaTactil
        {
            // The deadline is wall-clock time. Because TryTake polls every 100 ms, a wait can run
            // up to about 100 ms past ms.
            DateTime fin = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < fin)
            {
                // A message of another type, or one that fails the condition, is discarded rather
                // than put back. A test that waits for a later message therefore loses the earlier
                // ones, and tests depend on the order in which the service sends.
                if (_Recibidos.TryTake(out MensajesPantallaTactil m, 100) && m is T t && (condicion == null || condicion(t)))
                    return t;
            }
            // Returning null on timeout lets tests assert absence with Assert.Null, and lets a ?.
            // chain fail on the assertion instead of throwing.
            return null;
        }

        /// <summary>
        /// Closing the client ends the reader's blocked Read, which stops its thread.
        /// </summary>
        public void Dispose() => _Cliente.Close();
    }

    public class PantallaTactilFixture : IDisposable
    {
        /// <summary>
        /// Written into the service configuration and used by the gateway to connect, so it must be
        /// free on the local host.
        /// </summary>
        public const int Puerto = 47050;
        public Servicio Servicio;
        public Pasarela Pasarela;
        /// <summary>
        /// Database IDs read back after SubmitChanges assigns them; tests compare message fields
        /// against them.
        /// </summary>
        public int IDHabitacion, IDCama, IDEnfermera, IDPaciente, IDAlarmaViva, IDAlarmaHecha, IDTareaViva, IDMotivo;
        /// <summary>
        /// The first status query the service sends after starting, captured before any test runs
        /// so the start test can check it was addressed to "ALL".
        /// </summary>
        public ConsultaEstadoPTactiles Primero;

        public PantallaTactilFixture()
        {
            // The fixture needs the server already running in this process.
            Assert.NotNull(Programa.Servidor);
            using (BDDataContext dc = new BDDataContext())
            {
                PLA_Zona habitacion = new PLA_Zona { Nombre = "Habitación 50", IDTipoZona = 1 };
                PLA_Plaza plaza = new PLA_Plaza { Nombre = "Cama 50", IDTipoPlaza = (int)PLA_Plaza.TipoPlaza.Cama };
                PAC_Persona enfermera = new PAC_Persona { NombreCompleto = "Nora Gil", PIN = "5050" };
                PAC_Persona paciente = new PAC_Persona { NombreCompleto = "Luis Paz" };
                PGT_Usuario usuario = new PGT_Usuario { Login = "ngil" };
                TRA_GrupoTrabajador grupo = new TRA_GrupoTrabajador { ID = 5050, IDPerfil = 5050, IDTipoTrabajador = -4 };
                dc.PLA_Zonas.InsertOnSubmit(habitacion);
                dc.PLA_Plazas.InsertOnSubmit(plaza);
                dc.PAC_Personas.InsertAllOnSubmit(new[] { enfermera, paciente });
                dc.PGT_Usuarios.InsertOnSubmit(usuario);
                dc.TRA_GrupoTrabajadors.InsertOnSubmit(grupo);
                // This first submit assigns the IDs of the zone, plaza, people, user and group,
                // which the rows below reference.
                dc.SubmitChanges();
                // The bed zone is a child of the room. The start test expects the screen's room to
                // be the parent and the bed to be among its child zones.
                PLA_Zona cama = new PLA_Zona { Nombre = "Cama 50", IDPadre = habitacion.ID, IDPlaza = plaza.ID };
                // The IP serialized here is what the configuration message later reports as
                // IPTerminal.
                REC_Recurso terminal = new REC_Recurso { Nombre = "Terminal 50", IDTipoRecurso = -44, Configuracion = new Terminal { TipoTerminal = Terminal.TipoModeloTerminal.Fenbenia, IP = "127.0.0.1" }.Serializar() };
                SBA_TipoMotivoAccion motivo = new SBA_TipoMotivoAccion { Nombre = "Caída", IDTipoAccion = 5 };
                dc.PLA_Zonas.InsertOnSubmit(cama);
                dc.REC_Recursos.InsertOnSubmit(terminal);
                dc.SBA_TipoMotivoAccions.InsertOnSubmit(motivo);
                dc.SBA_TipoMotivoAccions.InsertOnSubmit(new SBA_TipoMotivoAccion { Nombre = "Aseo", IDTipoAccion = 6 });
                dc.PGT_Usuario_Perfils.InsertOnSubmit(new PGT_Usuario_Perfil { IDUsuario = usuario.ID, IDPerfil = grupo.ID });
                dc.TRA_Trabajadors.InsertOnSubmit(new TRA_Trabajador { IDPersona = enfermera.ID, NombreCompleto = "Nora Gil", IDUsuario = usuario.ID });
                // The card serial T50 is what TarjetaLeida looks up to identify the staff member.
                dc.REC_Recursos.InsertOnSubmit(new REC_Recurso { Nombre = "Tarjeta Nora", IDTipoRecurso = -201, IDPersona = enfermera.ID, NSerie = "T50" });
                dc.CLI_Clientes.InsertOnSubmit(new CLI_Cliente { IDPersona = paciente.ID });
                // FechaInicio is what the patient list reports as FechaAlta, in yyyy-MM-dd form.
                dc.PLA_AsignacionPlazas.InsertOnSubmit(new PLA_AsignacionPlaza { IDCliente = paciente.ID, IDPlaza = plaza.ID, FechaInicio = new DateTime(2026, 3, 1) });
                // This second submit gives the bed zone and terminal their IDs, which the screen
                // row below needs.
                dc.SubmitChanges();
                // The screen with serial PT50 hangs under the terminal in the bed zone. It has no
                // submit of its own and is saved by the first SubmitChanges inside Disparo.
                dc.REC_Recursos.InsertOnSubmit(new REC_Recurso { Nombre = "Pantalla 50", IDTipoRecurso = -419, NSerie = "PT50", IDZona = cama.ID, IDRecursoPadre = terminal.ID });
                // These IDs must be copied before Disparo runs, because Disparo reads IDCama and
                // IDPaciente.
                IDHabitacion = habitacion.ID;
                IDCama = cama.ID;
                IDEnfermera = enfermera.ID;
                IDPaciente = paciente.ID;
                IDMotivo = motivo.ID;
                IDAlarmaViva = Disparo(dc, 3, true, "Timbre 50");
                IDAlarmaHecha = Disparo(dc, 3, false, "Baño 50");
                // The recorded action, with its reason and remark, is what makes the finished
                // alarm show up as coded with those details.
                dc.SBA_AccionRealizadas.InsertOnSubmit(new SBA_AccionRealizada { IDDisparoAviso = IDAlarmaHecha, Fecha = DateTime.Now, IDTipoAccion = 5,
                    IDRealizador = enfermera.ID, IDTipoRealizador = 2, IDMotivoAccion = motivo.ID, Observaciones = "sin daño" });
                IDTareaViva = Disparo(dc, 2, true, "Cura 50");
                // The pending action on the live task is addressed to all workers, so the task
                // list queried by staff ID includes it.
                dc.SBA_AccionPendientes.InsertOnSubmit(new SBA_AccionPendiente { IDDisparoAviso = IDTareaViva, IDTipoAccion = 6, Fecha = DateTime.Now,
                    Destinos = XElement.Parse(PGObjetoSerializableXML.Serializar(new List<SAActorAviso> { SAActorAviso.De(SATipoActor.TodosTrabajadores, 0) })) });
                dc.SubmitChanges();
            }
            // Stores the port under service configuration ID 31, which is read back below.
            new ConfiguracionServicioPantallaTactil { Puerto = Puerto }.EscribirEnBD(PGConfiguracion.TipoConfiguracion.Servicio, 31);
            Servicio = Programa.Servicio<Servicio>();
            // The service is stopped, given the new configuration and started again, so that it
            // listens on Puerto before the gateway connects.
            Programa.Servidor.FinalizarServicio(Servicio);
            Servicio.Configuracion = PGConfiguracion.LeerDeBD(typeof(ConfiguracionServicioPantallaTactil), PGConfiguracion.TipoConfiguracion.Servicio, 31);
            Programa.Servidor.IniciarServicio(Servicio);
            Pasarela = new Pasarela(Puerto);
            // Waits up to the default 5 s and stays null if nothing arrives; the start test then
            // fails on it.
            Primero = Pasarela.Esperar<ConsultaEstadoPTactiles>();
        }

        /// <summary>A notice in the bed zone (type 3 alarm, 2 task; origin type 9: given from the application) and its firing.</summary>
        private int Disparo(BDDataContext dc, int tipo, bool vivo, string texto)
        {
            // Uses IDCama and IDPaciente, so both must be set before this is called.
            SBA_Aviso aviso = new SBA_Aviso { Vivo = vivo, FechaCreacion = DateTime.Now, IDTipoAviso = tipo, IDZona = IDCama, Texto = texto, IDTipoOrigen = 9, IDReferencia = IDPaciente };
            dc.SBA_Avisos.InsertOnSubmit(aviso);
            // Submitting here gives aviso.ID to the firing row, and also saves anything else still
            // pending in dc.
            dc.SubmitChanges();
            SBA_DisparoAviso disparo = new SBA_DisparoAviso { IDAviso = aviso.ID, Fecha = DateTime.Now, Vivo = vivo };
            dc.SBA_DisparoAvisos.InsertOnSubmit(disparo);
            dc.SubmitChanges();
            // The firing ID is what messages carry as IDAlarma or IDTarea.
            return disparo.ID;
        }

        public void Dispose()
        {
            // The gateway is closed before the service is stopped.
            Pasarela.Dispose();
            Programa.Servidor.FinalizarServicio(Servicio);
        }
    }

    [Collection("PantallaTactil")]
    public class PantallaTactilTests : IClassFixture<PantallaTactilFixture>
    {
        private readonly PantallaTactilFixture _F;

        public PantallaTactilTests(PantallaTactilFixture f)
        {
            _F = f;
        }

        /// <summary>
        /// Finds the service's in-memory terminal by screen serial. Single throws if the screen was
        /// not loaded, or was loaded twice.
        /// </summary>
        private Servicio.NX0419 Terminal => _F.Servicio.TerminalesConectados.Single(t => t.IDCama == "PT50");

        [Fact]
        public void Inicio_CargaLasPantallas_PideSuEstado_YRechazaLoDesconocido()
        {
            Assert.True(_F.Servicio.Iniciado);
            Assert.Equal("ALL", _F.Primero?.IDTerminal);
            Assert.Equal(_F.IDHabitacion, Terminal.IDZonaHabitacion);
            Assert.Contains(_F.IDCama, Terminal.ListaZonasHija);
            // PT99 has no screen resource, so the service answers with Error 1 echoing that ID.
            // XML that is not a message gets Error 2.
            _F.Pasarela.Enviar(new PingPTactil { IDTerminal = "PT99" });
            _F.Pasarela.Enviar(new TarjetaLeida { IDTerminal = "PT99", CodigoTarjeta = "T50" });
            Assert.Equal("PT99", _F.Pasarela.Esperar<ErrorPTactil>(e => e.Error == 1)?.IDTerminal);
            _F.Pasarela.Enviar("<NoEsUnMensaje/>");
            Assert.NotNull(_F.Pasarela.Esperar<ErrorPTactil>(e => e.Error == 2));
        }

        [Fact]
        public void Identificacion_PorTarjetaYPIN_GeneraActividad()
        {
            // The probe starts listening before the card is sent, so the event it waits for cannot
            // be missed.
            Sonda sonda = Sonda.Escuchar(typeof(GenerarAtencion));
            _F.Pasarela.Enviar(new TarjetaLeida { CodigoTarjeta = "T50", GenerarActividad = 1 });
            PersonalIdentificado p = _F.Pasarela.Esperar<PersonalIdentificado>();
            Assert.Equal((_F.IDEnfermera, "Nora Gil", 0, 1), (p.IDTrabajador, p.Trabajador, p.Error, p.EsMantenimiento));
            Atencion a = sonda.Esperar<GenerarAtencion>()?.Atencion;
            Assert.Equal((_F.IDHabitacion, _F.IDEnfermera, true), (a.IDHabitacion, a.IDPersona, a.PuedeSerActividad));

            // A PIN resolves to the same person, and the reply carries that person's card code.
            _F.Pasarela.Enviar(new PINLeido { PIN = "5050" });
            Assert.Equal("T50", _F.Pasarela.Esperar<PersonalIdentificado>()?.CodigoTarjeta);
            // A wrong PIN returns Error 1 and must not create an attention even when one is
            // requested; the 500 ms wait proves the absence.
            _F.Pasarela.Enviar(new PINLeido { PIN = "0000", GenerarActividad = 1 });
            Assert.Equal(1, _F.Pasarela.Esperar<PersonalIdentificado>()?.Error);
            Assert.Null(sonda.Esperar<GenerarAtencion>(ms: 500));
        }

        [Fact]
        public void Finalizar_AlarmaYTarea_PideLaAccion_YResponde()
        {
            Sonda sonda = Sonda.Escuchar(typeof(SAEvento_RealizarAccion));
            // Finalizing an alarm should publish a realized-action event of type 5 that names the
            // worker and patient.
            _F.Pasarela.Enviar(new PeticionFinalizarAlarma { IDAlarma = _F.IDAlarmaHecha, IDMotivo = _F.IDMotivo, IDTrabajador = _F.IDEnfermera, IDPaciente = _F.IDPaciente.ToString() });
            SAAccion_Realizada r = sonda.Esperar<SAEvento_RealizarAccion>()?.AccionRealizada;
            Assert.Equal((_F.IDAlarmaHecha, 5, _F.IDEnfermera, _F.IDPaciente), (r.DisparoAviso.IDDisparoAviso, r.IDTipoAccion, r.Realizador.ID, r.Referencia.ID));
            // Stands in for the notices system confirming the end. Only then does the service
            // answer with Resultado 1, followed by the coded alarm.
            Programa.Servidor.EnviarEvento(null, new Finalizado { IDAviso = 1, IDDisparoAviso = _F.IDAlarmaHecha });
            Assert.Equal(1, _F.Pasarela.Esperar<RespuestaFinalizarAlarma>(m => m.IDAlarma == _F.IDAlarmaHecha)?.Resultado);
            Assert.Equal("Caída", _F.Pasarela.Esperar<AlarmaCodificada>()?.Motivo);

            // IDTrabajador 0 means no worker, so the action should be attributed to the
            // self-notified device actor.
            _F.Pasarela.Enviar(new PeticionFinalizarTarea { IDTarea = _F.IDTareaViva, IDTrabajador = 0 });
            r = sonda.Esperar<SAEvento_RealizarAccion>()?.AccionRealizada;
            Assert.Equal((6, (int)SATipoActor.DispositivoProcesoAutoNotificado), (r.IDTipoAccion, r.Realizador.IDTipoActor));
            Programa.Servidor.EnviarEvento(null, new Finalizado { IDAviso = 1, IDDisparoAviso = _F.IDTareaViva });
            Assert.Equal(1, _F.Pasarela.Esperar<RespuestaFinalizarTarea>(m => m.IDTarea == _F.IDTareaViva)?.Resultado);
        }

        [Fact]
        public void Consultas_AlarmasYTareas_PendientesYCodificadas()
        {
            // Estado 1 asks for live alarms and Estado 2 for coded ones. Each reply is matched on
            // the seeded ID because other rows may also be returned.
            _F.Pasarela.Enviar(new PeticionConsultarAlarmas { Estado = 1, Total = 10 });
            Assert.Equal("Timbre 50", _F.Pasarela.Esperar<AlarmaAtendida>(m => m.IDAlarma == _F.IDAlarmaViva)?.Texto);
            _F.Pasarela.Enviar(new PeticionConsultarAlarmas { Estado = 2, Total = 10 });
            AlarmaCodificada c = _F.Pasarela.Esperar<AlarmaCodificada>(m => m.IDAlarma == _F.IDAlarmaHecha);
            Assert.Equal(("Nora Gil", "Caída", "sin daño", "Luis Paz"), (c.Realizador, c.Motivo, c.Informacion, c.Paciente));
            _F.Pasarela.Enviar(new PeticionConsultarTareas { Estado = 1, Total = 10, IDPersonal = _F.IDEnfermera });
            Assert.Equal("Cura 50", _F.Pasarela.Esperar<TareaPendiente>(m => m.IDTarea == _F.IDTareaViva)?.Texto);
            _F.Pasarela.Enviar(new PeticionConsultarTareas { Estado = 2, Total = 10 });
            // No coded task was seeded, so nothing should arrive within 1 s.
            Assert.Null(_F.Pasarela.Esperar<TareaCodificada>(ms: 1000));
        }

        [Fact]
        public void Estado_DeLaPantalla_LeEnviaConfiguracionPacientesYMotivos()
        {
            // A status of 2 should leave the screen NO_DISPONIBLE. The screen is still sent
            // configuration, patients and reasons, in that order, as the sequence of waits relies
            // on.
            _F.Pasarela.Enviar(new RespuestaEstadoPTactiles { Estado = 2 });
            Assert.Equal("127.0.0.1", _F.Pasarela.Esperar<ConfiguracionPTactil>()?.IPTerminal);
            RespuestaLeerPacientes.Paciente p = _F.Pasarela.Esperar<RespuestaLeerPacientes>()?.Pacientes.Single();
            Assert.Equal(("Luis Paz", "Cama 50", "2026-03-01"), (p.Nombre, p.Cama, p.FechaAlta));
            // A top-level reason reports its parent as the text "NULL".
            Assert.Contains(_F.Pasarela.Esperar<RespuestaMotivosAlarma>().MotivosAlarma, m => m.Texto == "Caída" && m.IDPadre == "NULL");
            Assert.Contains(_F.Pasarela.Esperar<RespuestaMotivosTarea>().MotivosTarea, m => m.Texto == "Aseo");
            Assert.Equal(Servicio.NX0419.TEstadoTerminal.NO_DISPONIBLE, Terminal.Estado);
        }

        [Fact]
        public void Temporizadores_PingEstadoSilencioYListas()
        {
            // Status 1 makes the screen DISPONIBLE. Ten one-second ticks should then produce a
            // ping without changing that state.
            _F.Pasarela.Enviar(new RespuestaEstadoPTactiles { Estado = 1 });
            Assert.True(Programa.Esperar(() => Terminal.Estado == Servicio.NX0419.TEstadoTerminal.DISPONIBLE));
            for (int i = 0; i < 10; i++)
                Programa.Servidor.EnviarEvento(null, new Eventos.PGEvento_Timer1s());
            Assert.NotNull(_F.Pasarela.Esperar<PingPTactil>());
            Assert.Equal(Servicio.NX0419.TEstadoTerminal.DISPONIBLE, Terminal.Estado);
            // Moving the next status time into the past makes the following ticks send a status
            // query to PT50.
            Terminal.SiguientePeticionEstado = DateTime.Now.AddSeconds(-1);
            for (int i = 0; i < 10; i++)
                Programa.Servidor.EnviarEvento(null, new Eventos.PGEvento_Timer1s());
            Assert.NotNull(_F.Pasarela.Esperar<ConsultaEstadoPTactiles>(m => m.IDTerminal == "PT50"));
            // A last status 601 s old should drive the screen to ERROR on the next ticks.
            Terminal.UltimoEstado = DateTime.Now.AddSeconds(-601);
            for (int i = 0; i < 10; i++)
                Programa.Servidor.EnviarEvento(null, new Eventos.PGEvento_Timer1s());
            Assert.True(Programa.Esperar(() => Terminal.Estado == Servicio.NX0419.TEstadoTerminal.ERROR));

            using (BDDataContext dc = new BDDataContext())
            {
                // A screen added to the database with no zone should be picked up by the minute
                // ticks. Those same ticks also resend the task reasons to PT50.
                dc.REC_Recursos.InsertOnSubmit(new REC_Recurso { Nombre = "Pantalla 51", IDTipoRecurso = -419, NSerie = "PT51" });
                dc.SubmitChanges();
            }
            for (int i = 0; i < 5; i++)
                Programa.Servidor.EnviarEvento(null, new Eventos.PGEvento_Timer1m());
            Assert.NotNull(_F.Pasarela.Esperar<RespuestaMotivosTarea>(m => m.IDTerminal == "PT50"));
            Assert.Contains(_F.Servicio.TerminalesConectados, t => t.IDCama == "PT51");
        }

        [Fact]
        public void Bus_NuevaAccionPendiente_EnviaLasActividadesAAutocodificar()
        {
            // A new pending action in the bed zone should send the live task to PT50 for
            // self-coding.
            Programa.Servidor.EnviarEvento(null, new SAEvento_NuevaAccionPendiente { Aviso = new SAAviso { IDAviso = 1, IDTipoAviso = 2, IDZona = _F.IDCama } });
            Assert.NotNull(_F.Pasarela.Esperar<ActividadAutocodificar>(m => m.IDTarea == _F.IDTareaViva && m.IDTerminal == "PT50"));
        }

        [Fact]
        public void Ventana_MuestraLaPasarelaYLasPantallas()
        {
            // Reads the control on the window's thread and polls until the label shows a
            // connection.
            Func<string> estado = () => Programa.EnVentana(() => _F.Servicio.Ventana.Controls.Find("LEstado", true).Single().Text);
            Assert.True(Programa.Esperar(() => estado() == "Conectado"));
            // Column 1 holds the screen serial and column 2 its IP.
            Func<string[]> fila = () => Programa.EnVentana(() => ((DataGridView)_F.Servicio.Ventana.Controls.Find("_GridClientes", true).Single()).Rows
                .Cast<DataGridViewRow>().Select(r => r.Cells.Cast<DataGridViewCell>().Select(c => c.Value?.ToString()).ToArray()).FirstOrDefault(r => r[1] == "PT50"));
            Assert.True(Programa.Esperar(() => fila()?[2] == "127.0.0.1"));
        }

        // The console methods work on the grid as bound on refresh: a console's row is added, given its state, version
        // and login, and removed.
        [Fact]
        public void Ventana_ConsolaSeAnadeActualizaYQuita()
        {
            FServicio_PantallaTactil ventana = (FServicio_PantallaTactil)_F.Servicio.Ventana;
            DataGridView grid = Programa.EnVentana(() => (DataGridView)ventana.Controls.Find("_GridClientes", true).Single());
            // The grid must be bound before consoles can be added to it.
            Assert.True(Programa.Esperar(() => Programa.EnVentana(() => grid.DataSource != null)));
            // All edits and reads run in one call on the window's thread. The last value is the
            // count of rows left after removal, expected to be 0.
            string[] vista = Programa.EnVentana(() =>
            {
                ventana.InsertarConsola(9050, "127.0.0.9");
                ventana.ActualizarEstadoConsola(9050, "CONECTADO");
                ventana.ActualizarVersionConsola(9050, "1.2");
                ventana.ActualizarLoginConsola(9050, "ngil");
                DataGridViewRow r = grid.Rows.Cast<DataGridViewRow>().Single(f => (string)f.Cells["IDRecurso"].Value == "9050");
                string[] celdas = { (string)r.Cells["IP"].Value, (string)r.Cells["Estado"].Value, (string)r.Cells["Version"].Value, (string)r.Cells["Login"].Value };
                ventana.EliminarConsola(9050);
                return celdas.Append(grid.Rows.Cast<DataGridViewRow>().Count(f => (string)f.Cells["IDRecurso"].Value == "9050").ToString()).ToArray();
            });
            Assert.Equal(new[] { "127.0.0.9", "CONECTADO", "1.2", "ngil", "0" }, vista);
        }

        [Fact]
        public void Ventana_LasEtiquetasNoTapanLaRejilla()
        {
            // Opened as from the main window (its first page, Pantallas táctiles): the grid lies whole in its panel, below the labels.
            Control[] c = Programa.EnVentana(() => { _F.Servicio.Ventana.Show(); return new[] { "_GridClientes", "kryptonLabel1", "LEstado" }.Select(n => _F.Servicio.Ventana.Controls.Find(n, true).Single()).ToArray(); });
            // Passes only if the grid lies entirely inside its parent's client area and neither
            // label's bounds overlap it.
            Assert.True(Programa.EnVentana(() => c[0].Parent.ClientRectangle.Contains(c[0].Bounds) && !c.Skip(1).Any(l => l.Bounds.IntersectsWith(c[0].Bounds))));
        }
    }
}
