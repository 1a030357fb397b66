/*
 * Talks to the switch over its own TCP connection using a small binary protocol, and stores each
 * call record it receives. Conectar opens the socket and runs the two-step start handshake. After
 * that, BucleComunicacion is called repeatedly: it reads what has arrived, passes it to
 * ProcesarMensaje, and sends a keep-alive when the last timed one is more than
 * _MaxSegundosEntreKeepAlive seconds old. ProcesarMensaje answers test requests, acknowledges
 * everything else and parses 772-character CDR frames at fixed offsets into GuardarLlamadaEnBD.
 * Every send and read uses the stream field that only Conectar sets, with ASCII conversion both
 * ways.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.IO;
using PAComun.Clases.ServicioTarificacionTelefonica;
using Servicio_TarificacionTelefonica.Properties;

namespace Servicio_TarificacionTelefonica
{
    public class CentralitaTelefonicaOXE : CentralitaTelefonica
    {

        /// <summary>
        /// Socket and its stream, created by Conectar and used by every send and read helper below.
        /// </summary>
        private TcpClient _Conexion;
        private NetworkStream stream;

        /// <summary>
        /// Time of the last keep-alive sent from Conectar or BucleComunicacion; keep-alives sent
        /// from ProcesarMensaje and EnviarACK do not update it.
        /// </summary>
        private DateTime _UltimoKeepAliveEnviado;
        private int _MaxSegundosEntreKeepAlive = 10;

        #region Funciones

        public override TipoCentralita GetTipoCentralita
        {
            get { return TipoCentralita.OXE; }
        }

        public override void Conectar(int tiempo)
        {
            _Conexion = new TcpClient();

            try
            {
                bool error;
                string mensaje = "";
                _Conexion.Connect(Configuracion.DireccionIP, Configuracion.PuertoIP);
                // ReadTimeout bounds each blocking Read to 500 ms, and the read helpers only call
                // Read while DataAvailable is true.
                stream = _Conexion.GetStream();

                //Tiempo de espera de lectura
                stream.ReadTimeout = 500;

                //Iniciar protocolo de comunicación
                //StartProtocol
                //<NUL><SOH>S

                mensaje += (char)0x00;
                mensaje += (char)0x01;
                mensaje += 'S';

                // Step one: after <NUL><SOH>S the switch must answer with exactly the three bytes
                // <NUL><SOH>P within 2000 ms. The suffixes 0x001 to 0x003 in the error text tell
                // which check failed.
                if (EnviarMensaje(mensaje))
                {
                    //ACK Protocol
                    //<NUL><SOH>P 
                    mensaje = LeerBuffer(3, 2000, out error);
                    if (error) throw new Exception(Resources.Centralitas_ErrorIniciandoElProtocoloDeComunicacionConLaCe_Etc + ": 0x001");
                    if (mensaje != "" + (char)0x00 + (char)0x01 + 'P')
                        throw new Exception(Resources.Centralitas_ErrorIniciandoElProtocoloDeComunicacionConLaCe_Etc + ": 0x002");
                }
                else
                    throw new Exception(Resources.Centralitas_ErrorIniciandoElProtocoloDeComunicacionConLaCe_Etc + ": 0x003");

                //Start Comunication
                //SC
                //<NUL><STX><NUL><NUL>
                mensaje = "";
                mensaje += (char)0x00;
                mensaje += (char)0x02;
                mensaje += (char)0x00;
                mensaje += (char)0x00;

                // Step two: <NUL><STX><NUL><NUL> must be answered with <ETX><EOT> within 2000 ms
                // (codes 0x004 to 0x006). Neither reply starts with <SOH><NUL> or <NUL><BS>, so
                // LeerBuffer's frame-length detection leaves the requested length alone.
                if (EnviarMensaje(mensaje))
                {
                    //<ETX><EOT>
                    mensaje = LeerBuffer(2, 2000, out error);
                    if (error) throw new Exception(Resources.Centralitas_ErrorIniciandoElProtocoloDeComunicacionConLaCe_Etc + ": 0x005");
                    if (mensaje != "" + (char)0x03 + (char)0x04)
                        throw new Exception(Resources.Centralitas_ErrorIniciandoElProtocoloDeComunicacionConLaCe_Etc + ": 0x006");
                }
                else
                    throw new Exception(Resources.Centralitas_ErrorIniciandoElProtocoloDeComunicacionConLaCe_Etc + ": 0x004");


                //Aqui acaba establecer comunicacion
                EnviarKeepAlive();
                // Starting the timer here is what lets BucleComunicacion decide when the next
                // keep-alive is due.
                _UltimoKeepAliveEnviado = DateTime.Now;
            }
            catch
            {
                // Any failure, including the handshake exceptions above, is rethrown unchanged to
                // the caller.
                throw;
            }
        }

        public override void Desconectar()
        {
            // Only a connected client is closed; its underlying socket is closed before the
            // TcpClient itself.
            if (_Conexion.Connected)
            {
                if (_Conexion.Client != null) _Conexion.Client.Close();
                _Conexion.Close();
            }
        }

        public override void BucleComunicacion()
        {
            bool error;
            // Reads everything currently available without waiting; an empty string just means
            // nothing arrived.
            string mensaje = LeerBuffer(out error);

            if (error) throw new Exception(Resources.Centralitas_ErrorLeyendoUnMensajeEnviadoDesdeLaCentralita);

            if (!string.IsNullOrEmpty(mensaje))
            {
                // The 0 or 1 result is not used here.
                ProcesarMensaje(mensaje);
            }


            //Si falta mucho por enviar keep alive
            if ((DateTime.Now - _UltimoKeepAliveEnviado).TotalSeconds > _MaxSegundosEntreKeepAlive)
            {
                // The test is strictly greater than the 10-second limit, so 10.5 s since the last
                // timed keep-alive triggers one and exactly 10 s does not.
                EnviarKeepAlive();
                _UltimoKeepAliveEnviado = DateTime.Now;
            }
        }

        public override int ProcesarMensaje(string mensaje)
        {
            // A test request is exactly 10 characters, <NUL><BS> plus TEST_REQ; it is answered
            // with TEST_RSP and is not acknowledged.
            if (mensaje == ((char)0x00).ToString() + (char)0x08 + "TEST_REQ") //TEST_REQ
            {
                if (EnviarKeepAlive()) return 1;
                return 0;
            }
            else
            {
                // Every other message is acknowledged before parsing, so frames rejected later
                // still get an ACK.
                EnviarACK();
                // A read longer than one frame is cut to start at the <SOH><NUL><STX><NUL>ED
                // marker and trimmed to 772 characters. Without the marker the text stays as read
                // and fails the length check below.
                if (mensaje.Length > 772)
                {
                    int pos_ed = mensaje.IndexOf(((char)0x01).ToString() + (char)0x00 + (char)0x02 + (char)0x00 + "ED");
                    if (pos_ed != -1)
                    {
                        mensaje = mensaje.Substring(pos_ed);
                        if (mensaje.Length > 772) mensaje = mensaje.Substring(0, 772);
                    }
                }

                // Text that is not exactly 772 characters, or that lacks the CDR header, is
                // dropped without a log and still returns 1.
                if (mensaje.Length == 772)
                {

                    CentralitaTelefonica.TipoLlamada tipoLlamada = CentralitaTelefonica.TipoLlamada.Entrante;
                    DateTime fechaHoraLlamada;
                    string extension, habitacion, extensionLlamante, centralita;
                    int duracion;
                    int pasos = 0;

                    int? conexion_hotel = null;

                    if (mensaje.Substring(0, 4) == string.Format("{0}{1}{2}{3}", (char)0x01, (char)0x00, (char)0x02, (char)0x00)) //CDR
                    {
                        string notificacion;
                        string cad_año, cad_mes, cad_dia, cad_hora, cad_min, cad_seg;

                        // Zero-based offsets in the 772-character frame: caller at 9 (29 wide),
                        // extension at 39 (29 wide), switch name at 69 (19 wide). The caller is
                        // passed to GuardarLlamadaEnBD in the argument slot where the other
                        // classes pass the external number.
                        int inicio = 0 + 9;
                        extensionLlamante = mensaje.Substring(inicio, 29).Trim();
                        inicio = 0 + 39;
                        // habitacion keeps the original extension even when the bed code below
                        // replaces extension.
                        habitacion = extension = mensaje.Substring(inicio, 29).Trim();

                        inicio = 0 + 69;
                        centralita = mensaje.Substring(inicio, 19).Trim();

                        inicio = 0 + 170;
                        // Two-character call type: 0 is outgoing, 14 transferred outgoing and 4
                        // incoming; any other value, or a non-number, is logged and not billed.
                        notificacion = mensaje.Substring(inicio, 2).Trim();
                        try
                        {
                            int tipo = int.Parse(notificacion);
                            if (tipo == 0)
                                tipoLlamada = CentralitaTelefonica.TipoLlamada.Saliente;
                            else if (tipo == 14)
                                tipoLlamada = CentralitaTelefonica.TipoLlamada.SalienteTransferida;
                            else if (tipo == 4)
                                tipoLlamada = CentralitaTelefonica.TipoLlamada.Entrante;
                            else
                            {
                                EnviarEventoLog(string.Format(Resources.Centralitas_LlamadaNoTarificableTipoDeLlamadaNoEsSaliente), false);
                                return 0;
                            }
                        }
                        catch
                        {
                            EnviarEventoLog(string.Format(Resources.Centralitas_LlamadaNoTarificableNoSePuedeDeterminarElTipoD_Etc), false);
                            return 0;
                        }

                        inicio = 0 + 190;
                        // Steps are five characters at 190; a blank field means zero.
                        notificacion = mensaje.Substring(inicio, 5).Trim();
                        try
                        {
                            if (string.IsNullOrEmpty(notificacion))
                                pasos = 0;
                            else
                                pasos = int.Parse(notificacion);
                        }
                        catch
                        {
                            EnviarEventoLog(Resources.Centralitas_NoSeHaPodidoLeerElNpmeroDePasos, false);
                            return 0;
                        }
                        inicio = 0 + 205;
                        // Duration is ten characters at 205, parsed as a whole number and passed
                        // on unchanged.
                        notificacion = mensaje.Substring(inicio, 10).Trim();
                        try
                        {
                            duracion = int.Parse(notificacion);
                        }
                        catch
                        {
                            EnviarEventoLog(Resources.Centralitas_NoSePuedeDeterminarLaDuracionDeLaLlamada, false);
                            return 0;
                        }


                        //Comprobacion cama
                        inicio = 0 + 230;
                        // A '1' at 230 means a 16-character business code follows at 231, used
                        // only for calls not classed as incoming. Parse failures here are only
                        // logged, so the call is still saved with what was set before the failure,
                        // for example a replaced extension but a null conexion_hotel.
                        notificacion = mensaje.Substring(inicio, 1);

                        try
                        {
                            if (int.Parse(notificacion) == 1)
                            {
                                if (tipoLlamada != CentralitaTelefonica.TipoLlamada.Entrante)
                                {
                                    inicio = 0 + 231;
                                    notificacion = mensaje.Substring(inicio, 16).Trim();
                                    // With CamaCodigo the whole code is the number; otherwise its
                                    // first TamañoExtensionesHabitacion characters become the
                                    // extension and the rest the number.
                                    if (Configuracion.CodigoNegocio == TipoCodigoNegocio.CamaCodigo)
                                    {
                                        conexion_hotel = int.Parse(notificacion);
                                    }
                                    else
                                    {
                                        extension = notificacion.Substring(0, TamañoExtensionesHabitacion);
                                        conexion_hotel = int.Parse(notificacion.Substring(TamañoExtensionesHabitacion));
                                    }
                                }
                            }
                        }
                        catch
                        {
                            EnviarEventoLog(Resources.Centralitas_ErrorLeyendoLaCamaSeAsignaraLaLlamadaALaCama1, false);
                        }

                        // Encontrar fecha y hora de la llamada
                        inicio = 0 + 445;
                        try
                        {
                            // Timestamp at 445: yyyymmdd in eight characters, then hour, minute
                            // and second at 454, 457 and 460, each preceded by a separator
                            // character that is not checked.
                            cad_año = mensaje.Substring(inicio, 4);
                            cad_mes = mensaje.Substring(inicio + 4, 2);
                            cad_dia = mensaje.Substring(inicio + 6, 2);
                            cad_hora = mensaje.Substring(inicio + 9, 2);
                            cad_min = mensaje.Substring(inicio + 12, 2);
                            cad_seg = mensaje.Substring(inicio + 15, 2);
                            fechaHoraLlamada = new DateTime(int.Parse(cad_año), int.Parse(cad_mes), int.Parse(cad_dia), int.Parse(cad_hora), int.Parse(cad_min), int.Parse(cad_seg));
                        }
                        catch
                        {
                            EnviarEventoLog(string.Format(Resources.Centralitas_LlamadaNoTarificableNoSePuedeEstablecerLaHoraD_Etc), false);
                            return 0;
                        }

                        //Ya tenemos todos los datos iremos a guardarlos
                        if (!GuardarLlamadaEnBD(tipoLlamada, extensionLlamante, fechaHoraLlamada, duracion, pasos,
                            extension, habitacion, centralita, conexion_hotel))
                            return 0;
                    }
                }

                // Reached both for saved records and for ignored frames.
                return 1;
            }
        }
        #endregion Funciones

        #region MyProtocols

        // Envía la respuesta al test de conexión (keep alive)
        private bool EnviarKeepAlive()
        {
            // The reply <NUL><BS>TEST_RSP has the same 10-character shape as the request it
            // answers.
            string mensaje = "";

            mensaje += (char)0x00;
            mensaje += (char)0x08;
            mensaje += "TEST_RSP";

            return EnviarMensaje(mensaje);
        }

        // Envía el ACK de un mensaje recibido
        private bool EnviarACK()
        {
            // ACK frame <NUL><STX><NUL><ETX>, followed by a keep-alive; the result reflects only
            // the ACK send, not the keep-alive.
            string mensaje = "";

            mensaje += (char)0x00;
            mensaje += (char)0x02;
            mensaje += (char)0x00;
            mensaje += (char)0x03;
            if (EnviarMensaje(mensaje))
            {
                EnviarKeepAlive();
                return true;
            }

            return false;
        }

        /// Envia un mensaje por el stream
        private bool EnviarMensaje(string mensaje)
        {
            // GetBytes replaces this 1024-byte array, so a message of any length is sent whole;
            // characters above 0x7F have no ASCII code and are encoded as '?'.
            Byte[] sendBytes = new Byte[1024];

            try
            {
                // Translate the passed message into ASCII and store it as a Byte array.
                sendBytes = System.Text.Encoding.ASCII.GetBytes(mensaje.ToString());

                // Enviamos el mensaje al medio de comunicacion
                stream.Write(sendBytes, 0, sendBytes.Length);
                stream.Flush();

                return true;
            }
            catch
            {
                // Any write failure, such as a closed stream, is reported as false rather than
                // thrown.
                return false;
            }
        }

        /// Lee lo que hay en la cola del buffer informando si se ha producido un error al leer o no
        private string LeerBuffer(out bool error)
        {
            // -1 means no expected length: read all that is available unless a frame header sets
            // one.
            return LeerBuffer(-1, out error);
        }

        /// Lee lo que hay en la cola del buffer informando de si se ha producido un error al leer o no
        private string LeerBuffer(int longitud, out bool error)
        {
            //Leemos del stream el dataOutput
            Byte[] bloque = new Byte[1024];
            // Reads only while DataAvailable is true, so it never waits for data that has not
            // arrived; the result may be shorter than requested.
            string res = "";

            error = false;

            try
            {
                if (stream.CanRead)
                {
                    int bytes = 0;
                    // Read the buffer
                    while (stream.DataAvailable) //Mientras queden datos que leer
                    {
                        int longitudlectura;
                        // With a known length, each Read asks only for the bytes still missing,
                        // capped at the 1024-byte block, so it does not consume the start of the
                        // next frame.
                        if (longitud == -1) longitudlectura = bloque.Length;
                        else
                        {
                            longitudlectura = longitud - res.Length;
                            if (longitudlectura > bloque.Length) longitudlectura = bloque.Length;
                        }

                        bytes = stream.Read(bloque, 0, longitudlectura);
                        if (bytes > 0)
                        {
                            res += System.Text.Encoding.ASCII.GetString(bloque, 0, bytes);
                            // Once more than two characters are in, the header sets the expected
                            // size and replaces the caller's value. <SOH><NUL> starts a
                            // 772-character CDR frame, and <NUL><BS> a 10-character test message.
                            if ((res.Length > 2) && (res.Substring(0, 2) == ((char)0x01).ToString() + (char)0x00))
                            {
                                longitud = 772;
                            }
                            else if ((res.Length > 2) && (res.Substring(0, 2) == (char)0x00 + ((char)0x08).ToString()))
                            {
                                longitud = 10;
                            }
                            // Stops as soon as the expected length is reached, leaving anything
                            // after it in the stream for the next call.
                            if (res.Length == longitud) break;
                        }
                    }

                    // error is set only when a length was expected and not matched; with -1, a
                    // partial or empty read is not an error.
                    if (longitud != -1) error = (res.Length != longitud);
                    else error = false;
                }
                else
                {
                    // A stream that cannot be read counts as an error, and the text read so far
                    // (empty here) is returned.
                    error = true;
                }
                return res;
            }
            catch (IOException)//Sino es posible leer arriba lanza una excepción //Un IOException es si no existe la conexión al stream o que el objeto esté cerrado
            {
                // An IOException, such as a read timeout or a closed connection, reports an error
                // and discards anything already read in this call.
                error = true;
                return "";
            }
        }

        /// Lee una cantidad con una duracion de tiempo máxima dada (timeout)
        private string LeerBuffer(int longitud, int timeout, out bool error)
        {
            // Calls the two-argument reader repeatedly, each time for the bytes still missing,
            // until the total is reached or timeout milliseconds have passed. Expecting 3 with 2
            // already read, the next pass asks for 1.
            string res = "";
            DateTime antes = DateTime.Now;
            TimeSpan total;
            do
            {
                res += LeerBuffer(longitud - res.Length, out error);
                if (res.Length >= longitud) break;
                total = DateTime.Now - antes;
            } while (total.TotalMilliseconds <= timeout);

            // The final flag ignores the inner calls' flags and is true exactly when the collected
            // length differs from the request. The timer is checked only after a read, so at least
            // one read is always attempted.
            error = (longitud != res.Length);

            return res;
        }

        #endregion MyProtocols
    }
}
