/*
 * Holds a task's state, formatted date and pending-action id for JSON, with constructors that take
 * the state directly, default it to started, or derive it from a performed action's type code.
 */
using Newtonsoft.Json;
using PAComun.SistemaAvisos;
using System;

namespace Servicio_ComunicacionMovil
{
    public class EstadoTarea
    {
        /// <summary>
        /// Numbering starts at 1, so IDEstado sends 1 to 4.
        /// </summary>
        public enum TEstado
        {
            TAREA_PROGRAMADA = 1,
            TAREA_INICIADA = 2,
            TAREA_FINALIZADA = 3,
            TAREA_CODIFICADA = 4
        }
        [JsonProperty("id")] public int IDEstado { get { return (int)_Estado; } }
        [JsonProperty("pendingActionID")] public int IDAccionPendiente { get; set; }
        /// <summary>
        /// Any state other than the first three, in practice TAREA_CODIFICADA, reads as Codificada.
        /// </summary>
        [JsonProperty("desc")] public string Descripcion
        {
            get
            {
                switch (this._Estado)
                {
                    case TEstado.TAREA_PROGRAMADA:
                        return Properties.Resources.Programada;
                    case TEstado.TAREA_INICIADA:
                        return Properties.Resources.EnCurso;
                    case TEstado.TAREA_FINALIZADA:
                        return Properties.Resources.Finalizada;
                    default:
                        return Properties.Resources.Codificada;
                }
            }
        }
        [JsonProperty("date")] public string Fecha { get; set; }
        /// <summary>
        /// Every constructor overwrites this initial value.
        /// </summary>
        private TEstado _Estado = TEstado.TAREA_PROGRAMADA;



        /// <summary>
        /// Starts the task as TAREA_INICIADA rather than the field's TAREA_PROGRAMADA default; a
        /// null pending-action id becomes 0.
        /// </summary>
        public EstadoTarea(DateTime fecha, int? idAccionPendiente)
        {
            _Estado = TEstado.TAREA_INICIADA;
            Fecha = fecha.ToString(Alarma.FormatoFecha);
            IDAccionPendiente = idAccionPendiente ?? 0;
        }
        public EstadoTarea(TEstado estado, DateTime fecha, int? idAccionPendiente)
        {
            _Estado = estado;
            Fecha = fecha.ToString(Alarma.FormatoFecha);
            IDAccionPendiente = idAccionPendiente ?? 0;
        }
        public EstadoTarea(TEstado estado, DateTime fecha) : this(estado, fecha, null)
        {
        }
        /// <summary>
        /// Action type 2 gives TAREA_FINALIZADA and any other code gives TAREA_CODIFICADA;
        /// IDAccionPendiente is not set here and stays 0.
        /// </summary>
        public EstadoTarea(SAAccion_Realizada accionRealizada, DateTime fecha)
        {
            switch(accionRealizada.IDTipoAccion)
            {
                case 2:
                    _Estado = TEstado.TAREA_FINALIZADA;
                    break;
                default:
                    _Estado = TEstado.TAREA_CODIFICADA;
                    break;
            }
            Fecha = fecha.ToString(Alarma.FormatoFecha);
        }
    }
}
