/*
 * Maps worker groups, their alarm settings, program users and the profiles given to users, and
 * links each worker to its person and its user. A group's ID is the ID of the profile it stands
 * for, because a user's profile reaches its group where IDPerfil equals the group's ID.
 * ListaGruposTrabajadores follows the chain from the worker to its user, then to that user's
 * profiles, then to each profile's group, and drops profiles that have no group. For example, a
 * user with profiles 3 and 7, where only 3 has a group row, gives a list holding group 3. A worker
 * with no user gets an empty list.
 */
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;

namespace BD
{
    /// <summary>A group of workers: the profile (PGT_Usuario_Perfil.IDPerfil) of the workers' users.</summary>
    [Table(Name = "dbo.TRA_GrupoTrabajadors")]
    public partial class TRA_GrupoTrabajador
    {
        /// <summary>
        /// Joined on IDGrupoTrabajador, which is the primary key of the settings table, so this set
        /// holds at most one row.
        /// </summary>
        private EntitySet<SAT_GrupoTrabajador> _SAT_GrupoTrabajadors = new EntitySet<SAT_GrupoTrabajador>();

        /// <summary>
        /// The database does not generate this ID, and it must equal the profile's ID for
        /// PGT_Usuario_Perfil to find the group.
        /// </summary>
        [Column(IsPrimaryKey = true)]
        public int ID { get; set; }

        [Association(Storage = "_SAT_GrupoTrabajadors", ThisKey = "ID", OtherKey = "IDGrupoTrabajador")]
        public EntitySet<SAT_GrupoTrabajador> SAT_GrupoTrabajadors
        {
            get { return _SAT_GrupoTrabajadors; }
            set { _SAT_GrupoTrabajadors.Assign(value); }
        }
    }

    /// <summary>The alarm settings of a group of workers (XML PAComun.ServicioAlarmas.ConfiguracionGrupoTrabajador).</summary>
    [Table(Name = "dbo.SAT_GrupoTrabajadors")]
    public partial class SAT_GrupoTrabajador
    {
        [Column(IsPrimaryKey = true)]
        public int IDGrupoTrabajador { get; set; }

        /// <summary>
        /// Stored as raw XML, which nothing here reads.
        /// </summary>
        [Column]
        public string Configuracion { get; set; }
    }

    /// <summary>A user of the program (a worker may have one), with its profiles.</summary>
    [Table(Name = "dbo.PGT_Usuarios")]
    public partial class PGT_Usuario
    {
        /// <summary>
        /// Created without callbacks, so adding a profile does not set its IDUsuario.
        /// </summary>
        private EntitySet<PGT_Usuario_Perfil> _PGT_Usuario_Perfils = new EntitySet<PGT_Usuario_Perfil>();

        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }

        [Association(Storage = "_PGT_Usuario_Perfils", ThisKey = "ID", OtherKey = "IDUsuario")]
        public EntitySet<PGT_Usuario_Perfil> PGT_Usuario_Perfils
        {
            get { return _PGT_Usuario_Perfils; }
            set { _PGT_Usuario_Perfils.Assign(value); }
        }
    }

    /// <summary>A profile given to a user.</summary>
    [Table(Name = "dbo.PGT_Usuario_Perfils")]
    public partial class PGT_Usuario_Perfil
    {
        private EntityRef<TRA_GrupoTrabajador> _TRA_GrupoTrabajador;

        /// <summary>
        /// IDUsuario and IDPerfil together form the key, so a profile is given to a user at most
        /// once.
        /// </summary>
        [Column(IsPrimaryKey = true)]
        public int IDUsuario { get; set; }

        [Column(IsPrimaryKey = true)]
        public int IDPerfil { get; set; }

        /// <summary>
        /// Null for a profile that has no group row with the same ID.
        /// </summary>
        [Association(Storage = "_TRA_GrupoTrabajador", ThisKey = "IDPerfil", OtherKey = "ID", IsForeignKey = true)]
        public TRA_GrupoTrabajador TRA_GrupoTrabajador
        {
            get { return _TRA_GrupoTrabajador.Entity; }
            set { _TRA_GrupoTrabajador.Entity = value; }
        }
    }

    public partial class TRA_Trabajador
    {
        private EntityRef<PAC_Persona> _PAC_Persona;
        private EntityRef<PGT_Usuario> _PGT_Usuario;

        [Column]
        public int? IDUsuario { get; set; }

        [Association(Storage = "_PAC_Persona", ThisKey = "IDPersona", OtherKey = "ID", IsForeignKey = true)]
        public PAC_Persona PAC_Persona
        {
            get { return _PAC_Persona.Entity; }
            // Stores the reference only, so IDPersona, the worker's key, is not changed.
            set { _PAC_Persona.Entity = value; }
        }

        [Association(Storage = "_PGT_Usuario", ThisKey = "IDUsuario", OtherKey = "ID", IsForeignKey = true)]
        public PGT_Usuario PGT_Usuario
        {
            get { return _PGT_Usuario.Entity; }
            // Keeps IDUsuario in step: a user copies its current ID, and null clears IDUsuario.
            set { _PGT_Usuario.Entity = value; IDUsuario = value?.ID; }
        }

        /// <summary>The groups of the worker: those of its user's profiles.</summary>
        public List<TRA_GrupoTrabajador> ListaGruposTrabajadores =>
            PGT_Usuario == null ? new List<TRA_GrupoTrabajador>() : PGT_Usuario.PGT_Usuario_Perfils.Select(p => p.TRA_GrupoTrabajador).Where(g => g != null).ToList();
    }

    public partial class PAC_Persona
    {
        private EntityRef<TRA_Trabajador> _TRA_Trabajador;

        /// <summary>
        /// One-to-one from the person's side, matched on IDPersona, which is the worker's primary
        /// key, so a person has at most one worker.
        /// </summary>
        [Association(Storage = "_TRA_Trabajador", ThisKey = "ID", OtherKey = "IDPersona", IsUnique = true, IsForeignKey = false)]
        public TRA_Trabajador TRA_Trabajador
        {
            get { return _TRA_Trabajador.Entity; }
            set { _TRA_Trabajador.Entity = value; }
        }
    }

    public partial class BDDataContext
    {
        public Table<TRA_GrupoTrabajador> TRA_GrupoTrabajadors => GetTable<TRA_GrupoTrabajador>();

        public Table<SAT_GrupoTrabajador> SAT_GrupoTrabajadors => GetTable<SAT_GrupoTrabajador>();

        public Table<PGT_Usuario> PGT_Usuarios => GetTable<PGT_Usuario>();

        public Table<PGT_Usuario_Perfil> PGT_Usuario_Perfils => GetTable<PGT_Usuario_Perfil>();
    }
}
