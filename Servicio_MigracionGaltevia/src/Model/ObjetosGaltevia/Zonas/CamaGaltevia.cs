/*
 * Maps one bed record from the remote JSON. The habitacion key arrives as a number and the cama
 * key stays as text.
 */
using Newtonsoft.Json;

namespace Servicio_MigracionGaltevia.Model.ObjetosGaltevia.Zonas
{
    public class CamaGaltevia
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("habitacion")]
        public int Habitacion { get; set; }

        [JsonProperty("cama")]
        public string Cama { get; set; }

    }
}
