using PGNucleo;

namespace Eventos
{
    /// <summary>A door was opened at night: the IP terminal whose number is numCentral raises the alarm (part 055).</summary>
    public class EventoAlarmaAperturaNocturna : PGEvento
    {
        public int numCentral { get; set; }
        public bool GenerarAlarmaAudio { get; set; }
        public string TextoAlarmaLargo { get; set; }
        public string TextoAlarmaMedio { get; set; }
        public string TextoAlarmaCorto { get; set; }
    }
}
