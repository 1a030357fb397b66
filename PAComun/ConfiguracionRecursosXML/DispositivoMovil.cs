using PGNucleo;

namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>Configuration of a staff mobile (−77): its extension, and whether it is called through a P2P address.</summary>
    public partial class DispositivoMovil : ConfiguracionRecursoXML
    {
        public string Telefono { get; set; }

        /// <summary>The ID the app gives itself (id-request DeviceID).</summary>
        public string Identificador { get; set; }

        public bool RealizarLlamadaP2P { get; set; }
    }

    /// <summary>Configuration of an RFID attention card: its code (hexadecimal).</summary>
    public partial class Dispositivo_RFID : ConfiguracionRecursoXML
    {
        public string CodigoRFID { get; set; }
    }

    /// <summary>Configuration of a location tag (RoamAlert): its code.</summary>
    public partial class DispositivoRoamAlert : ConfiguracionRecursoXML
    {
        public string Codigo { get; set; }
    }
}
