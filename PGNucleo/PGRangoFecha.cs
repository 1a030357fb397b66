using System;

namespace PGNucleo
{
    /// <summary>A range of dates or hours; either end may be open (null).</summary>
    [Serializable]
    public struct PGRangoFecha
    {
        public DateTime? Desde { get; set; }
        public DateTime? Hasta { get; set; }

        public PGRangoFecha(DateTime? desde, DateTime? hasta)
        {
            Desde = desde;
            Hasta = hasta;
        }
    }
}
