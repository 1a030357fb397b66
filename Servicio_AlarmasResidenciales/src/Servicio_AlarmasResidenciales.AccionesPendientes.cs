using ComponentFactory.Krypton.Toolkit;
using PAComun;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos;
using PAComun.Clases.NewSistemaCodificaciones.Presencia;
using PAComun.ConfiguracionRecursosXML;
using PAComun.ServicioAlarmas;
using PAComun.SistemaAvisos;
using PGNucleo;
using Servicio_AlarmasResidenciales.Clases;
using Servicio_AlarmasResidenciales.Properties;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Windows.Forms;
using System.Xml.Serialization;
using BD;

namespace Servicio_AlarmasResidenciales
{
	/// <summary>
	/// Servicio principal de la aplicación
	/// </summary>
	public partial class Servicio_AlarmasResidenciales : PGServicio
	{
        #region [Privados]

		#region [Manejo de ATENCIONES PENDIENTES]
        /// <summary>
        /// Método que permite atender todas las alarmas pendientes asociadas con el primer aviso al que pueda asociarse (El primero más antiguo)
        /// </summary>
        /// <param name="dc"></param>
        /// <param name="atencion"></param>
        /// <param name="idPresencia">Opcional, el id de la presencia en sistema</param>
        /// <returns></returns>
        bool EjecutarAtenderTodo(BDDataContext dc, Atencion atencion, int? idPresencia)
        {
            // An attendance without a person is marked unidentified, and that bypasses the
            // permission checks below.
            if (!atencion.IDPersona.HasValue) //Si la atención no tiene ninguna persona, la atención es no identificada
            {
                atencion.NoIdentifica = true;
            }
            lock (_AlarmasPendientes)
            {
                bool trazabilidadAtencionRealizada = false;
                List<AlarmaPendiente> pendientes = new List<AlarmaPendiente>();

                SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "EjecutarAtenderTodo(). Buscando relaciones asociadas a la atencion");
                // Every pending alarm related to the attendance is collected; the permission flags
                // are worked out once, not for each alarm.
                pendientes = BuscarRelaciones(atencion, dc);
                
                SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "EjecutarAtenderTodo(). Relaciones encontradas: " + pendientes.Count.ToString());

                bool puedeAtenderAlarmas = PuedeAtenderAlarmas(dc, atencion.IDPersona);
                bool puedeAtenderAlarmasMedico = PuedeAtenderAlarmasMedico(dc, atencion.IDPersona);

                foreach ( AlarmaPendiente ar in pendientes )
                {
                    // Skips null entries. For identified staff, non-residential alarms need the
                    // general permission and residential alarms need the medical one.
                    if (ar == null || (!atencion.NoIdentifica && ((ar.TipoAlarma != SBA_TipoAlarma.EnumTipoSistema.AlarmaResidencial) && !puedeAtenderAlarmas || ar.TipoAlarma == SBA_TipoAlarma.EnumTipoSistema.AlarmaResidencial && !puedeAtenderAlarmasMedico)))
                    {
                        SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "EjecutarAtenderTodo(). La atención no puede ser realizada por esta persona");
                        PGLog.LogInfo(string.Format("La alarma con ID {0} no ha podido ser atendida por el trabajador con ID {1} porque no tiene permisos", atencion.IDAviso, atencion.IDPersona));
                        continue;
                    }
                    ar.Escuchada = true;
                    // Each alarm gets its own copy of the attendance, so setting IDAviso on it
                    // does not change the caller's attendance or the other alarms.
                    Atencion nuevaAtencion = atencion.Copiar();
                    nuevaAtencion.IDAviso = ar.Aviso.IDAviso;
                    if (ar.AccionPendiente.IDTipoAccion == (int)SATipoAccionAlarma.Aceptar)
                    {
                        SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "EjecutarAtenderTodo(). relacion.AccionPendiente.IDTipoAccion == (int)SATipoAccionAlarma.Aceptar");
                        SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "EjecutarAtenderTodo(). Entrando en EjecutarAccionAtencion() para aceptación");
                        // For an Aceptar action the same call is made twice: the first accepts the
                        // alarm and the second sends the attend event, which depends on the first
                        // having moved the pending action on.
                        EjecutarAccionAtencion(dc, nuevaAtencion, ar.AccionPendiente, ar); //Acepta la alarma
                        SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "EjecutarAtenderTodo(). Fin de EjecutarAccionAtencion() para aceptación");
                        SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "EjecutarAtenderTodo(). Entrando en EjecutarAccionAtencion() para atención");
                        EjecutarAccionAtencion(dc, nuevaAtencion, ar.AccionPendiente, ar);//Envía el evento que atiende la alarma
                        SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "EjecutarAtenderTodo(). Fin de EjecutarAccionAtencion() para atención");
                        trazabilidadAtencionRealizada = true;
                    }
                    else if (ar.AccionPendiente.IDTipoAccion == (int)SATipoAccionAlarma.Atender)
                    {
                        ar.Procesando = true;
                        SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "EjecutarAtenderTodo(). Entrando en EjecutarAccionAtencion() para atención");
                        EjecutarAccionAtencion(dc, nuevaAtencion, ar.AccionPendiente, ar);//Envía el evento que atiende la alarma
                        SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "EjecutarAtenderTodo(). Fin de EjecutarAccionAtencion() para atención");

                        // Only alarms that were already in Atender are tied to the presence's
                        // activity here.
                        _GestorActividades.AsignarDisparosAActividad(dc, idPresencia, new List<SADisparoAviso> { ar.DisparoAviso });
                        trazabilidadAtencionRealizada = true;
                    }
                }
                // True when at least one alarm was accepted or attended.
                return trazabilidadAtencionRealizada;
            }
        }

        /// <summary>
        /// Método que permite atender las alarmas pendientes asociadas con el aviso que venga en la atención.
        /// </summary>
        /// <param name="dc"></param>
        /// <param name="atencion"></param>
        /// <param name="diferida"></param>
        /// <param name="idPresencia">Opcional, el id de la presencia en sistema</param>
        /// <param name="IDAvisoAtendido"></param>
        /// <returns></returns>
        bool EjecutarAtencion(Atencion atencion, BDDataContext dc, bool diferida, int? idPresencia, ref int? IDAvisoAtendido)
        {
            if (!atencion.IDPersona.HasValue) //Si la atención no tiene ninguna persona, la atención es no identificada
            {
                atencion.NoIdentifica = true;
            }
            lock (_AlarmasPendientes)
            {
                AlarmaPendiente pendiente;
                AlarmaPendiente pendienteAlternativa = null;

                if (atencion.GuidAlarma != null)
                {
                    // A GUID match takes priority and links the trigger to the given presence
                    // without looking the presence up.
                    pendiente = _AlarmasPendientes.FirstOrDefault(x => x.GuidAlarma == atencion.GuidAlarma);
                    if (pendiente != null)
                    {
                        _GestorActividades.AsignarDisparosAActividad(dc, idPresencia, new List<SADisparoAviso> { pendiente.DisparoAviso });
                    }
                }
                else
                {
                    if (!atencion.IDAviso.HasValue)
                    {
                        // With no IDAviso, the relation is searched; pendienteAlternativa is an alternate
                        // match that is used only for linking to an activity and is never
                        // attended.
                        pendiente = BuscarRelacion(atencion, dc, diferida, out pendienteAlternativa);
                    }
                    else
                    {
                        pendiente = _AlarmasPendientes.FirstOrDefault(x => x.Aviso.IDAviso == atencion.IDAviso);
                    }
                    if (pendiente != null)
                    {
                        if (!pendiente.IDPresencia.HasValue)
                        {
                            // A presence is worked out from the attendance only when the alarm has
                            // none yet, so an existing link is never overwritten.
                            pendiente.IDPresencia = AsociarPresenciaAAtencion(dc, atencion);
                        }
                        _GestorActividades.AsignarDisparosAActividad(dc, pendiente.IDPresencia, new List<SADisparoAviso> { pendiente.DisparoAviso });
                    }
                    else if (pendienteAlternativa != null)
                    {
                        if (!pendienteAlternativa.IDPresencia.HasValue)
                        {
                            pendienteAlternativa.IDPresencia = AsociarPresenciaAAtencion(dc, atencion);
                        }
                        _GestorActividades.AsignarDisparosAActividad(dc, pendienteAlternativa.IDPresencia, new List<SADisparoAviso> { pendienteAlternativa.DisparoAviso });
                    }
                }


                // Unidentified attendances always pass. Identified ones need the general
                // permission, or the medical permission for a residential alarm.
                if (pendiente != null && (atencion.NoIdentifica || PuedeAtenderAlarmas(dc, atencion.IDPersona) || ((pendiente.TipoAlarma == SBA_TipoAlarma.EnumTipoSistema.AlarmaResidencial) && PuedeAtenderAlarmasMedico(dc, atencion.IDPersona))))
                {
                    pendiente.Escuchada = true;
                    if (pendiente.AccionPendiente.IDTipoAccion == (int)SATipoAccionAlarma.Aceptar)
                    {
                        pendiente.Procesando = true;
                        IDAvisoAtendido = pendiente.Aviso.IDAviso;
                        EjecutarAccionAtencion(dc, atencion, pendiente.AccionPendiente, pendiente);//Acepta la alarma, este EjecutarAccionAtencion no hace la trasabilidad, que sí se hace en el siguiente
                        // In deferred mode the call stops after accepting, and false keeps the
                        // attendance queued for the attend step.
                        if (diferida)
                        {
                            return false;
                        }
                        // IDAviso is set on the caller's attendance object itself, so it stays
                        // changed after the call.
                        atencion.IDAviso = pendiente.Aviso.IDAviso;
                        EjecutarAccionAtencion(dc, atencion, pendiente.AccionPendiente, pendiente);//Envía el evento que atiende la alarma
                        return true;
                    }
                    else if (pendiente.AccionPendiente.IDTipoAccion == (int)SATipoAccionAlarma.Atender)
                    {
                        pendiente.Procesando = true;
                        IDAvisoAtendido = pendiente.Aviso.IDAviso;
                        EjecutarAccionAtencion(dc, atencion, pendiente.AccionPendiente, pendiente);
                        return true;
                    }
                }
                return false;
            }
        }
        #endregion

        #region [Manejo de TAREAS PENDIENTES]
        /// <summary>
        /// Método para ver si una tarea ha quedado sin terminar y se debe desharcodear
        /// </summary>
        /// <param name="dc"></param>
        void ComprobarAccionesPendientes(BDDataContext dc)
        {
            // The periodic counter equal to 6 only gates the debug logging of queue sizes; the
            // matching and pruning below run on every call regardless of its value.
            if (_Contador_ComprobacionPeriodica == 6 && _AlarmasPendientes.Count > 0)
            {
                PGLog.LogInfoDebug(string.Format("ComprobarAcciones: Hay {0} Alarmas Pendientes", _AlarmasPendientes.Count));
            }
            lock ( _AlarmasPendientes )
            {
                // Buscar avisos pendientes de atención (se ha enviado el evento de nueva atención pero estos avisos no pudieron asociarse a ninguna actividad en su momento)
                if (_Contador_ComprobacionPeriodica == 6 && _AtencionesPendientes.Count > 0)
                {
                    PGLog.LogInfoDebug(string.Format("ComprobarAcciones: Hay {0} Atenciones Pendientes", _AtencionesPendientes.Count));
                }
                List<Atencion> aEliminar = new List<Atencion>();
                foreach (Atencion atencion in _AtencionesPendientes)
                {
                    int? origenAtencion = null;
                    // Runs in deferred mode, so an Aceptar match only accepts the alarm and
                    // returns false; the entry stays queued and the attend step happens on a later
                    // pass.
                    if (EjecutarAtencion(atencion, dc, true, null, ref origenAtencion))
                    {
                        aEliminar.Add(atencion);
                        continue;
                    }
                    // An attendance is kept for retry while FechaAtencion plus
                    // MinutosAsociacionAtencion is still in the future; for example, one taken at
                    // 10:00 with 15 minutes configured is dropped on the first pass after 10:15
                    // that still cannot match it.
                    if (atencion.FechaAtencion.AddMinutes(MiConfiguracion.MinutosAsociacionAtencion) < DateTime.Now)
                    {
                        aEliminar.Add(atencion); //Si ha pasado el tiempo máximo que podemos esperar para asociación, la eliminamos sin hacer nada
                    }
                }
                // The removals are collected first and applied after the loop, because removing
                // from _AtencionesPendientes while iterating it would invalidate the enumerator.
                if (aEliminar.Count > 0)
                {
                    foreach (Atencion atencion in aEliminar)
                    {
                        _AtencionesPendientes.Remove(atencion);
                    }
                    SerializarPendientes();
                }
                // Buscar codificaciones disponibles que añadan el código de acción a las tareas pendientes
                if (_Contador_ComprobacionPeriodica == 6 && _CodificacionesPendientes.Count > 0)
                {
                    PGLog.LogInfoDebug(string.Format("ComprobarAcciones: Hay {0} Codificaciones Pendientes", _CodificacionesPendientes.Count));
                }
                List<Codificacion> aEliminarCod = new List<Codificacion>();
                foreach (Codificacion cod in _CodificacionesPendientes)
                {
                    // The room itself is added to its child zones so that alarms raised directly
                    // on the room also match.
                    List<int?> zonashijas = dc.PLA_LeerZonasHijas(cod.IDHabitacion).Select(x => x.IDZona).ToList();
                    zonashijas.Add(cod.IDHabitacion);

                    AlarmaPendiente pendiente;
                    if (cod.IDAviso == null)
                    {
                        // Without an IDAviso, the coding matches the newest unprocessed Tarea
                        // alarm in the room or any of its child zones.
                        // MinutosAsociacionCodificacion of 0 switches off the time window;
                        // otherwise a coding at 10:05 with a 10-minute window reaches alarms whose
                        // effective date falls between 9:55 and 10:15, exclusive.
                        pendiente = _AlarmasPendientes.Where(x => x.AccionPendiente != null && x.AccionPendiente.IDTipoAccion == (int)SATipoAccionAlarma.Tarea && zonashijas.Contains(x.Aviso.IDZona) && (MiConfiguracion.MinutosAsociacionCodificacion == 0 || Math.Abs((cod.FechaCodificacion - FechaEfectiva(x)).TotalMinutes) < MiConfiguracion.MinutosAsociacionCodificacion) && !x.Procesando).OrderByDescending(x => FechaEfectiva(x)).FirstOrDefault();
                    }
                    else
                    {
                        pendiente = _AlarmasPendientes.FirstOrDefault(x => x.Aviso.IDAviso == cod.IDAviso && x.AccionPendiente != null && x.AccionPendiente.IDTipoAccion == (int)SATipoAccionAlarma.Tarea && !x.Procesando);
                    }
                    if (pendiente != null)
                    {
                        // Marking the alarm as Procesando stops a second coding in the same pass,
                        // or in a later one, from claiming the same task.
                        pendiente.Procesando = true;
                        EjecutarAccionCodificacion(cod, pendiente.AccionPendiente);
                        aEliminarCod.Add(cod);
                    }
                }
                if (aEliminarCod.Count > 0)
                {
                    foreach (Codificacion cod in aEliminarCod)
                    {
                        _CodificacionesPendientes.Remove(cod);
                    }
                    SerializarPendientes();
                }
            }
            //Herencia de tareas a atenciones llegadas demasiado pronto
            lock(_TareasPendientes)
            {
                if(_Contador_ComprobacionPeriodica == 6)
                {
                    if (_TareasPendientes.Count > 0)
                    {
                        PGLog.LogInfoDebug(string.Format("ComprobarAcciones: Hay {0} Tareas Pendientes", _TareasPendientes.Count));
                    }
                    if(_AtencionTareasPendientes.Count > 0)
                    {
                        PGLog.LogInfoDebug(string.Format("ComprobarAcciones: Hay {0} Atención de tareas Pendientes", _AtencionTareasPendientes.Count));
                    }
                }
                List<Codificacion> aEliminarCod = new List<Codificacion>();
                foreach (Codificacion atencion in _AtencionTareasPendientes)
                {
                    // A coding with no action code falls back to the worker's default action, but
                    // only once it is older than MinutosCodificacionDECTTarjeta; before that it
                    // waits for the real code to arrive.
                    if (atencion.IDAccion == null && (DateTime.Now - atencion.FechaCodificacion).TotalMinutes > MiConfiguracion.MinutosCodificacionDECTTarjeta)
                    {
                        TareaPendiente pendiente = null;
                        if (atencion.IDAviso == null)
                        {
                            List<int?> zonashijas = dc.PLA_LeerZonasHijas(atencion.IDHabitacion).Select(x => x.IDZona).ToList();
                            zonashijas.Add(atencion.IDHabitacion);

                            pendiente = _TareasPendientes.Where(x => x.AccionPendiente != null && zonashijas.Contains(x.Aviso.IDZona)).FirstOrDefault();
                        }
                        else
                        {
                            pendiente = _TareasPendientes.Where(x => x.Aviso.IDAviso == atencion.IDAviso && x.AccionPendiente != null).FirstOrDefault();
                        }
                        if (pendiente != null)
                        {
                            // IDPersona.Value throws if the coding has no person, so entries
                            // reaching this branch are expected to carry one. When no group
                            // configuration is found, IDAccion stays null and the task is closed
                            // without an action code.
                            ConfiguracionGrupoTrabajador grupoCod = DarConfiguracionTrabajador(dc, atencion.IDPersona.Value);
                            if (grupoCod != null)
                            {
                                atencion.IDAccion = grupoCod.CodigoAccionPorDefecto;
                            }
                            EjecutarAccionFinTarea(dc, atencion, pendiente.AccionPendiente);
                            aEliminarCod.Add(atencion);
                            // The break stops the loop after the first coding closes a task, so at
                            // most one queued coding is resolved per call; the rest wait for later
                            // passes.
                            break;
                        }
                    }
                    // This also fires for a coding that was just given the default code above, but
                    // the break before it means that case never reaches here.
                    if (atencion.IDAccion != null)
                    {
                        TareaPendiente pendiente = null;
                        if (atencion.IDAviso == null)
                        {
                            List<int?> zonashijas = dc.PLA_LeerZonasHijas(atencion.IDHabitacion).Select(x => x.IDZona).ToList();
                            zonashijas.Add(atencion.IDHabitacion);

                            pendiente = _TareasPendientes.Where(x => x.AccionPendiente != null && zonashijas.Contains(x.Aviso.IDZona)).FirstOrDefault();
                        }
                        else
                        {
                            pendiente = _TareasPendientes.Where(x => x.Aviso.IDAviso == atencion.IDAviso && x.AccionPendiente != null).FirstOrDefault();
                        }
                        if (pendiente != null)
                        {
                            EjecutarAccionFinTarea(dc, atencion, pendiente.AccionPendiente);
                            aEliminarCod.Add(atencion);
                            break;
                        }
                    }
                }
                if (aEliminarCod.Count > 0)
                {
                    foreach (Codificacion cod in aEliminarCod)
                    {
                        _AtencionTareasPendientes.Remove(cod);
                    }
                    SerializarPendientes();
                }
            }
            if(_Contador_ComprobacionPeriodica == 6)
            {
                if (_HabitacionesTareas.Count > 0)
                {
                    PGLog.LogInfo(string.Format("ComprobarAcciones: Hay {0} Tareas en Habitacion", _HabitacionesTareas.Count));
                }
                if(_AvisosVivos.Count > 0)
                {
                    PGLog.LogInfo(string.Format("ComprobarAcciones: Hay {0} Avisos vivos", _AvisosVivos.Count));
                }
            }
            
        }

        /// <summary>
        /// Método para ver si una acción ha quedado estancada en el sistema (trabajador olvidado que se debe haber logado), en cuyo caso sale fuera de alarmas y tareas pendientes pasado el tiempo configurado
        /// </summary>
        /// <param name="dc"></param>
        void ComprobarAccionesCaducadas(BDDataContext dc)
        {
            DateTime fechaActual = DateTime.Now;
            bool bSerializar = false;
            lock(_AlarmasPendientes)
            {
                // Attendances still unmatched after HorasEsperaGeneradorMicroavisos hours are
                // dropped outright, with no action taken. This runs under the _AlarmasPendientes
                // lock, the same one ComprobarAccionesPendientes uses to guard
                // _AtencionesPendientes.
                foreach (Atencion atencion in _AtencionesPendientes.Where(x => (fechaActual - x.FechaAtencion).TotalHours >= (double)MiConfiguracion.HorasEsperaGeneradorMicroavisos).ToList()) //Si la atención no ha sido asociada al cabo de un tiempo, tampoco se asociará nunca
                {
                    _AtencionesPendientes.Remove(atencion);
                    bSerializar = true;
                }
                if (bSerializar)
                {
                    SerializarPendientes();
                }
            }
            lock(_AlarmasPendientes)
            {
                bSerializar = false;
                foreach (Codificacion cod in _CodificacionesPendientes.Where(x => (fechaActual - x.FechaCodificacion).TotalHours >= (double)MiConfiguracion.HorasEsperaGeneradorMicroavisos).ToList()) //Si la codificación no se ha asociado en estas condiciones tampoco lo hará nunca
                {
                    _CodificacionesPendientes.Remove(cod);
                    bSerializar = true;
                }
                if (bSerializar)
                {
                    SerializarPendientes();
                }
            }

            // Cuando en tareas pendientes, el aviso esté sin terminar y han pasado X minutos, se pone la espera por defecto como la acción de fin y se cierra la tarea
            bSerializar = false;
            fechaActual = DateTime.Now;
            lock(_TareasPendientes)
            {
                foreach (Codificacion cod in _AtencionTareasPendientes.Where(x => (fechaActual - x.FechaCodificacion).TotalHours >= (double)MiConfiguracion.HorasEsperaGeneradorMicroavisos).ToList()) //Si la codificación no se ha asociado en estas condiciones tampoco lo hará nunca
                {
                    _AtencionTareasPendientes.Remove(cod);
                    bSerializar = true;
                }
            }

            List<TareaPendiente> eliminar = new List<TareaPendiente>();
            lock(_TareasPendientes)
            {
                foreach (var item in _TareasPendientes)
                {
                    if(item.Aviso.HoraFinEsperada.HasValue)
                    {
                        // The expected end time goes through a string round trip before it is
                        // compared with the current time.
                        if(fechaActual > Convert.ToDateTime(item.Aviso.HoraFinEsperada.Value.ToString()))
                        {
                            eliminar.Add(item);
                        }
                    }
                    else
                    {
                        ConfiguracionGrupoTrabajador grupo;
                        // Only the first destination is consulted; Destinos must hold at least one
                        // entry or indexing throws.
                        if (item.Aviso.Destinos[0].EsPersona)
                        {
                            grupo = DarConfiguracionTrabajador(dc, item.Aviso.Destinos[0].ID);
                            if (grupo == null)
                            {
                                // If the destination worker has no configuration, the general
                                // configuration (requested with null) supplies
                                // TiempoMaximoDeTarea. The comparison below assumes this never
                                // returns null.
                                grupo = DarConfiguracionTrabajador(dc, null);
                            }
                        }
                        else
                        {
                            grupo = DarConfiguracionTrabajador(dc, null);
                        }
                        // For example, with TiempoMaximoDeTarea set to 30, a task whose effective
                        // date is 10:00 is closed on the first pass after 10:30.
                        if ((fechaActual - FechaEfectiva(item)).TotalMinutes > grupo.TiempoMaximoDeTarea)
                        {
                            eliminar.Add(item);
                        }
                    }
                }
            }
            // Tasks are closed outside the lock; each is then removed under the lock separately,
            // and the list is serialized once at the end.
            foreach (TareaPendiente pendiente in eliminar)
            {
                if (pendiente.AccionPendiente != null)
                {
                    Codificacion codPendiente = new Codificacion();
                    // The default code is looked up here from Destinos[0].ID without the null
                    // fallback used above, so a worker without a group gets a closing coding with
                    // no action.
                    ConfiguracionGrupoTrabajador grupo = DarConfiguracionTrabajador(dc, pendiente.Aviso.Destinos[0].ID);
                    if (grupo != null)
                    {
                        codPendiente.IDAccion = grupo.CodigoAccionPorDefecto;
                    }

                    codPendiente.FechaCodificacion = DateTime.Now;
                    codPendiente.Observaciones = Properties.Resources.GeneradorAvisos_TiempoDeEsperaSuperado;
                    SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_2, "Codificando automáticamente el disparo con ID " + pendiente.AccionPendiente.DisparoAviso.IDDisparoAviso);
                    EjecutarAccionFinTarea(dc, codPendiente, pendiente.AccionPendiente);
                }
                lock(_TareasPendientes)
                {
                    _TareasPendientes.Remove(pendiente);
                }
                bSerializar = true;
            }
            if (bSerializar)
            {
                SerializarPendientes();
            }
        }
        #endregion
        #region[Logica de Codificación]

        /// <summary>
        /// Método que ejecuta el cierre de todas las presencias caducadas en el sistema.
        /// </summary>
        /// <param name="dc"></param>
        private void CerrarPresenciasCaducadas(BDDataContext dc)
        {
            List <SAPresencia> presenciasCaducadas = _GestorPresencias.PresenciasCaducadas;
            // The list is drained from the front; each entry is removed after it is handled,
            // whatever the outcome.
            while (presenciasCaducadas.Count > 0)
            {
                SAPresencia presenciaCaducada = presenciasCaducadas.First();

                //Si el tiempo de caducidad de la presencia del trabajador ha expirado y no tiene ninguna actividad asociada a su presencia
                //se deben cerrar tanto la presencia en el sistema como la presencia que pudiera tener el trabajador en la terminal, enviándole un evento.
                //Para esperar un tiempo prudencial antes de cerrar las presencias sin actividad, éste sólo se cerrará si se ha detectado anteriormente.
                if (presenciaCaducada.HayQueCerrarlaSinEsperarAlTerminal)
                {
                    _GestorPresencias.CerrarPresencia(dc, presenciaCaducada, bComprobarRegistroConsumoEfectivos: true);
                }
                else
                {
                    // In the other case only the terminal is asked to end the presence, and the
                    // presence stays open in the system.
                    base.Servidor.EnviarEvento(this, presenciaCaducada.CrearEventoFinPresencia());
                    PAEvento_NotificarEstadoPresencias evEstadoPresencia = _GestorPresencias.CrearEventoNotificacionEstadoPresencias(PAEvento_NotificarEstadoPresencias.TipoAccion.PresenciaCaducada, presenciaCaducada);
                    base.Servidor.EnviarEvento(this, evEstadoPresencia);
                }
                presenciasCaducadas.Remove(presenciaCaducada);
            }
        }


        #region [Manejo de tarjetas]

        /// <summary>
        /// Escribe la lista de tarjetas que se hayan comunicado en la atención en un fichero XML.
        /// </summary>
        void SerializarTarjetas()
        {
            // Overwrites the fixed file SAR_TagsAtencion.xml with the full current list of cards.
            PGObjetoSerializableXML.SerializarAFichero(_TarjetasAtencion, "SAR_TagsAtencion.xml");
        }
        #endregion
		#endregion [Logica de Codificación]
		#endregion [Privados]
	}
} //namespace Servicio_AlarmasResidenciales
