using PGNucleo;

namespace PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos
{
    /// <summary>A presence starts (Inicio) or ends in the zone IdZona, as the Belrimex nurse-call system tells (at Fecha).</summary>
    public partial class EventoPresenciaBelrimex : PGEvento
    {
        public int IdZona { get; set; }

        public bool Inicio { get; set; }
    }
}
