using PGNucleo;

namespace PAComun.ConfiguracionRecursosXML
{
    // Configurations of the readers of the time-attendance and access-control integration (part 030).

    /// <summary>A Bravero terminal (resource type -15): its network identity, whether its serial settings (ConfiguradoCOM)
    /// and its mode (Configurado) were sent, its mode (0 access, 1 attendance, 2 and 3 both), relay time and site.</summary>
    public class DispositivoBravero : ConfiguracionRecursoXML
    {
        public enum TipoDispositivoBravero { SoloAccesos = 0, SoloPresencia = 1, PresenciaYAccesos = 2, PresenciaOAccesos = 3 }

        public string DireccionIP { get; set; }
        public string DireccionMAC { get; set; }
        public bool Configurado { get; set; }
        public bool ConfiguradoCOM { get; set; }
        public TipoDispositivoBravero TipoDispositivo { get; set; }
        public int NumSegundosAperturaRele { get; set; }
        public int? Sede { get; set; }
    }

    /// <summary>An NX0381 touch screen (resource type -67): its address, own number and whether punches also go to a file.</summary>
    public class NX0381 : ConfiguracionRecursoXML
    {
        public string DireccionIP { get; set; }
        public int Identificador { get; set; }
        public bool ExportarFichero { get; set; }
    }

    /// <summary>A Virdi reader (resource type -36): its terminal ID, download mode, card kind, role and site.</summary>
    public class LectorVirdi : ConfiguracionRecursoXML
    {
        public enum TipoLectorVirdi { Presencia, Accesos }

        public int Identificador { get; set; }
        public int ModoDescarga { get; set; }
        public bool LectorMiFare { get; set; }
        public TipoLectorVirdi TipoLector { get; set; }
        public int? Sede { get; set; }
    }

    /// <summary>A ZKTeco reader (resource type -601): its address and role.</summary>
    public class LectorZKTeco : ConfiguracionRecursoXML
    {
        public enum TipoLectorZKTeco { Presencia, Accesos }

        public string DireccionIP { get; set; }
        public TipoLectorZKTeco TipoLector { get; set; }
        public int? Sede { get; set; }
    }

    /// <summary>A Suprema X-Pass card reader (resource type -45): network, relay pulse, role, the next log event to
    /// download, whether its network settings are still to be sent, and the incidence type of its clock-ins.</summary>
    public class TarjeteroXPass : ConfiguracionRecursoXML
    {
        public enum TipoTarjeteroXPass { Presencia, Accesos }

        public int Identificador { get; set; }
        public string DireccionIP { get; set; }
        public string MascaraRed { get; set; }
        public string Gateway { get; set; }
        public int PuertoTCP { get; set; }
        public int Puerto { get; set; }
        public int NextEventoDescargar { get; set; }
        public int? NumeroPulsos { get; set; }
        public int? DuracionPulsoON { get; set; }
        public int? DuracionPulsoOFF { get; set; }
        public TipoTarjeteroXPass TipoDispositivo { get; set; }
        public bool PendienteConfigurar { get; set; }
        public int? IdTipoIncidenciaPresencia { get; set; }
    }

    /// <summary>A Suprema XPass2 reader (resource types -97 card, -96 card and keypad), kept as the X-Pass ones.</summary>
    public class RFIDXpass2 : TarjeteroXPass
    {
    }

    /// <summary>A Mifare card (its code, hexadecimal).</summary>
    public class Dispositivo_MiFare : ConfiguracionRecursoXML
    {
        public string CodigoRFID { get; set; }
    }
}
