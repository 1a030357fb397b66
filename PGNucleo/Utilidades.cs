using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace PGNucleo
{
    /// <summary>Helpers for terminal firmware images: Motorola S-record (S19) text whose S0 header record holds the
    /// version as XX.XX (hexadecimal parts).</summary>
    public static class Utilidades
    {
        public static bool ValidarFirmwareFenbeniaIP(byte[] firmware)
        {
            string[] lineas = Lineas(firmware);
            return lineas.Length > 0 && lineas[0].StartsWith("S0") && lineas.All(x => x.Length >= 10 && x[0] == 'S');
        }

        /// <summary>The XX.XX of the S0 header, or null.</summary>
        public static string VersionFirmwareFenbeniaIP(byte[] firmware)
        {
            string s0 = Lineas(firmware).FirstOrDefault(x => x.StartsWith("S0") && x.Length >= 10);
            if (s0 == null) return null;
            string datos = s0.Substring(8, s0.Length - 10);
            byte[] bytes = Enumerable.Range(0, datos.Length / 2).Select(i => Convert.ToByte(datos.Substring(2 * i, 2), 16)).ToArray();
            Match version = Regex.Match(Encoding.ASCII.GetString(bytes), "[0-9A-Fa-f]{2}\\.[0-9A-Fa-f]{2}");
            return version.Success ? version.Value : null;
        }

        /// <summary>The XX.XX of the S0 header as one number (0x0109 for 01.09), or 0.</summary>
        public static ushort VersionFirmwareFenbeniaUShort(byte[] firmware)
        {
            string version = VersionFirmwareFenbeniaIP(firmware);
            return version == null ? (ushort)0 : (ushort)((Convert.ToByte(version.Substring(0, 2), 16) << 8) | Convert.ToByte(version.Substring(3, 2), 16));
        }

        private static string[] Lineas(byte[] firmware)
        {
            return firmware == null ? new string[0] : Encoding.ASCII.GetString(firmware).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
