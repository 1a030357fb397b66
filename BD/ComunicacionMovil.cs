/*
 * Adds members to partial entity classes for the staff mobile app's service, and rebuilds one
 * database function in memory. Most members are associations that load lazily through the entity's
 * DataContext. SBA_TipoTrabajador's permission list instead opens its own context on each read.
 * PLA_LeerHabitacionClienteRangoFechas first collects the client's places whose assignments
 * overlap the dates, then maps each zone holding one of those places to its room.
 */
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;

namespace BD
{
    // What the staff mobile app's service (part 017) reads: persons' clients and remarks, zones' resources, users'
    // passwords and workers, the presence a firing was attended in, the touch-screen permissions of worker types.

    public partial class PAC_Persona
    {
        private EntityRef<CLI_Cliente> _CLI_Cliente;

        [Column] public string Observaciones { get; set; }

        /// <summary>
        /// A person has at most one client row. The key lives in CLI_Clientes.IDPersona, so this is
        /// null for a person who is not a client.
        /// </summary>
        [Association(Storage = "_CLI_Cliente", ThisKey = "ID", OtherKey = "IDPersona", IsUnique = true, IsForeignKey = false)]
        public CLI_Cliente CLI_Cliente
        {
            get { return _CLI_Cliente.Entity; }
            set { _CLI_Cliente.Entity = value; }
        }
    }

    public partial class PLA_Zona
    {
        private EntitySet<REC_Recurso> _REC_Recursos = new EntitySet<REC_Recurso>();

        /// <summary>
        /// Every resource whose IDZona equals this zone's ID.
        /// </summary>
        [Association(Storage = "_REC_Recursos", ThisKey = "ID", OtherKey = "IDZona")]
        public EntitySet<REC_Recurso> REC_Recursos
        {
            get { return _REC_Recursos; }
            set { _REC_Recursos.Assign(value); }
        }
    }

    public partial class PGT_Usuario
    {
        private EntitySet<TRA_Trabajador> _TRA_Trabajadors = new EntitySet<TRA_Trabajador>();

        /// <summary>The password as PGContraseña.Encriptar gives it.</summary>
        [Column] public string Password { get; set; }

        /// <summary>
        /// A user may have several workers linked through IDUsuario.
        /// </summary>
        [Association(Storage = "_TRA_Trabajadors", ThisKey = "ID", OtherKey = "IDUsuario")]
        public EntitySet<TRA_Trabajador> TRA_Trabajadors
        {
            get { return _TRA_Trabajadors; }
            set { _TRA_Trabajadors.Assign(value); }
        }
    }

    public partial class PGT_Usuario_Perfil
    {
        private EntityRef<PGT_Usuario> _PGT_Usuario;

        [Association(Storage = "_PGT_Usuario", ThisKey = "IDUsuario", OtherKey = "ID", IsForeignKey = true)]
        public PGT_Usuario PGT_Usuario
        {
            get { return _PGT_Usuario.Entity; }
            set { _PGT_Usuario.Entity = value; }
        }
    }

    public partial class TRA_GrupoTrabajador
    {
        private EntitySet<PGT_Usuario_Perfil> _PGT_Usuario_Perfils = new EntitySet<PGT_Usuario_Perfil>();

        /// <summary>
        /// The group's ID is matched against IDPerfil, so the group acts as a user profile here.
        /// </summary>
        [Association(Storage = "_PGT_Usuario_Perfils", ThisKey = "ID", OtherKey = "IDPerfil")]
        public EntitySet<PGT_Usuario_Perfil> PGT_Usuario_Perfils
        {
            get { return _PGT_Usuario_Perfils; }
            set { _PGT_Usuario_Perfils.Assign(value); }
        }

        /// <summary>The workers (IDPersona) whose users have the group's profile. Every caller passes false.</summary>
        public List<int> GetListaTrabajadores(bool incluirSubgrupos)
        {
            // This runs in memory over lazily loaded sets, so the group needs a live DataContext
            // unless those sets were already loaded. Links without a user are skipped, and
            // Distinct drops repeats while keeping first-seen order. For example, links to users
            // 5, 5 and 7, whose workers are 12, 12 and 30, give [12, 30].
            return PGT_Usuario_Perfils.Where(p => p.PGT_Usuario != null).SelectMany(p => p.PGT_Usuario.TRA_Trabajadors).Select(t => t.IDPersona).Distinct().ToList();
        }
    }

    public partial class TRA_Trabajador
    {
        /// <summary>
        /// Only a group flag equal to true counts. A null flag counts as not a supervisor, and a
        /// worker with no groups is neither kind of supervisor.
        /// </summary>
        public bool EsSupervisorGlobal => ListaGruposTrabajadores.Any(g => g.EsSupervisorGlobal == true);

        public bool EsSupervisorLocal => ListaGruposTrabajadores.Any(g => g.EsSupervisorLocal == true);
    }

    public partial class SBA_DisparoAviso
    {
        private EntitySet<SBA_Presencia_Atencion> _SBA_Presencia_Atencions = new EntitySet<SBA_Presencia_Atencion>();

        /// <summary>
        /// The presence attentions whose IDDisparo equals this firing's ID.
        /// </summary>
        [Association(Storage = "_SBA_Presencia_Atencions", ThisKey = "ID", OtherKey = "IDDisparo")]
        public EntitySet<SBA_Presencia_Atencion> SBA_Presencia_Atencions
        {
            get { return _SBA_Presencia_Atencions; }
            set { _SBA_Presencia_Atencions.Assign(value); }
        }
    }

    public partial class SBA_Presencia_Atencion
    {
        private EntityRef<SBA_Presencia> _SBA_Presencia;

        [Association(Storage = "_SBA_Presencia", ThisKey = "IDPresencia", OtherKey = "ID", IsForeignKey = true)]
        public SBA_Presencia SBA_Presencia
        {
            get { return _SBA_Presencia.Entity; }
            set { _SBA_Presencia.Entity = value; }
        }
    }

    /// <summary>A touch-screen permission (e.g. -18 choose patients, -19 see rooms among patients) of a worker type.</summary>
    [Table(Name = "dbo.SBA_PantallaTactilPermiso_TipoTrabajadors")]
    public partial class SBA_PantallaTactilPermiso_TipoTrabajador
    {
        /// <summary>
        /// Both columns form the key, so a worker type holds each permission once.
        /// </summary>
        [Column(IsPrimaryKey = true)] public int IDTipoTrabajador { get; set; }
        [Column(IsPrimaryKey = true)] public int IDTipoPermisoPantallaTactil { get; set; }
    }

    public partial class SBA_TipoTrabajador
    {
        /// <summary>
        /// This is the enum name for the ID; an ID that the enum does not define comes out as its
        /// number, so 99 gives "99".
        /// </summary>
        public string Nombre => ((EnumTipoSistema)ID).ToString();

        public List<SBA_PantallaTactilPermiso_TipoTrabajador> SBA_PantallaTactilPermiso_TipoTrabajadors
        {
            get
            {
                // This opens and disposes its own context on every read, so each access queries
                // the database again. The rows returned are not tracked by the caller's context,
                // so the caller's SubmitChanges does not save edits made to them.
                using (BDDataContext dc = new BDDataContext())
                    return dc.SBA_PantallaTactilPermiso_TipoTrabajadors.Where(x => x.IDTipoTrabajador == ID).ToList();
            }
        }
    }

    /// <summary>View: the places' assignments with the client's name.</summary>
    [Table(Name = "dbo.VPLA_AsignacionPlazas")]
    public partial class VPLA_AsignacionPlaza
    {
        /// <summary>
        /// No column is a key, so these view rows are read-only.
        /// </summary>
        [Column] public int? IDCliente { get; set; }
        [Column] public string Cliente { get; set; }
        [Column] public int IDPlaza { get; set; }
        [Column] public System.DateTime? FechaInicio { get; set; }
        [Column] public System.DateTime? FechaFin { get; set; }
    }

    /// <summary>A row of PLA_LeerHabitacionClienteRangoFechas.</summary>
    public partial class PLA_LeerHabitacionClienteRangoFechasResult
    {
        public int? IDHabitacion { get; set; }
    }

    public partial class BDDataContext
    {
        public Table<SBA_PantallaTactilPermiso_TipoTrabajador> SBA_PantallaTactilPermiso_TipoTrabajadors => GetTable<SBA_PantallaTactilPermiso_TipoTrabajador>();

        public Table<VPLA_AsignacionPlaza> VPLA_AsignacionPlazas => GetTable<VPLA_AsignacionPlaza>();

        /// <summary>
        /// The rooms the client had a place in between the dates: the zone holding the place, or its parent when that
        /// zone is not a room (IDTipoZona 1), a bed.
        /// </summary>
        public IEnumerable<PLA_LeerHabitacionClienteRangoFechasResult> PLA_LeerHabitacionClienteRangoFechas(int? idCliente, System.DateTime? desde, System.DateTime? hasta)
        {
            // An assignment counts when it starts on or before hasta and either has no end or ends
            // on or after desde. One running from day 1 to day 10 matches a range from day 5 to
            // day 20; one ending on day 4 does not. The place IDs are fetched first, so the zone
            // query can use them in an IN list.
            List<int> plazas = PLA_AsignacionPlazas.Where(a => a.IDCliente == idCliente && a.FechaInicio <= hasta && (a.FechaFin == null || a.FechaFin >= desde)).Select(a => a.IDPlaza).ToList();
            // Each zone holding a matched place gives its own row, so two beds of one room give
            // that room twice. A zone without a parent gives itself.
            return PLA_Zonas.Where(z => z.IDPlaza != null && plazas.Contains(z.IDPlaza.Value)).ToList()
                .Select(z => new PLA_LeerHabitacionClienteRangoFechasResult { IDHabitacion = z.IDTipoZona == 1 || z.IDPadre == null ? z.ID : z.IDPadre }).ToList();
        }
    }
}
