/*
 * Binds the generic migrator to PlantaGaltevia objects, reading them from the "plantas" endpoint
 * and using the same word in log and error messages.
 */
using Servicio_MigracionGaltevia.Model.ObjetosGaltevia.Zonas;
using Servicio_MigracionGaltevia.Model.Webservice;
using System;

namespace Servicio_MigracionGaltevia.Model.Migradores.Zonas
{
    class MigradorPlantasGaltevia : MigradorObjetosMigrablesGaltevia<PlantaGaltevia>
    {
        public MigradorPlantasGaltevia(GalteviaApiManager galteviaApiManager, Action<string> logMethod) 
            : base(galteviaApiManager, logMethod) { }
        public override string WebserviceExtension => "plantas";
        public override string MigrationLogDataString => "plantas";
    }
}
