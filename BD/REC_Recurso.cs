/*
 * Maps resources and their types onto LINQ to SQL. Each resource points at one type, an optional
 * zone and an optional owning person through foreign-key columns paired with association
 * properties. The data context exposes both tables.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BD
{
    /// <summary>A resource of the installation (terminal, device, room item...), of a type, under a parent.</summary>
    [Table(Name = "dbo.REC_Recursos")]
    public partial class REC_Recurso
    {
        private EntityRef<REC_TipoRecurso> _REC_TipoRecurso;
        private EntityRef<PLA_Zona> _PLA_Zona;
        private EntityRef<PAC_Persona> _PAC_Persona;

        /// <summary>
        /// The database generates the key. It reads 0 on a new object, and SubmitChanges fills it
        /// in after the insert.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }

        [Column]
        public string Nombre { get; set; }

        [Column]
        public int IDTipoRecurso { get; set; }

        /// <summary>
        /// Nullable, so a top-level resource has no parent. No association is mapped for it, so
        /// walking up the tree means querying by this ID.
        /// </summary>
        [Column]
        public int? IDRecursoPadre { get; set; }

        [Column]
        public string Configuracion { get; set; }

        [Column]
        public string NSerie { get; set; }

        [Column]
        public string Descripcion { get; set; }

        /// <summary>Zone where the resource is installed.</summary>
        [Column]
        public int? IDZona { get; set; }

        /// <summary>Person that the resource (a card...) belongs to.</summary>
        [Column]
        public int? IDPersona { get; set; }

        [Association(Storage = "_PLA_Zona", ThisKey = "IDZona", OtherKey = "ID", IsForeignKey = true)]
        public PLA_Zona PLA_Zona
        {
            get { return _PLA_Zona.Entity; }
            // Keeps the key column in step with the object: a zone with ID 4 sets IDZona to 4, and
            // null sets it back to null.
            set { _PLA_Zona.Entity = value; IDZona = value?.ID; }
        }

        [Association(Storage = "_PAC_Persona", ThisKey = "IDPersona", OtherKey = "ID", IsForeignKey = true)]
        public PAC_Persona PAC_Persona
        {
            get { return _PAC_Persona.Entity; }
            set { _PAC_Persona.Entity = value; IDPersona = value?.ID; }
        }

        [Association(Storage = "_REC_TipoRecurso", ThisKey = "IDTipoRecurso", OtherKey = "ID", IsForeignKey = true)]
        public REC_TipoRecurso REC_TipoRecurso
        {
            get { return _REC_TipoRecurso.Entity; }
            set
            {
                _REC_TipoRecurso.Entity = value;
                // IDTipoRecurso is a non-nullable int, so assigning null only drops the loaded
                // object and leaves the previous type ID in place.
                if (value != null)
                    IDTipoRecurso = value.ID;
            }
        }
    }

    /// <summary>A type of resource; the product's own types have negative IDs.</summary>
    [Table(Name = "dbo.REC_TipoRecursos")]
    public partial class REC_TipoRecurso
    {
        /// <summary>
        /// Not generated by the database, so whoever inserts a type must supply its ID.
        /// </summary>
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
