using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaPresencias;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.Presencias.Dominio;
using Servicio_IntegracionNX1071.Shared;
using System;
using System.Collections.Generic;
using System.Xml;
using Servicio_IntegracionNX1071.Terminales.Dominio.Exceptions;
using Servicio_IntegracionNX1071.Terminales.Dominio;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Recibidos
{
    public class MensajeGetListaPresencias : MensajeRecibido
    {
		#region Propiedades

		/// <summary>
		/// Stays 0 if the IDEmpleado node is absent.
		/// </summary>
		private int IDTrabajador { get; }

		/// <summary>
		/// An empty node is stored as null, which the lookup below treats as "any terminal".
		/// </summary>
		private string IPTerminal { get; }

		#endregion

		#region Constructores

		public MensajeGetListaPresencias(XmlDocument xml)
		{
			foreach (XmlNode nodo in xml.DocumentElement.ChildNodes)
			{
				if (nodo.Name == "IDEmpleado")
					IDTrabajador = int.Parse(nodo.InnerText);
				else if (nodo.Name == "IPTerminal")
					IPTerminal = string.IsNullOrEmpty(nodo.InnerText) ? null : nodo.InnerText;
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
			repoServicio.LogEventos.MensajeInformacion(consola.DireccionIP, consola.DireccionMAC, string.Format("Recibida solicitud de presencias del trabajador con ID {0} en el terminal con IP {1}", IDTrabajador, IPTerminal), "0x002E74");

			// Leemos las presencias del trabajador
			int ventanaMinutosActividad = 60;
			// Only presences inside a 60-minute window are requested. For example, a presence that
			// started 61 minutes ago falls outside it.
			List<Presencia> listaPresencias = new List<Presencia>();

			// Si el id de terminal es 0 o el id del terminal no se ha soportado, buscamos la presencia
			// en cualquier terminal
			if (string.IsNullOrEmpty(IPTerminal) || IPTerminal == "0.0.0.0")
			{
				try
				{
					// When searching all terminals, a read failure is logged and an empty list is
					// still sent.
					listaPresencias = repoServicio.RepoPresencias.Get(IDTrabajador, ventanaMinutosActividad);
				}
				catch (Exception e)
				{
					repoServicio.LogEventos.MensajeExcepcion(consola.DireccionIP, consola.DireccionMAC, string.Format("Error leyendo la lista de presencias asociadas al trabajador con ID {0}", IDTrabajador), "0x004FF2", e);
					listaPresencias = new List<Presencia>();
				}
			}
			else
			{
				// Si buscamos en un solo terminal, sacamos el id del terminal por su IP
				// Puede generar una excepción si no está registrado el terminal
				Terminal terminal;
				try
				{
					// Unlike the all-terminals branch, an unregistered terminal aborts the request
					// with no reply.
					terminal = repoServicio.RepoTerminales.Get(IPTerminal);
				}
				catch (ExceptionTerminalNotFound)
				{
					repoServicio.LogEventos.MensajeError(consola.DireccionIP, consola.DireccionMAC, "El terminal con IP " + IPTerminal + " no está registrado", "0x003E74");
					return;
				}

				// Exceptions from this per-terminal read are not caught here.
				listaPresencias = repoServicio.RepoPresencias.Get(IDTrabajador, terminal.ID, ventanaMinutosActividad);
			}

			MensajeListaPresencias mensaje = new MensajeListaPresencias(listaPresencias);
			consola.EnviarMensaje(mensaje);
			repoServicio.LogEventos.MensajeDebug(consola.DireccionIP, consola.DireccionMAC, string.Format("La lista de presencias del trabajador con ID {0} se ha actualizado en la consola", IDTrabajador), "0x004E74");
        }
		#endregion
	}
}
