namespace PAComun.Clases.SistemaAvisos
{
    // The notice codes as the MIRERIX migration (part 045) names them; the numbers are those of SBA_TipoAvisos,
    // SBA_TipoAccions and SBA_TipoActors.

    /// <summary>Types of notice (SBA_TipoAvisos.ID).</summary>
    public enum TipoAviso
    {
        Notificacion = 1,
        Tarea = 2,
        Alarma = 3
    }

    /// <summary>Types of actor of a notice or an action (SBA_TipoActors.ID).</summary>
    public enum TipoActor
    {
        Residente = 1,
        Trabajador = 2,
        Recurso = 3,
        /// <summary>The alarm engine itself (an expired task coded by the system).</summary>
        DemonioSistemaAlarmas = 7
    }

    public static class TipoMotivoAccion
    {
        /// <summary>Action types (SBA_TipoAccions.ID): a task's care, and the steps of an alarm.</summary>
        public enum Acciones
        {
            Cuidar = 2,
            Aceptar = 3,
            Tratar = 4,
            Clasificar = 5
        }
    }
}

namespace PAComun.Constantes.TablasSistemaCodificacion
{
    /// <summary>Action types of the reasons (SBA_TipoMotivoAccions.IDTipoAccion): a care task.</summary>
    public enum PAEnumTipoAccionMotivo
    {
        Aseo = 2
    }

    /// <summary>Kinds of parameter of a reason (SBA_TipoMotivoAccionParam.IDTipoParametro), as the MIRERIX field codes
    /// map to them (LIST -1, NUMERIC -2, TEXT -3, CHECK -4).</summary>
    public enum SATipoParametroCodificacionFicha
    {
        Lista = -1,
        Numero = -2,
        Texto = -3,
        CheckBox = -4
    }
}

namespace PAComun.Clases.Areas.SistemaAvisos.Clases
{
    /// <summary>How a notice is assigned (IDTipoAsignacion, as SATipoAsignacionAviso).</summary>
    public enum TipoAsignacionAviso
    {
        ReferenciaZona = PAComun.SistemaAvisos.SATipoAsignacionAviso.Zona
    }

    /// <summary>The actor type of a notice's reference (IDTipoReferencia).</summary>
    public enum TipoReferenciaAviso
    {
        Residente = PAComun.SistemaAvisos.SATipoActor.Cliente
    }
}

namespace PAComun.SistemaAvisos
{
    /// <summary>Types of notice (SBA_TipoAvisos.ID) as made by hand or by a plan: a task.</summary>
    public enum SATiposDeAviso
    {
        Manual = 2
    }

    public static partial class TipoAviso
    {
        /// <summary>A person's planned task.</summary>
        public const int AvisoPERSONA_PLAN = TIPO2_TareaUnitaria;
    }
}

namespace PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion
{
    public class SAConfigParametroCodificacionCheck : SAConfigParametroCodificacion
    {
    }
}
