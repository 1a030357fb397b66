/*
 * Internal not-found exception for a terminal identified either by ID or by IP address, with one
 * constructor for each key.
 */
using System;


namespace Servicio_IntegracionNX1071.Terminales.Dominio.Exceptions
{
    internal class ExceptionTerminalNotFound : Exception
    {
        private int _IDTerminal;
        private string _DireccionIP = null;
        public ExceptionTerminalNotFound(int idTerminal)
        {
            _IDTerminal = idTerminal;
        }
        public ExceptionTerminalNotFound(string direccionIP)
        {
            _DireccionIP = direccionIP;
        }

        public override string Message
        {
            get
            {
                // A non-empty IP address takes precedence; otherwise the ID text is used, which
                // reads ID 0 when the IP constructor received null or an empty string.
                if (!string.IsNullOrEmpty(_DireccionIP))
                    return "No se ha encontrado el terminal con dirección IP " + _DireccionIP;
                else
                    return string.Format("No se ha encontrado la terminal con ID {0}", _IDTerminal);
            }
        }
    }
}
