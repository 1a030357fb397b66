/*
 * Pairs a presence id with a room id; both default to 0.
 */
using Newtonsoft.Json;

namespace Servicio_ComunicacionMovil.Models
{
    public class Presence
    {
        public Presence()
        {

        }

        public int IDPresencia { get; set; }
        public int IDHabitacion { get; set; }
    }
}
