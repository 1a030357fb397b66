/*
 * Exception for a patient ID with no room linked to it. It stores only the ID, and Message is
 * overridden to place that ID in fixed Spanish text, with no inner exception.
 */
using System;

namespace Servicio_IntegracionNX1071.Pacientes.Aplicacion.Exceptions
{
    class ExceptionPacienteNoRoom:Exception
    {
        #region Atributos
        private int _IDPaciente;
        #endregion

        #region Constructores
        public ExceptionPacienteNoRoom(int idPaciente) 
        {
            _IDPaciente = idPaciente;
        }
        #endregion

        #region Propiedades
        public override string Message
        {
            get { return string.Format("El paciente con ID = {0} no tiene habitación asociada", _IDPaciente); }
        }
        #endregion
    }
}
