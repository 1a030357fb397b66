/*
 * JSON models for the resident API: residents with their province, and resident placements by room
 * and bed. The copy constructor combines a resident with placement data in the fields that JSON
 * skips.
 */
using System;
using Newtonsoft.Json;

namespace SyteRen.Models
{
    /// <summary>
    /// An active resident of the centre; Room, Bed and DatePlaceWasAssigned come from the room-and-bed list.
    /// </summary>
    public class Resident
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("surname")]
        public string Surname { get; set; }

        [JsonProperty("surname2")]
        public string Surname2 { get; set; }

        /// <summary>
        /// Nullable, so a missing or null birthDate stays null.
        /// </summary>
        [JsonProperty("birthDate")]
        public DateTime? BirthDate { get; set; }

        [JsonProperty("telephone")]
        public long? Telephone { get; set; }

        [JsonProperty("active")]
        public int Active { get; set; }

        [JsonProperty("document")]
        public string Document { get; set; }

        [JsonProperty("nif")]
        public string Nif { get; set; }

        [JsonProperty("nss")]
        public string Nss { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("locality")]
        public string Locality { get; set; }

        [JsonProperty("province")]
        public Province Province { get; set; }

        /// <summary>
        /// Room, Bed and DatePlaceWasAssigned are never read from or written to JSON. In the shown
        /// code only the copy constructor sets them.
        /// </summary>
        [JsonIgnore]
        public string Room { get; set; }

        [JsonIgnore]
        public string Bed { get; set; }

        /// <summary>
        /// Not nullable, so a resident built with the parameterless constructor holds
        /// default(DateTime) here.
        /// </summary>
        [JsonIgnore]
        public DateTime DatePlaceWasAssigned { get; set; }

        public Resident()
        {
        }

        /// <summary>
        /// Copies every public property by reflection, so new properties are included without
        /// changing this code. The copy is shallow: Province is shared with the source. A null
        /// resident makes GetValue throw.
        /// </summary>
        public Resident(Resident resident, string room, string bed, DateTime datePlaceWasAssigned)
        {
            foreach (var p in typeof(Resident).GetProperties())
                p.SetValue(this, p.GetValue(resident));
            // Assigned after the loop so that they replace the values copied from the source.
            Room = room;
            Bed = bed;
            DatePlaceWasAssigned = datePlaceWasAssigned;
        }
    }

    public class Province
    {
        [JsonProperty("id")]
        public int? Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }

    /// <summary>Where a resident lives: room, bed and since when.</summary>
    public class ResidentWithRoomAndBed
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("room")]
        public string Room { get; set; }

        [JsonProperty("bed")]
        public string Bed { get; set; }

        /// <summary>
        /// Not nullable, so Json.NET fails to deserialize a null start_date.
        /// </summary>
        [JsonProperty("start_date")]
        public DateTime Start_Date { get; set; }
    }
}
