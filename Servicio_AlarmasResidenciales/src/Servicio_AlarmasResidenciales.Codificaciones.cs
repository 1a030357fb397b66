/*
 * Matches incoming codifications against the in-memory list `_AlarmasPendientes`, and also
 * re-fires alarms. A zone counts together with its child zones, which are read from the database.
 * A match needs the right pending action type and must fall inside a configurable minute window
 * around the effective date; the most recent match wins. `EjecutarCodificacion` tries, in order:
 * alarms waiting for Codificar, then alarms waiting for Atender or Aceptar, then pending tasks,
 * and finally creating an activity. `RedispararAlarma` records a re-fire row and simulates the end
 * of the current trigger. It then clears the stored and in-memory actions, puts the alarm back in
 * the pending list and fires it again. Several methods use `_AlarmasPendientes` as the lock
 * object, also when they touch `_CodificacionesPendientes`.
 */
using PAComun;
using PAComun.Clases;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.ConfiguracionServicio;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos;
using PAComun.Clases.Areas.SistemaAvisos.Eventos;
using PAComun.ServicioAlarmas;
using static PAComun.ServicioAlarmas.RespuestaCodificacion;
using PAComun.SistemaAvisos;
using Servicio_AlarmasResidenciales.Clases;
using System;
using System.Linq;

namespace Servicio_AlarmasResidenciales
{
    public partial class Servicio_AlarmasResidenciales : PGNucleo.PGServicio
    {
        /// <summary>
        /// Redispara una alarma
        /// </summary>
        /// <param name="dc"></param>
        /// <param name="alarmaPendienteRedis"></param>
        /// <param name="eventoAlarma"></param>
        private void RedispararAlarma(BD.BDDataContext dc, AlarmaPendiente alarmaPendienteRedis, CrearAlarma eventoAlarma)
        {
            // Enviar a clientes el resultado
            var eventoCreado = CrearEventoAlarmaCreada(alarmaPendienteRedis, true, eventoAlarma.GUID);
            // The creation event is sent before any database work, and `dc` is only committed at
            // the end of the method.
            EnviarEventoAServidor(this, eventoCreado);

            // Añadir redisparo
            var redisparo = new BD.SBA_RedisparoAlarma();
            // The re-fire row is keyed by the trigger ID and dated with the incoming aviso's
            // creation date. The in-memory `FechasRedisparo` entry just above uses `DateTime.Now`
            // instead.
            redisparo.IDAlarma = alarmaPendienteRedis.DisparoAviso.IDDisparoAviso;
            redisparo.Fecha = eventoAlarma.Aviso.FechaCreacion;
            dc.SBA_RedisparoAlarmas.InsertOnSubmit(redisparo);

            // Volver a copiar la fecha de redisparo en el pendiente (por si se redispara de forma sucesiva)
            alarmaPendienteRedis.Aviso.FechasRedisparo.Add(DateTime.Now);
            alarmaPendienteRedis.UltimoDisparo = DateTime.Now;
            // Flags from the new trigger replace the old ones, so the re-fired alarm follows the
            // latest request.
            alarmaPendienteRedis.EjecutarAcciones = eventoAlarma.EjecutarAcciones;
            alarmaPendienteRedis.SinAudio = eventoAlarma.SinAudio;
            alarmaPendienteRedis.LineaOrigen = eventoAlarma.LineaOrigen;

            // Simular como si el disparo ya estuviera finalizado y avisar de ello a posibles redis
            var eAvisoFinalizado = new PAComun.Clases.Areas.SistemaAvisos.Eventos.SAEvento_DisparoAvisoFinalizado();
            // The finalization event is sent out through `EnviarEvento` and also run locally, so
            // local and remote handlers both see the old trigger as finished.
            eAvisoFinalizado.Aviso = alarmaPendienteRedis.Aviso;
            eAvisoFinalizado.DisparoAviso = alarmaPendienteRedis.DisparoAviso;
            eAvisoFinalizado.Destinos = ObtenerPGDestinos(alarmaPendienteRedis.Aviso.Destinos);
            EnviarEvento(eAvisoFinalizado, null);
            EjecutarEvento_DisparoAvisoFinalizado(eAvisoFinalizado);

            // eliminar Acción Pendiente
            var accionPendiente = dc.SBA_AccionPendientes.Where(x => x.IDDisparoAviso == eAvisoFinalizado.DisparoAviso.IDDisparoAviso).ToList();
            // The deletions are only queued on `dc`; they run at `SubmitChanges` together with the
            // inserted re-fire row.
            if (accionPendiente.Count > 0)
            {
                dc.SBA_AccionPendientes.DeleteAllOnSubmit(accionPendiente);
            }
            // With `AccionPendiente` null, every lookup in this file that requires a non-null
            // pending action skips this alarm.
            alarmaPendienteRedis.AccionPendiente = null;

            // eliminar Acción Realizada
            var accionRealizada = dc.SBA_AccionRealizadas.Where(x => x.IDDisparoAviso == eAvisoFinalizado.DisparoAviso.IDDisparoAviso).ToList();
            if (accionRealizada.Count > 0)
            {
                dc.SBA_AccionRealizadas.DeleteAllOnSubmit(accionRealizada);
            }
            alarmaPendienteRedis.UltimaAccionRealizada = null;

            // Añadir el pendiente  
            _AlarmasPendientes.Add(alarmaPendienteRedis);

            // Volver a disparar la alarma
            DispararAviso(eAvisoFinalizado.DisparoAviso, dc);

            // This single commit writes the re-fire row, the deletions and any changes the calls
            // above queued on `dc`.
            dc.SubmitChanges();
        }

        /// <summary>
        /// Returns the aviso of the newest pending alarm with the same zone and origin whose
        /// effective date is at most `minutos` minutes before `fechaAlarma`, or null if there is
        /// none. There is no lower bound, so later dates also pass. Example with minutos 5 and
        /// fechaAlarma 10:00: 09:57 gives 3 and matches, 09:50 gives 10 and fails, 10:02 gives -2
        /// and matches.
        /// </summary>
        internal SAAviso ExisteYaAlarma(int IDZona, SAActorAviso origen, DateTime fechaAlarma, int minutos)
        {
            var ap = _AlarmasPendientes
                .Where(x => x.Aviso.IDZona == IDZona &&
                            x.Aviso.Origen == origen &&
                            (fechaAlarma - FechaEfectiva(x)).TotalMinutes <= minutos)
                .OrderByDescending(x => FechaEfectiva(x)).FirstOrDefault();

            return ap?.Aviso;
        }

        /// <summary>
        /// Same search as `ExisteYaAlarma`, but ignores the origin, so any source in the zone
        /// counts.
        /// </summary>
        internal SAAviso UltimaAlarma(int IDZona, DateTime fechaAlarma, int minutos)
        {
            var ap = _AlarmasPendientes
                .Where(x => x.Aviso.IDZona == IDZona &&
                            (fechaAlarma - FechaEfectiva(x)).TotalMinutes <= minutos)
                .OrderByDescending(x => FechaEfectiva(x)).FirstOrDefault();

            return ap?.Aviso;
        }

        /// <summary>
        /// Looks the alarm up by IDAviso and casts the stored action type ID to the enum. It
        /// returns null when the alarm is not pending or has no pending action.
        /// </summary>
        internal SATipoAccionAlarma? AccionPendienteAlarma(SAAviso aviso)
        {
            var alarmaPendiente = _AlarmasPendientes.FirstOrDefault(x => x.Aviso.IDAviso == aviso.IDAviso);

            if (alarmaPendiente == null)
                return null;

            if (alarmaPendiente.AccionPendiente == null)
                return null;

            return (SATipoAccionAlarma)alarmaPendiente.AccionPendiente.IDTipoAccion;
        }

        /// <summary>
        /// `IDAviso.Value` throws InvalidOperationException when the aviso has no ID. The delete
        /// event goes to the server first and is then run locally.
        /// </summary>
        internal void EliminarAlarma(SAAviso aviso)
        {
            // Eliminar por el lado del servidor
            var eventoEliminar = new PAComun.SistemaAvisos.SAEvento_EliminarAviso
            {
                IDAviso = aviso.IDAviso.Value
            };
            EnviarEventoAServidor(this, eventoEliminar);
            EjecutarEvento_EliminarAviso(eventoEliminar);
        }

        internal bool HayCodificacionPendiente(int IDZona, int? idPersona, DateTime fecha)
        {
            return DarCodificacionPendiente(IDZona, idPersona, fecha) != null;
        }

        /// <summary>
        /// Finds the newest pending alarm waiting for Codificar or Atender in the zone or any child
        /// zone, not being processed, and addressed to `idPersona` according to `EsDestino`. The
        /// window is an absolute difference, so it reaches both before and after `fecha`, and it is
        /// strict. With MinutosAsociacionCodificacion 10 and fecha 10:00, 10:08 matches and 09:50
        /// does not. A value of 0 turns the window off.
        /// </summary>
        private AlarmaPendiente DarCodificacionPendiente(int IDZona, int? idPersona, DateTime fecha)
        {
            var dc = new BD.BDDataContext();
            // primero coger las zonas hijas, para comprobar desde ellas
            var zonashijas = dc.PLA_LeerZonasHijas(IDZona)
                        .Select(x => x.IDZona).ToList();
            // The requested zone is added to its children, so an alarm in the zone itself also
            // matches.
            zonashijas.Add(IDZona);
            // obtener destinos Personas
            var listaGruposAlarmas = DarListaGruposAlarmas(dc);

            // The database reads happen before the lock, so the lock only covers the in-memory
            // filter.
            lock (_AlarmasPendientes)
            {
                return _AlarmasPendientes.Where(x =>
                        x.AccionPendiente != null &&
                        (x.AccionPendiente.IDTipoAccion == (int)SATipoAccionAlarma.Codificar || x.AccionPendiente.IDTipoAccion == (int)SATipoAccionAlarma.Atender) &&
                        zonashijas.Contains(x.Aviso.IDZona) &&
                        (MiConfiguracion.MinutosAsociacionCodificacion == 0 /*Para casos en los que no caducan las actividades*/ || Math.Abs((fecha - FechaEfectiva(x)).TotalMinutes) < MiConfiguracion.MinutosAsociacionCodificacion) &&
                        !x.Procesando &&
                        EsDestino(x.Aviso.Destinos, idPersona, listaGruposAlarmas)
                    ).OrderByDescending(x => FechaEfectiva(x)).FirstOrDefault();
            }
        }

        /// <summary>
        /// Same as `DarCodificacionPendiente` but looks for Aceptar or Atender and uses
        /// MinutosAsociacionAtencion. It does not exclude alarms that are already being processed.
        /// </summary>
        private AlarmaPendiente DarAceptacionPendiente(int IDZona, int? idPersona, DateTime fecha)
        {
            var dc = new BD.BDDataContext();
            // primero coger las zonas hijas, para comprobar desde ellas
            var zonashijas = dc.PLA_LeerZonasHijas(IDZona)
                        .Select(x => x.IDZona).ToList();
            zonashijas.Add(IDZona);
            // obtener destinos Personas
            var listaGruposAlarmas = DarListaGruposAlarmas(dc);

            lock (_AlarmasPendientes)
            {
                return _AlarmasPendientes.Where(x =>
                    x.AccionPendiente != null &&
                    (x.AccionPendiente.IDTipoAccion == (int)SATipoAccionAlarma.Aceptar || x.AccionPendiente.IDTipoAccion == (int)SATipoAccionAlarma.Atender) &&
                    zonashijas.Contains(x.Aviso.IDZona) &&
                    (MiConfiguracion.MinutosAsociacionAtencion == 0 /*Para casos en los que no caducan las actividades*/ || Math.Abs((fecha - FechaEfectiva(x)).TotalMinutes) < MiConfiguracion.MinutosAsociacionAtencion) &&
                    EsDestino(x.Aviso.Destinos, idPersona, listaGruposAlarmas)
                ).OrderByDescending(x => FechaEfectiva(x)).FirstOrDefault();
            }
        }

        internal bool HayAceptacionPendiente(int IDZona, int? idPersona, DateTime fecha)
        {
            return DarAceptacionPendiente(IDZona, idPersona, fecha) != null;
        }

        /// <summary>
        /// Matches on the pending action's own `Destinos` for a worker with this ID, not on the
        /// aviso's recipients. There is no zone or time filter here.
        /// </summary>
        internal bool HayCodificacionPendientePersona(int IDPersonal)
        {
            lock (_AlarmasPendientes)
            {
                // AccionPendiente is checked for null first, like the other lookups.
                return _AlarmasPendientes.Where(x =>
                            x.AccionPendiente != null &&
                            (x.AccionPendiente.IDTipoAccion == (int)SATipoAccionAlarma.Codificar ||
                                x.AccionPendiente.IDTipoAccion == (int)SATipoAccionAlarma.Atender) &&
                            x.AccionPendiente.Destinos.Count(w => w.IDTipoActor == (int)SATipoActor.Trabajador && w.ID == IDPersonal) > 0 &&
                            !x.Procesando).FirstOrDefault() != null;
            }
        }

        /// <summary>
        /// Returns OK, FinTarea or SinPermisos, or the result of `CrearActividadDECT`. When an
        /// alarm is handled, the handled aviso ID is written into `IDAvisoCodificado`.
        /// </summary>
        internal ResultadoCodificacion EjecutarCodificacion(PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Codificacion codificacion, ref int? IDAvisoCodificado)
        {
            using (var dc = new BD.BDDataContext())
            {
                // primero coger las zonas hijas, para comprobar desde ellas
                var zonashijas = dc.PLA_LeerZonasHijas(codificacion.IDHabitacion)
                            .Select(x => x.IDZona).ToList();
                zonashijas.Add(codificacion.IDHabitacion);

                // Buscar si existe la Alarma pendiente de codificación, en caso de no encontrarla, buscar en atención
                AlarmaPendiente alarmaPendiente;
                lock (_AlarmasPendientes)
                {
                    // Without an explicit aviso, the alarm is found by zone and time window; with
                    // one, only the ID and the Codificar state matter.
                    if (codificacion.IDAviso == null)
                    {
                        alarmaPendiente = _AlarmasPendientes.Where(x =>
                                x.AccionPendiente != null &&
                                x.AccionPendiente.IDTipoAccion == (int)SATipoAccionAlarma.Codificar &&
                                zonashijas.Contains(x.Aviso.IDZona) &&
                                (MiConfiguracion.MinutosAsociacionCodificacion == 0 /*Para casos en los que no caducan las actividades*/ || Math.Abs((codificacion.FechaCodificacion - FechaEfectiva(x)).TotalMinutes) < MiConfiguracion.MinutosAsociacionCodificacion)
                                && !x.Procesando
                            ).OrderByDescending(x => FechaEfectiva(x)).FirstOrDefault();
                    }
                    else
                    {
                        // No caduca, reconoce que es un falso positivo y la ha cogido con antecedencia
                        alarmaPendiente = _AlarmasPendientes.Where(x =>
                                    x.Aviso.IDAviso == codificacion.IDAviso &&
                                    x.AccionPendiente != null &&
                                    !x.Procesando &&
                                    x.AccionPendiente.IDTipoAccion == (int)SATipoAccionAlarma.Codificar
                                ).FirstOrDefault();
                    }
                }

                // If the person fails `PuedeAtenderAlarmas`, the found alarm is left untouched and
                // control falls through to the Atender lookup.
                if (alarmaPendiente != null && PuedeAtenderAlarmas(dc, codificacion.IDPersona))
                {
                    alarmaPendiente.Escuchada = true;
                    // `Procesando` makes every lookup here that filters on `!Procesando` skip this
                    // alarm from now on.
                    alarmaPendiente.Procesando = true;
                    IDAvisoCodificado = alarmaPendiente.Aviso.IDAviso;
                    EjecutarAccionCodificacion(codificacion, alarmaPendiente.AccionPendiente);

                    return ResultadoCodificacion.OK;
                }

                lock (_AlarmasPendientes)
                {
                    // The zone-based path only accepts Atender, but it still uses the codification
                    // window, not the attention one. Aceptar can only be reached by explicit aviso
                    // ID.
                    if (codificacion.IDAviso == null)
                    {
                        alarmaPendiente = _AlarmasPendientes.Where(x =>
                                    x.AccionPendiente != null &&
                                    x.AccionPendiente.IDTipoAccion == (int)SATipoAccionAlarma.Atender &&
                                    zonashijas.Contains(x.Aviso.IDZona) &&
                                    (MiConfiguracion.MinutosAsociacionCodificacion == 0 /*Para casos en los que no caducan las actividades*/ || Math.Abs((codificacion.FechaCodificacion - FechaEfectiva(x)).TotalMinutes) < MiConfiguracion.MinutosAsociacionCodificacion) &&
                                    !x.Procesando
                                ).OrderByDescending(x => FechaEfectiva(x)).FirstOrDefault();
                    }
                    else
                    {
                        // This lookup checks AccionPendiente for null and skips an alarm that is
                        // already being processed.
                        alarmaPendiente = _AlarmasPendientes.Where(x =>
                                    x.Aviso.IDAviso == codificacion.IDAviso &&
                                    x.AccionPendiente != null &&
                                    !x.Procesando &&
                                    ((x.AccionPendiente.IDTipoAccion == (int)SATipoAccionAlarma.Atender || x.AccionPendiente.IDTipoAccion == (int)SATipoAccionAlarma.Aceptar))
                                ).FirstOrDefault();
                    }
                }

                if (alarmaPendiente != null && PuedeAtenderAlarmas(dc, codificacion.IDPersona))
                {
                    alarmaPendiente.Escuchada = true;
                    alarmaPendiente.Procesando = true;
                    IDAvisoCodificado = alarmaPendiente.Aviso.IDAviso;
                    // Writing the ID back into `codificacion` makes the acceptance, attention and
                    // codification steps below all refer to the same aviso.
                    codificacion.IDAviso = IDAvisoCodificado;

                    var atencion = new PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion();
                    atencion.IDAviso = codificacion.IDAviso;
                    atencion.IDHabitacion = codificacion.IDHabitacion;
                    atencion.IDPersona = codificacion.IDPersona;
                    atencion.IDRecursoMedio = codificacion.IDRecursoMedio;
                    atencion.PuedeSerActividad = false;
                    atencion.AtenderTodo = false;
                    atencion.EncolarSiNoPendientes = false;
                    atencion.FechaAtencion = codificacion.FechaCodificacion;
                    atencion.FechaRecepcion = codificacion.FechaCodificacion;
                    atencion.SinRango = false;
                    // A codification without a person produces an attention marked as not
                    // identifying anyone.
                    if (codificacion.IDPersona == null)
                    {
                        atencion.NoIdentifica = true;
                    }

                    // Aceptar alarms are first accepted and then attended on the same pending
                    // action object; Atender alarms are only attended.
                    if (alarmaPendiente.AccionPendiente.IDTipoAccion == (int)SATipoAccionAlarma.Aceptar)
                    {
                        // Realizar aceptación
                        var aceptacion = new PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Aceptacion();
                        aceptacion.IDAviso = codificacion.IDAviso;
                        aceptacion.IDHabitacion = codificacion.IDHabitacion;
                        aceptacion.IDPersona = codificacion.IDPersona;
                        aceptacion.IDRecursoMedio = codificacion.IDRecursoMedio;
                        aceptacion.EncolarSiNoPendientes = false;
                        aceptacion.FechaAceptacion = codificacion.FechaCodificacion;
                        aceptacion.FechaRecepcion = codificacion.FechaCodificacion;
                        aceptacion.SinRango = false;

                        EjecutarAccionAceptar(aceptacion, alarmaPendiente.AccionPendiente);

                        // Realizar atención
                        EjecutarAccionAtencion(dc, atencion, alarmaPendiente.AccionPendiente, alarmaPendiente);
                    }
                    else
                    {
                        // Realizar atención
                        EjecutarAccionAtencion(dc, atencion, alarmaPendiente.AccionPendiente, alarmaPendiente);
                    }

                    // The codification action runs last, after the attention.
                    EjecutarAccionCodificacion(codificacion, alarmaPendiente.AccionPendiente);

                    return ResultadoCodificacion.OK;
                }

                // sólo si no tiene solo Alarmas
                if (!codificacion.SoloAlarmas)
                {
                    TareaPendiente tareaPendiente;
                    // Tasks with a null `AccionPendiente` give null here and never equal the
                    // non-null ID.
                    if (codificacion.IDAviso != null)
                    {
                        tareaPendiente = _TareasPendientes.FirstOrDefault(x => x.AccionPendiente?.DisparoAviso.IDDisparoAviso == codificacion.IDAviso);
                    }
                    else
                    {
                        // Without an aviso ID, a task waiting for Realizar is looked up by room,
                        // date and person.
                        tareaPendiente = DarTareaPendiente(codificacion.IDHabitacion, codificacion.FechaCodificacion, codificacion.IDPersona, (int)SATipoAccionAlarma.Realizar);
                    }

                    if (tareaPendiente != null)
                    {
                        if (codificacion.IDAviso == null)
                        {
                            // Task permissions are only checked on the zone-based path. Without
                            // them, `IDAccion` is replaced by the person's default task code, or
                            // SinPermisos is returned if there is none.
                            if (!PuedeCodificarTareas(dc, codificacion.IDPersona))
                            {
                                // Feo, se inventa la codificación
                                var codDefecto = CodigoTareaDefecto(dc, codificacion.IDPersona);
                                if (codDefecto != null)
                                    codificacion.IDAccion = codDefecto.Value;
                                else
                                    return ResultadoCodificacion.SinPermisos;
                            }
                        }

                        EjecutarAccionFinTarea(dc, codificacion, tareaPendiente.AccionPendiente);
                        return ResultadoCodificacion.FinTarea;
                    }
                    else
                    {
                        // With no matching task, a new activity is created only if the person may
                        // create tasks.
                        if (PuedeCrearTarea(dc, codificacion.IDPersona))
                        {
                            // Crear una actividad del tipo DeclaracionExternaCorrectoIncorrecto
                            return CrearActividadDECT(codificacion);
                        }
                        else
                        {
                            return ResultadoCodificacion.SinPermisos;
                        }
                    }
                }
                // Reached when `SoloAlarmas` is set and no alarm was handled, so it also covers
                // the case where nothing matched.
                return ResultadoCodificacion.SinPermisos;
            }
        }

        /// <summary>
        /// Adds the codification to the queue and serializes it under the same lock used for the
        /// pending alarms.
        /// </summary>
        internal void EncolarCodificacion(PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Codificacion codificacion)
        {
            lock (_AlarmasPendientes)
            {
                _CodificacionesPendientes.Add(codificacion);
                SerializarPendientes();
            }
        }

        /// <summary>
        /// Builds a realized action from the pending action's ID, trigger and type, plus the
        /// attention's medium and date. It runs the action locally and then reports it to the
        /// server.
        /// </summary>
        private void EjecutarAccionAtencion(BD.BDDataContext dc, PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion atencion, SAAccion_Pendiente accion, AlarmaPendiente alarmaPendiente)
        {
            // Ejecutar la acción
            var eventoRealizarAccion = new PAComun.SistemaAvisos.SAEvento_RealizarAccion();
            eventoRealizarAccion.AccionRealizada = new PAComun.SistemaAvisos.SAAccion_Realizada();
            eventoRealizarAccion.AccionRealizada.IDAccionPendiente = accion.IDAccionPendiente;
            eventoRealizarAccion.AccionRealizada.DisparoAviso = accion.DisparoAviso;
            eventoRealizarAccion.AccionRealizada.IDTipoAccion = accion.IDTipoAccion;
            eventoRealizarAccion.AccionRealizada.IDRecursoMedio = atencion.IDRecursoMedio;
            eventoRealizarAccion.AccionRealizada.Fecha = atencion.FechaAtencion;
            // Without a person, the system itself is recorded as the one who performed the action;
            // otherwise it is the worker with that ID.
            if (atencion.IDPersona == null)
            {
                eventoRealizarAccion.AccionRealizada.Realizador = new PAComun.SistemaAvisos.SAActorAviso_Sistema();
            }
            else
            {
                eventoRealizarAccion.AccionRealizada.Realizador = new PAComun.SistemaAvisos.SAActorAviso_Trabajador
                {
                    ID = atencion.IDPersona.Value
                };
            }

            // Realizar Acción
            EjecutarEvento_RealizarAccion(eventoRealizarAccion, false);
            // Informar en servidor
            EnviarEventoAServidor(this, eventoRealizarAccion);

            // A presence is only linked when there is no alarm GUID, the action is Atender, the
            // alarm has no presence yet and a terminal is known. Any failing check just returns
            // after the action has already been sent.
            if (atencion.GuidAlarma != null)
                return;

            if (accion.IDTipoAccion != (int)SATipoAccionAlarma.Atender)
                return;


            if (alarmaPendiente.IDPresencia != null)
                return;

            // The ID returned by `AsociarPresenciaAAtencion` is stored on the pending alarm, so a
            // later attention of the same alarm skips this step.
            if (atencion.IDTerminal == null)
                return;

            // Crear la presencia si no lo está ya.
            alarmaPendiente.IDPresencia = AsociarPresenciaAAtencion(dc, atencion);
        }
    }
}
