using Newtonsoft.Json;
using System;
using System.Globalization;

namespace SyteRen.Utils
{
    /// <summary>
    /// Converter que obliga a que al serializar como JSON se tenga que convertir
    /// los valores numericos a su representación con comillas.
    /// Ejemplo: "{ "numero": "2" }"
    /// </summary>
    public sealed class FormatNumbersAsTextConverter : JsonConverter
    {
        /// <summary>
        /// Write-only converter: reading JSON through it is unsupported, so it is only for
        /// serializing.
        /// </summary>
        public override bool CanRead => false;
        public override bool CanWrite => true;

        public override bool CanConvert(Type type)
        {
            // Only exact int properties are quoted; long, nullable int and other numeric types
            // pass through unchanged.
            return type == typeof(int);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            int number = (int)value;
            // Invariant culture keeps the text free of locale grouping or signs, e.g. 1500 is
            // written as "1500".
            writer.WriteValue(number.ToString(CultureInfo.InvariantCulture));
        }

        public override object ReadJson(JsonReader reader, Type type, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
