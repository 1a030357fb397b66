/*
 * Thrown when an alarm id has no match. AvisosRepository catches it to tell an absent alarm apart,
 * and Message embeds the id it was built with.
 */
using PAComun.SistemaAvisos;
using System;

namespace Servicio_IntegracionNX1071.Avisos.Dominio.Exceptions
{
    public class ExceptionAlarmNotFound : Exception
    {
        #region Atributos
        int _IDAlarma;
        #endregion

        #region Getters y Setters
        #endregion

        #region Constructors
        public ExceptionAlarmNotFound(int idAlarma)
        {
            _IDAlarma = idAlarma;
        }

        #endregion

        public override string Message => $"No se ha encontrado la alarma {_IDAlarma}";
    }
}
