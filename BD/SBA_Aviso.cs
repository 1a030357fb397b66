using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BD
{
    /// <summary>A notice (alarm, task...): live while in progress, then kept as history.</summary>
    [Table(Name = "dbo.SBA_Avisos")]
    public partial class SBA_Aviso
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }

        [Column]
        public bool Vivo { get; set; }

        [Column]
        public DateTime FechaCreacion { get; set; }
    }

    public partial class BDDataContext
    {
        public Table<SBA_Aviso> SBA_Avisos => GetTable<SBA_Aviso>();
    }
}
