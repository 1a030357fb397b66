using System.Collections.Generic;
using System.Linq;

namespace BD
{
    public partial class PLA_Zona
    {
        /// <summary>The clients whose place is in this zone (a room) or in a zone below it (its beds).</summary>
        public List<int> ListaPacientesHabitacion(BDDataContext db)
        {
            List<int> zonas = db.PLA_LeerZonasHijas(ID).Select(x => x.IDZona.Value).ToList();
            zonas.Add(ID);
            return db.VPLA_ClienteZonas.Where(x => zonas.Contains(x.IDZona)).Select(x => x.IDCliente).Distinct().ToList();
        }
    }
}
