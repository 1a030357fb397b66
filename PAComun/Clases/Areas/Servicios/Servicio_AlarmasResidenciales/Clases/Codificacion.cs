using System;

namespace PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases
{
    /// <summary>A coding of an alarm or task (reason IDAccion) done in a room, at a bed, by a person if known.</summary>
    public partial class Codificacion
    {
        public int? IDAviso { get; set; }

        public int IDHabitacion { get; set; }

        public int? Cama { get; set; }

        public DateTime FechaCodificacion { get; set; }

        public int? IDPersona { get; set; }

        public int? IDPersonaReferencia { get; set; }

        public int? IDRecursoMedio { get; set; }

        public int? IDAccion { get; set; }

        public string Observaciones { get; set; }

        public string TextoCorto { get; set; }

        public bool SoloAlarmas { get; set; }

        public string GuidAlarma { get; set; }
    }

    /// <summary>An acceptance of an alarm in a room by a person if known.</summary>
    public partial class Aceptacion
    {
        public int? IDAviso { get; set; }

        public int? IDHabitacion { get; set; }

        public DateTime FechaAceptacion { get; set; }

        public int? IDPersona { get; set; }

        public int? IDRecursoMedio { get; set; }

        public int? IDTerminal { get; set; }

        public string GuidAlarma { get; set; }
    }
}
