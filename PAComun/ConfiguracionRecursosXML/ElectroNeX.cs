using PGNucleo;

namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>Configuration of an NX8751 Ethernet hub of the 433 MHz wireless alarms.</summary>
    public class ConcentradorElectroNeX : ConfiguracionRecursoXML
    {
        public string DireccionIP { get; set; }

        public int PuertoTCP { get; set; }
    }

    /// <summary>Configuration of a 433 MHz detector or remote: its radio code, alarm type (0 technical, 2 none, else rearm) and texts.</summary>
    public class DispositivoElectroNeX : ConfiguracionRecursoXML
    {
        public string Codigo { get; set; }

        public int TipoAlarma { get; set; }

        public string TextoAlarmaLargo { get; set; }

        public string TextoAlarmaCorto { get; set; }
    }
}
