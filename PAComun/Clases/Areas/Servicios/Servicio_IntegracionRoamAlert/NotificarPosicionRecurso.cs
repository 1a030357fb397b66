using System.Collections.Generic;
using System.Drawing;
using PGNucleo;

namespace PAComun.Clases.Areas.Servicios.Servicio_IntegracionRoamAlert
{
    /// <summary>Powers with which antennas heard a resource (sent by part 055's DECT line, placed by part 035).</summary>
    public class NotificarPosicionRecurso : PGEvento
    {
        public class PotenciaRecibida
        {
            public int IDPlanta { get; set; }
            public Point PosicionAntena { get; set; }
            public float DistanciaEnMetros { get; set; }
        }

        /// <summary>The MAC of the resource's transmitter.</summary>
        public class DireccionMac
        {
            public string Fabricante { get; set; }
            public string MacSinEspacios { get; set; }
        }

        /// <summary>The tag's code.</summary>
        public uint IDRecurso { get; set; }
        public List<PotenciaRecibida> Potencias { get; set; } = new List<PotenciaRecibida>();
        public DireccionMac Mac { get; set; } = new DireccionMac();
    }
}
