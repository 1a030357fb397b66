namespace PAComun.SistemaAvisos
{
    /// <summary>
    /// Types of notice actor, as the callers compare IDTipoActor: 1 a client, 2 a worker, 3 a resource (a terminal is a
    /// resource of the installation).
    /// </summary>
    public enum SATipoActor
    {
        Cliente = 1,
        Trabajador = 2,
        Terminal = 3,
        Recurso = 3,
        Zona = 4,
        GrupoTrabajador = 5,
        TodosTrabajadores = 6,
        Sistema = 7,
        /// <summary>A device or process that tells by itself that it did the task (this build's number).</summary>
        DispositivoProcesoAutoNotificado = 8,
        PACIENTE = Cliente,
        Paciente = Cliente,
        TRABAJADOR = Trabajador,
        RECURSO_MEDIO = Recurso,
        RECURSO = Recurso,
        REC_Recurso = Recurso,
        MEDIP = Recurso
    }
}
