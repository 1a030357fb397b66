namespace PAComun
{
    /// <summary>REC_TipoRecursos of the RoamAlert location devices (part 035; rows in BD.sql). -83 is a receiver that
    /// Servicio_IntegracionRoamAlert.EsReceiver names (-84, -85, -88, -100 to -103 and -107 are tags or receivers too); the others are this build's choice.</summary>
    public enum eTipoRecurso
    {
        Receiver_RoamAlert = -83,
        Excitador_RoamAlert = -104,
        WTR_RoamAlert = -105,
        NX0360 = -106,
        NX0310 = -108,
        NX0050 = -109,
        NX0030 = -110
    }

    /// <summary>States of a resource (REC_Recursos.IDTipoEstadoRecurso): 1 is in service.</summary>
    public enum eTipoEstadoRecurso
    {
        OPERATIVO = EstadoRecurso.DISPONIBLE
    }
}
