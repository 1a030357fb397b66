/*
 * Maps one row of change flags per resource to LINQ to SQL and exposes the rows as a table on
 * BDDataContext. Callers read the booleans and write them back through that table.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BD
{
    /// <summary>Per resource, what has changed since it was last programmed into its terminal (the teleprogramming
    /// and the IP services read and clear these flags).</summary>
    [Table(Name = "dbo.REC_EstadoConfiguracionRecursos")]
    public partial class REC_EstadoConfiguracionRecurso
    {
        private EntityRef<REC_Recurso> _REC_Recurso;

        /// <summary>
        /// The database does not generate this key. The caller sets it, directly or through
        /// REC_Recurso below. Because it is the primary key, a resource has at most one row of
        /// flags.
        /// </summary>
        [Column(IsPrimaryKey = true)]
        public int IDRecurso { get; set; }

        [Column]
        public bool Nuevo { get; set; }

        [Column]
        public bool CambioConfiguracion { get; set; }

        [Column]
        public bool CambioZona { get; set; }

        [Column]
        public bool CambioEstado { get; set; }

        [Column]
        public bool CambioAsignacion { get; set; }

        [Association(Storage = "_REC_Recurso", ThisKey = "IDRecurso", OtherKey = "ID", IsForeignKey = true)]
        public REC_Recurso REC_Recurso
        {
            get { return _REC_Recurso.Entity; }
            // Assigning null clears the reference but leaves IDRecurso at its previous value.
            set { _REC_Recurso.Entity = value; if (value != null) IDRecurso = value.ID; }
        }
    }

    public partial class BDDataContext
    {
        public Table<REC_EstadoConfiguracionRecurso> REC_EstadoConfiguracionRecursos => GetTable<REC_EstadoConfiguracionRecurso>();
    }
}
