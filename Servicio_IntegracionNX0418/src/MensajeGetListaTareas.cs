/*
 * Takes the IDEmpleado element of a GET_LISTA_TAREAS request as IDTrabajador. A missing element
 * leaves 0, and unparseable text makes int.Parse throw.
 */
using System.Xml;

namespace Servicio_IntegracionNX0418
{
    public class MensajeGetListaTareas : MensajeNX0418Recibido
    {
        public int IDTrabajador { get; private set; }

        public MensajeGetListaTareas(XmlDocument xml)
        {
            foreach (XmlNode node in xml.DocumentElement.ChildNodes)
            {
                if (node.Name == "IDEmpleado")
                    this.IDTrabajador = int.Parse(node.InnerText);
            }
        }
    }
}
