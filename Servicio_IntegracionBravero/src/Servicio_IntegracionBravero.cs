/*
 * Keeps several families of access and time-clock devices in step with resource records in the
 * database. The families are UDP-managed kDispositivo units keyed by MAC, devices behind a
 * VServidor and a ZKServidor, SprDispositivo and XPass2 card readers, and NX0381 touch screens.
 * OnIniciar builds each family from the records of its resource type and starts it. After that,
 * OnProcesarEvento gives every family its periodic call on each PGEvento_Timer1s event, and every
 * NumSegundosComprobarDispositivos events it rereads the database to add, rebuild or drop devices.
 * OnFinalizar closes the shared UDP socket and disconnects every family.
 */
using System.Linq;
using PAComun;

namespace Servicio_IntegracionBravero
{
    public class Servicio_IntegracionBravero : PGNucleo.PGServicio
    {
        /// <summary>
        /// Filled by InicializarSprDispositivos. OnComprobarSprDispositivos replaces the whole list
        /// with the devices still found in the database, so any reference kept to an older list
        /// goes stale after each check.
        /// </summary>
        System.Collections.Generic.List<SprDispositivo> _SprDispositivos;
        /// <summary>
        /// Filled by InicializarDispositivosXPass2. OnComprobarDispositivosXPass2 replaces the
        /// whole list after each check, exactly as happens for _SprDispositivos.
        /// </summary>
        System.Collections.Generic.List<Dispositivos.XPass2.Dispositivo> _DispositivosXPass2;
        /// <summary>
        /// Keyed by the MAC in the form NormalizarDireccionMAC gives: separators removed and upper
        /// case. This is the same form ObtenerDireccionMAC builds from a UDP reply, so a reply
        /// finds its device by a plain key lookup. Two records with the same MAC leave only the one
        /// stored last.
        /// </summary>
        System.Collections.Generic.Dictionary<string, kDispositivo> _kDispositivos;
        /// <summary>
        /// Stays null until ActualizarListaNX0381 first runs at the very end of OnIniciar.
        /// OnProcesarEvento uses null here as the sign that start-up has not finished.
        /// </summary>
        private System.Collections.Generic.List<PantallaTactil> _ListaNX0381;
        /// <summary>
        /// Left null when the VServidor constructor throws in InicializarVDispositivos. The
        /// periodic call, Set and Finalizar are each guarded by a null check.
        /// </summary>
        LectorHuellaVirdiLib.VServidor _vServidor;
        /// <summary>
        /// Left null when the ZKServidor constructor throws. OnComprobarZKDispositivos, the
        /// periodic call and Finalizar all check it for null first.
        /// </summary>
        LectorHuellaZKTecoLib.ZKServidor _zkServidor;
        /// <summary>
        /// Bound by IniciarServicioLocalizacion. It is read in OnLlamadaPeriodicaKDispositivos and
        /// written through EnviarUDP, and closed and nulled by OnFinalizar.
        /// </summary>
        System.Net.Sockets.Socket _SocketUDP;
        /// <summary>
        /// Set to 2001 in OnIniciar. The socket binds to this port on every local interface to
        /// receive replies.
        /// </summary>
        int _PuertoUDPRecep;
        /// <summary>
        /// Set to 2000 in OnIniciar. EnviarUDP sends every message to this port at the configured
        /// broadcast address.
        /// </summary>
        int _PuertoUDPEmision;
        /// <summary>
        /// The database check interval, counted in timer events and read once in OnIniciar. A later
        /// change in configuration is not seen until the service starts again.
        /// </summary>
        int _SegundosComprobarDispositivos;
        /// <summary>
        /// Shared with kDispositivo and PantallaTactil through their static Notificador properties
        /// set in OnIniciar.
        /// </summary>
        kNotificadorInterfaz _kNotificador;
        SprNotificadorInterfaz _SprNotificador;
        Dispositivos.XPass2.NotificadorUI _NotificadorXPass2;
        public override int IDServicio
        {
            get
            {
                // Fixed identifier this service reports to the PGNucleo framework.
                return 10;
            }
        }
        public override string Nombre
        {
            get
            {
                return global::Servicio_IntegracionBravero.Properties.Resources.Servicio_IntegracionBravero_ServicioDeLectorDeHuellaFENBENIA;
            }
        }
        public override string Descripcion
        {
            get
            {
                return global::Servicio_IntegracionBravero.Properties.Resources.Servicio_IntegracionBravero_ServicioQueSincronizaQualetoConLectroDeHuellaI_Etc;
            }
        }
        public override System.Drawing.Image Imagen
        {
            get
            {
                return PAComun.Properties.Resources.Servicio_Bravero;
            }
        }
        public override System.Collections.Generic.List<System.Type> ClasesEventoRecepcion
        {
            get
            {
                // Only the timer event is subscribed, and OnProcesarEvento ignores any other event
                // type it is given.
                return new System.Collections.Generic.List<System.Type>() { typeof(Eventos.PGEvento_Timer1s) };
            }
        }
        public override bool RequiereLicencia { get { return true; } }
        protected override System.Type ClaseVentana
        {
            get
            {
                // Ventana is cast to this type with 'as' throughout the file, so a window of
                // another type leaves every notifier's Ventana null.
                return typeof(FServicioBravero);
            }
        }
        /// <summary>
        /// Builds a kDispositivo from a resource record, or returns null when the record has no
        /// configuration, no IP or no MAC, so every caller checks for null. The three timing values
        /// come from the service configuration, not from the record. The starting state depends on
        /// ConfiguradoCOM: an unconfigured device starts in EstadoSinConfigurarCOM, the only state
        /// ProcesarMensajeUDP acts on, and a configured one starts in EstadoSinConectar.
        /// </summary>
        private kDispositivo Trasformar(BD.REC_Recurso dispositivoBD)
        {
            kDispositivo dispositivo = new kDispositivo();
            // The direct cast throws if the record holds another configuration type; only a null
            // configuration becomes a null result.
            PAComun.ConfiguracionRecursosXML.DispositivoBravero config = (PAComun.ConfiguracionRecursosXML.DispositivoBravero)dispositivoBD.LeerConfiguracion();
            if (config == null)
            {
                return null;
            }
            dispositivo.Identificador = dispositivoBD.ID;
            if (config.DireccionIP == null)
            {
                return null;
            }
            dispositivo.DireccionIP = config.DireccionIP;
            if (config.DireccionMAC == null)
            {
                return null;
            }
            // Stored normalized so it matches the dictionary key and the MAC read from UDP
            // replies. For example, "0a:0b:0c:0d:0e:0f" becomes "0A0B0C0D0E0F".
            dispositivo.DireccionMAC = NormalizarDireccionMAC(config.DireccionMAC);
            dispositivo.NumSegundosSinActualizar = MiConfiguracion.NumSegundosSinActualizar;
            dispositivo.NumSegundosSinDescargar = MiConfiguracion.NumSegundosSinDescargar;
            dispositivo.NumHorasSinPuestaHora = MiConfiguracion.NumHorasSinPuestaHora;
            // Marked as processed so that a device created during OnComprobarKDispositivos
            // survives that same check's sweep.
            dispositivo.Procesado = true;
            dispositivo.Configurado = config.Configurado;
            dispositivo.ModoFuncionamiento = (int)config.TipoDispositivo;
            dispositivo.NumSegundosAperturaRele = config.NumSegundosAperturaRele;
            if (!config.ConfiguradoCOM)
            {
                dispositivo.Estado = new EstadoSinConfigurarCOM(dispositivo);
            }
            else
            {
                dispositivo.Estado = new EstadoSinConectar(dispositivo);
            }
            return dispositivo;
        }
        /// <summary>
        /// Creates the VServidor, wires its notifier to the window, registers the devices from the
        /// database and only then calls Iniciar. If construction throws, the error and its message
        /// go to the kDispositivo notifier and _vServidor stays null.
        /// </summary>
        private void InicializarVDispositivos()
        {
            try
            {
                _vServidor = new LectorHuellaVirdiLib.VServidor();
            }
            catch (System.Exception e)
            {
                _kNotificador.Evento("", "", "Error creando el servidor encargado de comunicar con los VLectores de huella");
                _kNotificador.Evento("", "", e.Message);
                return;
            }

            VNotificadorInterfaz notificadorInterfaz = new VNotificadorInterfaz();
            _vServidor.vNotificadorInterfaz = notificadorInterfaz;
            notificadorInterfaz.Ventana = Ventana as FServicioBravero;

            // Devices are registered before Iniciar, so the server starts with the full list it
            // was given.
            OnComprobarVDispositivos();

            _vServidor.Iniciar();
        }
        /// <summary>
        /// Same sequence as InicializarVDispositivos, for the ZKServidor: create the server, set
        /// the notifier, add and connect the devices, then call Iniciar.
        /// </summary>
        private void InicializarZKDispositivos()
        {
            try
            {
                _zkServidor = new LectorHuellaZKTecoLib.ZKServidor();
            }
            catch (System.Exception e)
            {
                _kNotificador.Evento("", "", "Error creando el servidor encargado de comunicar con los ZKLectores de huella");
                _kNotificador.Evento("", "", e.Message);
                return;
            }

            // This runs only when the constructor above succeeded.
            ZKTeco.ZKNotificadorInterfaz notificadorInterfaz = new ZKTeco.ZKNotificadorInterfaz();
            _zkServidor.NotificadorInterfaz = notificadorInterfaz;
            notificadorInterfaz.Ventana = Ventana as FServicioBravero;

            // _zkServidor is non-null at this point, so every ZK record is added and connected
            // before the server starts.
            OnComprobarZKDispositivos();

            _zkServidor.Iniciar();
        }
        /// <summary>
        /// Reconciles the screen list with resource records of type -67 using mark and sweep. Every
        /// screen is first unmarked, each record either marks its existing screen or adds and
        /// starts a new one, and screens left unmarked are disconnected and removed. The first call
        /// creates the list, which is what lets OnProcesarEvento start running.
        /// </summary>
        private void ActualizarListaNX0381()
        {
            if (_ListaNX0381 == null)
            {
                _ListaNX0381 = new System.Collections.Generic.List<PantallaTactil>();
                _kNotificador.Evento("", "", "Se carga una nueva lista de NX0381");
            }

            foreach (PantallaTactil pantalla in _ListaNX0381)
            {
                // Cleared so that any screen not matched by a record below is removed by the
                // sweep.
                pantalla.Procesado = false;
            }

            using (BD.BDDataContext db = new BD.BDDataContext())
            {
                foreach (BD.REC_Recurso NX0381BD in db.REC_Recursos.Where(r => r.IDTipoRecurso == -67).ToList())
                {
                    PantallaTactil nueva;

                    // Screens are matched to records by database ID, so a changed IP updates the
                    // same screen instead of creating a new one.
                    nueva = _ListaNX0381.FirstOrDefault(x => x.Identificador == NX0381BD.ID);
                    PAComun.ConfiguracionRecursosXML.NX0381 config = (PAComun.ConfiguracionRecursosXML.NX0381)NX0381BD.LeerConfiguracion();

                    // A record whose configuration is null leaves its screen unmarked, so an
                    // existing screen with no configuration is removed in the sweep.
                    if (config != null)
                    {
                        if (nueva == null)
                        {
                            //Alta de un nuevo dispositivo
                            nueva = new PantallaTactil();
                            nueva.Procesado = true;
                            nueva.Identificador = NX0381BD.ID;
                            nueva.IdExterior = config.Identificador;
                            // Every new screen uses TCP port 16666; the record supplies no port.
                            nueva.PuertoTCP = 16666;
                            nueva.DireccionIP = config.DireccionIP;
                            nueva.ExportaFichero = config.ExportarFichero;
                            string sufijo = MiConfiguracion.SufijoFicheroDescarga;
                            // Null is replaced because Trim on null would throw; whitespace around
                            // the suffix is then removed, so " _d " becomes "_d".
                            if (string.IsNullOrEmpty(sufijo))
                            {
                                sufijo = "";
                            }
                            nueva.SufijoFicheroDescarga = sufijo.Trim();

                            _ListaNX0381.Add(nueva);
                            // Notified before Iniciar, so the state text shown is the state the
                            // screen had before starting.
                            _kNotificador.NuevoDispositivo(nueva.Identificador, "", nueva.DireccionIP, nueva.Estado.ToString()
                            );
                            nueva.Iniciar();
                            _kNotificador.Evento("", config.DireccionIP, $"Gestionado un nuevo dispositivo: {NX0381BD.Nombre}");
                        }
                        else
                        {
                            // For a known screen only the IP and IdExterior are refreshed.
                            // ExportaFichero, the port and the suffix keep the values set when the
                            // screen was added.
                            if (nueva.DireccionIP != config.DireccionIP)
                            {
                                //Ha cambiado la IP del dispositivo
                                nueva.DireccionIP = config.DireccionIP;
                                // The connection is restarted only when the IP differs, and the
                                // window gets a fresh entry with the new address.
                                nueva.ReiniciarConexion();
                                _kNotificador.NuevoDispositivo(nueva.Identificador, "", nueva.DireccionIP, nueva.Estado.ToString());
                            }

                            nueva.IdExterior = config.Identificador;
                            nueva.Procesado = true;
                        }
                    }
                }

                // Eliminar los dispositivos que ya no son correctos
                foreach (PantallaTactil pantalla in _ListaNX0381.ToList())
                {
                    if (!pantalla.Procesado)
                    {
                        pantalla.Desconectar();
                        _ListaNX0381.Remove(pantalla);
                        _kNotificador.ElliminarDispositivo(pantalla.Identificador);
                        _kNotificador.Evento("", pantalla.DireccionIP, $"No se ha encontrado informacion del dispositivo de IP {pantalla.DireccionIP}");
                    }
                }

                // Picks singular or plural by count. For example, 1 gives "1 dispositivo" and 3
                // gives "3 dispositivos".
                _kNotificador.Evento("", "", $"Gestionando {_ListaNX0381.Count()} {(_ListaNX0381.Count() == 1 ? "dispositivo" : "dispositivos")} NX0381");
            }
        }
        /// <summary>
        /// Start-up order matters. The static notifiers are set before any device is created, the
        /// MAC-keyed devices are loaded before the UDP socket sends its first discovery query, and
        /// the other families follow. The screen list is built last because its existence enables
        /// OnProcesarEvento. If a step throws, the screen list stays null and timer events do
        /// nothing.
        /// </summary>
        protected override void OnIniciar()
        {
            _kNotificador = new kNotificadorInterfaz();
            _kNotificador.Ventana = Ventana as FServicioBravero;
            // Static, so every kDispositivo, including ones created later by checks, reports
            // through this single notifier.
            kDispositivo.Notificador = _kNotificador;
            PantallaTactil.NotificadorInterfaz = _kNotificador;

            _kDispositivos = new System.Collections.Generic.Dictionary<string, kDispositivo>();
            _PuertoUDPRecep = 2001;
            _PuertoUDPEmision = 2000;
            _SegundosComprobarDispositivos = MiConfiguracion.NumSegundosComprobarDispositivos;
            using (BD.BDDataContext db = new BD.BDDataContext())
            {
                // Only resource type -15 records are managed as kDispositivo; Trasformar turns
                // records with missing configuration, IP or MAC into null, and these are skipped.
                foreach (BD.REC_Recurso dispositivo in db.REC_Recursos.Where(r => r.IDTipoRecurso == -15).ToList())
                {
                    kDispositivo kDispositivo;
                    kDispositivo = Trasformar(dispositivo);
                    if (kDispositivo != null)
                    {
                        // Añadimos o actualizamos el dispositivo a la colección
                        _kDispositivos[kDispositivo.DireccionMAC] = kDispositivo;
                        _kNotificador.NuevoDispositivo(kDispositivo.Identificador, kDispositivo.DireccionMAC, kDispositivo.DireccionIP, kDispositivo.Estado.ToString());
                    }
                }

                // Must run before the first timer event, because OnLlamadaPeriodicaKDispositivos
                // reads _SocketUDP.Available without a null check.
                IniciarServicioLocalizacion();

                InicializarVDispositivos();
                InicializarSprDispositivos();
                InicializarDispositivosXPass2();
                InicializarZKDispositivos();

                if (PantallaTactil.ConstructorMensajes == null)
                {
                    PantallaTactil.ConstructorMensajes = new ConstructorMensajes();
                }

                if (PantallaTactil.NotificadorInterfaz == null)
                {
                    PantallaTactil.NotificadorInterfaz = _kNotificador;
                }

                // Runs last. After it, _ListaNX0381 is non-null and timer events begin driving
                // every family.
                ActualizarListaNX0381();
            }
        }
        /// <summary>
        /// Closes the UDP socket first, then disconnects and clears each device family.
        /// _ListaNX0381 is cleared but stays non-null, so the timer check in OnProcesarEvento no
        /// longer blocks after a stop.
        /// </summary>
        protected override void OnFinalizar()
        {
            if (_SocketUDP != null)
            {
                _SocketUDP.Close();
            }
            _SocketUDP = null;

            // Iterates over a copy of the values, then clears the dictionary once every device has
            // been disconnected.
            foreach (kDispositivo kDispositivo in _kDispositivos.Values.ToList())
            {
                kDispositivo.Desconectar();
            }
            _kDispositivos.Clear();

            foreach (PantallaTactil pantalla in _ListaNX0381)
            {
                pantalla.Desconectar();
            }
            _ListaNX0381.Clear();

            if (_vServidor != null)
            {
                _vServidor.Finalizar();
            }

            if (_zkServidor != null)
            {
                _zkServidor.Finalizar();
            }

            OnDetenerSprDispositivos();
            _SprDispositivos.Clear();

            OnDetenerDispositivosXPass2();
            _DispositivosXPass2.Clear();
        }
        protected override System.Type ClaseConfiguracion
        {
            get
            {
                return typeof(PAComun.Configuracion_Servicio_Integracion_BRAVERO);
            }
        }
        /// <summary>
        /// An 'as' cast, so this yields null when Configuracion is of another type. Every setting
        /// read through it would then throw.
        /// </summary>
        PAComun.Configuracion_Servicio_Integracion_BRAVERO MiConfiguracion { get { return Configuracion as PAComun.Configuracion_Servicio_Integracion_BRAVERO; } }
        /// <summary>
        /// Closes any previous socket, opens a UDP socket that can broadcast and is bound to port
        /// 2001 on every interface, then broadcasts the query for connected devices. Replies are
        /// read later by OnLlamadaPeriodicaKDispositivos. Bind throws a SocketException when the
        /// port is already taken, and that exception leaves OnIniciar.
        /// </summary>
        private void IniciarServicioLocalizacion()
        {

            if (_SocketUDP != null)
            {
                _SocketUDP.Close();
            }

            // Configuramos el socket para recibir de cualquier IP (Any)
            _SocketUDP = null;
            _SocketUDP = new System.Net.Sockets.Socket(
            System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);

            _SocketUDP.EnableBroadcast = true;
            _SocketUDP.Bind(new System.Net.IPEndPoint(System.Net.IPAddress.Any, _PuertoUDPRecep));

            // The first discovery broadcast. OnComprobarKDispositivos repeats it on each database
            // check.
            EnviarUDP(ConstructorMensajes.ConsultarDispositivosConectados());
            _kNotificador.Evento("", "", " Se inicia el servicio de fichajes");
        }
        /// <summary>
        /// Sends one datagram to the configured broadcast address on port 2000. The address is
        /// parsed on every call, so a bad address setting shows up as an error on each send. Any
        /// exception is written to the console, the notifier and the log, and is not rethrown, so
        /// callers go on as if the send worked.
        /// </summary>
        private void EnviarUDP(byte[] buffer)
        {
            try
            {
                _SocketUDP.SendTo(buffer, new System.Net.IPEndPoint(System.Net.IPAddress.Parse(MiConfiguracion.DireccionBroadcast), _PuertoUDPEmision));
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine("¡¡¡¡¡ eXCePCióN en SendTo !!!");
                System.Console.WriteLine(e.Message);
                _kNotificador.Error("", "", "Error EnviarUDP : " + e.Message);
                PGNucleo.PGLog.LogError("Error EnviarUDP", e);
            }
        }
        private string ObtenerDireccionIP(byte[] buffer, int posInicio)
        {
            System.Text.StringBuilder IP = new System.Text.StringBuilder();
            for (int i = 0; i < 4; i++)
            {
                IP.Append(buffer[i + posInicio].ToString());
                if (i != 3)
                {
                    IP.Append(".");
                }
            }
            return IP.ToString();
        }
        /// <summary>
        /// Reads 6 bytes from posInicio as two-digit upper-case hex with no separators. Byte 10
        /// gives "0A", so the 12-character result matches keys produced by NormalizarDireccionMAC.
        /// </summary>
        private string ObtenerDireccionMAC(byte[] buffer, int posInicio)
        {
            System.Text.StringBuilder MAC = new System.Text.StringBuilder();
            for (int i = 0; i < 6; i++)
            {
                MAC.Append(buffer[i + posInicio].ToString("X2"));
            }
            return MAC.ToString();
        }
        /// <summary>
        /// Turns each byte from inicio onwards into the char with the same code, for longitud
        /// bytes. For example, bytes 53, 49, 49, 49 give "5111". It throws if the range runs past
        /// the end of the buffer.
        /// </summary>
        private string GetIdBufferUDP(byte[] buffer, int inicio, int longitud)
        {
            string strRecibido = "";
            for (int i = inicio; i < inicio + longitud; i++)
            {
                strRecibido += ((char)buffer[i]).ToString();
            }
            return strRecibido;
        }
        /// <summary>
        /// Handles one 100-byte reply. Byte 0 holds the reply type, bytes 86 to 89 the IP and bytes
        /// 90 to 95 the MAC. Replies are acted on only for a known MAC whose device is still in
        /// EstadoSinConfigurarCOM; all others are ignored. Each reply answers with the next
        /// broadcast message, until a final step resets the terminal and records it as configured.
        /// </summary>
        private void ProcesarMensajeUDP(byte[] buffer)
        {
            string DireccionMACDispositivo = ObtenerDireccionMAC(buffer, 90);
            if (_kDispositivos.ContainsKey(DireccionMACDispositivo))
            {
                kDispositivo dispositivo = _kDispositivos[DireccionMACDispositivo];
                // Devices already past the configuration handshake ignore further replies,
                // including replies to later discovery broadcasts.
                if (!(dispositivo.Estado is EstadoSinConfigurarCOM))
                {
                    return;
                }
                if (buffer[0] == (byte)2)// Respuesta IP Settings Function
                {
                    string DireccionIPDispositivo = ObtenerDireccionIP(buffer, 86);
                    if (_kDispositivos.ContainsKey(DireccionMACDispositivo))
                    {
                        // If the device reports the IP stored in the database, the next step is
                        // sent directly; otherwise it is first told to take the stored IP, gateway
                        // and mask.
                        if (dispositivo.DireccionIP == DireccionIPDispositivo)
                        {
                            EnviarUDP(ConstructorMensajes.PermitirConexionHostGenerico(dispositivo.DireccionMAC));
                        }
                        else
                        {
                            EnviarUDP(ConstructorMensajes.CambiarDireccionIP(dispositivo.DireccionMAC, dispositivo.DireccionIP, dispositivo.Gateway, dispositivo.MascaraRed)); // El dispositivo tiene otra IP: Se le cambia
                        }
                    }
                }
                else if (buffer[0] == (byte)4)// Respuesta Delete Network Conection 
                {
                    // The 4 characters at offset 66 pick the next message. "5111" leads to the
                    // host-connection message, "5115" to the port-connection message and "512D" to
                    // the reset. Any other value sends nothing.
                    string cadRec = GetIdBufferUDP(buffer, 66, 4);
                    if (cadRec == "5111")
                    {
                        EnviarUDP(ConstructorMensajes.PermitirConexionHostGenerico(dispositivo.DireccionMAC));
                    }
                    else if (cadRec == "5115")
                    {
                        EnviarUDP(ConstructorMensajes.PermitirConexionPuertoGenerico(dispositivo.DireccionMAC));
                    }
                    else if (cadRec == "512D")
                    {
                        EnviarUDP(ConstructorMensajes.ResetearTerminal(dispositivo.DireccionMAC));
                        Dispositivo_ConfigParamCOM_BD(dispositivo);
                        dispositivo.Estado = new EstadoReseteandoTerminal(dispositivo);
                    }
                }
            }
        }
        /// <summary>
        /// Gives each screen its periodic call. OnProcesarEvento only calls this once _ListaNX0381
        /// exists.
        /// </summary>
        public void OnLlamadaPeriodicaNX0380()
        {
            foreach (PantallaTactil pantalla in _ListaNX0381)
            {
                pantalla.MetodoPeriodico();
            }
        }
        /// <summary>
        /// Reads pending datagrams until it reaches one of exactly 100 bytes, processes that one
        /// and stops. Datagrams of any other length are read and dropped, and anything left in the
        /// queue waits for the next tick. Every kDispositivo then gets its state update, whether or
        /// not a message arrived.
        /// </summary>
        public void OnLlamadaPeriodicaKDispositivos()
        {
            // Sized to the largest possible UDP datagram, so ReceiveFrom never has to cut a
            // message short.
            byte[] receivingbuffer = new byte[65535];
            byte[] buffer = new byte[100];
            int numReceivingBytes = 0;
            System.Net.EndPoint FromIP;
            FromIP = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0);
            // Mientras haya mensajes UDP los procesamos
            while (_SocketUDP.Available != 0)
            {
                numReceivingBytes = _SocketUDP.ReceiveFrom(receivingbuffer, ref FromIP);
                if (numReceivingBytes == 100)
                {
                    // Copied into a 100-byte array so the fixed offsets used by ProcesarMensajeUDP
                    // always fall inside the buffer.
                    System.Array.Copy(receivingbuffer, 0, buffer, 0, numReceivingBytes);
                    ProcesarMensajeUDP(buffer);
                    break;
                }
            }

            // Actualizamos el estado de los eventos del dispositivo

            foreach (kDispositivo kDispositivo in _kDispositivos.Values.ToList())
            {
                kDispositivo.OnActualizarEstado();
            }
        }
        public void OnLlamadaPeriodicaVDispositivos()
        {
            if (_vServidor != null)
            {
                _vServidor.OnMetodoPeriodico();
            }
        }
        public void OnLlamadaPeriodicaZKDispositivos()
        {
            if (_zkServidor != null)
            {
                _zkServidor.OnMetodoPeriodico();
            }
        }

        /// <summary>
        /// Reconciles _kDispositivos with resource records of type -15 by normalized MAC, using
        /// mark and sweep. A new MAC is added through Trasformar. A known MAC whose record still
        /// has ConfiguradoCOM false is rebuilt, which restarts it in EstadoSinConfigurarCOM with
        /// the current record values. A configured known MAC is only marked, so changes to its IP
        /// or other fields are not applied. Unmarked devices are dropped from the dictionary, and
        /// the discovery query is broadcast again.
        /// </summary>
        public void OnComprobarKDispositivos()
        {
            using (BD.BDDataContext db = new BD.BDDataContext())
            {
                // Reseteamos el flag de procesando
                foreach (kDispositivo KDispositivo in _kDispositivos.Values)
                {
                    KDispositivo.Procesado = false;
                }

                // comprobamos los dispositivos que hay en la base de datos
                foreach (BD.REC_Recurso dispositivo in db.REC_Recursos.Where(r => r.IDTipoRecurso == -15).ToList())
                {
                    PAComun.ConfiguracionRecursosXML.DispositivoBravero config = (PAComun.ConfiguracionRecursosXML.DispositivoBravero)dispositivo.LeerConfiguracion();
                    // Like Trasformar, records without configuration or MAC are skipped.
                    if (config == null || config.DireccionMAC == null)
                    {
                        continue;
                    }
                    string DireccionMAC = NormalizarDireccionMAC(config.DireccionMAC);
                    if (!_kDispositivos.ContainsKey(DireccionMAC))
                    {
                        kDispositivo KDispositivo;
                        KDispositivo = Trasformar(dispositivo);
                        if (KDispositivo != null)
                        {
                            KDispositivo.Procesado = true;
                            // Añadimos o actualizamos el dispositivo a la colección
                            _kDispositivos[KDispositivo.DireccionMAC] = KDispositivo;
                            _kNotificador.NuevoDispositivo(KDispositivo.Identificador, KDispositivo.DireccionMAC, KDispositivo.DireccionIP, KDispositivo.Estado.ToString());
                            _kNotificador.Evento("", "", "Alta de un nuevo dispositivo");
                        }
                    }
                    else
                    {
                        // Marked before any rebuild. If Trasformar then returns null, the entry
                        // removed just below is not added back, and the device is gone until a
                        // later check.
                        _kDispositivos[DireccionMAC].Procesado = true;
                        if (!config.ConfiguradoCOM)
                        {
                            _kDispositivos.Remove(DireccionMAC);//Elimino el dispositivo
                            kDispositivo dispositivo1;
                            dispositivo1 = Trasformar(dispositivo);// Lo doy de alta con la nueva configuración
                            if (dispositivo1 != null)
                            {
                                dispositivo1.Procesado = true;
                                // Añadimos o actualizamos el dispositivo a la colección
                                _kDispositivos[dispositivo1.DireccionMAC] = dispositivo1;
                                _kNotificador.NuevaConfiguracionCOM(dispositivo1.Identificador, dispositivo1.DireccionMAC, dispositivo1.DireccionIP, dispositivo1.Estado.ToString());
                            }
                            _kNotificador.Evento("", "", "Se ha modificado la configuracion de un dispositivo");
                        }
                    }
                }
                // Eliminamos los dispositivos que no tienen configuracion asociada
                {
                    // Collected first because removing entries from the dictionary while
                    // enumerating Values would throw.
                    System.Collections.Generic.List<kDispositivo> kDispositivosEliminar = new System.Collections.Generic.List<kDispositivo>();
                    foreach (kDispositivo KDispositivo in _kDispositivos.Values)
                    {
                        if (!KDispositivo.Procesado)
                        {
                            kDispositivosEliminar.Add(KDispositivo);
                        }

                    }
                    if (kDispositivosEliminar.Count != 0)
                    {
                        _kNotificador.Evento("", "", $"Se van a eliminar {kDispositivosEliminar.Count} dispositivos");
                    }

                    foreach (kDispositivo kDispositivo in kDispositivosEliminar)
                    {
                        _kDispositivos.Remove(kDispositivo.DireccionMAC);
                    }
                    // Sent on every check, so devices that are not yet configured answer again and
                    // resume the handshake in ProcesarMensajeUDP.
                    EnviarUDP(ConstructorMensajes.ConsultarDispositivosConectados());
                }

            }
        }
        /// <summary>
        /// For every resource record of type -36, builds a new VLectorHuellaVirdi from its
        /// configuration and the service timing settings and passes it to _vServidor.Set. This runs
        /// both at start-up and on each check; no device is removed here. When _vServidor is null
        /// the object is still built but never registered.
        /// </summary>
        public void OnComprobarVDispositivos()
        {
            using (BD.BDDataContext db = new BD.BDDataContext())
            {
                foreach (BD.REC_Recurso dispositivo in db.REC_Recursos.Where(r => r.IDTipoRecurso == -36).ToList())
                {
                    PAComun.ConfiguracionRecursosXML.LectorVirdi config = (PAComun.ConfiguracionRecursosXML.LectorVirdi)dispositivo.LeerConfiguracion();
                    int idLectorVirdi = config.Identificador;

                    //Creamos el nuevo dispositivo
                    VLectorHuellaVirdi virdi = new VLectorHuellaVirdi(
                      _vServidor, idLectorVirdi,
                      config.ModoDescarga, config.LectorMiFare);

                    virdi.IdEnBaseDatos = dispositivo.ID;
                    virdi.SegundoActualizacion = MiConfiguracion.NumSegundosSinActualizar;
                    virdi.SegundosDescarga = MiConfiguracion.NumSegundosSinDescargar;
                    // True only for the Accesos reader type; any other type leaves the device as
                    // not an access reader.
                    virdi.DispositivoAccesos = config.TipoLector == PAComun.ConfiguracionRecursosXML.LectorVirdi.TipoLectorVirdi.Accesos;
                    if (_vServidor != null)
                    {
                        _vServidor.Set(virdi);
                    }
                }
            }
        }
        /// <summary>
        /// Does nothing when the ZK server failed to start. Otherwise, every resource record of
        /// type -601 yields a new ZKLectorHuellaZKTeco, built with the record's IP, that is added
        /// to the server and connected. This happens again on each check.
        /// </summary>
        public void OnComprobarZKDispositivos()
        {
            if (_zkServidor == null)
            {
                return;
            }
            using (BD.BDDataContext db = new BD.BDDataContext())
            {
                foreach (BD.REC_Recurso dispositivo in db.REC_Recursos.Where(r => r.IDTipoRecurso == -601).ToList())
                {
                    PAComun.ConfiguracionRecursosXML.LectorZKTeco config = (PAComun.ConfiguracionRecursosXML.LectorZKTeco)dispositivo.LeerConfiguracion();

                    //Creamos el nuevo dispositivo
                    ZKTeco.ZKLectorHuellaZKTeco zk = new ZKTeco.ZKLectorHuellaZKTeco(_zkServidor, config.DireccionIP);

                    zk.IdEnBaseDatos = dispositivo.ID;
                    zk.SegundoActualizacion = MiConfiguracion.NumSegundosSinActualizar;
                    zk.SegundosDescarga = MiConfiguracion.NumSegundosSinDescargar;

                    // Only the Accesos reader type maps to Accesos; every other type maps to
                    // PresenciaKumaldi.
                    zk.TipoControl = config.TipoLector == PAComun.ConfiguracionRecursosXML.LectorZKTeco.TipoLectorZKTeco.Accesos
                        ? LectorHuellaZKTecoLib.ZKDispositivo.TipoControlDispositivo.Accesos
                        : LectorHuellaZKTecoLib.ZKDispositivo.TipoControlDispositivo.PresenciaKumaldi;

                    _zkServidor.AddDispositivo(zk);
                    _zkServidor.ConectarDispositivo(zk);
                }
            }
        }
        /// <summary>
        /// Strips only '.' and ':' and upper-cases the rest. For example, "0a.0b.0c.0d.0e.0f" gives
        /// "0A0B0C0D0E0F". Any other separator stays in the result.
        /// </summary>
        private string NormalizarDireccionMAC(string direccionMAC)
        {
            return direccionMAC.Replace(".", "").Replace(":", "").ToUpper();
        }
        /// <summary>
        /// Finds the first resource record of type -15 whose normalized MAC equals the device's,
        /// sets ConfiguradoCOM to true, writes the configuration back and submits it, then stops.
        /// If no record matches, nothing is written.
        /// </summary>
        private void Dispositivo_ConfigParamCOM_BD(kDispositivo dispositivo)
        {
            using (BD.BDDataContext db = new BD.BDDataContext())
            {
                foreach (BD.REC_Recurso oDispositivo in db.REC_Recursos.Where(r => r.IDTipoRecurso == -15).ToList())
                {
                    PAComun.ConfiguracionRecursosXML.DispositivoBravero config = (PAComun.ConfiguracionRecursosXML.DispositivoBravero)oDispositivo.LeerConfiguracion();
                    if (config != null && config.DireccionMAC != null)
                    {
                        string DireccionMAC = NormalizarDireccionMAC(config.DireccionMAC);
                        if (DireccionMAC == dispositivo.DireccionMAC)
                        {
                            config.ConfiguradoCOM = true;
                            oDispositivo.EscribirConfiguracion(config);
                            db.SubmitChanges();
                            return;
                        }
                    }

                }
            }
        }
        /// <summary>
        /// Initializes the device library and creates one SprDispositivo for each resource record
        /// of type -45. If any record is pending configuration, the whole list is sent once through
        /// a short-lived SprServidorUDPBasico before any device starts. Each device is then started
        /// and announced to the window.
        /// </summary>
        private void InicializarSprDispositivos()
        {
            _SprNotificador = new SprNotificadorInterfaz();
            _SprNotificador.Ventana = Ventana as FServicioBravero;
            DispositivoSupremaLib.SprDispositivoBasico.InicializarLib();
            _SprDispositivos = new System.Collections.Generic.List<SprDispositivo>();
            bool huboPTEConfigurar = false;
            using (BD.BDDataContext db = new BD.BDDataContext())
            {
                foreach (BD.REC_Recurso tarjeteroBD in db.REC_Recursos.Where(r => r.IDTipoRecurso == -45).ToList())
                {
                    PAComun.ConfiguracionRecursosXML.TarjeteroXPass tarjetero = (PAComun.ConfiguracionRecursosXML.TarjeteroXPass)tarjeteroBD.LeerConfiguracion();
                    SprDispositivo dispositivo = new SprDispositivo();
                    _SprDispositivos.Add(dispositivo);
                    dispositivo.Notificador = _SprNotificador;
                    dispositivo.Identificador = tarjetero.Identificador;
                    dispositivo.IdRecurso = tarjeteroBD.ID;
                    dispositivo.DireccionIP = tarjetero.DireccionIP;
                    dispositivo.MascaraRed = tarjetero.MascaraRed;
                    dispositivo.Gateway = tarjetero.Gateway;
                    dispositivo.PuertoTCP = tarjetero.PuertoTCP;
                    dispositivo.Tipo = DispositivoSupremaLib.SprDispositivoBasico.TipoDispositivo.XPASS;
                    dispositivo.NextEventoDescargar = tarjetero.NextEventoDescargar;
                    // Missing pulse settings default to 1 cycle, 0 off time and 1 on time.
                    dispositivo.NumCiclos = tarjetero.NumeroPulsos ?? 1;
                    dispositivo.TiempoOFF = tarjetero.DuracionPulsoOFF ?? 0;
                    dispositivo.TiempoON = tarjetero.DuracionPulsoON ?? 1;
                    dispositivo.Accesos = tarjetero.TipoDispositivo == PAComun.ConfiguracionRecursosXML.TarjeteroXPass.TipoTarjeteroXPass.Accesos;
                    dispositivo.PendienteConfigurar = tarjetero.PendienteConfigurar;
                    if (dispositivo.PendienteConfigurar)
                    {
                        huboPTEConfigurar = true;
                    }
                }

                if (huboPTEConfigurar)
                {
                    System.Collections.Generic.List<DispositivoSupremaLib.SprDispositivoBasico> dispositivosPtes = new System.Collections.Generic.List<DispositivoSupremaLib.SprDispositivoBasico>();
                    // Every device in the list is passed, not only those with PendienteConfigurar
                    // set.
                    foreach (SprDispositivo dispositivo in _SprDispositivos)
                    {
                        dispositivosPtes.Add(dispositivo);
                    }

                    new DispositivoSupremaLib.SprServidorUDPBasico()
                    {
                        Notificador = _SprNotificador
                    }.ConfigurarDispositivos(dispositivosPtes);
                }

                // Runs after the configuration step, so devices start with the settings just sent.
                foreach (SprDispositivo dispositivo in _SprDispositivos)
                {
                    dispositivo.Iniciar();
                    _SprNotificador.NuevoDispositivo(dispositivo.Identificador, string.Empty, dispositivo.DireccionIP, dispositivo.Estado.ToString());
                }
            }
        }
        private void OnLlamadaPeriodicaSprDispositivos()
        {
            foreach (SprDispositivo dispositivo in _SprDispositivos)
            {
                dispositivo.OnMetodoPeriodico();
            }
        }
        /// <summary>
        /// Builds a candidate device from each resource record of type -45 and matches it to the
        /// current list by IdRecurso. A match is only marked; its settings are not refreshed and
        /// the candidate is discarded. An unmatched candidate is added, marked and announced as
        /// "Pendiente iniciar". Marked devices are kept, and any whose Estado is still null is
        /// started; unmarked ones are disconnected, and the kept ones become the new list.
        /// </summary>
        private void OnComprobarSprDispositivos()
        {
            System.Collections.Generic.List<SprDispositivo> dispositivosProcesar = new System.Collections.Generic.List<SprDispositivo>();
            bool huboPTEConfigurar = false;
            foreach (SprDispositivo dispositivo in _SprDispositivos)
            {
                dispositivo.Procesado = false;
            }

            huboPTEConfigurar = false;
            using (BD.BDDataContext db = new BD.BDDataContext())
            {
                foreach (BD.REC_Recurso tarjeteroBD in db.REC_Recursos.Where(r => r.IDTipoRecurso == -45).ToList())
                {
                    PAComun.ConfiguracionRecursosXML.TarjeteroXPass tarjetero = (PAComun.ConfiguracionRecursosXML.TarjeteroXPass)tarjeteroBD.LeerConfiguracion();

                    SprDispositivo dispositivo = new SprDispositivo();
                    dispositivo.Notificador = _SprNotificador;
                    dispositivo.Identificador = tarjetero.Identificador;
                    dispositivo.IdRecurso = tarjeteroBD.ID;
                    dispositivo.DireccionIP = tarjetero.DireccionIP;
                    dispositivo.MascaraRed = tarjetero.MascaraRed;
                    dispositivo.Gateway = tarjetero.Gateway;
                    dispositivo.PuertoTCP = tarjetero.PuertoTCP;
                    dispositivo.Tipo = DispositivoSupremaLib.SprDispositivoBasico.TipoDispositivo.XPASS;
                    dispositivo.NextEventoDescargar = tarjetero.NextEventoDescargar;
                    dispositivo.NumCiclos = tarjetero.NumeroPulsos ?? 1;
                    dispositivo.TiempoOFF = tarjetero.DuracionPulsoOFF ?? 0;
                    dispositivo.TiempoON = tarjetero.DuracionPulsoON ?? 1;
                    dispositivo.Accesos = tarjetero.TipoDispositivo == PAComun.ConfiguracionRecursosXML.TarjeteroXPass.TipoTarjeteroXPass.Accesos;
                    dispositivo.PendienteConfigurar = tarjetero.PendienteConfigurar;
                    if (dispositivo.PendienteConfigurar)
                    {
                        huboPTEConfigurar = true;
                    }

                    // The match is by database ID, so an edited record keeps its existing device
                    // object.
                    SprDispositivo diNuevo = _SprDispositivos.FirstOrDefault(x => x.IdRecurso == dispositivo.IdRecurso);
                    if (diNuevo != null)
                    {
                        diNuevo.Procesado = true;
                    }
                    else
                    {
                        dispositivo.Procesado = true;
                        _SprDispositivos.Add(dispositivo);
                        _SprNotificador.NuevoDispositivo(dispositivo.Identificador, string.Empty, dispositivo.DireccionIP, "Pendiente iniciar");
                    }
                }

                // A pending flag on any record sends every marked device, both new and existing,
                // to ConfigurarDispositivos before new devices start.
                if (huboPTEConfigurar)
                {
                    System.Collections.Generic.List<DispositivoSupremaLib.SprDispositivoBasico> dispositivosPtes = new System.Collections.Generic.List<DispositivoSupremaLib.SprDispositivoBasico>();
                    foreach (SprDispositivo dispositivo in _SprDispositivos)
                    {
                        if (dispositivo.Procesado)
                        {
                            dispositivosPtes.Add(dispositivo);
                        }
                    }

                    new DispositivoSupremaLib.SprServidorUDPBasico()
                    {
                        Notificador = _SprNotificador
                    }.ConfigurarDispositivos(dispositivosPtes);
                }
                foreach (SprDispositivo dispositivo in _SprDispositivos)
                {
                    if (dispositivo.Procesado)
                    {
                        dispositivosProcesar.Add(dispositivo);
                        // Only devices whose Estado is still null are started here; devices
                        // already running are left alone.
                        if (dispositivo.Estado == null)
                        {
                            dispositivo.Iniciar();
                        }
                    }
                    else
                    {
                        dispositivo.Desconectar();
                    }
                }
                // Replaces the field, so devices left unmarked are dropped once they have been
                // disconnected.
                _SprDispositivos = dispositivosProcesar;
            }
        }
        /// <summary>
        /// Disconnects each device; OnFinalizar clears the list afterwards.
        /// </summary>
        private void OnDetenerSprDispositivos()
        {
            foreach (SprDispositivo dispositivo in _SprDispositivos)
            {
                dispositivo.Desconectar();
            }
        }
        /// <summary>
        /// Same sequence as InicializarSprDispositivos, for resource types -97 and -96. A failure
        /// to initialize the library is only reported, and the devices are still created and
        /// started. The devices report through _NotificadorXPass2, while the new-device notice at
        /// the end goes through _SprNotificador.
        /// </summary>
        private void InicializarDispositivosXPass2()
        {
            _NotificadorXPass2 = new Dispositivos.XPass2.NotificadorUI();
            _NotificadorXPass2.Ventana = Ventana as FServicioBravero;

            try
            {
                Dispositivos.XPass2.Dispositivo.InicializarLibreria();
            }
            catch (System.Exception)
            {
                _NotificadorXPass2.Enviar(0, string.Empty, "No se puede iniciar librería XPass2");
            }
            _DispositivosXPass2 = new System.Collections.Generic.List<Dispositivos.XPass2.Dispositivo>();
            bool huboPTEConfigurar = false;
            using (BD.BDDataContext db = new BD.BDDataContext())
            {
                foreach (BD.REC_Recurso tarjeteroBD in db.REC_Recursos.Where(r => r.IDTipoRecurso == -97 || r.IDTipoRecurso == -96).ToList())
                {
                    PAComun.ConfiguracionRecursosXML.RFIDXpass2 tarjetero = (PAComun.ConfiguracionRecursosXML.RFIDXpass2)tarjeteroBD.LeerConfiguracion();
                    Dispositivos.XPass2.Dispositivo dispositivo = new Dispositivos.XPass2.Dispositivo();
                    _DispositivosXPass2.Add(dispositivo);
                    dispositivo.Notificador = _NotificadorXPass2;
                    dispositivo.Identificador = tarjetero.Identificador;
                    dispositivo.IdRecurso = tarjeteroBD.ID;
                    dispositivo.DireccionIP = tarjetero.DireccionIP;
                    dispositivo.MascaraRed = tarjetero.MascaraRed;
                    dispositivo.Gateway = tarjetero.Gateway;
                    dispositivo.PuertoTCP = tarjetero.Puerto;
                    dispositivo.Tipo = Dispositivos.XPass2.Dispositivo.TipoDispositivo.CardOnly;
                    // Type -97 stays CardOnly; type -96 becomes CardAndKeyPad.
                    if (tarjeteroBD.IDTipoRecurso == -96)
                    {
                        dispositivo.Tipo = Dispositivos.XPass2.Dispositivo.TipoDispositivo.CardAndKeyPad;
                    }
                    dispositivo.NextEventoDescargar = tarjetero.NextEventoDescargar;
                    dispositivo.NumCiclos = tarjetero.NumeroPulsos ?? 1;
                    dispositivo.TiempoOFF = tarjetero.DuracionPulsoOFF ?? 0;
                    dispositivo.TiempoON = tarjetero.DuracionPulsoON ?? 1;
                    dispositivo.Accesos = tarjetero.TipoDispositivo == PAComun.ConfiguracionRecursosXML.RFIDXpass2.TipoTarjeteroXPass.Accesos;
                    dispositivo.PendienteConfigurar = tarjetero.PendienteConfigurar;
                    if (dispositivo.PendienteConfigurar)
                    {
                        huboPTEConfigurar = true;
                    }
                }

                if (huboPTEConfigurar)
                {
                    // Every device is passed, not only the pending ones, just as in the Spr
                    // family.
                    System.Collections.Generic.List<Dispositivos.XPass2.Dispositivo> dispositivosPtes = new System.Collections.Generic.List<Dispositivos.XPass2.Dispositivo>();
                    foreach (Dispositivos.XPass2.Dispositivo dispositivo in _DispositivosXPass2)
                    {
                        dispositivosPtes.Add(dispositivo);
                    }

                    new Dispositivos.XPass2.ServidorUDPBasico()
                    {
                        Notificador = _NotificadorXPass2
                    }.ConfigurarDispositivos(dispositivosPtes);
                }

                foreach (Dispositivos.XPass2.Dispositivo dispositivo in _DispositivosXPass2)
                {
                    dispositivo.Iniciar();
                    _SprNotificador.NuevoDispositivo(dispositivo.Identificador, string.Empty, dispositivo.DireccionIP, dispositivo.Estado.ToString());
                }
            }
        }
        /// <summary>
        /// Gives each XPass2 device its periodic call; the list is the one last set by
        /// initialization or by a check.
        /// </summary>
        private void OnLlamadaPeriodicaDispositivosXPass2()
        {
            foreach (Dispositivos.XPass2.Dispositivo dispositivo in _DispositivosXPass2)
            {
                dispositivo.OnMetodoPeriodico();
            }
        }

        /// <summary>
        /// Mirrors OnComprobarSprDispositivos for types -97 and -96, with one difference: a matched
        /// existing device also takes the Accesos flag from the record. Its IP, type, pulse
        /// settings and other fields are not refreshed.
        /// </summary>
        private void OnComprobarDispositivosXPass2()
        {
            System.Collections.Generic.List<Dispositivos.XPass2.Dispositivo> dispositivosProcesar = new System.Collections.Generic.List<Dispositivos.XPass2.Dispositivo>();
            bool huboPTEConfigurar = false;
            foreach (Dispositivos.XPass2.Dispositivo dispositivo in _DispositivosXPass2)
            {
                dispositivo.Procesado = false;
            }

            huboPTEConfigurar = false;
            using (BD.BDDataContext db = new BD.BDDataContext())
            {
                foreach (BD.REC_Recurso tarjeteroBD in db.REC_Recursos.Where(r => r.IDTipoRecurso == -97 || r.IDTipoRecurso == -96).ToList())
                {
                    PAComun.ConfiguracionRecursosXML.RFIDXpass2 tarjetero = (PAComun.ConfiguracionRecursosXML.RFIDXpass2)tarjeteroBD.LeerConfiguracion();

                    Dispositivos.XPass2.Dispositivo dispositivo = new Dispositivos.XPass2.Dispositivo();
                    dispositivo.Notificador = _NotificadorXPass2;
                    dispositivo.Identificador = tarjetero.Identificador;
                    dispositivo.IdRecurso = tarjeteroBD.ID;
                    dispositivo.DireccionIP = tarjetero.DireccionIP;
                    dispositivo.MascaraRed = tarjetero.MascaraRed;
                    dispositivo.Gateway = tarjetero.Gateway;
                    dispositivo.PuertoTCP = tarjetero.Puerto;
                    dispositivo.Tipo = Dispositivos.XPass2.Dispositivo.TipoDispositivo.CardOnly;
                    if (tarjeteroBD.IDTipoRecurso == -96)
                    {
                        dispositivo.Tipo = Dispositivos.XPass2.Dispositivo.TipoDispositivo.CardAndKeyPad;
                    }
                    dispositivo.NextEventoDescargar = tarjetero.NextEventoDescargar;
                    dispositivo.NumCiclos = tarjetero.NumeroPulsos ?? 1;
                    dispositivo.TiempoOFF = tarjetero.DuracionPulsoOFF ?? 0;
                    // A missing on time defaults to 1, as at start-up.
                    dispositivo.TiempoON = tarjetero.DuracionPulsoON ?? 1;
                    dispositivo.Accesos = tarjetero.TipoDispositivo == PAComun.ConfiguracionRecursosXML.RFIDXpass2.TipoTarjeteroXPass.Accesos;
                    dispositivo.PendienteConfigurar = tarjetero.PendienteConfigurar;
                    if (dispositivo.PendienteConfigurar)
                    {
                        huboPTEConfigurar = true;
                    }

                    Dispositivos.XPass2.Dispositivo diNuevo = _DispositivosXPass2.FirstOrDefault(x => x.IdRecurso == dispositivo.IdRecurso);
                    if (diNuevo != null)
                    {
                        // Accesos is the only setting copied onto an existing device; the rest of
                        // the candidate is discarded.
                        diNuevo.Accesos = dispositivo.Accesos;
                        diNuevo.Procesado = true;
                    }
                    else
                    {
                        dispositivo.Procesado = true;
                        _DispositivosXPass2.Add(dispositivo);
                        _SprNotificador.NuevoDispositivo(dispositivo.Identificador, string.Empty, dispositivo.DireccionIP, "Pendiente iniciar");
                    }
                }

                // A pending flag on any record sends every marked device to ConfigurarDispositivos
                // before new devices are started.
                if (huboPTEConfigurar)
                {
                    System.Collections.Generic.List<Dispositivos.XPass2.Dispositivo> dispositivosPtes = new System.Collections.Generic.List<Dispositivos.XPass2.Dispositivo>();
                    foreach (Dispositivos.XPass2.Dispositivo dispositivo in _DispositivosXPass2)
                    {
                        if (dispositivo.Procesado)
                        {
                            dispositivosPtes.Add(dispositivo);
                        }
                    }

                    new Dispositivos.XPass2.ServidorUDPBasico()
                    {
                        Notificador = _NotificadorXPass2
                    }.ConfigurarDispositivos(dispositivosPtes);
                }
                foreach (Dispositivos.XPass2.Dispositivo dispositivo in _DispositivosXPass2)
                {
                    if (dispositivo.Procesado)
                    {
                        dispositivosProcesar.Add(dispositivo);
                        if (dispositivo.Estado == null)
                        {
                            dispositivo.Iniciar();
                        }
                    }
                    else
                    {
                        dispositivo.Desconectar();
                    }
                }
                // Unmarked devices were disconnected above and are dropped by replacing the list.
                _DispositivosXPass2 = dispositivosProcesar;
            }
        }
        /// <summary>
        /// Counts timer events since the last database check; it starts at 0.
        /// </summary>
        int _SegundosDesdeComprobacion;
        /// <summary>Each second drives every device family; every NumSegundosComprobarDispositivos s the lists are
        /// checked against the database. Nothing runs until OnIniciar has made the last list (the screens).</summary>
        protected override void OnProcesarEvento(PGNucleo.PGEvento evento)
        {
            if (!(evento is Eventos.PGEvento_Timer1s) || _ListaNX0381 == null)
            {
                return;
            }
            // The MAC-keyed devices run first, so UDP replies are handled before the other
            // families get their periodic calls.
            OnLlamadaPeriodicaKDispositivos();
            OnLlamadaPeriodicaVDispositivos();
            OnLlamadaPeriodicaZKDispositivos();
            OnLlamadaPeriodicaSprDispositivos();
            OnLlamadaPeriodicaDispositivosXPass2();
            OnLlamadaPeriodicaNX0380();
            // Pre-increment, so with an interval of 30 the checks run on the 30th, 60th and later
            // events. An interval of 0 or less runs a check on every event.
            if (++_SegundosDesdeComprobacion >= _SegundosComprobarDispositivos)
            {
                _SegundosDesdeComprobacion = 0;
                OnComprobarKDispositivos();
                OnComprobarVDispositivos();
                OnComprobarZKDispositivos();
                OnComprobarSprDispositivos();
                OnComprobarDispositivosXPass2();
                ActualizarListaNX0381();
            }
        }
        /// <summary>
        /// Disconnects each XPass2 device; the list itself is cleared by OnFinalizar.
        /// </summary>
        private void OnDetenerDispositivosXPass2()
        {
            foreach (Dispositivos.XPass2.Dispositivo dispositivo in _DispositivosXPass2)
            {
                dispositivo.Desconectar();
            }
        }
    }
}
