using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BD
{
    /// <summary>A laundry garment, known by the code of its UHF tag; the rest of it is in LAV_Lavanderia.cs.</summary>
    [Table(Name = "dbo.LAV_Prenda")]
    public partial class LAV_Prenda
    {
        private readonly EntitySet<LAV_Log> _LAV_Logs;

        public LAV_Prenda()
        {
            _LAV_Logs = new EntitySet<LAV_Log>(l => l.LAV_Prenda = this, l => l.LAV_Prenda = null);
        }

        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }

        [Column]
        public string IDTag { get; set; }

        [Association(Storage = "_LAV_Logs", ThisKey = "ID", OtherKey = "IDPrenda")]
        public EntitySet<LAV_Log> LAV_Logs
        {
            get { return _LAV_Logs; }
            set { _LAV_Logs.Assign(value); }
        }
    }

    /// <summary>A state that a garment took (read by an antenna, or set by hand), when.</summary>
    [Table(Name = "dbo.LAV_Log")]
    public partial class LAV_Log
    {
        private EntityRef<LAV_Prenda> _LAV_Prenda;

        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }

        [Column]
        public int IDPrenda { get; set; }

        [Column]
        public DateTime Fecha { get; set; }

        [Column]
        public int IDEstado { get; set; }

        [Column]
        public int? IDAntena { get; set; }

        [Column]
        public int? IDUsuario { get; set; }

        [Column]
        public int? IDPlazaReposo { get; set; }

        /// <summary>As LINQ to SQL's generated setters: moves the log from its old garment's set to the new one's.</summary>
        [Association(Storage = "_LAV_Prenda", ThisKey = "IDPrenda", OtherKey = "ID", IsForeignKey = true)]
        public LAV_Prenda LAV_Prenda
        {
            get { return _LAV_Prenda.Entity; }
            set
            {
                LAV_Prenda anterior = _LAV_Prenda.Entity;
                if (anterior == value && _LAV_Prenda.HasLoadedOrAssignedValue)
                    return;
                if (anterior != null)
                {
                    _LAV_Prenda.Entity = null;
                    anterior.LAV_Logs.Remove(this);
                }
                _LAV_Prenda.Entity = value;
                if (value != null)
                {
                    value.LAV_Logs.Add(this);
                    IDPrenda = value.ID;
                }
            }
        }
    }

    public partial class BDDataContext
    {
        public Table<LAV_Prenda> LAV_Prendas => GetTable<LAV_Prenda>();

        public Table<LAV_Log> LAV_Logs => GetTable<LAV_Log>();
    }
}
