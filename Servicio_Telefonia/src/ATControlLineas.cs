/*
 * Builds and runs the service's telephone lines: it creates each ATLinea from configuration by
 * reflection, registers it against a SIP proxy address, and keeps the lists of pending and
 * in-progress calls, teleprogrammings and IP boards. Iniciar starts a background thread that keeps
 * calling Actualizar on every LineaFenbeniaIP while holding a lock on that list, and polls a UDP
 * socket whose 108-byte datagrams go to the board with a matching Mac. IniciaComprobacionLineas
 * starts two self-rearming one-shot timers: one re-registers the lines or asks for a service
 * restart, and the other hands pending calls to idle lines by priority. Finalizar uses the thread
 * and both timers, so it needs Iniciar and IniciaComprobacionLineas to have run first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using PGNucleo;
using Eventos;
using PAComun;
using PAComun.ServicioTelefonia;
using VoIP;
using PAComun.ServicioVoz;
using System.Timers;
using System.Xml.Linq;
using BD;
using Servicio_Telefonia.IP;

namespace Servicio_Telefonia
{
    public partial class ATControlLineas
    {
        /// <summary>
        /// Every line, in creation order; ModificarLinea puts a rebuilt line back at the index of
        /// the one it replaces.
        /// </summary>
        private List<ATLinea> _Lineas = new List<ATLinea>();
        /// <summary>
        /// Teleprogrammings restored from the XML file in the constructor and written back to it by
        /// SerializarLista.
        /// </summary>
        private List<Teleprogramacion> _ListaTeleprogramaciones = new List<Teleprogramacion>();
        private List<ControlExtension> _ControlExtensiones = new List<ControlExtension>();
        /// <summary>
        /// Calls waiting for a free line. Code locks the list on itself, and entries older than
        /// MinutosMaximoLlamadas are dropped on each call-timer tick.
        /// </summary>
        private List<LlamadaPendiente> _LlamadasPendientes = new List<LlamadaPendiente>();
        /// <summary>
        /// Calls already handed to a line, locked on itself and aged out with the same
        /// MinutosMaximoLlamadas limit as the pending list.
        /// </summary>
        private List<LlamadaPendiente> _LlamadasEnCurso = new List<LlamadaPendiente>();
        private List<EfectuarLlamadaAlarma> _LlamadasAlarmaPendientes = new List<EfectuarLlamadaAlarma>();
        /// <summary>
        /// IP boards polled by ThreadIP, which holds a lock on this list while it updates them.
        /// </summary>
        private List<LineaFenbeniaIP> _LineasIP = new List<LineaFenbeniaIP>();
        private List<AccionTeleprogPendiente> _AccionTeleprog = new List<AccionTeleprogPendiente>();
        private List<LlamadaEsperada> _LlamadaEsperada = new List<LlamadaEsperada>();
        private Servicio_Telefonia _Servicio;
        private System.Timers.Timer _Timer;
        /// <summary>
        /// True while _Timer_Elapsed runs; Finalizar waits for it to clear before it stops and
        /// disposes _Timer.
        /// </summary>
        private bool _TimerBusy;
        private System.Timers.Timer _TimerLlamadas;
        private Thread _ThreadControlIP;
        /// <summary>
        /// Loop condition for ThreadIP; Finalizar sets it to true to end the loop.
        /// </summary>
        private bool _SalirThreadIP;
        private Socket _SockUDP;
        private object _MutexConexion = new object();
        private int _NVueltas;
        /// <summary>
        /// UI culture captured on the thread that calls Iniciar and applied to the background
        /// thread, so both use the same culture.
        /// </summary>
        private System.Globalization.CultureInfo _Idioma;

        /// <summary>
        /// Shared by all instances and incremented once for every line created or rebuilt; nothing
        /// in this class resets it.
        /// </summary>
        public static int PuertoBase { get; set; }

        public ATControlLineas(Servicio_Telefonia servicio)
        {
            _Servicio = servicio;

            // Both call lists start empty on construction, before any timer can read them.
            _LlamadasPendientes.Clear();
            _LlamadasEnCurso.Clear();
            try
            {
                // Recuperar las teleprogramaciones guardadas
                if (!servicio.MiConfiguracion.AutoTeleprogramacion)
                {
                    // With auto-teleprogramming off, saved state is thrown away and the file
                    // deleted, so turning the option on later starts from an empty list.
                    _ListaTeleprogramaciones = new List<Teleprogramacion>();
                    File.Delete("SAT_Teleprogramaciones.xml");
                }
                else
                {
                    _ListaTeleprogramaciones =
                        (List<Teleprogramacion>)PGObjetoSerializableXML.DeserializarFichero(typeof(List<Teleprogramacion>),
                        "SAT_Teleprogramaciones.xml");
                    foreach (Teleprogramacion tel in _ListaTeleprogramaciones)
                    {
                        // A teleprogramming saved while it was calling is set back to waiting, so
                        // it will be dialled again instead of staying stuck in the calling state.
                        if (tel.Estado == EstadoTeleprogramacion.Telefonando)
                            tel.Estado = EstadoTeleprogramacion.EsperandoTelefonear;

                        // Each restored item gets a reference back to this controller.
                        tel.ControlLineas = this;
                    }
                }
            }
            catch
            {
                // Any failure while reading or deserializing, such as a missing or malformed file,
                // leaves an empty list instead of failing construction.
                _ListaTeleprogramaciones = new List<Teleprogramacion>();
            }

            ActualizacionRecursos();

            // Comprobamos las extensiones con nombre de habitacion
            using (BDDataContext bd = new BDDataContext())
            {
                // The data context lives only for the load of room-named extensions and is
                // disposed right after.
                CargarExtensionHabitaciones(bd);
            }
        }

        //Procesar la Mac 11-22-33-44-55-66
        private string ProcesarMac(string mac)
        {
            // A 12-character MAC is only upper-cased. Otherwise two characters are taken from
            // every third position, so "11-22-33-44-55-66" reads offsets 0, 3, 6, 9, 12 and 15 and
            // gives "112233445566". Input shorter than 17 characters that is not 12 long makes
            // Substring throw ArgumentOutOfRangeException.
            if (mac.Length == 12)
                return mac.ToUpper();
            string macProcesada = "";
            for (int nPos = 0; nPos < 6; nPos++)
            {
                macProcesada += mac.Substring(nPos * 3, 2);
            }
            return macProcesada.ToUpper();
        }


        private void SerializarLista()
        {
            // Overwrites the file with the whole current list.
            PGObjetoSerializableXML.SerializarAFichero(_ListaTeleprogramaciones, "SAT_Teleprogramaciones.xml");
        }

        internal void CrearLineas(List<PAComun.ServicioTelefonia.ConfiguracionServicioTelefonia.ConfigLinea> config)
        {
            // Each configuration is created on its own; a failure is logged and the remaining
            // lines are still created.
            foreach (ConfiguracionServicioTelefonia.ConfigLinea cfg in config)
            {
                try
                {
                    CrearLinea(cfg);
                }
                catch (Exception ex)
                {
                    PGLog.LogError("Error creando linea", ex);
                }
            }
        }



        private string GetProxySIP()
        {
            string ipProxy;
            if (_Servicio.MiConfiguracion.UsarProxyLocal)
            {
                // Buscamos la IP del equipo en el que estamos
                // Filtramos para que no obtenga la 127.0.0.1
                IPAddress ipUsar = Dns.GetHostAddresses(Dns.GetHostName()).FirstOrDefault(x =>
                     x.AddressFamily == AddressFamily.InterNetwork && !x.Equals(IPAddress.Loopback));
                if (ipUsar == null)
                    ipUsar = IPAddress.Parse("127.0.0.1");

                if (string.IsNullOrEmpty(_Servicio.MiConfiguracion.IPForzada))
                    ipProxy = ipUsar.ToString();
                else
                    ipProxy = _Servicio.MiConfiguracion.IPForzada;
            }
            else
                ipProxy = _Servicio.MiConfiguracion.IPProxy;

            return ipProxy;
        }

        internal void CrearLinea(ConfiguracionServicioTelefonia.ConfigLinea config)
        {
            // TipoLinea must be a name Type.GetType can resolve, which means assembly-qualified
            // unless the type is in this assembly or mscorlib; an unresolved name gives null, and
            // CreateInstance throws ArgumentNullException, which CrearLineas logs.
            ATLinea linea = (ATLinea)Activator.CreateInstance(Type.GetType(config.TipoLinea));
            linea.Iniciar(this, config.Extension, config.Configuracion, config.GUID);

            string ipProxy = GetProxySIP();

            linea.Idioma = Thread.CurrentThread.CurrentUICulture;
            linea.IPServidor = ipProxy;
            linea.SetVolumen(_Servicio.MiConfiguracion.AmplificacionDTMF);
            linea.SetVolumenFSK(_Servicio.MiConfiguracion.AmplificacionFSK);
            // Registration comes last, after the server address, culture and DTMF/FSK volumes are
            // set; the extension fills all three identity arguments.
            linea.Registrar(ipProxy, config.Extension, config.Extension, config.Extension);
            _Lineas.Add(linea);
            PuertoBase++;
        }

        internal void ModificarLinea(ATLinea linea, ConfiguracionServicioTelefonia.ConfigLinea cfg)
        {
            // The index is taken before removal so the replacement goes into the same slot. A line
            // that is not in the list gives -1, and the Insert below then throws
            // ArgumentOutOfRangeException.
            int posLinea = Lineas.FindIndex(x => x == linea);

            EliminarLinea(linea);

            // A new instance is built from cfg; the object passed in has already been finalized
            // and removed, and only the local variable points at the new line.
            linea = (ATLinea)Activator.CreateInstance(Type.GetType(cfg.TipoLinea));
            linea.Iniciar(this, cfg.Extension, cfg.Configuracion, cfg.GUID);

            string ipProxy = GetProxySIP();

            linea.Idioma = Thread.CurrentThread.CurrentUICulture;
            linea.IPServidor = ipProxy;
            linea.SetVolumen(_Servicio.MiConfiguracion.AmplificacionDTMF);
            linea.SetVolumenFSK(_Servicio.MiConfiguracion.AmplificacionFSK);
            linea.Registrar(ipProxy, cfg.Extension, cfg.Extension, cfg.Extension);
            _Lineas.Insert(posLinea, linea);
            PuertoBase++;
            // Refreshes the window's controls so they show the new line instance.
            _Servicio.Ventana.ActualizarControles(_Servicio);
        }

        internal void EliminarLinea(ATLinea l)
        {
            // The line is finalized before it leaves the list.
            l.Finalizar();
            Lineas.Remove(l);
        }

        public void Iniciar()
        {
            // Must run on the thread whose UI culture the board thread should use.
            _Idioma = Thread.CurrentThread.CurrentUICulture;

            _SalirThreadIP = false;
            _ThreadControlIP = new Thread(ThreadIP);
            _ThreadControlIP.Start();
        }

        /// <summary>
        /// Writes one line to _Fich and flushes at once so each entry is on disk straight away;
        /// does nothing when _Fich is null.
        /// </summary>
        public static void IncluirInformacionControlPlaca(string informacion, string direccionIP = null)
        {
            if (_Fich == null)
                return;
            _Fich.WriteLine(informacion);
            _Fich.Flush();
        }


        private void ThreadIP()
        {
            ulong contador;
            try
            {
                using (var bd = new BD.BDDataContext())
                {
                    // The bind address comes from the stored configuration of the service row with
                    // ID 3, read from the database, not from MiConfiguracion.
                    ConfiguracionServicioTelefonia cfgCentral = (ConfiguracionServicioTelefonia)ExtensionBD.LeerConfiguracion(bd.PGT_Servicios.FirstOrDefault(x => x.ID == 3));
                    _SockUDP = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP);

                    // An empty or invalid IPForzada makes IPAddress.Parse throw; the catch below
                    // then leaves the loop running without UDP reception.
                    _SockUDP.Bind(new IPEndPoint(IPAddress.Parse(cfgCentral.IPForzada), 10377));

                    // Patch para poder usar hosts ptp
                    _SockUDP.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, true);
                    _SockUDP.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontRoute, true);

                }
            }
            catch (Exception ex)
            {
                PGLog.LogError("Error abriendo socket UDP", ex);
                // With no socket, each loop turn just sleeps 1 ms after updating the boards.
                _SockUDP = null;
            }
            Thread.CurrentThread.CurrentUICulture = _Idioma;
            // Counts loop turns from 1 and is used only in the activity log messages.
            contador = 1;

            IncluirInformacionControlPlaca("Se inicia el registro de actividad de las placas", null);
            while (!_SalirThreadIP)
            {
                // Logs a mark at turn 5 and at every 100th turn, so the log shows the loop is
                // still alive.
                if (contador == 5)
                {
                    IncluirInformacionControlPlaca("Ha llegado a la vuelta 5", null);
                }
                if (contador % 100 == 0)
                {
                    IncluirInformacionControlPlaca($"Ha dado {contador} vueltas", null);
                }
                try
                {
                    // Taken before the lock, so the next check measures how long the thread waited
                    // for _LineasIP.
                    DateTime _InicioControl = DateTime.Now;

                    lock (_LineasIP)
                    {
                        DateTime _FinGestion = DateTime.Now;
                        // A lock wait of one second or more is logged with both times and the turn
                        // number.
                        if ((_FinGestion - _InicioControl).TotalSeconds >= 1d)
                        {
                            IncluirInformacionControlPlaca($"Retraso por bloqueo: {(_FinGestion - _InicioControl).TotalMilliseconds} mSg ***** " +
                              $"Incio: {_InicioControl.ToString("mm:ss.fff")}/Fin:{_FinGestion.ToString("mm:ss.fff")}. Vuelta" +
                              $" {contador}", null);

                        }
                        foreach (LineaFenbeniaIP sip in _LineasIP)
                        {
                            DateTime _InicioInt = DateTime.Now;
                            // Each board is updated in turn while the lock is held; any single
                            // update over 5 ms is logged with the board's IP and connection state.
                            sip.Actualizar();
                            DateTime _FinalInt = DateTime.Now;
                            if ((_FinalInt - _InicioInt).TotalMilliseconds > 5)
                            {
                                IncluirInformacionControlPlaca($"{DateTime.Now.ToString("hh:mm:ss.fff")}" +
                                    $" ** Retraso en la actualizacion de {(_FinalInt - _InicioInt).TotalMilliseconds} msg en la placa {sip.IP} en estado {sip.TextoEstadoConectado}." +
                                    $" Vuelta {contador} ", null
                                    );
                            }
                        }
                        DateTime _FinActualizacion = DateTime.Now;
                        // The whole update pass is logged if it took one second or more.
                        if ((_FinActualizacion - _FinGestion).TotalSeconds >= 1d)
                        {
                            IncluirInformacionControlPlaca($"Retraso en la actualizacion de las lineas : " +
                              $"{(_FinActualizacion - _FinGestion).TotalMilliseconds}mSg ***** {_FinGestion.ToString("mm:ss.fff")}-" +
                              $"{_FinActualizacion.ToString("mm:ss.fff")}. Vuelta {contador}", null);
                        }
                    }

                    if (_SockUDP != null)
                    {
                        IncluirInformacionControlPlaca($"Entrando en SockUDP en vuelta {contador}", null);
                        DateTime FechaUDPInicio = DateTime.Now;
                        // Socket.Poll takes microseconds, so this waits at most 10 µs and the loop
                        // never blocks waiting for a datagram.
                        if (_SockUDP.Poll(10, SelectMode.SelectRead))
                        {
                            IncluirInformacionControlPlaca($"Entrando en SockUDP.Poll en vuelta {contador}", null);
                            EndPoint miEP = new IPEndPoint(IPAddress.Any, 0);
                            // A 512-byte buffer is read, but only a datagram of exactly 108 bytes
                            // is handled; anything else is read and dropped.
                            byte[] recivedata = new byte[512];
                            int leidos = _SockUDP.ReceiveFrom(recivedata, ref miEP);
                            IncluirInformacionControlPlaca($"Saliendo en SockUDP.ReceiveFrom en vuelta {contador}", null);
                            if (leidos == 108)
                            {
                                // Bytes 2 to 13 are read as ASCII and compared to Mac by exact,
                                // case-sensitive string equality. Every board whose Mac matches
                                // gets the whole buffer.
                                string macRecibida = Encoding.ASCII.GetString(recivedata, 2, 12);
                                foreach (LineaFenbeniaIP lineaSip in _LineasIP)
                                {
                                    if (lineaSip.Mac == macRecibida)
                                    {
                                        lineaSip.OnTramaUDP(recivedata);
                                    }
                                }
                            }
                        }
                        DateTime FechaUDP = DateTime.Now;
                        // The UDP stage is logged if it took one second or more.
                        if ( (FechaUDP-FechaUDPInicio).TotalSeconds >=1d)
                        {
                            IncluirInformacionControlPlaca($"Retraso recepción UDP: {(FechaUDP - FechaUDPInicio).TotalMilliseconds}mSg ***** " +
                                $"Inicio:{FechaUDPInicio.ToString("mm:ss.fff")}/Fin:{FechaUDP.ToString("mm:ss.fff")}. Vuelta {contador}"
                                , null);
                        }
                    }
                    else
                        Thread.Sleep(1);
                    DateTime _FinGestion1 = DateTime.Now;
                    // The whole turn, from before the lock to here, is logged if it took one
                    // second or more.
                    if ((_FinGestion1 - _InicioControl).TotalSeconds >= 1d)
                    {
                        IncluirInformacionControlPlaca($"Retraso en WHILE : {(_FinGestion1 - _InicioControl).TotalMilliseconds} mSg " +
                            $"***** Inicio:{_InicioControl.ToString("mm:ss.fff")}/Fin:{_FinGestion1.ToString("mm:ss.fff")}. Vuelta {contador}"
                            , null);
                    }

                }
                catch (Exception ex)
                {
                    // An exception in one turn is written to the console and the loop goes on with
                    // the next turn.
                    Console.WriteLine(ex.Message);
                }
                contador++;
                // Resets the counter to 1 when it reaches 1,000,000,000.
                if (contador >= 1000000000)
                    contador = 1;
            }

            IncluirInformacionControlPlaca("Saliendo de la hebra principal", null);
            // The socket is closed only once the loop has ended.
            if (_SockUDP != null) _SockUDP.Close();
        }

        public void Finalizar()
        {
            _SalirThreadIP = true;

            // Waits up to one second for ThreadIP to leave its loop, then aborts the thread.
            if (_ThreadControlIP.Join(1000) == false)
                _ThreadControlIP.Abort();

            // Boards are finalized after the polling thread is stopped.
            foreach (LineaFenbeniaIP lineaSip in _LineasIP)
            {
                lineaSip.Finalizar();
            }

            // Waits in 100 ms steps while a registration check is running.
            while (_TimerBusy)
                Thread.Sleep(100);

            _Timer.Stop();
            _Timer.Dispose();

            _TimerLlamadas.Stop();
            // Leaves one second between stopping and disposing the call timer, while a handler
            // that has already started may still be running.
            Thread.Sleep(1000);
            _TimerLlamadas.Dispose();
            // Lines are finalized last, after both timers are stopped, and the list is then
            // emptied.
            foreach (ATLinea l in _Lineas)
            {
                l.Finalizar();
            }
            _Lineas.Clear();
        }



        public void IniciaComprobacionLineas()
        {
            // The registration check fires after 300000 ms (five minutes) and call dispatch after
            // 5000 ms. With AutoReset off, each handler restarts its own timer in finally, so runs
            // of one handler never overlap and each interval counts from the end of the last run.
            _Timer = new System.Timers.Timer(300000);
            _Timer.Elapsed += _Timer_Elapsed;
            _Timer.AutoReset = false;
            _TimerBusy = false;

            _Timer.Start();

            _TimerLlamadas = new System.Timers.Timer(5000);
            _TimerLlamadas.Elapsed += _TimerLlamadas_Elapsed;
            _TimerLlamadas.AutoReset = false;

            _TimerLlamadas.Start();
        }

        private void _Timer_Elapsed(object sender, ElapsedEventArgs e)
        {

            try
            {
                _TimerBusy = true;

                // A line counts as registered only if both its Registrada flag and
                // EstaRegistrada() agree.
                bool hayRegistradas = false;
                foreach (var l in Lineas)
                {
                    if (l.Registrada && l.EstaRegistrada())
                        hayRegistradas = true;
                }

                // With at least one registered line, every line is registered again against the
                // current proxy address. A line that lost its registration (Registrada false,
                // EstabaRegistrada true) is first deregistered and has EstabaRegistrada cleared.
                if (hayRegistradas)
                {
                    string ipProxy = GetProxySIP();

                    // Miramos si hay lineas sin registrar
                    foreach (var l in Lineas)
                    {
                        if (l.Registrada == false && l.EstabaRegistrada == true)
                        {
                            l.DesRegistrar();
                            l.EstabaRegistrada = false;
                            l.Registrar(ipProxy, l.Configuracion.Extension, l.Configuracion.Extension, l.Configuracion.Extension);
                        }
                        else
                        {
                            l.Registrar(ipProxy, l.Configuracion.Extension, l.Configuracion.Extension, l.Configuracion.Extension);
                        }
                    }
                }
                else
                {
                    // With no registered line, including when the list is empty, a restart event
                    // for this service is sent to the server.
                    PGEvento_ReiniciarServicio evt = new PGEvento_ReiniciarServicio();
                    evt.IDServicio = Servicio.IDServicio;
                    Servicio.Servidor.EnviarEvento(Servicio, evt);
                }
            }
            catch { }
            finally
            {
                // Always runs, even after an exception, so the busy flag is cleared and the next
                // check is scheduled.
                _TimerBusy = false;
                _Timer.Start();
            }
        }

        private void _TimerLlamadas_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Cojemos las llamadas pendientes y las procesamos de mayor a menor prioridad, y manejamos todas las lineas libres
                List<LlamadaPendiente> ll;
                lock (_LlamadasPendientes)
                {
                    // Expired calls are dropped, then a snapshot is taken highest Prioridad first;
                    // OrderByDescending is stable, so calls of equal priority keep their insertion
                    // order.
                    _LlamadasPendientes.RemoveAll(x => (DateTime.Now - x.Fecha).TotalMinutes > _Servicio.MiConfiguracion.MinutosMaximoLlamadas);
                    ll = _LlamadasPendientes.OrderByDescending(x => x.Prioridad).ToList();
                }

                List<LlamadaPendiente> llamadasEncurso = new List<LlamadaPendiente>();
                foreach (LlamadaPendiente l in ll)
                {

                    // The first idle line in list order that implements ILlamada and accepts this
                    // call type.
                    ATLinea libre = Lineas.Where(x => x.Estado == VoIP.LineaVoIP.EstadoLinea.SIP_REPOSO && x is ILlamada && ((ILlamada)x).PuedeLlamar(l.Tipo)).FirstOrDefault();
                    PAComun.ServicioTelefonia.EfectuarLlamada.ExtensionLlamada extension = l.ExtensionDestino;
                    // If an active line is already calling or talking to this destination, the
                    // call is skipped; it stays pending and is tried again on a later tick.
                    if (_Lineas.Exists(x => x is ILlamada && x.Estado == VoIP.LineaVoIP.EstadoLinea.SIP_ACTIVA && (x as ILlamada).DarExtensionDestino() == extension.Extension))
                    {
                        PGLog.LogInfo("****************************************");
                        PGLog.LogInfo($"Ya hay una linea llamando o hablando con la extension {extension.Extension}");
                        PGLog.LogInfo("****************************************");
                        continue;
                    }


                    // Without a free line the call stays pending. continue instead of break lets a
                    // later call of another type still find a line that accepts it.
                    if (libre == null)
                    {
                        PGLog.LogInfo("*************************************************");
                        PGLog.LogInfo("NO HAY LINEAS INTERNAS LIBRES PARA HACER LLAMADAS");
                        PGLog.LogInfo("*************************************************");
                        continue;
                    }
                    // Buscamos la linea externa que origino la llamada
                    ATLinea lineaExt = Lineas.FirstOrDefault(w => w.GUID == l.LineaOrigen);

                    string textoAHablar = l.TextoLlamada;
                    string ip = Servicio.MiConfiguracion.IPCentral;
                    if (lineaExt != null)
                        lineaExt.IDLlamadaAlarma = l.IDLlamada;

                    // For a room extension, the spoken text gets the S1GM prefix, and a connected
                    // board on that extension is sent the unprefixed text.
                    if (extension.EsHabitacion)
                    {
                        textoAHablar = "S1GM" + l.TextoLlamada;
                        // Vemos si hay algún equipo corriendo en esta habitación
                        LineaFenbeniaIP lSip = _LineasIP.FirstOrDefault(x => x.Extension == extension.Extension && x.Conectada);
                        if (lSip != null)
                        {
                            // Enviamos el sigueme
                            lSip.NotificarSigueme(l.TextoLlamada);
                        }


                    }
                    // Vemos si la extension es externa
                    if (!string.IsNullOrEmpty(extension.IP))
                    {
                        ip = extension.IP;
                        textoAHablar = "S1GM" + l.TextoLargo;
                    }

                    ((ILlamada)libre).SetDatos(l.Tipo, l.IDAviso, extension.Extension, l.LineaOrigen, l.IDLlamada, textoAHablar, l.TextoLargo, l.SinAudio, extension.IDPersonaAsignada);

                    // Tratamiento de la suplantación según CentralIP

                    if (_Servicio.MiConfiguracion.TipoCentral == ConfiguracionServicioTelefonia.TipoCentralIP.DinstarDX0X)
                    {
                        string llamanteFijo = ProcesarLlamanteNEC(textoAHablar);
                        libre.SuplantarExtension(llamanteFijo);
                        if (string.IsNullOrEmpty(_Servicio.MiConfiguracion.ExtensionPuenteSaliente))
                        {
                            // Si la extension trae @ en ella no hace falta añadir el IP

                            if (extension.Extension.Contains('@'))
                                libre.Llamar("sip:" + _Servicio.MiConfiguracion.PrefijoSaliente + extension.Extension, _Servicio.MiConfiguracion.EnviarExtensionTextoAlarma ? l.ExtensionOrigen : llamanteFijo);
                            else
                                libre.Llamar("sip:" + _Servicio.MiConfiguracion.PrefijoSaliente + extension.Extension + "@" + ip, _Servicio.MiConfiguracion.EnviarExtensionTextoAlarma ? l.ExtensionOrigen : llamanteFijo );
                        }
                        else
                            // Si llamamos a una extension puente ese si que requiere @IP
                            libre.Llamar("sip:" + _Servicio.MiConfiguracion.ExtensionPuenteSaliente + "@" + ip, _Servicio.MiConfiguracion.EnviarExtensionTextoAlarma ? l.ExtensionOrigen : llamanteFijo);
                    }
                    else if (_Servicio.MiConfiguracion.TipoCentral == ConfiguracionServicioTelefonia.TipoCentralIP.GrandstreamUCM6xxx)
                    {
                        // With a Grandstream central the line shows its own extension when
                        // EnviarExtensionTextoAlarma is set, otherwise the fixed caller; the URIs
                        // are built as in the branch above.
                        string llamanteFijo = ProcesarLlamanteNEC(textoAHablar);
                        if ( _Servicio.MiConfiguracion.EnviarExtensionTextoAlarma)
                            libre.SuplantarExtension(libre.Extension);
                        else
                            libre.SuplantarExtension(llamanteFijo);
                        if (string.IsNullOrEmpty(_Servicio.MiConfiguracion.ExtensionPuenteSaliente))
                        {
                            // Si la extension trae @ en ella no hace falta añadir el IP
                            if (extension.Extension.Contains('@'))
                                libre.Llamar("sip:" + _Servicio.MiConfiguracion.PrefijoSaliente + extension.Extension, _Servicio.MiConfiguracion.EnviarExtensionTextoAlarma ? l.ExtensionOrigen : llamanteFijo);
                            else
                                libre.Llamar("sip:" + _Servicio.MiConfiguracion.PrefijoSaliente + extension.Extension + "@" + ip, _Servicio.MiConfiguracion.EnviarExtensionTextoAlarma ? l.ExtensionOrigen : llamanteFijo);
                        }
                        else
                            // Si llamamos a una extension puente ese si que requiere @IP
                            libre.Llamar("sip:" + _Servicio.MiConfiguracion.ExtensionPuenteSaliente + "@" + ip, _Servicio.MiConfiguracion.EnviarExtensionTextoAlarma ? l.ExtensionOrigen : llamanteFijo);

                    }
                    else
                    {

                        // For any other central the line shows ExtensionOrigen or the spoken text
                        // itself, and Llamar gets the same choice.
                        if (_Servicio.MiConfiguracion.EnviarExtensionTextoAlarma)
                            libre.SuplantarExtension(l.ExtensionOrigen);
                        else
                            libre.SuplantarExtension(textoAHablar);
                        if (string.IsNullOrEmpty(_Servicio.MiConfiguracion.ExtensionPuenteSaliente))
                        {
                            // Si la extension trae @ en ella no hace falta añadir el IP
                            if (extension.Extension.Contains('@'))
                                libre.Llamar("sip:" + _Servicio.MiConfiguracion.PrefijoSaliente + extension.Extension, _Servicio.MiConfiguracion.EnviarExtensionTextoAlarma ? l.ExtensionOrigen : textoAHablar);
                            else
                                libre.Llamar("sip:" + _Servicio.MiConfiguracion.PrefijoSaliente + extension.Extension + "@" + ip, _Servicio.MiConfiguracion.EnviarExtensionTextoAlarma ? l.ExtensionOrigen : textoAHablar);
                        }
                        else
                            // Si llamamos a una extension puente ese si que requiere @IP
                            libre.Llamar("sip:" + _Servicio.MiConfiguracion.ExtensionPuenteSaliente + "@" + ip, _Servicio.MiConfiguracion.EnviarExtensionTextoAlarma ? l.ExtensionOrigen : textoAHablar);
                    }

                    // The call is added both to the shared in-progress list and to the local list,
                    // which is then used to remove every dispatched call from pending.
                    lock (_LlamadasEnCurso)
                    {
                        _LlamadasEnCurso.Add(l);
                    }
                    llamadasEncurso.Add(l);

                    lock (_LlamadasPendientes)
                    {
                        // Quitamos de pendientes
                        foreach (LlamadaPendiente tq in llamadasEncurso)
                            _LlamadasPendientes.Remove(tq);
                        // Vemos si hay que eliminar las que hayan llevado mucho tiempo
                        _LlamadasPendientes.RemoveAll(x => (DateTime.Now - x.Fecha).TotalMinutes > _Servicio.MiConfiguracion.MinutosMaximoLlamadas);
                    }

                    // The expiry limit is applied to in-progress calls too, so they are dropped
                    // after MinutosMaximoLlamadas minutes.
                    lock (_LlamadasEnCurso)
                    {
                        // Vemos si hay que eliminar las que hayan llevado mucho tiempo
                        _LlamadasEnCurso.RemoveAll(x => (DateTime.Now - x.Fecha).TotalMinutes > _Servicio.MiConfiguracion.MinutosMaximoLlamadas);
                    }
                }

                // Reiniciamos las lineas libres con errores de VoIP
                foreach (ATLinea l in _Lineas.Where(x => x.ReRegistrar))
                {
                    if (l.Estado == LineaVoIP.EstadoLinea.SIP_REPOSO)
                    {
                        PGLog.LogInfo("Reiniciando línea por error de VoIP: " + l.Extension);
                        try
                        {
                            ModificarLinea(l, l.Configuracion);
                            l.ReRegistrar = false;
                        }
                        catch (Exception ex)
                        {
                            PGLog.LogError("Error reiniciando línea", ex);
                        }
                    }
                }
            }
            catch { }
            finally
            {
                // Always rearms the timer, because an exception above is swallowed and AutoReset
                // is off.
                _TimerLlamadas.Start();
            }
        }

        internal List<ATLinea> DaLineasTipo(Type tipo)
        {
            // Exact type match, so subclasses of the given type are not returned.
            return _Lineas.Where(x => x.GetType() == tipo).ToList();
        }

        internal ATLinea BuscarLineaLibre(Type tipo)
        {
            // The first idle and registered line of exactly this type, or null if there is none.
            return _Lineas.FirstOrDefault(x => x.GetType() == tipo && x.Estado == LineaVoIP.EstadoLinea.SIP_REPOSO && x.Registrada);
        }

        internal void OnMensajeAudioRecibido(SVRespuestaAudioGenerado mensaje)
        {
            // Every line gets every audio message.
            foreach (var l in Lineas)
                l.OnMensajeAudioRecibido(mensaje);
        }

        internal void OnPeticionMensajesPregrabados()
        {
            SVRespuestaMensajesPregrabados evt = new SVRespuestaMensajesPregrabados();
            // A temporary instance of each concrete ATLinea subclass in this assembly is made with
            // its parameterless constructor to collect its prerecorded messages. These instances
            // are never added to _Lineas, and all the messages go out in one response event.
            foreach (var t in Assembly.GetExecutingAssembly().GetTypes().Where(x => x.IsSubclassOf(typeof(ATLinea)) && x != typeof(ATLinea) && !x.IsAbstract))
            {
                ATLinea l = (ATLinea)Activator.CreateInstance(t);

                List<MensajePregrabado> mp = l.OnPeticionMensajesPregrabados();
                if (mp != null)
                    evt.Mensajes.AddRange(mp);
            }

            _Servicio.Servidor.EnviarEvento(_Servicio, evt);
        }

        /// <summary>
        /// These return the live lists themselves, so callers see and change the same data the
        /// timers and thread use.
        /// </summary>
        internal List<LineaFenbeniaIP> LineasIP => _LineasIP;
        internal List<ATLinea> Lineas => _Lineas;
        internal Servicio_Telefonia Servicio => _Servicio;
        internal IEnumerable<Teleprogramacion> Teleprogramaciones => _ListaTeleprogramaciones;
    }
}
