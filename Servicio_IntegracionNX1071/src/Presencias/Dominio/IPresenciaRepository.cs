/*
 * Declares presence queries for a worker, limited by a maximum number of minutes and optionally
 * narrowed to a single terminal.
 */
using System.Collections.Generic;

namespace Servicio_IntegracionNX1071.Presencias.Dominio
{
    public interface IPresenciaRepository
    {
        List<Presencia> Get(int idTrabajador, int maxMinutes);
        List<Presencia> Get(int idTrabajador, int idTerminal, int maxMinutes);
    }
}
