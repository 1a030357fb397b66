/*
 * Maps location tables (antenna firmware, location profiles, their zones, companion groups and
 * calendar rules) and a view of zone rectangles, adds columns and associations to partial entities
 * declared elsewhere, and exposes the new tables on BDDataContext. Each class's properties bind to
 * columns through LINQ to SQL attributes, and each association reads its foreign key from the
 * ThisKey column. PAC_AplicaReglaCalendario and PLA_LeerPlazasCliente compute in C# what the
 * file's comments describe as a SQL function and a stored procedure. The first loads one rule and
 * compares its dates at once; the second only builds a query, which runs when the caller
 * enumerates it.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;

namespace BD
{
    /// <summary>Antenna firmware loaded for a device type (part 035).</summary>
    [Table(Name = "dbo.LOC_Firmwares")]
    public partial class LOC_Firmware
    {
        /// <summary>
        /// The device type is the whole key, so the table holds at most one firmware per device
        /// type.
        /// </summary>
        [Column(IsPrimaryKey = true)] public int IDTipoDispositivo { get; set; }
        [Column] public string Version { get; set; }
        [Column] public DateTime? FechaCarga { get; set; }
        [Column] public DateTime FechaFichero { get; set; }
        [Column] public Binary Firmware { get; set; }
    }

    /// <summary>A location profile: the zones allowed or forbidden to whoever holds it.</summary>
    [Table(Name = "dbo.LOC_Perfils")]
    public partial class LOC_Perfil
    {
        /// <summary>
        /// The database fills in ID, and AutoSync.OnInsert copies it back into the object once
        /// SubmitChanges inserts the row.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)] public int ID { get; set; }
        [Column] public string Nombre { get; set; }
        /// <summary>Seconds a holder may stay outside every allowed zone.</summary>
        [Column] public int MaxTiempoFueraDeZonasPermitidas { get; set; }
    }

    /// <summary>The global and individual location profiles of a person.</summary>
    [Table(Name = "dbo.LOC_Perfil_Personas")]
    public partial class LOC_Perfil_Persona
    {
        /// <summary>
        /// Two references to the same LOC_Perfil table: this one follows IDPerfil (the global
        /// profile), the next one follows IDPerfilIndividual.
        /// </summary>
        private EntityRef<LOC_Perfil> _LOC_Perfil;
        private EntityRef<LOC_Perfil> _IDPerfilIndividualLOC_Perfil;

        /// <summary>
        /// IDPersona is the only key, so a person has at most one row; either profile may be null.
        /// </summary>
        [Column(IsPrimaryKey = true)] public int IDPersona { get; set; }
        [Column] public int? IDPerfil { get; set; }
        [Column] public int? IDPerfilIndividual { get; set; }

        /// <summary>
        /// The setter only replaces the referenced entity; it does not write IDPerfil itself.
        /// </summary>
        [Association(Storage = "_LOC_Perfil", ThisKey = "IDPerfil", OtherKey = "ID", IsForeignKey = true)]
        public LOC_Perfil LOC_Perfil { get { return _LOC_Perfil.Entity; } set { _LOC_Perfil.Entity = value; } }

        [Association(Storage = "_IDPerfilIndividualLOC_Perfil", ThisKey = "IDPerfilIndividual", OtherKey = "ID", IsForeignKey = true)]
        public LOC_Perfil IDPerfilIndividualLOC_Perfil { get { return _IDPerfilIndividualLOC_Perfil.Entity; } set { _IDPerfilIndividualLOC_Perfil.Entity = value; } }
    }

    /// <summary>The global and individual location profiles of a resource (an asset's tag).</summary>
    [Table(Name = "dbo.LOC_Perfil_Recursos")]
    public partial class LOC_Perfil_Recurso
    {
        private EntityRef<LOC_Perfil> _LOC_Perfil;
        private EntityRef<LOC_Perfil> _IDPerfilIndividualLOC_Perfil;

        /// <summary>
        /// One row per resource, keyed by IDRecurso alone.
        /// </summary>
        [Column(IsPrimaryKey = true)] public int IDRecurso { get; set; }
        [Column] public int? IDPerfil { get; set; }
        [Column] public int? IDPerfilIndividual { get; set; }

        [Association(Storage = "_LOC_Perfil", ThisKey = "IDPerfil", OtherKey = "ID", IsForeignKey = true)]
        public LOC_Perfil LOC_Perfil { get { return _LOC_Perfil.Entity; } set { _LOC_Perfil.Entity = value; } }

        [Association(Storage = "_IDPerfilIndividualLOC_Perfil", ThisKey = "IDPerfilIndividual", OtherKey = "ID", IsForeignKey = true)]
        public LOC_Perfil IDPerfilIndividualLOC_Perfil { get { return _IDPerfilIndividualLOC_Perfil.Entity; } set { _IDPerfilIndividualLOC_Perfil.Entity = value; } }
    }

    /// <summary>A zone of a profile: allowed or not, the longest stay before an alarm, and the calendar when it applies.</summary>
    [Table(Name = "dbo.LOC_Perfil_Zonas")]
    public partial class LOC_Perfil_Zona
    {
        private EntityRef<PAC_Calendario> _PAC_Calendario;

        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)] public int ID { get; set; }
        [Column] public int IDPerfil { get; set; }
        [Column] public int IDZona { get; set; }
        [Column] public bool Permitida { get; set; }
        /// <summary>
        /// Nullable: a zone may have no stay limit. A null IDCalendario also means no calendar, for
        /// which PAC_EsDiaDeCalendario returns null.
        /// </summary>
        [Column] public int? MaxTiempoParaAlarma { get; set; }
        [Column] public int? IDCalendario { get; set; }

        [Association(Storage = "_PAC_Calendario", ThisKey = "IDCalendario", OtherKey = "ID", IsForeignKey = true)]
        public PAC_Calendario PAC_Calendario { get { return _PAC_Calendario.Entity; } set { _PAC_Calendario.Entity = value; } }
    }

    /// <summary>A group of companions of a profile.</summary>
    [Table(Name = "dbo.LOC_Perfil_GrupoAcompañAntes")]
    public partial class LOC_Perfil_GrupoAcompañAnte
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)] public int ID { get; set; }
        [Column] public int IDPerfil { get; set; }
        [Column] public int IDGrupo { get; set; }
    }

    /// <summary>A rule of a calendar: it applies from FechaInicio to FechaFin (open ends always apply).</summary>
    [Table(Name = "dbo.PAC_ReglaCalendarios")]
    public partial class PAC_ReglaCalendario
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)] public int ID { get; set; }
        [Column] public int IDCalendario { get; set; }
        [Column] public int Orden { get; set; }
        [Column] public DateTime? FechaInicio { get; set; }
        [Column] public DateTime? FechaFin { get; set; }
    }

    public partial class PAC_Calendario
    {
        /// <summary>
        /// The set is built without attach or detach actions, so adding a rule to it does not
        /// itself write the rule's IDCalendario, unlike the garment's log set.
        /// </summary>
        private EntitySet<PAC_ReglaCalendario> _PAC_ReglaCalendarios = new EntitySet<PAC_ReglaCalendario>();

        [Association(Storage = "_PAC_ReglaCalendarios", ThisKey = "ID", OtherKey = "IDCalendario")]
        public EntitySet<PAC_ReglaCalendario> PAC_ReglaCalendarios { get { return _PAC_ReglaCalendarios; } set { _PAC_ReglaCalendarios.Assign(value); } }
    }

    /// <summary>View: the rectangle of each zone on the plan it is drawn on (rows of PLA_PosicionZonaEnPlanos).</summary>
    [Table(Name = "dbo.VPLA_PosicionZonaEnPlanos")]
    public partial class VPLA_PosicionZonaEnPlano
    {
        /// <summary>
        /// No column is marked as key, so LINQ to SQL can read these rows but refuses to insert,
        /// update or delete them.
        /// </summary>
        [Column] public int ID { get; set; }
        [Column] public int IDPlano { get; set; }
        [Column] public int Posicion { get; set; }
        [Column] public double X { get; set; }
        [Column] public double Y { get; set; }
        [Column] public double Width { get; set; }
        [Column] public double Height { get; set; }
    }

    public partial class PLA_Zona
    {
        /// <summary>
        /// Holds the loaded image for the PAC_Imagen association below.
        /// </summary>
        private EntityRef<PAC_Imagen> _PAC_Imagen;

        /// <summary>The plan image of the zone.</summary>
        [Column] public int? IDImagen { get; set; }

        /// <summary>
        /// Unlike the profile associations, the setter also writes the key: assigning null clears
        /// IDImagen, and assigning an image copies its ID.
        /// </summary>
        [Association(Storage = "_PAC_Imagen", ThisKey = "IDImagen", OtherKey = "ID", IsForeignKey = true)]
        public PAC_Imagen PAC_Imagen { get { return _PAC_Imagen.Entity; } set { _PAC_Imagen.Entity = value; IDImagen = value?.ID; } }

        /// <summary>The zone is a floor: it holds a plan of its own.</summary>
        public bool EsPlano => PAComun.ExtensionBD.LeerConfiguracion(this).TienePlano;
    }

    public partial class PAC_Imagen
    {
        /// <summary>Size of the picture in pixels, when known without reading it.</summary>
        [Column] public int? TamX { get; set; }
        /// <summary>
        /// Null along with TamX when the size is not known.
        /// </summary>
        [Column] public int? TamY { get; set; }
    }

    public partial class LOC_Localizacion
    {
        private EntityRef<PLA_Zona> _PLA_Zona;

        /// <summary>The resource (an asset) that carries the tag.</summary>
        [Column] public int? IDRecursoLocalizado { get; set; }

        /// <summary>
        /// The setter keeps IDZona in step with the assigned zone, and sets it to null when the
        /// zone is null.
        /// </summary>
        [Association(Storage = "_PLA_Zona", ThisKey = "IDZona", OtherKey = "ID", IsForeignKey = true)]
        public PLA_Zona PLA_Zona { get { return _PLA_Zona.Entity; } set { _PLA_Zona.Entity = value; IDZona = value?.ID; } }
    }

    public partial class VLOC_Recurso
    {
        /// <summary>
        /// Both coordinates are null when the resource has no position.
        /// </summary>
        [Column] public double? X { get; set; }
        [Column] public double? Y { get; set; }
        [Column] public int? IDRecursoTag { get; set; }
    }

    public partial class VLOC_Persona
    {
        [Column] public double? X { get; set; }
        [Column] public double? Y { get; set; }
        [Column] public int? IDRecursoTag { get; set; }
    }

    public partial class BDDataContext
    {
        /// <summary>
        /// Each property calls GetTable again; the context hands back the same table object for a
        /// given entity type.
        /// </summary>
        public Table<LOC_Firmware> LOC_Firmwares => GetTable<LOC_Firmware>();
        public Table<LOC_Perfil> LOC_Perfils => GetTable<LOC_Perfil>();
        public Table<LOC_Perfil_Persona> LOC_Perfil_Personas => GetTable<LOC_Perfil_Persona>();
        public Table<LOC_Perfil_Recurso> LOC_Perfil_Recursos => GetTable<LOC_Perfil_Recurso>();
        public Table<LOC_Perfil_Zona> LOC_Perfil_Zonas => GetTable<LOC_Perfil_Zona>();
        public Table<LOC_Perfil_GrupoAcompañAnte> LOC_Perfil_GrupoAcompañAntes => GetTable<LOC_Perfil_GrupoAcompañAnte>();
        public Table<PAC_ReglaCalendario> PAC_ReglaCalendarios => GetTable<PAC_ReglaCalendario>();
        public Table<VPLA_PosicionZonaEnPlano> VPLA_PosicionZonaEnPlanos => GetTable<VPLA_PosicionZonaEnPlano>();

        /// <summary>SQL function: whether the calendar rule applies at fecha (null: no such rule).</summary>
        public bool? PAC_AplicaReglaCalendario(int idRegla, DateTime fecha)
        {
            // Runs a query for the rule, unless the context already tracks a rule with that ID.
            PAC_ReglaCalendario regla = PAC_ReglaCalendarios.FirstOrDefault(x => x.ID == idRegla);
            if (regla == null)
                return null;
            // Both bounds are inclusive and include the time of day. For example, with FechaFin at
            // midnight and fecha at 10:00 on that same day, the rule does not apply. A null bound
            // is caught before its comparison, so open ends always pass.
            return (regla.FechaInicio == null || regla.FechaInicio <= fecha) && (regla.FechaFin == null || fecha <= regla.FechaFin);
        }

        /// <summary>Stored procedure: the places of the client (idPlaza -1: any) open at fecha.</summary>
        public IQueryable<PLA_AsignacionPlaza> PLA_LeerPlazasCliente(int idCliente, int idPlaza, DateTime fecha)
        {
            // Only builds the query; the database runs it when the result is enumerated. With
            // idPlaza at -1 the place filter drops out, and any other value must match exactly. A
            // null FechaFin keeps an assignment open, and both date bounds accept fecha itself.
            return PLA_AsignacionPlazas.Where(x => x.IDCliente == idCliente && (idPlaza == -1 || x.IDPlaza == idPlaza)
                && x.FechaInicio <= fecha && (x.FechaFin == null || x.FechaFin >= fecha));
        }
    }
}
