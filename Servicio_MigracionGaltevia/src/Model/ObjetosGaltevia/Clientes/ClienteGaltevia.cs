/*
 * Holds one client record read from JSON, with each property mapped to a lowercase field name. Id
 * is the only numeric field; cama and habitacion arrive as strings rather than numeric references.
 */
using Newtonsoft.Json;

namespace Servicio_MigracionGaltevia.Model.ObjetosGaltevia.Clientes
{
    public class ClienteGaltevia
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("centro")]
        public string Centro { get; set; }
        [JsonProperty("nombre")]
        public string Nombre { get; set; }
        [JsonProperty("apellidos")]
        public string Apellidos { get; set; }
        [JsonProperty("nif")]
        public string Nif { get; set; }
        [JsonProperty("cama")]
        public string Cama { get; set; }
        [JsonProperty("habitacion")]
        public string Habitacion { get; set; }
    }
}
