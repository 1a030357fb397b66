/*
 * Connects the platform's event bus with MEDIP bedside terminals, which all reach it over a single
 * TCP connection carrying UTF-16 XML messages framed between fixed start and end tokens. OnIniciar
 * loads the configured terminals from the database, opens the listener and starts
 * ThreadProcesoMEDIP. That thread accepts the one client, drains the outgoing queue and splits
 * incoming text into messages, routing each by IDCama to TerminalMEDIP_MensajeRecibido. That
 * handler answers queries from the database and turns terminal requests into bus events, while
 * OnProcesarEvento turns bus events back into terminal messages. Timers refresh the terminal list
 * every minute and ping and poll status every ten seconds; the terminal list is guarded by
 * lock(this) and the outgoing queue by its own lock.
 */
using PGNucleo;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using System.Linq;
using BD;
using System.Threading;
using System.Xml.Serialization;
using PAComun;
using PAComun.SistemaAvisos;
using PAComun.Clases.Areas.Servicios;
using PGNucleo.Clases;
using System.Security.AccessControl;
using System.Drawing;
using System.Security.Policy;
using System.Drawing.Imaging;
using System.Data.Linq;
using ServicioAlarmas = PAComun.ServicioAlarmas;
using ServicioTelefonia = PAComun.ServicioTelefonia;
using ServicioIntegracionDravavio = PAComun.ServicioIntegracionDravavio;

namespace Servicio_IntegracionDravavio
{
	public class Servicio_IntegracionDravavio : PGServicio, IServidorEnvio
	{
		/// <summary>
		/// One configured MEDIP terminal, keyed by its database resource ID and by the IDCama
		/// string that every wire message carries. It holds the reported state, the person logged
		/// on it and the IDs of any ends it is waiting for. It sends through ServidorEnvio, which
		/// ActualizarTablasBD sets to the owning service.
		/// </summary>
		public class Terminal_MEDIP
		{
			public enum TEstadoTerminal
			{
				DESCONOCIDO = 0,		//Estado inicial
				DISPONIBLE = 1,
				NO_DISPONIBLE = 2,
				CUARENTENA = 3,
				ERROR = 4               //No ha recibido estado o algún error externo
			}

			public int ID { get; set; }
			public string IDCama { get; set; }
			public string Extension { get; set; }

			/// <summary>
			/// Backing field of Estado; writing it directly skips the timestamps and the error
			/// notice that the property setter adds.
			/// </summary>
			public TEstadoTerminal _Estado;

			/// <summary>
			/// Every assignment counts as a fresh report, even of the same value. It restarts the
			/// 600-second error clock in Update10Segundos and schedules the next status query 300
			/// to 419 seconds ahead, the spread coming from the current millisecond modulo 120. For
			/// example, at millisecond 457 the remainder is 97, so the query falls 397 seconds
			/// later. Setting ERROR also asks the server to refresh its window.
			/// </summary>
			public TEstadoTerminal Estado
			{
				get
				{
					return _Estado;
				}
				set
				{
					_Estado = value;
					UltimoEstado = DateTime.Now;
					SiguientePeticionEstado = DateTime.Now.AddSeconds((double)(300 + (DateTime.Now.Millisecond % 120)));

					if(_Estado == TEstadoTerminal.ERROR)
					{
						ServidorEnvio.ErrorTerminal(this);
					}
				}
			}

			public string CodigoTarjetaInicioSesion { get; set; }
			public int? IDPersona { get; set; }
			public string Persona { get; set; }
			public string Recurso { get; set; }

			public int? IDZona { get; set; }
			public string Zona { get; set; }

			public TcpClient ClienteTCP { get; set; }

			/// <summary>
			/// Set when the terminal asks to end an alarm or a task; OnProcesarEvento clears them
			/// and replies once a finished event with the same ID arrives. A newer request
			/// overwrites an older one, so only the last is answered.
			/// </summary>
			public int? IDAlarmaEnEsperaDeFinalizacion { get; set; }
			public int? IDTareaEnEsperaDeFinalizacion { get; set; }

			public event Action<Terminal_MEDIP, Mensajes.MensajeTerminalMEDIP> MensajeRecibido;

			/// <summary>
			/// Time of the last Estado assignment, which Update10Segundos reads to detect silence.
			/// </summary>
			public DateTime UltimoEstado { get; set; }
			public DateTime SiguientePeticionEstado { get; set; }

			internal IServidorEnvio ServidorEnvio { get; set; }
			private bool _FinalizarLecturaDeDatos = false;

			/// <summary>
			/// Stamps this terminal's IDCama on the message, overwriting whatever it held, so the
			/// reply reaches the bed that the shared connection routes by. The message is then only
			/// queued, and it is dropped if no client is connected.
			/// </summary>
			public void EnviarMensaje(Mensajes.MensajeTerminalMEDIP mensaje)
			{
				mensaje.IDCama = IDCama;
				ServidorEnvio.EnviarMensaje(mensaje);
			}

			/// <summary>
			/// Called on every tenth one-second tick. Nothing happens while no TCP client is held,
			/// so a terminal cannot fall into ERROR without a link. With no state for more than 600
			/// seconds the terminal is marked ERROR, which itself resets both clocks. Before that,
			/// each time the scheduled moment passes, a status query for this bed alone is queued
			/// and the next one is set 300 to 419 seconds later.
			/// </summary>
			public void Update10Segundos()
			{
				if (ServidorEnvio.HayClienteConectado())
				{
					if ((DateTime.Now - UltimoEstado).TotalSeconds > 600)
					{
						Estado = TEstadoTerminal.ERROR;
					}
					else
					{
						if (DateTime.Now > SiguientePeticionEstado)
						{
							Mensajes.ConsultaEstadoTerminales mensaje = new Mensajes.ConsultaEstadoTerminales();
							mensaje.Terminal = new List<Mensajes.Terminal>();
							Mensajes.Terminal terminal = new Mensajes.Terminal();
							terminal.IDCama = IDCama;
							mensaje.Terminal.Add(terminal);
							EnviarMensaje(mensaje);

							SiguientePeticionEstado = DateTime.Now.AddSeconds((double)(300 + (DateTime.Now.Millisecond % 120)));
						}
					}
				}
			}
		}
		/// <summary>
		/// Outgoing messages, filled by any thread through EnviarMensaje and drained only by
		/// ThreadProcesoMEDIP; the queue object itself is the lock for both sides. Anything still
		/// queued when a client drops stays here and is written to the next client.
		/// </summary>
		Queue<Mensajes.MensajeTerminalMEDIP> _ColaMensajesEnviar = new Queue<Mensajes.MensajeTerminalMEDIP>();

		/// <summary>
		/// Returns a copy taken under lock(this), so callers may iterate, and may even trigger
		/// events that re-enter the service, while ActualizarTablasBD adds or removes entries. The
		/// list holds every MEDIP resource whose configuration could be read, whether or not it has
		/// reported any state.
		/// </summary>
		public List<Terminal_MEDIP> TerminalesConectados
		{
			get
			{
				List<Terminal_MEDIP> lista = null;
				lock (this)
				{
					lista = _TerminalesConectados.ToList();
				}

				return lista;
			}
		}

		/// <summary>
		/// Live terminal objects, read and changed under lock(this). Entries survive the minute
		/// refresh with their state and logged person kept, until their resource leaves the
		/// database.
		/// </summary>
		List<Terminal_MEDIP> _TerminalesConectados;
		/// <summary>
		/// The last MEDIP resources read and the alarm reasons in wire form, both replaced whole
		/// under lock(this) by ActualizarTablasBD.
		/// </summary>
		List<REC_Recurso> _BDTerminales;
		List<Mensajes.ListaMotivosAlarma.MotivoAlarma> _MotivosAlarma;

		/// <summary>
		/// True while a TCP client is accepted; only one client is held at a time, and all
		/// terminals share it.
		/// </summary>
		public bool ClienteConectado
		{
			get { return _Cliente != null; }
		}

		/// <summary>
		/// Every message on the wire is the serialized XML wrapped between these two tokens; the
		/// receive loop searches for them to split the stream.
		/// </summary>
		public const string Token_InicioMensaje = "<!--INICIO_MENSAJE_HT-->";
		public const string Token_FinMensaje= "<!--FIN_MENSAJE_HT-->";

		/// <summary>
		/// Values matched against database columns: the action type whose reasons are sent to
		/// terminals, and the resource types looked up when routing alarms, listing alarms and
		/// answering IP requests.
		/// </summary>
		private const int IDTipoAccion_MotivosAlarma = 5;
		private const int IDTipoRecurso_NX0015 = -44;
		private const int IDTipoRecurso_PuestoPCCliente = -27;

		TcpListener _TCPListener;
		Thread _ThreadListener;
		TcpClient _Cliente;
		bool _FinalizarEscuchaMensajes = false;

		public override int IDServicio
		{
			get => (int)PAComun.Clases.Areas.Servicios.SIdentificadoresServicios.Servicio_IntegracionConDravavio;
		}

		public override string Nombre
		{
			get => Properties.Resources.Servicio_IntegracionDravavio_ServicionDeIntegracionConDRAVAVIO;

		}

		public override string Descripcion
		{
			get => Properties.Resources.Servicio_IntegracionDravavio_GestionanLaComunicacionConLosTerminalesMEDIPDe_Etc;
		}

		public override Image Imagen => PAComun.Properties.Resources.Servicio_IntegracionDravavio;

		/// <summary>
		/// Bus event types the service subscribes to. Each one has a branch in OnProcesarEvento, so
		/// a type added here has no effect until a matching branch is added there.
		/// </summary>
		public override List<Type> ClasesEventoRecepcion
		{
			get
			{
				return new List<Type>() {
				typeof(Eventos.PGEvento_Timer1m),
				typeof(Eventos.PGEvento_Timer1s),
				typeof(SAEvento_CrearNuevoAviso), //Evento en el que sus efectos son visualizados por los teléfonos (Llamada entrante)
	            typeof(SAEvento_NuevaAccionPendiente),
				typeof(SAEvento_AccionRealizada),
				typeof(PAComun.Clases.Areas.SistemaAvisos.Eventos.SAEvento_DisparoAvisoFinalizado),

				typeof(ServicioTelefonia.ConversacionIniciada),
				typeof(ServicioTelefonia.ConversacionFinalizada),
				typeof(ServicioAlarmas.NotificarPresencia),
				typeof(ServicioTelefonia.NotificarAccionAlarmaTerminal)
				};
			}
		}

		public override bool RequiereLicencia => true;

		protected override Type ClaseVentana => typeof(FServicio_IntegracionDravavio);

		protected override Type ClaseConfiguracion => typeof(ServicioIntegracionDravavio.ConfiguracionServicioDravavio);

		public ServicioIntegracionDravavio.ConfiguracionServicioDravavio MiConfiguracion => Configuracion as ServicioIntegracionDravavio.ConfiguracionServicioDravavio;

		/// <summary>
		/// Exact, case-sensitive match on IDCama; returns the first match, or null when there is
		/// none. Runs under lock(this) like every access to the live list.
		/// </summary>
		private Terminal_MEDIP TerminalDeIDCama(string idCama)
		{
			lock (this)
			{
				return _TerminalesConectados.FirstOrDefault(t => t.IDCama == idCama);
			}
		}

		private Terminal_MEDIP TerminalDeID(int ID)
		{
			lock (this)
			{
				return _TerminalesConectados.FirstOrDefault(t => t.ID == ID);
			}
		}

		/// <summary>
		/// Moves a person onto a terminal, or logs the terminal out when idPersona is null, and
		/// publishes the matching login, logout and presence events. It returns false without any
		/// event in three cases: the terminal is no longer in the live list, the same person is
		/// already on it (null to null included), or a logout is asked of an empty terminal.
		/// Otherwise it returns true and the terminal's IDPersona holds the new value. Callers map
		/// the result onto the Resultado they send back.
		/// </summary>
		private bool CambiarPersonaAsignadaATerminal(Terminal_MEDIP terminal, int? idPersona, string codigoTarjeta)
		{
			if (!_TerminalesConectados.Contains(terminal))
			{
				return false;
			}

			if (idPersona == terminal.IDPersona)
			{
				//Es el mismo trabajador que estaba logado en el MEDIP. No aplicamos cambio
				return false;
			}

			//Si estaba asignado a otra persona se reinicia
			if (terminal.IDPersona != null)
			{
				{
					// The previous occupant is logged out first, with a logout event and then a
					// presence-false event; the presence event carries the card just presented,
					// not the occupant's own.
					ServicioIntegracionDravavio.TrabajadorDeslogadoEnTerminalMEDIP evLogin = new ServicioIntegracionDravavio.TrabajadorDeslogadoEnTerminalMEDIP();
					evLogin.IDPersona = terminal.IDPersona.Value;
					evLogin.IDTerminalMEDIP = terminal.ID;
					evLogin.IDZona = terminal.IDZona;
					Servidor.EnviarEvento(this, evLogin);

					var ev = new ServicioAlarmas.NotificarPresencia();
					ev.IDTerminal = terminal.ID;
					ev.IDTrabajador = terminal.IDPersona;
					ev.IDTipoTerminal = (int)PAComun.Clases.Areas.Servicios.SIdentificadoresRecursos.MEDIP_01;
					ev.IP = MiConfiguracion.IPSIPDravavio;
					ev.Tarjeta = codigoTarjeta;
					ev.Extension = terminal.IDCama;
					ev.Presencia = false;
					Servidor.EnviarEvento(this, ev);
				}
			}
			else
			{
				//No estaba logado un usuario en el terminal, si es para salir que no se haga nada
				if (idPersona == null)
				{
					return false;
				}
			}

			//Si la persona estaba logada en otro terminal dejamos ese terminal sin nadie logado
			if (idPersona != null)
			{
				// A person may be on only one terminal. The current terminal cannot match here,
				// because an equal IDPersona already returned above. Worked case: person 9 swipes
				// at terminal A, which holds person 7, while 9 is on terminal B. The events are
				// logout of 7 at A, logout of 9 at B, then login of 9 at A, each followed by its
				// presence event, and B ends with no one.
				foreach (var otroTerminal in TerminalesConectados)
				{
					if (otroTerminal.IDPersona == idPersona.Value)
					{
						{
							ServicioIntegracionDravavio.TrabajadorDeslogadoEnTerminalMEDIP evLogin = new ServicioIntegracionDravavio.TrabajadorDeslogadoEnTerminalMEDIP();
							evLogin.IDPersona = otroTerminal.IDPersona.Value;
							evLogin.IDTerminalMEDIP = otroTerminal.ID;
							evLogin.IDZona = otroTerminal.IDZona;
							Servidor.EnviarEvento(this, evLogin);

							var ev = new ServicioAlarmas.NotificarPresencia();
							ev.IDTerminal = otroTerminal.ID;
							ev.IDTrabajador = idPersona;
							ev.IDTipoTerminal = (int)PAComun.Clases.Areas.Servicios.SIdentificadoresRecursos.MEDIP_01;
							ev.IP = MiConfiguracion.IPSIPDravavio;
							ev.Tarjeta = codigoTarjeta;
							ev.Extension = otroTerminal.IDCama;
							ev.Presencia = false;
							Servidor.EnviarEvento(this, ev);
						}

						otroTerminal.IDPersona = null;
					}
				}
			}

			// For a login the display name is read from the database. A missing person row leaves
			// Persona null, but the login and presence-true events are still sent.
			if (idPersona != null)
			{
				using (BDDataContext bd = new BDDataContext())
				{
					string nombre = null;
					PAC_Persona persona = bd.PAC_Personas.FirstOrDefault(p => p.ID == idPersona);
					if (persona != null)
					{
						nombre = persona.NombreCompleto;
					}

					{
						//Se manda que ha cambiado el estado del terminal
						ServicioIntegracionDravavio.TrabajadorLogadoEnTerminalMEDIP evLogin = new ServicioIntegracionDravavio.TrabajadorLogadoEnTerminalMEDIP();
						evLogin.IDPersona = idPersona.Value;
						evLogin.IDTerminalMEDIP = terminal.ID;
						evLogin.IDZona = terminal.IDZona;
						terminal.Persona = nombre;
						Servidor.EnviarEvento(this, evLogin);

						var evPresencia = new ServicioAlarmas.NotificarPresencia();
						evPresencia.IDTerminal = terminal.ID;
						evPresencia.IDTrabajador = idPersona;
						evPresencia.IDTipoTerminal = (int)PAComun.Clases.Areas.Servicios.SIdentificadoresRecursos.MEDIP_01;
						evPresencia.IP = MiConfiguracion.IPSIPDravavio;
						evPresencia.Tarjeta = codigoTarjeta;
						evPresencia.Extension = terminal.IDCama;
						evPresencia.Presencia = true;
						Servidor.EnviarEvento(this, evPresencia);
					}
				}

			}
			else
			{
				terminal.Persona = null;
			}

			// The assignment comes last, after all the events, so the steps above still read the
			// previous IDPersona.
			terminal.IDPersona = idPersona;
			return true;
		}

		/// <summary>
		/// Order matters here. The live list must exist before ActualizarTablasBD fills it, and the
		/// listener must be started before the thread, whose loop polls Pending on it. The port
		/// comes from the service configuration, and the listener binds every local address.
		/// </summary>
		protected override void OnIniciar()
		{
			_TerminalesConectados = new List<Terminal_MEDIP>();
			ActualizarTablasBD();

			_TCPListener = new TcpListener(System.Net.IPAddress.Any, MiConfiguracion.Puerto);
			_TCPListener.Start();

			Ventana.ActualizarControles(this);

			_FinalizarEscuchaMensajes = false;
			_ThreadListener = new Thread(ThreadProcesoMEDIP);
			_ThreadListener.Start();
		}

		/// <summary>
		/// Raises the stop flag and gives the listener thread one second to leave its loop,
		/// aborting it otherwise. Only then are the client and the listener closed, so the thread
		/// is not using them while they close.
		/// </summary>
		protected override void OnFinalizar()
		{
			_FinalizarEscuchaMensajes = true;
			if (!_ThreadListener.Join(1000))
			{
				_ThreadListener.Abort();
			}

			if (_Cliente != null)
			{
				if (_Cliente.Connected)
				{
					NetworkStream netstream = _Cliente.GetStream();
					if (netstream != null)
					{
						netstream.Close();
					}
				}
				_Cliente.Close();
				_Cliente = null;
			}

			if (_TCPListener != null)
			{
				_TCPListener.Stop();
				_TCPListener = null;
			}
		}


		/// <summary>
		/// Runs at start and then every minute. It reads the MEDIP resources with their zone loaded
		/// eagerly, so zone names stay readable after the data context is disposed, and it reads
		/// the alarm reasons. Then, under lock(this), it adds a terminal for each new resource,
		/// refreshes the name and zone of existing ones and drops those whose resource is gone. The
		/// window is refreshed when the set changed.
		/// </summary>
		private void ActualizarTablasBD()
		{
			using (BDDataContext bd = new BDDataContext())
			{
				DataLoadOptions opts = new DataLoadOptions();
				opts.LoadWith<REC_Recurso>(r => r.PLA_Zona);
				bd.LoadOptions = opts;

				var bdTerminales = bd.REC_Recursos.Where(r => r.IDTipoRecurso == (int)SIdentificadoresRecursos.MEDIP_01).ToList();

				var motivosAlarma = bd.SBA_TipoMotivoAccions.Where(t => t.IDTipoAccion == IDTipoAccion_MotivosAlarma).ToList();

				List<Mensajes.ListaMotivosAlarma.MotivoAlarma> nuevosmotivosAlarma = new List<Mensajes.ListaMotivosAlarma.MotivoAlarma>();
				foreach (var bdMotivo in motivosAlarma)
				{
					Mensajes.ListaMotivosAlarma.MotivoAlarma motivo = new Mensajes.ListaMotivosAlarma.MotivoAlarma();
					// IDPadre is sent as text and is null for top-level reasons; Codigo stays
					// unset when the reason has no linked reason type.
					if (bdMotivo.SAT_TipoMotivoAccion != null)
					{
						motivo.Codigo = bdMotivo.SAT_TipoMotivoAccion.Codigo;
					}
					motivo.ID = bdMotivo.ID;
					if (bdMotivo.IDPadre != null)
					{
						motivo.IDPadre = bdMotivo.IDPadre.ToString();
					}
					else
					{
						motivo.IDPadre = null;
					}
					motivo.Texto = bdMotivo.Nombre;
					nuevosmotivosAlarma.Add(motivo);
				}

				bool hayNuevoCliente = false;
				lock (this)
				{
					_BDTerminales = bdTerminales;
					_MotivosAlarma = nuevosmotivosAlarma;

					// Resources whose configuration does not read as a TerminalMEDIP are skipped,
					// not stored, so they are tried again on the next minute. IDCama and Extension
					// are taken only here, when the terminal is first added.
					foreach (var r in _BDTerminales.Where(x => !_TerminalesConectados.Exists(y => y.ID == x.ID)))
					{
						Terminal_MEDIP terminal = new Terminal_MEDIP();
						var conf = PAComun.ExtensionBD.LeerConfiguracion(r) as PAComun.ConfiguracionRecursosXML.TerminalMEDIP;
						if (conf != null)
						{
							terminal.IDCama = conf.Identificador;
							terminal.Extension = conf.ExtensionSIP;
							terminal.ID = r.ID;
							terminal.Recurso = r.Nombre;
							terminal.IDZona = r.IDZona;
							if (r.PLA_Zona != null)
							{
								terminal.Zona = r.PLA_Zona.Nombre;
							}
							terminal.ServidorEnvio = this;

							_TerminalesConectados.Add(terminal);
							hayNuevoCliente = true;
						}
					}

					// Removals are collected first and applied after the loop, because a List
					// cannot be changed while it is being enumerated.
					List<Terminal_MEDIP> TerminalesBorrados = new List<Terminal_MEDIP>();
					foreach (var terminalMEDIP in _TerminalesConectados)
					{
						var recursoDispositivo = bdTerminales.FirstOrDefault(t => t.ID == terminalMEDIP.ID);
						if (recursoDispositivo == null)
						{
							TerminalesBorrados.Add(terminalMEDIP);
						}
						else
						{
							terminalMEDIP.Recurso = recursoDispositivo.Nombre;

							terminalMEDIP.IDZona = recursoDispositivo.IDZona;
							if (recursoDispositivo.PLA_Zona != null)
							{
								terminalMEDIP.Zona = recursoDispositivo.PLA_Zona.Nombre;
							}
						}
					}

					if (TerminalesBorrados.Count > 0)
					{
						hayNuevoCliente = true;
						foreach(var p in TerminalesBorrados)
						{
							_TerminalesConectados.Remove(p);
						}
					}
				}

				//Si hay un nuevo terminal conectado se actualiza la ventana de la advertencia
				if (hayNuevoCliente)
				{
					Ventana.ActualizarControles(this);
				}
			}
		}


		/// <summary>
		/// Re-reads terminals and alarm reasons from the database once a minute; the tick count
		/// passed in is not used.
		/// </summary>
		private void OnTimer1Minuto(ulong iteracion)
		{
			ActualizarTablasBD();
		}

		/// <summary>
		/// Receives the tick count after increment, so the first call gets 1. On every tenth tick
		/// (10, 20, ...) a Ping is queued and each terminal runs its status check. The loop uses
		/// the snapshot, so a terminal added meanwhile waits for the next round.
		/// </summary>
		private void OnTimer1Segundo(ulong iteracion)
		{
			if ((iteracion % 10) == 0)
			{
				EnviarMensaje(new Mensajes.Ping());

				foreach (var terminal in TerminalesConectados)
				{
					terminal.Update10Segundos();
				}
			}
		}

		/// <summary>
		/// Count of one-second ticks, incremented before each OnTimer1Segundo call.
		/// </summary>
		private ulong _Tics;

		/// <summary>Timers, and the bus events that the terminals show.</summary>
		protected override void OnProcesarEvento(PGEvento evento)
		{
			// Each event takes at most one branch. The guard conditions are part of each pattern,
			// so an event that fails them falls through to the next type test and ends up
			// unhandled.
			if (evento is Eventos.PGEvento_Timer1m)
				OnTimer1Minuto(_Tics);
			else if (evento is Eventos.PGEvento_Timer1s)
				OnTimer1Segundo(++_Tics);
			else if (evento is SAEvento_CrearNuevoAviso nuevo && nuevo.Aviso?.IDAviso != null && nuevo.Aviso.Origen != null)
			{
				// The alarm that a terminal asked for (GenerarAlarma) has been created
				var t = TerminalDeID(nuevo.Aviso.Origen.ID);
				// Only alarms whose origin is a MEDIP actor with a terminal ID known here get the
				// NuevaAlarmaOK reply. The ID lookup together with the actor-type check keeps out
				// other origins that share the numeric ID.
				if (t != null && nuevo.Aviso.Origen.IDTipoActor == (int)SATipoActor.MEDIP)
					t.EnviarMensaje(new Mensajes.NuevaAlarmaOK { IDAlarma = nuevo.Aviso.IDAviso.Value });
			}
			else if (evento is SAEvento_NuevaAccionPendiente pendiente && pendiente.Aviso?.IDAviso != null && pendiente.Aviso.IDTipoAviso == (int)SAT_TipoAviso.TiposAviso.Alarma)
			{
				// A live alarm in the room of a terminal
				foreach (var t in TerminalesConectados.Where(x => x.IDZona != null && x.IDZona == pendiente.Aviso.IDZona))
					t.EnviarMensaje(new Mensajes.NuevaAlarmaHabitacion { IDAlarma = pendiente.Aviso.IDAviso.Value, Fecha = pendiente.Aviso.FechaCreacion, Texto = pendiente.Aviso.Texto,
						Zona = t.Zona, IDPaciente = pendiente.Aviso.Referencia?.ID.ToString(), Dispositivo = t.Recurso });
			}
			else if (evento is SAEvento_AccionRealizada realizada && realizada.Aviso?.IDAviso != null && realizada.Aviso.IDTipoAviso == (int)SAT_TipoAviso.TiposAviso.Alarma)
			{
				// Every terminal whose zone equals the alarm's zone exactly hears of the
				// acceptance. Terminals with no zone are never chosen, as in the pending-alarm
				// branch above.
				foreach (var t in TerminalesConectados.Where(x => x.IDZona != null && x.IDZona == realizada.Aviso.IDZona))
					t.EnviarMensaje(new Mensajes.AlarmaAceptada { IDAlarma = realizada.Aviso.IDAviso.Value });
			}
			else if (evento is PAComun.Clases.Areas.SistemaAvisos.Eventos.SAEvento_DisparoAvisoFinalizado fin)
			{
				// The end that a terminal asked for (FinalizarAlarma, FinalizarTarea) is done
				foreach (var t in TerminalesConectados)
				{
					// The pending alarm is matched on the alarm ID and the pending task on the
					// trigger ID. Each is cleared before the reply is sent, so one finished event
					// answers a request only once.
					if (t.IDAlarmaEnEsperaDeFinalizacion != null && t.IDAlarmaEnEsperaDeFinalizacion == fin.IDAviso)
					{
						t.IDAlarmaEnEsperaDeFinalizacion = null;
						t.EnviarMensaje(new Mensajes.AlarmaFinalizada { IDAlarma = fin.IDAviso });
					}
					if (t.IDTareaEnEsperaDeFinalizacion != null && t.IDTareaEnEsperaDeFinalizacion == fin.IDDisparoAviso)
					{
						t.IDTareaEnEsperaDeFinalizacion = null;
						t.EnviarMensaje(new Mensajes.TareaFinalizada { IDTarea = fin.IDDisparoAviso });
					}
				}
			}
			else if (evento is ServicioTelefonia.ConversacionIniciada inicio)
				TerminalDeID(inicio.IDTerminal ?? 0)?.EnviarMensaje(new Mensajes.InicioConversacion { IDAlarma = inicio.IDAviso ?? 0 });
			else if (evento is ServicioTelefonia.ConversacionFinalizada final)
				TerminalDeID(final.IDTerminal ?? 0)?.EnviarMensaje(new Mensajes.FinConversacion { IDAlarma = final.IDAviso ?? 0 });
			else if (evento is ServicioAlarmas.NotificarPresencia presencia && presencia.IDTrabajador != null && TerminalDeID(presencia.IDTerminal) == null)
			{
				// Staff presence in a room: its MEDIP terminals show it
				using (BDDataContext bd = new BDDataContext())
				{
					// This branch skips presence events whose terminal is itself a MEDIP terminal,
					// including those this service sends, so they are not echoed back. The zone is
					// that of the reporting resource; if the resource is not found, idZona is null
					// and no terminal matches, since terminals without a zone are excluded.
					int? idZona = bd.REC_Recursos.FirstOrDefault(r => r.ID == presencia.IDTerminal)?.IDZona;
					string nombre = bd.PAC_Personas.FirstOrDefault(p => p.ID == presencia.IDTrabajador)?.NombreCompleto;
					foreach (var t in TerminalesConectados.Where(x => x.IDZona != null && x.IDZona == idZona))
						t.EnviarMensaje(new Mensajes.NotificarPresenciaPersonal { Estado = presencia.Presencia ? 1 : 0, Nombre = nombre, IDPersonal = presencia.IDTrabajador.Value });
				}
			}
			else if (evento is ServicioTelefonia.NotificarAccionAlarmaTerminal accion && int.TryParse(accion.Param, out int idAlarma))
			{
				// Param must parse as an integer alarm ID, or the branch is not taken. ACEPTAR
				// maps to AlarmaAceptada and FinAlarmaTerminal maps to AlarmaFinalizada; other
				// actions send nothing.
				var t = TerminalDeID(accion.IDTerminal);
				if (t != null && accion.Accion == ServicioTelefonia.NotificarAccionAlarmaTerminal.TipoAccion.ACEPTAR)
					t.EnviarMensaje(new Mensajes.AlarmaAceptada { IDAlarma = idAlarma });
				else if (t != null && accion.Accion == ServicioTelefonia.NotificarAccionAlarmaTerminal.TipoAccion.FinAlarmaTerminal)
					t.EnviarMensaje(new Mensajes.AlarmaFinalizada { IDAlarma = idAlarma });
			}
		}
		/// <summary>
		/// Marks every terminal DESCONOCIDO after the client is lost. Through the Estado setter
		/// this also restarts their error clocks and pushes their next status query 300 to 419
		/// seconds ahead.
		/// </summary>
		void ClienteDesconectado()
		{
			//Ponemos todos los MEDIPS desconocidos
			foreach (var terminal in TerminalesConectados)
			{
				terminal.Estado = Terminal_MEDIP.TEstadoTerminal.DESCONOCIDO;
			}
			Ventana.ActualizarControles(this);
		}

		/// <summary>
		/// Queues under the queue lock, and only while a client is held; a message sent with no
		/// client is dropped, not kept for later. Any thread may call this, and ThreadProcesoMEDIP
		/// does the writing.
		/// </summary>
		public void EnviarMensaje(Mensajes.MensajeTerminalMEDIP mensaje)
		{
			lock(_ColaMensajesEnviar)
			{
				if(_Cliente != null)
				{
					_ColaMensajesEnviar.Enqueue(mensaje);
				}
			}
		}

		/// <summary>
		/// Invoke runs the log insert on the window's UI thread and blocks the caller, here the
		/// listener thread, until it is done. The window must be an FServicio_IntegracionDravavio
		/// control with a created handle.
		/// </summary>
		public void EscribirMensajeLog(string origen, string destino, string mensaje)
		{
			((Control)this.Ventana).Invoke(new System.Action(() =>
			{
				(this.Ventana as FServicio_IntegracionDravavio).InsertarMensajeLog(origen, destino, mensaje);
			}));
		}

		public bool HayClienteConectado()
		{
			return this._Cliente != null;
		}

		/// <summary>
		/// Called by a terminal's Estado setter when it turns ERROR; it only refreshes the window.
		/// </summary>
		public void ErrorTerminal(Terminal_MEDIP terminal)
		{
			Ventana.ActualizarControles(this);
		}

		/// <summary>
		/// Listener loop, the only place that accepts, writes and reads. On each pass it accepts a
		/// pending connection if there is one, writes every queued message, then reads once if data
		/// is waiting, sleeping 100 ms when idle. strMessage carries a partial frame from one read
		/// to the next.
		/// </summary>
		private void ThreadProcesoMEDIP()
		{
			String strMessage = "";

			while (!_FinalizarEscuchaMensajes)
			{
				//Solo aceptamos un cliente por cada conexión
				if (_TCPListener.Pending())
				{
					// A new connection always replaces the current one: before accepting, the old
					// client is closed and every terminal is set to DESCONOCIDO.
					if (this._Cliente != null)
					{
						if (_Cliente.Connected)
						{
							NetworkStream netstream = _Cliente.GetStream();
							if (netstream != null)
							{
								netstream.Close();
							}
						}
						_Cliente.Close();
						_Cliente = null;
						ClienteDesconectado();
					}

					_Cliente = _TCPListener.AcceptTcpClient();

					//Buscamos el estado del terminal
					{
						// The new client is asked at once for the state of every bed, using the
						// IDCama value ALL; the reply branch below treats ALL the same way.
						Mensajes.ConsultaEstadoTerminales mensaje = new Mensajes.ConsultaEstadoTerminales();
						Mensajes.Terminal t = new Mensajes.Terminal();
						t.IDCama = "ALL";
						mensaje.Terminal = new List<Mensajes.Terminal>();
						mensaje.Terminal.Add(t);

						EnviarMensaje(mensaje);

						Ventana.ActualizarControles(this);
					}
				}

				if (_Cliente != null)
				{
					NetworkStream stream = _Cliente.GetStream();

					int BufferSize = 1024;
					Byte[] buffer = new Byte[BufferSize];

					bool clienteDesconectado = false;

					// The queue lock is held for the whole drain, so senders on other threads wait
					// while the writes run. A write failure stops the drain and closes the client
					// below; the message that failed is already dequeued and is lost.
					lock (_ColaMensajesEnviar)
					{
						if (_Cliente != null)
						{
							while (_ColaMensajesEnviar.Count > 0)
							{
								Mensajes.MensajeTerminalMEDIP ev = _ColaMensajesEnviar.Dequeue();

								// Pings are kept out of the window log; every other message is
								// logged with its bed, or ??? when it has none.
								if (!(ev is Mensajes.Ping))
								{
									if (string.IsNullOrEmpty(ev.IDCama))
									{
										EscribirMensajeLog("Servidor", "???", ev.Serializar());
									}
									else
									{
										EscribirMensajeLog("Servidor", ev.IDCama, ev.Serializar());
									}
								}

								string enviado = Token_InicioMensaje + ev.Serializar() + Token_FinMensaje;

								// Encoding.Unicode is UTF-16 little-endian, two bytes per
								// character; the reader below decodes with the same encoding.
								Byte[] btmp = Encoding.Unicode.GetBytes(enviado);

								try
								{
									Console.WriteLine("Enviado: " + enviado);
									stream.Write(btmp, 0, btmp.Length);
									stream.Flush();
								}
								catch
								{
									clienteDesconectado = true;
									break;
								}
							}
						}
					}

					if (clienteDesconectado)
					{
						if (_Cliente.Connected)
						{
							NetworkStream netstream = _Cliente.GetStream();
							if (netstream != null)
							{
								netstream.Close();
							}
						}
						_Cliente.Close();
						_Cliente = null;
						ClienteDesconectado();
					}
					else
					{
						// With nothing to read, the thread sleeps 100 ms, which sets the idle
						// latency for both sending and receiving.
						if (!stream.CanRead || !stream.DataAvailable)
						{
							Thread.Sleep(100);
						}
						else
						{
							int bytesRecibidos = 0;
							try
							{
								// Reads at most 1024 bytes. A read of zero bytes is treated as
								// nothing new rather than as a closed connection, and an exception
								// closes the client just as a write failure does.
								bytesRecibidos = stream.Read(buffer, 0, buffer.Length);
								if (bytesRecibidos == 0)
								{
									Thread.Sleep(100);
									continue;
								}
							}
							catch
							{
								if (_Cliente.Connected)
								{
									NetworkStream netstream = _Cliente.GetStream();
									if (netstream != null)
									{
										netstream.Close();
									}
								}
								_Cliente.Close();
								_Cliente = null;

								ClienteDesconectado();

								continue;
							}
							
							//Leemos cada uno de los mensajes recibidos
							strMessage += Encoding.Unicode.GetString(buffer, 0, bytesRecibidos);

							// Frame extraction, repeated while text remains; S and E stand for the
							// start and end tokens. No S and no E: all text is dropped. E without
							// S: text through E is dropped. S without E: wait for more data. E
							// before S: text before S is dropped. Otherwise one message is cut
							// out. Example: xSAESB yields A and leaves SB waiting for its end.
							while(strMessage.Length != 0)
							{
								int iniMensaje = strMessage.IndexOf(Token_InicioMensaje);
								int FinMensaje = strMessage.IndexOf(Token_FinMensaje);

								if(iniMensaje < 0)
								{
									if(FinMensaje < 0)
									{
										strMessage = "";
										break;
									}
									else
									{
										strMessage = strMessage.Remove(0, FinMensaje + Token_FinMensaje.Length);
										break;
									}
								}
								else
								{
									if (FinMensaje < 0)
									{
										break;
									}
									else
									{
										if (FinMensaje < iniMensaje)
										{
											strMessage = strMessage.Remove(0, iniMensaje);
											break;
										}
										else
										{
											// The body starts right after the start token and ends
											// at the end token, so its length is FinMensaje minus
											// iniMensaje minus the start token's length.
											// Everything through the end token is then removed, so
											// the next pass sees the following frame.
											string recibido = strMessage.Substring(iniMensaje + Token_InicioMensaje.Length, FinMensaje - iniMensaje - Token_InicioMensaje.Length);
											strMessage = strMessage.Remove(0, FinMensaje + Token_FinMensaje.Length);

											try
											{
												Console.WriteLine("Recibido: " + recibido);

												Mensajes.MensajeTerminalMEDIP mensajeRecibido = (Mensajes.MensajeTerminalMEDIP)PGObjetoSerializableXML.Deserializar(recibido);

												// State replies are handled here rather than by a
												// terminal, since one reply may carry many beds or
												// ALL. Codes 1, 2 and 3 map to DISPONIBLE,
												// NO_DISPONIBLE and CUARENTENA. Any other code
												// changes nothing, so that terminal is not refreshed
												// and reaches ERROR once 600 seconds pass.
												if (mensajeRecibido is Mensajes.RespuestaEstadoTerminales)
												{
													Mensajes.RespuestaEstadoTerminales respuesta = mensajeRecibido as Mensajes.RespuestaEstadoTerminales;
													foreach (Mensajes.EstadoTerminal terminalActual in respuesta.Terminal)
													{
														if (terminalActual.IDCama.ToUpper() == "ALL")
														{
															//Se lo aplicamos a todos los terminales conectados actualmente
															foreach (var terminal in TerminalesConectados)
															{
																switch (terminalActual.Estado)
																{
																	case 1:
																		{
																			terminal.Estado = Terminal_MEDIP.TEstadoTerminal.DISPONIBLE;
																			break;
																		}
																	case 2:
																		{
																			terminal.Estado = Terminal_MEDIP.TEstadoTerminal.NO_DISPONIBLE;
																			break;
																		}
																	case 3:
																		{
																			terminal.Estado = Terminal_MEDIP.TEstadoTerminal.CUARENTENA;
																			break;
																		}
																}
															}
														}
														else
														{
															// A bed not known here is answered with error 1,
															// unless the reply gave no IDCama.
															Terminal_MEDIP terminalActualizar = TerminalDeIDCama(terminalActual.IDCama);
															if (terminalActualizar == null)
															{
																if (!string.IsNullOrEmpty(terminalActual.IDCama))
																{
																	Mensajes.ErrorMensaje error = new Mensajes.ErrorMensaje();
																	error.Error = 1;        //Terminal MEDIP no reconocido
																	error.IDCama = terminalActual.IDCama;
																	EnviarMensaje(error);
																}
															}
															else
															{
																switch (terminalActual.Estado)
																{
																	case 1:
																		{
																			terminalActualizar.Estado = Terminal_MEDIP.TEstadoTerminal.DISPONIBLE;
																			break;
																		}
																	case 2:
																		{
																			terminalActualizar.Estado = Terminal_MEDIP.TEstadoTerminal.NO_DISPONIBLE;
																			break;
																		}
																	case 3:
																		{
																			terminalActualizar.Estado = Terminal_MEDIP.TEstadoTerminal.CUARENTENA;
																			break;
																		}
																}
															}
														}
													}
													Ventana.ActualizarControles(this);
												}
												else
												{
													if (!(mensajeRecibido is Mensajes.Ping))
													{
														string origen = "";
														if (!string.IsNullOrEmpty(mensajeRecibido.IDCama))
														{
															origen = mensajeRecibido.IDCama;
														}
														else
														{
															origen = "???";
														}
														EscribirMensajeLog(origen, "Servidor", recibido);
													}

													// Every other message goes to the terminal named by
													// its IDCama. A handler exception is logged and
													// answered with error 3, so one bad request leaves
													// the connection open. An unknown IDCama gets error
													// 1, and a message with no IDCama gets no reply.
													Terminal_MEDIP terminal = TerminalDeIDCama(mensajeRecibido.IDCama);
													if (terminal != null)
													{
														try
														{
															TerminalMEDIP_MensajeRecibido(terminal, mensajeRecibido);
														}
														catch (System.Exception ex)
														{
															PGLog.LogError("Error procesando mensaje: " + recibido, ex);
															Mensajes.ErrorMensaje error = new Mensajes.ErrorMensaje();
															error.Error = 3;        //Error interno
															error.IDCama = mensajeRecibido.IDCama;
															EnviarMensaje(error);
														}
													}
													else
													{
														if (!string.IsNullOrEmpty(mensajeRecibido.IDCama))
														{
															Mensajes.ErrorMensaje error = new Mensajes.ErrorMensaje();
															error.Error = 1;        //Terminal MEDIP no reconocido
															error.IDCama = mensajeRecibido.IDCama;
															EnviarMensaje(error);
														}
													}
												}
											}
											catch (System.Exception ex)
											{
												// Failures outside the handler, such as a body that
												// does not deserialize or is not a
												// MensajeTerminalMEDIP, are answered with error 2
												// without IDCama and logged in the window with the
												// raw text.
												Mensajes.ErrorMensaje error = new Mensajes.ErrorMensaje();
												error.Error = 2; //Terminal no reconocido o error en conversion
												EnviarMensaje(error);

												EscribirMensajeLog("Error", "Servidor", ex + ": " + recibido);
											}
										}
									}
								}
							}
						}
					}
				}
				else
				{
					Thread.Sleep(100);
				}
			}
		}

		/// <summary>
		/// Climbs from a zone through its parents and returns the first one of type 1, or null on
		/// reaching a zone with no parent; a zone that is itself type 1 is returned unchanged. A
		/// null argument throws. The query handlers use the result as the room zone for child-zone
		/// lookups.
		/// </summary>
		private BD.PLA_Zona ZonaHabitacionDeZonaTerminal(BD.PLA_Zona bdZona)
		{
			for (;;)
			{
				if (bdZona.IDTipoZona == 1)
				{
					return bdZona;
				}

				if (bdZona.IDPadre == null)
				{
					return null;
				}
				else
				{
					bdZona = bdZona.IDPadrePLA_Zona;
				}
			}
		}

		/// <summary>
		/// Handles one request from a known terminal, running on the listener thread. The type
		/// tests form three separate chains: the login test, the chain from PeticionSesionPersonal
		/// to DesviarConversacion, and the chain from ConsultarAlarmas on. Each message has one
		/// type, so only one branch runs. Most replies go through terminal.EnviarMensaje, while
		/// errors and the IP reply are queued directly. Exceptions reach the caller, which answers
		/// with error 3.
		/// </summary>
		private void TerminalMEDIP_MensajeRecibido(Terminal_MEDIP terminal, Mensajes.MensajeTerminalMEDIP mensaje)
		{
			if (mensaje is Mensajes.Ping)
			{
				return;
			}

			// Card login. An unknown card, or a refusal by CambiarPersonaAsignadaATerminal such as
			// the same person already being on this terminal, yields Resultado 0; a real change
			// yields 1.
			if (mensaje is Mensajes.InicioSesionPersonal)
			{
				Mensajes.InicioSesionPersonal msg = mensaje as Mensajes.InicioSesionPersonal;

				using (BDDataContext bd = new BDDataContext())
				{
					Mensajes.RespuestaInicioSesionPersonal resp = new Mensajes.RespuestaInicioSesionPersonal();
					var bdPersonaTarjeta = bd.VREC_Persona_Tarjetas.FirstOrDefault(r => r.Codigo == msg.CodigoTarjeta);
					int? idPersona = null;
					if (bdPersonaTarjeta != null)
					{
						idPersona = bdPersonaTarjeta.IDPersona;
					}

					if (bdPersonaTarjeta != null)
					{
						if (CambiarPersonaAsignadaATerminal(terminal, (int)idPersona, msg.CodigoTarjeta))
						{
							resp.Resultado = 1;
						}
						else
						{
							resp.Resultado = 0;
						}
					}
					else
					{
						resp.Resultado = 0;
					}

					terminal.EnviarMensaje(resp);
					Ventana.ActualizarControles(this);
				}
			}

			// Identifies the card's holder without logging them in. Error 0 means a known card
			// held by a worker with a user account; Error 1 covers an unknown card, no worker or
			// no user. Tipo is 2 when any profile is in IDsMedico, which wins over IDsEnfermera
			// (1), and 0 otherwise. Only Tipo 2 carries the login.
			if (mensaje is Mensajes.PeticionSesionPersonal)
			{
				Mensajes.PeticionSesionPersonal msg = mensaje as Mensajes.PeticionSesionPersonal;

				using (BDDataContext bd = new BDDataContext())
				{
					var bdPersona = bd.VREC_Persona_Tarjetas.FirstOrDefault(r => r.Codigo == msg.CodigoTarjeta);

					Mensajes.RespuestaSesionPersonal resp = new Mensajes.RespuestaSesionPersonal();
					if (bdPersona != null)
					{
						resp.Error = 0;
						resp.CodigoTarjeta = msg.CodigoTarjeta;
						var trabajador = bd.TRA_Trabajadors.FirstOrDefault(x => x.IDPersona == bdPersona.IDPersona.Value);
						if (trabajador != null)
						{
							if (trabajador.PGT_Usuario != null)
							{
								//Si es médico o enfermero se devuelve que es correcto (0)
								var perfilesUsuario = bd.PGT_Usuario_Perfils.Where(x => x.IDUsuario == trabajador.PGT_Usuario.ID);
								bool esEnfermera = false;
								bool esMedico = false;
								foreach (PGT_Usuario_Perfil p in perfilesUsuario)
								{
									if(MiConfiguracion.IDsMedico.Contains(p.IDPerfil))
									{
										esMedico = true;
									}
									if (MiConfiguracion.IDsEnfermera.Contains(p.IDPerfil))
									{
										esEnfermera = true;
									}
								}
								// Missing surname parts leave spaces that Trim removes from the
								// ends: Nombre A, Apellido1 B and Apellido2 null give "A B " and
								// then "A B".
								resp.Nombre = trabajador.PAC_Persona.Nombre + " " + trabajador.PAC_Persona.Apellido1 + " " + trabajador.PAC_Persona.Apellido2;
								resp.Nombre = resp.Nombre.Trim();
								if (esMedico)
								{
									resp.Tipo = 2;
									resp.Usuario = trabajador.PGT_Usuario.Login;
								}
								else if (esEnfermera)
								{
									resp.Tipo = 1;
								}
								else
								{
									resp.Tipo = 0;
								}
							}
							else
							{
								resp.Error = 1;
							}
						}
						else
						{
							resp.Error = 1;
						}
					}
					else
					{
						resp.Error = 1;
					}

					terminal.EnviarMensaje(resp);
					Ventana.ActualizarControles(this);
				}
			}
			else
			if (mensaje is Mensajes.FinSesionPersonal)
			{
				// Logout. The card must exist but need not belong to the logged person, because
				// whoever is on the terminal is logged out. Resultado is 0 when the card is
				// unknown or nobody was logged.
				Mensajes.FinSesionPersonal msg = mensaje as Mensajes.FinSesionPersonal;

				using (BDDataContext bd = new BDDataContext())
				{
					Mensajes.RespuestaFinSesionPersonal resp = new Mensajes.RespuestaFinSesionPersonal();
					var bdPersonaTarjeta = bd.VREC_Persona_Tarjetas.FirstOrDefault(r => r.Codigo == msg.CodigoTarjeta);

					if (bdPersonaTarjeta != null)
					{
						if (CambiarPersonaAsignadaATerminal(terminal, null, msg.CodigoTarjeta))
						{
							resp.Resultado = 1;
						}
						else
						{
							resp.Resultado = 0;
						}
					}
					else
					{
						resp.Resultado = 0;
					}

					terminal.EnviarMensaje(resp);
					Ventana.ActualizarControles(this);
				}
			}
			else
			if (mensaje is Mensajes.GenerarAlarma)
			{
				// Builds an immediate alarm in the terminal's zone, with this terminal as its
				// MEDIP origin. Casting IDZona throws for a terminal with no zone, and the caller
				// answers that with error 3.
				string nomZona = Properties.Resources.Servicio_IntegracionDravavio_AlarmaDeTerminalMEDIPEn + " " + terminal.Zona;
				var ev = new PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos.CrearAlarma();
				ev.Aviso = new SAAviso();
				ev.Aviso.IDTipoAviso = (int)SAT_TipoAviso.TiposAviso.Alarma;
				ev.Aviso.Origen = SAActorAviso.De(SATipoActor.MEDIP, terminal.ID);
				ev.Aviso.IDZona = (int)terminal.IDZona;
				ev.Aviso.Programacion = new PAComun.Clases.Areas.SistemaAvisos.Clases.SAProgramacionAviso.SAProgramacionAviso_Inmediato();
				ev.Aviso.TipoAsignacion = SATipoAsignacionAviso.Solidaria;
				ev.Aviso.Texto = nomZona;
				ev.EjecutarAcciones = true;
				ev.EsRedisparo = false;
				ev.DescripcionAlarmaCorto = Properties.Resources.Servicio_IntegracionDravavio_Pantalla + terminal.Zona;
						
				ev.TipoAlarma = (int)PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.SIntegracionServicioAlarmasResidenciales.SIDTipoAlarma.COD99; //CODIGO99
				ev.IDRecursosDestino = new List<int>();
				using (BDDataContext bd = new BDDataContext())
				{
					//Los terminales MEDIP tendrán las mismas zonas que los MKSY
					//Al generar la alarma desde el sintetizador se escuchará en los PCC Clientes asociados a dicha zona y también en los MKSY
					var bdPCPGP = bd.REC_Recursos.FirstOrDefault(x => x.IDZona == terminal.IDZona && (x.IDTipoRecurso == (int)SIdentificadoresRecursos.RecursosSonido_PCCliente || x.IDTipoRecurso == IDTipoRecurso_NX0015));
					// Looks for a PC client or NX0015 resource in the terminal's zone, then in its
					// parent zone only. The resource found joins the destinations only when
					// AlarmaPorTerminal is set. A PC client becomes IDTerminalOrigen, an NX0015
					// leaves the terminal as origin, and nothing found leaves the origin unset.
					// The terminal itself is always a destination.
					if (bdPCPGP == null)
					{				
						var bdZona = bd.PLA_Zonas.FirstOrDefault(x => x.ID == (int)terminal.IDZona);
						if (bdZona != null && bdZona.IDPadre != null)
						{
							bdPCPGP = bd.REC_Recursos.FirstOrDefault(x => x.IDZona == bdZona.IDPadre && (x.IDTipoRecurso == (int)SIdentificadoresRecursos.RecursosSonido_PCCliente || x.IDTipoRecurso == IDTipoRecurso_NX0015));
						}
						if(bdPCPGP != null)
						{
							if(MiConfiguracion.AlarmaPorTerminal) {
								ev.IDRecursosDestino.Add(bdPCPGP.ID);
							}
						}
					}
					else
					{											
						if (MiConfiguracion.AlarmaPorTerminal) {
							ev.IDRecursosDestino.Add(bdPCPGP.ID);
						}
					}
					if (bdPCPGP != null)
					{
						if(bdPCPGP.IDTipoRecurso == (int)SIdentificadoresRecursos.RecursosSonido_PCCliente)
						{
						  ev.IDTerminalOrigen = bdPCPGP.ID;	
						} else
						{
						  ev.IDTerminalOrigen = terminal.ID;							
						}
					}
				}
				ev.IDRecursosDestino.Add(terminal.ID);

				Servidor.EnviarEvento(this, ev);
			}
			else
			if (mensaje is Mensajes.LeerMotivosAlarma)
			{
				// Copies the cached reasons under lock(this), so a minute refresh running
				// meanwhile cannot change the list being serialized.
				Mensajes.ListaMotivosAlarma respuesta = new Mensajes.ListaMotivosAlarma();
				lock (this)
				{
					respuesta.MotivosAlarma = _MotivosAlarma.ToList();
				}

				terminal.EnviarMensaje(respuesta);
			}
			else
			if (mensaje is Mensajes.FinalizarAlarma)
			{
				// Ending an alarm needs a logged person, who is recorded as the coder; otherwise
				// error 4 is sent and nothing else happens.
				if (terminal.IDPersona == null)
				{
					Mensajes.ErrorMensaje error = new Mensajes.ErrorMensaje();
					error.Error = 4; // "No se ha identificado ningún usuario en el terminal"
					error.IDCama = terminal.IDCama;
					EnviarMensaje(error);
					return;
				}

				// The coding event carries the alarm, the person, the terminal and the room. The
				// terminal's reply waits for the finished event, which OnProcesarEvento matches on
				// IDAlarma. A patient is attached only when IDPaciente equals the text of a person
				// ID.
				Mensajes.FinalizarAlarma msg = mensaje as Mensajes.FinalizarAlarma;
				var codificacion = new ServicioAlarmas.GenerarCodificacion();
				codificacion.Codificacion = new PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Codificacion();
				codificacion.Codificacion.IDAviso = msg.IDAlarma;
				codificacion.Codificacion.IDPersona = terminal.IDPersona;
				codificacion.Codificacion.IDRecursoMedio = terminal.ID;
				codificacion.Codificacion.IDHabitacion = (int)terminal.IDZona;
				codificacion.Codificacion.FechaCodificacion = DateTime.Now;

				if (msg.IDPaciente != null)
				{
					using (BDDataContext bd = new BDDataContext())
					{
						var bdPac = bd.PAC_Personas.FirstOrDefault(p => p.ID.ToString() == msg.IDPaciente);
						if (bdPac != null)
						{
							codificacion.Codificacion.IDPersonaReferencia = bdPac.ID;
						}
					}
				}

				Servidor.EnviarEvento(this, codificacion);

				terminal.IDAlarmaEnEsperaDeFinalizacion = msg.IDAlarma;
			}
			else
			if (mensaje is Mensajes.FinalizarTarea)
			{
				if (terminal.IDPersona == null)
				{
					Mensajes.ErrorMensaje error = new Mensajes.ErrorMensaje();
					error.Error = 4; // "No se ha identificado ningún usuario en el terminal"
					error.IDCama = terminal.IDCama;
					EnviarMensaje(error);
					return;
				}

				// Sends a FinalizarAviso action on the task's trigger, with the logged worker as
				// doer, and records the trigger ID so that the TareaFinalizada reply follows the
				// finished event.
				Mensajes.FinalizarTarea msg = mensaje as Mensajes.FinalizarTarea;
				var ev = new SAEvento_RealizarAccion();
				ev.AccionRealizada = new SAAccion_Realizada();
				ev.AccionRealizada.DisparoAviso = new SADisparoAviso();
				ev.AccionRealizada.DisparoAviso.IDDisparoAviso = msg.IDTarea;
				ev.AccionRealizada.DisparoAviso.Fecha = DateTime.Now;
				ev.AccionRealizada.IDTipoAccion = (int)SAT_TipoAccion.TiposAccion.FinalizarAviso; //Finalizar aviso 
				if (terminal.IDPersona != null)
				{
					ev.AccionRealizada.Realizador = SAActorAviso.De(SATipoActor.Trabajador, (int)terminal.IDPersona);
				}
				terminal.IDTareaEnEsperaDeFinalizacion = msg.IDTarea;

				Servidor.EnviarEvento(this, ev);
			}
			else
			if (mensaje is Mensajes.DesviarConversacion)
			{
				// Asks telephony to divert the alarm's conversation to this terminal's SIP
				// extension at the configured DRAVAVIO IP.
				Mensajes.DesviarConversacion msg = mensaje as Mensajes.DesviarConversacion;
				var ev = new ServicioTelefonia.DesviarAlarma();
				ev.IPDestino = MiConfiguracion.IPSIPDravavio;
				ev.ExtensionDestino = terminal.Extension;
				ev.IDAviso = msg.IDAlarma;
				ev.NombreOrigen = "Servicio de Dravavio";
				Servidor.EnviarEvento(this, ev);
			}

			if (mensaje is Mensajes.ConsultarAlarmas)
			{
				if (terminal.IDPersona == null)
				{
					Mensajes.ErrorMensaje error = new Mensajes.ErrorMensaje();
					error.Error = 4; // "No se ha identificado ningún usuario en el terminal"
					error.IDCama = terminal.IDCama;
					EnviarMensaje(error);
					return;
				}

				Mensajes.ConsultarAlarmas msg = mensaje as Mensajes.ConsultarAlarmas;
				Mensajes.ListaAlarmas respuesta = new Mensajes.ListaAlarmas();
				respuesta.Alarmas = new List<Mensajes.ListaAlarmas.Alarma>();
				using (BDDataContext bd = new BDDataContext())
				{
					// The room zone is the nearest type-1 zone at or above the terminal's zone,
					// falling back to the terminal's zone. A zone ID missing from PLA_Zonas makes
					// the climb throw, and the caller answers that with error 3.
					var bdZona = bd.PLA_Zonas.FirstOrDefault(z => z.ID == (int)terminal.IDZona);
					var idZonaHabitacion = (int)terminal.IDZona;
					var HabitacionZona = ZonaHabitacionDeZonaTerminal(bdZona);
					if (HabitacionZona != null)
					{
						idZonaHabitacion = HabitacionZona.ID;
					}

					//Reglas de alarma que envían las alarmas a puestos PC cliente
					var reglasAlarma = bd.SAT_ReglaAlarmas.ToList().Where(r => PAComun.ExtensionBD.LeerConfiguracion(r).AccionesAlarma.OfType<ServicioAlarmas.AccionAlarma_EnviarAPCCliente>().Count() > 0).ToList();
					// Rules that send alarms to PC client posts are read whole and filtered in
					// memory. For each rule zone, the child zones are cached once in zonasHijas,
					// keyed by zone ID.
					SortedList<int, List<int>> zonasHijas = new SortedList<int, List<int>>();
					foreach (var regla in reglasAlarma)
					{
						if (!zonasHijas.ContainsKey(regla.IDZona.Value))
						{
							zonasHijas.Add(regla.IDZona.Value, bd.PLA_LeerZonasHijas(regla.IDZona.Value).Select(z => z.IDZona.Value).ToList());
						}
					}

					//Puesto PC cliente asociado a la zona del terminal
					var bdPCCliente = bd.REC_Recursos.Where(r => r.IDZona != null && r.IDTipoRecurso == IDTipoRecurso_PuestoPCCliente).FirstOrDefault(c => c.PLA_Zona.IDPadre == terminal.IDZona || bd.PLA_LeerZonasHijas(c.PLA_Zona.IDPadre).Any(z => z.IDZona == terminal.IDZona.Value));

					// Alarms are filtered first by state; any other Estado keeps both live and
					// finished alarms. They are then filtered by Propiedad: PorTerminal keeps the
					// terminal's zone and the room's child zones, and PorTrabajador keeps alarms
					// the person acted on or that have no action at all. The filters stay a query
					// until enumerated.
					var avisosTerminal = bd.VSBA_AvisoDisparados;
					var avisos = avisosTerminal.Where(a => (a.IDTipoAviso == (int)SAT_TipoAviso.TiposAviso.Alarma));

					//Filtrado de avisos por estado            
					if (msg.Estado == Mensajes.ConsultarAlarmas.TEstado.Finalizado)
					{
						avisos = avisos.Where(a => (a.DisparoVivo == false));
					}
					else if (msg.Estado == Mensajes.ConsultarAlarmas.TEstado.Pendiente)
					{
						avisos = avisos.Where(a => (a.DisparoVivo == true));
					}

					if (msg.Propiedad == Mensajes.ConsultarAlarmas.TPropiedad.PorTerminal)
					{
						avisos = avisos.Where(a => a.IDZona == terminal.IDZona || bd.PLA_LeerZonasHijas(idZonaHabitacion).Where(z => z.IDZona.Value == a.IDZona).Count() != 0);
					}
					else if (msg.Propiedad == Mensajes.ConsultarAlarmas.TPropiedad.PorTrabajador)
					{
						//Avisos atendidos por el trabajador logado o que nadie ha atendido
						avisos = avisos.Where(a => bd.SBA_AccionRealizadas.Where(ar => ar.IDDisparoAviso == a.IDDisparoAviso).Any(ar => ar.IDRealizador == terminal.IDPersona) || bd.SBA_AccionRealizadas.Count(ar => ar.IDDisparoAviso == a.IDDisparoAviso) == 0);
					}

					// Takes the Total most recent alarms by trigger date before the rule check
					// below, so fewer than Total may come back; for example, Total 10 with 3
					// skipped returns 7.
					var info = avisos.OrderByDescending(f => f.FechaDisparo).Take(msg.Total);
					foreach (var bdAlarmaDisp in info)
					{
						//Las alarmas de zonas con regla de envío a PC cliente solo se muestran si van al puesto de la zona del terminal
						if (msg.Propiedad == Mensajes.ConsultarAlarmas.TPropiedad.PacientesAsignados && reglasAlarma.Count > 0)
						{
							// In PacientesAsignados mode, an alarm in a rule's zone or child zone
							// is shown only if some action of that rule lists the PC client post
							// found for this terminal; with no such post the alarm is skipped.
							var regla = reglasAlarma.FirstOrDefault(r => r.IDZona == bdAlarmaDisp.IDZona || zonasHijas[r.IDZona.Value].Contains(bdAlarmaDisp.IDZona.Value));
							if (regla != null)
							{
								if (bdPCCliente == null)
								{
									continue;
								}

								if (!PAComun.ExtensionBD.LeerConfiguracion(regla).AccionesAlarma.OfType<ServicioAlarmas.AccionAlarma_EnviarAPCCliente>().Any(ac => ac.Puestos.Contains(bdPCCliente.ID)))
								{
									continue;
								}
							}
						}

						Mensajes.ListaAlarmas.Alarma m = new Mensajes.ListaAlarmas.Alarma();

						m.Dispositivo = bdAlarmaDisp.Origen;
						// Estado 1 means live and 2 finished. A finished alarm takes its end date,
						// reason and notes from its latest action, and dates use the sortable
						// yyyy-MM-ddTHH:mm:ss form.
						m.Estado = bdAlarmaDisp.DisparoVivo ? 1 : 2;
						m.FechaDisparo = bdAlarmaDisp.FechaDisparo.ToString("yyyy-MM-ddTHH:mm:ss");
						m.FechaFinalizacion = null;
						if(!bdAlarmaDisp.DisparoVivo)
						{
							var accionesRealizadas = bd.VSBA_AccionRealizadas.Where(a => a.IDDisparoAviso == bdAlarmaDisp.IDDisparoAviso);
							var accion = accionesRealizadas.OrderByDescending(a => a.FechaRealizacion).FirstOrDefault();

							if (accion != null)
							{
								m.FechaFinalizacion = accion.FechaRealizacion.ToString("yyyy-MM-ddTHH:mm:ss");
								m.Motivo = accion.Motivo;
								m.Informacion = accion.Observaciones;
							}
						}
						m.IDAlarma = (int)bdAlarmaDisp.IDAviso;
						m.IDPaciente = bdAlarmaDisp.IDReferencia.ToString();
						m.Texto = bdAlarmaDisp.TextoAviso;
						m.Zona = bdAlarmaDisp.Zona;
						respuesta.Alarmas.Add(m);

					}
				}

				terminal.EnviarMensaje(respuesta);
			}
			else
			if (mensaje is Mensajes.ConsultarTareas)
			{
				if (terminal.IDPersona == null)
				{
					Mensajes.ErrorMensaje error = new Mensajes.ErrorMensaje();
					error.Error = 4; // "No se ha identificado ningún usuario en el terminal"
					error.IDCama = terminal.IDCama;
					EnviarMensaje(error);
					return;
				}

				Mensajes.ConsultarTareas msg = mensaje as Mensajes.ConsultarTareas;
				Mensajes.ListaTareas respuesta = new Mensajes.ListaTareas();
				respuesta.Tareas = new List<Mensajes.ListaTareas.Tarea>();
				using (BDDataContext bd = new BDDataContext())
				{
					var bdZona = bd.PLA_Zonas.FirstOrDefault(z => z.ID == (int)terminal.IDZona);
					var idZonaHabitacion = (int)terminal.IDZona;
					var HabitacionZona = ZonaHabitacionDeZonaTerminal(bdZona);
					if (HabitacionZona != null)
					{
						idZonaHabitacion = HabitacionZona.ID;
					}

					var avisosTerminal = bd.VSBA_AvisoDisparados;
					// Tasks are automatic generic notices, filtered by state and, for PorTerminal,
					// by zone in the same way as alarms.
					var avisos = avisosTerminal.Where(a => (a.IDTipoAviso == (int)SAT_TipoAviso.TiposAviso.GenericoAutomatico));

					//Filtrado de avisos por estado            
					if (msg.Estado == Mensajes.ConsultarTareas.TEstado.Finalizado)
					{
						avisos = avisos.Where(a => (a.DisparoVivo == false));
					}
					else if (msg.Estado == Mensajes.ConsultarTareas.TEstado.Pendiente)
					{
						avisos = avisos.Where(a => (a.DisparoVivo == true));
					}

					if (msg.Propiedad == Mensajes.ConsultarTareas.TPropiedad.PorTerminal)
					{
						//Filtramos por zonas del origen
						avisos = avisos.Where(a => (a.IDZona == terminal.IDZona || bd.PLA_LeerZonasHijas(idZonaHabitacion).Where(z => z.IDZona.Value == a.IDZona).Count() != 0));
					}

					// As with alarms, Total is applied before the per-worker check, so the list
					// may be shorter than Total.
					var info = avisos.OrderByDescending(f => f.FechaDisparo).Take(msg.Total);
					foreach (var bdAlarmaDisp in info)
					{
						// PorTrabajador keeps a task the person has acted on. Otherwise it keeps
						// the task only when a pending action targets that worker directly, all
						// workers, or a profile held by the worker's user.
						if (msg.Propiedad == Mensajes.ConsultarTareas.TPropiedad.PorTrabajador)
						{
							//Si el trabajador no la ha realizado, la tarea debe estar destinada a él
							var accionRealizada = bd.SBA_AccionRealizadas.Where(ar => ar.IDDisparoAviso == bdAlarmaDisp.IDDisparoAviso);
							if (accionRealizada.Any(ar => ar.IDRealizador == terminal.IDPersona) == false)
							{
								var accionesPendientes = bd.SBA_AccionPendientes.Where(ap => ap.IDDisparoAviso == bdAlarmaDisp.IDDisparoAviso);
								bool accionParaTerminalLogado = false;
								foreach (var accion in accionesPendientes)
								{
									var destinos = accion.LeerDestinos();
									foreach (var destino in destinos)
									{
										if (destino is SAActorAviso_Trabajador)
										{
											if (destino.ID == terminal.IDPersona)
											{
												accionParaTerminalLogado = true;
												break;
											}
										}
										else if (destino is SAActorAviso_TodosTrabajadores)
										{
											accionParaTerminalLogado = true;
											break;
										}
										else if (destino is SAActorAviso_GrupoTrabajador)
										{
											if (bd.TRA_Trabajadors.FirstOrDefault(p => p.IDPersona == terminal.IDPersona)?.PGT_Usuario?.PGT_Usuario_Perfils.Select(pe => pe.IDPerfil).Contains(destino.ID) == true)
											{
												accionParaTerminalLogado = true;
												break;
											}
										}
									}
								}
								if (accionParaTerminalLogado == false)
								{

									continue;
								}
							}
						}

						Mensajes.ListaTareas.Tarea m = new Mensajes.ListaTareas.Tarea();
						// The task is added before its fields are set; it is filled in place, so
						// the list still carries the filled values.
						respuesta.Tareas.Add(m);

						m.Estado = bdAlarmaDisp.DisparoVivo ? 1 : 2;
						m.FechaDisparo = bdAlarmaDisp.FechaDisparo.ToString("yyyy-MM-ddTHH:mm:ss");
						m.FechaFinalizacion = null;
						if (!bdAlarmaDisp.DisparoVivo)
						{
							var accionesRealizadas = bd.VSBA_AccionRealizadas.Where(a => a.IDDisparoAviso == bdAlarmaDisp.IDDisparoAviso);
							var accion = accionesRealizadas.OrderByDescending(a => a.FechaRealizacion).FirstOrDefault();

							if (accion != null)
							{
								m.FechaFinalizacion = accion.FechaRealizacion.ToString("yyyy-MM-ddTHH:mm:ss");
								m.Motivo = accion.Motivo;
							}
						}
						m.IDTarea = bdAlarmaDisp.IDDisparoAviso;
						m.IDPaciente = bdAlarmaDisp.IDReferencia.ToString();
						m.Texto = bdAlarmaDisp.TextoAviso;
						m.Zona = bdAlarmaDisp.Zona;
					}
				}

				terminal.EnviarMensaje(respuesta);
			}
			else
			if (mensaje is Mensajes.LeerPacientes)
			{
				if (terminal.IDPersona == null)
				{
					Mensajes.ErrorMensaje error = new Mensajes.ErrorMensaje();
					error.Error = 4; // "No se ha identificado ningún usuario en el terminal"
					error.IDCama = terminal.IDCama;
					EnviarMensaje(error);
					return;
				}

				Mensajes.ListaPacientes respuesta = new Mensajes.ListaPacientes();
				respuesta.Pacientes = new List<Mensajes.ListaPacientes.Paciente>();
				using (BDDataContext bd = new BDDataContext())
				{
					var bdZona = bd.PLA_Zonas.FirstOrDefault(z => z.ID == (int)terminal.IDZona);
					var idZonaHabitacion = (int)terminal.IDZona;
					var HabitacionZona = ZonaHabitacionDeZonaTerminal(bdZona);
					if (HabitacionZona != null)
					{
						idZonaHabitacion = HabitacionZona.ID;
					}

					//Obtenemos clientes de la habitación y zonas hijas si existen...
					var paciente = bd.VPLA_ClienteZonas.Where(x => x.IDZona == idZonaHabitacion || (bd.PLA_LeerZonasHijas(idZonaHabitacion).Where(w => (int)w.IDZona == x.IDZona).Count() != 0));

					// Patients are the clients of the room zone and of its child zones. A client
					// with no person row makes First throw, and the empty catch skips that client.
					foreach (var personaCliente in paciente.ToList())
					{
						try
						{
							Mensajes.ListaPacientes.Paciente m = new Mensajes.ListaPacientes.Paciente();
							m.ID = personaCliente.IDCliente;
							m.Nombre = bd.PAC_Personas.Where(x => x.ID == personaCliente.IDCliente).First().NombreCompleto;
							respuesta.Pacientes.Add(m);
						}
						catch { }
					}
				}

				terminal.EnviarMensaje(respuesta);
			}
			else
			if (mensaje is Mensajes.SolicitudDireccionIP)
			{
				string idCama = (mensaje as Mensajes.SolicitudDireccionIP).IDCama;
				using (BDDataContext bd = new BDDataContext())
				{
					var recurso = bd.REC_Recursos.FirstOrDefault(x => x.IDZona == terminal.IDZona && (x.IDTipoRecurso == (int)SIdentificadoresRecursos.RecursosSonido_PCCliente || x.IDTipoRecurso == IDTipoRecurso_NX0015 || x.IDTipoRecurso == (int)SIdentificadoresRecursos.New_TerminalIP));
					if (recurso == null)
					{
						Mensajes.ErrorMensaje error = new Mensajes.ErrorMensaje();
						error.Error = 1;        //Terminal MEDIP no reconocido
						EnviarMensaje(error);
						return;
					}

					Mensajes.RespuestaSolicitudDireccionIP msg = new Mensajes.RespuestaSolicitudDireccionIP();
					msg.IDCama = idCama;
					if(recurso.IDTipoRecurso == (int)SIdentificadoresRecursos.RecursosSonido_PCCliente)
					{
						msg.DireccionIP = "0.0.0.0";
					}
					else if (recurso.IDTipoRecurso == IDTipoRecurso_NX0015)
					{
						var conf = PAComun.ExtensionBD.LeerConfiguracion(recurso) as PAComun.ConfiguracionRecursosXML.NX0015;
						msg.DireccionIP = conf.IP;
					}
					if (recurso.IDTipoRecurso == (int)SIdentificadoresRecursos.New_TerminalIP)
					{
						var conf = PAComun.ExtensionBD.LeerConfiguracion(recurso) as PAComun.ConfiguracionRecursosXML.NewTerminalIP;
						msg.DireccionIP = conf.DireccionIP;
					}
					// Queued through the service rather than the terminal, so the IDCama taken
					// from the request is kept as sent.
					EnviarMensaje(msg);
				}
			}
		}
	}
}
