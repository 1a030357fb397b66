using System.Collections.Generic;
using PGNucleo;

namespace PAComun.ServicioVoz
{
    /// <summary>
    /// Configuration of the voice service (part 056): the voices found at its start, the active one and the size of
    /// the phrase cache.
    /// </summary>
    public class ConfiguracionServicioVoz : PGConfiguracion
    {
        /// <summary>Speech engine of a voice.</summary>
        public enum TipoSAPI
        {
            SAPI5,
            SAPI4
        }

        /// <summary>A voice of an engine; ID is the engine's identifier of the voice.</summary>
        public class Voz
        {
            public string ID { get; set; }

            public string Nombre { get; set; }

            public TipoSAPI TipoSapi { get; set; }
        }

        /// <summary>The voices of both engines as the last start found them.</summary>
        public List<Voz> Voces { get; set; } = new List<Voz>();

        public Voz VozActiva { get; set; }

        /// <summary>Most spoken phrases kept in the cache.</summary>
        public int NumMensajesEnCache { get; set; } = 100;
    }
}
