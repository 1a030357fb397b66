/*
 * Declares MigradorTarjetas as an empty abstract subclass of MigradorObjetosMigrables, adding no
 * members.
 */
using static Servicio_Migracion.Migrador;

namespace Servicio_MigracionMIRERIX.Migradores
{
    abstract class MigradorTarjetas : MigradorObjetosMigrables
    {
    }
}
