/*
 * Compares a terminal's network settings (IP, mask, gateway) with the stored BD* values over UDP
 * and rewrites them when they differ. Activar calls ActualizarTerminalMemoria and then requests
 * the current settings. If the reply differs, the new parameters are sent and the "01" OK is
 * awaited; then a reset is sent, and the settings are polled again until the terminal answers
 * after the restart. MetodoPeriodicoExt resends whatever request the current sub-state is waiting
 * for, while UDPMensajeRecibido drives the transitions. _SubEstado decides which replies are
 * accepted, and the sequence ends with CambiarEstado.
 */
using System;
using System.Text;
using System.Net;
using NewServicioConfiguracionIPLib;
namespace NewServicioConfiguracionIPLib.EstadosTerminalIP
{
    internal class EstadoGestionarParametrosRed : IEstadoTerminalIP
    {
        #region Subestados

        /// <summary>
        /// Sub-steps in order: query the current settings, send new settings, wait for the restart.
        /// The first can end the state directly when nothing differs.
        /// </summary>
        enum SubEstado { PendienteComprobarParametrosRed, ConfigurandoParametrosRed,EsperandoReinicioTerminal };

        /// <summary>
        /// Cambia el sub estado
        /// </summary>
        /// Debe asegurarse que cuando ha finalizado la secuencia se llama a ChangeState
        /// Si ha habido un error se llama a ChangeErrorState
        /// <param name="newSubEstado"></param>
        void CambiarSubEstado(SubEstado newSubEstado)
        {
            // The sub-state is stored before the request below is sent, so any reply to that
            // request is checked against the new sub-state.
            _SubEstado = newSubEstado;

            if (newSubEstado == SubEstado.PendienteComprobarParametrosRed)
            {
                // The query gets 60 seconds. MaxNumSegundosEstado is also the number shown in the
                // message text below.
                this.MaxNumSegundosEstado = 60;
                this._Terminal.UDPSolicitarParametrosRed();
                this._Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 1383575456u, String.Format("Esperando respuesta en menos de {0} segundos ", MaxNumSegundosEstado));
            }
            else if (newSubEstado == SubEstado.ConfigurandoParametrosRed)
            {
                this.MaxNumSegundosEstado = 60;
                this._Terminal.UDPEnviarParametrosRed();
                this._Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 1383575456u, String.Format("Esperando respuesta en menos de {0} segundos ", MaxNumSegundosEstado));
            }
            else if (newSubEstado == SubEstado.EsperandoReinicioTerminal)
            {
                // The restart wait gets 180 seconds, three times the 60 of the query or send.
                // _FechaReset marks when the reset was sent and is checked against
                // _NumMinimoSegundosReset when the next settings reply arrives.
                this.MaxNumSegundosEstado = 180;
                _FechaReset = DateTime.UtcNow;
                this._Terminal.UDPEnviarReset();
                this._Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 1383575456u, String.Format("Esperando reinicio en menos de {0} segundos. Para comprobar conexión se solicita de nuevo los parámetros de red", MaxNumSegundosEstado));
            }
        }
        #endregion
        #region Constructores.

        public EstadoGestionarParametrosRed(TerminalIP terminalIP)
            : base(terminalIP)
        {
            // A settings reply received less than 10 seconds after the reset does not finish the
            // state; the reset is sent again instead.
            this._NumMinimoSegundosReset = 10;
        }

        #endregion

        #region Implementacion del interface
        public override void Activar()
        {
            
            base.Activar();
            
            this._Terminal.ActualizarTerminalMemoria(); // actualizar el terminal antes de empezar la consulta
            CambiarSubEstado(SubEstado.PendienteComprobarParametrosRed); 
        }

        /// <summary>
        /// metodo peridico del estado gestiona parametros de red
        /// </summary>
        protected override void MetodoPeriodicoExt()
        {
            // In EsperandoReinicioTerminal the resent request is the settings query, because a
            // "03" reply is what UDPMensajeRecibido uses to detect that the terminal came back.
            switch (_SubEstado)
            {
                case SubEstado.PendienteComprobarParametrosRed:
                    this._Terminal.UDPReenviarSolicitudParametrosRed();
                    break;
                case SubEstado.ConfigurandoParametrosRed:
                    this._Terminal.UDPReenviarParametrosRed();
                    break;
                case SubEstado.EsperandoReinicioTerminal:
                    this._Terminal.UDPReenviarSolicitudParametrosRed();
                    break;
            }
        }
        /// <summary>
        /// UDP recibido
        /// </summary>
        /// <param name="bRecepcion"></param>
        public override void UDPMensajeRecibido(byte[] bRecepcion)
        {
            // Anything shorter than 14 bytes (2-byte header plus 12-byte body) is rejected before
            // parsing. Longer minimum lengths are checked for each header below.
            if (bRecepcion == null || bRecepcion.Length < 14)
            {
                this._Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 309813867u, "Se recibe un mensaje inesperado gestionando los parametros de red");
                return;
            }
            // The header is bytes 0-1 as ASCII and the body is bytes 2-13.
            String sCabecera = UTF8Encoding.ASCII.GetString(bRecepcion, 0, 2);
            String sCuerpo = UTF8Encoding.ASCII.GetString(bRecepcion, 2, 12);
            this._Terminal.InterfazMensajeUDP(FServicioConfiguracionIP.TipoMensaje.Informacion, 1982029802u, false, "Procesando desde gestionando parametros de red", bRecepcion);
            // A "03" reply holds the result at bytes 14-15 and three 16-byte space-padded ASCII
            // fields: IP at 16, mask at 32, gateway at 48. That needs at least 64 bytes. It is
            // accepted only while querying or while waiting for the restart.
            if (sCabecera == "03" && bRecepcion.Length >= 64 && ((this._SubEstado == SubEstado.PendienteComprobarParametrosRed) || (this._SubEstado == SubEstado.EsperandoReinicioTerminal)))
            {
                String sResultado = UTF8Encoding.ASCII.GetString(bRecepcion, 14, 2);
                String sHWAddress = UTF8Encoding.ASCII.GetString(bRecepcion, 16, 16).Trim();
                String sMask = UTF8Encoding.ASCII.GetString(bRecepcion, 32, 16).Trim();
                String sGateway = UTF8Encoding.ASCII.GetString(bRecepcion, 48, 16).Trim();
                // A result other than OK falls through with no message and no transition, so the
                // next MetodoPeriodicoExt tick asks again.
                if (sResultado.ToUpper() == "OK")
                {

                    this._Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 41398177u, "Se han recibido parámetros de red del terminal");

                    // The received strings are stored in the HW* properties inside the same
                    // expressions that parse them, so the messages below can show both the stored
                    // and the received values.
                    IPAddress bdIPAddress = IPAddress.Parse(this._Terminal.BDDireccionIP);
                    IPAddress hwIPAddress = IPAddress.Parse(this._Terminal.HWDireccionIP = sHWAddress);

                    IPAddress bdMask = IPAddress.Parse(this._Terminal.BDMascaraRed);
                    IPAddress hwMask = IPAddress.Parse(this._Terminal.HWMascaraRed = sMask);

                    IPAddress bdGateway = IPAddress.Parse(this._Terminal.BDGateway);
                    IPAddress hwGateway = IPAddress.Parse(this._Terminal.HWGateway = sGateway);
                    if (this._SubEstado == SubEstado.PendienteComprobarParametrosRed)
                    {
                        bool bActualizar = false;
                        if (!bdIPAddress.Equals(hwIPAddress))
                        {
                            // Argument {1} is the received HW value and {0} the stored value, so
                            // the text reads from current to target.
                            this._Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 41300394u, String.Format("Hay que modificar los parámetros de red por cambio de IP de {1} a {0}", this._Terminal.BDDireccionIP, this._Terminal.HWDireccionIP)); bActualizar = true;
                        }
                        else if (!bdMask.Equals(hwMask))
                        {
                            this._Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 4067832235u, String.Format("Hay que modificar los parámetros de red por cambio en mascara de red de {1} a {0}", this._Terminal.BDMascaraRed, this._Terminal.HWMascaraRed)); bActualizar = true;
                        }
                        else if (!bdGateway.Equals(hwGateway))
                        {
                            this._Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 3425186209u, String.Format("Hay que modificar los parámetros de red por cambio en Gateway de {1} a {0}", this._Terminal.BDGateway, this._Terminal.HWGateway)); bActualizar = true;
                        }
                        else
                        {
                            this._Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 249962657u, "No hay que modificar los parámetros de red del terminal");
                        }
                        if (bActualizar)
                        {
                            this._Terminal.InterfazSetTerminal();
                            CambiarSubEstado(SubEstado.ConfigurandoParametrosRed);
                        }
                        else
                            CambiarEstado();
                    }
                    else if (this._SubEstado == SubEstado.EsperandoReinicioTerminal)
                    {
                       
                        // The reset is resent directly rather than through CambiarSubEstado, so
                        // _FechaReset keeps the first reset time. Example: a reply 4 s after it is
                        // under the 10 s minimum and repeats the reset; a reply at 12 s ends the
                        // state.
                        if ((DateTime.UtcNow - _FechaReset).TotalSeconds < this._NumMinimoSegundosReset)
                        {
                            this._Terminal.UDPEnviarReset();
                        }
                        else
                        {
                            this._Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 360067392u, "El terminal se ha reiniciado");
                            this._Terminal.InterfazSetTerminal();

                            // After the restart, mismatches are only reported as errors.
                            // CambiarEstado is called regardless, so the state still ends
                            // normally.
                            if (!bdIPAddress.Equals(hwIPAddress))
                                this._Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 3514336794u, String.Format("Tiene la direccion IP {0} y debería ser {1}. No se ha actualizado correctamente", this._Terminal.HWDireccionIP, this._Terminal.BDDireccionIP));
                            if (!bdMask.Equals(hwMask))
                                this._Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2457347670u, String.Format("Tiene la mascara de red {0} y debería ser {1}. No se ha actualizado correctamente", this._Terminal.HWMascaraRed, this._Terminal.BDMascaraRed));
                            if (!bdGateway.Equals(hwGateway))
                                this._Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 407331456u, String.Format("Tiene el gateway {0} y debería ser {1}. No se ha actualizado correctamente", this._Terminal.HWGateway, this._Terminal.BDGateway));
                            CambiarEstado();
                        }
                    }
                }
            }
            else if (sCabecera == "01" && bRecepcion.Length >= 16 && this._SubEstado == SubEstado.ConfigurandoParametrosRed)
            {
                String sResultado = UTF8Encoding.ASCII.GetString(bRecepcion, 14, 2).Trim();
                if (sResultado.ToUpper() == "OK")
                {
                    this._Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 309735850u, "Cambiados los parámetros de red");
                    CambiarSubEstado(SubEstado.EsperandoReinicioTerminal);
                }
                else
                {
                    this._Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 41300394u, "Error cambiando los parámetros de red");
                    this._Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 41300394u, "Reintento en la configuración de parámetros de red");
                    // On a non-OK acknowledgement the settings are resent at once and the
                    // sub-state is left unchanged, so retries continue until an OK arrives.
                    this._Terminal.UDPEnviarParametrosRed();
                }
            }
            else
            {
                // Covers unknown headers, "03" or "01" packets that are too short, and replies
                // that arrive in a sub-state not expecting them.
                this._Terminal.InterfazMensajeUDP(FServicioConfiguracionIP.TipoMensaje.Error, 309813867u, false, "Se recibe un mensaje inesperado gestionando los parametros de red", bRecepcion);
                this._Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 309813867u, "Se recibe un mensaje inesperado gestionando los parametros de red");
            }
        }
        private int _NumMinimoSegundosReset;
        private DateTime _FechaReset;

        /// <summary>
        /// Desactivar el estado
        /// </summary>
        public override void Desactivar()
        {

            base.Desactivar();
        }
        public override string DescripcionAccion
        {
            get { return "configuración de los parametros del red";}
        }
        #endregion
        #region Variables

        /// <summary>
        /// Current step. It is read by MetodoPeriodicoExt and UDPMensajeRecibido and assigned only
        /// in CambiarSubEstado.
        /// </summary>
        SubEstado _SubEstado;
        #endregion

    }
}
