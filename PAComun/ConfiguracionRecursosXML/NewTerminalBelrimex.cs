using PGNucleo;

namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>Configuration of a Belrimex terminal: the texts of its alarms (long, medium, short; call and toilet call).</summary>
    public partial class NewTerminalBelrimex : ConfiguracionRecursoXML
    {
        public string TextoAlarmaLargo { get; set; }

        public string TextoAlarmaMedio { get; set; }

        public string TextoAlarmaCorto { get; set; }

        public string TextoAlarmaAseoLargo { get; set; }

        public string TextoAlarmaAseoMedio { get; set; }

        public string TextoAlarmaAseoCorto { get; set; }
    }
}
