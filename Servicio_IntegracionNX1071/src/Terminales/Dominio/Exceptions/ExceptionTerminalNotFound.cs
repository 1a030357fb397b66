/*
 * Exception raised when no terminal matches a requested ID or IP address; it keeps whichever of
 * the two was given.
 */
using System;

namespace Servicio_IntegracionNX1071.Terminales.Dominio.Exceptions
{
  public class ExceptionTerminalNotFound : Exception
  {
    private int _IDTerminal = 0;
    private string _IPTerminal = "";

    public ExceptionTerminalNotFound(int idTerminal)
    {
      _IDTerminal = idTerminal;
    }
    public ExceptionTerminalNotFound(string ipTerminal)
    {
      _IPTerminal = ipTerminal;
    }
  }
}
