namespace PAComun.ConfiguracionRecursosXML
{
    public partial class NX0392
    {
        /// <summary>Display flags programmed with SoloInicioTarjeta (bits 0x01, 0x04, 0x08).</summary>
        public bool AtenuarLedRojo { get; set; }
        public bool AlarmasSinAudio { get; set; }
        public bool AtenderTodasZonas { get; set; }
    }
}
