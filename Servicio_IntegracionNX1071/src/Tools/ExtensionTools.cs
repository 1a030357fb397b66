using System;

namespace Servicio_IntegracionNX1071.Tools
{
    /// <summary>
    /// Helpers shared across the service; LimitLength is the only extension method here, the rest
    /// are called as plain static methods.
    /// </summary>
    public static class ExtensionTools
    {
        /// <summary>
        /// Cambio el Byte a un Array de tipo String
        /// </summary>
        /// <param name="array"></param>
        /// <returns>String</returns>
        public static string ByteArrayToString(this byte[] array)
        {
            // BitConverter gives pairs like "0A-FF-10"; dropping the dashes yields "0AFF10", two
            // uppercase hex digits per byte.
            return BitConverter.ToString(array).Replace("-", "");
        }

        /// <summary>
        /// Metodo para Normalizar una Direccion MAC
        /// Se usa para cuando se tiene el registro de un NewTerminal,
        /// Debido a que el campo en el ConfigString esta guardado con una 
        /// Direccion MAC especifica que se deberia comparar
        /// </summary>
        /// <param name="direccionMAC"></param>
        /// <returns>string</returns>
        public static string NormalizarDireccionMAC(this string direccionMAC)
        {
            // Null and empty both come back as an empty string, so callers can compare without a
            // null check.
            if (String.IsNullOrEmpty(direccionMAC))
                return "";

            // Quitamos '.'
            direccionMAC = direccionMAC.Replace(".", "");

            // Quitamos ':'
            direccionMAC = direccionMAC.Replace(":", "");

            return direccionMAC;
        }
        
        /// <summary>
        /// Metodo para Leer el IP de una cadena de conexion
        /// </summary>        
        /// <param name="configuracion">ConfigString del NewTerminal</param>
        /// <returns>string</returns>
        public static string LeerIPDeConfigString(this string configuracion, bool esNewTerminalIP)
        {
            string abreIP = string.Format("<{0}>", "IP");
            string cierraIP = string.Format("</{0}>", "IP");

            if (esNewTerminalIP)
            {
                abreIP = string.Format("<{0}>", "DireccionIP");
                cierraIP = string.Format("</{0}>", "DireccionIP");
            }

            try
            {
                var configString = configuracion.ToString();
                // If the opening tag is missing, IndexOf returns -1 and inicio lands on the tag
                // length, so the Substring below may throw or take a wrong slice.
                var inicio = configString.IndexOf(abreIP) + abreIP.Length;
                // A missing closing tag or one placed before the opening tag gives a negative
                // length, which throws and ends up as null.
                var ipString = configString.Substring(inicio, configString.IndexOf(cierraIP) - inicio);

                return ipString;
            }
            catch (Exception)
            {
                // A null configuracion also reaches here through the call to ToString.
                return null;
            }
        }
        
        public static string LimitLength(this string source, int maxLength)
        {
            if (source.Length <= maxLength)
            {
                return source;
            }
            // Keeps the first maxLength characters; a negative maxLength throws here.
            return source.Substring(0, maxLength);
        }
    }
}
