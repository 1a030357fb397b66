using Newtonsoft.Json;
using System.CodeDom.Compiler;

namespace Servicio_ComunicacionMovil.Models
{
    [GeneratedCode("NJsonSchema", "9.6.3.0")]
    public class IDRequest
    { 

        [JsonProperty("DeviceID", Required = Required.Always)]
        public string DeviceID { get; set; }

        [JsonProperty("SipPort", Required = Required.Default)]
        public int SipPort { get; set; }

        [JsonProperty("RoomID", Required = Required.Default)]
        public int RoomID { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static IDRequest FromJson(string data)
        {
            return JsonConvert.DeserializeObject<IDRequest>(data);
        }
    }
}
