using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BD
{
    /// <summary>A presence profile: free schedule or not, and how long an entry may stay pending before notice.</summary>
    [Table(Name = "dbo.PREA_Perfil")]
    public partial class PREA_Perfil
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }

        [Column]
        public bool EsHorarioLibre { get; set; }

        /// <summary>Minutes after a scheduled entry before its absence is notified.</summary>
        [Column]
        public int TiempoNotificacionFichajePendiente { get; set; }
    }

    /// <summary>The presence profile of a worker.</summary>
    [Table(Name = "dbo.PREA_Perfil_Trabajador")]
    public partial class PREA_Perfil_Trabajador
    {
        private EntityRef<PREA_Perfil> _PREA_Perfil;

        [Column(IsPrimaryKey = true)]
        public int IDTrabajador { get; set; }

        [Column]
        public int IDPerfil { get; set; }

        [Association(Storage = "_PREA_Perfil", ThisKey = "IDPerfil", OtherKey = "ID", IsForeignKey = true)]
        public PREA_Perfil PREA_Perfil
        {
            get { return _PREA_Perfil.Entity; }
            set
            {
                _PREA_Perfil.Entity = value;
                if (value != null)
                    IDPerfil = value.ID;
            }
        }
    }

    public partial class BDDataContext
    {
        public Table<PREA_Perfil> PREA_Perfils => GetTable<PREA_Perfil>();

        public Table<PREA_Perfil_Trabajador> PREA_Perfil_Trabajadors => GetTable<PREA_Perfil_Trabajador>();
    }
}
