/*
 * Binds the generic migrator to SeccionGaltevia objects, reading them from the "secciones"
 * endpoint and using the same word in log and error messages.
 */
using Servicio_MigracionGaltevia.Model.ObjetosGaltevia.Zonas;
using Servicio_MigracionGaltevia.Model.Webservice;
using System;

namespace Servicio_MigracionGaltevia.Model.Migradores.Zonas
{
    class MigradorSeccionesGaltevia : MigradorObjetosMigrablesGaltevia<SeccionGaltevia>
    {
        public MigradorSeccionesGaltevia(GalteviaApiManager galteviaApiManager, Action<string> logMethod) 
            : base(galteviaApiManager, logMethod) { }
        public override string WebserviceExtension => "secciones";
        public override string MigrationLogDataString => "secciones";
    }
}
