/*
 * Exception for a patient ID that cannot be found. It stores only the ID, and Message is
 * overridden to place that ID in fixed Spanish text, with no inner exception.
 */
using System;

namespace Servicio_IntegracionNX1071.Pacientes.Aplicacion.Exceptions
{
    class ExceptionPacienteNotFound : Exception
    {
        #region Atributos
        private int _IDPaciente;
        #endregion

        #region Constructores
        public ExceptionPacienteNotFound(int idPaciente) 
        {
            _IDPaciente = idPaciente;
        }
        #endregion

        #region Propiedades
        public override string Message
        {
            get { return string.Format("No se ha encontrado al paciente con ID = {0}", _IDPaciente); }
        }
        #endregion
    }
}
