/*
 * Caches employee types in memory and serves Get and GetAll from that cache while holding a lock
 * on the list. RefreshAll fetches from the persistence layer outside the lock, then assigns a new
 * list. A lookup for a missing ID throws ExceptionTipoEmpleadoNotFound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Servicio_IntegracionNX1071.Shared.Loggers;
using Servicio_IntegracionNX1071.TiposEmpleado.Dominio;
using Servicio_IntegracionNX1071.TiposEmpleado.Dominio.Exceptions;
using Servicio_IntegracionNX1071.Tools;

namespace Servicio_IntegracionNX1071.TiposEmpleado.Infraestructura
{
  internal class TipoEmpleadoRepository : ITipoEmpleadoRepository
  {
    private ITipoEmpleadoPersistence _RepoPersistence;
    private ILoggerEventos _LogEventos;
    private List<TipoEmpleado> _TiposEmpleado =
      new List<TipoEmpleado>();

    public TipoEmpleadoRepository(ITipoEmpleadoPersistence repoPersistence,
        ILoggerEventos logEventos)
    {
      _RepoPersistence = repoPersistence;
      _LogEventos = logEventos;
    }

    #region Interface Methods
    /// <inheritdoc cref="ITipoEmpleadoRepository.Get"/>
    public TipoEmpleado Get(int idTipoEmpleado)
    {
      lock (_TiposEmpleado)
      {
        var l_Result =
          _TiposEmpleado.FirstOrDefault((x) => x.ID == idTipoEmpleado);
        if (l_Result == null) throw new
            ExceptionTipoEmpleadoNotFound(idTipoEmpleado);
        return l_Result;
      }
    }

    /// <inheritdoc cref="ITipoEmpleadoRepository.GetAll"/>
    public List<TipoEmpleado> GetAll()
    {
      lock (_TiposEmpleado)
      {
        // A copy is returned so callers can iterate it while RefreshAll replaces the cache.
        return _TiposEmpleado.ToList();
      }
    }

    /// <inheritdoc cref="ITipoEmpleadoRepository.RefreshAll"/>
    public void RefreshAll()
    {
      List<TipoEmpleado> tiposEmpleado;
      try
      {
        // A persistence failure is logged and the previous cache is kept, so this call never
        // throws out of RefreshAll.
        tiposEmpleado = _RepoPersistence.GetAll();
      }
      catch (Exception ex)
      {
        _LogEventos.MensajeExcepcion("", "",
          "Error actualizando la lista de tipos de trabajador",
          "0x000600", ex);
        return;
      }

      lock (_TiposEmpleado)
      {
        // The list is replaced, not updated in place, so a list returned earlier by GetAll does
        // not change.
        _TiposEmpleado = tiposEmpleado.ToList();
      }
    }
    #endregion
  }
}
