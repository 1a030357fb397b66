/*
 * Connects over TCP to every Norlador terminal configured in the database, reads their text
 * messages and turns them into alarms, attentions and incidences for the rest of the platform.
 * OnIniciar builds one TerminalNorlador per terminal resource and starts ThreadLectura. That
 * thread polls each terminal every 100 ms, drives its connect, read and ping cycle, and hands each
 * complete message to ProcesarMensajeNorlador. The message code picks the handler: CrearAlarma,
 * CrearAlarmaMonitor, an Atencion event or a stored card read. Window updates are marshalled to
 * the UI thread, and the 1-second timer event retries filling the table until the window is
 * available.
 */
using BD;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Servicio_IntegracionNorlador
{
	public class Servicio_IntegracionNorlador : PGNucleo.PGServicio
	{
		/// <summary>
		/// Interval between pings; ThreadLectura uses it to set _NextPing at start and again each
		/// time a ping round fires.
		/// </summary>
		private int _SegundosPing = 60;

		/// <summary>
		/// Shared between the reading thread, which mutates each entry's connection state, and the
		/// window, which reads it to show status; OnIniciar rebuilds it from scratch.
		/// </summary>
		internal List<TerminalNorlador> _Terminales = new List<TerminalNorlador>();

		/// <summary>
		/// Loop flag for ThreadLectura; OnIniciar clears it and OnFinalizar sets it to ask the
		/// thread to stop.
		/// </summary>
		private bool _Salir;

		private Thread _ThControl;

		private DateTime _NextPing;

		/// <summary>
		/// True once the window table has been filled, so OnProcesarEvento stops retrying on every
		/// 1-second tick.
		/// </summary>
		private bool _RellenarTabla;

		/// <summary>
		/// No configuration class, so the service has no editable settings of its own.
		/// </summary>
		protected override Type ClaseConfiguracion
		{
			get
			{
				return null;
			}
		}

		public override int IDServicio
		{
			get
			{
				return 22;
			}
		}

		public override string Nombre
		{
			get
			{
				return global::Servicio_IntegracionNorlador.Properties.Resources.ServicioIntegracionNorlador;
			}
		}

		public override string Descripcion
		{
			get
			{
				return global::Servicio_IntegracionNorlador.Properties.Resources.ServicioQueRecogeInformacionDeSistemasDeNorlador;
			}
		}

		public override Image Imagen
		{
			get
			{
				return PAComun.Properties.Resources.Servicio_IntegracionNorlador;
			}
		}

		/// <summary>
		/// Subscribes to the 1-minute and 1-second timers; only the 1-second one is acted upon, in
		/// OnProcesarEvento.
		/// </summary>
		public override List<Type> ClasesEventoRecepcion
		{
			get
			{
				return new List<Type>(new Type[]
				{
					typeof(Eventos.PGEvento_Timer1m),
					typeof(Eventos.PGEvento_Timer1s)
				});
			}
		}

		public override bool RequiereLicencia
		{
			get
			{
				return true;
			}
		}

		protected override Type ClaseVentana
		{
			get
			{
				return typeof(FServicio_IntegracionNorlador);
			}
		}

		/// <summary>
		/// Runs the window's status refresh on the UI thread through Invoke, which waits for the UI
		/// to finish before returning to the caller; any exception, such as one from a missing
		/// window, is logged instead of reaching the reading loop.
		/// </summary>
		private void OnCambioEstado(TerminalNorlador terminal)
		{
			try
			{
				((FServicio_IntegracionNorlador)base.Ventana).Invoke(new Action(() =>
				{
					((FServicio_IntegracionNorlador)base.Ventana).ActualizarEstado(terminal);
				}));
			}
			catch (Exception ex)
			{
				PGNucleo.PGLog.LogError("Excepcion en OnCambioEstado", ex);
			}
		}

		/// <summary>
		/// Applies each semicolon-separated pair from the Abreviaturas resource in order, so a list
		/// like A=B;C=D first replaces every A with B and then every C with D; later pairs see the
		/// output of earlier ones, and a pair without '=' throws.
		/// </summary>
		internal string AcortarNombre(string texto)
		{
			string[] abreviaturas = global::Servicio_IntegracionNorlador.Properties.Resources.Abreviaturas.Split(new char[] { ';' });
			foreach (string par in abreviaturas)
			{
				string[] partes = par.Split(new char[] { '=' });
				texto = texto.Replace(partes[0], partes[1]);
			}
			return texto;
		}

		/// <summary>
		/// Builds and sends an immediate alarm for a wired input, addressed only to the terminal
		/// that raised it. It requires the alarm resource to have a zone, because IDZona.Value
		/// throws otherwise. Its short description is the abbreviated zone name and the abbreviated
		/// input name joined by a dot.
		/// </summary>
		private void CrearAlarma(REC_Recurso recursoTerminal, REC_Recurso recursoalarma, string nombre)
		{
			using (BDDataContext dc = new BDDataContext())
			{
				PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos.CrearAlarma evAlarma = new PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos.CrearAlarma();
				evAlarma.Aviso = new PAComun.SistemaAvisos.SAAviso();
				evAlarma.Aviso.IDTipoAviso = 3;
				evAlarma.Aviso.Origen = PAComun.SistemaAvisos.SAActorAviso.De(PAComun.SistemaAvisos.SATipoActor.Zona, recursoalarma.ID);
				evAlarma.Aviso.IDZona = new int?(recursoalarma.IDZona.Value);
				evAlarma.Aviso.Programacion = new PAComun.Clases.Areas.SistemaAvisos.Clases.SAProgramacionAviso.SAProgramacionAviso_Inmediato();
				evAlarma.Aviso.TipoAsignacion = PAComun.SistemaAvisos.SATipoAsignacionAviso.CualquierRecurso;
				evAlarma.Aviso.Texto = string.Format(global::Servicio_IntegracionNorlador.Properties.Resources.AlarmaDe0En1, nombre, recursoalarma.PLA_Zona.Nombre);
				evAlarma.EjecutarAcciones = true;
				evAlarma.EsRedisparo = false;
				evAlarma.DescripcionAlarmaCorto = $"{AcortarNombre(recursoalarma.PLA_Zona.Nombre)}.{AcortarNombre(nombre)}";
				evAlarma.TipoAlarma = 1;
				evAlarma.Solo1Disparo = true;
				evAlarma.SinAudio = false;
				evAlarma.IDTerminalOrigen = recursoTerminal.ID;
				int? idZona = evAlarma.Aviso.IDZona;
				// When the origin actor type is 3, the zone used for the client lookup comes from
				// the resource whose ID matches the origin, replacing the one taken from the alarm
				// resource.
				if (evAlarma.Aviso.Origen != null && evAlarma.Aviso.Origen.IDTipoActor == 3)
				{
					REC_Recurso recursoOrigen = dc.REC_Recursos.FirstOrDefault((REC_Recurso x) => x.ID == evAlarma.Aviso.Origen.ID);
					if (recursoOrigen != null)
					{
						idZona = recursoOrigen.IDZona;
					}
				}
				if (idZona.HasValue)
				{
					// Gathers client links for the zone itself and for any of its child zones
					// returned by PLA_LeerZonasHijas.
					List<VPLA_ClienteZona> clientes = (from x in dc.VPLA_ClienteZonas
						where x.IDZona == idZona || dc.PLA_LeerZonasHijas(idZona).Where((PLA_LeerZonasHijasResult w) => w.IDZona == x.IDZona).Count() != 0
						select x).ToList();
					// The alarm references a client only when exactly one client matches; with
					// zero or several matches, Referencia stays unset.
					if (clientes.Count() == 1)
					{
						evAlarma.Aviso.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Cliente();
						evAlarma.Aviso.Referencia.ID = clientes.ElementAt(0).IDCliente;
					}
				}
				evAlarma.IDRecursosDestino = new List<int>();
				evAlarma.IDRecursosDestino.Add(recursoTerminal.ID);
				base.Servidor.EnviarEvento(this, evAlarma);
			}
		}

		/// <summary>
		/// Same flow as CrearAlarma, but for the disconnection of a call button cord: it uses alarm
		/// type 3, a fixed text in place of the input name, and a short description ending in
		/// ".DESC".
		/// </summary>
		private void CrearAlarmaMonitor(REC_Recurso recursoTerminal, REC_Recurso recursoalarma, string nombre)
		{
			using (BDDataContext dc = new BDDataContext())
			{
				PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos.CrearAlarma evAlarma = new PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos.CrearAlarma();
				evAlarma.Aviso = new PAComun.SistemaAvisos.SAAviso();
				evAlarma.Aviso.IDTipoAviso = 3;
				evAlarma.Aviso.Origen = PAComun.SistemaAvisos.SAActorAviso.De(PAComun.SistemaAvisos.SATipoActor.Zona, recursoalarma.ID);
				evAlarma.Aviso.IDZona = new int?(recursoalarma.IDZona.Value);
				evAlarma.Aviso.Programacion = new PAComun.Clases.Areas.SistemaAvisos.Clases.SAProgramacionAviso.SAProgramacionAviso_Inmediato();
				evAlarma.Aviso.TipoAsignacion = PAComun.SistemaAvisos.SATipoAsignacionAviso.CualquierRecurso;
				evAlarma.Aviso.Texto = string.Format(global::Servicio_IntegracionNorlador.Properties.Resources.AlarmaDe0En1, "Desconexión pera", recursoalarma.PLA_Zona.Nombre);
				evAlarma.EjecutarAcciones = true;
				evAlarma.EsRedisparo = false;
				evAlarma.DescripcionAlarmaCorto = $"{AcortarNombre(recursoalarma.PLA_Zona.Nombre)}.DESC";
				evAlarma.TipoAlarma = 3;
				evAlarma.Solo1Disparo = true;
				evAlarma.SinAudio = false;
				evAlarma.IDTerminalOrigen = recursoTerminal.ID;
				int? idZona = evAlarma.Aviso.IDZona;
				if (evAlarma.Aviso.Origen != null && evAlarma.Aviso.Origen.IDTipoActor == 3)
				{
					REC_Recurso recursoOrigen = dc.REC_Recursos.FirstOrDefault((REC_Recurso x) => x.ID == evAlarma.Aviso.Origen.ID);
					if (recursoOrigen != null)
					{
						idZona = recursoOrigen.IDZona;
					}
				}
				if (idZona.HasValue)
				{
					List<VPLA_ClienteZona> clientes = (from x in dc.VPLA_ClienteZonas
						where x.IDZona == idZona || dc.PLA_LeerZonasHijas(idZona).Where((PLA_LeerZonasHijasResult w) => w.IDZona == x.IDZona).Count() != 0
						select x).ToList();
					if (clientes.Count() == 1)
					{
						evAlarma.Aviso.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Cliente();
						evAlarma.Aviso.Referencia.ID = clientes.ElementAt(0).IDCliente;
					}
				}
				evAlarma.IDRecursosDestino = new List<int>();
				evAlarma.IDRecursosDestino.Add(recursoTerminal.ID);
				base.Servidor.EnviarEvento(this, evAlarma);
			}
		}

		/// <summary>
		/// Handles one complete message ending in its terminator byte. Only messages starting with
		/// "EV", or whose first character is 190 followed by 'V', and that are at least 7
		/// characters long are dispatched. The four characters at positions 3 to 6 form the code,
		/// so for "EV PPDA#" the code is "PPDA". Any other message, or an unknown code, is only
		/// logged.
		/// </summary>
		private void ProcesarMensajeNorlador(TerminalNorlador terminal, string mensaje)
		{
			Console.WriteLine(mensaje);
			// Substring(0, 2) throws on a one-character message; ThreadLectura catches and logs
			// that exception.
			if (mensaje.Substring(0, 2) == "EV" || (mensaje[0] == 190 && mensaje[1] == 'V'))
			{
				if (mensaje.Length >= 7)
				{
					string codigo = mensaje.Substring(3, 4).ToUpper();
					switch (codigo)
					{
					default:
					{
						PGNucleo.PGLog.LogInfo("Mensaje de norlador desconocido: " + mensaje);
						return;
					}
					// Alarm codes PPDA, PPIA, PTBA and ALRM differ only in the wired input
					// position they look up on module 0: 2, 1, 3 and 4 respectively.
					case "PPDA":
					{
						BDDataContext dc = new BDDataContext();
						REC_Recurso recursoTerminal = dc.REC_Recursos.FirstOrDefault((REC_Recurso x) => x.ID == terminal.ID);
						REC_Recurso recursoAlarma = DarDispositivoCableado(recursoTerminal, 2, 0, out var nombre, dc);
						if (recursoAlarma != null)
						{
							CrearAlarma(recursoTerminal, recursoAlarma, nombre);
						}
						else
						{
							// DarDispositivoCableado returns the terminal itself when no child
							// matches, so the main branch above is the one taken.
							CrearAlarma(recursoAlarma, recursoAlarma, global::Servicio_IntegracionNorlador.Properties.Resources.Desconocido + " " + mensaje.Substring(3, 4));
						}
						break;
					}
					case "PPIA":
					{
						BDDataContext dc = new BDDataContext();
						REC_Recurso recursoTerminal = dc.REC_Recursos.FirstOrDefault((REC_Recurso x) => x.ID == terminal.ID);
						REC_Recurso recursoAlarma = DarDispositivoCableado(recursoTerminal, 1, 0, out var nombre, dc);
						if (recursoAlarma != null)
						{
							CrearAlarma(recursoTerminal, recursoAlarma, nombre);
						}
						else
						{
							CrearAlarma(recursoAlarma, recursoAlarma, global::Servicio_IntegracionNorlador.Properties.Resources.Desconocido + " " + mensaje.Substring(3, 4));
						}
						break;
					}
					case "PTBA":
					{
						BDDataContext dc = new BDDataContext();
						REC_Recurso recursoTerminal = dc.REC_Recursos.FirstOrDefault((REC_Recurso x) => x.ID == terminal.ID);
						REC_Recurso recursoAlarma = DarDispositivoCableado(recursoTerminal, 3, 0, out var nombre, dc);
						if (recursoAlarma != null)
						{
							CrearAlarma(recursoTerminal, recursoAlarma, nombre);
						}
						else
						{
							CrearAlarma(recursoAlarma, recursoAlarma, global::Servicio_IntegracionNorlador.Properties.Resources.Desconocido + " " + mensaje.Substring(3, 4));
						}
						break;
					}
					case "ALRM":
					{
						BDDataContext dc = new BDDataContext();
						REC_Recurso recursoTerminal = dc.REC_Recursos.FirstOrDefault((REC_Recurso x) => x.ID == terminal.ID);
						REC_Recurso recursoAlarma = DarDispositivoCableado(recursoTerminal, 4, 0, out var nombre, dc);
						if (recursoAlarma != null)
						{
							CrearAlarma(recursoTerminal, recursoAlarma, nombre);
						}
						else
						{
							CrearAlarma(recursoAlarma, recursoAlarma, global::Servicio_IntegracionNorlador.Properties.Resources.Desconocido + " " + mensaje.Substring(3, 4));
						}
						break;
					}
					// A HABA message raises an alarm on the terminal itself, named with the Boton
					// resource text and not tied to any wired input.
					case "HABA":
					{
						using (BDDataContext dc = new BDDataContext())
						{
							REC_Recurso recursoTerminal = dc.REC_Recursos.FirstOrDefault((REC_Recurso x) => x.ID == terminal.ID);
							CrearAlarma(recursoTerminal, recursoTerminal, global::Servicio_IntegracionNorlador.Properties.Resources.Boton);
						}
						break;
					}
					// These codes are recognised but deliberately produce no action.
					case "CPRE":
					case "PAUT1":
					case "PAUT2":
					case "PAUT3":
					case "DAUX":
					case "CAUX":
					case "CPDT":
					case "CPIT":
						break;
					// PRES and CREM generate an attention for the terminal's room. It is credited
					// to the person whose card was read by the last IBUT, but only if that read is
					// at most 5 seconds old.
					case "PRES":
					case "CREM":
					{
						using (BDDataContext dc = new BDDataContext())
						{
							REC_Recurso recursoTerminal = dc.REC_Recursos.FirstOrDefault((REC_Recurso x) => x.ID == terminal.ID);
							PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion atencion = new PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion();
							atencion.FechaAtencion = DateTime.Now;
							atencion.IDHabitacion = recursoTerminal.PLA_Zona.ID;
							atencion.IDTerminal = terminal.ID;
							atencion.IDPersona = null;
							if (terminal.PasoTarjeta.HasValue && !string.IsNullOrEmpty(terminal.Tarjeta))
							{
								// Both sides of this subtraction use UTC, matching the timestamp
								// stored by the IBUT case.
								if ((DateTime.UtcNow - terminal.PasoTarjeta.Value).TotalSeconds <= 5.0)
								{
									// The card is matched by comparing the stored text with the
									// resource serial number (NSerie).
									REC_Recurso recursoTarjeta = dc.REC_Recursos.FirstOrDefault((REC_Recurso x) => x.NSerie == terminal.Tarjeta);
									if (recursoTarjeta != null)
									{
										if (recursoTarjeta.PAC_Persona != null)
										{
											atencion.IDPersona = recursoTarjeta.PAC_Persona.ID;
										}
										else
										{
											PGNucleo.PGLog.LogInfo("La tarjeta no tiene persona asignada");
										}
									}
									else
									{
										PGNucleo.PGLog.LogInfo("No se ha encontrado tarjeta");
									}
								}
								else
								{
									PGNucleo.PGLog.LogInfo("La ultima tarjeta paso hace mucho");
								}
							}
							else
							{
								PGNucleo.PGLog.LogInfo("No hay informacion de la ultima tarjeta pasada");
							}
							// The stored card is cleared whether or not it was used, so one card
							// read can credit at most one following attention or round.
							terminal.PasoTarjeta = null;
							terminal.Tarjeta = null;
							atencion.IDRecursoMedio = atencion.IDTerminal;
							atencion.FechaRecepcion = DateTime.Now;
							atencion.EncolarSiNoPendientes = false;
							atencion.PuedeSerActividad = false;
							atencion.PuedeSerAtencion = true;
							PAComun.ServicioAlarmas.GenerarAtencion eventoAtencion = new PAComun.ServicioAlarmas.GenerarAtencion();
							eventoAtencion.Atencion = atencion;
							base.Servidor.EnviarEvento(this, eventoAtencion);
						}
						break;
					}
					// A DPDT message raises a disconnection alarm for input 2 and also records an
					// incidence of type -20 naming the terminal. The incidence uses a second data
					// context that is submitted on its own.
					case "DPDT":
					{
						BDDataContext dc = new BDDataContext();
						REC_Recurso recursoTerminal = dc.REC_Recursos.FirstOrDefault((REC_Recurso x) => x.ID == terminal.ID);
						REC_Recurso recursoAlarma = DarDispositivoCableado(recursoTerminal, 2, 0, out var nombre, dc);
						if (recursoAlarma != null)
						{
							CrearAlarmaMonitor(recursoTerminal, recursoAlarma, nombre);
						}
						else
						{
							CrearAlarmaMonitor(recursoAlarma, recursoAlarma, global::Servicio_IntegracionNorlador.Properties.Resources.Desconocido + " " + mensaje.Substring(3, 4));
						}
						using (BDDataContext dcIncidencia = new BDDataContext())
						{
							REC_Recurso recursoIncidencia = dcIncidencia.REC_Recursos.FirstOrDefault((REC_Recurso x) => x.ID == terminal.ID);
							dcIncidencia.REC_CrearNuevaIncidencia(DateTime.Now, terminal.ID, -20, string.Format("Se ha desconectado la pera derecha del terminal {0}", recursoIncidencia.Nombre));
							dcIncidencia.SubmitChanges();
						}
						break;
					}
					// DPIT mirrors DPDT, using input 1 and the left-side message text.
					case "DPIT":
					{
						BDDataContext dc = new BDDataContext();
						REC_Recurso recursoTerminal = dc.REC_Recursos.FirstOrDefault((REC_Recurso x) => x.ID == terminal.ID);
						REC_Recurso recursoAlarma = DarDispositivoCableado(recursoTerminal, 1, 0, out var nombre, dc);
						if (recursoAlarma != null)
						{
							CrearAlarmaMonitor(recursoTerminal, recursoAlarma, nombre);
						}
						else
						{
							CrearAlarmaMonitor(recursoAlarma, recursoAlarma, global::Servicio_IntegracionNorlador.Properties.Resources.Desconocido + " " + mensaje.Substring(3, 4));
						}
						using (BDDataContext dcIncidencia = new BDDataContext())
						{
							REC_Recurso recursoIncidencia = dcIncidencia.REC_Recursos.FirstOrDefault((REC_Recurso x) => x.ID == terminal.ID);
							dcIncidencia.REC_CrearNuevaIncidencia(DateTime.Now, terminal.ID, -20, string.Format("Se ha desconectado la pera izquierda del terminal {0}", recursoIncidencia.Nombre));
							dcIncidencia.SubmitChanges();
						}
						break;
					}
					// IBUT stores the 10 characters just before the final terminator as the card
					// identifier. For a 20-character message, that is Substring(9, 10), covering
					// characters 9 to 18. It also timestamps the read in UTC for the 5-second
					// window.
					case "IBUT":
					{
						terminal.Tarjeta = mensaje.Substring(mensaje.Length - 11, 10);
						terminal.PasoTarjeta = DateTime.UtcNow;
						PGNucleo.PGLog.LogInfo("Mensaje iBUT a las " + terminal.PasoTarjeta.ToString() + " con " + terminal.Tarjeta);
						break;
					}
					// ROND builds the same attention as PRES and CREM, with the same card lookup
					// but without logging. It is flagged as a possible activity and not as an
					// attention.
					case "ROND":
					{
						using (BDDataContext dc = new BDDataContext())
						{
							REC_Recurso recursoTerminal = dc.REC_Recursos.FirstOrDefault((REC_Recurso x) => x.ID == terminal.ID);
							PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion atencion = new PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion();
							atencion.FechaAtencion = DateTime.Now;
							atencion.IDHabitacion = recursoTerminal.PLA_Zona.ID;
							atencion.IDTerminal = terminal.ID;
							atencion.IDPersona = null;
							if (terminal.PasoTarjeta.HasValue && !string.IsNullOrEmpty(terminal.Tarjeta))
							{
								if ((DateTime.UtcNow - terminal.PasoTarjeta.Value).TotalSeconds <= 5.0)
								{
									REC_Recurso recursoTarjeta = dc.REC_Recursos.FirstOrDefault((REC_Recurso x) => x.NSerie == terminal.Tarjeta);
									if (recursoTarjeta != null)
									{
										if (recursoTarjeta.PAC_Persona != null)
										{
											atencion.IDPersona = recursoTarjeta.PAC_Persona.ID;
										}
									}
								}
							}
							terminal.PasoTarjeta = null;
							terminal.Tarjeta = null;
							atencion.IDRecursoMedio = atencion.IDTerminal;
							atencion.FechaRecepcion = DateTime.Now;
							atencion.EncolarSiNoPendientes = false;
							atencion.PuedeSerActividad = true;
							atencion.PuedeSerAtencion = false;
							PAComun.ServicioAlarmas.GenerarAtencion eventoAtencion = new PAComun.ServicioAlarmas.GenerarAtencion();
							eventoAtencion.Atencion = atencion;
							base.Servidor.EnviarEvento(this, eventoAtencion);
						}
						break;
					}
					}
					return;
				}
			}
			PGNucleo.PGLog.LogInfo("Mensaje de norlador desconocido: " + mensaje);
		}

		/// <summary>
		/// Pings only connected terminals by writing a single zero byte. If the write fails, the
		/// connection is closed, the terminal is marked disconnected and the window is notified. An
		/// incidence of type -16 is also recorded, and the next pass of ThreadLectura then opens a
		/// new connection.
		/// </summary>
		private void EnviarPing(TerminalNorlador terminal)
		{
			if (terminal.Estado == TerminalNorlador._Estado.CONECTADO)
			{
				try
				{
					NetworkStream stream = terminal.Conexion.GetStream();
					byte[] ping = new byte[1];
					stream.Write(ping, 0, 1);
				}
				catch (Exception ex)
				{
					PGNucleo.PGLog.LogError("Error emitiendo un mensaje de PING. Se cierra la conexión", ex);
					if (terminal.Conexion != null)
					{
						terminal.Conexion.Close();
					}
					terminal.Conexion = null;
					terminal.Estado = TerminalNorlador._Estado.DESCONECTADO;
					OnCambioEstado(terminal);
					using (BDDataContext dc = new BDDataContext())
					{
						REC_Recurso recursoTerminal = dc.REC_Recursos.FirstOrDefault((REC_Recurso x) => x.ID == terminal.ID);
						dc.REC_CrearNuevaIncidencia(DateTime.Now, terminal.ID, -16, string.Format("Error al enviar PING al terminal: {0}", recursoTerminal.Nombre));
						dc.SubmitChanges();
					}
				}
			}
		}

		/// <summary>
		/// Runs until _Salir is set. Each pass decides once whether a ping round is due, so every
		/// terminal in that pass gets pinged together. It then advances each terminal one step: no
		/// connection opens one, a pending connect is polled, and a live connection is drained of
		/// available bytes.
		/// </summary>
		private void ThreadLectura()
		{
			_NextPing = DateTime.UtcNow.AddSeconds(_SegundosPing);
			bool tocaPing = false;
			while (!_Salir)
			{
				try
				{
					tocaPing = DateTime.UtcNow >= _NextPing;
					if (tocaPing)
					{
						_NextPing = DateTime.UtcNow.AddSeconds(_SegundosPing);
						PGNucleo.PGLog.LogInfo("Toca enviar un PING a las placas conectadas");
						PGNucleo.PGLog.LogInfo("El siguiente PING " + _NextPing.ToString("HH:mm:ss"));
					}
					foreach (TerminalNorlador terminal in _Terminales)
					{
						// Starts a non-blocking connect to the fixed port 10001 so one unreachable
						// terminal does not stall the others; the result is checked on later
						// passes.
						if (terminal.Conexion == null)
						{
							terminal.Conexion = new TcpClient();
							try
							{
								terminal.AsyncConnect = terminal.Conexion.BeginConnect(terminal.IP, 10001, null, this);
								terminal.Estado = TerminalNorlador._Estado.INTENTANDOCONECTAR;
								OnCambioEstado(terminal);
							}
							catch
							{
								if (terminal.Conexion != null)
								{
									terminal.Conexion.Close();
								}
								terminal.Conexion = null;
								terminal.AsyncConnect = null;
								terminal.Estado = TerminalNorlador._Estado.DESCONECTADO;
								OnCambioEstado(terminal);
							}
						}
						else if (terminal.AsyncConnect != null)
						{
							// EndConnect throws if the connect failed; the catch then drops the
							// client so the next pass retries from scratch.
							if (terminal.AsyncConnect.IsCompleted)
							{
								try
								{
									terminal.Conexion.EndConnect(terminal.AsyncConnect);
									terminal.Estado = TerminalNorlador._Estado.CONECTADO;
									// A fresh buffer on every connect keeps bytes from a previous
									// session out of the first message.
									terminal.Buffer = new StringBuilder();
								}
								catch
								{
									if (terminal.Conexion != null)
									{
										terminal.Conexion.Close();
									}
									terminal.Conexion = null;
									terminal.Estado = TerminalNorlador._Estado.DESCONECTADO;
								}
								terminal.AsyncConnect = null;
								OnCambioEstado(terminal);
							}
						}
						else if (terminal.Conexion.Connected)
						{
							try
							{
								NetworkStream stream = terminal.Conexion.GetStream();
								if (stream != null)
								{
									// Reads byte by byte while data is available and appends each
									// byte as a character. The byte value 35 closes a message,
									// which is then processed and the buffer restarted.
									while (stream.DataAvailable)
									{
										int dato = stream.ReadByte();
										terminal.Buffer.Append((char)dato);
										if (dato == 35)
										{
											try
											{
												// Processing errors are caught here, so one bad
												// message neither breaks the connection nor keeps
												// the buffer from being reset.
												ProcesarMensajeNorlador(terminal, terminal.Buffer.ToString());
											}
											catch (Exception ex)
											{
												PGNucleo.PGLog.LogError("Error procesando mensaje norlador: " + terminal.Buffer.ToString(), ex);
											}
											terminal.Buffer = new StringBuilder();
										}
									}
								}
							}
							catch (Exception ex)
							{
								PGNucleo.PGLog.LogError("Error leyendo datos de terminal", ex);
								if (terminal.Conexion != null)
								{
									terminal.Conexion.Close();
								}
								terminal.Conexion = null;
								terminal.Estado = TerminalNorlador._Estado.DESCONECTADO;
							}
						}
						if (tocaPing)
						{
							EnviarPing(terminal);
						}
					}
				}
				catch (Exception ex)
				{
					PGNucleo.PGLog.LogError("Excepcion en la hebra de lectura de Norlador", ex);
				}
				// This 100 ms pause sets the polling rate for connects, reads and the ping check.
				Thread.Sleep(100);
			}
		}

		/// <summary>
		/// Scans the terminal's child resources for a wired device whose configuration has the
		/// given position and module. It returns the device and, through nombre, the display name
		/// for generic wired resources or the resource type name otherwise. When nothing matches,
		/// it records an incidence of type -5 and returns the terminal itself, with a name built
		/// from Mod0Ent1, so callers never get null.
		/// </summary>
		internal REC_Recurso DarDispositivoCableado(REC_Recurso terminal, int numero, int modulo, out string nombre, BDDataContext dc)
		{
			foreach (REC_Recurso recurso in from x in dc.REC_Recursos
				where x.IDRecursoPadre == terminal.ID
				select x)
			{
				if ((PAComun.ExtensionBD.LeerConfiguracion(recurso) is PAComun.ConfiguracionRecursosXML.Dispositivo_Cableado dispositivo) && dispositivo.Posicion == numero && (int)dispositivo.Modulo == modulo)
				{
					nombre = null;
					if (recurso.IDTipoRecurso == PAComun.Enumerados.EnumRecursos.REC_CABLEADO && dispositivo is PAComun.ConfiguracionRecursosXML.Dispositivo_CableadoGenerico dispositivoGenerico)
					{
						nombre = dispositivoGenerico.NombreAMostrar;
						return recurso;
					}
					nombre = recurso.REC_TipoRecurso.Nombre;
					return recurso;
				}
			}
			using (BDDataContext bdIncidencia = new BDDataContext())
			{
				bdIncidencia.REC_CrearNuevaIncidencia(DateTime.Now, terminal.ID, -5, string.Format("No se ha encontrado el recurso cableado en la entrada {0} del módulo {1} en el automata {2}", numero, modulo, terminal.ID));
				bdIncidencia.SubmitChanges();
				nombre = string.Format(global::Servicio_IntegracionNorlador.Properties.Resources.Mod0Ent1, modulo, numero);
				return terminal;
			}
		}

		/// <summary>
		/// Rebuilds the terminal list from every resource of type -50, taking the IP and phone
		/// extension from its configuration. It tries to fill the window table, then starts the
		/// reading thread last, so the thread never sees a partly built list.
		/// </summary>
		protected override void OnIniciar()
		{
			_Terminales.Clear();
			using (BDDataContext dc = new BDDataContext())
			{
				foreach (REC_Recurso recurso in from x in dc.REC_Recursos
					where x.IDTipoRecurso == -50
					select x)
				{
					// Every type -50 resource must carry a Terminal_Norlador configuration that
					// is also a Dispositivo_Telefonico, or the cast throws and startup stops.
					PAComun.ConfiguracionRecursosXML.Terminal_Norlador configuracion = (PAComun.ConfiguracionRecursosXML.Terminal_Norlador)PAComun.ExtensionBD.LeerConfiguracion(recurso);
					TerminalNorlador terminalNorlador = new TerminalNorlador();
					terminalNorlador.IP = configuracion.IP;
					terminalNorlador.Extension = ((PAComun.ConfiguracionRecursosXML.Dispositivo_Telefonico)configuracion).Telefono;
					terminalNorlador.ID = recurso.ID;
					terminalNorlador.Estado = TerminalNorlador._Estado.DESCONECTADO;
					terminalNorlador.Buffer = new StringBuilder();
					_Terminales.Add(terminalNorlador);
				}
				try
				{
					// Without a window, the flag stays false and OnProcesarEvento retries on each
					// 1-second tick.
					if (base.Ventana == null)
					{
						_RellenarTabla = false;
						PGNucleo.PGLog.LogInfo("La ventana es null y no se rellena la tabla");
					}
					else
					{
						((FServicio_IntegracionNorlador)base.Ventana).Invoke(new Action(() =>
						{
							((FServicio_IntegracionNorlador)base.Ventana).RellenarTabla();
						}));
						_RellenarTabla = true;
					}
				}
				catch (Exception ex)
				{
					PGNucleo.PGLog.LogError("Error OnIniciar() ", ex);
				}
				_Salir = false;
				_ThControl = new Thread(ThreadLectura);
				_ThControl.Start();
			}
		}

		/// <summary>
		/// Asks the reading thread to stop and waits up to one second, which covers its 100 ms
		/// sleep, before aborting it.
		/// </summary>
		protected override void OnFinalizar()
		{
			if (_ThControl != null)
			{
				_Salir = true;
				if (!_ThControl.Join(1000))
				{
					_ThControl.Abort();
				}
			}
		}

		protected override void OnProcesarEvento(PGNucleo.PGEvento evento)
		{
			// Acts only on 1-second timer events and only until the table has been filled,
			// retrying the same window fill as OnIniciar.
			if (!(evento is Eventos.PGEvento_Timer1m) && evento is Eventos.PGEvento_Timer1s && !_RellenarTabla)
			{
				try
				{
					if (base.Ventana == null)
					{
						_RellenarTabla = false;
						PGNucleo.PGLog.LogInfo("La ventana es null y no se rellena la tabla");
					}
					else
					{
						((FServicio_IntegracionNorlador)base.Ventana).Invoke(new Action(() =>
						{
							((FServicio_IntegracionNorlador)base.Ventana).RellenarTabla();
						}));
						_RellenarTabla = true;
					}
				}
				catch (Exception ex)
				{
					PGNucleo.PGLog.LogError("Error OnIniciar() ", ex);
				}
			}
		}

		/// <summary>
		/// Per-terminal connection and message state, read and written by the reading thread.
		/// </summary>
		internal class TerminalNorlador
		{
			/// <summary>
			/// DESCONECTADO, INTENTANDOCONECTAR or CONECTADO. EnviarPing acts only in CONECTADO,
			/// and the window displays it.
			/// </summary>
			public _Estado Estado;

			public string IP;

			public string Extension;

			public int ID;

			/// <summary>
			/// Null means ThreadLectura will open a new connection on its next pass.
			/// </summary>
			public TcpClient Conexion;

			/// <summary>
			/// Non-null only while a BeginConnect is pending; it is cleared once the connect
			/// finishes, whether or not it succeeded.
			/// </summary>
			public IAsyncResult AsyncConnect;

			/// <summary>
			/// Collects characters until the terminator byte arrives; it is replaced after each
			/// message and on each new connection.
			/// </summary>
			public StringBuilder Buffer;

			/// <summary>
			/// Card identifier from the last IBUT message, consumed and cleared by PRES, CREM and
			/// ROND.
			/// </summary>
			public string Tarjeta;

			/// <summary>
			/// UTC time of the last IBUT, compared against the 5-second window.
			/// </summary>
			public DateTime? PasoTarjeta;

			public enum _Estado
			{
				DESCONECTADO = 0,
				INTENTANDOCONECTAR = 1,
				CONECTADO = 2
			}
		}
	}
}
