using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaAlarmas;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.Shared;
using System.Xml;
using Servicio_IntegracionNX1071.Terminales.Dominio.Exceptions;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Recibidos
{
	/// <summary>
	/// Mensaje de petición de la lista de alarmas de un terminal
	/// </summary>
	public class MensajeGetListaAlarmas : MensajeRecibido
	{
		#region Propiedades

		/// <summary>
		/// The terminal IP stays null if the request has no IP node.
		/// </summary>
		public string IP { get; private set; }

		#endregion

		#region Constructores

		public MensajeGetListaAlarmas(XmlDocument xml)
		{
			foreach (XmlNode nodo in xml.DocumentElement.ChildNodes)
			{
				if (nodo.Name == "IP")
					IP = nodo.InnerText;
			}
		}

		#endregion

		#region Metodos Publicos y Overrides

		/// <summary>
		/// Método que va a realizar el procesamiento del mensaje recibido
		/// </summary>
		/// <param name="consola"></param>
		/// <param name="repoServicio">Repositorios de datos del servicio</param>
		public override void ProcesarMensaje(Consola consola, InterfacesServicio repoServicio)
		{
			repoServicio.LogEventos.MensajeInformacion(consola.DireccionIP, consola.DireccionMAC, "Recibida petición de actualizar la lista de alarmas del terminal con IP " + IP + " en la consola", "0x009D74");

			Terminales.Dominio.Terminal terminal;
			try
			{
				// The terminal is resolved by IP first, because alarms are stored by terminal ID.
				terminal = repoServicio.RepoTerminales.Get(IP);
			}
			catch (ExceptionTerminalNotFound)
			{
				repoServicio.LogEventos.MensajeError(consola.DireccionIP, consola.DireccionMAC, "No hay registrado ningún terminal con IP " + IP, "0x009174");
				// For an unknown terminal the error is logged and nothing is sent, so the console
				// gets no reply.
				return;
			}

			// Leemos todos los avisos que están activos del terminal solicitado
			var avisos = repoServicio.RepoAvisos.GetAllAlarms(terminal.ID);

			ListaAlarmas listAvisos = new ListaAlarmas();
			// The list carries the IP so the console can match it to the terminal it asked about.
			listAvisos.IP = IP;
			// Añadimos cada aviso a la lista de avisos
			foreach (var aviso in avisos)
			{
				listAvisos.AddAlarma(aviso);
			}

			// An empty list is still sent when the terminal has no active alarms.
			MensajeListaAlarmas mensaje = new MensajeListaAlarmas(IP, listAvisos);
			consola.EnviarMensaje(mensaje);
			repoServicio.LogEventos.MensajeDebug(consola.DireccionIP, consola.DireccionMAC, "Lista de alarmas del terminal con IP " + IP + " actualizada en la consola", "0x009274");
		}

		#endregion
	}
}
