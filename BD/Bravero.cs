/*
 * Maps the reader-integration tables and views onto LINQ to SQL entities, and rebuilds two
 * database functions in memory. The per-vendor person rows (VIR_Persona, ZK_Persona, SUP_Persona,
 * KIM_Persona) are keyed by IDPersona, so a person has at most one row per vendor, and PAC_Persona
 * reaches the Virdi and ZKTeco rows through one-to-one associations. ACC_LeerPermisosLector walks
 * a reader's profile links and picks a calendar for each. It asks PAC_DiasEnCalendario for that
 * calendar's days and repeats them for every person of the profile. Both functions need a live
 * context, since they issue further queries and read associations lazily.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;

namespace BD
{
    // Tables, views and functions of the time-attendance and access-control integration (part 030): the Bravero
    // terminals' people (VKIM_*, KIM_Personas), the Virdi (VIR_*), ZKTeco (ZK_*) and Suprema keypad (SUP_Personas)
    // readers' people and prints, the readers' permitted windows.

    /// <summary>Fixed codes of the access and attendance records.</summary>
    public static class AppBD
    {
        /// <summary>
        /// These are plain int constants, not an enum, so they compare directly with int columns
        /// such as VREC_Persona_Tarjeta.IDTipoRecurso without casts.
        /// </summary>
        public static class TIPO_RECURSO { public const int RFID = -2, Mifare = -202; }
        public enum ACC_TipoIdentificacion { RFID = 1 }
        /// <summary>
        /// These carry the same numbers as ACC_TipoEstado.EnumTipoSistema; a change to one has to
        /// be made to the other, or the two stop naming the same IDTipoEstado values.
        /// </summary>
        public enum ACC_TipoEstado { Permitido = 1, DenegadoDesconocido = 2, Denegado = 3, PermitidoDesconocido = 5 }
        public enum SUP_TipoIdentificacion { Tarjeta = 0, TarjetaPIN = 1 }
    }

    /// <summary>How a person identified at a reader (ACC_Accesos/PREA_Fichaje.IDTipoIdentificacion).</summary>
    public partial class ACC_TipoIdentificacion
    {
        /// <summary>
        /// This is separate from AppBD.ACC_TipoIdentificacion, which only defines RFID; both give
        /// the value 1 to the card.
        /// </summary>
        public enum EnumTipoSistema { Desconocido = 0, Tarjeta = 1, Huella = 2, PIN = 3, Manual = 4, Multiple = 5 }
    }

    /// <summary>The state of an access (ACC_Accesos.IDTipoEstado).</summary>
    public partial class ACC_TipoEstado
    {
        public enum EnumTipoSistema { Permitido = 1, DenegadoDesconocido = 2, Denegado = 3, PermitidoDesconocido = 5 }
    }

    public partial class PREA_TipoIncidencia
    {
        [Column] public string Codigo { get; set; }
        [Column] public string Nombre { get; set; }
        [Column] public bool ActivarSalida { get; set; }
        [Column] public string CodigoVirdi { get; set; }
        [Column] public int? CodigoZKTeco { get; set; }
    }

    public partial class VREC_Persona_Tarjeta
    {
        [Column] public int IDTipoRecurso { get; set; }
    }

    public partial class ACC_Persona
    {
        private EntityRef<PAC_Persona> _PAC_Persona;

        [Column] public DateTime? FechaInicio { get; set; }
        [Column] public int Vigente { get; set; }

        [Association(Storage = "_PAC_Persona", ThisKey = "IDPersona", OtherKey = "ID", IsForeignKey = true)]
        public PAC_Persona PAC_Persona { get { return _PAC_Persona.Entity; } set { _PAC_Persona.Entity = value; } }
    }

    public partial class ACC_Perfil
    {
        private EntitySet<ACC_Persona> _ACC_Personas = new EntitySet<ACC_Persona>();
        private EntityRef<PAC_Calendario> _PAC_Calendario;

        /// <summary>
        /// IDCalendario may be null; ACC_LeerPermisosLector then finds no calendar for the profile,
        /// unless the profile-reader link supplies one.
        /// </summary>
        [Column] public int? IDCalendario { get; set; }

        [Association(Storage = "_ACC_Personas", ThisKey = "ID", OtherKey = "IDPerfil")]
        public EntitySet<ACC_Persona> ACC_Personas { get { return _ACC_Personas; } set { _ACC_Personas.Assign(value); } }

        [Association(Storage = "_PAC_Calendario", ThisKey = "IDCalendario", OtherKey = "ID", IsForeignKey = true)]
        public PAC_Calendario PAC_Calendario { get { return _PAC_Calendario.Entity; } set { _PAC_Calendario.Entity = value; } }
    }

    public partial class ACC_Perfil_Recurso
    {
        private EntityRef<ACC_Perfil> _ACC_Perfil;
        private EntityRef<PAC_Calendario> _PAC_Calendario;

        /// <summary>
        /// ACC_LeerPermisosLector uses this before the profile's own IDCalendario; when it is null,
        /// the profile's calendar is used instead.
        /// </summary>
        [Column] public int? IDCalendario { get; set; }

        [Association(Storage = "_ACC_Perfil", ThisKey = "IDPerfil", OtherKey = "ID", IsForeignKey = true)]
        public ACC_Perfil ACC_Perfil { get { return _ACC_Perfil.Entity; } set { _ACC_Perfil.Entity = value; } }

        [Association(Storage = "_PAC_Calendario", ThisKey = "IDCalendario", OtherKey = "ID", IsForeignKey = true)]
        public PAC_Calendario PAC_Calendario { get { return _PAC_Calendario.Entity; } set { _PAC_Calendario.Entity = value; } }
    }

    /// <summary>A calendar day's permitted window in minutes of the day (none: the whole day).</summary>
    public partial class PAC_CalendarioDia
    {
        /// <summary>
        /// Minutes are counted from midnight, so 0 to 1440 spans the whole day;
        /// PAC_DiasEnCalendario turns nulls into those two bounds.
        /// </summary>
        [Column] public int? MinutoInicio { get; set; }
        [Column] public int? MinutoFin { get; set; }
    }

    public partial class PAC_DiasEnCalendarioResult
    {
        /// <summary>
        /// This class is filled in memory by PAC_DiasEnCalendario and is not mapped to a table;
        /// after that method runs, MinutoInicio and MinutoFin are never null.
        /// </summary>
        public DateTime? Fecha { get; set; }
        public int? MinutoInicio { get; set; }
        public int? MinutoFin { get; set; }
    }

    public partial class ACC_LeerPermisosLectorResult
    {
        /// <summary>
        /// There is one row per person and day; a person gets one set of rows for each profile link
        /// that opens the reader.
        /// </summary>
        public int? IDPersona { get; set; }
        public DateTime? Fecha { get; set; }
        public int? MinutoInicio { get; set; }
        public int? MinutoFin { get; set; }
    }

    public partial class PAC_Persona
    {
        /// <summary>
        /// This is one-to-one: VIR_Personas and ZK_Personas are keyed by IDPersona, so a person has
        /// at most one row in each; the reference is null when the person has no row there.
        /// </summary>
        private EntityRef<VIR_Persona> _VIR_Persona;
        private EntityRef<ZK_Persona> _ZK_Persona;
        private EntitySet<REC_Recurso> _REC_Recursos = new EntitySet<REC_Recurso>();

        [Association(Storage = "_REC_Recursos", ThisKey = "ID", OtherKey = "IDPersona")]
        public EntitySet<REC_Recurso> REC_Recursos { get { return _REC_Recursos; } set { _REC_Recursos.Assign(value); } }

        [Association(Storage = "_VIR_Persona", ThisKey = "ID", OtherKey = "IDPersona", IsUnique = true, IsForeignKey = false)]
        public VIR_Persona VIR_Persona { get { return _VIR_Persona.Entity; } set { _VIR_Persona.Entity = value; } }

        [Association(Storage = "_ZK_Persona", ThisKey = "ID", OtherKey = "IDPersona", IsUnique = true, IsForeignKey = false)]
        public ZK_Persona ZK_Persona { get { return _ZK_Persona.Entity; } set { _ZK_Persona.Entity = value; } }
    }

    public partial class TRA_Trabajador
    {
        private EntityRef<PLA_Zona> _SedeAsociada;

        /// <summary>
        /// IDSede joins PLA_Zona.ID; when it is null, SedeAsociada is null too.
        /// </summary>
        [Column] public int? IDSede { get; set; }

        /// <summary>The site (a zone) the worker belongs to.</summary>
        [Association(Storage = "_SedeAsociada", ThisKey = "IDSede", OtherKey = "ID", IsForeignKey = true)]
        public PLA_Zona SedeAsociada { get { return _SedeAsociada.Entity; } set { _SedeAsociada.Entity = value; } }
    }

    /// <summary>A person's card codes for attendance (the cards of workers).</summary>
    [Table(Name = "dbo.VPREA_Persona_Tarjetas")]
    public partial class VPREA_Persona_Tarjeta
    {
        /// <summary>
        /// No column is marked as a key, so LINQ to SQL can read these rows but SubmitChanges
        /// cannot insert, update or delete them; the same holds for the VKIM views below.
        /// </summary>
        [Column] public int? IDPersona { get; set; }
        [Column] public string Codigo { get; set; }
    }

    /// <summary>How a person identifies at the Suprema keypad readers (ModoIdentificacion: SUP_TipoIdentificacion).</summary>
    [Table(Name = "dbo.SUP_Personas")]
    public partial class SUP_Persona
    {
        /// <summary>
        /// This is both the primary key and the person's ID, so a person has at most one keypad
        /// setting.
        /// </summary>
        [Column(IsPrimaryKey = true)] public int IDPersona { get; set; }
        [Column] public int ModoIdentificacion { get; set; }
    }

    /// <summary>A person's settings on the Virdi readers.</summary>
    [Table(Name = "dbo.VIR_Personas")]
    public partial class VIR_Persona
    {
        private EntityRef<PAC_Persona> _PAC_Persona;

        [Column(IsPrimaryKey = true)] public int IDPersona { get; set; }
        [Column] public bool FichajeConHuella { get; set; }
        [Column] public bool FichajeConPIN { get; set; }
        [Column] public bool FichajeConTarjeta { get; set; }
        [Column] public bool? UsarTodosMecanismos { get; set; }
        [Column] public bool EsAdministradorVirdi { get; set; }
        [Column] public bool AltaDiferida { get; set; }

        [Association(Storage = "_PAC_Persona", ThisKey = "IDPersona", OtherKey = "ID", IsForeignKey = true)]
        public PAC_Persona PAC_Persona { get { return _PAC_Persona.Entity; } set { _PAC_Persona.Entity = value; } }
    }

    /// <summary>A Virdi fingerprint of a person (DatosHuella: Huella_Virdi as XML).</summary>
    [Table(Name = "dbo.VIR_Huellas")]
    public partial class VIR_Huella
    {
        /// <summary>
        /// New rows are added with ID left at 0; the database fills it in, and AutoSync copies the
        /// value back after the insert.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)] public int ID { get; set; }
        [Column] public int IDPersona { get; set; }
        [Column] public int FingerID { get; set; }
        [Column] public string DatosHuella { get; set; }
    }

    /// <summary>A person's settings on the ZKTeco readers.</summary>
    [Table(Name = "dbo.ZK_Personas")]
    public partial class ZK_Persona
    {
        private EntityRef<PAC_Persona> _PAC_Persona;
        private EntitySet<ZK_Huella> _ZK_Huellas;

        /// <summary>
        /// The EntitySet callbacks keep both sides in step. Adding a print to ZK_Huellas sets its
        /// ZK_Persona, and that setter copies this person's IDPersona into the print. Removing the
        /// print sets ZK_Persona to null.
        /// </summary>
        public ZK_Persona()
        {
            _ZK_Huellas = new EntitySet<ZK_Huella>(h => h.ZK_Persona = this, h => h.ZK_Persona = null);
        }

        /// <summary>
        /// This key is shared with ZK_Huella.IDPersona through the association below.
        /// </summary>
        [Column(IsPrimaryKey = true)] public int IDPersona { get; set; }
        [Column] public bool AltaDiferida { get; set; }
        [Column] public bool FichajeConHuella { get; set; }
        [Column] public bool FichajeConPIN { get; set; }
        [Column] public bool FichajeConTarjeta { get; set; }
        [Column] public bool EsAdministrador { get; set; }
        [Column] public int EstiloVerificacion { get; set; }

        [Association(Storage = "_PAC_Persona", ThisKey = "IDPersona", OtherKey = "ID", IsForeignKey = true)]
        public PAC_Persona PAC_Persona { get { return _PAC_Persona.Entity; } set { _PAC_Persona.Entity = value; } }

        [Association(Storage = "_ZK_Huellas", ThisKey = "IDPersona", OtherKey = "IDPersona")]
        public EntitySet<ZK_Huella> ZK_Huellas { get { return _ZK_Huellas; } set { _ZK_Huellas.Assign(value); } }
    }

    /// <summary>A ZKTeco fingerprint template of a person.</summary>
    [Table(Name = "dbo.ZK_Huellas")]
    public partial class ZK_Huella
    {
        private EntityRef<ZK_Persona> _ZK_Persona;

        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)] public int ID { get; set; }
        [Column] public int IDPersona { get; set; }
        [Column] public int FingerID { get; set; }
        [Column] public string Plantilla { get; set; }

        [Association(Storage = "_ZK_Persona", ThisKey = "IDPersona", OtherKey = "IDPersona", IsForeignKey = true)]
        public ZK_Persona ZK_Persona
        {
            get { return _ZK_Persona.Entity; }
            // The key is copied only when a persona is given, so clearing the reference keeps the
            // old IDPersona. For example, a print moved from persona 8 to persona 12 ends with
            // IDPersona 12, and setting it to null afterwards leaves 12.
            set { _ZK_Persona.Entity = value; if (value != null) IDPersona = value.IDPersona; }
        }
    }

    /// <summary>A person's fingerprint as the Bravero terminals keep it.</summary>
    [Table(Name = "dbo.KIM_Personas")]
    public partial class KIM_Persona
    {
        /// <summary>
        /// Keyed by IDPersona, so the terminals hold one stored print per person.
        /// </summary>
        [Column(IsPrimaryKey = true)] public int IDPersona { get; set; }
        [Column] public Binary DatosHuella { get; set; }
    }

    /// <summary>The workers sent to the Bravero attendance terminals (FichaConHuella: 0 card, 1 print, 2 both).</summary>
    [Table(Name = "dbo.VKIM_PREA_Personas")]
    public partial class VKIM_PREA_Persona
    {
        /// <summary>
        /// IDPersona is not marked as a key here either, so these view rows are read-only through
        /// the context.
        /// </summary>
        [Column] public int IDPersona { get; set; }
        [Column] public int? IDSede { get; set; }
        [Column] public int FichaConHuella { get; set; }
        [Column] public Binary DatosHuella { get; set; }
        [Column] public string PIN { get; set; }
        [Column] public string CodigoAlta { get; set; }
        [Column] public string CodigoTarjeta { get; set; }
    }

    /// <summary>The people sent to a Bravero access terminal (IDLector) through their profiles.</summary>
    [Table(Name = "dbo.VKIM_ACC_Personas")]
    public partial class VKIM_ACC_Persona
    {
        [Column] public int IDPersona { get; set; }
        [Column] public int IDLector { get; set; }
        [Column] public int FichaConHuella { get; set; }
        [Column] public Binary DatosHuella { get; set; }
        [Column] public string Pin { get; set; }
        [Column] public string CodigoAlta { get; set; }
        [Column] public string CodigoTarjeta { get; set; }
    }

    public partial class BDDataContext
    {
        /// <summary>
        /// Each property asks the context for its table on every read; a query built from it runs
        /// only when it is enumerated.
        /// </summary>
        public Table<VPREA_Persona_Tarjeta> VPREA_Persona_Tarjetas => GetTable<VPREA_Persona_Tarjeta>();
        public Table<SUP_Persona> SUP_Personas => GetTable<SUP_Persona>();
        public Table<VIR_Persona> VIR_Personas => GetTable<VIR_Persona>();
        public Table<VIR_Huella> VIR_Huellas => GetTable<VIR_Huella>();
        public Table<ZK_Persona> ZK_Personas => GetTable<ZK_Persona>();
        public Table<ZK_Huella> ZK_Huellas => GetTable<ZK_Huella>();
        public Table<KIM_Persona> KIM_Personas => GetTable<KIM_Persona>();
        public Table<VKIM_PREA_Persona> VKIM_PREA_Personas => GetTable<VKIM_PREA_Persona>();
        public Table<VKIM_ACC_Persona> VKIM_ACC_Personas => GetTable<VKIM_ACC_Persona>();

        /// <summary>SQL function: the days of the calendar from desde to hasta, each with its permitted window (whole day
        /// when the day gives none).</summary>
        public IEnumerable<PAC_DiasEnCalendarioResult> PAC_DiasEnCalendario(int? idCalendario, DateTime? desde, DateTime? hasta)
        {
            // desde and hasta must have values, because .Value is read when the query runs. The
            // range takes whole days, from desde's midnight up to but not including the midnight
            // after hasta. So desde on day 3 at 15:00 and hasta on day 5 at 08:00 give days 3, 4
            // and 5. The rows are fetched with ToList before the Select, so the defaults are
            // applied in memory: a day with neither minute gives 0 to 1440 (24 × 60), and a day
            // with only MinutoFin 600 gives 0 to 600.
            return PAC_CalendarioDias.Where(d => d.IDCalendario == idCalendario && d.Fecha >= desde.Value.Date && d.Fecha < hasta.Value.Date.AddDays(1)).ToList()
                .Select(d => new PAC_DiasEnCalendarioResult { Fecha = d.Fecha, MinutoInicio = d.MinutoInicio ?? 0, MinutoFin = d.MinutoFin ?? 24 * 60 }).ToList();
        }

        /// <summary>SQL function: for each person whose profile opens the reader, the windows of its calendar (that of
        /// the profile-reader link, else the profile's) from desde to hasta; profiles without a calendar give none.</summary>
        public IEnumerable<ACC_LeerPermisosLectorResult> ACC_LeerPermisosLector(int? idLector, DateTime? desde, DateTime? hasta)
        {
            var resultado = new List<ACC_LeerPermisosLectorResult>();
            // The link list is fetched with ToList, so the later queries and lazy loads do not run
            // while this query's reader is still open.
            foreach (ACC_Perfil_Recurso pr in ACC_Perfil_Recursos.Where(x => x.IDRecurso == idLector).ToList())
            {
                // The link's calendar wins over the profile's. A link with calendar 7 on a profile
                // with calendar 3 uses 7; a link with none uses 3; when both are null, the link is
                // skipped.
                int? idCalendario = pr.IDCalendario ?? pr.ACC_Perfil?.IDCalendario;
                if (idCalendario == null)
                {
                    continue;
                }
                // The days are fetched once per link and shared by all persons of that link's
                // profile.
                var dias = PAC_DiasEnCalendario(idCalendario, desde, hasta).ToList();
                // Every ACC_Persona row with the profile's IDPerfil is taken as it stands.
                foreach (ACC_Persona persona in ACC_Personas.Where(x => x.IDPerfil == pr.IDPerfil).ToList())
                {
                    // Each person gets a copy of every day, so 2 persons and 3 days give 6 rows. A
                    // person in two profiles that both open the reader gets the days of each, so
                    // their dates may repeat.
                    resultado.AddRange(dias.Select(d => new ACC_LeerPermisosLectorResult { IDPersona = persona.IDPersona, Fecha = d.Fecha, MinutoInicio = d.MinutoInicio, MinutoFin = d.MinutoFin }));
                }
            }
            // The result is empty when the reader has no links, or when none of its links yields a
            // calendar.
            return resultado;
        }
    }
}
