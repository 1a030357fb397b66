/*
 * Maps a JSON object's id and foto values onto public string fields.
 */
using Newtonsoft.Json;

namespace Servicio_MigracionGaltevia.Model.ObjetosGaltevia.Clientes
{
    public class GalteviaPhoto
    {
        [JsonProperty("id")]
        public string ID;
        [JsonProperty("foto")]
        public string Foto;
    }
}
