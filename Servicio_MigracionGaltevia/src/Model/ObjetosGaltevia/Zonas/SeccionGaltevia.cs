/*
 * Maps one section record from the remote JSON. Planta is read as a number, and orden is nullable,
 * so an absent order stays null rather than 0.
 */
using Newtonsoft.Json;
using Servicio_MigracionGaltevia.Tools;

namespace Servicio_MigracionGaltevia.Model.ObjetosGaltevia.Zonas
{
    public class SeccionGaltevia
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("planta")]
        public int Planta { get; set; }

        [JsonProperty("seccion")]
        public string Seccion { get; set; }

        [JsonProperty("orden")]
        public int? Orden { get; set; }

    }
}
