using System.Collections.Generic;
using System.Linq;
using BD;
using PGNucleo;

namespace PAComun.Clases.Areas.Servicios.Servicio_IntegracionRoamAlert
{
    /// <summary>Configuration of the RoamAlert location service (part 035): its serial buses, how tags are placed, its log file and alarms.</summary>
    public class ConfiguracionServicioRoamAlert : PGConfiguracion
    {
        /// <summary>The default way of placing a tag from the powers its antennas received.</summary>
        public enum TipoTriangulacion
        {
            Exterior,
            Interior,
            Mas_Potente,
            AreaPanico
        }

        /// <summary>The way of placing a tag chosen for one zone (SeleccionZona).</summary>
        public enum TipoTriangulacionZona
        {
            TRIANGULACION_EXTERIOR,
            TRIANGULACION_INTERIOR,
            TRIANGULACION_MAS_POTENTE
        }

        public class TriangulacionZona
        {
            public int IDZona { get; set; }
            public TipoTriangulacionZona ModoTriangulacion { get; set; }
        }

        /// <summary>The zones that can be chosen (all but rooms, beds and other fixed types), as text and value.</summary>
        public class Zonas
        {
            public class Elemento
            {
                public string Texto { get; set; }
                public object Valor { get; set; }
            }

            public List<Elemento> ListaZonas { get; } = new List<Elemento>();

            public Zonas()
            {
                using (BDDataContext dc = new BDDataContext())
                    ListaZonas.AddRange(dc.PLA_Zonas.Where(i => i.IDTipoZona != 1 && i.IDTipoZona != 2 && i.IDTipoZona != 15 && i.IDTipoZona != 31 && i.IDTipoZona != 32 && i.IDTipoZona != 35)
                        .Select(i => new { i.ID, i.Nombre }).ToList().Select(i => new Elemento { Texto = i.Nombre, Valor = i.ID }));
            }
        }

        /// <summary>Serial ports of the antenna buses (57600 8N1).</summary>
        public List<string> PuertosCOM { get; set; } = new List<string>();

        /// <summary>The serial ports this machine has, written at each start for choosing PuertosCOM.</summary>
        public List<string> ListaPuertos { get; set; } = new List<string>();

        public TipoTriangulacion ModoTriangulacion { get; set; } = TipoTriangulacion.Exterior;
        public List<TriangulacionZona> SeleccionZona { get; set; } = new List<TriangulacionZona>();
        public bool IgnorarPosicionDeAntenas { get; set; }
        public bool PosicionarMenos3 { get; set; } = true;
        public bool TriangulacionAlPulsar { get; set; }
        public bool PosicionSiempreZonas { get; set; }
        public bool OptimizarHabitacion { get; set; }
        /// <summary>Earlier points averaged with a new one (0: none).</summary>
        public int NumPuntosFiltro { get; set; }
        /// <summary>Smallest move, in hundredths of the plan, that changes a tag's position.</summary>
        public int MinVariacionPunto { get; set; } = 5;
        public bool DecirNombrePlaza { get; set; }
        public bool SaveLogInFile { get; set; }
        /// <summary>Size of a log file in MB.</summary>
        public int MaxFileSize { get; set; } = 5;
        public int MaxFileNumber { get; set; } = 10;
        public bool LanzarAlarmaSeguridad { get; set; }
        public int RepetirAlarmaCadaXSegundos { get; set; }
    }
}
