/*
 * Sends one coding motive's image to a console on request. The constructor takes the motive ID
 * from the IDMotivo element. ProcesarMensaje logs, builds a MensajeImagenMotivo for that ID and
 * sends it, then asks the image repository to remove the image the message reports having sent.
 */
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeImagenMotivo;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.Shared;
using System.Xml;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Recibidos
{
	class MensajeGetImagenMotivo : MensajeRecibido
    {
		#region Propiedades

		/// <summary>
		/// Stays 0 when no IDMotivo element arrives; empty or non-numeric text makes int.Parse
		/// throw in the constructor.
		/// </summary>
		private int _IDMotivo = 0;
		#endregion

		#region Constructores 

		public MensajeGetImagenMotivo(XmlDocument xml)
		{
			foreach (XmlNode nodo in xml.DocumentElement.ChildNodes)
			{
				if (nodo.Name == "IDMotivo")
				{
					_IDMotivo = int.Parse(nodo.InnerText);
				}
			}
		}

		#endregion

		#region Metodos Publicos y Overrides

		public override void ProcesarMensaje(Consola consola, InterfacesServicio repoServicio)
		{
			repoServicio.LogEventos.MensajeInformacion(consola.DireccionIP, consola.DireccionMAC, string.Format("Recibida petición de actualizar la imágen del motivo {0} en la consola", _IDMotivo), "0x000D74");

			MensajeImagenMotivo mensaje = new MensajeImagenMotivo(repoServicio, _IDMotivo);
			repoServicio.LogEventos.MensajeInformacion(consola.DireccionIP, consola.DireccionMAC, string.Format("Actualizando la imágen del motivo {0} en la consola", _IDMotivo), "0x000D75");
			consola.EnviarMensaje(mensaje);
			// Removal happens only after sending, with the ID that the message recorded while it
			// was built.
			repoServicio.RepoImagenes.RemoveImage(mensaje.IDImagenEnviada);
		}
		#endregion
	}
}
