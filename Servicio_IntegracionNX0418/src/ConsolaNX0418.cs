/*
 * Manages one NX0418 console over TCP: it connects, reads framed messages byte by byte, decrypts
 * them, dispatches them by type, and sends encrypted XML replies. A background thread runs a state
 * machine. From NO_CONECTADO it connects; in CONECTADO it reads and pings. When the TCP connect
 * fails it moves through BUSCAR_UDP, SET_IP_UDP and RESET_UDP, driven by OnTramaUDP, before trying
 * again. The service pushes employees, connections, reasons, alarms and tasks in through the
 * Update and Nueva methods, which fill shared lists that the reply messages read. Encryption only
 * starts once the console's INFO_CONSOLA message supplies its MAC, so nothing can be sent before
 * that.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.Xml;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using BD;
using PAComun;
using Servicio_IntegracionNX0418.Properties;
using System.Linq;
using System.Xml.Linq;
using PAComun.SistemaAvisos;
using PGNucleo;
using System.Windows.Forms;

namespace Servicio_IntegracionNX0418
{
    public class ConsolaNX0418
    {
        public enum TipoConexion
        {
            PRINCIPAL,
            RESERVA,
            CONSOLA,
            CUALQUIERA
        };

        /// <summary>
        /// Connection lifecycle. The three UDP states are entered only after a failed TCP connect,
        /// and each falls back to NO_CONECTADO when more than five seconds have passed since the
        /// connect failure.
        /// </summary>
        public enum EstadoConexion
        {
            NO_CONECTADO,
            CONECTADO,
            BUSCAR_UDP,
            SET_IP_UDP,
            RESET_UDP
        };

        /// <summary>
        /// Worker currently logged in at the console, or the error entry produced when a login
        /// cannot be resolved.
        /// </summary>
        public class TrabajadorConectado
        {
            public int ID { get; set; }
            public String Nombre { get; set; }
            /// <summary>
            /// Sentinel ID for the error entry. It is an instance field, so each instance carries
            /// its own copy, initialised to -100.
            /// </summary>
            public int IDError = -100;
            /// <summary>
            /// Builds a new instance on every read, with ID set to IDError and the resource text
            /// for an unknown employee as the name.
            /// </summary>
            public static TrabajadorConectado GetTrabajadorError
            {
                get
                {
                    TrabajadorConectado ret = new TrabajadorConectado();
                    ret.ID = ret.IDError;
                    ret.Nombre = Resources.EmpleadoDesconocido;
                    return ret;
                }
            }
        }

        /// <summary>
        /// One terminal known to this console, keyed by ID and matched by IP in the message
        /// handlers. Its alarm list caches the alarms announced for that IP, so GET_LISTA_ALARMAS
        /// can answer from memory.
        /// </summary>
        public class Terminal
        {
            public int ID { get; set; }
            public String IP { get; set; }
            public PLA_Zona Zona { get; set; }
            public List<int> ListaZonasHijas { get; set; }
            public AlarmasPendientes ListaAlarmas { get; set; }

            /// <summary>
            /// Both collections start empty so callers can add to them without null checks.
            /// </summary>
            public Terminal()
            {
                this.ListaZonasHijas = new List<int>();
                this.ListaAlarmas = new AlarmasPendientes();
            }
        }

        public int ID { get; set; }
        public bool Nuevo { get; set; }
        private EstadoConexion _Estado;
        public EstadoConexion Estado
        {
            get { return _Estado; }
        }
        private String _Firmware;
        private Boolean _FinalizarEscuchaTCP;
        private Thread _ThreadComunicacionTCP;
        private TcpClient _ClienteTCP;
        private IAsyncResult _AsyncConnect;
        private PAComun.ConfiguracionRecursosXML.NX0418 _Configuracion;
        /// <summary>
        /// Also reset on every connect and every close, so the 30-second silence timeout in Worker
        /// always measures from a fresh start. Worker reads .Value, which relies on the field never
        /// actually being null.
        /// </summary>
        private DateTime? _UltimoMensajeRecibido = DateTime.Now; //Nulo si no se ha recibido ningún mensaje
        public DateTime? UltimoMensajeRecibido
        {
            get { return _UltimoMensajeRecibido; }
        }
        /// <summary>
        /// Fixed TCP port passed to BeginConnect. The host comes from the configured IP.
        /// </summary>
        private int _Puerto = 6661;
        private DateTime _UltimoMsgConexion;

        public String MAC
        {
            get { return _Configuracion.MAC; }
        }
        public String IP
        {
            get { return _Configuracion.IP; }
        }
        public String Mascara
        {
            get { return _Configuracion.MascaraRed; }
        }
        public String Gateway
        {
            get { return _Configuracion.Gateway; }
        }

        public String Firmware
        {
            get { return _Firmware; }
        }

        /// <summary>
        /// True only when the socket reports connected and the state machine reached CONECTADO. A
        /// socket whose connect completed but whose state was not yet promoted counts as
        /// disconnected.
        /// </summary>
        public bool Conectada
        {
            get
            {
                return _ClienteTCP != null && _ClienteTCP.Connected && _Estado == EstadoConexion.CONECTADO;
            }
        }
        
        //Si no hay ningún usuario logado tiene valor nulo
        public TrabajadorConectado TrabajadorLogado { get; set; }

        public String Recurso { get; set; }

        private Mutex mutEnviar = new Mutex();
        private Empleados _ListaEmpleados = new Empleados();
        /// <summary>
        /// The maps below are keyed by terminal or resource ID and hold IPs. UpdateConexiones
        /// rebuilds them, and they are serialized as-is into MensajeListaConexiones.
        /// </summary>
        private Dictionary<int, String> _ConexionesPrincipales = new Dictionary<int, string>();
        private Dictionary<int, String> _ConexionesReserva = new Dictionary<int, string>();
        private Dictionary<int, String> _ConexionConsolas = new Dictionary<int, string>();
        /// <summary>
        /// Reason catalogues sent in reply to GET_MOTIVOS_CODIFICACION. UpdateMotivos replaces the
        /// references without copying them.
        /// </summary>
        private Dictionary<int, String> _MotivosAlarmas = new Dictionary<int, string>();
        private Dictionary<int, String> _MotivosTareas = new Dictionary<int, string>();
        /// <summary>
        /// Union of the principal and reserve terminals. It is searched by IP or by alarm ID to
        /// route alarms and patient lists.
        /// </summary>
        private List<Terminal> _ListaTerminales = new List<Terminal>();
        /// <summary>
        /// A single shared task list for the logged-in worker. LeerTareasPendientes clears and
        /// refills this same instance, and logout empties it.
        /// </summary>
        private TareasPendientes _ListaTareas = new TareasPendientes();
        /// <summary>
        /// Accumulates the text of the frame being received between the start byte 0x02 and the end
        /// byte 0x03.
        /// </summary>
        private StringBuilder _Buffer = new StringBuilder();
        private byte[] _ArrayBuffer = new byte[1024 * 125];

        /// <summary>
        /// Stays null until INFO_CONSOLA arrives. While it is null, incoming frames are treated as
        /// plain text and outgoing messages are logged but not sent.
        /// </summary>
        private AesManaged _Encriptacion;

        private Servicio_IntegracionNX0418 _Servicio;
        /// <summary>
        /// Ping timing in seconds: a ping goes out every TIEMPO_PING, and silence longer than
        /// MAX_TIEMPO_SIN_PING closes the connection.
        /// </summary>
        private DateTime _UltimoPingEnviado = DateTime.Now;
        private int MAX_TIEMPO_SIN_PING = 30; //30 segundos
        private int TIEMPO_PING = 10;

        public ConsolaNX0418(int id, PAComun.ConfiguracionRecursosXML.NX0418 config)
        {
            this.ID = id;
            _Configuracion = config;
        }

        /// <summary>
        /// Replaces the configuration first, so MAC, IP, mask and gateway read the new values at
        /// once. It only pushes the parameters to the device when a live connection exists.
        /// Otherwise the new IP takes effect on the next BeginConnect.
        /// </summary>
        public void UpdateConfig(PAComun.ConfiguracionRecursosXML.NX0418 config)
        {
            _Configuracion = config;
            if (Conectada)
            {
                this.OnMensajeLog("Cambio de configuración en el recurso --> Actualizando configuración en la consola");
                //Actualizar parámetros en la consola si está conectada
                MensajeConfigParametros msg = new MensajeConfigParametros(config);
                EnviarMensaje(msg);
            }
        }

        public void UpdateEmpleados(Empleados lista)
        {
            _ListaEmpleados = lista;
        }

        /// <summary>
        /// Rebuilds all connection maps from scratch. Duplicate IDs in an input list overwrite
        /// earlier entries, so the last one wins. The terminal list is replaced with a new list,
        /// which drops any alarms cached on terminals that are not passed in again.
        /// </summary>
        public void UpdateConexiones(BDDataContext dc, List<Terminal> listaPrincipal, List<Terminal> listaReserva, List<REC_Recurso> listaConsolas)
        {
            _ConexionConsolas.Clear();
            _ListaTerminales.Clear();

            _ConexionesPrincipales.Clear();
            _ConexionesReserva.Clear();

            foreach (REC_Recurso rec in listaConsolas)
            {
                _ConexionConsolas[rec.ID] = LeerIP(rec.Configuracion.ToString());
            }

            // Union removes duplicates by equality. Terminal does not override Equals, so the same
            // object passed in both lists appears once, while distinct objects with the same ID
            // both stay.
            _ListaTerminales = listaReserva.Union(listaPrincipal).ToList();

            foreach (Terminal terminal in listaPrincipal)
            {
                _ConexionesPrincipales[terminal.ID] = terminal.IP;
            }

            foreach (Terminal terminal in listaReserva)
            {
                _ConexionesReserva[terminal.ID] = terminal.IP;
            }

        }

        /// <summary>
        /// Stores the caller's dictionaries directly. Later changes the caller makes to them show
        /// up in the next GET_MOTIVOS_CODIFICACION reply.
        /// </summary>
        public void UpdateMotivos(Dictionary<int, String> motivosAlarma, Dictionary<int, string> motivosTarea)
        {
            _MotivosAlarmas = motivosAlarma;
            _MotivosTareas = motivosTarea;
        }

        /// <summary>
        /// Sends the same connection list that answers GET_CONEXIONES, so the console can be
        /// refreshed after UpdateConexiones without waiting for it to ask.
        /// </summary>
        public void UpdateInfoEnConsola()
        {
            MensajeListaConexiones msg = new MensajeListaConexiones(this.IP, _ConexionesPrincipales, _ConexionesReserva, _ConexionConsolas);
            EnviarMensaje(msg);
        }

        /// <summary>
        /// Builds the task list for one worker from live type-2 triggers, newest first. It skips
        /// triggers on which this worker already recorded an action. A trigger is kept if any
        /// pending action targets the worker directly, all workers, or a group whose ID matches one
        /// of the worker's user profile IDs. It returns the shared _ListaTareas instance, not a
        /// copy.
        /// </summary>
        public TareasPendientes LeerTareasPendientes(BDDataContext bd, int idTrabajador)
        {
            // Clearing first means the result never mixes tasks from a previously logged-in
            // worker.
            _ListaTareas.Tareas.Clear();

            foreach (VSBA_AvisoInformacionAgrupada aviso in bd.VSBA_AvisoInformacionAgrupadas.Where(a => a.DisparoVivo && a.IDTipoAviso == 2).OrderByDescending(f => f.FechaDisparo).ToList())
            {
                //Si no tiene ya una acción realizada propia -> se añade a la lista de tareas pendientes
                if (!bd.SBA_AccionRealizadas.Any(ar => ar.IDDisparoAviso == aviso.IDDisparoAviso && ar.IDRealizador == idTrabajador))
                {
                    Boolean mostrar = false;
                    foreach (SBA_AccionPendiente ap in bd.SBA_AccionPendientes.Where(ap => ap.IDDisparoAviso == aviso.IDDisparoAviso))
                    {
                        foreach (SAActorAviso destino in ap.LeerDestinos())
                        {
                            if (destino is SAActorAviso_Trabajador && destino.ID == idTrabajador)
                            {
                                mostrar = true;
                                break;
                            }
                            if (destino is SAActorAviso_TodosTrabajadores)
                            {
                                mostrar = true;
                                break;
                            }
                            // The group check only runs for positive IDs. Its null-conditional
                            // chain yields null when the worker or their user is missing, and null
                            // compared with true leaves mostly false.
                            if(destino is SAActorAviso_GrupoTrabajador  && idTrabajador > 0)
                            {
                                if (bd.TRA_Trabajadors.FirstOrDefault(p => p.IDPersona == idTrabajador)?.PGT_Usuario?.PGT_Usuario_Perfils.Select(pe => pe.IDPerfil).Contains(destino.ID) == true)
                                {
                                    mostrar = true;
                                    break;
                                }
                            }
                        }
                    }

                    if (mostrar)
                    {
                        TareasPendientes.Tarea tarea = new TareasPendientes.Tarea();
                        // Day-first text with seconds. For example, a trigger at 14:05:09 on the
                        // 3rd of March of some year becomes "03-03-<year> 14:05:09".
                        tarea.FechaTarea = aviso.FechaDisparo.ToString("dd-MM-yyyy HH:mm:ss");
                        tarea.IDTarea = aviso.IDDisparoAviso;
                        tarea.IDAvisoBD = aviso.IDAviso.Value;
                        if (String.IsNullOrEmpty(aviso.Zona))
                        {
                            tarea.Texto = aviso.TextoAviso;
                        }
                        else
                        {
                            tarea.Texto = aviso.Zona + ": " + aviso.TextoAviso;
                        }
                        _ListaTareas.Tareas.Add(tarea);
                    }
                }
            }
            // The same object the class keeps. Any later TareaFinalizada or NuevaTareaPendiente
            // changes what the caller holds.
            return _ListaTareas;
        }

        private String LeerIP(String configuracion)
        {
            String init = String.Format("<{0}>", "IP");
            String fin = String.Format("</{0}>", "IP");

            try
            {
                String nombre = configuracion.ToString();
                int posNo = nombre.IndexOf(init) + init.Length;
                return nombre.Substring(posNo, nombre.IndexOf(fin) - posNo);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Confirms to the console that an alarm was closed, with result 1. It sends the reply even
        /// when no terminal holds the alarm, leaving IP null in that case. It then drops the alarm
        /// from the terminal's cached list.
        /// </summary>
        public void AlarmaFinalizada(int idAlarma)
        {
            // Clearing the pending ID stops Timer1Segundo from later sending a failure (result 0)
            // for the same alarm.
            if (_IDAlarmaPendienteCodificar == idAlarma)
            {
                _IDAlarmaPendienteCodificar = null;
            }

            Terminal terminal = _ListaTerminales.FirstOrDefault(x => x.ListaAlarmas.Alarmas.Any(a => a.IDAlarma == idAlarma));
            MensajeRespuestaFinalizarAlarma msg = new MensajeRespuestaFinalizarAlarma();
            msg.IDAlarma = idAlarma;
            msg.IP = terminal?.IP;
            msg.Resultado = 1;
            EnviarMensaje(msg);

            if (terminal == null) return;

            AlarmasPendientes.Alarma alarma = terminal.ListaAlarmas.Alarmas.FirstOrDefault(x => x.IDAlarma == idAlarma);

            if (alarma == null) return;

            terminal.ListaAlarmas.Alarmas.Remove(alarma);
        }

        /// <summary>
        /// Removes a task from the shared list and confirms it with result 1. No message is sent
        /// when the ID is not in the list.
        /// </summary>
        public void TareaFinalizada(int idTarea)
        {
            if (_ListaTareas.Tareas.Count == 0)
            {
                return;
            }

            if (_IDTareaPendienteCodificar == idTarea)
            {
                _IDTareaPendienteCodificar = null;
            }

            TareasPendientes.Tarea tarea = _ListaTareas.Tareas.FirstOrDefault(x => x.IDTarea == idTarea);
            if (tarea != null)
            {
                _ListaTareas.Tareas.Remove(tarea);
                MensajeRespuestaFinalizarTarea msg = new MensajeRespuestaFinalizarTarea();
                msg.IDTarea = idTarea;
                msg.Resultado = 1;
                EnviarMensaje(msg);
            }
        }

        /// <summary>
        /// Always forwards the alarm to the console. It only caches the alarm when a terminal with
        /// that IP is known, so later GET_LISTA_ALARMAS requests for that IP include it.
        /// </summary>
        public void NuevaAlarmaPendiente(AlarmasPendientes.Alarma alarma, String IP)
        {
            MensajeAlarmaPendiente msg = new MensajeAlarmaPendiente();
            msg.IP = IP;
            msg.Alarma = alarma;
            EnviarMensaje(msg);

            Terminal terminal = _ListaTerminales.FirstOrDefault(x=>x.IP == IP);
            //Al recibir el mensaje de nueva alarma de codificación la guardo en la lista para que el cliente pueda pedir la lista de motivos y pacientes por si no los tuviese ya en cache
            if (terminal == null) return;

            // Duplicate alarm IDs are not cached twice, although the message above has already
            // been sent again.
            if (terminal.ListaAlarmas.Alarmas.FirstOrDefault(x => x.IDAlarma == alarma.IDAlarma) == null)
            {
                terminal.ListaAlarmas.Alarmas.Add(alarma);
            }
        }

        /// <summary>
        /// Ignored while nobody is logged in. The error entry counts as logged in, because only
        /// null blocks this. A duplicate task ID is logged instead of being added or sent.
        /// </summary>
        public void NuevaTareaPendiente(TareasPendientes.Tarea tarea)
        {
            if (TrabajadorLogado == null)
            {
                return;
            }
                
            if (_ListaTareas.Tareas.FirstOrDefault(x => x.IDTarea == tarea.IDTarea) == null)
            {
                _ListaTareas.Tareas.Add(tarea);
                MensajeTareaPendiente msg = new MensajeTareaPendiente();
                msg.Tarea = tarea;
                EnviarMensaje(msg);
            }
            else
            {
                OnMensajeLog("Ha llegado una nueva tarea pendiente con un ID que ya existía: " + tarea.IDTarea);
            }
        }

        /// <summary>
        /// Starts the communication thread in NO_CONECTADO, which begins the TCP connect on its
        /// first pass. The timers are reset so a stale timestamp cannot trigger an immediate ping
        /// or timeout.
        /// </summary>
        public void Conectar(Servicio_IntegracionNX0418 servicio)
        {
            _ClienteTCP = new TcpClient();
            _FinalizarEscuchaTCP = false;
            _ThreadComunicacionTCP = new Thread(this.ThreadComunicacionTCP);
            _ThreadComunicacionTCP.Start();
            _UltimoPingEnviado = DateTime.Now;
            _UltimoMensajeRecibido = DateTime.Now;
            _Servicio = servicio;

            OnMensajeLog("Iniciando conexión de consola");
        }

        /// <summary>
        /// Asks the loop to stop and gives it one second to finish the current iteration, which
        /// includes a 10 ms sleep. It aborts the thread if it is still running, then tears the
        /// socket down.
        /// </summary>
        public void Desconectar()
        {
            _FinalizarEscuchaTCP = true;
            // Join returns false if the thread has not ended within 1000 ms.
            if (!_ThreadComunicacionTCP.Join(1000))
            {
                _ThreadComunicacionTCP.Abort();
            }
            CerrarConexion();
        }

        /// <summary>
        /// Closes the stream and the client, forgets the client, and returns to NO_CONECTADO. The
        /// communication thread, if running, reconnects on its next pass because _AsyncConnect is
        /// null.
        /// </summary>
        public void CerrarConexion()
        {
            if (_ClienteTCP != null)
            {
                if(_ClienteTCP.Connected)
                {
                    _ClienteTCP.GetStream().Close();
                }
                _ClienteTCP.Close();
            }
            _ClienteTCP = null;
            _Estado = EstadoConexion.NO_CONECTADO;
            TiempoDesconexion = DateTime.Now;
            // Resetting the receive time here keeps Worker from timing out immediately after the
            // next successful connect.
            _UltimoMensajeRecibido = DateTime.Now;
            OnMensajeLog("Consola desconectada");
            OnCambioEstado();
        }

        /// <summary>
        /// Frame parser fed one byte at a time. 0x02 starts a new buffer, other bytes are appended
        /// as characters, and 0x03 completes a frame. A completed frame is decrypted if a key
        /// exists, parsed as XML and dispatched. Errors in Base64, decryption or XML loading are
        /// not caught here, so they reach the read loop's handler, which closes the connection.
        /// </summary>
        private void OnByteEth(byte dato)
        {
            // A start byte discards any partial frame, so a frame cut off by a lost end byte never
            // merges with the next one.
            if (dato == 0x02)
            {
                _Buffer = new StringBuilder();
            }
            else if (dato == 0x03)
            {
                // Encrypted frame: Base64 text, then AES decryption with the MAC-derived key. The
                // first four decrypted bytes are the random salt the sender prepends, so decoding
                // starts at offset 4.
                if (_Encriptacion != null)
                {
                    ICryptoTransform dec = _Encriptacion.CreateDecryptor(); 
                    byte[] bufferStrEnc = Convert.FromBase64String(_Buffer.ToString());
                    _Buffer = new StringBuilder();

                    int count = bufferStrEnc.Length;
                    int offset = 0;
                    byte[] bufferBytesMsg = dec.TransformFinalBlock(bufferStrEnc, offset, count);

                    _Buffer.Append(Encoding.UTF8.GetString(bufferBytesMsg, 4, bufferBytesMsg.Length - 4));
                }
                else
                {
                    //Mensaje desconocido (???) primera comunicación sin configurar encriptación
                    byte[] bbMsg = Encoding.UTF8.GetBytes(_Buffer.ToString());
                    // Without a key, the frame text is passed on as plain text. This is how
                    // INFO_CONSOLA arrives before keys exist.
                    _Buffer = new StringBuilder();
                    _Buffer.Append(Encoding.Default.GetString(bbMsg));
                }

                // Trailing NULs come from the sender's "\0" terminator and from zero padding after
                // decryption, and would otherwise break XML parsing.
                String msg = _Buffer.ToString().TrimEnd('\0');
                OnMensajeLog("Recibido: " + msg);

                XmlDocument xmlDoc = new XmlDocument();
                // Parsing happens outside the try, so malformed XML is handled by the read loop,
                // not by the processing handler below.
                xmlDoc.LoadXml(msg);
                try
                {
                    ProcesarMensaje(xmlDoc, true, DateTime.Now);
                }
                catch (Exception e)
                {
                    PGLog.LogError("Error procesando mensaje ethernet",e);
                }
                
            }
            else
            {
                _Buffer.Append((char)dato);
            }
        }

        /// <summary>
        /// Main loop, polled every 10 ms until _FinalizarEscuchaTCP is set. Each pass handles the
        /// UDP timeout, reading in CONECTADO or connecting in NO_CONECTADO, and then runs Worker
        /// for pings and the silence timeout. A read of -1 or any read exception closes the client
        /// and drops to NO_CONECTADO, so the next pass starts a new connect.
        /// </summary>
        public void ThreadComunicacionTCP()
        {
            while (!_FinalizarEscuchaTCP)
            {
                //Descubriendo consolas , si tarda mas de 5 segundos le ponemos como no conectada
                if (_Estado == EstadoConexion.BUSCAR_UDP || _Estado == EstadoConexion.SET_IP_UDP || _Estado == EstadoConexion.RESET_UDP)
                {
                    // _UltimoMsgConexion is only set when a TCP connect fails. The five seconds
                    // therefore cover the whole search, IP set and reset sequence, not each step.
                    if ((DateTime.Now - _UltimoMsgConexion).TotalSeconds > 5)
                    {
                        _Estado = EstadoConexion.NO_CONECTADO;
                        OnCambioEstado();
                    }
                }

                if (_Estado == EstadoConexion.CONECTADO)
                {
                    if (_ClienteTCP != null && _ClienteTCP.Connected)
                    {
                        NetworkStream stream = _ClienteTCP.GetStream();
                        try
                        {
                            // Reads only what is already buffered, so the loop never blocks and
                            // Worker still runs between bursts.
                            while (stream.DataAvailable)
                            {
                                int leido = stream.ReadByte();
                                // ReadByte returns -1 at end of stream, meaning the peer closed
                                // the connection.
                                if (leido != -1)
                                {
                                    OnByteEth((byte)leido);
                                }
                                else
                                {
                                    if (_ClienteTCP != null)
                                    {
                                        if (_ClienteTCP.Connected)
                                        {
                                            _ClienteTCP.GetStream().Close();
                                        }
                                        _ClienteTCP.Close();
                                    }
                                    _ClienteTCP = null;
                                    TiempoDesconexion = DateTime.Now;
                                    _Estado = EstadoConexion.NO_CONECTADO;
                                    OnCambioEstado();
                                    break;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            if (_ClienteTCP != null)
                            {
                                if (_ClienteTCP.Connected)
                                {
                                    _ClienteTCP.GetStream().Close();
                                }
                                _ClienteTCP.Close();
                            }
                            TiempoDesconexion = DateTime.Now;
                            _ClienteTCP = null;
                            _Estado = EstadoConexion.NO_CONECTADO;
                            OnCambioEstado();
                        }
                    }
                }
                else if(_Estado == EstadoConexion.NO_CONECTADO)
                {
                    // An outstanding connect is only checked for completion here, never waited on,
                    // so the loop keeps ticking while the connect is pending.
                    if (_AsyncConnect != null)
                    {
                        if (_AsyncConnect.IsCompleted)
                        {
                            try
                            {
                                // EndConnect throws if the connect failed, sending control to the
                                // UDP discovery path below.
                                _ClienteTCP.EndConnect(_AsyncConnect);

                                //Solo si ha ido todo bien guardo el estado de conectada
                                _Estado = EstadoConexion.CONECTADO;
                                _UltimoPingEnviado = DateTime.Now;
                                _Encriptacion = null;
                                this.OnMensajeLog("Conexion OK");
                                OnCambioEstado();
                            }
                            catch (Exception e)
                            {
                                // A failed TCP connect is taken as a possible IP change. The
                                // service broadcasts a discovery for this MAC, and replies come
                                // back through OnTramaUDP.
                                if (_ClienteTCP != null)
                                    _ClienteTCP.Close();
                                _ClienteTCP = null;
                                //Si no puedo conectarme por TCP busco por UDP a ver si se ha cambiado la IP
                                _Estado = EstadoConexion.BUSCAR_UDP;
                                _UltimoMsgConexion = DateTime.Now;
                                // Entering BUSCAR_UDP means the NO_CONECTADO branch stops retrying
                                // until the five-second UDP timeout sets the state back.
                                _Servicio.DiscoverUDP(MAC);
                            }
                            // Cleared in both outcomes so that the next NO_CONECTADO pass issues a
                            // fresh BeginConnect.
                            _AsyncConnect = null;
                            OnCambioEstado();
                        }
                    }
                    else
                    {
                        try
                        {
                            if (_ClienteTCP == null)
                            {
                                _ClienteTCP = new TcpClient();
                            }
                            // Uses the configured IP on every attempt, so an IP changed by
                            // UpdateConfig or by the UDP sequence is picked up.
                            _AsyncConnect = _ClienteTCP.BeginConnect(IP, _Puerto, null, this);
                        }
                        catch (Exception e)
                        {
                            _AsyncConnect = null;
                            if (_ClienteTCP != null)
                                _ClienteTCP.Close();
                            _ClienteTCP = null;
                            _Estado = EstadoConexion.NO_CONECTADO;
                        }
                    }
                }
                Worker();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// In CONECTADO, closes the connection after MAX_TIEMPO_SIN_PING seconds without any
        /// received message. Otherwise it sends a ping once TIEMPO_PING seconds have passed since
        /// the last one. Any processed message counts as activity, not only pings.
        /// </summary>
        private void Worker()
        {
            if (_Estado == EstadoConexion.CONECTADO)
            {
                // For example, if the last message came at t=0, the check passes until t=30, and
                // the first tick after that closes the connection.
                if ((DateTime.Now - _UltimoMensajeRecibido.Value).TotalSeconds > MAX_TIEMPO_SIN_PING)
                {
                    this.OnMensajeLog("****Consola desconectada por timeout****");
                    CerrarConexion();
                    return;
                }

                // Before INFO_CONSOLA sets the key, this ping is only logged by EnviarMensaje, but
                // the timestamp still advances.
                if ((DateTime.Now - _UltimoPingEnviado).TotalSeconds > TIEMPO_PING)
                {
                    MensajePingEnviar msg = new MensajePingEnviar();
                    EnviarMensaje(msg);
                    _UltimoPingEnviado = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Logs the bytes as lowercase hex, two digits each. For example, {0x0A, 0xFF} produces
        /// "0aff". Nothing is returned.
        /// </summary>
        public void ByteArrayToString(byte[] ba)
        {
            StringBuilder hex = new StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
                hex.AppendFormat("{0:x2}", b);
            String res = hex.ToString();
            this.OnMensajeLog("Mensaje encriptado: " + res);
        }

        /// <summary>
        /// Set on every close, whether from CerrarConexion or from the read loop.
        /// </summary>
        private DateTime? TiempoDesconexion;

        /// <summary>
        /// IDs of the alarm and task codifications last forwarded to the service and not yet
        /// confirmed. AlarmaFinalizada and TareaFinalizada clear them on success. Timer1Segundo
        /// reports failure after five seconds.
        /// </summary>
        private int? _IDAlarmaPendienteCodificar;
        private int? _IDTareaPendienteCodificar;

        private DateTime _FechaAlarmaPendienteCodificar = DateTime.Now;
        private DateTime _FechaTareaPendienteCodificar = DateTime.Now;

        /// <summary>
        /// Called once per second from outside this class. Any codification still unconfirmed more
        /// than five seconds after it was sent is answered with result 0 and forgotten. For
        /// example, if a codification is sent at t=0 and the ticks come at t=5 and t=6, the failure
        /// goes out at t=6.
        /// </summary>
        public void Timer1Segundo()
        {
            if (_IDAlarmaPendienteCodificar.HasValue)
            {
                if (_FechaAlarmaPendienteCodificar.AddSeconds(5) < DateTime.Now)
                {
                    MensajeRespuestaFinalizarAlarma msg = new MensajeRespuestaFinalizarAlarma();
                    msg.IDAlarma = _IDAlarmaPendienteCodificar.Value;
                    msg.Resultado = 0;
                    EnviarMensaje(msg);
                    _IDAlarmaPendienteCodificar = null;
                }
            }

            if (_IDTareaPendienteCodificar.HasValue)
            {
                if (_FechaTareaPendienteCodificar.AddSeconds(5) < DateTime.Now)
                {
                    MensajeRespuestaFinalizarTarea msg = new MensajeRespuestaFinalizarTarea();
                    msg.IDTarea = _IDTareaPendienteCodificar.Value;
                    msg.Resultado = 0;
                    EnviarMensaje(msg);
                    _IDTareaPendienteCodificar = null;
                }
            }
        }

        /// <summary>
        /// Notifies the service of a state or login change. Requires _Servicio, which Conectar
        /// sets.
        /// </summary>
        private void OnCambioEstado()
        {
            _Servicio.ActualizarEstadoLogConsola(this);
        }

        /// <summary>
        /// Routes the log text to the service, tagged with this console's configured IP.
        /// </summary>
        private void OnMensajeLog(String mensaje)
        {
            _Servicio.SetEvento(IP, mensaje);
        }

        #region Envío de mensaje
        /// <summary>
        /// Sends every string the message yields as its own frame: 0x02, then Base64 of the AES
        /// ciphertext of [4 random bytes + UTF-8 text + "\0"], then 0x03. Any exception, including
        /// a missing client, closes the connection and abandons the remaining strings.
        /// </summary>
        private void EnviarMensaje(MensajeNX0418Enviar mensajeEnviar)
        {
            // Serialises writes, because the communication thread (pings, replies) and service
            // callers (alarms, tasks, config) both send.
            lock (this)
            {
                try
                {
                    if (_ClienteTCP.Connected)
                    {
                        foreach (String msg in mensajeEnviar.Mensaje)
                        {
                            // Makes the XML declaration match the UTF-8 bytes that are actually
                            // written.
                            String msgEnviar = msg.Replace("utf-16", "utf-8");
                            OnMensajeLog("Mensaje a enviar: " + msgEnviar);
                            NetworkStream stream = _ClienteTCP.GetStream();
                            try
                            {
                                // The NUL terminator is what the receiving side and OnByteEth
                                // strip with TrimEnd.
                                byte[] bytesMsg = Encoding.UTF8.GetBytes(msgEnviar + "\0");
                                if (_Encriptacion != null)
                                {
                                    stream.WriteByte((byte)0x02);

                                    // The four random bytes go in front of the text. The receiver
                                    // discards them, and they make identical messages encrypt
                                    // differently under the fixed key and IV.
                                    byte[] bytesMsgEncriptar = new byte[bytesMsg.Length + 4];

                                    byte[] saltsEnc = new byte[4];
                                    using (RandomNumberGenerator r = RandomNumberGenerator.Create())
                                    {
                                        r.GetBytes(saltsEnc);
                                    }

                                    Array.Copy(bytesMsg, 0, bytesMsgEncriptar, 4, bytesMsg.Length);
                                    Array.Copy(saltsEnc, 0, bytesMsgEncriptar, 0, 4);

                                    ICryptoTransform cryptoTransform = _Encriptacion.CreateEncryptor();

                                    //Number of possible blocks
                                    int blocksMensaje = bytesMsgEncriptar.Length / cryptoTransform.InputBlockSize;
                                    // The buffer size is the number of full input blocks plus two.
                                    // For a 37-byte text, the input is 41 bytes: with 16-byte AES
                                    // blocks that is 2 full blocks + 2 = 4 blocks = 64 bytes, of
                                    // which 48 get used.
                                    blocksMensaje += 2; //Add 2 extra blocks
                                    int ciphertextSize = cryptoTransform.OutputBlockSize * blocksMensaje;

                                    byte[] bufferBytesEnc = new byte[ciphertextSize];
                                                  
                                    int count = bytesMsgEncriptar.Length;
                                    int inputOffset = 0;
                                    int outputOffset = 0;

                                    // Whole blocks go through TransformBlock. The remaining count,
                                    // 9 bytes in the example, goes to TransformFinalBlock, which
                                    // zero-pads it to one 16-byte block.
                                    for (int idx = 0; idx < bytesMsgEncriptar.Length / cryptoTransform.InputBlockSize; idx++)
                                    {
                                        int dataSize = cryptoTransform.TransformBlock(bytesMsgEncriptar, inputOffset, cryptoTransform.InputBlockSize, bufferBytesEnc, outputOffset);
                                        inputOffset += cryptoTransform.InputBlockSize;
                                        count -= cryptoTransform.InputBlockSize;
                                        outputOffset += dataSize;
                                    }

                                    byte[] lastBlockRaw = cryptoTransform.TransformFinalBlock(bytesMsgEncriptar, inputOffset, count);
                                    Array.Copy(lastBlockRaw, 0, bufferBytesEnc, outputOffset, lastBlockRaw.Length);
                                    outputOffset += lastBlockRaw.Length;

                                    // Only the bytes actually produced are encoded, which is
                                    // outputOffset, 48 in the example and 64 Base64 characters.
                                    // The extra capacity in the buffer is ignored.
                                    String strBase64 = Convert.ToBase64String(bufferBytesEnc, 0, outputOffset);
                                    byte[] asciiBytes = Encoding.ASCII.GetBytes(strBase64);
                                    stream.Write(asciiBytes, 0, asciiBytes.Length);
                                    stream.WriteByte((byte)0x03);
                                }
                                else
                                {
                                    // Reached while the connection is open but INFO_CONSOLA has
                                    // not yet supplied the MAC. The message is dropped, not
                                    // queued.
                                    OnMensajeLog("No se puede enviar mensaje porque no se ha recibido la mac de la consola");
                                }
                            }
                            catch (Exception e)
                            {
                                // A write failure closes the connection and stops sending the rest
                                // of the message's strings.
                                OnMensajeLog("***ERROR enviando mensaje: " + msgEnviar);
                                //Peta el envío, cerrar conexión
                                this.CerrarConexion();
                                return;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // The outer handler also catches failures before any write, such as the client
                    // being absent.
                    OnMensajeLog("***ERROR enviando mensaje: " + mensajeEnviar.ToString());
                    //Peta el envío, cerrar conexión
                    this.CerrarConexion();
                    return;
                }
            }
        }
        #endregion


        /// <summary>
        /// Builds a typed message from the XML and dispatches it to the matching handler. Request
        /// messages get a reply. Login, logout and codification messages change the session or
        /// forward events to the service. Every message, including unknown ones, refreshes the
        /// last-received time used by the silence timeout.
        /// </summary>
        private void ProcesarMensaje(XmlDocument xml, Boolean esOnline, DateTime fecha)
        {
            MensajeNX0418Recibido mensaje = MensajeNX0418Recibido.CrearMensaje(xml);

            if (mensaje is MensajeDesconocido)
            {
                this.OnMensajeLog("****RECIBIDO MENSAJE DESCONOCIDO****:   " + (mensaje as MensajeDesconocido).Mensaje);
            }
            else if (mensaje is MensajeInfoConsola)
            {
                this.OnMensajeLog("Recibido mensaje INFO_CONSOLA");
                MensajeInfoConsola msg = mensaje as MensajeInfoConsola;

                // INFO_CONSOLA is the handshake. It arrives unencrypted, and the key derived from
                // its MAC is used for everything that follows.
                _Firmware = msg.Version;

                //Nos llega en el mensaje de Info_Consola la MAC --> Generamos claves de encriptación
                String mac = msg.DireccionMAC;

                using (var sha256 = new SHA256Managed())
                {
                    // Key derivation: the AES key is SHA-256 of the MAC's ASCII text (32 bytes, so
                    // AES-256). The IV is the first 16 bytes of SHA-256 of that key. The console
                    // must derive the same values from its own MAC for frames to decrypt.
                    byte[] hash = sha256.ComputeHash(Encoding.ASCII.GetBytes(mac));
                    _Encriptacion = new AesManaged();
                    // Zero padding pairs with the TrimEnd('\0') in OnByteEth, which removes the
                    // padding after decryption.
                    _Encriptacion.Padding = PaddingMode.Zeros;
                    _Encriptacion.Key = hash;
                    hash = sha256.ComputeHash(hash);
                    byte[] iv = new byte[16];
                    Array.Copy(hash, iv, 16);
                    _Encriptacion.IV = iv;

                    // Keys are set before these sends, so the ping and the parameters are the
                    // first encrypted frames.
                    _Estado = EstadoConexion.CONECTADO;
                    this.OnMensajeLog("Iniciando conexion");
                    OnCambioEstado();

                    MensajePingEnviar pingMsg = new MensajePingEnviar();
                    EnviarMensaje(pingMsg);

                    MensajeConfigParametros setParamsMsg = new MensajeConfigParametros(_Configuracion);
                    EnviarMensaje(setParamsMsg);
                }
            }
            else if (mensaje is MensajePingRecibido)
            {
                this.OnMensajeLog("Recibido mensaje PING");
            }
            else if (mensaje is MensajeGetConexiones)
            {
                this.OnMensajeLog("Recibido mensaje GET_CONEXIONES");
                MensajeListaConexiones msg = new MensajeListaConexiones(this.IP, _ConexionesPrincipales, _ConexionesReserva, _ConexionConsolas);
                EnviarMensaje(msg);
            }
            else if (mensaje is MensajeGetPersonal)
            {
                this.OnMensajeLog("Recibido mensaje GET_PERSONAL");
                MensajeListaEmpleados msg = new MensajeListaEmpleados(_ListaEmpleados);
                EnviarMensaje(msg);
            }
            else if (mensaje is MensajeGetMotivosCodificacion)
            {
                this.OnMensajeLog("Recibido mensaje GET_MOTIVOS_CODIFICACION");
                MensajeMotivosCodificacion msg = new MensajeMotivosCodificacion(_MotivosAlarmas, _MotivosTareas);
                EnviarMensaje(msg);
            }
            else if (mensaje is MensajeGetPacientes)
            {
                this.OnMensajeLog("Recibido mensaje GET_PACIENTES");

                MensajeGetPacientes msg = (MensajeGetPacientes)mensaje;

                MensajeListaPacientes respuestaMsg;
                // Unknown terminal IPs still get a reply, carrying a null zone.
                Terminal terminal = _ListaTerminales.FirstOrDefault(x => x.IP == msg.IPTerminal);
                if (terminal == null)
                {
                    respuestaMsg = new MensajeListaPacientes(msg.IPTerminal, null);
                }
                else
                {
                    respuestaMsg = new MensajeListaPacientes(msg.IPTerminal, terminal.Zona);
                }
                EnviarMensaje(respuestaMsg);
            }
            else if (mensaje is MensajeInicioSesion)
            {
                this.OnMensajeLog("Recibido mensaje INICIO_SESION_CONSOLA");
                //Nos envía el loguéo del trabajador --> habrá que guardar la sesión en el recurso y enviar el personal
                try
                {
                    MensajeInicioSesion msg = mensaje as MensajeInicioSesion;
                    // Only a recognised employee ID that exists in the database logs in. It then
                    // sends that worker's tasks.
                    if (msg.IDEmpleado != msg.IDEmpleadoERROR)
                    {
                        using (BDDataContext bd = new BDDataContext())
                        {
                            TRA_Trabajador trabajador = bd.TRA_Trabajadors.FirstOrDefault(x => x.IDPersona == msg.IDEmpleado);
                            if (trabajador == null)
                            {
                                throw new Exception();
                            }
                            TrabajadorConectado trabajadorConectado = new TrabajadorConectado();
                            trabajadorConectado.ID = msg.IDEmpleado;
                            trabajadorConectado.Nombre = trabajador.NombreCompleto;
                            TrabajadorLogado = trabajadorConectado;
                            OnCambioEstado();
                            TareasPendientes tareasPendientes = LeerTareasPendientes(bd, trabajadorConectado.ID);
                            MensajeListaTareas tareasMsg = new MensajeListaTareas(trabajadorConectado.ID, tareasPendientes);
                            EnviarMensaje(tareasMsg);
                        }
                    }
                    else
                    {
                        // The error ID, a missing worker and any database failure all end in the
                        // catch below.
                        throw new Exception();
                    }
                }
                catch
                {
                    // On failure the console gets the employee list again, and the session is
                    // marked with the error entry instead of being left empty.
                    MensajeListaEmpleados msg = new MensajeListaEmpleados(_ListaEmpleados);
                    EnviarMensaje(msg);
                    TrabajadorLogado = TrabajadorConectado.GetTrabajadorError;
                    OnCambioEstado();
                }
            }
            else if (mensaje is MensajeFinSesion)
            {
                this.OnMensajeLog("Recibido mensaje FIN_SESION_CONSOLA");
                // Logout also empties the shared task list, so the next login starts clean.
                TrabajadorLogado = null;
                _ListaTareas.Tareas.Clear();
                OnCambioEstado();
            }
            else if (mensaje is MensajeGetListaAlarmas)
            {
                this.OnMensajeLog("Recibido mensaje GET_LISTA_ALARMAS");
                // An unknown IP is answered with an empty alarm list rather than no reply.
                Terminal terminal = _ListaTerminales.FirstOrDefault(x => x.IP == (mensaje as MensajeGetListaAlarmas).IP);

                AlarmasPendientes alarmas;

                if(terminal == null)
                {
                    alarmas = new AlarmasPendientes();
                }
                else
                {
                    alarmas = terminal.ListaAlarmas;
                }

                MensajeListaAlarmas msg = new MensajeListaAlarmas((mensaje as MensajeGetListaAlarmas).IP, alarmas);
                EnviarMensaje(msg);
            }
            else if (mensaje is MensajeGetListaTareas)
            {
                this.OnMensajeLog("Recibido mensaje GET_LISTA_TAREAS");
                int idTrabajador = (mensaje as MensajeGetListaTareas).IDTrabajador;
                TareasPendientes tareasPendientes;
                // Tasks are read fresh from the database on each request, replacing the shared
                // list's contents.
                using (BDDataContext bd = new BDDataContext())
                {
                    tareasPendientes = LeerTareasPendientes(bd, idTrabajador);
                }

                MensajeListaTareas msg = new MensajeListaTareas(idTrabajador, tareasPendientes);
                EnviarMensaje(msg);
            }
            else if (mensaje is MensajeCodificarAlarma)
            {
                this.OnMensajeLog("Recibido mensaje CODIFICAR_ALARMA");
                MensajeCodificarAlarma msg = mensaje as MensajeCodificarAlarma;
                using (BDDataContext bd = new BDDataContext())
                {
                    //Insertar accion realizada
                    SAEvento_RealizarAccion evento = new SAEvento_RealizarAccion();
                    evento.AccionRealizada = new SAAccion_Realizada();
                    evento.AccionRealizada.DisparoAviso = new SADisparoAviso();
                    // IDAlarma takes precedence. IDAvisoBD is only used when no alarm ID was sent.
                    if (msg.IDAlarma.HasValue)
                    {
                        evento.AccionRealizada.DisparoAviso.IDDisparoAviso = msg.IDAlarma.Value;
                    }
                    else if(msg.IDAvisoBD.HasValue)
                    {
                        evento.AccionRealizada.DisparoAviso.IDDisparoAviso = msg.IDAvisoBD.Value;
                    }

                    evento.AccionRealizada.DisparoAviso.Fecha = DateTime.Now;
                    
                    if(msg.IDPaciente.HasValue)
                    {
                        PAC_Persona paciente = bd.PAC_Personas.FirstOrDefault(p => p.ID == msg.IDPaciente.Value);
                        if (paciente != null)
                        {
                            evento.AccionRealizada.Referencia = SAActorAviso.De(SATipoActor.PACIENTE, paciente.ID);
                        }
                    }
                    try
                    {
                        // Finds the pending action for the trigger by IDAlarma. When none exists,
                        // FirstOrDefault returns null, reading ID throws, the empty catch swallows
                        // it, and IDAccionPendiente is left unset.
                        evento.AccionRealizada.IDAccionPendiente = bd.SBA_AccionPendientes.FirstOrDefault(x => x.IDDisparoAviso == msg.IDAlarma).ID;
                    }
                    catch
                    { }

                    evento.AccionRealizada.Fecha = DateTime.Now;
                    evento.AccionRealizada.IDTipoAccion = (int)SBA_TipoAccion.CODIF; //Realizada por consola
                    evento.AccionRealizada.IDMotivoAccion = msg.IDMotivo;
                    
                    if(this.TrabajadorLogado != null)
                    {
                        evento.AccionRealizada.Realizador = SAActorAviso.De(SATipoActor.TRABAJADOR, TrabajadorLogado.ID);
                    }
                    else
                    {
                        // Without a logged-in worker, the action is attributed to a resource actor
                        // with the fixed ID 1.
                        evento.AccionRealizada.Realizador = SAActorAviso.De(SATipoActor.RECURSO_MEDIO, 1);
                    }
                    evento.AccionRealizada.IDRecursoMedio = this.ID;
                    evento.AccionRealizada.Observaciones = msg.Observaciones;

                    _Servicio.EnviarEvento(evento);
                    // Marks the alarm as awaiting confirmation. Success comes back through
                    // AlarmaFinalizada, otherwise Timer1Segundo reports failure after five
                    // seconds.
                    _IDAlarmaPendienteCodificar = msg.IDAlarma;
                    _FechaAlarmaPendienteCodificar = DateTime.Now;
                }
            }
            else if (mensaje is MensajeCodificarTarea)
            {
                this.OnMensajeLog("Recibido mensaje CODIFICAR_TAREA");
                MensajeCodificarTarea msg = mensaje as MensajeCodificarTarea;
                using (BDDataContext bd = new BDDataContext())
                {
                    //Insertar accion realizada
                    SAEvento_RealizarAccion evento = new SAEvento_RealizarAccion();
                    evento.AccionRealizada = new SAAccion_Realizada();
                    evento.AccionRealizada.DisparoAviso = new SADisparoAviso();
                    evento.AccionRealizada.DisparoAviso.IDDisparoAviso = msg.IDTarea.Value;
                    evento.AccionRealizada.DisparoAviso.Fecha = DateTime.Now;

                    try
                    {
                        evento.AccionRealizada.IDAccionPendiente = bd.SBA_AccionPendientes.FirstOrDefault(x => x.IDDisparoAviso == msg.IDTarea).ID;
                    }
                    catch
                    { }
                    evento.AccionRealizada.Fecha = DateTime.Now;
                    evento.AccionRealizada.IDTipoAccion = (int)SBA_TipoAccion.MANUAL; //Realizada por consola
                    // A missing or non-positive reason leaves IDMotivoAccion unset instead of
                    // storing a null or zero reason.
                    if(msg.IDMotivo.GetValueOrDefault(0) > 0)
                    {
                        evento.AccionRealizada.IDMotivoAccion = msg.IDMotivo;
                    }

                    if (TrabajadorLogado != null)
                    {
                        evento.AccionRealizada.Realizador = SAActorAviso.De(SATipoActor.TRABAJADOR, TrabajadorLogado.ID);
                    }
                    else
                    {
                        evento.AccionRealizada.Realizador = SAActorAviso.De(SATipoActor.RECURSO_MEDIO, 1);
                    }
                    evento.AccionRealizada.IDRecursoMedio = this.ID;
                    evento.AccionRealizada.Observaciones = msg.Observaciones;
                    // The pending ID is recorded before the event is sent, which differs from the
                    // alarm path; TareaFinalizada clears it when confirmed.
                    _IDTareaPendienteCodificar = msg.IDTarea;
                    _FechaTareaPendienteCodificar = DateTime.Now;

                    _Servicio.EnviarEvento(evento);
                }
            }

            // Placed after every branch, so unknown messages and pings also keep the connection
            // alive.
            this._UltimoMensajeRecibido = DateTime.Now;
            OnCambioEstado();
        }

        #region Descubrimiento de consola y cambio de IP
        /// <summary>
        /// Drives the UDP sequence. In BUSCAR_UDP, a reply whose reported IP differs from the
        /// configured one triggers a set-IP for this MAC. In SET_IP_UDP, the next frame triggers a
        /// reset. RESET_UDP ignores further frames until the loop's five-second timeout returns to
        /// NO_CONECTADO and reconnects.
        /// </summary>
        public void OnTramaUDP(byte[] trama)
        {
            if (_Estado == EstadoConexion.BUSCAR_UDP)
            {
                // The IP is read as 16 ASCII bytes starting at offset 16 of the frame, with space
                // and NUL padding trimmed.
                String ipRecibida = Encoding.ASCII.GetString(trama, 16, 16).Trim(' ', '\0');

                // If the device already reports the configured IP, nothing is sent and the state
                // waits for the timeout.
                if (ipRecibida != this.IP)
                {
                    _Servicio.SetIPUDP(MAC, IP, Mascara, Gateway);
                    _Estado = EstadoConexion.SET_IP_UDP;
                    OnCambioEstado();
                }
            }
            else if (_Estado == EstadoConexion.SET_IP_UDP)
            {
                // Any frame received in SET_IP_UDP counts as the acknowledgement. Its contents are
                // not checked.
                _Servicio.ResetUDP(MAC);
                _Estado = EstadoConexion.RESET_UDP;
                OnCambioEstado();
            }
        }
        #endregion
    }
}
