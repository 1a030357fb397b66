using PGNucleo;

namespace PAComun.Clases.Areas.Servicios.Servicio_IntegracionRoamAlert
{
    /// <summary>The button of the location tag Tag was pressed (sent by part 035).</summary>
    public class EventoTagPulsado : PGEvento
    {
        public uint Tag { get; set; }
    }
}
