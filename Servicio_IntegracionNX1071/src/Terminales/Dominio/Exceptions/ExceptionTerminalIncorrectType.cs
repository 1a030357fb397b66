/*
 * Signals a resource that the console cannot manage as a terminal because of its type. Both the ID
 * and the type are kept as properties, but Message names only the ID.
 */
using System;


namespace Servicio_IntegracionNX1071.Terminales.Dominio.Exceptions
{
    public class ExceptionTerminalIncorrectType : Exception
    {
        public int IDTerminal { get; }
        public int TerminalType { get;}
        public ExceptionTerminalIncorrectType(int idTerminal, int terminalType)
        {
            IDTerminal = idTerminal;
            TerminalType = terminalType;
        }

        public override string Message
        {
            get
            {
                return string.Format("El recurso con ID {0} no es un terminal que se pueda gestionar con la consola", IDTerminal);
            }
        }
    }
}
