/*
 * Builds the list of completed actions to send to Mirerix as care registers, entirely inside the
 * ListaObjetosAMigrar getter. It reads SBA_AccionRealizada rows whose alert fired within a
 * configured number of days and drops those already listed in MIG_Migracion under the
 * ObjetoMigrableTareaMirerix table. For each remaining row it resolves three things through
 * MIG_Migracion and PAC_Personas: the Mirerix motive id, the resident and the realizer name. Rows
 * that cannot be resolved are logged through RegistrarTareaNoMigrada and recorded as migrated with
 * an empty object. The other rows become ObjetoMigrableTareaMirerix items. Each item carries a
 * CareRegisterToSave whose fields come from ConvertirParametroTipoQualetoAMirerix, plus the shared
 * client and CenterId that the constructor sets up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using static Servicio_Migracion.Migrador;
using Servicio_MigracionMIRERIX.Migradores.ObjetoMigrable;
using BD;

namespace Servicio_MigracionMIRERIX.Migradores
{
    public class MigradorTareasMirerix : Servicio_Migracion.Migrador.MigradorObjetosMigrables
    {
        /// <summary>
        /// The three flags tell the base migrator that this one handles neither clients, workers
        /// nor plans, only tasks.
        /// </summary>
        protected override bool EsMigradorClientes => false;

        protected override bool EsMigradorTrabajadores => false;

        protected override bool EsMigradorPlanes => false;

        /// <summary>
        /// One client instance is handed to every ObjetoMigrableTareaMirerix built by the getter.
        /// </summary>
        global::SyteRen.Services.MirerixClient ClienteMirerix { get; set; }

        /// <summary>
        /// Holds the same object as Configuracion, typed through an "as" cast, so it is null when
        /// the configuration passed is of another type.
        /// </summary>
        public ConfiguracionServicio_MigracionMIRERIX ConfiguracionServicioMirerix { get; set; }

        /// <summary>
        /// ID del centro residencial en Mirerix
        /// </summary>
        public int CenterId { get; set; }

        /// <summary>
        /// Constructor de la clase
        /// </summary>
        public MigradorTareasMirerix(Servicio_Migracion.Clases.ServicioMigracion.ConfiguracionServicioMigracion configuracion = null, global::SyteRen.Services.MirerixClient clienteMirerix = null)
        {
            // A passed client is kept even without configuration; in that case Configuracion is
            // not set and CenterId stays 0.
            ClienteMirerix = clienteMirerix;
            if (configuracion != null)
            {
                this.ConfiguracionServicioMirerix = configuracion as ConfiguracionServicio_MigracionMIRERIX;
                this.Configuracion = configuracion;
                // A new client is created and Login is called only when none was passed; a passed
                // client is used as is, with no Login call here.
                if (clienteMirerix == null)
                {
                    ClienteMirerix = new global::SyteRen.Services.MirerixClient(
                        ConfiguracionServicioMirerix.URLMirerixService,
                        ConfiguracionServicioMirerix.MirerixUser,
                        ConfiguracionServicioMirerix.MirerixPassword);
                    ClienteMirerix.Login();
                }
                // Copied once; it is sent as text in every care register and also handed to each
                // task object.
                CenterId = ConfiguracionServicioMirerix.MirerixIdCentroResidencial;
            }
        }

        /// <summary>
        /// Deletion does nothing, and IDQualetoAEliminar always returns an empty list, so this
        /// migrator never removes anything.
        /// </summary>
        protected override void EliminarObjeto(int id)
        {
        }

        protected override List<int> IDQualetoAEliminar
        {
            get
            {
                return new List<int>();
            }
        }

        public override System.Collections.Generic.List<Servicio_Migracion.Migrador.ObjetoMigrable> ListaObjetosAMigrar
        {
            get
            {
                var lista = new System.Collections.Generic.List<Servicio_Migracion.Migrador.ObjetoMigrable>();

                try
                {
                    PGNucleo.PGLog.LogInfo("MigradorTareas: inicio de lectura de elementos para MigradorTareas");

                    PGNucleo.PGLog.LogInfo("Iniciando lectura de info para el MigradorTareas");

                    // Migration rows of exported motive types, kept as a deferred query;
                    // GetTipoMotivoAccionMirerix uses it to map a Mirerix id back to the local id
                    // and to find a parent's Mirerix id.
                    IQueryable<MIG_Migracion> accionesRealizadasMigradas = _DC.MIG_Migracions.Where(m => m.Tabla == ObjetoMigrableTipoMotivosAccion.NombreTablaMigracion);
                    Descansa();
                    // Only motive types with IDTipoAccion 2 are in this set; an action whose
                    // motive is outside it is rejected later, at the motive conversion step.
                    IQueryable<SBA_TipoMotivoAccion> listaCuidadosHN = _DC.SBA_TipoMotivoAccions.Where(x => x.IDTipoAccion == 2);
                    Descansa();
                    // Start of the window, at midnight: with DiasExportarTareas = 7 it is today
                    // minus seven days, and only firings on or after it are read.
                    var diasTareas = System.DateTime.Today.AddDays((-1) * base.Configuracion.DiasExportarTareas);
                    List<SBA_AccionRealizada> listaAccionesRealizadasParExportar;
                    try
                    {
                        // Keeps actions whose alert has IDTipoAviso 2 and whose firing date is
                        // inside the window; ToList runs the query now, so the filtering that
                        // follows runs in memory.
                        listaAccionesRealizadasParExportar = _DC.SBA_AccionRealizadas
                          .Where(t => t.SBA_DisparoAviso.SBA_Aviso.IDTipoAviso == 2 && t.SBA_DisparoAviso.Fecha >= diasTareas)
                          .ToList();

                        var tareasMirerixRealizadas = _DC.MIG_Migracions
                            .Where(tm => tm.Tabla == ObjetoMigrableTareaMirerix.NombreTablaMigracion);
                        // Removes actions whose ID already appears as IDQualeto in a MIG_Migracion
                        // row of the ObjetoMigrableTareaMirerix table.
                        if (tareasMirerixRealizadas.Count() > 0)
                        {
                            listaAccionesRealizadasParExportar = listaAccionesRealizadasParExportar.Where(a => !(tareasMirerixRealizadas.Select(x => x.IDQualeto).ToArray()).Contains(a.ID)).ToList();
                        }
                    }
                    catch (SqlException ex)
                    {
                        // Any SqlException while reading the window is rewrapped with a message
                        // asking to lower the day count; other exceptions pass on unchanged.
                        throw new Exception($"Reduzca el número de días para buscar tareas en la configuración del sistema. {ex.Message}", ex);
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    PGNucleo.PGLog.LogInfo("MigradorTareas: listaAccionesRealizadasParExportar leida");
                    Descansa();

                    foreach (var accionRealizada in listaAccionesRealizadasParExportar)
                    {
                        // Errors for a single action are caught at the end of the loop body and
                        // only logged, so one bad row does not stop the rest.
                        try
                        {                            
                            // Each failed check appends its reason to this prefix, so one message
                            // can collect both a motive reason and a resident reason.
                            string mensajeTareaIgnorada = $"Tarea ignorada. La tarea con ID {accionRealizada.ID} ";
                            string idResidente = string.Empty;
                            string nombreTrabajador = string.Empty;
                            bool tareaNoMigrable = false;
                            int idMotivoAccionMirerix = 0;
                            // Maps the local IDMotivoAccion to the Mirerix id stored in Objeto.
                            // The loop goes on when it is missing, so resident problems are also
                            // reported. A non-numeric Objeto makes int.Parse throw, which the
                            // per-item catch logs.
                            string idMotivoAccionMirerixString = _DC.MIG_Migracions.FirstOrDefault(x => x.IDQualeto == accionRealizada.IDMotivoAccion && x.Tabla == ObjetoMigrableTipoMotivosAccion.NombreTablaMigracion)?.Objeto;
                            if (string.IsNullOrEmpty(idMotivoAccionMirerixString))
                            {
                                mensajeTareaIgnorada = $"{mensajeTareaIgnorada} ha sido realizada con una acción no registrada en Mirerix o  está expirada. IDMotivoAccion:{accionRealizada.IDMotivoAccion}";
                                tareaNoMigrable = true;
                            }
                            else
                            {
                                idMotivoAccionMirerix = int.Parse(idMotivoAccionMirerixString);
                            }

                            #region buscar residente                             
                            if (accionRealizada.IDReferencia != null)
                            {
                                // Only references of type 1 are looked up in the client migration
                                // table; the Objeto found there becomes ResidentId.
                                if (accionRealizada.IDTipoReferencia.Value == 1)
                                {
                                    idResidente = _DC.MIG_Migracions.FirstOrDefault(m => m.Tabla == ObjetoMigrableCliente.NombreTablaMigracion && m.IDQualeto == accionRealizada.IDReferencia.Value)?.Objeto;
                                    if (string.IsNullOrEmpty(idResidente))
                                    {
                                        string nombreResidente = _DC.PAC_Personas.FirstOrDefault(p => p.ID == accionRealizada.IDReferencia.Value)?.NombreCompleto;
                                        mensajeTareaIgnorada = $"{mensajeTareaIgnorada} ha sido realizada sobre un residente no registrado en Mirerix. Residente: {nombreResidente}.";
                                        tareaNoMigrable = true;
                                    }
                                }
                                else
                                {
                                    mensajeTareaIgnorada += " no está realizada sobre un residente.";
                                    tareaNoMigrable = true;
                                }
                            }
                            else
                            {
                                mensajeTareaIgnorada += " no tiene residente asignado.";
                                tareaNoMigrable = true;
                            }
                            #endregion

                            // An unresolvable action is logged and raises an incident. It also
                            // gets a migration row with an empty object under the
                            // ObjetoMigrableTarea table and is marked migrated, and the loop moves
                            // to the next action.
                            if (tareaNoMigrable)
                            {
                                RegistrarTareaNoMigrada(mensajeTareaIgnorada);
                                NuevoRegistroMigracion(accionRealizada.ID, "", ObjetoMigrableTarea.NombreTablaMigracion);
                                MarcarComoMigrado(accionRealizada.ID, ObjetoMigrableTarea.NombreTablaMigracion);
                                continue;
                            }
                            
                            #region buscar nombre trabajador
                            try
                            {
                                // For realizer type 2 the name is read from PAC_Personas and may
                                // be null if no person matches. Type 7 is recorded as migrated and
                                // skipped without any log. Any other type throws.
                                if (accionRealizada.IDTipoRealizador == 2)
                                {
                                    nombreTrabajador = _DC.PAC_Personas.FirstOrDefault(p => p.ID == accionRealizada.IDRealizador)?.NombreCompleto;
                                }
                                else if (accionRealizada.IDTipoRealizador == 7)
                                {
                                    nombreTrabajador = "Tarea autocodificada (expirada)";
                                    NuevoRegistroMigracion(accionRealizada.ID, "", ObjetoMigrableTarea.NombreTablaMigracion);
                                    MarcarComoMigrado(accionRealizada.ID, ObjetoMigrableTarea.NombreTablaMigracion);
                                    continue;
                                }
                                else
                                {
                                    throw new Exception($"Tarea no realizada por un Trabajador. Id del realizador: {accionRealizada.IDRealizador}.");
                                }
                            }
                            catch (Exception ex) 
                            {
                                // Any failure in the name lookup, including the unknown realizer
                                // type, still records the action as migrated. The rethrow is then
                                // only logged by the per-item catch.
                                NuevoRegistroMigracion(accionRealizada.ID, "", ObjetoMigrableTarea.NombreTablaMigracion);
                                MarcarComoMigrado(accionRealizada.ID, ObjetoMigrableTarea.NombreTablaMigracion);
                                throw new Exception("Error leyendo el nombre del Trabajador de la tarea a exportar. " + ex.Message, ex);
                            }
                            #endregion

                            #region Conversión del tipo motivo a exportar
                            // Returns null when the motive is not in the cares set, for example
                            // when its Mirerix id has no matching migration row.
                            var motivoAccionMirerix = GetTipoMotivoAccionMirerix(idMotivoAccionMirerix, accionesRealizadasMigradas, listaCuidadosHN);
                            if (motivoAccionMirerix == null)
                            {
                                RegistrarTareaNoMigrada($"{mensajeTareaIgnorada} ha sido realizada con una acción que no es un cuidado. IDMotivoAccion:{accionRealizada.IDMotivoAccion}");
                                NuevoRegistroMigracion(accionRealizada.ID, "", ObjetoMigrableTarea.NombreTablaMigracion);
                                MarcarComoMigrado(accionRealizada.ID, ObjetoMigrableTarea.NombreTablaMigracion);
                                continue;
                            }
                            // The template only fixes T; the cast works because anonymous types
                            // with the same property names, types and order in one assembly share
                            // a single type.
                            var tipoMotivo = Cast(motivoAccionMirerix, new { Id = 0, Nombre = "" });
                            #endregion

                            #region Datos a exportar
                            var nuevaTareaAExportar = new global::SyteRen.Models.CareRegisterToSave
                            {
                                // Date is the full Fecha text in the current culture, while Hour
                                // and Minutes are padded to two digits; for 9:05 they become "09"
                                // and "05". Recorded is the alert's creation date.
                                ResidentId = idResidente,
                                CareId = tipoMotivo.Id.ToString(),
                                CenterId = this.CenterId.ToString(),
                                Date = accionRealizada.Fecha.ToString(),
                                Hour = accionRealizada.Fecha.Hour.ToString("D2"),
                                Minutes = accionRealizada.Fecha.Minute.ToString("D2"),
                                Recorded = accionRealizada.SBA_DisparoAviso.SBA_Aviso.FechaCreacion.ToString(),
                                CreatedBy = nombreTrabajador,
                                UpdatedBy = null,
                            };

                            // Loads the coded motive with its parameters for this firing; a null
                            // IDMotivoAccion is passed as 0.
                            var infomotivo = PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion.SAMotivoCodificacion.DeBD(accionRealizada.IDMotivoAccion ?? 0, _DC, new PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion.UsoDelTipoMotivoAccion(accionRealizada.SBA_DisparoAviso),true);
                            nuevaTareaAExportar.Fields = new System.Collections.Generic.List<global::SyteRen.Models.CareRegisterFieldDTO>();
                            // Only parameters that have a value are converted. The chained LINQ is
                            // lazy, so the conversion runs each time Fields is enumerated.
                            nuevaTareaAExportar.Fields = infomotivo.ListaParametros.Where(x=> x.Valor!=null).Select(parametro =>
                            {
                                return ConvertirParametroTipoQualetoAMirerix(parametro);
                            });
                            // Drops parameters whose conversion failed and returned null, and
                            // those that ended with a null Value.
                            nuevaTareaAExportar.Fields = nuevaTareaAExportar.Fields.Where(f => f != null && f.Value != null);

                            // Non-empty observations are added as an extra text field with code
                            // TEXT and no options.
                            if (!string.IsNullOrEmpty(accionRealizada.Observaciones))
                            {
                                nuevaTareaAExportar.Fields = nuevaTareaAExportar.Fields.Append(new global::SyteRen.Models.CareRegisterFieldDTO
                                {
                                    Name = "Observaciones",
                                    Type = "Texto",
                                    Code = "TEXT",
                                    Value = accionRealizada.Observaciones,
                                    Options = new System.Collections.Generic.List<global::SyteRen.Types.NameValueOption>(),
                                });
                            }
                            #endregion

                            // TipoMotivo and NombreMotivoAccion come from the motive chosen by
                            // GetTipoMotivoAccionMirerix, which may be the parent rather than the
                            // action's own motive.
                            var tareaMirerix = new ObjetoMigrableTareaMirerix
                            {
                                NombreTrabajadorQualeto = nombreTrabajador,
                                TipoMotivo = new Servicio_Migracion.Migrador.TipoMotivo(tipoMotivo.Id),
                                EsTipoMotivoResiplus = idMotivoAccionMirerix > 0,
                                NombreMotivoAccion = tipoMotivo.Nombre,
                                IDTareaAExportar = accionRealizada.ID,
                                MigrarZonas = true,
                                ObjetoAMigrar = nuevaTareaAExportar,

                                ClienteMirerix = ClienteMirerix,
                                CenterId = this.CenterId,
                                ConfiguracionServicio = this.ConfiguracionServicioMirerix,
                            };

                            lista.Add(tareaMirerix);
                        }
                        catch (System.Exception e)
                        {
                            // The log names the alert text, firing date and observations so the
                            // failed action can be found.
                            base.EnviarMensajeLog("Error leyendo datos para exportar la tarea '" +
                                                  $"Texto: {accionRealizada.SBA_DisparoAviso.SBA_Aviso.Texto}" +
                                                  $"' " +
                                                  $"'Fecha: {accionRealizada.SBA_DisparoAviso.Fecha}' " +
                                                  $"'Comentarios: {accionRealizada.Observaciones}' " +
                                                  $"en el Web Service. {e.Message}");
                        }
                    }
                }
                catch (Exception e)
                {
                    // Only errors outside the per-item loop reach here; they abort the whole read
                    // and are rewrapped.
                    throw new Exception($"Error leyendo los datos de Tareas en la BBDD de QualeTo. {e.Message}", e);
                }

                PGNucleo.PGLog.LogInfo("MigradorTareasMirerix: Fin de lectura de elementos para MigradorTareas");
                return lista;
            }
        }

        /// <summary>
        /// Returns null when building the field fails at once. When it fails after the field is
        /// created, it returns a partly filled field; for example, a failed numeric cast leaves
        /// Value null, and the caller's filter then drops it.
        /// </summary>
        private global::SyteRen.Models.CareRegisterFieldDTO ConvertirParametroTipoQualetoAMirerix(PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion.SAParametroCodificacion parametro)
        {
            global::SyteRen.Models.CareRegisterFieldDTO conversionParametro = null;
            try
            {
                conversionParametro = new global::SyteRen.Models.CareRegisterFieldDTO
                {
                    // Code and Type are names from two different enums for the same integer;
                    // Enum.GetName gives null when an enum lacks that value.
                    Code = Enum.GetName(typeof(ConfiguracionServicio_MigracionMIRERIX.TipoParametro), (int)parametro.TipoSistemaParametro),
                    Type = Enum.GetName(typeof(BD.SBA_TipoMotivoAccionTipoParam.EnumTipoSistema), (int)parametro.TipoSistemaParametro),
                    Name = parametro.Nombre,
                    Mandatory = parametro.Obligatorio,
                };
                conversionParametro.Options = new System.Collections.Generic.List<global::SyteRen.Types.NameValueOption>();
                // Enum.Parse accepts a numeric string even when no member has that value, so such
                // a parameter falls into the default branch.
                switch ((ConfiguracionServicio_MigracionMIRERIX.TipoParametro)Enum.Parse(typeof(ConfiguracionServicio_MigracionMIRERIX.TipoParametro), ((int)parametro.TipoSistemaParametro).ToString(), true))
                {
                    case ConfiguracionServicio_MigracionMIRERIX.TipoParametro.NUMERIC:
                        // The cast throws if the configuration is not numeric; the catch below
                        // then logs it.
                        var parametroNumerico = (PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion.SAConfigParametroCodificacionNumerico)parametro.ConfiguracionParametro;
                        conversionParametro.Value = Convert.ToDouble(parametro.Valor);
                        conversionParametro.Min = parametroNumerico.Minimo.ToString();
                        conversionParametro.Max = parametroNumerico.Maximo.ToString();
                        conversionParametro.Measure = parametroNumerico.Unidad;
                        break;
                    case ConfiguracionServicio_MigracionMIRERIX.TipoParametro.LIST:
                        var parametroLista = (PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion.SAConfigParametroCodificacionLista)parametro.ConfiguracionParametro;
                        var valoresLista = parametroLista.ListaValores;
                        conversionParametro.Measure = string.Empty;
                        // All list texts are offered as options, whatever was selected.
                        conversionParametro.Options = valoresLista.Select(x => new global::SyteRen.Types.NameValueOption(x.Texto));
                        if (!parametroLista.SeleccionMultiple)
                        {
                            // Valor is read as a list of ids and only the first is used, or 0 if
                            // the list is empty; Value is the text of the matching entry, or null
                            // if none matches.
                            Object idValor = ((IList<int>)parametro.Valor).FirstOrDefault();
                            conversionParametro.Value = valoresLista.FirstOrDefault(x => x.ID.Equals(Convert.ToInt32(idValor)))?.Texto;
                        }
                        else
                        {
                            // With multiple selection, Value is an empty string rather than null,
                            // so the caller's null filter keeps the field.
                            conversionParametro.Value = string.Empty;
                        }
                        break;
                    default:
                        // Other parameter types pass their raw value unchanged.
                        conversionParametro.Value = parametro.Valor;
                        break;
                }

            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown, so one bad parameter never stops the task.
                PGNucleo.PGLog.LogError($"Servicio_MigracionMIRERIX.MigradorMIRERIX.MigradorTareasMirerix.ConvertirParametrosQualetoATipoMirerix: {ex.Message}", ex);
            }
            return conversionParametro;
        }

        /// <summary>
        /// La exportación de tareas puede determinar que una tarea 'padre' lleva consigo datos heredados, por ejemplo el nombre de la observación.
        /// Si el tipo 'padre' ha sido exportado pero el hijo no, habrá que buscar el ID del 'padre' exportado. 
        /// </summary>
        /// <param name="idMotivoAccionMirerix">ID tipo de motivo en Mirerix</param>
        /// <param name="motivosMigrados">Motivos exportados a Mirerix</param>
        /// <param name="listaCuidadosHN">Lista de TipoMotivoAccion de HN</param>
        /// <returns></returns>
        private object GetTipoMotivoAccionMirerix(int idMotivoAccionMirerix, IQueryable<MIG_Migracion> motivosMigrados, IQueryable<SBA_TipoMotivoAccion> listaCuidadosHN)
        {
            // Maps the Mirerix id back to a local id by comparing Objeto text. When no row
            // matches, the id is null, the care lookup finds nothing, and the method returns null.
            System.Nullable<int> idCuidadoQualeto = motivosMigrados.FirstOrDefault(mm => mm.Objeto == idMotivoAccionMirerix.ToString())?.IDQualeto;

            var tipoMotivoCuidado = listaCuidadosHN.FirstOrDefault(tma => tma.ID == idCuidadoQualeto);
            if (tipoMotivoCuidado == null)
                return null;

            int idTipoMotivoCast;
            string nombreTipoMotivoCast;
            // With no parent, or with a parent that has no parent of its own, the motive keeps its
            // own Mirerix id and name. Only a grandchild uses its parent: in a chain A, B, C,
            // motive C is sent as B, while B is sent as itself.
            if (!tipoMotivoCuidado.IDPadre.HasValue)
            {
                idTipoMotivoCast = idMotivoAccionMirerix;
                nombreTipoMotivoCast = tipoMotivoCuidado.Nombre;
            }
            else
            {
                var cuidadoPadre = listaCuidadosHN.FirstOrDefault(c => c.ID == tipoMotivoCuidado.IDPadre);
                if (cuidadoPadre?.IDPadre == null) 
                { 
                    idTipoMotivoCast = idMotivoAccionMirerix;
                    nombreTipoMotivoCast = tipoMotivoCuidado.Nombre;
                }
                else
                {
                    // First throws when the parent was never migrated; the per-item catch in the
                    // getter then logs that action.
                    idTipoMotivoCast = int.Parse(motivosMigrados.First(mm => mm.IDQualeto == cuidadoPadre.ID).Objeto); //exportado id tipo motivo en ID de Mirerix
                    nombreTipoMotivoCast = cuidadoPadre.Nombre;
                }
            }
            return new { Id = idTipoMotivoCast, Nombre = nombreTipoMotivoCast };
        }

        private T Cast<T>(object valor, T type)
        {
            // The object is cast directly to T; if its shape differs, an InvalidCastException is
            // thrown.
            return (T)valor;
        }

        /// <summary>
        /// Devuelve los residentes incluidos dentro de las zonas seleccionadas
        /// </summary>
        /// <returns></returns>
        public System.Collections.Generic.List<int> ObtenerResidentesZonasSeleccionadas()
        {
            var nuevoCliente = new Servicio_Migracion.Migrador.ObjetoMigrableCliente();
            var listaResidentesPorPreferenciaSeleccionada = new System.Collections.Generic.List<int>();

            // Returns null when no zone is selected. Otherwise it returns the client ids of each
            // distinct zone; a client in two zones appears twice, and a null IDCliente makes the
            // cast throw.
            if (this.Configuracion != null && this.Configuracion.SeleccionZona != null && this.Configuracion.SeleccionZona.Any())
            {
                foreach (int idZona in this.Configuracion.SeleccionZona.Select(pc => pc.IDZona).Distinct())
                {
                    foreach (int? idResidente in _DC.PLA_LeerClientesEnZona(idZona).Select(lcez => lcez.IDCliente))
                    {
                        listaResidentesPorPreferenciaSeleccionada.Add((int)idResidente);
                    }
                }
            }
            else
            {
                listaResidentesPorPreferenciaSeleccionada = null;
            }
            return listaResidentesPorPreferenciaSeleccionada;
        }

        /// <summary>
        /// Static because it uses the shared ServicioMigracion and _DC; the cast throws if the
        /// running service is not Servicio_MigracionMIRERIX.
        /// </summary>
        public static void RegistrarTareaNoMigrada(string mensajeTareaNoMigrada)
        {
            PGNucleo.PGLog.LogInfo(mensajeTareaNoMigrada);
            var servicioMirerix = (Servicio_MigracionMIRERIX)ServicioMigracion;
            servicioMirerix.Migrador_EventoLog(mensajeTareaNoMigrada);
            // The incident always uses the same resource text, not the message passed in.
            _DC.REC_CrearNuevaIncidencia(DateTime.Now, null, -100, Properties.Resources.RecibiendoAvisosDeUnaTareaQueNoEstaMigrada);
            // SubmitChanges on the shared _DC also saves the migration records and any other
            // pending changes it tracks.
            _DC.SubmitChanges();
        }
    }
}
