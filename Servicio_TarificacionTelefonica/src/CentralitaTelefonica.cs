/*
 * Turns call records reported by a telephone switch into billing rows in the database. Subclasses
 * handle the connection, the communication loop and message parsing, and hand each finished call
 * to GuardarLlamadaEnBD. That method drops calls whose extension or other-party number is in the
 * ignore list, then sends incoming calls to GuardarLlamadaEntranteEnBD and outgoing or transferred
 * ones to GuardarLlamadaSalienteEnBD. Outgoing calls resolve the room, bed place and client from
 * the extension, pick a tariff version and add activity rows, while a transferred leg is added to
 * a recent call with the same destination. The ignore list is filled by the Configuracion setter,
 * which must run before any outgoing call is saved, and outcomes are reported through EventoLog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PAComun;
using PGNucleo;
using BD;
using PAComun.Clases.ServicioTarificacionTelefonica;
using PAComun.ServicioTelefonia;
using PGNucleo.Clases.Patrones;

namespace Servicio_TarificacionTelefonica
{
    /// <summary>
    /// Clase que implementa la centralita de telefonía a utilizar
    /// </summary>
    public abstract class CentralitaTelefonica : ICreadorFactory
    {
        #region Constructor
        /// <summary>
        /// Instances come only from subclasses; the ignore list and the bed-extension size get
        /// their starting values from their field initialisers, not from this constructor.
        /// </summary>
        protected CentralitaTelefonica()
        {
            
        }

        #endregion

        #region Tipos

        /// <summary>
        /// Chooses the saving path: Entrante goes to the incoming-call table, Saliente creates a
        /// new call row, and SalienteTransferida adds a leg to an existing call found by
        /// destination number.
        /// </summary>
        public enum TipoLlamada
        {
            Entrante = 0,
            Saliente = 1,
            SalienteTransferida = 2
        }

        #endregion

        #region Metodos y Eventos Abstractos

        /// <summary>
        /// Obtiene el tipo de centralita
        /// </summary>
        public abstract TipoCentralita GetTipoCentralita
        {
            get;
        }

        /// <summary>
        /// Conecta con la centralita
        /// </summary>
        public abstract void Conectar(int tiempo);

        /// <summary>
        /// Desconecta de la centralita
        /// </summary>
        public abstract void Desconectar();

        /// <summary>
        /// Bucle de comunicación con la central 
        /// </summary>
        public abstract void BucleComunicacion();

        public abstract int ProcesarMensaje(string mensaje);

        #endregion

        #region Eventos

        /// <summary>
        /// Handlers receive the text and the flag passed to EnviarEventoLog; the call-saving
        /// methods here always pass false for mostrarSiempre.
        /// </summary>
        public delegate void Delegate_EventoLog(string mensaje, bool mostrarSiempre);

        /// <summary>
        /// Raised only through EnviarEventoLog, which drops null or empty messages and does nothing
        /// when no handler is attached.
        /// </summary>
        public event Delegate_EventoLog EventoLog;

        #endregion

        #region Propiedades

        /// <summary>
        /// Read by CrearRegistroLlamada and GuardarLlamadaSalienteEnBD for the international prefix
        /// and the billing type, so it must be assigned through the property before an outgoing
        /// call is saved.
        /// </summary>
        private ConfiguracionServicioTarificacion _Configuracion;

        /// <summary>
        /// Configuración del servicio de tarificación
        /// </summary>
        public ConfiguracionServicioTarificacion Configuracion
        {
            get { return _Configuracion; }
            set
            {
                _Configuracion = value;
                // Appends without clearing, so assigning the configuration twice adds the same
                // extensions again; duplicates only repeat comparisons in GuardarLlamadaEnBD.
                _ListaExtensionesAIgnorar.AddRange(_Configuracion.LlamadasIPInternas);

                if (value != null)
                {
                    BDDataContext dcPGTelefonia = new BDDataContext();
                    // Reads the stored configuration of the telephony service row with ID 3 and
                    // adds every line extension it lists, so calls on those lines are skipped
                    // rather than billed.
                    ConfiguracionServicioTelefonia _ConfigTfno = (ConfiguracionServicioTelefonia)dcPGTelefonia.PGT_Servicios
                                                     .FirstOrDefault(x => x.ID == 3).LeerConfiguracion();

                    if (_ConfigTfno != null)
                        foreach (string ext in _ConfigTfno.Lineas.Select(x => x.Extension))
                            _ListaExtensionesAIgnorar.Add(new PAComun.Clases.ServicioTarificacionTelefonica.ConfiguracionServicioTarificacion.Extensiones(ext));
                }
            }
        }

        /// <summary>
        /// Checked by GuardarLlamadaEnBD against both the extension and the other party's number;
        /// any match makes that call be skipped with a true result.
        /// </summary>
        protected List<ConfiguracionServicioTarificacion.Extensiones> _ListaExtensionesAIgnorar = new List<ConfiguracionServicioTarificacion.Extensiones>();

        /// <summary>
        /// Starts at 3; subclasses can change it through the property below.
        /// </summary>
        private int _TamañoExtensionesHabitacion = 3;
        public int TamañoExtensionesHabitacion
        {
            get { return _TamañoExtensionesHabitacion; }
            set { _TamañoExtensionesHabitacion = value; }
        }

        /// <summary>
        /// Tiempo de espera en el bucle de comunicación
        /// </summary>
        public virtual int TiempoEsperaBucle
        {
            // The base class returns a fixed 100; subclasses override it to change the wait used
            // by their loop.
            get { return 100; }
        }

        /// <summary>
        /// The factory key is the value of GetTipoCentralita, so each subclass is keyed by its
        /// switch type.
        /// </summary>
        public object GetFactoryKey
        {
            get { return this.GetTipoCentralita; }
        }

        #endregion

        #region Private

        /// <summary>
        /// Normalises a number to the form stored in TelefonoDestino: a leading '+' becomes "00",
        /// then a leading international prefix is removed. Example with prefix "0034":
        /// "+34911222333" becomes "0034911222333" and then "911222333", while "0044..." keeps its
        /// prefix. Any exception returns the number as it stands at that point: "+1" becomes "001",
        /// Substring(0, 4) throws, and "001" is returned; an empty string throws at index 0 and
        /// comes back unchanged.
        /// </summary>
        private string PreProcesarTelefono(string telefono, string prefijoInternacional)
        {
            try
            {
                if (telefono[0] == '+')
                {
                    telefono = "00" + telefono.Substring(1);
                }
                if (telefono.Substring(0, prefijoInternacional.Length) == prefijoInternacional)
                {
                    return telefono.Substring(prefijoInternacional.Length);
                }
                return telefono;
            }
            catch { return telefono; }
        }

        /// <summary>
        /// Resolves an outgoing extension to room, bed place and client on the given date: line
        /// resource, then the terminal's zone (the room), then child zones holding bed places, then
        /// the place assignments active on that date. False means the extension is not treated as a
        /// room line (no line code, no zone, or an error in the first phase). True means it is a
        /// room, although idCliente and idPlaza may still be null, with error explaining why.
        /// </summary>
        private bool BuscarInfoPlazaPorExtension(string extension, 
                                                int? cama,
                                                DateTime fecha,
                                                out int? idCliente, 
                                                out int? idPlaza,
                                                out int? idHabitacion,
                                                out string error)
        {
            error = "";
            idPlaza = null;
            idCliente = null;
            idHabitacion = null;

            BDDataContext dc = new BDDataContext();
            SortedDictionary<int, PLA_Plaza> listaPlazas;

            try
            {
                // Only resources of type Linea whose code equals the extension text exactly are
                // considered.
                VREC_CodigoRecurso codTfno = dc.VREC_CodigoRecursos.FirstOrDefault(x => x.IDTipoRecurso == (int)REC_Recurso.TipoRecurso.Linea &&
                    x.Codigo == extension);

                // An unknown extension returns false with no error text, and the caller stores the
                // call as an administrative extension.
                if (codTfno == null) return false;

                int idTerm = codTfno.IDRecurso;

                PLA_Zona zonaTerminal = dc.REC_Recursos.FirstOrDefault(x => x.ID == idTerm).PLA_Zona;

                if (zonaTerminal == null)
                {
                    // Returns false, so the caller records the call as administrative; it does not
                    // copy this error text in that case.
                    error = Properties.Resources.Centralitas_LaExtensionEstaAsociadaAUnTerminalQueNoEstaIns_Etc + ":" + extension;
                    return false;
                }
                else idHabitacion = zonaTerminal.ID;

                //HABITACION
                IQueryable<PLA_LeerZonasHijasResult> lv = dc.PLA_LeerZonasHijas(zonaTerminal.ID);

                // Keyed by zone Posicion, so beds are held in position order, and that order is
                // what the bed number indexes later. Two beds with the same position leave only
                // the last one read.
                listaPlazas = new SortedDictionary<int, PLA_Plaza>();

                foreach (PLA_LeerZonasHijasResult zonaHija in lv)
                {
                    PLA_Zona z = dc.PLA_Zonas.FirstOrDefault(x => x.ID == zonaHija.IDZona);
                    // Only zones whose place is of the Cama type count; other places under the
                    // room are ignored.
                    if(z != null && z.PLA_Plaza != null && z.PLA_Plaza.IDTipoPlaza == (int) PLA_Plaza.TipoPlaza.Cama)
                        listaPlazas[z.Posicion] = z.PLA_Plaza;                    
                }                

                // A room with no beds still counts as a room call (true), with no client and the
                // error text set.
                if (listaPlazas.Count == 0)
                {
                    error = Properties.Resources.Centralitas_NoSeHaEncontradoNingunaPlazaAsociadaALaExtensi_Etc + extension;
                    return true;
                }
            }
            catch { return false; }

            try
            {
                // An assignment is active when it started on or before the call date and has no
                // end date or ends on or after it.
                List<PLA_AsignacionPlaza> listaAp = dc.PLA_AsignacionPlazas
                                                .Where(x => listaPlazas.Values.Select(y => y.ID).Contains(x.IDPlaza) && x.FechaInicio <= fecha &&
                                                (x.FechaFin == null || x.FechaFin >= fecha))
                                                .ToList();

                // No occupant on that date: still a room call, with client and place left null.
                if (listaAp.Count == 0)
                {
                    error = Properties.Resources.Centralitas_NoHayNingpnClienteAsociadoALasPlazasDeLaExtens_Etc + extension;
                    return true;
                }

                // With exactly one occupant that client is charged whatever the bed number says,
                // e.g. a two-bed room with only bed 2 occupied charges bed 2's client for a call
                // reported as bed 1.
                if (listaAp.Count == 1)
                {
                    idCliente = listaAp[0].CLI_Cliente.IDPersona;
                    idPlaza = listaAp[0].PLA_Plaza.ID;
                    return true;
                }

                int idPlazaCama;
                try
                {
                    // Several occupants and no bed number: the call cannot be split between them,
                    // so it stays a room call with no client.
                    if (cama == null)
                    {
                        error = string.Format(Properties.Resources.Centralitas_NoHayNingpnClienteAsociadoALaCama0DeLaHabitaci_Etc, extension);
                        return true;
                    }
                    else
                    {
                        // The bed number is a 1-based index into the position-ordered keys: with
                        // beds at positions 2 and 5, cama 1 picks position 2 and cama 2 picks
                        // position 5. A value of 0, a negative number or one past the bed count
                        // makes ElementAt throw, which the catch below turns into an error text.
                        int pos = listaPlazas.Keys.ElementAt((int)cama-1);
                        PLA_Plaza plazaCama = listaPlazas[pos];

                        if (plazaCama != null) idPlazaCama = plazaCama.ID;
                        else throw new Exception();
                    }
                }
                catch
                {
                    // cama has a value here, because the null case has already returned above.
                    error = string.Format(Properties.Resources.Centralitas_NoSePuedeEncontrarUnaPlazaAsociadaALaCama0DeLa_Etc, cama.Value, extension);
                    return true;
                }
                
                // If the chosen bed has no active assignment among the occupants, client and place
                // stay null but the call is still a room call.
                PLA_AsignacionPlaza ap = listaAp.FirstOrDefault(x => x.IDPlaza == idPlazaCama && x.FechaInicio <= fecha && 
                                                (x.FechaFin == null || x.FechaFin >= fecha));

                if (ap != null)
                {
                    idPlaza = ap.IDPlaza;
                    idCliente = ap.IDCliente;
                }

                return true;               
            }
            catch { return true; }
        }

        /// <summary>
        /// Resolves an incoming call's extension to its zone, the client staying there and, if
        /// possible, the caller as a known person. Unlike the outgoing lookup it takes places of
        /// any type, also includes the terminal zone's own place, and matches the caller against
        /// stored phone numbers. False means the extension or its zone could not be resolved or an
        /// error occurred; true is returned even when no client is found.
        /// </summary>
        private bool RellenarInfoClienteContactoExtension(string extension, 
                                                          string tfnoOrigen,
                                                          DateTime fecha,
                                                          out int? idCliente, 
                                                          out int? idZona,
                                                          out int? idContacto,
                                                          out string error)
        {
            idCliente = null;
            idZona = null;
            idContacto = null;
            error = "";

            BDDataContext dc = new BDDataContext();

            VREC_CodigoRecurso codTfno = dc.VREC_CodigoRecursos.FirstOrDefault(x => x.IDTipoRecurso == (int)REC_Recurso.TipoRecurso.Linea &&
                    x.Codigo == extension);

            if (codTfno == null)
            {
                // On false the caller stores no row; it only logs the call as not assignable.
                error = Properties.Resources.Centralitas_NoSeHaEncontradoNingpnTerminalAsociadoALaExten_Etc + extension;
                return false;
            }                

            try
            {
                int idTerm = codTfno.IDRecurso;

                REC_Recurso term = dc.REC_Recursos.FirstOrDefault(x => x.ID == idTerm);
                if (term.PLA_Zona == null)
                {
                    error = Properties.Resources.Centralitas_LaExtensionEstaAsociadaAUnTerminalQueNoEstaIns_Etc;
                    return false;
                }

                PLA_Zona zonaTerminal = term.PLA_Zona;
                // The zone is returned as soon as the terminal has one, even if no place or client
                // is found below.
                idZona = term.IDZona;

                List<PLA_LeerZonasHijasResult> listaZonasHijas = dc.PLA_LeerZonasHijas(zonaTerminal.ID).ToList();

                // Collects the places of all child zones of the terminal's zone, without filtering
                // by place type, and removes repeated places.
                List<PLA_Plaza> listaPlazas = dc.PLA_Zonas.Where(x => listaZonasHijas.Select(y => y.IDZona).Contains(x.ID)
                                            && x.PLA_Plaza != null).Select(x => x.PLA_Plaza).Distinct().ToList();

                if (zonaTerminal.PLA_Plaza != null)
                    listaPlazas.Add(zonaTerminal.PLA_Plaza);

                if (listaPlazas.Count == 0)
                {
                    error = Properties.Resources.Centralitas_NoSeHaEncontradoNingunaPlazaAsociadaALaExtensi_Etc + extension;
                    return true;
                }

                // Clients with an assignment active on the call date in any of these places, each
                // listed once.
                List<CLI_Cliente> listaClientes = listaPlazas.SelectMany(x => x.PLA_AsignacionPlazas.Where(y => y.FechaInicio <= fecha &&
                                               (y.FechaFin == null || y.FechaFin >= fecha))).Select(x => x.CLI_Cliente).Distinct().ToList();

                if (listaClientes.Count != 0)
                {
                    PAC_Persona contacto = null;
                    // The caller is searched only when an origin number is present, and matched
                    // exactly against the four stored phone fields with no prefix normalisation,
                    // so a number arriving as "+34..." does not match one stored without the
                    // prefix.
                    if (!string.IsNullOrEmpty(tfnoOrigen))
                        contacto = dc.PAC_Personas.FirstOrDefault(x => x.TelefonoAdicional == tfnoOrigen
                         || x.TelefonoFijo == tfnoOrigen || x.TelefonoMovil == tfnoOrigen || x.TelefonoTrabajo == tfnoOrigen);
                    
                    // The contact is returned even when no single client can be chosen.
                    if (contacto != null)                    
                        idContacto = contacto.ID;
                                            
                    // One client: that client. Several: the client who lists the caller as a
                    // contact, e.g. two occupants where the caller is a contact of the second give
                    // the second; if none does, or the caller is unknown, the client stays null.
                    if (listaClientes.Count == 1)
                        idCliente = listaClientes[0].PAC_Persona.ID;
                    else if (contacto != null)
                    {
                        CLI_Cliente_Contacto cc = listaClientes.SelectMany(c => c.CLI_Cliente_Contactos)
                                                              .FirstOrDefault(x => x.PAC_Persona.ID == contacto.ID);
                        if (cc != null)
                            idCliente = cc.IDCliente;
                    }
                }

                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Adds activity rows after the call's highest existing Orden. When the call already has
        /// activities (a transferred leg), a zero-length "transferred" row from the last origin to
        /// this extension comes first, then the conversation row: with a last Orden of 1 they get 2
        /// and 3. A new call with no activities gets a single conversation row with Orden 1.
        /// </summary>
        private void CrearRegistrosActividadLlamada(TAR_Llamada llamada, string tfnoDestino, 
                                                    string extension, int duracion, int pasos)
        {
            int orden = 0;
            TAR_LlamadaActividad na = llamada.TAR_LlamadaActividads.OrderByDescending(x => x.Orden).FirstOrDefault();
            if (na != null)
            {
                TAR_LlamadaActividad ar = new TAR_LlamadaActividad();
                ar.Destino = Properties.Resources.Centralitas_Ext + " " + extension;
                ar.Origen = na.Origen;
                ar.Pasos = 0;
                ar.Duracion = 0;
                ar.Orden = na.Orden + 1;
                ar.Actividad = Properties.Resources.Centralitas_LlamadaTransferida;
                llamada.TAR_LlamadaActividads.Add(ar);
                // Keeps the conversation row numbered after the transfer row.
                orden = ar.Orden;
            }

            TAR_LlamadaActividad ae = new TAR_LlamadaActividad();
            ae.Destino = tfnoDestino;
            ae.Origen = Properties.Resources.Centralitas_Ext + " " + extension;
            ae.Pasos = pasos;
            ae.Duracion = duracion;
            ae.Orden = orden + 1;
            ae.Actividad = Properties.Resources.Centralitas_EnConversacion;
            llamada.TAR_LlamadaActividads.Add(ae);            
        }

        /// <summary>
        /// Builds an unsaved call row: normalised destination, start, duration, steps, billing
        /// type, bed, the client and place found from the extension, and the tariff version. The
        /// caller inserts it and submits.
        /// </summary>
        private TAR_Llamada CrearRegistroLlamada(BDDataContext dc, 
                                                 string tfnoDestino,
                                                 DateTime horaInicio,
                                                 int duracion,
                                                 int pasos,
                                                 string extension,
                                                 string subscriberName,
                                                 int? cama)
        {
            TAR_Llamada ll = new TAR_Llamada();
            ll.HoraInicio = horaInicio;
            ll.Duracion = duracion;
            ll.Pasos = pasos;
            ll.TelefonoDestino = PreProcesarTelefono(tfnoDestino, _Configuracion.PrefijoInternacional);
            ll.IDTipoTarificacion = (int)this._Configuracion.Tarificacion;

            // A missing bed number is stored as bed 1, while the lookup below still receives null,
            // so a room with several occupants gets no client.
            if (cama == null)
                ll.Cama = 1;
            else ll.Cama = cama.Value;

            // Uses the literal "Ext. " prefix here, whereas activity rows use the resource label.
            string extensionBD = "Ext. " + extension;

            int? idCliente = null, idPlaza = null, idHabitacion = null;
            string error;
            // True marks a room call, even with no client found, and stores any explanatory text;
            // false marks an administrative extension and appends the subscriber name, e.g. "Ext.
            // 205 (name)".
            if (BuscarInfoPlazaPorExtension(extension, cama, horaInicio, out idCliente, out idPlaza, out idHabitacion, out error))
            {
                if (idCliente.HasValue) ll.IDCliente = idCliente.Value;
                if (idPlaza.HasValue) ll.IDPlaza = idPlaza.Value;
                // IDHabitacionOrigen is what CrearRegistroLogDeLlamada uses to tell room calls
                // from administrative ones.
                ll.IDHabitacionOrigen = idHabitacion;
                ll.LlamadaCliente = true;
                ll.TextoError = error;
            }
            else
            {
                ll.LlamadaCliente = false;
                extensionBD += " (" + subscriberName + ")";
            }
            
            ll.ExtensionOrigen = extensionBD;
            
            //BUSCAR PRECIO PASO
            if (this._Configuracion.Tarificacion != TipoTarificacion.PulsoCentralita)
            {
                ModuloTarificacionTelefonica _ConfigModulo = (ModuloTarificacionTelefonica)dc.PGT_Modulos
                            .FirstOrDefault(x => x.ID == (int)ModulosInformesTarificacionTelefonica.Tarificacion).LeerConfiguracion();

                // Without a module configuration the call is saved with no tariff and an error
                // text.
                if (_ConfigModulo == null)
                {
                    ll.TAR_VersionTarifa = null;
                    ll.TextoError = Properties.Resources.Centralitas_NoHayNinginaTarifaAsociada;
                }
                else
                {
                    ll.IncrementoPrecio = (float)_ConfigModulo.Incremento;

                    // With no operator chosen only the error text is set; the tariff version is
                    // left as it is.
                    if (_ConfigModulo.IDOperador.HasValue)
                    {
                        TAR_Operador operador = dc.TAR_Operadors.FirstOrDefault(x => x.ID == _ConfigModulo.IDOperador.Value);

                        if (operador != null)
                            ll.TAR_VersionTarifa = operador.BuscarVersionActual().TAR_VersionTarifa;
                        else
                        {
                            ll.TAR_VersionTarifa = null;
                            ll.TextoError = Properties.Resources.Centralitas_NoHayNinginaTarifaAsociada;
                        }
                    }
                    else
                        ll.TextoError = Properties.Resources.Centralitas_NoHaySeleccionadoNingpnOperadorTelefonico;
                }
            }
            else
            {
                // For pulse billing, the tariff-step version applied most recently before now is
                // used; if there is none, the earliest future one; if neither exists, no tariff.
                // Example: versions applied last year and next month give last year's.
                ll.TAR_VersionTarifa = null;
                // The count check skips both queries when the step table is empty.
                if (dc.TAR_VersionTarifaPasos.Count() > 0)
                {
                    TAR_VersionTarifaPaso vtp = dc.TAR_VersionTarifaPasos
                                                .Where(x => x.TAR_VersionTarifa.FechaAplicacion < DateTime.Now)
                                                .OrderByDescending(x => x.TAR_VersionTarifa.FechaAplicacion)
                                                .FirstOrDefault();

                    if (vtp == null)
                        vtp = dc.TAR_VersionTarifaPasos
                                                .Where(x => x.TAR_VersionTarifa.FechaAplicacion > DateTime.Now)
                                                .OrderBy(x => x.TAR_VersionTarifa.FechaAplicacion)
                                                .FirstOrDefault();

                    if (vtp != null)
                    {
                        ll.TAR_VersionTarifa = vtp.TAR_VersionTarifa;
                    }
                }
            }

            return ll;
        }

        /// <summary>
        /// Builds one log line of the form "result. extension, bed, client, place, destination,
        /// time, duration, steps". With error true only the labels are written, without values, and
        /// the result reads as a database save error.
        /// </summary>
        private void CrearRegistroLogDeLlamada(TAR_Llamada ll, bool error, out string cadena)
        {
            string resultado = "";
            string ext = "";
            string cliente = "";
            string plaza = "";
            string cama = "";
            string destino = "";
            string hora = "";
            string duracion = "";
            string pasos = "";

            cliente = Properties.Resources.Servicio_TarificacionTelefonica_Cliente + ":";
            plaza = Properties.Resources.Servicio_TarificacionTelefonica_Plaza + ":";

            if (!error)
            {
                // The client id is written only for room calls; the place id is written whenever
                // it is set.
                if (ll.IDHabitacionOrigen != null)
                {
                    cliente += ll.IDCliente;
                    resultado = Properties.Resources.Servicio_TarificacionTelefonica_LlamadaHabitacion;
                }
                else
                    resultado = Properties.Resources.Servicio_TarificacionTelefonica_LlamadaExtAdministrativa;
                if (ll.IDPlaza != null)
                    plaza += ll.IDPlaza;
                ext = ll.ExtensionOrigen;
                cama = Properties.Resources.Servicio_TarificacionTelefonica_Cama + ":" + ll.Cama;
                destino = Properties.Resources.Servicio_TarificacionTelefonica_Destino + ":" + ll.TelefonoDestino;
                hora = Properties.Resources.Servicio_TarificacionTelefonica_Hora + ":" + ll.HoraInicio;
                duracion = Properties.Resources.Servicio_TarificacionTelefonica_Duracion + ":" + ll.Duracion;
                pasos = Properties.Resources.Servicio_TarificacionTelefonica_Pasos + ":" + ll.Pasos;
            }
            else
            {
                resultado = Properties.Resources.Servicio_TarificacionTelefonica_ERRORGuardandoEnBD;
                ext = "";
                cama = Properties.Resources.Servicio_TarificacionTelefonica_Cama + ":";
                destino = Properties.Resources.Servicio_TarificacionTelefonica_Destino + ":";
                hora = Properties.Resources.Servicio_TarificacionTelefonica_Hora + ":";
                duracion = Properties.Resources.Servicio_TarificacionTelefonica_Duracion + ":";
                pasos = Properties.Resources.Servicio_TarificacionTelefonica_Pasos + ":";
            }

            cadena = resultado + ". " + ext +
            ", " + cama + ", " + cliente + ", " + plaza + ", " + destino + ", " + hora + ", " + duracion + ", " + pasos;
        }

        /// <summary>
        /// Describes the latest activity (highest Orden), which after
        /// CrearRegistrosActividadLlamada is the new conversation leg. Duration and steps come from
        /// that leg, while the time is the start of the whole call and the bed is left blank.
        /// </summary>
        private void CrearRegistroLogDeActividad(TAR_Llamada ll, out string cadena)
        {
            string resultado = "";
            string ext = "";
            string cliente = "";
            string plaza = "";
            string cama = "";
            string destino = "";
            string hora = "";
            string duracion = "";
            string pasos = "";
 
            cliente = Properties.Resources.Servicio_TarificacionTelefonica_Cliente + ":";
            plaza = Properties.Resources.Servicio_TarificacionTelefonica_Plaza + ":";
            resultado = Properties.Resources.Centralitas_LlamadaTransferida;
            if (ll.IDCliente != null)
                cliente += ll.IDCliente;
            if (ll.IDPlaza != null)
                plaza += ll.IDPlaza;

            // With no activities the line keeps only empty labels, in the same form as the error
            // log of a call.
            TAR_LlamadaActividad ar = ll.TAR_LlamadaActividads.OrderByDescending(x => x.Orden).FirstOrDefault();
            if (ar != null)
            {
                ext = ar.Origen;
                cama = "";
                destino = Properties.Resources.Servicio_TarificacionTelefonica_Destino + ":" + ar.Destino;
                hora = Properties.Resources.Servicio_TarificacionTelefonica_Hora + ":" + (ll.HoraInicio);
                duracion = Properties.Resources.Servicio_TarificacionTelefonica_Duracion + ":" + ar.Duracion;
                pasos = Properties.Resources.Servicio_TarificacionTelefonica_Pasos + ":" + ar.Pasos;
            }
            else
            {               
                ext = "";
                cama = Properties.Resources.Servicio_TarificacionTelefonica_Cama + ":";
                destino = Properties.Resources.Servicio_TarificacionTelefonica_Destino + ":";
                hora = Properties.Resources.Servicio_TarificacionTelefonica_Hora + ":";
                duracion = Properties.Resources.Servicio_TarificacionTelefonica_Duracion + ":";
                pasos = Properties.Resources.Servicio_TarificacionTelefonica_Pasos + ":";
            }

            cadena = resultado + ". " + ext +
                ", " + cama + ", " + cliente + ", " + plaza + ", " + destino + ", " + hora + ", " + duracion + ", " + pasos;
        }

        /// <summary>
        /// Guarda la llamada de salida en BD
        /// </summary>
        /// <param name="tipo"></param>
        /// <param name="tfnoDestino"></param>
        /// <param name="horaInicio"></param>
        /// <param name="duracion"></param>
        /// <param name="pasos"></param>
        /// <param name="extension"></param>
        /// <param name="extensionOriginal"></param>
        /// <param name="subscriberName"></param>
        /// <returns></returns>
        private bool GuardarLlamadaSalienteEnBD(TipoLlamada tipo, string tfnoDestino, DateTime horaInicio,
                                                int duracion, int pasos, string extension,
                                                string extensionOriginal,
                                                string subscriberName,
                                                int? cama)
        {
            // Outgoing and transferred legs both come through here.
            PGLog.LogInfo(DateTime.Now.ToString() + ": GUARDAR LLAMADA SALIENTE EN BD");
            // A leg with no duration and no steps is skipped and true returned, so the caller
            // treats it as handled; this applies to transferred legs too.
            if (duracion == 0 && pasos == 0)
            {
                PGLog.LogInfo(DateTime.Now.ToString() + ": GUARDAR LLAMADA ENTRANTE EN BD");
                EnviarEventoLog("La llamada no se registrará porque no tiene duración ni coste", false);
                return true;
            }

            try
            {
                // One data context per call, so everything below is written in the single
                // SubmitChanges at the end or not at all.
                BDDataContext dc = new BDDataContext();

                TAR_Llamada ll;

                string resultado = null;

                // A new call and its first activity are inserted together, since the activity is
                // added to the new call's activity set before submit.
                if (tipo == TipoLlamada.Saliente)
                {
                    ll = CrearRegistroLlamada(dc, tfnoDestino, horaInicio, duracion, pasos,
                                                                 extension, subscriberName, cama);

                    if (ll != null)
                    {
                        dc.TAR_Llamadas.InsertOnSubmit(ll);

                        //Crear la actividad
                        CrearRegistrosActividadLlamada(ll, tfnoDestino, extensionOriginal, duracion, pasos);

                        this.CrearRegistroLogDeLlamada(ll, false, out resultado);
                    }
                }

                //Es segundo paso de una llamada transferida
                if (tipo == TipoLlamada.SalienteTransferida)
                {
                    // Normalised the same way as stored destinations, so the comparison matches
                    // the saved value.
                    string tfnoDestinoBD = PreProcesarTelefono(tfnoDestino, _Configuracion.PrefijoInternacional);
                    ll = dc.TAR_Llamadas
                        .Where(x => x.TelefonoDestino == tfnoDestinoBD && x.HoraInicio >= horaInicio.AddHours(-2))
                        .OrderByDescending(x => x.HoraInicio).FirstOrDefault();

                    // With no matching call nothing is saved, and true is returned so the leg is
                    // not treated as a failure.
                    if (ll == null)
                    {
                        string cadenaInfo = "Llamada transferida. No hay llamada externa asociada";
                        EnviarEventoLog(cadenaInfo, false);

                        return true;
                    }

                    CrearRegistrosActividadLlamada(ll, tfnoDestino, extensionOriginal, duracion, pasos);
                    // The original call's totals grow by this leg's duration and steps.
                    ll.Duracion += duracion;
                    ll.Pasos += pasos;

                    this.CrearRegistroLogDeActividad(ll, out resultado);
                }

                // resultado stays null when neither branch ran, and EnviarEventoLog ignores null.
                dc.SubmitChanges();

                EnviarEventoLog(resultado, false);

                return true;
            }
            catch (Exception ex)
            {
                // On any failure nothing is submitted and false is returned; the last event lists
                // every input so the lost call can be identified.
                PGLog.LogInfo(DateTime.Now.ToString() + ": ERROR 07812718");
                PGLog.LogInfo(DateTime.Now.ToString() + ex.Message);

                EnviarEventoLog(ex.Message, false);

                PGLog.LogError("Error de tarificación", ex);

                string resultado = Properties.Resources.Servicio_TarificacionTelefonica_ERRORGuardandoEnBD;
                resultado += " TipoLlamada: " + tipo.ToStringTrans();
                resultado += " . tfnoDestino: " + tfnoDestino;
                resultado += " . Extension: " + extension;
                resultado += " . ExtensionOriginal: " + extensionOriginal;
                resultado += " . SubscriberName: " + subscriberName;
                resultado += " . Cama: ";
                // A missing bed is printed as undetermined here, rather than as the bed 1 that
                // CrearRegistroLlamada would have stored.
                if (cama == null)
                {
                    resultado += "Indeterminada";
                }
                else resultado += cama.Value.ToString();
                resultado += " . Hora: " + horaInicio;
                resultado += " . Duracion: " + duracion.ToString();
                resultado += " . Pasos: " + pasos.ToString();
                EnviarEventoLog(resultado, false);
                return false;
            }
        }

        /// <summary>
        /// Guarda la llamada entrante en BD
        /// </summary>
        /// <param name="tfnoOrigen"></param>
        /// <param name="extension"></param>
        /// <param name="duracion"></param>
        /// <param name="horaInicio"></param>
        /// <returns></returns>
        private bool GuardarLlamadaEntranteEnBD(string tfnoOrigen, string extension,
                                                int duracion,
                                                DateTime horaInicio)
        {

            // oac starts as "unknown" so the error message has a value if the failure comes before
            // the origin is read.
            string resultado = "", ext = "", hora = "", dura = "", oac = "";
            oac = Properties.Resources.Centralitas_Desconocido;

            PGLog.LogInfo(DateTime.Now.ToString() + ": GUARDAR LLAMADA ENTRANTE EN BD");

            TAR_LlamadaEntrante ll = new TAR_LlamadaEntrante();

            try
            {
                BDDataContext dc = new BDDataContext();

                bool guardar = false;

                ll.Duracion = duracion;
                ll.Fecha = horaInicio;
                ll.TfnoOrigen = tfnoOrigen;

                string error = "";
                int? idCliente;
                int? idZona;
                int? idPersona;

                // Only a resolved extension gives a row to insert; otherwise the call is not
                // stored at all, only logged as not assignable.
                if (RellenarInfoClienteContactoExtension(extension, tfnoOrigen, horaInicio, out idCliente, out idZona, out idPersona, out error))
                {
                    ll.IDZonaDestino = idZona;
                    ll.IDClienteDestino = idCliente;
                    ll.IDPersonaOrigen = idPersona;
                    
                    resultado = Properties.Resources.Centralitas_OK;
                    guardar = true;
                }
                else
                {
                    ll.TextoError = error;
                    resultado = Properties.Resources.Centralitas_NoAsignable;
                }

                oac = Properties.Resources.Centralitas_TfnoOrigen + ": " + ll.TfnoOrigen;
                ext = Properties.Resources.Servicio_TarificacionTelefonica_Extension + ":" + extension;
                hora = Properties.Resources.Servicio_TarificacionTelefonica_Hora + ":" + horaInicio;
                dura = Properties.Resources.Servicio_TarificacionTelefonica_Duracion + ":" + duracion;

                if (guardar)
                {
                    dc.TAR_LlamadaEntrantes.InsertOnSubmit(ll);                    
                    dc.SubmitChanges();
                }

                EnviarEventoLog(Properties.Resources.Centralitas_LlamadaEntrante + ": " + resultado + ". " + ext + ", " + hora + ", " + dura + ", " + oac, false);

                // Returns true whether or not the row was inserted; only an exception gives false.
                return true;
            }
            catch (Exception ex)
            {
                PGLog.LogInfo(DateTime.Now.ToString() + ": ERROR 75676575");
                PGLog.LogInfo(DateTime.Now.ToString() + ex.Message);
                resultado = Properties.Resources.Servicio_TarificacionTelefonica_ERRORGuardandoEnBD;
                // The extension, time and duration parts stay empty if the exception came before
                // they were built.
                EnviarEventoLog(Properties.Resources.Centralitas_LlamadaEntrante + ": " + resultado + ". " + ext + ", " + hora + ", " + dura + ", " + oac, false);
                return false;
            }
        }

        #endregion

        #region Protected

        /// <summary>
        /// Guarda la llamada en BD
        /// </summary>
        /// <param name="tipo"> el tipo de la llamada </param>
        /// <param name="tfno"> el teléfono que efectuo o recibio la llamada </param>
        /// <param name="horaInicio"> la hora de inicio de la llamada</param>
        /// <param name="duracion"> la duración de la llamada </param>
        /// <param name="pasos"> los pasos cargados </param>
        /// <param name="extension"> la extensión de la llamada </param>
        /// <param name="extensionOriginal"></param>
        /// <param name="subscriberName"></param>
        /// <returns></returns>
        protected bool GuardarLlamadaEnBD(TipoLlamada tipo, string tfno,
                                                DateTime horaInicio,
                                                int duracion,
                                                int pasos,
                                                string extension,
                                                string extensionOriginal,
                                                string subscriberName,
                                                int? cama)
        {
            // The extension is checked first, then the other party's number; any match returns
            // true without saving. Exceptions during either scan are swallowed and saving goes
            // ahead.
            try
            {
                foreach (ConfiguracionServicioTarificacion.Extensiones ext in _ListaExtensionesAIgnorar)
                {
                    if (ext.Extension == extension) return true; //IGNORAR LA LLAMADA
                }
            }
            catch { }

            try
            {
                foreach (ConfiguracionServicioTarificacion.Extensiones ext in _ListaExtensionesAIgnorar)
                {
                    if (ext.Extension == tfno) return true; //IGNORAR LA LLAMADA
                }
            }
            catch { }

            // Incoming calls use only the number, extension, duration and start; steps, original
            // extension, subscriber name and bed are not passed on.
            if (tipo == TipoLlamada.Entrante)
                return GuardarLlamadaEntranteEnBD(tfno, extension, duracion, horaInicio);
            else
                return GuardarLlamadaSalienteEnBD(tipo, tfno, horaInicio, duracion, pasos, extension,
                    extensionOriginal, subscriberName, cama);
        }

        /// <summary>
        /// Envía un evento de log
        /// </summary>
        protected void EnviarEventoLog(string mensaje, bool mostrarSiempre)
        {
            // Null or empty messages are dropped, and with no handler attached nothing happens.
            if (string.IsNullOrEmpty(mensaje)) return;
            if (EventoLog != null)
                EventoLog(mensaje, mostrarSiempre);
        }

        #endregion
    }
}
