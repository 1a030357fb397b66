/*
 * Result codes for agenda use cases; AgendaRepository.RefreshAll returns REFRESH_ALL_OK as an int.
 */
using System;

namespace Servicio_IntegracionNX1071.AgendaTelefonica.Aplicacion.Enum
{
    public enum UseCaseAgendaResult
    {
        REFRESH_ALL_FAIL,
        REFRESH_ALL_OK
    }
}
