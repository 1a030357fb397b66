/*
 * Converts between the console's text protocol and typed message objects. Each outgoing message
 * derives from MensajeAConsola: the subclass builds a plain frame in GetMensajeATexto (a
 * four-letter action code followed by fixed-width fields), and GetMensaje passes that frame
 * through ConvertirTextoAMensaje, which replaces accented letters and ñ with backslash escapes.
 * Incoming frames go through the static GetMensaje. It upper-cases the first four characters as
 * the action, unescapes the rest with ConvertirMensajeATexto and builds the matching
 * MensajeRecibido subclass. A frame that is short, unknown or fails to parse comes back as a
 * MensajeRecibidoError holding the raw frame, so callers get an object rather than an exception.
 */
using System;

namespace Servicio_IntegracionConsola
{
    public class Mensajes
    {
        #region Métodos privados

        /// <summary>
        /// Reverses ConvertirTextoAMensaje. A backslash starts an escape: the digit 1, 2 or 3
        /// selects the acute, grave or diaeresis accent and the next letter picks the vowel, while
        /// n and N stand for ñ and Ñ. For example, the escaped Jos\1e becomes José. An unknown
        /// escape adds nothing: a backslash plus an unlisted character, or \1 plus a non-vowel, is
        /// dropped. A backslash at the very end, or \1 with nothing after it, reads past the string
        /// and throws, and GetMensaje catches that.
        /// </summary>
        protected static string ConvertirMensajeATexto(string mensaje)
        {
            string salida = "";

            // The loop body also advances x past the escape characters, so one iteration may
            // consume one, two or three characters.
            for (int x = 0; x < mensaje.Length; x++)
            {
                if (mensaje[x] == '\\')
                {
                    x++;
                    switch (mensaje[x])
                    {
                        case '1':
                            x++;
                            switch (mensaje[x])
                            {
                                case 'a':
                                    salida += "á";
                                    break;
                                case 'e':
                                    salida += "é";
                                    break;
                                case 'i':
                                    salida += "í";
                                    break;
                                case 'o':
                                    salida += "ó";
                                    break;
                                case 'u':
                                    salida += "ú";
                                    break;
                                case 'A':
                                    salida += "Á";
                                    break;
                                case 'E':
                                    salida += "É";
                                    break;
                                case 'I':
                                    salida += "Í";
                                    break;
                                case 'O':
                                    salida += "Ó";
                                    break;
                                case 'U':
                                    salida += "Ú";
                                    break;
                            }
                            break;

                        case '2':
                            x++;
                            switch (mensaje[x])
                            {
                                case 'a':
                                    salida += "à";
                                    break;
                                case 'e':
                                    salida += "è";
                                    break;
                                case 'i':
                                    salida += "ì";
                                    break;
                                case 'o':
                                    salida += "ò";
                                    break;
                                case 'u':
                                    salida += "ù";
                                    break;
                                case 'A':
                                    salida += "À";
                                    break;
                                case 'E':
                                    salida += "È";
                                    break;
                                case 'I':
                                    salida += "Ì";
                                    break;
                                case 'O':
                                    salida += "Ò";
                                    break;
                                case 'U':
                                    salida += "Ù";
                                    break;
                            }
                            break;
                        case '3':
                            x++;
                            switch (mensaje[x])
                            {
                                case 'a':
                                    salida += "ä";
                                    break;
                                case 'e':
                                    salida += "ë";
                                    break;
                                case 'i':
                                    salida += "ï";
                                    break;
                                case 'o':
                                    salida += "ö";
                                    break;
                                case 'u':
                                    salida += "ü";
                                    break;
                                case 'A':
                                    salida += "Ä";
                                    break;
                                case 'E':
                                    salida += "Ë";
                                    break;
                                case 'I':
                                    salida += "Ï";
                                    break;
                                case 'O':
                                    salida += "Ö";
                                    break;
                                case 'U':
                                    salida += "Ü";
                                    break;
                            }
                            break;
                        case 'n':
                            salida += "ñ";
                            break;
                        case 'N':
                            salida += "Ñ";
                            break;
                    }
                }
                else
                {
                    salida += mensaje[x];
                }
            }
            return salida;


        }
        /// <summary>
        /// Each listed accented vowel becomes a backslash, a digit for the accent kind and the
        /// plain vowel, and ñ or Ñ becomes a backslash with n or N. Every other character is copied
        /// unchanged. For example, José becomes Jos\1e, so each escaped letter grows from one
        /// character to three. ConvertirMensajeATexto turns this wire form back into the original
        /// text.
        /// </summary>
        protected static string ConvertirTextoAMensaje(string texto)
        {
            string salida = "";

            for (int x = 0; x < texto.Length; x++)
            {
                switch (texto[x])
                {
                    case 'á':
                        salida += "\\1a";
                        break;
                    case 'é':
                        salida += "\\1e";
                        break;
                    case 'í':
                        salida += "\\1i";
                        break;
                    case 'ó':
                        salida += "\\1o";
                        break;
                    case 'ú':
                        salida += "\\1u";
                        break;
                    case 'Á':
                        salida += "\\1A";
                        break;
                    case 'É':
                        salida += "\\1E";
                        break;
                    case 'Í':
                        salida += "\\1I";
                        break;
                    case 'Ó':
                        salida += "\\1O";
                        break;
                    case 'Ú':
                        salida += "\\1U";
                        break;
                    case 'à':
                        salida += "\\2a";
                        break;
                    case 'è':
                        salida += "\\2e";
                        break;
                    case 'ì':
                        salida += "\\2i";
                        break;
                    case 'ò':
                        salida += "\\2o";
                        break;
                    case 'ù':
                        salida += "\\2u";
                        break;
                    case 'À':
                        salida += "\\2A";
                        break;
                    case 'È':
                        salida += "\\2E";
                        break;
                    case 'Ì':
                        salida += "\\2I";
                        break;
                    case 'Ò':
                        salida += "\\2O";
                        break;
                    case 'Ù':
                        salida += "\\2U";
                        break;
                    case 'ä':
                        salida += "\\3a";
                        break;
                    case 'ë':
                        salida += "\\3e";
                        break;
                    case 'ï':
                        salida += "\\3i";
                        break;
                    case 'ö':
                        salida += "\\3o";
                        break;
                    case 'ü':
                        salida += "\\3u";
                        break;
                    case 'Ä':
                        salida += "\\3A";
                        break;
                    case 'Ë':
                        salida += "\\3E";
                        break;
                    case 'Ï':
                        salida += "\\3I";
                        break;
                    case 'Ö':
                        salida += "\\3O";
                        break;
                    case 'Ü':
                        salida += "\\3U";
                        break;
                    case 'ñ':
                        salida += "\\n";
                        break;
                    case 'Ñ':
                        salida += "\\N";
                        break;

                    default:
                        salida += texto[x];
                        break;

                }
            }

            return salida;
        }
        #endregion

        #region Variables

        /// <summary>
        /// These action codes are matched against the upper-cased first four characters of incoming
        /// frames in GetMensaje, so each must stay four characters long and upper-case.
        /// </summary>
        private static string ACCION_PONG = "PONG"; //Respuesta ante un PING de la consola

        private static string ACCION_INI_SESION_PIN = "INIP"; //Autenticación de la consola mediante el PIN
        private static string ACCION_INI_SESION_RFID = "INIT";//Autenticación de la consola mediante una tarjeta RFID

        private static string ACCION_FIN_SESION = "FINS"; //La consola da por terminada su sesión

        private static string ACCION_ATENDER_ALARMA = "ATAL"; //pEDIDO DE atencion de alarma

        private static string ACCION_CODIFICAR_ALARMA = "COAL"; //Pedido de codificación de una alarma

        private static string ACCION_INFO_CODIFICACION = "INFO"; //Petición de información de una alarma en concreto

        /// <summary>
        /// This is the same code as ACCION_GET_VERSION: the server sends VERS to ask for the
        /// version, and the console answers with VERS followed by the version text.
        /// </summary>
        private static string ACCION_VERSION_ACTUAL = "VERS"; //Envío de la versión desde la consola

        #endregion

        #region Clases relativas a los mensajes a la consola
        /// <summary>
        /// Base for frames sent to the console. Subclasses only supply the unescaped text, and
        /// callers read GetMensaje to get the escaped frame that is ready to send.
        /// </summary>
        public abstract class MensajeAConsola
        {
            protected abstract string GetMensajeATexto { get; } //Devuelve el mensaje codificado en forma de texto

            public string GetMensaje //Devuelve el mensaje codificado en forma de comando
            {
                // Escaping is applied on every read, so subclasses must build their text with raw
                // accented characters, not escapes.
                get { return ConvertirTextoAMensaje(GetMensajeATexto); }
            }

            protected MensajeAConsola() { }

            /// <summary>
            /// Outgoing action codes, kept apart from the incoming ones on the outer class; they
            /// are protected static so every subclass can start its frame with them.
            /// </summary>
            protected static string ACCION_SESION_OK = "INIS"; //El resultado de la inicialización de sesión es correcto
            protected static string ACCION_ESTADO_ALARMA = "ALAR"; //Envío de la información de una alarma a la consola
            protected static string ACCION_ALARMA_CODIFICADA = "ALCO"; //La alarma ha sido codificada con éxito

            protected static string ACCION_INI_LISTA_ALARMAS = "ILIS"; //Inicio de envío de la lista de alarmas
            protected static string ACCION_FIN_LISTA_ALARMAS = "FLIS"; //Fin de envío de la lista de alarmas

            protected static string ACCION_NUEVA_CONFIG = "CONF"; //Configuración de la consola

            protected static string ACCION_GET_VERSION = "VERS"; //Pide la versión a la consola
        }

        //Resultado del intento de inicio de sesión
        public class MensajeIniSesion : MensajeAConsola
        {
            public bool Valido { get; set; }
            public int IDTrabajador { get; set; }
            public string Trabajador { get; set; }
            /// <summary>
            /// A valid login yields INIS, the digit 1, the worker id padded to eight digits and the
            /// worker name. For example, id 7 and name José give INIS100000007José before escaping.
            /// An invalid login yields just INIS0, and the id and name are left out.
            /// </summary>
            protected override string GetMensajeATexto
            {
                get
                {
                    if (Valido)
                        return ACCION_SESION_OK + (Valido ? "1" : "0") + string.Format("{0:D8}", IDTrabajador) + Trabajador;
                    else
                        return ACCION_SESION_OK + "0";
                }
            }
        }

        //Mensaje de estado de alarma
        public class MensajeEstadoAlarma : MensajeAConsola
        {
            public Alarma AlarmaAEnviar { get; set; }

            /// <summary>
            /// The frame is ALAR, then IdEstado with no padding, an eight-digit alarm id and an
            /// eight-digit client id. Three twelve-character dates follow (creation, acceptance,
            /// attention), then a two-digit priority, and finally the long text, client and zone
            /// separated by the 0x01 character. Each date is day, month, year minus 2000, hour,
            /// minute and second, two digits each. A date that does not apply or is missing is sent
            /// as twelve zeros, so each date slot always takes twelve characters.
            /// </summary>
            protected override string GetMensajeATexto
            {
                get
                {
                    string salida = ACCION_ESTADO_ALARMA + AlarmaAEnviar.IdEstado
                        + string.Format("{0:D8}", AlarmaAEnviar.Identificador)
                        + string.Format("{0:D8}", AlarmaAEnviar.IDCliente)
                        + string.Format("{0:D2}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}", AlarmaAEnviar.FechaCreacion.Day, AlarmaAEnviar.FechaCreacion.Month, AlarmaAEnviar.FechaCreacion.Year - 2000, AlarmaAEnviar.FechaCreacion.Hour, AlarmaAEnviar.FechaCreacion.Minute, AlarmaAEnviar.FechaCreacion.Second);

                    // The acceptance date is sent only for states 2 and 3; any other state gets
                    // twelve zeros even if a date is set.
                    if ((AlarmaAEnviar.IdEstado == 2) || (AlarmaAEnviar.IdEstado == 3))
                    {
                        if (!AlarmaAEnviar.FechaAceptacion.HasValue)
                            salida += "000000000000";
                        else
                            salida += string.Format("{0:D2}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}", AlarmaAEnviar.FechaAceptacion.Value.Day, AlarmaAEnviar.FechaAceptacion.Value.Month, AlarmaAEnviar.FechaAceptacion.Value.Year - 2000, AlarmaAEnviar.FechaAceptacion.Value.Hour, AlarmaAEnviar.FechaAceptacion.Value.Minute, AlarmaAEnviar.FechaAceptacion.Value.Second);
                    }
                    else
                    {
                        salida += "000000000000";
                    }

                    // The attention date is sent only for state 3. Any other state, or a null
                    // date, gets twelve zeros.
                    if (AlarmaAEnviar.IdEstado == 3)
                    {
                        if (!AlarmaAEnviar.FechaAtencion.HasValue)
                            salida += "000000000000";
                        else
                            salida += string.Format("{0:D2}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}", AlarmaAEnviar.FechaAtencion.Value.Day, AlarmaAEnviar.FechaAtencion.Value.Month, AlarmaAEnviar.FechaAtencion.Value.Year - 2000, AlarmaAEnviar.FechaAtencion.Value.Hour, AlarmaAEnviar.FechaAtencion.Value.Minute, AlarmaAEnviar.FechaAtencion.Value.Second);
                    }
                    else
                    {
                        salida += "000000000000";
                    }
                    salida += string.Format("{0:D2}", AlarmaAEnviar.Prioridad);


                    // The three text fields have no fixed length, so the 0x01 character marks
                    // where one ends and the next begins. Placeholder 1 is reused, putting the
                    // same separator between text and client and between client and zone.
                    salida += string.Format("{0}{1}{2}{1}{3}", AlarmaAEnviar.TextoLargo, '\x01', AlarmaAEnviar.Cliente, AlarmaAEnviar.Zona);

                    return salida;
                }
            }
        }

        public class MensajeInicioListaAlarmas : MensajeAConsola
        {
            /// <summary>
            /// The list-start and list-end frames bracket a sequence of alarm frames and carry only
            /// their action code.
            /// </summary>
            protected override string GetMensajeATexto => ACCION_INI_LISTA_ALARMAS;
        }

        public class MensajeFinListaAlarmas : MensajeAConsola
        {
            protected override string GetMensajeATexto => ACCION_FIN_LISTA_ALARMAS;
        }

        /// <summary>
        /// Answer to an INFO request: INFO, the alarm id padded to eight digits, then free text.
        /// For example, id 42 and text abc give INFO00000042abc. Ids longer than eight digits are
        /// written in full rather than cut, which shifts the text.
        /// </summary>
        public class MensajeInfoCodificar : MensajeAConsola
        {
            private string Mensaje;
            private int idAlarma;

            public MensajeInfoCodificar(string cad, int idAl)
            {
                Mensaje = cad;
                idAlarma = idAl;
            }
            protected override string GetMensajeATexto => string.Format("{0}{1:D8}{2}", ACCION_INFO_CODIFICACION, idAlarma, Mensaje);

        }

        public class MensajeConfiguracion : MensajeAConsola
        {
            private bool AtenderAlarmas = false;
            private bool CodificarAlarmas = false;
            /// <summary>
            /// Puerto keeps its initializer value of 54321, because the constructor sets only the
            /// two timeouts and the two flags.
            /// </summary>
            private int Puerto = 54321;
            private int TEspera = 10;
            private int TSesion = 3;

            /// <summary>
            /// Copies both timeouts and both flags from the service configuration as read, with no
            /// range check before they are formatted.
            /// </summary>
            public MensajeConfiguracion(PAComun.ServicioIntegracionConsolas.ConfiguracionServicioIntegracionConsolas config)
            {
                TEspera = config.TiempoTimeoutServidor;
                TSesion = config.TiempoTimeoutSesion;
                AtenderAlarmas = config.AtenderAlarmas;
                CodificarAlarmas = config.CodificarAlarmas;
            }

            /// <summary>
            /// The frame is CONF, a two-digit server timeout, a two-digit session timeout, one
            /// digit each for attending and coding alarms, and a six-digit port. For example,
            /// timeouts 10 and 3, attend on, code off and port 54321 give CONF100310054321. A
            /// timeout of 100 or more prints with three digits and shifts every later field.
            /// </summary>
            protected override string GetMensajeATexto
            {
                get
                {
                    return string.Format("{0}{1:D2}{2:D2}{3}{4}{5:D6}"
                        , MensajeAConsola.ACCION_NUEVA_CONFIG
                        , TEspera, TSesion
                        , AtenderAlarmas ? "1" : "0"
                        , CodificarAlarmas ? "1" : "0"
                        , Puerto);
                }
            }
        }

        public class MensajeGetVersion : MensajeAConsola
        {
            protected override string GetMensajeATexto => ACCION_GET_VERSION;
        }
        #endregion

        #region Clases relativas a los mensajes de la consola
        /// <summary>
        /// Base type for parsed incoming frames; callers tell the kinds apart by their runtime
        /// type.
        /// </summary>
        public abstract class MensajeRecibido
        {
            protected MensajeRecibido() { }
        }

        //Mensaje con un código que no ha sido reconocido
        public class MensajeRecibidoError : MensajeRecibido
        {
            /// <summary>
            /// Holds the raw frame as received, not the unescaped parameter. It is an empty string
            /// when the frame was null or empty.
            /// </summary>
            public string Mensaje { get; set; }

            public MensajeRecibidoError(string cad)
            {
                Mensaje = cad;
            }
        }

        /// <summary>
        /// PONG carries no data; any text after the code is ignored.
        /// </summary>
        public class MensajeRecibidoPONG : MensajeRecibido { }

        //Mensaje con la versión de la consola
        public class MensajeRecibidoVersion : MensajeRecibido
        {
            public string Version { get; set; }

            /// <summary>
            /// Returns the text before the first dot as an integer, so 2.5 gives 2. An empty
            /// version, or text that is not a number, gives 0 instead of throwing.
            /// </summary>
            public int MajorNumber
            {
                get
                {
                    if(string.IsNullOrEmpty(Version))
                        return 0;
                    try
                    {
                        return int.Parse(Version.Split('.')[0]);
                    }
                    catch
                    {
                        return 0;
                    }
                }
            }

            /// <summary>
            /// Returns the text between the first and second dots, so 2.5.1 gives 5. A version with
            /// no dot makes index 1 fail and yields 0, as does non-numeric text.
            /// </summary>
            public int MinorNumber
            {
                get
                {
                    if (string.IsNullOrEmpty(Version))
                        return 0;
                    try
                    {
                        return int.Parse(Version.Split('.')[1]);
                    }
                    catch
                    {
                        return 0;
                    }
                }
            }

            public MensajeRecibidoVersion(string param)
            {
                Version = param;
            }
        }

        //Mensaje de Login mediante RFID
        public class MensajeRecibidoLoginRFID : MensajeRecibido
        {
            public string CodigoRFID { get; set; }

            public MensajeRecibidoLoginRFID(string param)
            {
                CodigoRFID = param;
            }
        }

        //Mensaje de Login mediante PIN
        public class MensajeRecibidoLoginPIN : MensajeRecibido
        {
            public string PIN { get; set; }

            public MensajeRecibidoLoginPIN(string param)
            {
                PIN = param;
            }
        }

        //Mensaje de Fin de sesión iniciada mediante Login
        public class MensajeRecibidoFinSesion : MensajeRecibido { }

        public class MensajeRecibidoAtenderAlarma : MensajeRecibido
        {
            public int IDAlarma { get; set; }

            /// <summary>
            /// The whole parameter must parse as an integer, so 00000042 gives alarm 42. int.Parse
            /// throws on empty or non-numeric text, and GetMensaje turns that into an error
            /// message.
            /// </summary>
            public MensajeRecibidoAtenderAlarma(string param)
            {
                IDAlarma = int.Parse(param);
            }
        }

        //Mensaje de Codificar Alarma
        public class MensajeRecibidoCodificarAlarma : MensajeRecibido
        {
            public int IDAlarma { get; set; }
            public int IDCliente { get; set; }

            public int IDMotivo { get; set; }

            public string Observaciones { get; set; }

            /// <summary>
            /// The parameter is three eight-character numeric fields followed by free text. For
            /// example, 00000012, 00000034 and 00000056 followed by a note give alarm 12, client
            /// 34, reason 56 and that note. A parameter shorter than 24 characters makes Substring
            /// throw, and GetMensaje turns that into an error message.
            /// </summary>
            public MensajeRecibidoCodificarAlarma(string param)
            {
                IDAlarma = int.Parse(param.Substring(0, 8));
                IDCliente = int.Parse(param.Substring(8, 8));
                IDMotivo = int.Parse(param.Substring(16, 8));
                Observaciones = param.Substring(24);
            }
        }

        public class MensajeRecibidoInfoCodificacion : MensajeRecibido
        {
            public int IDAlarma { get; set; }

            public MensajeRecibidoInfoCodificacion(string param)
            {
                // Same rule as for attending an alarm: the whole parameter must be an integer, or
                // GetMensaje returns an error.
                IDAlarma = int.Parse(param);
            }
        }
        #endregion

        #region Método de interpretación de mensajes
        /// <summary>
        /// Parses one received frame into a typed message. The action is matched on the first four
        /// characters only, ignoring case, and the rest, after unescaping, goes to the matching
        /// constructor.
        /// </summary>
        public static MensajeRecibido GetMensaje(string mensaje)
        {
            if (string.IsNullOrEmpty(mensaje))
                return new MensajeRecibidoError("");
            
            // Three characters or fewer cannot hold an action code, so the frame is returned as an
            // error unchanged.
            if (mensaje.Length < 4)
                return new MensajeRecibidoError(mensaje);

            // Because of the upper-casing, pong or Pong also match PONG.
            string accion = mensaje.Substring(0, 4).ToUpper();
            // Unescaping happens before the action is checked, so a malformed escape in the
            // parameter turns the whole frame into an error here.
            string param;
            try
            {
                param = ConvertirMensajeATexto(mensaje.Substring(4));
            }
            catch
            {
                return new MensajeRecibidoError(mensaje);
            }

            // FINS and PONG ignore their parameter. The other codes pass it to a constructor
            // inside try, so any parse failure becomes a MensajeRecibidoError carrying the raw
            // frame.
            if (accion == ACCION_PONG)
                return new MensajeRecibidoPONG();
            if (accion == ACCION_INI_SESION_RFID)
            {
                try
                {
                    return new MensajeRecibidoLoginRFID(param);
                }
                catch
                {
                    return new MensajeRecibidoError(mensaje);
                }
            }
            if (accion == ACCION_INI_SESION_PIN)
            {
                try
                {
                    return new MensajeRecibidoLoginPIN(param);
                }
                catch
                {
                    return new MensajeRecibidoError(mensaje);
                }
            }
            if (accion == ACCION_FIN_SESION)
                return new MensajeRecibidoFinSesion();
            if (accion == ACCION_ATENDER_ALARMA)
            {
                try
                {
                    return new MensajeRecibidoAtenderAlarma(param);
                }
                catch
                {
                    return new MensajeRecibidoError(mensaje);
                }
            }
            if (accion == ACCION_CODIFICAR_ALARMA)
            {
                try
                {
                    return new MensajeRecibidoCodificarAlarma(param);
                }
                catch
                {
                    return new MensajeRecibidoError(mensaje);
                }
            }
            if (accion == ACCION_INFO_CODIFICACION)
            {
                try
                {
                    return new MensajeRecibidoInfoCodificacion(param);
                }
                catch
                {
                    return new MensajeRecibidoError(mensaje);
                }
            }
            if (accion == ACCION_VERSION_ACTUAL)
            {
                try
                {
                    return new MensajeRecibidoVersion(param);
                }
                catch
                {
                    return new MensajeRecibidoError(mensaje);
                }
            }


            // Any four-letter code not listed above ends here, including codes such as ALAR that
            // are only sent outward.
            return new MensajeRecibidoError(mensaje);
        }
        #endregion
    }
}
