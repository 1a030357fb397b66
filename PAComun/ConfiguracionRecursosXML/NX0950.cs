namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>An NX0950 receiver (part 035): the settings that are written to the antenna, one byte each.</summary>
    public partial class NX0950 : ReceiverRoamAlert
    {
        public bool LedActivado { get; set; }

        public int FiltroRSSI { get; set; }

        public int TiempoEsperaRespuesta { get; set; }

        public int TiempoTimeoutTag { get; set; }

        public int ProtocoloRX { get; set; }
    }
}
