/*
 * Checks the terminal's firmware version over UDP against the one stored in the database and, when
 * they differ, sends the new firmware and confirms the version after the terminal restarts.
 * Activar requests the version, and UDPMensajeRecibido parses the "06" reply. A mismatch starts
 * the firmware transfer, which MetodoPeriodicoExt retries while IniciarEnvioFirmware returns
 * false. EnviadoFirmware receives the transfer result; after a fixed wait the version is requested
 * again and the state ends through CambiarEstado. Versions are compared as 16-bit values built
 * from two hexadecimal bytes.
 */
using System;
using System.Text;
using NewServicioConfiguracionIPLib;

namespace NewServicioConfiguracionIPLib.EstadosTerminalIP
{
    internal class EstadoGestionarVersionFirmware : IEstadoTerminalIP
    {
        #region Subestados

        /// <summary>
        /// Sub-steps in order: ask version, start transfer, transfer running, wait for restart, ask
        /// version again.
        /// </summary>
        enum SubEstado { PendienteComprobarVersion, PendienteEnviarVersion, EnviandoVersion, ActualizandoVersion,VerificarVersion };

        /// <summary>
        /// Cambia el sub estado
        /// </summary>
        /// Debe asegurarse que cuando ha finalizado la secuencia se llama a ChangeState
        /// Si ha habido un error se llama a ChangeErrorState
        /// <param name="newSubEstado"></param>
        void CambiarSubEstado(SubEstado newSubEstado)
        {
            _SubEstado = newSubEstado;

            if (newSubEstado == SubEstado.PendienteComprobarVersion)
            {
                this._Terminal.UDPSolicitarVersion();

            }
            else if (newSubEstado == SubEstado.PendienteEnviarVersion)
            {
                // If the transfer cannot start yet, the sub-state stays PendienteEnviarVersion
                // with MaxNumSegundosEstado set to 0, and each MetodoPeriodicoExt tick retries
                // IniciarEnvioFirmware. On success this recurses into EnviandoVersion.
                if (this._Terminal.IniciarEnvioFirmware())
                    CambiarSubEstado(SubEstado.EnviandoVersion);
                else
                {
                    MaxNumSegundosEstado = 0;
                    this._Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 406812461u, "Pendiente enviar el FW");
                }
            }
            else if (newSubEstado == SubEstado.EnviandoVersion)
            {
                this._Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 2822731565u, "Se inicia el envio del FW");
                // The transfer gets 600 seconds. Its end arrives through EnviadoFirmware, not
                // through a UDP reply.
                MaxNumSegundosEstado = 600;
                this._Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 2822731565u, String.Format("Como máximo puede tardar {0} segundos. Si no el terminal pasa al estado error", MaxNumSegundosEstado));
            }
            else if (newSubEstado == SubEstado.ActualizandoVersion)
            {
                // MetodoPeriodicoExt compares this start time with _NumSegundosActualizacion (120
                // s) before asking for the version again, inside the 300 seconds set here.
                _FechaActualizarVersion = DateTime.UtcNow;
                MaxNumSegundosEstado = 300;
            }
            else if (newSubEstado == SubEstado.VerificarVersion)
            {
                this._Terminal.UDPSolicitarVersion();
            }
        }
        #endregion
        #region Constructores.

        public EstadoGestionarVersionFirmware(TerminalIP terminal)
            : base(terminal)
        {
        }

        #endregion
        #region Conversion de la versión del FW para comparar

        /// <summary>
        /// Convierte versiones normalizadas en formato XX.XX a la representación interna
        /// </summary>
        /// <param name="versionFW"></param>
        /// <returns></returns>
        public static UInt16 NormalizarVersionFirmware(string versionFW)
        {
            // Splits at the last dot and parses each side as a hexadecimal byte, high byte first.
            // Example: "1A.05" gives 0x1A and 0x05, so 0x1A05 = 6661. With no dot, LastIndexOf
            // returns -1 and Substring(0, -1) throws; a part above FF makes Convert.ToByte throw
            // OverflowException.
            int n = versionFW.LastIndexOf('.');
            string sVerPri = versionFW.Substring(0, n);
            string sVerAux = versionFW.Substring(n + 1);

            byte v1 = Convert.ToByte(sVerPri, 16);
            byte v2 = Convert.ToByte(sVerAux, 16);

            return (UInt16)((v1 << 8) + v2);
        }
        public static string GetVersionFirmwareNormalizada(UInt16 uVersion)
        {
            // Unlike VersionToString, this prints each byte as two decimal digits, so 0x1A05
            // becomes "26.05" rather than "1A.05".
            int versionPrincipal = ((uVersion & 0xFF00) >> 8);
            int versionAuxiliar = (uVersion & 0x00FF);
            return String.Format("{0:D2}.{1:D2}", versionPrincipal, versionAuxiliar);
        }

        public static string VersionToString(UInt16 version)
        {
            // Inverse of NormalizarVersionFirmware for display: 0x1A05 gives "1A.05", so "1A.5"
            // comes back as "1A.05".
            byte verpri = (byte)((version & 0xFF00) >> 8);
            byte veraux = (byte)((version & 0x00FF));
            return string.Format("{0:X2}.{1:X2}", verpri, veraux);
        }
        #endregion
        /// <summary>
        /// El resultado de la operación de envio del firmware
        /// </summary>
        /// <param name="resultado"></param>
        public void EnviadoFirmware(string resultado)
        {
            // A null or empty result means the transfer succeeded. Any other text is taken as the
            // error description and shown before the error path.
            if (string.IsNullOrEmpty(resultado))
            {
                _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 34742698u, "Esperando el reinicio del terminal");
                CambiarSubEstado(SubEstado.ActualizandoVersion);
            }
            else
            {
                _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 303178155u, "Error enviando el firmware");

                _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 303178155u, resultado);
                CambiarEstadoError("Error enviando el firmware");
            }
        }
        /// <summary>
        /// Seconds to wait after a successful transfer before the version is asked again.
        /// </summary>
        private int _NumSegundosActualizacion = 120;

        protected override void MetodoPeriodicoExt()
        {
            // EnviandoVersion has no case, so nothing is resent during the transfer and progress
            // depends on EnviadoFirmware.
            switch (_SubEstado)
            {
                case SubEstado.PendienteComprobarVersion:
                    _Terminal.UDPReenviarSolicitudVersion();
                    break;
                case SubEstado.PendienteEnviarVersion:
                    if (this._Terminal.IniciarEnvioFirmware())
                    {
                        this._Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 285772192u, "Se inicia el envio del FW");
                        CambiarSubEstado(SubEstado.EnviandoVersion);
                    }
                    break;
                case SubEstado.ActualizandoVersion:
                    // Example: transfer result at t=0. Ticks before t=120 s do nothing; the first
                    // tick at or after 120 s switches to VerificarVersion and sends the version
                    // request, which later ticks resend.
                    if ((DateTime.UtcNow - _FechaActualizarVersion).TotalSeconds >= _NumSegundosActualizacion)
                        CambiarSubEstado(SubEstado.VerificarVersion);
                    break;
                case SubEstado.VerificarVersion:
                    this._Terminal.UDPReenviarSolicitudVersion();
                    break;
                    
            }
        }
        public override void UDPMensajeRecibido(byte[] bRecepcion)
        {
            // Packets shorter than 14 bytes (2-byte header plus 12-byte body) are rejected before
            // any parsing.
            if (bRecepcion == null || bRecepcion.Length < 14)
            {
                this._Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 476410475u, "Se recibe un mensaje inesperado gestionando el firmware");
                return;
            }
            String sCabecera = UTF8Encoding.ASCII.GetString(bRecepcion, 0, 2);
            String sCuerpo = UTF8Encoding.ASCII.GetString(bRecepcion, 2, 12);
            this._Terminal.InterfazMensajeUDP(FServicioConfiguracionIP.TipoMensaje.Informacion, 2093764842u, false, "Procesando desde gestionando firmware", bRecepcion);
            // A "06" reply needs 27 bytes, with the model at 16-21 and the version at 22-26 as
            // ASCII. It is parsed in any sub-state, but only PendienteComprobarVersion and
            // VerificarVersion act on it.
            if (sCabecera == "06" && bRecepcion.Length >= 27)
            {
                string sModelo = UTF8Encoding.ASCII.GetString(bRecepcion, 16, 6).Trim();
                string sVersionHW = UTF8Encoding.ASCII.GetString(bRecepcion, 22, 5).Trim();
                string sVersionDB = _Terminal.GetVersionFirmwareBD();
                _Terminal.Modelo = sModelo;
                // With no stored firmware for the model, the state ends through CambiarEstado, not
                // through the error path.
                if (string.IsNullOrEmpty(sVersionDB))
                {
                    _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2864753032u, string.Format("En la base de datos no hay cargado un firmware para {0}", _Terminal.Modelo));
                    CambiarEstado();
                }
                else
                {
                    // Both strings go through the same conversion, so "1A.5" and "1A.05" compare
                    // equal. They are then reformatted with VersionToString for the messages.
                    UInt16 uiVersion = NormalizarVersionFirmware(sVersionHW);
                    UInt16 uiBDVersion = NormalizarVersionFirmware(sVersionDB);
                    sVersionDB = VersionToString(uiBDVersion);
                    sVersionHW = VersionToString(uiVersion);

                    _Terminal.VersionFirmwareHW = VersionToString(uiVersion);
                    _Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Informacion, 915875496u, String.Format("Versión del FW en el terminal {0} / En la base de datos {1}", sVersionHW, sVersionDB));

                    if (_SubEstado == SubEstado.PendienteComprobarVersion)
                    {
                        if (uiVersion == uiBDVersion)
                        {
                            this._Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 3717860488u, "No hay que actualizar la versión del FW");
                            this.CambiarEstado();
                        }
                        else
                        {
                            this._Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 319391513u, String.Format("Pendiente actualizar la versión del FW a la {0}", sVersionDB));
                            CambiarSubEstado(SubEstado.PendienteEnviarVersion);
                        }
                    }
                    else if (_SubEstado == SubEstado.VerificarVersion)
                    {
                        // After the restart the state ends with CambiarEstado whether or not the
                        // versions now match; a mismatch is only reported.
                        if (uiVersion != uiBDVersion)
                        {
                            this._Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 2552510264u, String.Format("El terminal Se ha reiniciado. RARO: La versión del FW en el HW es {0} y en la BD es {1}", sVersionHW, sVersionDB));

                            this._Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 2552510264u, "El terminal Se ha reiniciado. Fin de la actualización del FW");
                        }
                        else
                        {
                            this._Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Atencion, 2363962u, "El terminal Se ha reiniciado. Ha finalizado corrcetamente la actualización del FW");
                        }
                        CambiarEstado();
                    }
                    else
                    {
                        // A valid version reply received in PendienteEnviarVersion,
                        // EnviandoVersion or ActualizandoVersion is logged as unexpected and
                        // changes nothing.
                        this._Terminal.InterfazMensajeUDP(FServicioConfiguracionIP.TipoMensaje.Error, 483254891u, false, "Se recibe un mensaje inesperado gestionando el firmware", bRecepcion);
                        this._Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 483254891u, "Se recibe un mensaje inesperado gestionando el firmware");
                    }
                }
            }
            else
            {
                this._Terminal.InterfazMensajeUDP(FServicioConfiguracionIP.TipoMensaje.Error, 476410475u, false, "Se recibe un mensaje inesperado gestionando el firmware", bRecepcion);
                this._Terminal.InterfazMensajeTexto(FServicioConfiguracionIP.TipoMensaje.Error, 476410475u, "Se recibe un mensaje inesperado gestionando el firmware");

            }
        }
        private DateTime _FechaActualizarVersion;
        #region Implementacion del interface
        public override void Activar()
        {
            base.Activar();
            // Starts the sequence by sending the first version request.
            CambiarSubEstado(SubEstado.PendienteComprobarVersion);
        }
        public override void Desactivar()
        {
            base.Desactivar();
        }
        public override string DescripcionAccion
        {
            get { return "actualización del firmware";}
        }
        #endregion
        #region Variables
        /// <summary>
        /// Current step, assigned only in CambiarSubEstado and read by MetodoPeriodicoExt and
        /// UDPMensajeRecibido.
        /// </summary>
        SubEstado _SubEstado;
        #endregion
    }
}
