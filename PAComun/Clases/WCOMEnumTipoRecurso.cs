namespace PAComun.Clases
{
    /// <summary>REC_TipoRecursos.ID of the devices of the nurse-call integrations (this build's numbers, rows in BD.sql).</summary>
    public enum WCOMEnumTipoRecurso
    {
        /// <summary>A point of the ASCOM nurse-call system (part 026): its NSerie or Descripcion names it in the frames.</summary>
        Ascom = -90
    }
}
