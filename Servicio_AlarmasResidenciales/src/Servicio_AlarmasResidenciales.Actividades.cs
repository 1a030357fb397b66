/*
 * Builds the activity alerts (alert type 2) that a worker's attention or a DECT coding produces,
 * and decides whether a person is one of an alert's destinations. The attention path first looks
 * for an open task in the room or its child zones. It then either closes that task or creates a
 * new alert, which it registers in _TareasPendientes and creates without notifying the rest of the
 * system. Next it links the alert's firing to an open presence and sends the event to the server.
 * Under CodificarTareasSinIniciarYFinalizar it finishes the task at once through
 * EjecutarAccionFinTarea. Each read or change of _TareasPendientes here happens inside a lock on
 * that list.
 */
using System;
using System.ServiceProcess;
using System.Security;
using System.Runtime.Remoting;
using System.Xml.Serialization;
using System.Data;
using System.Data.Linq;
using System.Collections.Generic;
using PGNucleo;
using BD;
using PAComun.ServicioAlarmas;
using System.Linq;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases;
using PAComun.SistemaAvisos;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.ConfiguracionServicio;
using Servicio_AlarmasResidenciales.Clases;
using PAComun.Clases.NewSistemaCodificaciones.Presencia;
using System.Security.Cryptography;
using System.Net.Http;
using System.Net.Http.Headers;
using Servicio_AlarmasResidenciales.Properties;
using ComponentFactory.Krypton.Toolkit;
using PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion;
using TipoNivelLog = Servicio_AlarmasResidenciales.FServicio_AlarmasResidenciales.TipoNivelLog;

namespace Servicio_AlarmasResidenciales
{
    public partial class Servicio_AlarmasResidenciales : PGServicio
    {
        /// <summary>
        /// Returns true when the coding's person is reached by any destination actor. The list is
        /// scanned in order and the first matching actor wins. Actor types other than 6, 5, 2 and 3
        /// are skipped, and an empty list gives false.
        /// </summary>
        private static bool EsDestino(List<SAActorAviso> listaDestinos, PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Codificacion codificacion, List<int> listaGruposAlarmas)
        {
            int idPersona;
            foreach (SAActorAviso destino in listaDestinos)
            {
                switch (destino.IDTipoActor)
                {
                    //Todos los actores
                    case 6:
                        {
                            return true;
                        }
                    //Todos los trabajadores
                    case 5:
                        {
                            // For type 5, the person's worker record is looked up and their user
                            // profile IDs are compared with this destination's own ID. A person
                            // with no worker record does not match here, and the scan goes on.
                            using (BDDataContext dc = new BDDataContext())
                            {
                                TRA_Trabajador trabajadorBD = dc.TRA_Trabajadors.FirstOrDefault(x => x.IDPersona == codificacion.IDPersona);
                                if (trabajadorBD != null)
                                {
                                    List<int> gruposTrabajador = trabajadorBD.PGT_Usuario.PGT_Usuario_Perfils.Select(z => z.IDPerfil).ToList();
                                    if (gruposTrabajador == null) return false;
                                    if (gruposTrabajador.Contains(destino.ID)) return true;
                                }
                                // The continue here and the break in case 3 both move to the next
                                // destination, because nothing follows the switch inside the loop.
                                continue;
                            }
                        }
                    //Persona
                    case 2:
                        {
                            idPersona = destino.ID;
                            if (idPersona == codificacion.IDPersona) return true;
                            continue;
                        }
                    //Grupo de trabajadores
                    case 3:
                        {
                            // For type 3, the person matches when any of their profile IDs is in
                            // listaGruposAlarmas. This destination's own ID is not used. Each type
                            // 3 or type 5 entry opens its own data context and runs its own query.
                            using (BDDataContext dc = new BDDataContext())
                            {
                                TRA_Trabajador trabajadorBD = dc.TRA_Trabajadors.FirstOrDefault(x => x.IDPersona == codificacion.IDPersona);
                                if (trabajadorBD != null)
                                {
                                    List<int> gruposTrabajador = trabajadorBD.PGT_Usuario.PGT_Usuario_Perfils.Select(z => z.IDPerfil).ToList();
                                    if (gruposTrabajador == null) return false;
                                    if (listaGruposAlarmas.Any(x => gruposTrabajador.Contains(x))) return true;
                                }
                            }
                            break;
                        }
                }
            }
            return false;
        }

        /// <summary>
        /// Gives the date an alarm is measured from: the firing date of its pending action once one
        /// exists, otherwise the alert's creation date.
        /// </summary>
        private static DateTime FechaEfectiva(AlarmaPendiente x)
        {
            if (x.AccionPendiente != null) return x.AccionPendiente.DisparoAviso.Fecha;
            return x.Aviso.FechaCreacion;
        }

        /// <summary>
        /// Same rule as the AlarmaPendiente overload, applied to a pending task.
        /// </summary>
        private static DateTime FechaEfectiva(TareaPendiente x)
        {
            if (x.AccionPendiente != null) return x.AccionPendiente.DisparoAviso.Fecha;
            return x.Aviso.FechaCreacion;
        }

        private static bool EsDestino(List<SAActorAviso> listaDestinos, int? idPersona, List<int> listaGruposAlarmas)
        {
            foreach (SAActorAviso destino in listaDestinos)
            {
                switch (destino.IDTipoActor)
                {
                    //Todos los actores
                    case 6:
                        {
                            return true;
                        }
                    //Todos los trabajadores
                    case 5:
                        {
                            if (idPersona == null) return false;
                            using (BDDataContext dc = new BDDataContext())
                            {
                                TRA_Trabajador trabajadorBD = dc.TRA_Trabajadors.FirstOrDefault(x => x.IDPersona == idPersona);
                                if (trabajadorBD != null)
                                {
                                    List<int> gruposTrabajador = trabajadorBD.PGT_Usuario.PGT_Usuario_Perfils.Select(z => z.IDPerfil).ToList();
                                    if (gruposTrabajador == null) return false;
                                    if (gruposTrabajador.Contains(destino.ID)) return true;
                                }
                                continue;
                            }
                        }
                    //Persona
                    case 2:
                        {
                            if (idPersona == null) return false;
                            int dest = destino.ID;
                            if (dest == idPersona) return true;
                            continue;
                        }
                    //Grupo de trabajadores
                    case 3:
                        {
                            using (BDDataContext dc = new BDDataContext())
                            {
                                TRA_Trabajador trabajadorBD = dc.TRA_Trabajadors.FirstOrDefault(x => x.IDPersona == idPersona);
                                if (trabajadorBD != null)
                                {
                                    List<int> gruposTrabajador = trabajadorBD.PGT_Usuario.PGT_Usuario_Perfils.Select(z => z.IDPerfil).ToList();
                                    if (gruposTrabajador == null) return false;
                                    if (listaGruposAlarmas.Any(x => gruposTrabajador.Contains(x))) return true;
                                }
                            }
                            break;
                        }
                }
            }
            return false;
        }
        /// <summary>
        /// Copies the attention's date, alert, room, person and medium resource into a new coding.
        /// IDAccion is left unset, and callers overwrite IDAviso and IDAccion as needed.
        /// </summary>
        private static PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Codificacion CodificacionDeAtencion(PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion atencion)
        {
            return new PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Codificacion
            {
                FechaCodificacion = atencion.FechaAtencion,
                IDAviso = atencion.IDAviso,
                IDHabitacion = atencion.IDHabitacion,
                IDPersona = atencion.IDPersona,
                IDRecursoMedio = atencion.IDRecursoMedio
            };
        }

        /// <summary>
        /// Turns a card attention into activity handling. It exits early when the worker's group
        /// cannot do activities. In start/end mode it reuses an open task found in the room's zone
        /// tree and creates nothing for exits. Otherwise it creates a new activity alert, links it
        /// to a presence and may finish it at once. The caller's data context is used for all
        /// queries and the presence update.
        /// </summary>
        private void CrearActividadTarjeta(BDDataContext dc, PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion atencion)
        {
            bool crearNuevaTarea = false;

            ConfiguracionGrupoTrabajador configGrupo = atencion.ConfiguracionActividadesTrabajador;
            // A null group configuration means the worker is not allowed to do activities, so
            // nothing is created.
            if (configGrupo == null)
            {
                //El usuario no puede realizar actividades
                SetEventoLog(TipoNivelLog.DEBUG_0, "CrearActividadTarjeta(). El usuario no puede realizar actividades. Saliendo");
                return;
            }
            if (configGrupo.ModoRealizacionTareas == ConfiguracionGrupoTrabajador.TModoRealizacionTareas.NoPuedeRealizarTareas)
            {
                //El usuario no puede realizar tareas
                SetEventoLog(TipoNivelLog.DEBUG_0, "CrearActividadTarjeta(). El sistema está configurado para no realizar actividades. Saliendo");
                return;
            }
            if (configGrupo.ModoRealizacionTareas == ConfiguracionGrupoTrabajador.TModoRealizacionTareas.Tareas_Con_Inicio_Fin)
            {
                SetEventoLog(TipoNivelLog.DEBUG_0, "CrearActividadTarjeta(). configGrupo.ModoRealizacionTareas == ConfiguracionGrupoTrabajador.TModoRealizacionTareas.Tareas_Con_Inicio_Fin");
                // The search area is the room plus all its child zones, so a task opened in a
                // sub-zone is also found.
                List<int?> zonashijas = dc.PLA_LeerZonasHijas(atencion.IDHabitacion).Select(x => x.IDZona).ToList();
                zonashijas.Add(atencion.IDHabitacion);

                List<int> listaGruposAlarmas = DarListaGruposAlarmas(dc);
                SetEventoLog(TipoNivelLog.DEBUG_0, "CrearActividadTarjeta(). Buscando tareas creadas.");
                DateTime fecha = DateTime.Now;
                TareaPendiente tarea;
                // Finds an open task, meaning one with a pending action and not a scheduled task
                // (priority -1), in the search area whose destinations include this person.
                lock (_TareasPendientes)
                {
                    tarea = _TareasPendientes.FirstOrDefault(x => x.AccionPendiente != null && x.Aviso.Prioridad != -1 && zonashijas.Contains(x.Aviso.IDZona) && EsDestino(x.Aviso.Destinos, atencion, listaGruposAlarmas));
                }

                if (tarea != null)
                {
                    SetEventoLog(TipoNivelLog.DEBUG_0, "CrearActividadTarjeta(). Encontradas tareas creadas");
                    // With an open task, an exit or an attend action closes it and never creates a
                    // new alert. An entry does nothing because the task is already started. Any
                    // other action falls through and creates a new alert with priority 0.
                    if (atencion.AccionActividad == TipoAccionActividad.EntradaSalidaOAtender || atencion.AccionActividad == TipoAccionActividad.Salida)
                    {
                        SetEventoLog(TipoNivelLog.DEBUG_0, "CrearActividadTarjeta(). atencion.AccionActividad == TipoAccionActividad.EntradaSalidaOAtender || atencion.AccionActividad == TipoAccionActividad.Salida");
                        lock (_TareasPendientes)
                        {

                            // When the group cannot code tasks, a started scheduled task (priority
                            // -1) for this person in the area is looked for, and the newest by
                            // creation date is taken. The found task's firing is attached to it,
                            // and from then on that scheduled task is the one closed.
                            if (configGrupo.PuedeCodificarTareas == false)
                            {
                                TareaPendiente tareaProgramada = _TareasPendientes
                                    .Where(x =>
                                    {
                                        if (x.AccionPendiente != null && x.Aviso.Prioridad == -1)
                                        {
                                            // The window has no limit when TiempoMaximoDeTarea is
                                            // 0. For example, with a limit of 30 and an action
                                            // dated 10:00, an attention at 10:20 qualifies (20 <
                                            // 30). One at 10:45 qualifies only if the expected end
                                            // plus MinutosAsociacionCodificacion is still later
                                            // than now.
                                            if (configGrupo.TiempoMaximoDeTarea == 0 || ((atencion.FechaAtencion - x.AccionPendiente.Fecha).TotalMinutes < configGrupo.TiempoMaximoDeTarea || (x.AccionPendiente.FechaFinEsperada.HasValue && (fecha < x.AccionPendiente.FechaFinEsperada.Value.AddMinutes(MiConfiguracion.MinutosAsociacionCodificacion)))))
                                            {
                                                if (zonashijas.Contains(x.Aviso.IDZona))
                                                {
                                                    return EsDestino(x.Aviso.Destinos, atencion,
                                                        listaGruposAlarmas);
                                                }
                                            }
                                        }

                                        return false;
                                    })
                                    .OrderByDescending(x => x.Aviso.FechaCreacion)
                                    .FirstOrDefault();

                                if (tareaProgramada != null)
                                {
                                    SADisparoAviso dispatcher = null;
                                    int? parentIdDispatcher = null;
                                    AsignarActividadATareaProgramada(tarea.AccionPendiente.DisparoAviso, tareaProgramada.AccionPendiente.DisparoAviso.IDDisparoAviso, tarea.AccionPendiente, ref dispatcher, ref parentIdDispatcher);
                                    tarea = tareaProgramada;
                                }
                            }

                            PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Codificacion codificacion =
                                CodificacionDeAtencion(atencion);

                            // The coding is pointed at the chosen task's alert, which may be the
                            // scheduled task picked above, so the close applies to that alert.
                            codificacion.IDAviso = tarea.Aviso.IDAviso;

                            if (configGrupo.PuedeCodificarTareas == false)
                            {
                                SetEventoLog(TipoNivelLog.DEBUG_0, "CrearActividadTarjeta(). configGrupo.PuedeCodificarTareas = false");
                                SetEventoLog(TipoNivelLog.DEBUG_0, "CrearActividadTarjeta(). Entrando en EjecutarAccionFinTarea()");
                                codificacion.IDAccion = configGrupo.CodigoAccionPorDefecto;
                                // Groups that cannot code tasks close the task with their default
                                // action. Groups that can code leave it open for manual coding,
                                // and the coding built above is then not used.
                                EjecutarAccionFinTarea(dc, codificacion, tarea.AccionPendiente);
                                SetEventoLog(TipoNivelLog.DEBUG_0, "CrearActividadTarjeta(). Fin de EjecutarAccionFinTarea()");
                            }
                        }

                        return;
                    }
                    else if (atencion.AccionActividad == TipoAccionActividad.Entrada)
                    {
                        return;
                    }
                }
                else
                {
                    // With no open task in start/end mode, an exit has nothing to close. Any other
                    // action creates a new task with priority 0.
                    if (atencion.AccionActividad == TipoAccionActividad.Salida)
                    {
                        SetEventoLog(TipoNivelLog.DEBUG_0, "CrearActividadTarjeta(). atencion.AccionActividad == TipoAccionActividad.Salida. Salir");
                        return;
                    }
                }

            }
            else
            {
                SetEventoLog(TipoNivelLog.DEBUG_0, "CrearActividadTarjeta(). configGrupo.ModoRealizacionTareas != ConfiguracionGrupoTrabajador.TModoRealizacionTareas.Tareas_Con_Inicio_Fin");
                if (atencion.AccionActividad == TipoAccionActividad.Salida)
                {
                    SetEventoLog(TipoNivelLog.DEBUG_0, "CrearActividadTarjeta(). atencion.AccionActividad == TipoAccionActividad.Salida. Salir");
                    return;
                }

                // Outside start/end mode every non-exit attention creates a new activity.
                // crearNuevaTarea marks it with priority -2 instead of 0.
                crearNuevaTarea = true;
            }
            SetEventoLog(TipoNivelLog.DEBUG_0, "CrearActividadTarjeta(). Iniciando creación de nueva tarea");
            PAComun.SistemaAvisos.SAEvento_CrearNuevoAviso evento = new PAComun.SistemaAvisos.SAEvento_CrearNuevoAviso();
            PAComun.SistemaAvisos.SAAviso aviso = new PAComun.SistemaAvisos.SAAviso();

            aviso.TipoAsignacion = SATipoAsignacionAviso.Asignacion_Individual;
            aviso.IDTipoAviso = 2; //Actividad
            aviso.Prioridad = crearNuevaTarea ? -2 : 0;
            // Without a known person, the origin is the terminal if there is one, else the system,
            // and the alert is addressed to all workers. With a person, the same worker actor is
            // both origin and only destination.
            if (atencion.IDPersona == null)
            {
                if (atencion.IDTerminal != null)
                {
                    aviso.Origen = new SAActorAviso_Recurso { ID = atencion.IDTerminal.Value };
                }
                else
                {
                    aviso.Origen = new SAActorAviso_Sistema();
                }
                aviso.Destinos = new List<SAActorAviso> { new SAActorAviso_TodosTrabajadores() };
            }
            else
            {
                SAActorAviso_Trabajador actor = new SAActorAviso_Trabajador { ID = atencion.IDPersona.Value };
                aviso.Origen = actor;
                aviso.Destinos = new List<SAActorAviso> { actor };
            }

            aviso.IDZona = atencion.IDHabitacion;
            aviso.FechaCreacion = atencion.FechaAtencion;

            // Groups that cannot code tasks get the default action's motive and name as text up
            // front. A known person uses the group's CodigoAccionPorDefecto. An anonymous press
            // uses the service-wide BotonVerdeCodigoAccionPorDefecto.
            if (configGrupo.PuedeCodificarTareas == false)
            {
                if (atencion.IDPersona != null)
                {
                    if (configGrupo.CodigoAccionPorDefecto != null)
                    {
                        SBA_TipoMotivoAccion tipoMotivoAccion = dc.SBA_TipoMotivoAccions.FirstOrDefault(x => x.ID == configGrupo.CodigoAccionPorDefecto.Value);
                        if (tipoMotivoAccion != null)
                        {
                            aviso.Motivo = SAMotivoCodificacion.DeBD(tipoMotivoAccion, null, true);
                            aviso.IDTipoMotivo = tipoMotivoAccion.ID;
                            aviso.Texto = tipoMotivoAccion.Nombre;
                        }
                    }
                }
                else
                {
                    if (MiConfiguracion.BotonVerdeCodigoAccionPorDefecto != null)
                    {
                        aviso.Motivo = SAMotivoCodificacion.DeBD(MiConfiguracion.BotonVerdeCodigoAccionPorDefecto.Value, dc, null, true);
                        aviso.IDTipoMotivo = MiConfiguracion.BotonVerdeCodigoAccionPorDefecto.Value;
                        aviso.Texto = aviso.Motivo.Nombre;
                    }
                }

                // Falls back to the generic activity text when no default motive was found or it
                // had an empty name.
                if (string.IsNullOrEmpty(aviso.Texto))
                {
                    aviso.Texto = global::Servicio_AlarmasResidenciales.Properties.Resources.Servicio_AlarmasResidenciales_Actividad;
                }
            }
            else
            {
                aviso.Texto = global::Servicio_AlarmasResidenciales.Properties.Resources.Servicio_AlarmasResidenciales_Actividad;
            }

            evento.Aviso = aviso;

            // The pending task is registered before the alert is created. The later lookup by
            // idAviso finds this entry only once its Aviso carries that ID.
            lock (_TareasPendientes)
            {
                TareaPendiente pendiente = new TareaPendiente();
                pendiente.Aviso = aviso;
                _TareasPendientes.Add(pendiente);
            }

            SetEventoLog(TipoNivelLog.DEBUG_0, "CrearActividadTarjeta(). Entrando en CrearNuevoAviso()");
            var idAviso = CrearNuevoAviso(evento, notificarCambiosAlRestoDelSistema: false); //Origen consola para evitar el envío a Client/App 
            SetEventoLog(TipoNivelLog.DEBUG_0, "CrearActividadTarjeta(). Fin de CrearNuevoAviso()");

            //Obtenemos el disparo de aviso de nueva tarea...
            var listaDisparos = new List<SADisparoAviso>();
            // The new alert's first firing is linked to the open presence, so the activity shows
            // under that presence. If the live alert is not found, no presence is touched.
            AvisoVivo avisoVivo = AvisoVivoDeIDAviso(idAviso);

            if (avisoVivo != null)
            {
                listaDisparos.Add(avisoVivo.Disparos.FirstOrDefault()?.Disparo);
                SAPresencia presencia = null;
                // With both a person and a terminal, the worker's own open presence on that
                // terminal is used. Otherwise an anonymous open presence in the room is searched
                // for, using the green-button type when EsPulsacionBotonAzul is true and the
                // red-button type otherwise.
                if (atencion.IDPersona != null && atencion.IDTerminal != null)
                {
                    var presenciastrabajador = _GestorPresencias.GetPresenciasAbiertasEnTerminal(atencion.IDTerminal.Value);
                    presencia = presenciastrabajador?.FirstOrDefault(x => x.IdTrabajador == atencion.IDPersona.Value);
                }
                else
                {
                    presencia = _GestorPresencias.GetPresenciaAbiertaAnonimaPorIdZona(dc, atencion.IDHabitacion, atencion.EsPulsacionBotonAzul ? BD.SBA_TipoTrabajador.EnumTipoSistema.BotonVerde : BD.SBA_TipoTrabajador.EnumTipoSistema.BotonRojo, atencion.FechaAtencion);
                }

                if (presencia != null)
                {
                    // SubmitChanges runs only when a presence was found. Without one, this step
                    // writes nothing to the database.
                    _GestorActividades.AsignarDisparosAActividad(dc, presencia.ID, listaDisparos);
                    dc.SubmitChanges();
                }
            }

            // The server is told about the new alert only after the local creation and the
            // presence link.
            EnviarEventoAServidor(this, evento);


            // In this mode a task is coded as soon as it is created. Groups that cannot code tasks
            // close it with their default action, and groups that can leave it pending.
            if (configGrupo.ModoRealizacionTareas == ConfiguracionGrupoTrabajador.TModoRealizacionTareas.CodificarTareasSinIniciarYFinalizar)
            {
                lock (_TareasPendientes)
                {
                    TareaPendiente pendiente = _TareasPendientes.FirstOrDefault(x => x.Aviso.IDAviso == idAviso);

                    // Without the registered entry there is no pending action to close, so the
                    // method exits after logging.
                    if (pendiente == null)
                    {
                        SetEventoLog(TipoNivelLog.DEBUG_0, "CrearActividadTarjeta(). RARO!!! La tarea no se encuentra!!");
                        return;
                    }

                    PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Codificacion codificacion = CodificacionDeAtencion(atencion);

                    codificacion.IDAviso = idAviso;

                    if (configGrupo.PuedeCodificarTareas == false)
                    {
                        SetEventoLog(TipoNivelLog.DEBUG_0, "CrearActividadTarjeta(). configGrupo.PuedeCodificarTareas = false");
                        SetEventoLog(TipoNivelLog.DEBUG_0, "CrearActividadTarjeta(). Entrando en EjecutarAccionFinTarea()");
                        codificacion.IDAccion = configGrupo.CodigoAccionPorDefecto;
                        EjecutarAccionFinTarea(dc, codificacion, pendiente.AccionPendiente);
                        SetEventoLog(TipoNivelLog.DEBUG_0, "CrearActividadTarjeta(). Fin de EjecutarAccionFinTarea()");
                    }
                }
            }
        }

        /// <summary>
        /// Creates an activity alert for a coding received from a DECT handset. The result tells
        /// the caller whether the coding was already applied (CodificacionAplicada), or left as an
        /// open task (TareaPendiente). OK means no activity was created at all.
        /// </summary>
        private PAComun.ServicioAlarmas.RespuestaCodificacion.ResultadoCodificacion CrearActividadDECT(PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Codificacion codificacion)
        {
            if (codificacion.IDPersona == null)
            {
                return PAComun.ServicioAlarmas.RespuestaCodificacion.ResultadoCodificacion.OK; //No se puede crear una actividad del trabajador sis no se sabe quien es el trabajador!
            }

            using (BDDataContext dc = new BDDataContext())
            {
                // Unlike the card path, the worker's configuration is read here from the person,
                // and this method opens and disposes its own data context.
                ConfiguracionGrupoTrabajador configGrupo = DarConfiguracionTrabajador(dc, codificacion.IDPersona.Value);
                if (configGrupo == null)
                {
                    return PAComun.ServicioAlarmas.RespuestaCodificacion.ResultadoCodificacion.OK;
                }

                if (configGrupo.ModoRealizacionTareas == ConfiguracionGrupoTrabajador.TModoRealizacionTareas.NoPuedeRealizarTareas)
                {
                    return PAComun.ServicioAlarmas.RespuestaCodificacion.ResultadoCodificacion.OK; //No originamos una tarea porque el usuario no la puede realizar.
                }

                PAComun.SistemaAvisos.SAEvento_CrearNuevoAviso evento = new PAComun.SistemaAvisos.SAEvento_CrearNuevoAviso(); ;
                PAComun.SistemaAvisos.SAAviso aviso = new PAComun.SistemaAvisos.SAAviso();
                // The origin is the handset resource when IDRecursoMedio is present, else the
                // worker. The only destination is always the worker. No priority is set, so the
                // alert keeps the default from SAAviso.
                SAActorAviso DECT = new SAActorAviso_Recurso();
                SAActorAviso idTrabajadorBase = new SAActorAviso_Trabajador();

                //mensajero
                if (codificacion.IDPersona != null) ((SAActorAviso_Trabajador)idTrabajadorBase).ID = codificacion.IDPersona.Value;
                else idTrabajadorBase = new SAActorAviso_Sistema();

                //recurso por donde viene
                if (codificacion.IDRecursoMedio != null) DECT.ID = codificacion.IDRecursoMedio.Value;
                else DECT = idTrabajadorBase;

                aviso.TipoAsignacion = SATipoAsignacionAviso.Asignacion_Individual;
                aviso.IDTipoAviso = 2; //Actividad

                aviso.Origen = DECT;
                aviso.IDZona = codificacion.IDHabitacion;
                aviso.FechaCreacion = codificacion.FechaCodificacion;

                aviso.Texto = global::Servicio_AlarmasResidenciales.Properties.Resources.Servicio_AlarmasResidenciales_Actividad;
                aviso.Destinos = new List<SAActorAviso> { idTrabajadorBase };

                evento.Aviso = aviso;

                // The pending entry is created outside the lock, so the same object stays
                // reachable below to finish the task.
                TareaPendiente pendiente = new TareaPendiente();
                lock (_TareasPendientes)
                {
                    pendiente.Aviso = aviso;
                    _TareasPendientes.Add(pendiente);
                }
                // The returned alert ID is not needed, because the pending entry is kept in a
                // local variable.
                CrearNuevoAviso(evento, notificarCambiosAlRestoDelSistema: false);  //Origen consola para evitar el envío a Client/App 

                EnviarEventoAServidor(this, evento);


                // In this mode the task is finished straight away with the incoming coding. Unlike
                // the card path, it is finished even when the group can code tasks, and then it
                // keeps the coding's own action.
                if (configGrupo.ModoRealizacionTareas == ConfiguracionGrupoTrabajador.TModoRealizacionTareas.CodificarTareasSinIniciarYFinalizar)
                {
                    lock (_TareasPendientes)
                    {
                        if (configGrupo.PuedeCodificarTareas == false)
                        {
                            codificacion.IDAccion = configGrupo.CodigoAccionPorDefecto;
                        }
                        EjecutarAccionFinTarea(dc, codificacion, pendiente.AccionPendiente);
                    }

                    return PAComun.ServicioAlarmas.RespuestaCodificacion.ResultadoCodificacion.CodificacionAplicada;
                }
            }

            // Reached when the mode starts and ends tasks separately, so the new activity stays
            // open.
            return PAComun.ServicioAlarmas.RespuestaCodificacion.ResultadoCodificacion.TareaPendiente;
        }
    }
}
