/*
 * Runs the loop that handles urgent tag events and pending companion checks, and lets other code
 * queue events for it. EnviarEventoUrgente stamps each event with the current time and appends it
 * to _ListaEventosUrgentes. ProcesarEventosUrgentes polls every 10 ms and does two jobs on each
 * pass. About once a second it re-examines tags that entered a forbidden zone while they could be
 * accompanied. It then drains the queued events, updating the shared _PosicionesTag state, raising
 * button or forbidden-zone alarms and pulsing door-controller relays. DarReceiverMasCercano finds,
 * for a point, the nearest other receiver on the same floor plan.
 */
using BD;
using PAComun.Clases.Areas.Servicios.Servicio_IntegracionRoamAlert;
using PGNucleo;
using Servicio_IntegracionRoamAlert.Eventos;
using Servicio_IntegracionRoamAlert.Interfaces;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;

namespace Servicio_IntegracionRoamAlert;

public partial class Servicio_IntegracionRoamAlert : PGServicio, INotificacion
{
    /// <summary>
    /// Runs until an EventoSalir is dequeued, so it is meant to run on its own thread. Exceptions
    /// from one pass are logged and the loop keeps going. When a pass fails before the queue is
    /// trimmed, the events stay queued and are seen again on the next pass.
    /// </summary>
    private void ProcesarEventosUrgentes()
    {
        // Marks when the companion check last ran. Starting at Now delays the first check by about
        // one second.
        DateTime lastTime = DateTime.Now;
        while (true)
        {
            try
            {
                // Throttles the companion check to roughly once per second, while the event queue
                // below is drained on every 10 ms pass.
                if ((DateTime.Now - lastTime).TotalSeconds > 1.0)
                {
                    // Lock order here is _ListaAcompañantesPendientes, then _Acompañantes. The
                    // zone check below takes _ListaAcompañantesPendientes while already holding
                    // _TagZonas and _PosicionesTag.
                    lock (_ListaAcompañantesPendientes)
                    {
                        foreach (AcompañantePendiente acompañantePendiente in _ListaAcompañantesPendientes)
                        {
                            bool acompañado;
                            lock (_Acompañantes)
                            {
                                acompañado = EstaAcompañado(acompañantePendiente.IDTag, acompañantePendiente.IDZona);
                            }
                            // An accompanied entry is left untouched, so it is checked again each
                            // second until the 5 second expiry at the RemoveAll below. If the
                            // companion leaves within that window, the alarm still fires.
                            if (!acompañado)
                            {
                                // A tag with no position entry gets no alarm here, but the entry
                                // is still marked as sent and is dropped.
                                if (_PosicionesTag.ContainsKey(acompañantePendiente.IDTag))
                                {
                                    // Raises the alarm unless the tag is already in alarm for this
                                    // same zone. For example, EnAlarma true with UltimaZonaAlarma
                                    // 7 skips a pending entry for zone 7 but alarms for zone 9. No
                                    // last zone at all always alarms.
                                    if (!_PosicionesTag[acompañantePendiente.IDTag].EnAlarma || !_PosicionesTag[acompañantePendiente.IDTag].UltimaZonaAlarma.HasValue || _PosicionesTag[acompañantePendiente.IDTag].UltimaZonaAlarma != acompañantePendiente.IDZona)
                                    {
                                        // Records time and zone before raising the alarm, so the
                                        // repeat test above and in the zone check sees this alarm.
                                        _PosicionesTag[acompañantePendiente.IDTag].UltimaVezAlarma = DateTime.Now;
                                        _PosicionesTag[acompañantePendiente.IDTag].UltimaZonaAlarma = acompañantePendiente.IDZona;
                                        // The third argument is 0 here and in the forbidden-zone
                                        // branch below. The UHF branch passes the receiver's
                                        // IDRecurso instead.
                                        GenerarAlarmaZonaNoPermitida(acompañantePendiente.IDTag, acompañantePendiente.IDZona, 0);
                                        // The relay pulsed is the last relay-capable receiver that
                                        // saw the tag. It is not necessarily the one for the zone,
                                        // since the tag may have moved during the companion wait.
                                        uint? ultimoDoorController = _PosicionesTag[acompañantePendiente.IDTag].UltimoDoorController;
                                        if (ultimoDoorController.HasValue)
                                        {
                                            Receiver doorcon = _Receivers.FirstOrDefault((Receiver x) => x.ID == _PosicionesTag[acompañantePendiente.IDTag].UltimoDoorController);
                                            if (TieneRele(doorcon))
                                            {
                                                // Searches the buses for the one reporting a
                                                // receiver with that serial number. Only the first
                                                // match is pulsed.
                                                foreach (BusRoamAlert bus in _Buses)
                                                {
                                                    BusRoamAlert.Receiver receiver = bus.DarEstadoReceivers().FirstOrDefault((BusRoamAlert.Receiver x) => x.NumSerie == doorcon.ID);
                                                    if (receiver != null)
                                                    {
                                                        bus.ActivarReleDoorController(receiver);
                                                        // The relay is activated twice, 5 ms apart,
                                                        // mirroring the immediate-alarm path below.
                                                        Thread.Sleep(5);
                                                        bus.ActivarReleDoorController(receiver);
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                acompañantePendiente.AlarmaEnviada = true;
                            }
                        }
                        // Drops entries older than 5 seconds and those whose alarm was handled.
                        // For example, an entry created at 10:00:00 that stays accompanied is gone
                        // on the first check after 10:00:05.
                        _ListaAcompañantesPendientes.RemoveAll((AcompañantePendiente x) => (DateTime.Now - x.FechaEntrada).TotalSeconds > 5.0 || x.AlarmaEnviada);
                        lastTime = DateTime.Now;
                    }
                }
                // Holding this lock for the whole drain blocks EnviarEventoUrgente. So no event
                // can arrive between the snapshot of horaActual and the RemoveAll that trims by
                // it.
                lock (_ListaEventosUrgentes)
                {
                    // One timestamp is used both to select events and to remove them, so exactly
                    // the processed ones are removed. Since enqueue stamps Now, this is every
                    // queued event.
                    DateTime horaActual = DateTime.Now;
                    foreach (PGEvento evento in from x in _ListaEventosUrgentes
                                                where x.Tiempo <= horaActual
                                                select x.Evento)
                    {
                        if (evento is EventoSalir)
                        {
                            // A stop request discards every queued event, including any later in
                            // this same batch, and ends the loop and so the thread.
                            _ListaEventosUrgentes.Clear();
                            return;
                        }
                        if (evento is PAComun.Clases.Areas.Servicios.Servicio_IntegracionRoamAlert.EventoTagPulsado)
                        {
                            PAComun.Clases.Areas.Servicios.Servicio_IntegracionRoamAlert.EventoTagPulsado eventoTagPulsado = evento as PAComun.Clases.Areas.Servicios.Servicio_IntegracionRoamAlert.EventoTagPulsado;
                            try
                            {
                                // X6 prints the tag as six upper-case hex digits, for example
                                // 0x00A1B2 as 00A1B2.
                                MensajeLog("", "Procesando evento EventoTagPulsado para el tag " + eventoTagPulsado.Tag.ToString("X6"), FServicioRoamAlert.TipoMensajeLog.DEBUG, false, false);
                                EscribirLogPotenciasRecibidas("Procesando evento EventoTagPulsado para el tag " + eventoTagPulsado.Tag.ToString("X6"));
                                // With triangulation on a press, the button alarm is not raised
                                // here. The tag's earlier samples are cleared and the alarm is
                                // flagged as deferred, so a fresh position fix can raise it later.
                                // A pressed tag with no position entry gets one, as a first press
                                // on the bus does, so its deferred alarm is kept.
                                if ((base.Configuracion as ConfiguracionServicioRoamAlert).TriangulacionAlPulsar)
                                {
                                    // Ensures a position entry exists under the lock, so the
                                    // deferred flag set below has somewhere to live.
                                    lock (_PosicionesTag)
                                    {
                                        if (!_PosicionesTag.ContainsKey(eventoTagPulsado.Tag))
                                        {
                                            _PosicionesTag.Add(eventoTagPulsado.Tag, new PosicionTag());
                                        }
                                    }
                                    if (_PosicionesTag.Keys.Contains(eventoTagPulsado.Tag))
                                    {
                                        lock (_PosicionesTag)
                                        {
                                            EscribirLogPotenciasRecibidas("Posponiendo lanzamiento de alarma de botón para tag " + eventoTagPulsado.Tag.ToString("X6"));
                                            // Clearing Anteriores drops earlier samples, so the
                                            // deferred alarm rests only on readings taken after
                                            // the press.
                                            _PosicionesTag[eventoTagPulsado.Tag].Anteriores.Clear();
                                            _PosicionesTag[eventoTagPulsado.Tag].AlarmaDiferida = true;
                                        }
                                        continue;
                                    }
                                    continue;
                                }
                                else
                                {
                                    // Without triangulation the button alarm is raised at once,
                                    // with no position update.
                                    GenerarAlarmaBoton(eventoTagPulsado.Tag);
                                }
                                continue;
                            }
                            catch (Exception ex)
                            {
                                // Errors in one button event are logged here and do not stop the
                                // remaining events of the batch.
                                PGLog.LogError("Error procesando boton: Tag " + eventoTagPulsado.Tag.ToString("X6"), ex);
                                continue;
                            }
                        }
                        if (evento is EventoTagEnCampo)
                        {
                            EventoTagEnCampo eventoTagEnCampo = evento as EventoTagEnCampo;
                            // Looks up the receiver by the event's receiver ID. The result is null
                            // when the ID is not configured, which each step below checks.
                            Receiver receiverEvento = _Receivers.FirstOrDefault((Receiver x) => x.ID == eventoTagEnCampo.Receiver);
                            lock (_PosicionesTag)
                            {
                                // Defaults to true, so a tag seen for the first time counts as
                                // changing floor when its position is processed.
                                bool pisoCambia = true;
                                if (_PosicionesTag.ContainsKey(eventoTagEnCampo.Tag))
                                {
                                    if (receiverEvento != null)
                                    {
                                        _PosicionesTag[eventoTagEnCampo.Tag].X = receiverEvento.Posicion.X;
                                        _PosicionesTag[eventoTagEnCampo.Tag].Y = receiverEvento.Posicion.Y;
                                        // Compared before IDPlanta is overwritten on the next
                                        // line. Otherwise the floor could never appear to change.
                                        pisoCambia = _PosicionesTag[eventoTagEnCampo.Tag].IDPlanta != receiverEvento.IDZonaPlanta;
                                        _PosicionesTag[eventoTagEnCampo.Tag].IDPlanta = receiverEvento.IDZonaPlanta;
                                    }
                                    _PosicionesTag[eventoTagEnCampo.Tag].UltimaVezVisto = DateTime.Now;
                                    _PosicionesTag[eventoTagEnCampo.Tag].UltimaDeteccion = DateTime.Now;
                                    if (receiverEvento == null)
                                    {
                                        // An unknown receiver ends handling of this event once the
                                        // timestamps are refreshed. continue moves to the next
                                        // queued event, skipping position processing and the zone
                                        // and companion checks.
                                        continue;
                                    }
                                    // From here on receiverEvento is dereferenced without a null check,
                                    // so this line assumes the receiver ID is in _Receivers.
                                    _PosicionesTag[eventoTagEnCampo.Tag].UltimoPiso = receiverEvento.IDZonaPlanta;
                                    // The door-controller time is refreshed on every sighting by a
                                    // known receiver. UltimoDoorController changes only when the
                                    // receiver has a relay.
                                    _PosicionesTag[eventoTagEnCampo.Tag].UltimaVezDoorController = DateTime.Now;
                                    if (TieneRele(receiverEvento))
                                    {
                                        _PosicionesTag[eventoTagEnCampo.Tag].UltimoDoorController = receiverEvento.ID;
                                    }
                                    // Tests bits 20 to 23 of the receiver ID for the value 8. For
                                    // example, 0x8A1234 & 0xF00000 is 0x800000, which equals
                                    // 8388608, while 0x4A1234 gives 0x400000.
                                    if ((receiverEvento.ID & 0xF00000) == 8388608)
                                    {
                                        _PosicionesTag[eventoTagEnCampo.Tag].UltimaVezWTR = DateTime.Now;
                                    }
                                    using BDDataContext dc = new BDDataContext();
                                    // Earlier samples are dropped so the fix below rests only on
                                    // this receiver's single area.
                                    _PosicionesTag[eventoTagEnCampo.Tag].Anteriores.Clear();
                                    // The position is the receiver's own coordinates, and its one
                                    // AreaReceiver is the receiver's rectangle of Ancho by Alto.
                                    ProcesarPosicionTag(dc, eventoTagEnCampo.Tag, receiverEvento.Posicion.X, receiverEvento.Posicion.Y, pisoCambia, receiverEvento.IDZonaPlanta, new List<AreaReceiver>
                                        {
                                            new AreaReceiver(receiverEvento.Posicion.X, receiverEvento.Posicion.Y, receiverEvento.Ancho, receiverEvento.Alto)
                                        });
                                }
                                else
                                {
                                    // A new tag is stored only when its receiver is known. An
                                    // unknown receiver adds nothing and the zone check below is
                                    // skipped too.
                                    PosicionTag posicionTag = new PosicionTag();
                                    if (receiverEvento != null)
                                    {
                                        posicionTag.UltimoPiso = receiverEvento.IDZonaPlanta;
                                    }
                                    if (receiverEvento != null)
                                    {
                                        posicionTag.X = receiverEvento.Posicion.X;
                                        posicionTag.Y = receiverEvento.Posicion.Y;
                                        posicionTag.IDPlanta = receiverEvento.IDZonaPlanta;
                                        posicionTag.UltimaVezVisto = DateTime.Now;
                                        posicionTag.UltimaDeteccion = DateTime.Now;
                                        posicionTag.UltimoPiso = receiverEvento.IDZonaPlanta;
                                        // Unlike a known tag, a new tag gets the door-controller
                                        // time only when the receiver has a relay.
                                        if (TieneRele(receiverEvento))
                                        {
                                            posicionTag.UltimaVezDoorController = DateTime.Now;
                                            posicionTag.UltimoDoorController = receiverEvento.ID;
                                        }
                                        if ((receiverEvento.ID & 0xF00000) == 8388608)
                                        {
                                            posicionTag.UltimaVezWTR = DateTime.Now;
                                        }
                                        _PosicionesTag.Add(eventoTagEnCampo.Tag, posicionTag);
                                        using BDDataContext dc = new BDDataContext();
                                        // pisoCambia is passed as true because there is no earlier
                                        // floor to compare with.
                                        ProcesarPosicionTag(dc, eventoTagEnCampo.Tag, receiverEvento.Posicion.X, receiverEvento.Posicion.Y, true, receiverEvento.IDZonaPlanta, new List<AreaReceiver>
                                        {
                                            new AreaReceiver(receiverEvento.Posicion.X, receiverEvento.Posicion.Y, receiverEvento.Ancho, receiverEvento.Alto)
                                        });
                                    }
                                }
                            }
                            // Lock order for the zone check is _TagZonas, then _PosicionesTag. The
                            // UHF branch uses the same order.
                            lock (_TagZonas)
                            {
                                lock (_PosicionesTag)
                                {
                                    // Only tags with a zone profile in _TagZonas are checked.
                                    // Others are never alarmed for zones here.
                                    if (receiverEvento != null && _TagZonas.ContainsKey(eventoTagEnCampo.Tag))
                                    {
                                        List<ZonaPerfil> zonas = _TagZonas[eventoTagEnCampo.Tag].Zonas;
                                        List<Zona> zonasReceiver = new List<Zona>();
                                        // A receiver at (0,0) has no usable coordinates, so the
                                        // check falls back to the receiver's own configured zone
                                        // rather than a geometric lookup.
                                        if (receiverEvento.Posicion.X != 0 || receiverEvento.Posicion.Y != 0)
                                        {
                                            using BDDataContext dc = new BDDataContext();
                                            zonasReceiver = DarZonasXY(dc, receiverEvento.IDZonaPlanta, receiverEvento.Posicion.X, receiverEvento.Posicion.Y, eventoTagEnCampo.Tag);
                                        }
                                        else
                                        {
                                            zonasReceiver = new List<Zona>
                                            {
                                                new Zona
                                                {
                                                    // The fallback zone's EsPermitida has no effect on
                                                    // the outcome. Only the tag's profile entry decides,
                                                    // at the next steps.
                                                    EsPermitida = false,
                                                    IDPlanta = receiverEvento.IDZonaPlanta,
                                                    IDZona = receiverEvento.IDZona
                                                }
                                            };
                                        }
                                        foreach (Zona zona in zonasReceiver)
                                        {
                                            ZonaPerfil zonaPerfil = zonas.FirstOrDefault((ZonaPerfil x) => x.IDZona == zona.IDZona);
                                            // A zone absent from the tag's profile is ignored,
                                            // neither allowed nor alarmed.
                                            if (zonaPerfil == null)
                                            {
                                                continue;
                                            }
                                            // Only zones that are forbidden with no time allowance
                                            // alarm at once. A nonzero TiempoMax is not acted on
                                            // here.
                                            if (zonaPerfil.EsPermitida || zonaPerfil.TiempoMax != 0)
                                            {
                                                continue;
                                            }
                                            // A tag that may be accompanied is not alarmed now. It
                                            // is queued so the once-per-second check can decide
                                            // after its companion is evaluated.
                                            if (PuedeEstarAcompañado(eventoTagEnCampo.Tag))
                                            {
                                                AcompañantePendiente acompañantePendiente2 = new AcompañantePendiente();
                                                acompañantePendiente2.FechaEntrada = DateTime.Now;
                                                acompañantePendiente2.IDTag = eventoTagEnCampo.Tag;
                                                acompañantePendiente2.IDZona = zona.IDZona;
                                                lock (_ListaAcompañantesPendientes)
                                                {
                                                    // Deduplicates by tag and zone, so repeated
                                                    // sightings do not restart the 5 second window of an
                                                    // existing entry.
                                                    if (_ListaAcompañantesPendientes.FirstOrDefault((AcompañantePendiente x) => x.IDTag == acompañantePendiente2.IDTag && x.IDZona == acompañantePendiente2.IDZona) == null)
                                                    {
                                                        _ListaAcompañantesPendientes.Add(acompañantePendiente2);
                                                    }
                                                }
                                                continue;
                                            }
                                            // Suppresses a repeat alarm while the tag is still in
                                            // alarm for this same zone.
                                            if (_PosicionesTag[eventoTagEnCampo.Tag].EnAlarma && _PosicionesTag[eventoTagEnCampo.Tag].UltimaZonaAlarma == zona.IDZona)
                                            {
                                                continue;
                                            }
                                            _PosicionesTag[eventoTagEnCampo.Tag].UltimaVezAlarma = DateTime.Now;
                                            _PosicionesTag[eventoTagEnCampo.Tag].UltimaZonaAlarma = zona.IDZona;
                                            GenerarAlarmaZonaNoPermitida(eventoTagEnCampo.Tag, zona.IDZona, 0);
                                            // The relay pulsed is the receiver that saw the tag,
                                            // and only if it has one.
                                            if (!TieneRele(receiverEvento))
                                            {
                                                continue;
                                            }
                                            foreach (BusRoamAlert bus in _Buses)
                                            {
                                                // Matches the bus receiver by serial number equal to
                                                // the configured receiver ID.
                                                BusRoamAlert.Receiver receiverBus = (from x in bus.DarEstadoReceivers()
                                                                                   where x.NumSerie == receiverEvento.ID
                                                                                   select x).FirstOrDefault();
                                                if (receiverBus != null)
                                                {
                                                    bus.ActivarReleDoorController(receiverBus);
                                                    Thread.Sleep(5);
                                                    bus.ActivarReleDoorController(receiverBus);
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                                // Finishes this event, so an EventoTagEnCampo never falls through
                                // to the UHF handling below.
                                continue;
                            }
                        }
                        // Events of any other type are skipped but still removed by the RemoveAll
                        // after the loop.
                        if (!(evento is EventoTagEnCampoUHF))
                        {
                            continue;
                        }
                        PGLog.LogInfo("EventoTagUHF: Inicio del procesamiento");
                        EventoTagEnCampoUHF eventoTagEnCampoUHF = evento as EventoTagEnCampoUHF;
                        Receiver receiverUHF = _Receivers.FirstOrDefault((Receiver x) => x.ID == eventoTagEnCampoUHF.Receiver);
                        lock (_PosicionesTag)
                        {
                            PosicionTag posicionTag2;
                            if (_PosicionesTag.ContainsKey(eventoTagEnCampoUHF.Tag))
                            {
                                posicionTag2 = _PosicionesTag[eventoTagEnCampoUHF.Tag];
                                // As with other sightings, earlier samples are cleared. Unlike
                                // EventoTagEnCampo, an entry is created even when the receiver is
                                // unknown.
                                posicionTag2.Anteriores.Clear();
                            }
                            else
                            {
                                posicionTag2 = new PosicionTag();
                                _PosicionesTag.Add(eventoTagEnCampoUHF.Tag, posicionTag2);
                            }
                            // receiverUHF is dereferenced here only when it is known. An unknown
                            // receiver ID reaches the null-receiver log message below.
                            if (receiverUHF != null)
                            {
                                posicionTag2.UltimoPiso = receiverUHF.IDZonaPlanta;
                                posicionTag2.X = receiverUHF.Posicion.X;
                                posicionTag2.Y = receiverUHF.Posicion.Y;
                                posicionTag2.IDPlanta = receiverUHF.IDZonaPlanta;
                            }
                            posicionTag2.UltimaVezVisto = DateTime.Now;
                            posicionTag2.UltimaDeteccion = DateTime.Now;
                            // Resetting TiempoFuera marks the tag as present now, whatever
                            // receiver reported it.
                            posicionTag2.TiempoFuera = null;
                            if (receiverUHF != null)
                            {
                                posicionTag2.IDUltimaZona = receiverUHF.IDZona;
                            }
                        }
                        lock (_TagZonas)
                        {
                            lock (_PosicionesTag)
                            {
                                // The branch chain logs why an event is ignored: first an unknown
                                // receiver, then a tag without a zone profile.
                                if (receiverUHF != null && _TagZonas.ContainsKey(eventoTagEnCampoUHF.Tag))
                                {
                                    List<ZonaPerfil> zonas2 = _TagZonas[eventoTagEnCampoUHF.Tag].Zonas;
                                    List<Zona> zonasReceiver = new List<Zona>();
                                    using (BDDataContext dc = new BDDataContext())
                                    {
                                        // Always uses the coordinate lookup, even at (0,0). There
                                        // is no fallback to the receiver's own zone as in the
                                        // other branch.
                                        zonasReceiver = DarZonasXY(dc, receiverUHF.IDZonaPlanta, receiverUHF.Posicion.X, receiverUHF.Posicion.Y, eventoTagEnCampoUHF.Tag);
                                    }
                                    if (zonasReceiver.Count == 0)
                                    {
                                        PGLog.LogInfo(string.Format("EventoTagUHF: No hay zonas. X={0}, Y={1}, tag={2}", receiverUHF.Posicion.X, receiverUHF.Posicion.Y, eventoTagEnCampoUHF.Tag.ToString("X6")));
                                    }
                                    foreach (Zona zona2 in zonasReceiver)
                                    {
                                        ZonaPerfil zonaPerfil2 = zonas2.FirstOrDefault((ZonaPerfil x) => x.IDZona == zona2.IDZona);
                                        if (zonaPerfil2 == null)
                                        {
                                            PGLog.LogInfo("EventoTagUHF: zonasPerfil es null");
                                            continue;
                                        }
                                        // Same rule as the other branch: only forbidden zones with
                                        // TiempoMax 0 alarm. There is no companion deferral for
                                        // UHF tags.
                                        if (!zonaPerfil2.EsPermitida && zonaPerfil2.TiempoMax == 0)
                                        {
                                            // Alarms unless already in alarm for this zone. For
                                            // example, UltimaZonaAlarma 3 with zone 5 alarms
                                            // again.
                                            if (!_PosicionesTag[eventoTagEnCampoUHF.Tag].EnAlarma || _PosicionesTag[eventoTagEnCampoUHF.Tag].UltimaZonaAlarma != zona2.IDZona)
                                            {
                                                _PosicionesTag[eventoTagEnCampoUHF.Tag].UltimaVezAlarma = DateTime.Now;
                                                _PosicionesTag[eventoTagEnCampoUHF.Tag].UltimaZonaAlarma = zona2.IDZona;
                                                using (BDDataContext dc = new BDDataContext())
                                                {
                                                    // Stores a location record at the receiver's
                                                    // coordinates and zone. IDRecursoTag is null when
                                                    // DarTag finds no tag record.
                                                    LOC_Localizacion localizacion = new LOC_Localizacion
                                                    {
                                                        Fecha = DateTime.Now,
                                                        X = receiverUHF.Posicion.X,
                                                        Y = receiverUHF.Posicion.Y,
                                                        IDZona = receiverUHF.IDZona,
                                                        IDZonaPlano = receiverUHF.IDZonaPlanta,
                                                        IDRecursoTag = DarTag(dc, eventoTagEnCampoUHF.Tag)?.ID,
                                                        IDPersonaLocalizada = eventoTagEnCampoUHF.IdPersona
                                                    };
                                                    // A failed insert is swallowed, so the alarm below
                                                    // is raised whether or not the location was saved.
                                                    try
                                                    {
                                                        dc.LOC_Localizacions.InsertOnSubmit(localizacion);
                                                        dc.SubmitChanges();
                                                    }
                                                    catch
                                                    {
                                                    }
                                                    PGLog.LogInfo(string.Format("EventoTagUHF: Solicitando generar alarma errantes. tag {0}, idPersonaLocalizada {1}", localizacion.IDRecursoTag, eventoTagEnCampoUHF.IdPersona));
                                                }
                                                // Passes the receiver's IDRecurso, where the other
                                                // alarm calls pass 0.
                                                GenerarAlarmaZonaNoPermitida(eventoTagEnCampoUHF.Tag, zona2.IDZona, receiverUHF.IDRecurso);
                                                // Called with false right after the alarm, for every
                                                // UHF alarm raised here.
                                                _PosicionesTag[eventoTagEnCampoUHF.Tag].SetEstaEnAlarma(eventoTagEnCampoUHF.Tag, false);
                                            }
                                            else
                                            {
                                                PGLog.LogInfo("EventoTagUHF: NO SE LANZA ALARMA PORQUE EL TAG YA ESTÁ EN ALARMA");
                                            }
                                        }
                                        else
                                        {
                                            PGLog.LogInfo("EventoTagUHF: zonaPerfil es Permitida");
                                        }
                                    }
                                }
                                else if (receiverUHF == null)
                                {
                                    PGLog.LogInfo("EventoTagUHF: SE IGNORA EL EVENTO PORQUE Receiver == null");
                                }
                                else
                                {
                                    PGLog.LogInfo($"EventoTagUHF: SE IGNORA EL EVENTO PORQUE TagZonas no contiene el tag {eventoTagEnCampoUHF.Tag}");
                                }
                            }
                        }
                        PGLog.LogInfo("EventoTagUHF: Fin del procesamiento");
                    }
                    // Removes exactly the events selected above, by the shared horaActual.
                    _ListaEventosUrgentes.RemoveAll((_EventoEncolado x) => x.Tiempo <= horaActual);
                }
            }
            catch (Exception ex)
            {
                // Logs and continues. The 10 ms sleep below still runs, so a failing pass repeats
                // at the polling rate.
                PGLog.LogError("Error procesando mensajes urgentes", ex);
            }
            // Polling delay between passes. Queued events wait up to about this long before
            // handling.
            Thread.Sleep(10);
        }
    }

    /// <summary>
    /// Queues an event for the urgent loop. Stamping it with Now makes it due on the next pass, in
    /// arrival order.
    /// </summary>
    private void EnviarEventoUrgente(PGEvento evento)
    {
        lock (_ListaEventosUrgentes)
        {
            _EventoEncolado item = new _EventoEncolado
            {
                Evento = evento,
                Tiempo = DateTime.Now
            };
            _ListaEventosUrgentes.Add(item);
        }
    }

    /// <summary>
    /// Returns the ID of the receiver nearest to p that shares numserie's floor plan. The receiver
    /// numserie itself and IDs with 0x800000 in bits 20 to 23 are excluded. Returns null when
    /// numserie is unknown or no candidate exists.
    /// </summary>
    private uint? DarReceiverMasCercano(Point p, uint numserie)
    {
        uint? masCercano = null;
        // Starting at MaxValue makes the first eligible candidate always win.
        double distanciaMinima = double.MaxValue;
        Receiver receiver = _Receivers.FirstOrDefault((Receiver x) => x.ID == numserie);
        if (receiver == null)
        {
            return null;
        }
        foreach (Receiver candidato in _Receivers)
        {
            // Candidates must be on the same IDZonaPlanta as the reference receiver. For example,
            // 0x812345 is excluded by the mask test, while 0x412345 qualifies.
            if (candidato.ID != numserie && candidato.IDZonaPlanta == receiver.IDZonaPlanta && (candidato.ID & 0xF00000) != 8388608)
            {
                double distancia = Distancia(p, candidato.Posicion);
                // A strict comparison keeps the earliest candidate in _Receivers on a tie in
                // distance.
                if (distancia < distanciaMinima)
                {
                    distanciaMinima = distancia;
                    masCercano = candidato.ID;
                }
            }
        }
        return masCercano;
    }
}
