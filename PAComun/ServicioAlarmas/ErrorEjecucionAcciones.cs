using System;
using PGNucleo;

namespace PAComun.ServicioAlarmas
{
    /// <summary>Part 016 found no rule actions for the alarm IDAviso, raised from the line LineaOrigen (part 055).</summary>
    public partial class ErrorEjecucionAcciones : PGEvento
    {
        public int IDAviso { get; set; }

        public Guid? LineaOrigen { get; set; }
    }
}
