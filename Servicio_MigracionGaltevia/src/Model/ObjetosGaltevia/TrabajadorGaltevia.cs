/*
 * Maps one worker record from the remote JSON into plain strings. Newtonsoft.Json fills each
 * property by the key in its JsonProperty attribute, not by the property's name, so a property can
 * be renamed freely but a changed key leaves that field empty.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Servicio_MigracionGaltevia.Tools;

namespace Servicio_MigracionGaltevia.Model.ObjetosGaltevia
{
    public class TrabajadorGaltevia
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("centro")]
        public string Centro { get; set; }

        [JsonProperty("nombre")]
        public string Nombre { get; set; }

        [JsonProperty("apellidos")]
        public string Apellidos { get; set; }

        [JsonProperty("nif")]
        public string Nif { get; set; }

        [JsonProperty("altafecha")]
        public string Altafecha { get; set; }

        [JsonProperty("rol")]
        public string Rol { get; set; }

        /// <summary>
        /// Filled from the JSON key rfidkey.
        /// </summary>
        [JsonProperty("rfidkey")]
        public string TarjetaRFID { get; set; }

    }
}
