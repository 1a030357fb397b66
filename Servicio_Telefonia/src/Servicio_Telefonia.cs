/*
 * Runs the telephony service on the PGServicio host. It keeps live telephone lines, an optional
 * local SIP proxy and a CSTA monitor in step with the database. OnIniciar first rebuilds the
 * pending codification alarms and tasks from live notices. It then creates ATControlLineas and
 * ATMonitorCSTA, optionally starts the proxy, creates the lines from configuration and arms three
 * self-restarting timers. OnProcesarEvento routes incoming events to the window, the codification
 * lists or the line controller. A minute timer compares the resource-plaza view with the
 * _EstadoRecursos snapshot and programs or unprograms resources on terminals through IProgramacion
 * lines. The snapshot and the online-alarm records are written to XML files in OnFinalizar and
 * read back on the next start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using System.Drawing;
using System.Timers;
using System.Threading;

using PAComun;
using PGNucleo;

using BD;

using VoIP;
using Servicio_Telefonia.Drivers_Lineas;
using Eventos;
using PAComun.ServicioTelefonia.Eventos;
using PAComun.Properties;
using System.Data.Linq.SqlClient;
using System.Data.Linq;
using Servicio_Telefonia.IP;

namespace Servicio_Telefonia
{
    /// <summary>
    /// Implements ISustituirExtension so that, when UsarProxyLocal and SaltoEnSIP are both set,
    /// OnIniciar can register this instance with Proxy.SetSustituirExtension and the proxy can ask
    /// it to rewrite dialled extensions.
    /// </summary>
    public class Servicio_Telefonia : PGServicio, ISustituirExtension
    {
        #region Eventos

        /// <summary>
        /// Posted to ask the window to refresh its lines view; OnProcesarEvento marshals the
        /// refresh onto the window's thread.
        /// </summary>
        public class ATEvento_ActualizarEstadoLineas : PGEvento
        {
        }
        /// <summary>
        /// Asks the window to refresh IP state; OnProcesarEvento passes IDLinea unchanged to
        /// FServicio_Telefonia.ActualizarEstadoIP.
        /// </summary>
        public class ATEvento_ActualizarEstadoIP : PGEvento
        {
            public int? IDLinea { get; set; }
        }

        #endregion

        #region Atributos

        /// <summary>
        /// Both stay null until OnIniciar creates them, so the properties below,
        /// TiempoAdicionalFinalizacionServicio and the event handlers depend on OnIniciar having
        /// run.
        /// </summary>
        ATControlLineas _ControlLineas = null;
        ATMonitorCSTA _MonitorCSTA = null;

        /// <summary>
        /// Wrapper written to and read from SAT_AccionesPendientes.xml by SerializarPendientes and
        /// DeserializarPendientes.
        /// </summary>
        public class Pendientes : PGObjetoSerializableXML
        {
            public List<AlarmaEnviadaOnline> AlarmasEnviadasOnline { get; set; }
        }

        /// <summary>
        /// One record per notice sent online for a zone. The three dates are matched with a
        /// two-minute tolerance by the Existe... methods, and FechaAceptar and FechaAtender keep
        /// DateTime.MinValue until AceptarAlarmaEnviadaOnline or AtenderAlarmaEnviadaOnline sets
        /// them.
        /// </summary>
        public class AlarmaEnviadaOnline : PGObjetoSerializableXML
        {
            public DateTime FechaAlarma { get; set; }
            public DateTime FechaAceptar { get; set; }
            public DateTime FechaAtender { get; set; }
            public int IDZona { get; set; }
            public int IDAviso { get; set; }
        }


        /// <summary>
        /// DeserializarPendientes replaces this list with the one read from file. Records are
        /// pruned by age in LimpiarAlarmasOnlineAntiguas and by zone in
        /// EliminarAlarmasEnviadasOnline.
        /// </summary>
        List<AlarmaEnviadaOnline> _AlarmasOnline = new List<AlarmaEnviadaOnline>();

        #endregion

        #region Propiedades

        internal ATControlLineas ControlLineas { get { return _ControlLineas; } }
        internal ATMonitorCSTA MonitorCSTA { get { return _MonitorCSTA; } }

        /// <summary>
        /// Tells the base class which type to deserialize the stored configuration into;
        /// MiConfiguracion casts it back with as, so it yields null if the stored object is of
        /// another type.
        /// </summary>
        protected override Type ClaseConfiguracion { get { return typeof(PAComun.ServicioTelefonia.ConfiguracionServicioTelefonia); } }

        public PAComun.ServicioTelefonia.ConfiguracionServicioTelefonia MiConfiguracion { get { return Configuracion as PAComun.ServicioTelefonia.ConfiguracionServicioTelefonia; } }

        /// <summary>
        /// Rebuilds the line list in the configuration from the live lines and then persists it.
        /// Clearing first means lines removed from ControlLineas also disappear from the saved
        /// list. The controller is notified only after EscribirConfiguracionBD, so it reacts to a
        /// configuration that is already stored.
        /// </summary>
        internal void GrabarConfiguracion()
        {
            MiConfiguracion.Lineas.Clear();
            // Each entry keeps the line's GUID, extension, full runtime type name and its own XML
            // configuration, which is what CrearLineas receives on the next start or Reiniciar.
            foreach (ATLinea l in this.ControlLineas.Lineas)
            {
                PAComun.ServicioTelefonia.ConfiguracionServicioTelefonia.ConfigLinea cl = new PAComun.ServicioTelefonia.ConfiguracionServicioTelefonia.ConfigLinea();
                cl.GUID = l.GUID;
                cl.Extension = l.Extension;
                cl.TipoLinea = l.GetType().FullName;
                cl.Configuracion = l.ConfiguracionXML;
                MiConfiguracion.Lineas.Add(cl);
            }
            EscribirConfiguracionBD();
            this.ControlLineas.OnConfiguracionCambiada();
        }

        public override int IDServicio
        {
            get { return 3; }
        }
        

        public override string Nombre
        {
            get { return global::Servicio_Telefonia.Properties.Resources.Servicio_Telefonia_ServicioDeComunicaciones; }
        }

        public override string Descripcion
        {
            get { return global::Servicio_Telefonia.Properties.Resources.Servicio_Telefonia_ControlDeComunicacionPorTelefonia; }
        }

        public override Image Imagen
        {
            get { return PAComun.Properties.Resources.Servicio_Telefonia; }
        }


        /// <summary>
        /// Extra shutdown time grows with the number of lines at 2.5 per line, truncated to int.
        /// For example, 10 lines give 25, while 7 lines give 17, which is below 20, so the base
        /// value is returned. Before OnIniciar has created the controller, the result is 0.
        /// </summary>
        public override int TiempoAdicionalFinalizacionServicio
        {
            get
            {
                if (ControlLineas != null && ControlLineas.Lineas != null)
                {
                    int tiempo = (int)(ControlLineas.Lineas.Count * 2.5);
                    if (tiempo < 20) return base.TiempoAdicionalFinalizacionServicio;
                    return tiempo;
                }
                return 0;
            }
        }

        /// <summary>
        /// Event types this service subscribes to; a new list is built on each read.
        /// </summary>
        public override List<Type> ClasesEventoRecepcion
        {
            get { 
                List<Type> Clases = new List<Type>() {typeof(PAComun.Clases.PAEvento_NotificacionCambio), 
                                                      typeof(ATEvento_ActualizarEstadoLineas),
                                                      typeof(ATEvento_ActualizarEstadoIP),
                                                      typeof(ATMonitorCSTA.ATEventoActualizarCSTA),
                                                      typeof(PAComun.ServicioVoz.SVRespuestaAudioGenerado),
                                                      typeof(PAComun.ServicioVoz.SVSolicitarMensajesPregrabados)
                };
                // Adds whatever event types ATControlLineas reports for its line drivers, so
                // driver events are delivered here and reach ControlLineas.OnEventoRecibido.
                Clases.AddRange(ATControlLineas.OnPeticionEventos());
                Clases.Add(typeof(PAComun.SistemaAvisos.SAEvento_NuevaAccionPendiente));
                Clases.Add(typeof(PAComun.SistemaAvisos.SAEvento_AccionRealizada));
                Clases.Add(typeof(PAComun.Clases.Areas.SistemaAvisos.Eventos.SAEvento_DisparoAvisoFinalizado));
                Clases.Add(typeof(PAComun.SistemaAvisos.SAEvento_AvisoEliminado));
                Clases.Add(typeof(Eventos.PGEvento_InformacionServicios));
                Clases.Add(typeof(PAComun.SistemaAvisos.SAEvento_InformacionAccionesPendientes));
                Clases.Add(typeof(PAComun.ServicioAlarmas.NotificarCambioTarjetasAtencion));
                Clases.Add(typeof(PGEventoFinAlarmaTerminalExt));

                Clases.Add(typeof(PGEventoFinAlarmaTerminalExt));
                Clases.Add(typeof(PAComun.Clases.EventoRecargarConfiguracionTerminal));
                Clases.Add(typeof(PeticionesHistorico.Eventos.EventoFinPeticionHistorico));
                Clases.Add(typeof(PeticionesHistorico.Eventos.EventoInformacionAlarma));
                Clases.Add(typeof(PeticionesHistorico.Eventos.EventoInformacionTarea));

                Clases.Add(typeof(Eventos.PGEvento_AperturaPuerta));
                return Clases;
            }
        }

        public override bool RequiereLicencia { get { return true; } }

        #endregion

        protected override Type ClaseVentana
        {
            get { return typeof(FServicio_Telefonia); }
        }



        /// <summary>
        /// Creates a throwaway instance of the line type only to obtain a GUID, the given extension
        /// and the type's default XML configuration. The instance is not added to ControlLineas;
        /// CrearLineas later builds the live lines from these configuration entries.
        /// </summary>
        void AnadirLinea(PAComun.ServicioTelefonia.ConfiguracionServicioTelefonia configuracion, Type tipolinea, string Extension)
        {
            ATLinea linea = Activator.CreateInstance(tipolinea) as ATLinea;
            linea.Extension = Extension;
            PAComun.ServicioTelefonia.ConfiguracionServicioTelefonia.ConfigLinea cl = new PAComun.ServicioTelefonia.ConfiguracionServicioTelefonia.ConfigLinea();
            cl.GUID = linea.GUID;
            cl.Extension = linea.Extension;
            cl.TipoLinea = linea.GetType().FullName;
            cl.Configuracion = linea.ConfiguracionXML;
            configuracion.Lineas.Add(cl);
        }


        /// <summary>
        /// Used only when the configuration holds no lines at all. It appends 16 entries in the
        /// order shown, and the extensions are stored as strings.
        /// </summary>
        void CrearLineasPorDefecto(PAComun.ServicioTelefonia.ConfiguracionServicioTelefonia configuracion)
        {
            // Lineas LPU 54
            AnadirLinea(configuracion, typeof(LineaLlamar), "1111");
            AnadirLinea(configuracion, typeof(LineaLlamar), "1112");
            AnadirLinea(configuracion, typeof(LineaLlamar), "1113");
            AnadirLinea(configuracion, typeof(LineaLlamar), "1114");

            // Lineas LPU 753
            AnadirLinea(configuracion, typeof(LineaFenbenia), "1222");
            AnadirLinea(configuracion, typeof(LineaFenbenia), "1223");
            AnadirLinea(configuracion, typeof(LineaFenbenia), "1224");
            AnadirLinea(configuracion, typeof(LineaFenbenia), "1225");

            // Lineas LPU 754
            AnadirLinea(configuracion, typeof(LineaVozNX0015), "1333");
            AnadirLinea(configuracion, typeof(LineaVozNX0015), "1334");
            AnadirLinea(configuracion, typeof(LineaVozNX0015), "1335");
            AnadirLinea(configuracion, typeof(LineaVozNX0015), "1336");

            // Lineas codificar LPU 54
            AnadirLinea(configuracion, typeof(LineaCodificar), "1900");            
            AnadirLinea(configuracion, typeof(LineaCodificar), "1901");
            
            AnadirLinea(configuracion, typeof(LineaAsignar), "1990");
            AnadirLinea(configuracion, typeof(LineaAsignar), "1991");
        }



        /// <summary>
        /// Deletes every file in the directory that matches the wildcard pattern. The path is
        /// relative, so it resolves against the process's current directory, and Directory.GetFiles
        /// throws if the directory does not exist.
        /// </summary>
        void Borrar(string path, string archivos)
        {
            foreach (string unfichero in Directory.GetFiles(path, archivos))
                File.Delete(unfichero);
        }

        void BorrarBackupsRaros()
        {
            Borrar("SIPDB", "__*");
        }

        /// <summary>
        /// Keeps the SIPDB database files only as a complete set of four. With any other count, all
        /// of them are deleted: for example, three files present means all three go, and zero files
        /// means nothing happens.
        /// </summary>
        void ComprobarBDSIP()
        {
            if (Directory.GetFiles("SIPDB", "*.db").Length != 4)
            {
                Borrar("SIPDB", "*.db");
            }
        }

        /// <summary>
        /// Order matters here. The codification lists are built before any event can add to them,
        /// the proxy is up before the lines are created, and the lines exist before the proxy's
        /// extension callback and the timers can use them.
        /// </summary>
        protected override void OnIniciar()
        {
            // Creates _Alarmas and _Tareas, which NuevaAlarmaTerminal, NuevaTareaTerminal and the
            // Get...ByIdTerminal methods read without null checks.
            InicializarObjetosPendientesCodificar();
            _ControlLineas = new ATControlLineas(this);
            _MonitorCSTA = new ATMonitorCSTA(this);            
            using (BDDataContext dc = new BDDataContext())
            {
                try
                {
                    // Loads the resource-plaza snapshot written by OnFinalizar. On any failure,
                    // such as a missing or unreadable file, it falls back to the current view, so
                    // the first ComprobarActualizacionRecursos pass finds no differences to
                    // program.
                    _EstadoRecursos = (List<VREC_RecursoPlaza>)PGObjetoSerializableXML.DeserializarFichero(typeof(List<VREC_RecursoPlaza>), "SAT_EstadoRecursos.xml");
                }
                catch {
                    
                    _EstadoRecursos = dc.VREC_RecursoPlazas.ToList();
                }

                // PuertoBase is static on ATControlLineas and is set before Iniciar and
                // CrearLineas.
                ATControlLineas.PuertoBase = MiConfiguracion.PuertoBase;

                if (MiConfiguracion.UsarProxyLocal)
                {
                    try
                    {
                        // Cleanup errors, such as a missing SIPDB directory, are ignored so that
                        // the proxy still starts.
                        BorrarBackupsRaros();
                        ComprobarBDSIP();
                    }
                    catch
                    {

                    }

                    if (!String.IsNullOrEmpty(MiConfiguracion.IPForzada))
                    {
                        // The forced interface is applied before InitProxy, so the proxy starts
                        // bound to it.
                        Proxy.SetInterface(MiConfiguracion.IPForzada);
                    }

                    Proxy.InitProxy();

                    // Polls IsInited in a tight loop for up to 10 seconds with no sleep, then
                    // carries on whether or not the proxy reports ready.
                    DateTime ini = DateTime.Now;
                    while ((DateTime.Now - ini).TotalSeconds < 10)
                    {
                        if (Proxy.IsInited()) break;
                    }
                }

                // Iniciar runs before CrearLineas. The default lines are added just before
                // CrearLineas, so an empty configuration still yields lines. They are added only
                // in memory and reach the database through a later EscribirConfiguracionBD call,
                // such as the one below when TiposAlarma is empty.
                ControlLineas.Iniciar();

                if (MiConfiguracion.Lineas.Count == 0)
                    CrearLineasPorDefecto(MiConfiguracion);

                ControlLineas.CrearLineas(MiConfiguracion.Lineas);
                ControlLineas.IniciaComprobacionLineas();

                if (MiConfiguracion.UsarProxyLocal && MiConfiguracion.SaltoEnSIP)
                {
                    // Registered after CrearLineas because SustituirExtension walks
                    // ControlLineas.Lineas.
                    Proxy.SetSustituirExtension(this);
                }

                // Online-alarm records are restored before the periodic timer starts, since each
                // ComprobacionPeriodica pass prunes that list.
                DeserializarPendientes();

                // With AutoReset false and Start called again in the handler's finally, passes
                // never overlap; the first pass runs 10 seconds after start.
                _TimerActualizar = new System.Timers.Timer(10 * 1000);
                _TimerActualizar.Elapsed += new ElapsedEventHandler(ComprobacionPeriodica);
                _TimerActualizar.AutoReset = false;
                _TimerActualizar.Start();

                // The interval is 24 * 60 * 1000 ms, which is 24 minutes, not a day. The handler
                // restarts this timer in finally after each pass.
                _TimerActualizacionHoraria = new System.Timers.Timer(24 * 60 * 1000);
                _TimerActualizacionHoraria.Elapsed += new ElapsedEventHandler(OnActualizacionHoraria);
                _TimerActualizacionHoraria.AutoReset = false;
                _TimerActualizacionHoraria.Start();

                // Runs one check synchronously on start, so the first pass does not wait for the
                // timer.
                ComprobarActualizacionHoraria();

                if (MiConfiguracion.AutoTeleprogramacion)
                {
                    // Created only when AutoTeleprogramacion is set. Otherwise the field stays
                    // null, which both OnFinalizar and the handler's finally block check.
                    _TimerConfiguracion = new System.Timers.Timer(60 * 1000);
                    _TimerConfiguracion.Elapsed += new ElapsedEventHandler(ComprobarActualizacionRecursos);
                    _TimerConfiguracion.AutoReset = false;
                    _TimerConfiguracion.Start();
                }


                // A null TiposAlarma is replaced with an empty list, which the next check then
                // treats like an empty configuration.
                if (MiConfiguracion.ConfiguracionCSTA.TiposAlarma == null)
                {
                    MiConfiguracion.ConfiguracionCSTA.TiposAlarma = new List<PAComun.ServicioTelefonia.ConfiguracionServicioTelefonia.TerminalVirtual>();
                }

                // When there are no alarm types, the CSTA monitor fills in its defaults and the
                // whole configuration is written back to the database.
                if (MiConfiguracion.ConfiguracionCSTA.TiposAlarma.Count == 0)
                {
                    _MonitorCSTA.InicializarConfiguracion();
                    EscribirConfiguracionBD();
                }

                if (MiConfiguracion.MonitorizacionCSTA)
                {
                    _MonitorCSTA.Iniciar();
                }

                ((FServicio_Telefonia)Ventana).OnIniciar();
                // The window is told about the start last, once lines, timers and CSTA state are
                // in place.
                Ventana.ActualizarControles(this);
            }
        }

        /// <summary>
        /// The finally block re-arms the timer even when the check throws. Copying the field to a
        /// local first means the null test and the Start call use the same reference even if
        /// OnFinalizar clears the field in between.
        /// </summary>
        void OnActualizacionHoraria(object sender, ElapsedEventArgs e)
        {
            try
            {
                ComprobarActualizacionHoraria();
            }
            finally
            {
                System.Timers.Timer timer = _TimerActualizacionHoraria;
                if (timer != null)
                    timer.Start();
            }
        }

        /// <summary>
        /// Uses the first resource of type -60 and casts its configuration to ConfiguracionHoraria.
        /// If there is no such resource or its configuration is null, nothing happens; otherwise
        /// ActualizarHorasEstacion does the work.
        /// </summary>
        void ComprobarActualizacionHoraria()
        {
            using (BDDataContext dc = new BDDataContext())
            {
                REC_Recurso recurso = dc.REC_Recursos.FirstOrDefault(x => x.IDTipoRecurso == -60);
                PAComun.ConfiguracionRecursosXML.ConfiguracionHoraria Conf = null;
                if (recurso != null)
                {
                    Conf = (PAComun.ConfiguracionRecursosXML.ConfiguracionHoraria)recurso.LeerConfiguracion();
                }
                if (Conf != null)
                {
                    Conf.ActualizarHorasEstacion();
                }
            }
        }


        /// <summary>
        /// Shutdown order: save the snapshot, close the window, dispose the timers, save the
        /// online-alarm records, stop CSTA, finalize the lines and then stop the proxy. Only
        /// ThreadAbortException is caught here; any other exception leaves the method at the step
        /// that threw.
        /// </summary>
        protected override void OnFinalizar()
        {
            try
            {
                // Written so that the next OnIniciar compares the view against the state at
                // shutdown.
                PGObjetoSerializableXML.SerializarAFichero(_EstadoRecursos, "SAT_EstadoRecursos.xml");
                (Ventana as FServicio_Telefonia).FinVentana();
                _TimerActualizar.Dispose();
                _TimerActualizar = null;

                // The configuration and hourly timers can be null (the first when
                // AutoTeleprogramacion is off), so they are checked before disposal.
                if (_TimerConfiguracion != null)
                {
                    _TimerConfiguracion.Dispose();
                    _TimerConfiguracion = null;
                }

                if (_TimerActualizacionHoraria != null)
                {
                    _TimerActualizacionHoraria.Dispose();
                    _TimerActualizacionHoraria = null;
                }

                SerializarPendientes();

                if (MiConfiguracion.MonitorizacionCSTA)
                    _MonitorCSTA.Detener();

                ControlLineas.Finalizar();

                if (Proxy.IsInited()) Proxy.StopProxy();

            }
            catch (ThreadAbortException te)
            {
                // After an abort, the proxy is still stopped if it is running.
                PGLog.LogError("Servicio de telefon\u00eda abortado", te);
                if (Proxy.IsInited()) Proxy.StopProxy();
            }
        }


        /// <summary>
        /// Applies a changed configuration without restarting the service. It stops CSTA and the
        /// lines, switches the proxy on or off to match UsarProxyLocal, then recreates the lines
        /// from MiConfiguracion.Lineas. Unlike OnIniciar, it does not add default lines, register
        /// SetSustituirExtension or touch the timers.
        /// </summary>
        internal void Reiniciar()
        {
            if (MiConfiguracion.MonitorizacionCSTA)
                _MonitorCSTA.Detener();

            ControlLineas.Finalizar();


            // Stops a running proxy only when the configuration no longer asks for a local one;
            // the next check starts it when it is wanted but not yet running.
            if (Proxy.IsInited() && !(MiConfiguracion.UsarProxyLocal))
                Proxy.StopProxy();

            if (!Proxy.IsInited() && MiConfiguracion.UsarProxyLocal)
                Proxy.InitProxy();

            ControlLineas.Iniciar();

            ControlLineas.CrearLineas(MiConfiguracion.Lineas);
            ControlLineas.IniciaComprobacionLineas();

            if (MiConfiguracion.MonitorizacionCSTA)
                _MonitorCSTA.Iniciar();
        }

        /// <summary>
        /// Dispatches on the runtime type of the event. Every branch except PGEvento_AperturaPuerta
        /// and a NuevaAccionPendiente whose Aviso is null falls through to
        /// ControlLineas.OnEventoRecibido at the end, so line drivers also see the events handled
        /// here.
        /// </summary>
        protected override void OnProcesarEvento(PGEvento evento)
        {
            if (!(evento is PGEvento_Timer1s))
                Console.WriteLine(evento.ToString());

            if (evento is ATEvento_ActualizarEstadoLineas)
            {
                FServicio_Telefonia ventana = (FServicio_Telefonia)(Ventana);
                // Control.Invoke runs the refresh on the window's UI thread and blocks this thread
                // until it finishes.
                ventana.Invoke(new Action(() =>
                {
                    ventana.ActualizarEstadoLineas();
                }));
            }
            else if (evento is ATMonitorCSTA.ATEventoActualizarCSTA)
            {
                FServicio_Telefonia ventana = (FServicio_Telefonia)(Ventana);
                ventana.Invoke(new Action(() =>
                {
                    ventana.ActualizarEstadoCSTA();
                }));
            }
            else if (evento is PAComun.ServicioVoz.SVRespuestaAudioGenerado)
            {
                ControlLineas.OnMensajeAudioRecibido(evento as PAComun.ServicioVoz.SVRespuestaAudioGenerado);
            }
            else if (evento is PAComun.ServicioVoz.SVSolicitarMensajesPregrabados)
            {
                ControlLineas.OnPeticionMensajesPregrabados();
            }
            else if (evento is PAComun.SistemaAvisos.SAEvento_NuevaAccionPendiente)
            {
                PAComun.SistemaAvisos.SAEvento_NuevaAccionPendiente accion = evento as PAComun.SistemaAvisos.SAEvento_NuevaAccionPendiente;
                if (accion.Aviso == null)
                    return;
                // Notices of type 3 also go to the CSTA monitor when monitoring is on; every
                // notice with an Aviso then goes to ProcesarEventoNuevaAccionPendiente.
                if (accion.Aviso.IDTipoAviso == 3 && MiConfiguracion.MonitorizacionCSTA)
                    _MonitorCSTA.OnNuevaAccionPendiente(accion);

                ProcesarEventoNuevaAccionPendiente(accion);
            }
            else if (evento is PAComun.Clases.Areas.SistemaAvisos.Eventos.SAEvento_DisparoAvisoFinalizado)
            {
                ProcesarEventoDisparoAvisoFinalizado(evento as PAComun.Clases.Areas.SistemaAvisos.Eventos.SAEvento_DisparoAvisoFinalizado);
            }
            else if (evento is PAComun.ServicioAlarmas.NotificarCambioTarjetasAtencion)
            {
                using (BDDataContext dc = new BDDataContext())
                {
                    // Only zoned Fenbenia 754 terminals of type -5 get card-permission
                    // reprogramming, and only when the alarm service (ID 5) has
                    // ProgramarPermisosTarjetas set. Type -44 terminals are always reprogrammed.
                    // If a -5 resource has no Terminal configuration, Conf is null and the check
                    // throws.
                    foreach (REC_Recurso t in dc.REC_Recursos.Where(x => x.IDTipoRecurso == -5 && x.PLA_Zona != null)) 
                    {
                        PAComun.ConfiguracionRecursosXML.Terminal Conf = t.LeerConfiguracion() as PAComun.ConfiguracionRecursosXML.Terminal;
                        if (Conf.TipoTerminal == PAComun.ConfiguracionRecursosXML.Terminal.TipoModeloTerminal.Fenbenia_754)
                        {
                            PGT_Servicio servicioAlarmas = dc.PGT_Servicios.FirstOrDefault(x => x.ID == 5);
                            if (servicioAlarmas != null && ((PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.ConfiguracionServicio.ConfiguracionServicioAlarmasResidenciales)servicioAlarmas.LeerConfiguracion()).ProgramarPermisosTarjetas){
                                // Each matching terminal is teleprogrammed with code 9006 through
                                // the line controller.
                                ControlLineas.Teleprogramar(t.ID, 9006);
                            }  
                        }
                    }

                    // Type -44 resources with a zone are teleprogrammed with the same code, with
                    // no model or alarm-service check.
                    foreach (REC_Recurso t in dc.REC_Recursos.Where(x => x.IDTipoRecurso == -44 && x.PLA_Zona != null))
                    {
                        ControlLineas.Teleprogramar(t.ID, 9006);  
                    }
                }
            }
            else if (evento is ATEvento_ActualizarEstadoIP)
            {
                FServicio_Telefonia ventana = (FServicio_Telefonia)(Ventana);
                ventana.Invoke(new Action(() =>
                {
                    ventana.ActualizarEstadoIP((evento as ATEvento_ActualizarEstadoIP).IDLinea);
                }));
            }
            else if (evento is PAComun.Clases.PAEvento_NotificacionCambio)
            {
                if ((evento as PAComun.Clases.PAEvento_NotificacionCambio).Tipo == PAComun.Clases.PAEvento_NotificacionCambio.TipoNotificacion.TrabajadoresGruposTareasAlarmasCambiados)
                {
                    // Clearing the caches makes the next GetIdSupervisoresAlarmas and
                    // GetIdSupervisoresTareas call reload them from the database.
                    _SupervisoresAlarmas = null;
                    _SupervisoresTareas = null;
                }
            }
            else if (evento is PGEvento_AperturaPuerta)
            {
                // The door event reaches the lines only when the person is a worker, the resource
                // exists and has a zone, and GetTerminal finds a terminal for that zone or one of
                // its parents. Otherwise it returns silently and OnEventoRecibido is not called.
                PGEvento_AperturaPuerta eventoAperturaPuerta = evento as PGEvento_AperturaPuerta;

                using (BDDataContext dc = new BDDataContext())
                {
                    TRA_Trabajador un = dc.TRA_Trabajadors.FirstOrDefault(x => x.IDPersona == eventoAperturaPuerta.IDPersona);
                    if (un == null)
                        return;

                    REC_Recurso BiometricoPuerta = dc.REC_Recursos.FirstOrDefault(x => x.ID == eventoAperturaPuerta.IDRecurso);
                    if (BiometricoPuerta == null)
                        return;

                    if (BiometricoPuerta.IDZona.HasValue == false)
                        return;

                    REC_Recurso TerminalAsociadoPuerta = GetTerminal(BiometricoPuerta.IDZona.Value);
                    if (TerminalAsociadoPuerta == null)
                        return;

                    ControlLineas.NotificarAcceso(eventoAperturaPuerta.IDPersona, TerminalAsociadoPuerta.ID, eventoAperturaPuerta.SoloInicioSesion);
                }
                return;
            }

            ControlLineas.OnEventoRecibido(evento);
        }


        /// <summary>
        /// Decides from the first profile, in the user's profile order, whose SAT_GrupoTrabajador
        /// exists and has a configuration. For example, with profiles [4, 7], where group 4 has no
        /// configuration and group 7 allows attending, the result is true. It returns false when
        /// there is no worker or no profile qualifies.
        /// </summary>
        static bool PuedeAtenderAlarmas(int idTrabajador)
        {
            using (BDDataContext dc = new BDDataContext())
            {
                PAComun.ServicioAlarmas.ConfiguracionGrupoTrabajador ConfiguracionGrupo = null;
                TRA_Trabajador trabajador = dc.TRA_Trabajadors.FirstOrDefault(x => x.IDPersona == idTrabajador );

                if (trabajador == null) return false;

                foreach (int idGrupo in trabajador.PGT_Usuario.PGT_Usuario_Perfils.Select(z => z.IDPerfil).ToList())
                {
                    SAT_GrupoTrabajador grupo = dc.SAT_GrupoTrabajadors.FirstOrDefault(x => x.IDGrupoTrabajador == idGrupo);

                    if (grupo != null && grupo.Configuracion != null)
                    {
                        if (ConfiguracionGrupo == null)
                            ConfiguracionGrupo = grupo.LeerConfiguracion();

                        return ConfiguracionGrupo.PuedeAtenderAlarmas;
                    }
                }
                return false;
            }
        }

        internal void EnviarEvento(PGEvento evento)
        {
            Servidor.EnviarEvento(this, evento);
        }

        #region Gestión de pendientes

        /// <summary>
        /// Builds a CrearAlarma event and returns its GUID so callers can match later events to
        /// this request. SinAudio is true when audio is not wanted or actions are not executed:
        /// abrirAudio true with ejecutarAcciones false still gives SinAudio true. With no line,
        /// LineaOrigen keeps its default.
        /// </summary>
        internal Guid CrearAlarma(ATLinea linea, PAComun.SistemaAvisos.SAAviso aviso, bool ejecutarAcciones, bool esRedisparo, bool abrirAudio, string textoCorto, int? IDTerminalOrigen, string extension, SBA_TipoAlarma.EnumTipoSistema tipoAlarma, List<int> terminalesDestino, string nombreOrigen)
        {
            PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos.CrearAlarma evento = new PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos.CrearAlarma();
            evento.Aviso = aviso;
            if (linea != null)
                evento.LineaOrigen = linea.GUID;
            evento.EjecutarAcciones = ejecutarAcciones;
            evento.EsRedisparo = esRedisparo;
            evento.SinAudio = (!abrirAudio || !ejecutarAcciones);
            evento.DescripcionAlarmaCorto = textoCorto;
            evento.IDTerminalOrigen = IDTerminalOrigen;
            evento.ExtensionOrigen = extension;
            evento.TipoAlarma = (int)tipoAlarma;
            evento.IDRecursosDestino = terminalesDestino;
            evento.NombreOrigen = nombreOrigen;
            evento.GuidAlarma = "";

            Servidor.EnviarEvento(this, evento);
            return evento.GUID;
        }

        /// <summary>
        /// Same as CrearAlarma but takes the origin line's GUID directly, so a caller without an
        /// ATLinea, or with a null id, can raise the alarm.
        /// </summary>
        internal Guid CrearAlarmaGuid(Guid? idLinea, PAComun.SistemaAvisos.SAAviso aviso, bool ejecutarAcciones, bool esRedisparo, bool abrirAudio, string textoCorto, int? IDTerminalOrigen, string extension, SBA_TipoAlarma.EnumTipoSistema tipoAlarma, List<int> terminalesDestino, string nombreOrigen)
        {
            PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos.CrearAlarma evento = new PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos.CrearAlarma();
            evento.Aviso = aviso;
            evento.LineaOrigen = idLinea;
            evento.EjecutarAcciones = ejecutarAcciones;
            evento.EsRedisparo = esRedisparo;
            evento.SinAudio = (!abrirAudio || !ejecutarAcciones);
            evento.DescripcionAlarmaCorto = textoCorto;
            evento.IDTerminalOrigen = IDTerminalOrigen;
            evento.ExtensionOrigen = extension;
            evento.TipoAlarma = (int)tipoAlarma;
            evento.IDRecursosDestino = terminalesDestino;
            evento.NombreOrigen = nombreOrigen;
            evento.GuidAlarma = "";
            Servidor.EnviarEvento(this, evento);
            return evento.GUID;
        }

        /// <summary>
        /// Convenience overload with defaults for the trailing arguments; it sends no destination
        /// list (null) and discards the returned GUID.
        /// </summary>
        internal void CrearAlarmaGuid(Guid? idLinea, PAComun.SistemaAvisos.SAAviso aviso, bool ejecutarAcciones, bool esRedisparo, bool abrirAudio, string textoCorto, int? IDTerminalOrigen = null, string extension = null, SBA_TipoAlarma.EnumTipoSistema tipoAlarma = SBA_TipoAlarma.EnumTipoSistema.ALARMA, string nombre = null)
        {
            CrearAlarmaGuid(idLinea, aviso, ejecutarAcciones, esRedisparo, abrirAudio, textoCorto, IDTerminalOrigen, extension, tipoAlarma, null, nombre);
        }

        /// <summary>
        /// Returns the event's GUID so the caller can correlate the codification result;
        /// EjecutarAtencion below returns nothing.
        /// </summary>
        internal Guid EjecutarCodificacion(PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Codificacion codificacion)
        {
            PAComun.ServicioAlarmas.GenerarCodificacion evento = new PAComun.ServicioAlarmas.GenerarCodificacion();
            evento.Codificacion = codificacion;
            Servidor.EnviarEvento(this, evento);
            return evento.GUID;
        }

        internal void EjecutarAtencion(PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion atencion)
        {

            PAComun.ServicioAlarmas.GenerarAtencion evento = new PAComun.ServicioAlarmas.GenerarAtencion();
            evento.Atencion = atencion;
            Servidor.EnviarEvento(this, evento);

        }

        public void EjecutarAceptar(PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Aceptacion aceptacion)
        {
            PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos.GenerarAceptacion evento = new PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos.GenerarAceptacion();
            evento.Aceptacion = aceptacion;
            Servidor.EnviarEvento(this, evento);
        }

        /// <summary>
        /// Matches a record for the zone whose alarm time is within two minutes on either side.
        /// With a stored time of 10:00:00, a query for 10:01:30 matches (1.5 minutes), but 10:02:00
        /// does not, because the test is strictly less than 2.
        /// </summary>
        internal bool ExisteAlarmaEnviadaOnline(int IDZona,DateTime fecha)
        {
            return _AlarmasOnline.Where(x => x.IDZona == IDZona && Math.Abs((x.FechaAlarma - fecha).TotalMinutes) < 2).Count() != 0;
        }
        /// <summary>
        /// IDZona is nullable here while the stored IDZona is int, so a null zone never compares
        /// equal and the method returns false.
        /// </summary>
        internal bool ExisteAceptarEnviadaOnline(int? IDZona, DateTime fecha)
        {
            return _AlarmasOnline.Where(x => x.IDZona == IDZona && Math.Abs((x.FechaAceptar - fecha).TotalMinutes) < 2).Count() != 0;
        }
        internal bool ExisteAtenciónEnviadaOnline(int IDZona, DateTime fecha)
        {
            return _AlarmasOnline.Where(x => x.IDZona == IDZona && Math.Abs((x.FechaAtender - fecha).TotalMinutes) < 2).Count() != 0;
        }
        
        /// <summary>
        /// Appends without checking for duplicates, so the same zone and time can be recorded
        /// twice; the accept and attend dates start at DateTime.MinValue.
        /// </summary>
        internal void AñadirAlarmaEnviadaOnline(int IDZona, DateTime fecha, int IDAviso)
        {
            AlarmaEnviadaOnline alarmaOnline = new AlarmaEnviadaOnline();
            alarmaOnline.IDZona = IDZona;
            alarmaOnline.FechaAlarma = fecha;
            alarmaOnline.IDAviso = IDAviso;
            _AlarmasOnline.Add(alarmaOnline);
        }
        /// <summary>
        /// Only the first record with that IDAviso is updated; if there is none, the call does
        /// nothing.
        /// </summary>
        internal void AtenderAlarmaEnviadaOnline(int IDAviso,DateTime fechaAtencion)
        {
            AlarmaEnviadaOnline alarmaOnline = _AlarmasOnline.FirstOrDefault(x => x.IDAviso == IDAviso);
            if (alarmaOnline != null)
            {
                alarmaOnline.FechaAtender = fechaAtencion;
            }
        }
        internal void AceptarAlarmaEnviadaOnline(int IDAviso, DateTime fechaAceptar)
        {
            AlarmaEnviadaOnline alarmaOnline = _AlarmasOnline.FirstOrDefault(x => x.IDAviso == IDAviso);
            if (alarmaOnline != null)
            {
                alarmaOnline.FechaAceptar = fechaAceptar;
            }
        }
        internal void EliminarAlarmasEnviadasOnline(int IDZona)
        {
            // ToList takes a copy first, so removing items does not modify the sequence being
            // enumerated.
            foreach (AlarmaEnviadaOnline alarmaOnline in _AlarmasOnline.Where(x => x.IDZona == IDZona).ToList())
            {
                _AlarmasOnline.Remove(alarmaOnline);
            }
        }

        /// <summary>
        /// Serializes the live list under a lock on the list object itself, wrapped in Pendientes.
        /// </summary>
        void SerializarPendientes()
        {
            lock (_AlarmasOnline)
            {

                PGObjetoSerializableXML.SerializarAFichero(new Pendientes()
                {
                    AlarmasEnviadasOnline = _AlarmasOnline,
                }, "SAT_AccionesPendientes.xml");
            }
        }

        /// <summary>
        /// On any read or cast failure, the service starts with an empty list instead of failing
        /// OnIniciar.
        /// </summary>
        void DeserializarPendientes()
        {
            try
            {
                Pendientes pendientes = (Pendientes)PGObjetoSerializableXML.DeserializarFichero(typeof(Pendientes), "SAT_AccionesPendientes.xml");
                lock (_AlarmasOnline)
                {
                    _AlarmasOnline = pendientes.AlarmasEnviadasOnline;
                }
            }
            catch
            {
                _AlarmasOnline = new List<AlarmaEnviadaOnline>();
            }
        }

        /// <summary>
        /// Age is measured only from FechaAlarma: a record from 49 hours ago is dropped even if it
        /// was accepted recently. ToList copies before removal.
        /// </summary>
        void LimpiarAlarmasOnlineAntiguas()
        {
            foreach (AlarmaEnviadaOnline alarma in _AlarmasOnline.Where(x => (DateTime.Now - x.FechaAlarma).TotalHours > 48).ToList())
            {
                _AlarmasOnline.Remove(alarma);
            }
        }

        #endregion

        /// <summary>
        /// Each pass, about every 10 seconds, prunes old online records and then lets the
        /// controller do its periodic work. Errors are logged, and the finally block always re-arms
        /// the timer.
        /// </summary>
        void ComprobacionPeriodica(object param, ElapsedEventArgs ev)
        {
            try
            {
                LimpiarAlarmasOnlineAntiguas();
                ControlLineas.ActualizacionPeriodica();
            }
            catch (Exception oEx1)
            {
                PGLog.LogError("Error en servicio [" + Nombre + "]: " + oEx1.Message, oEx1);
            }
            finally
            {
                _TimerActualizar.Start();
            }
        }

        /// <summary>
        /// Finds the Fenbenia 754 terminal whose programmed list holds this resource, so it can be
        /// cleared from its old terminal after a zone change. Only the first such terminal is
        /// returned.
        /// </summary>
        REC_Recurso BuscarTerminalAnterior(BDDataContext dc, REC_Recurso recursoAnt)
        {
            // Checks every resource of types -5, -26 and -44 and reads each one's configuration;
            // the scan stops at the first terminal whose programmed list holds the resource.
            foreach (REC_Recurso rec in dc.REC_Recursos.Where(x=>x.IDTipoRecurso == -5 || x.IDTipoRecurso == -26 || x.IDTipoRecurso == -44))
            {
                PAComun.ConfiguracionRecursosXML.Terminal Conf = rec.LeerConfiguracion() as PAComun.ConfiguracionRecursosXML.Terminal;
                if (Conf != null && Conf.TipoTerminal == PAComun.ConfiguracionRecursosXML.Terminal.TipoModeloTerminal.Fenbenia_754)
                {
                    PAComun.ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia ConfI = Conf.ConfiguracionTerminal as PAComun.ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia;
                    if (ConfI != null)
                    {
                        if (ConfI.RecursosProgramados.Exists(x => x.IDRecurso == recursoAnt.ID))
                        {
                            return rec;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Runs every minute when AutoTeleprogramacion is set, in three phases. It applies the
        /// change flags from REC_EstadoConfiguracionRecursos and saves the cleared flags. It then
        /// compares the resource-plaza view with the _EstadoRecursos snapshot to program new
        /// placements and unprogram vanished ones. Finally it replaces the snapshot and notifies
        /// the controller. Each resource's failure is logged, and the loop moves on to the next
        /// resource.
        /// </summary>
        void ComprobarActualizacionRecursos(object param, ElapsedEventArgs ev)
        {
            try
            {
                BDDataContext dc = new BDDataContext();
                bool realizarCambios = false;

                ///////  CAMBIOS RECURSOS
                foreach (REC_EstadoConfiguracionRecurso recursocambiado in dc.REC_EstadoConfiguracionRecursos.Where(x =>
                       x.REC_Recurso.IDTipoRecurso == -5 || x.REC_Recurso.IDTipoRecurso == -26 ||
                       x.REC_Recurso.IDTipoRecurso == -44 || (x.REC_Recurso.IDRecursoPadre != null &&
                       (x.REC_Recurso.IDRecursoPadreREC_Recurso.IDTipoRecurso == -5 || x.REC_Recurso.IDRecursoPadreREC_Recurso.IDTipoRecurso == -26 || x.REC_Recurso.IDRecursoPadreREC_Recurso.IDTipoRecurso == -44))
                       || x.REC_Recurso.IDTipoRecurso == -3))
                {
                    try
                    {
                        // CambioConfiguracion is cleared only when ProgramarRecurso returns true.
                        // If no terminal is found, or the terminal has no Terminal configuration,
                        // the flag stays set and the resource is tried again on the next pass.
                        if (recursocambiado.CambioConfiguracion && ProgramarRecurso(recursocambiado.REC_Recurso, DarTerminalRecurso(dc, recursocambiado.REC_Recurso)))
                        {
                            recursocambiado.CambioConfiguracion = false;
                            realizarCambios = true;
                        }

                        // Nuevo follows the same rule: it stays set until programming succeeds.
                        if (recursocambiado.Nuevo && ProgramarRecurso(recursocambiado.REC_Recurso, DarTerminalRecurso(dc, recursocambiado.REC_Recurso)))
                        {
                            recursocambiado.Nuevo = false;
                            realizarCambios = true;
                        }

                        // State -4 unprograms the resource and state -1 programs it; any other
                        // state does nothing. CambioEstado is cleared in every case, whatever
                        // ProgramarRecurso returns.
                        if (recursocambiado.CambioEstado)
                        {
                            if (recursocambiado.REC_Recurso.IDTipoEstadoRecurso == -4)
                                DesprogramarRecurso(recursocambiado.REC_Recurso, DarTerminalRecurso(dc, recursocambiado.REC_Recurso));
                            else if (recursocambiado.REC_Recurso.IDTipoEstadoRecurso == -1)
                                ProgramarRecurso(recursocambiado.REC_Recurso, DarTerminalRecurso(dc, recursocambiado.REC_Recurso));

                            recursocambiado.CambioEstado = false;
                            realizarCambios = true;
                        }

                        if (recursocambiado.CambioAsignacion)
                        {
                            // Takes the two most recent assignments, newest first. With one, the
                            // resource is programmed on the terminal of the person it now belongs
                            // to. With two, asignaciones[1] is the previous holder, so the
                            // resource is first unprogrammed from that person's terminal and then
                            // programmed on the current one. With none, only the flag is cleared.
                            List<REC_HistoricoAsignacionRecurso> asignaciones = dc.REC_HistoricoAsignacionRecursos.Where(x => x.IDRecurso == recursocambiado.REC_Recurso.ID).OrderByDescending(x => x.Fecha).Take(2).ToList();
                            if (asignaciones.Count() == 1)
                            { 
                                if (recursocambiado.REC_Recurso.PAC_Persona != null)
                                    ProgramarRecurso(recursocambiado.REC_Recurso, DarTerminalPorPersona(dc,recursocambiado.REC_Recurso.PAC_Persona));
                            }
                            else if (asignaciones.Count() == 2)
                            {
                                if (asignaciones[1].PAC_Persona!= null)
                                    DesprogramarRecurso(recursocambiado.REC_Recurso, DarTerminalPorPersona(dc, asignaciones[1].PAC_Persona));

                                if (recursocambiado.REC_Recurso.PAC_Persona != null)
                                    ProgramarRecurso(recursocambiado.REC_Recurso, DarTerminalPorPersona(dc, recursocambiado.REC_Recurso.PAC_Persona));
                            }

                            recursocambiado.CambioAsignacion = false;
                            realizarCambios = true;
                        }

                        // Zone change: the resource is removed from whichever terminal lists it in
                        // RecursosProgramados, then programmed on the terminal for its new zone if
                        // it has one. A resource left with no zone is only removed.
                        if (recursocambiado.CambioZona)
                        {
                            REC_Recurso recBuscadoAnt = BuscarTerminalAnterior(dc, recursocambiado.REC_Recurso);
                            if (recBuscadoAnt != null)
                            {
                                DesprogramarRecurso(recursocambiado.REC_Recurso, recBuscadoAnt);
                            }

                            if (recursocambiado.REC_Recurso.PLA_Zona != null)
                            {
                                ProgramarRecurso(recursocambiado.REC_Recurso, DarTerminalRecurso(dc, recursocambiado.REC_Recurso));
                            }

                            recursocambiado.CambioZona = false;
                            realizarCambios = true;
                        }
                    }
                    catch (Exception ee)
                    {
                        PGLog.LogError("Error procesando cambio de recurso " + recursocambiado.IDRecurso, ee);
                    }
                }

                // Handles zone changes for top-level resources, whatever their type, and only
                // unprograms them. Resources already handled in the first loop come back as the
                // same tracked entities within this DataContext, with CambioZona already false, so
                // they are not processed twice.
                foreach (REC_EstadoConfiguracionRecurso recursocambiado in dc.REC_EstadoConfiguracionRecursos.Where(x=>x.REC_Recurso.IDRecursoPadre == null))
                {
                    try
                    {
                        if (recursocambiado.CambioZona)
                        {
                            REC_Recurso recBuscadoAnt = BuscarTerminalAnterior(dc, recursocambiado.REC_Recurso);
                            if (recBuscadoAnt != null)
                            {
                                DesprogramarRecurso(recursocambiado.REC_Recurso, recBuscadoAnt);
                            }

                            recursocambiado.CambioZona = false;
                            realizarCambios = true;
                        }
                    }
                    catch (Exception ee)
                    {
                        PGLog.LogError("Error desasignando recurso " + recursocambiado.IDRecurso, ee);
                    }
                }

                // Flags are saved only if something changed. A failed SubmitChanges is ignored, so
                // the flags stay set in the database and are processed again on the next pass.
                if (realizarCambios)
                {
                    try
                    {
                        dc.SubmitChanges();
                    }
                    catch { }
                }

                ////////  COMPROBAR QUE HAY RECURSOS SIN PROGRAMAR (Nuevos asignados a alguna zona)

                List<VREC_RecursoPlaza> recursosTodos = dc.VREC_RecursoPlazas.ToList();
                // Rows are paired with the snapshot on IDRecurso plus IDPlaza. A pair missing from
                // the snapshot is programmed. A pair whose IDZona changed is unprogrammed and then
                // programmed again.
                foreach(VREC_RecursoPlaza vrec in recursosTodos)
                {
                    try
                    {
                        VREC_RecursoPlaza recAnterior = _EstadoRecursos.FirstOrDefault(x => x.IDRecurso == vrec.IDRecurso && x.IDPlaza == vrec.IDPlaza);
                        if (recAnterior == null)
                        {
                            ProgramarRecurso(dc.REC_Recursos.FirstOrDefault(x => x.ID == vrec.IDRecurso), DarTerminalRecurso(dc, vrec.IDRecurso));
                        }
                        else
                        {
                            if (vrec.IDZona != recAnterior.IDZona)
                            {
                                DesprogramarRecurso(dc.REC_Recursos.FirstOrDefault(x => x.ID == recAnterior.IDRecurso), DarTerminalRecurso(dc, recAnterior.IDRecurso));
                                ProgramarRecurso(dc.REC_Recursos.FirstOrDefault(x => x.ID == vrec.IDRecurso), DarTerminalRecurso(dc, vrec.IDRecurso));
                            }
                        }
                    }
                    catch (Exception ee)
                    {
                        PGLog.LogError("Error programando recurso " + vrec.IDRecurso, ee);
                    }
                }

                // Pairs in the snapshot that are no longer in the view are unprogrammed, but only
                // if the resource row still exists.
                foreach(VREC_RecursoPlaza vrec in _EstadoRecursos)
                {
                    try
                        {
                        bool encontrado = recursosTodos.FirstOrDefault(x => x.IDRecurso == vrec.IDRecurso && x.IDPlaza == vrec.IDPlaza) != null;

                        if (!encontrado)
                        {
                            if (dc.REC_Recursos.FirstOrDefault(x => x.ID == vrec.IDRecurso) != null)
                            {
                                DesprogramarRecurso(dc.REC_Recursos.FirstOrDefault(x => x.ID == vrec.IDRecurso), DarTerminalRecurso(dc, vrec.IDRecurso));
                            }
                        }
                    }
                    catch(Exception ee)
                    {
                        PGLog.LogError("Error desprogramando recurso " + vrec.IDRecurso, ee);
                    }
                }
                // The snapshot is replaced even when some resources failed and were only logged,
                // so the comparison will not report those same differences again.
                _EstadoRecursos = recursosTodos;
                _ControlLineas.ActualizacionRecursos();
            }
            catch (Exception oEx1)
            {
                PGLog.LogError("Error en servicio [" + Nombre + "]: " + oEx1.Message, oEx1);
            }
            finally
            {
                // Re-arms only while the field is set; once OnFinalizar has disposed and nulled
                // it, the chain stops.
                if (_TimerConfiguracion != null)
                    _TimerConfiguracion.Start();
            }
        }

        /// <summary>
        /// Finds the person's zone from the first VPLA_ClienteZonas row for them, then looks for
        /// the terminal of that zone. A person with no zone row yields null.
        /// </summary>
        REC_Recurso DarTerminalPorPersona(BDDataContext dc,PAC_Persona persona)
        {
            VPLA_ClienteZona ZonaPersona = dc.VPLA_ClienteZonas.FirstOrDefault(x => x.IDCliente == persona.ID);

            if (ZonaPersona != null)
            {
                return DarTerminalPorZona(dc, dc.PLA_Zonas.FirstOrDefault(x => x.ID == ZonaPersona.IDZona));
            }

            return null;
        }

        /// <summary>
        /// Returns the first resource of type -5, -26 or -44 whose own zone is the given zone, or
        /// whose zone's children (from PLA_LeerZonasHijas) include it. For example, a terminal in
        /// zone 10 serves a resource in zone 12 if 12 is listed among the children of 10.
        /// </summary>
        REC_Recurso DarTerminalPorZona(BDDataContext dc, PLA_Zona zona)
        {
            return dc.REC_Recursos.FirstOrDefault(x => (x.IDTipoRecurso == -5 || 
                                                        x.IDTipoRecurso == -26 ||
                                                        x.IDTipoRecurso == -44) &&
                                                       (x.IDZona == zona.ID ||
                                                        dc.PLA_LeerZonasHijas(x.IDZona).Select(k => k.IDZona).Contains(zona.ID)));
        }

        /// <summary>
        /// Resolution order: the assigned person's terminal first, and that result is returned even
        /// when it is null. Next, the resource itself if it is of type -5, -26 or -44, then its
        /// parent if the parent is of one of those types, and finally the terminal for its own
        /// zone. Otherwise it returns null.
        /// </summary>
        REC_Recurso DarTerminalRecurso(BDDataContext dc, REC_Recurso recurso)
        {
            if (recurso.PAC_Persona != null)
            {
                return DarTerminalPorPersona(dc,recurso.PAC_Persona);
            }

            if (recurso.IDTipoRecurso == -5 || recurso.IDTipoRecurso == -26 || recurso.IDTipoRecurso == -44 )
            {
                return recurso;
            }
            else if (recurso.IDRecursoPadreREC_Recurso != null)
            {
                if (recurso.IDRecursoPadreREC_Recurso.IDTipoRecurso == -5 || 
                    recurso.IDRecursoPadreREC_Recurso.IDTipoRecurso == -26 || 
                    recurso.IDRecursoPadreREC_Recurso.IDTipoRecurso == -44)
                    return recurso.IDRecursoPadreREC_Recurso;
            }

            if (recurso.PLA_Zona != null)
            {
                return DarTerminalPorZona(dc, recurso.PLA_Zona);
            }

            return null;
        }

        REC_Recurso DarTerminalRecurso(BDDataContext dc, int idRecurso)
        {
            REC_Recurso recurso = dc.REC_Recursos.FirstOrDefault(x => x.ID == idRecurso);
            if (recurso != null)
            {
                return DarTerminalRecurso(dc, recurso);
            }

            return null;
        }

        /// <summary>
        /// An IP line whose IDTerminalPadre is this terminal takes priority. Otherwise the first
        /// line in ControlLineas.Lineas whose ListaTiposConocidos contains the terminal's model is
        /// used. It returns true whenever the terminal has a Terminal configuration, even if no
        /// line matched or the matching line does not implement IProgramacion. That return value is
        /// what lets ComprobarActualizacionRecursos clear the Nuevo and CambioConfiguracion flags.
        /// </summary>
        bool ProgramarRecurso(REC_Recurso recurso, REC_Recurso terminal)
        {
            if (terminal == null || recurso == null)
            {
                return false;
            }

            LineaFenbeniaIP lineaIP = ControlLineas.LineasIP.FirstOrDefault(x => x.IDTerminalPadre == terminal.ID);
            if (lineaIP != null)
            {
                IProgramacion lineaprog = lineaIP as IProgramacion;
                if (lineaprog != null)
                {
                    lineaprog.ProgramarRecurso(recurso, terminal);
                    return true;
                }
            }

            PAComun.ConfiguracionRecursosXML.Terminal Conf = terminal.LeerConfiguracion() as PAComun.ConfiguracionRecursosXML.Terminal;
            if (Conf != null)
            {
                foreach (ATLinea l in ControlLineas.Lineas)
                {
                    if (l.ListaTiposConocidos != null)
                    {
                        if (l.ListaTiposConocidos.Contains((int)Conf.TipoTerminal))
                        {
                            IProgramacion prog = l as IProgramacion;
                            if (prog != null)
                            {
                                prog.ProgramarRecurso(recurso, terminal);
                            }
                            // Stops at the first line that knows the model, even when that line
                            // does not implement IProgramacion.
                            break;
                        }
                    }
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Mirrors ProgramarRecurso but returns nothing. Here the configuration is cast directly,
        /// so a configuration of another type throws InvalidCastException; callers in
        /// ComprobarActualizacionRecursos catch and log it.
        /// </summary>
        void DesprogramarRecurso(REC_Recurso recurso, REC_Recurso terminal)
        {
            if (terminal == null || recurso == null)
            {
                return;
            }

            LineaFenbeniaIP lineaIP = ControlLineas.LineasIP.FirstOrDefault(x => x.IDTerminalPadre == terminal.ID);
            if (lineaIP != null)
            {
                IProgramacion lineaprog = lineaIP as IProgramacion;
                if (lineaprog != null)
                {
                    lineaprog.DesprogramarRecurso(recurso, terminal);
                    return;
                }
            }

            PAComun.ConfiguracionRecursosXML.Terminal Conf = (PAComun.ConfiguracionRecursosXML.Terminal)terminal.LeerConfiguracion();
            if (Conf != null)
            {
                foreach (ATLinea l in ControlLineas.Lineas)
                {
                    if (l.ListaTiposConocidos != null)
                    {
                        if (l.ListaTiposConocidos.Contains((int)Conf.TipoTerminal))
                        {
                            IProgramacion prog = l as IProgramacion;
                            if (prog != null)
                            {
                                prog.DesprogramarRecurso(recurso, terminal);
                            }
                            break;
                        }
                    }
                }
            }
        }

        #region ISustituirExtension Miembros

        /// <summary>
        /// user,ip,cuentaSIP
        /// </summary>
        public bool SustituirExtension(string user, string ip, ref string nueva)
        {
            ATLinea our = null;
            foreach (ATLinea linea in _ControlLineas.Lineas)
            {
                // The length test keeps Substring in range; a user equal to the extension passes
                // an empty string as the dialled number.
                if (linea is global::Servicio_Telefonia.Drivers_Lineas.LineaDECT500 && user.Length >= linea.Extension.Length && user.Substring(0, linea.Extension.Length) == linea.Extension)
                {
                    (linea as global::Servicio_Telefonia.Drivers_Lineas.LineaDECT500).SetNumeroMarcado(user.Substring(linea.Extension.Length));
                    nueva = linea.Extension;
                    return true;
                }
            }

            our = _ControlLineas.Lineas.FirstOrDefault(x => x.Extension == user && x.IPServidor == ip);
            if (our == null) return false;
            // An idle, registered line can take the call itself, so false tells the proxy to keep
            // the original extension.
            if (our.Estado == LineaVoIP.EstadoLinea.SIP_REPOSO && our.Registrada) return false;

            // Buscar una del mismo tipo y dejarla pillada!
            ATLinea linea2 = _ControlLineas.BuscarLineaLibre(our.GetType());
            if (linea2 != null)
            {
                nueva = linea2.Extension;
                return true;
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Type 2 notices map to tasks and type 3 to alarms, both keyed by the disparo id. The item
        /// is removed from the local list first, and the controller is told only when an item was
        /// actually being tracked.
        /// </summary>
        private void ProcesarEventoDisparoAvisoFinalizado(PAComun.Clases.Areas.SistemaAvisos.Eventos.SAEvento_DisparoAvisoFinalizado evento)
        {
            if (evento.Aviso.IDTipoAviso == 2)
            {
                TareaCodificar tareaARetirar = EliminarTareaTerminal(evento.DisparoAviso.IDDisparoAviso);
                if (tareaARetirar == null)
                {
                    return;
                }
                _ControlLineas.EliminarTareaCodificar(tareaARetirar);
                 
            }
            else if (evento.Aviso.IDTipoAviso == 3)
            {
                AlarmaCodificar alarmaARetirar = EliminarAlarmaTerminal(evento.DisparoAviso.IDDisparoAviso);
                if (alarmaARetirar == null)
                {
                    return;
                }
                _ControlLineas.EliminarAlarmaCodificar(alarmaARetirar);
            }
        }

        /// <summary>
        /// Walks the zone and its parents in the order PLA_LeerZonaYPadres returns them, and
        /// returns the first resource of type -500 or -516 found in any of them, or null.
        /// </summary>
        private REC_Recurso GetTerminal(int idZona)
        {
            using (BDDataContext dc = new BDDataContext())
            {
                foreach (PLA_LeerZonaYPadresResult zona in dc.PLA_LeerZonaYPadres(idZona))
                {
                    REC_Recurso terminal = dc.REC_Recursos.Where(x => x.IDZona == zona.IDZona && (x.IDTipoRecurso == -500 || x.IDTipoRecurso == -516)).FirstOrDefault();
                    if (terminal != null)
                    {
                        return terminal;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Cached list of supervisors for notice type 3; null means not loaded yet. Empty results
        /// are not cached, so a missing type or group is queried again on every call. The cache is
        /// cleared in OnProcesarEvento when workers or groups change.
        /// </summary>
        private List<int> _SupervisoresAlarmas;
        public List<int> GetIdSupervisoresAlarmas()
        {
            if (_SupervisoresAlarmas != null)
            {
                return _SupervisoresAlarmas;
            }

            using (BDDataContext dc = new BDDataContext())
            {

                SBA_TipoAviso tipoAviso = dc.SBA_TipoAvisos.FirstOrDefault(x => x.ID == 3);
                if (tipoAviso == null)
                {
                    return new List<int>();
                }
                PAComun.SistemaAvisos.SAConfiguracionTipoAviso configuracion = tipoAviso.LeerConfiguracion();
                if (!configuracion.IDGrupoSupervisor.HasValue)
                {
                    return new List<int>();
                }
                int idGrupoSupervisor = configuracion.IDGrupoSupervisor.Value;
                TRA_GrupoTrabajador grupo = dc.TRA_GrupoTrabajadors.FirstOrDefault(x => x.ID == idGrupoSupervisor);
                if (grupo == null)
                {
                    return new List<int>();
                }
                _SupervisoresAlarmas = grupo.GetListaTrabajadores(false);
                return _SupervisoresAlarmas;
            }
        }

        /// <summary>
        /// Same caching for notice type 2, used when filling task recipients.
        /// </summary>
        private List<int> _SupervisoresTareas;
        public List<int> GetIdSupervisoresTareas()
        {
            if (_SupervisoresTareas != null)
            {
                return _SupervisoresTareas;
            }

            using (BDDataContext dc = new BDDataContext())
            {

                SBA_TipoAviso tipoAviso = dc.SBA_TipoAvisos.FirstOrDefault(x => x.ID == 2);
                if (tipoAviso == null)
                {
                    return new List<int>();
                }
                PAComun.SistemaAvisos.SAConfiguracionTipoAviso configuracion = tipoAviso.LeerConfiguracion();
                if (!configuracion.IDGrupoSupervisor.HasValue)
                {
                    return new List<int>();
                }
                int idGrupoSupervisor = configuracion.IDGrupoSupervisor.Value;
                TRA_GrupoTrabajador grupo = dc.TRA_GrupoTrabajadors.FirstOrDefault(x => x.ID == idGrupoSupervisor);
                if (grupo == null)
                {
                    return new List<int>();
                }
                _SupervisoresTareas = grupo.GetListaTrabajadores(false);
                return _SupervisoresTareas;
            }
        }

        /// <summary>
        /// Produces "motivoID;" followed by one entry for each active parameter, with each
        /// parameter ID offset by 1 &lt;&lt; 30 (1073741824). Check, number and text parameters
        /// give "ID=value;", with a check as 1 or 0 and a null value leaving the part after "="
        /// empty. A list parameter gives "ID;" and then each chosen value plus 1 &lt;&lt; 29
        /// (536870912), each followed by ";". For example, motivo 7 with check parameter 3 set to
        /// true gives "7;1073741827=1;". Any exception is logged and yields an empty string.
        /// </summary>
        private static String GetConfiguracionMotivo(PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion.SAMotivoCodificacion motivoCodificacion)
        {
            try
            {
                String configuracionMotivo = motivoCodificacion.ID.ToString() + ";";
                foreach (PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion.SAParametroCodificacion parametro in motivoCodificacion.ListaParametros)
                {
                    if (!parametro.Activo) continue;
                    if (parametro is PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion.SAParametroCodificacionCheck)
                    {
                        configuracionMotivo += (parametro.ID + (1 << 30)).ToString();
                        configuracionMotivo += "=";
                        if (parametro.Valor != null) configuracionMotivo += (((bool)parametro.Valor) ? "1" : "0");
                        configuracionMotivo += ";";

                    }
                    else if (parametro is PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion.SAParametroCodificacionNumerico)
                    {
                        configuracionMotivo += (parametro.ID + (1 << 30)).ToString();
                        configuracionMotivo += "=";
                        // double.ToString follows the current culture, so a decimal comma is
                        // turned into a dot: 2,5 becomes "2.5".
                        if (parametro.Valor != null) configuracionMotivo += ((double)parametro.Valor).ToString().Replace(",", ".");
                        configuracionMotivo += ";";
                    }
                    else if (parametro is PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion.SAParametroCodificacionTexto)
                    {
                        configuracionMotivo += (parametro.ID + (1 << 30)).ToString();
                        configuracionMotivo += "=";
                        if (parametro.Valor != null) configuracionMotivo += (String)parametro.Valor;
                        configuracionMotivo += ";";
                    }
                    else if (parametro is PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion.SAParametroCodificacionLista)
                    {
                        PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion.SAConfigParametroCodificacionLista configuracion = (PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion.SAConfigParametroCodificacionLista)((parametro as PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion.SAParametroCodificacionLista).ConfiguracionParametro);
                        configuracionMotivo += (parametro.ID + (1 << 30)).ToString();
                        configuracionMotivo += ";";
                        if (parametro.Valor != null)
                            foreach (int valor in (List<int>)parametro.Valor)
                            {
                                configuracionMotivo += (valor + (1 << 29)).ToString();
                                configuracionMotivo += ";";
                            }
                    }
                }
                return configuracionMotivo;
            }
            catch (Exception ex)
            {
                PGLog.LogError("Excepcion generando la cadena de codificacion asociada con una tarea ", ex);
                return "";
            }
        }

        /// <summary>
        /// For type 2 notices, it turns pending action type 2 into a TareaCodificar. For type 3
        /// notices, it turns pending action type 5 from a resource origin into an AlarmaCodificar.
        /// Both are added to the local list and, only if their Identificador is new, handed to the
        /// line controller. Anything that does not fit is ignored without logging.
        /// </summary>
        private void ProcesarEventoNuevaAccionPendiente(PAComun.SistemaAvisos.SAEvento_NuevaAccionPendiente accion)
        {
            // Stays 0 unless the notice refers to a client actor.
            int idClienteOrigen = 0;
            if (accion.Aviso.IDTipoAviso == 2)
            {
                if (accion.AccionPendiente.IDTipoAccion != 2)
                {
                    return;
                }
                if (accion.Aviso.Referencia != null)
                {
                    if (accion.Aviso.Referencia is PAComun.SistemaAvisos.SAActorAviso_Cliente)
                    {
                        idClienteOrigen = accion.Aviso.Referencia.ID;
                    }
                }
                TareaCodificar tarea = new TareaCodificar();
                
                if (!accion.Aviso.IDZona.HasValue)
                {
                    return;
                }
                // A task needs a zone and a terminal of type -500 or -516 for that zone or one of
                // its parents; otherwise it is dropped.
                REC_Recurso terminal = GetTerminal(accion.Aviso.IDZona.Value);
                if (terminal == null)
                {
                    return;
                }
                int idRecurso = terminal.ID;

                tarea.Identificador = accion.AccionPendiente.DisparoAviso.IDDisparoAviso;
                tarea.FechaGeneracion = accion.AccionPendiente.DisparoAviso.Fecha;
                tarea.Texto = accion.Aviso.Texto;
                if (accion.Aviso.Motivo != null)
                {
                    tarea.IdMotivo = accion.Aviso.Motivo.ID;
                    // The motive ID and its encoded parameters go to the terminal; a notice
                    // without a motive sends motive 0 and an empty string.
                    tarea.ConfiguracionMotivo = GetConfiguracionMotivo(accion.Aviso.Motivo);
                }
                else
                {

                    tarea.IdMotivo = 0;
                    tarea.ConfiguracionMotivo = "";
                }

                using (BDDataContext dc = new BDDataContext())
                {
                    // The terminal is reloaded in this context so that the parent navigation below
                    // is read through a live DataContext. A terminal that is not of type -500 or
                    // -516 is replaced by its parent, which must be of one of those types.
                    terminal = dc.REC_Recursos.FirstOrDefault(x => x.ID == idRecurso);
                    if (terminal.IDTipoRecurso != -500
                        && terminal.IDTipoRecurso != -516 )
                    {
                        terminal = terminal.IDRecursoPadreREC_Recurso;    
                        if (terminal == null)
                        {
                            return;
                        }
                        if (terminal.IDTipoRecurso != -500
                            && terminal.IDTipoRecurso != -516 )
                        {
                            return;
                        }
                    }

                    tarea.Trabajadores = new List<int>();
                    // An "all workers" destination sends the task to every worker and adds no
                    // supervisors. Otherwise the list is the person destinations, the members of
                    // each destination group and the task supervisors, with no duplicate removal.
                    if (accion.Aviso.Destinos.Any(x => x is PAComun.SistemaAvisos.SAActorAviso_TodosTrabajadores))
                    {
                        tarea.Trabajadores = dc.TRA_Trabajadors.Select(x => x.IDPersona).ToList();
                    }
                    else
                    {
                        tarea.Trabajadores.AddRange(accion.Aviso.Destinos.Where(x => x.EsPersona).Select(x => x.ID));
                        foreach (PAComun.SistemaAvisos.SAActorAviso grupo in accion.Aviso.Destinos.Where(x => x is PAComun.SistemaAvisos.SAActorAviso_GrupoTrabajador))
                        {
                            TRA_GrupoTrabajador grupoDependientes = dc.TRA_GrupoTrabajadors.FirstOrDefault(x => x.ID == grupo.ID);
                            if (grupoDependientes != null)
                            {
                                tarea.Trabajadores.AddRange(grupoDependientes.GetListaTrabajadores(false));
                            }
                        }
                        tarea.Trabajadores.AddRange(GetIdSupervisoresTareas());
                    }
                }

                tarea.IdTerminal = terminal.ID;
                // Priority -1 maps to type 1 and any other priority to type 2.
                tarea.IdTipo = ((accion.Aviso.Prioridad == -1) ? 1 : 2);
                tarea.IdCliente = idClienteOrigen;

                // A duplicate disparo id is dropped here, so the controller is never told twice
                // about the same task.
                if (!NuevaTareaTerminal(tarea)) {
                    return;
                }
                _ControlLineas.SetTareaCodificar(tarea);
            }
            else if (accion.Aviso.IDTipoAviso == 3)
            {
                if (!(accion.Aviso.Origen is PAComun.SistemaAvisos.SAActorAviso_Recurso))
                {
                    return;
                }
                if (accion.AccionPendiente.IDTipoAccion != 5)
                {
                    return;
                }
                if (accion.Aviso.Referencia != null)
                {
                    if (accion.Aviso.Referencia is PAComun.SistemaAvisos.SAActorAviso_Cliente)
                    {
                        idClienteOrigen = accion.Aviso.Referencia.ID;
                    }
                }

                AlarmaCodificar alarma = new AlarmaCodificar();
                // The alarm's origin resource is the starting point for finding the terminal.
                int idRecurso = accion.Aviso.Origen.ID;
                alarma.Identificador = accion.AccionPendiente.DisparoAviso.IDDisparoAviso;
                alarma.FechaGeneracion = accion.AccionPendiente.DisparoAviso.Fecha;
                alarma.Texto = accion.Aviso.Texto;
                alarma.GuidAlarma = accion.Aviso.GuidAviso;

                REC_Recurso terminal = null;
                // An alarm with no zone has no zone terminal.
                REC_Recurso auxTerminal = accion.Aviso.IDZona.HasValue ? GetTerminal(accion.Aviso.IDZona.Value) : null;
                using (BDDataContext dc = new BDDataContext())
                {
                    terminal = dc.REC_Recursos.FirstOrDefault(x => x.ID == idRecurso);
                    if (terminal == null)
                    {
                        return;
                    }
                    // An origin of type -511 is replaced by its zone terminal. An origin that is
                    // neither -500 nor -516 must have a parent of one of those types. Otherwise
                    // the alarm is dropped.
                    if (terminal.IDTipoRecurso == -511)
                    {
                        if (auxTerminal == null)
                        {
                            return;
                        }
                        terminal = auxTerminal;
                    }
                    else if (terminal.IDTipoRecurso != -500
                        && terminal.IDTipoRecurso != -516)
                    {
                        terminal = terminal.IDRecursoPadreREC_Recurso;
                        if (terminal == null)
                        {
                            return;
                        }
                        if (terminal.IDTipoRecurso != -500
                            && terminal.IDTipoRecurso != -516)
                        {
                            return;
                        }
                    }
                }
                alarma.IdTerminal = terminal.ID;

                List<int> destinos = new List<int>();
                // Recipients are the realizers of actions whose actor type is 2. For example,
                // actions by actors 15 and 22 give [15, 22] plus the alarm supervisors. With no
                // such actions, the list stays empty and no supervisors are added.
                foreach (PAComun.SistemaAvisos.SAAccion_Realizada acc in accion.AccionesRealizadas)
                {
                    
                    if (acc.Realizador.IDTipoActor == 2)
                    {
                        destinos.Add(acc.Realizador.ID);
                    }
                }
                if (destinos.Count() > 0)
                {
                    destinos.AddRange(GetIdSupervisoresAlarmas());
                }
                alarma.Trabajadores = destinos;
                alarma.IdCliente = idClienteOrigen;

                if (!NuevaAlarmaTerminal(alarma))
                {
                    return;
                }
                _ControlLineas.SetAlarmaCodificar(alarma);
            }
        }

        /// <summary>
        /// Rebuilds the pending codification lists on start from live notices, live disparos and
        /// their realized actions, following the same terminal rules as
        /// ProcesarEventoNuevaAccionPendiente. Items are only added to the lists, and the line
        /// controller is not called here.
        /// </summary>
        void InicializarObjetosPendientesCodificar()
        {
            _Alarmas = new List<AlarmaCodificar>();
            _Tareas = new List<TareaCodificar>();

            using (BDDataContext dc = new BDDataContext())
            {
                dc.SBA_TipoAlarmas.ToList();

                // All live rows are loaded once, and the lookups inside the loop run in memory
                // against these lists.
                List<SBA_Aviso> avisosVivos = dc.SBA_Avisos.Where(a => a.Vivo == true).ToList();
                List<SBA_DisparoAviso> disparoAvisosVivos = dc.SBA_DisparoAvisos.Where(d => d.Vivo == true).ToList();
                SBA_AccionRealizada[] accionesRealizadasVivas = dc.SBA_AccionRealizadas.Where(a => a.SBA_DisparoAviso.Vivo == true).ToArray();

                foreach (SBA_DisparoAviso disparoAviso in disparoAvisosVivos)
                {
                    int idDisparo = disparoAviso.ID;
                    SBA_Aviso avisoPadre = avisosVivos.FirstOrDefault(x => x.ID == disparoAviso.IDAviso);

                    if (avisoPadre != null)
                    {
                        PAComun.SistemaAvisos.SAAviso unAviso = PAComun.SistemaAvisos.SAAviso.DeBD(avisoPadre, null);
                        // Alarms are restored only if the disparo has a realized action of type 5,
                        // the counterpart of the live path's pending action type 5.
                        if (unAviso.IDTipoAviso == 3)
                        {
                            int idRecurso = unAviso.Origen.ID;
                            REC_Recurso terminal = dc.REC_Recursos.FirstOrDefault(x => x.ID == idRecurso);
                            if (terminal != null)
                            {

                                // Only -500 or -516 terminals or their children are restored
                                // here, as in live handling.
                                if (terminal.IDTipoRecurso != -500 && terminal.IDTipoRecurso != -516)
                                {
                                    terminal = terminal.IDRecursoPadreREC_Recurso;
                                    if (terminal == null || (terminal.IDTipoRecurso != -500 && terminal.IDTipoRecurso != -516))
                                    {
                                        continue;
                                    }
                                }

                                if (accionesRealizadasVivas.FirstOrDefault(x => x.IDDisparoAviso == idDisparo && x.IDTipoAccion == 5) != null)
                                {
                                    AlarmaCodificar alarma = new AlarmaCodificar();
                                    alarma.Identificador = idDisparo;
                                    alarma.FechaGeneracion = disparoAviso.Fecha;
                                    alarma.Texto = unAviso.Texto;
                                    alarma.IdTerminal = terminal.ID;
                                    alarma.GuidAlarma = unAviso.GuidAviso;

                                    // Only the first destination is used, and only when it is a
                                    // worker. The alarm supervisors are added in every case, even
                                    // when no worker destination was found.
                                    PAComun.SistemaAvisos.SAActorAviso destinoAviso = unAviso.Destinos.FirstOrDefault();
                                    List<int> destinos = new List<int>();
                                    if (destinoAviso != null && destinoAviso is PAComun.SistemaAvisos.SAActorAviso_Trabajador)
                                    {
                                        destinos.Add((((PAComun.SistemaAvisos.SAActorAviso_Trabajador)destinoAviso)).ID);
                                    }
                                    destinos.AddRange(GetIdSupervisoresAlarmas());

                                    alarma.Trabajadores = destinos;

                                    NuevaAlarmaTerminal(alarma);
                                }
                            }
                        }
                        else if (unAviso.IDTipoAviso == 2)
                        {
                            // Tasks are restored only if the disparo has a realized action of type
                            // 2 and the notice's zone resolves to a terminal.
                            if (accionesRealizadasVivas.FirstOrDefault(x => x.IDDisparoAviso == idDisparo && x.IDTipoAccion == 2) != null)
                            {
                                if (!unAviso.IDZona.HasValue)
                                {
                                    continue;
                                }
                                REC_Recurso terminal = GetTerminal(unAviso.IDZona.Value);
                                if (terminal == null)
                                {
                                    continue;
                                }
                                TareaCodificar tarea = new TareaCodificar();
                                tarea.Identificador = idDisparo;
                                tarea.FechaGeneracion = disparoAviso.Fecha;
                                tarea.IdTerminal = terminal.ID;
                                tarea.IdTipo = ((unAviso.Prioridad == -1) ? 1 : 2);
                                tarea.Trabajadores = new List<int>();
                                if (unAviso.Destinos.Any(x => x is PAComun.SistemaAvisos.SAActorAviso_TodosTrabajadores))
                                {
                                    tarea.Trabajadores = dc.TRA_Trabajadors.Select(x => x.IDPersona).ToList();
                                }
                                else
                                {
                                    tarea.Trabajadores.AddRange(unAviso.Destinos.Where(x => x.EsPersona).Select(x => x.ID));
                                    foreach (PAComun.SistemaAvisos.SAActorAviso grupo in unAviso.Destinos.Where(x => x is PAComun.SistemaAvisos.SAActorAviso_GrupoTrabajador))
                                    {
                                        TRA_GrupoTrabajador grupoDependientes = dc.TRA_GrupoTrabajadors.FirstOrDefault(x => x.ID == grupo.ID);
                                        if (grupoDependientes != null)
                                        {
                                            tarea.Trabajadores.AddRange(grupoDependientes.GetListaTrabajadores(false));
                                        }
                                    }
                                    tarea.Trabajadores.AddRange(GetIdSupervisoresTareas());
                                }

                                NuevaTareaTerminal(tarea);
                            }
                        }
                    }
                }
            }
        }

        void InicializarTareasTerminal()
        {
            _Tareas = new List<TareaCodificar>();
        }

        /// <summary>
        /// Identificador is unique within _Tareas. A false result tells the caller the task is
        /// already tracked and must not be passed to the controller again.
        /// </summary>
        bool NuevaTareaTerminal(TareaCodificar tarea)
        {
            if (_Tareas.FirstOrDefault(x => x.Identificador == tarea.Identificador) != null)
            {
                return false;
            }
            _Tareas.Add(tarea);
            return true;
        }

        /// <summary>
        /// The same uniqueness rule applies to alarms in _Alarmas.
        /// </summary>
        bool NuevaAlarmaTerminal(AlarmaCodificar alarma)
        {
            if (_Alarmas.FirstOrDefault(x => x.Identificador == alarma.Identificador) != null)
            {
                return false;
            }
            _Alarmas.Add(alarma);
            return true;
        }

        /// <summary>
        /// Returns the removed alarm so the caller can pass it on to the controller, or null when
        /// it was not tracked.
        /// </summary>
        AlarmaCodificar EliminarAlarmaTerminal(int idAlarma)
        {
            AlarmaCodificar alarma = _Alarmas.FirstOrDefault(x => x.Identificador == idAlarma);
            if (alarma == null)
            {
                return null;
            }
            _Alarmas.Remove(alarma);
            return alarma;
        }

        TareaCodificar EliminarTareaTerminal(int idTarea)
        {
            TareaCodificar tarea = _Tareas.FirstOrDefault(x => x.Identificador == idTarea);
            if (tarea == null)
            {
                return null;
            }
            _Tareas.Remove(tarea);
            return tarea;
        }

        /// <summary>
        /// Returns a new filtered list, so callers can iterate it while the service adds to or
        /// removes from _Alarmas.
        /// </summary>
        public List<AlarmaCodificar> GetAlarmasByIdTerminal(int idTerminal)
        {
            return _Alarmas.Where(x => x.IdTerminal == idTerminal).ToList();
        }

        public List<TareaCodificar> GetTareasByIdTerminal(int idTerminal)
        {
            return _Tareas.Where(x => x.IdTerminal == idTerminal).ToList();
        }

        public class RecursoZona
        {
            public int IDRecurso { get; set; }
            public int IDZona { get; set; }
        }

        List<RecursoZona> _ZonasRecursos;
        /// <summary>
        /// Last known resource-plaza rows, matched on IDRecurso plus IDPlaza. Loaded in OnIniciar,
        /// replaced at the end of each ComprobarActualizacionRecursos pass and saved in
        /// OnFinalizar.
        /// </summary>
        List<VREC_RecursoPlaza> _EstadoRecursos;

        /// <summary>
        /// Pending codification items, each keyed by its disparo id in Identificador.
        /// </summary>
        List<AlarmaCodificar> _Alarmas;
        List<TareaCodificar> _Tareas;

        /// <summary>
        /// All three timers run with AutoReset off and are re-armed by their handlers; OnFinalizar
        /// disposes them and sets them to null.
        /// </summary>
        System.Timers.Timer _TimerActualizar = null;
        System.Timers.Timer _TimerConfiguracion = null;
        System.Timers.Timer _TimerActualizacionHoraria = null;
    }
}
