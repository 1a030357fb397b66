/*
 * Result codes for console use cases, numbered 1 to 4 with none at 0.
 */
namespace Servicio_IntegracionNX1071.Consolas.Aplicacion.Enum
{
    public enum UseCaseConsolasResult
    {
        CONSOLE_INFO_UDPATED = 0x1,
        CONSOLE_CONFIG_UPDATED = 0x2,
        CONSOLE_CREATED =  0x3,
        CONSOLE_DELETED = 0x4
    }
}
