using System;
using System.Collections.Generic;
using System.Linq;

namespace PAComun.Clases.Areas.SistemaAvisos.Clases.SAProgramacionAviso
{
    public partial class SAProgramacionAviso
    {
        /// <summary>False once the schedule has been finished: it fires no more.</summary>
        public bool Vivo { get; set; } = true;

        public DateTime? UltimaFechaDisparo { get; set; }

        /// <summary>The date of the next firing, or null when none is left.</summary>
        public DateTime? SiguienteFechaDisparo() => Vivo ? CalcularSiguienteFecha() : null;

        protected virtual DateTime? CalcularSiguienteFecha() => null;

        public bool DebeDispararse()
        {
            DateTime? siguiente = SiguienteFechaDisparo();
            return siguiente != null && siguiente.Value <= DateTime.Now;
        }

        /// <summary>Records the due firing, so the schedule moves on to the next date.</summary>
        public void Disparar()
        {
            UltimaFechaDisparo = SiguienteFechaDisparo() ?? DateTime.Now;
        }

        public void Finalizar()
        {
            Vivo = false;
        }
    }

    public partial class SAProgramacionAviso_Inmediato
    {
        protected override DateTime? CalcularSiguienteFecha() => UltimaFechaDisparo == null ? DateTime.MinValue : (DateTime?)null;
    }

    /// <summary>A notice that fires every IntervaloMinutos from FechaInicio until FechaFin (if any).</summary>
    public partial class SAProgramacionAviso_Periodico : SAProgramacionAviso
    {
        public DateTime FechaInicio { get; set; } = DateTime.Now;

        public DateTime? FechaFin { get; set; }

        public int IntervaloMinutos { get; set; } = 60;

        protected override DateTime? CalcularSiguienteFecha()
        {
            DateTime siguiente = UltimaFechaDisparo == null ? FechaInicio : UltimaFechaDisparo.Value.AddMinutes(Math.Max(1, IntervaloMinutos));
            return FechaFin != null && siguiente > FechaFin.Value ? (DateTime?)null : siguiente;
        }
    }

    /// <summary>A notice that fires on each of Fechas.</summary>
    public partial class SAProgramacionAviso_FechasEspecificas : SAProgramacionAviso
    {
        public List<DateTime> Fechas { get; set; } = new List<DateTime>();

        protected override DateTime? CalcularSiguienteFecha()
        {
            return Fechas.Where(x => UltimaFechaDisparo == null || x > UltimaFechaDisparo.Value).OrderBy(x => x).Cast<DateTime?>().FirstOrDefault();
        }
    }
}
