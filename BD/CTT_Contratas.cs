/*
 * Maps the contractors' portal tables and two read-only views: companies, uploaded documents, and
 * the documents of active entities. CTT_Imagen points at its stored file in PAC_Imagen through
 * IDImagen, and its setter keeps that key in step with the reference. The two views have no key
 * column, so they can only be queried, never changed through SubmitChanges.
 * VCTT_DocsActualesEntidadActivas adds each document's error text and notice settings.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BD
{
    /// <summary>A contractor company of the contractors' portal.</summary>
    [Table(Name = "dbo.CTT_Empresas")]
    public partial class CTT_Empresa
    {
        /// <summary>
        /// The database fills this in on insert, and AutoSync copies it back.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }

        [Column]
        public string Nombre { get; set; }
    }

    /// <summary>A document uploaded for an entity (site, company, worker, vehicle), with its state and notices sent.</summary>
    [Table(Name = "dbo.CTT_Imagens")]
    public partial class CTT_Imagen
    {
        private EntityRef<PAC_Imagen> _PAC_Imagen;

        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }

        /// <summary>-2 pending validation, -5 rejected.</summary>
        [Column]
        public int? IDEstado { get; set; }

        /// <summary>
        /// This is null when no file is attached; the PAC_Imagen setter keeps it equal to the
        /// image's ID.
        /// </summary>
        [Column]
        public int? IDImagen { get; set; }

        [Column]
        public DateTime? FechaSubida { get; set; }

        [Column]
        public DateTime? FechaFin { get; set; }

        [Column]
        public string Observaciones { get; set; }

        [Column]
        public bool? NotifError { get; set; }

        [Column]
        public bool? NotifRehusado { get; set; }

        [Column]
        public bool? NotifCaduca { get; set; }

        [Association(Storage = "_PAC_Imagen", ThisKey = "IDImagen", OtherKey = "ID", IsForeignKey = true)]
        public PAC_Imagen PAC_Imagen
        {
            get { return _PAC_Imagen.Entity; }
            set
            {
                _PAC_Imagen.Entity = value;
                // Assigning null clears IDImagen as well. For example, assigning image 42 gives
                // IDImagen 42, and assigning null afterwards gives null.
                IDImagen = value?.ID;
            }
        }
    }

    /// <summary>View: the documents of the active entities.</summary>
    [Table(Name = "dbo.VCTT_DocsEntidadActivas")]
    public partial class VCTT_DocsEntidadActiva
    {
        /// <summary>
        /// No property is marked as a key, so LINQ to SQL gives these rows for reading only.
        /// </summary>
        [Column]
        public int? IDImagen { get; set; }

        [Column]
        public int IDEntidad { get; set; }

        [Column]
        public string NombreEntidad { get; set; }

        [Column]
        public int IDEmpresa { get; set; }

        [Column]
        public int? IDTipoDoc { get; set; }

        [Column]
        public string NombreDoc { get; set; }

        [Column]
        public int? IDEstado { get; set; }

        [Column]
        public int Error { get; set; }

        [Column]
        public DateTime? FechaInicio { get; set; }

        [Column]
        public DateTime? FechaFin { get; set; }

        [Column]
        public int? Orden { get; set; }

        [Column]
        public bool? Vigente { get; set; }
    }

    /// <summary>View: the documents in force of the active entities, with their error and notice settings.</summary>
    [Table(Name = "dbo.VCTT_DocsActualesEntidadActivas")]
    public partial class VCTT_DocsActualesEntidadActiva
    {
        /// <summary>
        /// These rows are read-only for the same reason as VCTT_DocsEntidadActiva: no column is a
        /// key.
        /// </summary>
        [Column]
        public int? IDImagen { get; set; }

        [Column]
        public int IDEntidad { get; set; }

        /// <summary>1 site, 2 company, 3 worker, 4 vehicle.</summary>
        [Column]
        public int Tipo { get; set; }

        [Column]
        public string NombreEntidad { get; set; }

        [Column]
        public int IDEmpresa { get; set; }

        [Column]
        public int? IDTipoDoc { get; set; }

        [Column]
        public string NombreDoc { get; set; }

        /// <summary>0 when the document has no error.</summary>
        [Column]
        public int Error { get; set; }

        /// <summary>The error's text.</summary>
        [Column]
        public string Nombre { get; set; }

        [Column]
        public DateTime? FechaFin { get; set; }

        [Column]
        public bool? Avisar { get; set; }

        [Column]
        public int? DiasAntelacion { get; set; }
    }

    public partial class BDDataContext
    {
        public Table<CTT_Empresa> CTT_Empresas => GetTable<CTT_Empresa>();

        public Table<CTT_Imagen> CTT_Imagens => GetTable<CTT_Imagen>();

        public Table<VCTT_DocsEntidadActiva> VCTT_DocsEntidadActivas => GetTable<VCTT_DocsEntidadActiva>();

        public Table<VCTT_DocsActualesEntidadActiva> VCTT_DocsActualesEntidadActivas => GetTable<VCTT_DocsActualesEntidadActiva>();
    }
}
