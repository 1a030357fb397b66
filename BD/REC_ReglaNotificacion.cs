/*
 * Maps notification rules, the incidence types they refer to, a read-only view of incidences
 * joined to their names, and an extra end-date column of the incidence entity onto LINQ to SQL.
 * Rules reference an incidence type and a resource type through nullable keys, so a rule can leave
 * either unset. The data context exposes the rule, type and view tables.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BD
{
    /// <summary>A rule that says how pending incidences of a type (and of a resource type) are notified: its actions are XML (PAComun.Clases.ConfiguracionAccionesNotificacion).</summary>
    [Table(Name = "dbo.REC_ReglaNotificacions")]
    public partial class REC_ReglaNotificacion
    {
        private EntityRef<REC_TipoRecurso> _REC_TipoRecurso;
        private EntityRef<REC_TipoIncidencia> _REC_TipoIncidencia;

        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }

        [Column]
        public int Orden { get; set; }

        [Column]
        public int? IDTipoIncidencia { get; set; }

        [Column]
        public int? IDTipoRecurso { get; set; }

        /// <summary>
        /// Raw XML text kept as a string; turning it into the actions object is left to whoever
        /// reads the rule.
        /// </summary>
        [Column]
        public string Configuracion { get; set; }

        /// <summary>
        /// Reads the resource type whose ID equals IDTipoRecurso; when the rule comes from the
        /// database, the type is loaded through that column.
        /// </summary>
        [Association(Storage = "_REC_TipoRecurso", ThisKey = "IDTipoRecurso", OtherKey = "ID", IsForeignKey = true)]
        public REC_TipoRecurso REC_TipoRecurso
        {
            get { return _REC_TipoRecurso.Entity; }
            set { _REC_TipoRecurso.Entity = value; }
        }

        [Association(Storage = "_REC_TipoIncidencia", ThisKey = "IDTipoIncidencia", OtherKey = "ID", IsForeignKey = true)]
        public REC_TipoIncidencia REC_TipoIncidencia
        {
            get { return _REC_TipoIncidencia.Entity; }
            set { _REC_TipoIncidencia.Entity = value; }
        }
    }

    /// <summary>A type of incidence of the resources.</summary>
    [Table(Name = "dbo.REC_TipoIncidencias")]
    public partial class REC_TipoIncidencia
    {
        [Column(IsPrimaryKey = true)]
        public int ID { get; set; }

        [Column]
        public string Nombre { get; set; }
    }

    /// <summary>View: an incidence with the names of its type, resource, resource type and zone.</summary>
    [Table(Name = "dbo.VREC_Incidencias")]
    public partial class VREC_Incidencia
    {
        /// <summary>
        /// Marking the view's key as primary key lets LINQ to SQL track identity, so the same
        /// incidence read twice through one context yields one object.
        /// </summary>
        [Column(IsPrimaryKey = true)]
        public int ID { get; set; }

        [Column]
        public DateTime FechaInicio { get; set; }

        [Column]
        public DateTime FechaUltimoMensaje { get; set; }

        [Column]
        public DateTime? FechaFinalizacion { get; set; }

        [Column]
        public int Contador { get; set; }

        [Column]
        public int? IDTipoIncidencia { get; set; }

        [Column]
        public string Incidencia { get; set; }

        [Column]
        public int? IDTipoRecurso { get; set; }

        [Column]
        public string TipoRecurso { get; set; }

        [Column]
        public string Recurso { get; set; }

        [Column]
        public string Zona { get; set; }

        [Column]
        public string Observaciones { get; set; }
    }

    public partial class REC_Incidencia
    {
        /// <summary>
        /// This partial declaration adds a nullable end-date column. LINQ to SQL reads the Column
        /// attributes of all partial declarations, since they compile into one class.
        /// </summary>
        [Column]
        public DateTime? FechaFinalizacion { get; set; }
    }

    public partial class BDDataContext
    {
        public Table<REC_ReglaNotificacion> REC_ReglaNotificacions => GetTable<REC_ReglaNotificacion>();

        public Table<REC_TipoIncidencia> REC_TipoIncidencias => GetTable<REC_TipoIncidencia>();

        public Table<VREC_Incidencia> VREC_Incidencias => GetTable<VREC_Incidencia>();
    }
}
