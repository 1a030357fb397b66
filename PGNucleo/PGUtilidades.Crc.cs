namespace PGNucleo
{
    public static partial class PGUtilidades
    {
        /// <summary>Adds one byte to a CRC-16 (polynomial 0x1021, most significant bit first, as XMODEM), the check of
        /// the images sent to the terminals.</summary>
        public static ushort Crc16(ushort crc, byte dato)
        {
            crc ^= (ushort)(dato << 8);
            for (int i = 0; i < 8; i++)
                crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            return crc;
        }
    }
}
