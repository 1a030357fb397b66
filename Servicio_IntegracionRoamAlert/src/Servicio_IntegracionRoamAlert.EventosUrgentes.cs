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
    /// Worker loop that runs until an EventoSalir is dequeued. Each pass first resolves pending
    /// companion checks at most once per second, then drains every queued urgent event whose time
    /// has arrived, then sleeps 10 ms. Any exception is logged and the loop goes on, so one bad
    /// event never stops the thread.
    /// </summary>
    private void ProcesarEventosUrgentes()
    {
        DateTime lastTime = DateTime.Now;
        while (true)
        {
            try
            {
                // Companion checks are throttled: with the 10 ms sleep, this block runs about once
                // every 100 passes, not on every pass.
                if ((DateTime.Now - lastTime).TotalSeconds > 1.0)
                {
                    lock (_ListaAcompañantesPendientes)
                    {
                        // Lock order here is _ListaAcompañantesPendientes, then _Acompañantes.
                        // Code that takes both must use the same order or the two threads can
                        // deadlock.
                        foreach (AcompañantePendiente acompañantePendiente in _ListaAcompañantesPendientes)
                        {
                            bool flag;
                            lock (_Acompañantes)
                            {
                                flag = EstaAcompañado(acompañantePendiente.IDTag, acompañantePendiente.IDZona);
                            }
                            // A tag that is still unaccompanied when this pass runs gets the
                            // forbidden-zone alarm. An entry that is accompanied stays in the list
                            // until its 5 s window runs out.
                            if (!flag)
                            {
                                if (_PosicionesTag.ContainsKey(acompañantePendiente.IDTag))
                                {
                                    // The alarm is suppressed only when the tag is already in
                                    // alarm for this same zone. A tag not in alarm, with no
                                    // previous alarm zone, or whose last alarm was for a different
                                    // zone raises a new one.
                                    if (!_PosicionesTag[acompañantePendiente.IDTag].EnAlarma || !_PosicionesTag[acompañantePendiente.IDTag].UltimaZonaAlarma.HasValue || _PosicionesTag[acompañantePendiente.IDTag].UltimaZonaAlarma != acompañantePendiente.IDZona)
                                    {
                                        // UltimaVezAlarma and UltimaZonaAlarma are set before the
                                        // alarm is raised, so the duplicate check above sees this
                                        // zone on later passes.
                                        _PosicionesTag[acompañantePendiente.IDTag].UltimaVezAlarma = DateTime.Now;
                                        _PosicionesTag[acompañantePendiente.IDTag].UltimaZonaAlarma = acompañantePendiente.IDZona;
                                        GenerarAlarmaZonaNoPermitida(acompañantePendiente.IDTag, acompañantePendiente.IDZona, 0);
                                        uint? ultimoDoorController = _PosicionesTag[acompañantePendiente.IDTag].UltimoDoorController;
                                        if (ultimoDoorController.HasValue)
                                        {
                                            // The relay is tripped on the door controller where
                                            // the tag was last seen with a relay, not on the
                                            // receiver that reported the zone entry.
                                            Receiver doorcon = _Receivers.FirstOrDefault((Receiver x) => x.ID == _PosicionesTag[acompañantePendiente.IDTag].UltimoDoorController);
                                            if (TieneRele(doorcon))
                                            {
                                                // The receiver is looked up on every bus by serial
                                                // number. The first bus that knows it gets the
                                                // command, and the search stops there.
                                                foreach (BusRoamAlert _Bus in _Buses)
                                                {
                                                    BusRoamAlert.Receiver receiver = _Bus.DarEstadoReceivers().FirstOrDefault((BusRoamAlert.Receiver x) => x.NumSerie == doorcon.ID);
                                                    if (receiver != null)
                                                    {
                                                        _Bus.ActivarReleDoorController(receiver);
                                                        // The relay command is sent twice, 5 ms apart. The
                                                        // same pattern is used for direct zone entries
                                                        // further down.
                                                        Thread.Sleep(5);
                                                        _Bus.ActivarReleDoorController(receiver);
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // The entry is marked sent even when the tag has no known
                                // position, so it is dropped below and never retried.
                                acompañantePendiente.AlarmaEnviada = true;
                            }
                        }
                        // An entry is removed once its alarm has gone out or once it is more than
                        // 5 s old. An accompanied tag therefore has about 5 s for its companion
                        // check before it is forgotten without an alarm.
                        _ListaAcompañantesPendientes.RemoveAll((AcompañantePendiente x) => (DateTime.Now - x.FechaEntrada).TotalSeconds > 5.0 || x.AlarmaEnviada);
                        lastTime = DateTime.Now;
                    }
                }
                lock (_ListaEventosUrgentes)
                {
                    DateTime horaActual = DateTime.Now;
                    // Only events whose Tiempo is at or before horaActual are taken. The RemoveAll
                    // at the end uses the same instant, so events queued later wait for the next
                    // pass. The enumeration is lazy over the list, so nothing may add to or remove
                    // from _ListaEventosUrgentes inside this loop. That is why EventoSalir returns
                    // straight after Clear.
                    foreach (PGEvento evento in from x in _ListaEventosUrgentes
                                                where x.Tiempo <= horaActual
                                                select x.Evento)
                    {
                        if (evento is EventoSalir)
                        {
                            // On exit, every event still queued is discarded, including ones not
                            // yet due.
                            _ListaEventosUrgentes.Clear();
                            return;
                        }
                        if (evento is PAComun.Clases.Areas.Servicios.Servicio_IntegracionRoamAlert.EventoTagPulsado)
                        {
                            PAComun.Clases.Areas.Servicios.Servicio_IntegracionRoamAlert.EventoTagPulsado eventoTagPulsado = evento as PAComun.Clases.Areas.Servicios.Servicio_IntegracionRoamAlert.EventoTagPulsado;
                            try
                            {
                                MensajeLog("", "Procesando evento EventoTagPulsado para el tag " + eventoTagPulsado.Tag.ToString("X6"), FServicioRoamAlert.TipoMensajeLog.DEBUG, false, false);
                                EscribirLogPotenciasRecibidas("Procesando evento EventoTagPulsado para el tag " + eventoTagPulsado.Tag.ToString("X6"));
                                // With triangulation on a press, the button alarm is not raised
                                // here. The tag's earlier samples are cleared and the alarm is
                                // flagged as deferred, so a fresh position fix can raise it later.
                                // A pressed tag with no position entry gets no alarm at all on
                                // this path.
                                if ((base.Configuracion as ConfiguracionServicioRoamAlert).TriangulacionAlPulsar)
                                {
                                    // The key is checked outside the lock on _PosicionesTag. The
                                    // dictionary is then read again under the lock.
                                    if (_PosicionesTag.Keys.Contains(eventoTagPulsado.Tag))
                                    {
                                        lock (_PosicionesTag)
                                        {
                                            EscribirLogPotenciasRecibidas("Posponiendo lanzamiento de alarma de botón para tag " + eventoTagPulsado.Tag.ToString("X6"));
                                            _PosicionesTag[eventoTagPulsado.Tag].Anteriores.Clear();
                                            _PosicionesTag[eventoTagPulsado.Tag].AlarmaDiferida = true;
                                        }
                                        continue;
                                    }
                                    continue;
                                }
                                else
                                {
                                    GenerarAlarmaBoton(eventoTagPulsado.Tag);
                                }
                                continue;
                            }
                            catch (Exception ex)
                            {
                                PGLog.LogError("Error procesando boton: Tag " + eventoTagPulsado.Tag.ToString("X6"), ex);
                                continue;
                            }
                        }
                        if (evento is EventoTagEnCampo)
                        {
                            EventoTagEnCampo eventoTagEnCampo = evento as EventoTagEnCampo;
                            Receiver receiver2 = _Receivers.FirstOrDefault((Receiver x) => x.ID == eventoTagEnCampo.Receiver);
                            lock (_PosicionesTag)
                            {
                                // Starts as true, so a tag seen by an unknown receiver, or seen
                                // for the first time, counts as changing floor.
                                bool pisoCambia = true;
                                if (_PosicionesTag.ContainsKey(eventoTagEnCampo.Tag))
                                {
                                    if (receiver2 != null)
                                    {
                                        _PosicionesTag[eventoTagEnCampo.Tag].X = receiver2.Posicion.X;
                                        _PosicionesTag[eventoTagEnCampo.Tag].Y = receiver2.Posicion.Y;
                                        // The floor change is worked out before IDPlanta is
                                        // overwritten, otherwise it would always be false.
                                        pisoCambia = _PosicionesTag[eventoTagEnCampo.Tag].IDPlanta != receiver2.IDZonaPlanta;
                                        _PosicionesTag[eventoTagEnCampo.Tag].IDPlanta = receiver2.IDZonaPlanta;
                                    }
                                    _PosicionesTag[eventoTagEnCampo.Tag].UltimaVezVisto = DateTime.Now;
                                    _PosicionesTag[eventoTagEnCampo.Tag].UltimaDeteccion = DateTime.Now;
                                    if (receiver2 == null)
                                    {
                                        continue;
                                    }
                                    // From here on receiver2 is dereferenced without a null check,
                                    // so this line assumes the receiver ID is in _Receivers.
                                    _PosicionesTag[eventoTagEnCampo.Tag].UltimoPiso = receiver2.IDZonaPlanta;
                                    _PosicionesTag[eventoTagEnCampo.Tag].UltimaVezDoorController = DateTime.Now;
                                    if (TieneRele(receiver2))
                                    {
                                        _PosicionesTag[eventoTagEnCampo.Tag].UltimoDoorController = receiver2.ID;
                                    }
                                    // Serial numbers whose bits 20–23 equal 0x8 (0x800000) mark
                                    // the receiver type whose sightings update UltimaVezWTR. For
                                    // example, 0x8ABCDE & 0xF00000 = 0x800000.
                                    // DarReceiverMasCercano leaves out the same type.
                                    if ((receiver2.ID & 0xF00000) == 8388608)
                                    {
                                        _PosicionesTag[eventoTagEnCampo.Tag].UltimaVezWTR = DateTime.Now;
                                    }
                                    using BDDataContext bDData = new BDDataContext();
                                    // Earlier samples are cleared so this position comes only from
                                    // this single receiver's area.
                                    _PosicionesTag[eventoTagEnCampo.Tag].Anteriores.Clear();
                                    ProcesarPosicionTag(bDData, eventoTagEnCampo.Tag, receiver2.Posicion.X, receiver2.Posicion.Y, pisoCambia, receiver2.IDZonaPlanta, new List<AreaReceiver>
                                        {
                                            new AreaReceiver(receiver2.Posicion.X, receiver2.Posicion.Y, receiver2.Ancho, receiver2.Alto)
                                        });
                                }
                                else
                                {
                                    PosicionTag posicionTag = new PosicionTag();
                                    if (receiver2 != null)
                                    {
                                        posicionTag.UltimoPiso = receiver2.IDZonaPlanta;
                                    }
                                    // A new tag is added to _PosicionesTag only when its receiver
                                    // is known. Otherwise it stays unknown until a later
                                    // detection.
                                    if (receiver2 != null)
                                    {
                                        posicionTag.X = receiver2.Posicion.X;
                                        posicionTag.Y = receiver2.Posicion.Y;
                                        posicionTag.IDPlanta = receiver2.IDZonaPlanta;
                                        posicionTag.UltimaVezVisto = DateTime.Now;
                                        posicionTag.UltimaDeteccion = DateTime.Now;
                                        posicionTag.UltimoPiso = receiver2.IDZonaPlanta;
                                        if (TieneRele(receiver2))
                                        {
                                            posicionTag.UltimaVezDoorController = DateTime.Now;
                                            posicionTag.UltimoDoorController = receiver2.ID;
                                        }
                                        if ((receiver2.ID & 0xF00000) == 8388608)
                                        {
                                            posicionTag.UltimaVezWTR = DateTime.Now;
                                        }
                                        _PosicionesTag.Add(eventoTagEnCampo.Tag, posicionTag);
                                        using BDDataContext bDData2 = new BDDataContext();
                                        ProcesarPosicionTag(bDData2, eventoTagEnCampo.Tag, receiver2.Posicion.X, receiver2.Posicion.Y, true, receiver2.IDZonaPlanta, new List<AreaReceiver>
                                        {
                                            new AreaReceiver(receiver2.Posicion.X, receiver2.Posicion.Y, receiver2.Ancho, receiver2.Alto)
                                        });
                                    }
                                }
                            }
                            // Lock order is _TagZonas, then _PosicionesTag. The UHF branch below
                            // takes them in the same order.
                            lock (_TagZonas)
                            {
                                lock (_PosicionesTag)
                                {
                                    if (receiver2 != null && _TagZonas.ContainsKey(eventoTagEnCampo.Tag))
                                    {
                                        List<ZonaPerfil> zonas = _TagZonas[eventoTagEnCampo.Tag].Zonas;
                                        List<Zona> list = new List<Zona>();
                                        // A receiver at (0,0) is treated as having no set
                                        // position. Its own zone is used and marked not permitted,
                                        // instead of looking up zones by coordinates.
                                        if (receiver2.Posicion.X != 0 || receiver2.Posicion.Y != 0)
                                        {
                                            using BDDataContext bDData3 = new BDDataContext();
                                            list = DarZonasXY(bDData3, receiver2.IDZonaPlanta, receiver2.Posicion.X, receiver2.Posicion.Y, eventoTagEnCampo.Tag);
                                        }
                                        else
                                        {
                                            list = new List<Zona>
                                            {
                                                new Zona
                                                {
                                                    EsPermitida = false,
                                                    IDPlanta = receiver2.IDZonaPlanta,
                                                    IDZona = receiver2.IDZona
                                                }
                                            };
                                        }
                                        foreach (Zona zona in list)
                                        {
                                            ZonaPerfil zonaPerfil = zonas.FirstOrDefault((ZonaPerfil x) => x.IDZona == zona.IDZona);
                                            if (zonaPerfil == null)
                                            {
                                                continue;
                                            }
                                            // Only zones that are forbidden outright count here.
                                            // Zones with a TiempoMax are timed limits and are left
                                            // to other code.
                                            if (zonaPerfil.EsPermitida || zonaPerfil.TiempoMax != 0)
                                            {
                                                continue;
                                            }
                                            // A tag that may be accompanied does not alarm now. A
                                            // pending entry is queued, and the once-per-second
                                            // check at the top decides within 5 s. Only one
                                            // pending entry is kept per tag and zone pair.
                                            if (PuedeEstarAcompañado(eventoTagEnCampo.Tag))
                                            {
                                                AcompañantePendiente acompañantePendiente2 = new AcompañantePendiente();
                                                acompañantePendiente2.FechaEntrada = DateTime.Now;
                                                acompañantePendiente2.IDTag = eventoTagEnCampo.Tag;
                                                acompañantePendiente2.IDZona = zona.IDZona;
                                                lock (_ListaAcompañantesPendientes)
                                                {
                                                    if (_ListaAcompañantesPendientes.FirstOrDefault((AcompañantePendiente x) => x.IDTag == acompañantePendiente2.IDTag && x.IDZona == acompañantePendiente2.IDZona) == null)
                                                    {
                                                        _ListaAcompañantesPendientes.Add(acompañantePendiente2);
                                                    }
                                                }
                                                continue;
                                            }
                                            // A repeat detection in the zone that is already in
                                            // alarm raises nothing again.
                                            if (_PosicionesTag[eventoTagEnCampo.Tag].EnAlarma && _PosicionesTag[eventoTagEnCampo.Tag].UltimaZonaAlarma == zona.IDZona)
                                            {
                                                continue;
                                            }
                                            _PosicionesTag[eventoTagEnCampo.Tag].UltimaVezAlarma = DateTime.Now;
                                            _PosicionesTag[eventoTagEnCampo.Tag].UltimaZonaAlarma = zona.IDZona;
                                            GenerarAlarmaZonaNoPermitida(eventoTagEnCampo.Tag, zona.IDZona, 0);
                                            // Here the relay is tripped on the receiver that made
                                            // the detection, and only if that receiver has one.
                                            if (!TieneRele(receiver2))
                                            {
                                                continue;
                                            }
                                            foreach (BusRoamAlert _Bus2 in _Buses)
                                            {
                                                BusRoamAlert.Receiver receiver3 = (from x in _Bus2.DarEstadoReceivers()
                                                                                   where x.NumSerie == receiver2.ID
                                                                                   select x).FirstOrDefault();
                                                if (receiver3 != null)
                                                {
                                                    _Bus2.ActivarReleDoorController(receiver3);
                                                    Thread.Sleep(5);
                                                    _Bus2.ActivarReleDoorController(receiver3);
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                                continue;
                            }
                        }
                        if (!(evento is EventoTagEnCampoUHF))
                        {
                            continue;
                        }
                        PGLog.LogInfo("EventoTagUHF: Inicio del procesamiento");
                        EventoTagEnCampoUHF eventoTagEnCampoUHF = evento as EventoTagEnCampoUHF;
                        Receiver receiver4 = _Receivers.FirstOrDefault((Receiver x) => x.ID == eventoTagEnCampoUHF.Receiver);
                        lock (_PosicionesTag)
                        {
                            PosicionTag posicionTag2;
                            if (_PosicionesTag.ContainsKey(eventoTagEnCampoUHF.Tag))
                            {
                                posicionTag2 = _PosicionesTag[eventoTagEnCampoUHF.Tag];
                                posicionTag2.Anteriores.Clear();
                            }
                            else
                            {
                                posicionTag2 = new PosicionTag();
                                _PosicionesTag.Add(eventoTagEnCampoUHF.Tag, posicionTag2);
                            }
                            // receiver4 is dereferenced here only when it is known. An unknown
                            // receiver ID reaches the null-receiver log message below.
                            if (receiver4 != null)
                            {
                                posicionTag2.UltimoPiso = receiver4.IDZonaPlanta;
                                posicionTag2.X = receiver4.Posicion.X;
                                posicionTag2.Y = receiver4.Posicion.Y;
                                posicionTag2.IDPlanta = receiver4.IDZonaPlanta;
                            }
                            posicionTag2.UltimaVezVisto = DateTime.Now;
                            posicionTag2.UltimaDeteccion = DateTime.Now;
                            // A UHF sighting clears TiempoFuera and records the receiver's zone as
                            // the last zone.
                            posicionTag2.TiempoFuera = null;
                            if (receiver4 != null)
                            {
                                posicionTag2.IDUltimaZona = receiver4.IDZona;
                            }
                        }
                        lock (_TagZonas)
                        {
                            lock (_PosicionesTag)
                            {
                                if (receiver4 != null && _TagZonas.ContainsKey(eventoTagEnCampoUHF.Tag))
                                {
                                    List<ZonaPerfil> zonas2 = _TagZonas[eventoTagEnCampoUHF.Tag].Zonas;
                                    List<Zona> list2 = new List<Zona>();
                                    using (BDDataContext bDData4 = new BDDataContext())
                                    {
                                        list2 = DarZonasXY(bDData4, receiver4.IDZonaPlanta, receiver4.Posicion.X, receiver4.Posicion.Y, eventoTagEnCampoUHF.Tag);
                                    }
                                    if (list2.Count == 0)
                                    {
                                        PGLog.LogInfo(string.Format("EventoTagUHF: No hay zonas. X={0}, Y={1}, tag={2}", receiver4.Posicion.X, receiver4.Posicion.Y, eventoTagEnCampoUHF.Tag.ToString("X6")));
                                    }
                                    foreach (Zona zona2 in list2)
                                    {
                                        ZonaPerfil zonaPerfil2 = zonas2.FirstOrDefault((ZonaPerfil x) => x.IDZona == zona2.IDZona);
                                        if (zonaPerfil2 == null)
                                        {
                                            PGLog.LogInfo("EventoTagUHF: zonasPerfil es null");
                                            continue;
                                        }
                                        if (!zonaPerfil2.EsPermitida && zonaPerfil2.TiempoMax == 0)
                                        {
                                            // Unlike the companion path, a missing
                                            // UltimaZonaAlarma does not force a new alarm here.
                                            // Null never equals a zone ID, so the comparison still
                                            // lets it through.
                                            if (!_PosicionesTag[eventoTagEnCampoUHF.Tag].EnAlarma || _PosicionesTag[eventoTagEnCampoUHF.Tag].UltimaZonaAlarma != zona2.IDZona)
                                            {
                                                _PosicionesTag[eventoTagEnCampoUHF.Tag].UltimaVezAlarma = DateTime.Now;
                                                _PosicionesTag[eventoTagEnCampoUHF.Tag].UltimaZonaAlarma = zona2.IDZona;
                                                using (BDDataContext bDData5 = new BDDataContext())
                                                {
                                                    LOC_Localizacion localizacion = new LOC_Localizacion
                                                    {
                                                        Fecha = DateTime.Now,
                                                        X = receiver4.Posicion.X,
                                                        Y = receiver4.Posicion.Y,
                                                        IDZona = receiver4.IDZona,
                                                        IDZonaPlano = receiver4.IDZonaPlanta,
                                                        IDRecursoTag = DarTag(bDData5, eventoTagEnCampoUHF.Tag)?.ID,
                                                        IDPersonaLocalizada = eventoTagEnCampoUHF.IdPersona
                                                    };
                                                    // A failed insert of the detection record is
                                                    // swallowed, so the alarm below is raised whether or
                                                    // not the record was saved.
                                                    try
                                                    {
                                                        bDData5.LOC_Localizacions.InsertOnSubmit(localizacion);
                                                        bDData5.SubmitChanges();
                                                    }
                                                    catch
                                                    {
                                                    }
                                                    PGLog.LogInfo(string.Format("EventoTagUHF: Solicitando generar alarma errantes. tag {0}, idPersonaLocalizada {1}", localizacion.IDRecursoTag, eventoTagEnCampoUHF.IdPersona));
                                                }
                                                GenerarAlarmaZonaNoPermitida(eventoTagEnCampoUHF.Tag, zona2.IDZona, receiver4.IDRecurso);
                                                // This runs straight after the alarm is raised, with
                                                // false as the argument. It affects the EnAlarma
                                                // check that stops repeats for this tag.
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
                                else if (receiver4 == null)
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
                    // Removes exactly the events taken above. If the loop threw part way through,
                    // the same events stay queued and are tried again on the next pass.
                    _ListaEventosUrgentes.RemoveAll((_EventoEncolado x) => x.Tiempo <= horaActual);
                }
            }
            catch (Exception ex2)
            {
                PGLog.LogError("Error procesando mensajes urgentes", ex2);
            }
            Thread.Sleep(10);
        }
    }

    /// <summary>
    /// Events are stamped with the current time, so the worker picks them up on its next pass,
    /// about 10 ms later.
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
    /// Returns the nearest other receiver on the same floor as the receiver with serial numserie.
    /// Receivers with bits 20–23 equal to 0x8 are skipped. Returns null if numserie is unknown or
    /// no other receiver qualifies. Ties keep the first receiver found in _Receivers.
    /// </summary>
    private uint? DarReceiverMasCercano(Point p, uint numserie)
    {
        uint? result = null;
        // Starts at double.MaxValue, so the first receiver that qualifies always becomes the
        // nearest.
        double num = 1.7976931348623157E+308;
        Receiver receiver = _Receivers.FirstOrDefault((Receiver x) => x.ID == numserie);
        if (receiver == null)
        {
            return null;
        }
        foreach (Receiver receiver2 in _Receivers)
        {
            if (receiver2.ID != numserie && receiver2.IDZonaPlanta == receiver.IDZonaPlanta && (receiver2.ID & 0xF00000) != 8388608)
            {
                double num2 = Distancia(p, receiver2.Posicion);
                if (num2 < num)
                {
                    num = num2;
                    result = receiver2.ID;
                }
            }
        }
        return result;
    }
}
