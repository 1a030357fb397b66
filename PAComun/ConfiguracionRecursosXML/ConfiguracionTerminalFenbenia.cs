using System.Collections.Generic;
using PGNucleo;

namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>What the telephony service last read from, and programmed into, a Fenbenia terminal
    /// (REC_EstadoConfiguracionRecursos.ConfiguracionTerminal): firmware, peripherals, UCRs and access tables.</summary>
    public partial class ConfiguracionTerminalFenbenia : ConfiguracionRecursoXML
    {
        public string VersionFW { get; set; }
        public bool ModoHospital { get; set; }
        public List<PerifericoTerminalFenbenia> Perifericos { get; set; } = new List<PerifericoTerminalFenbenia>();
        public List<PerifericoTerminalFenbenia> UCRs { get; set; } = new List<PerifericoTerminalFenbenia>();
        public List<RecursoProgramado> RecursosProgramados { get; set; } = new List<RecursoProgramado>();
        public ConfiguracionAccesosTerminal ConfiguracionAccesos { get; set; } = new ConfiguracionAccesosTerminal();

        /// <summary>A resource whose settings have been programmed into the terminal.</summary>
        public class RecursoProgramado
        {
            public RecursoProgramado() { }
            public RecursoProgramado(int idRecurso) { IDRecurso = idRecurso; }
            public int IDRecurso { get; set; }
        }

        /// <summary>A peripheral (or UCR) found on the terminal's bus.</summary>
        public class PerifericoTerminalFenbenia
        {
            public enum TipoPerifericoTerminalFenbenia { TPVacio = 0, Desconocido = 0xFF }
            public enum EstadoPeriferico { Correcto, Desactualizado, Mal }

            public int Posicion { get; set; }
            public TipoPerifericoTerminalFenbenia Tipo { get; set; }
            public EstadoPeriferico Estado { get; set; }
            public string NombreTipo { get; set; }
            public string NombreEstado { get; set; }
            public string Version { get; set; }
            public uint NumSerie { get; set; }
            public string Otros { get; set; }
        }

        /// <summary>The access tables applied to the terminal and the ones waiting to be applied.</summary>
        public class ConfiguracionAccesosTerminal
        {
            public EstadoConfiguracionAccesos AccesosAnterior { get; set; }
            public EstadoConfiguracionAccesos AccesosAAplicar { get; set; }
            public bool ProgAccesosPendiente { get; set; }
        }

        /// <summary>The ten access tables of a terminal (ids 1-10, as the terminal numbers them).</summary>
        public class EstadoConfiguracionAccesos
        {
            public TablaAcceso PerfilesLectores { get; set; }
            public TablaAcceso ReglasCalendario { get; set; }
            public TablaAcceso ReglasHorario { get; set; }
            public TablaAcceso Tags { get; set; }
            public TablaAcceso DiasEspeciales { get; set; }
            public TablaAcceso TiposDia { get; set; }
            public TablaAcceso TiposDiaInclusion { get; set; }
            public TablaAcceso RangoTipoDias { get; set; }
            public TablaAcceso TablaPin { get; set; }
            public TablaAcceso TablaTelefonos { get; set; }

            /// <summary>One table: its elements as the terminal stores them and their checksum (-1: unknown).</summary>
            public class TablaAcceso
            {
                public int Checksum { get; set; } = -1;
                public List<byte[]> Elementos { get; set; } = new List<byte[]>();
                public TablaAcceso() { }
                public TablaAcceso(List<byte[]> elementos) { Elementos = elementos; }
                /// <summary>The table's id (1-10) and when its last download to the terminal ended.</summary>
                public int TipoAcceso { get; set; }
                public System.DateTime? FinDescarga { get; set; }
                public List<TablaAcceso> GetTablasAcceso() => new List<TablaAcceso> { this };
                public string Resumen() => "Tabla " + TipoAcceso + ": " + Elementos.Count + " elementos, fin de descarga " + FinDescarga;
            }
        }
    }
}
