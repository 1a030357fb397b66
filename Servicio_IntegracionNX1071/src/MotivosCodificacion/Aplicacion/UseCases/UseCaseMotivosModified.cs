/*
 * Reloads all coding reasons into the reason cache and, when the reload reports OK, sends the
 * refreshed reason list and the reason-image hash list to each console in the console repository.
 * The repositories and the logger are all reached through the one InterfacesServicio passed to the
 * constructor.
 */
using Servicio_IntegracionNX1071.Shared;
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaMotivos;
using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaHashImagenesMotivos;
using Servicio_IntegracionNX1071.MotivosCodificacion.Dominio;
using Servicio_IntegracionNX1071.Consolas.Dominio;

namespace Servicio_IntegracionNX1071.MotivosCodificacion.Aplicacion.UseCases
{
    public class UseCaseMotivosModified
    {
        InterfacesServicio _Repo;
        /// <summary>
        /// These read through _Repo on each access instead of keeping their own reference to the
        /// repository.
        /// </summary>
        private IMotivosRepository _RepoMotivos { get { return _Repo.RepoMotivos; } }
        private IConsolasRepository _RepoConsolas { get { return _Repo.RepoConsolas; } }

        private Shared.Loggers.ILoggerEventos _LogEventos { get { return _Repo.LogEventos; } } 

        public UseCaseMotivosModified(InterfacesServicio repo)
        {
            _Repo = repo;
        }

        public void DoAction()
        {
            var res = _RepoMotivos.RefreshAll();
            if (res.ContainsResult(UseCaseResult.ResultadoUsoCasos.OK))
            {
                // Both messages are built once, after the refresh, and the same instances go to
                // every console, with the reason list sent before the hashes.
                var mensajeConf = new MensajeListaMotivos(_RepoMotivos);
                var mensajeHash = new MensajeListaHashImagenesMotivos(_Repo);
                foreach (var consola in _RepoConsolas.GetAll())
                {
                    _LogEventos.MensajeInformacion(consola.DireccionIP, consola.DireccionMAC, "Actualizando la lista de motivos en la consola","0x000945");
                    consola.EnviarMensaje(mensajeConf);
                    consola.EnviarMensaje(mensajeHash);
                }
            }
        }
    }
}
