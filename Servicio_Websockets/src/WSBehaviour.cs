/*
 * Serves one WebSocket connection from either a handheld reader ("GUN") or a client installation
 * ("CLIENT") and keeps both in sync with the LAV_ garment tables. OnOpen reads the TIPO, IP, ID
 * and PASS cookies, checks them and fills _tipo, TIPO and, for clients, idEmpresa; every later
 * OnMessage branch reads that state to decide what the peer may do. Text frames are short commands
 * (licence tag limit, initial data, app version and download). Binary frames start with an
 * optional mode byte and then a code character that picks an upload or a download. Table names and
 * field lists all come from the subclass's MiTipoServicio, and all logging goes through the shared
 * static notif.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BD;
using PAComun;
using PGNucleo;
using WebSocketSharp;
using WebSocketSharp.Server;
using System;
using System.IO;
using System.Data;
using System.Threading.Tasks;
using static Servicio_Websockets.UtilsDB;

namespace Servicio_Websockets
{
    public abstract class WSBehaviour : WebSocketBehavior
    {
        /// <summary>
        /// Supplies every table name and field list used here, so one subclass per service decides
        /// which tables a peer reads and writes.
        /// </summary>
        protected abstract TipoServicio MiTipoServicio { get; }

        /// <summary>
        /// Shared by all sessions; while it is null, logging does nothing, but OnOpen still reads
        /// Config.Password from it for GUN peers.
        /// </summary>
        public static NotificadorInterfaz notif = null;

        /// <summary>
        /// Holds the TIPO cookie, "GUN" or "CLIENT" once OnOpen accepts the connection; each binary
        /// code returns early when it does not match the code's peer kind.
        /// </summary>
        protected string _tipo;
        protected string _pass;
        protected string _ip;
        protected string _id;
        private int _empresa;
        /// <summary>
        /// Reading throws only when the stored value is -1. The field starts at 0 and OnOpen
        /// assigns it only for CLIENT peers, so a GUN session reads 0.
        /// </summary>
        protected int idEmpresa
        {
            get
            {
                if (_empresa == -1)
                    throw new Exception("Error: empresa no asociada");
                return _empresa;
            }
            set { _empresa = value; }
        }

        protected string TIPO;

        public void LogIncoming(string msg)
        {
            LogSrv(msg, TIPO, "Servidor");
        }

        /// <summary>
        /// Logs with the server as sender, then sends the text as a text frame.
        /// </summary>
        public void LogOutgoing(string msg)
        {
            LogSrv(msg, "Servidor", TIPO);
            Send(msg);
        }

        private static void LogSrv(string msg, string de, string a)
        {
            notif?.InsertarMensajeLog(msg, de, a);
        }

        protected override void OnMessage(MessageEventArgs e)
        {
            if (e.IsText)
            {
                LogIncoming(e.Data);
                // Commands are matched case-insensitively and the full text must equal a command;
                // anything else is only logged.
                switch (e.Data.ToLower())
                {
                    case "tags":
                        // Replies "tags" followed by the licence limit; an unlimited licence
                        // becomes int.MaxValue, e.g. "tags2147483647".
                        var tags = TipoServicio.licencia.GetLimiteUsuariosModulo(17000);
                        if (tags == PGLicencia.TramoSinLimite)
                            tags = int.MaxValue;
                        var str = $"tags{tags}";
                        Send(str);
                        break;
                    case "inidata":
                        // Runs on a pool task so the message handler returns while the tables are
                        // gathered and sent.
                        Task.Factory.StartNew(IniData);
                        break;
                    case "tagnex-demo":
                    case "tagnex":
                        {
                            var idx = ApkFile();
                            if (!string.IsNullOrEmpty(idx))
                            {
                                // Skips the six letters of "TagNex" plus one separator character
                                // and cuts before ".apk": "./Update/TagNex_1.2.3.apk" gives
                                // "1.2.3". With no file, or when listing failed, the peer gets
                                // "0.0.0".
                                var inicio = idx.IndexOf("TagNex") + 7;
                                var fin = idx.IndexOf(".apk");
                                idx = idx.Substring(inicio, fin - inicio);
                            }
                            else
                                idx = "0.0.0";
                            Send(idx);
                        }
                        break;
                    case "update":
                        // Sends the newest APK's bytes as a binary frame.
                        Send(File.ReadAllBytes(ApkFile()));
                        break;
                    default:
                        LogIncoming("Mensaje incorrecto");
                        break;
                }
            }
            else if (e.IsBinary)
            {
                var l = e.RawData.ToList();
                var mode = 0;
                // 0xde selects demo mode and 0xff normal mode; either byte is removed before
                // decoding. Any other first byte is kept and decoded as the code, in normal mode.
                // An empty frame makes First throw.
                switch (l.First())
                {
                    case 0xde:
                        mode = 1;
                        l.RemoveAt(0);
                        break;
                    case 0xff:
                        mode = 0;
                        l.RemoveAt(0);
                        break;
                    default:
                        LogIncoming("Utilizando protocolo de comunicación antiguo.");
                        break;
                }
                var arr = l.ToArray();
                // The code is the first character decoded with the system default encoding, so a
                // byte 0x02 yields code 2. The remaining lines are read from the same reader.
                var sr = new StreamReader(new MemoryStream(arr), Encoding.Default);
                var codigo = sr.Read();
                switch (codigo)
                {
                    case 0:
                        // Reads the eight bytes that follow the code byte as the peer's last sync
                        // stamp; this case reads arr directly, not the reader.
                        var stamp = BitConverter.ToInt64(arr, 1);
                        var l1 = new List<Tabla>();
                        var esPistola = _tipo == "GUN";
                        // This local shadows the idEmpresa property. A gun uses the server-wide
                        // UtilsDB._IdEmpresa, while a client uses the company that OnOpen
                        // authenticated.
                        var idEmpresa = esPistola ? UtilsDB._IdEmpresa : this.idEmpresa;
                        var tabladatos = esPistola ? MiTipoServicio._TablaDatosPistola : MiTipoServicio._TablaDatosCliente;
                        var campos = esPistola ? MiTipoServicio._CamposPistola : MiTipoServicio._CamposCliente;
                        // With a stamp above 0, the deletion log since that stamp is sent first so
                        // the peer can drop removed rows. Stamp 0 means a full download without
                        // it.
                        if (stamp > 0)
                            l1.Add(new Tabla(MiTipoServicio._TablaLogBorrar, null, stamp, idEmpresa));
                        l1.Add(new Tabla(tabladatos, campos, stamp, idEmpresa));
                        // Only company 0 also receives the gun permissions and users tables.
                        if (idEmpresa == 0)
                        {
                            l1.Add(new Tabla(MiTipoServicio._TablaPermisosPistola, MiTipoServicio._CamposPermisosPistola, idEmpresa: idEmpresa));
                            l1.Add(new Tabla(MiTipoServicio._TablaUsuariosPistola, MiTipoServicio._CamposUsuariosPistola, idEmpresa: idEmpresa));
                        }
                        // The reply is the initial tables followed by the data tables, sent as one
                        // UTF-8 binary frame; demo mode is passed on to TextoTablas.
                        var data = GetIniData();
                        var data2 = UtilsDB.TextoTablas(l1.ToArray(), null, demo: mode == 1);
                        data.Append(data2);
                        SendBuffer(data.ToString());
                        break;
                    case 1:
                        if (_tipo != "GUN")
                        {
                            return;
                        }
                        using (var dc = new BD.BDDataContext())
                        {
                            var i = 0;
                            // Each state change is five lines: tag, state id, date, resting place,
                            // user. The loop runs until the upload ends.
                            while (!sr.EndOfStream)
                            {
                                var cambioEstado = new LAV_Log();
                                var idtag = sr.ReadLine();
                                var idestado = sr.ReadLine();
                                var fecha = sr.ReadLine();
                                var idPlazaReposo = 0;
                                // An unparsable resting place or user id leaves 0, but an
                                // unparsable state or date makes Parse throw and ends the handler.
                                int.TryParse(sr.ReadLine(), out idPlazaReposo);
                                var idUsuario = 0;
                                int.TryParse(sr.ReadLine(), out idUsuario);
                                // Tags with no matching garment are skipped and not counted.
                                var p = dc.LAV_Prendas.FirstOrDefault(x => x.IDTag == idtag);
                                if (p != null)
                                {
                                    cambioEstado.IDPrenda = p.ID;
                                    cambioEstado.IDEstado = int.Parse(idestado);
                                    cambioEstado.Fecha = DateTime.Parse(fecha);
                                    cambioEstado.IDUsuario = idUsuario;
                                    cambioEstado.IDPlazaReposo = idPlazaReposo;
                                    dc.LAV_Logs.InsertOnSubmit(cambioEstado);
                                    i++;
                                }
                            }

                            // Every change is saved in one batch, so a failing row stops the whole
                            // batch.
                            dc.SubmitChanges();
                            if (i > 0)
                                LogIncoming($"Recibidos {i} cambios de estado");
                        }

                        break;
                    case 2:
                    case 20:
                        if (_tipo != "GUN")
                        {
                            return;
                        }
                        using (var dc = new BD.BDDataContext())
                        {
                            var i = 0;
                            while (!sr.EndOfStream)
                            {
                                // Before each record the garment count is compared with the demo
                                // or licence limit. Once the limit is reached the handler returns,
                                // so the remaining records and the count log are dropped.
                                if(mode == 1 && dc.LAV_Prendas.Count() >= UtilsDB.DEMO_TAG_LIMIT)
                                    return;
                                if(mode == 0 && dc.LAV_Prendas.Count() >= UtilsDB.LICENSE_TAG_LIMIT)
                                    return;
                                // Each garment is 24 lines in exactly this order. Empty lines
                                // become null, and unparsable numbers or dates also become null,
                                // except IDTipoPrenda, whose .Value throws. Perdida is true only
                                // for the exact text "True".
                                var prenda = new LAV_Prenda()
                                {
                                    IDTag = ReadLine(sr),
                                    IDEmpresa  = IntParse(sr),
                                    IDColor  = IntParse(sr),
                                    IDTemporada  = IntParse(sr),
                                    IDTipoLavado= IntParse(sr),
                                    IDTipoPlanchado  = IntParse(sr),
                                    IDTipoPrenda = IntParse(sr).Value,
                                    IDTipoSecado  = IntParse(sr),
                                    NumLavados  = IntParse(sr),
                                    NumLavadosCiclo  = IntParse(sr),
                                    IDEstado  = IntParse(sr),
                                    IDTalla  = IntParse(sr),
                                    IDColorClasificacion  = IntParse(sr),
                                    IDPropietario  = IntParse(sr),
                                    Propietario  = ReadLine(sr),
                                    Situacion  = ReadLine(sr),
                                    CodigoClasificacion  = ReadLine(sr),
                                    FechaCompra  = DateParse(sr),
                                    FechaRegistro  = DateParse(sr),
                                    SituacionEspecial  = ReadLine(sr),
                                    AltaEnCliente = UtilsDB._IdEmpresa > 0,
                                    Perdida = ReadLine(sr) == "True",
                                    IDPlaza = IntParse(sr),
                                    IDPlazaReposo = IntParse(sr),
                                };
                                var log = "";
                                try
                                {
                                    // Fills a missing place or owner from the other. A failure is
                                    // logged with the steps reached, and the garment is still
                                    // inserted.
                                    AsociarPlazaYPropietario(dc, ref prenda, out log);
                                }
                                catch
                                {
                                    LogIncoming("Error al asociar plaza y propietario: " + log);
                                }

                                dc.LAV_Prendas.InsertOnSubmit(prenda);
                                try
                                {
                                    // Each garment is saved on its own, so one rejected row does
                                    // not block the rest of the upload.
                                    dc.SubmitChanges();
                                    i++;
                                }
                                catch (Exception e2)
                                {
                                    // Removes the rejected insert from the pending changes;
                                    // without this, the next SubmitChanges would try it again and
                                    // fail every later garment too.
                                    dc.LAV_Prendas.DeleteOnSubmit(prenda);
                                    LogIncoming("Error al registrar prenda: " + e2.Message);
                                }
                            }
                            if(i > 0)
                                LogIncoming($"Recibidas {i} altas desde pistola");
                        }

                        break;
                    case 3: // Datos Cliente
                        if (_tipo != "CLIENT")
                        {
                            return;
                        }
                        // Rows are accepted only for the company that OnOpen authenticated.
                        var empresaCliente = this.idEmpresa;
                        var dc2 = new BDDataContext();
                        try
                        {
                            // The upload holds two sections, deletions and then changes. Each
                            // section is one skipped line, a count line and that many fixed-size
                            // records.
                            ReadLine(sr);
                            // eliminar prendas borradas
                            var total = int.Parse(ReadLine(sr));
                            if (total > 0)
                                LogIncoming("Bajas en cliente: " + total);
                            long maxstamp = 0;
                            var fallos = false;
                            for (var i = 0; i < total; i++)
                            {
                                // Deletion records are 7 lines: [1] tag, [2] company, [6] stamp.
                                var datos = ReadData(sr, 7);
                                // The stamp is taken before the company filter, so the stamp sent
                                // back also covers skipped records. A non-numeric stamp throws
                                // ArgumentException and ends the handler.
                                UpdateStamp(ref maxstamp, datos[6]);
                                if (IntParse(datos[2]) != empresaCliente)
                                    continue;
                                try
                                {
                                    var idtag = datos[1];
                                    var idempresa = empresaCliente;
                                    // Deletes by tag only within the client's company; a failing
                                    // delete is ignored.
                                    dc2.ExecuteCommand("delete from lav_prenda where idtag={0} and idempresa={1}", idtag, idempresa);
                                }
                                catch
                                {

                                }
                            }

                            ReadLine(sr);
                            // actualizar prendas
                            total = int.Parse(ReadLine(sr));
                            if (total > 0)
                                LogIncoming("Altas/cambios en cliente: " + total);
                            for (var i = 0; i < total; i++)
                            {
                                // Change records are 29 lines: [1] company, [14] tag, [28] stamp;
                                // the other indexes used below map to the garment fields.
                                var datos = ReadData(sr, 29);
                                UpdateStamp(ref maxstamp, datos[28]);
                                if (IntParse(datos[1]) != empresaCliente)
                                    continue;
                                // A tag already owned by another company is left untouched.
                                var prenda = dc2.LAV_Prendas.FirstOrDefault(x => x.IDTag == datos[14]);
                                if (prenda != null && prenda.IDEmpresa != empresaCliente)
                                    continue;
                                var nuevo = prenda == null;
                                if (prenda == null)
                                {
                                    prenda = new LAV_Prenda();
                                    dc2.LAV_Prendas.InsertOnSubmit(prenda);
                                }

                                prenda.IDEmpresa = IntParse(datos[1]);
                                prenda.IDColor = IntParse(datos[2]);
                                prenda.IDTemporada = IntParse(datos[3]);
                                prenda.IDTipoLavado = IntParse(datos[4]);
                                prenda.IDTipoPlanchado = IntParse(datos[5]);
                                prenda.IDTipoPrenda = IntParse(datos[6]).Value;
                                prenda.IDTipoSecado = IntParse(datos[7]);
                                prenda.NumLavados = IntParse(datos[9]);
                                prenda.IDTalla = IntParse(datos[15]);
                                prenda.IDTag = datos[14];
                                prenda.FechaCompra = DateParse(datos[22]);
                                prenda.FechaRegistro = DateParse(datos[23]);
                                prenda.AltaEnCliente = true;
                                try
                                {
                                    // Each change is saved at once, so a failure affects only this
                                    // garment.
                                    dc2.SubmitChanges();
                                }
                                catch (Exception e2)
                                {
                                    // A new garment is dropped from the pending inserts, and an
                                    // existing one is reloaded from the database, so the next
                                    // SubmitChanges does not try the bad values again.
                                    if (nuevo)
                                        dc2.LAV_Prendas.DeleteOnSubmit(prenda);
                                    else
                                        dc2.Refresh(System.Data.Linq.RefreshMode.OverwriteCurrentValues, prenda);
                                    // Any failure means the highest stamp is not sent, so the
                                    // client keeps its stamp and sends these records again. With
                                    // no failure and stamps 5, 12 and 9, the client gets "12".
                                    fallos = true;
                                    LogIncoming("Error al guardar prenda de cliente: " + e2.Message);
                                }
                            }

                            // enviar último stamp
                            if (!fallos)
                                SendDeleteStamp(maxstamp);

                            LogIncoming("Cliente actualizado");
                        }
                        finally
                        {
                            if (dc2 != null)
                                dc2.Dispose();
                        }
                        break;
                    case 4:
                        if (_tipo != "GUN")
                        {
                            return;
                        }
                        using (var dc = new BD.BDDataContext())
                        {
                            var i = 0;
                            while (!sr.EndOfStream)
                            {
                                // Each line is "Titulo|Fecha|Version|Csv"; missing parts or bad
                                // numbers or dates throw.
                                var partes = ReadLine(sr).Split('|');
                                var busqueda = new LAV_Busqueda()
                                {
                                    Titulo = partes[0],
                                    Fecha = DateTime.Parse(partes[1]),
                                    Version = int.Parse(partes[2]),
                                    Csv = partes[3]
                                };
                                dc.LAV_Busquedas.InsertOnSubmit(busqueda);
                                i++;
                            }
                            try
                            {
                                dc.SubmitChanges();
                            }
                            catch (Exception e2)
                            {
                                LogIncoming("Error al guardar busquedas: " + e2.Message);
                                // A failed batch saves nothing, so the count is reset and no count
                                // is logged.
                                i = 0;
                            }
                            if(i > 0)
                                LogIncoming($"Busquedas: {i} busquedas desde pistola");
                        }
                        break;
                    default:
                        // An unknown code throws out of the message handler.
                        throw new Exception("Unexpected Case");
                }
            }
        }

        /// <summary>
        /// Leaves the garment alone when both place and owner are set or both are null. Otherwise
        /// it looks up the missing one through VPLA_ClienteZonas. log records the step reached, for
        /// the caller's error message.
        /// </summary>
        private static void AsociarPlazaYPropietario(BDDataContext dc, ref LAV_Prenda prenda, out string log)
        {
            log = "";
            if (prenda.IDPlaza != null)
                if (prenda.IDPropietario != null)
                    return;
            if (prenda.IDPlaza == null)
                if (prenda.IDPropietario != null)
                {
                    log += $"GetIDPlaza\nIDPlaza=null IDPropietario ={prenda.IDPropietario}\n";
                    prenda.IDPlaza = GetIdPlaza(dc, prenda.IDPropietario);
                    log += $"GetIDPlazaOK";
                    return;
                }

            if (prenda.IDPropietario == null)
                if (prenda.IDPlaza != null)
                {
                    log += $"GetIDPropietario\nIDPropietario=null IDPlaza ={prenda.IDPlaza}";
                    prenda.IDPropietario = GetIdPropietario(dc, prenda.IDPlaza);
                    log = "GetIdPropietarioOK";
                    return;
                }
        }

        /// <summary>
        /// Returns the place of the first zone row for the client, or null when the id is null or
        /// no row matches.
        /// </summary>
        private static int? GetIdPlaza(BDDataContext dc, int? idCliente)
        {
            if (idCliente == null)
                return null;
            var clienteZona = dc.VPLA_ClienteZonas.FirstOrDefault(x => x.IDCliente == idCliente);
            if (clienteZona == null)
                return null;
            return clienteZona.IDPlaza;
        }

        /// <summary>
        /// Returns the client of the first zone row for the place; a place shared by several
        /// clients yields whichever row comes first.
        /// </summary>
        private static int? GetIdPropietario(BDDataContext dc, int? idPlaza)
        {
            if (idPlaza == null)
                return null;
            var clienteZona = dc.VPLA_ClienteZonas.FirstOrDefault(x => x.IDPlaza == idPlaza);
            if (clienteZona == null)
                return null;
            return clienteZona.IDCliente;
        }

        /// <summary>
        /// The stamp goes out as decimal text in a text frame.
        /// </summary>
        private void SendDeleteStamp(long stamp)
        {
            Send(stamp.ToString());
        }

        /// <summary>
        /// Keeps the running maximum; starting from 0, stamps 5, 12, 9 leave 12.
        /// </summary>
        private static void UpdateStamp(ref long stamp, string v)
        {
            if (!long.TryParse(v, out long current))
                throw new ArgumentException();
            stamp = Math.Max(stamp, current);
        }

        /// <summary>
        /// Reads exactly numCampos lines; past the end of the stream they are null.
        /// </summary>
        private static string[] ReadData(StreamReader reader, int numCampos)
        {
            var data = new string[numCampos];
            for (var i = 0; i < numCampos; i++)
                data[i] = ReadLine(reader);
            return data;
        }

        private static DateTime? DateParse(StreamReader reader)
        {
            return DateParse(reader.ReadLine());
        }

        /// <summary>
        /// Parses with the current culture. Dates in year 1 and 1970-01-01 count as "no date" and
        /// give null, as does unparsable text.
        /// </summary>
        private static DateTime? DateParse(string line)
        {
            DateTime dt;
            if (DateTime.TryParse(line, out dt))
            {
                if (dt.Year < 2 || (dt.Year == 1970 && dt.Month == 1 && dt.Day == 1))
                    return null;
                return dt;
            }

            return null;
        }

        /// <summary>
        /// Turns empty lines and end of stream into null.
        /// </summary>
        public static string ReadLine(StreamReader reader)
        {
            var s = reader.ReadLine();
            return string.IsNullOrEmpty(s) ? null : s;
        }

        /// <summary>
        /// Looks in Update under the current working directory and picks the highest version,
        /// breaking ties by the greater name. It gives null when no file matches and an empty
        /// string when listing throws.
        /// </summary>
        private static string ApkFile()
        {
            try
            {
                var files = Directory.GetFiles(Path.Combine(".", "Update"), "TagNex*.apk");
                var biggest = files.OrderByDescending(ApkVersion).ThenByDescending(x => x).FirstOrDefault();
                return biggest;
            }
            catch (Exception e)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Parses the file name after its seventh character: "TagNex_1.2.3" gives 1.2.3. Names that
        /// are too short or unparsable, such as a bare major number, give 0.0.
        /// </summary>
        private static System.Version ApkVersion(string file)
        {
            System.Version v;
            var name = Path.GetFileNameWithoutExtension(file);
            return name.Length > 7 && System.Version.TryParse(name.Substring(7), out v) ? v : new System.Version(0, 0);
        }

        private static int? IntParse(StreamReader reader)
        {
            return IntParse(reader.ReadLine());
        }

        /// <summary>
        /// Returns null for anything int.TryParse rejects, including null.
        /// </summary>
        private static int? IntParse(string line)
        {
            if (int.TryParse(line, out int n))
                return n;
            return null;
        }

        private void IniData()
        {
            SendBuffer(GetIniData().ToString());
        }

        /// <summary>
        /// Starts from the service's initial tables and adds the company and state tables for guns
        /// only, then renders them for this session's company and peer kind.
        /// </summary>
        public StringBuilder GetIniData()
        {
            var tablas = new List<string>(MiTipoServicio._TablasIni);
            if (_tipo == "GUN")
            {
                tablas.Add(MiTipoServicio._TablaEmpresa);
                tablas.Add(MiTipoServicio._TablaEstado);
            }

            return UtilsDB.TextoTablas(tablas.ToArray(), idEmpresa, _tipo);
        }

        /// <summary>
        /// Sent as a binary frame of UTF-8 bytes, which the peer must decode itself.
        /// </summary>
        private void SendBuffer(string data)
        {
            var buffer = Encoding.UTF8.GetBytes(data);
            Send(buffer);
        }

        /// <summary>
        /// Must accept the connection before any message is useful, because every message branch
        /// reads the fields set here.
        /// </summary>
        protected override void OnOpen()
        {
            using (var dc = new BDDataContext())
            {
                var incorrect = false;
                foreach (WebSocketSharp.Net.Cookie x in Context.CookieCollection)
                {
                    var v = x.Value;
                    switch (x.Name)
                    {
                        case "TIPO":
                            _tipo = v;
                            break;
                        case "IP":
                            _ip = v;
                            break;
                        case "ID":
                            _id = v;
                            break;
                        case "PASS":
                            _pass = v;
                            break;
                    }
                }

                // TIPO, IP and PASS are required, TIPO must be GUN or CLIENT, and a CLIENT also
                // needs ID.
                if (_tipo == null || _ip == null || _pass == null ||
                    (_tipo != "GUN" && _tipo != "CLIENT" || (_tipo == "CLIENT" && _id == null)))
                {
                    LogIncoming("Tipo de conexión desconocida");
                    incorrect = true;
                }
                else if (_tipo == "CLIENT")
                {
                    // Each single quote in the values is doubled, as SQL string literals require.
                    var sql = $"select * from {MiTipoServicio._TablaEmpresa} where usuario='{_id.Replace("'", "''")}' and pass='{_pass.Replace("'", "''")}'";
                    var dt = dc.EjecutarConsultaSQL(sql);
                    if (dt.Rows.Count != 1)
                    {
                        LogIncoming("Datos de conexión incorrectos");
                        incorrect = true;
                    }
                    else
                    {
                        // Exactly one matching row is required; its first column is taken as the
                        // company id and its third as the name in the log label.
                        idEmpresa = (int) dt.Rows[0].ItemArray[0];
                        TIPO = $"Cliente {dt.Rows[0].ItemArray[2]}";
                    }
                }
                else
                {
                    TIPO = "Pistola " + _ip;
                    // A gun is accepted when its password equals the configured one; the
                    // assignment also records the result in incorrect.
                    if (incorrect = _pass != notif.Config.Password)
                        LogIncoming("Datos de conexión incorrectos");
                }

                if (incorrect)
                {
                    // Rejected sessions are closed here, so OnMessage only sees accepted peers.
                    Sessions.CloseSession(ID);
                    return;
                }

                LogIncoming("Identificada conexión");
            }
        }

        /// <summary>
        /// The close is logged with the peer label as sender and no receiver.
        /// </summary>
        protected override void OnClose(CloseEventArgs e)
        {
            base.OnClose(e);
            LogSrv("Cerrada conexión externa", TIPO, null);
        }

        /// <summary>
        /// Errors are logged as coming from the server, with no receiver.
        /// </summary>
        protected override void OnError(WebSocketSharp.ErrorEventArgs e)
        {
            base.OnError(e);
            LogSrv("ERROR: " + e.Message, "Servidor", null);
        }
    }
}
