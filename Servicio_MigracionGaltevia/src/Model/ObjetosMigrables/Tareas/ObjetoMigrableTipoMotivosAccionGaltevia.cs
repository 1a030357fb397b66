/*
 * Exposes the string IDTarea as this object's identifier for migration.
 */
using static Servicio_Migracion.Migrador;

namespace Servicio_MigracionGaltevia.Model.ObjetosMigrables.Tareas
{
    class ObjetoMigrableTipoMotivosAccionGaltevia : ObjetoMigrableTipoMotivosAccion
    {
        public string IDTarea { get; set; }
        public override object IDObjetoAMigrar => IDTarea;
    }
}
