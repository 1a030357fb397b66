/*
 * Maps saved reports and the search views they are built on, adds an Email column to PAC_Persona,
 * and exposes both tables from BDDataContext. A report reaches its view through PGT_Vista, loaded
 * lazily by the context.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BD
{
    /// <summary>A saved report: a search view (PGT_Vista) and its saved settings (XML PGNucleo...PGConfigInforme).</summary>
    [Table(Name = "dbo.PGT_Informes")]
    public partial class PGT_Informe
    {
        private EntityRef<PGT_Vista> _PGT_Vista;

        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }

        [Column]
        public string Nombre { get; set; }

        /// <summary>
        /// Not nullable, so every report must name a view.
        /// </summary>
        [Column]
        public int IDVista { get; set; }

        [Column]
        public string Configuracion { get; set; }

        [Association(Storage = "_PGT_Vista", ThisKey = "IDVista", OtherKey = "ID", IsForeignKey = true)]
        public PGT_Vista PGT_Vista
        {
            get { return _PGT_Vista.Entity; }
            // Changes only the reference; IDVista is not written by this setter.
            set { _PGT_Vista.Entity = value; }
        }
    }

    /// <summary>A search view: its searcher (XML, a PGNucleo...PGConfigBuscador subclass).</summary>
    [Table(Name = "dbo.PGT_Vistas")]
    public partial class PGT_Vista
    {
        /// <summary>
        /// Not generated by the database: the caller supplies the view's ID.
        /// </summary>
        [Column(IsPrimaryKey = true)]
        public int ID { get; set; }

        [Column]
        public string Configuracion { get; set; }
    }

    public partial class PAC_Persona
    {
        [Column]
        public string Email { get; set; }
    }

    public partial class BDDataContext
    {
        public Table<PGT_Informe> PGT_Informes => GetTable<PGT_Informe>();

        public Table<PGT_Vista> PGT_Vistas => GetTable<PGT_Vista>();
    }
}
