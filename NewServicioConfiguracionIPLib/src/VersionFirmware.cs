namespace NewServicioConfiguracionIPLib
{
    /// <summary>
    /// A firmware image of SAT_Firmwares kept in memory: the device type it is for and its version.
    /// </summary>
    public class VersionFirmware
    {
        public int IdReferencia { get; set; }
        public byte[] Firmware { get; set; }
        public string Version { get; set; }
    }
}
