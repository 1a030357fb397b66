/*
 * Holds one tag capture: tag identifier, person, antenna, UTC timestamp and an optional zone.
 */
using System;

namespace Servicio_IntegracionAntenasFEIG.Models
{
    class TagCapturado
    {
        public String TagID
        {
            get;
            set;
        }
        public Int32 PersonaID
        {
            get;
            set;
        }
        public Int32 AntenaID
        {
            get;
            set;
        }
        public DateTime TimestampUTC
        {
            get;
            set;
        }
        /// <summary>
        /// Nullable, so a capture can have no zone.
        /// </summary>
        public Int32? ZonaID
        {
            get;
            set;
        }
    }
}
