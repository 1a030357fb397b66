/*
 * Ends the console's session: it logs the console out, then clears the worker recorded as logged
 * in for its resource by storing an empty string.
 */
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.Shared;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Recibidos
{
	public class MensajeFinSesion : MensajeRecibido
    {
		#region Metodos Publicos y Overrides

		public override void ProcesarMensaje(Consola consola, InterfacesServicio repoServicio)
		{
			consola.Logout();
			repoServicio.LogConsolas.ActualizarTrabajadorLogado(consola.IDRecurso, "");
		}
		#endregion
	}
}
