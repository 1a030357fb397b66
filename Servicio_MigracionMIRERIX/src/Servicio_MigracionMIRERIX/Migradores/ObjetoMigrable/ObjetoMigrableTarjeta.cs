/*
 * Declares an abstract migrable object type that adds no members to its base class.
 */
using BD;
using static Servicio_Migracion.Migrador;
using Servicio_MigracionMIRERIX.Properties;

namespace Servicio_MigracionMIRERIX.Migradores.ObjetoMigrable
{
    abstract class ObjetoMigrableTarjeta: Servicio_Migracion.Migrador.ObjetoMigrable
    {
    }

}
