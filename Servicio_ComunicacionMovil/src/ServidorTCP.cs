/*
 * Runs the TCP endpoint the mobile app talks to. IniciarServidor binds a listener on every local
 * address and starts a thread that checks for pending connections every two seconds. Each accepted
 * socket is wrapped in a Conexion, admitted or rejected by the static
 * Servicio_ComunicacionMovil.ConectarCliente, and then served by its own thread. That thread
 * decodes UTF-8 text, splits it on MessageDelimiter and dispatches each JSON Envelope by
 * MessageType, mostly to RestAlarmsServices. Replies go out through EnviarMensaje. Closing an
 * admitted client is left to subscribers of Evento_DesconectarCliente, which every failure and
 * end-of-session path raises; the static ClientesConectados list is shared with
 * Servicio_ComunicacionMovil.
 */
using BD;
using PGNucleo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using System.Net;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using Servicio_ComunicacionMovil.Models;
using System.Data;
using Servicio_ComunicacionMovil.Properties;

namespace Servicio_ComunicacionMovil
{
    public class ServidorTCP
    {
        /// <summary>
        /// Frame terminator in both directions: EnviarMensaje appends it to every serialized
        /// object, and ProcesarMensajes cuts the incoming text at each occurrence, so a JSON
        /// payload must not contain it.
        /// </summary>
        public static string MessageDelimiter = "<EOF>";
        private readonly Servicio_ComunicacionMovil Servicio;
        private bool _Iniciado = false, _Finalizar = false;

        /// <summary>
        /// Only an initial value; IniciarServidor overwrites it with its argument before binding.
        /// </summary>
        private int _PuertoEscucha = 59999;
        private TcpListener _ServidorTCP = null;
        private Thread _ThreadEscucha = null;
        /// <summary>
        /// Bytes read per NetworkStream.Read call; a message longer than this arrives over several
        /// reads and is reassembled in ProcesarMensajes.
        /// </summary>
        private const int MSG_BUFFER_SIZE = 10000;
        private EnviadorMensajesTCP _EnviadorMensajes = new EnviadorMensajesTCP();
        /// <summary>
        /// Passed to Conexion.UpdateTimeout when a client is admitted and again before every read,
        /// so each chunk of received data renews the window.
        /// </summary>
        private const int CLIENTS_TIMEOUT = 30; // Segundos sin mensajes -> desconexión del cliente
        /// <summary>
        /// Milliseconds the listener thread sleeps when no connection is pending, which also bounds
        /// how long it takes to notice _Finalizar.
        /// </summary>
        private readonly int T_CHECK_NEW_CONNECTIONS = 2000; // Cada 2 segundos
        public event ClienteConectadoHandler ClienteConectado;
        public event Delegate_MensajeEnviadoFallido MensajeEnviadoFallido;
        public event Delegate_ClienteDesconectado ClienteDesconectado;
        public event Delegate_DesconectarCliente Evento_DesconectarCliente;
        public event Delegate_ConexionRechazada ConexionRechazada;

        public delegate void ClienteConectadoHandler(Conexion conexion);
        public delegate void Delegate_DesconectarCliente(Conexion conexion);

        public delegate void Delegate_ClienteDesconectado(Conexion conexion);
        public delegate void Delegate_ConexionRechazada(string ip);

        public delegate void Delegate_MensajeEnviadoFallido(Conexion direccion, string mensaje, Exception ex);

        public ServidorTCP(Servicio_ComunicacionMovil scm)
        {
            // Send failures reported by the sender object are re-raised through this class's own
            // MensajeEnviadoFallido event.
            _EnviadorMensajes.MensajeEnviadoFallido += _EnviadorMensajes_MensajeEnviadoFallido;
            Servicio = scm;
        }

        /// <summary>
        /// Detects a dropped peer without consuming data. Poll with a zero timeout returns true
        /// when data is readable or the connection has been closed or reset; a one-byte Peek that
        /// returns 0 then means the peer closed in an orderly way, while any byte means it is still
        /// alive. Any exception, such as a reset, is reported as disconnected.
        /// </summary>
        public static bool IsConnected(TcpClient cliente)
        {
            try
            {
                if (cliente != null && cliente.Client != null && cliente.Client.Connected)
                {
                    if (cliente.Client.Poll(0, SelectMode.SelectRead))
                    {
                        byte[] buff = new byte[1];
                        if (cliente.Client.Receive(buff, SocketFlags.Peek) == 0)
                        {
                            // Client disconnected  
                            return false;
                        }
                        else
                        {
                            return true;
                        }

                    }

                    // Nothing readable and no close signalled: the socket is treated as still
                    // connected.
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }


        }

        private void _EnviadorMensajes_MensajeEnviadoFallido(Conexion direccion, string mensaje, Exception ex)
        {
            if (MensajeEnviadoFallido != null)
                MensajeEnviadoFallido.Invoke(direccion, mensaje, ex);
        }

        /// <summary>
        /// Calling this while already running first stops the previous listener and disconnects its
        /// clients, then starts again on the new port.
        /// </summary>
        public void IniciarServidor(int puertoEscucha)
        {
            _PuertoEscucha = puertoEscucha;

            if (_Iniciado) FinalizarServidor();

            _ServidorTCP = new TcpListener(IPAddress.Any, _PuertoEscucha);
            _ServidorTCP.Start();

            _ThreadEscucha = new Thread(EscucharClientes_Thread);
            _ThreadEscucha.Name = "Servidor_Escucha_Conexiones";
            _ThreadEscucha.Start();

            _Iniciado = true;
        }

        /// <summary>
        /// Stops the listener thread and all clients. The listener may be sleeping for up to two
        /// seconds, so after a 50 ms join it is aborted if still alive.
        /// </summary>
        public void FinalizarServidor()
        {
            if (!_Iniciado) return;
            _Finalizar = true;

            _ThreadEscucha.Join(50);

            if (_ThreadEscucha.IsAlive)
            {
                _ThreadEscucha.Abort();
            }
            _ThreadEscucha = null;

            // Desconectamos a los clientes
            while (Servicio_ComunicacionMovil.ClientesConectados.Count > 0)
            {
                Conexion c = Servicio_ComunicacionMovil.ClientesConectados.First();
                Servicio_ComunicacionMovil.EscribirLog(c.IP + " - Finalizar Servidor (desconecta clientes)");
                Evento_DesconectarCliente.Invoke(c);
            }

            _ServidorTCP.Stop();

            // Both flags are reset so IniciarServidor can be called again; the listener thread
            // also clears _Finalizar when it exits.
            _Finalizar = false;
            _Iniciado = false;

            _ServidorTCP = null;
        }

        public bool ConectadoCon(Conexion c)
        {
            if (c == null || c.ClienteTCP == null) return false;
            return IsConnected(c.ClienteTCP);
        }

        /// <summary>
        /// Locks on the instance so messages from the listener, client threads and the service
        /// never interleave on a socket. Returns silently for a null or already dropped connection.
        /// </summary>
        public void EnviarMensaje(Conexion client, object elementoAEnviar)
        {
            lock(this)
            {
                if (client == null)
                    return;

                if (!ConectadoCon(client))
                {
                    return;
                }

                // Placeholder so the failure event still carries some text if serialization itself
                // throws.
                String json = "Error EnviarMensaje";
                TcpClient destino = ClienteDeDireccion(client);
                try
                {
                    json = JsonConvert.SerializeObject(elementoAEnviar) + MessageDelimiter;
                    _EnviadorMensajes.EnviarMensajePorClienteTCP(destino, json);
                }
                catch (Exception ex)
                {
                    if (MensajeEnviadoFallido != null)
                        MensajeEnviadoFallido.Invoke(client, json, ex);

                    Servicio_ComunicacionMovil.EscribirLog(client.IP + " - ServidorTCP.EnviarMensaje fallido (desconexión)");

                    Evento_DesconectarCliente.Invoke(client);
                }
            }
        }

        /// <summary>
        /// Returns the socket only while the connection is still in the shared list, taken under
        /// that list's lock; otherwise null is passed to the sender.
        /// </summary>
        private TcpClient ClienteDeDireccion(Conexion direccion)
        {
            TcpClient destino = null;
            lock (Servicio_ComunicacionMovil.ClientesConectados)
            {
                if (Servicio_ComunicacionMovil.ClientesConectados.Contains(direccion))
                {
                    destino = Servicio_ComunicacionMovil.ClientesConectados.Find(x => x == direccion).ClienteTCP;
                }

            }
            return destino;
        }

        /// <summary>
        /// Accept loop: polls Pending instead of blocking in AcceptTcpClient so the _Finalizar flag
        /// can be checked between waits.
        /// </summary>
        private void EscucharClientes_Thread()
        {
            while (true)
            {
                if(_Finalizar)
                {
                    _Finalizar = false;
                    return;
                }

                if (!_ServidorTCP.Pending())
                {
                    Thread.Sleep(T_CHECK_NEW_CONNECTIONS);
                    continue;
                }

                TcpClient cliente = _ServidorTCP.AcceptTcpClient();
                Conexion c = new Conexion(cliente, null);
                Servicio.InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.INFO, "", "", "", c.IP, Resources.Conexion_RecibidaPeticion);
                c.Thread = new Thread(AtenderCliente_Thread);
                c.Thread.Name = "Servidor_ClienteConectado_" + c.ToString();

                Servicio_ComunicacionMovil.EscribirLog(c.IP + " - CONEXIÓN - INTENTO CONEXION DE CLIENTE");

                // Admission is decided by the service; a rejected socket is closed here at once
                // and never gets a client thread.
                if (Servicio_ComunicacionMovil.ConectarCliente(c))
                {
                    Servicio_ComunicacionMovil.EscribirLog(c.IP + " - CONEXIÓN - CLIENTE CONECTADO CON ÉXITO");
                    Servicio.InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.DEBUG, "", "", "", c.IP, Resources.Conexion_LicenciaValidada);
                }
                else
                {
                    Servicio_ComunicacionMovil.EscribirLog(c.IP + " - CONEXIÓN - INTENTO DE CONEXIÓN FALLIDO");

                    Servicio.InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.ERROR, "", "", "", c.IP, Resources.Conexion_RechazadaLicenciaSuperada);
                    ConexionRechazada?.Invoke(c.IP);
                    c.ClienteTCP.Close();
                    continue;
                }
                try
                {
                    // The timeout is set before the thread starts so a client that never sends
                    // anything still has a deadline.
                    c.UpdateTimeout(CLIENTS_TIMEOUT);
                    c.Thread.Start(c);
                }
                catch (Exception ex)
                {
                    Servicio.InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.ERROR, "" + c.DispositivoIDRecurso, c.DispositivoID, "", c.IP, Resources.Conexion_DesconectandoError + ex.Message);
                    Servicio_ComunicacionMovil.EscribirLog(c.IP + " - EscucharClientes_Thread catch exception update timeout");
                    Servicio_ComunicacionMovil.EscribirLog("      - Exception: " + ex.Message);

                    // If starting the thread fails, the connection is already admitted, so it is
                    // handed to the disconnect subscribers to be released.
                    Evento_DesconectarCliente?.Invoke(c);
                }
            }
        }


        /// <summary>
        /// Entry point of each client thread; the finally block raises the disconnect event whether
        /// processing ended normally, by exception or by abort.
        /// </summary>
        private void AtenderCliente_Thread(Object clienteParam)
        {
            Conexion cliente = (Conexion)clienteParam;
            try
            {
                ProcesarMensajes(cliente);
            }
            catch (ThreadAbortException abortException)
            {
                Servicio_ComunicacionMovil.EscribirLog(cliente.IP + "        Exception: " + abortException.ToString());
                return;
            }
            catch (Exception ex)
            {
                Servicio_ComunicacionMovil.EscribirLog(cliente.IP + " - AtenderCliente_Thread -> Exception (generic)");
                Servicio_ComunicacionMovil.EscribirLog(cliente.IP + "        Exception: " + ex.ToString());
                Servicio.InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.ERROR, "", "", "", "", Resources.Conexion_DesconectandoError + ex.Message);
            }
            finally
            {
                Servicio_ComunicacionMovil.EscribirLog(cliente.IP + " - AtenderCliente_Thread -> Finally");
                Evento_DesconectarCliente?.Invoke(cliente);
            }
        }

        /// <summary>
        /// Reads until the connection is marked Desconectar or IsConnected reports it dropped,
        /// sleeping 10 ms between polls. The Decoder keeps state across reads, so a multi-byte
        /// UTF-8 character split between two reads is still decoded correctly. Text accumulates in
        /// buffer_string and is consumed one delimited message at a time.
        /// </summary>
        private void ProcesarMensajes(Conexion cliente)
        {
            NetworkStream networkStream = cliente.ClienteTCP.GetStream();
            networkStream.ReadTimeout = 5000;
            byte[] buffer = new byte[MSG_BUFFER_SIZE];
            int msgLength = 0;
            int startIndex = 0;
            StringBuilder buffer_string = new StringBuilder();
            Decoder decoder = Encoding.UTF8.GetDecoder();
            char[] chars = new char[Encoding.UTF8.GetMaxCharCount(MSG_BUFFER_SIZE)];
            string msg = "";

            while (!cliente.Desconectar && IsConnected(cliente.ClienteTCP))
            {
                if (networkStream.CanRead)
                {
                    while (!cliente.Desconectar && networkStream.DataAvailable)
                    {
                        cliente.UpdateTimeout(CLIENTS_TIMEOUT);

                        msgLength = networkStream.Read(buffer, 0, MSG_BUFFER_SIZE);
                        // A zero-byte read means the stream was closed; the outer loop then exits
                        // once IsConnected reports it.
                        if (msgLength == 0)
                        {
                            break;
                        }

                        int charCount = decoder.GetChars(buffer, 0, msgLength, chars, 0);
                        buffer_string.Append(chars, 0, charCount);

                        // Several messages may arrive in one read. For example "A<EOF>B<EOF>C"
                        // yields A and B, leaving C in the buffer until its delimiter arrives.
                        while(!cliente.Desconectar)
                        {
                            startIndex = buffer_string.ToString().IndexOf(MessageDelimiter);
                            if (startIndex < 0)
                                break;

                            msg += buffer_string.ToString().Substring(0, startIndex);
                            buffer_string.Remove(0, startIndex + MessageDelimiter.Length);
                            // Back-to-back delimiters give an empty segment, which is dropped
                            // rather than dispatched.
                            if(msg.Length != 0)
                            {
                                ServidorTCP_MensajeRecibido(cliente, msg);
                                msg = "";
                            }
                        }
                    }
                }

                Thread.Sleep(10);
            }

        }

        /// <summary>
        /// Dispatches one decoded message. A new RestAlarmsServices is created per message. Every
        /// type except id-request, ping and logout runs its handler only when CheckAuthentication
        /// returns false; unknown types are ignored.
        /// </summary>
        private void ServidorTCP_MensajeRecibido(Conexion cliente, string mensaje)
        {
            Envelope msgObj = JsonConvert.DeserializeObject<Envelope>(mensaje);
            RestAlarmsServices rest = new RestAlarmsServices();
            switch (msgObj.MessageType)
            {
                // Binds the socket to a registered device: the device's DireccionTCP points to
                // this connection, and its resource ID, SIP port and room are stored on the
                // connection and device so later messages can find the device by
                // DispositivoIDRecurso.
                case "id-request":
                    {
                        IDRequest msgID = IDRequest.FromJson(msgObj.Content);


                        Dispositivo dispositivo = Servicio.GetDispositivo(d => d.Identificador == msgID.DeviceID);
                        if (dispositivo != null)
                        {
                            dispositivo.DireccionTCP = cliente;
                            cliente.DispositivoID = msgID.DeviceID;
                            cliente.DispositivoIDRecurso = dispositivo.IDRecurso;
                            PGLog.LogInfo("El sipPort es " + msgID.SipPort);
                            cliente.SipPort = msgID.SipPort;

                            dispositivo.PuertoP2P = msgID.SipPort;

                            cliente.RoomID = msgID.RoomID;


                            Envelope response = new Envelope("id-response", new IDResponse("success").ToJson());
                            EnviarMensaje(cliente, response);

                            // Subscribers and pending alarm state are notified only after the
                            // success reply is sent, so the app receives id-response first.
                            ClienteConectado?.Invoke(cliente);
                            Servicio.NotificarEstadoAvisosDispositivo(dispositivo);
                        }
                        else
                        {
                            // Unknown device identifier: the app is told device-not-registered and
                            // the connection is handed over for disconnection.
                            Envelope response = new Envelope("id-response", new IDResponse("device-not-registered").ToJson());
                            EnviarMensaje(cliente, response);
                            Servicio.InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.ERROR, "", "", "", "", Resources.Conexion_DesconectandoIntentoConexionNoRegistrado);
                            Servicio_ComunicacionMovil.EscribirLog(cliente.IP + " - ServidorTCP_MensajeRecibido dispositivo no registrado, rechazada conexión");
                            Evento_DesconectarCliente?.Invoke(cliente);
                        }
                    }
                    break;
                case "login-request":
                    {
                        // The PIN in Pass is checked by Servicio.Login for the device bound
                        // earlier by id-request. If no worker matches, user stays null and the
                        // reply content is the JSON literal null.
                        if (!CheckAuthentication(cliente))
                        {
                            Credentials creds = JsonConvert.DeserializeObject<Credentials>(msgObj.Content);
                            Envelope response = new Envelope("login-response");

                            Dispositivo dispositivo = Servicio.GetDispositivo(d => d.IDRecurso == cliente.DispositivoIDRecurso);
                            var personal = (dispositivo != null) ? Servicio.Login(dispositivo, creds.Pass) : null;
                            User user = (personal == null) ? null : Servicio.ObtenerModeloRespuestaUsuario(personal?.ID ?? 0, personal?.Nombre ?? "", personal.IdTipoPersonal, personal.PuedeCodificarAlarmas, personal.PuedeAtenderAlarmasMedico, personal.PuedeCodificarTareas, personal.PuedeSeleccionarPacientes, personal.PuedeVerHabitacionEnSeleccionPacientes);
                            if (personal != null)
                            {
                                Servicio.InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.INFO, dispositivo.IDRecurso + "", dispositivo.Identificador, dispositivo.Nombre, dispositivo.DireccionTCP.IP, "Enviando " + user.ActionReasons.Where(x => x.AsignadoParaAlarmas).Count() + " motivos de codificación de alarmas");
                                Servicio.InterfazMensajeTexto(FServicio_ComunicacionMovil.TipoEntradaLog.INFO, dispositivo.IDRecurso + "", dispositivo.Identificador, dispositivo.Nombre, dispositivo.DireccionTCP.IP, "Enviando " + user.ActionReasons.Where(x => x.AsignadoParaTareas).Count() + " motivos de codificación de tareas");
                            }
                            response.Content = JsonConvert.SerializeObject(user);
                            EnviarMensaje(cliente, response);
                            Servicio.NotificarEstadoAvisosDispositivo(dispositivo);
                            // Each login also resends presence information through a fresh data
                            // context that is disposed once the call returns.
                            using (BDDataContext db = new BDDataContext())
                            {
                                Servicio.EnviarPresenciasEnTiempoMaximoParaAtenderTareas(db);
                            }
                        }

                    }
                    break;
                case "ping":
                    {
                        // Ping only runs the authentication check, which may send a reply;
                        // receiving it has already renewed the timeout in ProcesarMensajes.
                        CheckAuthentication(cliente);
                    }
                    break;
                case "logout":
                    {
                        try
                        {
                            // The device must match both the identifier in the envelope and the
                            // one bound to this connection; any error during logout is swallowed.
                            Dispositivo dispositivo = Servicio.GetDispositivo(d => d.Identificador == msgObj.Id && d.IDRecurso == cliente.DispositivoIDRecurso);
                            if (dispositivo != null)
                            {
                                Servicio.Logout(dispositivo);
                            }
                        }
                        catch (Exception)
                        {

                        }

                    }
                    break;
                case "alert-action":
                    {
                        if (!CheckAuthentication(cliente))
                        {
                            // The content is parsed into the model and serialized again before
                            // being handed to the REST-style handler, which expects a JSON string.
                            Models.ActionAlert action = Models.ActionAlert.FromJson(msgObj.Content);

                            Dispositivo dispositivo = Servicio.GetDispositivo(d => d.IDRecurso == cliente.DispositivoIDRecurso);
                            rest.UpdateAlertAction(dispositivo, msgObj.Id, action.ToJson());
                        }
                    }
                    break;
                case "alert-status":
                    {
                        if (!CheckAuthentication(cliente))
                        {
                            Models.StatusEvent status = Models.StatusEvent.FromJson(msgObj.Content);

                            Dispositivo dispositivo = Servicio.GetDispositivo(d => d.IDRecurso == cliente.DispositivoIDRecurso);
                            rest.UpdateAlertStatus(dispositivo, msgObj.Id, status.ToJson());
                        }
                    }
                    break;
                case "task-action":
                    {
                        if (!CheckAuthentication(cliente))
                        {
                            Models.ActionTask action = Models.ActionTask.FromJson(msgObj.Content);
                            Dispositivo dispositivo = Servicio.GetDispositivo(d => d.IDRecurso == cliente.DispositivoIDRecurso);
                            rest.UpdateTaskAction(dispositivo, msgObj.Id, action.ToJson());
                        }
                    }
                    break;

                case "task-status":
                    {
                        if (!CheckAuthentication(cliente))
                        {
                            Models.StatusEvent status = Models.StatusEvent.FromJson(msgObj.Content);

                            Dispositivo dispositivo = Servicio.GetDispositivo(d => d.IDRecurso == cliente.DispositivoIDRecurso);
                            rest.UpdateTaskStatus(dispositivo, msgObj.Id, status.ToJson());
                        }
                    }
                    break;
                case "history-request":
                    {
                        if (!CheckAuthentication(cliente))
                        {
                            Models.HistoryRequest r = Models.HistoryRequest.FromJson(msgObj.Content);
                            Envelope response = new Envelope("history-response");
                            // Numeric filters are passed as strings to match the handler's
                            // signature; the device is identified by the ID stored at id-request.
                            response.Content = rest.GetItemsHistory(cliente.DispositivoID, r.StartDate, r.EndDate, r.ItemType, r.RoomID.ToString(), r.Lang, r.Type, r.MedicalStaffID.ToString(), r.PatientID.ToString(), r.Page.ToString(), r.PageSize.ToString());
                            EnviarMensaje(cliente, response);
                        }
                    }
                    break;

                case "patient-info":
                    {
                        if (!CheckAuthentication(cliente))
                        {
                            Models.Person p = Models.Person.FromJson(msgObj.Content);
                            Envelope response = new Envelope("patient-response");
                            response.Content = rest.GetPatientInfo(p.Id);
                            EnviarMensaje(cliente, response);
                        }
                    }
                    break;
                case "patients":
                    {
                        if (!CheckAuthentication(cliente))
                        {
                            Envelope response = new Envelope("patients-response");
                            response.Content = rest.GetPatients();
                            EnviarMensaje(cliente, response);
                        }
                    }
                    break;
                default:
                    break;

            }
        }

        /// <summary>
        /// Sends an id-response with not-authenticated and returns true when the connection's
        /// IsAuthenticated flag is set; otherwise it sends nothing and returns false.
        /// </summary>
        private bool CheckAuthentication(Conexion cliente)
        {
            bool res = false;
            if (cliente.IsAuthenticated)
            {
                EnviarMensaje(cliente, new Envelope("id-response", new IDResponse("not-authenticated").ToJson()));
                res = true;
            }

            return res;
        }
    }
}
