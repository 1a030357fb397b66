/*
 * Sends one employee's image to a console on request. The constructor takes the employee ID from
 * the IDPersonal element. ProcesarMensaje logs, builds a MensajeImagenEmpleado for that ID and
 * sends it, then asks the image repository to remove the image the message reports having sent.
 */
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeImagenEmpleado;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.Shared;
using System.Xml;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Recibidos
{
	public class MensajeGetImagenEmpleado : MensajeRecibido
    {
		#region Propiedades

		/// <summary>
		/// Read from the IDPersonal element; it stays 0 when that element is absent, and empty or
		/// non-numeric text makes int.Parse throw.
		/// </summary>
		private int _IDEmpleado;
		#endregion

		#region Constructores 

		public MensajeGetImagenEmpleado(XmlDocument xml)
		{
			foreach (XmlNode nodo in xml.DocumentElement.ChildNodes)
			{
				if (nodo.Name == "IDPersonal")
				{
					_IDEmpleado = int.Parse(nodo.InnerText);
				}
			}
		}

		#endregion

		#region Metodos Publicos y Overrides

		public override void ProcesarMensaje(Consola consola, InterfacesServicio repoServicio)
		{
			repoServicio.LogEventos.MensajeInformacion(consola.DireccionIP, consola.DireccionMAC, string.Format("Recibida petición de actualizar la imágen del empleado {0} en la consola", _IDEmpleado), "0x000F14");

			MensajeImagenEmpleado mensaje = new MensajeImagenEmpleado(repoServicio, _IDEmpleado);
			repoServicio.LogEventos.MensajeInformacion(consola.DireccionIP, consola.DireccionMAC, string.Format("Actualizando la imágen del empleado {0} en la consola", _IDEmpleado), "0x000F15");
			consola.EnviarMensaje(mensaje);
			// Runs only after EnviarMensaje returns, using the image ID that the built message
			// recorded.
			repoServicio.RepoImagenes.RemoveImage(mensaje.IDImagenEnviada);
		}
		#endregion
	}
}
