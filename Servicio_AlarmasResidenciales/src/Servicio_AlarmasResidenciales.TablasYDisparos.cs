/*
 * Rebuilds the service's in-memory picture of live notices from the database and creates new
 * firings of notices when their schedules call for it. ActualizarTablasDeBD reloads workers and
 * worker groups, then resets the cached lists. For each live notice it builds an AvisoVivo from
 * its live firings and their completed and pending actions, and registers an AlarmaPendiente per
 * firing for type 3 notices. GestionarDisparoAviso runs under a lock on the service instance and
 * loops while the schedule says to fire, persisting the serialized schedule and calling
 * CrearDisparoAviso, which inserts the row, adds it to the cached notice and passes it to
 * DispararAviso to create pending actions. ComprobarVidaAviso then retires notices that have no
 * further dates and no pending actions.
 */
using PGNucleo;
using PGNucleo.Clases.Eventos.PGDestino;
using PAComun;
using PAComun.Clases.Areas.SistemaAvisos.Clases.SAProgramacionAviso;
using PAComun.Clases.Areas.SistemaAvisos.Eventos;
using PAComun.SistemaAvisos;
using Servicio_AlarmasResidenciales.Clases;
using BD;
using Servicio_AlarmasResidenciales;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Data.Linq;
using System.Xml.Linq;
using PAComun.Beans;
using System.Net.Http;

#region Warnings
#pragma warning disable 0168
#pragma warning restore 1591
#endregion

namespace Servicio_AlarmasResidenciales
{
    public partial class Servicio_AlarmasResidenciales : PGServicio
    {
        #region Actualizar BD

        /// <summary>
        /// All notice queries run once up front, and the per-notice loop filters those lists in
        /// memory instead of querying for each firing. The method also writes: firings without
        /// pending actions are marked not live and submitted during the loop.
        /// </summary>
        private void ActualizarTablasDeBD(BDDataContext bd)
        {
            SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_2, "Actualizando tablas de BD");

            ActualizarTrabajadoresDeBD(bd);
            ActualizarGruposTrabajadorDeBD(bd);

            // _AvisosVivos gets a new list instead of being cleared, so any reference to the old
            // list held elsewhere keeps the old content. The other collections are cleared in
            // place.
            _AvisosVivos = new List<AvisoVivo>();
            _AlarmasPendientes.Clear();
            _TareasPendientes.Clear();
            LimpiarListaAvisos();

            var ABD = bd.SBA_Avisos.Where(a => a.Vivo == true).ToList();
            var DABD = bd.SBA_DisparoAvisos.Where(d => d.Vivo == true).ToList();
            var APBD = bd.SBA_AccionPendientes.ToList();
            // Only completed actions whose firing is still live are loaded, matching the live
            // firings loaded just above.
            var ARBD = bd.SBA_AccionRealizadas.Where(a => a.SBA_DisparoAviso.Vivo == true).ToList();

            _AvisosVivos.Capacity = ABD.Count;

            var tiempoTotal = 0;
            foreach (var bdAviso in ABD)
            {
                // The timer is taken here and taken again before the firings are read, so the
                // difference at the end of the iteration covers only the firing processing.
                tiempoTotal = Environment.TickCount;
                AvisoVivo av = AvisoVivoDeBD(bdAviso);

                #region Zona y ubicacion
                // For type 2 notices whose reference type is 1, the client's current room fills
                // IDHabitacion, and it fills IDZona only when no zone was set. When no terminal is
                // set, one is taken from that room, or else from the zone already stored on the
                // notice.
                if (bdAviso.IDTipoAviso == 2)
                {
                    PLA_Zona zona = null;
                    if (bdAviso.IDTipoReferencia == 1/*Cliente*/)
                    {
                        CLI_Cliente cliente = bd.CLI_Clientes.FirstOrDefault(x => x.IDPersona == bdAviso.IDReferencia);
                        if (cliente != null)
                        {
                            zona = cliente.HabitacionActual(bd);
                            if (zona != null)
                            {
                                av.Aviso.IDHabitacion = zona.ID;
                                if (av.Aviso.IDZona == null)
                                {
                                    av.Aviso.IDZona = zona.ID;
                                    // Setting the association on the tracked entity changes the
                                    // row, which a later SubmitChanges on the same context can
                                    // save.
                                    bdAviso.PLA_Zona = zona;
                                }
                            }
                        }
                    }

                    if (av.Aviso.IDTerminal == null)
                    {
                        if (zona != null)
                        {
                            // The null-conditional access leaves IDTerminal null when the room has
                            // no terminal.
                            av.Aviso.IDTerminal = zona.DaTerminalPorHabitacion(bd)?.ID;
                        }
                        else if (bdAviso.PLA_Zona != null)
                        {
                            // Reached when no room was found from a client, for example when the
                            // reference is not a client or the client has no current room.
                            av.Aviso.IDTerminal = bdAviso.PLA_Zona.DaTerminalPorHabitacion(bd)?.ID;
                        }
                    }
                }
                #endregion

                SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_2, "Recuperando aviso con ID " + av.Aviso.IDAviso);

                var disparos = DABD.Where(d => d.IDAviso == bdAviso.ID).ToList();
                av.Disparos.Capacity = disparos.Count;
                tiempoTotal = Environment.TickCount;

                foreach (var bdDisparoAviso in disparos)
                {
                    // Recuperar datos de los disparos
                    var ad = new DisparoAviso();

                    ad.Disparo = new SADisparoAviso();
                    ad.Disparo.Fecha = bdDisparoAviso.Fecha;
                    ad.Disparo.IDDisparoAviso = bdDisparoAviso.ID;
                    ad.Disparo.IDAviso = bdDisparoAviso.IDAviso;

                    // The firing is notified only if its date plus MAX_TIEMPO_NOTIFICACION_AVISOS
                    // hours is not before now. With a limit of 24, a firing from 25 hours ago gets
                    // false.
                    ad.Disparo.NotificarDisparo = ((ad.Disparo.Fecha.AddHours(MAX_TIEMPO_NOTIFICACION_AVISOS) >= DateTime.Now));
                    SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_2, "Recuperando Disparo con ID " + ad.Disparo.IDDisparoAviso + " asociado al aviso con ID " + av.Aviso.IDAviso);

                    // Recuperar datos de AccionesRealizadas en los disparos
                    var accionesRealizadas = ARBD
                        .Where(ar => ar.IDDisparoAviso == bdDisparoAviso.ID)
                        .OrderBy(ar => ar.Fecha)
                        .ToList();
                    // Completed actions are sorted by date ascending, so the LastOrDefault used
                    // for alarms below gets the most recent one.
                    ad.AccionesRealizadas.Capacity = accionesRealizadas.Count();
                    foreach (SBA_AccionRealizada bdAccionRealizada in accionesRealizadas)
                    {
                        SAAccion_Realizada accionRealizada = AccionRealizadaDeBD(bdAccionRealizada);
                        ad.AccionesRealizadas.Add(accionRealizada);
                    }
                    // Recuperar acciones pendientes en los disparos
                    IEnumerable<SBA_AccionPendiente> accionesPendientesDisparo = APBD
                        .Where(ap => ap.IDDisparoAviso == bdDisparoAviso.ID);
                    ad.AccionesPendientes = accionesPendientesDisparo
                        .Select(bda => AccionPendienteDeBD(bda))
                        .ToList();
                    // A firing with no pending actions is treated as finished: it is marked not
                    // live at once and left out of av.Disparos. It still goes through the log
                    // update and, for type 3, alarm creation, where AccionPendiente is then null.
                    if (ad.AccionesPendientes.Count == 0)
                    {
                        bdDisparoAviso.Vivo = false;
                        // This submit also saves any other pending change on bd, such as the zone
                        // assigned to the notice above.
                        bd.SubmitChanges();
                    }
                    else
                    {
                        av.Disparos.Add(ad);
                    }
                    ActualizarEstadoAvisoLog(av, bdDisparoAviso.ID);
                    // Manejar las alarmas asociadas.
                    if (av.Aviso.IDTipoAviso == 3)
                    {
                        // Each firing of a type 3 notice yields its own alarm. It uses the first
                        // pending action and the latest completed action, and takes GuidAlarma
                        // from the notice, so firings of one notice share the same Guid.
                        AlarmaPendiente alarma = new AlarmaPendiente();
                        alarma.Aviso = av.Aviso;
                        alarma.AccionPendiente = ad.AccionesPendientes.FirstOrDefault();
                        alarma.UltimaAccionRealizada = ad.AccionesRealizadas.LastOrDefault();
                        alarma.Procesando = false;
                        alarma.GuidAlarma = av.Aviso.GuidAviso;
                        if (av.Aviso.Origen != null && av.Aviso.Origen is SAActorAviso_Recurso)
                        {
                            // The origin terminal is recorded only when the origin is a resource
                            // actor whose resource type counts as a terminal. A null type is
                            // checked as 0.
                            if (REC_TipoRecurso.EsTerminal(av.Aviso.IdTipoRecursoOrigen ?? 0))
                            {
                                alarma.IDTerminalOrigen = av.Aviso.Origen.ID;
                            }
                        }
                        _AlarmasPendientes.Add(alarma);
                        // The alarm is already in _AlarmasPendientes when OnNuevaAlarma runs.
                        // Escuchada is set to false afterwards, overriding anything set during the
                        // call.
                        OnNuevaAlarma(bd, alarma, esInicial: true, alarma.AccionPendiente);
                        alarma.Escuchada = false;
                    }

                }
                // The notice is cached even when all of its firings were dropped for having no
                // pending actions.
                _AvisosVivos.Add(av);

                tiempoTotal = Environment.TickCount - tiempoTotal;
            }
            SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_2, "Actualizando tablas de BD. Fin");

        }

        /// <summary>
        /// Each master table is loaded in full and replaces the previous cached list.
        /// </summary>
        private void ActualizarTablasMaestrasDeBD(BDDataContext bd)
        {
            _SBA_TipoAccions = bd
                .SBA_TipoAccions
                .ToList();
            _SBA_TipoActors = bd
                .SBA_TipoActors
                .ToList();
            _SBA_TipoAsignacions = bd
                .SBA_TipoAsignacions
                .ToList();
            _SBA_TipoAvisos = bd
                .SBA_TipoAvisos
                .ToList();
        }

        private void ActualizarTrabajadoresDeBD(BDDataContext bd)
        {
            // ToList runs before Select, so GetTipoTrabajador is evaluated in memory for each
            // worker. A worker with no type gets a null type ID.
            _Trabajadores = bd
                .TRA_Trabajadors
                .ToList()
                .Select(t => new DestinoTrabajador(t.IDUsuario, t.IDPersona, t.GetTipoTrabajador()?.ID))
                .ToList();
        }

        private void ActualizarGruposTrabajadorDeBD(BDDataContext bd)
        {
            // Null supervisor flags are read as false.
            _GruposTrabajador = bd
                .TRA_GrupoTrabajadors
                .Select(g => new DestinoGrupoTrabajador(g.IDPerfil, g.ID, g.IDTipoTrabajador, g.EsSupervisorLocal ?? false, g.EsSupervisorGlobal ?? false))
                .ToList();
        }

        #endregion Actualizar BD

        #region Generacion de disparos

        /// <summary>
        /// Compruebar si hay que generar un nuevo disparo del aviso. La comprobación es diferente según el tipo y el estado del aviso.
        /// </summary>
        /// <param name="aviso">Aviso que se comprueba si hay que generarse un nuevo disparo.</param>
        /// <param name="dc">Contexto de BD para para modificar los datos.</param>
        /// <param name="notificarCambiosAlRestoDelSistema">Indica si los cambios en este disparo se notifican al resto del sistema.</param>

        private void GestionarDisparoAviso(SAAviso aviso, BDDataContext dc, bool notificarCambiosAlRestoDelSistema = true)
        {
            // Locking the instance serializes firing generation with other code that locks the
            // same object. ComprobarVidaAviso also runs inside the lock.
            lock (this)
            {
                SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_2, "Comprobando si hay que generar nuevos disparos del aviso con ID " + aviso.IDAviso);

                // The default schedule is assigned on the caller's notice object, so the caller
                // keeps it afterwards.
                if (aviso.Programacion == null)//Si la programacion del aviso es null se pone el inmediato por defecto
                    aviso.Programacion = new SAProgramacionAviso_Inmediato();

                if (aviso.Programacion.DebeDispararse())
                {

                    #region Generar Disparo

                    // The first read only decides whether to enter the loop. The date is read
                    // again on each pass because Disparar advances the schedule.
                    DateTime? sigFecha = aviso.Programacion.SiguienteFechaDisparo();
                    if (sigFecha != null)
                        do
                        {
                            #region Procesar

                            sigFecha = aviso.Programacion.SiguienteFechaDisparo();
                            if (sigFecha == null)
                            {
                                break;
                            }

                            // Disparar runs before serialization, so the stored XML reflects the
                            // schedule after this firing.
                            aviso.Programacion.Disparar();

                            #region Persistorla la programacion en la BD

                            SBA_Aviso ab = dc.SBA_Avisos.FirstOrDefault(a => a.ID == aviso.IDAviso);
                            if (ab == null)
                            {
                                // A missing notice row ends the method inside the lock, without
                                // saving and without calling ComprobarVidaAviso.
                                return;
                            }
                            ab.Programacion = XElement.Parse(PGObjetoSerializableXML.Serializar(aviso.Programacion));

                            #endregion

                            // The duplicate check uses sigFecha, but immediate schedules create
                            // the firing with the notice's creation date, and CrearDisparoAviso
                            // repeats the check with that date. When a firing already exists, only
                            // the schedule change is saved, with one retry on SqlException. A
                            // second failure propagates.
                            if (!dc.SBA_DisparoAvisos.Any(x => x.IDAviso == aviso.IDAviso && x.Fecha == sigFecha.Value))
                                CrearDisparoAviso(aviso, aviso.Programacion is SAProgramacionAviso_Inmediato ? aviso.FechaCreacion : sigFecha.Value, notificarCambiosAlRestoDelSistema, dc);
                            else
                            {
                                try
                                {
                                    dc.SubmitChanges();
                                }
                                catch (SqlException)
                                {
                                    dc.SubmitChanges();
                                }
                            }

                            #endregion
                        } while (aviso.Programacion.DebeDispararse());//Se comprueba si hay otro disparo que realizar
                    #endregion
                }

                //Se comprueba si el aviso ya es innecesario y puede ser eliminado (el aviso no es periodico y no quedan mas disparos por hacerse)
                ComprobarVidaAviso(aviso);
            }
        }

        /// <summary>
        /// Crear un disparo del aviso, ya sea porque se ha programado o se va a lanzar manualmente.
        /// </summary>
        /// <param name="aviso">Aviso del que se quiere crear el disparo.</param>
        /// <param name="notificarCambiosAlRestoDelSistema">Indica si los cambios en este disparo se notifican al resto del sistema.</param>
        private void CrearDisparoAviso(SAAviso aviso, DateTime fechaDisparo, bool notificarCambiosAlRestoDelSistema, BDDataContext dc)
        {
            SBA_DisparoAviso bda = null;
            // If a firing with this date already exists for the notice, nothing is created or
            // submitted here.
            bda = dc.SBA_DisparoAvisos.FirstOrDefault(x => (x.Fecha == fechaDisparo) && x.IDAviso == aviso.IDAviso.Value);
            if (bda != null)
                return;
            bda = new SBA_DisparoAviso();
            bda.Fecha = fechaDisparo;
            bda.Vivo = true;
            bda.IDAviso = aviso.IDAviso.Value;
            dc.SBA_DisparoAvisos.InsertOnSubmit(bda);
            try
            {
                try
                {
                    dc.SubmitChanges();
                }
                catch (SqlException)
                {
                    // A SqlException on insert shifts the date one second later and retries once,
                    // so 10:00:00 becomes 10:00:01. A failure on either attempt reaches the outer
                    // handler, which rethrows before any cached list is touched.
                    bda.Fecha = bda.Fecha.AddSeconds(1);
                    dc.SubmitChanges();
                }
            }
            // Se descarta la insercion pendiente y se propaga el error al llamador
            catch (Exception ex)
            {
                PGLog.LogInfo(String.Format("No se puede crear un nuevo disparo con info: IDAviso={0}, Texto={1}, Fecha={2}", aviso.IDAviso.Value, aviso.Texto, fechaDisparo));
                PGLog.LogError($"Error creando un nuevo aviso", ex);
                dc.SBA_DisparoAvisos.DeleteOnSubmit(bda);
                throw;
            }
            //Se registra el nuevo disparo del aviso creado en la lista de disparos del aviso
            SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_2, "Se ha generado un nuevo disparo con ID " + bda.ID);

            // bda.ID is read after the successful submit, so it carries the value stored for the
            // new row.
            SADisparoAviso SAD = new SADisparoAviso();
            SAD.Fecha = bda.Fecha;
            SAD.IDAviso = bda.IDAviso;
            SAD.IDDisparoAviso = bda.ID;
            // When the caller turns notification off, the firing is never notified. Otherwise the
            // same age rule used on reload applies.
            if (!notificarCambiosAlRestoDelSistema)
            {
                SAD.NotificarDisparo = false;
            }
            else
            {
                SAD.NotificarDisparo = ((SAD.Fecha.AddHours(MAX_TIEMPO_NOTIFICACION_AVISOS) >= DateTime.Now));
            }
            if (SAD.NotificarDisparo == false)
            {
                SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_2, "El disparo no se va a notificar al resto del sistema");
            }
            // The firing joins the cached notice before DispararAviso, which looks up the same
            // notice again. This DisparoAviso starts without actions loaded from the database.
            AvisoVivo AV = AvisoVivoDeIDAviso(bda.IDAviso);
            DisparoAviso DA = new DisparoAviso();
            DA.Disparo = SAD;
            AV.Disparos.Add(DA);

            DispararAviso(SAD, dc);
        }

        /// <summary>
        /// Si el aviso es innecesario, se borra
        /// </summary>
        /// <param name="aviso"></param>
        private void ComprobarVidaAviso(SAAviso aviso)
        {
            // The method returns without change for a null notice, a null schedule, a schedule
            // with a further date, a notice not in the cache, or a null pending list.
            if (aviso == null)
            {
                return;
            }
            if (aviso.Programacion == null)
            {
                return;
            }

            if (aviso.Programacion.SiguienteFechaDisparo() == null)
            {
                AvisoVivo av = AvisoVivoDeIDAviso(aviso.IDAviso.Value);
                if (av == null)
                {
                    return;
                }
                if (av.AccionesPendientes == null)
                {
                    return;
                }
                // Only a notice with no next date and no pending actions is removed from the
                // cache, under a lock on the list. It is then marked not live in a new context,
                // its schedule is written, and SAEvento_AvisoFinalizado is sent.
                if (av.AccionesPendientes.Count() == 0)
                {
                    lock (_AvisosVivos)
                        _AvisosVivos.Remove(av);

                    using (BDDataContext dc = new BDDataContext())
                    {
                        // actualizar el aviso
                        SBA_Aviso sbaAviso = dc.SBA_Avisos.FirstOrDefault(a => a.ID == aviso.IDAviso);
                        sbaAviso.Vivo = false;
                        sbaAviso.EscribirProgramacion(av.Aviso.Programacion);
                        dc.SubmitChanges();

                        //enviar evento
                        Servidor.EnviarEvento(this, new SAEvento_AvisoFinalizado() { Aviso = aviso });
                    }
                }
            }
        }
        #endregion Generacion de disparos

        /// <summary>
        /// Manejar un nuevo Disparo d eun aviso
        /// </summary>
        /// <param name="disparoAviso"></param>
        private void DispararAviso(SADisparoAviso disparoAviso, BDDataContext dc)
        {
            // The first action type comes from the notice's type. If it is null, no pending action
            // is created and only the log is updated.
            AvisoVivo av = AvisoVivoDeIDAviso(disparoAviso.IDAviso);
            SAAviso aviso = av.Aviso;
            int? idTipoAccion = PrimeraAccionDeTipoAviso(aviso, aviso.IDTipoAviso);

            #region Generar accion pendiente
            if (idTipoAccion != null)
            {
                if (aviso.TipoAsignacion == SATipoAsignacionAviso.POR_DEFECTO)
                {
                    // Default assignment makes a single call covering all of the notice's
                    // destinations.
                    CrearAccionPendiente(disparoAviso, (int)idTipoAccion, aviso.Destinos, false, dc);
                }
                else if (aviso.TipoAsignacion == SATipoAsignacionAviso.POR_USUARIO)
                {
                    // Per-user assignment expands groups and "all workers" into individual worker
                    // IDs, so each worker gets its own pending action.
                    List<DestinoAviso> idsDestinos = new List<DestinoAviso>();

                    foreach (var destinoAviso in aviso.Destinos)
                    {
                        if (destinoAviso is SAActorAviso_GrupoTrabajador)
                        {
                            using (BDDataContext dco = new BDDataContext())
                            {
                                // usuarios stays a deferred query, so the Contains below is sent
                                // to the database as part of one query. IDs are cast to int? for
                                // the comparison with the worker's user ID.
                                var usuarios = dco
                                    .PGT_Usuario_Perfils.Where(up => up.IDPerfil == destinoAviso.ID)
                                    .Select(up => (int?)up.IDUsuario);

                                foreach (int idTrabajador in dco
                                    .TRA_Trabajadors.Where(t => usuarios.Contains(t.IDUsuario))
                                    .Select(t => t.IDPersona))
                                {
                                    idsDestinos.Add(new DestinoAviso((int)SATipoActorAviso.TRABAJADOR, idTrabajador));
                                }
                            }
                        }
                        else if (destinoAviso is SAActorAviso_TodosTrabajadores)
                        {
                            using (BDDataContext dco = new BDDataContext())
                            {
                                // Unlike the group branch, all user IDs are loaded into memory
                                // first and then used in the worker query.
                                var usuarios = dco.PGT_Usuarios.Select(u => (int?)u.ID).ToList();

                                foreach (int idTrabajador in dco
                                    .TRA_Trabajadors.Where(t => usuarios.Contains(t.IDUsuario))
                                    .Select(t => t.IDPersona))
                                {
                                    idsDestinos.Add(new DestinoAviso((int)SATipoActorAviso.TRABAJADOR, idTrabajador));
                                }
                            }
                        }
                        else if (destinoAviso is SAActorAviso_Trabajador)
                        {
                            // A single worker is used directly. Actor types not matched in this
                            // chain add nothing.
                            idsDestinos.Add(new DestinoAviso((int)SATipoActorAviso.TRABAJADOR, destinoAviso.ID));
                        }
                    }

                    // Distinct removes repeats according to DestinoAviso's equality, for example a
                    // worker reached through two groups.
                    idsDestinos = idsDestinos.Distinct().ToList();//Hay que eliminar los repetidos

                    // En idsDestinos tenemos solo trabajadores, así que recorremos, creamos destinos y lanzamos la acción.
                    foreach (DestinoAviso destinoAviso in idsDestinos)
                    {
                        // Only worker entries are added above, so every entry passes this check.
                        if (destinoAviso.IDTipo == (int)SATipoActorAviso.TRABAJADOR)
                        {
                            SAActorAviso_Trabajador trabajadorAviso = new SAActorAviso_Trabajador();
                            trabajadorAviso.ID = destinoAviso.ID;
                            CrearAccionPendiente(disparoAviso, (int)idTipoAccion, trabajadorAviso, dc);
                        }
                    }
                }
            }
            #endregion
            // The log is updated after the actions are created, including when none were.
            ActualizarEstadoAvisoLog(av, disparoAviso.IDDisparoAviso);
        }

        #region Comportamiento frente a terceros

        /// <summary>
        /// Obtener los destinos del servidor
        /// </summary>
        /// <param name="actoresDestino"></param>
        /// <returns></returns>
        private List<PGDestino> ObtenerPGDestinos(List<SAActorAviso> actoresDestino)
        {
            List<PGDestino> destinos = new List<PGDestino>();

            // Each actor is mapped in order through ObtenerPGDestino and null results are skipped.
            // An empty input gives an empty list.
            foreach (var actor in actoresDestino)
            {
                var destino = ObtenerPGDestino(actor);
                if (destino != null)
                    destinos.Add(destino);
            }

            return destinos;
        }
        #endregion
    }
}
