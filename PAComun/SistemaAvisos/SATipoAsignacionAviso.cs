namespace PAComun.SistemaAvisos
{
    /// <summary>How a notice is assigned to those who must attend it (stored as IDTipoAsignacion).</summary>
    public enum SATipoAsignacionAviso
    {
        RecursoEspecifico = 1,
        CualquierRecurso = 2,
        POR_DEFECTO = CualquierRecurso,
        POR_USUARIO = RecursoEspecifico,
        /// <summary>To the agents assigned to the notice's zone.</summary>
        AsignadoAsociacionZona = 3,
        SOLO_AGENTES_ASIGNADOS = AsignadoAsociacionZona
    }
}
