/*
 * Builds the byte messages sent to the terminal, with one static method per command. There are two
 * layouts. The first is a fixed 100-byte, zero-filled message with a command number in byte 0,
 * four ASCII characters at 66–69, IPv4 fields at 70, 74 and 78 and a MAC at 90. The second is a
 * frame that starts with InicioTramaTCP, then a three-character ASCII operation code such as
 * "566", then the fields, and ends with FinTramaTCP. Strings become bytes by casting each char,
 * and GetContenido strips the two framing bytes from a reply so it can be read as ASCII text. The
 * methods share no state.
 */
using System;
using System.Data.Linq;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Servicio_IntegracionBravero
{
    class ConstructorMensajes
    {
        /// <summary>
        /// Start-of-frame byte (ASCII STX) written at index 0 of every framed message and skipped
        /// by GetContenido when reading a reply.
        /// </summary>
        public const byte InicioTramaTCP = (byte)0x02;
        /// <summary>
        /// End-of-frame byte (ASCII ETX) that closes each framed message; several builders write
        /// the same value as the literal 0x03 or 0x3.
        /// </summary>
        public const byte FinTramaTCP = (byte)0x03;

        /// <summary>
        /// Marker written at index 25 by AltaConHuella, directly before the raw fingerprint bytes.
        /// </summary>
        public const byte ExtraData = (byte)0x17;

        /// <summary>
        /// Copies characters inicio to longitud-1 into a new array of size longitud by casting each
        /// char to byte, which keeps only its low 8 bits. Every caller passes inicio = 0, so the
        /// result is the first longitud characters of the string.
        /// </summary>
        private static byte[] GetBuffer(string texto, int inicio, int longitud)
        {
            byte[] resultado = new byte[longitud];
            char[] chars = texto.ToCharArray();

            for (int oLid = inicio; oLid < longitud; oLid++)
            {
                resultado[oLid - inicio] = (byte)chars[oLid];
            }
            return resultado;
        }

        /// <summary>
        /// Converts the whole string at one byte per char; an empty string gives an empty array.
        /// </summary>
        private static byte[] GetBuffer(string texto)
        {
            return GetBuffer(texto, 0, texto.Length);
        }

        /// <summary>
        /// Returns a zero-filled array; the command builders rely on every byte they do not set
        /// staying 0.
        /// </summary>
        private static byte[] GetBuffer(int longitud)
        {
            byte[] resultado = new byte[longitud];
            for (int oLid = 0; oLid < longitud; oLid++)
            {
                resultado[oLid] = 0;
            }
            return resultado;
        }
        /// <summary>
        /// Estable la dirección MAC
        /// </summary>
        /// <param name="direccionMAC">Dirección MAC en formato string</param>
        /// <param name="buffer">Buffer donde insertar el resultado</param>
        /// <param name="posicionIni">Posición de inicio</param>
        private static void SetDireccionMAC(string direccionMAC, byte[] buffer, int posicionIni)
        {
            // Expects 12 hex digits with no separators. For example, "A1B2C3D4E5F6" writes 0xA1,
            // 0xB2, 0xC3, 0xD4, 0xE5 and 0xF6 into buffer[posicionIni] to buffer[posicionIni+5]. A
            // pair that is not hex makes byte.Parse throw FormatException.
            if (direccionMAC.Length != 12)
            {
                throw new Exception("la longitud de la dirección MAC no es la adecuada");
            }
            for (int oLid = 0; oLid < 6; oLid++)
            {
                buffer[posicionIni + oLid] = byte.Parse(direccionMAC.Substring(oLid * 2, 2), System.Globalization.NumberStyles.HexNumber);
            }
        }
        private static void SetDireccionIP(string direccionIP, byte[] buffer, int posicionIni)
        {
            char[] delimitador = { '.' };
            string[] trozosIP = direccionIP.Split(delimitador);
            int pos = 0;
            foreach (string ip in trozosIP)
            {
                buffer[posicionIni + pos] = byte.Parse(ip);
                pos++;
            }
            if (pos != 4)
            {
                throw new Exception("El formato de la dirección IP no es el adecuado");
            }
        }
        /// <summary>
        /// 100-byte message with command number 1 in byte 0 and the value 1 in byte 66; no MAC or
        /// address field is set.
        /// </summary>
        public static byte[] ConsultarDispositivosConectados()
        {
            byte[] buffer = GetBuffer(100);
            buffer[0] = 1;
            buffer[66] = (byte)0x1;
            return buffer;
        }

        /// <summary>
        /// Cambia la dirección IP del terminal indetificado con la dirección MAC pasada por parámetro
        /// </summary>
        /// <param name="direccionMAC"></param>
        /// <param name="direccionIP"></param>
        /// <param name="gateway"></param>
        /// <param name="mascaraRed"></param>
        /// <returns></returns>
        public static byte[] CambiarDireccionIP(string direccionMAC, string direccionIP, string gateway, string mascaraRed)
        {
            // Layout: command 3 in byte 0, ASCII "5101" in 66–69, IP in 70–73, gateway in 74–77,
            // mask in 78–81 and the target MAC in 90–95.
            byte[] buffer = GetBuffer(100);
            buffer[0] = 3;
            buffer[66] = (byte)0x35; //5
            buffer[67] = (byte)0x31; //1
            buffer[68] = (byte)0x30; //0
            buffer[69] = (byte)0x31; //1
            if (string.IsNullOrEmpty(gateway))
            {
                gateway = "0.0.0.0";
            }
            if (string.IsNullOrEmpty(mascaraRed))
            {
                mascaraRed = "255.255.255.0";
            }
            SetDireccionIP(direccionIP, buffer, 70);
            SetDireccionIP(gateway, buffer, 74);
            SetDireccionIP(mascaraRed, buffer, 78);
            SetDireccionMAC(direccionMAC, buffer, 90);
            return buffer;
        }
        /// <summary>
        /// Command 5 with only the MAC at 90–95; bytes 66–69 stay zero, unlike in the command-3
        /// messages.
        /// </summary>
        public static byte[] ResetearTerminal(string direccionMAC)
        {
            byte[] buffer = GetBuffer(100);
            buffer[0] = (byte)0x5;
            SetDireccionMAC(direccionMAC, buffer, 90);
            return buffer;
        }
        /// <summary>
        /// Concede permiso al terminal para que se conecte desde un host genérico
        /// </summary>
        /// <param name="direccionMAC">Dirección MAC  del terminal</param>
        /// <returns></returns>
        public static byte[] PermitirConexionHostGenerico(string direccionMAC)
        {
            // Same command-3 layout as CambiarDireccionIP but with "5105" at 66–69 and no address
            // fields, so bytes 70–81 stay zero.
            byte[] buffer = GetBuffer(100);
            buffer[0] = 3;
            buffer[66] = (byte)0x35; //5
            buffer[67] = (byte)0x31; //1
            buffer[68] = (byte)0x30; //0
            buffer[69] = (byte)0x35; //5
            SetDireccionMAC(direccionMAC, buffer, 90);
            return buffer;
        }
        /// <summary>
        /// Concede permiso al terminal para que se conecte por un puerto permitido
        /// </summary>
        /// <param name="direccionMAC">Dirección MAC  del terminal</param>
        /// <returns></returns>
        public static byte[] PermitirConexionPuertoGenerico(string direccionMAC)
        {
            // Command 3 with "511D" at 66–69 and only the MAC filled in.
            byte[] buffer = GetBuffer(100);
            buffer[0] = 3;
            buffer[66] = (byte)0x35; //5
            buffer[67] = (byte)0x31; //1
            buffer[68] = (byte)0x31; //1
            buffer[69] = (byte)0x44; //D
            SetDireccionMAC(direccionMAC, buffer, 90);
            return buffer;
        }
        /// <summary>
        /// Drops the first and last bytes (STX and ETX) and decodes the rest as ASCII. A null reply
        /// gives "", a two-byte reply gives "", and an array shorter than two bytes makes GetString
        /// throw because the count becomes negative.
        /// </summary>
        public static string GetContenido(byte[] buffer)
        {
            if (buffer == null)
            {
                return "";
            }
            return System.Text.Encoding.ASCII.GetString(buffer, 1, buffer.Length - 2);
        }
        #region permisos
        /// <summary>
        /// Five-byte frame with operation "566" and no data. GetNextPermiso,
        /// InitLecturaIncidencias, GetNextIncidencia, InitLecturaExcepciones, GetMarca and
        /// EliminarMarca have the same shape with codes "568", "546", "548", "576", "587" and
        /// "582".
        /// </summary>
        public static byte[] InitLecturaPermisos()
        {
            byte[] buffer = GetBuffer(5);
            buffer[0] = InicioTramaTCP;
            buffer[1] = (byte)0x35;
            buffer[2] = (byte)0x36;
            buffer[3] = (byte)0x36;
            buffer[4] = FinTramaTCP;
            return buffer;
        }
        public static byte[] GetNextPermiso()
        {
            byte[] buffer = GetBuffer(5);
            buffer[0] = InicioTramaTCP;
            buffer[1] = (byte)0x35;
            buffer[2] = (byte)0x36;
            buffer[3] = (byte)0x38;
            buffer[4] = FinTramaTCP;
            return buffer;
        }

        public static byte[] InitLecturaIncidencias()
        {
            byte[] buffer = GetBuffer(5);
            buffer[0] = InicioTramaTCP;
            buffer[1] = (byte)0x35;
            buffer[2] = (byte)0x34;
            buffer[3] = (byte)0x36;
            buffer[4] = FinTramaTCP;
            return buffer;
        }
        public static byte[] GetNextIncidencia()
        {
            byte[] buffer = GetBuffer(5);
            buffer[0] = InicioTramaTCP;
            buffer[1] = (byte)0x35;
            buffer[2] = (byte)0x34;
            buffer[3] = (byte)0x38;
            buffer[4] = FinTramaTCP;
            return buffer;
        }

        /// <summary>
        /// Operation "562" followed by the identifier as given, with no padding, so the frame is
        /// the identifier length + 5 bytes. For example, "A1" gives STX, '5', '6', '2', 'A', '1',
        /// ETX.
        /// </summary>
        public static byte[] BajaPermiso(string identificador)
        {
            byte[] identificadorBuf = GetBuffer(identificador);

            byte[] buffer = GetBuffer(identificadorBuf.Length + 5);
            buffer[0] = InicioTramaTCP;
            buffer[1] = (byte)0x35;
            buffer[2] = (byte)0x36;
            buffer[3] = (byte)0x32;
            for (int oLid = 0; oLid < identificadorBuf.Length; oLid++)
            {
                buffer[4 + oLid] = identificadorBuf[oLid];
            }
            buffer[buffer.Length - 1] = FinTramaTCP;
            return buffer;
        }
        #endregion
        #region excepciones
        public static byte[] InitLecturaExcepciones()
        {
            byte[] buffer = GetBuffer(5);
            buffer[0] = InicioTramaTCP;
            buffer[1] = (byte)0x35;
            buffer[2] = (byte)0x37;
            buffer[3] = (byte)0x36;
            buffer[4] = FinTramaTCP;
            return buffer;
        }
        /// <summary>
        /// Operation "579" followed by the unpadded identifier, framed the same way as BajaPermiso.
        /// </summary>
        public static byte[] GetNextExcepcion(string identificador)
        {
            byte[] identificadorBuf = GetBuffer(identificador);

            byte[] buffer = GetBuffer(identificadorBuf.Length + 5);
            buffer[0] = InicioTramaTCP;
            buffer[1] = (byte)0x35;
            buffer[2] = (byte)0x37;
            buffer[3] = (byte)0x39;
            for (int oLid = 0; oLid < identificadorBuf.Length; oLid++)
            {
                buffer[4 + oLid] = identificadorBuf[oLid];
            }
            buffer[buffer.Length - 1] = FinTramaTCP;
            return buffer;
        }
        #endregion
        #region huellas
        /// <summary>
        /// Fixed 16-byte frame: "567", identifier at 4–13, '0' at 14 and ETX at 15. An identifier
        /// shorter than 10 characters leaves zero bytes in the gap. One longer than 10 has its 11th
        /// and 12th characters overwritten at indexes 14 and 15 and throws IndexOutOfRangeException
        /// from the 13th character on.
        /// </summary>
        public static byte[] GetHuella(string Identificador)
        {
            byte[] identBuffer = GetBuffer(Identificador);
            byte[] buffer = GetBuffer(16);
            buffer[0] = InicioTramaTCP;
            buffer[1] = (byte)0x35;
            buffer[2] = (byte)0x36;
            buffer[3] = (byte)0x37;
            for (int oLid = 0; oLid < identBuffer.Length; oLid++)
            {
                buffer[oLid + 4] = identBuffer[oLid];
            }
            //Id huella obligatorio a 0
            buffer[14] = (byte)0x30;
            buffer[15] = FinTramaTCP;
            return buffer;
        }
        /// <summary>
        /// 25-byte "564" frame. Exactly 10 identifier characters are copied to 4–13 and the first
        /// four characters of codigoAlta to 16–19, so a shorter identificador or codigoAlta throws
        /// IndexOutOfRangeException and longer ones are cut.
        /// </summary>
        public static byte[] AltaRegistroDiferidoHuella(string identificador, string codigoAlta)
        {
            byte[] identBuffer = GetBuffer(identificador);
            byte[] codigoBuffer = GetBuffer(codigoAlta);
            byte[] buffer = GetBuffer(25);
            buffer[0] = InicioTramaTCP;
            buffer[1] = (byte)0x35;
            buffer[2] = (byte)0x36;
            buffer[3] = (byte)0x34;
            int posicionInicio = 4;
            for (int oLid = posicionInicio; oLid < posicionInicio + 10; oLid++)
            {
                buffer[oLid] = identBuffer[oLid - posicionInicio];
            }
            //huella
            buffer[14] = (byte)0x41;
            //Dedo
            buffer[15] = (byte)0x31; //1

            posicionInicio = 16;
            for (int oLid = posicionInicio; oLid < posicionInicio + 4; oLid++)
            {
                buffer[oLid] = codigoBuffer[oLid - posicionInicio];
            }

            //Si existe dos usuarios con el mismo código NO DAR EL ALTA
            buffer[20] = (byte)0x30;
            buffer[21] = (byte)0x31;
            buffer[22] = (byte)0x30;
            buffer[23] = (byte)0x30;

            // Closing byte written as the literal 0x3, the same value as FinTramaTCP.
            buffer[24] = (byte)0x3;

            return buffer;
        }
        /// <summary>
        /// Frame length is the fingerprint length + 27: "564" at 1–3, identifier at 4–13, "00" at
        /// 14–15, PIN at 16–19, "0100" at 20–23, '3' at 24, ExtraData at 25, the fingerprint bytes
        /// from 26, and ETX last. A 400-byte template gives a 427-byte frame. identificador needs
        /// at least 10 characters and pin at least 4.
        /// </summary>
        public static byte[] AltaConHuella(string identificador,string pin, Binary datosHuella)
        {
            byte[] identBuffer = GetBuffer(identificador);
            byte[] pinBuffer;
            //0 = todos
            if (string.IsNullOrEmpty(pin))
            {
                pinBuffer = GetBuffer("0000");
            }
            else
            {
                pinBuffer = GetBuffer(pin);
            }
            byte[] buffHuella = datosHuella.ToArray();
            byte[] buffer = GetBuffer(buffHuella.Length + 27);
            buffer[0] = InicioTramaTCP;
            buffer[1] = (byte)0x35;
            buffer[2] = (byte)0x36;
            buffer[3] = (byte)0x34;
            int posicionInicio = 4;
            for (int oLid = 0; oLid < 10; oLid++)
            {
                buffer[oLid + posicionInicio] = identBuffer[oLid];
            }
            //Id huella obligatorio a 0
            buffer[14] = (byte)0x30;
            buffer[15] = (byte)0x30;
            for (int oLid = 0; oLid < 4; oLid++)
            {
                buffer[16 + oLid] = pinBuffer[oLid];
            }
            //Si existe dos usuarios con el mismo código NO DAR EL ALTA
            buffer[20] = (byte)0x30;
            buffer[21] = (byte)0x31;
            buffer[22] = (byte)0x30;
            buffer[23] = (byte)0x30;
            //Extra data
            buffer[24] = (byte)0x33;
            buffer[25] = ExtraData;

            for (int oLid = 0; oLid < buffHuella.Length; oLid++)
            {
                buffer[26 + oLid] = buffHuella[oLid];
            }
            buffer[buffer.Length - 1] = FinTramaTCP;
            return buffer;
        }
        #endregion
        #region alta
        /// <summary>
        /// Card registration in the same 25-byte "564" layout, with 'B' at index 14 and, at index
        /// 15, '1' when a PIN is sent or '0' when it is not.
        /// </summary>
        public static byte[] AltaConTarjeta(string identificador, string pin)
        {
            byte[] identificadorBuf = GetBuffer(identificador);
            byte[] pinBuf;
            bool HayPin = false;

            // A null or empty pin becomes "0000" with HayPin false. Any other pin is forced to
            // four characters and sets HayPin: "12" is padded on the left to "0012" and "123456"
            // is cut to "1234".
            if (pin == null)
            {
                pinBuf = GetBuffer("0000");
            }
            else if (pin == "")
            {
                pinBuf = GetBuffer("0000");
            }
            else if (pin.Length != 4)
            {
                if (pin.Length < 4)
                {
                    while (pin.Length < 4)
                    {
                        pin = "0" + pin;
                        HayPin = true;
                    }
                }
                else
                {
                    pin=pin.Substring(0,4);
                    HayPin = true;
                }
                pinBuf = GetBuffer(pin);
            }
            else
            {
                pinBuf = GetBuffer(pin);
                HayPin = true;
            }
            byte[] buffer = GetBuffer(25);
            buffer[0] = InicioTramaTCP;
            buffer[1] = (byte)0x35;
            buffer[2] = (byte)0x36;
            buffer[3] = (byte)0x34;
            int posicionInicio = 4;
            for (int oLid = posicionInicio; oLid < posicionInicio + 10; oLid++)
            {
                buffer[oLid] = identificadorBuf[oLid - posicionInicio];
            }
            //Id tarjeta obligatorio a B
            buffer[14] = (byte)0x42;
            if (HayPin)
            {
                buffer[15] = (byte)0x31;
            }
            else
            {
                buffer[15] = (byte)0x30;
            }
          
            posicionInicio = 16;
            for (int oLid = posicionInicio; oLid < posicionInicio + 4; oLid++)
            {
                buffer[oLid] = pinBuf[oLid - posicionInicio];
            }
            //Si existe dos usuarios con el mismo código NO DAR EL ALTA
            buffer[20] = (byte)0x30;
            buffer[21] = (byte)0x31;
            buffer[22] = (byte)0x30;
            buffer[23] = (byte)0x30;
           
            buffer[24] = ConstructorMensajes.FinTramaTCP;

            return buffer;
        }
        #endregion
        /// <summary>
        /// 15-byte "573" frame with the identifier at 4–13 and ETX at 14; a shorter identifier
        /// leaves zero bytes before the ETX.
        /// </summary>
        public static byte[] EliminarExcepciones(string Identificador)
        {
            byte[] identBuffer = GetBuffer(Identificador);
            byte[] buffer = GetBuffer(15);
            buffer[0] = InicioTramaTCP;
            buffer[1] = (byte)0x35;
            buffer[2] = (byte)0x37;
            buffer[3] = (byte)0x33;
            for (int oLid = 0; oLid < identBuffer.Length; oLid++)
            {
                buffer[oLid + 4] = identBuffer[oLid];
            }
            buffer[14] = FinTramaTCP;
            return buffer;
        }
        /// <summary>
        /// Builds "574" + identificador + codigo as text and frames it, so the length is 5 plus
        /// both string lengths. For example, "ABC" and "12" give "574ABC12" in a 10-byte frame.
        /// </summary>
        public static byte[] AltaExcepcion(string identificador, string codigo)
        {
            string mensaje = "574" + identificador + codigo;

            byte[] buffer = GetBuffer(mensaje.Length + 2);
            char[] elementos = mensaje.ToCharArray();
            buffer[0] = InicioTramaTCP;
            for (int oLid = 0; oLid < mensaje.Length; oLid++)
            {
                buffer[oLid + 1] = (byte)elementos[oLid];
            }
            buffer[buffer.Length - 1] = FinTramaTCP;
            return buffer;
        }
        #region Marcas
        public static byte[] GetMarca()
        {
            byte[] buffer = GetBuffer(5);
            buffer[0] = InicioTramaTCP;
            buffer[1] = (byte)0x35;
            buffer[2] = (byte)0x38;
            buffer[3] = (byte)0x37;
            buffer[4] = FinTramaTCP;
            return buffer;
        }
        public static byte[] EliminarMarca()
        {
            byte[] buffer = GetBuffer(5);
            buffer[0] = InicioTramaTCP;
            buffer[1] = (byte)0x35;
            buffer[2] = (byte)0x38;
            buffer[3] = (byte)0x32;
            buffer[4] = FinTramaTCP;
            return buffer;
        }
        #endregion
        /// <summary>
        /// Nine-byte frame: "3110", then '1', then "11" when fPresencia is true or "00" when it is
        /// false, then ETX.
        /// </summary>
        public static byte[] ConfigDispositivoPresencia(bool fPresencia)
        {
            byte[] buffer = GetBuffer(19);
            buffer = new byte[9];

            buffer[0] = (byte)0x02;

            buffer[1] = (byte)0x33;
            buffer[2] = (byte)0x31;
            buffer[3] = (byte)0x31;
            buffer[4] = (byte)0x30;
            buffer[5] = (byte)0x31;

            if (fPresencia)
            {
                buffer[6] = (byte)0x31;
                buffer[7] = (byte)0x31;
            }
            else
            {
                buffer[6] = (byte)0x30;
                buffer[7] = (byte)0x30;
            }
            buffer[8] = (byte)0x03;
            return buffer;
        }
        /// <summary>
        /// Same nine-byte shape as ConfigDispositivoPresencia, with '2' at index 5.
        /// </summary>
        public static byte[] ConfigDispositivoAccesos(bool fAccesos)
        {
            byte[] buffer = GetBuffer(19);
            buffer = new byte[9];

            buffer[0] = (byte)0x02;

            buffer[1] = (byte)0x33;
            buffer[2] = (byte)0x31;
            buffer[3] = (byte)0x31;
            buffer[4] = (byte)0x30;
            buffer[5] = (byte)0x32;

            if (fAccesos)
            {
                buffer[6] = (byte)0x31;
                buffer[7] = (byte)0x31;
            }
            else
            {
                buffer[6] = (byte)0x30;
                buffer[7] = (byte)0x30;
            }
            buffer[8] = (byte)0x03;
            return buffer;
        }
        /// <summary>
        /// Sends local time as 14 ASCII digits in the order YYMMDDhhmmssWW under operation "504",
        /// giving a 19-byte frame.
        /// </summary>
        public static byte[] PonerDispositivoHora()
        {
            DateTime fecha = DateTime.Now;

            // DayOfWeek counts Sunday as 0; Monday (1) to Saturday (6) are kept and Sunday becomes
            // 7.
            int dia = (int)fecha.DayOfWeek - 0;
            if (dia == 0)
            {
                dia = 7; //la codificación necesitamos que el domingo sea el 7 y el resto como el codigo
            }

            // Year - 2000 with D2 gives two digits for 2000–2099; a time of 09:05:03 on a Sunday
            // ends the text in "09050307".
            string texto = string.Format("{0:D2}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}{6:D2}", fecha.Year - 2000,
           fecha.Month, fecha.Day, fecha.Hour, fecha.Minute, fecha.Second, dia);

            byte[] buffer = GetBuffer(texto.Length + 5);
            buffer[0] = (byte)0x02;//inicio

            buffer[1] = (byte)0x35; //5
            buffer[2] = (byte)0x30; //0
            buffer[3] = (byte)0x34; //4

            int posInicio = 4;
            for (int oLid = 0; oLid < texto.Length; oLid++)
            {
                buffer[oLid + posInicio] = (byte)texto[oLid];
            }
            buffer[buffer.Length - 1] = (byte)0x03;//final
            return buffer;
        }
        /// <summary>
        /// Same time text as PonerDispositivoHora but in UTC and under operation "50A". It is
        /// followed by the zone's standard offset and by up to four daylight-saving periods.
        /// </summary>
        public static byte[] PonerDispositivoHoraExt()
        {
            DateTime fecha = DateTime.UtcNow;

            int dia = (int)fecha.DayOfWeek - 0;
            if (dia == 0)
            {
                dia = 7; //la codificación necesitamos que el domingo sea el 7 y el resto como el codigo
            }

            string texto = string.Format("{0:D2}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}{6:D2}", fecha.Year - 2000,
           fecha.Month, fecha.Day, fecha.Hour, fecha.Minute, fecha.Second, dia);

            // BaseUtcOffset does not include daylight saving. For a negative offset the TimeSpan
            // components are negative, so their absolute values are formatted after the '-'
            // prefix.
            TimeSpan diferencia = TimeZoneInfo.Local.BaseUtcOffset;
            string diferenciaStr;
            // An offset of +1 hour gives "+010000". For -3:30, Hours and Minutes are -3 and -30,
            // which gives "-033000".
            if (diferencia.Ticks >= 0)
            {
                diferenciaStr = string.Format("+{0:D2}{1:D2}{2:D2}", diferencia.Hours, diferencia.Minutes, diferencia.Seconds);
            }
            else
            {
                diferenciaStr = string.Format("-{0:D2}{1:D2}{2:D2}", Math.Abs(diferencia.Hours), Math.Abs(diferencia.Minutes), Math.Abs(diferencia.Seconds));
            }

            texto += diferenciaStr;


            TimeZone localZone = TimeZone.CurrentTimeZone;
            DateTime ahora = DateTime.UtcNow;
            //Sacar el cambio horario de verano/invierno para los próximos 4 años
            for (int oLid = 0; oLid <= 3; oLid++)
            { 
                 DaylightTime daylightTime = localZone.GetDaylightChanges(ahora.Year + oLid);
                 if (daylightTime != null)
                 {
                     DateTime inicioDST = daylightTime.Start.ToUniversalTime();
                     DateTime finDST =    daylightTime.End.ToUniversalTime();
                     TimeSpan desplazamiento = daylightTime.Delta;


                     string textoInicioDST = string.Format("{0:D4}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}", inicioDST.Year,
                                              inicioDST.Month,
                                              inicioDST.Day,
                                              inicioDST.Hour,
                                              inicioDST.Minute,
                                              inicioDST.Second);

                     string textoFinDST = string.Format("{0:D4}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}", finDST.Year,
                                              finDST.Month,
                                              finDST.Day,
                                              finDST.Hour,
                                              finDST.Minute,
                                              finDST.Second);

                     string diferenciaDSTstr;
                     if (desplazamiento.Ticks >= 0)
                     {
                         diferenciaDSTstr = string.Format("+{0:D2}{1:D2}{2:D2}", desplazamiento.Hours, desplazamiento.Minutes, desplazamiento.Seconds);
                     }
                     else
                     {
                         diferenciaDSTstr = string.Format("-{0:D2}{1:D2}{2:D2}", desplazamiento.Hours, desplazamiento.Minutes, desplazamiento.Seconds);
                     }

                     texto += textoInicioDST;
                     texto += textoFinDST;
                     texto += diferenciaDSTstr;
                 }
            }

            // Frame length is the text length + 5. With four years the text is 14 + 7 + 140 = 161
            // characters and the frame 166 bytes; with none it is 21 characters and 26 bytes.
            byte[] buffer = GetBuffer(texto.Length + 5);
            buffer[0] = (byte)0x02;//inicio

            buffer[1] = (byte)0x35; //5
            buffer[2] = (byte)0x30; //0
            buffer[3] = (byte)0x41; //A

            int posInicio = 4;
            for (int oLid = 0; oLid < texto.Length; oLid++)
            {
                buffer[oLid + posInicio] = (byte)texto[oLid];
            }
            buffer[buffer.Length - 1] = (byte)0x03;//final
            return buffer;
        }
        /// <summary>
        /// Nine-byte frame: "3110", then 'E', then numSegundos × 10 as two uppercase hex digits.
        /// For example, 5 seconds gives 50, sent as "32".
        /// </summary>
        public static byte[] SetTiempoAperturaRele(int numSegundos)
        {
            byte[] buffer = GetBuffer(9);

            //início de trama            
            buffer[0] = (byte)0x02;

            //mask
            buffer[1] = (byte)0x33;
            buffer[2] = (byte)0x31;
            buffer[3] = (byte)0x31;
            buffer[4] = (byte)0x30;
            buffer[5] = (byte)0x45;

            // From 26 seconds on, the product exceeds 255, X2 yields three digits and only the
            // first two are copied: 30 gives 300, which is "12C" and is sent as "12".
            string tiempo = string.Format("{0:X2}", (numSegundos*10));

            for (int oLid = 0; oLid < 2; oLid++)
            {
                buffer[oLid + 6] = (byte)tiempo[oLid];
            }

            //final de trama
            buffer[8] = (byte)0x03;
            return buffer;
        }

        /// <summary>
        /// Operation "542" with the identifier as four uppercase hex digits, so 26 becomes "001A"
        /// in a nine-byte frame.
        /// </summary>
        public static byte[] EliminarIncidencia(int Identificador)
        {
            byte[] identBuffer = GetBuffer(string.Format("{0:X4}",Identificador));
            byte[] buffer = GetBuffer(9);
            buffer[0] = InicioTramaTCP;
            buffer[1] = (byte)0x35;
            buffer[2] = (byte)0x34;
            buffer[3] = (byte)0x32;
            for (int oLid = 0; oLid < identBuffer.Length; oLid++)
            {
                buffer[oLid + 4] = identBuffer[oLid];
            }
            buffer[8] = FinTramaTCP;
            return buffer;
        }

        //operacion 544 -> operación para modificar la incidencia de un operario
        //los parámetros IncidenciaValorSuma e IncidenciaPosicion dependen del tipo de terminal

        //terminal ID01: el ID01 no admite los tres campos por lo tanto cuando queramos insertar
        //el texto lo depositaremos en el campo "texto" posteriormente invocaremos a la operacion
        //"544" para insertar SOLO el texto

        //terminal ID08: el ID08 admite los tres campos por lo tanto el procedimiento para insertar
        //es idéntico al de la descarga: invocamos a "544" y le pasamos los 3 campos a la vez
        //-----------------------------------------------------------
        public static byte[] SetIncidencia(int identificador, string texto, int maxLenTexto, bool ActivarSalida)
        {
            string identificadorTxt = string.Format("{0:X4}", identificador);

            // Text longer than maxLenTexto-1 is cut to maxLenTexto-1 and shorter text is padded to
            // maxLenTexto-1, so with the flag character added the field is always maxLenTexto
            // long.
            if (texto.Length > (maxLenTexto - 1))
            {
                texto = texto.Substring(0, (maxLenTexto - 1));
            }

            for (int oLid = texto.Length; (oLid < (maxLenTexto - 1)); oLid++)
            {
                texto += " ";
            }

            if (!ActivarSalida)
            {
                texto += "*";
            }
            else
            {
                texto += " ";
            }

            //cadena compuesta con la operación: 544, el identificador (cambiar) y el texto (cambiar)
            string mensaje = "544" + identificadorTxt + texto;

            byte[] buffer = GetBuffer(mensaje.Length + 2);
            char[] elementos = mensaje.ToCharArray();
            buffer[0] = InicioTramaTCP;
            for (int oLid = 0; oLid < mensaje.Length; oLid++)
            {
                buffer[oLid + 1] = (byte)elementos[oLid];
            }
            buffer[buffer.Length - 1] = FinTramaTCP;
            return buffer;
        }

        /// <summary>
        /// Fixed-width form of the overload above, with 19 text characters plus the flag; this is
        /// the width ProcesarTextoIncidencia in EstadoActualizarIncidenciasTerminal also pads to.
        /// Identifier 26 with "Baja" and the output enabled gives "544001ABaja" followed by 16
        /// spaces, in a 29-byte frame.
        /// </summary>
        public static byte[] SetIncidencia(int identificador, string texto, bool ActivarSalida)
        {
            string identificadorTxt = string.Format("{0:X4}", identificador);

            if (texto.Length > 19)
            {
                texto = texto.Substring(0, 19);
            }

            for (int oLid = texto.Length; (oLid < 19); oLid++)
            {
                texto += " ";
            }

            if (!ActivarSalida)
            {
                texto += "*";
            }
            else
            {
                texto += " ";
            }

            //cadena compuesta con la operación: 544, el identificador (cambiar) y el texto (cambiar)
            string mensaje = "544" + identificadorTxt + texto;

            byte[] buffer = GetBuffer(mensaje.Length + 2);
            char[] elementos = mensaje.ToCharArray();
            buffer[0] = InicioTramaTCP;
            for (int oLid = 0; oLid < mensaje.Length; oLid++)
            {
                buffer[oLid + 1] = (byte)elementos[oLid];
            }
            buffer[buffer.Length - 1] = FinTramaTCP;
            return buffer;
        }
    }
}
