/*
 * Keeps an in-memory list of terminals loaded through ITerminalPersistence and answers lookups
 * from it without touching the database. RefreshAll replaces the whole list with the persistence
 * layer's GetAll result. Refresh reloads one terminal and reports which console IDs are affected,
 * so callers know which consoles to update. Lookups by ID or IP throw ExceptionTerminalNotFound
 * when nothing matches. The console queries filter on the PRINCIPAL or RESERVA entries of each
 * terminal's link dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BD;
using PAComun.ServicioAlarmas;
using Servicio_IntegracionNX1071.Shared.Loggers;
using Servicio_IntegracionNX1071.Terminales.Dominio;
using Servicio_IntegracionNX1071.Terminales.Dominio.Exceptions;
using Servicio_IntegracionNX1071.Terminales.Dominio.Enum;
using Servicio_IntegracionNX1071.Tools;

namespace Servicio_IntegracionNX1071.Terminales.Infraestructura
{
  /// <summary>
  /// Clase encargada de gestionar el repositorio de terminales
  /// </summary>
  public class TerminalRepository : ITerminalRepository
  {
    /// <summary>
    /// Repositorio de donde leer los datos de persistencia para montar el repositorio
    /// </summary>
    private ITerminalPersistence _PersistenceRepository;
    /// <summary>
    /// Servicio responsable de loggear eventos
    /// </summary>
    private ILoggerEventos _LogEventos;
    /// <summary>
    /// Lista de terminales
    /// </summary>
    private List<Terminal> _Terminales =
      new List<Terminal>();

    public TerminalRepository(
        ILoggerEventos logEventos,
        ITerminalPersistence repoPersistence)
    {
      _PersistenceRepository = repoPersistence;
      _LogEventos = logEventos;
    }

    #region Interface Methods

    /// <summary>
    /// Returns the cached object itself, so changes made by the caller also change the repository's
    /// copy.
    /// </summary>
    public Terminal Get(int idTerminal)
    {
      var terminalEncontrado =
        _Terminales.FirstOrDefault((x) => x.ID == idTerminal);
      if (terminalEncontrado == null) throw new
          ExceptionTerminalNotFound(idTerminal);
      return terminalEncontrado;
    }

    /// <summary>
    /// Matches the first terminal whose IP string is exactly equal, using an ordinal comparison
    /// with no normalisation of the address text.
    /// </summary>
    public Terminal Get(string direccionIP)
    {
      var terminalEncontrado =
        _Terminales.FirstOrDefault((x) => x.IP == direccionIP);
      if (terminalEncontrado == null) throw new
          ExceptionTerminalNotFound(direccionIP);
      return terminalEncontrado;
    }

    /// <summary>
    /// A new list is returned, so callers may add or remove items without touching the cache,
    /// though the Terminal objects are shared.
    /// </summary>
    public List<Terminal> GetAll()
    {
      return _Terminales.ToList();
    }

    /// <summary>
    /// The ContainsKey filter runs first so the indexer in the next step never meets a missing key.
    /// Example: T1 {PRINCIPAL:[5]} and T2 {RESERVA:[5]} give only T1 for console 5.
    /// </summary>
    public List<Terminal> GetConexionesPrincipales(int idConsola)
    {
      List<Terminal> result = _Terminales
        .Where(x => x.ConexionConConsolas
          .ContainsKey(TipoConexionAConsola.PRINCIPAL)).ToList();
      return result.Where(x => 
              x.ConexionConConsolas[TipoConexionAConsola.PRINCIPAL]
              .Contains(idConsola)).ToList();
    }
    

    /// <summary>
    /// Same filtering as GetConexionesPrincipales, applied to RESERVA links.
    /// </summary>
    public List<Terminal> GetConexionesReserva(int idConsola)
    {
      List<Terminal> result = _Terminales
        .Where(x => x.ConexionConConsolas
          .ContainsKey(TipoConexionAConsola.RESERVA)).ToList();
      return result.Where(x => 
              x.ConexionConConsolas[TipoConexionAConsola.RESERVA]
              .Contains(idConsola)).ToList();
    }

    /// <summary>
    /// Failures never escape: an unknown ID or any other error is logged with its own code and
    /// yields an empty list.
    /// </summary>
    public List<int> GetIdConsolasAsociadasATerminal(int idTerminal)
    {
      try
      {
        Terminal l_Terminal = Get(idTerminal);
        return l_Terminal.ConsolasAsociadas;
      }
      catch (ExceptionTerminalNotFound)
      {
        _LogEventos.MensajeError("", "",
          string.Format(
            "Error buscando las consolas asociadas al terminal con ID {0}",
            idTerminal), "0x001089");
        return new List<int>();
      }
      catch (Exception ex)
      {
        _LogEventos.MensajeExcepcion("", "",
          string.Format(
            "Error buscando las consolas asociadas al terminal con ID {0}",
            idTerminal), "0x001090", ex);
        return new List<int>();
      }
    }

    /// <inheritdoc cref="ITerminalRepository.DeleteTerminal"/>
    public void DeleteTerminal(int idTerminal)
    {
      try
      {
        Terminal l_Terminal = Get(idTerminal);
      }
      catch (Exception ex)
      {
        _LogEventos.MensajeExcepcion("", "",
          string.Format(
            "Error buscando las consolas asociadas al terminal con ID {0}",
            idTerminal), "0x001090", ex);
        return ;
      }
    }
    #endregion

    #region Private methods
    /// <summary>
    /// Returns the console IDs linked to the terminal before or after the reload, so callers can
    /// notify them. When the IP is unchanged it returns an empty list. With TerminalPersistenceSQL,
    /// a reloaded terminal carries no links, so a terminal not yet cached is added with none and
    /// the result is empty.
    /// </summary>
    public List<int> Refresh(int idTerminal)
    {
      List<int> consolasModificadas = new List<int>();
      // Captured before the reload so the old links can be reported and carried over.
      Terminal terminalActual = _Terminales
        .FirstOrDefault(x => x.ID == idTerminal);
      try
      {
        // Persistence throws NotFound or IncorrectType instead of returning null; the catch below
        // treats both like a terminal that disappeared, without logging.
        var nuevoTerminal = _PersistenceRepository.Get(idTerminal);
        if (nuevoTerminal == null)
        {
          if (terminalActual != null)
          {
            consolasModificadas =
              terminalActual.ConsolasAsociadas.ToList();
            _Terminales.Remove(terminalActual);
          }
          return consolasModificadas;
        }

        consolasModificadas = nuevoTerminal.ConsolasAsociadas.ToList();
        // A terminal not yet cached is simply added.
        if (terminalActual == null)
        {
          _Terminales.Add(nuevoTerminal);
        }
        else
        {
          // Only the IP is compared, so a change of zone alone leaves the cached terminal as it is
          // and returns nothing.
          if (terminalActual.TieneLaMismaConfiguracion(nuevoTerminal))
          {
            return new List<int>();
          }
          // Example: old terminal at IP A linked to {1,2}, reloaded with IP B: the result is
          // {1,2}, and the new object takes over those links.
          consolasModificadas.AddRange(terminalActual.ConsolasAsociadas);
          // The links come from the alarm rules, not from the terminal's row: they stay with the new IP.
          nuevoTerminal.ConexionConConsolas = terminalActual.ConexionConConsolas;
          _Terminales.Remove(terminalActual);
          _Terminales.Add(nuevoTerminal);
        }
        // Distinct drops consoles that appear in both the old and the new link sets.
        return consolasModificadas.Distinct().ToList();
      }
      catch (Exception ex)
      {
        // These two mean the terminal is gone or no longer of a terminal type: it is dropped from
        // the cache and its former consoles are returned.
        if (ex is ExceptionTerminalNotFound ||
            ex is ExceptionTerminalIncorrectType)
        {
          if (terminalActual != null)
          {
            _Terminales.Remove(terminalActual);
            return terminalActual.ConsolasAsociadas.ToList();
          }
          return new List<int>();
        }

        // Any other failure leaves the cache unchanged and is only logged.
        _LogEventos.MensajeExcepcion("", "",
          string.Format(
            "Error leyendo información del terminal con ID {0}", idTerminal
            ), "0x0005A0", ex);
        return new List<int>();
      }
    }

    /// <summary>
    /// The list is cleared only after GetAll returns, so a persistence exception propagates and
    /// leaves the old list in place; otherwise the result is true.
    /// </summary>
    public bool RefreshAll()
    {
      _LogEventos.MensajeDebug("", "",
        "Cargando la lista completa de terminales",
        "0x0005A2");
      var enBD = _PersistenceRepository.GetAll();
      _Terminales.Clear();
      foreach (var item in enBD)
      {
        RegistrarNuevoTerminal(item);
      }
      return true;
    }

    private void RegistrarNuevoTerminal(Terminal terminal)
    {
      _Terminales.Add(terminal);
    }
    #endregion
  }
}
