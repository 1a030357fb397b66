namespace BD
{
    /// <summary>The IDs of the notice tables (SBA_*) as the history queries name them.</summary>
    public static class SAAvisos
    {
        /// <summary>SBA_TipoAvisos.ID.</summary>
        public enum TipoAviso { Notificacion = 1, Tarea = 2, Alarma = 3 }

        /// <summary>SBA_TipoAccions.ID of the steps of an alarm.</summary>
        public enum Acciones { Aceptado = 3, AtencionRealizada = 4, Resuelto = 5 }

        /// <summary>Actor types (SATipoActor) of a notice's reference.</summary>
        public enum TipoReferencia { Paciente = 1, Trabajador = 2, Recurso = 3 }

        /// <summary>Actor types (SATipoActor) of who did an action.</summary>
        public enum TipoRealizador { Paciente = 1, Trabajador = 2, Recurso = 3 }
    }
}
