/*
 * Plain pair of an integer Identificador and a Nombre, without change notification.
 */
using Servicio_ComunicacionMovil.Types;

namespace Servicio_ComunicacionMovil.Models
{
    public class ActionReasonParamListItem
    {
        public int Identificador { get; set; }
        public string Nombre { get; set; }
    }
}
