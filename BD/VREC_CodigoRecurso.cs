using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BD
{
    /// <summary>View: the code of each resource (its serial number) with its resource type.</summary>
    [Table(Name = "dbo.VREC_CodigoRecursos")]
    public partial class VREC_CodigoRecurso
    {
        [Column]
        public int IDRecurso { get; set; }

        [Column]
        public int IDTipoRecurso { get; set; }

        [Column]
        public string Codigo { get; set; }
    }

    public partial class BDDataContext
    {
        public Table<VREC_CodigoRecurso> VREC_CodigoRecursos => GetTable<VREC_CodigoRecurso>();
    }
}
