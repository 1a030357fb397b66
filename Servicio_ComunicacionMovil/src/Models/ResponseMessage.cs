/*
 * Result wrapper with a success flag, a message and untyped Data. After FromJson, Data holds
 * Json.NET tokens such as JObject rather than the original type.
 */
using Newtonsoft.Json;
using System.CodeDom.Compiler;

namespace Servicio_ComunicacionMovil.Models
{
    public class ResponseMessage
    { 

        public bool Success { get; set; }

        public string Message { get; set; }
        public object Data { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static ResponseMessage FromJson(string json)
        {
            return JsonConvert.DeserializeObject<ResponseMessage>(json);
        }
    }
}
