/*
 * Describes one time slot of a task, as read from JSON. Its start and end are nullable, so a
 * missing value leaves them null.
 */
using Newtonsoft.Json;
using System;

namespace Servicio_MigracionGaltevia.Model.ObjetosGaltevia.Tareas
{
    public class TareaGalteviaFranja
    {
        [JsonProperty("id")]
        public int ID { get; set; }
        [JsonProperty("tarea")]
        public int Tarea { get; set; }
        [JsonProperty("orden")]
        public int Orden { get; set; }
        [JsonProperty("nombre")]
        public string Nombre { get; set; }
        [JsonProperty("literal")]
        public string Literal { get; set; }
        /// <summary>
        /// A null Inicio or Fin prints as an empty string in ToString.
        /// </summary>
        [JsonProperty("inicio")]
        public DateTime? Inicio { get; set; }
        [JsonProperty("fin")]
        public DateTime? Fin { get; set; }

        public override string ToString()
        {
            // Orden comes last in this text even though it is declared third.
            return string.Format("ID: {0},Tarea: {1},Nombre: {2},Literal: {3},Inicio: {4},Fin: {5}, Orden {6}",
                ID,
                Tarea,
                Nombre,
                Literal,
                Inicio,
                Fin,
                Orden);
        }
    }
}
