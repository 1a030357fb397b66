using PGNucleo;
using Protocolo;

namespace PAComun.ServicioTelefonia
{
    /// <summary>A peripheral type's firmware image and the updater that loads it (SAT_FirmwareDispositivos.Firmware).</summary>
    public partial class FirmwareDispositivoFenbenia : PGObjetoSerializableXML
    {
        public S19 Firmware { get; set; }

        public S19 Updater { get; set; }
    }
}
