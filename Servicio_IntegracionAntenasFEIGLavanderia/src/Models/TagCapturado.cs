/*
 * Holds one captured tag reading (tag, optional zone, antenna, state and UTC time), plus the
 * device-state and log-level enums.
 */
using System;

namespace Servicio_IntegracionAntenasFEIGLavanderia.Models
{
    class TagCapturado
    {
        public string TagID { get; set; }

        public int? ZonaID { get; set; }

        public int AntenaID { get; set; }

        public int EstadoID { get; set; }

        public DateTime TimestampUTC { get; set; }
    }

    public enum EstadosDispositivo
    {
        CONSULTANDO = 0,
        CORRECTO = 1,
        ERROR = 2,
        NO_INSTALADO = 3,
        /// <summary>
        /// These take implicit values that continue after NO_INSTALADO = 3, so they run from
        /// Funcionando = 4 to NO_INSTALADA = 7.
        /// </summary>
        Funcionando,
        Error,
        IDLE,
        NO_INSTALADA
    }
    public enum TipoMensajeLog
    {
        DEBUG = 0,
        INFO,
        ATENCION,
        ERROR,
    }
}
