using BD;
using MySql.Data.MySqlClient;
using PAComun;
using PAComun.ConfiguracionRecursosXML;
using PAComun.ServicioIntegracionMatrix;
using PGNucleo;
using Servicio_IntegracionMatrix.Properties;
using System;
using System.Collections.Generic;
using System.Data.Linq.SqlClient;
using System.Linq;

namespace Servicio_IntegracionMatrix
{
    //*********************************************************************************************************
    // CLASE Servicio_IntegracionMatrix
    //*********************************************************************************************************
    /// <summary>
    /// Clase para gerenciar el servicio de integración con el concentrador Matrix
    /// </summary>
    public class Servicio_IntegracionMatrix : PGServicio
    {
        //-----------------------------------------------------------------------------------------------------
        // CLASE LecturaTarjeta
        //-----------------------------------------------------------------------------------------------------
        /// <summary>
        /// Clase para guardar los datos de las lecturas recientes de un activo
        /// </summary>
        private class LecturaTarjeta
        {
            /// <summary>
            /// Numero de serie del concentrador
            /// </summary>
            public string NumeroSerie;
            /// <summary>
            ///  Código de la tarjeta casi siempre, pero puede ser una TAG u otro activo
            /// </summary>
            public string CodigoTarjeta;
            /// <summary>
            /// Hora UTC de la lectura
            /// </summary>
            public DateTime FechaLectura;
            /// <summary>
            /// Zona con control de presencia en la que se está
            /// </summary>
            public int IdZona;
        }

        /// <summary>
        /// Servicio que me controla los canales por los que me mandan la información. Es un Listener
        /// </summary>
#pragma warning disable IDE1006 // Naming Styles
        private ObjetoSincronizarConcentrador _ObjSincronizacion;
#pragma warning restore IDE1006 // Naming Styles

        /// <summary>
        /// Generador de traza de eventos
        /// </summary>
#pragma warning disable IDE1006 // Naming Styles
        private NotificadorInterfaz _Notificador;
#pragma warning restore IDE1006 // Naming Styles
        /// <summary>
        /// Lista de conexiones TCP con concentradores IP
        /// </summary>
        private List<ClienteTCP> _ListaClientesTCP;
        /// <summary>
        /// Temporizador para comprobar los datos de conexión
        /// </summary>
        private System.Timers.Timer _Temporizador;
        /// <summary>
        /// Indica que el temporizador no debe volver a arrancarse
        /// </summary>
        private bool _Detenido;
        /// <summary>
        /// Bloqueo para arrancar o detener el temporizador
        /// </summary>
        private readonly object _BloqueoTemporizador = new object();
        /// <summary>
        /// Número de segundos para operaciones de sincronización
        /// </summary>
        private int _SegundosComprobacion = 120;
        /// <summary>
        /// Acumulador de segundos desde la última operación de sinconización
        /// </summary>
        private int _CuentaSegundos = 0;
        /// <summary>
        /// Puerto de conexion TCP con concentradores IP
        /// </summary>
        private int _PuertoTCP = 16666;

        /// <summary>
        /// Valor que indica que el perfil de la visita se elimina al entregar la tarjeta
        /// </summary>
        private const int ELIMINAR_PERFIL_AL_ENTREGAR_TARJETA = -1;
        /// <summary>
        /// Valor que indica que el perfil de la visita se elimina al salir
        /// </summary>
        private const int ELIMINAR_PERFIL_AL_SALIR = -10;

        /// <summary>
        /// Lista de las lecturas últimas de iun acceso
        /// </summary>
        private List<LecturaTarjeta> _LecturasTarjeta;
        /// <summary>
        /// Número de segundos que tienen que pasar para registrar una nueva localización de una persona
        /// </summary>
        private int _NumSegundosLocalizacion = 20;

        /// <summary>
        /// Identificador único del servicio
        /// </summary>
        public override int IDServicio
        {
            get { return (int)Servidor.TipoServicioIntegracion.NX04102; }
        }

        /// <summary>
        /// Nombre del servicio
        /// </summary>
        public override string Nombre
        {
            get { return Properties.Resources.Servicio_IntegracionMatrix_ServicioDeIntegracionNX0410; }
        }

        /// <summary>
        /// Descripcion del servicio
        /// </summary>
        public override string Descripcion
        {
            get { return Properties.Resources.Servicio_IntegracionMatrix_ServicioQueGestionaLaComunicacionYConfiguracio_Etc; }
        }

        /// <summary>
        /// Imagen del servicio
        /// </summary>
        public override System.Drawing.Image Imagen
        {
            get { return PAComun.Properties.Resources.Servicio_IntergracionMatrix; }
        }

        /// <summary>
        /// Lista de clases de evento que se recibe
        /// </summary>
        public override List<Type> ClasesEventoRecepcion
        {
            get
            {
                return new List<Type>()
                {
                    typeof(PAComun.Clases.PAEvento_RecursoAsignado),
                    typeof(PAComun.Clases.Areas.Servicios.Servicio_IntegracionRoamAlert.EventoTagPulsado),
                };

            }
        }

        /// <summary>
        /// Indica si necesita Licencia para poder gestionar el servicio
        /// </summary>
        public override bool RequiereLicencia
        {
            get { return true; }
        }

        //-----------------------------------------------------------------------------------------------------
        // CLASE VENTANA
        //-----------------------------------------------------------------------------------------------------
        /// <summary>
        /// Clase Ventana 
        /// </summary>
        protected override Type ClaseVentana
        {
            get { return typeof(FServicioMatrix); }
        }

        //-----------------------------------------------------------------------------------------------------
        // CLASE CONFIGURACION
        //-----------------------------------------------------------------------------------------------------
        /// <summary>
        /// Clase de configuración
        /// </summary>
        protected override Type ClaseConfiguracion
        {
            get
            {
                return typeof(PAComun.ServicioIntegracionMatrix.CfgServicioIntegracionMatrix);
            }
        }

        //-----------------------------------------------------------------------------------------------------
        // CONFIGURACIÓN (miConfiguracion)
        //-----------------------------------------------------------------------------------------------------
        /// <summary>
        /// Configuración del servicio
        /// </summary>
        private PAComun.ServicioIntegracionMatrix.CfgServicioIntegracionMatrix miConfiguracion
        {
            get { return (PAComun.ServicioIntegracionMatrix.CfgServicioIntegracionMatrix)Configuracion; }
        }

        //-----------------------------------------------------------------------------------------------------
        // PROCESOS DE GESTIÓN DE EVENTOS OnIniciar
        //-----------------------------------------------------------------------------------------------------
        /// <summary>
        /// Iniciar el servicio
        /// </summary>
        protected override void OnIniciar()
        {
            // Starting again stops the old timer first, so two polling loops do not run over the
            // same connections.
            lock (_BloqueoTemporizador)
            {
                if (_Temporizador != null) _Temporizador.Stop();
                _Detenido = true;
            }

            // The static configuration and notifier of Concentrador are set before the
            // synchronisation object is started, which may depend on them.
            Concentrador.Configuracion = (PAComun.ServicioIntegracionMatrix.CfgServicioIntegracionMatrix)Configuracion;

            _Temporizador = new System.Timers.Timer();
            // The timer does not repeat and is restarted in the finally block of OnTemporizador,
            // so a slow pass can never overlap the next one; the interval is 500 ms.
            _Temporizador.Interval = 500;
            _Temporizador.AutoReset = false;
            _Temporizador.Elapsed += OnTemporizador;

            _Notificador = new NotificadorInterfaz();
            _Notificador.Ventana = Ventana as FServicioMatrix;

            Concentrador.Notificador = _Notificador;

            // Notifico la escritura de la cabecera del servicio
            _Notificador.Evento("", "", "Se inicia el servicio de integración con concentrador");

            //----------------------------------------------------
            // Creo los colectores de los eventos que recibo
            _ObjSincronizacion = new ObjetoSincronizarConcentrador();
            _ObjSincronizacion.OnIniciar(_Notificador);
  
            _ListaClientesTCP = new List<ClienteTCP>();
            // The connections are loaded before the timer starts, so the first pass already has
            // clients to poll.
            ActualizarListaClientesTCP();

            // Activo el temporizador
            lock (_BloqueoTemporizador)
            {
                _Detenido = false;
                _Temporizador.Start();
            }
        }

        /// <summary>
        /// Evento ejecutado por el temporizador despues de medio segundo de activación
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnTemporizador(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // _ListaClientesTCP is null only before OnIniciar has created it; until then the
                // timer does nothing.
                if (_ListaClientesTCP != null)
                {
                    // Recorro la lista de clientes TCP y compruebo el estado de cada conexión
                    foreach (ClienteTCP clienteTCP in _ListaClientesTCP)
                    {
                        //--------------------------------------------------------------------------------------
                        // COMPROBACION DEL ESTADO DE LA CONEXION IP
                        switch (clienteTCP.EstadoConexion)
                        {
                            case ClienteTCP.TipoEstadoConexion.SinConexion:
                                {
                                    try
                                    {
                                        clienteTCP.IniciarConexion();
                                        _Notificador.Evento(clienteTCP.DireccionMAC, clienteTCP.DireccionIP, "Se inicia la conexión en OnTemporizador");
                                    }
                                    catch (Exception ex)
                                    {
                                        // Any failure puts the client back to SinConexion, so the
                                        // next pass tries to connect again.
                                        clienteTCP.EstadoConexion = ClienteTCP.TipoEstadoConexion.SinConexion;
                                        _Notificador.Error(clienteTCP.DireccionMAC, clienteTCP.DireccionIP, "Excepcion iniciando la conexión en OnTemporizador");
                                        _Notificador.Error(clienteTCP.DireccionMAC, clienteTCP.DireccionIP, ex.Message);
                                    }
                                    break;
                                }
                            case ClienteTCP.TipoEstadoConexion.Conectando:
                                {
                                    try
                                    {
                                        clienteTCP.ComprobarEstadoConexion();
                                        if (clienteTCP.EstadoConexion == ClienteTCP.TipoEstadoConexion.Conectado)
                                        {
                                            _Notificador.Evento(clienteTCP.DireccionMAC, clienteTCP.DireccionIP, "Se ha establecido la conexión");
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        clienteTCP.EstadoConexion = ClienteTCP.TipoEstadoConexion.SinConexion;
                                        _Notificador.Error(clienteTCP.DireccionMAC, clienteTCP.DireccionIP, "Excepcion comprobando el estado de la conexión en OnTemporizador");
                                        _Notificador.Error(clienteTCP.DireccionMAC, clienteTCP.DireccionIP, ex.Message);
                                    }
                                    break;
                                }
                            case ClienteTCP.TipoEstadoConexion.Conectado:
                                {
                                    try
                                    {
                                        clienteTCP.ComprobarPing();

                                        string sRecepcion = clienteTCP.Recibir();
                                        if (!string.IsNullOrEmpty(sRecepcion))
                                        {
                                            ProcesarRecepcionIP(clienteTCP, sRecepcion);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        clienteTCP.EstadoConexion = ClienteTCP.TipoEstadoConexion.SinConexion;
                                        _Notificador.Error(clienteTCP.DireccionMAC, clienteTCP.DireccionIP, "Excepcion recibiendo o procesando la información recibidaen OnTemporizador");
                                        _Notificador.Error(clienteTCP.DireccionMAC, clienteTCP.DireccionIP, ex.Message);
                                    }

                                    break;
                                }
                        }
                    }

                    // The counter advances once per pass, about every 500 ms plus the time each
                    // pass takes, so _SegundosComprobacion = 120 passes means the client list is
                    // reloaded roughly once a minute, not every 120 seconds.
                    _CuentaSegundos++;
                    if (_CuentaSegundos >= _SegundosComprobacion)
                    {
                        ActualizarListaClientesTCP();
                        _CuentaSegundos = 0;
                    }

                }
            }
            catch (Exception)
            {

            }
            finally
            {
                // The restart sits in finally so that polling goes on even after an exception,
                // which the outer catch swallows in silence, unless the service has been stopped.
                lock (_BloqueoTemporizador)
                {
                    if (!_Detenido && sender == _Temporizador) _Temporizador.Start();
                }
            }
        }

        //-----------------------------------------------------------------------------------------------------
        // PROCESOS DE GESTIÓN DE EVENTOS OnProcesarEvento
        //-----------------------------------------------------------------------------------------------------
        /// <summary>
        /// Recepción de eventos
        /// </summary>
        protected override void OnProcesarEvento(PGEvento evento)
        {
            try
            {
                //---------------------------------------------------------
                // EVENTOS DE TIMER 1 SEGUNDO
                if (evento is Eventos.PGEvento_Timer1s) return;

                //---------------------------------------------------------
                // EVENTOS DE ASIGNACIÓN DE RECURSOS
                else if (evento is PAComun.Clases.PAEvento_RecursoAsignado)
                {
                    try
                    {
                        ProcesarAsignacionTarjeta(evento as PAComun.Clases.PAEvento_RecursoAsignado);
                    }
                    catch (Exception ex)
                    {
                        _Notificador.Error("", "", "Excepcion procesando la asignación de tarjetas");
                        _Notificador.Error("", "", ex.Message);
                    }
                }
                //---------------------------------------------------------
                // EVENTOS de pulsación de tag de localización
                else if (evento is PAComun.Clases.Areas.Servicios.Servicio_IntegracionRoamAlert.EventoTagPulsado)
                {
                    // The tag number is sent as six uppercase hex digits, so 0x1A2B becomes
                    // "001A2B" in "<PBTL001A2B>".
                    string codigoTAG = (evento as PAComun.Clases.Areas.Servicios.Servicio_IntegracionRoamAlert.EventoTagPulsado).Tag.ToString("X6");
                    // The tag press goes out to every known client, whatever its connection state;
                    // a failure on one client is logged and the rest are still sent.
                    foreach (var cliente in _ListaClientesTCP)
                    {
                        try
                        {
                            cliente.Enviar(string.Format("<PBTL{0}>", codigoTAG));
                            _Notificador.Evento(cliente.DireccionMAC, cliente.DireccionIP, string.Format("Se ha enviado la pulsacion del tag {0}", codigoTAG));
                        }
                        catch (Exception ex)
                        {
                            _Notificador.Error(cliente.DireccionMAC, cliente.DireccionIP, "Excepcion enviando información de la pulsación de un tag");
                            _Notificador.Error(cliente.DireccionMAC, cliente.DireccionIP, ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Notificador.Error("", "", "Excepcion procesando OnProcesarEvento");
                _Notificador.Error("", "", ex.Message);
            }
        }

        //-----------------------------------------------------------------------------------------------------
        // PROCESOS DE GESTIÓN DE EVENTOS OnFinalizar
        //-----------------------------------------------------------------------------------------------------
        /// <summary>
        /// Finaliza el servicio
        /// </summary>
        protected override void OnFinalizar()
        {
            // The timer is stopped before the clients are disconnected so that a new pass does not
            // reconnect them during shutdown.
            lock (_BloqueoTemporizador)
            {
                _Temporizador.Stop();
                _Detenido = true;
            }

            // Finalizar todas las conexiones
            foreach (var cliente in _ListaClientesTCP)
            {
                cliente.Desconectar();
            }

            // Notifico la escritura de la cabecera del servicio
            _Notificador.Evento("", "", "Finaliza el serviciode comunicación con concentradores IP");

            // Eliminar las conexiones a los diferentes dispositivos
            _ObjSincronizacion.OnFinalizar();
        }

        //-----------------------------------------------------------------------------------------------------
        // PROCESOS DE GESTIÓN DE EVENTOS (CREACIÓN DE ALARMAS)
        //-----------------------------------------------------------------------------------------------------
        /// <summary>
        /// Procesa operaciones de control de accesos
        /// </summary>
        /// <param name="eventoRecursoAsignado"></param>
        private void ProcesarAsignacionTarjeta(PAComun.Clases.PAEvento_RecursoAsignado eventoRecursoAsignado)
        {
            //----------------------------------------------------------------------------------
            // Solo trato eventos de asignación de tarjetas. El resto los ignoro
            //----------------------------------------------------------------------------------
            if (eventoRecursoAsignado.IDTipoRecurso != (int)BD.REC_Recurso.Tipo.Asignable_Tarjetas)
            {
                return;
            }

            _Notificador.Evento("", "", "Detectado un paso de tarjeta por un lector especial");

            //----------------------------------------------------------------------------------
            // Solo interesan los que asigna a alguien
            //----------------------------------------------------------------------------------
            if (!eventoRecursoAsignado.IDPersonaActual.HasValue)
            {
                _Notificador.Evento("", "", "No esta asignado a ninguna persona");
                _Notificador.Evento("", "", "No se programan permisos a una visita");
                return;
            }

            //----------------------------------------------------------------------------------
            // Compruebo que el usuario está dado de alta como visitante
            //----------------------------------------------------------------------------------
            using (BD.BDDataContext dbContext = new BD.BDDataContext())
            { 
                VIS_VisitaPersona visita = dbContext.VIS_VisitaPersonas.FirstOrDefault(x => x.IDPersona == eventoRecursoAsignado.IDPersonaActual);
                if (visita == null)
                {
                    _Notificador.Evento("", "", "No esta asignado a ninguna visita");
                    _Notificador.Evento("", "", "No se programan permisos a una visita");
                    return;
                }

                //----------------------------------------------------------------------------------
                // Compruebo que tiene un perfil asignado
                //----------------------------------------------------------------------------------
                _Notificador.Evento("", "", "La tarjeta está asignada una visita");
                if (!visita.PAC_Persona.ACC_Persona.IDPerfil.HasValue)
                {
                    _Notificador.Evento("", "", "La visita no tiene perfil de accesos");
                    _Notificador.Evento("", "", "No se programan permisos a una visita");
                    return;
                }

                //---------------------------------------------------------
                // Buscar la tarjeta del recurso
                //---------------------------------------------------------
                REC_Recurso regTarjeta = dbContext.REC_Recursos.FirstOrDefault(x => x.ID == eventoRecursoAsignado.IDRecurso);
                if (regTarjeta == null)
                {
                    _Notificador.Evento("", "", "ERROR: La tarjeta no tiene asignado un recurso");
                    _Notificador.Evento("", "", "No se programan permisos a una visita");
                    return;
                }

                //--------------------------------------------------------------
                // Obtener la configuración del recurso
                //--------------------------------------------------------------
                string codigoTarjeta = ((Dispositivo_RFID)regTarjeta.LeerConfiguracion()).CodigoRFID;

                //---------------------------------------------------------
                // Buscar los lectores a los que tiene que ir la programación
                //---------------------------------------------------------
                List<string> direccionesIP = new List<string>();
                _Notificador.Evento("", "", string.Format("Se van a programar los permisos de accesos de la tarjeta {0} asignada a una visita", codigoTarjeta));

                // The target controllers are the parents of each door station or reader in the
                // visitor's profile, taken only from clients currently in _ListaClientesTCP, and
                // each IP is listed once even when several readers share a controller.
                foreach (var perfilPermiso in visita.PAC_Persona.ACC_Persona.ACC_Perfil.ACC_Perfil_Recursos)
                {
                    //-----------------------------------------------
                    // Solo interesan los portero y los lectores
                    //-----------------------------------------------
                    if ((perfilPermiso.REC_Recurso.IDTipoRecurso == (int)REC_Recurso.Tipo.PL3000_Portero) ||
                        (perfilPermiso.REC_Recurso.IDTipoRecurso == (int)REC_Recurso.Tipo.PL3000_Lector) ||
                        (perfilPermiso.REC_Recurso.IDTipoRecurso == (int)REC_Recurso.Tipo.NX0120))
                    {
                        // Buscar el recurso padre
                        REC_Recurso recursoPadre = perfilPermiso.REC_Recurso.IDRecursoPadreREC_Recurso;
                        if (recursoPadre != null)
                        {
                            // Buscar el cliente TCP para enviarle información
                            ClienteTCP client = _ListaClientesTCP.FirstOrDefault(x => x.Identificador == recursoPadre.ID);
                            // Comprobar que no está entre los clientes TCP que voy a notificar
                            if (client != null && direccionesIP.FirstOrDefault(x => x == client.DireccionIP) == null)
                            {
                                // Anadir a la lista
                                direccionesIP.Add(client.DireccionIP);
                            }
                        }
                    }
                }

                TarjetaAccHX tarjeta = new TarjetaAccHX();
                tarjeta.Identificador = eventoRecursoAsignado.IDRecurso;
                tarjeta.Codigo = codigoTarjeta;
                tarjeta.IdPerfil = visita.PAC_Persona.ACC_Persona.ACC_Perfil.ID;

                //---------------------------------------------------------
                // Recorrer la lista de direcciones IP para eic¡nviar la programación
                //---------------------------------------------------------
                foreach (var direccion in direccionesIP)
                {
                    MySqlConnection dbConection = null;

                    //---------------------------------------------------------
                    // Abrir la conexión con la base de datos
                    //---------------------------------------------------------
                    dbConection = new MySqlConnection(string.Format("Data Source={0};Initial Catalog={1};User ID={2};Password={3};", direccion, "NexControl", "usuario", "<PASSWORD>"));
                    // A controller that cannot be reached is logged and the programming goes on
                    // with the controllers after it in this list.
                    try
                    {
                    dbConection.Open();

                    //---------------------------------------------------------
                    // Buscar el concentrador para actualizar la programación
                    //---------------------------------------------------------
                    lock (_ObjSincronizacion.Concentradores)
                    { 
                        Concentrador concentrador = _ObjSincronizacion.Concentradores.FirstOrDefault(x => x.DireccionIP == direccion);
                        if (concentrador != null)
                        {
                            // Buscar la tarjeta en los perfiles de accesos
                            lock (concentrador.ProgramacionVisitas)
                            { 
                                //---------------------------------------------------------
                                // Primero leemos el registro
                                //---------------------------------------------------------
                                string sSQL = "SELECT Codigo , IDPerfil FROM ACC_Tarjeta WHERE ID = @ID";
                                MySqlCommand dbCommand = new MySqlCommand(sSQL, dbConection);
                                dbCommand.Parameters.AddWithValue("@ID", eventoRecursoAsignado.IDRecurso);
                                // The existing row is read first so that the code can choose
                                // between INSERT, UPDATE or no write at all; if several rows
                                // match, the last one wins.
                                MySqlDataReader dbReader = dbCommand.ExecuteReader();

                                //---------------------------------------------------------
                                // Plantillas de programación
                                //---------------------------------------------------------
                                string sql1 = "INSERT ACC_Tarjeta ( ID , Codigo , IdPerfil ) VALUES (@ID, @Codigo , @IdPerfil)";
                                string sql2 = "UPDATE ACC_Tarjeta SET  Codigo = @Codigo , IdPerfil = @IdPerfil WHERE ID = @ID";

                                TarjetaAccHX tarjetaHX = null;
                                while (dbReader.Read())
                                {
                                    tarjetaHX = new TarjetaAccHX();
                                    // Utilizo este que se puede ir guardando
                                    tarjetaHX.Identificador = eventoRecursoAsignado.IDRecurso;
                                    tarjetaHX.Codigo = dbReader.GetString(0);
                                    tarjetaHX.IdPerfil = dbReader.GetInt32(1);
                                }
                                // The reader must be closed before the INSERT or UPDATE, because
                                // MySqlConnection allows only one open reader per connection.
                                dbReader.Close();
                                dbCommand.Dispose();

                                //---------------------------------------------------------
                                // Anadir o modificar el registro en la base de datos
                                //---------------------------------------------------------
                                if (tarjetaHX == null)
                                {
                                    // Insertar un registro
                                    tarjetaHX = new TarjetaAccHX();
                                    tarjetaHX.Identificador = tarjeta.Identificador;
                                    tarjetaHX.Codigo = tarjeta.Codigo;
                                    tarjetaHX.IdPerfil = tarjeta.IdPerfil;
                                    MySqlCommand dbInsert = new MySqlCommand(sql1, dbConection);
                                    dbInsert.Parameters.AddWithValue("@ID", tarjeta.Identificador);
                                    dbInsert.Parameters.AddWithValue("@Codigo", tarjeta.Codigo);
                                    dbInsert.Parameters.AddWithValue("@IdPerfil", tarjeta.IdPerfil);
                                    dbInsert.ExecuteNonQuery();
                                    dbInsert.Dispose();
                                    _Notificador.Evento("", direccion, String.Format("Se programa una nueva tarjeta de visitas {0}", tarjeta.Codigo));
                                }
                                else if (tarjeta.Codigo != tarjetaHX.Codigo || tarjeta.IdPerfil != tarjetaHX.IdPerfil)
                                {
                                    // Modificar el registro
                                    tarjetaHX.Codigo = tarjeta.Codigo;
                                    tarjetaHX.IdPerfil = tarjeta.IdPerfil;
                                    MySqlCommand dbUpdate = new MySqlCommand(sql2, dbConection);
                                    dbUpdate.Parameters.AddWithValue("@ID", tarjeta.Identificador);
                                    dbUpdate.Parameters.AddWithValue("@Codigo", tarjeta.Codigo);
                                    dbUpdate.Parameters.AddWithValue("@IdPerfil", tarjeta.IdPerfil);
                                    dbUpdate.ExecuteNonQuery();
                                    dbUpdate.Dispose();
                                    _Notificador.Evento("", direccion, String.Format("Se modifica la información de accesos de la tarjeta de visitas {0}", tarjeta.Codigo));
                                }
                                else
                                {
                                    _Notificador.Evento("", direccion, String.Format("NO hay que modificar la información de accesos de la tarjeta de visitas {0}", tarjeta.Codigo));
                                }

                                // Modifico el valor en memoria con la nueva tarjeta
                                concentrador.ActulizarTarjetaVisita(tarjetaHX);
                            }
                        }
                    }

                    }
                    catch (Exception ex)
                    {
                        _Notificador.Error("", direccion, "Excepcion programando la tarjeta de visitas");
                        _Notificador.Error("", direccion, ex.Message);
                    }
                    finally
                    {
                    // Cerrar la conexión con la base de datos
                    dbConection.Close();
                    dbConection.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Rutina de eliminación de los permisos de la base de datos
        /// </summary>
        /// <param name="codigo"> Código de la tarjeta a eliminar </param>
        /// <param name="tarjeta"> Tarjeta a eliminar </param>
        /// <param name="visita"> Perfil de accesos asignado</param>
        private void EliminarPermisosTarjeta(string codigo, REC_Recurso tarjeta, VIS_VisitaPersona visita)
        {
            //---------------------------------------------------------
            // Buscar los lectores a los que tiene que ir la programación
            //---------------------------------------------------------
            List<string> direccionesIP = new List<string>();

            foreach (var perfilPermiso in visita.PAC_Persona.ACC_Persona.ACC_Perfil.ACC_Perfil_Recursos)
            {
                //-----------------------------------------------
                // Solo interesan los portero y los lectores
                //-----------------------------------------------
                if ((perfilPermiso.REC_Recurso.IDTipoRecurso == (int)REC_Recurso.Tipo.PL3000_Portero) ||
                    (perfilPermiso.REC_Recurso.IDTipoRecurso == (int)REC_Recurso.Tipo.PL3000_Lector) ||
                    (perfilPermiso.REC_Recurso.IDTipoRecurso == (int)REC_Recurso.Tipo.NX0120))
                {
                    // Buscar el recurso padre
                    REC_Recurso recursoPadre = perfilPermiso.REC_Recurso.IDRecursoPadreREC_Recurso;
                    if (recursoPadre != null)
                    {
                        // Buscar el cliente TCP para enviarle información
                        ClienteTCP client = _ListaClientesTCP.FirstOrDefault(x => x.Identificador == recursoPadre.ID);
                        // Comprobar que no está entre los clientes TCP que voy a notificar
                        if (client != null && direccionesIP.FirstOrDefault(x => x == client.DireccionIP) == null)
                        {
                            // Anadir a la lista
                            direccionesIP.Add(client.DireccionIP);
                        }
                    }
                }
            }

            //---------------------------------------------------------
            // Recorrer la lista de direcciones IP para eic¡nviar la programación
            //---------------------------------------------------------
            foreach (var direccion in direccionesIP)
            {
                MySqlConnection dbConection = null;

                //---------------------------------------------------------
                // Abrir la conexión con la base de datos
                //---------------------------------------------------------
                dbConection = new MySqlConnection(string.Format("Data Source={0};Initial Catalog={1};User ID={2};Password={3};", direccion, "NexControl", "usuario", "<PASSWORD>"));
                // A controller that cannot be reached is logged and the removal goes on with the
                // controllers after it in this list.
                try
                {
                dbConection.Open();

                //---------------------------------------------------------
                // Buscar el concentrador para actualizar la programación
                //---------------------------------------------------------
                lock (_ObjSincronizacion.Concentradores)
                {
                    Concentrador concentrador = _ObjSincronizacion.Concentradores.FirstOrDefault(x => x.DireccionIP == direccion);
                    if (concentrador != null)
                    {
                        // Buscar la tarjeta en los perfiles de accesos
                        lock (concentrador.ProgramacionVisitas)
                        {
                            // Eliminar el registro
                            string sql = "DELETE FROM ACC_Tarjeta WHERE ID  = @ID";
                            MySqlCommand dbInsert = new MySqlCommand(sql, dbConection);
                            dbInsert.Parameters.AddWithValue("@ID", tarjeta.ID);
                            dbInsert.ExecuteNonQuery();
                            dbInsert.Dispose();

                            // Eliminar de la memoria
                            concentrador.EliminarTarjetaVisita(tarjeta.ID);
                        }

                        _Notificador.Evento("", direccion, String.Format("Se elimina la información de accesos de la tarjeta de visitas {0}", codigo));
                    }
                }
                }
                catch (Exception ex)
                {
                    _Notificador.Error("", direccion, "Excepcion eliminando la tarjeta de visitas");
                    _Notificador.Error("", direccion, ex.Message);
                }
                finally
                {
                dbConection.Close();
                dbConection.Dispose();
                }
            }
        }

        /// <summary>
        /// Comprobar esta alarma para la antena
        /// </summary>
        /// <param name="nSerieAntena"></param>
        /// <param name="codigoEtiqueta"></param>
        private void ComprobarGeneracionAlarmaActivos(string nSerieAntena, string codigoEtiqueta)
        {
            using (BD.BDDataContext dbContext = new BD.BDDataContext())
            {
                //---------------------------------------------------------
                // Buscar los activos asignados a una etiqueta
                //---------------------------------------------------------
                var etiqueta = dbContext.REC_Recursos.FirstOrDefault(x => x.IDTipoRecurso == (int)REC_Recurso.Tipo.NX0160_EtiquetasProteccion && x.NSerie.ToUpper() == codigoEtiqueta);
                if (etiqueta == null) return;
                if (etiqueta.ACT_Activo_Recurso == null) return;
                if (etiqueta.ACT_Activo_Recurso.ACT_Activo == null) return;

                //---------------------------------------------------------
                // Buscar si la antena es padre de la etiqueta o no
                //---------------------------------------------------------
                var antena = dbContext.REC_Recursos.FirstOrDefault(x => x.NSerie.ToUpper() == nSerieAntena.ToUpper());
                if (antena == null) return;

                ACT_Activo activo = etiqueta.ACT_Activo_Recurso.ACT_Activo;
                // An alarm is raised only when the asset's latest history entry names this same
                // antenna.
                var ultHistorico = activo.ACT_Historicos.Where(x => x.IDActivo == activo.ID).OrderByDescending(x => x.Fecha).FirstOrDefault();
                if (ultHistorico == null)
                    return;

                if (ultHistorico.IDRecursoAntena != antena.ID)
                    return;

                //---------------------------------------------------------
                // Crear el evento de saltar la alarma
                //---------------------------------------------------------
                PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos.CrearAlarma evAlarma = new PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos.CrearAlarma();

                // Definición del aviso
                evAlarma.Aviso = new PAComun.SistemaAvisos.SAAviso();
                evAlarma.Aviso.IDTipoAviso = 3;
                evAlarma.Aviso.Origen = PAComun.SistemaAvisos.SAActorAviso.De(PAComun.SistemaAvisos.SATipoActor.Recurso, antena.ID);
                // This assumes the antenna has a zone; if IDZona is null, .Value throws.
                evAlarma.Aviso.IDZona = antena.IDZona.Value;

                evAlarma.Aviso.Programacion = new PAComun.Clases.Areas.SistemaAvisos.Clases.SAProgramacionAviso.SAProgramacionAviso_Inmediato();

                evAlarma.Aviso.TipoAsignacion = PAComun.SistemaAvisos.SATipoAsignacionAviso.Zona;

                evAlarma.Aviso.Texto = string.Format("Detección de {0} por {1}"
                    , activo.Descripcion
                    , antena.PLA_Zona.Nombre);

                evAlarma.EjecutarAcciones = true;
                evAlarma.EsRedisparo = false;

                // Generar el texto corto de la alarma
                evAlarma.DescripcionAlarmaCorto = "Robo." + antena.PLA_Zona.Nombre;

                evAlarma.TipoAlarma = (int)REC_Alarma.TipoAlarma.Tamper;
                evAlarma.Solo1Disparo = true;
                evAlarma.SinAudio = false;
                evAlarma.IDTerminalOrigen = antena.ID;

                evAlarma.Aviso.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Recurso();
                evAlarma.Aviso.Referencia.ID = antena.ID;

                evAlarma.IDRecursosDestino = new List<int>();
                evAlarma.IDRecursosDestino.Add(antena.ID);

                // Envío del eventro
                Servidor.EnviarEvento(this, evAlarma);

                // The alarm time is stored on the asset after the event has been sent, with
                // SubmitChanges in the same context.
                activo.FechaEnAlarma = DateTime.Now;
                dbContext.SubmitChanges();
            }
        }

        /// <summary>
        /// Generar una alarma porq se ha forzado un portero desde dentro
        /// </summary>
        /// <param name="idPortero">Cadena con ID del portero</param>
        private void GenerarAlarmaPorApeturaForzada(string idPortero)
        {
            using (BD.BDDataContext dbContext = new BD.BDDataContext())
            {
                //---------------------------------------------------------
                // Busco el portero 
                //---------------------------------------------------------
                BD.REC_Recurso regPortero = dbContext.REC_Recursos.FirstOrDefault(x => x.ID == int.Parse(idPortero));
                if (regPortero == null) return;
                //---------------------------------------------------------
                // Crear el evento de saltar la alarma
                //---------------------------------------------------------
                int idZona = regPortero.IDZona ?? (int)BD.PLA_Zona.IdentificadoresReservados.ZonaPublica;

                PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos.CrearAlarma evAlarma = new PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos.CrearAlarma();

                // Definición del aviso
                evAlarma.Aviso = new PAComun.SistemaAvisos.SAAviso();
                evAlarma.Aviso.IDTipoAviso = 3;
                evAlarma.Aviso.Origen = PAComun.SistemaAvisos.SAActorAviso.De(PAComun.SistemaAvisos.SATipoActor.Recurso, regPortero.ID);
                evAlarma.Aviso.IDZona = idZona;

                evAlarma.Aviso.Programacion = new PAComun.Clases.Areas.SistemaAvisos.Clases.SAProgramacionAviso.SAProgramacionAviso_Inmediato();

                evAlarma.Aviso.TipoAsignacion = PAComun.SistemaAvisos.SATipoAsignacionAviso.Zona;

                // Texto del aviso
                evAlarma.Aviso.Texto = string.Format("Apertura forzada de {0} ", regPortero.Descripcion);
                evAlarma.EjecutarAcciones = true;
                evAlarma.EsRedisparo = false;

                // Generar el texto corto de la alarma
                evAlarma.DescripcionAlarmaCorto = string.Format("Apertura.Forzada.{0}"
                    , regPortero.Descripcion);

                evAlarma.TipoAlarma = (int)REC_Alarma.TipoAlarma.AlarmaPersonal;
                evAlarma.Solo1Disparo = true;
                evAlarma.SinAudio = true;
                evAlarma.IDTerminalOrigen = regPortero.ID;

                evAlarma.Aviso.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Recurso();
                evAlarma.Aviso.Referencia.ID = regPortero.ID;

                evAlarma.IDRecursosDestino = new List<int>();
                evAlarma.IDRecursosDestino.Add(regPortero.ID);
                Servidor.EnviarEvento(this, evAlarma);
            }
        }

        /// <summary>
        /// Generar una alarma porque se mantiene una puerta abierta demasiado tiempo
        /// </summary>
        /// <param name="idPortero">Cadena con ID del portero</param>
        private void GenerarAlarmaPorPuertaAbierta(string idPortero)
        {
            using (BD.BDDataContext dbContext = new BD.BDDataContext())
            {
                //---------------------------------------------------------
                // Busco el portero 
                //---------------------------------------------------------
                BD.REC_Recurso regPortero = dbContext.REC_Recursos.FirstOrDefault(x => x.ID == int.Parse(idPortero));
                if (regPortero == null) return;
                //---------------------------------------------------------
                // Crear el evento de saltar la alarma
                //---------------------------------------------------------
                int idZona = regPortero.IDZona ?? (int)BD.PLA_Zona.IdentificadoresReservados.ZonaPublica;

                PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos.CrearAlarma evAlarma = new PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos.CrearAlarma();

                // Definición del aviso
                evAlarma.Aviso = new PAComun.SistemaAvisos.SAAviso();
                evAlarma.Aviso.IDTipoAviso = 3;
                evAlarma.Aviso.Origen = PAComun.SistemaAvisos.SAActorAviso.De(PAComun.SistemaAvisos.SATipoActor.Recurso, regPortero.ID);
                evAlarma.Aviso.IDZona = idZona;

                evAlarma.Aviso.Programacion = new PAComun.Clases.Areas.SistemaAvisos.Clases.SAProgramacionAviso.SAProgramacionAviso_Inmediato();

                evAlarma.Aviso.TipoAsignacion = PAComun.SistemaAvisos.SATipoAsignacionAviso.Zona;

                evAlarma.Aviso.Texto = string.Format("Puerta abierta {0} ", regPortero.Descripcion);
                evAlarma.EjecutarAcciones = true;
                evAlarma.EsRedisparo = false;

                // Generar el texto corto de la alarma
                evAlarma.DescripcionAlarmaCorto = string.Format("Puerta.abierta.{0}"
                    , regPortero.Descripcion);

                evAlarma.TipoAlarma = (int)REC_Alarma.TipoAlarma.AlarmaPersonal;
                evAlarma.Solo1Disparo = true;
                evAlarma.SinAudio = true;
                evAlarma.IDTerminalOrigen = regPortero.ID;

                evAlarma.Aviso.Referencia = new PAComun.SistemaAvisos.SAActorAviso_Recurso();
                evAlarma.Aviso.Referencia.ID = regPortero.ID;

                evAlarma.IDRecursosDestino = new List<int>();
                evAlarma.IDRecursosDestino.Add(regPortero.ID);
                Servidor.EnviarEvento(this, evAlarma);
            }
        }

        /// <summary>
        /// Generar un evento con la pulsación del botón de apertura de una puerta
        /// </summary>
        /// <param name="identificador">Identificador del cliente TCP que notifica la pulsación</param>
        private void EnviarEventoPulsacionBotonPortero(int identificador)
        {
            //---------------------------------------------------------
            // Crear el evento de pulsación del botón
            //---------------------------------------------------------
            PulsacionBotonPortero eventoBoton = new PAComun.ServicioIntegracionMatrix.PulsacionBotonPortero();
            eventoBoton.Identificador = identificador;
            Servidor.EnviarEvento(this, eventoBoton);
        }

        /// <summary>
        /// Generar un evento de notificación de pase de tarjeta
        /// </summary>
        /// <param name="numeroSerie"> Número de serie del lector </param>
        /// <param name="codigoTarjeta"> Código de la tarjeta que pasa </param>
        /// <param name="resultado"></param>
        private void EnviarEventoPasoTarjetaParaVisitas(string numeroSerie, string codigoTarjeta, int resultado)
        {
            PasoTarjeta eventoPaso = new PasoTarjeta();
            eventoPaso.NumeroSerie = numeroSerie;
            eventoPaso.CodigoTarjeta = codigoTarjeta;
            eventoPaso.Resultado = (TipoResultadoPasoTarjeta)resultado;
            Servidor.EnviarEvento(this, eventoPaso);
        }

        /// <summary>
        /// Funcion para comprobar si genero automáticamente el inicio de sesión de un evento
        /// PGEvento_AperturaPuerta
        /// </summary>
        /// <param name="numeroSerie"></param>
        /// <param name="codigoTarjeta"></param>
        /// <param name="resultado"></param>
        private void EnviarEventoPasoTarjetaParaInicioSesion(string numeroSerie, string codigoTarjeta, int resultado)
        {
            // Comprobar si la apertura fue correcta
            if (resultado != (int)TipoResultadoPasoTarjeta.AperturaCorrecta) return;

            Eventos.PGEvento_AperturaPuerta eventoInicioSesion = new Eventos.PGEvento_AperturaPuerta();
            // Apertura de una puerta CON tarjeta
            eventoInicioSesion.FechaApertura = DateTime.Now;
            using (BD.BDDataContext dbContext = new BD.BDDataContext())
            {
                BD.VREC_Persona_Tarjeta regTarjeta =
                    dbContext.VREC_Persona_Tarjetas.FirstOrDefault(
                        r => r.Codigo.ToUpper() == codigoTarjeta);
                BD.REC_Recurso lector = dbContext.REC_Recursos.FirstOrDefault(
                    x => x.NSerie == numeroSerie);
                if (regTarjeta == null) return;
                if (lector == null) return;

                // This assumes every card in VREC_Persona_Tarjetas has a person; a null IDPersona
                // throws here.
                eventoInicioSesion.IDPersona = regTarjeta.IDPersona.Value;
                eventoInicioSesion.IDRecurso = lector.ID;
                eventoInicioSesion.SoloInicioSesion = miConfiguracion.SoloIniciarSesion;
                Servidor.EnviarEvento(this, eventoInicioSesion);
            }
        }

        /// <summary>
        /// Comprobar si un paso de tarjeta corresponde a una salida de una visita left
        /// </summary>
        /// <param name="numeroSerie"> Número de serie del lector </param>
        /// <param name="codigoTarjeta"> Código de la tarjeta que pasa </param>
        /// <param name="resultado"> Resultado del paso de tarjeta </param>
        private void ComprobarSalidaVisita(string numeroSerie, string codigoTarjeta, int resultado)
        {
            using (BD.BDDataContext dbContext = new BD.BDDataContext())
            {
                //---------------------------------------------------------
                // Buscar el lector
                //---------------------------------------------------------
                REC_Recurso lector = dbContext.REC_Recursos.FirstOrDefault(x => x.NSerie == numeroSerie);
                if (lector == null)
                {
                    return;
                }

                bool esLectorEspecial = false;
                // Solo interesan los portero y los lectores
                if (lector.IDTipoRecurso != (int)REC_Recurso.Tipo.PL3000_Portero &&
                    lector.IDTipoRecurso != (int)REC_Recurso.Tipo.PL3000_Lector &&
                    lector.IDTipoRecurso != (int)REC_Recurso.Tipo.NX0120 &&
                    lector.IDTipoRecurso != (int)REC_Recurso.Tipo.Reservado3_TarjetaEntrada)
                {
                    return;
                }

                // Comprobar si es un recurso normal o especial
                if (lector.IDTipoRecurso != (int)REC_Recurso.Tipo.Reservado3_TarjetaEntrada)
                {
                    esLectorEspecial = ((NX0120_En_NX0410)lector.LeerConfiguracion()).EsLectorEspecial;
                }

                //---------------------------------------------------------
                // Comporbar si tiene zona de destino
                //---------------------------------------------------------
                if (lector.ACC_Lector_ZonasAccesos.FirstOrDefault() == null)
                {
                    return;
                }

                //---------------------------------------------------------
                // Compruebo en que dirección esta contando la zona
                //---------------------------------------------------------
                int? iAcumulador = lector.ACC_Lector_ZonasAccesos.FirstOrDefault().IDZonaDestino;
                if (iAcumulador != (int)BD.PLA_Zona.IdentificadoresReservados.ZonasAcceso)
                {
                    return;
                }

                VREC_CodigoRecurso vTarjeta = dbContext.VREC_CodigoRecursos.FirstOrDefault(x => x.Codigo == codigoTarjeta &&
                    x.IDTipoRecurso == (int)REC_Recurso.Tipo.Asignable_Tarjetas);
                if (vTarjeta == null)
                {
                    return;
                }

                REC_Recurso tarjeta = dbContext.REC_Recursos.FirstOrDefault(x => x.ID == vTarjeta.IDRecurso);
                if (tarjeta == null)
                {
                    return;
                }

                if (tarjeta.PAC_Persona == null)
                {
                    return;
                }

                //---------------------------------------------------------
                // Buscar los visitas
                //---------------------------------------------------------
                VIS_Visita visita = dbContext.VIS_Visitas.FirstOrDefault(x => x.FechaFin == null &&
                    x.VIS_VisitaPersonas.Any(y => y.IDPersona == tarjeta.PAC_Persona.ID));

                if (visita == null)
                {
                    return;
                }

                DateTime fecha = DateTime.Now;

                VIS_VisitaPersona persona = visita.VIS_VisitaPersonas.FirstOrDefault(x =>
                    x.IDPersona == tarjeta.IDPersona);

                if (persona != null)
                {
                    // A normal reader closes the visit only if the visitor is marked
                    // ELIMINAR_PERFIL_AL_SALIR (-10), and it keeps the card assigned; a special
                    // reader always closes the visit and frees the card.
                    if (!esLectorEspecial)
                    {
                        // Es visita con salida normal <---
                        if (persona.EliminarPerfil == ELIMINAR_PERFIL_AL_SALIR)
                        {
                            CerrarVisitaVisitante(persona, fecha);
                            // The changes are saved before the controllers' permissions are
                            // removed, so a failure while removing them leaves the visit closed.
                            dbContext.SubmitChanges();

                            // Eliminar los permisos de la antena de acceso(no liberar la tarjeta)
                            EliminarPermisosTarjeta(codigoTarjeta, tarjeta, persona);
                            return;
                        }
                    }
                    else
                    {
                        // Es una visita con perfil y liberación de la tarjeta
                        CerrarVisitaVisitante(persona, fecha);
                        dbContext.SubmitChanges();

                        // Cerrar el acceso y liberar la tarjeta
                        tarjeta.LiberarRecurso();
                        // The release is saved before PAEvento_RecursoAsignado is announced, so
                        // anyone receiving the event already sees the card as free.
                        dbContext.SubmitChanges();

                        //---------------------------------------------------------
                        // Crear el evento y envíarlo
                        //---------------------------------------------------------
                        PAComun.Clases.PAEvento_RecursoAsignado evAsignar = new PAComun.Clases.PAEvento_RecursoAsignado();
                        evAsignar.IDTipoRecurso = (int)REC_Recurso.Tipo.Asignable_Tarjetas;
                        // IDPersonaActual is null, so ProcesarAsignacionTarjeta stops early if
                        // this event comes back to this service.
                        evAsignar.IDPersonaActual = null;
                        evAsignar.IDPersonaAnterior = persona.IDPersona;
                        evAsignar.IDRecurso = tarjeta.ID;
                        Servidor.EnviarEvento(this, evAsignar);
                        EliminarPermisosTarjeta(codigoTarjeta, tarjeta, persona);
                    }
                }
            }
        }

        /// <summary>
        /// Cerrar la visita del visitante y eliminar los accesos asignados
        /// </summary>
        /// <param name="visitante"></param>
        private void CerrarVisitaVisitante(VIS_VisitaPersona visitante, DateTime fechaFinal)
        {
            //---------------------------------------------------------
            /// Comprobar si tiene perfil de accesos y eliminarselo
            //---------------------------------------------------------
            if (visitante.PAC_Persona.ACC_Persona != null)
            {
                visitante.PAC_Persona.ACC_Persona.FechaFin = fechaFinal;
                // This assumes ACC_HistoricoPerfilPersona exists whenever an access person exists;
                // if it is null, this line throws.
                visitante.ACC_HistoricoPerfilPersona.FechaFin = fechaFinal;
            }
            //---------------------------------------------------------
            /// Poner la marca de esta visita como cerrada
            //---------------------------------------------------------
            visitante.VisitaFinalizada = true;

            //---------------------------------------------------------
            // Si esta todas las visitas cerradas cerrar el control de visitas
            //---------------------------------------------------------
            if (visitante.VIS_Visita.VIS_VisitaPersonas.All(x => x.VisitaFinalizada))
            {
                // DateTime.Now is used here, not fechaFinal, so the end of the visit can differ
                // slightly from the end of each visitor.
                visitante.VIS_Visita.FechaFin = DateTime.Now;
            }
        }

        /// <summary>
        /// Guarda una lectura para su localización
        /// </summary>
        /// <param name="newLectura"></param>
        private void GuardarLocalizacion(LecturaTarjeta newLectura)
        {
            // The list is created lazily because OnIniciar never creates it.
            if (_LecturasTarjeta == null)
            {
                _LecturasTarjeta = new List<LecturaTarjeta>();
            }

            LecturaTarjeta ultLectura = _LecturasTarjeta.FirstOrDefault(x => x.CodigoTarjeta == newLectura.CodigoTarjeta);

            // Comprobar si la nueva lectura puede guardarse
            bool bNueva = true;
            // Reads of the same code at the same reader are throttled: a second read within
            // _NumSegundosLocalizacion (20 s) is skipped, but a read at a different reader is
            // always stored.
            if (ultLectura != null && ultLectura.NumeroSerie == newLectura.NumeroSerie)
            {
                // Both times are UTC, so a change of local clock does not alter the gap; a read 25
                // s after the last one at the same reader passes, and one 15 s after does not.
                bNueva = (DateTime.UtcNow - ultLectura.FechaLectura).TotalSeconds > _NumSegundosLocalizacion;
            }

            if (bNueva)
            {
                try
                {
                    using (BD.BDDataContext dbContext = new BD.BDDataContext())
                    {
                        int? idRecursoTAGTmp = null;
                        //---------------------------------------------------------
                        /// Busca la tarjeta
                        //---------------------------------------------------------
                        int idPersona = 0;
                        string codigoTarjeta = newLectura.CodigoTarjeta;
                        // These checks on the PIN, the tag and the card must stay in the same
                        // order as in ComprobarLocalizacion so that a code is sorted the same way
                        // in both places.
                        if (codigoTarjeta.Length == 4)
                        {
                            // Es un PIN
                            PAC_Persona personaEncontrada = dbContext.PAC_Personas.FirstOrDefault(x => x.PIN == codigoTarjeta);
                            if (personaEncontrada != null)
                            {
                                idPersona = personaEncontrada.ID;
                            }
                        }
                        else if (codigoTarjeta.Substring(7, 3) == "TAG")
                        {
                            // Particular para Roamtag
                            codigoTarjeta = codigoTarjeta.Substring(0, 6);
                            // Es un TAG de localización
                            BD.VREC_Persona_TAGLocalizacion regTarjeta =
                            dbContext.VREC_Persona_TAGLocalizacions.FirstOrDefault(
                                r => r.Codigo.ToUpper() == codigoTarjeta.ToUpper());

                            if (regTarjeta != null)
                            {
                                idPersona = regTarjeta.IDPersona.Value;
                                idRecursoTAGTmp = regTarjeta.IDRecurso;
                            }
                        }
                        else
                        {
                            // Es una tarjeta
                            BD.VREC_Persona_Tarjeta regTarjeta =
                            dbContext.VREC_Persona_Tarjetas.FirstOrDefault(
                                r => r.Codigo.ToUpper() == codigoTarjeta);

                            if (regTarjeta != null)
                            {
                                idPersona = regTarjeta.IDPersona.Value;
                                // Me va a valer en vez de la TAG de localización porque me aporta el id de la Tarjeta
                                idRecursoTAGTmp = regTarjeta.IDRecurso;
                            }
                        }

                        // An idPersona of 0 means no person matched the code, and then no location
                        // is written, although the read is still cached below.
                        if (idPersona != 0)
                        {
                            //---------------------------------------------------------
                            // Buscar la persona si esta asignada a algún recurso no shoy tarjeta
                            //---------------------------------------------------------
                            PAC_Persona persona = dbContext.PAC_Personas.FirstOrDefault(x => x.ID == idPersona);
                            if (persona != null)
                            {
                                // Esta es la zona donde ponemos el lector
                                PLA_Zona zonaLocalizacion = dbContext.REC_Recursos.FirstOrDefault(
                                    x => x.NSerie == newLectura.NumeroSerie).PLA_Zona;

                                PAComun.Zonas.PLAConfiguracionZona zonaConfiguracion = zonaLocalizacion.LeerConfiguracion();

                                BD.LOC_Localizacion newLocalizacion = new BD.LOC_Localizacion();
                                // The read time is kept in UTC in memory for the throttle and is
                                // converted to local time only when it is stored.
                                newLocalizacion.Fecha = newLectura.FechaLectura.ToLocalTime();
                                newLocalizacion.IDPersonaLocalizada = idPersona;
                                newLocalizacion.IDZona = zonaLocalizacion.ID;
                                if (idRecursoTAGTmp.HasValue)
                                    newLocalizacion.IDRecursoTag = idRecursoTAGTmp.Value;
                                if (zonaLocalizacion.EsObjetoDePlano)
                                {
                                    newLocalizacion.IDZonaPlano = zonaLocalizacion.DaZonaPadreConPlano(
                                        dbContext);
                                    // The point is placed at the centre of the zone's area: the
                                    // zone origin plus half the width and half the height; for an
                                    // origin X of 100 and a width of 40 this gives X = 120.
                                    newLocalizacion.X = PAComun.Zonas.CoordenadasTotales.CoordenadaX(
                                        zonaLocalizacion) + zonaConfiguracion.Area.Width / 2f;
                                    newLocalizacion.Y = PAComun.Zonas.CoordenadasTotales.CoordenadaY(
                                        zonaLocalizacion) + zonaConfiguracion.Area.Height / 2f;
                                }
                                _Notificador.Evento("", "", String.Format("Nueva localizacion:  {0} en {1}", persona.NombreCompleto, zonaLocalizacion.Nombre));

                                // Guarda la localizacion
                                dbContext.LOC_Localizacions.InsertOnSubmit(newLocalizacion);
                                dbContext.SubmitChanges();
                            }
                        }
                    }

                    // Refrescarla en memoria
                    if (ultLectura != null) _LecturasTarjeta.Remove(ultLectura);
                    _LecturasTarjeta.Add(newLectura);
                }
                catch (Exception ex)
                {
                    _Notificador.Evento("", "", "Se genera una excepcion");
                    _Notificador.Evento("", "", ex.Message);
                }
            }
        }

        /// <summary>
        /// Decide si localiza en función del tipo de elemento que se cita
        /// </summary>
        /// <param name="configuracion"></param>
        /// <param name="codigoTarjeta"></param>
        /// <returns></returns>
        private bool ComprobarLocalizacion(CfgServicioIntegracionMatrix configuracion, string codigoTarjeta)
        {
            // A four-character code is taken as a PIN, and it is tested before any Substring call,
            // since those would throw on so short a code.
            if (codigoTarjeta.Length == 4)
            {
                // Es un PIN
                return configuracion.LocalizarAccesoPIN;
            }
            else if (codigoTarjeta.Substring(7, 3) == "TAG")
            {
                // Es una etiqueta de localización
                return configuracion.LocalizarAccesoTagLocalizacion;
            }
            else if (codigoTarjeta.Substring(8, 2) == "RR")
            {
                // Es una Celda
                return false;
            }
            else if (codigoTarjeta.Substring(8, 2) == "TT")
            {
                // Es una pulsera
                return false;
            }
            else if (codigoTarjeta.Substring(8, 2) == "UU")
            {
                // Es una carterita
                return false;
            }
            else
            {
                // Es una tarjeta
                return configuracion.LocalizarAccesoTarjeta;
            }
        }

        /// <summary>
        /// Analiza la cadena recibida por TCP
        /// </summary>
        /// <param name="cliente"></param>
        /// <param name="recepcion"></param>
        private void ProcesarRecepcionIP(ClienteTCP cliente, string recepcion)
        {
            // Frames shorter than two characters carry no message type and are dropped without a
            // trace.
            if (recepcion.Length < 2) return;
            Console.WriteLine(String.Format("Mensaje: {0}", recepcion));
            //---------------------------------------------------------
            // Detectar el tipo de mensaje
            //---------------------------------------------------------
            string Idmsg = recepcion.Substring(0, 2);
            // The first two characters select the handler; anything that is not listed is only
            // logged as unknown.
            switch (Idmsg)
            {
                // Pulsacion de boton en portero
                case "BO":
                    EnviarEventoPulsacionBotonPortero(cliente.Identificador);
                    _Notificador.Evento(cliente.DireccionMAC, cliente.DireccionIP, "Se notifica la pulsación de un botón de un portero");
                    break;

                // PING
                case "TU":
                    // Notificar
                    Console.WriteLine("Mensaje PING");
                    break;

                // Lectura de tarjeta RFID
                case "AA":
                    // Notificar
                    Console.WriteLine("Tarjeta leida");
                    // An "AA" frame is read by fixed offsets: two characters of message type, ten
                    // of reader serial from offset 2, ten of card code from offset 12, and the
                    // result flag at offset 22, so a frame shorter than 23 characters throws here.
                    string direccionMAC = recepcion.Substring(2, 10);
                    string codigoTarjeta = recepcion.Substring(12, 10);
                    // The result flag is the single character at offset 22, turned into a digit by
                    // subtracting '0'; a '3' gives 3, and a non-digit gives a value outside 0..9
                    // that is still cast to TipoResultadoPasoTarjeta later.
                    int resultado = recepcion[22] - '0';
                    // Code 9 is folded into 6 so that an opening by PIN and an opening by card
                    // reach the rest of the service as the same result.
                    if (resultado == 9) resultado = 6; // mapeo de abrir con Pin y abrir con tarjeta

                    _Notificador.Evento(cliente.DireccionMAC, cliente.DireccionIP, string.Format(
                        "Se recibe información del paso de la tarjeta RFID {0} por el lector {1}", codigoTarjeta, direccionMAC));

                    // Comprobar si es la salida de una visita
                    try
                    {
                        // An exception while checking a visitor exit is caught here so that the
                        // card-read event and the location step below still run.
                        ComprobarSalidaVisita(direccionMAC, codigoTarjeta, resultado);
                    }
                    catch (Exception ex)
                    {
                        _Notificador.Error(cliente.DireccionMAC, cliente.DireccionIP, "Excepcion comprobando la salida de una visita");
                        _Notificador.Error(cliente.DireccionMAC, cliente.DireccionIP, ex.Message);
                    }

                    //---------------------------------------------------------
                    // Notificar el paso de tarjeta
                    //---------------------------------------------------------
                    EnviarEventoPasoTarjetaParaVisitas(direccionMAC, codigoTarjeta, resultado);
                    if (miConfiguracion.UsarPasosTarjetaControlPresencia)
                        EnviarEventoPasoTarjetaParaInicioSesion(direccionMAC, codigoTarjeta, resultado);
                    //-----------------------------------
                    // Crear la localización si tiene activada la opción
                    if (ComprobarLocalizacion((CfgServicioIntegracionMatrix)Configuracion, codigoTarjeta))
                    {
                        LecturaTarjeta lectura = new LecturaTarjeta();
                        lectura.CodigoTarjeta = codigoTarjeta;
                        lectura.NumeroSerie = direccionMAC;
                        lectura.FechaLectura = DateTime.UtcNow;
                        GuardarLocalizacion(lectura);
                    }
                    break;

                // Lectura de una etiqueta RFID por una antena
                case "AG":
                    // Notificar
                    Console.WriteLine("Etiqueta leida");
                    // An "AG" frame takes its antenna serial from offset 3 and its tag code from
                    // offset 14, so it skips one character after the type and another after the
                    // serial; these offsets differ from those of "AA".
                    string nSerieAntena = recepcion.Substring(3, 10);
                    string codigoEtiqueta = recepcion.Substring(14, 10);
                    _Notificador.Evento(cliente.DireccionMAC, cliente.DireccionIP, string.Format("La antena {0} detecta la etiqueta {1}", nSerieAntena, codigoEtiqueta));
                    ComprobarGeneracionAlarmaActivos(nSerieAntena, codigoEtiqueta);
                    break;

                // Apertura forzada de un portero
                case "AF":
                    // Everything after the third character is taken as the door ID, and later it
                    // is read with int.Parse, so any trailing text in the frame makes that parse
                    // throw.
                    string idPortero = recepcion.Substring(3);
                    _Notificador.Evento(cliente.DireccionMAC, cliente.DireccionIP, string.Format("Se genera alarma por apertura forzada"));
                    GenerarAlarmaPorApeturaForzada(idPortero);
                    break;

                // Puerta abierta de un portero
                case "PA":
                    string idPortero2 = recepcion.Substring(3);
                    _Notificador.Evento(cliente.DireccionMAC, cliente.DireccionIP, string.Format("Se genera alarma puerta abierta"));
                    GenerarAlarmaPorPuertaAbierta(idPortero2);
                    break;
                default:
                    // Notificar que el mensaje es incorrecto
                    _Notificador.Evento(cliente.DireccionMAC, cliente.DireccionIP, string.Format("ATENCION: Mensaje desconocido <{0}>", recepcion));
                    break;
            }
        }

        /// <summary>
        /// Comprobar la lista de clientes TCP y gestionar altas, bajas o cambios
        /// </summary>
        private void ActualizarListaClientesTCP()
        {
            _Notificador.Evento("", "", string.Format("Actualizando la informacion de los dispositivos controlados por el servicio"));

            // Deshabilitar la gestión de los procesos existentes
            foreach (var clienteTCP in _ListaClientesTCP)
            {
                // Mark and sweep: every client is marked as not processed, each one still found in
                // the database marks itself again, and the ones left unmarked are removed at the
                // end.
                clienteTCP.Procesado = false;
            }

            //---------------------------------------------------------
            // Recorrer la lista de concentratores y comprobar si existen en la tabla de clientes TCP
            //---------------------------------------------------------
            using (BD.BDDataContext dbContext = new BD.BDDataContext())
            {
                foreach (var concentrador in dbContext.REC_Recursos.Where(
                    r => r.IDTipoRecurso == (int)REC_Recurso.Tipo.NX0410 ||
                    r.IDTipoRecurso == (int)REC_Recurso.Tipo.NX0346))
                {
                    //---------------------------------------------------------
                    // Convertir el recurso en concentrador
                    //---------------------------------------------------------
                    string ipAddress, macAddress;
                    if (concentrador.IDTipoRecurso == (int)REC_Recurso.Tipo.NX0410)
                    {
                        NX0410 configuracion = (NX0410)concentrador.LeerConfiguracion();
                        ipAddress = configuracion.DireccionIP;
                        macAddress = configuracion.DireccionMAC;
                    }
                    else
                    {
                        NX0346 configuracion = (NX0346)concentrador.LeerConfiguracion();
                        ipAddress = configuracion.DireccionIP;
                        macAddress = configuracion.DireccionMAC;
                    }

                    // Dirección que tiene asignada la nueva terminal
                    ClienteTCP client = _ListaClientesTCP.FirstOrDefault(x => x.Identificador == concentrador.ID);

                    // La dirección MAC es clave para hacer las comprobaciones
                    // El concentrador todavia no está en la tabla. Hay que añadirlo
                    if (client == null)
                    {
                        client = new ClienteTCP();
                        client.Identificador = concentrador.ID;
                        client.DireccionIP = ipAddress;
                        client.DireccionMAC = macAddress;
                        client.PuertoTCP = _PuertoTCP;
                        try
                        {
                            client.IniciarConexion();
                            _Notificador.Evento(client.DireccionMAC, client.DireccionIP, "Se inicia la conexión a un nuevo elemento");
                            // A client is added to the list only if IniciarConexion does not
                            // throw; a device that fails here is tried again at the next reload
                            // and not on every timer pass.
                            _ListaClientesTCP.Add(client);
                        }
                        catch (Exception ex)
                        {
                            _Notificador.Error(client.DireccionMAC, client.DireccionIP, "Excepcion inciando la conexión con un nuevo elemento");
                            _Notificador.Error(client.DireccionMAC, client.DireccionIP, ex.Message);
                        }
                    }
                    else
                    {
                        //---------------------------------------------------------
                        // Comprobar que si la dirección IP ha cambiado y se corrige
                        //---------------------------------------------------------
                        if (client.DireccionIP != ipAddress)
                        {
                            client.DireccionIP = ipAddress;
                            client.PuertoTCP = _PuertoTCP;
                            client.DireccionMAC = macAddress;
                            try
                            {
                                client.Desconectar();
                                client.IniciarConexion();
                            }
                            catch (Exception ex)
                            {
                                _Notificador.Error(client.DireccionMAC, client.DireccionIP, "Excepcion modificando la conexión con un elemento por cambio de dirección IP");
                                _Notificador.Error(client.DireccionMAC, client.DireccionIP, ex.Message);
                            }
                        }
                    }
                    // Poner la marca de procesado
                    client.Procesado = true;
                }

                //---------------------------------------------------------
                // Recorrer la lista de terminales IP para comprobar si existen en la tabla de clientes TCP
                //---------------------------------------------------------
                foreach (var terminalIP in dbContext.REC_Recursos.Where(
                    r => r.IDTipoRecurso == (int)REC_Recurso.Tipo.NX0100_ANT ||
                    r.IDTipoRecurso == (int)REC_Recurso.Tipo.NX0160_EtiquetasProteccion))
                {
                    //---------------------------------------------------------
                    // Buscar si hay zonas de control de accesos asociadas a esta antena
                    //---------------------------------------------------------
                    bool activo = false;

                    // A terminal is connected only if at least one door station or reader with a
                    // zone has it as its parent resource; the loop just stops at the first match.
                    foreach (var zonaControlacceso in dbContext.REC_Recursos.Where(
                        x => (x.IDTipoRecurso == (int)REC_Recurso.Tipo.PL3000_Portero ||
                            x.IDTipoRecurso == (int)REC_Recurso.Tipo.PL3000_Lector ||
                            x.IDTipoRecurso == (int)REC_Recurso.Tipo.NX0120) && x.IDZona != null).Where(x => x.IDRecursoPadre == terminalIP.ID))
                    {
                        activo = true;
                        break;
                    }

                    if (activo)
                    {
                        //---------------------------------------------------------
                        // Convertir el recurso en concentrador
                        //---------------------------------------------------------
                        NewTerminalIP configuracion = (NewTerminalIP)terminalIP.LeerConfiguracion();
                        string ipAddress = configuracion.DireccionIP;
                        string macAddress = configuracion.DireccionMAC;

                        // Comprobar si en el crear hay conexiones ya iniciadas
                        ClienteTCP client = _ListaClientesTCP.FirstOrDefault(x => x.Identificador == terminalIP.ID);

                        // La dirección MAC es clave para hacer las comprobaciones
                        // El concentrador todavia no está en la tabla. Hay que añadirlo
                        if (client == null)
                        {
                            client = new ClienteTCP();
                            client.Identificador = terminalIP.ID;
                            client.DireccionIP = ipAddress;
                            client.DireccionMAC = macAddress;
                            client.PuertoTCP = _PuertoTCP;
                            try
                            {
                                client.IniciarConexion();
                                _Notificador.Evento(client.DireccionMAC, client.DireccionIP, "Se inicia la conexión con un nuevo concentrador");
                                _ListaClientesTCP.Add(client);
                            }
                            catch (Exception ex)
                            {
                                _Notificador.Error(client.DireccionMAC, client.DireccionIP, "Excepcion inciando la conexión con un nuevo concentrador");
                                _Notificador.Error(client.DireccionMAC, client.DireccionIP, ex.Message);
                            }
                        }
                        else
                        {
                            //---------------------------------------------------------
                            // Comprobar que si la dirección IP ha cambiado lo corrijo
                            //---------------------------------------------------------
                            if (client.DireccionIP != ipAddress)
                            {
                                client.DireccionIP = ipAddress;
                                client.PuertoTCP = _PuertoTCP;
                                client.DireccionMAC = macAddress;
                                try
                                {
                                    client.Desconectar();
                                    client.IniciarConexion();
                                    _Notificador.Evento(client.DireccionMAC, client.DireccionIP, "Por cambio de IP se reinicia la conexión con el concentrador");
                                }
                                catch (Exception ex)
                                {
                                    _Notificador.Error(client.DireccionMAC, client.DireccionIP, "Excepcion modificando la conexión con un concentrador por cambio de dirección IP");
                                    _Notificador.Error(client.DireccionMAC, client.DireccionIP, ex.Message);
                                }
                            }
                        }
                        // Poner la marca de procesado
                        client.Procesado = true;
                    }
                }
            }

            // Finalmente cerrar las conexiones no autorizadas
            foreach (var client in _ListaClientesTCP.ToList())
            {
                // A client whose first IniciarConexion threw was never added to the list, so only
                // clients that once connected come into this sweep.
                if (!client.Procesado)
                {
                    client.Desconectar();
                    _ListaClientesTCP.Remove(client);
                }
            }
        }
    }
}
