namespace PAComun.Clases.ServicioMigracion
{
    /// <summary>The source a migrator of Servicio_Migracion.Migrador reads.</summary>
    public enum TipoMigracion
    {
        Otro,
        MIRERIX,
        Galtevia,
        /// <summary>A migration made to relate items in a configuration (MIRERIX).</summary>
        Configuracion
    }
}
