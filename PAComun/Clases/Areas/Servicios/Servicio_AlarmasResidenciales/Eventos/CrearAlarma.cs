using System.Collections.Generic;
using PAComun.SistemaAvisos;
using PGNucleo;

namespace PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos
{
    /// <summary>Asks the alarm service (part 016) to raise the alarm Aviso, shown with these texts, on these terminals.</summary>
    public partial class CrearAlarma : PGEvento
    {
        public SAAviso Aviso { get; set; }

        public bool EjecutarAcciones { get; set; }

        public bool EsRedisparo { get; set; }

        public string DescripcionAlarmaCorto { get; set; }

        public string DescripcionAlarmaMedio { get; set; }

        /// <summary>The alarm's type (SBA_TipoAlarma).</summary>
        public int TipoAlarma { get; set; }

        public bool Solo1Disparo { get; set; }

        public bool SinAudio { get; set; }

        public int? IDTerminalOrigen { get; set; }

        public List<int> IDRecursosDestino { get; set; }
    }
}
