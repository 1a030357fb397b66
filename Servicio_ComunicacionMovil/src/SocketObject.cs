/*
 * Defines JSON payload types: SocketObject bundles alarm and task lists with a nextPage value and
 * round-trips itself through Newtonsoft.Json. Persona carries an id, a name and an integer type
 * and converts to Models.Patient. PersonalSanitario extends Persona as a worker with a staff-type
 * string and permission flags, some kept out of JSON.
 */
using Newtonsoft.Json;
using PAComun.SistemaAvisos;
using System.Collections.Generic;

namespace Servicio_ComunicacionMovil
{
    public class SocketObject
    {
        /// <summary>
        /// With no JsonProperty names, these three properties serialize under their C# names:
        /// Alarmas, Tareas and nextPage.
        /// </summary>
        public List<Alarma> Alarmas { get; set; }
        public List<Tarea> Tareas { get; set; }
        public int nextPage { get; set; }

        /// <summary>
        /// Uses Newtonsoft's default settings, so null lists are written as null.
        /// </summary>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static SocketObject FromJson(string data)
        {
            return JsonConvert.DeserializeObject<SocketObject>(data);
        }
    }
    public class Persona {
        public enum PersonType
        {
            PACIENTE = 1,
            TRABAJADOR = 2
        }
        [JsonProperty("id")] public int ID { get; set; }
        [JsonProperty("desc")] public string Nombre { get; set; }
        [JsonProperty("type")] public int Tipo { get; set; }

        public Persona(int id, string nombre, int tipo)
        {
            ID = id;
            Nombre = nombre;
            Tipo = tipo;
        }

        /// <summary>
        /// Copies ID, Nombre and Tipo into a new Models.Patient, a separate object from this
        /// Persona.
        /// </summary>
        public Models.Patient ToPatient()
        {
            return new Models.Patient { Id = ID, Desc = Nombre, Type = Tipo };
        }
    }

    public class PersonalSanitario : Persona {
        [JsonProperty("type")] public string TipoPersonal { get; set; }
        /// <summary>
        /// These three flags are left out of JSON, while the four Puede flags below are written
        /// under their property names.
        /// </summary>
        [JsonIgnore] public bool EsSupervisorAlarmas { get; set; }
        [JsonIgnore] public bool EsSupervisorTareas { get; set; }
        [JsonIgnore] public bool PuedeAtenderAlarmasMedico { get; set; }
        public bool PuedeCodificarAlarmas { get; set; }
        public bool PuedeCodificarTareas { get; set; }
        public bool PuedeSeleccionarPacientes { get; set; }
        public bool PuedeVerHabitacionEnSeleccionPacientes { get; set; }

        /// <summary>
        /// Always marks the person as TRABAJADOR through the base constructor; permission flags
        /// stay false and IdTipoPersonal stays 0 unless set later.
        /// </summary>
        public PersonalSanitario(int id, string nombre, string tipo)
            : base(id, nombre, (int)PersonType.TRABAJADOR)
        {
            this.TipoPersonal = tipo;
        }
        public PersonalSanitario(int id, string nombre, string tipo, bool supervisorAlarmas, bool supervisorTareas, bool atenderAlarmasMedico, bool puedeCodificarAlarmas, bool puedeCodificarTareas, bool puedeSeleccionarPacientes, bool puedeVerHabitacionEnPacientes)
            : this(id, nombre, tipo)
        {
            this.EsSupervisorAlarmas = supervisorAlarmas;
            this.EsSupervisorTareas = supervisorTareas;
            this.PuedeAtenderAlarmasMedico = atenderAlarmasMedico;
            this.PuedeCodificarAlarmas = puedeCodificarAlarmas;
            this.PuedeCodificarTareas = puedeCodificarTareas;
            this.PuedeSeleccionarPacientes = puedeSeleccionarPacientes;
            this.PuedeVerHabitacionEnSeleccionPacientes = puedeVerHabitacionEnPacientes;
        }

        /// <summary>
        /// IdTipoPersonal es el ID que hay en la tabla LPER_TipoPersonal. No utilizar el campo TipoPersonal (String) de esta misma instancia de PersonalSanitario
        /// </summary>
        public int IdTipoPersonal { get; set; }
    }
}
