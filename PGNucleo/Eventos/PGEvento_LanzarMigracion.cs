using PGNucleo;

namespace Eventos
{
    /// <summary>Asks the migration service IDServicioMigracion to run its migration now.</summary>
    public class PGEvento_LanzarMigracion : PGEvento
    {
        public int IDServicioMigracion { get; set; }
    }
}
