using System;
using PGNucleo;

namespace PAComun.Clases.Areas.Servicios.Servicio_IntegracionRoamAlert
{
    /// <summary>The zone where a NotificarPosicionRecurso (Referencia: its GUID) placed the resource.</summary>
    public class RespuestaPosicionRecurso : PGEvento
    {
        public Guid Referencia { get; set; }

        public int IDZona { get; set; }
    }
}
