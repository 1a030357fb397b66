/*
 * Keeps the service's list of buses, receivers and tag positions, and passes bus and engine events
 * to the service window. IniciarLocalizacion opens one BusRoamAlert per distinct configured COM
 * port and builds _Receivers from the operational receiver resources in the database. It then
 * registers each receiver on every open bus and sends the window the receiver list and each
 * receiver's type. ActualizarPosicionTag copies a tag's latest stored location into
 * _PosicionesTag. Most other methods marshal one call onto the window's thread with
 * Control.Invoke, so the calling thread waits until the window has handled it. Protocol messages
 * are appended to size-limited rotating files, and received powers go to per-tag CSV logs.
 */
using BD;
using static Servicio_IntegracionRoamAlert.BusRoamAlert;
using PAComun;
using PAComun.Clases.Areas.Servicios.Servicio_IntegracionRoamAlert;
using PAComun.ConfiguracionRecursosXML;
using PAComun.Zonas;
using PGNucleo;
using Servicio_IntegracionRoamAlert.Interfaces;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Servicio_IntegracionRoamAlert
{
    public partial class Servicio_IntegracionRoamAlert : PGServicio, INotificacion
    {
        /// <summary>
        /// Holds only the buses whose IniciarProtocolo succeeded; IniciarLocalizacion clears and
        /// refills it, and DetenerLocalizacion finalizes each one.
        /// </summary>
        List<BusRoamAlert> _Buses = new List<BusRoamAlert>();
        /// <summary>
        /// Per-tag position state keyed by tag code. ActualizarPosicionTag creates an entry on
        /// first use and keeps the last applied location ID in it so the same record is not applied
        /// twice.
        /// </summary>
        Dictionary<UInt32, PosicionTag> _PosicionesTag = new Dictionary<uint, PosicionTag>();
        Dictionary<int, Planta> _TamanoPlanosPlanta = new Dictionary<int, Planta>();
        Dictionary<UInt32, ZonasPerfil> _TagZonas = new Dictionary<UInt32, ZonasPerfil>();
        Dictionary<uint, List<UInt32>> _Acompañantes = new Dictionary<uint, List<UInt32>>();
        /// <summary>
        /// Receivers loaded from the database by IniciarLocalizacion, with at most one per device
        /// code (Receiver.ID). The window callbacks look entries up by that code.
        /// </summary>
        List<Receiver> _Receivers = new List<Receiver>();

        private Dictionary<UInt32, List<ZonaPlaza>> _ZonasPlazasTag = new Dictionary<uint, List<ZonaPlaza>>();
        PAEscenaZonas _EscenaZonas = new PAEscenaZonas();
        //Encolar eventos
        //Ordenar eventos
        List<_EventoEncolado> _ListaEventosUrgentes = new List<_EventoEncolado>();
        List<Servicio_IntegracionRoamAlert.AcompañantePendiente> _ListaAcompañantesPendientes = new List<AcompañantePendiente>();
        int _UltimoMinutoActualizacion = -1;


        private Boolean EscribirLogEnFichero = true;
        /// <summary>
        /// Upper bound on ErroresProtocolo_*.txt files kept in ./LOG. GuardarMensajeEnFichero
        /// deletes the oldest by creation time until no more than this many remain.
        /// </summary>
        private Int32 MaxFicherosLog = 60;
        private Int32 MaxFileSize = 2097152; //2M

        /// <summary>
        /// Tags whose received powers are being logged to CSV. The instance methods and the static
        /// EscribirLogPotenciasRecibidas all lock on this dictionary itself before reading or
        /// changing it.
        /// </summary>
        private Dictionary<uint, LogPotencias> _LogPotenciasACSV = new Dictionary<uint, LogPotencias>();
        private Dictionary<uint, Servicio_IntegracionRoamAlert.Persona> _ListaPersonaTag = new Dictionary<uint, Servicio_IntegracionRoamAlert.Persona>();
        private String nombreFichero = "";
        /// <summary>
        /// Serializes GuardarMensajeEnFichero so that pruning, choosing the file name and appending
        /// are not interleaved between threads.
        /// </summary>
        private Object lock_obj = 1;

        #region Triangulacion
        private static List<int> triangulacionExterior = new List<int>();
        private static List<int> triangulacionInterior = new List<int>();
        private static List<int> triangulacionMasPotente = new List<int>();
        private static List<int> listaPlantas = new List<int>();
        #endregion

        public static int TIEMPO_ENTRE_ALARMAS = 70;
        private static Object _ObjetoLockable = new Object();
        internal partial class Receiver
        {
            /// <summary>
            /// IDRecurso is the database resource ID, while ID is the device code
            /// (Config.Codigo_UInt) that the bus callbacks pass as nserie and that lookups compare
            /// against.
            /// </summary>
            public int IDRecurso { get; set; }
            public UInt32 ID { get; set; }
            public String NSerie { get; set; }
            public int IDTipoRecurso { get; set; }
            public Point Posicion { get; set; }
            public int Ancho { get; set; }
            public int Alto { get; set; }
            public float M { get; set; }
            public float B { get; set; }
            public int IDZonaPlanta { get; set; }
            public Boolean EnError { get; set; }
            public int IDZona { get; set; }
            public String DetectadoEnBus { get; set; } = "";
            public byte? PotenciaMaxima { get; set; }
            public Boolean AprenderPotenciaMaxima { get; set; }
            public Boolean PuedeActualizarFW { get; set; } //Si el firmware es superior a 3.3
            public Boolean PuedeActualizarCfg { get; set; }
            public int Version_int { get; set; }
            public double UltimosErrores { get; set; }
            /// <summary>
            /// Packs major and minor into the low byte, four bits each, both printed as two digits.
            /// For example, Version_int 0x35 (53) gives "03.05".
            /// </summary>
            public String Version
            {
                get
                {
                    // Zero means no firmware version has been stored, so a placeholder is shown
                    // instead of "00.00".
                    if (Version_int == 0)
                        return "---";
                    return ((Version_int >> 4) & 0x0F).ToString("D2") + "." + (Version_int & 0x0F).ToString("D2");
                }
            }

            /// <summary>
            /// Update capabilities depend only on the type here. SetVersionFW can later clear
            /// PuedeActualizarFW for NX0310/NX0360 once the real firmware version is known.
            /// </summary>
            public Receiver(int idRecurso, UInt32 id, String nSerie, int idTipoRecurso, Point posicion, int ancho, int alto, float m, float b, int idZonaPlanta, int idZona)
            {
                IDRecurso = idRecurso;
                ID = id;
                NSerie = nSerie;
                IDTipoRecurso = idTipoRecurso;
                Posicion = posicion;
                M = m;
                B = b;
                IDZonaPlanta = idZonaPlanta;
                EnError = false;
                Ancho = ancho;
                Alto = alto;
                IDZona = idZona;

                // NX0310 and NX0360 allow firmware updates only, NX0050 allows both firmware and
                // configuration updates, and every other type allows neither.
                switch (IDTipoRecurso)
                {
                    case (int)eTipoRecurso.NX0310:
                    case (int)eTipoRecurso.NX0360:
                        PuedeActualizarFW = true;
                        PuedeActualizarCfg = false;
                        break;
                    case (int)eTipoRecurso.NX0050:
                        PuedeActualizarFW = true;
                        PuedeActualizarCfg = true;
                        break;
                    default:
                        PuedeActualizarCfg = false;
                        PuedeActualizarFW = false;
                        break;
                }
            }


        }
        /// <summary>
        /// The receiver is looked up on the calling thread. An unknown code passes false for the
        /// learn-maximum-power flag instead of failing.
        /// </summary>
        public void ActualizarEstadoReceiver(uint nserie, BusRoamAlert.Receiver.EstadoError estado)
        {
            Receiver rec = Receivers.FirstOrDefault(x => x.ID == nserie);
            if (this._Ventana != null)
            {
                // Control.Invoke runs the delegate on the window's thread and blocks until it
                // finishes. The same pattern is used by every window update in this class.
                this._Ventana.Invoke(new Action(delegate
                {
                    this._Ventana.SetEstadoReceivers(nserie, estado, rec != null ? rec.AprenderPotenciaMaxima : false);
                }));
            }
        }
        public void ActualizarPosicionBus(uint nserie, String bus, int posicion)
        {
            if (this._Ventana != null)
            {
                this._Ventana.Invoke(new Action(delegate
                {
                    this._Ventana.SetPosicionBus(nserie, bus, posicion);
                }));
            }
        }
        public void ActualizarTiempoTest(uint nserie, DateTime tiempoTest)
        {
            if (this._Ventana != null)
            {
                this._Ventana.Invoke(new Action(delegate
                {
                    this._Ventana.SetTiempoTest(nserie, tiempoTest);
                }));
            }
        }
        public void SetTensionBus(uint nserie, int tension)
        {
            if (this._Ventana != null)
            {
                this._Ventana.Invoke(new Action(delegate
                {
                    this._Ventana.SetTensionBus(nserie, tension);
                }));
            }
        }
        /// <summary>
        /// Records whether the receiver can take a firmware update, then shows the version in the
        /// window. An unknown code still reaches the window.
        /// </summary>
        public void SetVersionFW(uint nserie, byte version, byte subversion)
        {
            Receiver rec = Receivers.FirstOrDefault(x => x.ID == nserie);

            if (rec != null)
            {
                // Only NX0310 and NX0360 are re-evaluated. NX0050 and other types keep the flags
                // set by the constructor.
                if (rec.IDTipoRecurso == (int)eTipoRecurso.NX0310 || rec.IDTipoRecurso == (int)eTipoRecurso.NX0360)
                {
                    // Versions below 3.3 block updates. For example, 3.2 gives false, while 3.3
                    // and 4.0 give true.
                    if (version < 3 || (version == 3 && subversion < 3))
                        rec.PuedeActualizarFW = false;
                    else
                        rec.PuedeActualizarFW = true;
                }
            }
            if (this._Ventana != null)
            {
                this._Ventana.Invoke(new Action(delegate
                {
                    this._Ventana.SetVersionFW(nserie, version, subversion);
                }));
            }
        }
        public void MensajeVisorSucesos(String dispositivo, String mensaje, FServicioRoamAlert.TipoMensajeLog tipo)
        {
            if (this._Ventana != null)
            {
                this._Ventana.Invoke(new Action(delegate
                {
                    this._Ventana.EscribirMensajeVisorSucesos(dispositivo, mensaje, tipo);
                }));
            }
        }
        public void MensajeVisorSucesosAntenaTag(UInt32 tag, UInt32 antena, Int32 potencia, Boolean mismaPlanta, String mensaje, FServicioRoamAlert.TipoMensajeLog? tipo)
        {
            if (this._Ventana != null)
            {
                this._Ventana.Invoke(new Action(delegate
                {
                    this._Ventana.EscribirMensajeVisorSucesosTagAntena(tag, antena, potencia, mismaPlanta, mensaje, tipo);
                }));
            }
        }

        private void EscribirMensajeLog(String bus, String mensaje, FServicioRoamAlert.TipoMensajeLog tipo)
        {
            if (this._Ventana != null)
            {
                this._Ventana.Invoke(new Action(delegate
                {
                    this._Ventana.EscribirMensaje(bus, mensaje, tipo);
                }));
            }
        }

        /// <summary>
        /// Appends one time-stamped line to the current protocol error file, switching files by
        /// size. Any exception is caught and the message is dropped, including the case where ./LOG
        /// does not exist and GetFiles throws.
        /// </summary>
        private void GuardarMensajeEnFichero(string mensaje)
        {
            try
            {
                lock (lock_obj)
                {
                    DirectoryInfo d = new DirectoryInfo("./LOG");
                    FileInfo[] Files = d.GetFiles("ErroresProtocolo_*.txt").OrderBy(p => p.CreationTime).ToArray();
                    // Files are re-listed after each delete so that the count and Files[0] reflect
                    // the directory after each deletion.
                    while (Files.Count() > MaxFicherosLog)
                    {
                        Files[0].Delete();
                        Files = d.GetFiles("ErroresProtocolo_*.txt").OrderBy(p => p.CreationTime).ToArray();
                    }
                    // The timestamp uses day/month/year and millisecond precision. For example:
                    // "05/03/2024 14:07:09:123 - text".
                    String cad = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss:fff") + " - " + mensaje;
                    // A new name based on the current HHmmss is chosen on the first call, when the
                    // current file has disappeared, or when it has grown past MaxFileSize.
                    if (String.IsNullOrEmpty(nombreFichero))
                        nombreFichero = "./LOG/ErroresProtocolo_" + DateTime.Now.ToString("HHmmss") + ".txt";
                    else
                    {
                        if (File.Exists(nombreFichero))
                        {
                            FileInfo fi = new FileInfo(nombreFichero);
                            if (fi.Length > MaxFileSize)
                                nombreFichero = "./LOG/ErroresProtocolo_" + DateTime.Now.ToString("HHmmss") + ".txt";
                        }
                        else
                            nombreFichero = "./LOG/ErroresProtocolo_" + DateTime.Now.ToString("HHmmss") + ".txt";
                    }
                    // The line and the newline are written in two appends. The lock keeps other
                    // writers from slipping in between them.
                    File.AppendAllText(nombreFichero, cad);
                    File.AppendAllText(nombreFichero, Environment.NewLine);
                }
            }
            catch (Exception e) { }
        }


        private void SetInfoActualizacionPosicionTag(UInt32 tag, FServicioRoamAlert.InfoPosicionTag info)
        {
            if (this._Ventana != null)
            {
                this._Ventana.Invoke(new Action(delegate
                {
                    this._Ventana.IndicarInfoPosicionFijada(tag, info);
                }));
            }
        }
        private void SetNuevaPosicionTag(UInt32 codigoTag, BDDataContext dc, int? x, int? y, int? idZonaPlano, int? idZona)
        {
            if (this._Ventana != null)
            {
                this._Ventana.Invoke(new Action(delegate
                {
                    this._Ventana.IndicarNuevaPosicion(codigoTag, dc, x, y, idZonaPlano, idZona);
                }));
            }
        }
        public void SetTagFueraCentro(UInt32 codigoTag, Boolean fuera)
        {
            if (this._Ventana != null)
            {
                this._Ventana.Invoke(new Action(delegate
                {
                    this._Ventana.IndicarTagFueraCentro(codigoTag, fuera);
                }));
            }
        }
        public void SetTagEnAlarma(UInt32 codigoTag, Boolean enAlarma)
        {
            if (this._Ventana != null)
            {
                this._Ventana.Invoke(new Action(delegate
                {
                    this._Ventana.IndicarTagEnAlarma(codigoTag, enAlarma);
                }));
            }
        }
        public void SetPotenciasTag(UInt32 codigoTag, Int32 idZonaPlanta, List<PotenciaRecibida> lista)
        {
            if (this._Ventana != null)
            {
                this._Ventana.Invoke(new Action(delegate
                {
                    this._Ventana.ActualizarPotenciasTag(codigoTag, idZonaPlanta, lista);
                }));
            }
        }

        private void SetErroresReceivers(UInt32 receiver, Double errores)
        {
            if (this._Ventana != null)
            {
                this._Ventana.Invoke(new Action(delegate
                {
                    this._Ventana.SetErroresReceiver(receiver, errores);
                }));
            }
        }
        #region LOGS POTENCIAS
        /// <summary>
        /// Static so that callers without the service instance can log. It reaches the instance
        /// through PosicionTag.Servicio and does nothing when that is null or the tag is not being
        /// logged.
        /// </summary>
        internal static void EscribirLogPotenciasRecibidas(uint tag, uint receiver, uint rssi, bool esRaw)
        {
            // A tag being saved to CSV (ComenzarAEscribirPotenciasEnCSV) gets the power in its current row.
            Dictionary<uint, LogPotencias> logs = PosicionTag.Servicio?._LogPotenciasACSV;
            // The rssi is cast to int before being stored in the tag's current row.
            if (logs != null)
                lock (logs)
                    if (logs.TryGetValue(tag, out LogPotencias log))
                        log.InsertarFilaPotencias(receiver, (int)rssi);
        }
        internal static void EscribirLogPotenciasRecibidas(string cad)
        {
        }
        internal static string ConvertirByteArrayAString(byte[] bytearray)
        {
            return "";
        }
        #endregion
        /// <summary>
        /// Starts or extends CSV power logging for a tag. Calling it again for a tag already
        /// registered keeps its LogPotencias and only updates FechaFin.
        /// </summary>
        public void ComenzarAEscribirPotenciasEnCSV(uint tag, DateTime fechaFin)
        {
            lock (_LogPotenciasACSV)
            {
            if (!_LogPotenciasACSV.ContainsKey(tag))
                _LogPotenciasACSV[tag] = new LogPotencias();
            // Tag and FechaFin are set on both new and existing entries, so a repeated call moves
            // the end date.
            _LogPotenciasACSV[tag].Tag = tag;
            _LogPotenciasACSV[tag].FechaFin = fechaFin;
            }
        }

        /// <summary>
        /// Moves the tag's end date to today at midnight. The entry is not removed here, so
        /// EscribirLogPotenciasRecibidas still finds it, and unknown tags are ignored.
        /// </summary>
        public void FinEscribirPotenciasEnCSV(uint tag)
        {
            lock (_LogPotenciasACSV)
            if (_LogPotenciasACSV.ContainsKey(tag))
                _LogPotenciasACSV[tag].FechaFin = DateTime.Now.Date;
        }
        /// <summary>
        /// Loads the newest stored location for a tag and applies it to _PosicionesTag and the
        /// window. It returns early if the tag resource, any location, or the location's zone is
        /// missing.
        /// </summary>
        private void ActualizarPosicionTag(BDDataContext dc, uint tag)
        {            
            REC_Recurso recurso = DarTag(dc, tag);            
            if (recurso == null)
                return;

            // The newest location is looked up by the tag resource first. If there is none, the
            // newest location of the person the tag is assigned to is used.
            LOC_Localizacion localizacion = dc.LOC_Localizacions.Where(x => x.IDRecursoTag == recurso.ID).OrderByDescending(x => x.Fecha).FirstOrDefault();
            if (localizacion == null)
            {
                if (!recurso.IDPersona.HasValue)
                    return;
                localizacion = dc.LOC_Localizacions.Where(x => x.IDPersonaLocalizada == recurso.IDPersona.Value).OrderByDescending(x => x.Fecha).FirstOrDefault();
                if (localizacion == null)
                    return;
            }
            if (!localizacion.IDZona.HasValue)
                return;
            // A tag with no entry yet is reported as OK here, and its entry is added further
            // down.
            if (_PosicionesTag.ContainsKey(tag) && _PosicionesTag[tag].ListaZonas.Select(x => x.IDZona).Contains(localizacion.IDZona.Value))
                this.SetInfoActualizacionPosicionTag(tag, FServicioRoamAlert.InfoPosicionTag.NO_VARIACION);
            else
                this.SetInfoActualizacionPosicionTag(tag, FServicioRoamAlert.InfoPosicionTag.OK);

            // The plant is resolved before the entry is created, from the location's zone.
            int idPlanta = DarZonaPlanta(dc, localizacion.IDZona.Value);
            if (!_PosicionesTag.ContainsKey(tag))
            {
                _PosicionesTag.Add(tag, new PosicionTag());
            }

            // UltimaVezProcesado is refreshed even when the location below turns out to be already
            // applied.
            _PosicionesTag[tag].UltimaVezProcesado = DateTime.Now;
            // The same location record was already applied on an earlier call, so position, zones
            // and the window are left unchanged.
            if (_PosicionesTag[tag].UltimoIDLocalizacion == localizacion.ID)
                return;


            // X and Y are cast to Int32 and stay null when the record has no coordinates.
            _PosicionesTag[tag].X = localizacion.X.HasValue ? (Int32?)(Int32)localizacion.X.Value : null;
            _PosicionesTag[tag].Y = localizacion.Y.HasValue ? (Int32?)(Int32)localizacion.Y.Value : null;
            _PosicionesTag[tag].UltimaVezVisto = localizacion.Fecha;
            _PosicionesTag[tag].UltimaDeteccion = localizacion.Fecha;
            _PosicionesTag[tag].IDPlanta = idPlanta;
            this.SetNuevaPosicionTag(tag, dc, localizacion.X.HasValue ? (Int32?)(Int32)localizacion.X.Value : null, localizacion.Y.HasValue ? (Int32?)(Int32)localizacion.Y.Value : null, localizacion.IDZonaPlano, localizacion.IDZona);
            // The zone list is replaced by a single presence for the location's zone.
            _PosicionesTag[tag].ListaZonas.Clear();
            PresenciaZona presencia = new PresenciaZona();
            presencia.IDZona = localizacion.IDZona.Value;
            presencia.UltimaDeteccion = localizacion.Fecha;
            // This check must run before UltimoIDLocalizacion is overwritten below. The first
            // location loaded for a tag (ID still 0) leaves FechaEntrada unset, and later ones use
            // the location date as the entry time.
            if (_PosicionesTag[tag].UltimoIDLocalizacion != 0)
                presencia.FechaEntrada = localizacion.Fecha;
            _PosicionesTag[tag].UltimoIDLocalizacion = localizacion.ID;
            _PosicionesTag[tag].ListaZonas.Add(presencia);
        }
        /// <summary>
        /// Asks the window to reload its receiver list. IniciarLocalizacion calls it after
        /// _Receivers has been rebuilt.
        /// </summary>
        private void CargarReceivers()
        {
            if (_Ventana != null)
            {
                _Ventana.Invoke(new Action(delegate
                {
                    _Ventana.CargarListaReceivers();
                }));
            }
        }
        private void CargarFirmware()
        {
            if (_Ventana != null)
            {
                _Ventana.Invoke(new Action(delegate
                {
                    _Ventana.CargarListaFirmwares();
                }));
            }
        }

        /// <summary>
        /// Shows in the window the receiver type reported by a bus.
        /// </summary>
        private void CargarTipoReceiver(UInt32 nSerie, BusRoamAlert.Receiver.TipoReceiver tipo)
        {
            if (_Ventana != null)
            {
                _Ventana.Invoke(new Action(delegate
                {
                    _Ventana.SetTipoReceiver(nSerie, tipo);
                }));
            }
        }

        /// <summary>
        /// Ends the protocol on each open bus in order. An exception stops the loop at that bus and
        /// is logged and shown as an error.
        /// </summary>
        public void DetenerLocalizacion()
        {
            try
            {
                var config = base.Configuracion as ConfiguracionServicioRoamAlert;
                foreach (BusRoamAlert bus in this._Buses)
                {
                    bus.FinalizarProtocolo();
                }
            }
            catch (Exception ex)
            {
                PGLog.LogError("Error deteniendo el sistema de localizacion", ex);
                MensajeLog("", "Error deteniendo el sistema de localizacion: " + ex.Message, FServicioRoamAlert.TipoMensajeLog.ERROR);
            }
        }
        /// <summary>
        /// Rebuilds buses and receivers from the configuration and the database, then registers
        /// each receiver on the buses. Call DetenerLocalizacion first if buses from an earlier call
        /// are still running, because _Buses is cleared here without finalizing them.
        /// </summary>
        public void IniciarLocalizacion(BDDataContext dc)
        {
            _Buses.Clear();
            // Distinct ensures each configured port is opened once. Ports whose protocol does not
            // start are skipped without an error here.
            foreach (String puerto in ((base.Configuracion as ConfiguracionServicioRoamAlert).PuertosCOM.Distinct()))
            {
                BusRoamAlert bus = new BusRoamAlert();
                if (bus.IniciarProtocolo(puerto, this))
                {
                    _Buses.Add(bus);
                }
            }

            _Receivers.Clear();
            // Only operational resources of the RoamAlert receiver, exciter, WTR and NX types are
            // loaded.
            var listaReceivers = (from x in dc.REC_Recursos where (x.IDTipoRecurso == (int)eTipoRecurso.Receiver_RoamAlert || x.IDTipoRecurso == (int)eTipoRecurso.Excitador_RoamAlert || x.IDTipoRecurso == (int)eTipoRecurso.WTR_RoamAlert || x.IDTipoRecurso == (int)eTipoRecurso.NX0360 || x.IDTipoRecurso == (int)eTipoRecurso.NX0310 || x.IDTipoRecurso == (int)eTipoRecurso.NX0050 || x.IDTipoRecurso == (int)eTipoRecurso.NX0030) && x.IDTipoEstadoRecurso == (int)eTipoEstadoRecurso.OPERATIVO select x).ToList();
            // Each resource's configuration is read once here, and that result is reused below
            // when building receivers and setting bus parameters.
            var listaAux = (from x in listaReceivers select new { Recurso = x, Config = x.LeerConfiguracion() as DispositivoRoamAlert, Zona = x.IDZona }).ToList();
            foreach (var r in listaAux)
            {
                // A resource is skipped when its configuration does not read as a
                // DispositivoRoamAlert, when it has no zone, or when its device code is already in
                // _Receivers, so the first resource with a given code is the one kept.
                if (r.Config != null)
                {
                    if (r.Zona != null && !_Receivers.Exists(x => x.ID == r.Config.Codigo_UInt))
                    {
                        Size tam;
                        Point p = DarPuntoDeZonaReceiver(dc, r.Recurso, out tam);
                        // WTR devices are added with Config.Codigo as their serial number, while
                        // the other types use the resource's NSerie.
                        if (r.Recurso.IDTipoRecurso != (int)eTipoRecurso.WTR_RoamAlert)
                        {
                            Int32 tipoReceiver = r.Recurso.IDTipoRecurso;
                            // A generic receiver whose configuration flags it as NX050 is stored
                            // with type NX0050. This changes its update flags and the NX0050
                            // argument passed to AnadirReceiver.
                            if (tipoReceiver == (int)eTipoRecurso.Receiver_RoamAlert && (r.Config as ReceiverRoamAlert).EsNX050)
                                tipoReceiver = (int)eTipoRecurso.NX0050;
                            // The same constants, 4 and 70, are passed as M and B for every
                            // receiver.
                            Receiver receiver = new Receiver(r.Recurso.ID, r.Config.Codigo_UInt, r.Recurso.NSerie, tipoReceiver, p, tam.Width, tam.Height, 4, 70, DarZonaPlanta(dc, r.Zona.Value), r.Zona.Value);
                            // The maximum power is copied only when EsReceiver accepts the
                            // resource's database type, which may differ from the type stored
                            // above.
                            if (EsReceiver(r.Recurso.IDTipoRecurso))
                                receiver.PotenciaMaxima = (r.Config as ReceiverRoamAlert).PotenciaMaxima;
                            _Receivers.Add(receiver);
                        }
                        else
                            _Receivers.Add(new Receiver(r.Recurso.ID, r.Config.Codigo_UInt, r.Config.Codigo, r.Recurso.IDTipoRecurso, p, tam.Width, tam.Height, 4, 70, DarZonaPlanta(dc, r.Zona.Value), r.Zona.Value));
                    }
                }
            }
            // The window list is loaded after all receivers are built and before they are
            // registered on the buses.
            CargarReceivers();
            foreach (Receiver recep in _Receivers)
            {
                // NX0030 receivers are only shown as UHF in the window and are not registered on
                // any bus.
                if (recep.IDTipoRecurso == (int)eTipoRecurso.NX0030)
                {
                    CargarTipoReceiver(recep.ID, BusRoamAlert.Receiver.TipoReceiver.UHF);
                    continue;
                }
                // Every receiver is registered on every open bus. If no bus started, only NX0030
                // types reach the window.
                foreach (BusRoamAlert bus in this._Buses)
                {
                    // The NX0050 flag comes from the stored type, so the promotion of NX050
                    // generic receivers above applies here.
                    BusRoamAlert.Receiver.TipoReceiver tipo = bus.AnadirReceiver(recep.IDRecurso, recep.ID, (recep.IDTipoRecurso == (int)eTipoRecurso.NX0050));
                    // receptorBD is always found, because every entry in _Receivers was built from an item
                    // in listaAux with the same resource ID.
                    var receptorBD = listaAux.FirstOrDefault(x => x.Recurso.ID == recep.IDRecurso);
                    // NX0360 receivers get their door sensor, auxiliary light and bypass settings
                    // on each bus, but only when their configuration is an NX0360.
                    if (recep.IDTipoRecurso == (int)eTipoRecurso.NX0360)
                    {
                        if (receptorBD.Config is NX0360)
                        {
                            bus.SetParamsNX0360(recep.ID, (receptorBD.Config as NX0360).UtilizarSensorPuerta, (receptorBD.Config as NX0360).EntradaSensorPuerta, (receptorBD.Config as NX0360).ActivarLuzAuxiliar, (receptorBD.Config as NX0360).SalidaLuzAuxiliar, (receptorBD.Config as NX0360).UtilizarBypass, (receptorBD.Config as NX0360).EntradaBypass, (receptorBD.Config as NX0360).SegundosBypass);
                        }
                    }
                    else if (recep.IDTipoRecurso==(int) eTipoRecurso.WTR_RoamAlert)
                    {
                        if(receptorBD.Config is WTRRoamAlert)
                        {
                            Size tam;
                            Point p = DarPuntoDeZonaReceiver(dc, receptorBD.Recurso, out tam);
                            // A WTR gets its address and the result of DarReceiverMasCercano for
                            // its zone point, excluding its own code.
                            bus.SetDireccionWTR(receptorBD.Config.Codigo_UInt, (byte)(receptorBD.Config as WTRRoamAlert).Direccion, DarReceiverMasCercano(p, receptorBD.Config.Codigo_UInt));
                        }
                        
                    }


                    // The type is reported only for the first bus, so the window gets one type per
                    // receiver even with several buses.
                    if (bus == this._Buses.First())
                        CargarTipoReceiver(receptorBD.Config.Codigo_UInt, tipo);
                }
            }
            // This message is logged even when no receiver or bus was loaded.
            MensajeLog("", "Leída configuración de receivers", FServicioRoamAlert.TipoMensajeLog.INFO);
        }


        #region Desde Engine
        /// <summary>
        /// Shows in the window the person and receiver for a detected UHF tag.
        /// </summary>
        internal void TagUHFDetectado(int idPersona, String nombre, uint idReceiver)
        {
            if (this._Ventana != null)
            {
                this._Ventana.Invoke(new Action(delegate
                {
                    this._Ventana.TagUHFDetectado(idPersona,nombre,idReceiver);
                }));
            }
        }
        #endregion
        #region Coordinador
        /// <summary>
        /// Passes the current list of detected UHF persons to the window.
        /// </summary>
        internal void ListaPersonasUHFDectectadas(List<int> personas)
        {
            if (this._Ventana != null)
            {
                this._Ventana.Invoke(new Action(delegate
                {
                    this._Ventana.ListaPersonasUHFDectectadas(personas);
                }));
            }
        }
        #endregion
    }
}
