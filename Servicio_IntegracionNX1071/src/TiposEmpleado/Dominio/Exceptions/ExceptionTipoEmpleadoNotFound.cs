/*
 * Exception for an employee-type lookup that finds nothing; Message embeds the ID, so ID 7 gives
 * text ending in "ID=7".
 */
using System;

namespace Servicio_IntegracionNX1071.TiposEmpleado.Dominio.Exceptions
{
  public class ExceptionTipoEmpleadoNotFound : Exception
  {
    private int _IDTipoTrabajador;

    public ExceptionTipoEmpleadoNotFound(int idTipoTrabajador)
    {
      _IDTipoTrabajador = idTipoTrabajador;
    }

    public override string Message =>
      string.Format("No se ha encontrado el tipo de empleado con ID={0}",
        _IDTipoTrabajador);
  }
}
