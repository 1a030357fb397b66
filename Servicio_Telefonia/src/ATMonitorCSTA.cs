/*
 * Watches the handsets and alarm lines on a phone exchange over CSTA and turns their call-state
 * changes into residential alarm notices. Iniciar connects with this object as the event sink,
 * gives each virtual terminal (one per TipoAlarma) its configured extension, and starts monitoring
 * every DECT phone. When a monitored phone dials a virtual terminal's extension, OnEstadoLlamando
 * builds an SAAviso and stores its zone, date and origin on that Telefono. OnNuevaAccionPendiente
 * later matches the saved notice by those values to learn its IDAviso. OnEstadoHablando and
 * OnEstadoReposo use that ID to record acceptance and attention, and each change sends an update
 * event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BD;
using Servicio_Telefonia.Properties;
using PAComun;
using PAComun.ConfiguracionRecursosXML;
using PAComun.SistemaAvisos;
using static PAComun.ServicioTelefonia.ConfiguracionServicioTelefonia;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases;
using PGNucleo;
using CSTA;
using TipoAlarma = PAComun.ServicioTelefonia.ConfiguracionServicioTelefonia.TipoAlarma;

namespace Servicio_Telefonia
{
    /// <summary>
    /// Receives CSTA call-state notifications through ICSTANotificacion and keeps per-phone alarm
    /// state in memory between those calls.
    /// </summary>
    public class ATMonitorCSTA : ICSTANotificacion
    {
        /// <summary>
        /// Exchange connection; the same instance is used to connect, to start and stop monitoring
        /// each extension, and to disconnect.
        /// </summary>
        private CSTA.CSTA _CSTA = new CSTA.CSTA();
        /// <summary>
        /// One entry per TipoAlarma value, built in the constructor; Iniciar fills in their
        /// extensions, and OnEstadoLlamando matches dialled numbers against them.
        /// </summary>
        private List<TerminalVirtual> _TerminalesVirtuales = new List<TerminalVirtual>();
        /// <summary>
        /// Monitored phones, rebuilt by each Iniciar call; the event handlers find entries here by
        /// extension and keep their alarm state on them.
        /// </summary>
        private List<Telefono> _Telefonos = new List<Telefono>();
        private Servicio_Telefonia _Servicio;

        public List<TerminalVirtual> ListaTVs
        {
            get
            {
                return _TerminalesVirtuales;
            }
        }

        internal IEnumerable<Telefono> ListaTelefonos
        {
            get { return  _Telefonos; }
        }



        /// <summary>
        /// Creates one virtual terminal per enum value, so the list has as many entries as
        /// TipoAlarma has values; extensions stay unset until Iniciar.
        /// </summary>
        public ATMonitorCSTA(Servicio_Telefonia servicio)
        {
            _Servicio = servicio;

            foreach (TipoAlarma tipo in Enum.GetValues(typeof(TipoAlarma)))
            {
                TerminalVirtual terminal = new TerminalVirtual();
                terminal.Tipo = tipo;
                _TerminalesVirtuales.Add(terminal);
            }
        }

        /// <summary>
        /// Returns false without touching state if the connection fails; otherwise reloads the
        /// phone list and returns true. Connecting before Monitorizar is required, because the
        /// later monitoring calls go through the same connection.
        /// </summary>
        public bool Iniciar()
        {
            if (!_CSTA.Conectar(_Servicio.MiConfiguracion.ConfiguracionCSTA.IPCentral, this))
                return false;
            // Clearing first keeps repeated calls from adding the same phone twice.
            _Telefonos.Clear();

            // Each virtual terminal takes the extension of the first configured entry of its type;
            // a type with no entry is given the default, a null string, so the match in
            // OnEstadoLlamando skips it.
            foreach (var tv in _TerminalesVirtuales)
            {
                tv.Extension = _Servicio.MiConfiguracion.ConfiguracionCSTA.TiposAlarma.Where(x => x.Tipo == tv.Tipo)
                    .Select(x => x.Extension).FirstOrDefault();
            }

            using (BDDataContext dc = new BDDataContext())
            {
                // Every DECT resource gets a Telefono, even one without a usable configuration, so
                // the list mirrors the database rows.
                foreach (REC_Recurso dect in dc.REC_Recursos.Where(x => x.IDTipoRecurso == (int)REC_TipoRecurso.EnumTipoSistema.DECT))
                {
                    Telefono tel = new Telefono();
                    tel.Estado = EstadoTelefono.REPOSO;
                    ConfiguracionRecursoXML conf = dect.LeerConfiguracion();
                    if (conf != null)
                    {
                        // A configuration that is not a Dispositivo_Telefonico, or a failing
                        // Monitorizar call, is swallowed here; the phone is still added, with
                        // Monitorizando left false if the call never returned.
                        try
                        {
                            tel.Extension = ((Dispositivo_Telefonico)conf).Telefono;

                            if (tel.Extension != null)
                                tel.Monitorizando = _CSTA.Monitorizar(tel.Extension);
                        }
                        catch
                        {
                        }
                    }
                    // IDRecurso links the phone back to its DECT resource, where the event
                    // handlers look up the person assigned to it.
                    tel.IDRecurso = dect.ID;

                    _Telefonos.Add(tel);
                }
                return true;
            }
        }

        /// <summary>
        /// Ends monitoring only for phones where Monitorizar succeeded, then closes the connection.
        /// </summary>
        public void Detener()
        {
            foreach (Telefono tel in _Telefonos)
            {
                if (tel.Monitorizando)
                    _CSTA.FinMonitorizar(tel.Extension);
            }
            _CSTA.Desconectar();
        }


        /// <summary>
        /// Carries no data; sending it only tells listeners that phone or alarm state has changed.
        /// </summary>
        public class ATEventoActualizarCSTA : PGEvento
        {

        }

        /// <summary>
        /// Called after each state change in the event handlers so clients can refresh.
        /// </summary>
        private void EnviarActualizacion()
        {
            ATEventoActualizarCSTA evento = new ATEventoActualizarCSTA();

            _Servicio.Servidor.EnviarEvento(_Servicio, evento);
        }

        /// <summary>
        /// Returns null when no terminal has this extension; callers that need a room use
        /// DarIDHabitacion, which throws instead.
        /// </summary>
        private PLA_Zona DarHabitacion(string extension, BDDataContext dc)
        {
            REC_Recurso recTelefono = DarTerminal(extension, dc);
            
            if (recTelefono == null)
                return null;
            else
                return recTelefono.PLA_Zona;
        }


        /// <summary>
        /// ToList brings every configured IBERNUM resource into memory so LeerConfiguracion can run
        /// on each row; the first whose Terminal configuration has this extension wins, and the
        /// comparison is exact, unlike the case-insensitive matching on _Telefonos.
        /// </summary>
        private REC_Recurso DarTerminal(string extension, BDDataContext dc)
        {
            return dc.REC_Recursos
                        .Where(x => x.IDTipoRecurso == (int)REC_TipoRecurso.EnumTipoSistema.IBERNUM && x.Configuracion != null)
                        .ToList()
                        .FirstOrDefault(x => ((Terminal)(x.LeerConfiguracion())).Telefono == extension);
        }

        /// <summary>
        /// Throwing variant of DarTerminal, used where an alarm cannot be built without an origin.
        /// </summary>
        private int DarIDTerminal(string extension, BDDataContext dc)
        {
           
            REC_Recurso recTelefono = DarTerminal(extension, dc);

            if (recTelefono == null)
                throw new Exception("No se ha encontrado el terminal");

            return recTelefono.ID;
        }

        /// <summary>
        /// Finds the UPC resource in the terminal's room whose wired position equals numero, e.g.
        /// numero 2 picks the one with Posicion 2; throws a localized message if none matches.
        /// </summary>
        private int DarIDPulsador(string extension, int numero, BDDataContext dc)
        {
            REC_Recurso recPulsador = DarRecursosEnHabitacion(extension, REC_TipoRecurso.EnumTipoSistema.UPC, dc).FirstOrDefault(x => ((Dispositivo_Cableado)x.LeerConfiguracion()).Posicion == numero);

            if (recPulsador == null)
                throw new Exception(string.Format(Resources.ATMonitorCSTA_NoSeHaEncontradoElPulsador0EnLaHabitacion1,numero, extension));

            return recPulsador.ID;
        }

        /// <summary>
        /// Same lookup as DarIDPulsador but for UTC resources.
        /// </summary>
        private int DarIDTirador(string extension, int numero, BDDataContext dc)
        {
            REC_Recurso recTirador = DarRecursosEnHabitacion(extension, REC_TipoRecurso.EnumTipoSistema.UTC, dc).FirstOrDefault(x => ((Dispositivo_Cableado)x.LeerConfiguracion()).Posicion == numero);

            if (recTirador == null)
                throw new Exception(string.Format(Resources.ATMonitorCSTA_NoSeHaEncontradoElTirador0EnLaHabitacion1, numero, extension));

            return recTirador.ID;
        }

        /// <summary>
        /// Throws rather than returning null, so CrearAviso and its callers fail when the terminal
        /// has no room.
        /// </summary>
        private int DarIDHabitacion(string extension, BDDataContext dc)
        {
            PLA_Zona hab = DarHabitacion(extension, dc);
            if (hab == null)
                throw new Exception(Resources.ATMonitorCSTA_ElTerminalNoEstaAsociadoAUnaHabitacion);
            else
                return hab.ID;
        }

        /// <summary>
        /// Walks the room's child zones and picks the one whose Posicion equals numero, then
        /// returns the UCRPort resource in that zone. Example: numero 3 with child zones at
        /// positions 1, 2, 3 selects the third zone; if it holds no UCRPort, the break leaves the
        /// loop and the exception below is thrown, as it is when no child zone has that position.
        /// </summary>
        private REC_Recurso DarUCR(string extension, int numero, BDDataContext dc)
        {
            foreach (int idzona in dc.PLA_LeerZonasHijas(DarIDHabitacion(extension, dc)).Select(x => x.IDZona).ToList())
            {
                if (dc.PLA_Zonas.FirstOrDefault(x => x.ID == idzona).Posicion == numero)
                {

                    REC_Recurso ucr = dc.REC_Recursos.FirstOrDefault(x => x.IDZona == idzona && x.IDTipoRecurso == (int)REC_TipoRecurso.EnumTipoSistema.UCRPort);

                    if (ucr == null)
                        break;

                    return ucr;
                }
            }
            throw new Exception(string.Format(Resources.ATMonitorCSTA_NoSeHaEncontradoLaUCR0EnLaHabitacion1,numero,extension));
        }

        /// <summary>
        /// Same position lookup as DarIDTirador, applied to wireless pull-cord resources; their
        /// configuration is still read as Dispositivo_Cableado.
        /// </summary>
        private int DarIDTiradorIn(string extension, int numero, BDDataContext dc)
        {
            REC_Recurso recTirador = DarRecursosEnHabitacion(extension, REC_TipoRecurso.EnumTipoSistema.Tirador_Inalambrico, dc).FirstOrDefault(x => ((Dispositivo_Cableado)x.LeerConfiguracion()).Posicion == numero);

            if (recTirador == null)
                throw new Exception(string.Format(Resources.ATMonitorCSTA_NoSeHaEncontradoElTiradorInalambrico0EnLaHabitacion1, numero, extension));

            return recTirador.ID;
        }

        /// <summary>
        /// Collects resources of the given type that either have no parent and sit in the
        /// terminal's room or one of its child zones, or hang directly under the terminal resource.
        /// </summary>
        private List<REC_Recurso> DarRecursosEnHabitacion(string extension, REC_TipoRecurso.EnumTipoSistema tipo, BDDataContext dc)
        {
            REC_Recurso terminal = DarTerminal(extension, dc);
            PLA_Zona hab=terminal.PLA_Zona;

            List<int?> hijas = dc.PLA_LeerZonasHijas(hab.ID).Select(x => x.IDZona).ToList();
            // The room itself is added so devices placed directly in it are found along with those
            // in child zones.
            hijas.Add(hab.ID);

            return dc.REC_Recursos.Where(x => x.IDTipoRecurso == (int)tipo && ((x.IDRecursoPadre == null && hijas.Contains(x.IDZona))
                 || (x.IDRecursoPadre != null && x.IDRecursoPadre == terminal.ID)) && x.Configuracion != null).ToList();

        }


        /// <summary>
        /// Builds the notice for one alarm type raised from the given extension: each case sets the
        /// origin resource type and ID and a text naming the room. Any lookup failure throws out of
        /// here. An alarm type not listed returns null before the common fields are set.
        /// </summary>
        private SAAviso CrearAviso(TipoAlarma tipoAlarma, DateTime fecha, string extension, BDDataContext dc)
        {
            SAAviso aviso = new SAAviso();

            SAActorAviso_Recurso origen = new SAActorAviso_Recurso();
            string texto = "";

            REC_Recurso recUCR;

            switch (tipoAlarma)
            {
                // A BOTON alarm has the terminal itself as origin.
                case TipoAlarma.BOTON:

                    origen.IDTipoRecurso = (int)REC_TipoRecurso.EnumTipoSistema.IBERNUM;
                    origen.ID = DarIDTerminal(extension, dc);
                    texto = string.Format(Resources.ATMonitorCSTA_AlarmaDeBotonEn0, DarHabitacion(extension, dc).Nombre);
                    break;

               
                case TipoAlarma.PULSADOR_1:

                    origen.IDTipoRecurso = (int)REC_TipoRecurso.EnumTipoSistema.UPC;
                    origen.ID = DarIDPulsador(extension, 1, dc);
                    texto = string.Format(Resources.ATMonitorCSTA_AlarmaDePulsador1En0, DarHabitacion(extension, dc).Nombre);
                    break;

                case TipoAlarma.PULSADOR_2:

                    origen.IDTipoRecurso = (int)REC_TipoRecurso.EnumTipoSistema.UPC;
                    origen.ID = DarIDPulsador(extension, 2, dc);
                    texto = string.Format(Resources.ATMonitorCSTA_AlarmaDePulsador2En0, DarHabitacion(extension, dc).Nombre);
                    break;

                case TipoAlarma.TIRADOR_1:

                    origen.IDTipoRecurso = (int)REC_TipoRecurso.EnumTipoSistema.UTC;
                    origen.ID = DarIDTirador(extension, 1, dc);
                    texto = string.Format(Resources.ATMonitorCSTA_AlarmaDeTirador1En0, DarHabitacion(extension, dc).Nombre);
                    break;

                case TipoAlarma.TIRADOR_2:

                    origen.IDTipoRecurso = (int)REC_TipoRecurso.EnumTipoSistema.UTC;
                    origen.ID = DarIDTirador(extension, 2, dc);
                    texto = string.Format(Resources.ATMonitorCSTA_AlarmaDeTirador2En0, DarHabitacion(extension, dc).Nombre);

                    break;


                case TipoAlarma.TIRADOR_INALAMBRICO_1:

                    origen.IDTipoRecurso = (int)REC_TipoRecurso.EnumTipoSistema.Tirador_Inalambrico;
                    origen.ID = DarIDTiradorIn(extension, 1, dc);
                    texto = string.Format(Resources.ATMonitorCSTA_AlarmaDeTiradorInalambrico1En0, DarHabitacion(extension, dc).Nombre);

                    break;
                case TipoAlarma.TIRADOR_INALAMBRICO_2:

                    origen.IDTipoRecurso = (int)REC_TipoRecurso.EnumTipoSistema.Tirador_Inalambrico;
                    origen.ID = DarIDTiradorIn(extension, 2, dc);
                    texto = string.Format(Resources.ATMonitorCSTA_AlarmaDeTiradorInalambrico2En0, DarHabitacion(extension, dc).Nombre);

                    break;

                // UCR alarms also set the notice's Referencia to the client linked to the UCR
                // port, when there is one; UCR_1 to UCR_6 differ only in the child-zone position
                // passed to DarUCR.
                case TipoAlarma.UCR_1:

                    recUCR = DarUCR(extension, 1, dc);

                    origen.IDTipoRecurso = (int)REC_TipoRecurso.EnumTipoSistema.UCRPort;
                    origen.ID = recUCR.ID;

                    if (recUCR.PAC_Persona != null)
                    {
                        aviso.Referencia = new SAActorAviso_Cliente();
                        aviso.Referencia.ID = recUCR.PAC_Persona.ID;
                    }
                    texto = string.Format(Resources.ATMonitorCSTA_AlarmaDeUCREn0, DarHabitacion(extension, dc).Nombre);

                    break;

                case TipoAlarma.UCR_2:

                    recUCR = DarUCR(extension, 2, dc);

                    origen.IDTipoRecurso = (int)REC_TipoRecurso.EnumTipoSistema.UCRPort;
                    origen.ID = recUCR.ID;

                    if (recUCR.PAC_Persona != null)
                    {
                        aviso.Referencia = new SAActorAviso_Cliente();
                        aviso.Referencia.ID = recUCR.PAC_Persona.ID;
                    }
                    texto = string.Format(Resources.ATMonitorCSTA_AlarmaDeUCREn0, DarHabitacion(extension, dc).Nombre);

                    break;

                case TipoAlarma.UCR_3:

                    recUCR = DarUCR(extension, 3, dc);

                    origen.IDTipoRecurso = (int)REC_TipoRecurso.EnumTipoSistema.UCRPort;
                    origen.ID = recUCR.ID;

                    if (recUCR.PAC_Persona != null)
                    {
                        aviso.Referencia = new SAActorAviso_Cliente();
                        aviso.Referencia.ID = recUCR.PAC_Persona.ID;
                    }
                    texto = string.Format(Resources.ATMonitorCSTA_AlarmaDeUCREn0, DarHabitacion(extension, dc).Nombre);

                    break;

                case TipoAlarma.UCR_4:

                    recUCR = DarUCR(extension, 4, dc);

                    origen.IDTipoRecurso = (int)REC_TipoRecurso.EnumTipoSistema.UCRPort;
                    origen.ID = recUCR.ID;

                    if (recUCR.PAC_Persona != null)
                    {   
                        aviso.Referencia = new SAActorAviso_Cliente();
                        aviso.Referencia.ID = recUCR.PAC_Persona.ID;
                    }
                    texto = string.Format(Resources.ATMonitorCSTA_AlarmaDeUCREn0, DarHabitacion(extension, dc).Nombre);

                    break;

                case TipoAlarma.UCR_5:

                    recUCR = DarUCR(extension, 5, dc);

                    origen.IDTipoRecurso = (int)REC_TipoRecurso.EnumTipoSistema.UCRPort;
                    origen.ID = recUCR.ID;

                    if (recUCR.PAC_Persona != null)
                    {
                        aviso.Referencia = new SAActorAviso_Cliente();
                        aviso.Referencia.ID = recUCR.PAC_Persona.ID;
                    }
                    texto = string.Format(Resources.ATMonitorCSTA_AlarmaDeUCREn0, DarHabitacion(extension, dc).Nombre);

                    break;

                case TipoAlarma.UCR_6:

                    recUCR = DarUCR(extension, 6, dc);

                    origen.IDTipoRecurso = (int)REC_TipoRecurso.EnumTipoSistema.UCRPort;
                    origen.ID = recUCR.ID;

                    if (recUCR.PAC_Persona != null)
                    {
                        aviso.Referencia = new SAActorAviso_Cliente();
                        aviso.Referencia.ID = recUCR.PAC_Persona.ID;
                    }
                    texto = string.Format(Resources.ATMonitorCSTA_AlarmaDeUCREn0, DarHabitacion(extension, dc).Nombre);

                    break;

                default: return null;
            }

            // Common fields: every notice is assigned to all workers, typed as a telephony
            // residential alarm, and placed in the terminal's room.
            aviso.TipoAsignacion = SATipoAsignacionAviso.A_TODOS;
            aviso.IDTipoAviso = (int)TipoAviso.ALARMA_TELEFONIA_ALARMAS_RESIDENCIALES;
            aviso.Origen = origen;
            aviso.IDZona = DarIDHabitacion(extension, dc);
            // FechaCreacion is the same value that OnEstadoLlamando copies to the phone, and
            // OnNuevaAccionPendiente later compares the two for exact equality.
            aviso.FechaCreacion = fecha;
            aviso.Texto = texto;
            aviso.Destinos=new List<SAActorAviso>(){new SAActorAviso_TodosTrabajadores()};
           

            return aviso;
        }

        /// <summary>
        /// Call state of a monitored phone, changed only by the On* handlers.
        /// </summary>
        internal enum EstadoTelefono { REPOSO, HABLANDO, LLAMANDO }

        /// <summary>
        /// In-memory state of one monitored DECT phone. Alarma, FechaAlarma, IDZona and
        /// IDRecursoOrigen describe the last alarm it raised, and the last three together act as
        /// the key for finding the saved notice. IDAviso stays null until that notice's ID arrives
        /// in OnNuevaAccionPendiente.
        /// </summary>
        internal class Telefono
        {
            public string Extension { get; set; }
            public int IDRecurso { get; set; }
            public EstadoTelefono Estado { get; set; }
            public bool Monitorizando { get; set; }

            public TipoAlarma? Alarma { get; set; }

            internal DateTime FechaAlarma { get; set; }

            internal int IDZona { get; set; }

            internal int IDRecursoOrigen { get; set; }

            internal int? IDAviso { get; set; }
        }

        /// <summary>
        /// Marks the phone as talking and, if its alarm notice already has an ID, records
        /// acceptance for it; without an ID only the state changes and an update is sent. Phones
        /// are matched case-insensitively, and those with no extension are skipped.
        /// </summary>
        public void OnEstadoHablando(string extension, string llamante, string marcado)
        {
            Telefono c = _Telefonos.FirstOrDefault(x => (x.Extension!=null && x.Extension.Equals(extension, StringComparison.CurrentCultureIgnoreCase)));

            if (c != null)
            {
                BDDataContext dc = new BDDataContext();
                c.Estado = EstadoTelefono.HABLANDO;
                // The acceptance carries the room of the last alarm, the terminal for this
                // extension if found, the DECT resource, and the person linked to it when there is
                // one.
                Aceptacion atencion = new Aceptacion();
                atencion.IDHabitacion = c.IDZona;
                atencion.FechaRecepcion = DateTime.Now;
                atencion.FechaAceptacion = DateTime.Now;
                REC_Recurso recTerminal = DarTerminal(extension, dc);
                if (recTerminal != null)
                    atencion.IDTerminal = recTerminal.ID;
                atencion.IDRecursoMedio = c.IDRecurso;
                REC_Recurso recDECT = dc.REC_Recursos.FirstOrDefault(x => x.ID == c.IDRecurso);
                if (recDECT != null)
                {
                    if (recDECT.PAC_Persona != null)
                        atencion.IDPersona = recDECT.PAC_Persona.ID;
                }
                atencion.IDAviso = c.IDAviso;

                if(c.IDAviso.HasValue)
                {
                    _Servicio.EjecutarAceptar(atencion);
                    _Servicio.AceptarAlarmaEnviadaOnline(c.IDAviso.Value, atencion.FechaAceptacion);
                }
                
                EnviarActualizacion();
            }
        }
        /// <summary>
        /// Raises an alarm when a monitored phone dials the extension of a virtual terminal: the
        /// dialled number picks the alarm type, and only phones whose terminal has a room are
        /// handled.
        /// </summary>
        public void OnEstadoLlamando(string extension, string llamante, string marcado)
        {
            Telefono c = _Telefonos.FirstOrDefault(x => (x.Extension!=null && x.Extension.Equals(extension, StringComparison.CurrentCultureIgnoreCase)));

            if (c != null)
            {
                BDDataContext dc = new BDDataContext();
                
               REC_Recurso terminal = DarTerminal(extension, dc);
            
            
                if(terminal != null && terminal.PLA_Zona!=null)
                {
                    TerminalVirtual tv = _TerminalesVirtuales.FirstOrDefault(x => (x.Extension!=null && x.Extension.Equals(marcado, StringComparison.CurrentCultureIgnoreCase)));

                    if (tv != null)
                    {
                        // Alarma and Estado are set before CrearAviso, so they keep these values
                        // even if building the notice throws; every exception here is logged, not
                        // rethrown.
                        try
                        {
                            c.Alarma = tv.Tipo;
                            c.Estado = EstadoTelefono.LLAMANDO;
                       
                            // The notice's origin and room are resolved from the caller number
                            // passed in, while the terminal ID for CrearAlarma comes from the
                            // monitored extension.
                            SAAviso aviso = CrearAviso(tv.Tipo, DateTime.Now, llamante, dc);

                           // IDAviso is reset so OnNuevaAccionPendiente can attach the ID of this
                           // new notice; zone, date and origin are stored as the key it matches
                           // on.
                           c.IDAviso = null;
                            c.IDZona = aviso.IDZona.Value;
                      
                            c.FechaAlarma = aviso.FechaCreacion;
                            c.IDRecursoOrigen = aviso.Origen.ID;

                            _Servicio.CrearAlarma(null,aviso, false,false, false, null, terminal.ID, extension, SBA_TipoAlarma.EnumTipoSistema.UTC, null, null);

                            EnviarActualizacion();
                        }
                        catch(Exception ex)
                        {
                            PGLog.LogError("Error creando alarma", ex);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns the phone to rest. If it was talking and AtenderConDECT is on, records attention
        /// for the alarm notice when its ID is known. The alarm fields are then cleared in every
        /// case.
        /// </summary>
        public void OnEstadoReposo(string extension)
        {
            Telefono tel = _Telefonos.FirstOrDefault(x => (x.Extension!=null && x.Extension.Equals(extension, StringComparison.CurrentCultureIgnoreCase)));
            if (tel != null)
            {
                if (tel.Estado == EstadoTelefono.LLAMANDO)
                {
                    tel.Estado = EstadoTelefono.REPOSO;
                }
                else if (tel.Estado == EstadoTelefono.HABLANDO)
                {
                    tel.Estado = EstadoTelefono.REPOSO;
                    BDDataContext dc = new BDDataContext();
                    
                    if (_Servicio.MiConfiguracion.AtenderConDECT)
                    {
                        // Built the same way as the acceptance in OnEstadoHablando, with
                        // PuedeSerAtencion set.
                        Atencion atencion = new Atencion();
                        atencion.IDHabitacion = tel.IDZona;
                        atencion.FechaRecepcion = DateTime.Now;
                        atencion.FechaAtencion = DateTime.Now;
                        REC_Recurso recTerminal = DarTerminal(extension, dc);
                        if (recTerminal != null)
                            atencion.IDTerminal = recTerminal.ID;
                        atencion.IDRecursoMedio = tel.IDRecurso;
                        REC_Recurso recDECT = dc.REC_Recursos.FirstOrDefault(x => x.ID == tel.IDRecurso);
                        if (recDECT != null)
                        {
                            if (recDECT.PAC_Persona != null)
                                atencion.IDPersona = recDECT.PAC_Persona.ID;
                        }
                        atencion.IDAviso = tel.IDAviso;
                        atencion.PuedeSerAtencion = true;

                        if(tel.IDAviso.HasValue)
                        {
                            _Servicio.EjecutarAtencion(atencion);
                            _Servicio.AtenderAlarmaEnviadaOnline(tel.IDAviso.Value, atencion.FechaAtencion);   
                        }
                        

                       
                    }
                }
                // Cleared after any call ends, so a later answer on this phone does not act on
                // this alarm.
                tel.IDAviso = null;
                tel.Alarma = null;
                EnviarActualizacion();
            }
        }

        /// <summary>
        /// Links a newly saved notice to the phone that raised it. Only telephony residential
        /// alarms are handled, and notices with no matching phone are ignored.
        /// </summary>
        internal void OnNuevaAccionPendiente(SAEvento_NuevaAccionPendiente accion)
        {
     
            if (accion.Aviso == null)
                return;

            if (accion.Aviso.IDTipoAviso == (int)TipoAviso.ALARMA_TELEFONIA_ALARMAS_RESIDENCIALES)
            {
                // Matches on room, exact creation time and origin resource, the three values
                // stored on the phone in OnEstadoLlamando.
                Telefono tel = _Telefonos.FirstOrDefault(x => x.IDZona == accion.Aviso.IDZona && x.FechaAlarma == accion.Aviso.FechaCreacion && x.IDRecursoOrigen == accion.Aviso.Origen.ID);
                if (tel == null)
                    return;

                // Only the first matching notice is taken; later ones leave IDAviso and the online
                // record unchanged.
                if(!tel.IDAviso.HasValue)
                {
                    tel.IDAviso = accion.Aviso.IDAviso;
                    
                    _Servicio.AñadirAlarmaEnviadaOnline(accion.Aviso.IDZona.Value, accion.Aviso.FechaCreacion, accion.Aviso.IDAviso.Value);
                }
                
            }
        }

        /// <summary>
        /// Replaces the configured alarm-type list with one fresh entry per TipoAlarma, without
        /// extensions; Iniciar reads this list to assign extensions, so it must be filled in before
        /// the next start.
        /// </summary>
        internal void InicializarConfiguracion()
        {
            _Servicio.MiConfiguracion.ConfiguracionCSTA.TiposAlarma.Clear();

            foreach (TipoAlarma tipo in Enum.GetValues(typeof(TipoAlarma)))
            {
                TerminalVirtual terminal = new TerminalVirtual();
                terminal.Tipo = tipo;
                _Servicio.MiConfiguracion.ConfiguracionCSTA.TiposAlarma.Add(terminal);
            }
        }

    }
}
