/*
 * Message reporting that an alarm has finished, written under the XML root element
 * ALARMA_FINALIZADA. It carries the alarm ID, a result code and an internal identifier.
 */
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using System.Xml.Serialization;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeAlarmaCodificada
{
	[XmlRoot("ALARMA_FINALIZADA")]
	public class MensajeAlarmaFinalizada : MensajeAEnviar
	{
		public int IDAlarma { get; set; }
		public int Resultado { get; set; }
		public string IDInterno { get; set; }

		public MensajeAlarmaFinalizada()
		{
		}

		public MensajeAlarmaFinalizada(int idAlarma, int resultado, string uuidPresencia)
		{
			this.IDAlarma = idAlarma;
			this.Resultado = resultado;
			// The constructor parameter uuidPresencia is stored in IDInterno.
			this.IDInterno = uuidPresencia;
		}
	}
}
