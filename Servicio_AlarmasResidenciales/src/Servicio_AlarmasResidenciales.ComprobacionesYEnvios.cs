/*
 * Does the alarm service's periodic work: it saves and restores pending-action state in XML files,
 * and it fires the delayed actions set up for each pending alarm. ComprobacionAcciones walks
 * _AlarmasPendientes under a lock and picks each unexecuted action whose delay has passed. It
 * routes that action by its runtime type to one of the Enviar* builders, which fill an event from
 * the alarm's notice and texts and pass it to EnviarEventoAServidor. _AlarmasPendientes is also
 * the lock object that guards the four pending collections written by SerializarPendientes and
 * read back by DeserializarPendientes. ComprobacionPeriodica runs its database checks in a fixed
 * order on one shared data context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PGNucleo;
using BD;
using Servicio_AlarmasResidenciales.Clases;
using PAComun;
using static PAComun.ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.EstadoConfiguracionAccesos;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.InformacionLogica;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases;

namespace Servicio_AlarmasResidenciales
{
    public partial class Servicio_AlarmasResidenciales : PGServicio
    {
        /// <summary>
        /// Attention tag table loaded from SAR_TagsAtencion.xml. It stays null when the file is
        /// missing or cannot be deserialized, so any code that reads it must allow for null.
        /// </summary>
        TablaAcceso _TarjetasAtencion = null;
        /// <summary>
        /// The table is cleared first, so a failed load leaves null instead of the table from an
        /// earlier load. Every exception from the read is swallowed.
        /// </summary>
        void DeserializarTarjetas()
        {
            _TarjetasAtencion = null;
            try
            {
                _TarjetasAtencion = (TablaAcceso)PGObjetoSerializableXML.DeserializarFichero(typeof(TablaAcceso), "SAR_TagsAtencion.xml");

            }
            catch
            {
            }
        }

        /// <summary>
        /// Counts runs of ComprobacionPeriodica and repeats every seven successful runs.
        /// </summary>
        int _Contador_ComprobacionPeriodica;


        /// <summary>
        /// Writes a snapshot of the four pending collections to SAR_AccionesPendientes.xml. The
        /// lock on _AlarmasPendientes stops DeserializarPendientes, which takes the same lock, from
        /// replacing the collections during the write. Exceptions from the write reach the caller,
        /// because nothing here catches them.
        /// </summary>
        void SerializarPendientes()
        {
            lock (_AlarmasPendientes)
            {
                Pendientes p = new Pendientes();
                p.Codificaciones = _CodificacionesPendientes;
                p.Atenciones = _AtencionesPendientes;
                p.Actividades = _AtencionTareasPendientes;
                p.HabitacionesTareas = _HabitacionesTareas;
                PGObjetoSerializableXML.SerializarAFichero(p, "SAR_AccionesPendientes.xml");
            }
        }
        
        /// <summary>
        /// The file is read outside the lock, and only the swap of the four collections happens
        /// under it, so they are replaced together. Any failure, such as a missing or malformed
        /// file, is swallowed and leaves the current collections as they were.
        /// </summary>
        void DeserializarPendientes()
        {
            try
            {
                Pendientes p = (Pendientes)PGObjetoSerializableXML.DeserializarFichero(typeof(Pendientes), "SAR_AccionesPendientes.xml");
                lock (_AlarmasPendientes)
                {
                    _CodificacionesPendientes = p.Codificaciones;
                    _AtencionesPendientes = p.Atenciones;
                    _AtencionTareasPendientes = p.Actividades;
                    _HabitacionesTareas = p.HabitacionesTareas;
                }
            }
            catch { }
        }

        void ComprobacionPeriodica()
        {
            try
            {
                // One data context is shared by the four checks and disposed when they finish.
                // They run in this order. An exception in any check skips the checks after it and
                // the counter update, and it is logged below with the service name.
                using (BDDataContext bd = new BDDataContext())
                {
                    ComprobarAccionesPendientes(bd);
                    ComprobarAccionesCaducadas(bd);
                    ComprobarLucesTareas();
                    CerrarPresenciasCaducadas(bd);
                }

                //En ciertas comprobaciones periódicas, hace falta lógica compleja, así que le metemos un contador:
                _Contador_ComprobacionPeriodica++;
                // The counter is incremented before this test. At 6 the increment gives 7, which
                // is greater than 6, so it goes back to 0; between resets it holds 1 to 6.
                if (_Contador_ComprobacionPeriodica > 6)
                {
                    _Contador_ComprobacionPeriodica = 0;
                }
            }
            catch (Exception ex)
            {
                PGLog.LogError("Error en servicio [" + Nombre + "]: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Fires the delayed actions of pending alarms. The whole walk, including every send, runs
        /// while the lock on _AlarmasPendientes is held.
        /// </summary>
        void ComprobacionAcciones()
        {
            try
            {
                lock (_AlarmasPendientes)
                {
                    // Only alarms that still have a pending action are considered. An alarm whose
                    // Acciones list is null is skipped below.
                    foreach (AlarmaPendiente alarma in _AlarmasPendientes.Where(x => x.AccionPendiente != null))
                    {
                        if (alarma.Acciones != null)
                        {
                            // Each action is handled at most once. Whichever branch runs below, it
                            // is marked Ejecutada as soon as its delay has passed.
                            foreach (ListaAcciones lAccion in alarma.Acciones.Where(x => x.Ejecutada == false))
                            {
                                // The delay counts from the alarm's last trigger and must be
                                // strictly exceeded. With Retraso 30 and UltimoDisparo at
                                // 12:00:00, the action is handled at 12:00:31 but not at 12:00:30.
                                // If UltimoDisparo moves later, actions not yet handled wait again
                                // from the new time.
                                if ((DateTime.Now - alarma.UltimoDisparo).TotalSeconds > lAccion.Accion.Retraso)
                                {
                                    bool ejecutar = false;
                                    // Actions not limited to triggered alarms run for any pending
                                    // type, and pending type 3 runs every action. A limited action
                                    // otherwise runs only when the pending type is 4 and Escuchada
                                    // is false. Any other combination leaves ejecutar false.
                                    if (lAccion.Accion.EjecutarSoloSiDisparada() == false || alarma.AccionPendiente.IDTipoAccion == 3)
                                    {//Siempre en ciertas acciones
                                        ejecutar = true;
                                    }
                                    else if (lAccion.Accion.EjecutarSoloSiDisparada() && alarma.Escuchada == false && alarma.AccionPendiente.IDTipoAccion == 4)
                                    {//Sólo si todavía no se ha atendido en ciertas acciones, y se ha aceptado (él o cualquier otro)
                                        ejecutar = true;
                                    }

                                    if (ejecutar == true)
                                    {
                                        try
                                        {
                                            // A new data context is opened for each action that
                                            // runs. It is used for the priority and resource
                                            // lookups and is passed to the Android and mobile
                                            // senders.
                                            BDDataContext dc = new BDDataContext();

                                            PAComun.ServicioAlarmas.AccionAlarma accion = lAccion.Accion;

                                            // The action is dispatched by runtime type, and the
                                            // first type that matches wins. An action of any other
                                            // type sends nothing but is still marked executed.
                                            if (accion is PAComun.ServicioAlarmas.AccionAlarma_LlamarTelefonos)
                                            {
                                                PAComun.ServicioAlarmas.AccionAlarma_LlamarTelefonos c = (PAComun.ServicioAlarmas.AccionAlarma_LlamarTelefonos)accion as PAComun.ServicioAlarmas.AccionAlarma_LlamarTelefonos;
                                                PAComun.ServicioTelefonia.EfectuarLlamada ll = new PAComun.ServicioTelefonia.EfectuarLlamada();
                                                // The alarm's call id is reused when it has one,
                                                // such as the id stored by the parallel call in
                                                // EnviarADispositivoMovil, so follow-up calls share
                                                // it. A new id made here is not stored on the alarm.
                                                if (alarma.IDLlamada != null){
                                                    ll.IDLlamada = alarma.IDLlamada.Value;
                                                }else{
                                                    ll.IDLlamada = Guid.NewGuid();
                                                }
                                                ll.Inicial = false;
                                                ll.Tipo = PAComun.ServicioTelefonia.EfectuarLlamada.TipoLlamada.LlamadaAlarma;
                                                ll.IDAviso = alarma.Aviso.IDAviso;
                                                // The spoken text uses the short text and falls back
                                                // to the notice text when the short text is null or
                                                // empty. The full notice text always goes in
                                                // TextoLargo.
                                                if (string.IsNullOrEmpty(alarma.TextoCorto))
                                                {
                                                    ll.TextoLlamada = alarma.Aviso.Texto;
                                                }else{
                                                    ll.TextoLlamada = alarma.TextoCorto;
                                                }
                                                ll.TextoMedio = alarma.TextoMedio;
                                                ll.TextoLargo = alarma.Aviso.Texto;
                                                ll.ExtensionOrigen = alarma.ExtensionOrigen;
                                                ll.LineaOrigen = alarma.LineaOrigen;
                                                ll.SinAudio = alarma.SinAudio;
                                                ll.GuidAlarma = alarma.GuidAlarma;
                                                // The priority comes from the SBA_TipoAlarmas row
                                                // whose ID equals the numeric alarm type. When no
                                                // row matches, the call gets priority 0.
                                                SBA_TipoAlarma tipo = dc.SBA_TipoAlarmas.FirstOrDefault(x => x.ID == (int)alarma.TipoAlarma);
                                                ll.PrioridadLlamada = tipo == null ? 0 : tipo.Prioridad;
                                                ll.Extensiones = new List<PAComun.ServicioTelefonia.EfectuarLlamada.ExtensionLlamada>();
                                                // One extension is added per number on the action.
                                                // An empty Telefonos list still sends the call
                                                // event, with no extensions.
                                                foreach (string tl in c.Telefonos)
                                                {
                                                    ll.Extensiones.Add(new PAComun.ServicioTelefonia.EfectuarLlamada.ExtensionLlamada(tl, false));
                                                }
                                                EnviarEventoAServidor(this, ll);

                                            }else if (accion is PAComun.ServicioAlarmas.AccionAlarma_LlamarATodosLosTelefonos){
                                                // Builds the call the same way as the branch above,
                                                // but the numbers are collected from resources in
                                                // the database.
                                                PAComun.ServicioTelefonia.EfectuarLlamada ll = new PAComun.ServicioTelefonia.EfectuarLlamada();
                                                if (alarma.IDLlamada != null){
                                                    ll.IDLlamada = alarma.IDLlamada.Value;
                                                }else{
                                                    ll.IDLlamada = Guid.NewGuid();
                                                }
                                                ll.Inicial = false;
                                                ll.Tipo = PAComun.ServicioTelefonia.EfectuarLlamada.TipoLlamada.LlamadaAlarma;
                                                ll.IDAviso = alarma.Aviso.IDAviso;
                                                if (string.IsNullOrEmpty(alarma.TextoCorto)){
                                                    ll.TextoLlamada = alarma.Aviso.Texto;
                                                }else{
                                                    ll.TextoLlamada = alarma.TextoCorto;
                                                }
                                                ll.TextoMedio = alarma.TextoMedio;
                                                ll.TextoLargo = alarma.Aviso.Texto;
                                                ll.ExtensionOrigen = alarma.ExtensionOrigen;
                                                ll.LineaOrigen = alarma.LineaOrigen;
                                                ll.SinAudio = alarma.SinAudio;
                                                ll.GuidAlarma = alarma.GuidAlarma;
                                                SBA_TipoAlarma tipo = dc.SBA_TipoAlarmas.FirstOrDefault(x => x.ID == (int)alarma.TipoAlarma);
                                                ll.PrioridadLlamada = tipo == null ? 0 : tipo.Prioridad;
                                                ll.Extensiones = new List<PAComun.ServicioTelefonia.EfectuarLlamada.ExtensionLlamada>();
                                                //Telefonos del centro
                                                foreach (REC_Recurso rc in dc.REC_Recursos.Where(x => x.IDTipoRecurso == (int)Recurso.TipoRecurso.TelefonoDelCentro && x.IDTipoEstadoRecurso == (int)Recurso.TipoEstado.Activo).ToList())
                                                {
                                                    // Only active centre-phone resources are read. A
                                                    // resource whose configuration is not a
                                                    // Dispositivo_Telefonico, or whose number is empty,
                                                    // is skipped.
                                                    PAComun.ConfiguracionRecursosXML.Dispositivo_Telefonico tfInfo = ExtensionBD.LeerConfiguracion(rc) as PAComun.ConfiguracionRecursosXML.Dispositivo_Telefonico;
                                                    if (tfInfo != null && string.IsNullOrEmpty(tfInfo.Telefono) == false)
                                                    {
                                                        ll.Extensiones.Add(new PAComun.ServicioTelefonia.EfectuarLlamada.ExtensionLlamada(tfInfo.Telefono, false));
                                                    }
                                                }
                                                //Telefonos de móviles
                                                PAComun.ServicioTelefonia.EfectuarLlamadaCrearDireccionP2P p2p = new PAComun.ServicioTelefonia.EfectuarLlamadaCrearDireccionP2P();
                                                p2p.ListaExtensionesACrear = new List<string>();
                                                // Mobile-device resources are read whatever their
                                                // state. Those with RealizarLlamadaP2P go into the
                                                // P2P request, and the rest are dialled directly
                                                // along with the centre phones.
                                                foreach (REC_Recurso rc in dc.REC_Recursos.Where(x => x.IDTipoRecurso == (int)Recurso.TipoRecurso.DispositivoMovil).ToList())
                                                {
                                                    PAComun.ConfiguracionRecursosXML.DispositivoMovil dM = ExtensionBD.LeerConfiguracion(rc) as PAComun.ConfiguracionRecursosXML.DispositivoMovil;
                                                    if (dM != null && string.IsNullOrEmpty(dM.Telefono) == false)
                                                    {
                                                        if (dM.RealizarLlamadaP2P)
                                                        {
                                                            p2p.ListaExtensionesACrear.Add(dM.Telefono);
                                                        }
                                                        else
                                                        {
                                                            ll.Extensiones.Add(new PAComun.ServicioTelefonia.EfectuarLlamada.ExtensionLlamada(dM.Telefono, false));
                                                        }
                                                    }
                                                }
                                                // When there is any P2P number, the call goes only
                                                // inside the P2P request as EventoEfectuarLlamada.
                                                // Otherwise it is sent directly, even with no
                                                // extensions. Example: one centre phone plus one P2P
                                                // mobile gives a single P2P event whose call lists
                                                // only the centre phone.
                                                if (p2p.ListaExtensionesACrear.Count > 0)
                                                {
                                                    p2p.EventoEfectuarLlamada = ll;
                                                    EnviarEventoAServidor(this, p2p);
                                                }
                                                else
                                                {
                                                    EnviarEventoAServidor(this, ll);
                                                }
                                            }
                                            else if (accion is PAComun.ServicioAlarmas.AccionAlarma_EnviarSMS){
                                                EnviarSMS(alarma, accion as PAComun.ServicioAlarmas.AccionAlarma_EnviarSMS);
                                            }
                                            else if (accion is PAComun.ServicioAlarmas.AccionAlarma_EnviarAPCCliente){
                                                EnviarAPC(alarma, accion as PAComun.ServicioAlarmas.AccionAlarma_EnviarAPCCliente);
                                            }
                                            else if (accion is PAComun.ServicioAlarmas.AccionAlarma_EnviarEmail){
                                                EnviarEmail(alarma, accion as PAComun.ServicioAlarmas.AccionAlarma_EnviarEmail);
                                            }
                                            else if (accion is PAComun.ServicioAlarmas.AccionAlarma_EnviarADisplay){
                                                EnviarADisplay(alarma, accion as PAComun.ServicioAlarmas.AccionAlarma_EnviarADisplay);
                                            }
                                            else if (accion is PAComun.ServicioAlarmas.AccionAlarma_EnviarBusca){
                                                EnviarABusca(alarma, accion as PAComun.ServicioAlarmas.AccionAlarma_EnviarBusca);
                                            }
                                            else if (accion is PAComun.ServicioAlarmas.AccionAlarma_EnviarConsolaEnfermera){
                                                EnviarAConsolaEnfermera(alarma, accion as PAComun.ServicioAlarmas.AccionAlarma_EnviarConsolaEnfermera);
                                            }
                                            else if (accion is PAComun.ServicioAlarmas.AccionAlarma_EnviarDispositivoAndroid){
                                                // The Android sender gets null as accionPendiente,
                                                // so the id it sends comes from this alarm's own
                                                // pending action, which the filter above guarantees
                                                // is present.
                                                EnviarADispositivoAndroid(alarma, accion as PAComun.ServicioAlarmas.AccionAlarma_EnviarDispositivoAndroid, dc, null);
                                            }
                                            else if (accion is PAComun.ServicioAlarmas.AccionAlarma_EnviarDispositivoMovil){
                                                // The mobile sender gets the last action taken as a
                                                // one-item list, or an empty list when there is
                                                // none. It also gets the alarm's pending action and
                                                // true, which allows the parallel call.
                                                EnviarADispositivoMovil(alarma, accion as PAComun.ServicioAlarmas.AccionAlarma_EnviarDispositivoMovil, dc, alarma.UltimaAccionRealizada != null ? new List<PAComun.SistemaAvisos.SAAccion_Realizada>() { alarma.UltimaAccionRealizada } : new List<PAComun.SistemaAvisos.SAAccion_Realizada>(), alarma.AccionPendiente, true);
                                            }
                                        }
                                        catch { }
                                    }
                                    // This line is reached whether the action ran, was skipped by
                                    // the rules above, or threw inside the empty catch. No action
                                    // is ever retried.
                                    lAccion.Ejecutada = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                PGLog.LogError("Error en servicio [" + Nombre + "]: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Builds one email event for all the addresses on the action. The centre name is read from
        /// the database configuration on each call. The body is HTML lines with the notice date,
        /// the centre and the notice text.
        /// </summary>
        void EnviarEmail(AlarmaPendiente alarma, PAComun.ServicioAlarmas.AccionAlarma_EnviarEmail accion)
        {
            PAComun.Clases.Areas.Servicios.Servicio_NotificacionDeInformes.Eventos.Evento_EnviarEmail a = new PAComun.Clases.Areas.Servicios.Servicio_NotificacionDeInformes.Eventos.Evento_EnviarEmail();
            PGConfiguracionNucleo config = PGConfiguracionNucleo.DeBD();
            a.Asunto = "QUALETO: Notificación de alarma";
            a.Destinos = new List<string>();
            // AddRange throws on a null EMails list. When called from ComprobacionAcciones, that
            // exception is swallowed and the action still counts as executed.
            a.Destinos.AddRange(accion.EMails);
            a.Cuerpo = "- <B>Fecha:</B> " + alarma.Aviso.FechaCreacion + "<br/>";
            a.Cuerpo += "- <B>Centro:</B> " + config.NombreCentro + "<br/>";
            a.Cuerpo += "- <B>Alarma:</B> " + alarma.Aviso.Texto + "<br/>";
            EnviarEventoAServidor(this, a);
        }

        static void EnviarAPC(AlarmaPendiente alarma, PAComun.ServicioAlarmas.AccionAlarma_EnviarAPCCliente accion)
        {
        }

        /// <summary>
        /// Sends one SMS event per number on the action, all with the same text. The configuration
        /// is read once, before the loop, and an empty number list sends nothing.
        /// </summary>
        void EnviarSMS(AlarmaPendiente alarma, PAComun.ServicioAlarmas.AccionAlarma_EnviarSMS accion)
        {
            PGConfiguracionNucleo config = PGConfiguracionNucleo.DeBD();
            foreach (string tlf in accion.Telefonos)
            {
                PAComun.ServicioEnvioSMS.EnviarSMS ob = new PAComun.ServicioEnvioSMS.EnviarSMS();
                ob.Texto = "QUALETO:" + alarma.Aviso.FechaCreacion + ". Notificación de alarma en centro " + config.NombreCentro + ":" + alarma.Aviso.Texto;
                ob.NumeroDestino = tlf;
                ob.Tipo = PAComun.ServicioEnvioSMS.EnviarSMS.TipoSMS.Alarma;
                ob.GuidAlarma = alarma.GuidAlarma;
                EnviarEventoAServidor(this, ob);
            }
        }

        /// <summary>
        /// IDAviso.Value throws when the notice has no id. When called from ComprobacionAcciones,
        /// that exception is swallowed and no display event is sent.
        /// </summary>
        void EnviarADisplay(AlarmaPendiente alarma, PAComun.ServicioAlarmas.AccionAlarma_EnviarADisplay accion)
        {
            PAComun.ServicioAlarmas.NotificarAlarmaEnDisplay n = new PAComun.ServicioAlarmas.NotificarAlarmaEnDisplay();
            n.IDZona = alarma.Aviso.IDZona;
            n.IDAviso = alarma.Aviso.IDAviso.Value;
            n.TextoAlarma = alarma.Aviso.Texto;
            n.TextoMedio = alarma.TextoMedio;
            n.TextoCorto = alarma.TextoCorto;
            n.IDDisplays = accion.Displays;
            n.GuidAlarma = alarma.GuidAlarma;
            EnviarEventoAServidor(this, n);
        }

        /// <summary>
        /// Works the same way as the display notification, but targets the pagers on the action. It
        /// also depends on the notice having an id.
        /// </summary>
        void EnviarABusca(AlarmaPendiente alarma, PAComun.ServicioAlarmas.AccionAlarma_EnviarBusca accion)
        {
            PAComun.ServicioAlarmas.NotificarAlarmaEnBusca n = new PAComun.ServicioAlarmas.NotificarAlarmaEnBusca();
            n.IDZona = alarma.Aviso.IDZona;
            n.IDAviso = alarma.Aviso.IDAviso.Value;
            n.TextoAlarma = alarma.Aviso.Texto;
            n.TextoMedio = alarma.TextoMedio;
            n.TextoCorto = alarma.TextoCorto;
            n.IDBuscas = accion.Buscas;
            n.GuidAlarma = alarma.GuidAlarma;
            EnviarEventoAServidor(this, n);
        }

        /// <summary>
        /// Nothing is sent when the alarm has EjecutarAcciones set to false, whatever the action
        /// holds.
        /// </summary>
        void EnviarADispositivoAndroid(AlarmaPendiente alarma, PAComun.ServicioAlarmas.AccionAlarma_EnviarDispositivoAndroid accion, BDDataContext dc, PAComun.SistemaAvisos.SAAccion_Pendiente accionPendiente)
        {
            if (alarma.EjecutarAcciones == false)
            {
                return;
            }
            PAComun.ServicioAlarmas.NotificarAlarmaEnDispositivoAndroid n = new PAComun.ServicioAlarmas.NotificarAlarmaEnDispositivoAndroid();
            // When a pending action is available, the value sent as IDAviso is a trigger id
            // (DisparoAviso.IDDisparoAviso), taken first from the argument and then from the
            // alarm. Only when neither exists does it fall back to the notice id.
            if (accionPendiente != null)
            {
                n.IDAviso = accionPendiente.DisparoAviso.IDDisparoAviso;
            }
            else if(alarma.AccionPendiente != null){
                n.IDAviso = alarma.AccionPendiente.DisparoAviso.IDDisparoAviso;
            }
            else{
                n.IDAviso = alarma.Aviso.IDAviso.Value;
            }
            // A null action targets every Android resource and sends no event when there are none.
            // With an action, its own device list is used.
            if (accion == null)
            {
                List<REC_Recurso> recs = dc.REC_Recursos.Where(x => x.IDTipoRecurso == (int)PAComun.Clases.Areas.Servicios.Servicio_DispositivosServidor.ConfiguracionRecursos.Recurso.TipoRecurso.Android).ToList();
                if (recs.Count == 0)
                {
                    return;
                }
                n.IDDispositivos = recs.Select(x => x.ID).ToList();
            }
            else
            {
                n.IDDispositivos = accion.Dispositivos;
            }
            n.GuidAlarma = alarma.GuidAlarma;
            EnviarEventoAServidor(this, n);
        }

        /// <summary>
        /// Sends a mobile notification and, if the action asks for it, a call to the same devices.
        /// </summary>
        void EnviarADispositivoMovil(AlarmaPendiente alarma, PAComun.ServicioAlarmas.AccionAlarma_EnviarDispositivoMovil accion, BDDataContext dc, List<PAComun.SistemaAvisos.SAAccion_Realizada> listaAccionesRealizadas, PAComun.SistemaAvisos.SAAccion_Pendiente accionPendiente, bool hacerLlamada)
        {
            PAComun.ServicioAlarmas.NotificarAlarmaEnDispositivoMovil notif = new PAComun.ServicioAlarmas.NotificarAlarmaEnDispositivoMovil();
            notif.Aviso = alarma.Aviso;
            notif.GuidAlarma = alarma.GuidAlarma;
            notif.AccionesRealizadas = listaAccionesRealizadas;
            // Precedence for DisparoAviso: the alarm's pending action first, then the first action
            // taken, then the argument. The argument's value survives only when the alarm has no
            // pending action and the list is empty. The list must not be null in that case,
            // because its Count is read.
            if (accionPendiente != null)
            {
                notif.AccionPendiente = accionPendiente;
                notif.DisparoAviso = accionPendiente.DisparoAviso;
            }
            if (alarma.AccionPendiente != null)
            {
                notif.DisparoAviso = alarma.AccionPendiente.DisparoAviso;
            }
            else if(listaAccionesRealizadas.Count > 0){
                notif.DisparoAviso = listaAccionesRealizadas.First().DisparoAviso;
            }
            // A null action targets every Movil resource with both flags false, and returns with
            // no event when there are none. Device ids always travel as strings.
            if (accion == null)
            {
                List<REC_Recurso> recs = dc.REC_Recursos.Where(x => x.IDTipoRecurso == (int)PAComun.Clases.Areas.Servicios.Servicio_DispositivosServidor.ConfiguracionRecursos.Recurso.TipoRecurso.Movil).ToList();
                if (recs.Count == 0)
                {
                    return;
                }
                notif.IDDispositivos = recs.Select(x => x.ID.ToString()).ToList();
                notif.NotificacionSonora = notif.NotificacionVisual = false;
            }
            else
            {
                notif.IDDispositivos = accion.Dispositivos.Select(x => x.ToString()).ToList();
                // Each notification kind maps onto the two flags. Nada, and any value not listed,
                // clears both.
                switch (accion.Notificacion)
                {
                    case PAComun.Clases.Areas.Servicios.Servicio_NotificacionDispositivosMoviles.ConfiguracionServicio.ServicioNotificacionMovil.TipoNotificacion.Sonido:
                        notif.NotificacionSonora = true;
                        notif.NotificacionVisual = false;
                        break;
                    case PAComun.Clases.Areas.Servicios.Servicio_NotificacionDispositivosMoviles.ConfiguracionServicio.ServicioNotificacionMovil.TipoNotificacion.NotificacionVisual:
                        notif.NotificacionSonora = false;
                        notif.NotificacionVisual = true;
                        break;
                    case PAComun.Clases.Areas.Servicios.Servicio_NotificacionDispositivosMoviles.ConfiguracionServicio.ServicioNotificacionMovil.TipoNotificacion.Ambos:
                        notif.NotificacionSonora = notif.NotificacionVisual = true;
                        break;
                    case PAComun.Clases.Areas.Servicios.Servicio_NotificacionDispositivosMoviles.ConfiguracionServicio.ServicioNotificacionMovil.TipoNotificacion.Nada:
                    default:
                        notif.NotificacionSonora = notif.NotificacionVisual = false;
                        break;
                }
            }
            // The notification is always sent before any call is attempted.
            EnviarEventoAServidor(this, notif);
            //Enviar una llamada en paralelo
            if (accion != null && accion.LlamarDispositivo && hacerLlamada)
            {
                // A call needs an action with LlamarDispositivo set and hacerLlamada true, so the
                // null-action path never calls.
                PAComun.ServicioTelefonia.EfectuarLlamada ll = new PAComun.ServicioTelefonia.EfectuarLlamada();
                ll.IDLlamada = Guid.NewGuid();
                // The new call id is stored on the alarm before anything is sent, so this alarm's
                // later phone-call actions reuse it. It is stored even when no call event ends up
                // being sent.
                alarma.IDLlamada = ll.IDLlamada;
                ll.Inicial = true;
                ll.Tipo = PAComun.ServicioTelefonia.EfectuarLlamada.TipoLlamada.LlamadaAlarma;
                ll.IDAviso = alarma.Aviso.IDAviso;
                if (string.IsNullOrEmpty(alarma.TextoCorto))
                {
                    ll.TextoLlamada = alarma.Aviso.Texto;
                }
                else
                {
                    ll.TextoLlamada = alarma.TextoCorto;
                }
                ll.TextoMedio = alarma.TextoMedio;
                ll.TextoLargo = alarma.Aviso.Texto;
                ll.ExtensionOrigen = alarma.ExtensionOrigen;
                ll.LineaOrigen = alarma.LineaOrigen;
                ll.SinAudio = alarma.SinAudio;
                ll.GuidAlarma = alarma.GuidAlarma;
                SBA_TipoAlarma tipo = dc.SBA_TipoAlarmas.FirstOrDefault(x => x.ID == (int)alarma.TipoAlarma);
                ll.PrioridadLlamada = tipo == null ? 0 : tipo.Prioridad;
                ll.Extensiones = new List<PAComun.ServicioTelefonia.EfectuarLlamada.ExtensionLlamada>();

                //Telefonos de móviles
                PAComun.ServicioTelefonia.EfectuarLlamadaCrearDireccionP2P p2p = new PAComun.ServicioTelefonia.EfectuarLlamadaCrearDireccionP2P();
                p2p.ListaExtensionesACrear = new List<string>();
                // Only DispositivoMovil resources whose id, as a string, is in the notification's
                // device list are dialled. Those flagged for P2P go into the P2P request instead
                // of the call.
                foreach (REC_Recurso rc in dc.REC_Recursos.Where(x => x.IDTipoRecurso == (int)Recurso.TipoRecurso.DispositivoMovil).Where(x => notif.IDDispositivos.Contains(x.ID.ToString())).ToList())
                {
                    PAComun.ConfiguracionRecursosXML.DispositivoMovil dM = ExtensionBD.LeerConfiguracion(rc) as PAComun.ConfiguracionRecursosXML.DispositivoMovil;
                    if (dM != null && string.IsNullOrEmpty(dM.Telefono) == false)
                    {
                        if (dM.RealizarLlamadaP2P)
                        {
                            p2p.ListaExtensionesACrear.Add(dM.Telefono);
                        }
                        else
                        {
                            ll.Extensiones.Add(new PAComun.ServicioTelefonia.EfectuarLlamada.ExtensionLlamada(dM.Telefono, false));
                        }
                    }
                }

                // Unlike the call-all branch in ComprobacionAcciones, a direct call is sent only
                // when it has at least one extension. When there are P2P numbers, the call goes
                // inside the P2P request.
                if (p2p.ListaExtensionesACrear.Count > 0)
                {
                    p2p.EventoEfectuarLlamada = ll;
                    EnviarEventoAServidor(this, p2p);
                }
                else
                {
                    if (ll.Extensiones.Count > 0)
                    {
                        EnviarEventoAServidor(this, ll);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the nurse consoles on the action the notice, its priority and creation date, and a
        /// state derived from the pending action.
        /// </summary>
        void EnviarAConsolaEnfermera(AlarmaPendiente alarma, PAComun.ServicioAlarmas.AccionAlarma_EnviarConsolaEnfermera accion)
        {
            PAComun.ServicioAlarmas.NotificarAlarmaEnConsolaEnfermera d = new PAComun.ServicioAlarmas.NotificarAlarmaEnConsolaEnfermera();
            d.IDZona = alarma.Aviso.IDZona;
            d.IDAviso = alarma.Aviso.IDAviso.Value;
            d.TextoAlarma = alarma.Aviso.Texto;
            d.TextoMedio = alarma.TextoMedio;
            d.TextoCorto = alarma.TextoCorto;
            d.PrioridadAlarma = alarma.Aviso.Prioridad;
            // The client id is set only when the notice reference is a person. Any exception while
            // reading the reference, such as one from a missing reference, leaves it null.
            try
            {
                d.IDCliente = alarma.Aviso.Referencia.EsPersona ? alarma.Aviso.Referencia.ID : (int?)null;
            }
            catch (Exception)
            {
                d.IDCliente = null;
            }
            d.FechaDisparo = alarma.Aviso.FechaCreacion;
            d.IDConsolas = accion.ConsolasEnfermera;
            // The state starts as SinAtender and changes only for the pending-action types in the
            // switch.
            d.IDEstado = (int)Call.EstadoAlarma.SinAtender;
            if (alarma.AccionPendiente != null)
            {
                // Aceptar and Atender also take their date from UltimaAccionRealizada, which must
                // be set for those types. Any other type keeps SinAtender. Example: a pending
                // Atender whose last action was at 10:05 sends state Atendida with FechaAtencion
                // 10:05.
                switch (alarma.AccionPendiente.IDTipoAccion)
                {
                    case (int)BD.LogicaDatos.SAAccion_Pendiente.TipoAccion.NoDisponible:
                        d.IDEstado = (int)Call.EstadoAlarma.SinAtender;
                        break;
                    case (int)BD.LogicaDatos.SAAccion_Pendiente.TipoAccion.Aceptar:
                        d.FechaAceptacion = alarma.UltimaAccionRealizada.Fecha;
                        d.IDEstado = (int)Call.EstadoAlarma.Aceptada;
                        break;
                    case (int)BD.LogicaDatos.SAAccion_Pendiente.TipoAccion.Atender:
                        d.FechaAtencion = alarma.UltimaAccionRealizada.Fecha;
                        d.IDEstado = (int)Call.EstadoAlarma.Atendida;
                        break;
                }
            }
            d.GuidAlarma = alarma.GuidAlarma;
            EnviarEventoAServidor(this, d);
        }
    }
}
