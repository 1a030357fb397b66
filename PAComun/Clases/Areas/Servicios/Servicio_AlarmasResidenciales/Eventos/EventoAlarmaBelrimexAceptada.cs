using PGNucleo;

namespace PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos
{
    /// <summary>The Belrimex nurse-call system accepted (at Fecha) the alarm of the zone IdZona.</summary>
    public partial class EventoAlarmaBelrimexAceptada : PGEvento
    {
        public int IdZona { get; set; }
    }
}
