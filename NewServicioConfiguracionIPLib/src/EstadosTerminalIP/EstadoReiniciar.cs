/*
 * Restart state: when activated, it sends a reset to the terminal over UDP. From 20 seconds after
 * the reset onward, each periodic tick asks again for the terminal's network parameters. A reply
 * coded "03" with status OK is parsed into IP, mask and gateway, stored on _Terminal, compared
 * with the database values, and the first difference is reported. The state then moves on whether
 * or not the values match, and it also moves on when the status is not OK.
 */
using System;
using System.Net;
using System.Text;
using System.Net.Sockets;

namespace NewServicioConfiguracionIPLib.EstadosTerminalIP
{
    class EstadoReiniciar : IEstadoTerminalIP
    {

        /// <summary>
        /// UTC time at which the reset was requested. The periodic resend delay is measured from
        /// it.
        /// </summary>
        DateTime _FechaReset;
        /// <summary>
        /// Minimum number of seconds after the reset before parameter requests start.
        /// </summary>
        int _NumMinimoSegundosReset = 20;

        public EstadoReiniciar(TerminalIP terminal)
            : base(terminal)
        {
            // The state may last up to 200 seconds.
            MaxNumSegundosEstado = 200;
        }

        public override void Activar()
        {
            base.Activar();

            try
            {
                // The timestamp is taken before sending, so the 20-second wait starts even if
                // UDPEnviarReset throws.
                _FechaReset = DateTime.UtcNow;

                // Solicitud de un reset
                _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion,
                                                FIDMensajes.GetId("El terminal se va a reiniciar"),
                                                 "El terminal se va a reiniciar");
                _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion,
                                               FIDMensajes.GetId("Se espera su reinicio solicitando parametros de red."),
                                                "Se espera su reinicio solicitando parametros de red.");
                // If sending fails, only the exception message is logged. The state stays active,
                // and the periodic requests still start after 20 seconds.
                _Terminal.UDPEnviarReset();


            }
            catch (Exception ex)
            {
                _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error,
                         FIDMensajes.GetId(ex.Message),
                          ex.Message);
            }

        }



        protected override void MetodoPeriodicoExt()
        {
           

            // For example, with a reset at T, ticks before T+20 do nothing, and every tick from
            // T+20 onward sends another request until a reply ends the state.
            if ((DateTime.UtcNow - _FechaReset).TotalSeconds >= _NumMinimoSegundosReset)
            {


                _Terminal.UDPReenviarSolicitudParametrosRed();


            }

  
        }


        /// <summary>
        /// Procesa el mensaje recibido
        /// </summary>
        /// <param name="bRecepcion"></param>
        public override void UDPMensajeRecibido(byte[] bRecepcion)
        {
            // Bytes 0–1 hold the reply code and bytes 2–13 an identifier. A buffer shorter than 14
            // bytes makes GetString throw.
            string sRecepcion = Encoding.ASCII.GetString(bRecepcion, 0, 2);
            string sID = Encoding.ASCII.GetString(bRecepcion, 2, 12);


            _Terminal.InterfazMensajeUDP(FServicioConfiguracionIP.TipoMensaje.Informacion,
                FIDMensajes.GetId("Procesando desde el estado reiniciar"), true, "Procesando desde el estado reiniciar", bRecepcion);

            if (sRecepcion == "03")
            {

                // Reply layout: bytes 14–15 status, 16–31 IP, 32–47 mask, 48–63 gateway. The reply
                // must be at least 64 bytes long.
                string sOK = Encoding.ASCII.GetString(bRecepcion, 14, 2);
                string sIP_Direccion = Encoding.ASCII.GetString(bRecepcion, 16, 16).Trim();
                string sIP_Mascara = Encoding.ASCII.GetString(bRecepcion, 32, 16).Trim();
                string sIP_Gateway = Encoding.ASCII.GetString(bRecepcion, 48, 16).Trim();

                // Aquí recibimos la IP y los parámetros de red correspondientes
                if (sOK.ToUpper() != "OK")
                {
                    // The status is compared without regard to case. When it is not OK, the state
                    // still advances through CambiarEstado and not through the error state.
                    _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error,
                      FIDMensajes.GetId("Error solicitando los parametros de red despues de un reinicio"),
                       "Error solicitando los parametros de red despues de un reinicio");

                    CambiarEstado();
                    return;
                }
                // Hay que comprobar si la IP actual es la que nosotros queremos configurar
                // Analizamos si son iguales
                _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion,
                                           FIDMensajes.GetId("Se han recibido parámetros de red del terminal despues de un reinicio"),
                                            "Se han recibido parámetros de red del terminal despues de un reinicio");

                // IPAddress.Parse throws FormatException for text that is not an address, and the
                // exception is not caught in this method.
                IPAddress addressIP_SW = IPAddress.Parse(_Terminal.BDDireccionIP);
                // The assignment inside the call stores the terminal's reported value on _Terminal
                // before it is parsed. The same pattern applies to the mask and gateway below.
                IPAddress addressIP_HW = IPAddress.Parse(_Terminal.HWDireccionIP = sIP_Direccion);

                IPAddress addressMascaraRed_SW = IPAddress.Parse(_Terminal.BDMascaraRed);
                IPAddress addressMascaraRed_HW = IPAddress.Parse(_Terminal.HWMascaraRed = sIP_Mascara);

                IPAddress addressGateway_SW = IPAddress.Parse(_Terminal.BDGateway);
                IPAddress addressGateway_HW = IPAddress.Parse(_Terminal.HWGateway = sIP_Gateway);

                // Values are compared as parsed addresses. Only the first difference, in the order
                // IP, mask, gateway, is reported.
                if (!addressIP_SW.Equals(addressIP_HW))
                {
                    // La IP del SW es diferente a la del HW
                    _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion,
                        FIDMensajes.GetId("Hay que modificar los parámetros de red por cambio de IP de {1} a {0}"),
                        string.Format("Hay que modificar los parámetros de red por cambio de IP de {1} a {0}", _Terminal.BDDireccionIP, _Terminal.HWDireccionIP));

                }
                else if (!addressMascaraRed_SW.Equals(addressMascaraRed_HW))
                {
                    // La MSC del SW es diferente a la del HW
                    _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion,
                        FIDMensajes.GetId("Hay que modificar los parámetros de red por cambio en mascara de red de {1} a {0}"),
                        string.Format("Hay que modificar los parámetros de red por cambio en mascara de red de {1} a {0}", _Terminal.BDMascaraRed, _Terminal.HWMascaraRed));

                }
                else if (!addressGateway_SW.Equals(addressGateway_HW))
                {
                    // La GateWay del SW es diferente a la del HW
                    _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion,
                        FIDMensajes.GetId("Hay que modificar los parámetros de red por cambio en Gateway de {1} a {0}"),
                        string.Format("Hay que modificar los parámetros de red por cambio en Gateway de {1} a {0}", _Terminal.BDGateway, _Terminal.HWGateway));

                }
                // Reached whether or not any parameter differed.
                CambiarEstado();
            }
            else
            {

                // Any code other than "03" is logged, and the state keeps waiting.
                _Terminal.InterfazMensajeUDP(FServicioConfiguracionIP.TipoMensaje.Error,
                       FIDMensajes.GetId("Se recibe un mensaje inesperado reiniciando el terminal"), false, "Se recibe un mensaje inesperado reiniciando el terminal", bRecepcion);

                _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error,
                    FIDMensajes.GetId("Se recibe un mensaje inesperado reiniciando el terminal"), "Se recibe un mensaje inesperado reiniciando el terminal");


            }



        }


        public override string DescripcionAccion
        {
            get
            {
                return "reinicio";
            }
        }
    }
}
