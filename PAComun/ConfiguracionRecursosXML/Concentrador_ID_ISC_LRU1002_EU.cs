using PGNucleo;

namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>Configuration of a FEIG ID ISC.LRU1002 UHF reader (concentrator, -86) that pushes its reads to the server.</summary>
    public class Concentrador_ID_ISC_LRU1002_EU : ConfiguracionRecursoXML
    {
        /// <summary>Which service reads the concentrator.</summary>
        public enum ServicioConcentrador
        {
            Desactivado,
            LavanderiaUHF
        }

        public string IPConcentrador { get; set; }

        /// <summary>Port of the server where the reader sends its notifications.</summary>
        public int PuertoNotificacion { get; set; }

        public string SerialNumber { get; set; }

        public ServicioConcentrador Servicio { get; set; }
    }
}
