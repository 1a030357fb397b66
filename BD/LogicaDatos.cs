namespace BD.LogicaDatos
{
    /// <summary>A pending action's kinds, as the consoles' alarm states use them (the alarm's action types).</summary>
    public static class SAAccion_Pendiente
    {
        public enum TipoAccion
        {
            NoDisponible = 0,
            Aceptar = PAComun.SistemaAvisos.SATipoAccionAlarma.Aceptar,
            Atender = PAComun.SistemaAvisos.SATipoAccionAlarma.Atender
        }
    }
}
