/*
 * Runs one telephone switch connection and, unless billing is SoloInterna, a periodic tariff
 * download, each on its own thread. Conectar starts Thread_Proceso, which builds the switch object
 * through the factory, keeps it connected with five-second retries and repeatedly runs its
 * BucleComunicacion. Thread_DescargaTarifas checks every two seconds and, when due, pulls tariffs
 * from a remote MySQL server into the local database. Desconectar stops both threads by setting
 * _Finalizar, and _Estado decides whether Conectar may start again. Log messages from the switch
 * and from both threads go to NotificadorLog.
 */
using System;
using System.Linq;
using BD;
using System.Threading;
using PGNucleo;
using PAComun;
using PAComun.Clases;
using PAComun.Clases.ServicioTarificacionTelefonica;
using PAComun.ServicioTelefonia;
using PAComun.TarificacionTelefonica;
using PGNucleo.Clases.Patrones;

namespace Servicio_TarificacionTelefonica
{
    public class ProcesamientoCentralita
    {
        /// <summary>
        /// Connection state. Conectar only proceeds from SinConexion, and the Thread_Proceso loop
        /// ends on SinConexionParamError.
        /// </summary>
        private enum EstadoConexion
        {
            SinConexion,

            SinConexionParamError,
            Conectando,
            Conectado,
            Desconectando
        }

        private EstadoConexion _Estado;
        private Thread _HebraProceso = null;
        private Thread _HebraDescargaTarifas = null;
        /// <summary>
        /// Thread_Proceso creates this from the factory. Desconectar uses it only when _Estado is
        /// Conectado, and that state is set after creation.
        /// </summary>
        CentralitaTelefonica _Centralita;

        ConfiguracionServicioTarificacion _Configuracion = null;

        public ConfiguracionServicioTarificacion Configuracion
        {
            get { return _Configuracion; }
            set { _Configuracion = value; }
        }

        /// <summary>
        /// Stop flag shared by the threads. Conectar and Desconectar write it, and both worker
        /// threads check it between steps.
        /// </summary>
        bool _Finalizar = false;

        NotificadorInterfaz _NotificadorLog = null;
        internal NotificadorInterfaz NotificadorLog
        {
            get { return _NotificadorLog; }
            set { _NotificadorLog = value; }
        }

        /// <summary>
        /// Does nothing if a connection is already active or no configuration is set. The tariff
        /// thread is created only when billing is not SoloInterna.
        /// </summary>
        public void Conectar()
        {
            if (_Estado != EstadoConexion.SinConexion)
                return;

            if (_Configuracion == null)
                return;

            // Threads from an earlier connection must have ended before _Finalizar is reset.
            if (_HebraProceso != null)
                _HebraProceso.Join();
            if (_HebraDescargaTarifas != null)
                _HebraDescargaTarifas.Join();

            _Finalizar = false;

            _HebraProceso = new Thread(Thread_Proceso);
            _HebraProceso.Name = this.GetType().ToString();
            _HebraProceso.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
            _HebraProceso.Start();
            if (_Configuracion.Tarificacion != TipoTarificacion.SoloInterna)
            {
                _HebraDescargaTarifas = new Thread(Thread_DescargaTarifas);
                _HebraDescargaTarifas.Name = this.GetType().ToString();
                _HebraDescargaTarifas.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
                _HebraDescargaTarifas.Start();
            }
        }

        /// <summary>
        /// Waits at most two seconds per thread, so a thread in a long wait or download may still
        /// be running when this returns. The next Conectar joins it without a timeout. The switch
        /// is closed here only if the process thread had reached Conectado.
        /// </summary>
        public void Desconectar()
        {
            _Finalizar = true;
            if (_HebraProceso != null)
                _HebraProceso.Join(2000);
            if (_HebraDescargaTarifas != null)
                _HebraDescargaTarifas.Join(2000);
            if (_Estado == EstadoConexion.Conectado)
            {
                _Estado = EstadoConexion.Desconectando;
                _Centralita.Desconectar();
                _NotificadorLog.InsertarMensajeLog(Properties.Resources.Centralitas_ConexionConLaCentralitaCerrada, false);
            }
            _Estado = EstadoConexion.SinConexion;
        }
        /// <summary>
        /// Forwards log events to the notifier. _NotificadorLog is used without a null check, so it
        /// must be assigned before connecting.
        /// </summary>
        private void _Centralita_EventoLog(string mensaje, bool mostrarSiempre)
        {
            _NotificadorLog.InsertarMensajeLog(mensaje, mostrarSiempre);
        }


        void Thread_Proceso(Object param)
        {
            try
            {
                using (BDDataContext Modelo = new BDDataContext())
                {
                    CreadorFactory factory = new CreadorFactory();
                    factory.Initialize();
                    _Centralita = (CentralitaTelefonica)factory.CrearObjetoFactory(_Configuracion.Centralita);
                    _Centralita.Configuracion = _Configuracion;
                    _Centralita.EventoLog += new CentralitaTelefonica.Delegate_EventoLog(_Centralita_EventoLog);
                    //Leemos el tamaño de las extensiones de habitación
                    try
                    {
                        // The room extension length comes from the configuration of the service
                        // with ID 3. If the lookup or the cast fails, the error is logged and the
                        // switch keeps whatever length it already had.
                        var _ConfiguracionTelefonia = (ConfiguracionServicioTelefonia)Modelo.PGT_Servicios.FirstOrDefault(x => x.ID == 3).LeerConfiguracion();
                        _Centralita.TamañoExtensionesHabitacion = _ConfiguracionTelefonia.DigitosHabitacion;
                    }
                    catch
                    {
                        _Centralita_EventoLog(Properties.Resources.Servicio_TarificacionTelefonica_ErrorLeyendoElTamanoDeLasExtensionesDeHabitaci_Etc, true);
                    }
                    while (_Estado != EstadoConexion.SinConexionParamError && !_Finalizar)
                    {
                        if (_Estado != EstadoConexion.Conectado)
                        {
                            _Estado = EstadoConexion.Conectando;
                            // Retries Conectar(0) every five seconds until it succeeds or a stop
                            // is requested. A stop returns at once, which disposes Modelo.
                            while (!_Finalizar)
                            {
                                try
                                {
                                    _Centralita.Conectar(0);
                                    _Centralita_EventoLog(Properties.Resources.Centralitas_ConexionEstablecidaConLaCentralita, true);
                                    break;
                                }
                                catch (Exception ex)
                                {
                                    _Centralita_EventoLog("***" + Properties.Resources.Servicio_TarificacionTelefonica_ErrorAlConectarConLaCentralita + "***: " + ex.Message, true);
                                    Thread.Sleep(5000);
                                }
                            }
                            if (_Finalizar)
                                return;

                            _Estado = EstadoConexion.Conectado;
                        }

                        if (_Estado == EstadoConexion.Conectado)
                        {
                            try
                            {
                                // An exception from a communication pass or from the wait closes
                                // the switch and resets the state, so the next iteration
                                // reconnects.
                                _Centralita.BucleComunicacion();
                                Thread.Sleep(_Centralita.TiempoEsperaBucle);
                            }
                            catch
                            {
                                _Centralita.Desconectar();
                                _Estado = EstadoConexion.SinConexion;
                                _Centralita_EventoLog(Properties.Resources.Centralitas_ConexionConLaCentralitaCerrada, false);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception that escapes the loop ends this thread. It is only written to the
                // error log, and no reconnection follows.
                PGLog.LogError("Error en el procesamiento de la centralita", ex);
            }
        }

        void Thread_DescargaTarifas(Object param)
        {
            // Starting at the current time makes the first download run on the first pass.
            DateTime ProxBusquedaTarifas = DateTime.Now;

            while (!_Finalizar)
            {
                if (DateTime.Now > ProxBusquedaTarifas)
                {
                    try
                    {
                        // A missing prefix or download user aborts this attempt. The catch below
                        // logs the message.
                        if (String.IsNullOrEmpty(Configuracion.PrefijoInternacional))
                            throw new Exception(Properties.Resources.Servicio_TarificacionTelefonica_NoSePuedenDescargarLasTarifasHastaQueSeHayaCon_Etc);
                        if (Configuracion.Tarificacion != TipoTarificacion.SoloInterna)
                            if (String.IsNullOrEmpty(Configuracion.UsuarioDescargas))
                                throw new Exception(Properties.Resources.NoHaIntroducidoElOperadorParaDescargarTarifasRelleneEstaInformacionEnLaConfiguracionDelServicio);
                        
                        //Conectamos al servidor remoto de tarifas
                        ConexionMySql Conexion = new ConexionMySql();
                        if (!Conexion.Conectar("tarifas.example", "DB_NAME_PLACEHOLDER", "DB_USER_PLACEHOLDER", "DB_PASSWORD_PLACEHOLDER"))
                            throw new Exception(Properties.Resources.Servicio_TarificacionTelefonica_ErrorConectandoAlServidorRemotoParaComprobarSi_Etc);


                        //Descargamos las nuevas tarifas
                        string MensajeError;
                        BDDataContext Modelo = new BDDataContext();
                        // The highest stored IDVersionRemota goes to DescargarTarifas along with
                        // the prefix and credentials. A null result is treated as failure, and
                        // MensajeError becomes the logged message.
                        int? MaxVersion = Modelo.TAR_VersionTarifaTiempos.Select(x => x.IDVersionRemota).Max();
                        var OperadoresLista = Conexion.DescargarTarifas(MaxVersion, Configuracion.PrefijoInternacional, Configuracion.UsuarioDescargas, Configuracion.PasswordDescargas, out MensajeError);
                        if (OperadoresLista == null)
                            throw new Exception(MensajeError);
                        _Centralita_EventoLog(Properties.Resources.Servicio_TarificacionTelefonica_DescargandoNuevasTarifasTelefonicasTarifasDesc_Etc + OperadoresLista.Count().ToString(), true);
                        foreach (var RegOperador in OperadoresLista)
                        {
                            var Operador = RegOperador.Value;

                            //Miramos si ya hay una tarifa para esa fecha y la eliminamos
                            try
                            {
                                // A stored version for the same remote operator and application
                                // date is deleted first, so the new version replaces it. Errors in
                                // this step are ignored.
                                var OldVersion = Modelo.TAR_VersionTarifaTiempos.FirstOrDefault(x => x.TAR_Operador.IDOperadorRemoto == Operador.IDRemoto && Operador.Version.FechaAplicación == x.TAR_VersionTarifa.FechaAplicacion);
                                if (OldVersion != null)
                                    OldVersion.EliminarElemento(Modelo); 
                            }
                            catch { }

                            //Agregamos los nuevos valores
                            var NuevaVersion = Operador.CrearVersionTarifa(RegOperador.Key);

                            //Buscamos si ya existe el operador, si no metemos el que acabamos de crear
                            var Oper = Modelo.TAR_Operadors.FirstOrDefault(x => x.IDOperadorRemoto == NuevaVersion.TAR_VersionTarifaTiempo.TAR_Operador.IDOperadorRemoto);
                            // Reusing the local operator with the same IDOperadorRemoto attaches
                            // the new version to it instead of adding the newly built operator.
                            if (Oper != null)
                                NuevaVersion.TAR_VersionTarifaTiempo.TAR_Operador = Oper;

                            Modelo.TAR_VersionTarifas.InsertOnSubmit(NuevaVersion);
                            // Changes are saved one operator at a time. If a later operator fails,
                            // earlier ones stay saved and the rest wait for the next scheduled
                            // attempt.
                            Modelo.SubmitChanges();
                        
                            _Centralita_EventoLog(String.Format(Properties.Resources.Servicio_TarificacionTelefonica_SeHaDescargadoUnaTarifaDelOperador0QueAplicaAP_Etc, Operador.Nombre, Operador.Version.FechaAplicación.ToShortDateString()), true);
                        }
                    }
                    catch (Exception ex)
                    {
                        _Centralita_EventoLog(ex.Message, true);
                        PGLog.LogError("Error actualizando las tarifas", ex);
                    }
                    //Agregamos el tiempo para la próxima descarga
                    if (String.IsNullOrEmpty(Configuracion.PrefijoInternacional))
                    {
                        ProxBusquedaTarifas = DateTime.Now.AddMinutes(5);
                    }
                    else
                    {
                        //Calculamos la nueva fecha
                        int ParametroHorasBusqueda;
                        if (_Configuracion.TipoTiempoBusquedaTarifas == TiempoBusqueda.MinutosHoras)
                            ParametroHorasBusqueda = 1;
                        else
                            ParametroHorasBusqueda = 24;
                        ProxBusquedaTarifas = DateTime.Now.AddHours(_Configuracion.BusquedaTarifas * ParametroHorasBusqueda);
                    }
                    _Centralita_EventoLog(Properties.Resources.Servicio_TarificacionTelefonica_FechaDeLaProximaDescargaDeTarifas + ": " + ProxBusquedaTarifas.ToString(), true);
                }
                Thread.Sleep(2000);
            }
        }
    }
}
