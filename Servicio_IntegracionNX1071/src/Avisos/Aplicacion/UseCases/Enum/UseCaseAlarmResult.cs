/*
 * Outcome codes for adding alarms or tasks; ITEM_ALREADY_EXISTS stops the new-item use cases.
 */
using System;

namespace Servicio_IntegracionNX1071.Avisos.Aplicacion.UseCases.Enum
{
    public enum UseCaseAlarmResult
    {
        ITEM_ERROR,
        ITEM_OK,
        ITEM_ALREADY_EXISTS
    }
}
