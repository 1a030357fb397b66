/*
 * Handles a console's request for the patients of one terminal. The constructor keeps the text of
 * the IP child element, the last one if repeated, or null if absent. ProcesarMensaje looks the
 * terminal up by that IP. It then sends a MensajeListaPacientes built from the terminal's ID and
 * IP, or logs an error when there is no match.
 */
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaPacientes;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.Shared;
using System.Xml;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Recibidos
{
    public class MensajeGetPacientes : MensajeRecibido
    {
        public string IPTerminal { get; private set; }

		public MensajeGetPacientes(XmlDocument xml)
		{
			foreach (XmlNode node in xml.DocumentElement.ChildNodes)
			{
				if (node.Name == "IP")
				{
					IPTerminal = node.InnerText;
				}
			}
		}

        public override void ProcesarMensaje(Consola consola, InterfacesServicio repoServicio)
        {
            repoServicio.LogEventos.MensajeInformacion(consola.DireccionIP, consola.DireccionMAC, $"Recibida petición de actualizar los pacientes asociados al terminal con IP {IPTerminal}", "0x009EF");

            var terminal = repoServicio.RepoTerminales.Get(IPTerminal);
            // An unknown IP only produces an error log; the console receives no reply.
            if (terminal == null)
            {
                repoServicio.LogEventos.MensajeError(consola.DireccionIP, consola.DireccionMAC, $"Error cargando los pacientes del terminal con IP {IPTerminal}", "0x0009A1");
            }
            else
            {
                MensajeListaPacientes mensaje = new MensajeListaPacientes(repoServicio.RepoPacientes, terminal.ID, terminal.IP, true);

                repoServicio.LogEventos.MensajeInformacion(consola.DireccionIP, consola.DireccionMAC, $"Actualizando los pacientes asociados al terminal con IP {IPTerminal}", "0x0009A2");
                consola.EnviarMensaje(mensaje);
            }
        }
    }
}
