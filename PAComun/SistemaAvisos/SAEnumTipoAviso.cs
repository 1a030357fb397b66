namespace PAComun.SistemaAvisos
{
    /// <summary>Notice types (SBA_TipoAvisos.ID) that the consoles handle: staff tasks and alarms (search for the patient).</summary>
    public enum SAEnumTipoAviso
    {
        SAATareasPersonal = 2,
        SAABuscar = 3
    }

    /// <summary>Pending-action types (SBA_TipoAccions.ID): a staff task, and going to the patient's terminal.</summary>
    public enum SAEnumTipoAccionAviso
    {
        SAATareaPersonal = 2,
        SAADestinoPaciente = 5
    }
}
