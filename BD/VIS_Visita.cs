/*
 * Maps two tables for LINQ to SQL and exposes each on BDDataContext as a Table, through which
 * queries, inserts and updates of the two row classes go.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BD
{
    /// <summary>A visit; FechaFin is set when it ends.</summary>
    [Table(Name = "dbo.VIS_Visitas")]
    public partial class VIS_Visita
    {
        /// <summary>
        /// The database assigns ID; AutoSync.OnInsert copies the new value back into the object
        /// when SubmitChanges inserts the row.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }

        [Column]
        public DateTime? FechaFin { get; set; }
    }

    /// <summary>A person of a visit.</summary>
    [Table(Name = "dbo.VIS_VisitaPersonas")]
    public partial class VIS_VisitaPersona
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }

        [Column]
        public int IDVisita { get; set; }
    }

    public partial class BDDataContext
    {
        public Table<VIS_Visita> VIS_Visitas => GetTable<VIS_Visita>();

        public Table<VIS_VisitaPersona> VIS_VisitaPersonas => GetTable<VIS_VisitaPersona>();
    }
}
