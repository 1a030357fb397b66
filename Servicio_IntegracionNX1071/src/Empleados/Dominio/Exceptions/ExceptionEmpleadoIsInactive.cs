using System;

namespace Servicio_IntegracionNX1071.Empleados.Dominio.Exceptions
{
    /// <summary>
    /// Raised when the person linked to an employee is not active. The message includes the name
    /// and ID.
    /// </summary>
    class ExceptionEmpleadoIsInactive : Exception
    {
        // Id del empleado no encontrado
        private int _IDEmpleado;
        // Nombre
        private string _NombreEmpleado;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="idEmpleado">Id del empleado</param>
        /// <param name="nombre">Nombre del empleado</param>
        public ExceptionEmpleadoIsInactive(int idEmpleado, string nombre)
        {
            // The name is stored as given and may be null. string.Format then prints it as empty.
            _IDEmpleado = idEmpleado;
            _NombreEmpleado = nombre;
        }

        public override string Message
        {
            get { return string.Format("El empleado {0} (ID={1}) está de baja", _NombreEmpleado, _IDEmpleado); }
        }
    }
}
