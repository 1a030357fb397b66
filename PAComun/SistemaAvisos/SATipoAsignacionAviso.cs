namespace PAComun.SistemaAvisos
{
    /// <summary>How a notice is assigned to those who must attend it (stored as IDTipoAsignacion).</summary>
    public enum SATipoAsignacionAviso
    {
        RecursoEspecifico = 1,
        CualquierRecurso = 2,
        Solidaria = CualquierRecurso,
        POR_DEFECTO = CualquierRecurso,
        POR_USUARIO = RecursoEspecifico,
        /// <summary>To the agents assigned to the notice's zone.</summary>
        AsignadoAsociacionZona = 3,
        SOLO_AGENTES_ASIGNADOS = AsignadoAsociacionZona,
        Zona = AsignadoAsociacionZona,
        Asignacion_Individual = RecursoEspecifico,
        /// <summary>To every worker.</summary>
        ATodos = 4,
        A_TODOS = ATodos,
        Todos = ATodos,
        INDIVIDUAL = RecursoEspecifico,
        Directa = RecursoEspecifico,
        ASIGNADO = RecursoEspecifico,
        PorZona = AsignadoAsociacionZona,
        Automatica = CualquierRecurso,
        Aceptase = CualquierRecurso,
        /// <summary>Assigned as CualquierRecurso, with no audio message.</summary>
        NoMostrarAudio = 5,
        Conocimiento = CualquierRecurso,
        LocalGuardias = AsignadoAsociacionZona
    }
}
