using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BD
{
    /// <summary>
    /// Part 044: what a group code (CodigoGrupo) of RH Pro stands for here: a group of workers (IDPerfilUsuario) and an
    /// access profile (IDPerfilAcceso; null or 0 for none).
    /// </summary>
    [Table(Name = "dbo.RHPRO_Relaciones")]
    public partial class RHPRO_Relacione
    {
        [Column(IsPrimaryKey = true)]
        public int CodigoGrupo { get; set; }

        [Column]
        public int? IDPerfilUsuario { get; set; }

        [Column]
        public int? IDPerfilAcceso { get; set; }
    }

    public partial class BDDataContext
    {
        public Table<RHPRO_Relacione> RHPRO_Relaciones => GetTable<RHPRO_Relacione>();
    }
}
