/*
 * Turns one event reported by a terminal (an event type, flags and an 8-byte payload) into the
 * matching side effects: alarms raised through the line's service, incident records, access or
 * clocking records, and attendance or acceptance calls. The switch on the event type fills shared
 * locals (texts, origin, zone, system type, alert reference and the alarm flag) and writes records
 * through short-lived data contexts, while lookups go through the caller's context. After the
 * switch, flags and the terminal model can cancel the alarm. If it survives, one of three
 * flag-driven branches builds the alert and creates it; for live, non-notification events the line
 * then waits for calls. An exception inside the switch is logged and, for live non-notification
 * events, moves the line to report an error and hang up.
 */
using BD;
using PAComun;
using PAComun.ConfiguracionRecursosXML;
using PAComun.SistemaAvisos;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Linq;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Messaging;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using Servicio_Telefonia.Drivers_Lineas;
using Servicio_Telefonia.Properties;
using Protocolo;
using PGNucleo;

namespace Servicio_Telefonia.Drivers_Lineas
{
	internal partial class LineaFenbenia : LineaLogGenerico, IFSK, IProgramacion, IAccion, IAlarmaOnline
	{
		/// <summary>
		/// Returns the final value of mostrarAlarma. It can be true even when no flag branch below
		/// created an alarm. datos must hold at least eight bytes, because the log call reads
		/// indexes 0 to 7 before any case runs. esOnline marks a live exchange with the terminal;
		/// esNotificacion makes alarm creation pass no line and no audio.
		/// </summary>
		private bool ProcesarEvento(Origen tipoEvento, FlagsEvento flags, byte[] datos, DateTime fecha, string extension, BDDataContext dc, bool esOnline, bool esNotificacion, bool abrirAudio)
		{
			// Created before the switch so that cases can set Referencia (resident or worker),
			// which then skips the zone-based client lookup further down.
			SAAviso saaviso = new SAAviso();
			SAActorAviso_Recurso origen = new SAActorAviso_Recurso();
			// A case that leaves textoCorto empty gets texto as its short text after the switch,
			// as the inactivity case does.
			string texto = "";
			string textoCorto = "";
			bool mostrarAlarma = false;
			PLA_Zona pla_Zona = null;
			// idTipoRecursoTerminal is the resource type assigned to the alarm origin when the event is tied to the
			// terminal itself. Terminal model 2 uses a different type value.
			int idTipoRecursoTerminal = -5;
			SBA_TipoAlarma.EnumTipoSistema tipoSistema = SBA_TipoAlarma.EnumTipoSistema.MEDICO;
			// Must run before any Resources string is formatted, so that the alarm and incident
			// texts come out in the line's language.
			Thread.CurrentThread.CurrentUICulture = this.Idioma;
			// Model 2 terminals never raise alarms from here, because mostrarAlarma is forced to false
			// after the switch, but they still get their own origin type.
			if (this._ModeloTerminal == ModeloTerminal._NX0507)
			{
				idTipoRecursoTerminal = -26;
			}
			// Feeds the T1 to T9 timing entries written to the log.
			Stopwatch stopwatch = Stopwatch.StartNew();
			try
			{
				// An array shorter than eight bytes throws here. The outer catch then handles it,
				// and no case runs.
				this.Log("Procesando evento {0} Flags {1}: {2} {3} {4} {5} {6} {7} {8} {9}", new object[]
				{
					tipoEvento.ToString(),
					flags.ToString(),
					datos[0].ToString("X2"),
					datos[1].ToString("X2"),
					datos[2].ToString("X2"),
					datos[3].ToString("X2"),
					datos[4].ToString("X2"),
					datos[5].ToString("X2"),
					datos[6].ToString("X2"),
					datos[7].ToString("X2")
				});
				// Each case fills texto (full alarm text), textoCorto (short text), origen, pla_Zona and
				// tipoSistema, and sets mostrarAlarma when an alarm should be raised. Cases that only
				// record incidents or attendances leave mostrarAlarma false.
				switch (tipoEvento)
				{
				// Button alarm: the origin is the terminal, and the zone is resolved with no
				// device.
				case Origen.Evento_Alarma_Boton:
					origen.IDTipoRecurso = idTipoRecursoTerminal;
					origen.ID = this.DarIDTerminal(extension, dc);
					pla_Zona = DarZonaAlarma(extension, null, dc);
					texto = string.Format(global::Servicio_Telefonia.Properties.Resources.ATMonitorCSTA_AlarmaDeBotonEn0, pla_Zona.Nombre);
					// The "{1}.{0}" pattern puts the shortened zone name first, then a dot, then
					// the label. The same pattern is used in most cases below.
					textoCorto = string.Format("{1}.{0}", global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_Boton, AcortarNombre(pla_Zona.Nombre));
					mostrarAlarma = true;
					break;
				case Origen.Evento_Alarma_Dispositivo:
				{
					REC_Recurso dispositivo;
					string nombreRecurso;
					try
					{
						// The payload holds a zero-based input index (datos[0]) and a module byte
						// (datos[1]). Any exception from the lookup sends control to the catch,
						// which names the input from the raw bytes and falls back to the terminal
						// as origin.
						dispositivo = DarDispositivoCableado(extension, datos[0] + 1, datos[1], out nombreRecurso, dc, ref this._Motivo);
						origen.IDTipoRecurso = dispositivo.IDTipoRecurso;
						origen.ID = dispositivo.ID;
						pla_Zona = DarZonaAlarma(extension, dispositivo, dc);
					}
					catch
					{
						// The input number shown is one-based: datos[0] = 2 gives input 3.
						nombreRecurso = global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_PruebaEventoEntrada + " " + (datos[0] + 1).ToString();
						if (datos[1] != 0)
						{
							// When the high bit of the module byte is set, the module is wireless
							// and its number is the low seven bits plus one: 0x81 gives wireless
							// module 2. Otherwise the raw byte is printed as a plain module
							// number. A zero byte adds no module text.
							if ((datos[1] & 128) != 0)
							{
								nombreRecurso = string.Concat(new string[]
								{
									nombreRecurso,
									" ",
									global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_ModuloInalambrico,
									" ",
									((datos[1] & 127) + 1).ToString()
								});
							}
							else
							{
								nombreRecurso = string.Concat(new string[]
								{
									nombreRecurso,
									" ",
									global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_Modulo,
									" ",
									datos[1].ToString()
								});
							}
						}
						origen.IDTipoRecurso = idTipoRecursoTerminal;
						origen.ID = this.DarIDTerminal(extension, dc);
						pla_Zona = DarZonaAlarma(extension, null, dc);
					}
					// The low nibble of datos[7] selects the alarm system type through
					// DarTipoAlarma. This overrides the MEDICO default.
					tipoSistema = DarTipoAlarma(datos[7] & 15);
					texto = string.Format(global::Servicio_Telefonia.Properties.Resources.LineaVelbevel_AlarmaDe0En1, nombreRecurso, pla_Zona.Nombre);
					textoCorto = string.Format("{1}.{0}", AcortarNombre(nombreRecurso), AcortarNombre(pla_Zona.Nombre));
					mostrarAlarma = true;
					break;
				}
				case Origen.Evento_Alarma_UCR:
				{
					// Every UCR alarm is classed as CAIDAS, whichever device lookup succeeds.
					OrigenUCR origenUCR = new OrigenUCR(datos);
					tipoSistema = SBA_TipoAlarma.EnumTipoSistema.CAIDAS;
					string nombreDispositivo;
					// The device is looked up by its code first. If that finds nothing, it is
					// looked up by position.
					REC_Recurso dispositivo = DarDispositivoInalambrico(extension, origenUCR.Codigo, out nombreDispositivo, dc);
					if (dispositivo != null)
					{
						pla_Zona = DarZonaAlarma(extension, dispositivo, dc);
						origen.IDTipoRecurso = dispositivo.IDTipoRecurso;
						texto = string.Format(global::Servicio_Telefonia.Properties.Resources.LineaVelbevel_AlarmaDe0En1, nombreDispositivo, pla_Zona.Nombre);
						textoCorto = string.Format("{1}.{0}", AcortarNombre(nombreDispositivo), AcortarNombre(pla_Zona.Nombre));
					}
					else
					{
						// The position is datos[6] minus 8 plus 1, so datos[6] = 10 gives position
						// 3.
						if ((dispositivo = DarDispositivoInalambricoPorPosicion(extension, datos[6] - 8 + 1, out nombreDispositivo, dc)) != null)
						{
							pla_Zona = DarZonaAlarma(extension, dispositivo, dc);
							origen.IDTipoRecurso = dispositivo.IDTipoRecurso;
							texto = string.Format(global::Servicio_Telefonia.Properties.Resources.LineaVelbevel_AlarmaDe0En1, nombreDispositivo, pla_Zona.Nombre);
							textoCorto = string.Format("{1}.{0}", AcortarNombre(nombreDispositivo), AcortarNombre(pla_Zona.Nombre));
						}
						else
						{
							// Neither lookup found a device. A presence incident is recorded
							// against the terminal, stamped with the current time rather than the
							// event time, and committed in its own context before the alarm texts
							// are built.
							using (BDDataContext bd = new BDDataContext())
							{
								bd.REC_CrearNuevaIncidencia(new DateTime?(DateTime.Now), new int?(this.DarIDTerminal(extension, dc)), new int?((int)REC_Recurso.EnumTipoRecurso.IncidenciaPresencia), string.Format(global::Servicio_Telefonia.Properties.Resources.LineaVelbevel_UCR0EnLaHabitacion1, origenUCR.Codigo.ToString(), extension));
								bd.SubmitChanges();
								dispositivo = null;
								pla_Zona = DarZonaAlarma(extension, null, dc);
								// For a bed sensor, bit 4 of Extra means absence from bed and bit
								// 8 means the bed button. Any other Extra leaves mostrarAlarma
								// false. Only that flag survives, because texto and textoCorto are
								// reassigned just below.
								if (origenUCR.EsSensorCama)
								{
									if ((origenUCR.Extra & 4) != 0)
									{
										texto = string.Format(global::Servicio_Telefonia.Properties.Resources.LineaVelbevel_AlarmaDe0En1, global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_AusenciaEnCama, pla_Zona.Nombre);
										textoCorto = string.Format("{1}.{0}", global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_AusenciaCama, AcortarNombre(DarHabitacion(extension, dc).Nombre));
										mostrarAlarma = true;
									}
									else if ((origenUCR.Extra & 8) != 0)
									{
										texto = string.Format(global::Servicio_Telefonia.Properties.Resources.LineaVelbevel_AlarmaDe0En1, global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_BotonCama, pla_Zona.Nombre);
										textoCorto = string.Format("{1}.{0}", global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_BotonCama, AcortarNombre(DarHabitacion(extension, dc).Nombre));
										mostrarAlarma = true;
									}
									else
									{
										mostrarAlarma = false;
									}
								}
								else
								{
									mostrarAlarma = true;
								}
								// The generic test-UCR name replaces whatever text the bed-sensor
								// branch built, and the terminal becomes the origin.
								nombreDispositivo = global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_PruebaEventoUCR + " " + origenUCR.Codigo.ToString();
								texto = string.Format(global::Servicio_Telefonia.Properties.Resources.LineaVelbevel_AlarmaDe0En1, nombreDispositivo, pla_Zona.Nombre);
								textoCorto = string.Format("{1}.{0}", AcortarNombre(nombreDispositivo), AcortarNombre(pla_Zona.Nombre));
								origen.IDTipoRecurso = idTipoRecursoTerminal;
								origen.ID = this.DarIDTerminal(extension, dc);
							}
						}
					}
					// Only a known device goes on to attach its resident and the origin ID.
					// dispositivo is null here only when the terminal fallback was used.
					if (dispositivo == null)
					{
						break;
					}
					// The origin ID is set only here for devices found by code or position. The
					// terminal fallback already set it.
					origen.ID = dispositivo.ID;
					// A resident linked to the device becomes the alert reference, so the
					// zone-based client search after the switch is skipped.
					if (dispositivo.PAC_Persona != null)
					{
						saaviso.Referencia = new SAActorAviso_Cliente();
						saaviso.Referencia.ID = dispositivo.PAC_Persona.ID;
					}
					pla_Zona = DarZonaAlarma(extension, dispositivo, dc);
					// The bed-sensor rule here matches the unknown-device branch: bit 4 of Extra
					// means absence, bit 8 means the bed button, and anything else raises no
					// alarm. A non-bed device always raises an alarm.
					if (origenUCR.EsSensorCama)
					{
						if ((origenUCR.Extra & 4) != 0)
						{
							texto = string.Format(global::Servicio_Telefonia.Properties.Resources.LineaVelbevel_AlarmaDe0En1, global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_AusenciaEnCama, pla_Zona.Nombre);
							textoCorto = string.Format("{1}.{0}", global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_AusenciaCama, AcortarNombre(pla_Zona.Nombre));
							mostrarAlarma = true;
						}
						else if ((origenUCR.Extra & 8) != 0)
						{
							texto = string.Format(global::Servicio_Telefonia.Properties.Resources.LineaVelbevel_AlarmaDe0En1, global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_BotonCama, DarHabitacion(extension, dc).Nombre);
							textoCorto = string.Format("{1}.{0}", global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_BotonCama, AcortarNombre(pla_Zona.Nombre));
							mostrarAlarma = true;
						}
						else
						{
							mostrarAlarma = false;
						}
					}
					else
					{
						mostrarAlarma = true;
					}
					// Bit 1 of the UCR flags asks for an extra incident on the device. The alarm
					// decision made above stands either way.
					if (((int)origenUCR.Flags & 1) == 0 || dispositivo == null)
					{
						break;
					}
					using (BDDataContext bd = new BDDataContext())
					{
						// The device code is written as four hex digits, so code 0x1A appears as
						// 001A.
						bd.REC_CrearNuevaIncidencia(new DateTime?(fecha), new int?(dispositivo.ID), new int?((int)REC_Recurso.EnumTipoRecurso.IncidenciaEnvioEvento), string.Concat(new string[]
						{
							global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_Extension,
							" ",
							extension,
							" ",
							global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_PruebaEventoUCR,
							" ",
							origenUCR.Codigo.ToString("X4")
						}));
						bd.SubmitChanges();
						break;
					}
				}
				// Records an incident against the terminal naming the extension. No alarm is
				// raised.
				case Origen.Parametrizaciones:
					using (BDDataContext bd = new BDDataContext())
					{
						bd.REC_CrearNuevaIncidencia(new DateTime?(fecha), new int?(this.DarIDTerminal(extension, dc)), new int?((int)REC_Recurso.EnumTipoRecurso.IncidenciaEnvioEvento), string.Concat(global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_Extension, " ", extension));
						bd.SubmitChanges();
					}
					break;
				// A known device gets an incident on itself, and the break inside the using
				// disposes the context and leaves the switch. Only an unknown device reaches the
				// second block, which records a presence incident against the terminal.
				case Origen.Evento_Paso_UCR:
				{
					OrigenUCR origenUCR = new OrigenUCR(datos);
					string nombreDispositivo;
					REC_Recurso dispositivo = DarDispositivoInalambrico(extension, origenUCR.Codigo, out nombreDispositivo, dc);
					if (dispositivo != null)
					{
						using (BDDataContext bd = new BDDataContext())
						{
							// The device code is written as six hex digits here, unlike the four
							// used for UCR alarms.
							bd.REC_CrearNuevaIncidencia(new DateTime?(fecha), new int?(dispositivo.ID), new int?((int)REC_Recurso.EnumTipoRecurso.IncidenciaEnvioEvento), string.Concat(new string[]
							{
								global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_Extension,
								" ",
								extension,
								" ",
								global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_DispositivoInalambrico,
								". ",
								global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_Codigo,
								": ",
								origenUCR.Codigo.ToString("X6")
							}));
							bd.SubmitChanges();
							break;
						}
					}
					using (BDDataContext bd = new BDDataContext())
					{
						bd.REC_CrearNuevaIncidencia(new DateTime?(fecha), new int?(this.DarIDTerminal(extension, dc)), new int?((int)REC_Recurso.EnumTipoRecurso.IncidenciaPresencia), string.Concat(new string[]
						{
							global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_DispositivoInalambrico,
							". ",
							global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_Codigo,
							": ",
							origenUCR.Codigo.ToString("X6"),
							".",
							global::Servicio_Telefonia.Properties.Resources.FServicio_Telefonia_Habitacion,
							" ",
							extension,
							".baja batería"
						}));
						bd.SubmitChanges();
						break;
					}
				}
				// Records an incident of the TcpIp incident type against the terminal. No alarm is
				// raised.
				case Origen.Evento_BajaCarga:
					using (BDDataContext bd = new BDDataContext())
					{
						bd.REC_CrearNuevaIncidencia(new DateTime?(fecha), new int?(this.DarIDTerminal(extension, dc)), new int?((int)REC_Recurso.EnumTipoRecurso.IncidenciaTcpIp), string.Concat(global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_Extension, " ", extension));
						bd.SubmitChanges();
					}
					break;
				// Records incidents only. For a bed sensor, the low two bits of Extra equal to 2
				// choose the restored text or type; for example, Extra = 6 gives 6 & 3 = 2. Other
				// values use the generic wireless-device text.
				case Origen.Evento_Problema_UCR:
				{
					OrigenUCR origenUCR = new OrigenUCR(datos);
					string nombreDispositivo;
					REC_Recurso dispositivo = DarDispositivoInalambrico(extension, origenUCR.Codigo, out nombreDispositivo, dc);
					if (dispositivo != null)
					{
						using (BDDataContext bd = new BDDataContext())
						{
							if (origenUCR.EsSensorCama)
							{
								if ((origenUCR.Extra & 3) == 2)
								{
									// For a known bed sensor with that pattern, a restored-sensor
									// incident is filed against the terminal, not the device.
									bd.REC_CrearNuevaIncidencia(new DateTime?(fecha), new int?(this.DarIDTerminal(extension, dc)), new int?((int)REC_Recurso.EnumTipoRecurso.IncidenciaSensorCamaRestaurado), string.Format("{1} {0}. {2} {3}", new object[]
									{
										origenUCR.Codigo,
										global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_SensorDeCama,
										global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_Extension,
										extension
									}));
									bd.SubmitChanges();
								}
								else
								{
									bd.REC_CrearNuevaIncidencia(new DateTime?(fecha), new int?(this.DarIDTerminal(extension, dc)), new int?((int)REC_Recurso.EnumTipoRecurso.IncidenciaPresencia), string.Format(global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_DispositivoInalambricoCodigo0EnLaHabitacion1Re_Etc, origenUCR.Codigo, extension));
									bd.SubmitChanges();
								}
							}
							else
							{
								// Only a known non-bed device files its incident against the
								// device itself, using the modules incident type. Every other path
								// here uses the terminal.
								bd.REC_CrearNuevaIncidencia(new DateTime?(fecha), new int?(dispositivo.ID), new int?((int)REC_Recurso.EnumTipoRecurso.IncidenciaModulos), string.Concat(new object[]
								{
									global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_Extension,
									" ",
									extension,
									" ",
									global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_DispositivoInalambrico,
									" ",
									origenUCR.Codigo
								}));
								bd.SubmitChanges();
							}
							break;
						}
					}
					// An unknown device always gets a presence incident against the terminal; only
					// the message text varies with the bed-sensor bits.
					using (BDDataContext bd = new BDDataContext())
					{
						if (origenUCR.EsSensorCama)
						{
							if ((origenUCR.Extra & 3) == 2)
							{
								bd.REC_CrearNuevaIncidencia(new DateTime?(fecha), new int?(this.DarIDTerminal(extension, dc)), new int?((int)REC_Recurso.EnumTipoRecurso.IncidenciaPresencia), string.Format(global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_SensorDeCamaCodigo0EnLaHabitacion1SensorDescon_Etc, origenUCR.Codigo, extension));
								bd.SubmitChanges();
							}
							else
							{
								bd.REC_CrearNuevaIncidencia(new DateTime?(fecha), new int?(this.DarIDTerminal(extension, dc)), new int?((int)REC_Recurso.EnumTipoRecurso.IncidenciaPresencia), string.Format(global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_DispositivoInalambricoCodigo0EnLaHabitacion1Re_Etc, origenUCR.Codigo, extension));
								bd.SubmitChanges();
							}
						}
						else
						{
							bd.REC_CrearNuevaIncidencia(new DateTime?(fecha), new int?(this.DarIDTerminal(extension, dc)), new int?((int)REC_Recurso.EnumTipoRecurso.IncidenciaPresencia), string.Format(global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_DispositivoInalambricoCodigo0EnLaHabitacion1Re_Etc, origenUCR.Codigo, extension));
							bd.SubmitChanges();
						}
						break;
					}
				}
				// No short text or zone is set, so the short text falls back to texto and the
				// alert zone comes from the terminal.
				case Origen.Evento_Alarma_Inactividad:
					origen.IDTipoRecurso = idTipoRecursoTerminal;
					origen.ID = this.DarIDTerminal(extension, dc);
					texto = string.Format(global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_AlarmaDeInactividadEn0, DarHabitacion(extension, dc).Nombre);
					mostrarAlarma = true;
					break;
				// Hands an acceptance to the service, tied to the alert currently linked to this
				// line, and queues it when nothing is pending. Terminals of the _NX0507 model skip
				// this entirely.
				case Origen.Evento_Aceptacion_Alarma:
					if (this._ModeloTerminal == ModeloTerminal._NX0507)
					{
						break;
					}
					this._ControlLineas.Servicio.EjecutarAceptar(new global::PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Aceptacion
					{
						FechaAceptacion = fecha,
						IDHabitacion = DarHabitacion(extension, dc).ID,
						IDTerminal = new int?(DarTerminal(extension, dc).ID),
						IDPersona = null,
						IDRecursoMedio = new int?(DarTerminal(extension, dc).ID),
						FechaRecepcion = DateTime.Now,
						IDAviso = this._IDAvisoAsociado,
						EncolarSiNoPendientes = true
					});
					break;
				// Records user activity as an attendance that can only count as activity. The
				// person is found by the tag code; if the lookup yields null, reading ID throws
				// and the outer catch handles it.
				case Origen.Evento_ActividadUsuario:
				{
					global::PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion atencion = new global::PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion();
					OrigenActividad origenActividad = new OrigenActividad(datos);
					atencion.FechaAtencion = fecha;
					atencion.IDHabitacion = DarHabitacion(extension, dc).ID;
					atencion.IDTerminal = new int?(DarTerminal(extension, dc).ID);
					atencion.IDPersona = new int?(DarPersonaPorTag(extension, origenActividad.Codigo, dc, true, ref this._Motivo).ID);
					atencion.IDRecursoMedio = atencion.IDTerminal;
					atencion.FechaRecepcion = DateTime.Now;
					atencion.EncolarSiNoPendientes = false;
					atencion.PuedeSerActividad = true;
					atencion.PuedeSerAtencion = false;
					// Only the Levantando and Acostado activities set AccionActividad. Any other
					// value leaves it unset.
					if (origenActividad.Actividad == TipoActividad.Levantando)
					{
						atencion.AccionActividad = global::PAComun.ServicioAlarmas.TipoAccionActividad.Levantarse;
					}
					else if (origenActividad.Actividad == TipoActividad.Acostado)
					{
						atencion.AccionActividad = global::PAComun.ServicioAlarmas.TipoAccionActividad.Acostarse;
					}
					atencion.IDAviso = this._IDAvisoAsociado;
					// Events that were not received live are flagged SinRango.
					atencion.SinRango = !esOnline;
					this._ControlLineas.Servicio.EjecutarAtencion(atencion);
					break;
				}
				// Help alarm from a card: a nonzero card code tries to attach the worker as the
				// alert reference. A failed lookup is ignored, so the alarm is still raised, only
				// without a reference.
				case Origen.Evento_Alarma_Ayuda:
				{
					OrigenTarjeta origenTarjeta = new OrigenTarjeta(datos);
					origen.IDTipoRecurso = idTipoRecursoTerminal;
					origen.ID = this.DarIDTerminal(extension, dc);
					if (origenTarjeta.Codigo != 0UL)
					{
						try
						{
							saaviso.Referencia = new SAActorAviso_Trabajador();
							saaviso.Referencia.ID = DarPersonaPorTag(extension, origenTarjeta.Codigo, dc, true, ref this._Motivo).ID;
						}
						catch
						{
						}
					}
					tipoSistema = SBA_TipoAlarma.EnumTipoSistema.PERSONACOMENTARIOS;
					texto = string.Format(global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_AlarmaDeAyudaEn0, DarHabitacion(extension, dc).Nombre);
					textoCorto = string.Format("{0}.{1}", AcortarNombre(DarHabitacion(extension, dc).Nombre), global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_Ayuda);
					mostrarAlarma = true;
					break;
				}
				// Builds a little-endian serial number from datos[1] to datos[4]. For example,
				// datos[1] = 0x01 and datos[2] = 0x02 with the rest zero gives 0x0201 = 513.
				// Because numeroSerie is an int, a top byte of 0x80 or more gives a negative
				// number in the text.
				case Origen.Evento_FalloPeriferico:
					using (BDDataContext bd = new BDDataContext())
					{
						int numeroSerie = 0;
						for (int i = 0; i < 4; i++)
						{
							numeroSerie |= datos[i + 1] << i * 8;
						}
						bd.REC_CrearNuevaIncidencia(new DateTime?(fecha), new int?(this.DarIDTerminal(extension, dc)), new int?((int)REC_Recurso.EnumTipoRecurso.IncidenciaModulos), string.Concat(new object[]
						{
							global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_Extension,
							" ",
							extension,
							" ",
							global::Servicio_Telefonia.Properties.Resources.ATControlLineas_Periferico,
							" ",
							datos[0],
							" ",
							global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_NSerie,
							" ",
							numeroSerie
						}));
						bd.SubmitChanges();
					}
					break;
				// In hospital mode, bits 4 and 5 of datos[7] decide the presence notification:
				// value 1 reports absence, anything else reports presence. For example, datos[7] =
				// 0x10 gives 1, so absence is reported. If the low three bits of datos[7] are
				// zero, processing stops there; otherwise, and always outside hospital mode, an
				// attendance follows.
				case Origen.Evento_Alarma_Presencia:
				{
					if (this._ModoHospital)
					{
						if ((datos[7] >> 4 & 3) == 1)
						{
							REC_Recurso terminal = DarTerminal(extension, dc);
							this._ControlLineas.Servicio.Servidor.EnviarEvento(this._ControlLineas.Servicio, new global::PAComun.ServicioAlarmas.NotificarPresencia
							{
								IDTrabajador = null,
								IDTerminal = terminal.ID,
								IDTipoTerminal = terminal.IDTipoRecurso,
								Extension = extension,
								Presencia = false,
								Tarjeta = ""
							});
						}
						else
						{
							REC_Recurso terminal = DarTerminal(extension, dc);
							this._ControlLineas.Servicio.Servidor.EnviarEvento(this._ControlLineas.Servicio, new global::PAComun.ServicioAlarmas.NotificarPresencia
							{
								IDTrabajador = null,
								IDTerminal = terminal.ID,
								IDTipoTerminal = terminal.IDTipoRecurso,
								Extension = extension,
								Presencia = true,
								Tarjeta = ""
							});
						}
						if ((datos[7] & 7) == 0)
						{
							break;
						}
					}
					global::PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion atencion = new global::PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion();
					atencion.FechaAtencion = fecha;
					atencion.IDHabitacion = DarHabitacion(extension, dc).ID;
					atencion.IDTerminal = new int?(DarTerminal(extension, dc).ID);
					atencion.IDPersona = null;
					atencion.PuedeSerAtencion = true;
					atencion.IDRecursoMedio = null;
					// When datos[2] is 1, the medium is a wired input. A datos[0] high nibble of
					// 0x10 means module 0 and needs a datos[1] high nibble of 0xE0; a high nibble
					// of 0x20 takes the module from the low nibble. Either way, the input is the
					// low three bits of datos[1] plus one, so 0xE3 gives input 4.
					if (datos[2] == 1)
					{
						if ((datos[0] & 240) == 16)
						{
							if ((datos[1] & 240) == 224)
							{
								int modulo = 0;
								int numero = datos[1] & 7;
								string nombre;
								// This lookup is not guarded, so a failure here reaches the outer
								// catch and no attendance is sent. The module-nibble branch below
								// swallows its failure instead.
								atencion.IDRecursoMedio = new int?(DarDispositivoCableado(extension, numero + 1, modulo, out nombre, dc, ref this._Motivo).ID);
							}
						}
						else if ((datos[0] & 240) == 32)
						{
							try
							{
								int modulo = datos[0] & 15;
								int numero = datos[1] & 7;
								string nombre;
								atencion.IDRecursoMedio = new int?(DarDispositivoCableado(extension, numero + 1, modulo, out nombre, dc, ref this._Motivo).ID);
							}
							catch
							{
							}
						}
					}
					else if (datos[0] == 254)
					{
						string nombre;
						REC_Recurso dispositivo = DarDispositivoInalambricoPorPosicion(extension, datos[1] - 8 + 1, out nombre, dc);
						if (dispositivo != null)
						{
							atencion.IDRecursoMedio = new int?(dispositivo.ID);
						}
						else
						{
							using (BDDataContext bd = new BDDataContext())
							{
								bd.REC_CrearNuevaIncidencia(new DateTime?(DateTime.Now), new int?(this.DarIDTerminal(extension, dc)), new int?((int)REC_Recurso.EnumTipoRecurso.IncidenciaPresencia), string.Format(global::Servicio_Telefonia.Properties.Resources.LineaVelbevel_UCR0EnLaHabitacion1, datos[2].ToString(), extension));
								bd.SubmitChanges();
							}
						}
					}
					else
					{
						string nombre;
						// Any other payload is read directly as input datos[1] plus 1 on module
						// datos[0]. A failed lookup reaches the outer catch.
						atencion.IDRecursoMedio = new int?(DarDispositivoCableado(extension, datos[1] + 1, datos[0], out nombre, dc, ref this._Motivo).ID);
					}
					// With no device identified, the terminal itself is reported as the medium of
					// the attendance.
					if (atencion.IDRecursoMedio == null)
					{
						atencion.IDRecursoMedio = atencion.IDTerminal;
					}
					atencion.AtenderTodo = true;
					atencion.FechaRecepcion = DateTime.Now;
					atencion.EncolarSiNoPendientes = false;
					atencion.PuedeSerActividad = false;
					atencion.IDAviso = this._IDAvisoAsociado;
					atencion.NoIdentifica = true;
					atencion.SinRango = !esOnline;
					atencion.EsPulsacionBotonVerde = true;
					this._ControlLineas.Servicio.EjecutarAtencion(atencion);
					// When a notification arrives after the terminal hung up, the end reason is
					// recorded and the line moves to FINALIZAR, with COLGAR as the follow-up
					// state.
					if (esNotificacion && (this._FlagsCausa & FlagsMotivoFinalizacion.Colgada_desde_terminal) != (FlagsMotivoFinalizacion)0)
					{
						this._Motivo = MotivoFinalizacion.ColgadoDesdeTerminal;
						this.CambiarEstado(LineaFenbenia.EstadoDescarga.FINALIZAR, 2, LineaFenbenia.EstadoDescarga.COLGAR);
					}
					break;
				}
				// Files an incident that has no resource, stamped with the current time, naming
				// the extension.
				case Origen.Evento_Pase_Pasillo_Autonomo:
					using (BDDataContext bd = new BDDataContext())
					{
						bd.REC_CrearNuevaIncidencia(new DateTime?(DateTime.Now), null, new int?((int)REC_Recurso.EnumTipoRecurso.IncidenciaAviso), "Extensión " + extension + " tiene el log lleno");
						bd.SubmitChanges();
					}
					break;
				// The person is taken only when the associated line is a LineaLlamar whose
				// destination extension resolves to a DECT with a linked person. Any exception
				// while building or sending the attendance is swallowed, so the event is dropped.
				case Origen.Evento_Boton_Husallasde:
				{
					try
					{
						this._ControlLineas.Servicio.EjecutarAtencion(new global::PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion
						{
							FechaAtencion = fecha,
							IDHabitacion = DarHabitacion(extension, dc).ID,
							IDTerminal = new int?(DarTerminal(extension, dc).ID),
							IDPersona = (this._LineaAsociada != null && this._LineaAsociada is LineaLlamar) ? ((ATControlLineas.DarDect(((LineaLlamar)this._LineaAsociada).ExtensionDestino, dc) != null && ATControlLineas.DarDect(((LineaLlamar)this._LineaAsociada).ExtensionDestino, dc).PAC_Persona != null) ? new int?(ATControlLineas.DarDect(((LineaLlamar)this._LineaAsociada).ExtensionDestino, dc).PAC_Persona.ID) : null) : null,
							IDRecursoMedio = new int?(DarTerminal(extension, dc).ID),
							FechaRecepcion = DateTime.Now,
							EncolarSiNoPendientes = false,
							PuedeSerActividad = false,
							PuedeSerAtencion = true,
							AtenderTodo = true,
							IDAviso = this._IDAvisoAsociado,
							SinRango = !esOnline
						});
						break;
					}
					catch
					{
						break;
					}
				}
				// Mobile alarm: the terminal is the origin, the text is medical, and the system
				// type is ALARMAPERSONAL.
				case Origen.Evento_Alarma_Mobile:
				{
					origen.IDTipoRecurso = idTipoRecursoTerminal;
					origen.ID = this.DarIDTerminal(extension, dc);
					pla_Zona = DarZonaAlarma(extension, null, dc);
					texto = string.Format(global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_AlarmaDeMedicoEn0, pla_Zona.Nombre);
					textoCorto = string.Format("{1}.{0}", global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_Medico, AcortarNombre(pla_Zona.Nombre));
					tipoSistema = SBA_TipoAlarma.EnumTipoSistema.ALARMAPERSONAL;
					mostrarAlarma = true;
					break;
				}
				// Only sets the flag on the line; nothing else happens for this event here.
				case Origen.FinProgramacion:
					this._EntrarEnModoCodificacionAlAcabar = true;
					break;
				// Bit 2 of datos[6] must be set, or the event is ignored. The phone number is read
				// little-endian from datos[0] to datos[3]: bytes 0x10, 0x27, 0, 0 give 10000.
				case Origen.Evento_Pase_Presencia_Mobile:
				{
					if ((datos[6] & 2) == 0)
					{
						break;
					}
					uint telefono = (uint)datos[0];
					telefono |= (uint)datos[1] << 8;
					telefono |= (uint)datos[2] << 16;
					telefono |= (uint)datos[3] << 24;
					ACC_Acceso acceso = new ACC_Acceso();
					acceso.Fecha = fecha;
					// A reader position of zero means the terminal itself read the pass. Any other
					// value selects an RFID reader by that position.
					if (datos[5] == 0)
					{
						acceso.IDRecurso = new int?(this.DarIDTerminal(extension, dc));
					}
					else
					{
						acceso.IDRecurso = new int?(DarLectorRFIDPorPos(dc, DarTerminal(extension, dc), datos[5]));
					}
					PAC_Persona persona = DarPersonaPorTelef(extension, telefono, dc, false, ref this._Motivo);
					// Only datos[7] = 1 counts as permitted. The state ID is 1 or 5 depending on
					// whether the person is known; otherwise 0, 2 and 3 map to states 2, 3 and 4,
					// and any other value leaves the state unset.
					bool accesoPermitido = datos[7] == 1;
					if (persona != null)
					{
						acceso.IDPersona = new int?(persona.ID);
					}
					acceso.Codigo = telefono.ToString();
					acceso.Permitido = accesoPermitido;
					if (accesoPermitido && persona != null)
					{
						acceso.IDTipoEstado = 1;
					}
					else if (accesoPermitido && persona == null)
					{
						acceso.IDTipoEstado = 5;
					}
					else if (datos[7] == 0)
					{
						acceso.IDTipoEstado = 2;
					}
					else if (datos[7] == 2)
					{
						acceso.IDTipoEstado = 3;
					}
					else if (datos[7] == 3)
					{
						acceso.IDTipoEstado = 4;
					}
					// Identification type 4 marks a phone-based pass, where the card path below
					// uses 1.
					acceso.IDTipoIdentificacion = 4;
					using (BDDataContext bd = new BDDataContext())
					{
						bd.ACC_Accesos.InsertOnSubmit(acceso);
						bd.SubmitChanges();
						break;
					}
				}
				// Bits of datos[6] choose the actions, and more than one can apply: mask 9 (or
				// datos[5] and datos[6] both zero) triggers presence and attendance, bit 2 writes
				// an access record, and bit 4 writes a clocking record.
				case Origen.Evento_Pase_Control:
				{
					OrigenTarjeta origenTarjeta = new OrigenTarjeta(datos);
					this.Log("T1 " + stopwatch.ElapsedMilliseconds, Array.Empty<object>());
					if ((datos[6] & 9) != 0 || (datos[5] == 0 && datos[6] == 0))
					{
						this.Log("T2 " + stopwatch.ElapsedMilliseconds, Array.Empty<object>());
						if (this._ModoHospital)
						{
							try
							{
								REC_Recurso terminal = DarTerminal(extension, dc);
								this._ControlLineas.Servicio.Servidor.EnviarEvento(this._ControlLineas.Servicio, new global::PAComun.ServicioAlarmas.NotificarPresencia
								{
									// The worker and the presence state (the high bit of datos[7])
									// go to the server as a presence notification. Failures are
									// swallowed, so the attendance below still runs.
									IDTrabajador = new int?(DarPersonaPorTag(extension, origenTarjeta.Codigo, dc, true, ref this._Motivo).ID),
									IDTerminal = terminal.ID,
									IDTipoTerminal = terminal.IDTipoRecurso,
									Extension = extension,
									Presencia = ((datos[7] & 128) == 128),
									Tarjeta = origenTarjeta.Codigo.ToString("X")
								});
							}
							catch
							{
							}
						}
						try
						{
							global::PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion atencion = new global::PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion();
							atencion.FechaAtencion = fecha;
							atencion.IDHabitacion = DarHabitacion(extension, dc).ID;
							atencion.IDTerminal = new int?(DarTerminal(extension, dc).ID);
							// Two specific card codes stand for the green and the blue button and
							// carry no person. Any other code must resolve to a person, or the
							// whole attendance is skipped by the catch.
							if (origenTarjeta.Codigo == 1099511627775UL)
							{
								atencion.IDPersona = null;
								atencion.EsPulsacionBotonVerde = true;
							}
							else if (origenTarjeta.Codigo == 1099511627774UL)
							{
								atencion.IDPersona = null;
								atencion.EsPulsacionBotonAzul = true;
							}
							else
							{
								atencion.IDPersona = new int?(DarPersonaPorTag(extension, origenTarjeta.Codigo, dc, true, ref this._Motivo).ID);
							}
							atencion.IDRecursoMedio = atencion.IDTerminal;
							atencion.FechaRecepcion = DateTime.Now;
							atencion.EncolarSiNoPendientes = false;
							// In hospital mode, a zero in the low three bits of datos[7] makes
							// this pure activity: rising if the high bit is set, lying down if
							// not. Any other value makes it pure attendance. Outside hospital mode
							// it can be either.
							if (this._ModoHospital)
							{
								int codigoAtencion = datos[7] & 7;
								bool levantarse = (datos[7] & 128) == 128;
								if (codigoAtencion == 0)
								{
									atencion.PuedeSerActividad = true;
									atencion.PuedeSerAtencion = false;
									if (levantarse)
									{
										atencion.AccionActividad = global::PAComun.ServicioAlarmas.TipoAccionActividad.Levantarse;
									}
									else
									{
										atencion.AccionActividad = global::PAComun.ServicioAlarmas.TipoAccionActividad.Acostarse;
									}
								}
								else
								{
									atencion.PuedeSerActividad = false;
									atencion.PuedeSerAtencion = true;
								}
							}
							else
							{
								atencion.PuedeSerActividad = true;
								atencion.PuedeSerAtencion = true;
							}
							atencion.AtenderTodo = true;
							atencion.IDAviso = this._IDAvisoAsociado;
							atencion.SinRango = !esOnline;
							this._ControlLineas.Servicio.EjecutarAtencion(atencion);
							if (esNotificacion && (this._FlagsCausa & FlagsMotivoFinalizacion.Colgada_desde_terminal) != (FlagsMotivoFinalizacion)0)
							{
								this._Motivo = MotivoFinalizacion.ColgadoDesdeTerminal;
								this.CambiarEstado(LineaFenbenia.EstadoDescarga.FINALIZAR, 2, LineaFenbenia.EstadoDescarga.COLGAR);
							}
						}
						catch
						{
						}
					}
					if ((datos[6] & 2) != 0)
					{
						this.Log("T3 " + stopwatch.ElapsedMilliseconds, Array.Empty<object>());
						ACC_Acceso acceso = new ACC_Acceso();
						acceso.Fecha = fecha;
						if (datos[5] == 0)
						{
							acceso.IDRecurso = new int?(this.DarIDTerminal(extension, dc));
						}
						else
						{
							acceso.IDRecurso = new int?(DarLectorRFIDPorPos(dc, DarTerminal(extension, dc), datos[5]));
						}
						this.Log("T4 " + stopwatch.ElapsedMilliseconds, Array.Empty<object>());
						// Here the person may be null: the access is still stored, but without a
						// person.
						PAC_Persona persona = DarPersonaPorTag(extension, origenTarjeta.Codigo, dc, false, ref this._Motivo);
						this.Log("T5 " + stopwatch.ElapsedMilliseconds, Array.Empty<object>());
						bool accesoPermitido = datos[7] == 1;
						if (persona != null)
						{
							acceso.IDPersona = new int?(persona.ID);
						}
						// The card code is padded to ten hex digits, so 0x1A is stored as
						// 000000001A.
						acceso.Codigo = origenTarjeta.Codigo.ToString("X10");
						acceso.Permitido = accesoPermitido;
						if (accesoPermitido && persona != null)
						{
							acceso.IDTipoEstado = 1;
						}
						else if (accesoPermitido && persona == null)
						{
							acceso.IDTipoEstado = 5;
						}
						else if (datos[7] == 0)
						{
							acceso.IDTipoEstado = 2;
						}
						else if (datos[7] == 2)
						{
							acceso.IDTipoEstado = 3;
						}
						else if (datos[7] == 3)
						{
							acceso.IDTipoEstado = 4;
						}
						// Identification type 1 marks a card pass, where the mobile path uses 4.
						acceso.IDTipoIdentificacion = 1;
						this.Log("T6 " + stopwatch.ElapsedMilliseconds, Array.Empty<object>());
						using (BDDataContext bd = new BDDataContext())
						{
							bd.ACC_Accesos.InsertOnSubmit(acceso);
							bd.SubmitChanges();
							this.Log("T7 " + stopwatch.ElapsedMilliseconds, Array.Empty<object>());
						}
					}
					if ((datos[6] & 4) == 0)
					{
						break;
					}
					using (BDDataContext bd = new BDDataContext())
					{
						// The person is looked up again for the clocking. The profile check and
						// the lookups use dc, while inserts go into bd, which is committed once
						// after either branch.
						PAC_Persona persona = DarPersonaPorTag(extension, origenTarjeta.Codigo, dc, true, ref this._Motivo);
						// Only a worker with a presence profile gets a clocking record. Otherwise
						// an incident says the user has no presence profile.
						if (dc.PREA_Perfil_Trabajadors.FirstOrDefault((PREA_Perfil_Trabajador x) => x.IDTrabajador == persona.ID) != null)
						{
							PREA_Fichaje pase = new PREA_Fichaje();
							pase.IDTrabajador = persona.ID;
							pase.Fecha = fecha;
							// When the terminal read the card, the incidence type comes from the
							// AccionPresencia setting in the terminal's own configuration, but
							// only for a TerminalPuestoCentral resource.
							if (datos[5] == 0)
							{
								pase.IDRecursoLector = new int?(this.DarIDTerminal(extension, dc));
								REC_Recurso recursoLector = dc.REC_Recursos.FirstOrDefault((REC_Recurso x) => x.ID == pase.IDRecursoLector);
								if (recursoLector != null && recursoLector.IDTipoRecurso == (int)REC_Recurso.EnumTipoRecurso.TerminalPuestoCentral)
								{
									Terminal terminalLector = ExtensionBD.LeerConfiguracion(recursoLector) as Terminal;
									if (terminalLector != null)
									{
										ConfiguracionTerminalFenbenia configuracionTerminalFenbenia = terminalLector.ConfiguracionTerminal as ConfiguracionTerminalFenbenia;
										if (configuracionTerminalFenbenia != null)
										{
											int? accionPresencia = configuracionTerminalFenbenia.AccionPresencia;
											if (accionPresencia != null)
											{
												accionPresencia = configuracionTerminalFenbenia.AccionPresencia;
												pase.IDTipoIncidencia = new int?(accionPresencia.Value);
											}
										}
									}
								}
							}
							else
							{
								// When a reader read the card, the configuration class depends on
								// the reader type: Fenbenia readers use Lector_RFID_Fenbenia, and
								// the two NX reader types share Lector_RFID_NX0125.
								pase.IDRecursoLector = new int?(DarLectorRFIDPorPos(dc, DarTerminal(extension, dc), datos[5]));
								REC_Recurso recursoLector = dc.REC_Recursos.FirstOrDefault((REC_Recurso x) => x.ID == pase.IDRecursoLector);
								if (recursoLector != null)
								{
									if (recursoLector.IDTipoRecurso == (int)REC_Recurso.EnumTipoRecurso.LectorPresenciaFenbenia)
									{
										Lector_RFID_Fenbenia lector_RFID_Fenbenia = ExtensionBD.LeerConfiguracion(recursoLector) as Lector_RFID_Fenbenia;
										if (lector_RFID_Fenbenia != null)
										{
											int? accionPresencia = lector_RFID_Fenbenia.AccionPresencia;
											if (accionPresencia != null)
											{
												accionPresencia = lector_RFID_Fenbenia.AccionPresencia;
												pase.IDTipoIncidencia = new int?(accionPresencia.Value);
											}
										}
									}
									else if (recursoLector.IDTipoRecurso == (int)REC_Recurso.EnumTipoRecurso.LectorPresenciaNex0125 || recursoLector.IDTipoRecurso == (int)REC_Recurso.EnumTipoRecurso.LectorPresenciaEmbebidoNex0505)
									{
										Lector_RFID_NX0125 lector_RFID_NX = ExtensionBD.LeerConfiguracion(recursoLector) as Lector_RFID_NX0125;
										if (lector_RFID_NX != null)
										{
											int? accionPresencia = lector_RFID_NX.AccionPresencia;
											if (accionPresencia != null)
											{
												accionPresencia = lector_RFID_NX.AccionPresencia;
												pase.IDTipoIncidencia = new int?(accionPresencia.Value);
											}
										}
									}
								}
							}
							// An incidence type is kept only if it exists in PREA_TipoIncidencias.
							// Otherwise the clocking is stored with no type.
							if (!pase.IDTipoIncidencia.HasValue || dc.PREA_TipoIncidencias.FirstOrDefault((PREA_TipoIncidencia x) => x.ID == pase.IDTipoIncidencia.Value) == null)
							{
								pase.IDTipoIncidencia = null;
							}
							bd.PREA_Fichajes.InsertOnSubmit(pase);
						}
						else
						{
							// Looks for a presence clocking-server resource whose configuration
							// has an AccionPresencia and the main-door location. The incident is
							// tied to it if found, or to no resource if not.
							REC_Recurso servidorFichaje = dc.REC_Recursos.Where((REC_Recurso x) => x.IDTipoRecurso == (int)REC_Recurso.EnumTipoRecurso.ServidorPresenciaFichaje && x.Configuracion != null).ToList<REC_Recurso>().FirstOrDefault((REC_Recurso x) => ((dynamic)ExtensionBD.LeerConfiguracion(x)).Referencia == ((dynamic)ExtensionBD.LeerConfiguracion(x)).Referencia && ((dynamic)ExtensionBD.LeerConfiguracion(x)).AccionPresencia != null && ((dynamic)ExtensionBD.LeerConfiguracion(x)).Localizacion == "PUERTA PRINCIPAL");
							bd.REC_CrearNuevaIncidencia(new DateTime?(fecha), (servidorFichaje != null) ? new int?(servidorFichaje.ID) : null, new int?((int)REC_Recurso.EnumTipoRecurso.IncidenciaFichaje), string.Format("Usuario: {0} {1} {2} Tarjeta {3} no tiene perfil de presencia", new object[]
							{
								persona.Nombre,
								persona.Apellido1,
								persona.Apellido2,
								origenTarjeta.Codigo.ToString("X10")
							}));
						}
						bd.SubmitChanges();
						break;
					}
				}
				// Temperature alarm: the origin is the terminal, and the texts use the room name
				// rather than the zone.
				case Origen.Evento_Alarma_Temperatura:
					origen.IDTipoRecurso = idTipoRecursoTerminal;
					origen.ID = this.DarIDTerminal(extension, dc);
					texto = string.Format(global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_AlarmaDeTemperaturaEn0, DarHabitacion(extension, dc).Nombre);
					textoCorto = string.Format("{0}.{1}", AcortarNombre(DarHabitacion(extension, dc).Nombre), global::Servicio_Telefonia.Properties.Resources.LineaFenbenia_Temperatura);
					mostrarAlarma = true;
					break;
				// Known event types that need no action here and leave every local at its default.
				case Origen.Evento_Alarma_TemperaturaAmbiente:
				case Origen.Evento_Pase_Presencia:
				case Origen.Evento_Pase_Presencia_Tarjeta:
				case Origen.Evento_Pase_Presencia_UCR:
				case Origen.Evento_Reinicio:
				case Origen.Evento_Estado:
					break;
				default:
					// Unknown types throw, so the catch below logs them and, for live events, ends
					// the exchange with an error.
					throw new Exception(string.Format("Tipo de alarma desconocido: {0}", ((int)tipoEvento).ToString()));
				}
			}
			catch (Exception ex)
			{
				// Only the message is logged. Records already committed by a case before the
				// failure stay committed.
				this.Log("Error {0}", new object[]
				{
					ex.Message
				});
				// Live non-notification exchanges report the error end reason to the terminal
				// before hanging up.
				if (esOnline && !esNotificacion)
				{
					this._Motivo = MotivoFinalizacion.Error;
					this.CambiarEstado(LineaFenbenia.EstadoDescarga.TXMOTIVOFIN, 2, LineaFenbenia.EstadoDescarga.COLGAR);
				}
			}
			this.Log("T8 " + stopwatch.ElapsedMilliseconds, Array.Empty<object>());
			if (string.IsNullOrEmpty(textoCorto))
			{
				textoCorto = texto;
			}
			// OmitirAlarmar cancels any alarm a case decided on, and the method then returns
			// false.
			if ((flags & FlagsEvento.OmitirAlarmar) != FlagsEvento.Nada)
			{
				mostrarAlarma = false;
			}
			if (this._ModeloTerminal == ModeloTerminal._NX0507)
			{
				mostrarAlarma = false;
			}
			if (mostrarAlarma)
			{
				// The three branches are tested in order: pending corridor addition, then addition
				// or notification, then backup. With none of these flags and no notification,
				// nothing is created, but the method still returns true.
				if ((flags & FlagsEvento.Adicion_Pasillo_Pendiente) != FlagsEvento.Nada)
				{
					REC_Recurso terminal = DarTerminal(extension, dc);
					saaviso.TipoAsignacion = SATipoAsignacionAviso.Todos;
					saaviso.IDTipoAviso = 3;
					saaviso.Origen = origen;
					// The zone comes from the case if it set one, otherwise from the terminal.
					// With neither, IDZona stays unset.
					if (pla_Zona != null)
					{
						saaviso.IDZona = new int?(pla_Zona.ID);
					}
					else if (terminal.PLA_Zona != null)
					{
						saaviso.IDZona = new int?(terminal.PLA_Zona.ID);
					}
					saaviso.FechaCreacion = fecha;
					saaviso.Texto = texto;
					saaviso.Destinos = DestinosAlarmas(dc);
					// With no resident or worker attached, the code tries to find a single client
					// in the zone or its child zones; an origin of actor type 3 uses its
					// resource's zone instead. Exactly one matching client becomes the reference,
					// while zero or several leave it empty.
					if (saaviso.Referencia == null)
					{
						int? zona = saaviso.IDZona;
						if (origen != null && origen.IDTipoActor == 3)
						{
							REC_Recurso recursoOrigen = dc.REC_Recursos.FirstOrDefault((REC_Recurso x) => x.ID == origen.ID);
							if (recursoOrigen != null)
							{
								zona = recursoOrigen.IDZona;
							}
						}
						if (zona != null)
						{
							List<VPLA_ClienteZona> clientesZona = dc.VPLA_ClienteZonas.Where((VPLA_ClienteZona x) => x.IDZona == zona || dc.PLA_LeerZonasHijas(zona).Count((PLA_LeerZonasHijasResult w) => w.IDZona == x.IDZona) != 0).ToList<VPLA_ClienteZona>();
							if (clientesZona.Count<VPLA_ClienteZona>() == 1)
							{
								saaviso.Referencia = new SAActorAviso_Cliente();
								saaviso.Referencia.ID = clientesZona.ElementAt(0).IDCliente;
							}
						}
					}
					// A notification passes no line and never opens audio. Live events pass this
					// line and the caller's abrirAudio choice.
					this._ControlLineas.Servicio.CrearAlarma(esNotificacion ? null : this, saaviso, esOnline, true, esNotificacion ? false : abrirAudio, textoCorto, new int?(terminal.ID), extension, tipoSistema, null, textoCorto);
					// After a live alarm, the line starts waiting for calls, bounded by
					// TiempoMaxRespuesta with COLGARNORESP as the next state, and ends the
					// transmission with the terminal.
					if (esOnline && !esNotificacion)
					{
						this._TiempoEsperandoLlamadas = DateTime.Now;
						this._LlamadaEnCurso = false;
						this.CambiarEstado(LineaFenbenia.EstadoDescarga.ESPERANDOLLAMADAS, this._ControlLineas.Servicio.MiConfiguracion.TiempoMaxRespuesta, LineaFenbenia.EstadoDescarga.COLGARNORESP);
						this._CommTerminal.FinalizarTransmision();
					}
				}
				else if ((flags & FlagsEvento.Adicion) != FlagsEvento.Nada || esNotificacion)
				{
					// This branch builds the alert the same way as the one above; it is reached by
					// the Adicion flag or by any notification.
					REC_Recurso terminal = DarTerminal(extension, dc);
					saaviso.TipoAsignacion = SATipoAsignacionAviso.Todos;
					saaviso.IDTipoAviso = 3;
					saaviso.Origen = origen;
					if (pla_Zona != null)
					{
						saaviso.IDZona = new int?(pla_Zona.ID);
					}
					else if (terminal.PLA_Zona != null)
					{
						saaviso.IDZona = new int?(terminal.PLA_Zona.ID);
					}
					saaviso.FechaCreacion = fecha;
					saaviso.Texto = texto;
					saaviso.Destinos = DestinosAlarmas(dc);
					if (saaviso.Referencia == null)
					{
						int? zona = saaviso.IDZona;
						if (origen != null && origen.IDTipoActor == 3)
						{
							REC_Recurso recursoOrigen = dc.REC_Recursos.FirstOrDefault((REC_Recurso x) => x.ID == origen.ID);
							if (recursoOrigen != null)
							{
								zona = recursoOrigen.IDZona;
							}
						}
						if (zona != null)
						{
							List<VPLA_ClienteZona> clientesZona = dc.VPLA_ClienteZonas.Where((VPLA_ClienteZona x) => x.IDZona == zona || dc.PLA_LeerZonasHijas(zona).Count((PLA_LeerZonasHijasResult w) => w.IDZona == x.IDZona) != 0).ToList<VPLA_ClienteZona>();
							if (clientesZona.Count<VPLA_ClienteZona>() == 1)
							{
								saaviso.Referencia = new SAActorAviso_Cliente();
								saaviso.Referencia.ID = clientesZona.ElementAt(0).IDCliente;
							}
						}
					}
					this._ControlLineas.Servicio.CrearAlarma(esNotificacion ? null : this, saaviso, esOnline, true, esNotificacion ? false : abrirAudio, textoCorto, new int?(terminal.ID), extension, tipoSistema, null, textoCorto);
					if (esOnline && !esNotificacion)
					{
						this._TiempoEsperandoLlamadas = DateTime.Now;
						this._LlamadaEnCurso = false;
						this.CambiarEstado(LineaFenbenia.EstadoDescarga.ESPERANDOLLAMADAS, this._ControlLineas.Servicio.MiConfiguracion.TiempoMaxRespuesta, LineaFenbenia.EstadoDescarga.COLGARNORESP);
						this._CommTerminal.FinalizarTransmision();
					}
				}
				else if ((flags & FlagsEvento.Adicion_Backup) != FlagsEvento.Nada)
				{
					// Backup events build the same alert, but creation depends on the event's age.
					REC_Recurso terminal = DarTerminal(extension, dc);
					saaviso.TipoAsignacion = SATipoAsignacionAviso.Todos;
					saaviso.IDTipoAviso = 3;
					saaviso.Origen = origen;
					if (pla_Zona != null)
					{
						saaviso.IDZona = new int?(pla_Zona.ID);
					}
					else if (terminal.PLA_Zona != null)
					{
						saaviso.IDZona = new int?(terminal.PLA_Zona.ID);
					}
					saaviso.FechaCreacion = fecha;
					saaviso.Texto = texto;
					saaviso.Destinos = DestinosAlarmas(dc);
					if (saaviso.Referencia == null)
					{
						int? zona = saaviso.IDZona;
						if (origen != null && origen.IDTipoActor == 3)
						{
							REC_Recurso recursoOrigen = dc.REC_Recursos.FirstOrDefault((REC_Recurso x) => x.ID == origen.ID);
							if (recursoOrigen != null)
							{
								zona = recursoOrigen.IDZona;
							}
						}
						if (zona != null)
						{
							List<VPLA_ClienteZona> clientesZona = dc.VPLA_ClienteZonas.Where((VPLA_ClienteZona x) => x.IDZona == zona || dc.PLA_LeerZonasHijas(zona).Count((PLA_LeerZonasHijasResult w) => w.IDZona == x.IDZona) != 0).ToList<VPLA_ClienteZona>();
							if (clientesZona.Count<VPLA_ClienteZona>() == 1)
							{
								saaviso.Referencia = new SAActorAviso_Cliente();
								saaviso.Referencia.ID = clientesZona.ElementAt(0).IDCliente;
							}
						}
					}
					// Events under ten minutes old go through CrearAlarmaGuid with no GUID; older
					// ones go through CrearAlarma as offline with no line. For example, an event
					// stamped twelve minutes ago is created offline.
					if ((DateTime.Now - fecha).TotalMinutes < 10.0)
					{
						Guid? guid = null;
						this._ControlLineas.Servicio.CrearAlarmaGuid(guid, saaviso, false, true, false, textoCorto, new int?(terminal.ID), extension, tipoSistema, textoCorto);
						if (esOnline && !esNotificacion)
						{
							this._TiempoEsperandoLlamadas = DateTime.Now;
							this._LlamadaEnCurso = false;
							this.CambiarEstado(LineaFenbenia.EstadoDescarga.ESPERANDOLLAMADAS, this._ControlLineas.Servicio.MiConfiguracion.TiempoMaxRespuesta, LineaFenbenia.EstadoDescarga.COLGARNORESP);
							this._CommTerminal.FinalizarTransmision();
						}
					}
					else
					{
						this._ControlLineas.Servicio.CrearAlarma(null, saaviso, false, true, false, textoCorto, new int?(terminal.ID), extension, tipoSistema, null, textoCorto);
					}
				}
				// This timing entry is written only when an alarm was attempted.
				this.Log("T9" + stopwatch.ElapsedMilliseconds, Array.Empty<object>());
			}
			// The caller receives the alarm decision after every suppression rule has been
			// applied.
			return mostrarAlarma;
		}
	}
}
