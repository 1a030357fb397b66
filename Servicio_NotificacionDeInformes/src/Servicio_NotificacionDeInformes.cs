/*
 * Sends scheduled notifications from a server-side service: periodic result reports to members of
 * configured profiles, alerts about unfinished resource incidents grouped by ordered rules, and
 * automatic delivery of saved searches as CSV and PDF attachments. OnIniciar and each
 * PGEvento_Timer1m event run the same sequence of checks in the same order, and each check decides
 * from the current time and stored timestamps whether anything is due. Incident-alert and
 * automatic-report timestamps live in MiConfiguracion and are written back with EscribirEnBD after
 * each send, while the periodic-report guard lives only in the _FechaUltimoDisparo field. Incident
 * e-mails are raised as Evento_EnviarEmail events through Servidor, and this same class receives
 * that event type and delivers it over SMTP; the two report senders talk to SMTP directly.
 */
using System;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Collections.Generic;
using PGNucleo;
using Eventos;
using PAComun;
using BD;
using PAComun.Clases.Areas.Servicios.Servicio_NotificacionDeInformes.ConfiguracionServicio;
using PAComun.Clases.Areas.Servicios.Servicio_NotificacionDeInformes.Eventos;
using System.IO;
using PGNucleo.Clases.Areas.PGBuscador;
using PGNucleo.Clases.Areas.PGConfigInforme;
using PGNucleo.Clases.Areas.PGSesion;
using System.Data;
using PAComun.Clases.Areas.Servicios.Servicio_NotificacionDeInformes.Clases;
using PAComun.Clases;

namespace Servicio_NotificacionDeInformes
{
    public partial class Servicio_NotificacionDeInformes : PGNucleo.PGServicio
    {
        /// <summary>
        /// Typed view of the base Configuracion. The as-cast yields null if the base holds any
        /// other type, so every member here relies on the configuration having been loaded as the
        /// type returned by ClaseConfiguracion.
        /// </summary>
        public PAComun.Clases.Areas.Servicios.Servicio_NotificacionDeInformes.ConfiguracionServicio.Configuracion_Servicio_NotificacionDeInformes MiConfiguracion
        { get { return (this.Configuracion as PAComun.Clases.Areas.Servicios.Servicio_NotificacionDeInformes.ConfiguracionServicio.Configuracion_Servicio_NotificacionDeInformes); } }

        /// <summary>
        /// Passed to every EscribirEnBD call in this class as the key under which this service's
        /// configuration is stored.
        /// </summary>
        public override int IDServicio { get { return 9; } }

        public override string Nombre { get { return Properties.Resources.Servicio_NotificacionDeInformes_ServicioDeNotificacionDeInformes; } }
        public override string Descripcion { get { return Properties.Resources.Servicio_NotificacionDeInformes_ServicioQueSegpnSuConfiguracionEnviaInformesPo_Etc; } }
        public override System.Drawing.Image Imagen { get { return PAComun.Properties.Resources.Servicio_NotificacionInformes; } }
        /// <summary>
        /// The two event types this service asks to receive: the timer tick that drives all
        /// scheduling checks, and Evento_EnviarEmail, which OnProcesarEvento turns into an SMTP
        /// message. A new list is built on each read.
        /// </summary>
        public override List<Type> ClasesEventoRecepcion
        {
            get
            {
                return new List<Type>() { typeof(PGEvento_Timer1m),
                                          typeof(Evento_EnviarEmail)
                                        };
            }
        }

        public override bool RequiereLicencia { get { return true; } }

        /// <summary>
        /// Moment of the last run of the periodic report e-mails. It is kept only in memory and
        /// starts empty after each start, and it stops ProcesarEnvioInformes from sending the same
        /// day's reports again on every later tick.
        /// </summary>
        DateTime? _FechaUltimoDisparo = null;

        protected override Type ClaseVentana { get { return null; } }

        protected override void OnIniciar()
        {
            // Clearing the guard means a restart after HoraEnvio on a day that was already served
            // sends that day's periodic reports a second time.
            _FechaUltimoDisparo = null;
                        
            try
            {
                // Clearing both timestamps and persisting them restarts the incident alerts: the
                // first alert after a start waits only for HoraInicioEnvioNotificaciones, not for
                // a full interval.
                MiConfiguracion.UltimaFechaNotificacionEmail = null;
                MiConfiguracion.UltimaFechaNotificacionSMS = null;
                MiConfiguracion.EscribirEnBD(PGConfiguracion.TipoConfiguracion.Servicio, this.IDServicio);

                // Same order as the timer branch of OnProcesarEvento. The Procesar methods shown
                // here catch and log their own errors; an exception raised before them, such as
                // from EscribirEnBD, skips all of them and is discarded by the catch below without
                // logging.
                ProcesarEnvioInformes();
                ProcesarNotificacionesIncidenciasRecursos();
                ProcesarEnvioInformesAccesos();
                
                ProcesarEnvioAutomaticoInformes();
            }
            catch (Exception ex)
            {
            }
        }

        protected override Type ClaseConfiguracion
        {
            get
            {
                return typeof(PAComun.Clases.Areas.Servicios.Servicio_NotificacionDeInformes.ConfiguracionServicio.Configuracion_Servicio_NotificacionDeInformes);
            }
        }

        protected override void OnFinalizar() { }

        /// <summary>
        /// Sends the periodic results e-mail for each period that is due today, at most once per
        /// day per process run. Recipients are the workers that have an e-mail address and whose
        /// user holds a profile listed in GruposEnvio. Any exception, including an SMTP error from
        /// EnviarInforme, is logged and ends the pass; because the guard is already set by then,
        /// the unsent periods are not retried until the next day.
        /// </summary>
        private void ProcesarEnvioInformes()
        {
            try
            {
                // Nothing to do when the service is off or no period flag is set.
                if (!MiConfiguracion.Activo || (!MiConfiguracion.EnvioDiario && !MiConfiguracion.EnvioSemanal && !MiConfiguracion.EnvioMensual && !MiConfiguracion.EnvioAnual))
                    return;

                DateTime fechaActual = DateTime.Now;

                // Both values are minutes since midnight. Example: HoraEnvio 08:30 gives 510, so
                // at 08:29 (509) the method returns and from 08:30 on it goes ahead. Seconds and
                // the date part of HoraEnvio are ignored.
                int horaActual = (fechaActual.Hour * 60) + fechaActual.Minute;
                int minutoProgramadoEnvio = (this.MiConfiguracion.HoraEnvio.Hour * 60) + this.MiConfiguracion.HoraEnvio.Minute;
                if (horaActual < minutoProgramadoEnvio) return;

                // After a run today, later ticks leave here; the date comparison lets the first
                // tick after HoraEnvio on the next day through.
                if (_FechaUltimoDisparo != null)
                    if (_FechaUltimoDisparo.Value.Date == fechaActual.Date)
                        return;

                // The guard is set before any query, so a day on which no group or no address is
                // found, or on which a send fails, still counts as served.
                this._FechaUltimoDisparo = fechaActual;

                //Los parametros de configuracion
                using (global::BD.BDDataContext db = new global::BD.BDDataContext())
                {
                    //Los nombres de los grupos en la config
                    List<string> nombresGrupos = db.TRA_GrupoTrabajadors.Where(g => MiConfiguracion.GruposEnvio.Contains(g.IDPerfil)).Select(g => g.Nombre).ToList();
                    // If no configured profile matches a worker group, nothing is sent today.
                    if (nombresGrupos.Count == 0) return;

                    //La descripcion de los grupos en el pie de informe
                    StringBuilder gruposPieDescripcion = new StringBuilder();
                    // Footer text naming the recipient groups. Names are HTML-encoded because the
                    // report body is HTML. Example: groups A and B give "A, B. " after the label.
                    gruposPieDescripcion.Append("<BR>" + Properties.Resources.Servicio_NotificacionDeInformes_LaConfiguracionActualIndicaQueLasNotificacione_Etc + ": ");

                    foreach (string grupoNombre in nombresGrupos)
                    {
                        gruposPieDescripcion.Append(System.Net.WebUtility.HtmlEncode(grupoNombre));
                        
                        // The last list element is compared by value, so the final name is
                        // followed by ". " and the others by ", ".
                        if (nombresGrupos.Last() == grupoNombre)
                            gruposPieDescripcion.Append(". ");
                        else
                            gruposPieDescripcion.Append(", ");
                    }

                    //Los emails de los trabajadores a comunicar fichajes
                    List<string> emailsDestino = db.TRA_Trabajadors.Where(t => t.PAC_Persona.Email != null && t.PGT_Usuario.PGT_Usuario_Perfils.Count(p => MiConfiguracion.GruposEnvio.Contains(p.IDPerfil)) > 0).Select(t => t.PAC_Persona.Email).ToList();
                    // One address per matching worker, with no de-duplication across workers; an
                    // empty result ends the pass without sending.
                    if (emailsDestino.Count == 0) return;

                    //Enviamos en caso de ser margado las opciones diaria, semanal, mensual o anual

                    #region "DIARIA"

                    if (MiConfiguracion.EnvioDiario)
                    {
                        // Every period window ends at today's midnight. The daily one runs from
                        // yesterday 00:00 to today 00:00, a one-day span that EnviarInforme labels
                        // as a day.
                        PAComun.Clases.Areas.Servicios.Servicio_NotificacionDeInformes.Clases.InformeDeServicioNotificacion.ParametrosInforme param = new PAComun.Clases.Areas.Servicios.Servicio_NotificacionDeInformes.Clases.InformeDeServicioNotificacion.ParametrosInforme();
                        param.FechaFin = new DateTime(fechaActual.Year, fechaActual.Month, fechaActual.Day, 0, 0, 0);
                        param.FechaInicio = param.FechaFin.AddDays(-1);

                        EnviarInforme(param, emailsDestino, gruposPieDescripcion.ToString());
                    }

                    #endregion

                    // Mondays only: from the previous Monday 00:00 to this Monday 00:00, a
                    // seven-day span. Several blocks can fire in one pass; on a Monday that is
                    // also the first of January, all four reports go out as separate e-mails.
                    if (MiConfiguracion.EnvioSemanal && fechaActual.DayOfWeek == System.DayOfWeek.Monday)
                    {
                        PAComun.Clases.Areas.Servicios.Servicio_NotificacionDeInformes.Clases.InformeDeServicioNotificacion.ParametrosInforme param = new PAComun.Clases.Areas.Servicios.Servicio_NotificacionDeInformes.Clases.InformeDeServicioNotificacion.ParametrosInforme();
                        param.FechaFin = new DateTime(fechaActual.Year, fechaActual.Month, fechaActual.Day, 0, 0, 0);
                        param.FechaInicio = param.FechaFin.AddDays(-7);

                        EnviarInforme(param, emailsDestino, gruposPieDescripcion.ToString());
                    }

                    // First of the month only: from the first of the previous month to the first
                    // of this one, 28 to 31 days, which EnviarInforme labels as a month because it
                    // lies between 20 and 40.
                    if (MiConfiguracion.EnvioMensual && fechaActual.Day == 1)
                    {
                        PAComun.Clases.Areas.Servicios.Servicio_NotificacionDeInformes.Clases.InformeDeServicioNotificacion.ParametrosInforme param = new PAComun.Clases.Areas.Servicios.Servicio_NotificacionDeInformes.Clases.InformeDeServicioNotificacion.ParametrosInforme();
                        param.FechaFin = new DateTime(fechaActual.Year, fechaActual.Month, 1, 0, 0, 0);
                        param.FechaInicio = param.FechaFin.AddMonths(-1);

                        EnviarInforme(param, emailsDestino, gruposPieDescripcion.ToString());
                    }

                    // First of January only: the whole previous calendar year, 365 or 366 days,
                    // above the 300-day threshold that EnviarInforme uses for a year.
                    if (MiConfiguracion.EnvioAnual && fechaActual.Day == 1 && fechaActual.Month == 1)
                    {
                        PAComun.Clases.Areas.Servicios.Servicio_NotificacionDeInformes.Clases.InformeDeServicioNotificacion.ParametrosInforme param = new PAComun.Clases.Areas.Servicios.Servicio_NotificacionDeInformes.Clases.InformeDeServicioNotificacion.ParametrosInforme();
                        param.FechaFin = new DateTime(fechaActual.Year, 1, 1, 0, 0, 0);
                        param.FechaInicio = param.FechaFin.AddYears(-1);

                        EnviarInforme(param, emailsDestino, gruposPieDescripcion.ToString());
                    }

                }
            }
            catch (Exception ex)
            {
                PGLog.LogError("Servicio - Notificación de Informes: Error al enviar el mensaje", ex);
            }
        }

        /// <summary>
        /// Alerts about resource incidents that have no FechaFinalizacion, by SMS and/or by e-mail.
        /// Each channel has its own timestamp and interval in hours. Rules are read by Orden, and
        /// each pending incident is claimed by the first rule that matches it, so a later rule only
        /// sees incidents that no earlier rule took. Errors are logged and end the pass.
        /// </summary>
        private void ProcesarNotificacionesIncidenciasRecursos()
        {
            try
            {
                // Due when nothing has been sent since start and the time of day has reached
                // HoraInicioEnvioNotificaciones, or when IntervaloNotificacionEMail hours have
                // passed since the last send. Example: interval 4 and last send at 09:00 means the
                // next one is due from 13:00.
                bool bProcesarEmails = (MiConfiguracion.UltimaFechaNotificacionEmail == null && DateTime.Now.TimeOfDay >= MiConfiguracion.HoraInicioEnvioNotificaciones.TimeOfDay) ||
                                        (MiConfiguracion.UltimaFechaNotificacionEmail != null && MiConfiguracion.UltimaFechaNotificacionEmail.Value.AddHours(MiConfiguracion.IntervaloNotificacionEMail) <= DateTime.Now);

                // Same rule for SMS, with its own interval. Once a first send has happened,
                // HoraInicioEnvioNotificaciones no longer applies, so later alerts can go out at
                // any hour.
                bool bProcesarSMS = (MiConfiguracion.UltimaFechaNotificacionSMS == null && DateTime.Now.TimeOfDay >= MiConfiguracion.HoraInicioEnvioNotificaciones.TimeOfDay) ||
                                        (MiConfiguracion.UltimaFechaNotificacionSMS != null && MiConfiguracion.UltimaFechaNotificacionSMS.Value.AddHours(MiConfiguracion.IntervaloNotificacionSMS) <= DateTime.Now);

                // If neither channel is due, the database is not touched.
                if (!bProcesarEmails && !bProcesarSMS) return;

                using (BDDataContext db = new BDDataContext())
                {
                    PGConfiguracionNucleo cfgNucleo = PGConfiguracionNucleo.DeBD();

                    List<REC_ReglaNotificacion> bdReglas = (from r in db.REC_ReglaNotificacions
                                                            orderby r.Orden
                                                            select r).ToList();

                    // All unfinished incidents are loaded once; the rule loop below removes the
                    // ones each rule claims from this list.
                    List<VREC_Incidencia> bdIncidenciasPendientes = (from i in db.VREC_Incidencias
                                                                     where i.FechaFinalizacion == null //Pendientes de finalizar
                                                                     select i).ToList();

                    foreach (REC_ReglaNotificacion bdRegla in bdReglas)
                    {
                        // A null IDTipoIncidencia or IDTipoRecurso on the rule matches any value,
                        // so a rule with both null takes every incident still left.
                        List<VREC_Incidencia> bdIncidenciasDeRegla = bdIncidenciasPendientes.Where(i => (bdRegla.IDTipoIncidencia.HasValue == false || i.IDTipoIncidencia == bdRegla.IDTipoIncidencia.Value) && 
                                                                                                        (bdRegla.IDTipoRecurso.HasValue == false || i.IDTipoRecurso == bdRegla.IDTipoRecurso.Value)).ToList();
                        if (bdIncidenciasDeRegla.Count == 0) continue;
                        
                        // Incidents are removed before the actions are checked, so a rule with no
                        // configuration or no actions still claims its incidents, and those
                        // incidents get no alert in this pass.
                        bdIncidenciasPendientes.RemoveAll(i => bdIncidenciasDeRegla.Contains(i));

                        ConfiguracionAccionesNotificacion cfgRegla = bdRegla.LeerConfiguracion();
                        // If no rule reaches the sending steps, neither timestamp moves and the
                        // check repeats on every call until something is sent.
                        if (cfgRegla == null || cfgRegla.Acciones.Count == 0) continue;
                        
                        //1) Notificaciones SMS
                        if (bProcesarSMS)
                        {
                            // Phone numbers of all SMS actions of the rule, with duplicates
                            // removed so each number gets one message.
                            List<string> destinos = cfgRegla.Acciones.OfType<AccionNotificacion_EnviarSMS>().SelectMany(a => a.Telefonos).Distinct().ToList();

                            if (destinos.Count > 0)
                            {//Qualeto: XX Incidencias en YYYYY:
                                //UN CONTADOR DE INCIDENCIAS POR CADA TIPO, y tambien total
                                string mensaje = "QUALETO: ";
                                // The message holds a fixed prefix, the rule's total count, the
                                // centre name and a colon, then one "count name," entry per group.
                                mensaje += bdIncidenciasDeRegla.Count + " incidencias en " + Servidor.ConfiguracionNucleo.NombreCentro + ":";

                                // Groups by incident name followed by " de " and the resource type
                                // when the incident has one; when IDTipoRecurso is null the suffix
                                // is null and the key is the name alone. Example: two incidents X
                                // on resource type T and one Y without type give "2 X de T,1 Y,".
                                foreach (var g in bdIncidenciasDeRegla.GroupBy(i => i.Incidencia + (i.IDTipoRecurso != null ? (" de " + i.TipoRecurso) : null)).Select(g => new { Incidencia = g.Key, Total = g.Count() }).ToList())
                                    mensaje += g.Total + " " + g.Incidencia + ",";

                                // Removes the trailing comma left by the loop; Trim would also
                                // remove leading commas, but the message starts with the prefix.
                                mensaje = mensaje.Trim(new char[] { ',' });

                                foreach (string destino in destinos)
                                {
                                    PAComun.ServicioEnvioSMS.EnviarSMS sms = new PAComun.ServicioEnvioSMS.EnviarSMS();
                                    sms.NumeroDestino = destino;
                                    sms.Texto = mensaje;

                                    // Each SMS is raised as an event through Servidor, not sent
                                    // from here.
                                    Servidor.EnviarEvento(this, sms);
                                }
                            }

                            // Set inside the rule loop, after each rule, even when that rule had
                            // no phone numbers. bProcesarSMS was computed once before the loop, so
                            // every rule in this pass still sends, and the next interval counts
                            // from the last rule processed.
                            MiConfiguracion.UltimaFechaNotificacionSMS = DateTime.Now;
                            MiConfiguracion.EscribirEnBD(PGConfiguracion.TipoConfiguracion.Servicio, this.IDServicio);
                        }

                        //2) Notificaciones Email
                        if (bProcesarEmails)
                        {
                            Evento_EnviarEmail emailEnviar = new Evento_EnviarEmail();

                            emailEnviar.Asunto = Properties.Resources.Servicio_NotificacionDeInformes_NotificacionDeIncidenciasQualetoEnCentro + " " + Servidor.ConfiguracionNucleo.NombreCentro;

                            //Destinatarios
                            List<string> destinos = cfgRegla.Acciones.OfType<AccionNotificacion_EnviarEmail>().SelectMany(a => a.EMails).Distinct().ToList();
                            // Addresses go in BCC. A rule without e-mail actions leaves this list
                            // empty, and the Evento_EnviarEmail handler in OnProcesarEvento
                            // returns without sending when To, CC and BCC are all empty.
                            emailEnviar.DestinosBCC = destinos;

                            //Cuerpo
                            StringBuilder strCuerpo = new StringBuilder();

                            // Header paragraph: the rule's incident count, then the resource type
                            // and incident type the rule filters on, or the "all" text when that
                            // filter is null.
                            strCuerpo.Append("<P><B>" + Properties.Resources.Servicio_NotificacionDeInformes_TotalDeIncidenciasPendientesDeFinalizar + ": " + bdIncidenciasDeRegla.Count().ToString() + "</B>");
                            strCuerpo.Append("<BR />");
                            strCuerpo.Append("- " + Properties.Resources.Servicio_NotificacionDeInformes_TiposDeDispositivosQueSeMuestran + ": ");
                            strCuerpo.Append("<B>");

                            if (bdRegla.IDTipoRecurso != null)
                            {
                                // Type names come from the database and are HTML-encoded, like the
                                // table cells.
                                strCuerpo.Append(System.Net.WebUtility.HtmlEncode(bdRegla.REC_TipoRecurso.Nombre));
                            }
                            else
                            {
                                strCuerpo.Append(" " + Properties.Resources.Servicio_NotificacionDeInformes_Todos);
                            }
                            
                            strCuerpo.Append("</B>");
                            strCuerpo.Append("<BR />");
                            strCuerpo.Append("- " + Properties.Resources.Servicio_NotificacionDeInformes_TiposDeIncidenciasQueSeMuestran + ": ");
                            strCuerpo.Append("<B>");
                            
                            if (bdRegla.IDTipoIncidencia != null)
                            {
                                strCuerpo.Append(System.Net.WebUtility.HtmlEncode(bdRegla.REC_TipoIncidencia.Nombre));
                            }
                            else
                            {
                                strCuerpo.Append(" " +Properties.Resources.Servicio_NotificacionDeInformes_Todas);
                            }
                            
                            strCuerpo.Append("</B>");
                            strCuerpo.Append("</P>");

                            strCuerpo.Append("<P><B>" + Properties.Resources.Servicio_NotificacionDeInformes_TABLADEINCIDENCIAS + "</B></P>" );

                            // One row of eight cells per incident, in the same order as the header
                            // list passed below; both dates use the dd/MM/yyyy HH:mm:ss pattern.
                            List<List<string>> dataTabla = bdIncidenciasDeRegla.Select(i => new List<string>() {i.Recurso,
                                                                                                                 i.TipoRecurso,
                                                                                                                 i.Zona,
                                                                                                                 i.Incidencia,
                                                                                                                 i.Observaciones,
                                                                                                                 i.Contador.ToString(),
                                                                                                                 i.FechaInicio.ToString("dd/MM/yyyy HH:mm:ss"),
                                                                                                                 i.FechaUltimoMensaje.ToString("dd/MM/yyyy HH:mm:ss")
                                                                                                                }).ToList();
                            strCuerpo.Append(CrearHTMLParaTabla(new List<string>() { Properties.Resources.Servicio_NotificacionDeInformes_Recurso,
                                                                                      Properties.Resources.Servicio_NotificacionDeInformes_TipoDeRecurso,
                                                                                      Properties.Resources.Servicio_NotificacionDeInformes_Zona,
                                                                                      Properties.Resources.Servicio_NotificacionDeInformes_Incidencia,
                                                                                      Properties.Resources.Servicio_NotificacionDeInformes_Observaciones,
                                                                                      Properties.Resources.Servicio_NotificacionDeInformes_Total,
                                                                                      Properties.Resources.Servicio_NotificacionDeInformes_Primera,
                                                                                      Properties.Resources.Servicio_NotificacionDeInformes_Ultima
                                                                                      },
                                                                                    dataTabla));
                            emailEnviar.Cuerpo = strCuerpo.ToString();

                            // As with the SMS, the e-mail is raised as an event; this class lists
                            // Evento_EnviarEmail among the events it receives and sends it over
                            // SMTP in OnProcesarEvento.
                            Servidor.EnviarEvento(this, emailEnviar);

                            // Same per-rule timing as the SMS timestamp: set after each rule that
                            // reaches this step.
                            MiConfiguracion.UltimaFechaNotificacionEmail = DateTime.Now;
                            MiConfiguracion.EscribirEnBD(PGConfiguracion.TipoConfiguracion.Servicio, this.IDServicio);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                PGLog.LogError("Servicio de Notificación de Informes - Error al Notificar incidencias de recursos:", ex);
            }
        }

        /// <summary>
        /// Builds an HTML table with inline styles: one header row from campos, then one row per
        /// inner list of datosTabla, with alternating backgrounds. Header texts are written as
        /// given and cell texts are HTML-encoded, so a null cell value gives an empty cell. Nothing
        /// ties the row length to the header count, so callers must pass rows with as many cells as
        /// there are headers.
        /// </summary>
        private string CrearHTMLParaTabla(List<string> campos, List<List<string>> datosTabla)
        {
            StringBuilder strTable = new StringBuilder();
            strTable.Append("<TABLE width=\"800\" style=\"font-size:11px; font-family:Arial, Helvetica, sans-serif; border-bottom-width:1px; border-bottom-color:#376092; border-bottom-style:solid\" cellpadding=\"2\" cellspacing=\"0\">");
            //Headers
            strTable.Append("<TR style=\"background-color:#376092; color:#FFF; \">"); //Simular cabeceras
            foreach (string campo in campos)
            {
                strTable.Append("<TH scope=\"col\">");
                strTable.Append(campo);
                strTable.Append("</TH>");
            }
            strTable.Append("</TR>");

            //Data
            int contarFila = -1;
            foreach (List<string> data in datosTabla)
            {
                // The counter starts at -1 so the first row is 0: rows 0, 2, 4 and so on are
                // plain, and rows 1, 3 and so on get the shaded background.
                contarFila += 1;

                if (contarFila % 2 == 0)
                {
                    strTable.Append("<TR>");
                }
                else
                {
                    strTable.Append("<TR style=\"background-color:#D8E1EA;\">");
                }

                foreach (string campo in data)
                {
                    strTable.Append("<TD>");
                    strTable.Append(System.Net.WebUtility.HtmlEncode(campo));
                    strTable.Append("</TD>");
                }

                strTable.Append("</TR>");
            }

            strTable.Append("</TABLE>");

            return strTable.ToString();
        }

        /// <summary>
        /// On the timer tick, runs the same checks in the same order as OnIniciar, and each one
        /// decides for itself whether anything is due. On Evento_EnviarEmail, builds a UTF-8 HTML
        /// message from the event and sends it over SMTP using the core configuration read from the
        /// database for each message; failures are logged. Other event types are ignored.
        /// </summary>
        protected override void OnProcesarEvento(PGEvento evento)
        {
            if (evento is PGEvento_Timer1m)
            {
                ProcesarEnvioInformes();
                ProcesarNotificacionesIncidenciasRecursos();
                ProcesarEnvioInformesAccesos();

                ProcesarEnvioAutomaticoInformes();

                return;
            }

            if (evento is PAComun.Clases.Areas.Servicios.Servicio_NotificacionDeInformes.Eventos.Evento_EnviarEmail)
            {
                try
                {
                    Evento_EnviarEmail emailConfiguracion = evento as PAComun.Clases.Areas.Servicios.Servicio_NotificacionDeInformes.Eventos.Evento_EnviarEmail;

                    PGConfiguracionNucleo cfgNucleo = PGConfiguracionNucleo.DeBD();

                    // An event with no To, CC or BCC address is dropped without logging.
                    if (emailConfiguracion.Destinos.Count == 0 && emailConfiguracion.DestinosBCC.Count == 0 && emailConfiguracion.DestinosCC.Count == 0)
                        return; //Nada que enviar                    

                    MailMessage correo = new MailMessage();
                    // The sender address is also used as the display name.
                    correo.From = new MailAddress(cfgNucleo.UsuarioEmailOrigen, cfgNucleo.UsuarioEmailOrigen);
                    correo.BodyEncoding = UTF8Encoding.UTF8;
                    correo.IsBodyHtml = true;

                    foreach (string destinoBCC in emailConfiguracion.DestinosBCC)
                        correo.Bcc.Add(destinoBCC);

                    foreach (string destinoCC in emailConfiguracion.DestinosCC)
                        correo.CC.Add(destinoCC);

                    foreach (string destino in emailConfiguracion.Destinos)
                        correo.To.Add(destino);

                    foreach (Adjunto adjunto in emailConfiguracion.Adjuntos)
                    {
                        // Each attachment is read from a MemoryStream over its byte array, with
                        // the name and MIME type taken from the event.
                        correo.Attachments.Add(new System.Net.Mail.Attachment(new MemoryStream(adjunto.Datos), adjunto.Nombre, adjunto.TipoMIME));
                    }

                    correo.Subject = emailConfiguracion.Asunto;
                    correo.Body = emailConfiguracion.Cuerpo;

                    // The footer is appended after Cuerpo, so it is the last part of the HTML
                    // body.
                    if (emailConfiguracion.IncluirPieEstandar)
                    {//Añadimos el pie habitual para los emails
                        correo.Body += "<P>";
                        correo.Body += "____________________________________________________________________";
                        correo.Body += "<BR>" + "(" + Properties.Resources.Servicio_NotificacionDeInformes_NoResponderEsteMensajeHaSidoEnviadoDeManeraAut_Etc + ")</BR>";
                        correo.Body += "</P>";
                    }

                    //Configuro el cliente SMTP
                    System.Net.Mail.SmtpClient oSmtpClient = new System.Net.Mail.SmtpClient(cfgNucleo.ServidorSMTP, cfgNucleo.PuertoServidorSMTP);
                    oSmtpClient.UseDefaultCredentials = false;
                    oSmtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                    // ServidorSMTP must be non-null here: ToUpper on null throws, and the message
                    // is then only logged as not sent.
                    if (cfgNucleo.ServidorSMTP.ToUpper().Contains("GMAIL"))
                    {
                        oSmtpClient.Credentials = new System.Net.NetworkCredential(cfgNucleo.UsuarioEmailOrigen, cfgNucleo.PasswordEmailOrigen);
                        oSmtpClient.EnableSsl = true;
                    }
                    else
                    {
                        oSmtpClient.EnableSsl = false;
                        oSmtpClient.Credentials = new System.Net.NetworkCredential(cfgNucleo.UsuarioServidorSMTP, cfgNucleo.PasswordEmailOrigen);
                    }

                    oSmtpClient.Send(correo);
                }
                catch (Exception ex)
                {
                    PGLog.LogError("Servicio de Notificación de Informes - Error al Enviar Email", ex);
                }
            }
        }

        /// <summary>
        /// Builds and sends one periodic results e-mail covering cfg.FechaInicio to cfg.FechaFin,
        /// blind-copied to every address in destinos. The body is put together from HTML templates
        /// whose @@ markers are replaced, then one section per report class listing the results it
        /// generates for cfg, and finally the footer with pie appended. The method has no catch, so
        /// any failure, including one in a report's Generar, reaches ProcesarEnvioInformes.
        /// </summary>
        private void EnviarInforme(PAComun.Clases.Areas.Servicios.Servicio_NotificacionDeInformes.Clases.InformeDeServicioNotificacion.ParametrosInforme cfg, List<string> destinos, string pie)
        {
            PGConfiguracionNucleo cfgNucleo = PGConfiguracionNucleo.DeBD();

            using (MailMessage correo = new MailMessage())
            {
                correo.BodyEncoding = UTF8Encoding.UTF8;
                correo.IsBodyHtml = true;

                correo.From = new MailAddress(cfgNucleo.UsuarioEmailOrigen, "FENBENIA");

                foreach (string destino in destinos)
                    correo.Bcc.Add(destino);

                // The subject is a fixed prefix followed by the period label worked out below.
                correo.Subject = "Qualeto, " + Properties.Resources.Servicio_NotificacionDeInformes_InformeDeResultados + ": ";

                string periodo = "";
                // The label is chosen from the span in days, matching the windows built in
                // ProcesarEnvioInformes: exactly 1 is a day, exactly 7 a week, between 20 and 40 a
                // month, above 300 a year. Any other span, for example 10 days, is shown as a
                // from-to range.
                if ((cfg.FechaFin - cfg.FechaInicio).TotalDays == 1)
                    periodo = Properties.Resources.Servicio_NotificacionDeInformes_Dia + " " + cfg.FechaInicio.ToString("dd-MMMM-yyyy");
                else if ((cfg.FechaFin - cfg.FechaInicio).TotalDays == 7)
                    periodo = Properties.Resources.Servicio_NotificacionDeInformes_Semana + " " + cfg.FechaInicio.ToString("dd-MMMM-yyyy") + " a " + cfg.FechaFin.ToString("dd-MMMM-yyyy");
                else if ((cfg.FechaFin - cfg.FechaInicio).TotalDays > 20 && (cfg.FechaFin - cfg.FechaInicio).TotalDays < 40)
                    periodo = Properties.Resources.Servicio_NotificacionDeInformes_Mes + " " + cfg.FechaInicio.ToString("MMMM-yyyy");
                else if ((cfg.FechaFin - cfg.FechaInicio).TotalDays > 300)                
                        periodo = Properties.Resources.Servicio_NotificacionDeInformes_Ano + " " + cfg.FechaInicio.ToString("yyyy");
                else
                    periodo = Properties.Resources.PalabraPeriodo + ": " + cfg.FechaInicio.ToString("dd-MMMM-yyyy") + " <--> " + cfg.FechaFin.ToString("dd-MMMM-yyyy");

                correo.Subject += periodo;

                // The markers are filled by plain string replacement; a marker missing from the
                // template is simply not filled. Centre name and period are inserted as they are.
                string strMensaje = Properties.ResourcesHTML.HTML_InicioDocumento;
                correo.Body = "";
                strMensaje = strMensaje.Replace("@@Titulo", Properties.Resources.Titulo);
                strMensaje = strMensaje.Replace("@@PalabraCentro", Properties.Resources.PalabraCentro);
                strMensaje = strMensaje.Replace("@@Centro", cfgNucleo.NombreCentro);
                strMensaje = strMensaje.Replace("@@PalabraPeriodo", Properties.Resources.PalabraPeriodo);
                strMensaje = strMensaje.Replace("@@Periodo", periodo);
                correo.Body = correo.Body + strMensaje;

                // Every subclass of InformeDeServicioNotificacion returned by ListarSubClases
                // becomes a section, in the order returned. Activator.CreateInstance needs a
                // public parameterless constructor on each one, and a class that cannot be created
                // aborts the whole e-mail.
                List<Type> listaInformes = PGNucleo.PGObjetoSerializableXML.ListarSubClases(typeof(PAComun.Clases.Areas.Servicios.Servicio_NotificacionDeInformes.Clases.InformeDeServicioNotificacion));

                foreach (Type clase in listaInformes)
                {
                    PAComun.Clases.Areas.Servicios.Servicio_NotificacionDeInformes.Clases.InformeDeServicioNotificacion informe = (PAComun.Clases.Areas.Servicios.Servicio_NotificacionDeInformes.Clases.InformeDeServicioNotificacion)Activator.CreateInstance(clase);

                    string strModulo = Properties.ResourcesHTML.HTML_Modulo;
                    strModulo = strModulo.Replace("@@Modulo", informe.Titulo);

                    correo.Body = correo.Body + Properties.ResourcesHTML.HTML_LineaEnBlanco;
                    correo.Body = correo.Body + strModulo;


                    // Each result fills one HTML_Resultado template with its title, value and
                    // comment, in the order Generar yields them.
                    foreach (PAComun.Clases.Areas.Servicios.Servicio_NotificacionDeInformes.Clases.InformeDeServicioNotificacion.Resultado resultado in informe.Generar(cfg))
                    {

                        string strResultado = Properties.ResourcesHTML.HTML_Resultado;
                        strResultado = strResultado.Replace("@@Resultado", resultado.Titulo);
                        strResultado = strResultado.Replace("@@Total", resultado.Valor);
                        strResultado = strResultado.Replace("@@Comentario", resultado.Comentario);

                        correo.Body = correo.Body + strResultado;
                    }

                }

                string strPie = Properties.ResourcesHTML.HTML_FinDocumento;
                // Resources.Pie followed by the group list built in ProcesarEnvioInformes, which
                // starts with its own <BR>.
                strPie = strPie.Replace("@@Pie", Properties.Resources.Pie + pie);

                correo.Body = correo.Body + Properties.ResourcesHTML.HTML_LineaEnBlanco;
                correo.Body = correo.Body + strPie;

                // As in the other sends, a host whose name contains "GMAIL" takes SSL and the
                // sender address as login; any other host no SSL and the SMTP user name. An
                // exception here goes up to ProcesarEnvioInformes, which logs it, and any later
                // period in that pass is skipped.
                using (SmtpClient oSmtpClient = new SmtpClient(cfgNucleo.ServidorSMTP, cfgNucleo.PuertoServidorSMTP))
                {
                    // The message and the client are both disposed by their using blocks once Send
                    // returns or throws.
                    oSmtpClient.UseDefaultCredentials = false;
                    oSmtpClient.EnableSsl = cfgNucleo.ServidorSMTP.ToUpper().Contains("GMAIL");
                    oSmtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                    oSmtpClient.Credentials = new System.Net.NetworkCredential(oSmtpClient.EnableSsl ? cfgNucleo.UsuarioEmailOrigen : cfgNucleo.UsuarioServidorSMTP, cfgNucleo.PasswordEmailOrigen);

                    oSmtpClient.Send(correo);
                }
            }
        }

        /// <summary>
        /// Sends one message to the To list with the given sender, subject, HTML body and
        /// attachments. Any failure is logged instead of thrown, so callers cannot tell whether the
        /// message went out. The attachments are added to the message, and disposing the message at
        /// the end of the using block also releases them.
        /// </summary>
        private void EnviarInforme(PGConfiguracionNucleo cfgNucleo, MailAddress origen, List<string> destinos, string asunto, string body, string pie, List<Attachment> adjuntos)
        {
            using (MailMessage correo = new MailMessage())
            {
                try
                {
                    correo.BodyEncoding = UTF8Encoding.UTF8;
                    correo.IsBodyHtml = true;

                    correo.From = origen;

                    // A malformed address makes Add throw; the catch below logs it and nothing is
                    // sent.
                    foreach (string destino in destinos)
                        correo.To.Add(destino);

                    correo.Subject = asunto;

                    correo.Body = body;

                    if (adjuntos.Count > 0)
                    {
                        foreach (Attachment attAdjunto in adjuntos)
                        {
                            correo.Attachments.Add(attAdjunto);
                        }
                    }

                    using (System.Net.Mail.SmtpClient oSmtpClient = new System.Net.Mail.SmtpClient(cfgNucleo.ServidorSMTP, cfgNucleo.PuertoServidorSMTP))
                    {
                        if (cfgNucleo.ServidorSMTP.ToUpper().Contains("GMAIL"))
                        {
                            oSmtpClient.UseDefaultCredentials = false;
                            oSmtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                            oSmtpClient.Credentials = new System.Net.NetworkCredential(cfgNucleo.UsuarioEmailOrigen, cfgNucleo.PasswordEmailOrigen);
                            oSmtpClient.EnableSsl = true;
                        }
                        else
                        {
                            oSmtpClient.UseDefaultCredentials = false;
                            oSmtpClient.EnableSsl = false;
                            oSmtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                            oSmtpClient.Credentials = new System.Net.NetworkCredential(cfgNucleo.UsuarioServidorSMTP, cfgNucleo.PasswordEmailOrigen);
                        }

                        oSmtpClient.Send(correo);
                    }
                }
                catch (Exception ex)
                {
                    PGLog.LogError("Servicio de Notificación de Informes - Error enviando email de Informes de accesos", ex);
                }
            }
        }

        /// <summary>
        /// For each configured automatic report, sends it once on each day its period allows, from
        /// HoraEnvio onward, then records the send time in the report entry and persists the whole
        /// configuration. HoraEnvio is a number of hours added to today's midnight, so 7 means from
        /// 07:00.
        /// </summary>
        private void ProcesarEnvioAutomaticoInformes()
        {
            try
            {
                if (!MiConfiguracion.ActivarEnvioAutomaticoInformes)
                    return;

                foreach (InformesAEnviar informe in MiConfiguracion.ListaInformesEnviar)
                {
                    // The time is taken again for each entry, so a slow send moves the time seen
                    // by the next entry.
                    DateTime fechaActual = DateTime.Now;

                    //Primero miramos si hay que notificarlo ya
                    if (informe.UltimaNotificacionInforme.Date == DateTime.Today)
                        continue;//lo ha notificado hoy. No es necesaio

                    // A continue inside this switch moves to the next report in the foreach, not
                    // out of the switch.
                    switch (informe.Periodicidad)
                    {
                        case PAComun.Clases.Areas.Servicios.Servicio_NotificacionDeInformes.Enum.TipoPeriodicidad.Diaria:
                            {
                                if (!(DateTime.Today.AddHours(informe.HoraEnvio) <= fechaActual))
                                    continue;

                                // An exception from EnviarInformeAutomatico (unknown report, no
                                // recipients, failed search) skips the timestamp and ends the
                                // whole loop in the outer catch, so later entries wait for the
                                // next call and this one is tried again then. A failed SMTP send
                                // is logged inside EnviarInforme and does not reach here, so the
                                // entry is still marked as sent today.
                                EnviarInformeAutomatico(informe);

                                informe.UltimaNotificacionInforme = fechaActual;
                                // Persisting after each send keeps the stored timestamps correct
                                // even if a later entry throws.
                                MiConfiguracion.EscribirEnBD(PGConfiguracion.TipoConfiguracion.Servicio, this.IDServicio);
                            }
                            break;
                        case PAComun.Clases.Areas.Servicios.Servicio_NotificacionDeInformes.Enum.TipoPeriodicidad.Semanal:
                            {
                                // Weekly reports go out only on Mondays.
                                if (!(fechaActual.DayOfWeek == DayOfWeek.Monday))
                                    continue;

                                if (!(DateTime.Today.AddHours(informe.HoraEnvio) <= fechaActual))
                                    continue;

                                EnviarInformeAutomatico(informe);
                                
                                informe.UltimaNotificacionInforme = fechaActual;
                                MiConfiguracion.EscribirEnBD(PGConfiguracion.TipoConfiguracion.Servicio, this.IDServicio);
                            }
                            break;
                        case PAComun.Clases.Areas.Servicios.Servicio_NotificacionDeInformes.Enum.TipoPeriodicidad.Mensual:
                            {
                                // Monthly reports go out only on the first day of the month.
                                if (!(fechaActual.Day == 1))
                                    continue;

                                if (!(DateTime.Today.AddHours(informe.HoraEnvio) <= fechaActual))
                                    continue;

                                EnviarInformeAutomatico(informe);
                                
                                informe.UltimaNotificacionInforme = fechaActual;
                                MiConfiguracion.EscribirEnBD(PGConfiguracion.TipoConfiguracion.Servicio, this.IDServicio);
                            }
                            break;
                        default:
                            {
                                // The default branch covers every other Periodicidad value and
                                // sends only on the first of January.
                                if (fechaActual.Day == 1 && fechaActual.Month == 1)
                                {
                                    if (!(DateTime.Today.AddHours(informe.HoraEnvio) <= fechaActual))
                                        continue;

                                    EnviarInformeAutomatico(informe);
                                    
                                    informe.UltimaNotificacionInforme = fechaActual;
                                    MiConfiguracion.EscribirEnBD(PGConfiguracion.TipoConfiguracion.Servicio, this.IDServicio);
                                }
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                PGLog.LogError("Servicio de Notificación de Informes - Error generando Informes automáticos", ex);
            }
        }

        /// <summary>
        /// Runs the saved report identified by IdInformeAEnviar against its view's search
        /// configuration, turns the resulting table into CSV and PDF streams, saves the CSV to a
        /// folder when one is configured, and mails both as attachments to the entry's recipients.
        /// It throws when the report is not in the database or the entry has no recipients. A
        /// failure in CSV or PDF generation only drops that attachment.
        /// </summary>
        private void EnviarInformeAutomatico(InformesAEnviar informe)
        {
            using (BDDataContext db = new BD.BDDataContext())
            {
                PGT_Informe informeEvaluar = db.PGT_Informes.FirstOrDefault(x => x.ID == informe.IdInformeAEnviar);
                if (informeEvaluar == null) throw new Exception(string.Format("El informe {0} (id: {1}) no existe en la BD", informe.InformeAEnviar, informe.IdInformeAEnviar));

                List<string> destinatarios = informe.Destinos.Select(x => x.Destinatario).ToList();

                if (destinatarios.Any())
                {
                    PGConfigInforme cfgInf = informeEvaluar.LeerConfiguracion();
                    // The report's view supplies the search configuration; its concrete type
                    // decides the extra setup below.
                    PGConfigBuscador cfgBus = informeEvaluar.PGT_Vista.LeerConfiguracion();

                    //Evaluamos si es necesario rellenar las peticiones con asincronismo
                    if (cfgBus is PGConfigBuscadorDataTableDelegate)
                    {
                        PGConfigBuscadorDataTableDelegate busAux = cfgBus as PGConfigBuscadorDataTableDelegate; //temporal
                        // Delegate-based searches get a session started with -1 and the stored
                        // licence, then the fill handler that matches the view's IDVista. A view
                        // ID not listed in the switch gets no handler.
                        busAux.Sesion = PGSesion.IniciarSesion(-1, PGNucleo.PGLicencia.DeBD(false, false));

                        switch (informeEvaluar.IDVista)
                        {
                            case 11001:
                                busAux.RellenarDataTable += PAComun.Buscadores.BuscadoresPresencia.BuscadorFichajesSemanales_RellenarDataTable;
                                break;
                            case 11002:
                                busAux.RellenarDataTable += PAComun.Buscadores.BuscadoresPresencia.BuscadorFichajesMensuales_RellenarDataTable;
                                break;
                            case 11003:
                                busAux.RellenarDataTable += PAComun.Buscadores.BuscadoresPresencia.BuscadorFichajesAnuales_RellenarDataTable;
                                break;
                            case 11007:
                                busAux.RellenarDataTable += PAComun.Buscadores.BuscadoresPresencia.BuscadorDentro_RellenarDataTable;
                                break;
                            case 11009:
                                busAux.RellenarDataTable += PAComun.Buscadores.BuscadoresPresencia.BuscadorFichajesDiarios_RellenarDataTable;
                                break;
                            case 11016:
                                busAux.RellenarDataTable += PAComun.Buscadores.BuscadoresPresencia.BuscadorFichajesPeriodo_RellenarDataTable;
                                break;
                            case 11017:
                                busAux.RellenarDataTable += PAComun.Buscadores.BuscadoresPresencia.BuscadorTiposJornada_RellenarDataTable;
                                break;
                            case 11019:
                                busAux.RellenarDataTable += PAComun.Buscadores.BuscadoresPresencia.BuscadorJornadas_RellenarDataTable;
                                break;
                            case 11020:
                                busAux.RellenarDataTable += PAComun.Buscadores.BuscadoresPresencia.BuscadorPlanillas_RellenarDataTable;
                                break;
                            case 11022:
                                busAux.RellenarDataTable += PAComun.Buscadores.BuscadoresPresencia.BuscadorVacacionesParciales_RellenarDataTable;
                                break;
                            case 10004:
                            case 10005:
                                busAux.RellenarDataTable += PAComun.Buscadores.BuscadorTiempoEnOficina_RellenarDataTable;
                                break;
                            case 14005:
                                busAux.RellenarDataTable += PAComun.Buscadores.BuscadorVisitasContratasEntradaSalida_RellenarDataTable;
                                break;
                        }
                    }
                    else
                    {
                        //Evaluamos si es necesario procesar los informes
                        if (cfgBus is PGConfigBuscadorSQL)
                        {
                            // SQL searches get a session and a result-processing step only for
                            // IDVista 10001; other SQL views run unchanged.
                            PGConfigBuscadorSQL busAux = cfgBus as PGConfigBuscadorSQL; //temporal

                            switch (informeEvaluar.IDVista)
                            {
                                case 10001:
                                    busAux.Sesion = PGSesion.IniciarSesion(-1, PGNucleo.PGLicencia.DeBD(false, false));
                                    busAux.ProcesarResultadosConsulta = PAComun.Buscadores.BuscadoresAccesos.FiltrarAccesosPorUsuarioLogeado;
                                    break;
                            }
                        }
                    }

                    // The report's saved settings are applied to the search before it runs. Buscar
                    // returns the single table used for both attachments.
                    cfgInf.AplicarEnBusqueda(cfgBus);
                    DataTable dt = cfgBus.Buscar();

                    PGConfiguracionNucleo cfgNucleo = PGConfiguracionNucleo.DeBD();
                    
                    MailAddress origen = new MailAddress(cfgNucleo.UsuarioEmailOrigen, "FENBENIA");
                    string asunto = Properties.Resources.InformeAutomatico;

                    string body = Properties.ResourcesHTML.HTML_InicioDocumentoAutomatico;
                    body = body.Replace("@@Titulo", Properties.Resources.Titulo);
                    body = body.Replace("@@PalabraCentro", Properties.Resources.PalabraCentro);
                    body = body.Replace("@@Centro", cfgNucleo.NombreCentro);
                    body = body.Replace("@@PalabraInforme", Properties.Resources.Informe);
                    body = body.Replace("@@Informe", informeEvaluar.Nombre);
                    // When the search has no description, the parameters marker gets the
                    // no-parameters text instead.
                    if (string.IsNullOrEmpty(cfgBus.DescripcionBusqueda)) {
                        body = body.Replace("@@PalabraCamposBusqueda", Properties.Resources.Parametros);
                        body = body.Replace("@@CamposBusqueda", Properties.Resources.SinParametros);
                    } else {
                        body = body.Replace("@@PalabraCamposBusqueda", Properties.Resources.Parametros);
                        body = body.Replace("@@CamposBusqueda", cfgBus.DescripcionBusqueda ?? "");
                    }
                    
                    String pie = "PIE";
                    
                    Stream informeCSV = null, informePDF = null;
                    List<PGCampoResultado> columnasFormateadas = new List<PGCampoResultado>();
                    
                    try {
                        // CSV with ";" as separator. If generation throws, the outer catch leaves
                        // informeCSV null, so neither the file nor the CSV attachment is produced.
                        informeCSV = PGNucleo.Clases.PGInformeGenerador.GenerarInformeCSV(dt, cfgBus, ";");

                        try {
                            //escribir si se puede en un fichero
                            if (!String.IsNullOrEmpty(informe.RutaFichero) && !String.IsNullOrEmpty(informe.NombreFichero) && informeCSV != null)
                            {
                                // The configured name is split on the first character of
                                // SeparadorFormatoFechaGuardarFichero. If a second part exists, it
                                // is used as a DateTime format for the current time and appended
                                // to the first part; further parts are ignored. ".csv" is added
                                // unless the configured name already contains it, so a name
                                // without the separator becomes that name plus ".csv".
                                string[] nombreCompone = informe.NombreFichero.Split(Properties.Resources.SeparadorFormatoFechaGuardarFichero.First());
                                string fechaAdd = String.Empty;

                                if (nombreCompone.Count() > 1)
                                { //ya hay fecha en el nombre del fichero, concatenamos            
                                    fechaAdd = String.Format("{0:" + nombreCompone[1] + "}", System.DateTime.Now);
                                }
                                string nombreFichero = nombreCompone[0] + fechaAdd + ((informe.NombreFichero.Contains(".csv")) ? (String.Empty) : (".csv"));

                                ExportarACSV exportador = new ExportarACSV();
                                exportador.GardarSecuenciaBytesComoFichero(informe.RutaFichero, nombreFichero, informeCSV);
                            }
                        } catch (Exception ex2) {
                            PGLog.LogError("Error guardando en fichero el informe " + informe.InformeAEnviar, ex2);
                        }
                    } catch {
                        informeCSV = null;
                    }

                    try{
                        // PDF from the same table and search configuration, with an empty list of
                        // formatted columns; a failure leaves informePDF null and the message goes
                        // without it.
                        informePDF = PGNucleo.Clases.PGInformeGenerador.GenerarInformeStream(cfgBus,columnasFormateadas,dt);
                    } catch {
                        informePDF = null;
                    }
                    
                    Attachment attCSV = null;
                    Attachment attPDF = null;
                    List<Attachment> attAdjuntos = new List<Attachment>();
                    if (informeCSV != null)
                    {
                        // Attachment names are fixed, whatever the report is called.
                        attCSV = new Attachment(informeCSV, "informe.csv", "application/octet-stream");
                        attAdjuntos.Add(attCSV);
                    }

                    if (informePDF != null)
                    {
                        attPDF = new Attachment(informePDF, "informe.pdf");
                        attAdjuntos.Add(attPDF);
                    }

                    // If both generations failed, the message is sent with no attachments.
                    EnviarInforme(cfgNucleo, origen, destinatarios, asunto, body, pie, attAdjuntos);

                    
                    // Streams and attachments are released here once the send attempt is over,
                    // whether it succeeded or not.
                    if (informeCSV != null)
                    {
                        informeCSV.Dispose();
                    }

                    if (informePDF != null)
                    {
                        informePDF.Dispose();
                    }

                    if (attCSV != null)
                    {
                        attCSV.Dispose();
                    }

                    
                    if (attPDF != null)
                    {
                        attPDF.Dispose();
                    }
                }
                else
                {
                    // Throwing here stops the loop in ProcesarEnvioAutomaticoInformes, so the
                    // entry is not marked as sent and is tried again on the next call.
                    throw new Exception(string.Format("No se ha podido notificar el informe {0} (id: {1}) porque no hay destinatarios configurados", informe.InformeAEnviar, informe.IdInformeAEnviar));
                }
            }
        }
    }
}
