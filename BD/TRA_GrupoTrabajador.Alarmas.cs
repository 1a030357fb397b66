using System.Data.Linq.Mapping;

namespace BD
{
    /// <summary>A group's profile, worker type and whether its members supervise their type (locally) or everything.</summary>
    public partial class TRA_GrupoTrabajador
    {
        [Column]
        public int IDPerfil { get; set; }

        [Column]
        public int? IDTipoTrabajador { get; set; }

        [Column]
        public bool? EsSupervisorLocal { get; set; }

        [Column]
        public bool? EsSupervisorGlobal { get; set; }
    }
}
