/*
 * Answers a console's request to refresh motive images. It logs the request, builds a
 * MensajeListaHashImagenesMotivos from the service repositories and sends it back to the same
 * console, logging again just before sending.
 */
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaHashImagenesMotivos;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.Shared;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Recibidos
{
	class MensajeGetHashImagenesMotivos : MensajeRecibido
    {
		#region Metodos Publicos y Overrides

		public override void ProcesarMensaje(Consola consola, InterfacesServicio repoServicio)
		{
			repoServicio.LogEventos.MensajeInformacion(consola.DireccionIP, consola.DireccionMAC, "Recibida petición de actualizar las imágenes de motivos en la consola", "0x000C86");

			// The message receives the whole repoServicio and gathers its own content while being
			// built.
			MensajeListaHashImagenesMotivos mensaje = new MensajeListaHashImagenesMotivos(repoServicio);

			repoServicio.LogEventos.MensajeInformacion(consola.DireccionIP, consola.DireccionMAC, "Actualizando imágenes de los motivos en la consola", "0x000C87");
			consola.EnviarMensaje(mensaje);
		}
		#endregion
	}
}
