/*
 * Exception for a patient whose room has no terminal. It stores only the patient ID, and Message
 * is overridden to place that ID in fixed Spanish text, with no inner exception.
 */
using System;

namespace Servicio_IntegracionNX1071.Pacientes.Aplicacion.Exceptions
{
    class ExceptionPacienteNoTerminal : Exception
    {
        #region Atributos
        private int _IDPaciente;
        #endregion

        #region Constructores
        public ExceptionPacienteNoTerminal(int idPaciente) 
        {
            _IDPaciente = idPaciente;
        }
        #endregion

        #region Propiedades
        public override string Message
        {
            get { return string.Format("El paciente con ID = {0} está en una habitación sin terminal", _IDPaciente); }
        }
        #endregion
    }
}
