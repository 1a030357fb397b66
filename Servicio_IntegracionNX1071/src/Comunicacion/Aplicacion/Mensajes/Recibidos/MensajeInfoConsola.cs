/*
 * Handles the information a console sends when synchronization starts. The constructor picks the
 * MAC, IP, hardware type and version out of the child elements and turns the numeric version into
 * text. ProcesarMensaje first records the periodic update and logs the start. It then sets the
 * console's crypto key from the MAC in the message and stores the hardware type when one was sent.
 * Only after that does it send a PING followed by the configuration parameters.
 */
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaParametros;
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.Shared;
using System.Xml;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Recibidos
{
    public class MensajeInfoConsola : MensajeRecibido
    {
        private string DireccionMAC { get; }
        private string DireccionIP { get; }
        private string Version { get; }
        private string TipoEquipo { get; }

        public MensajeInfoConsola(XmlDocument xml)
        {
            foreach (XmlNode node in xml.DocumentElement.ChildNodes)
            {
                if (node.Name == "Mac")
                {
                    DireccionMAC = node.InnerText;
                }
                else if (node.Name == "IP")
                {
                    DireccionIP = node.InnerText;
                }
                else if (node.Name == "Hard_refTxt")
                {
                    TipoEquipo = node.InnerText;
                }
                else if (node.Name == "Version")
                {
                    try
                    {
						int version = int.Parse(node.InnerText);
						// The high byte gives the major part and the low byte the minor part, each
						// padded to two digits. For example, 258 gives 258 / 256 = 1 and 258 % 256
						// = 2, so the text is "01.02".
						Version = string.Format("{0:D2}.{1:D2}", version / 256, version % 256);
					}
                    catch
                    {
                        // Non-numeric text gives "Indeterminada". If there is no Version element
                        // at all, Version stays null.
                        Version = "Indeterminada";
                    }
                }
            }
        }

        public override void ProcesarMensaje(Consola consola, InterfacesServicio repoServicio)
        {
            repoServicio.ActualizacionPeriodicaConsolas.ActualizarFechaUltimaActualizacionPeriodica(consola.IDRecurso);

            repoServicio.LogEventos.MensajeInformacion(consola.DireccionIP, consola.DireccionMAC, "Recibido mensaje de inicio de sincronízacion de información con la consola", "0x000101");

            // The key comes from the MAC in the message body, not from consola.DireccionMAC, and
            // is set before any reply is sent.
            consola.SetCryptoKey(DireccionMAC);

            // A missing or empty hardware type leaves the stored value unchanged.
            if (!string.IsNullOrEmpty(TipoEquipo))
                repoServicio.LogConsolas.ActualizarTipoEquipo(consola.IDRecurso, TipoEquipo);

            MensajePingEnviar mensaje = new MensajePingEnviar();
            consola.EnviarMensaje(mensaje);

            repoServicio.LogEventos.MensajeInformacion(consola.DireccionIP, consola.DireccionMAC, "Actualizando parámetros de configuración en la consola", "0x000103");
            MensajeConfigParametros param = new MensajeConfigParametros(repoServicio, consola.Configuracion);
            consola.EnviarMensaje(param);
        }
    }
}
