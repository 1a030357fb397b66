using System;

namespace PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases
{
    /// <summary>An attention (or activity) done in a room, from a terminal, by a person if known.</summary>
    public partial class Atencion
    {
        public DateTime FechaAtencion { get; set; }

        public DateTime FechaRecepcion { get; set; }

        public int IDHabitacion { get; set; }

        public int? IDTerminal { get; set; }

        public int? IDRecursoMedio { get; set; }

        public int? IDPersona { get; set; }

        public bool EncolarSiNoPendientes { get; set; }

        public bool PuedeSerActividad { get; set; }

        public bool PuedeSerAtencion { get; set; }
    }
}
