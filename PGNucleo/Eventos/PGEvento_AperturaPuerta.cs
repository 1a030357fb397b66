using System;
using PGNucleo;

namespace Eventos
{
    /// <summary>IDPersona opened the door of the reader IDRecurso with a card; SoloInicioSesion: only a session is opened.</summary>
    public class PGEvento_AperturaPuerta : PGEvento
    {
        public DateTime FechaApertura { get; set; }

        public int IDPersona { get; set; }

        public int IDRecurso { get; set; }

        public bool SoloInicioSesion { get; set; }
    }
}
