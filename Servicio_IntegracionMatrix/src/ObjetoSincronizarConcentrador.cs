/*
 * Keeps a list of network concentrators, built from database resources, in sync over one broadcast
 * UDP socket. OnIniciar opens the socket on receive port 10379, with sends going to 10378, and
 * then loads the list, which starts a background thread. That thread starts each Concentrador,
 * calls Actualizar on all of them about once a second, and reloads the list from the database
 * about every 120 seconds, adding, updating or dropping entries by Identificador. Each
 * concentrator holds this object as its ComunicacionUDP, so it can reach the public request
 * methods. Each of those builds a 108-byte frame with two command bytes and the MAC from offset 2,
 * broadcasts it, and matches replies on the same command bytes and MAC. OnFinalizar stops the
 * thread before it closes the socket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using BD;
using PAComun;
using PGNucleo;

namespace Servicio_IntegracionMatrix
{
    /// <summary>
    /// Every Concentrador gets this instance as its ComunicacionUDP. The request methods below all
    /// share the single _SocketUDP, and any datagram on the port can reach any of them.
    /// </summary>
    internal class ObjetoSincronizarConcentrador : ComunicacionUDP
    {
        /// <summary>
        /// Resource type IDs used to filter REC_Recursos. MatrixPlus and MatrixController rows
        /// become concentrators directly; reader terminals become concentrators only when a child
        /// reader qualifies.
        /// </summary>
        private const int TIPORECURSO_MatrixPlus = -20;
        private const int TIPORECURSO_MatrixController = -49;
        private const int TIPORECURSO_MatrixPlusReader = -44;
        /// <summary>
        /// Reader types looked for under a MatrixPlusReader terminal. The terminal is kept if any
        /// of them has an Accion other than NoSeRealizanAccionesConTarjetas.
        /// </summary>
        private const int TIPORECURSO_RFID_Accesos = -17;
        private const int TIPORECURSO_RFID_AccesosMano = -23;
        private const int TIPORECURSO_RFID_Fenbenia = -11;
        private const int TIPORECURSO_NuevoTerminalIP = -500;
        private const int TIPORECURSO_TerminalIP2 = -516;
        /// <summary>
        /// Reader types looked for under a NuevoTerminalIP or TerminalIP2 terminal. The terminal is
        /// kept if any of them has an IDZona.
        /// </summary>
        private const int TIPORECURSO_RFID_NFC = -21;
        private const int TIPORECURSO_RFID_NFCPRO = -22;
        private const int TIPORECURSO_RFID_MINIPROX2 = -24;
        /// <summary>
        /// Overall limit in seconds for VerificarIP's wait. Requests repeat every 10 seconds within
        /// it, which gives at most about 26 resends.
        /// </summary>
        private const double TIMEOUT_SEGUNDOS_VERIFICACION_IP_INICIAL = 260;

        /// <summary>
        /// Single socket for all sends and receives. It is null before OnIniciar and after
        /// OnFinalizar.
        /// </summary>
        Socket  _SocketUDP;
        /// <summary>
        /// Local port bound for replies (10379) and remote port for broadcasts (10378). Both are
        /// set in OnIniciar before the socket is opened.
        /// </summary>
        int _PuertoUDPRecepcion;
        int _PuertoUDPEmision;

        /// <summary>
        /// Live list enumerated by the worker thread. Additions, removals and address updates
        /// during reloads are made under lock(Concentradores).
        /// </summary>
        public List<Concentrador> Concentradores;
        /// <summary>
        /// Set by OnIniciar. Nearly every method reports through it, so none of them may run before
        /// OnIniciar.
        /// </summary>
        NotificadorInterfaz _Notificador;
        /// <summary>
        /// Worker thread running DoWork. Iniciar replaces it and Finalizar waits on it.
        /// </summary>
        Thread _Hebra;
        /// <summary>
        /// Closes the socket and clears the field. A second call finds null and does nothing.
        /// </summary>
        private void FinalizarComunicacionUDP()
        {
            if (_SocketUDP != null)
                _SocketUDP.Close();
            _SocketUDP = null;
        }
        private void IniciarComunicacionUDP()
        {
            // Any existing socket is closed first so the receive port is free again; binding a
            // second socket to the same port would throw.
            if (_SocketUDP!=null)
                _SocketUDP.Close();
            _SocketUDP = null;            
            //----------------------------------------
            _SocketUDP = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // Broadcast must be enabled because EnviarUDP always sends to the configured broadcast
            // address.
            _SocketUDP.EnableBroadcast = true;
            // Bound on all local interfaces, so replies arriving at port 10379 from any
            // concentrator are received here.
            _SocketUDP.Bind(new IPEndPoint(IPAddress.Any, _PuertoUDPRecepcion)); // Al puerto del concentrador
        }
        /// <summary>
        /// Broadcasts the frame to Concentrador.Configuracion.DireccionBroadcast on the send port.
        /// The address string is parsed again on every call.
        /// </summary>
        private void EnviarUDP(byte[] buffer)
        {
            try
            {
                _SocketUDP.SendTo(buffer, new IPEndPoint(IPAddress.Parse(Concentrador.Configuracion.DireccionBroadcast), _PuertoUDPEmision));
            }
            catch (Exception e)
            {
                // Parse and send errors are logged and swallowed. Callers learn of a failed send
                // only when no matching reply arrives before their own timeout.
                Console.WriteLine("¡¡¡¡¡ eXCePCióN en SendTo !!!");
                Console.WriteLine(e.Message);
                PGLog.LogError("Error EnviarUDP", e);
            }
        }
        /// <summary>
        /// Gathers datagrams until 108 bytes are collected, joining short ones and cutting the last
        /// to the space left. For example, two 60-byte datagrams give the first 60 plus 48 bytes of
        /// the second. It polls Available without sleeping and returns null once the elapsed
        /// seconds component exceeds 4, so it waits about five seconds at most.
        /// </summary>
        private byte[] RecibirUDP()
        {
            DateTime antes = DateTime.Now;
            byte[] totalRecepcion = new byte[108];
            byte[] recepcion = new byte[108];
            int n = 0;
            int totaln = 0;
            // The sender endpoint is filled by ReceiveFrom but never checked. Any datagram on the
            // port is accepted, so callers filter by command bytes and MAC.
            EndPoint ep = new IPEndPoint(IPAddress.Any, 0);
            while (totaln < 108)
            {
                if (_SocketUDP.Available != 0)
                {
                    n = _SocketUDP.ReceiveFrom(recepcion, ref ep);
                    // Clamping to the space left keeps Array.Copy inside totalRecepcion when the
                    // datagrams add up to more than 108 bytes.
                    n = Math.Min(n, totalRecepcion.Length - totaln);
                    Array.Copy(recepcion, 0, totalRecepcion, totaln, n);
                    totaln += n;
                }
                if ((DateTime.Now - antes).Seconds > 4)
                    return null;
            }
            // Only a complete 108-byte buffer is returned; a partial one is discarded on timeout.
            return totalRecepcion;
        }
        /// <summary>
        /// Must run first. It stores the notifier, also in the static Concentrador.Notificador
        /// shared by all concentrators, fixes the ports, opens the socket and loads the list, which
        /// starts the worker thread.
        /// </summary>
        public void OnIniciar(NotificadorInterfaz notificador)
        {
            _Notificador = notificador;

            Concentrador.Notificador = _Notificador;

            _Notificador.Evento("", "", "Se inicia el servicio de integración con concentrador IP");
            _PuertoUDPRecepcion = 10379;
            _PuertoUDPEmision = 10378;

            // The socket is opened before the list is loaded because loading starts the thread.
            // The concentrators it starts hold this object and can reach the methods that use the
            // socket.
            IniciarComunicacionUDP();
            IniciarListaConcentradores();
        }
        /// <summary>
        /// Finalizar waits until DoWork has exited, and only then is the socket closed. _Hebra must
        /// already have been started by OnIniciar.
        /// </summary>
        public void OnFinalizar()
        {
            _Notificador.Evento("", "", "Finaliza el servicio de comunicación con concentrador IP");
            Finalizar();
            FinalizarComunicacionUDP();
        }
        /// <summary>
        /// El número de versión pasa a ser un "entero" que lo componen los 3 números de versión estándar, y a 
        /// tres dígitos por número, siendo el mínimo 100. En caso de error devolvemos 100.
        /// </summary>
        /// <param name="numeroVersion"></param>
        /// <returns></returns>
        private int GetNumeroVersion(string numeroVersion)
        {
            // A null or empty version gives 100.
            if (string.IsNullOrEmpty(numeroVersion))
                return 100;
            // Dots are dropped and the parts joined: "1.2.3" becomes "123" and returns 123,
            // "1.10.2" returns 1102, and "2.0" returns 20. A non-digit part, or a joined value
            // beyond int range, fails TryParse and returns 100.
            string[] bloques = numeroVersion.Split('.');
            string bloqueConcatenado = "";
            for (int i = 0; i < bloques.Count(); i++)
                bloqueConcatenado += bloques[i];
            int valor;
            if (!int.TryParse(bloqueConcatenado, out valor))
                return 100;
            return valor;
        }
        /// <summary>
        /// Cargar la lista de concentradores que se tienen que sincronizar, carga 
        /// de BD durante la inicialización del servicio.
        /// </summary>
        private void IniciarListaConcentradores()
        {
            // The list is replaced rather than cleared. It is filled before the thread starts, so
            // no lock is taken here.
            Concentradores = new List<Concentrador>();

            // Enviar mensaje
            _Notificador.Evento("", "", "Cargando la lista de concentradores");

            // One data context serves every query. It is disposed after Iniciar has started the
            // thread.
            using (BDDataContext bd = new BDDataContext())
            {
                foreach (REC_Recurso recurso in bd.REC_Recursos.Where(r => r.IDTipoRecurso == TIPORECURSO_MatrixPlus || r.IDTipoRecurso == TIPORECURSO_MatrixController))
                {
                    Concentrador concentrador = new Concentrador();
                    // MatrixPlus rows are read as NX0410 and get VersionHardware 0 and a version
                    // from VersionFW. MatrixController rows are read as NX0346 and get
                    // VersionHardware 1 and NumeroVersion 0. Each cast throws if the stored
                    // configuration is another type, and the exception leaves this method.
                    if (recurso.IDTipoRecurso == TIPORECURSO_MatrixPlus)
                    {
                        PAComun.ConfiguracionRecursosXML.NX0410 nx0410 = (PAComun.ConfiguracionRecursosXML.NX0410)(recurso.LeerConfiguracion());
                        concentrador.Identificador = recurso.ID;
                        concentrador.DireccionMAC = nx0410.DireccionMAC;
                        concentrador.DireccionIP = nx0410.DireccionIP;
                        concentrador.MascaraRed = nx0410.MascaraRed;
                        concentrador.Gateway = nx0410.Gateway;
                        concentrador.Configurado = nx0410.Configurado;
                        concentrador.ConfiguradoCOM = nx0410.ConfiguradoCOM;
                        concentrador.NumeroVersion = this.GetNumeroVersion(nx0410.VersionFW);
                        // Each concentrator keeps this object so it can send its requests through
                        // the shared socket.
                        concentrador.ComunicacionUDP = this;
                        concentrador.VersionHardware = 0;
                    }
                    else
                    {
                        PAComun.ConfiguracionRecursosXML.NX0346 nx0346 = (PAComun.ConfiguracionRecursosXML.NX0346)(recurso.LeerConfiguracion());
                        concentrador.Identificador = recurso.ID;
                        concentrador.DireccionMAC = nx0346.DireccionMAC;
                        concentrador.DireccionIP = nx0346.DireccionIP;
                        concentrador.MascaraRed = nx0346.MascaraRed;
                        concentrador.Gateway = nx0346.Gateway;
                        concentrador.Configurado = nx0346.Configurado;
                        concentrador.ConfiguradoCOM = nx0346.ConfiguradoCOM;
                        concentrador.NumeroVersion = 0;
                        concentrador.ComunicacionUDP = this;
                        concentrador.VersionHardware = 1;
                    }
                    Concentradores.Add(concentrador);
                }
                // NX0015
                foreach (REC_Recurso terminalIP in bd.REC_Recursos.Where(x => x.IDTipoRecurso == TIPORECURSO_MatrixPlusReader))
                {
                    // A MatrixPlusReader terminal is added only if at least one child reader of
                    // the three access types has an Accion other than
                    // NoSeRealizanAccionesConTarjetas. A reader counts as a child when its
                    // IDRecursoPadre equals the terminal ID.
                    bool configurar = false;
                    foreach (REC_Recurso lectorRFID in bd.REC_Recursos.Where(x => x.IDTipoRecurso == TIPORECURSO_RFID_Accesos || x.IDTipoRecurso == TIPORECURSO_RFID_AccesosMano || x.IDTipoRecurso == TIPORECURSO_RFID_Fenbenia).Where(x => x.IDRecursoPadre == terminalIP.ID))
                    {
                        // The flag is checked at the start of the next iteration. The scan
                        // therefore stops after the first qualifying reader without reading the
                        // remaining configurations.
                        if (configurar)
                            break;
                        if (lectorRFID.IDTipoRecurso == TIPORECURSO_RFID_Accesos)
                        {
                            PAComun.ConfiguracionRecursosXML.Lector_RFID_NX0125 lector_rfid = (PAComun.ConfiguracionRecursosXML.Lector_RFID_NX0125)(lectorRFID.LeerConfiguracion());
                            configurar |= lector_rfid.Accion != PAComun.ConfiguracionRecursosXML.Lector_RFID_NX0125.AccionTarjeta.NoSeRealizanAccionesConTarjetas;
                        }
                        else if (lectorRFID.IDTipoRecurso == TIPORECURSO_RFID_AccesosMano)
                        {
                            PAComun.ConfiguracionRecursosXML.Lector_RFID_NX0126 lector_rfid_mano = (PAComun.ConfiguracionRecursosXML.Lector_RFID_NX0126)(lectorRFID.LeerConfiguracion());
                            configurar |= lector_rfid_mano.Accion != PAComun.ConfiguracionRecursosXML.Lector_RFID_NX0125.AccionTarjeta.NoSeRealizanAccionesConTarjetas;
                        }
                        else if (lectorRFID.IDTipoRecurso == TIPORECURSO_RFID_Fenbenia)
                        {
                            PAComun.ConfiguracionRecursosXML.Lector_RFID_Fenbenia lector_rfid = (PAComun.ConfiguracionRecursosXML.Lector_RFID_Fenbenia)(lectorRFID.LeerConfiguracion());
                            configurar |= lector_rfid.Accion != PAComun.ConfiguracionRecursosXML.Lector_RFID_Fenbenia.AccionTarjeta.NoSeRealizanAccionesConTarjetas;
                        }
                    }
                    if (configurar)
                    {
                        Concentrador concentrador = new Concentrador();

                        // Reader terminals are read as NX0015 and get VersionHardware 2. They
                        // start with Configurado false and ConfiguradoCOM true, and take their
                        // version from VersionFW.
                        PAComun.ConfiguracionRecursosXML.NX0015 nx0015 = (PAComun.ConfiguracionRecursosXML.NX0015)(terminalIP.LeerConfiguracion());
                        concentrador.Identificador = terminalIP.ID;
                        concentrador.DireccionMAC = nx0015.Mac;
                        concentrador.DireccionIP = nx0015.IP;
                        concentrador.MascaraRed = nx0015.Mascara;
                        concentrador.Gateway = nx0015.Gateway;
                        concentrador.Configurado = false;
                        concentrador.ConfiguradoCOM = true;
                        concentrador.NumeroVersion = this.GetNumeroVersion(nx0015.VersionFW);
                        concentrador.ComunicacionUDP = this;
                        concentrador.VersionHardware = 2;
                        Concentradores.Add(concentrador);
                    }
                }
                // NewTerminalIP
                foreach (REC_Recurso terminalIP in bd.REC_Recursos.Where(x => x.IDTipoRecurso == TIPORECURSO_NuevoTerminalIP || x.IDTipoRecurso == TIPORECURSO_TerminalIP2))
                {
                    // A new terminal qualifies when any child NFC, NFCPRO or MINIPROX2 reader has
                    // an IDZona. The loop body runs only for the first match.
                    bool configurar = false;
                    foreach (REC_Recurso lectorRFID in bd.REC_Recursos.Where(x => (x.IDTipoRecurso == TIPORECURSO_RFID_NFC || x.IDTipoRecurso == TIPORECURSO_RFID_NFCPRO || x.IDTipoRecurso == TIPORECURSO_RFID_MINIPROX2)).Where(x => x.IDRecursoPadre == terminalIP.ID).Where(x => x.IDZona.HasValue))
                    {
                        configurar = true;
                        break;
                    }
                    if (configurar)
                    {
                        Concentrador concentrador = new Concentrador();

                        // Read as NewTerminalIP, with VersionHardware 3, NumeroVersion fixed at 1,
                        // Configurado false and ConfiguradoCOM true.
                        PAComun.ConfiguracionRecursosXML.NewTerminalIP xml = (PAComun.ConfiguracionRecursosXML.NewTerminalIP)(terminalIP.LeerConfiguracion());
                        concentrador.Identificador = terminalIP.ID;
                        concentrador.DireccionMAC = xml.DireccionMAC;
                        concentrador.DireccionIP = xml.DireccionIP;
                        concentrador.MascaraRed = xml.MascaraIP;
                        concentrador.Gateway = xml.Gateway;
                        concentrador.Configurado = false;
                        concentrador.ConfiguradoCOM = true;
                        concentrador.NumeroVersion = 1;
                        concentrador.ComunicacionUDP = this;
                        concentrador.VersionHardware = 3;
                        Concentradores.Add(concentrador);
                    }
                }
                // Starts the worker thread, which then calls Iniciar on every concentrator added
                // above.
                Iniciar();
            }
        }
        /// <summary>
        /// Counted in DoWork's one-second rounds; after 120 rounds the list is reloaded from the
        /// database.
        /// </summary>
        private int _SegundosBuscarNuevosConcentradores = 120;
        /// <summary>
        /// Comprobar los datos de los concentradores que se están sincronizando con la 
        /// lista de concentradores de la BD, crear, cambiar, eliminar... concentradores
        /// </summary>
        private void ActualizarListaConcentradores()
        {
            // Enviar mensaje
            _Notificador.Evento("", "", "Actualizando la lista de concentradores");

            // Every entry is first marked Procesado false. Each qualifying database resource then
            // marks its entry true, adding and starting a new Concentrador when no entry has its
            // Identificador. Whatever is still false at the end is removed, so a terminal whose
            // readers no longer qualify is removed too.
            string mensaje;
            using (BDDataContext bd = new BDDataContext())
            {
                // Marcar los concentradores que hay cargados y que ya no hay que procesar
                foreach (Concentrador concentrador in Concentradores.ToList())
                    concentrador.Procesado = false;

                // For MatrixPlus, a fresh object is built from NX0410 for comparison. It is kept
                // only if no existing entry has its ID.
                foreach (REC_Recurso recurso in bd.REC_Recursos.Where(r => r.IDTipoRecurso == TIPORECURSO_MatrixPlus))
                {
                    Concentrador matrix = new Concentrador();

                    PAComun.ConfiguracionRecursosXML.NX0410 nx0410 = (PAComun.ConfiguracionRecursosXML.NX0410)(recurso.LeerConfiguracion());
                    matrix.Identificador = recurso.ID;
                    matrix.DireccionMAC = nx0410.DireccionMAC;
                    matrix.DireccionIP = nx0410.DireccionIP;
                    matrix.MascaraRed = nx0410.MascaraRed;
                    matrix.Gateway = nx0410.Gateway;
                    matrix.Configurado = nx0410.Configurado;
                    matrix.ConfiguradoCOM = nx0410.ConfiguradoCOM;
                    matrix.NumeroVersion = this.GetNumeroVersion(nx0410.VersionFW);
                    matrix.Procesado = true;
                    // Buscar en la lista de concentradores
                    Concentrador concentrador = Concentradores.FirstOrDefault(x => x.Identificador == matrix.Identificador);
                    // Si no existe se crea y se inicia
                    if (concentrador == null)
                    {
                        matrix.ComunicacionUDP = this;
                        lock (Concentradores)
                            Concentradores.Add(matrix);
                        // New entries are started here because DoWork starts only the entries
                        // present when the thread begins.
                        matrix.Iniciar();
                    }
                    else // Si no se comprueban los valores
                        if (concentrador != null)
                        {
                            concentrador.Procesado = true;
                            // Only MAC, IP, mask and gateway are compared; a changed firmware
                            // version alone does not update the entry.
                            if (matrix.DireccionMAC != concentrador.DireccionMAC || matrix.DireccionIP != concentrador.DireccionIP || matrix.MascaraRed != concentrador.MascaraRed || matrix.Gateway != concentrador.Gateway)
                            {
                                lock (Concentradores)
                                {
                                    concentrador.DireccionMAC = matrix.DireccionMAC;
                                    concentrador.DireccionIP = matrix.DireccionIP;
                                    concentrador.MascaraRed = matrix.MascaraRed;
                                    concentrador.Gateway = matrix.Gateway;
                                    // Both configured flags are cleared along with copying the new
                                    // addresses. CambiarEstado runs after the lock is released.
                                    concentrador.ConfiguradoCOM = false;
                                    concentrador.Configurado = false;
                                    concentrador.NumeroVersion = this.GetNumeroVersion(nx0410.VersionFW);
                                }
                                concentrador.CambiarEstado();
                            }
                        }
                }
                // For MatrixController the steps are the same as for MatrixPlus, with
                // VersionHardware 1 and NumeroVersion 1 here (the initial load uses 0).
                foreach (REC_Recurso recurso in bd.REC_Recursos.Where(r => r.IDTipoRecurso == TIPORECURSO_MatrixController))
                {
                    Concentrador matrix = new Concentrador();

                    PAComun.ConfiguracionRecursosXML.NX0346 nx0346 = (PAComun.ConfiguracionRecursosXML.NX0346)(recurso.LeerConfiguracion());
                    matrix.Identificador = recurso.ID;
                    matrix.DireccionMAC = nx0346.DireccionMAC;
                    matrix.DireccionIP = nx0346.DireccionIP;
                    matrix.MascaraRed = nx0346.MascaraRed;
                    matrix.Gateway = nx0346.Gateway;
                    matrix.Configurado = nx0346.Configurado;
                    matrix.ConfiguradoCOM = nx0346.ConfiguradoCOM;
                    matrix.NumeroVersion = 1;
                    matrix.Procesado = true;
                    matrix.VersionHardware = 1;

                    // Buscar en la lista de concentradores
                    Concentrador concentrador = Concentradores.FirstOrDefault(x => x.Identificador == matrix.Identificador);
                    // Si no existe se crea y se inicia
                    if (concentrador == null)
                    {
                        matrix.ComunicacionUDP = this;
                        lock (Concentradores)
                            Concentradores.Add(matrix);
                        matrix.Iniciar();
                    }
                    else // Si no se comprueban los valores
                        if (concentrador != null)
                        {
                            concentrador.Procesado = true;
                            if (matrix.DireccionMAC != concentrador.DireccionMAC || matrix.DireccionIP != concentrador.DireccionIP || matrix.MascaraRed != concentrador.MascaraRed || matrix.Gateway != concentrador.Gateway)
                            {
                                lock (Concentradores)
                                {
                                    concentrador.DireccionMAC = matrix.DireccionMAC;
                                    concentrador.DireccionIP = matrix.DireccionIP;
                                    concentrador.MascaraRed = matrix.MascaraRed;
                                    concentrador.Gateway = matrix.Gateway;
                                    concentrador.ConfiguradoCOM = false;
                                    concentrador.Configurado = false;
                                    concentrador.NumeroVersion = 1;
                                }
                                concentrador.CambiarEstado();
                            }
                        }
                }

                // NX0015
                foreach (REC_Recurso terminalIP in bd.REC_Recursos.Where(x => x.IDTipoRecurso == TIPORECURSO_MatrixPlusReader))
                {
                    // Uses the same qualifying rule as the initial load. A terminal that does not
                    // qualify builds no entry, so it is removed at the end.
                    bool configurar = false;
                    foreach (REC_Recurso lectorRFID in bd.REC_Recursos.Where(x => x.IDTipoRecurso == TIPORECURSO_RFID_Accesos || x.IDTipoRecurso == TIPORECURSO_RFID_AccesosMano || x.IDTipoRecurso == TIPORECURSO_RFID_Fenbenia).Where(x => x.IDRecursoPadre == terminalIP.ID))
                    {
                        if (configurar)
                            break;
                        if (lectorRFID.IDTipoRecurso == TIPORECURSO_RFID_Accesos)
                        {
                            PAComun.ConfiguracionRecursosXML.Lector_RFID_NX0125 lector_rfid = (PAComun.ConfiguracionRecursosXML.Lector_RFID_NX0125)(lectorRFID.LeerConfiguracion());
                            configurar |= lector_rfid.Accion != PAComun.ConfiguracionRecursosXML.Lector_RFID_NX0125.AccionTarjeta.NoSeRealizanAccionesConTarjetas;
                        }
                        else if (lectorRFID.IDTipoRecurso == TIPORECURSO_RFID_AccesosMano)
                        {
                            PAComun.ConfiguracionRecursosXML.Lector_RFID_NX0126 lector_rfid_mano = (PAComun.ConfiguracionRecursosXML.Lector_RFID_NX0126)(lectorRFID.LeerConfiguracion());
                            configurar |= lector_rfid_mano.Accion != PAComun.ConfiguracionRecursosXML.Lector_RFID_NX0125.AccionTarjeta.NoSeRealizanAccionesConTarjetas;
                        }
                        else if (lectorRFID.IDTipoRecurso == TIPORECURSO_RFID_Fenbenia)
                        {
                            PAComun.ConfiguracionRecursosXML.Lector_RFID_Fenbenia lector_rfid = (PAComun.ConfiguracionRecursosXML.Lector_RFID_Fenbenia)(lectorRFID.LeerConfiguracion());
                            configurar |= lector_rfid.Accion != PAComun.ConfiguracionRecursosXML.Lector_RFID_Fenbenia.AccionTarjeta.NoSeRealizanAccionesConTarjetas;
                        }
                    }
                    // An existing NX0015 entry whose addresses changed only gets the four address
                    // fields copied and NumeroVersion set to 2. Its configured flags stay as they
                    // are and CambiarEstado is not called.
                    if (configurar)
                    {
                        Concentrador matrix = new Concentrador();

                        PAComun.ConfiguracionRecursosXML.NX0015 nx0015 = (PAComun.ConfiguracionRecursosXML.NX0015)(terminalIP.LeerConfiguracion());
                        matrix.Identificador = terminalIP.ID;
                        matrix.DireccionMAC = nx0015.Mac;
                        matrix.DireccionIP = nx0015.IP;
                        matrix.MascaraRed = nx0015.Mascara;
                        matrix.Gateway = nx0015.Gateway;
                        matrix.Configurado = false;
                        matrix.ConfiguradoCOM = true;
                        matrix.NumeroVersion = this.GetNumeroVersion(nx0015.VersionFW);
                        matrix.ComunicacionUDP = this;
                        matrix.VersionHardware = 2;
                        matrix.Procesado = true;

                        // Buscar en la lista de concentradores
                        Concentrador concentrador = Concentradores.FirstOrDefault(x => x.Identificador == matrix.Identificador);
                        // Si no existe se crea y se inicia
                        if (concentrador == null)
                        {
                            matrix.ComunicacionUDP = this;
                            lock (Concentradores)
                                Concentradores.Add(matrix);
                            matrix.Iniciar();
                        }
                        else // Si no se comprueban los valores
                            if (concentrador != null)
                            {
                                concentrador.Procesado = true;
                                if (matrix.DireccionMAC != concentrador.DireccionMAC || matrix.DireccionIP != concentrador.DireccionIP || matrix.MascaraRed != concentrador.MascaraRed || matrix.Gateway != concentrador.Gateway)
                                {
                                    lock (Concentradores)
                                    {
                                        concentrador.DireccionMAC = matrix.DireccionMAC;
                                        concentrador.DireccionIP = matrix.DireccionIP;
                                        concentrador.MascaraRed = matrix.MascaraRed;
                                        concentrador.Gateway = matrix.Gateway;
                                    }
                                    concentrador.NumeroVersion = 2;
                                }
                            }
                    }
                }

                // NewTerminalIP
                foreach (REC_Recurso terminalIP in bd.REC_Recursos.Where(x => x.IDTipoRecurso == TIPORECURSO_NuevoTerminalIP || x.IDTipoRecurso == TIPORECURSO_TerminalIP2))
                {
                    // New terminals follow the NX0015 pattern. A changed address copies the fields
                    // and sets NumeroVersion to 1, with no flag reset and no CambiarEstado.
                    bool configurar = false;
                    foreach (REC_Recurso lectorRFID in bd.REC_Recursos.Where(x => (x.IDTipoRecurso == TIPORECURSO_RFID_NFC || x.IDTipoRecurso == TIPORECURSO_RFID_NFCPRO || x.IDTipoRecurso == TIPORECURSO_RFID_MINIPROX2)).Where(x => x.IDRecursoPadre == terminalIP.ID).Where(x => x.IDZona.HasValue))
                    {
                        configurar = true;
                        break;
                    }    
                    if (configurar)
                    {
                        Concentrador matrix = new Concentrador();

                        PAComun.ConfiguracionRecursosXML.NewTerminalIP xml = (PAComun.ConfiguracionRecursosXML.NewTerminalIP)(terminalIP.LeerConfiguracion());
                        matrix.Identificador = terminalIP.ID;
                        matrix.DireccionMAC = xml.DireccionMAC;
                        matrix.DireccionIP = xml.DireccionIP;
                        matrix.MascaraRed = xml.MascaraIP;
                        matrix.Gateway = xml.Gateway;
                        matrix.Configurado = false;
                        matrix.ConfiguradoCOM = true;
                        matrix.NumeroVersion = 1;
                        matrix.ComunicacionUDP = this;
                        matrix.VersionHardware = 3;
                        matrix.Procesado = true;

                        // Buscar en la lista de concentradores
                        Concentrador concentrador = Concentradores.FirstOrDefault(x => x.Identificador == matrix.Identificador);
                        // Si no existe se crea y se inicia
                        if (concentrador == null)
                        {
                            matrix.ComunicacionUDP = this;
                            lock (Concentradores)
                                Concentradores.Add(matrix);
                            matrix.Iniciar();
                        }
                        else // Si no se comprueban los valores
                            if (concentrador != null)
                            {
                                concentrador.Procesado = true;
                                if (matrix.DireccionMAC != concentrador.DireccionMAC || matrix.DireccionIP != concentrador.DireccionIP || matrix.MascaraRed != concentrador.MascaraRed || matrix.Gateway != concentrador.Gateway)
                                {
                                    lock (Concentradores)
                                    {
                                        concentrador.DireccionMAC = matrix.DireccionMAC;
                                        concentrador.DireccionIP = matrix.DireccionIP;
                                        concentrador.MascaraRed = matrix.MascaraRed;
                                        concentrador.Gateway = matrix.Gateway;
                                    }
                                    concentrador.NumeroVersion = 1;
                                }
                            }
                    }
                }

                // Quitar los concentradores ya eliminados, tienen el procesado a false
                foreach (Concentrador concentrador in Concentradores.ToList())
                    if (!concentrador.Procesado)
                    {
                        // The message is fixed text; MAC and IP reach the event as separate
                        // arguments. Removal only drops the entry from the list, and nothing is
                        // called on the removed Concentrador here.
                        mensaje = string.Format("Eliminado un concentrador", concentrador.DireccionMAC, concentrador.DireccionIP);
                        _Notificador.Evento(concentrador.DireccionMAC, concentrador.DireccionIP, mensaje);

                        lock (Concentradores)
                        {
                            Concentradores.Remove(concentrador);
                        }
                    }
                return;
            }
        }

        // Verificar IPInicial
        public bool VerificarIP(Concentrador matrix)
        {
            // Sends request bytes 48, 51 with the BDireccionMAC bytes at offset 2 and waits for a
            // reply with the same two bytes and MAC. It then requires the ASCII DireccionIP to
            // appear from reply offset 16. Returns false when no reply comes or on the first
            // differing byte.
            string strMac = matrix.BDireccionMAC;
            byte[] bMAC = Encoding.ASCII.GetBytes(strMac);
            byte[] bIPConfigurada = Encoding.ASCII.GetBytes(matrix.DireccionIP);

            byte[] buffer = new byte[108];
            byte[] recepcion = null;
            buffer = new byte[108];
            buffer[0] = 48;
            buffer[1] = 51;
            Array.Copy(bMAC, 0, buffer, 2, (int)(bMAC.Length));
            // Waits 3 seconds before the first send, then resends every 10 seconds until 260
            // seconds have passed.
            Thread.Sleep(3000);
            EnviarUDP(buffer);

            DateTime tInicio = DateTime.Now;
            DateTime tDesde = DateTime.Now;

            _Notificador.Evento(matrix.DireccionMAC, matrix.DireccionIP, "Solicitando dirección IP del concentrador");
            while (true)
            {
                if ((DateTime.Now - tInicio).TotalSeconds > TIMEOUT_SEGUNDOS_VERIFICACION_IP_INICIAL)
                    break;

                if ((DateTime.Now - tDesde).TotalSeconds > 10)
                {
                    EnviarUDP(buffer);
                    tDesde = DateTime.Now;
                    _Notificador.Evento(matrix.DireccionMAC, matrix.DireccionIP, "Solicitando dirección IP del concentrador");
                }
                // Each RecibirUDP call blocks up to about 5 seconds, so the resend and overall
                // limits are checked only between receive attempts.
                recepcion = RecibirUDP();
                if (recepcion != null)
                    if(recepcion[0] ==48)
                        if (recepcion[1] == 51)
                        {
                            bool diferencia = false;
                            // Every sent MAC byte is compared. A reply for another MAC is ignored
                            // and the loop keeps waiting.
                            for (int i = 0; i < bMAC.Length; i++)
                                if (bMAC[i] != recepcion[2 + i])
                                    diferencia = true;
                            if (!diferencia)
                                break;
                        }
            }
            // recepcion is null only when the last receive attempt timed out.
            if (recepcion == null)
            {
                _Notificador.Evento(matrix.DireccionMAC, matrix.DireccionIP, "????????????????????????????????????????????");
                _Notificador.Evento(matrix.DireccionMAC, matrix.DireccionIP, "No se ha recibido la direccion IP del concentrador");
                _Notificador.Evento(matrix.DireccionMAC, matrix.DireccionIP, "????????????????????????????????????????????");
                return false;
            }

            // Compara las IP
            for (int i = 0; i < bIPConfigurada.Length; i++)
            {
                if (bIPConfigurada[i] != recepcion[16 + i])
                {
                    _Notificador.Evento(matrix.DireccionMAC, matrix.DireccionIP, "????????????????????????????????????????????????????????");
                    _Notificador.Evento(matrix.DireccionMAC, matrix.DireccionIP, "Resultado negativo en la verificación de la IP del concentrador");
                    _Notificador.Evento(matrix.DireccionMAC, matrix.DireccionIP, "????????????????????????????????????????????????????????");
                    return false;
                }
            }
            _Notificador.Evento(matrix.DireccionMAC, matrix.DireccionIP, "Resultado positivo en la verificación de la IP del concentrador");
            return true;
        }
        /// <summary>
        /// Sends command bytes 48, 48 with the MAC and does not wait for a reply. It then blocks
        /// the calling thread for 60 seconds.
        /// </summary>
        public void ResetearNX0410(Concentrador matrix)
        {
            byte[] buffer = new byte[108];
            string strMac = matrix.BDireccionMAC;
            byte[] bMAC = Encoding.ASCII.GetBytes(strMac);
            byte[] bIPConfigurada = Encoding.ASCII.GetBytes(matrix.DireccionIP);

            buffer = new byte[108];
            buffer[0] = 48;
            buffer[1] = 48;
            Array.Copy(bMAC, 0, buffer, 2, (int)(bMAC.Length));
            EnviarUDP(buffer);

            _Notificador.Evento(matrix.DireccionMAC, matrix.DireccionIP, "Reseteo del concentrador");
            // ConfigurarCOM calls VerificarIP right after this, so the pause is the time allowed
            // before the IP is read back.
            Thread.Sleep(60000);
        }

        // Resetear la aplicacion del concentrador
        public void ResetearAplicacion(Concentrador matrix)
        {
            // Sends command bytes 48, 53 with the MAC and waits up to about 5 seconds in
            // RecibirUDP, ignoring the result. It then blocks for 20 seconds.
            byte[] buffer = new byte[108];
            string strMac = matrix.BDireccionMAC;
            byte[] bMAC = Encoding.ASCII.GetBytes(strMac);
            byte[] bIPConfigurada = Encoding.ASCII.GetBytes(matrix.DireccionIP);

            buffer = new byte[108];
            buffer[0] = 48;
            buffer[1] = 53;
            Array.Copy(bMAC, 0, buffer, 2, (int)(bMAC.Length));
            EnviarUDP(buffer);
            byte[] recepcion = RecibirUDP();
            // No se recibe la respuesta, se lanza el reseteo del micro y el concentrador se resetea 1 segundo después.
            _Notificador.Evento(matrix.DireccionMAC, matrix.DireccionIP, "Reseteo de la aplicacion de accesos");
            Thread.Sleep(20000);
        }
        /// <summary>
        /// Sends command bytes 48, 49 with the MAC at offset 2 and the ASCII IP, mask and gateway
        /// at offsets 14, 30 and 46. On a positive answer it resets the device, verifies the IP and
        /// sets the clock. Returns false on timeout, a negative answer or a failed verification.
        /// </summary>
        public bool ConfigurarCOM(Concentrador matrix)
        {
            string mensaje = string.Format("Se inicia la configuración del concentrador MAC <{0}> IP <{1}>", matrix.DireccionMAC, matrix.DireccionIP);
            _Notificador.Evento(matrix.DireccionMAC, matrix.DireccionIP, mensaje);

            string strMac = matrix.BDireccionMAC;
            byte[] buffer = new byte[108];
            byte[] recepcion;

            buffer[0] = 48;
            buffer[1] = 49;
            byte[] bMAC = System.Text.Encoding.ASCII.GetBytes(strMac);
            Array.Copy(bMAC, 0, buffer, 2, (int)(bMAC.Length));
            byte[] bIP = System.Text.Encoding.ASCII.GetBytes(matrix.DireccionIP);
            byte[] bMASK = System.Text.Encoding.ASCII.GetBytes(matrix.MascaraRed);
            byte[] bGateway = System.Text.Encoding.ASCII.GetBytes(matrix.Gateway);
            // IP and mask each get 16 bytes before the next field starts. A dotted IPv4 string is
            // at most 15 characters, so it fits.
            Array.Copy(bIP, 0, buffer, 14, (int)(bIP.Length));
            Array.Copy(bMASK, 0, buffer, 30, (int)(bMASK.Length));
            Array.Copy(bGateway, 0, buffer, 46, (int)(bGateway.Length));

            DateTime tInicio = DateTime.Now;
            // A 15-second total split into 5-second cycles gives sends at about 0, 5 and 10
            // seconds. The total is checked before each send, and slow receives can stretch each
            // cycle.
            int tiempoTotal = 15;
            int tiempoCiclo = 5;
            while (true)
            {
                if ((DateTime.Now - tInicio).TotalSeconds >= tiempoTotal)
                {
                    mensaje = string.Format("Se cancela temporalmente la configuracion de MAC <{0}> con IP <{1}>", matrix.DireccionMAC, matrix.DireccionIP);
                    _Notificador.Evento(matrix.DireccionMAC, matrix.DireccionIP, mensaje);
                    return false;
                }
                DateTime tActual = DateTime.Now;

                EnviarUDP(buffer);
                mensaje = string.Format("Enviada nueva IP a MAC <{0}> IP <{1}>", matrix.DireccionMAC, matrix.DireccionIP);
                _Notificador.Evento(matrix.DireccionMAC, matrix.DireccionIP, mensaje);
                while (true)
                {
                    if ((DateTime.Now - tActual).TotalSeconds >= tiempoCiclo)
                    {
                        mensaje = string.Format("Sobrepasado el tiempo de espera al cambio de IP a MAC <{0}> IP <{1}>", matrix.DireccionMAC, matrix.DireccionIP);
                        _Notificador.Evento(matrix.DireccionMAC, matrix.DireccionIP, mensaje);
                        recepcion = null;
                        break;
                    }
                    recepcion = RecibirUDP();
                    if (recepcion != null)
                        if (recepcion[0] == 48)
                            if (recepcion[1] == 49)
                            {
                                // Comparar MAC
                                for (int i = 2; i < 14; i++)
                                    if (recepcion[i] >= 97 && recepcion[i] <= 102)
                                        recepcion[i] = (byte)((recepcion[i] - 97) + (byte)(65));
                                // DireccionMAC is compared at indices 0, 1, 3, 4, 6, 7, 9, 10, 12,
                                // 13, 15 and 16 against reply bytes 2 to 13. The characters at 2,
                                // 5, 8, 11 and 14 are skipped, so the string needs at least 17
                                // characters. A mismatch keeps the inner loop receiving until the
                                // cycle times out.
                                if (
                                (matrix.DireccionMAC[0] != recepcion[2]) ||
                                (matrix.DireccionMAC[1] != recepcion[3]) ||

                                (matrix.DireccionMAC[3] != recepcion[4]) ||
                                (matrix.DireccionMAC[4] != recepcion[5]) ||

                                (matrix.DireccionMAC[6] != recepcion[6]) ||
                                (matrix.DireccionMAC[7] != recepcion[7]) ||

                                (matrix.DireccionMAC[9] != recepcion[8]) ||
                                (matrix.DireccionMAC[10] != recepcion[9]) ||

                                (matrix.DireccionMAC[12] != recepcion[10]) ||
                                (matrix.DireccionMAC[13] != recepcion[11]) ||

                                (matrix.DireccionMAC[15] != recepcion[12]) ||
                                (matrix.DireccionMAC[16] != recepcion[13]))
                                {
                                }
                                else
                                {
                                    break; // Obtenemos la respuesta
                                }
                            }
                }
                // A timed-out cycle leaves recepcion null and goes on to the next send. A matching
                // reply leaves both loops.
                if (recepcion == null)
                    continue;
                break;
            }
            // Bytes 14 and 15 of the matching reply carry the device's answer; anything other than
            // 79 and 75 counts as failure.
            if ((recepcion[14] != 79) || (recepcion[15] != 75))
            {
                _Notificador.Evento(matrix.DireccionMAC, matrix.DireccionIP, "ERROR enviando la nueva IP al concentrador");
                return false;
            }
            _Notificador.Evento(matrix.DireccionMAC, matrix.DireccionIP, "Configurada OK la nueva direccion IP en concentrador");

            // The reset blocks for 60 seconds and VerificarIP for up to about 263 more. A failed
            // check returns false before the clock is set.
            ResetearNX0410(matrix);
            if (!VerificarIP(matrix))
                return false;

            _Notificador.Evento(matrix.DireccionMAC, matrix.DireccionIP, "Se han configurado correctamente los parámetros de red del concentrador");

            // Poner la hora en el concentrador
            PonerHora(matrix);
            return true;
        }
        /// <summary>
        /// Sends command bytes 48, 50 with the MAC, the local date as "dd/MM/yyyy" (10 bytes at
        /// offset 14) and the local time as "HH:mm:ss" (8 bytes at offset 24). Exceptions are
        /// reported through the notifier and not rethrown.
        /// </summary>
        public void PonerHora(Concentrador matrix)
        {
            try
            {
                byte[] buffer = new byte[108];
                buffer[0] = 48;
                buffer[1] = 50;
                _Notificador.Evento(matrix.DireccionMAC, matrix.DireccionIP, "Se pone en hora el concentrador");
                string strMac = matrix.BDireccionMAC;
                byte[] bMAC = System.Text.Encoding.ASCII.GetBytes(strMac);
                Array.Copy(bMAC, 0, buffer, 2, (int)(bMAC.Length));
                DateTime hora = DateTime.Now;
                strMac = hora.ToString("dd/MM/yyyy");
                byte[] bFecha = System.Text.Encoding.ASCII.GetBytes(strMac);
                Array.Copy(bFecha, 0, buffer, 14, (int)(bFecha.Length));
                strMac = hora.ToString("HH:mm:ss");
                byte[] bHora = System.Text.Encoding.ASCII.GetBytes(strMac);
                Array.Copy(bHora, 0, buffer, 24, (int)(bHora.Length));
                EnviarUDP(buffer);
                // Waits up to about 5 seconds for a reply but does not inspect it.
                byte[] recepcion = RecibirUDP();
            }
            catch (Exception e)
            {
                _Notificador.Evento(matrix.DireccionMAC, matrix.DireccionIP, "Excepcion poniendo en hora el concentrador");
                _Notificador.Evento(matrix.DireccionMAC, matrix.DireccionIP, e.Message);
            }
        }

        #region Operación del servicio
        /// <summary>
        /// A still-running worker is stopped and waited for first, so only one DoWork loop runs at
        /// a time.
        /// </summary>
        private void Iniciar()
        {
            if (_Hebra != null)
                if (_Hebra.IsAlive)
                    Finalizar();
            // The flag is set before Start so the new loop does not exit at once.
            _Continuar = true;
            _Hebra = new Thread(new ThreadStart(DoWork));
            _Hebra.Start();
        }
        /// <summary>
        /// volatile so that the write Finalizar makes on another thread is seen by DoWork's loop
        /// check.
        /// </summary>
        private volatile bool _Continuar; // Monitoriza si el thread debe finalizar
        // Llamada a esta función cuando se quiera finalizar el thread
        private void Finalizar()
        {
            // Spins until DoWork returns. DoWork checks the flag about every 10 ms, but a reload
            // or Actualizar round already in progress finishes first.
            _Continuar = false;// Se le indica que termine
            while (_Hebra.IsAlive) ;
        }

        /// <summary>
        /// Nothing is opened here; OnIniciar sets up the notifier, socket, list and thread.
        /// </summary>
        public ObjetoSincronizarConcentrador()
        {
            _Notificador = null;
            _Hebra = null;
        }
        #endregion
        // Por aquí se ejecuta la hebra que se ocupa de controlar todo lo que tiene que ver con el concentrador
        private void DoWork()
        {
            // Runs on _Hebra. It starts every concentrator loaded at startup, then sleeps in 10 ms
            // steps. Every 100 steps, about one second plus loop overhead, it calls Actualizar on
            // each entry, and every 120 such rounds it reloads the list.
            try
            {
                // Comunicación con los concentradores
                foreach (Concentrador matrix in Concentradores)
                    matrix.Iniciar();
                // contador counts 10 ms sleeps; contadorHebra counts one-second rounds.
                int contador = 0;
                int contadorHebra = 0;
                while (_Continuar)
                {
                    Thread.Sleep(10);
                    contador++;
                    // A cada segundo
                    if (contador >= 100)
                    {
                        // Comprobar el estado de todos los concentradores
                        foreach (Concentrador matrix in Concentradores)
                            matrix.Actualizar();
                        contador = 0;
                        contadorHebra++;
                        // Cada X tiempo buscar en la BD los concentradores ... 
                        if (contadorHebra >= _SegundosBuscarNuevosConcentradores)
                        {
                            // Reloading here, after the Actualizar loop has finished, keeps this
                            // thread from changing the list while it is enumerating it.
                            ActualizarListaConcentradores();
                            contadorHebra = 0;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception ends the thread after it is reported. No further Actualizar calls
                // or reloads happen.
                _Notificador.Evento("", "", "Excepción en ObjetoSincronizarConcentradores.DoWork");
                _Notificador.Evento("", "", string.Format("Excepcion.StackTrace {0}", e.StackTrace));
                _Notificador.Evento("", "", e.Message);
            }
        }
    }
}
