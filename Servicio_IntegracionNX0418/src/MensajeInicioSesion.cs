/*
 * Reads the employee ID from an INICIO_SESION_CONSOLA request; text that fails to parse is
 * replaced by a fixed sentinel instead of throwing.
 */
using System.Xml;

namespace Servicio_IntegracionNX0418
{
    public class MensajeInicioSesion : MensajeNX0418Recibido
    {
        public int IDEmpleadoERROR { get { return -100; } }
        /// <summary>
        /// Stays 0 when no IDEmpleado element exists, and equals IDEmpleadoERROR (-100) after a
        /// parse failure.
        /// </summary>
        public int IDEmpleado { get; private set; }

        public MensajeInicioSesion(XmlDocument xml)
        {
            foreach (XmlNode node in xml.DocumentElement.ChildNodes)
            {
                if (node.Name == "IDEmpleado")
                {
                    try
                    {
                        this.IDEmpleado = int.Parse(node.InnerText);
                    }
                    catch
                    {
                        this.IDEmpleado = IDEmpleadoERROR;
                    }
                }
            }
        }
    }
}
