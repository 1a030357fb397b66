/*
 * Handles each XML message an IP alarm terminal sends to this line, choosing a branch by the
 * message identifier. Depending on the branch, the message becomes a database incident, an alarm,
 * a presence notice, an attention or acceptance event, a coding request, or a reply to the
 * terminal. Most branches read parameters with GetParamInt and GetParamStr and resolve the
 * controller, reader, device or person through a fresh BDDataContext. They then hand an event to
 * _ControlLineas.Servicio or its Servidor, or send a reply built with CrearMensaje and sent with
 * EnviarMensaje. INFO_TERMINAL sets the SIP extension, cipher and firmware version that later
 * branches and messages use. Other branches record what the line awaits in _IDAlarmaEsperada,
 * _ConsultaEsperada, _EjecucionEsperada and _NodoEsperado.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Xml;

using PAComun;
using PAComun.Clases.Areas.SistemaAvisos.Clases.SAProgramacionAviso;
using PAComun.ConfiguracionRecursosXML;
using PAComun.SistemaAvisos;

using BD;

using PGNucleo;
using Protocolo;
using Servicio_Telefonia.Properties;
using Servicio_Telefonia.Drivers_Lineas;
using System.Data.Linq.SqlClient;
using MySql.Data.MySqlClient;
using static Protocolo.Configuracion;
using System.Data.Linq;
using System.IO;
using System.Windows.Forms;

namespace Servicio_Telefonia.IP
{
    internal partial class LineaFenbeniaIP_NX0015 : LineaFenbeniaIP, IProgramacion
    {
        /// <summary>
        /// Runs once per incoming message. xml carries the identifier and the named parameters,
        /// esOnline tells whether the event is live or replayed, and fecha is the event time the
        /// terminal reports. esOnline reaches attention events as SinRango = !esOnline and decides
        /// whether an alarm ID is kept as awaited. fecha becomes the creation, attention or
        /// acceptance date, while reception dates and some incident dates use DateTime.Now. An
        /// identifier that matches no branch falls through to the final return and has no effect.
        /// </summary>
        public virtual void ProcesarMensaje(XmlDocument xml, bool esOnline, DateTime fecha)
        {
            string IDMensaje = GetIDMensaje(xml);
            string Nombre;

            // Input supervision. It stores one DispositivoConectado incident whose text names the
            // wired device, or the controller, or neither, depending on how far the lookup chain
            // gets.
            if (IDMensaje == "SUPERVISION_ENTRADA")
            {
                int nEntrada = 0;
                int nModulo = 0;
                int nRepeticion = 0;

                // Missing parameters default to zero. A message without Repeticion is therefore
                // reported as a connection, and one without Modulo or Entrada refers to the first
                // input of module 0.
                nModulo = GetParamInt(xml, "Modulo") ?? 0;
                nEntrada = GetParamInt(xml, "Entrada") ?? 0;
                nRepeticion = GetParamInt(xml, "Repeticion") ?? 0;

                BDDataContext dc = new BDDataContext();

                REC_Recurso recurso = dc.REC_Recursos.FirstOrDefault(x => x.ID == ID);
                string accion = "desconectado";

                // Repeticion 0 means connected. Any other value, such as 1 or 5, means
                // disconnected.
                if (nRepeticion == 0)
                    accion = "conectado";

                string texto;
                if (recurso != null)
                {
                    // The message numbers inputs from zero, while DarDispositivoCableado is given
                    // them from one. Entrada 0 on Modulo 2 is therefore looked up as position 1 of
                    // module 2. The device name returned through Nombre is not used by this
                    // branch.
                    var dispositivo = DarDispositivoCableado(recurso, (nEntrada + 1), nModulo, out Nombre, dc);
                    if (dispositivo != null)
                    {
                        // The device's own zone is named when it has one, giving the form 'device
                        // installed in zone has connected/disconnected'.
                        if (dispositivo.PLA_Zona != null)
                            texto = string.Format("{0} instalado en {1} se ha {2}", dispositivo.Nombre, dispositivo.PLA_Zona.Nombre, accion);
                        else
                            texto = string.Format("{0} se ha {1}", dispositivo.Nombre, accion);
                    }
                    else
                    {
                        // No device is wired at that input, so the text falls back to the
                        // controller's name, with the controller's zone when it has one.
                        if (recurso.PLA_Zona != null)
                            texto = string.Format("Un dispositivo conectado a {0} instalado en {1} se ha {2}", recurso.Nombre, recurso.PLA_Zona.Nombre, accion);
                        else
                            texto = string.Format("Un dispositivo conectado a {0} se ha {1}", recurso.Nombre, accion);
                    }
                }
                else
                    texto = string.Format("Un dispositivo indeterminado se ha {0}", accion);

                // The incident is stamped with the service clock, not with fecha. If the
                // controller row was not found, the resource ID is null and the
                // indeterminate-device text is the only trace of the origin.
                dc.REC_CrearNuevaIncidencia(DateTime.Now, recurso?.ID, (int)Incidencia.DispositivoConectado, texto);
                dc.SubmitChanges();
            }
            else
            {
                // Terminal announcement. It sets the line's SIP extension, the payload cipher on
                // newer firmware and the firmware version, and rebuilds the stored configuration
                // when the firmware changed. It then checks log downloads, pushes the current time
                // to the terminal, schedules the next sync and marks communication as established,
                // in that order.
                if (IDMensaje == "INFO_TERMINAL")
                {

                    ATControlLineas.IncluirInformacionControlPlaca("Llega un mensaje INFO_TERMIINAL 1");
                    string siptag = GetParamStr(xml, "IDSIP");
                    // IDSIP may arrive as a quoted display name followed by a URI. Worked example:
                    // "Room" <sip:201@host> first drops everything up to and including the first
                    // quote, then up to the second quote, leaving <sip:201@host>. Taking the part
                    // after sip: gives 201@host>, and trimming and cutting at @ leaves 201. A bare
                    // 201 passes through every step unchanged.
                    int startPos = siptag.IndexOf('\"');
                    if (startPos != -1)
                    {
                        siptag = siptag.Substring(startPos + 1);
                        if ((startPos = siptag.IndexOf('\"')) != -1)
                        {
                            siptag = siptag.Substring(startPos + 1);
                        }
                    }

                    startPos = siptag.IndexOf("sip:");
                    if (startPos != -1)
                    {
                        siptag = siptag.Substring(startPos + 4);
                    }

                    siptag = siptag.Trim();
                    ATControlLineas.IncluirInformacionControlPlaca("Llega un mensaje INFO_TERMIINAL 2");

                    if (siptag.IndexOf('@') != -1)
                        siptag = siptag.Substring(0, siptag.IndexOf('@'));

                    // _ExtensionSIP is later used to build the sip:extension@IP strings in
                    // presence notices and direct coding calls from this line. It is also the
                    // extension used by DarPersonaPorTag in ATENDER_ALARMA.
                    _ExtensionSIP = siptag.Trim();

                    // The version packs the major number in the high byte and the minor number in
                    // the low byte. When it is missing it defaults to 0x0100, which is below 0x103
                    // and so skips the cipher setup.
                    int nVersion = GetParamInt(xml, "Version") ?? 0x0100;
                    ATControlLineas.IncluirInformacionControlPlaca("Llega un mensaje INFO_TERMIINAL 3");

                    // From version 0x103 on, the terminal's Mac text keys an AES cipher. The key
                    // is the SHA-256 of the Mac's ASCII bytes, which is 32 bytes and so AES-256.
                    // The IV comes from a second hash. Zero padding is set, so decrypted data
                    // keeps any trailing zero bytes that filled the last 16-byte block. On older
                    // firmware this method leaves _Encriptacion untouched.
                    if (nVersion >= 0x103)
                    {
                        string mac = GetParamStr(xml, "Mac");

                        // Encriptación
                        using (SHA256 sha256Hash = SHA256Managed.Create())
                        {
                            byte[] hash = sha256Hash.ComputeHash(Encoding.ASCII.GetBytes(mac));
                            _Encriptacion = new AesManaged();
                            _Encriptacion.Padding = PaddingMode.Zeros;

                            _Encriptacion.Key = hash;
                            // The second SHA-256 is taken over the first hash, not over the Mac.
                            // Only its first 16 bytes are copied, because the AES IV is one
                            // 128-bit block.
                            hash = sha256Hash.ComputeHash(hash);
                            byte[] iv = new byte[16];
                            Array.Copy(hash, iv, 16);
                            _Encriptacion.IV = iv;
                        }
                    }

                    ATControlLineas.IncluirInformacionControlPlaca("Llega un mensaje INFO_TERMIINAL 3");
                    string versionFirmware;
                    // Worked example: nVersion 0x0103 gives high byte 1 and low byte 3, so the
                    // text is 01.03. 0x0A11 gives 10.17. The configuration refresh below runs only
                    // when this text differs from the value held in _VersionFirmware.
                    versionFirmware = ((nVersion & 0xff00) >> 8).ToString("D2") + "." + (nVersion & 0x00ff).ToString("D2");
                    ATControlLineas.IncluirInformacionControlPlaca("Llega un mensaje INFO_TERMIINAL 4");

                    if (versionFirmware != _VersionFirmware)
                    {
                        ATControlLineas.IncluirInformacionControlPlaca("Llega un mensaje INFO_TERMIINAL 5");
                        // Firmware change. The parent terminal's configuration is rebuilt on a
                        // fresh template. Parameters the old configuration lacks get values from
                        // the MySQL table. The result is saved while the resource's
                        // CambioConfiguracion flag is kept at its earlier value.
                        using (BDDataContext dc = new BDDataContext())
                        {
                            // Actualizar el firmware cada vez que haya uno nuevo
                            REC_Recurso terminal = dc.REC_Recursos.FirstOrDefault(x => x.ID == _IDTerminalPadre);
                            NX0015 config = terminal.LeerConfiguracion() as NX0015;
                            config.VersionFW = versionFirmware;


                            // ConfiguracionDeMySql builds the template XML for the configuration's
                            // Enums. After the merge loop this template is assigned to
                            // config.Configuracion, replacing the old XML. The old XML is read
                            // only to find which fields it already has.
                            string xmlMySql = ConfiguracionDeMySql(config.Enums, true);
                            using (GestorClase gestorPlantilla = new GestorClase())
                            using (StringReader srPlantilla = new StringReader(xmlMySql))
                            {
                                XmlReader xtrPlantilla = XmlReader.Create(srPlantilla);
                                gestorPlantilla.ImportarConfiguracion(xtrPlantilla);

                                using (GestorClase gestorConfig = new GestorClase())
                                using (StringReader srConfig = new StringReader(config.Configuracion))
                                {
                                    XmlReader xtrConfig = XmlReader.Create(srConfig);
                                    gestorConfig.ImportarConfiguracion(xtrConfig);

                                    MySqlConnection conecMySql = null;
                                    // Each named template field is looked up by name in the
                                    // current configuration. Only fields missing from it cause a
                                    // database query, so a template with no new fields opens no
                                    // MySQL connection. The connection is opened on the first
                                    // missing field and reused for the others.
                                    foreach (GestorClase.Campo p in gestorPlantilla.Configuracion)
                                    {
                                        var parametro = from x in gestorConfig.Configuracion
                                                        where x.Nombre == p.Nombre
                                                        select x;

                                        if (!string.IsNullOrEmpty(p.Nombre) && parametro.FirstOrDefault() == null)
                                        {
                                            if (conecMySql == null)
                                            {
                                                conecMySql = ConexionMysql();
                                                conecMySql.Open();
                                            }
                                            // The field name is bound as @IDParametro, and each
                                            // row's IDParametro is read back with GetInt32 to find
                                            // the matching ParConfig. Rows with a null Valor are
                                            // skipped. Other rows overwrite an existing entry or
                                            // add a new one, so when several rows share an ID the
                                            // last one read wins.
                                            string consulta = "SELECT * FROM TER_Configuracion WHERE IDParametro = @IDParametro ";
                                            using (MySqlCommand commandMySql = new MySqlCommand(consulta, conecMySql))
                                            {
                                                commandMySql.Parameters.AddWithValue("@IDParametro", p.Nombre);
                                                MySqlDataReader tableMySql = commandMySql.ExecuteReader();
                                                var param = config.Params;
                                                while (tableMySql.Read())
                                                {
                                                    var idparametro = tableMySql.GetInt32(tableMySql.GetOrdinal("IDParametro")); // obtenemos el parametro
                                                    string Valor = null;
                                                    if (!tableMySql.IsDBNull(tableMySql.GetOrdinal("Valor")))
                                                    {
                                                        Valor = tableMySql.GetString(tableMySql.GetOrdinal("Valor"));
                                                        ParConfig config2 = param.FirstOrDefault(x => x.IDParametro == idparametro);
                                                        if (config2 == null)
                                                        {
                                                            config2 = new ParConfig();
                                                            config2.IDParametro = idparametro;
                                                            config2.Valor = Valor;
                                                            param.Add(config2);
                                                        }
                                                        else
                                                        {
                                                            config2.Valor = Valor;
                                                        }
                                                    }
                                                }
                                                tableMySql.Close();
                                            }
                                        }
                                    }
                                    // The connection is closed only if a missing field caused it
                                    // to be opened. The XML readers are closed explicitly, while
                                    // the using blocks dispose the managers and string readers.
                                    if (conecMySql != null)
                                        conecMySql.Close();
                                    xtrPlantilla.Close();
                                    xtrConfig.Close();
                                }
                            }
                            config.Configuracion = xmlMySql;

                            // The new version is stored before the save, so later announcements
                            // with the same version skip this block.
                            _VersionFirmware = versionFirmware;

                            // CambioConfiguracion is read before EscribirConfiguracion and
                            // SubmitChanges. Refresh with OverwriteCurrentValues then reloads the
                            // row as the save left it, and the earlier value is written back and
                            // saved again. Example: a flag that was false stays false even if
                            // writing the configuration set it to true.
                            REC_EstadoConfiguracionRecurso estado = dc.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID);
                            bool flagCambioConfiguracion = false;
                            if (estado != null)
                            {
                                // Obtenemos la propiedad CambioConfiguracion antes de escribir la configuración
                                flagCambioConfiguracion = estado.CambioConfiguracion;
                            }
                            terminal.EscribirConfiguracion(config);
                            // Guardamos los datos de la configuración
                            dc.SubmitChanges();

                            if (estado != null)
                            {
                                // Forzamos que se recargue el estado
                                dc.Refresh(RefreshMode.OverwriteCurrentValues, estado);
                                // Volvemos a asignarle el CambioConfiguracion con su valor
                                estado.CambioConfiguracion = flagCambioConfiguracion;
                                dc.SubmitChanges();
                            }
                        }
                    }


                    ATControlLineas.IncluirInformacionControlPlaca("Llega un mensaje INFO_TERMIINAL 6");
                    // ComprobarDescargaLog runs on every terminal announcement, whether or not the
                    // firmware changed.
                    ComprobarDescargaLog();

                    // Sincronizar la hora:

                    DateTime ahora = DateTime.Now;
                    // Hora is month, day, hour, minute, four-digit year, a dot and seconds, each
                    // part zero-padded. Month 3, day 5 at 14:07:09 gives 03051407, then the year,
                    // then .09. This value uses local time.
                    string hora = ahora.Month.ToString("D2")
                        + ahora.Day.ToString("D2")
                        + ahora.Hour.ToString("D2")
                        + ahora.Minute.ToString("D2")
                        + ahora.Year.ToString("D4")
                        + "."
                        + ahora.Second.ToString("D2");

                    XmlDocument respuesta = CrearMensaje("PONER_HORA");
                    SetParamStr(respuesta, "Hora", hora);

                    // HoraTime is the number of seconds since the Unix epoch, taken from UtcNow
                    // and keeping its fraction. ZonaHoraria is the local time zone ID, so the
                    // terminal gets both local and UTC forms of the time.
                    SetParamStr(respuesta, "HoraTime", (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0)).TotalSeconds.ToString());
                    SetParamStr(respuesta, "ZonaHoraria", TimeZoneInfo.Local.Id);
                    ATControlLineas.IncluirInformacionControlPlaca("Llega un mensaje INFO_TERMIINAL 7");


                    // The time reply goes out before the next sync is scheduled and before
                    // ComunicacionEstablecida runs.
                    EnviarMensaje(respuesta);

                    // The next clock sync is set one hour ahead plus an even number of seconds
                    // from 0 to 118, since Random.Next(60) yields 0 to 59 and is doubled.
                    Random r = new Random();
                    _TiempoSiguientePuestaEnHora = DateTime.Now.AddHours(1).AddSeconds(2 * r.Next(60));

                    ComunicacionEstablecida();
                }
                else if (IDMensaje == "ALARMA")
                {

                    // Alarm raise. It builds an immediate SAAviso whose origin, zone, long text
                    // and short text depend on Origen and TipoAlarma. It adds a worker or client
                    // reference when one can be found, and registers the alarm through
                    // CrearAlarmaGuid.
                    BDDataContext dc = new BDDataContext();
                    SAAviso aviso = new SAAviso();
                    ATControlLineas.IncluirInformacionControlPlaca(string.Format("({1}): Placa {0} Recepcion de alarma/1", IP, DateTime.Now));
                    aviso.IDTipoAviso = (int)SATipoAviso.Alarma;
                    aviso.Programacion = new SAProgramacionAviso_Inmediato();
                    // NoMostrarAudio is fixed for every alarm built here. Whether sound plays is
                    // decided separately by the Audio parameter, which is passed to
                    // CrearAlarmaGuid.
                    aviso.TipoAsignacion = SATipoAsignacionAviso.NoMostrarAudio;
                    aviso.FechaCreacion = fecha;
                    string sTexto = "";
                    REC_Recurso recurso = null;
                    bool sonidoHabilitado = true;

                    // A missing TipoAlarma is taken as the generic protocol type before
                    // DarTipoAlarma maps it to the system alarm type. That system type selects the
                    // texts below and is passed to CrearAlarmaGuid.
                    int TipoAlarma = GetParamInt(xml, "TipoAlarma") ?? (int)TipoAlarmaProtocolo.Generica;
                    SBA_TipoAlarma.EnumTipoSistema sTipoAlarma = DarTipoAlarma(TipoAlarma);
                    string sAcortado = "";

                    // Only Audio equal to 1 enables sound. A missing value, 0 or any other number
                    // disables it.
                    if ((GetParamInt(xml, "Audio") ?? 0) == 1)
                        sonidoHabilitado = true;
                    else
                        sonidoHabilitado = false;

                    string ackermann = GetParamStr(xml, "Ackermann");
                    // Origen is trimmed because it is compared as exact text. An Origen other than
                    // BOTON, PERIFERICO or INALAMBRICO leaves origin, zone and texts unset unless
                    // the alarm-type block below fills them.
                    string origen = GetParamStr(xml, "Origen").Trim();

                    // Button alarm. The controller resource, found by this line's ID, is the
                    // origin and gives the zone. The short text is the shortened zone, a dot, then
                    // the shortened button label.
                    if (origen == "BOTON")
                    {
                        recurso = dc.REC_Recursos.FirstOrDefault(x => x.ID == ID);
                        sTexto = Resources.LineaFenbenia_Boton;
                        aviso.Origen = SAActorAviso.De(SATipoActor.Recurso, recurso.ID);
                        aviso.IDZona = recurso.IDZona.Value;
                        aviso.Texto = string.Format(Resources.LineaVelbevel_AlarmaDe0En1, sTexto, recurso.PLA_Zona.Nombre);
                        sAcortado = string.Format("{1}.{0}", LineaFenbenia.AcortarNombre(sTexto), LineaFenbenia.AcortarNombre(recurso.PLA_Zona.Nombre));
                    }
                    else if (origen == "PERIFERICO")
                    {
                        ATControlLineas.IncluirInformacionControlPlaca(string.Format("({1}): Placa {0} Recepcion de alarma/2", IP, DateTime.Now));
                        // With an Ackermann code the controller is the origin and the zone comes
                        // from GetZonaAckermann. If no zone matches, zone ID 1 is used and the raw
                        // code appears in the texts in place of a zone name.
                        if (!string.IsNullOrEmpty(ackermann))
                        {
                            ATControlLineas.IncluirInformacionControlPlaca(string.Format("({1}): Placa {0} Recepcion de alarma/3", IP, DateTime.Now));
                            REC_Recurso controlador = dc.REC_Recursos.FirstOrDefault(x => x.ID == ID);
                            aviso.Origen = SAActorAviso.De(SATipoActor.Recurso, controlador.ID);
                            var zona = GetZonaAckermann(ackermann);
                            if (zona != null)
                            {
                                aviso.IDZona = zona.ID;
                                aviso.Texto = string.Format("Alarma {1} en {0}", zona.Nombre, sTipoAlarma.ToString());
                                sAcortado = string.Format("{0},{1}", LineaFenbenia.AcortarNombre(zona.Nombre), LineaFenbenia.AcortarNombre(sTipoAlarma.ToString()));
                            }
                            else
                            {
                                aviso.IDZona = 1;
                                aviso.Texto = string.Format("Alarma {1} de {0}", ackermann, sTipoAlarma);
                                sAcortado = string.Format("{0}.{1}", LineaFenbenia.AcortarNombre(ackermann), LineaFenbenia.AcortarNombre(sTipoAlarma.ToString()));
                            }
                        }
                        else
                        {
                            ATControlLineas.IncluirInformacionControlPlaca(string.Format("({1}): Placa {0} Recepcion de alarma/4", IP, DateTime.Now));
                            // Without an Ackermann code the alarm belongs to a wired input. Modulo
                            // 255 selects the coding screen through DarPantallaCodificacion. Any
                            // other module selects the device at Entrada+1 on that module,
                            // numbered as in the supervision branch.
                            int nModulo = GetParamInt(xml, "Modulo") ?? 0;
                            int nEntrada = GetParamInt(xml, "Entrada") ?? 0;

                            try
                            {
                                REC_Recurso controlador = dc.REC_Recursos.FirstOrDefault(x => x.ID == ID);

                                if (nModulo == 255)
                                {
                                    recurso = DarPantallaCodificacion(controlador, out sTexto, dc);
                                }
                                else
                                {
                                    recurso = DarDispositivoCableado(controlador, nEntrada + 1, nModulo, out sTexto, dc);
                                }

                                aviso.Origen = SAActorAviso.De(SATipoActor.Recurso, recurso.ID);
                                aviso.IDZona = recurso.IDZona.Value;
                                aviso.Texto = string.Format(Resources.LineaVelbevel_AlarmaDe0En1, sTexto, recurso.PLA_Zona.Nombre);
                                sAcortado = string.Format("{1}.{0}", LineaFenbenia.AcortarNombre(sTexto), LineaFenbenia.AcortarNombre(recurso.PLA_Zona.Nombre));

                                ATControlLineas.IncluirInformacionControlPlaca(string.Format("({1}): Placa {0} Recepcion de alarma/5", IP, DateTime.Now));
                            }
                            catch
                            {
                                // Any exception while resolving or describing the device lands
                                // here, including a lookup that returns no device. The alarm is
                                // then attributed to the controller with a generic text: for
                                // example, Entrada 2 gives the input-event label plus 3. The
                                // module label and number are appended only when Modulo is not
                                // zero.
                                ATControlLineas.IncluirInformacionControlPlaca(string.Format("({1}): Placa {0} Recepcion de alarma/6", IP, DateTime.Now));
                                if (nModulo == 255)
                                {
                                    sTexto = "Pantalla de codificación";
                                }
                                else
                                {
                                    sTexto = Resources.LineaFenbenia_PruebaEventoEntrada + " " + (nEntrada + 1);
                                    if (nModulo != 0) sTexto += " " + Resources.LineaFenbenia_Modulo + " " + nModulo;
                                }

                                recurso = dc.REC_Recursos.FirstOrDefault(x => x.ID == ID);
                                aviso.Origen = SAActorAviso.De(SATipoActor.Recurso, recurso.ID);
                                aviso.IDZona = recurso.IDZona.Value;
                                aviso.Texto = string.Format(Resources.LineaVelbevel_AlarmaDe0En1, sTexto, recurso.PLA_Zona.Nombre);
                                // The coding screen's short text uses the fixed word Pantalla
                                // after the shortened zone, instead of a shortened label.
                                if (nModulo == 255)
                                    sAcortado = string.Format("{1}.{0}", "Pantalla", LineaFenbenia.AcortarNombre(recurso.PLA_Zona.Nombre));
                                else
                                    sAcortado = string.Format("{1}.{0}", LineaFenbenia.AcortarNombre(sTexto), LineaFenbenia.AcortarNombre(recurso.PLA_Zona.Nombre));
                            }
                        }
                    }
                    else if (origen == "INALAMBRICO")
                    {
                        // Wireless alarm. The radio code identifies a paired device under the
                        // controller through DarDispositivoInalambrico, which also returns the
                        // device label in sTexto. Entrada is used only by the ControlAñoro case
                        // below.
                        recurso = dc.REC_Recursos.FirstOrDefault(x => x.ID == ID);
                        int nModulo = GetParamInt(xml, "Modulo") ?? 0;
                        int nEntrada = GetParamInt(xml, "Entrada") ?? 0; // Tipo de alarma
                        uint nCodigoInalambrico = GetParamUInt(xml, "CodigoInalambrico") ?? 0;

                        REC_Recurso dispositivo = DarDispositivoInalambrico(recurso, nCodigoInalambrico, out sTexto, dc);
                        if (dispositivo != null)
                        {
                            // DarZonaAlarma chooses the zone from the controller and the device.
                            // When the device is assigned to a person, that worker becomes the
                            // alarm's reference, which also means the client lookup further down
                            // is skipped.
                            PLA_Zona zona = DarZonaAlarma(recurso, dispositivo);

                            // Recogida de datos de la alarma
                            aviso.Origen = SAActorAviso.De(SATipoActor.Recurso, dispositivo.ID);
                            aviso.IDZona = zona.ID;
                            if (dispositivo.PAC_Persona != null)
                                aviso.Referencia = SAActorAviso.De(SATipoActor.Trabajador, dispositivo.IDPersona.Value);

                            // For the ControlAñoro type, Entrada 1 and 2 select the AusenciaEnCama
                            // and BotonCama texts. Any other Entrada leaves both texts empty.
                            // Every other type uses the device label in the alarm-in-zone format.
                            switch (dispositivo.IDTipoRecurso)
                            {
                                case (int)SBA_TipoAlarma.EnumTipoRecurso.ControlAñoro:
                                    ATControlLineas.IncluirInformacionControlPlaca(string.Format("({1}): Placa {0} Recepcion de alarma/8276336", IP, DateTime.Now));
                                    if (nEntrada == 1)
                                    {
                                        aviso.Texto = string.Format(Resources.LineaVelbevel_AlarmaDe0En1, Resources.LineaFenbenia_AusenciaEnCama, zona.Nombre);
                                        sAcortado = string.Format("{1}.{0}", Resources.LineaFenbenia_AusenciaCama, LineaFenbenia.AcortarNombre(zona.Nombre));
                                    }
                                    else if (nEntrada == 2)
                                    {
                                        aviso.Texto = string.Format(Resources.LineaVelbevel_AlarmaDe0En1, Resources.LineaFenbenia_BotonCama, zona.Nombre);
                                        sAcortado = string.Format("{1}.{0}", Resources.LineaFenbenia_BotonCama, LineaFenbenia.AcortarNombre(zona.Nombre));
                                    }
                                    break;

                                default:
                                    aviso.Texto = string.Format(Resources.LineaVelbevel_AlarmaDe0En1, sTexto, zona.Nombre);
                                    sAcortado = string.Format("{1}.{0}", LineaFenbenia.AcortarNombre(sTexto), LineaFenbenia.AcortarNombre(zona.Nombre));
                                    break;
                            }
                        }
                        else
                        {
                            // Alarma de un dispositivo inalambrico que por lo que sea, no existe
                            using (BDDataContext dc2 = new BDDataContext())
                            {
                                // Unpaired radio code. An incident naming the code and the
                                // controller is saved at once through its own context, separate
                                // from the alarm context. The alarm still goes out, placed in the
                                // zone DarZonaAlarma gives for the controller alone, with the code
                                // in its text.
                                dc2.REC_CrearNuevaIncidencia(DateTime.Now, recurso.ID, (int)Incidencia.DispositivoInalambricoNoemparejado,
                                    string.Format(Resources.LineaVelbevel_UCR0EnLaHabitacion1, nCodigoInalambrico.ToString(), recurso.Nombre));
                                dc2.SubmitChanges();
                            }

                            // Recogida de datos de la alarma
                            dispositivo = null;

                            PLA_Zona zona = DarZonaAlarma(recurso, null);

                            aviso.IDZona = zona.ID;
                            sTexto = Resources.LineaFenbenia_PruebaEventoUCR + " " + nCodigoInalambrico.ToString();

                            aviso.Texto = string.Format(Resources.LineaVelbevel_AlarmaDe0En1, sTexto, zona.Nombre);
                            sAcortado = string.Format("{1}.{0}", LineaFenbenia.AcortarNombre(sTexto), LineaFenbenia.AcortarNombre(zona.Nombre));

                            // Nosotros a nuestra cuenta guadamos la alarma en el controlador para indicar la zona en la que se ha producido
                            // el fallo
                            aviso.Origen = SAActorAviso.De(SATipoActor.Recurso, recurso.ID);
                        }
                    }


                    // Without an Ackermann code, the help, doctor, doctor-help and
                    // doctor-and-nurse types override the texts set above. They take the zone from
                    // recurso, which is the controller or the wired device found earlier. Their
                    // short text puts the label first and the shortened zone second, the reverse
                    // of the order used above.
                    if (string.IsNullOrEmpty(ackermann) == true)
                    {
                        ATControlLineas.IncluirInformacionControlPlaca(string.Format("({1}): Placa {0} Recepcion de alarma/ADJAJH", IP, DateTime.Now));
                        if (sTipoAlarma == SBA_TipoAlarma.EnumTipoSistema.Ayuda)
                        {
                            // For help alarms, TagAyuda and TipoCodigo identify the worker who
                            // called. When DarPersonaPorCodigoRFID finds one, that worker becomes
                            // the reference, replacing any worker reference set by the wireless
                            // branch.
                            string tagAyuda = GetParamStr(xml, "TagAyuda");
                            int nTipoCodigoTAg = GetParamInt(xml, "TipoCodigo") ?? 0;

                            sTexto = Resources.LineaFenbenia_Ayuda;
                            aviso.Texto = string.Format(Resources.LineaFenbenia_AlarmaDeAyudaEn0, recurso.PLA_Zona.Nombre);
                            sAcortado = string.Format("{1}.{0}", LineaFenbenia.AcortarNombre(recurso.PLA_Zona.Nombre), Resources.LineaFenbenia_Ayuda);


                            PAC_Persona persona = LineaFenbenia.DarPersonaPorCodigoRFID(dc, nTipoCodigoTAg, tagAyuda, false);

                            if (persona != null)
                            {
                                aviso.Referencia = new SAActorAviso_Trabajador();
                                aviso.Referencia.ID = persona.ID;
                            }
                        }
                        else if (sTipoAlarma == SBA_TipoAlarma.EnumTipoSistema.Medico)
                        {
                            sTexto = Resources.LineaFenbenia_Ayuda;
                            aviso.Texto = string.Format(Resources.LineaFenbenia_AlarmaDeMedicoEn0, recurso.PLA_Zona.Nombre);
                            sAcortado = string.Format("{1}.{0}", LineaFenbenia.AcortarNombre(recurso.PLA_Zona.Nombre), Resources.LineaFenbenia_Medico);
                        }
                        else if (sTipoAlarma == SBA_TipoAlarma.EnumTipoSistema.AyudaAlMedico)
                        {
                            sTexto = "Ayuda médico";
                            aviso.Texto = string.Format(Resources.AyudaMedicoEn0, recurso.PLA_Zona.Nombre);
                            sAcortado = string.Format("{1}.{0}", LineaFenbenia.AcortarNombre(recurso.PLA_Zona.Nombre), "Ayuda medico");
                        }
                        else if (sTipoAlarma == SBA_TipoAlarma.EnumTipoSistema.AyudaMedicoYEnfermera)
                        {
                            sTexto = "Ayuda medico y enfermera en";
                            aviso.Texto = string.Format(Resources.AlamaDeAyudaAlMedicoYEnfermeraEn0, recurso.PLA_Zona.Nombre);
                            sAcortado = string.Format("{1}.{0}", LineaFenbenia.AcortarNombre(recurso.PLA_Zona.Nombre), "Ayuda medico");
                        }

                    }
                    // With no reference yet, the alarm is tied to a client when exactly one
                    // client-zone row matches. The origin resource's zone is used in place of
                    // aviso.IDZona when that resource is found, and a found resource without a
                    // zone skips the lookup. A row matches when its zone equals that zone or is
                    // one of its children from PLA_LeerZonasHijas. Zero or several matches leave
                    // the reference empty.
                    if (aviso.Referencia == null)
                    {
                        ATControlLineas.IncluirInformacionControlPlaca(string.Format("({1}): Placa {0} Recepcion de alarma/23147265", IP, DateTime.Now));
                        int? zona = aviso.IDZona;
                        if (aviso.Origen != null && aviso.Origen.IDTipoActor == (int)SATipoActor.Recurso)
                        {
                            REC_Recurso recursoOrigen = dc.REC_Recursos.FirstOrDefault(x => x.ID == aviso.Origen.ID);
                            if (recursoOrigen != null)
                                zona = recursoOrigen.IDZona;
                        }
                        if (zona != null)
                        {
                            ATControlLineas.IncluirInformacionControlPlaca(string.Format("({1}): Placa {0} Recepcion de alarma/427346FE6", IP, DateTime.Now));

                            var zonasCliente = (from x in dc.VPLA_ClienteZonas
                                                where x.IDZona == zona ||
                                                dc.PLA_LeerZonasHijas(zona).Count(w => w.IDZona == x.IDZona) != 0
                                                select x).ToList();

                            if (zonasCliente.Count() == 1)
                            {
                                aviso.Referencia = new SAActorAviso_Cliente();
                                aviso.Referencia.ID = zonasCliente.ElementAt(0).IDCliente;
                            }
                        }
                    }
                    // The parent terminal is the only terminal listed. The result of
                    // CrearAlarmaGuid stays in _IDAlarmaEsperada only for a live alarm. A replayed
                    // alarm resets the field to null.
                    List<int> listaTerminales = new List<int> { IDTerminalPadre };
                    _IDAlarmaEsperada = _ControlLineas.Servicio.CrearAlarmaGuid(GUID, aviso, esOnline, true, sonidoHabilitado, sAcortado, ID, Extension, sTipoAlarma, listaTerminales, sTexto);
                    ATControlLineas.IncluirInformacionControlPlaca(string.Format("({1}): Placa {0} Recepcion de alarma/AGJDGD", IP, DateTime.Now));
                    if (esOnline == false)
                        _IDAlarmaEsperada = null;
                }
                else if (IDMensaje == "TARJETA" || IDMensaje == "BOTON_VERDE")
                {
                    // Card read or green button. A code of ten F characters stands for the green
                    // button, with no card and so no worker. Any other code is resolved to a
                    // worker with DarPersonaPorCodigoRFID.
                    string codigoPulsacionBotonVerde = "FFFFFFFFFF";
                    int nTipoCodigo = GetParamInt(xml, "TipoCodigo") ?? 0;
                    string sCodigo = GetParamStr(xml, "Codigo");
                    // AccionRF is a bit field tested against the LECTURA flag. A missing value
                    // defaults to 1, and when the read bit is clear the whole message is ignored.
                    int nAccion = GetParamInt(xml, "AccionRF") ?? 1; // 1 - Lectura, 2 - Escritura ...
                    string sDireccion = GetParamStr(xml, "Direccion");
                    string ackermann = GetParamStr(xml, "Accion");
                    int nModulo = GetParamInt(xml, "Modulo") ?? 0;
                    int? IDAlarma = GetParamInt(xml, "IDAlarma");
                    // IDAlarma 0 is treated the same as a missing alarm ID.
                    if (IDAlarma == 0)
                        IDAlarma = null;

                    if ((nAccion & (int)BD.Enumeracion.Enumerados.EnumAccionRF.LECTURA) != 0)
                    {
                        bool notificarOrdenNormal = false;
                        BDDataContext dc = new BDDataContext();

                        PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion capa = new PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion();

                        // Direccion decides presence. Entrada marks the worker present. Any other
                        // non-empty value asks for pending card actions and marks the worker
                        // absent. An empty value changes no presence and lets the read count as
                        // both activity and attention.
                        if (!string.IsNullOrEmpty(sDireccion))
                        {
                            // Si no coloca la tarjeta como un entrado ni como un salido, entonces no hay que hacer nada con respecto a la persona, pero sí
                            // si hay que ejecutar el botón verde u otra acción, en este caso, pondríamos la tarjeta en un lector que no mide asistencia, con lo cual
                            // no cambia el estado de la persona.
                            if (sDireccion == "Entrada")
                            {
                                PAComun.ServicioAlarmas.NotificarPresencia notificarPresencia = new PAComun.ServicioAlarmas.NotificarPresencia();
                                if (sCodigo != codigoPulsacionBotonVerde)
                                {
                                    notificarPresencia.IDTrabajador = LineaFenbenia.DarPersonaPorCodigoRFID(dc, nTipoCodigo, sCodigo, true).ID;
                                }
                                else
                                {
                                    notificarPresencia.IDTrabajador = null;
                                    capa.EsPulsacionBotonVerde = true;
                                }
                                notificarPresencia.IDTerminal = _IDTerminalPadre;
                                notificarPresencia.IDTipoTerminal = _TipoRecurso;
                                notificarPresencia.Extension = "sip:" + _ExtensionSIP + "@" + _IP;
                                notificarPresencia.Presencia = true;  //Entrada
                                notificarPresencia.Tarjeta = sCodigo;

                                Console.WriteLine("Entrar en Presencia con tarjeta en un terminal");
                                _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, notificarPresencia);
                                notificarOrdenNormal = true;

                                // FinAlarma 1 makes this read count only as attending an alarm.
                                // Otherwise it counts only as activity, recorded as a room entry.
                                if ((GetParamInt(xml, "FinAlarma") ?? 0) == 1)
                                {
                                    capa.PuedeSerActividad = false;
                                    capa.PuedeSerAtencion = true;
                                }
                                else
                                {
                                    capa.PuedeSerActividad = true;
                                    capa.PuedeSerAtencion = false;
                                    if (sDireccion == "Entrada")
                                        capa.AccionActividad = PAComun.ServicioAlarmas.TipoAccionActividad.TAA_EntradaHabitacion;
                                    else
                                        capa.AccionActividad = PAComun.ServicioAlarmas.TipoAccionActividad.TAA_SalidaHabitacion;

                                }
                            }
                            else
                            {
                                // Exit path. A pending-action query for the parent terminal's zone
                                // is sent first, with its GUID kept in _ConsultaEsperada and no
                                // module in _NodoEsperado. An absence notice for the same worker
                                // follows, or with no worker for the green button. The read then
                                // counts as room-exit activity.
                                PAComun.ServicioAlarmas.ConsultarAccionPendienteTarjeta accionPendiente = new PAComun.ServicioAlarmas.ConsultarAccionPendienteTarjeta();



                                REC_Recurso dispositivoBaseDeDatos = dc.REC_Recursos.FirstOrDefault(x => x.ID == _IDTerminalPadre);

                                accionPendiente.IDZona = dispositivoBaseDeDatos.PLA_Zona.ID;
                                accionPendiente.Fecha = DateTime.Now;
                                if (sCodigo != codigoPulsacionBotonVerde)
                                {
                                    accionPendiente.IDPersona = LineaFenbenia.DarPersonaPorCodigoRFID(dc, nTipoCodigo, sCodigo, true).ID;
                                }
                                else
                                {
                                    accionPendiente.IDPersona = null;
                                }

                                _ConsultaEsperada = accionPendiente.GUID;
                                _NodoEsperado = null;

                                _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, accionPendiente);

                                PAComun.ServicioAlarmas.NotificarPresencia notificarPresencia = new PAComun.ServicioAlarmas.NotificarPresencia();
                                notificarPresencia.IDTrabajador = accionPendiente.IDPersona;
                                notificarPresencia.IDTerminal = _IDTerminalPadre;
                                notificarPresencia.IDTipoTerminal = _TipoRecurso;
                                notificarPresencia.Extension = "sip:" + _ExtensionSIP + "@" + _IP;
                                notificarPresencia.Presencia = false;  //Salida
                                notificarPresencia.Tarjeta = sCodigo;

                                Console.WriteLine("Salir de Presencia con tarjeta en un terminal");
                                _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, notificarPresencia);

                                capa.PuedeSerActividad = true;
                                capa.PuedeSerAtencion = false;

                                capa.AccionActividad = PAComun.ServicioAlarmas.TipoAccionActividad.TAA_SalidaHabitacion;

                                notificarOrdenNormal = true;
                            }
                        }
                        else
                        {
                            notificarOrdenNormal = true;
                            capa.PuedeSerActividad = true;
                            capa.PuedeSerAtencion = true;
                        }

                        // notificarOrdenNormal is set on every path above, so the attention event
                        // below is sent for every card read that has the read bit set.
                        if (notificarOrdenNormal == true)
                        {
                            // The line's own resource is the terminal. When Modulo is not zero,
                            // DarLectorRFIDPorPos maps the module position to a reader resource.
                            // If that call throws, the line's resource is used as the reader
                            // instead, and the reader's zone becomes the room of the event.
                            var dispositivoRFID = dc.REC_Recursos.FirstOrDefault(x => x.ID == _ID);
                            int idlector = dispositivoRFID.ID;

                            REC_Recurso dispositivoClave;
                            try
                            {
                                if (nModulo != 0)
                                {
                                    idlector = LineaFenbenia.DarLectorRFIDPorPos(dc, dispositivoRFID, nModulo);
                                }

                                dispositivoClave = dc.REC_Recursos.FirstOrDefault(x => x.ID == idlector);
                            }
                            catch
                            {
                                dispositivoClave = dc.REC_Recursos.FirstOrDefault(x => x.ID == _ID);
                            }

                            capa.FechaAtencion = fecha;
                            capa.IDHabitacion = dispositivoClave.IDZona.Value;
                            capa.IDTerminal = dispositivoRFID.ID;


                            // The worker is resolved again from the card code here, separately
                            // from the presence paths above. The green-button code gives no
                            // person.
                            if (sCodigo != codigoPulsacionBotonVerde)
                            {
                                capa.IDPersona = LineaFenbenia.DarPersonaPorCodigoRFID(dc, nTipoCodigo, sCodigo, true).ID;
                            }
                            else
                            {
                                capa.IDPersona = null;
                            }

                            capa.IDRecursoMedio = idlector;
                            capa.FechaRecepcion = DateTime.Now;
                            capa.EncolarSiNoPendientes = false;
                            // With no alarm ID, a live read attends everything pending, while a
                            // replayed read leaves AtenderTodo unset. A given alarm ID targets
                            // only that alarm. SinRango is set only for replayed reads.
                            if (IDAlarma == null)
                            {
                                if (esOnline)
                                    capa.AtenderTodo = true;
                            }
                            else
                            {
                                capa.IDAviso = IDAlarma.Value; // De éste modo, también aceptará la alarma en el caso de que la tarjeta sea entrada y salida
                            }
                            capa.SinRango = !esOnline;
                            _ControlLineas.Servicio.EjecutarAtencion(capa);
                        }
                    }
                }
                else if (IDMensaje == "ACEPTAR_ALARMA")
                {
                    // Acceptance. Without Consola, the line's resource is both terminal and
                    // medium. With Consola, the first coder resource whose configured IP equals
                    // Consola becomes the medium, and the line's resource is used when none
                    // matches. In both cases the room is the line resource's zone.
                    string consola = GetParamStr(xml, "Consola");
                    if (string.IsNullOrEmpty(consola))
                    {
                        using (BDDataContext dc = new BDDataContext())
                        {
                            REC_Recurso dispositivoRFID = dc.REC_Recursos.FirstOrDefault(x => x.ID == _ID);

                            string sIDPersona = GetParamStr(xml, "IDPersona");
                            int nIDPersona = 0;

                            // IDPersona is optional. A null value becomes an empty string, and
                            // TryParse leaves 0 for empty or non-numeric text. Worked example:
                            // "17" gives person 17, while "", "0" or "x" gives no person.
                            if (sIDPersona == null) sIDPersona = "";

                            int.TryParse(sIDPersona, out nIDPersona);
                            // Acceptances set EncolarSiNoPendientes to true and never name a
                            // specific alarm, unlike the attention events built in this method.
                            PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Aceptacion aceptarAlarmaEvento = new PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Aceptacion()
                            {
                                FechaAceptacion = fecha,
                                IDHabitacion = dispositivoRFID.PLA_Zona.ID,
                                IDTerminal = _ID,
                                IDPersona = null,
                                IDRecursoMedio = _ID,
                                FechaRecepcion = DateTime.Now,
                                IDAviso = null,
                                EncolarSiNoPendientes = true
                            };
                            if (nIDPersona == 0)
                            {
                                aceptarAlarmaEvento.IDPersona = null;
                            }
                            else
                            {
                                aceptarAlarmaEvento.IDPersona = nIDPersona;
                            }
                            _ControlLineas.Servicio.EjecutarAceptar(aceptarAlarmaEvento);
                        }
                    }
                    else
                    {
                        using (BDDataContext dc = new BDDataContext())
                        {
                            string sIDPersona = GetParamStr(xml, "IDPersona");
                            int nIDPersona = 0;

                            if (sIDPersona == null) sIDPersona = "";

                            int.TryParse(sIDPersona, out nIDPersona);
                            int idLector = _ID; //si no lo encuentra usa el de la alarma

                            //si la codificacion la ha enviado un lector usar ese id
                            foreach (REC_Recurso item in dc.REC_Recursos.Where(x => x.IDTipoRecurso == (int)SBA_TipoAlarma.EnumTipoRecurso.WAECodificador))
                            {
                                // Every coder resource's configuration is read and cast to the
                                // coder configuration type so its IP can be compared with Consola.
                                // The loop stops at the first match.
                                NX0418 dd = (NX0418)item.LeerConfiguracion();
                                if (dd != null && dd.IP == consola)
                                {
                                    idLector = item.ID;
                                    break;
                                }
                            }

                            REC_Recurso dispositivoRFID = dc.REC_Recursos.FirstOrDefault(x => x.ID == _ID);
                            PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Aceptacion aceptarAlarmaEvento = new PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Aceptacion()
                            {
                                FechaAceptacion = fecha,
                                IDHabitacion = dispositivoRFID.PLA_Zona.ID,
                                IDTerminal = _ID,
                            };
                            if (nIDPersona == 0)
                            {
                                aceptarAlarmaEvento.IDPersona = null;
                            }
                            else
                            {
                                aceptarAlarmaEvento.IDPersona = nIDPersona;
                            }
                            aceptarAlarmaEvento.IDRecursoMedio = idLector;
                            aceptarAlarmaEvento.FechaRecepcion = DateTime.Now;
                            aceptarAlarmaEvento.IDAviso = null;
                            aceptarAlarmaEvento.EncolarSiNoPendientes = true;
                            _ControlLineas.Servicio.EjecutarAceptar(aceptarAlarmaEvento);
                        }
                    }
                }
                else if (IDMensaje == "FIN_ALARMA")
                {
                    string consola = GetParamStr(xml, "Consola");///el que ha dado orden de acabar la alarma, informado solo si es focus
                    string sIDPersona = GetParamStr(xml, "IDPersona");
                    string sIDAlarma = GetParamStr(xml, "IDAlarma");
                    // Alarm end, with two paths. A TipoBanoBanoMedico other than "0" (a missing
                    // one counts as "0") attends a single alarm for the change to doctor. In that
                    // path a missing or non-numeric IDAlarma ends processing with nothing sent.
                    // Otherwise that alarm is attended as attention only, dated now instead of
                    // fecha, and any exception is only logged.
                    if ((GetParamStr(xml, "TipoBanoBanoMedico") ?? "0") != "0")
                    {
                        int idAlarma_ = 0;
                        if (!int.TryParse(sIDAlarma, out idAlarma_))
                            return;
                        //Atender alarma para cambio a médico
                        using (BDDataContext dc = new BDDataContext())
                        {
                            REC_Recurso dispositivoRFID = dc.REC_Recursos.FirstOrDefault(x => x.ID == _ID);
                            try
                            {
                                PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion atenderAlarmaEventoMedico = new PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion();
                                atenderAlarmaEventoMedico.AccionActividad = PAComun.ServicioAlarmas.TipoAccionActividad.TAC_Nada;
                                atenderAlarmaEventoMedico.AtenderTodo = false;
                                atenderAlarmaEventoMedico.IDAviso = idAlarma_;
                                atenderAlarmaEventoMedico.FechaAtencion = DateTime.Now;
                                atenderAlarmaEventoMedico.FechaRecepcion = DateTime.Now;
                                atenderAlarmaEventoMedico.PuedeSerActividad = false;
                                atenderAlarmaEventoMedico.PuedeSerAtencion = true;
                                atenderAlarmaEventoMedico.IDTerminal = _ID;
                                atenderAlarmaEventoMedico.IDRecursoMedio = _ID;
                                // The room is set only when the line's resource is found.
                                // Otherwise IDHabitacion keeps its default.
                                if (dispositivoRFID != null)
                                    atenderAlarmaEventoMedico.IDHabitacion = dispositivoRFID.IDZona.Value;

                                _ControlLineas.Servicio.EjecutarAtencion(atenderAlarmaEventoMedico);
                            }
                            catch (Exception ex)
                            {
                                PGNucleo.PGLog.LogError("(Proyecto 000.013.A18) Error atendiendo alarma para cambio de tipo a médico ", ex);
                            }
                        }
                        return;
                    }
                    // Outside the doctor path, a missing or empty IDPersona stops processing here.
                    // A present but non-numeric value parses to 0 and is sent as no person.
                    int nIDPersona = 0;
                    if (!String.IsNullOrEmpty(sIDPersona))
                        Int32.TryParse(sIDPersona, out nIDPersona);
                    else
                        return;
                    //Atender alarma de añadir persona
                    using (BDDataContext dc = new BDDataContext())
                    {
                        REC_Recurso dispositivoRFID = dc.REC_Recursos.FirstOrDefault(x => x.ID == ID);
                        int idLector = dispositivoRFID.ID; //si no lo encuentra usa el de la alarma

                        //si la codificacion la ha enviado un lector usar ese id
                        if (!string.IsNullOrEmpty(consola))
                            foreach (REC_Recurso item in dc.REC_Recursos.Where(x => x.IDTipoRecurso == (int)SBA_TipoAlarma.EnumTipoRecurso.WAECodificador))
                            {
                                NX0418 dd = (NX0418)item.LeerConfiguracion();
                                if (dd != null && dd.IP == consola)
                                {
                                    idLector = item.ID;
                                    break;
                                }
                            }

                        PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion atenderAlarmaEvento = new PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion();
                        atenderAlarmaEvento.FechaAtencion = fecha;
                        atenderAlarmaEvento.IDTerminal = dispositivoRFID.ID;
                        if (nIDPersona == 0)
                        {
                            atenderAlarmaEvento.IDPersona = null;
                        }
                        else
                        {
                            atenderAlarmaEvento.IDPersona = nIDPersona;
                        }
                        atenderAlarmaEvento.PuedeSerAtencion = true;
                        atenderAlarmaEvento.IDRecursoMedio = idLector;
                        atenderAlarmaEvento.IDHabitacion = dispositivoRFID.PLA_Zona.ID;
                        // The alarm ID is used only when Consola is also present. Without Consola,
                        // or when IDAlarma is not a number, idAlarma_ stays 0 and every pending
                        // alarm is attended.
                        int idAlarma_ = 0;
                        if (!string.IsNullOrEmpty(consola) && !string.IsNullOrEmpty(sIDAlarma))
                            if (!int.TryParse(sIDAlarma, out idAlarma_))
                                idAlarma_ = 0;
                        if (idAlarma_ == 0)
                        {
                            // Si no llega, es que alguien ha dado una orden directa, por lo que hay que aceptarlo todo
                            atenderAlarmaEvento.AtenderTodo = true;
                        }
                        else
                        {
                            // Si el FIN_ALARMA llega porque es la contestación de un FIN_ALARMA desde el servicio, éste tiene un identificador de alarma propio, así que
                            // se lo ponemos.
                            atenderAlarmaEvento.IDAviso = idAlarma_;
                        }
                        atenderAlarmaEvento.FechaRecepcion = DateTime.Now;
                        atenderAlarmaEvento.EncolarSiNoPendientes = false;
                        atenderAlarmaEvento.PuedeSerActividad = false;
                        atenderAlarmaEvento.NoIdentifica = true;
                        // FinAlarma maps the same way as in the other attention events. Missing
                        // allows both activity and attention, 1 allows attention only, and any
                        // other value allows activity only. NoIdentifica is set to true for this
                        // event.
                        int? finAlarma = GetParamInt(xml, "FinAlarma");
                        if (!finAlarma.HasValue)
                        {
                            atenderAlarmaEvento.PuedeSerActividad = true;
                            atenderAlarmaEvento.PuedeSerAtencion = true;
                        }
                        else if (finAlarma == 1)
                        {
                            atenderAlarmaEvento.PuedeSerActividad = false;
                            atenderAlarmaEvento.PuedeSerAtencion = true;
                        }
                        else
                        {
                            atenderAlarmaEvento.PuedeSerActividad = true;
                            atenderAlarmaEvento.PuedeSerAtencion = false;
                        }

                        atenderAlarmaEvento.SinRango = !esOnline;
                        _ControlLineas.Servicio.EjecutarAtencion(atenderAlarmaEvento);
                    }
                }
                else if (IDMensaje == "ATENDER_ALARMA")
                {
                    /*Aqui llegan todas las ordenes de atencion de alarmas (menos las pulsaciones de tarjeta en lectores), 
                     * si origen es "PERIFERICO" es que el mensaje es de pantalla RF110/CR110, si el origen es "TERMINAL" es un 
                     * terminal fenbenia y si es terminal y ackermann tiene el busca person que lo ha generado. Todas las desactivaciones
                     provienen sin personas, las activaciones tienen la persona que ha programado la alarma persona de servicio para recibir 
                     los avisos.
                    */

                    BDDataContext dc = new BDDataContext();
                    // A message with neither an Ackermann code nor Origen PERIFERICO produces
                    // nothing in this branch.
                    string origen = GetParamStr(xml, "Origen");
                    string ackermann = GetParamStr(xml, "Ackermann");

                    if (!string.IsNullOrEmpty(ackermann))
                    {
                        //alarma generada por terminal asociado a un busca persona
                        REC_Recurso recurso = dc.REC_Recursos.FirstOrDefault(x => x.ID == ID);
                        // Pager-linked terminal. Everything in the Ackermann zone is attended, or
                        // in zone 1 when the code maps to no zone. No person is named, and the
                        // line's resource is both terminal and medium. A FinAlarma other than
                        // missing or 1 also records room-entry activity.
                        PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion atenderAlarmaEvento = new PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion();
                        atenderAlarmaEvento.FechaAtencion = fecha;
                        atenderAlarmaEvento.IDTerminal = recurso.ID;
                        atenderAlarmaEvento.IDPersona = null;
                        atenderAlarmaEvento.PuedeSerAtencion = true;
                        atenderAlarmaEvento.IDRecursoMedio = recurso.ID;
                        PLA_Zona zona = GetZonaAckermann(ackermann);
                        if (zona != null)
                            atenderAlarmaEvento.IDHabitacion = zona.ID;
                        else
                            atenderAlarmaEvento.IDHabitacion = 1;
                        atenderAlarmaEvento.AtenderTodo = true;
                        atenderAlarmaEvento.FechaRecepcion = DateTime.Now;
                        atenderAlarmaEvento.EncolarSiNoPendientes = false;
                        atenderAlarmaEvento.PuedeSerActividad = false;
                        atenderAlarmaEvento.NoIdentifica = false;
                        int? finAlarma = GetParamInt(xml, "FinAlarma");
                        if (!finAlarma.HasValue)
                        {
                            atenderAlarmaEvento.PuedeSerActividad = true;
                            atenderAlarmaEvento.PuedeSerAtencion = true;
                        }
                        else if (finAlarma == 1)
                        {
                            atenderAlarmaEvento.PuedeSerActividad = false;
                            atenderAlarmaEvento.PuedeSerAtencion = true;
                        }
                        else
                        {
                            atenderAlarmaEvento.PuedeSerActividad = true;
                            atenderAlarmaEvento.PuedeSerAtencion = false;
                            atenderAlarmaEvento.AccionActividad = PAComun.ServicioAlarmas.TipoAccionActividad.TAA_EntradaHabitacion;
                        }

                        atenderAlarmaEvento.SinRango = !esOnline;
                        _ControlLineas.Servicio.EjecutarAtencion(atenderAlarmaEvento);
                    }
                    else if (origen == "PERIFERICO")
                    {
                        /*Alarma generada por pantalla con salidas en ausencia/presencia*/
                        REC_Recurso recurso = dc.REC_Recursos.FirstOrDefault(x => x.ID == ID);
                        int nModulo = GetParamInt(xml, "Modulo") ?? 0;
                        int nEntrada = GetParamInt(xml, "Entrada") ?? 0;
                        string direccion = GetParamStr(xml, "Direccion");
                        string codigo = GetParamStr(xml, "Codigo"); //tag o ffffffffff

                        // codigo is either a hexadecimal card tag or one of two reserved values.
                        // Ten Fs marks the green button and FFFFFFFFFE the blue button used for
                        // doctor presence, and neither is resolved to a person. Any other
                        // non-empty value is parsed as a 64-bit hex number and matched with
                        // DarPersonaPorTag on this line's SIP extension.
                        int? IDPersona = null;
                        const int CODIGO_SUSPENDIDO = 2;
                        // motivoSuspenso starts as the value named CODIGO_SUSPENDIDO and is passed
                        // by ref. This branch never reads it afterwards.
                        MotivoFinalizacion motivoSuspenso = (MotivoFinalizacion)CODIGO_SUSPENDIDO;
                        if (codigo.ToUpper() != "FFFFFFFFFF" && codigo.ToUpper() != "FFFFFFFFFE" && !string.IsNullOrEmpty(codigo))
                        {
                            ulong tag = ulong.Parse(codigo, System.Globalization.NumberStyles.HexNumber);
                            IDPersona = LineaFenbenia.DarPersonaPorTag(_ExtensionSIP, tag, dc, false, ref motivoSuspenso)?.ID;
                        }

                        // Entrada and Salida send presence on or off, with an empty card field and
                        // the doctor-button flag taken from the code. Any other direction sends no
                        // presence notice, but the attention below still goes out.
                        if (direccion == "Entrada")
                        {
                            PAComun.ServicioAlarmas.NotificarPresencia notificarPresencia = new PAComun.ServicioAlarmas.NotificarPresencia();
                            notificarPresencia.IDTrabajador = IDPersona;
                            notificarPresencia.IDTerminal = recurso.ID;
                            notificarPresencia.IDTipoTerminal = recurso.IDTipoRecurso;
                            notificarPresencia.Extension = "sip:" + _ExtensionSIP + "@" + _IP;
                            notificarPresencia.Presencia = true;  //Entrada
                            notificarPresencia.Tarjeta = "";
                            notificarPresencia.EsPresenciaBotonMedico = codigo.ToUpper() == "FFFFFFFFFE";
                            _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, notificarPresencia);
                        }
                        else if (direccion == "Salida")
                        {
                            PAComun.ServicioAlarmas.NotificarPresencia notificarPresencia = new PAComun.ServicioAlarmas.NotificarPresencia();
                            notificarPresencia.IDTrabajador = IDPersona;
                            notificarPresencia.IDTerminal = recurso.ID;
                            notificarPresencia.IDTipoTerminal = recurso.IDTipoRecurso;
                            notificarPresencia.Extension = "sip:" + _ExtensionSIP + "@" + _IP;
                            notificarPresencia.Presencia = false;  //Salida
                            notificarPresencia.Tarjeta = "";
                            notificarPresencia.EsPresenciaBotonMedico = codigo.ToUpper() == "FFFFFFFFFE";
                            _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, notificarPresencia);
                        }
                        try
                        {
                            string sTexto;
                            // The wired device at Entrada+1 gives medium and room when it exists;
                            // otherwise the controller gives both. NoIdentifica is true when no
                            // person was found, and the two button flags follow the reserved
                            // codes. Any exception in this block is swallowed, so nothing is sent
                            // and nothing is logged.
                            REC_Recurso dispositivo = DarDispositivoCableado(recurso, nEntrada + 1, nModulo, out sTexto, dc);

                            PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion atenderAlarmaEvento = new PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Atencion();
                            atenderAlarmaEvento.FechaAtencion = fecha;
                            atenderAlarmaEvento.IDTerminal = recurso.ID;
                            atenderAlarmaEvento.IDPersona = IDPersona;
                            atenderAlarmaEvento.PuedeSerAtencion = true;

                            if (dispositivo == null)
                            {
                                atenderAlarmaEvento.IDRecursoMedio = recurso.ID;
                                atenderAlarmaEvento.IDHabitacion = recurso.PLA_Zona.ID;
                            }
                            else
                            {
                                atenderAlarmaEvento.IDRecursoMedio = dispositivo.ID;
                                atenderAlarmaEvento.IDHabitacion = dispositivo.PLA_Zona.ID;
                            }

                            atenderAlarmaEvento.AtenderTodo = true;
                            atenderAlarmaEvento.FechaRecepcion = DateTime.Now;
                            atenderAlarmaEvento.EncolarSiNoPendientes = false;
                            atenderAlarmaEvento.PuedeSerActividad = false;
                            atenderAlarmaEvento.NoIdentifica = IDPersona == null; /*si no se identifica la persona la alarma solo se usa para atenderla*/
                            int? finAlarma = GetParamInt(xml, "FinAlarma");
                            if (!finAlarma.HasValue)
                            {
                                atenderAlarmaEvento.PuedeSerActividad = true;
                                atenderAlarmaEvento.PuedeSerAtencion = true;
                            }
                            else if (finAlarma == 1)
                            {
                                atenderAlarmaEvento.PuedeSerActividad = false;
                                atenderAlarmaEvento.PuedeSerAtencion = true;
                            }
                            else
                            {
                                atenderAlarmaEvento.PuedeSerActividad = true;
                                atenderAlarmaEvento.PuedeSerAtencion = false;
                                if (direccion == "Entrada")
                                    atenderAlarmaEvento.AccionActividad = PAComun.ServicioAlarmas.TipoAccionActividad.TAA_EntradaHabitacion;
                                else
                                    atenderAlarmaEvento.AccionActividad = PAComun.ServicioAlarmas.TipoAccionActividad.TAA_SalidaHabitacion;
                            }

                            atenderAlarmaEvento.SinRango = !esOnline;
                            atenderAlarmaEvento.EsPulsacionBotonVerde = codigo.ToUpper() == "FFFFFFFFFF";
                            atenderAlarmaEvento.EsPulsacionBotonAzul = codigo.ToUpper() == "FFFFFFFFFE";

                            _ControlLineas.Servicio.EjecutarAtencion(atenderAlarmaEvento);
                        }
                        catch { }
                    }
                }
                else if (IDMensaje == "CONSULTA_PIN_TARJ")
                {
                    int nModulo = GetParamInt(xml, "Modulo") ?? 0;
                    // PIN 65535 is the marker for no PIN entered, and then Codigo holds the card's
                    // hex tag. Otherwise the PIN is compared as four uppercase hex digits: 4660
                    // matches a stored PIN of 1234, and 255 matches 00FF.
                    int PIN = GetParamInt(xml, "PIN") ?? 65535;
                    string TAG = GetParamStr(xml, "Codigo");
                    int nConsultarAccion = GetParamInt(xml, "ConsultarAccion") ?? 0;

                    using (BDDataContext dc = new BDDataContext())
                    {
                        var accionPendiente = new PAComun.ServicioAlarmas.ConsultarAccionPendienteTarjeta();
                        // The pending-action query is addressed to the parent terminal's zone and
                        // dated now.
                        accionPendiente.IDZona = dc.REC_Recursos.FirstOrDefault(x => x.ID == _IDTerminalPadre).PLA_Zona.ID;
                        accionPendiente.Fecha = DateTime.Now;

                        XmlDocument respuesta = CrearMensaje("RESPUESTA_PIN_TARJ");
                        SetParamInt(respuesta, "Modulo", nModulo);
                        if (PIN == 65535)
                        {
                            ulong u;
                            ulong tag;
                            tag = ulong.Parse(TAG, System.Globalization.NumberStyles.HexNumber);

                            // Card configurations are parsed in memory after ToList, because
                            // LeerConfiguracion cannot be translated into the SQL query. Each
                            // stored CodigoRFID is parsed as hex and compared numerically, so
                            // 00AB12 and ab12 match the same tag. Entries that fail to parse are
                            // skipped. The first matching card with a person wins.
                            REC_Recurso tarjeta1 = dc.REC_Recursos
                                .Where(x => x.IDTipoRecurso == (int)BD.Enumeracion.SBA_TipoAlarma.EnumTipoRecurso.TarjetaIndentificacion && x.Configuracion != null)
                            .ToList()
                                .FirstOrDefault(x => ulong.TryParse(((Dispositivo_RFID)x.LeerConfiguracion()).CodigoRFID, System.Globalization.NumberStyles.HexNumber, null, out u) && u == tag);

                            if (tarjeta1 != null && tarjeta1.PAC_Persona != null)
                            {
                                accionPendiente.IDPersona = tarjeta1.PAC_Persona.ID;
                                SetParamInt(respuesta, "Conocido", 1);
                                SetParamStr(respuesta, "Nombre", tarjeta1.PAC_Persona.NombreCompleto);
                            }
                            else
                            {
                                SetParamInt(respuesta, "Conocido", 0);
                            }
                        }
                        else
                        {
                            PAC_Persona persona = dc.PAC_Personas.FirstOrDefault(x => x.PIN == PIN.ToString("X4"));
                            if (persona != null)
                            {
                                accionPendiente.IDPersona = persona.ID;
                                SetParamInt(respuesta, "Conocido", 1);
                                SetParamStr(respuesta, "Nombre", persona.NombreCompleto);
                            }
                            else
                            {
                                SetParamInt(respuesta, "Conocido", 0);
                            }
                        }
                        // The reply goes out first, with Conocido 1 and the full name, or Conocido
                        // 0. Only a known person also triggers the pending-action query, and its
                        // GUID and the asking module are stored in _ConsultaEsperada and
                        // _NodoEsperado.
                        EnviarMensaje(respuesta);

                        if (accionPendiente.IDPersona != null)
                        {
                            _ConsultaEsperada = accionPendiente.GUID;
                            _NodoEsperado = nModulo;

                            _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, accionPendiente);
                        }
                    }

                }
                else if (IDMensaje == "CONSULTAR_CODIGOS")
                {
                    int nModulo = GetParamInt(xml, "Modulo") ?? 0;
                    int nPrimerDigito = GetParamInt(xml, "PrimerDigito") ?? 0;
                    int nTipo = GetParamInt(xml, "Tipo") ?? 1; // 0 - Alarmas, 1 - Tareas

                    using (BDDataContext dc = new BDDataContext())
                    {
                        List<CodigoCodificacion> lista = new List<CodigoCodificacion>();
                        List<SAT_TipoMotivoAccion> tipos;
                        // Tipo 0 lists the alarm coding reasons. Any other value, or none, lists
                        // the task reasons.
                        if (nTipo == 0)
                        {
                            // Si es para codificación individual de lectores de alarmas, hay ue tener en cuenta el hecho de que el código tiene que estar generado
                            // en el programa fenbenia
                            tipos = (from x in dc.SAT_TipoMotivoAccions
                                     where x.SBA_TipoMotivoAccion.IDTipoAccion == (int)EnumTipoAccion.AlarmaFenbenia
                                     select x).ToList();

                        }
                        else
                        {
                            tipos = (from x in dc.SAT_TipoMotivoAccions
                                     where x.SBA_TipoMotivoAccion.IDTipoAccion == (int)EnumTipoAccion.AlarmaTareaResidencial
                                     select x).ToList();
                        }
                        foreach (SAT_TipoMotivoAccion p in tipos)
                        {
                            // Only codes whose first character is the requested digit are listed.
                            // 48 is the character code of '0', so PrimerDigito 3 keeps codes such
                            // as 31 or 35. Each kept code is parsed into a byte, so it must be a
                            // decimal number from 0 to 255.
                            if (!string.IsNullOrEmpty(p.Codigo) && p.Codigo[0] == nPrimerDigito + 48)
                            {
                                CodigoCodificacion codigo = new CodigoCodificacion();
                                codigo.Codigo = byte.Parse(p.Codigo);
                                String texto = p.SBA_TipoMotivoAccion.Nombre;
                                // Names are cut to 17 characters and encoded as Windows-1252
                                // bytes, then sent in Base64 as Nombre_n. They go next to Codigo_n
                                // and the total in NumCodigos. A 20-character reason name keeps
                                // its first 17 characters.
                                if (texto.Length > 17)
                                    texto = texto.Substring(0, 17);
                                codigo.Nombre = Encoding.GetEncoding(1252).GetBytes(texto);

                                lista.Add(codigo);
                            }
                        }
                        XmlDocument respuesta = CrearMensaje("RESPUESTA_CODIGOS");
                        SetParamInt(respuesta, "Modulo", nModulo);
                        SetParamInt(respuesta, "NumCodigos", lista.Count);
                        for (int n = 0; n < lista.Count; n++)
                        {
                            SetParamInt(respuesta, "Codigo_" + n, lista[n].Codigo);
                            SetParamStrBase64(respuesta, "Nombre_" + n, lista[n].Nombre);
                        }

                        EnviarMensaje(respuesta);
                    }
                }
                else if (IDMensaje == "EJECUTAR_CODIFICACION")
                {
                    BDDataContext dc = new BDDataContext();

                    int nModulo = GetParamInt(xml, "Modulo") ?? 0;
                    int nUsarPin = GetParamInt(xml, "UsarPin") ?? 0;
                    int nTipo = GetParamInt(xml, "Tipo") ?? 0;
                    int nCama = GetParamInt(xml, "Cama") ?? 0;
                    int nCodigo = GetParamInt(xml, "Codigo") ?? 0;
                    int nId = GetParamInt(xml, "ID") ?? 0;

                    PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Codificacion codificacion = new PAComun.Clases.Areas.Servicios.Servicio_AlarmasResidenciales.Clases.Codificacion();

                    ModoCodificacion modoCodificacion;
                    // Tipo 0 codes alarms only and any other value codes tasks. The chosen mode
                    // also tells DarAccion which kind of action to look up.
                    if (nTipo == 0)
                    {
                        codificacion.SoloAlarmas = true;
                        modoCodificacion = ModoCodificacion.MODO_ALARMA;
                    }
                    else
                    {
                        codificacion.SoloAlarmas = false;
                        modoCodificacion = ModoCodificacion.MODO_TAREA;
                    }

                    /* Hay que buscar el lector que ha enviado la orden, porque sino podríamos codificar tarjetas
                     * simplemente con un lector externo, ya que la codificación se marca en el lector de entrada */
                    REC_Recurso dispositivoClave = dc.REC_Recursos.FirstOrDefault(x => x.ID == _ID);
                    REC_Recurso dispositivoCodificador = null;
                    try
                    {
                        // The reader at the message's module position is the coding device. If the
                        // lookup throws, the line's own resource stands in, and its zone becomes
                        // the room of the coding.
                        int idlector = LineaFenbenia.DarLectorRFIDPorPos(dc, dispositivoClave, nModulo);
                        dispositivoCodificador = dc.REC_Recursos.FirstOrDefault(x => x.ID == idlector);
                    }
                    catch
                    {
                        dispositivoCodificador = dispositivoClave;
                    }
                    codificacion.Cama = nCama;
                    codificacion.FechaCodificacion = DateTime.Now;
                    // The action is looked up by the code as two digits, so Codigo 5 becomes 05
                    // and 12 stays 12. A nonzero ID names the alarm this coding refers to.
                    codificacion.IDAccion = DarAccion(nCodigo.ToString("D2"), dc, modoCodificacion).ID;
                    codificacion.IDHabitacion = dispositivoCodificador.IDZona.Value;
                    if (nId != 0)
                        codificacion.IDAviso = nId;

                    // Ahora es donde hay que diferenciar, en el caso de que se introduzca un pin, entonces la codificación se
                    // hace para el pin introducido
                    if (nUsarPin == 1)
                    {
                        // With UsarPin 1, the person comes from the PIN as four hex digits, with
                        // 65535 used when the PIN is absent. Otherwise CodigoTag is parsed as hex
                        // and resolved with DarPersonaPorTag using the parent extension, not this
                        // line's.
                        int PIN = GetParamInt(xml, "PIN") ?? 65535;
                        PAC_Persona persona = dc.PAC_Personas.FirstOrDefault(x => x.PIN == PIN.ToString("X4"));
                        if (persona != null) codificacion.IDPersona = persona.ID;
                    }
                    else
                    {
                        // Si no se usa el pin, es que se usa la tarjeta
                        ulong TAG = ulong.Parse(GetParamStr(xml, "CodigoTag"), System.Globalization.NumberStyles.HexNumber);
                        MotivoFinalizacion motivoSuspenso = MotivoFinalizacion.Desconocido;
                        PAC_Persona personaTarjeta = LineaFenbenia.DarPersonaPorTag(_ExtensionPadre, TAG, dc, false, ref motivoSuspenso);
                        if (personaTarjeta != null) codificacion.IDPersona = personaTarjeta.ID;
                    }
                    codificacion.IDRecursoMedio = dispositivoCodificador.ID;
                    XmlDocument respuesta = CrearMensaje("RESPUESTACODIFICACION");
                    SetParamInt(respuesta, "Modulo", nModulo);

                    // Coding runs only when a person was identified. Its event GUID and the module
                    // go to _EjecucionEsperada and _NodoEsperado, and the terminal gets Resultado
                    // 1. With no person, the terminal gets Resultado 0 and nothing is executed.
                    if (codificacion.IDPersona != null)
                    {
                        Guid eventoCodificacion = _ControlLineas.Servicio.EjecutarCodificacion(codificacion);
                        _EjecucionEsperada = eventoCodificacion;
                        _NodoEsperado = nModulo;
                        SetParamInt(respuesta, "Resultado", 1);
                    }
                    else
                    {
                        SetParamInt(respuesta, "Resultado", 0);
                    }
                    EnviarMensaje(respuesta);
                }
                else if (IDMensaje == "EJECUTAR_CODIFICACION_EXT")
                {
                    ProcesarCodificacionExt(xml);
                }
                else if (IDMensaje == "CONSULTAR_PENDIENTES")
                {
                    int nModulo = GetParamInt(xml, "Modulo") ?? 0;
                    // DeHabitacion 1 asks for the room's pending actions using the zone of the
                    // line's resource. Otherwise they are asked for a person identified by PIN or
                    // card, as in the PIN query. Resultado 0 is sent right after the query event
                    // without waiting for its answer. 2 means no resource or no zone, and 1 means
                    // no worker found.
                    if ((GetParamInt(xml, "DeHabitacion") ?? 0) == 1)
                    {
                        using (BDDataContext dc = new BDDataContext())
                        {
                            PAComun.ServicioAlarmas.ConsultarAccionesPendientesZona accionPendiente = new PAComun.ServicioAlarmas.ConsultarAccionesPendientesZona();
                            REC_Recurso recurso = dc.REC_Recursos.FirstOrDefault(x => x.ID == _ID);
                            if (recurso != null)
                            {
                                if (recurso.IDZona != null)
                                {
                                    accionPendiente.IDZona = recurso.IDZona.Value;
                                    accionPendiente.Fecha = DateTime.Now;

                                    _NodoEsperado = nModulo;
                                    _EjecucionEsperada = accionPendiente.GUID;

                                    _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, accionPendiente);

                                    XmlDocument respuestaOk = CrearMensaje("RESPUESTAPENDIENTES");
                                    SetParamInt(respuestaOk, "Modulo", nModulo);
                                    SetParamInt(respuestaOk, "Resultado", 0);
                                    EnviarMensaje(respuestaOk);
                                }
                                else
                                {
                                    XmlDocument respuesta = CrearMensaje("RESPUESTAPENDIENTES");
                                    SetParamInt(respuesta, "Modulo", nModulo);
                                    SetParamInt(respuesta, "Resultado", 2); //Terminal sin Habitacion
                                    EnviarMensaje(respuesta);
                                }
                            }
                            else
                            {
                                XmlDocument respuesta = CrearMensaje("RESPUESTAPENDIENTES");
                                SetParamInt(respuesta, "Modulo", nModulo);
                                SetParamInt(respuesta, "Resultado", 2); //Terminal sin Habitacion
                                EnviarMensaje(respuesta);
                            }
                        }
                    }
                    else
                    {
                        using (BDDataContext dc = new BDDataContext())
                        {
                            PAComun.ServicioAlarmas.ConsultarAccionesPendientesPersona accionPendiente = new PAComun.ServicioAlarmas.ConsultarAccionesPendientesPersona();
                            PAC_Persona persona = null;
                            int PIN = GetParamInt(xml, "PIN") ?? 65535;
                            if (PIN == 65535)
                            {
                                ulong u;
                                ulong tag = 0;
                                tag = ulong.Parse(GetParamStr(xml, "Codigo"), System.Globalization.NumberStyles.HexNumber);
                                // Same in-memory card match as in CONSULTA_PIN_TARJ. The person
                                // comes from the first matching card, or is null when no card
                                // matches or the card has no person.
                                persona = dc.REC_Recursos
                                                                            .Where(x => x.IDTipoRecurso == (int)BD.Enumeracion.SBA_TipoAlarma.EnumTipoRecurso.TarjetaIndentificacion && x.Configuracion != null)
                                                                            .ToList()
                                                                            .FirstOrDefault(x => ulong.TryParse(((Dispositivo_RFID)x.LeerConfiguracion()).CodigoRFID, System.Globalization.NumberStyles.HexNumber, null, out u) && u == tag)
                                                                            ?.PAC_Persona;
                            }
                            else
                            {
                                persona = dc.PAC_Personas.FirstOrDefault(x => x.PIN == PIN.ToString("X4"));
                            }

                            if (persona != null)
                            {
                                accionPendiente.IDPersona = persona.ID;
                                accionPendiente.Fecha = DateTime.Now;

                                _NodoEsperado = nModulo;
                                _EjecucionEsperada = accionPendiente.GUID;

                                _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, accionPendiente);

                                XmlDocument respuestaOk = CrearMensaje("RESPUESTAPENDIENTES");
                                SetParamInt(respuestaOk, "Modulo", nModulo);
                                SetParamInt(respuestaOk, "Resultado", 0);
                                EnviarMensaje(respuestaOk);
                            }
                            else
                            {
                                XmlDocument respuesta = CrearMensaje("RESPUESTAPENDIENTES");
                                SetParamInt(respuesta, "Modulo", nModulo);
                                SetParamInt(respuesta, "Resultado", 1); //No trabajador
                                EnviarMensaje(respuesta);
                            }
                        }
                    }
                }
                else if (IDMensaje == "RESPUESTA_GETPARAMSCORE")
                {
                    using (BDDataContext dc = new BDDataContext())
                    {
                        // Firmware parameter answer. The pairs Parametro_i and Valor_i, for i from
                        // 0 to Num_Params minus 1, are merged into the configuration of the line's
                        // resource. The configuration is then saved while the pending-change flag
                        // is kept.
                        REC_Recurso terminal = dc.REC_Recursos.FirstOrDefault(x => x.ID == _ID);
                        NX0015 config = terminal.LeerConfiguracion() as NX0015;

                        int NumPregunta = GetParamInt(xml, "NumPregunta") ?? 0;
                        // NumPregunta 1 marks an answer that must not overwrite. The SIP server,
                        // phone and SIP password fields are left alone, existing parameters keep
                        // their values, and only unknown parameters are added. Example: with
                        // NumPregunta 1, a stored parameter 40 with value A stays A when reported
                        // as B, while an unknown parameter 41 is added. Any other NumPregunta
                        // overwrites all of them.
                        bool bSoloRP = (NumPregunta == 1);

                        int nParams = GetParamInt(xml, "Num_Params") ?? 0;
                        for (int i = 0; i < nParams; i++)
                        {
                            int? param = GetParamInt(xml, "Parametro_" + i);
                            string valor = GetParamStr(xml, "Valor_" + i);

                            switch (param)
                            {
                                // 8101, 8102, 8103 son los comandos propietarios de la orden GetFirmwareParams
                                case 8101:
                                    {
                                        if (!bSoloRP)
                                            config.ServidorSIP = valor;
                                    }
                                    break;
                                case 8102:
                                    {
                                        if (!bSoloRP)
                                            config.Telefono = valor;
                                    }
                                    break;
                                case 8103:
                                    {
                                        if (!bSoloRP)
                                            config.PasswordSIP = valor;
                                    }
                                    break;
                                default:
                                    ParConfig p = config.Params.FirstOrDefault(x => x.IDParametro == param);
                                    if (p != null)
                                    {
                                        if (!bSoloRP)
                                        {
                                            p.Valor = valor;
                                        }
                                    }
                                    else
                                    {
                                        ParConfig nParConfig = new ParConfig((int)param, valor);
                                        config.Params.Add(nParConfig);
                                    }
                                    break;
                            }
                        }
                        // The configuration is written through a second context. The flag is then
                        // restored through a third, fresh context, which loads the row as the save
                        // left it. This gives the same result as the Refresh used after a firmware
                        // change. The first context only reads.
                        using (BDDataContext dc2 = new BDDataContext())
                        {
                            REC_Recurso terminal2 = dc2.REC_Recursos.FirstOrDefault(x => x.ID == _ID);
                            REC_EstadoConfiguracionRecurso estado = dc2.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal2.ID);
                            bool flagCambioConfiguracion = false;
                            if (estado != null)
                            {
                                // Obtenemos la propiedad CambioConfiguracion antes de escribir la configuración
                                flagCambioConfiguracion = estado.CambioConfiguracion;
                            }
                            terminal2.EscribirConfiguracion(config);
                            // Guardamos los datos de la configuración
                            dc2.SubmitChanges();
                            if (estado != null)
                            {
                                using (BDDataContext dc3 = new BDDataContext())
                                {
                                    // Forzamos que se recargue el estado
                                    estado = dc3.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal2.ID);
                                    // Volvemos a asignarle el CambioConfiguracion con su valor
                                    estado.CambioConfiguracion = flagCambioConfiguracion;
                                    dc3.SubmitChanges();
                                }
                            }
                        }
                    }
                }
                else if (IDMensaje == "CODIFICARONLINE")
                {
                    // Esto es para que si se puede ejecutar una codificación directa, lo haga

                    int? IDAviso = GetParamInt(xml, "IDAviso");
                    int nIDPersona = GetParamInt(xml, "IDPersona") ?? 0;
                    int nIDZona = GetParamInt(xml, "IDZona") ?? 0;

                    // Buscamos una línea que esté libre para ejecutar la codificación
                    ATLinea linea = _ControlLineas.Lineas.FirstOrDefault(x => x.Estado == 0 && x is ICodificacionDirecta);

                    // Missing person or zone default to 0, and the alarm ID may stay null. The
                    // first line in Estado 0 that supports direct coding receives the data and is
                    // told to call this terminal at sip:extension@IP. When no such line exists,
                    // the request is dropped.
                    if (linea != null)
                    {
                        (linea as ICodificacionDirecta).SetDatos(nIDPersona, nIDZona, IDAviso);
                        (linea as ICodificacionDirecta).LlamarCodificar("sip:" + _ExtensionSIP + "@" + _IP);
                    }
                }
                else if (IDMensaje == "FIN_PRESENCIA")
                {
                    // Ends presence for the worker who owns the card code, sent as an absence
                    // notice from the parent terminal with this line's SIP address. Unlike the
                    // card-read branch, there is no green-button case here.
                    BDDataContext dc = new BDDataContext();
                    int nTipoCodigo = GetParamInt(xml, "TipoCodigo") ?? 0;
                    string sCodigo = GetParamStr(xml, "Codigo");

                    PAComun.ServicioAlarmas.NotificarPresencia notificarPresencia = new PAComun.ServicioAlarmas.NotificarPresencia();
                    notificarPresencia.IDTrabajador = LineaFenbenia.DarPersonaPorCodigoRFID(dc, nTipoCodigo, sCodigo, true).ID;
                    notificarPresencia.IDTerminal = _IDTerminalPadre;
                    notificarPresencia.IDTipoTerminal = _TipoRecurso;
                    notificarPresencia.Extension = "sip:" + _ExtensionSIP + "@" + _IP;
                    notificarPresencia.Presencia = false;
                    notificarPresencia.Tarjeta = sCodigo;
                    _ControlLineas.Servicio.Servidor.EnviarEvento(_ControlLineas.Servicio, notificarPresencia);
                }
                else if (IDMensaje == "REDISPARAR_ALARMA")
                {
                    // Only a message with an IDAviso re-raises the alarm. The alarm is passed as
                    // live, with sound and an empty short text.
                    int? IDAviso = GetParamInt(xml, "IDAviso");
                    if (IDAviso != null)
                    {
                        SAAviso aviso = new SAAviso();
                        aviso.IDAviso = IDAviso;

                        _ControlLineas.Servicio.CrearAlarmaGuid(GUID, aviso, true, true, true, "");
                    }
                    // Al ser un ID de aviso el que llega, es como ir por libre, no llega el texto del aviso ni nada,
                    // se pregunta a la BD para enviárselo por web y que lo pinte
                }
                else if (IDMensaje == "INFO_INALAMBRICO")
                {
                    // Estos estados "extraños" de los dispositivos le llegan al controlador de zona(que en realidad es el módulo inalámbrico), pero hay que ubicarlos
                    // en la zona donde están puestos, por lo que tenemos que buscar el parámetro correspondiente de cada uno
                    BDDataContext dc = new BDDataContext();
                    // Only the BateriaBaja flag is acted on. The incident is saved through a
                    // separate context and dated with fecha. It carries the device ID when the
                    // radio code is paired, else null. Its text is the controller name, the
                    // radio-event label and the code.
                    REC_Recurso recurso = dc.REC_Recursos.FirstOrDefault(x => x.ID == ID);
                    int nModulo = GetParamInt(xml, "Modulo") ?? 0;
                    uint nCodigoInalambrico = GetParamUInt(xml, "CodigoInalambrico") ?? 0;

                    // Batería baja
                    if ((GetParamInt(xml, "BateriaBaja") ?? 0) != 0)
                    {
                        string sTexto = "";
                        REC_Recurso dispositivo = DarDispositivoInalambrico(recurso, nCodigoInalambrico, out sTexto, dc);
                        if (dispositivo != null)
                        {
                            using (BDDataContext dc2 = new BDDataContext())
                            {
                                dc2.REC_CrearNuevaIncidencia(fecha, dispositivo.ID, (int)Incidencia.BateriaBajaUCR, recurso.Nombre + " " + Resources.LineaFenbenia_PruebaEventoUCR + " " + nCodigoInalambrico);
                                dc2.SubmitChanges();
                            }
                        }
                        else
                        {
                            using (BDDataContext dc2 = new BDDataContext())
                            {
                                dc2.REC_CrearNuevaIncidencia(fecha, null, (int)Incidencia.BateriaBajaUCR, recurso.Nombre + " " + Resources.LineaFenbenia_PruebaEventoUCR + " " + nCodigoInalambrico);
                                dc2.SubmitChanges();
                            }
                        }
                    }
                }
                else if (IDMensaje == "FALLO_INALAMBRICO")
                {
                    using (BDDataContext dc = new BDDataContext())
                    {
                        // Same steps as the battery case, but the incident is always a supervision
                        // failure. The two inner branches differ only in the resource ID they
                        // store.
                        REC_Recurso recurso = dc.REC_Recursos.FirstOrDefault(x => x.ID == ID);
                        int nModulo = GetParamInt(xml, "Modulo") ?? 0;
                        uint nCodigoInalambrico = GetParamUInt(xml, "CodigoInalambrico") ?? 0;

                        string sTexto = "";
                        REC_Recurso dispositivo = DarDispositivoInalambrico(recurso, nCodigoInalambrico, out sTexto, dc);
                        if (dispositivo != null)
                        {
                            using (BDDataContext dc2 = new BDDataContext())
                            {
                                dc2.REC_CrearNuevaIncidencia(fecha, dispositivo.ID, (int)Incidencia.FalloSupervisionUCR, recurso.Nombre + " " + Resources.LineaFenbenia_PruebaEventoUCR + " " + nCodigoInalambrico);
                                dc2.SubmitChanges();
                            }
                        }
                        else
                        {
                            using (BDDataContext dc2 = new BDDataContext())
                            {
                                dc2.REC_CrearNuevaIncidencia(fecha, null, (int)Incidencia.FalloSupervisionUCR, recurso.Nombre + " " + Resources.LineaFenbenia_PruebaEventoUCR + " " + nCodigoInalambrico);
                                dc2.SubmitChanges();
                            }
                        }
                    }
                }
                else if (IDMensaje == "CAMBIO_ENTRADA")
                {
                    // Este es para el futuro, cuando las entradas de los módulos cambien a DEA u otras casuísticas
                    return;
                }
            }
            // Every branch ends here except the early returns in FIN_ALARMA and CAMBIO_ENTRADA.
            // Nothing is returned, so the caller gets no sign of which branch ran or whether it
            // acted.
            return;
        }
    }
}
