/*
 * Handles alarm creation inside the residential alarm service. EjecutarEvento_CrearAlarma takes a
 * CrearAlarma event and handles it in order. It rejects avisos without an origin and drops or
 * re-fires near-duplicates of alarms already pending. It then fills in resource type,
 * destinations, priority, blocked actions and patient reference, and registers an AlarmaPendiente
 * in the shared _AlarmasPendientes list under a lock on that list. Finally it creates the aviso
 * locally and forwards it to the server. EjecutarAccionCodificacion and
 * AtenderAlarmasBelrimexEnMismaZona turn codings and intercom calls into realized-action events
 * run through EjecutarEvento_RealizarAccion.
 */
using System;
using System.Timers;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Linq;

using PGNucleo;
using BD;
using PAComun;
using PAComun.ENUM;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.ConfiguracionServicio;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases;
using PAComun.SistemaAvisos;
using PAComun.ServicioAlarmas;

namespace Servicio_AlarmasResidenciales
{
    #region Clase Servicio
    public partial class Servicio_AlarmasResidenciales :  PGServicio
	{
        /// <summary>
        /// Builds a SAEvento_RealizarAccion from a coding of a pending action, runs it locally
        /// through EjecutarEvento_RealizarAccion and then sends the same event to the server, in
        /// that order. The realizer is the coding person, or the system when there is none, and the
        /// reference is a patient when one can be found.
        /// </summary>
        private void EjecutarAccionCodificacion(Codificacion codificacion, SAAccion_Pendiente accion)
        {
            SAEvento_RealizarAccion ev = new SAEvento_RealizarAccion();
            ev.AccionRealizada = new SAAccion_Realizada();
            ev.AccionRealizada.IDAccionPendiente = accion.IDAccionPendiente;
            ev.AccionRealizada.DisparoAviso = accion.DisparoAviso;
            ev.AccionRealizada.IDTipoAccion = accion.IDTipoAccion;
            ev.AccionRealizada.Fecha = codificacion.FechaCodificacion;
            // An IDPersona of -1 counts as "no person" and is written back as null on the caller's
            // codificacion object, so the caller also sees null afterwards.
            if (codificacion.IDPersona == -1)
                codificacion.IDPersona = null;
            if (codificacion.IDPersona != null)
                ev.AccionRealizada.Realizador = new SAActorAviso_Trabajador() { ID = codificacion.IDPersona.Value };
            else
                ev.AccionRealizada.Realizador = new SAActorAviso_Sistema();
            ev.AccionRealizada.IDRecursoMedio = codificacion.IDRecursoMedio;

            ev.AccionRealizada.IDMotivoAccion = codificacion.IDAccion;
            ev.AccionRealizada.Observaciones = codificacion.Observaciones;
            // An explicit reference person wins; only without one is a patient looked up from the
            // room and bed.
            if (codificacion.IDPersonaReferencia != null)
            {
                ev.AccionRealizada.Referencia = new SAActorAviso_Cliente();
                ev.AccionRealizada.Referencia.ID = codificacion.IDPersonaReferencia.Value;
            }
            else
            {
                using (BD.BDDataContext dc = new BD.BDDataContext())
                {

                    // Child zones come first and the room itself is appended last, so a matching
                    // child zone is always checked before the room.
                    var zonas = dc.PLA_LeerZonasHijas(codificacion.IDHabitacion).Select(x => x.IDZona).ToList();
                    zonas.Add(codificacion.IDHabitacion);
                    foreach (int idzona in zonas)
                    {
                        var oZona = dc.PLA_Zonas.FirstOrDefault(x => x.ID == idzona);
                        // Only a zone that has a plaza and whose Posicion equals the coded Cama is
                        // considered. The first such zone ends the search either way. If it holds
                        // exactly one client, that client becomes the reference. With zero or two
                        // clients, no reference is set and later zones are not tried.
                        if (oZona != null && oZona.PLA_Plaza != null && oZona.Posicion == codificacion.Cama)
                        {
                            var clientes = dc.PLA_LeerClientesEnZona(oZona.ID);
                            if (clientes.Count() != 1)
                                break;
                            ev.AccionRealizada.Referencia = new SAActorAviso_Cliente();
                            ev.AccionRealizada.Referencia.ID = clientes.First().IDCliente.Value;
                            break;
                        }
                    }
                }
            }
            EjecutarEvento_RealizarAccion(ev, false);
            this.EnviarEventoAServidor(this, ev);
        }

        /// <summary>
        /// Copies the display texts, zones, origin names, aviso and alarm GUID of a pending alarm
        /// into an AlarmaCreada reply. Texto is taken from the aviso's own Texto, not from the
        /// pending alarm's Texto field.
        /// </summary>
        private AlarmaCreada CrearEventoAlarmaCreada(Clases.AlarmaPendiente alarmaPendiente, bool resultado, Guid referencia)
        {
            AlarmaCreada ev = new AlarmaCreada();
            ev.Referencia = referencia;
            ev.Resultado = resultado;
            ev.IDAviso = alarmaPendiente.Aviso.IDAviso;
            ev.TextoCorto = alarmaPendiente.TextoCorto;
            ev.TextoMedio = alarmaPendiente.TextoMedio;
            ev.Texto = alarmaPendiente.Aviso.Texto;
            ev.Zona = alarmaPendiente.Zona;
            ev.ZonaMedio = alarmaPendiente.ZonaMedio;
            ev.ZonaCorto = alarmaPendiente.ZonaCorto;
            ev.NombreOrigen = alarmaPendiente.NombreOrigen;
            ev.NombreOrigenMedio = alarmaPendiente.NombreOrigenMedio;
            ev.NombreOrigenCorto = alarmaPendiente.NombreOrigenCorto;
            ev.Aviso = alarmaPendiente.Aviso;
            ev.NombreOrigen = alarmaPendiente.NombreOrigen;
            ev.GuidAlarma = alarmaPendiente.GuidAlarma;
            return ev;
        }

        /// <summary>
        /// Walks every profile ID and looks up the worker group with the same ID. It keeps groups
        /// that have a configuration allowing them to attend alarms or doctor alarms. A group with
        /// both flags set is added twice, once per flag.
        /// </summary>
        static List<int> DarListaGruposAlarmas(BDDataContext dc)
        {
            List<int> ret = new List<int>();
            foreach (int grupo in (from x in dc.PGT_Perfils select x.ID))
            {
                var oGrupo = dc.SAT_GrupoTrabajadors.FirstOrDefault(x => x.IDGrupoTrabajador == grupo);
                if (oGrupo != null && oGrupo.Configuracion != null)
                {
                    var config = oGrupo.LeerConfiguracion();
                    if (config.PuedeAtenderAlarmas)
                        ret.Add(grupo);
                    if (config.PuedeAtenderAlarmasMedico)
                        ret.Add(grupo);
                }
            }
            return ret;
        }

        /// <summary>
        /// Resolves who receives a new alarm. It reads the alarm-action rules for the origin, zone
        /// and alarm type in Orden order and collects the positions of every immediate (Retraso 0)
        /// send-to-client-PC action. Any positions found are returned as resource actors,
        /// duplicates included. Otherwise the result falls back to worker groups, and to all
        /// workers when no group qualifies.
        /// </summary>
        static List<SAActorAviso> DestinosAlarmas(SAAviso aviso, BDDataContext dc, CrearAlarma eventoAlarma)
        {
            var avisos = from x in dc.SAT_ReglaAccionesDeAlama(aviso.Origen.ID, aviso.IDZona, eventoAlarma.TipoAlarma)
                         orderby x.Orden
                         select x;
            List<int> grupos;
            List<SAActorAviso> ret = new List<SAActorAviso>();
            foreach (var regla in avisos)
            {
                if (regla.Configuracion != null)
                {
                    // Each rule's configuration is deserialized from its string form; rules
                    // without a configuration contribute nothing.
                    ConfiguracionAccionesAlarma config = (ConfiguracionAccionesAlarma)ConfiguracionAccionesAlarma.Deserializar(regla.Configuracion.ToString());
                    foreach (AccionAlarma accAlarma in
                        from x in config.AccionesAlarma
                        where x.Retraso == 0 && x is AccionAlarma_EnviarAPCCliente
                        select x)
                    {
                        foreach (int recu in (accAlarma as AccionAlarma_EnviarAPCCliente).Puestos)
                        {
                            ret.Add(new SAActorAviso_Recurso() { ID = recu });
                        }
                    }
                }
            }
            if (ret.Count > 0)
                return ret;
            grupos = Servicio_AlarmasResidenciales.DarListaGruposAlarmas(dc);
            // Example: no rule positions and no qualifying groups gives a single
            // SAActorAviso_TodosTrabajadores; two qualifying groups give two group actors.
            if (grupos.Count == 0)
                return new List<SAActorAviso>() { new SAActorAviso_TodosTrabajadores() };
            else
            {
                List<SAActorAviso> os = new List<SAActorAviso>();
                foreach (int grupo in grupos)
                {
                    os.Add(new SAActorAviso_GrupoTrabajador() { ID = grupo });
                }
                return os;
            }
        }

        /// <summary>
        /// Entry point for a CrearAlarma event. Every exception is caught and logged here, so the
        /// caller never sees a failure; apart from the missing-origin case no reply is sent from
        /// this method.
        /// </summary>
        internal void EjecutarEvento_CrearAlarma(CrearAlarma eventoAlarma)
        {
            try
            {
                // Without an origin the matching below cannot run, so a failed AlarmaCreada is
                // sent back carrying the event's GUID and GuidAlarma for correlation.
                if (eventoAlarma.Aviso.Origen == null)
                {
                    PGLog.LogInfoDebug("CrearAlarma: Sin Origen del aviso");
                    AlarmaCreada ev = new AlarmaCreada();
                    ev.Referencia = eventoAlarma.GUID;
                    ev.Resultado = false;
                    ev.GuidAlarma = eventoAlarma.GuidAlarma;
                    this.EnviarEventoAServidor(this, ev);
                    PGLog.LogInfoDebug("CrearAlarma: Sin Origen del aviso. Fin");
                    return;
                }
                #region No añadir alarmas que ya se han disparado.
                // With Solo1Disparo, the event is dropped silently if a pending alarm matches. A
                // match has the same origin ID and actor type, text and zone, and no pending
                // action or one of Desasociar_Aviso/Atender_Aviso. Its last firing must also be
                // less than MinutosAsociacionRedisparo minutes before this aviso's creation.
                // Example: with 5 minutes and a last firing at 10:00, an aviso created at 10:03 is
                // dropped (3 < 5), one at 10:06 is created.
                if (eventoAlarma.Solo1Disparo == true)
                {
                    PGLog.LogInfoDebug("CrearAlarma: Solo1Disparo = true");
                    var oAlarmasPendientes = _AlarmasPendientes;
                    lock (oAlarmasPendientes)
                    {
                        
                        var oAlarma = this._AlarmasPendientes
                                                        .Where(x => x.Aviso.Origen.ID == eventoAlarma.Aviso.Origen.ID && x.Aviso.Origen.IDTipoActor == eventoAlarma.Aviso.Origen.IDTipoActor &&
                                                                    x.Aviso.Texto == eventoAlarma.Aviso.Texto && x.Aviso.IDZona == eventoAlarma.Aviso.IDZona && 
                                                                    (eventoAlarma.Aviso.FechaCreacion - x.UltimoDisparo).TotalMinutes < this.MiConfiguracion.MinutosAsociacionRedisparo &&
                                                                    (x.AccionPendiente == null || x.AccionPendiente.IDTipoAccion == (int)PAComun.ENUM.TipoAccionPendiente.Desasociar_Aviso || x.AccionPendiente.IDTipoAccion == (int)PAComun.ENUM.TipoAccionPendiente.Atender_Aviso))
                                                        .OrderByDescending(x => x.UltimoDisparo).FirstOrDefault();
                        if (oAlarma != null)
                        {
                            PGLog.LogInfoDebug("CrearAlarma: Solo1Disparo = true. No hay alarmas pendientes");
                            return;
                        }

                    }
                    PGLog.LogInfoDebug("CrearAlarma: Solo1Disparo = true. Hay alarmas pendientes. Fin");
                }
                #endregion
                using (BD.BDDataContext dc = new BD.BDDataContext())
                {
                    // A re-fire first looks for an exact match by GuidAlarma, or by IDAviso when
                    // no GUID is given, and re-fires it. It then tries the same similarity rule as
                    // above but only accepts a match that already has an IDAviso. If neither is
                    // found, a brand-new alarm is created below.
                    if (eventoAlarma.EsRedisparo == true)
                    {
                        PGLog.LogInfoDebug("CrearAlarma: EsRedisparo");
                        var oAlarmasPendientesRedisparo = _AlarmasPendientes;
                        lock (oAlarmasPendientesRedisparo)
                        {
                            
                            Clases.AlarmaPendiente oAlarma = null;
                            if (!string.IsNullOrEmpty(eventoAlarma.GuidAlarma))
                                oAlarma = this._AlarmasPendientes.FirstOrDefault(x => x.GuidAlarma == eventoAlarma.GuidAlarma);
                            else if (eventoAlarma.Aviso.IDAviso != null)
                                oAlarma = this._AlarmasPendientes.FirstOrDefault(x => x.Aviso.IDAviso == eventoAlarma.Aviso.IDAviso);
                            if (oAlarma != null)
                            {
                                RedispararAlarma(dc, oAlarma, eventoAlarma);
                                return;
                            }
                            oAlarma = this._AlarmasPendientes
                                                .Where(x => x.Aviso.Origen.ID == eventoAlarma.Aviso.Origen.ID && x.Aviso.Origen.IDTipoActor == eventoAlarma.Aviso.Origen.IDTipoActor &&
                                                            x.Aviso.Texto == eventoAlarma.Aviso.Texto && x.Aviso.IDZona == eventoAlarma.Aviso.IDZona && 
                                                            (eventoAlarma.Aviso.FechaCreacion - x.UltimoDisparo).TotalMinutes < this.MiConfiguracion.MinutosAsociacionRedisparo &&
                                                            (x.AccionPendiente == null || x.AccionPendiente.IDTipoAccion == (int)PAComun.ENUM.TipoAccionPendiente.Desasociar_Aviso || x.AccionPendiente.IDTipoAccion == (int)PAComun.ENUM.TipoAccionPendiente.Atender_Aviso))
                                                .OrderByDescending(x => x.UltimoDisparo).FirstOrDefault();
                            if (oAlarma != null && oAlarma.Aviso.IDAviso != null)
                            {
                                RedispararAlarma(dc, oAlarma, eventoAlarma);
                                return;
                            }
                        }
                    }
                    if (eventoAlarma.Aviso.IdTipoRecursoOrigen != null)
                    {
                        // A given IdTipoRecursoOrigen is looked up as an image ID in
                        // REC_TipoRecursos and replaced by that type's ID; if no type matches, the
                        // incoming value is kept.
                        eventoAlarma.Aviso.IdTipoRecursoOrigen = dc.REC_TipoRecursos.FirstOrDefault(x => x.IDImagen == eventoAlarma.Aviso.IdTipoRecursoOrigen.Value)?.ID ?? eventoAlarma.Aviso.IdTipoRecursoOrigen;
                    }
                    else if(eventoAlarma.Aviso.Origen is SAActorAviso_Recurso && eventoAlarma.Aviso.Origen != null)
                        eventoAlarma.Aviso.IdTipoRecursoOrigen = dc.REC_Recursos.FirstOrDefault(x => x.ID == eventoAlarma.Aviso.Origen.ID)?.IDTipoRecurso;
                    // Before the intercom alarm is created, pending alarms in the same zone that
                    // await attend or unlink are attended by the system.
                    if (eventoAlarma.Aviso.IdTipoRecursoOrigen == -95)
                    {
                        // Intercomunicador vecinos
                        AtenderAlarmasBelrimexEnMismaZona(eventoAlarma.Aviso);
                    }
                    SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_2, "CrearAlarma: Creando evento SAEvento_CrearNuevoAviso");
                    SAEvento_CrearNuevoAviso evento = new SAEvento_CrearNuevoAviso();
                    // evento.Aviso is the same object as eventoAlarma.Aviso, so destinations,
                    // priority and blocked actions set below also land on the aviso stored in the
                    // pending alarm.
                    evento.Aviso = eventoAlarma.Aviso;
                    SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_2, "CrearAlarma: Buscando destinos");
                    evento.Aviso.Destinos = Servicio_AlarmasResidenciales.DestinosAlarmas(evento.Aviso, dc, eventoAlarma);
                    SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_2, "CrearAlarma: Buscando tipo de alarma");
                    var type = dc.SBA_TipoAlarmas.FirstOrDefault(x => x.ID == eventoAlarma.TipoAlarma);
                    // An unknown alarm type gives priority 0.
                    evento.Aviso.Prioridad = (type != null ? type.Prioridad : 0);
                    evento.Aviso.GuidAviso = eventoAlarma.GuidAlarma;
                    if (evento.Aviso.Origen.IDTipoActor == (int)SATipoActor.Recurso)
                    {
                        SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_2, "CrearAlarma: El actor es un recurso");
                        // Only resource origins get life-cycle rules, and only the first returned
                        // rule is used. Atender or Codificar set to false or null puts that action
                        // into AccionesNoPermitidas; with no rule, DatosXML is left as it came.
                        var infoCicloVidaAlarma = dc.SAT_ReglaCicloVidaDeAlarma(evento.Aviso.Origen.ID, evento.Aviso.IDZona, eventoAlarma.TipoAlarma).FirstOrDefault();
                        if (infoCicloVidaAlarma != null)
                        {
                            evento.Aviso.DatosXML = new SADatosAvisoXML();
                            evento.Aviso.DatosXML.AccionesNoPermitidas = new List<int>();
                            if (infoCicloVidaAlarma.Atender != true)
                                evento.Aviso.DatosXML.AccionesNoPermitidas.Add((int)TipoAccionPendiente.Atender_Aviso);
                            if (infoCicloVidaAlarma.Codificar != true)
                                evento.Aviso.DatosXML.AccionesNoPermitidas.Add((int)TipoAccionPendiente.Codificar_Aviso);
                        }
                    }
                    SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_2, "CrearAlarma: El actor es un recurso. Fin");
                    var oAlarmasPendientes = _AlarmasPendientes;
                    // The pending alarm is built and added while holding the list's lock, so the
                    // duplicate checks above and other users of the list see it complete. The
                    // patient lookup also runs inside the lock and queries the database there.
                    lock (oAlarmasPendientes)
                    {
                        
                        SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_2, "CrearAlarma: Creando AlarmaPendiente");
                        Clases.AlarmaPendiente alarmaPendiente = new Clases.AlarmaPendiente();
                        ActualizarReferenciaSiSoloUnPacienteEnHabitacion(eventoAlarma.Aviso, dc);
                        alarmaPendiente.Aviso = eventoAlarma.Aviso;
                        alarmaPendiente.EjecutarAcciones = eventoAlarma.EjecutarAcciones;
                        alarmaPendiente.SinAudio = eventoAlarma.SinAudio;
                        alarmaPendiente.LineaOrigen = eventoAlarma.LineaOrigen;
                        alarmaPendiente.ReferenciaAlarma = eventoAlarma.GUID;
                        // UltimoDisparo uses local time and is later compared with aviso creation
                        // dates in the re-fire window checks.
                        alarmaPendiente.UltimoDisparo = DateTime.Now;
                        alarmaPendiente.TextoMedio = eventoAlarma.DescripcionAlarmaMedio;
                        alarmaPendiente.TextoCorto = eventoAlarma.DescripcionAlarmaCorto;
                        alarmaPendiente.Texto = eventoAlarma.DescripcionAlarmaLargo;
                        alarmaPendiente.NombreOrigen = eventoAlarma.NombreOrigen;
                        alarmaPendiente.NombreOrigenMedio = eventoAlarma.DescripcionOrigenMedio;
                        alarmaPendiente.NombreOrigenCorto = eventoAlarma.DescripcionOrigenCorto;
                        alarmaPendiente.Zona = eventoAlarma.NombreZonaLargo;
                        alarmaPendiente.ZonaMedio = eventoAlarma.NombreZonaMedio;
                        alarmaPendiente.ZonaCorto = eventoAlarma.NombreZonaCorto;
                        alarmaPendiente.ExtensionOrigen = eventoAlarma.ExtensionOrigen;
                        alarmaPendiente.EsDelSistemaAlarmas = true;
                        alarmaPendiente.IDTerminalOrigen = eventoAlarma.IDTerminalOrigen;
                        alarmaPendiente.IDTerminalesDestino = eventoAlarma.IDRecursosDestino;
                        // The incoming int is cast straight to the enum without a range check.
                        alarmaPendiente.TipoAlarma = (BD.SBA_TipoAlarma.EnumTipoSistema)eventoAlarma.TipoAlarma;
                        // A missing or empty GuidAlarma gets a fresh GUID; a given one is kept so
                        // later re-fires by GUID can find this alarm.
                        if (string.IsNullOrEmpty(eventoAlarma.GuidAlarma))
                            alarmaPendiente.GuidAlarma = Guid.NewGuid().ToString();
                        else
                            alarmaPendiente.GuidAlarma = eventoAlarma.GuidAlarma;
                        this._AlarmasPendientes.Add(alarmaPendiente);
                        SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_2, "CrearAlarma: Creando AlarmaPendiente. Fin");
                    }
                    SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_2, "CrearAlarma: Entrando en CrearNuevoAviso()");
                    // The alarm is already registered as pending before the aviso is created
                    // locally and then sent to the server.
                    this.CrearNuevoAviso(evento, true);
                    SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_2, "CrearAlarma: CrearNuevoAviso(). Fin");
                    SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_2, "CrearAlarma: Enviando evento SAEvento_CrearNuevoAviso al servidor");
                    this.EnviarEventoAServidor(this, evento);
                    SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_2, "CrearAlarma: Fin");
                }
            }
            catch (Exception ex)
            {
                PGLog.LogError("Error procesando evento CrearAlarma", ex);
            }
        }

        /// <summary>
        /// Sets the aviso's reference to the single patient of its room. An existing reference is
        /// kept. A missing IDHabitacion is resolved from the zone's parent room and written back
        /// onto the aviso. Example: a room with one client gets that client as reference; with zero
        /// or two clients the reference stays null.
        /// </summary>
        private void ActualizarReferenciaSiSoloUnPacienteEnHabitacion(SAAviso aviso, BDDataContext dc)
        {
            if (aviso.Referencia != null)
                return;
            if (aviso.IDHabitacion == null)
            {
                if (aviso.IDZona != null)
                {
                    var idHabitacion = dc.PLA_LeerHabitacionPadreDeZona(aviso.IDZona);
                    if (idHabitacion == null)
                        return;
                    aviso.IDHabitacion = idHabitacion.Value;
                }
            }
            if (aviso.IDHabitacion == null)
                return;
            var clientes = dc.PLA_LeerClientesEnZona(aviso.IDHabitacion);
            if (clientes.Count() == 1)
            {
                aviso.Referencia = SAActorAviso.De(SATipoActor.Cliente, clientes.First().IDCliente.Value);
            }
        }


        /// <summary>
        /// Attends, as the system, every pending alarm in the aviso's zone whose pending action is
        /// Desasociar_Aviso or Atender_Aviso. Each action is dated at the new aviso's creation.
        /// Actions run only locally through EjecutarEvento_RealizarAccion and are not sent to the
        /// server here.
        /// </summary>
        private void AtenderAlarmasBelrimexEnMismaZona(SAAviso aviso)
        {
            // The matches are copied with ToList before the loop, so EjecutarEvento_RealizarAccion
            // can change _AlarmasPendientes without breaking the enumeration.
            List<Clases.AlarmaPendiente> oAlarmas = this._AlarmasPendientes.Where(x => x.Aviso.IDZona == aviso.IDZona && x.AccionPendiente != null && (x.AccionPendiente.IDTipoAccion == (int)TipoAccionPendiente.Desasociar_Aviso || x.AccionPendiente.IDTipoAccion == (int)TipoAccionPendiente.Atender_Aviso)).ToList();
            if (oAlarmas.Count == 0)
                return;
            foreach (var oAlarma in oAlarmas)
            {
                SAEvento_RealizarAccion ev = new SAEvento_RealizarAccion();
                ev.AccionRealizada = new SAAccion_Realizada();
                ev.AccionRealizada.DisparoAviso = oAlarma.DisparoAviso;
                ev.AccionRealizada.Fecha = aviso.FechaCreacion;
                ev.AccionRealizada.IDAccionPendiente = oAlarma.AccionPendiente.IDAccionPendiente;
                // The action recorded is always Atender_Aviso, even when the pending action was
                // Desasociar_Aviso.
                ev.AccionRealizada.IDTipoAccion = (int)TipoAccionPendiente.Atender_Aviso;
                ev.AccionRealizada.Realizador = new SAActorAviso_Sistema();
                ev.AccionRealizada.IDRecursoMedio = null;
                EjecutarEvento_RealizarAccion(ev, false);
            }
        }
    }
    #endregion
}
