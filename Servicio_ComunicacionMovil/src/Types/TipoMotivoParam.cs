namespace Servicio_ComunicacionMovil.Types
{
    /// <summary>Kind of a coding-reason parameter as the app shows it.</summary>
    public enum TipoMotivoParam
    {
        TEXT,
        NUMERIC,
        CHECK,
        LIST
    }
}
