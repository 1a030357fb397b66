/*
 * Maps one treatment record from the remote JSON, shaped like the sample below, and renders it as
 * text for logging. Numeric and flag fields arrive as quoted strings. Newtonsoft.Json turns the
 * quoted numbers into int by itself. BoolConverter handles emblistable, StringEnumConverter maps
 * cad_tipo onto TipoCadenciaGaltevia, and BitArrayConverter turns cad_dias into a BitArray.
 * ToString reads CadDias directly, so it needs that field filled with at least seven bits.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Servicio_MigracionGaltevia.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Servicio_MigracionGaltevia.Model.ObjetosGaltevia
{
    public class TratamientoGaltevia
    {
        /*
        {
            "id": "29921",
            "usuario": "204",
            "generico": "FORTEBAL CALCIO-VITAMINA D3",
            "nom_comercial": null,
            "emblistable": "0",
            "tipo": "1",
            "fecha_inicio": "2021-03-25",
            "fecha_fin": null,
            "cad_num": "0",
            "cad_tipo": "semanal",
            "cad_mensual": "0",
            "cad_dias": "[1, 0, 1, 1, 1, 0, 0]",
            "pos4": "1",
            "pos8": "0",
            "pos12": "0",
            "pos16": "1",
            "pos20": "0",
            "pos24": "0",
            "notas": null
        }*/

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("usuario")]
        public int UserID { get; set; }

        [JsonProperty("generico")]
        public string Generico { get; set; }

        [JsonProperty("nom_comercial")]
        public string NomComercial { get; set; }

        /// <summary>
        /// BoolConverter is needed because the flag arrives as the text "0" or "1", as in the
        /// sample, rather than as a JSON boolean.
        /// </summary>
        [JsonProperty("emblistable"), JsonConverter(typeof(BoolConverter))]
        public bool Emblistable { get; set; }

        /// <summary>
        /// 1 = Orden medica, 2 = Receta ocasional
        /// </summary>
        [JsonProperty("tipo")]
        public int Tipo { get; set; }

        /// <summary>
        /// En formato "yyyy-MM-dd"
        /// </summary>
        [JsonProperty("fecha_inicio")]
        public DateTime? FechaInicio { get; set; }

        /// <summary>
        /// En formato "yyyy-MM-dd"
        /// </summary>
        [JsonProperty("fecha_fin")]
        public DateTime? FechaFin { get; set; }

        [JsonProperty("cad_num")]
        public int CadNum { get; set; }

        /// <summary>
        /// StringEnumConverter matches text such as "semanal" to a TipoCadenciaGaltevia member
        /// name. Text with no matching member makes deserialization of the whole object throw.
        /// </summary>
        [JsonProperty("cad_tipo"), JsonConverter(typeof(StringEnumConverter))]
        public TipoCadenciaGaltevia CadTipo { get; set; }

        [JsonProperty("cad_mensual")]
        public int CadMensual { get; set; }

        /// <summary>
        /// A list such as [1, 0, 1, 1, 1, 0, 0] becomes a BitArray. ToString reads indices 0 to 6.
        /// </summary>
        [JsonProperty("cad_dias"), JsonConverter(typeof(BitArrayConverter))]
        public BitArray CadDias { get; set; }

        [JsonProperty("pos4")]
        public int Pos4 { get; set; }

        [JsonProperty("pos8")]
        public int Pos8 { get; set; }

        [JsonProperty("pos12")]
        public int Pos12 { get; set; }

        [JsonProperty("pos16")]
        public int Pos16 { get; set; }

        [JsonProperty("pos20")]
        public int Pos20 { get; set; }

        [JsonProperty("pos24")]
        public int Pos24 { get; set; }

        [JsonProperty("notas")]
        public string Notas { get; set; }


        public override string ToString()
        {
            // CopyTo packs the bits into one int, with bit i of the BitArray as bit i of the int.
            // The sample [1, 0, 1, 1, 1, 0, 0] gives 1 + 4 + 8 + 16 = 29. A BitArray longer than
            // 32 bits does not fit the one-element array and makes CopyTo throw.
            int[] CadenciaDias = new int[1];
            CadDias.CopyTo(CadenciaDias, 0);

            var sb = new StringBuilder();
            sb.Append('[');
            // Writes the first six bits, each followed by a comma, then the seventh with no comma,
            // so the sample prints [1,0,1,1,1,0,0]. A BitArray with fewer than seven bits throws
            // ArgumentOutOfRangeException on the indexer.
            for(int i=0; i<6; i++)
            {
                char bit = CadDias[i] ? '1' : '0';
                sb.Append(bit);
                sb.Append(',');
            }
            sb.Append(CadDias[6] ? '1' : '0');
            sb.Append(']');

            // Null values such as FechaFin or Notas print as empty text. The argument list must
            // stay in step with placeholders 0 to 18.
            return string.Format("Id: {0}, Generico: {1}, NomComercial: {2}, Emblistable: {3}, Tipo: {4}, FechaInicio: {5}, FechaFin: {6}, CadNum: {7}, CadTipo: {8}, CadMensual: {9}, CadDias as int: {10}, CadDias as str: {11}, Pos4: {12}, Pos8: {13}, Pos12: {14}, Pos16: {15}, Pos20: {16}, Pos24: {17}, Notas: {18}",
                Id, Generico, NomComercial, Emblistable, Tipo, FechaInicio, FechaFin, CadNum, CadTipo, CadMensual, CadenciaDias[0], 
                sb.ToString(), Pos4, Pos8, Pos12, Pos16, Pos20, Pos24, Notas);
        }


    }
}
