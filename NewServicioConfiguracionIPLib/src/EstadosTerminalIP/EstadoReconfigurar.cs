/*
 * Asks the terminal at its stored IP address to return to factory configuration by sending an HTTP
 * request to its command endpoint, then moves the terminal to its next state. The request is sent
 * on activation and again on every periodic tick while this state stays active. A failed request
 * is reported as an error message and leaves the state in place. UDP messages received during the
 * reset are only logged as errors.
 */
namespace NewServicioConfiguracionIPLib.EstadosTerminalIP
{
    using static FServicioConfiguracionIP;
    using System;
    using System.Net;

    internal class EstadoReconfigurar : IEstadoTerminalIP
    {
        public EstadoReconfigurar(TerminalIP terminal)
          : base(terminal)
        {
            // Raises the base default of 120 seconds; once 600 seconds pass after activation, the
            // base timeout handling pings the terminal or advances the state.
            this.MaxNumSegundosEstado = 600;
        }

        private void VolverConfiguracionFabrica()
        {
            try
            {
                this._Terminal.InterfazMensajeTexto(TipoMensaje.Atencion, 268433802u, "Inicialmente el terminal vuelva a la configuración de fábrica");
                // GetResponse blocks until the terminal answers, and a network failure or error
                // status throws, which skips CambiarEstado and goes to the catch.
                WebRequest.Create(string.Format("http://{0}/comando?comando=configFabrica", this._Terminal.BDDireccionIP)).GetResponse();
                this.CambiarEstado();
            }
            catch (Exception exception)
            {
                this._Terminal.InterfazMensajeTexto(TipoMensaje.Error, 438564005u, exception.Message);
            }
        }

        public override void Activar()
        {
            base.Activar();
            this.VolverConfiguracionFabrica();
        }

        protected override void MetodoPeriodicoExt()
        {
            // Repeats the reset on each tick, so a request that failed in Activar is tried again.
            this.VolverConfiguracionFabrica();
        }

        public override void UDPMensajeRecibido(byte[] bRecepcion)
        {
            this._Terminal.InterfazMensajeUDP(TipoMensaje.Error, 44776659u, false, "Recibido UDP reconfigurando", bRecepcion);
            this._Terminal.InterfazMensajeTexto(TipoMensaje.Error, 44776659u, "Recibido UDP reconfigurando");
        }

        public override string DescripcionAccion
        {
            get
            {
                return "configuración desde fábrica";
            }
        }
    }
}
