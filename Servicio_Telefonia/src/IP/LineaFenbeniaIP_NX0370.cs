/*
 * Keeps a TCP link to an Ethernet concentrator, parses the length-prefixed frames it sends, and
 * tracks whether the terminal behind it is present on the bus. Actualizar is the periodic step. It
 * connects asynchronously, falls back to UDP discovery by MAC, asks for bus status, sends pings
 * and drains incoming bytes into OnByteEth. OnByteEth passes FSK payload bytes to the
 * ProtocoloTerminal and turns status frames into connection-state changes. Iniciar must run before
 * Actualizar, because Actualizar uses _ControlLineas and _CommTerminal and ends every call with
 * Worker().
 */
using BD;
using PAComun;
using PAComun.ConfiguracionRecursosXML;
using PAComun.ServicioAlarmas;
using PAComun.ServicioTelefonia;
using Protocolo;
using Servicio_Telefonia.Properties;
using System;
using System.Collections.Generic;
using System.Data.Linq.SqlClient;
using System.Linq;
using System.Net.Sockets;

namespace Servicio_Telefonia.IP
{
    partial class LineaFenbeniaIP_NX0370 : LineaFenbeniaIP, IFSK
    {
        /// <summary>
        /// First byte of a frame's payload: TX_BUS prefixes frames this side sends to the bus,
        /// while RX_BUS and ESTADO are the two frame kinds OnByteEth acts on.
        /// </summary>
        const byte NX0370_TX_BUS = 98;
        const byte NX0370_RX_BUS = 100;
        const byte NX0370_ESTADO = 116;
        /// <summary>
        /// Command codes that follow the bus prefix. OnByteEth handles FSK, FSK_LAST and PING;
        /// PonerEnHoraEth sends PONER_HORA; Actualizar sends PING.
        /// </summary>
        const byte COMANDO_FSK = 0xE0;
        const byte COMANDO_FSK_LAST = 0xE1;
        const byte COMANDO_SET_ESTADO = 0xE2;
        const byte COMANDO_SET_SIGUEME = 0xE3;
        const byte COMANDO_CALLME = 0xE4;
        const byte COMANDO_PONER_HORA = 0xE5;
        const byte COMANDO_PING = 0xE6;

        private string _IP;
        private string _Mascara;
        private string _Gateway;
        /// <summary>
        /// TCP port that Actualizar passes to BeginConnect, together with _IP.
        /// </summary>
        private const int _Puerto = 10380;
        private string _Mac;
        private int _ID, _IDTerminalPadre;
        private string _ExtensionPadre;
        /// <summary>
        /// Pending asynchronous connect. While it is non-null, Actualizar only polls IsCompleted
        /// and starts no new attempt.
        /// </summary>
        private IAsyncResult _AsyncConnect;
        public override string IP { get { return _IP; } }
        public override string Extension { get { return _ExtensionPadre; } }
        public override int ID { get { return _ID; } }
        public override int IDTerminalPadre { get { return _IDTerminalPadre; } }
        Guid _GUID;
        public override Guid GUID { get { return _GUID; } }
        public override string TextoEstadoConectado
        {
            get { return _EstadoConexion.ToString(); }
        }
        public override string TextoEstadoDescarga
        {
            get { return _EstadoDescarga.ToString(); }
        }

        public override ATLinea LineaAlarma { get { return _LineaAlarma; } set { _LineaAlarma = value; } }
        public override Guid?IDLlamadaAlarma { get; set; }
        ATLinea _LineaAlarma;
        bool _FinBuffer;
        TcpClient _Conexion;
        /// <summary>
        /// Time the last ping was written, or the last status frame with both presence bits
        /// arrived. A new ping is sent once more than 5 s have passed since this time.
        /// </summary>
        DateTime _UltimoPing = DateTime.Now;
        EstadoConexion _EstadoConexion;
        ATControlLineas _ControlLineas;
        Protocolo.ProtocoloTerminal _CommTerminal;
        /// <summary>
        /// Payload of the frame being assembled. The length prefix is one byte, so a frame holds at
        /// most 255 bytes and always fits in these 512.
        /// </summary>
        byte[] _MensajeEth = new byte[512];
        /// <summary>
        /// Paces the status requests sent in NO_BUS (every 3 s) and the 5 s timeout of the UDP
        /// discovery states.
        /// </summary>
        DateTime _UltimoMsgConexion;
        /// <summary>
        /// Bytes still expected in the current frame. When it is 0, the next received byte is read
        /// as a new length prefix.
        /// </summary>
        int _NBytesEth = 0;
        int _PosEth = 0;
        bool _ResetProtoFinTx = false;
        /// <summary>
        /// Time of the last FSK or ping reply, or of the last loss of the TCP link. After 60 s
        /// without a refresh, Actualizar records one incident and sets it to null, so no further
        /// incident is recorded until it is set again.
        /// </summary>
        DateTime? TiempoDesc;

       
        public string UltimoTelefono { get; set; }
        bool _LlamadaEnCurso;
        DateTime _TiempoEsperandoLlamadas;
        public System.Globalization.CultureInfo Idioma { get; set; }
        /// <summary>
        /// True while the download state belongs to any of the listed phase groups. REPOSO and
        /// every state outside these groups give false, so a new phase state counts only once it is
        /// added here.
        /// </summary>
        public bool Teleprogramando
        {
            get
            {
                if (_EstadoDescarga == EstadoDescarga.INICIARTP
                 || _EstadoDescarga == EstadoDescarga.LLAMANDOTP
                 || _EstadoDescarga == EstadoDescarga.TXTRAMATP
                 || _EstadoDescarga == EstadoDescarga.RXTRAMATP
                 || _EstadoDescarga == EstadoDescarga.ERRORTP)
                    return true;
                if (_EstadoDescarga == EstadoDescarga.INICIAROVL
                 || _EstadoDescarga == EstadoDescarga.LLAMANDOOVL
                 || _EstadoDescarga == EstadoDescarga.TXTRAMAOVL
                 || _EstadoDescarga == EstadoDescarga.RXTRAMAOVL
                 || _EstadoDescarga == EstadoDescarga.TXACTUALIZAROVL
                 || _EstadoDescarga == EstadoDescarga.RXACTUALIZAROVL
                 || _EstadoDescarga == EstadoDescarga.TXVALIDAROVL
                 || _EstadoDescarga == EstadoDescarga.RXVALIDAROVL
                 || _EstadoDescarga == EstadoDescarga.ERROROVL)
                    return true;
                if (_EstadoDescarga == EstadoDescarga.INICIARFW
                 || _EstadoDescarga == EstadoDescarga.LLAMANDOFW
                 || _EstadoDescarga == EstadoDescarga.TXTRAMAFW
                 || _EstadoDescarga == EstadoDescarga.RXTRAMAFW
                 || _EstadoDescarga == EstadoDescarga.TXVALIDARFW
                 || _EstadoDescarga == EstadoDescarga.RXVALIDARFW
                 || _EstadoDescarga == EstadoDescarga.TXACTUALIZARFW
                 || _EstadoDescarga == EstadoDescarga.RXACTUALIZARFW
                 || _EstadoDescarga == EstadoDescarga.ERRORFW)
                    return true;
                if (_EstadoDescarga == EstadoDescarga.INICIARFWPERI
                 || _EstadoDescarga == EstadoDescarga.LLAMANDOFWPERI
                 || _EstadoDescarga == EstadoDescarga.TXTRAMAFWPERI
                 || _EstadoDescarga == EstadoDescarga.RXTRAMAFWPERI
                 || _EstadoDescarga == EstadoDescarga.TXTIPOSPERI
                 || _EstadoDescarga == EstadoDescarga.RXTIPOSPERI
                 || _EstadoDescarga == EstadoDescarga.TXVALIDARFWPERI
                 || _EstadoDescarga == EstadoDescarga.RXVALIDARFWPERI
                 || _EstadoDescarga == EstadoDescarga.TXACTUALIZARFWPERI
                 || _EstadoDescarga == EstadoDescarga.RXACTUALIZARFWPERI
                 || _EstadoDescarga == EstadoDescarga.ERRORFWPERI)
                    return true;
                if (_EstadoDescarga == EstadoDescarga.INICIARDF
                 || _EstadoDescarga == EstadoDescarga.LLAMANDODF
                 || _EstadoDescarga == EstadoDescarga.TXTIPODF
                 || _EstadoDescarga == EstadoDescarga.RXTIPODF
                 || _EstadoDescarga == EstadoDescarga.TXTRAMADF
                 || _EstadoDescarga == EstadoDescarga.RXTRAMADF
                 || _EstadoDescarga == EstadoDescarga.ERRORDF)
                    return true;
                if (_EstadoDescarga == EstadoDescarga.TXTRAMAACCESOS
                 || _EstadoDescarga == EstadoDescarga.RXTRAMAACCESOS)
                    return true;
                if (_EstadoDescarga == EstadoDescarga.TXTRAMAATENCION
                 || _EstadoDescarga == EstadoDescarga.RXTRAMAATENCION)
                    return true;
                if (_EstadoDescarga == EstadoDescarga.INICIARCONSULTA
                 || _EstadoDescarga == EstadoDescarga.LLAMANDOCONSULTA
                 || _EstadoDescarga == EstadoDescarga.TXTRAMACONSULTA
                 || _EstadoDescarga == EstadoDescarga.RXTRAMACONSULTA
                 || _EstadoDescarga == EstadoDescarga.ERRORCONSULTA)
                    return true;
                return false;
            }
        }
        public override bool Reposo
        {
            get { return _EstadoDescarga == EstadoDescarga.REPOSO; }
        }
        public override bool Conectada
        {
            // All three checks are needed: a live TcpClient can still have its terminal off the
            // bus (NO_BUS), and the state can lag a socket the peer has closed.
            get { return _Conexion != null && _Conexion.Connected && _EstadoConexion == EstadoConexion.CONECTADO; }
        }
        public override string Mac { get { return _Mac; } }
        #region Actualizacion de firmware

        EstadoDescarga _EstadoDescarga = EstadoDescarga.REPOSO;
        EstadoDescarga _EstadoTimeout;
        EstadoDescarga? _EstadoVuelta = null;
        EstadoDescarga _EstadoTOutVuelta;
        EstadoDescarga? _EstadoACambiar = null;
        int _TimeoutEstado;
        int _TimeoutVuelta;
        DateTime _TiempoUltimoEstado;
        int _NReintentos = 0;
        const int _MaxReintentos = 5;
        int? _IDAvisoAsociado;
        ATLinea _LineaAsociada;
        private Protocolo.MotivoFinalizacion _Motivo;
        ushort _ModeloTerminal = 1;
        int _EventoActual;
        int _EventosPendientes;
        DateTime _HoraTerminal;
        bool _FinFSKAlTerminar;
        bool _FueraDeHora = false;
        int _IDTerminalProgramando;
        byte[] _Firmware;
        private int _PosicionFW;
        bool _Colgando;
        S19 _S19Updater;
        S19 _S19Firmware;
        bool _EnUpdaterPeri;
        List<TipoPeriferico> _TiposPeri;
        bool _PruebasPendientes = false;
        bool _LeerTodoAlAcabar = false;
        bool _CIUMal = false;
        FlagsRespuesta _FlagsCausa;
        bool _HayTarjeta;
        int _IDPersonaTarjeta;
        RespuestaConsultaTarjeta.ResultadoConsulta _RespuestaCodificacion;
        ushort _VersionTerminal;
        bool _EsAutochk = false;
        bool _TeleprogKeepAlive;
        int _NumTramasEnviadas;
        ConsultarDatoTerminal _ConsultaDatos;
        string _ExtensionConsulta;
        bool _Audio = false;
        bool _VolverAConv = false;
        private ushort _DFPages;
        private ushort _DFPageSize;
        private ushort _DFEraseSize;
        private int _UltimaEscrituraDF;
        private ushort _AccumDF;
        bool _ModoHospital;
        Guid?_ConsultaEsperada;
        Guid?_EjecucionEsperada;
        byte? _NodoEsperado;
        ModoCodificacion _ModoCodificacion;
        ConfiguracionTerminalFenbenia.EstadoConfiguracionAccesos _AccesosAnt, _AccesosNuevo;
        int _TablaActual, _ElemActual;
        EstadoProgramacionAcceso _EstadoProgramacionAcceso;
        bool _TransmitirSoloDif;
        PeticionEscribirElementoAccesos _PeticionAccesosPendiente;
        /// <summary>
        /// Also sets the length of the 12-byte time message built in PonerEnHoraEth.
        /// </summary>
        const int _MaxElemsTrama = 12;
        ConfiguracionTerminalFenbenia.EstadoConfiguracionAccesos.TablaAcceso _TarjetasAtencion;
        DateTime _FechaCambioTarjetas;
        bool _ProgramarAtenciones;
        List<ATControlLineas.Teleprogramacion> _TeleprogsActuales = new List<ATControlLineas.Teleprogramacion>();

        List<OperacionConParams> _AccionesATX = new List<OperacionConParams>();

        /// <summary>
        /// Each instance gets its own GUID, exposed through the GUID property.
        /// </summary>
        public LineaFenbeniaIP_NX0370()
        {
            _GUID = Guid.NewGuid();
        }

        /// <summary>
        /// Stores the addressing and identity values, then reads ModoHospital from the parent
        /// terminal's stored configuration. If the record is missing, or its configuration is not a
        /// Fenbenia terminal configuration, _ModoHospital keeps its current value.
        /// </summary>
        public override void SetParams(string ip, string mac, int id, int idTerminalPadre, string extensionPadre, System.Globalization.CultureInfo idioma, string mascara, string gateway)
        {
            _IP = ip;
            _Mascara = mascara;
            _Gateway = gateway;
            _Mac = mac;
            _ID = id;
            _IDTerminalPadre = idTerminalPadre;
            _ExtensionPadre = extensionPadre;
            Idioma = idioma;
            // Fixed value here, not read from the device or the database.
            _VersionTerminal = 0x117;
            using (BDDataContext db = new BDDataContext())
            {
                var rec = db.REC_Recursos.FirstOrDefault(x => x.ID == _IDTerminalPadre);
                if (rec != null)
                {
                    var cfg = rec.LeerConfiguracion() as Terminal;
                    if (cfg != null)
                    {
                        var cfgfenbenia = cfg.ConfiguracionTerminal as ConfiguracionTerminalFenbenia;
                        if (cfgfenbenia != null)
                        {
                            _ModoHospital = cfgfenbenia.ModoHospital;
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Creates the TcpClient and the ProtocoloTerminal and attaches it to this line. No
        /// connection is made here; the first Actualizar call starts it.
        /// </summary>
        public override void Iniciar(ATControlLineas control)
        {
            _ControlLineas = control;
            _Conexion = new TcpClient();
            _CommTerminal = new ProtocoloTerminal();
            _CommTerminal.Iniciar(this);
            // Escaping is turned off on the protocol object for this link.
            _CommTerminal.EscaparMensaje = false;
        }

        /// <summary>
        /// Closes the stream and the client but leaves _Conexion set, so a later Actualizar works
        /// with a closed client.
        /// </summary>
        public override void Finalizar()
        {
            if (_Conexion != null)
            {
                if (_Conexion.Connected)
                    _Conexion.GetStream().Close();
                _Conexion.Close();
            }
        }


        /// <summary>
        /// Byte-by-byte frame parser. A frame is a count byte N followed by N payload bytes.
        /// Example: 02 62 E6 is a 2-byte frame whose payload is 62 E6. A count of 0 leaves
        /// _NBytesEth at 0, so the next byte is read as a count again and the empty frame is
        /// skipped.
        /// </summary>
        void OnByteEth(byte b)
        {
            // Start of a frame: store its length and restart writing at the beginning of the
            // buffer.
            if (_NBytesEth == 0)
            {
                _NBytesEth = b;
                _PosEth = 0;
                return;
            }
            // The frame is handled only when its last byte arrives. Until then bytes are only
            // stored.
            _MensajeEth[_PosEth++] = b;
            _NBytesEth--;
            if (_NBytesEth == 0)
            {
                byte cmd = _MensajeEth[0];
                switch (cmd)
                {
                    // Bus payload layout: byte 1 is the command, and for FSK data byte 2 is the
                    // starting offset of the data, followed by the data bytes.
                    case NX0370_RX_BUS:
                        cmd = _MensajeEth[1];
                        switch (cmd)
                        {
                            case COMANDO_FSK:
                            case COMANDO_FSK_LAST:
                                // Each data byte goes to the protocol with its own offset,
                                // counting up from byte 2. Example: payload 64 E1 10 AA BB passes
                                // AA at offset 0x10 and BB at 0x11, marking only BB as last. With
                                // COMANDO_FSK no byte is marked last.
                                int ofsAsy = _MensajeEth[2];
                                for (int i = 3; i < _PosEth; i++)
                                {
                                    _CommTerminal.OnEth(_MensajeEth[i], ofsAsy, cmd == COMANDO_FSK_LAST ? i == _PosEth - 1 : false);
                                    ofsAsy++;
                                }
                                TiempoDesc = DateTime.Now;
                                break;
                            case COMANDO_PING:
                                TiempoDesc = DateTime.Now;
                                break;
                        }
                        break;
                    // Status frame: bytes 1 to 4 form a 32-bit little-endian value. Only bits 0x40
                    // and 0x80 are tested, and both must be set for the terminal to count as on
                    // the bus.
                    case NX0370_ESTADO:
                        int est = 0;
                        est |= _MensajeEth[1];
                        est |= _MensajeEth[2] << 8;
                        est |= _MensajeEth[3] << 16;
                        est |= _MensajeEth[4] << 24;
                        if ((est & 0x40) != 0 && (est & 0x80) != 0)
                        {
                            // Leaving NO_BUS for CONECTADO sends the clock to the terminal once,
                            // on each reappearance.
                            if (_EstadoConexion == EstadoConexion.NO_BUS)
                                PonerEnHoraEth();
                            _EstadoConexion = EstadoConexion.CONECTADO;
                            _UltimoPing = DateTime.Now;
                        }
                        else
                        {
                            _EstadoConexion = EstadoConexion.NO_BUS;
                            _UltimoMsgConexion = DateTime.Now;
                        }
                        OnCambioEstado();
                        break;
                }
                // Resets the write position; _NBytesEth is already 0, so the next byte starts a
                // new frame.
                _PosEth = 0;
            }
        }

        /// <summary>
        /// Builds the 12-byte clock message: command, seconds since 1970-01-01 as four
        /// little-endian bytes, hour, minute, second, day, month with weekday, and year as two
        /// little-endian bytes.
        /// </summary>
        private void PonerEnHoraEth()
        {
            DateTime now = DateTime.Now;
            // The seconds are measured from local time, not UTC, and truncated to int.
            int uxTime = (int)(now - new DateTime(1970, 1, 1)).TotalSeconds;
            byte[] msg = new byte[_MaxElemsTrama];
            // DayOfWeek counts Sunday as 0, so Sunday is sent as 7, giving weekdays 1 to 7 from
            // Monday.
            int semana = (int)now.DayOfWeek;
            if (semana == 0)
                semana = 7;
            msg[0] = COMANDO_PONER_HORA;
            msg[1] = (byte)(uxTime & 0xFF);
            msg[2] = (byte)((uxTime >> 8) & 0xFF);
            msg[3] = (byte)((uxTime >> 16) & 0xFF);
            msg[4] = (byte)((uxTime >> 24) & 0xFF);
            msg[5] = (byte)now.Hour;
            msg[6] = (byte)now.Minute;
            msg[7] = (byte)now.Second;
            msg[8] = (byte)now.Day;
            // Month goes in the low nibble and weekday in the high nibble. Example: a Sunday in
            // March gives 3 | (7 << 4) = 0x73.
            msg[9] = (byte)(now.Month | (semana << 4));
            msg[10] = (byte)(now.Year & 0xFF);
            msg[11] = (byte)((now.Year >> 8) & 0xFF);
            EnviarMensaje(msg);
        }

        /// <summary>
        /// Periodic step, run in this order: the 60 s silence check, status requests while in
        /// NO_BUS, the UDP discovery timeout, then either reading and pinging (CONECTADO or NO_BUS)
        /// or the connect logic (NO_CONECTADO). Because the checks run in sequence, a state set
        /// early in a call can start the connect logic later in the same call.
        /// </summary>
        public override void Actualizar()
        {
            // More than 60 s without FSK data or a ping reply means the terminal is treated as
            // gone, even while the TCP link is up.
            if (TiempoDesc.HasValue && (DateTime.Now - TiempoDesc.Value).TotalSeconds > 60)
            {
                using (BDDataContext dbx = new BDDataContext())
                {
                    REC_Recurso r = dbx.REC_Recursos.FirstOrDefault(x => x.ID == _IDTerminalPadre);
                    // The incident is recorded only when a record exists for _IDTerminalPadre.
                    if (r != null)
                    {
                        dbx.REC_CrearNuevaIncidencia(DateTime.Now, r.ID, (int)Incidencia.DesconexionTerminal,
                            Resources.FServicio_Telefonia_Terminal + " " + r.Descripcion + ". " + Resources.LineaFenbenia_NSerie + " " + r.NSerie);
                        dbx.SubmitChanges();
                    }
                    // A silent link is downgraded to NO_BUS rather than closed, so the status
                    // requests below start polling again.
                    if (Conectada)
                    {
                        _EstadoConexion = EstadoConexion.NO_BUS;
                        _UltimoMsgConexion = DateTime.Now;
                        OnCambioEstado();
                    }
                    TiempoDesc = null;
                }
            }
            if (_EstadoConexion == EstadoConexion.NO_BUS)
            {
                if ((DateTime.Now - _UltimoMsgConexion).TotalSeconds > 3)
                {// El terminal no esta en el bus, intentar reconexion
                    // Asks the concentrator for bus status. A status frame in reply is parsed by
                    // OnByteEth and can move the state to CONECTADO.
                    byte[] m = new byte[] { 0x01, 0x72 };
                    try
                    {
                        _Conexion.GetStream().Write(m, 0, m.Length);
                    }
                    catch
                    {
                        // A failed write, including one on a null _Conexion, drops the link to
                        // NO_CONECTADO, and TiempoDesc restarts the 60 s silence timer.
                        if (_Conexion != null)
                        {
                            if (_Conexion.Connected)
                                _Conexion.GetStream().Close();
                            _Conexion.Close();
                        }
                        TiempoDesc = DateTime.Now;
                        _Conexion = null;
                        _EstadoConexion = EstadoConexion.NO_CONECTADO;
                        OnCambioEstado();
                    }
                    // Updated on success and failure alike, so requests stay at least 3 s apart.
                    _UltimoMsgConexion = DateTime.Now;
                }
            }
            if (_EstadoConexion == EstadoConexion.BUSCAR_UDP || _EstadoConexion == EstadoConexion.SET_IP_UDP || _EstadoConexion == EstadoConexion.RESET_UDP)
            {// Timeout por si el terminal que hemos configurado como nuevo no aparece en la red
                // A terminal sought by UDP discovery that does not show up within 5 s sends the
                // state back to NO_CONECTADO, so a new TCP connect is tried.
                if ((DateTime.Now - _UltimoMsgConexion).TotalSeconds > 5)
                {
                    _EstadoConexion = EstadoConexion.NO_CONECTADO;
                    OnCambioEstado();
                }
            }
            if (_EstadoConexion == EstadoConexion.CONECTADO || _EstadoConexion == EstadoConexion.NO_BUS)
            {// Tenemos conexion con el concentrador Ethernet
                if (_Conexion != null && _Conexion.Connected)
                {
                    NetworkStream ns = _Conexion.GetStream();
                    try
                    { // Leer bytes
                        // Drains every byte already buffered, without blocking. Partial frames
                        // carry over between calls in _NBytesEth and _PosEth.
                        while (ns.DataAvailable)
                        {
                            int bl = ns.ReadByte();
                            if (bl != -1)
                                OnByteEth((byte)bl);
                            else
                            {
                                // ReadByte returns -1 when the peer has closed the stream, so the
                                // link is torn down and the read loop ends.
                                if (_Conexion != null)
                                {
                                    if (_Conexion.Connected)
                                        _Conexion.GetStream().Close();
                                    _Conexion.Close();
                                }
                                _Conexion = null;
                                TiempoDesc = DateTime.Now;
                                _EstadoConexion = EstadoConexion.NO_CONECTADO;
                                OnDesconexion();
                                OnCambioEstado();
                                break;
                            }
                        }
                    }
                    catch
                    {
                        // Read errors, unlike the write-failure paths, also call OnDesconexion
                        // before the state change.
                        if (_Conexion != null)
                        {
                            if (_Conexion.Connected)
                                _Conexion.GetStream().Close();
                            _Conexion.Close();
                        }
                        TiempoDesc = DateTime.Now;
                        _Conexion = null;
                        _EstadoConexion = EstadoConexion.NO_CONECTADO;
                        OnDesconexion();
                        OnCambioEstado();
                    }
                    // Because status frames also refresh _UltimoPing, a ping goes out only after 5
                    // s without either.
                    if ((DateTime.Now - _UltimoPing).TotalSeconds > 5)
                    { // Enviar Ping
                        // A 2-byte frame: the count byte, then the bus prefix and the ping
                        // command.
                        byte[] m = new byte[] { 0x02, NX0370_TX_BUS, COMANDO_PING };
                        try
                        {
                            ns.Write(m, 0, m.Length);
                            _UltimoPing = DateTime.Now;
                        }
                        catch
                        {
                            if (_Conexion != null)
                            {
                                if (_Conexion.Connected)
                                    _Conexion.GetStream().Close();
                                _Conexion.Close();
                            }
                            TiempoDesc = DateTime.Now;
                            _Conexion = null;
                            _EstadoConexion = EstadoConexion.NO_CONECTADO;
                            OnCambioEstado();
                        }
                    }
                }
            }
            else if (_EstadoConexion == EstadoConexion.NO_CONECTADO)
            {// Buscar terminal
                // Connect is done by polling: one call starts BeginConnect, later calls check
                // IsCompleted and finish it.
                if (_AsyncConnect != null)
                {
                    if (_AsyncConnect.IsCompleted)
                    {
                        try
                        {
                            // EndConnect rethrows any connect error, which leads to the discovery
                            // branch below.
                            _Conexion.EndConnect(_AsyncConnect);
                            // Clears any half-read frame left from an earlier connection so the
                            // first byte on the new link is read as a length prefix.
                            _NBytesEth = 0;
                            _PosEth = 0;
                            _EstadoConexion = EstadoConexion.NO_BUS;
                        }
                        catch
                        {
                            if (_Conexion != null)
                                _Conexion.Close();
                            _Conexion = null;
                            // Failed TCP connect: the concentrator is sought by MAC through UDP
                            // discovery, and the 5 s timeout above returns the state to
                            // NO_CONECTADO if nothing answers.
                            _EstadoConexion = EstadoConexion.BUSCAR_UDP;
                            _UltimoMsgConexion = DateTime.Now;
                            _ControlLineas.DiscoverUDP(_Mac);
                        }
                        _AsyncConnect = null;
                        OnCambioEstado();
                    }
                }
                else
                {// Iniciar una conexión asíncrona
                    try
                    {
                        if (_Conexion == null)
                            _Conexion = new TcpClient();
                        // The line itself is passed as the async state object; completion is
                        // checked by polling, not through a callback.
                        _AsyncConnect = _Conexion.BeginConnect(_IP, _Puerto, null, this);
                    }
                    catch
                    {
                        // If BeginConnect throws immediately, the state stays NO_CONECTADO and the
                        // next Actualizar call tries again with a new TcpClient.
                        _AsyncConnect = null;
                        if (_Conexion != null)
                            _Conexion.Close();
                        _Conexion = null;
                        _EstadoConexion = EstadoConexion.NO_CONECTADO;
                    }
                }
            }
            // Runs after connection handling on every call, whatever the connection state.
            Worker();
        }
    }
}
