/*
 * Declares read access to Terminal records, either one by id or all of them.
 */
using System.Collections.Generic;

namespace Servicio_IntegracionNX1071.Terminales.Dominio
{
    public interface ITerminalPersistence
    {
        Terminal Get(int idTerminal);

        List<Terminal> GetAll();
    }
}
