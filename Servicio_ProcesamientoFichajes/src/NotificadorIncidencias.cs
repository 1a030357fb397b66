/*
 * Turns a fichaje event into outgoing email and SMS events, using the notification rules stored in
 * the database. GetNotificaciones first asks Notificado whether a notification row already exists
 * for the same event type and fichaje IDs. If none exists, it picks the rules for that type,
 * writes a PREA_Notificacion row and expands each rule's actions into events. Writing that row is
 * what stops a later call with the same IDs from producing the events again. Both methods share
 * one data context, created in the constructor.
 */
using BD;
using PAComun;
using PAComun.Clases;
using PGNucleo;
using ProcesadorFichajesLib;
using Servicio_ProcesamientoFichajes.Properties;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Servicio_ProcesamientoFichajes
{
    class NotificadorIncidencias
    {
        /// <summary>
        /// Single data context for this instance, used both for the lookups and for the insert that
        /// records a notification.
        /// </summary>
        private BDDataContext _ConexionDatos;

        private bool Notificado(int idTipoNotificacion, int? idFichajeTeorico, int? idFichajeReal)
        {
            // A teórico ID of 0 counts as no teórico, so such calls match rows whose
            // IDFichajeTeorico is null.
            int? idTeorico = (idFichajeTeorico == 0) ? null : idFichajeTeorico;
            int? idReal = (idFichajeTeorico == 0) ? null : idFichajeReal;

            // Each combination of present and absent IDs gets its own query, and absent IDs are
            // tested with == null. For example, Notificado(2, null, 50) only finds type-2 rows
            // with a null teórico and IDFichajeReal 50.
            if (idReal == null && idTeorico == null)
                return _ConexionDatos.PREA_Notificacions.Where(x => x.IDTipoEventoNotificacion == idTipoNotificacion && x.IDFichajeTeorico == null && x.IDFichajeReal == null).Count() > 0;
            else if(idReal == null)
                return _ConexionDatos.PREA_Notificacions.Where(x => x.IDTipoEventoNotificacion == idTipoNotificacion && x.IDFichajeTeorico == idTeorico && x.IDFichajeReal == null).Count() > 0;
            else if (idTeorico == null)
                return _ConexionDatos.PREA_Notificacions.Where(x => x.IDTipoEventoNotificacion == idTipoNotificacion && x.IDFichajeTeorico == null && x.IDFichajeReal == idReal).Count() > 0;
            else
                return _ConexionDatos.PREA_Notificacions.Where(x => x.IDTipoEventoNotificacion == idTipoNotificacion && x.IDFichajeTeorico == idTeorico && x.IDFichajeReal == idReal).Count() > 0;
        }
        public NotificadorIncidencias()
        {
            _ConexionDatos = new BDDataContext();
        }

        /// <summary>
        /// Returns an empty list when this event was already recorded, when no rule applies, or
        /// when the matching rules have no actions. The caller sends every returned event.
        /// </summary>
        public List<PGEvento> GetNotificaciones(int idTipoNotificacion, PREA_FichajeTeorico fichajeTeorico, PREA_Fichaje fichajeReal, string texto)
        {
            int? idFichajeTeorico = null;
            int? idFichajeReal = null;
            List<PGEvento> notificaciones = new List<PGEvento>();

            if (fichajeTeorico != null)
                idFichajeTeorico = fichajeTeorico.ID;
            if (fichajeReal != null)
                idFichajeReal = fichajeReal.ID;

            if (!Notificado(idTipoNotificacion, idFichajeTeorico, idFichajeReal))
            {
                List<PREA_ReglaNotificacion> listaReglas = new List<PREA_ReglaNotificacion>();
                // Type 1 rules are tied to one teórico fichaje, so nothing is selected without a
                // teórico ID.
                if (idTipoNotificacion == 1)
                {
                    if (idFichajeTeorico != null)
                        listaReglas = _ConexionDatos.PREA_ReglaNotificacions.Where(x => x.IDTipoEventoNotificacion == idTipoNotificacion && x.IDFichajeTeorico == idFichajeTeorico).ToList();
                }
                else if (idTipoNotificacion == 2)
                {
                    // Type 2 only applies to a manual real fichaje with no teórico and with an
                    // incidence type. Its rules are filtered by that incidence type.
                    if (fichajeReal != null && fichajeTeorico == null && fichajeReal.EsFichajeManual)
                    {
                        PREA_TipoIncidencia incidencia = fichajeReal.PREA_TipoIncidencia;
                        if (incidencia != null)
                            listaReglas = _ConexionDatos.PREA_ReglaNotificacions.Where(x => x.IDTipoIncidencia == incidencia.ID && x.IDTipoEventoNotificacion == idTipoNotificacion).ToList();
                    }

                }
                else
                {
                    // Any other type takes every rule for that event type, with no filter on the
                    // fichaje.
                    listaReglas = _ConexionDatos.PREA_ReglaNotificacions.Where(x => x.IDTipoEventoNotificacion == idTipoNotificacion).ToList();

                }

                // The row is written and submitted before any event is built, so the next
                // Notificado check for the same IDs returns true even if sending later fails.
                if (listaReglas.Count > 0)
                {
                    //Ahora insertamos la notificación realizada
                    PREA_Notificacion notificacion = new PREA_Notificacion();
                    // The same zero-teórico rule as in Notificado is applied here, so the stored
                    // row is exactly what Notificado looks for later.
                    notificacion.IDFichajeReal = (idFichajeTeorico == 0) ? null : idFichajeReal;
                    notificacion.IDFichajeTeorico = (idFichajeTeorico == 0) ? null : idFichajeTeorico;
                    notificacion.IDTipoEventoNotificacion = idTipoNotificacion;
                    notificacion.FechaNotificacion = DateTime.Now;
                    _ConexionDatos.PREA_Notificacions.InsertOnSubmit(notificacion);
                    _ConexionDatos.SubmitChanges();
                }
                foreach (PREA_ReglaNotificacion regla in listaReglas)
                {
                    PGEvento eventoNotificacion = null;
                    // An email action produces one event, with all addresses in BCC. An SMS action
                    // produces one event per phone number.
                    foreach (AccionNotificacion accion in regla.LeerConfiguracion().Acciones)
                    {
                        if (accion is AccionNotificacion_EnviarEmail)
                        {
                            AccionNotificacion_EnviarEmail aEmail = accion as AccionNotificacion_EnviarEmail;

                            eventoNotificacion = new PAComun.Clases.Areas.Servicios.Servicio_NotificacionDeInformes.Eventos.Evento_EnviarEmail()
                            {
                                DestinosBCC = aEmail.EMails,
                                Asunto = Resources.NotificadorIncidencias_IncidenciaEnSistemaDeFichajesQUALETO,
                                Cuerpo = texto
                            };
                        }
                        else if (accion is AccionNotificacion_EnviarSMS)
                        {
                            AccionNotificacion_EnviarSMS aSMS = accion as AccionNotificacion_EnviarSMS;
                            foreach (string telefono in aSMS.Telefonos)
                                notificaciones.Add(new PAComun.ServicioEnvioSMS.EnviarSMS { NumeroDestino = telefono, Texto = texto });
                            // The SMS events were already added, so this skips the shared Add
                            // below.
                            continue;
                        }
                        //Una vez creado el evento para la notificación lo añadimos a la lista de las accione  
                        notificaciones.Add(eventoNotificacion);
                    }
                }
            }

            // Events from all matching rules are collected into a single list.
            return notificaciones;
        }
    }
}
