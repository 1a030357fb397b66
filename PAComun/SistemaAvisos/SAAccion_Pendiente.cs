namespace PAComun.SistemaAvisos
{
    /// <summary>The action that a notice's firing waits for (accept, attend, code...), of an action type (SBA_TipoAccion).</summary>
    public partial class SAAccion_Pendiente
    {
        public int? IDAccionPendiente { get; set; }

        public SADisparoAviso DisparoAviso { get; set; }

        public int IDTipoAccion { get; set; }
    }
}
