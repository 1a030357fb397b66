/*
 * Integration tests for the Dravavio service connect a fake gateway, Pasarela, to the service's
 * TCP port and exchange framed MEDIP messages with it. DravavioFixture seeds a room, a worker with
 * a user and a card, a MEDIP terminal in the room and an alarm motive. It then writes the service
 * configuration to the database, restarts the service with it, connects the gateway and keeps the
 * first status query the service sends. The tests send gateway messages and check the replies, the
 * service's terminal list, the events raised on the server bus that a Sonda catches, or the
 * service window. The fixture and its connection live for the whole class, so a test can find the
 * login state an earlier test left.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BD;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos;
using PAComun.Clases.Areas.SistemaAvisos.Eventos;
using PAComun.ConfiguracionRecursosXML;
using PAComun.ServicioAlarmas;
using PAComun.ServicioIntegracionDravavio;
using PAComun.ServicioTelefonia;
using PAComun.SistemaAvisos;
using PGNucleo;
using Servicio_IntegracionDravavio.Mensajes;
using Xunit;
using Servicio = Servicio_IntegracionDravavio.Servicio_IntegracionDravavio;

namespace PAServidor.Tests.Part036
{
    /// <summary>The Dravavio gateway: a TCP client of the service that sends and receives its UTF-16 XML messages between the tokens.</summary>
    public sealed class Pasarela : IDisposable
    {
        private readonly TcpClient _Cliente = new TcpClient();
        /// <summary>
        /// Filled by the reader thread and consumed by Esperar, so replies queue here until a test
        /// asks for them.
        /// </summary>
        public readonly BlockingCollection<MensajeTerminalMEDIP> Recibidos = new BlockingCollection<MensajeTerminalMEDIP>();

        /// <summary>
        /// The reader is a background thread, so an open connection does not keep the test process
        /// alive.
        /// </summary>
        public Pasarela(int puerto)
        {
            _Cliente.Connect("127.0.0.1", puerto);
            new Thread(Leer) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Text is kept across reads because one read can hold part of a message or several
        /// messages. For each end token, the text between the start token and that end token is
        /// deserialized. Then everything through the end token is cut off, and an incomplete tail
        /// waits for the next read. Read returning 0, or throwing once the client is closed, ends
        /// the thread without noise.
        /// </summary>
        private void Leer()
        {
            string texto = "";
            byte[] b = new byte[4096];
            try
            {
                for (int n; (n = _Cliente.GetStream().Read(b, 0, b.Length)) > 0;)
                {
                    texto += Encoding.Unicode.GetString(b, 0, n);
                    for (int fin; (fin = texto.IndexOf(Servicio.Token_FinMensaje)) >= 0; texto = texto.Substring(fin + Servicio.Token_FinMensaje.Length))
                    {
                        int ini = texto.IndexOf(Servicio.Token_InicioMensaje) + Servicio.Token_InicioMensaje.Length;
                        Recibidos.Add((MensajeTerminalMEDIP)PGObjetoSerializableXML.Deserializar(texto.Substring(ini, fin - ini)));
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public void Enviar(MensajeTerminalMEDIP m)
        {
            // Uses the same tokens and UTF-16 encoding that Leer expects from the service.
            byte[] b = Encoding.Unicode.GetBytes(Servicio.Token_InicioMensaje + m.Serializar() + Servicio.Token_FinMensaje);
            _Cliente.GetStream().Write(b, 0, b.Length);
        }

        /// <summary>The first message of type T (within ms) that meets the condition; others are dropped.</summary>
        public T Esperar<T>(Func<T, bool> condicion = null, int ms = 5000) where T : MensajeTerminalMEDIP
        {
            // TryTake waits 100 ms at a time until the deadline, and null after it is what tests
            // check with NotNull or ?..
            DateTime fin = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < fin)
            {
                if (Recibidos.TryTake(out MensajeTerminalMEDIP m, 100) && m is T t && (condicion == null || condicion(t)))
                    return t;
            }
            return null;
        }

        /// <summary>
        /// Fills IDCama with CAMA36, the fixture terminal's Identificador, only when the request
        /// has none, so a test can still address an unknown bed such as CAMA99.
        /// </summary>
        public T Preguntar<T>(MensajeTerminalMEDIP pregunta, Func<T, bool> condicion = null) where T : MensajeTerminalMEDIP
        {
            pregunta.IDCama = pregunta.IDCama ?? "CAMA36";
            Enviar(pregunta);
            return Esperar(condicion);
        }

        public void Dispose() => _Cliente.Close();
    }

    public class DravavioFixture : IDisposable
    {
        public const int Puerto = 47036;
        public Servicio Servicio;
        public Pasarela Pasarela;
        public int IDZona, IDTerminal, IDMedico;
        /// <summary>
        /// Captured in the constructor, before any test's Esperar could consume and drop it.
        /// </summary>
        public ConsultaEstadoTerminales Primero;

        public DravavioFixture()
        {
            Assert.NotNull(Programa.Servidor);
            using (BDDataContext dc = new BDDataContext())
            {
                PLA_Zona zona = new PLA_Zona { Nombre = "Habitación 36", IDTipoZona = 1 };
                dc.PLA_Zonas.InsertOnSubmit(zona);
                PAC_Persona persona = new PAC_Persona { NombreCompleto = "Ana Ruiz", Nombre = "Ana", Apellido1 = "Ruiz", Apellido2 = "" };
                dc.PAC_Personas.InsertOnSubmit(persona);
                PGT_Usuario usuario = new PGT_Usuario { Login = "aruiz" };
                dc.PGT_Usuarios.InsertOnSubmit(usuario);
                // This first submit gives IDs to the zone, the person and the user, which the
                // profile, worker, card and terminal rows below refer to.
                dc.SubmitChanges();
                IDZona = zona.ID;
                IDMedico = persona.ID;
                // Profile 7 is the one listed in IDsMedico in the configuration written below,
                // which ties this worker to the medical setting.
                dc.PGT_Usuario_Perfils.InsertOnSubmit(new PGT_Usuario_Perfil { IDUsuario = usuario.ID, IDPerfil = 7 });
                dc.TRA_Trabajadors.InsertOnSubmit(new TRA_Trabajador { IDPersona = persona.ID, NombreCompleto = "Ana Ruiz", IDUsuario = usuario.ID });
                // NSerie T36 is the code the tests send as CodigoTarjeta.
                dc.REC_Recursos.InsertOnSubmit(new REC_Recurso { Nombre = "Tarjeta Ana", IDTipoRecurso = -201, IDPersona = persona.ID, NSerie = "T36" });
                // Identificador CAMA36 is the IDCama the gateway uses for this terminal, and
                // ExtensionSIP 236 is the extension seen in the terminal list and in diversions.
                REC_Recurso medip = new REC_Recurso { Nombre = "MEDIP 36", IDTipoRecurso = -200, IDZona = zona.ID,
                    Configuracion = new TerminalMEDIP { Identificador = "CAMA36", ExtensionSIP = "236" }.Serializar() };
                dc.REC_Recursos.InsertOnSubmit(medip);
                dc.SBA_TipoMotivoAccions.InsertOnSubmit(new SBA_TipoMotivoAccion { Nombre = "Caída", IDTipoAccion = 5 });
                dc.SubmitChanges();
                IDTerminal = medip.ID;
            }
            // The configuration is stored under key 16 and read back from the database. The
            // service is stopped before the assignment and started after it, so it starts with the
            // stored settings.
            new ConfiguracionServicioDravavio { Puerto = Puerto, IPSIPDravavio = "127.0.0.1", IDsMedico = { 7 } }.EscribirEnBD(PGConfiguracion.TipoConfiguracion.Servicio, 16);
            Servicio = Programa.Servicio<Servicio>();
            Programa.Servidor.FinalizarServicio(Servicio);
            Servicio.Configuracion = PGConfiguracion.LeerDeBD(typeof(ConfiguracionServicioDravavio), PGConfiguracion.TipoConfiguracion.Servicio, 16);
            Programa.Servidor.IniciarServicio(Servicio);
            Pasarela = new Pasarela(Puerto);
            Primero = Pasarela.Esperar<ConsultaEstadoTerminales>();
        }

        public void Dispose()
        {
            // The gateway is closed first, which also ends its reader thread, and then the service
            // is stopped.
            Pasarela.Dispose();
            Programa.Servidor.FinalizarServicio(Servicio);
            // Other parts' readers take every worker's card: the cards made here go with the collection.
            using (BDDataContext dc = new BDDataContext())
            {
                dc.REC_Recursos.DeleteAllOnSubmit(dc.REC_Recursos.Where(r => r.NSerie == "T36"));
                dc.SubmitChanges();
            }
        }
    }

    [Collection("Dravavio")]
    public class DravavioTests : IClassFixture<DravavioFixture>
    {
        private readonly DravavioFixture _F;

        public DravavioTests(DravavioFixture f)
        {
            _F = f;
        }

        /// <summary>
        /// Logs in with the card and waits until the only connected terminal shows the worker, so
        /// that later actions are credited to that person.
        /// </summary>
        private void Entrar()
        {
            _F.Pasarela.Preguntar<RespuestaInicioSesionPersonal>(new InicioSesionPersonal { CodigoTarjeta = "T36" });
            Assert.True(Programa.Esperar(() => _F.Servicio.TerminalesConectados.Single().IDPersona == _F.IDMedico));
        }

        [Fact]
        public void Inicio_CargaLosTerminales_YPideSuEstadoAlCliente()
        {
            Assert.True(_F.Servicio.Iniciado);
            Assert.Equal("236", _F.Servicio.TerminalesConectados.Single(t => t.IDCama == "CAMA36").Extension);
            // The first status query asks for the state of "ALL".
            Assert.Equal("ALL", _F.Primero?.Terminal.Single().IDCama);
            // State 2 reported for "ALL" must turn the fixture's single terminal NO_DISPONIBLE.
            _F.Pasarela.Enviar(new RespuestaEstadoTerminales { Terminal = new System.Collections.Generic.List<EstadoTerminal> { new EstadoTerminal { IDCama = "ALL", Estado = 2 } } });
            Assert.True(Programa.Esperar(() => _F.Servicio.TerminalesConectados.Single().Estado == Servicio.Terminal_MEDIP.TEstadoTerminal.NO_DISPONIBLE));
        }

        [Fact]
        public void Estados_YTerminalDesconocido()
        {
            // One reply carries a known bed and an unknown one. CAMA36 with state 3 must become
            // CUARENTENA, and CAMA99 must get an ErrorMensaje with Error 1 that names it.
            _F.Pasarela.Enviar(new RespuestaEstadoTerminales { Terminal = new System.Collections.Generic.List<EstadoTerminal> { new EstadoTerminal { IDCama = "CAMA36", Estado = 3 }, new EstadoTerminal { IDCama = "CAMA99", Estado = 1 } } });
            Assert.Equal("CAMA99", _F.Pasarela.Esperar<ErrorMensaje>(e => e.Error == 1)?.IDCama);
            Assert.Equal(Servicio.Terminal_MEDIP.TEstadoTerminal.CUARENTENA, _F.Servicio.TerminalesConectados.Single().Estado);
            Assert.Equal(1, _F.Pasarela.Preguntar<ErrorMensaje>(new LeerMotivosAlarma { IDCama = "CAMA99" })?.Error);
        }

        [Fact]
        public void Timer_CadaDiezSegundosEnviaPing()
        {
            // Ten one-second ticks must be enough to produce a Ping.
            for (int i = 0; i < 10; i++)
                Programa.Servidor.EnviarEvento(null, new Eventos.PGEvento_Timer1s());
            Assert.NotNull(_F.Pasarela.Esperar<Ping>());
        }

        [Fact]
        public void Sesion_EntraSaleYDiceSiEsMedico()
        {
            // The probe is set up before the requests whose events it must catch.
            Sonda sonda = Sonda.Escuchar(typeof(TrabajadorLogadoEnTerminalMEDIP), typeof(TrabajadorDeslogadoEnTerminalMEDIP), typeof(NotificarPresencia));
            // An unknown card must give Resultado 0.
            Assert.Equal(0, _F.Pasarela.Preguntar<RespuestaInicioSesionPersonal>(new InicioSesionPersonal { CodigoTarjeta = "NADIE" }).Resultado);
            // Logs out first so that the login below starts from no session, whichever test ran
            // before.
            _F.Pasarela.Enviar(new FinSesionPersonal { IDCama = "CAMA36", CodigoTarjeta = "T36" });
            _F.Pasarela.Esperar<RespuestaFinSesionPersonal>();
            Assert.Equal(1, _F.Pasarela.Preguntar<RespuestaInicioSesionPersonal>(new InicioSesionPersonal { CodigoTarjeta = "T36" }).Resultado);
            // The login event must name the fixture terminal and the worker, and the presence
            // notice must carry the bed Identificador CAMA36 as its Extension.
            Assert.Equal(_F.IDTerminal, sonda.Esperar<TrabajadorLogadoEnTerminalMEDIP>(e => e.IDPersona == _F.IDMedico)?.IDTerminalMEDIP);
            NotificarPresencia presencia = sonda.Esperar<NotificarPresencia>(p => p.Presencia);
            Assert.Equal("CAMA36", presencia.Extension);

            // For this worker the reply must give Tipo 2, the user's login and the full name, and
            // an unknown card must give Error 1.
            RespuestaSesionPersonal sesion = _F.Pasarela.Preguntar<RespuestaSesionPersonal>(new PeticionSesionPersonal { CodigoTarjeta = "T36" });
            Assert.Equal(2, sesion.Tipo);
            Assert.Equal("aruiz", sesion.Usuario);
            Assert.Equal("Ana Ruiz", sesion.Nombre);
            Assert.Equal(1, _F.Pasarela.Preguntar<RespuestaSesionPersonal>(new PeticionSesionPersonal { CodigoTarjeta = "NADIE" }).Error);

            Assert.Equal(1, _F.Pasarela.Preguntar<RespuestaFinSesionPersonal>(new FinSesionPersonal { CodigoTarjeta = "T36" }).Resultado);
            Assert.NotNull(sonda.Esperar<TrabajadorDeslogadoEnTerminalMEDIP>(e => e.IDTerminalMEDIP == _F.IDTerminal));
            // With nobody logged in, ending an alarm must be refused with Error 4.
            Assert.Equal(4, _F.Pasarela.Preguntar<ErrorMensaje>(new FinalizarAlarma { IDAlarma = 1 }).Error);
        }

        [Fact]
        public void Acciones_AlarmaCodificacionTareaYDesvio()
        {
            // The login comes first because the codification and the action below must carry the
            // worker's person ID.
            Entrar();
            Sonda sonda = Sonda.Escuchar(typeof(CrearAlarma), typeof(GenerarCodificacion), typeof(SAEvento_RealizarAccion), typeof(DesviarAlarma));
            _F.Pasarela.Enviar(new GenerarAlarma { IDCama = "CAMA36" });
            CrearAlarma alarma = sonda.Esperar<CrearAlarma>();
            Assert.Equal(_F.IDTerminal, alarma.Aviso.Origen.ID);
            Assert.Equal(_F.IDZona, alarma.Aviso.IDZona);
            // The alarm text is built from the terminal's room name.
            Assert.Equal("Alarma de terminal MEDIP en Habitación 36", alarma.Aviso.Texto);

            _F.Pasarela.Enviar(new FinalizarAlarma { IDCama = "CAMA36", IDAlarma = 3601 });
            GenerarCodificacion cod = sonda.Esperar<GenerarCodificacion>();
            // The gateway's IDAlarma becomes the codification's IDAviso, and IDTarea below becomes
            // the action's IDDisparoAviso.
            Assert.Equal(3601, cod.Codificacion.IDAviso);
            Assert.Equal(_F.IDMedico, cod.Codificacion.IDPersona);

            _F.Pasarela.Enviar(new FinalizarTarea { IDCama = "CAMA36", IDTarea = 3602 });
            SAEvento_RealizarAccion accion = sonda.Esperar<SAEvento_RealizarAccion>();
            Assert.Equal(3602, accion.AccionRealizada.DisparoAviso.IDDisparoAviso);
            Assert.Equal(_F.IDMedico, accion.AccionRealizada.Realizador.ID);

            _F.Pasarela.Enviar(new DesviarConversacion { IDCama = "CAMA36", IDAlarma = 3603 });
            DesviarAlarma desvio = sonda.Esperar<DesviarAlarma>();
            // A diversion targets 236, the terminal's SIP extension.
            Assert.Equal("236", desvio.ExtensionDestino);
            Assert.Equal(3603, desvio.IDAviso);

            // The ends asked for come back to the terminal
            Programa.Servidor.EnviarEvento(null, new SAEvento_DisparoAvisoFinalizado { IDAviso = 3601, IDDisparoAviso = 1 });
            // 3601 was ended as an alarm, so the end of aviso 3601 must return as
            // AlarmaFinalizada. Task 3602 is matched by IDDisparoAviso and must return as
            // TareaFinalizada.
            Assert.NotNull(_F.Pasarela.Esperar<AlarmaFinalizada>(m => m.IDAlarma == 3601 && m.IDCama == "CAMA36"));
            Programa.Servidor.EnviarEvento(null, new SAEvento_DisparoAvisoFinalizado { IDAviso = 1, IDDisparoAviso = 3602 });
            Assert.NotNull(_F.Pasarela.Esperar<TareaFinalizada>(m => m.IDTarea == 3602));
        }

        [Fact]
        public void Consultas_AlarmasMotivosYDireccion()
        {
            Entrar();
            int idAviso;
            using (BDDataContext dc = new BDDataContext())
            {
                SBA_Aviso aviso = new SBA_Aviso { Vivo = true, FechaCreacion = DateTime.Now, IDTipoAviso = 3, IDZona = _F.IDZona, Texto = "Llamada 36" };
                dc.SBA_Avisos.InsertOnSubmit(aviso);
                dc.SubmitChanges();
                idAviso = aviso.ID;
                dc.SBA_DisparoAvisos.InsertOnSubmit(new SBA_DisparoAviso { IDAviso = aviso.ID, Fecha = DateTime.Now, Vivo = true });
                dc.SubmitChanges();
            }
            ListaAlarmas alarmas = _F.Pasarela.Preguntar<ListaAlarmas>(new ConsultarAlarmas { Total = 10, Estado = 1, Propiedad = 2 });
            Assert.Equal("Llamada 36", alarmas.Alarmas.Single(a => a.IDAlarma == idAviso).Texto);
            Assert.Empty(_F.Pasarela.Preguntar<ListaAlarmas>(new ConsultarAlarmas { Total = 10, Estado = 2, Propiedad = 2 }).Alarmas.Where(a => a.IDAlarma == idAviso));

            // A top-level motive is sent with the text "NULL" as its IDPadre.
            Assert.Contains(_F.Pasarela.Preguntar<ListaMotivosAlarma>(new LeerMotivosAlarma()).MotivosAlarma, m => m.Texto == "Caída" && m.IDPadre == "NULL");
            // No PC, NX0015 or IP terminal in the room: no address
            Assert.Equal(1, _F.Pasarela.Preguntar<ErrorMensaje>(new SolicitudDireccionIP()).Error);
        }

        [Fact]
        public void Bus_ConversacionesYAlarmasDeLaHabitacion()
        {
            // Bus events for this terminal must be forwarded as conversation start and end
            // messages. A new pending action in its room must arrive as NuevaAlarmaHabitacion with
            // the aviso text.
            Programa.Servidor.EnviarEvento(null, new ConversacionIniciada { IDTerminal = _F.IDTerminal, IDAviso = 3610 });
            Assert.NotNull(_F.Pasarela.Esperar<InicioConversacion>(m => m.IDAlarma == 3610));
            Programa.Servidor.EnviarEvento(null, new ConversacionFinalizada { IDTerminal = _F.IDTerminal, IDAviso = 3610 });
            Assert.NotNull(_F.Pasarela.Esperar<FinConversacion>(m => m.IDAlarma == 3610));
            Programa.Servidor.EnviarEvento(null, new SAEvento_NuevaAccionPendiente { Aviso = new SAAviso { IDAviso = 3611, IDTipoAviso = 3, IDZona = _F.IDZona, Texto = "Baño 36" } });
            Assert.Equal("Baño 36", _F.Pasarela.Esperar<NuevaAlarmaHabitacion>(m => m.IDAlarma == 3611)?.Texto);
        }

        [Fact]
        public void Ventana_MuestraTerminalesYMensajes()
        {
            // This request makes sure the message grid has traffic to show.
            _F.Pasarela.Preguntar<ListaMotivosAlarma>(new LeerMotivosAlarma());
            // Returns the first row of the terminal grid as the text of its cells, or null while
            // the grid is empty.
            Func<string[]> fila = () => Programa.EnVentana(() => ((DataGridView)_F.Servicio.Ventana.Controls.Find("_GridClientes", true).Single()).Rows
                .Cast<DataGridViewRow>().Select(r => r.Cells.Cast<DataGridViewCell>().Select(c => c.Value?.ToString()).ToArray()).FirstOrDefault());
            Assert.True(Programa.Esperar(() => fila()?.Contains("MEDIP 36") == true));
            Assert.True(Programa.Esperar(() => Programa.EnVentana(() => ((DataGridView)_F.Servicio.Ventana.Controls.Find("_DGVMensajes", true).Single()).Rows.Count > 0)));
        }

        [Fact]
        public void Ventana_LasEtiquetasNoTapanLaRejilla()
        {
            // Opened as from the main window (its first page, Terminales): the grid lies whole in its panel, below the labels.
            Control[] c = Programa.EnVentana(() => { _F.Servicio.Ventana.Show(); return new[] { "_GridClientes", "kryptonLabel1", "LEstado" }.Select(n => _F.Servicio.Ventana.Controls.Find(n, true).Single()).ToArray(); });
            // c[0] is the grid and the rest are labels. The grid must lie inside its parent's
            // client area, and no label may overlap it.
            Assert.True(Programa.EnVentana(() => c[0].Parent.ClientRectangle.Contains(c[0].Bounds) && !c.Skip(1).Any(l => l.Bounds.IntersectsWith(c[0].Bounds))));
        }
    }
}
