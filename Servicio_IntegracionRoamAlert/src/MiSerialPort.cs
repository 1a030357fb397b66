/*
 * Wraps a Windows serial port opened directly through Win32 calls, using only the Parity and
 * StopBits enums from System.IO.Ports. The constructor just stores the settings. Open creates the
 * handle and applies the line settings and timeouts, and Close releases it. Reads never block:
 * BytesToRead asks the driver how many bytes are queued, and ReadExisting reads that many one at a
 * time through ReadByte. Read and write failures are logged to both sinks and then thrown, while
 * failures inside Open are only logged.
 */
namespace Servicio_IntegracionRoamAlert
{
    using static global::Servicio_IntegracionRoamAlert.FServicioRoamAlert;
    using PGNucleo;
    using System;
    using System.IO.Ports;

    public class MiSerialPort
    {
        /// <summary>
        /// Win32 handle, where -1 (INVALID_HANDLE_VALUE) marks a port that is closed or failed to
        /// open. Close compares against this value.
        /// </summary>
        private IntPtr _Handle;
        /// <summary>
        /// One-byte buffer that ReadFile fills, also used as the lock object so ReadByte calls run
        /// one at a time.
        /// </summary>
        private byte[] _ByteBuffer = new byte[1];
        private string _Puerto;
        private int _Velocidad;
        private Parity _Paridad;
        private int _BitsDatos;
        private StopBits _BitsStop;

        public MiSerialPort(string puerto, int velocidad, Parity paridad, int bitsdatos, StopBits bitsstop)
        {
            this._Puerto = puerto;
            this._Velocidad = velocidad;
            this._Paridad = paridad;
            this._BitsDatos = bitsdatos;
            this._BitsStop = bitsstop;
            this._Handle = new IntPtr(-1);
        }

        /// <summary>
        /// The finalizer runs Close, so an instance dropped while still open still releases its
        /// handle.
        /// </summary>
        ~MiSerialPort()
        {
            this.Dispose();
        }

        public void Close()
        {
            if (this._Handle != new IntPtr(-1))
            {
                Win32Com.CancelIo(this._Handle);
                Win32Com.CloseHandle(this._Handle);
            }
            // Reset here so that later Close or Dispose calls skip the native calls and only log.
            this._Handle = new IntPtr(-1);
            ActualizacionFW.MensajeVisorEventos("Puerto " + this._Puerto + ": Close", TipoMensajeLog.DEBUG);
        }

        public void Dispose()
        {
            this.Close();
        }

        public void Open()
        {
            try
            {
                // 0xC0000000 asks for read and write access, share mode 0 gives exclusive use, and
                // 3 is OPEN_EXISTING. The \\.\ prefix lets port names above COM9 resolve.
                this._Handle = Win32Com.CreateFile(@"\\.\" + this._Puerto, 0xC0000000, 0, IntPtr.Zero, 3, 0, IntPtr.Zero);
                if (this._Handle == new IntPtr(-1))
                {
                    throw new Exception("Error abriendo puerto");
                }
                Win32Com.DCB lpDCB = new Win32Com.DCB();
                lpDCB.BaudRate = this._Velocidad;
                lpDCB.ByteSize = (byte)this._BitsDatos;
                lpDCB.Parity = (byte)this._Paridad;
                // The DCB codes 0 to 4 mean none, odd, even, mark and space, and unknown values
                // fall back to no parity.
                switch (this._Paridad)
                {
                    case Parity.None:
                        lpDCB.Parity = 0;
                        break;

                    case Parity.Odd:
                        lpDCB.Parity = 1;
                        break;

                    case Parity.Even:
                        lpDCB.Parity = 2;
                        break;

                    case Parity.Mark:
                        lpDCB.Parity = 3;
                        break;

                    case Parity.Space:
                        lpDCB.Parity = 4;
                        break;

                    default:
                        lpDCB.Parity = 0;
                        break;
                }
                // This mapping is needed because .NET numbers differ from DCB codes. For example,
                // StopBits.One is 1 in .NET but 0 in the DCB, and StopBits.None or any other value
                // becomes one stop bit.
                switch (this._BitsStop)
                {
                    case StopBits.One:
                        lpDCB.StopBits = 0;
                        break;

                    case StopBits.OnePointFive:
                        lpDCB.StopBits = 1;
                        break;

                    case StopBits.Two:
                        lpDCB.StopBits = 2;
                        break;

                    default:
                        lpDCB.StopBits = 0;
                        break;
                }
                Win32Com.SetCommState(this._Handle, ref lpDCB);
                Win32Com.COMMTIMEOUTS lpCommTimeouts = new Win32Com.COMMTIMEOUTS();
                // A ReadIntervalTimeout of -1 with both read totals at zero makes ReadFile return
                // at once with whatever is queued, possibly nothing. This is why ReadByte treats
                // zero bytes read as an error.
                lpCommTimeouts.ReadIntervalTimeout = -1;
                lpCommTimeouts.ReadTotalTimeoutConstant = 0;
                lpCommTimeouts.ReadTotalTimeoutMultiplier = 0;
                // The write limit is 1000 ms plus 100 ms per byte, so a 10-byte write may wait up
                // to 2000 ms before WriteFile stops.
                lpCommTimeouts.WriteTotalTimeoutConstant = 0x3e8;
                lpCommTimeouts.WriteTotalTimeoutMultiplier = 100;
                Win32Com.SetCommTimeouts(this._Handle, ref lpCommTimeouts);
                ActualizacionFW.MensajeVisorEventos("Puerto " + this._Puerto + ": Open", TipoMensajeLog.DEBUG);
            }
            catch (Exception exception)
            {
                // Errors here are only logged and not rethrown, so the handle can stay at -1 and
                // callers get no exception.
                ActualizacionFW.MensajeVisorEventos("Error abriendo puerto: " + exception.Message, TipoMensajeLog.ERROR);
            }
        }

        /// <summary>
        /// Returns null, not an empty array, when nothing is queued. The count is read once at
        /// entry, so bytes that arrive during the loop wait for the next call.
        /// </summary>
        public byte[] ReadExisting()
        {
            int bytesToRead = this.BytesToRead;
            byte[] buffer = null;
            if (bytesToRead > 0)
            {
                buffer = new byte[bytesToRead];
            }
            for (int i = 0; i < bytesToRead; i++)
            {
                byte dato = (byte) this.ReadByte();
                if (buffer != null)
                {
                    buffer[i] = dato;
                }
            }
            return buffer;
        }

        /// <summary>
        /// Reads a single byte without waiting, and throws if ReadFile fails or the input queue was
        /// empty.
        /// </summary>
        public int ReadByte()
        {
            lock (this._ByteBuffer)
            {
                uint lpNumberOfBytesRead = 0;
                if (!Win32Com.ReadFile(this._Handle, this._ByteBuffer, 1, out lpNumberOfBytesRead, IntPtr.Zero))
                {
                    ActualizacionFW.MensajeVisorEventos("Error leyendo del puerto serie " + this._Puerto, TipoMensajeLog.ERROR);
                    PGLog.LogInfo("Error leyendo del puerto serie " + this._Puerto);
                    throw new Exception("Error leyendo puerto serie");
                }
                if (lpNumberOfBytesRead == 0)
                {
                    ActualizacionFW.MensajeVisorEventos("Error leyendo del puerto serie " + this._Puerto + ". No hay datos", TipoMensajeLog.ERROR);
                    PGLog.LogInfo("Error leyendo del puerto serie " + this._Puerto);
                    throw new Exception("Intento de leer sin datos en el buffer");
                }
                return this._ByteBuffer[0];
            }
        }

        public void Write(byte[] buffer, int offset, int length)
        {
            uint uLength = (uint) length;
            uint lpNumberOfBytesWritten = 0;
            if (!Win32Com.WriteFile(this._Handle, buffer, uLength, out lpNumberOfBytesWritten, IntPtr.Zero))
            {
                Win32Com.EscapeCommFunction(this._Handle, 4);
                ActualizacionFW.MensajeVisorEventos("Error escribiendo en puerto serie " + this._Puerto, TipoMensajeLog.ERROR);
                PGLog.LogInfo("Error escribiendo en el puerto serie " + this._Puerto);
                throw new Exception("Error escribiendo en puerto serie");
            }
            // A write cut short by the timeout returns success with fewer bytes written, so this
            // count check catches it.
            if (lpNumberOfBytesWritten != length)
            {
                ActualizacionFW.MensajeVisorEventos("Error escritura incorrecta en puerto serie " + this._Puerto, TipoMensajeLog.ERROR);
                PGLog.LogInfo("Error escribiendo en el puerto serie " + this._Puerto);
                throw new Exception("Error escribiendo en puerto serie");
            }
        }

        public int BytesToRead
        {
            get
            {
                Win32Com.COMSTAT lpStat;
                uint lpErrors;
                // ClearCommError reads the port status and also clears any pending line-error
                // flags, so each poll of this property resets them. cbInQue is the number of bytes
                // in the driver's input queue.
                Win32Com.ClearCommError(this._Handle, out lpErrors, out lpStat);
                return (int)lpStat.cbInQue;
            }
        }
    }
}
