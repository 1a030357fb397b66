using PGNucleo;

namespace PAComun
{
    /// <summary>
    /// Configuration of the time-attendance and access-control integration (part 030): how often the device lists are
    /// checked against the database, the readers' update, download and clock intervals, and the suffix of the touch
    /// screens' punch files.
    /// </summary>
    public class Configuracion_Servicio_Integracion_BRAVERO : PGConfiguracion
    {
        public int NumSegundosComprobarDispositivos { get; set; } = 60;
        public int NumSegundosSinActualizar { get; set; } = 300;
        public int NumSegundosSinDescargar { get; set; } = 60;
        public int NumHorasSinPuestaHora { get; set; } = 24;
        public string SufijoFicheroDescarga { get; set; } = "";
        /// <summary>Where the terminals' UDP discovery frames go (the broadcast address; 127.0.0.1 keeps them on this machine).</summary>
        public string DireccionBroadcast { get; set; } = "255.255.255.255";
    }
}
