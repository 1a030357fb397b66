/*
 * Message reporting that a task has finished, written under the XML root element TAREA_FINALIZADA.
 * It carries only the task ID and a result code, with no internal identifier.
 */
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using System.Xml.Serialization;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeTareaCodificada
{
    [XmlRoot("TAREA_FINALIZADA")]
    public class MensajeTareaCodificada : MensajeAEnviar
    {
        public int IDTarea { get; set; }
        public int Resultado { get; set; }

        public MensajeTareaCodificada()
        {
        }

        public MensajeTareaCodificada(int idTarea, int resultado)
        {
            IDTarea = idTarea;
            Resultado = resultado;
        }
    }
}
