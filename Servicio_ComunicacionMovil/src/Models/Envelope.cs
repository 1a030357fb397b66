/*
 * Wraps a message for transport: a MessageType tag, a Content string and an optional Id, all
 * written and read as JSON with Json.NET.
 */
using Newtonsoft.Json;

namespace Servicio_ComunicacionMovil.Models
{
    public class Envelope
    {
        [JsonProperty("MessageType", Required = Required.Always)]
        public string MessageType { get; set; }
        [JsonProperty("Content", Required = Required.Always)]
        public string Content { get; set; }
        [JsonProperty("Id", Required = Required.Default)]
        public string Id { get; set; }

        public Envelope()
        {

        }
        public Envelope(string messageType)
        {
            MessageType = messageType;
        }
        /// <summary>
        /// A null or empty id leaves Id null, so Envelope("X", "{}", "") has no Id.
        /// </summary>
        public Envelope(string messageType, string content, string id = null)
        {
            MessageType = messageType;
            Content = content;
            if (!string.IsNullOrEmpty(id))
            {
                Id = id;
            }
        }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
        /// <summary>
        /// Throws when MessageType or Content is missing, since both are Required.Always.
        /// </summary>
        public static Envelope FromJson(string data)
        {
            return JsonConvert.DeserializeObject<Envelope>(data);
        }
    }
}
