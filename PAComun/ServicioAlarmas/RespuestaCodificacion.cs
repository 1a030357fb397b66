/*
 * Event that carries a coding outcome back, together with the alert (IDAviso) and alarm
 * (GuidAlarma) it concerns.
 */
using PGNucleo;

namespace PAComun.ServicioAlarmas
{
    /// <summary>Part 016's answer to GenerarCodificacion (Referencia: the request's GUID).</summary>
    public partial class RespuestaCodificacion : PGEvento
    {
        /// <summary>
        /// Members have implicit values, from OK (0) to Error (12) in order, so inserting a member
        /// shifts the number of every later one.
        /// </summary>
        public enum ResultadoCodificacion { OK, SinPermisos, FinTarea, CodificacionAplicada, TareaPendiente, No_Procesada, Procesada_Ok, AVISO_CODIFICADO, AVISO_CODIFICADO_CON_TAREA_FINALIZADA, EXITO, ERROR_PERSONANOEXISTE, ERROR_RESULTADOESPERADO, Error }

        public ResultadoCodificacion Resultado { get; set; }

        public System.Guid Referencia { get; set; }

        public int? IDAviso { get; set; }

        public string GuidAlarma { get; set; }
    }
}
