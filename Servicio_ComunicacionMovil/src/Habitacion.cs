using Newtonsoft.Json;
using PAComun.Clases;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Servicio_ComunicacionMovil
{
    /// <summary>
    /// Room as sent to the app. Only presences, patients, defaultPatientId, id and desc are
    /// serialized; terminal and zone data stay on the server.
    /// </summary>
    public class Habitacion
    {
        [JsonProperty("presences")] public List<PersonalSanitario> ListaPresencias { get; set; }
        [JsonProperty("patients")] public List<Persona> ListaPersonasAsignables { get; set; }
        [JsonProperty("defaultPatientId")] public int? PersonaPorDefecto { get; set;}
        [JsonProperty("id")] public int ID { get; set; }
        [JsonProperty("desc")] public string Nombre { get; set; }
        [JsonIgnore] public int? IDTerminal { get; set; }
        [JsonIgnore] public List<Persona> ListaPacientesEnHabitacion { get; set; }
        [JsonIgnore] public int ZonaTerminal { get; set; }
        /// <summary>
        /// Zones that HabitacionContieneZona matches: the room's own zone, plus its child zones
        /// when it is not a common zone.
        /// </summary>
        private List<int> ListaZonasHabitacion = new List<int>(); //Lista de IDs de zonas que pertenecen a habitacion




        /// <summary>
        /// Room with ID 0 and the unknown-room name. ListaPersonasAsignables is the same list
        /// instance as ListaPacientesEnHabitacion, so adding to one adds to the other.
        /// </summary>
        public Habitacion() {
            this.ID = 0;
            this.Nombre = Properties.Resources.HabitacionDesconocida;
            this.ListaPacientesEnHabitacion = new List<Persona>();
            this.ListaPresencias = new List<PersonalSanitario>();
            this.ListaPersonasAsignables = ListaPacientesEnHabitacion;
        }

        public Habitacion(BD.BDDataContext dc, int idZona, bool zonaComun) {
            this.ListaZonasHabitacion = new List<int>();
            BD.PLA_Zona zona = dc.PLA_Zonas.FirstOrDefault(x => x.ID == idZona);
            this.ID = idZona;
            this.Nombre = zona.Nombre;
            this.ZonaTerminal = idZona;
            // The empty catch leaves IDTerminal null when the zone has no terminal-type resource.
            try
            {
                var terminalResidencia = zona.REC_Recursos.FirstOrDefault(x => PAComun.GlobalVariables.ListaTiposRecursoTerminal.Contains(x.IDTipoRecurso));
                this.IDTerminal = terminalResidencia.ID;
            }
            catch { }

            // Private room: residents are every person linked through client-zone rows to this
            // zone or its children. Type is PACIENTE when a CLI_Cliente exists, otherwise
            // TRABAJADOR.
            if(!zonaComun)
            {
                //1º Obtiene todas las zonas que dependen de esta zona
                this.ListaZonasHabitacion = dc.PLA_LeerZonasHijas(zona.ID).Select(x => x.IDZona.Value).ToList();
                this.ListaZonasHabitacion.Add(zona.ID);
                //2º Obtengo toda la lista de ClienteZona para relacionar los IDClientes y las IDZonas de esta Habitacion
                List<BD.VPLA_ClienteZona> listClienteZonas = dc.VPLA_ClienteZonas.ToList();
                // The whole client-zone view is loaded above, so this filter runs in memory.
                List<BD.VPLA_ClienteZona> lPacHab = listClienteZonas.Where(x => ListaZonasHabitacion.Contains(x.IDZona)).ToList();
                //3º Obtengo los pacientes/residentes de la habitación
                this.ListaPacientesEnHabitacion = dc.PAC_Personas
                    .Where(x => lPacHab.Select(p => p.IDCliente).Contains(x.ID))
                    .Select(x => new Persona(x.ID, x.NombreCompleto, x.CLI_Cliente != null ? (int)Persona.PersonType.PACIENTE : (int)Persona.PersonType.TRABAJADOR))
                    .ToList();
            }
            else
            {
                // Common zone: covers only itself. People are loaded only when a terminal was
                // found, taking every client whose place assignment has started and not yet ended.
                // Otherwise the list stays null until it is replaced just below.
                this.ListaZonasHabitacion = new List<int>() { idZona };
                if(this.IDTerminal != null)
                {
                    this.ListaPacientesEnHabitacion = dc.VPLA_AsignacionPlazas.Where(x => x.FechaInicio < DateTime.Now && (x.FechaFin == null || x.FechaFin.Value > DateTime.Now))
                        .Where(x => x.IDCliente != null)
                        .Select(x => new Persona((int)x.IDCliente.Value, x.Cliente, (int)Persona.PersonType.PACIENTE)).ToList();
                }
            }
            this.ListaPresencias = new List<PersonalSanitario>();
            // Keeps the list non-null so "patients" is never serialized as null.
            if(this.ListaPacientesEnHabitacion == null)
            {
                this.ListaPacientesEnHabitacion = new List<Persona>();
            }
            this.ListaPersonasAsignables = ListaPacientesEnHabitacion;
        }

        /// <summary>
        /// Retorna si la zona pasada por parámetro como idZona pertenece a esta habitación
        /// </summary>
        /// <param name="idZona"></param>
        /// <returns></returns>
        public bool HabitacionContieneZona(int idZona)
        {
            return ListaZonasHabitacion.Contains(idZona);
        }

        public void SetResidentesAsignablesHabitacion()
        {
            if(!ReferenceEquals(ListaPersonasAsignables, ListaPacientesEnHabitacion))
            {
                ListaPersonasAsignables.AddRange(ListaPacientesEnHabitacion);
            }
        }

        /// <summary>
        /// A null person is ignored. The person is added only if their ID is not already
        /// assignable, then becomes the default. While the two lists are shared, this also adds
        /// them to ListaPacientesEnHabitacion.
        /// </summary>
        public void AsignarPersonaDefecto(Persona persona) {
            if(persona == null)
            {
                return;
            }
            if(!ListaPersonasAsignables.Select(x => x.ID).Contains(persona.ID))
            {
                ListaPersonasAsignables.Add(persona);
            }
            PersonaPorDefecto = persona.ID;
        }

        /// <summary>
        /// Reinicia la lista de presencias de esta Habitación. Normalmente se utiliza cuando se empieza a codificar un paciente en esta Habitación
        /// </summary>
        public void ResetPresencias()
        {
            this.ListaPresencias.Clear();
        }

        /// <summary>
        /// Añade un nuevo sanitario a la lista de presencias de esta Habitación.
        /// Retorna true solo en caso de que el sanitario no esté en la lista de presencias y por tanto se haya añadido correctamente
        /// </summary>
        /// <param name="pers"></param>
        /// <returns></returns>
        public bool NuevaPresencia(PersonalSanitario pers)
        {
            // Duplicates are detected by ID, not by reference.
            if(pers == null)
            {
                return false;
            }
            else if(ListaPresencias.Select(x => x.ID).Contains(pers.ID))
            {
                return false;
            }
            ListaPresencias.Add(pers);
            return true;
        }

        public bool EliminarPresencia(int idPersona) {
            // Removes only the first entry with that ID and returns false when none exists.
            PersonalSanitario eliminar = ListaPresencias.FirstOrDefault(x => x.ID == idPersona);
            if(eliminar == null)
            {
                return false;
            }
            ListaPresencias.Remove(eliminar);
            return true;
        }




        /// <summary>
        /// Retorna una nueva instancia tipo Habitación que es una copia de la Habitación pasada por parámetro.
        /// Normalmente se utiliza para generar la Habitación que se almacena en Configuracion y utilizar esa nueva Habitación para la codificación.
        /// Así se evita que si se codifica uno queden registrados los demás sanitarios que se usara luego para codificar a otro paciente.
        /// Es como producir un reinicio de la Habitación y reiniciar la lista de presencias.
        /// En caso de que haya varios pacientes en la misma Habitación se indicara qué paciente es el que se debe mostrar por pantalla y poner the Person por defecto.
        /// </summary>
        public static Habitacion GetCopiaZona(Habitacion hab, Persona persDefecto)
        {
            Habitacion copyHabitacion = new Habitacion();
            copyHabitacion.ID = hab.ID;
            copyHabitacion.Nombre = hab.Nombre;
            copyHabitacion.IDTerminal = hab.IDTerminal;
            copyHabitacion.ZonaTerminal = hab.ZonaTerminal;
            copyHabitacion.ListaPresencias = new List<PersonalSanitario>();
            copyHabitacion.ListaPresencias.AddRange(hab.ListaPresencias);
            copyHabitacion.ListaZonasHabitacion = new List<int>();
            copyHabitacion.ListaZonasHabitacion.AddRange(hab.ListaZonasHabitacion);
            copyHabitacion.ListaPacientesEnHabitacion = new List<Persona>();
            if (hab.ListaPacientesEnHabitacion != null)
            {
                copyHabitacion.ListaPacientesEnHabitacion.AddRange(hab.ListaPacientesEnHabitacion);
            }
            copyHabitacion.ListaPersonasAsignables = new List<Persona>();
            // With no default, every room resident is assignable and PersonaPorDefecto stays null.
            if (persDefecto == null)
            {
                copyHabitacion.ListaPersonasAsignables.AddRange(copyHabitacion.ListaPacientesEnHabitacion);
                return copyHabitacion;
            }
            // Patient default: room residents plus the default if their ID is missing. E.g.
            // residents {7, 9} and default 12 give assignable {7, 9, 12} and defaultPatientId 12.
            if (persDefecto.Tipo == (int)Persona.PersonType.PACIENTE)
            {
                copyHabitacion.ListaPersonasAsignables.AddRange(copyHabitacion.ListaPacientesEnHabitacion);
                if (!copyHabitacion.ListaPacientesEnHabitacion.Select(x => x.ID).Contains(persDefecto.ID))
                {
                    copyHabitacion.ListaPersonasAsignables.Add(persDefecto);
                }
                copyHabitacion.PersonaPorDefecto = persDefecto.ID;
            }
            else
            {
                // Worker default: only that person is assignable, and room residents are not
                // offered.
                copyHabitacion.ListaPersonasAsignables.Add(persDefecto);
                copyHabitacion.PersonaPorDefecto = persDefecto.ID;
            }
            return copyHabitacion;
        }
    }
}
