/*
 * Answers a console's request to refresh patient images. It logs the request, builds a
 * MensajeListaHashImagenesPacientes from the service repositories and sends it back to the same
 * console, logging again just before sending.
 */
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaHashImagenesPacientes;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.Shared;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Recibidos
{
	class MensajeGetHashImagenesPacientes : MensajeRecibido
    {
		#region Metodos Publicos y Overrides

		public override void ProcesarMensaje(Consola consola, InterfacesServicio repoServicio)
		{
			repoServicio.LogEventos.MensajeInformacion(consola.DireccionIP, consola.DireccionMAC, "Recibida petición de actualizar las imágenes de los pacientes en la consola", "0x000C26");

			// The message receives the whole repoServicio and collects the patient image list
			// itself during construction.
			MensajeListaHashImagenesPacientes mensaje = new MensajeListaHashImagenesPacientes(repoServicio);

			repoServicio.LogEventos.MensajeInformacion(consola.DireccionIP, consola.DireccionMAC, "Actualizando imágenes de los pacientes en la consola", "0x000C27");
			consola.EnviarMensaje(mensaje);
		}
		#endregion
	}
}
