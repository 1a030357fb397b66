using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PGNucleo;

namespace PAComun.Clases.Areas.SistemaAvisos.Clases.SAProgramacionAviso
{
    /// <summary>Daily, weekly (on DiasSemana) or monthly firings, every Periodicidad days, weeks or months within
    /// RangoFechas (FechaInicio to FechaFin).</summary>
    public partial class SAProgramacionAviso_Periodico
    {
        public enum SATipoPeriodicidad
        {
            Diario,
            Semanal,
            Mensual
        }

        public SATipoPeriodicidad TipoPeriodicidad { get; set; }

        public int Periodicidad { get; set; } = 1;

        public List<DayOfWeek> DiasSemana { get; set; } = new List<DayOfWeek>();

        [XmlIgnore]
        public PGRangoFecha RangoFechas
        {
            get { return new PGRangoFecha(FechaInicio, FechaFin); }
            set
            {
                FechaInicio = value.Desde ?? DateTime.Now;
                FechaFin = value.Hasta;
            }
        }
    }

    public partial class SAProgramacionAviso_FechasEspecificas
    {
        /// <summary>The dates (Fechas) under the name the migrations use.</summary>
        [XmlIgnore]
        public List<DateTime> FechasEspecificas => Fechas;
    }
}
