/*
 * Keeps a set of ConsolaNX0418 objects in step with the console resources in the database (type
 * -65) and feeds each one workers, action reasons, terminal assignments and pending alarms and
 * tasks. OnIniciar first builds cached lists from the database: terminal assignments derived from
 * alarm rules, workers with a card or PIN, and reasons. ActualizarTablasBD then creates, removes
 * and connects consoles. The minute timer repeats that sync and, every tenth minute, rebuilds the
 * caches and pushes them to every console. A background thread receives 108-byte UDP frames and
 * hands each to the console whose MAC it carries, while DiscoverUDP, SetIPUDP and ResetUDP
 * broadcast frames of the same size.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using BD;
using Eventos;
using PAComun;
using PAComun.Clases;
using PAComun.Clases.Areas.SistemaAvisos.Eventos;
using PAComun.ConfiguracionRecursosXML;
using PAComun.ServicioAlarmas;
using PAComun.ServicioPantallaTactil;
using PAComun.SistemaAvisos;
using PGNucleo;

namespace Servicio_IntegracionNX0418
{
    public class Servicio_IntegracionNX0418 : PGServicio
    {
        /// <summary>
        /// Per console, the terminals assigned to it by alarm rules, split by the action's Tipo
        /// into principal and reserve lists. NuevaAccionPendiente treats both lists alike when
        /// matching zones.
        /// </summary>
        public class AsociacionTerminales
        {
            public List<ConsolaNX0418.Terminal> ListaPrincipal
            {
                get;
                set;
            }
            public List<ConsolaNX0418.Terminal> ListaReserva
            {
                get;
                set;
            }

            public AsociacionTerminales()
            {
                ListaPrincipal = new List<ConsolaNX0418.Terminal>();
                ListaReserva = new List<ConsolaNX0418.Terminal>();
            }
        }

        /// <summary>
        /// Exposes the same list instance that the service mutates, not a copy, so callers see
        /// consoles being added and removed.
        /// </summary>
        public List<ConsolaNX0418> ConsolasRegistradas => _ConsolasRegistradas;
        private List<ConsolaNX0418> _ConsolasRegistradas;

        private Empleados _ListaEmpleados = new Empleados();
        private List<REC_Recurso> _ListaConsolas = new List<REC_Recurso>();
        /// <summary>
        /// Keyed by console resource ID and rebuilt from scratch by ActualizarConexiones, with one
        /// entry for every console in _ListaConsolas, even one that no rule touches.
        /// </summary>
        private Dictionary<int, AsociacionTerminales> _ListaAsociacionConsolaTerminales = new Dictionary<int, AsociacionTerminales>();

        private Dictionary<int, string> _ListaMotivosAlarmas = new Dictionary<int, string>();
        private Dictionary<int, string> _ListaMotivosTareas = new Dictionary<int, string>();

        private bool _FinalizarEscuchaUDP;
        private Thread _ThreadComunicacionUDP;
        private Socket _SockUDP;

        public const string Token_InicioMensaje = "<!--INICIO_MENSAJE_HT-->";
        public const string Token_FinMensaje = "<!--FIN_MENSAJE_HT-->";

        /// <summary>
        /// Counts minutes since the last full refresh in OnTimer1Minuto and is compared against
        /// _MinutosReenvioInfoConsolas.
        /// </summary>
        int cont_EnvioInfoSecundaria;

        readonly int _MinutosReenvioInfoConsolas = 10;

        /// <summary>
        /// Frames are sent to port 10378 and received on port 10377, so the two directions use
        /// different ports.
        /// </summary>
        private readonly int _PuertoDestinoUDP = 10378;
        private readonly int _PuertoEscuchaUDP = 10377;

        public Servicio_IntegracionNX0418()
            : base()
        {

        }

        public override int IDServicio
        {
            get
            {
                return 33;
            }
        }

        public override string Nombre
        {
            get
            {
                return Properties.Resources.ServicioDeIntegracionDeConsolasDeEnfermera;
            }
        }

        public override string Descripcion
        {
            get
            {
                return Properties.Resources.ServicioIntegracionNX0418_Desc;
            }
        }

        public override System.Drawing.Image Imagen
        {
            get
            {
                return PAComun.Properties.Resources.Servicio_IntegracionNX0418;
            }
        }

        public override List<Type> ClasesEventoRecepcion
        {
            get
            {
                var l_Eventos = new List<Type>();

                l_Eventos.Add(typeof(PGEvento_Timer1s));
                l_Eventos.Add(typeof(PGEvento_Timer1m));
                l_Eventos.Add(typeof(PAEvento_RecursoModificado));
                l_Eventos.Add(typeof(PAEvento_NotificacionCambio));
                l_Eventos.Add(typeof(SAEvento_DisparoAvisoFinalizado));
                l_Eventos.Add(typeof(SAEvento_NuevaAccionPendiente));
                return l_Eventos;
            }
        }

        public override bool RequiereLicencia
        {
            get
            {
                return false;
            }
        }

        protected override Type ClaseVentana
        {
            get
            {
                return typeof(FServicio_NX0418);
            }
        }

        protected override Type ClaseConfiguracion
        {
            get
            {
                return typeof(ConfiguracionServicioPantallaTactil);
            }
        }

        /// <summary>
        /// Yields null if Configuracion is not a ConfiguracionServicioPantallaTactil. The UDP send
        /// methods read DireccionBroadcast from it.
        /// </summary>
        public ConfiguracionServicioPantallaTactil MiConfiguracion
        {
            get
            {
                return Configuracion as ConfiguracionServicioPantallaTactil;
            }
        }

        /// <summary>
        /// The consoles list is created before the UDP thread starts because that thread reads it.
        /// The caches are filled before ActualizarTablasBD because new consoles are configured from
        /// them.
        /// </summary>
        protected override void OnIniciar()
        {
            SetEvento("", "--------------------------------------------------------");
            SetEvento("", "INICIANDO EL SERVICIO DE CONSOLAS DE ENFERMERA");
            SetEvento("", "--------------------------------------------------------");

            _ConsolasRegistradas = new List<ConsolaNX0418>();

            _FinalizarEscuchaUDP = false;
            _ThreadComunicacionUDP = new Thread(ThreadComunicacionUDP);
            _ThreadComunicacionUDP.Start();


            using (BDDataContext dc = new BDDataContext())
            {
                ActualizarConexiones(false, dc);
                ActualizarListaEmpleados(dc);
                ActualizarMotivos(dc);
            }

            ActualizarTablasBD();

            Ventana.ActualizarControles(this);            
        }

        /// <summary>
        /// Asks the UDP loop to stop, waits up to one second for it, and only then aborts the
        /// thread, before disconnecting every registered console.
        /// </summary>
        protected override void OnFinalizar()
        {
            _FinalizarEscuchaUDP = true;
            if (!_ThreadComunicacionUDP.Join(1000))
            {
                _ThreadComunicacionUDP.Abort();
            }

            foreach (var consola in _ConsolasRegistradas)
            {
                consola.Desconectar();
            }

            SetEvento("", "--------------------------------------------------------------------");
            SetEvento("", "FIN DEL SERVICIO DE CONSOLAS DE ENFERMERA");
            SetEvento("", "---------------------------------------------------------------------");
        }

        

        /// <summary>
        /// Ventana.Invoke runs the update on the window's UI thread and waits for it, so this can
        /// be called from the UDP thread or from timer handlers.
        /// </summary>
        public void ActualizarEstadoLogConsola(ConsolaNX0418 consola)
        {
            Ventana.Invoke(new Action(() =>
            {
                (Ventana as FServicio_NX0418).ActualizarEstadoConsola(consola);
            }));
        }

        /// <summary>
        /// Goes through the same synchronous Invoke as ActualizarEstadoLogConsola. The first
        /// argument names the console, and an empty string marks service-level messages.
        /// </summary>
        public void SetEvento(string consola, string texto)
        {
            Ventana.Invoke(new Action(() =>
            {
                (Ventana as FServicio_NX0418).SetEvento(consola, texto);
            }));
        }
        /// <summary>
        /// Opens the listening socket once; if opening fails, the loop just sleeps until shutdown.
        /// Every receive error inside the loop is swallowed, so a single bad datagram never ends
        /// the thread.
        /// </summary>
        private void ThreadComunicacionUDP()
        {
            try
            {
                _SockUDP = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP);
                _SockUDP.Bind(new IPEndPoint(IPAddress.Any, this._PuertoEscuchaUDP));

                // Enables broadcast on the same socket, which the send methods reuse to broadcast
                // to DireccionBroadcast.
                _SockUDP.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, true);
            }
            catch(Exception ex)
            {
                PGLog.LogError("Error abriendo socket UDP", ex);
                _SockUDP = null;
            }

            while (!_FinalizarEscuchaUDP)
            {
                try
                {
                    if (_SockUDP != null)
                    {
                        // Polls for 10 microseconds instead of blocking, so the loop can notice
                        // _FinalizarEscuchaUDP between datagrams.
                        if (_SockUDP.Poll(10, SelectMode.SelectRead))
                        {
                            EndPoint recv = new IPEndPoint(IPAddress.Any, 0);
                            byte[] frame = new byte[512];
                            int cant = _SockUDP.ReceiveFrom(frame, ref recv);
                            // Only datagrams of exactly 108 bytes, the size the send methods
                            // build, are dispatched; any other length is dropped.
                            if (cant == 108)
                            {
                                // Bytes 2 to 13 hold the 12-character MAC with no separators, the
                                // same layout the send methods write. Registered MACs are
                                // normalised the same way before comparing.
                                string mac = Encoding.ASCII.GetString(frame, 2, 12);
                                ConsolaNX0418 l_Cons = _ConsolasRegistradas.FirstOrDefault(x => QuitarSeparacionMAC(x.MAC) == mac);

                                if (l_Cons != null)
                                {
                                    l_Cons.OnTramaUDP(frame);
                                }
                            }
                        }
                    }
                    else
                    {
                        Thread.Sleep(10);
                    }
                }
                catch
                { 
                }
            }

            if (_SockUDP != null)
            {
                _SockUDP.Close();
            }
        }

        /// <summary>
        /// Builds a 108-byte frame with ASCII command "03" in bytes 0-1 and the separator-free MAC
        /// from byte 2. The rest stays zero. Send errors are swallowed here, unlike in SetIPUDP and
        /// ResetUDP.
        /// </summary>
        internal void DiscoverUDP(string mac)
        {
            byte[] l_Buff = new byte[108];
            l_Buff[0] = (byte)'0';
            l_Buff[1] = (byte)'3';

            byte[] l_Aux = Encoding.ASCII.GetBytes(QuitarSeparacionMAC(mac));
            Array.Copy(l_Aux, 0, l_Buff, 2, l_Aux.Length);
            try
            {
                this._SockUDP.SendTo(l_Buff, new IPEndPoint(IPAddress.Parse(MiConfiguracion.DireccionBroadcast), this._PuertoDestinoUDP));
            }
            catch 
            {
            }
        }

        /// <summary>
        /// Command "01" frame: the MAC goes at byte 2, the IP at byte 14, the mask at 30 and the
        /// gateway at 46. Each field gets 16 bytes, and shorter strings are left zero-padded by the
        /// fresh array. Exceptions reach the caller, including when the socket never opened.
        /// </summary>
        internal void SetIPUDP(string mac, string ip, string mask, string gateway)
        {
            byte[] l_Buff = new byte[108];
            l_Buff[0] = (byte)'0';
            l_Buff[1] = (byte)'1';

            int l_Pos = 14;

            byte[] l_IP = Encoding.ASCII.GetBytes(ip);
            byte[] l_Mask = Encoding.ASCII.GetBytes(mask);
            byte[] l_GW = Encoding.ASCII.GetBytes(gateway);

            Array.Copy(l_IP, 0, l_Buff, l_Pos, l_IP.Length);
            Array.Copy(l_Mask, 0, l_Buff, l_Pos + 16, l_Mask.Length);
            Array.Copy(l_GW, 0, l_Buff, l_Pos + 16 + 16, l_GW.Length);

            byte[] l_Mac = Encoding.ASCII.GetBytes(QuitarSeparacionMAC(mac));
            Array.Copy(l_Mac, 0, l_Buff, 2, l_Mac.Length);

            this._SockUDP.SendTo(l_Buff, new IPEndPoint(IPAddress.Parse(MiConfiguracion.DireccionBroadcast), this._PuertoDestinoUDP));
        }

        /// <summary>
        /// Command "00" frame carrying only the MAC; exceptions propagate to the caller.
        /// </summary>
        internal void ResetUDP(string mac)
        {
            byte[] l_Buff = new byte[108];
            l_Buff[0] = (byte)'0';
            l_Buff[1] = (byte)'0';

            byte[] l_Aux = Encoding.ASCII.GetBytes(QuitarSeparacionMAC(mac));
            Array.Copy(l_Aux, 0, l_Buff, 2, l_Aux.Length);
            this._SockUDP.SendTo(l_Buff, new IPEndPoint(IPAddress.Parse(MiConfiguracion.DireccionBroadcast), this._PuertoDestinoUDP));
        }

        internal void EnviarEvento(PGEvento evento)
        {
            Servidor.EnviarEvento(this, evento);
        }

        /// <summary>
        /// Strips colons and dots so different notations compare equal, e.g. "AA:BB:CC:DD:EE:FF"
        /// and "AABB.CCDD.EEFF" both become "AABBCCDDEEFF".
        /// </summary>
        public static string QuitarSeparacionMAC(string mac)
        {
            return mac.Replace(":", "").Replace(".", "");
        }
        /// <summary>
        /// Returns the text between the first opening and first closing tag, using
        /// &lt;DireccionIP&gt; when esNewTerminalIP is set and &lt;IP&gt; otherwise. For
        /// "&lt;IP&gt;abc&lt;/IP&gt;" the start is 0+4=4 and the close is at 7, giving Substring(4,
        /// 3) = "abc". A missing closing tag makes the length negative; Substring throws and null
        /// is returned.
        /// </summary>
        private static string LeerIP(string configuracion, bool esNewTerminalIP)
        {
            string l_IniIP = string.Format("<{0}>", "IP");
            string l_FinIP = string.Format("</{0}>", (object)"IP");

            if (esNewTerminalIP)
            {
                l_IniIP = string.Format("<{0}>", "DireccionIP");
                l_FinIP = string.Format("</{0}>", (object)"DireccionIP");
            }

            try
            {
                string l_Config = configuracion.ToString();

                int l_PosIni = l_Config.IndexOf(l_IniIP) + l_IniIP.Length;
                return l_Config.Substring(l_PosIni, l_Config.IndexOf(l_FinIP) - l_PosIni);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Resource types treated as terminals when building assignments.
        /// </summary>
        private static List<int> _ListaTiposRecursoTerminal = new List<int>()
        {
            -44,
            -500,
            -516
        };
        
        /// <summary>
        /// The subset whose configuration stores the address under DireccionIP rather than IP.
        /// </summary>
        private static List<int> _ListaTiposRecursoTerminalNew = new List<int>()
        {
            -500,
            -516
        };

        /// <summary>
        /// Returns null when the resource, its configuration, its zone or its address is missing,
        /// so callers must skip null results. Otherwise the terminal covers its own zone plus all
        /// descendant zones, and is preloaded with the live type-3 notices in those zones, newest
        /// first.
        /// </summary>
        private static ConsolaNX0418.Terminal GetInfoTerminal(BDDataContext dc, int id)
        {
            ConsolaNX0418.Terminal l_Term = new ConsolaNX0418.Terminal();

            REC_Recurso l_BDTerm = dc.REC_Recursos.FirstOrDefault(x => x.ID == id);

            if (l_BDTerm == null)
            {
                return null;
            }

            if (l_BDTerm.Configuracion == null)
            {
                return null;
            }

            if (l_BDTerm.PLA_Zona == null)
            {
                return null;
            }

            string l_MAC;
            if (!_ListaTiposRecursoTerminalNew.Contains(l_BDTerm.IDTipoRecurso))
            {
                l_MAC = LeerIP(l_BDTerm.Configuracion.ToString(), false);
            }
            else
            {
                l_MAC = LeerIP(l_BDTerm.Configuracion.ToString(), true);
            }

            if (string.IsNullOrEmpty(l_MAC))
            {
                return null;
            }
            
            l_Term.ID = l_BDTerm.ID;
            l_Term.IP = l_MAC;
            l_Term.Zona = l_BDTerm.PLA_Zona;
            l_Term.ListaZonasHijas = dc.PLA_LeerZonasHijas(l_BDTerm.IDZona).Select(x => x.IDZona).Where(x => x.HasValue).Select(x => x.Value).ToList();
            // The terminal's own zone is added after the descendants, so a notice raised directly
            // in it also matches.
            l_Term.ListaZonasHijas.Add(l_BDTerm.IDZona.Value);

            l_Term.ListaAlarmas.Alarmas.Clear();
            foreach (VSBA_AvisoInformacionAgrupada aviBD in dc.VSBA_AvisoInformacionAgrupadas.Where(x => x.IDTipoAviso == 3 && x.DisparoVivo && l_Term.ListaZonasHijas.Contains(x.IDZona.Value)).OrderByDescending(f => f.FechaDisparo).ToList())
            {
                AlarmasPendientes.Alarma l_Alarma = new AlarmasPendientes.Alarma();

                l_Alarma.Dispositivo = aviBD.Origen;
                l_Alarma.FechaAlarma = aviBD.FechaDisparo.ToString("yyyy-MM-dd HH:mm:ss");
                l_Alarma.IDAlarma = aviBD.IDDisparoAviso;
                l_Alarma.IDAvisoBD = aviBD.IDAviso.Value;
                l_Alarma.IDPaciente = aviBD.IDReferencia.HasValue ? aviBD.IDReferencia.Value : 0;
                l_Alarma.TextoAlarma = aviBD.TextoAviso;
                l_Alarma.Zona = aviBD.Zona;

                l_Term.ListaAlarmas.Alarmas.Add(l_Alarma);
            }

            return l_Term;
        }

        /// <summary>
        /// Rebuilds console-to-terminal assignments from alarm rules taken in Orden order. Only
        /// rules without an alarm type, resource type or resource filter count, and a calendar rule
        /// is skipped on days outside its calendar. Each zone is claimed by the first rule that
        /// covers it, even if that rule has no console action.
        /// </summary>
        private void ActualizarConexiones(bool actualizarYa, BDDataContext dc)
        {
            List<REC_Recurso> l_ListaTerminales;

            l_ListaTerminales = dc.REC_Recursos.Where(x => _ListaTiposRecursoTerminal.Contains(x.IDTipoRecurso) && x.PLA_Zona != null).ToList();
            // Reloaded on every call and also passed to each console in UpdateConexiones.
            _ListaConsolas = dc.REC_Recursos.Where(x => x.IDTipoRecurso == -65).ToList();


           
            List<int> l_Zonas = new List<int>();

            _ListaAsociacionConsolaTerminales.Clear();
            foreach (var consola in _ListaConsolas)
            {
                _ListaAsociacionConsolaTerminales[consola.ID] = new AsociacionTerminales();
            }

            var l_Reglas = dc.SAT_ReglaAlarmas.OrderBy(x => x.Orden);
            foreach (var regla in l_Reglas)
            {
                if (regla.SBA_TipoAlarma == null &&
                   regla.REC_TipoRecurso == null &&
                   regla.REC_TipoRecurso == null &&
                   regla.REC_Recurso == null)
                {
                    if (regla.PAC_Calendario != null)
                    {
                        if (dc.PAC_EsDiaDeCalendario(regla.IDCalendario, DateTime.Now) != true)
                            continue;
                    }


                    List<int> l_ListaZonas = new List<int>();
                    List<int> l_ListaZonasNuevas = new List<int>();

                    // Zone null or 1 means every zone; otherwise the rule covers its zone and all
                    // descendants.
                    if (regla.IDZona == null || regla.IDZona == 1)
                        l_ListaZonas = dc.PLA_Zonas.Select(x => x.ID).ToList();
                    else
                    {
                        l_ListaZonas = dc.PLA_LeerZonasHijas(regla.IDZona).Select(x => (int)x.IDZona).ToList();
                        l_ListaZonas.Add(regla.IDZona.Value);
                    }

                    // Keeps only zones not claimed by an earlier rule. Example: rule A on zone 5
                    // with children 6 and 7 claims {6, 7, 5}; a later rule on all zones then gets
                    // every zone except those three.
                    l_ListaZonasNuevas = l_ListaZonas.Where(x => !l_Zonas.Contains(x)).ToList();

                    if (l_ListaZonasNuevas != null && l_ListaZonasNuevas.Count != 0)
                    {
                        // Zones are claimed here, before the rule's actions are read, so a rule
                        // without NX0418 actions still blocks later rules from those zones.
                        l_Zonas.AddRange(l_ListaZonasNuevas);

                        var l_ListaAccionesTerminal = ((ConfiguracionAccionesAlarma)PGObjetoSerializableXML.Deserializar(regla.Configuracion.ToString())).AccionesAlarma.Where(x => x is AccionAlarma_EnviarConsolaEnfermeraNX0418).ToList();

                        foreach(var accion in l_ListaAccionesTerminal)
                        {
                            AccionAlarma_EnviarConsolaEnfermeraNX0418 l_AccionEnfermera = accion as AccionAlarma_EnviarConsolaEnfermeraNX0418;

                            if (l_AccionEnfermera != null)
                            {
                                foreach (int idConsola in l_AccionEnfermera.Consolas)
                                {
                                    var CONSOLA = dc.REC_Recursos.FirstOrDefault(x => x.ID == idConsola);
                                    // The -65 check matches the filter that filled _ListaConsolas
                                    // from the same context, so the dictionary lookup below finds
                                    // an entry.
                                    if (CONSOLA != null && CONSOLA.IDTipoRecurso == -65)
                                    {
                                        AsociacionTerminales l_AsociacionActual = _ListaAsociacionConsolaTerminales[idConsola];

                                        List<ConsolaNX0418.Terminal> l_TerminalActual;
                                        if (l_AccionEnfermera.Tipo == AccionAlarma_EnviarConsolaEnfermeraNX0418.TipoConsola.Principal)
                                            l_TerminalActual = l_AsociacionActual.ListaPrincipal;
                                        else
                                            l_TerminalActual = l_AsociacionActual.ListaReserva;

                                        foreach (var terminal in l_ListaTerminales)
                                        {
                                            if (l_ListaZonasNuevas.Contains(terminal.IDZona.Value))
                                            {
                                                // Terminals are deduplicated by ID within one list,
                                                // but the same terminal may appear in both the
                                                // principal and the reserve list.
                                                var l_Term = l_TerminalActual.FirstOrDefault(x => x.ID == terminal.ID);
                                                if (l_Term == null)
                                                {
                                                    l_Term = GetInfoTerminal(dc, terminal.ID);
                                                    if (l_Term != null)
                                                    {
                                                        l_TerminalActual.Add(l_Term);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the worker list for the consoles. Type 1 wins as soon as any group allows
        /// attending alarms. Otherwise a doctor-alarm group gives 3, and a group with neither flag
        /// gives 2 only if nothing was set before. So groups [doctor, plain] give 3, and [plain,
        /// doctor] give 2 and then 3. Workers with no configured group are left out.
        /// </summary>
        private void ActualizarListaEmpleados(BDDataContext dc)
        {
            _ListaEmpleados.ListaEmpleados.Clear();
            List<VREC_Persona_Tarjeta> l_ListaTarjetas = dc.VREC_Persona_Tarjetas.ToList();

            foreach (TRA_Trabajador trab in dc.TRA_Trabajadors.ToList())
            {
                int l_Tipo = -1;
                foreach (TRA_GrupoTrabajador grpTrab in trab.ListaGruposTrabajadores)
                {
                    if (grpTrab.SAT_GrupoTrabajadors.Count > 0)
                    {
                        // Only the first SAT_GrupoTrabajador configuration of each group is
                        // consulted.
                        ConfiguracionGrupoTrabajador l_Config = grpTrab.SAT_GrupoTrabajadors.First().LeerConfiguracion();
                        if (l_Config != null)
                        {
                            if (l_Config.PuedeAtenderAlarmas)
                            {
                                l_Tipo = 1;
                                break;
                            }
                            else if(l_Config.PuedeAtenderAlarmasMedico)
                            {
                                l_Tipo = 3;
                            }
                            else if(l_Tipo == -1)
                            {
                                l_Tipo = 2;
                            }
                        }
                    }
                }

                if (l_Tipo != -1)
                {
                    var l_TarjetasTrab = l_ListaTarjetas.Where(x => x.IDPersona == trab.IDPersona);
                    // A worker without cards is listed only if they have a PIN, with an empty tag.
                    if (l_TarjetasTrab.Count() == 0)
                    {
                        if (!string.IsNullOrEmpty(trab.PAC_Persona.PIN))
                        {
                            Empleados.Empleado l_Emp = new Empleados.Empleado()
                            {
                                ID = trab.IDPersona,
                                Nombre = trab.NombreCompleto,
                                Pin = trab.PAC_Persona.PIN,
                                Tipo = l_Tipo,
                                Tag = ""
                            };

                            _ListaEmpleados.ListaEmpleados.Add(l_Emp);
                        }
                    }
                    else
                    {
                        // A worker with cards gets one entry per card, each with that card's code
                        // as tag and an empty PIN if none is set.
                        foreach (VREC_Persona_Tarjeta tarjeta in l_TarjetasTrab)
                        {
                            Empleados.Empleado l_Emp = new Empleados.Empleado()
                                         {
                                             ID = trab.IDPersona,
                                             Nombre = trab.NombreCompleto,
                                             Pin = string.IsNullOrEmpty(trab.PAC_Persona.PIN) ? "" : trab.PAC_Persona.PIN,
                                             Tipo = l_Tipo
                                         };
                            try
                            {
                                l_Emp.Tag = tarjeta.Codigo;
                            }
                            catch (Exception)
                            {
                                l_Emp.Tag = "";
                            }

                            _ListaEmpleados.ListaEmpleados.Add(l_Emp);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Active reasons (a null Activo counts as active) linked to action type 5 go to the alarm
        /// list, and those linked to type 2 go to the task list. A reason linked to both lands only
        /// in the alarm list.
        /// </summary>
        private void ActualizarMotivos(BDDataContext dc)
        {
            _ListaMotivosAlarmas.Clear();
            _ListaMotivosTareas.Clear();

            foreach (var motivo in dc.SBA_TipoMotivoAccions.Where(x => x.Activo ?? true))
            {
                if (motivo.SBA_TipoMotivoAccion_TipoTrabajadors.Any(x => x.IDTipoAccion == 5))
                {
                    _ListaMotivosAlarmas[motivo.ID] = motivo.Nombre;
                }
                else if (motivo.SBA_TipoMotivoAccion_TipoTrabajadors.Any(x => x.IDTipoAccion == 2))
                {
                    _ListaMotivosTareas[motivo.ID] = motivo.Nombre;
                }
            }
        }

        /// <summary>
        /// Syncs the registered consoles with the type -65 resources. It adds new ones, disconnects
        /// and removes vanished ones, and configures and connects only the newly added consoles.
        /// Existing consoles keep their data until the ten-minute refresh, and the method relies on
        /// the caches having been filled beforehand.
        /// </summary>
        private void ActualizarTablasBD()
        {
            using (BDDataContext dc = new BDDataContext())
            {
                foreach (var con in _ConsolasRegistradas)
                {
                    // Clears the flag on every console first, so only consoles created in this
                    // call are configured and connected below.
                    con.Nuevo = false;
                }

                List<REC_Recurso> bdTerminales = dc.REC_Recursos.Where(r => r.IDTipoRecurso == -65).ToList();
                lock (_ConsolasRegistradas)
                {
                    //Añadir los elementos nuevos
                    foreach (REC_Recurso cons in bdTerminales.Where(x => !_ConsolasRegistradas.Exists(y => y.ID == x.ID)))
                    {
                        try
                        {
                            // A console whose configuration fails to load is only logged and stays
                            // unregistered, so it is retried on the next call.
                            NX0418 l_Recurso = cons.LeerConfiguracion() as NX0418;

                            ConsolaNX0418 l_Term = new ConsolaNX0418(cons.ID, l_Recurso);
                            _ConsolasRegistradas.Add(l_Term);
                            l_Term.Nuevo = true;
                        }
                        catch(Exception)
                        {
                            SetEvento("", "--------------------------------------------------------");
                            SetEvento("", "ERROR INICIANDO LA CONSOLA " + cons.Nombre);
                            SetEvento("", "--------------------------------------------------------");
                        }
                    }

                    //Quitar los elementos que no están
                    List<ConsolaNX0418> l_A_Borrar = _ConsolasRegistradas.Where(x => !bdTerminales.Select(y => y.ID).Contains(x.ID)).ToList();
                    while (l_A_Borrar.Count > 0)
                    {
                        var consola = l_A_Borrar.First();
                        // Each console is disconnected before it is dropped from the list.
                        consola.Desconectar();

                        _ConsolasRegistradas.Remove(consola);
                        l_A_Borrar.Remove(consola);
                    }

                    //Actualizamos los elementos
                    foreach (var consola in _ConsolasRegistradas.Where(x => x.Nuevo))
                    {
                        consola.UpdateEmpleados(_ListaEmpleados);

                        if (_ListaAsociacionConsolaTerminales.ContainsKey(consola.ID))
                        {
                            AsociacionTerminales l_Asociacion = _ListaAsociacionConsolaTerminales[consola.ID];

                            consola.UpdateConexiones(dc, l_Asociacion.ListaPrincipal, l_Asociacion.ListaReserva, _ListaConsolas);
                        }
                        consola.UpdateMotivos(_ListaMotivosAlarmas, _ListaMotivosTareas);

                        consola.Conectar(this);
                    }
                }
            }
        }
        /// <summary>
        /// Every minute syncs the console set. On every tenth call (counter 9 to 10) it reloads
        /// assignments, workers and reasons, pushes them to all consoles, calls UpdateInfoEnConsola
        /// on each, and resets the counter to 0.
        /// </summary>
        private void OnTimer1Minuto(UInt64 iteracion)
        {

            try
            {
                ActualizarTablasBD();
                cont_EnvioInfoSecundaria++;

                // The counter is reset only after a full refresh, so an exception in the refresh
                // leaves it past 10 and the full refresh is tried again the next minute.
                if (cont_EnvioInfoSecundaria >= _MinutosReenvioInfoConsolas)
                {
                    using (BDDataContext l_DC = new BDDataContext())
                    {
                        ActualizarConexiones(false, l_DC);
                        ActualizarListaEmpleados(l_DC);
                        ActualizarMotivos(l_DC);
                        foreach (var consola in ConsolasRegistradas)
                        {
                            if (_ListaAsociacionConsolaTerminales.ContainsKey(consola.ID))
                            {
                                AsociacionTerminales l_Asociacion = _ListaAsociacionConsolaTerminales[consola.ID];

                                consola.UpdateConexiones(l_DC, l_Asociacion.ListaPrincipal, l_Asociacion.ListaReserva, _ListaConsolas);
                            }
                            consola.UpdateEmpleados(_ListaEmpleados);
                            consola.UpdateMotivos(_ListaMotivosAlarmas, _ListaMotivosTareas);

                            consola.UpdateInfoEnConsola();
                        }
                    }
                    cont_EnvioInfoSecundaria = 0;
                }
            }
            catch(Exception ex)
            {
                SetEvento("", "Error procesando mensaje OnTimer1Minuto");
                SetEvento("", ex.Message);
            }
        }

        /// <summary>
        /// Iterates over a snapshot so adding or removing consoles during the tick cannot break
        /// enumeration.
        /// </summary>
        private void OnTimer1Segundo(UInt64 iteracion)
        {
            foreach (var consola in ConsolasRegistradas.ToList())
            {
                consola.Timer1Segundo();
            }
        }

        /// <summary>
        /// Both timer handlers are passed 0 as the iteration number.
        /// </summary>
        protected override void OnProcesarEvento(PGEvento evento)
        {
            if (evento is PGEvento_Timer1m)
            {
                OnTimer1Minuto(0);
            }
            else if (evento is PGEvento_Timer1s)
            {
                OnTimer1Segundo(0);
            }
            else if (evento is SAEvento_NuevaAccionPendiente)
            {
                NuevaAccionPendiente((SAEvento_NuevaAccionPendiente)evento);
            }
            else if (evento is SAEvento_DisparoAvisoFinalizado)
            {
                SAEvento_DisparoAvisoFinalizado l_Evento = (SAEvento_DisparoAvisoFinalizado)evento;
                foreach (var consola in ConsolasRegistradas.ToList())
                {
                    // Finished notices of type 3 close alarms and type 2 close tasks on every
                    // console; other types are ignored.
                    if (l_Evento.Aviso.IDTipoAviso == 3)
                        consola.AlarmaFinalizada(l_Evento.DisparoAviso.IDDisparoAviso);
                    else if (l_Evento.Aviso.IDTipoAviso == 2)
                        consola.TareaFinalizada(l_Evento.DisparoAviso.IDDisparoAviso);
                }
            }
            else if (evento is PAEvento_RecursoModificado && ((PAEvento_RecursoModificado)evento).IDTipoRecurso == -65)
            {
                // Only updates an already registered console; a newly created console resource is
                // picked up by the minute sync. First throws if the resource is no longer in the
                // database.
                int l_ID = ((PAEvento_RecursoModificado)evento).IDRecurso;
                ConsolaNX0418 l_Consola = ConsolasRegistradas.FirstOrDefault(x => x.ID == l_ID);
                if (l_Consola != null)
                {
                    using (BDDataContext dc = new BDDataContext())
                    {
                        l_Consola.UpdateConfig(dc.REC_Recursos.First(x => x.ID == l_ID).LeerConfiguracion() as NX0418);
                    }
                }
            }
        }

        /// <summary>
        /// A new alarm to code (notice type 3, action 5) or task (notice type 2, action 2) goes to the consoles whose
        /// terminals cover the notice's zone, read from the database as GetInfoTerminal and LeerTareasPendientes do.
        /// </summary>
        private void NuevaAccionPendiente(SAEvento_NuevaAccionPendiente evento)
        {
            bool l_EsAlarma = evento.Aviso.IDTipoAviso == 3 && evento.AccionPendiente.IDTipoAccion == 5;
            bool l_EsTarea = evento.Aviso.IDTipoAviso == 2 && evento.AccionPendiente.IDTipoAccion == 2;
            if (!l_EsAlarma && !l_EsTarea)
                return;

            VSBA_AvisoInformacionAgrupada aviBD;
            using (BDDataContext dc = new BDDataContext())
            {
                int l_IDDisparo = evento.AccionPendiente.DisparoAviso.IDDisparoAviso;
                aviBD = dc.VSBA_AvisoInformacionAgrupadas.FirstOrDefault(x => x.IDDisparoAviso == l_IDDisparo);
            }
            // Notices without a zone cannot be matched to terminals and are dropped.
            if (aviBD == null || !aviBD.IDZona.HasValue)
                return;

            // Consoles with no assignment entry receive nothing.
            foreach (var consola in ConsolasRegistradas.ToList())
            {
                if (!_ListaAsociacionConsolaTerminales.ContainsKey(consola.ID))
                    continue;
                AsociacionTerminales l_Asociacion = _ListaAsociacionConsolaTerminales[consola.ID];
                foreach (var terminal in l_Asociacion.ListaPrincipal.Union(l_Asociacion.ListaReserva).Where(x => x.ListaZonasHijas.Contains(aviBD.IDZona.Value)))
                {
                    if (l_EsAlarma)
                    {
                        AlarmasPendientes.Alarma l_Alarma = new AlarmasPendientes.Alarma();
                        l_Alarma.Dispositivo = aviBD.Origen;
                        l_Alarma.FechaAlarma = aviBD.FechaDisparo.ToString("yyyy-MM-dd HH:mm:ss");
                        l_Alarma.IDAlarma = aviBD.IDDisparoAviso;
                        l_Alarma.IDAvisoBD = aviBD.IDAviso.Value;
                        l_Alarma.IDPaciente = aviBD.IDReferencia.HasValue ? aviBD.IDReferencia.Value : 0;
                        l_Alarma.TextoAlarma = aviBD.TextoAviso;
                        l_Alarma.Zona = aviBD.Zona;
                        // An alarm is sent once for each matching terminal, tagged with that
                        // terminal's address.
                        consola.NuevaAlarmaPendiente(l_Alarma, terminal.IP);
                    }
                    else
                    {
                        TareasPendientes.Tarea l_Tarea = new TareasPendientes.Tarea();
                        // Tasks use a day-first date format, unlike alarms.
                        l_Tarea.FechaTarea = aviBD.FechaDisparo.ToString("dd-MM-yyyy HH:mm:ss");
                        l_Tarea.IDTarea = aviBD.IDDisparoAviso;
                        l_Tarea.IDAvisoBD = aviBD.IDAviso.Value;
                        // Prefixes the zone when there is one, e.g. "Zone: text".
                        l_Tarea.Texto = String.IsNullOrEmpty(aviBD.Zona) ? aviBD.TextoAviso : aviBD.Zona + ": " + aviBD.TextoAviso;
                        consola.NuevaTareaPendiente(l_Tarea);
                        // A task is sent at most once per console, however many of its terminals
                        // match.
                        break;
                    }
                }
            }
        }


        private void PantallaTactil_MensajeRecibido(ConsolaNX0418 terminal, MensajesNX0418 mensaje)
        {
           
        }
    }
}
