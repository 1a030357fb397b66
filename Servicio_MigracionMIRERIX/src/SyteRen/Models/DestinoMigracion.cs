namespace SyteRen.Models
{
    /// <summary>
    /// Representa el destino al que puede ir dirigida una migración
    /// </summary>
    public enum DestinoMigracion
    {
        /// <summary>
        /// The destination of a migration is either Mirerix or Qualeto.
        /// </summary>
        Mirerix,
        Qualeto
    }

    /// <summary>
    /// Representa el tipo de migración
    /// </summary>
    public enum TipoMigracion
    {
        /// <summary>
        /// A migration is either an import or an export.
        /// </summary>
        Importación,
        Exportación
    }
}
