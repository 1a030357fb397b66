using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BD
{
    /// <summary>View: the UHF tags (-88) of the wandering persons, the tag's code as serial number.</summary>
    [Table(Name = "dbo.VREC_Persona_TAGUHF_Errantes")]
    public partial class VREC_Persona_TAGUHF_Errante
    {
        [Column]
        public int? IdPersona { get; set; }

        [Column]
        public string Tag { get; set; }
    }

    /// <summary>View: the zones forbidden to each person, and whether the calendar of the ban applies today.</summary>
    [Table(Name = "dbo.VLOC_ZonaProhibidas")]
    public partial class VLOC_ZonaProhibida
    {
        [Column]
        public int IDPersona { get; set; }

        [Column]
        public int IDZona { get; set; }

        [Column]
        public bool? CalendarioAplicaAhora { get; set; }
    }

    /// <summary>Incidence types written by the integrations.</summary>
    public enum Incidencia_Evento
    {
        INTEGRADOR_ERROR = -6
    }

    public partial class BDDataContext
    {
        public Table<VREC_Persona_TAGUHF_Errante> VREC_Persona_TAGUHF_Errantes => GetTable<VREC_Persona_TAGUHF_Errante>();

        public Table<VLOC_ZonaProhibida> VLOC_ZonaProhibidas => GetTable<VLOC_ZonaProhibida>();
    }
}
