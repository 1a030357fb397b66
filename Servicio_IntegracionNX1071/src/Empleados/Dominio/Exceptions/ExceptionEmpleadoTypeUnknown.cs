using System;

namespace Servicio_IntegracionNX1071.Empleados.Dominio.Exceptions
{
    /// <summary>
    /// Holds the employee's identity and the type ID that was not recognised, so the message can
    /// show the value that failed.
    /// </summary>
    class ExceptionEmpleadoTypeUnknown : Exception
    {
        // Id del empleado
        private int _IDEmpleado;
        // Nombre del empleado
        private string _NombreEmpleado;
        // Tipo de trabajador desconocido
        private int _Tipo;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="idEmpleado">Id del empleado</param>
        /// <param name="nombre">Nombre del empleado</param>
        /// <param name="tipoTrabajador">Tipo de trabajador</param>
        public ExceptionEmpleadoTypeUnknown(int idEmpleado, string nombre, int tipoTrabajador)
        {
            _IDEmpleado = idEmpleado;
            _NombreEmpleado = nombre;
            // The unrecognised type ID is kept so it can be logged.
            _Tipo = tipoTrabajador;
        }

        public override string Message
        {
            get { return string.Format("El empleado {0} (ID={1}) tiene un tipo de trabajador desconocido (ID={2})", _NombreEmpleado, _IDEmpleado, _Tipo); }
        }
    }
}
