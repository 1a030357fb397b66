/*
 * Wraps one native SDK context for biometric access terminals. The constructor allocates the
 * context, optionally installs the SSL callbacks, initializes it and registers the device event
 * listeners. The public methods then pass that same context to every native call to find, connect,
 * configure and monitor devices and to enroll or remove users. Each device id that connects
 * successfully is kept in a list, so Dispose can disconnect those devices before it releases the
 * context. Delegates handed to native code stay in fields, and the SSL callbacks create unmanaged
 * ANSI strings on demand that disposal frees.
 */
namespace Servicio_IntegracionBravero.Dispositivos.XPass2.SDK
{
    using Suprema;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// Owns the native context and the unmanaged strings given to it, so an instance must be
    /// disposed to disconnect its devices and release the context.
    /// </summary>
    public class SupremaSDK : IDisposable
    {
        public delegate void OnDeviceConnected();

        /// <summary>
        /// Certificate and key file names, passed as plain relative names. The SSL path callbacks
        /// return them to the native library.
        /// </summary>
        private const string SSL_SERVER_ROOT_CRT = "ssl_server_root.crt";
        private const string SSL_SERVER_CRT = "ssl_server.crt";
        private const string SSL_SERVER_PEM = "ssl_server.pem";
        /// <summary>
        /// Returned to the native library by GetPasswordHandle as an unmanaged ANSI string.
        /// </summary>
        private const string SSL_SERVER_PASSWD = "<SSL_SERVER_PASSWORD>";

        /// <summary>
        /// Handle of the native context used by every SDK call. IntPtr.Zero means it was never
        /// allocated or has already been released, and Dispose checks for that before releasing it.
        /// </summary>
        private nint sdkContext = IntPtr.Zero;
        /// <summary>
        /// These four buffers start as IntPtr.Zero and are allocated on the first call of their SSL
        /// callback. They are reused on later calls and freed in Dispose.
        /// </summary>
        private nint ptrServerRootCrt = IntPtr.Zero;
        private nint ptrServerCrt = IntPtr.Zero;
        private nint ptrServerPem = IntPtr.Zero;
        private nint ptrServerPasswd = IntPtr.Zero;
        /// <summary>
        /// The delegates handed to native code are kept in fields so they stay referenced, and are
        /// not garbage collected, while the native side may still call through them.
        /// </summary>
        private SupremaAPI.OnDeviceFound cbOnDeviceFound;
        private SupremaAPI.OnDeviceAccepted cbOnDeviceAccepted;
        private SupremaAPI.OnDeviceConnected cbOnDeviceConnected;
        private SupremaAPI.OnDeviceDisconnected cbOnDeviceDisconnected;
        private SupremaAPI.OnLogReceived cbOnLogReceived;
        private SupremaAPI.PreferMethod cbPreferMethod;
        private SupremaAPI.GetRootCaFilePath cbGetRootCaFilePath;
        private SupremaAPI.GetServerCaFilePath cbGetServerCaFilePath;
        private SupremaAPI.GetServerPrivateKeyFilePath cbGetServerPrivateKeyFilePath;
        private SupremaAPI.GetPassword cbGetPassword;
        private SupremaAPI.OnErrorOccured cbOnErrorOccured;
        private SupremaAPI.OnSendRootCA cbOnSendRootCA;
        private SupremaAPI.CBDebugExPrint cbDebugExPrint;
        /// <summary>
        /// Holds a value only while ScanCard is running. It is cleared as soon as the native scan
        /// call returns.
        /// </summary>
        private SupremaAPI.OnReadyToScan cbCardOnReadyToScan;

        /// <summary>
        /// Ids of the devices connected through ConnectToDevice. Dispose disconnects each one
        /// before the context is released.
        /// </summary>
        private List<uint> connectedDevices;

        /// <summary>
        /// Constructor de la clase SupremaSDK
        /// </summary>
        /// <param name="preferSSL">Indica si debe utilizar SSL en las comunicaciones con los dispositivos</param>
        public SupremaSDK(bool preferSSL)
        {
            // Created before the context so that a later Dispose always finds a list to walk. It
            // is still empty if initialization fails.
            connectedDevices = new List<uint>();
            sdkContext = SupremaAPI.BS2_AllocateContext();

            // Nothing has been allocated yet at this point, so throwing needs no cleanup.
            if (sdkContext == IntPtr.Zero)
            {
                throw new NullReferenceException("No se pudo inicializar la conexión SDK");
            }

            BS2ErrorCode result;
            // The SSL handlers are installed before BS2_Initialize runs, and only when SSL is
            // requested.
            if (preferSSL)
            {
                this.cbPreferMethod = new SupremaAPI.PreferMethod(this.PreferMethodHandle);
                this.cbGetRootCaFilePath = new SupremaAPI.GetRootCaFilePath(this.GetRootCaFilePathHandle);
                this.cbGetServerCaFilePath = new SupremaAPI.GetServerCaFilePath(this.GetServerCaFilePathHandle);
                this.cbGetServerPrivateKeyFilePath = new SupremaAPI.GetServerPrivateKeyFilePath(this.GetServerPrivateKeyFilePathHandle);
                this.cbGetPassword = new SupremaAPI.GetPassword(this.GetPasswordHandle);
                this.cbOnErrorOccured = new SupremaAPI.OnErrorOccured(this.OnErrorOccuredHandle);                

                BS2ErrorCode res = (BS2ErrorCode)SupremaAPI.BS2_SetSSLHandler(sdkContext, this.cbPreferMethod, this.cbGetRootCaFilePath, this.cbGetServerCaFilePath, this.cbGetServerPrivateKeyFilePath, this.cbGetPassword, this.cbOnErrorOccured);
                if (res != BS2ErrorCode.BS_SDK_SUCCESS)
                {
                    // Releasing and zeroing the context here means a later Dispose or the
                    // finalizer will not release it a second time.
                    SupremaAPI.BS2_ReleaseContext(sdkContext);
                    sdkContext = IntPtr.Zero;
                    throw new Exception(String.Format("Error al inicializar. {0}", res));                    
                }
            }

            // A failed initialization calls Dispose. With no devices connected yet, that only
            // releases the context and any SSL strings already created, and it suppresses
            // finalization before the exception is thrown.
            result = (BS2ErrorCode)SupremaAPI.BS2_Initialize(sdkContext);
            if (!result.HasFlag(BS2ErrorCode.BS_SDK_SUCCESS))
            {
                this.Dispose();                
                throw new NullReferenceException(String.Format("Error al inicializar. {0}", result));                
            }

            /// Open SDK using Event Listener
            this.cbOnDeviceFound = new SupremaAPI.OnDeviceFound(this.DeviceFound);
            // The four listener delegates are stored in fields before being registered, so they
            // outlive this constructor.
            this.cbOnDeviceAccepted = new SupremaAPI.OnDeviceAccepted(this.DeviceAccepted);
            this.cbOnDeviceConnected = new SupremaAPI.OnDeviceConnected(this.DeviceConnected);
            this.cbOnDeviceDisconnected = new SupremaAPI.OnDeviceDisconnected(this.DeviceDisconnected);

            result = (BS2ErrorCode)SupremaAPI.BS2_SetDeviceEventListener(sdkContext, this.cbOnDeviceFound, this.cbOnDeviceAccepted, this.cbOnDeviceConnected, this.cbOnDeviceDisconnected);
            if (result != BS2ErrorCode.BS_SDK_SUCCESS)
            {
                // On failure the context is released directly and zeroed, as in the SSL branch
                // above.
                SupremaAPI.BS2_ReleaseContext(sdkContext);
                sdkContext = IntPtr.Zero;
                throw new NullReferenceException(String.Format("Imposible registrar llamadas al SDK. ({0})", result));
            }
        }

        /// <summary>
        /// Starts a native discovery, sets the searching timeout, then fetches the array of found
        /// ids. It maps each id whose info can be read to its IPv4 address as text. Devices whose
        /// info query fails are left out. Every native error throws, so the method returns true
        /// whenever it returns at all.
        /// </summary>
        public bool SearchDevicesBroadcast(out Dictionary<uint, string> devices)
        {
            devices = new Dictionary<uint, string>();

            BS2ErrorCode result = (BS2ErrorCode)SupremaAPI.BS2_SearchDevices(sdkContext);
            if (result != BS2ErrorCode.BS_SDK_SUCCESS)
            {
                throw new Exception(String.Format("Error en búsqueda de dispositivos ({0})", result));
            }

            IntPtr devicePtrArray = IntPtr.Zero;
            uint numDevice = 0;
            // The timeout is set after BS2_SearchDevices, and 7 is passed in whatever unit the
            // native call expects.
            result = (BS2ErrorCode)SupremaAPI.BS2_SetDeviceSearchingTimeout(sdkContext, 7);
            if (BS2ErrorCode.BS_SDK_SUCCESS != result)
            {
                throw new Exception(String.Format("Error en búsqueda de dispositivos ({0})", result));
            }

            result = (BS2ErrorCode)SupremaAPI.BS2_GetDevices(sdkContext, out devicePtrArray, out numDevice);
            if (result != BS2ErrorCode.BS_SDK_SUCCESS)
            {
                // The id array is released even on this failure path before the exception is
                // thrown.
                SupremaAPI.BS2_ReleaseObject(devicePtrArray);
                throw new Exception(String.Format("Error en búsqueda de dispositivos ({0})", result));
            }

            if (numDevice > 0)
            {
                uint id;
                for (uint i = 0; i < numDevice; i++)
                {
                    // The array holds 32-bit ids packed back to back, so entry i sits at byte
                    // offset i*4. For example, the third device is read at offset 8.
                    id = Convert.ToUInt32(Marshal.ReadInt32(devicePtrArray, ((int)i * 4)));
                    BS2SimpleDeviceInfo deviceInfo;
                    result = (BS2ErrorCode)SupremaAPI.BS2_GetDeviceInfo(sdkContext, id, out deviceInfo);
                    if (result == BS2ErrorCode.BS_SDK_SUCCESS)
                    {
                        // The uint is turned into bytes in machine order and then read as address
                        // octets. On a little-endian machine, 0x0100A8C0 gives C0 A8 00 01, which
                        // prints as 192.168.0.1. Dictionary.Add throws if the same id appears
                        // twice.
                        devices.Add(id, new IPAddress(BitConverter.GetBytes(deviceInfo.ipv4Address)).ToString());
                    }
                }
            }

            SupremaAPI.BS2_ReleaseObject(devicePtrArray);
            return true;
        }

        /// <summary>
        /// Connects to a device already known by id and records it for disconnection on Dispose.
        /// Failure throws, so the return value is only ever true.
        /// </summary>
        public bool ConnectToDevice(uint deviceID)
        {
            BS2ErrorCode result = (BS2ErrorCode)SupremaAPI.BS2_ConnectDevice(sdkContext, deviceID);
            if (result == BS2ErrorCode.BS_SDK_SUCCESS)
            {
                connectedDevices.Add(deviceID);
            }
            else
            {
                throw new Exception(String.Format("No se pudo conectar con dispositivo ({0})", result));
            }
            return result == BS2ErrorCode.BS_SDK_SUCCESS;
        }

        /// <summary>
        /// Registra un terminal biométrico
        /// </summary>
        /// <param name="deviceIpAddress">Dirección IP del dispositivo al que conectarse</param>
        /// <param name="deviceID">Identificador del dispositivo</param>
        /// <param name="port">Puerto en el que se efectúa la conexión con los dispositivos. Por defecto 51211</param>
        /// <returns>true si el dispositivo se ha conectado correctamente al SDK para su gestión, false en cualquier otro caso</returns>
        public bool ConnectToDevice(string deviceIpAddress, out uint deviceID, ushort port = 51211)
        {
            // deviceID is set to 0 first so the out parameter has a value even when validation
            // throws.
            deviceID = 0;

            // The address is validated as IPv4 or IPv6 text before anything is allocated, so an
            // invalid string never reaches native code.
            if (!IPAddress.TryParse(deviceIpAddress, out _))
            {
                throw new Exception("IP no válida: " + deviceIpAddress);
            }

            // The ANSI copy is freed right after the native call, before the result is checked, so
            // it is released on both the success path and the error path.
            nint ipAddress = Marshal.StringToHGlobalAnsi(deviceIpAddress);
            BS2ErrorCode result = (BS2ErrorCode)SupremaAPI.BS2_ConnectDeviceViaIP(sdkContext, ipAddress, port, out deviceID);
            Marshal.FreeHGlobal(ipAddress);
            if (result != BS2ErrorCode.BS_SDK_SUCCESS)
            {
                throw new Exception(String.Format("No se pudo conectar con dispositivo ({0})", result));
            }
            // The id is recorded only after a successful connection, so Dispose disconnects it
            // later.
            connectedDevices.Add(deviceID);

            return true;
        }

        /// <summary>
        /// Reads the device's network settings over UDP and throws if the native call does not
        /// succeed.
        /// </summary>
        public BS2IpConfig GetIPConfig(uint deviceId)
        {
            // The allocated structure is replaced by the out argument of the native call.
            BS2IpConfig cfg = Util.AllocateStructure<BS2IpConfig>();
            BS2ErrorCode result = BS2ErrorCode.BS_SDK_SUCCESS;

            result = (BS2ErrorCode)SupremaAPI.BS2_GetIPConfigViaUDP(this.sdkContext, deviceId, out cfg);
            if (result == BS2ErrorCode.BS_SDK_SUCCESS)
            {
                return cfg;
            }

            throw new Exception("No se pudo obtener la configuración de dispositivo " +
                                $"{deviceId} ({result})");
        }

        private bool EstableceValorConfiguracionIP(ref byte[] destinationProperty, string ipAddress)
        {
            var value = System.Text.Encoding.UTF8.GetBytes(ipAddress.PadRight(destinationProperty.Length, '\0'));

            //Si son distintos establecemos el valor
            if (!destinationProperty.SequenceEqual(value))
            {
                // The field is cleared before copying so that no stale bytes remain past the new
                // value.
                Array.Clear(destinationProperty, 0, destinationProperty.Length);
                Array.Copy(value, 0, destinationProperty, 0, Math.Min(value.Length, destinationProperty.Length));

                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads the current configuration, changes only the fields that differ, and writes it back
        /// only if something changed. The regular call is tried first and the UDP call second. Both
        /// return codes are compared with 1. Any exception, including a failure in GetIPConfig, is
        /// replaced by one generic exception.
        /// </summary>
        public bool SetIPConfig(uint deviceId, NetworkParams networkParams)
        {
            try
            {
                var cfg = GetIPConfig(deviceId);
                bool cambio = false;

                // The stored byte is compared with 1 or 0 derived from the requested DHCP flag.
                if (cfg.useDHCP != (networkParams.DHCP ? 1 : 0))
                {
                    cfg.useDHCP = (byte)(networkParams.DHCP ? 1 : 0);
                    cambio = true;
                }
                // The static address, mask and gateway are applied only when DHCP is off. With
                // DHCP on, the stored values are kept as they are.
                if (!networkParams.DHCP)
                {
                    if (EstableceValorConfiguracionIP(ref cfg.ipAddress, networkParams.DireccionIP))
                    {
                        cambio = true;
                    }
                    if (EstableceValorConfiguracionIP(ref cfg.subnetMask, networkParams.MascaraRed))
                    {
                        cambio = true;
                    }
                    if (EstableceValorConfiguracionIP(ref cfg.gateway, networkParams.Gateway))
                    {
                        cambio = true;
                    }
                }
                // The port is cast to ushort, so an out-of-range value wraps around. For example,
                // 70000 becomes 4464.
                if (cfg.port != (ushort)networkParams.Puerto) {
                    cfg.port = (ushort)networkParams.Puerto;
                    cambio = true;
                }

                if (cambio)
                {
                    // If the normal write does not return 1, the same structure is sent over UDP.
                    // The method returns false only when both attempts fail.
                    if (SupremaAPI.BS2_SetIPConfig(sdkContext, deviceId, ref cfg) != 1)
                    {
                        if (SupremaAPI.BS2_SetIPConfigViaUDP(sdkContext, deviceId, ref cfg) != 1)
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
            catch (Exception)
            {
                // The original exception is dropped here, so callers only see this message.
                throw new Exception("Error al establecer la configuración");
            }
        }

        /// <summary>
        /// Returns the formatted device info from PrintDeviceInfo, or null when the native query
        /// does not return 1.
        /// </summary>
        public string GetDeviceInfo(uint deviceId)
        {
            BS2SimpleDeviceInfo deviceInfo;
            if (SupremaAPI.BS2_GetDeviceInfo(sdkContext, deviceId, out deviceInfo) == 1)
            {
                return PrintDeviceInfo(deviceInfo);
            }
            return null;
        }

        /// <summary>
        /// Creates a new log callback on every call and stores it in a field so it stays referenced
        /// while monitoring runs. Returns true when the native call returns 1.
        /// </summary>
        public bool StartMonitoring(uint deviceId)
        {
            cbOnLogReceived = new SupremaAPI.OnLogReceived(OnLogReceived);
            return SupremaAPI.BS2_StartMonitoringLog(sdkContext, deviceId, cbOnLogReceived) == 1;
        }

        public bool StopMonitoring(uint deviceId)
        {
            return SupremaAPI.BS2_StopMonitoringLog(sdkContext, deviceId) == 1;
        }

        /// <summary>
        /// Copies the native event into a BS2Event. The user id bytes are NUL-padded, so splitting
        /// on '\0' and taking the first piece gives just the id text.
        /// </summary>
        private void OnLogReceived(uint deviceId, IntPtr log)
        {
            BS2Event eventLog = (BS2Event)Marshal.PtrToStructure(log, typeof(BS2Event));
            BS2EventCodeEnum eventCode = (BS2EventCodeEnum)eventLog.code;
            string[] info = Encoding.UTF8.GetString(eventLog.userID).Split('\0');
            Console.WriteLine($"Log recibido de {eventLog.deviceID}:{eventCode} - Usuario: {info[0]}!");
        }

        /// <summary>
        /// Genera la información básica del usuario
        /// </summary>
        /// <param name="cardCount"></param>
        /// <returns></returns>
        private BS2User SetUserInfo(int cardCount)
        {
            BS2User user = new BS2User()
            {
                userID = new byte[BS2Environment.BS2_USER_ID_SIZE],
                version = 0,
                formatVersion = 0,
                faceChecksum = 0,
                authGroupID = 0,
                numCards = (byte)cardCount,  // max value: 8
                numFingers = 0,
                numFaces = 0,
                flag = (byte)0
            };

            return user;
        }

        /// <summary>
        /// Genera la configuración de usuario por defecto
        /// </summary>
        /// <returns></returns>
        private BS2UserSetting SetUserSettings()
        {
            BS2UserSetting setting = new BS2UserSetting()
            {
                startTime = 0,  // always valid
                endTime = 0,    // always valid
                cardAuthMode = (byte)2
            };

            return setting;
        }

        /// <summary>
        /// Genera el datablob con la llave del usuario.
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="name"></param>
        /// <param name="cardCount"></param>
        /// <returns></returns>
        private BS2UserBlob[] GenerateUserBlobs(string userId, string name, int cardCount)
        {
            BS2UserBlob[] userBlobs = Util.AllocateStructureArray<BS2UserBlob>(1);
            byte[] userIdBytes = Encoding.UTF8.GetBytes(userId);
            userBlobs[0].user = SetUserInfo(cardCount);
            userBlobs[0].setting = SetUserSettings();
            userBlobs[0].cardObjs = IntPtr.Zero;
            userBlobs[0].fingerObjs = IntPtr.Zero;
            userBlobs[0].faceObjs = IntPtr.Zero;
            // The rest of the id field keeps the zeros from its allocation, which ends the id
            // text.
            Array.Copy(userIdBytes, userBlobs[0].user.userID, userIdBytes.Length);

            if (!string.IsNullOrEmpty(name))
            {
                var strNameBytes = Encoding.UTF8.GetBytes(name);
                // The name field is cleared before the copy so the name ends in zeros. A UTF-8
                // name longer than the field makes Array.Copy throw.
                Array.Clear(userBlobs[0].name, 0, BS2Environment.BS2_USER_NAME_LEN);
                Array.Copy(strNameBytes, userBlobs[0].name, strNameBytes.Length);
            }

            return userBlobs;
        }

        /// <summary>
        /// Frees the three unmanaged pointers of a blob. Marshal.FreeHGlobal does nothing for
        /// IntPtr.Zero, so pointers that were never set are harmless.
        /// </summary>
        void ReleasePointersUserBlob(BS2UserBlob userBlob)
        {
            Marshal.FreeHGlobal(userBlob.cardObjs);
            Marshal.FreeHGlobal(userBlob.fingerObjs);
            Marshal.FreeHGlobal(userBlob.faceObjs);
        }

        /// <summary>
        /// The allocated buffer is returned only when a non-smart card was read, and it is then
        /// freed through ReleasePointersUserBlob after enrolment. Otherwise the buffer is freed
        /// here and IntPtr.Zero is returned.
        /// </summary>
        private IntPtr RegisterCardByScan(uint deviceId)
        {
            // The buffer is sized for one BS2CSNCard and is allocated before the scan. The code
            // below either frees it or hands it to the caller.
            int size = Marshal.SizeOf(typeof(BS2CSNCard));
            nint ptrCard = Marshal.AllocHGlobal(size);
            var optionalCard = ScanCard(deviceId);
            if (optionalCard != null)
            {
                var card = optionalCard.Value;
                if (Convert.ToBoolean(card.isSmartCard))
                {
                    Console.WriteLine("CSN card is only available");
                }
                else
                {
                    // Copies the first size bytes of the scanned card union into the buffer.
                    // Ownership passes to AddUser, which frees it after enrollment.
                    Marshal.Copy(card.cardUnion, 0, ptrCard, size);
                    return ptrCard;
                }
            }

            Marshal.FreeHGlobal(ptrCard);
            return IntPtr.Zero;
        }

        /// <summary>
        /// Parses a hex string two characters at a time and right-aligns the bytes in a card data
        /// buffer padded with leading zeros. For example, "0A1B" gives 0x0A and 0x1B in the last
        /// two bytes. An odd-length code throws from Substring. A code longer than the buffer gives
        /// a negative offset, and then BlockCopy throws.
        /// </summary>
        private byte[] GenerateCardData(string cardCode)
        {
            byte[] preData = Enumerable.Range(0, cardCode.Length)
                .Where(x => x % 2 == 0)
                .Select(x => Convert.ToByte(cardCode.Substring(x, 2), 16))
                .ToArray();

            byte[] data = new byte[BS2Environment.BS2_CARD_DATA_SIZE];
            int offset = data.Length - preData.Length;
            System.Buffer.BlockCopy(preData, 0, data, offset, preData.Length);

            return data;
        }

        /// <summary>
        /// Wraps the card data in a CSN card record with type 1 and the full data size. It then
        /// stores that record's bytes, as produced by Util.ConvertTo, in a non-smart BS2Card.
        /// </summary>
        private BS2Card GenerateCard(string cardCode)
        {
            var cardData = GenerateCardData(cardCode);
            var card = new BS2CSNCard
            {
                data = cardData,
                size = BS2Environment.BS2_CARD_DATA_SIZE,
                type = (byte)1
            };
            return new BS2Card()
            {
                isSmartCard = 0x00,
                cardUnion = Util.ConvertTo(ref card)
            };
        }

        /// <summary>
        /// Packs every card into one unmanaged block of Count times size bytes, one after another.
        /// With three codes, the cards start at offsets 0, size and 2*size. The start pointer is
        /// kept because the cursor moves forward. The caller owns the block and frees it through
        /// ReleasePointersUserBlob.
        /// </summary>
        private IntPtr RegisterCardsByCode(uint deviceId, List<string> cardCodes)
        {
            int size = Marshal.SizeOf(typeof(BS2CSNCard));
            IntPtr buffer = Marshal.AllocHGlobal(size * cardCodes.Count);
            nint ptrCards = buffer;

            foreach (var cardCode in cardCodes)
            {
                var card = GenerateCard(cardCode);
                Marshal.Copy(card.cardUnion, 0, buffer, size);
                buffer += size;
            }

            return ptrCards;
        }

        /// <summary>
        /// Añade el PIN a un usuario
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="pin"></param>
        private IntPtr RegisterPIN(uint deviceId, string pin)
        {
            // The PIN is copied as ANSI text for the native hash call. That copy is freed right
            // after the call, whatever the result.
            nint pinCode = Marshal.StringToHGlobalAnsi(pin);
            // The returned hash buffer is BS2_PIN_HASH_SIZE bytes long and belongs to the caller.
            // AddUser copies it into the blob and frees it.
            nint ptrPinCode = Marshal.AllocHGlobal(BS2Environment.BS2_PIN_HASH_SIZE);

            int result = SupremaAPI.BS2_MakePinCode(sdkContext, pinCode, ptrPinCode);
            Marshal.FreeHGlobal(pinCode);

            // A non-1 result is reported on the console and as IntPtr.Zero, and AddUser then
            // leaves the PIN unset.
            if (result != 1)
            {
                Console.WriteLine("Can't generate pin code.");
                return IntPtr.Zero;
            }
            return ptrPinCode;
        }

        /// <summary>
        /// Añade el usuario al dispositivo
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="userBlobs"></param>
        private BS2ErrorCode EnrollUserOnDevice(uint deviceId, BS2UserBlob[] userBlobs)
        {
            // One blob is passed, so the count argument is 1. AddUser returns the result.
            BS2ErrorCode result = (BS2ErrorCode)SupremaAPI.BS2_EnrollUser(sdkContext, deviceId, userBlobs, 1, 1);
            // The result is only logged here; the caller decides what to do with it.
            if (result != BS2ErrorCode.BS_SDK_SUCCESS)
            {
                Console.WriteLine("Got error({0}).", result);
            }
            else
            {
                Console.WriteLine("It worked!");
            }
            return result;
        }

        /// <summary>
        /// Añade un nuevo usuario usado para controlar la apertura de puertas
        /// </summary>
        /// <param name="deviceID">Identificador del dispositivo donde añadir el usuario</param>
        /// <param name="userID">Identificador del usuario</param>
        /// <param name="username">Nombre de usuario</param>
        /// <param name="cardCodes">Tarjetas de acceso del usuario</param>
        /// <param name="pin">PIN</param>
        public BS2ErrorCode AddUser(uint deviceID,
            string userID = "1",
            string username = "",
            List<string> cardCodes = null,
            string pin = "")
        {            
            // A null list means one card is scanned from the reader, so the user record declares
            // one card, or none if the scan yields no usable card.
            var cardCount = (cardCodes == null) ? 1 : cardCodes.Count;
            // The blob is built with the expected card count first. The card pointer is attached
            // afterwards, and the count is corrected if no card was obtained.
            BS2UserBlob[] userBlobs = GenerateUserBlobs(userID, username, cardCount);

            //registro de tarjeta
            if (cardCodes == null)
            {
                // A null list means the card is read from the reader. RegisterCardByScan returns
                // IntPtr.Zero if the scan fails or reads a smart card.
                userBlobs[0].cardObjs = this.RegisterCardByScan(deviceID);                
            }
            else
            {
                userBlobs[0].cardObjs = this.RegisterCardsByCode(deviceID, cardCodes);                
            }

            // With no card buffer, the declared count is set to 0 so the record does not announce
            // cards it lacks.
            if (userBlobs[0].cardObjs == IntPtr.Zero)
            {
                userBlobs[0].user.numCards = 0;
            }

            if (!string.IsNullOrEmpty(pin))
            {
                nint ptrPinCode = RegisterPIN(deviceID, pin);

                if (ptrPinCode != IntPtr.Zero)
                {
                    // Copies the hash into the blob's fixed pin field, then frees the unmanaged
                    // hash buffer straight away.
                    Marshal.Copy(ptrPinCode, userBlobs[0].pin, 0, BS2Environment.BS2_PIN_HASH_SIZE);
                    Marshal.FreeHGlobal(ptrPinCode);
                }
            }

            BS2ErrorCode result = EnrollUserOnDevice(deviceID, userBlobs);
            // The card buffer is freed after enrollment on every path, whether enrollment
            // succeeded or failed.
            ReleasePointersUserBlob(userBlobs[0]);
            return result;
        }

        /// <summary>
        /// Elimina un usuario
        /// </summary>
        /// <param name="deviceId">Identificador del dispositivo biométrico donde se ha dado de alta el usuario</param>
        /// <param name="userId">Identificador del usuario a eliminar</param>
        public void RemoveUser(uint deviceId, uint userId)
        {
            byte[] id = new byte[BS2Environment.BS2_USER_ID_SIZE];
            byte[] userIdBytes = Encoding.UTF8.GetBytes(userId.ToString());

            IntPtr userIdPtr = Marshal.AllocHGlobal(BS2Environment.BS2_USER_ID_SIZE);
            Array.Clear(id, 0, BS2Environment.BS2_USER_ID_SIZE);
            Array.Copy(userIdBytes, 0, id, 0, userIdBytes.Length);
            Marshal.Copy(id, 0, userIdPtr, BS2Environment.BS2_USER_ID_SIZE);

            //Eliminar el usuario del dispositivo
            BS2ErrorCode result = (BS2ErrorCode)SupremaAPI.BS2_RemoveUser(sdkContext, deviceId, userIdPtr, 1);
            Console.WriteLine($"Eliminar usuario {userId} - {result}");

            Marshal.FreeHGlobal(userIdPtr);
        }

        /// <summary>
        /// Removes every user on the device. The outcome is only printed, not returned.
        /// </summary>
        public void RemoveAllUsers(uint deviceId)
        {
            BS2ErrorCode result = (BS2ErrorCode)SupremaAPI.BS2_RemoveAllUser(sdkContext, deviceId);
            Console.WriteLine(result == BS2ErrorCode.BS_SDK_SUCCESS ?
                "Se han eliminado los usuarios" : $"Error al eliminar usuarios. {result}");
        }

        /// <summary>
        /// Fetches the device's user id list and prints the native result. The ids are read as
        /// 32-bit entries at offset i*4, and the array is then released.
        /// </summary>
        public void ListUsers(uint deviceId)
        {
            BS2ErrorCode result;
            IntPtr userIdPtrArray;
            uint numUser;

            result = (BS2ErrorCode)SupremaAPI.BS2_GetUserList(sdkContext, deviceId, out userIdPtrArray, out numUser, null);
            if (result != BS2ErrorCode.BS_SDK_SUCCESS)
            {
                Console.WriteLine(String.Format("No es posible listar usuarios. Error: {0}", result));
            }

            if (numUser > 0)
            {
                uint userId;
                for (int i = 0; i < (int)numUser; i++)
                {
                    userId = Convert.ToUInt32(Marshal.ReadInt32(userIdPtrArray, (i * 4)));
                }
                Console.WriteLine(String.Format("Listar usuarios: {0}", result));
            }

            Suprema.SupremaAPI.BS2_ReleaseObject(userIdPtrArray);
        }

        /// <summary>
        /// Lee la tarjeta que se pasa en el lector biométrico
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public BS2Card? ScanCard(uint deviceId)
        {
            this.cbCardOnReadyToScan = new SupremaAPI.OnReadyToScan(this.ReadyToScanForCard);
            BS2ErrorCode result = (BS2ErrorCode)SupremaAPI.BS2_ScanCard(sdkContext, deviceId, out BS2Card card, this.cbCardOnReadyToScan);
            this.cbCardOnReadyToScan = null;
            if (result != BS2ErrorCode.BS_SDK_SUCCESS)
            {
                Console.WriteLine(string.Format("Error al leer tarjeta. Error: {0}", result));
                return null;
            }
            else return card;
        }

        /// <summary>
        /// These four event listeners only print the device id, right-aligned in 10 characters.
        /// </summary>
        private void DeviceFound(uint deviceID)
        {
            Console.WriteLine("[CB] Device[{0, 10}] has been found.", deviceID);
        }

        private void DeviceAccepted(uint deviceID)
        {
            Console.WriteLine("[CB] Device[{0, 10}] has been accepted.", deviceID);
        }

        private void DeviceConnected(uint deviceID)
        {
            Console.WriteLine("[CB] Device[{0, 10}] has been connected.", deviceID);
        }

        private void DeviceDisconnected(uint deviceID)
        {
            Console.WriteLine("[CB] Device[{0, 10}] has been disconnected.", deviceID);
        }

        /// <summary>
        /// Called by the native scan so the user knows to present a card.
        /// </summary>
        private void ReadyToScanForCard(uint deviceID, uint sequence)
        {
            Console.WriteLine("Place your card on the device.");
        }

        /// <summary>
        /// Returns the fixed value 28 for every device.
        /// </summary>
        uint PreferMethodHandle(uint deviceID)
        {
            return 28;
        }

        /// <summary>
        /// Each SSL path callback creates its ANSI string on the first call. It returns the same
        /// pointer afterwards, for any device, until Dispose frees it.
        /// </summary>
        nint GetRootCaFilePathHandle(uint deviceID)
        {
            if (this.ptrServerRootCrt == IntPtr.Zero)
            {
                this.ptrServerRootCrt = Marshal.StringToHGlobalAnsi(SSL_SERVER_ROOT_CRT);
            }
            return this.ptrServerRootCrt;
        }

        nint GetServerCaFilePathHandle(uint deviceID)
        {
            if (this.ptrServerCrt == IntPtr.Zero)
            {
                this.ptrServerCrt = Marshal.StringToHGlobalAnsi(SSL_SERVER_CRT);
            }
            return this.ptrServerCrt;
        }

        nint GetServerPrivateKeyFilePathHandle(uint deviceID)
        {
            if (this.ptrServerPem == IntPtr.Zero)
            {
                this.ptrServerPem = Marshal.StringToHGlobalAnsi(SSL_SERVER_PEM);
            }
            return this.ptrServerPem;
        }
        /// <summary>
        /// Follows the same lazy pattern for the password. The unmanaged copy stays in memory until
        /// Dispose.
        /// </summary>
        nint GetPasswordHandle(uint deviceID)
        {
            if (this.ptrServerPasswd == IntPtr.Zero)
            {
                this.ptrServerPasswd = Marshal.StringToHGlobalAnsi(SSL_SERVER_PASSWD);
            }
            return this.ptrServerPasswd;
        }

        /// <summary>
        /// Prints the SSL error code as a BS2ErrorCode name, together with the device id.
        /// </summary>
        void OnErrorOccuredHandle(uint deviceID, int errCode)
        {
            Console.WriteLine("Got ssl error{0} Device[{1, 10}].", (BS2ErrorCode)errCode, deviceID);
        }

        /// <summary>
        /// Asks the device to reboot and does not check the result.
        /// </summary>
        public void Prueba(uint deviceID)
        {
            SupremaAPI.BS2_RebootDevice(sdkContext, deviceID);
        }

        /// <summary>
        /// Genera una representación del objeto en cadena
        /// </summary>
        /// <param name="deviceInfo"></param>
        /// <returns></returns>
        private string PrintDeviceInfo(BS2SimpleDeviceInfo deviceInfo)
        {
            return
                "                        <Device information>\n" +
                String.Format("+-------------------------------------------------------------+",
                    Array.Empty<object>()) +
                String.Format("|  ID                                : {0}", deviceInfo.id) +
                String.Format("|  Type                              : {0}({1})",
                    SupremaAPI.productNameDictionary.ContainsKey((BS2DeviceTypeEnum)(int)deviceInfo.type) ?
                    SupremaAPI.productNameDictionary[(BS2DeviceTypeEnum)(int)deviceInfo.type] :
                    SupremaAPI.productNameDictionary[BS2DeviceTypeEnum.UNKNOWN],
                    deviceInfo.type) +
                String.Format("|  Connection mode                   : {0}", (BS2ConnectionModeEnum)deviceInfo.connectionMode) +
                String.Format("|  Ip address                        : {0}", new IPAddress(BitConverter.GetBytes(deviceInfo.ipv4Address)).ToString()) +
                String.Format("|  Port number                       : {0}", deviceInfo.port) +
                String.Format("|  Maximum user                      : {0}", deviceInfo.maxNumOfUser) +
                String.Format("|  Supporting user name              : {0}", Convert.ToBoolean(deviceInfo.userNameSupported)) +
                String.Format("|  Supporting user profile           : {0}", Convert.ToBoolean(deviceInfo.userPhotoSupported)) +
                String.Format("|  Supporting pin code               : {0}", Convert.ToBoolean(deviceInfo.pinSupported)) +
                String.Format("|  Supporting card                   : {0}", Convert.ToBoolean(deviceInfo.cardSupported)) +
                String.Format("|  Supporting fingerprint            : {0}", Convert.ToBoolean(deviceInfo.fingerSupported)) +
                String.Format("|  Supporting face recognition       : {0}", Convert.ToBoolean(deviceInfo.faceSupported)) +
                String.Format("|  Supporting wlan                   : {0}", Convert.ToBoolean(deviceInfo.wlanSupported)) +
                String.Format("|  Supporting T&A                    : {0}", Convert.ToBoolean(deviceInfo.tnaSupported)) +
                String.Format("|  Supporting trigger action         : {0}", Convert.ToBoolean(deviceInfo.triggerActionSupported)) +
                String.Format("|  Supporting wiegand                : {0}", Convert.ToBoolean(deviceInfo.wiegandSupported)) +
                "|+-------------------------------------------------------------+"
                ;
        }

        #region IDisposable Support
        /// <summary>
        /// Keeps the cleanup in Dispose(bool) from running more than once.
        /// </summary>
        private bool disposedValue = false; // Para detectar llamadas redundantes

        /// <summary>
        /// Disconnects the tracked devices only when called from Dispose(). The context release and
        /// the freeing of the SSL strings run on both the Dispose path and the finalizer path. The
        /// delegate fields and the device list are then set to null.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (this.sdkContext != IntPtr.Zero)
                    {
                        // Each recorded device is disconnected while the context is still valid,
                        // because the release below invalidates the handle.
                        for (int i = 0; i < connectedDevices.Count; i++)
                        {
                            Suprema.SupremaAPI.BS2_DisconnectDevice(this.sdkContext, connectedDevices[i]);
                        }
                    }
                }

                //libera el contexto del SDK 
                if (sdkContext != IntPtr.Zero)
                {
                    // The handle is zeroed after release so that no later check treats it as live.
                    SupremaAPI.BS2_ReleaseContext(sdkContext);
                    sdkContext = IntPtr.Zero;
                }

                //libera la memoria reservada
                if (this.ptrServerRootCrt != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(this.ptrServerRootCrt);
                }

                if (this.ptrServerCrt != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(this.ptrServerCrt);
                }

                if (this.ptrServerPem != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(this.ptrServerPem);
                }

                if (this.ptrServerPasswd != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(this.ptrServerPasswd);
                }

                cbOnDeviceFound = null;
                cbOnDeviceAccepted = null;
                cbOnDeviceConnected = null;
                cbOnDeviceDisconnected = null;

                cbPreferMethod = null;
                cbGetRootCaFilePath = null;
                cbGetServerCaFilePath = null;
                cbGetServerPrivateKeyFilePath = null;
                cbGetPassword = null;
                cbOnErrorOccured = null;
                cbOnSendRootCA = null;
                cbDebugExPrint = null;

                connectedDevices = null;
            }
            
            // Set outside the check, so every call marks the instance as disposed.
            disposedValue = true;
        }

        /// <summary>
        /// Runs only if Dispose() was never called. It releases the context and the SSL strings but
        /// skips device disconnection.
        /// </summary>
        ~SupremaSDK()
        {
            Dispose(false);
        }

        // Este código se agrega para implementar correctamente el patrón descartable.
        public void Dispose()
        {
            Dispose(true);
            // Once Dispose(true) has run, finalization is suppressed so the finalizer does not
            // repeat the cleanup.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
