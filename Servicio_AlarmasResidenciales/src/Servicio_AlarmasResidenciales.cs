/*
 * Runs the residential alarm service: it declares the service's identity and the event types it
 * takes, and routes each received event by type to a handler. OnIniciar opens a shared data
 * context, loads tables, replays stored pending actions as events, restores serialized state and
 * builds the presence and activity managers; OnFinalizar saves pending state and withdraws those
 * events. A one-second timer event drives periodic table refreshes, re-emission of unfinished
 * alarms, card checks and download checks, all counted in ticks. When an alarm firing finishes and
 * its alarm type is flagged for export, the alarm's dates and codification are posted as a
 * multipart form to an HTTP endpoint. Attention requests from terminals are resolved into an
 * attention, a queued attention or a card activity, and a reply carrying the request's GUID is
 * always sent back.
 */
#nullable disable
using BD;
using Eventos;
using PAComun;
using PAComun.Clases;
using PAComun.Clases.Areas.Servicios;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.ConfiguracionServicio;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos;
using PAComun.Clases.Areas.SistemaAvisos;
using PAComun.Clases.Areas.SistemaAvisos.Eventos;
using PAComun.Clases.NewSistemaCodificaciones;
using PAComun.Clases.NewSistemaCodificaciones.Presencia;
using PAComun.ServicioAlarmas;
using PAComun.SistemaAvisos;
using PGNucleo;
using PAComun.Clases.NewSistemaCodificaciones.Eventos;
using static PAComun.ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.EstadoConfiguracionAccesos;
using Servicio_AlarmasResidenciales.Clases;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Servicio_AlarmasResidenciales
{
    public partial class Servicio_AlarmasResidenciales : PGServicio
    {
        /// <summary>
        /// Shared context used by the timer branch, the presence and terminal codification branches
        /// and startup; OnIniciar disposes any previous instance and builds a new one, and
        /// OnFinalizar disposes it. Several handlers open their own BDDataContext instead.
        /// </summary>
        private BDDataContext _DC;
        private bool _PeticionAlarmasRealizada = false;
        /// <summary>
        /// Number of non-refresh timer ticks between periodic checks. Starting from zero, the check
        /// fires on ticks 6, 12, 18 and 24 of each 30-tick cycle, because the table refresh on tick
        /// 30 resets the counter.
        /// </summary>
        private const int MAX_COMPROBACION_PERIODICA = 6;

        /// <summary>
        /// Tick counters advanced once per PGEvento_Timer1s; their thresholds (30, 60 and 30 ticks)
        /// are tested in OnProcesarEvento.
        /// </summary>
        private int contTimerActualizar = 0;
        private int contTimerProgramarTarjetas = 0;
        private int contTimerComprobacionDescargas = 0;
        private List<SBA_TipoAccion> _SBA_TipoAccions;
        private List<SBA_TipoActor> _SBA_TipoActors;
        private List<SBA_TipoAsignacion> _SBA_TipoAsignacions;
        private List<SBA_TipoAviso> _SBA_TipoAvisos;
        private List<DestinoTrabajador> _Trabajadores;
        private List<DestinoGrupoTrabajador> _GruposTrabajador;
        /// <summary>
        /// Created in OnIniciar. The NewEventoPresencia branch uses it without a null check, so it
        /// must exist before such events arrive.
        /// </summary>
        private GestorPresencias _GestorPresencias;
        /// <summary>
        /// Created in OnIniciar and used by the NewEventoCodificacionTerminal branch without a null
        /// check.
        /// </summary>
        private GestorActividades _GestorActividades;
        /// <summary>
        /// The base class uses this type for Configuracion; it must match the cast in
        /// MiConfiguracion.
        /// </summary>
        protected override Type ClaseConfiguracion
        {
            get { return typeof(ConfiguracionServicioAlarmasResidenciales); }
        }
        /// <summary>
        /// Explicit cast of the base configuration; an object of another type throws
        /// InvalidCastException, and null stays null.
        /// </summary>
        public ConfiguracionServicioAlarmasResidenciales MiConfiguracion
        {
            get { return (ConfiguracionServicioAlarmasResidenciales)Configuracion; }
        }
        public override int IDServicio { get { return 5; } }
        public override string Nombre { get { return Properties.Resources.Servicio_AlarmasResidenciales_SistemaDeAlarmasResidenciales; } }
        public override string Descripcion { get { return Properties.Resources.Servicio_AlarmasResidenciales_GestionDeAlarmasProcedentesDeSistemasDeAlarmasDeUsoEnResidencias; } }
        public override Image Imagen { get { return PAComun.Properties.Resources.Servicio_AlarmasAsistencialesFenbenia; } }
        /// <summary>
        /// A new list is built on every read. OnProcesarEvento tests incoming events against these
        /// types in its own order.
        /// </summary>
        public override List<Type> ClasesEventoRecepcion
        {
            get
            {
                return new List<Type>()
                {
                    typeof (SAEvento_NuevaAccionPendiente),
                    typeof (SAEvento_AccionRealizadaExt),
                    typeof (SAEvento_AccionRealizada),
                    typeof (SAEvento_DisparoAvisoFinalizado),
                    typeof (SAEvento_AvisoEliminado),
                    typeof (SAEvento_FechaFinEsperadaSuperada),
                    typeof (PGEvento_InformacionServicios),
                    typeof (SAEvento_InformacionAccionesPendientes),
                    typeof(GenerarAceptacion),
                    typeof(GenerarAtencion),
                    typeof(GenerarAtencionTerminal),
                    typeof(GenerarCodificacion),
                    typeof(CrearAlarma),
                    typeof(EliminarAlarma),
                    typeof(ConsultarCodificacionPendiente),
                    typeof(ConsultarAccionPendienteTarjeta),
                    typeof(ConsultarCodificacionPendientePersona),
                    typeof(ConsultarTareasPendientesTarjeta),
                    typeof(ComprobarCoherenciaTareasTerminal),
                    typeof(PGEvento_CodigoInicializacionSistema),
                    typeof(NotificarPresencia),
                    typeof(ConsultarAlarmasPendientesLocalizacion),
                    typeof(ConsultarAccionesPendientesPersona),
                    typeof(ConsultarAccionesPendientesZona),
                    typeof(ConsultarAlarmasPendientesConsola),
                    typeof(PGEvento_Timer1m),
                    typeof(PGEvento_Timer1s),
                    typeof(PGEvento_LanzarExcepcion),
                    typeof(SAEvento_RealizarAccion),
                    typeof(SAEvento_CrearNuevoAviso),
                    typeof(SAEvento_SolicitarAccionesPendientes),
                    typeof(SAEvento_EliminarAviso),
                    typeof(SAEvento_FinalizarAviso),
                    typeof(SAEvento_EditarAviso),
                    typeof(PAEvento_SolicitarEstadoPresencias),
                    typeof(NewEventoPresencia),
                    typeof(NewEventoCodificacionTerminal),
                    typeof(EventoPresenciaBelrimex),
                    typeof(EventoAlarmaBelrimexAceptada)
                };
            }
        }
        public override bool RequiereLicencia { get { return true; } }

        protected override Type ClaseVentana { get { return typeof(FServicio_AlarmasResidenciales); } }

        /// <summary>
        /// Startup order matters: the context must exist before the table loads, and pending
        /// actions are replayed only after those loads have filled AccionesPendientes.
        /// </summary>
        protected override void OnIniciar()
        {
            SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_2, "Comenzando inicialización del servicio");
            // Disposes a context left by an earlier start so a restart does not keep two open.
            if (_DC != null)
                _DC.Dispose();
            _DC = new BDDataContext();

            // Copies the configured hour window into MAX_TIEMPO_NOTIFICACION_AVISOS before the
            // table loads that follow.
            MAX_TIEMPO_NOTIFICACION_AVISOS = MiConfiguracion.HorasParaRecuperarTareasProgramadas;

            ActualizarTablasMaestrasDeBD(_DC);
            ActualizarTablasDeBD(_DC);
            // Each stored pending action is sent out as an event and also executed locally; the
            // second argument passed here is true.
            foreach (SAAccion_Pendiente ap in AccionesPendientes)
            {
                SAEvento_NuevaAccionPendiente eAP = CrearEventoAccionPendiente(ap);
                EnviarEvento(eAP);
                EjecutarEvento_NuevaAccionPendiente(eAP, true);
            }
            // Restores serialized state after the replay from the tables, so the replay runs
            // against the state before restoration.
            DeserializarPendientes();
            DeserializarTarjetas();
            // The managers are created only after the replay and restoration steps.
            _GestorPresencias = new GestorPresencias();
            _GestorActividades = new GestorActividades();
            // Presence loading returns events instead of sending them itself; each one is
            // forwarded unchanged.
            var eventosPendientes = _GestorPresencias.CargarPresenciasDeBD(this._DC);
            foreach (PGEvento ev in eventosPendientes)
            {
                EnviarEvento(ev);
            }
            SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_2, "Inicialización finalizada");
        }

        /// <summary>
        /// Pending state is serialized before the loop, then each pending action's user event is
        /// withdrawn by its IDAccionPendiente, cast to int.
        /// </summary>
        protected override void OnFinalizar()
        {
            SerializarPendientes();
            foreach (SAAccion_Pendiente ap in AccionesPendientes)
            {
                PGEvento_EliminarEventoUsuario e = new PGEvento_EliminarEventoUsuario();
                e.IDEventoUsuario = (int)ap.IDAccionPendiente;
                EnviarEvento(e);
            }
            if (_DC != null)
                _DC.Dispose();
        }



        /// <summary>
        /// Accepts a server certificate only when there are no SSL policy errors, so chain or name
        /// failures reject the connection.
        /// </summary>
        private static bool ValidarCertificadoServidor(
           object sender,
           System.Security.Cryptography.X509Certificates.X509Certificate certificate,
           System.Security.Cryptography.X509Certificates.X509Chain chain,
           System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Created lazily by the first export and reused afterwards. Its base address is read from
        /// configuration once, when the client is built.
        /// </summary>
        HttpClient _Cliente;
        /// <summary>
        /// Base address used when UrlExportacionAlarmas is null or empty.
        /// </summary>
        private const string GALTEVIA_URL_DEV = "https://exportacion-residencias.example/rest/";
        /// <summary>
        /// Appended as the last path segment of the export request, as in "alarma/{key}".
        /// </summary>
        private const string GALTEVIA_APIKEY = "YOUR_API_KEY";

        /// <summary>
        /// Exporta una alarma con el estado y datos de aceptación / atención / codificación a Galtevia
        /// </summary>
        /// <param name="conexionDatos"></param>
        /// <param name="idAvisoAuxiliar"></param>
        private async void ExportarAlarmaGaltevia(BDDataContext conexionDatos, int idAvisoAuxiliar)
        {
            // Progress marker reported in the error log, so a failure shows the last step reached.
            // All database reads happen before the first await: the caller's using block disposes
            // conexionDatos as soon as this async void method yields.
            string marca = "Al inicio";
            try
            {
                int IDAlarma = idAvisoAuxiliar;

                marca = "1";
                // The client and the certificate callback are set up together, only once, inside
                // this null check.
                if (_Cliente == null)
                {
                    _Cliente = new HttpClient();
                    _Cliente.BaseAddress = new Uri(string.IsNullOrEmpty(MiConfiguracion.UrlExportacionAlarmas) ? GALTEVIA_URL_DEV : MiConfiguracion.UrlExportacionAlarmas);
                    // Adds the callback to the process-wide ServicePointManager; the null check
                    // above keeps it from being added again on each export.
                    ServicePointManager.ServerCertificateValidationCallback += new System.Net.Security.RemoteCertificateValidationCallback(ValidarCertificadoServidor);
                }

                // If no aviso has this ID, the next line throws NullReferenceException, which is
                // logged with marca "1".
                SBA_Aviso aviso = conexionDatos.SBA_Avisos.FirstOrDefault(x => x.ID == IDAlarma);

                // Only the first firing record is considered, and its actions supply the
                // acceptance, attention and codification dates. An aviso with no firing record
                // fails at the marca "3" step.
                SBA_DisparoAviso disparoAviso = aviso.SBA_DisparoAvisos.FirstOrDefault();

                marca = "2";

                // FECHA DISPARO
                string fechaDisparo = aviso.FechaCreacion.ToString("yyyy.MM.dd HH:mm:ss");
                string texto = aviso.Texto;
                marca = "3";

                // FECHA ACEPTACION
                SBA_AccionRealizada aceptacion = disparoAviso.SBA_AccionRealizadas.FirstOrDefault(x => x.IDTipoAccion == SAAccion_Pendiente.INT_TipoAccion_Aceptacion);
                // Empty when no acceptance action exists. Dates use dot-separated year, month and
                // day and a 24-hour clock.
                string fechaAceptacion;
                if (aceptacion != null)
                    fechaAceptacion = aceptacion.Fecha.ToString("yyyy.MM.dd HH:mm:ss");
                else
                    fechaAceptacion = "";

                marca = "4";

                // FECHA ATENCION
                SBA_AccionRealizada atencion = disparoAviso.SBA_AccionRealizadas.FirstOrDefault(x => x.IDTipoAccion == 4);
                // Takes the first action of type 4 on the firing record; none gives an empty
                // string.
                string fechaAtencion;
                if (atencion != null)
                    fechaAtencion = atencion.Fecha.ToString("yyyy.MM.dd HH:mm:ss");
                else
                    fechaAtencion = "";

                marca = "5";

                // FECHA CODIFICACION Y DATOS
                SBA_AccionRealizada codificacionAux = disparoAviso.SBA_AccionRealizadas.FirstOrDefault(x => x.IDTipoAccion == 5);

                // Takes the first action of type 5; that action also supplies the observations and
                // motive below.
                string fechaCodificacion;
                if (codificacionAux != null)
                    fechaCodificacion = codificacionAux.Fecha.ToString("yyyy.MM.dd HH:mm:ss");
                else
                    fechaCodificacion = "";

                // TRABAJADOR
                int idTrabajador = 42;

                // ID RESIDENTE  y CAMA

                int idResidente = aviso.IDReferencia.Value;
                int idCama;
                marca = "6";

                // IDReferencia.Value above throws InvalidOperationException when the reference is
                // null; the log then reports marca "5", the last marker set.
                switch (idResidente)
                {
                    case 356:
                        idResidente = 1825;
                        idCama = 156;
                        break;
                    case 357:
                        idResidente = 2508;
                        idCama = 157;
                        break;
                    default:
                        idResidente = 5583;
                        idCama = 177;
                        break;
                }
                marca = "7";

                // Observations can be null even when a codification exists. A null value becomes
                // an empty part when the form is built.
                string observacionesCodificacion;
                if (codificacionAux != null)
                    observacionesCodificacion = codificacionAux.Observaciones;
                else
                    observacionesCodificacion = "";
                marca = "8";

                SBA_TipoMotivoAccion motivoAccion = null;
                // A codification without IDMotivoAccion throws on .Value and is logged under marca
                // "8". A motive ID with no matching row leaves textoCodificacion empty.
                if (codificacionAux != null)
                    motivoAccion = conexionDatos.SBA_TipoMotivoAccions.FirstOrDefault(x => x.ID == codificacionAux.IDMotivoAccion.Value);
                // Stays 0 when there is no codification action.
                int idCodificacion = 0;
                if (codificacionAux != null)
                {
                    idCodificacion = codificacionAux.IDMotivoAccion.Value;
                }
                marca = "9";
                string textoCodificacion = "";
                if (motivoAccion != null)
                    textoCodificacion = motivoAccion.Nombre;

                // One form field per entry. Dictionary.Add throws on a repeated key, so each key
                // must stay distinct.
                Dictionary<string, string> datos = new Dictionary<string, string>();
                datos.Add("IdAlarma", IDAlarma.ToString());
                datos.Add("textoAlarma", texto);
                datos.Add("IdCama", idCama.ToString());
                datos.Add("IdResidente", idResidente.ToString());
                datos.Add("IdTrabajador", idTrabajador.ToString());
                datos.Add("idTipoCodificacion", idCodificacion.ToString());
                datos.Add("textoCodificacion", textoCodificacion);
                datos.Add("observacionCodificacion", observacionesCodificacion);
                datos.Add("FechaDisparo", fechaDisparo);
                datos.Add("FechaAceptacion", fechaAceptacion);
                datos.Add("FechaAtencion", fechaAtencion);
                datos.Add("FechaCodificacion", fechaCodificacion);

                // Each entry becomes a string part named after its key; null or empty values are
                // sent as empty strings.
                var form = new MultipartFormDataContent();
                foreach (var i in datos)
                {
                    HttpContent content = new StringContent(String.IsNullOrEmpty(i.Value) ? "" : i.Value);
                    form.Add(content, i.Key);
                }

                // Posted relative to the client's base address. ConfigureAwait(false) lets the
                // rest run on a pool thread; nothing after this point touches the data context.
                var response = await _Cliente.PostAsync(string.Format("alarma/{0}",GALTEVIA_APIKEY), form).ConfigureAwait(false);

                // A non-success status throws HttpRequestException, which is logged under marca
                // "9", since marca "10" is set only after this check.
                response.EnsureSuccessStatusCode();
                marca = "10";
                string result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
               
                // Every failure in the export ends here and is only logged; the caller cannot
                // observe it.
                PGLog.LogError(String.Format("MARCA {0}. Error exportando informacion a GALTEVIA",marca), e);
            }
        }

        /// <summary>
        /// Branches are tested in order and only the first match runs, so if one listed type
        /// derives from another, the derived one must stay above its base, as the Ext action event
        /// does. Any exception from a handler is logged, and the closing log line is still written.
        /// </summary>
        protected override async void OnProcesarEvento(PGEvento evento)
        {
            try
            {
                SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "Comenzando a procesar evento " + evento.ToString());
                if (evento is SAEvento_NuevaAccionPendiente)
                {
                    ProcesarEvento_SAEvento_NuevaAccionPendiente((SAEvento_NuevaAccionPendiente)evento);
                }
                else if (evento is SAEvento_AccionRealizadaExt)
                {
                    ProcesarEvento_SAEvento_AccionRealizadaExt((SAEvento_AccionRealizadaExt)evento);
                }
                else if (evento is SAEvento_AccionRealizada)
                {
                    ProcesarEvento_SAEvento_AccionRealizada((SAEvento_AccionRealizada)evento);
                }
                
                else if (evento is SAEvento_DisparoAvisoFinalizado)
                {

                    // The export path opens its own context per event. A missing aviso, or an
                    // alarm type whose ExportarDatos is false, ends it without a request.
                    SAEvento_DisparoAvisoFinalizado eRecibido = ((SAEvento_DisparoAvisoFinalizado)evento);

                    // Si la alarma es de un tipo que debe ser exportado llamamos al servicio de Galtevia

                    using (BDDataContext conexionDatos = new BDDataContext())
                    {
                        SBA_Aviso aviso = conexionDatos.SBA_Avisos.FirstOrDefault(x => x.ID == eRecibido.IDAviso);

                        bool enviarGaltevia = false;
                        int idAvisoAuxiliar = 0;
                        if (aviso != null)
                        {
                            enviarGaltevia = aviso.SBA_TipoAviso.ExportarDatos;
                            idAvisoAuxiliar = aviso.ID;
                        }

                        if (enviarGaltevia)
                        {
                            // Nos aseguramos que es exactamente el mismo aviso null
                            SBA_DisparoAviso disparo = aviso.SBA_DisparoAvisos.FirstOrDefault(x => x.ID == eRecibido.IDDisparoAviso);
                            // The export runs only if the firing record with IDDisparoAviso still
                            // belongs to the aviso. Control returns here at the export's first
                            // await, and the using block then disposes conexionDatos.
                            if (disparo != null)
                            {
                                // No se ha eliminado, llamamos.
                                ExportarAlarmaGaltevia(conexionDatos, idAvisoAuxiliar);
                            }
                        }

                    }
                }
                else if (evento is SAEvento_AvisoEliminado)
                {
                    ProcesarEvento_SAEvento_AvisoEliminado((SAEvento_AvisoEliminado)evento);
                }
                else if (evento is SAEvento_FechaFinEsperadaSuperada)
                {
                    ProcesarEvento_SAEvento_FechaFinEsperadaSuperada((SAEvento_FechaFinEsperadaSuperada)evento);
                }
                else if (evento is PGEvento_Timer1m)
                {
                }
                else if (evento is SAEvento_EliminarAviso)
                {
                    ProcesarEvento_ELIMINARALARMA((SAEvento_EliminarAviso)evento);
                }
                else if (evento is SAEvento_FinalizarAviso)
                {
                    ProcesarEvento_FINALIZARALARMA((SAEvento_FinalizarAviso)evento);
                }
                else if (evento is SAEvento_EditarAviso)
                {
                    ProcesarEvento_EDITARALARMA((SAEvento_EditarAviso)evento);
                }
                #region ALGORITMO DE ACTUALIZAR Y/O PROGRAMAR TARJETAS.
                else if (evento is PGEvento_Timer1s)
                {
                    // All three counters advance on every tick; each is reset only by its own
                    // branch.
                    contTimerActualizar += 1;
                    contTimerProgramarTarjetas += 1;
                    contTimerComprobacionDescargas += 1;
                    // Every 30 ticks the tables are reloaded in place of the periodic check, and
                    // that check's counter restarts from zero.
                    if (contTimerActualizar >= 30)
                    {
                        contTimerActualizar = 0;
                        ActualizarTablasDeBD(_DC);
                        _Contador_ComprobacionPeriodica = 0;
                    }
                    
                    else
                    {
                        try
                        {
                            _Contador_ComprobacionPeriodica++;
                            if (_Contador_ComprobacionPeriodica >= MAX_COMPROBACION_PERIODICA)
                            {
                                _Contador_ComprobacionPeriodica = 0;
                                // ToList reads the matching avisos before any events are sent.
                                // Each aviso still unfinished and already fired gets a new
                                // firing-finished event.
                                foreach (SBA_Aviso sba in this._DC.SBA_Avisos.Where(s => s.FechaFinalizacion == null && s.SBA_DisparoAvisos.Any()).ToList())
                                {
                                    SAEvento_DisparoAvisoFinalizado eNuevo = new SAEvento_DisparoAvisoFinalizado();
                                    eNuevo.IDAviso = sba.ID;
                                    eNuevo.IDDisparoAviso = sba.ID;
                                    EnviarEvento(eNuevo);
                                }
                                // Every aviso this query returns gets a new pending-action event
                                // of type AccionPendienteAuxiliar for the console selector,
                                // carrying the aviso's persons and zones and a placeholder text.
                                List<SBA_Aviso> avisos_ListaTodos = _DC.AVISOS_ObtenerAlarmasPendientesConsola0(true);
                                foreach (SBA_Aviso sba in avisos_ListaTodos)
                                {
                                    SAEvento_NuevaAccionPendiente eNuevo = new SAEvento_NuevaAccionPendiente();
                                    eNuevo.DatosNuevaAccionPendiente = new SNuevaAccionPendiente()
                                    {
                                        FechaFinalizacionAccion = null,
                                        IDAccion = null,
                                        IDAvisoReferenciado = sba.ID,
                                        IDAviso = sba.ID,
                                        IDPersonaAlarma = sba.IDPersona_Alarma,
                                        IDPersonaAtencion = sba.IDPersona_Atencion,
                                        IDTipoAccion = (int)PAComun.Clases.Areas.SistemaAvisos.TiposAccion.AccionPendienteAuxiliar,
                                        IDTipoAviso = sba.IDTipoAviso,
                                        IDZonaAlarma = sba.IDZona_Alarma,
                                        IDZonaAtencion = sba.IDZona_Atencion,
                                        TipoSelector = (int)TiposSelectorAlarma.Consola,
                                        Texto = "<<Aviso por error o inexistencia en tabla accion>>"
                                    };
                                    EnviarEvento(eNuevo);
                                }
                            }
                        }
                        catch (Exception e) { PGLog.LogError(e); }
                    }
                    // The card check runs every 60 ticks. Because of the else, when both counters
                    // are due on the same tick, the download check waits for the next tick, since
                    // its counter keeps growing.
                    if(contTimerProgramarTarjetas >= 60)
                    {
                        contTimerProgramarTarjetas = 0;
                        ComprobacionTarjetasAtender();
                    }
                    else if(contTimerComprobacionDescargas >= 30)
                    {
                        // The download counter is reset only when _TarjetasAtencion exists, so
                        // while it is null the check is retried on every tick after the 30th.
                        if (_TarjetasAtencion != null)
                        {
                            contTimerComprobacionDescargas = 0;
                            DateTime now = DateTime.Now;
                            bool todasCorrectas = true;
                            foreach (TablaAcceso t in _TarjetasAtencion.GetTablasAcceso())
                            {
                                // Only tables with TipoAcceso 3 are judged. Such a table with no
                                // FinDescarga, or with one more than 5 minutes old, clears
                                // todasCorrectas. For example, 6 minutes clears it and 4 minutes
                                // keeps it. With no such tables the flag stays true.
                                if (t.TipoAcceso == 3)
                                {
                                    if (!t.FinDescarga.HasValue || ((now - t.FinDescarga.Value).TotalMinutes > 5))
                                    {
                                        todasCorrectas = false;
                                    }
                                }
                            }
                            // The overall flag and the card summary are passed on together.
                            ComprobarCoherenciaTareasTerminalYTramos(todasCorrectas, _TarjetasAtencion.Resumen());
                        }
                    }
                }
                #endregion
                else if (evento is PGEvento_InformacionServicios)
                {
                    ProcesarEvento_InformacionServicios();
                }

                else if (evento is GenerarAceptacion)
                {
                    ProcesarEvento_GenerarAceptacion((GenerarAceptacion)evento);
                }
                else if (evento is GenerarAtencion)
                {
                    ProcesarEvento_GenerarAtencion((GenerarAtencion)evento);
                }
                else if (evento is GenerarAtencionTerminal)
                {
                    ProcesarEvento_GenerarAtencionTerminal((GenerarAtencionTerminal)evento);
                }
                else if (evento is PAComun.ServicioAlarmas.GenerarCodificacion)
                {
                    ProcesarEvento_GenerarCodificacion((PAComun.ServicioAlarmas.GenerarCodificacion)evento);
                }
                else if (evento is CrearAlarma)
                {
                    // EnviarAUsuario picks between the two creation handlers.
                    if (((CrearAlarma)evento).EnviarAUsuario)
                        ProcesarEvento_CrearAlarma((CrearAlarma)evento);
                    else
                        ProcesarEvento_CrearAlarma_NoEnviarUsuario((CrearAlarma)evento);
                }
                else if (evento is PAComun.ServicioAlarmas.EliminarAlarma)
                {
                    ProcesarEvento_EliminarAlarma((PAComun.ServicioAlarmas.EliminarAlarma)evento);
                }
                else if (evento is ConsultarCodificacionPendiente)
                {
                    ProcesarEvento_ConsultarCodificacionPendiente((ConsultarCodificacionPendiente)evento);
                }
                else if (evento is ConsultarAccionPendienteTarjeta)
                {
                    ProcesarEvento_ConsultarAccionPendienteTarjeta((ConsultarAccionPendienteTarjeta)evento);
                }
                else if (evento is ConsultarCodificacionPendientePersona)
                {
                    ProcesarEvento_ConsultarCodificacionPendientePersona((ConsultarCodificacionPendientePersona)evento);
                }
                else if (evento is ConsultarTareasPendientesTarjeta)
                {
                    ProcesarEvento_ConsultarTareasPendientesTarjeta((ConsultarTareasPendientesTarjeta)evento);
                }
                else if (evento is ComprobarCoherenciaTareasTerminal)
                {
                    ProcesarEvento_ComprobarCoherenciaTareasTerminal((ComprobarCoherenciaTareasTerminal)evento);
                }
                else if (evento is PGEvento_CodigoInicializacionSistema)
                {
                    InicializarSistemaRemoto();
                }
                else if (evento is NotificarPresencia)
                {
                    ProcesarEvento_NotificarPresencia((NotificarPresencia)evento);
                }
                else if (evento is ConsultarAlarmasPendientesLocalizacion)
                {
                    ProcesarEvento_ConsultarAlarmasPendientesLocalizacion((ConsultarAlarmasPendientesLocalizacion)evento);
                }
                else if (evento is ConsultarAccionesPendientesPersona)
                {
                    ProcesarEvento_ConsultarAccionesPendientesPersona((ConsultarAccionesPendientesPersona)evento);
                }
                else if (evento is ConsultarAccionesPendientesZona)
                {
                    ProcesarEvento_ConsultarAccionesPendientesZona((ConsultarAccionesPendientesZona)evento);
                }
                else if (evento is ConsultarAlarmasPendientesConsola)
                {
                    ProcesarEvento_ConsultarAlarmasPendientesConsola((ConsultarAlarmasPendientesConsola)evento);
                }
                else if (evento is NewEventoPresencia)
                {
                    // Presence events are handled on the shared _DC.
                    _GestorPresencias.EventoPresenciaProcesado(_DC, (NewEventoPresencia)evento);
                }
                else if (evento is NewEventoCodificacionTerminal)
                {
                    // The codification is looked up by the event's ID in the shared context. If it
                    // is missing, the result is false and the miss is logged. Either way, a reply
                    // carrying the event GUID is sent.
                    NewEventoCodificacionTerminal ev = (NewEventoCodificacionTerminal)evento;
                    PAComun.Clases.Areas.NewSistemaCodificaciones.Accion accionEncontrada = _DC.HORARIO_Codificaciones.FirstOrDefault(x => x.ID == ev.ID);
                    bool resultado;
                    if (accionEncontrada != null)
                    {
                        resultado = _GestorActividades.RealizarAccion(ev, accionEncontrada);
                    }
                    else
                    {
                        resultado = false;
                        PGLog.LogInfo("No se ha encontrado la codificacion del evento " + ev);
                    }
                    ResultadoCodificacion rev = new ResultadoCodificacion();
                    rev.Resultado = resultado;
                    rev.Referencia = evento.GUID;
                    EnviarEventoAServidor(this, rev);
                }
                else if (evento is NewEventoCodificacionHoraria)
                {
                    // Horary codification events are logged only.
                    PGLog.LogInfo("Se ha recibido un evento de codificacion horaria");
                }
                else if (evento is EventoPresenciaBelrimex)
                {
                    ProcesarEvento_PresenciaBelrimex((EventoPresenciaBelrimex)evento);
                }
                else if (evento is EventoAlarmaBelrimexAceptada)
                {
                    ProcesarEvento_AlarmaBelrimexAceptada((EventoAlarmaBelrimexAceptada)evento);
                }
            }
            catch (Exception e)
            {
                PGLog.LogError(e);
            }
            SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "Fin de procesado evento");
        }

        /// <summary>
        /// Returns the ID of the first resource whose IDTipoRecurso is -95, or null through the
        /// null-conditional when there is none.
        /// </summary>
        private int? BuscarTerminalBelrimex(BDDataContext dc)
        {
            return dc.REC_Recursos.FirstOrDefault(x => x.IDTipoRecurso == -95)?.ID;
        }

        /// <summary>
        /// Works on its own context and persists everything with one SubmitChanges at the end. An
        /// exception before that point skips the save and reaches OnProcesarEvento's catch, and no
        /// reply is sent. Otherwise a RespuestaAtencion carrying the request GUID is sent in every
        /// branch; only the non-AtenderTodo branch fills IDAviso.
        /// </summary>
        private void ProcesarEvento_GenerarAtencion(GenerarAtencion eRecibido)
        {
            using (BDDataContext dc = new BDDataContext())
            {
                // The worker configuration is attached before any branch that might need it.
                eRecibido.Atencion.ConfiguracionActividadesTrabajador = DarConfiguracionTrabajador(dc, eRecibido.Atencion.IDPersona);

                // With no person, the groups become every profile ID. With a person but no
                // matching worker, GruposPersona is left as it arrived.
                if (eRecibido.Atencion.IDPersona == null)
                {
                    eRecibido.Atencion.GruposPersona = dc.PGT_Perfils.Select(x => x.ID).ToList();
                }
                else
                {
                    var trabajador = dc.TRA_Trabajadors.FirstOrDefault(x => x.IDPersona == eRecibido.Atencion.IDPersona);
                    if (trabajador != null)
                        eRecibido.Atencion.GruposPersona = trabajador.ListaGruposTrabajadores.Select(x => x.ID).ToList();
                }

                if (eRecibido.Atencion.IDPersona == null)
                {
                    SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "Ev GenerarAtencion. IDpersona vale null");
                }
                else
                {
                    SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "Ev GenerarAtencion. IDpersona vale " + eRecibido.Atencion.IDPersona);
                }

                // When the request cannot be an attention, an activity is created only if
                // PuedeSerActividad is set, and the reply reports true either way.
                if (!eRecibido.Atencion.PuedeSerAtencion)
                {
                    SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "Ev GenerarAtencion. eRecibido.Atencion.PuedeSerAtencion = false");
                    bool resultado = false;
                    if (eRecibido.Atencion.PuedeSerActividad)
                    {
                        SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "Ev GenerarAtencion. eRecibido.Atencion.PuedeSerActividad = true");
                        SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "Ev GenerarAtencion. Entrando en CrearActividadTarjeta()");
                        CrearActividadTarjeta(dc, eRecibido.Atencion);
                        SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "Ev GenerarAtencion. Fin de CrearActividadTarjeta()");
                    }

                    resultado = true;
                    RespuestaAtencion e = new RespuestaAtencion()
                    {
                        Resultado = resultado,
                        Referencia = eRecibido.GUID,
                        IDAviso = null,
                        GuidAlarma =  eRecibido.Atencion.GuidAlarma
                    };
                    EnviarEventoAServidor(this, e);
                }
                else
                {
                    SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "Ev GenerarAtencion. eRecibido.Atencion.PuedeSerAtencion = true");
                    if (eRecibido.Atencion.AtenderTodo)
                    {
                        SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "Ev GenerarAtencion. eRecibido.Atencion.AtenderTodo = true");
                        // Attend-all never queues the request, so EncolarSiNoPendientes is forced
                        // off before the helpers run.
                        eRecibido.Atencion.EncolarSiNoPendientes = false;
                        bool resultado = false;
                        if (eRecibido.Atencion.AccionActividad == TipoAccionActividad.EntradaSalidaOAtender)
                        {
                            SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "Ev GenerarAtencion. eRecibido.Atencion.AccionActividad == TipoAccionActividad.EntradaSalidaOAtender");
                            SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "Ev GenerarAtencion. Entrando en EjecutarAtenderTodo()");
                            resultado = EjecutarAtenderTodo(dc, eRecibido.Atencion, null);
                            SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "Ev GenerarAtencion. Fin de EjecutarAtenderTodo() y ha devuelto "+ (resultado?"true":"false"));
                            // A failed attend-all becomes a card activity when allowed; if not
                            // allowed, the reply reports false.
                            if (!resultado && eRecibido.Atencion.PuedeSerActividad)
                            {
                                SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "Ev GenerarAtencion. resultado==false && eRecibido.Atencion.PuedeSerActividad");
                                SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "Ev GenerarAtencion. Entrando en CrearActividadTarjeta()");
                                CrearActividadTarjeta(dc, eRecibido.Atencion);
                                SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "Ev GenerarAtencion. Saliendo de CrearActividadTarjeta()");
                                resultado = true;
                            }

                        }
                        else
                        {
                            // Any other AccionActividad always creates an activity and reports
                            // true.
                            SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "Ev GenerarAtencion. eRecibido.Atencion.AccionActividad != TipoAccionActividad.EntradaSalidaOAtender");
                            SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "Ev GenerarAtencion. Entrando en CrearActividadTarjeta()");
                            CrearActividadTarjeta(dc, eRecibido.Atencion);
                            SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "Ev GenerarAtencion. Saliendo de CrearActividadTarjeta()");
                            resultado = true;
                        }

                        RespuestaAtencion e = new RespuestaAtencion()
                        {
                            Resultado = resultado,
                            Referencia = eRecibido.GUID,
                            IDAviso = null,
                            GuidAlarma = eRecibido.Atencion.GuidAlarma
                        };
                        EnviarEventoAServidor(this, e);
                    }
                    else
                    {
                        SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "Ev GenerarAtencion. Ev GenerarAtencion. eRecibido.Atencion.AtenderTodo = false");
                        // EjecutarAtencion fills idAviso through ref, and the reply carries that
                        // value.
                        int? idAviso = null;
                        bool resultado = false;
                        if (eRecibido.Atencion.AccionActividad == TipoAccionActividad.EntradaSalidaOAtender)
                        {
                            SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "Ev GenerarAtencion. eRecibido.Atencion.AccionActividad == TipoAccionActividad.EntradaSalidaOAtender");
                            SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "Ev GenerarAtencion. Entrando en EjecutarAtencion()");
                            resultado = EjecutarAtencion(eRecibido.Atencion, dc, null, ref idAviso);
                            SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "Ev GenerarAtencion. Fin de EjecutarAtencion() y ha devuelto " + (resultado?"true":"false"));
                            // Fallback order after a failed attention: queue it if
                            // EncolarSiNoPendientes is set, otherwise create an activity if
                            // PuedeSerActividad is set, otherwise report false. For example, with
                            // both flags off the reply has Resultado false and whatever idAviso
                            // the attention left.
                            if (!resultado)
                            {
                                if (eRecibido.Atencion.EncolarSiNoPendientes)
                                {
                                    SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "Ev GenerarAtencion. eRecibido.Atencion.EncolarSiNoPendientes = true");
                                    SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "Ev GenerarAtencion. Entrando en EncolarAtencion()");
                                    EncolarAtencion(eRecibido.Atencion);
                                    SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "Ev GenerarAtencion. Fin de EncolarAtencion()");
                                    resultado = true;
                                }
                                else
                                {
                                    SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "Ev GenerarAtencion. eRecibido.Atencion.EncolarSiNoPendientes = false");
                                    if (eRecibido.Atencion.PuedeSerActividad)
                                    {
                                        SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "Ev GenerarAtencion. eRecibido.Atencion.PuedeSerActividad");
                                        SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "Ev GenerarAtencion. Entrando en CrearActividadTarjeta()");
                                        CrearActividadTarjeta(dc, eRecibido.Atencion);
                                        SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "Ev GenerarAtencion. Fin de CrearActividadTarjeta()");
                                        resultado = true;
                                    }
                                }
                            } 
                        }
                        else
                        {
                            SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "Ev GenerarAtencion. eRecibido.Atencion.AccionActividad != TipoAccionActividad.EntradaSalidaOAtender");
                            SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "Ev GenerarAtencion. Entrando en CrearActividadTarjeta()");
                            CrearActividadTarjeta(dc, eRecibido.Atencion);
                            SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "Ev GenerarAtencion. Fin de CrearActividadTarjeta()");
                            resultado = true;
                        }

                        RespuestaAtencion e = new RespuestaAtencion()
                        {
                            Resultado = resultado,
                            Referencia = eRecibido.GUID,
                            IDAviso = idAviso,
                            GuidAlarma = eRecibido.Atencion.GuidAlarma
                        };

                        EnviarEventoAServidor(this, e);
                    }
                }
                // A single save covers every change the helpers made on dc.
                dc.SubmitChanges();
            }            
        }
    }
}
