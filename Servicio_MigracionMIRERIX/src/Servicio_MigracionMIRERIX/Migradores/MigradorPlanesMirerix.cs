/*
 * Turns care plans read from the MIRERIX service into SBA_Aviso reminders with schedules, ready
 * for the migration base class to create, and works out which previously migrated plans to remove.
 * Reading ListaObjetosAMigrar runs GetPlanesConCaresByDate synchronously. That method posts one
 * caresByDate request per day for the care and resident ids already recorded in MIG_Migracions,
 * and turns each returned time slot into a plan with a single specific date. The same pass stores
 * in IdentificadoresPlanesAEliminar the migration rows whose objects were not produced this time,
 * which IDQualetoAEliminar then reads. The remaining helpers build schedules and look up zones
 * from MIRERIX patterns.
 */
using PAComun.Clases.Areas.NewSistemaCodificaciones;
using PAComun.Clases.Areas.SistemaAvisos.Clases.SAProgramacionAviso;
using Servicio_Migracion.Clases.ServicioMigracion;
using static Servicio_Migracion.Migrador;
using Servicio_MigracionMIRERIX.Migradores.ObjetoMigrable;
using Servicio_MigracionMIRERIX.Properties;
using Servicio_MigracionMIRERIX.SyteRen.Types;
using SyteRen.Models;
using SyteRen.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion;
using PAComun.Clases.ServicioMigracion;
using PAComun.SistemaAvisos;
using PGNucleo;
using BD;
using System.Data.Linq;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Windows.Forms;
using static Servicio_Migracion.Clases.ServicioMigracion.ConfiguracionServicioMigracion;

namespace Servicio_MigracionMIRERIX.Migradores
{
    public class MigradorPlanesMirerix : MigradorObjetosMigrables
    {
        protected override bool EsMigradorClientes => false;

        protected override bool EsMigradorTrabajadores => false;

        protected override bool EsMigradorPlanes => true;

        /// <summary>
        /// Comes from the constructor argument or is created there and logged in, so every request
        /// in this class reuses one authenticated client.
        /// </summary>
        private MirerixClient ClienteMirerix { get; set; }
        public ConfiguracionServicio_MigracionMIRERIX ConfiguracionServicioMirerix { get; set; }

        /// <summary>
        /// Sent in the center-wide GET of GetPlanesConUriCareGetinbed; stays 0 when no
        /// configuration is passed to the constructor.
        /// </summary>
        public int CenterId { get; set; }

        /// <summary>
        /// Holds a deferred query over MIG_Migracions, assigned at the end of both plan-building
        /// methods, so the ids are fetched only when IDQualetoAEliminar enumerates it. It is null
        /// until one of those methods has run, and ToList would then throw.
        /// </summary>
        public IEnumerable<int> IdentificadoresPlanesAEliminar { get; set; }

        /// <summary>
        /// Multiplier that moves the care id into the highest digits of generated aviso ids. Care 3
        /// gives 30,000,000, so resident and pattern parts must stay below this value to keep ids
        /// from overlapping.
        /// </summary>
        private const int desplazamientoCareId = 10000000;
        /// <summary>
        /// Multiplier for the resident or resident-care id inside the generated aviso id. Resident
        /// 12 contributes 12,000, leaving the lowest three digits for the pattern or time part.
        /// </summary>
        private const int desplazamientoResidentCareId = 1000;
        private const string CARES_BY_DATE_URL = "/careRegistration/find/caresByDate";

        /// <summary>
        /// Both arguments are optional. When a configuration is given it must be a
        /// ConfiguracionServicio_MigracionMIRERIX: the as cast would otherwise leave
        /// ConfiguracionServicioMirerix null, and reading the URL or the center id would throw.
        /// </summary>
        public MigradorPlanesMirerix(
            ConfiguracionServicioMigracion configuracion = default(ConfiguracionServicioMigracion),
            MirerixClient clienteMirerix = default(MirerixClient))
        {
            ClienteMirerix = clienteMirerix;
            if (configuracion != default(ConfiguracionServicioMigracion))
            {
                ConfiguracionServicioMirerix = configuracion as ConfiguracionServicio_MigracionMIRERIX;
                Configuracion = configuracion;
                // A client passed in by the caller is used as given, with no Login call; only a
                // client created here is logged in.
                if (clienteMirerix == default(MirerixClient))
                {
                    ClienteMirerix = new MirerixClient(
                                                    ConfiguracionServicioMirerix.URLMirerixService,
                                                    ConfiguracionServicioMirerix.MirerixUser,
                                                    ConfiguracionServicioMirerix.MirerixPassword);
                    ClienteMirerix.Login();
                }
                CenterId = ConfiguracionServicioMirerix.MirerixIdCentroResidencial;
            }

        }

        /// <summary>
        /// Receives a migration id and resolves it to the Qualeto aviso id; a null or non-positive
        /// result means there is nothing to remove.
        /// </summary>
        protected override void EliminarObjeto(int id)
        {
            var idAviso = BuscarIDQualetoPorIDMigracion(id);
            if (idAviso > 0)
            {
                // FirstOrDefault can return null here. In that case nothing is done.
                var aviso = _DC.SBA_Avisos.FirstOrDefault(x => x.ID == idAviso);
                if (aviso == null)
                    return;
                // An aviso that has already fired is closed through a SAEvento_FinalizarAviso sent
                // to the server rather than deleted, which keeps its fire records. One that never
                // fired is only marked for deletion and leaves the database on the next
                // SubmitChanges of _DC.
                if (aviso.SBA_DisparoAvisos.Count > 0)
                {
                    var evFinAviso = new SAEvento_FinalizarAviso() { IDAviso = idAviso.Value };
                    ServicioMigracion.Servidor.EnviarEvento(ServicioMigracion, evFinAviso);
                }
                else
                {
                    _DC.SBA_Avisos.DeleteOnSubmit(aviso);
                }
            }
        }

        /// <summary>
        /// Relies on ListaObjetosAMigrar having been read first, since that is where
        /// IdentificadoresPlanesAEliminar gets assigned.
        /// </summary>
        protected override List<int> IDQualetoAEliminar => IdentificadoresPlanesAEliminar.ToList();

        /// <summary>
        /// Blocks on the async call with GetAwaiter().GetResult(), so any exception from the HTTP
        /// request or the database comes out here unwrapped, not as an AggregateException.
        /// </summary>
        public override List<Servicio_Migracion.Migrador.ObjetoMigrable> ListaObjetosAMigrar => GetPlanesConCaresByDate().GetAwaiter().GetResult();
        /// <summary>
        /// Builds plans from a single center-wide GET: one plan per care registration, resident
        /// care and pattern whose zone passes the zone filter.
        /// </summary>
        private async Task<List<Servicio_Migracion.Migrador.ObjetoMigrable>> GetPlanesConUriCareGetinbed()
        {
            var amigrar = new List<Servicio_Migracion.Migrador.ObjetoMigrable>();
            // With no zones selected in the configuration, every resident passes the filter;
            // otherwise the resident's zone must be in idzonas.
            bool tiene_zonas = this.Configuracion.SeleccionZona.Count > 0;
            var idzonas = this.Configuracion.SeleccionZona.Select(x => x.IDZona);
            var caregiverResponse = await this.ClienteMirerix.GetAsync<RootObject>(
                string.Format("{0}{1}", Resources.UriCareGetinbed, this.CenterId));

            string idOrigenRegistroMotivosPrograma = "";
            string idOrigenRegistroMotivos = "";
            string idOrigenRegistroMotivo = "";

            foreach (var careRegistration in caregiverResponse)
            {
                idOrigenRegistroMotivosPrograma = careRegistration.Id.ToString();

                // Skips registrations that are inactive or whose end date has already passed, so
                // expired plans produce no aviso and later fall into the removal list.
                if (careRegistration.Active != 1 ||
                    (careRegistration.EndDate != null && careRegistration.EndDate < DateTime.Now))
                    continue;

                var avisoModelo = new SBA_Aviso()
                {
                    ID = careRegistration.Id * desplazamientoCareId,
                    IDTipoAviso = 2,
                    IDTipoAsignacion = 1,
                    IDTipoReferencia = null,
                    Texto = careRegistration.Name,
                    TextoExtra = careRegistration.Comment
                };

                // Fields arrives as a JSON string and is parsed into field DTOs whose values fill
                // the parameters of the matching motive.
                var fields = JsonConvert.DeserializeObject<IEnumerable<CareRegisterFieldDTO>>(careRegistration.Fields);

                var idMotivo = BuscarIDQualetoDesdeIDOrigen(
                                careRegistration.Id, ObjetoMigrableTipoMotivosAccion.NombreTablaMigracion);

                // One motive object is loaded per care registration, and every plan built from it
                // below shares that same instance, parameter values included.
                SAMotivoCodificacion motivo = SAMotivoCodificacion.DeBD(idMotivo ?? 0, _DC);

                foreach (var careRegistrationFields in fields)
                {
                    // Fields without a value, or with an empty string, leave the motive parameter
                    // untouched.
                    if (careRegistrationFields.Value == default(object))
                        continue;

                    if (careRegistrationFields.Value is string && string.IsNullOrEmpty(careRegistrationFields.Value.ToString()))
                        continue;

                    string mensajeSinParametro = string.Empty;

                    // Parameters are looked up by the key "careId-fieldName", e.g. "3-Temperatura"
                    // for field Temperatura of care 3. When no match exists, a message is logged
                    // and sent to the migration log.
                    object idParametroQualeto = BuscarIDQualetoDesdeIDOrigen(
                                                    $"{careRegistration.Id}-{careRegistrationFields.Name}",
                                                    ObjetoMigrableTipoMotivosAccionParametro.NombreTablaMigracion);

                    if (idParametroQualeto != default(object))
                    {
                        //list
                        if (((ConfiguracionServicio_MigracionMIRERIX.TipoParametro)Enum.Parse(typeof(ConfiguracionServicio_MigracionMIRERIX.TipoParametro), careRegistrationFields.Code, true)).Equals(ConfiguracionServicio_MigracionMIRERIX.TipoParametro.LIST))
                        {
                            var valores = ((SAConfigParametroCodificacionLista)motivo.ListaParametros.FirstOrDefault(x => x.ID == (int)idParametroQualeto)?.ConfiguracionParametro)?.ListaValores;
                            var valorTipado = careRegistrationFields.Value.ToString();
                            // A boolean answer is turned into option text: true becomes the first
                            // option whose name starts with "s", false becomes "No". Matching
                            // against the list values then ignores case and surrounding spaces.
                            if (careRegistrationFields.Value is bool)
                                valorTipado = (bool)careRegistrationFields.Value == true
                                    ? careRegistrationFields.Options.FirstOrDefault(x => x.Name.ToLower().StartsWith("s"))?.Name
                                    : "No";
                            var idValor = valores?.FirstOrDefault(i => (i.Texto.ToLower().Trim() == valorTipado?.ToLower().Trim()));
                            if (idValor != default)
                            {
                                // The chosen list entry is stored twice: as the raw Valor and,
                                // through SetValorSerializable, as its id in text form.
                                motivo.ListaParametros.First(x => x.ID == (int)idParametroQualeto).Valor = idValor.ID;

                                motivo.ListaParametros.First(x => x.ID == (int)idParametroQualeto).SetValorSerializable(idValor.ID.ToString());
                            }
                        }
                        else if (motivo.ListaParametros.FirstOrDefault(x => x.ID == (int)idParametroQualeto) != default)
                        {
                            //otros casos
                            motivo.ListaParametros.First(x => x.ID == (int)idParametroQualeto).Valor = careRegistrationFields.Value;
                        }
                    }

                    else { mensajeSinParametro = "El parámetro tipo " + careRegistrationFields.Code + " " + "'" + careRegistrationFields.Name + "' " + "no se encuentra migrado."; }

                    if (!string.IsNullOrEmpty(mensajeSinParametro))
                    {
                        PGLog.LogInfo(mensajeSinParametro);
                        EnviarMensajeLog(mensajeSinParametro);
                    }
                }


                foreach (ResidentCare residentCare in careRegistration.ResidentCares)
                {
                    // The duration is taken from the resident care's own dates, but only when the
                    // registration has an end date; otherwise it is null.
                    var duracionPrevista = careRegistration.EndDate != null ? residentCare.EndDate - residentCare.StartDate : null;
                    idOrigenRegistroMotivo = residentCare.Id.ToString();
                    // Care 3 and resident care 7 give 30,000,000 + 7,000 = 30,007,000; adding
                    // pattern 45 below gives the aviso id 30,007,045.
                    var idModelo = avisoModelo.ID + residentCare.Id * desplazamientoResidentCareId;
                    foreach (var pattern in careRegistration.Patterns)
                    {
                        idOrigenRegistroMotivos = pattern.Id.ToString();
                        // The zone used is the parent of the zone linked to the resident's client,
                        // looked up once per pattern.
                        var idZonaPatron = GetIdZonaHabitacionResidente(residentCare.ResidentId);
                        if (!tiene_zonas || (idZonaPatron != null && idzonas.Contains((int)idZonaPatron)))
                        {
                            var idComposite = idModelo + pattern.Id;
                            var planMigrable = new ObjetoMigrablePlanMirerix
                            {
                                Motivo = motivo,
                                ObjetoAMigrar = new SBA_Aviso()
                                {
                                    ID = idComposite,
                                    IDTipoAviso = avisoModelo.IDTipoAviso,
                                    IDTipoAsignacion = avisoModelo.IDTipoAsignacion,
                                    IDTipoReferencia = avisoModelo.IDTipoReferencia,
                                    Texto = avisoModelo.Texto,
                                    TextoExtra = avisoModelo.TextoExtra,
                                    IDReferencia = residentCare.ResidentId,
                                    IDZona = idZonaPatron,
                                    HoraFinEsperada = DateTime.MinValue + duracionPrevista,
                                    FechaCreacion = pattern.CreatedAt
                                },
                                IDUsuario = null,
                                IDMotivoAccionResiplus = careRegistration.Id,
                                IDPlan = $"{idOrigenRegistroMotivosPrograma}-{idOrigenRegistroMotivo}-{idOrigenRegistroMotivos}",
                                idPlanOriginal = idComposite
                            };
                            PGLog.LogInfo($"Conversion de ID: {idComposite.ToString()} --> {planMigrable.IDPlan.ToString()}");
                            // A schedule is attached only when the plan has no end or ends today
                            // or later; CrearProgramacionPro throws for an unknown periodicity,
                            // and that stops the whole list.
                            if (careRegistration.EndDate == null ||
                                careRegistration.EndDate.Value.Date >= DateTime.Today)
                            {
                                planMigrable.ProgramacionPeriodica =
                                    CrearProgramacionPro(pattern, careRegistration.StartDate, careRegistration.EndDate);
                            }

                            amigrar.Add(planMigrable);
                        }

                    }

                }
            }

            var idsAMigrar = amigrar.Select(o => o.IDObjetoAMigrar).ToList();
            {
                // Any plan migration row whose Objeto is not among the ids produced in this pass
                // is marked for removal, so a plan that disappears from the source is removed on
                // the next run.
                IdentificadoresPlanesAEliminar = _DC.MIG_Migracions
                    .Where(x => x.Tabla == ObjetoMigrablePlan.NombreTablaMigracion
                                && !idsAMigrar.Contains(x.Objeto))
                    .Select(x => x.ID);
            }
            return amigrar;
        }

        /// <summary>
        /// Used by ListaObjetosAMigrar. It asks MIRERIX for concrete time slots per date instead of
        /// reading whole plan definitions.
        /// </summary>
        private async Task<List<Servicio_Migracion.Migrador.ObjetoMigrable>> GetPlanesConCaresByDate()
        {
            var amigrar = new List<Servicio_Migracion.Migrador.ObjetoMigrable>();
            bool tiene_zonas = this.Configuracion.SeleccionZona.Count > 0;
            var idzonas = this.Configuracion.SeleccionZona.Select(x => x.IDZona);
            
            // Obtengo todos los registros de SBA_Aviso que se hayan migrado como PlanesMIRERIX
            var planesAviso = _DC.MIG_Migracions.Where(x => x.Tabla == ObjetoMigrableTipoMotivosAccion.NombreTablaMigracion).Select(x => x.Objeto);
            List<int> planesAvisoIds = new List<int>();
            foreach (string plan in planesAviso)
            {
                if (int.TryParse(plan, out int id))
                {
                    planesAvisoIds.Add(id);
                }
            }
            
            // Hay dos modos de realizar la petición a /caresByDate:
            // 1) Con "uriCareGetinbed", en 1 petición se obtiene la info de todos los planes, de todas las fechas.
            // 2) Con "uriCaresByDate", en cada petición se obtiene la info de todos los planes de 1 fecha.
            // Vamos a utilizar el 2º modo, ya que en la peticiones del 1º puede tardar mucho y no se obtiene todo,
            // o según la cantidad de datos que debe retornar, incluso puede dar error en el servidor.
            // Ahora bien... este modo que estamos ejecutando tarda demasiado también si hay muchos datos.
            // Por tanto, reducimos la cantidad de datos retornado, simplemente obteniendo los planes para la fecha actual.
            // De esta forma las peticiones se agilizan enormemente, y no provoca errores en el servidor.
            // El sistema Qualeto se encargará de crear los FechasEspecificas para la fecha actual, y cuando transcurra el día,
            // se volverá a llamar a este programa para obtener los del siguiente.
            int cantDias = 0;   // Nos quedamos solo con este día
            // The loop below runs cantDias + 1 times. DIAS and SEMANAS give two requests (today
            // and tomorrow), MESES gives TiempoMigracion + 1, and any other unit gives only today.
            switch (Configuracion.UnidadesMigracion)
            {
                case TipoUnidadTiempoMigracion.DIAS:
                case TipoUnidadTiempoMigracion.SEMANAS:
                    cantDias = 1;
                    break;
                case TipoUnidadTiempoMigracion.MESES:
                    cantDias = Configuracion.TiempoMigracion;
                    break;

            }

            // The residents requested are the ids of clients already migrated; again, only numeric
            // ones are kept.
            var idsResidents = _DC.MIG_Migracions.Where(x => x.Tabla == ObjetoMigrableCliente.NombreTablaMigracion).Select(x => x.Objeto);
            List<int> residentsIds = new List<int>();
            foreach (string resident in idsResidents)
            {
                if (int.TryParse(resident, out int id))
                {
                    residentsIds.Add(id);
                }
            }

            // With no migrated cares or no migrated residents, no request is made, the list stays
            // empty and every plan migration row ends up marked for removal.
            if (planesAvisoIds.Any() && residentsIds.Any())
            {
                // Obtenemos los planes para cada día
                for (int i = 0; i < cantDias + 1; i++)
                {
                    var request = new CaresByDatePostData
                    {
                        CareIDsRequested = planesAvisoIds,
                        DateRequested = DateTime.Now.AddDays(i).ToString("yyyy/MM/dd"),
                        ResidentIDsRequested = residentsIds
                    };

                    var careByDateResponse = await this.ClienteMirerix.PostAsync<CaresByDatePostData, List<CaresByDateResponseData>>(CARES_BY_DATE_URL, request)
                        .ConfigureAwait(false);

                    // A null response is treated as an empty list, so that day adds nothing.
                    foreach (var planQualeto in careByDateResponse ?? new List<CaresByDateResponseData>())
                    {
                        var idMotivo = BuscarIDQualetoDesdeIDOrigen(
                                        planQualeto.CareId, ObjetoMigrableTipoMotivosAccion.NombreTablaMigracion);

                        SAMotivoCodificacion motivo = SAMotivoCodificacion.DeBD(idMotivo ?? 0, _DC);
                        // Slots whose care has no motive in Qualeto are skipped.
                        if (motivo == default(SAMotivoCodificacion))
                            continue; // solo creamos los avisos que tengamos el motivo en qualeto

                        // Care 5, resident 12, at 09:30 give 50,000,000 + 12,000 + 90 + 30 =
                        // 50,012,120.
                        var idPatronGenerado = (planQualeto.CareId * desplazamientoCareId) + (planQualeto.ResidentId * desplazamientoResidentCareId) + (planQualeto.Hour * 10) + planQualeto.Minutes;

                        var fechaInicioManual = new DateTime(
                                planQualeto.Date.Year,
                                planQualeto.Date.Month,
                                planQualeto.Date.Day,
                                planQualeto.Hour,
                                planQualeto.Minutes, 0);

                        var plan = new ObjetoMigrablePlan()
                        {
                            IDPlan = $"plan_{planQualeto.CareId}_usuario_{planQualeto.ResidentId}_fecha_{fechaInicioManual}",
                            IDMotivoAccionResiplus = -1,
                            IDMotivoAccion = planQualeto.CareId,
                            ObjetoAMigrar = CrearAviso(idPatronGenerado, fechaInicioManual, planQualeto.ResidentId, motivo.Nombre ?? "", motivo.Descripcion)
                        };
                        // Each slot becomes a one-off schedule holding exactly the slot's date and
                        // time; the following days are picked up by later runs.
                        var prog = new SAProgramacionAviso_FechasEspecificas();
                        prog.FechasEspecificas.Add(fechaInicioManual);
                        plan.ProgramacionPeriodica = prog;
                        amigrar.Add(plan);
                    }
                    
                }
                            
            }

            var idsAMigrar = amigrar.Select(o => o.IDObjetoAMigrar).ToList();
            {
                IdentificadoresPlanesAEliminar = _DC.MIG_Migracions
                    .Where(x => x.Tabla == ObjetoMigrablePlan.NombreTablaMigracion
                                && !idsAMigrar.Contains(x.Objeto))
                    .Select(x => x.ID);
            }
            return amigrar;
        }

        /// <summary>
        /// Builds an aviso addressed to a resident, created as not alive, with the motive name as
        /// text and its description as extra text.
        /// </summary>
        private SBA_Aviso CrearAviso(int id,
            DateTime fechaCreacion,
            int? idReferencia,
            string textoDescripcion,
            string textoComentarios,
            DateTime? finFranja = null)
        {
            var aviso = new SBA_Aviso()
            {
                ID = id,
                Vivo = false,
                IDTipoAviso = PAComun.SistemaAvisos.TipoAviso.AvisoPERSONA_PLAN,
                FechaCreacion = fechaCreacion,
                IDTipoAsignacion = (int)PAComun.Clases.Areas.SistemaAvisos.Clases.TipoAsignacionAviso.ReferenciaZona,
                IDTipoOrigen = null,
                IDOrigen = null,
                IDTipoReferencia = (int)PAComun.Clases.Areas.SistemaAvisos.Clases.TipoReferenciaAviso.Residente,
                IDReferencia = idReferencia,
                IDZona = null,
                Destinos = null,
                Programacion = null,
                Texto = textoDescripcion,
                TextoExtra = textoComentarios,
                Datos = null,
                HoraFinEsperada = DateTime.MinValue + finFranja?.TimeOfDay,
                Prioridad = -1
            };
            return aviso;
        }

        /// <summary>
        /// Follows the MIRERIX resident id through the client migration rows to the Qualeto client,
        /// then returns the zone linked to that client, or null when either lookup finds nothing.
        /// </summary>
        private int? GetIdZonaCamaResidente(int residentId)
        {
            var clienteMigracion = _DC.MIG_Migracions.FirstOrDefault(x =>
                x.Tabla == ObjetoMigrableCliente.NombreTablaMigracion &&
                x.Objeto == residentId.ToString());

            var idClienteQualeto = clienteMigracion?.IDQualeto;
            var cama = _DC.VPLA_ClienteZonas.FirstOrDefault(x => x.IDCliente == idClienteQualeto);
            return cama?.IDZona;
        }

        /// <summary>
        /// Returns the IDPadre of the zone found by GetIdZonaCamaResidente, or null if that zone or
        /// its record is missing.
        /// </summary>
        private int? GetIdZonaHabitacionResidente(int residentId)
        {
            var camaId = GetIdZonaCamaResidente(residentId);
            var habitacion = _DC.PLA_Zonas.FirstOrDefault(x => x.ID == camaId);
            return habitacion?.IDPadre;
        }

        /// <summary>
        /// Chooses between a recurring schedule and a single date from the pattern's periodicity
        /// id. An id outside PatternPeriodicity becomes NoEspecificado and, like it, throws.
        /// </summary>
        private SAProgramacionAviso CrearProgramacionPro(Pattern pattern, DateTime startDate, DateTime? endDate)
        {
            PatternPeriodicity periodicidad = Enum.IsDefined(typeof(PatternPeriodicity), pattern.PatternPeriodicityId)
                ? (PatternPeriodicity)pattern.PatternPeriodicityId
                : PatternPeriodicity.NoEspecificado;

            switch (periodicidad)
            {
                case PatternPeriodicity.Diaria:
                case PatternPeriodicity.VariosDiasALaSemana:
                case PatternPeriodicity.Cada2Semanas:
                case PatternPeriodicity.Cada4Semanas:
                case PatternPeriodicity.VariosDiasAlMes:
                case PatternPeriodicity.CadaNumeroDeDias:
                    {
                        return CrearProgramacion(pattern, startDate, endDate);
                    }
                case PatternPeriodicity.FechasEsporadicas:
                    {
                        return CrearProgramacionFechasEspecificas(pattern, startDate);
                    }
                case PatternPeriodicity.NoEspecificado:
                default:
                    {
                        throw new Exception("Periodicidad no especificada.");
                    }
            }
        }

        /// <summary>
        /// The single date is the pattern's time on the start date, or on today if the start date
        /// is past.
        /// </summary>
        private SAProgramacionAviso CrearProgramacionFechasEspecificas(Pattern pattern, DateTime startDate)
        {
            var programacion = new SAProgramacionAviso_FechasEspecificas();
            var fechaInicio = EstablecerFechaHoraInicio(pattern, startDate);
            programacion.FechasEspecificas.Add(fechaInicio);
            return programacion;
        }

        private DateTime EstablecerFechaHoraInicio(Pattern pattern, DateTime startDate)
        {
            // A start 3 days ago with pattern time 08:15 gives today at 08:15. A start next week
            // gives that day at 08:15, so a recurring schedule never begins in the past.
            var fechaInicio = startDate.Date >= DateTime.Today
                                    ? new DateTime(startDate.Year, startDate.Month, startDate.Day, pattern.Hour, pattern.Minute, 0)
                                    : new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, pattern.Hour, pattern.Minute, 0);
            return fechaInicio;
        }

        /// <summary>
        /// Sets the date range from the computed start to endDate first, because SetPeriocidad may
        /// replace it with a shifted start for two- and four-week patterns.
        /// </summary>
        private SAProgramacionAviso CrearProgramacion(
            Pattern pattern, DateTime startDate, DateTime? endDate)
        {
            var programacion = new SAProgramacionAviso_Periodico();
            var fechaInicio = EstablecerFechaHoraInicio(pattern, startDate);
            programacion.RangoFechas = new PGRangoFecha(fechaInicio, endDate);
            SetPeriocidad(programacion, pattern, fechaInicio, endDate);
            return programacion;
        }

        /// <summary>
        /// Only recurring periodicities are accepted; FechasEsporadicas, NoEspecificado and unknown
        /// ids throw, so callers route sporadic dates elsewhere first.
        /// </summary>
        public static void SetPeriocidad(
                       SAProgramacionAviso_Periodico programacion,
                       Pattern pattern,
                       DateTime fechaInicio,
                       DateTime? fechaFin
                       )
        {

            PatternPeriodicity periodicidad = Enum.IsDefined(typeof(PatternPeriodicity), pattern.PatternPeriodicityId)
                                            ? (PatternPeriodicity)pattern.PatternPeriodicityId
                                            : PatternPeriodicity.NoEspecificado;

            switch (periodicidad)
            {
                case PatternPeriodicity.Diaria:
                    {
                        programacion.TipoPeriodicidad = SAProgramacionAviso_Periodico.SATipoPeriodicidad.Diario;
                        programacion.Periodicidad = 1;
                        break;
                    }
                case PatternPeriodicity.VariosDiasALaSemana:
                    {
                        programacion.TipoPeriodicidad = SAProgramacionAviso_Periodico.SATipoPeriodicidad.Semanal;
                        programacion.Periodicidad = 1;
                        // DayId % 7 maps onto DayOfWeek, where 0 is Sunday: DayId 1 gives Monday
                        // and DayId 7 gives Sunday. Each pattern adds a single weekday.
                        programacion.DiasSemana.Add((DayOfWeek)(pattern.DayId % 7));
                        break;
                    }
                case PatternPeriodicity.Cada2Semanas:
                    {
                        programacion.TipoPeriodicidad = SAProgramacionAviso_Periodico.SATipoPeriodicidad.Semanal;
                        programacion.Periodicidad = 2;
                        programacion.DiasSemana.Add((DayOfWeek)(pattern.DayId % 7));
                        // Week must have a value, or Value throws. Week 1 keeps the start date,
                        // while week 2 moves it 7 days so that the fortnightly cycle starts in the
                        // right week.
                        var diasDesplazar = (7 * (pattern.Week.Value - 1));
                        var fechaInicioConOffset = fechaInicio.AddDays(diasDesplazar);
                        programacion.RangoFechas = new PGRangoFecha(fechaInicioConOffset, fechaFin);
                        break;
                    }
                case PatternPeriodicity.Cada4Semanas:
                    {
                        programacion.TipoPeriodicidad = SAProgramacionAviso_Periodico.SATipoPeriodicidad.Semanal;
                        programacion.Periodicidad = 4;
                        programacion.DiasSemana.Add((DayOfWeek)(pattern.DayId % 7));
                        // The same shift within a four-week cycle: week 3 moves the start by 14
                        // days and week 4 by 21.
                        var diasDesplazar = (7 * (pattern.Week.Value - 1));
                        var fechaInicioConOffset = fechaInicio.AddDays(diasDesplazar);
                        programacion.RangoFechas = new PGRangoFecha(fechaInicioConOffset, fechaFin);
                        break;
                    }
                case PatternPeriodicity.VariosDiasAlMes:
                    {
                        // Only the monthly type and a step of 1 are set here; the pattern's days
                        // of the month are not copied.
                        programacion.TipoPeriodicidad = SAProgramacionAviso_Periodico.SATipoPeriodicidad.Mensual;
                        programacion.Periodicidad = 1;
                        break;
                    }
                case PatternPeriodicity.CadaNumeroDeDias:
                    {
                        programacion.TipoPeriodicidad = SAProgramacionAviso_Periodico.SATipoPeriodicidad.Diario;
                        // Repeats every EachNumberDays days from the start, e.g. 3 gives day 0, 3,
                        // 6. A null EachNumberDays makes Value throw.
                        programacion.Periodicidad = pattern.EachNumberDays.Value;
                        break;
                    }
                case PatternPeriodicity.FechasEsporadicas:
                case PatternPeriodicity.NoEspecificado:
                default:
                    {
                        throw new Exception("Periodicidad no especificada.");
                    }
            }
        }
    }
}
