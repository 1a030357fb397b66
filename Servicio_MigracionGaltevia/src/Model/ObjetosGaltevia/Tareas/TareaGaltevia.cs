/*
 * Holds a task's id, name and role text from JSON, and formats all three for logging.
 */
using Newtonsoft.Json;

namespace Servicio_MigracionGaltevia.Model.ObjetosGaltevia.Tareas
{
    public class TareaGaltevia
    {
        [JsonProperty("id")]
        public int ID { get; set; }
        [JsonProperty("nombre")]
        public string Nombre { get; set; }
        [JsonProperty("rol_fenbenia")]
        public string RolFenbenia { get; set; }

        public override string ToString()
        {
            return string.Format("ID: {0}, Nombre: {1}, RolFenbenia: {2}", ID, Nombre, RolFenbenia);
        }
    }
}
