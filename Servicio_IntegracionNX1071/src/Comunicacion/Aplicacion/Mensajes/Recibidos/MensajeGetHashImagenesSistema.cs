/*
 * Answers a console's request to refresh system images. It logs the request, builds a
 * MensajeListaHashImagenesSistema and sends it back to the same console, logging again just before
 * sending.
 */
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaHashImagenesSistema;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.Shared;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Recibidos
{
	class MensajeGetHashImagenesSistema: MensajeRecibido
    {
		#region Metodos Publicos y Overrides

		public override void ProcesarMensaje(Consola consola, InterfacesServicio repoServicio)
		{
			repoServicio.LogEventos.MensajeInformacion(consola.DireccionIP, consola.DireccionMAC, "Recibida petición de actualizar las imágenes de sistema en la consola", "0x000C74");

			// This variant receives only the image repository and the event log rather than the
			// whole service interface, unlike the motive and patient requests.
			MensajeListaHashImagenesSistema mensaje = new MensajeListaHashImagenesSistema(repoServicio.RepoImagenes,repoServicio.LogEventos);

			repoServicio.LogEventos.MensajeInformacion(consola.DireccionIP, consola.DireccionMAC, "Actualizando imágenes de sistema en la consola", "0x000C75");
			consola.EnviarMensaje(mensaje);
		}
		#endregion
	}
}
