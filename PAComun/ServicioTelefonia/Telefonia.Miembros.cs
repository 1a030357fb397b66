using System;
using System.Collections.Generic;

namespace PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos
{
    public partial class CrearAlarma
    {
        /// <summary>The long and short texts of the alarm's origin (beside DescripcionOrigenMedio), as an IP terminal sends them.</summary>
        public string DescripcionOrigenLargo { get; set; }

        public string DescripcionOrigenCorto { get; set; }
    }
}

namespace PAComun.Clases.NewSistemaCodificaciones.CodificacionActividad
{
    public partial class SACodificacion
    {
        /// <summary>The terminal's own identifier of the coding.</summary>
        public Guid UUIDInternoCodificacion { get; set; }
    }
}

namespace PAComun.SistemaAvisos
{
    public partial class SAEvento_RealizarAccion
    {
        /// <summary>The task codes a board lists with the action.</summary>
        public List<int> tareasProgramadas;
    }
}
