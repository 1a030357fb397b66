using System;

namespace Servicio_IntegracionNX1071.Empleados.Dominio.Exceptions
{
    /// <summary>
    /// Excepciones de empleado sin tipo
    /// </summary>
    class ExceptionEmpleadoNoType : Exception
    {
        // Id del empleado
        private int _IDEmpleado;
        // Nombre del empleado
        private string _NombreEmpleado;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="idEmpleado">Id del empleado</param>
        /// <param name="nombre">Nombre del empleado</param>
        public ExceptionEmpleadoNoType(int idEmpleado, string nombre)
        {
            // Used both when reading the worker type fails and when the type is null, so the
            // message does not say which case happened.
            _IDEmpleado = idEmpleado;
            _NombreEmpleado = nombre;
        }

        /// <summary>
        /// The message names the employee by name and ID.
        /// </summary>
        public override string Message
        {
            get { return string.Format("El empleado {0} (ID={1}) no tiene tipo de trabajador", _NombreEmpleado, _IDEmpleado); }
        }
    }
}
