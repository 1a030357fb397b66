using System;

namespace Servicio_IntegracionNX1071.Empleados.Dominio.Exceptions
{
    /// <summary>
    /// Raised when an employee has neither a PIN nor any card, so they cannot sign in on a console.
    /// </summary>
    public class ExceptionEmpleadoNoIdentification : Exception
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
        public ExceptionEmpleadoNoIdentification(int idEmpleado, string nombre)
        {
            // The ID and name are kept only to build the message.
            _IDEmpleado = idEmpleado;
            _NombreEmpleado = nombre;
        }

        public override string Message
        {
            get { return string.Format("El empleado {0} (ID={1}) no puede identificarse en la consola", _NombreEmpleado, _IDEmpleado); }
        }
    }
}
