namespace PAComun.ConfiguracionRecursosXML
{
    public partial class Lector_RFID_NX0125
    {
        /// <summary>Module of a telephony terminal's bus the reader sits on.</summary>
        public int ModuloBus { get; set; }

        /// <summary>Module whose output it opens (0: the terminal's own; null: none).</summary>
        public int? ModuloDestinoCA { get; set; }

        /// <summary>Incidence type (PREA_TipoIncidencia) of a presence reader's clock-ins.</summary>
        public int? AccionPresencia { get; set; }
    }
}
