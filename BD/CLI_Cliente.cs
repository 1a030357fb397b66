/*
 * Maps CLI_Clientes, whose key is the person's own IDPersona, so a person is a client at most
 * once. The row reaches its PAC_Persona through that same key.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BD
{
    /// <summary>A client (resident): the person IDPersona.</summary>
    [Table(Name = "dbo.CLI_Clientes")]
    public partial class CLI_Cliente
    {
        private EntityRef<PAC_Persona> _PAC_Persona;

        [Column(IsPrimaryKey = true)]
        public int IDPersona { get; set; }

        [Association(Storage = "_PAC_Persona", ThisKey = "IDPersona", OtherKey = "ID", IsForeignKey = true)]
        public PAC_Persona PAC_Persona
        {
            get { return _PAC_Persona.Entity; }
            set { _PAC_Persona.Entity = value; }
        }
    }

    public partial class BDDataContext
    {
        public Table<CLI_Cliente> CLI_Clientes => GetTable<CLI_Cliente>();
    }
}
