/*
 * Declares terminal lookup by id or IP address, each console's principal and reserve connection
 * lists, the console ids tied to a terminal, and terminal deletion. A single refresh returns a
 * list of ids, whereas refreshing all returns a bool.
 */
using System.Collections.Generic;

namespace Servicio_IntegracionNX1071.Terminales.Dominio
{
    public interface ITerminalRepository
    {
        Terminal Get(int idTerminal);
        Terminal Get(string direccionIP);
        List<Terminal> GetAll();
        List<Terminal> GetConexionesPrincipales(int idConsola);
        List<Terminal> GetConexionesReserva(int idConsola);
        List<int> GetIdConsolasAsociadasATerminal(int idTerminal);

        void DeleteTerminal(int idTerminal);

        List<int> Refresh(int idTerminal);
        bool RefreshAll();
    }
}
