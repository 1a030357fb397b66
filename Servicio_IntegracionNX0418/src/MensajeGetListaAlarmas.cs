/*
 * Reads the IP element of a GET_LISTA_ALARMAS request. Empty text stays an empty string, and a
 * missing element leaves IP null.
 */
using System.Xml;

namespace Servicio_IntegracionNX0418
{
    public class MensajeGetListaAlarmas : MensajeNX0418Recibido
    {
        public string IP { get; private set; }

        public MensajeGetListaAlarmas(XmlDocument xml)
        {
            foreach (XmlNode node in xml.DocumentElement.ChildNodes)
            {
                if (node.Name == "IP")
                    this.IP = node.InnerText;
            }
        }

    }
}
