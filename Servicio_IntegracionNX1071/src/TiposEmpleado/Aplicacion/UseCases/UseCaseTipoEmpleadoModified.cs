/*
 * Reloads the employee-type cache and pushes a fresh employee list message to every console. The
 * steps run in order: RefreshAll, then one MensajeListaEmpleados built from the employee and
 * employee-type repositories, then the same message sent to each console. Each failure is logged
 * with its own code. The first two steps abort with RepositoryEmpty, while send failures let the
 * loop finish and turn the final result into RepositoryEmpty instead of OK.
 */
using System;
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaEmpleados;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.Empleados.Dominio;
using Servicio_IntegracionNX1071.Shared;
using Servicio_IntegracionNX1071.Shared.Loggers;
using Servicio_IntegracionNX1071.TiposEmpleado.Dominio;

namespace Servicio_IntegracionNX1071.TiposEmpleado.Aplicacion.UseCases
{
  /// <summary>
  /// Caso de uso para notificar a las consolas de un cambio en un tipo de trabajador
  /// </summary>
  public class UseCaseTipoEmpleadoModified
  {
    private InterfacesServicio _Repo;
    /// <summary>
    /// The repositories and the logger are read through _Repo on each access rather than captured
    /// at construction.
    /// </summary>
    private ITipoEmpleadoRepository _RepoTiposEmpleado => _Repo.RepoTipoEmpleados;
    private IEmpleadoRepository _RepoEmpleados => _Repo.RepoEmpleados;
    private IConsolasRepository _RepoConsolas => _Repo.RepoConsolas;
    private ILoggerEventos _LogEventos => _Repo.LogEventos;

    public UseCaseTipoEmpleadoModified(InterfacesServicio repo)
    {
      _Repo = repo;
    }

    public UseCaseResult DoAction()
    {
      try
      {
        _RepoTiposEmpleado.RefreshAll();
      }
      catch (Exception ex)
      {
        _LogEventos.MensajeExcepcion("", "",
          "Error leyendo la información de los tipos de trabajador",
          "0x000640",ex);
        return new UseCaseResult(UseCaseResult.Codes.RepositoryEmpty);
      }
      // Se envía el mensaje a cada consola
      MensajeListaEmpleados l_Mensaje;
      try
      {
        // Built once, after the refresh, so every console receives identical content that reflects
        // the reloaded types.
        l_Mensaje = new MensajeListaEmpleados(
          _RepoEmpleados, _RepoTiposEmpleado);
      }
      catch (Exception ex)
      {
        _LogEventos.MensajeExcepcion("", "",
          "Error leyendo la información de los tipos de trabajador",
          "0x000641",ex);
        return new UseCaseResult(UseCaseResult.Codes.RepositoryEmpty);
      }
      bool l_ErrorEnvio = false;
      foreach (var consola in _RepoConsolas.GetAll())
      {
        try
        {
          consola.EnviarMensaje(l_Mensaje);
        }
        catch (Exception ex)
        {
          _LogEventos.MensajeExcepcion(
            consola.DireccionIP, consola.DireccionMAC,
            "Error enviando mensaje de actualización de trabajadores a la consola",
            "0x000650",ex);
          // A console that fails is logged and the loop goes on with the remaining consoles.
          l_ErrorEnvio = true;
        }
      }
      if (l_ErrorEnvio)
        return new UseCaseResult(UseCaseResult.Codes.RepositoryEmpty);
      return new UseCaseResult(UseCaseResult.Codes.OK);
    }

  }
}
