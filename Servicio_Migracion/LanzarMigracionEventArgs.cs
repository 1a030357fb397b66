using Eventos;

namespace Servicio_Migracion
{
    /// <summary>The launch of a migration under the name some services give it: it is a PGEvento_LanzarMigracion.</summary>
    public class LanzarMigracionEventArgs : PGEvento_LanzarMigracion
    {
    }
}
