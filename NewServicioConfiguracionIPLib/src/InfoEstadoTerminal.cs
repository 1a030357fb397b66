using System;
using NewServicioConfiguracionIPLib.EstadosTerminalIP;

namespace NewServicioConfiguracionIPLib
{
    /// <summary>
    /// Instancia de información sobre el estado de un terminal
    /// </summary>
    internal class InfoEstadoTerminal
    {
        public IEstadoTerminalIP Estado;//Ultimo estado recibido del terminal
        /// <summary>
        /// Both dates stay null until an inactive period is recorded.
        /// </summary>
        public DateTime? FechaFirst = null;//Primera vez que el terminal estuvo inactivo
        public DateTime? FechaLast = null;//Ultima vez que el terminal estuvo inactivo
        /// <summary>
        /// Pendiente is derived from this field, so setting it back to NoAplica is what clears a
        /// pending request.
        /// </summary>
        public TipoMotivoEstadoTerminal MotivoEstadoTerminal;//El motivo por el que se ha enviado petición de estado

        /// <summary>
        /// Indica si se ha enviado petición de estado pendiente de recibir
        /// </summary>
        bool Pendiente { get { return MotivoEstadoTerminal != TipoMotivoEstadoTerminal.NoAplica; } }

        /// <summary>
        /// Constructor de la clase
        /// </summary>
        /// <param name="estado">Estado del terminal del que se crea esta instancia</param>
        public InfoEstadoTerminal(IEstadoTerminalIP estado)
        {
            this.Estado = estado;
            // A new instance starts with no request pending.
            MotivoEstadoTerminal = TipoMotivoEstadoTerminal.NoAplica;
        }

        public enum TipoMotivoEstadoTerminal
        {
            /// <summary>
            /// Pendiente compares against NoAplica, so this value must keep meaning "nothing
            /// pending". It is also the enum's default value.
            /// </summary>
            NoAplica,   //No se ha pedido actualizar el estado de este terminal
            Inicial,    //Se pide al arrancar el servicio
            Manual,     //Peticion hecha desde el portátil
            Periodica,  //Peticion periódica a todos los terminales
            AnteCambios //Peticion hecha para comprobar la IP de un terminal antes de un cambio en su configuración
        }
    }
}
