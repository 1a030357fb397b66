// Stand-in for Suprema's BioStar 1 SDK (the BSSDKLib.BSSDK wrapper over the native SDK) that part 004 calls: only
// those members. No reader is rebuilt and nothing goes on the network: the readers are the BSSDK.Lector objects in
// BSSDK.Lectores (a test registers them), reached by address and port. Each keeps its schedules, groups, users, log,
// clock, relay output settings and network settings; the calls fill and read the callers' buffers with Marshal.
// A reader answers the LAN search only while EnLAN is set; writing its network settings moves it to its new address.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;

namespace BSSDKLib
{
    public class BSSDK
    {
        public enum SDKError
        {
            BS_SDK_SUCCESS = 0,
            BS_ERR_NOT_INITIALIZED = -1,
            BS_ERR_CANNOT_CONNECT = -2,
            BS_ERR_INVALID_HANDLE = -3,
            BS_ERR_WRONG_DEVICE = -4,
            BS_ERR_NOT_FOUND = -5,
            BS_ERR_FULL = -6,
        }

        public enum EventTypes : byte
        {
            E_EVENT_VERIFY_SUCCESS = 1,
            E_EVENT_ID_SUCCESS = 2,
            E_EVENT_CARD_SUCCESS = 3,
            E_EVENT_FINGERAUTH_SUCCESS = 4,
            E_EVENT_FINGERAUTH_FAILED = 5,
            E_EVENT_RTE_RELEASED = 6,
            E_EVENT_ACCESS_WARNING_ANTI_PASSBACK = 7,
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BSTimeCodeElemEx
        {
            public ushort startTime;
            public ushort endTime;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BSTimeCodeEx
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
            public BSTimeCodeElemEx[] codeElement;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct BSTimeScheduleEx
        {
            public int scheduleID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string name;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
            public BSTimeCodeEx[] timeCode;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public int[] holiday;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct BSAccessGroupEx
        {
            public int groupID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string name;
            public int numOfReader;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public uint[] readerID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public int[] scheduleID;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public int[] reserved;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BEUserHdr
        {
            public uint userID;
            public uint startTime;
            public uint expiryTime;
            public uint cardID;
            public byte cardCustomID;
            public byte cardVersion;
            public byte cardFlag;
            public byte disabled;
            public byte dualMode;
            public byte opMode;
            public byte adminLevel;
            public byte securityLevel;
            public uint accessGroupMask;
            public ushort numOfFinger;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public ushort[] fingerChecksum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] isDuress;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
            public byte[] password;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BSLogRecord
        {
            public byte eventType;
            public int eventTime;
            public uint userID;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BSOutputEvent
        {
            public uint nevent;
            public uint outputDeviceID;
            public byte outputRelayID;
            public byte relayOn;
            public ushort delay;
            public ushort high;
            public ushort low;
            public ushort count;
            public ushort priority;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BSEMOutputEvent
        {
            public uint inputType;
            public uint outputDeviceID;
            public byte outputRelayID;
            public byte relayOn;
            public ushort delay;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BSOutputConfig
        {
            public int numOfEvent;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 184)]
            public BSOutputEvent[] outputEvent;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public BSEMOutputEvent[] emergencyEvent;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 31)]
            public int[] reserved;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct BEConfigData
        {
            [MarshalAs(UnmanagedType.U1)] public bool useDHCP;
            public uint ipAddr;
            public uint gateway;
            public uint subnetMask;
            public int port;
            [MarshalAs(UnmanagedType.U1)] public bool useServer;
            public uint serverIpAddr;
            [MarshalAs(UnmanagedType.U1)] public bool synchTime;
        }

        /// <summary>A reader as the SDK reaches it, with what it keeps.</summary>
        public class Lector
        {
            public uint ID;
            public int Tipo = 3;
            public string DireccionIP;
            public int Puerto = 1470;
            public string MascaraRed = "255.255.255.0";
            public string Gateway = "0.0.0.0";
            public bool DHCP = true, ModoServidor = true, SincronizarHora = true;
            /// <summary>Answers the LAN search.</summary>
            public bool EnLAN;
            /// <summary>Seconds since 1970 that the clock was last set to (0: never).</summary>
            public int Hora;
            public readonly List<BSTimeScheduleEx> Horarios = new List<BSTimeScheduleEx>();
            public readonly List<BSAccessGroupEx> Grupos = new List<BSAccessGroupEx>();
            public readonly List<BEUserHdr> Usuarios = new List<BEUserHdr>();
            public readonly List<BSLogRecord> Registro = new List<BSLogRecord>();
            public BSOutputConfig Salida = new BSOutputConfig
            {
                outputEvent = new BSOutputEvent[184],
                emergencyEvent = new BSEMOutputEvent[16],
                reserved = new int[31]
            };
        }

        public static readonly List<Lector> Lectores = new List<Lector>();

        const int Capacidad = 128;
        static bool _Iniciado;
        static int _SiguienteHandle = 1;
        static readonly Dictionary<int, Lector> _Conexiones = new Dictionary<int, Lector>();
        static readonly Dictionary<int, uint> _IdConexion = new Dictionary<int, uint>();
        static readonly HashSet<int> _SocketsUDP = new HashSet<int>();

        static int Error(SDKError e) => (int)e;

        /// <summary>The reader behind an open handle whose device ID names it, or an error.</summary>
        static int Conexion(int handle, out Lector lector)
        {
            lock (Lectores)
            {
                if (!_Conexiones.TryGetValue(handle, out lector))
                    return Error(SDKError.BS_ERR_INVALID_HANDLE);
                if (!_IdConexion.TryGetValue(handle, out uint id) || id != lector.ID)
                    return Error(SDKError.BS_ERR_WRONG_DEVICE);
                return 0;
            }
        }

        static void Escribir<T>(IEnumerable<T> elementos, IntPtr buffer)
        {
            int tam = Marshal.SizeOf(typeof(T)), i = 0;
            foreach (T e in elementos)
                Marshal.StructureToPtr(e, IntPtr.Add(buffer, tam * i++), false);
        }

        static T Leer<T>(IntPtr buffer) => (T)Marshal.PtrToStructure(buffer, typeof(T));

        static uint Direccion(string ip) => (uint)IPAddress.Parse(ip).Address;

        public static int BS_InitSDK()
        {
            _Iniciado = true;
            return 0;
        }

        public static int BS_OpenSocket(string ipAddr, int port, ref int handle)
        {
            if (!_Iniciado)
                return Error(SDKError.BS_ERR_NOT_INITIALIZED);
            lock (Lectores)
            {
                Lector lector = Lectores.FirstOrDefault(l => l.DireccionIP == ipAddr && l.Puerto == port);
                if (lector == null)
                    return Error(SDKError.BS_ERR_CANNOT_CONNECT);
                handle = _SiguienteHandle++;
                _Conexiones[handle] = lector;
            }
            return 0;
        }

        public static int BS_CloseSocket(int handle)
        {
            lock (Lectores)
            {
                _IdConexion.Remove(handle);
                return _Conexiones.Remove(handle) ? 0 : Error(SDKError.BS_ERR_INVALID_HANDLE);
            }
        }

        public static int BS_SetDeviceID(int handle, uint deviceID, int deviceType)
        {
            lock (Lectores)
            {
                if (!_Conexiones.TryGetValue(handle, out Lector lector))
                    return Error(SDKError.BS_ERR_INVALID_HANDLE);
                if (lector.ID != deviceID || lector.Tipo != deviceType)
                    return Error(SDKError.BS_ERR_WRONG_DEVICE);
                _IdConexion[handle] = deviceID;
            }
            return 0;
        }

        public static int BS_SetTime(int handle, int timeVal)
        {
            int r = Conexion(handle, out Lector lector);
            if (r == 0)
                lector.Hora = timeVal;
            return r;
        }

        public static int BS_GetAllTimeScheduleEx(int handle, ref int numOfSchedule, IntPtr schedules)
        {
            int r = Conexion(handle, out Lector lector);
            if (r != 0)
                return r;
            numOfSchedule = Math.Min(numOfSchedule, lector.Horarios.Count);
            Escribir(lector.Horarios.Take(numOfSchedule), schedules);
            return 0;
        }

        public static int BS_AddTimeScheduleEx(int handle, IntPtr schedule)
        {
            int r = Conexion(handle, out Lector lector);
            if (r != 0)
                return r;
            BSTimeScheduleEx horario = Leer<BSTimeScheduleEx>(schedule);
            lector.Horarios.RemoveAll(h => h.scheduleID == horario.scheduleID);
            if (lector.Horarios.Count >= Capacidad)
                return Error(SDKError.BS_ERR_FULL);
            lector.Horarios.Add(horario);
            return 0;
        }

        public static int BS_DeleteTimeScheduleEx(int handle, int scheduleID)
        {
            int r = Conexion(handle, out Lector lector);
            if (r != 0)
                return r;
            return lector.Horarios.RemoveAll(h => h.scheduleID == scheduleID) > 0 ? 0 : Error(SDKError.BS_ERR_NOT_FOUND);
        }

        public static int BS_GetAllAccessGroupEx(int handle, ref int numOfGroup, IntPtr groups)
        {
            int r = Conexion(handle, out Lector lector);
            if (r != 0)
                return r;
            numOfGroup = Math.Min(numOfGroup, lector.Grupos.Count);
            Escribir(lector.Grupos.Take(numOfGroup), groups);
            return 0;
        }

        public static int BS_AddAccessGroupEx(int handle, IntPtr group)
        {
            int r = Conexion(handle, out Lector lector);
            if (r != 0)
                return r;
            BSAccessGroupEx grupo = Leer<BSAccessGroupEx>(group);
            lector.Grupos.RemoveAll(g => g.groupID == grupo.groupID);
            if (lector.Grupos.Count >= Capacidad)
                return Error(SDKError.BS_ERR_FULL);
            lector.Grupos.Add(grupo);
            return 0;
        }

        public static int BS_DeleteAccessGroupEx(int handle, uint groupID)
        {
            int r = Conexion(handle, out Lector lector);
            if (r != 0)
                return r;
            return lector.Grupos.RemoveAll(g => g.groupID == groupID) > 0 ? 0 : Error(SDKError.BS_ERR_NOT_FOUND);
        }

        public static int BS_GetUserDBInfo(int handle, ref int numOfUser, ref int numOfTemplate)
        {
            int r = Conexion(handle, out Lector lector);
            if (r != 0)
                return r;
            numOfUser = lector.Usuarios.Count;
            numOfTemplate = lector.Usuarios.Sum(u => u.numOfFinger);
            return 0;
        }

        public static int BS_GetAllUserInfoBEPlus(int handle, IntPtr userHdr, ref int numOfUser)
        {
            int r = Conexion(handle, out Lector lector);
            if (r != 0)
                return r;
            numOfUser = lector.Usuarios.Count;
            Escribir(lector.Usuarios, userHdr);
            return 0;
        }

        /// <summary>
        /// templateData is ignored in this stub and only the header is stored, while the real
        /// BS_EnrollUserBEPlus also sends the fingerprint templates to the reader. numOfTemplate in
        /// BS_GetUserDBInfo is therefore only the sum of the numOfFinger counts written into the
        /// headers.
        /// </summary>
        public static int BS_EnrollUserBEPlus(int handle, IntPtr userHdr, byte[] templateData)
        {
            int r = Conexion(handle, out Lector lector);
            if (r != 0)
                return r;
            BEUserHdr usuario = Leer<BEUserHdr>(userHdr);
            lector.Usuarios.RemoveAll(u => u.userID == usuario.userID);
            lector.Usuarios.Add(usuario);
            return 0;
        }

        public static int BS_DeleteUser(int handle, uint userID)
        {
            int r = Conexion(handle, out Lector lector);
            if (r != 0)
                return r;
            return lector.Usuarios.RemoveAll(u => u.userID == userID) > 0 ? 0 : Error(SDKError.BS_ERR_NOT_FOUND);
        }

        /// <summary>Deletes the oldest numOfLog records; 0 deletes the whole log.</summary>
        public static int BS_DeleteLog(int handle, int numOfLog, ref int numOfDeletedLog)
        {
            int r = Conexion(handle, out Lector lector);
            if (r != 0)
                return r;
            numOfDeletedLog = numOfLog == 0 ? lector.Registro.Count : Math.Min(numOfLog, lector.Registro.Count);
            lector.Registro.RemoveRange(0, numOfDeletedLog);
            return 0;
        }

        /// <summary>The log records from startTime to endTime (0: no end), in order.</summary>
        public static int BS_ReadLog(int handle, int startTime, int endTime, ref int numOfLog, IntPtr logRecord)
        {
            int r = Conexion(handle, out Lector lector);
            if (r != 0)
                return r;
            List<BSLogRecord> registros = lector.Registro.Where(l => l.eventTime >= startTime && (endTime == 0 || l.eventTime <= endTime)).ToList();
            numOfLog = registros.Count;
            Escribir(registros, logRecord);
            return 0;
        }

        public static int BS_ReadOutputConfig(int handle, IntPtr config)
        {
            int r = Conexion(handle, out Lector lector);
            if (r == 0)
                Marshal.StructureToPtr(lector.Salida, config, false);
            return r;
        }

        public static int BS_WriteOutputConfig(int handle, IntPtr config)
        {
            int r = Conexion(handle, out Lector lector);
            if (r == 0)
                lector.Salida = Leer<BSOutputConfig>(config);
            return r;
        }

        public static int BS_OpenInternalUDP(ref int handle)
        {
            if (!_Iniciado)
                return Error(SDKError.BS_ERR_NOT_INITIALIZED);
            lock (Lectores)
            {
                handle = _SiguienteHandle++;
                _SocketsUDP.Add(handle);
            }
            return 0;
        }

        public static int BS_CloseInternalUDP(int handle)
        {
            lock (Lectores)
                return _SocketsUDP.Remove(handle) ? 0 : Error(SDKError.BS_ERR_INVALID_HANDLE);
        }

        /// <summary>
        /// Nothing is broadcast here, and the answer comes at once: every registered reader with
        /// EnLAN set is listed, up to the length of deviceIDs. The real SDK searches the LAN over
        /// UDP and lists the devices that reply.
        /// </summary>
        public static int BS_SearchDeviceInLAN(int handle, ref int numOfDevice, uint[] deviceIDs, int[] deviceTypes, uint[] deviceAddrs)
        {
            lock (Lectores)
            {
                if (!_SocketsUDP.Contains(handle))
                    return Error(SDKError.BS_ERR_INVALID_HANDLE);
                Lector[] encontrados = Lectores.Where(l => l.EnLAN).Take(deviceIDs.Length).ToArray();
                numOfDevice = encontrados.Length;
                for (int i = 0; i < encontrados.Length; i++)
                {
                    deviceIDs[i] = encontrados[i].ID;
                    deviceTypes[i] = encontrados[i].Tipo;
                    deviceAddrs[i] = Direccion(encontrados[i].DireccionIP);
                }
            }
            return 0;
        }

        static int LectorUDP(int handle, uint ipAddr, uint id, out Lector lector)
        {
            lector = null;
            if (!_SocketsUDP.Contains(handle))
                return Error(SDKError.BS_ERR_INVALID_HANDLE);
            lector = Lectores.FirstOrDefault(l => l.EnLAN && l.ID == id && Direccion(l.DireccionIP) == ipAddr);
            return lector == null ? Error(SDKError.BS_ERR_NOT_FOUND) : 0;
        }

        /// <summary>
        /// timeout is ignored in this stub and in BS_WriteConfigUDP, because no UDP request is
        /// sent. The real SDK waits up to that long for the reader to reply.
        /// </summary>
        public static int BS_ReadConfigUDP(int handle, uint ipAddr, uint id, int timeout, ref int size, IntPtr data)
        {
            lock (Lectores)
            {
                int r = LectorUDP(handle, ipAddr, id, out Lector lector);
                if (r != 0)
                    return r;
                BEConfigData config = new BEConfigData
                {
                    useDHCP = lector.DHCP,
                    ipAddr = ipAddr,
                    gateway = Direccion(lector.Gateway),
                    subnetMask = Direccion(lector.MascaraRed),
                    port = lector.Puerto,
                    useServer = lector.ModoServidor,
                    synchTime = lector.SincronizarHora
                };
                size = Marshal.SizeOf(typeof(BEConfigData));
                Marshal.StructureToPtr(config, data, false);
            }
            return 0;
        }

        public static int BS_WriteConfigUDP(int handle, uint ipAddr, uint id, int timeout, int size, IntPtr data)
        {
            lock (Lectores)
            {
                int r = LectorUDP(handle, ipAddr, id, out Lector lector);
                if (r != 0)
                    return r;
                BEConfigData config = Leer<BEConfigData>(data);
                lector.DHCP = config.useDHCP;
                lector.ModoServidor = config.useServer;
                lector.SincronizarHora = config.synchTime;
                lector.DireccionIP = new IPAddress(config.ipAddr).ToString();
                lector.Gateway = new IPAddress(config.gateway).ToString();
                lector.MascaraRed = new IPAddress(config.subnetMask).ToString();
                lector.Puerto = config.port;
            }
            return 0;
        }
    }
}
