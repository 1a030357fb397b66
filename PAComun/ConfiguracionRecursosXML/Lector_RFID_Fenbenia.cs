using PGNucleo;

namespace PAComun.ConfiguracionRecursosXML
{
    /// <summary>Configuration of a Fenbenia RFID reader on a terminal's bus: what a card does and the access output it drives.</summary>
    public partial class Lector_RFID_Fenbenia : ConfiguracionRecursoXML
    {
        public enum AccionTarjeta
        {
            Ninguna,
            Añadir,
            AñadirGuardarControlAccesos,
            AbrirCerradura,
            AbrirEntradaCanalAudio,
            NoSeRealizanAccionesConTarjetas,
            ControlAccesosPendiente
        }

        public int ModuloBus { get; set; }
        public AccionTarjeta Accion { get; set; }
        public int? ModuloDestinoCA { get; set; }
        public int SalidaControlAccesos { get; set; }
        public double? DuracionPulso { get; set; }
        public int? NumeroPulsos { get; set; } = 1;
        public bool ActivarReleInterno { get; set; }
        public bool InvertirPolaridadSalida { get; set; }
    }
}
