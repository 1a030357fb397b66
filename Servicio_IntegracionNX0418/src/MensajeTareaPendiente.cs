/*
 * Announces one new pending task, serialized under the NUEVA_TAREA root element.
 */
using System.Xml.Serialization;

namespace Servicio_IntegracionNX0418
{
    [XmlRoot("NUEVA_TAREA")]
    public class MensajeTareaPendiente : MensajeNX0418Enviar
    {
        public TareasPendientes.Tarea Tarea { get; set; }

        public MensajeTareaPendiente() { }
    }
}
