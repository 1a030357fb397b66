/*
 * Log message severities, with underlying values 0 to 3 from DEBUG to ERROR.
 */
namespace Servicio_IntegracionAntenasFEIG.Models
{
    public enum TipoMensajeLog
    {
        DEBUG,
        INFO,
        ATENCION, 
        ERROR
    }
}
