/*
 * Answers a console's request for its connection list. It logs the request, then gathers the main
 * and backup connections for the console's resource plus the console ID and IP address list from
 * RepoConsolas. It sends them back in one MensajeListaConexiones and logs again just before
 * sending.
 */
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaConexiones;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.Shared;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Recibidos
{
	public class MensajeGetConexiones : MensajeRecibido
    {
		#region Metodos Publicos y Overrides

		/// <summary>
		/// Método que va a realizar el procesamiento del mensaje recibido
		/// </summary>
		/// <param name="consola"></param>
		/// <param name="repoServicio">Repositorios de datos del servicio</param>
		public override void ProcesarMensaje(Consola consola, InterfacesServicio repoServicio)
        {
			repoServicio.LogEventos.MensajeInformacion(consola.DireccionIP, consola.DireccionMAC, "Recibida petición de actualizar las conexiones de la consola", "0x000900");

			// All three lists are read while the message is built, so the console receives what
			// the repositories hold at this moment.
			MensajeListaConexiones mensaje = new MensajeListaConexiones(consola.DireccionIP, repoServicio.RepoTerminales.GetConexionesPrincipales(consola.IDRecurso),
												repoServicio.RepoTerminales.GetConexionesReserva(consola.IDRecurso), repoServicio.RepoConsolas.GetConsolesIdIPAddress());

			repoServicio.LogEventos.MensajeInformacion(consola.DireccionIP, consola.DireccionMAC, "Actualizando lista de conexiones en la consola", "0x000103");
			consola.EnviarMensaje(mensaje);
		}
        #endregion
    }
}
