using Newtonsoft.Json;

namespace SyteRen.Models
{
    /// <summary>
    /// Login response. Deserialization throws if "token" is absent.
    /// </summary>
    public class Authentication
    {
        /// <summary>
        /// JSon Web Token
        /// </summary>
        [JsonProperty("token", Required = Required.Always)]
        public string Token { get; set; }
    }
}
