using Newtonsoft.Json;

namespace Servicio_ComunicacionMovil.Models
{
    /// <summary>A person of a room as the app lists it: id, name and type (1 patient, 2 worker).</summary>
    public class Patient : IdWithDescModel
    {
        [JsonProperty("type")]
        public int Type { get; set; }
    }
}
