// Stand-in for the Win32 serial API (kernel32 CreateFile/ReadFile/WriteFile/SetCommState/...) that part 035's
// MiSerialPort calls as Win32Com: each handle is a System.IO.Ports.SerialPort of Mono. Compiled into part 035.
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace Servicio_IntegracionRoamAlert
{
    internal static class Win32Com
    {
        public struct DCB
        {
            public int BaudRate;
            public byte ByteSize, Parity, StopBits;
        }

        public struct COMMTIMEOUTS
        {
            public int ReadIntervalTimeout, ReadTotalTimeoutMultiplier, ReadTotalTimeoutConstant, WriteTotalTimeoutMultiplier, WriteTotalTimeoutConstant;
        }

        public struct COMSTAT
        {
            public uint cbInQue, cbOutQue;
        }

        private static readonly Dictionary<IntPtr, SerialPort> _Puertos = new Dictionary<IntPtr, SerialPort>();
        private static int _Siguiente = 1;

        private static SerialPort Puerto(IntPtr h)
        {
            lock (_Puertos)
                return _Puertos.TryGetValue(h, out SerialPort p) ? p : null;
        }

        /// <summary>
        /// Only the port name is used, with any \\.\ prefix dropped; the access, sharing, creation
        /// and attribute arguments are ignored, unlike Win32 CreateFile.
        /// </summary>
        public static IntPtr CreateFile(string nombre, uint acceso, uint compartir, IntPtr seguridad, uint creacion, uint atributos, IntPtr plantilla)
        {
            try
            {
                SerialPort p = new SerialPort(nombre.StartsWith(@"\\.\") ? nombre.Substring(4) : nombre);
                p.Open();
                lock (_Puertos)
                {
                    IntPtr h = new IntPtr(_Siguiente++);
                    _Puertos[h] = p;
                    return h;
                }
            }
            catch (Exception)
            {
                return new IntPtr(-1);
            }
        }

        public static bool SetCommState(IntPtr h, ref DCB dcb)
        {
            SerialPort p = Puerto(h);
            if (p == null)
                return false;
            p.BaudRate = dcb.BaudRate;
            p.DataBits = dcb.ByteSize;
            p.Parity = (Parity)dcb.Parity;
            p.StopBits = dcb.StopBits == 0 ? StopBits.One : dcb.StopBits == 1 ? StopBits.OnePointFive : StopBits.Two;
            return true;
        }

        /// <summary>Writes time out after WriteTotalTimeoutConstant ms; reads never wait (the only use).</summary>
        public static bool SetCommTimeouts(IntPtr h, ref COMMTIMEOUTS t)
        {
            SerialPort p = Puerto(h);
            if (p == null)
                return false;
            p.WriteTimeout = t.WriteTotalTimeoutConstant > 0 ? t.WriteTotalTimeoutConstant : SerialPort.InfiniteTimeout;
            return true;
        }

        public static bool ReadFile(IntPtr h, byte[] buffer, uint cuantos, out uint leidos, IntPtr solapado)
        {
            leidos = 0;
            SerialPort p = Puerto(h);
            if (p == null || !p.IsOpen)
                return false;
            int n = Math.Min((int)cuantos, p.BytesToRead);
            if (n > 0)
                leidos = (uint)p.Read(buffer, 0, n);
            return true;
        }

        public static bool WriteFile(IntPtr h, byte[] buffer, uint cuantos, out uint escritos, IntPtr solapado)
        {
            escritos = 0;
            SerialPort p = Puerto(h);
            if (p == null || !p.IsOpen)
                return false;
            try
            {
                p.Write(buffer, 0, (int)cuantos);
                escritos = cuantos;
                return true;
            }
            catch (TimeoutException)
            {
                return false;
            }
        }

        /// <summary>Functions 3/4 set/clear RTS, 5/6 set/clear DTR.</summary>
        public static bool EscapeCommFunction(IntPtr h, uint funcion)
        {
            SerialPort p = Puerto(h);
            if (p == null)
                return false;
            // Any other function code is ignored yet still returns true, whereas Win32
            // EscapeCommFunction carries out codes such as setting or clearing a break.
            if (funcion == 3 || funcion == 4)
                p.RtsEnable = funcion == 3;
            else if (funcion == 5 || funcion == 6)
                p.DtrEnable = funcion == 5;
            return true;
        }

        public static bool ClearCommError(IntPtr h, out uint errores, out COMSTAT estado)
        {
            // Errors always come back as 0 and cbOutQue stays 0, whereas Win32 ClearCommError
            // reports and clears line errors and gives the output queue size.
            errores = 0;
            estado = new COMSTAT();
            SerialPort p = Puerto(h);
            if (p == null || !p.IsOpen)
                return false;
            estado.cbInQue = (uint)p.BytesToRead;
            return true;
        }

        /// <summary>
        /// Cancels nothing and only reports whether the handle is known, unlike Win32 CancelIo.
        /// </summary>
        public static bool CancelIo(IntPtr h) => Puerto(h) != null;

        public static bool CloseHandle(IntPtr h)
        {
            SerialPort p;
            lock (_Puertos)
            {
                if (!_Puertos.TryGetValue(h, out p))
                    return false;
                _Puertos.Remove(h);
            }
            p.Close();
            return true;
        }
    }
}
