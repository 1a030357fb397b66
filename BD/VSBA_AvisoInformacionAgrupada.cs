using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace BD
{
    /// <summary>View: each firing of a notice with its notice's data gathered (type, zone and its name, text, origin, reference).</summary>
    [Table(Name = "dbo.VSBA_AvisoInformacionAgrupadas")]
    public partial class VSBA_AvisoInformacionAgrupada
    {
        [Column]
        public int IDDisparoAviso { get; set; }

        [Column]
        public int? IDAviso { get; set; }

        [Column]
        public int IDTipoAviso { get; set; }

        [Column]
        public bool DisparoVivo { get; set; }

        [Column]
        public DateTime FechaDisparo { get; set; }

        [Column]
        public int? IDZona { get; set; }

        [Column]
        public string Zona { get; set; }

        [Column]
        public string TextoAviso { get; set; }

        [Column]
        public string Origen { get; set; }

        [Column]
        public int? IDReferencia { get; set; }

        /// <summary>Origin type, reference's name and the firing's last done action (date, reason, remarks, who).</summary>
        [Column] public int? IDTipoOrigen { get; set; }
        [Column] public string Referencia { get; set; }
        [Column] public DateTime? FechaRealizacion { get; set; }
        [Column] public string Motivo { get; set; }
        [Column] public string Observaciones { get; set; }
        [Column] public string Realizador { get; set; }
    }

    public partial class BDDataContext
    {
        public Table<VSBA_AvisoInformacionAgrupada> VSBA_AvisoInformacionAgrupadas => GetTable<VSBA_AvisoInformacionAgrupada>();
    }
}
