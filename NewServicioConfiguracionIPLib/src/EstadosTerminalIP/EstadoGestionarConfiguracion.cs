/*
 * Runs the terminal configuration step. When MetodoPeriodicoExt runs, it calls Configurar and then
 * ConfigurarSalvapantallas, reports success and leaves through CambiarEstado. If either call
 * throws, it reports the exception as three error messages (fixed text, message, stack trace) and
 * takes the error path through CambiarEstadoError. UDP packets that arrive during this step are
 * logged as errors and otherwise ignored.
 */
using System;

using NewServicioConfiguracionIPLib;
namespace NewServicioConfiguracionIPLib.EstadosTerminalIP
{
    internal class EstadoGestionarConfiguracion : IEstadoTerminalIP
    {
        #region COnstructores.
        public EstadoGestionarConfiguracion(TerminalIP terminal)
            : base(terminal)
        {
        }
        #endregion

        #region Implementacion del interface
        public override void Activar()
        {
            base.Activar();
        }
        protected override void MetodoPeriodicoExt()
        {
            try
            {
                this._Terminal.Configurar();
                ConfigurarSalvapantallas();
                this._Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 14549059u, "El proceso de configuracion ha finalizado correctamente");
                // CambiarEstado is reached only if both Configurar and ConfigurarSalvapantallas
                // return without throwing. An exception from either skips the success message and
                // goes to the catch instead.
                CambiarEstado();
            }
            catch (Exception e)
            {
                this._Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2761105614u, "Excepción configurando el terminal");
                this._Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2761105614u, e.Message);
                this._Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2761105614u, e.StackTrace);
                CambiarEstadoError("Error configurando los parámetros de funcionamiento");
            }
        }
        public override void UDPMensajeRecibido(byte[] bRecepcion)
        {
            this._Terminal.InterfazMensajeUDP(FServicioConfiguracionIP.TipoMensaje.Error, 2972136601u, false, "Recibido UDP gestionado configuración", bRecepcion);
            this._Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2972136601u, "Recibido UDP gestionado configuración");
        }
        public override void Desactivar()
        {
            base.Desactivar();
        }
        public override string DescripcionAccion
        {
            get { return "configuración de los parámetros de funcionamiento"; }
        }
        #endregion
        #region Salva pantallas
        void ConfigurarSalvapantallas()
        {
        }
        #endregion

    }
}
