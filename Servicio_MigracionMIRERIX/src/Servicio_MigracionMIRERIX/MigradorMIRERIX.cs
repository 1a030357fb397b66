/*
 * Synchronises a local care database with a remote care-records API: it imports workers, zones,
 * residents, coding reasons and plans, and exports finished tasks, alarms and clock-ins as care
 * registers. Migrar needs a prior successful Conectar. It queues migrators chosen by configuration
 * and licence, runs them in insertion order, isolates each failure, and then broadcasts change
 * notifications. Finished tasks and alarms arrive through synchronous overrides that block on
 * async methods. Those methods check the local action rows and migration mapping rows, build a
 * CareRegisterToSave with text fields, post it, and record the mapping on success. The remote
 * client, the authentication flag and the center id are static and shared by every instance; the
 * data context, the semaphore and the alarm sheet cache belong to each instance.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq.SqlClient;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using BD;
using Newtonsoft.Json;
using PAComun;
using PAComun.Clases;
using PAComun.Clases.Areas.NewSistemaCodificaciones.MotivosCodificacion.SAParametroCodificacion.SAParametroCodificacionLista;
using PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion;
using PAComun.Clases.SistemaAvisos;
using PAComun.GestionPlazas;
using PAComun.SistemaAvisos;
using PGNucleo;
using Servicio_Migracion;
using Servicio_Migracion.Clases.ServicioMigracion;
using Servicio_MigracionMIRERIX.Migradores;
using Servicio_MigracionMIRERIX.Migradores.ObjetoMigrable;
using Servicio_MigracionMIRERIX.SyteRen.Types;
using static Servicio_Migracion.Migrador;
using SyteRen.Models;
using System.Linq;
using SyteRen.Services;
using SyteRen.Types;
using System.Data.Linq;
using Servicio_MigracionMIRERIX.Properties;

namespace Servicio_MigracionMIRERIX
{
    /// <summary>
    /// The constructor stores a ConfiguracionServicio_MigracionMIRERIX in the inherited
    /// Configuracion. Members cast it back with "as" to read the remote address, credentials and
    /// center id, which are not on the base configuration type.
    /// </summary>
    public class MigradorMIRERIX : Migrador
    {
        /// <summary>
        /// Set from the configured center id in the constructor. Because it is static, every
        /// instance shares it, and the most recently constructed migrator's value wins.
        /// </summary>
        private static int _idCenter = 0;

        /// <summary>
        /// Cliente que se conectará con Mirerix.
        /// </summary>
        private static MirerixClient clienteMirerix;

        /// <summary>
        /// Indica si se ha iniciado sesión en Mirerix.
        /// </summary>
        private static bool _autenticated = false;

        /// <summary>
        /// Indica el Id del último fichaje migrado.
        /// </summary>
        private long IDUltimoFichajeMigrado { get; set; }

        /// <summary>
        /// Indica si se ha iniciado sesión en el la API de Mirerix.
        /// </summary>
        protected bool ConexionEstablecida => _autenticated;

        /// <summary>
        /// These static lists start empty once per process and are shared by every instance, so
        /// constructing a new migrator does not reset them.
        /// </summary>
        private static List<global::SyteRen.Types.Care> ListCares = new List<global::SyteRen.Types.Care>();
        private static List<ObjetoMigrableZonaMirerix> ListZonas = new List<ObjetoMigrableZonaMirerix>();

        /// <summary>
        /// Static like the lists above: one shared collection for all instances, created once when
        /// the class is first used.
        /// </summary>
        private static List<RootObject> _ListaTareasPlanificadas = new List<RootObject>();

        /// <summary>
        /// Has an initial count of 1, so only one alarm export at a time can run inside
        /// ExportarAlarmaFinalizadaAMirerix. It is an instance field, so two migrator instances do
        /// not block each other.
        /// </summary>
        private SemaphoreSlim semaphore = new SemaphoreSlim(1);

        private static List<RootObject> _ListaTareasManuales = new List<RootObject>();

        /// <summary>
        /// Cache for the id of the remote care sheet that receives alarm registers. It stays null
        /// until GetIDCareMigrarAlarmas finds a matching sheet.
        /// </summary>
        private int? iDCareMigrarAlarmas;

        private const int sumIdTrabajadores = 100000000;

        private const int sumIdClientes = 900000000;

        private const int desplazamientoCareId = 10000000;

        private const int desplazamientoResidentCareId = 1000;

        private const int desplazamientoIdCare = 10000000;
        /// <summary>
        /// Reports to the base migration framework which kind of migrator this is.
        /// </summary>
        public override PAComun.Clases.ServicioMigracion.TipoMigracion GetTipoMigrador => PAComun.Clases.ServicioMigracion.TipoMigracion.MIRERIX;


        /// <summary>
        /// Constructor del <see cref="MigradorMIRERIX"/>
        /// </summary>
        public MigradorMIRERIX(ConfiguracionServicio_MigracionMIRERIX configuracion) : base()
        {
            // Must be assigned before the next lines, which read the address, user, password and
            // center id through it.
            Configuracion = configuracion;
            // Replaces the static client used by every instance. The latest construction therefore
            // decides which address and credentials all migrators use.
            clienteMirerix = new MirerixClient((Configuracion as ConfiguracionServicio_MigracionMIRERIX).URLMirerixService, (Configuracion as ConfiguracionServicio_MigracionMIRERIX).MirerixUser, (Configuracion as ConfiguracionServicio_MigracionMIRERIX).MirerixPassword);
            _idCenter = (Configuracion as ConfiguracionServicio_MigracionMIRERIX).MirerixIdCentroResidencial;
            // Each instance gets its own data context. Every query, incident and SubmitChanges in
            // this class goes through it.
            _DC = new BD.BDDataContext();
            // The dictionary is created only when it is null, so an existing one keeps its entries
            // across constructions.
            if (TareasCuidadosMigradas == null)
            {
                TareasCuidadosMigradas = new Dictionary<string, TareaCuidadoMigrada>();
            }
        }

        /// <summary>
        /// Conecta con la API de <see cref="MigradorMIRERIX"/>
        /// </summary>
        public override void Conectar()
        {
            // The flag is set only after Login returns. If Login throws, the flag stays false and
            // Migrar refuses to run.
            clienteMirerix.Login();
            _autenticated = true;
        }

        /// <summary>
        /// Establece la conexión con el web service remoto
        /// </summary>
        /// <param name="baseUri">Dirección base del web service</param>
        /// <param name="userName">Usuario con el que se va a iniciar sesión</param>
        /// <param name="password">Contraseña del usuario</param>
        public void ComprobarConexion(string baseUri, string userName, string password)
        {
            // Logs in with the supplied address and credentials instead of the configured ones,
            // and leaves the authentication flag untouched. A successful check does not by itself
            // allow Migrar to run.
            clienteMirerix.Login(baseUri, userName, password);
        }

        /// <summary>
        /// Desconecta de la API de <see cref="MigradorMIRERIX"/>
        /// </summary>
        public override void Desconectar()
        {
            // Only clears the shared flag; no call is made on the client. From now on Migrar stops
            // at its first check until Conectar succeeds again.
            _autenticated = false;
        }

        /// <summary>
        /// Realiza la migración de datos
        /// </summary>
        public override void Migrar()
        {
            // Without a successful Conectar nothing is queued and no change notification is sent.
            if (!ConexionEstablecida)
            {
                EnviarEventoLog(Resources.MigradorResiPlus_NoSePuedeRealizarLaMigracionPorqueLaConexionCo_Etc);
                return;
            }

            // The order of Add calls below is the order in which the queued migrations run in the
            // loop further down.
            IList<global::SyteRen.Models.Migracion> listaMigraciones = new List<global::SyteRen.Models.Migracion>();

            if (Configuracion.MigrarTrabajadores)
            {
                // Each migrator receives the same configuration and the shared client. Its log
                // messages are forwarded through EnviarEventoLog so they appear in the service
                // log.
                var migrador = new MigradorTrabajadoresMirerix(Configuracion, clienteMirerix);
                migrador.MensajeLog += EnviarEventoLog;
                // EliminarRegistros comes from configuration for workers and residents. Zones,
                // reasons and clock-ins leave it at the Migracion default, while plans always set
                // it to true.
                listaMigraciones.Add(new Migracion { EliminarRegistros = Configuracion.EliminarTrabajador, Nombre = "Trabajadores", Migrador = migrador});
            }
            else
            {
                EnviarEventoLog("El sistema está configurado para no migrar los trabajadores");
            }

            if (Configuracion.MigrarZonas)
            {
                var migrador = new MigradorZonasMirerix(false, Configuracion, clienteMirerix);
                migrador.MensajeLog += EnviarEventoLog;
                listaMigraciones.Add(new Migracion { Nombre = "Zonas", Migrador = migrador});
            }
            else
            {
                EnviarEventoLog("El sistema está configurado para no migrar las zonas");
            }

            if (Configuracion.MigrarClientes)
            {
                var migrador = new MigradorClientesMirerix(Configuracion, clienteMirerix);
                migrador.MensajeLog += EnviarEventoLog;
                listaMigraciones.Add(new Migracion { EliminarRegistros = Configuracion.EliminarCliente, Nombre = "Residentes", Migrador = migrador});
            }
            else
            {
                EnviarEventoLog("El sistema está configurado para no migrar los clientes");
            }

            // Licence gate: reasons, plans, task and alarm export, and clock-in export happen only
            // when the licence flag is set. Without it, only workers, zones and residents can be
            // queued.
            if (PGNucleo.PGFContenedorServidor.IContenedorServidor.Licencia.TareasMIRERIX)
            {
                var migrador = new MigradorMotivosAccion(Configuracion, clienteMirerix);
                migrador.MensajeLog += EnviarEventoLog;
                // Reasons are queued before plans, tasks and clock-ins, so within one run they are
                // processed first.
                listaMigraciones.Add(new Migracion { Nombre = "Motivos Codificación", Migrador = migrador });

                if (Configuracion.ImportarTareas)
                {
                    var migradorPlanes = new MigradorPlanesMirerix(Configuracion, clienteMirerix);
                    migradorPlanes.MensajeLog += EnviarEventoLog;
                    // Care plans always delete local records that are not present in Mirerix,
                    // regardless of configuration.
                    listaMigraciones.Add(new Migracion { EliminarRegistros=true, Nombre = "Planes", Migrador = migradorPlanes });
                }
                else
                {
                    EnviarEventoLog("El sistema está configurado para no migrar planes de tareas");
                }

                // Task export requires both the setting and an initial migration. In later runs
                // nothing is logged either, because the else branch also requires
                // MigracionInicial.
                if (Configuracion.ExportarTareas && MigracionInicial)
                {
                    var migradorTareas = new MigradorTareasMirerix(Configuracion, clienteMirerix);
                    migradorTareas.MensajeLog += EnviarEventoLog;
                    // Export entries set Origen, Destino and Tipo explicitly. Import entries leave
                    // them at the model defaults, and those defaults are what the start and finish
                    // log lines print for them.
                    listaMigraciones.Add(new Migracion { Nombre = "Tareas", Migrador = migradorTareas, Destino = DestinoMigracion.Mirerix, Origen = DestinoMigracion.Qualeto, Tipo = global::SyteRen.Models.TipoMigracion.Exportación });
                }
                else if(MigracionInicial)
                {
                    EnviarEventoLog("El sistema está configurado para no exportar las tareas");
                }

                if (Configuracion.ExportarAlarmas&& MigracionInicial)
                {
                    // Alarms are not queued. They are exported right here, synchronously, before
                    // any queued migration runs, including workers and residents.
                    MigrarAlarmasNoMigradas();
                }
                else if(MigracionInicial)
                {
                    EnviarEventoLog("El sistema está configurado para no exportar las alarmas");
                }

                // Clock-in export does not depend on MigracionInicial, so it is queued on every
                // run where the setting is on.
                if (Configuracion.ExportarFichajes)
                {
                    var migradorFichajes = new MigradorFichajesMirerix(Configuracion, clienteMirerix);
                    migradorFichajes.MensajeLog += EnviarEventoLog;
                    listaMigraciones.Add(new Migracion {Nombre = "Fichajes", Migrador = migradorFichajes, Destino = DestinoMigracion.Mirerix, Origen = DestinoMigracion.Qualeto, Tipo = global::SyteRen.Models.TipoMigracion.Exportación });
                }
                else
                {
                    EnviarEventoLog("El servicio no está configurado para exportar los fichajes...");
                }
            }

            //Se inicia cada migración
            foreach (global::SyteRen.Models.Migracion migracion in listaMigraciones)
            {
                // Start line for each queued migration, printed before its import begins.
                EnviarEventoLog(string.Format("Migración: Inicia {0} de {1} desde {2} a {3}...", migracion.Tipo.ToString(), migracion.Nombre, migracion.Origen, migracion.Destino.ToString()));
                // Each migration has its own try, so a failure is logged and the loop continues
                // with the next entry.
                try
                {
                    // The import step of the migrator; any exception skips the deletion below.
                    migracion.Migrador.MigrarObjetos();

                    //Si el tipo de migración está marcado, se eliminan los que no vienen en la migración
                    if (migracion.EliminarRegistros)
                    {
                        // Reached only when MigrarObjetos returned without throwing, so a failed
                        // import never leads to deleting local records.
                        EnviarEventoLog($"Eliminación: Inicia eliminación de registros de {migracion.Nombre}...");

                        // Deletion has its own catch. Its failure is reported separately from the
                        // import, and the finish messages still follow.
                        try
                        {
                            migracion.Migrador.EliminarObjetosDeHelpex();
                        }
                        catch (Exception ex)
                        {
                            string errorString = $"ERROR: Eliminando registros de {migracion.Nombre} - {ex.Message}.";
                            // Errors go both to the application log, with the exception, and to
                            // the service event log, which carries only the message.
                            PGNucleo.PGLog.LogError(errorString, ex);
                            EnviarEventoLog(errorString);
                        }

                        EnviarEventoLog($"Eliminación: Finaliza eliminación de registros de {migracion.Nombre}.");
                    }

                }
                catch (Exception ex)
                {
                    string errorString = $"ERROR: Realizando la {migracion.Tipo.ToString()} de {migracion.Nombre} desde {migracion.Origen} a {migracion.Destino.ToString()}. - {ex.Message}.";
                    PGNucleo.PGLog.LogError(errorString, ex);
                    EnviarEventoLog(errorString);
                }
                // The finish line is written for every entry, whether it succeeded or failed.
                EnviarEventoLog(string.Format("Migración: Finaliza {0} de {1} desde {2} a {3}.", migracion.Tipo.ToString(), migracion.Nombre, migracion.Origen, migracion.Destino.ToString()));
            }

            //Una vez migrado todo enviamos avisos si han habido cambios en plazas y residentes para que actualice la caché
            PAEvento_NotificacionCambio eventCambio = new PAEvento_NotificacionCambio() { Tipo = PAEvento_NotificacionCambio.TipoNotificacion.General };

            // Both notifications are sent even when some migrations failed: first a general change
            // notice, then a place change event.
            ServicioMigracion.Servidor.EnviarEvento(ServicioMigracion, eventCambio);

            ServicioMigracion.Servidor.EnviarEvento(ServicioMigracion, new PGEvento_CambioPlaza());
        }

        /// <summary>
        /// Migra las alarmas que no han podido exportarse por algún error.
        /// </summary>
        private void MigrarAlarmasNoMigradas()
        {
            // One try covers the whole method. An exception ends processing of all remaining
            // alarms and is logged without being rethrown, so Migrar carries on.
            try
            {
                PGLog.LogInfo("MigradorAlarmas: inicio de lectura de elementos para MigradorAlarmas");
                PGLog.LogInfo("Iniciando lectura de info para el MigradorAlarmas");
                
                //Sacamos las alarmas no migradas
                List<VSBA_AvisoDisparado> accionesRealizadasParaExportar = _DC.VSBA_AvisoDisparados.Where( a => a.IDTipoAviso == (int)PAComun.Clases.SistemaAvisos.TipoAviso.Alarma && !a.DisparoVivo).ToList();
                // These are firing ids already recorded under the alarm table name. A successful
                // export records the firing id under that same name, so exported alarms are
                // skipped in later runs. All non-live alarm firings are loaded first and filtered
                // in memory.
                HashSet<int> accionesRealizadasYaMigradas = new HashSet<int>(_DC.MIG_Migracions.Where(tm => tm.Tabla == ObjetoMigrableAlarma.NombreTablaMigracion).Select(x => x.IDQualeto));
                // With an empty set the loaded list is kept unchanged, so every non-live alarm
                // firing is tried.
                if (accionesRealizadasYaMigradas.Count() > 0)
                {
                    accionesRealizadasParaExportar = accionesRealizadasParaExportar.Where(a => !accionesRealizadasYaMigradas.Contains(a.IDDisparoAviso)).ToList();
                }
                List<SBA_PersonalEnHabitacion> personalEnHabitaciones = _DC.SBA_PersonalEnHabitacions.Where(x => accionesRealizadasParaExportar.Select(a => a.IDDisparoAviso).Contains(x.IDDisparoAviso)).ToList();
                PGLog.LogInfo("MigradorTareas: listaAccionesRealizadasParExportar leida");
                Descansa();

                foreach (VSBA_AvisoDisparado alarma in accionesRealizadasParaExportar)
                {
                    // An alert missing from SBA_Avisos is skipped without any message.
                    SBA_Aviso avisoEntero = _DC.SBA_Avisos.FirstOrDefault(x => x.ID == alarma.IDAviso);
                    if (avisoEntero != null)
                    {
                        // Only the firing selected in the outer query is exported.
                        foreach (SBA_DisparoAviso disparoAviso in avisoEntero.SBA_DisparoAvisos.Where(d => d.ID == alarma.IDDisparoAviso))
                        {
                           // The SADisparoAviso carries only the date and the alert and firing
                           // ids. Those are the only firing values the export reads.
                           SAAviso aviso = SAAviso.DeBD(avisoEntero, disparoAviso);
                           SADisparoAviso disparo=new SADisparoAviso { Fecha = disparoAviso.Fecha, IDAviso = disparoAviso.IDAviso, IDDisparoAviso = disparoAviso.ID };
                           // This goes through the public override, so the semaphore and the
                           // ExportarAlarmas check apply. Each call blocks until its post
                           // finishes, so alarms are exported one at a time in list order.
                           ExportaAlarmaFinalizada(aviso, disparo);
                        }
                    }
                   
                }
            }
            catch (Exception ex)
            {
                string errorString = $"ERROR: Migrando las alarmas no migradas - {ex.Message}.";
                PGLog.LogError(errorString, ex);
                EnviarEventoLog(errorString);
            }
        }

        /// <summary>
        /// Both task overrides share ExportarTareaFinalizada. GetAwaiter().GetResult() blocks the
        /// calling thread and rethrows the original exception, not an AggregateException.
        /// </summary>
        public override void ExportarTareaProgramadaFinalizada(SAAviso aviso, SADisparoAviso disparo)
        {
            ExportarTareaFinalizada(aviso, disparo).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Follows the same path as planned tasks. The register built does not record whether the
        /// task was planned.
        /// </summary>
        public override void ExportarTareaNoProgramadaFinalizada(SAAviso aviso, SADisparoAviso disparo)
        {
            ExportarTareaFinalizada(aviso, disparo).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Blocks the caller until the alarm register has been posted or rejected, and rethrows any
        /// exception that leaves the async method.
        /// </summary>
        public override void ExportaAlarmaFinalizada(SAAviso aviso, SADisparoAviso disparo)
        {
          ExportarAlarmaFinalizadaAMirerix(aviso, disparo).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Fetches the center's sheets by appending the configured center id to the resource
        /// address. It takes the first one with Active equal to 1 and a Comment exactly equal to
        /// "ALARM_HN" (ordinal, case-sensitive). If there is no response or no match, the cache
        /// stays null.
        /// </summary>
        private async Task BuscarIDCareMigrarAlarmas()
        {
            IEnumerable<RootObject> tablas = await clienteMirerix.GetAsync<RootObject>($"{Resources.UriCareGetinbed}{(Configuracion as ConfiguracionServicio_MigracionMIRERIX).MirerixIdCentroResidencial}").ConfigureAwait(false);
            if (tablas != null)
            {
                RootObject tab = tablas.FirstOrDefault(hoja => hoja.Active == 1 && hoja.Comment == "ALARM_HN");
                if (tab != null)
                { 
                    iDCareMigrarAlarmas = tab.Id;
                }
            }
        }

        /// <summary>
        /// Lazy cache: a found id is kept for the life of the instance. While none is found, every
        /// call repeats the remote request.
        /// </summary>
        private async Task<int?> GetIDCareMigrarAlarmas()
        {
            if (!iDCareMigrarAlarmas.HasValue)
            {
                await BuscarIDCareMigrarAlarmas().ConfigureAwait(false);
            }
            return iDCareMigrarAlarmas;
        }

        /// <summary>
        /// Exports one finished alarm as a care register on the dedicated alarm sheet. It needs
        /// accept, attend and classify actions, a known resident and a reason. Every failure is
        /// reported through ProcesarError without an incident and stops the export of that alarm.
        /// </summary>
        private async Task ExportarAlarmaFinalizadaAMirerix(SAAviso aviso, SADisparoAviso disparo)
        {
            try
            {
                // Serialises alarm exports of this instance. The finally block releases the
                // semaphore on every exit, including the plain return and exceptions.
                await semaphore.WaitAsync().ConfigureAwait(false);
                // Re-checked here so calls arriving outside Migrar also respect the setting. When
                // it is off, the method returns without logging anything.
                if (Configuracion.ExportarAlarmas)
                {
                    int? idCare = await GetIDCareMigrarAlarmas().ConfigureAwait(false);
                    // Without a matching alarm sheet the export is abandoned with the message at
                    // the end of this block.
                    if (idCare.HasValue)
                    {
                        // Sacamos la acción de aceptado
                        SBA_AccionRealizada accionRealizadaAceptar = _DC.SBA_AccionRealizadas.FirstOrDefault(accion => accion.IDDisparoAviso == disparo.IDDisparoAviso && accion.IDTipoAccion == (int)PAComun.Clases.SistemaAvisos.TipoMotivoAccion.Acciones.Aceptar);
                        // Sacamos la acción de tratado
                        SBA_AccionRealizada accionRealizadaAtender = _DC.SBA_AccionRealizadas.FirstOrDefault(accion => accion.IDDisparoAviso == disparo.IDDisparoAviso && accion.IDTipoAccion == (int)PAComun.Clases.SistemaAvisos.TipoMotivoAccion.Acciones.Tratar);
                        // Sacamos la acción de codificar
                        SBA_AccionRealizada accionRealizadaCodificar = _DC.SBA_AccionRealizadas.FirstOrDefault(accion => accion.IDDisparoAviso == disparo.IDDisparoAviso && accion.IDTipoAccion == (int)PAComun.Clases.SistemaAvisos.TipoMotivoAccion.Acciones.Clasificar);
                        // Starts empty. It may receive a note about which worker is credited, and
                        // is later prefixed with the coding observations. It is sent as the
                        // Observaciones field.
                        string historico = "";
                        //Si no tenemos acción de aceptado no tenemos nada y no hay migración
                        if (accionRealizadaAceptar is SBA_AccionRealizada)
                        {
                            // The acceptance time becomes the Aceptacion field. The checks that
                            // follow require, in order: an attend action, a classify action, a
                            // non-zero attender id and a non-zero classifier id. Each missing step
                            // has its own error message.
                            string createdDate = accionRealizadaAceptar.Fecha.ToString(ObjetoMigrableAlarma.FORMATO_FECHA);
                            //observacion
                            if (!(accionRealizadaAtender is null))
                            {
                                if (!(accionRealizadaCodificar is null))
                                {
                                    // The attention time becomes the Atencion field.
                                    string updatedDate = accionRealizadaAtender.Fecha.ToString(ObjetoMigrableAlarma.FORMATO_FECHA);
                                    // A realizer id of 0 is treated as no worker at all.
                                    if (accionRealizadaAtender.IDRealizador != 0)
                                    {
                                        if (accionRealizadaCodificar.IDRealizador != 0)
                                        {
                                            // Marks that the fallback to the classifier was tried.
                                            // It only selects which error message is written if no
                                            // worker is found.
                                            bool codificadorConocido = false;

                                            string recorded = accionRealizadaCodificar.Fecha.ToString(ObjetoMigrableAlarma.FORMATO_FECHA);
                                            // Looks up the person who attended. If that row is
                                            // missing, the fallback below may apply.
                                            PAC_Persona trabajadorAlarma = _DC.PAC_Personas.FirstOrDefault(p => p.ID == accionRealizadaAtender.IDRealizador);
                                            string updatedBy = "";
                                            //Si está borrado se pone el que la ha codificado
                                            if (trabajadorAlarma == null && Configuracion.UsarTrabajadorCodificacion)
                                            {
                                                // The fallback to the classifying worker happens
                                                // only when UsarTrabajadorCodificacion is on, and
                                                // the note explaining it is carried into historico.
                                                historico = "El trabajador que atendió la alarma es desconocido. Se asignará al que la codificó.";
                                                codificadorConocido = true;
                                                trabajadorAlarma = _DC.PAC_Personas.FirstOrDefault(p => p.ID == accionRealizadaCodificar.IDRealizador);
                                            }
                                            // The credited name is sent both as CreatedBy and as
                                            // the Personal field.
                                            if (trabajadorAlarma != null)
                                            {
                                                updatedBy = trabajadorAlarma.NombreCompleto;
                                            }
                                            else
                                            {
                                                // The export still continues with "Indefinido" as
                                                // the worker name. The error is only logged and does
                                                // not stop the export.
                                                historico = "No se ha podido identificar a ningún trabajador del proceso de atención de la alarma";
                                                updatedBy = "Indefinido";
                                                if (!codificadorConocido)
                                                {
                                                    ProcesarError($"El trabajador (ID {accionRealizadaAtender.IDRealizador}) que ha atendido la alarma con ID {disparo.IDDisparoAviso} no está en MIRERIX", false);
                                                }
                                                else
                                                {
                                                    ProcesarError($"Ni el trabajador (ID {accionRealizadaAtender.IDRealizador}) que ha atendido ni el trabajador (ID {accionRealizadaCodificar.IDRealizador}) que codificó la alarma con ID {disparo.IDDisparoAviso} están en MIRERIX", false);
                                                }
                                            }
                                            // Example: with IDReferencia 57 and IDTipoReferencia
                                            // equal to Residente, reference is reset to 57 and
                                            // idresidente becomes 57. With any other type, or a
                                            // null type, the action yields no resident.
                                            int? idresidente = null, reference = accionRealizadaCodificar.IDReferencia;
                                            if (reference is int)
                                            {
                                                reference = accionRealizadaCodificar.IDTipoReferencia;
                                                if (reference == (int)PAComun.Clases.SistemaAvisos.TipoActor.Residente)
                                                {
                                                    reference = accionRealizadaCodificar.IDReferencia;
                                                    idresidente = reference.Value;
                                                }
                                            }
                                            // Falls back to the alert's own reference, but only
                                            // when its actor type is Residente.
                                            if (!(idresidente is int) && aviso.Referencia != null && aviso.Referencia.IDTipoActor == (int)PAComun.Clases.SistemaAvisos.TipoActor.Residente)
                                            {
                                                idresidente = aviso.Referencia.ID;
                                            }
                                            if (idresidente is int)
                                            {
                                                // The resident must have a client mapping row; its
                                                // Objeto holds the remote resident id.
                                                MIG_Migracion idQualeto = _DC.MIG_Migracions.FirstOrDefault(m => m.Tabla == ObjetoMigrableCliente.NombreTablaMigracion && m.IDQualeto == idresidente);
                                                if (idQualeto != null)
                                                {
                                                    // A coded reason is required. A reason id whose type
                                                    // row is missing still exports, with "Motivo
                                                    // desconocido" in the Accion field.
                                                    if (accionRealizadaCodificar.IDMotivoAccion != null)
                                                    {
                                                        SBA_TipoMotivoAccion tipoCuidado = _DC.SBA_TipoMotivoAccions.FirstOrDefault(x => x.ID == accionRealizadaCodificar.IDMotivoAccion);
                                                        // Example: blank observations with an empty
                                                        // historico give ". ". Observations "X" followed by
                                                        // the fallback note give "X" directly joined to that
                                                        // note.
                                                        historico = (string.IsNullOrWhiteSpace(accionRealizadaCodificar.Observaciones) ? ". " : accionRealizadaCodificar.Observaciones) + historico;
                                                        // The time staff spent in the room, as returned by
                                                        // the data context for this firing, is sent as a
                                                        // text field.
                                                        string tiempoEnHabitacion = _DC.SBA_TiempoDePersonalEnHabitacion(disparo.IDDisparoAviso);

                                                        // ResidentId round-trips Objeto through int.Parse,
                                                        // so "0057" becomes "57". A non-numeric Objeto
                                                        // throws a FormatException that escapes the checks
                                                        // below. Hour and Minutes use "D2", so 9:05 gives
                                                        // "09" and "05". Date and Recorded use the default
                                                        // DateTime format.
                                                        CareRegisterToSave registerToSave = new CareRegisterToSave()
                                                        {
                                                            ResidentId = int.Parse(idQualeto.Objeto).ToString(),
                                                            CareId = idCare.ToString() ?? "",
                                                            CenterId = (Configuracion as ConfiguracionServicio_MigracionMIRERIX).MirerixIdCentroResidencial.ToString(),
                                                            Date = accionRealizadaCodificar.Fecha.ToString(),
                                                            Hour = accionRealizadaCodificar.Fecha.Hour.ToString("D2"),
                                                            Minutes = accionRealizadaCodificar.Fecha.Minute.ToString("D2"),
                                                            Recorded = disparo.Fecha.ToString(),
                                                            CreatedBy = updatedBy,
                                                            UpdatedBy = null
                                                        };

                                                        // Ten fields are built, all of Type "Texto" with
                                                        // Code "TEXT" and not mandatory, always in this
                                                        // order and always present.
                                                        List<CareRegisterFieldDTO> fields = new List<CareRegisterFieldDTO>();

                                                        //Añadimos campos estándar
                                                        fields.Add(new CareRegisterFieldDTO()
                                                        {
                                                            Type = "Texto",
                                                            Code = "TEXT",
                                                            Name = "Resultado",
                                                            Mandatory = false,
                                                            Value = true
                                                        });
                                                        // Carries historico as built above: the coding
                                                        // observations, or ". ", followed by any worker
                                                        // note.
                                                        fields.Add(new CareRegisterFieldDTO()
                                                        {
                                                            Type = "Texto",
                                                            Code = "TEXT",
                                                            Name = "Observaciones",
                                                            Mandatory = false,
                                                            Value = historico
                                                        });
                                                        fields.Add(new CareRegisterFieldDTO()
                                                        {
                                                            Type = "Texto",
                                                            Code = "TEXT",
                                                            Name = "TextoAlarma",
                                                            Mandatory = false,
                                                            Value = aviso.Texto
                                                        });
                                                        // The firing time in FORMATO_FECHA, unlike Recorded
                                                        // on the register, which uses the default DateTime
                                                        // format.
                                                        fields.Add(new CareRegisterFieldDTO()
                                                        {
                                                            Type = "Texto",
                                                            Code = "TEXT",
                                                            Name = "Disparo",
                                                            Mandatory = false,
                                                            Value = disparo.Fecha.ToString(ObjetoMigrableAlarma.FORMATO_FECHA)
                                                        });
                                                        fields.Add(new CareRegisterFieldDTO()
                                                        {
                                                            Type = "Texto",
                                                            Code = "TEXT",
                                                            Name = "Aceptacion",
                                                            Mandatory = false,
                                                            Value = createdDate
                                                        });
                                                        fields.Add(new CareRegisterFieldDTO()
                                                        {
                                                            Type = "Texto",
                                                            Code = "TEXT",
                                                            Name = "Atencion",
                                                            Mandatory = false,
                                                            Value = updatedDate
                                                        });
                                                        fields.Add(new CareRegisterFieldDTO()
                                                        {
                                                            Type = "Texto",
                                                            Code = "TEXT",
                                                            Name = "Codificacion",
                                                            Mandatory = false,
                                                            Value = recorded
                                                        });
                                                        // The room time text obtained above, sent as is even
                                                        // when it is empty or null.
                                                        fields.Add(new CareRegisterFieldDTO()
                                                        {
                                                            Type = "Texto",
                                                            Code = "TEXT",
                                                            Name = "TiempoEnHabitacion",
                                                            Mandatory = false,
                                                            Value = tiempoEnHabitacion
                                                        });
                                                        fields.Add(new CareRegisterFieldDTO()
                                                        {
                                                            Type = "Texto",
                                                            Code = "TEXT",
                                                            Name = "Personal",
                                                            Mandatory = false,
                                                            Value = updatedBy
                                                        });
                                                        // The name of the coded reason, or a fixed
                                                        // placeholder when its type row was not found.
                                                        fields.Add(new CareRegisterFieldDTO()
                                                        {
                                                            Type = "Texto",
                                                            Code = "TEXT",
                                                            Name = "Accion",
                                                            Mandatory = false,
                                                            Value = tipoCuidado?.Nombre ?? "Motivo desconocido"
                                                        });

                                                        // The fields are assigned only after all ten have
                                                        // been added.
                                                        registerToSave.Fields = fields;

                                                        try
                                                        {
                                                            // Success means the response is a non-null
                                                            // CareRegisterSaved. Only then is the firing
                                                            // recorded, with its id in both positions under the
                                                            // alarm table name, which is what
                                                            // MigrarAlarmasNoMigradas checks. The returned
                                                            // register id is not stored.
                                                            var resultadoCare = await clienteMirerix.PostAsync<CareRegisterToSave, CareRegisterSaved>(Resources.UriCareRegistration, registerToSave).ConfigureAwait(false);
                                                            if (resultadoCare is CareRegisterSaved)
                                                            {
                                                                NuevoRegistroMigracion(disparo.IDDisparoAviso, disparo.IDDisparoAviso, ObjetoMigrableAlarma.NombreTablaMigracion);
                                                                ((Servicio_MigracionMIRERIX)ServicioMigracion).Migrador_EventoLog(string.Format("Exportada alarma con id {0} correctamente", disparo.IDDisparoAviso));
                                                            }
                                                            else
                                                            {
                                                                // No mapping row is written here, so the alarm
                                                                // remains eligible for MigrarAlarmasNoMigradas in a
                                                                // later run.
                                                                ProcesarError($"Error al exportar la alarma con ID {disparo.IDDisparoAviso} no ha respondido el servicio de MIRERIX", false);
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // Only exceptions from the post are caught here.
                                                            // Database or parsing errors earlier in the method
                                                            // propagate to the caller.
                                                            ProcesarError($"Error {ex.Message} al exportar la alarma con ID {disparo.IDDisparoAviso} a MIRERIX", false);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        ProcesarError($"La alarma con ID {disparo.IDDisparoAviso} no tiene un motivo asignado", false);
                                                    }
                                                }
                                                else
                                                {
                                                    ProcesarError($"La alarma con ID {disparo.IDDisparoAviso} está asignada a un paciente (ID {aviso.Referencia.ID}) que no existe en MIRERIX", false);
                                                }
                                            }
                                            else
                                            {
                                                ProcesarError($"La alarma con ID {disparo.IDDisparoAviso} no está asignada a ningún paciente", false);
                                            }
                                        }
                                        else
                                        {
                                            ProcesarError($"La alarma con ID {disparo.IDDisparoAviso} no ha sido codificada por ningún trabajador", false);
                                        }
                                    }
                                    else
                                    {
                                        ProcesarError($"La alarma con ID {disparo.IDDisparoAviso} no ha sido atendida por ningún trabajador", false);
                                    }
                                }
                                else
                                {
                                    ProcesarError($"La alarma con ID {disparo.IDDisparoAviso} no tiene registro de codificación", false);
                                }
                            }
                            else
                            {
                                ProcesarError($"La alarma con ID {disparo.IDDisparoAviso} no tiene registro de atención en Qualeto", false);
                            }
                        }
                        else
                        {
                            ProcesarError($"La alarma con ID {disparo.IDDisparoAviso} no tiene registro de aceptación en Qualeto", false);
                        }

                    }
                    else
                    {
                        // Reported when GetIDCareMigrarAlarmas found no active sheet with the
                        // expected comment.
                        string errorString = $"La alarma con ID {disparo.IDDisparoAviso} no ha podido migrarse por no existir una hoja de registro adecuada";
                        ProcesarError(errorString, false);
                    }
                }
                return;
            }
            catch (Exception)
            {
                // Rethrows unchanged; the finally block still runs first and releases the
                // semaphore.
                throw;
            }
            finally
            {
                semaphore.Release();
            }
        }

        /// <summary>
        /// Exports one finished task as a care register. It needs an action row, a migrated reason,
        /// a resident with a mapping row, and a worker or alarm-daemon realizer. It runs without
        /// the semaphore, and each rejection raises an incident through ProcesarError.
        /// </summary>
        private async Task ExportarTareaFinalizada(SAAviso aviso, SADisparoAviso disparo)
        {
            // All reason mapping rows are loaded once. They serve both the forward lookup of the
            // task's reason here and the reverse lookup in GetTipoMotivoAccionMirerix.
            List<MIG_Migracion> motivosMigrados = _DC.MIG_Migracions.Where(mig => mig.Tabla == ObjetoMigrableTipoMotivosAccion.NombreTablaMigracion).ToList();
            // A fixed prefix; each rejection appends or wraps its own reason before logging.
            string mensajeTareaIgnorada = string.Format("Tarea ignorada. La tarea con ID {0} ", disparo.IDDisparoAviso);
            // Holds the remote resident id, used as a string exactly as stored in the mapping row.
            string idResidente = string.Empty;
            string nombreTrabajadorCreador = string.Empty;
            // Si estamos exportando tareas
            if (Configuracion.ExportarTareas)
            {
                //Sacamos la acción realizada para añadirlas a MIRERIX
                SBA_AccionRealizada accionRealizada = _DC.SBA_AccionRealizadas.FirstOrDefault(accion => accion.IDDisparoAviso == disparo.IDDisparoAviso);
                // The first action row for the firing is used, whatever its action type.
                if (accionRealizada != null)
                {
                    //Miramos que tenga un motivo asignado ya que son obligatorios. Sólo podría no tenerlo si ha sido directamente borrada por el residente que alguna vez haya tenido una
                    //tarea o parámetros más complejos asignados.
                    if (aviso.Motivo != null)
                    {
                        // A reason is exportable only if it has a migration row whose Objeto
                        // parses as an int, which is the Mirerix reason id.
                        string motivoGuardado = motivosMigrados.FirstOrDefault(x => x.IDQualeto == aviso.Motivo.ID)?.Objeto;
                        // Tenemos un motivo migrado. Si no tenemos uno no tenemos manera de añadirla y no haremos la migración.
                        if (!string.IsNullOrWhiteSpace(motivoGuardado) && int.TryParse(motivoGuardado, out int idMotivoAccionGuardado))
                        {
                            // Si no hay residente asociado a la tarea, ya sea por estar asociada a la zona de domótica o morgue no hay tarea
                            if (accionRealizada.IDReferencia.HasValue)
                            {
                                // Only residents qualify; the type is read only when a reference
                                // id is present.
                                if (accionRealizada.IDTipoReferencia.Value == (int)PAComun.Clases.SistemaAvisos.TipoActor.Residente) // Actor referencia es residente
                                {
                                    // Sacamos la referencia de que ese residente en Mirerix.
                                    idResidente = _DC.MIG_Migracions.FirstOrDefault(m => m.Tabla == ObjetoMigrableCliente.NombreTablaMigracion && m.IDQualeto == accionRealizada.IDReferencia.Value)?.Objeto;
                                    // Unlike the alarm path, Objeto is passed through without
                                    // being parsed as a number.
                                    if (!string.IsNullOrEmpty(idResidente))
                                    {
                                        // Sólo tenemos tareas realizada por un trabajador
                                        if (accionRealizada.IDTipoRealizador == (int)PAComun.Clases.SistemaAvisos.TipoActor.Trabajador)
                                        {
                                            // Guardamos el trabajador que ha realizado la tarea en Mirerix
                                            nombreTrabajadorCreador = _DC.PAC_Personas.FirstOrDefault(p => p.ID == accionRealizada.IDRealizador)?.NombreCompleto;
                                            // Miramos que el trabajador esté guardado en Mirerix.
                                            if (!string.IsNullOrWhiteSpace(nombreTrabajadorCreador))
                                            {
                                                // Obtenemos el nombre del tipo de acción registrado en Mirerix y el id de la hoja registro que hay que cambiar en Mirerix.
                                                (int idHoja, string nombreTipo) =
                                                    GetTipoMotivoAccionMirerix(idMotivoAccionGuardado, motivosMigrados, _DC.SBA_TipoMotivoAccions.Where(x => x.IDTipoAccion == (int)PAComun.Clases.SistemaAvisos.TipoMotivoAccion.Acciones.Cuidar));
                                                // Preparamos el registro con los datos en Mirerix que hay que añadir
                                                CareRegisterToSave registro = new CareRegisterToSave()
                                                {
                                                    ResidentId = idResidente,
                                                    CareId = idHoja.ToString(),
                                                    CenterId = (Configuracion as ConfiguracionServicio_MigracionMIRERIX).MirerixIdCentroResidencial.ToString(),
                                                    Date = accionRealizada.Fecha.ToString(),
                                                    Hour = accionRealizada.Fecha.Hour.ToString("D2"),
                                                    Minutes = accionRealizada.Fecha.Minute.ToString("D2"),
                                                    Recorded = accionRealizada.SBA_DisparoAviso.SBA_Aviso.FechaCreacion.ToString(),
                                                    CreatedBy = nombreTrabajadorCreador,
                                                    UpdatedBy = null
                                                };

                                                // The placeholder list is replaced at once by a
                                                // deferred LINQ query. Conversion runs each time
                                                // registro.Fields is enumerated, for example when
                                                // the post serialises it, not at this line.
                                                IEnumerable<CareRegisterFieldDTO> fields = new List<CareRegisterFieldDTO>();
                                                // Only parameters with a non-null Valor are
                                                // converted. The next filter then drops conversions
                                                // that returned null or produced no Value.
                                                fields = aviso.Motivo.ListaParametros.Where(x => x.Valor != null).Select(parametro => ConvertirParametroTipoQualetoAMirerix(parametro));

                                                // Añadimos
                                                registro.Fields = fields.Where(f => f != null && f.Value != null);

                                                // Observations are added as an extra text field only
                                                // when non-empty, with an empty Options list.
                                                if (!string.IsNullOrEmpty(accionRealizada.Observaciones))
                                                {
                                                    registro.Fields = registro.Fields.Append(new CareRegisterFieldDTO
                                                    {
                                                        Name = "Observaciones",
                                                        Type = "Texto",
                                                        Code = "TEXT",
                                                        Value = accionRealizada.Observaciones,
                                                        Options = new List<NameValueOption>()
                                                    });
                                                }

                                                //Lo subimos a Mirerix
                                                try
                                                {
                                                    // Any CareRegisterSaved returned is accepted as
                                                    // success; its Id becomes the mapped remote id.
                                                    CareRegisterSaved resultadoCare = null;
                                                    resultadoCare = await clienteMirerix.PostAsync<CareRegisterToSave, CareRegisterSaved>(Resources.UriCareRegistration, registro).ConfigureAwait(false);
                                                    if (resultadoCare is CareRegisterSaved)
                                                    {
                                                        // The Qualeto action is linked to the id Mirerix
                                                        // returns for the new register, and it is marked as
                                                        // migrated only after a successful post.
                                                        NuevoRegistroMigracion(accionRealizada.ID, resultadoCare.Id, ObjetoMigrableTareaMirerix.NombreTablaMigracion);
                                                        // The task counts as migrated only after both the
                                                        // mapping row and the migrated mark have been
                                                        // written.
                                                        MarcarComoMigrado(accionRealizada.ID, ObjetoMigrableTareaMirerix.NombreTablaMigracion);
                                                        return;
                                                    }
                                                    else
                                                    {
                                                        // A null or non-matching response rejects the task
                                                        // and raises an incident; nothing is recorded as
                                                        // migrated.
                                                        mensajeTareaIgnorada += " no ha podido guardarse correctamente en MIRERIX";
                                                        ProcesarError(mensajeTareaIgnorada, true);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    // Exceptions from the post, including those raised
                                                    // while the deferred fields are enumerated, are
                                                    // reported here with their message.
                                                    mensajeTareaIgnorada += " no ha podido migrarse por error " + ex.Message;
                                                    ProcesarError(mensajeTareaIgnorada, true);
                                                }
                                            }
                                            else
                                            {
                                                // Reached when the worker's person row is missing or
                                                // has a blank name; an incident is still raised.
                                                mensajeTareaIgnorada = string.Format("{0} Tarea no realizada por un Trabajador. Id del realizador: {1}..", mensajeTareaIgnorada, accionRealizada.IDRealizador);
                                                ProcesarError(mensajeTareaIgnorada, true);
                                            }
                                        }
                                        // Si tenemos tareas realizadas por autocodificación
                                        else if (accionRealizada.IDTipoRealizador == (int)PAComun.Clases.SistemaAvisos.TipoActor.DemonioSistemaAlarmas)
                                        {
                                            nombreTrabajadorCreador = "Tarea autocodificada (expirada)";
                                            // Auto-coded (expired) tasks are recorded as migrated
                                            // with an empty Mirerix id, so they are never posted to
                                            // Mirerix.
                                            NuevoRegistroMigracion(accionRealizada.ID, "", ObjetoMigrableTarea.NombreTablaMigracion);
                                            MarcarComoMigrado(accionRealizada.ID, ObjetoMigrableTarea.NombreTablaMigracion);
                                        }
                                        else
                                        {
                                            // Reached for realizer types that are neither a worker
                                            // nor the alarm daemon.
                                            mensajeTareaIgnorada = string.Format("{0} Tarea no realizada por un Trabajador. Id del realizador: {1}..", mensajeTareaIgnorada, accionRealizada.IDRealizador);
                                            ProcesarError(mensajeTareaIgnorada, true);
                                        }
                                    }
                                    else
                                    {
                                        // The resident's name is looked up only for the message. A
                                        // missing person gives an empty name in the concatenation.
                                        string nombreResidente = _DC.PAC_Personas.FirstOrDefault(p => p.ID == accionRealizada.IDReferencia.Value)?.NombreCompleto;
                                        mensajeTareaIgnorada += " ha sido realizada sobre un residente no registrado en Mirerix. Residente: " + nombreResidente + ".";
                                        ProcesarError(mensajeTareaIgnorada, true);
                                    }
                                }
                                else  // Actor referencia no residente
                                {
                                    // The reference points to an actor that is not a resident, so
                                    // there is no register to post.
                                    mensajeTareaIgnorada += " no está realizada sobre un residente.";
                                    ProcesarError(mensajeTareaIgnorada, true);
                                }
                            }
                            else
                            {
                                // The action has no reference id, so no resident can be resolved.
                                mensajeTareaIgnorada += " no tiene residente asignado.";
                                ProcesarError(mensajeTareaIgnorada, true);
                            }
                        }
                        else
                        {
                            // The reason has no mapping row, or its Objeto is blank or not an
                            // integer.
                            mensajeTareaIgnorada = string.Format("{0} ha sido realizada con una acción no registrada en Mirerix o  está expirada. IDMotivoAccion:{1}", mensajeTareaIgnorada, accionRealizada.IDMotivoAccion);
                            ProcesarError(mensajeTareaIgnorada, true);
                        }
                    }
                    else
                    {
                        // The alert carries no coded reason.
                        mensajeTareaIgnorada = string.Format("{0} ha sido realizada sin ninguna acción. IDMotivoAccion:{1}", mensajeTareaIgnorada, accionRealizada.IDMotivoAccion);
                        ProcesarError(mensajeTareaIgnorada, true);
                    }
                }
                else
                {
                    // No action row exists for this firing.
                    mensajeTareaIgnorada += "no tiene ninguna accion realizada";
                    ProcesarError(mensajeTareaIgnorada, true);
                }
            }
        }


        /// <summary>
        /// Escribe un log y una incidencia siempre que se ignore una tarea
        /// </summary>
        private void ProcesarError(string cadenaALogear, bool crearIncidencia = true)
        {
            // The message is written at info level and to the service event log. The cast requires
            // the owning service to be a Servicio_MigracionMIRERIX.
            PGLog.LogInfo(cadenaALogear);
            ((Servicio_MigracionMIRERIX)ServicioMigracion).Migrador_EventoLog(cadenaALogear);
            // The incident uses the current local time and a fixed resource text, not the message
            // logged above.
            if (crearIncidencia)
            {
                _DC.REC_CrearNuevaIncidencia(DateTime.Now, null, -100, Resources.RecibiendoAvisosDeUnaTareaQueNoEstaMigrada);
                // SubmitChanges commits every pending change on the shared data context, not only
                // the new incident.
                _DC.SubmitChanges();
            }
        }

        /// <summary>
        /// Teniendo un cuidado de qualeto sacar el código de cuidado Mirerix y el motivo de accion que va asociado.
        /// </summary>
        private (int, string) GetTipoMotivoAccionMirerix(int idMotivoAccionMirerix, IEnumerable<MIG_Migracion> motivosMigrados, IQueryable<SBA_TipoMotivoAccion> listaCuidadosHN)
        {
            // Reverse lookup from the Mirerix id to the Qualeto id. When several migration rows
            // share the same Objeto, the first one wins.
            int? idCuidadoQualeto = motivosMigrados.FirstOrDefault(mm => mm.Objeto == idMotivoAccionMirerix.ToString())?.IDQualeto;
            // listaCuidadosHN is a query, so each FirstOrDefault here hits the database. The
            // result is null when the reason is not a care reason or has no reverse mapping.
            SBA_TipoMotivoAccion cuidadoQualeto = listaCuidadosHN.FirstOrDefault(tma => tma.ID == idCuidadoQualeto);
            int idCuidado; string motivoAccion;

            // Chooses which care sheet receives the register. Top-level reason: its own id. A
            // child whose parent is top-level: also its own id. A grandchild or deeper: the
            // parent's migrated id and name. Example: a reason maps to Mirerix id 40 and has a
            // parent that maps to 12, and that parent has a parent of its own. Then (12, parent
            // name) is returned. If the parent were top-level, (40, own name) would be returned.
            if (cuidadoQualeto?.IDPadre == null)
            {
                // When the reason was not found, its own remote id is kept and the name is null.
                idCuidado = idMotivoAccionMirerix;
                motivoAccion = cuidadoQualeto?.Nombre;
            }
            else
            {
                SBA_TipoMotivoAccion cuidadoPadre = listaCuidadosHN.FirstOrDefault(c => c.ID == cuidadoQualeto.IDPadre);
                if (cuidadoPadre?.IDPadre != null)
                {
                    // First throws InvalidOperationException when the parent has no mapping row,
                    // and int.Parse throws on a non-numeric Objeto. Neither is caught in
                    // ExportarTareaFinalizada, so both reach the caller.
                    idCuidado = int.Parse(motivosMigrados.First(mm => mm.IDQualeto == cuidadoPadre.ID).Objeto);
                    motivoAccion = cuidadoPadre.Nombre;
                }
                else
                {
                    idCuidado = idMotivoAccionMirerix;
                    motivoAccion = cuidadoQualeto.Nombre;
                }
            }
            return (idCuidado, motivoAccion);
        }

        /// <summary>
        /// Convierte un parámetro de la codificación de una tarea de Qualeto a un parámetro de registro de Mirerix
        /// </summary>
        private CareRegisterFieldDTO ConvertirParametroTipoQualetoAMirerix(SAParametroCodificacion parametro)
        {
            // Stays null if building the field itself throws; the caller's filter then drops it.
            CareRegisterFieldDTO fieldHN = null;
            try
            {
                // Code and Type are the names in two different enums for the same numeric type.
                // Enum.GetName returns null for a number an enum does not define.
                fieldHN = new CareRegisterFieldDTO()
                {
                    Code = Enum.GetName(typeof(ConfiguracionServicio_MigracionMIRERIX.TipoParametro), (int)parametro.TipoSistemaParametro),
                    Type = Enum.GetName(typeof(BD.SBA_TipoMotivoAccionTipoParam.EnumTipoSistema), (int)parametro.TipoSistemaParametro),
                    Name = parametro.Nombre,
                    Mandatory = parametro.Obligatorio
                };
                // Every field gets an options list; only the LIST case replaces it with real
                // options.
                fieldHN.Options = new List<NameValueOption>();
                // Enum.Parse accepts the numeric string. An undefined number parses without error
                // and falls into the default case.
                switch ((ConfiguracionServicio_MigracionMIRERIX.TipoParametro)Enum.Parse(typeof(ConfiguracionServicio_MigracionMIRERIX.TipoParametro), ((int)parametro.TipoSistemaParametro).ToString(), true))
                {
                    case ConfiguracionServicio_MigracionMIRERIX.TipoParametro.NUMERIC:
                        // A configuration of another type throws an InvalidCastException before
                        // Value is set, so the field is dropped by the caller.
                        SAConfigParametroCodificacionNumerico config = (SAConfigParametroCodificacionNumerico)parametro.ConfiguracionParametro;
                        // Numeric values are sent as a double; limits are sent as strings and the
                        // unit as the measure.
                        fieldHN.Value = Convert.ToDouble(parametro.Valor);
                        fieldHN.Min = config.Minimo.ToString();
                        fieldHN.Max = config.Maximo.ToString();
                        fieldHN.Measure = config.Unidad;
                        break;
                    case ConfiguracionServicio_MigracionMIRERIX.TipoParametro.LIST:
                        SAConfigParametroCodificacionLista configLista = (SAConfigParametroCodificacionLista)parametro.ConfiguracionParametro;
                        List<SAConfigParametroCodificacionListaItem> listaValores = configLista.ListaValores;
                        fieldHN.Measure = "";
                        // The options list every item text in list order, whatever was selected.
                        fieldHN.Options = listaValores.Select(x => new NameValueOption(x.Texto)).ToList();
                        if (!configLista.SeleccionMultiple)
                        {
                            // Valor must be an IList<int>. The first selected id is used, or 0
                            // when none is selected. If no item matches, Value is null and the
                            // caller drops the field.
                            object idValor = ((IList<int>)parametro.Valor).FirstOrDefault();
                            fieldHN.Value = listaValores.FirstOrDefault(x => x.ID.Equals(Convert.ToInt32(idValor)))?.Texto;
                        }
                        else
                        {
                            // For multiple selection an empty string is sent; the selected items
                            // are not transmitted.
                            fieldHN.Value = string.Empty;
                        }
                        break;
                    default:
                        // Other parameter types send their stored value unchanged.
                        fieldHN.Value = parametro.Valor;
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown. The field returned may be null or partly built,
                // and one without a Value is filtered out by the caller.
                PGLog.LogError("Servicio_MigracionMIRERIX.MigradorMIRERIX.MigradorTareasMirerix.ConvertirParametrosQualetoATipoMirerix: " + ex.Message, ex);
            }

            return fieldHN;
        }

    }
}
