namespace PAComun.Clases.Log
{
    /// <summary>REC_TipoIncidencias of the incidences that the integrations record (this build's numbers, rows in BD.sql).</summary>
    public enum EnumREC_Incidencia
    {
        /// <summary>An ASCOM call whose resource is not found (part 026).</summary>
        ASCOM_No_Encontrado = 26
    }
}
