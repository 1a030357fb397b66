/*
 * Part of a terminal object that runs a state machine and talks to its terminal over UDP through
 * the owning configuration service. The constructor builds the states, and Iniciar or
 * ActivarEstadoInicial then makes the initial state active. Incoming UDP buffers and the periodic
 * tick are passed to whichever state is active. Each send method records the time it ran, and each
 * resend wrapper repeats a request only after a random wait of 500 to 4999 ms, drawn again
 * whenever a resend is allowed. Other members relay text and UDP traces to the interface, fetch
 * content lists from the service, and gather the parameters that must go back to factory values.
 */
#region Usings
using NewServicioConfiguracionIPLib.EstadosTerminalIP;
using NewServicioConfiguracionIPLib.ObjetosConfiguracion;
using NewServicioConfiguracionIPLib.ObjetosConfiguracionTerminal.ConfiguracionMotivos;
using static Protocolo.Configuracion;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

#endregion Usings

namespace NewServicioConfiguracionIPLib
{
    public partial class TerminalIP
    {
        #region Public API

        /// <summary>
        /// InicializarMaquinaEstados runs before ServicioConfiguracion is assigned, so the states
        /// receive this terminal while its service reference is still unset.
        /// </summary>
        public TerminalIP(NewServicioConfiguracionIP servicio)
        {
            InicializarMaquinaEstados();
            ServicioConfiguracion = servicio;
            // The seed is the current millisecond, from 0 to 999. Two terminals built in the same
            // millisecond therefore draw the same sequence of resend intervals.
            _Aleatorio = new Random(DateTime.Now.Millisecond);
            _NumMiliSegundosMinReenvioUDP = 500;
            _NumMiliSegundosMaxReenvioUDP = 5000;
            // Random.Next excludes its upper bound, so the interval always lies between 500 and
            // 4999 ms.
            _NumMiliSegundosReenvioUDP = _Aleatorio.Next(_NumMiliSegundosMinReenvioUDP, _NumMiliSegundosMaxReenvioUDP);
            HoraInicioConfiguracion = null;
            HoraFinConfiguracion = null;
            EliminarTarjetas = false;
            Procesado = false;
        }

        private String VersionEnero2019 = "05.04";
        private Boolean ResetearEntradasTerminal = true;
        public Boolean NewVersion63 = true;
        public Int32 MaxMiliSegundosRespuestaPING = 500;

        #region Configurar Entradas
        /// <summary>
        /// Adds the five parameters for one input, with IDs made from the bases 501, 521, 541, 561
        /// and 581 plus the input number. For entrada 3 that gives 504, 524, 544, 564 and 584.
        /// valorConfiguracion supplies the five values in that same order.
        /// </summary>
        private void ConfigurarEntradaTerminal(List<ParConfig> configuracion, int entrada, int[] valorConfiguracion)
        {
            int idAnadirT1 = 501 + entrada;
            int idTCarde = 521 + entrada;
            int idAccion = 541 + entrada;
            int idModoFuncionalidad = 561 + entrada;
            int idLeerTarjeta = 581 + entrada;

            var T1 = configuracion.FirstOrDefault(x => x.IDParametro == idAnadirT1);
            var Tcarde = configuracion.FirstOrDefault(x => x.IDParametro == idTCarde);
            var accion = configuracion.FirstOrDefault(x => x.IDParametro == idAccion);
            var modo = configuracion.FirstOrDefault(x => x.IDParametro == idModoFuncionalidad);
            var lectura = configuracion.FirstOrDefault(x => x.IDParametro == idLeerTarjeta);
            // If any of the five IDs is already present, the method returns without adding
            // anything. An input that already has settings is never partly overwritten.
            if (T1 != null || Tcarde != null || accion != null || modo != null || lectura != null)
                return;

            // Entries are added one by one as each value is read. If the array holds only three
            // values, three entries are added before index 3 throws.
            T1 = new ParConfig(idAnadirT1, valorConfiguracion[0].ToString());
            configuracion.Add(T1);

            Tcarde = new ParConfig(idTCarde, valorConfiguracion[1].ToString());
            configuracion.Add(Tcarde);

            accion = new ParConfig(idAccion, valorConfiguracion[2].ToString());
            configuracion.Add(accion);

            modo = new ParConfig(idModoFuncionalidad, valorConfiguracion[3].ToString());
            configuracion.Add(modo);

            lectura = new ParConfig(idLeerTarjeta, valorConfiguracion[4].ToString());
            configuracion.Add(lectura);
        }

        #endregion Configurar Entradas

        #region Configurar Perifericos
        /// <summary>
        /// Stores the serial number for one peripheral slot as parameter 1301 + posicion, so
        /// position 2 becomes ID 1303. There is no duplicate check: calling this twice for the same
        /// position adds two entries.
        /// </summary>
        private void ConfigurarPosicionPeriferico(List<ParConfig> newConfiguracionSW, int posicion, String numeroSerie)
        {
            ParConfig pSerie = new ParConfig();
            int value = 1301 + posicion;
            pSerie.IDParametro = value;
            pSerie.Valor = numeroSerie;
            newConfiguracionSW.Add(pSerie);
        }
        #endregion Configurar Perifericos
        #region Comunicacion Interfaz
        //Avisa a la Interfaz que este terminal ha sido relleno
        public void InterfazSetTerminal()
        {
            ServicioConfiguracion.InterfazSetTerminal(this);
        }

        public void InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje tipo, UInt32 idMensaje, string texto)
        {
            // Each message is tagged with this terminal's Identificador and DireccionMAC, so the
            // interface can tell terminals apart.
            ServicioConfiguracion.MensajeTexto(tipo, idMensaje, Identificador, DireccionMAC, texto);
        }
        public void InterfazMensajeUDP(FServicioConfiguracionIP.TipoMensaje tipo, UInt32 idMensaje, bool enviado, string descripcion, byte[] buffer)
        {
            ServicioConfiguracion.InterfazMensajeUDP(tipo, idMensaje, Identificador, DireccionMAC, enviado, descripcion, buffer);
        }

        #endregion

        #region Mensajes UDP

        /// <summary>
        /// Returns true at once if nothing has been sent yet. Otherwise it compares the time
        /// elapsed since the last send with the current random interval. For example, with an
        /// interval of 3000 ms, a send made 1200 ms ago gives false, and one made 3000 ms or more
        /// ago gives true.
        /// </summary>
        private bool ReenviarMensajeUDP()
        {
            bool reenviar = true;
            if (!_FechaUltimoEnvioUDP.HasValue)
                return reenviar;
            // UtcNow matches the stamps set by the send methods, so changes to local time do not
            // shift the comparison.
            reenviar = ((DateTime.UtcNow - _FechaUltimoEnvioUDP.Value).TotalMilliseconds >= _NumMiliSegundosReenvioUDP);
            if (reenviar)
            {
                // A new interval is drawn only when a resend is allowed. While a wait is being
                // measured, its length does not change.
                _NumMiliSegundosReenvioUDP = _Aleatorio.Next(_NumMiliSegundosMinReenvioUDP, _NumMiliSegundosMaxReenvioUDP);
            }
            return reenviar;
        }

        public void UDPSolicitarParametrosRed()
        {
            // The time is stamped before the send and whatever its result. A failed send therefore
            // also waits a full interval before a resend wrapper tries again.
            _FechaUltimoEnvioUDP = DateTime.UtcNow;
            if (ServicioConfiguracion.UDPSolicitarParametrosRed(Identificador, DireccionMAC))
            {
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 0x1677566, "Solicitados los parametros de red al terminal");
            }
            else
            {
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0x1677566, "Error solicitando los parametros de red al terminal.Consulta ");
            }
        }

        /// <summary>
        /// Calling this on every tick sends at most once per random interval. Between sends it does
        /// nothing.
        /// </summary>
        public void UDPReenviarSolicitudParametrosRed()
        {
            if (!ReenviarMensajeUDP())
                return;
            UDPSolicitarParametrosRed();
        }

        public void UDPEnviarReset()
        {
            // All send methods share _FechaUltimoEnvioUDP. Sending a reset therefore also delays
            // any resend wrapper called afterwards, even one for a different request.
            _FechaUltimoEnvioUDP = DateTime.UtcNow;
            if (ServicioConfiguracion.UDPEnviarReset(Identificador, DireccionMAC))
            {
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 0x607566, "Enviado RESET al terminal");
            }
            else
            {
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0x9609969, "Error enviando RESET al terminal");
            }
        }

        public void UDPSolicitarHora()
        {
            _FechaUltimoEnvioUDP = DateTime.UtcNow;
            if (ServicioConfiguracion.UDPSolicitarHora(Identificador, DireccionMAC))
            {
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 0x8860756, "Solicitada la hora al terminal");
            }
            else
            {
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0x1860752, "Error solicitando la hora al terminal");
            }
        }

        public void UDPSolicitarVersion()
        {
            _FechaUltimoEnvioUDP = DateTime.UtcNow;
            if (ServicioConfiguracion.UDPSolicitarVersion(Identificador, DireccionMAC))
            {
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 0x9a8cdae0, "Solicitada la version del firmware al terminal");
            }
            else
            {
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0xf909aae0, "Error solicitando la versión del firmware al terminal");
            }
        }

        public void UDPReenviarSolicitudVersion()
        {
            if (!ReenviarMensajeUDP())
                return;
            UDPSolicitarVersion();
        }

        /// <summary>
        /// Sends the BDDireccionIP, BDMascaraRed and BDGateway values held on this terminal, so
        /// these must be filled before this is called.
        /// </summary>
        public void UDPEnviarParametrosRed()
        {
            _FechaUltimoEnvioUDP = DateTime.UtcNow;
            if (ServicioConfiguracion.UDPEnviarParametrosRed(Identificador, DireccionMAC, BDDireccionIP, BDMascaraRed, BDGateway))
            {
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 0x13c08274, "Enviados los parametros de red");
            }
            else
            {
                InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0x23c08273, "Error enviando los parámetros de red");
            }
        }

        /// <summary>
        /// The same shared timer applies: a recent request of another kind can postpone this
        /// resend.
        /// </summary>
        public void UDPReenviarParametrosRed()
        {
            if (!ReenviarMensajeUDP())
                return;
            UDPEnviarParametrosRed();
        }

        public void UDPReenviarSolicitudHora()
        {
            if (!ReenviarMensajeUDP())
                return;
            UDPSolicitarHora();
        }
        #endregion Mensajes UDP
        #region Maquina Estados
        /// <summary>
        /// The constructor here does not set EstadoActivo. This method, or ActivarEstadoInicial,
        /// must run before UDPMensajeRecibido or MetodoPeriodido, both of which call through
        /// EstadoActivo.
        /// </summary>
        public void Iniciar()
        {
            EstadoActivo = EstadoInicial;
            EstadoActivo.Activar();
            
        }

        /// <summary>
        /// Looks up the registered state of the given type. If none is found, nothing happens.
        /// Marking a state sets its reason to a manual check; it does not change which state is
        /// active.
        /// </summary>
        private void MarcarPendienteEstado(Type tipo)
        {
            IEstadoTerminalIP estado = GetEstado(tipo);
            if (estado != null)
                estado.MotivoEstadoTerminal = IEstadoTerminalIP.TipoMotivoEstadoTerminal.ComprobacionManual;
        }
        public void MarcarPendienteEstadoGestionarParametrosRed()
        {
            MarcarPendienteEstado(typeof(EstadoGestionarParametrosRed));
        }
        public void MarcarPendienteEstadoGestionarConfiguracion()
        {
            MarcarPendienteEstado(typeof(EstadoGestionarConfiguracion));
        }
        public void MarcarPendienteEstadoGestionarMotivosCodificacion()
        {
            MarcarPendienteEstado(typeof(EstadoGestionarMotivosCodificacion));
        }
        public void MarcarPendienteEstadoDeshabilitado()
        {
            MarcarPendienteEstado(typeof(EstadoDeshabilitado));
        }
        public void MarcarPendienteEstadoGestionarAgenda()
        {
            MarcarPendienteEstado(typeof(EstadoGestionarAgenda));
        }
        /// <summary>
        /// Images map to the screensaver state, so this marks EstadoConfigurarSalvapantallas.
        /// </summary>
        public void MarcarPendienteEstadoGestionarImagenes()
        {
            MarcarPendienteEstado(typeof(EstadoConfigurarSalvapantallas));
        }

        public void MarcarPendienteEstadoActualizarFuncionesTrabajadores()
        {
            MarcarPendienteEstado(typeof(EstadoActualizarFuncionesTrabajadores));
            
        }
        public void MarcarPendienteEstadoGestionarUCR()
        {
            MarcarPendienteEstado(typeof(EstadoGestionarUCR));
        }

        public void MarcarPendienteEstadoGestionarClientes()
        {
            MarcarPendienteEstado(typeof(EstadoGestionarClientes));
        }
        public void MarcarPendienteEstadoGestionarVersionFirmware()
        {
            MarcarPendienteEstado(typeof(EstadoGestionarVersionFirmware));
        }





        public void ActualizarTerminalMemoria()
        {
            ServicioConfiguracion.ActualizarTerminalMemoria(Identificador);
        }

        /// <summary>
        /// The bytes are not parsed here; how a datagram is handled depends on the state that is
        /// active when it arrives.
        /// </summary>
        public void UDPMensajeRecibido(byte[] bRecepcion)
        {
            EstadoActivo.UDPMensajeRecibido(bRecepcion);
        }

        #endregion Maquina Estados

        #region Metodo periodico
        private void ActualizacionPeriodicaEstadoComprobaciones()
        {
        }

        /// <summary>
        /// The active state's periodic work runs on every call, whether or not the configuration
        /// period check passes.
        /// </summary>
        public void MetodoPeriodido()
        {
            if (DentroPeriodoConfiguracion())
                ActualizacionPeriodicaEstadoComprobaciones();
            EstadoActivo.MetodoPeriodico();
        }

        #endregion Metodo periodico

        #region ==============================MetodosDeConfiguracion=======================
        /// <summary>
        /// Builds one instance of each state, all bound to this terminal. The initial state is kept
        /// in its own field and is not added to Estados. EstadoReposo is both added to the list and
        /// kept in its own field.
        /// </summary>
        private void InicializarMaquinaEstados()
        {
            Estados = new List<IEstadoTerminalIP>() ;
            
            EstadoInicial = new EstadoInicial(this);

            Estados.Add(EstadoReposo = new EstadoReposo(this));
            Estados.Add(new EstadoGestionarParametrosRed(this));
            // The firmware state is held in a local variable so its handler can be subscribed to
            // OnEnviadoFirmware below.
            var GestionVersiones = new EstadoGestionarVersionFirmware(this);
            Estados.Add(GestionVersiones);
            Estados.Add(new EstadoGestionarConfiguracion(this));
            Estados.Add(new EstadoGestionarTarjetas(this));
            Estados.Add(new EstadoActualizarFuncionesTrabajadores(this));
            Estados.Add(new EstadoGestionarUCR(this));
            Estados.Add(new EstadoError(this));
            Estados.Add(new EstadoDeshabilitado(this));
            Estados.Add(new EstadoReiniciar(this));
            Estados.Add(new EstadoReconfigurar(this));
            Estados.Add(new EstadoGestionarMotivosCodificacion(this));
            Estados.Add(new EstadoGestionarClientes(this));
            Estados.Add(new EstadoGestionarAgenda(this));
            Estados.Add(new EstadoConfigurarSalvapantallas(this));
            // Subscribing during construction puts the handler in place before any firmware result
            // can be raised through AsyncEnviadoFirmware.
            this.OnEnviadoFirmware += new EnviadoFirmware(GestionVersiones.EnviadoFirmware);

        }

        private void ActivarEstadoInicial()
        {
            EstadoActivo = EstadoInicial;
            EstadoActivo.Activar();
        }
        #endregion
        #region ==============================MetodosDeComunicacionEstados=======================

        /// <summary>
        /// Passes this terminal's BDDireccionIP and Modelo to the service and returns the service's
        /// answer unchanged.
        /// </summary>
        public Boolean IniciarEnvioFirmware()
        {
            return ServicioConfiguracion.IniciarActualizacionFirmware(BDDireccionIP, Modelo);
        }

        public delegate void EnviadoFirmware(String resultado);

        public event EnviadoFirmware OnEnviadoFirmware;
        /// <summary>
        /// Raises OnEnviadoFirmware with the result string and skips the call when no handler is
        /// attached. With the subscription made in InicializarMaquinaEstados, the result reaches
        /// the firmware state.
        /// </summary>
        public void AsyncEnviadoFirmware(string resultado)
        {
            if (OnEnviadoFirmware!=null)
            OnEnviadoFirmware(resultado);
        }

        #endregion

        #region Contenidos
        /// <summary>
        /// Each content getter here passes straight through to the service. Only GetUCRs passes
        /// this terminal's Identificador; the other getters take no terminal argument.
        /// </summary>
        public List<InfoTarjeta> GetTarjetas()
        {
            return ServicioConfiguracion.GetTarjetas();
        }

        internal List<FuncionTrabajadorConfigurada> GetFuncionesTrabajadoresConfiguradas()
        {
            return ServicioConfiguracion.GetFuncionesTrabajadores();
        }

        public List<InfoUCR> GetUCRs()
        {
            return ServicioConfiguracion.GetUCR(Identificador);
        }

        public List<InfoPIN> GetPines()
        {
            return ServicioConfiguracion.GetPines();
        }
        public List<MotivoPadreConfigurado> GetMotivosConfiguracion()
        {
            return ServicioConfiguracion.GetMotivosCodificacionEnMemoria(); 
        }
        #endregion

        #region Comprobacion motivos

        #region ReiniciarValoresConfiguracionHW
        /// <summary>
        /// Gathers into _VolverConfiguracionFabrica the old parameters that are missing from
        /// _NewConfiguracionSW, in four ID groups. Input and action parameters are queued using
        /// their entry from _ConfiguracionDefectoHW. Interlock parameters and those from 30000 to
        /// 32999 are queued as the old entry itself. A missing default is reported and the run
        /// continues.
        /// </summary>
        private void ReiniciarValoresNoConfiguradosSW()
        {
            //Parámetros de las entradas de la configuración antigua que no vengan en la configuración Calculada.
            foreach (ParConfig oldParametro in _OldConfiguracionSW.Where(x => (x.IDParametro >= 501 && x.IDParametro <= 512) ||
                                                                                (x.IDParametro >= 521 && x.IDParametro <= 532) ||
                                                                                (x.IDParametro >= 541 && x.IDParametro <= 552) ||
                                                                                (x.IDParametro >= 561 && x.IDParametro <= 572) ||
                                                                                (x.IDParametro >= 581 && x.IDParametro <= 592)).OrderBy(x => x.IDParametro))
            {
                // The input ranges 501–512 up to 581–592 match the IDs built by
                // ConfigurarEntradaTerminal for inputs 0 to 11. For example, 512 is 501 + 11.
                if (_NewConfiguracionSW.FirstOrDefault(x => x.IDParametro == oldParametro.IDParametro) == null)
                {
                    // The value queued is the hardware default, not the old value, so the input
                    // returns to its default setting.
                    var elemento = _ConfiguracionDefectoHW.FirstOrDefault(x => x.IDParametro == oldParametro.IDParametro);
                    if (elemento == null)
                    {
                        // Two messages are sent: an error, then a note that configuration goes on
                        // without a default for this ID.
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0x45d10d88, String.Format("El parámetro {0} debe tomar su valor por defecto y no tiene asignado uno", oldParametro.IDParametro));
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 0x45d10d88, "Continua el proceso de configuración sin dar valor por defecto a ese parametro");
                    }
                    else
                    {
                        _VolverConfiguracionFabrica.Add(elemento);
                    }
                }
            }

            //Marcar para borrar los interbloqueos de tipo 2.
            foreach (ParConfig oldParametro in _OldConfiguracionSW.Where(x =>
                (33000 <= x.IDParametro && x.IDParametro <= 33016) ||
                (33051 <= x.IDParametro && x.IDParametro <= 33066) ||
                (33100 <= x.IDParametro && x.IDParametro <= 33116) ||
                (10 == x.IDParametro)
                ))
            {
                // For this group no default is looked up. The old ParConfig object itself is added
                // as it is.
                if (_NewConfiguracionSW.FirstOrDefault(x => x.IDParametro == oldParametro.IDParametro) == null)
                {
                    _VolverConfiguracionFabrica.Add(oldParametro);
                }
            }

            //Todos los parámetros accesibles desde el parámetro 30.000. Se actualizan todos.
            foreach (ParConfig oldParametro in _OldConfiguracionSW.Where(x => x.IDParametro >= 30000 && x.IDParametro < 33000))
            {
                // Every ID from 30000 to 32999 follows the same rule. IDs of 33000 and above
                // belong to the interlock group above.
                if (_NewConfiguracionSW.FirstOrDefault(x => x.IDParametro == oldParametro.IDParametro) == null)
                {
                    _VolverConfiguracionFabrica.Add(oldParametro);
                }
            }


            // Action parameters come in two blocks of 64 IDs, 1601–1664 and 1701–1764. Like the
            // inputs, a missing one is replaced with its hardware default.
            foreach (ParConfig oldConfiguracion in _OldConfiguracionSW.Where(x => (1601 <= x.IDParametro && x.IDParametro <= 1664)||
                                                                                        (1701 <= x.IDParametro && x.IDParametro <= 1764)))
            {
                if (_NewConfiguracionSW.FirstOrDefault(x => x.IDParametro == oldConfiguracion.IDParametro) == null)
                {
                    var elemento = _ConfiguracionDefectoHW.FirstOrDefault(x => x.IDParametro == oldConfiguracion.IDParametro);
                    if (elemento == null)
                    {
                        // Maps either block back to an action number from 1 to 64. For example,
                        // 1612 gives 12, and 1712 gives 112, which becomes 12 after subtracting
                        // 100.
                        int adr = oldConfiguracion.IDParametro - 1600;
                        if (adr > 100)
                            adr -= 100;
                        // Only an error is reported here, with no follow-up message, and nothing
                        // is queued for this action.
                        InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 0x128846ba, String.Format("Revisar en la WEB de la placa la configuracion de la acción {0}.No se elimina porque no se ha podido acceder al valor por defecto ", adr));                        
                    }
                    else
                    {
                        _VolverConfiguracionFabrica.Add(elemento);
                    }
                }
            }
        }

        #endregion
        #endregion
    }
}
#endregion Contenidos
