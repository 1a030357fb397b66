/*
 * Discovers consoles by UDP broadcast and brings each console's network settings in line with the
 * configured ones. MetodoPeriodico must be called repeatedly after UDPIniciarComunicacion: it
 * drains received 108-byte datagrams, advances each console through the BUSCAR_UDP, SET_IP_UDP and
 * RESET_UDP states, then acts on consoles whose reply deadline has passed. Deadlines live in a
 * dictionary keyed by normalized MAC; every send sets one, and an entry is dropped only when its
 * deadline expires while the console is in none of the three UDP states. Every datagram goes to
 * the configured broadcast address, with the target MAC inside the payload.
 */
using PGNucleo;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.DTO;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Enum;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.Consolas.Dominio.Exceptions;
using Servicio_IntegracionNX1071.Shared;
using Servicio_IntegracionNX1071.Shared.Loggers;
using Servicio_IntegracionNX1071.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;


namespace Servicio_IntegracionNX1071.Comunicacion.Infraestructura
{
    public class ComunicacionUDP
    {
        /// <summary>
        /// Loggers and repository are read from _Repo on each access rather than cached.
        /// </summary>
        private ILoggerEventos _LogEventos => _Repo.LogEventos;

        private ILoggerConsolas _LogConsolas => _Repo.LogConsolas;
        
        private IConsolasRepository _RepoConsolas => _Repo.RepoConsolas;

        private InterfacesServicio _Repo;

        Socket _SocketUDP;

        /// <summary>
        /// Destination port for all outgoing datagrams; unlike the local port, it is not taken from
        /// the configuration.
        /// </summary>
        int _PuertoRemotoUDP = 10378; //Puerto de todas las consolas. Siempre estará a la escucha

        /// <summary>
        /// The 11111 initializer is always replaced by InfoComunicacionDTO.PuertoUDP in the
        /// constructor.
        /// </summary>
        int _PuertoLocalUDP = 11111; //Puerto local por el que se enviarán las tramas de broadcast

        /// <summary>
        /// Normalized MAC to the local time by which a reply is expected; a past value means the
        /// console is due for a resend or a state change in ActualizarEstadoUDP.
        /// </summary>
        Dictionary<string, DateTime> _FechaMaxSiguienteMensaje = new Dictionary<string, DateTime>();
        

        public ComunicacionUDP(InterfacesServicio repo, InfoComunicacionDTO infoComunicacion)
        {
            _Repo = repo;

            _PuertoLocalUDP = infoComunicacion.PuertoUDP;           
        }

        public void UDPIniciarComunicacion()
        {
            try
            {
                // Bound on every local interface at the configured port; the Broadcast option lets
                // SendTo target the broadcast address that every send in this class uses.
                _SocketUDP = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.IP);
                _SocketUDP.Bind(new IPEndPoint(IPAddress.Any, _PuertoLocalUDP));
                _SocketUDP.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, true);

                var direccionIP= _SocketUDP.LocalEndPoint.ToString();

                _LogEventos.MensajeAtencion("", "", "Se inicia la comunicación UDP por " + direccionIP, "0x000054");
                _LogEventos.MensajeAtencion("", "", $"Se inicia la comunicación UDP por el puerto {_PuertoLocalUDP}", "0x000054");

                //Pregunta a la red por las consolas
                RefrescarConsolasUDP(_RepoConsolas);
}
            catch(Exception ex)
            {
                // Failures are logged and not rethrown, so the caller gets no signal that UDP is
                // unavailable.
                _LogEventos.MensajeExcepcion("", "", $"Error iniciando la comunicación UDP por el puerto {_PuertoLocalUDP}", "0x000054", ex);
            }
        }

        public void UDPFinalizarComunicacion()
        {
            try
            {
                _LogEventos.MensajeAtencion("", "", $"Finalizando la comunicación UDP por el puerto {_PuertoLocalUDP}", "0x000055");

                // Does nothing to the socket if UDPIniciarComunicacion never created it.
                if (_SocketUDP != null)
                {
                    _SocketUDP.Close();
                    _SocketUDP.Dispose();
                }

                _LogEventos.MensajeAtencion("", "", $"Comunicación UDP por el puerto {_PuertoLocalUDP} finalizada", "0x000055");
            }
            catch (Exception ex)
            {
                _LogEventos.MensajeExcepcion("", "", $"Error finalizando la comunicación UDP por el puerto {_PuertoLocalUDP}", "0x000056", ex);
            }
        }

        private void UDPRecibir()
        {
            try
            {
                // Poll waits only 10 microseconds, so with nothing queued the call returns at once
                // and does not hold up MetodoPeriodico.
                if (_SocketUDP == null) return;

                //Desencolar mensajes UDP
                if (_SocketUDP.Poll(10, SelectMode.SelectRead))
                {
                    // ReceiveFrom overwrites endpoint with the sender each time, but the sender is
                    // not used; consoles are identified by the MAC inside the payload.
                    EndPoint endpoint = new IPEndPoint(IPAddress.Any, 0);

                    // Larger than one 108-byte message so an oversized datagram up to 512 bytes is
                    // read with its true length and rejected below.
                    byte[] buffer = new byte[512];

                    DateTime inicioBucle = DateTime.UtcNow;

                    int nMensajesRecibidos = 0;

                    while (true)
                    {

                        //Protección antibuble. Solo se va a estar 500 ms desencolando mensajes UDP. Esto es para evitar que en caso
                        //de que grabe datos a un ritmo superior al que saca estos se quede atascado en el ciclo y no pueda desconectar consolas
                        //por timeout al no llegarle el latido
                        if ((DateTime.UtcNow - inicioBucle).TotalMilliseconds > 500)
                        {
                            break;
                        }

                        // Stops when Available reports fewer than 108 bytes, the size of one valid
                        // message.
                        if (_SocketUDP.Available < 108)
                        {
                            break;
                        }

                        // Each call reads one datagram into the shared buffer; bytes past longitud
                        // keep data from earlier reads, so only the first longitud bytes belong to
                        // this datagram.
                        int longitud = _SocketUDP.ReceiveFrom(buffer, ref endpoint);

                        nMensajesRecibidos++;

                        if (longitud == 108)
                        {
                            _LogEventos.MensajeDebug("", "", "Recibido mensaje UDP:" + buffer.ByteArrayToString(), "0x000050");

                            MensajeUDPRecibido(buffer);

                            _LogEventos.MensajeDebug("", "", "Mensaje UDP procesado", "0x000050");
                        }
                        else
                        {
                            // A wrong length ends the drain for this call, leaving any further
                            // datagrams for the next MetodoPeriodico.
                            if (longitud != 0)
                            {
                                _LogEventos.MensajeError("", "", $"Se recibe un mensaje UDP de {longitud} bytes cuando se esperan de 108 bytes: {buffer.ByteArrayToString()}", "0x000052");
                            }

                            break;
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                _LogEventos.MensajeExcepcion("", "", "Excepción en UDPRecibir", "0x000053", ex);
            }
        }

        /// <summary>
        /// Parses one 108-byte reply: bytes 0-1 hold the ASCII command, 2-13 the MAC, 14-15 the
        /// status and, in a 03 reply, 16-31, 32-47 and 48-63 the space-padded IP, mask and gateway.
        /// The command is checked before the MAC lookup, so only 01 and 03 replies reach the
        /// repository.
        /// </summary>
        private void MensajeUDPRecibido(byte[] mensaje)
        {
            string comando = GetComandoRecibido(mensaje);

            if (!EsComandoValido(comando)) return;

            // The MAC is passed to GetByMACAdress as the 12 characters received, without
            // NormalizarDireccionMAC being applied here.
            string direccionMAC = Encoding.ASCII.GetString(mensaje, 2, 12);

            Consola consola;

            try
            {
                consola = _RepoConsolas.GetByMACAdress(direccionMAC);
            }
            catch (ExceptionConsolaNotFound)
            {
                _LogEventos.MensajeError("", "", $"Error procesando el mensaje UDP recibido: No se puede obtener la el terminal a partir de la dirección MAC {direccionMAC}", "0x005453");

                return;
            }

            // What a reply means depends on the console's state when it arrives; inside the three
            // UDP states a command that does not match that state is dropped without logging.
            var estadoConexion = consola.GetEstadoConexion();

            //Protocolo UDP

            #region Estado preguntando en la red

            if (estadoConexion == EstadoConexion.BUSCAR_UDP)
            {
                //Esperando respuesta con los parametros de red de la consola
                if (comando != "03")
                {
                    // In BUSCAR_UDP only a 03 reply with status OK moves things on; anything else
                    // waits for the deadline set by the last send to expire.
                    return;
                }

                var estado = Encoding.ASCII.GetString(mensaje, 14, 2);

                if (estado.ToUpper() != "OK")
                {
                    return;
                }

                //Comprobar que los parámetros de red del equipo coinciden con los configurados
                if (ParametrosDeRedCoinciden(consola, mensaje))
                {
                    // ParametrosDeRedCoinciden returns true when at least one of IP, mask or
                    // gateway differs, so this branch sends the configured values and the else
                    // branch accepts a console whose settings already match. If the send fails the
                    // state stays BUSCAR_UDP.
                    if (UDPEnviarParametrosRed(consola.IDRecurso, consola.DireccionMAC, consola.DireccionIP, consola.MascaraRed, consola.Gateway))
                    {
                        //Se pasa a la espera
                        consola.SetEstadoConexion(EstadoConexion.SET_IP_UDP);
                    } 
                } 
                else
                {
                    consola.IdentificacionUDP_OK();
                }
            }

            #endregion

            #region Actualizando los parametros de red

            else if (estadoConexion == EstadoConexion.SET_IP_UDP)
            {
                // In SET_IP_UDP only a 01 reply counts; OK leads to a reset with a 20-second
                // deadline, any other status resends the parameters and restarts the 5-second
                // wait.
                if (comando != "01")
                {
                    return;
                }

                var estado = Encoding.ASCII.GetString(mensaje, 14, 2).Trim();

                if (estado.ToUpper() == "OK")
                {
                    _LogEventos.MensajeInformacion("UDP", consola.DireccionMAC, "La configuración de red coincide con la configurada en la consola. Reseteando la consola", "0x005449");

                    UDPEnviarReset(consola.IDRecurso, consola.DireccionMAC);

                    // The state changes whatever UDPEnviarReset returns.
                    consola.SetEstadoConexion(EstadoConexion.RESET_UDP);
                }
                else
                {
                    _LogEventos.MensajeError("UDP", consola.DireccionMAC, "Error modificando los parámetros de red de la consola", "0x005448");
                    _LogEventos.MensajeError("UDP", consola.DireccionMAC, "Reintento en la configuración de parámetros de red", "0x005448");

                    if (UDPEnviarParametrosRed(consola.IDRecurso, consola.DireccionMAC, consola.DireccionIP, consola.MascaraRed, consola.Gateway))
                    {
                        //Se pasa a la espera
                        consola.SetEstadoConexion(EstadoConexion.SET_IP_UDP);
                    }
                }
            }

            #endregion

            #region Esperando el reset

            else if (estadoConexion == EstadoConexion.RESET_UDP)
            {
                // After a reset the console is expected to report with a 03 reply; OK completes
                // identification, any other status starts the parameter sequence again.
                if (comando != "03")
                {
                    return;
                }

                var estado = Encoding.ASCII.GetString(mensaje, 14, 2);

                if (estado.ToUpper() != "OK")
                {
                    _LogEventos.MensajeError("UDP", consola.DireccionMAC, "Error recibido tras el reset de la consola", "0x005447");
                    _LogEventos.MensajeError("UDP", consola.DireccionMAC, "Reintento en la configuración de parámetros de red", "0x005447");

                    //Se vuelven a enviar los parámetros de red
                    if (UDPEnviarParametrosRed(consola.IDRecurso, consola.DireccionMAC, consola.DireccionIP, consola.MascaraRed, consola.Gateway))
                    {
                        //De nuevo a la espera de la confirmación
                        consola.SetEstadoConexion(EstadoConexion.SET_IP_UDP);
                    }
                } 
                else
                { 
                    consola.IdentificacionUDP_OK();
                }
            }

            #endregion

            else
            {
                // Reached when the console is in none of the three UDP states; the reply is only
                // logged.
                _LogEventos.MensajeError("UDP", consola.DireccionMAC, "Se recibe un mensaje inesperado gestionando los parametros de red", "0x005446");
            }
        }

        /// <summary>
        /// Receiving first lets replies that arrived since the last call update states and
        /// deadlines before ActualizarEstadoUDP looks for expired ones.
        /// </summary>
        public void MetodoPeriodico()
        {
            //Procesar lo recibido por UDP
            UDPRecibir();

            ActualizarEstadoUDP();
        }

        /// <summary>
        /// Envía un comando de reset a la consola
        /// </summary>
        private bool UDPEnviarReset(int idTerminal, string direccionMAC)
        {
            // Command 00: the ASCII digits '0','0' followed by the normalized MAC from offset 2;
            // the rest of the 108 bytes stays zero.
            byte[] buffer = new byte[108];

            //Linea de comandos
            buffer[0] = 0x30;
            buffer[1] = 0x30;

            //El siguiente comando irá dirigido a un equipo concreto
            byte[] macAdress = Encoding.ASCII.GetBytes(direccionMAC.NormalizarDireccionMAC());

            int punteroEscritura = 2;

            Array.Copy(macAdress, 0, buffer, punteroEscritura, macAdress.Length);
            punteroEscritura += macAdress.Length;

            try
            {
                // Allows 20 seconds before ActualizarEstadoUDP treats the reset as expired and
                // returns the console to BUSCAR_UDP.
                UDPEnviar(buffer, direccionMAC, 20);

                _LogEventos.MensajeInformacion("UDP", direccionMAC, $"Enviando RESET a la consola con MAC {direccionMAC}", "0x00005B");

                return true;
            }
            catch (Exception ex)
            {
                _LogEventos.MensajeExcepcion("UDP", direccionMAC, $"Excepción enviando RESET a la consola con MAC {direccionMAC}", "0x00005B", ex);

                return false;
            }
        }

        /// <summary>
        /// Envía una solicitud de identificación por UDP a todos los equipos
        /// </summary>
        private bool UDPSolicitarParametrosRed(int identificador, string direccionMAC)
        {
            // An empty MAC is replaced by an all-FF address, which then also serves as the
            // dictionary key for the deadline.
            if (string.IsNullOrEmpty(direccionMAC)) direccionMAC = "FF.FF.FF.FF.FF.FF";

            // Command 03 asks the console whose MAC is at offset 2 to report its network settings;
            // the reply is parsed in MensajeUDPRecibido.
            byte[] buffer = new byte[108];

            //Linea de comandos
            buffer[0] = 0x30;
            buffer[1] = 0x33;

            byte[] macAdress = Encoding.ASCII.GetBytes(direccionMAC.NormalizarDireccionMAC());
            Array.Copy(macAdress, 0, buffer, 2, macAdress.Length);

            try
            {
                // 30-second deadline: if no 03 reply arrives in time, the BUSCAR_UDP case in
                // ActualizarEstadoUDP sends this request again.
                UDPEnviar(buffer, direccionMAC, 30);

                _LogEventos.MensajeInformacion("UDP", direccionMAC, $"Solicitando parámetros de red asociados a la MAC {direccionMAC}", "0x000057");

                return true;
            }
            catch (Exception ex)
            {
                _LogEventos.MensajeExcepcion("UDP", direccionMAC, $"Excepción solicitando parametros de red asociados a la MAC {direccionMAC}", "0x000058", ex);

                return false;
            }
        }

        /// <summary>
        /// Envía un comando a la consola para que configure su IP indicada
        /// </summary>
        private bool UDPEnviarParametrosRed(int idTerminal, string direccionMAC, string direccionIP, string mascaraRed, string gateway)
        {
            // Command 01 layout: MAC from offset 2, then IP, mask and gateway, each right-padded
            // with spaces to 16 characters and written back to back after the MAC. For example,
            // with a 12-byte normalized MAC the IP starts at 14, the mask at 30 and the gateway at
            // 46, ending at 62 within the 108-byte buffer.
            byte[] buffer = new byte[108];

            //Linea de comandos
            buffer[0] = 0x30;
            buffer[1] = 0x31;

            direccionIP = direccionIP.PadRight(16, ' ');
            mascaraRed = mascaraRed.PadRight(16, ' ');
            gateway = gateway.PadRight(16, ' ');

            //El siguiente comando irá dirigido a un equipo concreto
            byte[] macAdress = Encoding.ASCII.GetBytes(direccionMAC.NormalizarDireccionMAC());
            byte[] direccionIPBytes = Encoding.ASCII.GetBytes(direccionIP);
            byte[] mascaraRedBytes = Encoding.ASCII.GetBytes(mascaraRed);
            byte[] gatewayBytes = Encoding.ASCII.GetBytes(gateway); 

            int punteroEscritura = 2;

            Array.Copy(macAdress, 0, buffer, punteroEscritura, macAdress.Length);
            punteroEscritura += macAdress.Length;

            Array.Copy(direccionIPBytes, 0, buffer, punteroEscritura, direccionIPBytes.Length);
            punteroEscritura += direccionIPBytes.Length;

            Array.Copy(mascaraRedBytes, 0, buffer, punteroEscritura, mascaraRedBytes.Length);
            punteroEscritura += mascaraRedBytes.Length;

            Array.Copy(gatewayBytes, 0, buffer, punteroEscritura, gatewayBytes.Length);

            try
            {
                // Only 5 seconds: if no 01 reply comes in time, the console drops back to
                // BUSCAR_UDP and is asked for its settings again.
                UDPEnviar(buffer, direccionMAC, 5);

                _LogEventos.MensajeInformacion("UDP", direccionMAC, $"Enviando parámetros de red asociados a la MAC {direccionMAC}", "0x000059");

                return true;
            }
            catch (Exception ex)
            {
                _LogEventos.MensajeExcepcion("UDP", direccionMAC, $"Excepción enviando parámetros de red asociados a la MAC {direccionMAC}", "0x00005A", ex);

                return false;
            }
        }

        private void UDPEnviar(byte[] buffer, string direccionMAC, int segundosTimeout)
        {
            // The deadline is recorded before SendTo, so it is set even when the send throws; the
            // destination is always the configured broadcast address on the fixed remote port,
            // never the console's own IP.
            SetFechaMaxRespuestaConsola(direccionMAC, segundosTimeout);

            _SocketUDP.SendTo(buffer, new IPEndPoint(IPAddress.Parse(_Repo.GetConfiguracionServicio.DireccionBroadcast), _PuertoRemotoUDP));
        }

        /// <summary>
        /// Obtiene el comando del mensaje UDP recibido
        /// </summary>
        private string GetComandoRecibido(byte[] buffer)
        {
            try
            {
                return Encoding.ASCII.GetString(buffer, 0, 2);
            }
            catch
            {
                // Any failure reading the two bytes yields an empty command, which EsComandoValido
                // rejects.
                return "";
            }
        }

        /// <summary>
        /// Comprueba que es un comando que implementa el servidor
        /// </summary>
        private bool EsComandoValido(string comando)
        {
            // A 00 reply or any other code is discarded before the MAC lookup.
            if (comando == "01") return true;
            if (comando == "03") return true;

            return false;
        }

        private bool ParametrosDeRedCoinciden(Consola consola, byte[] mensaje)
        {
            string direccionIP = Encoding.ASCII.GetString(mensaje, 16, 16).Trim();
            string mascaraRed = Encoding.ASCII.GetString(mensaje, 32, 16).Trim();
            string gateway = Encoding.ASCII.GetString(mensaje, 48, 16).Trim();

            IPAddress direccionIPConsola = IPAddress.Parse(consola.DireccionIP);
            IPAddress mascaraRedConsola = IPAddress.Parse(consola.MascaraRed);
            IPAddress gatewayConsola = IPAddress.Parse(consola.Gateway);

            IPAddress direccionIPRecibida = IPAddress.Parse(direccionIP);
            IPAddress mascaraRedRecibida = IPAddress.Parse(mascaraRed);
            IPAddress gatewayRecibido = IPAddress.Parse(gateway);

            bool resultado = false;

            if (!direccionIPConsola.Equals(direccionIPRecibida))
            {
                _LogEventos.MensajeInformacion("UDP", consola.DireccionMAC, $"Hay que modificar los parámetros de red por cambio de IP de {direccionIPConsola} a {direccionIP}", "0x005453");
                resultado = true;
            }
            if (!mascaraRedConsola.Equals(mascaraRedRecibida))
            {
                _LogEventos.MensajeInformacion("UDP", consola.DireccionMAC, $"Hay que modificar los parámetros de red por cambio en mascara de red de {mascaraRedConsola} a {mascaraRed}", "0x005452");
                resultado = true;
            }
            if (!gatewayConsola.Equals(gatewayRecibido))
            {
                _LogEventos.MensajeInformacion("UDP", consola.DireccionMAC, $"Hay que modificar los parámetros de red por cambio en gateway de {gatewayConsola} a {gateway}", "0x005451");
                resultado = true;
            }

            if (!resultado)
            {
                _LogEventos.MensajeInformacion("UDP", consola.DireccionMAC, "La configuración de red coincide con la configurada en la consola", "0x005450");
            }

            return resultado;
        }

        /// <summary>
        /// Gives every console that is in a UDP state and has no pending entry a deadline 4 seconds
        /// in the past, so the next ActualizarEstadoUDP treats it as expired and, in BUSCAR_UDP,
        /// sends the first request. Consoles that already have an entry keep their current
        /// deadline.
        /// </summary>
        public void RefrescarConsolasUDP(IConsolasRepository repoConsolas)
        {
            List<Consola> consolas = repoConsolas.GetAll();

            foreach(var consola in consolas)
            {
                if (_FechaMaxSiguienteMensaje.ContainsKey(consola.DireccionMAC.NormalizarDireccionMAC()))
                {
                    continue;
                }

                var estadoActual = consola.GetEstadoConexion();

                if (estadoActual != EstadoConexion.BUSCAR_UDP && estadoActual != EstadoConexion.SET_IP_UDP && estadoActual != EstadoConexion.RESET_UDP)
                {
                    continue;
                }

                //Forzando a que se produzca un timeout y se envíe la solicitud de los parámetros de red
                SetFechaMaxRespuestaConsola(consola.DireccionMAC, -4);
            }
        }

        private void SetFechaMaxRespuestaConsola(string mac, int segundosDesdeAhora)
        {
            // Keys are normalized so differently formatted spellings of one MAC share one entry; a
            // new send for the same MAC overwrites the earlier deadline.
            lock(_FechaMaxSiguienteMensaje)
            {
                _FechaMaxSiguienteMensaje[mac.NormalizarDireccionMAC()] = DateTime.Now.AddSeconds(segundosDesdeAhora);
            }
        }

        private void EliminarEntradaFechaMaxRespuestaConsola(string mac)
        {
            lock (_FechaMaxSiguienteMensaje)
            {
                if (_FechaMaxSiguienteMensaje.ContainsKey(mac.NormalizarDireccionMAC()))
                    _FechaMaxSiguienteMensaje.Remove(mac.NormalizarDireccionMAC());
            }
        }

        /// <summary>
        /// Devuelve los identificadores de consolas con timeout UDP en el envio del comando
        /// </summary>
        private List<string> ConsolasConTimeoutUDP()
        {
            // Returns a list built under the lock, so ActualizarEstadoUDP can change the
            // dictionary while iterating the result.
            lock (_FechaMaxSiguienteMensaje)
            {
                return _FechaMaxSiguienteMensaje.Where(x => x.Value < DateTime.Now)
                    .Select(x => x.Key).ToList();
            }
        }

        /// <summary>
        /// Recorre las consolas a la espera de los parámetros de red para enviarle un comando
        /// </summary>
        private void ActualizarEstadoUDP()
        {
            // Removals are collected and applied after the loop, through the locked helper.
            var listaMACAEliminar = new List<string>();

            foreach (var macConTimeout in ConsolasConTimeoutUDP())
            {
                try
                {
                    // A lookup or handling failure for one MAC is caught so the remaining expired
                    // consoles are still handled; its entry stays and is retried on the next
                    // cycle.
                    var consola = _RepoConsolas.GetByMACAdress(macConTimeout);

                    switch (consola.GetEstadoConexion())
                    {
                        // Resending the request also renews the deadline to 30 seconds.
                        case EstadoConexion.BUSCAR_UDP:
                            _LogEventos.MensajeDebug("UDP", consola.DireccionMAC, $"Timeout UDP. No se han recibido los parámetros de red de la consola con MAC {consola.DireccionMAC}", "0x0A0057");
                            UDPSolicitarParametrosRed(consola.IDRecurso, consola.DireccionMAC);
                            break;

                        case EstadoConexion.SET_IP_UDP:
                            _LogEventos.MensajeDebug("UDP", consola.DireccionMAC, $"Timeout UDP. No se ha recibido respuesta de la consola con MAC {consola.DireccionMAC} tras actualizarle la información de red", "0x0A0058");
                            // SET_IP_UDP and RESET_UDP only change state; the entry keeps its
                            // expired deadline, so on the next cycle the BUSCAR_UDP case sends a
                            // new request. Example: no 01 reply within 5 s sets BUSCAR_UDP in one
                            // cycle, and the next cycle sends a request with a 30 s deadline.
                            consola.SetEstadoConexion(EstadoConexion.BUSCAR_UDP);
                            break;

                        case EstadoConexion.RESET_UDP:
                            _LogEventos.MensajeDebug("UDP", consola.DireccionMAC, $"Tiempo de reset expirado. Se va a preguntar en la red por la consola con MAC {consola.DireccionMAC}", "0x0A0059");
                            consola.SetEstadoConexion(EstadoConexion.BUSCAR_UDP);
                            break;

                        default:
                            // Consoles no longer in a UDP state stop being tracked once their
                            // deadline expires.
                            listaMACAEliminar.Add(consola.DireccionMAC);
                            break;
                    }
                }
                catch (Exception)
                {
                }
            }

            foreach(var macAEliminar in listaMACAEliminar)
            {
                EliminarEntradaFechaMaxRespuestaConsola(macAEliminar);
            }
        }
    }
}
