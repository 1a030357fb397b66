/*
 * Keeps the residential alarm service's in-memory lists of pending alarms, pending tasks, live
 * notices and rooms with tasks in step with events from the notification system. Events for a new
 * pending action, a completed action, a finished trigger, a deleted notice or an exceeded expected
 * end time find the matching entry by notice ID, trigger ID or zone, origin and date. Most list
 * changes happen under a lock on the list being changed. Results go out to terminals or
 * supervisors through EnviarEventoAServidor or EnviarEvento. An activity can also be folded into a
 * scheduled task, which moves its presence record to the task and deletes the activity's notice
 * from memory and the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PGNucleo;
using BD;
using PGNucleo.Clases;
using PAComun.SistemaAvisos;
using System.Windows.Forms;
using Servicio_AlarmasResidenciales;
using Servicio_AlarmasResidenciales.Clases;
using PAComun;
using System.Net.Http;
using System.Net.Http.Headers;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases;
using PAComun.Tipos;
using System.Resources;
using PAComun.ServicioTelefonia;
using PGNucleo.Clases.Eventos.PGDestino;



namespace Servicio_AlarmasResidenciales
{
    public partial class Servicio_AlarmasResidenciales : PGNucleo.PGServicio
    {
        /// <summary>
        /// Does nothing unless the scheduled task and the activity both have live notices in
        /// _AvisosVivos. disparoTareaProg is set as soon as the task's own trigger is found.
        /// idAccionPendienteTareaProg is set only when that trigger has at least one pending
        /// action. Both are set before any database work, so they keep their values even if a later
        /// step throws, because that exception is swallowed.
        /// </summary>
        internal void AsignarActividadATareaProgramada(SADisparoAviso disparoActividad, int idTareaProgramada, PAComun.SistemaAvisos.SAAccion_Pendiente accionPendienteEliminar, ref SADisparoAviso disparoTareaProg, ref int? idAccionPendienteTareaProg)
        {
            // 1. Si tarea programada (y su disparo) están en _AvisosVivos
            AvisoVivo tareaProgVivo = AvisoVivoDeIDDisparoAviso(idTareaProgramada);
            if (tareaProgVivo!=null)
            {
                int idDisparoAvisoActividad = disparoActividad.IDDisparoAviso;
                AvisoVivo actividadVivo = AvisoVivoDeIDDisparoAviso(idDisparoAvisoActividad);
                if (actividadVivo!=null)
                {
                    // A live notice can hold several triggers, so the one whose ID equals the
                    // scheduled task ID is picked out explicitly.
                    DisparoAviso disparoProg = tareaProgVivo.Disparos.FirstOrDefault(x => x.Disparo.IDDisparoAviso == idTareaProgramada);
                    if (disparoProg!=null)
                    {
                        disparoTareaProg = disparoProg.Disparo;
                        if (disparoProg.AccionesPendientes.Count>0)
                        {
                            // Only the first pending action of the task trigger is reported back
                            // to the caller.
                            idAccionPendienteTareaProg = disparoProg.AccionesPendientes.First().IDAccionPendiente;

                            try
                            {
                                using (BD.BDDataContext bd = new BD.BDDataContext())
                                {
                                    // Alojar en tbl. Presencia_Atencion
                                    BD.SBA_Presencia_Atencion presenciaAtencion = bd.SBA_Presencia_Atencions.FirstOrDefault(x => x.IDDisparo == idDisparoAvisoActividad);
                                    // The person attending the activity becomes the one attending
                                    // the task: the activity's IDPresencia is copied into a new
                                    // row keyed by the task trigger.
                                    if (presenciaAtencion != null)
                                    {
                                        // Skipped when the task trigger already has a presence
                                        // row, so no duplicate is created and the existing row
                                        // keeps its IDPresencia.
                                        if (bd.SBA_Presencia_Atencions.FirstOrDefault(x => x.IDDisparo == disparoProg.Disparo.IDDisparoAviso) == null)
                                        {
                                            BD.SBA_Presencia_Atencion pja = new BD.SBA_Presencia_Atencion();
                                            pja.IDDisparo = disparoProg.Disparo.IDDisparoAviso;
                                            pja.IDPresencia = presenciaAtencion.IDPresencia;
                                            bd.SBA_Presencia_Atencions.InsertOnSubmit(pja);
                                            // Submitted at once, so the new row is committed
                                            // before the activity's row is queued for deletion
                                            // later in the same context.
                                            bd.SubmitChanges();
                                        }
                                    }

                                    // Quitar de _AvisosVivos
                                    _AvisosVivos.Remove(actividadVivo);

                                    // Removes pending tasks whose action belongs to the activity
                                    // trigger; entries without an action are skipped by the null
                                    // check.
                                    lock (_TareasPendientes)
                                    {
                                        _TareasPendientes.RemoveAll(x => x.AccionPendiente != null && x.AccionPendiente.DisparoAviso.IDDisparoAviso == idDisparoAvisoActividad);
                                    }

                                    // Quitar la accion
                                    AccionesPendientes.ToList().Remove(actividadVivo.AccionesPendientes.FirstOrDefault(x => x.DisparoAviso.IDDisparoAviso == disparoActividad.IDDisparoAviso));

                                    // Eliminar de presencia en BD
                                    if (presenciaAtencion != null)
                                        bd.SBA_Presencia_Atencions.DeleteOnSubmit(presenciaAtencion);

                                    // Eliminar aviso en BD
                                    if (bd.SBA_DisparoAvisos.FirstOrDefault(x => x.ID == idTareaProgramada) != null)
                                    {
                                        // This SubmitChanges also commits the presence deletion
                                        // queued just above. Without it, that deletion would stay
                                        // pending until the context is disposed.
                                        BD.SBA_Aviso ap = (bd.SBA_Avisos.FirstOrDefault(x => x.ID == actividadVivo.Aviso.IDAviso));
                                        bd.SBA_Avisos.DeleteOnSubmit(ap);
                                        bd.SubmitChanges();
                                    }
                                    // The activity's trigger ID is passed here, not the scheduled
                                    // task's.
                                    EliminarAvisoLog(disparoActividad.IDDisparoAviso);

                                    // Notificar a supervisores
                                    PAComun.Clases.Areas.SistemaAvisos.Eventos.SAEvento_DisparoAvisoFinalizado evento = new PAComun.Clases.Areas.SistemaAvisos.Eventos.SAEvento_DisparoAvisoFinalizado();
                                    evento.Aviso = actividadVivo.Aviso;
                                    evento.DisparoAviso = disparoActividad;
                                    // Supervisors are addressed through the destinations of the
                                    // action being removed; when there is none, the event goes to
                                    // PGDestino_Todos.
                                    if (accionPendienteEliminar != null)
                                        evento.Destinos = ObtenerPGDestinos(accionPendienteEliminar.Destinos);
                                    else
                                        evento.Destinos = new List<PGDestino>(){ new PGNucleo.Clases.Eventos.PGDestino.PGDestino_Todos() };
                                    EnviarEvento(evento);
                                }
                            }
                            catch { }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns at once when the event has no notice. Otherwise it removes the finished notice
        /// from _AlarmasPendientes or _TareasPendientes according to its type, matching by IDAviso.
        /// For tasks it also updates the rooms' task sets and their terminals. The final
        /// EliminarAvisoLog call needs DisparoAviso; if it is null, the resulting exception is
        /// caught and logged by the outer handler.
        /// </summary>
        internal void EjecutarEvento_DisparoAvisoFinalizado(PAComun.Clases.Areas.SistemaAvisos.Eventos.SAEvento_DisparoAvisoFinalizado eRecibido)
        {
            if (eRecibido.Aviso == null)
                return;

            try
            {
                // Si es alarma, quitarla de alarmas pendientes.                
                if (eRecibido.Aviso.IDTipoAviso == (int)TTipoAviso.Alarma)
                {
                    lock (_AlarmasPendientes)
                    {
                        try
                        {
                            // Matches only on IDAviso, and only the first matching pending alarm
                            // is removed per event.
                            AlarmaPendiente alarmaFinalizada = _AlarmasPendientes.FirstOrDefault(x => {
                                if (x.Aviso.IDAviso == eRecibido.Aviso.IDAviso)
                                    return true;
                                return false;
                            });
                            if (alarmaFinalizada != null)
                                _AlarmasPendientes.Remove(alarmaFinalizada);
                        }
                        catch (Exception ex)
                        {
                            // Lookup errors are logged instead of rethrown, so the lock is
                            // released normally and the method goes on to EliminarAvisoLog.
                            if (eRecibido.DisparoAviso == null)
                                PGLog.LogError("Alarmas:El evento DisparoAvisoFinalizado generó un error porque eRecibido.DisparoAviso es null", ex);
                            else
                                PGLog.LogError("Alarmas: El evento DisparoAvisoFinalizado generó un error porque hay alguna alarma pendiente con AccionPendiente.DisparoAviso a null", ex);
                        }
                    }
                }
                else
                // Si es tarea unitaria, quitarla de las pendientes. Esto sirve por si queremos que siga siendo visible en la interfaz como pendiente
                if (eRecibido.Aviso.IDTipoAviso == (int)TTipoAviso.TareaUnitaria)
                {
                    // The task branch needs a notice ID, because the room loop below reads
                    // IDAviso.Value.
                    if (eRecibido.Aviso.IDAviso != null)
                    {

                        lock (_TareasPendientes)
                        {
                            try
                            {
                                TareaPendiente tareaFinalizada = _TareasPendientes.FirstOrDefault(x =>
                                {
                                    if (x.Aviso.IDAviso == eRecibido.Aviso.IDAviso)
                                        return true;
                                    return false;
                                });
                                if (tareaFinalizada != null)
                                {
                                    _TareasPendientes.Remove(tareaFinalizada);
                                    if (tareaFinalizada.Aviso!=null)
                                    {
                                        // Drops the attention coding for the same room and
                                        // creation date that was never linked to a notice. Codings
                                        // linked by EjecutarEvento_NuevaAccionPendiente have
                                        // IDAviso set, so they are kept.
                                        PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Codificacion cod = _AtencionTareasPendientes.FirstOrDefault(x => x.IDHabitacion == tareaFinalizada.AccionPendiente.Aviso.IDHabitacion 
                                                                                                                                                    && x.FechaCodificacion == tareaFinalizada.AccionPendiente.Aviso.FechaCreacion 
                                                                                                                                                    && !x.IDAviso.HasValue);
                                        if (cod != null)
                                            _AtencionTareasPendientes.Remove(cod);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                if (eRecibido.DisparoAviso == null)
                                    PGLog.LogError("Tareas: El evento DisparoAvisoFinalizado generó un error porque eRecibido.DisparoAviso es null", ex);
                                else
                                    PGLog.LogError("Tareas: El evento DisparoAvisoFinalizado generó un error porque hay alguna alarma pendiente con AccionPendiente.DisparoAviso a null", ex);
                            }
                        }

                        //Para actualizar la luz de parkinson en los eviewers
                        foreach (HabitacionConTareas h in _HabitacionesTareas.Where(x => x.AvisosTareas.Contains(eRecibido.Aviso.IDAviso.Value)))
                        {
                            // Takes the finished notice out of the room's set. When the set
                            // becomes empty, the room's terminal is told to refresh its light
                            // states.
                            h.AvisosTareas.Remove(eRecibido.Aviso.IDAviso.Value);

                            if (h.AvisosTareas.Count==0)
                            {
                                NotificarAccionAlarmaTerminal param = new NotificarAccionAlarmaTerminal();
                                param.Accion = NotificarAccionAlarmaTerminal.TipoAccion.ActualizarEstadosLuces;
                                param.IDTerminal = h.IDRecursoTerminal;
                                EnviarEventoAServidor(this, param);
                            }
                        }
                        // Empty rooms are dropped only after the loop, because removing from
                        // _HabitacionesTareas while the Where query enumerates it would throw.
                        _HabitacionesTareas.RemoveAll(x => x.AvisosTareas.Count == 0);

                    }
                }

                // Eliminar aviso de memoria (AvisosVivos) y fichero Log
                EliminarAvisoLog(eRecibido.DisparoAviso.IDDisparoAviso);
            }
            catch (Exception ex)
            {
                // Catches any failure above, including a null DisparoAviso at the EliminarAvisoLog
                // step.
                PGLog.LogError("Error finalizando disparo de aviso", ex);
            }       
        }
        /// <summary>
        /// Handles alarms and tasks separately. Each goes under its own lock and ignores notices
        /// without an Origen. Each first binds the action to a pending entry that was created
        /// before any action existed, matched by same zone, same origin and FechaEfectiva equal to
        /// the notice's creation date. Failing that, it updates the entry that has the same trigger
        /// ID, or adds a new entry. esSincroInicial reaches OnNuevaAlarma only in the binding case.
        /// </summary>
        internal void EjecutarEvento_NuevaAccionPendiente(PAComun.SistemaAvisos.SAEvento_NuevaAccionPendiente eRecibido, bool esSincroInicial)
        {
            if (eRecibido.Aviso.IDTipoAviso == (int)TTipoAviso.Alarma)
            {
                lock (_AlarmasPendientes)
                {

                    // 13/10/2022
                    if (eRecibido.Aviso.Origen == null)
                    {
                        // Returning inside the lock still releases it. An alarm notice would not
                        // match the task branch below anyway.
                        return;
                    }

                    // Buscar alarma pendiente sin AccionPendiente que tenga las referencias para asignarle la accion
                    AlarmaPendiente alarma = _AlarmasPendientes.FirstOrDefault(x =>
                    {
                        if (x.AccionPendiente == null)
                        {
                            // Only entries still waiting for an action take part, so a bound alarm
                            // is never re-bound to a later action by this rule.
                            if (x.Aviso.IDZona == eRecibido.Aviso.IDZona && x.Aviso.Origen.Equals(eRecibido.Aviso.Origen) && FechaEfectiva(x) == eRecibido.Aviso.FechaCreacion)
                                return true;
                        }
                        return false;
                    });
                    if (alarma != null)
                    {
                        alarma.Aviso = eRecibido.Aviso;
                        // AlarmaCreada goes out only when the alarm carries a ReferenciaAlarma and
                        // the trigger asks for notification.
                        if (alarma.ReferenciaAlarma != null && eRecibido.AccionPendiente.DisparoAviso.NotificarDisparo)
                        {
                            PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos.AlarmaCreada ev = CrearEventoAlarmaCreada(alarma, true, alarma.ReferenciaAlarma.Value);
                            EnviarEventoAServidor(this, ev);
                        }

                        // OnNuevaAlarma runs while the alarm's AccionPendiente is still unset; the
                        // new action is passed separately and stored on the alarm only afterwards.
                        if (alarma.AccionPendiente == null)
                        {
                            using (BD.BDDataContext bd = new BD.BDDataContext())
                            {
                                OnNuevaAlarma(bd, alarma, esSincroInicial, eRecibido.AccionPendiente);
                            }
                            alarma.Escuchada = false;
                        }

                        alarma.AccionPendiente = eRecibido.AccionPendiente;
                        return;
                    }

                    // Buscar alarma pendiente
                    alarma = _AlarmasPendientes.FirstOrDefault(x => {
                        // A later action for the same trigger finds the existing alarm here and
                        // replaces its stored action instead of creating a second alarm.
                        return x.AccionPendiente != null && x.AccionPendiente.DisparoAviso.IDDisparoAviso == eRecibido.AccionPendiente.DisparoAviso.IDDisparoAviso;
                    });
                    if (alarma == null)
                    {
                        // The new alarm joins the list before OnNuevaAlarma runs, all within the
                        // same lock.
                        AlarmaPendiente al = new AlarmaPendiente();
                        al.Aviso = eRecibido.Aviso;
                        al.AccionPendiente = eRecibido.AccionPendiente;
                        al.Procesando = false;
                        _AlarmasPendientes.Add(al);

                        using (BD.BDDataContext bd = new BD.BDDataContext())
                        {
                            // The second argument is true only when the action type is First, so
                            // later action types for an unknown trigger are treated differently by
                            // OnNuevaAlarma.
                            OnNuevaAlarma(bd, al, eRecibido.AccionPendiente.IDTipoAccion==(int)PAComun.Tipos.AccionesPendientes.Tipos.First, eRecibido.AccionPendiente);
                        }
                        al.Escuchada = false;
                        return;
                    }

                    // Si ya existe, apuntar a la nueva accion
                    alarma.AccionPendiente = eRecibido.AccionPendiente;
                    // Control then leaves the lock and reaches the task check, which an alarm
                    // notice does not match.
                    alarma.Procesando = false;
                }
            }

            if (eRecibido.Aviso.IDTipoAviso == (int)TTipoAviso.TareaUnitaria)
            {
                lock (_TareasPendientes)
                {
                    // 13/10/2022
                    if (eRecibido.Aviso.Origen == null)
                    {
                        return;
                    }

                    // Buscar tarea pendiente sin AccionPendiente que tenga las referencias para asignarle la accion
                    TareaPendiente tarea = _TareasPendientes.FirstOrDefault(x =>
                    {
                        if (x.AccionPendiente == null)
                        {
                            if (x.Aviso.IDZona == eRecibido.Aviso.IDZona && x.Aviso.Origen.Equals(eRecibido.Aviso.Origen) && FechaEfectiva(x) == eRecibido.Aviso.FechaCreacion)
                                return true;
                        }
                        return false;
                    });
                    if (tarea != null)
                    {
                        tarea.Aviso = eRecibido.Aviso;
                        tarea.AccionPendiente = eRecibido.AccionPendiente;

                        // Si el codigo de atencion codifica una tarea, entonces al codificar a posteriori, al asociarse la tarea, la codificacion deberia desaparecer también
                        PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Codificacion cod = _AtencionTareasPendientes.FirstOrDefault(x => x.IDHabitacion == tarea.Aviso.IDZona 
                                                                                                                                                          && x.FechaCodificacion == tarea.Aviso.FechaCreacion 
                                                                                                                                                          && x.IDAviso == null);
                        // Instead of being removed, an unlinked coding for the same room (IDZona)
                        // and creation date is linked to the notice.
                        // EjecutarEvento_DisparoAvisoFinalizado only removes unlinked codings.
                        if (cod != null)
                            cod.IDAviso = tarea.Aviso.IDAviso;
                    }
                    else
                    {
                        // Buscar tarea pendiente
                        tarea = _TareasPendientes.FirstOrDefault(x => {
                            return x.AccionPendiente != null && x.AccionPendiente.DisparoAviso.IDDisparoAviso == eRecibido.AccionPendiente.DisparoAviso.IDDisparoAviso;
                        });
                        if (tarea == null)
                        {
                            TareaPendiente t = new TareaPendiente();
                            t.Aviso = eRecibido.Aviso;
                            t.AccionPendiente = eRecibido.AccionPendiente;
                            t.Procesando = false;
                            _TareasPendientes.Add(t);
                        }
                        else
                        {
                            // Si ya existe, apuntar a la nueva accion
                            tarea.AccionPendiente = eRecibido.AccionPendiente;
                            tarea.Procesando = false;
                        }
                    }
                }


               // Runs outside the lock. It does not run when Origen was null, since that case
               // returns earlier.
               if (eRecibido.AccionPendiente.FechaFinEsperadaSuperada)
                    ActivarLuzTarea(eRecibido.Aviso);
            }
        }
        /// <summary>
        /// Only alarm notices are handled; other notice types are ignored, and any exception is
        /// swallowed.
        /// </summary>
        internal void EjecutarEvento_AccionRealizada(PAComun.SistemaAvisos.SAEvento_AccionRealizada eRecibido)
        {
            if (eRecibido.Aviso.IDTipoAviso == (int)TTipoAviso.Alarma)
            {
                try
                {
                    lock (_AlarmasPendientes)
                    {
                        AlarmaPendiente alarma = _AlarmasPendientes.FirstOrDefault(x => {
                            return x.AccionPendiente != null && x.AccionPendiente.DisparoAviso.IDDisparoAviso == eRecibido.AccionRealizada.DisparoAviso.IDDisparoAviso;
                        });
                        if(alarma!=null)
                        {
                            bool notificarAccionRealizada = false;
                            // Stored even when no terminal message follows.
                            alarma.UltimaAccionRealizada = eRecibido.AccionRealizada;

                            // Comunicar el cambio de accion en la alarma a los terminales
                            if (alarma.IDTerminalOrigen.HasValue)
                            {
                                // The originating terminal is told only when the action came from
                                // another medium or from no medium. For example, with origin
                                // terminal 5, an action from medium 5 sends nothing, while one
                                // from medium 7 or null does.
                                if ((eRecibido.AccionRealizada.IDRecursoMedio == null || alarma.IDTerminalOrigen.Value != eRecibido.AccionRealizada.IDRecursoMedio.Value) || notificarAccionRealizada)
                                {
                                    PAComun.ServicioTelefonia.NotificarAccionAlarmaTerminal evento = new PAComun.ServicioTelefonia.NotificarAccionAlarmaTerminal();
                                    evento.IDTerminal = alarma.IDTerminalOrigen.Value;
                                    // A malformed GuidAlarma throws here, and the outer catch then
                                    // skips the supervisor notification too.
                                    if (alarma.GuidAlarma != null) evento.GuidAlarma = Guid.Parse(alarma.GuidAlarma);
                                    // Only the First, Codificacion and Normal action types produce
                                    // a terminal message; any other type sends nothing to the
                                    // terminal.
                                    if (eRecibido.AccionRealizada.IDTipoAccion == (int)PAComun.Tipos.AccionesPendientes.Tipos.First)
                                    {
                                        evento.Accion = NotificarAccionAlarmaTerminal.TipoAccion.ConectarAlarma;
                                        evento.Param = eRecibido.Aviso.IDAviso.Value.ToString();
                                        EnviarEventoAServidor(this, evento);
                                    }
                                    else if (eRecibido.AccionRealizada.IDTipoAccion == (int)PAComun.Tipos.AccionesPendientes.Tipos.Codificacion)
                                    {
                                        // El telefonista ha abierto la alarma desde hospitality
                                        evento.Accion = NotificarAccionAlarmaTerminal.TipoAccion.Codificando;
                                        evento.Param = eRecibido.Aviso.IDAviso.Value.ToString();
                                        EnviarEventoAServidor(this, evento);
                                    }
                                    else if (eRecibido.AccionRealizada.IDTipoAccion == (int)PAComun.Tipos.AccionesPendientes.Tipos.Normal)
                                    {
                                        evento.Accion = NotificarAccionAlarmaTerminal.TipoAccion.FinAlarmaTerminal;
                                        EnviarEventoAServidor(this, evento);
                                    }
                                }
                            }

                            // Notificar a los supervisores
                            PAComun.ServicioAlarmas.NotificarAccionRealizadaAlarma notificacion = new PAComun.ServicioAlarmas.NotificarAccionRealizadaAlarma();
                            notificacion.IDAviso = alarma.Aviso.IDAviso.Value;
                            // For other action types Accion keeps its default value, and the
                            // notification is still sent.
                            switch (eRecibido.AccionRealizada.IDTipoAccion)
                            {
                                case (int)PAComun.Tipos.AccionesPendientes.Tipos.First:
                                    notificacion.Accion = PAComun.ServicioAlarmas.NotificarAccionRealizadaAlarma.TAccion.Conectada;
                                    break;
                                case (int)PAComun.Tipos.AccionesPendientes.Tipos.Codificacion:
                                    notificacion.Accion = PAComun.ServicioAlarmas.NotificarAccionRealizadaAlarma.TAccion.Codificada;
                                    break;
                                case (int)PAComun.Tipos.AccionesPendientes.Tipos.Normal:
                                    notificacion.Accion = PAComun.ServicioAlarmas.NotificarAccionRealizadaAlarma.TAccion.Normal;
                                    break;
                            }
                            EnviarEventoAServidor(this, notificacion);
                        }
                    }
                }
                catch { }
            }
        }
        /// <summary>
        /// Removes the alarm by notice ID only; pending tasks are not touched.
        /// </summary>
        internal void EjecutarEvento_AvisoEliminado(PAComun.SistemaAvisos.SAEvento_AvisoEliminado eRecibido)
        {
            lock (_AlarmasPendientes)
            {
                AlarmaPendiente alarma = _AlarmasPendientes.FirstOrDefault(x => {
                    return x.Aviso.IDAviso == eRecibido.Aviso.IDAviso;
                });
                if (alarma != null)
                    _AlarmasPendientes.Remove(alarma);
            }
        }
        internal void EjecutarEvento_FechaFinEsperaSuperada(PAComun.SistemaAvisos.SAEvento_FechaFinEsperadaSuperada eRecibido)
        {
            lock (_TareasPendientes)
            {
                // Matches the task whose notice ID equals the trigger's IDAviso; the light is
                // switched on while the lock is still held.
                TareaPendiente tarea = _TareasPendientes.FirstOrDefault(x => {
                    return x.Aviso.IDAviso == eRecibido.AccionPendiente.DisparoAviso.IDAviso;
                });
                if(tarea!=null)
                    ActivarLuzTarea(tarea.Aviso);
            }
        }
        /// <summary>
        /// idAlarma is a trigger ID and is matched against the pending action's trigger, not the
        /// notice. The event is sent only when the alarm has a notice and an originating terminal.
        /// IdAlarma falls back to 0 when the notice has no ID.
        /// </summary>
        internal void EnviarEventoFinAlarmaTerminal(int idAlarma)
        {
            lock (_AlarmasPendientes)
            {
                AlarmaPendiente alarma = _AlarmasPendientes.FirstOrDefault(x => {
                    return x.AccionPendiente != null && x.AccionPendiente.DisparoAviso.IDDisparoAviso == idAlarma;
                });
                if (alarma != null && alarma.Aviso!=null)
                {
                    if(alarma.IDTerminalOrigen!=null)
                    {
                        PAComun.ServicioTelefonia.Eventos.PGEventoFinAlarmaTerminalExt ev = new PAComun.ServicioTelefonia.Eventos.PGEventoFinAlarmaTerminalExt();
                        ev.IdAlarma = alarma.Aviso.IDAviso ?? 0;
                        ev.IdTerminal = alarma.IDTerminalOrigen.Value;
                        EnviarEventoAServidor(this, ev);
                    }
                }
            }
        }
        /// <summary>
        /// When TipoAviso is given, only actions of live notices of that type are sent. Otherwise
        /// every action in AccionesPendientes is sent.
        /// </summary>
        internal void EjecutarEvento_SolicitarAccionesPendientes(PAComun.SistemaAvisos.SAEvento_SolicitarAccionesPendientes evRecibido)
        {
            PAComun.SistemaAvisos.SAEvento_InformacionAccionesPendientes interfazDestinatario = new PAComun.SistemaAvisos.SAEvento_InformacionAccionesPendientes();

            // Enviamos TODAS las acciones pendientes
            List<PAComun.SistemaAvisos.SAAccion_Pendiente> accionesPendientes = null;
            if (evRecibido.TipoAviso != null)
                accionesPendientes = _AvisosVivos.Where(a=> a.Aviso.IDTipoAviso==(int)evRecibido.TipoAviso.Value).SelectMany(a=>a.AccionesPendientes).ToList();
            else
                accionesPendientes = AccionesPendientes.ToList();

            
            foreach (PAComun.SistemaAvisos.SAAccion_Pendiente a in accionesPendientes)
            {
                PAComun.SistemaAvisos.SAEvento_NuevaAccionPendiente eve = CrearEventoAccionPendiente(a);
                // The supervisor destinations returned for the current list are appended to the
                // event's existing destinations.
                eve.Destinos.AddRange(AñadirDestinosSupervisores(eve.Destinos));
                interfazDestinatario.ListaEventosAccionPendientes.Add(eve);
            }
            // All actions travel in a single event, which is still sent, with an empty list, when
            // there are no actions.
            EnviarEvento(interfazDestinatario);
        }
    }
}
