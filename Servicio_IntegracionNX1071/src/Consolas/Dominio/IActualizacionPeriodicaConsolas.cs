/*
 * Declares three operations: set an interval in minutes, return a list of console ids, and record
 * the latest update time for one console id.
 */
using System.Collections.Generic;

namespace Servicio_IntegracionNX1071.Consolas.Dominio
{
    public interface IActualizacionPeriodicaConsolas
    {
        void SetTiempoActualizacionPeriodica(int minutosEntreActualizacionesPeriodicas);

        List<int> ConsolasPendientesDeActualizacionPeriodica();

        void ActualizarFechaUltimaActualizacionPeriodica(int idConsola);
    }
}
