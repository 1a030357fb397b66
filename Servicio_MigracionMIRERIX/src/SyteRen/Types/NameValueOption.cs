/*
 * Wraps one option name, which Json.NET writes and reads as a "name" property that must be
 * present.
 */
using Newtonsoft.Json;

namespace SyteRen.Types
{
    public class NameValueOption
    {
        [JsonProperty(PropertyName = "name", Required = Required.Always)]
        public string Name { get; set; }

        public NameValueOption(string optionName)
        {
            this.Name = optionName;
        }
    }
}
