// Stand-in for Suprema's BioStar 2 SDK (Suprema.SupremaAPI, Util, BS2Environment and the BS2* structures) that the
// XPass2 readers of part 030 call: only those members. No reader is rebuilt and nothing goes on the network: the
// readers are the SupremaAPI.Lector objects in SupremaAPI.Lectores (a test registers them), reached by address and
// port or by id. Each keeps its users (id, card, PIN digest, auth mode), its event log, clock, IP settings and
// trigger-action table; the calls fill and read the callers' buffers with Marshal. Success is 1, as in the SDK.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Suprema
{
    public enum BS2ErrorCode { BS_SDK_SUCCESS = 1, BS_SDK_ERROR_NULL_POINTER = -1, BS_SDK_ERROR_CANNOT_CONNECT_SOCKET = -201, BS_SDK_ERROR_NOT_CONNECTED = -203, BS_SDK_ERROR_CANNOT_FIND_DEVICE = -302, BS_SDK_ERROR_CANNOT_FIND_USER = -711 }
    public enum BS2DeviceTypeEnum { UNKNOWN = 0, XPASS2 = 0x1F, XPASS2_KEYPAD = 0x20 }
    public enum BS2ConnectionModeEnum { SERVER_TO_DEVICE = 0, DEVICE_TO_SERVER = 1 }
    public enum BS2EventCodeEnum : ushort { VERIFY_SUCCESS = 0x1000 }
    public enum BS2EventFilter : uint { ALL_EVENTS = 0 }
    public enum BS2LogFilter : uint { ALL_LOGS = 0 }
    public enum BS2UserFlag : byte { NONE = 0 }
    public enum BS2UserFlagFormat : byte { STANDARD = 0 }
    public enum BS2UserFlagVersion : byte { NONE = 0 }
    public enum BS2CardAuthMode : byte { NONE = 0, CARD_ONLY = 2, CARD_AND_PIN = 4 }
    public enum BS2CSNCardType : byte { MIFARE = 2 }
    public enum BS2CardTypeOption : byte { SUPPORT_TYPE_CSN_CARD = 0 }
    public enum BS2ActionType : byte { NONE = 0, SIGNAL = 6 }

    public static class BS2Environment
    {
        public const int BS2_USER_ID_SIZE = 32, BS2_USER_NAME_LEN = 192, BS2_PIN_HASH_SIZE = 32, BS2_PIN_DIGEST_SIZE = 32, BS2_CARD_DATA_SIZE = 32;
        public const int BS2_TRIGGER_ACTION_NUM = 8, BS2_UNION_SIZE = 32;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2SimpleDeviceInfo
    {
        public uint id; public ushort type; public byte connectionMode; public uint ipv4Address; public ushort port;
        public uint maxNumOfUser; public byte userNameSupported, userPhotoSupported, pinSupported, cardSupported, fingerSupported,
            faceSupported, wlanSupported, tnaSupported, triggerActionSupported, wiegandSupported;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2IpConfig
    {
        public byte connectionMode; public byte useDHCP;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] ipAddress;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] gateway;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] subnetMask;
        public ushort port;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2Event
    {
        public uint id; public uint dateTime; public uint deviceID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = BS2Environment.BS2_USER_ID_SIZE)] public byte[] userID;
        public ushort code;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2User
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = BS2Environment.BS2_USER_ID_SIZE)] public byte[] userID;
        public byte formatVersion, flag, version, numCards, numFingers, numFaces; public uint authGroupID, faceChecksum;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2UserSetting { public uint startTime, endTime; public byte cardAuthMode; }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2UserBlob
    {
        public BS2User user; public BS2UserSetting setting;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = BS2Environment.BS2_USER_NAME_LEN)] public byte[] name;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = BS2Environment.BS2_PIN_HASH_SIZE)] public byte[] pin;
        public IntPtr cardObjs, fingerObjs, faceObjs;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2CSNCard
    {
        public byte type, size;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = BS2Environment.BS2_CARD_DATA_SIZE)] public byte[] data;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2Card
    {
        public byte isSmartCard;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 34)] public byte[] cardUnion;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2EventTrigger { public ushort code, subCode; }
    [StructLayout(LayoutKind.Sequential)]
    public struct BS2Signal { public uint signalID; public ushort count, onDuration, offDuration, delay; }
    [StructLayout(LayoutKind.Sequential)]
    public struct BS2OutputPortAction { public byte portIndex; public BS2Signal signal; }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2Trigger
    {
        public uint deviceID; public byte type, ignoreSignalInput;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = BS2Environment.BS2_UNION_SIZE)] public byte[] triggerUnion;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2Action
    {
        public uint deviceID; public byte type, stopFlag; public ushort delay;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = BS2Environment.BS2_UNION_SIZE)] public byte[] actionUnion;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2TriggerAction { public BS2Trigger trigger; public BS2Action action; }

    [StructLayout(LayoutKind.Sequential)]
    public struct BS2TriggerActionConfig
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = BS2Environment.BS2_TRIGGER_ACTION_NUM)] public BS2TriggerAction[] items;
        public byte numItems;
    }

    public static class Util
    {
        public static T AllocateStructure<T>() where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            IntPtr p = Marshal.AllocHGlobal(size);
            try { Marshal.Copy(new byte[size], 0, p, size); return (T)Marshal.PtrToStructure(p, typeof(T)); }
            finally { Marshal.FreeHGlobal(p); }
        }

        public static T[] AllocateStructureArray<T>(int n) where T : struct
        {
            return Enumerable.Range(0, n).Select(i => AllocateStructure<T>()).ToArray();
        }

        public static byte[] ConvertTo<T>(ref T structure) where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            byte[] bytes = new byte[size];
            IntPtr p = Marshal.AllocHGlobal(size);
            try { Marshal.StructureToPtr(structure, p, false); Marshal.Copy(p, bytes, 0, size); return bytes; }
            finally { Marshal.FreeHGlobal(p); }
        }

        public static T ConvertFrom<T>(byte[] bytes, int offset = 0) where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            IntPtr p = Marshal.AllocHGlobal(size);
            try { Marshal.Copy(bytes, offset, p, size); return (T)Marshal.PtrToStructure(p, typeof(T)); }
            finally { Marshal.FreeHGlobal(p); }
        }
    }

    public static class SupremaAPI
    {
        public delegate void OnDeviceFound(uint deviceId);
        public delegate void OnDeviceAccepted(uint deviceId);
        public delegate void OnDeviceConnected(uint deviceId);
        public delegate void OnDeviceDisconnected(uint deviceId);
        public delegate void OnLogReceived(uint deviceId, IntPtr log);
        public delegate uint PreferMethod(uint deviceId);
        public delegate IntPtr GetRootCaFilePath(uint deviceId);
        public delegate IntPtr GetServerCaFilePath(uint deviceId);
        public delegate IntPtr GetServerPrivateKeyFilePath(uint deviceId);
        public delegate IntPtr GetPassword(uint deviceId);
        public delegate void OnErrorOccured(uint deviceId, int errCode);
        public delegate void OnSendRootCA(int result);
        public delegate void CBDebugExPrint(uint level, uint module, IntPtr msg);
        public delegate void OnReadyToScan(uint deviceId, uint sequence);
        public delegate int IsAcceptableUserID(string uid);

        public static readonly Dictionary<BS2DeviceTypeEnum, string> productNameDictionary = new Dictionary<BS2DeviceTypeEnum, string>
        { { BS2DeviceTypeEnum.UNKNOWN, "Unknown Device" }, { BS2DeviceTypeEnum.XPASS2, "XPass 2" }, { BS2DeviceTypeEnum.XPASS2_KEYPAD, "XPass 2 Keypad" } };

        /// <summary>A reader's user as the SDK keeps it.</summary>
        public class UsuarioLector { public string Id; public byte AuthMode; public List<byte[]> Tarjetas = new List<byte[]>(); public byte[] Pin; }

        /// <summary>A reader a test registers: reached by Direccion:Puerto (or by Id once seen), keeps what the calls write.</summary>
        public class Lector
        {
            public uint Id; public string Direccion = "127.0.0.1"; public ushort Puerto = 51211; public BS2DeviceTypeEnum Tipo = BS2DeviceTypeEnum.XPASS2;
            public bool EnLAN = true; public bool Conectado; public uint Hora; public bool DHCP; public string Mascara = "255.255.255.0", Gateway = "";
            public readonly Dictionary<string, UsuarioLector> Usuarios = new Dictionary<string, UsuarioLector>();
            public readonly List<BS2Event> Log = new List<BS2Event>();
            public BS2TriggerActionConfig Disparadores = Util.AllocateStructure<BS2TriggerActionConfig>();
            public byte[] TarjetaEnLector;
            /// <summary>Adds an event to the log, as a card pass on the reader would.</summary>
            public void Registrar(ushort codigo, string idUsuario, DateTime fecha)
            {
                lock (this)
                {
                    var e = Util.AllocateStructure<BS2Event>();
                    e.id = Log.Count == 0 ? 1 : Log.Max(x => x.id) + 1; e.deviceID = Id; e.code = codigo;
                    e.dateTime = (uint)(fecha - new DateTime(1970, 1, 1)).TotalSeconds;
                    var b = Encoding.UTF8.GetBytes(idUsuario ?? ""); Array.Copy(b, e.userID, b.Length);
                    Log.Add(e);
                }
            }
        }

        public static readonly List<Lector> Lectores = new List<Lector>();
        static readonly HashSet<IntPtr> _Contextos = new HashSet<IntPtr>();

        static Lector Buscar(IntPtr ctx, uint id, bool conectado = true)
        {
            if (!_Contextos.Contains(ctx)) return null;
            lock (Lectores) return Lectores.FirstOrDefault(l => l.Id == id && (l.Conectado || !conectado));
        }
        static int R(BS2ErrorCode c) => (int)c;
        static string Texto(byte[] b) => Encoding.UTF8.GetString(b ?? new byte[0]).Split('\0')[0];

        public static IntPtr BS2_AllocateContext() { var p = Marshal.AllocHGlobal(8); lock (_Contextos) _Contextos.Add(p); return p; }
        public static int BS2_Initialize(IntPtr ctx) => R(_Contextos.Contains(ctx) ? BS2ErrorCode.BS_SDK_SUCCESS : BS2ErrorCode.BS_SDK_ERROR_NULL_POINTER);
        public static void BS2_ReleaseContext(IntPtr ctx) { lock (_Contextos) if (_Contextos.Remove(ctx)) Marshal.FreeHGlobal(ctx); }
        public static int BS2_SetSSLHandler(IntPtr ctx, PreferMethod a, GetRootCaFilePath b, GetServerCaFilePath c, GetServerPrivateKeyFilePath d, GetPassword e, OnErrorOccured f) => BS2_Initialize(ctx);
        /// <summary>
        /// The four callbacks are never kept or called in this stub, so connecting or finding a
        /// reader never fires them. The real SDK calls them when devices are found, accepted,
        /// connected or disconnected.
        /// </summary>
        public static int BS2_SetDeviceEventListener(IntPtr ctx, OnDeviceFound a, OnDeviceAccepted b, OnDeviceConnected c, OnDeviceDisconnected d) => BS2_Initialize(ctx);
        /// <summary>
        /// No search runs in this stub; the call only checks the context. BS2_GetDevices lists
        /// every reader with EnLAN set whether or not this was called, while the real SDK lists the
        /// devices a search found.
        /// </summary>
        public static int BS2_SearchDevices(IntPtr ctx) => BS2_Initialize(ctx);
        public static int BS2_SetDeviceSearchingTimeout(IntPtr ctx, uint segundos) => BS2_Initialize(ctx);
        public static int BS2_ReleaseObject(IntPtr obj) { if (obj != IntPtr.Zero) Marshal.FreeHGlobal(obj); return R(BS2ErrorCode.BS_SDK_SUCCESS); }

        public static int BS2_GetDevices(IntPtr ctx, out IntPtr ids, out uint n)
        {
            uint[] lista; lock (Lectores) lista = Lectores.Where(l => l.EnLAN).Select(l => l.Id).ToArray();
            n = (uint)lista.Length; ids = Marshal.AllocHGlobal(Math.Max(4, lista.Length * 4));
            for (int i = 0; i < lista.Length; i++) Marshal.WriteInt32(ids, i * 4, (int)lista[i]);
            return BS2_Initialize(ctx);
        }

        public static int BS2_GetDeviceInfo(IntPtr ctx, uint id, out BS2SimpleDeviceInfo info)
        {
            info = default(BS2SimpleDeviceInfo);
            var l = Buscar(ctx, id, false);
            if (l == null) return R(BS2ErrorCode.BS_SDK_ERROR_CANNOT_FIND_DEVICE);
            // These are fixed values in this stub, and every other capability flag is 0. The real
            // call returns what the device itself reports.
            info.id = l.Id; info.type = (ushort)l.Tipo; info.port = l.Puerto; info.maxNumOfUser = 500; info.cardSupported = 1; info.pinSupported = 1; info.triggerActionSupported = 1;
            info.ipv4Address = BitConverter.ToUInt32(System.Net.IPAddress.Parse(l.Direccion).GetAddressBytes(), 0);
            return R(BS2ErrorCode.BS_SDK_SUCCESS);
        }

        public static int BS2_ConnectDevice(IntPtr ctx, uint id)
        {
            var l = Buscar(ctx, id, false);
            if (l == null || !l.EnLAN) return R(BS2ErrorCode.BS_SDK_ERROR_CANNOT_CONNECT_SOCKET);
            l.Conectado = true; return R(BS2ErrorCode.BS_SDK_SUCCESS);
        }

        public static int BS2_ConnectDeviceViaIP(IntPtr ctx, IntPtr ip, ushort puerto, out uint id)
        {
            id = 0; string dir = Marshal.PtrToStringAnsi(ip);
            Lector l; lock (Lectores) l = Lectores.FirstOrDefault(x => x.Direccion == dir && x.Puerto == puerto);
            if (!_Contextos.Contains(ctx) || l == null) return R(BS2ErrorCode.BS_SDK_ERROR_CANNOT_CONNECT_SOCKET);
            l.Conectado = true; id = l.Id; return R(BS2ErrorCode.BS_SDK_SUCCESS);
        }

        public static int BS2_DisconnectDevice(IntPtr ctx, uint id)
        {
            var l = Buscar(ctx, id); if (l == null) return R(BS2ErrorCode.BS_SDK_ERROR_NOT_CONNECTED);
            l.Conectado = false; return R(BS2ErrorCode.BS_SDK_SUCCESS);
        }

        /// <summary>
        /// The reader is only marked disconnected here and nothing restarts. Its users, log and
        /// settings stay as they were.
        /// </summary>
        public static int BS2_RebootDevice(IntPtr ctx, uint id) => BS2_DisconnectDevice(ctx, id);

        static void CopiarTexto(string s, byte[] destino) { Array.Clear(destino, 0, destino.Length); var b = Encoding.UTF8.GetBytes(s ?? ""); Array.Copy(b, destino, Math.Min(b.Length, destino.Length)); }

        public static int BS2_GetIPConfigViaUDP(IntPtr ctx, uint id, out BS2IpConfig cfg)
        {
            cfg = Util.AllocateStructure<BS2IpConfig>();
            var l = Buscar(ctx, id, false); if (l == null || !l.EnLAN) return R(BS2ErrorCode.BS_SDK_ERROR_CANNOT_FIND_DEVICE);
            cfg.useDHCP = (byte)(l.DHCP ? 1 : 0); cfg.port = l.Puerto;
            CopiarTexto(l.Direccion, cfg.ipAddress); CopiarTexto(l.Mascara, cfg.subnetMask); CopiarTexto(l.Gateway, cfg.gateway);
            return R(BS2ErrorCode.BS_SDK_SUCCESS);
        }

        static int PonerIP(Lector l, ref BS2IpConfig cfg)
        {
            if (l == null) return R(BS2ErrorCode.BS_SDK_ERROR_CANNOT_FIND_DEVICE);
            l.DHCP = cfg.useDHCP != 0; l.Puerto = cfg.port;
            if (!l.DHCP) { l.Direccion = Texto(cfg.ipAddress); l.Mascara = Texto(cfg.subnetMask); l.Gateway = Texto(cfg.gateway); }
            return R(BS2ErrorCode.BS_SDK_SUCCESS);
        }
        public static int BS2_SetIPConfig(IntPtr ctx, uint id, ref BS2IpConfig cfg) => PonerIP(Buscar(ctx, id), ref cfg);
        public static int BS2_SetIPConfigViaUDP(IntPtr ctx, uint id, ref BS2IpConfig cfg) { var l = Buscar(ctx, id, false); return PonerIP(l != null && l.EnLAN ? l : null, ref cfg); }

        /// <summary>
        /// cb is never called in this stub, so Registrar adds events only to the log that
        /// BS2_GetFilteredLogSinceEventId reads. The real SDK calls it with each event the device
        /// sends while monitoring.
        /// </summary>
        public static int BS2_StartMonitoringLog(IntPtr ctx, uint id, OnLogReceived cb) => Buscar(ctx, id) == null ? R(BS2ErrorCode.BS_SDK_ERROR_NOT_CONNECTED) : R(BS2ErrorCode.BS_SDK_SUCCESS);
        public static int BS2_StopMonitoringLog(IntPtr ctx, uint id) => BS2_StartMonitoringLog(ctx, id, null);

        public static int BS2_SetDeviceTime(IntPtr ctx, uint id, uint hora)
        {
            var l = Buscar(ctx, id); if (l == null) return R(BS2ErrorCode.BS_SDK_ERROR_NOT_CONNECTED);
            l.Hora = hora; return R(BS2ErrorCode.BS_SDK_SUCCESS);
        }

        public static int BS2_ClearLog(IntPtr ctx, uint id)
        {
            var l = Buscar(ctx, id); if (l == null) return R(BS2ErrorCode.BS_SDK_ERROR_NOT_CONNECTED);
            lock (l) l.Log.Clear(); return R(BS2ErrorCode.BS_SDK_SUCCESS);
        }

        public static int BS2_GetTriggerActionConfig(IntPtr ctx, uint id, out BS2TriggerActionConfig cfg)
        {
            cfg = Util.AllocateStructure<BS2TriggerActionConfig>();
            var l = Buscar(ctx, id); if (l == null) return R(BS2ErrorCode.BS_SDK_ERROR_NOT_CONNECTED);
            cfg = Util.ConvertFrom<BS2TriggerActionConfig>(Util.ConvertTo(ref l.Disparadores)); return R(BS2ErrorCode.BS_SDK_SUCCESS);
        }

        public static int BS2_SetTriggerActionConfig(IntPtr ctx, uint id, ref BS2TriggerActionConfig cfg)
        {
            var l = Buscar(ctx, id); if (l == null) return R(BS2ErrorCode.BS_SDK_ERROR_NOT_CONNECTED);
            l.Disparadores = Util.ConvertFrom<BS2TriggerActionConfig>(Util.ConvertTo(ref cfg)); return R(BS2ErrorCode.BS_SDK_SUCCESS);
        }

        /// <summary>The PIN digest: SHA-256 of the PIN text.</summary>
        public static int BS2_MakePinCode(IntPtr ctx, IntPtr pin, IntPtr digest)
        {
            if (!_Contextos.Contains(ctx) || pin == IntPtr.Zero) return R(BS2ErrorCode.BS_SDK_ERROR_NULL_POINTER);
            using (var sha = System.Security.Cryptography.SHA256.Create())
                Marshal.Copy(sha.ComputeHash(Encoding.ASCII.GetBytes(Marshal.PtrToStringAnsi(pin))), 0, digest, BS2Environment.BS2_PIN_DIGEST_SIZE);
            return R(BS2ErrorCode.BS_SDK_SUCCESS);
        }

        public static int BS2_EnrollUser(IntPtr ctx, uint id, BS2UserBlob[] blobs, uint n, byte sobrescribir)
        {
            var l = Buscar(ctx, id); if (l == null) return R(BS2ErrorCode.BS_SDK_ERROR_NOT_CONNECTED);
            int tam = Marshal.SizeOf(typeof(BS2CSNCard));
            lock (l)
                for (int i = 0; i < n; i++)
                {
                    var b = blobs[i]; var u = new UsuarioLector { Id = Texto(b.user.userID), AuthMode = b.setting.cardAuthMode };
                    if (b.pin != null && b.pin.Any(x => x != 0)) u.Pin = (byte[])b.pin.Clone();
                    for (int c = 0; c < b.user.numCards && b.cardObjs != IntPtr.Zero; c++)
                    {
                        var tarjeta = (BS2CSNCard)Marshal.PtrToStructure(b.cardObjs + c * tam, typeof(BS2CSNCard));
                        u.Tarjetas.Add(tarjeta.data);
                    }
                    if (sobrescribir == 0 && l.Usuarios.ContainsKey(u.Id)) continue;
                    l.Usuarios[u.Id] = u;
                }
            return R(BS2ErrorCode.BS_SDK_SUCCESS);
        }

        static string[] Ids(IntPtr uids, uint n) => Enumerable.Range(0, (int)n).Select(i =>
        { var b = new byte[BS2Environment.BS2_USER_ID_SIZE]; Marshal.Copy(uids + i * b.Length, b, 0, b.Length); return Texto(b); }).ToArray();

        public static int BS2_RemoveUser(IntPtr ctx, uint id, IntPtr uids, uint n)
        {
            var l = Buscar(ctx, id); if (l == null) return R(BS2ErrorCode.BS_SDK_ERROR_NOT_CONNECTED);
            lock (l) foreach (var u in Ids(uids, n)) if (!l.Usuarios.Remove(u)) return R(BS2ErrorCode.BS_SDK_ERROR_CANNOT_FIND_USER);
            return R(BS2ErrorCode.BS_SDK_SUCCESS);
        }

        public static int BS2_RemoveAllUser(IntPtr ctx, uint id)
        {
            var l = Buscar(ctx, id); if (l == null) return R(BS2ErrorCode.BS_SDK_ERROR_NOT_CONNECTED);
            lock (l) l.Usuarios.Clear(); return R(BS2ErrorCode.BS_SDK_SUCCESS);
        }

        /// <summary>The ids, BS2_USER_ID_SIZE bytes each, in memory the caller frees with BS2_ReleaseObject.</summary>
        public static int BS2_GetUserList(IntPtr ctx, uint id, out IntPtr uids, out uint n, IsAcceptableUserID filtro)
        {
            uids = IntPtr.Zero; n = 0;
            var l = Buscar(ctx, id); if (l == null) return R(BS2ErrorCode.BS_SDK_ERROR_NOT_CONNECTED);
            string[] ids; lock (l) ids = l.Usuarios.Keys.Where(k => filtro == null || filtro(k) != 0).ToArray();
            int tam = BS2Environment.BS2_USER_ID_SIZE; uids = Marshal.AllocHGlobal(Math.Max(tam, ids.Length * tam)); n = (uint)ids.Length;
            for (int i = 0; i < ids.Length; i++) { var b = new byte[tam]; CopiarTexto(ids[i], b); Marshal.Copy(b, 0, uids + i * tam, tam); }
            return R(BS2ErrorCode.BS_SDK_SUCCESS);
        }

        /// <summary>Fills the blobs; each user's cards in a block the caller frees.</summary>
        public static int BS2_GetUserInfos(IntPtr ctx, uint id, IntPtr uids, uint n, [Out] BS2UserBlob[] blobs)
        {
            var l = Buscar(ctx, id); if (l == null) return R(BS2ErrorCode.BS_SDK_ERROR_NOT_CONNECTED);
            var ids = Ids(uids, n); int tam = Marshal.SizeOf(typeof(BS2CSNCard));
            lock (l)
                for (int i = 0; i < ids.Length; i++)
                {
                    if (!l.Usuarios.TryGetValue(ids[i], out var u)) return R(BS2ErrorCode.BS_SDK_ERROR_CANNOT_FIND_USER);
                    var b = Util.AllocateStructure<BS2UserBlob>();
                    CopiarTexto(u.Id, b.user.userID); b.user.numCards = (byte)u.Tarjetas.Count; b.setting.cardAuthMode = u.AuthMode;
                    if (u.Pin != null) Array.Copy(u.Pin, b.pin, b.pin.Length);
                    if (u.Tarjetas.Count > 0) b.cardObjs = Marshal.AllocHGlobal(tam * u.Tarjetas.Count);
                    for (int c = 0; c < u.Tarjetas.Count; c++)
                    {
                        var t = Util.AllocateStructure<BS2CSNCard>(); t.type = (byte)BS2CSNCardType.MIFARE; t.size = BS2Environment.BS2_CARD_DATA_SIZE; t.data = u.Tarjetas[c];
                        Marshal.StructureToPtr(t, b.cardObjs + c * tam, false);
                    }
                    blobs[i] = b;
                }
            return R(BS2ErrorCode.BS_SDK_SUCCESS);
        }

        /// <summary>Reads the card a test left on the reader (TarjetaEnLector, the CSN data).</summary>
        public static int BS2_ScanCard(IntPtr ctx, uint id, out BS2Card card, OnReadyToScan cb)
        {
            card = Util.AllocateStructure<BS2Card>();
            var l = Buscar(ctx, id); if (l == null) return R(BS2ErrorCode.BS_SDK_ERROR_NOT_CONNECTED);
            // The callback is called at once here. With no TarjetaEnLector set, the call fails at
            // once instead of waiting for a card as the real SDK does.
            cb?.Invoke(id, 0);
            if (l.TarjetaEnLector == null) return R(BS2ErrorCode.BS_SDK_ERROR_NULL_POINTER);
            var t = Util.AllocateStructure<BS2CSNCard>(); t.type = (byte)BS2CSNCardType.MIFARE; t.size = BS2Environment.BS2_CARD_DATA_SIZE; t.data = l.TarjetaEnLector;
            var bytes = Util.ConvertTo(ref t); Array.Copy(bytes, card.cardUnion, Math.Min(bytes.Length, card.cardUnion.Length));
            return R(BS2ErrorCode.BS_SDK_SUCCESS);
        }

        /// <summary>Events after lastEventId, at most amount, in memory the caller frees with BS2_ReleaseObject.</summary>
        public static int BS2_GetFilteredLogSinceEventId(IntPtr ctx, uint id, IntPtr uid, uint inicio, uint fin, uint filtroLog, byte tnaKey,
            uint lastEventId, uint amount, out IntPtr logs, out uint n)
        {
            logs = IntPtr.Zero; n = 0;
            var l = Buscar(ctx, id); if (l == null) return R(BS2ErrorCode.BS_SDK_ERROR_NOT_CONNECTED);
            // uid, inicio, fin, filtroLog and tnaKey are ignored in this stub, so only lastEventId
            // and amount shape the result. The real SDK also filters events by them.
            BS2Event[] eventos; lock (l) eventos = l.Log.Where(e => e.id > lastEventId).OrderBy(e => e.id).Take((int)amount).ToArray();
            int tam = Marshal.SizeOf(typeof(BS2Event)); logs = Marshal.AllocHGlobal(Math.Max(tam, eventos.Length * tam)); n = (uint)eventos.Length;
            for (int i = 0; i < eventos.Length; i++) Marshal.StructureToPtr(eventos[i], logs + i * tam, false);
            return R(BS2ErrorCode.BS_SDK_SUCCESS);
        }
    }
}
