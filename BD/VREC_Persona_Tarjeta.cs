using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BD
{
    /// <summary>View: the cards of each person (resources of the person, the card's code as serial number).</summary>
    [Table(Name = "dbo.VREC_Persona_Tarjetas")]
    public partial class VREC_Persona_Tarjeta
    {
        [Column]
        public int? IDPersona { get; set; }

        [Column]
        public string Codigo { get; set; }
    }

    public partial class BDDataContext
    {
        public Table<VREC_Persona_Tarjeta> VREC_Persona_Tarjetas => GetTable<VREC_Persona_Tarjeta>();
    }
}
