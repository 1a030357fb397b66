using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BD
{
    /// <summary>A resource of the installation (terminal, device, room item...), of a type, under a parent.</summary>
    [Table(Name = "dbo.REC_Recursos")]
    public partial class REC_Recurso
    {
        private EntityRef<REC_TipoRecurso> _REC_TipoRecurso;

        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }

        [Column]
        public string Nombre { get; set; }

        [Column]
        public int IDTipoRecurso { get; set; }

        [Column]
        public int? IDRecursoPadre { get; set; }

        [Column]
        public string Configuracion { get; set; }

        [Association(Storage = "_REC_TipoRecurso", ThisKey = "IDTipoRecurso", OtherKey = "ID", IsForeignKey = true)]
        public REC_TipoRecurso REC_TipoRecurso
        {
            get { return _REC_TipoRecurso.Entity; }
            set
            {
                _REC_TipoRecurso.Entity = value;
                if (value != null)
                    IDTipoRecurso = value.ID;
            }
        }
    }

    /// <summary>A type of resource; the product's own types have negative IDs.</summary>
    [Table(Name = "dbo.REC_TipoRecursos")]
    public partial class REC_TipoRecurso
    {
        [Column(IsPrimaryKey = true)]
        public int ID { get; set; }

        [Column]
        public string Nombre { get; set; }
    }

    public partial class BDDataContext
    {
        public Table<REC_Recurso> REC_Recursos => GetTable<REC_Recurso>();

        public Table<REC_TipoRecurso> REC_TipoRecursos => GetTable<REC_TipoRecurso>();
    }
}
