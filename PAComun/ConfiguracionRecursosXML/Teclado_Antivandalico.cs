namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>Configuration of an NX0150 vandal-proof keypad on a terminal's bus: how it reads (keys, cards), the reader
    /// it works with and the access output it drives.</summary>
    public partial class Teclado_Antivandalico : ConfiguracionRecursoXML
    {
        public enum ModoLector
        {
            Teclado,
            RFID,
            Teclado_RFID,
            Teclado_RFID_Acustico
        }

        public int ModuloBus { get; set; }
        public ModoLector ModoTeclado { get; set; }
        /// <summary>Bus module of the reader it works with (0: none).</summary>
        public int LectorAsociado { get; set; }
        public bool IntercambioAsterisco { get; set; }
        public bool PermitirMarcacion { get; set; }
        public int? ModuloDestinoCA { get; set; }
        public int SalidaModuloCA { get; set; }
        public double? DuracionPulso { get; set; }
        public int? NumeroPulsos { get; set; } = 1;
    }
}
