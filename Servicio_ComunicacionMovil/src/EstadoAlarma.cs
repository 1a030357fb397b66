/*
 * Turns an alarm's last performed action into one of four states, serialized to JSON as a numeric
 * id, a localized description, a formatted date and a pending-action id. The state is fixed when
 * the object is built, and EstadoCoincide compares it with an incoming action type code, returning
 * 0, -1 or 1.
 */
using Newtonsoft.Json;
using PAComun.SistemaAvisos;
using System;

namespace Servicio_ComunicacionMovil
{
    public class EstadoAlarma
    {
        /// <summary>
        /// Values 0 to 3 are what IDEstado sends as "id".
        /// </summary>
        public enum TEstado
        {
            DISPARADA = 0,
            ACEPTADA = 1,
            ATENDIDA = 2,
            CODIFICADA = 3
        }
        private TEstado _EstadoAlarma;
        [JsonProperty("id")] public int IDEstado { get { return (int)_EstadoAlarma; } }
        /// <summary>
        /// Any state outside the first three cases, meaning CODIFICADA, falls to the default and
        /// reads as Codificada.
        /// </summary>
        [JsonProperty("desc")] public string Descripcion
        {
            get {
                switch (_EstadoAlarma) {
                    case TEstado.DISPARADA:
                        return Properties.Resources.Disparada;
                    case TEstado.ACEPTADA:
                        return Properties.Resources.Aceptada;
                    case TEstado.ATENDIDA:
                        return Properties.Resources.Atendida;
                    default:
                        return Properties.Resources.Codificada;
                }
            }
        }
        [JsonProperty("date")] public string Fecha { get; set; }
        [JsonProperty("pendingActionID")] public int IDAccionPendiente { get; set; }


        
        /// <summary>
        /// A null pending-action id becomes 0, here and in the next constructor.
        /// </summary>
        public EstadoAlarma(DateTime fecha, int? idAccionPendiente)
        {
            _EstadoAlarma = TEstado.DISPARADA;
            Fecha = fecha.ToString(Alarma.FormatoFecha);
            IDAccionPendiente = idAccionPendiente ?? 0;
        }
        /// <summary>
        /// A null action leaves the alarm DISPARADA; action type 3 gives ACEPTADA, 4 gives
        /// ATENDIDA, and any other type, such as 5, gives CODIFICADA.
        /// </summary>
        public EstadoAlarma(SAAccion_Realizada accionRealizada, DateTime fecha, int? idAccionPendiente)
        {
            if (accionRealizada == null)
            {
                _EstadoAlarma = TEstado.DISPARADA;
            }
            else if (accionRealizada.IDTipoAccion == 3)
            {
                _EstadoAlarma = TEstado.ACEPTADA;
            }
            else if (accionRealizada.IDTipoAccion == 4)
            {
                _EstadoAlarma = TEstado.ATENDIDA;
            }
            else
            {
                _EstadoAlarma = TEstado.CODIFICADA;
            }
            Fecha = fecha.ToString(Alarma.FormatoFecha);
            IDAccionPendiente = idAccionPendiente ?? 0;
        }

        /// <summary>
        /// Returns 0 when the type is the current state's own code (3, 4 or 5), -1 for type 3 on an
        /// ATENDIDA alarm or for any type on a CODIFICADA one, and 1 otherwise; a DISPARADA alarm
        /// always yields 1, as does ACEPTADA with type 4.
        /// </summary>
        public int EstadoCoincide(int idTipoAccion) {
            if (_EstadoAlarma == TEstado.ACEPTADA && idTipoAccion == 3 ||
                _EstadoAlarma == TEstado.ATENDIDA && idTipoAccion == 4 ||
                _EstadoAlarma == TEstado.CODIFICADA && idTipoAccion == 5)
            {
                return 0;
            }
            else if(_EstadoAlarma == TEstado.ATENDIDA && idTipoAccion == 3)
            {
                return -1;
            }
            else if(_EstadoAlarma == TEstado.CODIFICADA)
            {
                //Si ya se ha codificado dar siempre como válida la acción
                return -1;
            }
            return 1;
        }
    }
}
