/*
 * Creates alerts and moves actions on their firings forward, keeping an in-memory set of live
 * alerts in step with the database. CrearNuevoAviso builds an SBA_Aviso row from the incoming
 * SAAviso, working out its zone from a client reference where needed. It inserts the row, adds the
 * alert to _AvisosVivos, hands it to GestionarDisparoAviso and may broadcast that it was created.
 * EjecutarEvento_RealizarAccion matches an incoming action to a pending action of a live alert,
 * stores it as an SBA_AccionRealizada and deletes the pending row. It then sends events and either
 * closes the firing or creates the next pending action. ValidarAccionPermitida finds the live
 * alert an action belongs to and throws Excepcion_AccionNoPermitida when it finds none or when the
 * configured presence rule is not met.
 */
using Eventos;
using PAComun.SistemaAvisos;
using PAComun.SistemaAvisos.Eventos;
using PAComun.Clases.Areas.SistemaAvisos.Eventos;
using System;
using System.Collections.Generic;
using System.Linq;
using PGNucleo;
using PGNucleo.Clases.Eventos.PGDestino;
using BD;
using PAComun;
using TipoNivelLog = Servicio_AlarmasResidenciales.FServicio_AlarmasResidenciales.TipoNivelLog;

namespace Servicio_AlarmasResidenciales
{
    public partial class Servicio_AlarmasResidenciales : PGServicio
    {
        #region Avisos

        /// <summary>
        /// Crea un nuevo aviso y lo almacena en memoria como un aviso VIVO y además en BD como aviso en CURSO, Disparo y AccionPendiente
        /// </summary>
        /// <param name="evento"></param>
        /// <param name="notificarCambiosAlRestoDelSistema"></param>
        /// <returns></returns>
        internal int CrearNuevoAviso(SAEvento_CrearNuevoAviso evento, bool notificarCambiosAlRestoDelSistema = true)
        {
            // The alert is filled in as the method goes on: schedule, GUID, zone, terminal and
            // finally IDAviso are written to it. The same variable then goes to
            // GestionarDisparoAviso and to the broadcast event.
            SAAviso aviso = evento.Aviso;
            // One data context serves the whole creation, including GestionarDisparoAviso. It is
            // disposed before the creation event is broadcast.
            using (BDDataContext db = new BDDataContext())
            {
                if (aviso.Programacion == null)
                    aviso.Programacion = new PAComun.Clases.Areas.SistemaAvisos.Clases.SAProgramacionAviso.SAProgramacionAviso_Inmediato();

                // Only an alert without an id is inserted and registered as live. An alert that
                // already has IDAviso skips straight to GestionarDisparoAviso, using the same
                // context.
                if (aviso.IDAviso == null)
                {
                    SetEventoLog(TipoNivelLog.DEBUG_2, "CrearNuevoAviso: IDAviso = null");
                    SBA_Aviso bdAviso = new SBA_Aviso();

                    #region REFERENCIA y ZONA
                    // The origin is optional; when it is null, IDTipoOrigen and IDOrigen are left
                    // unset on the row.
                    if (aviso.Origen != null)
                    {
                        bdAviso.IDTipoOrigen = aviso.Origen.IDTipoActor;
                        bdAviso.IDOrigen = aviso.Origen.ID;
                    }

                    if (aviso.Referencia != null)
                    {
                        bdAviso.IDTipoReferencia = aviso.Referencia.IDTipoActor;
                        bdAviso.IDReferencia = aviso.Referencia.ID;
                        //la referencia tiene una zona
                        if (aviso.IDZona == null && aviso.Referencia is SAActorAviso_Cliente)
                        {
                            // The client row is matched by IDPersona against the reference id just
                            // copied to the row.
                            BD.CLI_Cliente cliente = db.CLI_Clientes.FirstOrDefault(x => x.IDPersona == bdAviso.IDReferencia);
                            if (cliente != null)
                            {
                                //buscamos la habitacion actual del cliente
                                BD.PLA_Zona habitacion = cliente.HabitacionActual(db);
                                // The client's current room is preferred. Otherwise the first zone
                                // of the currently assigned place is used. Each step of the
                                // null-conditional chain leaves IDZona null when there is no
                                // assignment, place or zone.
                                if (habitacion != null)
                                    bdAviso.IDZona = habitacion.ID;
                                else
                                { //buscamos la habitacion asignada al cliente
                                    BD.PLA_AsignacionPlaza asignacionPlaza = cliente.PlazaActual();
                                    bdAviso.IDZona = asignacionPlaza?.PLA_Plaza?.PLA_Zonas?.FirstOrDefault()?.ID;
                                }
                            }
                        }
                        else
                        {
                            // The reference is not a client, or a zone was given, so the given
                            // zone is kept as it is.
                            bdAviso.IDZona = aviso.IDZona;
                        }
                    }
                    else
                    {
                        // With no reference there is nothing to derive from, so the zone comes
                        // only from the alert.
                        bdAviso.IDZona = aviso.IDZona;
                    }

                    bdAviso.IDTipoAviso = aviso.IDTipoAviso;
                    // The assignment kind is an enum and is stored as its integer value.
                    bdAviso.IDTipoAsignacion = (int)aviso.TipoAsignacion;
                    bdAviso.FechaCreacion = aviso.FechaCreacion;
                    // A newly created row always starts out as live.
                    bdAviso.Vivo = true;
                    bdAviso.Texto = aviso.Texto;
                    bdAviso.TextoExtra = aviso.TextoExtra;
                    bdAviso.HoraFinEsperada = aviso.HoraFinEsperada;
                    bdAviso.Prioridad = aviso.Prioridad;
                    // Destinations are serialized to XML text and parsed back into an XElement for
                    // the XML column. When there are no destinations the column stays unset.
                    if (aviso.Destinos != null)
                        bdAviso.Destinos = System.Xml.Linq.XElement.Parse(PGObjetoSerializableXML.Serializar(aviso.Destinos));

                    bdAviso.Programacion = System.Xml.Linq.XElement.Parse(aviso.Programacion.Serializar());

                    // Extra XML data is written only when present.
                    if(aviso.DatosXML != null)
                        bdAviso.EscribirDatosXml(aviso.DatosXML);
                    #endregion


                    SetEventoLog(TipoNivelLog.DEBUG_2, "CrearNuevoAviso: Guardar aviso en BD");
                    // The motive is saved first, with this alert row as its usage. Its ID is read
                    // only after GuardarEnBD, so the row gets the id of the stored motive.
                    if (aviso.Motivo != null)
                    {
                        aviso.Motivo.GuardarEnBD(new PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion.UsoDelTipoMotivoAccion(bdAviso), db);
                        bdAviso.IDTipoMotivoAccion = aviso.Motivo.ID;
                    }

                    // With no GUID text, a new Guid is created and kept in two places: as a string
                    // on the alert and as UUIDInterno on the row. Text that is not a valid Guid is
                    // left on the alert, and UUIDInterno stays unset.
                    if (string.IsNullOrEmpty(aviso.GuidAviso))
                    {
                        Guid g = Guid.NewGuid();
                        aviso.GuidAviso = g.ToString();
                        bdAviso.UUIDInterno = g;
                    }
                    else
                    {
                        Guid g;
                        if (Guid.TryParse(aviso.GuidAviso, out g))
                        {
                            bdAviso.UUIDInterno = g;
                        }
                    }

                    // Terminal alarms also need a room, so that the alert can point at the
                    // terminal that should receive its tasks.
                    if (bdAviso.IDTipoAviso == (int)PAComun.Clases.Areas.SistemaAvisos.Enum.SATipoAviso.TIPO2_AlarmaTerminal)
                    {
                        //Asociar la alarma a la habitación
                        PLA_Zona zona = null;
                        // This branch is reached when the first block left the zone null. It then
                        // tries once more the current room of a referenced client, chosen here by
                        // IDTipoReferencia. On success the room goes to the alert's IDZona and
                        // IDHabitacion and to the row's PLA_Zona.
                        if (bdAviso.IDZona == null)
                        {
                            if (bdAviso.IDTipoReferencia == (int)PAComun.Clases.Areas.SistemaAvisos.Enum.SAActor.TIPO1_CLIENTE)
                            {
                                BD.CLI_Cliente cliente = db.CLI_Clientes.FirstOrDefault(x => x.IDPersona == bdAviso.IDReferencia);
                                if (cliente != null)
                                {
                                    BD.PLA_Zona habitacion = cliente.HabitacionActual(db);
                                    if (habitacion != null)
                                    {
                                        aviso.IDZona = habitacion.ID;
                                        aviso.IDHabitacion = habitacion.ID;
                                        bdAviso.PLA_Zona = habitacion;
                                        zona = bdAviso.PLA_Zona;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // When a zone id is already set, the zone entity is loaded so its
                            // terminal can be found.
                            zona = db.PLA_Zonas.FirstOrDefault(x => x.ID == bdAviso.IDZona);
                        }
                        if (zona != null)
                        {
                            // The room's terminal id becomes the task destination. It becomes null
                            // when DaTerminalPorHabitacion returns null. With no zone it is not
                            // touched.
                            aviso.IDTerminalDestinoTareas = zona.DaTerminalPorHabitacion(db)?.ID;
                        }
                    }

                    // The insert is only queued; nothing reaches the database until SubmitChanges
                    // on the next line.
                    db.SBA_Avisos.InsertOnSubmit(bdAviso);

                    // After this submit the row carries its generated ID, which the next step
                    // depends on.
                    db.SubmitChanges();
                    SetEventoLog(TipoNivelLog.DEBUG_2, "CrearNuevoAviso: aviso guardado en BD");

                    // IDAviso is taken from the stored row, so anything keyed by it later, such as
                    // lookups in _AvisosVivos, sees the database id.
                    aviso.IDAviso = bdAviso.ID;


                    // The alert is registered as live only after the row is stored, so every entry
                    // in _AvisosVivos made here has a database id.
                    var avVivo = new Clases.AvisoVivo();
                    avVivo.Aviso = aviso;
                    _AvisosVivos.Add(avVivo);
                    SetEventoLog(TipoNivelLog.DEBUG_2, "CrearNuevoAviso: Almacenado el aviso " + aviso.IDAviso.ToString() + " como avisoVivo");
                }
                // Firing handling runs both for a newly inserted alert and for one that arrived
                // with an id. The notification flag is passed on unchanged.
                SetEventoLog(TipoNivelLog.DEBUG_2, "CrearNuevoAviso: Inicio de GestionarDisparoAviso()");
                //Crear Nuevo Disparo en memoria y en BD. Crear AccionPendiente en memoria y en BD.
                GestionarDisparoAviso(aviso, db, notificarCambiosAlRestoDelSistema);
                SetEventoLog(TipoNivelLog.DEBUG_2, "CrearNuevoAviso: GestionarDisparoAviso(). Fin");
            }
            // The broadcast goes out only after the context has been disposed. The flag lets a
            // caller create alerts without telling the rest of the system.
            if (notificarCambiosAlRestoDelSistema)
            {   //Enviamos evento de Nuevo Aviso Creado para notificar al sistema
                SAEvento_NuevoAvisoCreado ev = new SAEvento_NuevoAvisoCreado();
                ev.Aviso = aviso;
                base.Servidor.EnviarEvento(this, ev);
            }

            return aviso.IDAviso.Value;
        }
        #endregion

        #region Acciones
        /// <summary>
        /// Records an action done on a firing. It resolves which pending action the action answers,
        /// stores it, removes that pending action and then either ends the firing or queues the
        /// next action type.
        /// </summary>
        internal void EjecutarEvento_RealizarAccion(SAEvento_RealizarAccion evRealizarAccion, bool accionCaducada = false)
        {
            //Buscamos el AvisoVivo al que pertenece la acción
            SAAviso aviso = null;
            // These four lookups stay null unless the action is matched to a live alert. Most of
            // the work after storing the action runs only when avisoVivo is set.
            SAAccion_Pendiente accionPendiente = null;
            Clases.AvisoVivo avisoVivo = null;
            Clases.DisparoAviso disparo = null;
            var db = new BDDataContext();
            //Si el evento no tiene la info de la acción pendiente
            if (evRealizarAccion.AccionRealizada.IDAccionPendiente == null)
            {
                //Buscamos una acción pendiente del disparo asociado
                var accionPend = this.AccionesPendientes.FirstOrDefault(a => a.DisparoAviso.IDDisparoAviso == evRealizarAccion.AccionRealizada.DisparoAviso.IDDisparoAviso);
                // When the event names no pending action, the first pending action of the same
                // firing in this.AccionesPendientes is adopted. With none, the action goes on
                // unmatched.
                if (accionPend != null)
                {
                    evRealizarAccion.AccionRealizada.IDAccionPendiente = accionPend.IDAccionPendiente;
                }
            }
            // Si la acción realizada está asociada a una acción pendiente
            if (evRealizarAccion.AccionRealizada.IDAccionPendiente != null)
            {
                // The live alert is found by firing id. If no live alert has that firing, the
                // action is dropped and nothing is stored.
                avisoVivo = AvisoVivoDeIDDisparoAviso(evRealizarAccion.AccionRealizada.DisparoAviso.IDDisparoAviso);
                if (avisoVivo == null)
                {
                    return;
                }
                accionPendiente = avisoVivo.AccionesPendientes.FirstOrDefault(ap => ap.IDAccionPendiente == evRealizarAccion.AccionRealizada.IDAccionPendiente);
                aviso = avisoVivo.Aviso;
                disparo = avisoVivo.Disparos.FirstOrDefault(d => d.Disparo.IDDisparoAviso == evRealizarAccion.AccionRealizada.DisparoAviso.IDDisparoAviso);
            }
            // A pending id that the live alert does not hold means the action no longer applies,
            // so it is ignored.
            if (accionPendiente == null && evRealizarAccion.AccionRealizada.IDAccionPendiente != null)
            {
                return;
            }

            // When the types differ, a lower incoming type counts as already done. For example,
            // with 3 expected, an incoming 2 is logged and dropped, while an incoming 4 is
            // rewritten to 3 with the pending action's deadline.
            if (accionPendiente != null && accionPendiente.IDTipoAccion != evRealizarAccion.AccionRealizada.IDTipoAccion)
            {
                if (accionPendiente.IDTipoAccion > evRealizarAccion.AccionRealizada.IDTipoAccion)
                {
                    PGLog.LogInfo(string.Format("RealizarAccion(): Se ha intentado realizar una acción {0} que ya ha sido realzada. IDDisparo: {1}, AcciónEsperada: {2}", evRealizarAccion.AccionRealizada.IDTipoAccion, disparo.Disparo.IDDisparoAviso, accionPendiente.IDTipoAccion));
                    return;
                }
                else
                {
                    evRealizarAccion.AccionRealizada.IDTipoAccion = accionPendiente.IDTipoAccion;
                    evRealizarAccion.AccionRealizada.FechaFinEsperada = accionPendiente.FechaFinEsperada;
                }
            }

            //Establecer fechaFinEsperada de la acción ejecutada
            if (accionPendiente != null)
            {
                // Whenever a pending action exists, its expected end date replaces whatever the
                // event carried.
                evRealizarAccion.AccionRealizada.FechaFinEsperada = accionPendiente.FechaFinEsperada;
                // For an overdue pending action, the resource text and the deadline in dd-MM-yyyy
                // HH:mm form are appended to the observations, which start as an empty string if
                // they had none.
                if (accionPendiente.FechaFinEsperadaSuperada)
                {
                    if (string.IsNullOrEmpty(evRealizarAccion.AccionRealizada.Observaciones))
                        evRealizarAccion.AccionRealizada.Observaciones = "";

                    evRealizarAccion.AccionRealizada.Observaciones += global::Servicio_AlarmasResidenciales.Properties.Resources.GeneradorAvisos_SeExcedioElTiempoPrevistoParaSuFinalizacion + " (" + accionPendiente.FechaFinEsperada.Value.ToString("dd-MM-yyyy HH:mm") + ")";
                }
            }

            //##############################################################
            //Guardar la acción en BD

            BD.SBA_AccionRealizada accionRealizada = new SBA_AccionRealizada();

            // A motive object is stored with the firing row as its usage. If that firing row is
            // not found, no motive id is set. Without a motive object, the event's IDMotivoAccion
            // is kept only if such a SBA_TipoMotivoAccion exists.
            if (evRealizarAccion.AccionRealizada.Motivo != null)
            {
                var disparoBD = db.SBA_DisparoAvisos.FirstOrDefault(x => x.ID == evRealizarAccion.AccionRealizada.DisparoAviso.IDDisparoAviso);
                if (disparoBD != null)
                {
                    evRealizarAccion.AccionRealizada.Motivo.GuardarEnBD(new PAComun.Clases.NewSistemaCodificaciones.MotivosCodificacion.UsoDelTipoMotivoAccion(disparoBD), db);
                    accionRealizada.IDMotivoAccion = evRealizarAccion.AccionRealizada.Motivo.ID;
                }
            }
            else if(db.SBA_TipoMotivoAccions.Any(m=> m.ID == evRealizarAccion.AccionRealizada.IDMotivoAccion))
            {
                accionRealizada.IDMotivoAccion = evRealizarAccion.AccionRealizada.IDMotivoAccion;
            }

            accionRealizada.Fecha = evRealizarAccion.AccionRealizada.Fecha;
            // Realizador is read without a null check, so every incoming action must name who did
            // it.
            accionRealizada.IDRealizador = evRealizarAccion.AccionRealizada.Realizador.ID;
            accionRealizada.IDTipoRealizador = evRealizarAccion.AccionRealizada.Realizador.IDTipoActor;
            accionRealizada.IDTipoAccion = evRealizarAccion.AccionRealizada.IDTipoAccion;
            accionRealizada.Observaciones = evRealizarAccion.AccionRealizada.Observaciones;
            accionRealizada.IDRecursoMedio = evRealizarAccion.AccionRealizada.IDRecursoMedio;
            accionRealizada.FechaFinEsperada = evRealizarAccion.AccionRealizada.FechaFinEsperada;

            if (evRealizarAccion.AccionRealizada.DisparoAviso != null)
            {
                accionRealizada.IDDisparoAviso = evRealizarAccion.AccionRealizada.DisparoAviso.IDDisparoAviso;
            }

            if (evRealizarAccion.AccionRealizada.Referencia != null)
            {
                accionRealizada.IDTipoReferencia = evRealizarAccion.AccionRealizada.Referencia.IDTipoActor;
                accionRealizada.IDReferencia = evRealizarAccion.AccionRealizada.Referencia.ID;
            }

            db.SBA_AccionRealizadas.InsertOnSubmit(accionRealizada);

            // Solo alarmas y avisos
            if (avisoVivo != null && evRealizarAccion.AccionRealizada.Referencia != null && evRealizarAccion.AccionRealizada.Referencia != aviso.Referencia)
            {
                var avisoAux = db.SBA_Avisos.FirstOrDefault(a=>a.ID == aviso.IDAviso);
                avisoAux.IDTipoReferencia = evRealizarAccion.AccionRealizada.Referencia.IDTipoActor;
                avisoAux.IDReferencia = evRealizarAccion.AccionRealizada.Referencia.ID;
            }

            // On failure the error is logged and the submit is retried once with Fecha set to now
            // and FechaFinEsperada one minute later. If the retry also fails, the context is
            // replaced and the action row is not stored.
            try
            {
                db.SubmitChanges();
            }
            catch (Exception exDb)
            {
                try
                {
                    PGLog.LogInfo("WARNING: Fecha de accion o fecha de fin esperada para la accion realizada incorrecta!!: " + evRealizarAccion.AccionRealizada.FechaFinEsperada.ToString());
                    PGLog.LogError("Error en SAEvento_RealizarAccion al realizar acción " + evRealizarAccion.AccionRealizada.IDTipoAccion + " sobre el disparo " + evRealizarAccion.AccionRealizada.DisparoAviso?.IDDisparoAviso, exDb);
                    //Pruebo de nuevo reasignando la fecha de la acción realizada y la FechaFinesperada
                    accionRealizada.Fecha = DateTime.Now;
                    accionRealizada.FechaFinEsperada = DateTime.Now.AddMinutes(1);
                    db.SubmitChanges();
                }
                catch (Exception ex2)
                {
                    PGNucleo.PGLog.LogError("Error al realizar una acción sobre el aviso.", ex2);
                    db.Dispose();
                    db = new BDDataContext();
                }
            }

            // ########################
            // si tenemos avisoVivo, es que es un aviso de tipo alarma o tarea. Tenemos que eliminar la acción pendiente.
            if (avisoVivo != null)
            {
                List<PGDestino> destinos = ObtenerPGDestinos(accionPendiente.Destinos);
                // From here on the action carries the pending action's firing object, not the one
                // that came with the event.
                evRealizarAccion.AccionRealizada.DisparoAviso = accionPendiente.DisparoAviso;
                // Eliminar de eventos pendientes
                var evEliminarAePendiente = new PGEvento_EliminarEventoUsuario() { IDEventoUsuario = accionPendiente.IDAccionPendiente.Value };
                // The user event that stands for this pending action is removed through the
                // server, using the pending action's id as its key.
                this.EnviarEvento(evEliminarAePendiente);

                //Eliminar la acción de la vista del servicio
                disparo.AccionesPendientes.RemoveAll(ap => ap.IDAccionPendiente == accionPendiente.IDAccionPendiente);
                //Eliminar la acción pendiente de la BD
                var accionPendienteBD = db.SBA_AccionPendientes.FirstOrDefault(ap => ap.ID == evRealizarAccion.AccionRealizada.IDAccionPendiente);
                // The pending row is deleted only if it is still in the database. A failed delete
                // is logged and the context is replaced, so the row stays.
                if (accionPendienteBD != null)
                {
                    db.SBA_AccionPendientes.DeleteOnSubmit(accionPendienteBD);
                }
                try
                {
                    db.SubmitChanges();

                }catch(Exception exAP)
                {
                    PGNucleo.PGLog.LogError("Error al eliminar la acción pendiente de la BD.", exAP);
                    db.Dispose();
                    db = new BDDataContext();
                }

                // Enviar evento AccionRealizada para que lo procesen los clientes del servicio
                SAEvento_AccionRealizada evAccionRealizada = new SAEvento_AccionRealizada
                {
                    AccionRealizada = evRealizarAccion.AccionRealizada,
                    Destinos = destinos
                };
                // The id generated by the earlier submit is copied onto the action before the
                // event is sent.
                evRealizarAccion.AccionRealizada.IDAccionRealizada = accionRealizada.ID;
                if (evRealizarAccion.AccionRealizada.DisparoAviso != null)
                {
                    evAccionRealizada.Aviso = aviso;
                }
                // The event is sent through the server for the service's clients.
                // EjecutarEvento_AccionRealizada is then called directly with the same event.
                EnviarEvento(evAccionRealizada);


                //Gestionar nuevo Aviso
                EjecutarEvento_AccionRealizada(evAccionRealizada);
                //No va por el servidor porque el servidor no enviará esto a los clientes, sino que llamamos directamente a su método de gestión:

                // Añadir la acción al disparo
                disparo = avisoVivo.Disparos.FirstOrDefault(d => d.Disparo.IDDisparoAviso == accionPendiente.DisparoAviso.IDDisparoAviso);
                // The firing is looked up again by the pending action's firing id before the
                // action is added to its list of done actions.
                disparo.AccionesRealizadas.Add(evAccionRealizada.AccionRealizada);

                //Mirar si en el avisoVivo asociado a la accion realizada quedan más acciones o si le toca otro turno
                //Buscamos la siguiente acción
                int? idAccSig = TipoAccionSiguiente(aviso, aviso.IDTipoAviso, evRealizarAccion.AccionRealizada.IDTipoAccion);

                int idAccionSiguiente = idAccSig ?? 0;

                // After an acceptance, the end of the terminal alarm is announced when there is no
                // next action (0) or the next action type is 5.
                if (evRealizarAccion.AccionRealizada.IDTipoAccion == SAAccion_Pendiente.INT_TipoAccion_Aceptacion)
                {
                    if (idAccionSiguiente == 0 || idAccionSiguiente == 5)
                    {
                        EnviarEventoFinAlarmaTerminal(evRealizarAccion.AccionRealizada.DisparoAviso.IDDisparoAviso);
                    }
                }

                // No next action type means this firing is over. It is announced, marked as not
                // live, removed from the pending lists and from the log, and the method returns
                // without the log update at its end.
                if (idAccSig == null)
                {
                    // No hay ninguna acción para realizar.
                    SAEvento_DisparoAvisoFinalizado evAvisoFinalizado = new SAEvento_DisparoAvisoFinalizado();
                    evAvisoFinalizado.Aviso = aviso;
                    // The alert's motive is overwritten with the action's motive, even when that
                    // motive is null, before the end event is sent.
                    evAvisoFinalizado.Aviso.Motivo = evRealizarAccion.AccionRealizada.Motivo;
                    evAvisoFinalizado.DisparoAviso = evRealizarAccion.AccionRealizada.DisparoAviso;
                    evAvisoFinalizado.Destinos = ObtenerPGDestinos(accionPendiente.Destinos);

                    // Emitir evento FIN DE AVISO
                    EnviarEvento(evAvisoFinalizado);

                    //Marcar el Aviso como no vivo en BD
                    var disparoAvisoBD = db.SBA_DisparoAvisos.FirstOrDefault(d => d.ID == disparo.Disparo.IDDisparoAviso);
                    // Only the firing row is marked as not live here. A failed submit is logged
                    // and the context is disposed; this branch makes no further database calls.
                    if (disparoAvisoBD != null)
                    {
                        disparoAvisoBD.Vivo = false;
                        try
                        {
                            db.SubmitChanges();
                        }
                        catch (Exception exDispAviso)
                        {
                            PGNucleo.PGLog.LogError("Error al marcar el aviso como no vivo.", exDispAviso);
                            db.Dispose();
                        }
                    }

                    // Eliminar disparo de aviso vivo
                    if (disparo.AccionesPendientes.Count == 0)
                    {
                        // The firing leaves the live alert only when no pending actions remain on
                        // it.
                        avisoVivo.Disparos.Remove(disparo);
                    }

                    //Si no hay más disparos, eliminar de la lista de alarmas / tareas
                    if (aviso.IDTipoAviso == (int)TipoAviso.TIPO3_Alarma)
                    {
                        // Type 3 alarms are removed from _AlarmasPendientes and every other type
                        // from _TareasPendientes. Each removal holds the lock of its list.
                        var alarmaPend = _AlarmasPendientes.FirstOrDefault(x => x.Aviso.IDAviso == aviso.IDAviso);

                        lock (_AlarmasPendientes)
                            _AlarmasPendientes.Remove(alarmaPend);
                    }
                    else
                    {
                        var tareaPend = _TareasPendientes.FirstOrDefault(x => x.Aviso.IDAviso == aviso.IDAviso);

                        lock (_TareasPendientes)
                            _TareasPendientes.Remove(tareaPend);
                    }

                    // Eliminar del log
                    EliminarAvisoLog(disparo.Disparo.IDDisparoAviso);

                    // The alert's remaining life is checked after its firing has been removed.
                    ComprobarVidaAviso(aviso);
                    return;
                }
                else
                {
                    // Si no, es que queda alguna acción.
                    // Si la referencia de la acción realizada es un trabajador
                    if (evRealizarAccion.AccionRealizada.Realizador is SAActorAviso_Trabajador)
                    { //El nuevo destino es el propio trabajador que ha realizado la acción anterior.

                        // When a worker did the action, the next pending action goes to that same
                        // worker.
                        CrearAccionPendiente(evRealizarAccion.AccionRealizada.DisparoAviso, idAccionSiguiente, evRealizarAccion.AccionRealizada.Realizador, db);
                    }
                    else
                    {
                        // For any other realizer, the next pending action reuses the destinations
                        // of the action just completed.
                        CrearAccionPendiente(evRealizarAccion.AccionRealizada.DisparoAviso, idAccionSiguiente, accionPendiente.Destinos, false, db);
                    }

                    //Comprobar si el aviso sigue Vivo (si no quedan más disparos)
                    ComprobarVidaAviso(aviso);
                }
            }

            //# añadir acción realizada al log
            ActualizarEstadoAvisoLog(_AvisosVivos.FirstOrDefault(x => evRealizarAccion.AccionRealizada.DisparoAviso.IDAviso == x.Aviso.IDAviso), evRealizarAccion.AccionRealizada.DisparoAviso.IDDisparoAviso);
        }
        /// <summary>
        /// Comprueba que la accion que se quiere realizar es correcta.
        /// </summary>
        /// <param name="evRealizarAccion"></param>
        /// <returns></returns>
        private Clases.AvisoVivo ValidarAccionPermitida(SAEvento_RealizarAccion evRealizarAccion)
        {
            // The live alert is searched for in three steps: by firing id, then by pending action
            // id across all live alerts, then by alert id. An exception is thrown only when all
            // three fail.
            Clases.AvisoVivo avisoVivoRealizarAccion = AvisoVivoDeIDDisparoAviso(evRealizarAccion.AccionRealizada.DisparoAviso.IDDisparoAviso);

            if (avisoVivoRealizarAccion == null)
            {//Este avisoVivo ya no existe seguramente porque la IDTareaPendiente ha cambiado.
             //Buscamos en otros avisosvivos

                avisoVivoRealizarAccion = _AvisosVivos.FirstOrDefault(x => x.AccionesPendientes.Any(ap => ap.IDAccionPendiente == evRealizarAccion.AccionRealizada.IDAccionPendiente));
                if (avisoVivoRealizarAccion == null)
                {
                    //Probamos de buscar el avisoDisparo en cuestion
                    avisoVivoRealizarAccion = AvisoVivoDeIDAviso(evRealizarAccion.AccionRealizada.DisparoAviso.IDAviso);
                    if (avisoVivoRealizarAccion == null)
                    {
                        // Finalizar
                        PGLog.LogInfo("Imposible realizar la acción porque no se encuentra el aviso asociado");
                        throw new PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Excepciones.Excepcion_AccionNoPermitida("Imposible realizar la acción porque no se encuentra el aviso asociado");
                    }
                }
            }
            // Comprobar si se permite la acción
            if (evRealizarAccion.AccionRealizada.IDTipoAccion == (int)PAComun.Clases.Areas.SistemaAvisos.Enum.TipoAccion.ATENDIDO)
            {
                // Attending an alarm needs a resource medium only when both the configuration and
                // the alert demand presence. Without one the action is refused with an exception.
                if (this.MiConfiguracion.ObligatorioPresenciaParaAtenderAlarma && avisoVivoRealizarAccion.Aviso.AtenderAlarmaSoloDesdeTerminal == true)
                {
                    //Obligamos a que el recurso que esta realizando la acción, sea un recurso Medio
                    if (evRealizarAccion.AccionRealizada.IDRecursoMedio == null)
                    {
                        throw new PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Excepciones.Excepcion_AccionNoPermitida("El sistema está configurado para atender alarmas unicamente desde los dispositivos instalados en la habitación");
                    }
                }
            }
            else if (evRealizarAccion.AccionRealizada.IDTipoAccion == (int)PAComun.Clases.Areas.SistemaAvisos.Enum.TipoAccion.INICIO_TAREA)
            {
                // Starting a task under a presence rule reads IDRecursoMedio.Value, which throws
                // InvalidOperationException when no resource medium is given. A resource with a
                // parent is replaced by that parent.
                if (this.MiConfiguracion.PresenciaParaAtenderTareas != PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Enum.TPresenciaParaAtenderTareas.NO_OBLIGATORIO)
                {
                    using (var db = new BDDataContext())
                    {
                        BD.REC_Recurso rec = db.REC_Recursos.FirstOrDefault(x => x.ID == evRealizarAccion.AccionRealizada.IDRecursoMedio.Value);

                        if (rec.IDRecursoPadre.HasValue)
                            rec = rec.IDRecursoPadreREC_Recurso;
                    }
                }
            }
            // Reaching this line means every check passed. The live alert that was found goes back
            // to the caller.
            return avisoVivoRealizarAccion;
        }
        #endregion
    }
}
