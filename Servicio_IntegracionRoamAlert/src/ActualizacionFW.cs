/*
 * Runs one firmware or configuration update for a device on a serial bus, on a background thread.
 * ActualizarFW or ActualizarConfig stores the target in fields of the shared instance from
 * Instancia and starts a thread on Actualizar. Actualizar opens the port and either loads a
 * firmware image from the LOC_Firmwares table by device type id or takes the stored configuration.
 * It then hands the transfer to NX0950_Comm or NX0360_Comm, closes the port and reports through
 * InterfaceFinalizacion. Progress and errors go to PGLog and, through Interface, to the event
 * viewer.
 */
using BD;
using PAComun.ConfiguracionRecursosXML;
using PGNucleo;
using Servicio_IntegracionRoamAlert.Interfaces;
using System;
using System.Data.Linq;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace Servicio_IntegracionRoamAlert
{
	internal class ActualizacionFW
	{
		public enum TipoDispositivoActualizable
		{
			NX0360,
			NX0362,
			NX0950
		}

		public enum TipoAccion
		{
			FW,
			CONFIG
		}

		/// <summary>
		/// Set true by both start methods before the thread exists, and set back to false by
		/// Actualizar before each of its returns, so readers see true for the whole update.
		/// </summary>
		public static bool ActualizacionEnCurso { get; internal set; } = false;

		public static bool LocalizacionActiva { get; internal set; } = true;

		private static ActualizacionFW _Instancia;

		/// <summary>
		/// Optional sink for event viewer messages; while it is null, MensajeVisorEventos does
		/// nothing.
		/// </summary>
		public static INotificacion Interface { get; set; } = null;

		/// <summary>
		/// Optional receiver of completion callbacks; Actualizar calls the FW or Config variant
		/// according to _TipoAccion, also when opening the port throws.
		/// </summary>
		public static INotificacionActualizacionFW InterfaceFinalizacion { get; set; } = null;

		/// <summary>
		/// Lazily creates the shared instance on first read; the constructor is protected, so
		/// outside code reaches the class through this property.
		/// </summary>
		public static ActualizacionFW Instancia
		{
			get
			{
				if (_Instancia == null)
				{
					_Instancia = new ActualizacionFW();
				}
				return _Instancia;
			}
		}

		/// <summary>
		/// Holds the most recently started thread; each start call replaces it, and it is not
		/// joined here.
		/// </summary>
		private static Thread _Hebra;

		private string _Puerto;

		private byte _DireccionDispositivo;

		private MiSerialPort _PuertoSeleccionado;

		private TipoDispositivoActualizable _TipoDispositivo;

		private TipoAccion _TipoAccion;

		/// <summary>
		/// Set only by ActualizarConfig and read only by ActualizarConfigNX0950.
		/// </summary>
		private ConfiguracionRecursoXML _Config;

		/// <summary>
		/// Static because MensajeVisorEventos is static and prefixes every message with the serial
		/// of the current update.
		/// </summary>
		private static uint _NSerie;

		/// <summary>
		/// The serial is shown as six hex digits, so 0x1A2B becomes 001A2B; a serial of 0 leaves
		/// the description empty.
		/// </summary>
		public static void MensajeVisorEventos(string mensaje, FServicioRoamAlert.TipoMensajeLog tipo)
		{
			if (Interface != null)
			{
				string sDescripcion = ((_NSerie != 0) ? _NSerie.ToString("X6") : "");
				Interface.MensajeVisorSucesos(sDescripcion, mensaje, tipo);
			}
		}

		protected ActualizacionFW()
		{
		}

		/// <summary>
		/// Thread body; it reads the fields set by the start method that launched it, so those
		/// fields must not change until it finishes.
		/// </summary>
		private void Actualizar()
		{
			_PuertoSeleccionado = Comunicacion.CrearSerialPort(_Puerto);
			// When no port object can be created, the update ends here: the flag is cleared, but
			// no completion callback is made.
			if (_PuertoSeleccionado == null)
			{
				PGMessageBox.Error("Error abriendo puerto serie " + _Puerto);
				ActualizacionEnCurso = false;
				return;
			}
			try
			{
				_PuertoSeleccionado.Open();
			}
			catch (Exception ex)
			{
				PGLog.LogError("Error abriendo puerto serie " + _Puerto, ex);
				MensajeVisorEventos("Error abriendo puerto serie " + _Puerto + ": " + ex.Message, FServicioRoamAlert.TipoMensajeLog.ERROR);
				ActualizacionEnCurso = false;
				// Completion is reported even on this failure, through the callback that matches
				// the requested action.
				if (_TipoAccion == TipoAccion.FW)
					InterfaceFinalizacion?.ActualizacionFWFinalizada(_NSerie);
				else
					InterfaceFinalizacion?.ActualizacionConfigFinalizada(_NSerie);
				return;
			}
			// Firmware branch: each device type logs the start and runs its transfer. On success
			// it announces the reset and waits 4 s, which delays closing the port and the
			// completion callback.
			if (_TipoAccion == TipoAccion.FW)
			{
				switch (_TipoDispositivo)
				{
				case TipoDispositivoActualizable.NX0950:
				{
					MensajeVisorEventos($"Iniciando programación del dispostivo NX0950 {_NSerie:X6}. Bus {_Puerto}.{_DireccionDispositivo}", FServicioRoamAlert.TipoMensajeLog.ATENCION);
					PGLog.LogInfo($"Iniciando programación de FW del dispostivo NX0950 {_NSerie:X6}. Bus {_Puerto}.{_DireccionDispositivo}");
					// The NX0950 transfer needs the serial number as well as the bus address; the
					// NX036x transfers below take only the address.
					if (!ActualizarFWNX0950(_NSerie, _DireccionDispositivo, _PuertoSeleccionado))
					{
						MensajeVisorEventos("Error en la actualización del dispositivo " + _NSerie.ToString("X6"), FServicioRoamAlert.TipoMensajeLog.ERROR);
						PGLog.LogInfo("Error en la actualización del dispositivo " + _NSerie.ToString("X6"));
					}
					else
					{
						PGLog.LogInfo("Actualización correcta del dispositivo " + _NSerie.ToString("X6") + ". Reseteando");
						MensajeVisorEventos("El dispositivo " + _NSerie.ToString("X6") + " se está reseteando", FServicioRoamAlert.TipoMensajeLog.INFO);
						Thread.Sleep(4000);
					}
					break;
				}
				case TipoDispositivoActualizable.NX0360:
				{
					MensajeVisorEventos($"Iniciando programación del dispostivo NX0360 {_NSerie:X6}. Bus {_Puerto}.{_DireccionDispositivo}", FServicioRoamAlert.TipoMensajeLog.ATENCION);
					PGLog.LogInfo($"Iniciando programación de FW del dispostivo NX0360 {_NSerie:X6}. Bus {_Puerto}.{_DireccionDispositivo}");
					if (!ActualizarFWNX0360(_DireccionDispositivo, _PuertoSeleccionado))
					{
						MensajeVisorEventos("Error en la actualización del dispositivo " + _NSerie.ToString("X6"), FServicioRoamAlert.TipoMensajeLog.ERROR);
						PGLog.LogInfo("Error en la actualización del dispositivo " + _NSerie.ToString("X6"));
					}
					else
					{
						PGLog.LogInfo("Actualización correcta del dispositivo " + _NSerie.ToString("X6") + ". Reseteando");
						MensajeVisorEventos("El dispositivo " + _NSerie.ToString("X6") + " se está reseteando", FServicioRoamAlert.TipoMensajeLog.INFO);
						Thread.Sleep(4000);
					}
					break;
				}
				case TipoDispositivoActualizable.NX0362:
				{
					MensajeVisorEventos($"Iniciando programación del dispostivo NX0362 {_NSerie:X6}. Bus {_Puerto}.{_DireccionDispositivo}", FServicioRoamAlert.TipoMensajeLog.ATENCION);
					PGLog.LogInfo($"Iniciando programación de FW del dispostivo NX0362 {_NSerie:X6}. Bus {_Puerto}.{_DireccionDispositivo}");
					if (!ActualizarFWNX0362(_DireccionDispositivo, _PuertoSeleccionado))
					{
						MensajeVisorEventos("Error en la actualización del dispositivo " + _NSerie.ToString("X6"), FServicioRoamAlert.TipoMensajeLog.ERROR);
						PGLog.LogInfo("Error en la actualización del dispositivo " + _NSerie.ToString("X6"));
					}
					else
					{
						PGLog.LogInfo("Actualización correcta del dispositivo " + _NSerie.ToString("X6") + ". Reseteando");
						MensajeVisorEventos("El dispositivo " + _NSerie.ToString("X6") + " se está reseteando", FServicioRoamAlert.TipoMensajeLog.INFO);
						Thread.Sleep(4000);
					}
					break;
				}
				// Reached only for a value outside the three enum members.
				default:
					PGLog.LogInfo("Intento de programar un dispostivo con Número de serie desconocido " + _NSerie.ToString("X6"));
					MensajeVisorEventos("Intento de programar un dispostivo con Número de serie desconocido " + _NSerie.ToString("X6"), FServicioRoamAlert.TipoMensajeLog.ERROR);
					break;
				}
				// Closing the port, clearing the flag and the callback run whether the transfer
				// succeeded or not.
				_PuertoSeleccionado.Close();
				ActualizacionEnCurso = false;
				InterfaceFinalizacion?.ActualizacionFWFinalizada(_NSerie);
			}
			else
			{
				// This branch ignores _TipoDispositivo and always writes NX0950 configuration; the
				// bus address appears only in the messages.
				PGLog.LogInfo($"Iniciando programación de la configuración del dispostivo NX0950 {_NSerie:X6}. Bus {_Puerto}.{_DireccionDispositivo}");
				MensajeVisorEventos($"Iniciando programación de la configuración del {_NSerie:X6}. Bus {_Puerto}.{_DireccionDispositivo}", FServicioRoamAlert.TipoMensajeLog.ATENCION);
				if (!ActualizarConfigNX0950(_NSerie, _PuertoSeleccionado))
				{
					PGLog.LogInfo($"Iniciando programación de la configuración del dispostivo NX0950 {_NSerie:X6}. Bus {_Puerto}.{_DireccionDispositivo}");
					MensajeVisorEventos($"Error en la actualización del dispositivo {_NSerie:X6}. Bus {_Puerto}.{_DireccionDispositivo}", FServicioRoamAlert.TipoMensajeLog.ERROR);
				}
				_PuertoSeleccionado.Close();
				ActualizacionEnCurso = false;
				InterfaceFinalizacion?.ActualizacionConfigFinalizada(_NSerie);
			}
		}

		/// <summary>
		/// Starts a firmware update and returns at once; the outcome arrives only through
		/// InterfaceFinalizacion.ActualizacionFWFinalizada, and posicion is used as the device bus
		/// address.
		/// </summary>
		public void ActualizarFW(TipoDispositivoActualizable tipo, uint nSerie, byte posicion, string puerto)
		{
			ActualizacionEnCurso = true;
			_TipoDispositivo = tipo;
			_TipoAccion = TipoAccion.FW;
			_Puerto = puerto;
			_DireccionDispositivo = posicion;
			_NSerie = nSerie;
			_Hebra = new Thread(Actualizar);
			_Hebra.Start();
		}

		/// <summary>
		/// Works like ActualizarFW but for configuration; completion arrives through
		/// ActualizacionConfigFinalizada.
		/// </summary>
		public void ActualizarConfig(TipoDispositivoActualizable tipo, uint nSerie, ConfiguracionRecursoXML configuracion, byte posicion, string puerto)
		{
			ActualizacionEnCurso = true;
			_TipoDispositivo = tipo;
			_TipoAccion = TipoAccion.CONFIG;
			_Config = configuracion;
			_Puerto = puerto;
			_DireccionDispositivo = posicion;
			_NSerie = nSerie;
			_Hebra = new Thread(Actualizar);
			_Hebra.Start();
		}

		/// <summary>
		/// Loads the first stored image for device type 48, the id that GetFirmwareFromFile parses
		/// with the LPC layout, and sends it through NX0950_Comm; any exception turns into false.
		/// </summary>
		private bool ActualizarFWNX0950(uint nSerie, byte direccion, MiSerialPort puerto)
		{
			try
			{
				byte[] firmware;
				// The data context is disposed before the serial transfer starts, so the database
				// connection is not held during it.
				using (BDDataContext dc = new BDDataContext())
				{
					firmware = dc.LOC_Firmwares.FirstOrDefault((LOC_Firmware x) => x.IDTipoDispositivo == 48)?.Firmware.ToArray();
					if (firmware == null)
					{
						MensajeVisorEventos("No hay registrado un fw para ese dispositivo ", FServicioRoamAlert.TipoMensajeLog.DEBUG);
						return false;
					}
					MensajeVisorEventos("Cargando fw de dispositivo", FServicioRoamAlert.TipoMensajeLog.DEBUG);
				}
				NX0950_Comm comunicacionNX0950 = new NX0950_Comm();
				return comunicacionNX0950.ActualizarFWNX0950(puerto, direccion, nSerie, firmware);
			}
			catch (Exception ex)
			{
				PGLog.LogError("Error en la actualización de NX0950", ex);
				MensajeVisorEventos("Error en la actualización: " + ex.Message, FServicioRoamAlert.TipoMensajeLog.ERROR);
				return false;
			}
		}

		/// <summary>
		/// Loads the NX0360 image and sends it through NX0360_Comm; a missing row or any exception
		/// returns false.
		/// </summary>
		private bool ActualizarFWNX0360(byte direccion, MiSerialPort puerto)
		{
			try
			{
				byte[] firmware;
				using (BDDataContext dc = new BDDataContext())
				{
					// Device type 32 is the NX0360 firmware row, the same id FirmwareFenbenia
					// assigns for image type 3.
					firmware = dc.LOC_Firmwares.FirstOrDefault((LOC_Firmware x) => x.IDTipoDispositivo == 32)?.Firmware.ToArray();
					if (firmware == null)
					{
						MensajeVisorEventos("No hay registrado un fw para ese dispositivo ", FServicioRoamAlert.TipoMensajeLog.ERROR);
						return false;
					}
				}
				NX0360_Comm comunicacionNX0360 = new NX0360_Comm();
				return comunicacionNX0360.ActualizarFWNX036x(puerto, direccion, firmware);
			}
			catch (Exception ex)
			{
				PGLog.LogError("Error en la actualización de NX0360", ex);
				MensajeVisorEventos("Error en la actualización: " + ex.Message, FServicioRoamAlert.TipoMensajeLog.ERROR);
				return false;
			}
		}

		/// <summary>
		/// Differs from ActualizarFWNX0360 only in the row it loads; both use the same NX036x
		/// transfer routine.
		/// </summary>
		private bool ActualizarFWNX0362(byte direccion, MiSerialPort puerto)
		{
			try
			{
				byte[] firmware;
				using (BDDataContext dc = new BDDataContext())
				{
					// Device type 34 is the NX0362 firmware row, matching FirmwareFenbenia image
					// type 9.
					firmware = dc.LOC_Firmwares.FirstOrDefault((LOC_Firmware x) => x.IDTipoDispositivo == 34)?.Firmware.ToArray();
					if (firmware == null)
					{
						MensajeVisorEventos("No hay registrado un fw para ese dispositivo ", FServicioRoamAlert.TipoMensajeLog.ERROR);
						return false;
					}
				}
				NX0360_Comm comunicacionNX0360 = new NX0360_Comm();
				return comunicacionNX0360.ActualizarFWNX036x(puerto, direccion, firmware);
			}
			catch (Exception ex)
			{
				PGLog.LogError("Error en la actualización de NX0362", ex);
				MensajeVisorEventos("Error en la actualización: " + ex.Message, FServicioRoamAlert.TipoMensajeLog.ERROR);
				return false;
			}
		}

		/// <summary>
		/// Writes the configuration stored by ActualizarConfig; the as-cast yields null when that
		/// object is not an NX0950, and the null is passed on as it is.
		/// </summary>
		private bool ActualizarConfigNX0950(uint nSerie, MiSerialPort puerto)
		{
			try
			{
				NX0950_Comm comunicacionNX0950 = new NX0950_Comm();
				return comunicacionNX0950.ActualizarConfigNX0950(puerto, nSerie, _Config as NX0950);
			}
			catch (Exception ex)
			{
				PGLog.LogError("Error en la actualización de la configuración de NX0950", ex);
				MensajeVisorEventos("Error en la actualización: " + ex.Message, FServicioRoamAlert.TipoMensajeLog.ERROR);
				return false;
			}
		}
	}
}
