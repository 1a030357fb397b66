/*
 * Maps one floor record from the remote JSON. Orden is nullable, so a missing or null orden stays
 * null instead of becoming 0.
 */
using Newtonsoft.Json;
using Servicio_MigracionGaltevia.Tools;

namespace Servicio_MigracionGaltevia.Model.ObjetosGaltevia.Zonas
{
    public class PlantaGaltevia
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("planta")]
        public string Planta { get; set; }

        [JsonProperty("orden")]
        public int? Orden { get; set; }

    }
}
