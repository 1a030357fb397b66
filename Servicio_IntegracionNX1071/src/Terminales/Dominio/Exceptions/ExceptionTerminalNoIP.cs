/*
 * Signals a terminal with no IP address defined; the ID is kept in IDTerminal and embedded in
 * Message.
 */
using System;


namespace Servicio_IntegracionNX1071.Terminales.Dominio.Exceptions
{
    public class ExceptionTerminalNoIP : Exception
    {
        public int IDTerminal { get; }
        public ExceptionTerminalNoIP(int idTerminal)
        {
            IDTerminal = idTerminal;
        }

        public override string Message
        {
            get
            {
                return string.Format("El terminal con ID {0} no tiene definida una dirección IP", IDTerminal);
            }
        }
    }
}
