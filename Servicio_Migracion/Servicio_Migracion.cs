/*
 * Drives a migration service from incoming events. Timer ticks and launch events start a run when
 * one is due, no run is in progress and the service is not finishing. Finished-notice events go to
 * one of the migrator's export methods, chosen by the notice's kind. New-notice events consume a
 * matching entry from the migrator's shared table of migrated tasks and record a migration link
 * for it. Migrador's static members (ServicioMigracion, the data context and
 * TareasCuidadosMigradas) are shared state, so ServicioMigracion and the data context are set up
 * before any migrator call.
 */
using System;
using System.Collections.Generic;
using Eventos;
using PAComun.Clases.Areas.SistemaAvisos.Eventos;
using PAComun.Clases.ServicioMigracion;
using PAComun.SistemaAvisos.Eventos;
using PGNucleo;

namespace Servicio_Migracion
{
    /// <summary>
    /// Base of the newer migration services (045, 048): runs migrador (ProcesoMigracion) when the date of the next
    /// run comes or on a launch for this service; hands each finished notice from part 016 to the migrator by its
    /// kind (alarm, planned or unplanned task); records the notices made from plans when 016 tells their IDs.
    /// </summary>
    public abstract class Servicio_Migracion : PGServicio
    {
        /// <summary>
        /// May be null. Every use goes through ?. or a null check, so with no migrator a run only
        /// logs its start and end messages.
        /// </summary>
        protected global::Servicio_Migracion.Migrador migrador;

        /// <summary>
        /// Starts as DateTime.MinValue, so the first timer tick after startup runs a migration at
        /// once. It stays MinValue until a run reads a ConfiguracionServicioMigracion.
        /// </summary>
        protected DateTime _FechaSiguienteMigracion;

        /// <summary>
        /// Set only by OnFinalizar. Once it is set no new run starts, but notice events are still
        /// handled.
        /// </summary>
        protected bool _Finalizar;

        /// <summary>
        /// While this is true, a tick or launch starts no second run. Such an event is dropped, not
        /// queued.
        /// </summary>
        public bool EstaEjecutandoMigracion { get; set; }

        public override List<Type> ClasesEventoRecepcion => new List<Type> { typeof(PGEvento_Timer10s), typeof(PGEvento_LanzarMigracion), typeof(SAEvento_DisparoAvisoFinalizado), typeof(SAEvento_NuevoAvisoCreado) };

        public override bool RequiereLicencia => true;

        protected override void OnFinalizar()
        {
            _Finalizar = true;
        }

        public virtual void Migrador_EventoLog(string mensaje)
        {
            PGLog.LogInfo(mensaje);
        }

        /// <summary>The date of the run after one ending at ahora: the schedule of Servicio_MigracionBase.</summary>
        public static DateTime SiguienteMigracion(TipoUnidadTiempoMigracion unidades, int tiempo, int hora, DateTime ahora)
        {
            // Wraps the three values in a base configuration object so that both services share
            // one schedule calculation.
            return Servicio_MigracionBase.SiguienteMigracion(new ConfiguracionServicioMigracionBase { UnidadesMigracion = unidades, TiempoMigracion = tiempo, HoraMigracion = hora }, ahora);
        }

        /// <summary>One run of the migrator, told in the window; sets the next date.</summary>
        protected virtual void RealizarMigracion()
        {
            // Always creates a fresh data context and points the static ServicioMigracion at this
            // service before ProcesoMigracion uses them.
            global::Servicio_Migracion.Migrador.CrearDC();
            global::Servicio_Migracion.Migrador.ServicioMigracion = this;
            EstaEjecutandoMigracion = true;
            try
            {
                Migrador_EventoLog("*** " + Properties.Resources.Servicio_Migracion_INICIODELPROCESODEMIGRACION + " ***");
                migrador?.ProcesoMigracion();
                Migrador_EventoLog("*** " + Properties.Resources.Servicio_Migracion_PROCESODEMIGRACIONFINALIZADOCORRECTAMENTE + " ***");
            }
            catch (Exception e)
            {
                // An error is reported twice: only e.Message goes through Migrador_EventoLog, and
                // the full exception goes to PGLog.
                Migrador_EventoLog("!!! " + Properties.Resources.Servicio_Migracion_ERRORENELPROCESODEMIGRACION + ": " + e.Message);
                PGLog.LogError("Error en el proceso de migración", e);
            }
            finally
            {
                // Runs on success and on failure. A failing run therefore waits for the next
                // scheduled date instead of retrying on every 10-second tick.
                FijarSiguienteMigracion();
                EstaEjecutandoMigracion = false;
            }
        }

        private void FijarSiguienteMigracion()
        {
            // If the migrator is null or its Configuracion is of another type, the date is left
            // unchanged.
            if (migrador?.Configuracion is Clases.ServicioMigracion.ConfiguracionServicioMigracion c)
                _FechaSiguienteMigracion = SiguienteMigracion(c.UnidadesMigracion, c.TiempoMigracion, c.HoraMigracion, DateTime.Now);
        }

        protected override void OnProcesarEvento(PGEvento evento)
        {
            // A launch counts only when its IDServicioMigracion equals this service's IDServicio.
            // A launch for another service matches none of the later branches and is ignored.
            if (evento is PGEvento_Timer10s || (evento as PGEvento_LanzarMigracion)?.IDServicioMigracion == IDServicio)
            {
                // A launch skips the date check but still respects the running and finishing
                // guards.
                if (!EstaEjecutandoMigracion && !_Finalizar && (evento is PGEvento_LanzarMigracion || DateTime.Now >= _FechaSiguienteMigracion))
                    RealizarMigracion();
            }
            else if (evento is SAEvento_DisparoAvisoFinalizado finalizado && migrador != null && finalizado.Aviso != null)
            {
                global::Servicio_Migracion.Migrador.ServicioMigracion = this;
                // Unlike RealizarMigracion, this creates the data context only when there is none
                // yet, so an existing one is reused.
                if (global::Servicio_Migracion.Migrador._DC == null)
                    global::Servicio_Migracion.Migrador.CrearDC();
                // Kind 3 goes to the alarm export. Any other kind is planned if it has a
                // Programacion and unplanned if it does not.
                if (finalizado.Aviso.IDTipoAviso == 3)
                    migrador.ExportaAlarmaFinalizada(finalizado.Aviso, finalizado.DisparoAviso);
                else if (finalizado.Aviso.Programacion != null)
                    migrador.ExportarTareaProgramadaFinalizada(finalizado.Aviso, finalizado.DisparoAviso);
                else
                    migrador.ExportarTareaNoProgramadaFinalizada(finalizado.Aviso, finalizado.DisparoAviso);
            }
            else if (evento is SAEvento_NuevoAvisoCreado creado && creado.Aviso?.GuidAviso != null && creado.Aviso.IDAviso != null)
            {
                global::Servicio_Migracion.Migrador.TareaCuidadoMigrada tarea;
                // The lookup, removal and recording all happen under one lock on the shared table,
                // so each GUID's entry is consumed at most once. A later event with the same GUID
                // finds nothing and returns.
                lock (global::Servicio_Migracion.Migrador.TareasCuidadosMigradas)
                {
                    if (!global::Servicio_Migracion.Migrador.TareasCuidadosMigradas.TryGetValue(creado.Aviso.GuidAviso, out tarea))
                        return;
                    global::Servicio_Migracion.Migrador.TareasCuidadosMigradas.Remove(creado.Aviso.GuidAviso);
                    // Links the migrated object's ID to the new notice's ID under the plan
                    // object's migration table name.
                    global::Servicio_Migracion.Migrador.NuevoRegistroMigracion(tarea.IDObjetoAMigrar, creado.Aviso.IDAviso.Value, global::Servicio_Migracion.Migrador.ObjetoMigrablePlan.NombreTablaMigracion);
                }
            }
        }
    }
}
