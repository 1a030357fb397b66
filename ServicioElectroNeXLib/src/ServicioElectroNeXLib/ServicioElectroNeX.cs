/*
 * Runs a service that keeps one TCP adapter per alarm concentrator stored in the database, reads
 * messages from each adapter on a background thread, and turns each message into an alarm event or
 * an acknowledgement sent through the server. OnIniciar starts the worker with
 * _ComprobarConcentradores set, so the worker's first pass loads the adapter list from the
 * database. Later, the timer event and concentrator-modified events set the flag again, and the
 * worker clears it before reloading. Alarm messages match zoned device resources by their full
 * code, ignoring case, and cancel messages match by the first five characters. Log lines and
 * adapter status go to the service window, when one is open, through synchronous Invoke calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PGNucleo;
using System.Net.NetworkInformation;
using System.Threading;
using System.ServiceProcess;
using System.Windows.Forms;
using System.Net.Sockets;
using PAComun.Clases.Areas.SistemaAvisos.Clases.SAProgramacionAviso;
using System.Drawing;
using Eventos;
using PAComun;
using BD;
using PAComun.ConfiguracionRecursosXML;
using Servicio_ElectroNeX.Properties;
using PAComun.Clases;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos;
using PAComun.SistemaAvisos;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases;
using PAComun.ServicioAlarmas;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales;

namespace ServicioElectroNeXLib
{
    public class ServicioElectroNeX : PGServicio
    {
        public override int IDServicio
        {
            get { return 46; }
        }

        public override string Nombre
        {
            get { return "Servicio de integración con sistema de alarmas inalámbrico a 433 MHz"; }
        }

        public override string Descripcion
        {
            get { return "Servicio de integración con sistema de alarmas inalámbrico a 433 MHz"; }
        }

        public override Image Imagen
        {
            get { return PAComun.Properties.Resources.Servicio_ConfiguracionTerminalesIP; }
        }

        public override List<Type> ClasesEventoRecepcion
        {
            get 
            {
                // OnProcesarEvento handles only these two event types, so a type added here also
                // needs a branch there.
                List<Type> clases = new List<Type>();
                clases.Add(typeof(PAComun.Clases.PAEvento_RecursoModificado));
                clases.Add(typeof(Eventos.PGEvento_Timer1m));
                return clases;
            }
        }

        protected override Type ClaseConfiguracion
        {
            get { return typeof(PAComun.Clases.CfgServicioElectroNeX); }
        }

        public override bool RequiereLicencia
        {
            get { return true; }
        }

        protected override Type ClaseVentana
        {
            get { return typeof(FormServicioElectroNeX); }
        }

        /// <summary>
        /// Created in OnIniciar and set to null in OnFinalizar, so each start runs a new thread.
        /// </summary>
        private Thread _Hebra = null;
        /// <summary>
        /// Loop condition of DoWork; OnFinalizar clears it to ask the worker to leave its loop.
        /// </summary>
        private bool _Continuar = true;
        /// <summary>
        /// Reload request: the start and the event handlers set it, and the worker clears it just
        /// before reloading.
        /// </summary>
        private bool _ComprobarConcentradores = true;

        /// <summary>
        /// UTC deadline; the first timer event after it requests a reload and moves the deadline
        /// forward.
        /// </summary>
        private DateTime _NextComprobacionConcentradores;

        /// <summary>
        /// Filled and mutated only on the worker thread, inside ComprobarConcentradores; it is empty
        /// until the first pass runs.
        /// </summary>
        private List<AdaptadorEthernet> _Adaptadores = new List<AdaptadorEthernet>();

        protected override void OnIniciar()
        {
            _Hebra = new Thread(DoWork);
            _Continuar = true;

            _ComprobarConcentradores = true;
            // With NumMinutosComprobarConcentradoresDispositivos = 30 and a start at 10:00 UTC,
            // the first timer-driven reload comes on the first timer event after 10:30. The reload
            // at start comes from the flag set above.
            _NextComprobacionConcentradores = DateTime.UtcNow.AddMinutes(((PAComun.Clases.CfgServicioElectroNeX)Configuracion).NumMinutosComprobarConcentradoresDispositivos);

            IncluirEntradaVisorSucesos("Se inicia el servicio", false);
            // Both flags are set before Start, so the worker's first pass sees them.
            _Hebra.Start();
        }

        protected override void OnFinalizar()
        {
            IncluirEntradaVisorSucesos("Va a finalizar el servicio", true);
            _Continuar = false;
            // Waits up to 5000 ms for the loop to see _Continuar false and stop the adapters, and
            // aborts the thread if it has not ended by then.
            if (!_Hebra.Join(5000))
                _Hebra.Abort();

            _Hebra = null;
        }

        protected override void OnProcesarEvento(PGEvento evento)
        {
            if (evento is PGEvento_Timer1m)
            {
                DateTime ahora = DateTime.UtcNow;
                // Strictly later than the deadline. The new deadline counts from now, not from the
                // old deadline, so a late timer event does not cause reloads to pile up.
                if (ahora > _NextComprobacionConcentradores)
                {
                    _NextComprobacionConcentradores = DateTime.UtcNow.AddMinutes(((PAComun.Clases.CfgServicioElectroNeX)Configuracion).NumMinutosComprobarConcentradoresDispositivos);
                    IncluirEntradaVisorSucesos("En breves se va a realizar comprobacion periodica de la informacion de los NX8751 gestionados por el servicio", false);
                    IncluirEntradaVisorSucesos(String.Format("La siguiente comprobacion {0}", _NextComprobacionConcentradores.ToLocalTime().ToString("yyyy.MM.dd HH:mm")), false);
                    _ComprobarConcentradores = true;
                }
            }
            else if(evento is PAComun.Clases.PAEvento_RecursoModificado)
            {
                // The three early returns limit reloads to a concentrator resource whose
                // configuration changed, and only when the service configuration allows
                // change-driven checks.
                if (!((PAComun.Clases.CfgServicioElectroNeX)Configuracion).ComprobarConcentradoresSiCambios)
                    return;

                if ((int)(evento as PAComun.Clases.PAEvento_RecursoModificado).IDTipoRecurso != PAComun.TipoRecurso.Codigo_ElectroNeX_ConcentradorAlarmas)
                    return;

                if (!(evento as PAComun.Clases.PAEvento_RecursoModificado).ConfiguracionModificada)
                    return;

                // Pushes the periodic check back, since a reload is about to run anyway.
                _NextComprobacionConcentradores = DateTime.UtcNow.AddMinutes(((PAComun.Clases.CfgServicioElectroNeX)Configuracion).NumMinutosComprobarConcentradoresDispositivos);
                IncluirEntradaVisorSucesos("Se ha modificado la configuración de un NX8751. En breves se actualizará la información en la interfaz del servicio", false);
                IncluirEntradaVisorSucesos(String.Format("La siguiente comprobacion {0}", _NextComprobacionConcentradores.ToLocalTime().ToString("yyyy.MM.dd HH:mm")), false);
                _ComprobarConcentradores = true;
            }

        }

        private void DoWork()
        {
            while (_Continuar)
            {
                try
                {
                    if (_ComprobarConcentradores)
                    {
                        // The flag is cleared before the reload, not after. A request that arrives
                        // while ComprobarConcentradores runs therefore causes one more reload
                        // instead of being lost.
                        _ComprobarConcentradores = false;
                        ComprobarConcentradores();
                    }

                    // The flag starts true, so the check fills the list on the first pass.
                    foreach (AdaptadorEthernet adaptador in _Adaptadores)
                    {
                        // Connected adapters are polled for a message; disconnected ones only have
                        // their connection state checked on each pass.
                        if (adaptador.EstaConectado)
                        {
                            // The result may be null; ProcesarMensaje ignores a null message.
                            MensajeElectroNeX mensaje = adaptador.GetMensaje();
                            ProcesarMensaje(adaptador, mensaje);
                        }
                        else
                        {
                            adaptador.ComprobarEstadoConexion();
                        }
                    }

                    // Sleep(0) only gives up the rest of the time slice, so this loop adds no
                    // delay between passes.
                    Thread.Sleep(0);
                }
                catch (Exception ex)
                {
                    // After any exception, every adapter is stopped and a full reload is requested
                    // for the next pass; the loop keeps running.
                    IncluirEntradaVisorSucesos("Excepción en la hebra de comunicaciones", true);
                    IncluirEntradaVisorSucesos(ex.ToString(), true);

                    foreach (AdaptadorEthernet adaptador in _Adaptadores)
                    {
                        adaptador.StopConexion();
                    }
                    _ComprobarConcentradores = true;
                }
            }

            // Runs once the loop sees _Continuar false, so connections are closed on the worker
            // thread itself.
            foreach (AdaptadorEthernet adaptador in _Adaptadores)
            {
                adaptador.StopConexion();
            }
        }

        private void ProcesarMensaje(AdaptadorEthernet adaptador, MensajeElectroNeX mensaje)
        {
            // A null message changes nothing, not even the last-message date.
            if (mensaje == null)
                return;

            // The last-message date is refreshed before the type check, so any non-null message
            // updates it, including types that are neither alarm nor cancel.
            ActualizarInterfazInformacionAdaptadorConFechaUltimoMensaje(adaptador);
            if (mensaje.Tipo == MensajeElectroNeX.TipoMensaje.Alarma)
            {
                GenerarAlarma(mensaje.Codigo);
                IncluirEntradaVisorSucesosAsociadaAdaptador(adaptador, "Se activa el dispositivo con código " + mensaje.Codigo, false);
            }
            else if (mensaje.Tipo == MensajeElectroNeX.TipoMensaje.Cancelar)
            {
                AtenderAlarma(mensaje.Codigo);
                IncluirEntradaVisorSucesosAsociadaAdaptador(adaptador, "Se atiende alarma desde el dispositivo con código " + mensaje.Codigo, false);
            }
        }

        /// <summary>
        /// Applies the Abbreviations resource as ';'-separated "from=to" pairs, in order, with
        /// String.Replace; a pair such as "Kitchen=Kit" turns "Kitchen 2" into "Kit 2". A pair
        /// without '=' (including an empty entry after a trailing ';'), an empty "from" part or a
        /// null text throws. The catch then returns the text with only the earlier pairs applied.
        /// </summary>
        internal static string AcortarTexto(string texto)
        {
            try
            {
                string abrev = Resources.Abreviaturas;
                string[] lineas = abrev.Split(';');
                foreach (string linea in lineas)
                {
                    string[] campos = linea.Split('=');
                    texto = texto.Replace(campos[0], campos[1]);
                }
                return texto;
            }
            catch
            {
                return texto;
            }
        }

        private void GenerarAlarma(string codigo)
        {
            using (BDDataContext conexionDatos = new BDDataContext())
            {
                // All zoned detectors and remote controls are loaded and filtered in memory,
                // because the device code is only known after reading each resource's
                // configuration.
                List<REC_Recurso> dispositivoElectroNeX = conexionDatos.REC_Recursos.Where(x => (x.IDTipoRecurso == PAComun.TipoRecurso.Codigo_ElectroNeX_DetectorSaltoCorreosPuertaRadarVolumetricoFotoelectrico || x.IDTipoRecurso == PAComun.TipoRecurso.Codigo_ElectroNeX_Mando) && x.IDZona.HasValue).ToList();
                foreach (REC_Recurso recurso in dispositivoElectroNeX)
                {
                    DispositivoElectroNeX dispositivo = (DispositivoElectroNeX)recurso.LeerConfiguracion();
                    // Exact match apart from case. Each matching device produces its own alarm
                    // event.
                    if (dispositivo.Codigo.ToUpper() != codigo.ToUpper())
                        continue;

                    // A matching device with TipoAlarma 2 ends the whole method, so later
                    // resources with the same code raise no alarm either.
                    if (dispositivo.TipoAlarma == 2)
                        return;

                    string texto = null;
                    string textoBrev = null;
                    string descripcionAlarmaLargo = dispositivo.TextoAlarmaLargo;
                    string descripcionAlarmaCorto = dispositivo.TextoAlarmaCorto;
                    // Fallback texts: the long description becomes "Código <code>" and the short
                    // one the bare code.
                    if (String.IsNullOrEmpty(descripcionAlarmaLargo))
                        descripcionAlarmaLargo = String.Format("Código {0}", codigo);

                    if (String.IsNullOrEmpty(descripcionAlarmaCorto))
                        descripcionAlarmaCorto = codigo;

                    string zona = null;
                    string shortZone = null;

                    // The query only guarantees IDZona; if the zone row is not loaded, fixed "not
                    // installed" texts are used instead of the zone name.
                    if(recurso.PLA_Zona != null)
                    {
                        zona = recurso.PLA_Zona.Nombre;
                        shortZone = AcortarTexto(zona);
                        
                    }
                    else
                    {
                        zona = "Recurso no instalado";
                        shortZone = "No.inst";
                    }

                    // After the fallbacks the description is never empty, so the first format is
                    // used only when the zone name itself is null or empty.
                    if (String.IsNullOrEmpty(descripcionAlarmaLargo) || String.IsNullOrEmpty(zona))
                        texto = String.Format("Zona: {0}  / Dispositivo: {1}", zona, descripcionAlarmaLargo);
                    else
                        texto = String.Format("Alarma de {0} en {1}", descripcionAlarmaLargo, zona);

                    // The zone comes first: short zone "Kit" and short description "DOOR" give
                    // "Kit.DOOR".
                    textoBrev = String.Format("{1}.{0}", descripcionAlarmaCorto, shortZone);

                    CrearAlarma eventoAlarma = new PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos.CrearAlarma();
                    eventoAlarma.Aviso = new PAComun.SistemaAvisos.SAAviso();
                    eventoAlarma.Aviso.IDTipoAviso = TipoAviso.AlarmaDetector;
                    eventoAlarma.Aviso.Origen = SAActorAviso.De(SATipoActor.Recurso, recurso.ID);
                    eventoAlarma.Aviso.IDZona = recurso.IDZona;
                    eventoAlarma.Aviso.Programacion = new PAComun.Clases.Areas.SistemaAvisos.Clases.SAProgramacionAviso.SAProgramacionAviso_Inmediato();
                    eventoAlarma.Aviso.TipoAsignacion = SATipoAsignacionAviso.AsignadoAsociacionZona;
                    eventoAlarma.Aviso.Texto = texto;
                    eventoAlarma.EjecutarAcciones = true;
                    eventoAlarma.EsRedisparo = false;
                    eventoAlarma.DescripcionAlarmaCorto = textoBrev;
                    // TipoAlarma 0 gives AlarmaTecnica; any other value that got past the check
                    // for 2 gives AlarmaTecnicaRearme.
                    eventoAlarma.TipoAlarma = dispositivo.TipoAlarma == 0 ? PAComun.TipoAlarma.AlarmaTecnica : PAComun.TipoAlarma.AlarmaTecnicaRearme;
                    eventoAlarma.Solo1Disparo = true;
                    eventoAlarma.SinAudio = true;
                    eventoAlarma.IDTerminalOrigen = recurso.ID;

                    // Starts from the device's zone; because the origin was just set to this same
                    // resource, the lookup below re-reads the zone of that same row.
                    int? idZonaAviso = eventoAlarma.Aviso.IDZona;

                    if (eventoAlarma.Aviso.Origen != null)
                    {
                        if (eventoAlarma.Aviso.Origen.IDTipoActor == (int)SATipoActor.Recurso)
                        {
                            REC_Recurso rec = conexionDatos.REC_Recursos.FirstOrDefault(x => x.ID == eventoAlarma.Aviso.Origen.ID);
                            if (rec != null)
                                idZonaAviso = rec.IDZona;
                        }
                    }

                    if (idZonaAviso.HasValue)
                    {
                        // Keeps clients of the alarm zone or of any of its child zones; the client
                        // reference is set only when exactly one such row is found.
                        List<VPLA_ClienteZona> clientes = conexionDatos.VPLA_ClienteZonas.Where(x => x.IDZona == idZonaAviso || conexionDatos.PLA_LeerZonasHijas(idZonaAviso).Count(w => w.IDZona == x.IDZona) != 0).ToList();
                        if (clientes.Count() == 1)
                        {
                            eventoAlarma.Aviso.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Cliente();
                            eventoAlarma.Aviso.Referencia.ID = clientes.ElementAt(0).IDCliente;
                        }
                    }
                    eventoAlarma.IDRecursosDestino = new List<int>();
                    eventoAlarma.IDRecursosDestino.Add(recurso.ID);

                    // Sent once per matching device, inside the loop.
                    Servidor.EnviarEvento(this, eventoAlarma);
                }
            }
        }

        /// <summary>
        /// Sends an acknowledgement for every zoned device whose code shares its first five
        /// characters with the received code, ignoring case; a code shorter than five characters
        /// matches only the same code.
        /// </summary>
        private void AtenderAlarma(string codigo)
        {
            using (BDDataContext conexionDatos = new BDDataContext())
            {
                List<REC_Recurso> dispositivoElectroNeX = conexionDatos.REC_Recursos.Where(x => (x.IDTipoRecurso == PAComun.TipoRecurso.Codigo_ElectroNeX_DetectorSaltoCorreosPuertaRadarVolumetricoFotoelectrico || x.IDTipoRecurso == PAComun.TipoRecurso.Codigo_ElectroNeX_Mando) && x.IDZona.HasValue).ToList();
                foreach (REC_Recurso recurso in dispositivoElectroNeX)
                {
                    DispositivoElectroNeX dispositivo = (DispositivoElectroNeX)recurso.LeerConfiguracion();
                    if (String.Compare(dispositivo.Codigo, 0, codigo, 0, 5, StringComparison.OrdinalIgnoreCase) != 0)
                        continue;

                    Atencion atencion = new Atencion();
                    atencion.PuedeSerActividad = false;
                    atencion.PuedeSerAtencion = true;
                    atencion.AccionActividad = PAComun.ServicioAlarmas.TipoAccionActividad.Ninguna;
                    // Both dates here use local time, while the reload schedule uses UTC.
                    atencion.FechaAtencion = System.DateTime.Now;

                    // Walks the device's zone and its parents and takes the first one of type
                    // Zona, falling back to the device's own zone. IDZona has a value because the
                    // query filtered on HasValue, so .Value does not throw.
                    PLA_LeerZonaYPadresResult localizacion = conexionDatos.PLA_LeerZonaYPadres(recurso.IDZona).FirstOrDefault(x => x.IDTipoZona == (int)PAComun.TipoZona.Zona);
                    atencion.IDHabitacion = (localizacion != null ? localizacion.IDZona : recurso.IDZona).Value;
                    atencion.IDTerminal = recurso.ID;
                    atencion.IDPersona = null;
                    // The terminal resource itself is recorded as the medium of the
                    // acknowledgement.
                    atencion.IDRecursoMedio = atencion.IDTerminal;
                    atencion.FechaRecepcion = DateTime.Now;
                    atencion.EncolarSiNoPendientes = false;
                    atencion.AtenderTodo = true;

                    GenerarAtencion generarAtencion = new GenerarAtencion();
                    generarAtencion.Atencion = atencion;
                    Servidor.EnviarEvento(this, generarAtencion);
                }
            }
        }

        /// <summary>
        /// Syncs adapters with the database by mark and sweep: every adapter is marked unprocessed,
        /// each concentrator row marks or creates its adapter, and those still unmarked are stopped
        /// and removed.
        /// </summary>
        private void ComprobarConcentradores()
        {
            IncluirEntradaVisorSucesos("Se comprueba la información de los NX8751 controlados por el servicio", false);

            if (_Adaptadores == null)
                _Adaptadores = new List<AdaptadorEthernet>();

            // ponemos todos como no procesados para luego eliminar los que se no procesemos (ya no están en la base de datos)
            foreach (AdaptadorEthernet adaptador in _Adaptadores)
                adaptador.Procesado = false;

            using (BDDataContext conexionDatos = new BDDataContext())
            {
                foreach (REC_Recurso concentradorBD in conexionDatos.REC_Recursos.Where(r => r.IDTipoRecurso == PAComun.TipoRecurso.Codigo_ElectroNeX_ConcentradorAlarmas))
                {
                    // obtenemos información de la base de datos
                    ConcentradorElectroNeX configuracionConcentrador = (ConcentradorElectroNeX)concentradorBD.LeerConfiguracion();
                    String direccionIP = configuracionConcentrador.DireccionIP;
                    int puertoTCP = configuracionConcentrador.PuertoTCP;

                    // Adapters are matched to rows by resource ID. Only IP and port are compared
                    // for existing adapters, so a renamed concentrator keeps its old Nombre in
                    // memory.
                    AdaptadorEthernet adaptador = _Adaptadores.FirstOrDefault(x => x.Identificador == concentradorBD.ID);
                    if (adaptador == null) // no está dado de alta, lo añadimos
                    {
                        adaptador = new AdaptadorEthernet();
                        _Adaptadores.Add(adaptador);
                        
                        adaptador.Identificador = concentradorBD.ID;
                        adaptador.Nombre = concentradorBD.Nombre;
                        adaptador.DireccionIP = direccionIP;
                        adaptador.PuertoTCP = puertoTCP;
                        // Marked here as well, so a newly added adapter survives the sweep below.
                        adaptador.Procesado = true;

                        IncluirEntradaVisorSucesosAsociadaAdaptador(adaptador, "En la base de datos hay informacion de un nuevo NX8751 " + adaptador.Nombre + " / " + adaptador.DireccionIP + ":" + adaptador.PuertoTCP + ")", false);

                        // Handlers are attached only when the adapter is created, so an existing
                        // adapter never gets a second subscription.
                        adaptador.CambiadoEstadoConexion += new AdaptadorEthernet.OnCambiadoEstadoConexion(OnCambiadoEstadoConexionAdaptador);
                        adaptador.ErrorConectando += new AdaptadorEthernet.OnErrorConectando(OnErrorConexionAdaptador);

                        adaptador.StartConexion();
                    }
                    else  // está dado de alta, miramos si se necesita actualizar IP o puerto
                    {
                        if ((adaptador.DireccionIP != direccionIP) || (adaptador.PuertoTCP != puertoTCP))
                        {
                            IncluirEntradaVisorSucesosAsociadaAdaptador(adaptador, "Se actualiza los parametros de conexión del NX8751 " + adaptador.Nombre + " / " + adaptador.DireccionIP + ":" + adaptador.PuertoTCP + ")", false);

                            // The connection is stopped before the address changes and restarted
                            // with the new values.
                            adaptador.StopConexion();
                            adaptador.DireccionIP = direccionIP;
                            adaptador.PuertoTCP = puertoTCP;
                            adaptador.StartConexion();
                        }
                        adaptador.Procesado = true;
                    }

                    // Runs for every concentrator row, new or existing, so the window is refreshed
                    // on each reload.
                    ActualizarInterfazInformacionAdaptador(adaptador);
                }
            }

            // eliminamos de memoria y de la interfaz los adaptadores que ya no estén en la base de datos
            foreach (AdaptadorEthernet adaptador in _Adaptadores.Where(x => x.Procesado == false))
            {
                adaptador.StopConexion();
                EliminarInterfazInformacionAdaptador(adaptador.Identificador);
                IncluirEntradaVisorSucesos("Se ha eliminado de la base de datos informacion del NX8751 (" + adaptador.Nombre + "/" + adaptador.DireccionIP + ":" + adaptador.PuertoTCP + ")", true);
            }
            // Removal happens after the loop because removing from the list while enumerating it
            // would throw.
            _Adaptadores.RemoveAll(x => x.Procesado == false);
        }

        private void OnCambiadoEstadoConexionAdaptador(AdaptadorEthernet adaptador, AdaptadorEthernet.TipoEstadoConexion oldEstadoConexion)
        {
            // Passes the previous state along so the window can show the transition.
            ActualizarInterfazEstadoConexionAdaptador(adaptador, oldEstadoConexion);
        }

        private void OnErrorConexionAdaptador(AdaptadorEthernet adaptador, String descripcionError)
        {
            IncluirEntradaVisorSucesosAsociadaAdaptador(adaptador, descripcionError, true);
        }

        private void ActualizarInterfazInformacionAdaptadorConFechaUltimoMensaje(AdaptadorEthernet adaptador)
        {
            // Does nothing when no FormServicioElectroNeX window is attached. Invoke is
            // synchronous, so the worker thread waits until the UI thread has run the update; the
            // helpers below follow the same pattern.
            if (Ventana as FormServicioElectroNeX == null)
                return;

            (Ventana as FormServicioElectroNeX).Invoke(new Action(() => (Ventana as FormServicioElectroNeX).ActualizarInterfazInformacionAdaptadorConFechaUltimoMensaje(adaptador)));
        }

        private void ActualizarInterfazInformacionAdaptador(AdaptadorEthernet adaptador)
        {
            if (Ventana as FormServicioElectroNeX == null)
                return;

            (Ventana as FormServicioElectroNeX).Invoke(new Action(() => (Ventana as FormServicioElectroNeX).ActualizarInterfazInformacionAdaptador(adaptador)));
        }

        private void EliminarInterfazInformacionAdaptador(int identificador)
        {
            // Only the identifier is passed, because the adapter is about to be dropped from the
            // list.
            if (Ventana as FormServicioElectroNeX == null)
                return;

            (Ventana as FormServicioElectroNeX).Invoke(new Action(() => (Ventana as FormServicioElectroNeX).EliminarInterfazInformacionAdaptador(identificador)));
        }

        private void ActualizarInterfazEstadoConexionAdaptador(AdaptadorEthernet adaptador, AdaptadorEthernet.TipoEstadoConexion oldEstado)
        {
            if (Ventana as FormServicioElectroNeX == null)
                return;

            (Ventana as FormServicioElectroNeX).Invoke(new Action(() => (Ventana as FormServicioElectroNeX).ActualizarInterfazEstadoConexionAdaptador(adaptador, oldEstado)));
        }

        private void IncluirEntradaVisorSucesosAsociadaAdaptador(AdaptadorEthernet adaptador, string mensaje, bool error)
        {
            // Same as IncluirEntradaVisorSucesos, but the form also receives the adapter so the
            // entry can be linked to it.
            if (Ventana as FormServicioElectroNeX == null)
                return;

            (Ventana as FormServicioElectroNeX).Invoke(new Action(() => (Ventana as FormServicioElectroNeX).IncluirEntradaVisorSucesosAsociadaAdaptador(adaptador, mensaje, error)));
        }

        private void IncluirEntradaVisorSucesos(string mensaje, bool error)
        {
            if (Ventana as FormServicioElectroNeX == null)
                return;

            (Ventana as FormServicioElectroNeX).Invoke(new Action(() => (Ventana as FormServicioElectroNeX).IncluirEntradaVisorSucesos(mensaje, error)));
        }
    }
}
