/*
 * Describes one care register to post to the service: string ids, a date, an hour, minutes, a
 * recorded timestamp and the list of field DTOs. Date and Recorded are parsed into private
 * DateTime fields on set and formatted again on get, so any input is normalised to a fixed
 * pattern. PostAsync in MirerixClient looks up ToJson by reflection and uses it to build the
 * request body. Validar() checks only Hour and Minutes.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System;
using SyteRen.Utils;

namespace SyteRen.Models
{
    public class CareRegisterToSave
    {
        [JsonProperty("residentId", Required = Required.Always)]
        public string ResidentId { get; set; }

        [JsonProperty("careId", Required = Required.Always)]
        public string CareId { get; set; }

        [JsonProperty("centerId", Required = Required.Always)]
        public string CenterId { get; set; }

        [JsonProperty("date", Required = Required.Always)]
        public string Date { 
            // Keeps only the date part: the time parsed on set is stored, but the "yyyy-MM-dd"
            // pattern drops it. Unparseable input is stored as DateTime.MinValue.
            get => date.ToString("yyyy-MM-dd");
            set
            {
                DateTime.TryParse(value, out DateTime dateValue);
                date = dateValue;
            }
        }
        [JsonIgnore]
        private DateTime date;

        [JsonProperty("hour", Required = Required.Always)]
        public string Hour { get; set; }

        [JsonProperty("minutes", Required = Required.Always)]
        public string Minutes { get; set; }

        [JsonProperty("recorded", Required = Required.Always)]
        public string Recorded { 
            // Seconds are dropped: a value parsed with time 14:05:30 is returned as 14:05.
            get => recorded.ToString("yyyy-MM-dd HH:mm");
            set
            {
                DateTime.TryParse(value, out DateTime recordedValue);
                recorded = recordedValue;
            }
        }
        [JsonIgnore]
        private DateTime recorded;

        [JsonProperty("created_by", Required = Required.Default)]
        public string CreatedBy { get; set; }

        [JsonProperty("updated_by", Required = Required.Default)]
        public string UpdatedBy { get; set; }

        [JsonProperty("fields", Required = Required.Default)]
        public IEnumerable<CareRegisterFieldDTO> Fields { get; set; } //Campos JSON incluidos en el registro

        /// <summary>
        /// Plain Newtonsoft serialization; the Required.Always string members make it throw if any
        /// of them is null.
        /// </summary>
        public string ToJson() => JsonConvert.SerializeObject(this);

        /// <summary>
        /// Valida que los valores de hour y minutes están entre los límites
        /// </summary>
        /// <returns></returns>
        public bool Validar()
        {
            int _hour, _mins;
            // int.Parse throws on null, non-numeric or out-of-range text; every such case is
            // caught and reported as false.
            try
            {
                _hour = int.Parse(Hour);
                _mins = int.Parse(Minutes);
            }
            catch (Exception) 
            {
                return false;
            }

            // Accepts the 24-hour clock: "23" and "59" pass, while "24" or "60" fail.
            if (_hour < 0 || _hour > 23)
                return false;
            if (_mins < 0 || _mins > 59)
                return false;

            return true;
        }
    }
}
