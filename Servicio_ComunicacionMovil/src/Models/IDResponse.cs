using Newtonsoft.Json;
using System.CodeDom.Compiler;

namespace Servicio_ComunicacionMovil.Models
{
    [GeneratedCode("NJsonSchema", "9.6.3.0")]
    public class IDResponse
    {
        public IDResponse (string result)
        {
            Result = result;
        }

        [JsonProperty("Result", Required = Required.Always)]
        public string Result { get; set; }


        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
        public static IDResponse FromJson(string data)
        {
            return JsonConvert.DeserializeObject<IDResponse>(data);
        }
    }
}
