/*
 * Maps the access-control tables and read-only views as LINQ to SQL entities, and adds columns and
 * associations to classes declared partially elsewhere. Most lookups follow one chain: PAC_Persona
 * to ACC_Persona to ACC_Perfil, then its ACC_Perfil_Recursos to REC_Recurso, and from a reader to
 * ACC_Lector_ZonasAccesos or, through ACT_Activo_Recurso, to the asset and its sightings. The
 * EntityRef and EntitySet fields load lazily through the owning context, so an entity read from
 * one BDDataContext should be navigated while that context is alive. The BDDataContext properties
 * at the end give the query roots, and LiberarRecurso only changes the in-memory graph.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BD
{
    // Tables and views that the access-control hubs' integration (part 031) reads and writes.

    public partial class ACC_Acceso
    {
        /// <summary>
        /// Both nullable, so an access row can be stored without a known reader or person.
        /// </summary>
        [Column] public int? IDRecurso { get; set; }
        [Column] public int? IDPersona { get; set; }
        [Column] public int IDTipoEstado { get; set; }
        /// <summary>
        /// A byte column: values must fit in 0 to 255.
        /// </summary>
        [Column] public byte IDTipoIdentificacion { get; set; }
        [Column] public bool Permitido { get; set; }
        [Column] public string Codigo { get; set; }
    }

    public partial class PREA_Fichaje
    {
        [Column] public int? IDRecursoLector { get; set; }
    }

    public partial class VREC_Persona_Tarjeta
    {
        [Column] public int IDRecurso { get; set; }
    }

    /// <summary>Access data of a person: the profile and until when it holds, and which phones open doors.</summary>
    [Table(Name = "dbo.ACC_Personas")]
    public partial class ACC_Persona
    {
        /// <summary>
        /// Left at its default; the first read of ACC_Perfil loads the profile through the context.
        /// </summary>
        private EntityRef<ACC_Perfil> _ACC_Perfil;

        /// <summary>
        /// The key is not generated by the database: it reuses the person's ID, so there is at most
        /// one row per person and the caller must set it before inserting.
        /// </summary>
        [Column(IsPrimaryKey = true)] public int IDPersona { get; set; }
        /// <summary>
        /// Null leaves the person with no profile, and ACC_Perfil then returns null.
        /// </summary>
        [Column] public int? IDPerfil { get; set; }
        [Column] public DateTime? FechaFin { get; set; }
        /// <summary>
        /// Each of these four flags pairs with one phone column of PAC_Persona (TelefonoFijo,
        /// TelefonoMovil, TelefonoTrabajo, TelefonoAdicional).
        /// </summary>
        [Column] public bool AccesoConTelefonoFijo { get; set; }
        [Column] public bool AccesoConTelefonoMovil { get; set; }
        [Column] public bool AccesoConTelefonoTrabajo { get; set; }
        [Column] public bool AccesoConTelefonoAdicional { get; set; }

        /// <summary>
        /// The setter only swaps the referenced entity; unlike some setters elsewhere here, it does
        /// not write IDPerfil itself.
        /// </summary>
        [Association(Storage = "_ACC_Perfil", ThisKey = "IDPerfil", OtherKey = "ID", IsForeignKey = true)]
        public ACC_Perfil ACC_Perfil { get { return _ACC_Perfil.Entity; } set { _ACC_Perfil.Entity = value; } }
    }

    /// <summary>An access profile: the readers (resources) it opens.</summary>
    [Table(Name = "dbo.ACC_Perfils")]
    public partial class ACC_Perfil
    {
        /// <summary>
        /// Created in the field initialiser, so the collection is never null, even for a profile
        /// built in memory.
        /// </summary>
        private EntitySet<ACC_Perfil_Recurso> _ACC_Perfil_Recursos = new EntitySet<ACC_Perfil_Recurso>();

        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)] public int ID { get; set; }
        [Column] public string Nombre { get; set; }

        /// <summary>
        /// The setter calls Assign, which replaces the contents of the existing set instead of
        /// replacing the set object.
        /// </summary>
        [Association(Storage = "_ACC_Perfil_Recursos", ThisKey = "ID", OtherKey = "IDPerfil")]
        public EntitySet<ACC_Perfil_Recurso> ACC_Perfil_Recursos { get { return _ACC_Perfil_Recursos; } set { _ACC_Perfil_Recursos.Assign(value); } }
    }

    [Table(Name = "dbo.ACC_Perfil_Recursos")]
    public partial class ACC_Perfil_Recurso
    {
        private EntityRef<REC_Recurso> _REC_Recurso;

        /// <summary>
        /// IDPerfil and IDRecurso together form the key, so one reader appears at most once per
        /// profile.
        /// </summary>
        [Column(IsPrimaryKey = true)] public int IDPerfil { get; set; }
        [Column(IsPrimaryKey = true)] public int IDRecurso { get; set; }

        [Association(Storage = "_REC_Recurso", ThisKey = "IDRecurso", OtherKey = "ID", IsForeignKey = true)]
        public REC_Recurso REC_Recurso { get { return _REC_Recurso.Entity; } set { _REC_Recurso.Entity = value; } }
    }

    /// <summary>The profile a person held from FechaInicio to FechaFin.</summary>
    [Table(Name = "dbo.ACC_HistoricoPerfilPersonas")]
    public partial class ACC_HistoricoPerfilPersona
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)] public int ID { get; set; }
        [Column] public int IDPersona { get; set; }
        /// <summary>
        /// Nullable: a history row can record a period without a profile.
        /// </summary>
        [Column] public int? IDPerfil { get; set; }
        [Column] public DateTime? FechaFin { get; set; }
    }

    /// <summary>The zone a reader leads into (IDZonaDestino; -2: the visitors' way out).</summary>
    [Table(Name = "dbo.ACC_Lector_ZonasAccesos")]
    public partial class ACC_Lector_ZonasAcceso
    {
        /// <summary>
        /// The reader is the whole key, so each reader has at most one destination row, although
        /// REC_Recurso exposes these rows as a set.
        /// </summary>
        [Column(IsPrimaryKey = true)] public int IDRecurso { get; set; }
        [Column] public int? IDZonaDestino { get; set; }
    }

    public partial class VIS_Visita
    {
        private EntitySet<VIS_VisitaPersona> _VIS_VisitaPersonas = new EntitySet<VIS_VisitaPersona>();

        /// <summary>
        /// One visit holds many visitor rows, joined on IDVisita.
        /// </summary>
        [Association(Storage = "_VIS_VisitaPersonas", ThisKey = "ID", OtherKey = "IDVisita")]
        public EntitySet<VIS_VisitaPersona> VIS_VisitaPersonas { get { return _VIS_VisitaPersonas; } set { _VIS_VisitaPersonas.Assign(value); } }
    }

    public partial class VIS_VisitaPersona
    {
        private EntityRef<VIS_Visita> _VIS_Visita;
        private EntityRef<PAC_Persona> _PAC_Persona;
        private EntityRef<ACC_HistoricoPerfilPersona> _ACC_HistoricoPerfilPersona;

        [Column] public int IDPersona { get; set; }
        [Column] public bool VisitaFinalizada { get; set; }
        /// <summary>When the visitor loses the profile: -1 on handing the card back, -10 on leaving.</summary>
        [Column] public int? EliminarPerfil { get; set; }
        /// <summary>
        /// Links the visitor to the profile-history row that the association below loads; null when
        /// no such row is tied to it.
        /// </summary>
        [Column] public int? IDHistoricoPerfilPersona { get; set; }

        [Association(Storage = "_VIS_Visita", ThisKey = "IDVisita", OtherKey = "ID", IsForeignKey = true)]
        public VIS_Visita VIS_Visita { get { return _VIS_Visita.Entity; } set { _VIS_Visita.Entity = value; } }

        [Association(Storage = "_PAC_Persona", ThisKey = "IDPersona", OtherKey = "ID", IsForeignKey = true)]
        public PAC_Persona PAC_Persona { get { return _PAC_Persona.Entity; } set { _PAC_Persona.Entity = value; } }

        /// <summary>
        /// The setter changes only the reference, not IDHistoricoPerfilPersona.
        /// </summary>
        [Association(Storage = "_ACC_HistoricoPerfilPersona", ThisKey = "IDHistoricoPerfilPersona", OtherKey = "ID", IsForeignKey = true)]
        public ACC_HistoricoPerfilPersona ACC_HistoricoPerfilPersona { get { return _ACC_HistoricoPerfilPersona.Entity; } set { _ACC_HistoricoPerfilPersona.Entity = value; } }
    }

    public partial class PAC_Persona
    {
        private EntityRef<ACC_Persona> _ACC_Persona;

        [Column] public string TelefonoFijo { get; set; }
        [Column] public string TelefonoMovil { get; set; }
        [Column] public string TelefonoTrabajo { get; set; }
        [Column] public string TelefonoAdicional { get; set; }

        /// <summary>
        /// PAC_Persona is the parent side here: its ID matches ACC_Persona's primary key, so this
        /// yields at most one row or null.
        /// </summary>
        [Association(Storage = "_ACC_Persona", ThisKey = "ID", OtherKey = "IDPersona")]
        public ACC_Persona ACC_Persona { get { return _ACC_Persona.Entity; } set { _ACC_Persona.Entity = value; } }
    }

    public partial class REC_Recurso
    {
        private EntitySet<ACC_Lector_ZonasAcceso> _ACC_Lector_ZonasAccesos = new EntitySet<ACC_Lector_ZonasAcceso>();
        /// <summary>
        /// The tag's asset link; ACT_Activo_Recurso is keyed by IDRecurso, so a resource carries at
        /// most one asset.
        /// </summary>
        private EntityRef<ACT_Activo_Recurso> _ACT_Activo_Recurso;

        [Association(Storage = "_ACC_Lector_ZonasAccesos", ThisKey = "ID", OtherKey = "IDRecurso")]
        public EntitySet<ACC_Lector_ZonasAcceso> ACC_Lector_ZonasAccesos { get { return _ACC_Lector_ZonasAccesos; } set { _ACC_Lector_ZonasAccesos.Assign(value); } }

        [Association(Storage = "_ACT_Activo_Recurso", ThisKey = "ID", OtherKey = "IDRecurso")]
        public ACT_Activo_Recurso ACT_Activo_Recurso { get { return _ACT_Activo_Recurso.Entity; } set { _ACT_Activo_Recurso.Entity = value; } }
    }

    /// <summary>An asset (equipment) that a tag carries, of a worker or user; FechaEnAlarma: since when it is stolen.</summary>
    [Table(Name = "dbo.ACT_Activos")]
    public partial class ACT_Activo
    {
        private EntityRef<TRA_Trabajador> _TRA_Trabajador;
        private EntitySet<ACT_Historico> _ACT_Historicos = new EntitySet<ACT_Historico>();

        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)] public int ID { get; set; }
        [Column] public string Descripcion { get; set; }
        /// <summary>
        /// Worker and user are both optional; the worker link joins on TRA_Trabajador.IDPersona,
        /// not on an ID column.
        /// </summary>
        [Column] public int? IDTrabajador { get; set; }
        [Column] public int? IDUsuario { get; set; }
        [Column] public DateTime? FechaEnAlarma { get; set; }

        /// <summary>
        /// Setting TRA_Trabajador changes the reference only; IDTrabajador is not written by this
        /// setter.
        /// </summary>
        [Association(Storage = "_TRA_Trabajador", ThisKey = "IDTrabajador", OtherKey = "IDPersona", IsForeignKey = true)]
        public TRA_Trabajador TRA_Trabajador { get { return _TRA_Trabajador.Entity; } set { _TRA_Trabajador.Entity = value; } }

        [Association(Storage = "_ACT_Historicos", ThisKey = "ID", OtherKey = "IDActivo")]
        public EntitySet<ACT_Historico> ACT_Historicos { get { return _ACT_Historicos; } set { _ACT_Historicos.Assign(value); } }
    }

    /// <summary>The tag (resource) of an asset.</summary>
    [Table(Name = "dbo.ACT_Activo_Recursos")]
    public partial class ACT_Activo_Recurso
    {
        private EntityRef<ACT_Activo> _ACT_Activo;

        /// <summary>
        /// Only the tag is the key, so one asset can have several tags while each tag points to one
        /// asset.
        /// </summary>
        [Column(IsPrimaryKey = true)] public int IDRecurso { get; set; }
        [Column] public int IDActivo { get; set; }

        [Association(Storage = "_ACT_Activo", ThisKey = "IDActivo", OtherKey = "ID", IsForeignKey = true)]
        public ACT_Activo ACT_Activo { get { return _ACT_Activo.Entity; } set { _ACT_Activo.Entity = value; } }
    }

    /// <summary>Where an asset was seen (the antenna that read its tag).</summary>
    [Table(Name = "dbo.ACT_Historicos")]
    public partial class ACT_Historico
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)] public int ID { get; set; }
        [Column] public int IDActivo { get; set; }
        /// <summary>
        /// Worker and user are stored on each sighting row, so later changes to the asset's owner
        /// leave past rows unchanged.
        /// </summary>
        [Column] public int? IDTrabajador { get; set; }
        [Column] public int? IDUsuario { get; set; }
        [Column] public DateTime Fecha { get; set; }
        /// <summary>
        /// Required, unlike the worker and user: every sighting names the antenna.
        /// </summary>
        [Column] public int IDRecursoAntena { get; set; }
    }

    /// <summary>Where a person was located, by a card read at a zoned reader.</summary>
    [Table(Name = "dbo.LOC_Localizacions")]
    public partial class LOC_Localizacion
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)] public int ID { get; set; }
        [Column] public DateTime Fecha { get; set; }
        /// <summary>
        /// Every link in a location row is nullable, so a row can be stored with only its date.
        /// </summary>
        [Column] public int? IDPersonaLocalizada { get; set; }
        [Column] public int? IDZona { get; set; }
        [Column] public int? IDRecursoTag { get; set; }
        [Column] public int? IDZonaPlano { get; set; }
        /// <summary>
        /// float maps to a single-precision column; X and Y may be null even when a zone is set.
        /// </summary>
        [Column] public float? X { get; set; }
        [Column] public float? Y { get; set; }
    }

    /// <summary>A special mark (a pass of someone's card at a reader) kept apart from the clock-ins.</summary>
    [Table(Name = "dbo.MAR_MarcaEspecials")]
    public partial class MAR_MarcaEspecial
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)] public int ID { get; set; }
        [Column] public DateTime Fecha { get; set; }
        [Column] public int? IDRecurso { get; set; }
        /// <summary>
        /// Nullable: a mark can be kept for a card with no matching worker.
        /// </summary>
        [Column] public int? IDTrabajador { get; set; }
        [Column] public string InformacionAdicional { get; set; }
        [Column] public bool Correcto { get; set; }
    }

    /// <summary>Extra fields of a managed table: the column (NombreCampo) shown as Etiqueta.</summary>
    [Table(Name = "dbo.PAC_Configuracion_CamposExtras")]
    public partial class PAC_Configuracion_CamposExtra
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)] public int ID { get; set; }
        /// <summary>
        /// Tabla and NombreCampo are plain strings with no link to the schema, so a renamed column
        /// is not caught here.
        /// </summary>
        [Column] public string Tabla { get; set; }
        [Column] public string Etiqueta { get; set; }
        [Column] public string NombreCampo { get; set; }
    }

    /// <summary>View: the vehicle tags of each person.</summary>
    [Table(Name = "dbo.VREC_Persona_TAGVehiculos")]
    public partial class VREC_Persona_TAGVehiculo
    {
        /// <summary>
        /// These view entities declare no primary key, so LINQ to SQL can read them but rejects
        /// inserts, updates and deletes on them.
        /// </summary>
        [Column] public int? IDPersona { get; set; }
        /// <summary>
        /// A person can have several rows, one per resource, and IDPersona may be null.
        /// </summary>
        [Column] public int IDRecurso { get; set; }
        [Column] public string Codigo { get; set; }
    }

    /// <summary>View: the location tags of each person.</summary>
    [Table(Name = "dbo.VREC_Persona_TAGLocalizacions")]
    public partial class VREC_Persona_TAGLocalizacion
    {
        [Column] public int? IDPersona { get; set; }
        [Column] public int IDRecurso { get; set; }
        [Column] public string Codigo { get; set; }
    }

    /// <summary>View: the UCR cards of each person.</summary>
    [Table(Name = "dbo.VREC_Persona_UCRs")]
    public partial class VREC_Persona_UCR
    {
        [Column] public int? IDPersona { get; set; }
        [Column] public int IDRecurso { get; set; }
        [Column] public string Codigo { get; set; }
    }

    public partial class BDDataContext
    {
        /// <summary>
        /// Query roots for the tables and views above; each call goes through GetTable on this
        /// context.
        /// </summary>
        public Table<ACC_Persona> ACC_Personas => GetTable<ACC_Persona>();
        public Table<ACC_Perfil> ACC_Perfils => GetTable<ACC_Perfil>();
        public Table<ACC_Perfil_Recurso> ACC_Perfil_Recursos => GetTable<ACC_Perfil_Recurso>();
        public Table<ACC_HistoricoPerfilPersona> ACC_HistoricoPerfilPersonas => GetTable<ACC_HistoricoPerfilPersona>();
        public Table<ACC_Lector_ZonasAcceso> ACC_Lector_ZonasAccesos => GetTable<ACC_Lector_ZonasAcceso>();
        public Table<ACT_Activo> ACT_Activos => GetTable<ACT_Activo>();
        public Table<ACT_Activo_Recurso> ACT_Activo_Recursos => GetTable<ACT_Activo_Recurso>();
        public Table<ACT_Historico> ACT_Historicos => GetTable<ACT_Historico>();
        public Table<LOC_Localizacion> LOC_Localizacions => GetTable<LOC_Localizacion>();
        public Table<MAR_MarcaEspecial> MAR_MarcaEspecials => GetTable<MAR_MarcaEspecial>();
        public Table<PAC_Configuracion_CamposExtra> PAC_Configuracion_CamposExtras => GetTable<PAC_Configuracion_CamposExtra>();
        public Table<VREC_Persona_TAGVehiculo> VREC_Persona_TAGVehiculos => GetTable<VREC_Persona_TAGVehiculo>();
        public Table<VREC_Persona_TAGLocalizacion> VREC_Persona_TAGLocalizacions => GetTable<VREC_Persona_TAGLocalizacion>();
        public Table<VREC_Persona_UCR> VREC_Persona_UCRs => GetTable<VREC_Persona_UCR>();
    }
}

namespace BD
{
    public partial class PLA_Zona
    {
        /// <summary>XML drawing settings of the zone (PAComun.Zonas.PLAConfiguracionZona).</summary>
        [Column] public string Configuracion { get; set; }
    }
}

namespace BD
{
    public partial class REC_Recurso
    {
        /// <summary>Frees an assignable resource (a card): it no longer belongs to anyone.</summary>
        public void LiberarRecurso()
        {
            // Only the link on the entity changes; it reaches the database only when the caller
            // submits the context.
            PAC_Persona = null;
        }
    }
}
