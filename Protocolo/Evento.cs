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
        public uint NumSerie { get; set; }
        /// <summary>0 working, 1 faulty.</summary>
        public byte Estado { get; set; }
    }

    /// <summary>A wireless pendant (UCR) or sensor that a terminal has paired, with its state.</summary>
    public class TipoUCR
    {
        public int Tipo { get; set; }
        /// <summary>Major version in the high byte, minor in the low one; 0 when unknown.</summary>
        public ushort Version { get; set; }
        public uint NumSerie { get; set; }
        /// <summary>Battery reading (ADC counts), 0 when not reported.</summary>
        public ushort VBat { get; set; }
    }
}
