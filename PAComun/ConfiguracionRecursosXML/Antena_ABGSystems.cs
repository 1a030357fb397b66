using PGNucleo;

namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>Configuration of a UHF antenna (-87) of a concentrator, for the laundry (part 025).</summary>
    public class Antena_ABGSystems : ConfiguracionRecursoXML
    {
        public Concentrador_ID_ISC_LRU1002_EU.ServicioConcentrador Servicio { get; set; }

        /// <summary>Connector of the concentrator (1-4).</summary>
        public int ConexionConcentrador { get; set; }

        /// <summary>State (LAV_Log.IDEstado) that a garment read by this antenna takes.</summary>
        public int EstadoPrenda { get; set; }

        public int Power { get; set; }
    }
}
