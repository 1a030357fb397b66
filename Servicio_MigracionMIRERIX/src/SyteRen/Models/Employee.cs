using Newtonsoft.Json;

namespace SyteRen.Models
{
    /// <summary>
    /// An active worker of the centre; Pin, Tarjeta and AtiendeTareas come from the basic list (EmployeeBasic).
    /// </summary>
    public class Employee : EmployeeBasic
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("firstSurname")]
        public string FirstSurname { get; set; }

        [JsonProperty("secondSurname")]
        public string SecondSurname { get; set; }

        [JsonProperty("nifNie")]
        public string NifNie { get; set; }

        [JsonProperty("active")]
        public int Active { get; set; }

        public Employee()
        {
        }

        public Employee(Employee employee, string pin, string tarjeta, int atiendeTareas)
        {
            Id = employee.Id;
            Name = employee.Name;
            FirstSurname = employee.FirstSurname;
            SecondSurname = employee.SecondSurname;
            NifNie = employee.NifNie;
            Active = employee.Active;
            Pin = pin;
            Tarjeta = tarjeta;
            AtiendeTareas = atiendeTareas;
        }
    }

    /// <summary>
    /// The basic record of an active worker: PIN, card and whether the worker attends tasks (1).
    /// </summary>
    public class EmployeeBasic
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("pin")]
        public string Pin { get; set; }

        [JsonProperty("tarjeta")]
        public string Tarjeta { get; set; }

        [JsonProperty("atiendeTareas")]
        public int AtiendeTareas { get; set; }
    }
}
