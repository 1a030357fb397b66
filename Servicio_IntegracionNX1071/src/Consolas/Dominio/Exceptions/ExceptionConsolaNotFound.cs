/*
 * Signals that no console matches the given ID, IP or MAC, and names it in the message.
 */
using System;

namespace Servicio_IntegracionNX1071.Consolas.Dominio.Exceptions
{
    public class ExceptionConsolaNotFound : Exception
    {
        public ExceptionConsolaNotFound(string consola) : base("No se ha encontrado la consola " + consola) { }
    }
}
