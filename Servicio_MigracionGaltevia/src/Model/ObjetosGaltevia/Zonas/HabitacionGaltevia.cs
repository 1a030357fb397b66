/*
 * Maps one room record from the remote JSON. The planta and seccion keys are read as numbers,
 * while habitacion and enfermeria stay as text, unchanged.
 */
using Newtonsoft.Json;

namespace Servicio_MigracionGaltevia.Model.ObjetosGaltevia.Zonas
{
    public class HabitacionGaltevia
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("planta")]
        public int Planta { get; set; }

        [JsonProperty("seccion")]
        public int Seccion { get; set; }

        [JsonProperty("habitacion")]
        public string Habitacion { get; set; }

        [JsonProperty("enfermeria")]
        public string Enfermeria { get; set; }
        
    }
}
