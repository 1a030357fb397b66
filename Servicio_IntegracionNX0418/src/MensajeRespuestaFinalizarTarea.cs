/*
 * Reply with root TAREA_FINALIZADA, giving the task ID and a numeric Resultado code.
 */
using System.Xml.Serialization;

namespace Servicio_IntegracionNX0418
{
    [XmlRoot("TAREA_FINALIZADA")]
    public class MensajeRespuestaFinalizarTarea : MensajeNX0418Enviar
    {
        public int IDTarea { get; set; }
        public int Resultado { get; set; }

        public MensajeRespuestaFinalizarTarea() { }
    }
}
