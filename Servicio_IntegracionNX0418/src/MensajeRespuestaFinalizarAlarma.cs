/*
 * Reply serialized under the ALARMA_FINALIZADA root, returning the alarm ID, IP and a numeric
 * Resultado code.
 */
using System.Xml.Serialization;

namespace Servicio_IntegracionNX0418
{
    [XmlRoot("ALARMA_FINALIZADA")]
    public class MensajeRespuestaFinalizarAlarma : MensajeNX0418Enviar
    {
        public int IDAlarma { get; set; }
        public string IP { get; set; }
        public int Resultado { get; set; }

        public MensajeRespuestaFinalizarAlarma() { }
    }
}
