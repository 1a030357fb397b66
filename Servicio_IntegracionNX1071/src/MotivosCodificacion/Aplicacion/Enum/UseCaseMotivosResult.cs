/*
 * Refresh outcome codes for motivo use cases: 0 means error and 1 means success.
 */
namespace Servicio_IntegracionNX1071.MotivosCodificacion.Aplicacion.Enum
{
    public enum UseCaseMotivosResult
    {
        REFRESH_ERROR = 0,
        REFRESH_OK = 1
    }
}
