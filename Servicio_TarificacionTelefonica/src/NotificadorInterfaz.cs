using BD;
using Servicio_TarificacionTelefonica.Properties;
using System;

namespace Servicio_TarificacionTelefonica
{
	/// <summary>
	/// Clase encargada de enviar mensajes al log de la ventana del servicio
	/// </summary>
	class NotificadorInterfaz
	{
		/// <summary>
		/// Referencia a la ventana del servicio
		/// </summary>
		FServicioTarificacion _Ventana;


		/// <summary>
		/// Referencia a la ventana del servicio
		/// </summary>
		public FServicioTarificacion Ventana
		{
			get { return _Ventana; }
			set { _Ventana = value; }
		}


		/// <summary>
		/// Inserta un mensaje en el log
		/// </summary>
		/// <param name="mensaje"></param>
		public void InsertarMensajeLog(string mensaje, bool mostrarSiempre)
		{
			// Until a window is assigned, messages are discarded quietly.
			if (_Ventana == null)
				return;

			// ATENCIÓN: para evitar problemas de Crossthreading con interfaces en diferente hebra, se está llamando
			// siempre al "Invoke", en vez de mirar primero si el objeto invocado necesita o no la llamada.
			_Ventana.Invoke(new Action(() =>
				{
					_Ventana.MensajeLog(mensaje, mostrarSiempre);
				}));
		}
	}
}
