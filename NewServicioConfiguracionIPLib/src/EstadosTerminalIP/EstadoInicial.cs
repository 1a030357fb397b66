/*
 * Starting state of a terminal: it asks the terminal over UDP for its version and waits for a
 * reply whose first two bytes are "06". From that reply it records the model and the firmware
 * version, refreshes the interface and moves to the next state. Until a reply arrives, the
 * periodic tick resends the request at a randomised interval. Any other reply is logged and
 * ignored.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Windows.Forms;


namespace NewServicioConfiguracionIPLib.EstadosTerminalIP
{
    class EstadoInicial : IEstadoTerminalIP
    {
        /// <summary>
        /// Seconds between version requests, fixed at construction.
        /// </summary>
        private int _NumSegundosSolicitudVersion;
        /// <summary>
        /// UTC time after which the periodic tick resends the request.
        /// </summary>
        private DateTime _NextSolicitudVersion;

        public EstadoInicial(TerminalIP terminal) : base(terminal)
        {
            MaxNumSegundosEstado = 30;
            Random Rnd = new Random(Environment.TickCount);
            // Random.Next(0, 120) returns 0 to 119, so the state's time limit ends up between 200
            // and 319 seconds.
            MaxNumSegundosEstado = 200 + Rnd.Next(0, 120);
            // The resend interval is 10 to 14 seconds.
            _NumSegundosSolicitudVersion = 10 + Rnd.Next(0, 5);
        }

        public override void Activar()
        {
            base.Activar();
            // The first resend is due one interval after activation, and the first request goes
            // out immediately below.
            _NextSolicitudVersion = DateTime.UtcNow.AddSeconds(_NumSegundosSolicitudVersion);
            _Terminal.UDPSolicitarVersion();
            _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, FIDMensajes.GetId("Esperando respuesta en menos de {0} segundos "),
                                                               string.Format("Esperando respuesta en menos de {0} segundos ", MaxNumSegundosEstado));
        }

        protected override void MetodoPeriodicoExt()
        {
            // Each resend starts a new interval from the current time. For example, with a 12 s
            // interval and activation at T, a resend happens at the first tick after T+12, and the
            // next deadline is 12 s after that tick.
            if (_NextSolicitudVersion < DateTime.UtcNow)
            {
                _Terminal.UDPReenviarSolicitudVersion();
                _NextSolicitudVersion = DateTime.UtcNow.AddSeconds(_NumSegundosSolicitudVersion);
            }
        }

        public override void UDPMensajeRecibido(byte[] bRecepcion)
        {
            // Bytes 0–1 hold the reply code and bytes 2–13 an identifier. Encoding.GetString
            // throws ArgumentOutOfRangeException if the buffer is shorter than 14 bytes.
            string sRecepcion = Encoding.ASCII.GetString(bRecepcion, 0, 2);
            string sID = Encoding.ASCII.GetString(bRecepcion, 2, 12);


            _Terminal.InterfazMensajeUDP(FServicioConfiguracionIP.TipoMensaje.Informacion,
                FIDMensajes.GetId("Procesando desde el estado inicial"), false, "Procesando desde el estado inicial", bRecepcion);

            if (sRecepcion == "06")
            {
                // The model is read from bytes 16–21, the firmware from 22–26 and the model name
                // from 27–46, so the reply must be at least 47 bytes long.
                string sModelo = Encoding.ASCII.GetString(bRecepcion, 16, 6).Trim();
                string sNombreModelo = Encoding.ASCII.GetString(bRecepcion, 27, 20).Trim();
                string sVersionFirmware = Encoding.ASCII.GetString(bRecepcion, 22, 5).Trim();

                // When the model field reads NX0017 and the name field reads NX0019, the terminal
                // is recorded as model NX0019.
                if (sModelo == "NX0017" && sNombreModelo == "NX0019")
                {
                    sModelo = "NX0019";
                }

                _Terminal.Modelo = sModelo;
                // The raw firmware text is first turned into a ushort and then formatted back into
                // a string by EstadoGestionarVersionFirmware.
                ushort pVersionFW = EstadoGestionarVersionFirmware.NormalizarVersionFirmware(sVersionFirmware);
                _Terminal.VersionFirmwareHW = EstadoGestionarVersionFirmware.VersionToString(pVersionFW);






                _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion,
          FIDMensajes.GetId("Recibida la versión del firmware "),
                                "Recibida la versión del firmware ");






                _Terminal.InterfazSetTerminal();

                CambiarEstado();
            }
            else
            {
                // Any code other than "06" is logged, and the state keeps waiting and resending.
                _Terminal.InterfazMensajeUDP(FServicioConfiguracionIP.TipoMensaje.Error,
                    FIDMensajes.GetId("Se recibe un mensaje inesperado en el estado inicial"), false, "Se recibe un mensaje inesperado en el estado inicial", bRecepcion);
                _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error,
                    FIDMensajes.GetId("Se recibe un mensaje inesperado en el estado inicial"), "Se recibe un mensaje inesperado en el estado inicial");
            }
        }
        public override void Desactivar()
        {
            base.Desactivar();
        }
    }
}
