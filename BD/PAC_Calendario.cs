using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;

namespace BD
{
    /// <summary>A calendar: a named set of days.</summary>
    [Table(Name = "dbo.PAC_Calendarios")]
    public partial class PAC_Calendario
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }

        [Column]
        public string Nombre { get; set; }
    }

    /// <summary>A day of a calendar.</summary>
    [Table(Name = "dbo.PAC_CalendarioDias")]
    public partial class PAC_CalendarioDia
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }

        [Column]
        public int IDCalendario { get; set; }

        [Column]
        public DateTime Fecha { get; set; }
    }

    public partial class BDDataContext
    {
        public Table<PAC_Calendario> PAC_Calendarios => GetTable<PAC_Calendario>();

        public Table<PAC_CalendarioDia> PAC_CalendarioDias => GetTable<PAC_CalendarioDia>();

        /// <summary>SQL function: whether the day of fecha is a day of the calendar (null without a calendar).</summary>
        public bool? PAC_EsDiaDeCalendario(int? idCalendario, DateTime? fecha)
        {
            if (!idCalendario.HasValue || !fecha.HasValue)
                return null;
            DateTime dia = fecha.Value.Date;
            DateTime siguiente = dia.AddDays(1);
            return PAC_CalendarioDias.Any(d => d.IDCalendario == idCalendario.Value && d.Fecha >= dia && d.Fecha < siguiente);
        }
    }
}
