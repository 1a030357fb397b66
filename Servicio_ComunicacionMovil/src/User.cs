/*
 * Represents a health worker together with the rooms they manage, and derives the displayed name
 * and patient list from that data. The JsonIgnore marks keep all of these members out of JSON
 * output.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Servicio_ComunicacionMovil
{
    public partial class User
    {
        /// <summary>
        /// Nombre del usuario//paciente aunque se devuelve el login
        /// </summary>
        [JsonIgnore]
        public string Nombre
        {
            get
            {
                return InfoPersonal.Nombre;
            }
        }

        /// <summary>
        /// Tipo del personal sanitario (Login, enfermero o médio)
        /// </summary>
        [JsonIgnore]
        public int Tipo { get; set; }

        /// <summary>
        /// Habitaciones que el usuario puede gestionar
        /// </summary>
        [JsonIgnore]
        public List<Habitacion> Habitaciones { get; set; }

        /// <summary>
        /// Datos del personal sanitario
        /// </summary>
        [JsonIgnore]
        public PersonalSanitario InfoPersonal { get; set; }

        /// <summary>
        /// Lista de pacientes que puede gestionar el personal sanitario
        /// </summary>
        [JsonIgnore]
        public List<Persona> Pacientes
        {
            get
            {
                // The list is rebuilt on every read by flattening each room's assignable people in
                // room order. A person listed in two rooms appears twice, and no rooms gives an
                // empty list.
                return Habitaciones.SelectMany(x => x.ListaPersonasAsignables).ToList();
            }
        }

        public User(PersonalSanitario info, int tipoPersonal, List<Habitacion> listaHab)
        {
            InfoPersonal = info;
            Tipo = tipoPersonal;
            // The caller's list is copied, so later changes to it don't alter this user's rooms.
            // The Habitacion objects themselves are shared.
            Habitaciones = new List<Habitacion>();
            Habitaciones.AddRange(listaHab);
        }
    }
}
