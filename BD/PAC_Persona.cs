using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BD
{
    /// <summary>A person (worker, client, visitor...); resources such as cards point to it.</summary>
    [Table(Name = "dbo.PAC_Personas")]
    public partial class PAC_Persona
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }

        [Column]
        public string NombreCompleto { get; set; }

        [Column]
        public string PIN { get; set; }
    }

    public partial class BDDataContext
    {
        public Table<PAC_Persona> PAC_Personas => GetTable<PAC_Persona>();
    }
}
