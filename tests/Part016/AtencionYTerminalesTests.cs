/*
 * Integration tests that send events to the residential-alarm service and check the outcome in the
 * database, in answer events caught by probes (Sonda), in a written file, in the server log or in
 * a local HTTP listener. Each test starts the service with Iniciar and seeds rows through
 * short-lived BDDataContext instances. It then sends events with Programa.Servidor.EnviarEvento
 * and polls for the result. Iniciar, Crear, Alarma and Recurso are reached through the static
 * import of AlarmasTests. Each probe is created before the event whose answer it waits for. Tests
 * that change shared rows, files or the log undo or bound that in finally blocks or by offsets.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using BD;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.ConfiguracionServicio;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos;
using PAComun.Clases.NewSistemaCodificaciones.CodificacionActividad;
using PAComun.Clases.NewSistemaCodificaciones.Eventos;
using PAComun.ConfiguracionRecursosXML;
using PAComun.ServicioAlarmas;
using PAComun.ServicioTelefonia;
using PAComun.SistemaAvisos;
using Xunit;
using static PAServidor.Tests.Part016.AlarmasTests;

namespace PAServidor.Tests.Part016
{
    /// <summary>
    /// xUnit runs tests of one named collection one at a time, which these tests rely on because
    /// they share the database, the service instance, a fixed port and files.
    /// </summary>
    [Collection("AlarmasResidenciales")]
    public class AtencionYTerminalesTests
    {
        /// <summary>
        /// Inserts a new zone and returns the ID that SubmitChanges sets on the entity; no lookup
        /// is done, so a repeated name gives a second zone.
        /// </summary>
        static int Zona(string nombre)
        {
            using (BDDataContext dc = new BDDataContext())
            {
                PLA_Zona zona = new PLA_Zona { Nombre = nombre };
                dc.PLA_Zonas.InsertOnSubmit(zona);
                dc.SubmitChanges();
                return zona.ID;
            }
        }

        /// <summary>A room whose alarm rule notifies one console at once and another 1 s later: the room's ID.</summary>
        static int Regla(string habitacion, int consola, int consolaRetrasada)
        {
            // The rule is bound to a fresh zone, so it applies only to alarms created in that
            // zone.
            int zona = Zona(habitacion);
            using (BDDataContext dc = new BDDataContext())
            {
                ConfiguracionAccionesAlarma acciones = new ConfiguracionAccionesAlarma();
                acciones.AccionesAlarma.Add(new AccionAlarma_EnviarConsolaEnfermera { ConsolasEnfermera = { consola } });
                // The delayed notice is a separate action with its own console, so the console
                // tests can tell it from the immediate one by console ID (7301 versus 7300).
                acciones.AccionesAlarma.Add(new AccionAlarma_EnviarConsolaEnfermera { Retraso = 1, ConsolasEnfermera = { consolaRetrasada } });
                // The actions are stored serialized in the rule row, which the service reads when
                // an alarm of the zone fires.
                dc.SAT_ReglaAlarmas.InsertOnSubmit(new SAT_ReglaAlarma { IDZona = zona, Configuracion = acciones.Serializar() });
                dc.SubmitChanges();
            }
            return zona;
        }

        /// <summary>
        /// Polls, with a limit of 25000, until a done-action row of the given type exists for any
        /// firing of the notice; a new context is opened on each poll so rows written by the
        /// service are seen.
        /// </summary>
        static bool Realizada(int idAviso, SATipoAccionAlarma tipo) => Programa.Esperar(() =>
        {
            using (BDDataContext dc = new BDDataContext())
                return dc.SBA_AccionRealizadas.Any(x => x.SBA_DisparoAviso.IDAviso == idAviso && x.IDTipoAccion == (int)tipo);
        }, 25000);

        // An unidentified attendance of a pending alarm accepts and attends it and answers with it.
        [Fact]
        public void GenerarAtencion_AtiendeLaAlarmaYResponde()
        {
            Iniciar();
            int id = Crear(Alarma(Recurso(-95).ID, "Alarma a atender"));
            Sonda sonda = Sonda.Escuchar(typeof(RespuestaAtencion));
            // IDAviso names the alarm directly, so nothing is queued and the answer carries that
            // alarm.
            GenerarAtencion ev = new GenerarAtencion { Atencion = new Atencion { IDAviso = id, FechaAtencion = DateTime.Now, PuedeSerAtencion = true, AccionActividad = TipoAccionActividad.EntradaSalidaOAtender } };

            Programa.Servidor.EnviarEvento(null, ev);

            // Answers are matched by Referencia against the sent event's GUID, so answers to other
            // events are ignored.
            RespuestaAtencion r = sonda.Esperar<RespuestaAtencion>(x => x.Referencia == ev.GUID);
            Assert.NotNull(r);
            Assert.True(r.Resultado);
            Assert.Equal(id, r.IDAviso);
            // The answer alone doesn't show the action was stored, so the done-action row is
            // polled for as well.
            Assert.True(Realizada(id, SATipoAccionAlarma.Atender));
        }

        // Coding an alarm still to accept (by the room's unidentified person, 0) attends and codes it, and answers OK.
        [Fact]
        public void GenerarCodificacion_CodificaLaAlarmaYResponde()
        {
            Iniciar();
            int id = Crear(Alarma(Recurso(-95).ID, "Alarma a codificar"));
            Sonda sonda = Sonda.Escuchar(typeof(RespuestaCodificacion));
            GenerarCodificacion ev = new GenerarCodificacion { Codificacion = new Codificacion { IDAviso = id, IDPersona = 0, FechaCodificacion = DateTime.Now } };

            Programa.Servidor.EnviarEvento(null, ev);

            RespuestaCodificacion r = sonda.Esperar<RespuestaCodificacion>(x => x.Referencia == ev.GUID);
            Assert.NotNull(r);
            Assert.Equal(RespuestaCodificacion.ResultadoCodificacion.OK, r.Resultado);
            Assert.Equal(id, r.IDAviso);
            Assert.True(Realizada(id, SATipoAccionAlarma.Codificar));
        }

        // An attendance with no alarm in its room is queued (kept up to 5 minutes, and 1 hour before it
        // is given up); the periodic check accepts, then attends the alarm that comes.
        [Fact]
        public void AtencionEncolada_LaComprobacionPeriodicaAtiendeLaAlarmaQueLlega()
        {
            Servicio_AlarmasResidenciales.Servicio_AlarmasResidenciales servicio = Iniciar();
            ((ConfiguracionServicioAlarmasResidenciales)servicio.Configuracion).MinutosAsociacionAtencion = 5;
            ((ConfiguracionServicioAlarmasResidenciales)servicio.Configuracion).HorasEsperaGeneradorMicroavisos = 1;
            // A fresh zone has no alarm yet, so nothing is pending when the attendance arrives.
            int zona = Zona("Hab atención encolada");
            Sonda sonda = Sonda.Escuchar(typeof(RespuestaAtencion));
            // EncolarSiNoPendientes asks for the attendance to be kept when the room has no
            // pending alarm; IDHabitacion is given instead of IDAviso.
            GenerarAtencion ev = new GenerarAtencion { Atencion = new Atencion { IDHabitacion = zona, FechaAtencion = DateTime.Now, PuedeSerAtencion = true, EncolarSiNoPendientes = true, AccionActividad = TipoAccionActividad.EntradaSalidaOAtender } };
            Programa.Servidor.EnviarEvento(null, ev);
            RespuestaAtencion r = sonda.Esperar<RespuestaAtencion>(x => x.Referencia == ev.GUID);
            Assert.NotNull(r);
            Assert.True(r.Resultado);
            // A null IDAviso in a successful answer shows the attendance was queued, not matched
            // to an alarm.
            Assert.Null(r.IDAviso);

            // The alarm is created after the answer, in the same zone and within the 5-minute
            // window, so only the queued attendance can attend it.
            int id = Crear(Alarma(Recurso(-95).ID, "Alarma tras la atención", zona));

            // The 25000 limit in Realizada is the time the periodic check has to find the queued
            // attendance.
            Assert.True(Realizada(id, SATipoAccionAlarma.Atender));
        }

        // A done action is written and told; one of an unknown firing is refused.
        [Fact]
        public void RealizarAccion_LaAnotaYLaCuenta_LaDeUnDisparoDesconocidoSeRechaza()
        {
            Iniciar();
            // The pending-action event is caught only because the probe listens before the alarm
            // is created.
            Sonda sonda = Sonda.Escuchar(typeof(SAEvento_NuevaAccionPendiente), typeof(SAEvento_AccionRealizada), typeof(PAEvento_ErrorAtendiendoAviso));
            int id = Crear(Alarma(Recurso(-95).ID, "Alarma a realizar"));
            // The pending action's firing, ID and type are copied into the done action below,
            // which is how the service matches it.
            SAAccion_Pendiente pendiente = sonda.Esperar<SAEvento_NuevaAccionPendiente>(x => x.Aviso.IDAviso == id).AccionPendiente;

            Programa.Servidor.EnviarEvento(null, new SAEvento_RealizarAccion { AccionRealizada = new SAAccion_Realizada
            {
                DisparoAviso = pendiente.DisparoAviso, IDAccionPendiente = pendiente.IDAccionPendiente, IDTipoAccion = pendiente.IDTipoAccion, Realizador = new SAActorAviso_Sistema()
            } });

            Assert.NotNull(sonda.Esperar<SAEvento_AccionRealizada>(x => x.AccionRealizada.DisparoAviso.IDAviso == id));
            // The stored row must carry the same action type that was pending.
            Assert.True(Realizada(id, (SATipoAccionAlarma)pendiente.IDTipoAccion));
            // IDs of 999999 are chosen to match no stored firing, so the service answers with an
            // error event instead of a done action.
            Programa.Servidor.EnviarEvento(null, new SAEvento_RealizarAccion { AccionRealizada = new SAAccion_Realizada
            {
                DisparoAviso = new SADisparoAviso { IDAviso = 999999, IDDisparoAviso = 999999 }, IDAccionPendiente = 999999, IDTipoAccion = 3, Realizador = new SAActorAviso_Sistema()
            } });
            // The error event is matched by the firing ID that was sent.
            Assert.NotNull(sonda.Esperar<PAEvento_ErrorAtendiendoAviso>(x => x.IDDisparoAviso == 999999));
        }

        // A Belrimex acceptance accepts the zone's alarm.
        [Fact]
        public void AlarmaBelrimexAceptada_AceptaLaAlarmaDeLaZona()
        {
            Iniciar();
            int zona = Zona("Hab Belrimex");
            // The acceptance event carries only a zone and a date, so the alarm must be created in
            // that zone for the event to reach it.
            int id = Crear(Alarma(Recurso(-95).ID, "Alarma Belrimex", zona));

            Programa.Servidor.EnviarEvento(null, new EventoAlarmaBelrimexAceptada { IdZona = zona, Fecha = DateTime.Now });

            Assert.True(Realizada(id, SATipoAccionAlarma.Aceptar));
        }

        // A Belrimex acceptance passes over an alarm of the zone that has no pending action yet (scheduled later).
        [Fact]
        public void AlarmaBelrimexAceptada_TrasUnaAlarmaSinAccionPendiente_AceptaLaAlarma()
        {
            Iniciar();
            int zona = Zona("Hab Belrimex programada");
            CrearAlarma programada = Alarma(Recurso(-95).ID, "Alarma Belrimex programada", zona);
            // A periodic schedule starting an hour ahead leaves this alarm without a pending
            // action when the acceptance arrives.
            programada.Aviso.Programacion = new PAComun.Clases.Areas.SistemaAvisos.Clases.SAProgramacionAviso.SAProgramacionAviso_Periodico { FechaInicio = DateTime.Now.AddHours(1) };
            // Sent directly rather than through Crear, since its ID isn't needed.
            Programa.Servidor.EnviarEvento(null, programada);
            int id = Crear(Alarma(Recurso(-95).ID, "Alarma Belrimex tras la programada", zona));

            Programa.Servidor.EnviarEvento(null, new EventoAlarmaBelrimexAceptada { IdZona = zona, Fecha = DateTime.Now });

            // Acceptance must reach the second alarm, skipping the scheduled one.
            Assert.True(Realizada(id, SATipoAccionAlarma.Aceptar));
        }

        // A Belrimex presence opens a presence on the Belrimex terminal (-95) and attends the zone's alarm.
        [Fact]
        public void PresenciaBelrimex_AbrePresenciaYAtiendeLaAlarmaDeLaZona()
        {
            Iniciar();
            int zona = Zona("Hab presencia Belrimex");
            int id = Crear(Alarma(Recurso(-95).ID, "Alarma con presencia Belrimex", zona));

            // Inicio = true marks the start of a presence; the event names only the zone.
            Programa.Servidor.EnviarEvento(null, new EventoPresenciaBelrimex { IdZona = zona, Inicio = true });

            Assert.True(Realizada(id, SATipoAccionAlarma.Atender));
            // The presence must still be open (FechaFin null) and recorded with the same terminal
            // type as the alarm's origin resource.
            using (BDDataContext dc = new BDDataContext())
                Assert.True(dc.SBA_Presencias.Any(p => p.IDZona == zona && p.IDTipoTerminal == -95 && p.FechaFin == null));
        }

        // A terminal showing SOS with no tasks in its room is told to drop it; one without, isn't told.
        [Fact]
        public void CoherenciaTareasTerminal_SinTareas_DejarSOS()
        {
            Iniciar();
            Sonda sonda = Sonda.Escuchar(typeof(NotificarAccionAlarmaTerminal));

            // Estado false stands for a terminal not showing SOS, which the test expects to
            // receive nothing.
            Programa.Servidor.EnviarEvento(null, new ComprobarCoherenciaTareasTerminal { IDTerminal = 424242, Estado = false });
            Programa.Servidor.EnviarEvento(null, new ComprobarCoherenciaTareasTerminal { IDTerminal = 424243, Estado = true });

            // The told terminal is awaited first, so both events have been sent before the absence
            // check below.
            NotificarAccionAlarmaTerminal accion = sonda.Esperar<NotificarAccionAlarmaTerminal>(x => x.IDTerminal == 424243);
            Assert.NotNull(accion);
            Assert.Equal(NotificarAccionAlarmaTerminal.TipoAccion.DejarSOS, accion.Accion);
            // A short wait is enough here because the expected result is null.
            Assert.Null(sonda.Esperar<NotificarAccionAlarmaTerminal>(x => x.IDTerminal == 424242, 500));
        }

        // On the minute timer an action past its expected end is told once.
        [Fact]
        public void Timer1m_AccionConFechaFinEsperadaSuperada_SeNotifica()
        {
            Iniciar();
            Sonda sonda = Sonda.Escuchar(typeof(SAEvento_FechaFinEsperadaSuperada));
            CrearAlarma alarma = Alarma(Recurso(-95).ID, "Alarma vencida");
            // An expected end a minute in the past makes the first tick find the action overdue.
            alarma.Aviso.HoraFinEsperada = DateTime.Now.AddMinutes(-1);
            int id = Crear(alarma);

            // The tick is sent by hand, so the test doesn't wait for a real minute to pass.
            Programa.Servidor.EnviarEvento(null, new Eventos.PGEvento_Timer1m());

            Assert.NotNull(sonda.Esperar<SAEvento_FechaFinEsperadaSuperada>(x => x.AccionPendiente.DisparoAviso.IDAviso == id));
        }

        // A terminal's coding of an alarm (by its GUID) does the alarm's pending action (here, accepting).
        [Fact]
        public void CodificacionTerminal_CodificaLaAlarma()
        {
            Iniciar();
            CrearAlarma alarma = Alarma(Recurso(-95).ID, "Alarma codificada en el terminal");
            int id = Crear(alarma);

            Programa.Servidor.EnviarEvento(null, new NewEventoCodificacionTerminal { Codificaciones =
            {
                new SACodificacion { Tipo = SACodificacion.TipoElementoCodificado.Alarma, UUIDInternoAlarma = Guid.Parse(alarma.GuidAlarma), UUIDInternoPresencia = Guid.NewGuid() }
            } });

            Assert.True(Realizada(id, SATipoAccionAlarma.Aceptar));
        }

        // A fresh alarm reaches the console not yet accepted, by a rule's delayed notice and by the console's
        // query; once accepted, the query gives it accepted.
        [Fact]
        public void Consola_AlarmaSinAceptarYAceptada()
        {
            Iniciar();
            // Console 7300 gets the immediate notice and 7301 the delayed one.
            int zona = Regla("Hab consola 73", 7300, 7301);
            Sonda sonda = Sonda.Escuchar(typeof(NotificarAlarmaEnConsolaEnfermera), typeof(RespuestaAlarmasPendientesConsola));
            // Origin is set to a worker instead of a resource, so 0 is passed as the resource ID.
            CrearAlarma alarma = Alarma(0, "Alarma de consola", zona);
            alarma.Aviso.Origen = SAActorAviso.De(SATipoActor.Trabajador, 7373);
            int id = Crear(alarma);
            // Each call sends a fresh query for console 7300 and returns this alarm's state from
            // its answer, or null when no answer arrives or the alarm isn't listed.
            Func<int?> estado = () =>
            {
                Programa.Servidor.EnviarEvento(null, new ConsultarAlarmasPendientesConsola { IDRecurso = 7300 });
                return sonda.Esperar<RespuestaAlarmasPendientesConsola>(r => r.IDConsola == 7300)?.AlarmasPendientesConsola.FirstOrDefault(x => x.IDAviso == id)?.IDEstado;
            };

            // The delayed notice goes out after creation and still shows the alarm as not accepted
            // (state 1).
            Assert.Equal(1, sonda.Esperar<NotificarAlarmaEnConsolaEnfermera>(x => x.IDAviso == id && x.IDConsolas.Contains(7301))?.IDEstado);
            Assert.Equal(1, estado());
            Programa.Servidor.EnviarEvento(null, new GenerarAceptacion { Aceptacion = new Aceptacion { IDAviso = id, FechaAceptacion = DateTime.Now } });
            // Acceptance is handled asynchronously, so the query is repeated until it reports
            // state 2.
            Assert.True(Programa.Esperar(() => estado() == 2));
        }

        // After the engine restarts, the rule's delayed notice gives an accepted alarm as accepted, with its time.
        [Fact]
        public void Consola_TrasReiniciar_LaAlarmaAceptadaLlegaAceptada()
        {
            // The started service instance is kept so the same one can be stopped and restarted
            // below.
            var servicio = Iniciar();
            int zona = Regla("Hab consola 82", 8200, 8201);
            CrearAlarma alarma = Alarma(0, "Alarma aceptada antes de reiniciar", zona);
            alarma.Aviso.Origen = SAActorAviso.De(SATipoActor.Trabajador, 8282);
            int id = Crear(alarma);
            // The answer comes once the acceptance is done and the next pending action stored.
            Sonda respuestas = Sonda.Escuchar(typeof(RespuestaAceptacion));
            GenerarAceptacion aceptar = new GenerarAceptacion { Aceptacion = new Aceptacion { IDAviso = id, FechaAceptacion = DateTime.Now } };
            Programa.Servidor.EnviarEvento(null, aceptar);
            // Resultado is nullable; a missing answer gives null, which fails Assert.True just as
            // false does.
            Assert.True(respuestas.Esperar<RespuestaAceptacion>(x => x.Referencia == aceptar.GUID, 25000)?.Resultado);

            // Only the notices of the restarted service count: the running one's delayed notice may still be on its way.
            Programa.Servidor.FinalizarServicio(servicio);
            // Pending events are drained before the new probe is made, so any late notice from the
            // stopped instance is left behind.
            Assert.True(Programa.EsperarEventos());
            Sonda sonda = Sonda.Escuchar(typeof(NotificarAlarmaEnConsolaEnfermera));
            // The restarted instance must rebuild the delayed notice from stored state.
            Programa.Servidor.IniciarServicio(servicio);

            NotificarAlarmaEnConsolaEnfermera n = sonda.Esperar<NotificarAlarmaEnConsolaEnfermera>(x => x.IDAviso == id && x.IDConsolas.Contains(8201), 10000);
            Assert.Equal(2, n?.IDEstado);
            // n is non-null here because the previous assertion fails on null.
            Assert.NotNull(n.FechaAceptacion);
        }

        // A terminal's coding of a new notice makes it, codes it and links it to the coding's presence.
        [Fact]
        public void CodificacionTerminal_DeUnAviso_LoCreaYLoEnlazaConLaPresencia()
        {
            Iniciar();
            // A stored presence, already closed, whose GUID the coding below refers to.
            SBA_Presencia presencia = new SBA_Presencia { UUIDInterno = Guid.NewGuid().ToString(), IDZona = 1, FechaInicio = DateTime.Now, FechaFin = DateTime.Now };
            using (BDDataContext dc = new BDDataContext())
            {
                dc.SBA_Presencias.InsertOnSubmit(presencia);
                dc.SubmitChanges();
            }

            // An Aviso coding carries only text and the presence GUID, with no alarm GUID, so the
            // service must create the notice.
            Programa.Servidor.EnviarEvento(null, new NewEventoCodificacionTerminal { Codificaciones =
            {
                new SACodificacion { Tipo = SACodificacion.TipoElementoCodificado.Aviso, Texto = "Aviso codificado 73", UUIDInternoPresencia = Guid.Parse(presencia.UUIDInterno) }
            } });

            // The link row between presence and attendance is polled for because it is written by
            // the service.
            Assert.True(Programa.Esperar(() =>
            {
                using (BDDataContext dc = new BDDataContext())
                    return dc.SBA_Presencia_Atencions.Any(x => x.IDPresencia == presencia.ID);
            }));
            // Once the link exists, the done action is read once, found through the notice's text.
            using (BDDataContext dc = new BDDataContext())
                Assert.True(dc.SBA_AccionRealizadas.Any(x => x.SBA_DisparoAviso.SBA_Aviso.Texto == "Aviso codificado 73"));
        }

        // Every 5 minutes the cards of workers who may attend alarms are written and their change told.
        [Fact]
        public void ProgramarPermisosTarjetas_EscribeLasTarjetasYAvisaDelCambio()
        {
            // The file is deleted first so that reading it later shows content written during this
            // test.
            string fichero = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SAR_TagsAtencion.xml");
            File.Delete(fichero);
            Servicio_AlarmasResidenciales.Servicio_AlarmasResidenciales servicio = Iniciar();
            ((ConfiguracionServicioAlarmasResidenciales)servicio.Configuracion).ProgramarPermisosTarjetas = true;
            using (BDDataContext dc = new BDDataContext())
            {
                PAC_Persona persona = new PAC_Persona { NombreCompleto = "Auxiliar con tarjeta" };
                dc.PAC_Personas.InsertOnSubmit(persona);
                PGT_Usuario usuario = new PGT_Usuario();
                dc.PGT_Usuarios.InsertOnSubmit(usuario);
                dc.SubmitChanges();
                // A new group ID above the highest existing one avoids clashes: with a highest ID
                // of 12 it is 1012, and with an empty table 1000.
                int grupo = (dc.TRA_GrupoTrabajadors.Select(x => (int?)x.ID).Max() ?? 0) + 1000;
                dc.TRA_GrupoTrabajadors.InsertOnSubmit(new TRA_GrupoTrabajador { ID = grupo });
                // The group's configuration lets its workers attend alarms, which is what
                // qualifies the card.
                dc.SAT_GrupoTrabajadors.InsertOnSubmit(new SAT_GrupoTrabajador { IDGrupoTrabajador = grupo, Configuracion = new ConfiguracionGrupoTrabajador { PuedeAtenderAlarmas = true }.Serializar() });
                // The user is given the group's ID as a profile, linking the worker to the group.
                dc.PGT_Usuario_Perfils.InsertOnSubmit(new PGT_Usuario_Perfil { IDUsuario = usuario.ID, IDPerfil = grupo });
                dc.TRA_Trabajadors.InsertOnSubmit(new TRA_Trabajador { IDPersona = persona.ID, NombreCompleto = persona.NombreCompleto, IDUsuario = usuario.ID });
                // The card is a resource of the person with an RFID code; it is removed in
                // finally.
                dc.REC_Recursos.InsertOnSubmit(new REC_Recurso { Nombre = "Tarjeta", IDTipoRecurso = -204, IDPersona = persona.ID, Configuracion = new Dispositivo_RFID { CodigoRFID = "A1B2C3" }.Serializar() });
                dc.SubmitChanges();
            }
            Sonda sonda = Sonda.Escuchar(typeof(NotificarCambioTarjetasAtencion));

            try
            {
                // Five ticks stand in for the five minutes between runs.
                for (int i = 0; i < 5; i++)
                    Programa.Servidor.EnviarEvento(null, new Eventos.PGEvento_Timer1m());

                Assert.NotNull(sonda.Esperar<NotificarCambioTarjetasAtencion>(null, 15000));
                Assert.Contains("base64Binary", File.ReadAllText(fichero)); // the card's entry
            }
            finally
            {
                // Only the card resource is removed; the person, user and group rows stay.
                using (BDDataContext dc = new BDDataContext())
                    dc.ExecuteCommand("DELETE FROM REC_Recursos WHERE IDTipoRecurso = -204 AND Nombre = 'Tarjeta'");
            }
        }

        // Each hour a smart terminal that hasn't downloaded for longer than allowed raises an incidence.
        [Fact]
        public void ComprobacionDescargas_TerminalSinDescargar_CreaIncidencia()
        {
            Iniciar();
            int terminal = Recurso(-44).ID;
            using (BDDataContext dc = new BDDataContext())
            {
                // A last download 30 hours ago is older than the test expects the service to
                // allow.
                dc.SAT_TerminalUltimaDescargas.InsertOnSubmit(new SAT_TerminalUltimaDescarga { IDRecurso = terminal, FechaUltimaDescarga = DateTime.Now.AddHours(-30) });
                dc.SubmitChanges();
            }
            try
            {
                // Sixty ticks stand in for the hour between checks.
                for (int i = 0; i < 60; i++)
                    Programa.Servidor.EnviarEvento(null, new Eventos.PGEvento_Timer1m());

                Assert.True(Programa.Esperar(() =>
                {
                    using (BDDataContext dc = new BDDataContext())
                        return dc.REC_Incidencias.Any(x => x.IDRecurso == terminal && x.IDTipoIncidencia == -300);
                }, 30000));
            }
            finally
            {
                // The check may come before the last of the 60 ticks: the rest go by every service before the next test.
                Programa.EsperarEventos(120000);
                using (BDDataContext dc = new BDDataContext())
                    dc.ExecuteCommand("DELETE FROM SAT_TerminalUltimaDescargas WHERE IDRecurso = {0}", terminal);
            }
        }

        // An event the engine no longer takes, come from another service, is logged and notified.
        [Fact]
        public void EventoQueYaNoSeProcesa_DeOtroServicio_SeNotifica()
        {
            Iniciar();
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", "PAServidor.log");
            // Reading starts at the log's current length, so only text written after this point
            // counts; a missing log gives 0.
            long desde = File.Exists(log) ? new FileInfo(log).Length : 0;

            Programa.Servidor.EnviarEvento(null, new SAEvento_AccionRealizadaExt { IDServicioOrigen = 28 });

            Assert.True(Programa.Esperar(() =>
            {
                // FileShare.ReadWrite lets the log be opened while the server keeps it open for
                // writing.
                using (FileStream f = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    f.Seek(desde, SeekOrigin.Begin);
                    // The text is matched exactly, including the double space after the colon.
                    return new StreamReader(f).ReadToEnd().Contains("Notificación (Icono2):  Recibido evento SAEvento_AccionRealizadaExt QUE NO DEBERIA RECIBIRSE");
                }
            }));
        }

        // The end of a firing of an ExportarDatos type posts the alarm's form once to the export address.
        [Fact]
        public void DisparoFinalizado_DeUnTipoExportable_PublicaLaAlarmaUnaVez()
        {
            Servicio_AlarmasResidenciales.Servicio_AlarmasResidenciales servicio = Iniciar();
            ((ConfiguracionServicioAlarmasResidenciales)servicio.Configuracion).UrlExportacionAlarmas = "http://127.0.0.1:16016/rest/";
            ConcurrentQueue<string> recibidos = new ConcurrentQueue<string>();
            HttpListener servidor = new HttpListener();
            servidor.Prefixes.Add("http://127.0.0.1:16016/rest/");
            servidor.Start();
            // Each request is recorded as path plus body; the loop ends when the listener is
            // closed in finally and GetContext throws.
            Task.Run(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext c = servidor.GetContext();
                        using (StreamReader r = new StreamReader(c.Request.InputStream))
                            recibidos.Enqueue(c.Request.Url.AbsolutePath + " " + r.ReadToEnd());
                        c.Response.Close();
                    }
                }
                catch (Exception) { }
            });
            using (BDDataContext dc = new BDDataContext())
                dc.ExecuteCommand("UPDATE SBA_TipoAvisos SET ExportarDatos = 1 WHERE ID = 3");
            try
            {
                CrearAlarma alarma = Alarma(Recurso(-95).ID, "Alarma a exportar");
                alarma.Aviso.Referencia = SAActorAviso.De(SATipoActor.Cliente, 356);
                int id = Crear(alarma);
                // A motive is stored so the coding can carry it and the posted form can be checked
                // for its name.
                SBA_TipoMotivoAccion motivo = new SBA_TipoMotivoAccion { Nombre = "Caída", Activo = true };
                using (BDDataContext dc = new BDDataContext())
                {
                    dc.SBA_TipoMotivoAccions.InsertOnSubmit(motivo);
                    dc.SubmitChanges();
                }

                // Coding the alarm ends its firing, which triggers the export.
                Programa.Servidor.EnviarEvento(null, new GenerarCodificacion { Codificacion = new Codificacion { IDAviso = id, IDPersona = 0, IDAccion = motivo.ID, FechaCodificacion = DateTime.Now } });

                Assert.True(Programa.Esperar(() => recibidos.Any(x => x.Contains("Alarma a exportar")), 15000));
                // The pause gives a second post time to arrive, so Assert.Single can catch a
                // duplicate.
                Thread.Sleep(2000);
                string form = Assert.Single(recibidos, x => x.Contains("Alarma a exportar"));
                Assert.StartsWith("/rest/alarma/", form);
                Assert.Contains("1825", form);
                Assert.Contains("Caída", form);
            }
            finally
            {
                // The listener is closed first, which stops the background loop, then the notice
                // type is reset.
                servidor.Close();
                using (BDDataContext dc = new BDDataContext())
                    dc.ExecuteCommand("UPDATE SBA_TipoAvisos SET ExportarDatos = 0 WHERE ID = 3");
            }
        }
    }
}
