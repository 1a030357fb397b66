using System;

namespace Servicio_IntegracionNX1071.Empleados.Dominio.Exceptions
{
    /// <summary>
    /// Excepciones de empleado no encontrado
    /// </summary>
    public class ExceptionEmpleadoNotFound : Exception
    {
        // Id del empleado no encontrado
        private int _IDEmpleado;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="idEmpleado">Id del empleado</param>
        public ExceptionEmpleadoNotFound(int idEmpleado)
        {
            // Only the ID is kept, since the cache lookup has no name to report.
            _IDEmpleado = idEmpleado;
        }

        /// <summary>
        /// The message is built from the stored ID instead of being passed to the base Exception
        /// constructor.
        /// </summary>
        public override string Message
        {
            get { return string.Format("No se ha encontrado al empleado con ID {0}", _IDEmpleado); }
        }
    }
}
