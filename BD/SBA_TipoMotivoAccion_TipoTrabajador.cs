/*
 * Extends the reason of action with its Activo flag and with the set of rows that say for which
 * action and worker types it may be given, and maps those rows. A reason and its rows are joined
 * where the reason's ID equals IDTipoMotivoAccion. The rows table is added to the shared data
 * context.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BD
{
    public partial class SBA_TipoMotivoAccion
    {
        /// <summary>
        /// Created without add or remove callbacks, and the row type has no back reference, so
        /// adding a row here does not write IDTipoMotivoAccion on it.
        /// </summary>
        private EntitySet<SBA_TipoMotivoAccion_TipoTrabajador> _SBA_TipoMotivoAccion_TipoTrabajadors = new EntitySet<SBA_TipoMotivoAccion_TipoTrabajador>();

        /// <summary>Whether the reason may be chosen (null counts as yes).</summary>
        [Column]
        public bool? Activo { get; set; }

        [Association(Storage = "_SBA_TipoMotivoAccion_TipoTrabajadors", ThisKey = "ID", OtherKey = "IDTipoMotivoAccion")]
        public EntitySet<SBA_TipoMotivoAccion_TipoTrabajador> SBA_TipoMotivoAccion_TipoTrabajadors
        {
            get { return _SBA_TipoMotivoAccion_TipoTrabajadors; }
            // Assign replaces the contents of the existing set with the given rows.
            set { _SBA_TipoMotivoAccion_TipoTrabajadors.Assign(value); }
        }
    }

    /// <summary>For which action type (SBA_TipoAccion) a reason may be given.</summary>
    [Table(Name = "dbo.SBA_TipoMotivoAccion_TipoTrabajadors")]
    public partial class SBA_TipoMotivoAccion_TipoTrabajador
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }

        [Column]
        public int IDTipoMotivoAccion { get; set; }

        [Column]
        public int IDTipoAccion { get; set; }

        /// <summary>The worker type (SBA_TipoTrabajador.EnumTipoSistema) the reason is assigned to.</summary>
        [Column]
        public int? IDTipoTrabajador { get; set; }
    }

    public partial class BDDataContext
    {
        public Table<SBA_TipoMotivoAccion_TipoTrabajador> SBA_TipoMotivoAccion_TipoTrabajadors => GetTable<SBA_TipoMotivoAccion_TipoTrabajador>();
    }
}
