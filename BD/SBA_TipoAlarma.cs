/*
 * Maps the alarm type table for LINQ to SQL and adds it to the shared data context as a queryable
 * table.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BD
{
    /// <summary>A type of alarm (call, toilet call, help call...).</summary>
    [Table(Name = "dbo.SBA_TipoAlarmas")]
    public partial class SBA_TipoAlarma
    {
        /// <summary>
        /// The database does not generate this key, so an insert must set it.
        /// </summary>
        [Column(IsPrimaryKey = true)]
        public int ID { get; set; }

        [Column]
        public string Nombre { get; set; }
    }

    public partial class BDDataContext
    {
        public Table<SBA_TipoAlarma> SBA_TipoAlarmas => GetTable<SBA_TipoAlarma>();
    }
}
