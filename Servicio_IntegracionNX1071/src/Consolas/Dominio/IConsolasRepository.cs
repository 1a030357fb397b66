/*
 * Declares console lookup by id, IP address or MAC address, plus a map from console id to IP
 * string. It also declares refreshes: refreshing one console returns a UseCaseResult, while
 * refreshing all returns nothing.
 */
using System.Collections.Generic;

using Servicio_IntegracionNX1071.Shared;

namespace Servicio_IntegracionNX1071.Consolas.Dominio
{
    public interface IConsolasRepository
    {
        List<Consola> GetAll();
        Consola Get(int idConsola);

        Consola GetByIPAdress(string ipAddress);
        Consola GetByMACAdress(string macAddress);
        Dictionary<int, string> GetConsolesIdIPAddress();

        UseCaseResult Refresh(int idConsola);
        void RefreshAll();
    }
}
