/*
 * Sends framed data to the terminal over the TCP client in _Conexion and reacts to call, alarm,
 * service and UDP notifications by moving the line's state through CambiarEstado. EnviarMensaje
 * and EnviarBloque both prefix a length byte and NX0370_TX_BUS, and tear the connection down to
 * NO_CONECTADO when a write fails; TransmitirFSK splits a payload into 20-byte blocks through
 * EnviarBloque. Alarm actions are either handed to _ControlLineas for teleprogramming or queued in
 * _AccionesATX before switching to TXACCION. Service replies are matched by reference against
 * _ConsultaEsperada or _EjecucionEsperada and forwarded to the waiting node through _CommTerminal.
 * Access tables are written block by block from the cursor _ElemActual, optionally only elements
 * that changed, and each table ends with an apply step whose checksum is saved.
 */
using BD;
using static PAComun.ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia;
using PAComun.ServicioAlarmas;
using PAComun.ServicioTelefonia;
using PAComun.SistemaAvisos;
using PGNucleo;
using Protocolo;
using Servicio_Telefonia.Drivers_Lineas;
using Servicio_Telefonia.Properties;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using System.Timers;
using PAComun.ConfiguracionRecursosXML;
using static PAComun.ServicioAlarmas.RespuestaAccionesPendientes;
namespace Servicio_Telefonia.IP
{
	internal partial class LineaFenbeniaIP_NX0370 : LineaFenbeniaIP, IFSK
	{
		public void OnTxFinalizada()
		{
		}

		public void TransmitirDTMF(char tono, int duracion)
		{
		}

		/// <summary>
		/// Frames datos as a length byte, the bus byte and the payload; the length counts the bus
		/// byte and payload but not itself, so 3 data bytes give a 5-byte frame starting with 4.
		/// When there is no connected client nothing is written, but _UltimoPing is still refreshed
		/// at the end.
		/// </summary>
		private void EnviarMensaje(byte[] datos)
		{
			byte[] trama = new byte[datos.Length + 2];
			trama[0] = (byte)(datos.Length + 1);
			trama[1] = NX0370_TX_BUS;
			Array.Copy(datos, 0, trama, 2, datos.Length);
			if (_Conexion != null && _Conexion.Connected)
			{
				try
				{
					_Conexion.GetStream().Write(trama, 0, trama.Length);
				}
				catch
				{
					// A failed write closes the stream and client, records the disconnection time
					// and reports NO_CONECTADO through OnCambioEstado, so later sends skip writing
					// until a new connection is set.
					if (_Conexion != null)
					{
						if (_Conexion.Connected)
						{
							_Conexion.GetStream().Close();
						}
						_Conexion.Close();
					}
					TiempoDesc = DateTime.Now;
					_Conexion = null;
					_EstadoConexion = EstadoConexion.NO_CONECTADO;
					OnCambioEstado();
				}
			}
			_UltimoPing = DateTime.Now;
		}

		/// <summary>
		/// Builds an FSK block frame: length byte, bus byte, COMANDO_FSK_LAST for the final block
		/// or COMANDO_FSK otherwise, the block's offset within datos as a byte, then tam payload
		/// bytes. Failure handling and the _UltimoPing update match EnviarMensaje.
		/// </summary>
		private void EnviarBloque(byte[] datos, int pos, int tam, bool fin)
		{
			byte[] trama = new byte[tam + 4];
			trama[0] = 0;
			trama[1] = NX0370_TX_BUS;
			trama[2] = fin ? COMANDO_FSK_LAST : COMANDO_FSK;
			trama[3] = (byte)pos;
			for (int i = 0; i < tam; i++)
			{
				trama[4 + i] = datos[pos + i];
			}
			// The length byte is filled in after the frame is built and counts everything after
			// itself; a 20-byte block gives a 24-byte frame with 23 here.
			trama[0] = (byte)(trama.Length - 1);
			if (_Conexion != null && _Conexion.Connected)
			{
				try
				{
					_Conexion.GetStream().Write(trama, 0, trama.Length);
				}
				catch
				{
					if (_Conexion != null)
					{
						if (_Conexion.Connected)
						{
							_Conexion.GetStream().Close();
						}
						_Conexion.Close();
					}
					TiempoDesc = DateTime.Now;
					_Conexion = null;
					_EstadoConexion = EstadoConexion.NO_CONECTADO;
					OnCambioEstado();
				}
			}
			_UltimoPing = DateTime.Now;
		}

		/// <summary>
		/// Example: 45 bytes go out as 20-byte blocks at offsets 0 and 20 and a 5-byte last block
		/// at 40; 40 bytes give a normal block at 0 and a last block at 20. An empty array sends
		/// nothing but still sets _FinBuffer.
		/// </summary>
		public void TransmitirFSK(byte[] datos)
		{
			int restantes = datos.Length;
			int posicion = 0;
			// The loop runs only while more than 20 bytes remain, so restantes is never 0 inside it. The
			// block passed here always has fin false, and the remainder (1 to 20 bytes) is always
			// sent by the if below.
			while (restantes > 20)
			{
				restantes -= 20;
				EnviarBloque(datos, posicion, 20, restantes == 0);
				posicion += 20;
			}
			if (restantes != 0)
			{
				EnviarBloque(datos, posicion, restantes, fin: true);
			}
			_FinBuffer = true;
		}

		public void TransmitirSilencio(int duracion)
		{
		}

		/// <summary>
		/// Keeps the request in _ConsultaDatos for the later query steps and starts the sequence at
		/// INICIARCONSULTA, with ERRORCONSULTA as CambiarEstado's third argument.
		/// </summary>
		public override void ConsultarDatoTerminal(string p, ConsultarDatoTerminal consulta)
		{
			_ConsultaDatos = consulta;
			CambiarEstado(EstadoDescarga.INICIARCONSULTA, 10, EstadoDescarga.ERRORCONSULTA);
		}

		/// <summary>
		/// With encolar set, the action goes to _ControlLineas.Teleprogramar for this terminal's ID
		/// with a fixed code and, for lights, a value; light actions apply only when HayLuzTareas
		/// reports the light. Otherwise the operation is queued in _AccionesATX with retries reset,
		/// and the state moves to TXACCION only from an accepted state; in any other state it just
		/// stays queued.
		/// </summary>
		public override void EjecutarAccionAlarma(REC_Recurso terminal, NotificarAccionAlarmaTerminal.TipoAccion accion, bool encolar, string param)
		{
			if (encolar)
			{
				switch (accion)
				{
				case NotificarAccionAlarmaTerminal.TipoAccion.EncenderSirena:
					_ControlLineas.Teleprogramar(terminal.ID, 9002);
					break;
				case NotificarAccionAlarmaTerminal.TipoAccion.EncenderLuzObservacion:
					if (Drivers_Lineas.LineaFenbenia.HayLuzTareas(terminal))
					{
						_ControlLineas.Teleprogramar(terminal.ID, 9004, "1");
					}
					break;
				case NotificarAccionAlarmaTerminal.TipoAccion.ApagarLuzObservacion:
					if (Drivers_Lineas.LineaFenbenia.HayLuzTareas(terminal))
					{
						_ControlLineas.Teleprogramar(terminal.ID, 9004, "0");
					}
					break;
				case NotificarAccionAlarmaTerminal.TipoAccion.ParpadearLuz:
					_ControlLineas.Teleprogramar(terminal.ID, 9005, param);
					break;
				}
			}
			else
			{
				switch (accion)
				{
				case NotificarAccionAlarmaTerminal.TipoAccion.EncenderSirena:
					_AccionesATX.Add(new OperacionConParams(OperacionAlarma.Sirena));
					_NReintentos = 0;
					// The siren is the only action also accepted while waiting for calls; that
					// state is saved in _EstadoVuelta, and _VolverAConv records whether to go back
					// to the conversation afterwards.
					if (_EstadoDescarga == EstadoDescarga.CONECTADO || _EstadoDescarga == EstadoDescarga.ESPERANDOLLAMADAS)
					{
						_EstadoVuelta = _EstadoDescarga;
						_Motivo = MotivoFinalizacion.PruebaSupervision;
						_VolverAConv = false;
						CambiarEstado(EstadoDescarga.TXACCION, 5, EstadoDescarga.TXACCION);
					}
					else if (_EstadoDescarga == EstadoDescarga.CONVERSACION)
					{
						_VolverAConv = true;
						CambiarEstado(EstadoDescarga.TXACCION, 5, EstadoDescarga.TXACCION);
					}
					break;
				case NotificarAccionAlarmaTerminal.TipoAccion.EncenderLuzObservacion:
					if (Drivers_Lineas.LineaFenbenia.HayLuzTareas(terminal))
					{
						_AccionesATX.Add(new OperacionConParams(OperacionAlarma.EncenderLuzVigilancia));
						_NReintentos = 0;
						if (_EstadoDescarga == EstadoDescarga.CONECTADO)
						{
							_Motivo = MotivoFinalizacion.PruebaSupervision;
							_VolverAConv = false;
							CambiarEstado(EstadoDescarga.TXACCION, 5, EstadoDescarga.TXACCION);
						}
						else if (_EstadoDescarga == EstadoDescarga.CONVERSACION)
						{
							_VolverAConv = true;
							CambiarEstado(EstadoDescarga.TXACCION, 5, EstadoDescarga.TXACCION);
						}
					}
					break;
				case NotificarAccionAlarmaTerminal.TipoAccion.ApagarLuzObservacion:
					if (Drivers_Lineas.LineaFenbenia.HayLuzTareas(terminal))
					{
						_AccionesATX.Add(new OperacionConParams(OperacionAlarma.ApagarLuzVigilancia));
						_NReintentos = 0;
						if (_EstadoDescarga == EstadoDescarga.CONECTADO)
						{
							_Motivo = MotivoFinalizacion.PruebaSupervision;
							_VolverAConv = false;
							CambiarEstado(EstadoDescarga.TXACCION, 5, EstadoDescarga.TXACCION);
						}
						else if (_EstadoDescarga == EstadoDescarga.CONVERSACION)
						{
							_VolverAConv = true;
							CambiarEstado(EstadoDescarga.TXACCION, 5, EstadoDescarga.TXACCION);
						}
					}
					break;
				case NotificarAccionAlarmaTerminal.TipoAccion.ParpadearLuz:
					try
					{
						// param is a hex number split into its low 32 bits and the next 8 bits:
						// "1AABBCCDD" gives 0xAABBCCDD and 0x1. Text that fails to parse is caught
						// below, and then nothing is queued or changed.
						ulong b = ulong.Parse(param, System.Globalization.NumberStyles.HexNumber);
						_AccionesATX.Add(new OperacionConParams(OperacionAlarma.Custom, (uint)(b & 0xFFFFFFFFu), (uint)((b >> 32) & 0xFF)));
						_NReintentos = 0;
						if (_EstadoDescarga == EstadoDescarga.CONECTADO)
						{
							_Motivo = MotivoFinalizacion.PruebaSupervision;
							_VolverAConv = false;
							CambiarEstado(EstadoDescarga.TXACCION, 5, EstadoDescarga.TXACCION);
						}
						else if (_EstadoDescarga == EstadoDescarga.CONVERSACION)
						{
							_VolverAConv = true;
							CambiarEstado(EstadoDescarga.TXACCION, 5, EstadoDescarga.TXACCION);
						}
					}
					catch
					{
					}
					break;
				}
			}
		}

		/// <summary>
		/// While waiting for calls the line is kept, marked as in progress and the two-byte message
		/// is sent; in the second waiting state IDLlamadaAlarma is also copied to the line and the
		/// call is hung up; during a conversation audio connection starts. Any other state ignores
		/// the call.
		/// </summary>
		public override void LlamadaEsperadaRecibida(ATLinea linea)
		{
			if (_EstadoDescarga == EstadoDescarga.ESPERANDOLLAMADAS)
			{
				_LineaAlarma = linea;
				if (_LineaAlarma is IAccion)
				{
					(_LineaAlarma as IAccion).SetLlamadaEnCurso();
				}
				EnviarMensaje(new byte[2]
				{
					226,
					1
				});
				return;
			}
			else if (_EstadoDescarga == EstadoDescarga.ESPERANDOLLAMADAS2)
			{
				_LineaAlarma = linea;
				if (IDLlamadaAlarma.HasValue)
				{
					_LineaAlarma.IDLlamadaAlarma = IDLlamadaAlarma.Value;
				}
				EnviarMensaje(new byte[2]
				{
					226,
					1
				});
				Colgar();
				return;
			}
			else if (_EstadoDescarga != EstadoDescarga.CONVERSACION)
			{
				return;
			}
			_Motivo = MotivoFinalizacion.Alarma;
			_Audio = true;
			_LineaAlarma = linea;
			CambiarEstado(EstadoDescarga.TXCONECTARAUDIO, 1, EstadoDescarga.TXCONECTARAUDIO);
			// The connection joins _LineaAsociada with this line's GUID, not the received line
			// just stored in _LineaAlarma.
			_ControlLineas.ConectarConLinea(_LineaAsociada, GUID);
		}

		/// <summary>
		/// Only handled while waiting for calls. A LineaLlamar supplies the aviso ID and can turn
		/// audio off through SinAudio; any other line type leaves _IDAvisoAsociado unchanged and
		/// keeps audio on.
		/// </summary>
		public override void OnConexion(ATLinea linea)
		{
			if (_EstadoDescarga != EstadoDescarga.ESPERANDOLLAMADAS)
			{
				return;
			}
			bool audio = true;
			if (linea is LineaLlamar)
			{
				_LineaAsociada = linea;
				_IDAvisoAsociado = (linea as LineaLlamar).IDAvisoAsociado;
				if ((linea as LineaLlamar).SinAudio)
				{
					audio = false;
				}
			}
			_Motivo = MotivoFinalizacion.Alarma;
			_Audio = audio;
			_LineaAsociada = linea;
			CambiarEstado(EstadoDescarga.TXCONECTARAUDIO, 1, EstadoDescarga.TXCONECTARAUDIO);
		}

		/// <summary>
		/// With no associated line, FinalizarMsgVozSinHablar chooses between ending as
		/// NoSeRecibioVoz through TXACEPTARYCOLGAR or as Correcto through TXMOTIVOFIN. With one,
		/// the state moves to FINALIZAR first, then that line is hung up and released.
		/// </summary>
		public override void OnLineaMasterColgada(ATLinea lineaMaster)
		{
			if (_LineaAsociada == null)
			{
				if (_ControlLineas.Servicio.MiConfiguracion.FinalizarMsgVozSinHablar)
				{
					_Motivo = MotivoFinalizacion.NoSeRecibioVoz;
					_NReintentos = 0;
					CambiarEstado(EstadoDescarga.TXACEPTARYCOLGAR, 2, EstadoDescarga.COLGAR);
				}
				else
				{
					_Motivo = MotivoFinalizacion.Correcto;
					_NReintentos = 0;
					CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 2, EstadoDescarga.COLGAR);
				}
			}
			else
			{
				_Motivo = MotivoFinalizacion.NoSeRecibioVoz;
				CambiarEstado(EstadoDescarga.FINALIZAR, 2, EstadoDescarga.COLGAR);
				_LineaAsociada.Colgar();
				_LineaAsociada = null;
			}
		}

		/// <summary>
		/// Moves to TXSETALARMA and registers with _ControlLineas that a direct alarm call is
		/// expected for this line, its parent terminal and extension, tagged with idaviso.
		/// </summary>
		public override void LlamarAlarma(int? idaviso, string guidAlrma = null)
		{
			CambiarEstado(EstadoDescarga.TXSETALARMA, 2, EstadoDescarga.TXSETALARMA);
			_IDAvisoAsociado = idaviso;
			_ControlLineas.EsperarLlamada(_ID, _IDTerminalPadre, _ExtensionPadre, ATControlLineas.LlamadaEsperada.TTipoLlamada.ALARMADIRECTA, idaviso);
		}

		/// <summary>
		/// Same steps as LlamarAlarma.
		/// </summary>
		public override void LlamarAlarmaDirecta(int? idaviso)
		{
			CambiarEstado(EstadoDescarga.TXSETALARMA, 2, EstadoDescarga.TXSETALARMA);
			_IDAvisoAsociado = idaviso;
			_ControlLineas.EsperarLlamada(_ID, _IDTerminalPadre, _ExtensionPadre, ATControlLineas.LlamadaEsperada.TTipoLlamada.ALARMADIRECTA, idaviso);
		}

		/// <summary>
		/// Sends the text as Windows-1252 bytes after COMANDO_SET_SIGUEME, only while Conectada;
		/// "abc" gives a four-byte payload.
		/// </summary>
		public override void NotificarSigueme(string textollamada)
		{
			if (Conectada)
			{
				byte[] bytes = Encoding.GetEncoding(1252).GetBytes(textollamada);
				byte[] datos = new byte[bytes.Length + 1];
				Array.Copy(bytes, 0, datos, 1, bytes.Length);
				datos[0] = COMANDO_SET_SIGUEME;
				EnviarMensaje(datos);
			}
		}

		/// <summary>
		/// Each handled event type is checked in turn; call and action errors count only when their
		/// origin GUID is this line's, and end the call with NoDisponible.
		/// </summary>
		public override void OnEventoRecibido(PGEvento evento)
		{
			if (evento is RespuestaLlamada)
			{
				RespuestaLlamada respuestaLlamada = evento as RespuestaLlamada;
				Guid? iDLineaOrigen = respuestaLlamada.IDLineaOrigen;
				if ((iDLineaOrigen.HasValue && iDLineaOrigen.GetValueOrDefault() == GUID) && respuestaLlamada.Resultado == RespuestaLlamada.ResultadoLlamada.Error)
				{
					_Motivo = MotivoFinalizacion.NoDisponible;
					CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
				}
			}
			if (evento is ErrorEjecucionAcciones)
			{
				Guid? lineaOrigen = (evento as ErrorEjecucionAcciones).LineaOrigen;
				if (lineaOrigen.HasValue && lineaOrigen.GetValueOrDefault() == GUID)
				{
					_Motivo = MotivoFinalizacion.NoDisponible;
					CambiarEstado(EstadoDescarga.TXMOTIVOFIN, 5, EstadoDescarga.TXMOTIVOFIN);
				}
			}
			if (evento is RespuestaConsultaTarjeta)
			{
				RespuestaConsultaTarjeta respuestaConsultaTarjeta = evento as RespuestaConsultaTarjeta;
				// A card query reply is accepted only if its Referencia matches _ConsultaEsperada;
				// the result is stored, the wait cleared, and a waiting node receives the result
				// before _NodoEsperado is cleared.
				if (_ConsultaEsperada.HasValue)
				{
					Guid? consultaEsperada = _ConsultaEsperada;
					if (consultaEsperada.HasValue && consultaEsperada.GetValueOrDefault() == respuestaConsultaTarjeta.Referencia)
					{
						_RespuestaCodificacion = respuestaConsultaTarjeta.Resultado;
						_ConsultaEsperada = null;
						if (_NodoEsperado.HasValue)
						{
							NotificacionConsultaAccionTarjeta peticion = new NotificacionConsultaAccionTarjeta(_NodoEsperado.Value, (byte)respuestaConsultaTarjeta.Resultado);
							// Transmission is started and reset before the request is sent, the
							// same order used for every reply forwarded to the node.
							_CommTerminal.IniciarTransmision();
							_CommTerminal.Reset();
							_CommTerminal.EnviarPeticion(peticion);
							_NodoEsperado = null;
						}
					}
				}
			}
			if (evento is RespuestaCodificacion)
			{
				RespuestaCodificacion respuestaCodificacion = evento as RespuestaCodificacion;
				// _EjecucionEsperada is shared with the pending-actions reply below and is cleared
				// on a match even when no node is waiting; unlike the card query, _NodoEsperado
				// stays set here.
				if (_EjecucionEsperada.HasValue)
				{
					Guid? ejecucionEsperada = _EjecucionEsperada;
					if (ejecucionEsperada.HasValue && ejecucionEsperada.GetValueOrDefault() == respuestaCodificacion.Referencia)
					{
						if (_NodoEsperado.HasValue)
						{
							NotificarResultadoCodificacion peticion = new NotificarResultadoCodificacion(_NodoEsperado.Value, (byte)respuestaCodificacion.Resultado);
							_CommTerminal.IniciarTransmision();
							_CommTerminal.Reset();
							_CommTerminal.EnviarPeticion(peticion);
						}
						_EjecucionEsperada = null;
					}
				}
			}
			if (!(evento is RespuestaAccionesPendientes))
			{
				return;
			}
			RespuestaAccionesPendientes respuestaAccionesPendientes = evento as RespuestaAccionesPendientes;
			if (!_EjecucionEsperada.HasValue)
			{
				return;
			}
			Guid? ejecucionEsperada2 = _EjecucionEsperada;
			if (!ejecucionEsperada2.HasValue || ejecucionEsperada2.GetValueOrDefault() != respuestaAccionesPendientes.Referencia)
			{
				return;
			}
			if (_NodoEsperado.HasValue)
			{
				// The database context is opened only when a node is waiting, for zone name
				// lookups, and disposed once the request is sent.
				using (BDDataContext dc = new BDDataContext())
				{
					List<AccionPendiente> accionesPendientes = respuestaAccionesPendientes.AccionesPendientes;
					// At most 9 pending actions are sent; later ones are dropped.
					if (accionesPendientes.Count > 9)
					{
						accionesPendientes = accionesPendientes.Take(9).ToList();
					}
					List<CodificacionPendiente> codificaciones = new List<CodificacionPendiente>();
					foreach (AccionPendiente accionPendiente in accionesPendientes)
					{
						CodificacionPendiente codificacionPendiente = new CodificacionPendiente();
						codificacionPendiente.ID = (uint)accionPendiente.IDAviso;
						// Supervision tests go as type 0 with their own text; anything else as
						// type 1 named "T:" plus the zone name, or a resource text if the zone is
						// missing. Either name is cut to 18 characters and encoded in code page
						// 1251, so zone "Almacen principal norte" becomes "T:Almacen principa".
						if (accionPendiente.Tipo == SATipoAviso.PruebaSupervision)
						{
							codificacionPendiente.Tipo = 0;
							if (accionPendiente.Texto.Length > 18)
							{
								// The shortened text is written back into the action object held
								// by the event.
								accionPendiente.Texto = accionPendiente.Texto.Substring(0, 18);
							}
							codificacionPendiente.Nombre = Encoding.GetEncoding(1251).GetBytes(accionPendiente.Texto);
						}
						else
						{
							string nombre = "T:";
							codificacionPendiente.Tipo = 1;
							PLA_Zona zona = dc.PLA_Zonas.FirstOrDefault((PLA_Zona x) => x.ID == accionPendiente.IDZona);
							string nombreZona;
							if (zona != null)
							{
								nombreZona = zona.Nombre;
							}
							else
							{
								nombreZona = global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_PruebaDesconocida;
							}
							nombre += nombreZona;
							if (nombre.Length > 18)
							{
								nombre = nombre.Substring(0, 18);
							}
							codificacionPendiente.Nombre = Encoding.GetEncoding(1251).GetBytes(nombre);
						}
						codificaciones.Add(codificacionPendiente);
					}
					NotificacionPendientes peticion = new NotificacionPendientes(_NodoEsperado.Value, codificaciones);
					_CommTerminal.IniciarTransmision();
					_CommTerminal.Reset();
					_CommTerminal.EnviarPeticion(peticion);
				}
			}
			// Cleared after any matching reply, whether or not a node was waiting.
			_EjecucionEsperada = null;
		}

		/// <summary>
		/// During UDP discovery bytes 16 to 31 are read as an ASCII address with spaces and nulls
		/// trimmed; if it differs from _IP the terminal is told by MAC to take _IP, _Mascara and
		/// _Gateway, otherwise the state stays BUSCAR_UDP. In SET_IP_UDP the next frame of any
		/// content triggers a reset and RESET_UDP.
		/// </summary>
		public override void OnTramaUDP(byte[] b)
		{
			if (_EstadoConexion == EstadoConexion.BUSCAR_UDP)
			{
				string ipTerminal = Encoding.ASCII.GetString(b, 16, 16).Trim(' ', '\0');
				if (ipTerminal != _IP)
				{
					_ControlLineas.SetIPUDP(_Mac, _IP, _Mascara, _Gateway);
					_EstadoConexion = EstadoConexion.SET_IP_UDP;
					OnCambioEstado();
				}
			}
			else if (_EstadoConexion == EstadoConexion.SET_IP_UDP)
			{
				_ControlLineas.ResetUDP(_Mac);
				_EstadoConexion = EstadoConexion.RESET_UDP;
				OnCambioEstado();
			}
		}

		public override void SetLlamadaEnCurso()
		{
			_LlamadaEnCurso = true;
		}

		public override List<int> ListaTiposConocidos => _ListaTerminalesFenbenia;

		/// <summary>
		/// Resultado 0 while writing a table numbered 8 or higher skips to the next table;
		/// Resultado 1 continues the write or apply step; other values are ignored.
		/// </summary>
		private void AccesosRespuestaOperacionTabla(RespuestaTablaAccesos respuesta)
		{
			if (respuesta.Resultado == 0 && _EstadoProgramacionAcceso == EstadoProgramacionAcceso.Escribiendo && _TablaActual >= 8)
			{
				SeleccionarSiguienteTabla();
			}
			if (respuesta.Resultado != 1)
			{
				return;
			}
			if (_EstadoProgramacionAcceso == EstadoProgramacionAcceso.Escribiendo)
			{
				// In difference mode the terminal's current checksum must match the one stored for
				// the previous configuration; otherwise the whole table is sent instead.
				if (_TransmitirSoloDif)
				{
					ConfiguracionTerminalFenbenia.EstadoConfiguracionAccesos.TablaAcceso tablaAcceso = TablaDeID(_AccesosAnt, _TablaActual);
					if (tablaAcceso == null || respuesta.ChecksumActual != tablaAcceso.Checksum)
					{
						_TransmitirSoloDif = false;
					}
				}
				_PeticionAccesosPendiente = DarBloqueAccesos();
				if (_PeticionAccesosPendiente == null)
				{
					SeleccionarSiguienteTabla();
					return;
				}
				_EstadoProgramacionAcceso = EstadoProgramacionAcceso.Escribiendo;
				_NReintentos = 0;
				CambiarEstado(EstadoDescarga.TXTRAMAACCESOS, 5, EstadoDescarga.TXTRAMAACCESOS);
			}
			else if (_EstadoProgramacionAcceso == EstadoProgramacionAcceso.Aplicando)
			{
				// After the apply step the checksum reported by the terminal is saved into the new
				// configuration's table before moving on.
				TablaDeID(_AccesosNuevo, _TablaActual).Checksum = (int)respuesta.ChecksumActual;
				SeleccionarSiguienteTabla();
			}
		}

		/// <summary>
		/// Byte-by-byte equality; arrays of different length are unequal.
		/// </summary>
		private bool CompararElemento(byte[] e1, byte[] e2)
		{
			if (e1.Length != e2.Length)
			{
				return false;
			}
			for (int i = 0; i < e1.Length; i++)
			{
				if (e1[i] != e2[i])
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns the next write request for _TablaActual, or null when nothing is left.
		/// _ElemActual is a cursor kept across calls, so each call resumes where the last stopped
		/// and takes up to _MaxElemsTrama elements, stopping at the table's end or
		/// MaxElementoTabla. With _MaxElemsTrama 4 and 10 elements in full mode: 0-3, 4-7, 8-9,
		/// then null. Any exception also yields null.
		/// </summary>
		private PeticionEscribirElementoAccesos DarBloqueAccesos()
		{
			try
			{
				if (!_TransmitirSoloDif)
				{
					PeticionEscribirElementoAccesos peticion = new PeticionEscribirElementoAccesos(new List<ElementoAccesos>());
					ConfiguracionTerminalFenbenia.EstadoConfiguracionAccesos.TablaAcceso tablaNueva = TablaDeID(_AccesosNuevo, _TablaActual);
					int maxElemento = MaxElementoTabla(_TablaActual);
					if (tablaNueva == null)
					{
						// With no new table the cursor jumps to the table's limit, so the table
						// counts as finished.
						_ElemActual = maxElemento;
						return null;
					}
					while (_ElemActual < tablaNueva.Elementos.Count && _ElemActual != maxElemento && peticion.Elementos.Count < _MaxElemsTrama)
					{
						ElementoAccesos elem = new ElementoAccesos
						{
							Posicion = (ushort)_ElemActual,
							Datos = tablaNueva.Elementos[_ElemActual]
						};
						peticion.Elementos.Add(elem);
						_ElemActual++;
					}
					if (peticion.Elementos.Count > 0)
					{
						return peticion;
					}
				}
				else
				{
					PeticionEscribirElementoAccesos peticion = new PeticionEscribirElementoAccesos(new List<ElementoAccesos>());
					ConfiguracionTerminalFenbenia.EstadoConfiguracionAccesos.TablaAcceso tablaNueva = TablaDeID(_AccesosNuevo, _TablaActual);
					ConfiguracionTerminalFenbenia.EstadoConfiguracionAccesos.TablaAcceso tablaAnterior = TablaDeID(_AccesosAnt, _TablaActual);
					int maxElemento = MaxElementoTabla(_TablaActual);
					// The cursor still advances past unchanged elements; only elements beyond the
					// previous table's size or with different bytes are added, so one request can
					// span a wider position range than its element count.
					while (_ElemActual < tablaNueva.Elementos.Count && _ElemActual != maxElemento && peticion.Elementos.Count < _MaxElemsTrama)
					{
						if (_ElemActual >= tablaAnterior.Elementos.Count || !CompararElemento(tablaAnterior.Elementos[_ElemActual], tablaNueva.Elementos[_ElemActual]))
						{
							ElementoAccesos elem = new ElementoAccesos
							{
								Posicion = (ushort)_ElemActual,
								Datos = tablaNueva.Elementos[_ElemActual]
							};
							peticion.Elementos.Add(elem);
						}
						_ElemActual++;
					}
					if (peticion.Elementos.Count > 0)
					{
						return peticion;
					}
				}
			}
			catch (Exception)
			{
			}
			return null;
		}

		/// <summary>
		/// After each write reply the next block is prepared; once none remain the step switches to
		/// Aplicando, and in both cases retries are reset and the state returns to TXTRAMAACCESOS
		/// to send the next frame.
		/// </summary>
		private void AccesosRespuestaEscribirElemento(RespuestaEscribirElementoAccesos respuesta)
		{
			_PeticionAccesosPendiente = DarBloqueAccesos();
			if (_PeticionAccesosPendiente == null)
			{
				_EstadoProgramacionAcceso = EstadoProgramacionAcceso.Aplicando;
				_NReintentos = 0;
				CambiarEstado(EstadoDescarga.TXTRAMAACCESOS, 5, EstadoDescarga.TXTRAMAACCESOS);
			}
			else
			{
				_NReintentos = 0;
				CambiarEstado(EstadoDescarga.TXTRAMAACCESOS, 5, EstadoDescarga.TXTRAMAACCESOS);
			}
		}
	}
}
