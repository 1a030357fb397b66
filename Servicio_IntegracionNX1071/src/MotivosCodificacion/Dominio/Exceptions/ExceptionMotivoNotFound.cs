/*
 * Internal exception for a coding reason ID with no match, thrown by both the SQL lookup and the
 * cache lookup; Message embeds that ID.
 */
using System;

namespace Servicio_IntegracionNX1071.MotivosCodificacion.Dominio.Exceptions
{
    internal class ExceptionMotivoNotFound:Exception
    {
        public int _IDMotivo { get; }
        public ExceptionMotivoNotFound(int idMotivo)
        {
            _IDMotivo = idMotivo;
        }
        public override string Message
        {
            get
            {
                return string.Format("No se ha encontrado el motivo de codificación con ID {0}", _IDMotivo);
            }
        }
    }
}
