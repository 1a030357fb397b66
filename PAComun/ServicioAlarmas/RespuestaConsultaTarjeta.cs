/*
 * Event returned for a card query. It carries the result, the request's Referencia and, as needed,
 * the person, alert, zone and a text.
 */
using System;
using PGNucleo;

namespace PAComun.ServicioAlarmas
{
    /// <summary>Reply to a card query that a terminal made (who the card is and what it may code).</summary>
    [Serializable]
    public class RespuestaConsultaTarjeta : PGEvento
    {
        /// <summary>
        /// Error and Fallo are aliases of ERROR (1): they compare equal to it and take no number of
        /// their own. TimeOut, which follows them, is therefore 2, and the later members keep
        /// counting from there.
        /// </summary>
        public enum ResultadoConsulta
        {
            OK,
            ERROR,
            Error = ERROR,
            Fallo = ERROR,
            TimeOut,
            PERSONA,
            PERSONACORRECTA,
            PERSONACADUCADA,
            PERSONANOEXISTE,
            PERSONANOTIENEACCIONES,
            PERSONAOTRASACCIONES,
            ZONA,
            TareaPrevia,
            VacioCodificable,
            VacioNoCodificable,
            OK_ACCESO_HABITACION,
            OK_COD_TAREA_LIMPIEZA,
            OK_COD_TAREA_MANTENIMIENTO,
            OK_COD_TAREA_TRABAJADOR,
            NO_EXISTEN_CODIFICACIONES_PENDIENTES,
            CODIFICACIONES_PENDIENTES_ALARMA,
            CODIFICACIONES_PENDIENTES_CAMBIA_ESTADO,
            CODIFICACIONES_PENDIENTES_PUEDE_INICIAR_TAREAS,
            CODIFICACIONES_PENDIENTES_PUEDE_FINALIZAR_TAREAS,
            SP_NoPendientes,
            SP_Codificacion,
            SP_TareaExistente,
            SP_PuedeCrearTarea,
            SP_PuedeCrearTarea_PL
        }

        public ResultadoConsulta Resultado { get; set; }

        public Guid Referencia { get; set; }

        /// <summary>
        /// IDPersona, IDAviso and IDZona are nullable, so a reply may leave any of them unset.
        /// </summary>
        public int? IDPersona { get; set; }

        public int? IDAviso { get; set; }

        public int? IDZona { get; set; }

        public string Texto { get; set; }
    }
}
