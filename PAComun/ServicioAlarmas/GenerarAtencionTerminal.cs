using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases;
using PGNucleo;

namespace PAComun.ServicioAlarmas
{
    /// <summary>Asks the alarm service (part 016) to record the attention Atencion made at a terminal.</summary>
    public partial class GenerarAtencionTerminal : PGEvento
    {
        public Atencion Atencion { get; set; }
    }
}
