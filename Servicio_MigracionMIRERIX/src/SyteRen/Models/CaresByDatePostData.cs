/*
 * Request body asking for the cares of the listed care and resident ids on one date; PostAsync
 * serializes it with default JSON settings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace SyteRen.Models
{
    public class CaresByDatePostData
    {
        [JsonProperty("caresId")]
        public List<int> CareIDsRequested { get; set; }

        [JsonProperty("date")]
        public string DateRequested { get; set; }

        [JsonProperty("residentsId")]
        public List<int> ResidentIDsRequested { get; set; }
    }
}
