using PGNucleo;

namespace PAComun.ServicioIntegracionAntenasFEIGLavanderia
{
    /// <summary>Configuration of the laundry UHF antennas service (part 025).</summary>
    public class ConfiguracionServicioIntegracionAntenasFEIGLavanderia : PGConfiguracion
    {
        /// <summary>Minutes between reloads of the concentrators and antennas.</summary>
        public double TiempoEntreActualizacionesCacheBD { get; set; } = 5;

        /// <summary>Window in which a repeated read of a tag is not logged again (the repeat list is cleared every that many minutes).</summary>
        public double TiempoEntreNotificaciones { get; set; } = 1;
    }
}
