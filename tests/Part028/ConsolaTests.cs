using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BD;
using PAComun.Clases.Areas.SistemaAvisos.Eventos;
using PAComun.ConfiguracionRecursosXML;
using PAComun.ServicioAlarmas;
using PAComun.ServicioIntegracionConsolas;
using PAComun.SistemaAvisos;
using PGNucleo;
using Xunit;
using Servicio = Servicio_IntegracionConsola.Servicio_IntegracionConsola;

namespace PAServidor.Tests.Part028
{
    /// <summary>
    /// The console service as the program runs it, restarted once on a −55 resource at 127.0.0.1 and a configuration
    /// made here; a tablet connected to it and greeted.
    /// </summary>
    public class ConsolaFixture : IDisposable
    {
        public Servicio Servicio { get; }
        public int IDConsola { get; }
        /// <summary>
        /// Holds the query the service sent for this console at start, or null if it did not arrive
        /// within the probe's wait.
        /// </summary>
        public ConsultarAlarmasPendientesConsola Consulta { get; }
        /// <summary>
        /// Holds the frames received after the first PONG, up to and including VERS. It is replaced
        /// on each Conectar.
        /// </summary>
        public List<string> Saludo { get; private set; }
        public Tableta Tableta { get; private set; }

        public ConsolaFixture()
        {
            Servicio = Programa.Servicio<Servicio>();
            using (BDDataContext dc = new BDDataContext())
            {
                // Type -55 is only added when missing, so the fixture also works on a database
                // that already has it.
                if (!dc.REC_TipoRecursos.Any(t => t.ID == -55))
                    dc.REC_TipoRecursos.InsertOnSubmit(new REC_TipoRecurso { ID = -55, Nombre = "Consola de enfermera" });
                REC_Recurso consola = new REC_Recurso { Nombre = "Consola planta 1", IDTipoRecurso = -55, Configuracion = new CfgConsolaEnfermera { DireccionIP = "127.0.0.1" }.Serializar() };
                dc.REC_Recursos.InsertOnSubmit(consola);
                dc.SubmitChanges();
                IDConsola = consola.ID;
            }
            // Listening starts before the restart, so the query sent while the service starts is
            // caught.
            Sonda sonda = Sonda.Escuchar(typeof(ConsultarAlarmasPendientesConsola));
            Programa.Servidor.FinalizarServicio(Servicio);
            // The configuration is set while the service is stopped, so the restart uses it. These
            // values come back in the CONF frame of the greeting.
            Servicio.Configuracion = new ConfiguracionServicioIntegracionConsolas { TiempoTimeoutServidor = 12, TiempoTimeoutSesion = 4, AtenderAlarmas = true, CodificarAlarmas = false };
            Programa.Servidor.IniciarServicio(Servicio);
            // Filtered by IDRecurso so that only the query for this fixture's console counts.
            Consulta = sonda.Esperar<ConsultarAlarmasPendientesConsola>(c => c.IDRecurso == IDConsola);
            Conectar();
        }

        /// <summary>Connects a new tablet, waits for CONECTADO, sends its first frame and keeps the server's greeting.</summary>
        public void Conectar()
        {
            // Closes any previous tablet before opening a new one, because Conectar is also called
            // again after the service restarts.
            Tableta?.Dispose();
            Thread.Sleep(600);
            Tableta = new Tableta();
            // Column 3 of the grid holds the connection state.
            Assert.True(Programa.Esperar(() => Fila()?[3] == "CONECTADO"));
            Thread.Sleep(600);
            // Frames sent before the first message are dropped, so Saludo holds only what follows
            // PONG.
            Tableta.Vaciar();
            Tableta.Enviar("PONG");
            Saludo = new List<string>();
            string trama;
            // Collects frames until VERS arrives or until Esperar returns null, so a greeting
            // without VERS still ends.
            while ((trama = Tableta.Esperar(t => true)) != null)
            {
                Saludo.Add(trama);
                if (trama == "VERS")
                    break;
            }
        }

        /// <summary>The grid row of this console: ID, IP, version, state, login.</summary>
        public string[] Fila()
        {
            // Cells are taken as strings, so a cell of any other type reads as null. Returns null
            // when the console has no row.
            DataGridView rejilla = (DataGridView)Servicio.Ventana.Controls.Find("_GridConsolas", true).Single();
            return Programa.EnVentana(() => rejilla.Rows.Cast<DataGridViewRow>()
                .Select(f => f.Cells.Cast<DataGridViewCell>().Select(c => c.Value as string).ToArray())
                .FirstOrDefault(f => f[0] == IDConsola.ToString()));
        }

        /// <summary>
        /// Returns column 1 of the service's event list as shown in the window.
        /// </summary>
        public string[] Registro()
        {
            DataGridView rejilla = (DataGridView)Servicio.Ventana.Controls.Find("_ListaEventos", true).Single();
            return Programa.EnVentana(() => rejilla.Rows.Cast<DataGridViewRow>().Select(f => f.Cells[1].Value as string).ToArray());
        }

        public void Dispose()
        {
            Tableta?.Dispose();
            // Other parts' readers take every worker's card: the cards made here go with the collection.
            using (BDDataContext dc = new BDDataContext())
            {
                dc.REC_Recursos.DeleteAllOnSubmit(dc.REC_Recursos.Where(r => r.IDTipoRecurso == -2 && r.NSerie.StartsWith("TAG")));
                dc.SubmitChanges();
            }
        }
    }

    [CollectionDefinition("Consola")]
    public class ConsolaColeccion : ICollectionFixture<ConsolaFixture>
    {
    }

    [Collection("Consola")]
    public class ConsolaTests
    {
        /// <summary>
        /// One counter supplies alarm IDs, plaza IDs and PINs. Interlocked.Increment hands out each
        /// value once, even across threads.
        /// </summary>
        private static int _Siguiente = 2800000;
        private readonly ConsolaFixture _F;

        public ConsolaTests(ConsolaFixture fixture)
        {
            _F = fixture;
            // Frames left over from the previous test are dropped, so each test waits only for its
            // own.
            _F.Tableta.Vaciar();
        }

        /// <summary>
        /// After ALAR and a one-character state, characters 5 to 12 hold the alarm ID in eight
        /// digits; for example, ALAR1 followed by 02800001 for alarm 2800001.
        /// </summary>
        private static bool EsAlarma(string trama, int id) => trama.StartsWith("ALAR") && trama.Substring(5, 8) == id.ToString("D8");

        /// <summary>
        /// Builds an alarm in state 1 with priority 7, sent to this console alone. Its fire date
        /// shows in the ALAR frame as day, month, two-digit year, hour, minute and second.
        /// </summary>
        private NotificarAlarmaEnConsolaEnfermera Notificacion(int idAviso, int? idZona = null) => new NotificarAlarmaEnConsolaEnfermera
        {
            IDAviso = idAviso, IDEstado = 1, TextoAlarma = "Llamada bano", PrioridadAlarma = 7, IDZona = idZona,
            FechaDisparo = new DateTime(2026, 3, 4, 5, 6, 7), IDConsolas = new List<int> { _F.IDConsola }
        };

        /// <summary>
        /// Works on the caller's context and submits at once, so the ID is ready for the rows that
        /// follow.
        /// </summary>
        private static int Persona(BDDataContext dc, string nombre, string pin = null)
        {
            PAC_Persona persona = new PAC_Persona { NombreCompleto = nombre, PIN = pin };
            dc.PAC_Personas.InsertOnSubmit(persona);
            dc.SubmitChanges();
            return persona.ID;
        }

        /// <summary>A worker whose user's only profile is a group that may (or may not) attend alarms.</summary>
        private static int Trabajador(string nombre, string pin, bool puedeAtender, string tarjeta = null)
        {
            // Group IDs are the current maximum plus one (1 on an empty table), and the same
            // number serves as the user's profile ID. The user is submitted first because the
            // profile row needs its ID. Returns the person ID, which the console is expected to
            // send in INIS1.
            using (BDDataContext dc = new BDDataContext())
            {
                int idPersona = Persona(dc, nombre, pin);
                int idGrupo = (dc.TRA_GrupoTrabajadors.Select(g => (int?)g.ID).Max() ?? 0) + 1;
                dc.TRA_GrupoTrabajadors.InsertOnSubmit(new TRA_GrupoTrabajador { ID = idGrupo });
                dc.SAT_GrupoTrabajadors.InsertOnSubmit(new SAT_GrupoTrabajador { IDGrupoTrabajador = idGrupo, Configuracion = new ConfiguracionGrupoTrabajador { PuedeAtenderAlarmas = puedeAtender }.Serializar() });
                PGT_Usuario usuario = new PGT_Usuario();
                dc.PGT_Usuarios.InsertOnSubmit(usuario);
                dc.SubmitChanges();
                dc.PGT_Usuario_Perfils.InsertOnSubmit(new PGT_Usuario_Perfil { IDUsuario = usuario.ID, IDPerfil = idGrupo });
                dc.TRA_Trabajadors.InsertOnSubmit(new TRA_Trabajador { IDPersona = idPersona, NombreCompleto = nombre, IDUsuario = usuario.ID });
                if (tarjeta != null)
                {
                    // Card type -2 is only added when missing. The card links to the person
                    // through IDPersona, and its NSerie is the text sent after INIT.
                    if (!dc.REC_TipoRecursos.Any(t => t.ID == -2))
                        dc.REC_TipoRecursos.InsertOnSubmit(new REC_TipoRecurso { ID = -2, Nombre = "Tarjeta RFID" });
                    dc.REC_Recursos.InsertOnSubmit(new REC_Recurso { Nombre = "Tarjeta", IDTipoRecurso = -2, IDPersona = idPersona, NSerie = tarjeta });
                }
                dc.SubmitChanges();
                return idPersona;
            }
        }

        [Fact]
        public void Inicio_UnaFilaPorConsolaYLaRespuestaDeAlarmasPendientesLlenaSuLista()
        {
            // The query caught by the fixture shows the service asked for pending alarms at start;
            // column 1 of the row is the console's IP.
            Assert.NotNull(_F.Consulta);
            Assert.Equal("127.0.0.1", _F.Fila()[1]);

            int idAviso = Interlocked.Increment(ref _Siguiente);
            // The reply fills this console's list, which the tablet receives as a list like the
            // one in its greeting.
            Programa.Servidor.EnviarEvento(null, new RespuestaAlarmasPendientesConsola
            {
                IDConsola = _F.IDConsola,
                AlarmasPendientesConsola = new List<NotificarAlarmaEnConsolaEnfermera> { Notificacion(idAviso) }
            });
            List<string> lista = _F.Tableta.EsperarLista(l => l.Any(t => EsAlarma(t, idAviso)));
            Assert.NotNull(lista);
            // Frame layout: ALAR, state 1, the ID in eight digits, eight zeros, the fire date in
            // twelve digits, two twelve-zero date fields, priority 07, the text and two 0x01
            // bytes. The first zero date field starts at 4 + 1 + 8 + 8 + 12 = 33, the offset later
            // tests read.
            Assert.Equal("ALAR1" + idAviso.ToString("D8") + "00000000" + "040326050607" + "000000000000" + "000000000000" + "07" + "Llamada bano\x01\x01",
                lista.Single(t => EsAlarma(t, idAviso)));
        }

        [Fact]
        public void Conexion_ConectadoYAlPrimerMensajeSesionListaConfiguracionYVersion()
        {
            // The greeting is expected in this order: INIS0 (no session), ILIS, the pending ALAR
            // frames, FLIS, CONF and VERS.
            Assert.Equal("CONECTADO", _F.Fila()[3]);
            List<string> saludo = _F.Saludo;
            Assert.Equal("INIS0", saludo.First());
            Assert.Equal("VERS", saludo.Last());
            // CONF is read against the fixture's configuration: 12 and 04 are the two timeouts, 1
            // and 0 are AtenderAlarmas and CodificarAlarmas, and 054321 is port 54321 in six
            // digits.
            Assert.Equal("CONF1204" + "1" + "0" + "054321", saludo[saludo.Count - 2]);
            Assert.Equal("ILIS", saludo[1]);
            Assert.Equal("FLIS", saludo[saludo.Count - 3]);
            // Every frame between ILIS and FLIS (the count minus the five fixed frames) must be an
            // alarm; the list may be empty.
            Assert.All(saludo.Skip(2).Take(saludo.Count - 5), t => Assert.StartsWith("ALAR", t));
        }

        [Fact]
        public void Sesion_PINOTarjetaDeTrabajadorQuePuedeAtender_FINSCierra()
        {
            // The PIN is made unique from the counter. Luis gets the same digits plus 9, so each
            // PIN belongs to exactly one worker.
            string pin = "28" + Interlocked.Increment(ref _Siguiente);
            int idAna = Trabajador("Ana Ruiz", pin, true, "TAG" + pin);
            Trabajador("Luis Gil", pin + "9", false);

            // Luis's group may not attend alarms, so even his valid PIN gives INIS0.
            _F.Tableta.Enviar("INIP" + pin + "9");
            Assert.Equal("INIS0", _F.Tableta.Esperar(t => t.StartsWith("INIS")));
            _F.Tableta.Enviar("INIP" + pin);
            // INIS1 is followed by the person ID in eight digits and the name; column 4 of the
            // grid then shows the logged-in name.
            Assert.Equal("INIS1" + idAna.ToString("D8") + "Ana Ruiz", _F.Tableta.Esperar(t => t.StartsWith("INIS")));
            Assert.True(Programa.Esperar(() => _F.Fila()[4] == "Ana Ruiz"));

            _F.Tableta.Enviar("FINS");
            // FINS clears the login column to an empty string.
            Assert.True(Programa.Esperar(() => _F.Fila()[4] == ""));
            // INIT takes the card's NSerie in place of a PIN.
            _F.Tableta.Enviar("INIT" + "TAG" + pin);
            Assert.Equal("INIS1" + idAna.ToString("D8") + "Ana Ruiz", _F.Tableta.Esperar(t => t.StartsWith("INIS")));
            _F.Tableta.Enviar("INITNOEXISTE");
            Assert.Equal("INIS0", _F.Tableta.Esperar(t => t.StartsWith("INIS")));
        }

        [Fact]
        public void ATALyCOAL_PidenAtenderYFinalizarLaAccionPendienteDeLaAlarma()
        {
            string pin = "28" + Interlocked.Increment(ref _Siguiente);
            int idTrabajador = Trabajador("Eva Sanz", pin, true);
            // Creates one notice with one firing and two pending actions, of types 3 and 5. The
            // replies to ATAL and COAL are expected to consume them in that order.
            int idAviso, idAtender, idCodificar, idDisparo;
            using (BDDataContext dc = new BDDataContext())
            {
                SBA_Aviso aviso = new SBA_Aviso { FechaCreacion = DateTime.Now, Texto = "Llamada 101", Vivo = true };
                dc.SBA_Avisos.InsertOnSubmit(aviso);
                dc.SubmitChanges();
                SBA_DisparoAviso disparo = new SBA_DisparoAviso { IDAviso = aviso.ID, Fecha = DateTime.Now, Vivo = true };
                dc.SBA_DisparoAvisos.InsertOnSubmit(disparo);
                dc.SubmitChanges();
                SBA_AccionPendiente atender = new SBA_AccionPendiente { IDDisparoAviso = disparo.ID, IDTipoAccion = 3, Fecha = DateTime.Now };
                SBA_AccionPendiente codificar = new SBA_AccionPendiente { IDDisparoAviso = disparo.ID, IDTipoAccion = 5, Fecha = DateTime.Now };
                dc.SBA_AccionPendientes.InsertAllOnSubmit(new[] { atender, codificar });
                dc.SubmitChanges();
                idAviso = aviso.ID;
                idDisparo = disparo.ID;
                idAtender = atender.ID;
                idCodificar = codificar.ID;
            }
            // Listening starts before any frame that can raise an action.
            Sonda sonda = Sonda.Escuchar(typeof(SAEvento_RealizarAccion));
            Programa.Servidor.EnviarEvento(null, Notificacion(idAviso));
            Assert.NotNull(_F.Tableta.EsperarLista(l => l.Any(t => EsAlarma(t, idAviso))));
            _F.Tableta.Enviar("INIP" + pin);
            // A logged-in worker is needed: the ATAL result names this worker's person ID as
            // Realizador.
            Assert.StartsWith("INIS1", _F.Tableta.Esperar(t => t.StartsWith("INIS")));

            // ATAL takes the alarm ID unpadded, and its action records no medium.
            _F.Tableta.Enviar("ATAL" + idAviso);
            SAAccion_Realizada atendida = sonda.Esperar<SAEvento_RealizarAccion>()?.AccionRealizada;
            Assert.Equal(idAtender, atendida.IDAccionPendiente);
            Assert.Equal((int)SBA_TipoAccion.EnumTipoSistema.ATENDIDA, atendida.IDTipoAccion);
            Assert.Equal(idDisparo, atendida.DisparoAviso.IDDisparoAviso);
            Assert.Equal(idTrabajador, atendida.Realizador.ID);
            Assert.Null(atendida.IDRecursoMedio);

            // COAL fields: the alarm ID, reference 42 and motive 9, each in eight digits, then the
            // observations. This action records the console as its medium.
            _F.Tableta.Enviar("COAL" + idAviso.ToString("D8") + "00000042" + "00000009" + "Sin incidencias");
            SAAccion_Realizada finalizada = sonda.Esperar<SAEvento_RealizarAccion>()?.AccionRealizada;
            Assert.Equal(idCodificar, finalizada.IDAccionPendiente);
            Assert.Equal((int)SBA_TipoAccion.EnumTipoSistema.FINALIZADA, finalizada.IDTipoAccion);
            Assert.Equal(42, finalizada.Referencia.ID);
            Assert.Equal(9, finalizada.IDMotivoAccion);
            Assert.Equal("Sin incidencias", finalizada.Observaciones);
            Assert.Equal(_F.IDConsola, finalizada.IDRecursoMedio);
            // Ends the session so that later tests start with no logged-in worker.
            _F.Tableta.Enviar("FINS");
        }

        [Fact]
        public void INFO_ClientesDeLaHabitacionTodosLosClientesYMotivos()
        {
            int idAviso = Interlocked.Increment(ref _Siguiente);
            int idHabitacion, idRosa, idPablo, idMotivo;
            using (BDDataContext dc = new BDDataContext())
            {
                // The room is the notice's zone. Bed 28A under the room and bed 29A elsewhere get
                // plaza numbers from the counter, so the room holds Rosa only while the full
                // client list holds both.
                PLA_Zona habitacion = new PLA_Zona { Nombre = "Hab 28", IDTipoZona = 1, IDPadre = 1 };
                dc.PLA_Zonas.InsertOnSubmit(habitacion);
                dc.SubmitChanges();
                PLA_Zona cama = new PLA_Zona { Nombre = "Cama 28A", IDPadre = habitacion.ID, IDPlaza = idAviso };
                PLA_Zona otra = new PLA_Zona { Nombre = "Cama 29A", IDPadre = 1, IDPlaza = idAviso + 1 };
                dc.PLA_Zonas.InsertAllOnSubmit(new[] { cama, otra });
                SBA_TipoMotivoAccion motivo = new SBA_TipoMotivoAccion { Nombre = "Falsa alarma" };
                dc.SBA_TipoMotivoAccions.InsertOnSubmit(motivo);
                dc.SubmitChanges();
                idHabitacion = habitacion.ID;
                idMotivo = motivo.ID;
                idRosa = Persona(dc, "Rosa Vidal");
                idPablo = Persona(dc, "Pablo Mora");
                dc.CLI_Clientes.InsertAllOnSubmit(new[] { new CLI_Cliente { IDPersona = idRosa }, new CLI_Cliente { IDPersona = idPablo } });
                dc.SubmitChanges();
                // IDCliente receives each client's person ID.
                dc.ExecuteCommand("INSERT INTO PLA_AsignacionPlazas (IDCliente, IDPlaza) VALUES ({0}, {1})", idRosa, idAviso);
                dc.ExecuteCommand("INSERT INTO PLA_AsignacionPlazas (IDCliente, IDPlaza) VALUES ({0}, {1})", idPablo, idAviso + 1);
            }
            Programa.Servidor.EnviarEvento(null, Notificacion(idAviso, idHabitacion));
            Assert.NotNull(_F.Tableta.EsperarLista(l => l.Any(t => EsAlarma(t, idAviso))));

            _F.Tableta.Enviar("INFO" + idAviso);
            string info = _F.Tableta.Esperar(t => t.StartsWith("INFO"));
            Assert.StartsWith("INFO" + idAviso.ToString("D8"), info);
            // Skips INFO and the eight-digit ID (12 characters), then splits into sections on 0x02
            // and 0x03: the room's clients, all clients, then the motives. Each entry is an
            // eight-digit ID plus a name, and entries are separated by 0x01.
            string[] partes = info.Substring(12).Split('\x02', '\x03');
            string rosa = idRosa.ToString("D8") + "Rosa Vidal", pablo = idPablo.ToString("D8") + "Pablo Mora";
            Assert.Equal(new[] { rosa }, partes[0].Split('\x01'));
            Assert.Contains(rosa, partes[1].Split('\x01'));
            Assert.Contains(pablo, partes[1].Split('\x01'));
            Assert.Contains(idMotivo.ToString("D8") + "Falsa alarma", partes[2].Split('\x01'));
        }

        [Fact]
        public void Eventos_NotificarNuevaAccionCrearYFinalizarLleganALaConsola()
        {
            int idAviso = Interlocked.Increment(ref _Siguiente), idNuevo = Interlocked.Increment(ref _Siguiente);
            Programa.Servidor.EnviarEvento(null, Notificacion(idAviso));
            Assert.NotNull(_F.Tableta.EsperarLista(l => l.Any(t => EsAlarma(t, idAviso))));

            // A new pending action of type 4 moves the alarm to state 2. Its frame then carries
            // the last action's date at offset 33.
            Programa.Servidor.EnviarEvento(null, new SAEvento_NuevaAccionPendiente
            {
                Aviso = new SAAviso { IDAviso = idAviso, Texto = "Llamada bano" },
                AccionPendiente = new SAAccion_Pendiente { IDTipoAccion = 4 },
                UltimaAccionRealizada = new SAAccion_Realizada { Fecha = new DateTime(2026, 3, 4, 5, 8, 9) }
            });
            string alar = _F.Tableta.Esperar(t => EsAlarma(t, idAviso));
            Assert.StartsWith("ALAR2", alar);
            Assert.Equal("040326050809", alar.Substring(33, 12));

            // After these two events, the next list drops the finished alarm and does not yet show
            // the new notice.
            Programa.Servidor.EnviarEvento(null, new SAEvento_CrearNuevoAviso { Aviso = new SAAviso { IDAviso = idNuevo, Texto = "Puerta abierta", Prioridad = 3 } });
            Programa.Servidor.EnviarEvento(null, new SAEvento_DisparoAvisoFinalizado { Aviso = new SAAviso { IDAviso = idAviso } });
            List<string> lista = _F.Tableta.EsperarLista(l => true);
            Assert.NotNull(lista);
            Assert.DoesNotContain(lista, t => EsAlarma(t, idAviso));
            Assert.DoesNotContain(lista, t => EsAlarma(t, idNuevo));

            // A notice created elsewhere is kept, and shown in the next list sent to this console (an unknown ATAL asks for it).
            _F.Tableta.Enviar("ATAL99999999");
            lista = _F.Tableta.EsperarLista(l => true);
            Assert.StartsWith("ALAR1" + idNuevo.ToString("D8"), lista.Single(t => EsAlarma(t, idNuevo)));
            Assert.DoesNotContain(lista, t => EsAlarma(t, idAviso));
        }

        // A second notification of a known alarm updates it with the notification's own dates.
        [Fact]
        public void Notificacion_DeAlarmaConocidaLlevaSusFechasALaConsola()
        {
            int idAviso = Interlocked.Increment(ref _Siguiente);
            Programa.Servidor.EnviarEvento(null, Notificacion(idAviso));
            Assert.NotNull(_F.Tableta.EsperarLista(l => l.Any(t => EsAlarma(t, idAviso))));

            // Same alarm ID with state 2 and an acceptance date. The frame's state digit and the
            // date at offset 33 follow them.
            NotificarAlarmaEnConsolaEnfermera aceptada = Notificacion(idAviso);
            aceptada.IDEstado = 2;
            aceptada.FechaAceptacion = new DateTime(2026, 3, 4, 5, 8, 9);
            Programa.Servidor.EnviarEvento(null, aceptada);
            List<string> lista = _F.Tableta.EsperarLista(l => l.Any(t => EsAlarma(t, idAviso) && t.StartsWith("ALAR2")));
            Assert.NotNull(lista);
            Assert.Equal("040326050809", lista.Single(t => EsAlarma(t, idAviso)).Substring(33, 12));
        }

        [Fact]
        public void Version_MasAntiguaQueLaDeUpdate_InstalaLaAplicacionConAdb()
        {
            // The adb calls are expected one per line in adb.log next to the test binaries. The
            // Update folder in the working directory holds the version and the package.
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "adb.log");
            string update = Path.Combine(Environment.CurrentDirectory, "Update");
            File.Delete(log);
            Directory.CreateDirectory(update);
            try
            {
                File.WriteAllText(Path.Combine(update, "version"), "2.5\n");
                File.WriteAllText(Path.Combine(update, "Consola.apk"), "apk");

                // VERS2.5 matches the Update version, so it must start nothing. VERS2.4 is older
                // and starts an install; its four adb calls are waited for up to 8 s.
                _F.Tableta.Enviar("VERS2.5");
                _F.Tableta.Enviar("VERS2.4");
                Assert.True(Programa.Esperar(() => File.Exists(log) && File.ReadAllLines(log).Length == 4, 8000));
                string[] llamadas = File.ReadAllLines(log);
                Assert.Equal("connect 127.0.0.1", llamadas[0]);
                // 5555 is adb's usual TCP port, and -r reinstalls over the existing app.
                Assert.Equal("-s 127.0.0.1:5555 install -r ./Update/Consola.apk", llamadas[1]);
                Assert.StartsWith("-s 127.0.0.1:5555 shell am start -n", llamadas[2]);
                Assert.Equal("disconnect", llamadas[3]);
            }
            finally
            {
                // Removed even when an assertion fails, so the folder does not remain for later
                // tests.
                Directory.Delete(update, true);
            }
        }

        // A connection from an address that no console has is kept, and sends no alarm list to the consoles.
        [Fact]
        public void Conexion_DeDireccionSinConsola_NoEnviaListasALasConsolas()
        {
            _F.Tableta.Vaciar();
            using (System.Net.Sockets.TcpClient otra = new System.Net.Sockets.TcpClient(new System.Net.IPEndPoint(System.Net.IPAddress.Parse("127.0.0.2"), 0)))
            {
                otra.Connect(System.Net.IPAddress.Loopback, 54321);
                // No ILIS within 2 s means no list was sent, and the console's own connection
                // stays CONECTADO.
                Assert.Null(_F.Tableta.Esperar(t => t == "ILIS", 2000));
                Assert.Equal("CONECTADO", _F.Fila()[3]);
            }
        }

        [Fact]
        public void Parar_CierraLasConsolasYAlIniciarVuelvenAConectarse()
        {
            // Messages to the console must already be in the log before the stop.
            Assert.Contains(_F.Registro(), r => r.StartsWith("Enviando mensaje a (127.0.0.1)"));
            Programa.Servidor.FinalizarServicio(_F.Servicio);
            try
            {
                // Stopping closes the tablet's connection and marks the console DESCONECTADO.
                Assert.True(Programa.Esperar(() => _F.Tableta.Cerrada));
                Assert.Equal("DESCONECTADO", _F.Fila()[3]);
            }
            finally
            {
                // Restarted and reconnected in finally, so the collection's later tests still have
                // a greeted tablet.
                Programa.Servidor.IniciarServicio(_F.Servicio);
                _F.Conectar();
            }
            // A fresh connection again starts without a session.
            Assert.Equal("INIS0", _F.Saludo.First());
        }
    }
}
