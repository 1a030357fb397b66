using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases;
using PGNucleo;

namespace PAComun.ServicioAlarmas
{
    /// <summary>Asks the alarm service (part 016) to record the attention Atencion.</summary>
    public partial class GenerarAtencion : PGEvento
    {
        public Atencion Atencion { get; set; }
    }
}
