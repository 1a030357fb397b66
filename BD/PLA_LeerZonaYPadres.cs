/*
 * Walks a zone's parent chain through IDPadre, one query per level, and returns each zone with its
 * type, starting from the given zone.
 */
using System.Collections.Generic;
using System.Linq;

namespace BD
{
    /// <summary>A row of PLA_LeerZonaYPadres.</summary>
    public partial class PLA_LeerZonaYPadresResult
    {
        public int? IDZona { get; set; }

        public int? IDTipoZona { get; set; }
    }

    public partial class BDDataContext
    {
        /// <summary>Stored procedure: the zone idZona and then each zone above it, nearest first.</summary>
        public IEnumerable<PLA_LeerZonaYPadresResult> PLA_LeerZonaYPadres(int? idZona)
        {
            List<PLA_LeerZonaYPadresResult> r = new List<PLA_LeerZonaYPadresResult>();
            PLA_Zona zona = PLA_Zonas.FirstOrDefault(x => x.ID == idZona);
            // The All test stops the walk if a zone repeats, so a parent loop cannot run forever:
            // 5→3→null gives [5, 3], 5→3→5 also gives [5, 3], and a null or unknown idZona gives
            // an empty list.
            while (zona != null && r.All(x => x.IDZona != zona.ID))
            {
                r.Add(new PLA_LeerZonaYPadresResult { IDZona = zona.ID, IDTipoZona = zona.IDTipoZona });
                zona = zona.IDPadre == null ? null : PLA_Zonas.FirstOrDefault(x => x.ID == zona.IDPadre);
            }
            return r;
        }
    }
}
