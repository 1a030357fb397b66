using PGNucleo;

namespace PAComun.ServicioIntegracionMatrix
{
    /// <summary>Configuration of the access-control hub service (part 031).</summary>
    public class CfgServicioIntegracionMatrix : PGConfiguracion
    {
        /// <summary>A correct card pass also opens a session (<c>PGEvento_AperturaPuerta</c>).</summary>
        public bool UsarPasosTarjetaControlPresencia { get; set; }

        public bool SoloIniciarSesion { get; set; }

        /// <summary>Card, PIN and location-tag passes at a zoned reader are stored as locations (<c>LOC_Localizacion</c>).</summary>
        public bool LocalizarAccesoTarjeta { get; set; }

        public bool LocalizarAccesoPIN { get; set; }

        public bool LocalizarAccesoTagLocalizacion { get; set; }

        /// <summary>Where the UDP frames to the hubs (port 10378) are sent: the broadcast address, or one hub's.</summary>
        public string DireccionBroadcast { get; set; } = "255.255.255.255";
    }

    /// <summary>The door button of a hub (<c>Identificador</c> = the hub's resource ID) was pressed.</summary>
    public class PulsacionBotonPortero : PGEvento
    {
        public int Identificador { get; set; }
    }

    public enum TipoResultadoPasoTarjeta
    {
        AperturaCorrecta = 6,
    }

    /// <summary>A card was passed at the reader with serial number <c>NumeroSerie</c>.</summary>
    public class PasoTarjeta : PGEvento
    {
        public string NumeroSerie { get; set; }

        public string CodigoTarjeta { get; set; }

        public TipoResultadoPasoTarjeta Resultado { get; set; }
    }
}
