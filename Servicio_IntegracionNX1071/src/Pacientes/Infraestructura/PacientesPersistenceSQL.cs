using System;
using System.Collections.Generic;
using System.Linq;
using Servicio_IntegracionNX1071.Pacientes.Dominio;
using Servicio_IntegracionNX1071.Shared.Loggers;
using DA = BD;
using Servicio_IntegracionNX1071.Pacientes.Aplicacion.Exceptions;

namespace Servicio_IntegracionNX1071.Pacientes.Infraestructura
{
    /// <summary>
    /// Capa de persistencia de la información de los pacientes
    /// </summary>
    class PacientesPersistenceSQL : IPacientesPersistence
    {
        // Interafz de log de eventos
        private ILoggerEventos _LogEventos;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="logEventos">Interfaz de log de eventos</param>
        public PacientesPersistenceSQL(ILoggerEventos logEventos)
        {
            // Only unexpected conversion errors are logged.
            _LogEventos = logEventos;
        }

        /// <summary>
        /// Obtiene la información de un paciente
        /// </summary>
        /// <param name="idPaciente">Id del paciente</param>
        /// <returns>La información del paciente</returns>
        /// <exception cref="ExceptionPacienteNotFound">Excepción de paciente no encontrado</exception>
        /// <exception cref="ExceptionPacienteInactive">Excepción de paciente desactivado</exception>
        /// <exception cref="ExceptionPacienteNoRoom">Excepción de paciente no tiene habitación</exception>
        /// <exception cref="ExceptionPacienteNoTerminal">Excepción de habitación no tiene terminal asociado</exception>
        public Paciente Get(int idPaciente)
        {
            using (DA.BDDataContext dc = new DA.BDDataContext())
            {
                // Only CLI_Clientes rows count as patients, matched by IDPersona.
                DA.CLI_Cliente cliDA = dc.CLI_Clientes.FirstOrDefault(x => x.IDPersona == idPaciente);
                if (cliDA == null)
                    throw new ExceptionPacienteNotFound(idPaciente);

                // The checks in Convert can throw any of the documented patient exceptions to the
                // caller.
                return Convert(cliDA, dc);
            }
        }

        /// <summary>
        /// Obtiene la información de todos los pacientes
        /// </summary>
        /// <returns>Lista con la información de los pacientes</returns>
        public List<Paciente> GetAll()
        {
            List<Paciente> lista = new List<Paciente>();
            using (DA.BDDataContext dc = new DA.BDDataContext())
            {
                // All clients are loaded and each one is filtered in turn using the same context.
                IEnumerable<DA.CLI_Cliente> listaClienteDA = dc.CLI_Clientes;
                foreach (DA.CLI_Cliente cliDA in listaClienteDA)
                {
                    try
                    {
                        // Patients that are inactive, have no room or have no terminal are skipped
                        // quietly. Other errors are logged and the loop continues.
                        lista.Add(Convert(cliDA, dc));
                    }
                    catch (ExceptionPacienteInactive)
                    {
                        // El paciente está de baja, no se muestra
                    }
                    catch (ExceptionPacienteNoRoom)
                    {
                        // El paciente no tiene cama, no se muestra
                    }
                    catch (ExceptionPacienteNoTerminal)
                    {
                        // El paciente no tiene terminal, no se muestra
                    }
                    catch (Exception ex)
                    {
                        _LogEventos.MensajeExcepcion("", "", string.Format("Error importando el paciente con ID {0}", cliDA.IDPersona), "0x000976", ex);
                    }
                }
            }            
            return lista;
        }

        /// <summary>
        /// Convierte un paciente de la BD de NX1071 en un objeto Paciente
        /// </summary>
        /// <param name="cliente">El paciente NX1071</param>
        /// <param name="dc">BDDataContext</param>
        /// <returns>El paciente convertido</returns>
        /// <exception cref="ExceptionPacienteInactive">Excepción de paciente desactivado</exception>
        /// <exception cref="ExceptionPacienteNoRoom">Excepción de paciente no tiene habitación</exception>
        /// <exception cref="ExceptionPacienteNoTerminal">Excepción de habitación no tiene terminal asociado</exception>
        private Paciente Convert(DA.CLI_Cliente cliente, DA.BDDataContext dc)
        {
            // Comprobamos que el paciente no esté de baja
            if (cliente.PAC_Persona.Activo == false)
            {
                // Inactivity is checked before the room and terminal lookups, which query the
                // database.
                throw new ExceptionPacienteInactive(cliente.IDPersona);
            }

            Paciente pac = new Paciente();
            pac.ID = cliente.IDPersona;
            pac.Nombre = cliente.PAC_Persona.NombreCompleto;
            pac.Informacion = cliente.PAC_Persona.Observaciones;
            // Cama is never set here, so it stays null.
            pac.IDImagen = cliente.PAC_Persona.IDImagen;

            // Comprobamos que el paciente tenga habitación
            DA.PLA_Zona cama = cliente.HabitacionActual(dc);
            // A patient with no current room cannot be linked to a terminal, so they are excluded.
            if (cama == null)
            {
                throw new ExceptionPacienteNoRoom(cliente.IDPersona);
            }

            // Comprobamos que la habitación tenga terminal
            DA.REC_Recurso terminal = cama.DaTerminalPorHabitacion(dc);
            // The room lookup and the terminal lookup must both succeed to give the patient an
            // IDTerminal.
            if (terminal == null)
            {
                throw new ExceptionPacienteNoTerminal(cliente.IDPersona);
            }
            // The terminal ID is what RefreshAll filters on.
            pac.IDTerminal = terminal.ID;

            // Ya hemos pasado las comprobaciones
            return pac;
        }       
    }
}
