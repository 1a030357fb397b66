using System;
using PAComun.Clases.Areas.SistemaAvisos.Clases.SAProgramacionAviso;

namespace PAComun.SistemaAvisos
{
    /// <summary>A notice (an alarm is a notice of type Alarma): who raised it, where, about whom, when and how it is assigned.</summary>
    public partial class SAAviso
    {
        public int? IDAviso { get; set; }

        public int Prioridad { get; set; }

        public DateTime FechaCreacion { get; set; } = DateTime.Now;

        public int IDTipoAviso { get; set; }

        public SAActorAviso Origen { get; set; }

        public SAActorAviso Referencia { get; set; }

        public int? IDZona { get; set; }

        public SAProgramacionAviso Programacion { get; set; }

        public SATipoAsignacionAviso TipoAsignacion { get; set; }

        public string Texto { get; set; }
    }
}
