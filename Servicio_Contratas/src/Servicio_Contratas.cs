/*
 * Once a day, inside a window after a configured hour, mails each contractor company a summary of
 * its documents with errors, rejected documents and documents about to expire, then optionally
 * tells administrators how many documents await validation, and finally deletes images past a
 * configured age. The one-minute timer event drives it. NotificarCorreos loads the companies and
 * both document views once, then passes them with a single BDDataContext to the per-company
 * helpers. Those helpers set notified flags on tracked image rows, and EnviarMailsContratas
 * submits the flags only when that company's mail goes out. Afterwards the date of the run is
 * written into the stored service configuration, which the timer handler checks to avoid a second
 * run the same day.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PGNucleo;
using System.Linq;
using BD;
using Servicio_Contratas.Properties;
using PAComun;
using System.Text;
using System.Drawing;
using System.Data.Linq;
using PAComun.ServicioContratas;

namespace Servicio_Contratas
{
    /// <summary>
    /// Service hosted by PGServicio that reacts only to the one-minute timer event listed in
    /// ClasesEventoRecepcion; any other event falls through OnProcesarEvento untouched.
    /// </summary>
    public class Servicio_Contratas : PGServicio
    {
        #region PGServicio

        /// <summary>
        /// Besides identifying the service to the host, this value is the key
        /// GuardarFechaUltimaNotificacion uses to find the service's row in PGT_Servicios.
        /// </summary>
        public override int IDServicio => 44;

        public override string Nombre => Resources.ServicioContratas;

        public override string Descripcion => Resources.ServicioContratasDesc;

        public override Image Imagen => PAComun.Properties.Resources.Hard_Hat;

        /// <summary>
        /// The getter builds a new list on every read.
        /// </summary>
        public override List<Type> ClasesEventoRecepcion => new List<Type>()
        {
            typeof(Eventos.PGEvento_Timer1m)
        };

        public override bool RequiereLicencia => true;

        #endregion

        /// <summary>
        /// Propiedad propia del servicio para que se obtenga la configuración ya formateada por tipo.
        /// </summary>
        public ConfiguracionServicioContratas MiConfiguracion => (ConfiguracionServicioContratas)Configuracion;

        #region PGServicio abstract members

        protected override Type ClaseVentana => typeof(FServicio_Contratas);

        /// <summary>
        /// Must stay the type that MiConfiguracion casts Configuracion to, or every access to
        /// MiConfiguracion throws.
        /// </summary>
        protected override Type ClaseConfiguracion => typeof(ConfiguracionServicioContratas);

        protected override void OnFinalizar()
        {
            EnviarMensajeLogInfo("Finalizando el servicio de contratas", false);
            EnviarMensajeLogInfo("************************************", false);
        }

        protected override void OnIniciar()
        {
            // Gives NetworkUtils the typed configuration at start, before any timer event can
            // reach the mail code that calls NetworkUtils.
            NetworkUtils.Config = MiConfiguracion;
            EnviarMensajeLogInfo("Inicio del servicio de contratas", false);
            EnviarMensajeLogInfo("********************************", false);
        }

        protected override void OnProcesarEvento(PGEvento evento)
        {
            if (evento is Eventos.PGEvento_Timer1m)
            {
                // The hour is turned into a minute of the day and the window spans 51 minutes
                // inclusive: HoraNotificacion 8 gives 480..530, i.e. 08:00 through 08:50. The
                // timer fires every minute, so the stored-date checks below are what limit sending
                // to one run per day.
                int minutoNoti = (MiConfiguracion.HoraNotificacion) * 60;
                int minutoMax = minutoNoti + 50;

                DateTime now = DateTime.Now;
                // Minutes since local midnight, comparable with the window bounds above.
                int horaMin = now.Hour * 60 + now.Minute;

                if (!(horaMin >= minutoNoti && horaMin <= minutoMax))
                    return;

                if (MiConfiguracion.FechaUltimaNotificacion == null)
                {
                    // No hay última notificación: enviar
                    try
                    {
                        NotificarCorreos();
                    }
                    catch { }

                    // The date is stored even when NotificarCorreos threw, because the empty catch
                    // swallows the exception, so the remaining ticks of today's window do not
                    // start another run.
                    GuardarFechaUltimaNotificacion();
                }
                else if (MiConfiguracion.FechaUltimaNotificacion.Value.Day != now.Day
                             || MiConfiguracion.FechaUltimaNotificacion.Value.Month != now.Month)
                {
                    // Día/mes distinto de la última notificación
                    try
                    {
                        // Reached when the stored date has a different day or month than now:
                        // stored 14 May and now 15 May at 08:00 sends; the 08:01 tick on 15 May
                        // then sees the same day and month and stops.
                        NotificarCorreos();
                    }
                    catch { }

                    GuardarFechaUltimaNotificacion();
                }

            }
        }

        #endregion

        /// <summary>
        /// Sets the in-memory date first, then persists the whole configuration on the service's
        /// row; if no row with this ID exists, only the in-memory value changes, which still blocks
        /// repeats while the process runs.
        /// </summary>
        private void GuardarFechaUltimaNotificacion()
        {
            MiConfiguracion.FechaUltimaNotificacion = DateTime.Now;
            using (BDDataContext dc = new BDDataContext())
            {
                PGT_Servicio servicio = dc.PGT_Servicios.FirstOrDefault(x => x.ID == IDServicio);
                if (servicio != null)
                {
                    servicio.EscribirConfiguracion(MiConfiguracion);
                    dc.SubmitChanges();
                }
            }
        }

        /// <summary>
        /// All companies and both active-document views are read into memory once and shared by
        /// every company pass, while image rows are still fetched through dc so flag changes are
        /// tracked by this context. Deletion runs last and submits on the same context.
        /// </summary>
        private void NotificarCorreos()
        {
            using (BDDataContext dc = new BDDataContext())
            {
                var emps = dc.CTT_Empresas.ToList();

                var docsact = dc.VCTT_DocsActualesEntidadActivas.ToList();
                var docs = dc.VCTT_DocsEntidadActivas.ToList();

                EnviarMensajeLogInfo("Inicio de notificación periódica de correos", true);

                EnviarMailsContratas(dc, emps, docsact, docs);

                EnviarMensajeLogInfo("Fin de la notificación periódica de correos", true);

                if (MiConfiguracion.EnviarCorreoAdmin)
                {
                    EnviarMensajeLogInfo("Inicio de notificación a los administradores", true);
                    EmailAdmins(dc);
                    EnviarMensajeLogInfo("Fin de la notificación a los administradores", true);
                }

                BorrarDocsTrasMeses(dc);
            }
        }

        private void EmailAdmins(BDDataContext db)
        {
            // Counts images with IDEstado -2, which the log message below reports as documents
            // without validation.
            int numElems = db.CTT_Imagens.Count(x => x.IDEstado == -2);

            if (numElems == 0)
            {
                EnviarMensajeLogInfo("No existen documentos sin validar", true);
                return;
            }

            // Builds the Spanish singular or plural: 1 gives "hay un documento pendiente de
            // validar", 3 gives "hay 3 documentos pendientes de validar".
            string numero = numElems == 1 ? "un" : numElems.ToString();

            List<string> emails;
            try
            {
                emails = Utils.BuscarListaAdmins(db);
            }
            catch (Exception ex)
            {
                EnviarMensajeLogError("Se ha producido un error buscando los mails de los administradores", ex);
                return;
            }

            if (emails.Count == 0)
            {
                EnviarMensajeLogInfo("No existen administradores a los que notificar", true);
                return;
            }

            StringBuilder body = new StringBuilder();

            string esPlural = numElems > 1 ? "s " : " ";

            body.Append("<p>El ").Append(NetworkUtils.Sender).Append(" le informa de que actualmente hay ")
                .Append(numero).Append(" documento").Append(esPlural).Append("pendiente")
                .Append(esPlural).Append("de validar.<p>")

                .Append("<p>Por favor, valídelo").Append(esPlural).Append("cuanto antes para evitar que el acceso de la")
                .Append(esPlural).Append("contrata").Append(esPlural).Append("correspondiente")
                .Append(esPlural).Append("se vea afectado.<p>");

            try
            {
                // SendMail reports failure through its returned text; null or empty is treated as
                // success.
                string error = NetworkUtils.SendMail(emails, "Validaciones pendientes", body.ToString());

                StringBuilder builder = new StringBuilder();
                // Joins the recipients with ';' for the log and drops the trailing separator; the
                // list has at least one entry here, so the length never goes below zero.
                foreach (string email in emails) builder.Append(email).Append(';');
                builder.Length--;

                if (string.IsNullOrEmpty(error))
                {
                    EnviarMensajeLogInfo("Se ha enviado notificación a los administradores: " + builder, true);
                }
                else
                    EnviarMensajeLogInfo(error, true);
            }
            catch (Exception ex)
            {
                EnviarMensajeLogError("Error enviando notificaicón a los adminsitradores", ex);
            }
        }

        /// <summary>
        /// The mail's sections appear in the order errors, rejected, about to expire. The helpers
        /// run in a different order, but each only adds flags to the shared context. A company gets
        /// a mail only when at least one section has rows.
        /// </summary>
        private void EnviarMailsContratas(BDDataContext dc, List<CTT_Empresa> emps, List<VCTT_DocsActualesEntidadActiva> docsact, List<VCTT_DocsEntidadActiva> docs)
        {
            Dictionary<CTT_Empresa, string> listaEmpresasEmails = GetListaEmails(dc, emps);

            foreach (var keyValue in listaEmpresasEmails)
            {
                StringBuilder msgBuilder = new StringBuilder();

                // GetListaEmails already leaves out companies without addresses, so this guard
                // only repeats that rule.
                if (!string.IsNullOrEmpty(keyValue.Value))
                {
                    CTT_Empresa emp = keyValue.Key;
                    StringBuilder msgEntError = EntidadesConError(emp.ID, dc, docsact);
                    if (msgEntError.Length > 0)
                    {
                        EnviarMensajeLogInfo("Se va a notificar a la empresa " + keyValue.Key.Nombre + " que tiene errores en los documentos", true);
                        msgBuilder.Append("<br>Las siguientes entidades tienen errores:<br><br>")
                        .Append(msgEntError);
                    }

                    // Both helpers are called even when the error section is empty. Each one marks
                    // its images as notified; those marks are submitted only after the mail is sent
                    // and are discarded when the send fails.
                    StringBuilder msgPuntoCaducar = APuntoDeCaducar(emp.ID, dc, docs, docsact);
                    StringBuilder msgRehusados = Rehusados(emp.ID, dc, docs);

                    if (msgRehusados.Length > 0)
                    {
                        EnviarMensajeLogInfo("Se va a notificar a la empresa " + keyValue.Key.Nombre + " que tiene errores rehusados", true);
                        msgBuilder.Append("<br>Los siguientes documentos han sido rechazados:<br><br>")
                        .Append(msgRehusados);
                    }

                    if (msgPuntoCaducar.Length > 0)
                    {
                        EnviarMensajeLogInfo("Se va a notificar a la empresa " + keyValue.Key.Nombre + " que tiene documentos a punto de caducar", true);

                        msgBuilder.Append("<br>Los siguientes documentos están a punto de caducar:<br><br>")
                        .Append(msgPuntoCaducar);
                    }

                    if (msgBuilder.Length > 0)
                    {
                        StringBuilder mensaje = new StringBuilder();
                        // Wraps the sections with the sender name and the company name from the
                        // configuration, telling the recipient that unresolved issues block
                        // access.
                        mensaje.Append("Éstas son las incidencias actuales relacionadas con la empresa ")
                        .Append(emp.Nombre).Append(" en el ").Append(NetworkUtils.Sender).Append(":<br><br>")
                        .Append(msgBuilder).Append("<br><p>Debe solucionar cuanto antes estas incidencias; de lo contrario, las entidades implicadas ")
                        .Append("no tendrán acceso a las obras de ").Append(MiConfiguracion.NombreEmpresa).Append(".</p><br>")
                        .Append("<font size='2'>Si su empresa va a permanecer un tiempo sin trabajar en las obras de ")
                        .Append(MiConfiguracion.NombreEmpresa).Append(" y por tanto no desea ser notificado de las incidencias, ")
                        .Append("<i>puede acceder a la página web del portal de Contratas y desactivar la participación de su empresa en ")
                        .Append("las obras correspondientes</i>. Tenga en cuenta que, para que el personal de su empresa pueda volver a ")
                        .Append("acceder a las obras, deberá reactivar la participación de su empresa en las mismas y solucionar las ")
                        .Append("incidencias pendientes.<br><br>");

                        try
                        {
                            // The stored addresses are separated by ';' and become the recipient
                            // list.
                            string error = NetworkUtils.SendMail(keyValue.Value.Split(';'), "Resumen de incidencias", mensaje.ToString());
                            if (string.IsNullOrEmpty(error))
                            {
                                // Persists every pending change in dc, including the notified
                                // flags the three helpers set for this company.
                                dc.SubmitChanges();
                                EnviarMensajeLogInfo("Se ha mandado un correo a la empresa " + keyValue.Key.Nombre, true);
                            }
                            else
                            {
                                // Overwrites all pending updates with database values, so this
                                // company's flags revert and its documents are listed again on the
                                // next run.
                                dc.Refresh(RefreshMode.OverwriteCurrentValues, dc.GetChangeSet().Updates);
                                EnviarMensajeLogInfo(error, true);
                            }
                        }
                        catch (Exception ex)
                        {
                            EnviarMensajeLogError("Error enviando correo de notificación a la empresa " + keyValue.Key.Nombre, ex);
                            dc.Refresh(RefreshMode.OverwriteCurrentValues, dc.GetChangeSet().Updates);
                        }

                    }
                }
            }
        }


        /// <summary>
        /// Lists current documents of the company with Error above zero. For each row it loads the
        /// image IDs of all active documents of that entity and the images among them not yet
        /// flagged NotifError, querying the database once per row. With NotificacionUnica a row is
        /// listed only while such unflagged images exist; otherwise every error row is listed
        /// daily. Listing a row flags every one of those images, per entity rather than per
        /// document.
        /// </summary>
        private StringBuilder EntidadesConError(int idemp, BDDataContext db, List<VCTT_DocsActualesEntidadActiva> docsact)
        {
            var docsConError = docsact.ToList().Where(x => x.IDEmpresa == idemp && x.Error > 0);

            StringBuilder result = new StringBuilder();
            string[] titulos = new string[]
            {
                "Entidad", "Tipo", "Documento", "Error"
            };

            List<string> campos = new List<string>();

            foreach (var doc in docsConError)
            {
                int idEntidad = doc.IDEntidad;

                List<int?> imagenesVista = db.VCTT_DocsEntidadActivas.Where(x => x.IDEntidad == idEntidad).Select(x => x.IDImagen).ToList();

                var imagenesEntidad = db.CTT_Imagens.Where(x => imagenesVista.Contains(x.ID) && x.NotifError != true).ToList();

                if (!MiConfiguracion.NotificacionUnica || imagenesEntidad.Count() != 0)
                {
                    // Four values per listed document, in the order of titulos.
                    campos.Add(doc.NombreEntidad);
                    campos.Add(Utils.NombreEntidad(doc.Tipo));
                    campos.Add(doc.NombreDoc);
                    campos.Add(doc.Nombre);

                    foreach (var item in imagenesEntidad)
                        if (item != null)
                            item.NotifError = true;
                }
            }

            if (campos.Count > 0)
            {
                try
                {
                    // If table generation fails, an empty builder is returned and the section is
                    // left out, although the flags set above remain pending in db.
                    result = NetworkUtils.GenerateTable(titulos, campos, "");
                }
                catch (Exception ex)
                {
                    EnviarMensajeLogError("Error generando correo sobre documentos con errores", ex);
                    return new StringBuilder();
                }
            }

            return result;
        }

        /// <summary>
        /// Lists the company's error-free current documents marked Avisar whose expiry falls
        /// between today and today plus DiasAntelacion, default 10. For example, on 1 June with no
        /// DiasAntelacion the limit is 11 June: a document ending 8 June is listed, one ending 20
        /// June is not.
        /// </summary>
        private StringBuilder APuntoDeCaducar(int idemp, BDDataContext db, List<VCTT_DocsEntidadActiva> docs, List<VCTT_DocsActualesEntidadActiva> docsact)
        {
            StringBuilder result = new StringBuilder();

            // Nullable so it compares with the nullable FechaFin; rows with a null FechaFin fail
            // the lifted comparison and are excluded.
            DateTime? now = DateTime.Today;

            var docsAvisar = docsact.Where(x => x.IDEmpresa == idemp && x.Avisar.HasValue && x.Avisar.Value && x.Error == 0 && x.FechaFin > now).OrderBy(x => x.FechaFin);

            string[] titulos = new string[]
            {
                "Entidad", "Tipo", "Documento", "Caducidad"
            };

            List<string> campos = new List<string>();

            foreach (var item in docsAvisar)
            {
                var img = db.CTT_Imagens.FirstOrDefault(x => x.ID == item.IDImagen);

                if (img == null)
                    continue;

                // Without NotificacionUnica a document is listed on every day it stays in the
                // window; with it, only until its image is flagged.
                if (MiConfiguracion.NotificacionUnica)
                {
                    if (img.NotifCaduca == true)
                        continue;
                }

                // Se buscan sus documentos
                DateTime fecha = now.Value.AddDays(item.DiasAntelacion ?? 10);

                // Besides falling in the window, the document is listed only when the entity has
                // no other document of the same type that starts on or before this one's expiry and
                // ends after it.
                if (fecha >= item.FechaFin && docs.FirstOrDefault(x => x.IDTipoDoc == item.IDTipoDoc && x.IDEntidad == item.IDEntidad && x.FechaInicio <= item.FechaFin && x.FechaFin > item.FechaFin) == null)
                {
                    campos.Add(item.NombreEntidad);
                    campos.Add(Utils.NombreEntidad(item.Tipo));
                    campos.Add(item.NombreDoc);
                    // Value is present because the filter above excluded null dates; the text
                    // follows the current culture's short date format.
                    campos.Add(item.FechaFin.Value.ToShortDateString());

                    img.NotifCaduca = true;
                }
            }

            if (campos.Count > 0)
            {
                try
                {
                    result = NetworkUtils.GenerateTable(titulos, campos, "");
                }
                catch (Exception ex)
                {
                    // Unlike EntidadesConError, this failure is written only to PGLog and not
                    // shown in the window.
                    PGLog.LogError("Error buscando entidades con documentos a punto de caducar", ex);
                    return new StringBuilder();
                }
            }

            return result;
        }

        /// <summary>
        /// Lists rejected documents (IDEstado -5) of the company that have not yet expired, taking
        /// image data for the dates and the reason. Documents are ordered by Orden descending,
        /// which only affects the row order in the table.
        /// </summary>
        private StringBuilder Rehusados(int idemp, BDDataContext db, List<VCTT_DocsEntidadActiva> docs)
        {
            StringBuilder result = new StringBuilder();

            var docsEmpresa = docs.Where(x => x.IDEmpresa == idemp && x.FechaFin > DateTime.Today).OrderByDescending(x => x.Orden);
            var rehusados = docsEmpresa.Where(x => x.IDEstado == -5);

            string[] titulos = new string[]
            {
                "Entidad", "Documento", "Subido", "Caduca", "Motivo"
            };

            List<string> campos = new List<string>();

            foreach (var item in rehusados)
            {
                var img = db.CTT_Imagens.FirstOrDefault(x => x.ID == item.IDImagen);

                if (img == null)
                    continue;

                if (MiConfiguracion.NotificacionUnica)
                {
                    // Si ya se ha notificado, se pasa al siguiente
                    if (img.NotifRehusado == true)
                        continue;
                }

                // Counts earlier documents (lower Orden) of the same entity, type and Vigente
                // value that are error-free or also rejected. A rejected document is listed only
                // when none exist. With rejected documents at Orden 3 and 1, Orden 3 finds Orden 1
                // and is skipped, so only Orden 1 can be listed.
                var vigente = docsEmpresa.Count(x => x.IDEntidad == item.IDEntidad && x.IDTipoDoc == item.IDTipoDoc && x.Vigente == item.Vigente && (x.Error == 0 || x.IDEstado == -5) && x.Orden < item.Orden);

                if (vigente == 0)
                {
                    campos.Add(item.NombreEntidad);
                    campos.Add(item.NombreDoc);
                    campos.Add(img.FechaSubida.Value.ToShortDateString());
                    campos.Add(img.FechaFin.Value.ToShortDateString());
                    campos.Add(img.Observaciones);

                    // Marks the image so that, with NotificacionUnica, it is skipped once
                    // EnviarMailsContratas submits this flag.
                    img.NotifRehusado = true;
                }
            }

            if (campos.Count > 0)
            {
                try
                {
                    result = NetworkUtils.GenerateTable(titulos, campos, "");
                }
                catch (Exception ex)
                {
                    PGLog.LogError("Error buscando entidades con errores en los documentos", ex);
                    return new StringBuilder();
                }
            }

            return result;
        }

        /// <summary>
        /// Zero in BorrarDocumentosTrasMeses keeps everything. Otherwise images whose FechaFin is
        /// before today minus that many months are deleted, together with their linked PAC_Imagen:
        /// with 6 months on 15 September, anything ending before 15 March goes.
        /// </summary>
        private void BorrarDocsTrasMeses(BDDataContext db)
        {
            int meses = MiConfiguracion.BorrarDocumentosTrasMeses;

            if (meses == 0)
            {
                EnviarMensajeLogInfo("Se van a mantener todos los documentos caducados", false);
                return;
            }

            DateTime fecha = DateTime.Today.AddMonths(-meses);

            var imgs = db.CTT_Imagens.Where(x => x.FechaFin < fecha);

            // Deletions are only registered while the query is enumerated; nothing is removed
            // until SubmitChanges, which also writes any other change still pending in this
            // context.
            foreach (var img in imgs)
            {
                if (img.PAC_Imagen != null)
                    db.PAC_Imagens.DeleteOnSubmit(img.PAC_Imagen);

                db.CTT_Imagens.DeleteOnSubmit(img);
            }

            db.SubmitChanges();
        }

        /// <summary>
        /// Maps each company to its ';'-separated address text. Companies whose lookup returns null
        /// or empty are left out, and a lookup that throws is logged while the loop continues with
        /// the next company.
        /// </summary>
        public Dictionary<CTT_Empresa, string> GetListaEmails(BDDataContext dc, List<CTT_Empresa> emps)
        {
            Dictionary<CTT_Empresa, string> listaEmpresasEmails = new Dictionary<CTT_Empresa, string>();

            foreach (var emp in emps)
            {
                try
                {
                    string mails = Utils.BuscarEMailsEmpresa(dc, emp.ID);
                    if (string.IsNullOrEmpty(mails))
                        continue;

                    listaEmpresasEmails[emp] = mails;
                }
                catch (Exception ex)
                {
                    EnviarMensajeLogError("Error buscando los mails de la empresa " + emp.Nombre, ex);
                }
            }

            return listaEmpresasEmails;
        }


        /// <summary>
        /// The file log is written only when escribirEnFichero is true; the window always receives
        /// the message as info.
        /// </summary>
        public void EnviarMensajeLogInfo(string mensaje, bool escribirEnFichero)
        {
            if (escribirEnFichero)
                PGLog.LogInfo(mensaje);

            EnviarMensajeALog(mensaje, true);
        }

        /// <summary>
        /// Always writes the message and exception to the file log, then shows the message and the
        /// exception text as two separate error lines in the window.
        /// </summary>
        public void EnviarMensajeLogError(string mensaje, Exception ex)
        {
            PGLog.LogError(mensaje, ex);

            EnviarMensajeALog(mensaje, false);
            EnviarMensajeALog(ex.Message, false);
        }

        /// <summary>
        /// Does nothing unless the service window is a FServicio_Contratas. Invoke runs
        /// InsertarMensaje on the form's UI thread and waits for it, and then the window refreshes
        /// its controls for this service.
        /// </summary>
        private void EnviarMensajeALog(string mensaje, bool esInfo)
        {
            if (Ventana is FServicio_Contratas)
            {
                (Ventana as FServicio_Contratas).Invoke(new Action(() => (Ventana as FServicio_Contratas).InsertarMensaje(mensaje, esInfo)));
                Ventana.ActualizarControles(this);
            }
        }
    }
}
