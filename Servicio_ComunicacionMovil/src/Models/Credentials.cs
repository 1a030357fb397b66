using Newtonsoft.Json;

namespace Servicio_ComunicacionMovil.Models
{
    /// <summary>Content of a login-request: the worker's PIN in Pass.</summary>
    public class Credentials
    {
        [JsonProperty("User")]
        public string User { get; set; }

        [JsonProperty("Pass")]
        public string Pass { get; set; }
    }
}
