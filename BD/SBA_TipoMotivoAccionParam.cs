/*
 * Maps three lookup tables for LINQ to SQL and adds a queryable table for each to the shared data
 * context: the parameters of a reason of action, the values of list parameters, and zone kinds.
 * The rows are tied only by plain ID columns such as IDTipoMotivoAccion and IDParametro. These
 * mappings declare no association properties, so joins are written by hand.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BD
{
    /// <summary>A parameter of a reason of action (its kind IDTipoParametro, its XML Configuracion).</summary>
    [Table(Name = "dbo.SBA_TipoMotivoAccionParam")]
    public partial class SBA_TipoMotivoAccionParam
    {
        /// <summary>
        /// The database fills this on insert, and AutoSync reads it back into the object after
        /// SubmitChanges, so a new row's ID is 0 until then.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }

        [Column] public int IDTipoMotivoAccion { get; set; }

        [Column] public string Nombre { get; set; }

        [Column] public int? Prioridad { get; set; }

        [Column] public bool Activo { get; set; }

        [Column] public bool Obligatorio { get; set; }

        [Column] public int IDTipoParametro { get; set; }

        [Column] public string ValorPorDefecto { get; set; }

        [Column] public string Configuracion { get; set; }
    }

    /// <summary>A value of a list parameter.</summary>
    [Table(Name = "dbo.SBA_TipoMotivoAccionParam_ListaValores")]
    public partial class SBA_TipoMotivoAccionParam_ListaValore
    {
        [Column(IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
        public int ID { get; set; }

        /// <summary>
        /// A plain column with no mapped reference, so reaching the parameter takes a join or a
        /// lookup.
        /// </summary>
        [Column] public int IDParametro { get; set; }

        [Column] public string Texto { get; set; }

        [Column] public int Prioridad { get; set; }

        [Column] public bool Eliminado { get; set; }
    }

    /// <summary>A kind of zone; zones of a kind with IDTipoPlaza get a place.</summary>
    [Table(Name = "dbo.PLA_TipoZonas")]
    public partial class PLA_TipoZona
    {
        /// <summary>
        /// Set by the caller, not by the database.
        /// </summary>
        [Column(IsPrimaryKey = true)]
        public int ID { get; set; }

        [Column] public string Nombre { get; set; }

        [Column] public int? IDTipoPlaza { get; set; }
    }

    public partial class BDDataContext
    {
        public Table<SBA_TipoMotivoAccionParam> SBA_TipoMotivoAccionParams => GetTable<SBA_TipoMotivoAccionParam>();

        public Table<SBA_TipoMotivoAccionParam_ListaValore> SBA_TipoMotivoAccionParam_ListaValores => GetTable<SBA_TipoMotivoAccionParam_ListaValore>();

        public Table<PLA_TipoZona> PLA_TipoZonas => GetTable<PLA_TipoZona>();
    }
}
