using System;

namespace PGNucleo
{
    /// <summary>
    /// Address (IP and port) of a TCP peer of the event server: a client PC's connection. Kept as a key of sorted lists,
    /// so it compares by value; as text it is "IP:Puerto".
    /// </summary>
    [Serializable]
    public class PGDireccionTCP : IComparable<PGDireccionTCP>, IComparable
    {
        public string IP { get; set; }

        public int Puerto { get; set; }

        public PGDireccionTCP() { }

        public PGDireccionTCP(string ip, int puerto)
        {
            IP = ip;
            Puerto = puerto;
        }

        public int CompareTo(PGDireccionTCP otra)
        {
            if (otra is null)
                return 1;
            int r = string.CompareOrdinal(IP, otra.IP);
            return r != 0 ? r : Puerto.CompareTo(otra.Puerto);
        }

        public int CompareTo(object otra) => CompareTo(otra as PGDireccionTCP);

        public override bool Equals(object obj) => obj is PGDireccionTCP d && CompareTo(d) == 0;

        public override int GetHashCode() => (IP ?? "").GetHashCode() ^ Puerto;

        public override string ToString() => IP + ":" + Puerto;

        public static bool operator ==(PGDireccionTCP a, PGDireccionTCP b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(PGDireccionTCP a, PGDireccionTCP b) => !(a == b);

        /// <summary>As text ("IP:Puerto"), e.g. for a PGDestino_IP.</summary>
        public static implicit operator string(PGDireccionTCP d) => d?.ToString();
    }
}
