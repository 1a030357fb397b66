/*
 * Contract for the cached agenda: RefreshAll reloads it, Get finds one number, GetAll lists every
 * entry.
 */
using Servicio_IntegracionNX1071.Shared;
using System.Collections.Generic;

namespace Servicio_IntegracionNX1071.AgendaTelefonica.Dominio
{
    public interface IAgendaRepository
    {
        TelefonoAgenda Get(string telefono);

        List<TelefonoAgenda> GetAll();

        UseCaseResult RefreshAll();
    }
}
