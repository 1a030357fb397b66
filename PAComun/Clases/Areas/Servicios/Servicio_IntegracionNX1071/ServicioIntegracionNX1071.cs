using PGNucleo;

namespace PAComun.Clases.Areas.Servicios.Servicio_IntegracionNX1071.ConfiguracionServicio
{
    /// <summary>
    /// Configuration of the NX1071 console service (part 034): TCP port of the consoles, local UDP port of the
    /// discovery, minutes between periodic refreshes of each console. DireccionBroadcast: where the discovery
    /// frames go (the broadcast address; 127.0.0.1 keeps them on this machine).
    /// </summary>
    public class ServicioIntegracionNX1071 : PGConfiguracion
    {
        public int Puerto { get; set; } = 6662;
        public int PuertoUDP { get; set; } = 10379;
        public bool HabilitarDeteccionUDP { get; set; }
        public int TiempoActualizacionAutomatica { get; set; } = 60;
        public bool MostrarMensajesDebug { get; set; }
        public bool MostrarMensajesPING { get; set; }
        public string DireccionBroadcast { get; set; } = "255.255.255.255";
    }
}
