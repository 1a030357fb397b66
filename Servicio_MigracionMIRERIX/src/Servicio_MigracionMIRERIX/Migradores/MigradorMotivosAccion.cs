/*
 * Reads action reasons from the remote record-sheet service and turns them into migration objects,
 * and flags local reasons, parameters and list values as inactive or deleted when their migration
 * rows are not marked migrated. The constructor sets up a logged-in client and the center id from
 * the configuration. The ListaObjetosAMigrar getter then fetches that center's records and builds
 * a tree for each: a reason holding parameter objects, and each list-type parameter holding its
 * option objects, all keyed by composite custom ids. EliminarObjetosNoImportados only changes
 * entities in the data context and does not submit them. The remaining overrides report that this
 * migrator handles no workers, clients or plans and has no ids to delete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BD;
using PAComun;
using PAComun.Clases.NewSistemaCodificaciones;
using PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion;
using PAComun.Constantes.TablasSistemaCodificacion;
using Servicio_Migracion.Clases.ServicioMigracion;
using static Servicio_Migracion.Migrador;
using Servicio_MigracionMIRERIX.Properties;
using SyteRen.Models;
using SyteRen.Services;

namespace Servicio_MigracionMIRERIX.Migradores
{
    public class MigradorMotivosAccion : MigradorObjetosMigrables
    {
        /// <summary>
        /// Used by ListaObjetosAMigrar for the fetch; a client passed to the constructor is used as
        /// given, with no Login call.
        /// </summary>
        private MirerixClient ClienteMirerix { get; set; }

        public ConfiguracionServicio_MigracionMIRERIX ConfiguracionServicioMirerix { get; set; }

        /// <summary>
        /// Appended to the resource URI, so it selects whose records are fetched; it stays 0 when
        /// no configuration is given.
        /// </summary>
        public int CenterId { get; set; }

        public MigradorMotivosAccion(ConfiguracionServicioMigracion configuracion = null, MirerixClient clienteMirerix = null)
        {
            ClienteMirerix = clienteMirerix;

            if (configuracion != null)
            {
                ConfiguracionServicioMirerix = configuracion as ConfiguracionServicio_MigracionMIRERIX;
                Configuracion = configuracion;

                if (clienteMirerix == null)
                {
                    ClienteMirerix = new MirerixClient(ConfiguracionServicioMirerix.URLMirerixService, ConfiguracionServicioMirerix.MirerixUser, ConfiguracionServicioMirerix.MirerixPassword);
                    ClienteMirerix.Login();
                }

                // Both the center id and the client login depend on the configuration being the
                // MIRERIX type; any other type leaves the cast null and the next member access
                // throws.
                CenterId = ConfiguracionServicioMirerix.MirerixIdCentroResidencial;
            }
        }

        public override List<Servicio_Migracion.Migrador.ObjetoMigrable> ListaObjetosAMigrar
        {
            get
            {
                var listaObjMigrables = new List<Servicio_Migracion.Migrador.ObjetoMigrable>();
                var recordSheets = new List<RootObject>();
                // Blocks until the fetch finishes, so a failure surfaces from Wait as an
                // AggregateException outside the per-record try. With CenterId 7 the request goes
                // to the resource string followed by "7".
                Task.Run(async () => recordSheets = (await ClienteMirerix.GetAsync<RootObject>(Resources.UriCareGetinbed + CenterId)).ToList()).Wait();
                foreach (RootObject item in recordSheets)
                {
                    // Reset for each record, so parameter priorities restart at 1 per reason.
                    // Skipped fields do not advance it: fields TEXT, DATE, CHECK get priorities 1
                    // and 2.
                    var index = 1;

                    try
                    {
                        // Every fetched reason is typed as Aseo and created active and done in the
                        // room, whatever the remote record says.
                        var registro = new SBA_TipoMotivoAccion { ID = item.Id, Nombre = item.Name, Descripcion = item.Description, IDTipoAccion = (int)PAEnumTipoAccionMotivo.Aseo, RealizarEnHabitacion = true, Activo = true };
                        var objetoMigrable = new ObjetoMigrableTipoMotivosAccion { IDTipoAccion = (int)PAEnumTipoAccionMotivo.Aseo, ObjetoAMigrar = registro, ListaParametros = new List<Servicio_Migracion.Migrador.ObjetoMigrable>() };

                        // Fields holds the field definitions as a JSON string. It is parsed per
                        // record, so a malformed string fails only inside this record's try and is
                        // rethrown below.
                        foreach (var param in Newtonsoft.Json.JsonConvert.DeserializeObject<List<CareRegisterFieldDTO>>(item.Fields))
                        {
                            SAConfigParametroCodificacion configParametro = null;
                            var listaObjetoMigrableValorLista = new List<Servicio_Migracion.Migrador.ObjetoMigrable>();

                            // The parameter takes the reason's Id as its ID. Its identity in the
                            // migration comes from the custom id built below, not from this value.
                            var registroDetalle = new SBA_TipoMotivoAccionParam { ID = item.Id, Nombre = param.Name, Prioridad = index, Activo = true, Obligatorio = param.Mandatory };

                            switch (param.Code)
                            {
                                case "TEXT":
                                    registroDetalle.IDTipoParametro = (int)SATipoParametroCodificacionFicha.Texto;
                                    registroDetalle.ValorPorDefecto = Convert.ToString(param.Value);
                                    configParametro = new SAConfigParametroCodificacionTexto();
                                    break;

                                case "CHECK":
                                    registroDetalle.IDTipoParametro = (int)SATipoParametroCodificacionFicha.CheckBox;
                                    registroDetalle.ValorPorDefecto = Convert.ToString(param.Value);
                                    configParametro = new SAConfigParametroCodificacionCheck();
                                    break;

                                case "NUMERIC":
                                    registroDetalle.IDTipoParametro = (int)SATipoParametroCodificacionFicha.Numero;
                                    registroDetalle.ValorPorDefecto = Convert.ToString(param.Value);
                                    configParametro = new SAConfigParametroCodificacionNumerico
                                    {
                                        Minimo = string.IsNullOrEmpty(param.Min) ? 0 : Convert.ToDouble(param.Min),
                                        Maximo = string.IsNullOrEmpty(param.Max) ? 100 : Convert.ToDouble(param.Max),
                                        Unidad = param.Measure
                                    };
                                    break;

                                // List fields get no default value. Each option becomes a list
                                // value with priority 1..n in the order received, and a custom id
                                // of record id, field name and option name, such as
                                // "12-Estado-Bueno".
                                case "LIST":
                                    registroDetalle.IDTipoParametro = (int)SATipoParametroCodificacionFicha.Lista;
                                    configParametro = new SAConfigParametroCodificacionLista();

                                    var listIndex = 1;
                                    foreach (var optionValue in param.Options)
                                    {
                                        var registroValorLista = new SBA_TipoMotivoAccionParam_ListaValore { Texto = optionValue.Name, Prioridad = listIndex, Eliminado = false };
                                        var objetoMigrableValorLista = new ObjetoMigrableValorLista { GenerateCustomId = true, CustomId = item.Id + "-" + param.Name + "-" + optionValue.Name, ObjetoAMigrar = registroValorLista };
                                        listaObjetoMigrableValorLista.Add(objetoMigrableValorLista);

                                        listIndex++;
                                    }
                                    break;

                                // Yes/no fields are stored exactly like lists, with each option
                                // becoming a list value. They differ only in counting priority
                                // with a short.
                                case "YESNO":
                                    registroDetalle.IDTipoParametro = (int)SATipoParametroCodificacionFicha.Lista;
                                    configParametro = new SAConfigParametroCodificacionLista();

                                    var prioridadSiNo = (short)1;
                                    foreach (var optionValue in param.Options)
                                    {
                                        listaObjetoMigrableValorLista.Add(new ObjetoMigrableValorLista
                                        {
                                            GenerateCustomId = true,
                                            CustomId = item.Id + "-" + param.Name + "-" + optionValue.Name,
                                            ObjetoAMigrar = new SBA_TipoMotivoAccionParam_ListaValore { Texto = optionValue.Name, Prioridad = prioridadSiNo, Eliminado = false },
                                        });

                                        prioridadSiNo++;
                                    }
                                    break;

                                default:
                                    // Unknown codes skip the field entirely. No parameter object
                                    // is built, and index is not advanced.
                                    continue;
                            }

                            // Every case that reaches this line has set configParametro, so the
                            // parameter always carries a configuration matching its type.
                            registroDetalle.EscribirConfiguracion(configParametro);

                            // The id joins record id and field name, so two fields with the same
                            // name in one record get the same custom id. The list values built
                            // above travel with the parameter through ListaValores.
                            var objetoMigrableParam = new ObjetoMigrableTipoMotivosAccionParametro
                            {
                                GenerateCustomId = true,
                                CustomId = item.Id + "-" + param.Name,
                                ListaValores = listaObjetoMigrableValorLista,
                                ObjetoAMigrar = registroDetalle,
                            };

                            objetoMigrable.ListaParametros.Add(objetoMigrableParam);

                            index++;
                        }

                        listaObjMigrables.Add(objetoMigrable);
                    }
                    catch (Exception ex)
                    {

                        // Any failure while converting a record ends the whole listing, and no
                        // partial list is returned. The original exception is kept as the inner
                        // exception.
                        throw new Exception(string.Format("Error leyendo un Motivo de Acción en el Servicio Web. {0}", ex.Message), ex);
                    }
                }

                return listaObjMigrables;
            }
        }

        /// <summary>
        /// Makes three passes, one per table name in the migration rows. Reasons and parameters are
        /// switched to inactive, while list values are marked deleted instead.
        /// </summary>
        public void EliminarObjetosNoImportados()
        {
            // Each migration row's IDQualeto is matched against the ID of the local entity of that
            // table.
            foreach (var idQualeto in _DC.MIG_Migracions.Where(x => x.Migrado == false && x.Tabla == "TipoMotivoAccion").Select(x => x.IDQualeto))
            {
                var primero = _DC.SBA_TipoMotivoAccions.FirstOrDefault(x => x.ID == idQualeto);
                primero.Activo = false;
            }

            foreach (var idQualeto in _DC.MIG_Migracions.Where(x => x.Migrado == false && x.Tabla == "TipoMotivoAccionParam").Select(x => x.IDQualeto))
            {
                var primero = _DC.SBA_TipoMotivoAccionParams.FirstOrDefault(x => x.ID == idQualeto);
                primero.Activo = false;
            }

            foreach (var idQualeto in _DC.MIG_Migracions.Where(x => x.Migrado == false && x.Tabla == "TipoMotivoAccionParamListaValor").Select(x => x.IDQualeto))
            {
                var primero = _DC.SBA_TipoMotivoAccionParam_ListaValores.FirstOrDefault(x => x.ID == idQualeto);
                primero.Eliminado = true;
            }
        }

        /// <summary>
        /// This override and the next two mark this migrator as neither a worker, client nor plan
        /// migrator.
        /// </summary>
        protected override bool EsMigradorTrabajadores
        {
            get { return false; }
        }

        protected override bool EsMigradorClientes
        {
            get { return false; }
        }

        protected override bool EsMigradorPlanes
        {
            get { return false; }
        }

        /// <summary>
        /// An empty list and a no-op EliminarObjeto mean that deletion through the base hooks never
        /// removes anything here. Records left out are handled by EliminarObjetosNoImportados
        /// instead.
        /// </summary>
        protected override List<int> IDQualetoAEliminar
        {
            get { return new List<int>(); }
        }

        protected override void EliminarObjeto(int id)
        {
        }
    }
}
