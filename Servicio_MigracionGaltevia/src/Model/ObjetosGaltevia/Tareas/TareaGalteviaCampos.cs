/*
 * Describes one input field of a task, as read from JSON. Unlike the other task types, the field's
 * id and the task id arrive as strings. The field's type and its required flag are parsed by
 * custom converters.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Servicio_MigracionGaltevia.Tools;

namespace Servicio_MigracionGaltevia.Model.ObjetosGaltevia.Tareas
{
    public class TareaGalteviaCampos
    {
        [JsonProperty("id")]
        public string ID { get; set; }
        [JsonProperty("tarea")]
        public string IdTarea { get; set; }
        [JsonProperty("nombre")]
        public string Nombre { get; set; }
        [JsonProperty("orden")]
        public int Orden { get; set; }
        [JsonProperty("literal")]
        public string Literal { get; set; }
        /// <summary>
        /// TipoCampoConverter turns the JSON "tipo" value into the enum; plain enum parsing is not
        /// used here.
        /// </summary>
        [JsonProperty("tipo")]
        [JsonConverter(typeof(TipoCampoConverter))]
        public TipoCampoTareaGaltevia Tipo { get; set; }
        [JsonProperty("mascara")]
        public string Mascara { get; set; }
        [JsonProperty("opciones")]
        public string Opciones { get; set; }
        [JsonProperty("longitud")]
        public int Longitud { get; set; }
        /// <summary>
        /// BoolConverter reads "requerido", so the JSON value need not be a native boolean.
        /// </summary>
        [JsonProperty("requerido")]
        [JsonConverter(typeof(BoolConverter))]
        public bool Requerido { get; set; }

        /// <summary>
        /// Prints every property in declaration order, and the Tipo enum appears by name.
        /// </summary>
        public override string ToString()
        {
            return string.Format("ID: {0}, IdTarea: {1}, Nombre: {2}, Orden: {3}, Literal: {4}, Tipo: {5}, Mascara: {6}, Opciones: {7}, Longitud: {8}, Requerido: {9}",
                ID,
                IdTarea,
                Nombre,
                Orden,
                Literal,
                Tipo,
                Mascara,
                Opciones,
                Longitud,
                Requerido
                );
        }
    }
}
