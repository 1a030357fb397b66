/*
 * Models one networked terminal. It sends requests framed by a start byte 2 and an end byte 3 over
 * a TCP socket. It also caches the terminal's permissions, exceptions and incidents next to
 * permissions built from database person views, and writes marks, fingerprints and the configured
 * flag back through BDDataContext. A state object held in _Estado does the work:
 * OnActualizarEstado passes each periodic tick to it, and CambiarEstado chooses the next state
 * from the current one, the operating mode and the times of the last update, download and clock
 * setting. Cursor fields let states walk the cached collections one item per call, so each walk
 * must begin with its Init or Marcar method.
 */
namespace Servicio_IntegracionBravero {
    using BD;
    using PAComun;
    using PAComun.ConfiguracionRecursosXML;
    using PGNucleo;
    using System;
    using System.Collections.Generic;
    using System.Data.Linq;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;

    /// <summary>
    /// Holds the connection settings, the receive buffer and the cached collections for one
    /// terminal. Identificador is also used as the REC_Recurso ID and as the reader ID in database
    /// queries.
    /// </summary>
    internal class kDispositivo {
        private int _Identificador;
        private EstadoDispositivo _Estado;
        /// <summary>
        /// TCP port of the terminal. The constructor sets it to 1001 and no method here changes it.
        /// </summary>
        private int _PuertoTCP;
        /// <summary>
        /// Null until Conectar runs, and null again after Desconectar. EmitirPeticion and
        /// EstaConectado read it directly, so they need a prior Conectar.
        /// </summary>
        private Socket _SocketTCP;
        private string _DireccionMAC;
        private string _DireccionIP;
        private string _Gateway;
        private string _MascaraRed;
        private bool _Configurado;
        /// <summary>
        /// Chooses which database permissions are loaded and which states follow. LeerPermisosBD
        /// reads access permissions for 0, presence permissions for 1, and both for 2 and 3.
        /// </summary>
        private int _ModoFuncionamiento;
        
        /// <summary>
        /// Bytes received but not yet taken as a frame. They survive between requests, so bytes
        /// after one reply's end byte are the start of what the next GetMensaje sees.
        /// </summary>
        private byte[] _BufferTCPPendiente;

        /// <summary>
        /// Permissions read from the terminal, keyed by their identifier. _IndicePermisoProcesar is
        /// the cursor used to walk them in Values order.
        /// </summary>
        private Dictionary<string, kPermiso> _Permiso;
        private int _IndicePermisoProcesar;

        /// <summary>
        /// Permissions built from the database views, keyed by the identifier the terminal reports
        /// (the hex person ID or the card code). GuardarMarcaBD and GuardarHuellaBD resolve people
        /// through this dictionary.
        /// </summary>
        private Dictionary<string, kPermisoBD> _PermisoBD;
        private int _IndicePermisoBDProcesar;

        /// <summary>
        /// Incidents read from the terminal, keyed by their integer identifier.
        /// _IndiceIncidenciaProcesar is their walk cursor.
        /// </summary>
        private Dictionary<int, kIncidencia> _Incidencia;
        private int _IndiceIncidenciaProcesar;

        /// <summary>
        /// Static and shared by all instances. The first constructor call creates it, and it is
        /// handed to EstadoDispositivo.
        /// </summary>
        private static ConstructorMensajes _ConstructorMensajes;
        private static kNotificadorInterfaz _Notificador;

        /// <summary>
        /// Seconds allowed since the last download before CambiarEstado schedules
        /// EstadoDescargandoMarcas. The default is 60.
        /// </summary>
        private int _NumSegundosSinDescargar;
        /// <summary>
        /// The three timestamps start at DateTime.MinValue and only CambiarEstado sets them. The
        /// first comparisons after an update therefore treat download and clock setting as overdue.
        /// </summary>
        private DateTime _FechaUltimaDescarga;

        /// <summary>
        /// Seconds allowed since the last permission update before the cycle restarts at
        /// EstadoLeyendoHuellasTerminal. The default is 300.
        /// </summary>
        private int _NumSegundosSinActualizar;
        private DateTime _FechaUltimaActualizacion;

        /// <summary>
        /// Hours between clock settings. The checks use &gt;=, so with 24 a gap of exactly one day
        /// already qualifies.
        /// </summary>
        private int _NumHorasSinPuestaHora;
        private DateTime _FechaUltimaPuestaEnHora;

        private int _NumSegundosAperturaRele;

        public int Identificador {
            get {
                return _Identificador;
            }
            set {
                _Identificador=value;
            }
        }
        public string DireccionIP {
            get {
                return _DireccionIP;
            }
            set {
                _DireccionIP=value;
            }
        }
        public string DireccionMAC {
            get {
                return _DireccionMAC;
            }
            set {
                _DireccionMAC=value;
            }
        }
        public string MascaraRed {
            get {
                return _MascaraRed;
            }
            set {
                _MascaraRed=value;
            }
        }
        public string Gateway {
            get {
                return _Gateway;
            }
            set {
                _Gateway=value;
            }
        }
        public int NumPermisosTerminal {
            get {
                return _Permiso.Count;
            }
        }
        public int NumPermisosBD {
            get {
                return _PermisoBD.Count;
            }
        }
        public int NumIncidenciasTerminal {
            get {
                return _Incidencia.Count;
            }
        }
        public bool Configurado {
            get {
                return _Configurado;
            }
            set {
                _Configurado=value;
            }
        }
        /// <summary>
        /// The setter deactivates the outgoing state before it activates the new one, so teardown
        /// runs before setup. _Estado must not be null here, and the constructor makes sure of
        /// that.
        /// </summary>
        internal EstadoDispositivo Estado {
            get {
                return _Estado;
            }

            set {
                _Estado.Desactivar();
                _Estado=value;
                _Estado.Activar();
            }
        }
        public int ModoFuncionamiento {
            get {
                return _ModoFuncionamiento;
            }
            set {
                _ModoFuncionamiento=value;
            }
        }
        /// <summary>
        /// Static, so assigning it changes the notifier for every device. The constructor creates
        /// one only when none is set.
        /// </summary>
        internal static kNotificadorInterfaz Notificador {
            get {
                return _Notificador;
            }

            set {
                _Notificador=value;
            }
        }
        public int NumSegundosSinDescargar {
            get {
                return _NumSegundosSinDescargar;
            }
            set {
                _NumSegundosSinDescargar=value;
            }
        }
        public int NumSegundosSinActualizar {
            get {
                return _NumSegundosSinActualizar; 
            }
            set {
                _NumSegundosSinActualizar=value;
            }
        }
        public int NumHorasSinPuestaHora {
            get {
                return _NumHorasSinPuestaHora;
            }
            set {
                _NumHorasSinPuestaHora=value;
            }
        }
        public int NumSegundosAperturaRele {
            get {
                return _NumSegundosAperturaRele;
            }
            set {
                _NumSegundosAperturaRele=value;
            }
        }

        /// <summary>
        /// Maps each byte to the char with the same code, one char per byte, reading buffer[inicio]
        /// through buffer[inicio+longitud-1]. For example, bytes 0x41 0x42 give "AB".
        /// </summary>
        private string GetString(byte[] buffer, int inicio, int longitud) {
            string resul="";
            for(int x = inicio;x<inicio+longitud;x++) {
                resul+=((char)buffer[x]).ToString();
            }
            return resul;
        }
        private string GetString(byte[] buffer) {
            return GetString(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Copies lenA bytes of A starting at posIniA, then lenB bytes of B starting at posIniB,
        /// into a new array. For example, A=[1,2,3] from 1 with length 2 and B=[9] give [2,3,9].
        /// Neither input is modified.
        /// </summary>
        public byte[] Concatenar(byte[] bufferA, int posIniA, int lenA, byte[] bufferB, int posIniB, int lenB) {
            byte[] result = new byte[lenA+lenB];
            for(int x = 0;x<(lenA+lenB); x++) {
                if(x<lenA) {
                    result[x]=bufferA[posIniA+x];
                }
                else {
                    result[x]=bufferB[posIniB+x-lenA];
                }
            }
            return result;
        }
        public byte[] Concatenar(byte[] bufferA, byte[] bufferB) {
            return Concatenar(bufferA, 0, bufferA.Length, bufferB, 0, bufferB.Length);
        }

        /// <summary>
        /// Finds the first end byte 3 that follows a start byte 2, using the last start byte seen
        /// before it. It returns that frame with both delimiters and keeps only the bytes after it.
        /// Example: a pending [9,2,7,2,5,3,8] yields [2,5,3] and leaves [8], and the 9,2,7 before
        /// the chosen start are dropped. With no complete frame it returns null and leaves the
        /// buffer as it was.
        /// </summary>
        private byte[] GetMensaje() {
            int posIni = 0;
            bool posIniOK = false;
            int posFin = 0;
            bool posFinOK = false;

            for(int x=0;x<_BufferTCPPendiente.Length;x++) {
                if(_BufferTCPPendiente[x]==(byte)2) {
                    posIni=x;
                    posIniOK=true;
                }
                else if(_BufferTCPPendiente[x]==(byte)3) {
                    if(posIniOK) {
                        posFin=x;
                        posFinOK=true;
                        break;
                    }
                }
            }

            if(posIniOK && posFinOK) {
                byte[] resultado =new byte[posFin-posIni+1];
                for(int x = posIni; x<=posFin;x++) {
                    resultado[x-posIni]=_BufferTCPPendiente[x];
                }

                // The tail after the end byte has length Length-posFin-1, which is zero when the
                // frame closes the buffer.
                byte[] nuevoPendiente = new byte[_BufferTCPPendiente.Length-posFin-1];
                for(int x = posFin;x<_BufferTCPPendiente.Length-1;x++) {
                    nuevoPendiente[x-posFin]=_BufferTCPPendiente[x+1];
                }
                _BufferTCPPendiente=nuevoPendiente;

                return resultado;
            }

            return null;
        }

        /// <summary>
        /// Reply timeout in milliseconds used by the overloads that take no time argument.
        /// </summary>
        private int miliSegundosDefecto=10000;
        /// <summary>
        /// Sends the raw request, then polls until a whole frame can be cut from the pending buffer
        /// or the time runs out. When Connected is false, the device moves to EstadoSinConectar and
        /// the method returns null. A timeout only notifies an error and returns null, and any
        /// partial bytes stay buffered for later calls.
        /// </summary>
        public byte[] EmitirPeticion(byte[] peticion, int miliSegundos) {
            if(!_SocketTCP.Connected) {
                CambiarEstadoError(true);
                return null;
            }

            NotificarEmision(peticion);
            _SocketTCP.Send(peticion);

            byte[] bufferRecibido =new byte[2048];
            int recibidosBytes;

            DateTime fechaInicio = DateTime.Now;

            while(true) {
                // Receive is called only when bytes are waiting, so it does not block. Otherwise
                // the loop keeps spinning and checks the deadline on every pass.
                if(_SocketTCP.Available>0) {
                    recibidosBytes=_SocketTCP.Receive(bufferRecibido);
                    if(recibidosBytes!=0) {
                        _BufferTCPPendiente=Concatenar(_BufferTCPPendiente, 0, _BufferTCPPendiente.Length, bufferRecibido, 0, recibidosBytes);
                    }

                    // GetMensaje is tried only after new bytes arrive, and it returns null until
                    // an end byte after a start byte is buffered. A reply split across several
                    // reads is therefore assembled across passes.
                    byte[] res = GetMensaje();
                    if(res!=null) {
                        NotificarRecepcion(res);
                        return res;
                    }
                }

                // Elapsed time is measured with DateTime.Now from just after Send, so the time
                // spent sending is not counted.
                TimeSpan tiempo = DateTime.Now-fechaInicio;
                if(tiempo.TotalMilliseconds>miliSegundos) {
                    NotificarError("Sobrepasado el tiempo de recepción");
                    return null;
                }
            }
        }
        /// <summary>
        /// Frames the text as start byte 2, each char cut to its low byte, then end byte 3. For
        /// example, "AB" becomes [2,65,66,3]. Chars above 255 lose their high byte.
        /// </summary>
        public byte[] EmitirPeticion(string peticion, int miliSegundos) {
            byte[] bufferMensaje =new byte[peticion.Length+2];

            char[] buf = peticion.ToCharArray();
            for(int x = 0;x<peticion.Length; x++) {
                bufferMensaje[1+x]=(byte)buf[x];
            }
            bufferMensaje[0]=(byte)2;
            bufferMensaje[peticion.Length+1]=(byte)3;

            return EmitirPeticion(bufferMensaje, miliSegundos);
        }

        /// <summary>
        /// Same framing as the overload above, using miliSegundosDefecto as the timeout.
        /// </summary>
        public byte[] EmitirPeticion(string peticion) {
            byte[] bufferMensaje =new byte[peticion.Length+2];

            char[] buf = peticion.ToCharArray();
            for(int x = 0;x<peticion.Length;x++) {
                bufferMensaje[1+x]=(byte)buf[x];
            }
            bufferMensaje[0]=(byte)2;
            bufferMensaje[bufferMensaje.Length-1]=(byte)3;

            return EmitirPeticion(bufferMensaje, miliSegundosDefecto);
        }
        public byte[] EmitirPeticion(byte[] peticion) {
            return EmitirPeticion(peticion, miliSegundosDefecto);
        }

        /// <summary>
        /// Replaces any existing socket with a new IPv4 TCP connection to _DireccionIP and
        /// _PuertoTCP. Connect blocks, and errors from IPAddress.Parse or Connect reach the caller.
        /// </summary>
        internal void Conectar() {
            if(_SocketTCP!=null) {
                _SocketTCP.Close();
                _SocketTCP=null;
            }
            _SocketTCP=new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            _SocketTCP.Connect(new IPEndPoint(IPAddress.Parse(_DireccionIP), _PuertoTCP));
        }
        /// <summary>
        /// Works whether or not a socket exists, and leaves _SocketTCP null in both cases.
        /// </summary>
        internal void Desconectar() {
            if(_SocketTCP!=null) {
                _SocketTCP.Close();
            }
            _SocketTCP=null;
        }

        /// <summary>
        /// Returns Socket.Connected, which reflects the last send or receive rather than a live
        /// check. It needs a socket created by Conectar.
        /// </summary>
        internal bool EstaConectado() {
            return _SocketTCP.Connected;
        }

        private bool _Procesado=true;
        public bool Procesado {
            get {
                return _Procesado;
            }

            set {
                _Procesado=value;
            }
        }

        /// <summary>
        /// Creates the shared notifier and message builder only if they do not exist yet. It then
        /// starts the device in EstadoSinConectar with an empty pending buffer and empty
        /// collections. Defaults: port 1001, mode 1, clock every 24 h, update every 300 s, download
        /// every 60 s.
        /// </summary>
        public kDispositivo() {
            if(_Notificador==null) {
                _Notificador = new kNotificadorInterfaz();
            }

            if(_ConstructorMensajes==null) {
                _ConstructorMensajes=new ConstructorMensajes();
            }
            // Reassigned on every construction, but always with the same static instance.
            EstadoDispositivo.ConstructorMensajes=_ConstructorMensajes;

            // Assigned to the field rather than the Estado property, so no Desactivar or Activar
            // call runs for this first state.
            _Estado = new EstadoSinConectar(this);

            _DireccionMAC ="";
            _DireccionIP="";
            _PuertoTCP=1001;
            
            Configurado=false;

            _BufferTCPPendiente=new byte[0];
            _SocketTCP=null;

            _Permiso = new Dictionary<string, kPermiso>();
            _Incidencia=new Dictionary<int, kIncidencia>();
            _PermisoBD=new Dictionary<string, kPermisoBD>();

            _IndicePermisoBDProcesar=0;

            ModoFuncionamiento=1;
            _NumHorasSinPuestaHora=24;
            _NumSegundosSinActualizar=300;
            _NumSegundosSinDescargar=60;
        }

        /// <summary>
        /// Cuts each char to a byte. For text in the 0-255 range this is the inverse of GetString.
        /// </summary>
        public static byte[] Transformar(string buffer, int inicio, int longitud) {
            byte[] resultado = new byte[longitud];
            for(int x = 0;x<longitud;x++) {
                resultado[x]=(byte)buffer[inicio+x];
            }
            return resultado;
        }
        public static byte[] Transformar(string buffer) {
            return Transformar(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Passes the periodic tick to the current state object, so what happens on each tick
        /// depends on _Estado.
        /// </summary>
        public void OnActualizarEstado() {
            _Estado.OnMetodoPeriodico();
        }

        /// <summary>
        /// Rewinds the cursor shared by GetNextPermisoBD and GetPermisoBD.
        /// </summary>
        public void InitRecorridoPermisoBD() {
            _IndicePermisoBDProcesar=0;
        }
        /// <summary>
        /// Returns entries in the order of _PermisoBD.Values and moves the cursor forward,
        /// returning null once all have been returned. Each call copies the values into a new list.
        /// </summary>
        public kPermisoBD GetNextPermisoBD() {
            if(_IndicePermisoBDProcesar>=_PermisoBD.Count) {
                return null;
            }
            int indice = _IndicePermisoBDProcesar;
            _IndicePermisoBDProcesar++;
            return _PermisoBD.Values.ToList()[indice];
        }
        /// <summary>
        /// Returns the entry last handed out by GetNextPermisoBD, found at cursor-1. It needs at
        /// least one prior GetNextPermisoBD call after a rewind.
        /// </summary>
        public kPermisoBD GetPermisoBD() {
            if(_IndicePermisoBDProcesar>_PermisoBD.Count) {
                return null;
            }
            return _PermisoBD.Values.ToList()[_IndicePermisoBDProcesar-1];
        }

        public void InitRecorridoPermisosTerminal() {
            _IndicePermisoProcesar=0;
        }

        public void InitRecorridoIncidenciasTerminal() {
            _IndiceIncidenciaProcesar=0;
        }

        /// <summary>
        /// Same cursor walk as GetNextPermisoBD, over the permissions read from the terminal.
        /// </summary>
        public kPermiso GetNextPermisoTerminal() {
            if(_IndicePermisoProcesar>=_Permiso.Count) {
                return null;
            }
            int indice = _IndicePermisoProcesar;
            _IndicePermisoProcesar++;
            return _Permiso.Values.ToList()[indice];
        }

        /// <summary>
        /// Same cursor walk over the terminal's incidents, which have their own cursor.
        /// </summary>
        public kIncidencia GetNextIncidenciaTerminal() {
            if(_IndiceIncidenciaProcesar>=_Incidencia.Count) {
                return null;
            }
            int indice = _IndiceIncidenciaProcesar;
            _IndiceIncidenciaProcesar++;
            return _Incidencia.Values.ToList()[indice];
        }

        /// <summary>
        /// Returns the terminal permission last handed out by GetNextPermisoTerminal or
        /// GetNextPermisoTerminalNoProcesado, so one of them must run first.
        /// </summary>
        public kPermiso GetPermisoTerminal() {
            if(_IndicePermisoProcesar>_Permiso.Count) {
                return null;
            }
            return _Permiso.Values.ToList()[_IndicePermisoProcesar-1];
        }
        public kPermiso GetPermisoTerminal(string identificador) {
            if(_Permiso.ContainsKey(identificador)) {
                return _Permiso[identificador];
            }
            return null;
        }
        /// <summary>
        /// Parses a terminal record into a kPermiso and stores it under its identifier, replacing
        /// any earlier entry with the same identifier.
        /// </summary>
        public void SetPermisoTerminal(string info) {
            kPermiso permiso = new kPermiso(info);
            _Permiso[permiso.Identificador]=permiso;
        }
        /// <summary>
        /// Parses an incident record and stores it under its integer identifier, replacing a
        /// duplicate.
        /// </summary>
        public void SetIncidenciaTerminal(string info) {
            kIncidencia incidencia = new kIncidencia(info);
            _Incidencia[incidencia.Identificador]=incidencia;
        }
        /// <summary>
        /// Stores a permission that is already built, replacing any entry with the same identifier.
        /// </summary>
        public void Set(kPermiso permiso) {
            _Permiso[permiso.Identificador]=permiso;
        }
        public void Set(kIncidencia incidencia) {
            _Incidencia[incidencia.Identificador]=incidencia;
        }

        /// <summary>
        /// Starts a reconciliation pass. Every terminal permission is flagged as not processed and
        /// the cursor rewinds, so the not-processed walk and EliminarPermisosTerminalNoProcesados
        /// see the whole set.
        /// </summary>
        public void MarcarPermisosTerminalNoProcesados() {
            foreach(kPermiso perm in _Permiso.Values) {
                perm.Procesado=false;
            }
            _IndicePermisoProcesar=0;
        }
        /// <summary>
        /// Scans from the cursor for the next permission with Procesado false and moves the cursor
        /// just past it, skipping processed entries. Example: flags [true,false,false] with cursor
        /// 0 return index 1 and set the cursor to 2.
        /// </summary>
        public kPermiso GetNextPermisoTerminalNoProcesado() {
            for(int a=_IndicePermisoProcesar;a < _Permiso.Count();a++) {
                if(!_Permiso.Values.ToList()[a].Procesado) {
                    _IndicePermisoProcesar=a+1;
                    return _Permiso.Values.ToList()[a];
                }
            }
            return null;
        }

        /// <summary>
        /// Counts the permissions not yet processed across the whole set, without moving the
        /// cursor.
        /// </summary>
        public int GetNumPermisosTerminalNoProcesados() {
            int noProcesados = 0;
            for(int a = 0;a<_Permiso.Count();a++) {
                if(!_Permiso.Values.ToList()[a].Procesado) {
                    noProcesados++;
                }
            }
            return noProcesados;
        }

        /// <summary>
        /// Rebuilds the dictionary with only the processed entries. The cursor rewinds because
        /// positions in Values no longer match.
        /// </summary>
        public void EliminarPermisosTerminalNoProcesados() {
            Dictionary<string, kPermiso> nuevo = new Dictionary<string, kPermiso>();
            foreach(kPermiso perm in _Permiso.Values) {
                if(perm.Procesado) {
                    nuevo[perm.Identificador]=perm;
                }
            }
            _Permiso=nuevo;
            _IndicePermisoProcesar=0;
        }
        /// <summary>
        /// Same pruning for incidents, keeping only those with Procesado set and rewinding their
        /// cursor.
        /// </summary>
        public void EliminarIncidenciasTerminalNoProcesados() {
            Dictionary<int, kIncidencia> nuevo = new Dictionary<int, kIncidencia>();
            foreach(kIncidencia perm in _Incidencia.Values) {
                if(perm.Procesado) {
                    nuevo[perm.Identificador]=perm;
                }
            }
            _Incidencia=nuevo;
            _IndiceIncidenciaProcesar=0;
        }

        /// <summary>
        /// Removing an entry shifts the Values order, so the cursor rewinds.
        /// </summary>
        public void EliminarPermisoTerminal(string identificador) {
            _Permiso.Remove(identificador);
            _IndicePermisoProcesar=0;
        }

        /// <summary>
        /// Reads the person identifier from bytes 4-13 of a terminal reply and reports whether a
        /// 0x17 byte occurs, stopping at the first one. A match marks the cached permission as
        /// having a fingerprint, and no match leaves its flag unchanged. It throws when the
        /// identifier is not cached.
        /// </summary>
        public bool PermisoTerminalTieneHuella(byte[] buffer) {
            bool resul = false;

            string identPersona="";
            for(int x = 0;x<buffer.Length;x++) {
                if(x>=4 && x<14) {
                    identPersona+=((char)buffer[x]).ToString();
                }
                if(buffer[x]==(byte)0x17) {//Hay una huella
                    resul=true;
                    break;
                }
            }
            if(!_Permiso.ContainsKey(identPersona)) {
                throw new System.Exception("Recibida una excepción de un permiso no existente");
            }
            kPermiso perm = _Permiso[identPersona];
            if(resul) {
                perm.DisponeHuella=kPermiso.InfoDisponibilidadHuella.Si;
            }
            return resul;
        }

        /// <summary>
        /// Returns zero both for unknown identifiers and for permissions without exceptions.
        /// </summary>
        public int GetNumExcepcionesTerminal(string identificador) {
            if(_Permiso.ContainsKey(identificador)) {
                return _Permiso[identificador].GetNumExcepciones();
            }
            return 0;
        }
        /// <summary>
        /// The record holds the 10-char person identifier followed by 24 chars of exception data.
        /// The permission must already be cached or this throws, and a record shorter than 34 chars
        /// makes Substring throw.
        /// </summary>
        public void SetExcepcionTerminal(string info) {
            string identPersona = info.Substring(0, 10);
            if(!_Permiso.ContainsKey(identPersona)) {
                throw new System.Exception("Recibida una excepción de un permiso no existente");
            }
            kPermiso permiso=_Permiso[identPersona];
            kExcepcion excep = new kExcepcion(info.Substring(10, 24));
            permiso.Add(excep);
        }

        /// <summary>
        /// These notification helpers tag each message with this device's MAC and IP, and do
        /// nothing when no notifier is set.
        /// </summary>
        public void NotificarEvento(string texto) {
            if(Notificador!=null) {
                Notificador.Evento(_DireccionMAC, _DireccionIP, texto);
            }
        }
        public void NotificarError(string texto) {
            if(Notificador!=null) {
                Notificador.Error(_DireccionMAC, _DireccionIP, texto);
            }
        }

        public void NotificarEmision(byte[] mensaje) {
            if(mensaje==null) {
                return;
            }
            if(Notificador!=null) {
                Notificador.Emision(_DireccionMAC, _DireccionIP, mensaje);
            }
        }
        public void NotificarEmision(string mensaje) {
            if(mensaje==null) { return; }
            if(Notificador != null) {
                Notificador.Emision(_DireccionMAC, _DireccionIP, mensaje);
            }
        }
        public void NotificarRecepcion(byte[] mensaje) {
            if(mensaje==null) {
                return;
            }
            if(Notificador!=null) {
                Notificador.Recepcion(_DireccionMAC, _DireccionIP, mensaje);
            }
        }

        /// <summary>
        /// Defaults to a full reconnection through EstadoSinConectar.
        /// </summary>
        public void CambiarEstadoError() {
            CambiarEstadoError(true);
        }
        /// <summary>
        /// With reconexionTCP the device returns to EstadoSinConectar, otherwise to
        /// EstadoReseteandoTerminal. It goes through the Estado property so the old state is
        /// deactivated, then logs which state it left.
        /// </summary>
        public void CambiarEstadoError(bool reconexionTCP) {
            EstadoDispositivo estadoAnterior = _Estado;
            if(reconexionTCP) {
                Estado=new EstadoSinConectar(this);
            }
            else {
                Estado =new EstadoReseteandoTerminal(this);
            }
            string texto = string.Format("Se pasa del estado ({0}) al estado({1} por Error)", estadoAnterior.GetType().ToString(), _Estado.GetType().ToString());
            Notificador.Evento(DireccionMAC, DireccionIP, texto);
        }

        /// <summary>
        /// Builds the permissions one presence person needs. FichaConHuella 1 gives one fingerprint
        /// entry keyed by IDPersona as ten upper-case hex digits (26 becomes 000000001A). A value
        /// of 2 gives that entry plus a card entry keyed by CodigoTarjeta, and any other value
        /// gives only the card entry. Card entries require the PIN only when one is set, and
        /// fingerprint entries never require it.
        /// </summary>
        private List<kPermisoBD> Transformar(VKIM_PREA_Persona per) {
            List<kPermisoBD> result = new List<kPermisoBD>();

            if(per.FichaConHuella==1) {
                kPermisoBD permBD = new kPermisoBD();
                permBD.IdPersona=per.IDPersona;
                permBD.DatosHuella=per.DatosHuella;
                permBD.Identificador=per.IDPersona.ToString("X10");
                permBD.UsarHuella=true;
                permBD.UsarPin=false;
                permBD.Pin=per.PIN;
                permBD.CodigoAlta=per.CodigoAlta;
                result.Add(permBD);
            }
            else if(per.FichaConHuella==2) {
                kPermisoBD permBD = new kPermisoBD();
                permBD.IdPersona=per.IDPersona;
                permBD.DatosHuella=per.DatosHuella;
                permBD.Identificador=per.IDPersona.ToString("X10");
                permBD.UsarHuella=true;
                permBD.UsarPin=false;
                permBD.Pin=per.PIN;
                permBD.CodigoAlta=per.CodigoAlta;
                result.Add(permBD);

                permBD=new kPermisoBD();
                permBD.IdPersona=per.IDPersona;
                permBD.DatosHuella=per.DatosHuella;
                // A null or empty card code makes the callers skip this entry. If it equals the
                // hex ID, it replaces the fingerprint entry in the dictionary.
                permBD.Identificador=per.CodigoTarjeta;
                permBD.UsarPin=!string.IsNullOrEmpty(per.PIN);
                permBD.Pin=per.PIN;
                permBD.CodigoAlta=per.CodigoAlta;
                result.Add(permBD);
            }
            else { //0 y el resto de condiciones
                kPermisoBD permBD = new kPermisoBD();
                permBD.IdPersona=per.IDPersona;
                permBD.DatosHuella=per.DatosHuella;
                permBD.Identificador=per.CodigoTarjeta;
                permBD.UsarPin=!string.IsNullOrEmpty(per.PIN);
                permBD.Pin=per.PIN;
                permBD.CodigoAlta=per.CodigoAlta;
                result.Add(permBD);
            }
            return result;
        }

        /// <summary>
        /// Same rules as the presence overload, applied to the access view, whose PIN field is
        /// named Pin.
        /// </summary>
        private List<kPermisoBD> Transformar(VKIM_ACC_Persona per) {
            List<kPermisoBD> result = new List<kPermisoBD>();

            if(per.FichaConHuella==1) {
                kPermisoBD permBD = new kPermisoBD();
                permBD.IdPersona=per.IDPersona;
                permBD.DatosHuella=per.DatosHuella;
                permBD.Identificador=per.IDPersona.ToString("X10");
                permBD.UsarHuella=true;
                permBD.UsarPin=false;
                permBD.Pin=per.Pin;
                permBD.CodigoAlta=per.CodigoAlta;
                result.Add(permBD);
            }
            else if(per.FichaConHuella==2) {
                kPermisoBD permBD = new kPermisoBD();
                permBD.IdPersona=per.IDPersona;
                permBD.DatosHuella=per.DatosHuella;
                permBD.Identificador=per.IDPersona.ToString("X10");
                permBD.UsarHuella=true;
                permBD.UsarPin=false;
                permBD.Pin=per.Pin;
                permBD.CodigoAlta=per.CodigoAlta;
                result.Add(permBD);

                permBD=new kPermisoBD();
                permBD.IdPersona=per.IDPersona;
                permBD.DatosHuella=per.DatosHuella;
                permBD.Identificador=per.CodigoTarjeta;
                permBD.UsarPin=!string.IsNullOrEmpty(per.Pin);
                permBD.Pin=per.Pin;
                permBD.CodigoAlta=per.CodigoAlta;
                result.Add(permBD);
            }
            else { //0 y el resto de condiciones
                kPermisoBD permBD = new kPermisoBD();
                permBD.IdPersona=per.IDPersona;
                permBD.DatosHuella=per.DatosHuella;
                permBD.Identificador=per.CodigoTarjeta;
                permBD.UsarPin=!string.IsNullOrEmpty(per.Pin);
                permBD.Pin=per.Pin;
                permBD.CodigoAlta=per.CodigoAlta;
                result.Add(permBD);
            }
            return result;
        }

        /// <summary>
        /// Loads presence permissions, limited to the device's configured site when its stored
        /// configuration gives one.
        /// </summary>
        private void LeerPermisosPresenciaBD() {
            using(BDDataContext datBD = new BDDataContext()) {
                int? idSede = null;

                REC_Recurso recursoBD = datBD.REC_Recursos.FirstOrDefault(r => r.ID==Identificador);
                if(recursoBD!=null) {
                    DispositivoBravero confKim = (DispositivoBravero)recursoBD.LeerConfiguracion();
                    if(confKim!=null) {
                        idSede=confKim.Sede;
                    }
                }

                // In modes 2 and 3, access permissions were loaded just before this. The
                // dictionary is kept, and presence entries are merged in, replacing any access
                // entry with the same identifier.
                if(ModoFuncionamiento!=2 && ModoFuncionamiento!=3) {
                    _PermisoBD.Clear();
                }
                foreach(VKIM_PREA_Persona per in datBD.VKIM_PREA_Personas) {
                    // A null idSede means no site is configured, so every person is included.
                    if(idSede==null || per.IDSede==idSede.Value) {
                        foreach(kPermisoBD perBD in Transformar(per)) {
                            if(!string.IsNullOrEmpty(perBD.Identificador)) {
                                _PermisoBD[perBD.Identificador]=perBD;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts from an empty dictionary and loads only the people assigned to this reader ID.
        /// </summary>
        private void LeerPermisosAccesosBD() {
            using(BDDataContext datBD = new BDDataContext()) {
                _PermisoBD.Clear();
                
                foreach(VKIM_ACC_Persona per in datBD.VKIM_ACC_Personas.Where(r => r.IDLector==Identificador)) {
                    foreach(kPermisoBD perBD in Transformar(per)) {
                        if(!string.IsNullOrEmpty(perBD.Identificador)) {
                            _PermisoBD[perBD.Identificador]=perBD;
                        }
                    }
                }            
            }
        }

        /// <summary>
        /// Refreshes _PermisoBD for the current mode and rewinds its cursor. Modes outside 0-3 load
        /// nothing and leave the existing entries in place.
        /// </summary>
        public void LeerPermisosBD() {
            if(ModoFuncionamiento==0) {
                LeerPermisosAccesosBD();
            }
            else if(ModoFuncionamiento==1) {
                LeerPermisosPresenciaBD();
            }
            else if(ModoFuncionamiento==2) {
                LeerPermisosAccesosBD(); //Se lee antes que permisos de presencia
                LeerPermisosPresenciaBD();
            }
            else if(ModoFuncionamiento==3) {
                LeerPermisosAccesosBD(); //Se lee antes que permisos de presencia
                LeerPermisosPresenciaBD();
            }
            _IndicePermisoBDProcesar=0;
        }

        public int GetNumPermisosBD() {
            return _PermisoBD.Count();
        }

        /// <summary>
        /// Lets callers report a walk's progress: after n GetNextPermisoBD calls since a rewind, it
        /// returns n.
        /// </summary>
        public int GetIndicePermisosBDProcesar() {
            return _IndicePermisoBDProcesar;
        }

        /// <summary>
        /// Applies the blocked period to every database permission of the person, so both the
        /// fingerprint entry and the card entry are restricted. The log shows dates as yyMMddHHmm,
        /// so 2024-03-05 08:00 appears as 2403050800.
        /// </summary>
        private void AnularPeriodobyIdPersona(int idPersona, DateTime fechaInicio, DateTime fechaFin) {
            foreach(kPermisoBD perm in _PermisoBD.Values.ToList()) {
                if(perm.IdPersona==idPersona) {
                    NotificarEvento(string.Format("Se genera excepcion de BD para Identificador {11}/IdPersona {10}/({0:D2}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}{6:D2}{7:D2}{8:D2}{9:D2})",
                        fechaInicio.Year-2000, fechaInicio.Month, fechaInicio.Day, fechaInicio.Hour, fechaInicio.Minute,
                        fechaFin.Year-2000, fechaFin.Month, fechaFin.Day, fechaFin.Hour, fechaFin.Minute, idPersona, perm.Identificador
                        ));
                    perm.AnularPeriodo(fechaInicio, fechaFin);
                }
            }
        }

        /// <summary>
        /// Turns the reader's allowed windows for today and tomorrow into blocked periods. For each
        /// person it blocks every gap between windows, plus the time before the first window and
        /// after the last one up to the end of tomorrow. Example, person 7 with today 08:00-14:00
        /// and 16:00-20:00: it blocks today 00:00-08:00, 14:00-16:00, and 20:00 to midnight at the
        /// end of tomorrow. People with no windows get no blocked periods here.
        /// </summary>
        public void LeerExcepcionesAccesosBD() {
            using(BDDataContext datBD= new BDDataContext()) {
                int idPerAct = 0;
                DateTime fechaActual = DateTime.Today;
                DateTime fechaHoy = fechaActual;
                // Despite its name, this is two days ahead, at midnight; it is the end of the
                // queried range and of every blocked tail.
                DateTime fechaSigDia = fechaHoy.AddDays(2);
                // Sorting by person, date and start minute keeps each person's windows together
                // and in time order, which the cursor logic below relies on.
                foreach(ACC_LeerPermisosLectorResult excep in datBD.ACC_LeerPermisosLector(Identificador, fechaHoy, fechaSigDia)
                        .OrderBy(o => o.IDPersona).ThenBy(p => p.Fecha).ThenBy(p => p.MinutoInicio)) {
                    // A missing start minute means the window opens at midnight, and a missing end
                    // minute means it runs to the next midnight.
                    int minutoInicio = 0;
                    if(excep.MinutoInicio!=null) {
                        minutoInicio = excep.MinutoInicio.Value;
                    }

                    DateTime fechaDesde = excep.Fecha.Value.Date.AddMinutes(minutoInicio);
                    DateTime fechaHasta = excep.Fecha.Value.Date.AddHours(24);
                    if(excep.MinutoFin!=null) {
                        fechaHasta=excep.Fecha.Value.Date.AddMinutes(excep.MinutoFin.Value);
                    }

                    NotificarEvento(string.Format("IdPersona{10}/Inicio({0:D2}{1:D2}{2:D2}{3:D2}{4:D2})/Fin({5:D2}{6:D2}{7:D2}{8:D2}{9:D2})",
                        fechaDesde.Year-2000, fechaDesde.Month, fechaDesde.Day, fechaDesde.Hour, fechaDesde.Minute,
                        fechaHasta.Year-2000, fechaHasta.Month, fechaHasta.Day, fechaHasta.Hour, fechaHasta.Minute, excep.IDPersona)
                        );

                    // When the person changes, the previous person's remaining time up to the
                    // range end is blocked and the cursor restarts at today's midnight. An
                    // idPerAct of 0 means no person has been seen yet.
                    if(idPerAct!=excep.IDPersona) {
                        if((idPerAct!=0) && (fechaActual<fechaSigDia)) {
                            AnularPeriodobyIdPersona(idPerAct, fechaActual, fechaSigDia);
                        }
                        fechaActual=fechaHoy;
                        idPerAct=excep.IDPersona.Value;
                    }
                    // Overlapping windows leave no gap. fechaActual then moves to the current
                    // window's end only if that is later than the cursor.
                    if(fechaActual<fechaDesde) {
                        AnularPeriodobyIdPersona(idPerAct, fechaActual, fechaDesde);
                    }
                    if(fechaHasta>fechaActual) {
                        fechaActual=fechaHasta;
                    }
                }
                // Blocks the last person's tail. The loop never does this because no later person
                // change follows.
                if(fechaActual<fechaSigDia && idPerAct!=0) {
                    AnularPeriodobyIdPersona(idPerAct, fechaActual, fechaSigDia);
                }
            }
        }

        /// <summary>
        /// Parses a mark frame at fixed offsets: identifier 4-13, date yyMMddHHmmss at 14-25,
        /// origin 26, state 27, and a hex incident code at 28-29. It writes a presence clock-in, an
        /// access record, both or neither, using the cached database permission to find the person.
        /// Any exception is reported, logged and rethrown.
        /// </summary>
        public void GuardarMarcaBD(byte[] marcaje) {
            string identificador = GetString(marcaje, 4, 10);
            string fechaAño = GetString(marcaje, 14, 2);
            string fechaMes = GetString(marcaje, 16, 2);
            string fechaDia = GetString(marcaje, 18, 2);
            string fechaHoras = GetString(marcaje, 20, 2);
            string fechaMinutos = GetString(marcaje, 22, 2);
            string fechaSegundos = GetString(marcaje, 24, 2);
            string origen = GetString(marcaje, 26, 1);
            string estado = GetString(marcaje, 27, 1);
            string codigoIncidencia = GetString(marcaje, 28, 2);
            /*
Estados
	0 permitidoE/O
	1 entrada
	2 salida
	3 permitido E y S
	4 no es hora de entrar
	5 no es hora de salir
	6 tiempo minimo entre marcas
	7 código desconocido
	8 acceso con pin incorrecto
	A Cliente desconocido
	B salida por pulsador
            */
            try {
                // The two-digit year is read as 20yy. A non-numeric or out-of-range field throws
                // and goes to the catch.
                DateTime fechaMarca = new DateTime(2000+int.Parse(fechaAño), int.Parse(fechaMes), int.Parse(fechaDia), int.Parse(fechaHoras), int.Parse(fechaMinutos), int.Parse(fechaSegundos));

                // State 4, and any code outside this list, ends the method without saving
                // anything.
                if(estado!="0" && estado!="1" && estado!="2" && estado!="3" && estado!="5" && estado!="6" && estado!="7" && estado!="8" && estado!="A" && estado!="B") {
                    return;
                }

                // Origin 1 gives presence, 2 gives access, and 3 gives both. Any origin other than
                // these and 0 gives neither, so nothing is written.
                bool creadoPresencia = ((origen=="1" || origen=="3")) ? true : false;
                bool creadoAcceso = ((origen=="2" || origen=="3")) ? true : false;

                // With origin 0 the state decides: state 1 gives only presence, and every other
                // accepted state gives only access.
                if(origen=="0") {
                    if(estado=="1") {
                        creadoPresencia=true;
                        creadoAcceso=false;
                    }
                    else {
                        creadoAcceso=true;
                        creadoPresencia=false;
                    }
                }

                // Identifiers made entirely of F or of 0 are not saved.
                if(identificador=="FFFFFFFFFF") {
                    return;
                }

                if(identificador=="0000000000") {
                    return;
                }

                using(BDDataContext datBD = new BDDataContext()) {
                    // A mark whose identifier is not among the database permissions cannot be
                    // linked to a person, so it is reported instead of saved.
                    if(!_PermisoBD.ContainsKey(identificador)) {
                        _Notificador.Error(_DireccionMAC, _DireccionIP, string.Format("No se ha guardado una marca de {0} por que no se dispone de información ", identificador));
                        return; //Por si acaso no hubiera creado el permiso
                    }
                    int idPersona=_PermisoBD[identificador].IdPersona;

                    // The identification type is 2 for permissions flagged UsarHuella and 1
                    // otherwise.
                    byte tipoIdent;
                    if(_PermisoBD[identificador].UsarHuella) {
                        tipoIdent=2;
                    }
                    else {
                        tipoIdent=1;
                    }

                    if(creadoPresencia) {
                        PREA_Fichaje fichaje = new PREA_Fichaje();
                        fichaje.IDTrabajador=idPersona;
                        fichaje.Fecha=fechaMarca;
                        fichaje.IDRecursoLector=Identificador;
                        using(BDDataContext datBD2 = new BDDataContext()) {
                            // The incident field is hex, while the table code is two decimal
                            // digits, so 0A becomes 10 and 1F becomes 31. Without a matching
                            // incident type the method returns before the access block, so no
                            // access record is written either.
                            string codIncidencia = string.Format("{0:D2}", int.Parse(codigoIncidencia, System.Globalization.NumberStyles.HexNumber));
                            PREA_TipoIncidencia tipoInc = datBD2.PREA_TipoIncidencias.FirstOrDefault(x=>x.Codigo==codIncidencia);
                            if(tipoInc==null) {
                                return;
                            }
                            fichaje.IDTipoIncidencia=tipoInc.ID;
                            fichaje.IDTipoIdentificacion=tipoIdent;
                            // Inserted through the outer context; the inner context is used only
                            // to look up the incident type.
                            datBD.PREA_Fichajes.InsertOnSubmit(fichaje);
                            datBD.SubmitChanges();
                        }
                    }

                    // Submitted separately from the presence clock-in. When both apply, the
                    // presence row is already committed before this insert runs.
                    if(creadoAcceso) {
                        ACC_Acceso acceso = new ACC_Acceso();
                        acceso.IDPersona=idPersona;
                        acceso.Fecha=fechaMarca;
                        acceso.IDRecurso=Identificador;
                        acceso.IDTipoIdentificacion=tipoIdent;
                        // Only states 0, 1, 2 and 3 count as allowed. Refusals map to state 4 for
                        // minimum time between marks (state 6) and to 3 for everything else.
                        acceso.Permitido=(estado=="0" || estado=="1" || estado=="2" || estado=="3");
                        if(acceso.Permitido==true) {
                            acceso.IDTipoEstado=1;
                        }
                        else {
                            if(estado=="6") {
                                acceso.IDTipoEstado=4;
                            }
                            else {
                                acceso.IDTipoEstado=3;
                            }
                        }
                        // The raw identifier reported by the terminal is stored as the access
                        // code.
                        acceso.Codigo=identificador;
                        datBD.ACC_Accesos.InsertOnSubmit(acceso);
                        datBD.SubmitChanges();
                    }
                }
            }
            catch(System.Exception ex) {
                _Notificador.Error(_DireccionMAC, _DireccionIP, "Error al GuardarMarcaje_BD: "+ex.Message);
                PGLog.LogError("Excepcion en kDispositivo.GuardarMarcaje_BD", ex);
                // Rethrown after reporting and logging. GuardarConfiguradoBD and GuardarHuellaBD
                // only log their errors.
                throw ex;
            }
        }
        /// <summary>
        /// Sets the Configurado flag in the device's stored configuration, not the in-memory
        /// property. A device with no configuration is left unchanged without notice, a missing
        /// device is reported, and exceptions are logged and not rethrown.
        /// </summary>
        public void GuardarConfiguradoBD() {
            try {
                using(BDDataContext datBD = new BDDataContext()) {
                    REC_Recurso dispositivo =datBD.REC_Recursos.FirstOrDefault(r => r.ID==Identificador);
                    if(dispositivo!=null) {
                        DispositivoBravero rec = (DispositivoBravero)dispositivo.LeerConfiguracion();
                        if(rec==null) {
                            return;
                        }
                        rec.Configurado=true;
                        dispositivo.EscribirConfiguracion(rec);
                        datBD.SubmitChanges();
                    }
                    else {
                        _Notificador.Error(_DireccionMAC, DireccionIP, "En kDispositivo.GuardarconfiguradoBDno se ha ha encontrado el dispositivo buscado");
                    }
                }
            }
            catch(System.Exception ex) {
                _Notificador.Error(_DireccionMAC, _DireccionIP, "Error en kDispositivo.GuardarConfiguradoBD: "+ex.Message);
                PGLog.LogError("Excepcion en kDispositivo.GuardarConfiguradoBD", ex);
            }            
        }

        /// <summary>
        /// Saves a fingerprint received from the terminal to the person's record, but only when the
        /// cached permission reports none available. Unknown identifiers are ignored, and database
        /// errors are logged without being rethrown.
        /// </summary>
        public void GuardarHuellaBD(string Identificador, byte[] recepcion) {
            if(!_PermisoBD.ContainsKey(Identificador)) {
                return;
            }
            kPermisoBD permiso = _PermisoBD[Identificador];
            if(!permiso.HuellaDisponible) {
                // Drops the first 25 bytes and the last byte of the reply, so a 100-byte reply
                // yields 74 bytes taken from offsets 25 to 98.
                byte[] recep =new byte[recepcion.Length-26];
                for(int x = 0;x<recepcion.Length-26;x++) {
                    recep[x]=recepcion[x+25];
                }

                Notificador.Evento(_DireccionMAC, _DireccionIP, "Se va a guardar una huella en la base de datos");
                Notificador.Recepcion(_DireccionMAC, _DireccionIP, recep);

                try {
                    using(BDDataContext datBD = new BDDataContext()) {
                        KIM_Persona per =datBD.KIM_Personas.FirstOrDefault(x => x.IDPersona==permiso.IdPersona);
                        if(per!=null) {
                            per.DatosHuella=recep;
                            datBD.SubmitChanges();
                        }
                    }
                }
                catch(System.Exception ex) {
                    _Notificador.Error(_DireccionMAC, _DireccionIP, "Error en GuardarHuellaBD: "+ex.Message);
                    PGLog.LogError("Excepcion en kDispositivo.GuardarHuellaBD", ex);
                }
            }
        }

        /// <summary>
        /// Returns the fingerprint data cached when permissions were loaded, not a fresh database
        /// read, and null for unknown identifiers.
        /// </summary>
        public Binary GetHuellaBD(string identificador) {
            if(_PermisoBD.ContainsKey(identificador)) {
                return _PermisoBD[identificador].DatosHuella;
            }
            return null;
        }

        /// <summary>
        /// Moves the state machine one step. A configured, connected device then runs reading
        /// permissions, exceptions (modes 0, 2, 3), incidents and fingerprints, updating
        /// permissions, removals, exceptions (modes 0, 2, 3) and incidents, and saving pending
        /// fingerprints. After that it cycles among download, clock setting, idle and a new update
        /// pass, chosen by elapsed time. Listeners are notified only when the state type changes.
        /// </summary>
        public void CambiarEstado() {
            EstadoDispositivo estadoAnterior = _Estado;
            // No transition is defined from EstadoSinConfigurarCOM, so the device stays there.
            if(_Estado is EstadoSinConfigurarCOM) {

            }
            else if(_Estado is EstadoSinConectar) {
                // Connected and configured leads to reading permissions, connected but not
                // configured to EstadoSinConfigurar, and not connected to a terminal reset, which
                // in turn leads back to EstadoSinConectar.
                if(EstaConectado()) {
                    if(Configurado) {
                        
                        Estado=new EstadoLeyendoPermisosTerminal(this);
                    }
                    else {
                        Estado=new EstadoSinConfigurar(this);
                    }
                }
                else {
                    Estado=new EstadoReseteandoTerminal(this);
                }
            }
            else if(_Estado is EstadoReseteandoTerminal) {
                Estado=new EstadoSinConectar(this);
            }
            else if(_Estado is EstadoSinConfigurar) {
                Estado=new EstadoReseteandoTerminal(this);
            }
            else if(_Estado is EstadoLeyendoPermisosTerminal) {
                if(ModoFuncionamiento==0 || ModoFuncionamiento==2 || ModoFuncionamiento==3) {
                    Estado=new EstadoLeyendoExcepcionesTerminal(this);
                }
                else {
                    Estado=new EstadoLeyendoIncidenciasTerminal(this);
                }
            }
            else if(_Estado is EstadoLeyendoExcepcionesTerminal) {
                Estado=new EstadoLeyendoIncidenciasTerminal(this);
            }
            else if(_Estado is EstadoLeyendoIncidenciasTerminal) {
                Estado=new EstadoLeyendoHuellasTerminal(this);
            }
            else if(_Estado is EstadoLeyendoHuellasTerminal) {
                Estado=new EstadoActualizarPermisosTerminal(this);
            }
            else if(_Estado is EstadoActualizarPermisosTerminal) {
                Estado=new EstadoDandoBajasTerminal(this);
            }
            else if(_Estado is EstadoDandoBajasTerminal) {
                if(ModoFuncionamiento==0 || ModoFuncionamiento==2 || ModoFuncionamiento==3) {
                    Estado=new EstadoActualizarExcepcionesTerminal(this);
                }
                else {
                    Estado=new EstadoActualizarIncidenciasTerminal(this);
                }
            }
            else if(Estado is EstadoActualizarExcepcionesTerminal) {
                Estado=new EstadoActualizarIncidenciasTerminal(this);
            }
            else if(Estado is EstadoActualizarIncidenciasTerminal) {
                Estado=new EstadoGuardandoHuellasPendientesBD(this);
            }
            else if(Estado is EstadoGuardandoHuellasPendientesBD) {
                // Marks the update as complete. Because the download timestamp starts at MinValue,
                // the first pass goes to EstadoDescargandoMarcas. Since the clock timestamp is
                // also at MinValue, the step after that sets the clock.
                _FechaUltimaActualizacion=DateTime.Now;
                if((_FechaUltimaActualizacion-_FechaUltimaDescarga).TotalSeconds>_NumSegundosSinDescargar) {
                    Estado=new EstadoDescargandoMarcas(this);
                }
                else if((_FechaUltimaActualizacion-_FechaUltimaPuestaEnHora).TotalHours>=_NumHorasSinPuestaHora) {
                    Estado=new EstadoPoniendoHoraDispositivo(this);
                }
                else {
                    Estado=new EstadoReposo(this);
                }
            }
            else if(Estado is EstadoPoniendoHoraDispositivo) {
                DateTime fechaActual = DateTime.Now;
                _FechaUltimaPuestaEnHora=fechaActual;
                // After the clock is set, an overdue update comes before a download, and with
                // neither due the device goes idle.
                if((fechaActual-_FechaUltimaActualizacion).TotalSeconds>_NumSegundosSinActualizar) {
                    Estado=new EstadoLeyendoHuellasTerminal(this);
                }
                else if((fechaActual-_FechaUltimaDescarga).TotalSeconds>_NumSegundosSinDescargar) {
                    Estado=new EstadoDescargandoMarcas(this);
                }
                else {
                    Estado=new EstadoReposo(this);
                }
            }
            else if(Estado is EstadoReposo) {
                // From idle the order is update, then download, then clock. When nothing is due,
                // no assignment happens and the device stays idle with no notification.
                DateTime fechaActual = DateTime.Now;
                if((fechaActual-_FechaUltimaActualizacion).TotalSeconds>_NumSegundosSinActualizar) {
                    // A periodic update restarts at EstadoLeyendoHuellasTerminal, skipping the
                    // permission, exception and incident reads done during setup.
                    Estado=new EstadoLeyendoHuellasTerminal(this);
                }
                else if((fechaActual-_FechaUltimaDescarga).TotalSeconds>_NumSegundosSinDescargar) {
                    Estado=new EstadoDescargandoMarcas(this);
                }
                else if((fechaActual-_FechaUltimaPuestaEnHora).TotalHours>=_NumHorasSinPuestaHora) {
                    Estado=new EstadoPoniendoHoraDispositivo(this);
                }
            }
            else if(Estado is EstadoDescargandoMarcas) {
                // Records the download time, then starts an update if one is overdue, else sets
                // the clock if due, else goes idle. With the defaults, a download 400 s after the
                // last update leads to EstadoLeyendoHuellasTerminal.
                _FechaUltimaDescarga=DateTime.Now;
                if((_FechaUltimaDescarga-_FechaUltimaActualizacion).TotalSeconds>_NumSegundosSinActualizar) {
                    Estado=new EstadoLeyendoHuellasTerminal(this);
                }
                else if((_FechaUltimaDescarga-_FechaUltimaPuestaEnHora).TotalHours>=_NumHorasSinPuestaHora) {
                    Estado=new EstadoPoniendoHoraDispositivo(this);
                }
                else {
                    Estado=new EstadoReposo(this);
                }
            }
            // Type names are compared, so replacing a state with a new instance of the same type
            // produces no notification. Entering or leaving idle is framed by an ampersand banner
            // and entering or leaving download by a hash banner, and the idle banner takes
            // precedence.
            if(estadoAnterior.GetType().ToString()!=_Estado.GetType().ToString()) {
                if((_Estado is EstadoReposo) || (estadoAnterior is EstadoReposo)) {
                    Notificador.Separador("&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&");
                    Notificador.Separador("&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&");
                    Notificador.Separador("&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&&");
                }
                else if((_Estado is EstadoDescargandoMarcas) || (estadoAnterior is EstadoDescargandoMarcas)) {
                    Notificador.Separador("####################################");
                    Notificador.Separador("####################################");
                    Notificador.Separador("####################################");
                }
                string texto = string.Format("Se pasa del estado ({0}) al estado({1})", estadoAnterior.GetType().ToString(), _Estado.GetType().ToString());
                Notificador.Evento(DireccionMAC, DireccionIP, texto);
                Notificador.NuevosEstadoDispositivo(Identificador, DireccionMAC, DireccionIP, _Estado.GetType().ToString());
            }
        }

        /// <summary>
        /// Same lookup as GetPermisoTerminal(string): null for identifiers the terminal has not
        /// reported.
        /// </summary>
        public kPermiso GetPermiso(string identificador) {
            if(!_Permiso.ContainsKey(identificador)) {
                return null;
            }
            return _Permiso[identificador];
        }

        public kIncidencia GetIncidencia(int identificador) {
            if(!_Incidencia.ContainsKey(identificador)) {
                return null;
            }
            return _Incidencia[identificador];
        }
        /// <summary>
        /// Lookup by the terminal's identifier. Returns null when the person was not loaded for the
        /// current mode.
        /// </summary>
        public kPermisoBD GetPermisoBD(string identificador) {
            if(!_PermisoBD.ContainsKey(identificador)) {
                return null;
            }
            return _PermisoBD[identificador];
        }
    }
}
