/*
 * Tracks one reader device and keeps it in step with the database. The Process* handlers consume
 * the lines the device sends. The device receives commands only when it asks for them through
 * ProcessGetRequestMessage, which drains the _MessagesToSend queue. GetPermissionsBD fills
 * _UserList, keyed by PIN, from the access and/or presence views. Every sync handler compares the
 * device's records against that list, so it must be loaded first or every device record is queued
 * for deletion. User text data flows from the database to the device, while face photos and
 * biometric templates flow from the device into the database and are pushed back only when the
 * device lacks them.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using PAComun;
using PGNucleo;
using PGNucleo.Clases.HttpServer;
using static Servicio_IntegracionZKTecoProfaceX.FServicio_IntegracionZKTecoProfaceX;

namespace Servicio_IntegracionZKTecoProfaceX.Clases
{
    /// <summary>
    /// One instance per reader. Only the message ID counter is guarded by a lock; the command queue
    /// and the user list are plain collections with no synchronization of their own.
    /// </summary>
    public class ZKDevice
    {
        #region Properties

        /// <summary>
        /// Database resource ID of the reader. It filters the access permission view (IDLector) and
        /// is written as the resource on every access and presence record and on every
        /// notification.
        /// </summary>
        public int IdQualeto { get; set; }

        public PAComun.ConfiguracionRecursosXML.LectorZKTecoProfaceX Configuracion { get; set; }
        
        /// <summary>
        /// Changed only through UpdateDeviceStatus, which decides which transitions are allowed.
        /// </summary>
        public DeviceStatus Status { get; private set; } = DeviceStatus.DISCONNECTED;

        public string SerialNumber { get; set; } = "";

        /// <summary>
        /// Set to the current time by UpdateLastComm and reset to null when the device is marked
        /// DISCONNECTED.
        /// </summary>
        public DateTime? LastComm { get => _LastComm; set => _LastComm = value; }

        public string PushVersion { get; set; }

        public string MAC { get; set; }

        public string IP { get; set; }

        public string Firmware { get; set; }

        /// <summary>
        /// Until this is true, ProcessGetRequestMessage answers "406" and no queued command reaches
        /// the device.
        /// </summary>
        public bool Registered { get; set; } = false;

        public string RegistryCode { get; set; } = "";

        public bool Updated { get; set; }

        /// <summary>
        /// Outgoing command queue. ProcessGetRequestMessage marks entries as Sent without removing
        /// them. An entry leaves the list only when ProcessQueryDataMessage or
        /// ProcessDeviceCMDMessage receives a reply carrying its ID.
        /// </summary>
        private List<ZKMessageToSend> _MessagesToSend { get; set; } = new List<ZKMessageToSend>();

        #endregion

        #region Variables

        /// <summary>
        /// Variable used for checking the sequence of messages on the device.
        /// </summary>
        private int _IDMessage = 1;

        /// <summary>
        /// Guards _IDMessage so that concurrent callers of GetMessageID never get the same ID.
        /// </summary>
        private readonly object _IDMessageLock = new object();

        private DateTime? _LastComm = null;

        /// <summary>
        /// Receives every log line and status or last-communication notification raised by this
        /// device.
        /// </summary>
        private ZKTecoNotificationInterface _NotificationInterface;

        /// <summary>
        /// Users allowed on this reader, keyed by PIN text. Built by GetPermissionsBD and used as
        /// the reference for deciding what to update, create or delete on the device.
        /// </summary>
        private Dictionary<string, ZKUser> _UserList = new Dictionary<string, ZKUser>();

        /// <summary>
        /// Copied into IDTipoIncidencia of every presence record written by
        /// SavePresenceRegisterInDB.
        /// </summary>
        private int? _IncidenceType = null;

        /// <summary>
        /// Selects which permission views are loaded and which tables events are written to. Any
        /// value other than ACCESOS or PRESENCIA does both.
        /// </summary>
        private PAComun.ConfiguracionRecursosXML.LectorZKTecoProfaceX.TipoLectorZKTeco _WorkMode = PAComun.ConfiguracionRecursosXML.LectorZKTecoProfaceX.TipoLectorZKTeco.ACCESOS;

        /// <summary>
        /// When set, presence users whose IDSede differs are skipped by LeerPermisosPresenciaBD.
        /// </summary>
        private int? _HeadQuarter = null;

        #endregion

        #region Support

        public enum DeviceStatus
        {
            DISCONNECTED,
            CONNECTED,
            REGISTERED
        }

        /// <summary>
        /// Spanish labels sent to the notification interface for each status.
        /// </summary>
        public Dictionary<DeviceStatus, string> StatusTranslation = new Dictionary<DeviceStatus, string>()
        {
            {DeviceStatus.DISCONNECTED, "Desconectado" },
            {DeviceStatus.CONNECTED, "Conectado" },
            {DeviceStatus.REGISTERED, "Registrado" }
        };

        #endregion

        #region Constructor

        /// <summary>
        /// Leaves SerialNumber empty and Status DISCONNECTED until configuration or device messages
        /// fill them.
        /// </summary>
        public ZKDevice(ZKTecoNotificationInterface notificationInterface)
        {
            _NotificationInterface = notificationInterface;
        }

        /// <summary>
        /// Builds the device from its database resource row. The configuration is applied only when
        /// LeerConfiguracion returns something, so SerialNumber can stay empty in the disconnected
        /// notification sent at the end.
        /// </summary>
        public ZKDevice(ZKTecoNotificationInterface notificationInterface, BD.REC_Recurso dev) : this(notificationInterface)
        {
            IdQualeto = dev.ID;
            // The explicit cast requires the stored configuration to be of the ZKTeco Proface X
            // reader type.
            PAComun.ConfiguracionRecursosXML.LectorZKTecoProfaceX config = (PAComun.ConfiguracionRecursosXML.LectorZKTecoProfaceX)dev.LeerConfiguracion();
            if (config != null)
            {
                UpdateConfig(config);
            }
            // MAC, IP and firmware are still unknown here, so empty strings are reported.
            notificationInterface.NotifyDeviceStatus(dev.ID, SerialNumber, "", "", "", StatusTranslation[DeviceStatus.DISCONNECTED]);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Copies serial number, work mode, incidence type and site from the configuration. It does
        /// not reload _UserList; GetPermissionsBD must run again for a new work mode or site to
        /// affect the user list.
        /// </summary>
        public void UpdateConfig(PAComun.ConfiguracionRecursosXML.LectorZKTecoProfaceX config)
        {
            SerialNumber = config.NumeroSerie;
            _WorkMode = config.TipoLector;
            _IncidenceType = config.IDTipoIncencia;
            _HeadQuarter = config.Sede;
        }

        /// <summary>
        /// Registers the device in our system and returns a registry code for it's own configuration.
        /// This is part of zkeco's newest protocol and features.
        /// </summary>
        /// <returns>True if registration was successful, false if not</returns>
        public bool RegisterDevice()
        {
            try
            {
                // A 10-character code drawn from 62 letters and digits. GetRandomString returns
                // null on failure, which makes registration fail without setting Registered.
                string code = GetRandomString(10);
                if (string.IsNullOrEmpty(code))
                    return false;
                Registered = true;
                RegistryCode = code;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Pings need no processing; the result is always success.
        /// </summary>
        public bool ProcessPingMessage()
        {
            return true;
        }

        /// <summary>
        /// Handles the device's registration message. It reads one line of comma-separated
        /// key=value options, then marks the device REGISTERED. It queues a time zone update and
        /// the four user data queries. A device already registered keeps its existing RegistryCode;
        /// otherwise a new code is generated.
        /// </summary>
        public bool ProcessRegistryMessage(StreamReader inputData)
        {
            string options = inputData.ReadLine();
            if (options != null && options.Length > 0)
            {
                Dictionary<string, string> datas = HttpProcessor.ParseStringToDictionary(options, ",", "=");
                // FirmVer and IPAddress must both be present; a missing key makes the dictionary
                // indexer throw.
                Firmware = datas["FirmVer"];
                IP = datas["IPAddress"];
            }
            UpdateDeviceStatus(DeviceStatus.REGISTERED);
            // Queued before the sync queries, so this command gets the lower message ID and is
            // sent first by ProcessGetRequestMessage.
            _MessagesToSend.Add(new ZKMessageToSend(new ZKTimeZone().UpdateMessage(GetMessageID())));
            // Replies to these queries arrive later through ProcessQueryDataMessage, which runs
            // the comparison against _UserList.
            GetUsersInfoFromDevice();
            if (Registered)
                return true;

            return RegisterDevice();
        }

        /// <summary>
        /// Reads one line of comma-separated options and refreshes the network and firmware fields.
        /// The current status is re-sent only when the line is not empty. IPAddress, MAC, FWVersion
        /// and PushVersion are all required keys.
        /// </summary>
        public void ProcessOptionsMessage(StreamReader inputData)
        {
            string options = inputData.ReadLine();
            if (options != null && options.Length > 0)
            {
                Dictionary<string, string> datas = HttpProcessor.ParseStringToDictionary(options, ",", "=");
                IP = datas["IPAddress"];
                MAC = datas["MAC"];
                Firmware = datas["FWVersion"];
                PushVersion = datas["PushVersion"];
                ShowStatusNotification(StatusTranslation[Status]);
            }

        }

        /// <summary>
        /// Processes information received from a new state message.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool ProcessGetStateMessage(string data)
        {
            // ParseDevState only writes to the console, so this method changes no device state.
            _NotificationInterface.MessageLog(SerialNumber, "Cambio de estado recibido: " + data, TipoMensajeLog.DEBUG);
            ParseDevState(data);
            return true;
        }

        /// <summary>
        /// Records one event line from the device. The event is linked to a person only if its PIN
        /// is in _UserList; otherwise UserId is -1. That value lets the access record be stored
        /// with no person and makes SavePresenceRegisterInDB skip it.
        /// </summary>
        public bool ProcessEventMessage(string data)
        {
            ZKEvent zkEvent;
            if (data != null && data.Length > 0)
                zkEvent = new ZKEvent(data);
            else
                return false;


            _NotificationInterface.MessageLog(SerialNumber, "Evento recibido: " + data, TipoMensajeLog.DEBUG);
            if (_UserList.ContainsKey(zkEvent.Pin))
                zkEvent.UserId = _UserList[zkEvent.Pin].IDPerson;
            else
                zkEvent.UserId = -1; //El usuario no se ha sincronizado todavía

            // One data context is shared by both save methods in the mixed mode, but each save
            // submits its own changes, so an access record stays saved even if the presence insert
            // then fails.
            using (BD.BDDataContext dc = new BD.BDDataContext())
            {
                // ACCESOS writes only an access record, PRESENCIA only a presence record, and any
                // other mode writes both.
                switch (_WorkMode)
                {
                    case PAComun.ConfiguracionRecursosXML.LectorZKTecoProfaceX.TipoLectorZKTeco.ACCESOS:
                    {
                        SaveAccessRegisterInDB(dc, zkEvent);
                        break;
                    }
                    case PAComun.ConfiguracionRecursosXML.LectorZKTecoProfaceX.TipoLectorZKTeco.PRESENCIA:
                    {
                        SavePresenceRegisterInDB(dc, zkEvent);
                        break;
                    }
                    default:
                    {
                        SaveAccessRegisterInDB(dc, zkEvent);
                        SavePresenceRegisterInDB(dc, zkEvent);
                        break;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Handles the device's full list of basic user records, count lines in total. Device
        /// records that match _UserList are updated where they differ, unknown PINs are queued for
        /// deletion, and every listed user the device did not report is queued for creation.
        /// Returns false if any line fails, in which case the creation pass is skipped.
        /// </summary>
        public bool ProcessQueryBasicInfoMessage(int count, StreamReader inputData)
        {
            // Flags are cleared first so that after the loop Exists is true only for users the
            // device actually reported.
            _UserList.Select(x => x.Value).ToList().ForEach(x => x.Exists = false);
            string data = "";
            try
            {
                for (int i = 0; i < count; i++)
                {
                    // A line missing before count is reached gives null, and the StartsWith call
                    // then throws, which lands in the catch below.
                    data = inputData.ReadLine();
                    // The 5-character "user " prefix is stripped so ZKBasicInfo receives only the
                    // field data.
                    if (data.StartsWith("user "))
                        data = data.Substring(5);
                    _NotificationInterface.MessageLog(SerialNumber, data, TipoMensajeLog.DEBUG);
                    ZKBasicInfo basicInfo = new ZKBasicInfo(data);
                    // CheckBasicInfo returns true only for PINs in _UserList, so an unknown PIN
                    // never sets a flag.
                    if (CheckBasicInfo(basicInfo))
                        _UserList[basicInfo.Pin].Exists = true;
                }
                // With count zero nothing is read, so every user in _UserList is queued here.
                foreach (var user in _UserList.Where(x => !x.Value.Exists))
                {
                    _NotificationInterface.MessageLog(SerialNumber, "El usuario " + user.Key + " no existe en el dispositivo --> Creando info", TipoMensajeLog.ATENCION);
                    _MessagesToSend.Add(new ZKMessageToSend(user.Value.BasicInfo.UpdateMessage(GetMessageID())));
                    // Creating the user alone is not enough: a second command with its own ID
                    // grants the time zone authorization.
                    _MessagesToSend.Add(new ZKMessageToSend(user.Value.BasicInfo.AuthorizeTimeZoneMessage(GetMessageID())));
                }
                return true;
            }
            catch (Exception ex)
            {
                _NotificationInterface.MessageLog(SerialNumber, "Error procesando información básica: " + data, TipoMensajeLog.ERROR);
                PGLog.LogError("Error procesando la información básica recibida desde el lector " + SerialNumber + ": " + data, ex);
                return false;
            }
        }
        /// <summary>
        /// Handles basic user records the device pushes on its own, count lines in total. Each
        /// record is compared or queued for deletion as in the query handler. There is no Exists
        /// pass, so users absent from the batch are not created.
        /// </summary>
        public bool ProcessBasicInfoMessage(int count, StreamReader inputData)
        {
            string data = "";
            try
            {
                for (int i = 0; i < count; i++)
                {
                    data = inputData.ReadLine();
                    if (data.StartsWith("user "))
                        data = data.Substring(5);
                    _NotificationInterface.MessageLog(SerialNumber, data, TipoMensajeLog.DEBUG);
                    ZKBasicInfo basicInfo = new ZKBasicInfo(data);
                    _NotificationInterface.MessageLog(SerialNumber, "Recibida información básica del usuario " + basicInfo.Pin, TipoMensajeLog.DEBUG);
                    CheckBasicInfo(basicInfo);
                }
                return true;
            }
            catch (Exception ex)
            {
                _NotificationInterface.MessageLog(SerialNumber, "Error procesando información básica: " + data, TipoMensajeLog.ERROR);
                PGLog.LogError("Error procesando la información básica recibida desde el lector " + SerialNumber + ": " + data, ex);
                return false;
            }
        }

        /// <summary>
        /// Same flow as ProcessQueryBasicInfoMessage for extended user records. Missing users get
        /// only an extended info update, with no time zone command.
        /// </summary>
        public bool ProcessQueryExtendInfoMessage(int count, StreamReader inputData)
        {
            // This also clears flags set by an earlier basic info pass, so each query handler
            // judges existence on its own reply alone.
            _UserList.Select(x => x.Value).ToList().ForEach(x => x.Exists = false);
            string data = "";
            try
            {
                for (int i = 0; i < count; i++)
                {
                    data = inputData.ReadLine();
                    // The 8-character "extuser " prefix is stripped before parsing.
                    if (data.StartsWith("extuser "))
                        data = data.Substring(8);
                    _NotificationInterface.MessageLog(SerialNumber, data, TipoMensajeLog.DEBUG);
                    ZKExtendedInfo extendedInfo = new ZKExtendedInfo(data);
                    if (CheckExtendedInfo(extendedInfo))
                        _UserList[extendedInfo.Pin].Exists = true;
                }
                // Users the device did not list receive their extended data from the database copy
                // held in _UserList.
                foreach (var user in _UserList.Where(x => !x.Value.Exists))
                {
                    _NotificationInterface.MessageLog(SerialNumber, "El usuario " + user.Key + " no existe en el dispositivo --> Creando info extendida", TipoMensajeLog.ATENCION);
                    _MessagesToSend.Add(new ZKMessageToSend(user.Value.ExtendedInfo.UpdateMessage(GetMessageID())));
                }
                return true;
            }
            catch (Exception ex)
            {
                _NotificationInterface.MessageLog(SerialNumber, "Error procesando información extendida: " + data, TipoMensajeLog.ERROR);
                PGLog.LogError("Error procesando la información extendida recibida desde el lector " + SerialNumber + ": " + data, ex);
                return false;
            }
        }
        /// <summary>
        /// Extended records pushed by the device are only compared or queued for deletion; absent
        /// users are not created.
        /// </summary>
        public bool ProcessExtendInfoMessage(int count, StreamReader inputData)
        {
            string data = "";
            try
            {
                for (int i = 0; i < count; i++)
                {
                    data = inputData.ReadLine();
                    if (data.StartsWith("extuser "))
                        data = data.Substring(8);
                    _NotificationInterface.MessageLog(SerialNumber, data, TipoMensajeLog.DEBUG);
                    ZKExtendedInfo extendedInfo = new ZKExtendedInfo(data);
                    _NotificationInterface.MessageLog(SerialNumber, "Recibida info extendida del usuario " + extendedInfo.Pin, TipoMensajeLog.DEBUG);
                    CheckExtendedInfo(extendedInfo);
                }
                return true;
            }
            catch (Exception ex)
            {
                _NotificationInterface.MessageLog(SerialNumber, "Error procesando información extendida: " + data, TipoMensajeLog.ERROR);
                PGLog.LogError("Error procesando la información extendida recibida desde el lector " + SerialNumber + ": " + data, ex);
                return false;
            }
        }

        /// <summary>
        /// Handles the device's reply to the photo query. With no photos on the device, every user
        /// that has a stored photo gets the face upload commands from UpdateBioFace. Otherwise each
        /// reported photo is reconciled with the database, and users with a stored photo the device
        /// lacks get a photo update. No exception is caught here.
        /// </summary>
        public int ProcessQueryBioPhotoMessage(int count, StreamReader inputData)
        {
            // A reply with zero records means the device holds no photos at all, so the database
            // copy is pushed in full.
            if (count == 0)
            {
                _NotificationInterface.MessageLog(SerialNumber, "No hay fotos biometrica en el dispositivo --> Sincronizando con HN", TipoMensajeLog.ATENCION);

                List<ZKBioPhoto> bioPhotos = _UserList.Values
                    .Select(x => x.BioPhoto)
                    .ToList();

                foreach (var bio in bioPhotos.Where(x => x != null))
                {
                    // UpdateBioFace builds the command list and takes this device so the commands
                    // can draw their IDs from GetMessageID.
                    _MessagesToSend.AddRange(_UserList[bio.Pin]?.UpdateBioFace(this));
                    _NotificationInterface.MessageLog(SerialNumber, "Enviando foto biométrica PIN=" + bio.Pin, TipoMensajeLog.DEBUG);
                }
            }
            else
            {
                //Marcar cada usuarion en la lista como que no existe, hasta que se encuentre la imágen biométrica
                _UserList.Select(x => x.Value).ToList().ForEach(x => x.Exists = false);
                // All photo rows share one context and are submitted once after the loop, so a
                // failure before the submit saves none of the batch.
                using (BD.BDDataContext dc = new BD.BDDataContext())
                {
                    for (int i = 0; i < count; i++)
                    {
                        string data = inputData.ReadLine();
                        // The 9-character "biophoto " prefix is stripped before parsing.
                        if (data.StartsWith("biophoto "))
                            data = data.Substring(9);

                        ZKBioPhoto bioPhoto = new ZKBioPhoto(data);

                        if (CheckBioPhoto(bioPhoto, dc))
                            _UserList[bioPhoto.Pin].Exists = true;
                    }
                    // CheckBioPhoto only stages inserts and deletes; they reach the database here.
                    dc.SubmitChanges();
                }
                //Se recorren los usuarios que no se encontraron en el dispositivo que tengan bio info, se manda a sincronizar
                foreach (var user in _UserList.Where(x => !x.Value.Exists))
                {
                    // Only users with a stored photo can be re-sent. Users with UseFace off were
                    // still marked Exists by CheckBioPhoto, so they are not re-sent.
                    if (user.Value.BioPhoto != null)
                    {
                        _NotificationInterface.MessageLog(SerialNumber, "Enviando foto biométrica PIN=" + user.Value.Pin, TipoMensajeLog.DEBUG);
                        _MessagesToSend.Add(new ZKMessageToSend(user.Value.BioPhoto.UpdateMessage(GetMessageID())));
                    }
                }
            }
            // The value returned is the record count the device announced, not the number of
            // changes made.
            return count;
        }
        /// <summary>
        /// Handles photos pushed by the device. Each photo is reconciled and the staged database
        /// changes are submitted together. Errors are logged and still return count, so callers
        /// cannot tell a failed batch from a successful one by the result.
        /// </summary>
        public int ProcessBioPhotoMessage(int count, StreamReader inputData)
        {
            string data = "";
            try
            {
                using (BD.BDDataContext dc = new BD.BDDataContext())
                {
                    for (int i = 0; i < count; i++)
                    {
                        data = inputData.ReadLine();
                        if (data.StartsWith("biophoto "))
                            data = data.Substring(9);

                        ZKBioPhoto bioPhoto = new ZKBioPhoto(data);
                        _NotificationInterface.MessageLog(SerialNumber, "Recibida biofoto del usuario " + bioPhoto.Pin, TipoMensajeLog.DEBUG);
                        CheckBioPhoto(bioPhoto, dc);
                    }
                    // Reached only if every line parsed and checked, so any exception discards all
                    // staged photo changes of the batch.
                    dc.SubmitChanges();
                }
                return count;
            }
            catch (Exception ex)
            {
                _NotificationInterface.MessageLog(SerialNumber, "Error procesando biofotos: " + data, TipoMensajeLog.ERROR);
                PGLog.LogError("Error procesando biofotos recibidas desde el lector " + SerialNumber + ": " + data, ex);
                return count;
            }
        }

        /// <summary>
        /// Handles the reply to the biometric template query. All lines are read first because one
        /// user can send several records of different types and indexes. Returns count when the
        /// device is empty and the number of distinct PINs otherwise. For example, five records for
        /// two users return 2.
        /// </summary>
        public int ProcessQueryBioDataMessage(int count, StreamReader inputData)
        {
            // Leer todos los registros
            List<ZKBioData> lBioInfoDevice = new List<ZKBioData>();
            for (int i = 0; i < count; i++)
            {
                string data = inputData.ReadLine();
                if (data.StartsWith("biodata "))
                    data = data.Substring(8);

                // CreateBioData picks the concrete template type from the line.
                ZKBioData register = ZKBioData.CreateBioData(data);

                _NotificationInterface.MessageLog(SerialNumber, $"Recibida info biométrica PIN={register.Pin} Tipo={register.Type}. Indice={register.Index}", TipoMensajeLog.DEBUG);
                lBioInfoDevice.Add(register);
            }

            //Si no llegó ningún registro, es porque no hay info biométrica en el dispositivo
            //Se sincronizan todos los usuarios
            if (lBioInfoDevice.Count == 0)
            {
                // With no templates on the device, every template of every user in _UserList is
                // queued, one command per record, without checking UsePalm.
                _NotificationInterface.MessageLog(SerialNumber, "No hay info biometrica en el dispositivo --> Sincronizando con HN", TipoMensajeLog.ATENCION);

                //Se obtienen todos los registros biométricos de los usuarios en Qualeto.
                List<ZKBioData> lUserBioInfo = _UserList.Values
                    .SelectMany(x => x.BioData)
                    .ToList();

                // se manda a sincronizar al dispositivo
                StringBuilder sb = new StringBuilder();
                // Each record gets its own message ID, so each one is confirmed or removed
                // separately.
                foreach (var bio in lUserBioInfo)
                {
                    ZKMessageToSend msg = new ZKMessageToSend(bio.UpdateMessage(GetMessageID()));
                    _MessagesToSend.Add(msg);
                    _NotificationInterface.MessageLog(SerialNumber, "Enviando info biométrica PIN=" + bio.Pin + " Tipo=" + bio.Type + ".", TipoMensajeLog.DEBUG);
                }
                // Here count is zero, so zero is returned.
                return count;
            }
            else
            {
                //Separamos los que pertenecen a cada usuario
                List<string> pins = lBioInfoDevice.Select(x => x.Pin).Distinct().ToList();

                //Guardamos la info biométrica para cada usuario
                using (BD.BDDataContext dc = new BD.BDDataContext())
                {
                    // Only PINs present in the reply are compared; users absent from it get
                    // nothing queued here.
                    foreach (string userID in pins)
                    {
                        List<ZKBioData> lBioUserDevice = lBioInfoDevice.Where(x => x.Pin == userID).ToList();
                        CheckBioData(lBioUserDevice, userID, dc);
                    }
                    // All users' staged template changes are written in one submit.
                    dc.SubmitChanges();
                }
                return pins.Count;
            }
        }
        /// <summary>
        /// Handles templates pushed by the device. It groups them by PIN and reconciles each group
        /// like the query handler's non-empty branch. A batch of zero records touches nothing and
        /// returns 0.
        /// </summary>
        public int ProcessBioDataMessage(int count, StreamReader inputData)
        {
            // primero leo toda la info biometrica recibida (puede tener varios tipos de dedos para el mismo usuario)
            List<ZKBioData> lBioInfoDevice = new List<ZKBioData>();
            for (int i = 0; i < count; i++)
            {
                string data = inputData.ReadLine();
                if (data.StartsWith("biodata "))
                    data = data.Substring(8);

                ZKBioData register = ZKBioData.CreateBioData(data);

                _NotificationInterface.MessageLog(SerialNumber, $"Recibida info biométrica PIN={register.Pin} Tipo={register.Type}. Indice={register.Index}", TipoMensajeLog.DEBUG);
                lBioInfoDevice.Add(register);
            }
            // Ahora separa todos los que pertenecen a cada usuario
            List<string> pins = lBioInfoDevice.Select(x => x.Pin).Distinct().ToList();

            // One context for all users, submitted once, so a failure in any user's check loses
            // the staged changes of the whole batch.
            using (BD.BDDataContext dc = new BD.BDDataContext())
            {
                // para cada usuario compara la info que recibió con la que tiene guardada
                foreach (string userID in pins)
                {
                    _NotificationInterface.MessageLog(SerialNumber, "Procesando info biometrica del usuario " + userID, TipoMensajeLog.DEBUG);
                    List<ZKBioData> lBioUserDevice = lBioInfoDevice.Where(x => x.Pin == userID).ToList();
                    CheckBioData(lBioUserDevice, userID, dc);
                }
                dc.SubmitChanges();
            }
            // The number of distinct users processed, not the number of lines read.
            return pins.Count;
        }

        /// <summary>
        /// Builds the response to the device's command poll. Every queued command not yet sent is
        /// appended with a newline and marked Sent, so a repeated poll does not resend it. Returns
        /// null when nothing is pending.
        /// </summary>
        public string ProcessGetRequestMessage()
        {
            // An unregistered device gets the status text "406" and the queue is left untouched.
            if (!Registered)
                return "406";
            //Solo se envían los mensajes que no se han enviado
            StringBuilder sb = new StringBuilder("");
            foreach (ZKMessageToSend msg in _MessagesToSend.Where(x => !x.Sent))
            {
                sb.Append(msg.Message);
                sb.Append("\n");
                // Sent entries stay in the queue so a later reply can look them up by ID; they are
                // removed only by the confirmation handlers.
                msg.Sent = true;
                _NotificationInterface.MessageLog(SerialNumber, "Enviando petición " + msg.Message, TipoMensajeLog.DEBUG);

            }
            if (string.IsNullOrEmpty(sb.ToString()))
                return null;

            return sb.ToString();
        }
        /// <summary>
        /// Dispatches a query reply by table name to the matching sync handler. Whatever the
        /// handler did, the command with ID cmdId is then removed. An unknown table reads no lines
        /// but still removes the command. If a handler throws, the removal below is not reached.
        /// </summary>
        public int ProcessQueryDataMessage(int count, string table, string cmdId, StreamReader inputData)
        {
            switch (table)
            {
                #region UpdateUserInfo
                case "user":
                    {
                        _NotificationInterface.MessageLog(SerialNumber, $"Sincronizando info básica. Hay {count} usuarios registrados", TipoMensajeLog.ATENCION);
                        ProcessQueryBasicInfoMessage(count, inputData);
                        break;
                    }
                case "extuser":
                    {
                        _NotificationInterface.MessageLog(SerialNumber, $"Sincronizando info extendida. Hay {count} usuarios registrados", TipoMensajeLog.ATENCION);
                        ProcessQueryExtendInfoMessage(count, inputData);
                        break;
                    }
                case "biodata":
                    {
                        _NotificationInterface.MessageLog(SerialNumber, $"Sincronizando info biométrica. Recibidos {count} registros", TipoMensajeLog.ATENCION);
                        ProcessQueryBioDataMessage(count, inputData);
                        break;
                    }
                case "biophoto":
                    {
                        _NotificationInterface.MessageLog(SerialNumber, $"Sincronizando imágenes biométricas. Recibidas {count} imágenes.", TipoMensajeLog.ATENCION);
                        ProcessQueryBioPhotoMessage(count, inputData);
                        break;
                    }
                    #endregion
            }
            _NotificationInterface.MessageLog(SerialNumber, "QueryData: Mensaje " + cmdId + " procesado y eliminado", TipoMensajeLog.DEBUG);
            // Matches on the "C:<id>:" prefix including the trailing colon, so confirming ID 1
            // removes "C:1:..." but not "C:12:...".
            _MessagesToSend.RemoveAll(x => x.Message.StartsWith("C:" + cmdId + ":"));
            return count;
        }

        /// <summary>
        /// Reads command results until an empty line or end of stream, one ampersand-separated
        /// key=value line per command. A negative Return is logged together with the original
        /// queued text. Every result, success or failure, removes its command, so failed commands
        /// are not retried by this code.
        /// </summary>
        public void ProcessDeviceCMDMessage(string cmdId, StreamReader inputData)
        {
            string data = inputData.ReadLine();
            while (!string.IsNullOrEmpty(data))
            {
                Dictionary<string, string> datas = HttpProcessor.ParseStringToDictionary(data, "&", "=");
                // Zero or positive means success; only values below zero are treated as an error.
                if (int.Parse(datas["Return"] ?? "0") < 0)
                {
                    _NotificationInterface.MessageLog(SerialNumber, "Error en el comando procesado: " + data, TipoMensajeLog.ERROR);
                    string failedMessage = _MessagesToSend.FirstOrDefault(x => x.Message.StartsWith("C:" + datas["ID"] + ":"))?.Message;
                    if (!string.IsNullOrEmpty(failedMessage))
                        _NotificationInterface.MessageLog(SerialNumber, failedMessage, TipoMensajeLog.ERROR);
                }
                else
                {
                    _NotificationInterface.MessageLog(SerialNumber, "Comando procesado: " + data, TipoMensajeLog.DEBUG);
                }
                _NotificationInterface.MessageLog(SerialNumber, "CMDData: Mensaje " + datas["ID"] + " procesado y eliminado", TipoMensajeLog.DEBUG);
                // Same prefix rule as in ProcessQueryDataMessage: "C:" followed by the reported ID
                // and a colon.
                _MessagesToSend.RemoveAll(x => x.Message.StartsWith("C:" + datas["ID"] + ":"));
                try
                {
                    // A read error ends the loop the same way the end of the stream does.
                    data = inputData.ReadLine();
                }
                catch { data = null; }
            }
        }

        /// <summary>
        /// Reloads _UserList from the permission views chosen by the work mode, using the caller's
        /// data context.
        /// </summary>
        public void GetPermissionsBD(BD.BDDataContext dc)
        {
            switch (_WorkMode)
            {
                case PAComun.ConfiguracionRecursosXML.LectorZKTecoProfaceX.TipoLectorZKTeco.ACCESOS:
                {
                    LeerPermisosAccesosBD(dc);
                    break;
                }
                case PAComun.ConfiguracionRecursosXML.LectorZKTecoProfaceX.TipoLectorZKTeco.PRESENCIA:
                {
                    LeerPermisosPresenciaBD(dc);
                    break;
                }
                default:
                {
                    // Access must load before presence. The access load replaces user objects and
                    // drops stale ones, which would lose any HasPresenceProfile flag set earlier.
                    LeerPermisosAccesosBD(dc);
                    LeerPermisosPresenciaBD(dc);
                    break;
                }
            }            
        }

        /// <summary>
        /// Queues the four sync queries: basic, extended, palm templates and photos. Each gets the
        /// next message ID, so they are sent in this order on the next poll. Their replies are
        /// handled through ProcessQueryDataMessage.
        /// </summary>
        public void GetUsersInfoFromDevice()
        {
            _NotificationInterface.MessageLog(SerialNumber, "Solicitando información del dispositivo para sincronizar", TipoMensajeLog.INFO);
            ZKBasicInfo basic = new ZKBasicInfo();
            ZKExtendedInfo extended = new ZKExtendedInfo();
            ZKBioDataFace bioFace = new ZKBioDataFace();
            ZKBioDataPalm bioPalm = new ZKBioDataPalm();
            ZKBioPhoto bioPhoto = new ZKBioPhoto();
            _MessagesToSend.Add(new ZKMessageToSend(basic.InfoMessage(GetMessageID())));
            _MessagesToSend.Add(new ZKMessageToSend(extended.InfoMessage(GetMessageID())));
            _MessagesToSend.Add(new ZKMessageToSend(bioPalm.InfoMessage(GetMessageID())));
            _MessagesToSend.Add(new ZKMessageToSend(bioPhoto.InfoMessage(GetMessageID())));
        }

        /// <summary>
        /// Applies a status change. DISCONNECTED is always applied and clears LastComm. CONNECTED
        /// is applied only from DISCONNECTED, so it never downgrades a REGISTERED device.
        /// REGISTERED is always applied. A rejected change sends no notification.
        /// </summary>
        public void UpdateDeviceStatus(DeviceStatus status)
        {
            if (status == DeviceStatus.DISCONNECTED)
            {
                Status = status;
                ShowStatusNotification(StatusTranslation[status]);
                // LastComm is cleared without a last-communication notification, since
                // ShowLastComm reports only non-null values.
                LastComm = default(DateTime?);
            }
            else if (status == DeviceStatus.CONNECTED && Status == DeviceStatus.DISCONNECTED)
            {
                Status = status;
                ShowStatusNotification(StatusTranslation[status]);
            }
            else if (status == DeviceStatus.REGISTERED)
            {
                Status = status;
                ShowStatusNotification(StatusTranslation[status]);
            }
        }

        /// <summary>
        /// Stamps the current local time and reports it.
        /// </summary>
        public void UpdateLastComm()
        {
            LastComm = DateTime.Now;
            ShowLastComm();
        }

        /// <summary>
        /// Reconciles one basic record from the device against _UserList. An unknown PIN queues a
        /// delete and returns false. A known PIN queues the database version to the device when
        /// UpdatePending reports a difference, and returns true whether or not an update was
        /// needed.
        /// </summary>
        private bool CheckBasicInfo(ZKBasicInfo basicInfo)
        {
            if (!_UserList.ContainsKey(basicInfo.Pin))
            {
                //Si no está en la lista de qualeto, borrarla del dispositivo
                _NotificationInterface.MessageLog(SerialNumber, "Eliminando info básica del usuario " + basicInfo.Pin + " porque tiene permisos en Qualeto", TipoMensajeLog.ERROR);
                // The delete command targets the PIN as the device reported it.
                _MessagesToSend.Add(new ZKMessageToSend(basicInfo.DeleteMessage(GetMessageID(), basicInfo.Pin)));
                return false;
            }

            // se actualiza la info básica en el dispositivo
            if (_UserList[basicInfo.Pin].BasicInfo.UpdatePending(basicInfo))
            {
                _NotificationInterface.MessageLog(SerialNumber, "Actualizando info básica del usuario " + basicInfo.Pin + " en el dispositivo", TipoMensajeLog.INFO);
                // The message is built from the _UserList copy, so database values overwrite the
                // device's.
                _MessagesToSend.Add(new ZKMessageToSend(_UserList[basicInfo.Pin].BasicInfo.UpdateMessage(GetMessageID())));
            }
            else
                _NotificationInterface.MessageLog(SerialNumber, "La info básica del usuario " + basicInfo.Pin + " ya estaba sincronizada", TipoMensajeLog.INFO);
            return true;
        }
        /// <summary>
        /// Same rule as CheckBasicInfo for extended records: unknown PINs are deleted, and
        /// differing known ones are overwritten with the database copy.
        /// </summary>
        private bool CheckExtendedInfo(ZKExtendedInfo extendedInfo)
        {
            if (!_UserList.ContainsKey(extendedInfo.Pin))
            {
                //Si no está en la lista de qualeto, borrarla del dispositivo
                _NotificationInterface.MessageLog(SerialNumber, "Eliminando info básica del usuario " + extendedInfo.Pin + " porque tiene permisos en Qualeto", TipoMensajeLog.ERROR);
                _MessagesToSend.Add(new ZKMessageToSend(extendedInfo.DeleteMessage(GetMessageID(), extendedInfo.Pin)));
                return false;
            }
            // se actualiza la info extendida en el dispositivo
            if (_UserList[extendedInfo.Pin].ExtendedInfo.UpdatePending(extendedInfo))
            {
                _NotificationInterface.MessageLog(SerialNumber, "Actualizando info extendida del usuario " + extendedInfo.Pin + " en el dispositivo", TipoMensajeLog.INFO);
                _MessagesToSend.Add(new ZKMessageToSend(_UserList[extendedInfo.Pin].ExtendedInfo.UpdateMessage(GetMessageID())));
            }
            else
                _NotificationInterface.MessageLog(SerialNumber, "La info extendida del usuario " + extendedInfo.Pin + " ya estaba sincronizada", TipoMensajeLog.INFO);
            return true;
        }

        /// <summary>
        /// Reconciles one device photo and stages database changes in the given context for the
        /// caller to submit. An unknown PIN queues a face delete and returns false. With UseFace
        /// off the face data is deleted from the device. Otherwise the device's photo replaces the
        /// stored one when none exists or it differs. Known PINs always return true.
        /// </summary>
        private bool CheckBioPhoto(ZKBioPhoto biophoto, BD.BDDataContext dc)
        {
            if (!_UserList.ContainsKey(biophoto.Pin))
            {
                _NotificationInterface.MessageLog(SerialNumber, "Eliminando imágen biométrica porque el usuario " + biophoto.Pin + " no existe", TipoMensajeLog.ERROR);
                // An empty face template object is used only to build the delete command for this
                // PIN.
                ZKBioDataFace deleteImage = new ZKBioDataFace();
                _MessagesToSend.Add(new ZKMessageToSend(deleteImage.DeleteMessage(GetMessageID(), biophoto.Pin)));
                return false;
            }

            if(!_UserList[biophoto.Pin].UseFace)
            {
                _NotificationInterface.MessageLog(SerialNumber, "Eliminando imágen biométrica del usuario " + biophoto.Pin, TipoMensajeLog.ATENCION);
                // The photo is not stored in this case, but the person image step below still
                // runs.
                _MessagesToSend.AddRange(_UserList[biophoto.Pin].DeleteBioFace(this));
            }
            else
            {
                // Se actualiza en la BD
                if (_UserList[biophoto.Pin].BioPhoto == null || _UserList[biophoto.Pin].BioPhoto.UpdatePending(biophoto))
                {
                    _NotificationInterface.MessageLog(SerialNumber, "Actualizando la biofoto del usuario " + biophoto.Pin + " en Qualeto", TipoMensajeLog.INFO);
                    // The old database row is removed only if a photo was held in memory. With
                    // none held, the new row is inserted without looking for an existing one.
                    if (_UserList[biophoto.Pin].BioPhoto != null)
                    {
                        BD.ZK_ProfaceX_Cara cara = dc.ZK_ProfaceX_Caras.FirstOrDefault(x => x.IDPersona == _UserList[biophoto.Pin].IDPerson);
                        if (cara != null)
                            dc.ZK_ProfaceX_Caras.DeleteOnSubmit(cara);
                    }
                    // The in-memory copy is updated at once, so later checks in the same batch
                    // compare against this photo.
                    _UserList[biophoto.Pin].BioPhoto = biophoto;
                    dc.ZK_ProfaceX_Caras.InsertOnSubmit(biophoto.GetInsertBDRegister(_UserList[biophoto.Pin].IDPerson));

                }
                else
                    _NotificationInterface.MessageLog(SerialNumber, "La imágen biométrica del usuario " + biophoto.Pin + " ya estaba actualizada", TipoMensajeLog.INFO);
            }
            // Gives the person an image when they have none. The photo content is decoded from
            // Base64 and a 32x32 JPEG icon is made. The new image is linked to the tracked person
            // through the association, with no separate InsertOnSubmit call. Any failure here is
            // ignored and the photo result stands.
            try
            {
                BD.PAC_Persona pacPersona = dc.PAC_Personas.FirstOrDefault(x => x.ID == _UserList[biophoto.Pin].IDPerson);
                if (pacPersona != null && !pacPersona.IDImagen.HasValue)
                {
                    //Se crea un icono para la foto de la persona
                    BD.PAC_Imagen nuevoFlag = new BD.PAC_Imagen();
                    nuevoFlag.PAC_Personas.Add(pacPersona);
                    nuevoFlag.Formato = "JPG";
                    // A Content value that is not valid Base64 throws here and falls into the
                    // empty catch.
                    nuevoFlag.Imagen = new Binary(Convert.FromBase64String(biophoto.Content));

                    using (MemoryStream ms = new MemoryStream(nuevoFlag.Imagen.ToArray()))
                    {
                        //Se hace un thumbnail
                        Bitmap thumbnail = PGUtilidades.GenerarBitmapDeImagen(Image.FromStream(ms), new Size(32, 32));
                        //Se vuelve a guardar el resultado
                        using (MemoryStream msResult = new MemoryStream())
                        {
                            thumbnail.Save(msResult, ImageFormat.Jpeg);
                            nuevoFlag.Icono32 = new Binary(msResult.GetBuffer());
                        }
                    }
                    nuevoFlag.Nombre = pacPersona.NombreCompleto;
                }
            }
            catch (Exception) { }
            
            return true;
        }
        /// <summary>
        /// Reconciles one user's device templates with the database, type by type, staging changes
        /// in the given context. An unknown user queues one delete built from the first record and
        /// returns false. For each type, a different record count or any index whose data differs
        /// replaces all stored rows of that type with the device's.
        /// </summary>
        private bool CheckBioData(List<ZKBioData> lBioUserDevice, string userID, BD.BDDataContext dc)
        {
            if (!_UserList.ContainsKey(userID))
            {
                _NotificationInterface.MessageLog(SerialNumber, "Eliminado información biométrica del usuario " + userID + " porque tiene permisos en Qualeto", TipoMensajeLog.ERROR);
                // The list is never empty here, because callers build it from PINs found in the
                // same records.
                _MessagesToSend.Add(new ZKMessageToSend(lBioUserDevice.First().DeleteMessage(GetMessageID(), userID)));
                return false;
            }

            //Checkeamos que si es palma y no tiene flag de palmas habilitado, eliminar las palmas
            List<string> types = lBioUserDevice.Select(x => x.Type).Distinct().ToList();
            // Only types present on the device are checked; types stored only in the database are
            // left as they are.
            foreach (var type in types)
            {
                // Type "8" is treated as palm data. When the user may not use palm, the device's
                // palms are deleted and nothing is stored for that type.
                if (type == "8" && !_UserList[userID].UsePalm)
                {
                    _NotificationInterface.MessageLog(SerialNumber, "La configuración del usuario " + userID + " no permite guardar la palma de la mano", TipoMensajeLog.ATENCION);
                    _MessagesToSend.AddRange(_UserList[userID].DeleteBioPalm(this));
                    continue;
                }

                List<ZKBioData> lUserBioInfoDevice = lBioUserDevice.Where(x => x.Type == type).ToList();
                List<ZKBioData> lUserBioInfoQualeto = _UserList[userID].BioData.Where(x => x.Type == type).ToList();
                //Si el número de registros biometricos del usuario no coincide, hay diferencias
                if (lUserBioInfoQualeto.Count != lUserBioInfoDevice.Count)
                {
                    _NotificationInterface.MessageLog(SerialNumber, "El número de registros de info biometrica no coincide --> Sincronizando", TipoMensajeLog.ATENCION);
                    List<BD.ZK_ProfaceX_Biometric> lStoredBioData = dc.ZK_ProfaceX_Biometrics.Where(x => x.IDPersona == _UserList[userID].IDPerson && x.Tipo == type).ToList();
                    if (lStoredBioData.Count() > 0)
                        dc.ZK_ProfaceX_Biometrics.DeleteAllOnSubmit(lStoredBioData);
                    List<BD.ZK_ProfaceX_Biometric> nuevosRegistros = lUserBioInfoDevice.Select(x => x.GetInsertBDRegister(_UserList[userID].IDPerson)).ToList();
                    dc.ZK_ProfaceX_Biometrics.InsertAllOnSubmit(nuevosRegistros);
                    // The in-memory list is kept in line with the staged rows so later comparisons
                    // see the device's data.
                    _UserList[userID].BioData.RemoveAll(x => x.Type == type);
                    _UserList[userID].BioData.AddRange(lUserBioInfoDevice);
                }
                else //mismo número de registros, revisa si hay computos diferentes y en ese caso se actualiza
                {
                    bool update = false;
                    foreach (ZKBioData register in lUserBioInfoDevice)
                    {
                        // Records are paired by Index. A device index with no stored partner
                        // counts as a difference.
                        ZKBioData match = lUserBioInfoQualeto.FirstOrDefault(x => x.Index == register.Index);
                        if (match == null)
                        {
                            update = true;
                            break;
                        }
                        // One differing pair is enough; the whole type is then replaced, not just
                        // that record.
                        if (register.UpdatePending(match))
                        {
                            update = true;
                            break;
                        }
                    }
                    if (update)
                    {
                        List<BD.ZK_ProfaceX_Biometric> lStoredBioData = dc.ZK_ProfaceX_Biometrics.Where(x => x.IDPersona == _UserList[userID].IDPerson && x.Tipo == type).ToList();
                        if (lStoredBioData.Count() > 0)
                            dc.ZK_ProfaceX_Biometrics.DeleteAllOnSubmit(lStoredBioData);
                        List<BD.ZK_ProfaceX_Biometric> nuevosRegistros = lUserBioInfoDevice.Select(x => x.GetInsertBDRegister(_UserList[userID].IDPerson)).ToList();
                        dc.ZK_ProfaceX_Biometrics.InsertAllOnSubmit(nuevosRegistros);
                        _UserList[userID].BioData.RemoveAll(x => x.Type == type);
                        _UserList[userID].BioData.AddRange(lUserBioInfoDevice);
                    }
                    else
                    {
                        _NotificationInterface.MessageLog(SerialNumber, "La info biométrica del usuario " + userID + " ya estaba sincronizada", TipoMensajeLog.INFO);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the current value and then increments it, so the first call gives 1, the next 2,
        /// and so on. IDs are never reused for the life of the object.
        /// </summary>
        public int GetMessageID()
        {
            lock (_IDMessageLock)
            {
                return _IDMessage++;
            }
        }

        /// <summary>
        /// Builds a random string of the given length from the 62 characters below, using the
        /// cryptographic generator. Returns null if anything throws.
        /// </summary>
        private static string GetRandomString(int length)
        {
            try
            {
                StringBuilder possibleCharacters = new StringBuilder("0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ");

                StringBuilder res = new StringBuilder();
                int numChars = possibleCharacters.Length;
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                {
                    byte[] buffer = new byte[4];
                    for (int i = 0; i < length; i++)
                    {
                        rng.GetBytes(buffer);
                        // Four random bytes are read as an unsigned integer and reduced modulo 62.
                        // For example, 100 gives 100 % 62 = 38, which is the uppercase C, since
                        // indexes 36 to 61 hold A to Z.
                        int index = (int)(BitConverter.ToUInt32(buffer, 0) % (uint)numChars);
                        res.Append((possibleCharacters.ToString())[index]);
                    }
                }

                return res.ToString();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Splits the tab-separated key=value state line and prints the sensor, relay, alarm and
        /// door values with their descriptions to the console. The keys sensor, relay, alarm and
        /// door must all be present or the lookup throws.
        /// </summary>
        private void ParseDevState(string datas)
        {
            Dictionary<string, string> datasDictionary = HttpProcessor.ParseStringToDictionary(datas, "\t", "=");
            // One lock is assumed, so each GetBinary call produces a single value with no commas.
            int lockCount = 1;

            string sensor = datasDictionary["sensor"];
            // Sensor uses 2 bits, relay 1, and alarm and door 8 each. For example, sensor "5"
            // masked with 3 gives "1".
            sensor = GetBinary(sensor, lockCount, 2, false);
            string relay = datasDictionary["relay"];
            relay = GetBinary(relay, lockCount, 1, false);
            string alarm = datasDictionary["alarm"];
            // Only the alarm value is read in reverse mode.
            alarm = GetBinary(alarm, lockCount, 8, true);
            string door = datasDictionary["door"];
            door = GetBinary(door, lockCount, 8, false);

            System.Console.WriteLine("\tsensor:" + sensor + "  relay:" + relay + " alarm:" + alarm);
            System.Console.WriteLine("\t Door Sensor:(" + ParseDoorStateDes(sensor, ZKConstants.sensorDesDictionary) + ") Door Lock:(" + ParseDoorStateDes(relay, ZKConstants.relayDesDictionary) + ") Alarm:(" + ParseDoorStateDes(alarm, ZKConstants.alarmDesDictionary) + ") Door:(" + ParseDoorStateDes(door, ZKConstants.alarmDesDictionary) + ")");
        }

        /// <summary>
        /// Turns a state string into descriptions by splitting it and looking up each part in the
        /// map. The parts are joined with commas. A part missing from the map throws.
        /// </summary>
        private string ParseDoorStateDes(string state, Dictionary<string, string> stateDesMap)
        {
            string stateDes = "";
            // The separator is the two-character sequence backslash-comma.
            string[] stateStrs = state.Split(new string[] { "\\," }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string subState in stateStrs)
            {
                if (stateDes.Length == 0)
                {
                    stateDes = stateDesMap[subState];
                }
                else
                {
                    stateDes = stateDes + "," + stateDesMap[subState];
                }
            }
            return stateDes;
        }

        /// <summary>
        /// Extracts lockCount groups of bitConvert bits from a value parsed as a decimal integer by
        /// int.Parse, joined with commas. The mask is 2^bitConvert - 1, and group i is shifted
        /// right by bitConvert * i first.
        /// </summary>
        public string GetBinary(string hexStrValue, int lockCount, int bitConvert, bool reverse)
        {
            string strValue = "";
            long value;
            if (reverse)
            {
                //获取位的编码
                int length = (bitConvert * lockCount) / 4;
                // In reverse mode with bitConvert 8 and one lock, length is 2, so a single pass
                // takes Substring(0, 2), the first two characters.
                for (int i = 0; i < length / 2; i++)
                {
                    strValue += hexStrValue.Substring(length - (i + 1) * 2, length - i * 2);
                }
                value = int.Parse(strValue);
            }
            else
            {
                value = int.Parse(hexStrValue);
            }
            string binaryStr = "";
            double mascara = 0;
            // Adds powers of two to build the low-bit mask. For example, bitConvert 2 gives 1 + 2
            // = 3.
            for (int i = 0; i < bitConvert; i++)
            {
                mascara += Math.Pow(2, i);
            }
            for (int i = 0; i < lockCount; i++)
            {
                if (string.IsNullOrEmpty(binaryStr))
                {
                    // The first group is masked without a shift; later groups are preceded by a
                    // comma.
                    binaryStr += (value & (int)mascara);
                }
                else
                {
                    binaryStr += "," + ((value >> (bitConvert * i)) & (int)mascara);
                }
            }
            return binaryStr;
        }

        /// <summary>
        /// Adds presence users to _UserList, skipping those from another site when a site is
        /// configured. A user already loaded from the access view is only flagged as having a
        /// presence profile. Entries are only added or flagged here; removal happens only in
        /// LeerPermisosAccesosBD.
        /// </summary>
        private void LeerPermisosPresenciaBD(BD.BDDataContext dc)
        {
            foreach (var pr in dc.VZK_ProfaceX_PREA_Personas)
            {
                if (_HeadQuarter.HasValue && pr.IDSede != _HeadQuarter.Value)
                    continue;
                // Si ya existe en la lista es porque el mismo usuario tiene perfil de presencia y accesos, entonces le añadimos la propiedad
                if (_UserList.ContainsKey(pr.IDPersona.ToString()))
                    _UserList[pr.IDPersona.ToString()].HasPresenceProfile = true;
                else // de lo contrario lo creamos
                {
                    // The new user is stored under its own Pin, while the existence check above
                    // uses the person ID as text.
                    ZKUser zkUser = new ZKUser(dc, pr);
                    _UserList[zkUser.Pin] = zkUser;
                }
            }
        }

        /// <summary>
        /// Rebuilds the access part of _UserList for this reader. All entries are first flagged for
        /// deletion. Each row in the access view for IdQualeto replaces its entry with a fresh
        /// object that keeps the entry alive. Anything still flagged at the end is removed,
        /// including users that came only from an earlier presence load.
        /// </summary>
        private void LeerPermisosAccesosBD(BD.BDDataContext dc)
        {
            //Primero se marcan todos los usuarios del diccionario como marcados para eliminar
            _UserList.Values.ToList().ForEach(x => x.DeletePending = true);
            foreach (var pr in dc.VZK_ProfaceX_ACC_Personas.Where(r => r.IDLector == IdQualeto))
            {
                ZKUser zkUser = new ZKUser(dc, pr);
                //Se marca que no debe eliminarse si sigue estando en el recurso
                zkUser.DeletePending = false;
                // Assignment rather than Add, so a repeated PIN in the view overwrites the earlier
                // object instead of throwing.
                _UserList[zkUser.Pin] = zkUser;
            }
            // The keys are copied to a list first, because a dictionary cannot be modified while
            // it is being enumerated.
            List<string> pinsToRemove = _UserList.Where(x => x.Value.DeletePending).Select(x => x.Key).ToList();
            foreach (string pin in pinsToRemove)
                _UserList.Remove(pin);
        }


        /// <summary>
        /// Inserts one access record and submits it at once. Events from users known to lack an
        /// access profile are skipped. Unknown users are still recorded, with a null person when no
        /// person has that ID. Database errors are logged and return false.
        /// </summary>
        private bool SaveAccessRegisterInDB(BD.BDDataContext dc, ZKEvent zkEvent)
        {
            // The profile check applies only to users found in _UserList; an event with UserId -1
            // passes it.
            if (_UserList.Any(x => x.Value.IDPerson == zkEvent.UserId) && !_UserList.First(x => x.Value.IDPerson == zkEvent.UserId).Value.HasAccessProfile)
                return false;

            BD.ACC_Acceso regAcc = new BD.ACC_Acceso();
            try
            {
                // A UserId of -1 matches no person, so the access record is stored with no person.
                if (dc.PAC_Personas.Any(x => x.ID == zkEvent.UserId))
                    regAcc.IDPersona = zkEvent.UserId;
                else
                    regAcc.IDPersona = null;
                regAcc.Fecha = zkEvent.Time;
                regAcc.IDRecurso = IdQualeto;
                regAcc.IDTipoIdentificacion = zkEvent.IdentificationType;
                regAcc.IDTipoEstado = zkEvent.AccessType;
                regAcc.Permitido = zkEvent.AccessGranted;
                regAcc.UsaMascara = zkEvent.MaskFlag;
                // The temperature text must have the whole.fraction shape, or ParseTemperature
                // stores null.
                regAcc.Temperatura = ParseTemperature(zkEvent.Temperature);
                dc.ACC_Accesos.InsertOnSubmit(regAcc);
                dc.SubmitChanges();
                return true;
            }
            catch (Exception ex)
            {
                PGLog.LogError("Error guardando registro de acceso en la BD. PIN: " + zkEvent.Pin, ex);
                return false;
            }
        }

        /// <summary>
        /// Inserts one presence record and submits it at once. Events with no known user, or from
        /// users known to lack a presence profile, are skipped. Errors are logged and return false.
        /// </summary>
        private bool SavePresenceRegisterInDB(BD.BDDataContext dc, ZKEvent zkEvent)
        {
            // Presence records need a worker, so events from unsynced PINs are never stored here.
            if (zkEvent.UserId == -1)
                return false;

            if (_UserList.Any(x => x.Value.IDPerson == zkEvent.UserId) && !_UserList.First(x => x.Value.IDPerson == zkEvent.UserId).Value.HasPresenceProfile)
                return false;

            BD.PREA_Fichaje regPre = new BD.PREA_Fichaje();
            try
            {
                regPre.IDTrabajador = zkEvent.UserId;
                regPre.Fecha = zkEvent.Time;
                regPre.IDRecursoLector = IdQualeto;
                regPre.IDTipoIdentificacion = zkEvent.IdentificationType;
                // Null when no incidence type is configured.
                regPre.IDTipoIncidencia = _IncidenceType;
                regPre.IDTrabajadorSupervisor = null;
                regPre.EsFichajeManual = false;
                dc.PREA_Fichajes.InsertOnSubmit(regPre);
                dc.SubmitChanges();
                return true;
            }
            catch (Exception ex)
            {
                PGLog.LogError("Error guardando registro de presencia en la BD. PIN: " + zkEvent.Pin, ex);
                return false;
            }
        }

        /// <summary>
        /// The temperature text must be in "whole.fraction" form. The fraction is scaled by its
        /// number of digits, so "36.5" gives 36.5 and "36.05" gives 36.05. Any other shape gives
        /// null, and non-numeric parts throw.
        /// </summary>
        private double? ParseTemperature(string temp)
        {
            string[] strs = temp.Split(new char[] { '.' });
            if (strs.Length == 2)
                return int.Parse(strs[0]) + int.Parse(strs[1]) / Math.Pow(10, strs[1].Length);
            else
                return null;
        }

        #region NotificationHelper

        /// <summary>
        /// Sends the status text together with the identity and network fields as they currently
        /// stand; fields still unknown are sent as they are.
        /// </summary>
        private void ShowStatusNotification(string status)
        {
            _NotificationInterface.NotifyDeviceStatus(IdQualeto, SerialNumber, MAC, IP, Firmware, status);
        }

        /// <summary>
        /// Nothing is sent while LastComm is null, for example right after a disconnect.
        /// </summary>
        private void ShowLastComm()
        {
            if (LastComm.HasValue)
                _NotificationInterface.NotifyDeviceLastComm(IdQualeto, LastComm.Value);
        }

        #endregion

        #endregion
    }
}
