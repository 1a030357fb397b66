/*
 * Connects the platform's alarm and notice events to nurse consoles reached over TCP. A 500 ms
 * timer drives the TCP server's periodic work and, about every 11 seconds, re-reads the console
 * resources from the database, so consoles are added to and dropped from _ListaConsolas. Alarm
 * events from the server are stored in _ListaAlarmas and pushed to connected consoles as a start
 * marker, one state message per alarm and an end marker. Console traffic arrives through the
 * NotifServidorTCP callbacks and becomes login checks, alarm action requests sent back to the
 * server as events, coding data replies and version updates. OnIniciar must run before any
 * callback, because it creates the notifier, TCP server, timer and lists that the other methods
 * use.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using BD;
using PAComun;
using PAComun.ConfiguracionRecursosXML;
using PAComun.ServicioAlarmas;
using PAComun.ServicioIntegracionConsolas;
using PAComun.SistemaAvisos;
using PGNucleo;
using Timer = System.Timers.Timer;

namespace Servicio_IntegracionConsola
{
    /// <summary>
    /// The service passes itself to ServidorTCP in OnIniciar, so the TCP server reports
    /// connections, disconnections and incoming text through the public Conexion, Desconexion,
    /// RecepcionMensaje and EmisionMensaje methods below.
    /// </summary>
    public class Servicio_IntegracionConsola : PGServicio, NotifServidorTCP
    {
        /// <summary>
        /// Created in OnIniciar from the service window; every method that logs or updates the
        /// window goes through it, so it must exist before the first console refresh or TCP
        /// callback.
        /// </summary>
        private NotificadorInterfaz _Notificador;
        private FServicioConsola _FServicioConsolas;
        /// <summary>
        /// Raises MetodoPeriodico every _NumMilisegundosPeriodico milliseconds; it is recreated on
        /// each start and disposed and set to null on finish.
        /// </summary>
        private Timer _Temporizador;
        /// <summary>
        /// Created only when null, so a restart reuses the existing server unless OnFinalizar
        /// cleared it.
        /// </summary>
        private ServidorTCP _ServidorTCP;
        /// <summary>
        /// Counts timer ticks since the last console refresh; MetodoPeriodico compares it,
        /// converted to seconds, against _SegundosActualizacionConsolas and resets it after each
        /// refresh.
        /// </summary>
        private int _ContadorActualizacionConsolas;
        /// <summary>
        /// Holds every console found in the database, with its connection and session state; it is
        /// looked up by resource ID in event handling and by IP address in TCP callbacks.
        /// </summary>
        private ListaConsolas _ListaConsolas = new ListaConsolas();
        /// <summary>
        /// Alarms currently known to the service; the alarm list sent to consoles is always built
        /// from Contenido.
        /// </summary>
        private ListaAlarmas _ListaAlarmas = new ListaAlarmas();

        /// <summary>
        /// Refresh threshold in seconds; with integer division the refresh fires on the first tick
        /// where the elapsed seconds exceed it, not equal it.
        /// </summary>
        private int _SegundosActualizacionConsolas = 10;
        /// <summary>
        /// Also used as the timer interval, so changing it changes both the tick rate and the
        /// seconds computed from the tick count.
        /// </summary>
        private int _NumMilisegundosPeriodico = 500;

        public override int IDServicio => 26;

        public override string Nombre => Properties.Resources.ServicioConsolasDeEnfermera;

        public override string Descripcion => Properties.Resources.ServicioQueGestionaLaInformacionMostradaEnLasConsolasDeEnefermera;

        public override Image Imagen => PAComun.Properties.Resources.Servicio_IntegracionConsola;

        /// <summary>
        /// Event types the platform delivers to OnProcesarEvento; an event only reaches this
        /// service if its type is listed here.
        /// </summary>
        public override List<Type> ClasesEventoRecepcion => new List<Type>()
        {
            typeof(NotificarAlarmaEnConsolaEnfermera),
            typeof(SAEvento_CrearNuevoAviso),
            typeof(SAEvento_NuevaAccionPendiente),
            typeof(PAComun.Clases.Areas.SistemaAvisos.Eventos.SAEvento_DisparoAvisoFinalizado),
            typeof(SAEvento_AccionRealizada),
            typeof(RespuestaAlarmasPendientesConsola),
        };

        public override bool RequiereLicencia => false;

        protected override Type ClaseVentana =>
            typeof(FServicioConsola);

        protected override Type ClaseConfiguracion =>
            typeof(ConfiguracionServicioIntegracionConsolas);

        /// <summary>
        /// Null when the loaded configuration is not a ConfiguracionServicioIntegracionConsolas,
        /// because of the as cast.
        /// </summary>
        private ConfiguracionServicioIntegracionConsolas MiConfiguracion =>
            Configuracion as ConfiguracionServicioIntegracionConsolas;

        /// <summary>
        /// Synchronises _ListaConsolas with the database by mark and sweep: all consoles are marked
        /// unprocessed, each console resource read is marked processed (added first if new), and
        /// whatever stays unprocessed is closed and removed.
        /// </summary>
        private void ActualizarListaConsolas()
        {
            if (_ListaConsolas == null)
            {
                _ListaConsolas = new ListaConsolas();
            }
            // This reset must come before the loop; without it, consoles deleted from the database
            // would keep their mark from the previous pass and never be removed.
            _ListaConsolas.MarcarConsolasComoNoProcesadas();

            using (BDDataContext bd = new BDDataContext())
            {
                // Resources are filtered by type ID -55; only these are treated as consoles.
                List<REC_Recurso> lRecursos = bd.REC_Recursos.Where(r => r.IDTipoRecurso == -55).ToList();
                foreach (REC_Recurso bdRecurso in lRecursos)
                {
                    CfgConsolaEnfermera configuracion = (CfgConsolaEnfermera) bdRecurso.LeerConfiguracion();
                    // Existing consoles keep the address they were created with; the
                    // configuration's DireccionIP is read only when a console is first added.
                    ConsolaEnfermera consola = _ListaConsolas.BuscaConsolaPorID(bdRecurso.ID);
                    if (consola == null)
                    {
                        consola = new ConsolaEnfermera();
                        consola.IdRecurso = bdRecurso.ID;
                        // A new console starts with no worker logged in; 0 is the same value the
                        // login validators return for a rejected login.
                        consola.IdTrabajador = 0;
                        consola.DireccionIP = configuracion.DireccionIP;
                        string strError;
                        _ListaConsolas.NuevaConsola(consola, out strError);
                        _Notificador.InsertarConsola(consola.IdRecurso, consola.DireccionIP);
                    }
                    consola.Procesado = true;
                }
                // Consoles whose resource no longer exists are dropped: their TCP connection is
                // closed, they leave the list and they leave the window.
                foreach (ConsolaEnfermera consolasNoProcesada in _ListaConsolas.ConsolasNoProcesadas)
                {
                    EliminarConsola(consolasNoProcesada);
                    _Notificador.EliminarConsola(consolasNoProcesada.IdRecurso);
                }
            }
        }

        private void EliminarConsola(ConsolaEnfermera consola)
        {
            // The connection is closed before removal so the console is still known, by address,
            // to any callback raised while closing.
            _ServidorTCP.CerrarConexion(consola.DireccionIP);
            _ListaConsolas.Remove(consola);
        }

        /// <summary>
        /// Runs on each timer tick. Example with the defaults: tick 21 gives 21*500/1000 = 10, not
        /// above 10; tick 22 gives 11, so the consoles are refreshed every 22 ticks, about 11
        /// seconds, and the count restarts at 0.
        /// </summary>
        private void MetodoPeriodico(object sender, System.Timers.ElapsedEventArgs e)
        {
            _ContadorActualizacionConsolas++;
            // The check covers ticks that arrive after OnFinalizar set the server to null.
            if (_ServidorTCP != null)
            {
                _ServidorTCP.MetodoPeriodico();
            }
            if ((_ContadorActualizacionConsolas*_NumMilisegundosPeriodico/1000) > _SegundosActualizacionConsolas)
            {
                ActualizarListaConsolas();
                _ContadorActualizacionConsolas = 0;
            }
        }

        /// <summary>
        /// Start-up order matters: the notifier exists before the first ActualizarListaConsolas
        /// call, which inserts consoles into the window, and the lists are ready before pending
        /// alarms are requested for each console.
        /// </summary>
        protected override void OnIniciar()
        {
            _FServicioConsolas = Ventana as FServicioConsola;
            _Notificador = new NotificadorInterfaz(Ventana as FServicioConsola);

            if (_ServidorTCP == null)
            {
                _ServidorTCP = new ServidorTCP(this);
            }

            // A timer left from an earlier start is stopped before it is replaced, so two timers
            // never tick together.
            if (_Temporizador != null)
            {
                _Temporizador.Stop();
            }

            _Temporizador = new Timer();
            _Temporizador.Elapsed += MetodoPeriodico;
            _Temporizador.Interval = _NumMilisegundosPeriodico;
            _Temporizador.AutoReset = true;
            _Temporizador.Start();
            
            if(_ListaAlarmas == null)
            {
                _ListaAlarmas = new ListaAlarmas();
            }

            _ListaAlarmas.Inicializar();
            // The alarm list reports through the same notifier as the service.
            _ListaAlarmas.Notificador = _Notificador;

            // A fresh list is built so every console from the database is added, and shown in the
            // window, on each start.
            _ListaConsolas = new ListaConsolas();
            ActualizarListaConsolas();
            // The tick count restarts so the next periodic refresh comes a full interval after
            // this one.
            _ContadorActualizacionConsolas = 0;

            // Asks the platform for the pending alarms of each console; the answers come back as
            // RespuestaAlarmasPendientesConsola events handled in OnProcesarEvento.
            foreach (ConsolaEnfermera consola in _ListaConsolas)
            {
                ConsultarAlarmasPendientesConsola eventoConsultaAlarmasPendientesConsola = new ConsultarAlarmasPendientesConsola();
                eventoConsultaAlarmasPendientesConsola.IDRecurso = consola.IdRecurso;
                Servidor.EnviarEvento(this, eventoConsultaAlarmasPendientesConsola);
            }
        }

        /// <summary>
        /// Stops the timer first so no tick runs during shutdown, closes the server, empties the
        /// alarm list and closes the connection of each console marked as connected.
        /// </summary>
        protected override void OnFinalizar()
        {
            _Temporizador.Stop();
            _Temporizador.Dispose();
            _Temporizador = null;
            _ServidorTCP.CerrarServidor();
            _ListaAlarmas.Contenido.Clear();

            bool hayConectadas = false;
            foreach (ConsolaEnfermera consola in _ListaConsolas)
            {
                if(consola.Conectado)
                {
                    _ServidorTCP.CerrarConexion(consola.DireccionIP);
                    hayConectadas = true;
                }
            }
            // The server is set to null only when some console was connected; otherwise the same
            // object is kept and OnIniciar reuses it.
            if (hayConectadas)
            {
                _ServidorTCP = null;
            }

        }

        /// <summary>
        /// Dispatches each received event by type; any exception is caught here and only its
        /// message is shown in the window.
        /// </summary>
        protected override void OnProcesarEvento(PGEvento evento)
        {
            try
            {
                Alarma oAlarma = null;
                if (evento is NotificarAlarmaEnConsolaEnfermera)
                {
                    _Notificador.SetEvento("Evento de notificación de una alarma en una consola");
                    oAlarma = _ListaAlarmas.Set(evento as NotificarAlarmaEnConsolaEnfermera);
                    // After a new alarm notification the whole alarm list is resent to every
                    // connected console.
                    GetAlarmas(null);
                }
                else if (evento is SAEvento_NuevaAccionPendiente)
                {
                    _Notificador.SetEvento("Evento de notificación de una nueva acción");
                    oAlarma = _ListaAlarmas.Set(evento as SAEvento_NuevaAccionPendiente);
                    // A new pending action updates one alarm, and only the consoles listed in that
                    // alarm receive its new state.
                    ActualizarAlarma(oAlarma, null);
                }
                else if (evento is SAEvento_CrearNuevoAviso)
                {
                    _Notificador.SetEvento("Evento de notificación para crear un nuevo aviso");
                    // This notice is only stored; nothing is sent to the consoles here.
                    oAlarma = _ListaAlarmas.Set(evento as SAEvento_CrearNuevoAviso);
                }
                else if (evento is PAComun.Clases.Areas.SistemaAvisos.Eventos.SAEvento_DisparoAvisoFinalizado)
                {
                    _Notificador.SetEvento("Evento de eliminación de aviso");
                    var idAlarma = -1;
                    // Set returns the consoles involved and gives the alarm ID through idAlarma,
                    // which stays -1 when no alarm matched, in which case nothing is resent.
                    List<int> lConsolas = _ListaAlarmas.Set(evento as PAComun.Clases.Areas.SistemaAvisos.Eventos.SAEvento_DisparoAvisoFinalizado, out idAlarma);
                    
                    if (idAlarma != -1)
                    {
                        EliminarAlarma(idAlarma, lConsolas);
                    }
                }
                else if (evento is RespuestaAlarmasPendientesConsola)
                {
                    RespuestaAlarmasPendientesConsola respuestaAlarmasPendientesConsola = (evento as RespuestaAlarmasPendientesConsola);
                    // When the console ID is not in the list, the console is null, reading its
                    // address throws, and the catch below only reports the message, so none of
                    // these alarms are stored.
                    ConsolaEnfermera consola = _ListaConsolas.BuscaConsolaPorID(respuestaAlarmasPendientesConsola.IDConsola);
                    _Notificador.SetEvento("Actualizando alarmas de la consola " + consola.DireccionIP);
                    foreach (NotificarAlarmaEnConsolaEnfermera eventoNotificarAlarma in respuestaAlarmasPendientesConsola.AlarmasPendientesConsola)
                    {
                        oAlarma = _ListaAlarmas.Set(eventoNotificarAlarma);
                    }
                    // Every pending alarm is stored first and then the complete list is sent to
                    // the console that asked, not to all consoles.
                    GetAlarmas(consola);

                }
                
            }
            catch (Exception ex)
            {
                _Notificador.SetEvento(ex.Message);
            }
        }

        /// <summary>
        /// A known console is marked connected and gets the full alarm list; PrimeraComunicacion is
        /// set to false so the next message received from it starts the activation sequence in
        /// RecepcionMensaje. Unknown addresses are ignored.
        /// </summary>
        public void Conexion(string direccion)
        {
            ConsolaEnfermera consola = _ListaConsolas.BuscaConsolaPorIP(direccion);
            if (consola != null)
            {
                consola.PrimeraComunicacion = false;
                consola.Conectado = true;
                GetAlarmas(consola);
                _Notificador.ActualizarEstadoConsola(consola.IdRecurso, "CONECTADO");
            }
        }

        /// <summary>
        /// Marks a known console as disconnected and clears the worker name shown for it in the
        /// window.
        /// </summary>
        public void Desconexion(string direccion)
        {
            ConsolaEnfermera consola = _ListaConsolas.BuscaConsolaPorIP(direccion);
            if (consola != null)
            {
                consola.Conectado = false;
                _Notificador.ActualizarEstadoConsola(consola.IdRecurso, "DESCONECTADO");
                _Notificador.ActualizarLoginConsola(consola.IdRecurso, "");
            }
        }

        /// <summary>
        /// Handles a line from a console: messages from unknown addresses are dropped, the first
        /// message after a connection triggers the activation sequence, and the text is then parsed
        /// and dispatched by message type.
        /// </summary>
        public void RecepcionMensaje(string direccionIP, string mensaje)
        {
            ConsolaEnfermera consola = _ListaConsolas.BuscaConsolaPorIP(direccionIP);
            if (consola == null)
            {
                return;
            }
            // PONG replies are not logged, to keep the window readable.
            if (mensaje != "PONG")
            {
                _Notificador.SetEvento(String.Format("Recepcion de mensaje ({0}): {1}", direccionIP, mensaje));
            }

            // PrimeraComunicacion is false after Conexion, so this block runs once per connection
            // on the first message received, whatever that message is.
            if (!consola.PrimeraComunicacion)
            {
                //Lanza mensajes de activación.
                Mensajes.MensajeIniSesion mIniSesion = new Mensajes.MensajeIniSesion();
                // A session-start message with Valido false is sent, the same message that a
                // rejected login produces.
                mIniSesion.Valido = false;
                EnviarMensaje(direccionIP, mIniSesion.GetMensaje);
                GetAlarmas(_ListaConsolas.BuscaConsolaPorIP(direccionIP));

                Mensajes.MensajeConfiguracion mConfiguracion =
                    new Mensajes.MensajeConfiguracion(MiConfiguracion);
                EnviarMensaje(direccionIP, mConfiguracion.GetMensaje);

                SolicitarVersionConsola(direccionIP);

                consola.PrimeraComunicacion = true;
            }

            // The activation sequence above runs before parsing, so even a message that parses as
            // an error or PONG completes the handshake.
            Mensajes.MensajeRecibido mRecibido = Mensajes.GetMensaje(mensaje);
            if (mRecibido is Mensajes.MensajeRecibidoError)
            {
                return;
            }
            else if (mRecibido is Mensajes.MensajeRecibidoPONG)
            {
                return;
            }
            else if (mRecibido is Mensajes.MensajeRecibidoLoginPIN)
            {
                string nombre;
                // ValidarIniSesionPIN has already replied to the console; a nonzero ID means
                // accepted, and only then is the session recorded and the name shown.
                int idTrabajador = ValidarIniSesionPIN(direccionIP,
                    (mRecibido as Mensajes.MensajeRecibidoLoginPIN).PIN, out nombre);
                if (idTrabajador != 0)
                {
                    _ListaConsolas.SesionAbiertaEnConsola(direccionIP, idTrabajador);
                    _Notificador.ActualizarLoginConsola(consola.IdRecurso, nombre);
                }
            }
            else if (mRecibido is Mensajes.MensajeRecibidoFinSesion)
            {
                _ListaConsolas.SesionCerradaEnConsola(direccionIP);
                _Notificador.ActualizarLoginConsola(consola.IdRecurso, "");
            }
            else if (mRecibido is Mensajes.MensajeRecibidoLoginRFID)
            {
                // Like the PIN branch, but this validator gives no name, so only the session is
                // recorded and the window's login name is not updated.
                int idTrabajador = ValidarIniSesionRFID(direccionIP,
                    (mRecibido as Mensajes.MensajeRecibidoLoginRFID).CodigoRFID);
                if (idTrabajador != 0)
                {
                    _ListaConsolas.SesionAbiertaEnConsola(direccionIP, idTrabajador);
                }
            }
            else if (mRecibido is Mensajes.MensajeRecibidoAtenderAlarma)
            {
                // The alarm is looked up in memory by its identifier; if it is missing, the
                // console gets the current list resent so it can drop stale entries.
                Alarma alarma = _ListaAlarmas.Contenido.FirstOrDefault(x=>x.Identificador == (mRecibido as Mensajes.MensajeRecibidoAtenderAlarma).IDAlarma);
                ConsolaEnfermera consolaEmisora = _ListaConsolas.BuscaConsolaPorIP(direccionIP);
                if (alarma == null)
                {
                    GetAlarmas(consolaEmisora);
                    return;
                }
                // An alarm whose state ID equals 1 gets the ATENDIDA action requested; any other
                // state gets PARADA. The emitting console's logged worker, 0 if none, is sent as
                // the actor.
                if (alarma.IdEstado == 1)
                {
                    SolicitarRealizarAccionAlarma(alarma, consolaEmisora.IdRecurso, SBA_TipoAccion.EnumTipoSistema.ATENDIDA, consolaEmisora.IdTrabajador, alarma.IDCliente, 0, "");
                }
                else
                {
                    SolicitarRealizarAccionAlarma(alarma, consolaEmisora.IdRecurso, SBA_TipoAccion.EnumTipoSistema.PARADA, consolaEmisora.IdTrabajador, alarma.IDCliente, 0, "");
                }
                
            }
            else if (mRecibido is Mensajes.MensajeRecibidoCodificarAlarma)
            {
                ConsolaEnfermera consolaEmisora = _ListaConsolas.BuscaConsolaPorIP(direccionIP);
                // Any exception from the request, including one raised by a null alarm, is caught
                // and answered by resending the alarm list to the emitting console.
                try
                {
                    Alarma alarma = _ListaAlarmas.Contenido.FirstOrDefault(x=>x.Identificador == (mRecibido as Mensajes.MensajeRecibidoCodificarAlarma).IDAlarma);
                    if (alarma == null)
                    {
                        GetAlarmas(consolaEmisora);
                    }

                    // Client, reason and notes come from the console message; the FINALIZADA
                    // action is the only one for which SolicitarRealizarAccionAlarma fills in
                    // these extra fields.
                    SolicitarRealizarAccionAlarma(alarma, consolaEmisora.IdRecurso, SBA_TipoAccion.EnumTipoSistema.FINALIZADA, consolaEmisora.IdTrabajador,
                        (mRecibido as Mensajes.MensajeRecibidoCodificarAlarma).IDCliente,
                        (mRecibido as Mensajes.MensajeRecibidoCodificarAlarma).IDMotivo,
                        (mRecibido as Mensajes.MensajeRecibidoCodificarAlarma).Observaciones);
                }
                catch
                {
                    GetAlarmas(consolaEmisora);
                }
            }
            else if (mRecibido is Mensajes.MensajeRecibidoInfoCodificacion)
            {
                InformacionCodificacionAlarma(direccionIP, (mRecibido as Mensajes.MensajeRecibidoInfoCodificacion).IDAlarma);
            }
            else if (mRecibido is Mensajes.MensajeRecibidoVersion)
            {
                Mensajes.MensajeRecibidoVersion mVersion = mRecibido as Mensajes.MensajeRecibidoVersion;
                try
                {
                    // Only the major and minor numbers decide whether an update is needed;
                    // failures are only shown in the window.
                    if (ActualizarVersion.ActualizacionNecesaria(mVersion.MajorNumber, mVersion.MinorNumber))
                    {
                        _Notificador.SetEvento(String.Format("Actualizando la consola ({0}) desde la versión {1}", direccionIP, mVersion.Version));
                        ActualizarVersion.ActualizaNuevaVersion(direccionIP);
                    }
                }
                catch (Exception ex)
                {
                    _Notificador.SetEvento(ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns the person ID of the worker holding the RFID card with this code, or 0 when
        /// rejected; exactly one session-start message is always sent to the console, valid or not.
        /// </summary>
        protected int ValidarIniSesionRFID(string direccionIP, string codigo)
        {
            using (BDDataContext bd = new BDDataContext())
            {
                VREC_Persona_Tarjeta bdPersonaTarjeta =
                    bd.VREC_Persona_Tarjetas.FirstOrDefault(r => r.Codigo == codigo);
                Mensajes.MensajeIniSesion mensaje = new Mensajes.MensajeIniSesion();

                if (bdPersonaTarjeta == null)
                {
                    mensaje.Valido = false;
                    EnviarMensaje(direccionIP, mensaje.GetMensaje);
                    return 0;
                }

                // The card gives a person, and that person must also be a worker.
                TRA_Trabajador bdTrabajador = bd.TRA_Trabajadors.FirstOrDefault(x =>
                    x.IDPersona == bdPersonaTarjeta.IDPersona);
                if (bdTrabajador == null)
                {
                    mensaje.Valido = false;
                    EnviarMensaje(direccionIP, mensaje.GetMensaje);
                    return 0;
                }

                // Accepted only if the worker has a user account and belongs to a group whose
                // first SAT_GrupoTrabajador configuration allows attending alarms; groups without
                // such a record are skipped.
                if (bdTrabajador.PGT_Usuario != null)
                {
                    foreach (TRA_GrupoTrabajador bdGrupo in bdTrabajador.ListaGruposTrabajadores)
                    {
                        try
                        {
                            if (bdGrupo.SAT_GrupoTrabajadors.Count == 0)
                            {
                                continue;
                            }
                            if (bdGrupo.SAT_GrupoTrabajadors.First().LeerConfiguracion().PuedeAtenderAlarmas)
                            {
                                mensaje.Valido = true;
                                mensaje.IDTrabajador = bdTrabajador.IDPersona;
                                mensaje.Trabajador = bdTrabajador.NombreCompleto;
                                EnviarMensaje(direccionIP, mensaje.GetMensaje);
                                return bdTrabajador.IDPersona;
                            }
                        }


                        catch
                        {

                        }
                    }
                }
                // Reached when no group grants the permission, including when the worker has no
                // user account.
                mensaje.Valido = false;
                EnviarMensaje(direccionIP, mensaje.GetMensaje);
                return 0;
            }
        }

        /// <summary>
        /// Same checks as ValidarIniSesionRFID but keyed on the PIN of a person who is a worker; on
        /// success nombre gets the full name, otherwise it stays empty and 0 is returned.
        /// </summary>
        protected int ValidarIniSesionPIN(string direccionIP, string pin, out string nombre)
        {
            nombre = "";
            using (BDDataContext bd = new BDDataContext())
            {
                PAC_Persona bdPersona =
                    bd.TRA_Trabajadors.Select(r => r.PAC_Persona).FirstOrDefault(r => r.PIN == pin);
                Mensajes.MensajeIniSesion mensaje = new Mensajes.MensajeIniSesion();
                if (bdPersona == null)
                {
                    mensaje.Valido = false;
                    EnviarMensaje(direccionIP, mensaje.GetMensaje);
                    return 0;
                }

                TRA_Trabajador bdTrabajador = bdPersona.TRA_Trabajador;
                if (bdTrabajador != null && (bdTrabajador.PGT_Usuario != null))
                {
                    foreach (TRA_GrupoTrabajador bdGrupo in bdTrabajador.ListaGruposTrabajadores)
                    {
                        try
                        {
                            if (bdGrupo.SAT_GrupoTrabajadors.Count == 0)
                            {
                                continue;
                            }
                            if (bdGrupo.SAT_GrupoTrabajadors.First().LeerConfiguracion().PuedeAtenderAlarmas)
                            {
                                mensaje.Valido = true;
                                mensaje.IDTrabajador = bdPersona.ID;
                                mensaje.Trabajador = bdPersona.NombreCompleto;
                                EnviarMensaje(direccionIP, mensaje.GetMensaje);
                                nombre = bdPersona.NombreCompleto;
                                return bdPersona.ID;
                            }
                        }


                        catch
                        {

                        }
                    }
                }
                mensaje.Valido = false;
                EnviarMensaje(direccionIP, mensaje.GetMensaje);
                return 0;
            }
        }

        /// <summary>
        /// Builds a SAEvento_RealizarAccion for the alarm and sends it to the platform; if no
        /// pending action can be found, the method returns and nothing is sent.
        /// </summary>
        protected void SolicitarRealizarAccionAlarma(Alarma a, int idConsola, SBA_TipoAccion.EnumTipoSistema accion, int idTrabajador, int idCliente, int idMotivo, string comentarios)
        {
            SAEvento_RealizarAccion eventoRealizarAccion = new SAEvento_RealizarAccion();
            eventoRealizarAccion.AccionRealizada = new SAAccion_Realizada();
            // Without a pending action cached on the alarm, the database is searched for one whose
            // trigger refers to this alarm and whose action type equals the requested one.
            if (a.AccionPendiente == null)
            {
                using (BDDataContext bd = new BDDataContext())
                {
                    SBA_AccionPendiente bdAccionPendiente = bd.SBA_AccionPendientes.Where(x=>x.SBA_DisparoAviso.IDAviso == a.Identificador).Where(x=>x.IDTipoAccion == (int) accion).FirstOrDefault();
                    if (bdAccionPendiente != null)
                    {
                        eventoRealizarAccion.AccionRealizada.IDAccionPendiente = bdAccionPendiente.ID;
                        eventoRealizarAccion.AccionRealizada.DisparoAviso = new SADisparoAviso();
                        eventoRealizarAccion.AccionRealizada.DisparoAviso.Fecha = DateTime.Now;
                        eventoRealizarAccion.AccionRealizada.DisparoAviso.IDAviso = bdAccionPendiente.SBA_DisparoAviso.IDAviso;
                        eventoRealizarAccion.AccionRealizada.DisparoAviso.IDDisparoAviso = bdAccionPendiente.IDDisparoAviso;
                        eventoRealizarAccion.AccionRealizada.IDTipoAccion = bdAccionPendiente.IDTipoAccion;
                    }
                    else
                    {
                        return;
                    }
                }
            }
            else
            {
                // With a cached pending action its own type is used, so accion only affects which
                // optional fields are filled in below.
                eventoRealizarAccion.AccionRealizada.IDAccionPendiente = a.AccionPendiente.IDAccionPendiente;
                eventoRealizarAccion.AccionRealizada.DisparoAviso = a.AccionPendiente.DisparoAviso;
                eventoRealizarAccion.AccionRealizada.IDTipoAccion = a.AccionPendiente.IDTipoAccion;
            }

            eventoRealizarAccion.AccionRealizada.Realizador = new SAActorAviso_Trabajador();
            // idTrabajador is 0 when no one is logged on the console.
            eventoRealizarAccion.AccionRealizada.Realizador.ID = idTrabajador;
            
            // A client reference is attached only for a nonzero client ID.
            if (idCliente != 0)
            {
                eventoRealizarAccion.AccionRealizada.Referencia = new SAActorAviso_Cliente();
                eventoRealizarAccion.AccionRealizada.Referencia.ID = idCliente;
            }
            // Only a finishing action records the console as the medium used, plus optional notes
            // and a nonzero reason.
            if (accion == SBA_TipoAccion.EnumTipoSistema.FINALIZADA)
            {
                eventoRealizarAccion.AccionRealizada.IDRecursoMedio = idConsola;
                if (!String.IsNullOrEmpty(comentarios))
                {
                    eventoRealizarAccion.AccionRealizada.Observaciones = comentarios;
                }
                if(idMotivo != 0)
                {
                    eventoRealizarAccion.AccionRealizada.IDMotivoAccion = idMotivo;
                }
            }
            Servidor.EnviarEvento(this, eventoRealizarAccion);
        }

        /// <summary>
        /// Replies to a console's request for the data needed to code an alarm: the clients near
        /// the alarm's zone, all clients with a zone and the list of action reasons; an alarm not
        /// in memory only produces a log entry and no reply.
        /// </summary>
        protected void InformacionCodificacionAlarma(string direccionIP, int idAlarma)
        {

            Alarma alarma = _ListaAlarmas.Contenido.FirstOrDefault(x => x.Identificador == idAlarma);
            if (alarma == null)
            {
                _Notificador.SetEvento("Solicitada información para codificar una alarma que no está en la lista");
                return;
            }
            using (BDDataContext bd = new BDDataContext())
            {
                List<CLI_Cliente> lClientesHabitacion = ListaClientesHabitacion(bd, alarma.IDZona); //Usuarios de la zona
                List<CLI_Cliente> lClientes = ListaClientes(bd); //Todos los usuarios del centro

                List<SBA_TipoMotivoAccion> lMotivos = bd.SBA_TipoMotivoAccions.ToList(); //Lista de motivos de cancelación
                // Each entry is the ID padded to 8 digits followed by the name, entries are split
                // by \x001, and the three lists are closed by \x002 and \x003. Example: IDs 7 and
                // 12 give "00000007" plus name, \x001, "00000012" plus name.
                string strCodificado = "";
                string strLista = "";
                foreach (CLI_Cliente cliente in lClientesHabitacion)
                {
                    if (!String.IsNullOrEmpty(strLista))
                    {
                        strLista += "\x001";
                    }
                    strLista += String.Format("{0:D8}{1}", cliente.IDPersona, cliente.PAC_Persona.NombreCompleto);
                }
                strCodificado = strLista; //Lista habitación
                // The separators are added even when a list is empty, so the console always
                // receives three sections in this order.
                strCodificado += "\x002";
                strLista = "";
                foreach (CLI_Cliente cliente in lClientes)
                {
                    if (!String.IsNullOrEmpty(strLista))
                    {
                        strLista += "\x001";
                    }
                    strLista += String.Format("{0:D8}{1}", cliente.IDPersona, cliente.PAC_Persona.NombreCompleto);
                }

                strCodificado += strLista; //Lista centro
                strCodificado += "\x003";
                strLista = "";
                foreach (SBA_TipoMotivoAccion motivo in lMotivos)
                {
                    if (!String.IsNullOrEmpty(strLista))
                    {
                        strLista += "\x001";
                    }
                    strLista += String.Format("{0:D8}{1}", motivo.ID, motivo.Nombre);
                }

                strCodificado += strLista;
                Mensajes.MensajeInfoCodificar mensajeInfo = new Mensajes.MensajeInfoCodificar(strCodificado, idAlarma);
                EnviarMensaje(direccionIP, mensajeInfo.GetMensaje);
            }
        }

        /// <summary>
        /// Climbs from the given zone through its parents and returns the first zone whose type ID
        /// equals 1, the zone itself included; returns null for a null zone or when the root is
        /// reached without a match.
        /// </summary>
        private BD.PLA_Zona ZonaHabitacionDeZonaHija(BD.PLA_Zona bdZona)
        {
            if (bdZona == null)
            {
                return null;
            }

            while (true)
            {
                if (bdZona.IDTipoZona == 1)
                {
                    return bdZona;
                }
                if (!bdZona.IDPadre.HasValue)
                {
                    return null;
                }
                bdZona = bdZona.IDPadrePLA_Zona;
            }
        }

        /// <summary>
        /// Clients are collected from the found zone and from every zone under it according to
        /// PLA_LeerZonasHijas; an unknown zone ID, or one with no matching ancestor, gives an empty
        /// list.
        /// </summary>
        private List<CLI_Cliente> ListaClientesHabitacion(BDDataContext bd, int idZona)
        {
            BD.PLA_Zona bdZonaHabitacion = ZonaHabitacionDeZonaHija(bd.PLA_Zonas.FirstOrDefault(z => z.ID == idZona));
            if (bdZonaHabitacion == null)
            {
                return new List<CLI_Cliente>();
            }
            List<VPLA_ClienteZona> clientesZona = bd.VPLA_ClienteZonas.Where(x => (x.IDZona == bdZonaHabitacion.ID) || (bd.PLA_LeerZonasHijas(bdZonaHabitacion.ID).Where(w=>w.IDZona == x.IDZona).Count() != 0)).ToList();
            return bd.CLI_Clientes.Where(x => clientesZona.Select(c => c.IDCliente).Contains(x.IDPersona)).ToList();
        }

        /// <summary>
        /// Only clients that appear in some client-zone row are returned, not every CLI_Cliente.
        /// </summary>
        private List<CLI_Cliente> ListaClientes(BDDataContext bd)
        {
            List<VPLA_ClienteZona> clientesZona = bd.VPLA_ClienteZonas.ToList();
            return bd.CLI_Clientes.Where(x => clientesZona.Select(c => c.IDCliente).Contains(x.IDPersona)).ToList();
        }

        public void EmisionMensaje(string direccionIP, string mensaje)
        {

        }

        /// <summary>
        /// With a console, the start marker goes only to it and only while connected; with null it
        /// goes to every connected console.
        /// </summary>
        private void IniciarRecorridoAlarmas(ConsolaEnfermera consola)
        {
            Mensajes.MensajeInicioListaAlarmas mensaje = new Mensajes.MensajeInicioListaAlarmas();
            if (consola != null)
            {
                if (consola.Conectado)
                {
                    EnviarMensaje(consola.DireccionIP, mensaje.GetMensaje);
                }
            }
            else
            {
                foreach (ConsolaEnfermera c in _ListaConsolas)
                {
                    if (c.Conectado)
                    {
                        EnviarMensaje(c.DireccionIP, mensaje.GetMensaje);
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of IniciarRecorridoAlarmas for the end marker, with the same rules for null and
        /// disconnected consoles.
        /// </summary>
        private void FinalizarRecorridoAlarmas(ConsolaEnfermera consola)
        {
            Mensajes.MensajeFinListaAlarmas mensaje = new Mensajes.MensajeFinListaAlarmas();

            if (consola != null)
            {
                if (consola.Conectado)
                {
                    EnviarMensaje(consola.DireccionIP, mensaje.GetMensaje);
                }
            }
            else
            {
                foreach (ConsolaEnfermera c in _ListaConsolas)
                {
                    if (c.Conectado)
                    {
                        EnviarMensaje(c.DireccionIP, mensaje.GetMensaje);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the full list framed by start and end markers. With null, the markers go to every
        /// connected console, but each alarm state goes only to the consoles listed in that alarm.
        /// </summary>
        private void GetAlarmas(ConsolaEnfermera consola)
        {
            IniciarRecorridoAlarmas(consola);
            foreach (Alarma alarma in _ListaAlarmas.Contenido)
            {
                ActualizarAlarma(alarma, consola);
            }
            FinalizarRecorridoAlarmas(consola);
        }

        /// <summary>
        /// With a console given, the state is sent to it even if that console is not in the alarm's
        /// console list; with null, only connected consoles named in alarma.ListaConsolas receive
        /// it.
        /// </summary>
        private void ActualizarAlarma(Alarma alarma, ConsolaEnfermera consola)
        {
            Mensajes.MensajeEstadoAlarma mensaje = new Mensajes.MensajeEstadoAlarma();
            mensaje.AlarmaAEnviar = alarma;

            if (consola != null)
            {
                if (consola.Conectado)
                {
                    EnviarMensaje(consola.DireccionIP, mensaje.GetMensaje);
                }
            }
            else
            {
                List<ConsolaEnfermera> listaConsolasEnAlarma = _ListaConsolas.BuscarConsolasPorListaID(alarma.ListaConsolas);
                if (listaConsolasEnAlarma.Count > 0)
                {
                    foreach (ConsolaEnfermera consolaEnAlarma in listaConsolasEnAlarma)
                    {
                        if (consolaEnAlarma.Conectado)
                        {
                            EnviarMensaje(consolaEnAlarma.DireccionIP, mensaje.GetMensaje);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The alarm has already been taken out of _ListaAlarmas by Set, so resending the whole
        /// list gives every connected console the list without it.
        /// </summary>
        private void EliminarAlarma(int IDalarma, List<int> lConsolas)
        {
            GetAlarmas(null);
        }

        private void SolicitarVersionConsola(string ip)
        {
            Mensajes.MensajeGetVersion mensaje = new Mensajes.MensajeGetVersion();
            EnviarMensaje(ip, mensaje.GetMensaje);
        }

        /// <summary>
        /// Every message is logged and sent through the TCP server, except any whose text contains
        /// "PONG", which is neither logged nor sent.
        /// </summary>
        private void EnviarMensaje(string direccionIP, string mensaje)
        {
            if (mensaje.Contains("PONG"))
            {
                return;
            }
            _Notificador.SetEvento(String.Format("Enviando mensaje a ({0}): {1}", direccionIP, mensaje));
            _ServidorTCP.EnviarMensaje(direccionIP, mensaje);
        }
    }
}
