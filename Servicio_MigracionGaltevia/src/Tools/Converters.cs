/*
 * Json.NET converters that read the web service's loosely typed values into bool, BitArray and
 * TipoCampoTareaGaltevia. Each one writes its value back in a single fixed form.
 */
using System;
using System.Collections;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servicio_MigracionGaltevia.Tools
{
    /// <summary>A flag that the web service sends as true/false, 1/0 or "1"/"0" ("S"/"N", "si"/"no").</summary>
    public class BoolConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(bool);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A null token gives a null string and so false. The text is trimmed and lower-cased,
            // so " SI " becomes "si" and reads as true. Any other text, such as "0", "no" or "",
            // reads as false.
            string valor = reader.Value?.ToString().Trim().ToLowerInvariant();
            return valor == "1" || valor == "true" || valor == "s" || valor == "si";
        }

        /// <summary>
        /// Always writes the number 1 or 0, never true or false.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => writer.WriteValue((bool)value ? 1 : 0);
    }

    /// <summary>Bits (days, slots) that the web service sends as a string of 0/1 ("1001001") or an array of them.</summary>
    public class BitArrayConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(BitArray);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JToken token = JToken.Load(reader);
            if (token.Type == JTokenType.Null)
                return null;
            // In an array, an element whose text is "true" becomes "1" and every other element
            // contributes its trimmed text, so [1,0,1] gives "101". Any other token uses its text
            // as is, for example "1001001".
            string bits = token.Type == JTokenType.Array ? string.Concat(token.Select(t => t.ToString().Trim().ToLowerInvariant() == "true" ? "1" : t.ToString().Trim())) : token.ToString();
            // Drops every character other than 0 and 1, so "1,0,0" becomes "100". Input with no
            // such characters gives an empty BitArray.
            bits = new string(bits.Where(c => c == '0' || c == '1').ToArray());
            // Bit i is taken from character i, reading left to right.
            return new BitArray(bits.Select(c => c == '1').ToArray());
        }

        /// <summary>
        /// Writes the bits back as a 0/1 string in the same order.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => writer.WriteValue(string.Concat(((BitArray)value).Cast<bool>().Select(b => b ? '1' : '0')));
    }

    /// <summary>The kind of a task's field, sent as its number or its name.</summary>
    public class TipoCampoConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(TipoCampoTareaGaltevia);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A null value becomes "". That fails TryParse, and Enum.Parse then throws
            // ArgumentException.
            string valor = reader.Value?.ToString().Trim() ?? "";
            // A number is cast directly, even when it is not a defined member. A name is parsed
            // ignoring case.
            return int.TryParse(valor, out int n) ? (TipoCampoTareaGaltevia)n : (TipoCampoTareaGaltevia)Enum.Parse(typeof(TipoCampoTareaGaltevia), valor, true);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => writer.WriteValue((int)value);
    }
}
