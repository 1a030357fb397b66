/*
 * Handles attention requests from terminals and presence events for the residential alarm service,
 * and supplies the permission and pending-task lookups they depend on. An attention request merges
 * the worker's group settings through DarConfiguracionTrabajador, fills in the person's groups,
 * and then takes one of three paths: it skips the request, runs attend-all, or runs a single
 * attention. It then saves the data context and replies with a RespuestaAtencion.
 * DarTareaPendiente searches the shared _TareasPendientes list under a lock, filtering by zone
 * tree, time window, processing flag and destination. Presence events go to _GestorPresencias, and
 * every event it returns is forwarded to the server.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using System.Net.Http;
using System.Windows.Forms;
using BD;
using PAComun;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.ConfiguracionServicio;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Enum;
using PAComun.Clases.NewSistemaCodificaciones.Presencia;
using PAComun.ServicioAlarmas;
using PAComun.SistemaAvisos;
using PGNucleo;
using PAComun.Clases.NewSistemaCodificaciones.Eventos;
using static PAComun.ServicioAlarmas.ConfiguracionGrupoTrabajador;

namespace Servicio_AlarmasResidenciales
{
    public partial class Servicio_AlarmasResidenciales : PGServicio
    {
        #region Eventos de Red
        //cuando recibimos el evento del formulario Atencion de PAAlarmas. Cerramos el aviso si estaba vivo y creamos una tarea en el controlador
        private void ProcesarEvento_GenerarAtencionTerminal(GenerarAtencionTerminal eRecibido)
        {
            try
            {
                // All database work in this handler shares this one context, including the
                // SubmitChanges near the end, and it is disposed when the using block exits.
                using (var dc = new BDDataContext())
                {
                    //en la respuesta devolvemos a PAAlarmas el Aviso cerrado para que se pueda generar posteriormente un evento que nos lo notifica por RemotingCallback
                    int? idAviso = null;
                    bool resultado = false;

                    // The configuration is resolved before the groups are filled in. A null or 0
                    // IDPersona gets the green-button defaults instead of a worker lookup.
                    eRecibido.Atencion.ConfiguracionActividadesTrabajador = DarConfiguracionTrabajador(dc, eRecibido.Atencion.IDPersona);

                    if ((eRecibido.Atencion.IDPersona ?? 0) == 0)//desde el terminal se pone IDPersona 0 cuando es un acceso pulsando alarma de habitación en la App sin intercomunicador y no indicó quien es
                    {
                        // An unidentified accessor is given every profile ID as its groups, so
                        // group-based destination checks against GruposPersona see all profiles.
                        eRecibido.Atencion.GruposPersona = dc.PGT_Perfils.Select(x => x.ID).ToList();
                    }
                    else
                    {
                        // If no worker matches, GruposPersona is left with whatever value arrived
                        // in the event.
                        var trabajador = dc.TRA_Trabajadors.FirstOrDefault(x => x.IDPersona == eRecibido.Atencion.IDPersona);
                        if (trabajador != null)
                        {
                            eRecibido.Atencion.GruposPersona = trabajador.ListaGruposTrabajadores.Select(x => x.ID).ToList();
                        }
                    }

                    if (eRecibido.Atencion.IDPersona == null)
                    {
                        SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "Ev GenerarAtencion. IDpersona vale null");
                    }
                    else
                    {
                        SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "Ev GenerarAtencion. IDpersona vale " + eRecibido.Atencion.IDPersona);
                    }

                    // When the request cannot be an attention, it still counts as a success with
                    // no aviso attached. Nothing is executed, but SubmitChanges and the reply
                    // still run.
                    if (!eRecibido.Atencion.PuedeSerAtencion)
                    {
                        SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "Ev GenerarAtencion. eRecibido.Atencion.PuedeSerAtencion = false");
                        resultado = true;
                        idAviso = null;
                    }
                    else
                    {
                        int? ips = null;
                        // The end-of-presence GUID string is converted to the internal presence
                        // ID. A malformed string makes Guid.Parse throw, which lands in the catch,
                        // so no reply is sent.
                        if (!string.IsNullOrEmpty(eRecibido.Atencion.IdPresenciaFin))
                        {
                            Guid pesUUID = Guid.Parse(eRecibido.Atencion.IdPresenciaFin);
                            ips = _GestorPresencias.GetIDPresenciaPorGuid(dc, pesUUID); ;
                        }
                        SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "Ev GenerarAtencion. eRecibido.Atencion.PuedeSerAtencion = true");
                        if (eRecibido.Atencion.AtenderTodo)
                        {
                            SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "Ev GenerarAtencion. eRecibido.Atencion.AtenderTodo = true");
                            // Attend-all never queues when nothing is pending. idAviso stays null,
                            // so the reply carries no closed aviso.
                            eRecibido.Atencion.EncolarSiNoPendientes = false;
                            idAviso = null;
                            resultado = EjecutarAtenderTodo(dc, eRecibido.Atencion, ips);
                        }
                        else
                        {
                            SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "Ev GenerarAtencion. eRecibido.Atencion.AtenderTodo = false");
                            SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "Ev GenerarAtencion. eRecibido.Atencion.AccionActividad == TipoAccionActividad.EntradaSalidaOAtender");
                            // EjecutarAtencion can fill idAviso through the ref parameter, and
                            // that value is what the reply sends back to PAAlarmas.
                            resultado = EjecutarAtencion(eRecibido.Atencion, dc, ips, ref idAviso);
                            SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_0, "Ev GenerarAtencion. Fin de EjecutarAtencion() y ha devuelto " + (resultado ? "true" : "false"));
                        }
                    }

                    // This runs after whichever branch was taken, so it persists anything the
                    // called methods queued on dc, such as InsertOnSubmit entries.
                    dc.SubmitChanges();

                    RespuestaAtencion res = new RespuestaAtencion();
                    res.Resultado = resultado;
                    // The request's GUID is echoed as Referencia so the sender can match this
                    // reply to the request it made.
                    res.Referencia = eRecibido.GUID;
                    res.IDAviso = idAviso;
                    res.GuidAlarma = eRecibido.Atencion.GuidAlarma;

                    EnviarEventoAServidor(this, res);
                }
            }
            catch (Exception ex)
            {
                //el evento no contestará y el codificador se quedará con el mensaje mostrado
                //hasta que conteste o salte el timeout

                PGLog.LogError("Error procesando evento GenerarAtencionTerminal", ex);
            }
        }

        /// <summary>
        /// Returns the pending task that best matches a zone, time and person, or null. tipo 0
        /// takes any matching task, -1 takes only priority -1 (forced) tasks, and any other value
        /// takes only tasks that are not priority -1. The newest by FechaEfectiva wins in each
        /// case.
        /// </summary>
        Servicio_AlarmasResidenciales.TareaPendiente DarTareaPendiente(int idZona, DateTime fecha, int? idPersona, int tipo)
        {
            BDDataContext dc = new BDDataContext();

            // The search covers the zone and all its child zones. For example, zone 10 with
            // children 11 and 12 gives the set {11, 12, 10}.
            List<int?> zonashijas = (from x in dc.PLA_LeerZonasHijas(idZona) select x.IDZona).ToList();
            zonashijas.Add((idZona));
            var listaGruposAlarmas = DarListaGruposAlarmas(dc);

            // _TareasPendientes is shared, so the whole selection, including the fallback lookup
            // and the aviso match, happens while holding its lock.
            lock (_TareasPendientes)
            {
                // A task qualifies only if it has a pending action, is in the zone set, is not
                // being processed, and is addressed to the person. The time window is strict: with
                // MinutosAsociacionCodificacion = 5 and an action at 10:00, fecha 10:04 matches
                // but 10:05 does not. A setting of 0 disables the time check.
                var tareas = _TareasPendientes.Where(x => x.AccionPendiente != null &&
                                                            zonashijas.Contains(x.Aviso.IDZona) &&
                                                        (MiConfiguracion.MinutosAsociacionCodificacion == 0 || Math.Abs((fecha - x.AccionPendiente.Fecha).TotalMinutes) < MiConfiguracion.MinutosAsociacionCodificacion) &&
                                                        !x.Procesando &&
                                                        EsDestino(x.Aviso.Destinos, idPersona, listaGruposAlarmas))
                                        .ToList();



                if (tareas.Count == 0)//si no hay tarea quiere decir que alguien ha saltado la alarma desde la pulsera y por tanto ya se ha creado la actividad con el codigo de la pulsera, busco esa tarea en p_atenderalarmasenresidenciabb
                {

                    // Takes the most recent codification by the same person in the same zone set
                    // within the same time window.
                    var cod = _AtencionTareasPendientes
                        .Where(x => x.IDPersona == idPersona &&
                                    zonashijas.Contains(x.IDHabitacion) &&
                                    (MiConfiguracion.MinutosAsociacionCodificacion == 0 ||
                                    Math.Abs((fecha - x.FechaCodificacion).TotalMinutes) < MiConfiguracion.MinutosAsociacionCodificacion))
                        .OrderByDescending(x => x.FechaCodificacion).FirstOrDefault();

                    if (cod != null)
                    {
                        // A codification linked to an aviso returns the pending task for that
                        // aviso directly, bypassing the zone, time and destination filters. The
                        // result is null if that aviso has no pending task.
                        if (cod.IDAviso!=null)
                        {
                            Servicio_AlarmasResidenciales.TareaPendiente tarea = _TareasPendientes.FirstOrDefault(x => x.Aviso.IDAviso == cod.IDAviso);
                            return tarea;
                        }
               
                    }

                    return null;
                }

                if (tipo == 0)//primero digestiones
                {
                    // Ordering is descending, so the task with the latest effective date is
                    // chosen.
                    return tareas.OrderByDescending(x=> FechaEfectiva(x)).FirstOrDefault();
                }
                else if (tipo == -1)//llamar intercomunicador de habitacion
                {                    
                    return tareas.Where(x => x.Aviso.Prioridad == -1).OrderByDescending(x => FechaEfectiva(x)).FirstOrDefault();//forzados
                }
                else
                {
                    return tareas.Where(x=> x.Aviso.Prioridad != -1).OrderByDescending(x => FechaEfectiva(x)).FirstOrDefault();//el resto de alarmas que no son forzadas
                }
            }
        }


        /// <summary>
        /// A null or 0 idPersona gets a configuration built from the green-button settings.
        /// Otherwise the worker's group configurations are merged: booleans are OR-ed, the first
        /// non-null default code is kept, and the larger mode and maximum time win. Returns null
        /// when the person is not a worker or none of their groups has a configuration.
        /// </summary>
        private ConfiguracionGrupoTrabajador DarConfiguracionTrabajador(BDDataContext dc, int? idPersona)
        {
            if (idPersona == null || idPersona == 0)//no es trabajador
            {
                var configTrabajador = new ConfiguracionGrupoTrabajador();
                configTrabajador.CodigoAccionPorDefecto = MiConfiguracion.BotonVerdeCodigoAccionPorDefecto;
                // Any BotonVerdeModoTarea value other than the two listed maps to Nada, which
                // makes PuedeCrearTarea return false for green-button users.
                switch (MiConfiguracion.BotonVerdeModoTarea)
                {
                    case TModoRealizacionTareasBVerde.EntradaSalida:
                        configTrabajador.ModoRealizacionTareas = TModoRealizacionTareas.EntradaSalida;
                        break;
                    case TModoRealizacionTareasBVerde.Todo:
                        configTrabajador.ModoRealizacionTareas = TModoRealizacionTareas.Todo;
                        break;
                    default:
                        configTrabajador.ModoRealizacionTareas = TModoRealizacionTareas.Nada;
                        break;
                }
                // Green-button users never get attend permissions from this configuration,
                // although PuedeAtenderAlarmas returns true for idPersona 0 before it reaches this
                // method.
                configTrabajador.PuedeAtenderAlarmas = false;
                configTrabajador.PuedeAtenderAlarmasMedico = false;
                // Manual coding is allowed only when auto-coding is off, because this flag is the
                // inverse of BotonVerdeAutocodificacion.
                configTrabajador.PuedeCodificarTareas = !MiConfiguracion.BotonVerdeAutocodificacion;
                configTrabajador.RequiereCodigoCama = MiConfiguracion.BotonVerdeRequiereCodigoCama;
                configTrabajador.TiempoMaximoDeTarea = MiConfiguracion.BotonVerdeTiempoMaximoTarea;

                return configTrabajador;
            }

            TRA_Trabajador trabajador = dc.TRA_Trabajadors.FirstOrDefault(x => x.IDPersona == idPersona);
            if (trabajador != null)
            {
                ConfiguracionGrupoTrabajador configuracionTrabajador = null;

                // Group order matters only for the first non-null CodigoAccionPorDefecto and for
                // properties the merge below does not touch, which keep the first configured
                // group's values.
                foreach (var grupo in trabajador.ListaGruposTrabajadores)
                {
                    var grupoTrabajador = dc.SAT_GrupoTrabajadors.FirstOrDefault(x => x.IDGrupoTrabajador == grupo.ID);

                    if (grupoTrabajador != null && grupoTrabajador.Configuracion != null)
                    {
                        if (configuracionTrabajador == null)
                        {
                            //La primera se guarda como base y sobre ella se aplica el OR de cada propiedad booleana de los demás grupos
                            configuracionTrabajador = grupoTrabajador.LeerConfiguracion();
                        }
                        else
                        {
                            ConfiguracionGrupoTrabajador configGrupoActual = grupoTrabajador.LeerConfiguracion();

                            // A false value in a later group never clears a true already set, so a
                            // permission granted by any group sticks.
                            if (configGrupoActual.PuedeAtenderAlarmas)
                                configuracionTrabajador.PuedeAtenderAlarmas = true;
                            if (configGrupoActual.PuedeAtenderAlarmasMedico)
                                configuracionTrabajador.PuedeAtenderAlarmasMedico = true;
                            if (configGrupoActual.PuedeCodificarTareas)
                                configuracionTrabajador.PuedeCodificarTareas = true;
                            if (configGrupoActual.RequiereCodigoCama)
                                configuracionTrabajador.RequiereCodigoCama = true;
                            if (configGrupoActual.CodigoAccionPorDefecto != null)
                            {
                                if (configuracionTrabajador.CodigoAccionPorDefecto == null)
                                    configuracionTrabajador.CodigoAccionPorDefecto = configGrupoActual.CodigoAccionPorDefecto;
                            }
                            // The mode whose underlying enum value is larger wins.
                            if (configGrupoActual.ModoRealizacionTareas > configuracionTrabajador.ModoRealizacionTareas)
                                configuracionTrabajador.ModoRealizacionTareas = configGrupoActual.ModoRealizacionTareas;
                            // The larger maximum time is kept. For example, groups with 30 and 45
                            // give 45.
                            if (configGrupoActual.TiempoMaximoDeTarea > configuracionTrabajador.TiempoMaximoDeTarea)
                                configuracionTrabajador.TiempoMaximoDeTarea = configGrupoActual.TiempoMaximoDeTarea;
                        }
                    }
                }
                // Still null here if every group lacked a SAT_GrupoTrabajador row or a
                // configuration.
                return configuracionTrabajador;
            }

            return null;
        }


        bool HayTareaPendiente(int idZona, DateTime fecha, int? idPersona, int tipo)
        {
            // Runs the full DarTareaPendiente query, including its database reads, just to test
            // for existence.
            return DarTareaPendiente(idZona, fecha, idPersona, tipo) != null;
        }
        bool PuedeCodificarTareas(BDDataContext dc, int? idPersona)
        {

            // A null idPersona is rejected. An idPersona of 0 falls through to the green-button
            // configuration, where coding depends on BotonVerdeAutocodificacion.
            if (idPersona == null)
                return false;
            var conf = DarConfiguracionTrabajador(dc, idPersona);
            if (conf == null)
                return false;
            return conf.PuedeCodificarTareas;

        }

        int? CodigoTareaDefecto(BDDataContext dc, int? idPersona)
        {

            // Returns null for a null person or an unknown worker. An idPersona of 0 yields
            // BotonVerdeCodigoAccionPorDefecto.
            if (idPersona == null)
                return null;
            var conf = DarConfiguracionTrabajador(dc, idPersona);
            if (conf == null)
                return null;
            return conf.CodigoAccionPorDefecto;

        }
        bool PuedeAtenderAlarmas(BDDataContext dc, int? idPersona)
        {
            if (idPersona == null)
                return false;
            if (idPersona == 0)
                return true;//si el trabajador no lo encuentra, es porque no es trabajador. Lo tratamos como un no médico y atenderá solo las de enfermería
            // An idPersona of -1 is also accepted without any configuration lookup.
            if (idPersona == -1)
                return true;
            var conf = DarConfiguracionTrabajador(dc, idPersona);
            if (conf == null)
                return false;
            return conf.PuedeAtenderAlarmas;

        }
        bool PuedeAtenderAlarmasMedico(BDDataContext dc, int? idPersona)
        {
            if (idPersona == null)
                return false;
            // Unlike PuedeAtenderAlarmas, -1 gets no special case here, so it goes through the
            // normal worker lookup.
            if (idPersona == 0)
                return true;//si el trabajador no lo encuentra, es porque no es trabajador. Lo tratamos como un no médico y atenderá solo las de enfermería
            var conf = DarConfiguracionTrabajador(dc, idPersona);
            if (conf == null)
                return false;
            return conf.PuedeAtenderAlarmasMedico;

        }
        bool PuedeCrearTarea(BDDataContext dc, int? idPersona)
        {
            if (idPersona == null)
                return false;
            var conf = DarConfiguracionTrabajador(dc, idPersona);
            if (conf == null)
                return false;
            return conf.ModoRealizacionTareas != TModoRealizacionTareas.Nada;
        }

        /// <summary>
        /// Unidentified attentions match any alarm. Otherwise destinations are checked in list
        /// order and the first decisive one wins: type 6 matches everyone, 5 matches a group the
        /// person belongs to, 2 matches the person's ID, and 3 matches if any alarm group is among
        /// the person's groups. Unknown types are skipped, and an empty list gives false.
        /// </summary>
        static bool EsDestino(List<SAActorAviso> listaDestinos, Atencion atencion,  List<int> listaGruposAlarmas)
        {
            if (atencion.NoIdentifica == true)
            {
                return true; //los que no se identifican pueden ser atendidos por todos
            }

            foreach (var destino in listaDestinos)
            {
              
                if (destino.IDTipoActor == 6)
                {
                    return true;//la alarma es para todos
                }
                else if (destino.IDTipoActor == 5)
                {
                    // A null GruposPersona ends the search with false at once, even if a later
                    // destination in the list would have matched.
                    if (atencion.GruposPersona == null)
                        return false;
                    if (!atencion.GruposPersona.Contains(destino.ID))
                        continue;
                    return true;
                }
                else if (destino.IDTipoActor == 2)
                {
                    if (destino.ID == atencion.IDPersona)
                        return true;
                    continue;
                }
                else if (destino.IDTipoActor == 3)
                { //la alarma es para un grupo de alarma
                    if (atencion.GruposPersona == null)
                        return false;

                    // The destination's own ID is not compared here. Any overlap between
                    // listaGruposAlarmas and the person's groups is enough.
                    if (listaGruposAlarmas.Any(x => atencion.GruposPersona.Contains(x)) == false)
                        continue;
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Eventos de Identificaciones

        /// <summary>
        /// Links a presence to the first disparo of the live aviso. The row is only queued, so it
        /// is written when the caller's context submits. If the aviso has no disparos, nothing is
        /// queued.
        /// </summary>
        private void CrearEntradaSBAPresenciaAtencion(BDDataContext dc, int idPresencia, int idAviso)
        {
            Clases.DisparoAviso elDisparo = AvisoVivoDeIDAviso(idAviso).Disparos.FirstOrDefault();

            if (elDisparo == null)
            {
                return;
            }

            SBA_Presencia_Atencion entrada = new SBA_Presencia_Atencion()
            {
                IDPresencia = idPresencia,
                IDDisparo = elDisparo.Disparo.IDDisparoAviso
            };

            dc.SBA_Presencia_Atencions.InsertOnSubmit(entrada);
        }


        private void ProcesarEventoNewEventoPresencia(NewEventoPresencia ev)
        {
            List<PGEvento> eventosAProcesar = new List<PGEvento>();
            using (BDDataContext dc = new BDDataContext())
            {
                try
                {
                    // Accion values other than these three leave eventosAProcesar empty, so
                    // nothing is sent.
                    switch (ev.Presencia.Accion)
                    {
                        case SAPresencia.TipoPresencia.NuevaPresencia:
                            SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_2, "Nueva presencia con UUID " + ev.Presencia.UUIDInternoPresencia.ToString() + " con fecha " + ev.Presencia.FechaInicio.ToLongTimeString());
                            ev.Presencia.AsociarInfoTipoTrabajador(dc);
                            eventosAProcesar = _GestorPresencias.NuevaPresencia(dc, ev.Presencia, true);
                            break;
                        case SAPresencia.TipoPresencia.BajaPresencia:
                            // FechaFin.Value throws if the end date is null. The exception is
                            // caught below and logged, and none of the events are sent.
                            SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_2, "Cerrando presencia con UUID " + ev.Presencia.UUIDInternoPresencia.ToString() + " con fecha " + ev.Presencia.FechaFin.Value.ToLongTimeString());
                            ev.Presencia.AsociarInfoTipoTrabajador(dc);
                            eventosAProcesar = _GestorPresencias.CerrarPresenciaPorEvento(dc, ev);
                            break;
                        case SAPresencia.TipoPresencia.ActualizarPresencia:
                            SetEventoLog(FServicio_AlarmasResidenciales.TipoNivelLog.DEBUG_2, "Actualizando presencia con UUID " + ev.Presencia.UUIDInternoPresencia.ToString() + " con fecha " + ev.Presencia.FechaActualizacion.Value.ToLongTimeString());
                            ev.Presencia.AsociarInfoTipoTrabajador(dc);
                            eventosAProcesar = _GestorPresencias.ActualizarPresencia(dc, ev.Presencia);
                            break;
                    }

                    // Events are forwarded only after the presence manager has finished, in the
                    // order it returned them.
                    foreach (var evento in eventosAProcesar)
                    {
                        Servidor.EnviarEvento(this, evento);
                    }

                    return;
                }
                catch (Exception e)
                {
                    PGLog.LogError("Error procesando evento NewEventoPresencia", e);
                }
            }
        }
        #endregion

        /// <summary>
        /// Both codes are upper-cased, and then A–C become 2 and D–F become 3 while every other
        /// character is kept. For example, "1a3" and "123" both normalize to "123" and are equal,
        /// and so do "1D" and "13".
        /// </summary>
        static bool EsCodigoEquivalente(string codigo1, string codigo2)
        {
            string codigoNormalizado1 = "";
            string codigoNormalizado2 = "";

            codigo1 = codigo1.ToUpper();
            codigo2 = codigo2.ToUpper();

            for (int i = 0; i < codigo1.Length; i++)
            {
                if (codigo1[i] == 'A' || codigo1[i] == 'B' || codigo1[i] == 'C')
                    codigoNormalizado1 += "2";
                else if (codigo1[i] == 'D' || codigo1[i] == 'E' || codigo1[i] == 'F')
                    codigoNormalizado1 += "3";
                else
                    codigoNormalizado1 += codigo1[i].ToString();
            }

            for (int i = 0; i < codigo2.Length; i++)
            {
                if (codigo2[i] == 'A' || codigo2[i] == 'B' || codigo2[i] == 'C')
                    codigoNormalizado2 += "2";
                else if (codigo2[i] == 'D' || codigo2[i] == 'E' || codigo2[i] == 'F')
                    codigoNormalizado2 += "3";
                else
                    codigoNormalizado2 += codigo2[i].ToString();
            }

            return codigoNormalizado1.Equals(codigoNormalizado2);
        }
        static bool EsDeLocalizacion(Clases.AlarmaPendiente alarma, BDDataContext dc)
        {
            // Only origins of actor type 3 are looked up as resources. Any other origin, or a
            // resource ID with no row, is not a location alarm.
            if (alarma.Aviso.Origen.IDTipoActor != 3)
                return false;

            var recurso = dc.REC_Recursos.FirstOrDefault(x => x.ID == alarma.Aviso.Origen.ID);
            if (recurso == null)
                return false;

            // The listed resource types are the only ones treated as location resources.
            if (recurso.IDTipoRecurso == -100 ||
                recurso.IDTipoRecurso == -102 ||
                recurso.IDTipoRecurso == -101 ||
                recurso.IDTipoRecurso == -107)
                return true;
            return false;
        }
        private static bool EsParaConsola(Clases.AlarmaPendiente alarma, int idRecurso, BDDataContext dc)
        {
            // Rules are read in Orden order for this origin, zone and alarm type. The order
            // affects only when the loop stops, not the result.
            foreach (var regla in dc.SAT_ReglaAccionesDeAlama(alarma.Aviso.Origen.ID, alarma.Aviso.IDZona, (int)alarma.TipoAlarma).OrderBy(x => x.Orden))
            {
                if (regla.Configuracion != null)
                {
                    // Each rule's configuration is stored as serialized XML and deserialized into
                    // its list of alarm actions.
                    var listaAcciones = ((ConfiguracionAccionesAlarma)PGObjetoSerializableXML.Deserializar(regla.Configuracion.ToString()));

                    //comprobamos las acciones de retraso 0
                    foreach (var accion in listaAcciones.AccionesAlarma.Where(x => x.Retraso == 0 && x is AccionAlarma_EnviarConsolaEnfermera))
                    {
                        // Only immediate console actions (Retraso 0) count. The alarm is for this
                        // console if any of them lists idRecurso.
                        if ((accion as AccionAlarma_EnviarConsolaEnfermera).ConsolasEnfermera.Contains(idRecurso))
                            return true;
                    }
                }
            }
            return false;
        }
    }
}
