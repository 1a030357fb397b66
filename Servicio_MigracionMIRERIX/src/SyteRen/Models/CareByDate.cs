/*
 * Defines the classes that Newtonsoft.Json fills from a care definition read from the service.
 * Each RootObject holds its descriptive data, its flags, one assignment object, an array of time
 * patterns and an array of per-resident links. Nothing here calls anything else: every mapping
 * comes from the JsonProperty names, some of which differ from the C# names (for example
 * "assigned" and "pattern"). Nullable members accept JSON null. A JSON null sent for a
 * non-nullable DateTime or int makes deserialization throw.
 */
using System;
using Newtonsoft.Json;

namespace SyteRen.Models
{
    /// <summary>
    /// Top-level care record. Its flags and counters are plain ints, not booleans, so the JSON
    /// values are kept as the service sends them.
    /// </summary>
    public class RootObject
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("comment")]
        public string Comment { get; set; }

        [JsonProperty("automaticRegistration")]
        public int AutomaticRegistration { get; set; }

        [JsonProperty("active")]
        public int Active { get; set; }

        /// <summary>
        /// StartDate is not nullable: if "startDate" is missing it stays DateTime.MinValue, and if
        /// it is JSON null, deserialization throws. EndDate below is nullable and accepts both
        /// cases.
        /// </summary>
        [JsonProperty("startDate")]
        public DateTime StartDate { get; set; }

        [JsonProperty("endDate")]
        public DateTime? EndDate { get; set; }

        /// <summary>
        /// Kept as an unparsed string, so any structure inside it is not read into objects here.
        /// </summary>
        [JsonProperty("fields")]
        public string Fields { get; set; }

        [JsonProperty("diaryComments")]
        public int DiaryComments { get; set; }

        [JsonProperty("assignedId")]
        public int AssignedId { get; set; }

        [JsonProperty("datetimeEdited")]
        public int DatetimeEdited { get; set; }

        [JsonProperty("centerId")]
        public int CenterId { get; set; }

        [JsonProperty("created_by")]
        public string CreatedBy { get; set; }

        [JsonProperty("updated_by")]
        public string UpdatedBy { get; set; }

        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public DateTime UpdatedAt { get; set; }

        [JsonProperty("icon")]
        public string Icon { get; set; }

        [JsonProperty("matriz")]
        public int Matriz { get; set; }

        [JsonProperty("panelId")]
        public int PanelId { get; set; }

        [JsonProperty("inBed")]
        public int InBed { get; set; }

        /// <summary>
        /// The JSON key "assigned" maps to a differently named property; renaming the key breaks
        /// the binding silently, because the attribute has no Required setting.
        /// </summary>
        [JsonProperty("assigned")]
        public ResidentsAssignedTo ResidentsAssignedTo { get; set; }

        /// <summary>
        /// Arrays stay null when their key is absent from the JSON, so callers must check before
        /// iterating.
        /// </summary>
        [JsonProperty("pattern")]
        public Pattern[] Patterns { get; set; }

        [JsonProperty("resident_cares")]
        public ResidentCare[] ResidentCares { get; set; }
    }

    /// <summary>
    /// Its timestamps are nullable, unlike those of RootObject, so null values here deserialize
    /// without error.
    /// </summary>
    public class ResidentsAssignedTo
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("created_at")]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public DateTime? UpdatedAt { get; set; }
    }

    /// <summary>
    /// One scheduling rule of a care. Only Hour and Minute are always numbers. The day-based
    /// members and SporadicDate are nullable, so an absent or null value stays null rather than 0.
    /// </summary>
    public class Pattern
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("dayId")]
        public int? DayId { get; set; }

        [JsonProperty("dayMonth")]
        public int? DayMonth { get; set; }

        [JsonProperty("each_number_days")]
        public int? EachNumberDays { get; set; }

        [JsonProperty("week")]
        public int? Week { get; set; }

        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public DateTime UpdatedAt { get; set; }

        [JsonProperty("patternPeriodicityId")]
        public int PatternPeriodicityId { get; set; }

        [JsonProperty("sporadicDate")]
        public DateTime? SporadicDate { get; set; }

        [JsonProperty("careId")]
        public int CareId { get; set; }

        [JsonProperty("hour")]
        public int Hour { get; set; }

        [JsonProperty("minute")]
        public int Minute { get; set; }
    }

    /// <summary>
    /// Links a resident to a care for a period. EndDate is nullable to accept a null end, while
    /// StartDate must be a valid date.
    /// </summary>
    public class ResidentCare
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("centerId")]
        public int CenterId { get; set; }

        [JsonProperty("residentId")]
        public int ResidentId { get; set; }

        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public DateTime UpdatedAt { get; set; }

        [JsonProperty("careId")]
        public int CareId { get; set; }

        [JsonProperty("startDate")]
        public DateTime StartDate { get; set; }

        [JsonProperty("endDate")]
        public DateTime? EndDate { get; set; }
    }
}
