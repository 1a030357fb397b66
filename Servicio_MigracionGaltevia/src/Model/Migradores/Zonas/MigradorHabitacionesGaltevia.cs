/*
 * Binds the generic migrator to HabitacionGaltevia objects, reading them from the "habitaciones"
 * endpoint and using the same word in log and error messages.
 */
using Servicio_MigracionGaltevia.Model.ObjetosGaltevia.Zonas;
using Servicio_MigracionGaltevia.Model.Webservice;
using System;

namespace Servicio_MigracionGaltevia.Model.Migradores.Zonas
{
    class MigradorHabitacionesGaltevia : MigradorObjetosMigrablesGaltevia<HabitacionGaltevia>
    {
        public MigradorHabitacionesGaltevia(GalteviaApiManager galteviaApiManager, Action<string> logMethod) 
            : base(galteviaApiManager, logMethod) { }
        public override string WebserviceExtension => "habitaciones";
        public override string MigrationLogDataString => "habitaciones";
    }
}
