namespace BD.LogicaDatos
{
    /// <summary>A pending action's kinds, as the consoles' alarm states use them: the step an alarm has reached (once
    /// accepted, its pending action is attending it; once attended, coding it).</summary>
    public static class SAAccion_Pendiente
    {
        public enum TipoAccion
        {
            NoDisponible = 0,
            Aceptar = PAComun.SistemaAvisos.SATipoAccionAlarma.Atender,
            Atender = PAComun.SistemaAvisos.SATipoAccionAlarma.Codificar
        }
    }
}
