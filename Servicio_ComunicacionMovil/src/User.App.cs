using System.Collections.Generic;
using Newtonsoft.Json;
using Servicio_ComunicacionMovil.Models;

namespace Servicio_ComunicacionMovil
{
    /// <summary>
    /// The login-response's user as the app reads it now: who logged in, the rooms and their patients, the coding
    /// reasons of the worker's type and what the worker may do. The older members above are not sent.
    /// </summary>
    public partial class User
    {
        public User()
        {
        }

        [JsonProperty("id")] public int Id { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("pin")] public string PIN { get; set; }
        [JsonProperty("rooms")] public List<Room> Rooms { get; set; }
        [JsonProperty("actionReasons")] public List<ActionReason> ActionReasons { get; set; }
        [JsonProperty("requiresPresencesToAttendAlarms")] public bool RequiresPresencesToAttendAlarms { get; set; }
        [JsonProperty("requiresPresencesToAttendTasks")] public bool RequiresPresencesToAttendTasks { get; set; }
        public bool PuedeCodificarAlarmas { get; set; }
        public bool PuedeCodificarAlarmasMedico { get; set; }
        public bool PuedeCodificarTareas { get; set; }
        public bool PuedeSeleccionarPacientes { get; set; }
        public bool PuedeVerHabitacionEnSeleccionPacientes { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
