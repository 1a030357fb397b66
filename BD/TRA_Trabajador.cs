/*
 * Maps the worker table for LINQ to SQL, keyed by the person's ID, and adds it to the shared data
 * context. Each worker links to its scheduled punches and to its single presence profile link,
 * from which PerfilPresenciaAsociado reads the profile.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BD
{
    /// <summary>A worker: the person IDPersona, with its scheduled punches and its presence profile.</summary>
    [Table(Name = "dbo.TRA_Trabajador")]
    public partial class TRA_Trabajador
    {
        /// <summary>
        /// Created without callbacks, so adding a punch does not set its IDTrabajador.
        /// </summary>
        private EntitySet<PREA_FichajeTeorico> _PREA_FichajeTeoricos = new EntitySet<PREA_FichajeTeorico>();
        private EntityRef<PREA_Perfil_Trabajador> _PREA_Perfil_Trabajador;

        [Column(IsPrimaryKey = true)]
        public int IDPersona { get; set; }

        [Column]
        public string NombreCompleto { get; set; }

        [Association(Storage = "_PREA_FichajeTeoricos", ThisKey = "IDPersona", OtherKey = "IDTrabajador")]
        public EntitySet<PREA_FichajeTeorico> PREA_FichajeTeoricos
        {
            get { return _PREA_FichajeTeoricos; }
            set { _PREA_FichajeTeoricos.Assign(value); }
        }

        /// <summary>
        /// IsUnique makes this one-to-one: at most one profile link per worker, matched on
        /// IDTrabajador.
        /// </summary>
        [Association(Storage = "_PREA_Perfil_Trabajador", ThisKey = "IDPersona", OtherKey = "IDTrabajador", IsUnique = true, IsForeignKey = false)]
        public PREA_Perfil_Trabajador PREA_Perfil_Trabajador
        {
            get { return _PREA_Perfil_Trabajador.Entity; }
            set { _PREA_Perfil_Trabajador.Entity = value; }
        }

        /// <summary>The presence profile given to the worker, or null.</summary>
        public PREA_Perfil PerfilPresenciaAsociado
        {
            // Null when no profile link exists; otherwise the link's PREA_Perfil.
            get { return PREA_Perfil_Trabajador?.PREA_Perfil; }
        }
    }

    public partial class BDDataContext
    {
        public Table<TRA_Trabajador> TRA_Trabajadors => GetTable<TRA_Trabajador>();
    }
}
