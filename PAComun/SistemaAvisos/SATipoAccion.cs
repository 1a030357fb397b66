namespace PAComun.SistemaAvisos
{
    /// <summary>
    /// Action types (SBA_TipoAccions.ID) as part 032 names them: a new alarm's first pending action is its
    /// acceptance, which the app confirms.
    /// </summary>
    public enum SATipoAccion
    {
        Confirmar = SATipoAccionAlarma.Aceptar,
        NuevaAccionPendiente = Confirmar
    }
}
