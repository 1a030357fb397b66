/*
 * Models one scheduled care returned for a resident on a date, with its list of fields. Both
 * classes override ToString to give readable text for logs: the response nests one line per field
 * under its own values.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SyteRen.Models
{
    public class CamposCareID
    {
        [JsonProperty("code")]
        public string Code { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("measure")]
        public string Measure { get; set; }
        [JsonProperty("mandatory")]
        public bool Mandatory { get; set; }
        /// <summary>
        /// Left as object, so it holds whatever JSON value the service sends; ToString prints it
        /// with its own ToString, and a null prints as empty.
        /// </summary>
        [JsonProperty("value")]
        public object Value { get; set; }

        public override string ToString()
        {
            return String.Format("Code: {0}, Type: {1}, Name: {2}, Measure: {3}, Mandatory: {4}, Value: {5}", Code, Type, Name, Measure, Mandatory, Value);
        }
    }

    public class CaresByDateResponseData
    {
        [JsonProperty("careId")]
        public int CareId { get; set; }
        [JsonProperty("residentId")]
        public int ResidentId { get; set; }
        [JsonProperty("hour")]
        public int Hour { get; set; }
        [JsonProperty("minutes")]
        public int Minutes { get; set; }
        [JsonProperty("date")]
        public DateTime Date { get; set; }
        [JsonProperty("fields")]
        public List<CamposCareID> Campos { get; set; }
        [JsonProperty("orden")]
        public string Orden { get; set; }

        public override string ToString()
        {
            string strCampos = "";
            // Campos must not be null here, or this loop throws. Each field goes on its own
            // tab-indented line.
            foreach (var c in Campos)
            {
                strCampos += "\n\t" + c.ToString();
            }
            strCampos += "\n";
            // Date is formatted with the current culture's default pattern.
            return String.Format("CareId: {0},\n ResidentId: {1},\n Hour: {2},\n Minutes: {3},\n Date: {4},\n CamposCareID: {5},\n Orden: {6}",
                    CareId, ResidentId, Hour, Minutes, Date, strCampos, Orden);
        }
    }


}
