using Newtonsoft.Json;

namespace SyteRen.Models
{
    /// <summary>
    /// A clock-in as read from PREA_Fichaje (columns ID, IDTrabajador, date, time, employeeId, type, data) and posted
    /// to the API.
    /// </summary>
    public class EmployeeFichaje
    {
        [JsonIgnore]
        public long Id { get; set; }

        [JsonIgnore]
        public int IDTrabajador { get; set; }

        [JsonProperty("employeeId")]
        public int EmployeeId { get; set; }

        [JsonProperty("centerId")]
        public string CenterId { get; set; }

        [JsonProperty("date")]
        public string Date { get; set; }

        [JsonProperty("time")]
        public string Time { get; set; }

        /// <summary>0 entry, 1 exit.</summary>
        [JsonProperty("type")]
        public int? Type { get; set; }

        /// <summary>How the worker identified: 0 card, 1 PIN.</summary>
        [JsonProperty("data")]
        public int? Data { get; set; }

        [JsonProperty("created_by")]
        public string Created_by { get; set; }
    }

    /// <summary>The API's answer to an inserted clock-in.</summary>
    public class EmployeeFichajeInsertResponse
    {
        [JsonProperty("id")]
        public int Id { get; set; }
    }
}
