using System;
using System.Collections.Generic;
using System.Linq;
using BD;
using PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Eventos;
using PAComun.Clases.NewSistemaCodificaciones.Eventos;
using PAComun.Clases.NewSistemaCodificaciones.Presencia;
using PGNucleo;

namespace Servicio_AlarmasResidenciales.Clases
{
    /// <summary>
    /// Staff presences in rooms: the open ones in memory, each one a row of SBA_Presencias (closed when FechaFin is
    /// set). Each change returns the events that tell it to the rest of the system.
    /// </summary>
    public class GestorPresencias
    {
        /// <summary>An open presence with no news for this long has expired.</summary>
        public TimeSpan Caducidad { get; set; } = TimeSpan.FromHours(12);

        readonly List<SAPresencia> _Abiertas = new List<SAPresencia>();
        readonly HashSet<Guid> _CaducadasAvisadas = new HashSet<Guid>();

        public List<SAPresencia> PresenciasConPersonalIdentificado => _Abiertas.Where(x => x.IdTrabajador != 0).ToList();

        public List<SAPresencia> PresenciasAnonimas => _Abiertas.Where(x => x.IdTrabajador == 0).ToList();

        /// <summary>
        /// The expired presences. One seen expired for the first time waits for the terminal to end it; seen again,
        /// it is to be closed without waiting (HayQueCerrarlaSinEsperarAlTerminal).
        /// </summary>
        public List<SAPresencia> PresenciasCaducadas
        {
            get
            {
                List<SAPresencia> caducadas = _Abiertas.Where(x => DateTime.Now - (x.FechaActualizacion ?? x.FechaInicio) > Caducidad).ToList();
                foreach (SAPresencia p in caducadas)
                    p.HayQueCerrarlaSinEsperarAlTerminal = !_CaducadasAvisadas.Add(p.UUIDInternoPresencia);
                return caducadas;
            }
        }

        /// <summary>Loads the presences left open in BD.</summary>
        public List<PGEvento> CargarPresenciasDeBD(BDDataContext dc)
        {
            _Abiertas.Clear();
            foreach (SBA_Presencia p in dc.SBA_Presencias.Where(x => x.FechaFin == null).ToList())
            {
                _Abiertas.Add(new SAPresencia
                {
                    ID = p.ID,
                    UUIDInternoPresencia = Guid.TryParse(p.UUIDInterno, out Guid g) ? g : Guid.NewGuid(),
                    Accion = SAPresencia.TipoPresencia.ConfirmacionIdentidad,
                    IdTrabajador = p.IDPersonal ?? 0,
                    TipoTrabajador = (SBA_TipoTrabajador.EnumTipoSistema)(p.IDTipoTrabajador ?? 0),
                    IdTerminal = p.IDTerminal,
                    IdRecursoInicio = p.IDTerminal,
                    IDTipoTerminal = p.IDTipoTerminal ?? 0,
                    IdZonaInicio = p.IDZona,
                    FechaInicio = p.FechaInicio,
                    FechaActualizacion = p.FechaActualizacion
                });
            }
            return new List<PGEvento> { CrearEventoNotificacionEstadoPresencias(PAEvento_NotificarEstadoPresencias.TipoAccion.Mantenimiento) };
        }

        public int? GetIDPresenciaPorGuid(BDDataContext dc, Guid uuid)
        {
            string texto = uuid.ToString();
            return dc.SBA_Presencias.Where(x => x.UUIDInterno == texto).Select(x => (int?)x.ID).FirstOrDefault();
        }

        /// <summary>The worker's presence (open or not) in the zone at that date.</summary>
        public SBA_Presencia GetPresenciaDeTrabajadorEnFecha(BDDataContext dc, int idPersona, int? idZona, DateTime fecha)
        {
            return dc.SBA_Presencias.Where(x => x.IDPersonal == idPersona && (idZona == null || x.IDZona == idZona) && x.FechaInicio <= fecha && (x.FechaFin == null || x.FechaFin >= fecha))
                .OrderByDescending(x => x.FechaInicio).FirstOrDefault();
        }

        /// <summary>The open anonymous presence of that worker type in the zone, begun by that date.</summary>
        public SAPresencia GetPresenciaAbiertaAnonimaPorIdZona(BDDataContext dc, int? idZona, SBA_TipoTrabajador.EnumTipoSistema tipo, DateTime fecha)
        {
            return _Abiertas.Where(x => x.IdTrabajador == 0 && x.IdZonaInicio == idZona && x.TipoTrabajador == tipo && x.FechaInicio <= fecha)
                .OrderByDescending(x => x.FechaInicio).FirstOrDefault();
        }

        public List<SAPresencia> GetPresenciasAbiertasEnTerminal(int idTerminal) => _Abiertas.Where(x => x.IdTerminal == idTerminal).ToList();

        /// <summary>Opens the presence (a row of SBA_Presencias). One already open with its GUID is not opened twice.</summary>
        public List<PGEvento> NuevaPresencia(BDDataContext dc, SAPresencia presencia, bool desdeTerminal = false)
        {
            if (_Abiertas.Any(x => x.UUIDInternoPresencia == presencia.UUIDInternoPresencia))
                return new List<PGEvento>();
            SBA_Presencia fila = new SBA_Presencia
            {
                UUIDInterno = presencia.UUIDInternoPresencia.ToString(),
                IDPersonal = presencia.IdTrabajador == 0 ? (int?)null : presencia.IdTrabajador,
                IDTipoTrabajador = (int)presencia.TipoTrabajador,
                IDZona = presencia.IdZonaInicio,
                IDTerminal = presencia.IdTerminal,
                IDTipoTerminal = presencia.IDTipoTerminal,
                FechaInicio = presencia.FechaInicio
            };
            dc.SBA_Presencias.InsertOnSubmit(fila);
            dc.SubmitChanges();
            presencia.ID = fila.ID;
            _Abiertas.Add(presencia);
            return new List<PGEvento> { CrearEventoNotificacionEstadoPresencias(PAEvento_NotificarEstadoPresencias.TipoAccion.Alta, presencia) };
        }

        /// <summary>Notes the news of an open presence (FechaActualizacion).</summary>
        public List<PGEvento> ActualizarPresencia(BDDataContext dc, SAPresencia presencia)
        {
            SAPresencia abierta = _Abiertas.FirstOrDefault(x => x.UUIDInternoPresencia == presencia.UUIDInternoPresencia);
            if (abierta == null)
                return new List<PGEvento>();
            abierta.FechaActualizacion = presencia.FechaActualizacion ?? DateTime.Now;
            _CaducadasAvisadas.Remove(abierta.UUIDInternoPresencia);
            SBA_Presencia fila = dc.SBA_Presencias.FirstOrDefault(x => x.ID == abierta.ID);
            if (fila != null)
            {
                fila.FechaActualizacion = abierta.FechaActualizacion;
                dc.SubmitChanges();
            }
            return new List<PGEvento> { CrearEventoNotificacionEstadoPresencias(PAEvento_NotificarEstadoPresencias.TipoAccion.Modificacion, abierta) };
        }

        /// <summary>Closes the presence that the terminal ends (BajaPresencia), at its FechaFin.</summary>
        public List<PGEvento> CerrarPresenciaPorEvento(BDDataContext dc, NewEventoPresencia ev)
        {
            SAPresencia abierta = _Abiertas.FirstOrDefault(x => x.UUIDInternoPresencia == ev.Presencia.UUIDInternoPresencia);
            if (abierta == null)
                return new List<PGEvento>();
            abierta.Accion = ev.Presencia.Accion;
            abierta.FechaFin = ev.Presencia.FechaFin;
            abierta.IdRecursoFin = ev.Presencia.IdRecursoFin;
            abierta.IdZonaFin = ev.Presencia.IdZonaFin;
            abierta.TipoIdentificacionFin = ev.Presencia.TipoIdentificacionFin;
            return CerrarPresencia(dc, abierta);
        }

        /// <summary>
        /// Closes the presence in BD (at its FechaFin, now if it has none) and forgets it; the state change is told
        /// unless notificar is false.
        /// </summary>
        public List<PGEvento> CerrarPresencia(BDDataContext dc, SAPresencia presencia, bool notificar = true, bool bComprobarRegistroConsumoEfectivos = false)
        {
            if (presencia.FechaFin == null)
                presencia.FechaFin = DateTime.Now;
            _Abiertas.RemoveAll(x => x.UUIDInternoPresencia == presencia.UUIDInternoPresencia);
            _CaducadasAvisadas.Remove(presencia.UUIDInternoPresencia);
            string uuid = presencia.UUIDInternoPresencia.ToString();
            SBA_Presencia fila = dc.SBA_Presencias.FirstOrDefault(x => x.UUIDInterno == uuid);
            if (fila != null)
            {
                fila.FechaFin = presencia.FechaFin;
                dc.SubmitChanges();
            }
            return notificar
                ? new List<PGEvento> { CrearEventoNotificacionEstadoPresencias(PAEvento_NotificarEstadoPresencias.TipoAccion.Baja, presencia) }
                : new List<PGEvento>();
        }

        /// <summary>A terminal's presence event already handled: its presence's news is noted.</summary>
        public void EventoPresenciaProcesado(BDDataContext dc, NewEventoPresencia ev)
        {
            if (ev.Presencia != null && ev.Presencia.Accion == SAPresencia.TipoPresencia.ActualizarPresencia)
                ActualizarPresencia(dc, ev.Presencia);
        }

        /// <summary>The event that tells the presences: the one given, or all the open ones.</summary>
        public PAEvento_NotificarEstadoPresencias CrearEventoNotificacionEstadoPresencias(PAEvento_NotificarEstadoPresencias.TipoAccion accion, SAPresencia presencia = null)
        {
            return new PAEvento_NotificarEstadoPresencias
            {
                Accion = accion,
                Presencias = presencia == null ? _Abiertas.ToList() : new List<SAPresencia> { presencia }
            };
        }
    }
}
