/*
 * Keeps mobile devices in step with the live alarms and tasks of the notice system over a TCP
 * server, and turns what staff do on the phones back into server events. OnIniciar loads rooms,
 * devices, coding reasons and the live notices from the database before the TCP server starts;
 * OnProcesarEvento then keeps that in-memory state current as timer, notice, presence, place and
 * door events arrive. The shared state is the static device and connection lists plus ListaAvisos,
 * where every alarm or task carries the devices allowed to receive it.
 * NotificarEstadoAvisosDispositivo sends each connected device its own filtered and ordered list,
 * but only when its pending flag is set. Public methods such as Login, CodificarAlarma and
 * GetHistorico serve device requests, checking the logged-in worker against the notice before
 * raising server events. Window updates go through Invoke and are skipped when no window is open.
 */
using BD;
using Eventos;
using Newtonsoft.Json;
using PAComun;
using PAComun.Clases;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos;
using PAComun.Clases.Areas.Servicios.Servicio_NotificacionDispositivosMoviles.ConfiguracionServicio;
using PAComun.Clases.NewSistemaCodificaciones;
using PAComun.Clases.NewSistemaCodificaciones.CodificacionActividad;
using PAComun.Clases.NewSistemaCodificaciones.Eventos;
using PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion;
using PAComun.Clases.NewSistemaCodificaciones.Presencia;
using PAComun.Clases.Recursos;
using PAComun.ConfiguracionRecursosXML;
using PAComun.GestionPlazas;
using PAComun.ServicioAlarmas;
using PAComun.ServicioTelefonia;
using PAComun.SistemaAvisos;
using PGNucleo;
using Servicio_AlarmasResidenciales;
using Servicio_ComunicacionMovil.Models;
using Servicio_ComunicacionMovil.Properties;
using Servicio_ComunicacionMovil.Types;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Linq;
using System.Drawing;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Windows.Forms;

namespace Servicio_ComunicacionMovil
{
	public partial class Servicio_ComunicacionMovil: PGServicio
	{
		/// <summary>
		/// Period of the room reload, counted in ticks of the one-minute timer through
		/// cont_minutos_Hab.
		/// </summary>
		private const int MINUTOS_ACTUALIZACION_HABITACIONES = 30;

		/// <summary>
		/// Number of one-minute ticks since the last room reload; OnProcesarEvento puts it back to
		/// 0 each time it reaches MINUTOS_ACTUALIZACION_HABITACIONES.
		/// </summary>
		private int cont_minutos_Hab;
		/// <summary>
		/// Created and started in OnIniciar; OnFinalizar and every send go through it, so it must
		/// not be used before OnIniciar has run.
		/// </summary>
		internal ServidorTCP _ServidorTCP;
		/// <summary>
		/// Both values are copied unchanged into every User payload as
		/// RequiresPresencesToAttendAlarms and RequiresPresencesToAttendTasks, so the app learns
		/// whether a presence in the room is required before attending.
		/// </summary>
		internal bool AtenderAlarmasSoloSiHayPresencia,
					  AtenderTareasSoloSiHayPresencia;//variables para indicar si es necesario la Presencia
		public Servicio_ComunicacionMovil()
		{

		}

		/// <summary>
		/// Appends one line of the form "yyyy.MM.dd HH:mm:ss|texto" to a file under the Log folder
		/// of the current working directory. Any I/O error is swallowed, so logging never
		/// interrupts the caller but can silently lose lines.
		/// </summary>
		public static void EscribirLog(string texto)
		{
			try
			{
                // The true argument opens the file in append mode and creates it if absent; the
                // folder itself must already exist, otherwise the exception is caught and nothing
                // is written.
                StreamWriter writeLog = new StreamWriter(".\\Log\\ConexionesMoviles.txt", true);
                writeLog.WriteLine(DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss") + "|" + texto);
                // Disposing flushes the buffered line and releases the file so the next call can
                // open it again.
                writeLog.Dispose();
            }
			catch
			{
			}
			
		}
		/// <summary>
		/// Obtiene la lista de dispositivos conectados al servidor
		/// </summary>
		public static List<Conexion> ClientesConectados { get; set; } = new List<Conexion>();

		/// <summary>
		/// Registry of every mobile resource read from the database; an entry stays for the life of
		/// the service and its DireccionTCP and PuertoP2P show whether it is currently linked to a
		/// connection.
		/// </summary>
		public static List<Dispositivo> ListaDispositivos { get; } = new List<Dispositivo>();

		/// <summary>
		/// Returns the first device matching the predicate, or null when none does; every caller in
		/// this class checks for null before use.
		/// </summary>
		public Dispositivo GetDispositivo(Func<Dispositivo, bool> predicate)
		{
			return ListaDispositivos.FirstOrDefault(predicate);
		}
		public ServidorTCP GetServidorTCP()
		{
			return _ServidorTCP;
		}
		/// <summary>
		/// Obtiene la lista de habitaciones del sistema.
		/// </summary>
		public List<Habitacion> ListaHabitaciones { get; } = new List<Habitacion>();

		/// <summary>
		/// Master list of live alarms and tasks; the per-device lists sent to the phones are
		/// filtered copies built from it by GetListaAvisosPorDispositivo.
		/// </summary>
		private SocketObject ListaAvisos = new SocketObject();
		/// <summary>
		/// Lista de motivos de codificación activos
		/// </summary>
		internal List<SAMotivoCodificacion> _ListaMotivosCodificacion = new List<SAMotivoCodificacion>();
		/// <summary>
		/// Look-back window in minutes for EnviarPresenciasEnTiempoMaximoParaAtenderTareas: with
		/// 30, a presence that ended 20 minutes ago is still sent, one that ended 40 minutes ago is
		/// not, and an open one always is.
		/// </summary>
		internal int TiempoAnteriorPresenciaEnHabitacion = 30;

		#region Constructor y descriptores

		/// <summary>
		/// Event types routed to OnProcesarEvento; a type missing from this list never reaches the
		/// handler, so a new branch there needs its type added here.
		/// </summary>
		public override List<Type> ClasesEventoRecepcion
		{
			get
			{
				return new List<Type>
				{
					/* Eventos recibidos del sistema de avisos */
					typeof(PAComun.ServicioAlarmas.ListaNotificacionesActivas),
					typeof(PAComun.ServicioAlarmas.NotificarAlarmaEnDispositivoMovil),
					typeof(PAComun.SistemaAvisos.SAEvento_NuevaAccionPendiente),
					typeof(PAComun.Clases.Areas.SistemaAvisos.Eventos.SAEvento_DisparoAvisoFinalizado),
					typeof(PAEvento_NotificarEstadoPresencias),
					typeof(PAEvento_NotificacionCambio),

					/* Eventos recibidos del servidor */
					typeof(PGEvento_Timer1s),
					typeof(PGEvento_Timer1m),
					typeof(EfectuarLlamadaCrearDireccionP2P),//altavoces de busqueda de paciente
					typeof(PGEvento_CambioPlaza),
					typeof(PAEvento_NotificacionCambio),//Motivos de codificación
					typeof(PGEvento_AperturaPuerta)
				};
			}
		}

		public override string Descripcion { get { return global::PAComun.Properties.Resources.ServicioQueSeComunicaConLaAPPQueSeInstalaEnLosDispositivosMóviles; } }

		public override int IDServicio { get { return 39; } }

		public override Image Imagen { get { return global::PAComun.Properties.Resources.Servicio_AlarmasAndroid; } }

		public override string Nombre { get { return Resources.ServicioDeComunicaciónConDispositivosMóviles; } }

		protected override Type ClaseConfiguracion { get { return typeof(ServicioNotificacionMovil); } }

		public override bool RequiereLicencia { get { return true; } }

		/// <summary>
		/// Static upper bound for simultaneous clients checked by ConectarCliente; the initial 2 is
		/// replaced at start by the licence figure.
		/// </summary>
		public static int MAX_CONEXIONES_LICENCIA = 2;

		protected override Type ClaseVentana { get { return typeof(FServicio_ComunicacionMovil); } }

		#endregion


		#region Métodos que reflejan los eventos del servidor

		/// <summary>
		/// Logs and stops the TCP server; it relies on OnIniciar having created _ServidorTCP.
		/// </summary>
		protected override void OnFinalizar()
		{
			InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.ATENCION, "", "", "", "", Resources.FinalizandoElServicioDeComunicaciónMóvil);
			this._ServidorTCP.FinalizarServidor();
		}

		/// <summary>
		/// The order matters: the notice lists are emptied, the licence limit read, then
		/// configuration, rooms, devices and coding reasons loaded before the TCP server listens,
		/// so that an incoming client can be matched to a known device. Live notices are recovered
		/// last, once devices exist to be chosen as recipients.
		/// </summary>
		protected override void OnIniciar()
		{
			InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.ATENCION, "", "", "", "", Resources.IniciandoElServicioDeComunicaciónMóvil);

			// ListaAvisos survives a stop and restart of the service, so existing lists are
			// emptied rather than replaced.
			if (ListaAvisos.Alarmas == null)
				ListaAvisos.Alarmas = new List<Alarma>();
			else
				ListaAvisos.Alarmas.Clear();

			if (ListaAvisos.Tareas == null)
				ListaAvisos.Tareas = new List<Tarea>();
			else
				ListaAvisos.Tareas.Clear();
			InterfazLimpiarLista();

			// The licence is read on every start; the unlimited sentinel becomes int.MaxValue so
			// the Count < MAX_CONEXIONES_LICENCIA test in ConectarCliente always passes.
			MAX_CONEXIONES_LICENCIA = PGLicencia.DeBD(false, true).DispositivosMoviles;
			//Si tenemos dispositivos moviles ilimitados 
			if (MAX_CONEXIONES_LICENCIA == PGLicencia.TramoSinLimite)
			{
				MAX_CONEXIONES_LICENCIA = int.MaxValue;
			}

			// Static link that gives RestAlarmsServices access to this running instance.
			RestAlarmsServices.servicio = this;

			using (var dc = new BDDataContext())
			{
				//Carga configuración servicio alarmas
				ActualizarConfigServicioAlarmas(dc);

				// Rooms must be loaded before the presence request below, because the answer is
				// applied to ListaHabitaciones.
				LeerListaHabitaciones(dc);
				InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.INFO, "", "", "", "", Resources.ListaDeHabitacionesCargada);

				LeerDispositivosMoviles(dc);
				InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.INFO, "", "", "", "", Resources.ListaDeDispositivosCargada);

				LeerListaCodificaciones(dc);
				InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.INFO, "", "", "", "", Resources.ListaDeCodificacionesCargada);

				// The reply arrives later as PAEvento_NotificarEstadoPresencias with action Inicio
				// and is handled in OnProcesarEvento, which resets every room and inserts the full
				// set.
				Servidor.EnviarEvento(this, new PAEvento_SolicitarEstadoPresencias());//presencias del servicio de residencias
				InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.DEBUG, "", "", "", "", Resources.SolicitandoElEstadoActualDeLasPresenciasEnHabitación);

				_ServidorTCP = new ServidorTCP(this);
				// Handlers are attached before IniciarServidor so that no connection or rejection
				// raised by the server is lost.
				_ServidorTCP.ClienteConectado += new ServidorTCP.ClienteConectadoHandler(_ServidorTCP_ClienteConectado);
				_ServidorTCP.ClienteDesconectado += new ServidorTCP.Delegate_ClienteDesconectado(_ServidorTCP_ClienteDesconectado);
				_ServidorTCP.Evento_DesconectarCliente += new ServidorTCP.Delegate_DesconectarCliente(DesconectarCliente);
				_ServidorTCP.MensajeEnviadoFallido += new ServidorTCP.Delegate_MensajeEnviadoFallido(_ServidorTCP_MensajeEnviadoFallido);
				_ServidorTCP.ConexionRechazada += new ServidorTCP.Delegate_ConexionRechazada(_ServidorTCP_ConexionRechazada);
				_ServidorTCP.IniciarServidor(this.MiConfiguracion.Puerto_Comm_Dispositivos);
				InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.INFO, "", "", "", "", Resources.InicializandoElSocketDeComunicaciones);

				// Runs after the server is listening; it ends with NotificarEstadoAvisos, which
				// only sends to devices already connected at that point.
				RecuperarAvisosBD(dc);
			}	
			InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.DEBUG, "", "", "", "", Resources.SolicitandoElEstadoDeLasNotificaciones);
			InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.INFO, "", "", "", "", Resources.FinDeLaInicializaciónDelServicioDeComunicaciónMóvil);
			
		}

        /// <summary>
        /// Typed view of the host configuration; the as cast yields null for any other
        /// configuration type, and OnIniciar reads Puerto_Comm_Dispositivos from it directly.
        /// </summary>
        public PAComun.Clases.Areas.Servicios.Servicio_NotificacionDispositivosMoviles.ConfiguracionServicio.ServicioNotificacionMovil MiConfiguracion
		{
			get
			{
				//Castea la configuración base del servidor a la configuración del servicio de alarmas
				return (this.Configuracion as PAComun.Clases.Areas.Servicios.Servicio_NotificacionDispositivosMoviles.ConfiguracionServicio.ServicioNotificacionMovil);
			}
		}

		/// <summary>
		/// Admits a new TCP client. Entries equal to the newcomer under Conexion.Equals are removed
		/// first; the loop repeats because DesconectarCliente removes only one match per call. The
		/// client is then accepted only while the count is below the licence limit: with a limit of
		/// 2 and two other clients connected the result is false, but if one of those equals the
		/// newcomer it is dropped first, the count becomes 1 and the newcomer is accepted.
		/// </summary>
		public static bool ConectarCliente(Conexion cliente)
		{
			bool aceptado = false;

			//Se comprueban las conexiones activas en busca de alguna con la misma dirección IP. Si ha sido rechazada se desconecta el anterior
			while (ClientesConectados.Contains(cliente))
			{
				EscribirLog(cliente.IP + " - ConectarCliente-Desconecta clientes previos de la misma IP");
				Servicio_ComunicacionMovil.DesconectarCliente(cliente);
			}
			//Si no se ha superado el límite de dispositivos iniciamos la comunicación
			if (ClientesConectados.Count < MAX_CONEXIONES_LICENCIA)
			{
				//Agrega la conexión a la lista
				ClientesConectados.Add(cliente);
				aceptado = true;
			}
			return aceptado;
		}

		private void _ServidorTCP_ClienteConectado(Conexion c)
		{
			// Raised once the client has identified itself, so the resource id, IP and SIP port
			// shown in the window belong to a known device.
			InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.ATENCION, c.DispositivoIDRecurso.ToString(), c.DispositivoID, "", c.IP, Resources.Conexion_ClienteIdentificado);
			InterfazDispositivoConectado(c.DispositivoIDRecurso.ToString(), c.IP);
			this.InterfazDispositivoPuertoSip(c.DispositivoIDRecurso.ToString(), c.SipPort.ToString());
		}

		/// <summary>
		/// Removes the connection from ClientesConectados before closing it, so other code stops
		/// seeing it at once, then closes the socket, marks it to stop and aborts its thread. A
		/// connection not in the list returns at once, so a second call for the same client does
		/// nothing.
		/// </summary>
		public static void DesconectarCliente(Conexion cliente)
		{
			// Matching uses Equals, so a different but equal Conexion instance still removes the
			// instance that is registered.
			Conexion clienteCore = ClientesConectados.FirstOrDefault(x => x.Equals(cliente));
			if (clienteCore == null)
			{
				return;
			}

			ClientesConectados.Remove(clienteCore);
			try
			{
				clienteCore.ClienteTCP.Close();
				clienteCore.Desconectar = true;
				clienteCore.Thread.Abort();
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Finds the device by resource id when the connection identified itself (non-zero id),
		/// otherwise by IP. Clearing DireccionTCP and PuertoP2P is what the rest of the class reads
		/// as "disconnected": P2P calls, timeouts and door events skip such a device.
		/// </summary>
		private void _ServidorTCP_ClienteDesconectado(Conexion direccion)
		{
			Dispositivo q;
			//indicar que la presencia ya no se ve
			if (direccion.DispositivoIDRecurso != 0)
				q = GetDispositivo(x => x.IDRecurso == direccion.DispositivoIDRecurso);
			else
				q = GetDispositivo(x => (x.DireccionTCP != null) && (x.DireccionTCP.IP == direccion.IP));
			if (q != null)
			{
				q.DireccionTCP = null;
				q.PuertoP2P = 0;
				InterfazDispositivoDesconectado(q.IDRecurso.ToString());
			}
			else
			{
				InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.ERROR, "", "", "", direccion.IP, "Detectada desconexión de cliente desconocido");
			}
			// Logged for known and unknown clients alike; for an unknown client the id, identifier
			// and name columns are left empty.
			InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.ERROR, q != null ? q.IDRecurso.ToString() : "", q != null ? q.Identificador : "", q != null ? q.Nombre : "", direccion.IP, "Cliente desconectado.");
		}

		/// <summary>
		/// Both the generic message and the exception text are logged against the IP; the failed
		/// message itself is not written to the log.
		/// </summary>
		private void _ServidorTCP_MensajeEnviadoFallido(Conexion direccion, string mensaje, Exception ex)
		{
			InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.ERROR, "", "", "", direccion.IP, Resources.ErrorEnviandoMensaje);
			InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.ERROR, "", "", "", direccion.IP, ex.Message);
		}

		/// <summary>
		/// Raised when the connection limit is reached; a device still linked to that IP is
		/// unlinked so nothing more is sent to it through the refused connection.
		/// </summary>
		private void _ServidorTCP_ConexionRechazada(string ip)
		{
			InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.ERROR, "", "", "", ip, "Número de conexiones simultáneas excedido. Rechazando conexión");

			//Si existía un dispositivo con esa IP, evitar q se siga usando como cliente
			Dispositivo dispositivo = GetDispositivo(x => ((x.DireccionTCP != null) && (x.DireccionTCP.IP == ip)));
			if (dispositivo != null)
			{
				dispositivo.DireccionTCP = null;
				dispositivo.PuertoP2P = 0;
				InterfazDispositivoDesconectado(dispositivo.IDRecurso.ToString());
			}
		}

		#endregion Métodos que reflejan los eventos del servidor

		/// <summary>
		/// Reloads coding reasons and rooms, then rebuilds permissions for the worker of each
		/// connected device and resends a login-response, so the phones pick up new rooms, patients
		/// and reasons without logging in again. Any exception ends the loop for the remaining
		/// devices and is only logged.
		/// </summary>
		private void NotificarActualizacionPlazasYMotivos()
		{
			try
			{
				// The query is lazy: the connection state is read during the foreach, after the
				// lists below have been reloaded.
				IEnumerable<Dispositivo> dispositivosConectados = Servicio_ComunicacionMovil.ListaDispositivos.Where(x => (x.EstadoConexion == Dispositivo.TEstado.CONECTADO));


				using (var dc = new BDDataContext())
				{
					//Recargamos nueva lista de motivos
					LeerListaCodificaciones(dc);
					LeerListaHabitaciones(dc);

					foreach (var dispositivo in dispositivosConectados)
					{
						// First throws when the device's worker is not in the table, which sends
						// control to the catch for every remaining device.
						var trabajador = dc.TRA_Trabajadors.First(x => x.IDPersona == dispositivo.IDTrabajador);
						bool supervisorAlarmas, supervisorTareas, atiendeAlarmasMedico;
						bool codificaAlarmas, codificaTareas, seleccionaPacientes, veHabitacionesEnPacientes;
						this.ValidarPermisos(dc, trabajador, out supervisorAlarmas, out supervisorTareas, out atiendeAlarmasMedico, out codificaAlarmas, out codificaTareas, out seleccionaPacientes, out veHabitacionesEnPacientes);
						var usuario = this.ObtenerModeloRespuestaUsuario(trabajador.IDPersona, trabajador.PAC_Persona.NombreCompleto, trabajador.GetTipoTrabajador().ID, 
							codificaAlarmas, codificaAlarmasMedico: atiendeAlarmasMedico, codificaTareas, seleccionaPacientes, veHabitacionesEnPacientes);
						this._ServidorTCP.EnviarMensaje(dispositivo.DireccionTCP, new Envelope("login-response", usuario.ToJson()));
					}
				}

			}
			catch (Exception e)
			{
				PGLog.LogError("Servicio_ComunicacionMovil.NotificarActualizacionPlazasYMotivos: " + e.Message, e);
			}
		}

		/// <summary>
		/// Builds the payload the app receives at login: every known room with its patients, the
		/// coding reasons whose QuienLoTieneAsignado contains the worker type (the int is cast to
		/// SBA_TipoTrabajador.EnumTipoSistema), the two presence flags and the permission flags. If
		/// building fails the error is logged and null is returned.
		/// </summary>
		public User ObtenerModeloRespuestaUsuario(int id, string nombre, int tipoTrabajador, bool codificaAlarmas, bool codificaAlarmasMedico, bool codificaTareas, bool seleccionaPacientes, bool veHabitacionesEnPacientes)
		{
			User userResponse = null;

			try
			{
				//Cargamos motivos codificación
				userResponse = new User()
				{
					Id = id,
					Name = nombre,
					Rooms = ListaHabitaciones.Select(r => new Room()
					{
						Id = r.ID,
						Desc = r.Nombre,
						Patients = r.ListaPacientesEnHabitacion.Select(x => x.ToPatient()).ToList()

					}).ToList(),
					ActionReasons = Transformar(_ListaMotivosCodificacion.Where(x => x.QuienLoTieneAsignado.ContainsKey((SBA_TipoTrabajador.EnumTipoSistema)tipoTrabajador)).ToList()),
					RequiresPresencesToAttendAlarms = AtenderAlarmasSoloSiHayPresencia,
					RequiresPresencesToAttendTasks = AtenderTareasSoloSiHayPresencia,
					PuedeCodificarAlarmas = codificaAlarmas,
					PuedeCodificarAlarmasMedico = codificaAlarmasMedico,
					PuedeCodificarTareas = codificaTareas,
					PuedeSeleccionarPacientes = seleccionaPacientes,
					PuedeVerHabitacionEnSeleccionPacientes = veHabitacionesEnPacientes
				};
			}
			catch (Exception e)
			{
				PGLog.LogError("Servicio_ComunicacionMovil.ObtenerModeloRespuestaUsuario: " + e.Message, e);
			}

			return userResponse;
		}

		/// <summary>
		/// Collects the devices whose logged-in worker may see the notice according to
		/// ValidarSiDispositivoPuedeVerAviso, sharing one data context for all checks. On an
		/// exception it returns whatever it had collected up to that point.
		/// </summary>
		private List<Dispositivo> ObtenerDispositivosQueDebenNotificar(SAAviso aviso)
		{
			List<Dispositivo> lista = new List<Dispositivo>();

			try
			{
				using (var dc = new BDDataContext())
				{
					foreach (Dispositivo dispositivo in ListaDispositivos)
					{
						if (this.ValidarSiDispositivoPuedeVerAviso(aviso, dispositivo, dc))
						{
							lista.Add(dispositivo);
						}
					}
				}
			}
			catch(Exception ex)
			{
				PGLog.LogError(ex.Message, ex);
			}

			return lista;
		}

		/// <summary>
		/// Procesa los eventos recibidos del servidor o de los dispositivos.
		/// </summary>
		/// <param name="evento"></param>
		protected override void OnProcesarEvento(PGEvento evento)
		{
			// Every second each connected device whose connection Timeout is past is dropped:
			// DesconectarCliente closes the socket and removes it from ClientesConectados, and the
			// handler clears the device link and updates the window.
			if (evento is PGEvento_Timer1s)
			{
				foreach (Dispositivo d in ListaDispositivos)
				{
					if (d.EstadoConexion == Dispositivo.TEstado.CONECTADO)
					{
						if (DateTime.Now > d.DireccionTCP.Timeout)
						{
							InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.ERROR, d.IDRecurso.ToString(), d.Identificador, d.Nombre, d.DireccionTCP.IP, "Timeout en la comunicación!!");
							EscribirLog(d.DireccionTCP.IP + " - OnProcesarEvento Timeout- " + evento.NombreEvento + " - " + evento.Descripcion);
							// DireccionTCP is passed to both calls before the handler sets it to
							// null, so the order of these two lines must stay.
							DesconectarCliente(d.DireccionTCP);
							_ServidorTCP_ClienteDesconectado(d.DireccionTCP);
						}
					}
				}
			}
			else if (evento is PGEvento_Timer1m)
			{
				using (var dc = new BDDataContext())
				{
					//Cada 30 minutos volvemos a crear la lista de habitaciones por si alguna se asignó nuevo paciente.
					if (++cont_minutos_Hab >= MINUTOS_ACTUALIZACION_HABITACIONES)
					{
						cont_minutos_Hab = 0;
						LeerListaHabitaciones(dc);
						InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.INFO, "", "", "", "", Resources.ListaDeHabitacionesCargada);
					}

					//Actualizamos la configuración del servicio de alarmas
					ActualizarConfigServicioAlarmas(dc);
					EnviarPresenciasEnTiempoMaximoParaAtenderTareas(dc);
				}
			}
			else if (evento is ListaNotificacionesActivas)
			{
				// Only resends to devices whose pending flag is set; it does not rebuild the
				// notice list.
				NotificarEstadoAvisos();
			}
			else if (evento is NotificarAlarmaEnDispositivoMovil)
			{
				NotificarAlarmaEnDispositivoMovil ev = evento as NotificarAlarmaEnDispositivoMovil;
				InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.DEBUG, "", "", "", "", "Recibido evento NotificarAlarmaEnDispositivoMovil con ID " + ev.DisparoAviso.IDDisparoAviso);
				// Notices of type 3 become Alarma objects; a second event for an existing disparo
				// id is only logged, so the alarm is never built twice.
				if (ev.Aviso.IDTipoAviso == 3)
				{
					Alarma alarma = ListaAvisos.Alarmas.FirstOrDefault(x => (x.ID == ev.DisparoAviso.IDDisparoAviso));
					if (alarma == null)
					{

						InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.ATENCION, "", "", "", "", "Creando nueva alarma con ID " + ev.DisparoAviso.IDDisparoAviso);
						using (var dc = new BDDataContext())
						{
							//Asegurarnos de que la habitación se ha cargado en el sistema.
							if (ev.Aviso.IDZona != null)
							{
								Habitacion habitacion = ListaHabitaciones.FirstOrDefault(x => x.ID == ev.Aviso.IDZona.Value);
								if (habitacion == null)
								{
									habitacion = new Habitacion(dc, ev.Aviso.IDZona.Value, true);
									ListaHabitaciones.Add(habitacion);
								}
							}



							alarma = new Alarma(dc, ev.Aviso, ev.DisparoAviso, ev.AccionPendiente, ListaHabitaciones);
							// Actions already stored for this disparo are replayed onto the new
							// alarm so its state reflects work done before this event; each replay
							// passes a null pending action, and the current one is set afterwards.
							foreach (var bdAccionRealizada in dc.SBA_AccionRealizadas.Where(x => x.IDDisparoAviso == ev.DisparoAviso.IDDisparoAviso).ToList())
							{
								var accion = Servicio_AlarmasResidenciales.Servicio_AlarmasResidenciales.AccionRealizadaDeBD(bdAccionRealizada);
								alarma.ActualizarAviso(accion, null);
							}
							alarma.AccionPendiente = ev.AccionPendiente;
							alarma.NotificacionSonido = ev.NotificacionSonora;
							alarma.NotificacionVisual = ev.NotificacionVisual;
							// Alarm recipients come from the alarm rules in the database, whereas
							// task recipients come from per-worker visibility checks.
							alarma.ListaDispositivosNotificadores = GetListaDispositivosANotificarAlarma(ev.Aviso, null, dc);
						}
						ListaAvisos.Alarmas.Add(alarma);
						NotificarEstadoAvisos();
					}
					else
					{
						InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.ERROR, "", "", "", "", "Ya existía una alarma con ID " + ev.DisparoAviso.IDDisparoAviso);
					}
				}
				else if (ev.Aviso.IDTipoAviso == 2)
				{
					// Notices of type 2 become Tarea objects; an existing task with the same id is
					// left unchanged without logging.
					Tarea tarea = ListaAvisos.Tareas.FirstOrDefault(x => x.ID == ev.DisparoAviso.IDDisparoAviso);
					if (tarea == null)
					{
						InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.INFO, "", "", "", "", "Creando nueva tarea con ID " + ev.DisparoAviso.IDDisparoAviso);
						using (var dc = new BDDataContext())
						{
							tarea = new Tarea(dc, ev.Aviso, ev.AccionPendiente, ListaHabitaciones);
						}
						ListaAvisos.Tareas.Add(tarea);
						// Recipients are chosen after the task is in the list and before it is
						// marked modified and the notification round runs.
						tarea.ListaDispositivosNotificadores = ObtenerDispositivosQueDebenNotificar(ev.Aviso);
						tarea.IndicarTareaModificada();

						NotificarEstadoAvisos();
					}
				}
			}
			else if (evento is PAComun.Clases.Areas.SistemaAvisos.Eventos.SAEvento_DisparoAvisoFinalizado)
			{
				// Any failure while handling a finished notice is ignored by the empty catch at
				// the end of this branch.
				try
				{
					PAComun.Clases.Areas.SistemaAvisos.Eventos.SAEvento_DisparoAvisoFinalizado ev = evento as PAComun.Clases.Areas.SistemaAvisos.Eventos.SAEvento_DisparoAvisoFinalizado;
					InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.DEBUG, "", "", "", "", "Recibido evento AvisoFinalizado con ID " + ev.DisparoAviso.IDDisparoAviso);
					if (ev.Aviso.IDTipoAviso == 3)
					{
						// The finished alarm is marked modified, removed from ListaAvisos and a
						// notification round follows; an id not in the list is ignored.
						Alarma alarma = ListaAvisos.Alarmas.FirstOrDefault(x => (x.ID == ev.DisparoAviso.IDDisparoAviso));
						if (alarma != null)
						{
							alarma.IndicarAlarmaModificada();//para que lo envie por última vez a todos los moviles qu estaban atendiendo la alarma
							ListaAvisos.Alarmas.Remove(alarma);
							InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.INFO, "", "", "", "", "Aviso finalizado con ID " + ev.DisparoAviso.IDDisparoAviso);
							NotificarEstadoAvisos();
						}
					}
					else if (ev.Aviso.IDTipoAviso == 2)
					{
						var tarea = ListaAvisos.Tareas.FirstOrDefault(x => x.ID == ev.DisparoAviso.IDDisparoAviso);
						if (tarea != null)
						{
							tarea.IndicarTareaModificada();//para que lo envie por última vez a todos los moviles qu estaban atendiendo la alarma
							ListaAvisos.Tareas.Remove(tarea);
							InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.INFO, "", "", "", "", "Aviso finalizado con ID " + ev.DisparoAviso.IDDisparoAviso);
							NotificarEstadoAvisos();
						}
					}
				}
				catch { }
			}
			else if (evento is SAEvento_NuevaAccionPendiente)
			{
				SAEvento_NuevaAccionPendiente ev = (SAEvento_NuevaAccionPendiente)evento;
				InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.DEBUG, "", "", "", "", global::Servicio_ComunicacionMovil.Properties.Resources.RecibidoEventoNuevaAccionPendienteConID + ev.AccionPendiente.DisparoAviso.IDDisparoAviso);
				// Alarms need a zone to be tied to a room, so a non-task notice without one is
				// rejected; tasks may arrive without a zone.
				if ((ev.Aviso.IDZona == null) && (ev.Aviso.IDTipoAviso != 2))
				{
					InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.ERROR, "", "", "", "", global::Servicio_ComunicacionMovil.Properties.Resources.NoHaLlegadoLaZonaAsociadaAlAvisoConID + ev.AccionPendiente.DisparoAviso.IDDisparoAviso);
					return;
				}
				//crear un aviso en el sistema
				if (ev.Aviso.IDTipoAviso == 2)
				{
					// A task is only created here when none with the same disparo id exists; later
					// pending actions for an existing task change nothing in this branch.
					Tarea tarea = ListaAvisos.Tareas.FirstOrDefault(x => x.ID == ev.AccionPendiente.DisparoAviso.IDDisparoAviso);
					if (tarea == null)
					{
						InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.ATENCION, "", "", "", "", global::Servicio_ComunicacionMovil.Properties.Resources.CreandoTareaConID + ev.AccionPendiente.DisparoAviso.IDDisparoAviso);
						using (var dc = new BDDataContext())
						{
							tarea = new Tarea(dc, ev.Aviso, ev.AccionPendiente, ListaHabitaciones);
						}
						
						ListaAvisos.Tareas.Add(tarea);
						tarea.ListaDispositivosNotificadores = ObtenerDispositivosQueDebenNotificar(ev.Aviso);
						tarea.IndicarTareaModificada();
						NotificarEstadoAvisos();
					}
				}
				else if (ev.Aviso.IDTipoAviso == 3)
				{
					Alarma alarma = ListaAvisos.Alarmas.FirstOrDefault(x => x.ID == ev.AccionPendiente.DisparoAviso.IDDisparoAviso);

					if (alarma != null)
					{
						InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.DEBUG, "", "", "", "", global::Servicio_ComunicacionMovil.Properties.Resources.ActualizandoElEstadoDeLaAlarmaConID + ev.AccionPendiente.DisparoAviso.IDDisparoAviso);
						// With no performed actions there is nothing to apply, so the handler
						// returns without a notification round.
						if (ev.AccionesRealizadas.Count == 0)
						{
							return;
						}
						//Actualizar el aviso.
						alarma.ActualizarAviso(ev.AccionesRealizadas.OrderBy(x => x.Fecha).Last(), ev.AccionPendiente);
						InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.DEBUG, "", "", "", "", global::Servicio_ComunicacionMovil.Properties.Resources.AvisoConID + ev.AccionPendiente.DisparoAviso.IDDisparoAviso + global::Servicio_ComunicacionMovil.Properties.Resources.ActualizadoAlEstado + alarma.Estado.Descripcion);
						NotificarEstadoAvisos();
					}
					else
					{
						// When no alarm exists, an acceptance-type pending action is ignored
						// silently, while any other type is logged as an error.
						if (ev.AccionPendiente.IDTipoAccion != SAAccion_Pendiente.INT_TipoAccion_Aceptacion)
						{
							InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.ERROR, "", "", "", "", global::Servicio_ComunicacionMovil.Properties.Resources.NoExisteUnaAlarmaConID + ev.AccionPendiente.DisparoAviso.IDDisparoAviso);
							return;
						}
					}
				}
			}
			else if (evento is PAEvento_NotificacionCambio)
			{
				// Only a change of coding reasons triggers the resend; other kinds of change
				// notification are ignored by this service.
				if (((PAEvento_NotificacionCambio)evento).Tipo == PAComun.Clases.PAEvento_NotificacionCambio.TipoNotificacion.MotivosCodificacion)
				{
					InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.ATENCION, "", "", "", "", Resources.DetectadoCambioEnLaListaDeMotivosDeCodificación);
					NotificarActualizacionPlazasYMotivos();
					InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.INFO, "", "", "", "", Resources.ListaDeMotivosDeCodificaciónActualizada);
				}
				return;
			}
			else if (evento is PAEvento_NotificarEstadoPresencias)
			{
				InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.DEBUG, "", "", "", "", Resources.ActualizandoElEstadoDeLasPresencias);
				PAEvento_NotificarEstadoPresencias evP = evento as PAEvento_NotificarEstadoPresencias;
				switch (evP.Accion)
				{
					// Inicio and InicioActualizado carry a full snapshot: every room is cleared,
					// each presence inserted, then every room notified, so presences missing from
					// the snapshot disappear.
					case PAEvento_NotificarEstadoPresencias.TipoAccion.Inicio:
					case PAEvento_NotificarEstadoPresencias.TipoAccion.InicioActualizado:
						{
							ListaHabitaciones.ForEach(x => x.ResetPresencias());
							using (var dc = new BDDataContext())
							{
								evP.ListaPresencias.ForEach(x => this.InsertarPresencias(x, dc));
							}								
							foreach (Habitacion h in ListaHabitaciones) NotificarCambioPresencia(h);
							break;
						}
					// Nueva adds a single presence; InsertarPresencias itself notifies the rooms
					// where the presence was new.
					case PAEvento_NotificarEstadoPresencias.TipoAccion.Nueva:
						{
							using (var dc = new BDDataContext())
							{
								InsertarPresencias(evP.PresenciaModificada, dc);
							}
						}
						break;
					// EliminarUltima removes the presence described by PresenciaModificada and
					// notifies that room.
					case PAEvento_NotificarEstadoPresencias.TipoAccion.EliminarUltima:
						{
							EliminarPresencia(evP.PresenciaModificada);
							break;
						}
				}
				return;
			}
			else if (evento is EfectuarLlamadaCrearDireccionP2P)
			{
				bool hayQueEnviar = false;
				EfectuarLlamadaCrearDireccionP2P ev = (EfectuarLlamadaCrearDireccionP2P)evento;

				foreach (string s in ev.ListaExtensionesACrear)
				{
					string extension = "";
					if (s.Contains("@"))
					{
						// For "201@host" the part before the @ is kept, giving "201"; a bare
						// extension is compared as given, without Trim.
						extension = s.Trim().Split('@')[0];
					}
					else
					{
						extension = s;
					}

					Dispositivo d = ListaDispositivos.FirstOrDefault(x => x.Extension == extension);

					if (d != null)
					{
						if ((d.DireccionTCP != null) && (d.PuertoP2P > 0))
						{
							string dispositivo = String.Format("{0}@{1}:{2}", extension, d.DireccionTCP.IP, d.PuertoP2P);
							ev.EventoEfectuarLlamada.Extensiones.Add(new PAComun.ServicioTelefonia.EfectuarLlamada.ExtensionLlamada(dispositivo, false));
							// Runs once per matching device; since the result has no spaces and no
							// characters from the accented list, applying it again leaves the text
							// unchanged.
							ev.EventoEfectuarLlamada.TextoLlamada = TransformarTexto(ev.EventoEfectuarLlamada.TextoLlamada);
							hayQueEnviar = true;

						}
					}
				}

				if (hayQueEnviar)
				{
					Servidor.EnviarEvento(this, ev.EventoEfectuarLlamada);
				}
			}
			else if (evento is PGEvento_CambioPlaza)
			{
				// A change of places resends login-response to connected devices so their room and
				// patient lists follow it.
				NotificarActualizacionPlazasYMotivos();
				InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.INFO, "", "", "PGEvento_CambioPlaza", "", "Se notifica cambio en plazas");
			}
			else if (evento is PGEvento_AperturaPuerta)
			{
				// Door opening: the opened resource's zone is matched to a device whose connection
				// RoomID equals it. If the person opening is already the device's worker and the
				// event is not login-only, a logout-request is sent; otherwise that person is
				// logged in by PIN and receives rooms, reasons, notices and presences.
				using (var dc = new BDDataContext())
				{
					int idRecurso = ((PGEvento_AperturaPuerta)evento).IDRecurso;
					var recurso = dc.REC_Recursos.Where(x => x.ID.Equals(idRecurso)).FirstOrDefault();
					if (recurso != null)
					{
						Dispositivo disp = ListaDispositivos.Where(x => x.DireccionTCP != null && x.DireccionTCP.RoomID.Equals(recurso.IDZona)).FirstOrDefault();
						if (disp != null)
						{
							int idUsuario = ((PGEvento_AperturaPuerta)evento).IDPersona;
							// A device still linked to the room but marked disconnected receives
							// nothing.
							if (disp.EstadoConexion == Dispositivo.TEstado.DESCONECTADO)
								return;
							if (disp.IDTrabajador.Equals(idUsuario) && ((PGEvento_AperturaPuerta)evento).SoloInicioSesion == false)
							{
								Envelope logoutRequest = new Envelope("logout-request");
								logoutRequest.Content = idUsuario.ToString();
								_ServidorTCP.EnviarMensaje(disp.DireccionTCP, logoutRequest);
							}
							else
							{
								var persona = dc.PAC_Personas.Where(x => x.ID.Equals(idUsuario)).FirstOrDefault();
								Envelope envelope = new Envelope("login-response");
								if (persona != null)
								{
									// Login returns null for an unknown PIN, a worker without
									// type, or no permission; nothing is sent to the device then.
									PersonalSanitario personal = this.Login(disp, persona.PIN);
									if (personal == null)
										return;
									var user = this.ObtenerModeloRespuestaUsuario(personal?.ID ?? 0, personal?.Nombre ?? string.Empty, personal.IdTipoPersonal, personal.PuedeCodificarAlarmas, personal.PuedeAtenderAlarmasMedico,  personal.PuedeCodificarTareas, personal.PuedeSeleccionarPacientes, personal.PuedeVerHabitacionEnSeleccionPacientes);
									// Unlike the resend after place or reason changes, this
									// payload carries the person's PIN.
									user.PIN = persona.PIN;
									this.InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.INFO, disp.IDRecurso.ToString(), disp.Identificador, disp.Nombre, disp.DireccionTCP.IP, $"Enviando {user.ActionReasons.Where(x => x.AsignadoParaAlarmas).Count()} motivos de codificación de alarmas");
									this.InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.INFO, disp.IDRecurso.ToString(), disp.Identificador, disp.Nombre, disp.DireccionTCP.IP, $"Enviando {user.ActionReasons.Where(x => x.AsignadoParaTareas).Count()} motivos de codificación de tareas");
									envelope.Content = JsonConvert.SerializeObject(user);
									_ServidorTCP.EnviarMensaje(disp.DireccionTCP, envelope);
									NotificarEstadoAvisosDispositivo(disp);
									// Sends presences to every connected device, not only the one
									// just logged in.
									this.EnviarPresenciasEnTiempoMaximoParaAtenderTareas(dc);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Strips accents by position: the character found at index i of conAcentos is replaced by
		/// the one at index i of sinAcentos, so both strings must keep the same length (34) and
		/// order. Spaces then become dots: "Llamada Ñandú" gives "Llamada.Nandu".
		/// </summary>
		private string TransformarTexto(string textoOriginal)
		{
			string conAcentos = "áàäéèëíìïóòöúùuñÁÀÄÉÈËÍÌÏÓÒÖÚÙÜÑçÇ";
			string sinAcentos = "aaaeeeiiiooouuunAAAEEEIIIOOOUUUNcC";

			// The capacity equals the input length because each character is replaced by exactly
			// one.
			System.Text.StringBuilder texto = new System.Text.StringBuilder(textoOriginal.Length);

			int pos;
			foreach (char c in textoOriginal)
			{
				pos = conAcentos.IndexOf(c);
				if (pos > -1)
				{
					texto.Append(sinAcentos.Substring(pos, 1));
				}
				else
				{
					texto.Append(c);
				}
			}

			return texto.Replace(' ', '.').ToString();
		}

		/// <summary>
		/// Lee la lista de dispositivos moviles.
		/// </summary>
		/// <param name="dc">Conexión con la base de datos</param>
		private void LeerDispositivosMoviles(BDDataContext dc)
		{
			// The registry is rebuilt from scratch, so connection links held by the old entries
			// are dropped.
			ListaDispositivos.Clear();
			//Carga de la BD los recursos de tipo movil que todavía no han estado conectados
			foreach (var bd in dc.REC_Recursos.Where(x => (x.IDTipoRecurso == -77)))
			{
				var configuracionMovil = (PAComun.ConfiguracionRecursosXML.DispositivoMovil)bd.LeerConfiguracion();
				if (configuracionMovil == null)
				{
					InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.ERROR, bd.ID.ToString(), "", bd.Nombre, "", Resources.ElRecursoDeLaBDNoTieneConfiguraciónAsociada);
				}
				else
				{
					//Añade el dispositivo sin ninguna referencia IP
					Dispositivo d = new Dispositivo();
					d.IDRecurso = bd.ID;
					d.Identificador = configuracionMovil.Identificador;
					d.Nombre = bd.Nombre;
					d.Extension = configuracionMovil.Telefono;
					ListaDispositivos.Add(d);
					InterfazNuevoDispositivo(d.IDRecurso.ToString(), d.Identificador, d.Nombre);
				}
			}
		}

		/// <summary>
		/// Rebuilds rooms in a fixed order: zones of type 1 (flag false), then types 34 and 32
		/// (flag true), then the zone of every terminal resource that has one. The list is empty
		/// while this runs.
		/// </summary>
		private void LeerListaHabitaciones(BDDataContext dc)
		{
			ListaHabitaciones.Clear();

			//Añadimos habitaciones residenciales
			List<PLA_Zona> plaZonas = dc.PLA_Zonas.ToList();
			foreach (var zona in from x in plaZonas where x.IDTipoZona == 1 select x)
			{
				Habitacion h = new Habitacion(dc, zona.ID, false);
				ListaHabitaciones.Add(h);
			}

			//Añadimos habitaciones de tipo box
			foreach (var zona in from x in plaZonas where x.IDTipoZona == 34 select x)
			{
				Habitacion h = new Habitacion(dc, zona.ID, true);
				ListaHabitaciones.Add(h);
			}

			//Añadimos habitaciones con terminales en sala de alarmas y médico
			foreach (var zona in from x in plaZonas where x.IDTipoZona == 32 select x)
			{
				Habitacion h = new Habitacion(dc, zona.ID, true);
				ListaHabitaciones.Add(h);
			}

			// Añadimos habitaciones de recursos terminal que tengan zona asociada
			foreach (var terminal in dc.REC_Recursos.Where(x => GlobalVariables.ListaTiposRecursoTerminal.Contains(x.IDTipoRecurso)))
			{
				// A terminal is skipped when some room already has it as IDTerminal, so a terminal
				// already covered by a zone room does not add a second room.
				if (terminal.IDZona != null && !ListaHabitaciones.Any(x => x.IDTerminal == terminal.ID))
				{
					Habitacion h = new Habitacion(dc, terminal.IDZona.Value, true);
					ListaHabitaciones.Add(h);
				}
			}
		}

		/// <summary>
		/// Reads all coding reasons, keeps the active ones and drops any that
		/// SAMotivoCodificacion.DeBD cannot build.
		/// </summary>
		private void LeerListaCodificaciones(BDDataContext conexionDatos)
		{
			//Limpiamos la lista actual y cargamos los motivos activos
			_ListaMotivosCodificacion.Clear();
			foreach (SBA_TipoMotivoAccion reason in conexionDatos.SBA_TipoMotivoAccions.ToList<SBA_TipoMotivoAccion>())
			{
				if (reason.Activo == true)
				{
					var motivo = SAMotivoCodificacion.DeBD(reason, null, true);
					if (motivo != null)
						_ListaMotivosCodificacion.Add(motivo);
				}
			}
		}

		#region Enviar a los avisos a los dispositivos móviles

		/// <summary>
		/// Calls the per-device sender for every registered device; the filtering by connection and
		/// pending flag happens there.
		/// </summary>
		private void NotificarEstadoAvisos()
		{
			foreach (Dispositivo d in ListaDispositivos)
			{
				NotificarEstadoAvisosDispositivo(d);
			}
		}

		/// <summary>
		/// Sends only to a connected device whose pending flag is set, then clears the flag, so a
		/// further call sends nothing until something sets TieneNotificacionesPendientes again, as
		/// NotificarCambioPresencia does.
		/// </summary>
		public void NotificarEstadoAvisosDispositivo(Dispositivo disp)
		{
			if (disp.EstadoConexion == Dispositivo.TEstado.DESCONECTADO) return;
			if (!disp.TieneNotificacionesPendientes) return;

			SocketObject aviso = GetListaAvisosPorDispositivo(disp);
			this.InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.INFO, disp.IDRecurso.ToString(), disp.Identificador, disp.Nombre, disp.DireccionTCP.IP, string.Format(global::Servicio_ComunicacionMovil.Properties.Resources.NotificandoListaDeAlarmas, aviso.Alarmas.Count, aviso.Tareas.Count));
			_ServidorTCP.EnviarMensaje(disp.DireccionTCP, new Envelope("socket-object", aviso.ToJson()));
			disp.TieneNotificacionesPendientes = false;
		}

		/// <summary>
		/// A device gets the alarms listing it as recipient whose assigned worker
		/// PuedeRecibirAlarma accepts, and the tasks listing it whose destination workers
		/// PuedeRecibirTarea accepts. Both are sorted by state id and then by ascending priority:
		/// two alarms in the same state with priorities 3 and 1 are sent as 1, 3.
		/// </summary>
		private SocketObject GetListaAvisosPorDispositivo(Dispositivo disp)
		{
			return new SocketObject()
			{
				Alarmas = ListaAvisos.Alarmas
				.Where(x =>
						(x.ListaDispositivosNotificadores.Contains(disp) &&
						disp.PuedeRecibirAlarma(x.IDTrabajadorAsignado)))
				.OrderBy(x => x.Estado.IDEstado)
				.ThenBy(x => x.Prioridad)
				.ToList(),

				Tareas = ListaAvisos.Tareas.Where(x => x.ListaDispositivosNotificadores.Contains(disp) && disp.PuedeRecibirTarea(x.ListaTrabajadoresDestino))
				.OrderBy(x => x.Estado.IDEstado)
				.ThenBy(x => x.Prioridad)
				.ToList()
			};
		}

		/// <summary>
		/// Converts each reason in order with the flags false and true; an empty list gives an
		/// empty list.
		/// </summary>
		public static List<ActionReason> Transformar(List<SAMotivoCodificacion> motivos)
		{
			List<ActionReason> motivosConvertidos = new List<ActionReason>();

			foreach (SAMotivoCodificacion motivo in motivos)
			{
				motivosConvertidos.Add(ActionReason.DeSAMotivoCodificacion(motivo, false, true));
			}

			return motivosConvertidos;
		}

		#endregion Enviar alarmas a los dispositivos móviles

		/// <summary>
		/// Obtiene la lista de dispositivos a los que hay que notificar una alarma.
		/// </summary>
		/// <param name="aviso">Aviso del que se extraen las reglas.</param>
		/// <param name="idTipoAlarma">Tipo de alarma para filtrar las reglas.</param>
		/// <param name="dc">Conexión con la base de datos</param>
		/// <returns>Devuelve los dispositivos a los que hay que notificar</returns>
		private List<Dispositivo> GetListaDispositivosANotificarAlarma(SAAviso aviso, int? idTipoAlarma, BDDataContext dc)
		{
			List<Dispositivo> listaDispositivos = new List<Dispositivo>();

			//Sacar todas las reglas de la BD para establecer a quién hay que notificar el aviso
			var reglas = dc.SAT_ReglaAccionesDeAlama(aviso.Origen.ID, aviso.IDZona, idTipoAlarma).OrderBy(x => x.Orden);
			foreach (var regla in reglas)
			{
				//Si no tiene configuración significa que es una regla a la que no hay que notificar
				if (regla.Configuracion != null)
				{
					//Se obtiene la configuración básica de la regla
					ConfiguracionAccionesAlarma reglaConfig = (ConfiguracionAccionesAlarma)PGObjetoSerializableXML.Deserializar(regla.Configuracion.ToString());
					var dispositivosMoviles = reglaConfig.AccionesAlarma.Where(x => x is AccionAlarma_EnviarDispositivoMovil);
					if (dispositivosMoviles.Count() > 0)
					{
						foreach (AccionAlarma_EnviarDispositivoMovil accion in dispositivosMoviles)
						{
							foreach (int movil in accion.Dispositivos)
							{
								Dispositivo d = this.GetDispositivo(x => x.IDRecurso == movil);

								if ((d != null) && !listaDispositivos.Contains(d))
								{
									listaDispositivos.Add(d);
								}
							}
						}
					}
				}
			}

			return listaDispositivos;
		}

		/// <summary>
		/// Rebuilds the live alarms and tasks after a start. Alarms are kept only when the rules
		/// name at least one device; tasks are given every registered device and filtered per
		/// worker at send time. A failure in one notice is swallowed so the rest still load, and a
		/// single notification round follows.
		/// </summary>
		private void RecuperarAvisosBD(BDDataContext dc)
		{
			//Recuperamos la lista de avisos de la base de datos
			//  Alarmas inconclusas (HistorialAlarmas vivo )
			//  Actualizar el estado a los últimos y sacar info detallada.

			var tiposAlarma = dc.SBA_TipoAlarmas.ToList();
			// Live notices, disparos and their performed and pending actions are each loaded in
			// one query and then filtered in memory for each notice.
			var history = dc.SBA_Avisos.Where(a => a.Vivo == true).ToList();
			var disparos = dc.SBA_DisparoAvisos.Where(d => d.Vivo == true).ToList();
			var accionesRealizadas = dc.SBA_AccionRealizadas.Where(a => a.SBA_DisparoAviso.Vivo).ToList();
			var accionesPendientes = dc.SBA_AccionPendientes.Where(a => a.SBA_DisparoAviso.Vivo).ToArray();
			foreach (var bdAviso in history)
			{
				try
				{
					var aviso = SAAviso.DeBD(bdAviso, null);

					if (aviso.IDTipoAviso == 3)//si es una alarma
					{
						//Tipo de alarma con la misma prioridad que el aviso; si no hay ninguno se usa el tipo 1
						var tipo = tiposAlarma.FirstOrDefault(x => x.Prioridad == bdAviso.Prioridad);
						if (tipo == null)
						{
							tipo = tiposAlarma.FirstOrDefault(x => x.ID == 1);
						}
						var dispositivos = this.GetListaDispositivosANotificarAlarma(aviso, tipo.ID, dc);
						// An alarm whose rules name no registered device is not loaded at all.
						if (dispositivos.Count > 0)
						{
							foreach (var disparo in disparos.Where(x => x.IDAviso == bdAviso.ID))
							{
								var disp = new SADisparoAviso();
								disp.Fecha = disparo.Fecha;
								disp.IDAviso = disparo.IDAviso;
								disp.IDDisparoAviso = disparo.ID;

								List<SAAccion_Realizada> historialAcciones = new List<SAAccion_Realizada>();
								foreach (var bdAccionRealizada in accionesRealizadas.Where(x => x.IDDisparoAviso == disparo.ID))
								{
									historialAcciones.Add(Servicio_AlarmasResidenciales.Servicio_AlarmasResidenciales.AccionRealizadaDeBD(bdAccionRealizada));
								}

								//obtenemos la acción pendiente del objeto
								SAAccion_Pendiente accionPendiente = null;
								// Only the first pending action of each disparo is kept.
								var accAux = accionesPendientes.FirstOrDefault(x => x.IDDisparoAviso == disparo.ID);

								if (accAux != null)
								{
									accionPendiente = Servicio_AlarmasResidenciales.Servicio_AlarmasResidenciales.AccionPendienteDeBD(accAux);
								}

								var alarma = new Alarma(dc, aviso, disp, historialAcciones, accionPendiente, ListaHabitaciones);
								alarma.ListaDispositivosNotificadores = dispositivos;
								alarma.IndicarAlarmaModificada();
								ListaAvisos.Alarmas.Add(alarma);
							}
						}
					}
					else
					{
						foreach (var disparo in disparos.Where(x => x.IDAviso == bdAviso.ID))
						{
							var disp = new SADisparoAviso();
							disp.Fecha = disparo.Fecha;
							disp.IDAviso = disparo.IDAviso;
							disp.IDDisparoAviso = disparo.ID;

							List<SAAccion_Realizada> historialAcciones = new List<SAAccion_Realizada>();
							foreach (var bdAccionRealizada in accionesRealizadas.Where(x => x.IDDisparoAviso == disparo.ID))
							{
								historialAcciones.Add(Servicio_AlarmasResidenciales.Servicio_AlarmasResidenciales.AccionRealizadaDeBD(bdAccionRealizada));
							}

							//obtenemos la acción pendiente del objeto
							SAAccion_Pendiente accionPendiente = null;
							var accAux = accionesPendientes.FirstOrDefault(x => x.IDDisparoAviso == disparo.ID);

							if (accAux != null)
							{
								accionPendiente = Servicio_AlarmasResidenciales.Servicio_AlarmasResidenciales.AccionPendienteDeBD(accAux);
							}

							var tarea = new Tarea(dc, aviso, accionPendiente, ListaHabitaciones);
							ListaAvisos.Tareas.Add(tarea);
							// ToList gives each task its own copy of the device list, so Login and
							// Logout can add or remove devices per task without affecting the
							// others.
							tarea.ListaDispositivosNotificadores = ListaDispositivos.ToList();
							tarea.IndicarTareaModificada();
						}
					}
				}
				catch
				{
				}
			}

			//Mandar notificación a todos los dispositivos de las alarmas recuperadas.
			NotificarEstadoAvisos();
		}

		#region Gestionar Login/logout

		/// <summary>
		/// Supervisors global or local get both supervisor flags; other workers get each flag from
		/// membership in the supervisor group configured for notice types 3 (alarms) and 2 (tasks).
		/// The touch-screen permissions -18 and -19 of the worker type give the patient flags. The
		/// coding flags are OR-ed across the worker's groups: if group A codes tasks and group B
		/// attends alarms, both flags end up true.
		/// </summary>
		private void ValidarPermisos(BDDataContext dc, TRA_Trabajador trabajador,
			out bool supervisorAlarmas,
			out bool supervisorTareas,
			out bool atiendeAlarmasMedico,
			out bool codificaAlarmas,
			out bool codificaTareas,
			out bool seleccionaPacientes,
			out bool veHabitacionesEnPacientes)
		{
			supervisorTareas = supervisorAlarmas = atiendeAlarmasMedico = false;
			codificaTareas = false;
			codificaAlarmas = false;
			seleccionaPacientes = false;
			veHabitacionesEnPacientes = false;

			var listaGruposTrabajador = trabajador.ListaGruposTrabajadores;

			if (trabajador.EsSupervisorGlobal || trabajador.EsSupervisorLocal)
			{
				supervisorAlarmas = supervisorTareas = true;
			}
			else
			{
				// Notice type 3 is the one the event handlers turn into Alarma objects.
				SAConfiguracionTipoAviso configTipoAviso =
					dc.SBA_TipoAvisos.Where(x => x.ID.Equals(3))
					.FirstOrDefault()
					.LeerConfiguracion();

				if (configTipoAviso.IDGrupoSupervisor != null &&
					listaGruposTrabajador.Any(x => x.ID == configTipoAviso.IDGrupoSupervisor.Value))
				{
					supervisorAlarmas = true;
				}

				// Notice type 2 is the one turned into Tarea objects.
				configTipoAviso =
					dc.SBA_TipoAvisos.Where(x => x.ID.Equals(2))
					.FirstOrDefault()
					?.LeerConfiguracion();

				if (configTipoAviso.IDGrupoSupervisor != null &&
					listaGruposTrabajador.Any(x => x.ID == configTipoAviso.IDGrupoSupervisor.Value))
				{
					supervisorTareas = true;
				}
			}

			//Otorga permiso para seleccionar pacientes si dispone del tipo de trabajador con permiso -18 en Pantalla Tactil
			seleccionaPacientes = trabajador.GetTipoTrabajador().SBA_PantallaTactilPermiso_TipoTrabajadors
					.Any(x => x.IDTipoPermisoPantallaTactil == -18);
			//Otorga permiso para ver habitación en el listado de pacientes si dispone del permiso -19
			veHabitacionesEnPacientes = trabajador.GetTipoTrabajador().SBA_PantallaTactilPermiso_TipoTrabajadors
					.Any(x => x.IDTipoPermisoPantallaTactil == -19);

			//Validamos si tiene alguno de los roles asociados con su aplicación.
			foreach (TRA_GrupoTrabajador grupo in listaGruposTrabajador)
			{
				try
				{
					// En caso de que no tenga configuración lo salta
					if (grupo.SAT_GrupoTrabajadors.Count == 0)
						continue;

					ConfiguracionGrupoTrabajador config_grupo = grupo.SAT_GrupoTrabajadors.First().LeerConfiguracion();

					atiendeAlarmasMedico = atiendeAlarmasMedico || config_grupo.PuedeAtenderAlarmasMedico;
					codificaTareas = codificaTareas || config_grupo.PuedeCodificarTareas;
					codificaAlarmas = codificaAlarmas || config_grupo.PuedeAtenderAlarmas;
				}
				catch (Exception) { }
			}
		}

		/// <summary>
		/// Wraps ValidarPermisos and packs the flags with the worker's id, full name and type name
		/// into a PersonalSanitario.
		/// </summary>
		private PersonalSanitario ValidarPermisosUsuario(BDDataContext dc, Dispositivo d, TRA_Trabajador trabajador, SBA_TipoTrabajador tipoTrabajador)
		{
			bool supervisorAlarmas, supervisorTareas, atiendeAlarmasMedico;
			bool codificaAlarmas, codificaTareas, seleccionaPacientes, veHabitacionesEnPacientes;
			this.ValidarPermisos(dc, trabajador, out supervisorAlarmas, out supervisorTareas, out atiendeAlarmasMedico, out codificaAlarmas, out codificaTareas, out seleccionaPacientes, out veHabitacionesEnPacientes);
			return new PersonalSanitario(trabajador.PAC_Persona.ID, trabajador.PAC_Persona.NombreCompleto, tipoTrabajador.Nombre, supervisorAlarmas, supervisorTareas, atiendeAlarmasMedico, codificaAlarmas, codificaTareas, seleccionaPacientes, veHabitacionesEnPacientes);
		}

		/// <summary>
		/// Registra una presencia en las alarmas de la habitación del terminal
		/// </summary>
		private void InsertarPresencias(SAPresencia presencia, BDDataContext dc)
		{
			int idPersonal = 0;
			string nombre = "";
			string tipoPersonal = "2";

			if (presencia.IdTrabajador != 0)
			{
				idPersonal = presencia.IdTrabajador;
				var persona = dc.PAC_Personas.FirstOrDefault(x => x.ID == presencia.IdTrabajador);
				if (persona != null)
				{
					nombre = persona.NombreCompleto;
				}
				if (persona.TRA_Trabajador.GetTipoTrabajador() == null)
				{
					return;
				}
				bool supervisorAlarmas, supervisorTareas, atiendeAlarmasMedico;
				bool codificaAlarmas, codificaTareas, seleccionaPacientes, veHabitacionesEnPacientes;
				this.ValidarPermisos(dc, persona.TRA_Trabajador, out supervisorAlarmas, out supervisorTareas, out atiendeAlarmasMedico, out codificaAlarmas, out codificaTareas, out seleccionaPacientes, out veHabitacionesEnPacientes);
				if (atiendeAlarmasMedico)
				{
					tipoPersonal = "1";
				}
			}
			else if (presencia.TipoTrabajador == SBA_TipoTrabajador.EnumTipoSistema.Enfermeria)
			{
				idPersonal = -2;
				nombre = "Enfermera sin identificar";
			}
			else if (presencia.TipoTrabajador == SBA_TipoTrabajador.EnumTipoSistema.Medico)
			{
				idPersonal = -3;
				nombre = "Médico sin identificar";
				tipoPersonal = "1";
			}

			// Rooms are found by terminal id, so presences from a terminal not tied to any room
			// are dropped.
			Habitacion hab = ListaHabitaciones.FirstOrDefault(x => x.IDTerminal == presencia.IdTerminal);
			if (hab == null)
			{
				return;
			}

			foreach (Alarma alarma in ListaAvisos.Alarmas.Where(x => x.Habitacion.ID == hab.ID))
			{
				if (alarma.Habitacion.NuevaPresencia(new PersonalSanitario(idPersonal, nombre, tipoPersonal)))
				{
					NotificarCambioPresencia(alarma.Habitacion);
				}
			}
		}

		/// <summary>
		/// Elimina una presencia de la habitación del terminal
		/// </summary>
		private void EliminarPresencia(SAPresencia presencia)
		{
			Habitacion hab = ListaHabitaciones.FirstOrDefault(x => x.IDTerminal == presencia.IdTerminal);
			if (hab != null)
			{
				int? idPersonal = presencia.IdTrabajador == 0 ? (int?)null : presencia.IdTrabajador;
				if (idPersonal == null)
				{
					if (presencia.TipoTrabajador == SBA_TipoTrabajador.EnumTipoSistema.Enfermeria)
						idPersonal = -2;
					else if (presencia.TipoTrabajador == SBA_TipoTrabajador.EnumTipoSistema.Medico)
						idPersonal = -3;
				}

				if (idPersonal != null)
				{
					hab.EliminarPresencia(idPersonal.Value);
					NotificarCambioPresencia(hab);
				}
			}
		}

		/// <summary>
		/// Marca como modificadas las alarmas de la habitación y notifica a los dispositivos
		/// </summary>
		private void NotificarCambioPresencia(Habitacion hab)
		{
			foreach (Alarma alarma in ListaAvisos.Alarmas.Where(x => x.Habitacion.ID == hab.ID))
			{
				alarma.IndicarAlarmaModificada();
				foreach (Dispositivo d in alarma.ListaDispositivosNotificadores)
				{
					d.TieneNotificacionesPendientes = true;
				}
			}
			NotificarEstadoAvisos();
		}

		/// <summary>
		/// Username and password login: the stored password is compared with the result of
		/// PGContraseña.Encriptar on the given one. On success the first worker of the user is
		/// linked to the device, the window updated and the device's notices sent; an unknown login
		/// or a mismatch returns false.
		/// </summary>
		private bool Login(Dispositivo dispositivo, string login, string password)
		{
			using (var dc = new BDDataContext())
			{
				this.InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.INFO, dispositivo.IDRecurso.ToString(), dispositivo.Identificador, dispositivo.Nombre, dispositivo.DireccionTCP.IP, global::Servicio_ComunicacionMovil.Properties.Resources.RecibidaSolicitudDeLogin + login);
				var usuario = dc.PGT_Usuarios.FirstOrDefault(u => u.Login == login);

				// Username
				if (usuario == null)
				{
					this.InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.ERROR, dispositivo.IDRecurso.ToString(), dispositivo.Identificador, dispositivo.Nombre, dispositivo.DireccionTCP.IP, global::Servicio_ComunicacionMovil.Properties.Resources.NoHayUsuariosConEseLogin);
					return false;
				}

				// Password
				if (usuario.Password != PGContraseña.Encriptar(password))
				{
					this.InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.ERROR, dispositivo.IDRecurso.ToString(), dispositivo.Identificador, dispositivo.Nombre, dispositivo.DireccionTCP.IP, global::Servicio_ComunicacionMovil.Properties.Resources.LaContraseñaNoEsCorrecta);
					return false;
				}

				var trabajador = usuario.TRA_Trabajadors.FirstOrDefault();
				PersonalSanitario result = this.ValidarPermisosUsuario(dc, dispositivo, trabajador, trabajador.GetTipoTrabajador());

				// If the user has the right permissions...
				if (result != null)
				{
					dispositivo.Login(result);
					this.InterfazDispositivoLogin(dispositivo.IDRecurso.ToString(), trabajador.NombreCompleto);
					this.NotificarEstadoAvisosDispositivo(dispositivo);
				}
				else
				{
					this.InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.ERROR, dispositivo.IDRecurso.ToString(), dispositivo.Identificador, dispositivo.Nombre, dispositivo.DireccionTCP.IP, global::Servicio_ComunicacionMovil.Properties.Resources.ElUsuarioNoTienePermisos);
				}
				return result != null;
			}
		}
		/// <summary>
		/// PIN login: finds the first worker whose person has that PIN, requires a worker type,
		/// computes permissions and links the worker to the device. The link is also stored as a
		/// resource assignment in the database, and the device joins the recipients of tasks
		/// addressed to that worker. The PIN is masked in the log.
		/// </summary>
		public PersonalSanitario Login(Dispositivo dispositivo, string pin)
		{
			if (dispositivo == null)
			{
				this.InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.ERROR, "", "", "", "", global::Servicio_ComunicacionMovil.Properties.Resources.SolicitudDeLoginDesdeUnDispositivoNoConectado);
				return null;
			}

			using (var dc = new BDDataContext())
			{
				this.InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.INFO, dispositivo.IDRecurso.ToString(), dispositivo.Identificador, dispositivo.Nombre, dispositivo.DireccionTCP.IP, global::Servicio_ComunicacionMovil.Properties.Resources.RecibidaSolicitudDeLoginConPIN + "****");
				var trabajador = dc.TRA_Trabajadors.FirstOrDefault(x => (x.PAC_Persona.PIN == pin));
				// Username
				if (trabajador == null)
				{
					this.InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.ERROR, dispositivo.IDRecurso.ToString(), dispositivo.Identificador, dispositivo.Nombre, dispositivo.DireccionTCP.IP, $"No hay ningún trabajador con ese PIN");
					return null;
				}
				SBA_TipoTrabajador tipoTrabajador = trabajador.GetTipoTrabajador();
				if (tipoTrabajador == null)
				{
					return null;
				}
				//parte del personal que tiene permisos para este dispositivo
				PersonalSanitario result = this.ValidarPermisosUsuario(dc, dispositivo, trabajador, tipoTrabajador);

				// If the user has the right permissions...
				if (result != null)
				{
					result.IdTipoPersonal = tipoTrabajador.ID;
					dispositivo.Login(result);

					// Guardada la vinculación con el recurso
					REC_Recurso recurso = dc.REC_Recursos.FirstOrDefault(x => (x.ID == dispositivo.IDRecurso));
					if (recurso != null)
					{
						PAComun.Clases.Recursos.AsignacionRecurso.AsignarRecursoPersona(recurso, trabajador.PAC_Persona, true);
						dc.SubmitChanges();
					}

					//En caso de que la alarma le haya llegado a ese usuario
					foreach (Tarea t in ListaAvisos.Tareas)
					{
						if (t.ListaTrabajadoresDestino.Contains(trabajador.IDPersona))
						{
							if (t.ListaDispositivosNotificadores.Contains(dispositivo) == false)
							{
								t.ListaDispositivosNotificadores.Add(dispositivo);
							}
						}
					}

					this.InterfazDispositivoLogin(dispositivo.IDRecurso.ToString(), trabajador.NombreCompleto);
				}
				else
				{
					this.InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.ERROR, dispositivo.IDRecurso.ToString(), dispositivo.Identificador, dispositivo.Nombre, dispositivo.DireccionTCP.IP, global::Servicio_ComunicacionMovil.Properties.Resources.ElUsuarioNoTienePermisos);
				}

				return result;
			}
		}

		/// <summary>
		/// Undoes a login: unlinks the worker, clears the resource assignment by assigning no
		/// person, updates the window, sends a last round if the device has one pending, and only
		/// then removes the device from every task's recipients.
		/// </summary>
		public void Logout(Dispositivo d)
		{
			this.InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.INFO, d.IDRecurso.ToString(), d.Identificador, d.Nombre, d.DireccionTCP.IP, $"Logout del usuario registrado");
			d.Logout();
			using (var dc = new BDDataContext())
			{
				REC_Recurso recurso = dc.REC_Recursos.FirstOrDefault(x => (x.ID == d.IDRecurso));
				if (recurso != null)
				{
					PAComun.Clases.Recursos.AsignacionRecurso.AsignarRecursoPersona(recurso, null, true);
					dc.SubmitChanges();
				}
			}

			InterfazDispositivoLogout(d.IDRecurso.ToString());

			NotificarEstadoAvisosDispositivo(d);

			foreach (Tarea t in ListaAvisos.Tareas)
			{
				t.ListaDispositivosNotificadores.Remove(d);
			}
		}

		/// <summary>
		/// For each connected device sends the presences of its worker that are open or ended
		/// within the look-back window, one per zone, plus anonymous presences of the same worker
		/// type in zones where he has none. Example: own presence in zone 4, anonymous ones in
		/// zones 4 and 6, giving zone 4 (own) and zone 6 (anonymous). Errors are only logged.
		/// </summary>
		internal void EnviarPresenciasEnTiempoMaximoParaAtenderTareas(BDDataContext db)
		{
			try
			{
				var presencias = new List<Presence>();
				var desde = DateTime.Now.AddMinutes(-TiempoAnteriorPresenciaEnHabitacion);
				foreach (var dispositivo in ListaDispositivos.Where(x => x.EstadoConexion == Dispositivo.TEstado.CONECTADO))
				{
					//borrar las presencias guardadas y actualizar consultando a la bd.
					presencias.Clear();
					var presenciasPorTrabajador = Servicio_ComunicacionMovil.IQPresencia(db, x => (x.IDPersonal == dispositivo.IDTrabajador) && ((x.FechaFin == null) || (x.FechaFin >= desde)));
					presencias.AddRange(presenciasPorTrabajador.Select(x => new Presence() { IDHabitacion = x.IDZona, IDPresencia = x.ID }));
					var idTipoTrabajador = db.TRA_Trabajadors.FirstOrDefault(x => x.IDPersona == dispositivo.IDTrabajador)?.GetTipoTrabajador()?.ID;
					if (idTipoTrabajador.HasValue)
					{
						// Anonymous presences in zones already covered by the worker's own
						// presences are excluded by zone id.
						var presences = Servicio_ComunicacionMovil.IQPresencia(db, x => (x.IDPersonal == null) && (x.IDTipoTrabajador == idTipoTrabajador) && ((x.FechaFin == null) || (x.FechaFin >= desde))).Where(x => !presenciasPorTrabajador.Select(g => g.IDZona).Contains(x.IDZona));
						presencias.AddRange(presences.Select(x => new Presence() { IDHabitacion = x.IDZona, IDPresencia = x.ID }));
					}
					//enviar al dispositivo las presencias asociadas
					_ServidorTCP.EnviarMensaje(dispositivo.DireccionTCP, new Envelope("presences", Newtonsoft.Json.JsonConvert.SerializeObject(presencias)));
				}
			}
			catch (Exception e)
			{
				PGLog.LogError("Servicio_ComunicacionMovil.EnviarPresenciasEnTiempoMaximoParaAtenderTareas: " + e.Message, e);
			}
		}

		/// <summary>
		/// Runs the predicate in the database, then groups the rows in memory by zone and keeps one
		/// per zone chosen by descending FechaFin; the result is an in-memory sequence wrapped as
		/// IQueryable.
		/// </summary>
		internal static IQueryable<SBA_Presencia> IQPresencia(BDDataContext dc, System.Linq.Expressions.Expression<Func<SBA_Presencia, bool>> predicado)
		{
			return dc.SBA_Presencias.Where(predicado).ToList().GroupBy(x => x.IDZona).Select(g => g.OrderByDescending(x => x.FechaFin).FirstOrDefault()).AsQueryable();
		}

		#endregion

		/// <summary>
		/// Advances an alarm with no patient, reason, parameters or text; reason id 0 means none in
		/// SolicitarAccionRealizada.
		/// </summary>
		public void SiguienteEstadoAlarma(Dispositivo d, int idAlarma, int idAccionPendiente)
		{
			InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.INFO, d.IDRecurso.ToString(), d.Identificador, d.Nombre, d.DireccionTCP.IP, global::Servicio_ComunicacionMovil.Properties.Resources.SolicitudDeRealizarAcciónSobreElAviso + idAlarma);
			this.SolicitarAccionRealizada(d, idAlarma, idAccionPendiente, null, 0, null, "");
			InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.DEBUG, d.IDRecurso.ToString(), d.Identificador, d.Nombre, d.DireccionTCP.IP, global::Servicio_ComunicacionMovil.Properties.Resources.SolicitudEnviadaALaServidor);
		}
		/// <summary>
		/// Codes an alarm with patient, reason, parameters and text; the checks and the event are
		/// done by SolicitarAccionRealizada.
		/// </summary>
		public void CodificarAlarma(Dispositivo d, int idAlarma, int idAccionPendiente, int? idPaciente, int idMotivo, List<ActionReasonParam> listaParams, string texto)
		{
			InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.INFO, d.IDRecurso.ToString(), d.Identificador, d.Nombre, d.DireccionTCP.IP, Resources.SolicitudDeCodificarLaAlarma + idAlarma);
			this.SolicitarAccionRealizada(d, idAlarma, idAccionPendiente, idPaciente, idMotivo, listaParams, texto);
			InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.DEBUG, d.IDRecurso.ToString(), d.Identificador, d.Nombre, d.DireccionTCP.IP, Resources.SolicitudDeCodificarLaAlarma + idAlarma + Resources.EnviadaAlServidor);
		}

		/// <summary>
		/// Codifica una tarea programada en la BD
		/// </summary>
		/// <param name="idTarea">ID de la tarea programada</param>
		public void CodificarTareaProgramada(Dispositivo d, int idTarea, int idAccionPendiente, int? idPaciente, int? idMotivo, List<ActionReasonParam> listaParams, string texto)
		{
			InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.INFO, d.IDRecurso.ToString(), d.Identificador, d.Nombre, d.DireccionTCP.IP, Resources.SolicitudDeCodificarLaTarea + idTarea);
			this.SolicitarAccionRealizada(d, idTarea, idAccionPendiente, idPaciente, idMotivo ?? 0, listaParams, texto);
			InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.DEBUG, d.IDRecurso.ToString(), d.Identificador, d.Nombre, d.DireccionTCP.IP, Resources.SolicitudDeCodificarLaTarea + idTarea + Resources.EnviadaAlServidor);
		}

		/// <summary>
		/// Registra en el servidor una nueva tarea no programada.
		/// Esta no tiene un problema físico ni una ordenación del servidor de tareas, simplemente la persona ha consumido un material y lo registra a través de la apliación de Android
		/// </summary>
		/// <param name="d">Dispositivo del que proviene la tarea</param>
		/// <param name="idPaciente">Id del paciente que solicitó la tarea</param>
		/// <param name="idHabitacion">Habitacion en la que estaba el paciente</param>
		/// <param name="idMotivo">Id del motivo de la acción a realizar</param>
		/// <param name="listaParams">Lista con los parámetros descriptivos de la tarea</param>
		/// <param name="texto">Texto con los detalles de la acción a realizar</param>
		public void CodificarTareaNoProgramada(Dispositivo d, int? idPaciente, int? idHabitacion, int idMotivo, List<ActionReasonParam> listaParams, string texto)
		{
			//Crear un evento de codificación y enviarla por si alguien tiene pendiente de realizar esta codificación
			SACodificacion codificacion = new SACodificacion();
			codificacion.Tipo = SACodificacion.TipoElementoCodificado.no_Alarma;
			codificacion.FechaCodificacion = DateTime.Now;
			codificacion.IDPaciente = idPaciente;
			codificacion.IDPersonalCodificador = d.IDTrabajador ?? 0;
			codificacion.MotivoCodificacion = this.GetMotivoRecibido(idMotivo, listaParams);

			//buscar la habitación que tenga asociado el cliente para asociarle esa codificación
			Habitacion hab = null;

			//si me han facilitado la habitación, encuentro esa habitación, sino busco la del usuario.
			if (idHabitacion != null)
				hab = ListaHabitaciones.FirstOrDefault(x => x.ID == idHabitacion.Value);
			if (hab == null && idPaciente != null)
				hab = ListaHabitaciones.FirstOrDefault(x => x.ListaPacientesEnHabitacion.Select(p => p.ID).Contains(idPaciente.Value));
			if (hab != null)
			{
				codificacion.IDZona = hab.ZonaTerminal;
				codificacion.IDTerminal = hab.IDTerminal;
			}

			codificacion.Observaciones = texto;

			//Evento asíncrono para que lo codifique ya el sistema de codificaciones y lo envíe el propio
			//sistema de codificaciones
			NewEventoCodificacionTerminal evento = new NewEventoCodificacionTerminal();
			evento.Codificaciones.Add(codificacion);
			Servidor.EnviarEvento(this, evento);

		}

		/// <summary>
		/// Resolves the notice among alarms first and then tasks, rejects devices not allowed to
		/// act on it and stale pending-action ids, then raises SAEvento_RealizarAccion signed by
		/// the device's worker and resource. Observations and reason are attached only for action
		/// types 5 and 2.
		/// </summary>
		private void SolicitarAccionRealizada(Dispositivo d, int idAviso, int idAccionPendiente, int? idCliente, int idMotivo, List<ActionReasonParam> listaParams, string texto)
		{
			//Caso de alarma
			Alarma alarma = ListaAvisos.Alarmas.FirstOrDefault(x => x.ID == idAviso);
			SAAccion_Pendiente accionPendiente;
			if (alarma == null)
			{
				var aviso = ListaAvisos.Tareas.FirstOrDefault(x => x.ID == idAviso);
				if (aviso == null)
				{
					InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.ERROR, d.IDRecurso.ToString(), d.Identificador, d.Nombre, d.DireccionTCP.IP, global::Servicio_ComunicacionMovil.Properties.Resources.SolicitudDeRealizarAcciónSobreUnAvisoNoRegistrado);
					return;
				}
				//comprobar que la tarea estaba realmente asignada a ese trabajador
				if (d.PuedeRecibirTarea(aviso.ListaTrabajadoresDestino) == false)
				{
					InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.ERROR, d.IDRecurso.ToString(), d.Identificador, d.Nombre, d.DireccionTCP.IP, "El usuario ha tratado de realizar acciones sobre esa tarea (ID = " + aviso.ID + ")");
					return;
				}
				accionPendiente = aviso.AccionPendiente;
				if (accionPendiente != null)
				{
					// For tasks the requested id is replaced by the task's own pending-action id,
					// so the staleness test below only rejects a task when that id is null (null
					// differs from the 0 used here).
					idAccionPendiente = accionPendiente.IDAccionPendiente ?? 0;
				}
			}
			else
			{
				if (d.PuedeRecibirAlarma(alarma.IDTrabajadorAsignado) == false)
				{
					InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.ERROR, d.IDRecurso.ToString(), d.Identificador, d.Nombre, d.DireccionTCP.IP, "El usuario ha tratado de realizar acciones sobre una alarma asignada a otro trabajador");
					return;
				}

				accionPendiente = alarma.AccionPendiente;
			}

			// A request naming a pending action other than the current one is dropped without a
			// message: if the app sends 12 and the alarm now waits on 13, no event is raised.
			if (accionPendiente != null && accionPendiente.IDAccionPendiente != idAccionPendiente)
			{
				return;
			}
			SAEvento_RealizarAccion ar = new SAEvento_RealizarAccion();
			ar.AccionRealizada = new SAAccion_Realizada();

			// Without a cached pending action, the action is read from the database by disparo id
			// and requested id; the resulting disparo reference is dated now.
			if (accionPendiente == null)//si es una nueva alarma supuestamente
			{
				using (var dc = new BDDataContext())
				{
					SBA_AccionPendiente a = dc.SBA_AccionPendientes.FirstOrDefault(x => (x.IDDisparoAviso == idAviso) && (x.ID == idAccionPendiente));
					if (a != null)
					{
						//si no existe una acción pendiente de antes

						ar.AccionRealizada.IDAccionPendiente = a.ID;
						ar.AccionRealizada.DisparoAviso = new SADisparoAviso();
						ar.AccionRealizada.DisparoAviso.Fecha = DateTime.Now;
						ar.AccionRealizada.DisparoAviso.IDAviso = a.SBA_DisparoAviso.IDAviso;
						ar.AccionRealizada.DisparoAviso.IDDisparoAviso = a.IDDisparoAviso;
						ar.AccionRealizada.IDTipoAccion = a.IDTipoAccion;
					}
					else
					{
						InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.ERROR, d.IDRecurso.ToString(), d.Identificador, d.Nombre, d.DireccionTCP.IP, "Solicitud de realizar acción sobre el aviso " + idAviso + " que no tiene acción pendiente");
						return;
					}
				}
			}
			else
			{
				ar.AccionRealizada.IDAccionPendiente = accionPendiente.IDAccionPendiente;
				ar.AccionRealizada.DisparoAviso = accionPendiente.DisparoAviso;
				ar.AccionRealizada.IDTipoAccion = accionPendiente.IDTipoAccion;
			}
			ar.AccionRealizada.Realizador = new SAActorAviso_Trabajador();
			// The device must have a logged-in worker: an empty IDTrabajador makes .Value throw.
			ar.AccionRealizada.Realizador.ID = d.IDTrabajador.Value;
			ar.AccionRealizada.IDRecursoMedio = d.IDRecurso;
			if (idCliente != null)
			{
				ar.AccionRealizada.Referencia = new SAActorAviso_Cliente();
				ar.AccionRealizada.Referencia.ID = idCliente.Value;
			}

			// Text and reason are only taken for action types 5 and 2; a reason id of 0 sets no
			// reason.
			if (ar.AccionRealizada.IDTipoAccion == 5 || ar.AccionRealizada.IDTipoAccion == 2)
			{
				if (!string.IsNullOrEmpty(texto))
					ar.AccionRealizada.Observaciones = texto;

				if (idMotivo != 0)
				{
					ar.AccionRealizada.IDMotivoAccion = idMotivo;
					// An unknown reason id still sets IDMotivoAccion but leaves Motivo unset.
					var motivoAux = GetMotivoRecibido(idMotivo, listaParams);
					if (motivoAux != null)
					{
						ar.AccionRealizada.Motivo = motivoAux;
					}
				}
			}

			//Exportar acción completada al servidor para que las inserte en la BD			
			Servidor.EnviarEvento(this, ar);
		}

		/// <summary>
		/// One finished disparo that passed the visibility check, kept so results can be sorted by
		/// date and paged before Alarma or Tarea objects are built.
		/// </summary>
		private struct Historico
		{
			public IEnumerable<SAAccion_Realizada> AccionesRealizadas { get; set; }
			public SADisparoAviso Disparo { get; set; }
			public SAAviso Aviso { get; set; }
			public DateTime Fecha { get; set; }
		}

		/// <summary>
		/// History for a device: finished disparos dated in [fechaIni, fechaFin), filtered by
		/// notice kind, optional alarm priority, room and visibility (with the same-type rule
		/// turned on), then paged newest first and turned into alarms and tasks with the coding
		/// found in their actions.
		/// </summary>
		public SocketObject GetHistorico(Dispositivo dispositivo, int idTipoAviso, int idHabitacion, int tipoAlarma, DateTime fechaIni, DateTime fechaFin, int page = 0, int pageSize = 10)
		{
			SocketObject result = new SocketObject();
			result.Alarmas = new List<Alarma>();
			result.Tareas = new List<Tarea>();

			using (var dc = new BDDataContext())
			{
				var loadOptions = new DataLoadOptions();
				loadOptions.AssociateWith<SBA_DisparoAviso>(disp => disp.SBA_AccionRealizadas);
				dc.LoadOptions = loadOptions;
				// The range is half-open: with 08:00 and 09:00, a disparo at 08:00 is included and
				// one at 09:00 is not.
				var historial = dc.SBA_DisparoAvisos.Where(x => (x.Vivo == false) && (x.Fecha >= fechaIni) && (x.Fecha < fechaFin)).ToList();
				//Filtro por tipo de aviso: tarea o alarma.
				if (idTipoAviso == 1)
				{
					// idTipoAviso 1 drops type 2 notices, so alarms and any other types remain; 2
					// drops only alarms; any other value keeps everything.
					historial.RemoveAll(x => x.SBA_Aviso.IDTipoAviso == 2);
					//Si se ha seleccionado una prioridad le añadimos el filtro
					if (tipoAlarma != 0)
					{
						var tipo = dc.SBA_TipoAlarmas.FirstOrDefault(x => x.ID == tipoAlarma);
						if (tipo != null)
						{
							// The chosen alarm type is turned into its priority; an unknown type
							// id applies no priority filter.
							historial.RemoveAll(x => (x.SBA_Aviso.Prioridad != tipo.Prioridad));
						}
					}
				}
				else if (idTipoAviso == 2)
				{
					historial.RemoveAll(x => (x.SBA_Aviso.IDTipoAviso == 3));
				}

				if (idHabitacion != 0)
				{
					// A room id not found among the known rooms empties the result instead of
					// ignoring the filter.
					var hab = ListaHabitaciones.FirstOrDefault(x => x.HabitacionContieneZona(idHabitacion));
					if (hab == null)
					{
						historial.Clear();
					}
					else
					{
						historial.RemoveAll(x => (x.SBA_Aviso.IDZona == null) || (hab.HabitacionContieneZona(x.SBA_Aviso.IDZona.Value) == false));
					}
				}

				ICollection<Historico> h = new Collection<Historico>();
				SAAviso aviso = null;

				foreach (SBA_DisparoAviso avisoBD in historial)
				{
					aviso = SAAviso.DeBD(avisoBD.SBA_Aviso, avisoBD);
					if (ValidarSiDispositivoPuedeVerAviso(aviso, dispositivo, dc, true))
					{
						h.Add(new Historico()
						{
							Aviso = aviso,
							Disparo = new SADisparoAviso(avisoBD.Fecha, avisoBD.IDAviso, avisoBD.ID),
							AccionesRealizadas = avisoBD.SBA_AccionRealizadas.Select(accion => Servicio_AlarmasResidenciales.Servicio_AlarmasResidenciales.AccionRealizadaDeBD(accion)),
							Fecha = avisoBD.Fecha
						});
					}
				}

				//Paginar
				if (page >= 0)
				{
					// Example with 25 items and pageSize 10: page 0 gives nextPage 1, page 1 gives
					// 2, page 2 covers 30 >= 25 and gives -1. A negative page skips paging,
					// returning every item unsorted and leaving nextPage unset.
					if ((page + 1) * pageSize >= h.Count)
					{
						result.nextPage = -1;
					}
					else
					{
						result.nextPage = page + 1;
					}
					h = h.OrderByDescending(x => x.Fecha).Skip(page * pageSize).Take(pageSize).ToList();
				}


				foreach (Historico avisoHistorico in h)
				{
					if (avisoHistorico.Aviso.IDTipoAviso == 3)
					{
						Alarma alarma = new Alarma(dc, avisoHistorico.Aviso, avisoHistorico.Disparo, avisoHistorico.AccionesRealizadas.ToList(), null, ListaHabitaciones);
						Codificacion codificacionHistorico = null;

						//Obtenemos la codificación
						SAAccion_Realizada acc = avisoHistorico.AccionesRealizadas.FirstOrDefault(x => x.IDTipoAccion == 5);
						if (acc != null)
						{
							try
							{
								codificacionHistorico = new Codificacion();
								if (acc.Referencia != null)
								{
									codificacionHistorico.IDPaciente = acc.Referencia.ID;
									codificacionHistorico.NombrePaciente = dc.PAC_Personas.FirstOrDefault(x => x.ID == acc.Referencia.ID)?.NombreCompleto;
								}
								codificacionHistorico.Texto = acc.Observaciones;

								if (acc.Motivo != null)
								{
									codificacionHistorico.Motivo = ActionReason.DeSAMotivoCodificacion(acc.Motivo, true, false);
								}
								alarma.Accion = codificacionHistorico;
							}
							catch
							{ //fallo al gestionar la acción
							}
						}
						result.Alarmas.Add(alarma);
					}
					else if (avisoHistorico.Aviso.IDTipoAviso == 2)
					{
						// A task is built from its first action; if there is one it is shown as
						// coded at that action's date, with the reason taken from the action or
						// otherwise from the notice.
						Tarea tarea = new Tarea(dc, avisoHistorico.Aviso, avisoHistorico.AccionesRealizadas.FirstOrDefault(), ListaHabitaciones);
						Codificacion codificacionHistorico = null;
						if (avisoHistorico.AccionesRealizadas.FirstOrDefault() != null)//por si todavia no se ha codificado esa tarea
						{
							SAAccion_Realizada accionRealizada = avisoHistorico.AccionesRealizadas.First();
							tarea.Estado = new EstadoTarea(EstadoTarea.TEstado.TAREA_CODIFICADA, accionRealizada.Fecha);
							try
							{
								codificacionHistorico = new Codificacion();
								if (accionRealizada.Referencia != null)
								{
									codificacionHistorico.IDPaciente = accionRealizada.Referencia.ID;
									codificacionHistorico.NombrePaciente = dc.PAC_Personas.FirstOrDefault(x => x.ID == accionRealizada.Referencia.ID)?.NombreCompleto;
								}

								codificacionHistorico.Texto = accionRealizada.Observaciones;

								//ASIGNAR EL TEXTO POR DEFECTO DEL MOTIVO DE CODIFICACIÓN DE TAREAS (para verlos en el historial)

								//Si tiene motivo asignado poner ese directamente
								if (accionRealizada.Motivo != null)
								{
									codificacionHistorico.Motivo = ActionReason.DeSAMotivoCodificacion(accionRealizada.Motivo, true, false);
								}
								//NO hay motivo de codificación sacar el asignado a la tarea
								else if (avisoHistorico.Aviso.Motivo != null)
								{
									codificacionHistorico.Motivo = ActionReason.DeSAMotivoCodificacion(avisoHistorico.Aviso.Motivo, true, false);
								}

								tarea.Accion = codificacionHistorico;
								// Ajustar texto de la tarea
								tarea.AjustarTextoTarea(dc, avisoHistorico.Aviso);
							}
							catch
							{ //fallo al gestionar la acción
							}
						}
						result.Tareas.Add(tarea);
					}
				}

				return result;
			}
		}
		/// <summary>
		/// Rebuilds a reason from the database with every parameter value cleared, then fills them
		/// from the app's parameters matched by ID. Unknown parameter IDs are ignored and empty
		/// values leave the parameter null, so an unchecked CHECK, an empty TEXT or an empty LIST
		/// ends up null. Returns null when the reason id does not exist.
		/// </summary>
		private SAMotivoCodificacion GetMotivoRecibido(int idMotivo, List<ActionReasonParam> listaParams)
		{
			using (var db = new BDDataContext())
			{
				var dbMotivo = db.SBA_TipoMotivoAccions.FirstOrDefault(x => x.ID == idMotivo);
				if (dbMotivo == null)
				{
					return null;
				}

				var motivo = PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion.SAMotivoCodificacion.DeBD(dbMotivo, null, true);
				motivo.ListaParametros.ForEach(x => x.Valor = null);
				foreach (ActionReasonParam paramRecibido in listaParams)
				{
					SAParametroCodificacion param = motivo.ListaParametros.FirstOrDefault(x => x.ID == paramRecibido.ID);
					if (param != null)
					{
						switch (paramRecibido.Type)
						{
							case TipoMotivoParam.CHECK:
								if (paramRecibido.ValueCheck != null)
								{
									param.Valor = paramRecibido.ValueCheck.Value;

								}
								break;
							case TipoMotivoParam.NUMERIC:
								if (paramRecibido.ValueNumber != null)
								{
									param.Valor = paramRecibido.ValueNumber.Value;
								}
								break;
							case TipoMotivoParam.TEXT:
								if (!string.IsNullOrEmpty(paramRecibido.ValueText))
								{
									param.Valor = paramRecibido.ValueText;
								}
								break;
							case TipoMotivoParam.LIST:
								if ((paramRecibido.ValueList != null) && (paramRecibido.ValueList.Count > 0))
								{
									param.Valor = paramRecibido.ValueList;
								}
								break;
							default:
								break;
						}
					}
				}
				return motivo;
			}
		}

		/// <summary>
		/// Obtiene la informacion del paciente.
		/// </summary>
		public ResponseMessage ObtenerInformacionPaciente(Dispositivo device, int patient_id)
		{
			// Success stays false unless the client is found; a missing id or an exception is
			// reported through Message.
			var result = new global::Servicio_ComunicacionMovil.Models.ResponseMessage();

			try
			{
				using (var db = new BDDataContext())
				{
					var client = db.CLI_Clientes.FirstOrDefault(x => x.IDPersona.Equals(patient_id));
					if (client != null)
					{
						var newClient = new Person()
						{
							Id = client.IDPersona,
							FullName = client.PAC_Persona.NombreCompleto,
							Name = client.PAC_Persona.Nombre,
							Surname = client.PAC_Persona.Apellido1 + " " + client.PAC_Persona.Apellido2,
							DateOfBirth = client.PAC_Persona.FechaNacimiento.GetValueOrDefault(),
							Remarks = client.PAC_Persona.Observaciones,
							Image = (client.PAC_Persona.PAC_Imagen?.Imagen != null) ? Convert.ToBase64String(client.PAC_Persona.PAC_Imagen?.Imagen.ToArray()) : string.Empty
						};

						result.Success = true;
						result.Data = newClient;
					}
					else
					{
						result.Message = $"no patient found with id '{patient_id}'";
					}
				}
			}
			catch (Exception ex)
			{
				result.Message = ex.Message;
				PGLog.LogError(ex.Message, ex);
			}

			return result;
		}

		/// <summary>
		/// Obtiene los pacientes.
		/// </summary>
		public ResponseMessage ObtenerPacientes(Dispositivo device)
		{
			var result = new global::Servicio_ComunicacionMovil.Models.ResponseMessage();

			try
			{
				using (var db = new BDDataContext())
				{
					// AsEnumerable loads every client and builds each Person in memory, reading
					// person and image data per client; the image is sent as Base64 or as an empty
					// string.
					var pacientes = db.CLI_Clientes.AsEnumerable().Select(c => new Person()
					{
						Id = c.IDPersona,
						FullName = c.PAC_Persona.NombreCompleto,
						Name = c.PAC_Persona.Nombre,
						Surname = c.PAC_Persona.Apellido1 + " " + c.PAC_Persona.Apellido2,
						DateOfBirth = c.PAC_Persona.FechaNacimiento.GetValueOrDefault(),
						Remarks = c.PAC_Persona.Observaciones,
						Image = (c.PAC_Persona.PAC_Imagen?.Imagen != null) ? Convert.ToBase64String(c.PAC_Persona.PAC_Imagen?.Imagen.ToArray()) : string.Empty
					}).ToList();

					result.Success = true;
					result.Data = pacientes;
				}
			}
			catch (Exception ex) {
				result.Message = ex.Message;
				PGLog.LogError(ex.Message, ex);
			}

			return result;
		}
		/// <summary>
		/// True when the worker is a global supervisor or the notice is addressed to all, to him,
		/// or to one of his groups. When he acts for any worker (local supervisor, or the flag is
		/// set and he is not global), a worker or group destination of his own worker type also
		/// counts: a type-4 worker sees a notice for another type-4 worker. The loop stops at the
		/// first match, and errors are logged and give false.
		/// </summary>
		private bool ValidarSiDispositivoPuedeVerAviso(SAAviso aviso, Dispositivo dispositivo, BDDataContext bd, bool trabajadorNormalComoSupervisorLocal = false)
		{
			bool result = false;

			try
			{
				// Recogemos el trabajador con el IDPersona del dispositivo
				TRA_Trabajador trabajador = bd.TRA_Trabajadors.FirstOrDefault(x => x.IDPersona.Equals(dispositivo.IDTrabajador));
				if (trabajador != null)
				{
					var tipoTrabajadorPropio = trabajador.GetTipoTrabajador();
					if (tipoTrabajadorPropio == null)
					{
						return false;
					}

					bool atiendeCualquierTrabajador = trabajador.EsSupervisorLocal;

					// GetHistorico sets the flag, so in history ordinary workers also see notices
					// addressed to colleagues or groups of their own type.
					if (trabajadorNormalComoSupervisorLocal && !trabajador.EsSupervisorGlobal)
					{
						atiendeCualquierTrabajador = true;
					}

					// Recorremos los destinos del aviso
					foreach (SAActorAviso destino in aviso.Destinos)
					{
						if (trabajador.EsSupervisorGlobal || destino is SAActorAviso_TodosTrabajadores)
						{
							result = true;
						}
						else if (destino is SAActorAviso_Trabajador)
						{
							//Comprobamos id del trabajador
							if (destino.ID == trabajador.IDPersona)
							{
								result = true;
							}
							else if (atiendeCualquierTrabajador)// si no es el destino pero tiene los permisos adecuados
							{
								//comprobamos si es otro trabajador (para ver su tipo de trabajador)
								TRA_Trabajador trabajadorDeDestino = bd.TRA_Trabajadors.FirstOrDefault(x => x.IDPersona == destino.ID);
								if (trabajadorDeDestino != null)
								{
									result = (trabajadorDeDestino.GetTipoTrabajador()?.ID == tipoTrabajadorPropio.ID);
								}
							}
						}
						else if (destino is SAActorAviso_GrupoTrabajador)
						{

							//Comprobar el destino es el grupo del trabajador que ha atendido el aviso
							if (trabajador.ListaGruposTrabajadores.Select(x => x.ID).Contains(destino.ID))
							{
								result = true;
							}
							else if (atiendeCualquierTrabajador)
							{
								//recuperar el grupo trabajador y obtener su tipo de trabajador.
								TRA_GrupoTrabajador grupoTrabajador = bd.TRA_GrupoTrabajadors.FirstOrDefault(x => x.ID == destino.ID);
								if (grupoTrabajador == null)
								{
									continue;
								}

								// The group's worker type counts; a group without one compares as
								// 0 and never matches.
								result = ((grupoTrabajador?.IDTipoTrabajador ?? 0) == tipoTrabajadorPropio.ID);
							}
						}

						if (result)
						{
							break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				PGLog.LogError(ex.Message, ex);
			}

			return result;
		}

		/// <summary>
		/// Saves the image in its original format from RawFormat and returns the encoded bytes.
		/// </summary>
		private byte[] ImageToByteArray(Image imageIn)
		{
			using (var ms = new MemoryStream())
			{
				imageIn.Save(ms, imageIn.RawFormat);
				return ms.ToArray();
			}
		}

		#region Interfaz

		/// <summary>
		/// Every window update goes through Invoke onto the window's thread, which blocks the
		/// caller until the window has run it; without an open window of this type the call does
		/// nothing.
		/// </summary>
		public void InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog tipo, string idRecurso, string identificador, string nombre, string ip, string texto)
		{
			if (Ventana is FServicio_ComunicacionMovil)
			{
				(Ventana as FServicio_ComunicacionMovil).Invoke(new System.Action(() => { (Ventana as FServicio_ComunicacionMovil).NuevaEntradaLog(tipo, idRecurso, identificador, nombre, ip, texto); }));
			}
		}

		/// <summary>
		/// Empties the window's device list; OnIniciar calls it before the devices are loaded
		/// again.
		/// </summary>
		public void InterfazLimpiarLista()
		{
			if (Ventana is FServicio_ComunicacionMovil)
			{
				(Ventana as FServicio_ComunicacionMovil).Invoke(new System.Action(() => { (Ventana as FServicio_ComunicacionMovil).LimpiarLista(); }));
			}
		}

		/// <summary>
		/// Adds a device row to the window as LeerDispositivosMoviles reads each resource.
		/// </summary>
		public void InterfazNuevoDispositivo(string idRecurso, string identificador, string nombre)
		{
			if (Ventana is FServicio_ComunicacionMovil)
			{
				(Ventana as FServicio_ComunicacionMovil).Invoke(new System.Action(() => { (Ventana as FServicio_ComunicacionMovil).NuevoDispositivo(idRecurso, identificador, nombre); }));
			}
		}

		/// <summary>
		/// Marks the device row connected with its IP once the client has identified itself.
		/// </summary>
		public void InterfazDispositivoConectado(string idRecurso, string ip)
		{
			if (Ventana is FServicio_ComunicacionMovil)
			{
				(Ventana as FServicio_ComunicacionMovil).Invoke(new System.Action(() => { (Ventana as FServicio_ComunicacionMovil).DispositivoConectado(idRecurso, ip); }));
			}
		}

		/// <summary>
		/// Shows the SIP port reported by the connection next to the device.
		/// </summary>
		public void InterfazDispositivoPuertoSip(string idRecurso, string sip)
		{
			if (Ventana is FServicio_ComunicacionMovil)
			{
				(Ventana as FServicio_ComunicacionMovil).Invoke(new System.Action(() => { (Ventana as FServicio_ComunicacionMovil).DispositivoPuertoSip(idRecurso, sip); }));
			}
		}

		/// <summary>
		/// Marks the device row disconnected; used on disconnects, timeouts and rejected
		/// connections.
		/// </summary>
		public void InterfazDispositivoDesconectado(string idRecurso)
		{
			if (Ventana is FServicio_ComunicacionMovil)
			{
				(Ventana as FServicio_ComunicacionMovil).Invoke(new System.Action(() => { (Ventana as FServicio_ComunicacionMovil).DispositivoDesconectado(idRecurso); }));
			}
		}

		/// <summary>
		/// Shows the name of the worker logged in on the device.
		/// </summary>
		public void InterfazDispositivoLogin(string idRecurso, string nombre)
		{
			if (Ventana is FServicio_ComunicacionMovil)
			{
				(Ventana as FServicio_ComunicacionMovil).Invoke(new System.Action(() => { (Ventana as FServicio_ComunicacionMovil).DispositivoLogin(idRecurso, nombre); }));
			}
		}

		/// <summary>
		/// Clears the logged-in worker shown for the device after Logout.
		/// </summary>
		public void InterfazDispositivoLogout(string idRecurso)
		{
			if (Ventana is FServicio_ComunicacionMovil)
			{
				(Ventana as FServicio_ComunicacionMovil).Invoke(new System.Action(() => { (Ventana as FServicio_ComunicacionMovil).DispositivoLogout(idRecurso); }));
			}
		}

		#endregion
	}
}
