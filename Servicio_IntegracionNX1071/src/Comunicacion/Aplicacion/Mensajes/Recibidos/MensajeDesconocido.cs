/*
 * Keeps the full text of an XML message that matched no known type, and reports it as an error in
 * the event log when processed.
 */
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.Shared;
using System.IO;
using System.Xml;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Recibidos
{
    public class MensajeDesconocido : MensajeRecibido
    {
        #region Propiedades

        public string Mensaje { get; private set; }

        #endregion

        #region Constructores

        public MensajeDesconocido(XmlDocument xml)
		{
			// The document is written through an XmlWriter into a StringWriter, and Flush pushes
			// buffered output through before the text is read into Mensaje, so the logged text
			// reproduces the whole document.
			using (StringWriter sw = new StringWriter())
			{
				XmlWriter xw = XmlWriter.Create(sw);
				xml.WriteTo(xw);
				xw.Flush();
				this.Mensaje = sw.GetStringBuilder().ToString();
				xw.Dispose();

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
			repoServicio.LogEventos.MensajeError(consola.DireccionIP, consola.DireccionMAC, "Recibido mensaje Desconocido : " + Mensaje, "0x000100");
		}

        #endregion
    }
}
