/*
 * Holds the JSON payload that records how an alarm or task was coded: the patient involved, the
 * reason, and a free-text description, each serialized under the English name in its JsonProperty
 * attribute.
 */
using Newtonsoft.Json;
using Servicio_ComunicacionMovil.Models;

namespace Servicio_ComunicacionMovil
{
    public class Codificacion
    {
        /// <summary>
        /// Identificador del paciente involucrado en la alarma
        /// </summary>
        [JsonProperty("patientID")]
        public int? IDPaciente { get; set; }

        /// <summary>
        /// Nombre del paciente involucrado en la alarma
        /// </summary>
        [JsonProperty("patientName")]
        public string NombrePaciente { get; set; }

        /// <summary>
        /// Serialized as "reason", like the other members, regardless of the Spanish property name.
        /// </summary>
        [JsonProperty("reason")]
        public ActionReason Motivo { get; set; }

        /// <summary>
        /// Texto que describe la codificación realizada a una alarma/tarea
        /// </summary>
        [JsonProperty("desc")]
        public string Texto { get; set; }
    }
}
