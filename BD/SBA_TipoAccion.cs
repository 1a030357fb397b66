using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BD
{
    /// <summary>Types of action on a notice.</summary>
    public partial class SBA_TipoAccion
    {
        /// <summary>The system's types, as the consoles use them: 3 attend a fired alarm, 4 stop it, 5 end (code) it.</summary>
        public enum EnumTipoSistema
        {
            ATENDIDA = 3,
            PARADA = 4,
            FINALIZADA = 5
        }
    }

    /// <summary>A reason given when an action is done (coding an alarm...).</summary>
    [Table(Name = "dbo.SBA_TipoMotivoAccions")]
    public partial class SBA_TipoMotivoAccion
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }

        [Column]
        public string Nombre { get; set; }
    }

    public partial class BDDataContext
    {
        public Table<SBA_TipoMotivoAccion> SBA_TipoMotivoAccions => GetTable<SBA_TipoMotivoAccion>();
    }
}
