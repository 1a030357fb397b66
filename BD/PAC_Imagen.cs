/*
 * Maps the stored-file table by its generated key and exposes it from BDDataContext.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BD
{
    /// <summary>A stored image or document file.</summary>
    [Table(Name = "dbo.PAC_Imagens")]
    public partial class PAC_Imagen
    {
        /// <summary>
        /// Set by the database on insert and copied back by AutoSync.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }
    }

    public partial class BDDataContext
    {
        public Table<PAC_Imagen> PAC_Imagens => GetTable<PAC_Imagen>();
    }
}
