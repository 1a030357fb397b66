/*
 * Reads the IP element of a GET_PACIENTES request into IPTerminal. Empty text is kept as is, and
 * the value stays null when the element is absent.
 */
using System.Xml;

namespace Servicio_IntegracionNX0418
{
    public class MensajeGetPacientes : MensajeNX0418Recibido
    {
        public string IPTerminal { get; private set; }

        public MensajeGetPacientes(XmlDocument xml)
        {
            foreach (XmlNode node in xml.DocumentElement.ChildNodes)
            {
                if (node.Name == "IP")
                    this.IPTerminal = node.InnerText;
            }
        }
    }
}
