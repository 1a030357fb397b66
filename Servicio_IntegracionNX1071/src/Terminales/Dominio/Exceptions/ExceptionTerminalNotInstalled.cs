/*
 * Signals a terminal that is not installed; the ID is kept in IDTerminal and Message embeds it, so
 * ID 42 yields text naming terminal 42.
 */
using System;

namespace Servicio_IntegracionNX1071.Terminales.Dominio.Exceptions
{
    public class ExceptionTerminalNotInstalled : Exception
    {
        public int IDTerminal { get; }
        public ExceptionTerminalNotInstalled(int idTerminal)
        {
            IDTerminal = idTerminal;
        }

        public override string Message
        {
            get
            {
                return string.Format("El terminal con ID {0} no está instalado", IDTerminal);
            }
        }
    }
}
