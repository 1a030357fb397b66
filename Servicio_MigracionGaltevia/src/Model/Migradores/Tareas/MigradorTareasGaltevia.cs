/*
 * Turns tasks read from the remote web service into action types, their field and slot parameters,
 * and one scheduled alert plan per assignment, slot and periodic schedule, and ends the alerts of
 * plans that no longer apply. Data comes from GetFullData, or from GetChangedData for triggered
 * tasks and assignments, and is then turned into migrable objects by ProcessData. Plan rows in the
 * migration table are shared state: SetMigradoFalseForTarea clears their Migrado flag before new
 * plans are built, and IDQualetoAEliminar with EliminarObjeto ends those still unflagged. Every
 * read or write of those rows is done under a lock on Migrador.TareasCuidadosMigradas.
 */
#nullable disable
using BD;
using PAComun;
using SistemaAvisos = PAComun.SistemaAvisos;
using PAComun.Clases.Areas.SistemaAvisos.Clases.SAProgramacionAviso;
using PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion;
using Servicio_Migracion;
using static Servicio_Migracion.Migrador;
using Servicio_MigracionGaltevia.Model.ObjetosMigrables.Tareas;
using Servicio_MigracionGaltevia.Model.ObjetosGaltevia;
using Servicio_MigracionGaltevia.Model.ObjetosGaltevia.Tareas;
using Servicio_MigracionGaltevia.Model.Webservice;
using Servicio_MigracionGaltevia.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Servicio_MigracionGaltevia.Model.Migradores.Tareas
{
    /// <summary>
    /// Fetches each task together with its fields, slots and user assignments, and migrates them as
    /// one TareaCompletaGaltevia.
    /// </summary>
    public class MigradorTareasGaltevia : Migradores.MigradorGalteviaBase.MigradorGalteviaBase<TareaCompletaGaltevia>
    {
        /// <summary>
        /// Both arguments are passed straight to the base class; this constructor sets nothing
        /// itself.
        /// </summary>
        public MigradorTareasGaltevia(GalteviaApiManager galteviaApiManager, Action<string> LogMethod) : base(galteviaApiManager, LogMethod) { }


        /// <summary>
        /// Assignment trigger records; while this stays null, GetChangedData only handles task
        /// triggers.
        /// </summary>
        private List<TriggerData> userTasksChangedData = null;
        /// <summary>
        /// Returns the same instance so it can be chained after construction; calling it again
        /// replaces the earlier list.
        /// </summary>
        public virtual MigradorTareasGaltevia WithUserTasksData(List<TriggerData> triggerData)
        {
            userTasksChangedData = triggerData;
            return this;
        }
        /// <summary>
        /// Used as the endpoint name for task requests, both the single task fetch by id and the
        /// full list.
        /// </summary>
        public override string WebserviceExtension => "tareas";
        public override string MigrationLogDataString => "tareas";
        protected override bool EsMigradorTrabajadores => false;
        protected override bool EsMigradorClientes => false;
        /// <summary>
        /// Only the plans flag is true, which matches this migrator producing ObjetoMigrablePlan
        /// items besides action types.
        /// </summary>
        protected override bool EsMigradorPlanes => true;

        /// <summary>
        /// Plan rows still marked as not migrated after the run are the ones whose alerts get
        /// ended; SetMigradoFalseForTarea sets that flag before each task's plans are rebuilt.
        /// </summary>
        protected override List<int> IDQualetoAEliminar => Migrador._DC.MIG_Migracions.
                                                  Where(x => !x.Migrado &&
                                                        x.Tabla == ObjetoMigrablePlan.NombreTablaMigracion &&
                                                        x.Objeto.ToString().StartsWith("plan--" ?? ""))
                                                  .Select(x => x.ID).ToList();
        /// <summary>
        /// Ends the alert of one plan row chosen by its migration row ID, sending a finish event
        /// with that row's IDQualeto as the alert id.
        /// </summary>
        protected override void EliminarObjeto(int id)
        {
            // Creates the shared data context if it does not exist yet, before the query below
            // uses it.
            if (Migrador._DC == null)
                Migrador.CrearDC();
            // The same shared object is locked by every method that reads or writes plan rows, so
            // these lookups and the SubmitChanges in SetMigradoFalseForTarea do not interleave.
            lock (Migrador.TareasCuidadosMigradas)
            {
                // The row is looked up again with the Migrado check, so a row that was marked
                // migrated after the list of ids was built is skipped and its alert kept.
                var migracion = Migrador._DC.MIG_Migracions.FirstOrDefault(x => !x.Migrado && x.Tabla == ObjetoMigrablePlan.NombreTablaMigracion && x.ID == id);
                // An unknown id, or one that is migrated again, sends no event.
                if (migracion != null)
                {
                    SistemaAvisos.SAEvento_FinalizarAviso eventoFinalizarAviso = new SistemaAvisos.SAEvento_FinalizarAviso()
                    {
                        IDAviso = migracion.IDQualeto
                    };
                    // The event goes through the migration service's server; no local row is
                    // changed here, so the row keeps its unmigrated state.
                    Migrador.ServicioMigracion.Servidor.EnviarEvento(Migrador.ServicioMigracion, eventoFinalizarAviso);
                }
            }
        }
        /// <summary>
        /// Ends the alerts of every plan built for one user assignment, over all of its slots and
        /// schedules.
        /// </summary>
        private void EliminarUserTask(int idAfectado)
        {
            // Matching uses the end of the plan key "plan--...--usuariotarea--{id}", and every
            // matching plan is ended.
            string sufijo = string.Format("--usuariotarea--{0}", idAfectado);
            FinalizarPlanes(plan => plan.Objeto.EndsWith(sufijo));
        }
        /// <summary>
        /// Ends the alerts of every plan built for one task. For task 5 the prefix is
        /// "plan--tarea--5--", which matches keys like
        /// "plan--tarea--5--Name--franja--0--usuariotarea--9"; the trailing separator keeps task 50
        /// from matching.
        /// </summary>
        private void EliminarTarea(int idTarea)
        {
            string prefijo = string.Format("plan--tarea--{0}--", idTarea);
            FinalizarPlanes(plan => plan.Objeto.StartsWith(prefijo));
        }
        /// <summary>
        /// The filter is taken as an expression so it can be composed into the database query
        /// instead of being run in memory.
        /// </summary>
        private void FinalizarPlanes(System.Linq.Expressions.Expression<Func<MIG_Migracion, bool>> clave)
        {
            lock (Migrador.TareasCuidadosMigradas)
            {
                // Rows are selected only by table and key, without looking at Migrado, so alerts
                // of rows just migrated are also ended.
                var migraciones = Migrador._DC.MIG_Migracions.Where(plan => plan.Tabla == ObjetoMigrablePlan.NombreTablaMigracion).Where(clave).ToList();
                foreach (var migracion in migraciones)
                {
                    SistemaAvisos.SAEvento_FinalizarAviso eventoFinalizarAviso = new SistemaAvisos.SAEvento_FinalizarAviso()
                    {
                        IDAviso = migracion.IDQualeto
                    };
                    Migrador.ServicioMigracion.Servidor.EnviarEvento(Migrador.ServicioMigracion, eventoFinalizarAviso);
                }
            }
        }
        /// <summary>
        /// Builds the tasks to migrate from the task triggers first and then from the assignment
        /// triggers, ending alerts for anything that is gone or expired.
        /// </summary>
        protected override async Task<List<TareaCompletaGaltevia>> GetChangedData()
        {
            List<TareaCompletaGaltevia> tareasCompletas = new List<TareaCompletaGaltevia>();
            // With no task triggers this part is skipped and only assignment triggers, if any, are
            // handled.
            if (triggerData.Any())
            {
                foreach (var item in triggerData)
                {
                    // Each trigger costs one request for the task and, if it is found, three more
                    // for its fields, slots and assignments. Two triggers for the same task fetch
                    // and add it twice.
                    var currentTask = (await galteviaApiManager.GetDataAsType<TareaGaltevia>(WebserviceExtension, new Dictionary<string, string>()
                        {
                            {"id", item.IdAfectado.ToString() }
                        }).ConfigureAwait(false))
                        .FirstOrDefault();
                    // A missing task, meaning an empty result from the service, goes to the else
                    // branch.
                    if (currentTask != null)
                    {
                        var currentCampos = await galteviaApiManager.GetDataAsType<TareaGalteviaCampos>("tareas_campos", new Dictionary<string, string>()
                        {
                            {"tarea", currentTask.ID.ToString()}
                        }).ConfigureAwait(false);

                        var currentFranjas = await galteviaApiManager.GetDataAsType<TareaGalteviaFranja>("tareas_franjas", new Dictionary<string, string>()
                        {
                            {"tarea", currentTask.ID.ToString()}
                        }).ConfigureAwait(false);

                        var currentAsignadas = await galteviaApiManager.GetDataAsType<TareaAsignadaGaltevia>("usuarios_tareas", new Dictionary<string, string>()
                        {
                            {"tarea", currentTask.ID.ToString()}
                        }).ConfigureAwait(false);

                        // The task is added with all of its assignments, not only the one that was
                        // changed.
                        tareasCompletas.Add(new TareaCompletaGaltevia(currentTask, currentCampos, currentFranjas, currentAsignadas));
                    }
                    else
                    {

                        // The task was not found, so the id from the trigger is used to end every
                        // plan whose key belongs to that task.
                        EliminarTarea(item.IdAfectado);
                    }
                }
            }
            // Runs after the task triggers, so the duplicate check below sees tasks fetched for
            // them as well as tasks added by earlier assignment triggers in this loop.
            if (userTasksChangedData != null && userTasksChangedData.Any())
            {
                foreach (var item in userTasksChangedData)
                {
                    // The assignment is fetched by its own id, and FirstOrDefault takes the first
                    // match.
                    var changedUserTaskList = await galteviaApiManager.GetDataAsType<TareaAsignadaGaltevia>("usuarios_tareas", new Dictionary<string, string>()
                        {
                            {"id", item.IdAfectado.ToString() }
                        }).ConfigureAwait(false);
                    // When the assignment exists, is not expired and its task is already in the
                    // list, neither branch below runs and the trigger does nothing, because that
                    // task is rebuilt with all its assignments anyway.
                    var changedUserTask = changedUserTaskList.FirstOrDefault();
                    // A user assignment is rebuilt only when its task was not already fetched in
                    // this call and it has no end date or one still in the future; otherwise its
                    // work is already covered or it is ended below.
                    if (changedUserTask != null && !tareasCompletas.Any(x => x.Motivo.ID == changedUserTask.IdTarea) && (changedUserTask.FechaFin == null || changedUserTask.FechaFin > DateTime.Now))
                    {
                        // The task of the assignment is fetched, not the task id from the trigger,
                        // since this trigger carries an assignment id.
                        var currentTask = (await galteviaApiManager.GetDataAsType<TareaGaltevia>(WebserviceExtension, new Dictionary<string, string>()
                        {
                            {"id", changedUserTask.IdTarea.ToString() }
                        }).ConfigureAwait(false))
                        .FirstOrDefault();
                        if (currentTask != null)
                        {
                            var currentCampos = await galteviaApiManager.GetDataAsType<TareaGalteviaCampos>("tareas_campos", new Dictionary<string, string>()
                            {
                                {"tarea", currentTask.ID.ToString()}
                            }).ConfigureAwait(false);

                            var currentFranjas = await galteviaApiManager.GetDataAsType<TareaGalteviaFranja>("tareas_franjas", new Dictionary<string, string>()
                            {
                                {"tarea", currentTask.ID.ToString()}
                            }).ConfigureAwait(false);

                            var currentAsignadas = await galteviaApiManager.GetDataAsType<TareaAsignadaGaltevia>("usuarios_tareas", new Dictionary<string, string>()
                            {
                                {"tarea", currentTask.ID.ToString()}
                            }).ConfigureAwait(false);

                            // Adding the task here means a later trigger for another assignment of
                            // the same task is skipped by the check above.
                            tareasCompletas.Add(new TareaCompletaGaltevia(currentTask, currentCampos, currentFranjas, currentAsignadas));
                        }
                        else
                        {
                            // The assignment exists but its task no longer does, so the alert is
                            // ended by the assignment id.
                            EliminarUserTask(item.IdAfectado);
                        }
                    }
                    else if (changedUserTask == null || (changedUserTask.FechaFin != null && changedUserTask.FechaFin <= DateTime.Now))
                    {

                        // Reached when the assignment is missing or its end date has passed; in
                        // both cases the plans ending in this assignment id are ended.
                        EliminarUserTask(item.IdAfectado);
                    }
                }
            }
            return tareasCompletas;
        }
        /// <summary>
        /// Loads every task and, for each one, its fields, slots and assignments, so ten tasks take
        /// 31 requests, one for the list and three per task.
        /// </summary>
        protected override async Task<List<TareaCompletaGaltevia>> GetFullData()
        {
            List<TareaCompletaGaltevia> tareasCompletas = new List<TareaCompletaGaltevia>();
            // Sums assignments over all tasks, so three tasks with 2, 0 and 4 assignments log 6.
            int totalAsignadas = 0;
            // The full list request sends no filter, unlike the single task requests in
            // GetChangedData.
            List<TareaGaltevia> tasks = await galteviaApiManager.GetDataAsType<TareaGaltevia>(WebserviceExtension).ConfigureAwait(false);

            foreach (var currentTask in tasks)
            {
                var currentCampos = await galteviaApiManager.GetDataAsType<TareaGalteviaCampos>("tareas_campos", new Dictionary<string, string>()
                {
                    {"tarea", currentTask.ID.ToString()}                   
                }).ConfigureAwait(false);

                var currentFranjas = await galteviaApiManager.GetDataAsType<TareaGalteviaFranja>("tareas_franjas", new Dictionary<string, string>()
                {
                    {"tarea", currentTask.ID.ToString()}
                }).ConfigureAwait(false);

                var currentAsignadas = await galteviaApiManager.GetDataAsType<TareaAsignadaGaltevia>("usuarios_tareas", new Dictionary<string, string>()
                {
                    {"tarea", currentTask.ID.ToString()}
                }).ConfigureAwait(false);
                // The logged count is the number of user assignments, not tasks.
                totalAsignadas += currentAsignadas.Count();
                tareasCompletas.Add(new TareaCompletaGaltevia(currentTask, currentCampos, currentFranjas, currentAsignadas));
            }
            // Logged only after every task has been fetched, so a failing request ends the method
            // before anything is logged.
            logMethod?.Invoke(string.Format("Migrando {0} tareas programadas", totalAsignadas));
            return tareasCompletas;
        }
        /// <summary>
        /// Turns each task into one action type with its parameters and, when it has slots, the
        /// plans of its assignments. The result is a single flat list holding both kinds of
        /// objects.
        /// </summary>
        protected override async Task<List<ObjetoMigrable>> ProcessData(List<TareaCompletaGaltevia> tareas)
        {

            List<ObjetoMigrable> objetosMigrables = new List<ObjetoMigrable>();
            // Tasks are handled one by one because the awaited alert id generation is done inside
            // the loop.
            for (var i = 0; i < tareas.Count; i++)
            {
                var tarea = tareas[i];
                try
                {
                    // Every task becomes an action type with type 2, to be done in the room and
                    // active; a null name becomes an empty string.
                    var motivoAccion = new SBA_TipoMotivoAccion()
                    {
                        Nombre = tarea.Motivo.Nombre ?? "",
                        Descripcion = null,
                        IDTipoAccion = 2,
                        RealizarEnHabitacion = true,
                        Activo = true
                    };
                    // IDTarea is "tarea--{id}--{name}", so task 5 named "Name" gives
                    // "tarea--5--Name"; this key starts every plan key and is what
                    // SetMigradoFalseForTarea and EliminarTarea search for.
                    var omMotivoAccion = new ObjetoMigrableTipoMotivosAccionGaltevia()
                    {
                        ObjetoAMigrar = motivoAccion,
                        IDTarea = string.Format("tarea--{0}--{1}", tarea.Motivo.ID, tarea.Motivo.Nombre),
                        IDTipoAccion = 2,
                        ListaParametros = new List<ObjetoMigrable>()
                    };

                    // Each field becomes at most one parameter, with list values when the field is
                    // a list.
                    foreach (var parameter in tarea.Campos)
                    {
                        // New value list and configuration per field, so values of one field never
                        // end up under another.
                        var listaValores = new List<ObjetoMigrable>();
                        // Stays null until the switch picks a configuration for the field type.
                        SAConfigParametroCodificacion configuracionParametro = null;
                        try
                        {
                            // Fields whose id is not an integer are skipped without a parameter.
                            if (int.TryParse(parameter.ID, out int paramID))
                            {


                                // Field ids are scaled by 1000, so field 7 becomes parameter 7000;
                                // the slot parameter uses 30000 plus the task id, and the two
                                // ranges stay apart only while the values stay small enough.
                                var nuevoParametro = new SBA_TipoMotivoAccionParam()
                                {
                                    ID = paramID * 1000,
                                    Nombre = parameter.Literal,
                                    Prioridad = parameter.Orden,
                                    Activo = true,
                                    Obligatorio = parameter.Requerido
                                };
                                // Set only by the default branch; any other case keeps the
                                // parameter.
                                bool descartar = false;
                                // Only text, list and multi-button fields produce a parameter; any
                                // other type sets descartar and is dropped.
                                switch (parameter.Tipo)
                                {
                                    case TipoCampoTareaGaltevia.Texto:
                                        // Text fields use parameter type -3 and take the field
                                        // mask as their default value.
                                        nuevoParametro.IDTipoParametro = -3;
                                        nuevoParametro.ValorPorDefecto = parameter.Mascara;


                                        configuracionParametro = new SAConfigParametroCodificacionTexto();

                                        break;

                                    case TipoCampoTareaGaltevia.Lista:
                                        // List fields use parameter type -1, the same as
                                        // multi-button fields and the slot parameter.
                                        nuevoParametro.IDTipoParametro = -1;

                                        configuracionParametro = new SAConfigParametroCodificacionLista();
                                        int prioridadValor = 1;
                                        // Opciones must be a JSON array here; a parse failure is
                                        // swallowed by the empty catch below and only this field
                                        // is lost.
                                        Newtonsoft.Json.Linq.JArray opciones = Newtonsoft.Json.Linq.JArray.Parse(parameter.Opciones);
                                        foreach (var option in opciones)
                                        {
                                            // Each JSON option becomes one list value, with its
                                            // text taken from the option's ToString.
                                            var valor = new SBA_TipoMotivoAccionParam_ListaValore()
                                            {
                                                Texto = option.ToString(),
                                                Prioridad = prioridadValor,
                                                Eliminado = false,

                                            };
                                            // The value id joins task id, task name, field name
                                            // and option text, so it changes whenever any of them
                                            // is renamed.
                                            ObjetoMigrableValorLista valorListaMigrable = new ObjetoMigrableValorLista()
                                            {

                                                GenerateCustomId = true,
                                                CustomId = string.Format("{0}--{1}--{2}--{3}", tarea.Motivo.ID, tarea.Motivo.Nombre, parameter.Nombre, option),
                                                ObjetoAMigrar = valor


                                            };
                                            listaValores.Add(valorListaMigrable);
                                            // Priority counts only values actually added, starting
                                            // at 1, so the first option gets 1, the second 2.
                                            prioridadValor++;
                                        }
                                        break;
                                    case TipoCampoTareaGaltevia.MultiBotonALista:
                                        // Same parameter type and configuration as a plain list;
                                        // only the way Opciones is read differs.
                                        nuevoParametro.IDTipoParametro = -1;

                                        configuracionParametro = new SAConfigParametroCodificacionLista();
                                        prioridadValor = 1;
                                        // For multi-button fields Opciones is a JSON object whose
                                        // values are arrays; only the first element of each
                                        // non-empty array becomes a list value, and its key is
                                        // added to the value id so equal texts under different
                                        // keys stay distinct.
                                        Newtonsoft.Json.Linq.JObject opcionesMulti = Newtonsoft.Json.Linq.JObject.Parse(parameter.Opciones);
                                        foreach (var optionObject in opcionesMulti)
                                        {
                                            // Each value of the object must itself parse as a JSON
                                            // array; if it does not, the exception ends this field
                                            // in the catch below.
                                            var innerOptions = Newtonsoft.Json.Linq.JArray.Parse(optionObject.Value.ToString());
                                            // An empty array adds no value and does not advance
                                            // the priority, so for {"a":["Yes"],"b":[],"c":["No"]}
                                            // the values are "Yes" with priority 1 and "No" with
                                            // priority 2.
                                            if (innerOptions.Count > 0)
                                            {
                                                var valor = new SBA_TipoMotivoAccionParam_ListaValore()
                                                {
                                                    Texto = innerOptions[0].ToString(),
                                                    Prioridad = prioridadValor,
                                                    Eliminado = false,

                                                };
                                                ObjetoMigrableValorLista valorListaMigrable = new ObjetoMigrableValorLista()
                                                {

                                                    GenerateCustomId = true,
                                                    CustomId = string.Format("{0}--{1}--{2}--{3}--{4}", tarea.Motivo.ID, tarea.Motivo.Nombre, parameter.Nombre, innerOptions[0], optionObject.Key),
                                                    ObjetoAMigrar = valor


                                                };
                                                listaValores.Add(valorListaMigrable);
                                                prioridadValor++;
                                            }
                                        }
                                        break;

                                    default:
                                        descartar = true;
                                        break;
                                }
                                if (!descartar)
                                {
                                    // Called only for kept fields, after the switch has chosen the
                                    // configuration that fits the field type.
                                    ExtensionBD.EscribirConfiguracion(nuevoParametro, configuracionParametro);
                                    // The parameter id is "{task id}--{field id}--{field name}",
                                    // the unscaled field id, so task 5 field 7 named "x" gives
                                    // "5--7--x".
                                    ObjetoMigrableTipoMotivosAccionParametro parametroMigrable = new ObjetoMigrableTipoMotivosAccionParametro()
                                    {
                                        GenerateCustomId = true,
                                        CustomId = string.Format("{0}--{1}--{2}", tarea.Motivo.ID, paramID, parameter.Nombre),
                                        ObjetoAMigrar = nuevoParametro,
                                        ListaValores = listaValores
                                    };
                                    // Parameters keep the order of the fields in tarea.Campos,
                                    // less the skipped ones.
                                    omMotivoAccion.ListaParametros.Add(parametroMigrable);
                                }
                            }
                        }
                        catch
                        {

                        }
                        // Reset so a configuration from one field never carries over to the next.
                        configuracionParametro = null;
                    }
                    // Without slots no plans can be built, so only the action type is migrated and
                    // its assignments are not processed.
                    if (tarea.Franjas.Count > 0)
                    {
                        // The slot parameter is built only when the task has slots, and its value
                        // list holds one value per slot.
                        var nuevoParametro = new SBA_TipoMotivoAccionParam()
                        {
                            ID = 30000 + tarea.Motivo.ID,
                            Nombre = "Franja",
                            Activo = true,
                            Obligatorio = false,
                            IDTipoParametro = -1
                        };
                        // Slots are sorted by Orden before anything reads them by index, because
                        // the per-user FranjasAsignadas flags and the list values below are
                        // matched to slots by position f.
                        tarea.Franjas = tarea.Franjas.OrderBy(x => x.Orden).ToList();
                        // A fresh list configuration for the slot parameter, separate from the one
                        // used by the fields loop.
                        var configuracionParametro = new SAConfigParametroCodificacionLista();

                        List<ObjetoMigrable> listaValores = new List<ObjetoMigrable>();
                        // Values are added in sorted slot order, so ListaValores[f] is the value
                        // of tarea.Franjas[f], which the plans below rely on.
                        foreach (var franja in tarea.Franjas)
                        {
                            var valor = new SBA_TipoMotivoAccionParam_ListaValore()
                            {
                                Texto = franja.Literal,
                                Prioridad = franja.Orden,
                                Eliminado = false,

                            };
                            // Unlike field values, the slot value priority is the slot's Orden,
                            // and its id ends with the slot id.
                            ObjetoMigrableValorLista valorListaMigrable = new ObjetoMigrableValorLista()
                            {

                                GenerateCustomId = true,
                                CustomId = string.Format("{0}--{1}--{2}--{3}", tarea.Motivo.ID, tarea.Motivo.Nombre, franja.Nombre, franja.ID),
                                ObjetoAMigrar = valor


                            };
                            listaValores.Add(valorListaMigrable);
                        }
                        ExtensionBD.EscribirConfiguracion(nuevoParametro, configuracionParametro);
                        // The slot parameter id is "{task id}--franjas", and every plan of this
                        // task refers to it through ParamTypeId.
                        ObjetoMigrableTipoMotivosAccionParametro parametroFranjas = new ObjetoMigrableTipoMotivosAccionParametro()
                        {
                            GenerateCustomId = true,
                            CustomId = string.Format("{0}--franjas", tarea.Motivo.ID),
                            ObjetoAMigrar = nuevoParametro,
                            ListaValores = listaValores
                        };
                        omMotivoAccion.ListaParametros.Add(parametroFranjas);
                        // The action type is added before its plans, so in the returned list it
                        // comes ahead of them.
                        objetosMigrables.Add(omMotivoAccion);

                       
                        // Existing plan rows for this task are marked as not migrated before new
                        // plans are produced, so rows that are not produced again in this run stay
                        // unmigrated and are picked up by IDQualetoAEliminar, which ends their
                        // alerts.
                        SetMigradoFalseForTarea(omMotivoAccion.IDTarea);

                        // Each assignment is either ended when its end date has passed or turned
                        // into plans for the slots it has flagged.
                        for (int m = 0; m < tarea.UsuariosTareas.Count(); m++)
                        {
                            var usertask = tarea.UsuariosTareas[m];
                            //Migramos las programaciones del cuidado asignado

                            if (usertask.FechaFin != null && usertask.FechaFin <= DateTime.Now)
                                EliminarUserTask(usertask.ID);
                            else
                            {
                                // FranjasAsignadas is read by position, so flag f refers to the
                                // f-th slot after sorting by Orden.
                                for (int f = 0; f < usertask.FranjasAsignadas.Length; f++)
                                {
                                    // A slot is used only when its flag is set and the task still
                                    // has a slot at that index; flags beyond the task's slot count
                                    // are ignored, so a shorter slot list never indexes out of
                                    // range.
                                    if (usertask.FranjasAsignadas[f] && tarea.Franjas.Count > f)
                                    {
                                        var franja = tarea.Franjas[f];
                                        // The slot start is passed with the assignment, and each
                                        // returned schedule becomes one plan for this slot.
                                        var programaciones = GalteviaTools.ProcessPeriodicityTasks(usertask, franja.Inicio);
                                        for (int j = 0; j < programaciones.Count; j++)
                                        {
                                            // Each periodic schedule gets its own alert id; with
                                            // two slots flagged and three schedules per slot, six
                                            // ids are taken.
                                            int idAviso = await GalteviaTaskIDGenerator.Instance.GenerateTaskID().ConfigureAwait(false);
                                            var programacion = programaciones[j];

                                                // The plan key is
                                                // "plan--{IDTarea}--franja--{f}--usuariotarea--{assignment
                                                // id}", for example
                                                // "plan--tarea--5--Name--franja--1--usuariotarea--9".
                                                // Since f is a position, reordering slots gives an
                                                // existing slot a new key and leaves its old row
                                                // unmigrated. A null FechaInicio throws here, and
                                                // the per-task catch logs it.
                                                objetosMigrables.Add(new ObjetoMigrablePlan()
                                                {
                                                    ObjetoAMigrar = CrearAviso(idAviso, usertask.FechaInicio.Value, usertask.UserID, tarea.Motivo.Nombre ?? "", usertask.Notas, franja.Fin),
                                                    ParamTypeId = parametroFranjas.CustomId,
                                                    ValueId = (parametroFranjas.ListaValores[f] as ObjetoMigrableValorLista).CustomId,
                                                    ProgramacionPeriodica = programacion,
                                                    IDPlan = string.Format("plan--{0}--franja--{1}--usuariotarea--{2}", omMotivoAccion.IDTarea, f, usertask.ID),
                                                    IDMotivoAccionResiplus = -1,
                                                    IDMotivoAccion = omMotivoAccion.IDTarea
                                                });

                                        }
                                    }
                                }
                            }

                        }
                    }
                    else
                    {
                        // A task without slots adds only its action type and leaves its existing
                        // plan rows as they are.
                        objetosMigrables.Add(omMotivoAccion);
                    }
                }
                catch (Exception ex)
                {
                    // A failure in one task is logged and the loop goes on; anything already added
                    // for that task stays in the result.
                    logMethod?.Invoke(string.Format("Problema con tarea {0} - {1} es posible que no se haya migrado algun dato", tarea.Motivo.ID, tarea.Motivo.Nombre));
                }
            }

            // Only the last catch handles errors, so a task that fails part way still has its
            // earlier objects in this list.
            return objetosMigrables;
        }
        /// <summary>
        /// Clears the Migrado flag of every plan row whose key starts with "plan--" and the task
        /// key, so "tarea--5--Name" matches all plans of that task, and saves at once.
        /// </summary>
        private void SetMigradoFalseForTarea(string iDTarea)
        {
            lock (Migrador.TareasCuidadosMigradas)
            {
                // Matching is by key prefix only, so every slot and every assignment of the task
                // is included.
                var migraciones = Migrador._DC.MIG_Migracions.Where(x => x.Tabla == ObjetoMigrablePlan.NombreTablaMigracion &&
                                                        x.Objeto.ToString().StartsWith(string.Format("plan--{0}", iDTarea)));
                foreach (var migracion in migraciones)
                {
                    migracion.Migrado = false;
                }
                // The changes are saved while the lock is still held, so no other locked method
                // reads the rows halfway through the update.
                Migrador._DC.SubmitChanges();
            }
        }
        /// <summary>
        /// Builds an alert that is not yet live, with the assignment start as creation time; only
        /// the time of day of the slot end is kept as the expected end hour.
        /// </summary>
        private SBA_Aviso CrearAviso(int id, DateTime fechaCreacion, int? idReferencia, string textoDescripcion, string textoComentarios, DateTime? finFranja)
        {

            // The alert id comes from the caller, and the reference id is the assigned user, which
            // can be null.
            var aviso = new SBA_Aviso()
            {
                ID = id,
                Vivo = false,
                IDTipoAviso = 2,
                FechaCreacion = fechaCreacion,
                IDTipoAsignacion = 1,
                IDTipoOrigen = null,
                IDOrigen = null,
                IDTipoReferencia = 1,
                IDReferencia = idReferencia,
                IDZona = null,
                Destinos = null,
                Programacion = null,
                Texto = textoDescripcion,
                TextoExtra = textoComentarios,
                Datos = null,
                HoraFinEsperada=DateTime.MinValue + finFranja?.TimeOfDay,
                Prioridad = -1
            };
            // A null slot end gives a null expected end hour, because adding a null TimeSpan to a
            // DateTime gives null; a slot ending at 14:30 gives the minimum DateTime plus 14:30.
            return aviso;
        }
    }
}
