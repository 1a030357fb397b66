/*
 * Fetches every object of type T from one web service endpoint and logs how many will be migrated.
 * Each subclass supplies the endpoint path and a log label. ListaObjetosAMigrar calls
 * GetGalteviaObjects, which asks the shared API manager for the endpoint's data deserialized as T.
 * It then reports the count through the optional log callback and wraps any failure in an
 * exception that names the label.
 */
using Newtonsoft.Json;
using Servicio_MigracionGaltevia.Model.Webservice;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Servicio_MigracionGaltevia.Model.Migradores
{
    public abstract class MigradorObjetosMigrablesGaltevia<T>
    {
        private readonly GalteviaApiManager galteviaApiManager;
        private readonly Action<string> logMethod;

        public MigradorObjetosMigrablesGaltevia(GalteviaApiManager galteviaApiManager, Action<string> logMethod)
        {
            this.galteviaApiManager = galteviaApiManager;
            this.logMethod = logMethod;
        }

        public abstract string WebserviceExtension { get; }
        public abstract string MigrationLogDataString { get; }

        public async Task<List<T>> GetGalteviaObjects()
        {
            // The second argument is passed as null, and the endpoint is taken from the subclass
            // override.
            List<T> galteviaObjs =
                await galteviaApiManager.GetDataAsType<T>(WebserviceExtension, null)
                    .ConfigureAwait(false);

            return galteviaObjs;
        }
        public async Task<List<T>> ListaObjetosAMigrar()
        {
            try
            {
                List<T> listaOM = await GetGalteviaObjects().ConfigureAwait(false);
                // A null list is logged as a count of 0 and is still returned as null.
                logMethod?.Invoke(string.Format("Migrando {0} {1}", listaOM?.Count ?? 0, MigrationLogDataString));
                return listaOM;
            }
            catch (Exception ex) { throw new Exception("Error obteniendo " + MigrationLogDataString + " de WebService", ex); }
        }

    }
}
