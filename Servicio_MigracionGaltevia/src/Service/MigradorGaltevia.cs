/*
 * Keeps a remote care platform in step with the local database (_DC) through one shared
 * galteviaApiManager, in two modes chosen by MigracionInicial. On the initial pass, Migrar runs
 * each object migrator in full (zones, workers, clients, treatments, task types). It then resends
 * finished tasks and alarms that have no migration record, and sets the trigger cursor
 * lastTriggerID. On later passes it fetches trigger entries newer than that cursor, sorts them by
 * table and hands each list to its migrator. Finished alarms and tasks are also pushed one at a
 * time through the overridden export methods, which build a string dictionary, post it
 * synchronously and write a migration record on success. Problems that stop an export are logged
 * and filed as an incident through ProcesarError, and a pass that has an API manager ends by
 * reporting its overall result through OnEndMigration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BD;
using PAComun.Clases.ServicioMigracion;
using PAComun.SistemaAvisos;
using Servicio_Migracion;
using Servicio_Migracion.Clases.ServicioMigracion;
using Servicio_MigracionGaltevia.Model.Migradores.Clientes;
using Servicio_MigracionGaltevia.Model.Migradores.Tareas;
using Servicio_MigracionGaltevia.Model.Migradores.Tratamientos;
using Servicio_MigracionGaltevia.Model.Migradores.TriggerDataManager;
using Servicio_MigracionGaltevia.Model.Migradores.Zonas;
using Servicio_MigracionGaltevia.Model.Webservice;

namespace Servicio_MigracionGaltevia.Service
{
    /// <summary>
    /// Specialises Migrador: the constructor wires the migrators to one API manager, Migrar drives
    /// them, and the overrides export finished alarms and tasks as they happen.
    /// </summary>
    public class MigradorGaltevia : Migrador
    {
        /// <summary>
        /// Trigger cursor: the Id of the last trigger entry treated as handled, passed to
        /// GetTriggerData on every fetch. It starts at 0 and is first set at the end of the initial
        /// pass. On a periodic pass it never decreases, and it moves only when the whole pass
        /// succeeds.
        /// </summary>
        private int lastTriggerID;

        /// <summary>
        /// Fetches trigger entries, built on the same API manager that the migrators use.
        /// </summary>
        private readonly TriggerDataManager triggerDataManager;
        private readonly MigradorClientesGaltevia migradorClientes;
        private readonly MigradorZonasGaltevia migradorZonasGaltevia;
        private readonly MigradorTrabajadoresGaltevia trabajadoresGaltevia;
        private readonly MigradorTratamientosGaltevia tratamientosGaltevia;
        private readonly MigradorTareasGaltevia tareasGaltevia;
        private readonly GalteviaApiManager galteviaApiManager;

        public Action<bool> OnEndMigration { get; set; }

        /// <summary>
        /// secondsTimeout and devEnvironment only reach the API manager. With a blank apikey no API
        /// manager or migrator is created, and those fields stay null.
        /// </summary>
        public MigradorGaltevia(string apikey, double secondsTimeout, bool devEnvironment = false) : base()
        {
            lastTriggerID = 0;

            // Configuración migracion Galtevia
            this.Configuracion = new ConfiguracionServicioMigracion
            {
                MigrarClientes = true, 
                MigrarZonas = true
            };

            if (!string.IsNullOrWhiteSpace(apikey))
            {
                galteviaApiManager = new GalteviaApiManager(apikey, secondsTimeout, devEnvironment);
                triggerDataManager = new TriggerDataManager(galteviaApiManager);

                // Each migrator gets the shared API manager, EnviarEventoLog as its log sink, and
                // this instance's Configuracion with the MigrarClientes and MigrarZonas flags set
                // above.
                migradorClientes = new MigradorClientesGaltevia(galteviaApiManager, EnviarEventoLog)
                {
                    Configuracion = this.Configuracion,
                };

                migradorZonasGaltevia = new MigradorZonasGaltevia(galteviaApiManager, EnviarEventoLog)
                {
                    Configuracion = this.Configuracion
                };

                trabajadoresGaltevia = new MigradorTrabajadoresGaltevia(galteviaApiManager, EnviarEventoLog)
                {
                    Configuracion = this.Configuracion,
                };

                tratamientosGaltevia = new MigradorTratamientosGaltevia(galteviaApiManager, EnviarEventoLog)
                {
                    Configuracion = this.Configuracion,
                };

                tareasGaltevia = new MigradorTareasGaltevia(galteviaApiManager, EnviarEventoLog)
                {
                    Configuracion = this.Configuracion
                };
            }
        }

        // Qualeto connection
        public override void Conectar()
        {
        }

        public override void Desconectar()
        { }

        // Migration
        public override void ProcesoMigracion()
        {
            // Migración completa al arrancar el servicio (inicial) o migración por TRIGGERS en ejecución periódica
            if (this.MigracionInicial)
                base.ProcesoMigracion();
            else
            {
                // With MigracionInicial false, Migrar takes its trigger branch, so each periodic
                // call processes only trigger entries after lastTriggerID.
                Migrar();
                this.MigracionInicial = false;
            }
        }

        /// <summary>
        /// Set when Migrar starts. The initial pass uses it to move the cursor only past trigger
        /// entries dated before the pass began, so changes made while the full migration ran are
        /// fetched again by the next periodic pass.
        /// </summary>
        DateTime inicioMigracion;
        /// <summary>
        /// Because this is async void, exceptions that escape the try blocks cannot be caught by
        /// the caller.
        /// </summary>
        public override async void Migrar()
        {
            inicioMigracion = DateTime.Now;
            // Without an API manager the whole pass is skipped, and OnEndMigration is not raised
            // either.
            if (galteviaApiManager != null)
            {
                // Starts true and is cleared by any caught exception. It decides the value passed
                // to OnEndMigration and, on a periodic pass, whether the cursor advances.
                var allOK = true;

                if (this.MigracionInicial)
                {
                    // IMPORTANTE: No quitar estos bloques TRY-CATCH. Si falla una migración de un tipo de objeto
                    // (por ejemplo clientes), no pueden fallar el resto (tareas, alarmas, tratamientos, etc)

                    // ZONAS                    
                    try
                    {
                        // Sólo migramos las zonas en la migración inicial y no por TRIGGERS, para no seguir la cadena de migración
                        // que tiene embebidas  (p.e. no borrar las camas libres)
                        migradorZonasGaltevia.MigrarObjetos();
                        // Shares its try block with MigrarObjetos, so removal is skipped when
                        // migration throws; each object type below is paired the same way.
                        migradorZonasGaltevia.EliminarObjetosDeHelpex();
                    }
                    catch (Exception e)
                    {
                        allOK = false;
                        EnviarEventoLog(e.Message);
                    }

                    // TRABAJADORES
                    try
                    {
                        trabajadoresGaltevia.MigrarObjetos();
                        trabajadoresGaltevia.EliminarObjetosDeHelpex();
                    }
                    catch (Exception e)
                    {
                        allOK = false;
                        EnviarEventoLog(e.Message);
                    }

                    // CLIENTES
                    try
                    {
                        migradorClientes.MigrarObjetos();
                        migradorClientes.EliminarObjetosDeHelpex();
                    }
                    catch (Exception e)
                    {
                        allOK = false;
                        EnviarEventoLog(e.Message);
                    }

                    // TRATAMIENTOS
                    try
                    {
                        tratamientosGaltevia.MigrarObjetos();
                        tratamientosGaltevia.EliminarObjetosDeHelpex();
                    }
                    catch (Exception e)
                    {
                        allOK = false;
                        EnviarEventoLog(e.Message);
                    }

                    // TIPOS DE TAREA
                    try
                    {
                        tareasGaltevia.MigrarObjetos();
                        tareasGaltevia.EliminarObjetosDeHelpex();
                    }
                    catch (Exception e)
                    {
                        allOK = false;
                        EnviarEventoLog(e.Message);
                    }

                    // TAREAS
                    // Enviamos a Galtevia las posibles tareas no enviadas durante la migración inicial y 
                    // que no pueden enviarse por trigers (sintomas, signos vitales, tareas antiguas, etc.)
                    try
                    {
                        // EnviarAlarmasNoMigradas runs only if EnviarTareasNoMigradas does not
                        // throw. Each task export catches its own errors, while the alarm method
                        // rethrows its first error after trying every alarm, and that error lands
                        // in the catch below.
                        EnviarTareasNoMigradas();
                        EnviarAlarmasNoMigradas();
                    }
                    catch (Exception e)
                    {
                        allOK = false;
                        EnviarEventoLog(e.Message);
                    }

                    // A failure here is logged and reported through OnEndMigration on the
                    // initial pass.
                    try
                    {
                        // Fetches the entries after the current cursor, which is 0 on the first
                        // run.
                        var triggerData = await triggerDataManager.GetTriggerData(lastTriggerID).ConfigureAwait(false);
                        // Worked example: with cursor 0, entry Id 10 dated before inicioMigracion
                        // and entry Id 11 dated after it, the cursor becomes 10 and entry 11 is
                        // handled by the next periodic pass. If no entry is dated before the
                        // start, DefaultIfEmpty keeps the old cursor instead of letting Max throw
                        // on an empty sequence.
                        lastTriggerID = triggerData.Where(x => x.Fecha <= inicioMigracion).Select(x => x.Id).DefaultIfEmpty(lastTriggerID).Max(); // Guardamos el ID del último trigger procesado
                    }
                    catch (Exception e)
                    {
                        allOK = false;
                        EnviarEventoLog(e.Message);
                    }
                }
                else
                {
                    try
                    {
                        // Everything after this await, including the migrators and OnEndMigration,
                        // may run on a different thread from the one that called Migrar.
                        var triggerData = await triggerDataManager.GetTriggerData(lastTriggerID).ConfigureAwait(false);
                        // A null result leaves the cursor unchanged and allOK true, so
                        // OnEndMigration reports success for a pass with nothing to do.
                        if (triggerData != null)
                        {
                            // One list per kind of change. For zones only the presence of an entry
                            // matters; the other lists are handed to their migrators.
                            var changedWorkers = new List<Model.ObjetosGaltevia.TriggerData>();
                            var changedUsers = new List<Model.ObjetosGaltevia.TriggerData>();
                            var changedTreatments = new List<Model.ObjetosGaltevia.TriggerData>();
                            var changedTasks = new List<Model.ObjetosGaltevia.TriggerData>();
                            var changedUserTasks = new List<Model.ObjetosGaltevia.TriggerData>();
                            var changedZones = new List<Model.ObjetosGaltevia.TriggerData>();
                            // Working copy of the cursor, committed at the end only if every step
                            // succeeded.
                            var nuevoLastTriggerID = lastTriggerID;

                            // Walks the batch from last to first. For tables that check
                            // duplicates, an entry whose Id is already in its list is skipped, so
                            // the entry nearer the end of the batch is the one kept.
                            for (int i = triggerData.Count - 1; i >= 0; i--)
                            {
                                var data = triggerData[i];

                                // Filtramos los cambios por tabla de Qualeto
                                switch (data.Tabla)
                                {
                                    // All four tables feed the zone list with no duplicate check,
                                    // because zones are migrated in full whenever that list is
                                    // non-empty.
                                    case "camas":
                                    case "habitaciones":
                                    case "secciones":
                                    case "plantas":
                                        changedZones.Add(data);
                                        break;

                                    case "cuentas":
                                        if (changedWorkers.Any(x => x.Id == data.Id))
                                            break;
                                        changedWorkers.Add(data);
                                        break;

                                    case "usuarios":
                                        if (changedUsers.Any(x => x.Id == data.Id))
                                            break;
                                        changedUsers.Add(data);
                                        break;

                                    case "tratamientos":
                                        if (changedTreatments.Any(x => x.Id == data.Id))
                                            break;
                                        changedTreatments.Add(data);
                                        break;

                                    case "tareas":
                                        if (changedTasks.Any(x => x.Id == data.Id))
                                            break;
                                        changedTasks.Add(data);
                                        break;

                                    case "usuarios_tareas":
                                        if (changedUserTasks.Any(x => x.Id == data.Id))
                                            break;
                                        changedUserTasks.Add(data);
                                        break;

                                    default:
                                        // Entries from any other table are only printed to the
                                        // console; no migrator receives them.
                                        Console.WriteLine("******** Indefinido ********");
                                        break;
                                }

                                // The new cursor is the highest Id seen in this batch, whatever
                                // its table, and is kept only when every step below succeeds.
                                // Entries with an unknown table are still counted as processed
                                // and will not be fetched again.
                                if (data.Id > nuevoLastTriggerID)
                                {
                                    nuevoLastTriggerID = data.Id;
                                }
                            }

                            // Migramos los datos mediante servidor local que reenvía a Galtevia

                            // ZONAS
                            try
                            {
                                // Zones are migrated in full rather than from the entries, and
                                // only when at least one zone entry arrived; no zone removal runs
                                // on this path.
                                if (changedZones.Any())
                                    migradorZonasGaltevia.MigrarObjetos();

                            }
                            catch (Exception e)
                            {
                                allOK = false;
                                EnviarEventoLog(e.Message);
                            }

                            // TRABAJADORES
                            try
                            {
                                // Workers and clients are handed their lists, which may be empty,
                                // and MigrarObjetos is called regardless. Unlike treatments and
                                // tasks, no EliminarObjetosDeHelpex follows on this path.
                                trabajadoresGaltevia.WithTrigerData(changedWorkers).MigrarObjetos();
                            }
                            catch (Exception e)
                            {
                                allOK = false;
                                EnviarEventoLog(e.Message);
                            }

                            // CLIENTES
                            try
                            {
                                migradorClientes.WithTrigerData(changedUsers).MigrarObjetos();
                            }
                            catch (Exception e)
                            {
                                allOK = false;
                                EnviarEventoLog(e.Message);
                            }

                            // TRATAMIENTOS
                            try
                            {
                                // Removal runs after migrating the changed treatments, and only if
                                // MigrarObjetos did not throw.
                                tratamientosGaltevia.WithTrigerData(changedTreatments).MigrarObjetos();
                                tratamientosGaltevia.EliminarObjetosDeHelpex();
                            }
                            catch (Exception e)
                            {
                                allOK = false;
                                EnviarEventoLog(e.Message);
                            }

                            // TAREAS
                            try
                            {
                                // The task migrator receives both the task entries and the
                                // user-task entries before migrating; removal follows as it does
                                // for treatments.
                                tareasGaltevia.WithUserTasksData(changedUserTasks).WithTrigerData(changedTasks).MigrarObjetos();
                                tareasGaltevia.EliminarObjetosDeHelpex();
                            }
                            catch (Exception e)
                            {
                                allOK = false;
                                EnviarEventoLog(e.Message);
                            }

                            // If any step failed, the old cursor is kept, so the next pass calls
                            // GetTriggerData with the same cursor and repeats the whole batch,
                            // including the steps that succeeded.
                            if (allOK)
                                lastTriggerID = nuevoLastTriggerID; // Guardamos el ID del último trigger procesado
                        }
                    }
                    catch (Exception e)
                    {
                        allOK = false;
                        EnviarEventoLog(e.Message);
                    }
                }

                // Raised once per pass on both branches, after every step has run or failed.
                OnEndMigration?.Invoke(allOK);
            }
        }

        #region Métodos sobreescritos

        /// <summary>
        /// Exporta una alarma finalizada a Galtevia
        /// </summary>
        public override void ExportaAlarmaFinalizada(SAAviso aviso, SADisparoAviso disparo)
        {
            // Delegates to ExportarAlarmaFinalizadaAGaltevia, which also serves
            // EnviarAlarmasNoMigradas during the initial pass.
            ExportarAlarmaFinalizadaAGaltevia(aviso, disparo);
        }

        public override void ExportarTareaNoProgramadaFinalizada(SAAviso aviso, SADisparoAviso disparo)
        {
            // Locks TareasCuidadosMigradas, the same object EnviarTareasNoMigradas locks, so a
            // live task export and the initial resend cannot run ExportarTareaFinalizadaAGaltevia
            // at the same time.
            lock (TareasCuidadosMigradas)
            {
                ExportarTareaFinalizadaAGaltevia(aviso, disparo);
            }
        }

        /// <summary>
        /// Scheduled and unscheduled tasks take the same export path under the same lock.
        /// </summary>
        public override void ExportarTareaProgramadaFinalizada(SAAviso aviso, SADisparoAviso disparo)
        {
            lock (TareasCuidadosMigradas)
            {
                ExportarTareaFinalizadaAGaltevia(aviso, disparo);
            }
        }

        #endregion

        #region Alarmas

        /// <summary>
        /// Builds and posts one finished alarm. It needs three actions on the trigger, a known
        /// worker, a resident with both a migration record and a client row, and a reason mapped to
        /// an integer. The first missing piece goes to ProcesarError and ends the export without
        /// posting, so only a successful post writes the record that EnviarAlarmasNoMigradas
        /// checks.
        /// </summary>
        public void ExportarAlarmaFinalizadaAGaltevia(SAAviso aviso, SADisparoAviso disparo)
        {
            Dictionary<string, string> datosAExportar = new Dictionary<string, string>();
            // The three lookups by action type supply the acceptance, attention and coding records
            // and their dates; FirstOrDefault takes one record per type when several exist.
            var accionRealizada = _DC.SBA_AccionRealizadas.FirstOrDefault(accion => accion.IDDisparoAviso == disparo.IDDisparoAviso && accion.IDTipoAccion == 3);
            var accionRealizadaAtender = _DC.SBA_AccionRealizadas.FirstOrDefault(accion => accion.IDDisparoAviso == disparo.IDDisparoAviso && accion.IDTipoAccion == 4);
            var accionRealizadaCodificar = _DC.SBA_AccionRealizadas.FirstOrDefault(accion => accion.IDDisparoAviso == disparo.IDDisparoAviso && accion.IDTipoAccion == 5);

            string log = "";

            if (accionRealizada == null)
            {
                ProcesarError($"La alarma con ID {disparo.IDDisparoAviso} no tiene registro de aceptación en Qualeto");
                return;
            }

            var fechaAceptacion = accionRealizada.Fecha;

            if (accionRealizadaAtender == null)
            {
                ProcesarError($"La alarma con ID {disparo.IDDisparoAviso} no tiene registro de atención en Qualeto");
                return;
            }

            if (accionRealizadaCodificar == null)
            {
                ProcesarError($"La alarma con ID {disparo.IDDisparoAviso} no tiene registro de codificación");
                return;
            }

            var fechaAtencion = accionRealizadaAtender.Fecha;

            // A realizer Id of 0 counts as no worker. Both the attending and the coding action
            // must name one, even though only the attending worker is looked up first.
            if (accionRealizadaAtender.IDRealizador == 0)
            {
                ProcesarError($"La alarma con ID {disparo.IDDisparoAviso} no ha sido atendida por ningún trabajador");
                return;
            }

            if (accionRealizadaCodificar.IDRealizador == 0)
            {
                ProcesarError($"La alarma con ID {disparo.IDDisparoAviso} no ha sido codificada por ningún trabajador");
                return;
            }

            bool idDiferente = false; var fechaCodificacion = accionRealizadaCodificar.Fecha;

            // ************************************ IDENTIFICACIÓN TRABAJADOR *************************************
            var trabajadorQualeto = _DC.MIG_Migracions.FirstOrDefault(m => m.Tabla == ObjetoMigrableTrabajador.NombreTablaMigracion && m.IDQualeto == accionRealizadaAtender.IDRealizador);
            // When the attending worker has no migration record and
            // Configuracion.UsarTrabajadorCodificacion is set, the coding worker is tried instead,
            // and log records the substitution. Example: attended by 7 (unmapped) and coded by 9
            // (mapped) gives the record for 9; with the flag off, worker 7 alone decides.
            if (trabajadorQualeto == null && Configuracion.UsarTrabajadorCodificacion)
            {
                log = $"El trabajador que atendió la alarma es desconocido. Se asignará al que la codificó.";
                idDiferente = true;

                // Ante cualquier problema de identificación del trabajador que ha gestionado la alarma, dejamos la que se uso en la codificación
                trabajadorQualeto = _DC.MIG_Migracions.FirstOrDefault(m => m.Tabla == ObjetoMigrableTrabajador.NombreTablaMigracion && m.IDQualeto == accionRealizadaCodificar.IDRealizador);
            }

            if (trabajadorQualeto is null)
            {
                // idDiferente is true only when the fallback ran, so the message names one worker
                // or both accordingly.
                if (!idDiferente) // El trabajador que atendió y el que codificó no existen en Galtevia
                {
                    ProcesarError($"El trabajador (ID {accionRealizadaAtender.IDRealizador}) que ha atendido la alarma con ID {disparo.IDDisparoAviso} no está en Galtevia");
                }
                else
                {
                    ProcesarError($"Ni el trabajador (ID {accionRealizadaAtender.IDRealizador}) que ha atendido ni el trabajador (ID {accionRealizadaCodificar.IDRealizador}) que codificó la alarma con ID {disparo.IDDisparoAviso} están en Galtevia");
                }

                log = "No se ha podido identificar a ningún trabajador del proceso de atención de la alarma";
                return;
            }

            // ************************************ IDENTIFICACIÓN TRABAJADOR *************************************


            // ************************************ IDENTIFICACIÓN RESIDENTE *************************************
            int? idresidente = null;
            // The coding action's reference wins when it has a value and reference type 1.
            // Otherwise the alarm's own reference is used if its actor type is 1.
            if (accionRealizadaCodificar.IDReferencia != null && accionRealizadaCodificar.IDTipoReferencia == 1)
            {
                idresidente = accionRealizadaCodificar.IDReferencia.Value;
            }
            else if(aviso.Referencia?.IDTipoActor == 1)
            {
                idresidente = aviso.Referencia.ID;            
            }


            if (idresidente == null)
            {
                ProcesarError($"La alarma con ID {disparo.IDDisparoAviso} no está asignada a ningún paciente");
                return;
            }

            // Residente origen
            var residenteQualeto = _DC.MIG_Migracions.FirstOrDefault(m => m.Tabla == ObjetoMigrableCliente.NombreTablaMigracion && m.IDQualeto == idresidente);
            if (residenteQualeto == null)
            {
                // This message shows the resident id that was chosen above.
                ProcesarError($"La alarma con ID {disparo.IDDisparoAviso} está asignada a un paciente (ID {idresidente}) que no existe en Galtevia");
                return;
            }

            // Buscamos la cama que estaba ocupando el residente en el momento de codificar la alarma. Esto es necesario por si el residente ha sido cambiado de cama en ese instante y Galtevia no 
            // identificaría bien la alarma
            var residente = _DC.CLI_Clientes.FirstOrDefault(cli => cli.IDPersona == idresidente);
            // A resident with a migration record but no client row still stops the export here,
            // because IdCama below comes from this client.
            if (residente == null)
            {
                ProcesarError($"La alarma con ID {disparo.IDDisparoAviso} está asignada a un paciente (ID {idresidente}) que no existe");
                return;
            }

            // ************************************ IDENTIFICACIÓN RESIDENTE *************************************

            if (accionRealizadaCodificar.IDMotivoAccion == null)
            {
                ProcesarError($"La alarma con ID {disparo.IDDisparoAviso} no tiene un motivo asignado");
                return;
            }

            // The reason's migration record holds the value sent as IdTipoCodificacion. It must be
            // non-blank and parse as an integer, and both failures give the same message.
            var motivoAviso = _DC.MIG_Migracions.Where(mig => mig.Tabla == ObjetoMigrableTipoMotivosAccion.NombreTablaMigracion).FirstOrDefault(x => x.IDQualeto == accionRealizadaCodificar.IDMotivoAccion)?.Objeto;
            if (string.IsNullOrWhiteSpace(motivoAviso))
            {
                ProcesarError($"Error al exportar la alarma con ID {disparo.IDDisparoAviso} ha sido realizada con una acción no registrada en Mirerix o  está expirada. IDMotivoAccion:{accionRealizadaCodificar.IDMotivoAccion}");
                return;
            }
            if (!Int32.TryParse(motivoAviso, out int isAviso))
            {
                ProcesarError($"Error al exportar la alarma con ID {disparo.IDDisparoAviso} ha sido realizada con una acción no registrada en Mirerix o  está expirada. IDMotivoAccion:{accionRealizadaCodificar.IDMotivoAccion}");
                return;
            }
            var tipoMotivoAccion = _DC.SBA_TipoMotivoAccions.FirstOrDefault(x => x.ID == accionRealizadaCodificar.IDMotivoAccion); // isAviso
            var acciones = (string.IsNullOrWhiteSpace(accionRealizadaCodificar.Observaciones) ? ". " : accionRealizadaCodificar.Observaciones) + log;
            var tiempoAlarma = _DC.SBA_TiempoDePersonalEnHabitacion(disparo.IDDisparoAviso);

            // TIPO CODIFICACION
            datosAExportar.Add("IdAlarma", disparo.IDDisparoAviso.ToString());
            // IdResidente and IdTrabajador are the remote ids stored in the migration records,
            // while IdAlarma is the local trigger id. IdTrabajador falls back to an empty string;
            // other values here may be null.
            datosAExportar.Add("IdResidente", residenteQualeto.Objeto?.ToString());
            datosAExportar.Add("IdTipoCodificacion", isAviso.ToString());
            datosAExportar.Add("TextoAlarma", aviso.Texto);
            // IdCama is the bed of the client's current place at export time, or null when
            // PlazaActual() returns null.
            datosAExportar.Add("IdCama", residente.PlazaActual()?.PLA_Plaza.ID.ToString());
            datosAExportar.Add("IdTrabajador", trabajadorQualeto.Objeto?.ToString() ?? "");
            datosAExportar.Add("TextoCodificacion", accionRealizadaCodificar.Observaciones);
            // All four dates use the same year-first pattern with a 24-hour clock and seconds.
            datosAExportar.Add("FechaDisparo", disparo.Fecha.ToString("yyyy-MM-dd HH:mm:ss"));
            datosAExportar.Add("FechaAceptacion", fechaAceptacion.ToString("yyyy-MM-dd HH:mm:ss"));
            datosAExportar.Add("FechaAtencion", fechaAtencion.ToString("yyyy-MM-dd HH:mm:ss"));
            datosAExportar.Add("FechaCodificacion", fechaCodificacion.ToString("yyyy-MM-dd HH:mm:ss"));

            // Se hace así de momento, porque no va a haber muchas acciones al mismo tiempo
            if (!galteviaApiManager.PostData("alarma", datosAExportar).GetAwaiter().GetResult())
            {
                ProcesarError($"Alarma {disparo.IDDisparoAviso} no migrada por error en el servidor");
                return;
            }
            else
            {
                // The trigger id is stored as both ids under the alarm table;
                // EnviarAlarmasNoMigradas excludes any trigger with such a record.
                NuevoRegistroMigracion(disparo.IDDisparoAviso, disparo.IDDisparoAviso, ObjetoMigrableAlarma.NombreTablaMigracion);
                EnviarEventoLog($"Tarea {disparo.IDDisparoAviso} migrada correctamente");
            }
        }

        /// <summary>
        /// Builds and posts one finished task or treatment. It handles only alarms whose reference
        /// has actor type 1 and that have an action, a mapped resident and a mapped worker (the
        /// action's realizer); anything else returns without posting or logging. The configured
        /// treatment reason posts to "tratamiento", and any other mapped reason posts to "tarea".
        /// Any exception inside is logged and filed through ProcesarError.
        /// </summary>
        public void ExportarTareaFinalizadaAGaltevia(SAAviso aviso, SADisparoAviso disparo)
        {
            Dictionary<string, string> datosAExportar = new Dictionary<string, string>();
            // Takes the first action for this trigger, of any type. Its realizer is the worker
            // sent, and its observations become "incidencia".
            var accionRealizada = _DC.SBA_AccionRealizadas.FirstOrDefault(accion => accion.IDDisparoAviso == disparo.IDDisparoAviso);
            string tipoEnvioTarea = "";

            string log = "";
            try
            {
                if (aviso.Referencia?.IDTipoActor == 1 && accionRealizada != null)
                {
                    // Local id of the reason mapped from the fixed origin key; a treatment is
                    // recognised when the alarm's reason equals it.
                    var motivoAccionTratamiento = Migrador.BuscarIDQualetoDesdeIDOrigen("Motivo_Tratamientos_Galtevia", ObjetoMigrableTipoMotivosAccion.NombreTablaMigracion);
                    var residente = _DC.MIG_Migracions.Where(mig => mig.Tabla == ObjetoMigrableCliente.NombreTablaMigracion).FirstOrDefault(mig => mig.IDQualeto == aviso.Referencia.ID);
                    var trabajadorQualeto = _DC.MIG_Migracions.FirstOrDefault(m => m.Tabla == ObjetoMigrableTrabajador.NombreTablaMigracion && m.IDQualeto == accionRealizada.IDRealizador);

                    if (residente != null && trabajadorQualeto != null)
                    {
                        var objetoResidente = residente.Objeto.ToString();

                        // ********* TRATAMIENTO ************
                        if (aviso.Motivo.ID == motivoAccionTratamiento)
                        {
                            // Plan record keyed by the alarm id. Without it nothing is added, the
                            // dictionary stays empty and nothing is posted.
                            var tratamiento = _DC.MIG_Migracions.Where(x => x.Tabla == ObjetoMigrablePlan.NombreTablaMigracion).FirstOrDefault(x => x.IDQualeto == aviso.IDAviso);
                            if (tratamiento != null)
                            {
                                tipoEnvioTarea = "tratamiento";
                                // The stored plan object is split on "--". Parts 1 and 3 are sent
                                // as treatment id and dosage, so it must have at least four parts
                                // or the catch below logs the failure.
                                var partes = tratamiento.Objeto.ToString().Split(new[] { "--" }, StringSplitOptions.None);
                                var donDajusTreatmentId = partes[1];
                                var posologia = partes[3];
                                var fechaFranja = partes[5];

                                datosAExportar.Add("tratamiento", donDajusTreatmentId);
                                datosAExportar.Add("posologia", posologia);
                                // fecha_franja is the trigger's date, with the day only.
                                datosAExportar.Add("fecha_franja", disparo.Fecha.ToString("yyyy-MM-dd"));
                            }
                        }
                        else // ************** TAREA *****************
                        {
                            // Without a migration record for the reason, nothing is posted.
                            var motivoAccion = _DC.MIG_Migracions.Where(mig => mig.Tabla == ObjetoMigrableTipoMotivosAccion.NombreTablaMigracion).FirstOrDefault(mig => mig.IDQualeto == aviso.Motivo.ID);
                            if (motivoAccion != null)
                            {
                                tipoEnvioTarea = "tarea";
                                var origen = motivoAccion.Objeto.ToString();
                                var partes = origen.Split(new[] { "--" }, StringSplitOptions.None);
                                // Part 1 of the reason record is the remote reason id; a record
                                // with fewer than two parts throws and is logged by the outer
                                // catch.
                                var idMotivoGaltevia = partes[1];

                                var parametros = "";

                                // The plan is used only when a shift is also found; otherwise the
                                // task is sent by reason id.
                                var plan = _DC.MIG_Migracions.Where(x => x.Tabla == ObjetoMigrablePlan.NombreTablaMigracion).FirstOrDefault(x => x.IDQualeto == aviso.IDAviso);
                                var tipoTurnoTrabajador = "";
                                string idTurnoGaltevia = null;

                                // If the reason's last parameter is the migrated "--franjas"
                                // parameter, its first list value is mapped to the platform's
                                // shift id. That id is the last "--" part of the value-list
                                // record.
                                if (aviso.Motivo.ListaParametros.Any())
                                {
                                    var migracionParametro = Migrador._DC.MIG_Migracions.Where(mig => mig.Tabla == ObjetoMigrableTipoMotivosAccionParametro.NombreTablaMigracion)
                                        .FirstOrDefault(mig => mig.Objeto.ToString() == idMotivoGaltevia + "--franjas");

                                    // Only the last parameter is compared with the migrated shift
                                    // parameter.
                                    var parametroValorLista = aviso.Motivo.ListaParametros.Last();

                                    if (migracionParametro != null && migracionParametro.IDQualeto == parametroValorLista.ID)
                                    {
                                        // Takes the first id of the list value, or 0 when the
                                        // value is not a List<int> or is empty; 0 then finds no
                                        // value-list record.
                                        var idFranjaHN = (parametroValorLista.Valor as List<int>)?.FirstOrDefault() ?? 0;
                                        var migracionValorLista = _DC.MIG_Migracions.Where(mig => mig.Tabla == ObjetoMigrableValorLista.NombreTablaMigracion).FirstOrDefault(mig => mig.IDQualeto == idFranjaHN);
                                        if (migracionValorLista != null)
                                        {
                                            idTurnoGaltevia = migracionValorLista.Objeto.ToString().Split(new[] { "--" }, StringSplitOptions.None).Last();
                                        }
                                    }
                                }

                                // With both a plan and a shift, the task is sent per user task:
                                // its id is the last "--" part of the plan record, sent with the
                                // shift and the trigger's date. Otherwise only tarea_id is sent.
                                if (plan != null && idTurnoGaltevia != null)
                                {
                                    var idTrabajador = plan?.Objeto?.ToString()?.Split(new[] { "--" }, StringSplitOptions.None)?.LastOrDefault();
                                    tipoTurnoTrabajador = $"usuarios_tareas: {idTrabajador}, ";
                                    datosAExportar.Add("usuarios_tareas_id", idTrabajador);
                                    datosAExportar.Add("franja", idTurnoGaltevia);
                                    datosAExportar.Add("fecha_franja", disparo.Fecha.ToString("yyyy-MM-dd"));
                                }
                                else
                                {
                                    datosAExportar.Add("tarea_id", idMotivoGaltevia);
                                }

                                // The shift parameter is left out of the loop. Example: three
                                // parameters whose last one matched the shift record give
                                // totalParametros 2, so indexes 0 and 1 are sent; without a shift,
                                // all three are sent.
                                int totalParametros = idTurnoGaltevia != null ? aviso.Motivo.ListaParametros.Count - 1 : aviso.Motivo.ListaParametros.Count;
                                for (int j = 0; j < totalParametros; j++)
                                {
                                    var parameter = aviso.Motivo.ListaParametros[j];
                                    var teMotivoAccionParametro = _DC.MIG_Migracions.Where(mig => mig.Tabla == ObjetoMigrableTipoMotivosAccionParametro.NombreTablaMigracion).FirstOrDefault(mig => mig.IDQualeto == parameter.ID);
                                    var valueString = "";
                                    // A list parameter sends the last "--" part of the record for
                                    // its first selected value, or an empty string if that value
                                    // is unmapped; every other type sends its value as text.
                                    switch (parameter.TipoSistemaParametro)
                                    {
                                        case BD.SBA_TipoMotivoAccionTipoParam.EnumTipoSistema._ValorLista:

                                            if (parameter.Valor is List<int> listaValores)
                                            {
                                                var idOrigenValor = Migrador._DC.MIG_Migracions.Where(mig => mig.Tabla == ObjetoMigrableValorLista.NombreTablaMigracion).FirstOrDefault(mig => mig.IDQualeto == listaValores[0]);
                                                if (idOrigenValor != null)
                                                {
                                                    valueString = idOrigenValor.Objeto.Split(new[] { "--" }, StringSplitOptions.None).LastOrDefault();
                                                }
                                            }
                                            break;
                                        default:
                                            valueString = parameter.Valor?.ToString() ?? "";
                                            break;
                                    }

                                    // Parameters are sent under the third "--" part of their
                                    // migration record. A parameter with no migration record
                                    // throws here, and the whole task is dropped and logged by
                                    // the catch below.
                                    var partesParametro = teMotivoAccionParametro.Objeto.Split(new[] { "--" }, StringSplitOptions.None);
                                    // Records with fewer than three parts are skipped without a
                                    // message. Dictionary.Add throws on a key already present, so
                                    // two parameters with the same id, or one named like a key
                                    // added above, drop the whole task through the catch.
                                    if (partesParametro.Length > 2)
                                    {
                                        var idParametro = partesParametro[2];
                                        parametros += $"parameter: {idParametro} value: {valueString},";
                                        datosAExportar.Add(idParametro, valueString);
                                    }
                                }

                                if (parametros.Length > 0)
                                {
                                    // Drops the trailing comma: "parameter: a value: 1," becomes
                                    // ", parametros [parameter: a value: 1]".
                                    parametros = $", parametros [{parametros.Substring(0, parametros.Length - 1)}]";
                                }
                            }
                        }

                        // The task branch always adds a key once its reason is mapped, while the
                        // treatment branch adds keys only when the plan record exists; an empty
                        // dictionary means nothing is sent.
                        if (datosAExportar.Count > 0)
                        {
                            if (accionRealizada != null && !string.IsNullOrWhiteSpace(accionRealizada.Observaciones))
                                datosAExportar.Add("incidencia", accionRealizada.Observaciones);

                            // fecha is the export time, not the trigger's time; cuenta and usuario
                            // are the remote worker and resident ids.
                            datosAExportar.Add("fecha", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                            datosAExportar.Add("cuenta", trabajadorQualeto.Objeto?.ToString());
                            datosAExportar.Add("usuario", residente.Objeto?.ToString());

                            // Se hace así de momento, ya que no va a haber muchas acciones al mismo tiempo
                            if (!galteviaApiManager.PostData(tipoEnvioTarea, datosAExportar).GetAwaiter().GetResult())
                            {
                                // A false result files an incident. With no migration record
                                // written, EnviarTareasNoMigradas can resend the task on a later
                                // initial pass.
                                ProcesarError($"Tarea {disparo.IDDisparoAviso} no migrada por error en el servidor");
                            }
                            else
                            {
                                // Recorded under the task table; EnviarTareasNoMigradas skips only
                                // triggers whose record under that table has Migrado set.
                                NuevoRegistroMigracion(disparo.IDDisparoAviso, disparo.IDDisparoAviso, ObjetoMigrableTarea.NombreTablaMigracion);
                                EnviarEventoLog($"Tarea {disparo.IDDisparoAviso} migrada correctamente");
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ProcesarError($"Tarea {disparo.IDDisparoAviso} no migrada: {e.Message}");
            }
        }

        /// <summary>
        /// Logs the message, then adds an incident with the fixed arguments shown and submits the
        /// data context at once, so any other pending changes on _DC are submitted with it.
        /// </summary>
        private void ProcesarError(string cadenaALogear)
        {
            EnviarEventoLog(cadenaALogear);
            _DC.REC_CrearNuevaIncidencia(DateTime.Now, null, -100, "Tarea no Migrada");
            _DC.SubmitChanges();
        }

        private void EnviarTareasNoMigradas()
        {
            // Triggers already migrated as tasks, counting only records with Migrado set.
            var accionesRealizadasYaMigradas = _DC.MIG_Migracions.Where(m => m.Tabla == ObjetoMigrableTarea.NombreTablaMigracion && m.Migrado).Select(m => m.IDQualeto).ToHashSet();

            // Actions on alarm type 2 that belong to a trigger, loaded in full before the loop; a
            // trigger with several actions appears several times.
            var accionesRealizadas =
                _DC.SBA_AccionRealizadas.Where(
                    x => (x.SBA_DisparoAviso.SBA_Aviso.IDTipoAviso == 2)
                         && x.IDDisparoAviso != null).ToList();

            foreach (var accion in accionesRealizadas)
            {
                if (accionesRealizadasYaMigradas.Contains(accion.IDDisparoAviso)) continue;

                // The export catches its own errors, so one failing task does not stop the loop.
                lock (TareasCuidadosMigradas)
                    ExportarTareaFinalizadaAGaltevia(SAAviso.DeBD(accion.SBA_DisparoAviso.SBA_Aviso, accion.SBA_DisparoAviso), new SADisparoAviso(
                       accion.SBA_DisparoAviso.Fecha,
                       accion.SBA_DisparoAviso.IDAviso,
                       accion.SBA_DisparoAviso.ID));

                // The trigger id is added after each attempt, whether or not it succeeded, so each
                // trigger is exported at most once per call even when it has several actions.
                accionesRealizadasYaMigradas.Add(accion.IDDisparoAviso);
            }
        }

        private void EnviarAlarmasNoMigradas()
        {
            // Triggers of alarm type 3 that are no longer live, loaded before filtering. Any
            // record under the alarm table counts as migrated, whatever its Migrado flag.
            var alarmas = _DC.VSBA_AvisoDisparados.Where(a => (a.IDTipoAviso == 3) && !a.DisparoVivo).ToList();

            var accionesRealizadasYaMigradas = _DC.MIG_Migracions.Where(tm => tm.Tabla == ObjetoMigrableAlarma.NombreTablaMigracion).Select(x => x.IDQualeto).ToHashSet();

            // Skipping the filter on an empty set gives the same list.
            if (accionesRealizadasYaMigradas.Count > 0)
                alarmas = alarmas.Where(a => !accionesRealizadasYaMigradas.Contains(a.IDDisparoAviso)).ToList();

            // Keeps the first failure and rethrows it after every alarm has been tried, so the
            // initial pass marks allOK false. Problems reported through ProcesarError do not throw
            // and do not count here.
            Exception primerError = null;
            foreach (var alarma in alarmas)
            {
                // The alarm row is reloaded so SAAviso.DeBD can build the alarm from it together
                // with the matching trigger row.
                var avisoContinuo = _DC.SBA_Avisos.FirstOrDefault(x => x.ID == alarma.IDAviso);
                if (avisoContinuo != null)
                {
                    // Sends only the ended, unmigrated trigger listed for this alarm.
                    foreach (var dispAviso in avisoContinuo.SBA_DisparoAvisos)
                    {
                        if (dispAviso.ID != alarma.IDDisparoAviso) continue;

                        var avisoCastDesdeBD = SAAviso.DeBD(avisoContinuo, dispAviso);
                        var disparo = new SADisparoAviso()
                        {
                            Fecha = dispAviso.Fecha,
                            IDAviso = dispAviso.IDAviso,
                            IDDisparoAviso = dispAviso.ID
                        };

                        try
                        {
                            ExportarAlarmaFinalizadaAGaltevia(avisoCastDesdeBD, disparo);
                        }
                        catch (Exception e)
                        {
                            EnviarEventoLog(e.Message);
                            primerError = primerError ?? e;
                        }
                    }
                }
            }

            if (primerError != null)
                throw primerError;
        }

        #endregion
    }
}
