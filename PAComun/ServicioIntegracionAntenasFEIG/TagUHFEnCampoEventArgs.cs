using System;
using PGNucleo;

namespace PAComun.ServicioIntegracionAntenasFEIG
{
    /// <summary>A wandering person's UHF tag read by an antenna in a zone forbidden to them (part 024 to part 035).</summary>
    public class TagUHFEnCampoEventArgs : PGEvento
    {
        public int Antena { get; set; }

        public int Persona { get; set; }

        public string Tag { get; set; }

        public int? Zona { get; set; }

        public DateTime Timestamp { get; set; }

        public override string ToString() => $"Tag {Tag} - Persona {Persona} - Antena {Antena} - Zona {Zona} - {Timestamp:O}";
    }
}
