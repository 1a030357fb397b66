using Newtonsoft.Json;

namespace SyteRen.Models
{
    /// <summary>
    /// Credentials posted to /account/login; the answer is an Authentication.
    /// </summary>
    public class Login
    {
        [JsonProperty("username")]
        public string UserName { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
