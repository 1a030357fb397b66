using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BD
{
    /// <summary>A service of the server and its stored configuration (XML).</summary>
    [Table(Name = "dbo.PGT_Servicios")]
    public partial class PGT_Servicio
    {
        [Column(IsPrimaryKey = true)]
        public int ID { get; set; }

        /// <summary>The kind of configuration (PGConfiguracion.TipoConfiguracion): 0 a service's or the host's, 1 private.</summary>
        [Column(IsPrimaryKey = true)]
        public int Tipo { get; set; }

        [Column]
        public string Configuracion { get; set; }
    }

    public partial class BDDataContext
    {
        public Table<PGT_Servicio> PGT_Servicios => GetTable<PGT_Servicio>();
    }
}
