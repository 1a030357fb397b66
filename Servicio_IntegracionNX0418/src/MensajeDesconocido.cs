/*
 * Keeps the whole received document as XML text, so a message with an unrecognised root can still
 * be inspected.
 */
using System.IO;
using System.Xml;

namespace Servicio_IntegracionNX0418
{
    public class MensajeDesconocido : MensajeNX0418Recibido
    {
        public string Mensaje { get; private set; }

        public MensajeDesconocido(XmlDocument xml)
        {
            using (StringWriter sw = new StringWriter())
            {
                using (XmlWriter xw = XmlWriter.Create(sw))
                {
                    xml.WriteTo(xw);
                    // Flush pushes buffered writer output into sw before its text is read.
                    xw.Flush();
                    Mensaje = sw.GetStringBuilder().ToString();
                }
            }
        }
    }
}
