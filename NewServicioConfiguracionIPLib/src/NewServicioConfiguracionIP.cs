/*
 * Runs a host service that keeps an in-memory list of IP and BLE terminals taken from the database
 * resource table, keeps that list in step with database changes, and drives the terminals'
 * configuration over broadcast UDP. OnIniciar binds the UDP socket, creates the firmware lists,
 * reports the active settings and loads the terminals last; OnFinalizar closes the socket and
 * empties the list. OnProcesarEvento routes host events, mostly by flagging terminals as pending
 * some kind of reprogramming. The one-second timer event runs OnMetodoPeriodico, which reads
 * 108-byte UDP frames and hands each to the terminal whose MAC it carries, refreshes the terminal
 * list and UCR positions, reaps finished firmware update threads and calls each terminal's own
 * periodic method. Caches of worker functions, PINs, UCRs, coding reasons and firmware images are
 * built from the database here and exposed through getters, and every window update goes through
 * Invoke.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using BD;
using NewServicioConfiguracionIPLib.ObjetosConfiguracion;
using NewServicioConfiguracionIPLib.ObjetosConfiguracionTerminal.ConfiguracionMotivos;
using MotivosCodificacionNEW = PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion;
using NewServicioConfiguracionIPLib.Properties;
using PAComun;
using PAComun.ConfiguracionRecursosXML;
using PAComun.Clases;
using PAComun.Clases.Areas.NewSistemaCodificaciones.Eventos;
using PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion;
using PAComun.GestionPlazas;
using PAComun.NewServicioConfiguracionIP;
using PAComun.ServicioTelefonia;
using PGNucleo;
using PAComun.Clases.Areas.NewSistemaCodificaciones.MotivosCodificacion.SAParametroCodificacion.SAParametroCodificacionLista;

namespace NewServicioConfiguracionIPLib
{
    public partial class NewServicioConfiguracionIP : PGServicio
    {
        #region Micodigo
        /// <summary>
        /// Card list returned by GetTarjetas. MarcarTarjetasMemoriaNoProcesadas creates it on
        /// demand when it is null before clearing each entry's Procesado flag, so it is null until
        /// something allocates it.
        /// </summary>
        private List<InfoTarjeta> _Tarjetas;
        /// <summary>
        /// PIN cache rebuilt by ActualizarPINMemoria with a mark-and-sweep on the Procesado flag.
        /// It is set to null when a reload throws, so GetPines can hand out null, and the next
        /// reload starts from a new empty list.
        /// </summary>
        private List<InfoPIN> _Pines;
        /// <summary>
        /// UCR cache, one entry per UCR resource with the terminal it is programmed on and its
        /// assigned position. ComprobarProgramacionUCRs builds it; null means not built yet or the
        /// last build threw, and GetUCR reacts to null by building it.
        /// </summary>
        private List<InfoUCR> _UCRs;
        /// <summary>
        /// Coding reasons currently loaded. ActualizarMotivosCodificacionEnMemoria replaces the
        /// whole list on each reload and sets it to null when the reload throws.
        /// </summary>
        private List<MotivoPadreConfigurado> _MotivosConfiguracion;


        /// <summary>
        /// Datagram socket bound in UDPIniciarComunicacion, polled by UDPRecibir on every tick,
        /// used by UDPEnviar for every outgoing frame and closed by OnFinalizar. While it is null,
        /// UDPRecibir returns without reading.
        /// </summary>
        private Socket _SocketUDP;
        /// <summary>
        /// Destination port for every outgoing frame. It is a fixed field, not read from
        /// MiConfiguracion, so the listening socket's port (PuertoUDP) can differ from it.
        /// </summary>
        private int _PuertoRemotoUDP = 10378;
        /// <summary>
        /// Every terminal the service manages. Entries are found by Identificador (the database
        /// resource ID) for events and by the normalized DireccionMAC for incoming UDP frames. Each
        /// entry's Procesado flag drives the mark-and-sweep done by ActualizarTerminalesMemoria.
        /// </summary>
        private List<TerminalIP> _Terminales = new List<TerminalIP>();

        /// <summary>
        /// UTC time from which the card check is due; null turns the check off. OnIniciar sets it
        /// to the current time when cards must be checked at start, and
        /// ActualizarFechaComprobacionTarjetasProgramadas moves it forward by the configured
        /// minutes.
        /// </summary>
        private DateTime? _SiguienteComprobacionTarjetas;
        /// <summary>
        /// UTC time from which OnMetodoPeriodico runs ComprobarProgramacionUCRs; null means no
        /// periodic UCR check. It is set to now at start when UCRs are checked at start, otherwise
        /// scheduled a period ahead.
        /// </summary>
        private DateTime? _SiguienteComprobacionUCR;
        /// <summary>
        /// UTC time from which HayQueComprobarClientes reports the client check as due;
        /// ActualizarFechaComprobacionClientes sets it, and a configured period of zero leaves it
        /// null.
        /// </summary>
        private DateTime? _SiguienteComprobacionClientes;
        /// <summary>
        /// Firmware update jobs, each running on its own thread. IniciarActualizacionFirmware
        /// compares their count with the configured maximum, and
        /// ComprobacionPeriodicaActualizacionFirmware removes the finished ones. The list is
        /// created in OnIniciar, so both methods need the service to have started.
        /// </summary>
        private List<ActualizarFirmware> _ActualizacionesFW;
        /// <summary>
        /// Cache of firmware images keyed by device reference ID. CargarFirmware removes any entry
        /// with the same IdReferencia before adding, so there is at most one per ID; the
        /// NuevaVersionFirmware action clears the whole cache so later lookups reload lazily.
        /// </summary>
        private List<VersionFirmware> _VersionesFirmware;
        /// <summary>
        /// UTC time of the next full terminal list refresh, set at the end of each
        /// ActualizarTerminalesMemoria when the configured period is not zero. With a period of 5
        /// minutes and a refresh at 10:00:00 UTC, OnMetodoPeriodico refreshes again on the first
        /// tick at or after 10:05:00.
        /// </summary>
        private DateTime? _SiguienteComprobacionTerminales;
        /// <summary>
        /// Worker functions (PIN, cards, type, permissions, menu positions) built by
        /// ActualizarFuncionesTrabajadoresEnMemoria. Once created, the same list instance is
        /// cleared and refilled, so any holder of the list returned by GetFuncionesTrabajadores
        /// sees each rebuild.
        /// </summary>
        private List<FuncionTrabajadorConfigurada> _FuncionesTrabajadores;

        /// <summary>
        /// Runs on every tick from OnMetodoPeriodico. It walks a ToList copy so that finished jobs
        /// can be removed from _ActualizacionesFW inside the loop without breaking the enumeration.
        /// Jobs whose thread is still alive are left alone. For a finished job, its Resultado goes
        /// to the terminal whose database IP equals the job's DireccionIP, and the job leaves the
        /// list, which frees a slot for IniciarActualizacionFirmware.
        /// </summary>
        private void ComprobacionPeriodicaActualizacionFirmware()
        {
            // Creado especificamente para terminales que se actualizan por BLE
            foreach (ActualizarFirmware actualizarFirmware in _ActualizacionesFW.ToList())
            {
                if (actualizarFirmware.Hebra.IsAlive) continue;
                // The job is matched to its terminal by the IP stored in the database, not by MAC.
                // When no terminal matches, for example because it was removed during the update,
                // the result is not delivered, but the job is still removed below.
                TerminalIP terminal = _Terminales.FirstOrDefault(x => x.BDDireccionIP == actualizarFirmware.DireccionIP);
                if (terminal != null) terminal.AsyncEnviadoFirmware(actualizarFirmware.Resultado);
                _ActualizacionesFW.Remove(actualizarFirmware);
                actualizarFirmware.Hebra.Abort();
            }
        }
        #endregion
        #region Propiedaes de la clase

        /// <summary>
        /// Tells the PGServicio base which configuration type to create; MiConfiguracion below
        /// casts Configuracion back to this type.
        /// </summary>
        protected override Type ClaseConfiguracion => typeof(NewCfgServicioConfiguracionIP);

        /// <summary>
        /// The as-cast yields null when Configuracion holds any other type, and every
        /// MiConfiguracion member access in this class would then throw NullReferenceException.
        /// </summary>
        internal NewCfgServicioConfiguracionIP MiConfiguracion => Configuracion as NewCfgServicioConfiguracionIP;

        /// <summary>
        /// Fixed identifier this service reports to the host.
        /// </summary>
        public override int IDServicio
        {
            get { return 32; }
        }
        public override string Nombre
        {
            get { return Resource.ConfiguracionDeTerminalesIP; }
        }

        public override string Descripcion
        {
            get { return Resource.DescripcionConfiguracionDeTerminalesIP; }
        }

        public override Image Imagen
        {
            get { return PAComun.Properties.Resources.Servicio_ConfiguracionTerminalesIP; }
        }

        /// <summary>
        /// Event types the service receives. OnProcesarEvento has an is-branch for each of them, so
        /// adding an event means adding it both here and there. A new list is built on every read.
        /// </summary>
        public override List<Type> ClasesEventoRecepcion
        {
            get
            {
                return new List<Type>
                {
                    typeof(PAEvento_RecursoModificado),
                    typeof(PAEvento_NotificacionCambio),
                    typeof(Eventos.PGEvento_Timer1s),
                    typeof(EventoConfiguracionIP),
                    typeof(Eventos.PGEvento_NuevoFirmware),
                    typeof(TeleprogramarParametros),
                    typeof(PAEvento_RecursoAsignado),
                    typeof(PAComun.ServicioTelefonia.ActualizarFirmware),
                    typeof(ConsultarEstadoTeleprogramacion),
                    typeof(PGEvento_CambioPlaza),
                    typeof(PGEvento_PinModificado),
                    typeof(PAEvento_AgendaModificada),
                    typeof(PAEvento_CambioInformacionCliente),
                    typeof(PAEvento_TrabajadoresModificados),
                };
            }
        }

        /// <summary>
        /// The service runs without a licence check.
        /// </summary>
        public override bool RequiereLicencia
        {
            get { return false; }
        }

        /// <summary>
        /// Window type for this service. Every UI update in this class first checks Ventana is
        /// FServicioConfiguracionIP, so with no window, or one of another type, those updates are
        /// skipped.
        /// </summary>
        protected override Type ClaseVentana
        {
            get
            {
                return typeof(FServicioConfiguracionIP);
            }
        }
        #endregion

        /// <summary>
        /// First step of the mark-and-sweep refresh: every terminal is cleared here,
        /// ActualizarTerminalMemoria sets the flag back for each one still found in the database,
        /// and ActualizarTerminalesMemoria then removes those left false.
        /// </summary>
        private void MarcarTerminalesNoProcesados()
        {
            foreach (TerminalIP terminal in _Terminales)
            {
                terminal.Procesado = false;
            }
        }

        /// <summary>
        /// Obtiene la parte del texto de configuracion al que pertenece elemento solicitado
        /// </summary>
        /// <param name="recurso">Recurso de la tabla de configuracion</param>
        /// <param name="campo">Elemento solicitado</param>
        /// <returns>Informacion sobre el elemento solicitado y NULL si no existe</returns>
        public static string GetValorParametroConfiguracion(REC_Recurso recurso, string campo)
        {
            // si es nulo o vacio
            if (string.IsNullOrEmpty(campo) || recurso.Configuracion == null)
            {
                // Null here and from the catch below both mean "field not available";
                // ConstruirTerminalIP rejects a terminal when any of its four network fields comes
                // back null or empty.
                return null;
            }

            // Obtenemos el familar a buscar
            string etiquetaApertura = string.Format("<{0}>", campo);
            // Matching is plain text search on the configuration's string form, not XML parsing,
            // so the first occurrence of each tag wins.
            string etiquetaCierre = string.Format("</{0}>", campo);

            try
            {
                // obtenemos el campo
                string resultado = recurso.Configuracion.ToString();
                // Start of the value is just past the opening tag. For "<X><Campo>abc</Campo></X>"
                // and campo "Campo", the opening tag sits at index 3 and is 7 characters long, so
                // indexIni is 10.
                int indexIni = resultado.IndexOf(etiquetaApertura) + etiquetaApertura.Length;
                // Length is the closing tag's index minus indexIni. In the example, "</Campo>" is
                // at 13, so Substring(10, 3) returns "abc". Without a closing tag IndexOf gives
                // -1, the length is negative, Substring throws and the catch returns null.
                return resultado.Substring(indexIni, resultado.IndexOf(etiquetaCierre) - indexIni);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Builds an in-memory terminal from a database resource, or returns null when any of the
        /// MAC, IP, gateway or mask fields is missing or empty. The MAC goes through ProcesarMAC so
        /// it matches the form UDPRecibir extracts from incoming frames. The start-up check flags
        /// and the periodic intervals are copied from MiConfiguracion once, at construction. The
        /// update path in ActualizarTerminalMemoria does not copy them again, so a terminal already
        /// in memory keeps the values it was built with.
        /// </summary>
        private TerminalIP ConstruirTerminalIP(REC_Recurso terminalBD)
        {
            TerminalIP terminalIP = new TerminalIP(this);

            string direccionMAC = GetValorParametroConfiguracion(terminalBD, "DireccionMAC");
            string direccionIP = GetValorParametroConfiguracion(terminalBD, "DireccionIP");
            string gateway = GetValorParametroConfiguracion(terminalBD, "Gateway");
            string mascaraIP = GetValorParametroConfiguracion(terminalBD, "MascaraIP");

            // All four network fields are required. A null result makes ActualizarTerminalMemoria
            // report the terminal and leave it out of the list.
            if (string.IsNullOrEmpty(direccionMAC) || string.IsNullOrEmpty(direccionIP) || string.IsNullOrEmpty(gateway) || string.IsNullOrEmpty(mascaraIP))
            {
                return null;
            }

            terminalIP.Identificador = terminalBD.ID;
            // Normalized form, for example "ff:ff:ff:ff:ff:ff" becomes "FFFFFFFFFFFF"; the same
            // normalization is applied on update and on receive, so comparisons are done on one
            // form.
            terminalIP.DireccionMAC = ProcesarMAC(direccionMAC);
            terminalIP.BDDireccionIP = direccionIP;
            terminalIP.BDGateway = gateway;
            terminalIP.BDMascaraRed = mascaraIP;
            terminalIP.IdZona = terminalBD.IDZona;
            terminalIP.Nombre = terminalBD.Nombre;

            // Each flag queues one kind of check that the terminal performs at start; the checks
            // are independent, and any combination can be set.
            if (MiConfiguracion.ComprobarParametrosRedAlInicio) terminalIP.ComprobarInicioParametrosRed();
            if (MiConfiguracion.ComprobarVersionFirmwareAlInicio) terminalIP.ComprobarInicioVersionFirmware();
            if (MiConfiguracion.ComprobarConfiguracionAlInicio) terminalIP.ComprobarInicioConfiguracion();
            if (MiConfiguracion.ComprobarTarjetasAlInicio) terminalIP.ComprobarInicioFuncionesTrabajadores();
            if (MiConfiguracion.ComprobarUCRAlInicio) terminalIP.ComprobarInicioUCRsProgramadas();
            if (MiConfiguracion.ComprobarMotivosCodificacionAlInicio) terminalIP.ComprobarInicioMotivosCodificacion();
            if (MiConfiguracion.ComprobarClientesAlInicio) terminalIP.ComprobarInicioClientes();
            if (MiConfiguracion.ComprobarAgendaAlInicio) terminalIP.ComprobarInicioAgenda();

            // Per-terminal intervals in minutes, copied from the service configuration so each
            // terminal can track its own periodic work.
            terminalIP.MinutosComprobarParametrosRed = MiConfiguracion.ComprobarParametrosRedPeriodicamente;
            terminalIP.MinutosComprobarVersionFirmware = MiConfiguracion.ComprobarVersionFirmwarePeriodicamente;
            terminalIP.MinutosComprobarConfiguracion = MiConfiguracion.ComprobarConfiguracionPeriodicamente;
            terminalIP.MinutosComprobarFuncionesTrabajadores = MiConfiguracion.ComprobarTarjetasPeriodicamente;
            terminalIP.MinutosComprobarUCRsProgramadas = MiConfiguracion.ComprobarUCRPeriodicamente;
            terminalIP.MinutosActualizarMotivosCodificacion = MiConfiguracion.ComprobarMotivosCodificacionPeriodicamente;
            terminalIP.MinutosActualizarClientes = MiConfiguracion.ComprobarClientesPeriodicamente;
            terminalIP.MinutosActualizarAgenda = MiConfiguracion.ComprobarAgendaPeriodicamente;
            terminalIP.MaxMiliSegundosRespuestaPING = MiConfiguracion.MaxMilisegundosRespuestaPING;
            return terminalIP;
        }

        /// <summary>
        /// Obtiene el terminal en memoria
        /// </summary>
        /// <param name="idTerminal">Identificador del terminal a buscar</param>
        /// <returns>El terminal TerminalIP para el identificador. Null si no hay terminal en memoria con ese identificador.</returns>
        private TerminalIP GetTerminalIPMemoria(int idTerminal)
        {
            // Tolerates a null list and returns the first terminal with the given resource ID, or
            // null.
            if (_Terminales == null) return null;
            return _Terminales.FirstOrDefault(x => x.Identificador == idTerminal);
        }

        /// <summary>
        /// Busca en la BD reaiza las comprobaciones necesarias y si es necesario actualiza la info en memoria 
        /// </summary>
        /// <param name="idTerminal">ID del terminal a actualizar</param>
        public void ActualizarTerminalMemoria(int idTerminal)
        {
            // Public single-terminal refresh. It loads the resource only when its type is TP_IP or
            // TP_IP_BLE and it has a zone, which is the same filter the full refresh uses. When
            // nothing matches, only an error message is shown; a terminal already in memory with
            // that ID is neither removed nor changed.
            using (BDDataContext context = new BDDataContext())
            {
                REC_Recurso terminalBD = context.REC_Recursos.FirstOrDefault(x => (x.IDTipoRecurso == (int)Terminal.TP_IP || x.IDTipoRecurso == (int)Terminal.TP_IP_BLE) && x.IDZona != null && x.ID == idTerminal);

                if (terminalBD == null)
                {
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2714399280, string.Format("Se intenta cargar informacion del terminal IP con identificador{0}. O no está instalado o no hay informacion en la base de datos", idTerminal));
                    return;
                }

                // Called while the context is still open, so the entity is read before the using
                // block disposes it.
                ActualizarTerminalMemoria(terminalBD);
            }
        }

        /// <summary>
        /// Adds the terminal when it is not in memory, or refreshes it when it is. A new terminal
        /// is built, added, started with Iniciar, shown in the window and flagged Procesado. An
        /// existing one always takes the current zone and name from the database. When its
        /// normalized MAC or any of the three network fields differs, it stores the new values,
        /// optionally flags a network parameter update, and always refreshes the window. In both
        /// paths Procesado ends true, which keeps the terminal through the sweep in
        /// ActualizarTerminalesMemoria.
        /// </summary>
        private void ActualizarTerminalMemoria(REC_Recurso terminalBD)
        {
            TerminalIP terminalIP = _Terminales.FirstOrDefault(x => x.Identificador == terminalBD.ID);
            if (terminalIP == null)
            {
                // Primero intentamos construir
                terminalIP = ConstruirTerminalIP(terminalBD);
                // Construction failed because a network field is missing, so the terminal is
                // reported twice and left out; during a full refresh it is therefore not in the
                // list afterwards.
                if (terminalIP == null)
                {
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 1426073416, string.Format("En la BD hay informacion del terminal IP {0} pero no se puede acceder a su configuración", terminalBD.Nombre));
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 1426073416, "No se va a configurar");
                    return;
                }

                // Si se ha construido añadimos
                _Terminales.Add(terminalIP);

                // Realizamos operaciones de inicio de la configuracion en el terminal
                terminalIP.Iniciar();

                // Del terminal para la interface
                terminalIP.InterfazSetTerminal();

                // Para que no se borre
                terminalIP.Procesado = true;
            }
            else
            {
                // Comprobamos si hay cambios 
                string direccionMAC = GetValorParametroConfiguracion(terminalBD, "DireccionMAC");
                // Unlike construction, this path does not reject empty fields: a field that has
                // disappeared from the configuration compares as changed, and its null value is
                // stored.
                string direccionIP = GetValorParametroConfiguracion(terminalBD, "DireccionIP");
                string gateway = GetValorParametroConfiguracion(terminalBD, "Gateway");
                string mascaraIP = GetValorParametroConfiguracion(terminalBD, "MascaraIP");
                terminalIP.IdZona = terminalBD.IDZona;
                terminalIP.Nombre = terminalBD.Nombre;
                // Normalized before the comparison so that a change only in case or separators,
                // such as "ff:ff:..." against "FFFF...", does not count as a network change.
                direccionMAC = ProcesarMAC(direccionMAC);

                // Para que no se borre
                if (
                    terminalIP.DireccionMAC != direccionMAC ||
                    terminalIP.BDDireccionIP != direccionIP ||
                    terminalIP.BDGateway != gateway ||
                    terminalIP.BDMascaraRed != mascaraIP
                   )
                {
                    // Stored values change whenever a difference is found; only the pending
                    // network update below depends on configuration.
                    terminalIP.DireccionMAC = direccionMAC;
                    terminalIP.BDDireccionIP = direccionIP;
                    terminalIP.BDGateway = gateway;
                    terminalIP.BDMascaraRed = mascaraIP;

                    // When this flag is off, the new values are kept in memory but nothing is sent
                    // to the terminal at this point.
                    if (MiConfiguracion.ActualizarParametrosRedSiCambios)
                        terminalIP.MarcarPendienteEstadoGestionarParametrosRed();

                    // This overload attaches the message to the terminal's ID and new MAC, so the
                    // window can place it with that terminal.
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 1510422088, terminalIP.Identificador, terminalIP.DireccionMAC, string.Format("Se ha detectado un cambio de parámetros de red del terminal: {0}", terminalIP.Nombre));
                }

                // Del terminal para la interface
                terminalIP.InterfazSetTerminal();

                // Marks the terminal as still present in the database for the sweep run by
                // ActualizarTerminalesMemoria.
                terminalIP.Procesado = true;
            }
        }

        /// <summary>
        /// Full reconciliation of the terminal list with the database: mark all terminals
        /// unprocessed, refresh or add every IP or BLE terminal resource that has a zone, then
        /// remove the terminals nobody marked. The order matters, because the sweep relies on the
        /// marks. Removed terminals are announced to other services and the window before they
        /// leave the list. The next automatic run is scheduled at the end.
        /// </summary>
        private void ActualizarTerminalesMemoria()
        {
            InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 2863474504, "Se inicia la actualización de la lista de terminales gestionados por el servicio");

            // Must run before the database pass, or terminals deleted from the database would keep
            // an old true flag and survive the sweep.
            MarcarTerminalesNoProcesados();
            // Actualiza si es necesario la informacion de todos los terminales en memoria 
            using (BDDataContext context = new BDDataContext())
            {
                // Terminal resources without a zone are not loaded, so a terminal taken out of its
                // zone is swept away like a deleted one.
                foreach (REC_Recurso terminalBD in context.REC_Recursos.Where(x => (x.IDTipoRecurso == (int)Terminal.TP_IP || x.IDTipoRecurso == (int)Terminal.TP_IP_BLE) && x.IDZona != null))
                {
                    ActualizarTerminalMemoria(terminalBD);
                }
            }

            // Elimina los que haya que eliminar de memoria
            foreach (TerminalIP terminalABorrar in _Terminales.Where(x => !x.Procesado))
            {
                InterfazEliminarTerminal(terminalABorrar);
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 90740522, terminalABorrar.Identificador, terminalABorrar.DireccionMAC, string.Format("{0} se elimina de la lista de terminales cuya configuración gestiona el servicio.", terminalABorrar.Nombre));
            }
            // The returned count feeds the summary message. A refresh that removes two terminals
            // reports "Se eliminan 2 terminales en total".
            int numEliminar = _Terminales.RemoveAll(x => !x.Procesado);

            if (numEliminar == 0) InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 183314273, "No se elimina ningún terminal de la lista");
            else InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 183314273, String.Format("Se eliminan {0} {1} en total", numEliminar, (numEliminar == 1 ? "terminal" : "terminales")));

            int numero = _Terminales.Count();
            // Pluralization example: 1 gives "terminal", 0 or 3 give "terminales".
            InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 183314273, string.Format("Se va a gestionar la configuracion de {0} terminal{1}", numero, (numero != 1 ? "es" : "")));

            // With a period of zero, nothing is scheduled here and the field keeps its previous
            // value; if it was never set, OnMetodoPeriodico never refreshes the list on its own.
            if (MiConfiguracion.ComprobarNuevosTerminalesPeriodicamente != 0)
            {
                // Scheduled from the end of this refresh, so the interval counts from when the
                // refresh finished, not from when it was due.
                _SiguienteComprobacionTerminales = DateTime.UtcNow.AddMinutes(MiConfiguracion.ComprobarNuevosTerminalesPeriodicamente);
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 323454817,
                                     String.Format(
                                                    "La siguiente comprobación de cambios en la lista de terminales a configurar será en {1} minuto{2}, a las {0}",
                                                    _SiguienteComprobacionTerminales.Value.ToLocalTime().ToString("HH:mm:ss"), MiConfiguracion.ComprobarNuevosTerminalesPeriodicamente,
                                                    (MiConfiguracion.ComprobarNuevosTerminalesPeriodicamente == 1 ? "" : "s")
                                                  )
                                    );
            }
        }

        /// <summary>
        ///      Elimina un recurso en memoria de la lista de terminales IP
        /// </summary>
        /// <param name="terminal"> El terminal a eliminar</param>
        public void EliminarTerminalMemoria(TerminalIP terminal)
        {
            // A null argument is ignored. The terminal is removed from memory only; the database
            // is not touched, and the window and other services are told after the removal.
            if (terminal == null)
            {
                return;
            }

            _Terminales.Remove(terminal);
            InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 1451792170, terminal.Identificador, terminal.DireccionMAC, "El terminal se elimina de la lista en memoria." );
            InterfazEliminarTerminal(terminal);
        }

        #region Seccion tarjetas

        /// <summary>
        /// Rebuilds _FuncionesTrabajadores from the database in a fixed order. Each step depends on
        /// earlier ones: cards and types attach only to workers loaded in the first step; the
        /// pruning step needs the types; permissions and menus need the chosen Tipo. Any exception
        /// is logged and gives false; the list may then be partly rebuilt, and
        /// GetFuncionesTrabajadores returns null instead of it.
        /// </summary>
        private bool ActualizarFuncionesTrabajadoresEnMemoria()
        {
            try
            {
                // Inicializa la lista si es necesario. Elimina si ya existen.
                InicializarFuncionesTrabajadores();

                // Carga información de los trabajadores en memoria
                CargarEnMemoriaTrabajadores();

                // Añade a la lista de funciones los trabajadores que tienen tarjetas sin asigar
                CargarEnMemoriaTarjetasTrabajadores();

                // Añade a la lista de funciones los tipos de trabajador
                CargarEnMemoriaTipoTrabajador();

                // Elimina los trabajadores que no se pueden programar en los terminales
                EliminarTrabajadoresNoProgramables();

                // Añade a la lista de funciones los permisos y opciones de menú en pantalla para cada función
                CargarEnMemoriaPermisosTrabajadores();
                CargarEnMemoriaMenusEnPantallaTrabajadores();

                return true;
            }
            catch (Exception ex)
            {
                // Failures here go to the PGLog error log rather than to the service window.
                PGLog.LogError("Se ha producido una excepcion cargando las funciones de los trabajadores en memoría", ex);
                return false;
            }
        }

        /// <summary>
        /// Reuses the existing instance instead of allocating a new one, so any reference to the
        /// list obtained earlier sees the rebuilt contents.
        /// </summary>
        private void InicializarFuncionesTrabajadores()
        {
            if (_FuncionesTrabajadores == null)
                _FuncionesTrabajadores = new List<FuncionTrabajadorConfigurada>();
            else
                _FuncionesTrabajadores.Clear();
        }

        /// <summary>
        /// Loads one function per active worker from the worker/PIN view, resets its data and fills
        /// in image, PIN, name and supervisor permissions. Permissions start at 0, the card list is
        /// new, and MaxTiempoPresencia is null on each pass. A second view row for the same worker
        /// therefore overwrites the first one's data rather than merging with it.
        /// </summary>
        private void CargarEnMemoriaTrabajadores()
        {
            using (BDDataContext contexto = new BDDataContext())
            {
                // Rows are read straight from the view; the PAC_Persona and TRA_Trabajador lookups
                // below each run one more query per row.
                foreach (VTRA_Trabajador_PIN trabajador in contexto.VTRA_Trabajador_PINs)
                {
                    // Inactive workers get no entry at all, so the later card, type and permission
                    // steps skip them too.
                    if (!trabajador.Activo) continue;

                    // Find-or-create by worker ID; after the clear at the start of the rebuild, a
                    // match only happens when the view returns the same worker more than once.
                    FuncionTrabajadorConfigurada funcionTrabajador = _FuncionesTrabajadores.FirstOrDefault(x => x.IdTrabajador == trabajador.ID);

                    if (funcionTrabajador == null)
                    {
                        funcionTrabajador = new FuncionTrabajadorConfigurada();
                        _FuncionesTrabajadores.Add(funcionTrabajador);
                    }

                    // The image comes from the person record with the same ID. A missing person or
                    // a missing image both leave Imagen null.
                    PAC_Persona empleado = contexto.PAC_Personas.FirstOrDefault(x => x.ID == trabajador.ID);
                    if (empleado != null)
                    {
                        if (empleado.PAC_Imagen != null)
                        {
                            funcionTrabajador.Imagen = ExtensionBD.LeerImagen(empleado.PAC_Imagen);
                        }
                        else
                        {
                            funcionTrabajador.Imagen = null;
                        }
                    }
                    else
                    {
                        funcionTrabajador.Imagen = null;
                    }

                    funcionTrabajador.IdTrabajador = trabajador.ID;
                    funcionTrabajador.PIN = trabajador.PIN;
                    funcionTrabajador.NombreCompleto = trabajador.NombreCompleto;
                    // Permissions are reset before the supervisor flags below, so a rebuild never
                    // keeps a permission the worker has lost.
                    funcionTrabajador.Permisos = 0;
                    funcionTrabajador.Tarjetas = new List<Tarjeta>();
                    funcionTrabajador.MaxTiempoPresencia = null;


                    // The worker record is matched by IDPersona against the view's ID; when none
                    // is found, no supervisor permission is set.
                    TRA_Trabajador _trabajador = contexto.TRA_Trabajadors.FirstOrDefault(x => x.IDPersona == trabajador.ID);

                    if (_trabajador != null)
                      {
                        // The two flags are checked independently, so a worker who is both global
                        // and local supervisor gets both SetPermiso(4) and SetPermiso(2).
                        if (_trabajador.EsSupervisorGlobal)
                        {
                            funcionTrabajador.SetPermiso(4);
                        }
                        if (_trabajador.EsSupervisorLocal)
                        {
                            funcionTrabajador.SetPermiso(2);
                        }
                        
                    }  

                    // Marks the entry as produced by this rebuild.
                    funcionTrabajador.Procesado = true;
                }
            }
        }

        /// <summary>
        /// Attaches each card to the function of the worker it belongs to. Cards of workers with no
        /// function, such as inactive ones, are ignored. A card already on the list, matched by
        /// IdTarjeta, is updated in place rather than duplicated.
        /// </summary>
        private void CargarEnMemoriaTarjetasTrabajadores()
        {
            using (BDDataContext contexto = new BDDataContext())
            {
                foreach (VREC_Trabajador_Tarjeta tarjeta in contexto.VREC_Trabajador_Tarjetas)
                {
                    FuncionTrabajadorConfigurada funcionTrabajador = _FuncionesTrabajadores.FirstOrDefault(x => x.IdTrabajador == tarjeta.IDPersona);

                    if (funcionTrabajador != null)
                    {
                        Tarjeta tarjetaParaFunción = funcionTrabajador.Tarjetas.FirstOrDefault(x => x.IdTarjeta == tarjeta.IDRecurso);

                        if (tarjetaParaFunción == null)
                        {
                            tarjetaParaFunción = new Tarjeta();
                            funcionTrabajador.Tarjetas.Add(tarjetaParaFunción);
                        }

                        tarjetaParaFunción.IdTarjeta = tarjeta.IDRecurso;
                        // The code is stored upper-case, so a card entered as "abc1" is held as
                        // "ABC1". A null code throws here, and the whole rebuild returns false.
                        tarjetaParaFunción.Codigo = tarjeta.Codigo.ToUpper();
                    }
                }
            }
        }

        /// <summary>
        /// Every type row for a worker is passed to SetTipoTrabajadorConPrioridad. A worker with
        /// several types triggers several calls, and that method decides which type is kept.
        /// </summary>
        private void CargarEnMemoriaTipoTrabajador()
        {
            using (BDDataContext contexto = new BDDataContext())
            {
                foreach (VTRA_Trabajador_TipoTrabajador tipoTrabajador in contexto.VTRA_Trabajador_TipoTrabajadors)
                {
                    FuncionTrabajadorConfigurada funcionTrabajador = _FuncionesTrabajadores.FirstOrDefault(x => x.IdTrabajador == tipoTrabajador.IDPersona);

                    if (funcionTrabajador != null)
                    {
                        funcionTrabajador.SetTipoTrabajadorConPrioridad(tipoTrabajador.ID);
                    }
                }
            }
        }

        /// <summary>
        /// Drops workers that cannot be programmed on a terminal. First those whose type gives no
        /// terminal type, then those with neither PIN nor card. A worker with PIN "" and no cards
        /// is dropped; one with only a PIN, or only a card, stays.
        /// </summary>
        private void EliminarTrabajadoresNoProgramables()
        {
            _FuncionesTrabajadores.RemoveAll(x => x.GetTipoEnTerminal() == null);

            _FuncionesTrabajadores.RemoveAll(x => String.IsNullOrEmpty(x.PIN) && x.Tarjetas.Count() == 0);
        }

        // Añade mediante el mecanismo de fuerza bruta los permisos en los terminales
        private void CargarEnMemoriaPermisosTrabajadores()
        {
            // Applies touch-screen permissions by checking every permission row against the loaded
            // functions. A row counts only when the worker has a chosen Tipo, the row belongs to
            // that same type, and the permission ID lies in -19..-8 inclusive. Rows for other
            // types of the same worker are ignored; for example -10 for the matching type is
            // applied, while -5 is not.
            using (BDDataContext contexto = new BDDataContext())
            {
                foreach (VSBA_PermisosPantallaTactil_Trabajador permisoPantallaTactil in contexto.VSBA_PermisosPantallaTactil_Trabajadors)
                {
                    FuncionTrabajadorConfigurada funcionTrabajador = _FuncionesTrabajadores.FirstOrDefault(x => x.IdTrabajador == permisoPantallaTactil.IDPersona);
                    if (funcionTrabajador != null && funcionTrabajador.Tipo != null && 
                        permisoPantallaTactil.IDTipoTrabajador == (int) funcionTrabajador.Tipo &&
                        permisoPantallaTactil.IDTipoPermisoPantallaTactil >= -19 && permisoPantallaTactil.IDTipoPermisoPantallaTactil <= -8)
                    {
                        funcionTrabajador.SetPermiso(permisoPantallaTactil.IDTipoPermisoPantallaTactil);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the worker types once into memory so each menu row below can look up its type
        /// without another query.
        /// </summary>
        private void CargarEnMemoriaMenusEnPantallaTrabajadores()
        {
            using (BDDataContext contexto = new BDDataContext())
            {
                List<SBA_TipoTrabajador> lstTiposTrabajador = contexto.SBA_TipoTrabajadors.ToList();

                foreach (VSBA_PantallaTactil_OrdenMenu_Trabajador opcionesMenuPantallaTactil in contexto.VSBA_PantallaTactil_OrdenMenu_Trabajadors)
                {
                    FuncionTrabajadorConfigurada funcionTrabajador = _FuncionesTrabajadores.FirstOrDefault(x => x.IdTrabajador == opcionesMenuPantallaTactil.IDPersona);
                    // As with permissions, only menu rows for the worker's chosen Tipo count. They
                    // set the presence timeout, and a row with a Posicion and a permission ID in
                    // -7..-1 places that menu option at that position.
                    if (funcionTrabajador != null && funcionTrabajador.Tipo != null && opcionesMenuPantallaTactil.IDTipoTrabajador == (int)funcionTrabajador.Tipo)
                    {
                        // Cargamos el tiempo de presencia maximo de este trabajador
                        SBA_TipoTrabajador tipoTrabajador = lstTiposTrabajador.FirstOrDefault(x => x.ID == opcionesMenuPantallaTactil.IDTipoTrabajador);

                        // The timeout is stored in minutes and converted to seconds, so 15 minutes
                        // becomes 900. When the type row is not found, MaxTiempoPresencia keeps
                        // the null set while loading workers.
                        if (tipoTrabajador != null)
                        {
                            // El campo esta definido en minutos y lo queremos en segundos para que el PA lo entienda.
                            funcionTrabajador.MaxTiempoPresencia = tipoTrabajador.TiempoTimeoutEnTerminal * 60;
                        }

                        // Marcamos la opcion en la posición con la prioridad mas alta
                        if (opcionesMenuPantallaTactil.Posicion != null && opcionesMenuPantallaTactil.IDPantallaTactilTipoPermiso <= -1 && opcionesMenuPantallaTactil.IDPantallaTactilTipoPermiso >= -7)
                            funcionTrabajador.SeOpcionMenuEnPosicion(opcionesMenuPantallaTactil.IDPantallaTactilTipoPermiso, opcionesMenuPantallaTactil.Posicion.Value);
                    }
                }
            }
        }

        #endregion

        #region Tarjetas en memoria

        /// <summary>
        /// Allocates the card list on first use and clears every Procesado flag, the marking step
        /// of a mark-and-sweep over _Tarjetas.
        /// </summary>
        private void MarcarTarjetasMemoriaNoProcesadas()
        {
            if (_Tarjetas == null)
            {
                _Tarjetas = new List<InfoTarjeta>();
            }

            foreach (InfoTarjeta tarjeta in _Tarjetas)
            {
                tarjeta.Procesado = false;
            }
        }

        /// <summary>
        /// Two cards are equal only when worker ID, code, worker name, function, PIN and
        /// permissions all match; strings are compared by value and case-sensitively, and the first
        /// difference returns false.
        /// </summary>
        private bool CompararTarjetas(InfoTarjeta tarjetaA, InfoTarjeta tarjetaB)
        {
            if (tarjetaA.IdTrabajador != tarjetaB.IdTrabajador)
            {
                return false;
            }

            if (tarjetaA.Codigo != tarjetaB.Codigo)
            {
                return false;
            }

            if (tarjetaA.Trabajador != tarjetaB.Trabajador)
            {
                return false;
            }

            if (tarjetaA.IdFuncion != tarjetaB.IdFuncion)
            {
                return false;
            }

            if (tarjetaA.PIN != tarjetaB.PIN)
            {
                return false;
            }

            if (tarjetaA.IdPermisos != tarjetaB.IdPermisos)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Refreshing "cards" now means rebuilding the worker functions; _Tarjetas itself is not
        /// changed here. The result is true when the rebuild succeeded.
        /// </summary>
        private bool ActualizarTarjetasMemoria()
        {
            return ActualizarFuncionesTrabajadoresEnMemoria();
        }

        #endregion

        #region PIN en memoria

        /// <summary>
        /// Allocates the PIN list when needed and marks every entry unprocessed, so the sweep in
        /// ActualizarPINMemoria can remove the ones no longer backed by the database.
        /// </summary>
        private void MarcarPINMemoriaNoProcesadas()
        {
            if (_Pines == null)
            {
                _Pines = new List<InfoPIN>();
            }

            foreach (InfoPIN pin in _Pines)
            {
                pin.Procesado = false;
            }
        }

        /// <summary>
        /// Equality used by ActualizarPINMemoria. It compares ID, worker name, function, PIN and
        /// permissions; any single difference makes the entry count as modified.
        /// </summary>
        private bool CompararPIN(InfoPIN pinA, InfoPIN pinB)
        {
            if (pinA.Identificador != pinB.Identificador)
            {
                return false;
            }

            if (pinA.Trabajador != pinB.Trabajador)
            {
                return false;
            }

            if (pinA.IdFuncion != pinB.IdFuncion)
            {
                return false;
            }

            if (pinA.PIN != pinB.PIN)
            {
                return false;
            }

            if (pinA.IdPermisos != pinB.IdPermisos)
            {
                return false;
            }

            return true;
        }

        // DEVUELVE TRUE SI HAY CAMBIOS EN LA ESTRURA DE TARJETASS, FALSE SI NO HAY CAMBIOS
        private bool ActualizarPINMemoria()
        {
            // Reloads the PIN cache with a mark-and-sweep. Every entry starts unprocessed. Each
            // worker with a non-empty PIN, a doctor, nurse or supervisor permission and no card
            // row produces an InfoPIN. An identical cached entry is just re-marked; a different
            // one is replaced; an unknown one is added. Unmarked entries are then deleted. The
            // result is true only when some counter or deletion count is non-zero. On an exception
            // the cache becomes null and the result is false.
            bool hayCambios = false;

            InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 883994625, "Se inicia la actualización de los PIN cargados en memoria");

            if (_Pines == null)
            {
                _Pines = new List<InfoPIN>();
            }

            // MARCAMOS TODAS COMO NO PROCESADAS
            MarcarPINMemoriaNoProcesadas();

            try
            {
                // These counters are tallied by the IdFuncion value in the switches below and used
                // only for the log messages and the hayCambios decision, not for the cache.
                int contadorTarjetasEnfermeraNuevas = 0;
                int contadorTarjetasMedicoNuevas = 0;
                int contadorTarjetasMantenimientoNuevas = 0;

                int contadorTarjetasEnfermeraBorradas = 0;
                int contadorTarjetasMedicoBorradas = 0;
                int contadorTarjetasMantenimientoBorradas = 0;

                using (BDDataContext contexto = new BDDataContext())
                {
                    // Cargamos en una lista las tarjetas verdes, azules y amarillas
                    // Marcamos como procesadas las que ya estaban en memoria
                    foreach (TRA_Trabajador trabajador in contexto.TRA_Trabajadors.ToList().Where(x => !String.IsNullOrEmpty(x.PAC_Persona.PIN)))
                    {
                        bool esMedico;
                        bool esEnfermera;
                        bool esMantenimiento;
                        bool esSupervisor;

                        // The four flags come from the worker's permissions; only the first three
                        // matter for the function, and a worker with none of the three is skipped.
                        ExtensionBD.GetPermisosTrabajador(trabajador, out esMedico, out esEnfermera, out esMantenimiento, out esSupervisor);

                        if (esMedico || esEnfermera || esSupervisor)
                        {
                            // One extra query per worker. Anyone with at least one card row gets
                            // no PIN entry, so giving a worker a card removes their PIN entry on
                            // the next reload.
                            if (contexto.VREC_Persona_Tarjetas.Where(x => x.IDPersona == trabajador.IDPersona).Count() <= 0)
                            {
                                InfoPIN newPIN = new InfoPIN();
                                newPIN.Identificador = trabajador.IDPersona;
                                newPIN.Trabajador = trabajador.NombreCompleto;
                                newPIN.IdFuncion = 0;
                                newPIN.Procesado = true;
                                // The function follows a fixed priority. A worker who is both
                                // nurse and doctor gets 3, a doctor who is also supervisor gets 1,
                                // and a supervisor alone gets 2.
                                if (esEnfermera)
                                {
                                    newPIN.IdFuncion = 3;
                                }
                                else if (esMedico)
                                {
                                    newPIN.IdFuncion = 1;
                                }
                                else if (esSupervisor)
                                {
                                    newPIN.IdFuncion = 2;
                                }

                                newPIN.PIN = (trabajador.PAC_Persona.PIN == null ? "" : trabajador.PAC_Persona.PIN);
                                // Every PIN entry gets permission value 1, so CompararPIN can
                                // detect changes only in ID, name, function and PIN.
                                newPIN.IdPermisos = 1;

                                // The cache is searched by person ID. A match that is equal is
                                // kept and skipped; otherwise the old entry is taken out and the
                                // new one added below.
                                InfoPIN auxiliarPIN = _Pines.FirstOrDefault(x => x.Identificador == newPIN.Identificador);

                                if (auxiliarPIN != null)
                                {
                                    // La tarjeta que ya estaba en memoria tiene los mismos datos que la que tenemos en la BD. No hay cambios.
                                    if (CompararPIN(auxiliarPIN, newPIN))
                                    {
                                        auxiliarPIN.Procesado = true;
                                        continue;
                                    }

                                    // La tiraeta en memoria esta desactualizada. La eliminamos. Sumamos a los contadores de borradas y fin.
                                    _Pines.Remove(auxiliarPIN);

                                    // Only the counters change here; the code then falls through
                                    // to the Add below, so a modified entry is replaced rather
                                    // than lost.
                                    switch (auxiliarPIN.IdFuncion)
                                    {
                                        case 3: contadorTarjetasMedicoBorradas++; break;
                                        case 2: contadorTarjetasMantenimientoBorradas++; break;
                                        case 1: contadorTarjetasEnfermeraBorradas++; break;
                                    }
                                }
                                else
                                {
                                    // Como la tarjeta no estaba en memoria la añadimos. Sumamos a los contadores de nuevas.
                                    switch (newPIN.IdFuncion)
                                    {
                                        case 3: contadorTarjetasMedicoNuevas++; break;
                                        case 2: contadorTarjetasMantenimientoNuevas++; break;
                                        case 1: contadorTarjetasEnfermeraNuevas++; break;
                                    }
                                }

                                // New entries are created already processed, so the sweep below
                                // never removes them.
                                _Pines.Add(newPIN);
                            }
                        }
                    }

                    List<InfoPIN> pinsNoProcesados = _Pines.Where(x => x.Procesado == false).ToList();

                    // These counts must be taken before RemoveAll, which deletes exactly the
                    // entries counted here.
                    int pinsEnfermeraBorradas = _Pines.Where(x => x.IdFuncion == 2 && x.Procesado == false).Count();
                    int pinsMedicoBorradas = _Pines.Where(x => x.IdFuncion == 3 && x.Procesado == false).Count();
                    int pinsMantenimientoBorradas = _Pines.Where(x => x.IdFuncion == 1 && x.Procesado == false).Count();

                    // Borramos de memoria todas las que no están procesadas
                    _Pines.RemoveAll(x => x.Procesado == false);

                    // Any non-zero counter or deletion count means the cache changed, and the
                    // result becomes true after the messages.
                    if (pinsEnfermeraBorradas != 0 || pinsMedicoBorradas != 0 || pinsMantenimientoBorradas != 0 || contadorTarjetasMantenimientoNuevas != 0 || contadorTarjetasEnfermeraNuevas != 0 || contadorTarjetasMedicoNuevas != 0 || contadorTarjetasMantenimientoBorradas != 0 || contadorTarjetasEnfermeraBorradas != 0 || contadorTarjetasMedicoBorradas != 0)
                    {
                        if (pinsEnfermeraBorradas != 0 || pinsMedicoBorradas != 0 || pinsMantenimientoBorradas != 0)
                        {
                            InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 2288345261, string.Format("Eliminados {0} PIN de enfermera , {1} de medico y {2} de mantenimiento", pinsMantenimientoBorradas, pinsMedicoBorradas, pinsEnfermeraBorradas));
                        }

                        if (contadorTarjetasMantenimientoBorradas != 0 || contadorTarjetasEnfermeraBorradas != 0 || contadorTarjetasMedicoBorradas != 0)
                        {
                            InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 2288345261, string.Format("Modificadas {0} PIN de enfermera , {1} de medico y {2} de mantenimiento", contadorTarjetasEnfermeraBorradas, contadorTarjetasMedicoBorradas, contadorTarjetasMantenimientoBorradas));
                        }

                        if (contadorTarjetasMantenimientoNuevas != 0 || contadorTarjetasEnfermeraNuevas != 0 || contadorTarjetasMedicoNuevas != 0)
                        {
                            InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 2288345261, string.Format("Cargadas {0} PIN de enfermera , {1} de medico y {2} de mantenimiento", contadorTarjetasEnfermeraNuevas, contadorTarjetasMedicoNuevas, contadorTarjetasMantenimientoNuevas));
                        }



                        hayCambios = true;
                    }
                }
            }
            catch (Exception e)
            {
                // Nulling the cache on failure means GetPines returns null and the next reload
                // starts from an empty list.
                _Pines = null;

                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2916180189, "Excepción cargando tarjetas en memoria");
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2916180189, "No se queda ninguna tarjeta cargada en memoria");
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2916180189, e.Message);
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2916180189, e.StackTrace);
            }


            // Shown on both the success and the exception path.
            InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 584147163, "Finaliza el proceso de carga de tarjetas en memoria");

            return hayCambios;
        }

        #endregion

        /// <summary>
        /// Null means the card check is switched off. Otherwise the check is due once UtcNow
        /// reaches the stored time; with 08:00:00 stored, 07:59:59 gives false and 08:00:00 gives
        /// true.
        /// </summary>
        private bool HayQueComprobarTarjetasProgramadas()
        {
            if (_SiguienteComprobacionTarjetas == null)
            {
                return false;
            }

            return DateTime.UtcNow >= _SiguienteComprobacionTarjetas;
        }

        /// <summary>
        /// A period of zero switches the check off by nulling the time. Otherwise the next check is
        /// the configured minutes from now: 30 minutes at 08:00 UTC gives 08:30 UTC, shown in local
        /// time.
        /// </summary>
        private void ActualizarFechaComprobacionTarjetasProgramadas()
        {
            if (MiConfiguracion.ComprobarTarjetasPeriodicamente == 0)
            {
                _SiguienteComprobacionTarjetas = null;
            }
            else
            {
                _SiguienteComprobacionTarjetas = DateTime.UtcNow.AddMinutes(MiConfiguracion.ComprobarTarjetasPeriodicamente);
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 584147162, "La siguiente comprobacion de tarjetas como mínimo a las " + _SiguienteComprobacionTarjetas.Value.ToLocalTime().ToString("HH:mm:ss"));
            }
        }

        /// <summary>
        /// Only marks every terminal as pending a worker-function update; nothing is loaded from
        /// the database here.
        /// </summary>
        private void ComprobarFuncionesTrabajadoresTerminales()
        {
            foreach (TerminalIP terminal in _Terminales)
            {
                terminal.MarcarPendienteEstadoActualizarFuncionesTrabajadores();
            }
        }

        /// <summary>
        /// Loads the firmware image for one device reference ID and replaces its cache entry. When
        /// the database has no image for that ID, it returns null before touching the cache, so any
        /// older cached entry is kept. The version is parsed from the image bytes; an image that
        /// fails validation is still cached, with a null Version.
        /// </summary>
        private VersionFirmware CargarFirmware(int idReferencia)
        {
            using (BDDataContext contexto = new BDDataContext())
            {
                SAT_Firmware firmwareDispositivo = contexto.SAT_Firmwares.FirstOrDefault(x => x.IDTipoTerminal == idReferencia);

                if (firmwareDispositivo == null)
                {
                    return null;
                }

                _VersionesFirmware.RemoveAll(x => x.IdReferencia == idReferencia);

                VersionFirmware version = new VersionFirmware();
                _VersionesFirmware.Add(version);

                version.IdReferencia = idReferencia;
                // ToArray gives a plain byte array, which the version parser and the update jobs
                // use.
                version.Firmware = firmwareDispositivo.Firmware.ToArray();
                version.Version = GetVersionFirmwareBD(version.Firmware);

                return version;
            }
        }

        /// <summary>
        /// Maps a device reference string to its TipoDispositivo ID and returns the cached firmware
        /// version, loading it from the database on a cache miss. Matching is exact and
        /// case-sensitive: "NX1021" is found, "nx1021" falls to the default branch. It returns null
        /// for an unknown reference, for a reference with no image in the database, or for an image
        /// whose version cannot be read.
        /// </summary>
        public string GetVersionFirmwareBD(string referenciaIP)
        {
            int idReferencia;

            // Deberia rellenar la tabla TP_009.SAT_TipoDispositivo y conseguir la referencia sin hardcodearlo
            switch (referenciaIP)
            {
                case "NX0015": idReferencia = (int)TipoDispositivo.NX0015; break;
                case "NX0016": idReferencia = (int)TipoDispositivo.NX0016; break;
                case "NX0017": idReferencia = (int)TipoDispositivo.NX0017; break;
                case "NX0018": idReferencia = (int)TipoDispositivo.NX0018; break;
                case "NX0019": idReferencia = (int)TipoDispositivo.NX0019; break;
                case "NX1021": idReferencia = (int)TipoDispositivo.NX1021; break;
                case "NX1041": idReferencia = (int)TipoDispositivo.NX1041; break;
                default: InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 1685157914, string.Format("En la BD no se dispone de una version del firmware para {0}", referenciaIP)); return null;
            }

            // A cache hit returns without touching the database; the cache is emptied by the
            // NuevaVersionFirmware action and refreshed per device by the NuevoFirmware event.
            VersionFirmware firmware = _VersionesFirmware.FirstOrDefault(x => x.IdReferencia == idReferencia);

            if (firmware == null)
            {
                firmware = CargarFirmware(idReferencia);
                if (firmware == null)
                {
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2222027673, string.Format("No se ha podidio cargar desde la BD una version del firmware para {0}", referenciaIP));
                    return null;
                }
            }

            return firmware.Version;
        }

        /// <summary>
        /// Same mapping and cache path as GetVersionFirmwareBD(string), but returns the whole
        /// entry, image included, for IniciarActualizacionFirmware. The two switches must stay in
        /// step when a device reference is added.
        /// </summary>
        private VersionFirmware GetFirmwareBD(string referenciaIP)
        {
            int idReferencia;

            switch (referenciaIP)
            {
                case "NX0015": idReferencia = (int)TipoDispositivo.NX0015; break;
                case "NX0016": idReferencia = (int)TipoDispositivo.NX0016; break;
                case "NX0017": idReferencia = (int)TipoDispositivo.NX0017; break;
                case "NX0018": idReferencia = (int)TipoDispositivo.NX0018; break;
                case "NX0019": idReferencia = (int)TipoDispositivo.NX0019; break;
                case "NX1021": idReferencia = (int)TipoDispositivo.NX1021; break;
                case "NX1041": idReferencia = (int)TipoDispositivo.NX1041; break;
                default: InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 3939596314, string.Format("En la BD no se dispone de una version del firmware para {0}", referenciaIP)); return null;
            }

            VersionFirmware firmware = _VersionesFirmware.FirstOrDefault(x => x.IdReferencia == idReferencia);

            if (firmware == null)
            {
                firmware = CargarFirmware(idReferencia);
                if (firmware == null)
                {
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 1112634265, string.Format("No se ha podidio cargar desde la BD una version del firmware para {0}", referenciaIP));
                    return null;
                }
            }
            // Null for an unknown reference or a missing image; callers receive null in both
            // cases.
            return firmware;
        }

        #region Control UCR

        // TRUE SI LAS UCRS SON IGUALES, FALSE SI SON DISTINTAS
        private bool CompararUCR(InfoUCR UCRa, InfoUCR UCRb)
        {
            // Compares seven fields; PosicionAnteriorAsignada is not among them, so a change only
            // in the previous position does not count as a change.
            if (UCRa.Identificador != UCRb.Identificador) return false;
            if (UCRa.IdPersona != UCRb.IdPersona) return false;
            if (UCRa.Codigo != UCRb.Codigo) return false;
            if (UCRa.NombrePersona != UCRb.NombrePersona) return false;
            if (UCRa.IdTerminal != UCRb.IdTerminal) return false;
            if (UCRa.Posicion != UCRb.Posicion) return false;
            if (UCRa.PosicionAsignada != UCRb.PosicionAsignada) return false;

            return true;
        }

        /// <summary>
        /// Due once UtcNow reaches the stored time; null means there is no periodic UCR check.
        /// </summary>
        private bool HayQueComprobarUCRProgramadas()
        {
            if (_SiguienteComprobacionUCR == null)
            {
                return false;
            }

            return DateTime.UtcNow >= _SiguienteComprobacionUCR;
        }

        /// <summary>
        /// A period of zero turns the periodic UCR check off; otherwise the next check is the
        /// configured number of minutes from now.
        /// </summary>
        private void ActualizarFechaComprobacionUCRProgramadas()
        {
            if (MiConfiguracion.ComprobarUCRPeriodicamente == 0)
            {
                _SiguienteComprobacionUCR = null;
            }
            else
            {
                _SiguienteComprobacionUCR = DateTime.UtcNow.AddMinutes(MiConfiguracion.ComprobarUCRPeriodicamente);
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 697932186, "La siguiente comprobacion de UCR como mínimo a las " + _SiguienteComprobacionUCR.Value.ToLocalTime().ToString("HH:mm:ss"));
            }
        }

        /// <summary>
        /// Recomputes, for each terminal, which UCRs of its zone and child zones it carries and the
        /// position (1 to 8) each one holds. Positions are given out in three passes: the
        /// configured Posicion if still free, then the position held last time if free, then the
        /// lowest free one. Changed positions are written back to each UCR's configuration, and
        /// every terminal whose UCR set changed is flagged. Cache entries not seen again are
        /// removed, and their terminals flagged too.
        /// </summary>
        private void ComprobarProgramacionUCRs()
        {
            InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 315714266, "Se inicia la actualización de las UCRs");

            if (_UCRs == null)
            {
                _UCRs = new List<InfoUCR>();
            }

            // Mark phase: entries not confirmed by the pass below are removed at the end, along
            // with flagging the terminals that had them.
            foreach (InfoUCR ucr in _UCRs)
            {
                ucr.Procesado = false;
            }

            try
            {

                using (BDDataContext contexto = new BDDataContext())
                {
                    foreach (TerminalIP terminal in _Terminales)
                    {
                        // The pool of free positions is per terminal, so two terminals can each
                        // use position 1.
                        List<int> posiciones = new List<int>();
                        List<InfoUCR> lstInfoUCRsZona = new List<InfoUCR>();

                        // Positions 1 through 8; a ninth UCR in the same terminal's zones gets no
                        // position.
                        for (int i = 1; i <= 8; i++)
                        {
                            posiciones.Add(i);
                        }

                        if (terminal.IdZona != null)
                        {
                            // Child zones come from the PLA_LeerZonasHijas procedure, and the
                            // terminal's own zone is added, so UCRs anywhere below the terminal
                            // are included. A terminal without a zone collects nothing, so its
                            // cached UCRs are swept at the end.
                            List<int?> zonas = contexto.PLA_LeerZonasHijas(terminal.IdZona).Select(x => x.IDZona).ToList();
                            zonas.Add(terminal.IdZona);

                            foreach (int? idZona in zonas)
                            {
                                List<int> codigosRecurso = contexto.VREC_RecursoPlazas.Where(x => x.IDZona == idZona).Select(x => x.IDRecurso).ToList();

                                foreach (int codigoRecurso in codigosRecurso)
                                {
                                    // Only resources of type UCR are kept; other plaza resources
                                    // in the zone are skipped.
                                    REC_Recurso recurso = contexto.REC_Recursos.FirstOrDefault(x => x.ID == codigoRecurso && x.IDTipoRecurso == (int)Recurso.UCR);

                                    if (recurso != null)
                                    {
                                        // The configuration is cast to NewNX0130. Another type
                                        // throws InvalidCastException, which the catch below
                                        // handles by emptying the whole UCR cache.
                                        NewNX0130 configuracion = (NewNX0130)ExtensionBD.LeerConfiguracion(recurso);

                                        if (configuracion != null)
                                        {
                                            PAC_Persona persona = recurso.PAC_Persona;
                                            // A UCR with no assigned person is not collected, so
                                            // on this pass it counts as removed.
                                            if (persona != null)
                                            {

                                                InfoUCR newUCR = new InfoUCR();
                                                newUCR.Identificador = recurso.ID;
                                                //NO HACE FALTA CARGAR LA IMAGEN
                                                newUCR.Procesado = true;
                                                newUCR.IdPersona = persona.ID;
                                                newUCR.NombrePersona = persona.NombreCompleto;
                                                newUCR.IdTerminal = terminal.Identificador;
                                                newUCR.Codigo = configuracion.Codigo.ToString();
                                                newUCR.Posicion = configuracion.Posicion;

                                                if (configuracion.PosicionAsignada != null)
                                                {
                                                    // The position held on the last run, read from the
                                                    // stored configuration; pass two uses it to keep a
                                                    // UCR in place when its configured position is
                                                    // taken.
                                                    newUCR.PosicionAnteriorAsignada = configuracion.PosicionAsignada.Value;
                                                }
                                                else
                                                {
                                                    newUCR.PosicionAnteriorAsignada = null;
                                                }

                                                newUCR.PosicionAsignada = null;

                                                // First pass: the configured position wins when
                                                // still in the pool. UCRs are handled in query
                                                // order, so when two UCRs both want position 2, the
                                                // first one read gets it.
                                                if (configuracion.Posicion != null && posiciones.Where(x => x == configuracion.Posicion.Value).Count() == 1)
                                                {
                                                    newUCR.PosicionAsignada = newUCR.Posicion;
                                                    posiciones.Remove(newUCR.Posicion.Value);
                                                }

                                                lstInfoUCRsZona.Add(newUCR);
                                            }
                                        }
                                    }
                                }
                            }

                            // Second pass, over a ToList snapshot: UCRs without a position take
                            // back their previous one if it is still free. Example: A wants 2 with
                            // no previous, B wants 2 with previous 5, and C has neither. A takes 2
                            // in pass one, and B gets 5 here.
                            foreach (InfoUCR infoUCR in lstInfoUCRsZona.Where(x => x.PosicionAsignada == null && x.PosicionAnteriorAsignada != null).ToList())
                            {
                                if (posiciones.Where(x => x == infoUCR.PosicionAnteriorAsignada.Value).Count() == 1)
                                {
                                    infoUCR.PosicionAsignada = infoUCR.PosicionAnteriorAsignada;
                                    posiciones.Remove(infoUCR.PosicionAnteriorAsignada.Value);
                                }
                            }

                            foreach (InfoUCR infoUCR in lstInfoUCRsZona.Where(x => x.PosicionAsignada == null))
                            {
                                // Third pass: the rest take the lowest free position; in the
                                // example C gets 1. Once the pool is empty, the remaining UCRs
                                // keep a null position.
                                if (posiciones.Count() != 0)
                                {
                                    // The pool stays in ascending order because only Remove is
                                    // used on it, so FirstOrDefault is always the smallest free
                                    // position.
                                    infoUCR.PosicionAsignada = posiciones.FirstOrDefault();
                                    posiciones.Remove(infoUCR.PosicionAsignada.Value);
                                }
                            }

                            foreach (InfoUCR infoUCR in lstInfoUCRsZona)
                            {
                                // Write-back rule: save when there was no previous position, or
                                // when the new one differs. In the example A (2, previous none)
                                // and C (1, previous none) are saved, and B (5, previous 5) is
                                // not.
                                bool guardar = false;
                                if (infoUCR.PosicionAnteriorAsignada != null)
                                {
                                    if (infoUCR.PosicionAsignada != infoUCR.PosicionAnteriorAsignada.Value)
                                    {
                                        guardar = true;
                                    }
                                }
                                else
                                {
                                    guardar = true;
                                }

                                if (guardar)
                                {
                                    // The resource and its configuration are read again here, and
                                    // each changed UCR is submitted on its own.
                                    REC_Recurso recurso = contexto.REC_Recursos.FirstOrDefault(x => x.ID == infoUCR.Identificador);

                                    if (recurso != null)
                                    {
                                        NewNX0130 configuracion = (NewNX0130)ExtensionBD.LeerConfiguracion(recurso);
                                        configuracion.PosicionAsignada = infoUCR.PosicionAsignada;
                                        ExtensionBD.EscribirConfiguracion(recurso, configuracion);
                                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 2062784768, String.Format(Resource.PasaAOcuparLaPosicion1, recurso.Nombre, configuracion.PosicionAsignada));
                                        contexto.SubmitChanges();
                                    }
                                }


                            }

                            foreach (InfoUCR newUCR in lstInfoUCRsZona)
                            {
                                // Compares against the cache by UCR resource ID to decide which
                                // terminals need reprogramming.
                                InfoUCR oldUCR = _UCRs.FirstOrDefault(x => x.Identificador == newUCR.Identificador);



                                // A UCR not seen on the previous run flags its terminal and is
                                // added below.
                                if (oldUCR == null)
                                {
                                    TerminalIP terminalAAfectar = _Terminales.FirstOrDefault(x => x.Identificador == newUCR.IdTerminal);

                                    if (terminalAAfectar != null)
                                    {
                                        terminalAAfectar.MarcarPendienteEstadoGestionarUCR();
                                    }
                                }
                                else
                                {
                                    // An identical entry is re-marked and kept; the continue skips
                                    // the Add, so the cache holds no duplicate.
                                    if (CompararUCR(oldUCR, newUCR))
                                    {
                                        oldUCR.Procesado = true;
                                        continue;
                                    }

                                    // La tiraeta en memoria esta desactualizada. La eliminamos. Sumamos a los contadores de borradas y fin.
                                    TerminalIP terminalAAfectar = _Terminales.FirstOrDefault(x => x.Identificador == newUCR.IdTerminal);

                                    if (terminalAAfectar != null)
                                    {
                                        terminalAAfectar.MarcarPendienteEstadoGestionarUCR();
                                    }

                                    // A UCR that moved to another terminal flags both terminals,
                                    // the one it left and the one it joined.
                                    if (oldUCR.IdTerminal != newUCR.IdTerminal)
                                    {
                                        terminalAAfectar = _Terminales.FirstOrDefault(x => x.Identificador == oldUCR.IdTerminal);

                                        if (terminalAAfectar != null)
                                        {
                                            terminalAAfectar.MarcarPendienteEstadoGestionarUCR();
                                        }
                                    }

                                    // The outdated entry is replaced by the Add below.
                                    _UCRs.RemoveAll(x => x.Identificador == newUCR.Identificador);
                                }

                                _UCRs.Add(newUCR);
                            }
                        }
                    }

                    // Sweep over a ToList snapshot, so Remove can run inside the loop. Each UCR
                    // that disappeared flags the terminal that carried it.
                    foreach (InfoUCR oldUCR in _UCRs.Where(x => x.Procesado == false).ToList())
                    {
                        _UCRs.Remove(oldUCR);

                        TerminalIP terminalAAfectar = _Terminales.FirstOrDefault(x => x.Identificador == oldUCR.IdTerminal);

                        if (terminalAAfectar != null)
                        {
                            terminalAAfectar.MarcarPendienteEstadoGestionarUCR();
                        }
                    }

                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 2443796619, "Finaliza el proceso de configuracion de UCRs");
                }
            }
            catch (Exception e)
            {
                // Nulled on failure, so GetUCR rebuilds on its next call.
                _UCRs = null;

                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 556884177, "Excepción cargando UCRs en memoria");
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 556884177, "No se queda ninguna UCR cargada en memoria");
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 556884177, " " + e.Message);
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 556884177, " " + e.StackTrace);
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 556884177, "Se cancela el proceso de actualización de UCRs");
            }
        }

        /// <summary>
        /// Builds the UCR cache lazily on first use, then returns a new list with the entries for
        /// one terminal ID.
        /// </summary>
        public List<InfoUCR> GetUCR(int idTerminal)
        {
            if (_UCRs == null)
            {
                ComprobarProgramacionUCRs();
            }

            return _UCRs.Where(x => x.IdTerminal == idTerminal).ToList();
        }

        #endregion

        #region Motivos de codificación

        /// <summary>
        /// Runs on every tick and only asks each terminal whether its coding-reason check is due;
        /// the timing decision is made inside each terminal.
        /// </summary>
        private void ComprobarPeriodicamenteMotivosCodificacion()
        {
            foreach (TerminalIP terminal in _Terminales)
            {
                terminal.TocaComprobacionPeriodicaMotificosCodificacion();
            }
        }

        /// <summary>
        /// Only when configured, reloads the coding-reason cache and reports the outcome. A reload
        /// that throws is reported as "no changes". Any successful reload is reported as detected
        /// changes, because the reload does not compare old and new data. This method marks no
        /// terminal.
        /// </summary>
        private void ComprobarMotivosCodificacionEnTerminales()
        {
            if (MiConfiguracion.ActualizarMotivosCodificacionSiCambios)
            {
                if (!ActualizarMotivosCodificacionEnMemoria())
                {
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 574035808, "No se detectan cambios en la configuracion de los motivos");
                    return;
                }

                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 574035808, "Detectados cambios en la configuracion de los motivos");
            }
        }

        /// <summary>
        /// Builds a coding reason that is not read from the database: Identificador -1, a fixed
        /// text, origin NuevaVersion and personnel type Enfermera.
        /// </summary>
        private MotivoPadreConfigurado GetMotivoCodificionMarcaNuevaVersión()
        {
            MotivoPadreConfigurado retorno = new MotivoPadreConfigurado { Identificador = -1, Texto = "Motivo Dummy" };
            retorno.SetTipoOrigen(MotivoPadreConfigurado.TipoOrigen.NuevaVersion);
            retorno.SetTipoPersonal(MotivoPadreConfigurado.TipoPersonal.Enfermera);
            return retorno;
        }

        /// <summary>
        /// Replaces the whole coding-reason list with the result of GetMotivosCodificacion. It
        /// returns true when the load succeeds, and false with the list set to null when it throws.
        /// </summary>
        public bool ActualizarMotivosCodificacionEnMemoria()
        {
            try
            {
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 140814848, "Se inicia el proceso de carga de motivos de codificación de alarmas y tareas");

                if (_MotivosConfiguracion == null)
                {
                    _MotivosConfiguracion = new List<MotivoPadreConfigurado>();
                }

                _MotivosConfiguracion = GetMotivosCodificacion();

                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 1430544546, "Finaliza el proceso de carga de motivos en memoria");

                return true;
            }
            catch (Exception e)
            {
                // Null afterwards, so GetMotivosCodificacionEnMemoria returns null after a failed
                // reload.
                _MotivosConfiguracion = null;

                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 1430544546, "Excepción cargando los motivos de configuración en memoria");
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 1430544546, e.Message);
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 1430544546, "Cancelado el proceso de actualización de los motivos en el terminal");
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 1430544546, e.StackTrace);
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 1430544546, "Finaliza el proceso de carga de motivos en memoria");

                return false;
            }
        }

        /// <summary>
        /// Reloads from the database on every call instead of serving a cached copy, then returns
        /// the list (null if that reload failed).
        /// </summary>
        public List<MotivoPadreConfigurado> GetMotivosCodificacionEnMemoria()
        {
            ActualizarMotivosCodificacionEnMemoria();
            return _MotivosConfiguracion;
        }

        /// <summary>
        /// Nulls the list first; the load performed by GetMotivosCodificacionEnMemoria then returns
        /// the fresh list.
        /// </summary>
        public List<MotivoPadreConfigurado> RecargarMotivosCodificacionEnMemoria()
        {
            _MotivosConfiguracion = null;

            return GetMotivosCodificacionEnMemoria();
        }
        #endregion

        /// <summary>
        /// Due once UtcNow reaches the stored time; null means the periodic client check is off.
        /// </summary>
        private bool HayQueComprobarClientes()
        {
            if (_SiguienteComprobacionClientes == null)
            {
                return false;
            }

            return DateTime.UtcNow >= _SiguienteComprobacionClientes;
        }

        /// <summary>
        /// A period of zero turns the check off; otherwise the next check is scheduled that many
        /// minutes from now and shown in local time.
        /// </summary>
        private void ActualizarFechaComprobacionClientes()
        {
            if (MiConfiguracion.ComprobarClientesPeriodicamente == 0)
            {
                _SiguienteComprobacionClientes = null;
            }
            else
            {
                _SiguienteComprobacionClientes = DateTime.UtcNow.AddMinutes(MiConfiguracion.ComprobarClientesPeriodicamente);
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 1172303130, "La siguiente comprobacion de los clientes como mínimo a las " + _SiguienteComprobacionClientes.Value.ToLocalTime().ToString("HH:mm:ss"));
            }
        }

        #region Métodos de interface

        /// <summary>
        /// Publishes a terminal's current state in two ways: as a
        /// NotificarEstadoConfiguracionTerminalIP event for other services, and to the window
        /// through Invoke. An empty model, firmware version or name is shown as "???????", and a
        /// missing activation time as "??:??:??".
        /// </summary>
        public void InterfazSetTerminal(TerminalIP terminal)
        {
            NotificarEstadoConfiguracionTerminalIP mensajeNotificar = new NotificarEstadoConfiguracionTerminalIP();
            mensajeNotificar.IdTerminal = terminal.Identificador;
            mensajeNotificar.Modelo = (String.IsNullOrEmpty(terminal.Modelo) ? "???????" : terminal.Modelo);
            mensajeNotificar.VersionFirmwareHW = (String.IsNullOrEmpty(terminal.VersionFirmwareHW) ? "???????" : terminal.VersionFirmwareHW);
            mensajeNotificar.Nombre = (String.IsNullOrEmpty(terminal.Nombre) ? "???????" : terminal.Nombre);

            // Takes the text after the last dot of the active state's string form and drops
            // "Estado"; for "X.Y.EstadoReposo" this yields "Reposo".
            string estado = terminal.EstadoActivo.ToString().Split('.').Last().Replace("Estado", "");
            string fechaEstado = "??:??:??";
            if (terminal.EstadoActivo.FechaLastActivacion != null)
            {
                // The date part is compared in UTC. An activation on the current UTC day is shown
                // as a local time only, and any older one as "yy.MM.dd HH:mm:ss".
                fechaEstado = (terminal.EstadoActivo.FechaLastActivacion.Value.Date == DateTime.UtcNow.Date
                                   ? terminal.EstadoActivo.FechaLastActivacion.Value.ToLocalTime().ToString("HH:mm:ss")
                                   : terminal.EstadoActivo.FechaLastActivacion.Value.ToLocalTime().ToString("yy.MM.dd HH:mm:ss"));
            }

            mensajeNotificar.Estado = estado;
            mensajeNotificar.FechaEstado = fechaEstado;
            mensajeNotificar.BDDireccionIP = terminal.BDDireccionIP;
            mensajeNotificar.HWDireccionIP = terminal.HWDireccionIP;
            mensajeNotificar.DireccionMAC = terminal.DireccionMAC;
            // The event goes out before the window update, so other services are told even when no
            // window is open.
            EnviarEvento(mensajeNotificar);

            if (Ventana is FServicioConfiguracionIP)
            {
                (Ventana as FServicioConfiguracionIP).Invoke(new Action(() =>
                                                                            {
                                                                                (Ventana as FServicioConfiguracionIP).SetTerminal(terminal);
                                                                            }
                                                                       )
                                                            );
            }
        }

        /// <summary>
        /// Announces a single terminal's removal: first to other services by its ID, then to the
        /// window when one is open.
        /// </summary>
        public void InterfazEliminarTerminal(TerminalIP terminal)
        {
            NotificarEliminarConfiguracionTerminalIP mensajeNotificar = new NotificarEliminarConfiguracionTerminalIP();
            mensajeNotificar.idTerminal = terminal.Identificador;

            EnviarEvento(mensajeNotificar);

            if (Ventana is FServicioConfiguracionIP)
            {
                (Ventana as FServicioConfiguracionIP).Invoke(new Action(() =>
                                                                            {
                                                                                (Ventana as FServicioConfiguracionIP).EliminarTerminal(terminal);
                                                                            }
                                                                       )
                                                            );
            }
        }

        /// <summary>
        /// Service-wide message: terminal ID 0 and a null MAC attach it to no terminal.
        /// </summary>
        public void InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje tipo, uint idMensaje, string texto)
        {
            InterfazMensajeTexto(tipo, idMensaje, 0, null, texto);
        }

        /// <summary>
        /// Messages only reach the window; with no FServicioConfiguracionIP window they are
        /// discarded, not logged. Invoke runs the update on the window's thread and waits for it.
        /// </summary>
        public void InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje tipo, uint idMensaje, int idTerminal, string direccionMAC, string texto)
        {
            if (Ventana is FServicioConfiguracionIP)
            {
                (Ventana as FServicioConfiguracionIP).Invoke(new Action(() =>
                                                                            {
                                                                                (Ventana as FServicioConfiguracionIP).SetMensaje(tipo, idMensaje, idTerminal, direccionMAC, texto);
                                                                            }
                                                                       )
                                                            );
            }
        }

        /// <summary>
        /// Service-wide UDP trace entry, with terminal ID 0 and no MAC.
        /// </summary>
        public void InterfazMensajeUDP(FServicioConfiguracionIP.TipoMensaje tipo, uint idMensaje, bool enviado, string descripcionMensaje, byte[] buffer)
        {
            InterfazMensajeUDP(tipo, idMensaje, 0, null, enviado, descripcionMensaje, buffer);
        }

        /// <summary>
        /// Turns a frame into readable text for the UDP trace. The bytes are decoded as UTF-8, NUL
        /// bytes become spaces and the ends are trimmed, so a 108-byte frame holding
        /// "03FFFFFFFFFFFF" followed by zeros shows as "03FFFFFFFFFFFF". A null buffer gives an
        /// empty text, and a null MAC is passed as "".
        /// </summary>
        public void InterfazMensajeUDP(FServicioConfiguracionIP.TipoMensaje tipo, uint idMensaje, int idTerminal, string direccionMAC, bool enviado, string tipoMensaje, byte[] buffer)
        {
            string mensaje = "";
            if (buffer != null)
                mensaje = Encoding.UTF8.GetString(buffer);

            mensaje = mensaje.Replace('\0', ' ');
            mensaje = mensaje.Trim();

            if (string.IsNullOrEmpty(direccionMAC))
            {
                direccionMAC = "";
            }

            if (Ventana is FServicioConfiguracionIP)
            {
                (Ventana as FServicioConfiguracionIP).Invoke(new Action(() =>
                                                                            {
                                                                                (Ventana as FServicioConfiguracionIP).SetMensajeUDP(tipo, idMensaje, idTerminal, direccionMAC, enviado, tipoMensaje, mensaje);
                                                                            }
                                                                       )
                                                            );
            }
        }

        /// <summary>
        /// Sends the removal notification with terminal ID 0 and clears every terminal from the
        /// window; OnFinalizar calls it before emptying the list.
        /// </summary>
        public void InterfazEliminarTerminales()
        {
            NotificarEliminarConfiguracionTerminalIP mensajeNotificar = new NotificarEliminarConfiguracionTerminalIP();
            mensajeNotificar.idTerminal = 0;

            EnviarEvento(mensajeNotificar);

            if (Ventana is FServicioConfiguracionIP)
            {
                (Ventana as FServicioConfiguracionIP).Invoke(new Action(() =>
                                                                            {
                                                                                (Ventana as FServicioConfiguracionIP).EliminarTerminales();
                                                                            }
                                                                       )
                                                            );
            }
        }

        #endregion

        /// <summary>
        /// Start-up sequence: bind the UDP socket, create the firmware lists, report every relevant
        /// setting, schedule the card and UCR checks, and load the terminals last, once the socket
        /// and lists exist. An exception anywhere is only reported, so the service keeps whatever
        /// state was reached. A socket failure is caught inside UDPIniciarComunicacion and does not
        /// stop the rest.
        /// </summary>
        protected override void OnIniciar()
        {
            try
            {
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 4282590757, "SE INICIA LA ACTIVIDAD DEL SERVICIO");

                using (BDDataContext context = new BDDataContext())
                {
                    // Funciones básicas
                    UDPIniciarComunicacion();
                    // Created here rather than at declaration, so the firmware methods depend on
                    // start-up having run.
                    _ActualizacionesFW = new List<ActualizarFirmware>();
                    _VersionesFirmware = new List<VersionFirmware>();

                    //---- Configuracion relativa a new terminales -------
                    if (MiConfiguracion.ComprobarNuevosTerminalesPeriodicamente == 0)
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 17895688, "NO se comprobará peridicamente si hay nuevo terminales IP instalados");
                    }
                    else
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 3345612952, string.Format("Se comprobará cada {0} {1} si hay nuevos terminales IP instalados", MiConfiguracion.ComprobarNuevosTerminalesPeriodicamente, (MiConfiguracion.ComprobarNuevosTerminalesPeriodicamente == 1 ? "minuto" : "minutos")));
                    }
                    if (MiConfiguracion.ActualizarTerminalesSiCambios)
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 306621168, "Si hay cambios se actualizarán los terminales IP a gestionar ");
                    }
                    else
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 306621178, "NO se actualizarán los terminales IP a gestionar aunque haya cambios");
                    }

                    //---- Configuracion relativa a parametros de red -------
                    if (MiConfiguracion.ComprobarParametrosRedAlInicio)
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 843275936, "De inicio se comprobarán los parametros de red de todos los terminales");
                    }

                    if (MiConfiguracion.ComprobarParametrosRedPeriodicamente == 0)
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 9591469, "NO se comprobarán de forma periodica los parámertos de red");
                    }
                    else
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 3546379829, String.Format("Los parametros de red se comprobarán cada {0} {1}", MiConfiguracion.ComprobarParametrosRedPeriodicamente, (MiConfiguracion.ComprobarParametrosRedPeriodicamente == 1 ? "minuto" : "minutos")));
                    }

                    if (MiConfiguracion.ActualizarTerminalesSiCambios)
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 306621171, "Si hay cambios se actualizarán los parámetros de red de los terminales gestionados ");
                    }
                    else
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 172403444, "NO se actualizarán los parámertos de red de los terminales IP gestionados aunque haya cambios");
                    }

                    //---- Configuracion relativa al lector -------
                    if (MiConfiguracion.ComprobarVersionFirmwareAlInicio)
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 3997238117, "De inicio se comprobará la versión del firmware de todos los terminales");
                    }

                    if (MiConfiguracion.ComprobarVersionFirmwarePeriodicamente == 0)
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 616707403, "La versión del firmware instalada en los terminales IP NO se comprobará de forma periodica");
                    }
                    else
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 12636244, String.Format("La versión del firmware se comprobará cada {0} {1}", MiConfiguracion.ComprobarVersionFirmwarePeriodicamente, (MiConfiguracion.ComprobarVersionFirmwarePeriodicamente == 1 ? "minuto" : "minutos")));
                    }

                    //---- Configuracion relativa a configuracion del terminal -------
                    if (MiConfiguracion.ComprobarConfiguracionAlInicio)
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 4283632350, "De inicio se comprobará la configuraciónde todos los terminales");
                    }

                    if (MiConfiguracion.ComprobarConfiguracionPeriodicamente == 0)
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 3150189381, "La configuración NO se comprobará de forma periodica");
                    }
                    else
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 3478323352, String.Format("La configuración de los terminales se comprobará cada {0} {1}", MiConfiguracion.ComprobarConfiguracionPeriodicamente, (MiConfiguracion.ComprobarConfiguracionPeriodicamente == 1 ? "minuto" : "minutos")));
                    }

                    if (MiConfiguracion.ActualizarTerminalesSiCambios)
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 307022582, "Si hay cambios se actualizará la configuracion de los terminales gestionados ");
                    }
                    else
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 307022583, "NO se actualizará la configuración de los terminales IP gestionados aunque haya cambios");
                    }

                    //---- Configuracion relativa a configuracion de las tarjetas del terminal -------

                    if (MiConfiguracion.ComprobarTarjetasAlInicio)
                    {
                        // Set to the current time, so the card check is due immediately.
                        _SiguienteComprobacionTarjetas = DateTime.UtcNow;
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 3025313909, "De inicio se comprobarán las tarjetas programadasen todos los terminales");
                    }

                    if (MiConfiguracion.ComprobarTarjetasPeriodicamente == 0)
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 4080011386, "NO se comprobará de forma periodica las tarjetas programadas en los terminales");
                    }
                    else
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 453793177, String.Format("Las tarjetas programadas se comprobarán cada {0} {1}", MiConfiguracion.ComprobarTarjetasPeriodicamente, (MiConfiguracion.ComprobarTarjetasPeriodicamente == 1 ? "minuto" : "minutos")));
                        // El caso en que no hay inicio marcado se actualiza al final de la comprobacion
                        if (_SiguienteComprobacionTarjetas == null)
                        {
                            // Schedules the first periodic check only when no start-up check was
                            // set just above.
                            ActualizarFechaComprobacionTarjetasProgramadas();
                        }
                    }

                    if (MiConfiguracion.ActualizarTarjetasSiCambios)
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 3072721430, "Se comprobarán Las tarjetas programadas en los terminales IP si introducen cambios desde gestión");
                    }
                    else
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 104470015, "No se comprobarán Las tarjetas programadas en los terminales IP si introducen cambios desde gestión");
                    }

                    if (MiConfiguracion.CualquierTarjetaAtiendeAlarmas)
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 1998914378, "Al comprobar las tarjetas se eliminaran las programadas");
                    }

                    //---- Configuracion relativa a configuracion de las UCRs del terminal -------

                    if (MiConfiguracion.ComprobarUCRAlInicio)
                    {
                        // Due immediately, so the first timer tick runs ComprobarProgramacionUCRs
                        // and then schedules the next periodic check.
                        _SiguienteComprobacionUCR = DateTime.UtcNow;
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 3028852853, "De inicio, se comprobarán las UCRs programadasen todos los terminales");
                    }

                    if (MiConfiguracion.ComprobarUCRPeriodicamente == 0)
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 2951481466, "No se comprobará de forma periodica las UCRs programadas en los terminales");
                    }
                    else
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 1426880153, String.Format("Las UCRs programadas se comprobarán cada {0} {1}", MiConfiguracion.ComprobarUCRPeriodicamente, (MiConfiguracion.ComprobarUCRPeriodicamente == 1 ? "minuto" : "minutos")));
                        // El caso en que no hay inicio marcado se actualiza al final de la comprobacion
                        if (_SiguienteComprobacionUCR == null)
                        {
                            // Without a start-up check, the first UCR check comes one full period
                            // after start.
                            ActualizarFechaComprobacionUCRProgramadas();
                        }
                    }

                    if (MiConfiguracion.ActualizarUCRSiCambios)
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 2216034838, "Se comprobarán Las UCRs programadas en los terminales IP si introducen cambios desde gestión");
                    }
                    else
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 1610612991, "NO se comprobarán Las UCRs programadas en los terminales IP si introducen cambios desde gestión");
                    }

                    if (MiConfiguracion.ComprobarMotivosCodificacionAlInicio)
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 2692057607, "De inicio, se comprobarán los motivos de alarmas y tareas programados en todos los terminales");
                    }

                    if (MiConfiguracion.ComprobarMotivosCodificacionPeriodicamente == 0)
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 2942727328, "No se comprobará de forma periodica los motivos de codificación programadosen los terminales");
                    }
                    else
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 37203431, String.Format("Los motivos de codidicacion se comprobarán cada {0} {1}", MiConfiguracion.ComprobarMotivosCodificacionPeriodicamente, (MiConfiguracion.ComprobarMotivosCodificacionPeriodicamente == 1 ? "minuto" : "minutos")));
                    }

                    if (MiConfiguracion.ActualizarMotivosCodificacionSiCambios)
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 2692057608, "Se comprobarán los motivos de codificación programados en los terminales IP si introducen cambios desde gestión");
                    }
                    else
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 2692051794, "NO se comprobarán los motivos de codificación en los terminales IP si introducen cambios desde gestión");
                    }

                    if (MiConfiguracion.ComprobarClientesAlInicio)
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 2692057607, "De inicio, se comprobarán los clientes programados en todos los terminales");
                    }

                    if (MiConfiguracion.ComprobarClientesPeriodicamente == 0)
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 2942727328, "No se comprobará de forma periodica los clientes programadosen los terminales");
                    }
                    else
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 37203431, String.Format("Los clientes se comprobarán cada {0} {1}", MiConfiguracion.ComprobarClientesPeriodicamente, (MiConfiguracion.ComprobarClientesPeriodicamente == 1 ? "minuto" : "minutos")));
                    }

                    if (MiConfiguracion.ActualizarClientesSiCambios)
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 2692057608, "Se comprobarán los clientes programados en los terminales IP si introducen cambios desde gestión");
                    }
                    else
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 2692051794, "No se comprobarán los clientes en los terminales IP si introducen cambios desde gestión");
                    }

                    // Terminals are loaded last; ConstruirTerminalIP reads the start-up flags and
                    // intervals reported above.
                    ActualizarTerminalesMemoria();
                }
            }
            catch (Exception ex)
            {
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2051255582, "Excepción al iniciar el servicio");
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2051255582, ex.Message);
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2051255582, ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs on every one-second timer event. The steps run in a fixed order: receive UDP,
        /// refresh the terminal list when due, recompute UCRs when due, give each terminal its
        /// coding-reason check, reap firmware jobs, run each terminal's periodic method. Most steps
        /// have their own try, so an exception in one does not skip the rest.
        /// </summary>
        private void OnMetodoPeriodico()
        {
            try
            {
                UDPRecibir();
            }
            catch (Exception ex)
            {
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 351606954, "Detectada una excepción no controlada dentro de NewServicioConfiguracionIP.OnMetodoPeriodico.UDPRecibir");
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 351606954, ex.Message);
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 351606954, ex.StackTrace);
            }

            // Compruebo si es necesario actualizar la lista de terminales
            if (_SiguienteComprobacionTerminales != null)
            {
                // Refreshes the list once the due time is reached; ActualizarTerminalesMemoria
                // itself sets the next due time.
                if (DateTime.UtcNow >= _SiguienteComprobacionTerminales) ActualizarTerminalesMemoria();
            }

            // Compruebo si hay que comprobar las UCR que haya de los terminales y si es necesarío  y actualizo la BD
            try
            {
                // ComprobarProgramacionUCRs catches its own exceptions, so the next check is
                // scheduled even when the recomputation fails.
                if (HayQueComprobarUCRProgramadas())
                {
                    ComprobarProgramacionUCRs();
                    ActualizarFechaComprobacionUCRProgramadas();
                }
            }
            catch (Exception ex)
            {
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 484294826, "Detectada una excepción no controlada dentro de NewServicioConfiguracionIP.OnMetodoPeriodico. Comprobando UCRs programadas");
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 487924650, ex.Message);
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 487924650, ex.StackTrace);
            }

            // Compruebo si hay que comprobar algo en los terminales en función del tiempo transcurrido
            try
            {
                ComprobarPeriodicamenteMotivosCodificacion();
            }
            catch (Exception ex)
            {
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 4272799754, "Detectada una excepción no controlada dentro de NewServicioConfiguracionIP.OnMetodoPeriodico() " + "Comprobando si hay terminales con configuracion periodica de motivos");
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 4272799754, ex.Message);
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 4272799754, ex.StackTrace);
            }

            // Realiza la comprobacion periodica de la actualizacion del firmware de los terminaes BLE
            try
            {
                ComprobacionPeriodicaActualizacionFirmware();
            }
            catch (Exception ex)
            {
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 1981096906, "Detectada una excepción no controlada dentro de NewServicioConfiguracionIP.OnMetodoPeriodico. Comprobacion periodica actualización del firmware");
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 1981096906, ex.Message);
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 1981096906, ex.StackTrace);
            }

            // El segundo nivel de métodos periodicos dentro del terminal
            try
            {
                // One try covers the whole loop, so an exception from one terminal skips the
                // terminals after it until the next tick.
                foreach (TerminalIP terminal in _Terminales)
                {
                    terminal.MetodoPeriodido();
                }
            }
            catch (Exception ex)
            {
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2316816995, "Detectada una excepción no controlada dentro de NewServicioConfiguracionIP.OnMetodoPeriodico. Llamado a los métodos periodicos de los terminales");
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2316816995, ex.Message);
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2316816995, ex.StackTrace);
            }
        }

        /// <summary>
        /// Shutdown order: close the socket so no more frames are read, tell listeners and the
        /// window that all terminals are gone, then empty the list.
        /// </summary>
        protected override void OnFinalizar()
        {
            UDPFinalizarComunicacion();
            InterfazEliminarTerminales();
            _Terminales.Clear();

            InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 3508876368, "FINALIZA LA ACTIVIDAD DEL SERVICIO");
        }

        /// <summary>
        /// Comprueba el estado de la configuración en un terminal
        /// </summary>
        /// <param name="idRecurso"> Identificador del recurso asignado </param>
        /// <param name="idRecursoPadre"> Identificador del recurso padre </param>
        private void ComprobarEstadoConfiguracion(int idRecurso, int? idRecursoPadre)
        {
            // Resolves a resource ID to the IP or BLE terminal it belongs to. When the resource no
            // longer exists but a terminal with that ID is in memory, the terminal is removed and
            // the method ends. When the resource is missing otherwise, the given parent is used
            // instead. When the resource exists but is not a terminal type, its parent is taken.
            // At every step the resource must have a zone and, in the end, be TP_IP or TP_IP_BLE,
            // or the method returns.
            using (BDDataContext conexionDatos = new BDDataContext())
            {
                REC_Recurso recurso = conexionDatos.REC_Recursos.FirstOrDefault(x => x.ID == idRecurso);

                TerminalIP terminalIP = null;
                if (recurso == null)
                {
                    // A deleted terminal resource is dropped from memory at once, without waiting
                    // for the next full refresh.
                    terminalIP = GetTerminalIPMemoria(idRecurso);
                    if (terminalIP != null)
                    {
                        EliminarTerminalMemoria(terminalIP);
                        return;
                    }

                    if (idRecursoPadre == null)
                    {
                        return;
                    }

                    // The parent path is taken only when an explicit parent ID was supplied;
                    // TeleprogramarParametros passes none.
                    recurso = conexionDatos.REC_Recursos.FirstOrDefault(x => x.ID == idRecursoPadre.Value);

                    // Si no hay recurso en la BD no se hace nada
                    if (recurso == null)
                    {
                        return;
                    }

                    // Si el recurso no esa en una zona no hay nada que hacer
                    if (recurso.PLA_Zona == null)
                    {
                        return;
                    }

                    // Si el recurso padre tampoco es del tipo no hay nada que hacer
                    if (recurso.IDTipoRecurso != (int) Terminal.TP_IP && (Terminal)recurso.IDTipoRecurso != Terminal.TP_IP_BLE)
                    {
                        return;
                    }
                }
                else
                {
                    // Si el recurso no esa en una zona no hay nada que hacer
                    if (recurso.PLA_Zona == null)
                    {
                        return;
                    }

                    // Si el recurso no es del tipo que nos interesa me miro su padre
                    if ((Terminal)recurso.IDTipoRecurso != Terminal.TP_IP && (Terminal)recurso.IDTipoRecurso != Terminal.TP_IP_BLE)
                    {
                        // Si no tiene padre no hay nada que hacer
                        if (recurso.IDRecursoPadreREC_Recurso == null)
                        {
                            return;
                        }

                        recurso = recurso.IDRecursoPadreREC_Recurso;

                        // Si el recurso no esa en una zona no hay nada que hacer
                        if (recurso.PLA_Zona == null)
                        {
                            return;
                        }

                        // Si el recurso padre tampoco es del tipo no hay nada que hacer
                        if ((Terminal)recurso.IDTipoRecurso != Terminal.TP_IP && (Terminal)recurso.IDTipoRecurso != Terminal.TP_IP_BLE)
                        {
                            return;
                        }
                    }
                }

                REC_Recurso recursoPadre = recurso;

                terminalIP = GetTerminalIPMemoria(recursoPadre.ID);

            }
        }

        /// <summary>
        /// Comprueba el estado de la configuración en un terminal
        /// </summary>
        /// <param name="conexionDatos"> Conexión con la base de datos </param>
        /// <param name="idRecurso"> Identificador del recurso asignado </param>
        private REC_Recurso ActualizarTerminales(BDDataContext conexionDatos, int idRecurso)
        {
            // Applies one modified resource to the terminal list. A resource that no longer
            // exists, or has no zone, has its terminal removed from memory when present. A
            // resource of another type is ignored. A terminal type not yet in memory is added. A
            // terminal already in memory is left for the periodic refresh. The result is the
            // resource read, or null when it is missing.
            REC_Recurso recurso = conexionDatos.REC_Recursos.FirstOrDefault(x => x.ID == idRecurso);

            TerminalIP terminalIP = null;

            // Si no hay recurso en la BD Eliminamos si lo hay de memoria y no hacemos nada
            if (recurso == null)
            {
                terminalIP = GetTerminalIPMemoria(idRecurso);
                if (terminalIP != null)
                {
                    EliminarTerminalMemoria(terminalIP);
                }

                // Returns null here, since the resource was not found.
                return recurso;

            }

            // Si el recurso no esa en una zona eliminamos de memoria y no hacemos nada
            if (recurso.PLA_Zona == null)
            {
                terminalIP = GetTerminalIPMemoria(idRecurso);
                if (terminalIP != null)
                {
                    EliminarTerminalMemoria(terminalIP);
                }

                return recurso;
            }

            // Si el recurso no es del tipo que nos interesa no hacemos nada
            if ((Terminal)recurso.IDTipoRecurso != Terminal.TP_IP && (Terminal)recurso.IDTipoRecurso != Terminal.TP_IP_BLE)
            {
                return recurso;
            }

            // Si no está en memoria lo añadimos. Si está no hacemos nada ya que se comprobara por el proceso normal
            terminalIP = GetTerminalIPMemoria(idRecurso);
            if (terminalIP == null)
            {
                // Adds the terminal through the shared add-or-refresh path, which also starts it
                // and shows it in the window.
                ActualizarTerminalMemoria(recurso);

            }

            return recurso;

        }

        /// <summary>
        /// Routes each host event by type with an is-chain, so only the first matching branch runs.
        /// Most branches only flag the affected terminals as pending some work and respect the
        /// matching Actualizar...SiCambios setting. The timer event drives OnMetodoPeriodico, and
        /// EventoConfiguracionIP carries explicit actions for the listed terminals.
        /// </summary>
        protected override void OnProcesarEvento(PGEvento evento)
        {
            if (evento is PAEvento_NotificacionCambio)
            {
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 3548457588, "Llega un evento NotificarCambio");
                PAEvento_NotificacionCambio eventoNotifMod =
                    evento as PAEvento_NotificacionCambio;

                // 2014.02.13     PAEvento_NotificacionCambio.TipoNotificacion.RESET     SE IGNORA
                //                    En caso que se detecte un reinicio de la programación del MOTIF hay que subir la versión
                //                    de la programación para que todos los terminales se restauren en base a la nueva programación
                //                    MOTIF. En este caso este evento se ignora en el servicio.


                // 2014.11.13 PAEvento_NotificacionCambio.TipoNotificacion.MOTIVOS             AFECTA
                // Es una notificación de que se han hecho cambios en la configuración de los motivos.
                if (eventoNotifMod.Tipo == PAEvento_NotificacionCambio.TipoNotificacion.MOTIVOS)
                {
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 137855858, "Se notifica cambios en los motivos de codificación desde el cliente");

                    // A coding-reason change flags every terminal, with no setting checked.
                    foreach (TerminalIP terminal in _Terminales)
                    {
                        if (terminal != null)
                        {
                            terminal.MarcarPendienteEstadoGestionarMotivosCodificacion();
                        }
                    }
                }

                // 2014.02.13 PAEvento_NotificacionCambio.TipoNotificacion.MODIFICACION            AFECTA
                // Se ha modificado algún dispositivo que pertenece a la estructura lógica del grupo
                else if (eventoNotifMod.Tipo == PAEvento_NotificacionCambio.TipoNotificacion.MODIFICACION)
                {
                    // A MODIFICACION with a null list of resources does nothing.
                    if (eventoNotifMod.RecursosModificados != null)
                    {
                        // When neither automatic setting is on, none of the resources below is
                        // processed.
                        if (!MiConfiguracion.ActualizarTerminalesSiCambios && !MiConfiguracion.ActualizarConfiguracionSiCambios)
                        {
                            return;
                        }

                        BDDataContext conexionDatos = new BDDataContext();

                        foreach (PAEvento_NotificacionCambio.RecursoModificado recursoModificado in eventoNotifMod.RecursosModificados)
                        {
                            // Si cambia algún recurso de la lista actualizamos los terminales que haya que actualizar
                            if (MiConfiguracion.ActualizarTerminalesSiCambios)
                            {
                                // Keeps the terminal list current for this resource: added,
                                // removed or left as it is.
                                ActualizarTerminales(conexionDatos, recursoModificado.IDRecurso);
                            }

                            // Si cambia algún recurso de la lista comprobamos si hay que actualizar la configuración del terminal.
                            if (MiConfiguracion.ActualizarConfiguracionSiCambios)
                            {
                                // A child resource reconfigures its parent terminal. A change to
                                // resource 57 with parent 12 flags terminal 12; one without a
                                // parent flags its own ID when that is a terminal in memory.
                                int idRecurso = recursoModificado.IDRecurso;

                                if (recursoModificado.IDRecursoPadre != null)
                                {
                                    idRecurso = recursoModificado.IDRecursoPadre.Value;
                                }

                                TerminalIP terminalAAfectar = GetTerminalIPMemoria(idRecurso);

                                if (terminalAAfectar != null)
                                {
                                    terminalAAfectar.MarcarPendienteEstadoGestionarConfiguracion();
                                }
                            }
                        }
                    }
                }

                // 2016.06.21 PAEvento_NotificacionCambio.TipoNotificacion.PERMISOS_PER_OPCIONES_MENU_PANTALLA_TACTIL       FUNCIONES TRABAJADORES
                // Se han detectado cambios en la información de los permisos para mostrar las opciones de menú en pantalla
                else if (eventoNotifMod.Tipo == PAEvento_NotificacionCambio.TipoNotificacion.PERMISOS_PER_OPCIONES_MENU_PANTALLA_TACTIL)
                {
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 2853144354, "Se notifican modificaciones de los permisos de acceso de un grupos de trabajadoresa las opciones incluidas en la pantalla táctil");

                    // CualquierTarjetaAtiendeAlarmas takes precedence over
                    // ActualizarTarjetasSiCambios, so with both on, the notification is only
                    // reported.
                    if (MiConfiguracion.CualquierTarjetaAtiendeAlarmas)
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 3391698724, "Por configuración del servicio la notificación no tiene efecto. Todas las tarjetas atienden alarmas");
                    }
                    else if (MiConfiguracion.ActualizarTarjetasSiCambios)
                    {
                        ComprobarFuncionesTrabajadoresTerminales();
                    }
                    else
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 2853144354, "Por configuración del servicio, no se programan estos cambios.");
                    }
                }

            }
            else if (evento is PAEvento_TrabajadoresModificados)
            {
                // Same precedence as the permissions notification: "any card handles alarms"
                // first, then the automatic update setting.
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 3449849682, "Se notifican modificaciones de los permisos de acceso de un grupos de trabajadorespor alta/baja de trabajador o cambio de grupo");

                if (MiConfiguracion.CualquierTarjetaAtiendeAlarmas)
                {
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 3391698724, "Por configuración del servicio la notificación no tiene efecto. Todas las tarjetas atienden alarmas");
                }
                else if (MiConfiguracion.ActualizarTarjetasSiCambios)
                {
                    ComprobarFuncionesTrabajadoresTerminales();
                }
                else
                {
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 2853144354, "Por configuración del servicio, no se programan estos cambios.");
                }
            }


            else if (evento is PAEvento_RecursoModificado)
            {
                // Branches on the modified resource's type: personal card, UCR, IP or BLE
                // terminal, or any other resource that has a parent.
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 3548457589, "Llega un evento indicando que se ha modificado un recurso");
                PAEvento_RecursoModificado eventoRecMod =
                   (PAEvento_RecursoModificado)evento;

                if ((int)eventoRecMod.IDTipoRecurso == (int)Recurso.TarjetaPersona)
                {
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 3657512738, "Llega una notificación de un cambio en la informacion sobre las tarjetas introducida desde gestión");

                    if (MiConfiguracion.CualquierTarjetaAtiendeAlarmas)
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 3391698724, "Por configuración del servicio la notificación no tiene efecto. En cada comprobacion se eliminan las tarjeta de los terminales");
                    }
                    else if (MiConfiguracion.ActualizarTarjetasSiCambios)
                    {
                        ComprobarFuncionesTrabajadoresTerminales();
                    }
                    else
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 2853144354, "Por configuracion , si se introducen cambios en las tarjetas desde gestión no se actualizan en los terminales de forma automática.");
                    }
                }
                else if ((int)eventoRecMod.IDTipoRecurso == (int)Recurso.UCR)
                {
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 2789423103, "Llega una notificación de un cambio en la informacion sobre las UCRs introducida desde gestión");

                    if (MiConfiguracion.ActualizarUCRSiCambios)
                    {
                        // Recomputes UCR positions at once and restarts the periodic countdown
                        // from now.
                        ComprobarProgramacionUCRs();
                        ActualizarFechaComprobacionUCRProgramadas();
                    }
                    else
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 3708049169, "Por configuracion , si se introducen cambios en las UCRs desde gestión no se actualizan en los terminales de forma automática.");
                    }
                }
                else if ((int)eventoRecMod.IDTipoRecurso == (int)Terminal.TP_IP || (Terminal)eventoRecMod.IDTipoRecurso == Terminal.TP_IP_BLE)
                {
                    // A terminal resource is always refreshed in memory here, whatever
                    // ActualizarTerminalesSiCambios says; only the reconfiguration below depends
                    // on a setting.
                    ActualizarTerminalMemoria(eventoRecMod.IDRecurso);

                    // Si el terminal que cambia se esta configurando y la configuracion se accede desde gestión se marca el terminal para reconfigurar
                    if (MiConfiguracion.ActualizarConfiguracionSiCambios)
                    {
                        TerminalIP _terminal = GetTerminalIPMemoria(eventoRecMod.IDRecurso);
                        if (_terminal != null) _terminal.MarcarPendienteEstadoGestionarConfiguracion();
                    }


                }
                else if (MiConfiguracion.ActualizarConfiguracionSiCambios)
                {
                    // Comprobamos si es necesario actualizar un recurso hijo de una plaza (como la tarjeta)
                    if (eventoRecMod.IDRecursoPadre != null)
                    {
                        // Other resources matter only through their parent: when the parent is a
                        // terminal in memory, that terminal is reconfigured.
                        TerminalIP _terminal = GetTerminalIPMemoria(eventoRecMod.IDRecursoPadre.Value);
                        if (_terminal != null) _terminal.MarcarPendienteEstadoGestionarConfiguracion();
                    }
                }
                // Si no teemos que actualizar la programación, no se hace nada
            }
            else if (evento is Eventos.PGEvento_Timer1s)
            {
                // The one-second tick drives every periodic task of the service.
                OnMetodoPeriodico();
            }
            else if (evento is EventoConfiguracionIP)
            {
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 3548457590, "Llega un evento EventoConfiguracionIP");
                EventoConfiguracionIP eventoConfiguracionIp =
                    evento as EventoConfiguracionIP;

                // Le aplicamos su acción
                switch (eventoConfiguracionIp.Accion)
                {
                    // Forces a full reconciliation of the terminal list, outside the periodic
                    // schedule.
                    case EventoConfiguracionIP.TipoAccion.ActualizarSiCambios:
                        ActualizarTerminalesMemoria();
                        break;

                    case EventoConfiguracionIP.TipoAccion.ActualizarFuncionesTrabajadoresSiCambios:
                        ComprobarFuncionesTrabajadoresTerminales();
                        break;

                    case EventoConfiguracionIP.TipoAccion.Deshabilitar:
                        // Per-terminal actions work the same way: each listed ID is looked up in
                        // memory, and IDs with no terminal are silently skipped.
                        foreach (int idTerminal in eventoConfiguracionIp.IdTerminales)
                        {
                            TerminalIP terminal = _Terminales.FirstOrDefault(x => x.Identificador == idTerminal);
                            if (terminal != null)
                            {
                                terminal.MarcarPendienteEstadoDeshabilitado();
                            }
                        }

                        break;

                    case EventoConfiguracionIP.TipoAccion.DeshabilitarHastaComprobacion:
                        foreach (int idTerminal in eventoConfiguracionIp.IdTerminales)
                        {
                            TerminalIP terminal = _Terminales.FirstOrDefault(x => x.Identificador == idTerminal);
                            if (terminal != null)
                            {
                                // Unlike Deshabilitar, this returns the terminal to its initial
                                // state rather than flagging it as disabled.
                                terminal.CambiarEstadoInicial();
                            }
                        }

                        break;

                    case EventoConfiguracionIP.TipoAccion.GestionarParamentrosRed:
                        foreach (int idTerminal in eventoConfiguracionIp.IdTerminales)
                        {
                            TerminalIP terminal = _Terminales.FirstOrDefault(x => x.Identificador == idTerminal);
                            if (terminal != null)
                            {
                                terminal.MarcarPendienteEstadoGestionarParametrosRed();
                            }
                        }

                        break;

                    case EventoConfiguracionIP.TipoAccion.GestionarVersionFirmware:
                        foreach (int idTerminal in eventoConfiguracionIp.IdTerminales)
                        {
                            TerminalIP terminal = _Terminales.FirstOrDefault(x => x.Identificador == idTerminal);
                            if (terminal != null)
                            {
                                terminal.MarcarPendienteEstadoGestionarVersionFirmware();
                            }
                        }

                        break;

                    case EventoConfiguracionIP.TipoAccion.GestionarConfiguracion:
                        foreach (int idTerminal in eventoConfiguracionIp.IdTerminales)
                        {
                            TerminalIP terminal = _Terminales.FirstOrDefault(x => x.Identificador == idTerminal);
                            if (terminal != null)
                            {
                                terminal.MarcarPendienteEstadoGestionarConfiguracion();
                            }
                        }

                        break;
                    case EventoConfiguracionIP.TipoAccion.GestionarFuncionesTrabajadores:
                        foreach (int idTerminal in eventoConfiguracionIp.IdTerminales)
                        {
                            TerminalIP terminal = _Terminales.FirstOrDefault(x => x.Identificador == idTerminal);
                            if (terminal != null)
                            {
                                terminal.MarcarPendienteEstadoActualizarFuncionesTrabajadores();
                            }
                        }

                        break;


                    case EventoConfiguracionIP.TipoAccion.GestionarUCRs:
                        foreach (int idTerminal in eventoConfiguracionIp.IdTerminales)
                        {
                            TerminalIP terminal = _Terminales.FirstOrDefault(x => x.Identificador == idTerminal);
                            if (terminal != null)
                            {
                                terminal.MarcarPendienteEstadoGestionarUCR();
                            }
                        }

                        break;

                    case EventoConfiguracionIP.TipoAccion.GestionarClientes:
                        foreach (int idTerminal in eventoConfiguracionIp.IdTerminales)
                        {
                            TerminalIP terminal = _Terminales.FirstOrDefault(x => x.Identificador == idTerminal);
                            if (terminal != null)
                            {
                                terminal.MarcarPendienteEstadoGestionarClientes();
                            }
                        }

                        break;

                    case EventoConfiguracionIP.TipoAccion.GestionarAgenda:
                        foreach (int idTerminal in eventoConfiguracionIp.IdTerminales)
                        {
                            TerminalIP terminal = _Terminales.FirstOrDefault(x => x.Identificador == idTerminal);
                            if (terminal != null)
                            {
                                terminal.MarcarPendienteEstadoGestionarAgenda();
                            }
                        }

                        break;
                    case EventoConfiguracionIP.TipoAccion.GestionarImagenes:
                        foreach (int idTerminal in eventoConfiguracionIp.IdTerminales)
                        {
                            TerminalIP terminal = _Terminales.FirstOrDefault(x => x.Identificador == idTerminal);
                            if (terminal != null)
                            {
                                terminal.MarcarPendienteEstadoGestionarImagenes();
                            }
                        }

                        break;
                    case EventoConfiguracionIP.TipoAccion.GestionarMotivosCodificacion:
                        foreach (int idTerminal in eventoConfiguracionIp.IdTerminales)
                        {
                            TerminalIP terminal = _Terminales.FirstOrDefault(x => x.Identificador == idTerminal);
                            if (terminal != null)
                            {
                                terminal.MarcarPendienteEstadoGestionarMotivosCodificacion();
                            }
                        }

                        break;

                    case EventoConfiguracionIP.TipoAccion.NuevaVersionFirmware:
                        // Clears the whole firmware cache; each device's image is reloaded from
                        // the database on its next lookup.
                        _VersionesFirmware.Clear();
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 2524401674, "Se recarga la información sobre el firmware almacenada en la base de datos");
                        break;

                    case EventoConfiguracionIP.TipoAccion.Reiniciar:
                        foreach (int idTerminal in eventoConfiguracionIp.IdTerminales)
                        {
                            TerminalIP terminal = _Terminales.FirstOrDefault(x => x.Identificador == idTerminal);
                            if (terminal != null)
                            {
                                terminal.PasarReiniciar();
                            }
                        }
                        break;

                    case EventoConfiguracionIP.TipoAccion.RealizarReconfiguracionForzada:
                        foreach (int idTerminal in eventoConfiguracionIp.IdTerminales)
                        {
                            TerminalIP terminal = _Terminales.FirstOrDefault(x => x.Identificador == idTerminal);
                            if (terminal != null)
                            {
                                terminal.PasarReconfigurar();
                            }
                        }
                        break;

                    case EventoConfiguracionIP.TipoAccion.ActivarSeguimientoTerminalFichero:
                        // Tracing actions only affect the window and are dropped when none is
                        // open.
                        if (Ventana is FServicioConfiguracionIP)
                        {
                            (Ventana as FServicioConfiguracionIP).Invoke(new Action(() =>
                            {
                                (Ventana as FServicioConfiguracionIP).ActivarSeguimientoTerminalFichero(eventoConfiguracionIp.IdTerminales, eventoConfiguracionIp.Tiempo);
                            }
                                                                                   )
                                                                        );
                        }
                        break;

                    case EventoConfiguracionIP.TipoAccion.ActivarSeguimientoFichero:
                        if (Ventana is FServicioConfiguracionIP)
                        {
                            (Ventana as FServicioConfiguracionIP).Invoke(new Action(() =>
                            {
                                (Ventana as FServicioConfiguracionIP).ActivarSeguimientoFichero(eventoConfiguracionIp.Tiempo);
                            }
                                                                                   )
                                                                        );
                        }
                        break;
                }
            }
            else if (evento is Eventos.PGEvento_NuevoFirmware)
            {
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 3548457591, "Llega un evento NuevoFirmware");
                Eventos.PGEvento_NuevoFirmware eventoNuevoFirmware = evento as Eventos.PGEvento_NuevoFirmware;

                // Reloads only the given device's image. When the database has none,
                // CargarFirmware returns null and any older cached image stays, yet the message
                // below is still shown.
                CargarFirmware(eventoNuevoFirmware.IDTipoDispositivo);

                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 3853144713, "Se ha cargado una nueva versión del FW en la base de datos");
            }
            else if (evento is PAComun.ServicioTelefonia.ActualizarFirmware)
            {
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 3548457592, "Llega un evento ActualizarFirmware");
                // An ID missing from memory triggers a full refresh before the second lookup, so a
                // terminal installed since the last refresh can still be updated. Several unknown
                // IDs cause several refreshes.
                foreach (int idTerminal in (evento as PAComun.ServicioTelefonia.ActualizarFirmware).IDTerminales)
                {
                    TerminalIP terminal = _Terminales.FirstOrDefault(x => x.Identificador == idTerminal);

                    if (terminal == null)
                    {
                        ActualizarTerminalesMemoria();
                    }

                    terminal = _Terminales.FirstOrDefault(x => x.Identificador == idTerminal);
                    if (terminal != null)
                    {
                        terminal.MarcarPendienteEstadoGestionarVersionFirmware();
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 2572235027, string.Format("Se va a comprobar la versión del firmware del terminal {0}", terminal.Nombre));
                    }
                }
            }
            else if (evento is TeleprogramarParametros)
            {
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 3548457593, "Llega un evento TeleprogramarParametros");
                TeleprogramarParametros eventoTelepar = (evento as TeleprogramarParametros);

                // Passed with no parent, so only the terminal resource itself, or its own parent,
                // is considered.
                ComprobarEstadoConfiguracion(eventoTelepar.IDTerminal, null);
            }
            else if (evento is PAEvento_RecursoAsignado)
            {
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 3548457594, "Llega un evento RecursoAsignado");
                PAEvento_RecursoAsignado eventoRecAsig = (PAEvento_RecursoAsignado)evento;

                if (eventoRecAsig.IDTipoRecurso == (int)Recurso.TarjetaPersona)
                {
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 3422566178, "Llega una notificación de un cambio en la asignacion de las tarjetas desde gestión");

                    if (MiConfiguracion.CualquierTarjetaAtiendeAlarmas)
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 3422566179, "Por configuración del servicio la notificación no tiene efecto. En cada comprobacion se eliminan las tarjeta de los terminales");
                    }
                    else if (MiConfiguracion.ActualizarTarjetasSiCambios)
                    {
                        ComprobarFuncionesTrabajadoresTerminales();
                    }
                    else
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 3422566178, "Por configuración, los cambios introducidos desde gestión en la asignacion de tarjetas no se programan en los terminales de forma automática.");
                    }
                }
                else if (eventoRecAsig.IDTipoRecurso == (int)Recurso.UCR)
                {
                    // Reprogramming happens only when the UCR's holder changed. 7 to null means
                    // unassigned, null to 7 assigned, 7 to 9 reassigned; 7 to 7 or null to null
                    // means no change.
                    int? idPersonaActual = eventoRecAsig.IDPersonaActual;
                    int? idPersonaAnterior = eventoRecAsig.IDPersonaAnterior;

                    bool hayCambios = false;
                    if (idPersonaAnterior != null && idPersonaActual == null || idPersonaAnterior == null && idPersonaActual != null)
                    {
                        hayCambios = true;
                        if (idPersonaActual == null)
                        {
                            InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 3548457597, "Una UCR se ha desasignado");
                        }
                        else
                        {
                            InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 3489737341, "Una UCR se ha asignado");
                        }
                    }
                    else if (idPersonaActual != null && idPersonaAnterior != null)
                    {
                        hayCambios = (idPersonaActual.Value != idPersonaAnterior.Value);

                        if (hayCambios)
                        {
                            InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 3489737341, "Hay un cambio de asignacion de UCR");
                        }
                    }

                    if (hayCambios)
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 3489737341, "Se va a actualizar la programación de las UCRs");
                        // Runs regardless of ActualizarUCRSiCambios, then restarts the periodic
                        // countdown.
                        ComprobarProgramacionUCRs();
                        ActualizarFechaComprobacionUCRProgramadas();
                    }
                    else
                    {
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 3489737341, "No hay cambios en la asignación");
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 3489737341, "No se va a actualizar la programción de las UCRs");
                    }


                }
            }
            else if (evento is PGEvento_CambioPlaza)
            {
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 3548457595, "Llega un evento CambioPlaza");
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 2684563988, "Llega una notificación de un cambio en la asignacion de plazas que puede afectar a la programacion de las UCRs.");

                // A change of plaza can move UCRs between zones, so positions are recomputed when
                // the setting allows.
                if (MiConfiguracion.ActualizarUCRSiCambios)
                {
                    ComprobarProgramacionUCRs();
                    ActualizarFechaComprobacionUCRProgramadas();
                }
                else
                {
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 2684563988, "Por configuracion , si se introducen cambios desde gestión no se actualizan la programacion de las UCRs de forma automática.");
                }

                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 2739089954, "Llega una notificación de un cambio en la asignacion de plazas que puede afectar a la programacion de clientes en los terminales.");

                if (MiConfiguracion.ActualizarClientesSiCambios)
                {
                    // Each terminal reloads its client list and is flagged only when
                    // ActualizarClientesMemoria reports a change. The agenda is flagged for every
                    // terminal when that setting is on, whether or not its clients changed, but
                    // only inside this clients branch.
                    foreach (TerminalIP terminal in _Terminales)
                    {
                        // Aunque a priori haya cambios en la plaza no se sabe si tienen efecto en los clientes
                        if (terminal.ActualizarClientesMemoria())
                        {
                            terminal.MarcarPendienteEstadoGestionarClientes();
                            terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 2734686226, "Hay que configurar los clientes por cambio de plaza");
                        }

                        if (MiConfiguracion.ActualizarAgendasSiCambios)
                        {
                            terminal.MarcarPendienteEstadoGestionarAgenda();
                            terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 8616058, "Tambien se va a actualizar la información de la agenda");
                        }
                    }
                }
                else
                {
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 2739089954, "Por configuracion , si se introducen cambios desde gestión no se actualizan los clientes ni las agendas programadas en los terminales.");
                }

            }
            else if (evento is ConsultarEstadoTeleprogramacion)
            {
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 3548457596, "Llega un evento ConsultarEstadoTeleprogramacion");
                // Resends every terminal's state to listeners and the window.
                foreach (TerminalIP terminal in _Terminales)
                {
                    InterfazSetTerminal(terminal);
                }
            }
            // ES ANTERIOR ALA GESTION UNIFICADA PIN-TARJETAS
            else if (evento is PGEvento_PinModificado)
            {
                // Unlike the card events, CualquierTarjetaAtiendeAlarmas is not checked here; only
                // ActualizarTarjetasSiCambios decides.
                if (MiConfiguracion.ActualizarTarjetasSiCambios)
                {
                    ComprobarFuncionesTrabajadoresTerminales();
                }
                else
                {
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 2853144354, "Por configuracion del servicio, si se introducen cambios en los pines de los trabajadores desde gestión, no se actualizan en los terminales de forma automática.");
                }
            }
            else if (evento is PAEvento_TrabajadoresModificados)
            {
                if (MiConfiguracion.ActualizarTarjetasSiCambios)
                {
                    ComprobarFuncionesTrabajadoresTerminales();
                }
                else
                {
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 16666982, "Por configuracion del servicio, si se introducen cambios en la informacion de los trabajadores desde gestión, no se actualizan en los terminales de forma automática.");
                }
            }
            else if (evento is PAEvento_AgendaModificada)
            {
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 14108268, "Se ha modificado la información sobre la agenda");
                // A client-agenda change flags only the terminals whose zone holds an affected
                // client; any other agenda change flags every terminal. A null list of client IDs
                // becomes empty, so no terminal is flagged for it.
                if (MiConfiguracion.ActualizarAgendasSiCambios)
                {
                    PAEvento_AgendaModificada eventoAgenda = evento as PAEvento_AgendaModificada;
                    List<int> idClientesAfectados = eventoAgenda.IDElementosModificados;
                    List<int> idClientesEnZona = new List<int>();

                    if (eventoAgenda.Tipo == PAEvento_AgendaModificada.TipoAgendaModificada.Cliente)
                    {
                        idClientesAfectados = eventoAgenda.IDElementosModificados ?? new List<int>();
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 2634871, "Se ha modificado la parte de las agendas relacionadas con el cliente");
                    }
                    else
                    {
                        idClientesAfectados = null;
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 158864933, "Se ha modificado la parte de las agendas relaciondas con el centro. Se configuran las agendas de todos los terminales");
                    }

                    using (BDDataContext contexto = new BDDataContext())
                    {
                        foreach (TerminalIP terminal in _Terminales)
                        {
                            if (idClientesAfectados != null)
                            {
                                // The query is built once per terminal and runs again for each
                                // client ID tested. With affected IDs 4 and 9 and client 9 in the
                                // zone, the terminal is flagged once, and the break stops testing
                                // further IDs.
                                IQueryable<PLA_LeerClientesEnZonaResult> consultaClientes = contexto.PLA_LeerClientesEnZona(terminal.IdZona);
                                foreach (int idCliente in idClientesAfectados)
                                {
                                    if (consultaClientes.FirstOrDefault(x => x.IDCliente == idCliente) != null)
                                    {
                                        terminal.MarcarPendienteEstadoGestionarAgenda();
                                        terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 8616058, "Se va a actualizar la informacion de la agenda");
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // A null list here means a centre-wide agenda change, so every
                                // terminal is flagged.
                                terminal.MarcarPendienteEstadoGestionarAgenda();
                            }
                        }
                    }
                }
                else
                {
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 225732302, "Por configuración del servicio, no se van a progarmar los cambios en las agendas de los terminales");
                }
            }
            else if (evento is PAEvento_CambioInformacionCliente)
            {
                // Each terminal reloads its client list and is flagged only when that reload
                // reports a change; with the setting off, nothing is reloaded.
                if (MiConfiguracion.ActualizarClientesSiCambios)
                {
                    foreach (TerminalIP terminal in _Terminales)
                    {
                        // Aunque a priori haya cambios en la plaza no se sabe si tienen efecto en los clientes
                        if (terminal.ActualizarClientesMemoria())
                        {
                            terminal.MarcarPendienteEstadoGestionarClientes();
                            terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 2734686226, "Hay que configurar los clientes por cambio de plaza");
                        }
                    }
                }
                else
                {
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 2739089954, "Por configuracion , si se introducen cambios desde gestión no se actualizan los clientes programadas en los terminales.");
                }
            }
        }

        /// <summary>
        /// Procesa la MAC quitando los espacios, convirtiéndola a mayúsculas y quitando los puntos o guiones
        /// </summary>
        /// <param name="direccionMAC">La dirección mac a procesar</param>
        /// <returns>La dirección mac procesada</returns>
        private static string ProcesarMAC(string direccionMAC)
        {
            // Null and empty inputs are returned unchanged.
            if (string.IsNullOrEmpty(direccionMAC))
            {
                return direccionMAC;
            }

            // Whitespace-only input becomes "" after Trim and is returned at the next check.
            direccionMAC = direccionMAC.Trim();

            if (string.IsNullOrEmpty(direccionMAC))
            {
                return direccionMAC;
            }

            // Upper-cases and strips dots and colons: " ff:ff:ff:ff:ff:ff " becomes
            // "FFFFFFFFFFFF". Every stored terminal MAC and every MAC read from a frame goes
            // through this, so both sides compare in the same form.
            return direccionMAC.ToUpper().Replace(".", "").Replace(":", "");
        }

        #region Métodos de comunicación

        /// <summary>
        /// Reads the datagrams queued on the socket during one tick. Poll waits at most 10
        /// microseconds, so an idle tick costs almost nothing. Frames must be exactly 108 bytes;
        /// the sender's MAC, in bytes 2 to 13, selects the terminal. A frame of any other length
        /// ends the pass and is reported, and the pass also ends after one second or when fewer
        /// than 108 bytes are waiting.
        /// </summary>
        private void UDPRecibir()
        {
            try
            {
                if (_SocketUDP == null)
                {
                    return;
                }

                if (_SocketUDP.Poll(10, SelectMode.SelectRead))
                {
                    EndPoint IrAlEmisor = new IPEndPoint(IPAddress.Any, 0);
                    // A single 512-byte buffer is reused for every datagram, and terminals receive
                    // this same array, so they must not keep it after UDPMensajeRecibido returns.
                    byte[] buffer = new byte[512]; ;
                    int recibidos;

                    DateTime comienzo = DateTime.UtcNow;
                    int numeroRecibidos = 0;

                    while (true)
                    {
                        TimeSpan tiempo = DateTime.UtcNow - comienzo;
                        // Caps one pass at one second, so a burst of frames cannot hold up the
                        // rest of OnMetodoPeriodico; frames left over are read on the next tick.
                        if (tiempo.TotalMilliseconds > 1000 || _SocketUDP.Available < 108)
                        {
                            return;
                        }

                        // The sender's endpoint is filled in but not used; routing relies only on
                        // the MAC inside the frame.
                        recibidos = _SocketUDP.ReceiveFrom(buffer, ref IrAlEmisor);
                        numeroRecibidos++;
                        // A datagram of any other size ends the loop; a 64-byte one, for example,
                        // is reported below as "64 bytes".
                        if (recibidos != 108)
                        {
                            break;
                        }

                        InterfazMensajeUDP(FServicioConfiguracionIP.TipoMensaje.Informacion, 2721871564, false, "Recibido", buffer);

                        bool encontrado = false;

                        // The 12 ASCII characters after the two-byte command code carry the
                        // terminal's MAC; they are normalized exactly like the stored MACs before
                        // comparing.
                        string direccionMAC = Encoding.ASCII.GetString(buffer, 2, 12);
                        direccionMAC = ProcesarMAC(direccionMAC);

                        // The first terminal with that MAC gets the frame; frames from unknown
                        // MACs are only reported.
                        foreach (TerminalIP terminal in _Terminales)
                        {
                            if (direccionMAC == terminal.DireccionMAC)
                            {
                                encontrado = true;
                                terminal.UDPMensajeRecibido(buffer);
                                break;
                            }
                        }

                        if (!encontrado)
                        {
                            InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 36983413, string.Format("Un mensaje recibido desde la MAC {0} no se procesa porque no se encuentra un terminal cargado en memoria con esa MAC", direccionMAC));
                        }
                    }

                    // A zero-length datagram also ends the loop but is not reported.
                    if (recibidos != 0)
                    {
                        InterfazMensajeUDP(FServicioConfiguracionIP.TipoMensaje.Error, 3138543738, true, String.Format("Se recibe un mensaje de {0} bytes cuando se esperan de 108 bytes", recibidos), buffer);
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 3138543738, "ERROR: " + String.Format("Se recibe un mensaje de {0} bytes cuando se esperan de 108 bytes", recibidos));
                    }
                }
            }
            catch (Exception e)
            {
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2964132883, "Excepción en UDPRecibir");
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2964132883, e.Message);
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2964132883, e.StackTrace);
            }
        }

        /// <summary>
        /// Binds the service's UDP socket on the configured local port, using the IP forced in the
        /// telephony service's configuration when one is set, or every local address otherwise. Any
        /// failure is only reported, and OnIniciar carries on.
        /// </summary>
        private void UDPIniciarComunicacion()
        {
            try
            {
                // Mantenemos la direccion IP del servicio de telefonia para usar la misma
                using (BDDataContext conexionDatos = new BDDataContext())
                {
                    // Reads the telephony service's stored configuration so both services use the
                    // same local IP.
                    ConfiguracionServicioTelefonia configuracion = (ConfiguracionServicioTelefonia)ExtensionBD.LeerConfiguracion(conexionDatos.PGT_Servicios.FirstOrDefault(x => x.ID == (int)Servicios.ServicioTelefonia));

                    _SocketUDP = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP);

                    if (string.IsNullOrEmpty(configuracion.IPForzada))
                        _SocketUDP.Bind(new IPEndPoint(IPAddress.Any, MiConfiguracion.PuertoUDP));
                    else
                        _SocketUDP.Bind(new IPEndPoint(IPAddress.Parse(configuracion.IPForzada), MiConfiguracion.PuertoUDP));

                    // Broadcast must be enabled, because UDPEnviar sends every frame to a
                    // broadcast address.
                    _SocketUDP.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, true);

                    string interfaz = _SocketUDP.LocalEndPoint.ToString();
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 105211494, string.Format("Se inicia la comunicación UDP por {0}", interfaz));
                    InterfazMensajeUDP(FServicioConfiguracionIP.TipoMensaje.Atencion, 105211494, true, string.Format("SE INICIA LA COMUNICACION UDP POR EL PUERTO {0}", MiConfiguracion.PuertoUDP), null);
                }
            }
            catch (Exception e)
            {
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2078291271, string.Format("Error iniciando la comunicación UDP por el puerto {0}", MiConfiguracion.PuertoUDP));
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2078291271, e.Message);
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2078291271, e.StackTrace);
            }
        }

        /// <summary>
        /// Closes the socket if one was created; errors are reported and shutdown continues.
        /// </summary>
        private void UDPFinalizarComunicacion()
        {
            try
            {
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 104101649, String.Format("Finaliza la comunicación UDP por el puerto {0}", MiConfiguracion.PuertoUDP));

                if (_SocketUDP != null)
                {
                    _SocketUDP.Close();
                }
                
                InterfazMensajeUDP(FServicioConfiguracionIP.TipoMensaje.Atencion, 104101649, true, string.Format("FINALIZA LA COMUNICACION UDP POR EL PUERTO {0}", MiConfiguracion.PuertoUDP), null);
            }
            catch (Exception e)
            {
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 3047815373, String.Format("Error finalizando la comunicación UDP por el puerto {0}", MiConfiguracion.PuertoUDP));
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 3047815373, e.Message);
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 3047815373, e.StackTrace);
            }
        }

        /// <summary>
        /// The broadcast address is parsed from configuration on every send. An invalid value
        /// throws FormatException, and a null socket throws too; each public sender catches the
        /// exception and returns false.
        /// </summary>
        private void UDPEnviar(byte[] buffer)
        {
            // Every request goes to DireccionBroadcast (the limited broadcast address by default) on the fixed remote port 10378.
            // Each terminal picks out its own frames by the MAC in bytes 2 to 13. The local port
            // comes from PuertoUDP and is a separate value.
            _SocketUDP.SendTo(buffer, new IPEndPoint(IPAddress.Parse(MiConfiguracion.DireccionBroadcast), _PuertoRemotoUDP));
        }

        /// <summary>
        /// Removes dots and colons only. Unlike ProcesarMAC it neither trims nor changes case, and
        /// it turns null into "". "FF.FF.FF.FF.FF.FF" becomes "FFFFFFFFFFFF".
        /// </summary>
        private static string NormalizarDireccionMAC(string direccionMAC)
        {
            if (string.IsNullOrEmpty(direccionMAC))
            {
                return "";
            }

            direccionMAC = direccionMAC.Replace(".", "");
            direccionMAC = direccionMAC.Replace(":", "");

            return direccionMAC;
        }

        /// <summary>
        /// Sends a network-parameter request. The frame is 108 zero bytes, with the ASCII code "03"
        /// in bytes 0 and 1 and the MAC text from byte 2. With no MAC, the broadcast MAC is used,
        /// so any terminal can answer. The result is true when the send succeeded; a failure is
        /// reported against the terminal with that MAC when one is in memory.
        /// </summary>
        public bool UDPSolicitarParametrosRed(int identificador, string direccionMAC)
        {
            if (string.IsNullOrEmpty(direccionMAC))
            {
                direccionMAC = "FF.FF.FF.FF.FF.FF";	// Le mandamos el mensaje broadcast para que responda el que sea
            }

            byte[] envio = new byte[108];
            envio[0] = (byte)'0';
            envio[1] = (byte)'3';

            direccionMAC = NormalizarDireccionMAC(direccionMAC);

            byte[] dir_mac = Encoding.ASCII.GetBytes(direccionMAC);

            // A 12-character normalized MAC fills bytes 2 to 13, the same place UDPRecibir reads
            // it from.
            Array.Copy(dir_mac, 0, envio, 2, dir_mac.Length);

            try
            {
                UDPEnviar(envio);
                InterfazMensajeUDP(FServicioConfiguracionIP.TipoMensaje.Informacion, 1193329, identificador, direccionMAC, true, "Solicitando parámetros de red", envio);
                return true;
            }
            catch (Exception e)
            {
                // Looks up by the normalized MAC; it matches a stored MAC only when the input was
                // already upper-case, since stored MACs are upper-cased by ProcesarMAC.
                TerminalIP terminal = _Terminales.FirstOrDefault(x => x.DireccionMAC == direccionMAC);

                if (terminal == null)
                {
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 3095936908, string.Format("Excepción solicitando parametros de red al terminal {0} por el puerto {1}", direccionMAC, MiConfiguracion.PuertoUDP));
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 3095936908, e.Message);
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 3095936908, e.StackTrace);
                }
                else
                {
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 394805077, terminal.Identificador, terminal.DireccionMAC, string.Format("Excepción solicitando parametros de red al terminal {0} por el puerto {1}", direccionMAC, MiConfiguracion.PuertoUDP));
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 394805077, terminal.Identificador, terminal.DireccionMAC, e.Message);
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 394805077, terminal.Identificador, terminal.DireccionMAC, e.StackTrace);
                }

                return false;
            }
        }

        /// <summary>
        /// Sends new network parameters, with code "01". With a 12-character MAC in bytes 2 to 13,
        /// the IP sits in 14 to 29, the mask in 30 to 45 and the gateway in 46 to 61, the rest
        /// staying zero. Each address is padded with spaces to 16 characters; a 12-character
        /// address gets 4 spaces. The offsets move with the MAC's actual length.
        /// </summary>
        public bool UDPEnviarParametrosRed(int idTerminal, string direccionMAC, string direccionIP, string mascaraRed, string gateway)
        {
            byte[] envio = new byte[108];

            envio[0] = (byte)'0';
            envio[1] = (byte)'1';
            direccionMAC = NormalizarDireccionMAC(direccionMAC);

            // 16 es el máximo tamaño posible de una direccion ip [000.000.000.000\0]
            direccionIP = direccionIP.PadRight(16, ' ');
            mascaraRed = mascaraRed.PadRight(16, ' ');
            gateway = gateway.PadRight(16, ' ');

            byte[] dir_mac = Encoding.ASCII.GetBytes(direccionMAC);
            byte[] dir_ip = Encoding.ASCII.GetBytes(direccionIP);
            byte[] mascara = Encoding.ASCII.GetBytes(mascaraRed);
            byte[] dir_gateway = Encoding.ASCII.GetBytes(gateway);

            // Fields are packed back to back starting after the two-byte code, so each field
            // begins where the previous one ended.
            int offset = 2;

            Array.Copy(dir_mac, 0, envio, offset, dir_mac.Length);
            offset += dir_mac.Length;

            Array.Copy(dir_ip, 0, envio, offset, dir_ip.Length);
            offset += dir_ip.Length;

            Array.Copy(mascara, 0, envio, offset, mascara.Length);
            offset += mascara.Length;

            Array.Copy(dir_gateway, 0, envio, offset, dir_gateway.Length);

            try
            {
                UDPEnviar(envio);
                InterfazMensajeUDP(FServicioConfiguracionIP.TipoMensaje.Informacion, 573054805, idTerminal, direccionMAC, true, "Enviados parámetros de red", envio);
                return true;
            }
            catch (Exception e)
            {
                // A send failure is reported against the terminal with this MAC when one is in
                // memory, otherwise as a service-wide message.
                TerminalIP terminal = _Terminales.FirstOrDefault(x => x.DireccionMAC == direccionMAC);

                if (terminal == null)
                {
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 572802116, string.Format("Excepción enviando parametros de red al terminal {0} por el {1}", direccionMAC, MiConfiguracion.PuertoUDP));
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 573054805, e.Message);
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 573054805, e.StackTrace);
                }
                else
                {
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 909815589, terminal.Identificador, terminal.DireccionMAC, string.Format("Excepción enviando parametros de red al terminal {0} por el {1}", direccionMAC, MiConfiguracion.PuertoUDP));
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 909815589, terminal.Identificador, terminal.DireccionMAC, e.Message);
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 909815589, terminal.Identificador, terminal.DireccionMAC, e.StackTrace);
                }

                return false;
            }
        }

        /// <summary>
        /// Sends a reset command, code "00", followed by the normalized MAC; true when the send
        /// succeeds, false after the failure is reported.
        /// </summary>
        public bool UDPEnviarReset(int idTerminal, string direccionMAC)
        {
            byte[] envio = new byte[108];
            envio[0] = (byte)'0';
            envio[1] = (byte)'0';

            direccionMAC = NormalizarDireccionMAC(direccionMAC);

            byte[] dir_mac = Encoding.ASCII.GetBytes(direccionMAC);

            int offset = 2;

            Array.Copy(dir_mac, 0, envio, offset, dir_mac.Length);
            offset += dir_mac.Length;

            try
            {
                UDPEnviar(envio);
                InterfazMensajeUDP(FServicioConfiguracionIP.TipoMensaje.Informacion, 572735483, idTerminal, direccionMAC, true, "Enviado RESET", envio);
                return true;
            }
            catch (Exception e)
            {
                TerminalIP terminal = _Terminales.FirstOrDefault(x => x.DireccionMAC == direccionMAC);

                if (terminal == null)
                {
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 289058811, string.Format("Excepción enviando RESET al terminal {0} por el puerto {1}", direccionMAC, MiConfiguracion.PuertoUDP));
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 289058811, e.Message);
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 289058811, e.StackTrace);
                }
                else
                {
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2329587637, terminal.Identificador, terminal.DireccionMAC, string.Format("Excepción enviando RESET al terminal {0} por el puerto {1}", direccionMAC, MiConfiguracion.PuertoUDP));
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2329587637, terminal.Identificador, terminal.DireccionMAC, e.Message);
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2329587637, terminal.Identificador, terminal.DireccionMAC, e.StackTrace);
                }

                return false;
            }
        }

        /// <summary>
        /// Asks the terminal for its firmware version, code "06" plus the normalized MAC; the reply
        /// comes back through UDPRecibir.
        /// </summary>
        public bool UDPSolicitarVersion(int idTerminal, string direccionMAC)
        {
            byte[] envio = new byte[108];
            envio[0] = (byte)'0';
            envio[1] = (byte)'6';

            direccionMAC = NormalizarDireccionMAC(direccionMAC);

            byte[] dir_mac = Encoding.ASCII.GetBytes(direccionMAC);

            int offset = 2;

            Array.Copy(dir_mac, 0, envio, offset, dir_mac.Length);
            offset += dir_mac.Length;

            try
            {
                UDPEnviar(envio);
                InterfazMensajeUDP(FServicioConfiguracionIP.TipoMensaje.Informacion, 37163626, idTerminal, direccionMAC, true, "Solicitando la version del firmware", envio);
                return true;
            }
            catch (Exception e)
            {
                TerminalIP terminal = _Terminales.FirstOrDefault(x => x.DireccionMAC == direccionMAC);

                if (terminal == null)
                {
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 594831174, string.Format("Excepción solicitando versión del firmware al terminal {0} por el puerto {1}", direccionMAC, MiConfiguracion.PuertoUDP));
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 594831174, e.Message);
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 594831174, e.StackTrace);
                }
                else
                {
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2742314817, terminal.Identificador, terminal.DireccionMAC, string.Format("Excepción solicitando versión del firmware al terminal {0} por el puerto {1}", direccionMAC, MiConfiguracion.PuertoUDP));
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2742314817, terminal.Identificador, terminal.DireccionMAC, e.Message);
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2742314817, terminal.Identificador, terminal.DireccionMAC, e.StackTrace);
                }

                return false;
            }
        }

        /// <summary>
        /// Asks the terminal for its time with code "04". The MAC is copied exactly as given,
        /// without NormalizarDireccionMAC, so callers must pass the 12-character form that
        /// TerminalIP.DireccionMAC already holds.
        /// </summary>
        public bool UDPSolicitarHora(int idTerminal, string direccionMAC)
        {
            byte[] envio = new byte[108];
            envio[0] = (byte)'0';
            envio[1] = (byte)'4';

            byte[] dir_mac = Encoding.ASCII.GetBytes(direccionMAC);
            int offset = 2;

            Array.Copy(dir_mac, 0, envio, offset, dir_mac.Length);
            offset += dir_mac.Length;

            try
            {
                UDPEnviar(envio);
                InterfazMensajeUDP(FServicioConfiguracionIP.TipoMensaje.Informacion, 143173569, idTerminal, direccionMAC, true, "Solicitando la hora", envio);
                return true;
            }
            catch (Exception e)
            {
                TerminalIP terminal = _Terminales.FirstOrDefault(x => x.DireccionMAC == direccionMAC);

                if (terminal == null)
                {
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2736858945, string.Format("Excepción solicitando la hora al terminal {0} por el puerto {1}", direccionMAC, MiConfiguracion.PuertoUDP));
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2736858945, e.Message);
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2736858945, e.StackTrace);
                }
                else
                {
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 3424724801, terminal.Identificador, terminal.DireccionMAC, string.Format("Excepción solicitando la hora al terminal {0} por el puerto {1}", direccionMAC, MiConfiguracion.PuertoUDP));
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 3424724801, terminal.Identificador, terminal.DireccionMAC, e.Message);
                    InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 3424724801, terminal.Identificador, terminal.DireccionMAC, e.StackTrace);
                }

                return false;
            }
        }


        #endregion

        #region Métodos auxiliares

        /// <summary>
        /// Wrapper that lets callers post a service-wide window message through this service.
        /// </summary>
        public void MensajeTexto(FServicioConfiguracionIP.TipoMensaje tipo, uint idMensaje, string texto)
        {
            InterfazMensajeTexto(tipo, idMensaje, texto);
        }
        /// <summary>
        /// Same as above, with the message attached to a terminal ID and MAC.
        /// </summary>
        public void MensajeTexto(FServicioConfiguracionIP.TipoMensaje tipo, uint idMensaje, int idTerminal, string direccionMAC, string mensaje)
        {
            InterfazMensajeTexto(tipo, idMensaje, idTerminal, direccionMAC, mensaje);
        }

        /// <summary>
        /// Sends the event through the host server with this service as the sender.
        /// </summary>
        public void EnviarEvento(PGEvento evento)
        {
            Servidor.EnviarEvento(this, evento);
        }
        #endregion

        #region Método del Interfaz

        /// <summary>
        /// Reads the version from a firmware image: null for a null image or one that fails
        /// Utilidades.ValidarFirmwareFenbeniaIP, otherwise the text from
        /// Utilidades.VersionFirmwareFenbeniaIP.
        /// </summary>
        public string GetVersionFirmwareBD(byte[] _Firmware)
        {
            if (_Firmware == null)
            {
                return null;
            }

            if (!Utilidades.ValidarFirmwareFenbeniaIP(_Firmware))
            {
                return null;
            }

            return Utilidades.VersionFirmwareFenbeniaIP(_Firmware);
        }

        /// <summary>
        /// Inicia la actualziación del firmware de un terminal 
        /// </summary>
        /// <param name="direccionIP">La dirección IP del terminal a actualizar</param>
        /// <param name="referenciaIP">La referencia del terminal necesaria para seleccionar la versión del firmware</param>
        /// <returns>True si no se ha llegado al numero máximo de actualizaciones de firmware en curso. False si tenemos el número máximo.</returns>
        public bool IniciarActualizacionFirmware(string direccionIP, string referenciaIP)
        {
            // Refuses a new job when the jobs in the list reach
            // MaxNumeroPlacasActualizandoFirmware; a maximum of 0 means no limit. With a maximum
            // of 3 and 3 jobs listed the result is false. Finished jobs still count until the next
            // tick removes them. The job is listed before Run, and vFirmware comes from
            // GetFirmwareBD, which is null for an unknown reference or a missing image.
            int numeroActualizationesEnCurso = _ActualizacionesFW.Count();

            if (numeroActualizationesEnCurso >= MiConfiguracion.MaxNumeroPlacasActualizandoFirmware && MiConfiguracion.MaxNumeroPlacasActualizandoFirmware != 0)
            {
                return false;
            }

            ActualizarFirmware nuevaActualizacion = new ActualizarFirmware();

            _ActualizacionesFW.Add(nuevaActualizacion);

            nuevaActualizacion.DireccionIP = direccionIP;
            nuevaActualizacion.vFirmware = GetFirmwareBD(referenciaIP);

            nuevaActualizacion.Run();

            return true;
        }

        /// <summary>
        /// Display name from the resources, for callers holding only this service.
        /// </summary>
        public string GetNombreServicio()
        {
            return Nombre;
        }

        /// <summary>
        /// Obtiene la lista de tarjetas en memoria
        /// </summary>
        /// <returns>La lista de las tarjetas en memoria</returns>
        public List<InfoTarjeta> GetTarjetas()
        {
            // Rebuilds the worker functions first, returning null if that fails and _Tarjetas
            // otherwise.
            if (!ActualizarTarjetasMemoria())
            {
                return null;
            }

            return _Tarjetas;
        }

        /// <summary>
        /// Obtiene la lista con los datos de las funciones de los trabajadores que tienen PIN o tarjeta asignada (sin asignarla)
        /// </summary>
        /// <returns>Las funciones configuardas de los trabajadores</returns>
        internal List<FuncionTrabajadorConfigurada> GetFuncionesTrabajadores()
        {
            // Rebuilds from the database on every call. On success the caller gets the shared list
            // instance that the next rebuild clears and refills; on failure, null.
            if (!ActualizarFuncionesTrabajadoresEnMemoria())
            {
                return null;
            }

            return _FuncionesTrabajadores;
        }

        /// <summary>
        /// Returns the PIN cache without reloading it. It is null whenever no load has created it,
        /// or when the last load failed.
        /// </summary>
        public List<InfoPIN> GetPines()
        {
            return _Pines;
        }



        #endregion
    }
}
