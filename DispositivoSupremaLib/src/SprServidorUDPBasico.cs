using System;
using System.Collections.Generic;
using BSSDKLib; // clase para gestionar el SDK de dispositivos de Suprema, con los nuevos dispositivos no es necesario, solo si se utilizan los antiguos (protocolos antiguos)

namespace DispositivoSupremaLib
{
    /// <summary>
    /// Writes fixed IP configuration over UDP to terminals found on the local network.
    /// </summary>
    public class SprServidorUDPBasico
    {
        /// <summary>
        /// Notificador de interfaz @see SprNotificadorInterfazBasico
        /// </summary>
        private SprNotificadorInterfazBasico _Notificador;
        /// <summary>
        /// Propiedad de acceso a variable intena Notificador de interfaz @see SprNotificadorInterfazBasico
        /// </summary>
        public SprNotificadorInterfazBasico Notificador
        {
            get { return _Notificador; }
            set { _Notificador = value; }
        }
        /// <summary>
        /// Método para notificar un mensaje @see SprNotificadorInterfazBasico
        /// </summary>
        /// <param name="texto"></param>
        public void Notificar(String texto)
        {
            if (_Notificador == null)
                return;
            // With no notifier attached, messages are dropped silently.
            _Notificador.Enviar(0, "Servidor UDP", texto);
        }
        /// <summary>
        /// Constructor inicializa notificador
        /// </summary>
        public SprServidorUDPBasico()
        {
            Notificador = null;
        }
        // ConfigurarDispositivos -> configura los dispositivos con direccionamiento IP fijo
        // se le deberá pasar la lista de dispositivos de alto nivel los cuales ya tienen las direcciones IP leídas o definidas en
        // los correspondientes controles, por tanto, el método lo que hace es la escritura de la configuración IP en los dispositivos pendientes de configurar
        // si todos los dispositivos procesaron correctamente las instrucciones, retorna un TRUE, si alguno falló, se notifica (Notificador) y retorna FALSE
        public bool ConfigurarDispositivos(List<SprDispositivoBasico> dispositivos)
        {
            // This stays true only if every pending device that was found is read and written
            // without error; a pending device that is not found in the search does not set it to
            // false.
            bool todoCorrecto = true;
            int posicionDispositivo = -1;

            // The search results fill at most this many slots, so all three arrays share this
            // length.
            const int maxDispositivos = 128;
            // Only entries whose reported type equals this value can match a device.
            const int tipoDispositivoBuscado = 3;
            uint[] listaDispositivos = new uint[maxDispositivos];
            int[] tiposDispositivos = new int[maxDispositivos];
            uint[] listaDireccionesIP = new uint[maxDispositivos];
            int numeroDispositivos = 0;
            // inicializa el socket de UDP que envía los mensajes a los dispositivos
            Int32 resultado = BSSDK.BS_InitSDK();
            if (resultado != (Int32)BSSDKLib.BSSDK.SDKError.BS_SDK_SUCCESS)
            {
                Notificar(string.Format("Error {0} Iniciando el SDK", resultado));
                return false;
            }
            int sockfd = -1;
            // apertura del socket interno de comunicación
            resultado = BSSDK.BS_OpenInternalUDP(ref sockfd);
            if (resultado != (Int32)BSSDKLib.BSSDK.SDKError.BS_SDK_SUCCESS)
            {
                BSSDK.BS_CloseInternalUDP(sockfd);
                Notificar(string.Format("Error {0} abriendo el Socket UDP para detección", resultado));
                return false;
            }
            // se buscan los dispositivos de la red local
            resultado = BSSDK.BS_SearchDeviceInLAN(sockfd, ref numeroDispositivos, listaDispositivos, tiposDispositivos, listaDireccionesIP);
            if (resultado != (Int32)BSSDKLib.BSSDK.SDKError.BS_SDK_SUCCESS)
            {
                BSSDK.BS_CloseInternalUDP(sockfd);
                Notificar(string.Format("Error {0} buscando dispositivos por UDP", resultado));
                return false;
            }
            // estipula cuales son los que se han detectado, para comparar y, posteriormente, interrogarles y sobreescribirles los datos
            foreach (SprDispositivoBasico p in dispositivos)
            {
                if (p.PendienteConfigurar) // en el caso de que el dispositivo esté pendiente de configurar, se debe realizar la lectura/escritura de la configuración UDP (IP)
                {
                    posicionDispositivo = -1;
                    for (int i = 0; i < numeroDispositivos; i++)
                    {
                        // The identifier is compared as a 64-bit value, so a device whose id does
                        // not fit in uint can never match.
                        if (tiposDispositivos[i] == tipoDispositivoBuscado && Convert.ToInt64(listaDispositivos[i]) == p.Identificador)
                        {
                            posicionDispositivo = i;
                            break;
                        }
                    }
                    if (posicionDispositivo != -1)
                    {
                        // se realiza la configuración UDP del dispositivo seleccionado
                        BSSDK.BEConfigData ConfigData = new BSSDK.BEConfigData();
                        // The unmanaged buffer is sized from the managed struct layout and must be
                        // freed on both the read-error and write paths.
                        IntPtr pData = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(ConfigData));
                        int pDataSize = 0;

                        // pDataSize is filled by the read and reused as the length for the write,
                        // so the write sends back the same size it read.
                        resultado = BSSDK.BS_ReadConfigUDP(sockfd, listaDireccionesIP[posicionDispositivo], (uint) p.Identificador, 80, ref pDataSize, pData);
                        if (resultado != (Int32)BSSDKLib.BSSDK.SDKError.BS_SDK_SUCCESS)
                        {
                            // encontrado un error en la lectura
                            System.Runtime.InteropServices.Marshal.FreeHGlobal(pData);
                            Notificar(string.Format("Error {0} leyendo la configuración del dispositivos {1} por UDP ", resultado, listaDireccionesIP[posicionDispositivo]));
                            todoCorrecto = false;
                        } else
                        {
                            // leído sin error hasta aqúi, se prepara para la escritura
                            ConfigData = (BSSDK.BEConfigData) System.Runtime.InteropServices.Marshal.PtrToStructure(pData, typeof(BSSDK.BEConfigData));
                            // DHCP, server mode and time synchronisation are turned off so the
                            // fixed values below take effect.
                            ConfigData.useDHCP = false;
                            ConfigData.useServer = false;
                            ConfigData.synchTime = false;
                            // The current address is kept because the write must still be sent to
                            // where the device answers now, not to its new address.
                            UInt32 ipActual = ConfigData.ipAddr;
                            System.Net.IPAddress ip, gw, mascara;
                            // A malformed address, gateway or mask marks this device as failed
                            // and nothing is written to it.
                            if (!System.Net.IPAddress.TryParse(p.DireccionIP, out ip) || !System.Net.IPAddress.TryParse(p.Gateway, out gw) || !System.Net.IPAddress.TryParse(p.MascaraRed, out mascara))
                            {
                                System.Runtime.InteropServices.Marshal.FreeHGlobal(pData);
                                Notificar(string.Format("Error en la configuración IP del dispositivo {0}", listaDireccionesIP[posicionDispositivo]));
                                todoCorrecto = false;
                                continue;
                            }
                            ConfigData.ipAddr = (UInt32)ip.Address;
                            ConfigData.gateway = (UInt32)gw.Address;
                            ConfigData.subnetMask = (UInt32)mascara.Address;
                            ConfigData.serverIpAddr = 0x00;
                            ConfigData.port = p.PuertoTCP;
                            // Copies the edited struct back into the buffer; passing true frees
                            // any nested unmanaged data before it is overwritten.
                            System.Runtime.InteropServices.Marshal.StructureToPtr(ConfigData, pData, true);
                            resultado = BSSDK.BS_WriteConfigUDP(sockfd, ipActual, (uint)p.Identificador, 80, pDataSize, pData);
                            System.Runtime.InteropServices.Marshal.FreeHGlobal(pData);
                            if (resultado != (Int32)BSSDKLib.BSSDK.SDKError.BS_SDK_SUCCESS)
                            {
                                Notificar(string.Format("Error {0} escribiendo la configuración del dispositivos {1} por UDP ", resultado, listaDireccionesIP[posicionDispositivo]));
                                todoCorrecto = false;
                            }
                            else
                            {
                                Notificar(string.Format("Se ha configurado correctamente el dispositivos {0}", listaDireccionesIP[posicionDispositivo]));
                            }
                        }
                    }

                }
            }
            // The socket is closed once, after all devices are processed; a failure on one device
            // does not stop the loop.
            BSSDK.BS_CloseInternalUDP(sockfd);
            // resumen del proceso para el tratamiento en la interfaz
            if (!todoCorrecto)
                Notificar(":( Alguno de los dispositivos no se han configurado correctamente");
            else
                Notificar(":) Todos los dispositivos pendientes se han configurado correctamente");
            // The result is true when nothing failed, including when no device was pending or none
            // was found.
            return todoCorrecto;
        }

    }
}
