/*
 * Wraps a SerialPort so callers can read and write raw byte blocks without managing the port's
 * lifetime. Iniciar builds the port from the public properties. Leer and Escribir go through
 * EstaAbierto, which reopens the port when it is missing or closed. Each transfer and each failure
 * is reported as text through the optional notifier, and failure messages are kept in
 * _MensajeError.
 */
using System;
using System.Linq;
using System.IO.Ports;

namespace Servicio_IntegracionASCOM.Clases
{
    internal class CPuertoSerie
    {
        /// <summary>
        /// Null before the first Iniciar, after Finalizar, and after a failed open, which is what
        /// lets EstaAbierto retry.
        /// </summary>
        SerialPort _PuertoSerie;
        string _MensajeError;
        public NotificadorInterfaz NotificadorInterfaz { get; set; }

        public string NombrePuerto { get; set; }
        public int Velocidad { get; set; }
        public Parity Paridad { get; set; }
        public int BitDatos { get; set; }
        public StopBits BitsStop { get; set; }
        /// <summary>
        /// Read timeout in milliseconds, applied to the port only when Iniciar creates it.
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// The defaults are COM1 at 4800 baud, 8 data bits, no parity, one stop bit, and a 100 ms
        /// read timeout. Property changes take effect only on the next Iniciar.
        /// </summary>
        public CPuertoSerie()
        {
            NombrePuerto = "COM1";
            Velocidad = 4800;
            Paridad = Parity.None;
            BitDatos = 8;
            BitsStop = StopBits.One;
            Timeout = 100;


            _MensajeError = "";
        }

        private void NotificarInterfazEvento(string evento)
        {
            // The notifier is optional, so events are dropped when none is set.
            if (NotificadorInterfaz == null) return;
            NotificadorInterfaz.SetEvento(evento);
        }
        public bool Iniciar()
        {
            // Calling Iniciar again closes and discards the existing port first, which also
            // applies any changed settings.
            if (_PuertoSerie != null)
            {
                Finalizar();
            }

            string mens = String.Format("Abriendo el puerto: {0}", NombrePuerto);
            NotificarInterfazEvento(mens);
            _PuertoSerie = new SerialPort(NombrePuerto, Velocidad, Paridad, BitDatos, BitsStop);
            _PuertoSerie.ReadTimeout = Timeout;
            try
            {
                _PuertoSerie.Open();
                return true;
            }
            catch (Exception ex)
            {

                NotificarInterfazEvento("* ERROR ABRIENDO EL PUERTO * ERROR ABRIENDO EL PUERTO *");
                NotificarInterfazEvento("* ERROR ABRIENDO EL PUERTO * ERROR ABRIENDO EL PUERTO *");
                NotificarInterfazEvento(ex.Message);
                NotificarInterfazEvento("* ERROR ABRIENDO EL PUERTO * ERROR ABRIENDO EL PUERTO *");
                NotificarInterfazEvento("* ERROR ABRIENDO EL PUERTO * ERROR ABRIENDO EL PUERTO *");
                _MensajeError = "Iniciar: " + ex.Message;
                // Dropping the failed instance makes the next Leer or Escribir try to open the
                // port again.
                _PuertoSerie = null;
                return false;
            }
        }

        public void Finalizar()
        {
            if (_PuertoSerie != null)
            {
                NotificarInterfazEvento("El puerto serie se cierra de forma controlada");
                _PuertoSerie.Close();

                _PuertoSerie = null;
            }
        }
        bool EstaAbierto()
        {
            bool hay_errores = false;

            if (_PuertoSerie == null) hay_errores = true;
            else if (!_PuertoSerie.IsOpen) hay_errores = true;


            // A closed or missing port is reopened here, so Leer and Escribir open the port on
            // their own.
            if (hay_errores)
            {
                if (!Iniciar()) return false;
            }
            return true;
        }

        public bool Leer(out byte[] recepcion)
        {

            recepcion = null;

            if (!EstaAbierto()) return false;
            

            int Num_Bytes;
            // With nothing pending, the method returns true and leaves recepcion null, so callers
            // must treat null as no data rather than as a failure.
            if ((Num_Bytes = _PuertoSerie.BytesToRead) != 0)
            {
                try
                {
                    recepcion = new byte[Num_Bytes];
                    int leidos = _PuertoSerie.Read(recepcion, 0, Num_Bytes);
                    // Read may return fewer bytes than BytesToRead reported. For example, if 5 are
                    // pending but 3 are read, the array shrinks to 3.
                    Array.Resize(ref recepcion, leidos);

                    String hex = "";

                    foreach (byte b in recepcion)
                    {
                        // Each byte becomes two uppercase hex digits, so the bytes 0x0A and 0xFF
                        // are logged as 0AFF.
                        hex += b.ToString("X2");
                    }
                    NotificarInterfazEvento("Recibido:" + hex);
                }
                catch (Exception ex)
                {

                    _MensajeError = "Leer: " + ex.Message;
                    NotificarInterfazEvento("* ERROR RECIBIENDO * ERROR RECIBIENDO * ERROR RECIBIENDO ");
                    NotificarInterfazEvento("* ERROR RECIBIENDO * ERROR RECIBIENDO * ERROR RECIBIENDO ");
                    NotificarInterfazEvento(ex.Message);
                    NotificarInterfazEvento("* ERROR RECIBIENDO * ERROR RECIBIENDO * ERROR RECIBIENDO ");
                    NotificarInterfazEvento("* ERROR RECIBIENDO * ERROR RECIBIENDO * ERROR RECIBIENDO ");
                    return false;
                }
            }
            return true;
        }
        public bool Escribir(byte[] emision)
        {
            // Returns false without writing if the port cannot be opened. A failed Write is also
            // reported as false rather than thrown.
            if (!EstaAbierto()) return false;
            try
            {
                _PuertoSerie.Write(emision, 0, emision.Count());
                String hex = "";

                foreach (byte b in emision)
                {
                    hex += b.ToString("X2");
                }

                NotificarInterfazEvento("Emitido:" + hex);
                return true;
            }
            catch (Exception ex)
            {
                _MensajeError = "Escribir: " + ex.Message;
                NotificarInterfazEvento("* ERROR EMITIENDO * ERROR EMITIENDO * ERROR EMITIENDO ");
                NotificarInterfazEvento("* ERROR EMITIENDO * ERROR EMITIENDO * ERROR EMITIENDO ");
                NotificarInterfazEvento(ex.Message);
                NotificarInterfazEvento("* ERROR EMITIENDO * ERROR EMITIENDO * ERROR EMITIENDO ");
                NotificarInterfazEvento("* ERROR EMITIENDO * ERROR EMITIENDO * ERROR EMITIENDO ");

                return false;
            }

        }

    }
}
