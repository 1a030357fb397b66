using PGNucleo;

namespace Eventos
{
    /// <summary>A firmware image was added or changed in SAT_Firmware: the services that send firmware reload it.</summary>
    public class PGEvento_NuevoFirmware : PGEvento
    {
        /// <summary>SAT_Firmwares.IDTipoTerminal of the image.</summary>
        public int IDTipoDispositivo { get; set; }
    }
}
