using PGNucleo;

namespace PAComun.ServicioIntegracionConsolas
{
    /// <summary>
    /// Configuration of the nurse-console service (028), pushed to every console in its CONF frame: the seconds the
    /// console waits for the server, the minutes a session lasts, and whether it may attend and code alarms.
    /// </summary>
    public partial class ConfiguracionServicioIntegracionConsolas : PGConfiguracion
    {
        public int TiempoTimeoutServidor { get; set; } = 10;

        public int TiempoTimeoutSesion { get; set; } = 3;

        public bool AtenderAlarmas { get; set; }

        public bool CodificarAlarmas { get; set; }
    }
}
