using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PAComun;

namespace Servicio_IntegracionNX1071
{
    public class Servicio_IntegracionNX1071 : PGNucleo.PGServicio, Shared.InterfacesServicio, Imagenes.Dominio.IConfiguracionImagenes
    {
        private Shared.Loggers.ILoggerEventos _LogEventos;
        private Comunicacion.Dominio.DTO.InfoComunicacionDTO _InfoComunicacion;

        private Consolas.Infraestructura.ConsolasRepository _RepoConsolas;
        private Terminales.Infraestructura.TerminalRepository _RepoTerminales;
        private Empleados.Infraestructura.EmpleadoRepository _RepoEmpleados;
        private TiposEmpleado.Infraestructura.TipoEmpleadoRepository _RepoTipoEmpleado;
        private MotivosCodificacion.Infraestructura.MotivosRepository _RepoMotivos;
        private Pacientes.Infraestructura.PacientesRepository _RepoPacientes;
        private Imagenes.Infraestructura.ImagenesRepository _RepoImagenes;
        private Avisos.Infraestructura.AvisosRepository _RepoAvisos;
        private Presencias.Infraestructura.PresenciaRepositorySQL _RepoPresencias;
        private AgendaTelefonica.Infraestructura.AgendaRepository _RepoAgendas;

        private Imagenes.Dominio.DTO.ConfiguracionImagen _ConfiguracionImagenesMotivos;
        private Imagenes.Dominio.DTO.ConfiguracionImagen _ConfiguracionImagenesSistema;
        private Imagenes.Dominio.DTO.ConfiguracionImagen _ConfiguracionImagenesPacientes;
        private Imagenes.Dominio.DTO.ConfiguracionImagen _ConfiguracionImagenesEmpleados;

        private Shared.Loggers.ILoggerConsolas _LogConsolas = null;
        private Comunicacion.Infraestructura.ComunicacionUDP _ComunicacionUDP = null;

        #region 1. INSTANCIACIÓN DE UN SERVICIO

        public Servicio_IntegracionNX1071()
        {
            this._LogEventos = new Shared.Loggers.LoggerEventos(this);
        }

        // Constantes de la clase que tienen que ser definidas por los hijos obligatoriamente.
        public override int IDServicio
        {
            get { return 50; }
        }

        public override string Nombre
        {
            get
            {
                return "Servicio de integración de consolas NX1071";
            }
        }

        public override string Descripcion
        {
            get
            {
                return "Servicio de integración de consolas NX1071";
            }
        }

        public override System.Drawing.Image Imagen
        {
            get
            {
                return PAComun.Properties.Resources.Servicio_IntegracionNX1071;
            }
        }

        public override bool RequiereLicencia
        {
            get { return true; }
        }

        protected override Type ClaseVentana
        {
            get { return typeof(View.FServicioIntegracion_NX1071); }
        }

        protected override Type ClaseConfiguracion
        {
            get { return typeof(PAComun.Clases.Areas.Servicios.Servicio_IntegracionNX1071.ConfiguracionServicio.ServicioIntegracionNX1071); }
        }

        // Acceso al objeto de configuración almacenado en la BD.
        private PAComun.Clases.Areas.Servicios.Servicio_IntegracionNX1071.ConfiguracionServicio.ServicioIntegracionNX1071 _MiConfiguracion
        {
            get { return this.Configuracion as PAComun.Clases.Areas.Servicios.Servicio_IntegracionNX1071.ConfiguracionServicio.ServicioIntegracionNX1071; }
        }

        // Creamos los eventos que recibe el servicio :
        public override List<Type> ClasesEventoRecepcion
        {
            get
            {
                List<Type> tmp = new List<Type>();

                // Eventos generales
                tmp.Add(typeof(Eventos.PGEvento_Timer1s));
                tmp.Add(typeof(Eventos.PGEvento_Timer1m));

                tmp.Add(typeof(PAComun.Clases.Areas.NewSistemaCodificaciones.Eventos.PAEvento_AgendaModificada));

                // Eventos generados por la actualización de los recursos en BD
                tmp.Add(typeof(PAComun.Clases.PAEvento_NotificacionCambio));
                tmp.Add(typeof(PAComun.Clases.Areas.NewSistemaCodificaciones.Eventos.PAEvento_TrabajadoresModificados));
                tmp.Add(typeof(PAComun.Clases.Areas.NewSistemaCodificaciones.Eventos.PAEvento_CambioInformacionTrabajador));
                tmp.Add(typeof(PAComun.Clases.PAEvento_RecursoModificado));
                tmp.Add(typeof(PAComun.Clases.PAEvento_RecursoAsignado));
                tmp.Add(typeof(PAComun.Clases.PGEvento_PinModificado));
                tmp.Add(typeof(PAComun.GestionPlazas.PGEvento_CambioPlaza));
                tmp.Add(typeof(PAComun.Clases.Areas.NewSistemaCodificaciones.Eventos.PAEvento_CambioInformacionCliente));
                tmp.Add(typeof(PAComun.Clases.Areas.SistemaAvisos.Eventos.SAEvento_DisparoAvisoFinalizado));
                tmp.Add(typeof(PAComun.SistemaAvisos.SAEvento_NuevaAccionPendiente));
                tmp.Add(typeof(PAComun.SistemaAvisos.SAEvento_InformacionAccionesPendientes));

                return tmp;
            }
        }

        #endregion

        #region 2. SEGUIMIENTO DEL CICLO DE VIDA DE UN SERVICIO

        protected override void OnIniciar()
        {
            _LogEventos.MostrarMensajesDebug(this._MiConfiguracion.MostrarMensajesDebug);
            _LogEventos.MensajeAtencion("", "", "--------------------------------------------------------", "0x000003");
            _LogEventos.MensajeAtencion("", "", "Iniciando el servicio de integracion con consolas NX1071", "0x000003");
            _LogEventos.MensajeAtencion("", "", "--------------------------------------------------------", "0x000003");

            _InfoComunicacion = new Comunicacion.Dominio.DTO.InfoComunicacionDTO(_MiConfiguracion.Puerto, _MiConfiguracion.PuertoUDP, _MiConfiguracion.HabilitarDeteccionUDP);

            if (this._LogConsolas == null) this._LogConsolas = new Shared.Loggers.LoggerConsolas(this.Ventana as View.FServicioIntegracion_NX1071);

            LeerConfiguracionImagenes();
            this.InicializarRepositorios();

            if (_MiConfiguracion.HabilitarDeteccionUDP)
            {
                _ComunicacionUDP = new Comunicacion.Infraestructura.ComunicacionUDP(this, _InfoComunicacion);
                _ComunicacionUDP.UDPIniciarComunicacion();
            }
            _LogEventos.MensajeAtencion("", "", "Servicio de integracion con consolas NX1071 iniciado correctamente", "0x000003");
        }


        protected override void OnFinalizar()
        {
            _RepoConsolas.GetAll().ForEach(x => x.CerrarConexion());

            if (_ComunicacionUDP != null)
                _ComunicacionUDP.UDPFinalizarComunicacion();
            _ComunicacionUDP = null;

            _LogEventos.MensajeAtencion("", "", "---------------------------------", "0x00000A");
            _LogEventos.MensajeAtencion("", "", "Servicio Finalizado correctamente", "0x00000A");
            _LogEventos.MensajeAtencion("", "", "---------------------------------", "0x00000A");
        }


        protected override void OnProcesarEvento(PGNucleo.PGEvento evento)
        {
            if (evento is Eventos.PGEvento_Timer1s)
            {
                if (this._ComunicacionUDP != null)
                {
                    this._ComunicacionUDP.MetodoPeriodico();
                }
            }
            else if (evento is Eventos.PGEvento_Timer1m)
            {
                List<int> listaIdsConsolasPendientesActualizacion = this.ActualizacionPeriodicaConsolas.ConsolasPendientesDeActualizacionPeriodica();
                if (listaIdsConsolasPendientesActualizacion.Count > 0)
                {
                    foreach (int id in listaIdsConsolasPendientesActualizacion)
                    {
                        Consolas.Aplicacion.UseCases.UseCaseUpdateInfo uc_UpdateInfo = new Consolas.Aplicacion.UseCases.UseCaseUpdateInfo(this, this._RepoConsolas, id);
                        uc_UpdateInfo.DoAction();
                    }
                }
            }
            else if (evento is PAComun.Clases.Areas.NewSistemaCodificaciones.Eventos.PAEvento_AgendaModificada)
            {
                PAComun.Clases.Areas.NewSistemaCodificaciones.Eventos.PAEvento_AgendaModificada evt = evento as PAComun.Clases.Areas.NewSistemaCodificaciones.Eventos.PAEvento_AgendaModificada;
                if (evt.Tipo == PAComun.Clases.Areas.NewSistemaCodificaciones.Eventos.PAEvento_AgendaModificada.TipoAgendaModificada.ModificadaNumero || evt.Tipo == PAComun.Clases.Areas.NewSistemaCodificaciones.Eventos.PAEvento_AgendaModificada.TipoAgendaModificada.NumeroEliminado)
                {
                    LogEventos.MensajeInformacion("", "", "Recibida notificación de cambios en la agenda", "0x023961");
                    AgendaTelefonica.Aplicacion.UseCases.UseCaseAgendaModified uc = new AgendaTelefonica.Aplicacion.UseCases.UseCaseAgendaModified(this);
                    uc.DoAction();
                }
            }
            else if (evento is PAComun.Clases.PAEvento_RecursoModificado)
            {
                PAComun.Clases.PAEvento_RecursoModificado evt = evento as PAComun.Clases.PAEvento_RecursoModificado;

                if (evt.AccionRealizada != PAComun.Clases.PAEvento_RecursoModificado.TipoAccion.Actualizado)
                    return;

                if (Enum.IsDefined(typeof(Consolas.Dominio.Enum.TipoConsolasPermitidas), evt.IDTipoRecurso))
                {
                    LogEventos.MensajeInformacion("", "", "Recibida notificación de cambios en la configuración de una consola", "0x000969");

                    Consolas.Aplicacion.UseCases.UseCaseConsolesModified uc = new Consolas.Aplicacion.UseCases.UseCaseConsolesModified(this);
                    uc.DoAction();
                }
                else if (Enum.IsDefined(typeof(Terminales.Dominio.Enum.TiposTerminalPermitidos), evt.IDTipoRecurso))
                {
                    if (evt.ConfiguracionModificada)
                    {
                        LogEventos.MensajeInformacion("", "", "Recibida notificación de cambios en la configuración de un terminal", "0x020969");

                        Terminales.Aplicacion.UseCases.UseCaseTerminalConfigModified uc = new Terminales.Aplicacion.UseCases.UseCaseTerminalConfigModified(this._RepoTerminales, this._RepoConsolas, _LogEventos);
                        uc.DoAction(evt.IDRecurso);
                    }
                }
                else if (Enum.IsDefined(typeof(Empleados.Aplicacion.Enum.TiposTarjeta), evt.IDTipoRecurso))
                {
                    if (evt.ConfiguracionModificada)
                    {
                        LogEventos.MensajeInformacion("", "", "Recibida notificación de cambios en las tarjetas de los trabajadores", "0x0F0969");

                        Empleados.Aplicacion.UseCases.UseCaseAllEmpleadosModified uc = new Empleados.Aplicacion.UseCases.UseCaseAllEmpleadosModified(this);
                        uc.DoAction();
                    }
                }
            }
            else if (evento is PAComun.GestionPlazas.PGEvento_CambioPlaza)
            {
                LogEventos.MensajeInformacion("", "", "Recibida notificación de cambios de plaza en los pacientes", "0x0009A8");

                Pacientes.Aplicacion.UseCases.UseCasePacienteCambioPlaza uc = new Pacientes.Aplicacion.UseCases.UseCasePacienteCambioPlaza(this);
                uc.DoAction();
            }
            else if (evento is PAComun.Clases.Areas.NewSistemaCodificaciones.Eventos.PAEvento_CambioInformacionCliente)
            {
                PAComun.Clases.Areas.NewSistemaCodificaciones.Eventos.PAEvento_CambioInformacionCliente evt = evento as PAComun.Clases.Areas.NewSistemaCodificaciones.Eventos.PAEvento_CambioInformacionCliente;
                LogEventos.MensajeInformacion("", "", String.Format("Recibida notificación de cambio en la información del paciente con ID {0} ", evt.IDCliente), "0x0009AA");

                Pacientes.Aplicacion.UseCases.UseCasePacienteInfoModified uc = new Pacientes.Aplicacion.UseCases.UseCasePacienteInfoModified(this);
                uc.DoAction(evt.IDCliente);
            }
            else if (evento is PAComun.Clases.Areas.NewSistemaCodificaciones.Eventos.PAEvento_TrabajadoresModificados)
            {
                LogEventos.MensajeInformacion("", "", "Recibida notificación de cambios en los permisos de los trabajadores", "0x030969");

                Empleados.Aplicacion.UseCases.UseCaseAllEmpleadosModified uc = new Empleados.Aplicacion.UseCases.UseCaseAllEmpleadosModified(this);
                uc.DoAction();
            }
            else if (evento is PAComun.Clases.Areas.NewSistemaCodificaciones.Eventos.PAEvento_CambioInformacionTrabajador)
            {
                PAComun.Clases.Areas.NewSistemaCodificaciones.Eventos.PAEvento_CambioInformacionTrabajador evt = evento as PAComun.Clases.Areas.NewSistemaCodificaciones.Eventos.PAEvento_CambioInformacionTrabajador;
                LogEventos.MensajeInformacion("", "", "Recibida notificación de cambios en la información del trabajador " + evt.Nombre, "0x0D0969");

                Empleados.Aplicacion.UseCases.UseCaseAllEmpleadosModified uc = new Empleados.Aplicacion.UseCases.UseCaseAllEmpleadosModified(this);
                uc.DoAction();
            }
            else if (evento is PAComun.Clases.PAEvento_RecursoAsignado)
            {
                PAComun.Clases.PAEvento_RecursoAsignado evt = evento as PAComun.Clases.PAEvento_RecursoAsignado;
                if (Enum.IsDefined(typeof(Empleados.Aplicacion.Enum.TiposTarjeta), evt.IDTipoRecurso))
                {
                    int? idEmpleado = evt.IDPersonaActual;
                    if (!idEmpleado.HasValue) idEmpleado = evt.IDPersonaAnterior;

                    LogEventos.MensajeInformacion("", "", "Recibida notificación de cambios en la asignación de las tarjetas de los trabajadores", "0x0F0969");

                    Empleados.Aplicacion.UseCases.UseCaseEmpleadoAccessInfoModified uc = new Empleados.Aplicacion.UseCases.UseCaseEmpleadoAccessInfoModified(this, idEmpleado);
                    uc.DoAction();
                }
            }
            else if (evento is PAComun.Clases.PGEvento_PinModificado)
            {
                PAComun.Clases.PGEvento_PinModificado evt = evento as PAComun.Clases.PGEvento_PinModificado;

                LogEventos.MensajeInformacion("", "", "Recibida notificación de cambios en el PIN de un trabajador", "0x040969");

                Empleados.Aplicacion.UseCases.UseCaseEmpleadoAccessInfoModified uc = new Empleados.Aplicacion.UseCases.UseCaseEmpleadoAccessInfoModified(this, evt.IDTrabajador);
                uc.DoAction();
            }
            else if (evento is PAComun.Clases.PAEvento_NotificacionCambio)
            {
                PAComun.Clases.PAEvento_NotificacionCambio evt = evento as PAComun.Clases.PAEvento_NotificacionCambio;

                if (evt.Tipo == PAComun.Clases.PAEvento_NotificacionCambio.TipoNotificacion.RestriccionesSoloLectura)
                {
                    LogEventos.MensajeInformacion("", "", "Recibida notificación de cambios en los permisos de acceso a la consola", "0x000968");

                    TiposEmpleado.Aplicacion.UseCases.UseCaseTipoEmpleadoModified uc = new TiposEmpleado.Aplicacion.UseCases.UseCaseTipoEmpleadoModified(this);
                    Shared.UseCaseResult ucr = uc.DoAction();

                    if (ucr.ContainsResult(Shared.UseCaseResult.Result.Error))
                    {
                        LogEventos.MensajeError("", "", "Error actualizando la lista de permisos de los tipos de trabajador", "0x000670");
                    }
                }
                else if (evt.Tipo == PAComun.Clases.PAEvento_NotificacionCambio.TipoNotificacion.ConfigModificadaTipoMotivo)
                {
                    LogEventos.MensajeInformacion("", "", "Recibida notificación de cambios en la lista de motivos", "0x000967");

                    MotivosCodificacion.Aplicacion.UseCases.UseCaseMotivosModified uc = new MotivosCodificacion.Aplicacion.UseCases.UseCaseMotivosModified(this);
                    uc.DoAction();
                }
                else if (evt.Tipo == PAComun.Clases.PAEvento_NotificacionCambio.TipoNotificacion.Imagenes)
                {
                    LogEventos.MensajeInformacion("", "", "Recibida notificación de cambios en las imágenes del sistema", "0x000AA7");

                    global::Servicio_IntegracionNX1071.Imagenes.Aplicacion.UseCases.UseCaseSystemImagesModified uc = new global::Servicio_IntegracionNX1071.Imagenes.Aplicacion.UseCases.UseCaseSystemImagesModified(this);
                    uc.DoAction();
                }
                else if (evt.Tipo == PAComun.Clases.PAEvento_NotificacionCambio.TipoNotificacion.ConfigModificadaReglasAlarma)
                {
                    LogEventos.MensajeInformacion("", "", "Recibida notificación de cambios en las reglas de alarma", "0x000AB1");

                    Consolas.Aplicacion.UseCases.UseCaseAlarmRulesModified uc = new Consolas.Aplicacion.UseCases.UseCaseAlarmRulesModified(this);
                    uc.DoAction();
                }
                else if (evt.Tipo == PAComun.Clases.PAEvento_NotificacionCambio.TipoNotificacion.ConfigModificadaZonas)
                {
                    LogEventos.MensajeInformacion("", "", "Recibida notificación de cambios en el árbol de zonas", "0x000AB2");

                    if (evt.RecursosModificados.Any(x => Enum.IsDefined(typeof(Consolas.Dominio.Enum.TipoConsolasPermitidas), x.IDTipoRecurso)))
                    {
                        LogEventos.MensajeDebug("", "", "Detectadas modificaciones en alguna consola. Recargando toda la configuración", "0x000AB2");

                        Consolas.Aplicacion.UseCases.UseCaseConsolesModified uc = new Consolas.Aplicacion.UseCases.UseCaseConsolesModified(this);
                        uc.DoAction();
                    }
                    else if (evt.RecursosModificados.Any(x => Enum.IsDefined(typeof(Terminales.Dominio.Enum.TiposTerminalPermitidos), x.IDTipoRecurso)))
                    {
                        LogEventos.MensajeDebug("", "", "Detectadas modificaciones en terminales. Recargando la configuración de los terminales", "0x000AB2");

                        Consolas.Aplicacion.UseCases.UseCaseZonesTreeModified uc = new Consolas.Aplicacion.UseCases.UseCaseZonesTreeModified(this);
                        uc.DoAction();
                    }

                    LogEventos.MensajeDebug("", "", "Refrescando las consolas en el servidor UDP", "0x000AB2");

                    if (this._ComunicacionUDP != null)
                        this._ComunicacionUDP.RefrescarConsolasUDP(this._RepoConsolas);
                }
            }
            else if (evento is PAComun.Clases.Areas.SistemaAvisos.Eventos.SAEvento_DisparoAvisoFinalizado)
            {
                try
                {
                    PAComun.Clases.Areas.SistemaAvisos.Eventos.SAEvento_DisparoAvisoFinalizado evt = evento as PAComun.Clases.Areas.SistemaAvisos.Eventos.SAEvento_DisparoAvisoFinalizado;
                    if (evt.Aviso.IDTipoAviso == (int)PAComun.SistemaAvisos.SAEnumTipoAviso.SAABuscar)
                    {
                        LogEventos.MensajeDebug("", "", "Recibida notificación alarma finalizada", "0x000977");

                        Avisos.Aplicacion.UseCases.UseCaseAlarmCodified uc = new Avisos.Aplicacion.UseCases.UseCaseAlarmCodified(this, evt.DisparoAviso.IDDisparoAviso);
                        uc.DoAction();
                    }
                    else if (evt.Aviso.IDTipoAviso == (int)PAComun.SistemaAvisos.SAEnumTipoAviso.SAATareasPersonal)
                    {
                        LogEventos.MensajeDebug("", "", "Recibida notificación de tarea finalizada", "0x001977");

                        Avisos.Aplicacion.UseCases.UseCaseTaskCodified uc = new Avisos.Aplicacion.UseCases.UseCaseTaskCodified(this, evt.DisparoAviso.IDDisparoAviso);
                        uc.DoAction();
                    }
                }
                catch (Exception ex)
                {
                    LogEventos.MensajeExcepcion("", "", "Error procesando evento SAEvento_DisparoAvisoFinalizado", "0x000978", ex);
                }
            }
            else if (evento is PAComun.SistemaAvisos.SAEvento_NuevaAccionPendiente)
            {
                PAComun.SistemaAvisos.SAEvento_NuevaAccionPendiente evt = (PAComun.SistemaAvisos.SAEvento_NuevaAccionPendiente)evento;
                this.ProcesarEvento_NuevaAccionPendiente(evt);
            }
            else if (evento is PAComun.SistemaAvisos.SAEvento_InformacionAccionesPendientes)
            {
                PAComun.SistemaAvisos.SAEvento_InformacionAccionesPendientes informacionAcciones = evento as PAComun.SistemaAvisos.SAEvento_InformacionAccionesPendientes;
                foreach (PAComun.SistemaAvisos.SAEvento_NuevaAccionPendiente evt in informacionAcciones.ListaEventosAccionPendientes)
                {
                    this.ProcesarEvento_NuevaAccionPendiente(evt);
                }
            }
        }
        #endregion

        #region 3. ACCESO A LOS REPOSITORIOS DEL SERVICIO
        public Shared.Loggers.ILoggerEventos LogEventos
        {
            get { return this._LogEventos; }
        }

        public Shared.Loggers.ILoggerConsolas LogConsolas
        {
            get { return this._LogConsolas; }
        }

        public Consolas.Dominio.IConsolasRepository RepoConsolas
        {
            get { return this._RepoConsolas; }
        }

        public Terminales.Dominio.ITerminalRepository RepoTerminales
        {
            get { return this._RepoTerminales; }
        }

        public Empleados.Dominio.IEmpleadoRepository RepoEmpleados
        {
            get { return this._RepoEmpleados; }
        }

        public TiposEmpleado.Dominio.ITipoEmpleadoRepository RepoTipoEmpleados
        {
            get { return this._RepoTipoEmpleado; }
        }

        public MotivosCodificacion.Dominio.IMotivosRepository RepoMotivos
        {
            get { return this._RepoMotivos; }
        }

        public Pacientes.Dominio.IPacientesRepository RepoPacientes
        {
            get { return this._RepoPacientes; }
        }

        public Imagenes.Dominio.IImagenesRepository RepoImagenes
        {
            get { return this._RepoImagenes; }
        }

        public Avisos.Dominio.IAvisosRepository RepoAvisos
        {
            get { return this._RepoAvisos; }
        }

        public Presencias.Dominio.IPresenciaRepository RepoPresencias
        {
            get { return this._RepoPresencias; }
        }

        public AgendaTelefonica.Dominio.IAgendaRepository RepoAgendas
        {
            get { return this._RepoAgendas; }
        }

        public Consolas.Dominio.IActualizacionPeriodicaConsolas ActualizacionPeriodicaConsolas
        {
            get { return this._RepoConsolas; }
        }

        #endregion
        


        #region ADAPTACION AL SERVIDOR

        public PAComun.Clases.Areas.Servicios.Servicio_IntegracionNX1071.ConfiguracionServicio.ServicioIntegracionNX1071 GetConfiguracionServicio
        { get { return this._MiConfiguracion; } }

        public void EnviarEventoAlServidor(PGNucleo.PGEvento evento)
        {
            this.Servidor.EnviarEvento(this, evento);
        }

        public Imagenes.Dominio.DTO.ConfiguracionImagen ConfiguracionImagenesSistema { get { return this._ConfiguracionImagenesSistema; } }
        public Imagenes.Dominio.DTO.ConfiguracionImagen ConfiguracionImagenesMotivos { get { return this._ConfiguracionImagenesMotivos; } }
        public Imagenes.Dominio.DTO.ConfiguracionImagen ConfiguracionImagenesPacientes { get { return this._ConfiguracionImagenesPacientes; } }
        public Imagenes.Dominio.DTO.ConfiguracionImagen ConfiguracionImagenesEmpleados { get { return this._ConfiguracionImagenesEmpleados; } }
        #endregion

        #region AUXILIARES
        private void InicializarRepositorios()
        {
            Consolas.Infraestructura.ConsolasPersistenceSQL consolasPersitence = new Consolas.Infraestructura.ConsolasPersistenceSQL(_LogEventos);
            this._RepoConsolas = new Consolas.Infraestructura.ConsolasRepository(this, consolasPersitence, _InfoComunicacion);
            ActualizacionPeriodicaConsolas.SetTiempoActualizacionPeriodica(_MiConfiguracion.TiempoActualizacionAutomatica);            
            Application.DoEvents();

            Terminales.Infraestructura.TerminalPersistenceSQL terminalPersistence = new Terminales.Infraestructura.TerminalPersistenceSQL();
            this._RepoTerminales = new Terminales.Infraestructura.TerminalRepository(_LogEventos, terminalPersistence);
            Application.DoEvents();

            Empleados.Infraestructura.EmpleadoPersistenceSQL empleadoPersistence = new Empleados.Infraestructura.EmpleadoPersistenceSQL(_LogEventos);
            this._RepoEmpleados = new Empleados.Infraestructura.EmpleadoRepository(empleadoPersistence, _LogEventos);
            Application.DoEvents();

            TiposEmpleado.Infraestructura.TipoEmpleadoPersistenceSQL tipoEmpleadoPersistence = new TiposEmpleado.Infraestructura.TipoEmpleadoPersistenceSQL(_LogEventos);
            this._RepoTipoEmpleado = new TiposEmpleado.Infraestructura.TipoEmpleadoRepository(tipoEmpleadoPersistence, _LogEventos);
            Application.DoEvents();

            MotivosCodificacion.Infraestructura.MotivosPersistenceSQL motivosPersistence = new MotivosCodificacion.Infraestructura.MotivosPersistenceSQL(_LogEventos);
            this._RepoMotivos = new MotivosCodificacion.Infraestructura.MotivosRepository(motivosPersistence, _LogEventos);
            Application.DoEvents();

            Pacientes.Infraestructura.PacientesPersistenceSQL pacientesPersistence = new Pacientes.Infraestructura.PacientesPersistenceSQL(_LogEventos);
            this._RepoPacientes = new Pacientes.Infraestructura.PacientesRepository( pacientesPersistence, _LogEventos);
            Application.DoEvents();

            Imagenes.Infraestructura.ImagenesPersistenceSQL imagenesPersistence = new Imagenes.Infraestructura.ImagenesPersistenceSQL(_LogEventos);
            Imagenes.Infraestructura.HashSHA256 hashGenerator = new Imagenes.Infraestructura.HashSHA256();
            this._RepoImagenes = new Imagenes.Infraestructura.ImagenesRepository(imagenesPersistence, hashGenerator, _LogEventos);
            LeerConfiguracionImagenes();
            this._RepoImagenes.SetFormatoImagenMotivo(this._ConfiguracionImagenesMotivos);
            this._RepoImagenes.SetFormatoImagenEmpleado(this._ConfiguracionImagenesEmpleados);
            this._RepoImagenes.SetFormatoImagenPaciente(this._ConfiguracionImagenesPacientes);
            this._RepoImagenes.SetFormatoImagenSistema(this._ConfiguracionImagenesSistema);
            Application.DoEvents();

            Avisos.Infraestructura.AvisosRepositoryPersistenceSQL avisosPersistence = new Avisos.Infraestructura.AvisosRepositoryPersistenceSQL(_LogEventos);
            this._RepoAvisos = new Avisos.Infraestructura.AvisosRepository(avisosPersistence, _LogEventos);
            Application.DoEvents();

            this._RepoPresencias = new Presencias.Infraestructura.PresenciaRepositorySQL(_LogEventos);
            Application.DoEvents();

            AgendaTelefonica.Infraestructura.AgendaPersistenceSQL agendaPersistence = new AgendaTelefonica.Infraestructura.AgendaPersistenceSQL();
            this._RepoAgendas = new AgendaTelefonica.Infraestructura.AgendaRepository(agendaPersistence, _LogEventos);


            // Limpiado para el resto de refrescados posteriores
            // Al inicio deben estar vacios
            this._LogConsolas.EliminarTodasConsolas();
            ActualizarTodosRepositorios();
        }

        private void LeerConfiguracionImagenes()
        {
            using (BD.BDDataContext dbContext = new BD.BDDataContext())
            {
                BD.PGT_Servicio servicio = dbContext.PGT_Servicios.FirstOrDefault(x => x.ID == 32);
                PAComun.NewServicioConfiguracionIP.NewCfgServicioConfiguracionIP cfg = (servicio == null ? null : servicio.LeerConfiguracion()) as PAComun.NewServicioConfiguracionIP.NewCfgServicioConfiguracionIP;
                if (cfg != null)
                {
                    this._ConfiguracionImagenesMotivos = new Imagenes.Dominio.DTO.ConfiguracionImagen(cfg.ImagenTipoMotivoDimX, cfg.ImagenTipoMotivoDimY,
                        (PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.Imagenes.GestorImagen.TipoFormato)cfg.FormatoImagenTipoMotivo);
                    this._ConfiguracionImagenesPacientes = new Imagenes.Dominio.DTO.ConfiguracionImagen(cfg.ImagenClienteDimX, cfg.ImagenClienteDimY,
                        (PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.Imagenes.GestorImagen.TipoFormato)cfg.FormatoImagenCliente);
                    this._ConfiguracionImagenesEmpleados = new Imagenes.Dominio.DTO.ConfiguracionImagen(cfg.ImagenTrabajadorDimX, cfg.ImagenTrabajadorDimY,
                        (PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.Imagenes.GestorImagen.TipoFormato)cfg.FormatoImagenTrabajador);
                    this._ConfiguracionImagenesSistema = new Imagenes.Dominio.DTO.ConfiguracionImagen(800, 480, PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.Imagenes.GestorImagen.TipoFormato.JPEG);
                }
            }
        }

        private void ActualizarTodosRepositorios()
        {
            this._RepoAgendas.RefreshAll();
            Application.DoEvents();

            this._RepoEmpleados.RefreshAll();
            Application.DoEvents();

            this._RepoTipoEmpleado.RefreshAll();
            Application.DoEvents();

            this._RepoMotivos.RefreshAll();
            Application.DoEvents();

            this._RepoConsolas.RefreshAll();
            Application.DoEvents();

            this._RepoTerminales.RefreshAll();
            Application.DoEvents();

            this._RepoPacientes.RefreshAll(this._RepoTerminales);
            Application.DoEvents();

            this._RepoAvisos.RefreshAll(this._RepoTerminales.GetAll().Select(x => x.ID).ToList());
        }

        private void ProcesarEvento_NuevaAccionPendiente(PAComun.SistemaAvisos.SAEvento_NuevaAccionPendiente ev)
        {
            if (ev.Aviso.IDZona.HasValue == false)
                return;

            if (ev.Aviso.IDTipoAviso == (int)PAComun.SistemaAvisos.SAEnumTipoAviso.SAABuscar)
            {
                if (ev.AccionPendiente.IDTipoAccion != (int)PAComun.SistemaAvisos.SAEnumTipoAccionAviso.SAADestinoPaciente)
                {
                    return;
                }

                if (ev.AccionPendiente.IDAccionPendiente.HasValue == false)
                {
                    _LogEventos.MensajeError("", "", "Error procesando evento SAEvento_NuevaAccionPendiente. No ha llegado idAccionPendiente", "0x0014F");
                    return;
                }

                try
                {
                    Avisos.Aplicacion.UseCases.UseCaseNewAlarm uc = new Avisos.Aplicacion.UseCases.UseCaseNewAlarm(this, ev.Aviso, ev.AccionPendiente);
                    uc.DoAction();

                }
                catch (Exception exc)
                {
                    _LogEventos.MensajeExcepcion("", "", "Error procesando evento SAEvento_NuevaAccionPendiente", "0x0014A", exc);
                    return;
                }
            }

            if (ev.Aviso.IDTipoAviso == (int)PAComun.SistemaAvisos.SAEnumTipoAviso.SAATareasPersonal)
            {
                if (ev.AccionPendiente.IDTipoAccion != (int)PAComun.SistemaAvisos.SAEnumTipoAccionAviso.SAATareaPersonal)
                {
                    return;
                }

                try
                {
                    Avisos.Aplicacion.UseCases.UseCaseNewTask uc = new Avisos.Aplicacion.UseCases.UseCaseNewTask(this, ev.Aviso, ev.AccionPendiente.DisparoAviso);
                    uc.DoAction();
                }
                catch (Exception exc)
                {
                    _LogEventos.MensajeExcepcion("", "", "Error procesando evento SAEvento_NuevaAccionPendiente", "0x0014AB", exc);
                }

            }
        }

        #endregion
    }
}
