using System;
using System.Linq;
using System.Text;
using System.IO.Ports;
using PAComun.ServicioEnvioSMS;
using System.Threading;
using PGNucleo;

namespace Servicio_EnvioSMS
{
	internal interface INotificacionSMS
	{
		void ResultadoSMS(ResultadoEnvioSMS.TipoResultado resultado, Guid referencia);
		void SMSRecibido(string telefono, string texto);

		void CambioEstado();
	}
	class ModemGSM
	{
		#region Miembros
		/// <summary>
		/// Referencia al servicio
		/// </summary>
		INotificacionSMS _Notificacion;
		/// <summary>
		/// Configuracion del modem
		/// </summary>
		ConfiguracionServicioEnvioSMS.ModemGSM _Configuracion;
		/// <summary>
		/// PIN del modem
		/// </summary>
		string _Pin;
		/// <summary>
		/// Estado del modem
		/// </summary>
		EstadoModem _Estado;
		/// <summary>
		/// Puerto serie
		/// </summary>
		SerialPort _Puerto;
		/// <summary>
		/// Thread que controla la comunicacion
		/// </summary>
		Thread _ThreadControl;
		/// <summary>
		/// Indica que el thread debe salir
		/// </summary>
		bool _Salir;

		/// <summary>
		/// Buffer de recepcion char a char
		/// </summary>
		StringBuilder _Buffer;
		/// <summary>
		/// Indica si se esta esperando una respuesta del modem
		/// </summary>
		bool _EsperandoRespuesta;
		/// <summary>
		/// Momento en el que se envio un comando
		/// </summary>
		DateTime _FechaEnvio;
		/// <summary>
		/// Tiempo en segundos que se esperara por la respuesta del modem
		/// </summary>
		int _Timeout;
		/// <summary>
		/// Moment of the last successful coverage check; once LISTO has lasted more than 60 seconds
		/// past it, the thread moves to CHECK. Null until initialisation completes, so no check
		/// runs before that.
		/// </summary>
		DateTime? _TiempoChk;

		/// <summary>
		/// Referencia del mensaje actual que esta siendo enviado
		/// </summary>
		Guid _ReferenciaRespuesta;
		/// <summary>
		/// PDU del mensaje en curso (cuando se envia un SMS pasa por algunos estados hasta que se codifica el TEXTO que se va a enviar)
		/// </summary>
		EncPDU _PDUAEnviar;

		/// <summary>
		/// Se marca a true cuando se ha iniciado el modem y puede recibir y enviar mensajes. Si esta marcado a false quiere decir que
		/// esta intentando iniciarse o que ha fallado.
		/// </summary>
		bool _Iniciado;

		int _NumSMS;
		/// <summary>
		/// Objeto de sincronizacion entre el thread del modem y las llamadas de envio
		/// </summary>
		readonly object _Bloqueo = new object();
		#endregion

		#region Propiedades

		/// <summary>
		/// Devuelve true si el modem esta correcto y funcionando. false significa que esta en un estado de error o que ha fallado.
		/// </summary>
		public bool EstaOK
		{
			get
			{
				// Stays false until the full initialisation sequence reaches LISTO, even if the
				// port is open.
				return _Puerto != null && _Iniciado;
			}
		}

		/// <summary>
		/// Devuelve true si se puede enviar ahora mismo un mensaje. Si esta a false o bien esta en un estado erroneo o esta procesando
		/// un mensaje anterior
		/// </summary>
		public bool PuedeEnviar
		{
			get
			{
				// CHECK counts as free, so a send can replace a coverage check that is waiting for
				// its reply.
				return EstaOK && (Estado == EstadoModem.LISTO || Estado == EstadoModem.CHECK);
			}
		}

		/// <summary>
		/// Obtiene el nombre del puerto al que esta asignado el modem
		/// </summary>
		public string NombrePuerto
		{
			get
			{
				return _Configuracion.Puerto;
			}
		}
		/// <summary>
		/// Texto informativo del modem
		/// </summary>
		public string TextoEstado
		{
			get
			{
				if (_Puerto == null)
					return "Desconectado";
				else
					return Estado.ToString();
			}
		}

		/// <summary>
		/// Numero de sms enviados
		/// </summary>
		public int NumSMS
		{
			get
			{
				return _NumSMS;
			}
		}
		#endregion
		#region Funciones privadas
		/// <summary>
		/// Estado actual del modem
		/// </summary>
		EstadoModem Estado
		{
			get
			{
				return _Estado;
			}
			set
			{
				// Every state change notifies the service, which refreshes the window, so this
				// runs on the modem thread.
				_Estado = value;
				if (_Notificacion != null)
					_Notificacion.CambioEstado();
			}
		}
		/// <summary>
		/// Realiza la conexion con el puerto serie
		/// </summary>
		void Conectar()
		{
			_Puerto = new SerialPort(_Configuracion.Puerto, (int)_Configuracion.BPS, _Configuracion.Paridad, (int)_Configuracion.Datos, _Configuracion.Stop);
			_Puerto.Handshake = _Configuracion.Flujo;
			_EsperandoRespuesta = false;
			_TiempoChk = null;
			_Iniciado = false;
			try
			{
				_Puerto.Open();
				// The 100 ms timeouts make a stalled port fail quickly, and the thread then
				// reconnects instead of blocking.
				_Puerto.ReadTimeout = 100;
				_Puerto.WriteTimeout = 100;
			}
			catch (Exception)
			{
				_Puerto = null;
			}
		}
		/// <summary>
		/// Desconecta el modem
		/// </summary>
		void Desconectar()
		{
			try
			{
				if (_Puerto != null)
				{
					_Puerto.Close();
					_Puerto.Dispose();
				}
			}
			catch
			{
			}
			_Puerto = null;
			_Iniciado = false;
			_EsperandoRespuesta = false;
			Estado = EstadoModem.INICIAL;
		}
		#endregion

		public ModemGSM(ConfiguracionServicioEnvioSMS.ModemGSM configuracion, string pin, INotificacionSMS notificacion)
		{
			_Notificacion = notificacion;
			_Configuracion = configuracion;
			_Pin = pin;
			_Buffer = new StringBuilder();
		}
		/// <summary>
		/// Envia un comando
		/// </summary>
		/// <param name="comando"></param>
		private void EnviarComando(string comando)
		{
			try
			{
				// A write failure closes the port before the exception is passed on to the caller.
				_Puerto.WriteLine(comando + "\r");
			}
			catch (Exception)
			{
				Desconectar();
				throw;
			}
		}
		/// <summary>
		/// Entra en el modo de espera por una respuesta
		/// </summary>
		private void EsperarRespuesta(int timeout)
		{
			_Timeout = timeout;
			_FechaEnvio = DateTime.Now;
			_Buffer = new StringBuilder();
			_EsperandoRespuesta = true;
		}

		/// <summary>
		/// Procesa una linea de texto recibida del modem
		/// </summary>
		/// <param name="mensaje"></param>
		private void ProcesarMensaje(string mensaje)
		{
			switch (Estado)
			{
				case EstadoModem.ENVIARATE0:
					if (mensaje == "OK")
					{
						_EsperandoRespuesta = false;
						Estado = EstadoModem.CONSULTARESTADOPIN;
					}
					break;
				case EstadoModem.CONSULTARESTADOPIN:
					if (mensaje == "+CPIN: READY")
					{
						_EsperandoRespuesta = false;
						Estado = EstadoModem.ENVIARCNMI;
					}
					else if (mensaje == "+CPIN: SIM PIN")
					{
						_EsperandoRespuesta = false;
						Estado = EstadoModem.ENVIARPIN;
					}
					break;
				case EstadoModem.ENVIARPIN:
					if (mensaje == "OK")
					{
						_EsperandoRespuesta = false;
						Estado = EstadoModem.ENVIARCNMI;
					}
					else if (mensaje == "ERROR")
					{
						_EsperandoRespuesta = false;
						Estado = EstadoModem.ERRORPIN;
					}
					break;
				case EstadoModem.ENVIARCNMI:
					if (mensaje == "OK")
					{
						_EsperandoRespuesta = false;
						Estado = EstadoModem.ENVIARCMGF;
					}
					break;
				case EstadoModem.ENVIARCMGF:
					if (mensaje == "OK")
					{
						_EsperandoRespuesta = false;
						Estado = EstadoModem.LISTO;
						_TiempoChk = DateTime.Now;
						_Iniciado = true;
					}
					break;
				case EstadoModem.CHECK:
					if (mensaje.Length >6 && mensaje.Substring(0, 6) == "+CREG:")
					{
						// The reply looks like "+CREG: n,stat"; only stat 1 or 2 returns to LISTO.
						// Any other value leaves the wait running until the 2-second timeout drops
						// the connection.
						string[] partes = mensaje.Substring(7).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
						int i;
						if (partes.Length == 2 && Int32.TryParse(partes[1], out i) && (i == 1 || i == 2))
						{
							_EsperandoRespuesta = false;
							Estado = EstadoModem.LISTO;
							_TiempoChk = DateTime.Now;
						}
					}
					break;
				case EstadoModem.ENVIANDOSMS:
					if (mensaje.Length > 5 && mensaje.Substring(0, 5) == "+CMGS")
					{
						if (_Notificacion != null)
							_Notificacion.ResultadoSMS(ResultadoEnvioSMS.TipoResultado.OK, _ReferenciaRespuesta);
						_NumSMS++;
						Estado = EstadoModem.LISTO;
						_EsperandoRespuesta = false;
					}
					else if (mensaje == "ERROR")
					{
						if (_Notificacion != null)
							_Notificacion.ResultadoSMS(ResultadoEnvioSMS.TipoResultado.Fallo, _ReferenciaRespuesta);
						Estado = EstadoModem.LISTO;
						_EsperandoRespuesta = false;
					}
					break;
				case EstadoModem.LISTO:
					// An incoming message arrives as a +CMT header line followed by a PDU line;
					// the header moves to ESPERANDOCMT and the next line is decoded with a
					// 2-second limit.
					if (mensaje.Length > 4 && mensaje.Substring(0, 4) == "+CMT")
					{
						Estado = EstadoModem.ESPERANDOCMT;
						EsperarRespuesta(2);
					}
					break;
				case EstadoModem.ESPERANDOCMT:
					// A PDU that cannot be decoded is logged and dropped, and the modem still
					// returns to LISTO.
					try
					{
						DecPDU pdu = new DecPDU(mensaje);
						if(_Notificacion != null)
							_Notificacion.SMSRecibido(pdu.Numero, pdu.Texto);
					}
					catch (Exception ex)
					{
						PGLog.LogError("Error procesando sms recibido", ex);
					}

					Estado = EstadoModem.LISTO;
					_EsperandoRespuesta = false;
					break;
			}
		}

		/// <summary>
		/// Hace lo que tenga que hacer cuando se ha producido un timeout
		/// </summary>
		private void Timeout()
		{
			// A send that times out is reported as failed and the port is reopened; any other
			// timeout also waits 5 seconds before the reconnection starts.
			if (Estado == EstadoModem.ENVIANDOSMS || Estado == EstadoModem.ESPERANDOINICIOSMS)
			{
				if (_Notificacion != null)
					_Notificacion.ResultadoSMS(ResultadoEnvioSMS.TipoResultado.Fallo, _ReferenciaRespuesta);
				_EsperandoRespuesta = false;
				Estado = EstadoModem.INICIAL;
				Desconectar();

			}
			else
			{
				_EsperandoRespuesta = false;
				Estado = EstadoModem.INICIAL;
				Desconectar();
				Thread.Sleep(5000);
			}

		}
		/// <summary>
		/// Funcion principal del thread que comunica con el modem
		/// </summary>
		private void FuncionThread()
		{
			while (!_Salir)
			{
				if (!_EsperandoRespuesta)
				{
					try
					{
						lock (_Bloqueo)
						switch (Estado)
						{
							case EstadoModem.INICIAL:
								if (_Puerto == null)
									Conectar();
								if (_Puerto == null)
								{
									// The port could not be opened; wait 10 seconds before trying
									// again.
									Thread.Sleep(10000);
									continue;
								}
								Estado = EstadoModem.ENVIARATE0;
								break;
							case EstadoModem.ENVIARATE0:
								EnviarComando("ATE0");
								EsperarRespuesta(2);
								break;
							case EstadoModem.CONSULTARESTADOPIN:
								EnviarComando("AT+CPIN?");
								EsperarRespuesta(2);
								break;
							case EstadoModem.ENVIARPIN:
								if (String.IsNullOrEmpty(_Pin))
									_Estado = EstadoModem.ERRORPIN;
								else
								{
									EnviarComando("AT+CPIN=\"" + _Pin + "\"");
									EsperarRespuesta(2);
								}
								break;
							case EstadoModem.ENVIARCNMI:
								EnviarComando("AT+CNMI=3,2,1,1");
								EsperarRespuesta(2);
								break;
							case EstadoModem.ENVIARCMGF:
								EnviarComando("AT+CMGF=0");
								EsperarRespuesta(2);
								break;
							case EstadoModem.LISTO:
								EsperarRespuesta(-1);
								break;
							case EstadoModem.CHECK:
								EnviarComando("AT+CREG?");
								EsperarRespuesta(2);
								break;
						}
					}
					catch { }
				}
				else
				{
					lock (_Bloqueo)
					if (_Timeout != -1)
					{
						//Debe comprobar si ha habido timeout
						if ((DateTime.Now - _FechaEnvio).TotalSeconds > _Timeout)
						{
							Timeout();
							_EsperandoRespuesta = false;
							continue;	//Vuelve a empezar por el principio del while
						}
					}

					// A timeout of -1 marks the idle wait in LISTO, which never expires; that is
					// the only wait from which the periodic coverage check is started.
					lock (_Bloqueo)
					if (_Timeout == -1 && Estado == EstadoModem.LISTO && _TiempoChk != null)
					{
						if ((DateTime.Now - _TiempoChk.Value).TotalSeconds > 60)
						{
							_EsperandoRespuesta = false;
							Estado = EstadoModem.CHECK;
							continue;
						}
					}
					try
					{
						while (true)	//Se sale con break
						{
							// Sleeping only while nothing is pending keeps the loop from spinning;
							// the inner loop then drains every available character.
							if (_Puerto.BytesToRead == 0)
								Thread.Sleep(100);
							//Lee todos los caracteres disponibles en el buffer hasta acabar
							lock (_Bloqueo)
							while (_Puerto.BytesToRead > 0)
							{
								Int32 caracter = _Puerto.ReadChar();
								// The '>' prompt only counts when nothing is buffered, so a '>'
								// inside a normal response line is not taken as the prompt.
								if (Estado == EstadoModem.ESPERANDOINICIOSMS && caracter == '>' && _Buffer.Length == 0)
								{
									if (_PDUAEnviar != null)
									{
										// After the hex digits of the PDU, the 0x1A byte (Ctrl-Z)
										// ends the message body; the modem then answers with +CMGS
										// or ERROR within 15 seconds.
										byte[] fin = new byte[] { 0x1A };
										StringBuilder hexPdu = new StringBuilder();
										foreach (byte bitem in _PDUAEnviar.PDU)
										{
											hexPdu.Append(bitem.ToString("X2"));
										}
										_Puerto.Write(hexPdu.ToString());
										_Puerto.Write(fin, 0, 1);
										Estado = EstadoModem.ENVIANDOSMS;
										EsperarRespuesta(15);
										_PDUAEnviar = null;
									}
									else
									{
										if (_Notificacion != null)
											_Notificacion.ResultadoSMS(ResultadoEnvioSMS.TipoResultado.Fallo, _ReferenciaRespuesta);
										_EsperandoRespuesta = false;
										Estado = EstadoModem.LISTO;
									}
								}
								else if (caracter == '\n')
								{
									string lin = _Buffer.ToString();
									lin = lin.TrimEnd(new char[] { '\n', '\r' });
									ProcesarMensaje(lin);
									_Buffer = new StringBuilder();
								}
								else
								{
									_Buffer.Append((char)caracter);
									Console.Write((char)caracter);
								}
							}

							break;
						}

					}
					catch (Exception)
					{
						// A read or write failure closes the port, and the state returns to
						// INICIAL so the next pass reconnects.
						lock (_Bloqueo)
						Desconectar();
						continue;
					}
				}
			}
		}
		/// <summary>
		/// Inicia el modem
		/// </summary>
		public void Iniciar()
		{
			Estado = EstadoModem.INICIAL;
			_EsperandoRespuesta = false;
			_Salir = false;
			_ThreadControl = new Thread(FuncionThread);
			_ThreadControl.Start();
		}
		/// <summary>
		/// Finaliza el modem
		/// </summary>
		public void Finalizar()
		{
			// Join waits for the current pass of the loop to finish, which can include a sleep of
			// up to 10 seconds.
			_Salir = true;
			_ThreadControl.Join();
			Desconectar();
		}

		/// <summary>
		/// Convierte el texto para convertirlo en un texto aceptado por el PDU
		/// </summary>
		/// <param name="texto"></param>
		/// <returns></returns>
		static string ProcesarTextoSMS(string texto)
		{
			texto = texto.Replace("á", "a");
			texto = texto.Replace("é", "e");
			texto = texto.Replace("í", "i");
			texto = texto.Replace("ó", "o");
			texto = texto.Replace("ú", "u");
			texto = texto.Replace("ñ", "n");
			texto = texto.Replace("Ñ", "N");

			// Longer texts are cut to 157 characters plus "...", giving exactly 160.
			if (texto.Length > 160)
				return texto.Substring(0, 157) + "...";
			return texto;

		}

		/// <summary>
		/// Envia un SMS
		/// </summary>
		/// <param name="telefono">Telefono de envio</param>
		/// <param name="texto">Texto del mensaje</param>
		/// <param name="referencia">Valor de referencia a devolver en la notificacion de envio</param>
		/// <returns>True si se ha iniciado correctamente el envio</returns>
		public bool EnviarSMS(string telefono, string texto, Guid referencia, EnviarSMS.TipoSMS tipo)
		{
			// Returns false without touching the port when the modem is initialising, sending or
			// receiving.
			if (Estado != EstadoModem.LISTO && Estado != EstadoModem.CHECK)
				return false;
			lock (_Bloqueo)
			{
				if (Estado != EstadoModem.LISTO && Estado != EstadoModem.CHECK)
					return false;
				string textoLimpio = ProcesarTextoSMS(texto);
				_ReferenciaRespuesta = referencia;
				_PDUAEnviar = new EncPDU(telefono, textoLimpio, tipo);
				// The length given to AT+CMGS excludes the leading SMSC block: the first PDU byte is
				// that block's length, so with a 20-byte PDU starting with 0 the command sends 20 - (0
				// + 1) = 19.
				EnviarComando("AT+CMGS=" + (_PDUAEnviar.PDU.Length - (_PDUAEnviar.PDU[0] + 1)));
				Estado = EstadoModem.ESPERANDOINICIOSMS;
				EsperarRespuesta(5);
				return true;
			}
		}

		private enum EstadoModem
		{
			INICIAL,				//Estado por defecto
			ENVIARATE0,				//Desactivando eco
			CONSULTARESTADOPIN,		//Consultando estado del pin
			ENVIARPIN,				//Enviando el pin
			ERRORPIN,				//Fallo al enviar el pin
			ENVIARCNMI,				//Enviar Comando CNMI (configurar envio de notificaciones)
			ENVIARCMGF,				//Enviar Comando CMGF (configurar envio de SMS binario o inteligible por humanos)
			LISTO,					//En este punto esta todo listo y puede enviar un mensaje
			CHECK,					//Se envia periodicamente un comando para comprobar la cobertura
			ESPERANDOINICIOSMS,		//Ha mandado el CMGS y espera que le confirmen que puede escribir el mensaje
			ENVIANDOSMS,			//Esta esperando que le confirmen el fin del envio
			ESPERANDOCMT,			//Esta recibiendo mensajes
		}
	}
}
