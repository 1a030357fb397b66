/*
 * Migrates GALTEVIA treatments into periodic plans. GetFullData lists every client and then each
 * client's treatments, while GetChangedData fetches only the treatments named by the triggers.
 * ProcessData reuses or creates the shared action reason, clears the Migrado flag on a treatment's
 * existing plan rows, and builds one plan object per periodicity entry. Ended or missing
 * treatments go through EliminarTratamiento, which finds the treatment's rows by their
 * "tratamiento--{id}--" prefix and hands each one to EliminarObjeto. All database work goes
 * through the shared Migrador._DC context.
 */
using BD;
using PAComun.Clases.Areas.SistemaAvisos.Clases.SAProgramacionAviso;
using PAComun.SistemaAvisos;
using PGNucleo;
using Servicio_Migracion;
using static Servicio_Migracion.Migrador;
using Servicio_MigracionGaltevia.Model.Migradores.MigradorGalteviaBase;
using Servicio_MigracionGaltevia.Model.ObjetosMigrables.Tareas;
using Servicio_MigracionGaltevia.Model.ObjetosGaltevia;
using Servicio_MigracionGaltevia.Model.ObjetosGaltevia.Clientes;
using Servicio_MigracionGaltevia.Model.Webservice;
using Servicio_MigracionGaltevia.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Servicio_MigracionGaltevia.Model.Migradores.Tratamientos
{
    /// <summary>
    /// Clase responsable de la migracion de tratamientos desde GALTEVIA.
    /// </summary>
    public class MigradorTratamientosGaltevia : MigradorGalteviaBase<TratamientoGaltevia>
    {
        public MigradorTratamientosGaltevia(GalteviaApiManager galteviaApiManager, Action<string> LogMethod) : base(galteviaApiManager, LogMethod) { }

        public override string WebserviceExtension => "tratamientos";

        public override string MigrationLogDataString => "tratamientos";

        protected override bool EsMigradorTrabajadores => false;

        protected override bool EsMigradorClientes => false;

        protected override bool EsMigradorPlanes => true;

        /// <summary>
        /// Returns each row's own ID rather than its IDQualeto, because EliminarObjeto looks rows
        /// up by x.ID. Only plan rows of treatments still flagged as not migrated are included.
        /// </summary>
        protected override List<int> IDQualetoAEliminar =>
            Migrador._DC.MIG_Migracions
            .Where(x => !x.Migrado &&
                        x.Tabla == ObjetoMigrablePlan.NombreTablaMigracion &&
                        x.Objeto.StartsWith("tratamiento--")
            )
            .Select(x => x.ID)
            .ToList();

        protected override void EliminarObjeto(int id)
        {
            // The shared context is created here if it is missing, so this method also works when
            // called before any other query has run.
            if (Migrador._DC == null)
                Migrador.CrearDC();
            // Only rows in the plan table are matched, whether or not they are marked Migrado. For
            // any other ID nothing happens and no event is sent.
            MIG_Migracion mig = Migrador._DC.MIG_Migracions.FirstOrDefault(x =>
                        x.Tabla == ObjetoMigrablePlan.NombreTablaMigracion &&
                        x.ID == id);

            if (mig != null)
            {
                // The finish event carries the notice ID in Qualeto (IDQualeto). The migration row
                // itself is not changed or deleted here.
                SAEvento_FinalizarAviso aviso = new SAEvento_FinalizarAviso { IDAviso = mig.IDQualeto };
                Migrador.ServicioMigracion.Servidor.EnviarEvento(Migrador.ServicioMigracion, aviso);
            }
        }

        protected override async Task<List<TratamientoGaltevia>> GetChangedData()
        {
            List<TratamientoGaltevia> tratamientos = new List<TratamientoGaltevia>();
            // triggerData is inherited. Each item's IdAfectado is used as a treatment id.
            if (triggerData.Count > 0)
            {
                foreach (TriggerData item in triggerData)
                {
                    // The API is queried by the "id" parameter and the first result is taken, so
                    // an empty response gives null.
                    TratamientoGaltevia currentTreatment =
                        (await galteviaApiManager.GetDataAsType<TratamientoGaltevia>(WebserviceExtension,
                        new Dictionary<string, string>() { { "id", item.IdAfectado.ToString() } }).ConfigureAwait(false))
                        .FirstOrDefault();

                    // A treatment is kept when it has no end date or ends in the future. For
                    // example, a FechaFin of yesterday fails this test and goes to the removal
                    // branch.
                    if (currentTreatment != null && (currentTreatment.FechaFin == null || currentTreatment.FechaFin > DateTime.Now))
                    {
                        tratamientos.Add(currentTreatment);
                    }
                    else if (currentTreatment == null || currentTreatment.FechaFin <= DateTime.Now)
                    {
                        // The trigger's id is used here because currentTreatment may be null.
                        EliminarTratamiento(item.IdAfectado);
                    }
                }
            }
            return tratamientos;
        }

        /// <summary>
        /// Busca en la DB los elementos que haya para el tratamiento pasado
        /// como "tratamiento--" y los elimina
        /// </summary>
        /// <param name="idAfectado">Id del tratamiento</param>
        private void EliminarTratamiento(int idAfectado)
        {
            // This matches every migration row whose object starts with the treatment prefix. Only
            // rows in the plan table lead to an event.
            List<MIG_Migracion> planes = Migrador._DC.MIG_Migracions
                .Where(plan => plan.Objeto.StartsWith($"tratamiento--{idAfectado}--"))
                .ToList();

            // The trailing "--" in the prefix stops treatment 12 from matching rows of treatment
            // 123 ("tratamiento--12--" against "tratamiento--123--").
            foreach (MIG_Migracion plan in planes)
            {
                EliminarObjeto(plan.ID);
            }
        }

        protected override async Task<List<ObjetoMigrable>> ProcessData(List<TratamientoGaltevia> tratamientos)
        {
            List<ObjetoMigrable> objetosMigrables = new List<ObjetoMigrable>();
            // Tracks treatment ids that already produced plans, so a treatment appearing twice in
            // the list yields its plans only once. Later copies still have their flags reset
            // before they are skipped.
            HashSet<int> generatedTreatments = new HashSet<int>();

            // Crear el motivo de accion
            using (BDDataContext _BD = new BDDataContext())
            {
                // The action reason is created only once. Once it is mapped to
                // "Motivo_Tratamientos_Galtevia" in the migration table, later runs reuse it, and
                // plans always refer to it by that same string.
                int? idmotivo = Migrador.BuscarIDQualetoDesdeIDOrigen("Motivo_Tratamientos_Galtevia", ObjetoMigrableTipoMotivosAccion.NombreTablaMigracion);
                if (idmotivo is null)
                {
                    SBA_TipoMotivoAccion motivoAccion = new SBA_TipoMotivoAccion()
                    {
                        Nombre = "Toma de Medicación",
                        Descripcion = null,
                        IDTipoAccion = 2,
                        RealizarEnHabitacion = true,
                        Activo = true
                    };

                    ObjetoMigrableTipoMotivosAccionGaltevia omMotivoAccion = new ObjetoMigrableTipoMotivosAccionGaltevia()
                    {
                        ObjetoAMigrar = motivoAccion,
                        IDTarea = "Motivo_Tratamientos_Galtevia",
                        IDTipoAccion = 2,
                        ListaParametros = new List<ObjetoMigrable>()
                    };
                    // Because the list is still empty at this point, the new reason is always its
                    // first element, ahead of every plan.
                    objetosMigrables.Add(omMotivoAccion);
                }
            }

            for (int i = 0; i < tratamientos.Count; i++)
            {
                TratamientoGaltevia tratamiento = tratamientos[i];
                // Flags are reset before the end-date check, so even a treatment removed just
                // below has its rows set to not migrated first.
                SetMigradoFalseForTreatment(tratamiento);

                // GetChangedData already drops ended treatments, but GetFullData does not filter,
                // so this check handles full loads.
                if (tratamiento.FechaFin != null && tratamiento.FechaFin <= DateTime.Now)
                {
                    EliminarTratamiento(tratamiento.Id);
                    continue;
                }

                List<(int posid, string info, SAProgramacionAviso_Periodico programacionPeriodica)> programacionAviso = CrearProgramacion(tratamiento);
                // A null schedule means the cadence is unset. The treatment then produces no
                // plans, although its flags were already reset.
                if (programacionAviso is null)
                {
                    continue;
                }

                if (!generatedTreatments.Contains(tratamiento.Id))
                {
                    generatedTreatments.Add(tratamiento.Id);
                    for (int j = 0; j < programacionAviso.Count; j++)
                    {
                        // Each periodicity entry gets its own task ID, awaited one at a time.
                        int idAviso = await GalteviaTaskIDGenerator.Instance.GenerateTaskID().ConfigureAwait(false);
                        (int posid, string info, SAProgramacionAviso_Periodico programacion) = programacionAviso[j];
                        // For treatment 7, position 2 and user 15, IDPlan becomes
                        // "tratamiento--7--pos--2--user--15". This matches the prefixes that the
                        // removal and flag-reset queries search for. The notice text joins the
                        // trade name, the generic name and the entry's info as "NomComercial
                        // Generico : info". FechaInicio.Value throws if the start date is null.
                        objetosMigrables.Add(new ObjetoMigrablePlan
                        {
                            ProgramacionPeriodica = programacion,
                            IDPlan = $"tratamiento--{tratamiento.Id}--pos--{posid}--user--{tratamiento.UserID}",
                            IDMotivoAccionResiplus = -1,
                            IDMotivoAccion = "Motivo_Tratamientos_Galtevia",
                            ObjetoAMigrar = CrearAviso(idAviso, tratamiento.FechaInicio.Value, tratamiento.UserID, $"{tratamiento.NomComercial} {tratamiento.Generico} : {info}", tratamiento.Notas),
                        });
                    }
                }
            }

            return objetosMigrables;
        }

        /// <summary>
        /// Busca todas las planificaciones que se hayan generado para un plan en concreto en Qualeto y les 
        /// vuelve a poner el flag Migrado a false porque estan configuradas con la opcion no solapar, por lo tanto
        /// no se migraran las planificaciones las cuales no aparezcan con la opcion migrado a false.
        /// </summary>
        /// <param name="tratamiento">Tratamiento</param>
        private void SetMigradoFalseForTreatment(TratamientoGaltevia tratamiento)
        {
            // Locking TareasCuidadosMigradas serializes use of the shared context with any other
            // code that locks the same object.
            lock (Migrador.TareasCuidadosMigradas)
            {
                // The query is deferred and runs when the foreach enumerates it. Only rows in the
                // plan table are reset.
                IQueryable<MIG_Migracion> migraciones = Migrador._DC.MIG_Migracions.Where(x =>
                        x.Tabla == ObjetoMigrablePlan.NombreTablaMigracion &&
                        x.Objeto.ToString().StartsWith($"tratamiento--{tratamiento.Id}--")
                    );

                foreach (MIG_Migracion mig in migraciones)
                {
                    mig.Migrado = false;
                }

                // All the flag changes are written in one call, which runs even when no rows
                // matched.
                Migrador._DC.SubmitChanges();
            }
        }

        /// <summary>
        /// Makes one request for all users and then one request per user, so the number of calls
        /// grows with the client count. End dates are not checked here.
        /// </summary>
        protected override async Task<List<TratamientoGaltevia>> GetFullData()
        {
            List<TratamientoGaltevia> tratamientosGaltevia = new List<TratamientoGaltevia>();

            List<ClienteGaltevia> clientes = await galteviaApiManager.GetDataAsType<ClienteGaltevia>("usuario/").ConfigureAwait(false);
            foreach (ClienteGaltevia user in clientes)
            {
                tratamientosGaltevia.AddRange(await galteviaApiManager.GetDataAsType<TratamientoGaltevia>("tratamientos", new Dictionary<string, string>() { { "usuario", user.Id.ToString() } }).ConfigureAwait(false));
            }

            return tratamientosGaltevia;
        }

        /// <summary>
        /// Builds a notice that is not live (Vivo = false), with the user id as its reference. The
        /// description goes to Texto and the treatment notes go to TextoExtra.
        /// </summary>
        private SBA_Aviso CrearAviso(int id, DateTime fechaCreacion, int? idReferencia, string textoDescripcion, string textoComentarios)
        {
            //Crear el aviso.
            SBA_Aviso aviso = new SBA_Aviso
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
                HoraFinEsperada = null,
                Prioridad = -1,
            };
            return aviso;
        }

        private List<(int posid, string info, SAProgramacionAviso_Periodico programacionPeriodica)> CrearProgramacion(TratamientoGaltevia tratamiento)
        {
            // A cadence left at its default value produces no schedule, and ProcessData skips that
            // treatment.
            if (tratamiento.CadTipo == default(TipoCadenciaGaltevia))
            {
                return null;
            }

            // Any schedule work beyond the default-cadence check is done by GalteviaTools. The
            // list it returns may be empty, and then no plans are built.
            List<(int posid, string info, SAProgramacionAviso_Periodico programacionPeriodica)> programacionPeriodicaLista = GalteviaTools.ProcessPeriodicityTreatments(tratamiento);

            return programacionPeriodicaLista;
        }
    }
}
