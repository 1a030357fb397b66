namespace Protocolo
{
    /// <summary>A firmware image in Motorola S-record (S19) form, as the bytes that are sent to a terminal.</summary>
    public class S19
    {
        public byte[] Datos { get; set; }
    }
}
