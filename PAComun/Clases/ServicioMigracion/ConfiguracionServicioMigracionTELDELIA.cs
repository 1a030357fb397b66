using PGNucleo;

namespace PAComun.Clases.ServicioMigracion
{
    /// <summary>
    /// Configuration of the TELDELIA migration service (part 043): every TiempoMigracion UnidadesMigracion, and for
    /// daily runs at HoraMigracion o'clock.
    /// </summary>
    public class ConfiguracionServicioMigracionTELDELIA : PGConfiguracion
    {
        public TipoUnidadTiempoMigracion UnidadesMigracion { get; set; } = TipoUnidadTiempoMigracion.DIAS;

        public int HoraMigracion { get; set; }

        public int TiempoMigracion { get; set; } = 1;
    }
}
