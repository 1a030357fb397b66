/*
 * Manages one card reader through a native SDK. It connects to the reader, sets its clock,
 * configures its relay, keeps its user list in step with the database and copies its event log
 * into the database. The state object held in Estado drives the work: OnMetodoPeriodico and
 * ActualizarEstado pass control to it, and the other public methods perform the device and
 * database steps. InicializarLibreria must run once before any instance uses the shared static SDK
 * context. User sync runs in four steps: LeerUsuariosDispositivo, then LeerUsuariosBaseDatos, then
 * ProcesarUsuarios, which marks each device user with an action, then
 * ActualizarUsuariosDispositivo, which applies those actions. Events are read in batches starting
 * from a saved event ID, and each new ID is committed together with its batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BD;
using System.Windows;
using System.Linq.Expressions;

using Servicio_IntegracionBravero.Dispositivos.XPass2.SDK;
using System.Runtime.InteropServices;
using Servicio_IntegracionBravero.Dispositivos.XPass2.Estados;
using PAComun.ConfiguracionRecursosXML;
using System.Data.SqlTypes;
using PAComun;


namespace Servicio_IntegracionBravero.Dispositivos.XPass2
{
    using Suprema;
    using global::Servicio_IntegracionBravero.Dispositivos.XPass2.Estados;
    public class Dispositivo
    {
        /// <summary>
        /// Selects how users are read from the database. CardAndKeyPad requires a SUP_Personas row
        /// for each person and lets that row switch the user to card plus PIN. CardOnly adds users
        /// without that check.
        /// </summary>
        public enum TipoDispositivo
        {
            CardOnly = 0,
            CardAndKeyPad = 1
        }

        private SupremaAPI.OnDeviceFound cbOnDeviceFound = null;
        private SupremaAPI.OnDeviceAccepted cbOnDeviceAccepted = null;
        private SupremaAPI.OnDeviceConnected cbOnDeviceConnected = null;
        private SupremaAPI.OnDeviceDisconnected cbOnDeviceDisconnected = null;
        private SupremaAPI.OnLogReceived cbOnLogReceived = null;
        private SupremaAPI.PreferMethod cbPreferMethod = null;
        private SupremaAPI.GetRootCaFilePath cbGetRootCaFilePath = null;
        private SupremaAPI.GetServerCaFilePath cbGetServerCaFilePath = null;
        private SupremaAPI.GetServerPrivateKeyFilePath cbGetServerPrivateKeyFilePath = null;
        private SupremaAPI.GetPassword cbGetPassword = null;
        private SupremaAPI.OnErrorOccured cbOnErrorOccured = null;
        private SupremaAPI.OnSendRootCA cbOnSendRootCA = null;
        private SupremaAPI.CBDebugExPrint cbDebugExPrint;
        private SupremaAPI.OnReadyToScan cbCardOnReadyToScan = null;

        /// <summary>
        /// Working copy of the users on the reader, each with an Accion. LeerUsuariosDispositivo
        /// fills it, Procesar marks and extends it, ActualizarUsuariosDispositivo applies and
        /// prunes it, and DescargarEventos looks up event users in it.
        /// </summary>
        protected List<Usuario> _UsuariosDispositivo;
        /// <summary>
        /// Users the reader should hold, built by LeerUsuariosBaseDatos. ProcesarUsuarios walks it,
        /// so it must not be null by then.
        /// </summary>
        protected List<Usuario> _UsuariosBaseDatos;

        protected Estados.EstadoDispositivo _Estado = null;
        /// <summary>
        /// One SDK context shared by every instance. InicializarLibreria sets it, and every SDK
        /// call in this class passes it.
        /// </summary>
        private static IntPtr sdkContext = IntPtr.Zero;

        private IntPtr ptrServerRootCrt = IntPtr.Zero;
        private IntPtr ptrServerCrt = IntPtr.Zero;
        private IntPtr ptrServerPem = IntPtr.Zero;
        private IntPtr ptrServerPasswd = IntPtr.Zero;

        public int IdRecurso
        {
            get; set;
        }

        public int Identificador
        {
            get; set;
        }

        public string DireccionIP
        {
            get; set;
        }

        public int PuertoTCP
        {
            get; set;
        }

        public string Gateway
        {
            get; set;
        }

        public string MascaraRed
        {
            get; set;
        }

        /// <summary>
        /// Chooses the first state in Iniciar and ActivarModoError. ConfigurarDispositivo clears it
        /// only after a full setup succeeds.
        /// </summary>
        public bool PendienteConfigurar
        {
            get;set;
        }

        public UInt32 GetDireccionIP()
        {
            UInt32 iIp = 0;
            string[] octetos = DireccionIP.Split('.');
            if (octetos.Count() == 4)
            {
                iIp = UInt32.Parse(octetos[0]);
                iIp |= UInt32.Parse(octetos[1]) << 8;
                iIp |= UInt32.Parse(octetos[2]) << 16;
                iIp |= UInt32.Parse(octetos[3]) << 24;
            }
            return iIp;
        }

        public int NumCiclos { get; set; } 
        public int TiempoON { get; set; }
        public int TiempoOFF { get; set; }
        /// <summary>
        /// A value of -1 means there is no open connection. Conectar sets it and Desconectar resets
        /// it.
        /// </summary>
        public int IdConexion { get; set; } = -1;
        public TipoDispositivo Tipo { get; set; }
        public EstadoDispositivo Estado
        {
            get
            {
                return _Estado;
            }
            // Deactivates the outgoing state before storing and activating the new one, so only
            // one state is active at a time. Assigning null just deactivates the current state,
            // and assigning the same instance again runs Desactivar and then Activar on it.
            set
            {
                if( _Estado != null)
                {
                    _Estado.Desactivar();                    
                }
                _Estado = value;
                if( value != null )
                {
                    _Estado.Activar();
                }
            }
        }
        
        public NotificadorUI Notificador { get; set; }
        public bool Accesos { get; set; }
        public int NextEventoDescargar { get; set; }

        /// <summary>
        /// Both due times start at creation time. EstablecerSiguienteDescarga and
        /// EstablecerSiguienteFechaActualizacion move them forward by the intervals below.
        /// </summary>
        private DateTime _NextFechaDescarga = DateTime.Now;
        private DateTime _NextFechaActualizacion = DateTime.Now;


        /// <summary>
        /// Seconds between downloads (10) and between updates (60). The fields are protected, so
        /// subclasses can set other values.
        /// </summary>
        protected int _NumSegundosDescarga = 10;
        protected int _NumSegundoActualizacion = 60;
        public bool Procesado { get; set; }


        public Dispositivo()
        {
        }

        /// <summary>
        /// A device still pending configuration starts in the ConfigurarDispositivo state, and any
        /// other device in PendienteConexion. The state's Activar runs inside the setter, before
        /// IdConexion is reset to -1.
        /// </summary>
        public virtual void Iniciar()
        {
            if(this.PendienteConfigurar)
            {
                Estado = new ConfigurarDispositivo(this);
            }
            else
            {
                Estado = new PendienteConexion(this);
            }
            IdConexion = -1;
        }

        /// <summary>
        /// Must run before any instance talks to a device, because sdkContext is static and shared.
        /// A failure to allocate or to initialize the context throws.
        /// </summary>
        public static void InicializarLibreria()
        {
            sdkContext = SupremaAPI.BS2_AllocateContext();
            if(sdkContext == IntPtr.Zero)
            {
                throw new Exception("Error al inicializar contexto de dispositivo");
            }
            BS2ErrorCode result = (BS2ErrorCode)SupremaAPI.BS2_Initialize(sdkContext);
            if(!result.HasFlag(BS2ErrorCode.BS_SDK_SUCCESS))
            {
                throw new Exception("Error inicializando dispositivo XPass2");
            }
        }

        
        /// <summary>
        /// Passes the periodic tick to the current state, and does nothing when there is no state.
        /// </summary>
        public virtual void OnMetodoPeriodico()
        {
            if (_Estado != null)
            {
                _Estado.OnMetodoPeriodico();
            }
        }

        /// <summary>
        /// Drops an earlier connection first, then tries a direct IP connection and, if that fails,
        /// a connection by device identifier. In the fallback path the device identifier is stored
        /// as IdConexion.
        /// </summary>
        public virtual bool Conectar()
        {
            // Drops any existing connection before reconnecting. PuertoTCP is cast to ushort, so
            // it must lie in 0 to 65535.
            if (IdConexion != -1)
            {
                SupremaAPI.BS2_DisconnectDevice(sdkContext, (uint)Identificador);
            }
            IntPtr ipDeviceIP = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(DireccionIP);
            uint iDeviceId;
            if( SupremaAPI.BS2_ConnectDeviceViaIP(sdkContext, ipDeviceIP, (ushort)PuertoTCP, out iDeviceId) != (int)BS2ErrorCode.BS_SDK_SUCCESS )
            {
                if( SupremaAPI.BS2_ConnectDevice(sdkContext, (uint)Identificador) != (int)BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    Notificar($"No se puede establecer la conexión con el dispositivo {Identificador}");
                    return false;
                }                    
                iDeviceId = (uint)Identificador;
            }
            // On the direct IP path the ID comes from the SDK. PonerEnHora and Desconectar pass
            // this value as the device ID.
            IdConexion = (int)iDeviceId;
            return true;
        }

        /// <summary>
        /// Does nothing when not connected. Otherwise it drops the connection and marks it closed
        /// with -1.
        /// </summary>
        public virtual void Desconectar()
        {
            if (IdConexion != -1)
            {
                SupremaAPI.BS2_DisconnectDevice(sdkContext, (uint)IdConexion);
                IdConexion = -1;
                Notificar($"Desconexión del dispositivo {Identificador}");
            }
        }

        /// <summary>
        /// Shows a banner, then chooses a state the same way Iniciar does, but leaves IdConexion as
        /// it is.
        /// </summary>
        public virtual void ActivarModoError()
        {
            Notificar("**************************************************");
            Notificar("********* ATENCIÓN SE PASA A MODO ERROR **********");
            Notificar("**************************************************");
            if (PendienteConfigurar)
            {
                Estado = new ConfigurarDispositivo(this);
            }
            else
            {
                Estado = new PendienteConexion(this);
            }
        }

        public DateTime EstablecerSiguienteDescarga()
        {
            _NextFechaDescarga = DateTime.Now.AddSeconds(_NumSegundosDescarga);
            return _NextFechaDescarga;
        }

        public void EstablecerSiguienteFechaActualizacion()
        {
            _NextFechaActualizacion = DateTime.Now.AddSeconds(_NumSegundoActualizacion);
        }

        public DateTime ObtenerSiguienteFechaActualizacion()
        {
            return _NextFechaActualizacion;
        }

        public DateTime ObtenerSiguienteFechaDescarga()
        {
            return _NextFechaDescarga;
        }

        /// <summary>
        /// The state's ActualizarEstado may replace this.Estado. Comparing the references before
        /// and after detects that transition, which is then reported. Estado must not be null here.
        /// </summary>
        public virtual void ActualizarEstado()
        {
            EstadoDispositivo estadoAntiguo = this.Estado;
            this.Estado.ActualizarEstado();
            if(estadoAntiguo != this.Estado)
            {
                NotificarCambioEstado(estadoAntiguo, this.Estado);
            }
        }

        /// <summary>
        /// Drops the text silently when no Notificador is set. Each message carries the reader's
        /// Identificador and DireccionIP.
        /// </summary>
        public void Notificar(string texto)
        {
            if (Notificador == null)
                return;

            Notificador.Enviar(Identificador, DireccionIP, texto);
        }

        public void NotificarCambioEstado(EstadoDispositivo estadoAntiguo, EstadoDispositivo estadoNuevo)
        {
            if (Notificador == null)
                return;

            // Keeps only the text after the last dot, so the default type name of a state such as
            // Servicio_IntegracionBravero.Dispositivos.XPass2.Estados.PendienteConexion is
            // reported as PendienteConexion. Both states must be non-null, because ToString is
            // called on each.
            var partesAntiguo = estadoAntiguo.ToString().Split('.');
            var partesNuevo = estadoNuevo.ToString().Split('.');

            var antiguoEstado = partesAntiguo.Count() == 0 ? estadoAntiguo.ToString() : partesAntiguo[partesAntiguo.Count() - 1];
            var nuevoEstado = partesNuevo.Count() == 0 ? estadoNuevo.ToString() : partesNuevo[partesNuevo.Count() - 1];

            Notificar("Se pasa de " + antiguoEstado + " a " + nuevoEstado);
            Notificador.EnviarEstado(Identificador, DireccionIP, nuevoEstado);
        }


        public bool PonerEnHora()
        {
            // The device time is the number of seconds since 1970-01-01, taken from the local
            // clock with no time zone conversion. It is sent to IdConexion, so Conectar must have
            // succeeded first.
            int currentTime = (int)(DateTime.Now - new DateTime(1970, 1, 1)).TotalSeconds;
            BS2ErrorCode result = (BS2ErrorCode)SupremaAPI.BS2_SetDeviceTime(sdkContext, (uint)IdConexion, (uint)currentTime);
            if (result != BS2ErrorCode.BS_SDK_SUCCESS)
            {
                Notificar($"Error {result} estableciendo hora en el dispositivo {Identificador}");
                return false;
            }
            else
            {
                Notificar($"Se ha establecido correctamente la hora en el dispositivo {Identificador}");
                return true;
            }
        }

        /// <summary>
        /// Zeroes the trigger and action payloads of one item. The item's deviceID, delay and type
        /// keep the values read from the device.
        /// </summary>
        private void LimpiarItemsActionTrigger( ref BS2TriggerAction item )
        {
            BS2EventTrigger trigger = new BS2EventTrigger();
            BS2OutputPortAction action = new BS2OutputPortAction();


            Util.ConvertTo<BS2EventTrigger>(ref trigger);
            Util.ConvertTo<BS2OutputPortAction>(ref action);
            Array.Clear(item.trigger.triggerUnion, 0, item.trigger.triggerUnion.Length);
            Array.Clear(item.action.actionUnion, 0, item.action.actionUnion.Length);
        }

        private BS2EventTrigger GenerarEventoDisparador( UInt16 eventType )
        {
            BS2EventTrigger trigger = Util.AllocateStructure<BS2EventTrigger>();
            trigger.code = eventType;

            return trigger;
        }

        /// <summary>
        /// Drives output port 0 with signal ID 1. TiempoON, TiempoOFF and NumCiclos are cast to
        /// ushort, so each must lie in 0 to 65535 to reach the device unchanged.
        /// </summary>
        private BS2OutputPortAction GenerarAccionSalida()
        {
            BS2OutputPortAction action = Util.AllocateStructure<BS2OutputPortAction>();
             action.portIndex = 0;
            action.signal = new BS2Signal()
            {
                signalID = 1,
                offDuration = (ushort)(this.TiempoOFF),
                onDuration = (ushort)(this.TiempoON),
                count = (ushort)(this.NumCiclos)
            };

            return action;
        }

        /// <summary>
        /// Serializes the trigger and the port action to bytes and writes them into the item's
        /// fixed-size unions. Each union is cleared first, so no bytes from an earlier, longer
        /// payload remain. Array.Copy throws if a serialized structure is longer than its union.
        /// </summary>
        private void RegistrarEventoRele( ref BS2TriggerAction item, UInt16 eventType)
        {
            BS2EventTrigger trigger = GenerarEventoDisparador(eventType);
            BS2OutputPortAction action = GenerarAccionSalida();

            byte[] triggerBuffer = Util.ConvertTo<BS2EventTrigger>(ref trigger);
            byte[] actionBuffer = Util.ConvertTo<BS2OutputPortAction>(ref action);

            Array.Clear(item.trigger.triggerUnion, 0, item.trigger.triggerUnion.Length);
            Array.Copy(triggerBuffer, item.trigger.triggerUnion, triggerBuffer.Length);
            Array.Clear(item.action.actionUnion, 0, item.action.actionUnion.Length);
            Array.Copy(actionBuffer, item.action.actionUnion, actionBuffer.Length);
            // The action targets this reader, waits a delay of 1000, and is typed SIGNAL so that
            // the device reads the union as the port action built above.
            item.action.deviceID = (uint)Identificador;
            item.action.delay = 1000;
            item.action.type = (byte)BS2ActionType.SIGNAL;
        }

        /// <summary>
        /// Reads the whole trigger-action table, edits only items 0 and 1, and writes the table
        /// back, so every other item stays as the device had it. With true, item 0 is tied to
        /// AUTH_SUCCESS_CARD and item 1 to AUTH_SUCCESS_CARD_PIN. With false, both payloads are
        /// cleared. Returns true only when the read and the write both return 1.
        /// </summary>
        public bool ConfigurarRele(bool turnOnRele)
        {
            BS2TriggerActionConfig config = Util.AllocateStructure<BS2TriggerActionConfig>();
            if (SupremaAPI.BS2_GetTriggerActionConfig( sdkContext, (uint)Identificador, out config) != 1  )
            {
                return false;
            }
            if (turnOnRele)
            {
                RegistrarEventoRele(ref config.items[0], LogTypeEvent.AUTH_SUCCESS_CARD);
                RegistrarEventoRele(ref config.items[1], LogTypeEvent.AUTH_SUCCESS_CARD_PIN);
            }
            else
            {
                LimpiarItemsActionTrigger(ref config.items[0]);
                LimpiarItemsActionTrigger(ref config.items[1]);
            }
            return SupremaAPI.BS2_SetTriggerActionConfig(sdkContext, (uint)Identificador, ref config) == 1;
        }

        /// <summary>
        /// Runs connect, clock, log clear and relay setup in that order, stopping at the first
        /// failure. PendienteConfigurar is cleared only after all four succeed, so a device that
        /// failed keeps getting the ConfigurarDispositivo state from Iniciar and ActivarModoError.
        /// </summary>
        public virtual bool ConfigurarDispositivo()
        {
            if (!Conectar())
            {
                Notificar($"El dispositivo {Identificador} no ha podido ser " +
                    "configurado correctamente!");
                return false;
            }

            if (!PonerEnHora())
            {
                Notificar($"El dispositivo {Identificador} no ha podido ser " +
                    "configurado correctamente!");
                return false;
            }

            if (!EliminarEventos())
            {
                return false;
            }

            if (!ConfigurarRele(this.Accesos))
            {
                return false;
            }
            this.PendienteConfigurar = false;
            Notificar($"El dispositivo {Identificador} ha sido configurado correctamente");
            return true;
        }

        /// <summary>
        /// Uses two SDK calls. The first returns the list of user IDs and its count, and the second
        /// fills one blob per ID.
        /// </summary>
        public virtual bool LeerUsuariosDispositivo()
        {
            IntPtr ptrUserId = IntPtr.Zero;
            UInt32 iCount;
            if( SupremaAPI.BS2_GetUserList(sdkContext, (uint)Identificador, out ptrUserId, out iCount, null) != 1 )
            {
                return false;
            }
            BS2UserBlob[] userBlobs = new BS2UserBlob[iCount];
            // The list is replaced before the second call. If that call fails, the list stays
            // empty and the method still returns true.
            _UsuariosDispositivo = new List<Usuario>();
            if( SupremaAPI.BS2_GetUserInfos(sdkContext, (uint)Identificador, ptrUserId, iCount, userBlobs) == 1 )
            {
                
                foreach (BS2UserBlob userBlob in userBlobs)
                {
                    // Identificador is parsed from the NUL-padded decimal ID, so a non-numeric ID
                    // on the device makes uint.Parse throw. BitConverter gives upper-case hex, so
                    // a card stored as bytes 00 00 1A 2B 3C reads back as "1A2B3C", the form
                    // Procesar compares with database codes.
                    Usuario usuario = new Usuario()
                    {
                        Identificador = uint.Parse(LeerUserID(userBlob.user.userID)),
                        // The first card as GenerateCardData wrote it: its data in hex, without the leading zero bytes.
                        Tarjeta = userBlob.cardObjs == IntPtr.Zero ? string.Empty : BitConverter.ToString(((BS2CSNCard)Marshal.PtrToStructure(
                            userBlob.cardObjs, typeof(BS2CSNCard))).data.SkipWhile(b => b == 0).ToArray()).Replace("-", "")
                    };
                    _UsuariosDispositivo.Add(usuario);
                }
            }
            Notificar($"Leídos del dispositivo {Identificador}, {iCount} usuarios");
            return true;
        }

        /// <summary>
        /// A missing start date defaults to 2000-01-01 and a missing end date to 2038-01-01.
        /// Tarjeta and Identificador are left for the caller to set.
        /// </summary>
        private Usuario GenerarUsuarioAcceso(BD.ACC_Persona persona)
        {
            
            
            Usuario usuario = new Usuario
            {
                IdBaseDatos = (uint)persona.IDPersona,
                FechaAlta = persona.FechaInicio ?? new DateTime(2000,1,1),
                FechaBaja = persona.FechaFin ?? new DateTime(2038,1,1),
                PIN = persona.PAC_Persona.PIN
            };
            return usuario;
        } 

        /// <summary>
        /// Builds _UsuariosBaseDatos from one of two sources, chosen by Accesos. It returns true in
        /// every case.
        /// </summary>
        public virtual bool LeerUsuariosBaseDatos()
        {
            bool Result = true;

            _UsuariosBaseDatos = new List<Usuario>();
            using (BDDataContext dataContext = new BDDataContext())
            {
                // Access mode reads the people of each profile linked to IdRecurso. A person with
                // several RFID or Mifare resources yields one user per card, and a person reached
                // through two profiles is added once for each profile.
                if (this.Accesos)
                {
                    var perfilesRecurso = dataContext.ACC_Perfil_Recursos.Where(x => x.IDRecurso == this.IdRecurso);
                    foreach (var perfilRecurso in perfilesRecurso)
                    {
                        foreach (BD.ACC_Persona persona in perfilRecurso.ACC_Perfil.ACC_Personas)
                        {
                            //Solo las personas validadas
                            if (persona.Vigente == 0)
                                continue;

                            IEnumerable<BD.REC_Recurso> Recursos = persona.PAC_Persona.REC_Recursos.Where(x => x.IDTipoRecurso == AppBD.TIPO_RECURSO.RFID || x.IDTipoRecurso == AppBD.TIPO_RECURSO.Mifare);
                            Usuario usuario = null;
                            foreach (BD.REC_Recurso recurso in Recursos)
                            {
                                // A new user is built for each card, because device entries are
                                // matched to database users by card code.
                                usuario = GenerarUsuarioAcceso(persona);
                                ConfiguracionRecursoXML Configuracion = (ConfiguracionRecursoXML)recurso.LeerConfiguracion();
                                if (Configuracion is Dispositivo_RFID)
                                {
                                    usuario.Tarjeta = ((Dispositivo_RFID)Configuracion).CodigoRFID;
                                }
                                else if (Configuracion is Dispositivo_MiFare)
                                {
                                    usuario.Tarjeta = ((Dispositivo_MiFare)Configuracion).CodigoRFID;
                                }

                                // On a keypad reader, a person without a SUP_Personas row is
                                // dropped by blanking the card. A row whose mode is TarjetaPIN
                                // makes the user need both card and PIN.
                                if (Tipo == TipoDispositivo.CardAndKeyPad)
                                {
                                    var supPersona = dataContext.SUP_Personas.Where(x => x.IDPersona == usuario.IdBaseDatos).FirstOrDefault();
                                    if (supPersona == null)
                                    {
                                        usuario.Tarjeta = string.Empty;
                                    }
                                    if (supPersona?.ModoIdentificacion == (int)BD.AppBD.SUP_TipoIdentificacion.TarjetaPIN)
                                    {
                                        usuario.ModoIdentificacion = Usuario.ModoAutenticacion.Tarteta_Pin;
                                    }
                                }

                                if (!string.IsNullOrEmpty(usuario.Tarjeta))
                                {
                                    _UsuariosBaseDatos.Add(usuario);
                                }
                            }
                        }
                    }
                    Notificar($"Leídos {_UsuariosBaseDatos.Count()} usuarios de la base de datos");
                }
                else
                {
                    // Attendance mode reads every row of the person-card view, with fixed validity
                    // dates, and takes the PIN from PAC_Personas when a row exists.
                    // IDPersona.Value throws if a view row has no person.
                    BD.VPREA_Persona_Tarjeta[] personas = dataContext.VPREA_Persona_Tarjetas.ToArray();
                    foreach (BD.VPREA_Persona_Tarjeta persona in personas)
                    {
                        Usuario usuario = new Usuario
                        {
                            IdBaseDatos = (uint)persona.IDPersona.Value,
                            FechaAlta = DateTime.Parse("2000.01.01"),
                            FechaBaja = DateTime.Parse("2035.12.31"),
                            Tarjeta = persona.Codigo
                        };
                        BD.PAC_Persona pac = dataContext.PAC_Personas.Where(x => x.ID == persona.IDPersona).FirstOrDefault();
                        if( pac != null )
                        {
                            usuario.PIN = pac.PIN;
                        }
                        // On a keypad reader, only people with a SUP_Personas row are added, and
                        // mode 1 in that row selects card plus PIN.
                        if (Tipo == TipoDispositivo.CardAndKeyPad)
                        {
                            var supPersona = dataContext.SUP_Personas.Where(x => x.IDPersona == usuario.IdBaseDatos).FirstOrDefault();

                            if (supPersona != null && supPersona != null)
                            {
                                if (supPersona?.ModoIdentificacion == 1)
                                {
                                    usuario.ModoIdentificacion = Usuario.ModoAutenticacion.Tarteta_Pin;
                                }
                                _UsuariosBaseDatos.Add(usuario);
                            }
                        }
                        else
                        {
                            _UsuariosBaseDatos.Add(usuario);
                        }
                    }
                }
            }

            return Result;
        }

        /// <summary>
        /// Marks every device user ELIMINAR. Procesar then re-marks those that still match a
        /// database user, so any user left with ELIMINAR is removed by
        /// ActualizarUsuariosDispositivo.
        /// </summary>
        public virtual void IniciarProcesamientoUsuarios()
        {
            if (this._UsuariosDispositivo == null) 
                return;

            foreach (Usuario usuario in this._UsuariosDispositivo)
            {
                usuario.Accion = Usuario.TipoAccion.ELIMINAR;
            }
        }

        /// <summary>
        /// Returns the lowest positive ID not yet taken: after sorting, next steps past each ID
        /// equal to it. IDs 1, 2, 4 move next from 1 to 2 to 3, and 4 is not 3, so the result is 3;
        /// IDs 1, 1, 2 give 3. The list is left sorted, and because Procesar adds users to it,
        /// later calls skip their IDs.
        /// </summary>
        public virtual uint GetNexIdUsuario()
        {
            uint next = 1;
            if (this._UsuariosDispositivo != null)
            {
                // Ordena los usuarios por indentificador
                this._UsuariosDispositivo = this._UsuariosDispositivo.OrderBy(x => x.Identificador).ToList();
                foreach (Usuario usuario in this._UsuariosDispositivo)
                {
                    if (usuario.Identificador == next)
                    {
                        next++;
                    }
                }
            }
            return next;
        }

        /// <summary>
        /// Both lists must be loaded first. A null _UsuariosBaseDatos throws here, and Procesar
        /// adds to _UsuariosDispositivo, which must not be null. Always returns true.
        /// </summary>
        public virtual bool ProcesarUsuarios()
        {
            this.IniciarProcesamientoUsuarios();
            foreach (Usuario usuario in this._UsuariosBaseDatos)
            {
                Procesar(usuario);
            }
            return true;
        }

        public virtual void Procesar(Usuario usuarioDB)
        {
            // Users are matched by exact card string. With no match, the user gets a new ID and
            // INSERTAR. When the entries are equal, the device entry gets NADA and takes the
            // database ID, so downloaded events map to the person. Otherwise the database user
            // replaces the device entry under the same device ID, marked MODIFICAR.
            Usuario usuarioDispositivo = _UsuariosDispositivo?.FirstOrDefault(x => x.Tarjeta == usuarioDB.Tarjeta);
            if (usuarioDispositivo == null)
            {
                usuarioDB.Identificador = GetNexIdUsuario();
                usuarioDB.Accion = Usuario.TipoAccion.INSERTAR;
                this._UsuariosDispositivo.Add(usuarioDB);
            }
            else if (usuarioDispositivo.EsIgual(usuarioDB))
            {
                usuarioDispositivo.Accion = Usuario.TipoAccion.NADA;
                usuarioDispositivo.IdBaseDatos = usuarioDB.IdBaseDatos;
            }
            else
            {
                usuarioDB.Identificador = usuarioDispositivo.Identificador;
                usuarioDB.Accion = Usuario.TipoAccion.MODIFICAR;
                this._UsuariosDispositivo.Remove(usuarioDispositivo);
                this._UsuariosDispositivo.Add(usuarioDB);
            }
        }

        /// <summary>
        /// Builds the header for one user with cardCount cards and no fingerprints or faces. userID
        /// starts as BS2_USER_ID_SIZE zero bytes, which GenerateUserBlobs fills from the front.
        /// </summary>
        private BS2User SetUserInfo(int cardCount)
        {
            BS2User ui = new BS2User()
            {
                userID = new byte[(int)BS2Environment.BS2_USER_ID_SIZE],
                version = (byte)BS2UserFlagVersion.NONE,
                formatVersion = (byte)BS2UserFlagFormat.STANDARD,
                faceChecksum = 0,
                authGroupID = 0,
                numCards = (byte)cardCount,
                numFingers = 0,
                numFaces = 0,
                flag = (byte)BS2UserFlag.NONE
            };
            
            return ui;
        }

        /// <summary>
        /// Maps the user's mode to the device's card authentication mode, and any other mode gives
        /// NONE. startTime and endTime are 0, so FechaAlta and FechaBaja are not sent to the
        /// device.
        /// </summary>
        private BS2UserSetting SetUserSettings(Usuario.ModoAutenticacion authMode)
        {
            byte cardAuthMode = (byte)BS2CardAuthMode.NONE;
            if( authMode == Usuario.ModoAutenticacion.Tarjeta)
                cardAuthMode = (byte)BS2CardAuthMode.CARD_ONLY;
            else if( authMode == Usuario.ModoAutenticacion.Tarteta_Pin)
                cardAuthMode = (byte)BS2CardAuthMode.CARD_AND_PIN;

            BS2UserSetting us = new BS2UserSetting
            {
                startTime = 0,
                endTime = 0,
                cardAuthMode = cardAuthMode
            };

            return us;
        }
        
        /// <summary>
        /// Builds one blob whose ID field holds Identificador as decimal UTF-8 text padded with
        /// NULs, so 42 becomes the bytes for '4' and '2' followed by zeros. LeerUserID and
        /// EliminarUsuarioDispositivo use the same form. RegisterUserToDevice adds the card and PIN
        /// data afterwards.
        /// </summary>
        private BS2UserBlob[] GenerateUserBlobs(Usuario usuario)
        {
            var userBlobs = Util.AllocateStructureArray<BS2UserBlob>(1);
            var userID = Encoding.UTF8.GetBytes(usuario.Identificador.ToString());
            int cardCount = 1;

            userBlobs[0].user = SetUserInfo(cardCount); 
            userBlobs[0].setting = SetUserSettings(usuario.ModoIdentificacion);
            userBlobs[0].cardObjs = IntPtr.Zero;
            userBlobs[0].fingerObjs = IntPtr.Zero;
            userBlobs[0].faceObjs = IntPtr.Zero;
            Array.Copy(userID, userBlobs[0].user.userID, userID.Length);

            return userBlobs;
        }

        /// <summary>
        /// The text of a NUL-padded user ID field, as GenerateUserBlobs writes it: the decimal Identificador.
        /// </summary>
        private static string LeerUserID(byte[] userID)
        {
            // An all-NUL field gives an empty string, which the callers' uint.Parse rejects.
            return Encoding.UTF8.GetString(userID).TrimEnd('\0');
        }

        /// <summary>
        /// Frees the unmanaged blocks a blob points to once enrollment is done. Marshal.FreeHGlobal
        /// ignores IntPtr.Zero, so pointers that were never set are allowed.
        /// </summary>
        private void ReleasePointersUserBlob(BS2UserBlob userBlob)
        {
            Marshal.FreeHGlobal(userBlob.cardObjs);
            Marshal.FreeHGlobal(userBlob.fingerObjs);
            Marshal.FreeHGlobal(userBlob.faceObjs);
        }

        /// <summary>
        /// Turns a hex string into bytes, right-aligned in a zeroed buffer of BS2_CARD_DATA_SIZE
        /// bytes. Where keeps one character per pair, and Select's own index i reads the pair at
        /// position 2i, so "1A2B3C" becomes 1A 2B 3C after leading zeros. An odd length, a non-hex
        /// digit, or a code longer than the buffer throws.
        /// </summary>
        private byte[] GenerateCardData(string cardCode)
        {
            byte[] cardData = cardCode.Where((x, i) => i % 2 == 0)
                                            .Select((x, i) => Convert.ToByte(cardCode.Substring(i * 2, 2), 16))
                                            .ToArray();

            byte[] byData = new byte[(int)BS2Environment.BS2_CARD_DATA_SIZE];
            int srcOffset = byData.Length - cardData.Length;

            Buffer.BlockCopy(cardData, 0, byData, srcOffset, cardData.Length);

            return byData;
        }

        /// <summary>
        /// Wraps the card data as a MIFARE CSN card and serializes it into cardUnion.
        /// </summary>
        private BS2Card GenerateCard(string cardCode)
        {
            BS2CSNCard csnCard;
            csnCard = new BS2CSNCard();
            csnCard.data = GenerateCardData(cardCode);
            csnCard.size = (byte)BS2Environment.BS2_CARD_DATA_SIZE;
            csnCard.type = (byte)BS2CSNCardType.MIFARE;

            BS2Card card = new BS2Card
            {
                isSmartCard = (byte)BS2CardTypeOption.SUPPORT_TYPE_CSN_CARD,
                cardUnion = Util.ConvertTo<BS2CSNCard>(ref csnCard)
            };

            return card;
        }

        /// <summary>
        /// Writes each card's serialized bytes into one contiguous unmanaged block,
        /// SizeOf(BS2CSNCard) bytes per card, and returns its start. The caller owns the block and
        /// frees it through ReleasePointersUserBlob.
        /// </summary>
        private IntPtr RegisterCardsByCode(uint deviceId, List<string> cardCodes)
        {
            int size = System.Runtime.InteropServices.Marshal.SizeOf(typeof(BS2CSNCard));

            IntPtr destIndex = Marshal.AllocHGlobal(size * cardCodes.Count);
            IntPtr cards_obj = destIndex;

            foreach (string code in cardCodes)
            {
                Marshal.Copy(GenerateCard(code).cardUnion, 0, destIndex, size);
                destIndex += size;
            }
            return cards_obj;
        }

        /// <summary>
        /// The SDK turns the plain PIN into a digest of BS2_PIN_DIGEST_SIZE bytes. The caller owns
        /// the returned digest, and IntPtr.Zero means the SDK call failed.
        /// </summary>
        private IntPtr RegisterPIN(uint deviceId, string pin)
        {
            IntPtr hostPin = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(pin);
            IntPtr digest = Marshal.AllocHGlobal((int)BS2Environment.BS2_PIN_DIGEST_SIZE);
            int result = SupremaAPI.BS2_MakePinCode(sdkContext, hostPin, digest);
            // The plain-text copy of the PIN is freed as soon as the digest is made.
            Marshal.FreeHGlobal(hostPin);
            if( result != (int)BS2ErrorCode.BS_SDK_SUCCESS )
            {
                return IntPtr.Zero;
            }
            return digest;
        }

        private BS2ErrorCode EnrollUserOnDevice(uint deviceId, BS2UserBlob[] userBlobs)
        {
            return (BS2ErrorCode)SupremaAPI.BS2_EnrollUser(sdkContext, deviceId, userBlobs, 1, 1);
        }

        /// <summary>
        /// Builds the blob, attaches the card block, copies the PIN digest into the blob's own pin
        /// array, enrolls the user, then frees the card block. If making the PIN digest fails, the
        /// user is still enrolled, without a PIN. The same path serves both new and changed users.
        /// </summary>
        public BS2ErrorCode RegisterUserToDevice(uint deviceID, Usuario usuario)
        {
            List<string> cards = new List<string>() { usuario.Tarjeta};
            string pin = usuario.PIN;


            BS2UserBlob[] userBlobs = GenerateUserBlobs(usuario);

            if (cards != null) {
                userBlobs[0].cardObjs = RegisterCardsByCode(deviceID, cards);
            }

            if (!string.IsNullOrEmpty(pin))
            {
                IntPtr digest = RegisterPIN(deviceID, pin);
                if( digest != IntPtr.Zero )
                {
                    Marshal.Copy(digest, userBlobs[0].pin, 0, (int)BS2Environment.BS2_PIN_DIGEST_SIZE);
                    Marshal.FreeHGlobal(digest);
                }
                
            }

            BS2ErrorCode result = EnrollUserOnDevice(deviceID, userBlobs);

            ReleasePointersUserBlob(userBlobs[0]);
            return result;
        }

        /// <summary>
        /// insertar only chooses the wording of the messages. Inserting and modifying both enroll
        /// through RegisterUserToDevice, addressed by Identificador.
        /// </summary>
        public virtual bool InsertarUsuarioDispositivo(Usuario usuario, bool insertar)
        {
            BS2ErrorCode Result = RegisterUserToDevice((uint)this.Identificador, usuario);
            if (Result == BS2ErrorCode.BS_SDK_SUCCESS)
            {
                if (insertar)
                {
                    Notificar($"Alta en lector {this.Identificador} del usuario con " +
                        "tarjeta " + usuario.Tarjeta);
                }
                else
                {
                    Notificar($"Modificación en lector {this.Identificador} del usuario " +
                        "con tarjeta " + usuario.Tarjeta);
                }
            }
            else
            {
                if (insertar)
                {
                    Notificar($"Error {Result} en el alta en lector {this.Identificador} del " +
                        "usuario con tarjeta " + usuario.Tarjeta);
                }
                else
                {
                    Notificar($"Error {Result} en la modificación en lector {this.Identificador} " +
                        "del usuario con tarjeta " + usuario.Tarjeta);
                }
            }           
            return Result == BS2ErrorCode.BS_SDK_SUCCESS;
        }

        public virtual bool ModificarUsuarioDispositivo(Usuario usuario)
        {
            return InsertarUsuarioDispositivo(usuario, false);
        }

        /// <summary>
        /// Applies each marked action and ANDs the results, so one failure makes the whole pass
        /// false while the remaining users are still processed. Inserted and modified users go back
        /// to NADA whatever the result. ELIMINAR entries are removed from the list afterwards, also
        /// whatever the result. A null list returns true.
        /// </summary>
        public virtual bool ActualizarUsuariosDispositivo()
        {
            bool Result = true;
            if (this._UsuariosDispositivo != null)
            {
                foreach (Usuario usuario in this._UsuariosDispositivo)
                {
                    if (usuario.Accion == Usuario.TipoAccion.INSERTAR)
                    {
                        Result &= InsertarUsuarioDispositivo(usuario, true);
                        usuario.Accion = Usuario.TipoAccion.NADA;
                    }
                    else if (usuario.Accion == Usuario.TipoAccion.MODIFICAR)
                    {
                        Result &= ModificarUsuarioDispositivo(usuario);
                        usuario.Accion = Usuario.TipoAccion.NADA;
                    }
                    else if (usuario.Accion == Usuario.TipoAccion.ELIMINAR)
                    {
                        Result &= EliminarUsuarioDispositivo(usuario);
                    }
                }
                this._UsuariosDispositivo.RemoveAll(x => x.Accion == Usuario.TipoAccion.ELIMINAR);
            }
            return Result;
        }

        /// <summary>
        /// Rebuilds the NUL-padded ID field that GenerateUserBlobs writes, copies it to unmanaged
        /// memory, and asks the device to remove that one user. The message is sent whether or not
        /// the removal worked, and the result is true only when the SDK returns 1.
        /// </summary>
        public virtual bool EliminarUsuarioDispositivo(Usuario usuario)
        {
            byte[] cid = new byte[(int)BS2Environment.BS2_USER_ID_SIZE];

            byte[] sourceBuffer = Encoding.UTF8.GetBytes(usuario.Identificador.ToString());

            IntPtr userPtr = System.Runtime.InteropServices.Marshal.AllocHGlobal((int)BS2Environment.BS2_USER_ID_SIZE);

            Array.Clear(cid, 0, (int)BS2Environment.BS2_USER_ID_SIZE);
            Array.Copy(sourceBuffer, 0, cid, 0, sourceBuffer.Length);
            System.Runtime.InteropServices.Marshal.Copy(cid, 0, userPtr, (int)BS2Environment.BS2_USER_ID_SIZE);

            int Result = SupremaAPI.BS2_RemoveUser(sdkContext, (uint)this.Identificador, userPtr, 1);
            Notificar("Elimina del lector al usuario con tarjeta "+usuario.Tarjeta);

            System.Runtime.InteropServices.Marshal.FreeHGlobal(userPtr);

            return Result == 1;
        }

        /// <summary>
        /// Needs no setup here and always returns true.
        /// </summary>
        public virtual bool IniciarDescargaEventos()
        {            
            return true;
        }

        /// <summary>
        /// Reads one batch of at most 8192 events starting from NextEventoDescargar, turns access
        /// events of known users into Evento objects, and saves them. continuar becomes false only
        /// when the device returns no events. _UsuariosDispositivo must be loaded, because user IDs
        /// are looked up in it.
        /// </summary>
        public virtual bool DescargarEventos(out bool continuar)
        {
            bool Result = true;

            int limit = 8192;
            int eventSize = Marshal.SizeOf(typeof(BS2Event));
            int pollingID = this.NextEventoDescargar;
            // The SDK call hands back its own buffer of events, which BS2_ReleaseObject frees.
            IntPtr recvEvents = IntPtr.Zero;
            List<Evento> eventos = new List<Evento>();
        
            continuar = true;

            BS2ErrorCode result = (BS2ErrorCode)SupremaAPI.BS2_GetFilteredLogSinceEventId(sdkContext, (uint)Identificador, IntPtr.Zero, 0,
                        (uint)BS2LogFilter.ALL_LOGS, (uint)BS2EventFilter.ALL_EVENTS, 0, (uint)pollingID, (uint)limit, out recvEvents, out uint resultCount);

            
            if (result == BS2ErrorCode.BS_SDK_SUCCESS)
            {   
                if (resultCount == 0)
                {
                    Notificar($"No quedan eventos que descargar en el dispositivo {Identificador}");                        
                    continuar = false;
                }
                else
                {
                    this.Notificar($"Descargados {resultCount} eventos del dispositivo {Identificador}");
                    for (int i = 0; i < resultCount; i++)
                    {
                        Evento evento = new Evento();
                        // Events sit back to back in the buffer, so event i starts at offset i
                        // times SizeOf(BS2Event). pollingID ends as the ID of the last event in
                        // the batch, which becomes the next starting point.
                        BS2Event eventInfo = (BS2Event)Marshal.PtrToStructure(IntPtr.Add(recvEvents, i * Marshal.SizeOf(typeof(BS2Event))), typeof(BS2Event));
                        pollingID = (int)eventInfo.id;                            
                        // Only events of users found in _UsuariosDispositivo set Guardar. Codes
                        // that are neither granted nor denied leave the event as it was
                        // constructed.
                        if (LogTypeEvent.EsAccesoPermitio(eventInfo.code))
                        {
                            // Decoded the same way as in LeerUsuariosDispositivo, as decimal text.
                            uint userId = uint.Parse(LeerUserID(eventInfo.userID));
                            Usuario usuario = _UsuariosDispositivo.FirstOrDefault(x => x.Identificador == userId );
                            if (usuario != null)
                            {
                                evento.IdUsuario = usuario.IdBaseDatos;
                                evento.Tarjeta = usuario.Tarjeta;
                                evento.AccesoPermitido = true;
                                evento.SetFechaFromInt((int)eventInfo.dateTime);
                                evento.Guardar = true;
                            }
                        }
                        else if (LogTypeEvent.EsAccesoNoPermitido(eventInfo.code))
                        {
                            // The ID is compared as text: a denied pass may carry no user.
                            Usuario usuario = _UsuariosDispositivo.FirstOrDefault(x => x.Identificador.ToString() == LeerUserID(eventInfo.userID));
                            if  (usuario != null)
                            {
                                evento.IdUsuario = usuario.IdBaseDatos;
                                evento.Tarjeta = usuario.Tarjeta;
                                evento.AccesoPermitido = false;
                                evento.SetFechaFromInt((int)eventInfo.dateTime);
                                evento.Guardar = true;
                            }
                            else
                            {
                                evento.IdUsuario = null;
                                evento.Tarjeta = null;
                                evento.AccesoPermitido = false;
                                evento.SetFechaFromInt((int)eventInfo.dateTime);
                                evento.Guardar = false;
                            }                            
                        }
                        if( evento.Guardar )
                        {
                            eventos.Add(evento);
                        }
                    }
                    // The saved events and the new starting ID go to the database in one call.
                    if( !GuardarListaEventos(eventos, pollingID) )
                    {
                        this.Notificar($"Error guardando los eventos descargados del dispositivo {this.Identificador}");
                        Result = false;
                    }
                }            
            }
            else
            {
                this.Notificar($"Error {result} descargando eventos del dispositivo {this.Identificador}");
                Result = false;
            }

            // Runs on every path, so the SDK's buffer is released whether or not the call
            // succeeded.
            SupremaAPI.BS2_ReleaseObject(recvEvents);

            return Result;
        }

        /// <summary>
        /// Queues every event, writes the new starting ID into the resource's RFIDXpass2
        /// configuration, and commits both in one SubmitChanges.
        /// </summary>
        public virtual bool GuardarListaEventos(List<Evento> eventos, int nextEventoDescargar)
        {
            using (BDDataContext bd = new BDDataContext())
            {               
                foreach (Evento evento in eventos)
                {
                    GuardarEventoBaseDatos(bd, evento);                
                }
                var recurso = bd.REC_Recursos.FirstOrDefault(x => x.ID == this.IdRecurso);
                // Without the resource, nothing is committed and the starting ID does not move,
                // yet the method returns true.
                if( recurso == null)
                {
                    return true;
                }
                // The cast throws InvalidCastException if the resource holds another configuration
                // type.
                var configRecurso = (RFIDXpass2)recurso.LeerConfiguracion();
                configRecurso.NextEventoDescargar = nextEventoDescargar;
                recurso.EscribirConfiguracion(configRecurso);

                try
                {
                    bd.SubmitChanges();
                }
                catch(Exception)
                {
                    return false;
                }
                // The in-memory starting ID moves only after a successful commit. A failed save
                // makes the next download start from the old ID and read the same events again.
                this.NextEventoDescargar = nextEventoDescargar;
                return true;
            }
        }

        /// <summary>
        /// Queues one row without committing it. With Accesos set, it queues an ACC_Accesos row for
        /// both granted and denied passes. Otherwise it queues a PREA_Fichajes attendance row, but
        /// only when the event has a person. It returns true in every case, including when the
        /// resource is missing and nothing is queued.
        /// </summary>
        public bool GuardarEventoBaseDatos(BDDataContext dataContext, Evento evento)
        {
            REC_Recurso recurso = dataContext.REC_Recursos.FirstOrDefault(x => x.ID == this.IdRecurso);
            if( recurso == null )
            {
                return true;
            }
            if ( Accesos )
            {
                BD.ACC_Acceso acceso = new BD.ACC_Acceso();

                acceso.IDPersona = ( evento.IdUsuario == null ? null : (int?)evento.IdUsuario.Value );                
                acceso.Fecha = evento.Fecha;
                acceso.IDRecurso = this.IdRecurso;
                acceso.IDTipoIdentificacion = (byte)AppBD.ACC_TipoIdentificacion.RFID;
                acceso.Permitido = evento.AccesoPermitido;
                acceso.Codigo = evento.Tarjeta;
                // A pass without a person gets the Desconocido variant of its state. Events coming
                // from DescargarEventos always carry a person, because only known users are saved
                // there.
                if (acceso.Permitido)
                {
                    acceso.IDTipoEstado = acceso.IDPersona == null ? (byte)AppBD.ACC_TipoEstado.PermitidoDesconocido : (byte)AppBD.ACC_TipoEstado.Permitido;
                }
                else
                {
                    acceso.IDTipoEstado = acceso.IDPersona == null ? (byte)AppBD.ACC_TipoEstado.DenegadoDesconocido : (byte)AppBD.ACC_TipoEstado.Denegado;
                }
                dataContext.ACC_Accesos.InsertOnSubmit( acceso );
            }
            else
            {
                if (evento.IdUsuario != null)
                {
                    BD.PREA_Fichaje fichaje = new BD.PREA_Fichaje();
                    // The attendance incidence type comes from the reader's resource
                    // configuration.
                    RFIDXpass2 configuracion = (RFIDXpass2)recurso.LeerConfiguracion();
                    fichaje.IDTrabajador = (int)evento.IdUsuario.Value;
                    fichaje.Fecha = evento.Fecha;
                    fichaje.IDRecursoLector = this.IdRecurso;
                    fichaje.IDTipoIdentificacion = (byte)AppBD.ACC_TipoIdentificacion.RFID;
                    fichaje.IDTipoIncidencia = configuracion.IdTipoIncidenciaPresencia;
                    fichaje.IDTrabajadorSupervisor = null;
                    fichaje.EsFichajeManual = false;
                    dataContext.PREA_Fichajes.InsertOnSubmit( fichaje );
                }
            }
            return true;
        }


        /// <summary>
        /// Empties the device log. A failure is reported and the method returns false.
        /// </summary>
        private bool EliminarEventos()
        {
            int Result = SupremaAPI.BS2_ClearLog(sdkContext, (uint)Identificador);
            if (Result != (int)BS2ErrorCode.BS_SDK_SUCCESS)
            {
                Notificar("Error eliminado registro de eventos en dispositivo " +
                    $"{Identificador}");
            }
            return Result == (int)BS2ErrorCode.BS_SDK_SUCCESS;
        }
    }
}
