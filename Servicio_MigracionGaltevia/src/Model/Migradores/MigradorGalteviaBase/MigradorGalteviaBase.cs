/*
 * Shared flow for Galtevia migrators: a subclass names its endpoint and supplies GetChangedData
 * and ProcessData, while the base picks the data source. Calling WithTrigerData before
 * ListaObjetosAMigrar is read switches to the changed-data path with the given trigger rows;
 * otherwise every record of the endpoint is fetched. Reading ListaObjetosAMigrar blocks on the
 * async pipeline and logs how many objects resulted.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Servicio_Migracion;
using static Servicio_Migracion.Migrador;
using Servicio_MigracionGaltevia.Model.ObjetosGaltevia;
using Servicio_MigracionGaltevia.Model.Webservice;

namespace Servicio_MigracionGaltevia.Model.Migradores.MigradorGalteviaBase
{
    public abstract class MigradorGalteviaBase<T> : MigradorObjetosMigrables
    {
        protected readonly GalteviaApiManager galteviaApiManager;

        protected readonly System.Action<string> logMethod;

        protected List<TriggerData> triggerData;

        public abstract string WebserviceExtension { get; }

        public abstract string MigrationLogDataString { get; }

        protected abstract Task<List<T>> GetChangedData();

        protected abstract Task<List<ObjetoMigrable>> ProcessData(List<T> data);

        public MigradorGalteviaBase(GalteviaApiManager galteviaApiManager, System.Action<string> LogMethod)
        {
            withTriggerData = false;
            this.galteviaApiManager = galteviaApiManager;
            logMethod = LogMethod;
            // Messages the base class raises through MensajeLog go to the same log method.
            this.MensajeLog += LogMethod.Invoke;
        }

        private bool withTriggerData;

        /// <summary>
        /// Returns the same instance so the call can be chained right after construction.
        /// </summary>
        public virtual MigradorGalteviaBase<T> WithTrigerData(List<TriggerData> triggerData)
        {
            this.triggerData = triggerData;
            this.withTriggerData = true;
            return this;
        }

        /// <summary>
        /// A null parameter dictionary requests the whole endpoint.
        /// </summary>
        protected virtual Task<List<T>> GetFullData() => galteviaApiManager.GetDataAsType<T>(WebserviceExtension, null);

        /// <summary>
        /// Each read runs a fresh fetch and blocks the caller until it finishes.
        /// </summary>
        public sealed override List<ObjetoMigrable> ListaObjetosAMigrar => GetData().ConfigureAwait(false).GetAwaiter().GetResult();

        private async Task<List<ObjetoMigrable>> GetData()
        {
            List<ObjetoMigrable> objetos;

            if (withTriggerData)
            {
                var x = GetChangedData().ConfigureAwait(false);

                objetos = await ProcessData(await x);
            }
            else
            {
                var x = GetFullData().ConfigureAwait(false);

                objetos = await ProcessData(await x);
            }

            // A null result is logged as 0.
            logMethod?.Invoke($"Migrando {(objetos?.Count ?? 0)} {MigrationLogDataString}");
            return objetos;
        }
    }
}
