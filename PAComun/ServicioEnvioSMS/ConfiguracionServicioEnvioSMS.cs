using System.Collections.Generic;
using System.IO.Ports;
using PGNucleo;

namespace PAComun.ServicioEnvioSMS
{
    /// <summary>Configuration of the SMS service (022): the serial ports found at start, the GSM modems and how a modem is chosen.</summary>
    public class ConfiguracionServicioEnvioSMS : PGConfiguracion
    {
        /// <summary>Serial ports of the machine, written by the service at each start.</summary>
        public List<string> ListaPuertos { get; set; } = new List<string>();

        public List<ModemGSM> ModemsGSM { get; set; } = new List<ModemGSM>();

        public TipoModoEnvio ModoEnvio { get; set; }

        /// <summary>PRIMERO_LIBRE: the first free modem; POR_TURNOS: the next one after the last used (round robin).</summary>
        public enum TipoModoEnvio
        {
            PRIMERO_LIBRE,
            POR_TURNOS
        }

        /// <summary>A modem on a serial port: line settings and the SIM's PIN.</summary>
        public class ModemGSM
        {
            public string Puerto { get; set; }
            public int BPS { get; set; } = 9600;
            public Parity Paridad { get; set; } = Parity.None;
            public int Datos { get; set; } = 8;
            public StopBits Stop { get; set; } = StopBits.One;
            public Handshake Flujo { get; set; } = Handshake.None;
            public string PIN { get; set; }
        }
    }
}
