/*
 * Reads a CODIFICAR_TAREA request from the root's direct children into nullable fields, matched by
 * exact element name, for callers of CrearMensaje.
 */
using System.Xml;

namespace Servicio_IntegracionNX0418
{
    public class MensajeCodificarTarea : MensajeNX0418Recibido
    {
        public int? IDTarea { get; private set; }
        public int? IDAvisoBD { get; private set; }
        public int? IDMotivo { get; private set; }
        public int IDTrabajador { get; private set; }
        public string Observaciones { get; private set; }

        /// <summary>
        /// Missing or empty elements leave a field null, non-numeric IDs make int.Parse throw, and
        /// a repeated element overwrites the earlier value.
        /// </summary>
        public MensajeCodificarTarea(XmlDocument xml)
        {
            foreach (XmlNode node in xml.DocumentElement.ChildNodes)
            {
                if (node.Name == "IDTarea")
                    this.IDTarea = string.IsNullOrEmpty(node.InnerText) ? (int?)null : int.Parse(node.InnerText);
                else if (node.Name == "IDAvisoBD")
                    this.IDAvisoBD = string.IsNullOrEmpty(node.InnerText) ? (int?)null : int.Parse(node.InnerText);
                else if (node.Name == "IDMotivo")
                    this.IDMotivo = string.IsNullOrEmpty(node.InnerText) ? (int?)null : int.Parse(node.InnerText);
                else if (node.Name == "Observaciones")
                    this.Observaciones = string.IsNullOrEmpty(node.InnerText) ? null : node.InnerText;
            }
        }
    }
}
