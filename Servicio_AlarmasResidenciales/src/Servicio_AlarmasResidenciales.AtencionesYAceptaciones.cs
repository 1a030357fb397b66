/*
 * Links attentions and acceptances reported from rooms to the pending alarms in
 * _AlarmasPendientes. Matched acceptances and task codifications become SAEvento_RealizarAccion
 * events, which are applied locally and then sent to the server. Candidate alarms are found by
 * expanding a room into itself plus its child zones. They are then filtered by pending action
 * type, the Procesando flag, destinations and a time window against FechaEfectiva, and the newest
 * comes first. Attentions are queued in _AtencionesPendientes after duplicate checks and persisted
 * with SerializarPendientes. EncolarAtencion and EjecutarAceptar lock _AlarmasPendientes while
 * they read or change the pending lists.
 */
using BD;
using PAComun;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases;
using PAComun.SistemaAvisos;
using Servicio_AlarmasResidenciales.Clases;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using AlarmaPendiente = Servicio_AlarmasResidenciales.Clases.AlarmaPendiente;

namespace Servicio_AlarmasResidenciales
{
    public partial class Servicio_AlarmasResidenciales : PGNucleo.PGServicio
    {
        /// <summary>
        /// Records the accepted pending action as done. Action fields come from the
        /// SAAccion_Pendiente, while medium and date come from the acceptance. A null IDPersona
        /// makes the system the performer; otherwise a worker actor with that ID performs it.
        /// </summary>
        private void EjecutarAccionAceptar(PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Aceptacion aceptacion, SAAccion_Pendiente accion)
        {
            var accion_realizar = new SAEvento_RealizarAccion();
            accion_realizar.AccionRealizada = new SAAccion_Realizada();
            accion_realizar.AccionRealizada.IDAccionPendiente = accion.IDAccionPendiente;
            accion_realizar.AccionRealizada.DisparoAviso = accion.DisparoAviso;
            accion_realizar.AccionRealizada.IDTipoAccion = accion.IDTipoAccion;
            accion_realizar.AccionRealizada.IDRecursoMedio = aceptacion.IDRecursoMedio;
            accion_realizar.AccionRealizada.Fecha = aceptacion.FechaAceptacion;
            if (aceptacion.IDPersona == null)
                accion_realizar.AccionRealizada.Realizador = new SAActorAviso_Sistema();
            else
            {
                var actor = new SAActorAviso_Trabajador();
                actor.ID = aceptacion.IDPersona.Value;
                accion_realizar.AccionRealizada.Realizador = actor;
            }
            // The event is applied locally first and then forwarded to the server as the same
            // object.
            EjecutarEvento_RealizarAccion(accion_realizar, false);
            EnviarEventoAServidor(this, accion_realizar);
        }

        /// <summary>
        /// Closes a pending action from a codification in the same way as EjecutarAccionAceptar. It
        /// also stores the codification's IDAccion as the reason and tries to attach the client in
        /// the coded bed as the event's reference.
        /// </summary>
        private void EjecutarAccionFinTarea(BDDataContext dc, PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Codificacion codificacion, SAAccion_Pendiente accion)
        {
            var accion_realizar = new SAEvento_RealizarAccion();
            accion_realizar.AccionRealizada = new SAAccion_Realizada();
            accion_realizar.AccionRealizada.IDAccionPendiente = accion.IDAccionPendiente;
            accion_realizar.AccionRealizada.DisparoAviso = accion.DisparoAviso;
            accion_realizar.AccionRealizada.IDTipoAccion = accion.IDTipoAccion;
            accion_realizar.AccionRealizada.IDRecursoMedio = codificacion.IDRecursoMedio;
            accion_realizar.AccionRealizada.IDMotivoAccion = codificacion.IDAccion;
            accion_realizar.AccionRealizada.Fecha = codificacion.FechaCodificacion;
            if (codificacion.IDPersona == null)
                accion_realizar.AccionRealizada.Realizador = new SAActorAviso_Sistema();
            else
            {
                var actor = new SAActorAviso_Trabajador();
                actor.ID = codificacion.IDPersona.Value;
                accion_realizar.AccionRealizada.Realizador = actor;
            }
            // The room and its child zones are searched for the bed whose Posicion equals
            // codificacion.Cama; the first zone with a plaza and matching position ends the search.
            var idzonas = dc.PLA_LeerZonasHijas(codificacion.IDHabitacion).Select(x => x.IDZona).ToList();
            // The room itself is appended after its children, so a child zone with the matching
            // position is found before the room.
            idzonas.Add(codificacion.IDHabitacion);
            foreach (var idzona in idzonas)
            {
                var zona = dc.PLA_Zonas.FirstOrDefault(x => x.ID == idzona);
                // Zones without a plaza are skipped even if their position matches.
                if (zona == null || zona.PLA_Plaza == null)
                    continue;

                if (zona.Posicion == codificacion.Cama)
                {
                    var clientes = dc.PLA_LeerClientesEnZona(zona.ID);
                    // With zero or several clients in the bed, the search stops and the event
                    // carries no client reference.
                    if (clientes.Count() != 1)
                        break;
                    accion_realizar.AccionRealizada.Referencia = new SAActorAviso_Cliente();
                    accion_realizar.AccionRealizada.Referencia.ID = clientes.First().IDCliente.Value;
                    break;
                }
            }
            EjecutarEvento_RealizarAccion(accion_realizar, false);
            EnviarEventoAServidor(this, accion_realizar);
        }


        /// <summary>
        /// Registers a task notice with the nearest telephony terminal, climbing from the notice's
        /// zone through IDPadre until a zone holds a TerminalTelefonia resource. The first notice
        /// for a terminal creates a HabitacionConTareas entry and sends that terminal a
        /// TareaPendiente notification. Later notices for the same terminal are only appended to
        /// AvisosTareas, so each terminal is notified once per entry.
        /// </summary>
        private void ActivarLuzTarea(SAAviso aviso)
        {
            using (var dc = new BDDataContext())
            {
                var idZona = aviso.IDZona;
                // Without a notice ID there is nothing to store, and without a zone there is no
                // starting point for the climb.
                if (aviso.IDAviso == null || idZona == null)
                    return;

                while (true)
                {
                    var zona = dc.PLA_Zonas.FirstOrDefault(x => x.ID == idZona);
                    if (zona == null)
                        break;

                    var terminal = dc.REC_Recursos.FirstOrDefault(x => x.IDZona == idZona && x.IDTipoRecurso == (int)REC_TipoRecurso.Enum.TerminalTelefonia);
                    if (terminal != null)
                    {
                        var habitacion = _HabitacionesTareas.FirstOrDefault(x => x.IDRecursoTerminal == terminal.ID);
                        if (habitacion != null)
                        {
                            habitacion.AvisosTareas.Add(aviso.IDAviso.Value);
                            return;
                        }

                        habitacion = new HabitacionConTareas();
                        habitacion.FechaActivacion = DateTime.Now;
                        habitacion.AvisosTareas = new List<int>();
                        habitacion.IDRecursoTerminal = terminal.ID;
                        habitacion.AvisosTareas.Add(aviso.IDAviso.Value);
                        var notificar = new PAComun.ServicioTelefonia.NotificarAccionAlarmaTerminal();
                        notificar.IDTerminal = terminal.ID;
                        notificar.Accion = PAComun.ServicioTelefonia.NotificarAccionAlarmaTerminal.TipoAccion.TareaPendiente;
                        EnviarEventoAServidor(this, notificar);
                        _HabitacionesTareas.Add(habitacion);

                        return;
                    }

                    idZona = zona.IDPadre;
                    // The climb ends without registering anything when a zone is missing or the
                    // root is passed without finding a terminal.
                    if (idZona == null)
                        break;
                }
            }
        }

        /// <summary>
        /// Queues an attention for later processing unless it repeats something already known, then
        /// persists the queue.
        /// </summary>
        internal void EncolarAtencion(PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion atencion)
        {
            lock (_AlarmasPendientes)
            {
                // Looks for an alarm in exactly this room (child zones are not checked) whose
                // Atender action is being processed or which waits for Codificar, within 10
                // seconds of the attention. Such an alarm counts as the same event. A null
                // IDTerminal matches any origin.
                var alarma = _AlarmasPendientes.FirstOrDefault(x => ((x.Aviso.IDZona == atencion.IDHabitacion) && ((atencion.IDTerminal == null) || (x.Aviso.Origen.ID == atencion.IDTerminal.Value)) && (x.AccionPendiente != null && ((x.AccionPendiente.IDTipoAccion == (int)REC_TipoEvento.Enum.Atender && x.Procesando) || x.AccionPendiente.IDTipoAccion == (int)REC_TipoEvento.Enum.Codificar) && Math.Abs((x.AccionPendiente.Fecha - atencion.FechaAtencion).TotalSeconds) < 10)));
                // A queued attention is a duplicate when room and person match, terminal and
                // notice match where the new attention gives them, and the difference is under 10
                // seconds. The difference is not absolute. Queued at t, a new one at t+7 s gives 7
                // and is dropped, at t+12 s gives 12 and is kept, and at t−30 s gives −30 and is
                // dropped.
                var atencionDuplicada = _AtencionesPendientes.FirstOrDefault(x => (x.IDHabitacion == atencion.IDHabitacion && (x.IDPersona == atencion.IDPersona) && ((atencion.IDTerminal == null) || (x.IDTerminal == atencion.IDTerminal)) && ((atencion.FechaAtencion - x.FechaAtencion).TotalSeconds < 10) && ((atencion.IDAviso != null && x.IDAviso == atencion.IDAviso) || atencion.IDAviso == null)));
                if (alarma != null || atencionDuplicada != null)
                    return;
                _AtencionesPendientes.Add(atencion);
                // Persisted inside the lock right after the add, so the stored copy includes the
                // new attention.
                SerializarPendientes();
            }
        }

        /// <summary>
        /// Forwards to the overload with the diferida flag set to false.
        /// </summary>
        internal bool EjecutarAtencion(PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion atencion, BDDataContext dc, int? idPresencia, ref int? IDAvisoAtendido)
        {
            return EjecutarAtencion(atencion, dc, false, idPresencia, ref IDAvisoAtendido);
        }

        /// <summary>
        /// Finds the pending alarm an attention refers to, searching the room and its child zones
        /// and keeping only alarms whose destinations accept it (EsDestino). In one case the return
        /// value and the out parameter differ: an alarm with no pending action yet comes back only
        /// through alarma, and the method returns null. In the other branches both hold the same
        /// match, or null.
        /// </summary>
        private AlarmaPendiente BuscarRelacion(PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion atencion, BDDataContext dc, bool diferida, out AlarmaPendiente alarma)
        {
            var zonashijas = dc.PLA_LeerZonasHijas(atencion.IDHabitacion).Select(x => x.IDZona).ToList();
            zonashijas.Add(atencion.IDHabitacion);
            var gruposalarmas = DarListaGruposAlarmas(dc);
            // Alarms with no pending action are tried first. The effective date must be at most
            // one minute before the attention, and alarms dated after it also qualify. Alarm at t
            // and attention at t+50 s gives 0.83 minutes and matches; attention at t+90 s gives
            // 1.5 and does not.
            var alarmaRepesca = _AlarmasPendientes.Where(x => zonashijas.Contains(x.Aviso.IDZona) && x.AccionPendiente == null
                && ((atencion.FechaAtencion - FechaEfectiva(x)).TotalMinutes <= 1) && EsDestino(x.Aviso.Destinos, atencion, gruposalarmas))
                .OrderByDescending(x => FechaEfectiva(x)).FirstOrDefault();
            if (alarmaRepesca != null)
            {
                // The attention is flagged EncolarSiNoPendientes when this early match is used.
                atencion.EncolarSiNoPendientes = true;
                alarma = alarmaRepesca;
                return null;
            }
            else if (atencion.SinRango)
            {
                // SinRango drops the time window: any Atender or Busqueda alarm that is not
                // processing and is dated at or before the attention qualifies, newest first.
                alarma = _AlarmasPendientes.Where(x => zonashijas.Contains(x.Aviso.IDZona) && atencion.FechaAtencion >= FechaEfectiva(x) && x.AccionPendiente != null &&
                    (x.AccionPendiente.IDTipoAccion == (int)REC_TipoEvento.Enum.Atender || x.AccionPendiente.IDTipoAccion == (int)REC_TipoEvento.Enum.Busqueda) && !x.Procesando
                    && EsDestino(x.Aviso.Destinos, atencion, gruposalarmas)).OrderByDescending(x => FechaEfectiva(x)).FirstOrDefault();
                return alarma;
            }
            else
            {
                // Otherwise the window is symmetric around the attention, and a setting of 0
                // removes it. With MinutosAsociacionAtencion = 5, an alarm 3 minutes after the
                // attention gives |−3| < 5 and matches, and one 6 minutes before does not.
                alarma = _AlarmasPendientes.Where(x => zonashijas.Contains(x.Aviso.IDZona) && (MiConfiguracion.MinutosAsociacionAtencion == 0 || Math.Abs((atencion.FechaAtencion - FechaEfectiva(x)).TotalMinutes) < MiConfiguracion.MinutosAsociacionAtencion) && x.AccionPendiente != null &&
                    (x.AccionPendiente.IDTipoAccion == (int)REC_TipoEvento.Enum.Atender || x.AccionPendiente.IDTipoAccion == (int)REC_TipoEvento.Enum.Busqueda) && !x.Procesando
                    && EsDestino(x.Aviso.Destinos, atencion, gruposalarmas)).OrderByDescending(x => FechaEfectiva(x)).FirstOrDefault();
                return alarma;
            }
        }

        /// <summary>
        /// Returns every candidate alarm, newest first, instead of only the newest, using the same
        /// room, action-type, Procesando and destination filters as BuscarRelacion.
        /// </summary>
        private List<AlarmaPendiente> BuscarRelaciones(PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion atencion, BDDataContext dc)
        {
            var zonashijas = dc.PLA_LeerZonasHijas(atencion.IDHabitacion).Select(x => x.IDZona).ToList();
            zonashijas.Add(atencion.IDHabitacion);
            var gruposalarmas = DarListaGruposAlarmas(dc);
            if (atencion.SinRango)
            {
                return _AlarmasPendientes.Where(x => zonashijas.Contains(x.Aviso.IDZona) && atencion.FechaAtencion >= FechaEfectiva(x) && x.AccionPendiente != null &&
                    (x.AccionPendiente.IDTipoAccion == (int)REC_TipoEvento.Enum.Atender || x.AccionPendiente.IDTipoAccion == (int)REC_TipoEvento.Enum.Busqueda) && !x.Procesando
                    && EsDestino(x.Aviso.Destinos, atencion, gruposalarmas)).OrderByDescending(x => FechaEfectiva(x)).ToList();
            }
            // Unlike the single search, the windowed case here also requires the alarm to be dated
            // at or before the attention, so MinutosAsociacionAtencion only limits how far back it
            // looks.
            return _AlarmasPendientes.Where(x => zonashijas.Contains(x.Aviso.IDZona) && atencion.FechaAtencion >= FechaEfectiva(x) && (MiConfiguracion.MinutosAsociacionAtencion == 0 || Math.Abs((atencion.FechaAtencion - FechaEfectiva(x)).TotalMinutes) < MiConfiguracion.MinutosAsociacionAtencion) && x.AccionPendiente != null
                && (x.AccionPendiente.IDTipoAccion == (int)REC_TipoEvento.Enum.Atender || x.AccionPendiente.IDTipoAccion == (int)REC_TipoEvento.Enum.Busqueda) && !x.Procesando
                && EsDestino(x.Aviso.Destinos, atencion, gruposalarmas)).OrderByDescending(x => FechaEfectiva(x)).ToList();
        }

        /// <summary>
        /// Matches an acceptance to a pending alarm, opening its own data context; destinations are
        /// not checked here.
        /// </summary>
        private AlarmaPendiente BuscarRelacion(PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Aceptacion aceptacion)
        {
            using (var dc = new BDDataContext())
            {
                var zonashijas = dc.PLA_LeerZonasHijas(aceptacion.IDHabitacion).Select(x => x.IDZona).ToList();
                zonashijas.Add(aceptacion.IDHabitacion);
                // An alarm in exactly this room that still has no pending action makes the method
                // return null, so the acceptance is tied to no alarm. Its date must be at most a
                // minute before the acceptance, or any time after it.
                if (_AlarmasPendientes.Where(x => (x.Aviso.IDZona == aceptacion.IDHabitacion) && x.AccionPendiente == null && ((aceptacion.FechaAceptacion - FechaEfectiva(x)).TotalMinutes <= 1)).OrderByDescending(x => FechaEfectiva(x)).FirstOrDefault() != null)
                    return null;
                else if (aceptacion.SinRango)
                {
                    // SinRango accepts Busqueda or Atender alarms dated at or before the
                    // acceptance.
                    return _AlarmasPendientes.Where(x => zonashijas.Contains(x.Aviso.IDZona) && aceptacion.FechaAceptacion >= FechaEfectiva(x) && x.AccionPendiente != null &&
                        (x.AccionPendiente.IDTipoAccion == (int)REC_TipoEvento.Enum.Busqueda || x.AccionPendiente.IDTipoAccion == (int)REC_TipoEvento.Enum.Atender) && !x.Procesando).OrderByDescending(x => FechaEfectiva(x)).FirstOrDefault();
                }
                // The windowed case accepts only alarms in the Busqueda step.
                return _AlarmasPendientes.Where(x => zonashijas.Contains(x.Aviso.IDZona) && (MiConfiguracion.MinutosAsociacionAtencion == 0 || Math.Abs((aceptacion.FechaAceptacion - FechaEfectiva(x)).TotalMinutes) < MiConfiguracion.MinutosAsociacionAtencion) && x.AccionPendiente != null
                    && x.AccionPendiente.IDTipoAccion == (int)REC_TipoEvento.Enum.Busqueda && !x.Procesando).OrderByDescending(x => FechaEfectiva(x)).FirstOrDefault();
            }
        }

        /// <summary>
        /// Applies an acceptance and reports whether it was taken. The alarm is chosen by
        /// GuidAlarma first, then by IDAviso, and by BuscarRelacion only when both are missing. An
        /// explicit identifier also sets EncolarSiNoPendientes.
        /// </summary>
        public bool EjecutarAceptar(PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Aceptacion aceptacion, ref int? IDAvisoAceptado)
        {
            lock (_AlarmasPendientes)
            {
                AlarmaPendiente alarma;
                if (aceptacion.GuidAlarma != null)
                {
                    aceptacion.EncolarSiNoPendientes = true;
                    alarma = _AlarmasPendientes.FirstOrDefault(x => x.Aviso.GuidAviso == aceptacion.GuidAlarma);
                }
                else if (aceptacion.IDAviso == null)
                {
                    alarma = BuscarRelacion(aceptacion);
                }
                else
                {
                    aceptacion.EncolarSiNoPendientes = true;
                    alarma = _AlarmasPendientes.FirstOrDefault(x => x.Aviso.IDAviso == aceptacion.IDAviso);
                }
                if (alarma != null)
                {
                    // Any matched alarm is marked Escuchada, even when no action is executed.
                    alarma.Escuchada = true;
                    if (alarma.AccionPendiente != null && alarma.AccionPendiente.IDTipoAccion == (int)REC_TipoEvento.Enum.Busqueda)
                    {
                        IDAvisoAceptado = alarma.Aviso.IDAviso;
                        // Procesando is set before the action runs, so the searches that require
                        // !Procesando skip this alarm from then on.
                        alarma.Procesando = true;
                        EjecutarAccionAceptar(aceptacion, alarma.AccionPendiente);
                        return true;
                    }
                    else if (aceptacion.IDAviso != null)
                        return true;
                }
            }
            // Reached when no alarm matched, or when a searched alarm was not in the Busqueda
            // step. A found alarm named by IDAviso returns true above even when no action runs.
            return false;
        }
    }
}
