/*
 * Declares MotivoCodificacion lookup by id or as a full list, and refreshes of one motivo or all
 * of them, each returning a UseCaseResult.
 */
using System.Collections.Generic;

using Servicio_IntegracionNX1071.Shared;

namespace Servicio_IntegracionNX1071.MotivosCodificacion.Dominio
{
    public interface IMotivosRepository
    {
        MotivoCodificacion Get(int idMotivo);
        List<MotivoCodificacion> GetAll();

        UseCaseResult Refresh(int idMotivo);
        UseCaseResult RefreshAll();
    }
}
