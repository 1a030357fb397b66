/*
 * Extends the record to save with the id and timestamps the service returns. The timestamps are
 * stored as DateTime and exposed as formatted strings.
 */
using System;
using Newtonsoft.Json;

namespace SyteRen.Models
{
    public class CareRegisterSaved : CareRegisterToSave
    {
        [JsonProperty("id", Required = Required.Always)]
        public int Id { get; set; }

        [JsonProperty("createdAt", Required = Required.Default)]
        public string CreatedAt { 
            get => createdAt.ToString("yyyy-MM-dd HH:mm:ss");
            set
            {
                // The TryParse result is ignored: text that cannot be parsed under the current
                // culture, or a null, leaves date at DateTime.MinValue. The getter then returns
                // that minimum formatted as "yyyy-MM-dd HH:mm:ss".
                DateTime.TryParse(value, out DateTime date);
                createdAt = date;
            }
        }
        [JsonIgnore]
        private DateTime createdAt;

        [JsonProperty("updatedAt", Required = Required.Default)]
        public string UpdatedAt { 
            get => updatedAt.ToString("yyyy-MM-dd HH:mm:ss");
            set
            {
                DateTime.TryParse(value, out DateTime date);
                updatedAt = date;
            }
        }
        [JsonIgnore]
        private DateTime updatedAt;

        /// <summary>
        /// Declared as string, this hides the base Fields collection, so through a
        /// CareRegisterSaved reference the fields are raw text.
        /// </summary>
        [JsonProperty("fields", Required = Required.Default)]
        public string Fields { get; set; } //Campos JSON incluidos en el registro

    }
}
