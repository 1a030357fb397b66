using System;
using System.Collections.Generic;
using System.Linq;
using Servicio_IntegracionNX1071.Empleados.Dominio;
using Servicio_IntegracionNX1071.Shared.Loggers;
using DA = BD;
using Servicio_IntegracionNX1071.Empleados.Dominio.Exceptions;

namespace Servicio_IntegracionNX1071.Empleados.Infraestructura
{
    /// <summary>
    /// Repositorio de persistencia de la información de los empleados
    /// </summary>
    public class EmpleadoPersistenceSQL : IEmpleadoPersistence
    {
        // Interfaz de log de eventos
        private ILoggerEventos _LogEventos;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="logEventos">Interfaz de log de eventos</param>
        public EmpleadoPersistenceSQL(ILoggerEventos logEventos)
        {
            _LogEventos = logEventos;
        }

        /// <summary>
        /// Obtiene la información de todos los empleados
        /// </summary>
        /// <returns>Lista con la información de los empleados</returns>
        public List<Empleado> GetAll()
        {
            // One data context serves the whole load, so the card lookups in Convert use the same
            // connection as the staff query.
            using (DA.BDDataContext dc = new DA.BDDataContext())
            {
                List<Empleado> lista = new List<Empleado>();
                IEnumerable<DA.TRA_Trabajador> trabajadores = dc.TRA_Trabajadors;
                foreach (DA.TRA_Trabajador trabajador in trabajadores)
                {
                    // Conversion failures are swallowed here. Inactive staff, staff with no type
                    // and staff with no way to identify themselves are silently left out of the
                    // list.
                    try
                    {
                        Empleado emp = Convert(dc, trabajador);
                        lista.Add(emp);
                    }
                    catch { }
                }
                // The list holds only active staff with a type and a PIN or at least one card. An
                // empty list is a valid result.
                return lista;
            }
        }

        /// <summary>
        /// Convierte un trabajador de BD a un objeto Empleado
        /// </summary>
        /// <param name="dc">Dtacontext</param>
        /// <param name="trabajador">Trabajador de BD</param>
        /// <returns>Trabajador convertido en un objeto Empleado</returns>
        private Empleado Convert(DA.BDDataContext dc, DA.TRA_Trabajador trabajador)
        {
            // Comprobamos que el trabajador no esté de baja
            if (trabajador.PAC_Persona.Activo == false)
            {
                // Inactivity is checked first, so inactive staff never trigger the type and card
                // lookups.
                throw new ExceptionEmpleadoIsInactive(trabajador.IDPersona, trabajador.NombreCompleto);
            }

            Empleado emp = new Empleado();
            emp.ID = trabajador.IDPersona;
            emp.Nombre = trabajador.NombreCompleto;
            emp.PIN = trabajador.PAC_Persona.PIN;
            // GetTipoTrabajador throws ExceptionEmpleadoNoType both when the type cannot be read
            // and when it is null. Either way the employee is dropped.
            emp.Tipo = GetTipoTrabajador(trabajador);
            emp.SupervisorGlobal = trabajador.EsSupervisorGlobal;
            emp.SupervisorLocal = trabajador.EsSupervisorLocal;
            // A failed card lookup gives an empty list rather than an exception, so the employee
            // can still qualify through a PIN.
            emp.Tarjetas = GetTagsTrabajador(dc, trabajador);
            emp.IDImagen = trabajador.PAC_Persona.IDImagen;

            // Comprobamos que el trabajador tenga la información necesaria para identificarse
            if (!PuedeIdentificarseEnTerminal(emp))
            {
                // Raised only after all fields are filled, because the check needs both the PIN
                // and the cards.
                throw new ExceptionEmpleadoNoIdentification(emp.ID, emp.Nombre);
            }

            return emp;
        }

        /// <summary>
        /// Obtiene el tipo de trabajador
        /// </summary>
        /// <param name="trabajador">Información del trabajador</param>
        /// <returns>El tipo de trabajador</returns>
        private int GetTipoTrabajador(DA.TRA_Trabajador trabajador)
        {
            DA.SBA_TipoTrabajador tipoTrabajador;
            // Leemos el tipo de trabajador
            try
            {
                // Read errors are logged with the employee's name and ID before the exception is
                // turned into ExceptionEmpleadoNoType.
                tipoTrabajador = trabajador.GetTipoTrabajador();
            }
            catch (Exception ex)
            {
                // Se ha producido un error al acceder al tipo de trabajador
                _LogEventos.MensajeExcepcion("", "", string.Format("Error leyendo el tipo de trabajador de {0} (ID={1})", trabajador.NombreCompleto, trabajador.IDPersona), "0x000530", ex);
                throw new ExceptionEmpleadoNoType(trabajador.IDPersona, trabajador.NombreCompleto);
            }
            // Comprobamos que hayamos obtenido el tipo
            if (tipoTrabajador == null)
            {
                // El trabajador no tiene tipo
                throw new ExceptionEmpleadoNoType(trabajador.IDPersona, trabajador.NombreCompleto);
            }
            return tipoTrabajador.ID;
        }

        /// <summary>
        /// Obtiene el listado de tags de un trabajador
        /// </summary>
        /// <param name="dc">Datacontext</param>
        /// <param name="trabajador">Información del trabajador</param>
        /// <returns>Lista de códigos de las tarjetas del trabajador</returns>
        private List<string> GetTagsTrabajador(DA.BDDataContext dc, DA.TRA_Trabajador trabajador)
        {
            List<string> lista;
            try
            {
                // The first ToList brings the rows into memory, because Enum.IsDefined cannot be
                // translated to SQL. Only rows whose resource type is a TiposTarjeta value are
                // kept, and duplicate codes are removed. For example, codes A, A and B give A and
                // B.
                lista = dc.VREC_Persona_Tarjetas.Where(x => x.IDPersona == trabajador.IDPersona).ToList().Where(x => Enum.IsDefined(typeof(Aplicacion.Enum.TiposTarjeta), x.IDTipoRecurso)).Select(x => x.Codigo).Distinct().ToList();
            }
            catch (Exception ex)
            {
                // Se ha producido un error al acceder a las tarjetas
                _LogEventos.MensajeExcepcion("", "", string.Format("Error leyendo las tarjetas asocidas al trabajador {0} (ID={1})", trabajador.NombreCompleto, trabajador.IDPersona), "0x000530", ex);
                // Inicializamos la lista, ya que no vamos a intentar buscar las tarjetas más
                lista = new List<string>();
            }
            // Never null, so callers can read Count safely.
            return lista;
        }

        /// <summary>
        /// Comprueba si un empleado puede identificarse en las consolas (tiene alguna manera de hacerlo)
        /// </summary>
        /// <param name="empleado">Empleado</param>
        /// <returns>TRUE si el empleado puede identificarse en las consolas</returns>
        private bool PuedeIdentificarseEnTerminal(Empleado empleado)
        {
            // Comprobamos que tengamos algún PIN o alguna tarjeta
            return (string.IsNullOrEmpty(empleado.PIN) == false || empleado.Tarjetas.Count > 0);
        }
    }
}
