// Stand-in for the Virdi UCSAPI COM server (coclass RentaLia.UCSAPIClass, part 007's interop),
// which only the vendor's Windows installation registers: under Mono "new UCSAPIClass()" looks
// for ole32.dll. Only the members part 011 calls. No network: a terminal "connects" when a test
// calls ConectarTerminal. Each terminal keeps its users (flags, cards, finger samples, PIN) and
// its access log in memory; the requests of the data objects work on them and answer through the
// server's events, raised in order on a worker thread (as the COM server does from its own
// thread), with the data object holding the record of each event while it is raised.
// ErrorCode: 0 done, 1 server not started, 2 terminal not connected, 3 user not on the terminal.
namespace RentaLia
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public delegate void _DIUCSAPIEvents_EventTerminalConnectedEventHandler(int TerminalID, string TerminalIP);
    public delegate void _DIUCSAPIEvents_EventGetUserCountEventHandler(int ClientID, int TerminalID, int AdminCount, int UserCount);
    public delegate void _DIUCSAPIEvents_EventGetUserInfoListEventHandler(int ClientID, int TerminalID);
    public delegate void _DIUCSAPIEvents_EventGetUserDataEventHandler(int ClientID, int TerminalID);
    public delegate void _DIUCSAPIEvents_EventAddUserEventHandler(int ClientID, int TerminalID, int UserID);
    public delegate void _DIUCSAPIEvents_EventDeleteUserEventHandler(int ClientID, int TerminalID, int UserID);
    public delegate void _DIUCSAPIEvents_EventGetAccessLogCountEventHandler(int ClientID, int TerminalID, int LogCount);
    public delegate void _DIUCSAPIEvents_EventGetAccessLogEventHandler(int ClientID, int TerminalID);
    public delegate void _DIUCSAPIEvents_EventRealTimeAccessLogEventHandler(int TerminalID);
    public delegate void _DIUCSAPIEvents_EventFirmwareVersionEventHandler(int ClientID, int TerminalID, string Version);

    public interface IServerUserData
    {
        int ErrorCode { get; }
        int UserID { get; set; }
        string UniqueID { get; set; }
        string UserName { get; set; }
        int IsAdmin { get; set; }
        int IsIdentify { get; set; }
        int IsFace1toN { get; set; }
        int AuthType { get; set; }
        string Password { get; set; }
        int IsCheckSimilarFinger { get; set; }
        void InitUserData();
        void SetAuthType(int IsAndOperation, int IsFinger, int Option3, int IsPassword, int IsCard, int Option6);
        void SetCardData(int Initialize, string CardNumber);
        void SetFPSampleData(int Initialize, int Option, int SampleDataLength, object SampleData1, object SampleData2);
        void AddUserToTerminal(int ClientID, int TerminalID, int Option);
    }

    public interface ITerminalUserData
    {
        int ErrorCode { get; }
        int UserID { get; }
        int IsAdmin { get; }
        int IsAndOperation { get; }
        int IsFinger { get; }
        int IsCard { get; }
        int IsPassword { get; }
        int CardNumber { get; }
        string get_RFID(int nIndex);
        string Password { get; }
        int TotalFingerCount { get; }
        int SampleNumber { get; }
        int CurrentIndex { get; }
        int TotalNumber { get; }
        int get_FingerID(int nIndex);
        int get_FPSampleDataLength(int nFingerID, int nSampleNum);
        object get_FPSampleData(int nFingerID, int nSampleNum);
        void DeleteUserFromTerminal(int ClientID, int TerminalID, int UserID);
        void GetUserInfoListFromTerminal(int ClientID, int TerminalID);
        void GetUserDataFromTerminal(int ClientID, int TerminalID, int UserID);
        void GetUserCountFromTerminal(int ClientID, int TerminalID);
    }

    public interface IAccessLogData
    {
        int UserID { get; }
        string DateTime { get; }
        int AuthMode { get; }
        int AuthType { get; }
        int IsAuthorized { get; }
        int AuthResult { get; }
        int CurrentIndex { get; }
        int TotalNumber { get; }
        void GetAccessLogCountFromTerminal(int ClientID, int TerminalID, int Option);
        void GetAccessLogFromTerminal(int ClientID, int TerminalID, int Option);
    }

    /// <summary>A user as a terminal keeps it.</summary>
    public class UsuarioVirdi
    {
        public int UserID;
        public string UniqueID, UserName, Password;
        public int IsAdmin, IsIdentify, IsAndOperation, IsFinger, IsPassword, IsCard;
        public List<string> Tarjetas = new List<string>();
        /// <summary>Finger ID → its samples.</summary>
        public SortedDictionary<int, List<byte[]>> Huellas = new SortedDictionary<int, List<byte[]>>();

        internal UsuarioVirdi Copia()
        {
            UsuarioVirdi c = (UsuarioVirdi)MemberwiseClone();
            c.Tarjetas = new List<string>(Tarjetas);
            c.Huellas = new SortedDictionary<int, List<byte[]>>(Huellas.ToDictionary(h => h.Key, h => h.Value.ToList()));
            return c;
        }
    }

    /// <summary>One record of a terminal's access log.</summary>
    public class RegistroAccesoVirdi
    {
        public int UserID, AuthMode, AuthType, IsAuthorized = 1, AuthResult;
        public DateTime Fecha;
    }

    /// <summary>A terminal seen by the server: its users, its log not yet downloaded.</summary>
    public class TerminalVirdi
    {
        public int Identificador { get; internal set; }
        public string DireccionIP { get; internal set; }
        public bool Conectado { get; internal set; }
        public readonly Dictionary<int, UsuarioVirdi> Usuarios = new Dictionary<int, UsuarioVirdi>();
        public readonly List<RegistroAccesoVirdi> Registros = new List<RegistroAccesoVirdi>();
    }

    public partial class UCSAPIClass
    {
        private readonly Dictionary<int, TerminalVirdi> _Terminales = new Dictionary<int, TerminalVirdi>();
        private readonly object _Lock = new object();
        private Task _Cola = Task.FromResult(0);
        private readonly DatosServidor _ServerUserData;
        private readonly DatosTerminal _TerminalUserData;
        private readonly DatosRegistro _AccessLogData;

        public UCSAPIClass()
        {
            _ServerUserData = new DatosServidor(this);
            _TerminalUserData = new DatosTerminal(this);
            _AccessLogData = new DatosRegistro(this);
        }

        public event _DIUCSAPIEvents_EventTerminalConnectedEventHandler EventTerminalConnected;
        public event _DIUCSAPIEvents_EventGetUserCountEventHandler EventGetUserCount;
        public event _DIUCSAPIEvents_EventGetUserInfoListEventHandler EventGetUserInfoList;
        public event _DIUCSAPIEvents_EventGetUserDataEventHandler EventGetUserData;
        public event _DIUCSAPIEvents_EventAddUserEventHandler EventAddUser;
        public event _DIUCSAPIEvents_EventDeleteUserEventHandler EventDeleteUser;
        public event _DIUCSAPIEvents_EventGetAccessLogCountEventHandler EventGetAccessLogCount;
        public event _DIUCSAPIEvents_EventGetAccessLogEventHandler EventGetAccessLog;
        public event _DIUCSAPIEvents_EventRealTimeAccessLogEventHandler EventRealTimeAccessLog;
        public event _DIUCSAPIEvents_EventFirmwareVersionEventHandler EventFirmwareVersion;

        public int ErrorCode { get; private set; }
        public bool Iniciado { get; private set; }
        public int Puerto { get; private set; }
        public object ServerUserData { get { return _ServerUserData; } }
        public object TerminalUserData { get { return _TerminalUserData; } }
        public object AccessLogData { get { return _AccessLogData; } }

        /// <summary>
        /// MaxClient is ignored and nothing listens on Port; the UCSAPI server accepts terminal
        /// connections there, while here terminals appear only through ConectarTerminal.
        /// </summary>
        public void ServerStart(int MaxClient, int Port)
        {
            Iniciado = true;
            Puerto = Port;
            ErrorCode = 0;
        }

        public void ServerStop()
        {
            lock (_Lock)
            {
                Iniciado = false;
                foreach (TerminalVirdi t in _Terminales.Values) t.Conectado = false;
            }
        }

        /// <summary>Terminal with this ID, kept from its first connection (null if never seen).</summary>
        public TerminalVirdi Terminal(int idTerminal)
        {
            lock (_Lock) return _Terminales.TryGetValue(idTerminal, out TerminalVirdi t) ? t : null;
        }

        /// <summary>A terminal connects to the started server (EventTerminalConnected).</summary>
        public TerminalVirdi ConectarTerminal(int idTerminal, string direccionIP)
        {
            lock (_Lock)
            {
                if (!Iniciado) throw new InvalidOperationException("El servidor UCSAPI no está iniciado");
                if (!_Terminales.TryGetValue(idTerminal, out TerminalVirdi t)) _Terminales[idTerminal] = t = new TerminalVirdi { Identificador = idTerminal };
                t.DireccionIP = direccionIP;
                t.Conectado = true;
                Encolar(() => EventTerminalConnected?.Invoke(idTerminal, direccionIP));
                return t;
            }
        }

        /// <summary>The terminal's link drops (it keeps its data).</summary>
        public void DesconectarTerminal(int idTerminal)
        {
            lock (_Lock) if (_Terminales.TryGetValue(idTerminal, out TerminalVirdi t)) t.Conectado = false;
        }

        /// <summary>A connected terminal reports its firmware version (EventFirmwareVersion).</summary>
        public void EnviarVersion(int idTerminal, string version)
        {
            Encolar(() => EventFirmwareVersion?.Invoke(0, idTerminal, version));
        }

        /// <summary>A punch on a connected terminal sent live (EventRealTimeAccessLog).</summary>
        public void FichajeTiempoReal(int idTerminal, RegistroAccesoVirdi registro)
        {
            Encolar(() => { _AccessLogData.Poner(registro, 0, 0); EventRealTimeAccessLog?.Invoke(idTerminal); });
        }

        /// <summary>Waits until every event queued so far has been raised.</summary>
        public void EsperarEventos()
        {
            Task cola;
            lock (_Lock) cola = _Cola;
            cola.Wait();
        }

        private void Encolar(Action accion)
        {
            lock (_Lock) _Cola = _Cola.ContinueWith(t => accion());
        }

        /// <summary>The connected terminal a request goes to; sets ErrorCode.</summary>
        private TerminalVirdi Destino(int idTerminal)
        {
            lock (_Lock)
            {
                ErrorCode = !Iniciado ? 1 : _Terminales.TryGetValue(idTerminal, out TerminalVirdi t) && t.Conectado ? 0 : 2;
                return ErrorCode == 0 ? _Terminales[idTerminal] : null;
            }
        }

        private class DatosServidor : IServerUserData
        {
            private readonly UCSAPIClass _Servidor;
            private UsuarioVirdi _Usuario = new UsuarioVirdi();
            public DatosServidor(UCSAPIClass servidor) { _Servidor = servidor; }

            public int ErrorCode { get; private set; }
            public int UserID { get => _Usuario.UserID; set => _Usuario.UserID = value; }
            public string UniqueID { get => _Usuario.UniqueID; set => _Usuario.UniqueID = value; }
            public string UserName { get => _Usuario.UserName; set => _Usuario.UserName = value; }
            public int IsAdmin { get => _Usuario.IsAdmin; set => _Usuario.IsAdmin = value; }
            public int IsIdentify { get => _Usuario.IsIdentify; set => _Usuario.IsIdentify = value; }
            public int IsFace1toN { get; set; }
            public int AuthType { get; set; }
            public string Password { get => _Usuario.Password; set => _Usuario.Password = value; }
            public int IsCheckSimilarFinger { get; set; }

            public void InitUserData() { _Usuario = new UsuarioVirdi(); }

            public void SetAuthType(int IsAndOperation, int IsFinger, int Option3, int IsPassword, int IsCard, int Option6)
            {
                _Usuario.IsAndOperation = IsAndOperation;
                _Usuario.IsFinger = IsFinger;
                _Usuario.IsPassword = IsPassword;
                _Usuario.IsCard = IsCard;
            }

            public void SetCardData(int Initialize, string CardNumber)
            {
                if (Initialize != 0) _Usuario.Tarjetas.Clear();
                _Usuario.Tarjetas.Add(CardNumber);
            }

            /// <summary>Fingers are numbered 1, 2, … in the order they are set.</summary>
            public void SetFPSampleData(int Initialize, int Option, int SampleDataLength, object SampleData1, object SampleData2)
            {
                if (Initialize != 0) _Usuario.Huellas.Clear();
                _Usuario.Huellas[_Usuario.Huellas.Count + 1] = new List<byte[]> { Muestra(SampleData1, SampleDataLength), Muestra(SampleData2, SampleDataLength) };
            }

            private static byte[] Muestra(object datos, int longitud)
            {
                return ((byte[])datos).Take(longitud).ToArray();
            }

            /// <summary>Stores (or replaces) the user on the terminal; EventAddUser tells the result.</summary>
            public void AddUserToTerminal(int ClientID, int TerminalID, int Option)
            {
                TerminalVirdi t = _Servidor.Destino(TerminalID);
                if (t == null) return;
                UsuarioVirdi u = _Usuario.Copia();
                _Servidor.Encolar(() =>
                {
                    lock (_Servidor._Lock) t.Usuarios[u.UserID] = u;
                    ErrorCode = 0;
                    _Servidor.EventAddUser?.Invoke(ClientID, TerminalID, u.UserID);
                });
            }
        }

        private class DatosTerminal : ITerminalUserData
        {
            private readonly UCSAPIClass _Servidor;
            private UsuarioVirdi _Usuario = new UsuarioVirdi();
            public DatosTerminal(UCSAPIClass servidor) { _Servidor = servidor; }

            public int ErrorCode { get; private set; }
            public int UserID => _Usuario.UserID;
            public int IsAdmin => _Usuario.IsAdmin;
            public int IsAndOperation => _Usuario.IsAndOperation;
            public int IsFinger => _Usuario.IsFinger;
            public int IsCard => _Usuario.IsCard;
            public int IsPassword => _Usuario.IsPassword;
            public int CardNumber => _Usuario.Tarjetas.Count;
            public string get_RFID(int nIndex) => _Usuario.Tarjetas[nIndex];
            public string Password => _Usuario.Password;
            public int TotalFingerCount => _Usuario.Huellas.Count;
            public int SampleNumber => _Usuario.Huellas.Count == 0 ? 0 : _Usuario.Huellas.Values.Max(m => m.Count);
            public int CurrentIndex { get; private set; }
            public int TotalNumber { get; private set; }
            public int get_FingerID(int nIndex) => _Usuario.Huellas.Keys.ElementAt(nIndex);
            public int get_FPSampleDataLength(int nFingerID, int nSampleNum) => _Usuario.Huellas[nFingerID][nSampleNum].Length;
            public object get_FPSampleData(int nFingerID, int nSampleNum) => _Usuario.Huellas[nFingerID][nSampleNum].Clone();

            private void Poner(UsuarioVirdi usuario, int error, int indice, int total)
            {
                _Usuario = usuario ?? new UsuarioVirdi();
                ErrorCode = error;
                CurrentIndex = indice;
                TotalNumber = total;
            }

            public void GetUserCountFromTerminal(int ClientID, int TerminalID)
            {
                TerminalVirdi t = _Servidor.Destino(TerminalID);
                if (t == null) return;
                _Servidor.Encolar(() =>
                {
                    int administradores, usuarios;
                    lock (_Servidor._Lock)
                    {
                        administradores = t.Usuarios.Values.Count(u => u.IsAdmin != 0);
                        usuarios = t.Usuarios.Count - administradores;
                    }
                    _Servidor.EventGetUserCount?.Invoke(ClientID, TerminalID, administradores, usuarios);
                });
            }

            /// <summary>One EventGetUserInfoList per user (ID and flags, cards), CurrentIndex 1…TotalNumber.</summary>
            public void GetUserInfoListFromTerminal(int ClientID, int TerminalID)
            {
                TerminalVirdi t = _Servidor.Destino(TerminalID);
                if (t == null) return;
                _Servidor.Encolar(() =>
                {
                    List<UsuarioVirdi> lista;
                    lock (_Servidor._Lock) lista = t.Usuarios.Values.OrderBy(u => u.UserID).Select(u => u.Copia()).ToList();
                    for (int i = 0; i < lista.Count; i++)
                    {
                        lista[i].Huellas.Clear();
                        Poner(lista[i], 0, i + 1, lista.Count);
                        _Servidor.EventGetUserInfoList?.Invoke(ClientID, TerminalID);
                    }
                });
            }

            public void GetUserDataFromTerminal(int ClientID, int TerminalID, int UserID)
            {
                TerminalVirdi t = _Servidor.Destino(TerminalID);
                if (t == null) return;
                _Servidor.Encolar(() =>
                {
                    UsuarioVirdi u;
                    lock (_Servidor._Lock) u = t.Usuarios.TryGetValue(UserID, out u) ? u.Copia() : null;
                    Poner(u, u == null ? 3 : 0, 1, 1);
                    _Servidor.EventGetUserData?.Invoke(ClientID, TerminalID);
                });
            }

            public void DeleteUserFromTerminal(int ClientID, int TerminalID, int UserID)
            {
                TerminalVirdi t = _Servidor.Destino(TerminalID);
                if (t == null) return;
                _Servidor.Encolar(() =>
                {
                    bool borrado;
                    lock (_Servidor._Lock) borrado = t.Usuarios.Remove(UserID);
                    Poner(null, borrado ? 0 : 3, 0, 0);
                    _Servidor.EventDeleteUser?.Invoke(ClientID, TerminalID, UserID);
                });
            }
        }

        private class DatosRegistro : IAccessLogData
        {
            private readonly UCSAPIClass _Servidor;
            private RegistroAccesoVirdi _Registro = new RegistroAccesoVirdi();
            public DatosRegistro(UCSAPIClass servidor) { _Servidor = servidor; }

            public int UserID => _Registro.UserID;
            public string DateTime => _Registro.Fecha.ToString("yyyy-MM-dd HH:mm:ss");
            public int AuthMode => _Registro.AuthMode;
            public int AuthType => _Registro.AuthType;
            public int IsAuthorized => _Registro.IsAuthorized;
            public int AuthResult => _Registro.AuthResult;
            public int CurrentIndex { get; private set; }
            public int TotalNumber { get; private set; }

            internal void Poner(RegistroAccesoVirdi registro, int indice, int total)
            {
                _Registro = registro;
                CurrentIndex = indice;
                TotalNumber = total;
            }

            public void GetAccessLogCountFromTerminal(int ClientID, int TerminalID, int Option)
            {
                TerminalVirdi t = _Servidor.Destino(TerminalID);
                if (t == null) return;
                _Servidor.Encolar(() =>
                {
                    int n;
                    lock (_Servidor._Lock) n = t.Registros.Count;
                    _Servidor.EventGetAccessLogCount?.Invoke(ClientID, TerminalID, n);
                });
            }

            /// <summary>One EventGetAccessLog per record not yet downloaded; they leave the terminal.</summary>
            public void GetAccessLogFromTerminal(int ClientID, int TerminalID, int Option)
            {
                TerminalVirdi t = _Servidor.Destino(TerminalID);
                if (t == null) return;
                _Servidor.Encolar(() =>
                {
                    List<RegistroAccesoVirdi> lista;
                    lock (_Servidor._Lock) { lista = t.Registros.ToList(); t.Registros.Clear(); }
                    for (int i = 0; i < lista.Count; i++)
                    {
                        Poner(lista[i], i + 1, lista.Count);
                        _Servidor.EventGetAccessLog?.Invoke(ClientID, TerminalID);
                    }
                });
            }
        }
    }
}
