/*
 * Declares the enum codes and image links used by the mobile integration. Persons and resource
 * types reach their picture in PAC_Imagen through IDImagen. VSBA_Actor lists notice actors by type
 * and ID.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BD.Enumerados
{
    /// <summary>Resource types (REC_TipoRecursos.ID) by name.</summary>
    public enum EnumTiposRecurso
    {
        Dispositivo_Android = -68
    }

    /// <summary>Actor types of the notices (VSBA_Actor.IDTipoActor), as PAComun.SistemaAvisos.SATipoActor.</summary>
    public enum EnumTiposActor
    {
        Cliente = 1,
        Trabajador = 2,
        Recurso = 3,
        Zona = 4
    }
}

namespace BD
{
    /// <summary>An actor of the notices (client, worker, resource, zone) with its name.</summary>
    [Table(Name = "dbo.VSBA_Actor")]
    public partial class VSBA_Actor
    {
        /// <summary>
        /// No column is a key, so LINQ to SQL can read these rows but cannot change them.
        /// </summary>
        [Column] public int IDTipoActor { get; set; }
        [Column] public int IDActor { get; set; }
        [Column] public string Nombre { get; set; }
    }

    public partial class PAC_Imagen
    {
        [Column] public Binary Imagen { get; set; }
    }

    public partial class PAC_Persona
    {
        private EntityRef<PAC_Imagen> _PAC_Imagen;

        [Column] public int? IDImagen { get; set; }

        [Association(Storage = "_PAC_Imagen", ThisKey = "IDImagen", OtherKey = "ID", IsForeignKey = true)]
        public PAC_Imagen PAC_Imagen
        {
            get { return _PAC_Imagen.Entity; }
            // This keeps IDImagen in step with the reference; assigning null clears it.
            set { _PAC_Imagen.Entity = value; IDImagen = value?.ID; }
        }
    }

    public partial class REC_TipoRecurso
    {
        private EntityRef<PAC_Imagen> _PAC_Imagen;

        [Association(Storage = "_PAC_Imagen", ThisKey = "IDImagen", OtherKey = "ID", IsForeignKey = true)]
        public PAC_Imagen PAC_Imagen
        {
            get { return _PAC_Imagen.Entity; }
            // The setter writes the type's IDImagen from the image's ID; assigning null clears it.
            set { _PAC_Imagen.Entity = value; IDImagen = value?.ID; }
        }
    }

    public partial class BDDataContext
    {
        public Table<VSBA_Actor> VSBA_Actors => GetTable<VSBA_Actor>();
    }
}
