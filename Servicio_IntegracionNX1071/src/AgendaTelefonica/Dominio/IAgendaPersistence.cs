/*
 * Contract for loading the whole agenda from storage, used by AgendaRepository.RefreshAll.
 */
using System.Collections.Generic;

namespace Servicio_IntegracionNX1071.AgendaTelefonica.Dominio
{
    public interface IAgendaPersistence
    {
        List<TelefonoAgenda> GetAll();
    }
}
