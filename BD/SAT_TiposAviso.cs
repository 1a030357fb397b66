/*
 * Names the notice and action type values used by the notice engine and maps two read-only views
 * of notice firings and of actions done. It also adds the reverse side of the reason-to-code link
 * and a Login column to existing entities.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BD
{
    /// <summary>Notice types (SBA_Avisos.IDTipoAviso) by name: 2 a task, 3 an alarm.</summary>
    public static class SAT_TipoAviso
    {
        public enum TiposAviso
        {
            GenericoAutomatico = 2,
            Alarma = 3
        }
    }

    /// <summary>Action types by name, as SBA_TipoAccion.EnumTipoSistema.</summary>
    public static class SAT_TipoAccion
    {
        public enum TiposAccion
        {
            /// <summary>
            /// Defined from the system enum member, so the two names always share one value.
            /// </summary>
            FinalizarAviso = SBA_TipoAccion.EnumTipoSistema.FINALIZADA
        }
    }

    /// <summary>View: each firing of a notice with its notice's data, as VSBA_AvisoInformacionAgrupadas.</summary>
    [Table(Name = "dbo.VSBA_AvisoDisparados")]
    public class VSBA_AvisoDisparado
    {
        /// <summary>
        /// No column is marked as primary key, so LINQ to SQL can query these view rows but cannot
        /// update, insert or delete them, and does not track their identity.
        /// </summary>
        [Column] public int IDDisparoAviso { get; set; }
        [Column] public int? IDAviso { get; set; }
        [Column] public int IDTipoAviso { get; set; }
        [Column] public bool DisparoVivo { get; set; }
        [Column] public DateTime FechaDisparo { get; set; }
        [Column] public int? IDZona { get; set; }
        [Column] public string Zona { get; set; }
        [Column] public string TextoAviso { get; set; }
        [Column] public string Origen { get; set; }
        [Column] public int? IDReferencia { get; set; }
    }

    /// <summary>View: the actions done on each firing, with the reason's name.</summary>
    [Table(Name = "dbo.VSBA_AccionRealizadas")]
    public class VSBA_AccionRealizada
    {
        /// <summary>
        /// Links each action row to its firing in VSBA_AvisoDisparados; a firing with several
        /// actions appears once per action.
        /// </summary>
        [Column] public int IDDisparoAviso { get; set; }
        [Column] public DateTime FechaRealizacion { get; set; }
        [Column] public string Motivo { get; set; }
        [Column] public string Observaciones { get; set; }
    }

    public partial class SBA_TipoMotivoAccion
    {
        private EntityRef<SAT_TipoMotivoAccion> _SAT_TipoMotivoAccion;

        /// <summary>
        /// The reverse side, without IsForeignKey: it matches this reason's ID against
        /// SAT_TipoMotivoAccion.IDTipoMotivoAccion and yields null when the reason has no code.
        /// </summary>
        [Association(Storage = "_SAT_TipoMotivoAccion", ThisKey = "ID", OtherKey = "IDTipoMotivoAccion")]
        public SAT_TipoMotivoAccion SAT_TipoMotivoAccion
        {
            get { return _SAT_TipoMotivoAccion.Entity; }
            set { _SAT_TipoMotivoAccion.Entity = value; }
        }
    }

    public partial class PGT_Usuario
    {
        [Column]
        public string Login { get; set; }
    }

    public partial class BDDataContext
    {
        public Table<VSBA_AvisoDisparado> VSBA_AvisoDisparados => GetTable<VSBA_AvisoDisparado>();
        public Table<VSBA_AccionRealizada> VSBA_AccionRealizadas => GetTable<VSBA_AccionRealizada>();
    }
}
