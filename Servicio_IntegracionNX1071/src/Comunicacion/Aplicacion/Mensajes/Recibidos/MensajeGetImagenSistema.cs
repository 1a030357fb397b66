/*
 * Sends one system image to a console on request. The constructor takes the image ID from the
 * IDImagen element. ProcesarMensaje logs, builds a MensajeImagenSistema for that ID and sends it,
 * then asks the image repository to remove the image the message reports having sent.
 */
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeImagenSistema;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.Shared;
using System.Xml;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Recibidos
{
	public class MensajeGetImagenSistema : MensajeRecibido
    {
		#region Propiedades

		/// <summary>
		/// Stays 0 when no IDImagen element arrives; empty or non-numeric text makes int.Parse
		/// throw.
		/// </summary>
		private int _IDImagen = 0;
		#endregion

		#region Constructores 

		public MensajeGetImagenSistema(XmlDocument xml)
		{
			foreach (XmlNode nodo in xml.DocumentElement.ChildNodes)
			{
				if (nodo.Name == "IDImagen")
				{
					_IDImagen = int.Parse(nodo.InnerText);
				}
			}
		}

		#endregion

		#region Metodos Publicos y Overrides

		public override void ProcesarMensaje(Consola consola, InterfacesServicio repoServicio)
		{
			repoServicio.LogEventos.MensajeInformacion(consola.DireccionIP, consola.DireccionMAC, "Recibida petición de actualizar una imagen de sistema en la consola", "0x000C66");

			MensajeImagenSistema mensaje = new MensajeImagenSistema(repoServicio, _IDImagen);
			repoServicio.LogEventos.MensajeInformacion(consola.DireccionIP, consola.DireccionMAC, "Actualizando imágen de sistema en la consola", "0x000C67");
			consola.EnviarMensaje(mensaje);
			// Removal happens only after sending, with the ID that the message recorded while it
			// was built.
			repoServicio.RepoImagenes.RemoveImage(mensaje.IDImagenEnviada);
		}
		#endregion
	}
}
