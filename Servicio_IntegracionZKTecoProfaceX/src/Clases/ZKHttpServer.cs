/*
 * Answers HTTP requests from devices that identify themselves with an SN query parameter. GET and
 * POST requests with a non-empty path both go to ProcessRequest, which finds the device in the
 * service's DeviceList, marks it connected and records the time, then dispatches on the path. For
 * /iclock/cdata it also dispatches on the table parameter, and each branch calls the matching
 * ZKDevice handler. Every branch writes its header and sets the body text, and a finally block
 * writes that text on every path. The version strings are read once in the constructor and reused
 * in each parameter block.
 */
using BD;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PGNucleo.Clases.HttpServer;
using System.Reflection;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Text;
using System.Security;

namespace Servicio_IntegracionZKTecoProfaceX.Clases
{
    public class ZKHttpServer : HttpServer
    {
        /// <summary>
        /// Shared by every request: it supplies the device list that requests are matched against
        /// and the notifier used for all logging.
        /// </summary>
        Servicio_IntegracionZKTecoProfaceX _Servicio;
        /// <summary>
        /// Protocol version sent back in PushProtVer replies and in the PushVersion line of the
        /// parameter block.
        /// </summary>
        string ServerPushVersion = "3.1.2";
        string ServerVersion = "";
        public ZKHttpServer(int port, Servicio_IntegracionZKTecoProfaceX servicio) : base(port)
        {
            _Servicio = servicio;

            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // The file version of the running assembly becomes the ServerVersion value that
            // GetServiceParameters sends to devices.
            System.Diagnostics.FileVersionInfo fi = System.Diagnostics.FileVersionInfo.GetVersionInfo(assembly.Location);
            ServerVersion = fi.FileVersion;
        }
        public override void HandleGETRequest(HttpProcessor p)
        {
            // A request with no path returns without any header or body being written.
            if (string.IsNullOrEmpty(p.HttpPathInfo))
                return;
            ProcessRequest(p);
        }

        public override void HandlePOSTRequest(HttpProcessor p, StreamReader inputData)
        {
            // Same filter as GET, but the body reader is passed on so the handlers can read the
            // posted lines.
            if (string.IsNullOrEmpty(p.HttpPathInfo))
                return;
            ProcessRequest(p, inputData);

        }

        #region PRIVATE functions

        /// <summary>
        /// On a GET, inputData is null, so a branch that calls ReadLine on it throws and the catch
        /// block answers with a 404 body.
        /// </summary>
        private void ProcessRequest(HttpProcessor p, StreamReader inputData = null)
        {
            // Default body, which branches overwrite and which the finally block writes whatever
            // path is taken.
            string message = "OK";
            // Lets the catch block write a failure header only when no branch has written a header
            // yet.
            bool headersWritten = false;

            try
            {
                string deviceSN = p.GetParameter("SN");
                // The serial number is matched by exact string comparison, and the first device in
                // the list wins.
                var device = _Servicio.DeviceList.FirstOrDefault(x => x.SerialNumber == deviceSN);
                // Unknown serial numbers skip all processing and logging, but the finally block
                // still writes the default OK body.
                if (device == null)
                {
                    return;
                }
                // Any request from a known device, whatever its path, counts as contact and
                // refreshes its status and last-communication time.
                device.UpdateDeviceStatus(ZKDevice.DeviceStatus.CONNECTED);
                device.UpdateLastComm();

                _Servicio.InterfaceNotifier.MessageLog(deviceSN, p.HttpRequest, FServicio_IntegracionZKTecoProfaceX.TipoMensajeLog.DEBUG);


                // Set before the switch because every branch, including the default one, writes a
                // header before anything that can throw.
                headersWritten = true;
                switch (p.HttpPathInfo)
                {
                    #region Ping
                    case "/iclock/ping":
                        {
                            p.WriteSuccess("text/html");
                            device.ProcessPingMessage();
                            // Ping always gets a success header, and a device that is not
                            // registered gets 406 in the body instead of OK.
                            if (!device.Registered)
                                message = "406";
                                break;
                        }
                    #endregion
                    #region Registry
                    case "/iclock/registry":
                        {
                            p.WriteSuccess("text/html");
                            // When the posted registration data is accepted, the body becomes
                            // RegistryCode= followed by the device's code; otherwise it is 406.
                            if (device.ProcessRegistryMessage(inputData))
                            {
                                message = "RegistryCode=" + device.RegistryCode;
                                _Servicio.InterfaceNotifier.MessageLog(p.GetParameter("SN"), "Registrando el dispositivo", FServicio_IntegracionZKTecoProfaceX.TipoMensajeLog.ATENCION);
                            }
                            else
                            {
                                message = "406";
                                _Servicio.InterfaceNotifier.MessageLog(p.GetParameter("SN"), "Error en el registro del dispositivo", FServicio_IntegracionZKTecoProfaceX.TipoMensajeLog.ERROR);
                            }
                            break;
                        }
                    #endregion
                    #region Push
                    case "/iclock/push":
                        {
                            p.WriteSuccess("text/html");

                            _Servicio.InterfaceNotifier.MessageLog(p.GetParameter("SN"), "Sincronizando info del servidor en el dispositivo", FServicio_IntegracionZKTecoProfaceX.TipoMensajeLog.INFO);

                            // Push requests receive the full parameter block.
                            message = GetServiceParameters();
                            break;
                        }
                    #endregion
                    #region CData 
                    case "/iclock/cdata":
                        {
                            p.WriteSuccess("text/html");
                            string requestType = p.GetParameter("table");
                            // With no table parameter, the presence of an AuthType parameter
                            // selects the BGV branch, and otherwise the request is treated as a
                            // connection check.
                            if (requestType == null)
                            {
                                if (p.GetParameter("AuthType") != null)
                                    requestType = "BGV";
                                else
                                    requestType = "isConnect";
                            }
                            switch (requestType)
                            {
                                #region PushVersion
                                case "PushVersion": // version request
                                    {
                                        message = "PushProtVer=" + ServerPushVersion;
                                        break;
                                    }
                                #endregion
                                #region isConnect
                                case "isConnect": // verify connection request
                                    {
                                        _Servicio.InterfaceNotifier.MessageLog(p.GetParameter("SN"), "Verificación de la conexión con el dispositivo", FServicio_IntegracionZKTecoProfaceX.TipoMensajeLog.INFO);
                                        // A registered device gets registry=ok, its code and the
                                        // parameter block, while an unregistered one only gets the
                                        // protocol version followed by OK.
                                        if (device.Registered)
                                        {
                                            message = "registry=ok\nRegistryCode=" + device.RegistryCode + "\n";
                                            message += GetServiceParameters();
                                        }
                                        else
                                            message = "PushProtVer=" + ServerPushVersion + "\nOK";
                                        break;
                                    }
                                #endregion
                                #region rtstate
                                case "rtstate": // device state
                                    {
                                        _Servicio.InterfaceNotifier.MessageLog(p.GetParameter("SN"), "Recibiendo cambio de estado del dispositivo", FServicio_IntegracionZKTecoProfaceX.TipoMensajeLog.INFO);
                                        // Only the first posted line is passed to the device, and
                                        // any further lines are left unread.
                                        var line = inputData.ReadLine();
                                        device.ProcessGetStateMessage(line);
                                        break;
                                    }
                                #endregion
                                #region rtlog
                                case "rtlog": // event from device
                                    {
                                        _Servicio.InterfaceNotifier.MessageLog(p.GetParameter("SN"), "Recibiendo eventos del dispositivo", FServicio_IntegracionZKTecoProfaceX.TipoMensajeLog.INFO);
                                        // As with rtstate, a single line is read and handed to the
                                        // device.
                                        var line = inputData.ReadLine();
                                        device.ProcessEventMessage(line);
                                        break;
                                    }
                                #endregion
                                #region tabledata
                                case "tabledata": // tabledata
                                    {
                                        // The tablename parameter picks the kind of record, and an
                                        // unknown name leaves the body as OK.
                                        switch (p.GetParameter("tablename"))
                                        {
                                            #region User
                                            case "user":
                                                {
                                                    // int.Parse throws on a missing or non-numeric
                                                    // count, and the catch block then answers 404.
                                                    int count = int.Parse(p.GetParameter("count"));
                                                    _Servicio.InterfaceNotifier.MessageLog(p.GetParameter("SN"), string.Format("Recibiendo info de {0} usuarios registrados en el dipositivo", count), FServicio_IntegracionZKTecoProfaceX.TipoMensajeLog.DEBUG);
                                                    device.ProcessBasicInfoMessage(count, inputData);
                                                    // The reply echoes the announced count, so count=3
                                                    // gives user=3.
                                                    message = string.Format("user={0}", count);
                                                    break;
                                                }
                                            #endregion
                                            #region Extuser
                                            case "extuser":
                                                {
                                                    int count =  int.Parse(p.GetParameter("count"));
                                                    _Servicio.InterfaceNotifier.MessageLog(p.GetParameter("SN"), string.Format("Recibiendo info extendida de {0} usuarios registrados en el dipositivo", count), FServicio_IntegracionZKTecoProfaceX.TipoMensajeLog.DEBUG);
                                                    device.ProcessExtendInfoMessage(count, inputData);
                                                    // Same pattern as user, so count=2 gives extuser=2.
                                                    message = string.Format("extuser={0}", count);
                                                    break;
                                                }
                                            #endregion
                                            #region BioData
                                            case "biodata":
                                                {
                                                    int count = int.Parse(p.GetParameter("count"));
                                                    _Servicio.InterfaceNotifier.MessageLog(p.GetParameter("SN"), string.Format("Recibiendo info biométrica. {0} muestras",count), FServicio_IntegracionZKTecoProfaceX.TipoMensajeLog.DEBUG);
                                                    int number = device.ProcessBioDataMessage(count, inputData);
                                                    message = string.Format("biodata={0}", count);
                                                    break;
                                                }
                                            #endregion
                                            #region BioPhoto
                                            case "biophoto":
                                                {
                                                    int count = int.Parse(p.GetParameter("count"));
                                                    _Servicio.InterfaceNotifier.MessageLog(p.GetParameter("SN"), string.Format("Recibiendo biofotos. {0} imágenes", count), FServicio_IntegracionZKTecoProfaceX.TipoMensajeLog.DEBUG);
                                                    int number = device.ProcessBioPhotoMessage(count, inputData);
                                                    // Unlike the other tables, this reply reports the
                                                    // value returned by ProcessBioPhotoMessage, so 5
                                                    // announced with a return of 4 gives biophoto=4.
                                                    message = string.Format("biophoto={0}", number);
                                                    break;
                                                }
                                                #endregion
                                        }
                                        break;
                                    }
                                #endregion
                                #region Options
                                case "options": // options request
                                    // The device reads the posted options, and the reply is always
                                    // OK.
                                    device.ProcessOptionsMessage(inputData);
                                    message = "OK";
                                    break;
                                #endregion
                                #region BGV
                                case "BGV":
                                    string inputLine = inputData.ReadLine();
                                    if (inputLine != null && inputLine.Length > 0)
                                    {
                                        // The first posted line is split on commas into pairs
                                        // joined by equals signs, and the device serial is then
                                        // stored under the key sn.
                                        Dictionary<string, string> data = HttpProcessor.ParseStringToDictionary(inputLine, ",", "=");
                                        data["sn"] = deviceSN;
                                    }
                                    break;
                                #endregion
                                default:
                                    // Unknown table types are only written to the console, and the
                                    // body stays OK.
                                    Console.WriteLine("***************/cdata type=" + "unknown" + "  || request:" + requestType + "***************");
                                    break;
                            }
                            break;
                        }
                    #endregion
                    #region GetRequest
                    case "/iclock/getrequest":
                        {
                            p.WriteSuccess("text/html");

                            string checkResponse = device.ProcessGetRequestMessage();

                            // Non-empty text from the device replaces the OK body, while null or
                            // empty text leaves OK.
                            if (!string.IsNullOrEmpty(checkResponse))
                                message = checkResponse;
                            break;
                        }
                    #endregion
                    #region QueryData
                    case "/iclock/querydata":
                        {
                            p.WriteSuccess("text/html");
                            if (p.GetParameter("type") == "tabledata")
                            {
                                string tableName = p.GetParameter("tablename");
                                string cmdId = p.GetParameter("cmdid");
                                // A missing count defaults to 0 here, whereas the tabledata
                                // branches throw on it.
                                int count = int.Parse(p.GetParameter("count") ?? "0");

                                int number = device.ProcessQueryDataMessage(count, tableName, cmdId, inputData);
                                // The reply pairs the table name with the announced count, so
                                // tablename=user and count=2 give user=2.
                                message = string.Format("{0}={1}", tableName, count);


                            }
                            break;
                        }
                    #endregion
                    #region Devicecmd
                    case "/iclock/devicecmd":
                        {
                            p.WriteSuccess("text/html");
                            string commandId = p.GetParameter("ID");

                            // The ID parameter is passed along with the posted body, and the reply
                            // is always OK.
                            device.ProcessDeviceCMDMessage(commandId, inputData);
                            message = "OK";

                            break;
                        }
                    #endregion
                    default:
                        {
                            // Unknown paths get a failure header and 404 as the body.
                            p.WriteFailure();
                            message = "404";
                            break;
                        }
                        
                }
            }
            catch (Exception ex)
            {
                _Servicio.InterfaceNotifier.MessageLog(p.GetParameter("SN"), ex.ToString(), FServicio_IntegracionZKTecoProfaceX.TipoMensajeLog.ERROR);
                // headersWritten is false only if the failure happened before the switch, so
                // exactly one header is written.
                if (!headersWritten)
                    p.WriteFailure();
                message = "404";
            }
            finally
            {
                // Runs on every path, including the early return for unknown devices and after an
                // exception, so each request that has a path gets one body write.
                p.WriteReponse(message);
            }
        }
        /// <summary>
        /// Decodes base64 text and writes the bytes to the given path, replacing any existing file;
        /// invalid base64 throws FormatException before the file is opened.
        /// </summary>
        private void SaveBioPhoto(string datas, string name)
        {
            Byte[] bytes = Convert.FromBase64String(datas);

            using (System.IO.FileStream stream = new FileStream(name, FileMode.Create))
            {
                stream.Write(bytes, 0, bytes.Length);
                stream.Flush();
            }
        }
        /// <summary>
        /// Builds the newline-separated key=value block sent on push and on a registered connection
        /// check. Only the two version values vary, and TransTimes and TransTables hold
        /// tab-separated lists.
        /// </summary>
        private string GetServiceParameters()
        {
            StringBuilder parametros = new StringBuilder();

            parametros.Append("ServerVersion=" + ServerVersion + "\n");
            parametros.Append("ServerName=qualeto\n");
            parametros.Append("PushVersion=" + ServerPushVersion + "\n");
            parametros.Append("ErrorDelay=30\n");
            parametros.Append("RequestDelay=5\n");
            parametros.Append("TransTimes=00:30\t13:00\n");
            parametros.Append("TransInterval=1\n");
            parametros.Append("TransTables=User\tTransaction\n");

            parametros.Append("Realtime=1\n");


            return parametros.ToString();
        }

        #endregion
    }
}
