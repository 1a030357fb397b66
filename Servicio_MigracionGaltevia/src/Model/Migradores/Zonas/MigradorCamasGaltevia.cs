/*
 * Binds the generic migrator to CamaGaltevia objects, reading them from the "camas" endpoint and
 * using the same word in log and error messages.
 */
using Servicio_MigracionGaltevia.Model.ObjetosGaltevia.Zonas;
using Servicio_MigracionGaltevia.Model.Webservice;
using System;

namespace Servicio_MigracionGaltevia.Model.Migradores.Zonas
{
    public class MigradorCamasGaltevia : MigradorObjetosMigrablesGaltevia<CamaGaltevia>
    {
        public MigradorCamasGaltevia(GalteviaApiManager galteviaApiManager, Action<string> logMethod) 
            : base(galteviaApiManager, logMethod) { }
        public override string WebserviceExtension => "camas";
        public override string MigrationLogDataString => "camas";

    }
}
