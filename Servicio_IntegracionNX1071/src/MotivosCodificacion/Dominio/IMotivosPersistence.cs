/*
 * Declares read access to MotivoCodificacion records, either one by id or all of them.
 */
using System.Collections.Generic;

namespace Servicio_IntegracionNX1071.MotivosCodificacion.Dominio
{
    public interface IMotivosPersistence
    {
        MotivoCodificacion Get(int idMotivo);

        List<MotivoCodificacion> GetAll();
    }
}
