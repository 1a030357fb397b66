using System;
using System.Linq;
using BD;
using PAComun.Clases.NewSistemaCodificaciones.Eventos;
using PAComun.ServicioAlarmas;
using PGNucleo;

namespace PAComun.Clases.NewSistemaCodificaciones.Presencia
{
    public partial class SAPresencia
    {
        public DateTime? FechaActualizacion { get; set; }

        /// <summary>Set when the presence has expired with no activity: it is closed without waiting for the terminal.</summary>
        public bool HayQueCerrarlaSinEsperarAlTerminal { get; set; }

        /// <summary>A presence begun at a terminal (NotificarPresencia) in the terminal's zone.</summary>
        public static SAPresencia DeEvento(NotificarPresencia ev, int idZona)
        {
            return new SAPresencia
            {
                UUIDInternoPresencia = Guid.NewGuid(),
                Accion = TipoPresencia.ConfirmacionIdentidad,
                IdTrabajador = ev.IDTrabajador ?? 0,
                IdTerminal = ev.IDTerminal,
                IdRecursoInicio = ev.IDTerminal,
                IdZonaInicio = idZona,
                FechaInicio = ev.Fecha,
                Online = true,
                TipoIdentificacionInicio = ev.IDTrabajador.HasValue ? TipoIdentificacion.Tarjeta : TipoIdentificacion.Anonimo,
                TipoTrabajador = ev.IDTrabajador.HasValue ? SBA_TipoTrabajador.EnumTipoSistema.PERSONAPLANTA
                    : ev.EsPresenciaBotonMedico ? SBA_TipoTrabajador.EnumTipoSistema.PresenciaBotonMedico : SBA_TipoTrabajador.EnumTipoSistema.PresenciaBotonGenérico
            };
        }

        /// <summary>Ends the presence as the terminal's event (NotificarPresencia) tells.</summary>
        public void FinalizarPresencia(NotificarPresencia ev)
        {
            Accion = TipoPresencia.FinConfirmacionIdentidad;
            FechaFin = ev.Fecha;
            IdRecursoFin = ev.IDTerminal;
            IdZonaFin = IdZonaInicio;
            TipoIdentificacionFin = TipoIdentificacionInicio;
        }

        /// <summary>An identified worker's presence takes the worker's type.</summary>
        public void AsociarInfoTipoTrabajador(BDDataContext dc)
        {
            if (IdTrabajador == 0) return;
            int? tipo = dc.TRA_Trabajadors.FirstOrDefault(x => x.IDPersona == IdTrabajador)?.GetTipoTrabajador()?.ID;
            if (tipo != null) TipoTrabajador = (SBA_TipoTrabajador.EnumTipoSistema)tipo.Value;
        }

        /// <summary>Asks the terminal to end this presence.</summary>
        public PGEvento CrearEventoFinPresencia()
        {
            SAPresencia fin = (SAPresencia)MemberwiseClone();
            fin.Accion = TipoPresencia.BajaPresencia;
            fin.FechaFin = DateTime.Now;
            fin.IdRecursoFin = IdTerminal;
            fin.IdZonaFin = IdZonaInicio;
            return new NewEventoPresencia { Presencia = fin };
        }
    }
}
