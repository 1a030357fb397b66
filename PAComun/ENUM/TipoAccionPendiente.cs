namespace PAComun.ENUM
{
    /// <summary>The pending steps of an alarm (SBA_TipoAccions.ID): accept (unlink the alarm from its origin), attend, code.</summary>
    public enum TipoAccionPendiente
    {
        Desasociar_Aviso = 3,
        Atender_Aviso = 4,
        Codificar_Aviso = 5
    }
}
