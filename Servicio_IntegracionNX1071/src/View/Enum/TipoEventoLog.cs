/*
 * Log event levels: DEBUG is 0, INFO 1, ATENCION 2 and ERROR 3.
 */
namespace Servicio_IntegracionNX1071.View.Enum
{
    public enum TipoEventoLog
    {
        INFO = 1,
        DEBUG = 0,
        ATENCION = 2,
        ERROR = 3
    }
}
