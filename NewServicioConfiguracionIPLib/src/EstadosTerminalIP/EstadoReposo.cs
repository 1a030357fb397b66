/*
 * Idle state: it asks for the next state on the first periodic tick after activation. Any UDP
 * message received meanwhile is only logged, at attention level, and does not change the state.
 */
using System;
using System.Windows.Forms;


namespace NewServicioConfiguracionIPLib.EstadosTerminalIP
{
    class EstadoReposo : IEstadoTerminalIP
    {
        private int _NumSegundosReposo;
        public EstadoReposo(TerminalIP terminal) : base(terminal)
        {
            // The state's time limit is set to 0.
            MaxNumSegundosEstado = 0;
            Random Rnd = new Random(Environment.TickCount);
            _NumSegundosReposo = 60 + Rnd.Next(0, 15);
        }

        public override void Activar()
        {
            base.Activar();
        }

        protected override void MetodoPeriodicoExt()
        {
            // The state is left on its first periodic tick, so how long it lasts depends only on
            // when that tick is called.
            CambiarEstado();
        }

        /// <summary>
        /// Procesa el mensaje recibido
        /// </summary>
        /// <param name="bRecepcion"></param>
        public override void UDPMensajeRecibido(byte[] bRecepcion)
        {
            // Logged at attention level rather than as an error, and the state is not changed.
            _Terminal.InterfazMensajeUDP(FServicioConfiguracionIP.TipoMensaje.Atencion,
               FIDMensajes.GetId("Recibido UDP estando en reposo"), false, "Recibido UDP estando en reposo", bRecepcion);

            _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion,
               FIDMensajes.GetId("Recibido UDP estando en reposo"), "Recibido UDP estando en reposo");
        }
        public override void Desactivar()
        {
            base.Desactivar();
        }

        public override string DescripcionAccion
        {
            get
            {
                return "no se realiza ninguna acción de configuración";
            }
        }
    }
}
