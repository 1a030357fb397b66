using System.Collections.Generic;
using Newtonsoft.Json;

namespace Servicio_ComunicacionMovil.Models
{
    /// <summary>A room as the app lists it, with its patients.</summary>
    public class Room : IdWithDescModel
    {
        [JsonProperty("patients")]
        public List<Patient> Patients { get; set; } = new List<Patient>();
    }
}
