/*
 * Runs a TCP server on the configured port that serves one bridge client at a time and exchanges
 * XML messages with it. Each message is framed by start and end tokens and encoded as UTF-16, and
 * incoming messages are routed to the NX0419 terminal whose IDCama matches. One background thread
 * accepts connections, drains the outgoing queue that EnviarMensaje fills from any thread, and
 * reads and splits incoming text. Timer handlers ping the bridge, poll each terminal's state, and
 * resend patients and reason lists, with replies built from alarm and task views in the database.
 * Requests to finish alarms or tasks are not written to the database here but raised as events to
 * Servidor; the terminal list and send queue are the shared state, each guarded by its own lock.
 */
using BD;
using PAComun;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases;
using PAComun.Clases.Areas.SistemaAvisos;
using PAComun.Clases.Areas.SistemaAvisos.Eventos;
using PAComun.ServicioAlarmas;
using PAComun.ServicioPantallaTactil;
using PAComun.SistemaAvisos;
using PGNucleo;
using Servicio_PantallaTactil.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Servicio_PantallaTactil
{
    public partial class Servicio_PantallaTactil : PGServicio, IServidorEnvio
    {
        /// <summary>
        /// Framing markers wrapped around every serialized message in both directions. The reader
        /// takes the text between a start token and the next end token, so neither token may appear
        /// inside a message body.
        /// </summary>
        public const string Token_InicioMensaje = "<!--INICIO_MENSAJE_HT-->";
        public const string Token_FinMensaje = "<!--FIN_MENSAJE_HT-->";

        /// <summary>
        /// Clase auxiliar que relaciona lista de terminales
        /// </summary>
        public class NX0419
        {
            /// <summary>
            /// Terminal states. RespuestaEstadoPTactiles codes 1–3 set DISPONIBLE, NO_DISPONIBLE
            /// and CUARENTENA. ClienteDesconectado sets DESCONOCIDO, and Update10Segundos sets
            /// ERROR when no state has arrived for more than 600 seconds.
            /// </summary>
            public enum TEstadoTerminal
            {
                DESCONOCIDO,
                DISPONIBLE,
                NO_DISPONIBLE,
                CUARENTENA,
                ERROR
            }
            
            /// <summary>
            /// Backing field for Estado. Assign through the Estado property instead, so that the
            /// timestamps are refreshed and ERROR is reported to the sender.
            /// </summary>
            public TEstadoTerminal _Estado;
            bool _FinalizarLecturaDeDatos;

            public event Action<NX0419, MensajesPantallaTactil> MensajeRecibido;

            /// <summary>
            /// Only ListaTrabajadoresPresencia is created here. ListaZonasHija stays null until
            /// something assigns it, and the alarm and task queries call Contains on it.
            /// </summary>
            public NX0419()
            {
                ListaTrabajadoresPresencia = new List<int>();
            }

            /// <summary>
            /// IDREC_Recurso del terminal en BD
            /// </summary>
            public int ID { get; set; }
            /// <summary>
            /// Routing key for this terminal. Incoming IDTerminal values are matched against it in
            /// TerminalDeIDCama, and EnviarMensaje stamps it on every outgoing message.
            /// </summary>
            public string IDCama { get; set; }
            /// <summary>
            /// Estado del terminal
            /// </summary>
            public TEstadoTerminal Estado
            {
                get
                {
                    return _Estado;
                }
                set
                {
                    // Every assignment counts as a fresh report, even one that repeats the current
                    // value. UltimoEstado restarts the 600-second timeout, and the next poll is
                    // set 300 to 419 seconds ahead. The millisecond modulo spreads the polls, e.g.
                    // at .250 s the offset is 250 % 120 = 10, giving 310 seconds.
                    _Estado = value;
                    UltimoEstado = DateTime.Now;
                    SiguientePeticionEstado = DateTime.Now.AddSeconds(300 + (DateTime.Now.Millisecond % 120));
                    // ERROR is only passed to the sender; the terminal stays in the list. When the
                    // sender is this service, ErrorTerminal just refreshes the window.
                    if (_Estado == TEstadoTerminal.ERROR)
                    {
                        ServidorEnvio.ErrorTerminal(this);
                    }
                }
            }
            /// <summary>
            /// Lista que se actualiza cada vez que llega la notificación de un nuevo trabajador en la habitación. 
            /// </summary>
            public List<int> ListaTrabajadoresPresencia { get; set; }
            /// <summary>
            /// Cuenta de trabajadores en presencia
            /// </summary>
            public string Trabajadores
            {
                get
                {
                    // Built from the count alone, e.g. three entries give "Hay 3 trabajadores
                    // logados". Repeated IDs in the list are counted each time.
                    return string.Format("Hay {0} trabajadores logados", ListaTrabajadoresPresencia.Count);
                }
            }
            /// <summary>
            /// Nombre de recurso en BD del terminal (REC_Recurso.ID)
            /// </summary>
            public string Recurso { get; set; }
            /// <summary>
            /// Indica a qué habitación está asociado el terminal
            /// </summary>
            public int? IDZonaHabitacion { get; set; }
            /// <summary>
            /// Zona en BD del terminal
            /// </summary>
            public string Zona { get; set; }
            /// <summary>
            /// Cliente TCP
            /// </summary>
            public TcpClient ClienteTCP { get; set; }
            /// <summary>
            /// IDAlarma en BD de la alarma en proceso de finalización
            /// </summary>
            public int? IDAlarmaEnEsperaDeFinalizacion { get; set; }
            /// <summary>
            /// IDTarea en BD de la tarea en proceso de finalización
            /// </summary>
            public int? IDTareaEnEsperaDeFinalizacion { get; set; }
            /// <summary>
            /// Timestamp del último mensaje de estado recibido
            /// </summary>
            public DateTime UltimoEstado { get; set; }
            /// <summary>
            /// Timestamp para consultar el estado del terminal
            /// </summary>
            public DateTime SiguientePeticionEstado { get; set; }
            /// <summary>
            /// Identificador del terminal en la tabla de Recursos de la base de datos
            /// </summary>
            public int? IDRecursoTerminalPadre { get; set; }
            /// <summary>
            /// Identificador de las zonas dependientes del terminal
            /// </summary>
            public List<int> ListaZonasHija { get; set; }
            /// <summary>
            /// IP del terminal en la red local
            /// </summary>
            public string IPTerminalAsociado { get; set; }

            /// <summary>
            /// Must be assigned before EnviarMensaje, Estado or Update10Segundos is used, because
            /// they call it without a null check.
            /// </summary>
            internal IServidorEnvio ServidorEnvio { get; set; }
            public void EnviarMensaje(MensajesPantallaTactil mensaje)
            {
                // Overwrites any IDTerminal the caller set, so messages sent through a terminal
                // always carry its own IDCama. The message then joins the service queue, which
                // discards it when no client is connected.
                mensaje.IDTerminal = IDCama;
                ServidorEnvio.EnviarMensaje(mensaje);
            }
            /// <summary>
            /// Se actualiza dentro de servicio, cada vez que se cumplen 10 segundos ejecuta este método desde la lista de terminales,
            /// de forma que podemos aprovechar y enviar un mensaje a cada uno sin complementos,
            /// o bien consultar el estado del terminal.
            /// </summary>
            public void Update10Segundos()
            {
                // Nothing is checked while no bridge client is connected, so terminals are not
                // timed out during a disconnection. ClienteDesconectado sets them to DESCONOCIDO
                // instead, and that also restarts their 600-second window.
                if (ServidorEnvio.HayClienteConectado())
                {
                    // Primero comprobamos que el terminal no está detectado como desconectado
                    if ((DateTime.Now - UltimoEstado).TotalSeconds > 600)
                    {
                        // Setting ERROR also resets UltimoEstado, so the timeout fires again only
                        // after another 600 seconds without a reply. The early return skips the
                        // poll on this tick.
                        Estado = TEstadoTerminal.ERROR;
                        return;
                    }
                    if (DateTime.Now > SiguientePeticionEstado)
                    {
                        // Asks the terminal for its state. The reply, RespuestaEstadoPTactiles,
                        // sets Estado and so pushes both timestamps forward.
                        ConsultaEstadoPTactiles cpt = new ConsultaEstadoPTactiles();
                        cpt.IDTerminal = IDCama;
                        EnviarMensaje(cpt);
                        // Rescheduled here as well, so a terminal that never answers is still
                        // polled every 300 to 419 seconds while UltimoEstado keeps ageing toward
                        // the timeout.
                        SiguientePeticionEstado = DateTime.Now.AddSeconds(300 + (DateTime.Now.Millisecond % 120));
                    }
                }
            }
        }


        /// <summary>
        /// Lista con todos los terminales de tipo PantallaTáctil
        /// </summary>
        public List<NX0419> TerminalesConectados
        {
            get
            {
                // Returns a new list built under the service lock, so callers can iterate it while
                // the stored list changes. The NX0419 objects inside are the same instances,
                // shared with the service.
                List<NX0419> t = null;
                lock (this)
                {
                    t = _TerminalesConectados.ToList();
                }
                return t;
            }
        }

        /// <summary>
        /// Bound to all interfaces on MiConfiguracion.Puerto in OnIniciar, then polled with Pending
        /// by the listener thread.
        /// </summary>
        TcpListener _TCPListener;
        Thread _ThreadListener;
        /// <summary>
        /// The single connected bridge client, replaced whenever a new connection is pending. Null
        /// means not connected; EnviarMensaje, HayClienteConectado and ClienteConectado all test
        /// for it.
        /// </summary>
        TcpClient _Cliente;
        /// <summary>
        /// Created empty in OnIniciar. The lookups and the snapshot property read it under
        /// lock(this).
        /// </summary>
        List<NX0419> _TerminalesConectados;
        /// <summary>
        /// Stop flag read at the top of every listener pass. Idle passes sleep 100 ms, so
        /// OnFinalizar's flag is normally seen well within its one-second wait.
        /// </summary>
        bool _FinalizarEscucha;
        /// <summary>
        /// Outgoing messages, filled by EnviarMensaje from timer and listener code and drained only
        /// by the listener thread, both under a lock on the queue itself.
        /// </summary>
        Queue<MensajesPantallaTactil> _ColaEnviar = new Queue<MensajesPantallaTactil>();

        /// <summary>
        /// Todos los terminales en la BD de tipo PantallaTáctil
        /// </summary>
        private List<REC_Recurso> _BDTerminales;

        public bool ClienteConectado { get { return _Cliente != null; } }

        public override int IDServicio => 31;

        public override string Nombre => Properties.Resources.ServicioDeIntegracionDePantallaTactil;

        public override string Descripcion => Properties.Resources.ServicioDeIntegracionDePantallaTactil;

        public override Image Imagen => PAComun.Properties.Resources.Servicio_PantallaTactil;

        public override List<Type> ClasesEventoRecepcion => new List<Type>()
        {
            typeof(Eventos.PGEvento_Timer1m),
            typeof(Eventos.PGEvento_Timer1s),
            typeof(SAEvento_DisparoAvisoFinalizado),
            typeof(SAEvento_NuevaAccionPendiente),
        };

        public override bool RequiereLicencia => true;

        protected override Type ClaseVentana => typeof(FServicio_PantallaTactil);

        protected override Type ClaseConfiguracion => typeof(ConfiguracionServicioPantallaTactil);

        /// <summary>
        /// Null if the configuration object is of another type. OnIniciar reads Puerto from it
        /// without a check.
        /// </summary>
        public ConfiguracionServicioPantallaTactil MiConfiguracion => Configuracion as ConfiguracionServicioPantallaTactil;

        /// <summary>
        /// Método de apoyo, busca en la lista de terminales conectados, un terminal según su IDCama
        /// </summary>
        /// <param name="idCama"></param>
        /// <returns></returns>
        NX0419 TerminalDeIDCama(string idCama)
        {
            lock (this)
            {
                // The first match wins, so if two terminals share an IDCama every message goes to
                // the earlier one. Null when none matches, which the reader answers with error
                // code 1.
                return _TerminalesConectados.FirstOrDefault(t => t.IDCama == idCama);
            }
        }

        /// <summary>
        /// Método de apoyo, busca en la lista de terminales conectados, un terminal según su ID
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        NX0419 TerminalDeID(int ID)
        {
            lock (this)
            {
                // Same lookup by database resource ID, under the same lock.
                return _TerminalesConectados.FirstOrDefault(t => t.ID == ID);
            }
        }

        /// <summary>
        /// Rellena un mensaje de respuesta de búsqueda de trabajador, a partir de los datos del trabajador en BD.
        /// </summary>
        /// <param name="trabajador"></param>
        /// <param name="CodigoTarjeta"></param>
        /// <returns></returns>
        private PersonalIdentificado BuscarPersona(TRA_Trabajador trabajador, string codigoTarjeta)
        {
            PersonalIdentificado msg = new PersonalIdentificado();
            // A null worker yields only Error = 1, with every other field left at its default.
            // This is how unknown cards and PINs are reported back.
            if (trabajador == null)
            {
                msg.Error = 1;
            }
            else
            {
                msg.Error = 0;
                msg.CodigoTarjeta = codigoTarjeta;
                msg.IDTrabajador = trabajador.IDPersona;
                msg.PIN = trabajador.PAC_Persona.PIN;
                msg.Trabajador = trabajador.NombreCompleto;
                bool isEnfermera = false;
                bool isMedico = false;
                bool isMantenimiento;
                bool isPresencia;
                // The role flags are filled only when GetPermisosTrabajador returns true;
                // otherwise they keep the message defaults.
                if (trabajador.GetPermisosTrabajador(out isEnfermera, out isMedico, out isMantenimiento, out isPresencia))
                {

                    msg.EsEnfermera = isEnfermera ? 1 : 0;
                    msg.EsMantenimiento = isMantenimiento ? 1 : 0;
                    msg.EsMedico = isMedico ? 1 : 0;
                }
            }
            return msg;
        }
        protected override void OnIniciar()
        {
            // Created before anything else, so the timers and the listener thread always find the
            // list non-null.
            _TerminalesConectados = new List<NX0419>();
            ActualizarTablasBD();

            // Abrimos servicio de comunicación
            _TCPListener = new TcpListener(IPAddress.Any, MiConfiguracion.Puerto);
            // Start opens the backlog. The thread takes connections only after Pending reports
            // one, so its accept never blocks.
            _TCPListener.Start();
            Ventana.ActualizarControles(this);
            _FinalizarEscucha = false;
            // The listener thread owns the socket from here on: it accepts, sends and reads. All
            // other code only queues messages through EnviarMensaje.
            _ThreadListener = new Thread(ThreadProcesoNX0419);
            _ThreadListener.Start();
        }
        protected override void OnFinalizar()
        {
            // Shuts down in order: signal the loop, wait up to one second for it, close the client
            // stream and socket, and finally stop the listener.
            _FinalizarEscucha = true;
            if (!_ThreadListener.Join(1000))
            {
                _ThreadListener.Abort();
            }
            if (_Cliente != null)
            {
                if (_Cliente.Connected)
                {
                    NetworkStream n = _Cliente.GetStream();
                    if (n != null)
                    {
                        n.Close();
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
        /// Envía a la pantalla táctil los textos disponibles y en uso para marcar un aviso.
        /// </summary>
        /// <param name="terminal"></param>
        public void EnviarMotivosAlarma(NX0419 terminal)
        {
            // Sends every motive whose action type is Resolver in a single message. IDPadre is
            // sent as text, and a motive without a parent gets null, so root motives can be told
            // apart from child ones. Codigo keeps its default when there is no linked
            // SAT_TipoMotivoAccion.
            RespuestaMotivosAlarma msg = new RespuestaMotivosAlarma();
            msg.MotivosAlarma = new List<RespuestaMotivosAlarma.MotivoAlarma>();
            using (BDDataContext bd = new BDDataContext())
            {
                List<SBA_TipoMotivoAccion> ltma = bd.SBA_TipoMotivoAccions.Where(t => t.IDTipoAccion == (int)TipoAccion.TipoAccionEnum.Resolver).ToList();
                foreach (SBA_TipoMotivoAccion tma in ltma)
                {
                    RespuestaMotivosAlarma.MotivoAlarma nm = new RespuestaMotivosAlarma.MotivoAlarma();
                    if (tma.SAT_TipoMotivoAccion != null)
                    {
                        nm.Codigo = tma.SAT_TipoMotivoAccion.Codigo;
                    }
                    nm.ID = tma.ID;
                    if (tma.IDPadre.HasValue)
                    {
                        nm.IDPadre = tma.IDPadre.ToString();
                    }
                    else
                    { 
                        nm.IDPadre = null;
                    }
                    nm.Texto = tma.Nombre;
                    msg.MotivosAlarma.Add(nm);
                }
                // By this point the message is fully built in memory; only the queueing happens
                // inside the using block.
                terminal.EnviarMensaje(msg);
            }
        }
        /// <summary>
        /// Envía a la pantalla táctil los textos disponibles y en uso para marcar una tarea.
        /// </summary>
        /// <param name="terminal"></param>
        public void EnviarMotivosTarea(NX0419 terminal)
        {
            // Same shape as EnviarMotivosAlarma but for motives of type Realizar, sent as
            // RespuestaMotivosTarea.
            RespuestaMotivosTarea msg = new RespuestaMotivosTarea();
            msg.MotivosTarea = new List<RespuestaMotivosTarea.MotivoTarea>();
            using (BDDataContext bd = new BDDataContext())
            {
                List<SBA_TipoMotivoAccion> ltma = bd.SBA_TipoMotivoAccions.Where(t => t.IDTipoAccion == (int)TipoAccion.TipoAccionEnum.Realizar).ToList();
                foreach (SBA_TipoMotivoAccion tma in ltma)
                {
                    RespuestaMotivosTarea.MotivoTarea nm = new RespuestaMotivosTarea.MotivoTarea();
                    if (tma.SAT_TipoMotivoAccion != null)
                    {
                        nm.Codigo = tma.SAT_TipoMotivoAccion.Codigo;
                    }
                    nm.ID = tma.ID;
                    if (tma.IDPadre.HasValue)
                    {
                        nm.IDPadre = tma.IDPadre.ToString();
                    }
                    else
                    {
                        nm.IDPadre = null;
                    }
                    nm.Texto = tma.Nombre;
                    msg.MotivosTarea.Add(nm);
                }
                terminal.EnviarMensaje(msg);
            }
        }

        /// <summary>
        /// Envía a la pantalla táctil la lista de todos los pacientes atendidos por el terminal.
        /// </summary>
        public void EnviarListaPacientes(NX0419 terminal)
        {
            RespuestaLeerPacientes resp = new RespuestaLeerPacientes();
            using (BDDataContext bd = new BDDataContext())
            {
                resp.Pacientes = new List<RespuestaLeerPacientes.Paciente>();

                // A patient belongs to the terminal when its zone is the terminal's room or any
                // zone that PLA_LeerZonasHijas returns for that room.
                List<VPLA_ClienteZona> pacientes = bd.VPLA_ClienteZonas.Where(x => x.IDZona == terminal.IDZonaHabitacion || bd.PLA_LeerZonasHijas(terminal.IDZonaHabitacion).Where(w => w.IDZona == x.IDZona).Count() != 0).ToList();

                foreach (var paciente in pacientes)
                {
                    // Each patient is built inside its own try. A missing client, zone or current
                    // plaza skips only that patient, and the rest are still sent.
                    try
                    {
                        RespuestaLeerPacientes.Paciente pac = new RespuestaLeerPacientes.Paciente();
                        CLI_Cliente cliente = bd.CLI_Clientes.FirstOrDefault(x => x.IDPersona == paciente.IDCliente);
                        pac.ID = paciente.IDCliente;
                        pac.Nombre = cliente.PAC_Persona.NombreCompleto;
                        pac.Cama = bd.PLA_Zonas.FirstOrDefault(x => x.ID == paciente.IDZona).Nombre;
                        // The admission date is the start of the patient's current plaza,
                        // formatted "yyyy-MM-dd".
                        pac.FechaAlta = cliente.PlazaActual().FechaInicio.ToString("yyyy-MM-dd");
                        resp.Pacientes.Add(pac);
                    }
                    catch (Exception E)
                    {
                    }
                }
            }
            // Sent even when the list is empty, so the screen receives an empty list rather than
            // nothing.
            terminal.EnviarMensaje(resp);
        }
        public void EnviarListaActividadesAutocodificar(NX0419 terminal)
        {
            // Sends one message per activity rather than a single list; nothing is sent when there
            // are none.
            List<ActividadAutocodificar> ltm = GetActividadesAutocodificar(terminal);
            foreach (ActividadAutocodificar tm in ltm)
            {
                terminal.EnviarMensaje(tm);
            }
        }

        /// <summary>
        /// Counts minute ticks. Reaching 5 resends the lists to every terminal and resets the
        /// count, so they go out on every fifth call of OnTimer1Minuto.
        /// </summary>
        int cont_EnvioMotivos = 0;
        void OnTimer1Minuto(UInt64 iteracion)
        {
            // Runs on every minute tick, before the counter is checked.
            ActualizarTablasBD();
            cont_EnvioMotivos++;
            if (cont_EnvioMotivos == 5)
            {
                // Iterates the snapshot copy, so the service lock is not held during the database
                // queries for each terminal.
                foreach (var nx in TerminalesConectados)
                {
                    EnviarListaPacientes(nx);
                    EnviarMotivosAlarma(nx);
                    EnviarMotivosTarea(nx);
                }
                cont_EnvioMotivos = 0;
            }
        }
        void OnTimer1Segundo(UInt64 iteracion)
        {
            // Acts on every tenth one-second tick: iterations 0, 10, 20 and so on, since 0 % 10 is
            // 0. Each such tick pings the bridge and lets every terminal check its timeout and
            // poll schedule.
            if (iteracion % 10 == 0)
            {
                // The ping carries no IDTerminal and is queued only while a client exists.
                // Incoming pings are skipped by the reader.
                EnviarMensaje(new PingPTactil());
                foreach (var nx in _TerminalesConectados)
                {
                    nx.Update10Segundos();
                }
            }
        }
        /// <summary>
        /// True when no terminal in the list has the resource's ID.
        /// </summary>
        private bool TerminalNoConectado(REC_Recurso x) => _TerminalesConectados.Exists(y => y.ID == x.ID) == false;

        /// <summary>
        /// Al perder el cliente, marca todos los terminales en estado desconocido.
        /// </summary>
        void ClienteDesconectado()
        {
            foreach (NX0419 nx in _TerminalesConectados)
            {
                // Going through the Estado setter also resets UltimoEstado and the poll time.
                // After a reconnection, each terminal therefore starts with a fresh 600-second
                // window.
                nx.Estado = NX0419.TEstadoTerminal.DESCONOCIDO;
            }
            Ventana.ActualizarControles(this);
        }
        public void EnviarMensaje(MensajesPantallaTactil mensaje)
        {
            lock (_ColaEnviar)
            {
                // Messages are discarded, not kept, while no client is connected. The queue is
                // shared with the listener thread, which drains it under the same lock.
                if (_Cliente != null)
                {
                    _ColaEnviar.Enqueue(mensaje);
                }
            }
        }

        public bool HayClienteConectado() => _Cliente != null;
        public void ErrorTerminal(NX0419 terminal)
        {
            // Only refreshes the window; the terminal stays in the list and keeps being polled.
            Ventana.ActualizarControles(this);
        }

        void ThreadProcesoNX0419()
        {
            // Holds decoded text that has not yet formed a complete framed message. It lives for
            // the whole loop and is not cleared when the client changes.
            string buffer = "";
            while (_FinalizarEscucha == false)
            {
                // Pending does not block, so the accept below returns at once. A new connection
                // always replaces the current one.
                if (_TCPListener.Pending())
                {
                    // Si había algún cliente lo damos de baja
                    if (_Cliente != null)
                    {
                        if (_Cliente.Connected)
                        {
                            NetworkStream n = _Cliente.GetStream();
                            if (n != null)
                            {
                                n.Close();
                            }
                        }
                        _Cliente.Close();
                        _Cliente = null;
                        // The old client's terminals are marked DESCONOCIDO before the new client
                        // is accepted.
                        ClienteDesconectado();
                    }

                    // Aceptamos el nuevo cliente
                    _Cliente = _TCPListener.AcceptTcpClient();

                    // Al aceptar un nuevo cliente, pedimos estado de todos los terminales
                    var msg_ajax = new ConsultaEstadoPTactiles();
                    // "ALL" asks the bridge for every terminal's state. Each per-terminal reply
                    // then triggers configuration, patients and motives for that terminal. It is
                    // queued only after _Cliente is set, because EnviarMensaje drops messages
                    // while it is null.
                    msg_ajax.IDTerminal = "ALL";
                    EnviarMensaje(msg_ajax);
                    Ventana.ActualizarControles(this);
                }
                if (_Cliente != null)
                {
                    // The same stream serves both writing the queue and reading. data is a new
                    // 1024-byte array on each pass, and longer messages are assembled across
                    // passes in buffer.
                    NetworkStream n = _Cliente.GetStream();
                    int size_buffer = 1024;
                    Byte[] data = new Byte[size_buffer];
                    bool socket_error = false;
                    lock (_ColaEnviar)
                    {
                        if (_Cliente != null)
                        {
                            while (_ColaEnviar.Count > 0)
                            {
                                MensajesPantallaTactil env = _ColaEnviar.Dequeue();
                                // Each message is framed with the tokens and encoded as UTF-16
                                // little-endian (Encoding.Unicode) without a byte-order mark. The
                                // reader decodes incoming bytes the same way.
                                string mensajeXml = Token_InicioMensaje + env.Serializar() + Token_FinMensaje;
                                byte[] enviarBuffer = Encoding.Unicode.GetBytes(mensajeXml);
                                try
                                {
                                    Console.WriteLine("Enviado: " + mensajeXml);
                                    n.Write(enviarBuffer, 0, enviarBuffer.Length);
                                    n.Flush();
                                }
                                catch
                                {
                                    // Draining stops at the first failed write. The failed message
                                    // is already dequeued, and later messages stay queued for the
                                    // next client.
                                    socket_error = true;
                                    break;
                                }
                            }
                        }
                    }
                    if (socket_error)
                    {
                        // A write failure closes the stream and socket and marks every terminal
                        // DESCONOCIDO. The loop then goes on waiting for a new connection.
                        if (_Cliente.Connected)
                        {
                            NetworkStream p = _Cliente.GetStream();
                            if (p != null)
                            {
                                p.Close();
                            }
                        }
                        _Cliente.Close();
                        _Cliente = null;
                        ClienteDesconectado();
                    }
                    else
                    {
                        if (n.CanRead == false || n.DataAvailable == false)
                        {
                            // With no data waiting, the thread sleeps 100 ms. This is also how
                            // long a newly queued message can wait before it is written.
                            Thread.Sleep(100);
                        }
                        else
                        {
                            int bytes = 0;
                            try
                            {
                                // A zero-byte read adds nothing to buffer; the loop sleeps and
                                // starts over.
                                bytes = n.Read(data, 0, size_buffer);
                                if (bytes == 0)
                                {
                                    Thread.Sleep(100);
                                    continue;
                                }
                            }
                            catch
                            {
                                // A read failure is handled like a write failure: the client is
                                // closed, set to null and its terminals marked DESCONOCIDO.
                                if (_Cliente.Connected)
                                {
                                    NetworkStream p = _Cliente.GetStream();
                                    if (p != null)
                                    {
                                        p.Close();
                                    }
                                }
                                _Cliente.Close();
                                _Cliente = null;
                                ClienteDesconectado();

                                continue;
                            }
                            // The new text is appended to buffer. The loop below removes each
                            // complete message and keeps any incomplete tail for later reads. With
                            // tokens shortened to S and E, the text "xx S A E S B" first yields A
                            // and leaves "S B". The next pass finds a start but no end, so it
                            // stops and waits for more data.
                            buffer += Encoding.Unicode.GetString(data, 0, bytes);
                            while (buffer.Length > 0)
                            {
                                //Buscamos posición inicio y final
                                int inicio = buffer.IndexOf(Token_InicioMensaje);
                                int fin = buffer.IndexOf(Token_FinMensaje);
                                //Si no hay inicio
                                if (inicio < 0)
                                {
                                    // Si no hay inicio pero hay fin: borramos hasta el final del mensaje el buffer
                                    if (fin >= 0)
                                    {
                                        //En caso de haber un final de mensaje, eliminamos todo hasta el final de mensaje.
                                        buffer = buffer.Remove(0, fin + Token_FinMensaje.Length);
                                        break;
                                    }
                                    else
                                    {
                                        // Si no hay ni inicio ni fin borramos completamente
                                        buffer = "";
                                        break;
                                    }
                                }
                                // Si hay inicio pero no hay fin esperamos más
                                if (fin < 0)
                                {
                                    // A start token with no end yet: keep everything and wait for
                                    // more bytes.
                                    break;
                                }

                                // En este momento seguro fin>=0 e inicio>=0. Pueden ser iguales a 0 si está el buffer preparado
                                if (fin < inicio)
                                {
                                    // An end token before the start token means the text before
                                    // the start is a truncated message. It is cut so the start
                                    // token sits at position 0, e.g. "A E S B E" becomes "S B E",
                                    // and that message is handled after the next read.
                                    buffer = buffer.Remove(0, inicio);
                                    break;
                                }
                                //Se guarda el mensaje serializado en str y se procesa
                                string mensajeXml = buffer.Substring(inicio + Token_InicioMensaje.Length, fin - inicio - Token_InicioMensaje.Length);
                                // Removes the message and its end token; any text before the start
                                // token goes with it.
                                buffer = buffer.Remove(0, fin + Token_FinMensaje.Length);
                                // Accent escapes are turned back into letters before
                                // deserializing, so the XML parser sees the real characters.
                                mensajeXml = ProcesarBufferRecibido(mensajeXml);

                                try
                                {
                                    Console.WriteLine("Recibido: " + mensajeXml);
                                    // Text that fails to deserialize, or is not a
                                    // MensajesPantallaTactil, falls to the outer catch and is
                                    // answered with error 2 and no IDTerminal.
                                    MensajesPantallaTactil msg = (MensajesPantallaTactil)PGObjetoSerializableXML.Deserializar(mensajeXml);
                                    if (msg is PingPTactil ping)
                                    {
                                        continue;
                                    }

                                    // Messages are routed only to known terminals. An unknown
                                    // IDTerminal gets error 1, sent back with the same ID.
                                    NX0419 ccp = TerminalDeIDCama(msg.IDTerminal);
                                    if (ccp != null)
                                    {
                                        // Tratamos el mensaje del terminal
                                        try
                                        {
                                            // Exceptions from the handler are logged and answered
                                            // to the sender with error 3, so one bad request does
                                            // not end the listener thread.
                                            PantallaTactil_MensajeRecibido(ccp, msg);
                                        }
                                        catch (Exception e)
                                        {
                                            PGNucleo.PGLog.LogError("Error procesando mensaje: " + mensajeXml, e);
                                            ErrorPTactil msger_e = new ErrorPTactil();
                                            msger_e.Error = 3;
                                            msger_e.IDTerminal = msg.IDTerminal;
                                            EnviarMensaje(msger_e);
                                        }
                                    }
                                    else
                                    {
                                        ErrorPTactil msger_e = new ErrorPTactil();
                                        msger_e.Error = 1;
                                        msger_e.IDTerminal = msg.IDTerminal;
                                        EnviarMensaje(msger_e);
                                    }
                                }
                                catch (Exception e)
                                {
                                    ErrorPTactil msger_e = new ErrorPTactil();
                                    msger_e.Error = 2;
                                    EnviarMensaje(msger_e);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // No client yet: idle for 100 ms before checking for a connection again.
                    Thread.Sleep(100);
                }
            }
        }
        /// <summary>
        /// Los caracteres acentuados llegan representados con el signo backslash y un código.
        /// Este método convierte las marcas de carácter acentuado en su carácter equivalente.
        /// </summary>
        /// <param name="cad"></param>
        /// <returns></returns>
        private string ProcesarBufferRecibido(string cad)
        {
            // Decodes backslash escapes. Digit 1 gives an acute vowel, 2 a grave one and 3 a
            // diaeresis, keeping the letter's case, e.g. \1e becomes é and \3U becomes Ü.
            cad = cad.Replace("\\1a", "á");
            cad = cad.Replace("\\1e", "é");
            cad = cad.Replace("\\1i", "í");
            cad = cad.Replace("\\1o", "ó");
            cad = cad.Replace("\\1u", "ú");
            cad = cad.Replace("\\1A", "Á");
            cad = cad.Replace("\\1E", "É");
            cad = cad.Replace("\\1I", "Í");
            cad = cad.Replace("\\1O", "Ó");
            cad = cad.Replace("\\1U", "Ú");
            cad = cad.Replace("\\2a", "à");
            cad = cad.Replace("\\2e", "è");
            cad = cad.Replace("\\2i", "ì");
            cad = cad.Replace("\\2o", "ò");
            cad = cad.Replace("\\2u", "ù");
            cad = cad.Replace("\\2A", "À");
            cad = cad.Replace("\\2E", "È");
            cad = cad.Replace("\\2I", "Ì");
            cad = cad.Replace("\\2O", "Ò");
            cad = cad.Replace("\\2U", "Ù");
            cad = cad.Replace("\\3a", "ä");
            cad = cad.Replace("\\3e", "ë");
            cad = cad.Replace("\\3i", "ï");
            cad = cad.Replace("\\3o", "ö");
            cad = cad.Replace("\\3u", "ü");
            cad = cad.Replace("\\3A", "Ä");
            cad = cad.Replace("\\3E", "Ë");
            cad = cad.Replace("\\3I", "Ï");
            cad = cad.Replace("\\3O", "Ö");
            cad = cad.Replace("\\3U", "Ü");
            // Runs after the vowel escapes. Every backslash followed by n or N anywhere in the
            // text becomes ñ or Ñ.
            cad = cad.Replace("\\n", "ñ");
            cad = cad.Replace("\\N", "Ñ");
            return cad;            
        }

        /// <summary>
        /// A partir de la zona de un terminal buscamos su habitación recorriendo las zonas padre.
        /// </summary>
        /// <param name="bdZona"></param>
        /// <returns></returns>
        private int ZonaHabitacionDeZonaTerminal(PLA_Zona bdZona)
        {
            if (bdZona == null)
            {
                // -1 means there is no zone at all.
                return -1;
            }
            // 0 marks "no room found yet" while the loop walks up the IDPadre chain.
            int idHab = 0;
            while (true)
            {
                if (bdZona.IDTipoZona == (int)TipoZona.TipoZonaEnum.Habitación)
                {
                    idHab = bdZona.ID;
                    break;
                }
                if (bdZona.IDPadre == null)
                {
                    break;
                }
                bdZona = bdZona.IDPadrePLA_Zona;
            }
            // When the chain reaches its root without finding a room, the root's ID is returned.
            // For example, bed 12 → room 8 → floor 3 returns 8, while bed 12 → floor 3 with no
            // room returns 3.
            if (idHab == 0)
            {
                idHab = bdZona.ID;
            }
            return idHab;
        }
        /// <summary>
        /// Obtiene las alarmas atendidas e ignoradas de entre las zonas dependientes del terminal
        /// </summary>
        /// <param name="terminal"></param>
        /// <param name="cantidad"></param>
        /// <param name="ultimoID"></param>
        /// <returns></returns>
        private List<AlarmaAtendida> GetListaAlarmasAtendidas(NX0419 terminal, int cantidad, int ultimoID)
        {
            List<AlarmaAtendida> ltm = new List<AlarmaAtendida>();
            using (BDDataContext bd = new BDDataContext())
            {
                // Selects live (DisparoVivo) warnings of type AVISO_AVISADOR in any of the
                // terminal's child zones, newest trigger first.
                List<VSBA_AvisoInformacionAgrupada> aviso = bd.VSBA_AvisoInformacionAgrupadas.Where(a => a.IDTipoAviso == (int)TipoAviso.TipoAvisoEnum.AVISO_AVISADOR && a.DisparoVivo == true && terminal.ListaZonasHija.Contains(a.IDZona.Value)).OrderByDescending(f => f.FechaDisparo).ToList();
                foreach (var a in aviso)
                {
                    AlarmaAtendida nat = new AlarmaAtendida();
                    nat.Dispositivo = a.Origen;
                    nat.FechaDisparo = a.FechaDisparo.ToString("yyyy-MM-dd HH:mm:ss");
                    nat.IDAlarma = a.IDDisparoAviso;
                    nat.IDAvisoBD = a.IDAviso.Value;
                    // 0 stands for "no patient reference".
                    nat.IDPaciente = a.IDReferencia.HasValue ? a.IDReferencia.Value : 0;
                    nat.Texto = a.TextoAviso;
                    nat.Zona = a.Zona;
                    ltm.Add(nat);
                }
            }
            return ltm;
        }

        private List<AlarmaCodificada> GetListaAlarmasCodificadas(NX0419 terminal, int cantidad, int ultimoID)
        {
            List<AlarmaCodificada> ltm = new List<AlarmaCodificada>();
            using (BDDataContext bd = new BDDataContext())
            {
                // Selects finished warnings of type AVISO_AVISADOR whose IDDisparoAviso is above
                // ultimoID, newest by trigger date, at most cantidad rows. For example, ultimoID
                // 500 and cantidad 20 return up to 20 finished alarms with IDs from 501; cantidad
                // 0 returns none.
                List<VSBA_AvisoInformacionAgrupada> aviso = bd.VSBA_AvisoInformacionAgrupadas.Where(a => a.IDTipoAviso == (int)TipoAviso.TipoAvisoEnum.AVISO_AVISADOR && a.DisparoVivo == false && terminal.ListaZonasHija.Contains(a.IDZona.Value) && a.IDDisparoAviso > ultimoID).OrderByDescending(f => f.FechaDisparo).Take(cantidad).ToList();
                foreach (var a in aviso)
                {
                    AlarmaCodificada nat = new AlarmaCodificada();
                    nat.Dispositivo = a.Origen;
                    nat.FechaDisparo = a.FechaDisparo.ToString("yyyy-MM-dd HH:mm:ss");
                    // With no completion date stored, the trigger date is repeated, so
                    // FechaFinalizacion always has a value.
                    nat.FechaFinalizacion = (a.FechaRealizacion.HasValue) ? a.FechaRealizacion.Value.ToString("yyyy-MM-dd HH:mm:ss") : nat.FechaDisparo;
                    nat.Motivo = a.Motivo;
                    nat.Informacion = a.Observaciones;
                    nat.IDAlarma = a.IDDisparoAviso;
                    nat.IDAvisoBD = a.IDAviso.Value;
                    nat.Paciente = a.Referencia;
                    nat.Realizador = a.Realizador;
                    nat.Texto = a.TextoAviso;
                    nat.Zona = a.Zona;
                    ltm.Add(nat);
                }
            }
            return ltm;
        }
        private AlarmaCodificada BuscarAlarmaCodificadaPorID(int id)
        {
            using (BDDataContext bd = new BDDataContext())
            {
                // Looks the trigger up by IDDisparoAviso whatever its type or state; returns null
                // when it is missing.
                VSBA_AvisoInformacionAgrupada a = bd.VSBA_AvisoInformacionAgrupadas.FirstOrDefault(x => x.IDDisparoAviso == id);
                if (a == null)
                {
                    return null;
                }
                AlarmaCodificada nat = new AlarmaCodificada();
                nat.Dispositivo = a.Origen;
                nat.FechaDisparo = a.FechaDisparo.ToString("yyyy-MM-dd HH:mm:ss");
                nat.FechaFinalizacion = (a.FechaRealizacion.HasValue) ? a.FechaRealizacion.Value.ToString("yyyy-MM-dd HH:mm:ss") : nat.FechaDisparo;
                nat.Motivo = a.Motivo;
                nat.Informacion = a.Observaciones;
                nat.IDAlarma = a.IDDisparoAviso;
                nat.IDAvisoBD = a.IDAviso.Value;
                nat.Paciente = a.Referencia;
                nat.Realizador = a.Realizador;
                nat.Texto = a.TextoAviso;
                nat.Zona = a.Zona;
                return nat;
            }
        }

        private List<ActividadAutocodificar> GetActividadesAutocodificar(NX0419 terminal)
        {
            List<ActividadAutocodificar> ltm = new List<ActividadAutocodificar>();
            using (BDDataContext bd = new BDDataContext())
            {
                // Selects live AVISO_ACCION warnings in the terminal's child zones whose origin is
                // PanelPorAplicacion, in the order the query returns them.
                List<VSBA_AvisoInformacionAgrupada> aviso = bd.VSBA_AvisoInformacionAgrupadas.Where(a => a.DisparoVivo == true && a.IDTipoAviso == (int)TipoAviso.TipoAvisoEnum.AVISO_ACCION && a.IDTipoOrigen == (int)TipoOrigen.TipoOrigenEnum.PanelPorAplicacion && terminal.ListaZonasHija.Contains(a.IDZona.Value)).ToList();

                foreach (var a in aviso)
                {
                    ActividadAutocodificar nat = new ActividadAutocodificar();
                    nat.FechaCreacion = a.FechaDisparo.ToString("yyyy-MM-dd HH:mm:ss");
                    nat.IDTarea = a.IDDisparoAviso;
                    nat.IDAvisoBD = a.IDAviso.Value;
                    ltm.Add(nat);
                }
            }
            return ltm;
        }
        /// <summary>
        /// Obtiene las tareas pendientes para el terminal que no haya realizado ya el trabajador.
        /// Solo pone las que están dirigidas directamente a su ID, a un grupo al que pertenece, o bien que están dirigidas a Todos los trabajadores como receptor.
        /// </summary>
        /// <param name="terminal"></param>
        /// <param name="cantidad"></param>
        /// <param name="ultimoID"></param>
        /// <returns></returns>
        private List<TareaPendiente> GetListaTareasPendientes(NX0419 terminal, int cantidad, int ultimoID, int idTrabajador)
        {
            List<TareaPendiente> ltm = new List<TareaPendiente>();
            using (BDDataContext bd = new BDDataContext())
            {
                // Selects live action warnings in the terminal's child zones, newest first. Each
                // one is then checked for this worker with further queries.
                List<VSBA_AvisoInformacionAgrupada> aviso = bd.VSBA_AvisoInformacionAgrupadas.Where(a => a.DisparoVivo == true && a.IDTipoAviso == (int)TipoAviso.TipoAvisoEnum.AVISO_ACCION && terminal.ListaZonasHija.Contains(a.IDZona.Value)).OrderByDescending(f => f.FechaDisparo).ToList();
                foreach (VSBA_AvisoInformacionAgrupada a in aviso)
                {
                    // Si ya fue realizada por este trabajador salimos
                    if (bd.SBA_AccionRealizadas.Any(ar => ar.IDDisparoAviso == a.IDDisparoAviso && ar.IDRealizador == idTrabajador))
                    {
                        continue;
                    }
                    bool hayRecurso = false;
                    // A task qualifies when any destination of any of its pending actions is this
                    // worker, all workers, or a profile held by the worker's user. A match ends
                    // only the inner loop, which is enough because hayRecurso stays true.
                    foreach (SBA_AccionPendiente ap in bd.SBA_AccionPendientes.Where(ap => ap.IDDisparoAviso == a.IDDisparoAviso))
                    {
                        foreach (var destino in ap.LeerDestinos())
                        {
                            if (destino is SAActorAviso_Trabajador && destino.ID == idTrabajador)
                            {
                                hayRecurso = true;
                                break;
                            }
                            if (destino is SAActorAviso_TodosTrabajadores)
                            {
                                hayRecurso = true;
                                break;
                            }
                            if ((destino is SAActorAviso_GrupoTrabajador) && idTrabajador > 0)
                            {
                                // Compares the group ID with the worker's user profile IDs. A
                                // missing worker or user gives null, which fails the == true test;
                                // this branch is also skipped when idTrabajador is 0 or less.
                                if (bd.TRA_Trabajadors.FirstOrDefault(p => p.IDPersona == idTrabajador)?.PGT_Usuario?.PGT_Usuario_Perfils.Select(pe => pe.IDPerfil).Contains(destino.ID) == true)
                                {
                                    hayRecurso = true;
                                    break;
                                }
                            }
                        }
                    }
                    if (hayRecurso)
                    {
                        TareaPendiente nat = new TareaPendiente();
                        nat.FechaDisparo = a.FechaDisparo.ToString("yyyy-MM-dd HH:mm:ss");
                        nat.IDTarea = a.IDDisparoAviso;
                        nat.IDAvisoBD = a.IDAviso.Value;
                        nat.Texto = a.TextoAviso;
                        ltm.Add(nat);
                    }
                }
            }
            return ltm;
        }

        private List<TareaCodificada> GetListaTareasCodificadas(NX0419 terminal, int cantidad, int ultimoID)
        {
            List<TareaCodificada> ltm = new List<TareaCodificada>();
            using (BDDataContext bd = new BDDataContext())
            {
                // Same selection as GetListaAlarmasCodificadas but for AVISO_ACCION: finished
                // tasks above ultimoID, newest first, at most cantidad rows.
                List<VSBA_AvisoInformacionAgrupada> aviso = bd.VSBA_AvisoInformacionAgrupadas.Where(a => a.IDTipoAviso == (int)TipoAviso.TipoAvisoEnum.AVISO_ACCION && a.DisparoVivo == false && terminal.ListaZonasHija.Contains(a.IDZona.Value) && a.IDDisparoAviso > ultimoID).OrderByDescending(f => f.FechaDisparo).Take(cantidad).ToList();
                foreach (var a in aviso)
                {
                    TareaCodificada nat = new TareaCodificada();
                    nat.FechaDisparo = a.FechaDisparo.ToString("yyyy-MM-dd HH:mm:ss");
                    nat.FechaFinalizacion = (a.FechaRealizacion.HasValue) ? a.FechaRealizacion.Value.ToString("yyyy-MM-dd HH:mm:ss") : nat.FechaDisparo;
                    nat.Motivo = a.Motivo;
                    nat.Informacion = a.Observaciones;
                    nat.IDTarea = a.IDDisparoAviso;
                    nat.IDAvisoBD = a.IDAviso.Value;
                    nat.Paciente = a.Referencia;
                    nat.Realizador = a.Realizador;
                    nat.Texto = a.TextoAviso;
                    nat.Zona = a.Zona;
                    ltm.Add(nat);
                }
            }
            return ltm;
        }

        private TareaCodificada BuscarTareaCodificadaPorID(int id)
        {
            using (BDDataContext bd = new BDDataContext())
            {
                // Looks the trigger up by ID whatever its type or state; returns null when it is
                // missing.
                VSBA_AvisoInformacionAgrupada a = bd.VSBA_AvisoInformacionAgrupadas.FirstOrDefault(x => x.IDDisparoAviso == id);
                if (a == null)
                {
                    return null;
                }
                TareaCodificada nat = new TareaCodificada();
                nat.FechaDisparo = a.FechaDisparo.ToString("yyyy-MM-dd HH:mm:ss");
                nat.FechaFinalizacion = (a.FechaRealizacion.HasValue) ? a.FechaRealizacion.Value.ToString("yyyy-MM-dd HH:mm:ss") : nat.FechaDisparo;
                nat.Motivo = a.Motivo;
                nat.Informacion = a.Observaciones;
                nat.IDTarea = a.IDDisparoAviso;
                nat.IDAvisoBD = a.IDAviso.Value;
                nat.Paciente = a.Referencia;
                nat.Realizador = a.Realizador;
                nat.Texto = a.TextoAviso;
                nat.Zona = a.Zona;
                return nat;
            }
        }

        void PantallaTactil_MensajeRecibido(NX0419 terminal, MensajesPantallaTactil mensaje)
        {
            // Dispatches on the runtime type of the message. Types not listed here are ignored
            // without a reply.
            if (mensaje is PingPTactil)
            {
                return;
            }
            if (mensaje is TarjetaLeida)
            {
                TarjetaLeida msg = mensaje as TarjetaLeida;
                using (BDDataContext bd = new BDDataContext())
                {
                    // The card code is resolved to a person, then to a worker. If either is
                    // missing, trabajador stays null and the reply carries Error = 1.
                    VREC_Persona_Tarjeta bdPersona = bd.VREC_Persona_Tarjetas.FirstOrDefault(r => r.Codigo == msg.CodigoTarjeta);

                    TRA_Trabajador trabajador = null;
                    if (bdPersona != null)
                    {
                        trabajador = bd.TRA_Trabajadors.FirstOrDefault(x => x.IDPersona == bdPersona.IDPersona);
                    } 
                    // An attendance is raised only when the message asks for one and the worker is
                    // known. IDZonaHabitacion.Value throws when the terminal has no room, and the
                    // listener then answers with error 3.
                    if (msg.GenerarActividad == (int)PeticionLecturaTarjeta.TipoGenerarActividad.GenerarActividad && trabajador != null)
                    {
                        VREC_CodigoRecurso r = bd.VREC_CodigoRecursos.FirstOrDefault(x => x.Codigo == msg.CodigoTarjeta);

                        GenerarAtencion ga = new GenerarAtencion();
                        Atencion ate = new Atencion();
                        ate.FechaAtencion = DateTime.Now;
                        ate.IDHabitacion = terminal.IDZonaHabitacion.Value;
                        ate.IDTerminal = terminal.IDRecursoTerminalPadre;
                        ate.IDPersona = trabajador.IDPersona;
                        // Records the card's own resource as the medium when the code is
                        // registered, otherwise the terminal's parent resource.
                        ate.IDRecursoMedio = r != null ? r.IDRecurso : ate.IDTerminal;
                        ate.FechaRecepcion = DateTime.Now;
                        ate.EncolarSiNoPendientes = false;
                        ate.PuedeSerActividad = true;
                        ate.PuedeSerAtencion = false;
                        ga.Atencion = ate;
                        Servidor.EnviarEvento(this, ga);
                    }
                    // The identification reply is sent whether or not an attendance was generated.
                    PersonalIdentificado rsp = BuscarPersona(trabajador, msg.CodigoTarjeta);
                    terminal.EnviarMensaje(rsp);
                    Ventana.ActualizarControles(this);
                }
            }
            else if (mensaje is PINLeido)
            {
                PINLeido msg = mensaje as PINLeido;
                using (BDDataContext bd = new BDDataContext())
                {
                    // Takes the first worker whose person has this PIN. If two workers share a
                    // PIN, the row the query returns first is used.
                    TRA_Trabajador trabajador = bd.TRA_Trabajadors.FirstOrDefault(r => r.PAC_Persona.PIN == msg.PIN);
                    if (msg.GenerarActividad == (int)PeticionLecturaTarjeta.TipoGenerarActividad.GenerarActividad && trabajador != null)
                    {
                        GenerarAtencion ga = new GenerarAtencion();
                        Atencion ate = new Atencion();
                        ate.FechaAtencion = DateTime.Now;
                        ate.IDHabitacion = terminal.IDZonaHabitacion.Value;
                        ate.IDTerminal = terminal.IDRecursoTerminalPadre;
                        ate.IDPersona = trabajador.IDPersona;
                        // For PIN entry, the terminal's own resource is recorded as the medium.
                        ate.IDRecursoMedio = terminal.ID;
                        ate.FechaRecepcion = DateTime.Now;
                        ate.EncolarSiNoPendientes = false;
                        ate.PuedeSerActividad = true;
                        ate.PuedeSerAtencion = false;
                        ga.Atencion = ate;
                        Servidor.EnviarEvento(this, ga);
                    }
                    string codigo = "";
                    // This lookup throws when trabajador is null or has no card; codigo then stays
                    // empty. For a null worker, BuscarPersona reports Error = 1 anyway.
                    try
                    {
                        codigo = bd.VREC_Persona_Tarjetas.FirstOrDefault(x => x.IDPersona == trabajador.IDPersona).Codigo;
                    }
                    catch
                    {
                    }
                    PersonalIdentificado rsp = BuscarPersona(trabajador, codigo);
                    terminal.EnviarMensaje(rsp);
                    Ventana.ActualizarControles(this);
                }
            }
            else if(mensaje is PeticionFinalizarAlarma)
            {
                PeticionFinalizarAlarma msg = mensaje as PeticionFinalizarAlarma;              
                var ga = new GenerarCodificacion();
                using (BDDataContext bd = new BDDataContext())
                {
                    // Builds a Resolver action on the alarm's trigger and raises it as
                    // SAEvento_RealizarAccion. The database is only read here.
                    SAEvento_RealizarAccion raEv = new SAEvento_RealizarAccion();
                    raEv.AccionRealizada = new SAAccion_Realizada();
                    raEv.AccionRealizada.DisparoAviso = new SADisparoAviso();
                    raEv.AccionRealizada.DisparoAviso.IDDisparoAviso = msg.IDAlarma;
                    raEv.AccionRealizada.DisparoAviso.Fecha = DateTime.Now;
                    if (msg.IDPaciente != null)
                    {
                        // A patient reference is set only when IDPaciente matches some person's ID
                        // written as text.
                        PAC_Persona paciente = bd.PAC_Personas.FirstOrDefault(p => p.ID.ToString() == msg.IDPaciente);
                        if (paciente != null)
                        {
                            raEv.AccionRealizada.Referencia = SAActorAviso.De(SATipoActor.Paciente, paciente.ID);
                        }
                    }
                    try
                    {
                        // Links the trigger's first pending action. If there is none, the lookup
                        // throws and IDAccionPendiente keeps its default.
                        raEv.AccionRealizada.IDAccionPendiente = bd.SBA_AccionPendientes.FirstOrDefault(x => x.IDDisparoAviso == msg.IDAlarma).ID;
                    }
                    catch
                    {
                    }
                    raEv.AccionRealizada.Fecha = DateTime.Now;
                    raEv.AccionRealizada.IDTipoAccion = (int)TipoAccion.TipoAccionEnum.Resolver;
                    raEv.AccionRealizada.IDMotivoAccion = msg.IDMotivo;
                    raEv.AccionRealizada.Realizador = SAActorAviso.De(SATipoActor.Trabajador, msg.IDTrabajador);
                    raEv.AccionRealizada.Observaciones = msg.Observaciones;
                    Servidor.EnviarEvento(this, raEv);
                    // Remembers which alarm this terminal is closing; it is recorded after the
                    // event has been sent.
                    terminal.IDAlarmaEnEsperaDeFinalizacion = msg.IDAlarma;
                }
            }
            else if (mensaje is PeticionFinalizarTarea)
            {
                PeticionFinalizarTarea msg = mensaje as PeticionFinalizarTarea;
                using (BDDataContext bd = new BDDataContext())
                {
                    SAEvento_RealizarAccion raEv = new SAEvento_RealizarAccion();
                    raEv.AccionRealizada = new SAAccion_Realizada();
                    raEv.AccionRealizada.DisparoAviso = new SADisparoAviso();
                    raEv.AccionRealizada.DisparoAviso.IDDisparoAviso = msg.IDTarea;
                    raEv.AccionRealizada.DisparoAviso.Fecha = DateTime.Now;
                    try
                    {
                        raEv.AccionRealizada.IDAccionPendiente = bd.SBA_AccionPendientes.FirstOrDefault(x => x.IDDisparoAviso == msg.IDTarea).ID;
                    }
                    catch
                    {
                    }
                    raEv.AccionRealizada.Fecha = DateTime.Now;
                    raEv.AccionRealizada.IDTipoAccion = (int)TipoAccion.TipoAccionEnum.Realizar;
                    // The motive is optional for tasks: a value of 0 or less leaves it unset.
                    if (msg.IDMotivo > 0)
                    {
                        raEv.AccionRealizada.IDMotivoAccion = msg.IDMotivo;
                    }
                    // Worker ID 0 marks completion by the device itself, so the realizer becomes
                    // DispositivoProcesoAutoNotificado with ID 0.
                    if (msg.IDTrabajador == 0)
                    {
                        raEv.AccionRealizada.Realizador = SAActorAviso.De(SATipoActor.DispositivoProcesoAutoNotificado, msg.IDTrabajador);
                    }
                    else
                    { 
                        raEv.AccionRealizada.Realizador = SAActorAviso.De(SATipoActor.Trabajador, msg.IDTrabajador);
                    }
                    raEv.AccionRealizada.Observaciones = msg.Observaciones;
                    // Here the task is recorded on the terminal before the event is sent, the
                    // reverse of the alarm case.
                    terminal.IDTareaEnEsperaDeFinalizacion = msg.IDTarea;
                    Servidor.EnviarEvento(this, raEv);
                }
            }
            else if (mensaje is PeticionConsultarAlarmas)
            {
                PeticionConsultarAlarmas msg = mensaje as PeticionConsultarAlarmas;
                // Estado 2 asks for finished alarms; any other value returns the live ones.
                if (msg.Estado == 2)
                {
                    List<AlarmaCodificada> ltm = GetListaAlarmasCodificadas(terminal, msg.Total, msg.UltimoID);
                    foreach (var tm in ltm)
                    {
                        terminal.EnviarMensaje(tm);
                    }
                }
                else
                {
                    List<AlarmaAtendida> ltm = GetListaAlarmasAtendidas(terminal, msg.Total, msg.UltimoID);
                    foreach (var tm in ltm)
                    {
                        terminal.EnviarMensaje(tm);
                    }
                }
            }
            else if (mensaje is PeticionConsultarTareas)
            {
                PeticionConsultarTareas msg = mensaje as PeticionConsultarTareas;
                // Estado 2 asks for finished tasks. Any other value returns the pending tasks for
                // IDPersonal, and ultimoID and cantidad are passed through.
                if (msg.Estado == 2)
                {
                    List<TareaCodificada> ltm = GetListaTareasCodificadas(terminal, msg.Total, msg.UltimoID);
                    foreach (var tm in ltm)
                    {
                        terminal.EnviarMensaje(tm);
                    }
                }
                else
                {
                    List<TareaPendiente> ltm = GetListaTareasPendientes(terminal, msg.Total, msg.UltimoID, msg.IDPersonal);
                    foreach (var tm in ltm)
                    {
                        terminal.EnviarMensaje(tm);
                    }
                }
            }
            else if (mensaje is RespuestaEstadoPTactiles)
            {
                RespuestaEstadoPTactiles msg = mensaje as RespuestaEstadoPTactiles;
                // Codes 1 to 3 map to states. Any other code leaves Estado unchanged, so neither
                // timestamp moves, although configuration is still sent.
                switch (msg.Estado)
                {
                    case 1:
                        terminal.Estado = NX0419.TEstadoTerminal.DISPONIBLE;
                        break;
                    case 2:
                        terminal.Estado = NX0419.TEstadoTerminal.NO_DISPONIBLE;
                        break;
                    case 3:
                        terminal.Estado = NX0419.TEstadoTerminal.CUARENTENA;
                        break;
                }
                // Enviamos configuración
                ConfiguracionPTactil cpt = new ConfiguracionPTactil();
                cpt.IDTerminal = terminal.IDCama;
                cpt.IPTerminal = terminal.IPTerminalAsociado;
                cpt.Zona = terminal.Zona;
                terminal.EnviarMensaje(cpt);
                EnviarListaPacientes(terminal);
                EnviarMotivosAlarma(terminal);
                EnviarMotivosTarea(terminal);
                Ventana.ActualizarControles(this);
            }
        }
    }
}
