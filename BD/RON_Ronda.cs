/*
 * Maps the rounds workflow onto LINQ to SQL. Raw NFC readings arrive grouped by a round GUID, and
 * a processed download owns ordered steps. Templates list the resources a round should visit, and
 * each round row points back at its download, its matched template and its person. Foreign-key
 * setters copy the referenced ID when an object is assigned, and the template keeps its marks'
 * back-reference in step through EntitySet callbacks. The data context exposes all six tables.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BD
{
    /// <summary>An NFC reading sent by the rounds app, kept until its round (GUID) is processed; no tag and no incidence = start/end mark.</summary>
    [Table(Name = "dbo.RON_DescargaNFC")]
    public partial class RON_DescargaNFC
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)] public int ID { get; set; }
        [Column] public DateTime Fecha { get; set; }
        /// <summary>
        /// Rows sharing a GUID are the readings of one round.
        /// </summary>
        [Column] public string GUID { get; set; }
        [Column] public int? IDPersona { get; set; }
        [Column] public int? IdRecursoTag { get; set; }
        [Column] public int? IdIncidencia { get; set; }
        [Column] public string Observaciones { get; set; }
    }

    /// <summary>One processed download of a round.</summary>
    [Table(Name = "dbo.RON_Descarga")]
    public partial class RON_Descarga
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)] public int ID { get; set; }
        [Column] public DateTime Fecha { get; set; }
    }

    /// <summary>A step of a download: Tipo 5 start, 2 tag read, 3 incidence, 6 end; in Orden.</summary>
    [Table(Name = "dbo.RON_Paso")]
    public partial class RON_Paso
    {
        private EntityRef<RON_Descarga> _RON_Descarga;

        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)] public int ID { get; set; }
        [Column] public int IDDescarga { get; set; }
        [Column] public DateTime Fecha { get; set; }
        [Column] public byte Tipo { get; set; }
        [Column] public int Orden { get; set; }
        [Column] public int? IDPersona { get; set; }
        [Column] public int? IDRecurso { get; set; }
        [Column] public string CodigoRFID { get; set; }
        [Column] public int? IDIncidencia { get; set; }
        [Column] public string Observaciones { get; set; }

        [Association(Storage = "_RON_Descarga", ThisKey = "IDDescarga", OtherKey = "ID", IsForeignKey = true)]
        public RON_Descarga RON_Descarga
        {
            get { return _RON_Descarga.Entity; }
            // IDDescarga is non-nullable, so null leaves the old download ID. A download not yet
            // saved has ID 0, and that 0 is what gets copied until the insert assigns its real
            // key.
            set { _RON_Descarga.Entity = value; if (value != null) IDDescarga = value.ID; }
        }
    }

    /// <summary>A round template: the resources (tags) expected, its marks.</summary>
    [Table(Name = "dbo.RON_Plantilla")]
    public partial class RON_Plantilla
    {
        private EntitySet<RON_MarcaPlantilla> _RON_MarcaPlantillas;

        public RON_Plantilla()
        {
            // The add and remove callbacks set each mark's back-reference. Adding a mark here also
            // sets its IDPlantilla to this template's ID through the mark's setter, and removing
            // it clears the reference.
            _RON_MarcaPlantillas = new EntitySet<RON_MarcaPlantilla>(m => m.RON_Plantilla = this, m => m.RON_Plantilla = null);
        }

        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)] public int ID { get; set; }

        /// <summary>
        /// No IsForeignKey here: this is the parent side, matching the template's ID against each
        /// mark's IDPlantilla.
        /// </summary>
        [Association(Storage = "_RON_MarcaPlantillas", ThisKey = "ID", OtherKey = "IDPlantilla")]
        public EntitySet<RON_MarcaPlantilla> RON_MarcaPlantillas
        {
            get { return _RON_MarcaPlantillas; }
            // Assign replaces the contents of the existing set instead of swapping the instance,
            // so the callbacks set up in the constructor stay attached.
            set { _RON_MarcaPlantillas.Assign(value); }
        }
    }

    [Table(Name = "dbo.RON_MarcaPlantilla")]
    public partial class RON_MarcaPlantilla
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)] public int ID { get; set; }
        /// <summary>
        /// Holds the loaded template; LINQ to SQL writes this field directly through the
        /// association's Storage name.
        /// </summary>
        private EntityRef<RON_Plantilla> _RON_Plantilla;

        [Column] public int IDPlantilla { get; set; }
        [Column] public int IDRecurso { get; set; }

        [Association(Storage = "_RON_Plantilla", ThisKey = "IDPlantilla", OtherKey = "ID", IsForeignKey = true)]
        public RON_Plantilla RON_Plantilla
        {
            get { return _RON_Plantilla.Entity; }
            // Called by the template's EntitySet callbacks as well as by user code. Assigning null
            // keeps the last IDPlantilla, because that column cannot be null.
            set { _RON_Plantilla.Entity = value; if (value != null) IDPlantilla = value.ID; }
        }
    }

    /// <summary>A processed round: its download, steps range, times, incidences and best-matching template.</summary>
    [Table(Name = "dbo.RON_Ronda")]
    public partial class RON_Ronda
    {
        private EntityRef<RON_Descarga> _RON_Descarga;
        private EntityRef<RON_Plantilla> _RON_Plantilla;
        private EntityRef<PAC_Persona> _PAC_Persona;

        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)] public int ID { get; set; }
        [Column] public int IDDescarga { get; set; }
        [Column] public int? IDPlantilla { get; set; }
        [Column] public int? IDPersona { get; set; }
        [Column] public bool Manual { get; set; }
        [Column] public int PasoInicial { get; set; }
        [Column] public int PasoFinal { get; set; }
        [Column] public DateTime? FechaInicio { get; set; }
        [Column] public DateTime? FechaFin { get; set; }
        [Column] public int? Minutos { get; set; }
        [Column] public int Incidencias { get; set; }
        /// <summary>
        /// A nullable byte, so a stored value stays within 0 to 255, and a round can leave it null.
        /// </summary>
        [Column] public byte? Porcentaje { get; set; }

        [Association(Storage = "_RON_Descarga", ThisKey = "IDDescarga", OtherKey = "ID", IsForeignKey = true)]
        public RON_Descarga RON_Descarga
        {
            get { return _RON_Descarga.Entity; }
            set { _RON_Descarga.Entity = value; if (value != null) IDDescarga = value.ID; }
        }

        [Association(Storage = "_RON_Plantilla", ThisKey = "IDPlantilla", OtherKey = "ID", IsForeignKey = true)]
        public RON_Plantilla RON_Plantilla
        {
            get { return _RON_Plantilla.Entity; }
            // Unlike the download, the template and person keys are nullable, so assigning null
            // here clears IDPlantilla.
            set { _RON_Plantilla.Entity = value; IDPlantilla = value?.ID; }
        }

        [Association(Storage = "_PAC_Persona", ThisKey = "IDPersona", OtherKey = "ID", IsForeignKey = true)]
        public PAC_Persona PAC_Persona
        {
            get { return _PAC_Persona.Entity; }
            set { _PAC_Persona.Entity = value; IDPersona = value?.ID; }
        }
    }

    public partial class BDDataContext
    {
        public Table<RON_DescargaNFC> RON_DescargaNFCs => GetTable<RON_DescargaNFC>();
        public Table<RON_Descarga> RON_Descargas => GetTable<RON_Descarga>();
        public Table<RON_Paso> RON_Pasos => GetTable<RON_Paso>();
        public Table<RON_Plantilla> RON_Plantillas => GetTable<RON_Plantilla>();
        public Table<RON_MarcaPlantilla> RON_MarcaPlantillas => GetTable<RON_MarcaPlantilla>();
        public Table<RON_Ronda> RON_Rondas => GetTable<RON_Ronda>();
    }
}
