/*
 * Links contractor companies to their kinds and to a responsible worker. A company holds its kinds
 * as CTT_Empresa_Tipo rows; each row is a pair of company and kind, and that pair also forms the
 * row's key. Each row reaches the kind's name through CTT_TipoEmpresa. The worker link joins
 * IDTrabajador to the worker's IDPersona.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BD
{
    /// <summary>A contractor company's types and the worker in charge of it (part 041's company list).</summary>
    public partial class CTT_Empresa
    {
        private EntitySet<CTT_Empresa_Tipo> _CTT_Empresa_Tipos = new EntitySet<CTT_Empresa_Tipo>();
        private EntityRef<TRA_Trabajador> _TRA_Trabajador;

        /// <summary>
        /// This is null when no worker is in charge; it joins TRA_Trabajador.IDPersona, not an ID
        /// column.
        /// </summary>
        [Column]
        public int? IDTrabajador { get; set; }

        [Association(Storage = "_CTT_Empresa_Tipos", ThisKey = "ID", OtherKey = "IDEmpresa")]
        public EntitySet<CTT_Empresa_Tipo> CTT_Empresa_Tipos { get { return _CTT_Empresa_Tipos; } set { _CTT_Empresa_Tipos.Assign(value); } }

        [Association(Storage = "_TRA_Trabajador", ThisKey = "IDTrabajador", OtherKey = "IDPersona", IsForeignKey = true)]
        public TRA_Trabajador TRA_Trabajador { get { return _TRA_Trabajador.Entity; } set { _TRA_Trabajador.Entity = value; } }
    }

    /// <summary>A type (CTT_TipoEmpresa) that a company has.</summary>
    [Table(Name = "dbo.CTT_Empresa_Tipos")]
    public partial class CTT_Empresa_Tipo
    {
        private EntityRef<CTT_TipoEmpresa> _CTT_TipoEmpresa;

        /// <summary>
        /// Both columns form the key, so one company cannot hold the same kind in two rows.
        /// </summary>
        [Column(IsPrimaryKey = true)]
        public int IDEmpresa { get; set; }

        [Column(IsPrimaryKey = true)]
        public int IDTipoEmpresa { get; set; }

        [Association(Storage = "_CTT_TipoEmpresa", ThisKey = "IDTipoEmpresa", OtherKey = "ID", IsForeignKey = true)]
        public CTT_TipoEmpresa CTT_TipoEmpresa { get { return _CTT_TipoEmpresa.Entity; } set { _CTT_TipoEmpresa.Entity = value; } }
    }

    /// <summary>A kind of contractor company.</summary>
    [Table(Name = "dbo.CTT_TipoEmpresas")]
    public partial class CTT_TipoEmpresa
    {
        /// <summary>
        /// The database fills this in on insert, and AutoSync copies it back.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }

        [Column]
        public string Nombre { get; set; }
    }

    public partial class BDDataContext
    {
        public Table<CTT_Empresa_Tipo> CTT_Empresa_Tipos => GetTable<CTT_Empresa_Tipo>();

        public Table<CTT_TipoEmpresa> CTT_TipoEmpresas => GetTable<CTT_TipoEmpresa>();
    }
}
