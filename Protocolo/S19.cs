namespace Protocolo
{
    /// <summary>A firmware image in Motorola S-record (S19) form, as the bytes that are sent to a terminal.</summary>
    public class S19
    {
        public byte[] Datos { get; set; }
        /// <summary>Address where the image starts.</summary>
        public uint Base { get; set; }
        /// <summary>Peripheral type the image is for.</summary>
        public int TipoPeriferico { get; set; }
    }
}
