using BD;
using Eventos;
using PAComun;
using PAComun.Clases.Areas.Servicios.Servicio_IntegracionRoamAlert;
using PAComun.ConfiguracionRecursosXML;
using PAComun.ServicioIntegracionAntenasFEIG;
using PGNucleo;
using Servicio_IntegracionRoamAlert.Eventos;
using Servicio_IntegracionRoamAlert.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using static Servicio_IntegracionRoamAlert.BusRoamAlert;

namespace Servicio_IntegracionRoamAlert
{
    /// <summary>What the subscribed events do, and the names that TriangularTag reads.</summary>
    public partial class Servicio_IntegracionRoamAlert : PGServicio, INotificacion
    {
        /// <summary>Seconds a tag last seen by a WTR (an exit; placing it there takes a few seconds more) may go unseen before it counts as outside the centre.</summary>
        private const int SEGUNDOS_FUERA_CENTRO = 30;

        protected override void OnProcesarEvento(PGEvento evento)
        {
            if (evento is PGEvento_Timer1s)
            {
                if (DateTime.Now.Minute != _UltimoMinutoActualizacion)
                {
                    _UltimoMinutoActualizacion = DateTime.Now.Minute;
                    CargarPerfiles();
                }
                if (ActualizacionFW.LocalizacionActiva)
                    TriangularTags();
                EscribirPotenciasEnCSV();
            }
            else if (evento is PGEvento_Timer10s)
                GenerarAlarmasTiempo();
            else if (evento is EventoReiniciarSistemaLocalizacion)
            {
                DetenerLocalizacion();
                using (BDDataContext dc = new BDDataContext())
                    IniciarLocalizacion(dc);
                ActualizacionFW.LocalizacionActiva = true;
            }
            else if (evento is NotificarPosicionRecurso posicion)
                TriangularRecurso(posicion);
            else if (evento is TagUHFEnCampoEventArgs uhf)
                TagUHFEnCampo(uhf);
            else if (evento.IDServicioOrigen != IDServicio && (evento is EventoTagPulsado || evento is EventoTagEnCampo))
                EnviarEventoUrgente(evento);
        }

        /// <summary>Places each tag that a bus has finished hearing, then marks it done on that bus.</summary>
        private void TriangularTags()
        {
            using (BDDataContext dc = new BDDataContext())
                foreach (BusRoamAlert bus in _Buses.ToList())
                    foreach (TagRecibido tag in bus.DarEstadoTags(200))
                    {
                        foreach (PotenciaRecibida p in tag.PotenciasRecibidas)
                        {
                            p.ReceiverAntena = _Receivers.FirstOrDefault(x => x.ID == p.Receiver);
                            p.Planta = p.ReceiverAntena?.IDZonaPlanta ?? 0;
                        }
                        try
                        {
                            if (tag.PotenciasRecibidas.Count > 0)
                                TriangularTag(tag, dc);
                        }
                        catch (Exception ex)
                        {
                            PGLog.LogError("Error triangulando el tag " + tag.Tag.ToString("X6"), ex);
                        }
                        bus.MarcarTagProcesado(tag.Tag);
                    }
        }

        /// <summary>Each second starts a new row of each tag's CSV power log; a log whose end has passed is written (./LOG/LogPotencias_*.csv) and dropped.</summary>
        private void EscribirPotenciasEnCSV()
        {
            lock (_LogPotenciasACSV)
                foreach (LogPotencias log in _LogPotenciasACSV.Values.ToList())
                    if (!log.FechaFinExpirada)
                        log.NuevaFila();
                    else if (log.EscribirEnFichero())
                        _LogPotenciasACSV.Remove(log.Tag);
        }

        /// <summary>The zones each tag may or may not enter now, from the location profiles of its person or resource.</summary>
        private void CargarPerfiles()
        {
            using (BDDataContext dc = new BDDataContext())
            {
                List<PerfilPersona> personas = DarPerfilesPersonasAhora(dc);
                List<PerfilRecurso> recursos = DarPerfilesRecursosAhora(dc);
                Dictionary<int, List<ZonaPerfil>> zonas = DarPerfilesZonasAhora(dc, personas, recursos);
                Dictionary<uint, ZonasPerfil> tagZonas = new Dictionary<uint, ZonasPerfil>();
                foreach (PerfilPersona p in personas)
                    foreach (uint tag in DarTagsIDPersona(dc, p.IDPersona))
                        tagZonas[tag] = new ZonasPerfil(p.TiempoMaxFueraZona, DarZonasPerfiles(p.IDPerfilGlobal, p.IDPerfilIndividual, zonas));
                foreach (PerfilRecurso r in recursos)
                    if ((dc.REC_Recursos.FirstOrDefault(x => x.ID == r.IDRecurso)?.LeerConfiguracion() as DispositivoRoamAlert) is DispositivoRoamAlert config)
                        tagZonas[config.Codigo_UInt] = new ZonasPerfil(r.TiempoMaxFueraZona, DarZonasPerfiles(r.IDPerfilGlobal, r.IDPerfilIndividual, zonas));
                lock (_TagZonas)
                {
                    _TagZonas.Clear();
                    foreach (var t in tagZonas)
                        _TagZonas.Add(t.Key, t.Value);
                }
            }
        }

        /// <summary>Alarms of tags away from their allowed zones too long (absent) and of tags that left through an exit (outside the centre).</summary>
        private void GenerarAlarmasTiempo()
        {
            DateTime ahora = DateTime.Now;
            List<uint> ausentes = new List<uint>(), fuera = new List<uint>();
            lock (_TagZonas)
                lock (_PosicionesTag)
                    foreach (var t in _PosicionesTag)
                    {
                        if (_TagZonas.TryGetValue(t.Key, out ZonasPerfil perfil) && perfil.MaxTiempoFuera > 0 && !t.Value.EnAlarma
                            && (ahora - t.Value.UltimaDeteccionZonaPermitida).TotalSeconds > perfil.MaxTiempoFuera)
                            ausentes.Add(t.Key);
                        if (!t.Value.EstaFuera && t.Value.UltimaVezWTR != null && t.Value.UltimaVezVisto != null
                            && (t.Value.UltimaVezVisto.Value - t.Value.UltimaVezWTR.Value).TotalSeconds < 5
                            && (ahora - t.Value.UltimaVezVisto.Value).TotalSeconds > SEGUNDOS_FUERA_CENTRO)
                        {
                            t.Value.SetEstaFuera(t.Key, true);
                            t.Value.TiempoFuera = ahora;
                            fuera.Add(t.Key);
                        }
                    }
            ausentes.ForEach(GenerarAlarmaAusenteZonas);
            fuera.ForEach(GenerarAlarmaFueraCentro);
        }

        /// <summary>A wandering person's UHF tag read by an antenna: the person's virtual location tag (made when missing) is placed at the antenna.</summary>
        private void TagUHFEnCampo(TagUHFEnCampoEventArgs uhf)
        {
            using (BDDataContext dc = new BDDataContext())
            {
                PAC_Persona persona = dc.PAC_Personas.FirstOrDefault(x => x.ID == uhf.Persona);
                if (persona == null)
                    return;
                REC_Recurso tag = persona.REC_Recursos.FirstOrDefault(x => x.IDTipoRecurso == -88 && x.LeerConfiguracion() is DispositivoRoamAlert);
                if (tag == null)
                {
                    tag = CrearTagUHFVirtual(dc, persona);
                    dc.SubmitChanges();
                    CargarPerfiles();
                }
                Receiver antena = _Receivers.FirstOrDefault(x => x.IDRecurso == uhf.Antena);
                EnviarEventoUrgente(new EventoTagEnCampoUHF { Tag = ((DispositivoRoamAlert)tag.LeerConfiguracion()).Codigo_UInt, IdTag = tag.ID, Receiver = antena?.ID ?? 0, IdPersona = persona.ID });
                TagUHFDetectado(persona.ID, persona.Nombre, antena?.ID ?? 0);
            }
        }

        /// <summary>Weight of a (scaled) power in the average of the antennas' positions: its square.</summary>
        private static double PonderarPotencia(double potencia) => potencia * potencia;

        internal partial class Receiver
        {
            public uint Identificador => ID;

            public int IDPlanta => IDZonaPlanta;

            /// <summary>Size of the receiver's area (its larger side).</summary>
            public double? TamañoPantalla => Math.Max(Ancho, Alto);

            /// <summary>The receiver that heard the power (an empty one when it is not known).</summary>
            public Receiver(PotenciaRecibida potencia)
                : this(potencia.ReceiverAntena?.IDRecurso ?? 0, potencia.Receiver, potencia.ReceiverAntena?.NSerie, potencia.ReceiverAntena?.IDTipoRecurso ?? 0,
                      potencia.ReceiverAntena?.Posicion ?? default, potencia.ReceiverAntena?.Ancho ?? 0, potencia.ReceiverAntena?.Alto ?? 0,
                      potencia.ReceiverAntena?.M ?? 0, potencia.ReceiverAntena?.B ?? 0, potencia.Planta, potencia.ReceiverAntena?.IDZona ?? 0)
            {
            }
        }

        public partial class ReceiverRecibido
        {
            internal ReceiverRecibido(PotenciaRecibida potencia, Receiver receiver)
                : this(receiver.ID, receiver.Posicion, receiver.Ancho, receiver.Alto, potencia.RSSI, receiver.M, receiver.B, receiver.IDZonaPlanta)
            {
            }
        }
    }

    public partial class BusRoamAlert
    {
        public partial class PotenciaRecibida
        {
            public uint IdentificadorReceiver => Receiver;

            public byte Potencia => RSSI;

            /// <summary>Floor of the receiver that heard it, set before the tag is placed.</summary>
            public int Planta { get; set; }

            internal Servicio_IntegracionRoamAlert.Receiver ReceiverAntena { get; set; }
        }
    }
}
