namespace PAComun.SistemaAvisos
{
    public static partial class TipoAviso
    {
        /// <summary>Notice types as the touch screens (part 050) list them: tasks and alarms.</summary>
        public enum TipoAvisoEnum
        {
            AVISO_ACCION = TIPO2_TareaUnitaria,
            AVISO_AVISADOR = TIPO3_Alarma
        }
    }

    public static partial class TipoAccion
    {
        /// <summary>The actions that end an alarm (coding it) and a task (SBA_TipoAccions.ID).</summary>
        public enum TipoAccionEnum
        {
            Resolver = SATipoAccionAlarma.Codificar,
            Realizar = SATipoAccionAlarma.Realizar
        }
    }

    /// <summary>Types of a notice's origin (SBA_Avisos.IDTipoOrigen, the actor types of SATipoActor).</summary>
    public static class TipoOrigen
    {
        public enum TipoOrigenEnum
        {
            /// <summary>A task given from the management application (this build's number).</summary>
            PanelPorAplicacion = 9
        }
    }
}
