using System;

namespace LectorHuellaZKTecoLib
{
    /// <summary>
    /// One access read from the reader's log (SSR_GetGeneralLogData).
    /// </summary>
    public class ZKAcceso
    {
        public string EnrollNumber { get; set; }

        public DateTime Fecha { get; set; }

        /// <summary>
        /// The log's inOutMode.
        /// </summary>
        public TipoAcceso Tipo { get; set; }

        /// <summary>
        /// The log's verifyMode.
        /// </summary>
        public ModoVerificacionAcceso ModoVerificacion { get; set; }

        public int WorkCode { get; set; }

        public enum TipoAcceso
        {
            Entrada = 0,
            Salida = 1,
            SalidaDescanso = 2,
            EntradaDescanso = 3,
            EntradaHorasExtra = 4,
            SalidaHorasExtra = 5
        }

        /// <summary>
        /// Numbered as ZKUsuario.EstiloVerificacion without its 0x80 bit.
        /// </summary>
        public enum ModoVerificacionAcceso
        {
            Huella = 1,
            PIN = 2,
            Tarjeta = 4,
            Huella_y_PIN = 8,
            Tarjeta_y_huella = 10
        }
    }
}
