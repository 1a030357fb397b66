/*
 * Drives a networked terminal from the telephony service. It turns alarm actions into XML control
 * messages sent with EnviarMensaje, and it hands alarm calls to an idle SIP voice line.
 * Teleprogramar runs remote-programming jobs: it opens a MySQL connection to the terminal's own
 * database through ConexionMysql, reads or writes TER_Configuracion rows, sends SETPARAMCORE
 * messages, mirrors parameters into the central BD.BDDataContext, and uploads firmware or sound
 * files over HTTP with SubirMultipart. ComprobarDescargaLog pulls queued events and factory test
 * rows out of the same terminal database, processes or stores them centrally, and deletes them
 * from the terminal. Every message is a flat XML document, built and read by the helpers at the
 * end, with one child element per parameter under a Mensaje root.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using System.Net.Sockets;
using System.Xml;
using Servicio_Telefonia.Drivers_Lineas;
using System.IO;
using BD;
using System.Net;
using VoIP;
using PAComun;
using PAComun.ServicioTelefonia;
using static VoIP.MessageSIP;
using PAComun.ConfiguracionRecursosXML;

namespace Servicio_Telefonia.IP
{
    partial class LineaFenbeniaIP_NX0015 : LineaFenbeniaIP, IProgramacion
    {
        #region Alarmas
        /// <summary>
        /// Turns an alarm action into a control message named after the action. ACEPTAR and
        /// FIN_ALARMA carry param as IDAlarma, FIN_PRESENCIA carries it as Codigo, and the two
        /// task-light actions send no parameter. The terminal and encolar arguments are not read
        /// here.
        /// </summary>
        public override void EjecutarAccionAlarma(REC_Recurso terminal, NotificarAccionAlarmaTerminal.TipoAccion accion, bool encolar, string param)
        {
            switch (accion)
            {
                case NotificarAccionAlarmaTerminal.TipoAccion.ACEPTAR:
                    XmlDocument msg = CrearMensaje("ACEPTAR_ALARMA");
                    SetParamStr(msg, "IDAlarma", param);
                    EnviarMensaje(msg);
                    break;

                case NotificarAccionAlarmaTerminal.TipoAccion.FIN_ALARMA:
                    XmlDocument msg2 = CrearMensaje("FIN_ALARMA");
                    SetParamStr(msg2, "IDAlarma", param);
                    EnviarMensaje(msg2);
                    break;

                case NotificarAccionAlarmaTerminal.TipoAccion.INICIO_PRESENCIA:
                    // INICIO_PRESENCIA sends nothing, and an action without a case is ignored
                    // without error.
                    break;

                case NotificarAccionAlarmaTerminal.TipoAccion.FIN_PRESENCIA:
                    XmlDocument msg4 = CrearMensaje("FIN_PRESENCIA");
                    SetParamStr(msg4, "Codigo", param);
                    EnviarMensaje(msg4);
                    break;
                case NotificarAccionAlarmaTerminal.TipoAccion.ENCENDER_LUZ_TAREAS:
                    XmlDocument msg5 = CrearMensaje("ENCENDER_LUZ_TAREAS");
                    EnviarMensaje(msg5);
                    break;

                case NotificarAccionAlarmaTerminal.TipoAccion.APAGAR_LUZ_TAREAS:
                    XmlDocument msg6 = CrearMensaje("APAGAR_LUZ_TAREAS");
                    EnviarMensaje(msg6);
                    break;
            }
        }

        /// <summary>
        /// Starts the alarm call on the first line in SIP_REPOSO that is both an IAlarmaOnline and
        /// a LineaVozNX0015. It passes this terminal's SIP URI, built as "sip:" + extension + "@" +
        /// IP. When no such line is idle, or IDLlamadaAlarma is null, nothing is sent and the
        /// caller gets no signal.
        /// </summary>
        public override void LlamarAlarma(int? idaviso, string guidAlarma = null)
        {
            ATLinea linea_libre = _ControlLineas.Lineas.FirstOrDefault(x => x.Estado == VoIP.LineaVoIP.EstadoLinea.SIP_REPOSO && x is IAlarmaOnline && x is LineaVozNX0015);
            if (linea_libre != null && IDLlamadaAlarma!=null)
            {
                // The call ID is stored on the line before the call starts and is set again
                // through the LineaVozNX0015 type afterwards, so the line already holds it while
                // LlamarAlarma runs.
                linea_libre.IDLlamadaAlarma = (Guid)IDLlamadaAlarma;
                ((IAlarmaOnline)linea_libre).LlamarAlarma("sip:" + this._ExtensionSIP + "@" + this._IP, idaviso, guidAlarma);
                ((LineaVozNX0015)linea_libre).IDLlamadaAlarma = (Guid)IDLlamadaAlarma;
            }
        }

        /// <summary>
        /// Uses the same line selection and call-ID handling as LlamarAlarma, but starts the call
        /// through LlamarAlarmaDirecta, which takes no alarm GUID.
        /// </summary>
        public override void LlamarAlarmaDirecta(int? idaviso)
        {
            ATLinea linea_libre = _ControlLineas.Lineas.FirstOrDefault(x => x.Estado == VoIP.LineaVoIP.EstadoLinea.SIP_REPOSO && x is IAlarmaOnline && x is LineaVozNX0015);
            if (linea_libre != null && IDLlamadaAlarma != null)
            {
                linea_libre.IDLlamadaAlarma = (Guid)IDLlamadaAlarma;
                ((IAlarmaOnline)linea_libre).LlamarAlarmaDirecta("sip:" + this._ExtensionSIP + "@" + this._IP, idaviso);
                ((LineaVozNX0015)linea_libre).IDLlamadaAlarma = (Guid)IDLlamadaAlarma;

            }
        }
        #endregion

        /// <summary>
        /// Both overrides are empty, so these line events cause no action for this terminal type.
        /// </summary>
        public override void OnLineaMasterColgada(ATLinea lineaMaster)
        {
        }

        public override void LlamadaEsperadaRecibida(ATLinea linea)
        {
        }


        #region IProgramacion implementation
        /// <summary>
        /// Uploads one file as multipart/form-data in a single POST: optional text fields from nvc
        /// come first, then one part named "file" whose filename is nombre, then a closing
        /// boundary. The body is assembled in a MemoryStream so that ContentLength is known before
        /// the request stream opens. The method throws on network errors and, as HttpWebRequest
        /// does, on 4xx and 5xx statuses; the response body is never read.
        /// </summary>
        static public void SubirMultipart(string url, string nombre, byte[] datos, System.Collections.Specialized.NameValueCollection nvc)
        {
            // The boundary is a fixed run of dashes plus the current tick count in hex, so it
            // changes from call to call. It must not occur inside datos, or the server would split
            // the file at that point.
            string boundary = "----------------------------" +  DateTime.Now.Ticks.ToString("x");
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            httpWebRequest.ContentType = "multipart/form-data; boundary=" + boundary;
            httpWebRequest.Method = "POST";
            httpWebRequest.KeepAlive = true;
            // PreAuthenticate is set and redirects are not followed, so a 3xx answer is handed
            // back by GetResponse rather than being followed.
            NetworkCredential my_Credential = new NetworkCredential("update", "<password>");
            httpWebRequest.Credentials = my_Credential;
            httpWebRequest.PreAuthenticate = true;
            httpWebRequest.AllowAutoRedirect = false;

            using (Stream memStream = new System.IO.MemoryStream())
            {
                byte[] boundarybytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");


                // Each form field starts with CRLF, the boundary and CRLF. With nvc holding key
                // "a" and value "1", the bytes written are "\r\n--B\r\nContent-Disposition:
                // form-data; name=\"a\";\r\n\r\n1".
                string formdataTemplate = "\r\n--" + boundary + "\r\nContent-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}";
                if (nvc != null)
                {
                    foreach (string key in nvc.Keys)
                    {
                        string formitem = string.Format(formdataTemplate,  key, nvc[key]);
                        byte[] formitembytes = System.Text.Encoding.UTF8.GetBytes(formitem);
                        memStream.Write(formitembytes, 0, formitembytes.Length);
                    }
                }
                // This boundary opens the file part. It follows either the last form field or,
                // when nvc is null, the very start of the body.
                memStream.Write(boundarybytes, 0, boundarybytes.Length);

                string headerTemplate="Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\n Content-Type: application/octet-stream\r\n\r\n";
                string header = string.Format(headerTemplate, "file",nombre);

                byte[] headerbytes = System.Text.Encoding.UTF8.GetBytes(header);
                memStream.Write(headerbytes, 0, headerbytes.Length);

                // The file bytes go in raw; the boundary again and a final CRLF then end the body.
                memStream.Write(datos, 0, datos.Length);
                memStream.Write(boundarybytes, 0, boundarybytes.Length);

                byte[] test = System.Text.Encoding.UTF8.GetBytes("\r\n");
                memStream.Write(test, 0, test.Length);

                // ContentLength must be set before GetRequestStream is called. The whole buffered
                // body is then copied out in one write.
                httpWebRequest.ContentLength = memStream.Length;
                Stream requestStream = httpWebRequest.GetRequestStream();

                memStream.Position = 0;
                byte[] tempBuffer = new byte[memStream.Length];
                memStream.Read(tempBuffer, 0, tempBuffer.Length);
                memStream.Close();
                requestStream.Write(tempBuffer, 0, tempBuffer.Length);
                requestStream.Close();

                // Only success or failure matters here, so the response is closed without being
                // read.
                WebResponse webResponse = httpWebRequest.GetResponse();
                using (StreamReader responseReader = new StreamReader(webResponse.GetResponseStream()))
                {
                    webResponse.Close();

                    httpWebRequest = null;
                    webResponse = null;
                }
            }


        }

        /// <summary>
        /// Runs every pending remote-programming job for this terminal, with the new job appended
        /// last, over a single MySQL connection to the terminal's database. Returns false, with the
        /// new job set to FALLO, when the terminal is disconnected at the start or the connection
        /// cannot be opened; otherwise true, and callers must check each job's Estado.
        /// </summary>
        public override bool Teleprogramar(ATControlLineas.Teleprogramacion teleprogramacion)
        {

            try
            {
                // A disconnected terminal fails only the new job; pending jobs are not loaded, so
                // their state is left as it was.
                if (!this.Conectada)
                {
                    teleprogramacion.Estado = EstadoTeleprogramacion.FALLO;
                    return false;
                }

                
                // This one connection serves every TER_Configuracion and TER_TarjetasAtencion
                // command in the loop, and each reader is closed before the next command runs on
                // it.
                MySql.Data.MySqlClient.MySqlConnection MySQLConn = ConexionMysql();
                MySQLConn.Open();

                // Older pending jobs for this terminal run first and the new job runs last, all in
                // one pass.
                List<ATControlLineas.Teleprogramacion> Teleprog = _ControlLineas.DarListaTeleprogsPendientes(_ID);
                Teleprog.Add(teleprogramacion);

                foreach (ATControlLineas.Teleprogramacion tp in Teleprog)
                {
                    // Each job has its own try block, so a job that throws is marked FALLO and
                    // logged while the remaining jobs still run.
                    try
                    {
                        // A job stays EN_CURSO only if none of the branches below assigns it an
                        // outcome.
                        tp.Estado = EstadoTeleprogramacion.EN_CURSO;

                        // TELELEER reads the stored value of tp.Parametro. With no row the value
                        // stays "0", and with several rows the last one read wins. The job is
                        // COMPLETADO even when nothing was found.
                        if(tp.Tipo == ATControlLineas.Teleprogramacion.TipoProgramacion.TELELEER)
                        {
                            using (MySql.Data.MySqlClient.MySqlCommand sqlloader_command = new MySql.Data.MySqlClient.MySqlCommand("SELECT Valor FROM TER_Configuracion WHERE IDParametro=@IDParametro", MySQLConn))
                            {
                                sqlloader_command.Parameters.AddWithValue("@IDParametro", tp.Parametro);
                                MySql.Data.MySqlClient.MySqlDataReader MySqlloader_reader = sqlloader_command.ExecuteReader();
                                string s = "0";
                                while (MySqlloader_reader.Read())
                                {
                                    s = MySqlloader_reader.GetString(0);
                                }
                                MySqlloader_reader.Close();
                                // Parameters 1101 to 1116 also copy the value read into the
                                // CodigoRF of the Tirador_Inalambrico resource tp.IDRecurso in the
                                // central database. An empty value, a missing resource or a
                                // missing configuration skips the copy but not the completion.
                                if (tp.Parametro > 1100 && tp.Parametro <= 1116)
                                {
                                    using (BD.BDDataContext MySQLConn2 = new BD.BDDataContext())
                                    {
                                        REC_Recurso tirador = MySQLConn2.REC_Recursos.FirstOrDefault(x => x.ID == tp.IDRecurso);
                                        if (tirador != null)
                                        {
                                            Tirador_Inalambrico tirador_conf = (Tirador_Inalambrico)tirador.LeerConfiguracion();
                                            if (tirador_conf != null)
                                            {
                                                if (!string.IsNullOrEmpty(s))
                                                {
                                                    // CambioConfiguracion is read before the
                                                    // configuration write and assigned back after it,
                                                    // with a second SubmitChanges.
                                                    REC_EstadoConfiguracionRecurso estadoconfiguracionrecurso = MySQLConn2.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == tirador.ID);
                                                    bool estadocambio = false;
                                                    if (estadoconfiguracionrecurso != null)
                                                    {
                                                        estadocambio = estadoconfiguracionrecurso.CambioConfiguracion;
                                                    }
                                                    tirador_conf.CodigoRF = s;
                                                    tirador.EscribirConfiguracion(tirador_conf);
                                                    MySQLConn2.SubmitChanges();

                                                    if (estadoconfiguracionrecurso != null)
                                                    {
                                                        estadoconfiguracionrecurso.CambioConfiguracion = estadocambio;
                                                        MySQLConn2.SubmitChanges();
                                                    }
                                                }
                                            }
                                        }
                                    }

                                }
                                tp.Estado = EstadoTeleprogramacion.COMPLETADO;
                            }
                            continue;
                        }
                        
                        // TELEPROGRAMAR is routed by parameter number: below 8000 writes
                        // TER_Configuracion on the terminal, 8000 to 8999 is sent as SETPARAMCORE,
                        // and 9006 reloads the attention cards. Any other number is skipped and
                        // the job is left EN_CURSO.
                        if(tp.Tipo == ATControlLineas.Teleprogramacion.TipoProgramacion.TELEPROGRAMAR)
                        {
                            if (tp.Parametro < 8000)
                            {
                                using (MySql.Data.MySqlClient.MySqlCommand sqlloader_command = new MySql.Data.MySqlClient.MySqlCommand("SELECT Valor FROM TER_Configuracion WHERE IDParametro=@IDParametro", MySQLConn))
                                {
                                    sqlloader_command.Parameters.AddWithValue("@IDParametro", tp.Parametro);

                                    MySql.Data.MySqlClient.MySqlDataReader MySqlloader_reader = sqlloader_command.ExecuteReader();

                                    bool Exist = false;
                                    string ValorActual = "0";
                                    string ValorAnadir = tp.Valor;
                                    // A stored value that does not parse as uint is treated as
                                    // "0", so the mask arithmetic below cannot fail on the current
                                    // value.
                                    while (MySqlloader_reader.Read())
                                    {
                                        Exist = true;
                                        ValorActual = MySqlloader_reader.GetString(0);
                                        uint val;
                                        if (!uint.TryParse(ValorActual, out val))
                                            ValorActual = "0";
                                    }
                                    MySqlloader_reader.Close();

                                    if (Exist)
                                    {
                                        {
                                            // With a non-zero mask, the new value is (current AND
                                            // mask) OR Valor, so the bits set in the mask are kept
                                            // and Valor's bits are added. For example, current 13,
                                            // mask 12 and Valor 2 give 13 & 12 = 12, then 12 | 2 =
                                            // 14, stored as "14". An empty or zero mask stores
                                            // Valor unchanged.
                                            if (!string.IsNullOrEmpty(tp.Mascara))
                                            {
                                                
                                                // A mask or Valor that is not a uint throws here,
                                                // and the per-job catch turns the job into FALLO.
                                                uint and = uint.Parse(tp.Mascara);
                                                if (and != 0)
                                                {
                                                    uint aux1 = uint.Parse(ValorActual);
                                                    uint aux2 = uint.Parse(tp.Valor);
                                                    aux1 = aux1 & and;
                                                    aux1 = aux1 | aux2;
                                                    ValorAnadir = aux1.ToString();
                                                }

                                            }
                                        }
                                        using (MySql.Data.MySqlClient.MySqlCommand commandResultDAT = new MySql.Data.MySqlClient.MySqlCommand("UPDATE TER_Configuracion SET Valor=@Valor WHERE IDParametro=@IDParametro", MySQLConn))
                                        {
                                            commandResultDAT.Parameters.AddWithValue("@Valor", ValorAnadir.ToString());
                                            commandResultDAT.Parameters.AddWithValue("@IDParametro", tp.Parametro);

                                            commandResultDAT.ExecuteNonQuery();
                                        }
                                    }
                                    else
                                    {
                                        {
                                            // A parameter without a row is inserted with Valor
                                            // directly. The mask is not applied, because there is
                                            // no current value to keep bits from.
                                            using (MySql.Data.MySqlClient.MySqlCommand commandResultDAT = new MySql.Data.MySqlClient.MySqlCommand("INSERT INTO TER_Configuracion (IDParametro ,Valor) VALUES(@IDParametro,@Valor)", MySQLConn))
                                            {
                                                commandResultDAT.Parameters.AddWithValue("@IDParametro", tp.Parametro);
                                                commandResultDAT.Parameters.AddWithValue("@Valor", tp.Valor.ToString());

                                                commandResultDAT.ExecuteNonQuery();
                                            }
                                        }
                                    }
                                    tp.Estado = EstadoTeleprogramacion.COMPLETADO;
                                    continue;
                                }

                            }
                            // Only parameters 8000 to 8999 reach this point, since every lower
                            // parameter ends its iteration with the continue inside the block
                            // above.
                            if (tp.Parametro < 9000)
                            {
                                {
                                    // The value is sent to the terminal and the job is marked
                                    // COMPLETADO before the central copy is updated. If the mirror
                                    // step then throws, the job becomes FALLO even though the
                                    // message has already gone out.
                                    XmlDocument doc = CrearMensaje("SETPARAMCORE");
                                    SetParamInt(doc, "Parametro", tp.Parametro);
                                    SetParamStr(doc, "Valor", tp.Valor);
                                    EnviarMensaje(doc);
                                    tp.Estado = EstadoTeleprogramacion.COMPLETADO;

                                    // The parameter is mirrored into the NX0015 configuration of
                                    // the parent terminal resource, updating the matching
                                    // ParConfig entry or appending a new one.
                                    using (BD.BDDataContext db = new BD.BDDataContext())
                                    {
                                        var terminal = db.REC_Recursos.FirstOrDefault(x => x.ID == this._IDTerminalPadre);
                                        var config = terminal.LeerConfiguracion() as PAComun.ConfiguracionRecursosXML.NX0015;
                                        if (config != null)
                                        {
                                            List<Protocolo.Configuracion.ParConfig> lista_param = config.Params;
                                            Protocolo.Configuracion.ParConfig param = lista_param.FirstOrDefault(x => x.IDParametro == tp.Parametro);
                                            if (param == null)
                                            {
                                                param = new Protocolo.Configuracion.ParConfig();
                                                param.IDParametro = tp.Parametro;
                                                param.Valor = tp.Valor;
                                                lista_param.Add(param);
                                            }
                                            else
                                            {
                                                param.Valor = tp.Valor;
                                            }
                                            // The configuration-changed flag is restored after the write, as
                                            // the other configuration writes do.
                                            REC_EstadoConfiguracionRecurso estado = db.REC_EstadoConfiguracionRecursos.FirstOrDefault(x => x.IDRecurso == terminal.ID);
                                            bool flagCambioConfiguracion = estado != null && estado.CambioConfiguracion;
                                            terminal.EscribirConfiguracion(config);
                                            db.SubmitChanges();
                                            if (estado != null)
                                            {
                                                // Refresh with OverwriteCurrentValues reloads the
                                                // status row after the configuration write, so the
                                                // saved flag is then written over whatever that
                                                // write left in the database.
                                                db.Refresh(System.Data.Linq.RefreshMode.OverwriteCurrentValues, estado);
                                                estado.CambioConfiguracion = flagCambioConfiguracion;
                                                db.SubmitChanges();
                                            }
                                        }                                      
                                    }

                                    continue;
                                }

                            }
                            if (tp.Parametro == 9006)
                            {
                                try
                                {
                                    // All card rows on the terminal are deleted first. If the XML
                                    // file is absent, the table stays empty and the job still
                                    // completes.
                                    using (MySql.Data.MySqlClient.MySqlCommand commandResultDAT = new MySql.Data.MySqlClient.MySqlCommand("DELETE FROM TER_TarjetasAtencion", MySQLConn))
                                    {
                                        commandResultDAT.ExecuteNonQuery();
                                    }

                                    // The file name is relative, so it resolves against the
                                    // process's current directory.
                                    if (File.Exists("SAR_TagsAtencion.xml"))
                                    {
                                        PAComun.ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.EstadoConfiguracionAccesos.TablaAcceso acceso = (PAComun.ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.EstadoConfiguracionAccesos.TablaAcceso)PGNucleo.PGObjetoSerializableXML.DeserializarFichero(typeof(PAComun.ConfiguracionRecursosXML.ConfiguracionTerminalFenbenia.EstadoConfiguracionAccesos.TablaAcceso), "SAR_TagsAtencion.xml");
                                        var list = acceso.Elementos;
                                    
                                        // The first five bytes of each entry form a ten-character
                                        // uppercase hex number, and the sixth byte is the
                                        // partition. For example, bytes 01 A2 03 04 05 07 give
                                        // "01A2030405" with partition 7. Entries that are all zero
                                        // bytes or all FF bytes are skipped, and an entry shorter
                                        // than six bytes throws, which fails the job.
                                        foreach (byte[] data in list)
                                        {
                                            string numero = "";
                                            for (int i = 0; i < 5; ++i)
                                                numero += data[i].ToString("X2");
                                            int partition = data[5];
                                            if (numero == "0000000000" || numero == "FFFFFFFFFF")
                                                continue;
                                            using (MySql.Data.MySqlClient.MySqlCommand commandResultDAT = new MySql.Data.MySqlClient.MySqlCommand("INSERT INTO TER_TarjetasAtencion VALUES(@Numero,@Particion)", MySQLConn))
                                            {
                                                commandResultDAT.Parameters.AddWithValue("@Numero", numero);
                                                commandResultDAT.Parameters.AddWithValue("@Particion", partition);

                                                commandResultDAT.ExecuteNonQuery();
                                            }
                                        }
                                    }
                                    tp.Estado = EstadoTeleprogramacion.COMPLETADO;
                                }
                                catch (Exception ex)
                                {
                                    PGNucleo.PGLog.LogError("Error cargando tarjetas de atencion", ex);
                                    tp.Estado = EstadoTeleprogramacion.FALLO;
                                }
                                continue;
                            }

                            continue;
                        }

                        // FIRMWARE and DATAFLASH both take the first SAT_Firmwares row with the
                        // same IDTipoTerminal and upload its Firmware or DataFlash blob to a
                        // different path on the terminal's HTTP server. With no row, the job is
                        // NO_EXISTE_FICHERO, and an upload error makes it FALLO.
                        if(tp.Tipo == ATControlLineas.Teleprogramacion.TipoProgramacion.FIRMWARE)
                        {
                            using (BD.BDDataContext db = new BD.BDDataContext())
                            { 
                                var firmware = db.SAT_Firmwares.FirstOrDefault(x=>x.IDTipoTerminal == -44);
                                if (firmware != null)
                                {
                                    System.Data.Linq.Binary dat = firmware.Firmware;
                                    SubirMultipart("http://" + _IP + ":89/upload_archivoUpdate", "firmware", dat.ToArray(), null);
                                    tp.Estado = EstadoTeleprogramacion.COMPLETADO;
                                }
                                else
                                {
                                    tp.Estado = EstadoTeleprogramacion.NO_EXISTE_FICHERO;
                                }
                                continue;
                            }
                        }
                        if(tp.Tipo == ATControlLineas.Teleprogramacion.TipoProgramacion.DATAFLASH)
                        {
                            using (BD.BDDataContext  db = new BD.BDDataContext())
                            { 
                                var firmware = db.SAT_Firmwares.FirstOrDefault(x => x.IDTipoTerminal == -44);
                                if (firmware != null)
                                {
                                    System.Data.Linq.Binary dat = firmware.DataFlash;
                                    SubirMultipart("http://" + _IP + ":89/upload_sonidos", "sonidos.zip", dat.ToArray(), null);
                                    tp.Estado = EstadoTeleprogramacion.COMPLETADO;
                                }
                                else
                                {
                                    tp.Estado = EstadoTeleprogramacion.NO_EXISTE_FICHERO;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        tp.Estado = EstadoTeleprogramacion.FALLO;
                        PGNucleo.PGLog.LogError("Error teleprogramando parametro " + tp.Parametro.ToString() + " Valor: " + tp.Valor.ToString(), ex);
                    }
                }

                // The connection is closed only after every job in the batch has run.
                MySQLConn.Close();

                // A single RECARGARCFG is sent after the whole batch rather than after each job,
                // and only while the terminal is still connected.
                if (this.Conectada)
                {
                    XmlDocument doc = CrearMensaje("RECARGARCFG");
                    EnviarMensaje(doc);
                }
            }
            catch (Exception ex)
            {
                // An error outside the per-job handling, such as failing to open the connection or
                // to load the pending list, marks only the new job as FALLO. Jobs already
                // processed keep the state they reached.
                teleprogramacion.Estado = EstadoTeleprogramacion.FALLO;
                PGNucleo.PGLog.LogError("Error teleprogramando", ex);
                return false;
            }

            return true;        
        }
        #endregion
        #region MYSQL
        /// <summary>
        /// Returns a new, unopened connection to the database on the terminal at _IP, so callers
        /// must open and close it themselves.
        /// </summary>
        protected MySql.Data.MySqlClient.MySqlConnection ConexionMysql()
        {
            return new MySql.Data.MySqlClient.MySqlConnection(String.Format("server={0};database={1};uid={2}; PASSWORD={3};",_IP, "nex","user","<password>"));
        }
        #endregion

        /// <summary>
        /// Comprueba si la placa tiene nuevos get.log, y si es así los descarga automáticamente y los va eliminando de la placa
        /// </summary>
        public void ComprobarDescargaLog()
        {
            if (!this.Conectada)
                return;

            try
            {
                // Two connections are needed because an open MySqlDataReader keeps its connection
                // busy; each event's DELETE has to run on the second connection while the first is
                // still reading.
                MySql.Data.MySqlClient.MySqlConnection MySQLConnRead = ConexionMysql();
                MySql.Data.MySqlClient.MySqlConnection MySQLConnWrite = ConexionMysql();

                using (BD.BDDataContext MySQLConn2 = new BD.BDDataContext())
                {

                    MySQLConnRead.Open();
                    MySQLConnWrite.Open();
                    try
                    {

                        //LOG EVENTOS
                        using (MySql.Data.MySqlClient.MySqlCommand sqlloader_command = new MySql.Data.MySqlClient.MySqlCommand("SELECT * FROM TER_Evento ORDER BY ID", MySQLConnRead))
                        {

                            MySql.Data.MySqlClient.MySqlDataReader MySqlloader_reader = sqlloader_command.ExecuteReader();

                            // Events are handled in ascending ID order. Each one goes to
                            // ProcesarMensaje with its stored date and is then deleted, even when
                            // parsing or processing failed, so a bad event is logged once and not
                            // retried.
                            while (MySqlloader_reader.Read())
                            {
                                int id = MySqlloader_reader.GetInt32(0);
                                DateTime fecha = MySqlloader_reader.GetDateTime(1);
                                string Mensaje = MySqlloader_reader.GetString(2);
                                try
                                {
                                    XmlDocument doc1 = new XmlDocument();
                                    doc1.LoadXml(Mensaje);
                                    ProcesarMensaje(doc1, false, fecha);
                                }
                                catch (Exception ex)
                                {
                                    PGNucleo.PGLog.LogError("Error procesando mensaje: " + Mensaje, ex);
                                }

                                using (MySql.Data.MySqlClient.MySqlCommand commandResultDAT = new MySql.Data.MySqlClient.MySqlCommand("DELETE FROM TER_Evento WHERE ID = @ID", MySQLConnWrite))
                                {
                                    commandResultDAT.Parameters.AddWithValue("@ID", id);

                                    commandResultDAT.ExecuteNonQuery();
                                }
                            }

                            MySqlloader_reader.Close();
                            // The write connection is closed after the event loop; the test
                            // deletion below runs on the read connection once its reader has been
                            // closed.
                            MySQLConnWrite.Close();
                        }


                        // num_pruebas counts every test row read, recognised or not, so that the
                        // table is cleared whenever anything was in it.
                        int num_pruebas = 0;
                        //PRUEBAS DE FÁBRICA
                        using (MySql.Data.MySqlClient.MySqlCommand sqlloader_command = new MySql.Data.MySqlClient.MySqlCommand("SELECT * FROM TER_Pruebas", MySQLConnRead))
                        {

                            MySql.Data.MySqlClient.MySqlDataReader MySqlloader_reader = sqlloader_command.ExecuteReader();
                            bool algunanadido = false;
                            while (MySqlloader_reader.Read())
                            {
                                num_pruebas++;
                                DateTime fecha = MySqlloader_reader.GetDateTime(1);
                                string Mensaje = MySqlloader_reader.GetString(2);
                                try
                                {
                                    XmlDocument doc1 = new XmlDocument();
                                    doc1.LoadXml(Mensaje);
                                    string idmensaje = this.GetIDMensaje(doc1);
                                    // Recognised messages become SAT_PruebaDescargada rows with a
                                    // text label: Modulo 0 means the terminal itself, and any
                                    // other value means a numbered peripheral. Entrada is shown
                                    // one-based, so Modulo 2 with Entrada 0 gives "Periférico 2:
                                    // Entrada 1". A missing or non-numeric Modulo or Entrada
                                    // counts as 0.
                                    if (idmensaje == "CAMBIO_ENTRADA")
                                    {
                                        string texto;
                                        int modulo = this.GetParamInt(doc1, "Modulo") ?? 0;
                                        int entrada = this.GetParamInt(doc1, "Entrada") ?? 0;

                                        if (modulo == 0)
                                            texto = "Terminal: ";
                                        else
                                            texto = "Periférico " + modulo.ToString() + ": ";

                                        texto = texto + "Entrada " + (entrada + 1).ToString();

                                        SAT_PruebaDescargada nueva = new SAT_PruebaDescargada();
                                        nueva.IDRecurso = this.ID;
                                        nueva.Fecha = fecha;
                                        nueva.DatosPrueba = new byte[10];
                                        nueva.TextoPrueba = texto;
                                        MySQLConn2.SAT_PruebaDescargadas.InsertOnSubmit(nueva);
                                        algunanadido = true;
                                    }

                                    if (idmensaje ==  "TARJETA")
                                    {
                                        string texto;
                                        int modulo = this.GetParamInt(doc1, "Modulo") ?? 0;
                                        string codigo = this.GetParamStr(doc1, "Codigo");

                                        if (modulo == 0)
                                            texto = "Terminal: ";
                                        else
                                            texto = "Periférico " + modulo.ToString() + ": ";

                                        // A missing Codigo leaves the label ending in "Tarjeta "
                                        // with nothing after it.
                                        texto = texto + "Tarjeta " + codigo;

                                        SAT_PruebaDescargada nueva = new SAT_PruebaDescargada();
                                        nueva.IDRecurso = this.ID;
                                        nueva.Fecha = fecha;
                                        nueva.DatosPrueba = new byte[10];
                                        nueva.TextoPrueba = texto;
                                        MySQLConn2.SAT_PruebaDescargadas.InsertOnSubmit(nueva);
                                        algunanadido = true;
                                    }

                                    if (idmensaje == "SALIDAS_MICROFONO")
                                    {
                                        string texto = "Test Salidas y Micrófono";

                                        SAT_PruebaDescargada nueva = new SAT_PruebaDescargada();
                                        nueva.IDRecurso = this.ID;
                                        nueva.Fecha = fecha;
                                        nueva.DatosPrueba = new byte[10];
                                        nueva.TextoPrueba = texto;
                                        MySQLConn2.SAT_PruebaDescargadas.InsertOnSubmit(nueva);
                                        algunanadido = true;
                                    }

                                }
                                catch (Exception ex)
                                {
                                    PGNucleo.PGLog.LogError("Error procesando mensaje: " + Mensaje, ex);
                                }
                            }

                            // All new rows are written in one SubmitChanges after the read loop,
                            // and only if at least one was added.
                            if (algunanadido)
                                MySQLConn2.SubmitChanges();
                            MySqlloader_reader.Close();
                        }

                        // Every test row is deleted at once, including rows with unknown message
                        // IDs and rows that failed to parse, since all of them were counted above.
                        if (num_pruebas > 0)
                        {
                            using (MySql.Data.MySqlClient.MySqlCommand commandResultDAT = new MySql.Data.MySqlClient.MySqlCommand("DELETE FROM TER_Pruebas", MySQLConnRead))
                            {

                                commandResultDAT.ExecuteNonQuery();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        PGNucleo.PGLog.LogError("Error comprobando descarga", ex);
                    }
                    MySQLConnRead.Close();
                }

            }
            catch (Exception ex)
            {
                // Exceptions from the body, including failures to open either connection or the
                // central context, are logged here with the terminal's IP and are not passed on to
                // the caller.
                PGNucleo.PGLog.LogError(String.Format("Error comprobando descarga con la placa {0}", _IP), ex);
            }
        }

        #region Utilidades XML
        /// <summary>
        /// Builds a document with an XML declaration and an empty Mensaje root, then stores the ID
        /// as its first child. For example, CrearMensaje("RECARGARCFG") gives
        /// &lt;Mensaje&gt;&lt;IDMensaje&gt;RECARGARCFG&lt;/IDMensaje&gt;&lt;/Mensaje&gt; after the
        /// declaration.
        /// </summary>
        protected XmlDocument CrearMensaje(string idMensaje)
        {
            XmlDocument mensaje = new XmlDocument();
            XmlDeclaration xmldecl = mensaje.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlNode Raiz = mensaje.CreateElement("Mensaje");
            // There is no root yet, so InsertBefore with a null reference node appends the
            // declaration, which then sits ahead of the root added next.
            mensaje.InsertBefore(xmldecl, mensaje.DocumentElement);
            mensaje.AppendChild(Raiz);
            this.SetParamStr(mensaje, "IDMensaje", idMensaje); 
            return mensaje;
        }

        /// <summary>
        /// Does the same lookup as GetParamStr for the IDMensaje child and returns null when the
        /// message has none.
        /// </summary>
        public string GetIDMensaje(XmlDocument mensaje)
        {
            foreach (XmlNode node in mensaje.DocumentElement.ChildNodes)
            {
                if (node.Name == "IDMensaje")
                    return node.InnerText;
            }
            return null;
        }

        /// <summary>
        /// Parameters are searched only among the root's direct children. The first child with a
        /// matching name wins, and a missing parameter gives null.
        /// </summary>
        protected string GetParamStr(XmlDocument mensaje, string param)
        {
            foreach (XmlNode node in mensaje.DocumentElement.ChildNodes)
            {
                if (node.Name == param)
                    return node.InnerText;
            }
            return null;
        }

        /// <summary>
        /// Returns null both when the parameter is missing and when its text is not an int.
        /// ComprobarDescargaLog maps either case to 0 with ??.
        /// </summary>
        protected int? GetParamInt(XmlDocument mensaje, string param)
        {
            foreach (XmlNode node in mensaje.DocumentElement.ChildNodes)
            {
                if (node.Name == param)
                {
                    int valor;
                    if (int.TryParse(node.InnerText, out valor))
                        return valor;
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Works like GetParamInt but parses uint, so negative text such as "-1" gives null.
        /// </summary>
        protected uint? GetParamUInt(XmlDocument mensaje, string param)
        {
            foreach (XmlNode node in mensaje.DocumentElement.ChildNodes)
            {
                if (node.Name == param)
                {
                    uint valor;
                    if (uint.TryParse(node.InnerText, out valor))
                        return valor;
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// float.TryParse uses the current culture, so the decimal separator in the text must match
        /// the culture the service runs under.
        /// </summary>
        protected float? GetParamFloat(XmlDocument mensaje, string param)
        {
            foreach (XmlNode node in mensaje.DocumentElement.ChildNodes)
            {
                if (node.Name == param)
                {
                    float valor;
                    if (float.TryParse(node.InnerText, out valor))
                        return valor;
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Overwrites the first child with the same name or appends a new one, so setting one
        /// parameter twice still leaves a single element.
        /// </summary>
        protected void SetParamInt(XmlDocument mensaje, string param, int val)
        {
            foreach (XmlNode node in mensaje.DocumentElement.ChildNodes)
            {
                if(node.Name == param)
                {
                    node.InnerText = val.ToString();
                    return;
                }
            }
            XmlNode newparam = mensaje.CreateElement(param);
            newparam.InnerText = val.ToString();
            mensaje.DocumentElement.AppendChild(newparam);
        }

        /// <summary>
        /// Follows the same replace-or-append rule as SetParamInt, storing the text as given.
        /// </summary>
        protected void SetParamStr(XmlDocument mensaje, string param, string val)
        {
            foreach (XmlNode node in mensaje.DocumentElement.ChildNodes)
            {
                if (node.Name == param)
                {
                    node.InnerText = val;
                    return;
                }
            }
            XmlNode newparam = mensaje.CreateElement(param);
            newparam.InnerText = val;
            mensaje.DocumentElement.AppendChild(newparam);
        }

        /// <summary>
        /// Stores val Base64-encoded under the same replace-or-append rule; for example, bytes 01
        /// 02 03 become "AQID".
        /// </summary>
        protected void SetParamStrBase64(XmlDocument mensaje, string param, byte[] val)
        {
            foreach (XmlNode node in mensaje.DocumentElement.ChildNodes)
            {
                if (node.Name == param)
                {
                    node.InnerText = Convert.ToBase64String(val);
                    return;
                }
            }
            XmlNode newparam = mensaje.CreateElement(param);
            newparam.InnerText = Convert.ToBase64String(val);
            mensaje.DocumentElement.AppendChild(newparam);
        }
        #endregion
    }
}
