/*
 * Fetches Galtevia "eventos" records as TriggerData through the injected GalteviaApiManager,
 * passing lastID as the "id" parameter.
 */
using Servicio_MigracionGaltevia.Model.ObjetosGaltevia;
using Servicio_MigracionGaltevia.Model.Webservice;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Servicio_MigracionGaltevia.Model.Migradores.TriggerDataManager
{
    public class TriggerDataManager
    {
        private readonly GalteviaApiManager galteviaApiManager;

        public TriggerDataManager(GalteviaApiManager galteviaApiManager)
        {
            this.galteviaApiManager = galteviaApiManager;
        }

        public async Task<List<TriggerData>> GetTriggerData(int lastID=1)
        {
            // lastID defaults to 1 and is sent as its decimal string, so 42 becomes "42"; the
            // await does not resume on the caller's context.
            return await galteviaApiManager.GetDataAsType<TriggerData>("eventos",new Dictionary<string,string> { { "id", lastID.ToString() } }).ConfigureAwait(false);
        }
    }
}
