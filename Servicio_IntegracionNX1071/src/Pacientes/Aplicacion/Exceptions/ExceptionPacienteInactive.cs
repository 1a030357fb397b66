/*
 * Exception for a patient ID that is marked inactive. It stores only the ID, and Message is
 * overridden to place that ID in fixed Spanish text, so no inner exception is carried.
 */
using System;

namespace Servicio_IntegracionNX1071.Pacientes.Aplicacion.Exceptions
{
    class ExceptionPacienteInactive : Exception
    {
        #region Atributos
        private int _IDPaciente;
        #endregion

        #region Constructores
        public ExceptionPacienteInactive(int idPaciente) 
        {
            _IDPaciente = idPaciente;
        }
        #endregion

        #region Propiedades
        public override string Message
        {
            get { return string.Format("El paciente con ID = {0} está dado de baja", _IDPaciente); }
        }
        #endregion
    }
}
