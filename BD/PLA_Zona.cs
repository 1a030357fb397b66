using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Reflection;

namespace BD
{
    /// <summary>A zone of the plans (centre, floor, room, bed...), under its parent zone; a bed zone holds a place (plaza).</summary>
    [Table(Name = "dbo.PLA_Zonas")]
    public partial class PLA_Zona
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }

        [Column]
        public string Nombre { get; set; }

        [Column]
        public int? IDPadre { get; set; }

        [Column]
        public int? IDPlaza { get; set; }

        /// <summary>1: a room.</summary>
        [Column]
        public int? IDTipoZona { get; set; }

        private EntityRef<PLA_Zona> _IDPadrePLA_Zona;

        [Association(Storage = "_IDPadrePLA_Zona", ThisKey = "IDPadre", OtherKey = "ID", IsForeignKey = true)]
        public PLA_Zona IDPadrePLA_Zona
        {
            get { return _IDPadrePLA_Zona.Entity; }
            set { _IDPadrePLA_Zona.Entity = value; IDPadre = value?.ID; }
        }
    }

    /// <summary>View: the clients whose place is (now) in each zone.</summary>
    [Table(Name = "dbo.VPLA_ClienteZonas")]
    public partial class VPLA_ClienteZona
    {
        [Column]
        public int IDZona { get; set; }

        [Column]
        public int IDCliente { get; set; }
    }

    /// <summary>A row of PLA_LeerZonasHijas.</summary>
    public partial class PLA_LeerZonasHijasResult
    {
        [Column]
        public int? IDZona { get; set; }
    }

    public partial class BDDataContext
    {
        public Table<PLA_Zona> PLA_Zonas => GetTable<PLA_Zona>();

        public Table<VPLA_ClienteZona> VPLA_ClienteZonas => GetTable<VPLA_ClienteZona>();

        /// <summary>SQL table function (the view PLA_LeerZonasHijas in BD.sql): the zones below idZona, at any depth.</summary>
        [Function(Name = "dbo.PLA_LeerZonasHijas", IsComposable = true)]
        public IQueryable<PLA_LeerZonasHijasResult> PLA_LeerZonasHijas([Parameter(DbType = "Int")] int? idZona)
        {
            return CreateMethodCallQuery<PLA_LeerZonasHijasResult>(this, (MethodInfo)MethodBase.GetCurrentMethod(), idZona);
        }
    }
}
