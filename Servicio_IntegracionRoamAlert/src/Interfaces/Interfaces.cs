using static Servicio_IntegracionRoamAlert.BusRoamAlert;
using System;

namespace Servicio_IntegracionRoamAlert.Interfaces
{
    /// <summary>
    /// Esta interfaz se usa para comunicar la aplicación con BucleRoamAlert
    /// </summary>
    public interface INotificacion
	{
        /// <summary>
        /// Each method receives one kind of notification, either a tag or receiver object or a
        /// receiver serial number.
        /// </summary>
        void BotonTagPulsado(BusRoamAlert.TagRecibido tag);
        void TagEnCampo(BusRoamAlert.TagRecibido tag, BusRoamAlert.Receiver receiver);
		void ReceiverError(BusRoamAlert.Receiver receiver);
		void ActualizarPotenciaMaxima(uint nserie, byte potencia);
		void ActualizarEstadoReceiver(uint nserie, BusRoamAlert.Receiver.EstadoError estado);
		void ActualizarPosicionBus(uint nserie, string bus, int posicion);
        void ActualizarTiempoTest(uint nserie, DateTime tiempoTest);
        void SetTensionBus(uint nserie, int tension);
        void SetVersionFW(uint nserie, Byte version, Byte subversion);
		/// <summary>
		/// Defaults to ATENCION, which the viewer paints with a green background.
		/// </summary>
		void MensajeLog(string bus, string mensaje, FServicioRoamAlert.TipoMensajeLog tipo = FServicioRoamAlert.TipoMensajeLog.ATENCION, bool mensajeTagDesconocido = false, bool mensajeNX036x = false);
		/// <summary>
		/// The implementation can forward these calls to FVisorSucesos.EscribirMensaje, whose
		/// viewer keeps only the newest 200 entries.
		/// </summary>
		void MensajeVisorSucesos(string dispositivo, string mensaje, FServicioRoamAlert.TipoMensajeLog tipo);
    }
	/// <summary>
	/// Es para las peticiones de actualización de firmware en modo operación y configuración
	/// </summary>
	public interface INotificacionActualizacionFW
	{
		/// <summary>
		/// This one ends a firmware update in operation mode; ActualizacionConfigFinalizada ends
		/// one in configuration mode. Both identify the device by serial number.
		/// </summary>
		void ActualizacionFWFinalizada(uint nSerie);
		void ActualizacionConfigFinalizada(uint NSerie);
	}
}
