/*
 * Starts and stops the RoamAlert integration service and holds the database query helpers it uses.
 * OnIniciar reads the service configuration, writes the detected serial ports back to the
 * database, loads firmware and localization, and builds in-memory state: floor plan sizes, zone
 * scene, and the last known position of each tag keyed by its numeric code. Only after that state
 * is filled does it start the urgent-event thread. OnFinalizar reverses this: it sends an exit
 * event to that thread, waits briefly for it, then stops localization. The static and private
 * helpers turn profile, calendar, tag and alarm-group rows into lists and dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.IO.Ports;

using PAComun;
using Servicio_IntegracionRoamAlert.Properties;
using PAComun.ConfiguracionRecursosXML;
using PAComun.SistemaAvisos;
using PGNucleo;
using BD;
using PAComun.Zonas;
using Servicio_IntegracionRoamAlert.Eventos;
using Servicio_IntegracionRoamAlert.Interfaces;

namespace Servicio_IntegracionRoamAlert
{
    public partial class Servicio_IntegracionRoamAlert : PGServicio, global::Servicio_IntegracionRoamAlert.Interfaces.INotificacion
    {
        #region Miembros Publicos

        protected override void OnIniciar()
        {
            // This context is kept for the service's whole lifetime and disposed in OnFinalizar,
            // unlike the short-lived context opened below for the startup queries.
            dcIncidencia = new BDDataContext();
            // A static back-reference, so PosicionTag objects can reach this service instance.
            PosicionTag.Servicio = this;

            if (_Ventana == null)
                _Ventana = Ventana as FServicioRoamAlert;

            ActualizacionFW.LocalizacionActiva = true;
            ActualizacionFW.ActualizacionEnCurso = false;


            // The cast is not null-checked, so a configuration of any other type makes the next
            // line throw and aborts startup.
            PAComun.Clases.Areas.Servicios.Servicio_IntegracionRoamAlert.ConfiguracionServicioRoamAlert configuracion = Configuracion as PAComun.Clases.Areas.Servicios.Servicio_IntegracionRoamAlert.ConfiguracionServicioRoamAlert;

            EscribirLogEnFichero = configuracion.SaveLogInFile;
            // Example: MaxFileSize 5 becomes 5 * 1024 * 1024 = 5,242,880 bytes.
            MaxFileSize = configuracion.MaxFileSize * 1024 * 1024;  // the limit in MB
            MaxFicherosLog = configuracion.MaxFileNumber;      // the maximum number of files with the same base name

            MensajeLog("", "Iniciando servicio v1.1.10.1", FServicioRoamAlert.TipoMensajeLog.ATENCION, false, false);
            // The port list is rebuilt from the machine's current serial ports, with duplicate
            // names removed, so the configuration saved next reflects this host.
            configuracion.ListaPuertos.Clear();
            foreach (string puerto in SerialPort.GetPortNames().Distinct())
            {
                configuracion.ListaPuertos.Add(puerto);
            }
            // A failure to save the configuration is only logged; startup goes on.
            try
            {
                EscribirConfiguracionBD();
            }
            catch (Exception ex)
            {
                PGLog.LogError("Error escribiendo configuracion en BD", ex);
            }
            _UltimoMinutoActualizacion = -1;
            // Alarm interval: if security alarms are off, the default is used; if they are on and
            // RepetirAlarmaCadaXSegundos is positive, that value is used (e.g. 20 gives 20); if
            // they are on with 0 or less, it falls back to 35.
            if (!configuracion.LanzarAlarmaSeguridad)
            {
                TIEMPO_ENTRE_ALARMAS = TIEMPO_ENTRE_ALARMAS_DEFECTO;
            } else if (configuracion.RepetirAlarmaCadaXSegundos>0)
            {
                TIEMPO_ENTRE_ALARMAS = configuracion.RepetirAlarmaCadaXSegundos;
            } else
            {
                TIEMPO_ENTRE_ALARMAS = 35;
            }
            // Firmware is loaded before localization starts in IniciarLocalizacion.
            CargarFirmware();

            using (BDDataContext dc = new BDDataContext())
            {
                IniciarLocalizacion(dc);

                // Only floors that have at least one receiver get a plan size entry; a repeated
                // floor id is taken once.
                IEnumerable<int> idplantasDeReceivers = _Receivers.Select(x => x.IDZonaPlanta).Distinct();
                _TamanoPlanosPlanta.Clear();
                foreach (int idplanta in idplantasDeReceivers)
                {
                    PLA_Zona zona = dc.PLA_Zonas.FirstOrDefault(x => x.ID == idplanta);
                    if (zona != null && zona.PAC_Imagen != null)
                    {
                        Planta planta = new Planta();
                        // Stored dimensions are preferred. Only when TamX or TamY is missing is
                        // the image decoded to measure it, and it is disposed right after.
                        if (zona.PAC_Imagen.TamX == null || zona.PAC_Imagen.TamY == null)
                        {
                            Image imagenDelPlano = zona.PAC_Imagen.LeerImagen();
                            planta.Tamano = imagenDelPlano.Size;
                            imagenDelPlano.Dispose();
                        }
                        else
                        {
                            planta.Tamano = new Size(zona.PAC_Imagen.TamX.Value, zona.PAC_Imagen.TamY.Value);
                        }
                        planta.Nombre = zona.Nombre;

                        _TamanoPlanosPlanta.Add(idplanta, planta);
                    }
                }
                // _EscenaZonas is locked while it is reloaded, so other code that locks the same
                // object does not see it half built.
                lock(_EscenaZonas)
                {
                    _EscenaZonas.InicializarDeBD();
                }
                MensajeLog("", "Leída configuración de zonas", FServicioRoamAlert.TipoMensajeLog.INFO, false, false);

                _PosicionesTag.Clear();
                // Only person rows with an X value are read, newest first. Any exception while
                // building or adding a row, such as a null Y or IDZona, is swallowed and skips
                // just that row.
                foreach (VLOC_Persona pos in dc.VLOC_Personas.Where(x => x.X != null).OrderByDescending(x => x.Fecha))
                {
                    try
                    {
                        PosicionTag posicion = new PosicionTag();
                        uint codigoTarjeta = 0;
                        posicion.X = (int)pos.X.Value;
                        posicion.Y = (int)pos.Y.Value;
                        posicion.IDPlanta = pos.IDZonaPlano;
                        posicion.ListaZonas = new List<PresenciaZona>();
                        PresenciaZona zona = new PresenciaZona();
                        zona.IDZona = pos.IDZona.Value;
                        posicion.ListaZonas.Add(zona);
                        posicion.UltimoPiso = posicion.IDPlanta;
                        posicion.UltimaDeteccion = pos.Fecha;
                        posicion.IDUltimaZona = pos.IDZona;

                        REC_Recurso recurso;
                        // With no tag on the row, the person's first tag code is used instead. A
                        // code of 0 means the person has none, and the row is dropped.
                        if (!pos.IDRecursoTag.HasValue)
                        {
                            uint idRec = DarTagsIDPersona(dc, pos.IDPersona).FirstOrDefault();
                            if (idRec == 0)
                                continue;
                            recurso = dc.REC_Recursos.FirstOrDefault(x => x.ID == idRec);
                        }
                        else
                        {
                            recurso = dc.REC_Recursos.FirstOrDefault(x => x.ID == pos.IDRecursoTag);
                        }
                        if (recurso != null)
                        {
                            DispositivoRoamAlert config = recurso.LeerConfiguracion() as DispositivoRoamAlert;
                            if (config != null)
                                codigoTarjeta = config.Codigo_UInt;
                        }
                        // A card code of 0 means no RoamAlert configuration was found, so the
                        // position is not stored.
                        if (codigoTarjeta == 0)
                            continue;
                        _PosicionesTag.Add(codigoTarjeta, posicion);
                    }
                    catch
                    {
                    }
                }
                MensajeLog("", "Leída tag y última posición de las personas", FServicioRoamAlert.TipoMensajeLog.INFO, false, false);

                // Resource positions are read newest first with no X filter. Unlike the person
                // loop, a code of 0 is not skipped here. A row that throws, including one with a
                // null X, Y or IDZona, is skipped silently.
                foreach (VLOC_Recurso pos in dc.VLOC_Recursos.OrderByDescending(x => x.Fecha))
                {
                    try
                    {
                        PosicionTag posicion = new PosicionTag();
                        uint codigoTarjeta = 0;
                        posicion.X = (int)pos.X.Value;
                        posicion.Y = (int)pos.Y.Value;
                        posicion.IDPlanta = pos.IDZonaPlano;
                        posicion.ListaZonas = new List<PresenciaZona>();
                        PresenciaZona zona = new PresenciaZona();
                        zona.IDZona = pos.IDZona.Value;
                        posicion.ListaZonas.Add(zona);
                        posicion.UltimoPiso = posicion.IDPlanta;
                        posicion.UltimaDeteccion = pos.Fecha;

                        REC_Recurso recurso = dc.REC_Recursos.FirstOrDefault(x => x.ID == pos.IDRecursoTag);

                        if (recurso != null)
                        {
                            DispositivoRoamAlert config = recurso.LeerConfiguracion() as DispositivoRoamAlert;
                            if (config != null)
                                codigoTarjeta = config.Codigo_UInt;
                        }
                        _PosicionesTag.Add(codigoTarjeta, posicion);
                    }
                    catch
                    { }
                }
                MensajeLog("", "Leídos tag y última posición de los recursos", FServicioRoamAlert.TipoMensajeLog.INFO, false, false);

                // Triangulation mode is assigned only after receivers and positions are loaded,
                // while the same context is still open.
                AsignarModoTriangulacion(dc, configuracion);
                MensajeLog("", "Asignado modo de triangulación", FServicioRoamAlert.TipoMensajeLog.INFO, false, false);
            }

            // The thread copies this thread's UI culture, so any localized text it produces
            // matches the service.
            _ThreadEventosUrgentes = new Thread(ProcesarEventosUrgentes);
            _ThreadEventosUrgentes.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
            _ThreadEventosUrgentes.Start();
        }

        protected override void OnFinalizar()
        {
            // The shared context is disposed first, before the event thread is told to stop.
            dcIncidencia.Dispose();
            // The exit event is queued like any other urgent event, so the thread can stop its
            // loop on its own.
            EnviarEventoUrgente(new EventoSalir());
            // The thread gets 2000 ms to finish; if it has not ended by then, it is aborted.
            if (!_ThreadEventosUrgentes.Join(2000))
                _ThreadEventosUrgentes.Abort();
            DetenerLocalizacion();
            MensajeLog("", "Finalizando servicio", FServicioRoamAlert.TipoMensajeLog.ATENCION, false, false);
        }

        #endregion

        #region Miembros Estaticos

        /// <summary>
        /// Returns an empty list when no person has this id. Otherwise the result comes from
        /// DarTagsPersona, whose order decides which code FirstOrDefault picks in OnIniciar.
        /// </summary>
        private List<uint> DarTagsIDPersona(BDDataContext dc, int idPersona)
        {
            PAC_Persona persona = dc.PAC_Personas.FirstOrDefault(x => x.ID == idPersona);
            if (persona == null)
                return new List<uint>();
            return DarTagsPersona(dc, persona);
        }

        /// <summary>
        /// Collects the numeric codes of the person's resources whose type id is one of the six
        /// listed below, in the order of persona.REC_Recursos. A resource of those types whose
        /// configuration is not a DispositivoRoamAlert adds nothing.
        /// </summary>
        private List<uint> DarTagsPersona(BDDataContext dc, PAC_Persona persona)
        {
            List<uint> listaTags = new List<uint>();

            foreach (REC_Recurso recurso in persona.REC_Recursos)
            {
                switch (recurso.IDTipoRecurso)
                {
                    case -102:
                    case -101:
                    case -85:
                    case -84:
                    case -107:
                    case -88:
                        DispositivoRoamAlert configuracion = recurso.LeerConfiguracion() as DispositivoRoamAlert;
                        if (configuracion != null)
                            listaTags.Add(configuracion.Codigo_UInt);
                        break;
                    default:
                        break;
                }
            }
            return listaTags;
        }

        /// <summary>
        /// Builds one PerfilPersona per assignment row that has at least one profile id. Rows with
        /// neither a global nor an individual profile are skipped.
        /// </summary>
        private static List<PerfilPersona> DarPerfilesPersonasAhora(BDDataContext dc)
        {
            List<PerfilPersona> listaPerfiles = new List<PerfilPersona>();
            foreach (LOC_Perfil_Persona asignacion in dc.LOC_Perfil_Personas)
            {
                PerfilPersona perfil = new PerfilPersona();
                if (asignacion.IDPerfilIndividual == null && asignacion.IDPerfil == null)
                    continue;
                perfil.IDPersona = asignacion.IDPersona;
                perfil.IDPerfilGlobal = asignacion.IDPerfil;
                perfil.IDPerfilIndividual = asignacion.IDPerfilIndividual;

                if (asignacion.IDPerfil != null)
                {
                    perfil.TiempoMaxFueraZona = asignacion.LOC_Perfil.MaxTiempoFueraDeZonasPermitidas;
                }
                // This runs after the global branch, so when both profiles are set the individual
                // profile's maximum time outside zones replaces the global one.
                if (asignacion.IDPerfilIndividual != null)
                {
                    perfil.TiempoMaxFueraZona = asignacion.IDPerfilIndividualLOC_Perfil.MaxTiempoFueraDeZonasPermitidas;
                }
                listaPerfiles.Add(perfil);

            }
            return listaPerfiles;
        }

        /// <summary>
        /// Same rules as DarPerfilesPersonasAhora, applied to resources: rows with no profile are
        /// skipped, and an individual profile's time overrides the global one.
        /// </summary>
        private static List<PerfilRecurso> DarPerfilesRecursosAhora(BDDataContext dc)
        {
            List<PerfilRecurso> listaPerfiles = new List<PerfilRecurso>();
            foreach (LOC_Perfil_Recurso asignacion in dc.LOC_Perfil_Recursos)
            {
                PerfilRecurso perfil = new PerfilRecurso();
                if (asignacion.IDPerfilIndividual == null && asignacion.IDPerfil == null)
                    continue;
                perfil.IDRecurso = asignacion.IDRecurso;
                perfil.IDPerfilGlobal = asignacion.IDPerfil;
                perfil.IDPerfilIndividual = asignacion.IDPerfilIndividual;

                if (asignacion.IDPerfil != null)
                {
                    perfil.TiempoMaxFueraZona = asignacion.LOC_Perfil.MaxTiempoFueraDeZonasPermitidas;
                }
                if (asignacion.IDPerfilIndividual != null)
                {
                    perfil.TiempoMaxFueraZona = asignacion.IDPerfilIndividualLOC_Perfil.MaxTiempoFueraDeZonasPermitidas;
                }
                listaPerfiles.Add(perfil);
            }
            return listaPerfiles;
        }

        /// <summary>
        /// Maps each profile id used by any person or resource, global or individual, to its zone
        /// rules as they apply right now. Null ids are skipped, and Union already removes repeats,
        /// so each key is added once.
        /// </summary>
        private static Dictionary<int, List<ZonaPerfil>> DarPerfilesZonasAhora(BDDataContext dc, List<PerfilPersona> personas, List<PerfilRecurso> recursos)
        {
            // One timestamp is taken for the whole pass, so every calendar rule is checked against
            // the same moment.
            DateTime ahora = DateTime.Now;
            Dictionary<int, List<ZonaPerfil>> dicPerfilesZonas = new Dictionary<int, List<ZonaPerfil>>();
            foreach (int? perfil in personas.Select(x => x.IDPerfilGlobal).Union(personas.Select(x => x.IDPerfilIndividual)).Union(recursos.Select(w => w.IDPerfilGlobal)).Union(recursos.Select(w => w.IDPerfilIndividual)).Distinct())
            {
                if (perfil.HasValue)
                {
                    List<ZonaPerfil> listaZonasPerfil = new List<ZonaPerfil>();
                    foreach (LOC_Perfil_Zona zonaPerf in dc.LOC_Perfil_Zonas.Where(x => x.IDPerfil == perfil.Value))
                    {
                        bool laMirado = true;
                        // A zone with no calendar always applies. A zone with a calendar applies
                        // only if at least one of its rules, checked in Orden order, says it
                        // applies now; a null result counts as not applying.
                        if (zonaPerf.IDCalendario != null)
                        {
                            laMirado = false;
                            foreach (PAC_ReglaCalendario regla in zonaPerf.PAC_Calendario.PAC_ReglaCalendarios.OrderBy(x => x.Orden))
                            {
                                bool? aplica = dc.PAC_AplicaReglaCalendario(regla.ID, ahora);
                                if (aplica != null && aplica.Value)
                                {
                                    laMirado = true;
                                    break;
                                }
                            }
                        }
                        ZonaPerfil zonaConfigurada = new ZonaPerfil();
                        zonaConfigurada.Aplica = laMirado;
                        zonaConfigurada.EsPermitida = zonaPerf.Permitida;
                        // A missing alarm time is stored as 0.
                        if (zonaPerf.MaxTiempoParaAlarma != null)
                        {
                            zonaConfigurada.TiempoMax = zonaPerf.MaxTiempoParaAlarma.Value;
                        }
                        else
                        {
                            zonaConfigurada.TiempoMax = 0;
                        }
                        zonaConfigurada.IDZona = zonaPerf.IDZona;
                        listaZonasPerfil.Add(zonaConfigurada);
                    }
                    dicPerfilesZonas.Add(perfil.Value, listaZonasPerfil);
                }
            }
            return dicPerfilesZonas;
        }

        /// <summary>
        /// Gathers the companion group rows of both profiles. Distinct removes repeated entries,
        /// e.g. when the global and individual ids are the same.
        /// </summary>
        private static List<LOC_Perfil_GrupoAcompañAnte> DarGrupoAcompañante(BDDataContext dc, int? idPerfilGlobal, int? idPerfilIndividual)
        {
            List<LOC_Perfil_GrupoAcompañAnte> listaGrupos = new List<LOC_Perfil_GrupoAcompañAnte>();
            if (idPerfilGlobal != null)
            {
                listaGrupos.AddRange(dc.LOC_Perfil_GrupoAcompañAntes.Where(x => x.IDPerfil == idPerfilGlobal.Value));
            }
            if (idPerfilIndividual != null)
            {
                listaGrupos.AddRange(dc.LOC_Perfil_GrupoAcompañAntes.Where(x => x.IDPerfil == idPerfilIndividual.Value));
            }
            return listaGrupos.Distinct().ToList();
        }

        /// <summary>
        /// Builds a new tag code one above the highest existing type -88 code, read as hex.
        /// Example: highest "00001F" is 31, so the new code is 32, written "000020". If there is no
        /// code or it cannot be parsed, the code is "000001".
        /// </summary>
        private REC_Recurso CrearTagUHFVirtual(BDDataContext dc, PAC_Persona persona)
        {
            uint uCodigoAnterior = 1;
            // The order is by the code string. For six-digit upper-case hex codes like those made
            // here, string order matches numeric order.
            VREC_CodigoRecurso codigoAnterior = dc.VREC_CodigoRecursos.Where(x => x.IDTipoRecurso == -88).OrderByDescending(x => x.Codigo).FirstOrDefault();
            if (codigoAnterior != null)
            {
                uint valor;
                if (uint.TryParse(codigoAnterior.Codigo, System.Globalization.NumberStyles.HexNumber, null, out valor))
                    uCodigoAnterior = valor + 1;
            }
            REC_Recurso tagNuevo = PAComun.Clases.Recursos.CreacionRecursos.CrearTagLocalizacion(uCodigoAnterior.ToString("X6"), dc.REC_TipoRecursos.FirstOrDefault(x => x.ID == -88));
            // The new tag is assigned to the person through the shared assignment helper before it
            // is returned.
            PAComun.Clases.Recursos.AsignacionRecurso.AsignarRecursoPersona(tagNuevo, persona, true);
            return tagNuevo;
        }

        private static REC_Recurso DarTag(BDDataContext dc, uint tag)
        {
            // Codes are stored as six-digit upper-case hex, so the lookup uses the same format.
            // Type -100 is also accepted here, but DarTagsPersona does not read it.
            foreach (VREC_CodigoRecurso codigoRecurso in dc.VREC_CodigoRecursos.Where(x => x.Codigo == tag.ToString("X6")))
            {
                // Codes of any other resource type are ignored, even when the text matches.
                if (codigoRecurso.IDTipoRecurso != -100 &&
                    codigoRecurso.IDTipoRecurso != -107 &&
                    codigoRecurso.IDTipoRecurso != -102 &&
                    codigoRecurso.IDTipoRecurso != -101 &&
                    codigoRecurso.IDTipoRecurso != -84 &&
                    codigoRecurso.IDTipoRecurso != -85 &&
                    codigoRecurso.IDTipoRecurso != -88)
                    continue;
                // The first matching code that resolves to an existing resource wins.
                REC_Recurso recTag = dc.REC_Recursos.FirstOrDefault(x => x.ID == codigoRecurso.IDRecurso);
                if (recTag != null)
                {
                    return recTag;
                }
            }
            // When no resource matches, an incidence naming the unknown hex code is created and
            // saved at once, and null is returned.
            dc.REC_CrearNuevaIncidencia(DateTime.Now, null, -5, Resources.Servicio_IntegracionRoamAlert_TagErrantesCodigo + " " + tag.ToString("X6"));
            dc.SubmitChanges();
            return null;
        }

        /// <summary>
        /// Returns each profile id whose worker group has a configuration that allows it to handle
        /// alarms. Profiles with no group row or no configuration are left out.
        /// </summary>
        private static List<int> DarListaGruposAlarmas(BDDataContext dc)
        {
            List<int> lista = new List<int>();
            foreach (int grupo in dc.PGT_Perfils.Select(x => x.ID))
            {
                SAT_GrupoTrabajador grupoTrabajador = dc.SAT_GrupoTrabajadors.FirstOrDefault(x => x.IDGrupoTrabajador == grupo);
                if (grupoTrabajador != null && grupoTrabajador.Configuracion != null && grupoTrabajador.LeerConfiguracion().PuedeAtenderAlarmas)
                {
                    lista.Add(grupo);
                }
            }
            return lista;
        }

        /// <summary>
        /// With no group able to handle alarms, every worker becomes a recipient. Otherwise there
        /// is one group actor per eligible group id.
        /// </summary>
        private static List<SAActorAviso> DestinosAlarmas(BDDataContext dc)
        {
            List<int> listaGruposAlarmas = DarListaGruposAlarmas(dc);
            if (listaGruposAlarmas.Count == 0)
            {
                return new List<SAActorAviso>()
                {
                    new SAActorAviso_TodosTrabajadores(),
                };
            }
            List<SAActorAviso> listaActores = new List<SAActorAviso>();
            foreach (int idGrupo in listaGruposAlarmas)
            {
                SAActorAviso_GrupoTrabajador grupo = new SAActorAviso_GrupoTrabajador();
                grupo.ID = idGrupo;
                listaActores.Add(grupo);
            }
            return listaActores;
        }

        /// <summary>
        /// True only when the zone exists and its type id is 32. An unknown id gives false instead
        /// of throwing.
        /// </summary>
        private static bool EsZonaErrantes(BDDataContext dc, int idZona)
        {
            PLA_Zona zona = dc.PLA_Zonas.FirstOrDefault(x => x.ID == idZona);
            if (zona == null)
                return false;

            if (zona.IDTipoZona == 32)
                return true;

            return false;
        }

        /// <summary>
        /// Acorta el nombre aplicando las abreviaturas configuradas
        /// </summary>
        static string AcortarNombre(string texto)
        {
            // The abbreviation resource is a ';' separated list of "from=to" pairs, applied in
            // order, e.g. "A=B;C=D" replaces A with B and then C with D.
            try
            {
                foreach (string palabra in Resources.Servicio_IntegracionRoamAlert_Abreviaturas.Split(';'))
                {
                    string[] cambio = palabra.Split('=');
                    // Each replacement works on the result of the previous one. A pair without '='
                    // or with an empty left side throws, and the catch returns the text with only
                    // the earlier replacements applied.
                    texto = texto.Replace(cambio[0], cambio[1]);
                }
                return texto;
            }
            catch (Exception)
            {
                return texto;
            }

        }


        #endregion
    }
}
