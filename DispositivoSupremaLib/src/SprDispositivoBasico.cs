/*
 * Keeps one access-control terminal, reached through the BSSDK library, in step with schedule,
 * group and user lists, and downloads its event log. A state object held in Estado does the work:
 * OnMetodoPeriodico hands each tick to it, and ActualizarEstado replaces it with the next one. A
 * full pass reads the terminal, then reads the database lists, matches them and writes the
 * differences back, then waits in EnReposo until a resync or an event download is due. Matching
 * tags each terminal-side record with an action and records in listaIdBaseDatos which database ids
 * it stands for. Schedules must be matched before groups, and groups before users, because each
 * step translates database ids through the mappings the step before it filled. Every SDK call uses
 * the socket in IdConexion, and the base database readers and event save hold no data of their
 * own, so a subclass supplies them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BSSDKLib;

namespace DispositivoSupremaLib
{
    /// <summary>
    /// Holds the connection settings, the terminal-side and database-side lists, and the two timers
    /// for one terminal. Most methods are virtual. The base database readers return empty lists, so
    /// with no override a pass marks every terminal schedule, every group and every user read from
    /// the terminal as ELIMINAR.
    /// </summary>
    public class SprDispositivoBasico
    {
        /// <summary>
        /// Cast to int for BS_SetDeviceID in Conectar. Users are read and enrolled only for BEPLUS,
        /// BIOLITE, XPASS and XPASS_SLIM. Any other value reads no users, and every insert or
        /// modify for it returns false.
        /// </summary>
        public enum TipoDispositivo
        {
            BIOSATATION = 0,
            BEPLUS = 1,
            BIOLITE = 2,
            XPASS = 3,
            DSSTATION = 4,
            XSTATION = 5,
            BIOSTATION2 = 6,
            XPASS_SLIM = 7,
            DESCONOCIDO = 8,
        }

        /// <summary>
        /// Sizes the schedule read buffer in LeerHorariosDispositivo, and is the count limit
        /// checked in Procesar(SprHorario).
        /// </summary>
        protected const int _Num_Horarios_Dispositivo_ = 128;
        /// <summary>
        /// The same limit for groups, used in LeerGruposDispositivo and Procesar(SprGrupo).
        /// </summary>
        protected const int _Num_Grupos_Dispositivo_ = 128;
        /// <summary>
        /// Holds the users read from the terminal, which are then merged with database users and
        /// tagged with actions. After a pass it holds the merged list, and DescargarEventos looks
        /// up event user ids in it to report IdBaseDatos and Tarjeta.
        /// </summary>
        protected List<SprUsuario> _UsuariosDispositivo = null;
        /// <summary>
        /// Holds the terminal schedules. LeerHorariosDispositivo replaces this list, and processing
        /// adds database schedules to it with their ids rewritten.
        /// </summary>
        protected List<SprHorario> _HorariosDispositivo = null;
        /// <summary>
        /// Built-in schedules kept outside _HorariosDispositivo. GetHorarioDispositivo returns
        /// their Identificador for any database id recorded in their listaIdBaseDatos, and
        /// Procesar(SprGrupo) compares that result with SprHorario.IdHorarioNunca and
        /// IdHorarioSiempre.
        /// </summary>
        protected SprHorario _HorarioAccesoSiempre = null;
        protected SprHorario _HorarioAccesoNunca = null;
        protected List<SprGrupo> _GruposDispositivo = null;
        /// <summary>
        /// Built-in groups whose ids come from SprGrupo.IdGrupoSiempre and IdGrupoNunca. A database
        /// group whose schedule maps to always or never is recorded here instead of being stored on
        /// the terminal, and GetIdentificadorGrupo returns these ids for its users.
        /// </summary>
        protected SprGrupo _GrupoAccesoSiempre = null;
        protected SprGrupo _GrupoAccesoNunca = null;
        /// <summary>
        /// The database-side lists stay null until the matching Leer*BaseDatos method runs. The
        /// Procesar* methods iterate them, so the read steps must come first.
        /// </summary>
        protected List<SprUsuario> _UsuariosBaseDatos = null;
        protected List<SprHorario> _HorariosBaseDatos = null;
        protected List<SprGrupo> _GruposBaseDatos = null;
        /// <summary>
        /// Holds the current state. Setting it through the Estado property runs Desactivar and
        /// Activar. The constructor writes the field directly, so no state is activated at
        /// construction.
        /// </summary>
        protected DispositivoSupremaLib.Estados.EstadoDispositivo _Estado;
        /// <summary>
        /// Time after which EnReposo moves to DescargandoEventos. It is set _NumSegundosDescarga
        /// seconds ahead each time a download finishes.
        /// </summary>
        private DateTime _NextFechaDescarga;
        protected int _NumSegundosDescarga;
        /// <summary>
        /// Time after which EnReposo restarts the pass from LeerHorariosBaseDatos.
        /// </summary>
        private DateTime _NextFechaActualizacion;
        protected int _NumSegundoActualizacion;

        /// <summary>
        /// Optional sink for messages and state names. When it is null, Notificar and
        /// NotificarCambioEstado return without sending anything.
        /// </summary>
        private SprNotificadorInterfazBasico _Notificador;
        /// <summary>
        /// Log position passed to BS_ReadLog as the start of each download. It starts at 0, and the
        /// base GuardarListaEventos stores each new value.
        /// </summary>
        private int _NextEventoDescargar;

        /// <summary>
        /// The terminal id. It is sent with BS_SetDeviceID, compared with readerID when groups are
        /// read, written as the only reader of inserted groups, and shown in messages.
        /// </summary>
        public int Identificador { get; set; }

        public string Gateway { get; set; }

        public string MascaraRed { get; set; }

        /// <summary>
        /// Selects ConfigurarDispositivo over PendienteConexion in Iniciar and in ActivarModoError.
        /// GuardarConfiguracion sets it to false as the last step of a successful
        /// ConfigurarDispositivo.
        /// </summary>
        public bool PendienteConfigurar { get; set; }

        public int IdRecurso { get; set; }

        /// <summary>
        /// Dotted IPv4 text passed to BS_OpenSocket and to the notifier.
        /// </summary>
        public string DireccionIP { get; set; }

        public uint GetDireccionIP()
        {
            uint ip = 0;
            var addr = DireccionIP.Split('.');
            // Text that does not split into exactly four parts returns 0 without parsing. A part
            // that is not a number throws from uint.Parse.
            if (addr.Count() == 4)
            {
                ip = uint.Parse(addr[0]) | uint.Parse(addr[1]) << 8 | uint.Parse(addr[2]) << 16 | uint.Parse(addr[3]) << 24;
            }
            return ip;
        }

        public int PuertoTCP { get; set; }
        /// <summary>
        /// Socket handle from BS_OpenSocket, where -1 means no socket is open. Every SDK call in
        /// this class passes it. Iniciar, Conectar and Desconectar set it back to -1.
        /// </summary>
        public int IdConexion { get; set; }
        // Configuracion del rele.
        public int NumCiclos { get; set; }
        /// <summary>
        /// Relay timing in seconds, with NumCiclos as the repeat count. ConfigurarRele converts the
        /// times to milliseconds and writes all three values to the first output event.
        /// </summary>
        public int TiempoON { get; set; }
        public int TiempoOFF { get; set; }

        /// <summary>
        /// The terminal model. It is sent to BS_SetDeviceID and decides whether users can be read
        /// and enrolled.
        /// </summary>
        public TipoDispositivo Tipo { get; set; }

        /// <summary>
        /// Assigning a state deactivates the old one and activates the new one. Assigning the
        /// current object again deactivates it and then reactivates it. Assigning null only
        /// deactivates.
        /// </summary>
        public DispositivoSupremaLib.Estados.EstadoDispositivo Estado 
        {
            get { return _Estado; }
            set {
                // Deactivation of the old state runs before the field changes, and activation runs
                // after it, so each state sees the other one already gone or in place.
                if (_Estado != null)
                {
                    _Estado.Desactivar();
                }
                _Estado = value;
                if (value != null)
                {
                    _Estado.Activar();
                }
            }
        }

        public SprNotificadorInterfazBasico Notificador
        {
            get { return _Notificador; }
            set { _Notificador = value; }
        }

        /// <summary>
        /// DescargarEventos starts each read from this value. The base GuardarListaEventos updates
        /// it after each batch.
        /// </summary>
        public int NextEventoDescargar
        {
            get { return _NextEventoDescargar; }
            set { _NextEventoDescargar = value; }
        }

        public bool Procesado { get; set; }

        /// <summary>
        /// Both timers start at construction time, so both are already due. The first full pass
        /// sets the resync time 60 seconds ahead, so the first step out of EnReposo finds only the
        /// download due and moves to DescargandoEventos.
        /// </summary>
        public SprDispositivoBasico()
        {
            _Estado = null;
            IdConexion = -1;
            _UsuariosDispositivo = new List<SprUsuario>();
            _HorariosDispositivo = new List<SprHorario>();
            // The always and never schedules are built once here and kept for the life of the
            // object. Each pass only resets their listaIdBaseDatos.
            _HorarioAccesoSiempre = new SprHorario();
            _HorarioAccesoSiempre.CrearAccesoSiempre();
            _HorarioAccesoNunca = new SprHorario();
            _HorarioAccesoNunca.CrearAccesoNunca();
            _GruposDispositivo = new List<SprGrupo>();
            _GrupoAccesoSiempre = new SprGrupo();
            _GrupoAccesoSiempre.Identificador = SprGrupo.IdGrupoSiempre;
            // A null listaIdBaseDatos means no database id maps to this entry yet, and the lookup
            // methods skip it.
            _GrupoAccesoSiempre.listaIdBaseDatos = null;
            _GrupoAccesoNunca = new SprGrupo();
            _GrupoAccesoNunca.Identificador = SprGrupo.IdGrupoNunca;
            _GrupoAccesoNunca.listaIdBaseDatos = null;
            _NextFechaDescarga = DateTime.Now;
            // By default a download is due every 10 seconds and a resync every 60 seconds.
            // Subclasses can change these protected counts.
            _NumSegundosDescarga = 10;
            _NextFechaActualizacion = DateTime.Now;
            _NumSegundoActualizacion = 60;
            _NextEventoDescargar = 0;
        }

        /// <summary>
        /// Sets the first state. PendienteConfigurar decides between configuring the terminal first
        /// and waiting for a connection.
        /// </summary>
        public virtual void Iniciar()
        {
            if (PendienteConfigurar)
            {
                Estado = new Estados.ConfigurarDispositivo(this);
            }
            else
            {
                Estado = new Estados.PendienteConexion(this);
            }
            // This is reset after the state is assigned. Activating a state must not rely on an
            // open connection.
            IdConexion = -1;
        }

        /// <summary>
        /// Calls BS_InitSDK and throws on any nonzero return. It is static and does not depend on
        /// any device object.
        /// </summary>
        static public void InicializarLib()
        {
            if (BSSDK.BS_InitSDK() != 0)
            {
                throw new Exception("Error inicializando TarjeteroXpassLib");
            }
        }

        /// <summary>
        /// Entry point for each tick. It does nothing while no state is set. Otherwise the current
        /// state's OnMetodoPeriodico does the work.
        /// </summary>
        public virtual void OnMetodoPeriodico()
        {
            if (_Estado != null)
            {
                _Estado.OnMetodoPeriodico();
            }
        }

        /// <summary>
        /// Opens a new socket and registers the terminal id and type on it. If the socket cannot
        /// open, it sends a message and returns false. If BS_SetDeviceID fails, it returns false
        /// with no message, and IdConexion keeps the new socket.
        /// </summary>
        public virtual bool Conectar()
        {
            int socket = 0;
            // Any previous socket is closed first so a reconnect does not leave a handle open.
            if (IdConexion != -1)
            {
                BSSDK.BS_CloseSocket(IdConexion);
                IdConexion = -1;
            }
            if (0 != BSSDK.BS_OpenSocket(DireccionIP, PuertoTCP, ref socket))
            {
                Notificar(string.Format("No se puede establecer la conexión con el dispositivo {0}", Identificador));
                return false;
            }
            IdConexion = socket;
            if (0 != BSSDK.BS_SetDeviceID(IdConexion, (uint)Identificador, (int)Tipo))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Closes the socket if one is open. The message is sent only when something was closed, so
        /// repeated calls send nothing.
        /// </summary>
        public virtual void Desconectar()
        {
            if (IdConexion != -1)
            {
                BSSDK.BS_CloseSocket(IdConexion);
                IdConexion = -1;

                Notificar(string.Format("Desconexión del dispositivo {0}", Identificador));
            }
        }

        /// <summary>
        /// Announces error mode and restarts from the same first state Iniciar would choose. Unlike
        /// Iniciar, it neither resets IdConexion nor closes the socket.
        /// </summary>
        public virtual void ActivarModoError()
        {
            Notificar("**************************************************");
            Notificar("********* ATENCIÓN SE PASA A MODO ERROR **********");
            Notificar("**************************************************");
            if (PendienteConfigurar)
            {
                Estado = new Estados.ConfigurarDispositivo(this);
            }
            else
            {
                Estado = new Estados.PendienteConexion(this);
            }
        }

        /// <summary>
        /// Moves to the state that follows the current one. A full pass reads the terminal
        /// schedules, groups and users, then the database schedules, groups and users. It then
        /// processes and writes schedules, groups and users in that order, sets the clock and goes
        /// idle. A null state, or any state not listed here, leaves Estado unchanged.
        /// </summary>
        public virtual void ActualizarEstado()
        {
            // Captured before any assignment, so the check at the end compares the old object with
            // the new one.
            var oldEstado = Estado;
            // Both first states lead into the terminal reads.
            if (_Estado is DispositivoSupremaLib.Estados.PendienteConexion)
            {
                Estado = new Estados.LeyendoHorariosDispositivo(this);
            }
            else if (_Estado is DispositivoSupremaLib.Estados.ConfigurarDispositivo)
            {
                Estado = new Estados.LeyendoHorariosDispositivo(this);
            }
            else if (_Estado is DispositivoSupremaLib.Estados.LeyendoHorariosDispositivo)
            {
                Estado = new Estados.LeyendoGruposDispositivo(this);
            }
            else if (_Estado is DispositivoSupremaLib.Estados.LeyendoGruposDispositivo)
            {
                Estado = new Estados.LeyendoUsuariosDispositivo(this);
            }
            else if (_Estado is DispositivoSupremaLib.Estados.LeyendoUsuariosDispositivo)
            {
                Estado = new Estados.LeyendoHorariosBaseDatos(this);
            }
            else if (_Estado is DispositivoSupremaLib.Estados.LeyendoHorariosBaseDatos)
            {
                Estado = new Estados.LeyendoGruposBaseDatos(this);
            }
            else if (_Estado is DispositivoSupremaLib.Estados.LeyendoGruposBaseDatos)
            {
                Estado = new Estados.LeyendoUsuariosBaseDatos(this);
            }
            else if (_Estado is DispositivoSupremaLib.Estados.LeyendoUsuariosBaseDatos)
            {
                Estado = new Estados.ProcesandoHorarios(this);
            }
            else if(_Estado is DispositivoSupremaLib.Estados.ProcesandoHorarios)
            {
                Estado = new Estados.ProcesandoGrupos(this);
            }
            else if (_Estado is DispositivoSupremaLib.Estados.ProcesandoGrupos)
            {
                Estado = new Estados.ProcesandoUsuarios(this);
            }
            else if (_Estado is DispositivoSupremaLib.Estados.ProcesandoUsuarios)
            {
                Estado = new Estados.ActualizarHorariosDispositivo(this);
            }
            else if(_Estado is DispositivoSupremaLib.Estados.ActualizarHorariosDispositivo)
            {
                Estado = new Estados.ActualizarGruposDispositivo(this);
            }
            else if (_Estado is DispositivoSupremaLib.Estados.ActualizarGruposDispositivo)
            {
                Estado = new Estados.ActualizarUsuariosDispositivo(this);
            }
            else if (_Estado is DispositivoSupremaLib.Estados.ActualizarUsuariosDispositivo)
            {
                // The clock is set at the end of every full pass. PonerEnHora reports its own
                // result, and the move to EnReposo happens whatever it returns.
                PonerEnHora();
                Estado = new Estados.EnReposo(this);
                // The next full resync is scheduled only after a complete pass ends with users
                // written and the clock set. A pass that aborts earlier does not push this time
                // forward.
                _NextFechaActualizacion = DateTime.Now.AddSeconds(_NumSegundoActualizacion);
                var output = String.Format("Siguiente actualizacion a las {0}", _NextFechaActualizacion.ToString("HH:mm:ss"));
                Notificar(output);
            }
            else if (Estado is DispositivoSupremaLib.Estados.DescargandoEventos)
            {
                Estado = new Estados.EnReposo(this);
                // With the default 10 seconds, a download that ends at 12:00:00 makes the next one
                // due after 12:00:10.
                _NextFechaDescarga = DateTime.Now.AddSeconds(_NumSegundosDescarga);
                var output = String.Format("Siguiente descarga a las {0}", _NextFechaDescarga.ToString("HH:mm:ss"));
                Notificar(output);
            }
            else if (Estado is DispositivoSupremaLib.Estados.EnReposo)
            {
                // A due resync takes priority over a due event download. When both times have
                // passed, the download waits until the resync pass ends.
                if(_NextFechaActualizacion < DateTime.Now)
                {
                    // A periodic resync starts from the database reads and skips rereading the
                    // terminal, so it relies on the device lists kept from the last pass.
                    Estado = new Estados.LeyendoHorariosBaseDatos(this);
                }
                else if(_NextFechaDescarga < DateTime.Now)
                {
                    // This point is reached only when no resync is due. If neither time has
                    // passed, the state stays as it is.
                    Estado = new Estados.DescargandoEventos(this);
                }
            }
            // Reference comparison. EnReposo builds a fresh state object on every move, so any
            // assignment counts as a change, while staying idle with nothing due reports nothing.
            if (oldEstado != Estado)
            {
                NotificarCambioEstado(oldEstado, Estado);
            }
        }

        /// <summary>
        /// Sends the text, tagged with the terminal id and IP, through the notifier. It does
        /// nothing when no notifier is set.
        /// </summary>
        public void Notificar(string texto)
        {
            if (_Notificador == null)
            {
                return;
            }
            _Notificador.Enviar(Identificador, DireccionIP, texto);
        }

        /// <summary>
        /// Reports a transition as a text message, then sends the new state's short name on its
        /// own. The names come from ToString, which for a class that does not override it returns
        /// the full type name.
        /// </summary>
        public void NotificarCambioEstado(DispositivoSupremaLib.Estados.EstadoDispositivo oldEstado, DispositivoSupremaLib.Estados.EstadoDispositivo newEstado)
        {
            if (_Notificador == null)
            {
                return;
            }
            var arrayOld = oldEstado.ToString().Split('.');
            var arrayNew = newEstado.ToString().Split('.');
            // The short class name is used without its namespace. For example,
            // "DispositivoSupremaLib.Estados.EnReposo" becomes "EnReposo".
            var oldNombre = arrayOld.Count() == 0 ? oldEstado.ToString() : arrayOld[arrayOld.Count()-1];
            var newNombre = arrayNew.Count() == 0 ? newEstado.ToString() : arrayNew[arrayNew.Count()-1];
            var output = String.Format("Se pasa de {0} a {1}", oldNombre, newNombre);
            Notificar(output);

            // Sent after the text message, and carries only the new state's short name.
            _Notificador.EnviarEstado(Identificador, DireccionIP, newNombre);
        }

        /// <summary>
        /// Sets the terminal clock and returns false, reporting the SDK error code, when the call
        /// fails.
        /// </summary>
        public bool PonerEnHora()
        {
            // Subtracting the epoch from DateTime.Now gives local wall-clock seconds, not UTC
            // seconds. The value is truncated to int.
            int timeNow = (int)(DateTime.Now - new DateTime(1970, 1, 1)).TotalSeconds;
            var errorResult = BSSDK.BS_SetTime(IdConexion, timeNow);
            if (errorResult != 0)
            {
                Notificar(String.Format("Error {1} poniendo en hora el dispositivo {0}", Identificador, errorResult));
                return false;
            }
            Notificar(String.Format("Se ha puesto correctamente en hora el dispositivo {0}", Identificador));
            return true;
        }

        /// <summary>
        /// Reads every schedule on the terminal into _HorariosDispositivo. On an SDK error it frees
        /// the buffer and returns false, and the previous list stays in place.
        /// </summary>
        public virtual bool LeerHorariosDispositivo()
        {
            int totalElements = _Num_Horarios_Dispositivo_;
            // The buffer holds at most 128 schedules. totalElements goes in as the capacity and
            // comes back as the number read.
            System.IntPtr pWN = System.Runtime.InteropServices.Marshal.AllocHGlobal(_Num_Horarios_Dispositivo_ * System.Runtime.InteropServices.Marshal.SizeOf(typeof(BSSDK.BSTimeScheduleEx)));
            // totalElements is passed by reference and holds the count read once the call returns.
            int result = BSSDK.BS_GetAllTimeScheduleEx(IdConexion, ref totalElements, pWN);
            if (result != 0)
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(pWN);
                return false;
            }
            // A new list replaces the old one. Entries that processing added in an earlier pass
            // are dropped, and only what the terminal holds remains.
            _HorariosDispositivo = new List<SprHorario>();
            for (int index = 0; index < totalElements; index++)
            {
                // Each record is copied out of unmanaged memory at an offset of index times the
                // marshalled size of BSTimeScheduleEx.
                var horarioData = (BSSDK.BSTimeScheduleEx)System.Runtime.InteropServices.Marshal.PtrToStructure(IntPtr.Add(pWN, index * System.Runtime.InteropServices.Marshal.SizeOf(typeof(BSSDK.BSTimeScheduleEx))), typeof(BSSDK.BSTimeScheduleEx));
                SprHorario horario = new SprHorario();
                _HorariosDispositivo.Add(horario);
                horario.Identificador = (uint)horarioData.scheduleID;
                for (int numDia = 0; numDia < 9; numDia++)
                {
                    for (int numPeriodo = 0; numPeriodo < 5; numPeriodo++)
                    {
                        // The loops copy 9 time codes of 5 elements each. The same 9×5 shape is
                        // rebuilt when a schedule is written back in
                        // ActualizarHorariosDispositivo.
                        horario.SetInicio(numDia, numPeriodo, horarioData.timeCode[numDia].codeElement[numPeriodo].startTime);
                        horario.SetFin(numDia, numPeriodo, horarioData.timeCode[numDia].codeElement[numPeriodo].endTime);
                        var inicio = horario.GetInicio(numDia, numPeriodo);
                        var fin = horario.GetFin(numDia, numPeriodo);
                    }
                }
            }
            Notificar(String.Format("Leidos del lector {0} horarios", _HorariosDispositivo.Count));

            // Freed only after all records have been copied. The error path above frees it as
            // well.
            System.Runtime.InteropServices.Marshal.FreeHGlobal(pWN);
            return true;
        }

        /// <summary>
        /// The base version yields an empty database schedule list for a subclass to fill. An empty
        /// list makes ProcesarHorarios mark every terminal schedule for deletion.
        /// </summary>
        public virtual bool LeerHorariosBaseDatos()
        {
            _HorariosBaseDatos = new List<SprHorario>();
            return true;
        }

        /// <summary>
        /// Resets the matching state before database schedules are compared. It must run before
        /// Procesar(SprHorario), which relies on the list order and on the actions set here.
        /// </summary>
        public virtual void IniciarProcesamientoHorarios()
        {
            // Sorting by id is required so the free-id scan in Procesar(SprHorario) finds the
            // lowest gap.
            _HorariosDispositivo = _HorariosDispositivo.OrderBy(x => x.Identificador).ToList();
            foreach (var horario in _HorariosDispositivo)
            {
                // Every device schedule starts marked ELIMINAR. It survives only if some database
                // schedule matches it, so schedules absent from the database get deleted.
                horario.listaIdBaseDatos = null;
                horario.Accion = SprHorario.TipoAccion.ELIMINAR;
            }
            // The built-in schedules lose their earlier mappings too, so ids recorded in a
            // previous pass do not carry over.
            _HorarioAccesoSiempre.listaIdBaseDatos = null;
            _HorarioAccesoNunca.listaIdBaseDatos = null;
        }

        /// <summary>
        /// Compares each database schedule with the terminal list and always returns true. It needs
        /// _HorariosBaseDatos, which LeerHorariosBaseDatos sets.
        /// </summary>
        public virtual bool ProcesarHorarios()
        {
            IniciarProcesamientoHorarios();
            foreach(var horario in _HorariosBaseDatos)
            {
                Procesar(horario);
            }
            return true;
        }

        /// <summary>
        /// Maps one database schedule to the built-in always or never schedule, to an equal
        /// terminal schedule, or to a new terminal schedule marked INSERTAR.
        /// </summary>
        public virtual void Procesar(SprHorario horarioBD)
        {
            // The built-in always and never schedules are never written to the terminal. They only
            // record which database ids map to them.
            if (SprHorario.EsAccesoSiempre(horarioBD))
            {
                if (_HorarioAccesoSiempre.listaIdBaseDatos == null)
                {
                    _HorarioAccesoSiempre.listaIdBaseDatos = new List<uint>();
                }
                _HorarioAccesoSiempre.listaIdBaseDatos.Add(horarioBD.Identificador);
                return;
            }
            if (SprHorario.EsAccesoNunca(horarioBD))
            {
                if (_HorarioAccesoNunca.listaIdBaseDatos == null)
                {
                    _HorarioAccesoNunca.listaIdBaseDatos = new List<uint>();
                }
                _HorarioAccesoNunca.listaIdBaseDatos.Add(horarioBD.Identificador);
                return;
            }

            // The device list is sorted by id in IniciarProcesamientoHorarios, so this scan finds
            // the first gap. For example, with ids 1, 2, 4 the value of nextId ends at 3.
            uint nextId = 1; // El nuevo horario se le asigna el primer identificador libre.
            foreach (var horarioDisp in _HorariosDispositivo)
            {
                // The gap is counted only up to the matching entry because of the early return.
                // That does not matter, since nextId is only used when nothing matches.
                if (horarioDisp.Identificador == nextId)
                {
                    nextId++;
                }
                // Several database schedules equal to the same terminal schedule all add their ids
                // to it. A schedule inserted earlier in this pass can also match, because it is
                // already in the list.
                if (horarioDisp.EsIgual(horarioBD))
                {
                    if (horarioDisp.listaIdBaseDatos == null)
                    {
                        horarioDisp.listaIdBaseDatos = new List<uint>();
                    }
                    horarioDisp.listaIdBaseDatos.Add(horarioBD.Identificador);
                    // Only ELIMINAR changes to NADA, so a match on an entry marked INSERTAR leaves
                    // it marked for insertion.
                    if (horarioDisp.Accion == SprHorario.TipoAccion.ELIMINAR)
                    {
                        horarioDisp.Accion = SprHorario.TipoAccion.NADA;
                    }
                    return;
                }
            }
            // A schedule that does not fit in the 128 slots is dropped silently. Groups that use
            // it then fail to resolve in GetHorarioDispositivo.
            if (_HorariosDispositivo.Count() >= _Num_Horarios_Dispositivo_)
            {
                return;
            }
            // The database object itself is taken into the device list. Its Identificador is
            // overwritten with the device id, and the database id survives only in
            // listaIdBaseDatos.
            horarioBD.listaIdBaseDatos = new List<uint>();
            horarioBD.listaIdBaseDatos.Add(horarioBD.Identificador);
            horarioBD.Identificador = nextId;
            horarioBD.Accion = SprHorario.TipoAccion.INSERTAR;
            _HorariosDispositivo.Add(horarioBD);
            // Re-sorting keeps the gap scan correct for the next database schedule, because nextId
            // came from a gap and may be lower than the last id.
            _HorariosDispositivo = _HorariosDispositivo.OrderBy(x => x.Identificador).ToList();

        }

        /// <summary>
        /// Writes the pending actions to the terminal in id order. INSERTAR entries are added,
        /// ELIMINAR entries are deleted, and NADA entries are left alone. It carries on after a
        /// failure and returns false if any call failed.
        /// </summary>
        public virtual bool ActualizarHorariosDispositivo()
        {
            bool result = true;
            foreach (var horario in _HorariosDispositivo)
            {
                if (horario.Accion == SprHorario.TipoAccion.INSERTAR)
                {
                    BSSDK.BSTimeScheduleEx timeSchedule = new BSSDK.BSTimeScheduleEx();
                    timeSchedule.scheduleID = (int)horario.Identificador;
                    // The name stored on the terminal is the numeric id as text.
                    timeSchedule.name = horario.Identificador.ToString();
                    timeSchedule.timeCode = new BSSDK.BSTimeCodeEx[9];
                    // All 9 time codes are filled from the schedule's 9×5 start and end values,
                    // and each value is cast to ushort.
                    for (int numDia = 0; numDia < 9; numDia++)
                    {
                        // Nine code elements are allocated, but only five are filled. The rest
                        // stay zero.
                        timeSchedule.timeCode[numDia].codeElement = new BSSDK.BSTimeCodeElemEx[9];
                        for (int numPeriodo = 0; numPeriodo < 5; numPeriodo++)
                        {
                            timeSchedule.timeCode[numDia].codeElement[numPeriodo].startTime = (ushort)horario.GetInicio(numDia, numPeriodo);
                            timeSchedule.timeCode[numDia].codeElement[numPeriodo].endTime = (ushort)horario.GetFin(numDia, numPeriodo);
                        }
                    }
                    // Both holiday slots are set to 0.
                    timeSchedule.holiday = new int[(int)2];
                    timeSchedule.holiday[0] = 0;
                    timeSchedule.holiday[1] = 0;

                    IntPtr pWN = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(typeof(BSSDK.BSTimeScheduleEx)));
                    System.Runtime.InteropServices.Marshal.StructureToPtr(timeSchedule, pWN, true);
                    if (BSSDK.BS_AddTimeScheduleEx(IdConexion, pWN) != 0)
                    {
                        // A failed add leaves Accion at INSERTAR. A successful one sets it to
                        // NADA.
                        result = false;
                    }
                    else
                    {
                        horario.Accion = SprHorario.TipoAccion.NADA;
                    }

                    System.Runtime.InteropServices.Marshal.FreeHGlobal(pWN);

                    // This message is sent whether or not the add succeeded.
                    Notificar(string.Format("Dando de alta un nuevo horario"));
                }
                else if (horario.Accion == SprHorario.TipoAccion.ELIMINAR)
                {
                    // A failed delete only sets result to false.
                    if (BSSDK.BS_DeleteTimeScheduleEx(IdConexion, (int)horario.Identificador) != 0)
                    {
                        result = false;
                    }
                    Notificar(string.Format("Eliminando un nuevo horario"));
                }
            }
            // Entries marked for deletion leave the list even when the SDK delete failed. They are
            // then reread from the terminal on the next full pass.
            _HorariosDispositivo.RemoveAll(x => x.Accion == SprHorario.TipoAccion.ELIMINAR );
            return result;
        }

        /// <summary>
        /// Reads every group on the terminal. On success, _GruposDispositivo is cleared in place
        /// and refilled. On an SDK error the list is left untouched and the method returns false.
        /// </summary>
        public bool LeerGruposDispositivo()
        {
            int totalElements = _Num_Grupos_Dispositivo_;
            System.IntPtr pWN = System.Runtime.InteropServices.Marshal.AllocHGlobal(totalElements * System.Runtime.InteropServices.Marshal.SizeOf(typeof(BSSDK.BSAccessGroupEx)));
            // totalElements goes in as the capacity of 128 groups and comes back as the number
            // read.
            int result = BSSDK.BS_GetAllAccessGroupEx(IdConexion, ref totalElements, pWN);
            if (result != 0)
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(pWN);
                return false;
            }
            _GruposDispositivo.Clear();
            for (int index = 0; index < totalElements; index++)
            {
                var grupoData = (BSSDK.BSAccessGroupEx)System.Runtime.InteropServices.Marshal.PtrToStructure(IntPtr.Add(pWN, index * System.Runtime.InteropServices.Marshal.SizeOf(typeof(BSSDK.BSAccessGroupEx))), typeof(BSSDK.BSAccessGroupEx));
                SprGrupo grupo = new SprGrupo();
                _GruposDispositivo.Add(grupo);
                grupo.Identificador = (uint)grupoData.groupID;
                // listaIdBaseDatos starts as null because no database group maps yet to a group
                // just read from the terminal.
                grupo.listaIdBaseDatos = null;
                // A group on the terminal may list several readers. Only the schedule tied to this
                // terminal's id is kept, and IdHorario stays at its default when this reader is
                // not listed.
                for (int i = 0; i < grupoData.numOfReader; i++)
                {
                    if (grupoData.readerID[i] == Identificador)
                    {
                        grupo.IdHorario = (uint)grupoData.scheduleID[i];
                        break;
                    }
                }
            }
            Notificar(String.Format("Leidos {0} grupos del terminal ", _GruposDispositivo.Count));
            System.Runtime.InteropServices.Marshal.FreeHGlobal(pWN);
            return true;
        }

        /// <summary>
        /// The base version yields an empty database group list for a subclass to fill.
        /// </summary>
        public virtual bool LeerGruposBaseDatos()
        {
            _GruposBaseDatos = new List<SprGrupo>();
            return true;
        }

        /// <summary>
        /// Does for groups what IniciarProcesamientoHorarios does for schedules. It sorts by id,
        /// marks every terminal group ELIMINAR and clears all mappings, including those of the
        /// built-in groups.
        /// </summary>
        public virtual void IniciarProcesamientoGrupos()
        {
            _GruposDispositivo = _GruposDispositivo.OrderBy(x => x.Identificador).ToList();
            foreach (var grupo in _GruposDispositivo)
            {
                grupo.listaIdBaseDatos = null;
                grupo.Accion = SprGrupo.TipoAccion.ELIMINAR;
            }
            _GrupoAccesoSiempre.listaIdBaseDatos = null;
            _GrupoAccesoNunca.listaIdBaseDatos = null;
        }

        /// <summary>
        /// Needs ProcesarHorarios to have run in this pass, because each group's schedule is
        /// translated with GetHorarioDispositivo. It always returns true.
        /// </summary>
        public virtual bool ProcesarGrupos()
        {
            IniciarProcesamientoGrupos();
            foreach (var grupo in _GruposBaseDatos)
            {
                Procesar(grupo);
            }
            return true;
        }

        /// <summary>
        /// Maps a database schedule id to the id used on the terminal. The never schedule is
        /// checked first, then always, then regular schedules. A result of 0 means the id was not
        /// found.
        /// </summary>
        uint GetHorarioDispositivo(uint idHorarioBD)
        {
            if (_HorarioAccesoNunca.listaIdBaseDatos != null)
            {
                 foreach (var idHorario in _HorarioAccesoNunca.listaIdBaseDatos)
                 {
                     if (idHorario == idHorarioBD)
                     {
                         return _HorarioAccesoNunca.Identificador;
                     }
                 }
            }
            if (_HorarioAccesoSiempre.listaIdBaseDatos != null)
            {
                foreach (var idHorario in _HorarioAccesoSiempre.listaIdBaseDatos)
                {
                    if (idHorario == idHorarioBD)
                    {
                        return _HorarioAccesoSiempre.Identificador;
                    }
                }
            }
            foreach (var horario in _HorariosDispositivo)
            {
                if (horario.listaIdBaseDatos != null)
                {
                    foreach (var idHorario in horario.listaIdBaseDatos)
                    {
                        if (idHorario == idHorarioBD)
                        {
                            return horario.Identificador;
                        }
                    }
                }
            }
            return 0;
        }
        /// <summary>
        /// Maps one database group to a built-in group, to an equal terminal group, or to a new
        /// terminal group marked INSERTAR. A group whose schedule cannot be translated is reported
        /// and skipped.
        /// </summary>
        public virtual void Procesar(SprGrupo grupoBD)
        {
            uint nextId = 1; // Al nuevo grupo se le asigna el primer identificador libre.
            // This must run after ProcesarHorarios, because the mappings it reads are filled
            // there.
            uint idHorarioDispositivo = GetHorarioDispositivo(grupoBD.IdHorario);
            if (idHorarioDispositivo == 0)
            {
                // A skipped group gets no mapping, so its users later find no group and are
                // skipped as well.
                Notificar(String.Format(":( ***** No se ha podidio identificar el horario {0} asociado al grupos {1} ****** ", grupoBD.IdHorario, grupoBD.Identificador));
                return;
            }
            // The group's schedule is rewritten to the terminal id before EsIgual, so the
            // comparison is made in device terms.
            grupoBD.IdHorario = idHorarioDispositivo;
            // Groups that use the never or always schedule are not stored on the terminal. They
            // map to the built-in groups instead.
            if (idHorarioDispositivo == SprHorario.IdHorarioNunca)
            {
                if (_GrupoAccesoNunca.listaIdBaseDatos == null)
                {
                    _GrupoAccesoNunca.listaIdBaseDatos = new List<uint>();
                }
                _GrupoAccesoNunca.listaIdBaseDatos.Add(grupoBD.Identificador);
                return;
            }
            if (idHorarioDispositivo == SprHorario.IdHorarioSiempre)
            {
                if (_GrupoAccesoSiempre.listaIdBaseDatos == null)
                {
                    _GrupoAccesoSiempre.listaIdBaseDatos = new List<uint>();
                }
                _GrupoAccesoSiempre.listaIdBaseDatos.Add(grupoBD.Identificador);
                return;
            }
            foreach (var grupoDisp in _GruposDispositivo)
            {
                // Uses the same first-gap scan as schedules, over the list
                // IniciarProcesamientoGrupos sorted. For example, ids 1, 2, 3 leave nextId at 4.
                if (grupoDisp.Identificador == nextId)
                {
                    nextId++;
                }
                if (grupoDisp.EsIgual(grupoBD))
                {
                    if (grupoDisp.listaIdBaseDatos == null)
                    {
                        grupoDisp.listaIdBaseDatos = new List<uint>();
                    }
                    grupoDisp.listaIdBaseDatos.Add(grupoBD.Identificador);
                    // As with schedules, only ELIMINAR changes to NADA.
                    if (grupoDisp.Accion == SprGrupo.TipoAccion.ELIMINAR)
                    {
                        grupoDisp.Accion = SprGrupo.TipoAccion.NADA;
                    }
                    return;
                }
            }
            // A group beyond the 128-slot limit is dropped silently. Its users then fail with
            // group 0 in Procesar(SprUsuario).
            if (_GruposDispositivo.Count() >= _Num_Grupos_Dispositivo_)
            {
                return;
            }
            // The database object joins the terminal list. Its database id is saved in
            // listaIdBaseDatos before Identificador is replaced by nextId.
            grupoBD.listaIdBaseDatos = new List<uint>();
            grupoBD.listaIdBaseDatos.Add(grupoBD.Identificador);
            grupoBD.Identificador = nextId;
            grupoBD.Accion = SprGrupo.TipoAccion.INSERTAR;
            _GruposDispositivo.Add(grupoBD);
            // Re-sorted so the next group's gap scan sees the ids in order.
            _GruposDispositivo = _GruposDispositivo.OrderBy(x => x.Identificador).ToList();
        }

        /// <summary>
        /// Writes one group to the terminal with one reader entry, this terminal, and its schedule.
        /// On success Accion becomes NADA. On failure it stays INSERTAR and the SDK code is
        /// reported.
        /// </summary>
        public virtual bool Insertar(SprGrupo grupo)
        {
            BSSDK.BSAccessGroupEx accessGroup = new BSSDK.BSAccessGroupEx();
            accessGroup.groupID = (int)grupo.Identificador;
            accessGroup.name = grupo.Identificador.ToString();
            // The group is written for this single reader only. Any other reader entries on the
            // terminal's group are replaced.
            accessGroup.numOfReader = 1;
            // readerID and scheduleID have 32 slots each. Only slot 0 is filled, and numOfReader
            // marks one as used.
            accessGroup.readerID = new uint[(int)32];
            accessGroup.scheduleID = new int[(int)32];
            accessGroup.readerID[0] = (uint)Identificador;
            accessGroup.scheduleID[0] = (int)grupo.IdHorario;
            accessGroup.reserved = new int[4];
            IntPtr pWN = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(typeof(BSSDK.BSAccessGroupEx)));
            System.Runtime.InteropServices.Marshal.StructureToPtr(accessGroup, pWN, true);
            int result = BSSDK.BS_AddAccessGroupEx(IdConexion, pWN);
            Notificar(string.Format("Dando de alta un nuevo grupo"));
            System.Runtime.InteropServices.Marshal.FreeHGlobal(pWN);
            if (result != 0)
            {
                Notificar(string.Format("Error numero {0} insertando el grupo {1} del dispositivo {2}", result, grupo.Identificador, Identificador));
                return false;
            }
            Notificar(string.Format("Insertado el grupo {0} en el dispositivo {1}", grupo.Identificador, Identificador));
            grupo.Accion = SprGrupo.TipoAccion.NADA;
            return true;
        }

        /// <summary>
        /// Deletes a group by its terminal id and reports the SDK result. Accion is not changed
        /// here, because the caller removes ELIMINAR entries from the list.
        /// </summary>
        public virtual bool Eliminar(SprGrupo grupo)
        {
            var result = BSSDK.BS_DeleteAccessGroupEx(IdConexion, grupo.Identificador);
            if (result != 0)
            {
                Notificar(string.Format("Error numero {0} eliminado el grupo {1} del dispositivo {2}", result, grupo.Identificador, Identificador));
                return false;
            }
            Notificar(string.Format("Eliminado el grupo {0} del dispositivo {1}", grupo.Identificador, Identificador));
            return true;
        }

        /// <summary>
        /// Runs Insertar for INSERTAR groups and Eliminar for ELIMINAR groups. It carries on past
        /// failures and returns false if any call failed.
        /// </summary>
        public virtual bool ActualizarGruposDispositivo()
        {
            bool result = true;
            foreach (var grupo in _GruposDispositivo)
            {
                if (grupo.Accion == SprGrupo.TipoAccion.INSERTAR)
                {
                    if (Insertar(grupo) == false)
                    {
                        result = false;
                    }
                }
                else if (grupo.Accion == SprGrupo.TipoAccion.ELIMINAR)
                {
                    if (Eliminar(grupo) == false)
                    {
                        result = false;
                    }
                }
            }
            // Groups are removed from the list whether or not the delete succeeded.
            _GruposDispositivo.RemoveAll(x => x.Accion == SprGrupo.TipoAccion.ELIMINAR);
            return result;
        }

        /// <summary>
        /// Reads all users on the terminal for the supported types. The list is cleared first, so
        /// if BS_GetUserDBInfo fails the list stays empty and the method returns false.
        /// </summary>
        public virtual bool LeerUsuariosDispositivo()
        {
            int numUsers = 0;
            int pageSize = 0;
            _UsuariosDispositivo.Clear();
            if (0 != BSSDK.BS_GetUserDBInfo(IdConexion, ref numUsers, ref pageSize))
            {
                return false;
            }
            // With no users on the terminal, nothing is allocated and the method returns true with
            // an empty list.
            if (numUsers == 0)
            {
                Notificar(String.Format("Leidos del lector {0} usuarios", _UsuariosDispositivo.Count));
                return true;
            }
            // Users are read only for these terminal types. Other types leave the device list
            // empty, so every database user is inserted.
            switch (Tipo)
            {
                case TipoDispositivo.BEPLUS:
                case TipoDispositivo.BIOLITE:
                case TipoDispositivo.XPASS:
                case TipoDispositivo.XPASS_SLIM:
                    {
                        // The buffer holds numUsers headers, the count BS_GetUserDBInfo reported.
                        // numUsers is passed by reference and holds the count read once the call
                        // returns.
                        IntPtr pWN = System.Runtime.InteropServices.Marshal.AllocHGlobal(numUsers * System.Runtime.InteropServices.Marshal.SizeOf(typeof(BSSDK.BEUserHdr)));
                        int result = BSSDK.BS_GetAllUserInfoBEPlus(IdConexion, pWN, ref numUsers);
                        // The SDK result -306 is accepted alongside success, and the count
                        // returned in numUsers is used as is.
                        if ((result != 0) && (result != -306))
                        {
                            System.Runtime.InteropServices.Marshal.FreeHGlobal(pWN);
                            return false;
                        }
                        for (int pos = 0; pos < numUsers; pos++)
                        {
                            var usuario = new SprUsuario();
                            var userData = (BSSDK.BEUserHdr)System.Runtime.InteropServices.Marshal.PtrToStructure(IntPtr.Add(pWN, pos * System.Runtime.InteropServices.Marshal.SizeOf(typeof(BSSDK.BEUserHdr))), typeof(BSSDK.BEUserHdr));
                            // Identificador is the terminal user id that events carry, and the id
                            // space in which GetNextIdUsuario looks for gaps.
                            usuario.Identificador = userData.userID;
                            // Procesar(SprUsuario) matches users by Tarjeta text. If the text
                            // built here differs from the database user's Tarjeta for the same
                            // card, the terminal user is deleted and the card is inserted again
                            // under a new id.
                            usuario.SetTarjeta(userData.cardCustomID, userData.cardID);
                            usuario.SetFechaAlta(userData.startTime);
                            usuario.SetFechaBaja(userData.expiryTime);
                            // Only the low byte of the access group mask is kept as the group id.
                            // Insertion writes IdGrupo straight back into the mask.
                            usuario.IdGrupo = userData.accessGroupMask & 0xFF;
                            _UsuariosDispositivo.Add(usuario);
                        }
                        System.Runtime.InteropServices.Marshal.FreeHGlobal(pWN);
                    }
                    break;
            }
            Notificar(String.Format("Leidos del lector {0} usuarios", _UsuariosDispositivo.Count));
            return true;
        }

        /// <summary>
        /// The base version yields an empty database user list. With it, every terminal user stays
        /// ELIMINAR and is deleted.
        /// </summary>
        public virtual bool LeerUsuariosBaseDatos()
        {
            _UsuariosBaseDatos = new List<SprUsuario>();
            return true;
        }

        /// <summary>
        /// Users are not sorted here. GetNextIdUsuario sorts them itself before it scans for a gap.
        /// </summary>
        public virtual void IniciarProcesamientoUsuarios()
        {
            // Every terminal user starts as ELIMINAR and is kept only if a database user has the
            // same card.
            foreach (var usuario in _UsuariosDispositivo)
            {
                usuario.Accion = SprUsuario.TipoAccion.ELIMINAR;
            }
        }

        /// <summary>
        /// Returns the lowest positive id not in use. For example, with ids 1, 2 and 5 it returns
        /// 3, and with no users it returns 1.
        /// </summary>
        public virtual uint GetNextIdUsuario()
        {
            uint nextId = 1; // Al nuevo usuario se le asigna el primer identificador libre.
            // The list is re-sorted on every call, so users inserted earlier in the same pass are
            // counted. Each new user therefore gets a distinct id.
            _UsuariosDispositivo = _UsuariosDispositivo.OrderBy(x => x.Identificador).ToList();
            foreach (var usuario in _UsuariosDispositivo)
            {
                if (usuario.Identificador == nextId)
                {
                    nextId++;
                }
            }
            return nextId;
        }

        /// <summary>
        /// Translates the user's database group id to a terminal group id. It checks the never
        /// group, then the always group, then the regular groups, and returns 0 when none matches.
        /// It needs ProcesarGrupos to have filled the mappings in this pass.
        /// </summary>
        public virtual uint GetIdentificadorGrupo(SprUsuario usuarioBD)
        {
            var result = usuarioBD.IdGrupoBD;
            if (_GrupoAccesoNunca.listaIdBaseDatos != null)
            {
                foreach (var idGrupo in _GrupoAccesoNunca.listaIdBaseDatos)
                {
                    if (result == idGrupo)
                    {
                        return _GrupoAccesoNunca.Identificador;
                    }
                }
            }
            if (_GrupoAccesoSiempre.listaIdBaseDatos != null)
            {
                foreach (var idGrupo in _GrupoAccesoSiempre.listaIdBaseDatos)
                {
                    if (result == idGrupo)
                    {
                        return _GrupoAccesoSiempre.Identificador;
                    }
                }
            }
            foreach (var grupo in _GruposDispositivo)
            {
                if (grupo.listaIdBaseDatos != null)
                {
                    foreach (var idGrupo in grupo.listaIdBaseDatos)
                    {
                        if (result == idGrupo)
                        {
                            return grupo.Identificador;
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Needs _UsuariosBaseDatos from LeerUsuariosBaseDatos and the group mappings from
        /// ProcesarGrupos. It always returns true.
        /// </summary>
        public virtual bool ProcesarUsuarios()
        {
            IniciarProcesamientoUsuarios();
            foreach (var usuario in _UsuariosBaseDatos)
            {
                Procesar(usuario);
            }
            return true;
        }

        public virtual void Procesar(SprUsuario usuarioBD)
        {
            // IdGrupo is replaced by the terminal group id before any comparison. This is the
            // value later written to accessGroupMask.
            usuarioBD.IdGrupo = GetIdentificadorGrupo(usuarioBD);
            if (usuarioBD.IdGrupo == 0)
            {
                Notificar(String.Format(":( ****** No se ha encontrado grupo {0} del usuario {1} en la base de datos", usuarioBD.IdGrupoBD, usuarioBD.IdBaseDatos));
                return;
            }
            // Users are matched by card string, not by id. The first user on the terminal with the
            // same card wins.
            var usuarioIguales = _UsuariosDispositivo.FirstOrDefault(x => x.Tarjeta == usuarioBD.Tarjeta);
            if (usuarioIguales == null)
            {
                // A card not on the terminal gets the lowest free user id and joins the list
                // marked INSERTAR.
                usuarioBD.Identificador = GetNextIdUsuario();
                usuarioBD.Accion = SprUsuario.TipoAccion.INSERTAR;
                _UsuariosDispositivo.Add(usuarioBD);
                return;
            }
            if (usuarioIguales.EsIgual(usuarioBD))
            {
                usuarioIguales.Accion = SprUsuario.TipoAccion.NADA;
                // IdBaseDatos is copied onto the terminal user so that DescargarEventos can report
                // the database id for this user's events.
                usuarioIguales.IdBaseDatos = usuarioBD.IdBaseDatos;
                return;
            }
            // A changed user keeps the terminal's user id so the enroll call overwrites the
            // existing record.
            usuarioBD.Identificador = usuarioIguales.Identificador;
            usuarioBD.Accion = SprUsuario.TipoAccion.MODIFICAR;
            // The terminal entry is replaced by the database one, which carries the new data and
            // the kept id.
            _UsuariosDispositivo.Remove(usuarioIguales);
            _UsuariosDispositivo.Add(usuarioBD);
        }

        /// <summary>
        /// Enrolls one user by id on the supported terminal types and returns true when the SDK
        /// call succeeds. insertar only chooses the wording of the message. Any other type returns
        /// false without calling the SDK.
        /// </summary>
        public virtual bool InsertarUsuarioDispositivo(SprUsuario usuario, bool insertar)
        {
            switch(Tipo)
            {
                case TipoDispositivo.BEPLUS:
                case TipoDispositivo.BIOLITE:
                case TipoDispositivo.XPASS:
                case TipoDispositivo.XPASS_SLIM:
                    // The template buffer is zeroed, numOfFinger is 0 and no PIN is set, so only
                    // card data is enrolled.
                    int sizeBuffer = 384;
                    // A zero-filled template buffer of 384*2*2 = 1536 bytes is sent with the
                    // header.
                    byte[] buffer
                        = new byte[sizeBuffer * 2 * 2];
                    BSSDK.BEUserHdr hdr = new BSSDK.BEUserHdr();
                    hdr.fingerChecksum = new ushort[2];
                    hdr.isDuress = new byte[2];
                    hdr.numOfFinger = 0;
                    hdr.fingerChecksum[0] = 0;
                    hdr.fingerChecksum[1] = 0;
                    hdr.password = new byte[17];
                    byte[] Password = System.Text.Encoding.Default.GetBytes("");
                    System.Buffer.BlockCopy(Password, 0, hdr.password, 0, Password.Length);
                    hdr.userID = usuario.Identificador;
                    hdr.adminLevel = 0;
                    hdr.securityLevel = 0;
                    hdr.cardFlag = 0;
                    // The dates are cast to uint, so a date before 1970 wraps around instead of
                    // failing.
                    hdr.startTime = (uint)(usuario.FechaAlta - new DateTime(1970, 1, 1)).TotalSeconds;
                    hdr.expiryTime = (uint)(usuario.FechaBaja - new DateTime(1970, 1, 1)).TotalSeconds;
                    hdr.isDuress[0] = 0;
                    hdr.isDuress[1] = 0;
                    hdr.opMode = 0;
                    // The card string is read as two hex characters for the custom id followed by
                    // the hex card number. A string shorter than two characters throws here.
                    var parteTarjeta = usuario.Tarjeta.Substring(2);
                    // For example, Tarjeta 0A00001234 gives cardID 0x1234 (4660) and cardCustomID
                    // 0x0A (10). Text that is not hex throws FormatException, and more than eight
                    // hex digits after the first two throw OverflowException.
                    hdr.cardID = UInt32.Parse(parteTarjeta, System.Globalization.NumberStyles.HexNumber);
                    parteTarjeta = usuario.Tarjeta.Substring(0, 2);
                    hdr.cardCustomID = (byte)UInt32.Parse(parteTarjeta, System.Globalization.NumberStyles.HexNumber);
                    hdr.cardVersion = 19;
                    hdr.disabled = 0;
                    hdr.dualMode = 0;
                    // The terminal group id is written as the access group mask, the same value
                    // LeerUsuariosDispositivo reads back from the low byte.
                    hdr.accessGroupMask = usuario.IdGrupo;

                    IntPtr pWN = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(typeof(BSSDK.BEUserHdr)));
                    System.Runtime.InteropServices.Marshal.StructureToPtr(hdr, pWN, true);
                    var result = BSSDK.BS_EnrollUserBEPlus(IdConexion, pWN, buffer);
                    // The header buffer is freed before the result is checked, so it is released
                    // on both paths.
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(pWN);
                    if (result != 0)
                    {
                        if (insertar == true)
                        {
                            Notificar(String.Format("Error {2} en el alta en lector {1} del usuario con tarjeta {0}", usuario.Tarjeta, Identificador, result));
                        }
                        else
                        {
                            Notificar(String.Format("Error {2} en la modificacion en lector {1} del usuario con tarjeta {0}", usuario.Tarjeta, Identificador, result));
                        }
                    }
                    else
                    {
                        if (insertar == true)
                        {
                            Notificar(String.Format("Alta en lector {1} del usuario con tarjeta {0}", usuario.Tarjeta, Identificador));
                        }
                        else
                        {
                            Notificar(String.Format("Modificación en lector {1} del usuario con tarjeta {0}", usuario.Tarjeta, Identificador));
                        }
                    }
                    return result == 0;
            }
            return false;
        }

        /// <summary>
        /// Sends the message first, then deletes by terminal user id, and returns true only when
        /// BS_DeleteUser returns 0. Unlike enrolling, this call does not depend on Tipo.
        /// </summary>
        public virtual bool EliminarUsuarioDispositivo(SprUsuario usuario)
        {
            Notificar(String.Format("Elimina del lector al usuario con tarjeta {0}", usuario.Tarjeta));
            return 0 == BSSDK.BS_DeleteUser(IdConexion, usuario.Identificador);
        }

        public virtual bool ModificarUsuarioDispositivo(SprUsuario usuario)
        {
            return InsertarUsuarioDispositivo(usuario, false);
        }

        /// <summary>
        /// Applies each user's action to the terminal. result &amp;= still makes every call, so all
        /// users are attempted, and any failure makes the method return false.
        /// </summary>
        public virtual bool ActualizarUsuariosDispositivo()
        {
            bool result = true;
            foreach (var usuario in _UsuariosDispositivo)
            {
                switch (usuario.Accion)
                {
                    case SprUsuario.TipoAccion.ELIMINAR:
                        result &= EliminarUsuarioDispositivo(usuario);
                        break;
                    case SprUsuario.TipoAccion.INSERTAR:
                        result &= InsertarUsuarioDispositivo(usuario, true);
                        break;
                    case SprUsuario.TipoAccion.MODIFICAR:
                        result &= ModificarUsuarioDispositivo(usuario);
                        break;
                }
                // Failed inserts and modifies are still reset to NADA. They are retried only when
                // the next pass detects a difference.
                if (usuario.Accion != SprUsuario.TipoAccion.ELIMINAR)
                {
                    usuario.Accion = SprUsuario.TipoAccion.NADA;
                }
            }
            // Users marked ELIMINAR leave the list even if their delete failed.
            _UsuariosDispositivo.RemoveAll(x => x.Accion == SprUsuario.TipoAccion.ELIMINAR);
            return result;
        }

        public virtual bool IniciarDecargaEventos()
        {
            // No hay que iniciar nada especial para empezar a leer eventos.
            return true;
        }

        /// <summary>
        /// Deletes numEventosBorrar log entries. It returns true only when the terminal reports
        /// exactly that many deleted, and false on an SDK error.
        /// </summary>
        public virtual bool EliminarEventosDispositivo(int numEventosBorrar)
        {
            int totalDeleted = 0;
            int result = BSSDK.BS_DeleteLog(IdConexion, numEventosBorrar, ref totalDeleted);
            if (result != 0)
            {
                return false;
            }
            return (totalDeleted == numEventosBorrar);
        }

        /// <summary>
        /// Reads one batch of log records from the stored position, turns the relevant ones into
        /// SprEvento objects and passes them, with the next position, to GuardarListaEventos.
        /// continuar becomes false only when a read succeeds with no records. The return value is
        /// false on a read or save error.
        /// </summary>
        public virtual bool DescargarEventos(out bool continuar)
        {
            int count = 0;
            bool result = true;
            continuar = true;

            // Room for 8192 log records in one batch.
            int sizeEventos = 8192;
            System.IntPtr pWN = System.Runtime.InteropServices.Marshal.AllocHGlobal(sizeEventos * System.Runtime.InteropServices.Marshal.SizeOf(typeof(BSSDK.BSLogRecord)));

            // The read starts at the stored position. After each batch, that position is advanced
            // to one past the time of the last record read.
            int nextEventoDescargar = _NextEventoDescargar;
            // count is passed by reference and receives how many records were copied into the
            // buffer.
            var errorResult = BSSDK.BS_ReadLog(IdConexion, nextEventoDescargar, 0, ref count, pWN);
            List<SprEvento> eventos = new List<SprEvento>();
            if (errorResult == 0)
            {
                if (count == 0)
                {
                    Notificar(String.Format("No quedan eventos que descargar en el dispositivo {0}", Identificador));
                    continuar = false;
                }
                else
                {
                    Notificar(String.Format("Descargados {0} eventos del dispositivo {1}", count, Identificador));
                    for (int index2 = 0; index2 < count; index2++)
                    {
                        var temporalEvento = new SprEvento();
                        var eventoInfo = (BSSDK.BSLogRecord)System.Runtime.InteropServices.Marshal.PtrToStructure(IntPtr.Add(pWN, index2 * System.Runtime.InteropServices.Marshal.SizeOf(typeof(BSSDK.BSLogRecord))), typeof(BSSDK.BSLogRecord));
                        // The next start point is derived from the record time. For example, a
                        // last event at 1700000000 gives the value 1700000001.
                        nextEventoDescargar = (int)(eventoInfo.eventTime + 1);
                        // Successful fingerprint authentication and E_EVENT_RTE_RELEASED are saved
                        // as allowed access, but only when the record's user id is found in
                        // _UsuariosDispositivo.
                        if (eventoInfo.eventType == (byte)BSSDK.EventTypes.E_EVENT_FINGERAUTH_SUCCESS
                            ||  eventoInfo.eventType == (byte)BSSDK.EventTypes.E_EVENT_RTE_RELEASED)
                        {
                            var usuario = _UsuariosDispositivo.FirstOrDefault(x => x.Identificador == eventoInfo.userID);
                            if (usuario != null)
                            {
                                temporalEvento.IdUsuario = usuario.IdBaseDatos;
                                temporalEvento.Tarjeta = usuario.Tarjeta;
                                temporalEvento.AccesoPermitido = true;
                                temporalEvento.SetFecha(eventoInfo.eventTime);
                                temporalEvento.Guardar = true;
                            }
                        }
                        else if (eventoInfo.eventType == (byte)BSSDK.EventTypes.E_EVENT_FINGERAUTH_FAILED)
                        {
                            // A failed fingerprint is saved as denied with no user and no card,
                            // whatever user id the record carries.
                            temporalEvento.AccesoPermitido = false;
                            temporalEvento.SetFecha(eventoInfo.eventTime);
                            temporalEvento.Guardar = true;
                        }
                        else if (eventoInfo.eventType == (byte)BSSDK.EventTypes.E_EVENT_VERIFY_SUCCESS
                              || eventoInfo.eventType == (byte)BSSDK.EventTypes.E_EVENT_ID_SUCCESS
                              || eventoInfo.eventType == (byte)BSSDK.EventTypes.E_EVENT_CARD_SUCCESS
                              || eventoInfo.eventType == (byte)BSSDK.EventTypes.E_EVENT_ACCESS_WARNING_ANTI_PASSBACK)
                        {
                            // For these types, a known user is saved with that user's database id
                            // and card, and an unknown user id leaves Guardar false.
                            var usuario = _UsuariosDispositivo.FirstOrDefault(x => x.Identificador == eventoInfo.userID);
                            if (usuario != null)
                            {
                                temporalEvento.IdUsuario = usuario.IdBaseDatos;
                                temporalEvento.Tarjeta = usuario.Tarjeta;
                                temporalEvento.AccesoPermitido = false;
                                temporalEvento.SetFecha(eventoInfo.eventTime);
                                temporalEvento.Guardar = true;
                            }
                            else
                            {
                                temporalEvento.IdUsuario = null;
                                temporalEvento.Tarjeta = null;
                                temporalEvento.AccesoPermitido = false;
                                temporalEvento.SetFecha(eventoInfo.eventTime);
                                temporalEvento.Guardar = false;
                            }
                        }
                        // Events that do not match a known user are dropped, and so are event
                        // types not listed above. They still advance the download position.
                        if (temporalEvento.Guardar == true)
                        {
                            eventos.Add(temporalEvento);
                        }
                    }
                    // The position is passed in so that a subclass commits it only with a
                    // successful save. The base version stores it without saving anything.
                    if(false == GuardarListaEventos(eventos, nextEventoDescargar))
                    {
                        Notificar(String.Format("Error guardando los eventos descargados del dispositivo  {1}", errorResult, Identificador));
                        result = false;
                    }
                }
            }
            else
            {
                Notificar(String.Format("Error {0} descargando eventos del dispositivo  {1}", errorResult, Identificador));
                result = false;
            }
            // The buffer is freed on every path, including read errors and save failures.
            System.Runtime.InteropServices.Marshal.FreeHGlobal(pWN);

            return result;
        }

        /// <summary>
        /// The base version saves nothing and only stores the next position, so downloaded events
        /// are not kept. A false return makes DescargarEventos report a save error.
        /// </summary>
        public virtual bool GuardarListaEventos(List<SprEvento> evento, int nextEventoDescargar)
        {
            _NextEventoDescargar = nextEventoDescargar;
            return true;
        }

        /// <summary>
        /// Connects, sets the clock, calls BS_DeleteLog, configures the relay and clears
        /// PendienteConfigurar, stopping with a message at the first step that fails. In the base
        /// version, PendienteConfigurar stays true unless every earlier step succeeds.
        /// </summary>
        public virtual bool ConfigurarDispositivo()
        {
            if (!Conectar())
            {
                Notificar(String.Format("El dispositivo {0} no ha podido ser configurado correctamente", Identificador));
                return false;
            }
            if (!PonerEnHora())
            {
                Notificar(String.Format("El dispositivo {0} no ha podido ser configurado correctamente", Identificador));
                return false;
            }

            int count = 0;
            int totalDeleted = 0;
            // A count of 0 is passed as the number of log entries to delete.
            if (0 != BSSDK.BS_DeleteLog(IdConexion, count, ref totalDeleted))
            {
                Notificar(String.Format("Error eliminando el registro de eventos del dispositivo {0} para acabar su configuracion", Identificador));
                Notificar(String.Format("El dispositivo {0} no ha podido ser configurado correctamente", Identificador));
                return false;
            }
            if (!ConfigurarRele())
            {
                Notificar(String.Format("El dispositivo {0} no ha podido ser configurado correctamente", Identificador));
                return false;
            }
            if (!GuardarConfiguracion())
            {
                Notificar(String.Format("Error guardando la configuración del dispositivo {0}", Identificador));
                Notificar(String.Format("El dispositivo {0} no ha podido ser configurado correctamente", Identificador));
                return false;
            }

            Notificar(String.Format("El dispositivo {0} ha sido configurado correctamente", Identificador));
            return true;
        }

        public virtual bool GuardarConfiguracion()
        {
            // This only clears the flag in memory. Subclasses persist it.
            PendienteConfigurar = false;
            return true;
        }

        /// <summary>
        /// Reads the terminal's output configuration into unmanaged memory, rewrites event 0 to
        /// drive relay 0 with TiempoON, TiempoOFF and NumCiclos, and writes the whole structure
        /// back. It returns false with the SDK code if the read or the write fails, and the buffer
        /// is freed on every path.
        /// </summary>
        public bool ConfigurarRele()
        {
            // These arrays are replaced by the structure read back below, so their sizes never
            // reach the terminal.
            BSSDK.BSOutputConfig outputConfig = new BSSDK.BSOutputConfig();
            outputConfig.outputEvent = new BSSDK.BSOutputEvent[184];
            outputConfig.emergencyEvent = new BSSDK.BSEMOutputEvent[16];
            outputConfig.reserved = new int[31];
            int errorresult = 0;
            IntPtr pWN = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(typeof(BSSDK.BSOutputConfig)));
            errorresult = BSSDK.BS_ReadOutputConfig(IdConexion, pWN);
            if (errorresult != 0)
            {
                Notificar(String.Format("Error {1} leyendo configuracion del rele del dispositivo {0} para acabar su configuracion", Identificador, errorresult));
                System.Runtime.InteropServices.Marshal.FreeHGlobal(pWN);
                return false;
            }

            // The existing output settings are read first, so only the first event entry is
            // replaced and the rest stay as they were.
            outputConfig = (BSSDK.BSOutputConfig)System.Runtime.InteropServices.Marshal.PtrToStructure(pWN, typeof(BSSDK.BSOutputConfig));
            outputConfig.numOfEvent = 1;
            outputConfig.outputEvent[0].nevent = 1;
            outputConfig.outputEvent[0].outputDeviceID = 0;
            outputConfig.outputEvent[0].outputRelayID = 0;
            outputConfig.outputEvent[0].outputDeviceID = 0;
            outputConfig.outputEvent[0].relayOn = 1;
            outputConfig.outputEvent[0].delay = 0;
            // Times are given in seconds and sent in milliseconds. The UInt16 cast wraps anything
            // above 65 seconds, so 66 s gives 464 ms.
            outputConfig.outputEvent[0].high = (UInt16)(TiempoON * 1000);
            outputConfig.outputEvent[0].low = (UInt16)(TiempoOFF * 1000);
            // NumCiclos is cast to UInt16, so values above 65535 wrap.
            outputConfig.outputEvent[0].count = (UInt16)NumCiclos;
            outputConfig.outputEvent[0].priority = 1;

            // The edited structure is marshalled back into the same buffer the read filled.
            System.Runtime.InteropServices.Marshal.StructureToPtr(outputConfig, pWN, true);

            errorresult = BSSDK.BS_WriteOutputConfig(IdConexion, pWN);
            if (errorresult != 0)
            {
                Notificar(String.Format("Error {1} configurando el rele del dispositivo {0} para acabar su configuracion", Identificador, errorresult));
                System.Runtime.InteropServices.Marshal.FreeHGlobal(pWN);
                return false;
            }
            System.Runtime.InteropServices.Marshal.FreeHGlobal(pWN);
            return true;
        }
    }
}
