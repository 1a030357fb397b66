using PGNucleo;

namespace PAComun.ServicioIntegracionAntenasFEIG
{
    /// <summary>Configuration of the wandering persons' UHF antennas service (part 024).</summary>
    public class ConfiguracionServicioIntegracionAntenasFEIG : PGConfiguracion
    {
        /// <summary>Minutes between reloads of the tags and forbidden zones.</summary>
        public double TiempoEntreActualizacionesCacheBD { get; set; } = 5;

        /// <summary>Seconds before the same person is notified again.</summary>
        public double TiempoEntreNotificaciones { get; set; } = 60;
    }
}
