/*
 * Declares read access to Consola records, either all of them or one by id.
 */
using System.Collections.Generic;

namespace Servicio_IntegracionNX1071.Consolas.Dominio
{
    public interface IConsolasPersistence
    {
        List<Consola> GetAll();
        Consola Get(int idConsola);
    }
}
