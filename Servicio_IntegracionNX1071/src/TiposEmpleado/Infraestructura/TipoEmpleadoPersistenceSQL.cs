/*
 * Reads every employee type from the database. Each SBA_TipoTrabajador row's ID is passed to
 * TipoTrabajadorParaDispositivosIP, and its Menus, Permisos, Timeout and PermisosConsola are
 * copied onto a new TipoEmpleado.
 */
using System.Collections.Generic;
using PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.TipoDeTrabajador;
using Servicio_IntegracionNX1071.Shared.Loggers;
using Servicio_IntegracionNX1071.TiposEmpleado.Dominio;

namespace Servicio_IntegracionNX1071.TiposEmpleado.Infraestructura
{
  internal class TipoEmpleadoPersistenceSQL : ITipoEmpleadoPersistence
  {
    private ILoggerEventos _LogEventos;

    public TipoEmpleadoPersistenceSQL(ILoggerEventos logEventos)
    {
      _LogEventos = logEventos;
    }

    public List<TipoEmpleado> GetAll()
    {
      // The data context is disposed once the list is returned, so the result holds only the
      // values copied into TipoEmpleado objects.
      using (BD.BDDataContext dc = new BD.BDDataContext())
      {
        List<TipoEmpleado> result =
          new List<TipoEmpleado>();
        foreach (var item in dc.SBA_TipoTrabajadors)
        {
          var l_TipoTrabajador = new TipoEmpleado(item.ID);
          TipoTrabajadorParaDispositivosIP l_Data =
            new TipoTrabajadorParaDispositivosIP(item.ID);
          l_TipoTrabajador.Menus = l_Data.Menus;
          l_TipoTrabajador.Permisos = l_Data.Permisos;
          l_TipoTrabajador.Timeout = l_Data.Timeout;
          l_TipoTrabajador.PermisosConsola = l_Data.PermisosConsola;
          result.Add(l_TipoTrabajador);
        }
        return result;
      }
    }

  }
}
