using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using PGNucleo;
using System.IO.Ports;
using PAComun;
using PAComun.ServicioEnvioSMS;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Timers;

namespace Servicio_EnvioSMS
{
	public class Servicio_EnvioSMS : PGServicio, INotificacionSMS
	{
		#region Propiedades
		/// <summary>
		/// Configuracion del servicio
		/// </summary>
		internal ConfiguracionServicioEnvioSMS MiConfiguracion
		{
			get
			{
				return Configuracion as ConfiguracionServicioEnvioSMS;
			}
		}
		/// <summary>
		/// Modems gsm
		/// </summary>
		internal IEnumerable<ModemGSM> Modems
		{
			get
			{
				return _Modems.AsEnumerable();
			}
		}
		public override int IDServicio
		{
			get
			{
				return 15;
			}

		}


		public override string Nombre
		{
			get { return Properties.Resources.Servicio_EnvioSMS_ServicioDeComunicacionGSM; }
		}

		public override string Descripcion
		{
			get { return Properties.Resources.Servicio_EnvioSMS_ServicioQueManejaElEnvioYRecepcionDeSMSsEnSist_Etc; }
		}

		public override Image Imagen
		{
			get { return PAComun.Properties.Resources.Servicio_ComunicacionGSM; }
		}

		public override List<Type> ClasesEventoRecepcion
		{
			get
			{
				return new List<Type>()
				{
					typeof(EnviarSMS)
				};
			}
		}

		protected override Type ClaseConfiguracion
		{
			get
			{
				return typeof(ConfiguracionServicioEnvioSMS);
			}
		}
		/// <summary>
		/// Servicio de pago
		/// </summary>
		public override bool RequiereLicencia
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Indica el tipo de la ventana asociada a este servicio
		/// </summary>
		protected override Type ClaseVentana
		{
			get
			{
				return typeof(FServicioSMS);
			}
		}
		/// <summary>
		/// Mensajes en espera de ser enviados porque no hay modems libres
		/// </summary>
		List<EnviarSMS> _ListaMensajesPendientes;
		/// <summary>
		/// Modems para el envio de sms
		/// </summary>
		List<ModemGSM> _Modems;
		#endregion
		#region Funciones privadas
		int _UltimoUsado;
		/// <summary>
		/// Se lanza en el servicio
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void Timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			try
			{
				//Comprueba si se puede enviar los mensajes pendientes
				lock (_ListaMensajesPendientes)
				{
					if (_ListaMensajesPendientes.Count == 0)
						return;
					// Only the oldest pending message is tried on each tick, and it leaves the
					// list only when a modem accepted it.
					if (IntentarEnvioSMS(_ListaMensajesPendientes[0]))
						_ListaMensajesPendientes.RemoveAt(0);
				}
			}
			catch (Exception ex)
			{
				PGLog.LogError("Error en comprobacion periodica de SMS", ex);
			}
		}

		/// <summary>
		/// Intenta enviar un sms
		/// </summary>
		/// <param name="sms"></param>
		/// <returns></returns>
		bool IntentarEnvioSMS(EnviarSMS sms)
		{
			bool ok = false;
			int modemused = 0;
			// In round-robin mode the search starts after the last modem used; otherwise it always
			// starts at the first modem.
			if (MiConfiguracion.ModoEnvio == ConfiguracionServicioEnvioSMS.TipoModoEnvio.POR_TURNOS)
				modemused = _UltimoUsado + 1;

			// Every character that is not a digit is removed, including a leading '+'.
			string numero = Regex.Replace(sms.NumeroDestino, "[^0-9]", "");
			for (int i = 0; i < _Modems.Count(); i++)
			{
				modemused %= _Modems.Count();
				if (_Modems[modemused].PuedeEnviar && _Modems[modemused].EnviarSMS(numero, sms.Texto, sms.GUID, sms.Tipo))
				{
					ok = true;
					break;
				}
				modemused++;
			}

			// This counter rises on every attempt, even failed ones, and the modulo check inside
			// the loop keeps the index in range.
			_UltimoUsado++;
			return ok;
		}
		System.Timers.Timer _Timer;
		#endregion
		#region Funciones de PGServicio
		/// <summary>
		/// Inicia el servicio
		/// </summary>
		protected override void OnIniciar()
		{
			//Inicializa la configuracion, podria ser que el servicio se haya cambiado en cuyo caso habra que cambiar la configuracion
			MiConfiguracion.ListaPuertos.Clear();
			foreach (string puerto in SerialPort.GetPortNames())
				MiConfiguracion.ListaPuertos.Add(puerto);
			try
			{
				EscribirConfiguracionBD();
			}
			catch (Exception ex)
			{
				PGLog.LogError("Error escribiendo configuracion en BD", ex);
			}

			//Inicia la lista de mensajes a enviar pendientes
			_ListaMensajesPendientes = new List<EnviarSMS>();

			_Modems = new List<ModemGSM>();
			foreach (ConfiguracionServicioEnvioSMS.ModemGSM mc in MiConfiguracion.ModemsGSM)
			{
				ModemGSM m = new ModemGSM(mc, mc.PIN, this);
				_Modems.Add(m);
			}
			_UltimoUsado = 0;

			_Timer = new System.Timers.Timer(5000);
			_Timer.Elapsed += Timer_Elapsed;
			// The pending list is checked every 5 seconds.
			_Timer.AutoReset = true;
			_Timer.Start();

			((Control)Ventana).Invoke
			(new Action
					(delegate
					{
						(Ventana as FServicioSMS).Iniciar();
					}
					));
			Ventana.ActualizarControles(this);
			//Inicia los modems
			foreach (ModemGSM m in _Modems)
			{
				m.Iniciar();
			}
		}
		/// <summary>
		/// Finaliza el servicio
		/// </summary>
		protected override void OnFinalizar()
		{
			foreach (ModemGSM m in _Modems)
			{
				m.Finalizar();
			}
			_Timer.Stop();
			_Timer.Dispose();
		}
		/// <summary>
		/// Procesa un evento
		/// </summary>
		/// <param name="evento"></param>
		protected override void OnProcesarEvento(PGEvento evento)
		{
			if (evento is EnviarSMS)
			{
				EnviarSMS sms = evento as EnviarSMS;
				
				// Si no se puede mandar en el momento
				if (!IntentarEnvioSMS(sms))
				{
					// Messages are queued only while at least one modem is initialised; with none,
					// ModemNoDisponible is reported at once.
					if (_Modems.Count(x => x.EstaOK) > 0)
					{
						lock (_ListaMensajesPendientes)
						{
							_ListaMensajesPendientes.Add(sms);
						}
					}
					else
						ResultadoSMS(PAComun.ServicioEnvioSMS.ResultadoEnvioSMS.TipoResultado.ModemNoDisponible, sms.GUID);
				}
			}
		}
		#endregion
		#region INotificacionSMS
		/// <summary>
		/// Se lanza cuando se ha recibido una respuesta del sms enviado
		/// </summary>
		/// <param name="r"></param>
		/// <param name="referencia"></param>
		public void ResultadoSMS(ResultadoEnvioSMS.TipoResultado r, Guid referencia)
		{
			ResultadoEnvioSMS res = new ResultadoEnvioSMS();
			res.Referencia = referencia;
			res.Resultado = r;
			Servidor.EnviarEvento(this, res);
		}

		/// <summary>
		/// Se lanza cuando se recibe un sms
		/// </summary>
		/// <param name="telefono"></param>
		/// <param name="texto"></param>
		public void SMSRecibido(string telefono, string texto)
		{
			PAComun.ServicioEnvioSMS.SMSRecibido sms = new PAComun.ServicioEnvioSMS.SMSRecibido();
			sms.Texto = texto;
			// A leading 00 or + and the country calling code that follows are removed; for example
			// "+34600111222" becomes "600111222".
			string numero = Regex.Replace(telefono, @"^(00|\+)(1|2[078]|2[1234569][0-9]|3[0123469]|3[578][0-9]|4[013456789]|42[0-9]|5[09][0-9]|5[12345678]|6[0123456]|6[789][0-9]|7|8[0578][0-9]|8[123469]|9[0123458]|9[679][0-9])", "");
			sms.NumeroOrigen = numero;
			Servidor.EnviarEvento(this, sms);
		}
		/// <summary>
		/// Se lanza cuando se produce un cambio de estado en un modem
		/// </summary>
		public void CambioEstado()
		{
			// Called from the modem threads whenever a modem changes state.
			Ventana.ActualizarControles(this);
		}
		#endregion
	}
}
