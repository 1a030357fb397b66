using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BD
{
    /// <summary>A punch incidence already notified: its type (1-5) and the scheduled and real punch it was about.</summary>
    [Table(Name = "dbo.PREA_Notificacion")]
    public partial class PREA_Notificacion
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }

        [Column]
        public int IDTipoEventoNotificacion { get; set; }

        [Column]
        public int? IDFichajeTeorico { get; set; }

        [Column]
        public int? IDFichajeReal { get; set; }

        [Column]
        public DateTime FechaNotificacion { get; set; }
    }

    /// <summary>
    /// A rule that notifies punch incidences of a type (for type 1, of one scheduled punch; for type 2, of one
    /// incidence type) by the actions in its XML Configuracion.
    /// </summary>
    [Table(Name = "dbo.PREA_ReglaNotificacion")]
    public partial class PREA_ReglaNotificacion
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }

        [Column]
        public int IDTipoEventoNotificacion { get; set; }

        [Column]
        public int? IDFichajeTeorico { get; set; }

        [Column]
        public int? IDTipoIncidencia { get; set; }

        [Column]
        public string Configuracion { get; set; }
    }

    public partial class BDDataContext
    {
        public Table<PREA_Notificacion> PREA_Notificacions => GetTable<PREA_Notificacion>();

        public Table<PREA_ReglaNotificacion> PREA_ReglaNotificacions => GetTable<PREA_ReglaNotificacion>();
    }
}
