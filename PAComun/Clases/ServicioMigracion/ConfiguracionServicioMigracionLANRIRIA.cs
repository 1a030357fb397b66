using PGNucleo;

namespace PAComun.Clases.ServicioMigracion
{
    /// <summary>
    /// Configuration of the LANRIRIA migration service (part 046): every TiempoMigracion UnidadesMigracion, and for
    /// daily runs at HoraMigracion o'clock.
    /// </summary>
    public class ConfiguracionServicioMigracionLANRIRIA : PGConfiguracion
    {
        public TipoUnidadTiempoMigracion UnidadesMigracion { get; set; } = TipoUnidadTiempoMigracion.Dias;

        public int HoraMigracion { get; set; }

        public int TiempoMigracion { get; set; } = 1;
    }
}
