namespace PAComun.Clases.Areas.SistemaAvisos
{
    /// <summary>Action types of the pending actions that the engine makes up itself (not SBA_TipoAccions rows).</summary>
    public enum TiposAccion
    {
        /// <summary>A live alarm announced again to the consoles with no action of its own.</summary>
        AccionPendienteAuxiliar = 0
    }
}

namespace PAComun.SistemaAvisos
{
    /// <summary>Which clients' selector shows a pending action (SNuevaAccionPendiente.TipoSelector).</summary>
    public enum TiposSelectorAlarma
    {
        Consola = 1
    }
}
