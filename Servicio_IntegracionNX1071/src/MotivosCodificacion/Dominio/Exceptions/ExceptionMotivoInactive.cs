/*
 * Signals a coding reason that exists but is not active; the overridden Message embeds the stored
 * ID, so ID 12 yields text naming reason 12.
 */
using System;

namespace Servicio_IntegracionNX1071.MotivosCodificacion.Dominio.Exceptions
{
    public class ExceptionMotivoInactive:Exception
    {
        public int _IDMotivo { get; }
        public ExceptionMotivoInactive(int idMotivo)
        {
            _IDMotivo = idMotivo;
        } 
        
        public override string Message
        {
            get
            {
                return string.Format("El motivo de codificación con ID {0} no está activo", _IDMotivo);
            }
        }
    }
}
