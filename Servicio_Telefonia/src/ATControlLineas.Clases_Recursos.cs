/*
 * Keeps the service's set of IP telephony lines in step with the resource table and holds the data
 * types used for remote programming and calls. ActualizacionRecursos runs repeatedly. On each pass
 * it reads the resources of five type IDs, creates or replaces lines whose IP or MAC changed, and
 * drops lines whose resource is gone. Any change triggers a UI table rebuild and an event. A set
 * of static helpers pulls single fields out of a resource's configuration text and maps phone
 * codes to resource IDs. The remaining public methods find a line by resource ID and forward
 * coding and access requests to it; broadcast UDP frames discover, configure and reset devices by
 * MAC.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using VoIP;
using BD;
using PAComun;
using PGNucleo;
using CSTA;
using System.Threading;
using System.Xml.Serialization;
using System.Net;
using System.IO;
using Servicio_Telefonia.IP;
using System.Net.NetworkInformation;
using PAComun.ConfiguracionRecursosXML;
using System.Net.Sockets;
using System.Data.Linq;
using System.Security.Cryptography;
using PAComun.ServicioTelefonia;
using static Servicio_Telefonia.Servicio_Telefonia;

namespace Servicio_Telefonia
{
	public partial class ATControlLineas
	{
        private static Dictionary<Type, List<Type>> _ListaEventosLineas = new Dictionary<Type, List<Type>>();
        private static Dictionary<int, string> _CacheParametrosTeleprog = new Dictionary<int, string>();
        private static StreamWriter _Fich = null;

        /// <summary>
        /// One remote programming, reading or firmware job for a terminal, serialized as XML; its
        /// Estado setter is what drives completion handling back into ATControlLineas.
        /// </summary>
        public class Teleprogramacion : PGObjetoSerializableXML
        {
            public enum TipoProgramacion
            {
                TELEPROGRAMAR,
                FIRMWARE,
                TELELEER,
                FIRMWAREDISPOSITIVO,
				DATAFLASH,
				OVERLAY
			}
            /// <summary>
            /// XmlSerializer needs a public parameterless constructor to rebuild instances from the
            /// serialized list.
            /// </summary>
            public Teleprogramacion()
            {
            }

            EstadoTeleprogramacion _Estado;
            int _Porcentaje;

            /// <summary>
            /// Excluded from XML, so a deserialized job has this null until it is reassigned; while
            /// null, state and percentage changes notify no one, though the database row deletion
            /// in Estado still runs.
            /// </summary>
            [XmlIgnore]
            internal ATControlLineas ControlLineas{ get; set; }

            /// <summary>
            /// Null means the job has no SAT_ProgramacionPendiente row, so finishing it deletes
            /// nothing from the database.
            /// </summary>
            public int? IDTeleprogBD { get; set; }
            public int IDTerminal { get; set; }
            public string Extension { get; set; }
			public int Parametro { get; set; }
            public string Valor { get; set; }
            public int PosDF { get; set; }
            public bool NoCaduca { get; set; }
            public string Mascara { get; set; }
            /// <summary>
            /// Assigning TERMINADO or ERROR runs the completion handling for the job's Tipo; other
            /// values only store and notify.
            /// </summary>
            public EstadoTeleprogramacion Estado
            {
                get
                {
                    return _Estado;
                }
                set
                {
                    // The change notification fires only when the value differs, so assigning the
                    // same state twice notifies once.
                    if (_Estado != value)
                    {
                        _Estado = value;
                        if (ControlLineas != null)
                        {
                            ControlLineas.NotificarCambioEstadoTeleprog(this);
                        }
                    }
                    // Unlike the notification above, this block runs on every assignment of
                    // TERMINADO or ERROR, even a repeated one, so ProgParamTerminada can be called
                    // again for a job already finished.
                    if (value == EstadoTeleprogramacion.TERMINADO || value == EstadoTeleprogramacion.ERROR)
                    {
                        if (this.Tipo == TipoProgramacion.TELEPROGRAMAR)
                        {
                            if (value == EstadoTeleprogramacion.TERMINADO)
                            {
                                if (ControlLineas != null)
                                {
                                    ControlLineas.ProgParamTerminada(this);
                                }
                            }
                            // For parameter programming the pending row is removed on both success
                            // and error, so a failed job is not retried from the database.
                            if (IDTeleprogBD != null)
                            {
                                BDDataContext dc = new BDDataContext();
                                SAT_ProgramacionPendiente pr = (from x in dc.SAT_ProgramacionPendientes where x.IDTeleprogramacion == IDTeleprogBD select x).FirstOrDefault();
                                if (pr != null)
                                {
                                    dc.SAT_ProgramacionPendientes.DeleteOnSubmit(pr);
                                    dc.SubmitChanges();
                                }
                            }
                        }
                        else if (Tipo == TipoProgramacion.TELELEER)
						{
                            // A read job never calls ProgParamTerminada; ending it only clears its
                            // pending row.
                            if (IDTeleprogBD != null)
                            {
                                BDDataContext dc = new BDDataContext();
                                SAT_ProgramacionPendiente pr = (from x in dc.SAT_ProgramacionPendientes where x.IDTeleprogramacion == IDTeleprogBD select x).FirstOrDefault();
                                if (pr != null)
                                {
                                    dc.SAT_ProgramacionPendientes.DeleteOnSubmit(pr);
                                    dc.SubmitChanges();
                                }
                            }
                        }
						else if (this.Tipo == TipoProgramacion.FIRMWARE || this.Tipo == TipoProgramacion.FIRMWAREDISPOSITIVO|| this.Tipo == TipoProgramacion.DATAFLASH || this.Tipo == TipoProgramacion.OVERLAY)
						{
							// Firmware, device firmware, dataflash and overlay jobs act only on
							// TERMINADO; ERROR leaves nothing done here and no database row is
							// touched for these kinds.
							if (value == EstadoTeleprogramacion.TERMINADO)
							{
                                if (ControlLineas != null)
                                {
                                    ControlLineas.ProgParamTerminada(this);
                                }
                                // Persists the job list after the completion callback so the
                                // finished state is saved.
                                ControlLineas.SerializarLista();
                            }
                        }

                    }
                }
            }
            public int TipoTerminal { get; set; }
            public DateTime? FechaUltimoIntento { get; set; }
            public int nIntentos { get; set; }
            public string TextoError { get; set; }
            public TipoProgramacion Tipo { get; set; }
            public int IDRecurso { get; set; }
            public int TipoDispositivo { get; set; }
            /// <summary>
            /// Progress changes notify the same way as state changes, again only when the value
            /// actually differs.
            /// </summary>
            public int PorcentajeFirmware
            {
                get
                {
                    return _Porcentaje;
                }
                set
                {
                    if (_Porcentaje != value)
                    {
                        _Porcentaje = value;
                        if (ControlLineas != null)
                        {
                            ControlLineas.NotificarCambioEstadoTeleprog(this);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Data for one outgoing call waiting to be placed, including its text variants, target
        /// extension and priority.
        /// </summary>
        private class LlamadaPendiente
        {
            public DateTime Fecha { get; set; }
            public Guid? LineaOrigen { get; set; }
            public int? IDAviso { get; set; }
            public string TextoLlamada { get; set; }
            public string TextoMedio { get; set; }
            public string TextoLargo { get; set; }
            public string ExtensionOrigen { get; set; }
            public PAComun.ServicioTelefonia.EfectuarLlamada.TipoLlamada Tipo { get; set; }
            public bool Inicial { get; set; }
            public Guid IDLlamada { get; set; }
            public bool SinAudio { get; set; }
            public PAComun.ServicioTelefonia.EfectuarLlamada.ExtensionLlamada ExtensionDestino { get; set; }
            public int Prioridad { get; set; }
        }
        /// <summary>
        /// A queued whole-terminal action: read all parameters or program all parameters of
        /// IDTerminal.
        /// </summary>
        private class AccionTeleprogPendiente
        {
            public enum TAccionTeleprog
            {
                LEERTODO,
                PROGRAMARTODO,
            }
            public TAccionTeleprog Accion { get; set; }
            public int IDTerminal { get; set; }
        }
        /// <summary>
        /// Describes a call the service expects to arrive from a line or terminal, with its start
        /// time and kind; Extra and Extra2 carry kind-specific data as plain objects.
        /// </summary>
        public class LlamadaEsperada
        {
            public enum TTipoLlamada
            {
                ALARMA,
                CODIFICACION,
				ALARMADIRECTA,
				NORMAL,
				ATX,
			}
            public DateTime FechaInicio { get; set; }
            public string Extension { get; set; }
            public int IDLineaIP { get; set; }
            public int IDTerminal { get; set; }
            public TTipoLlamada TipoLlamada { get; set; }
            public Object Extra { get; set; }
			public Object Extra2 { get; set; }
		}
        /// <summary>
        /// Pairs an extension with a Stopwatch so elapsed time can be measured per extension.
        /// </summary>
        public class ControlExtension
        {

            public Stopwatch Cronometro { get; set; }
            public string Extension { get; set; }
        }

        /// <summary>
        /// Phone code to resource ID, filled by CargarExtensionHabitaciones and read by
        /// GetIDTerminalPorTelefono; every access locks the dictionary itself.
        /// </summary>
        private static Dictionary<string, int> _ListaExtensiones = new Dictionary<string, int>();
        /// <summary>
        /// Snapshot of one resource's network fields taken during the database scan, so the line
        /// can be built later inside the lock on _LineasIP.
        /// </summary>
        public class CrearLineaIP
        {
            public int IDTipoRecurso { get; set; }
            public int Id { get; set; }
            public string Ip { get; set; }
            public string Mac { get; set; }
            public string Telefono { get; set; }
            public string Mascara { get; set; }
            public string Gateway { get; set; }
        }
        /// <summary>
        /// Reconciles _LineasIP with the resource table in one pass: scans the resources, applies
        /// queued creations, removes lines for deleted resources, and announces any change. Any
        /// exception ends the pass quietly, and the log-check counter still advances.
        /// </summary>
        internal void ActualizacionRecursos()
        {
            using (var dc = new BDDataContext())
            {
                List<CrearLineaIP> crear = new List<CrearLineaIP>();
                try
                {
                    bool Modificado = false;
                    // Three families are handled: -44 resources are queued for later creation,
                    // -500 and -516 become terminal lines, and -28 and -35 become NX0370 lines
                    // tied to a parent resource.
                    foreach(var recursoIP in dc.REC_Recursos.Where(x=>x.IDTipoRecurso == -28 || x.IDTipoRecurso == -35 || x.IDTipoRecurso == -44 || x.IDTipoRecurso == -500 || x.IDTipoRecurso == -516))
                    {
                        bool LineaModificada = false;
                        // Type -44 needs a zone; lines for it are not built here but queued in
                        // crear and built under the lock below.
                        if (recursoIP.IDTipoRecurso == -44)
                        {
                            if(recursoIP.IDZona != null)
                            {
                                string ip = GetCampoConfig(recursoIP, "IP");
                                string mac = GetCampoConfig(recursoIP, "Mac");
                                string extension = GetCampoConfig(recursoIP, "Telefono");
                                string mascara = GetCampoConfig(recursoIP, "Mascara");
                                string gateway = GetCampoConfig(recursoIP, "Gateway");
                                LineaFenbeniaIP linea = _LineasIP.FirstOrDefault(x =>x.ID == recursoIP.ID);
                                // A missing line is queued even if IP or MAC is empty, while an
                                // existing one is only replaced when both are present and one of
                                // them changed.
                                if(linea == null)
                                {
                                    crear.Add(new CrearLineaIP() { Id = recursoIP.ID, IDTipoRecurso = -44,Gateway = gateway, Ip = ip, Mac = mac, Mascara = mascara, Telefono = extension });
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(ip) && !string.IsNullOrEmpty(mac))
                                    {
                                        // The stored Mac comes from ProcesarMac, so the raw
                                        // configuration value goes through the same function
                                        // before comparing; otherwise every pass would see a
                                        // change and rebuild the line.
                                        if (ip != linea.IP || ProcesarMac(mac) != linea.Mac)
                                        {
                                            crear.Add(new CrearLineaIP() { Id = recursoIP.ID, IDTipoRecurso = -44, Gateway = gateway, Ip = ip, Mac = mac, Mascara = mascara, Telefono = extension });
                                        }
                                    }
                                }
                            }
                        }
                        else if(recursoIP.IDTipoRecurso == -500 || recursoIP.IDTipoRecurso == -516)
                        {
                            // Terminal lines need a zone and both IP and MAC; without them an
                            // existing line is left as it is.
                            if (recursoIP.IDZona != null)
                            {
                                string direccionIp = GetCampoConfig(recursoIP, "DireccionIP");
                                string direccionMac = GetCampoConfig(recursoIP, "DireccionMAC");
                                string codigoLinea = GetCampoConfig(recursoIP, "NombreSIP");
                                string mascara = GetCampoConfig(recursoIP, "MascaraIP");
                                string gateway = GetCampoConfig(recursoIP, "Gateway");
                                if (!string.IsNullOrEmpty(direccionIp) && !string.IsNullOrEmpty(direccionMac))
                                {
                                    LineaFenbeniaIP linea = _LineasIP.FirstOrDefault(x => x.ID == recursoIP.ID);
                                    if (linea == null)
                                    {
                                        linea = new LineaFenbeniaTerminalIP();
                                        LineaModificada = true;
                                    }
                                    else
                                    {
                                        // On an IP or MAC change the old line is finalized and
                                        // removed before a fresh one is built, so the list never
                                        // holds two lines for one resource ID.
                                        if(direccionIp != linea.IP || ProcesarMac(direccionMac) != linea.Mac)
                                        {
                                            linea.Finalizar();
                                            _LineasIP.RemoveAll(x => x.ID == recursoIP.ID);
                                            linea = new LineaFenbeniaTerminalIP();
                                            LineaModificada = true;
                                        }	
									}
									// Unchanged lines skip this, so a running line is not
									// restarted on every pass.
									if (LineaModificada)
									{
										// The new line is a terminal line, so it is configured
										// through NewSetParams with the line code, type ID, mask
										// and gateway, then started and added.
										LineaFenbeniaTerminalIP term = linea as LineaFenbeniaTerminalIP;
										if (term != null)
										{
											term.NewSetParams(direccionIp, ProcesarMac(direccionMac), recursoIP.ID, recursoIP.IDTipoRecurso, codigoLinea, Thread.CurrentThread.CurrentUICulture, mascara, gateway);
											term.Iniciar(this);
											_LineasIP.Add(linea);
											Modificado = true;
										}
									}
                                }
                            }
                        }
						else
                        {
                            // These types are only handled when they have a parent resource, whose
                            // terminal configuration supplies the phone number.
                            if (recursoIP.IDRecursoPadre != null)
                            {
                                Dispositivo_IP conf = recursoIP.LeerConfiguracion() as Dispositivo_IP;
                                // An NX0390 configuration with UsarConexionIP false is skipped
                                // entirely, so no line is created or updated for it.
                                if (recursoIP.IDTipoRecurso == -35)
                                {
                                    NX0390 nx035 = conf as NX0390;
                                    if (nx035 != null)
                                    {
                                        if (!nx035.UsarConexionIP)
                                        {
                                            continue;
                                        }
                                    }
                                }
                                LineaFenbeniaIP linea = _LineasIP.FirstOrDefault(x => x.ID == recursoIP.ID);
                                if (linea == null)
                                {
                                    linea = new LineaFenbeniaIP_NX0370();
                                    LineaModificada = true;
                                }
                                // With IP or MAC empty nothing is started, even for a newly
                                // created line object, so that object is discarded.
                                if (!string.IsNullOrEmpty(conf.IP) && !string.IsNullOrEmpty(conf.Mac))
                                {
                                    // A change of parent resource also forces a rebuild, in
                                    // addition to IP and MAC changes.
                                    if (conf.IP != linea.IP || recursoIP.IDRecursoPadre != linea.IDTerminalPadre || ProcesarMac(conf.Mac) != linea.Mac)
                                    {
                                        linea.Finalizar();
                                        _LineasIP.RemoveAll(x => x.ID == recursoIP.ID);
                                        linea = new LineaFenbeniaIP_NX0370();
                                        LineaModificada = true;
                                    }
                                    if (LineaModificada)
                                    {
                                        // The phone number comes from the parent resource's
                                        // Terminal configuration, not from this resource.
                                        Terminal term = recursoIP.IDRecursoPadreREC_Recurso.LeerConfiguracion() as Terminal;
                                        linea.SetParams(conf.IP, ProcesarMac(conf.Mac), recursoIP.ID, recursoIP.IDRecursoPadre.Value, term.Telefono, Thread.CurrentThread.CurrentUICulture, conf.Mascara, conf.Gateway);
                                        linea.Iniciar(this);
                                        _LineasIP.Add(linea);
                                        Modificado = true;
                                    }
                                }
                            }
                        }
                    }

                    // Queued -44 creations and removals run under the lock on _LineasIP.
                    lock (_LineasIP)
                    {
                        foreach (var nueva in crear)
                        {
                            if (nueva.IDTipoRecurso == -44)
                            {
                                LineaFenbeniaIP linea = _LineasIP.FirstOrDefault(x => x.ID == nueva.Id);
                                if (linea != null)
                                {
                                    linea.Finalizar();
                                    _LineasIP.RemoveAll(x => x.ID == nueva.Id);
                                }
                                // The NX0015 line receives the resource ID in both the ID and
                                // parent ID positions, since these resources have no separate
                                // parent.
                                linea = new LineaFenbeniaIP_NX0015();
                                linea.SetParams(nueva.Ip, ProcesarMac(nueva.Mac), nueva.Id, nueva.Id, nueva.Telefono, Thread.CurrentThread.CurrentUICulture, nueva.Mascara, nueva.Gateway);
                                linea.Iniciar(this);
                                _LineasIP.Add(linea);
                                Modificado = true;
                            }
                        }

                        // Each line with a positive ID is checked against the table one query at a
                        // time; a line whose resource row is gone is finalized and dropped. ToList
                        // takes a copy first so the list can be changed inside the loop.
                        foreach (var quitar in _LineasIP.Where(x =>x.ID > 0 &&( dc.REC_Recursos.FirstOrDefault(y => y.ID == x.ID) == null)).ToList())
                        {
                            quitar.Finalizar();
                            _LineasIP.Remove(quitar);
                            Modificado = true;
                        }
                        // The window's IP table is rebuilt before the event is sent, and only if
                        // some line was added, replaced or removed in this pass.
                        if (Modificado)
                        {
                            var evt = new ATEvento_ActualizarEstadoIP();
                            ((FServicio_Telefonia)Servicio.Ventana).RehacerTablaIP();
                            Servicio.Servidor.EnviarEvento(Servicio, evt);
                        }                           
                    }
                }
                catch
                {
                }
                // Counts passes so the NX0015 log check runs once every five: with the counter at
                // 4 on entry it reaches 5 here, the check runs, and it goes back to 0.
                _NVueltas++;
				if (_NVueltas >= 5)
				{
					foreach (var linea in _LineasIP)
                    {
						if (linea is LineaFenbeniaIP_NX0015)
                        {
                            (linea as LineaFenbeniaIP_NX0015).ComprobarDescargaLog();
                        }
					}
					_NVueltas = 0;
				}
            }
        }

        /// <summary>
        /// Broadcasts a discovery frame for one MAC; send errors are swallowed, so the caller gets
        /// no sign of failure.
        /// </summary>
        internal void DiscoverUDP(string mac1)
        {
            // All three UDP frames are 108 bytes: two command bytes, then the MAC as ASCII from
            // offset 2. Unwritten bytes stay zero, so shorter strings end up zero-padded.
            byte[] buf = new byte[108];
            buf[0] = 0x30;
            buf[1] = 0x33;
            byte[] macBuf = ASCIIEncoding.ASCII.GetBytes(mac1);
            Array.Copy(macBuf, 0, buf, 2, macBuf.Length);

            try
            {
                // Sent to the limited broadcast address on port 10378, so the frame reaches every
                // device on the local segment.
                _SockUDP.SendTo(buf, new IPEndPoint(IPAddress.Parse("255.255.255.255"), 10378));
            }
            catch { }
        }
        /// <summary>
        /// Broadcasts new IP, mask and gateway for the device with the given MAC; unlike
        /// DiscoverUDP, socket errors reach the caller.
        /// </summary>
        internal void SetIPUDP(string mac1, string ip1, string mask, string gateway)
        {
            byte[] buf = new byte[108];
            buf[0] = 0x30;
            buf[1] = 0x31;

            byte[] ipBuf = ASCIIEncoding.ASCII.GetBytes(ip1);
            byte[] maskBuf = ASCIIEncoding.ASCII.GetBytes(mask);
            byte[] gateBuf = ASCIIEncoding.ASCII.GetBytes(gateway);
            // IP, mask and gateway start at offsets 14, 30 and 46, 16 bytes apart; text longer
            // than 16 bytes runs into the next field, and a string too long for the 108-byte
            // buffer makes Array.Copy throw.
            Array.Copy(ipBuf, 0, buf, 14, ipBuf.Length);
            Array.Copy(maskBuf, 0, buf, 30, maskBuf.Length);
            Array.Copy(gateBuf, 0, buf, 46, gateBuf.Length);

            // The MAC is copied last, so if it is longer than the 12 bytes before offset 14 it
            // overwrites the start of the IP field.
            byte[] macBuf = ASCIIEncoding.ASCII.GetBytes(mac1);
            Array.Copy(macBuf, 0, buf, 2, macBuf.Length);
            _SockUDP.SendTo(buf, new IPEndPoint(IPAddress.Parse("255.255.255.255"), 10378));
        }
        /// <summary>
        /// Broadcasts a reset frame for one MAC; send errors propagate to the caller.
        /// </summary>
        internal void ResetUDP(string mac1)
        {
            byte[] buf = new byte[108];
            buf[0] = 0x30;
            buf[1] = 0x30;
            byte[] macBuf = ASCIIEncoding.ASCII.GetBytes(mac1);
            Array.Copy(macBuf, 0, buf, 2, macBuf.Length);

            _SockUDP.SendTo(buf, new IPEndPoint(IPAddress.Parse("255.255.255.255"), 10378));
        }

        /// <summary>
        /// Passes a hang-up to the IP line whose LineaAlarma is this ATLinea; if no such line
        /// exists, the hang-up is ignored here.
        /// </summary>
        internal void NotificarColgadoLineaIP(ATLinea linea, VoIP.LineaVoIP.CallEndReason Razon)
        {
            LineaFenbeniaIP lineaip = _LineasIP.FirstOrDefault(x => x.LineaAlarma == linea);
            if (lineaip != null)
            {
                lineaip.OnLineaMasterColgada(linea);
            }
        }

        /// <summary>
        /// Reads one field by plain text search for the first "&lt;campo&gt;" and "&lt;/campo&gt;"
        /// pair, not by XML parsing. A null or empty field name or a null configuration returns
        /// null, and a missing closing tag makes Substring throw, which also returns null.
        /// </summary>
        public static string GetCampoConfig(BD.REC_Recurso recurso, string campo)
        {
            if (string.IsNullOrEmpty(campo) || recurso.Configuracion == null)
            {
                return null;
            }
            string strInicio = string.Format("<{0}>", campo);
            string strFin = string.Format("</{0}>", campo);

            try
            {
                string xml = recurso.Configuracion.ToString();
                // With "<a><Mac>AB</Mac></a>" and campo "Mac", "<Mac>" is found at 3 so pos1 is 8,
                // "</Mac>" is at 10, and the length 10 - 8 = 2 gives "AB".
                int pos1 = xml.IndexOf(strInicio) + strInicio.Length;
                return xml.Substring(pos1, xml.IndexOf(strFin) - pos1);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Same search over raw text; a null string throws inside the try and returns null.
        /// </summary>
        public static string GetCampoConfig(string strConfiguracion, string campo)
        {
            try
            {
                string strInicio = string.Format("<{0}>", campo);
                string strFin = string.Format("</{0}>", campo);
                int pos1 = strConfiguracion.IndexOf(strInicio) + strInicio.Length;
                return strConfiguracion.Substring(pos1, strConfiguracion.IndexOf(strFin) - pos1);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the first resource whose field equals valor, or null. Since a resource without
        /// configuration yields null, a null valor matches the first such resource.
        /// </summary>
        public static BD.REC_Recurso BuscarTerminalPorCampo(List<BD.REC_Recurso> lista, string campo, string valor)
        {
            foreach (var term in lista)
            {
                try
                {
                    if (GetCampoConfig(term, campo) == valor)
                    {
                        return term;
                    }
                }
                catch
                {
                }
            }
            return null;
		}

        /// <summary>
        /// Resolves a phone code among code rows of type -1 or -77 and returns the first matching
        /// resource, or null when no code matches.
        /// </summary>
        public static BD.REC_Recurso DarDect(string telefono, BD.BDDataContext dc)
        {
            VREC_CodigoRecurso tel = (from x in dc.VREC_CodigoRecursos where (x.IDTipoRecurso == -1 || x.IDTipoRecurso == -77) && x.Codigo == telefono select x).FirstOrDefault();
            if(tel == null)
            {
                return null;
            }
            return (from x in dc.REC_Recursos where x.ID == tel.IDRecurso select x).FirstOrDefault();
        }

        /// <summary>
        /// Fills _ListaExtensiones from type -5 codes, then from the Telefono field of -44 lines;
        /// an exception stops loading but keeps the entries already added.
        /// </summary>
        private static void CargarExtensionHabitaciones(BD.BDDataContext dc)
        {
            lock(_ListaExtensiones)
            {
                try
                {
                    foreach (var tel in (from x in dc.VREC_CodigoRecursos where x.IDTipoRecurso == -5 select x))
                    {
                        _ListaExtensiones[tel.Codigo] = tel.IDRecurso;
                    }
                    //Lineas IP
                    foreach (var linea in (from x in dc.REC_Recursos where x.IDTipoRecurso == -44 select x))
                    {
                        // Entries are keyed by phone, so a -44 line whose phone equals a -5 code
                        // overwrites that entry with the line's ID.
                        string telefono = GetCampoConfig(linea, "Telefono");
                        if (!string.IsNullOrEmpty(telefono))
                        {
                            _ListaExtensiones[telefono] = linea.ID;
                        }
                    }
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Returns the resource ID for a phone code, or null when it was never loaded.
        /// </summary>
        public static int? GetIDTerminalPorTelefono(string telefono)
        {
            lock(_ListaExtensiones)
            {
                try
                {
                    // The indexer throws on a missing key, and a null telefono throws as well;
                    // both exceptions are caught and give null.
                    return _ListaExtensiones[telefono];
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Coding requests apply only to LineaFenbeniaTerminalIP lines; they are dropped without
        /// error for unknown terminals or other line types.
        /// </summary>
        public void SetAlarmaCodificar(AlarmaCodificar alarma)
        {
            int idTerminal = alarma.IdTerminal;
            LineaFenbeniaIP linea = _LineasIP.FirstOrDefault(x => x.ID == idTerminal);
            if (linea == null)
            {
                return;
            }
            if(!(linea is LineaFenbeniaTerminalIP))
            {
                return;
            }

            (linea as LineaFenbeniaTerminalIP).SetAlarmaCodificar(alarma);
        }
        /// <summary>
        /// Like SetAlarmaCodificar: the task is forwarded only when the resource ID maps to a
        /// LineaFenbeniaTerminalIP line, and dropped silently otherwise.
        /// </summary>
        public void SetTareaCodificar(TareaCodificar tarea)
        {
            int idTerminal = tarea.IdTerminal;
            LineaFenbeniaIP linea = _LineasIP.FirstOrDefault(x => x.ID == idTerminal);
            if (linea == null)
            {
                return;
            }
            if (!(linea is LineaFenbeniaTerminalIP))
            {
                return;
            }

            (linea as LineaFenbeniaTerminalIP).SetTareaCodificar(tarea);
        }
		/// <summary>
		/// Removal follows the same lookup and is ignored for unknown terminals or other line
		/// types.
		/// </summary>
		public void EliminarAlarmaCodificar(AlarmaCodificar alarma)
        {
            int idTerminal = alarma.IdTerminal;
            LineaFenbeniaIP linea = _LineasIP.FirstOrDefault(x => x.ID == idTerminal);
            if (linea == null)
            {
                return;
            }
            if (!(linea is LineaFenbeniaTerminalIP))
            {
                return;
            }

            (linea as LineaFenbeniaTerminalIP).EliminarAlarmaCodificar(alarma);
        }
		/// <summary>
		/// Task removal uses the same lookup by resource ID, and nothing happens when no terminal
		/// line matches.
		/// </summary>
		public void EliminarTareaCodificar(TareaCodificar tarea)
        {
            int idTerminal = tarea.IdTerminal;
            LineaFenbeniaIP linea = _LineasIP.FirstOrDefault(x => x.ID == idTerminal);
            if (linea == null)
            {
                return;
            }
            if (!(linea is LineaFenbeniaTerminalIP))
            {
                return;
            }

            (linea as LineaFenbeniaTerminalIP).EliminarTareaCodificar(tarea);
        }
		/// <summary>
		/// The access notice is dropped without error unless the terminal has a
		/// LineaFenbeniaTerminalIP line.
		/// </summary>
		public void NotificarAcceso(int idTrabajador, int idTerminal,bool SoloInicioSesion)
        {
            LineaFenbeniaIP linea = _LineasIP.FirstOrDefault(x => x.ID == idTerminal);
            if(linea == null)
            {
                return;
            }
            if (!(linea is LineaFenbeniaTerminalIP))
            {
                return;
            }

            (linea as LineaFenbeniaTerminalIP).NotificarAcceso(idTrabajador, SoloInicioSesion);
        }

	}
}
