/*
 * Sends one patient's image to a console on request. The constructor takes the patient ID from the
 * IDPaciente element. ProcesarMensaje logs, builds a MensajeImagenPaciente for that ID and sends
 * it, then asks the image repository to remove the image the message reports having sent.
 */
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeImagenPaciente;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.Shared;
using System.Xml;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Recibidos
{
	public class MensajeGetImagenPaciente : MensajeRecibido
    {
		#region Propiedades

		/// <summary>
		/// Stays 0 when no IDPaciente element arrives; empty or non-numeric text makes int.Parse
		/// throw.
		/// </summary>
		private int _IDPaciente;
		#endregion

		#region Constructores 

		public MensajeGetImagenPaciente(XmlDocument xml)
		{
			foreach (XmlNode nodo in xml.DocumentElement.ChildNodes)
			{
				if (nodo.Name == "IDPaciente")
				{
					_IDPaciente = int.Parse(nodo.InnerText);
				}
			}
		}

		#endregion

		#region Metodos Publicos y Overrides

		public override void ProcesarMensaje(Consola consola, InterfacesServicio repoServicio)
		{
			repoServicio.LogEventos.MensajeInformacion(consola.DireccionIP, consola.DireccionMAC, string.Format("Recibida petición de actualizar la imágen del paciente {0} en la consola", _IDPaciente), "0x000FF4");

			MensajeImagenPaciente mensaje = new MensajeImagenPaciente(repoServicio, _IDPaciente);
			repoServicio.LogEventos.MensajeInformacion(consola.DireccionIP, consola.DireccionMAC, string.Format("Actualizando la imágen del paciente {0} en la consola", _IDPaciente), "0x000FF5");
			consola.EnviarMensaje(mensaje);
			// Runs only after EnviarMensaje returns, using the image ID that the built message
			// recorded.
			repoServicio.RepoImagenes.RemoveImage(mensaje.IDImagenEnviada);
		}
		#endregion
	}
}
