/*
 * Maps the history of which person held each resource onto LINQ to SQL and adds its table to the
 * shared data context, so queries and inserts go through one change tracker.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BD
{
    /// <summary>Who a resource (a handset, a card) was assigned to, and when; the latest row is the current holder.</summary>
    [Table(Name = "dbo.REC_HistoricoAsignacionRecursos")]
    public partial class REC_HistoricoAsignacionRecurso
    {
        private EntityRef<PAC_Persona> _PAC_Persona;

        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }

        [Column]
        public int IDRecurso { get; set; }

        [Column]
        public DateTime Fecha { get; set; }

        [Column]
        public int? IDPersona { get; set; }

        [Association(Storage = "_PAC_Persona", ThisKey = "IDPersona", OtherKey = "ID", IsForeignKey = true)]
        public PAC_Persona PAC_Persona
        {
            get { return _PAC_Persona.Entity; }
            // Assigning a person also copies its ID: a person with ID 12 sets IDPersona to 12, and
            // null clears it. Rows loaded from the database fill the storage field directly and
            // skip this setter.
            set { _PAC_Persona.Entity = value; IDPersona = value?.ID; }
        }
    }

    public partial class BDDataContext
    {
        public Table<REC_HistoricoAsignacionRecurso> REC_HistoricoAsignacionRecursos => GetTable<REC_HistoricoAsignacionRecurso>();
    }
}
