namespace PAComun.ConfiguracionRecursosXML
{
    public partial class Lector_RFID_Fenbenia
    {
        /// <summary>Incidence type (PREA_TipoIncidencia) of a presence reader's clock-ins.</summary>
        public int? AccionPresencia { get; set; }
    }
}
