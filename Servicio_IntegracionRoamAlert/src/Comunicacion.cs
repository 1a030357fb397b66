/*
 * Builds, sends and reads the framed serial protocol that the device updaters share.
 * PrepararMensaje turns a payload into a frame that starts with 0x01, escapes 0x01 and 0x1b inside
 * the body, and ends with a complemented byte-sum checksum. LeerMensajeBus undoes that framing
 * byte by byte, until the first decoded byte says the frame is complete. DispositivoEnPuerto ties
 * them together: it opens a port made by CrearSerialPort and sends a test frame, then keeps the
 * port open only if a well-formed reply arrives within one second.
 */
namespace Servicio_IntegracionRoamAlert
{
    using PAComun;
    using System;
    using System.IO.Ports;
    using System.Linq;
    using System.Threading;
    using PGNucleo;
    using static ActualizacionFW;

    public class Comunicacion
    {       
        /* Inicializamos el puerto serie */
        public static MiSerialPort CrearSerialPort(string puerto)
        {
            // 57600 baud, no parity, 8 data bits and one stop bit; the port is returned unopened,
            // so callers must call Open.
            return new MiSerialPort(puerto, 57600, Parity.None, 8, StopBits.One);
        }

        /* Preparar el mensaje para enviar el mensaje */
        public static byte[] PrepararMensaje(byte[] mensaje)
        {
            // Two passes are used: the first sizes the output, counting two bytes for each 0x01 or
            // 0x1b, and the second fills it.
            int longOut = 0;
            byte checkSum = 0;
            byte[] bufOut;

            /* Calcular la longitud del mensaje de envío y el checksum */
            for (int i = 0; i < mensaje.Length; i++)
            {
                if (mensaje[i] == 0x01 || mensaje[i] == 0x1b) longOut += 2;
                else longOut += 1;
                checkSum += mensaje[i];
            }
            // The checksum is the 8-bit sum of the unescaped payload, wrapping modulo 256 and
            // complemented by XOR 0xFF, and it is escaped like any body byte. Example: payload 03
            // 01 sums to 0x04, so the checksum is 0xFB and the frame is 01 03 1B 31 FB.
            checkSum ^= 0xFF;
            if (checkSum == 0x01 || checkSum == 0x1b)
                longOut++;

            /* Preparar el array de mensaje */
            bufOut = new byte[1 + longOut + 1];
            // The array gets one extra byte for the leading 0x01 and one for the checksum, while
            // longOut already counts only the checksum's escape byte; longOut is then reused as
            // the write index.
            longOut = 0;
            bufOut[longOut++] = 0x01;
            for (int i = 0; i < mensaje.Length; i++)
            {
                // 0x01 becomes 1B 31 and 0x1b becomes 1B 1B, so a raw 0x01 on the wire only ever
                // marks a frame start.
                if (mensaje[i] == 0x01)
                {
                    bufOut[longOut++] = 0x1b;
                    bufOut[longOut++] = 0x31;
                }
                else if (mensaje[i] == 0x1b)
                {
                    bufOut[longOut++] = 0x1b;
                    bufOut[longOut++] = 0x1b;
                }
                else
                {
                    bufOut[longOut++] = mensaje[i];
                }
            }
            if (checkSum == 0x01)
            {
                bufOut[longOut++] = 0x1b;
                bufOut[longOut++] = 0x31;
            }
            else if (checkSum == 0x1b)
            {
                bufOut[longOut++] = 0x1b;
                bufOut[longOut++] = 0x1b;
            }
            else
            {
                bufOut[longOut++] = checkSum;
            }

            return bufOut;
        }

        /* Comproabr el checksum de un mensaje */
        public static bool ComprobarChecksum(byte[] buffer)
        {
            // Expects a decoded frame whose first byte is the index of the checksum byte; bytes 0
            // to buffer[0]-1 are summed and complemented. Example: 03 10 20 CC passes, since
            // 0x03+0x10+0x20 = 0x33 and 0x33 ^ 0xFF = 0xCC.
            byte checkSum = 0;
            for (int i = 0; i < buffer[0]; i++)
            {
                checkSum += buffer[i];
            }
            checkSum ^= 0xff;
            return checkSum == buffer[buffer[0]];
        }

        /* Comprobar que el dispositivo está en el puerto dado */
        public static MiSerialPort DispositivoEnPuerto(uint nSerie, string puerto, out int version)
        {
            version = 0;
            /* Mensaje de test (ping) NX0360 */
            ActualizacionFW.MensajeVisorEventos($"Buscando dispositivo {nSerie.ToString("X6")} en puerto {puerto}", FServicioRoamAlert.TipoMensajeLog.INFO);
            // Open is outside the try, so a failure to open the port reaches the caller as an
            // exception.
            MiSerialPort serialPort = CrearSerialPort(puerto);
            serialPort.Open();
            byte[] testMessage = Mensajes.MensajeTestNode(nSerie, 0); 

            try
            {
                // Discards bytes already waiting, so the read below sees only the reply to this
                // test.
                serialPort.ReadExisting();
                byte[] mensajeRF = Comunicacion.PrepararMensaje(testMessage);
                serialPort.Write(mensajeRF, 0, mensajeRF.Length);
            }
            catch (Exception ex)
            {
                PGMessageBox.Error("Error detectando puerto: " + ex.Message);
                serialPort.Close();
                return null;
            }

            // Waits up to 1000 ms; a valid reply decodes to exactly five bytes and has 0x04 in the
            // low six bits of byte 1.
            if (LeerMensajeBus(serialPort, 1000, out _, out byte[] buffer))
            {
                if (buffer.Length == 5 && (buffer[1] & 0x3f) == 0x04)
                {
                    // Byte 3's high nibble moves to bits 8-11 and its low nibble stays in bits
                    // 0-3, so 0x23 gives 0x203.
                    version = ((buffer[3] & 0xf0) << 4) | (buffer[3] & 0xf);
                    // The port is returned open; the caller owns it and must close it.
                    return serialPort;
                }
                else
                {
                    ActualizacionFW.MensajeVisorEventos("Recibiendo mensaje incorrecto en puerto " + puerto, FServicioRoamAlert.TipoMensajeLog.ERROR);
                }
            }
            serialPort.Close();
            return null;
        }
        
        /* Leer el mensaje entero desde el bus REE */
        public static bool LeerMensajeBus(MiSerialPort puerto, int timeout, out byte[] bufferOriginal, out byte[] bufferProcesado)
        {
            // bufferTmp keeps the raw wire bytes, escapes included, for bufferOriginal, while
            // bufferIn keeps the decoded frame. The timeout is measured once from entry, not per
            // byte.
            byte[] bufferTmp = new byte[1024];
            byte[] bufferIn = new byte[512];
            int nFinal = 0;
            int n = 0;
            bool escapePendiente = false;
            DateTime t0 = DateTime.UtcNow;
            int i;

            while ((DateTime.UtcNow - t0).TotalMilliseconds < timeout)
            {
                try
                {
                    if (puerto.BytesToRead != 0)
                    {
                        i = puerto.ReadByte();
                        bufferTmp[n++] = (byte)i;

                        // Any 0x01 starts a new frame and drops the decoded bytes gathered so far;
                        // the raw copy keeps them.
                        if (i == 0x01)
                        {
                            nFinal = 0;
                            escapePendiente = false;
                            continue;
                        }

                        // After 0x1b, a 0x31 decodes to 0x01 and any other byte is kept as it is.
                        if (escapePendiente)
                        {
                            if (i == 0x31)
                            {
                                i = 0x01;
                            }
                            if (i == 0x1b)
                            {
                                i = 0x1b;
                            }
                            escapePendiente = false;
                        }
                        else if (i == 0x1b)
                        {
                            escapePendiente = true;
                            continue;
                        }

                        if (nFinal < bufferIn.Length) bufferIn[nFinal] = (byte)i;
                        // The first decoded byte gives the index of the last one, so a frame ends
                        // when nFinal reaches it, and the minimum of 3 means at least four bytes.
                        // Example: 04 a b c d returns five bytes. The checksum is not verified
                        // here.
                        if (nFinal >= 3 && nFinal == bufferIn[0])
                        {
                            bufferOriginal = bufferTmp.Take(n).ToArray();
                            bufferProcesado = bufferIn.Take(++nFinal).ToArray();
                            return true;
                        }
                        nFinal++;
                    }
                    else
                    {
                        // Yields the time slice instead of blocking, so the loop keeps polling
                        // until data arrives or the timeout passes.
                        Thread.Sleep(0);
                    }
                }
                catch (Exception)
                {
                    // On an exception, as on a timeout, false is returned with whatever was
                    // gathered, so callers should read the buffers only after true.
                    bufferOriginal = bufferTmp.Take(n).ToArray();
                    bufferProcesado = bufferIn.Take(++nFinal).ToArray();
                    return false;
                }
            }
            bufferOriginal = bufferTmp.Take(n).ToArray();
            bufferProcesado = bufferIn.Take(++nFinal).ToArray();
            return false;
        }
    }
}
