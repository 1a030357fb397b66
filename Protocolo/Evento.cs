using System;

namespace Protocolo
{
    /// <summary>An event that a terminal stored and hands over (alarm, card, test…).</summary>
    public class Evento
    {
        public Origen Origen { get; set; }
        public FlagsEvento Flags { get; set; }
        public DateTime Fecha { get; set; }
        public byte[] DatosEvento { get; set; }
    }

    /// <summary>A peripheral type that a terminal reports it has.</summary>
    public class TipoPeriferico
    {
        public int Tipo { get; set; }
        public int Version { get; set; }
    }
}
