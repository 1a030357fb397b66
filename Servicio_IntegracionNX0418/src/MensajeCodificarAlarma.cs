/*
 * Turns a CODIFICAR_ALARMA request into nullable fields by scanning the root's direct children and
 * matching each element name exactly. CrearMensaje builds it, and the caller reads the properties
 * afterwards.
 */
using System.Xml;

namespace Servicio_IntegracionNX0418
{
    public class MensajeCodificarAlarma : MensajeNX0418Recibido
    {
        public string IP { get; set; }
        /// <summary>
        /// Only IP has a public setter; every other field is set solely by this constructor.
        /// </summary>
        public int? IDAlarma { get; private set; }
        public int? IDAvisoBD { get; private set; }
        public int? IDInterno { get; private set; }
        public int? IDPaciente { get; private set; }
        public int? IDMotivo { get; private set; }
        public string Observaciones { get; private set; }

        /// <summary>
        /// An element that is missing or has empty text leaves its field null. Numeric text that
        /// int.Parse rejects throws out of the constructor, unknown elements are skipped, and a
        /// repeated element keeps its last value.
        /// </summary>
        public MensajeCodificarAlarma(XmlDocument xml)
        {
            foreach (XmlNode node in xml.DocumentElement.ChildNodes)
            {
                if (node.Name == "IP")
                    this.IP = string.IsNullOrEmpty(node.InnerText) ? null : node.InnerText;
                else if (node.Name == "IDAlarma")
                    this.IDAlarma = string.IsNullOrEmpty(node.InnerText) ? (int?)null : int.Parse(node.InnerText);
                else if (node.Name == "IDInterno")
                    this.IDInterno = string.IsNullOrEmpty(node.InnerText) ? (int?)null : int.Parse(node.InnerText);
                else if (node.Name == "IDAvisoBD")
                    this.IDAvisoBD = string.IsNullOrEmpty(node.InnerText) ? (int?)null : int.Parse(node.InnerText);
                else if (node.Name == "IDPaciente")
                    this.IDPaciente = string.IsNullOrEmpty(node.InnerText) ? (int?)null : int.Parse(node.InnerText);
                else if (node.Name == "IDMotivo")
                    this.IDMotivo = string.IsNullOrEmpty(node.InnerText) ? (int?)null : int.Parse(node.InnerText);
                else if (node.Name == "Observaciones")
                    this.Observaciones = string.IsNullOrEmpty(node.InnerText) ? null : node.InnerText;
            }
        }
    }
}
