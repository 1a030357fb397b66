/*
 * Task counterpart of ExceptionAlarmNotFound, raised by AvisosRepository.GetTask for an unknown
 * task id. NewTask and RemoveTask catch it as a normal outcome, and Message embeds the id.
 */
using PAComun.SistemaAvisos;
using System;

namespace Servicio_IntegracionNX1071.Avisos.Dominio.Exceptions
{
    public class ExceptionTaskNotFound : Exception
    {
        #region Atributos
        int _IDTarea;
        #endregion

        #region Getters y Setters
        #endregion

        #region Constructors
        public ExceptionTaskNotFound(int idTarea)
        {
            _IDTarea = idTarea;
        }

        #endregion

        public override string Message => $"No se ha encontrado la tarea {_IDTarea}";
    }
}
