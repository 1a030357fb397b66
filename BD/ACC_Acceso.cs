/*
 * Maps the ACC_Accesos table: each access row has an ID that the database fills in on insert and a
 * Fecha, and is read or added through BDDataContext.ACC_Accesos.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BD
{
    /// <summary>An access recorded by a reader.</summary>
    [Table(Name = "dbo.ACC_Accesos")]
    public partial class ACC_Acceso
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }

        [Column]
        public DateTime Fecha { get; set; }
    }

    public partial class BDDataContext
    {
        public Table<ACC_Acceso> ACC_Accesos => GetTable<ACC_Acceso>();
    }
}
