using System;
using System.Collections.Generic;
using PGNucleo;

namespace PAComun.SistemaAvisos
{
    /// <summary>Part 016's further data on an action done: the notice, and the ID of the row kept.</summary>
    public partial class SAEvento_AccionRealizada
    {
        public SAAccion_Realizada AccionRealizada { get; set; }

        public SAAviso Aviso { get; set; }
    }

    /// <summary>Part 016's further data on a pending action: the actions already done on the firing.</summary>
    public partial class SAEvento_NuevaAccionPendiente
    {
        public List<SAAccion_Realizada> AccionesRealizadas { get; set; } = new List<SAAccion_Realizada>();

        /// <summary>The pending action as plain data (for a console's auxiliary notice).</summary>
        public SNuevaAccionPendiente DatosNuevaAccionPendiente { get; set; }
    }

    /// <summary>An action done on a notice as another system tells it.</summary>
    public partial class SAEvento_AccionRealizadaExt : SAEvento_AccionRealizada
    {
    }

    /// <summary>Asks part 016 to delete the notice IDAviso.</summary>
    public partial class SAEvento_EliminarAviso : PGEvento
    {
        public int IDAviso { get; set; }
    }

    /// <summary>Part 016 deleted the notice Aviso.</summary>
    public partial class SAEvento_AvisoEliminado : global::Eventos.PGEventoUsuario
    {
        public SAAviso Aviso { get; set; }
    }

    /// <summary>The pending action AccionPendiente went past its expected end.</summary>
    public partial class SAEvento_FechaFinEsperadaSuperada : global::Eventos.PGEventoUsuario
    {
        public SAAccion_Pendiente AccionPendiente { get; set; }
    }

    /// <summary>Asks part 016 for the pending actions (of a type of notice, or all).</summary>
    public partial class SAEvento_SolicitarAccionesPendientes : PGEvento
    {
        public SATipoAviso? TipoAviso { get; set; }
    }

    /// <summary>Part 016's answer to SAEvento_SolicitarAccionesPendientes: one SAEvento_NuevaAccionPendiente per pending action.</summary>
    public partial class SAEvento_InformacionAccionesPendientes : PGEvento
    {
        public List<SAEvento_NuevaAccionPendiente> ListaEventosAccionPendientes { get; set; } = new List<SAEvento_NuevaAccionPendiente>();
    }

    /// <summary>Asks part 016 to end the schedule of the notice IDAviso.</summary>
    public partial class SAEvento_FinalizarAviso : PGEvento
    {
        public int IDAviso { get; set; }
    }

    /// <summary>Asks part 016 to store the notice Aviso as edited (schedule, zone, data).</summary>
    public partial class SAEvento_EditarAviso : PGEvento
    {
        public SAAviso Aviso { get; set; }
    }

    /// <summary>Part 016 ended the notice Aviso (no firing left).</summary>
    public partial class SAEvento_AvisoFinalizado : PGEvento
    {
        public SAAviso Aviso { get; set; }
    }

    /// <summary>Plain data of a pending action.</summary>
    public partial class SNuevaAccionPendiente
    {
        public DateTime? FechaFinalizacionAccion { get; set; }
        public int? IDAccion { get; set; }
        public int? IDAvisoReferenciado { get; set; }
        public int IDAviso { get; set; }
        public int? IDPersonaAlarma { get; set; }
        public int? IDPersonaAtencion { get; set; }
        public int IDTipoAccion { get; set; }
        public int IDTipoAviso { get; set; }
        public int? IDZonaAlarma { get; set; }
        public int? IDZonaAtencion { get; set; }
        public int TipoSelector { get; set; }
        public string Texto { get; set; }
    }

    /// <summary>Kinds of pending action a client lists (as SBA_TipoAvisos.ID).</summary>
    public enum SATipoAviso
    {
        Notificacion = 1,
        Tarea,
        Alarma,
        PruebaSupervision,
        Alarm = Alarma,
        Notificación = Notificacion,
        AVISO_USO = Notificacion
    }

    /// <summary>Types of notice (SBA_TipoAvisos.ID).</summary>
    public enum SATipoAvisoSistema
    {
        Notificacion = 1,
        TareaUnitaria = 2,
        Alarma = 3
    }

    /// <summary>Types of notice (SBA_TipoAvisos.ID).</summary>
    public enum TTipoAviso
    {
        Notificacion = 1,
        TareaUnitaria = 2,
        Alarma = 3
    }

    /// <summary>Types of notice (SBA_TipoAvisos.ID).</summary>
    public static partial class TipoAviso
    {
        public const int TIPO1_Notificacion = 1;
        public const int TIPO2_TareaUnitaria = 2;
        public const int TIPO3_Alarma = 3;
    }

    /// <summary>The steps of an alarm (SBA_TipoAccions.ID).</summary>
    public enum SATipoAccionAlarma
    {
        Aceptar = 3,
        Atender = 4,
        Codificar = 5,
        Realizar = 6,
        Tarea = 7
    }
}
