/*
 * Announces one new pending alarm with its IP; XmlRoot makes the serialized root element
 * NUEVA_ALARMA.
 */
using System.Xml.Serialization;

namespace Servicio_IntegracionNX0418
{
    [XmlRoot("NUEVA_ALARMA")]
    public class MensajeAlarmaPendiente : MensajeNX0418Enviar
    {
        public AlarmasPendientes.Alarma Alarma { get; set; }
        public string IP { get; set; }

        public MensajeAlarmaPendiente() { }
    }
}
