using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PGNucleo;
using Servicio_IntegracionRoamAlert.Interfaces;
using System.Text;
using static Servicio_IntegracionRoamAlert.FServicioRoamAlert;

namespace Servicio_IntegracionRoamAlert
{
    public partial class BusRoamAlert
    {
        /// <summary>
        /// Holds the state of one bus node: its identity (NumSerie, Tipo), its bus address, its
        /// place in the enrolment state machine, its health as reported upward, its per-type
        /// settings and its message counters; the poll loop reads and changes these fields on every
        /// step.
        /// </summary>
        public class Receiver
        {
            /// <summary>
            /// Enrolment states used by ActualizarReceiver and ProcesarBufferRecepcion. INICIAL
            /// gets an address and moves straight to TEST; a TEST node is sent a test message at
            /// most every 5 seconds until it answers with function code 4 and a matching address,
            /// which moves it to ENROLADO. After more than 10 missed replies, a node other than
            /// SATELITE drops back to TEST.
            /// </summary>
            public enum EstadoReceiver
            {
                INICIAL,
                TEST,
                ENROLADO
            }
            /// <summary>
            /// Health reported through INotificacion.ActualizarEstadoReceiver. CORRECTO follows a
            /// valid test reply or, for a WTR, a two-part code heard through another node. ERROR
            /// follows more than 10 missed replies, or 70 minutes of silence for a WTR. INICIAL is
            /// set when a node is added and every 20 seconds while the port is being reopened.
            /// </summary>
            public enum EstadoError
            {
                INICIAL, CORRECTO, ERROR
            }
            /// <summary>
            /// The type is worked out from the serial number in AnadirReceiver and is always
            /// compared by equality. DOORCONTROLLER has value 0, so it is also the default for any
            /// serial that matches none of the prefixes.
            /// </summary>
            [Flags]
            public enum TipoReceiver
            {
                DOORCONTROLLER = 0,
                RECEIVER = 1,
                SATELITE = 2,
                WTR = 3,
                NX0360 = 4,
                NX0362 = 5,
                NX0950 = 6,
                UHF = 7
            }

            /// <summary>
            /// Bypass states of an NX0360. ESPERAENTRADA starts when the bypass input bit is
            /// cleared, and the first tag seen afterwards moves the node to DENTRO. Both states
            /// hide tags. On each data message ESPERAENTRADA expires after SegundosBypass seconds
            /// and DENTRO after 90 seconds, returning to NO_BYPASS.
            /// </summary>
            public enum EstadoBypass
            {
                NO_BYPASS,
                ESPERAENTRADA,
                DENTRO
            }

            public TipoReceiver Tipo { get; set; }
            /// <summary>
            /// Serial number of the node. Bits 20-23 (and bits 16-23 for SATELITE) choose Tipo, and
            /// X6 formatting prints it in logs as six upper-case hex digits.
            /// </summary>
            public UInt32 NumSerie { get; set; }
            /// <summary>
            /// Bus address. 0 means none is assigned yet; ActualizarReceiver picks a free value
            /// from 2 to 254, and a test reply may overwrite it with the address the node reports.
            /// </summary>
            public byte Direccion { get; set; }
            public EstadoReceiver Estado { get; set; }

            /// <summary>
            /// Time of the last test message or last sign of life. It drives the 5-second test
            /// interval and the 70-minute WTR timeout, and starts as the creation time.
            /// </summary>
            private DateTime _TiempoTest = DateTime.Now;
            public DateTime TiempoTest
            {
                get { return _TiempoTest; }
            }

            /// <summary>
            /// Set to 255 when a node is added and incremented after each processed frame; being a
            /// byte, the first increment wraps it to 0.
            /// </summary>
            public byte CntMensajeRecv { get; set; }

            private EstadoError _Funcionando;
            public EstadoError Funcionando
            {
                get { return _Funcionando; }
            }

            /// <summary>
            /// Consecutive polls without a reply. Any frame that passes the checksum resets it to
            /// 0, and a value above 10 puts the node into ERROR.
            /// </summary>
            public int CuentaMalos { get; set; }

            /// <summary>
            /// Bus position of a WTR. It is set by SetDireccionWTR or learned from the position
            /// field of a two-part code in ProcesarTagWTR, and ProcesarTagWTR looks it up to credit
            /// unknown codes to a WTR.
            /// </summary>
            public byte DireccionWTR { get; set; }
            /// <summary>
            /// First half of a two-part WTR code, with TiempoAccum as its arrival time; a second
            /// half is combined with it only if it arrives less than 3 seconds later.
            /// </summary>
            public UInt32 Accum2Partes { get; set; }
            /// <summary>
            /// Time this node was last polled. The loop skips a node polled less than 100 ms
            /// before, and during a port reopen it uses this time to reset health every 20 seconds.
            /// </summary>
            public DateTime TiempoEnvio { get; set; }
            public DateTime TiempoAccum { get; set; }

            public UInt32? ReceiverMaster { get; set; }

            /// <summary>
            /// NX0360 door sensor. EntradaSensorPuerta is a 1-based bit number in frame byte 5:
            /// input 3 tests mask 0x04, and a clear bit hides detected tags.
            /// </summary>
            public Boolean UsarSensorPuerta { get; set; }
            public int EntradaSensorPuerta { get; set; }

            /// <summary>
            /// NX0360 auxiliary light. SalidaLuzAuxiliar is 1-based and is passed to
            /// ActivarReleNX0360 minus one each time a tag is detected.
            /// </summary>
            public Boolean ActivarLuzAuxiliar { get; set; }
            public int SalidaLuzAuxiliar { get; set; }

            /// <summary>
            /// NX0360 bypass. EntradaBypass is a 1-based bit number checked in I/O status entries,
            /// and SegundosBypass limits how long ESPERAENTRADA lasts.
            /// </summary>
            public Boolean UtilizarBypass { get; set; }
            public int EntradaBypass { get; set; }
            public int SegundosBypass { get; set; }
            public DateTime TUltimoBypass { get; set; }
            public EstadoBypass Bypass { get; set; }

            /// <summary>
            /// Rolling frame counters. Both are reset to 0 once MensajesRecibidos reaches 300, so
            /// they cover at most the last 300 frames; the error count rises on checksum and
            /// decoding failures.
            /// </summary>
            public UInt32 MensajesRecibidos { get; set; }
            public UInt32 MensajesRecibidosError { get; set; }

            /// <summary>
            /// For a freshly enrolled node the first reply is only counted in
            /// BytesRecibidosInicialización, not parsed. When that poll times out with at least one
            /// byte counted, the node is acknowledged and this flag is set, so later replies are
            /// parsed normally.
            /// </summary>
            public Boolean PrimerMensajeProcesado { get; set; }
            public int BytesRecibidosInicialización { get; set; }

            /// <summary>
            /// Firmware packed as version &lt;&lt; 8 | subversion, so version 2 and subversion 5
            /// give 0x0205.
            /// </summary>
            public UInt32 VersionFirmware { get; set; }

            public int IDRecurso { get; set; }

            /// <summary>
            /// One-shot read requests for an NX0950. They are set whenever the node is marked
            /// CORRECTO and cleared when the matching answer arrives; ActualizarReceiver asks for
            /// firmware first, then bus voltage, and only then for normal data.
            /// </summary>
            public Boolean LeerVersionFW { get; set; }
            public Boolean LeerTensionBus { get; set; }

            /// <summary>
            /// Stores the health state and notifies it on every call, even if it is unchanged. For
            /// an NX0950, each switch to CORRECTO (which follows every good test reply) re-queues
            /// both reads.
            /// </summary>
            public void SetEstadoError( EstadoError estado, INotificacion interfaz )
            {
                _Funcionando = estado;
                interfaz.ActualizarEstadoReceiver( NumSerie, estado );

                if (estado == EstadoError.CORRECTO)
                {
                    switch (Tipo)
                    {
                        case TipoReceiver.NX0950:
                            LeerTensionBus = true;
                            LeerVersionFW = true;
                            break;
                    }
                }
            }

            public void SetTiempoTest(INotificacion interfaz)
            {
                _TiempoTest = DateTime.Now;
                // Throttles notifications: the time is always stored but only reported when the
                // seconds are 0, 15, 30 or 45, so 10:00:30 is reported and 10:00:31 is not.
                if( ( _TiempoTest.Second % 15 ) == 0 ) interfaz.ActualizarTiempoTest(NumSerie, _TiempoTest);
            }

            /// <summary>
            /// Clears the pending voltage request and forwards the raw byte from the frame without
            /// scaling.
            /// </summary>
            public void SetTensionBus( byte valor, INotificacion interfaz )
            {
                LeerTensionBus = false;
                interfaz.SetTensionBus(NumSerie, valor);
            }

            public void SetVersionFW(byte version, byte subversion, INotificacion interfaz)
            {
                LeerVersionFW = false;
                // Example: version 3 and subversion 1 give (3 << 8) | 1 = 0x0301 = 769.
                VersionFirmware = ((UInt32)version << 8) | subversion;
                interfaz.SetVersionFW(NumSerie, version, subversion);
            }
        }

        public partial class PotenciaRecibida
        {
            /// <summary>
            /// Serial of the receiver or antenna that heard the tag; in multi-antenna frames it
            /// comes from the antenna table of that frame.
            /// </summary>
            public UInt32 Receiver { get; set; }
            /// <summary>
            /// Signal strength byte. Detections that carry no strength are given the fixed value
            /// 144.
            /// </summary>
            public byte RSSI { get; set; }

            public PotenciaRecibida( UInt32 numSerie, byte rssi )
            {
                Receiver = numSerie;
                RSSI = rssi;
            }
        }

        /// <summary>
        /// Accumulated state of one tag in _TagsRecibidos: it is built from detections, read by
        /// DarEstadoTags and marked with MarcarTagProcesado.
        /// </summary>
        public class TagRecibido
        {
            /// <summary>
            /// Button pressed. Once set on an unprocessed entry, it stays set until the entry is
            /// replaced.
            /// </summary>
            public Boolean Pulsado { get; set; }
            public UInt32 Tag { get; set; }
            /// <summary>
            /// Set when the entry is created, so it is the time of the first detection since the
            /// last processing rather than of the latest one.
            /// </summary>
            public DateTime UltimaRecepcion { get; set; }
            /// <summary>
            /// Set by MarcarTagProcesado. A new detection of a processed tag replaces the entry
            /// instead of merging into it.
            /// </summary>
            public Boolean Procesado { get; set; }

            /// <summary>
            /// One reading per receiver; ProcesarTagRecibido overwrites the RSSI of a receiver
            /// already present instead of adding a second entry.
            /// </summary>
            public List<PotenciaRecibida> PotenciasRecibidas { get; set; } = new List<PotenciaRecibida>();

            public Boolean BateriaBaja { get; set; }

            /// <summary>
            /// Set when bit 19 of a detection from an NX036x node is set; the bit is removed from
            /// Tag afterwards.
            /// </summary>
            public Boolean TagV2 { get; set; }

            /// <summary>
            /// Returns a new object with a new list, but the PotenciaRecibida objects inside are
            /// the same instances, so later RSSI overwrites on the stored tag also show in the
            /// copy.
            /// </summary>
            public TagRecibido Copiar()
            {
                TagRecibido tag = new TagRecibido { Pulsado = Pulsado, Tag = Tag, UltimaRecepcion = UltimaRecepcion, Procesado = Procesado, BateriaBaja = BateriaBaja, TagV2 = TagV2 };
                tag.PotenciasRecibidas.AddRange( PotenciasRecibidas );
                return tag;
            }
        }

        /// <summary>
        /// Consumer of all notifications and log lines; it is set in IniciarProtocolo and used
        /// without a null check by most paths.
        /// </summary>
        private INotificacion _Interface = null;
        /// <summary>
        /// Serial port; Reabrir sets it to null and Actualizacion replaces it when the port is
        /// reopened.
        /// </summary>
        private MiSerialPort _Puerto = null;
        private Thread _ThreadActualizacion;
        /// <summary>
        /// Exit flag polled at the top of each loop pass; FinalizarProtocolo sets it.
        /// </summary>
        private Boolean _Salir;

        /// <summary>
        /// Unescaped frame without the 0x01 start byte. Index 0 holds the index of the last byte,
        /// index 1 the function code in its low 6 bits and index 2 the sender's address.
        /// </summary>
        private Byte[] _BufferRecepcion = new Byte[512];
        /// <summary>
        /// Raw bytes of the current frame, including the start byte and escape bytes, kept only for
        /// log dumps.
        /// </summary>
        private byte[] _BufferRecepcionOriginal = new byte[4096];
        /// <summary>
        /// Next write position in _BufferRecepcion; CabeceraError also uses it as the dump length.
        /// </summary>
        private int _PosBuffer;
        private int _PosBufferOriginal;
        private int _PosBufferExcedente;
        /// <summary>
        /// Bytes that arrive outside a frame, up to 4096; the position is reset after each complete
        /// frame.
        /// </summary>
        private byte[] _BufferRecepcionExcedente = new byte[4096];

        /// <summary>
        /// Sequence byte passed to each message builder and incremented after each send, wrapping
        /// from 255 to 0.
        /// </summary>
        private byte _CntMensajeEnv;
        /// <summary>
        /// Index in _Receivers of the node being polled or awaited. It reaching Count ends a round;
        /// EliminarReceiver resets it to 0 because removal shifts the indexes.
        /// </summary>
        private byte _ReceiverActual;

        /// <summary>
        /// True from a poll that expects a reply until the frame is complete or the timeout passes.
        /// </summary>
        private Boolean _EsperandoRespuesta;
        /// <summary>
        /// Time of the last write, used as the start of the reply timeout.
        /// </summary>
        private DateTime _TiempoEnvio;

        /// <summary>
        /// Set while the port has failed and is waiting to be reopened; _UltimoIntentoReopen holds
        /// the time of the last attempt.
        /// </summary>
        private Boolean _Reopen;
        private DateTime _UltimoIntentoReopen;
        private string _NombrePuerto;

        // Lista de Tags que han aparecido en el campo en esta vuelta
        private Dictionary<UInt32, Boolean> _TagsEnCampo = new Dictionary<UInt32, Boolean>();
        // Lista de Tags que han pulsado botones en esta vuelta
        private Dictionary<UInt32, Boolean> _TagsBotones = new Dictionary<UInt32, Boolean>();

        /// <summary>
        /// The list doubles as its own lock object, and Actualizacion holds that lock for a whole
        /// poll step.
        /// </summary>
        List<Receiver> _Receivers;
        List<TagRecibido> _TagsRecibidos;

        private BD.BDDataContext dc = new BD.BDDataContext();

        /// <summary>
        /// Upper-case codes loaded from the database. Detected tags are formatted with X6, which is
        /// also upper case, so the two compare directly; codes not in the list are logged as
        /// unknown but still processed.
        /// </summary>
        private List<string> _ListaTags = new List<string>();    // Lista de tags a listar aunque no exista en el sistema

        /// <summary>
        /// Durations of the last rounds, at most 50, guarded by _ObjetoLockable.
        /// </summary>
        private List<double> _ListaTiemposMedios = new List<double>();
        private Object _ObjetoLockable = new Object();
        /// <summary>
        /// Name of the port, with " (Error)" appended while a reopen is pending.
        /// </summary>
        public String Puerto
        {
            get
            {
                if (_Reopen)
                    return _NombrePuerto + " (Error)";
                else
                    return _NombrePuerto;
            }
        }

        /// <summary>
        /// Tries three times to open the port, one second apart. If all fail it returns false
        /// before the lists or the thread exist; otherwise it starts polling and then fills the tag
        /// list from the database.
        /// </summary>
        public bool IniciarProtocolo(string puerto, INotificacion intf)
        {
            // Actualizar la lista de tags en cada sincronización del servicio
            _ListaTags.Clear();

            _Interface = intf;
            _Puerto = Comunicacion.CrearSerialPort(puerto);
            _NombrePuerto = puerto;
            int i = 0;
            // i only reaches 3 if every attempt threw; a successful open breaks out with i at the
            // index of that attempt.
            for (; i < 3; i++)
            {
                try
                {
                    _Puerto.Open();
                }
                catch (Exception ex)
                {
                    Thread.Sleep(1000);
                    continue;
                }
                break;
            }
            if (i == 3)
                return false;

            // The lists are created before the thread starts because Actualizacion reads them from
            // its first pass.
            _Receivers = new List<Receiver>();
            _TagsRecibidos = new List<TagRecibido>();

            _Salir = false;
            _ThreadActualizacion = new Thread(Actualizacion);
            _ThreadActualizacion.Start();

            // Codes are upper-cased so that they match X6-formatted tag numbers.
            _ListaTags.AddRange(dc.VREC_CodigoRecursos.Where(x => x.IDTipoRecurso == -100  /* WTI */ || 
                                                                  x.IDTipoRecurso == -102 /* Badge */ || 
                                                                  x.IDTipoRecurso == -101 /* WTR */ ||
                                                                  x.IDTipoRecurso == -84  /* Tag Activo 6 bits */ ||
                                                                  x.IDTipoRecurso == -85  /* Tag Activo 19 bits */ ).Select(x => x.Codigo.ToUpper()));
            _ListaTags.Add("A018DC");
            return true;
        }

        /// <summary>
        /// Sets the exit flag, waits up to one second for the loop to end and then aborts the
        /// thread; the loop catches ThreadAbortException. Errors while closing the port are
        /// ignored.
        /// </summary>
        public void FinalizarProtocolo()
        {
            _Salir = true;
            _ThreadActualizacion.Join(1000);
            _ThreadActualizacion.Abort();
            try
            {
                if (_Puerto != null)
                {
                    _Puerto.Close();
                    _Puerto.Dispose();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Closes and drops the port and enters reopen mode. The attempt time is stamped only on
        /// entry, so further failures before the reopen succeeds do not push the next attempt back.
        /// </summary>
        void Reabrir()
        {
            try
            {
                if (_Puerto != null)
                {
                    _Puerto.Close();
                    _Puerto.Dispose();
                    _Puerto = null;
                }
            }
            catch
            {
            }
            if (!_Reopen)
            {
                _Reopen = true;
                _UltimoIntentoReopen = DateTime.Now;
            }
        }

        /// <summary>
        /// Adds a node and returns its derived type. SATELITE is tested first because its 0x62
        /// prefix would also match the 0x6 prefix. A node whose serial matches a prefix keeps the
        /// default Estado INICIAL and gets an address on its next poll; one whose serial matches
        /// none is left as DOORCONTROLLER in TEST.
        /// </summary>
        public Receiver.TipoReceiver AnadirReceiver( int idRecurso, UInt32 numSerie, Boolean esNX0950 )
        {
            lock (_Receivers)
            {
                Receiver receiver = new Receiver();

                // Address 0 makes ActualizarReceiver search for a free one.
                receiver.Direccion = 0;
                receiver.NumSerie = numSerie;
                receiver.CntMensajeRecv = 255;
                // Runs before Tipo is set, so only the INICIAL notification takes effect here.
                receiver.SetEstadoError(Receiver.EstadoError.INICIAL, _Interface);

                // Example: 0x62ABCD & 0xFF0000 = 0x620000 gives SATELITE; 0x61ABCD & 0xF00000 =
                // 0x600000 gives NX0950 or RECEIVER depending on esNX0950; 0x81ABCD gives WTR.
                if ((numSerie & 0xFF0000) == 0x620000)
                    receiver.Tipo = Receiver.TipoReceiver.SATELITE;
                else
                    if ((numSerie & 0xF00000) == 0x600000)
                    if (esNX0950)
                        receiver.Tipo = Receiver.TipoReceiver.NX0950;
                    else
                        receiver.Tipo = Receiver.TipoReceiver.RECEIVER;
                else
                    if ((numSerie & 0xF00000) == 0x100000)
                    receiver.Tipo = Receiver.TipoReceiver.DOORCONTROLLER;
                else
                    if ((numSerie & 0xF00000) == 0x800000)
                    receiver.Tipo = Receiver.TipoReceiver.WTR;
                else
                    if ((numSerie & 0xF00000) == 0x300000)
                    receiver.Tipo = Receiver.TipoReceiver.NX0360;
                else
                    if ((numSerie & 0xF00000) == 0x500000)
                    receiver.Tipo = Receiver.TipoReceiver.NX0362;
                else
                    receiver.Estado = Receiver.EstadoReceiver.TEST;

                receiver.IDRecurso = idRecurso;

                // No check is made for a serial that is already listed; lookups by serial
                // elsewhere use FirstOrDefault and therefore find the earlier entry.
                _Receivers.Add(receiver);

                return receiver.Tipo;
            }
        }


        /// <summary>
        /// Ignores unknown serials. Putting a WTR in INICIAL means it is never polled and only
        /// watched for the 70-minute silence timeout, which SetTiempoTest restarts here.
        /// </summary>
        public void SetDireccionWTR(UInt32 numSerie, byte direccion, UInt32? receiverMaster)
        {
            lock(_Receivers)
            {
                Receiver receiver = _Receivers.FirstOrDefault(x => x.NumSerie == numSerie);
                if (receiver != null)
                {
                    receiver.DireccionWTR = direccion;
                    receiver.Estado = Receiver.EstadoReceiver.INICIAL;
                    receiver.SetTiempoTest(_Interface);
                    receiver.ReceiverMaster = receiverMaster;
                }
            }
        }

        /// <summary>
        /// Stores NX0360 settings under the list lock and clears any bypass in progress; unknown
        /// serials are ignored.
        /// </summary>
        public void SetParamsNX0360(UInt32 numSerie, Boolean usarSensorPuerta, int entradaSensor, Boolean activarLuzAuxiliar, int salidaLuzAuxiliar, Boolean utilizarBypass, int entradaBypass, int segundosBypass)
        {
            lock (_Receivers)
            {
                Receiver receiver = _Receivers.FirstOrDefault(x => x.NumSerie == numSerie);
                if (receiver != null)
                {
                    receiver.UsarSensorPuerta = usarSensorPuerta;
                    receiver.EntradaSensorPuerta = entradaSensor;
                    receiver.ActivarLuzAuxiliar = activarLuzAuxiliar;
                    receiver.SalidaLuzAuxiliar = salidaLuzAuxiliar;

                    receiver.UtilizarBypass = utilizarBypass;
                    receiver.EntradaBypass = entradaBypass;
                    receiver.SegundosBypass = segundosBypass;
                    receiver.Bypass = Receiver.EstadoBypass.NO_BYPASS;
                }
            }
        }

        /// <summary>
        /// When the serial is found, polling restarts from index 0 and any wait for a reply is
        /// dropped, since removing an entry shifts the indexes of the others.
        /// </summary>
        public void EliminarReceiver(UInt32 numSerie)
        {
            lock (_Receivers)
            {
                Receiver receiver = _Receivers.FirstOrDefault(x => x.NumSerie == numSerie);
                if (receiver != null)
                {
                    _ReceiverActual = 0;
                    _EsperandoRespuesta = false;
                    _Receivers.Remove(receiver);
                }
            }
        }

        /// <summary>
        /// Each relay command uses the current sequence byte and the node's bus address, and then
        /// advances the counter.
        /// </summary>
        internal void ActivarReleDoorController(Receiver controller)
        {
            var msg = Mensajes.MensajeActivarReleDoorController(_CntMensajeEnv, controller.Direccion);
            EnviarMensaje(msg);
            _CntMensajeEnv++;
        }

        internal void ActivarReleNX0360(Receiver controller, int nSalida)
        {
            var msg = Mensajes.MensajeActivarReleNX0360(_CntMensajeEnv, controller.Direccion, nSalida);
            EnviarMensaje(msg);
            _CntMensajeEnv++;
        }

        internal void DesactivarReleNX0360(Receiver controller, int nSalida)
        {
            var msg = Mensajes.MensajeDesactivarReleNX0360(_CntMensajeEnv, controller.Direccion, nSalida);
            EnviarMensaje(msg);
            _CntMensajeEnv++;
        }

        /// <summary>
        /// Discards unread input before writing, so stale bytes are not mistaken for the reply.
        /// _TiempoEnvio starts the reply timeout, and a failure puts the bus into reopen mode;
        /// callers still advance the counter after a failed write.
        /// </summary>
        void EnviarMensaje(byte[] mensaje)
        {
            try
            {
                _Puerto.ReadExisting();

                var bufferTransmision = Comunicacion.PrepararMensaje(mensaje);
                _Puerto.Write(bufferTransmision, 0, bufferTransmision.Length);
                _TiempoEnvio = DateTime.Now;
            }
            catch (Exception ex)
            {
                Reabrir();
            }
        }

        /// <summary>
        /// Chooses and sends the next message for one node according to Estado. It sets
        /// _EsperandoRespuesta only when a reply is expected; when the flag stays false the caller
        /// moves straight to the next node.
        /// </summary>
        void ActualizarReceiver( Receiver receiver )
        {
            {
                switch (receiver.Estado)
                {
                    case Receiver.EstadoReceiver.INICIAL:
                        if (receiver.Tipo != Receiver.TipoReceiver.WTR)
                        {
                            // Buscar la primera dirección libre
                            if (receiver.Direccion == 0)
                            {
                                byte i;
                                // Finds the lowest address from 2 to 254 that no node uses: with 2
                                // and 3 taken, it picks 4. If all are taken, i ends at 255,
                                // nothing is sent and the node stays in INICIAL.
                                for (i = 2; i < 255; i++)
                                    if (!_Receivers.Exists(x => x.Direccion == i))
                                    {
                                        receiver.Direccion = i;
                                        break;
                                    }
                                if (i == 255) break;
                            }

                            var msg = Mensajes.MensajeAsignarDireccion(receiver.NumSerie, _CntMensajeEnv, receiver.Direccion);

                            EnviarMensaje(msg);

                            _CntMensajeEnv++;

                            // The address assignment is not acknowledged; the node moves to TEST
                            // at once, and the TEST poll confirms the address.
                            receiver.Estado = Receiver.EstadoReceiver.TEST;
                            _EsperandoRespuesta = false;

                        }
                        else
                        {
                            // A WTR is never polled directly. It is only heard through other
                            // nodes' frames, so 70 minutes without contact marks it ERROR.
                            if ((DateTime.Now - receiver.TiempoTest).TotalMinutes > 70)
                                receiver.SetEstadoError(Receiver.EstadoError.ERROR, _Interface);
                            _EsperandoRespuesta = false;
                        }
                        break;
                    case Receiver.EstadoReceiver.TEST:
                        // Test messages go out at most every 5 seconds per node; in between the
                        // node is skipped without waiting.
                        if ((DateTime.Now - receiver.TiempoTest).TotalSeconds > 5)
                        {
                            var msg = Mensajes.MensajeTestNode(receiver.NumSerie, _CntMensajeEnv);
                            EnviarMensaje(msg);
                            receiver.SetTiempoTest(_Interface);
                            _CntMensajeEnv++;
                            _EsperandoRespuesta = true;
                        }
                        else
                        {
                            _EsperandoRespuesta = false;
                        }
                        break;
                    case Receiver.EstadoReceiver.ENROLADO:
                        // For an NX0950 a pending firmware read comes first, then a pending
                        // voltage read, and otherwise a normal data request; the counter advances
                        // even though the voltage builder does not take it.
                        if( receiver.Tipo == Receiver.TipoReceiver.NX0950 )
                        {
                            byte[] msg;
                            if( receiver.LeerVersionFW )
                            {
                                msg = Mensajes.MensajeLeerConfigNX0950(_CntMensajeEnv, receiver.Direccion);
                            }
                            else if( receiver.LeerTensionBus )
                            {
                                msg = Mensajes.MensajeGetTensionBusNX0950(receiver.Direccion);
                            }
                            else
                                msg = Mensajes.MensajeDataReqReceiver(_CntMensajeEnv, receiver.Direccion);
                            EnviarMensaje(msg);
                            _CntMensajeEnv++;
                            _EsperandoRespuesta = true;
                        }
                        else if (receiver.Tipo == Receiver.TipoReceiver.RECEIVER)
                        {
                            var msg = Mensajes.MensajeDataReqReceiver(_CntMensajeEnv, receiver.Direccion);
                            EnviarMensaje(msg);
                            _CntMensajeEnv++;
                            _EsperandoRespuesta = true;
                        }
                        else
                        {
                            // Every other type that reaches ENROLADO (DOORCONTROLLER, NX0360,
                            // NX0362) gets the door-controller data request.
                            var msg = Mensajes.MensajeDataReqDoorCon(_CntMensajeEnv, receiver.Direccion);
                            EnviarMensaje(msg);
                            _CntMensajeEnv++;
                            _EsperandoRespuesta = true;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Rebuilds a WTR code sent in two halves. A half with bit 3 of b0 clear is stored as the
        /// first half; a half with it set is combined only if it comes less than 3 seconds after
        /// the first and both halves carry the same 8-bit position field (bits 11-18).
        /// </summary>
        private void ProcesarTagWTR(byte b0, byte b1, byte b2, Receiver receiver)
        {
            if ((b0 & 0x08) == 0)
            {
                // Example first half: bytes 70 12 34 give 0x701234, whose position (0x701234 >>
                // 11) & 0xFF is 0x02.
                receiver.Accum2Partes = (UInt32)((UInt32)(b0 << 16) | (UInt32)(b1 << 8) | b2);
                receiver.TiempoAccum = DateTime.Now;
            }
            else
            {
                if ((DateTime.Now - receiver.TiempoAccum).TotalSeconds < 3)
                {
                    // Example second half: bytes 78 15 67 give 0x781567, whose position (0x781567
                    // >> 11) & 0xFF is also 0x02, so the halves are combined.
                    UInt32 Accum2Partes = (UInt32)((UInt32)(b0 << 16) | (UInt32)(b1 << 8) | b2);
                    UInt32 pos1 = (receiver.Accum2Partes >> 11) & 0xFF;
                    UInt32 pos2 = (Accum2Partes >> 11) & 0xFF;
                    if (pos1 == pos2)
                    {
                        // The low 11 bits come from the second half, bits 0-7 of the first half go
                        // to bits 11-18, and bits 8-10 of the first half go to bits 20-22: with
                        // the example halves, 0x567 | 0x1A000 | 0x200000 = 0x21A567.
                        UInt32 tag = (UInt32)(Accum2Partes & 0x7FF) | ((receiver.Accum2Partes & 0xFF) << 11) | ((receiver.Accum2Partes & 0x0700) << 12);
                        // A WTR matches when its serial with bits 19 and 23 masked off equals the
                        // code; it is then marked alive and its bus position is taken from the
                        // frame.
                        Receiver tagReceiver = _Receivers.FirstOrDefault(x => x.Tipo == Receiver.TipoReceiver.WTR && ((x.NumSerie & 0x77FFFF) == tag));
                        if (tagReceiver != null)
                        {
                            tagReceiver.SetTiempoTest(_Interface);
                            tagReceiver.SetEstadoError(Receiver.EstadoError.CORRECTO, _Interface);
                            tagReceiver.DireccionWTR = (byte)pos1;
                            _Interface.ActualizarPosicionBus(tagReceiver.NumSerie, _NombrePuerto, tagReceiver.DireccionWTR);
                        }
                        else
                        {
                            // Codes with none of bits 20-22 set are dropped.
                            if ((tag & 0x700000) != 0)
                            // Tag Desconocido
                            {
                                TagRecibido tagRecibido = new TagRecibido();
                                // Bit 23 is set on the stored code, and bit 18 is read as low
                                // battery and then cleared; in the example, 0x21A567 becomes
                                // 0xA1A567 with the battery flag off.
                                tagRecibido.Tag = tag | 0x800000;
                                if ((tag & 0x040000) != 0)
                                    tagRecibido.BateriaBaja = true;
                                tagRecibido.Tag &= ~0x00040000u;

                                // The code is credited to the WTR at the same bus position, with
                                // the fixed RSSI of 144; with no WTR at that position nothing is
                                // recorded.
                                tagReceiver = _Receivers.FirstOrDefault(x => x.Tipo == Receiver.TipoReceiver.WTR && (x.DireccionWTR == pos1));

                                if (tagReceiver != null)
                                {
                                    tagReceiver.SetTiempoTest(_Interface);
                                    tagReceiver.SetEstadoError(Receiver.EstadoError.CORRECTO, _Interface);
                                    tagRecibido.PotenciasRecibidas = new List<PotenciaRecibida>();
                                    tagRecibido.PotenciasRecibidas.Add(new PotenciaRecibida(tagReceiver.NumSerie, 144));
                                    ProcesarTagRecibido(tagRecibido);
                                    // TagEnCampo fires at most once per tag per round, because
                                    // _TagsEnCampo is cleared only when a round ends.
                                    if (_Interface != null && !_TagsEnCampo.ContainsKey(tagRecibido.Tag))
                                    {
                                        _TagsEnCampo[tagRecibido.Tag] = true;
                                        _Interface.TagEnCampo(tagRecibido, tagReceiver);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Decodes one complete frame and credits it to the node at _ReceiverActual. A checksum
        /// failure or a decoding error returns early and skips the index advance at the end;
        /// because the caller has already cleared the wait flag, the loop then treats the node as
        /// not awaiting a reply.
        /// </summary>
        private void ProcesarBufferRecepcion()
        {
            Boolean reprocesamiento = false;
            // Guards the index, which EliminarReceiver can reset and which may pass the end of the
            // list.
            if (_ReceiverActual >= _Receivers.Count)
                return;
            var receiver = _Receivers[_ReceiverActual];
        
            // Keeps the counters as a rolling window: at 300 both go back to 0 before this frame
            // is counted.
            if (receiver.MensajesRecibidos >= 300)
            {
                receiver.MensajesRecibidosError = receiver.MensajesRecibidos = 0;
            }
            receiver.MensajesRecibidos++;
            if (!Comunicacion.ComprobarChecksum(_BufferRecepcion))
            {
                string errorMsg = "Error (Checksum) en antena " + receiver.NumSerie.ToString("X6");
                receiver.MensajesRecibidosError++;
                ErrorEnProtocolo(errorMsg, _BufferRecepcion, _BufferRecepcionOriginal);
                return;
            }
            // Any frame that passes the checksum clears the node's miss count.
            _Receivers[_ReceiverActual].CuentaMalos = 0;

            switch (receiver.Estado)
            {
                case Receiver.EstadoReceiver.TEST:

                    // Function code 4 is the answer to a test message.
                    if ((_BufferRecepcion[1] & 0x3F) == 4)
                    {
                        receiver.SetEstadoError(Receiver.EstadoError.CORRECTO, _Interface);
                        // Only types other than SATELITE and WTR are enrolled. SATELITE stays in
                        // TEST and keeps being tested; WTR is never polled.
                        if (receiver.Tipo != Receiver.TipoReceiver.SATELITE && receiver.Tipo != Receiver.TipoReceiver.WTR)
                        {
                            // The node is enrolled, acknowledged and its position notified when
                            // the reply carries the address already assigned to it.
                            if ((receiver.Direccion != 0) && (receiver.Direccion == _BufferRecepcion[2]))
                            {
                                if (receiver.Estado != Receiver.EstadoReceiver.ENROLADO)
                                    EscribirMensajeLog("Antena " + receiver.NumSerie.ToString("X6") + " pasando a estado ENROLADO", TipoMensajeLog.ATENCION);
                                receiver.Estado = Receiver.EstadoReceiver.ENROLADO;

                                var msg = Mensajes.MensajeACK(_CntMensajeEnv, receiver.Direccion);
                                EnviarMensaje(msg);
                                _CntMensajeEnv++;
                                _Interface.ActualizarPosicionBus(receiver.NumSerie, _NombrePuerto, receiver.Direccion);
                            }
                            else
                            {
                                // A reply with address 0 sends the node back to INICIAL so that an
                                // address is assigned again; any other address is adopted as the
                                // node's own.
                                if (_BufferRecepcion[2] == 0)
                                {
                                    receiver.Estado = Receiver.EstadoReceiver.INICIAL;
                                }
                                else
                                {
                                    receiver.Direccion = _BufferRecepcion[2];
                                    if (receiver.Estado != Receiver.EstadoReceiver.ENROLADO)
                                        EscribirMensajeLog("Antena " + receiver.NumSerie.ToString("X6") + " pasando a estado ENROLADO", TipoMensajeLog.ATENCION);
                                    receiver.Estado = Receiver.EstadoReceiver.ENROLADO;

                                    var msg = Mensajes.MensajeACK(_CntMensajeEnv, receiver.Direccion);
                                    EnviarMensaje(msg);
                                    _CntMensajeEnv++;
                                    _Interface.ActualizarPosicionBus(receiver.NumSerie, _NombrePuerto, receiver.Direccion);
                                }
                            }

                        }
                        if (receiver.Tipo == Receiver.TipoReceiver.SATELITE)
                        {
                            _Interface.ActualizarPosicionBus(receiver.NumSerie, _NombrePuerto, receiver.Direccion);
                        }
                        // Indicamos la versión firmware del Receiver
                        if (receiver.Tipo != Receiver.TipoReceiver.NX0950)
                        {
                            // Version de firmware mayor
                            byte versionFW = (byte)((_BufferRecepcion[3] & 0xF0) >> 4);
                            // Version de firmware menor
                            byte subversionFW = (byte)(_BufferRecepcion[3] & 0x0F);
                            // Firmware of non-NX0950 nodes comes from byte 3: 0x23 gives version
                            // 2, subversion 3 and VersionFirmware 0x0203. An NX0950 reports its
                            // firmware with function code 15 instead.
                            receiver.SetVersionFW(versionFW, subversionFW, _Interface);
                        }
                    }

                    break;

                // Data frames from enrolled nodes, split between door-controller style nodes
                // (DOORCONTROLLER, NX0360, NX0362) and RECEIVER or NX0950.
                case Receiver.EstadoReceiver.ENROLADO:
                    if ((receiver.Tipo == Receiver.TipoReceiver.DOORCONTROLLER) ||
                        (receiver.Tipo == Receiver.TipoReceiver.NX0360) ||
                        (receiver.Tipo == Receiver.TipoReceiver.NX0362))
                    {
                        // Function code 11 carries data; it is acknowledged before decoding, so
                        // decoding errors do not block the acknowledgement.
                        receiver.SetTiempoTest(_Interface);
                        // Mensaje de datos indicados
                        if ((_BufferRecepcion[1] & 0x3F) == 11)
                        {
                            // Enviamos mensaje de recibido todo correcto
                            byte[] ack = Mensajes.MensajeACK (_CntMensajeEnv, receiver.Direccion);
                            EnviarMensaje(ack);
                            _CntMensajeEnv++;

                            if (receiver.Tipo == Receiver.TipoReceiver.NX0360)
                            {
                                // Bypass timeouts are checked only when a data message arrives:
                                // with SegundosBypass 30, an ESPERAENTRADA state set 31 seconds
                                // ago returns to NO_BYPASS here.
                                if (receiver.Bypass == Receiver.EstadoBypass.ESPERAENTRADA)
                                {
                                    if ((DateTime.Now - receiver.TUltimoBypass).TotalSeconds > receiver.SegundosBypass)
                                    {
                                        receiver.Bypass = Receiver.EstadoBypass.NO_BYPASS;
                                    }
                                }

                                if (receiver.Bypass == Receiver.EstadoBypass.DENTRO)
                                {
                                    if ((DateTime.Now - receiver.TUltimoBypass).TotalSeconds > 90)
                                    {
                                        receiver.Bypass = Receiver.EstadoBypass.NO_BYPASS;
                                    }
                                }
                            }

                            // Byte 2 names the sender. If it belongs to another node, the frame is
                            // credited to that node and logged, and reprocesamiento keeps
                            // _ReceiverActual so that the polled node is asked again; if no node
                            // has that address, the polled node keeps the frame.
                            Receiver receiverReal = _Receivers.FirstOrDefault(x => x.Direccion == _BufferRecepcion[2]);
                            if (receiverReal != null)
                            {
                                if (receiverReal.NumSerie != receiver.NumSerie)
                                {
                                    reprocesamiento = true;
                                    EnviarErrorProcesamientoTrama("Recibido mensaje de la antena " + receiverReal.NumSerie.ToString("X6") +
                                        " cuando se encuestaba la antena " + receiver.NumSerie.ToString("X6"), _BufferRecepcion,
                                        _BufferRecepcionOriginal, receiver.NumSerie, new List<TagRecibido>());
                                }
                                receiver = receiverReal;
                            }
                            

                            // Bit 1 of byte 6 marks an entry list: the count is at byte 7 and
                            // 4-byte entries start at byte 8, so a count of 2 reads bytes 8-11 and
                            // 12-15.
                            int posActual = 6;
                            if( (_BufferRecepcion[posActual] & 0x02 ) != 0 )
                            {
                                posActual++;

                                // Potencias de las diferentes Zonas
                                int NumReceivers = _BufferRecepcion[posActual];
                                posActual++;
                                Boolean esArchivado = true;
                                for( int r=0; r<NumReceivers; r++ )
                                {
                                    int b0 = _BufferRecepcion[posActual + 0];
                                    int b1 = _BufferRecepcion[posActual + 1];
                                    int b2 = _BufferRecepcion[posActual + 2];
                                    int b3 = _BufferRecepcion[posActual + 3];
                                    if (receiver.Tipo == Receiver.TipoReceiver.NX0360 || receiver.Tipo == Receiver.TipoReceiver.NX0362)
                                    {
                                        // The frame is logged once, on the first entry, and not
                                        // once per entry.
                                        if (esArchivado)
                                        {
                                            MensajeNX036x(receiver, false, _BufferRecepcion, _BufferRecepcionOriginal);
                                            esArchivado = false;
                                        }
                                        Console.WriteLine( string.Format( "{0} {1} {2} {3}", b0.ToString("X2"), b1.ToString("X2"), b2.ToString("X2"), b3.ToString("X2") ) );
                                    
                                        // Entries with any of the top 3 bits of b0 set are I/O
                                        // status. On an NX0360, b0 = 0x80 updates the I/O state
                                        // and is checked for the bypass input.
                                        if ((b0 & 0xE0) != 0)
                                        {
                                            if ((receiver.Tipo == Receiver.TipoReceiver.NX0360) && (b0 == 0x80))
                                            {
                                                MensajeNX036x(receiver, true, _BufferRecepcion, _BufferRecepcionOriginal);
                                                // Vigilar estados de entradas para el bypass
                                                if (receiver.UtilizarBypass)
                                                {
                                                    byte mascara = (byte)(1 << (receiver.EntradaBypass - 1));
                                                    // Example: with EntradaBypass 3 the mask is 0x04; b2
                                                    // = 0x04 and b3 = 0x00 differ in that bit and it is
                                                    // clear in b3, so the bypass starts waiting and its
                                                    // light relay is switched off.
                                                    if (((b2 ^ b3) & mascara) != 0)
                                                    {
                                                        if ((b3 & mascara) == 0)
                                                        {
                                                            // Pasamos a estado ESPERAENTRADA
                                                            receiver.Bypass = Receiver.EstadoBypass.ESPERAENTRADA;
                                                            receiver.TUltimoBypass = DateTime.Now;
                                                            DesactivarReleNX0360(receiver, 0);  // Desactivar luz bypass
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        if ((b0 & 0x01) != 0 || (b0 & 0x02) != 0)
                                        {
                                            // Bit 0 of b0 marks a tag detection; an entry with
                                            // only bit 1 set is ignored, and one with neither bit
                                            // set goes to the button/WTR branch below.
                                            if ((b0 & 0x01) != 0)
                                            {
                                                TagRecibido tag = new TagRecibido();
                                                // Example: bytes 2C 12 34 give 0x2C1234. Bit 19
                                                // marks TagV2 and bit 18 low battery, both are then
                                                // cleared, and the tag number becomes 0x201234.
                                                tag.Tag = (UInt32)(b1 << 16) | (UInt32)(b2 << 8) | (UInt32)b3;
                                                if ((tag.Tag & 0x080000) != 0)
                                                {
                                                    tag.TagV2 = true;
                                                }
                                                Console.WriteLine(string.Format("{0} {1} {2} {3} {4}", DateTime.Now, b0.ToString("X2"), b1.ToString("X2"), b2.ToString("X2"), b3.ToString("X2")));
                                                tag.Tag &= ~0x00080000u;
                                                if ((tag.Tag & 0x040000) != 0)
                                                    tag.BateriaBaja = true;
                                                tag.Tag &= ~0x00040000u;
                                                // An unknown tag is only logged; it is still
                                                // recorded below.
                                                if (!_ListaTags.Contains(tag.Tag.ToString("X6")))
                                                {
                                                    EnviarErrorProcesamientoTag(tag.Tag, _BufferRecepcion, _BufferRecepcionOriginal);
                                                }

                                                // For an NX0360 a detection can be hidden by an open
                                                // door sensor or by an active bypass. The auxiliary
                                                // light relay is switched on for every detection,
                                                // hidden or not.
                                                if (receiver.Tipo == Receiver.TipoReceiver.NX0360)
                                                {
                                                    bool mostrarTag = true;
                                                    // Vigilar estado de la puerta
                                                    if (receiver.UsarSensorPuerta && ((_BufferRecepcion[5] & (1 << (receiver.EntradaSensorPuerta - 1))) == 0))
                                                    {
                                                        mostrarTag = false;
                                                    }

                                                    // Y del bypass
                                                    if (receiver.UtilizarBypass)
                                                    {
                                                        // The first tag seen while waiting for the bypass
                                                        // moves the node to DENTRO, and the 90-second
                                                        // timeout counts from this moment.
                                                        if (receiver.Bypass == Receiver.EstadoBypass.ESPERAENTRADA)
                                                        {
                                                            receiver.TUltimoBypass = DateTime.Now;
                                                            receiver.Bypass = Receiver.EstadoBypass.DENTRO;
                                                        }
                                                        if (receiver.Bypass != Receiver.EstadoBypass.NO_BYPASS)
                                                        {
                                                            mostrarTag = false;
                                                        }
                                                    }

                                                    if (receiver.ActivarLuzAuxiliar)
                                                        ActivarReleNX0360(receiver, receiver.SalidaLuzAuxiliar - 1);

                                                    if (mostrarTag)
                                                    {
                                                        tag.PotenciasRecibidas = new List<PotenciaRecibida>();
                                                        tag.PotenciasRecibidas.Add(new PotenciaRecibida(receiver.NumSerie, 144));
                                                        // Only tags with at least one of bits 20-22 set are
                                                        // recorded and reported.
                                                        if ((tag.Tag & 0x700000) != 0)
                                                        {
                                                            ProcesarTagRecibido(tag);
                                                            if (_Interface != null && !_TagsEnCampo.ContainsKey(tag.Tag))
                                                            {
                                                                _TagsEnCampo[tag.Tag] = true;
                                                                _Interface.TagEnCampo(tag, receiver);
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // For an NX0362 every detection is logged and
                                                    // recorded, with no door or bypass checks.
                                                    Servicio_IntegracionRoamAlert.EscribirLogPotenciasRecibidas(string.Format("Detectado Tag {0} en receiver {1}", tag.Tag.ToString("X6"), receiver.NumSerie.ToString("X6")));

                                                    tag.PotenciasRecibidas = new List<PotenciaRecibida>();
                                                    tag.PotenciasRecibidas.Add(new PotenciaRecibida(receiver.NumSerie, 144));
                                                    if ((tag.Tag & 0x700000) != 0)
                                                    {
                                                        ProcesarTagRecibido(tag);
                                                        if (_Interface != null && !_TagsEnCampo.ContainsKey(tag.Tag))
                                                        {
                                                            _TagsEnCampo[tag.Tag] = true;
                                                            _Interface.TagEnCampo(tag, receiver);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            TagRecibido tagRecibido = new TagRecibido();
                                            tagRecibido.Tag = (UInt32)(b1 << 16) | (UInt32)(b2 << 8) | (UInt32)b3;
                                            // A code with bits 20-22 all set is half of a WTR
                                            // code. Otherwise a code with bit 19 clear is a button
                                            // press, reported at most once per tag per round
                                            // through _TagsBotones.
                                            if ((tagRecibido.Tag & 0x700000) == 0x700000)
                                                ProcesarTagWTR((byte)b1, (byte)b2, (byte)b3, receiver);
                                            else
                                                if( ( tagRecibido.Tag & 0x00080000 ) == 0 )
                                            {
                                                // Tag de botón pulsado
                                                if (_Interface != null && !_TagsBotones.ContainsKey(tagRecibido.Tag))
                                                {
                                                    _TagsBotones[tagRecibido.Tag] = true;
                                                    MensajeTagPulsado(tagRecibido.Tag, _BufferRecepcion, _BufferRecepcionOriginal);
                                                    _Interface.BotonTagPulsado(tagRecibido);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // For the other node types, bit 0 of b0 is cleared first,
                                        // so 0x1D is handled as 0x1C, and only entries with the
                                        // top 3 bits clear are decoded.
                                        b0 &= 0xFE;
                                        if ((b0 & 0xE0) == 0)
                                        {
                                            if ((b0 == 0x1C) ||   // Tag de botón pulsado
                                                (b0 == 0x0C))    // Tag de botón pulsado = 1B100 para NX0364
                                            {
                                                TagRecibido tagRecibido = new TagRecibido();
                                                tagRecibido.Tag = (UInt32)(b1 << 16) | (UInt32)(b2 << 8) | (UInt32)b3;
                                                if ((tagRecibido.Tag & 0x700000) == 0x700000)
                                                    ProcesarTagWTR((byte)b1, (byte)b2, (byte)b3, receiver);
                                                else
                                                    if ((tagRecibido.Tag & 0x00080000) == 0)
                                                {
                                                    // Tag de botón pulsado
                                                    if (_Interface != null && !_TagsBotones.ContainsKey(tagRecibido.Tag))
                                                    {
                                                        _TagsBotones[tagRecibido.Tag] = true;
                                                        MensajeTagPulsado(tagRecibido.Tag, _BufferRecepcion, _BufferRecepcionOriginal);
                                                        _Interface.BotonTagPulsado(tagRecibido);
                                                    }
                                                }
                                            }
                                            else
                                            if ((b0 == 0x0E) ||   // Tag de aviso
                                                (b0 == 0x06) ||   // Tag Class A
                                                (b0 == 0x1E) ||   // Tag Class B
                                                (b0 == 0x16) ||   // Tag Class C
                                                (b0 == 0x0A) ||   // Tag Class D
                                                (b0 == 0x02) ||   // Tag Class E
                                                (b0 == 0x1A) ||   // Tag Class F
                                                (b0 == 0x12) ||   // Tag Class G
                                                (b0 == 0x00) ||   // Tag TL12 con A en olive
                                                (b0 == 0x04) ||   // Tag TL12 con A en modo wbut con = 1K1A0
                                                (b0 == 0x10) ||   // Tag TL12 con A en modo wbut con = 1K1A4
                                                (b0 == 0x14)     // Message button group 2 red
                                                                     )
                                            {
                                                TagRecibido tag = new TagRecibido();
                                                tag.Tag = (UInt32)(b1 << 16) | (UInt32)(b2 << 8) | (UInt32)b3;
                                                // Only codes with bit 19 clear are taken as
                                                // detections; low battery is read from bit 18 as in
                                                // the NX036x path.
                                                if ((tag.Tag & 0x00080000) == 0)
                                                {
                                                    Console.WriteLine(string.Format("{0} {1} {2} {3} {4}", DateTime.Now, b0.ToString("X2"), b1.ToString("X2"), b2.ToString("X2"), b3.ToString("X2")));
                                                    tag.Tag &= ~0x00080000u;
                                                    if ((tag.Tag & 0x040000) != 0)
                                                        tag.BateriaBaja = true;

                                                    tag.Tag &= ~0x00040000u;

                                                    if (!_ListaTags.Contains(tag.Tag.ToString("X6")))
                                                    {
                                                        EnviarErrorProcesamientoTag(tag.Tag, _BufferRecepcion, _BufferRecepcionOriginal);
                                                    }
                                                    tag.PotenciasRecibidas = new List<PotenciaRecibida>();
                                                    tag.PotenciasRecibidas.Add(new PotenciaRecibida(receiver.NumSerie, 144));
                                                    if ((tag.Tag & 0x700000) != 0)
                                                    {
                                                        ProcesarTagRecibido(tag);
                                                        if (_Interface != null && !_TagsEnCampo.ContainsKey(tag.Tag))
                                                        {
                                                            _TagsEnCampo[tag.Tag] = true;
                                                            _Interface.TagEnCampo(tag, receiver);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // Entries are always 4 bytes long, whatever their type.
                                    posActual += 4;
                                }
                            }
                        }
                    }
                    else
                    {
                        // RECEIVER and NX0950 frames: function code 12 carries the bus voltage in
                        // byte 6, 15 the firmware in bytes 6 and 7, and 47 multi-antenna data.
                        receiver.SetTiempoTest(_Interface);
                        // Mensaje de datos indicados
                        if ((_BufferRecepcion[1] & 0x3F) == 12)
                        {
                            receiver.SetTensionBus(_BufferRecepcion[6], _Interface);
                        }
                        else
                        if ((_BufferRecepcion[1] & 0x3F) == 15)
                        {
                            receiver.SetVersionFW(_BufferRecepcion[6], _BufferRecepcion[7], _Interface);
                        }
                        else
                        if ((_BufferRecepcion[1] & 0x3F) == 47)
                        {
                            // A data frame needs the top bit set in both byte 3 and byte 4;
                            // otherwise it is logged and dropped without acknowledgement.
                            if ((_BufferRecepcion[3] & 0x80) == 0 || (_BufferRecepcion[4] & 0x80) == 0)
                            {
                                receiver.MensajesRecibidosError++;
                                string errorMsg = "Error en mensaje (Bytes 3 y 4 incorrectos) del receiver " + receiver.NumSerie.ToString("X6");
                                EnviarErrorProcesamientoTrama(errorMsg, _BufferRecepcion, _BufferRecepcionOriginal, receiver.NumSerie, null);
                                return;
                            }

                            // Enviamos mensaje de recibido todo correcto
                            byte[] ack = Mensajes.MensajeACK(_CntMensajeEnv, receiver.Direccion);
                            EnviarMensaje(ack);
                            _CntMensajeEnv++;
                            // Antenna table indexed by the antenna numbers used in the RSSI
                            // records below; slots not filled stay 0.
                            UInt32[] antenas = new UInt32[8];

                            // Cálculo de los posibles tags recibidos de esta comunicación
                            int posTagsRecibidos = 5;
                            // Bit 1 of byte 3 adds an antenna mask at byte 5, followed by 4 bytes
                            // (a 3-byte serial and a check byte) for each set bit. Mask 0x05 fills
                            // slot 0 from bytes 6-9 and slot 2 from bytes 10-13.
                            if ((_BufferRecepcion[3] & 0x02) != 0)
                            {
                                int mascara = _BufferRecepcion[posTagsRecibidos];
                                int numMascara = 1;
                                int antena = 0;
                                posTagsRecibidos++;
                                while ( numMascara != 0x100 )
                                {
                                    if ( ( mascara & numMascara ) != 0 )
                                    {
                                        int numSerieAnt = ( _BufferRecepcion[posTagsRecibidos] << 16 ) | ( _BufferRecepcion[posTagsRecibidos+1] << 8 ) | _BufferRecepcion[posTagsRecibidos+2];
                                        int checkSerie = _BufferRecepcion[posTagsRecibidos+3];
                                        antenas[antena] = (UInt32)numSerieAnt;
                                        posTagsRecibidos += 4;
                                    }
                                    numMascara = (int)numMascara << 1;
                                    antena++;
                                }
                            }
                            // Bit 2 of byte 3 adds 2 bytes that are skipped.
                            if ((_BufferRecepcion[3] & 4) != 0)
                            {
                                // Direcciones?

                                posTagsRecibidos += 2;
                            }
                            // Bit 6 of byte 3 adds 4-byte records up to the length byte. Tags are
                            // first gathered in listaTags and recorded only after the whole frame
                            // has been checked, so a bad record discards every tag in the frame.
                            if ((_BufferRecepcion[3] & 64) != 0)
                            {
                                List<TagRecibido> listaTags = new List<TagRecibido>();
                                while (posTagsRecibidos < _BufferRecepcion[0])
                                {
                                    if (_BufferRecepcion[posTagsRecibidos] == 28)
                                    {
                                        // A type-28 record whose next byte has high nibble 7 is
                                        // half of a WTR code. The records after it whose bits 2-5
                                        // equal 13 (such as 0x34) are skipped.
                                        if ((_BufferRecepcion[posTagsRecibidos + 1] & 0xF0) == 0x70)
                                        {
                                            ProcesarTagWTR(_BufferRecepcion[posTagsRecibidos + 1], _BufferRecepcion[posTagsRecibidos + 2], _BufferRecepcion[posTagsRecibidos + 3], receiver);
                                            posTagsRecibidos += 4;
                                            while( ( ( ( _BufferRecepcion[posTagsRecibidos] >> 2 ) & 0x0F ) == 13 ) && posTagsRecibidos < _BufferRecepcion[0] )
                                                posTagsRecibidos += 4;
                                        }
                                        else
                                        {
                                            TagRecibido tag = new TagRecibido();
                                            tag.Tag = (UInt32)(_BufferRecepcion[posTagsRecibidos + 1] << 16 | _BufferRecepcion[posTagsRecibidos + 2] << 8 | _BufferRecepcion[posTagsRecibidos + 3]);
                                            // Pulsado is true when bit 19 is clear; bit 19 and the
                                            // low-battery bit 18 are then removed from the number.
                                            tag.Pulsado = ((tag.Tag & 0x00080000) == 0);
                                            tag.Tag &= ~0x00080000u;
                                            if ((tag.Tag & 0x040000) != 0)
                                                tag.BateriaBaja = true;

                                            tag.Tag &= ~0x00040000u;

                                            if (!_ListaTags.Contains(tag.Tag.ToString("X6")))
                                            {
                                                EnviarErrorProcesamientoTag(tag.Tag, _BufferRecepcion, _BufferRecepcionOriginal);
                                            }
                                            tag.PotenciasRecibidas = new List<PotenciaRecibida>();
                                            posTagsRecibidos += 4;
                                            // Each RSSI record that follows (first byte 52) reads
                                            // as antenna index, a zero byte and the strength. An
                                            // index of 8 or more, or a non-zero third byte, aborts
                                            // the frame.
                                            while (_BufferRecepcion[posTagsRecibidos] == 52 && posTagsRecibidos < _BufferRecepcion[0])
                                            {
                                                if ( _BufferRecepcion[posTagsRecibidos + 2] == 0 )
                                                {
                                                    int numAntena = _BufferRecepcion[posTagsRecibidos + 1];
                                                    int potencia = _BufferRecepcion[posTagsRecibidos + 3];

                                                    if (numAntena >= antenas.Length)
                                                    {
                                                        receiver.MensajesRecibidosError++;
                                                        string errorMsgAntena = "Error en mensaje (número de antena incorrecto) del receiver " + receiver.NumSerie.ToString("X6");
                                                        EnviarErrorProcesamientoTrama(errorMsgAntena, _BufferRecepcion, _BufferRecepcionOriginal, receiver.NumSerie, listaTags);
                                                        return;
                                                    }

                                                    // The antenna index is mapped to a serial through
                                                    // the table built above; an index not set by the
                                                    // mask gives serial 0.
                                                    tag.PotenciasRecibidas.Add(new PotenciaRecibida(antenas[numAntena], (byte)potencia));
                                                    posTagsRecibidos += 4;
                                                }
                                                else
                                                {
                                                    receiver.MensajesRecibidosError++;
                                                    string errorMsg = "Error en mensaje (buff[n+2]!=0) del receiver " + receiver.NumSerie.ToString("X6");
                                                    EnviarErrorProcesamientoTrama(errorMsg, _BufferRecepcion, _BufferRecepcionOriginal, receiver.NumSerie, listaTags);
                                                    return;
                                                }
                                            }
                                            listaTags.Add(tag);
                                        }
                                    }
                                    else
                                        posTagsRecibidos += 4;
                                }
                                // The records must end exactly on the length byte; otherwise the
                                // frame is logged as having a bad length and none of its tags are
                                // recorded.
                                if (posTagsRecibidos == _BufferRecepcion[0])
                                {
                                    if (listaTags.Count > 0)
                                    {
                                        EnviarErrorProcesamientoTrama("Mensaje recibido de la antena " + receiver.NumSerie.ToString("X6") + " y procesado", 
                                            _BufferRecepcion, _BufferRecepcionOriginal, receiver.NumSerie, listaTags);
                                    }
                                    // Every reading is reported to ActualizarPotenciaMaxima,
                                    // including those of tags later filtered out by the bits 20-22
                                    // test.
                                    foreach (TagRecibido tag in listaTags)
                                    {
                                        foreach( PotenciaRecibida potencia in tag.PotenciasRecibidas )
                                        {
                                            _Interface.ActualizarPotenciaMaxima(potencia.Receiver, potencia.RSSI);
                                        }
                                        if ((tag.Tag & 0x700000) != 0)
                                        {
                                            ProcesarTagRecibido(tag);
                                            // A button press is reported at most once per tag per
                                            // round, through the same dictionary as the
                                            // single-antenna path.
                                            if( tag.Pulsado && _Interface != null && !_TagsBotones.ContainsKey(tag.Tag))
                                            {
                                                _TagsBotones[tag.Tag] = true;
                                                MensajeTagPulsado(tag.Tag, _BufferRecepcion, _BufferRecepcionOriginal);
                                                _Interface.BotonTagPulsado(tag);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    receiver.MensajesRecibidosError++;
                                    string errorMsg = "Error en mensaje (longitud incorrecta) del receiver " + receiver.NumSerie.ToString("X6");
                                    EnviarErrorProcesamientoTrama(errorMsg, _BufferRecepcion, _BufferRecepcionOriginal, receiver.NumSerie, listaTags);
                                    return;
                                }
                            }
                        }
                    }
                    break;

            }
            // Reached only when no early return happened; the polled node is left for another poll
            // when the frame came from a different node.
            receiver.CntMensajeRecv++;

            _EsperandoRespuesta = false;
            if( !reprocesamiento)
                _ReceiverActual++;
        }

        /// <summary>
        /// Merges one detection into _TagsRecibidos. A processed entry is replaced by the new
        /// object with a fresh time; an unprocessed one keeps its first-detection time, has its
        /// button flag set by a press and has each receiver's reading added or overwritten; an
        /// unknown tag is added as new.
        /// </summary>
        private void ProcesarTagRecibido( TagRecibido tag )
        {
            TagRecibido tagRecibido = null;
            lock (_TagsRecibidos)
                tagRecibido = _TagsRecibidos.FirstOrDefault(x => x.Tag == tag.Tag );
            // The lookup and the change are done under separate lock blocks, so MarcarTagProcesado
            // can run between them.
            if (tagRecibido != null)
            {
                if (tagRecibido.Procesado)
                {
                    // Eliminamos el tag de la lista y lo añadimos como nuevo tag recibido
                    EnviarMensajeLogProtocolo("Eliminando entrada del tag " + tagRecibido.Tag.ToString("X6"));
                    lock (_TagsRecibidos)
                    {
                        _TagsRecibidos.Remove(tagRecibido);
                        _TagsRecibidos.Add(tag);
                    }
                    tag.UltimaRecepcion = DateTime.Now;
                    tag.Procesado = false;
                }
                else
                if( tag.Pulsado )
                {
                    // Si nos envían la info de que se ha pulsado el botón también lo seteamos como pulsado
                    tagRecibido.Pulsado = true;
                }
            }
            else
            {
                tag.UltimaRecepcion = DateTime.Now;
                tag.Procesado = false;
                // This add is under the lock, like the other changes to _TagsRecibidos.
                lock (_TagsRecibidos)
                    _TagsRecibidos.Add(tag);
                tagRecibido = tag;
            }
            // For a new tag, tagRecibido is the same object, so each reading finds itself and is
            // just rewritten.
            foreach( PotenciaRecibida potencia in tag.PotenciasRecibidas )
            {
                PotenciaRecibida potACambiar = tagRecibido.PotenciasRecibidas.FirstOrDefault(x => x.Receiver == potencia.Receiver);
                if (potACambiar == null)
                {
                    tagRecibido.PotenciasRecibidas.Add(potencia);
                }
                else
                    potACambiar.RSSI = potencia.RSSI;
            }

            // Every reading of this detection is also written to the power log.
            foreach (PotenciaRecibida potencia in tag.PotenciasRecibidas)
            {
                Servicio_IntegracionRoamAlert.EscribirLogPotenciasRecibidas(tag.Tag, potencia.Receiver, (UInt32)potencia.RSSI, true);
            }
        }

        /// <summary>
        /// Returns copies of the tags due for reporting. An unprocessed entry is due once its first
        /// detection is older than tiempoVuelta ms: with 3000, a tag first seen 3.2 s ago is
        /// returned and one seen 2.5 s ago waits. Unprocessed entries keep being returned on each
        /// call until MarcarTagProcesado.
        /// </summary>
        public List<TagRecibido> DarEstadoTags( int tiempoVuelta )
        {
            List<TagRecibido> tagsACopiar = new List<TagRecibido>();
            lock (_TagsRecibidos)
            {
                tagsACopiar.AddRange(_TagsRecibidos.Where(x => !x.Procesado && (DateTime.Now - x.UltimaRecepcion).TotalMilliseconds > tiempoVuelta));
                // A processed entry older than 50 seconds is returned once more, with the readings
                // that MarcarTagProcesado cleared. Its time is then pushed 100 years ahead so it
                // no longer qualifies, until a new detection replaces it.
                foreach( TagRecibido tag in _TagsRecibidos.Where(x => x.Procesado && (DateTime.Now - x.UltimaRecepcion).TotalSeconds > 50))
                {
                    tag.UltimaRecepcion = DateTime.Now.AddYears(100);
                    tagsACopiar.Add(tag);
                }
            }
            // Each returned tag's readings are logged before the copies are made.
            if (tagsACopiar.Count > 0)
            {
                // Escribimos en el log la lista de potencias
                foreach (TagRecibido t in tagsACopiar)
                {
                    StringBuilder mensajePotencias = new StringBuilder("Listado de potencias recibidas del tag " + t.Tag.ToString("X6") + " que se comunican al servidor:\n");
                    foreach (PotenciaRecibida p in t.PotenciasRecibidas)
                    {
                        mensajePotencias.Append(string.Format("Antena {0}, potencia {1}\n", p.Receiver.ToString("X6"), p.RSSI));
                    }
                    EnviarMensajeLogProtocolo(mensajePotencias.ToString());
                }
            }


            return tagsACopiar.Select(x => x.Copiar()).ToList();
        }

        /// <summary>
        /// Returns a snapshot of the list taken without the lock; the Receiver objects themselves
        /// are shared with the poll thread.
        /// </summary>
        public List<Receiver> DarEstadoReceivers()
        {
            return _Receivers.ToList();
        }

        /// <summary>
        /// Marks the entry and drops its readings, so the next detection replaces it with a fresh
        /// one; an unknown tag number is only logged.
        /// </summary>
        public void MarcarTagProcesado( UInt32 tag )
        {
            EnviarMensajeLogProtocolo("Marcando el tag " + tag.ToString("X6") + " como procesado");
            TagRecibido tagRecibido = null;
            lock( _TagsRecibidos )
            {
                tagRecibido = _TagsRecibidos.FirstOrDefault(x => x.Tag == tag);
            }

            if( tagRecibido != null )
            {
                tagRecibido.Procesado = true;
                tagRecibido.PotenciasRecibidas.Clear();
            }

        }

        /// <summary>
        /// Poll loop, run on its own thread until _Salir is set. Each pass either handles a reopen,
        /// waits for and parses a reply, or polls the next node; at the end of a round it records
        /// the round time and clears the per-round dictionaries.
        /// </summary>
        private void Actualizacion()
        {
            Boolean esCaracterEscapeLeido = false;

            try
            {
                // Start of the current round, in UTC, used for the round-time average.
                DateTime tiempoIni = DateTime.UtcNow;
                Boolean esMensajeLeyendose = false;
                while ( !_Salir)
                {
                    // While the port is down, nodes other than WTR are set to INICIAL health every
                    // 20 seconds, measured with TiempoEnvio. The loop then tries a new port for
                    // the same name once enough time has passed since the last attempt, sleeping 1
                    // ms between checks.
                    if (_Reopen)
                    {

                        try
                        {
                            foreach( Receiver receiver in DarEstadoReceivers())
                            {
                                if (receiver.Tipo != Receiver.TipoReceiver.WTR)
                                {
                                    if ((DateTime.Now - receiver.TiempoEnvio).TotalSeconds > 20)
                                    {
                                        receiver.SetEstadoError(Receiver.EstadoError.INICIAL, _Interface);
                                        receiver.TiempoEnvio = DateTime.Now;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                        if ((DateTime.Now - _UltimoIntentoReopen).Seconds > 10)
                        {
                            _Puerto = Comunicacion.CrearSerialPort(_NombrePuerto);
                            try
                            {
                                _Puerto.Open();
                                // After a successful reopen, polling resumes at the same index
                                // with no reply pending.
                                _Reopen = false;
                                _EsperandoRespuesta = false;
                                
                            }
                            catch (Exception ex)
                            {
                                _UltimoIntentoReopen = DateTime.Now;
                            }
                        }
                        else
                            Thread.Sleep(1);
                        continue;
                    }

                    // The whole poll step holds the list lock, so AnadirReceiver, EliminarReceiver
                    // and the Set methods wait until a step ends.
                    lock (_Receivers)
                    {

                        if (_EsperandoRespuesta)
                        {
                            // A reply is given 200 ms, or 500 ms for the first reply from a
                            // freshly enrolled node.
                            int tiemRecep = 200;
                            if (!_Receivers[_ReceiverActual].PrimerMensajeProcesado)
                            {
                                tiemRecep = 500;
                            }

                            if ((DateTime.Now - _TiempoEnvio).TotalMilliseconds > tiemRecep)
                            {
                                // On timeout, a freshly enrolled node that sent any bytes is
                                // acknowledged and switched to normal parsing. The timeout still
                                // counts as a miss, so its miss count ends at 1.
                                if (!_Receivers[_ReceiverActual].PrimerMensajeProcesado && 
                                    _Receivers[_ReceiverActual].Estado == Receiver.EstadoReceiver.ENROLADO &&
                                    _Receivers[_ReceiverActual].BytesRecibidosInicialización > 0)
                                {
                                    _Receivers[_ReceiverActual].PrimerMensajeProcesado = true;
                                    byte[] ack = Mensajes.MensajeACK(_CntMensajeEnv, _Receivers[_ReceiverActual].Direccion);
                                    EnviarMensaje(ack);
                                    _CntMensajeEnv++;
                                    _Receivers[_ReceiverActual].CuentaMalos = 0;
                                }

                                _EsperandoRespuesta = false;
                                _Receivers[_ReceiverActual].CuentaMalos++;
                                // The 11th consecutive miss sends the node back to TEST (SATELITE
                                // excepted). ERROR is set and logged only on the change, and
                                // smaller counts get a debug line.
                                if (_Receivers[_ReceiverActual].CuentaMalos > 10)
                                {
                                    if (_Receivers[_ReceiverActual].Tipo != Receiver.TipoReceiver.SATELITE)
                                    {
                                        _Receivers[_ReceiverActual].Estado = Receiver.EstadoReceiver.TEST;
                                    }
                                    if (_Receivers[_ReceiverActual].Funcionando != Receiver.EstadoError.ERROR)
                                    {
                                        _Receivers[_ReceiverActual].SetEstadoError(Receiver.EstadoError.ERROR, _Interface);
                                        EscribirMensajeLog("Antena " + _Receivers[_ReceiverActual].NumSerie.ToString("X6") + " pasando a estado ERROR", TipoMensajeLog.ERROR);
                                    }
                                }
                                else
                                {
                                    EscribirMensajeLog(string.Format("La antena {0} no ha respondido ({1} reintentos)", _Receivers[_ReceiverActual].NumSerie.ToString("X6"), _Receivers[_ReceiverActual].CuentaMalos), TipoMensajeLog.DEBUG);
                                }
                                // A timed-out node is skipped for the rest of the round.
                                _ReceiverActual++;
                            }
                            else
                            {
                                try
                                {
                                    // Takes every byte available now; the rest of the frame is
                                    // read on later passes, with the positions kept in fields.
                                    while (_Puerto.BytesToRead != 0)
                                    {
                                        int leido = _Puerto.ReadByte();

                                        // Bytes from a freshly enrolled node are only counted,
                                        // never parsed.
                                        if (!_Receivers[_ReceiverActual].PrimerMensajeProcesado && _Receivers[_ReceiverActual].Estado == Receiver.EstadoReceiver.ENROLADO)
                                        {
                                            // Le hemos pedido una respuesta a un receiver recién enrolado
                                            _Receivers[_ReceiverActual].BytesRecibidosInicialización++;
                                        }
                                        else // Recibimos solo los mensajes reales
                                        {
                                            // Byte 0x01 always starts a new frame and discards any
                                            // partial one, which is why a 0x01 inside a frame
                                            // arrives escaped.
                                            if (leido == 1)
                                            {
                                                _PosBuffer = 0;
                                                esCaracterEscapeLeido = false;
                                                _PosBufferOriginal = 0;
                                                _BufferRecepcionOriginal[_PosBufferOriginal++] = (byte)leido;
                                                esMensajeLeyendose = true;
                                            }
                                            else
                                            {
                                                if (esMensajeLeyendose)
                                                {
                                                    // The raw copy stores every byte, escapes included,
                                                    // up to its size.
                                                    if (_PosBufferOriginal < _BufferRecepcionOriginal.Length)
                                                        _BufferRecepcionOriginal[_PosBufferOriginal++] = (byte)leido;

                                                    // After the escape byte 0x1B, 0x31 stands for 0x01
                                                    // and any other byte is taken as it is, so 1B 1B
                                                    // gives 1B. The escape byte itself is not stored in
                                                    // the unescaped buffer.
                                                    if (esCaracterEscapeLeido)
                                                    {
                                                        if (leido == 0x31) leido = 0x01;
                                                        if (leido == 0x1B) leido = 0x1B;
                                                        esCaracterEscapeLeido = false;
                                                    }
                                                    else
                                                    {
                                                        if (leido == 0x1B)
                                                        {
                                                            esCaracterEscapeLeido = true;
                                                            continue;
                                                        }
                                                    }
                                                    // Bytes past 512 are not stored, but the position
                                                    // still advances.
                                                    if (_PosBuffer < _BufferRecepcion.Length)
                                                        _BufferRecepcion[_PosBuffer] = (byte)leido;
                                                    // From the fourth byte on, the frame ends when the
                                                    // position equals byte 0: with byte 0 = 9, indexes 0
                                                    // to 9 are stored and the frame is processed as
                                                    // index 9 arrives.
                                                    if (_PosBuffer >= 3)
                                                    {
                                                        if (_PosBuffer == _BufferRecepcion[0])
                                                        {
                                                            try
                                                            {
                                                                // The wait flag is cleared before parsing, so a
                                                                // parsing exception does not leave the loop waiting;
                                                                // such exceptions are logged and the buffers are
                                                                // reset either way.
                                                                _EsperandoRespuesta = false;
                                                                ProcesarBufferRecepcion();
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                PGLog.LogError( "Error procesando mensaje RoamAlert", ex );
                                                            }
                                                            _PosBuffer = 0;
                                                            _PosBufferOriginal = 0;
                                                            _PosBufferExcedente = 0;
                                                            esCaracterEscapeLeido = false;
                                                            esMensajeLeyendose = false;
                                                        }
                                                        else
                                                        {
                                                            _PosBuffer++;
                                                        }
                                                    }
                                                    else
                                                        _PosBuffer++;
                                                }
                                                else
                                                {
                                                    // Bytes that arrive with no frame open go to the
                                                    // overflow buffer, up to 4096.
                                                    if (_PosBufferExcedente < 4096)
                                                    {
                                                        _BufferRecepcionExcedente[_PosBufferExcedente++] = (byte)leido;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Any read failure puts the bus into reopen mode.
                                    Reabrir();
                                }
                            }
                        }
                        else // No espero respuesta, envío el siguente mensaje
                        {
                            if (_ReceiverActual < _Receivers.Count)
                            {
                                // A node polled less than 100 ms before is skipped for this round
                                // instead of being polled again.
                                if ((DateTime.Now - _Receivers[_ReceiverActual].TiempoEnvio).TotalMilliseconds < 100)
                                {
                                    _ReceiverActual++;
                                }
                                else
                                {
                                    ActualizarReceiver(_Receivers[_ReceiverActual]);
                                    // Stamped after ActualizarReceiver, so even a node that was
                                    // not sent anything counts as just polled.
                                    _Receivers[_ReceiverActual].TiempoEnvio = DateTime.Now;
                                    // The index moves on only when no reply is expected; otherwise
                                    // the next passes wait at this node.
                                    if (!_EsperandoRespuesta)
                                        _ReceiverActual++;
                                }
                            }
                            else
                            {
                                // End of round: the elapsed time is stored for GetTiempoMedio,
                                // polling restarts at index 0 and the once-per-round dictionaries
                                // are cleared.
                                double tiempoMedio = (DateTime.UtcNow - tiempoIni).TotalMilliseconds;
                                SetTiempoMedio(tiempoMedio);
                                _ReceiverActual = 0;
                                tiempoIni = DateTime.UtcNow;
                                _TagsEnCampo.Clear();
                                _TagsBotones.Clear();
                            }
                        }
                    }

                    if (!_EsperandoRespuesta)
                    {
                        Thread.Sleep(1);
                    }
                    else
                    {
                        Thread.Sleep(1);
                    }

                }
            }
            catch (ThreadAbortException ex)
            {
                // An abort from FinalizarProtocolo ends up here, and the thread then finishes
                // without rethrowing.
                string msg = ex.Message;
            }
        }

        /// <summary>
        /// All log output goes through _Interface and is tagged with the port name; the two flags
        /// mark unknown-tag and NX036x messages for the consumer.
        /// </summary>
        private void EscribirMensajeLog(string mensaje, TipoMensajeLog tipo, bool mensajeTagDesconocido = false, bool mensajeNX036x = false)
        {
            _Interface.MensajeLog(_NombrePuerto, mensaje, tipo, mensajeTagDesconocido, mensajeNX036x);
        }

        private void EnviarMensajeLogProtocolo(string mensaje)
        {
            EscribirMensajeLog(mensaje, TipoMensajeLog.DEBUG);
        }

        /// <summary>
        /// Builds a message with hex dumps of the raw and the unescaped frame. The dump lengths are
        /// the current positions _PosBufferOriginal and _PosBuffer, not the frame length.
        /// </summary>
        private string CabeceraError(string error, byte[] buffer, byte[] bufferOriginal)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(error);
            sb.Append(Environment.NewLine + "\t");
            sb.Append("Buffer O : ");
            sb.Append(ByteArrayToString(bufferOriginal, _PosBufferOriginal));
            sb.Append(Environment.NewLine + "\t");
            sb.Append("Buffer P : ");
            sb.Append(ByteArrayToString(buffer, _PosBuffer));
            return sb.ToString();
        }

        void ErrorEnProtocolo( string error, byte[] buffer, byte[] bufferOriginal)
        {
            EscribirMensajeLog( CabeceraError( error, buffer, bufferOriginal), TipoMensajeLog.ERROR );
        }

        /// <summary>
        /// Logs an NX036x frame at ATENCION level with the NX036x flag; for an NX0360 the text
        /// notes whether the I/O state was updated.
        /// </summary>
        void MensajeNX036x(Receiver r, bool salidasAcutalizadas, byte[] buffer, byte[] bufferOriginal)
        {
            string mensaje;
            if (r.Tipo == Receiver.TipoReceiver.NX0360)
            {
                if (salidasAcutalizadas)
                    mensaje = CabeceraError("Recibido mensaje de NX0360 (" + r.NumSerie.ToString( "X6" ) + "). Estado de E/S actualizado", buffer, bufferOriginal);
                else
                    mensaje = CabeceraError("Recibido mensaje de NX0360 (" + r.NumSerie.ToString("X6") + ").", buffer, bufferOriginal);
            }
            else
                mensaje = CabeceraError("Recibido mensaje de NX0362 (" + r.NumSerie.ToString("X6") + ")", buffer, bufferOriginal);
            EscribirMensajeLog( mensaje, TipoMensajeLog.ATENCION, false, true );
        }

        void MensajeTagPulsado(UInt32 tag, byte[] buffer, byte[] bufferOriginal)
        {
            EscribirMensajeLog( CabeceraError( "Detectada pulsación de botón de tag " + tag.ToString( "X6" ), buffer, bufferOriginal), TipoMensajeLog.ATENCION );
        }

        /// <summary>
        /// Dumps the bytes received outside frames, as many as the overflow position shows.
        /// </summary>
        void EnviarBufferExcedente(byte[] buffer)
        {
            EscribirMensajeLog( ByteArrayToString( buffer, _PosBufferExcedente), TipoMensajeLog.DEBUG, false, false );
        }

        /// <summary>
        /// Logs the frame and, when a list is given, each tag that node antena heard together with
        /// its RSSI; a null list leaves that part out.
        /// </summary>
        void EnviarErrorProcesamientoTrama(string error, byte[] buffer, byte[] bufferOriginal, UInt32 antena, List<TagRecibido> listaTags)
        {
            StringBuilder mensaje = new StringBuilder(CabeceraError(error, buffer, bufferOriginal));
            if (listaTags != null)
            {
                mensaje.Append(Environment.NewLine + "\t");
                mensaje.Append("Lista de potencias detectadas" + Environment.NewLine);
                foreach (TagRecibido tag in listaTags)
                {
                    // Tags not heard by this node are skipped, so the FirstOrDefault below always
                    // finds a reading.
                    if (tag.PotenciasRecibidas.Select(x => x.Receiver).Contains(antena))
                    {
                        mensaje.Append("\tTag: ");
                        mensaje.Append(tag.Tag.ToString("X6"));
                        mensaje.Append(", RSSI: ");
                        mensaje.Append(tag.PotenciasRecibidas.FirstOrDefault(x => x.Receiver == antena).RSSI);
                        mensaje.Append(Environment.NewLine);
                    }
                }
            }
            EscribirMensajeLog( mensaje.ToString(), TipoMensajeLog.DEBUG, false, false );
        }

        /// <summary>
        /// Logs an unknown tag at ERROR level with the unknown-tag flag set, together with the
        /// frame dump.
        /// </summary>
        private void EnviarErrorProcesamientoTag(UInt32 tag, byte[] buffer, byte[] bufferOriginal)
        {
            string error = "Tag desconocido (" + tag.ToString("X6") + ")";
            string mensaje = CabeceraError( error, buffer, bufferOriginal );

            EscribirMensajeLog(mensaje.ToString(), TipoMensajeLog.ERROR, true, false);
        }

        public static string ByteArrayToString(byte[] ba, int max) 
        {
            // BitConverter gives "AA-BB-CC", three characters per byte minus the last dash, so max
            // = 3 keeps 3 * 2 + 3 - 1 = 8 characters.
            return BitConverter.ToString(ba).Substring(0, (max * 2) + max - 1);
        }

        /// <summary>
        /// Keeps the last 50 round times, dropping the oldest first.
        /// </summary>
        private void SetTiempoMedio( double tiempoMedio )
        {
            lock (_ObjetoLockable)
            {
                if (_ListaTiemposMedios.Count >= 50)
                    _ListaTiemposMedios.RemoveAt(0);
                _ListaTiemposMedios.Add(tiempoMedio);
            }
        }

        public double GetTiempoMedio()
        {
            lock (_ObjetoLockable)
            {
                // Returns 2000 until 20 rounds have been timed and the mean of the stored times
                // after that: 20 rounds averaging 1500 ms return 1500.
                if (_ListaTiemposMedios.Count < 20)
                    return 2000;
                else
                    return _ListaTiemposMedios.Sum() / _ListaTiemposMedios.Count;
            }
        }


    }
}
