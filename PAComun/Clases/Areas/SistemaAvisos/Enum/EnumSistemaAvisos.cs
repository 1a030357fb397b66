namespace PAComun.Clases.Areas.SistemaAvisos.Enum
{
    /// <summary>Types of notice (SBA_TipoAvisos.ID).</summary>
    public enum SATipoAviso
    {
        TIPO1_Notificacion = 1,
        TIPO2_AlarmaTerminal = 2,
        TIPO3_Alarma = 3
    }

    /// <summary>Types of notice actor (SBA_TipoActors.ID).</summary>
    public enum SAActor
    {
        TIPO1_CLIENTE = 1,
        TIPO2_TRABAJADOR = 2,
        TIPO3_RECURSO = 3
    }

    /// <summary>Action types (SBA_TipoAccions.ID) that the engine checks.</summary>
    public enum TipoAccion
    {
        ACEPTADO = 3,
        ATENDIDO = 4,
        CODIFICADO = 5,
        INICIO_TAREA = 6
    }
}
