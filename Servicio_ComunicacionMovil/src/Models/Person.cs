/*
 * Person record serialised with Json.NET, using the property names as JSON keys, since no
 * JsonProperty attributes rename them.
 */
using Newtonsoft.Json;
using System;

namespace Servicio_ComunicacionMovil.Models
{
    public class Person
    {
        public int Id { get; set; }

        public string FullName { get; set; }
        public string Name { get; set; }
        public string Surname { get; set; }
        public string Image { get; set; }
        public string Remarks { get; set; }

        /// <summary>
        /// Non-nullable: JSON without this key deserialises to DateTime.MinValue.
        /// </summary>
        public DateTime DateOfBirth { get; set; }

        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static Person FromJson(string json)
        {
            return JsonConvert.DeserializeObject<Person>(json);
        }
    }
}
