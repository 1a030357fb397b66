using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BD
{
    // Tables and views of the ZKTeco ProfaceX readers (part 038).

    /// <summary>A person's ProfaceX settings: the reader that gives access (IDLector), the site of its clock-ins and
    /// which credentials the readers take.</summary>
    [Table(Name = "dbo.ZK_ProfaceX_Usuarios")]
    public partial class ZK_ProfaceX_Usuario
    {
        [Column(IsPrimaryKey = true)] public int IDPersona { get; set; }
        [Column] public int? IDLector { get; set; }
        [Column] public int? IDSede { get; set; }
        [Column] public bool UsaCara { get; set; }
        [Column] public bool UsaPalma { get; set; }
        [Column] public bool? UsaPassword { get; set; }
    }

    /// <summary>A biometric template of a person (Tipo as the reader numbers it: 8 palm, 9 face).</summary>
    [Table(Name = "dbo.ZK_ProfaceX_Biometrics")]
    public partial class ZK_ProfaceX_Biometric
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)] public int ID { get; set; }
        [Column] public int IDPersona { get; set; }
        [Column] public string Tipo { get; set; }
        [Column] public int Indice { get; set; }
        [Column] public string Contenido { get; set; }
    }

    /// <summary>A person's face photo (base64 JPEG) as the readers took it.</summary>
    [Table(Name = "dbo.ZK_ProfaceX_Caras")]
    public partial class ZK_ProfaceX_Cara
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)] public int ID { get; set; }
        [Column] public int IDPersona { get; set; }
        [Column] public string Contenido { get; set; }
    }

    /// <summary>View: the persons that a reader (IDLector) lets in, with their name and password.</summary>
    [Table(Name = "dbo.VZK_ProfaceX_ACC_Personas")]
    public partial class VZK_ProfaceX_ACC_Persona
    {
        [Column] public int IDPersona { get; set; }
        [Column] public int IDLector { get; set; }
        [Column] public string Nombre { get; set; }
        [Column] public string Password { get; set; }
        [Column] public bool UsaCara { get; set; }
        [Column] public bool UsaPalma { get; set; }
        [Column] public bool? UsaPassword { get; set; }
    }

    /// <summary>View: the workers that clock in on the readers, with their site.</summary>
    [Table(Name = "dbo.VZK_ProfaceX_PREA_Personas")]
    public partial class VZK_ProfaceX_PREA_Persona
    {
        [Column] public int IDPersona { get; set; }
        [Column] public int? IDSede { get; set; }
        [Column] public string Nombre { get; set; }
        [Column] public string Password { get; set; }
        [Column] public bool UsaCara { get; set; }
        [Column] public bool UsaPalma { get; set; }
        [Column] public bool? UsaPassword { get; set; }
    }

    public partial class ACC_Acceso
    {
        [Column] public bool? UsaMascara { get; set; }
        [Column] public double? Temperatura { get; set; }
    }

    public partial class PREA_Fichaje
    {
        [Column] public byte? IDTipoIdentificacion { get; set; }
        [Column] public int? IDTrabajadorSupervisor { get; set; }
    }

    /// <summary>An image: its format, a 32x32 icon, a name, and the persons whose picture it is.</summary>
    public partial class PAC_Imagen
    {
        private EntitySet<PAC_Persona> _PAC_Personas;

        public PAC_Imagen()
        {
            _PAC_Personas = new EntitySet<PAC_Persona>(p => p.PAC_Imagen = this, p => p.PAC_Imagen = null);
        }

        [Column] public string Formato { get; set; }
        [Column] public Binary Icono32 { get; set; }
        [Column] public string Nombre { get; set; }

        [Association(Storage = "_PAC_Personas", ThisKey = "ID", OtherKey = "IDImagen")]
        public EntitySet<PAC_Persona> PAC_Personas
        {
            get { return _PAC_Personas; }
            set { _PAC_Personas.Assign(value); }
        }
    }

    public partial class BDDataContext
    {
        public Table<ZK_ProfaceX_Usuario> ZK_ProfaceX_Usuarios => GetTable<ZK_ProfaceX_Usuario>();
        public Table<ZK_ProfaceX_Biometric> ZK_ProfaceX_Biometrics => GetTable<ZK_ProfaceX_Biometric>();
        public Table<ZK_ProfaceX_Cara> ZK_ProfaceX_Caras => GetTable<ZK_ProfaceX_Cara>();
        public Table<VZK_ProfaceX_ACC_Persona> VZK_ProfaceX_ACC_Personas => GetTable<VZK_ProfaceX_ACC_Persona>();
        public Table<VZK_ProfaceX_PREA_Persona> VZK_ProfaceX_PREA_Personas => GetTable<VZK_ProfaceX_PREA_Persona>();
    }
}
