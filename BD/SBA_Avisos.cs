/*
 * Maps the notice engine's core tables onto LINQ to SQL. A notice fires one or more times; each
 * firing waits on pending actions and collects actions done, and live alarms can be repeated. The
 * notice row keeps destinations, schedule and extra data as XML columns, and helper methods move
 * the schedule and data objects into and out of those columns through PGObjetoSerializableXML.
 * Foreign-key setters copy the referenced ID on assignment, and the data context exposes the
 * firing, action and repeat tables.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Xml.Linq;
using PAComun.Clases.Areas.SistemaAvisos.Clases.SAProgramacionAviso;
using PAComun.SistemaAvisos;
using PGNucleo;

namespace BD
{
    /// <summary>What the notice engine (part 016) keeps of a notice: origin, reference, zone, texts, destinations, schedule, data.</summary>
    public partial class SBA_Aviso
    {
        private EntityRef<PLA_Zona> _PLA_Zona;
        private EntityRef<SBA_TipoAviso> _SBA_TipoAviso;
        /// <summary>
        /// Created without add or remove callbacks, so adding a firing here does not set that
        /// firing's SBA_Aviso; the firing's own setter is what copies IDAviso.
        /// </summary>
        private EntitySet<SBA_DisparoAviso> _SBA_DisparoAvisos = new EntitySet<SBA_DisparoAviso>();

        /// <summary>
        /// IDTipoAviso takes the SAT_TipoAviso.TiposAviso values, such as the task and alarm kinds
        /// named there.
        /// </summary>
        [Column] public int IDTipoAviso { get; set; }
        [Column] public int IDTipoAsignacion { get; set; }
        [Column] public int? IDTipoOrigen { get; set; }
        [Column] public int? IDOrigen { get; set; }
        [Column] public int? IDTipoReferencia { get; set; }
        [Column] public int? IDReferencia { get; set; }
        [Column] public int? IDZona { get; set; }
        [Column] public DateTime? FechaFinalizacion { get; set; }
        [Column] public string Texto { get; set; }
        [Column] public string TextoExtra { get; set; }
        [Column] public DateTime? HoraFinEsperada { get; set; }
        [Column] public int Prioridad { get; set; }
        /// <summary>
        /// UpdateCheck.Never keeps the XML columns out of the optimistic-concurrency check, since
        /// SQL Server cannot compare xml values in the WHERE clause of an update.
        /// </summary>
        [Column(UpdateCheck = UpdateCheck.Never)] public XElement Destinos { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)] public XElement Programacion { get; set; }
        [Column(UpdateCheck = UpdateCheck.Never)] public XElement DatosXml { get; set; }
        [Column] public int? IDTipoMotivoAccion { get; set; }
        [Column] public Guid? UUIDInterno { get; set; }
        [Column] public int? IDPersona_Alarma { get; set; }
        [Column] public int? IDPersona_Atencion { get; set; }
        [Column] public int? IDZona_Alarma { get; set; }
        [Column] public int? IDZona_Atencion { get; set; }

        [Association(Storage = "_PLA_Zona", ThisKey = "IDZona", OtherKey = "ID", IsForeignKey = true)]
        public PLA_Zona PLA_Zona
        {
            get { return _PLA_Zona.Entity; }
            // A zone with ID 9 sets IDZona to 9; null clears it.
            set { _PLA_Zona.Entity = value; IDZona = value?.ID; }
        }

        [Association(Storage = "_SBA_TipoAviso", ThisKey = "IDTipoAviso", OtherKey = "ID", IsForeignKey = true)]
        public SBA_TipoAviso SBA_TipoAviso
        {
            get { return _SBA_TipoAviso.Entity; }
            // IDTipoAviso is non-nullable, so assigning null drops the object and keeps the
            // previous type ID.
            set { _SBA_TipoAviso.Entity = value; if (value != null) IDTipoAviso = value.ID; }
        }

        [Association(Storage = "_SBA_DisparoAvisos", ThisKey = "ID", OtherKey = "IDAviso")]
        public EntitySet<SBA_DisparoAviso> SBA_DisparoAvisos
        {
            get { return _SBA_DisparoAvisos; }
            // Assign refills the existing set, so the instance that LINQ to SQL tracks stays the
            // same.
            set { _SBA_DisparoAvisos.Assign(value); }
        }

        public void EscribirDatosXml(SADatosAvisoXML datos)
        {
            // Serializes the object to an XML string and parses it into an element. Passing null
            // stores a null column, which LeerDatosXml reads back as null.
            DatosXml = datos == null ? null : XElement.Parse(PGObjetoSerializableXML.Serializar(datos));
        }

        public SADatosAvisoXML LeerDatosXml()
        {
            // Uses typed deserialization followed by a direct cast, so an object of another type
            // makes the cast throw, unlike LeerProgramacion.
            return DatosXml == null ? null : (SADatosAvisoXML)PGObjetoSerializableXML.Deserializar(typeof(SADatosAvisoXML), DatosXml.ToString());
        }

        public void EscribirProgramacion(SAProgramacionAviso programacion)
        {
            // Replaces the whole schedule element with the serialized form of the given schedule.
            Programacion = XElement.Parse(PGObjetoSerializableXML.Serializar(programacion));
        }

        public SAProgramacionAviso LeerProgramacion()
        {
            // Uses the untyped Deserializar and an as cast, so XML that yields another type
            // returns null, and so does an empty column.
            return Programacion == null ? null : PGObjetoSerializableXML.Deserializar(Programacion.ToString()) as SAProgramacionAviso;
        }
    }

    /// <summary>A firing of a notice, live until its last pending action is done.</summary>
    [Table(Name = "dbo.SBA_DisparoAvisos")]
    public partial class SBA_DisparoAviso
    {
        private EntityRef<SBA_Aviso> _SBA_Aviso;
        /// <summary>
        /// Like the notice's firings, created without callbacks, so an action added here keeps its
        /// own IDDisparoAviso as set.
        /// </summary>
        private EntitySet<SBA_AccionRealizada> _SBA_AccionRealizadas = new EntitySet<SBA_AccionRealizada>();

        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }
        [Column] public int IDAviso { get; set; }
        [Column] public DateTime Fecha { get; set; }
        [Column] public bool Vivo { get; set; }

        [Association(Storage = "_SBA_Aviso", ThisKey = "IDAviso", OtherKey = "ID", IsForeignKey = true)]
        public SBA_Aviso SBA_Aviso
        {
            get { return _SBA_Aviso.Entity; }
            // IDAviso is not nullable, so null leaves the previous notice ID, and a notice not yet
            // saved copies its ID of 0.
            set { _SBA_Aviso.Entity = value; if (value != null) IDAviso = value.ID; }
        }

        [Association(Storage = "_SBA_AccionRealizadas", ThisKey = "ID", OtherKey = "IDDisparoAviso")]
        public EntitySet<SBA_AccionRealizada> SBA_AccionRealizadas
        {
            get { return _SBA_AccionRealizadas; }
            set { _SBA_AccionRealizadas.Assign(value); }
        }
    }

    /// <summary>The action that a firing waits for, and for whom (Destinos: the actors, as XML).</summary>
    [Table(Name = "dbo.SBA_AccionPendientes")]
    public partial class SBA_AccionPendiente
    {
        private EntityRef<SBA_DisparoAviso> _SBA_DisparoAviso;

        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }
        [Column] public int IDDisparoAviso { get; set; }
        [Column] public int IDTipoAccion { get; set; }
        [Column] public DateTime Fecha { get; set; }
        [Column] public DateTime? FechaFinEsperada { get; set; }
        /// <summary>
        /// Excluded from the concurrency check for the same xml-comparison reason as the notice's
        /// XML columns.
        /// </summary>
        [Column(UpdateCheck = UpdateCheck.Never)] public XElement Destinos { get; set; }

        [Association(Storage = "_SBA_DisparoAviso", ThisKey = "IDDisparoAviso", OtherKey = "ID", IsForeignKey = true)]
        public SBA_DisparoAviso SBA_DisparoAviso
        {
            get { return _SBA_DisparoAviso.Entity; }
            set { _SBA_DisparoAviso.Entity = value; if (value != null) IDDisparoAviso = value.ID; }
        }
    }

    /// <summary>An action done on a firing: who, when, through which resource, with which reason.</summary>
    [Table(Name = "dbo.SBA_AccionRealizadas")]
    public partial class SBA_AccionRealizada
    {
        private EntityRef<SBA_DisparoAviso> _SBA_DisparoAviso;
        private EntityRef<SBA_TipoMotivoAccion> _SBA_TipoMotivoAccion;

        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }
        [Column] public int IDDisparoAviso { get; set; }
        [Column] public DateTime Fecha { get; set; }
        [Column] public int IDTipoAccion { get; set; }
        [Column] public int IDRealizador { get; set; }
        [Column] public int IDTipoRealizador { get; set; }
        [Column] public int? IDTipoReferencia { get; set; }
        [Column] public int? IDReferencia { get; set; }
        [Column] public int? IDRecursoMedio { get; set; }
        /// <summary>
        /// IDMotivoAccion is the foreign key behind SBA_TipoMotivoAccion, while IDTipoAccion has no
        /// association.
        /// </summary>
        [Column] public int? IDMotivoAccion { get; set; }
        [Column] public DateTime? FechaFinEsperada { get; set; }
        [Column] public string Observaciones { get; set; }

        [Association(Storage = "_SBA_DisparoAviso", ThisKey = "IDDisparoAviso", OtherKey = "ID", IsForeignKey = true)]
        public SBA_DisparoAviso SBA_DisparoAviso
        {
            get { return _SBA_DisparoAviso.Entity; }
            set { _SBA_DisparoAviso.Entity = value; if (value != null) IDDisparoAviso = value.ID; }
        }

        [Association(Storage = "_SBA_TipoMotivoAccion", ThisKey = "IDMotivoAccion", OtherKey = "ID", IsForeignKey = true)]
        public SBA_TipoMotivoAccion SBA_TipoMotivoAccion
        {
            get { return _SBA_TipoMotivoAccion.Entity; }
            // The reason key is nullable, so assigning null clears IDMotivoAccion, and a reason
            // with ID 21 sets it to 21.
            set { _SBA_TipoMotivoAccion.Entity = value; IDMotivoAccion = value?.ID; }
        }
    }

    /// <summary>A repeat (redisparo) of a live alarm: which firing, when.</summary>
    [Table(Name = "dbo.SBA_RedisparoAlarmas")]
    public partial class SBA_RedisparoAlarma
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }
        /// <summary>
        /// A plain firing ID with no association, so the firing is loaded by querying
        /// SBA_DisparoAvisos on this value.
        /// </summary>
        [Column] public int IDAlarma { get; set; }
        [Column] public DateTime Fecha { get; set; }
    }

    public partial class BDDataContext
    {
        public Table<SBA_DisparoAviso> SBA_DisparoAvisos => GetTable<SBA_DisparoAviso>();

        public Table<SBA_AccionPendiente> SBA_AccionPendientes => GetTable<SBA_AccionPendiente>();

        public Table<SBA_AccionRealizada> SBA_AccionRealizadas => GetTable<SBA_AccionRealizada>();

        public Table<SBA_RedisparoAlarma> SBA_RedisparoAlarmas => GetTable<SBA_RedisparoAlarma>();
    }
}
