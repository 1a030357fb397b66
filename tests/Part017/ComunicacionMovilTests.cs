/*
 * Integration tests that drive the mobile-communication service through a real TCP client (App) on
 * its own port. Each test feeds the service server events and then checks three things: the
 * envelopes it sends back, the events it raises (caught by Sonda probes), and the rows it writes.
 * Iniciar seeds the database once through Datos and restarts the service so it reloads that data
 * and the port; most tests call it first. Conectar then identifies the seeded mobile and, when
 * asked, logs the nurse in by PIN. The seeded IDs live in static fields and the service's device
 * list is static, so state carries from test to test within the collection. That is why tests mark
 * their live tasks dead or finish their alarms before leaving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using BD;
using Eventos;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PAComun;
using PAComun.Clases;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos;
using PAComun.Clases.Areas.Servicios.Servicio_NotificacionDispositivosMoviles.ConfiguracionServicio;
using PAComun.Clases.Areas.SistemaAvisos.Eventos;
using PAComun.Clases.NewSistemaCodificaciones.CodificacionActividad;
using PAComun.Clases.NewSistemaCodificaciones.Eventos;
using PAComun.Clases.NewSistemaCodificaciones.Presencia;
using PAComun.ConfiguracionRecursosXML;
using PAComun.GestionPlazas;
using PAComun.ServicioAlarmas;
using PAComun.ServicioTelefonia;
using PAComun.SistemaAvisos;
using PGNucleo;
using Servicio_ComunicacionMovil.Models;
using Xunit;
using Servicio = Servicio_ComunicacionMovil.Servicio_ComunicacionMovil;

namespace PAServidor.Tests.Part017
{
    /// <summary>Stops the service after the collection: its port and its static device list stay free.</summary>
    public class Parada : IDisposable
    {
        /// <summary>
        /// Runs once after the last test of the collection, when xUnit disposes the collection
        /// fixture. Stopping the service releases its listening port and the static device list for
        /// whatever runs next.
        /// </summary>
        public void Dispose() => Programa.Servidor.FinalizarServicio(Programa.Servicio<Servicio>());
    }

    /// <summary>
    /// Binds the Parada fixture to the collection name used below. xUnit runs the tests of one
    /// collection one at a time, which these tests need because they share a port, static fields
    /// and the service's static device list.
    /// </summary>
    [CollectionDefinition("ComunicacionMovil")]
    public class Coleccion : ICollectionFixture<Parada> { }

    [Collection("ComunicacionMovil")]
    public class ComunicacionMovilTests
    {
        /// <summary>
        /// Datos writes this into the service's stored configuration, and every App dials it. It
        /// only takes effect after a restart that rereads the configuration from the database.
        /// </summary>
        private const int Puerto = 59917;
        /// <summary>
        /// Movil is the identifier stored in the seeded mobile's configuration and also sent in
        /// id-request, so identification only succeeds while both match. Extension is the mobile's
        /// telephone, expected back as the device's Extension and in the call test. Pin is the
        /// nurse's PIN used to log in.
        /// </summary>
        private const string Movil = "movil-1701", Pin = "1717", Extension = "1701";
        /// <summary>
        /// Datos fills these with the IDs of the seeded rows, and _Trabajador staying 0 means
        /// seeding has not happened yet in this process. _Disparo is the counter AlarmaMovil
        /// increments, so the first alarm of a run gets ID 170001.
        /// </summary>
        private static int _Trabajador, _Dispositivo, _Habitacion, _Terminal, _Residente, _Motivo, _Disparo = 170000;

        /// <summary>
        /// The service started just behind the licence check, as the program starts it, on its own port, with a worker
        /// (PIN, global supervisor, worker type 1), a room with a resident and a terminal, a mobile, a reason and a rule
        /// that sends the room's alarms to the mobile. The cap of devices is set after the start (no licence here).
        /// </summary>
        private static Servicio Iniciar(bool reiniciar = false)
        {
            // This is the program's own service instance, so a restart here affects every later
            // test.
            Servicio servicio = Programa.Servicio<Servicio>();
            // Seeding happens once per process. After Datos runs, _Trabajador holds a real ID and
            // later calls skip it, but this first call always forces a restart so the new rows and
            // the port get loaded.
            if (_Trabajador == 0)
            {
                Datos();
                reiniciar = true;
            }
            if (reiniciar)
            {
                // The service is stopped, its configuration reread from the database, and started
                // again. This is how the port written by Datos reaches the service, and how rows a
                // test adds (rooms, mobiles, live tasks) get loaded at start.
                Programa.Servidor.FinalizarServicio(servicio);
                servicio.Configuracion = PGConfiguracion.LeerDeBD(typeof(ServicioNotificacionMovil), PGConfiguracion.TipoConfiguracion.Servicio, servicio.IDServicio);
                Programa.Servidor.IniciarServicio(servicio);
                // The cap is static and is set only after the start. Enlace_TrozosLimiteYSilencio
                // changes it and puts it back to this same value.
                Servicio.MAX_CONEXIONES_LICENCIA = 5;
            }
            // Checked whether or not this call restarted anything.
            Assert.True(servicio.Iniciado);
            return servicio;
        }

        private static void Datos()
        {
            // Rows are saved in three batches because later rows need IDs only known after
            // SubmitChanges. The bed needs the room's ID as parent, the terminal needs it as zone,
            // and the SQL inserts need the person, user and reason IDs.
            using (BDDataContext dc = new BDDataContext())
            {
                PAC_Persona enfermera = new PAC_Persona { NombreCompleto = "Enfermera 1701", PIN = Pin };
                PAC_Persona residente = new PAC_Persona { NombreCompleto = "Residente 1701", Observaciones = "Diabético" };
                PGT_Usuario usuario = new PGT_Usuario { Login = "enfermera1701" };
                PLA_Zona habitacion = new PLA_Zona { Nombre = "Hab 1701", IDTipoZona = 1 };
                dc.PAC_Personas.InsertAllOnSubmit(new[] { enfermera, residente });
                dc.PGT_Usuarios.InsertOnSubmit(usuario);
                dc.PLA_Zonas.InsertOnSubmit(habitacion);
                SBA_TipoMotivoAccion motivo = new SBA_TipoMotivoAccion { Nombre = "Cambio de pañal", Activo = true, IDTipoAccion = 2 };
                dc.SBA_TipoMotivoAccions.InsertOnSubmit(motivo);
                dc.SubmitChanges();
                _Trabajador = enfermera.ID;
                _Residente = residente.ID;
                _Habitacion = habitacion.ID;
                _Motivo = motivo.ID;
                // The bed is a child zone of the room. The place assignment written below for it
                // is what ties the resident to the room, which the start test checks in the room's
                // patient list.
                PLA_Zona cama = new PLA_Zona { Nombre = "Cama 1701", IDPadre = habitacion.ID };
                dc.PLA_Zonas.InsertOnSubmit(cama);
                // The terminal sits in the room. The start test expects it as the room's terminal,
                // and presences, door openings and codings in later tests all name it.
                REC_Recurso terminal = new REC_Recurso { Nombre = "Terminal 1701", IDTipoRecurso = -44, IDZona = habitacion.ID };
                // The mobile's identifier and telephone are stored as serialized configuration on
                // the resource. The start test expects both back in the service's device list.
                REC_Recurso movil = new REC_Recurso { Nombre = "Móvil 1701", IDTipoRecurso = -77, Configuracion = new DispositivoMovil { Identificador = Movil, Telefono = Extension }.Serializar() };
                dc.REC_Recursos.InsertAllOnSubmit(new[] { terminal, movil });
                dc.SubmitChanges();
                _Terminal = terminal.ID;
                _Dispositivo = movil.ID;
                // Once the bed has an ID it becomes its own place; the change is saved by the
                // final SubmitChanges together with the rule.
                cama.IDPlaza = cama.ID;
                // These links are written with raw SQL, and ExecuteCommand turns {0} and {1} into
                // command parameters. This row joins the nurse's person to the login user created
                // above.
                dc.ExecuteCommand("INSERT INTO TRA_Trabajador (IDPersona, NombreCompleto, IDUsuario) VALUES ({0}, 'Enfermera 1701', {1})", _Trabajador, usuario.ID);
                // Worker type 1 here is the same worker type that the reason is allowed for in the
                // last insert.
                dc.ExecuteCommand("INSERT INTO TRA_GrupoTrabajadors (ID, Nombre, IDTipoTrabajador, EsSupervisorGlobal) VALUES (1701, 'Enfermeras 1701', 1, 1)");
                dc.ExecuteCommand("INSERT INTO PGT_Usuario_Perfils (IDUsuario, IDPerfil) VALUES ({0}, 1701)", usuario.ID);
                dc.ExecuteCommand("INSERT INTO CLI_Clientes (IDPersona) VALUES ({0})", _Residente);
                // The assignment starts yesterday, so it is already in force when the service
                // loads the rooms now.
                dc.ExecuteCommand("INSERT INTO PLA_AsignacionPlazas (IDCliente, IDPlaza, FechaInicio) VALUES ({0}, {1}, {2})", _Residente, cama.ID, DateTime.Now.AddDays(-1));
                dc.ExecuteCommand("INSERT INTO SBA_TipoMotivoAccion_TipoTrabajadors (IDTipoMotivoAccion, IDTipoAccion, IDTipoTrabajador) VALUES ({0}, 2, 1)", _Motivo);
                ConfiguracionAccionesAlarma acciones = new ConfiguracionAccionesAlarma();
                // The room's alarm rule has a single action, sending to the seeded mobile; this
                // routes the room's alarms to that device.
                acciones.AccionesAlarma.Add(new AccionAlarma_EnviarDispositivoMovil { Dispositivos = { _Dispositivo } });
                dc.SAT_ReglaAlarmas.InsertOnSubmit(new SAT_ReglaAlarma { Orden = 1, IDZona = _Habitacion, Configuracion = acciones.Serializar() });
                dc.SubmitChanges();
            }
            // The port is stored under service ID 39, the same ID the start test expects as the
            // source of the presence request. Iniciar reads it back through the service's
            // IDServicio.
            new ServicioNotificacionMovil { Puerto_Comm_Dispositivos = Puerto }.EscribirEnBD(PGConfiguracion.TipoConfiguracion.Servicio, 39);
        }

        /// <summary>The app identified as the mobile (in the room), and logged in with the worker's PIN.</summary>
        private static App Conectar(bool login = true)
        {
            // Identifies as the seeded mobile and gives SIP port 5070, which the call and window
            // tests read back, plus the room.
            App app = new App(Puerto);
            app.Enviar("id-request", new IDRequest { DeviceID = Movil, SipPort = 5070, RoomID = _Habitacion });
            Assert.Equal("success", IDResponse.FromJson(app.Esperar("id-response").Content).Result);
            if (login)
            {
                // The login answer must carry the nurse's ID, and a presences envelope follows it.
                app.Enviar("login-request", new { Pass = Pin });
                Assert.Equal(_Trabajador, JObject.Parse(app.Esperar("login-response").Content)["id"].Value<int>());
                Assert.NotNull(app.Esperar("presences"));
            }
            else
            {
                // Without login the app sends logout, so a worker left logged in by an earlier
                // test is dropped; the reply is the updated socket object.
                app.Enviar("logout", "", Movil);
                Assert.NotNull(app.Esperar("socket-object"));
            }
            return app;
        }

        /// <summary>Part 016's notice of an alarm of the room for the mobiles, its firing and its pending acceptance.</summary>
        private static NotificarAlarmaEnDispositivoMovil AlarmaMovil(string texto)
        {
            // Each alarm takes a fresh ID from the shared counter and uses it as notice, firing
            // and (times ten) pending-action ID. For example, with _Disparo at 170000 the next
            // alarm has ID 170001 and pending action 1700010, which the alarm test sends back in
            // alert-status.
            int id = ++_Disparo;
            SADisparoAviso disparo = new SADisparoAviso(DateTime.Now, id, id);
            return new NotificarAlarmaEnDispositivoMovil
            {
                Aviso = new SAAviso { IDAviso = id, IDTipoAviso = 3, Texto = texto, IDZona = _Habitacion, Origen = SAActorAviso.De(SATipoActor.Recurso, _Terminal) },
                DisparoAviso = disparo,
                AccionPendiente = new SAAccion_Pendiente { IDAccionPendiente = id * 10, DisparoAviso = disparo, IDTipoAccion = 3 }
            };
        }

        /// <summary>
        /// Destinos takes XML, so a one-element actor list meaning all workers is serialized and
        /// parsed. Tasks using it are expected in the nurse's Tareas.
        /// </summary>
        private static System.Xml.Linq.XElement TodosLosTrabajadores => System.Xml.Linq.XElement.Parse(PGObjetoSerializableXML.Serializar(new List<SAActorAviso> { new SAActorAviso_TodosTrabajadores() }));

        /// <summary>
        /// Socket-object envelopes carry JSON whose Alarmas array lists the alarms currently on the
        /// mobile.
        /// </summary>
        private static JArray Alarmas(Envelope socketObject) => (JArray)JObject.Parse(socketObject.Content)["Alarmas"];

        /// <summary>
        /// Reads a private instance field by name through reflection. If the name no longer matches
        /// a field, GetField returns null and the call throws NullReferenceException.
        /// </summary>
        private static T Campo<T>(object o, string nombre) => (T)o.GetType().GetField(nombre, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(o);

        // The start loads rooms, mobiles, reasons and live tasks, asks for the presences and listens.
        [Fact]
        public void Inicio_CargaHabitacionesMovilesYTareas_PidePresencias_YEscucha()
        {
            // Seeds and starts first so the room exists for the task inserted below.
            Iniciar();
            int aviso, disparo;
            using (BDDataContext dc = new BDDataContext())
            {
                // The task must be live and in the database before the restart, because only the
                // start-up load picks it up.
                SBA_Aviso a = new SBA_Aviso { IDTipoAviso = 2, FechaCreacion = DateTime.Now, Texto = "Tarea viva 1701", IDZona = _Habitacion, Vivo = true, Destinos = TodosLosTrabajadores };
                dc.SBA_Avisos.InsertOnSubmit(a);
                dc.SubmitChanges();
                SBA_DisparoAviso d = new SBA_DisparoAviso { IDAviso = a.ID, Fecha = DateTime.Now, Vivo = true };
                dc.SBA_DisparoAvisos.InsertOnSubmit(d);
                dc.SubmitChanges();
                aviso = a.ID;
                disparo = d.ID;
                // This firing gets a pending action of type 2; Inicio_TareaSinAccionPendiente
                // covers a firing without one.
                dc.ExecuteCommand("INSERT INTO SBA_AccionPendientes (IDDisparoAviso, IDTipoAccion, Fecha) VALUES ({0}, 2, {1})", disparo, DateTime.Now);
            }
            // The probe listens before the restart so it catches the presence request sent during
            // the start.
            Sonda sonda = Sonda.Escuchar(typeof(PAEvento_SolicitarEstadoPresencias));
            Servicio servicio = Iniciar(true);
            using (BDDataContext dc = new BDDataContext())
                dc.ExecuteCommand("UPDATE SBA_Avisos SET Vivo = 0 WHERE ID = {0}", aviso);

            // 39 is the same service ID the configuration was stored under.
            Assert.NotNull(sonda.Esperar<PAEvento_SolicitarEstadoPresencias>(x => x.IDServicioOrigen == 39));
            var hab = servicio.ListaHabitaciones.Single(h => h.ID == _Habitacion);
            Assert.Equal(_Terminal, hab.IDTerminal);
            // Only the resident assigned to the bed counts as a patient of the room.
            Assert.Equal(new[] { _Residente }, hab.ListaPacientesEnHabitacion.Select(p => p.ID));
            Assert.Contains(Servicio.ListaDispositivos, d => d.IDRecurso == _Dispositivo && d.Identificador == Movil && d.Extension == Extension);
            // Logging in after a logged-out connect yields the user, then a socket-object whose
            // Tareas hold the loaded firing. The task is keyed by firing ID, not notice ID.
            using (App app = Conectar(login: false))
            {
                app.Enviar("login-request", new { Pass = Pin });
                Assert.NotNull(app.Esperar("login-response"));
                Assert.Contains((JArray)JObject.Parse(app.Esperar("socket-object").Content)["Tareas"], t => (int)t["id"] == disparo);
            }
        }

        // A live task whose firing has no pending action is still loaded at the start, dated at its creation.
        [Fact]
        public void Inicio_TareaSinAccionPendiente_SeCarga()
        {
            Iniciar();
            // The expected FechaInicio is this creation date as dd/MM/yyyy, not the firing's date,
            // which is today.
            DateTime creada = DateTime.Today.AddDays(-2);
            int aviso;
            using (BDDataContext dc = new BDDataContext())
            {
                // Priority 1713 only serves to pick this task out of the list.
                SBA_Aviso a = new SBA_Aviso { IDTipoAviso = 2, FechaCreacion = creada, Texto = "Tarea sin acción 1701", IDZona = _Habitacion, Prioridad = 1713, Vivo = true, Destinos = TodosLosTrabajadores };
                dc.SBA_Avisos.InsertOnSubmit(a);
                dc.SubmitChanges();
                dc.SBA_DisparoAvisos.InsertOnSubmit(new SBA_DisparoAviso { IDAviso = a.ID, Fecha = DateTime.Now, Vivo = true });
                dc.SubmitChanges();
                aviso = a.ID;
            }
            try
            {
                Servicio servicio = Iniciar(true);
                // No app is connected here, so the list is read from the service's private
                // ListaAvisos field.
                Assert.Contains(Campo<Servicio_ComunicacionMovil.SocketObject>(servicio, "ListaAvisos").Tareas, t => t.Prioridad == 1713 && t.FechaInicio == creada.ToString("dd/MM/yyyy"));
            }
            finally
            {
                // Marked dead in finally so that later restarts do not load this task even when an
                // assert above fails.
                using (BDDataContext dc = new BDDataContext())
                    dc.ExecuteCommand("UPDATE SBA_Avisos SET Vivo = 0 WHERE ID = {0}", aviso);
            }
        }

        // Envelopes may come in pieces; over the licence cap a link is refused; a silent one is dropped.
        [Fact]
        public void Enlace_TrozosLimiteYSilencio()
        {
            Iniciar();
            using (App app = new App(Puerto))
            {
                // The envelope is JSON followed by the <EOF> terminator. Cutting it at 20
                // characters with a 300 ms pause between the sends makes the service receive two
                // reads and join them before parsing.
                string texto = JsonConvert.SerializeObject(new Envelope("id-request", new IDRequest { DeviceID = Movil }.ToJson())) + "<EOF>";
                app.EnviarTexto(texto.Substring(0, 20));
                System.Threading.Thread.Sleep(300);
                app.EnviarTexto(texto.Substring(20));
                Assert.Equal("success", IDResponse.FromJson(app.Esperar("id-response").Content).Result);

                // 30 s without a message: the connection's deadline is brought forward and the 1 s timer drops it.
                Servicio.ListaDispositivos.Single(d => d.IDRecurso == _Dispositivo).DireccionTCP.UpdateTimeout(-1);
                // Five seconds leaves room for the timer, which checks deadlines each second.
                Assert.True(app.EsperarCierre(5000));
            }
            // The device entry stays in the static list after the drop but loses its connection.
            Assert.True(Programa.Esperar(() => Servicio.ListaDispositivos.Single(d => d.IDRecurso == _Dispositivo).DireccionTCP == null));

            // With the cap at 0 any new link is closed at once. The finally restores 5 because the
            // cap is static and the other tests need to connect.
            Servicio.MAX_CONEXIONES_LICENCIA = 0;
            try
            {
                using (App app = new App(Puerto))
                    Assert.True(app.EsperarCierre(5000));
            }
            finally
            {
                Servicio.MAX_CONEXIONES_LICENCIA = 5;
            }
        }

        // A character of two bytes cut between two reads still reads whole (the mobile's name has an accent).
        [Fact]
        public void Enlace_CaracterPartidoEntreDosLecturas()
        {
            int id;
            using (BDDataContext dc = new BDDataContext())
            {
                // The identifier contains ó, which UTF-8 encodes as two bytes, the first being
                // 0xC3.
                REC_Recurso movil = new REC_Recurso { Nombre = "Móvil 1702", IDTipoRecurso = -77, Configuracion = new DispositivoMovil { Identificador = "móvil-1702" }.Serializar() };
                dc.REC_Recursos.InsertOnSubmit(movil);
                dc.SubmitChanges();
                id = movil.ID;
            }
            try
            {
                // The restart loads the new mobile into the device list.
                Iniciar(true);
                using (App app = new App(Puerto))
                {
                    // A ping before identifying is answered with an id-response; waiting for it
                    // ensures the link is up before the split send.
                    app.Enviar("ping", "");
                    Assert.NotNull(app.Esperar("id-response"));
                    byte[] datos = System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new Envelope("id-request", new IDRequest { DeviceID = "móvil-1702" }.ToJson())) + "<EOF>");
                    // The cut falls just after the first byte of ó, so the first send ends in the
                    // middle of a character; decoding each chunk on its own would break it.
                    int corte = Array.IndexOf(datos, (byte)0xC3) + 1;
                    app.EnviarBytes(datos.Take(corte).ToArray());
                    System.Threading.Thread.Sleep(300);
                    app.EnviarBytes(datos.Skip(corte).ToArray());
                    Assert.Equal("success", IDResponse.FromJson(app.Esperar("id-response").Content).Result);
                }
            }
            finally
            {
                // Deleted in finally so that later restarts no longer load the extra mobile.
                using (BDDataContext dc = new BDDataContext())
                    dc.ExecuteCommand("DELETE FROM REC_Recursos WHERE ID = {0}", id);
            }
        }

        // Identification, PIN login (user, alarm list, presences; the mobile is given to the worker) and logout.
        [Fact]
        public void Identificacion_LoginYLogout()
        {
            Iniciar();
            using (App app = Conectar(login: false))
            {
                app.Enviar("login-request", new { Pass = Pin });
                JObject user = JObject.Parse(app.Esperar("login-response").Content);
                Assert.Equal("Enfermera 1701", (string)user["name"]);
                // The user's rooms carry their patients, and actionReasons lists the reasons the
                // worker may code.
                Assert.Contains(user["rooms"], r => (int)r["id"] == _Habitacion && r["patients"].Any(p => (int)p["id"] == _Residente));
                Assert.Contains(user["actionReasons"], m => (int)m["id"] == _Motivo);
                Assert.NotNull(app.Esperar("socket-object"));
                Assert.NotNull(app.Esperar("presences"));
                // The login also assigns the mobile resource to the nurse in the database.
                using (BDDataContext dc = new BDDataContext())
                    Assert.Equal(_Trabajador, dc.REC_Recursos.Single(x => x.ID == _Dispositivo).IDPersona);

                app.Enviar("logout", "", Movil);
                Assert.NotNull(app.Esperar("socket-object"));
                // The logout clears that assignment; the database is polled until it shows this
                // instead of being read once.
                Assert.True(Programa.Esperar(() =>
                {
                    using (BDDataContext dc = new BDDataContext())
                        return dc.REC_Recursos.Single(x => x.ID == _Dispositivo).IDPersona == null;
                }));
                // The in-memory device loses its worker as well.
                Assert.Null(Servicio.ListaDispositivos.Single(d => d.IDRecurso == _Dispositivo).IDTrabajador);
            }
        }

        // Error paths: an unknown device is refused and dropped; a wrong PIN logs nobody in; requests before identifying are answered not-authenticated.
        [Fact]
        public void Identificacion_Errores()
        {
            Iniciar();
            using (App app = new App(Puerto))
            {
                // Any request made before identification is answered with an id-response saying
                // not-authenticated.
                app.Enviar("patients", "");
                Assert.Equal("not-authenticated", IDResponse.FromJson(app.Esperar("id-response").Content).Result);
                app.Enviar("id-request", new IDRequest { DeviceID = "desconocido" });
                // An unknown identifier is refused, and then the connection is closed.
                Assert.Equal("device-not-registered", IDResponse.FromJson(app.Esperar("id-response").Content).Result);
                Assert.True(app.EsperarCierre(5000));
            }
            using (App app = Conectar(login: false))
            {
                app.Enviar("login-request", new { Pass = "0000" });
                // A wrong PIN gets a login-response whose content is the JSON literal null.
                Assert.Equal("null", app.Esperar("login-response").Content);
            }
        }

        // The alarm reaches the mobile; its status change becomes the worker's action for part 016.
        [Fact]
        public void Alarma_LlegaAlMovil_YSuEstadoEsUnaAccion()
        {
            Iniciar();
            Sonda sonda = Sonda.Escuchar(typeof(SAEvento_RealizarAccion));
            using (App app = Conectar())
            {
                NotificarAlarmaEnDispositivoMovil alarma = AlarmaMovil("Alarma 1701");
                int id = alarma.DisparoAviso.IDDisparoAviso;
                // The notice event pushes the alarm list to the connected mobile, with the alarm's
                // text and room name.
                Programa.Servidor.EnviarEvento(null, alarma);
                Envelope lista = app.Esperar("socket-object");
                Assert.Contains(Alarmas(lista), a => (int)a["id"] == id && (string)a["desc"] == "Alarma 1701" && (string)a["room"]["desc"] == "Hab 1701");

                // A stale pending action is ignored; the current one is done by the worker through the mobile.
                app.Enviar("alert-status", new StatusEvent { Id = 1, PendingActionID = 1 }.ToJson(), id.ToString());
                app.Enviar("alert-status", new StatusEvent { Id = 1, PendingActionID = id * 10 }.ToJson(), id.ToString());
                // The action must carry the pending action's ID and type, the nurse as realizer
                // and the mobile as medium.
                SAEvento_RealizarAccion accion = sonda.Esperar<SAEvento_RealizarAccion>(x => x.AccionRealizada.DisparoAviso.IDDisparoAviso == id);
                Assert.NotNull(accion);
                Assert.Equal(id * 10, accion.AccionRealizada.IDAccionPendiente);
                Assert.Equal(3, accion.AccionRealizada.IDTipoAccion);
                Assert.Equal(_Trabajador, accion.AccionRealizada.Realizador.ID);
                Assert.Equal(_Dispositivo, accion.AccionRealizada.IDRecursoMedio);
                // If no second action arrives within 500 ms, the stale status produced none.
                Assert.Null(sonda.Esperar<SAEvento_RealizarAccion>(x => x.AccionRealizada.DisparoAviso.IDDisparoAviso == id, 500));

                // Part 016 tells the acceptance, then the end: the list follows.
                SAAccion_Realizada aceptacion = new SAAccion_Realizada { IDTipoAccion = 3, DisparoAviso = alarma.DisparoAviso, Realizador = SAActorAviso.De(SATipoActor.Trabajador, _Trabajador) };
                // The new pending action (type 4, ID id*10+1), with the acceptance among the done
                // actions, gives the alarm status 1 and the new pending ID. The next alert-status
                // would therefore need id*10+1.
                Programa.Servidor.EnviarEvento(null, new SAEvento_NuevaAccionPendiente
                {
                    Aviso = alarma.Aviso,
                    AccionPendiente = new SAAccion_Pendiente { IDAccionPendiente = id * 10 + 1, DisparoAviso = alarma.DisparoAviso, IDTipoAccion = 4 },
                    AccionesRealizadas = { aceptacion }
                });
                JToken aceptada = Alarmas(app.Esperar("socket-object")).Single(a => (int)a["id"] == id);
                Assert.Equal(1, (int)aceptada["status"]["id"]);
                Assert.Equal(id * 10 + 1, (int)aceptada["status"]["pendingActionID"]);

                // Finishing the firing removes the alarm from the list.
                Programa.Servidor.EnviarEvento(null, new SAEvento_DisparoAvisoFinalizado { Aviso = alarma.Aviso, DisparoAviso = alarma.DisparoAviso });
                Assert.DoesNotContain(Alarmas(app.Esperar("socket-object")), a => (int)a["id"] == id);
            }
        }

        // A task coded without an ID is a new coding of the worker for part 016.
        [Fact]
        public void TareaNoProgramada_EsUnaCodificacion()
        {
            Iniciar();
            Sonda sonda = Sonda.Escuchar(typeof(NewEventoCodificacionTerminal));
            using (App app = Conectar())
            {
                // A task with no ID is unscheduled. The coding checked below takes the logged-in
                // worker from the session and the room and terminal from the mobile's room.
                app.Enviar("task-action", new ActionTask { PatientID = _Residente, Reason = new ActionReason { ID = _Motivo, Nombre = "Cambio de pañal" }, Desc = "Hecho" }.ToJson());
                NewEventoCodificacionTerminal ev = sonda.Esperar<NewEventoCodificacionTerminal>();
                Assert.NotNull(ev);
                SACodificacion c = ev.Codificaciones.Single();
                Assert.Equal(SACodificacion.TipoElementoCodificado.Aviso, c.Tipo);
                Assert.Equal(_Trabajador, c.IDPersona);
                Assert.Equal(_Residente, c.IDPaciente);
                Assert.Equal(_Motivo, c.IDMotivo);
                Assert.Equal(_Habitacion, c.IDZona);
                Assert.Equal(_Terminal, c.IDTerminal);
                Assert.Equal("Hecho", c.Texto);
            }
        }

        // A finished task's state is sent to the app with the finished label.
        [Fact]
        public void EstadoTareaFinalizada_SeDescribeFinalizada()
        {
            // Only the JSON form is checked, so no service or app is needed.
            var estado = new Servicio_ComunicacionMovil.EstadoTarea(Servicio_ComunicacionMovil.EstadoTarea.TEstado.TAREA_FINALIZADA, DateTime.Now);
            Assert.Equal("Finalizada", (string)JObject.Parse(JsonConvert.SerializeObject(estado))["desc"]);
        }

        // History, a patient's card and the patients.
        [Fact]
        public void Historial_Paciente_YPacientes()
        {
            Iniciar();
            int disparo;
            using (BDDataContext dc = new BDDataContext())
            {
                SBA_Aviso aviso = new SBA_Aviso { IDTipoAviso = 2, FechaCreacion = DateTime.Now, Texto = "Tarea hecha 1701", IDZona = _Habitacion, Prioridad = 1,
                    Destinos = TodosLosTrabajadores };
                dc.SBA_Avisos.InsertOnSubmit(aviso);
                dc.SubmitChanges();
                // The firing is not live and has a done action of type 2 by the nurse with the
                // remarks Hecha. It is therefore history, not a live task.
                SBA_DisparoAviso d = new SBA_DisparoAviso { IDAviso = aviso.ID, Fecha = DateTime.Now, Vivo = false };
                dc.SBA_DisparoAvisos.InsertOnSubmit(d);
                dc.SubmitChanges();
                disparo = d.ID;
                dc.ExecuteCommand("INSERT INTO SBA_AccionRealizadas (IDDisparoAviso, Fecha, IDTipoAccion, IDRealizador, IDTipoRealizador, Observaciones) VALUES ({0}, {1}, 2, {2}, 2, 'Hecha')", disparo, DateTime.Now, _Trabajador);
            }
            using (App app = Conectar())
            {
                string hoy = DateTime.Today.ToString("dd/MM/yyyy");
                // Today as both start and end covers the firing just written; the request asks for
                // page 0 with 10 items per page.
                app.Enviar("history-request", new { startDate = hoy, endDate = hoy, itemType = 2, roomID = _Habitacion, page = 0, pageSize = 10 });
                JObject historial = JObject.Parse(app.Esperar("history-response").Content);
                // The first status of this finished task has id 4, and its action's desc is the
                // stored remarks.
                Assert.Contains(historial["Tareas"], t => (int)t["id"] == disparo && (int)t["statuses"][0]["id"] == 4 && (string)t["action"]["desc"] == "Hecha");
                // nextPage is expected to be -1 for this request.
                Assert.Equal(-1, (int)historial["nextPage"]);

                app.Enviar("patient-info", new Person { Id = _Residente });
                ResponseMessage paciente = ResponseMessage.FromJson(app.Esperar("patient-response").Content);
                Assert.True(paciente.Success);
                // Remarks come from the resident's person row.
                Assert.Equal("Diabético", (string)((JObject)paciente.Data)["Remarks"]);

                app.Enviar("patient-info", new Person { Id = _Trabajador });
                // The nurse's ID is not a patient's, so the card request fails.
                Assert.False(ResponseMessage.FromJson(app.Esperar("patient-response").Content).Success);

                app.Enviar("patients", "");
                ResponseMessage pacientes = ResponseMessage.FromJson(app.Esperar("patients-response").Content);
                Assert.Contains((JArray)pacientes.Data, p => (int)p["Id"] == _Residente && (string)p["FullName"] == "Residente 1701");
            }
        }

        // A new task for every worker, and the list asked again, reach the mobile.
        [Fact]
        public void TareaNueva_YListaDeNotificaciones_LleganAlMovil()
        {
            Iniciar();
            int disparo;
            SAAviso aviso;
            using (BDDataContext dc = new BDDataContext())
            {
                // The row has no Destinos; the event's notice below carries all-workers
                // destinations instead.
                SBA_Aviso a = new SBA_Aviso { IDTipoAviso = 2, FechaCreacion = DateTime.Now, Texto = "Tarea 1701", IDZona = _Habitacion, Vivo = true };
                dc.SBA_Avisos.InsertOnSubmit(a);
                dc.SubmitChanges();
                SBA_DisparoAviso d = new SBA_DisparoAviso { IDAviso = a.ID, Fecha = DateTime.Now, Vivo = true };
                dc.SBA_DisparoAvisos.InsertOnSubmit(d);
                dc.SubmitChanges();
                disparo = d.ID;
                aviso = new SAAviso { IDAviso = a.ID, IDTipoAviso = 2, Texto = "Tarea 1701", IDZona = _Habitacion, Destinos = { new SAActorAviso_TodosTrabajadores() } };
            }
            using (App app = Conectar())
            {
                SADisparoAviso d = new SADisparoAviso(DateTime.Now, aviso.IDAviso.Value, disparo);
                // A new pending action of type 2 makes the task reach the nurse's mobile.
                Programa.Servidor.EnviarEvento(null, new SAEvento_NuevaAccionPendiente { Aviso = aviso, AccionPendiente = new SAAccion_Pendiente { IDAccionPendiente = 1, DisparoAviso = d, IDTipoAccion = 2 } });
                Assert.Contains((JArray)JObject.Parse(app.Esperar("socket-object").Content)["Tareas"], t => (int)t["id"] == disparo);

                // The service clears the device's flag after it sent the list: that send is let end first.
                Assert.True(Programa.EsperarEventos());
                // With the flag set, ListaNotificacionesActivas makes the service send the list
                // again, which is the socket-object awaited next.
                Servicio.ListaDispositivos.Single(x => x.IDRecurso == _Dispositivo).TieneNotificacionesPendientes = true;
                Programa.Servidor.EnviarEvento(null, new ListaNotificacionesActivas());
                Assert.NotNull(app.Esperar("socket-object"));

                // Finishing the firing removes the task from the list.
                Programa.Servidor.EnviarEvento(null, new SAEvento_DisparoAvisoFinalizado { Aviso = aviso, DisparoAviso = d });
                Assert.DoesNotContain((JArray)JObject.Parse(app.Esperar("socket-object").Content)["Tareas"], t => (int)t["id"] == disparo);
            }
            // Marked dead so that later restarts do not load this task.
            using (BDDataContext dc = new BDDataContext())
                dc.ExecuteCommand("UPDATE SBA_Avisos SET Vivo = 0 WHERE ID = {0}", aviso.IDAviso);
        }

        // A presence at the room's terminal shows in its alarms; reasons and places changing resend the user.
        [Fact]
        public void Presencias_Motivos_YPlazas()
        {
            Iniciar();
            using (App app = Conectar())
            {
                NotificarAlarmaEnDispositivoMovil alarma = AlarmaMovil("Alarma con presencia");
                Programa.Servidor.EnviarEvento(null, alarma);
                Assert.NotNull(app.Esperar("socket-object"));

                // The presence is at the room's terminal, so the alarm's room lists the nurse
                // under presences.
                SAPresencia presencia = new SAPresencia { IdTrabajador = _Trabajador, IdTerminal = _Terminal, TipoTrabajador = SBA_TipoTrabajador.EnumTipoSistema.PERSONAPLANTA };
                Programa.Servidor.EnviarEvento(null, new PAEvento_NotificarEstadoPresencias { Accion = PAEvento_NotificarEstadoPresencias.TipoAccion.Alta, Presencias = { presencia } });
                JToken conPresencia = Alarmas(app.Esperar("socket-object")).Single(a => (int)a["id"] == alarma.DisparoAviso.IDDisparoAviso);
                Assert.Contains(conPresencia["room"]["presences"], p => (int)p["id"] == _Trabajador);

                // A change of coding reasons resends the user as a login-response.
                Programa.Servidor.EnviarEvento(null, new PAEvento_NotificacionCambio { Tipo = PAEvento_NotificacionCambio.TipoNotificacion.MotivosCodificacion });
                Assert.NotNull(app.Esperar("login-response"));
                // A change of places resends the user too, still with the nurse's ID.
                Programa.Servidor.EnviarEvento(null, new PGEvento_CambioPlaza());
                Assert.Equal(_Trabajador, (int)JObject.Parse(app.Esperar("login-response").Content)["id"]);
                // The alarm is finished so it does not stay in the list for later tests.
                Programa.Servidor.EnviarEvento(null, new SAEvento_DisparoAvisoFinalizado { Aviso = alarma.Aviso, DisparoAviso = alarma.DisparoAviso });
            }
        }

        // The room's door opened by the worker logs them in on the room's mobile, and out when already in.
        [Fact]
        public void AperturaPuerta_LoginYLogout()
        {
            Iniciar();
            using (App app = Conectar(login: false))
            {
                // An opening at the terminal of the mobile's room logs the opener in on that
                // mobile, and the user carries the PIN.
                Programa.Servidor.EnviarEvento(null, new PGEvento_AperturaPuerta { IDRecurso = _Terminal, IDPersona = _Trabajador });
                JObject user = JObject.Parse(app.Esperar("login-response").Content);
                Assert.Equal(_Trabajador, (int)user["id"]);
                Assert.Equal(Pin, (string)user["pin"]);

                // The same opening while already logged in asks the app to log out, with the
                // worker's ID as text.
                Programa.Servidor.EnviarEvento(null, new PGEvento_AperturaPuerta { IDRecurso = _Terminal, IDPersona = _Trabajador });
                Assert.Equal(_Trabajador.ToString(), app.Esperar("logout-request").Content);
            }
        }

        // A call to a mobile's extension gets its address ext@ip:sipPort.
        [Fact]
        public void LlamadaP2P_DaLaDireccionDelMovil()
        {
            Iniciar();
            Sonda sonda = Sonda.Escuchar(typeof(EfectuarLlamada));
            using (App app = Conectar(login: false))
            {
                EfectuarLlamada llamada = new EfectuarLlamada { TextoLlamada = "Llamada en habitación" };
                // The extension whose part before @ is the mobile's becomes ext@host:sipPort,
                // where host is the address the app connected from and the port is the 5070 given
                // in id-request. 9999 matches no mobile and does not appear in the result.
                Programa.Servidor.EnviarEvento(null, new EfectuarLlamadaCrearDireccionP2P { ListaExtensionesACrear = new List<string> { Extension + "@10.0.0.1", "9999" }, EventoEfectuarLlamada = llamada });
                EfectuarLlamada r = sonda.Esperar<EfectuarLlamada>(x => x.GUID == llamada.GUID);
                Assert.NotNull(r);
                Assert.Equal(new[] { Extension + "@127.0.0.1:5070" }, r.Extensiones.Select(x => x.Extension));
                // The call text comes back with spaces turned into dots and the accent dropped:
                // Llamada en habitación becomes Llamada.en.habitacion.
                Assert.Equal("Llamada.en.habitacion", r.TextoLlamada);
            }
        }

        // Each minute the presences go out; every 30 minutes the rooms are read again.
        [Fact]
        public void Minuto_EnviaPresencias_YCada30RecargaHabitaciones()
        {
            Servicio servicio = Iniciar();
            int nueva;
            using (BDDataContext dc = new BDDataContext())
            {
                // This room is created after the start, so only a reload finds it.
                PLA_Zona z = new PLA_Zona { Nombre = "Hab 1702", IDTipoZona = 1 };
                dc.PLA_Zonas.InsertOnSubmit(z);
                dc.SubmitChanges();
                nueva = z.ID;
            }
            using (App app = Conectar())
            {
                // One minute tick sends the presences.
                Programa.Servidor.EnviarEvento(null, new PGEvento_Timer1m());
                Assert.NotNull(app.Esperar("presences"));
                // Thirty more ticks, 31 in all, pass the 30-minute mark that rereads the rooms.
                for (int i = 0; i < 30; i++)
                    Programa.Servidor.EnviarEvento(null, new PGEvento_Timer1m());
                // Polled for up to 20 s. An InvalidOperationException while copying the list
                // counts as not yet loaded.
                Assert.True(Programa.Esperar(() => { try { return servicio.ListaHabitaciones.ToList().Any(h => h.ID == nueva); } catch (InvalidOperationException) { return false; } }, 20000));
            }
        }

        // The window logs and lists the mobile with its address, SIP port and user.
        [Fact]
        public void Ventana_ListaElMovilYElLog()
        {
            Servicio servicio = Iniciar();
            using (App app = Conectar())
            {
                // The grids are private fields of the window and are read on its UI thread through
                // EnVentana. A row must show the nurse's name and the SIP port 5070 as string cell
                // values.
                Assert.True(Programa.Esperar(() => Programa.EnVentana(() =>
                    Campo<DataGridView>(servicio.Ventana, "_DGVDispositivos").Rows.Cast<DataGridViewRow>().Any(r =>
                        r.Cells.Cast<DataGridViewCell>().Select(c => c.Value as string).Contains("Enfermera 1701")
                        && r.Cells.Cast<DataGridViewCell>().Select(c => c.Value as string).Contains("5070")))));
                // By then the log grid must have at least one row.
                Assert.True(Programa.EnVentana(() => Campo<DataGridView>(servicio.Ventana, "_DGVLog").Rows.Count > 0));
            }
        }
    }
}
