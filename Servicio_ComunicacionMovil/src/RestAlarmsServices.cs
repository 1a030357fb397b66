/*
 * Serves the mobile devices' REST calls on top of the static Servicio_ComunicacionMovil instance,
 * which holds the device list and does the alarm, task, history and patient work. A device is
 * identified either by the identifier it sends (Auth, GetItemsHistory) or by the IP address of the
 * incoming request. The IP is matched against the TCP connection that Auth registered, so Auth has
 * to succeed before the IP-based calls find the device. Most operations catch every exception, set
 * the HTTP status of the outgoing response, and return an empty string or nothing.
 */
using Newtonsoft.Json;
using PAComun;
using System;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Net.Sockets;
using System.ServiceModel.Channels;
using BD;
using Servicio_ComunicacionMovil.Models;
using static System.Collections.Specialized.BitVector32;
using static Servicio_ComunicacionMovil.Properties.Resources;
using static Servicio_ComunicacionMovil.FServicio_ComunicacionMovil;
using PAComun.SistemaAvisos;
using PGNucleo;
using Servicio_AlarmasResidenciales;

namespace Servicio_ComunicacionMovil
{
    /// <summary>
    /// One instance serves every request, and WCF lets only one call run in it at a time, so calls
    /// through this class never run at the same time. Exception details are included in the faults
    /// sent back.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single, IncludeExceptionDetailInFaults = true)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class RestAlarmsServices : IRestAlarmsServices
    {
        public PGServicio Servicio;
        /// <summary>
        /// Must be assigned before the first request, because every operation dereferences it
        /// without a null check.
        /// </summary>
        public static Servicio_ComunicacionMovil servicio;

        private void SetHttpExceptionError(HttpStatusCode code)
        {
            WebOperationContext.Current.OutgoingResponse.StatusCode = code;
        }

        private RemoteEndpointMessageProperty getRequestEndpoint()
        {
            return OperationContext.Current.IncomingMessageProperties[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;
        }

        private string getHeader(string headerName)
        {
            try
            {
                return WebOperationContext.Current.IncomingRequest.Headers[headerName];
            }
            catch (Exception)
            {
                return "";
            }
        }

        private string getRequestIP()
        {
            // Returns the caller's address as the transport saw it; GetDispositivo compares this
            // against each device's registered connection.
            return getRequestEndpoint().Address;
        }


        #region Internal methods


        private Dispositivo GetDispositivo()
        {
            // Devices without a registered connection compare as an empty string, so they never
            // match a request. When no device matches, the response is marked 403 and null is
            // returned for the caller to handle.
            Dispositivo disp = servicio.GetDispositivo(d => (d.DireccionTCP?.IP ?? "") == getRequestIP());

            if (disp == null)
            {
                SetHttpExceptionError(HttpStatusCode.Forbidden);
            }

            return disp;
        }

        private bool isUserAllowedToConnect()
        {
            // Counts every device that currently has a connection, including the one Auth has just
            // registered, so up to MAX_CONEXIONES_LICENCIA devices pass. With a limit of 5, the
            // fifth connected device gives 5 <= 5 and passes; a sixth gives 6 > 5 and is refused
            // with 401.
            bool res = Servicio_ComunicacionMovil.ListaDispositivos.Where(x => x.DireccionTCP != null).Count() <= Servicio_ComunicacionMovil.MAX_CONEXIONES_LICENCIA;

            if (!res)
            {
                SetHttpExceptionError(HttpStatusCode.Unauthorized);
            }

            return res;
        }

        private bool isUserConnected()
        {
            Dispositivo disp = GetDispositivo();

            return disp != null;
        }


        #endregion


        #region IRestAlarmsServices methods

        public string Login(string strCredentials)
        {
            return "";
        }

        public string Logout(string deviceID)
        {
            try
            {
                // The device is found by the request's IP, not by deviceID. An unknown IP keeps
                // the 403 set by GetDispositivo and returns an empty string.
                Dispositivo disp = GetDispositivo();

                if (disp == null)
                {
                    return "";
                }

                servicio.Logout(disp);
            }
            catch (Exception)
            {

            }

            return "";
        }

        public class CustomException : Exception
        {
            public CustomException(string s)
                : base(s)
            {
            }
        }

        public string Auth(string deviceID, int sipPort)
        {
            Envelope env = new Envelope("id-response");
            // Result starts as "success"; only the unknown-device path and the general-failure
            // path below change it.
            IDResponse data = new IDResponse("success");

            try
            {
                servicio.InterfazMensajeTexto(TipoEntradaLog.ATENCION, "", deviceID, "", "", "LOG: Recibida petición de autentificación");

                Dispositivo disp = servicio.GetDispositivo(d => d.Identificador == deviceID);

                if (disp == null)
                {
                    servicio.InterfazMensajeTexto(TipoEntradaLog.ERROR, "", deviceID, "", "", "LOG: No hay ningún dispositivo con ese identificador");
                    data.Result = "Forbidden";
                    // CustomException is caught without action below, so this path returns an
                    // envelope whose Result is Forbidden, with no HTTP status set.
                    throw new CustomException("device not found");
                }

                // Opens a TCP connection back to the requesting IP on the configured device port.
                // If that connection fails, the general catch answers InternalServerError before
                // any device field has changed.
                Conexion conexion = new Conexion(new TcpClient(
                    getRequestIP(), servicio.MiConfiguracion.Puerto_Comm_Dispositivos
                ), null);

                // Registering the connection is what lets the IP-based calls find this device and
                // what makes it count against the licence limit checked below.
                disp.DireccionTCP = conexion;

                servicio.InterfazDispositivoConectado(disp.IDRecurso.ToString(), disp.DireccionTCP.IP);

                disp.PuertoP2P = sipPort;

                PGLog.LogInfo("El sipPort es " + sipPort);



                servicio.InterfazMensajeTexto(TipoEntradaLog.DEBUG, disp.IDRecurso.ToString(), disp.Identificador, disp.Nombre, disp.DireccionTCP.IP, "Se ha recibido el puerto SIP " + sipPort);

                // The check runs after the device has been registered, so the count includes this
                // device. On refusal, the connection is closed through DesconectarCliente and the
                // response carries 401.
                if (!isUserAllowedToConnect())
                {
                    Servicio_ComunicacionMovil.EscribirLog(disp.DireccionTCP.IP + " - API Auth (comprobando isUserAllowedToConnect)");
                    Servicio_ComunicacionMovil.DesconectarCliente(disp.DireccionTCP);
                    throw new CustomException("not isUserAllowedToConnect()");
                }

            }
            catch (CustomException)
            {
                //Que no sea visible!
            }
            catch (Exception)
            {
                data.Result = "InternalServerError";
            }
            finally
            {
                //Información del usuario (en caso de que se deban devolver datos, se haría aquí)
                env.Content = data.ToJson();
            }

            return env.ToJson() + ServidorTCP.MessageDelimiter;
        }




        /// <summary>
        /// Obtiene el histórico de alarmas de un usuario
        /// </summary>
        public string GetItemsHistory(string deviceId, string startDate, string endDate, int itemType, String roomID, String lang, String type, String medicalStaffID, String patientID, String page, String pageSize)
        {
            try
            {
                //Predeterminadas
                int roomIDCast = 0,
                    typeCast = 0,
                    pageCast = 0,
                    pageSizeCast = 10;

                DateTime? startDateCast = null, endDateCast = null;

                //DateTimes
                startDateCast = Parser.serverStringtoDate(startDate);
                endDateCast = Parser.serverStringtoDate(endDate);

                // Both dates are required; if either does not parse, the response is 412 and the
                // body is empty.
                if (startDateCast == null || endDateCast == null)
                {
                    SetHttpExceptionError(HttpStatusCode.PreconditionFailed);
                    return "";
                }

                // Makes the end date inclusive: midnight of a day becomes 23:59:59 of that same
                // day, so records from the whole last day are returned.
                endDateCast = endDateCast.Value.AddDays(1).AddSeconds(-1);

                //Int
                if (!string.IsNullOrEmpty(roomID)) roomIDCast = int.Parse(roomID);
                if (!string.IsNullOrEmpty(type)) typeCast = int.Parse(type);
                if (!string.IsNullOrEmpty(medicalStaffID)) int.Parse(medicalStaffID);
                if (!string.IsNullOrEmpty(patientID)) int.Parse(patientID);
                if (!string.IsNullOrEmpty(page)) pageCast = int.Parse(page);
                if (!string.IsNullOrEmpty(pageSize)) pageSizeCast = int.Parse(pageSize);

                // Unlike Auth, the identifier is matched ignoring case and surrounding spaces. A
                // null deviceId throws here, and the call returns an empty string.
                Dispositivo disp = servicio.GetDispositivo(d => d.Identificador.ToLower().Trim() == deviceId.ToLower().Trim());

                return JsonConvert.SerializeObject(servicio.GetHistorico(disp, itemType, roomIDCast, typeCast, startDateCast.Value, endDateCast.Value, pageCast, pageSizeCast));
            }
            catch (Exception)
            {
                return "";
            }
        }


        /// <summary>
        /// The id in the path must be a number, and the body must deserialize into an ActionAlert
        /// with a Reason. Any failure, including one raised by CodificarAlarma, sets 500.
        /// </summary>
        public void UpdateAlertAction(Dispositivo disp, string id, string strActionAlert)
        {
            try
            {
                ActionAlert act = JsonConvert.DeserializeObject<ActionAlert>(strActionAlert);
                servicio.CodificarAlarma(disp, int.Parse(id), act.PendingActionID, act.PatientID, act.Reason.ID, act.Reason.ListaParametros, act.Desc);
            }
            catch (Exception)
            {
                SetHttpExceptionError(HttpStatusCode.InternalServerError);
            }
        }

        public void UpdateAlertStatus(Dispositivo disp, string id, string strStatusEvent)
        {
            try
            {
                StatusEvent act = JsonConvert.DeserializeObject<StatusEvent>(strStatusEvent);
                // Status changes of alerts, and of tasks in UpdateTaskStatus, both go through
                // SiguienteEstadoAlarma with the path id and the pending-action ID.
                servicio.SiguienteEstadoAlarma(disp, int.Parse(id), act.PendingActionID);
            }
            catch (Exception)
            {
                SetHttpExceptionError(HttpStatusCode.InternalServerError);
            }
        }

        public void UpdateTaskAction(Dispositivo disp, string id, string strActionTask)
        {
            try
            {
                ActionTask act = JsonConvert.DeserializeObject<ActionTask>(strActionTask);


                // An empty id means a task outside the schedule, identified by patient and room.
                // Otherwise, the id and PendingActionID select the scheduled task.
                if (string.IsNullOrEmpty(id))
                {
                    servicio.CodificarTareaNoProgramada(disp, act.PatientID, act.RoomID, act.Reason.ID, act.Reason.ListaParametros, act.Desc);
                }
                else
                {
                    servicio.CodificarTareaProgramada(disp, int.Parse(id), act.PendingActionID, act.PatientID, act.Reason.ID, act.Reason.ListaParametros, act.Desc);
                }
            }
            catch (Exception)
            {
                SetHttpExceptionError(HttpStatusCode.InternalServerError);
            }
        }

        public void UpdateTaskStatus(Dispositivo disp, string id, string strStatusEvent)
        {
            try
            {
                StatusEvent act = JsonConvert.DeserializeObject<StatusEvent>(strStatusEvent);
                servicio.SiguienteEstadoAlarma(disp, int.Parse(id), act.PendingActionID);
            }
            catch (Exception)
            {
                SetHttpExceptionError(HttpStatusCode.InternalServerError);
            }
        }

        public string GetPatientInfo(int patient_id)
        {
            // Zero and negative IDs are rejected with 400 before servicio is called.
            if (patient_id <= 0)
            {
                SetHttpExceptionError(HttpStatusCode.BadRequest);

                return string.Empty;
            }

            return servicio.ObtenerInformacionPaciente(null, patient_id).ToJson();
        }

        public string GetPatients()
        {
            return servicio.ObtenerPacientes(null).ToJson();
        }

        #endregion IRestAlarmsServices methods
    }
}
