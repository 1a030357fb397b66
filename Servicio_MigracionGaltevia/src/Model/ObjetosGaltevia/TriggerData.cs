/*
 * Maps one change-log entry from the remote JSON, shaped like the sample below: which table
 * changed, which row changed and when. Newtonsoft.Json converts the quoted id values to int and
 * parses the fecha text, which has no time zone, into a DateTime. ToString gives a one-line
 * summary.
 */
using Newtonsoft.Json;
using System;

namespace Servicio_MigracionGaltevia.Model.ObjetosGaltevia
{
    public class TriggerData
    {
            /*
        "id": "238232",
        "fecha": "2020-04-23 12:32:48",
        "tabla": "trig_usuario",
        "id_afectado": "1829"
             */

        /// <summary>
        /// Identificador del trigger.
        /// </summary>
        [JsonProperty("id")]
        public int Id { get; set; }

        /// <summary>
        /// Momento en el que se produjo el trigger.
        /// </summary>
        [JsonProperty("fecha")]
        public DateTime Fecha { get; set; }

        /// <summary>
        /// Tabla sobre la que se produjo el trigger. La apertura de la bd que estamos usando y que 
        /// hubiera hecho el movimiento que generó este trigger puede limitar cuáles estarán disponibles
        /// entre estas:
        /// - tb_medico
        /// - tb_tratamiento
        /// - tb_usuario
        /// - tb_tratamiento_usuario
        /// - trig_usuario
        /// - tb_planta
        /// - tb_seccion
        /// - tb_habitacion
        /// - tb_cama
        /// - usuario_residente
        /// </summary>
        [JsonProperty("tabla")]
        public string Tabla { get; set; }

        /// <summary>
        /// Identificador de la entrada en la tabla en cuestión.
        /// </summary>
        [JsonProperty("id_afectado")]
        public int IdAfectado { get; set; }

        /// <summary>
        /// Para debugging.
        /// </summary>
        public override string ToString()
        {
            // Fecha is printed with the current culture's default date format, so the same entry
            // can read differently on machines with other regional settings.
            return String.Format("ID: {0}, Fecha: {1}, Tabla: {2}, IdAfectado: {3}", Id, Fecha, Tabla, IdAfectado);
        }

    }
}
