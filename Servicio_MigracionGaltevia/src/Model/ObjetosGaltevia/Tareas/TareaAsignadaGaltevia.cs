/*
 * Holds one task assignment read from JSON. Its day and time-slot masks are turned into BitArrays
 * by a custom converter, and its cadence type is parsed from the enum's name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Servicio_MigracionGaltevia.Tools;
using System;
using System.Collections;
using System.Text;

namespace Servicio_MigracionGaltevia.Model.ObjetosGaltevia.Tareas
{
    public class TareaAsignadaGaltevia
    {
        [JsonProperty("id")]
        public int ID { get; set; }
        [JsonProperty("usuario")]
        public int UserID { get; set; }
        [JsonProperty("tarea")]
        public int IdTarea { get; set; }
        [JsonProperty("tipo")]
        public int Tipo { get; set; }
        [JsonProperty("fecha_inicio")]
        public DateTime? FechaInicio { get; set; }
        [JsonProperty("fecha_fin")]
        public DateTime? FechaFin { get; set; }
        [JsonProperty("cad_num")]
        public int CadNum { get; set; }
        [JsonProperty("cad_tipo")]
        [JsonConverter(typeof(StringEnumConverter))]
        public TipoCadenciaGaltevia CadTipo { get; set; }
        [JsonProperty("cad_mensual")]
        public int CadMensual { get; set; }
        /// <summary>
        /// ToString reads bits 0 to 6 of this array, so it needs at least seven bits.
        /// </summary>
        [JsonProperty("cad_dias")]
        [JsonConverter(typeof(BitArrayConverter))]
        public BitArray CadDias { get; set; }
        /// <summary>
        /// ToString reads every bit of this array and needs at least one.
        /// </summary>
        [JsonProperty("franjas")]
        [JsonConverter(typeof(BitArrayConverter))]
        public BitArray FranjasAsignadas { get; set; }
        [JsonProperty("notas")]
        public string Notas { get; set; }

        /// <summary>
        /// Throws if either BitArray is null, if CadDias has fewer than seven bits or more than 32,
        /// or if FranjasAsignadas is empty.
        /// </summary>
        public override string ToString()
        {
            int[] cadDiasEntero = new int[1];
            // CopyTo packs the bits into the int with bit 0 as the least significant bit. For
            // example, bits 1,0,1,0,0,0,0 give 5.
            CadDias.CopyTo(cadDiasEntero, 0);
            StringBuilder sbda = new StringBuilder();
            sbda.Append('[');
            // Writes bits 0 to 5, each followed by a comma, and then bit 6 without one, giving
            // "[1,0,1,0,0,0,0]". Any bits past index 6 are left out.
            for (int i = 0; i < 6; i++)
            {
                char c = CadDias[i] == true ? '1' : '0';
                sbda.Append(c);
                sbda.Append(',');
            }
            sbda.Append(CadDias[6] == true ? '1' : '0');
            sbda.Append(']');

            StringBuilder sbfa = new StringBuilder();
            sbfa.Append('[');
            // Every bit except the last gets a trailing comma. An empty array would index -1 and
            // throw.
            for (int i = 0; i < FranjasAsignadas.Length - 1; i++)
            {
                char c = FranjasAsignadas[i] == true ? '1' : '0';
                sbfa.Append(c);
                sbfa.Append(',');
            }
            sbfa.Append(FranjasAsignadas[FranjasAsignadas.Length - 1] == true ? '1' : '0');
            sbfa.Append(']');
            return string.Format("Id: {0},  Tipo: {1}, FechaInicio: {2}, FechaFin: {3}, CadNum: {4}, CadTipo: {5}, CadMensual: {6}, CadDias as int: {7}, CadDias as str: {8}, Notas: {9}, FranjasAsignadas: {10}",
                ID,
                Tipo,
                FechaInicio,
                FechaFin,
                CadNum,
                CadTipo,
                CadMensual,
                cadDiasEntero[0],
                sbda,
                Notas,
                sbfa);
        }

    }
}
