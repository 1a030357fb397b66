using PGNucleo;

namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>Configuration of an NX0390 "MA" console (resource type −66): its address and what it allows.</summary>
    public partial class NX0390MA : ConfiguracionRecursoXML
    {
        public string IP { get; set; }

        public bool PermitirAlarmas { get; set; }

        public bool PresenciaConTarjeta { get; set; }

        public bool PresenciaConBotonVerde { get; set; }

        public bool AlarmasConAudio { get; set; }
    }
}
