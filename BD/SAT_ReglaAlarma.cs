/*
 * Maps alarm rules onto LINQ to SQL and exposes them through the data context. Each rule narrows
 * its scope by alarm type, resource type, resource, zone and calendar through nullable keys, and
 * carries its actions as XML text.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;

namespace BD
{
    /// <summary>
    /// An alarm rule: for alarms of a type, of a resource type or resource, in a zone (and its children), on the days of a
    /// calendar, do the actions of Configuracion (XML PAComun.ServicioAlarmas.ConfiguracionAccionesAlarma); rules apply
    /// in Orden.
    /// </summary>
    [Table(Name = "dbo.SAT_ReglaAlarmas")]
    public partial class SAT_ReglaAlarma
    {
        private EntityRef<SBA_TipoAlarma> _SBA_TipoAlarma;
        private EntityRef<REC_TipoRecurso> _REC_TipoRecurso;
        private EntityRef<REC_Recurso> _REC_Recurso;
        private EntityRef<PAC_Calendario> _PAC_Calendario;

        /// <summary>
        /// Database-generated; 0 until SubmitChanges inserts the rule and reads the key back.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }

        [Column]
        public int Orden { get; set; }

        /// <summary>
        /// Every filter key is nullable, so a single rule may set any combination of type,
        /// resource, calendar and zone.
        /// </summary>
        [Column]
        public int? IDTipoAlarma { get; set; }

        [Column]
        public int? IDTipoRecurso { get; set; }

        [Column]
        public int? IDRecurso { get; set; }

        [Column]
        public int? IDCalendario { get; set; }

        /// <summary>
        /// IDZona has no association property, so the zone is reached by querying on this ID rather
        /// than through a loaded object.
        /// </summary>
        [Column]
        public int? IDZona { get; set; }

        /// <summary>
        /// Stored as a plain string; the mapping does not parse the XML.
        /// </summary>
        [Column]
        public string Configuracion { get; set; }

        [Association(Storage = "_SBA_TipoAlarma", ThisKey = "IDTipoAlarma", OtherKey = "ID", IsForeignKey = true)]
        public SBA_TipoAlarma SBA_TipoAlarma
        {
            get { return _SBA_TipoAlarma.Entity; }
            // Each setter here copies the key of the assigned object: an alarm type with ID 15
            // sets IDTipoAlarma to 15, and null clears it.
            set { _SBA_TipoAlarma.Entity = value; IDTipoAlarma = value?.ID; }
        }

        [Association(Storage = "_REC_TipoRecurso", ThisKey = "IDTipoRecurso", OtherKey = "ID", IsForeignKey = true)]
        public REC_TipoRecurso REC_TipoRecurso
        {
            get { return _REC_TipoRecurso.Entity; }
            set { _REC_TipoRecurso.Entity = value; IDTipoRecurso = value?.ID; }
        }

        [Association(Storage = "_REC_Recurso", ThisKey = "IDRecurso", OtherKey = "ID", IsForeignKey = true)]
        public REC_Recurso REC_Recurso
        {
            get { return _REC_Recurso.Entity; }
            set { _REC_Recurso.Entity = value; IDRecurso = value?.ID; }
        }

        [Association(Storage = "_PAC_Calendario", ThisKey = "IDCalendario", OtherKey = "ID", IsForeignKey = true)]
        public PAC_Calendario PAC_Calendario
        {
            get { return _PAC_Calendario.Entity; }
            set { _PAC_Calendario.Entity = value; IDCalendario = value?.ID; }
        }
    }

    public partial class BDDataContext
    {
        public Table<SAT_ReglaAlarma> SAT_ReglaAlarmas => GetTable<SAT_ReglaAlarma>();
    }
}
