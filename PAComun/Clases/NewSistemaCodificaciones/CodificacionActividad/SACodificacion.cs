using System;
using System.Linq;
using BD;
using PAComun.SistemaAvisos;

namespace PAComun.Clases.NewSistemaCodificaciones.CodificacionActividad
{
    /// <summary>A coding made at a terminal: of an alarm (by its GUID), of an activity (by its trigger) or a new notice.</summary>
    public partial class SACodificacion
    {
        public enum TipoElementoCodificado { Alarma, Actividad, Aviso, no_Alarma = Aviso, ParteSonoro, ParteVisual }

        public TipoElementoCodificado Tipo { get; set; }

        public Guid UUIDInternoAlarma { get; set; }

        public Guid UUIDInternoPresencia { get; set; }

        /// <summary>The trigger (SBA_DisparoAvisos.ID) of a coded activity.</summary>
        public int IdentificadorQualeto { get; set; }

        public DateTime Fecha { get; set; } = DateTime.Now;

        public int? IDPersona { get; set; }

        public int? IDZona { get; set; }

        public int? IDRecursoMedio { get; set; }

        public int? IDMotivo { get; set; }

        public string Texto { get; set; }

        /// <summary>A voice note recorded with the coding (its file name), or empty.</summary>
        public string NotaDeVoz { get; set; }

        /// <summary>The new notice that a coding of type Aviso creates.</summary>
        public SAEvento_CrearNuevoAviso GenerarEvento_CrearNuevoAviso()
        {
            return new SAEvento_CrearNuevoAviso
            {
                Aviso = new SAAviso
                {
                    IDTipoAviso = TipoAviso.TIPO2_TareaUnitaria,
                    TipoAsignacion = SATipoAsignacionAviso.POR_DEFECTO,
                    FechaCreacion = Fecha,
                    IDZona = IDZona,
                    Texto = Texto,
                    Origen = IDPersona.HasValue ? SAActorAviso.De(SATipoActor.Trabajador, IDPersona.Value) : null,
                    Referencia = IDPaciente.HasValue ? SAActorAviso.De(SATipoActor.Cliente, IDPaciente.Value) : null,
                    Motivo = IDMotivo.HasValue ? new MotivosCodificacion.SAMotivoCodificacion { ID = IDMotivo.Value } : null
                }
            };
        }

        /// <summary>The coding done by the person on the trigger disparo (pending action idAccionPendiente).</summary>
        public SAEvento_RealizarAccion GenerarEvento_RealizarAccion_Codificacion(SADisparoAviso disparo, int? idAccionPendiente)
        {
            return new SAEvento_RealizarAccion
            {
                AccionRealizada = new SAAccion_Realizada
                {
                    DisparoAviso = disparo,
                    IDAccionPendiente = idAccionPendiente,
                    IDTipoAccion = (int)SATipoAccionAlarma.Codificar,
                    Fecha = Fecha,
                    Realizador = IDPersona.HasValue ? SAActorAviso.De(SATipoActor.Trabajador, IDPersona.Value) : new SAActorAviso_Sistema(),
                    IDRecursoMedio = IDRecursoMedio,
                    IDMotivoAccion = IDMotivo
                }
            };
        }
    }

    /// <summary>Voice notes of codings.</summary>
    public static class NotaDeVoz
    {
        /// <summary>Keeps the voice note's name in the observations of the trigger's last action.</summary>
        public static void AsociarNotaDeVozADisparo(BDDataContext dc, string notaDeVoz, int idDisparoAviso)
        {
            SBA_AccionRealizada accion = dc.SBA_AccionRealizadas.Where(x => x.IDDisparoAviso == idDisparoAviso).OrderByDescending(x => x.Fecha).FirstOrDefault();
            if (accion != null)
                accion.Observaciones = notaDeVoz;
        }
    }
}
