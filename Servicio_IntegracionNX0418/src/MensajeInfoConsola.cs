/*
 * Parses an INFO_CONSOLA report of MAC, IP and version from the root's children, turning the
 * numeric version into a two-part text.
 */
using System.Xml;

namespace Servicio_IntegracionNX0418
{
    public class MensajeInfoConsola : MensajeNX0418Recibido
    {
        public string DireccionMAC { get; private set; }
        public string DireccionIP { get; private set; }
        public string Version { get; private set; }

        public MensajeInfoConsola(XmlDocument xml)
        {
            foreach (XmlNode node in xml.DocumentElement.ChildNodes)
            {
                if (node.Name == "Mac")
                    this.DireccionMAC = node.InnerText;
                else if (node.Name == "IP")
                    this.DireccionIP = node.InnerText;
                else if (node.Name == "Version")
                {
                    try
                    {
                        int ver = int.Parse(node.InnerText);
                        // Splits the number into high byte and low byte as two-digit parts: 258
                        // gives 258/256 = 1 and 258%256 = 2, so "01.02".
                        this.Version = string.Format("{0:D2}.{1:D2}", ver / 256, ver % 256);
                    }
                    catch
                    {
                        // Any failure, including empty or non-numeric text, yields this label
                        // instead of throwing.
                        this.Version = "Indeterminada";
                    }
                }
            }
        }
    }
}
