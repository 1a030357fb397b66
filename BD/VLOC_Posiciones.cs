using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BD
{
    /// <summary>View: the last known position (zone, or zone of a plan) of each located resource.</summary>
    [Table(Name = "dbo.VLOC_Recursos")]
    public partial class VLOC_Recurso
    {
        [Column]
        public int IDRecurso { get; set; }

        [Column]
        public DateTime Fecha { get; set; }

        [Column]
        public int? IDZona { get; set; }

        [Column]
        public int? IDZonaPlano { get; set; }
    }

    /// <summary>View: the last known position of each person, through the resources assigned to them.</summary>
    [Table(Name = "dbo.VLOC_Personas")]
    public partial class VLOC_Persona
    {
        [Column]
        public int IDPersona { get; set; }

        [Column]
        public DateTime Fecha { get; set; }

        [Column]
        public int? IDZona { get; set; }

        [Column]
        public int? IDZonaPlano { get; set; }
    }

    /// <summary>View: each placed resource with its zone and that zone's place (PLA_Zonas.IDPlaza).</summary>
    [Table(Name = "dbo.VREC_RecursoPlazas")]
    public partial class VREC_RecursoPlaza
    {
        [Column]
        public int IDRecurso { get; set; }

        [Column]
        public int IDZona { get; set; }

        [Column]
        public int? IDPlaza { get; set; }
    }

    public partial class BDDataContext
    {
        public Table<VLOC_Recurso> VLOC_Recursos => GetTable<VLOC_Recurso>();

        public Table<VLOC_Persona> VLOC_Personas => GetTable<VLOC_Persona>();

        public Table<VREC_RecursoPlaza> VREC_RecursoPlazas => GetTable<VREC_RecursoPlaza>();
    }
}
