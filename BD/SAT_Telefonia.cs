/*
 * Maps the terminal-side tables onto LINQ to SQL: current and pending parameter programming keyed
 * by resource and parameter, the key codes of action reasons, firmware images per terminal type,
 * downloaded test results and per-type alarm texts. It also adds two columns to
 * SBA_TipoMotivoAccion and exposes every table through the data context.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BD
{
    /// <summary>A parameter value as last programmed into (or read from) a terminal.</summary>
    [Table(Name = "dbo.SAT_ProgramacionActuals")]
    public partial class SAT_ProgramacionActual
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }

        /// <summary>
        /// Plain key columns with no association, so the resource and the parameter are looked up
        /// by ID.
        /// </summary>
        [Column]
        public int IDRecurso { get; set; }

        [Column]
        public int IDParametro { get; set; }

        [Column]
        public string Valor { get; set; }

        [Column]
        public DateTime? UltimaActualizacion { get; set; }
    }

    /// <summary>A teleprogramming job (write, or read when EsLectura) waiting to be done.</summary>
    [Table(Name = "dbo.SAT_ProgramacionPendientes")]
    public partial class SAT_ProgramacionPendiente
    {
        /// <summary>
        /// The key has its own name instead of ID; it is database-generated and read back after the
        /// insert.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int IDTeleprogramacion { get; set; }

        [Column]
        public int IDRecurso { get; set; }

        [Column]
        public int IDParametro { get; set; }

        [Column]
        public string Valor { get; set; }

        [Column]
        public bool? EsLectura { get; set; }
    }

    /// <summary>The code a terminal keys for a reason of action.</summary>
    [Table(Name = "dbo.SAT_TipoMotivoAccions")]
    public partial class SAT_TipoMotivoAccion
    {
        private EntityRef<SBA_TipoMotivoAccion> _SBA_TipoMotivoAccion;

        /// <summary>
        /// Both the primary key and the foreign key to SBA_TipoMotivoAccion, so each reason has at
        /// most one code row. This one-to-one link is read from the other side through
        /// SBA_TipoMotivoAccion.SAT_TipoMotivoAccion.
        /// </summary>
        [Column(IsPrimaryKey = true)]
        public int IDTipoMotivoAccion { get; set; }

        [Column]
        public string Codigo { get; set; }

        [Association(Storage = "_SBA_TipoMotivoAccion", ThisKey = "IDTipoMotivoAccion", OtherKey = "ID", IsForeignKey = true)]
        public SBA_TipoMotivoAccion SBA_TipoMotivoAccion
        {
            get { return _SBA_TipoMotivoAccion.Entity; }
            // The key column is not nullable, so null leaves the previous reason ID.
            set { _SBA_TipoMotivoAccion.Entity = value; if (value != null) IDTipoMotivoAccion = value.ID; }
        }
    }

    public partial class SBA_TipoMotivoAccion
    {
        /// <summary>The action type (SBA_TipoAccions.ID) the reason codes: 5 alarm, 2 task.</summary>
        [Column]
        public int IDTipoAccion { get; set; }

        /// <summary>The reason this one hangs from (menus of reasons).</summary>
        [Column]
        public int? IDPadre { get; set; }
    }

    /// <summary>The firmware images (firmware, overlay, data flash) for a terminal type.</summary>
    [Table(Name = "dbo.SAT_Firmwares")]
    public partial class SAT_Firmware
    {
        /// <summary>
        /// Supplied by the caller, not generated; one row per terminal type holds all three images.
        /// </summary>
        [Column(IsPrimaryKey = true)]
        public int IDTipoTerminal { get; set; }

        /// <summary>
        /// Binary is LINQ to SQL's immutable byte wrapper, so changing an image means assigning a
        /// new Binary rather than editing bytes in place.
        /// </summary>
        [Column]
        public Binary Firmware { get; set; }

        [Column]
        public Binary Overlay { get; set; }

        [Column]
        public Binary DataFlash { get; set; }
    }

    /// <summary>A test (supervision) a terminal reported.</summary>
    [Table(Name = "dbo.SAT_PruebaDescargadas")]
    public partial class SAT_PruebaDescargada
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }

        /// <summary>
        /// The terminal that reported the test, as a plain resource ID with no association.
        /// </summary>
        [Column]
        public int IDRecurso { get; set; }

        [Column]
        public DateTime Fecha { get; set; }

        [Column]
        public byte[] DatosPrueba { get; set; }

        [Column]
        public string TextoPrueba { get; set; }
    }

    /// <summary>The alarm text shown for a resource type.</summary>
    [Table(Name = "dbo.SAT_TipoRecursoNombreAlarmas")]
    public partial class SAT_TipoRecursoNombreAlarma
    {
        /// <summary>
        /// The primary key is the resource type ID itself, so each type has at most one alarm text;
        /// there is no association to REC_TipoRecurso.
        /// </summary>
        [Column(IsPrimaryKey = true)]
        public int IDTipoRecurso { get; set; }

        [Column]
        public string TextoAlarma { get; set; }
    }

    public partial class BDDataContext
    {
        public Table<SAT_ProgramacionActual> SAT_ProgramacionActuals => GetTable<SAT_ProgramacionActual>();
        public Table<SAT_ProgramacionPendiente> SAT_ProgramacionPendientes => GetTable<SAT_ProgramacionPendiente>();
        public Table<SAT_TipoMotivoAccion> SAT_TipoMotivoAccions => GetTable<SAT_TipoMotivoAccion>();
        public Table<SAT_Firmware> SAT_Firmwares => GetTable<SAT_Firmware>();
        public Table<SAT_PruebaDescargada> SAT_PruebaDescargadas => GetTable<SAT_PruebaDescargada>();
        public Table<SAT_TipoRecursoNombreAlarma> SAT_TipoRecursoNombreAlarmas => GetTable<SAT_TipoRecursoNombreAlarma>();
    }
}
