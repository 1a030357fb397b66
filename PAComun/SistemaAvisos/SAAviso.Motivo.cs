namespace PAComun.SistemaAvisos
{
    public partial class SAAviso
    {
        /// <summary>The reason (SBA_TipoMotivoAccions.ID) chosen for the notice.</summary>
        public int? IDTipoMotivo { get; set; }
    }
}
