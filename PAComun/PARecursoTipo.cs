namespace PAComun
{
    /// <summary>REC_TipoRecursos of the product (negative IDs).</summary>
    public enum PARecursoTipo
    {
        TerminalBELRIMEX = -95
    }
}
