/*
 * Routes every event the line controller receives to the line, terminal or list it concerns, then
 * forwards the same event to the lines themselves. `OnEventoRecibido` is a single chain of type
 * tests. Each branch finds its target in the analog lines (`_Lineas`/`Lineas`), the IP lines
 * (`_LineasIP`) or the `REC_Recursos` table, and then calls that target. Call requests are kept in
 * three shared lists: `_LlamadasPendientes`, `_LlamadasEnCurso` and `_LlamadasAlarmaPendientes`.
 * Teleprogramming, firmware and data-flash jobs share `_ListaTeleprogramaciones`. Each list is
 * locked while it is read or changed. Query branches reply through
 * `Servicio.Servidor.EnviarEvento`, copying the request GUID into `Referencia`. Any early `return`
 * also skips the forwarding loops at the end of the method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BD;
using PAComun;
using PGNucleo;
using Servicio_Telefonia.Drivers_Lineas;
using Servicio_Telefonia.IP;
using Servicio_Telefonia.PeticionesHistorico.Eventos;

namespace Servicio_Telefonia
{
    /// <summary>
    /// Clase de control de líneas.
    /// </summary>
    public partial class ATControlLineas
    {
        /// <summary>
        /// Evento recibido.
        /// </summary>
        /// <param name="evento"></param>
        internal void OnEventoRecibido(PGEvento evento)
        {
            // comprobamos que no sea nulo
            if (evento == null)
                return;

            // Fin de procesamiento de una petición de histórico
            if (evento is EventoFinPeticionHistorico)
            {
                // History requests end here. The terminal is located by `IDServicioPeticion`, not
                // by `Numero` or `Telefono`, so it must match the id the request was started with.
                EventoFinPeticionHistorico finProcesamiento = (EventoFinPeticionHistorico)evento;

                // `FirstOrDefault` may return null. The following `is` test is false for null, so
                // an unknown id does nothing in this branch and still reaches the forwarding
                // loops.
                LineaFenbeniaIP terminal = _LineasIP.FirstOrDefault(x => x.IDServicioPeticion == finProcesamiento.IdTerminal);
                
                if (terminal is LineaFenbeniaTerminalIP)
                {
                    // When the request produced zero records, the terminal is first told there is
                    // no information. `FinalizadoProcesamientoPeticionHistorico` then runs in both
                    // cases, so the "no information" notice always comes before the end notice.
                    if ((evento as PeticionesHistorico.Eventos.EventoFinPeticionHistorico).NumRegistrosPeticion == 0)
                    {
                        (terminal as LineaFenbeniaTerminalIP).NotificarNoInformacionPeticionHistorico(finProcesamiento.IdPeticion);
                    }

                    (terminal as LineaFenbeniaTerminalIP).FinalizadoProcesamientoPeticionHistorico(finProcesamiento.IdPeticion);
                }


            }
            

            // Información de alarma de terminal a enviar por protocolo B
            else if (evento is EventoInformacionAlarma)
            {
                // The alarm information carries the terminal id that is compared with `Numero`
                // below.
                EventoInformacionAlarma informacionAlarma = (EventoInformacionAlarma)evento;


                // Terminals are matched by Numero here, not by Telefono. Only
                // LineaFenbeniaTerminalIP lines can forward the alarm information.
                LineaFenbeniaIP terminal = _LineasIP.FirstOrDefault(x => x.Numero == informacionAlarma.IdTerminal);

                // A null result or a plain `LineaFenbeniaIP` fails this test, and the information
                // is dropped without any reply.
                if (terminal is LineaFenbeniaTerminalIP)
                {
                    (terminal as LineaFenbeniaTerminalIP).EnviarInformacionAlarma(informacionAlarma);
                }

            }
            
            // Información tarea
            else if (evento is EventoInformacionTarea)
            {
                // Task information follows the same pattern as alarm information: the terminal is
                // matched by `Numero` and handled only when it is a `LineaFenbeniaTerminalIP`.
                EventoInformacionTarea informacionTarea = (EventoInformacionTarea)evento;

                // If no IP line has this `Numero`, the task information is not sent anywhere,
                // apart from the general forwarding at the end of the method.
                LineaFenbeniaIP terminal = _LineasIP.FirstOrDefault(x => x.Numero == informacionTarea.IdTerminal);

                if (terminal is LineaFenbeniaTerminalIP)
                {
                    (terminal as LineaFenbeniaTerminalIP).EnviarInformacionTarea(informacionTarea);
                }
            }

            // Evento que llega cuando me piden sustituir una llamada
            else if (evento is PAComun.SistemaAvisos.SAEvento_NuevaAccionPendiente)
            {
                // A new pending action on an aviso can cancel that aviso's queued calls.
                var eventoNuevaAccion = evento as PAComun.SistemaAvisos.SAEvento_NuevaAccionPendiente;
                // Without an `Aviso` there is no `IDAviso` to match against, so the method returns
                // at once. The lines therefore never receive this event through the forwarding
                // loops at the end.
                if (eventoNuevaAccion.Aviso == null)
                    return;

                // Only action types 4 and 3 clear calls. Any other action type leaves
                // `_LlamadasPendientes` untouched but still falls through to the forwarding loops.
                if (eventoNuevaAccion.AccionPendiente.IDTipoAccion == 4 || eventoNuevaAccion.AccionPendiente.IDTipoAccion == 3)
                {
                    // borramos todas las llamadas de la alarma
                    lock (_LlamadasPendientes)
                    {
                        // `ToList` takes a snapshot of the matching entries first. Removing items
                        // from a `List` while the `Where` is still enumerating it would throw
                        // `InvalidOperationException`. Calls already moved to `_LlamadasEnCurso`
                        // are not touched here.
                        foreach (LlamadaPendiente l in _LlamadasPendientes.Where(x => x.IDAviso == eventoNuevaAccion.Aviso.IDAviso).ToList())
                            _LlamadasPendientes.Remove(l);
                    }
                }
            }

            else if (evento is PAComun.Clases.EventoRecargarConfiguracionTerminal)
            {
                // The resource id of a configuration-reload request is compared with each IP
                // line's `Numero`.
                var eventoRecargar = evento as PAComun.Clases.EventoRecargarConfiguracionTerminal;

                LineaFenbeniaIP linea = _LineasIP.FirstOrDefault(x => x.Numero == eventoRecargar.IDRecurso);

                // An unknown resource returns from the method, so no line receives this event
                // through the forwarding loops at the end.
                if (linea == null)
                    return;
                
                // Only `LineaFenbeniaTerminalIP` can reload its configuration. Other IP line types
                // with the same number ignore the request here.
                if (linea is LineaFenbeniaTerminalIP)
                {
                    (linea as LineaFenbeniaTerminalIP).RecargarConfiguracion();
                }
            }
            
            // Alarmas terminales
            else if (evento is PAComun.ServicioTelefonia.Eventos.PGEventoFinAlarmaTerminalExt)
            {
                // Ending a terminal alarm uses two lookups that depend on the resource type found
                // in the database. IP terminal types are hung up on their IP line. Type -5 is hung
                // up on the analog line that owns its extension.
                var accion = evento as PAComun.ServicioTelefonia.Eventos.PGEventoFinAlarmaTerminalExt;
                // buscamos el terminal en la BD

                using (BDDataContext dbn = new BDDataContext())
                {
                    // The first lookup accepts only resource types -44, -500 and -516. A resource
                    // of any other type leaves `r` null and moves to the second lookup.
                    REC_Recurso r = dbn.REC_Recursos.FirstOrDefault(x => x.ID == accion.IdTerminal && (x.IDTipoRecurso == -44 ||
                        x.IDTipoRecurso == -500 ||
                        x.IDTipoRecurso == -516));
                    // Si es por IP lo mandamos a la cola de ese terminal
                    if (r != null)
                    {
                        // Only an IP line in `Reposo` that claims this terminal id is used. If the
                        // terminal's line is busy, or no line claims the id, the alarm end is not
                        // applied.
                        LineaFenbeniaIP terminal = _LineasIP.FirstOrDefault(x => x.Reposo && x.SoyTerminal(accion.IdTerminal));
                        if (terminal != null)
                        {
                            // The hang-up runs at once (the queue flag is false), and the alarm id
                            // is passed as text in the parameter argument.
                            terminal.EjecutarAccionAlarma(r, PAComun.ServicioTelefonia.NotificarAccionAlarmaTerminal.TipoAccion.Colgar, false, accion.IdAlarma.ToString());
                        }
                    }
                    else
                    {
                        // The second lookup matches the same id only with type -5. Any other
                        // resource type returns, which also skips the final forwarding.
                        r = dbn.REC_Recursos.FirstOrDefault(x => x.ID == accion.IdTerminal && (x.IDTipoRecurso == -5));

                        if (r == null)
                            return;

                        // Si es por relé se corta en la línea
                        var cfg = ExtensionBD.LeerConfiguracion(r) as PAComun.ConfiguracionRecursosXML.Terminal;
                        // The phone number is read from the resource's XML configuration. It is
                        // the extension used to find the owning analog line.
                        string extension = (cfg as PAComun.ConfiguracionRecursosXML.Dispositivo_Telefonico).Telefono;

                        // `_Lineas` is locked while it is searched and the line is hung up, so the
                        // list cannot change between the lookup and `Colgar`.
                        lock (_Lineas)
                        {
                            // The first line that answers `SoyTerminal` for the extension wins.
                            // Returning from inside the `lock` releases it as normal.
                            ATLinea linea = _Lineas.FirstOrDefault(x => x.SoyTerminal(extension));

                            if (linea == null)
                                return;

                            // Only LineaFenbenia lines can be hung up from here. Other line types
                            // that own the extension are left as they are.
                            if (!(linea is LineaFenbenia))
                                return;

                            (linea as LineaFenbenia).Colgar();
                        }
                    }
                }
            }
            
            // Si me piden efectuar una llamada, genero una llamada pendiente 
            else if (evento is PAComun.ServicioTelefonia.EfectuarLlamada)
            {
                
                // A call request can produce, for each destination extension, a queued call, a
                // call placed at once, or, when nothing is handled, a rejection.
                var eRecibido = evento as PAComun.ServicioTelefonia.EfectuarLlamada;
                // `cogida` becomes true in every path of the extension loop. It stays false only
                // when `Extensiones` is empty, which is the case the rejection block after the
                // loop handles.
                bool cogida = false;

                // si viene el campo de extensión de origen informado, comprobamos que la línea tiene esa extensión
                if (!string.IsNullOrEmpty(eRecibido.ExtensionOrigen))
                {
                    // When an origin extension is given, it is checked against the line that
                    // claims it. This guard looks only at `LineaFenbenia` lines.
                    ATLinea lineaExt = Lineas.FirstOrDefault(x => x.SoyTerminal(eRecibido.ExtensionOrigen));

                    // If that line's `_Telefono` differs from the requested origin, the whole
                    // request is dropped. No response is sent and the forwarding loops are
                    // skipped.
                    if (lineaExt is LineaFenbenia && (lineaExt as LineaFenbenia)._Telefono != eRecibido.ExtensionOrigen)
                        return;
                }

                // Any line already carrying a call with the same `IDLlamada` is asked to hang up
                // before the new attempts start. Resending a call id therefore replaces the
                // running attempt rather than adding a second one.
                foreach (ATLinea l in Lineas.Where(x => x is ILlamada))
                {
                    if ((l as ILlamada).DarIDLlamada() == eRecibido.IDLlamada)
                    {
                        l.SolicitarColgar();
                    }
                }


                // Each destination extension is handled on its own and gets its own
                // `RespuestaLlamada`, except extensions that end up queued through the branch
                // below.
                foreach (PAComun.ServicioTelefonia.EfectuarLlamada.ExtensionLlamada extension in eRecibido.Extensiones)
                {
                    // buscamos una línea que esté libre
                    ATLinea lineaLibre = Lineas.Where(x => x.Libre).FirstOrDefault();

                    // A destination owned by one of the controller's own lines is never dialled
                    // directly. It is always queued in `_LlamadasPendientes`, even if `lineaLibre`
                    // is available, and `continue` means no response is sent for that extension.
                    if (_Lineas.Exists(x => x.SoyTerminal(extension.Extension)))
                    {
                        lock (_LlamadasPendientes)
                        {
                            // Ponemos la llamada pendiente
                            cogida = true;
                            // The pending record copies the whole request, including `Prioridad`,
                            // so the call can be rebuilt from it later without the original event.
                            LlamadaPendiente llamada = new LlamadaPendiente();
                            llamada.Fecha = DateTime.Now;
                            llamada.ExtensionDestino = extension;
                            llamada.ExtensionOrigen = eRecibido.ExtensionOrigen;
                            llamada.IDAviso = eRecibido.IDAviso;
                            llamada.IDLlamada = eRecibido.IDLlamada;
                            llamada.Inicial = eRecibido.Inicial;
                            llamada.LineaOrigen = eRecibido.LineaOrigen;
                            llamada.SinAudio = eRecibido.SinAudio;
                            llamada.TextoLargo = eRecibido.TextoLargo;
                            llamada.TextoMedio = eRecibido.TextoMedio;
                            llamada.TextoLlamada = eRecibido.TextoLlamada;
                            llamada.Tipo = eRecibido.Tipo;
                            llamada.Prioridad = eRecibido.PrioridadLlamada;
                            _LlamadasPendientes.Add(llamada);
                        }
                        // Skipping the rest of the loop body also skips `EnviarEvento`, so the
                        // requester gets no `En_cola` reply for locally owned extensions.
                        continue;
                    }

                    // si no hay línea libre
                    PAComun.ServicioTelefonia.RespuestaLlamada respuesta = new PAComun.ServicioTelefonia.RespuestaLlamada();
                    // The response is filled with the request identifiers first. Its result and
                    // line are then set by whichever branch below runs.
                    respuesta.IDAviso = eRecibido.IDAviso;
                    respuesta.Extension = extension.Extension;
                    respuesta.IDLlamada = eRecibido.IDLlamada;
                    respuesta.IDLineaOrigen = eRecibido.LineaOrigen;
                    // When no line is `Libre`, the call is queued and the response reports
                    // `En_cola`. It is sent at the end of the loop body just like a success.
                    if (lineaLibre == null)
                    {
                        // Unlike the local-extension case, this path reports the queueing to the
                        // requester, and it takes the lock only around the `Add`.
                        respuesta.Resultado = PAComun.ServicioTelefonia.RespuestaLlamada.ResultadoLlamada.En_cola;
                        cogida = true;
                        LlamadaPendiente llamada = new LlamadaPendiente();
                        llamada.Fecha = DateTime.Now;
                        llamada.ExtensionDestino = extension;
                        llamada.ExtensionOrigen = eRecibido.ExtensionOrigen;
                        llamada.IDAviso = eRecibido.IDAviso;
                        llamada.IDLlamada = eRecibido.IDLlamada;
                        llamada.Inicial = eRecibido.Inicial;
                        llamada.LineaOrigen = eRecibido.LineaOrigen;
                        llamada.SinAudio = eRecibido.SinAudio;
                        llamada.TextoLargo = eRecibido.TextoLargo;
                        llamada.TextoMedio = eRecibido.TextoMedio;
                        llamada.TextoLlamada = eRecibido.TextoLlamada;
                        llamada.Prioridad = eRecibido.PrioridadLlamada;
                        llamada.Tipo = eRecibido.Tipo;
                        lock (_LlamadasPendientes)
                        {
                            _LlamadasPendientes.Add(llamada);
                        }
                    }
                    else // si hay línea libre directamente hay que intentar efectuar la llamada
                    {
                        // The first line flagged `Alarma`, if there is one, is given the call id.
                        // Later branches use it to decide which line to mark as busy.
                        ATLinea lineaAlarma = Lineas.FirstOrDefault(x => x.Alarma);
                        string texto = eRecibido.TextoLlamada;
                        // The central IP from configuration is the default host for the SIP URI. A
                        // destination with its own `IP` overrides it further down.
                        string ipCentral = Servicio.MiConfiguracion.IPCentral;
                        if (lineaAlarma != null)
                            lineaAlarma.IDLlamadaAlarma = eRecibido.IDLlamada;
                        // si es habitación le añadimos el posible sigueme
                        if (extension.EsHabitacion)
                        {
                            // For a room destination, a fixed prefix is added in front of the call
                            // text. The room terminal's IP line is then told about the follow-me
                            // using the plain text, without the prefix.
                            texto = "S1GM" + eRecibido.TextoLlamada;

                            // notificamos el sigueme a la linea de la recepción (suponemos que hay una)
                            LineaFenbeniaIP terminalRecep = _LineasIP.FirstOrDefault(x => x.SoyTerminal(extension) && x.Numero > 0);

                            if (terminalRecep != null)
                            {
                                terminalRecep.NotificarSigueme(eRecibido.TextoLlamada);
                            }
                        }

                        // Si la llamada que viene es una IP y definida en al configuración
                        if (!string.IsNullOrEmpty(extension.IP))
                        {
                            // An extension with its own IP is dialled on that host. Its text is
                            // rebuilt from `TextoLargo` with the same prefix, which replaces any
                            // room prefix set above.
                            ipCentral = extension.IP;
                            texto = "S1GM" + eRecibido.TextoLargo;
                        }
                        
                        (lineaLibre as ILlamada).SetDatos(eRecibido.Tipo, eRecibido.IDAviso, extension.Extension, eRecibido.LineaOrigen, eRecibido.IDLlamada, texto, eRecibido.TextoLargo, eRecibido.SinAudio, extension.IDPersonaAsignada);

                        // The four central types differ only in which identity is impersonated and
                        // which text goes with the call. The SIP URI is built the same way in each
                        // branch.
                        if (Servicio.MiConfiguracion.TipoCentral == PAComun.ServicioTelefonia.ConfiguracionServicioTelefonia.TipoCentralIP.YETICO_NEC)
                        {
                            // NEC and Motorola both pass the text through `ProcesarLlamanteNEC`.
                            // The processed value is used as the caller text unless
                            // `EnviarExtensionTextoAlarma` is set.
                            string textoCallerId = ProcesarLlamanteNEC(texto);

                            // For NEC, the line impersonates the processed caller text itself.
                            lineaLibre.SuplantarExtension(textoCallerId);

                            // Without an outgoing bridge extension, the destination is put into
                            // the URI. For example, prefix P, extension 2001 and central X give
                            // "sip:P2001@X". An extension that already contains '@' is used as
                            // given after the prefix, for example "sip:P2001@host".
                            if (string.IsNullOrEmpty(Servicio.MiConfiguracion.ExtensionPuenteSaliente))
                            {
                                if (extension.Extension.Contains('@'))
                                    lineaLibre.Llamar("sip:" + Servicio.MiConfiguracion.PrefijoSaliente + extension.Extension, Servicio.MiConfiguracion.EnviarExtensionTextoAlarma ? eRecibido.ExtensionOrigen : textoCallerId);
                                else
                                    lineaLibre.Llamar("sip:" + Servicio.MiConfiguracion.PrefijoSaliente + extension.Extension + "@" + ipCentral, Servicio.MiConfiguracion.EnviarExtensionTextoAlarma ? eRecibido.ExtensionOrigen : textoCallerId);
                            }
                            else
                            {
                                // With a bridge extension set, the URI targets the bridge on the
                                // central ("sip:bridge@central"). The real destination reaches the
                                // line only through the earlier `SetDatos` call.
                                lineaLibre.Llamar("sip:" + Servicio.MiConfiguracion.ExtensionPuenteSaliente + "@" + ipCentral, Servicio.MiConfiguracion.EnviarExtensionTextoAlarma ? eRecibido.ExtensionOrigen : textoCallerId);
                            }

                        }
                        else if (Servicio.MiConfiguracion.TipoCentral == PAComun.ServicioTelefonia.ConfiguracionServicioTelefonia.TipoCentralIP.MOTOROLA)
                        {
                            // Motorola computes the same processed caller text as NEC but, on the
                            // next line, impersonates the line's own extension instead.
                            string textoCallerId = ProcesarLlamanteNEC(texto);
                            
                            // The line keeps its own extension as identity. Only the second
                            // argument of `Llamar` carries the processed text.
                            lineaLibre.SuplantarExtension(lineaLibre.Extension);

                            if (string.IsNullOrEmpty(Servicio.MiConfiguracion.ExtensionPuenteSaliente))
                            {
                                if (extension.Extension.Contains('@'))
                                    lineaLibre.Llamar("sip:" + Servicio.MiConfiguracion.PrefijoSaliente + extension.Extension, Servicio.MiConfiguracion.EnviarExtensionTextoAlarma ? eRecibido.ExtensionOrigen : textoCallerId);
                                else
                                    lineaLibre.Llamar("sip:" + Servicio.MiConfiguracion.PrefijoSaliente + extension.Extension + "@" + ipCentral, Servicio.MiConfiguracion.EnviarExtensionTextoAlarma ? eRecibido.ExtensionOrigen : textoCallerId);
                            }
                            else
                            {
                                lineaLibre.Llamar("sip:" + Servicio.MiConfiguracion.ExtensionPuenteSaliente + "@" + ipCentral, Servicio.MiConfiguracion.EnviarExtensionTextoAlarma ? eRecibido.ExtensionOrigen : textoCallerId);
                            }
                        }
                        // En el caso de TechnoSCAN se envia la extensión del usuario
                        else if (Servicio.MiConfiguracion.TipoCentral == PAComun.ServicioTelefonia.ConfiguracionServicioTelefonia.TipoCentralIP.TECHNOSCAN)
                        {
                            // TechnoSCAN impersonates the requesting origin extension and sends
                            // the unprocessed text (possibly prefixed) as caller text.
                            lineaLibre.SuplantarExtension(eRecibido.ExtensionOrigen);
                            
                            if (string.IsNullOrEmpty(Servicio.MiConfiguracion.ExtensionPuenteSaliente))
                            {
                                if (extension.Extension.Contains('@'))
                                    lineaLibre.Llamar("sip:" + Servicio.MiConfiguracion.PrefijoSaliente + extension.Extension, Servicio.MiConfiguracion.EnviarExtensionTextoAlarma ? eRecibido.ExtensionOrigen : texto);
                                else
                                    lineaLibre.Llamar("sip:" + Servicio.MiConfiguracion.PrefijoSaliente + extension.Extension + "@" + ipCentral, Servicio.MiConfiguracion.EnviarExtensionTextoAlarma ? eRecibido.ExtensionOrigen : texto);
                            }
                            else
                            {
                                lineaLibre.Llamar("sip:" + Servicio.MiConfiguracion.ExtensionPuenteSaliente + "@" + ipCentral, Servicio.MiConfiguracion.EnviarExtensionTextoAlarma ? eRecibido.ExtensionOrigen : texto);
                            }
                        }
                        // En el resto de casos se envía el texto del usuario
                        else
                        {
                         
                            // For all other centrals, the identity depends on
                            // `EnviarExtensionTextoAlarma`. It is the origin extension when set,
                            // otherwise the call text. The same choice is made for the second
                            // argument of `Llamar`.
                            if (Servicio.MiConfiguracion.EnviarExtensionTextoAlarma)
                                lineaLibre.SuplantarExtension(eRecibido.ExtensionOrigen);
                            else
                                lineaLibre.SuplantarExtension(texto);

                            // URI construction here matches the other central types: the prefix
                            // plus the extension, with "@" and the central IP added only when the
                            // extension has no '@' of its own.
                            if (string.IsNullOrEmpty(Servicio.MiConfiguracion.ExtensionPuenteSaliente))
                            {
                                if (extension.Extension.Contains('@'))
                                    lineaLibre.Llamar("sip:" + Servicio.MiConfiguracion.PrefijoSaliente + extension.Extension, Servicio.MiConfiguracion.EnviarExtensionTextoAlarma ? eRecibido.ExtensionOrigen : texto);
                                else
                                    lineaLibre.Llamar("sip:" + Servicio.MiConfiguracion.PrefijoSaliente + extension.Extension + "@" + ipCentral, Servicio.MiConfiguracion.EnviarExtensionTextoAlarma ? eRecibido.ExtensionOrigen : texto);
                            }
                            else
                            {
                                lineaLibre.Llamar("sip:" + Servicio.MiConfiguracion.ExtensionPuenteSaliente+ "@" + ipCentral, Servicio.MiConfiguracion.EnviarExtensionTextoAlarma ? eRecibido.ExtensionOrigen : texto);
                            }
                        }

                        // When no alarm line exists, the IP line whose `Telefono` equals the
                        // destination extension is marked as having a call in progress. Otherwise
                        // the alarm line is marked, provided it implements `IAccion`.
                        if (lineaAlarma == null)
                        {
                            // The match is on `Telefono`, not `Numero`, so the destination must be
                            // written exactly as that IP line's phone number.
                            LineaFenbeniaIP l = _LineasIP.FirstOrDefault(x => x.Telefono == extension.Extension);
                            if (l != null)
                            {
                                l.SetLlamadaEnCurso();
                            }
                        }

                        else if (lineaAlarma is IAccion)
                        {
                            (lineaAlarma as IAccion).SetLlamadaEnCurso();
                        }

                        // On success the response carries the GUID of the line that was used. The
                        // response is sent after this block, once the call has been recorded in
                        // `_LlamadasEnCurso`.
                        respuesta.IDLinea = lineaLibre.GUID;
                        respuesta.Resultado = PAComun.ServicioTelefonia.RespuestaLlamada.ResultadoLlamada.Correcto;
                        cogida = true;

                        // The in-progress record copies the request like the pending ones, except
                        // that `Prioridad` is not set here.
                        lock (_LlamadasEnCurso)
                        {
                            LlamadaPendiente llamada = new LlamadaPendiente();
                            llamada.Fecha = DateTime.Now;
                            llamada.ExtensionDestino = extension;
                            llamada.ExtensionOrigen = eRecibido.ExtensionOrigen;
                            llamada.IDAviso = eRecibido.IDAviso;
                            llamada.IDLlamada = eRecibido.IDLlamada;
                            llamada.Inicial = eRecibido.Inicial;
                            llamada.LineaOrigen = eRecibido.LineaOrigen;
                            llamada.SinAudio = eRecibido.SinAudio;
                            llamada.TextoLargo = eRecibido.TextoLargo;
                            llamada.TextoMedio = eRecibido.TextoMedio;
                            llamada.TextoLlamada = eRecibido.TextoLlamada;
                            llamada.Tipo = eRecibido.Tipo;
                            _LlamadasEnCurso.Add(llamada);
                        }
                    }
                    // devolvemos el resultado 

                    Servicio.Servidor.EnviarEvento(Servicio, respuesta);
                }
                // Dato se borra de la lista
                if (!cogida && eRecibido.Inicial && !string.IsNullOrEmpty(eRecibido.ExtensionOrigen))
                {

                    // This block runs only when no extension was processed, the call is marked
                    // `Inicial` and an origin extension exists. Every pending and in-progress
                    // entry with this aviso and call id is then purged.
                    lock (_LlamadasPendientes)
                    {
                        _LlamadasPendientes.RemoveAll(x => x.IDAviso == eRecibido.IDAviso
                        && x.IDLlamada == eRecibido.IDLlamada);
                    }
                    lock (_LlamadasEnCurso)
                    {
                        _LlamadasEnCurso.RemoveAll(x => x.IDAviso == eRecibido.IDAviso
                        && x.IDLlamada == eRecibido.IDLlamada);
                    }


                    // The rejection reply has no `Extension` or `IDLinea`, because no destination
                    // was attempted.
                    PAComun.ServicioTelefonia.RespuestaLlamada respuesta = new PAComun.ServicioTelefonia.RespuestaLlamada();
                    respuesta.IDAviso = eRecibido.IDAviso;
                    respuesta.IDLlamada = eRecibido.IDLlamada;
                    respuesta.IDLineaOrigen = eRecibido.LineaOrigen;
                    // `Rechazado` is sent once per request here, not once per extension.
                    respuesta.Resultado = PAComun.ServicioTelefonia.RespuestaLlamada.ResultadoLlamada.Rechazado;
                    Servicio.Servidor.EnviarEvento(Servicio, respuesta);

                }
            }
            // Si me piden colgar una llamada
            else if (evento is PAComun.ServicioTelefonia.ColgarLlamada)
            {
                // A hang-up request can name a line GUID, a call id or both. Every line that
                // implements `ILlamada` is checked against them.
                var colgar = evento as PAComun.ServicioTelefonia.ColgarLlamada;
                foreach (ATLinea l in Lineas.Where(x => x is ILlamada))
                {
                    ILlamada llamada = l as ILlamada;

                    // colgamos por línea si viene informada
                    if (colgar.IDLinea.HasValue && colgar.IDLinea == l.GUID)
                    {
                        // A match on the line GUID hangs up and moves to the next line, so the
                        // call-id test is not repeated for the same line.
                        l.SolicitarColgar();
                        continue;
                    }

                    // When `IDLlamada` is set, every line carrying that call id is hung up, so one
                    // request can end several lines.
                    if (llamada != null && colgar.IDLlamada.HasValue && colgar.IDLlamada == llamada.DarIDLlamada())
                    {
                        l.SolicitarColgar();
                    }
                }
            }
            // Si me piden teleprogramar a un terminal
            else if (evento is PAComun.ServicioTelefonia.TeleprogramarParametros)
            {
                // Each parameter in the list becomes a separate `Teleprogramar` call for the same
                // terminal, passing null as the last argument.
                var evParam = evento as PAComun.ServicioTelefonia.TeleprogramarParametros;

                foreach (PAComun.ServicioTelefonia.TeleprogramarParametros.ParametroTeleprogramacion parametro in evParam.ListaParametros)
                {
                    // Parameters are submitted in list order. What happens to each one is left to
                    // `Teleprogramar`, and no response is sent from here.
                    Teleprogramar(evParam.IDTerminal, parametro.IDParametro, parametro.Valor, null);
                }

            }

            // Si me piden Teleleer 
            else if (evento is PAComun.ServicioTelefonia.TeleleerParametros)
            {
                // Reading works like programming: one `TeleLeer` call per parameter, with 0 as the
                // third argument.
                var evLeer = evento as PAComun.ServicioTelefonia.TeleleerParametros;

                foreach (PAComun.ServicioTelefonia.TeleleerParametros.ParametroTeleprogramacion parametro in evLeer.ListaParametros)
                {
                    TeleLeer(evLeer.IDTerminal, parametro.IDParametro, 0);
                }

            }

            // Si me piden estado de teleprogramación
            else if (evento is PAComun.ServicioTelefonia.ConsultarEstadoTeleprogramacion)
            {
                // The status reply lists teleprogramming and tele-read jobs. It is built while
                // `_ListaTeleprogramaciones` is locked and sent after the lock is released.
                var consulta = evento as PAComun.ServicioTelefonia.ConsultarEstadoTeleprogramacion;

                PAComun.ServicioTelefonia.RespuestaEstadoProgramacion resp = new PAComun.ServicioTelefonia.RespuestaEstadoProgramacion();
                // The list is created even when nothing matches, so the requester always gets a
                // non-null, possibly empty, list.
                resp.EstadoTeleprogramaciones = new List<PAComun.ServicioTelefonia.RespuestaEstadoProgramacion.EstadoTeleprogramacionTerminal>();

                lock (_ListaTeleprogramaciones)
                {
                    List<Teleprogramacion> listaTeleprogs;

                    // A null or empty `Terminales` means every terminal. Otherwise only jobs whose
                    // `IDTerminal` is in the list are included.
                    if (consulta.Terminales != null && consulta.Terminales.Count > 0)
                    {
                        listaTeleprogs = _ListaTeleprogramaciones.Where(x => consulta.Terminales.Contains(x.IDTerminal)).ToList();
                    }
                    else
                    {
                        // In the unfiltered case the shared list itself is enumerated, which is
                        // why the loop stays inside the `lock`.
                        listaTeleprogs = _ListaTeleprogramaciones;
                    }

                    // Firmware, data-flash and peripheral jobs are excluded here. They have their
                    // own status requests below.
                    foreach (Teleprogramacion t in listaTeleprogs.Where(x => x.Tipo == Teleprogramacion.TipoProgramacion.TELEPROGRAMAR || x.Tipo == Teleprogramacion.TipoProgramacion.TELELEER))
                    {

                        PAComun.ServicioTelefonia.RespuestaEstadoProgramacion.EstadoTeleprogramacionTerminal estadoTP = new PAComun.ServicioTelefonia.RespuestaEstadoProgramacion.EstadoTeleprogramacionTerminal();
                        estadoTP.IDTerminal = t.IDTerminal;
                        estadoTP.IDParametro = t.Parametro;
                        estadoTP.Estado = t.Estado;
                        estadoTP.Descripcion = ConvertirTextoParametroTeleprog(t);
                        estadoTP.Valor = t.Valor;
                        // A job is reported as manual when it has a database id (`IDTeleprogBD`).
                        // Jobs without one are reported as not manual.
                        estadoTP.EsManual = t.IDTeleprogBD != null;

                        resp.EstadoTeleprogramaciones.Add(estadoTP);
                    }
                }
                // `Referencia` echoes the request GUID so the requester can match this reply to
                // its query.
                resp.Referencia = consulta.GUID;
                Servicio.Servidor.EnviarEvento(Servicio, resp);
            }

            // Si me piden actualización de firmware
            else if (evento is PAComun.ServicioTelefonia.ActualizarFirmware)
            {
                // Each terminal id starts its own firmware update. The outcome is reported later
                // through `ConsultarEstadoFirmware`, not here.
                var evActualizar = evento as PAComun.ServicioTelefonia.ActualizarFirmware;

                foreach (int idTerminal in evActualizar.IDTerminales)
                {
                    ActualizarFirmware(idTerminal);
                }

            }

            else if (evento is PAComun.ServicioTelefonia.ActualizarDataFlash)
            {
                // Data-flash updates are started per terminal in the same way as firmware updates,
                // with no immediate reply.
                var actualizarDataFlash = evento as PAComun.ServicioTelefonia.ActualizarDataFlash;

                foreach (int idTerminal in actualizarDataFlash.IDTerminales)
                {
                    ActualizarDataFlash(idTerminal);
                }
            }
            // Si me piden consulta de actualización de firmware
            else if (evento is PAComun.ServicioTelefonia.ConsultarEstadoFirmware)
            {
                // The firmware status reply uses the same filter rules as the teleprogramming one
                // but keeps only `FIRMWARE` jobs.
                var consulta = evento as PAComun.ServicioTelefonia.ConsultarEstadoFirmware;

                PAComun.ServicioTelefonia.RespuestaEstadoFirmware resp = new PAComun.ServicioTelefonia.RespuestaEstadoFirmware();
                resp.ListaEstadoFirmware = new List<PAComun.ServicioTelefonia.RespuestaEstadoFirmware.EstadoFirmware>();

                // The lock is held while the filtered view is enumerated, because the unfiltered
                // case iterates `_ListaTeleprogramaciones` directly.
                lock (_ListaTeleprogramaciones)
                {
                    List<ATControlLineas.Teleprogramacion> listaTeleprogs;

                    if (consulta.IDTerminales != null && consulta.IDTerminales.Count > 0)
                    {
                        listaTeleprogs = _ListaTeleprogramaciones.Where(x => consulta.IDTerminales.Contains(x.IDTerminal)).ToList();
                    }
                    else
                    {
                        listaTeleprogs = _ListaTeleprogramaciones;
                    }

                    foreach (ATControlLineas.Teleprogramacion t in listaTeleprogs.Where(x => x.Tipo == Teleprogramacion.TipoProgramacion.FIRMWARE))
                    {
                        PAComun.ServicioTelefonia.RespuestaEstadoFirmware.EstadoFirmware estadoFW = new PAComun.ServicioTelefonia.RespuestaEstadoFirmware.EstadoFirmware();
                        estadoFW.IDTerminal = t.IDTerminal;
                        estadoFW.Estado = t.Estado;
                        // The progress value comes from `PorcentajeFirmware`. The data-flash and
                        // peripheral replies read the same field.
                        estadoFW.Porcentaje = t.PorcentajeFirmware;
                        resp.ListaEstadoFirmware.Add(estadoFW);
                    }
                }
                resp.Referencia = consulta.GUID;
                Servicio.Servidor.EnviarEvento(Servicio, resp);
            }

            // Si me piden consulta de actualización de data flash
            else if (evento is PAComun.ServicioTelefonia.ConsultarEstadoDataFlash)
            {
                // Data-flash status is built the same way as firmware status, keeping only
                // `DATAFLASH` jobs.
                var consulta = evento as PAComun.ServicioTelefonia.ConsultarEstadoDataFlash;

                PAComun.ServicioTelefonia.RespuestaEstadoDataFlash resp = new PAComun.ServicioTelefonia.RespuestaEstadoDataFlash();
                resp.ListaEstadoDataFlash = new List<PAComun.ServicioTelefonia.RespuestaEstadoDataFlash.EstadoDataFlash>();

                lock (_ListaTeleprogramaciones)
                {
                    List<ATControlLineas.Teleprogramacion> listaTeleprogs;

                    if (consulta.IDTerminales != null && consulta.IDTerminales.Count > 0)
                    {
                        listaTeleprogs = _ListaTeleprogramaciones.Where(x => consulta.IDTerminales.Contains(x.IDTerminal)).ToList();
                    }
                    else
                    {
                        listaTeleprogs = _ListaTeleprogramaciones;
                    }

                    foreach (ATControlLineas.Teleprogramacion t in listaTeleprogs.Where(x => x.Tipo == Teleprogramacion.TipoProgramacion.DATAFLASH))
                    {
                        PAComun.ServicioTelefonia.RespuestaEstadoDataFlash.EstadoDataFlash estadoDataFlash = new PAComun.ServicioTelefonia.RespuestaEstadoDataFlash.EstadoDataFlash();
                        estadoDataFlash.IDTerminal = t.IDTerminal;
                        estadoDataFlash.Estado = t.Estado;
                        // The data-flash percentage is taken from `PorcentajeFirmware` as well,
                        // since the jobs share the `Teleprogramacion` type.
                        estadoDataFlash.Porcentaje = t.PorcentajeFirmware;
                        resp.ListaEstadoDataFlash.Add(estadoDataFlash);
                    }
                }
                resp.Referencia = consulta.GUID;
                Servicio.Servidor.EnviarEvento(Servicio, resp);
            }

            else if (evento is PAComun.ServicioTelefonia.ActualizarFirmwarePeriferico)
            {
                // A peripheral firmware update applies one peripheral type to every listed
                // terminal.
                var evActualizar = evento as PAComun.ServicioTelefonia.ActualizarFirmwarePeriferico;

                foreach (int idTerminal in evActualizar.IDTerminales)
                {
                    // Each terminal gets its own `ActualizarFirmwareDispositivo` call with the
                    // same `IDTipoPeriferico`.
                    ActualizarFirmwareDispositivo(idTerminal, evActualizar.IDTipoPeriferico);
                }
            }

            else if (evento is PAComun.ServicioTelefonia.ConsultarEstadoFirmwarePeriferico)
            {
                // The peripheral firmware status reply keeps only `FIRMWAREDISPOSITIVO` jobs,
                // filtered by terminal under the same rules as the other status replies.
                var consulta = evento as PAComun.ServicioTelefonia.ConsultarEstadoFirmwarePeriferico;

                PAComun.ServicioTelefonia.RespuestaEstadoFirmwarePeriferico resp = new PAComun.ServicioTelefonia.RespuestaEstadoFirmwarePeriferico();
                resp.ListaEstadoFirmware = new List<PAComun.ServicioTelefonia.RespuestaEstadoFirmwarePeriferico.EstadoFirmwarePeriferico>();

                lock (_ListaTeleprogramaciones)
                {
                    List<ATControlLineas.Teleprogramacion> listaTeleprogs;

                    if (consulta.IDTerminales != null && consulta.IDTerminales.Count > 0)
                    {
                        listaTeleprogs = _ListaTeleprogramaciones.Where(x => consulta.IDTerminales.Contains(x.IDTerminal)).ToList();
                    }
                    else
                    {
                        listaTeleprogs = _ListaTeleprogramaciones;
                    }

                    foreach (ATControlLineas.Teleprogramacion t in listaTeleprogs.Where(x => x.Tipo == Teleprogramacion.TipoProgramacion.FIRMWAREDISPOSITIVO))
                    {
                        PAComun.ServicioTelefonia.RespuestaEstadoFirmwarePeriferico.EstadoFirmwarePeriferico estadoFW = new PAComun.ServicioTelefonia.RespuestaEstadoFirmwarePeriferico.EstadoFirmwarePeriferico();
                        estadoFW.IDTerminal = t.IDTerminal;
                        // The reply carries the job's `TipoDispositivo`, so several peripheral
                        // updates on one terminal can be told apart.
                        estadoFW.IDTipoPeriferico = t.TipoDispositivo;
                        estadoFW.Estado = t.Estado;
                        estadoFW.Porcentaje = t.PorcentajeFirmware;
                        resp.ListaEstadoFirmware.Add(estadoFW);
                    }
                }
                // The reply is sent after the lock is released, with `Referencia` taken from the
                // query GUID.
                resp.Referencia = consulta.GUID;
                Servicio.Servidor.EnviarEvento(Servicio, resp);
            }
            // Si me piden eliminar un teleprograma
            else if (evento is PAComun.ServicioTelefonia.EliminarTeleprogramacion)
            {
                // Deleting teleprogramming jobs needs both lists in the request: a job is selected
                // only if its database id and its terminal id are both listed.
                var eliminar = evento as PAComun.ServicioTelefonia.EliminarTeleprogramacion;

                lock (_ListaTeleprogramaciones)
                {
                    // `ToList` evaluates the whole filter before `EliminarTeleprogs` runs, all
                    // while the lock on `_ListaTeleprogramaciones` is held.
                    EliminarTeleprogs(_ListaTeleprogramaciones.Where(x => eliminar.IDTeleprogs.Contains(x.IDTeleprogBD) && eliminar.IDTerminales.Contains(x.IDTerminal)).ToList());
                }
            }
            // Si me piden eliminar una actualización de firmware
            else if (evento is PAComun.ServicioTelefonia.EliminarActualizacionFirmware)
            {
                var eliminar = evento as PAComun.ServicioTelefonia.EliminarActualizacionFirmware;

                lock (_ListaTeleprogramaciones)
                {
                    // The firmware deletion filters only by terminal, so every job of any `Tipo`
                    // for the listed terminals is passed to `EliminarTeleprogs`.
                    EliminarTeleprogs(_ListaTeleprogramaciones.Where(x => eliminar.IDTerminales.Contains(x.IDTerminal)).ToList());
                }
            }

            else if (evento is PAComun.ServicioTelefonia.EliminarActualizacionDataFlash)
            {
                var eliminar = evento as PAComun.ServicioTelefonia.EliminarActualizacionDataFlash;

                lock (_ListaTeleprogramaciones)
                {
                    // The data-flash deletion uses the same terminal-only filter, so it also
                    // selects jobs of every `Tipo` for those terminals.
                    EliminarTeleprogs(_ListaTeleprogramaciones.Where(x => eliminar.IDTerminales.Contains(x.IDTerminal)).ToList());
                }
            }

            else if (evento is PAComun.ServicioTelefonia.EliminarActualizacionFirmwarePeriferico)
            {
                var eliminar = evento as PAComun.ServicioTelefonia.EliminarActualizacionFirmwarePeriferico;

                lock (_ListaTeleprogramaciones)
                {
                    // The peripheral deletion uses the same terminal-only filter as the two before
                    // it.
                    EliminarTeleprogs(_ListaTeleprogramaciones.Where(x => eliminar.IDTerminales.Contains(x.IDTerminal)).ToList());
                }
            }
            else if (evento is PAComun.ServicioTelefonia.NotificarAccionAlarmaTerminal)
            {
                // An alarm action is tried through three database lookups in one context: types
                // -5/-26, then -44/-500/-516, then -50. Each lookup runs whatever the previous one
                // found.
                var accion = evento as PAComun.ServicioTelefonia.NotificarAccionAlarmaTerminal;
                // buscamos el terminal en la BD
                using (BDDataContext dbn = new BDDataContext())
                {
                    // Types -5 and -26 go first to a connected IP line with the same phone number.
                    // If that fails, they go to the analog lines that claim the extension.
                    REC_Recurso r = dbn.REC_Recursos.FirstOrDefault(x => x.ID == accion.IDTerminal && (x.IDTipoRecurso == -5
                        || x.IDTipoRecurso == -26));
                    // Si es por IP lo mandamos a la cola de ese terminal
                    if (r != null)
                    {

                        // si es IP ponemos o a la cola de acciones si el terminal está ocupado, o a la cola de pendientes si está libre

                        var cfg = ExtensionBD.LeerConfiguracion(r) as PAComun.ConfiguracionRecursosXML.Terminal;
                        // A configuration that is not a `Terminal` skips the -5/-26 handling
                        // entirely, but the later lookups still run.
                        if (cfg != null)
                        {
                            // buscamos en las líneas si el terminal está ocupado porque no tiene por qué estar ocupado porque hemos conectado otro dispositivo como Genérico al que nosotros no le hacemos nada
                            bool enviado = true;

                            // The IP line is matched by `Telefono` against the terminal's
                            // configured phone number.
                            LineaFenbeniaIP lineaIp = _LineasIP.FirstOrDefault(x => x.Telefono == (cfg as PAComun.ConfiguracionRecursosXML.Dispositivo_Telefonico).Telefono);
                            if (lineaIp != null)
                            {
                                // si la línea está libre y el terminal no está conectado lo dejamos para después en la cola de espera, porque puede que al conectarse tengamos que recargar la configuración
                                if (!lineaIp.Conectada)
                                {
                                    // A disconnected IP line leaves `enviado` true, so the action
                                    // goes to the analog lines instead.
                                    enviado = true;
                                }
                                else
                                {
                                    // On a connected IP line the action is run there, and queued
                                    // instead of run at once when `EncolarSiempre` is set. The
                                    // analog path is then skipped.
                                    enviado = false;
                                    if (!accion.EncolarSiempre)
                                        lineaIp.EjecutarAccionAlarma(r, accion.Accion, false, accion.Param);
                                    else
                                        lineaIp.EjecutarAccionAlarma(r, accion.Accion, true, accion.Param);
                                }
                            }
                            // This path also runs when no IP line matched, because `enviado`
                            // starts as true.
                            if (enviado)
                            {
                                // buscamos si la C: Es Central o no
                                IOrderedEnumerable<ATLinea> lineas = _Lineas.Where(x => (x.Recurso != null && x.SoyTerminal((cfg as PAComun.ConfiguracionRecursosXML.Dispositivo_Telefonico).Telefono))).OrderByDescending(x => x.GetRoles());
                                // Matching analog lines are ordered by `GetRoles` in descending
                                // order. The highest value is tried first and is also the queue
                                // fallback.
                                if (lineas != null && lineas.Count() > 0)
                                {
                                    // mandamos la acción 
                                    ATLinea l = lineas.FirstOrDefault(x => x.Reposo);
                                    // The first matching line in `Reposo` runs the action at once
                                    // when `PuedeEjecutarAhora` allows it, and otherwise queues
                                    // it. With no idle line, or with `EncolarSiempre` set, the
                                    // action is queued on the first ordered line.
                                    if (l != null && !accion.EncolarSiempre)
                                    {
                                        if (((l as IAccion)).PuedeEjecutarAhora(r, accion.Accion))
                                        {
                                            (l as IAccion).EjecutarAccionAlarma(r, accion.Accion, false, accion.Param);
                                        }
                                        else
                                        {
                                            (l as IAccion).EjecutarAccionAlarma(r, accion.Accion, true, accion.Param);
                                        }
                                    }
                                    else
                                    {
                                        // si no tenemos un terminal libre o hay que encolar siempre, lo dejamos en la cola de espera de la primera línea
                                        (lineas.First() as IAccion).EjecutarAccionAlarma(r, accion.Accion, true, accion.Param);
                                    }
                                }
                            }
                        }
                    }


                    // The second lookup covers IP-only terminal types. The matching IP line runs
                    // the action at once, with no queue flag and no `Reposo` check.
                    r = dbn.REC_Recursos.FirstOrDefault(x => x.ID == accion.IDTerminal && (x.IDTipoRecurso == -44 ||
                        x.IDTipoRecurso == -500 || x.IDTipoRecurso == -516));
                    // Si es por IP lo mandamos a la cola de ese terminal
                    if (r != null)
                    {
                        // If no IP line claims the terminal id, the action for these types is
                        // dropped.
                        LineaFenbeniaIP terminal = _LineasIP.FirstOrDefault(x => x.SoyTerminal(accion.IDTerminal));
                        if (terminal != null)
                        {
                            terminal.EjecutarAccionAlarma(r, accion.Accion, false, accion.Param);
                        }
                    }

                    // The third lookup handles type -50. Its action is always a queued `Colgar` on
                    // the first line flagged `Central`, with an empty parameter, whatever action
                    // was requested.
                    r = dbn.REC_Recursos.FirstOrDefault(x => x.ID == accion.IDTerminal && (x.IDTipoRecurso == -50));
                    // Si es por relé se corta en la línea central
                    if (r != null)
                    {
                        PAComun.ConfiguracionRecursosXML.Terminal cfg = ExtensionBD.LeerConfiguracion(r) as PAComun.ConfiguracionRecursosXML.Terminal;

                        // buscamos la línea central
                        ATLinea linea = _Lineas.FirstOrDefault(x => x.Central);
                        // A missing central line drops the action without any reply.
                        if (linea != null)
                        {
                            (linea as IAccion).EjecutarAccionAlarma(r, PAComun.ServicioTelefonia.NotificarAccionAlarmaTerminal.TipoAccion.Colgar, true, "");
                        }
                    }
                }

            }
            // Si me piden consultar un dato a un terminal
            else if (evento is PAComun.ServicioTelefonia.ConsultarDatoTerminal)
            {
                // A terminal data query goes to the IP line when it is connected and idle.
                // Otherwise it goes to analog lines, and -44 terminals are handled separately.
                var consulta = evento as PAComun.ServicioTelefonia.ConsultarDatoTerminal;

                using (BDDataContext dbn = new BDDataContext())
                {
                    // Only types -5 and -26 use the routing by phone number below.
                    REC_Recurso r = dbn.REC_Recursos.FirstOrDefault(x => x.ID == consulta.IDTerminal &&
                        (x.IDTipoRecurso == -5 || 
                        x.IDTipoRecurso == -26));
                    if (r != null)
                    {
                        PAComun.ConfiguracionRecursosXML.Terminal cfg = ExtensionBD.LeerConfiguracion(r) as PAComun.ConfiguracionRecursosXML.Terminal;

                        if (cfg != null)
                        {
                            // si la línea es IP, no buscamos línea central sino que se lo mandamos a la línea sólo IP
                            bool enviado = true;

                            // The IP line is found with `SoyTerminal` on the configured phone, not
                            // by comparing `Telefono` as in the alarm branch.
                            LineaFenbeniaIP linIP = _LineasIP.FirstOrDefault(x => x.SoyTerminal(cfg.Telefono));
                            if (linIP != null)
                            {
                                // A disconnected IP line, or a connected one that is not in
                                // `Reposo`, leaves `enviado` true, so the query moves to the
                                // analog lines.
                                if (!linIP.Conectada)
                                {
                                    enviado = true;
                                }
                                else if (linIP.Reposo)
                                {
                                    // Only a connected, idle IP line answers the query itself, and
                                    // then the analog path is skipped.
                                    enviado = false;
                                    linIP.ConsultarDatoTerminal((cfg as PAComun.ConfiguracionRecursosXML.Dispositivo_Telefonico).Telefono, consulta);
                                }
                            }
                            // The analog path uses the same ordering by `GetRoles` as the alarm
                            // actions, but it never queues.
                            if (enviado)
                            {
                                // buscamos si la C: Es Central o no
                                IOrderedEnumerable<ATLinea> lineas = _Lineas.Where(x => (x.Recurso != null && x.SoyTerminal((cfg as PAComun.ConfiguracionRecursosXML.Dispositivo_Telefonico).Telefono))).OrderByDescending(x => x.GetRoles());
                                // If no analog line claims the phone at all, no reply is sent. If
                                // lines match but none is in `Reposo`, `Fallo_Interno` is
                                // returned.
                                if (lineas != null && lineas.Count() > 0)
                                {
                                    // mandamos la acción 
                                    ATLinea l = lineas.FirstOrDefault(x => x.Reposo);
                                    // no se prueba si la línea no está libre, simplemente se mira si la línea es capaz de leer un dato de un terminal, si no se devolverá el error
                                    if (l == null)
                                    {
                                        // enviamos el error a los que piden el dato 
                                        PAComun.ServicioTelefonia.RespuestaDatoTerminal resp = new PAComun.ServicioTelefonia.RespuestaDatoTerminal();
                                        // The error reply echoes the query GUID so the requester
                                        // can match the failure to its query.
                                        resp.Referencia = consulta.GUID;
                                        resp.Respuesta = PAComun.ServicioTelefonia.RespuestaDatoTerminal.TipoRespuesta.Fallo_Interno;
                                        Servicio.Servidor.EnviarEvento(Servicio, resp);

                                    }
                                    else
                                    {
                                        (l as IAccion).ConsultarDatoTerminal((cfg as PAComun.ConfiguracionRecursosXML.Dispositivo_Telefonico).Telefono, consulta);
                                    }
                                }
                            }
                        }
                    }

                    // Type -44 terminals are looked up separately and queried on their IP line
                    // with an empty phone number.
                    r = dbn.REC_Recursos.FirstOrDefault(x => x.ID == consulta.IDTerminal && (x.IDTipoRecurso == -44));
                    // Si es por IP lo mandamos a la cola de ese terminal
                    if (r != null)
                    {
                        LineaFenbeniaIP terminal = _LineasIP.FirstOrDefault(x => x.SoyTerminal(consulta.IDTerminal));
                        if (terminal != null)
                        {
                            // If no IP line claims the -44 terminal, the query gets no reply.
                            terminal.ConsultarDatoTerminal("", consulta);
                        }
                    }
                }
           
            }
            // Si me piden desviar una alarma
            else if (evento is PAComun.ServicioTelefonia.DesviarAlarma)
            {
                // A diversion joins three lines: the busy alarm line for the aviso, the busy call
                // line whose call id equals that alarm line's `IDLlamadaAlarma`, and the first
                // line that can divert.
                var desvio = evento as PAComun.ServicioTelefonia.DesviarAlarma;
                bool desviado = false;
                foreach (ATLinea linea1 in _Lineas)
                {
                    if (linea1 is IAlarmaOnline)
                    {

                        // Only lines not in `SIP_REPOSO` whose associated aviso matches the
                        // request are considered as the alarm line.
                        IAlarmaOnline alrm = linea1 as IAlarmaOnline;
                        // miramos el aviso al que pertenece
                        if (linea1.Estado != VoIP.LineaVoIP.EstadoLinea.SIP_REPOSO && alrm.DarIDAvisoAsociado() == desvio.IDAviso)
                        {
                            foreach (ATLinea linea2 in _Lineas)
                            {
                                if (linea2 is ILlamada)
                                {
                                    ILlamada llmd = linea2 as ILlamada;
                                    if (linea2.Estado != VoIP.LineaVoIP.EstadoLinea.SIP_REPOSO && llmd.DarIDAvisoAsociado() == desvio.IDAviso
                                        && llmd.DarIDLlamada() == linea1.IDLlamadaAlarma)
                                    {
                                        // The first `ILineaDesvioAlarma` line is given both lines
                                        // and dials "sip:destination@ip" built from the request.
                                        // No other diversion line is tried.
                                        foreach (ATLinea linea3 in _Lineas)
                                        {
                                            if (linea3 is ILineaDesvioAlarma)
                                            {
                                                (linea3 as ILineaDesvioAlarma).SetDatos(linea1, linea2);
                                                (linea3 as ILineaDesvioAlarma).LlamarDesvio("sip:" + desvio.ExtensionDestino + "@" + desvio.IPDestino);
                                                // `desviado` is checked after each nested loop, so
                                                // one successful diversion stops all three loops and
                                                // at most one diversion runs per request.
                                                desviado = true;
                                                break;
                                            }
                                        }

                                    }
                                }
                                if (desviado)
                                    break;
                            }
                            if (desviado)
                                break;
                        }
                        // si nos lo habían pedido salimos del for
                        if (desviado)
                            break;

                    }
                }

            }

            // Si me piden efectuar una llamada de alarma
            else if (evento is PAComun.ServicioTelefonia.EfectuarLlamadaAlarma)
            {
                // An alarm call request lists terminals to ring. Each type is dialled its own way,
                // and the list is then shortened and re-queued in `_LlamadasAlarmaPendientes`.
                var e = evento as PAComun.ServicioTelefonia.EfectuarLlamadaAlarma;

                // `eliminado` holds the id of the last terminal that was handled. Only that one id
                // is removed from the list afterwards.
                int? eliminado = new int?();

                // A null terminal list does nothing, and `eliminado` stays empty, so the
                // pending-list update below is skipped.
                if (e.IDTerminalesLlamada != null)
                {
                    // por cada terminal
                    using (BDDataContext dbn = new BDDataContext())
                    {
                        // The -5 and -200 branches `break` after handling a terminal. The -50, -44
                        // and -500/-516 branches keep going, so several of those can be dialled in
                        // one pass.
                        foreach (int idt in e.IDTerminalesLlamada)
                        {
                            REC_Recurso t = dbn.REC_Recursos.FirstOrDefault(x => x.ID == idt);
                            if (t != null)
                            {
                                // Type -5 rings the terminal's IP line if one has its phone
                                // number. Otherwise it rings through the first line flagged
                                // `Alarma`.
                                if (t.IDTipoRecurso == -5)
                                {
                                    PAComun.ConfiguracionRecursosXML.Terminal cfg = ExtensionBD.LeerConfiguracion(t) as PAComun.ConfiguracionRecursosXML.Terminal;


                                    LineaFenbeniaIP terminal = _LineasIP.FirstOrDefault(x => x.Telefono == (cfg as PAComun.ConfiguracionRecursosXML.Dispositivo_Telefonico).Telefono);

                                    // si no hay terminal lo ponemos en la línea de alarma
                                    if (terminal == null)
                                    {
                                        // With neither an IP line nor an alarm line, this terminal
                                        // is skipped and the loop moves on to the next id.
                                        ATLinea linea = _Lineas.FirstOrDefault(x => x.Alarma);
                                        if (linea == null)
                                        {
                                            // A skipped terminal leaves `eliminado` unchanged, so
                                            // it stays in the list for the next attempt.
                                            continue;
                                        }

                                        // The alarm line gets the call id before it dials the
                                        // configured phone for the aviso.
                                        eliminado = idt;
                                        // ponemos el ID
                                        linea.IDLlamadaAlarma = e.IDLlamada;

                                        (linea as IAlarmaOnline).LlamarAlarma((cfg as PAComun.ConfiguracionRecursosXML.Dispositivo_Telefonico).Telefono, e.IDAviso);
                                    }
                                    else
                                    {
                                        eliminado = idt;
                                        terminal.IDLlamadaAlarma = e.IDLlamada;
                                        terminal.LlamarAlarma(e.IDAviso);
                                    }
                                    // After handling a -5 terminal the loop stops. For example,
                                    // with list [7, 9] where 7 is -5, only 7 is rung, 7 is
                                    // removed, and [9] is re-queued.
                                    break;
                                }

                                // Si es terminal MEDIP
                                else if (t.IDTipoRecurso == -200)
                                {
                                    // Type -200 uses the first `Idle` line and dials the
                                    // terminal's SIP extension on a host read from the
                                    // configuration of service 16.
                                    PAComun.ConfiguracionRecursosXML.TerminalMEDIP cfg = ExtensionBD.LeerConfiguracion(t) as PAComun.ConfiguracionRecursosXML.TerminalMEDIP;

                                    // Envia alarma a la primera línea de la consola que este libre
                                    ATLinea linea = _Lineas.FirstOrDefault(x => x.Idle);
                                    if (linea == null)
                                        continue;

                                    // Guardo id de la llamada de la alarma en la linea
                                    eliminado = idt;
                                    // `eliminado` and the line's alarm call id are set before the
                                    // service lookup. If that lookup fails, both stay set although
                                    // no call is made.
                                    linea.IDLlamadaAlarma = e.IDLlamada;

                                    // Obtengo la IP del Telecatel
                                    PGT_Servicio servicioDravavio = dbn.PGT_Servicios.FirstOrDefault(x => x.ID == 16);
                                    // Without that service record the terminal is skipped. Because
                                    // `eliminado` already holds this id, it is still removed from
                                    // the list afterwards.
                                    if (servicioDravavio == null)
                                        continue;

                                    PAComun.ServicioIntegracionDravavio.ConfiguracionServicioDravavio cfgDravavio = (PAComun.ServicioIntegracionDravavio.ConfiguracionServicioDravavio)PAComun.ExtensionBD.LeerConfiguracion(servicioDravavio);

                                    (linea as ILineaDesvioAlarma).LlamarAlarma("sip:" + cfg.ExtensionSIP + "@" + cfgDravavio.IPSIPDravavio, e.IDAviso);
                                    // A handled -200 terminal also ends the loop, like the -5
                                    // case.
                                    break;
                                }

                                else if (t.IDTipoRecurso == -50)
                                {
                                    // Type -50 dials its configured phone on the central IP
                                    // through the first diversion-capable line.
                                    PAComun.ConfiguracionRecursosXML.Terminal_Norlador cfg = ExtensionBD.LeerConfiguracion(t) as PAComun.ConfiguracionRecursosXML.Terminal_Norlador;

                                    // Envia alarma a la primera línea de la consola que este libre
                                    ATLinea linea = _Lineas.FirstOrDefault(x => x is ILineaDesvioAlarma);
                                    // The -50 path uses the first diversion line, whether or not
                                    // it is free.
                                    if (linea != null)
                                    {
                                        // Guardo id de la llamada de la alarma en la linea
                                        eliminado = idt;
                                        // If no diversion-capable line exists, the terminal is not
                                        // marked as handled and stays in the list.
                                        linea.IDLlamadaAlarma = e.IDLlamada;

                                        (linea as ILineaDesvioAlarma).LlamarAlarma("sip:" + (cfg as PAComun.ConfiguracionRecursosXML.Dispositivo_Telefonico).Telefono + "@" + Servicio.MiConfiguracion.IPCentral, e.IDAviso);
                                    }
                                }

                                else if (t.IDTipoRecurso == -44)
                                {
                                    // Type -44 terminals are marked as handled even when no IP
                                    // line claims them, so they are removed from the list in any
                                    // case.
                                    LineaFenbeniaIP terminal = _LineasIP.FirstOrDefault(x => x.SoyTerminal(t.ID));
                                    eliminado = idt;

                                    if (terminal != null)
                                    {
                                        // si es el emisor lo llamamos con alarma, si no no deberíamos porque estas llamadas no tienen que pillar a los adjuntos al principio
                                        // SI les notificamos a los demás que también oigan la alarma a su manera, y no por una porta independiente para cada uno
                                        terminal.IDLlamadaAlarma = e.IDLlamada;

                                        // Only the originating terminal gets the full alarm call.
                                        // The other terminals of the same alarm get
                                        // `LlamarAlarmaDirecta`.
                                        if (e.IDTerminalOrigen == t.ID)
                                        {
                                            terminal.LlamarAlarma(e.IDAviso);
                                        }
                                        else
                                        {
                                            terminal.LlamarAlarmaDirecta(e.IDAviso);
                                        }
                                    }
                                }
                                else if (t.IDTipoRecurso == -500 || t.IDTipoRecurso == -516)
                                {
                                    // Types -500 and -516 follow the same rule as -44, except that
                                    // the originating terminal's call also carries `GuidAlarma`.
                                    LineaFenbeniaIP terminal = _LineasIP.FirstOrDefault(x => x.SoyTerminal(t.ID));

                                    eliminado = idt;
                                    if (terminal != null)
                                    {
                                        terminal.IDLlamadaAlarma = e.IDLlamada;
                                        // si es el emisor lo llamamos con alarma, si no no deberíamos porque estas llamadas no tienen que pillar a los adjuntos al principio
                                        // SI les notificamos a los demás que también oigan la alarma a su manera, y no por una porta independiente para cada uno
                                        if (e.IDTerminalOrigen == t.ID)
                                        {
                                            terminal.LlamarAlarma(e.IDAviso, e.GuidAlarma);
                                        }
                                        else
                                        {
                                            terminal.LlamarAlarmaDirecta(e.IDAviso);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Every pending entry with this call id is replaced. The request itself, minus the
                // handled terminal, is added back only while terminals remain.
                if (eliminado.HasValue)
                {
                    lock (_LlamadasAlarmaPendientes)
                    {
                        _LlamadasAlarmaPendientes.RemoveAll(x => x.IDLlamada == e.IDLlamada);
                        // Only one id is removed per event, even when the loop dialled several
                        // -44/-500/-516/-50 terminals in the same pass.
                        e.IDTerminalesLlamada.Remove(eliminado.Value);

                        // si quedan terminales en la lista de la alarma lo mandamos otra vez
                        if (e.IDTerminalesLlamada.Count > 0)
                        {
                            _LlamadasAlarmaPendientes.Add(e);
                        }
                    }

                }
            }
            // Alarmas de aperturas nocturnas
            else if (evento is Eventos.EventoAlarmaAperturaNocturna)
            {
                // Night-opening alarms are routed by `numCentral` against `Numero` and handled
                // only by a `LineaFenbeniaTerminalIP`.
                LineaFenbeniaIP fenbeniaIp = _LineasIP.FirstOrDefault(x => x.Numero == (evento as Eventos.EventoAlarmaAperturaNocturna).numCentral);
                if (fenbeniaIp != null && fenbeniaIp is LineaFenbeniaTerminalIP)
                {
                     (fenbeniaIp as LineaFenbeniaTerminalIP).CrearAlarmaAperturaNocturna(evento as Eventos.EventoAlarmaAperturaNocturna);
                }
            }
            


            // En el caso de que sea para una línea específica se lo pasamos, para todas se lo pasamos también 
            foreach (ATLinea linea in Lineas)
            {
                // After the specific handling, each line receives the event only if
                // `_ListaEventosLineas` registers the event's type for that line's type.
                if (_ListaEventosLineas[linea.GetType()] != null && _ListaEventosLineas[linea.GetType()].Contains(evento.GetType()))
                {
                    linea.OnEventoRecibido(evento);
                }
            }
            // IP lines are not filtered: every entry in `_LineasIP` receives every event that
            // reaches this point.
            foreach (LineaFenbeniaIP linea in _LineasIP)
            {
                linea.OnEventoRecibido(evento);
            }
        }
    }
}
