/*
 * Sends the current list of system-image hashes to every console that the console repository's
 * GetAll returns. DoAction builds one message from the image repository and the logger, then sends
 * that same message object to each console in turn. An informational entry is logged before each
 * send.
 */
using System.Collections.Generic;

using Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeListaHashImagenesSistema;
using Servicio_IntegracionNX1071.Consolas.Dominio;
using Servicio_IntegracionNX1071.Shared;
using Servicio_IntegracionNX1071.Shared.Loggers;

namespace Servicio_IntegracionNX1071.Imagenes.Aplicacion.UseCases
{
    public class UseCaseSystemImagesModified
    {
        #region Atributos
        private InterfacesServicio _Repositorio;
        /// <summary>
        /// Reads the logger through the repository on every access rather than keeping a copy, so
        /// it always matches the repository's current logger.
        /// </summary>
        private ILoggerEventos _LogEventos { get { return _Repositorio.LogEventos; } }
        #endregion

        #region Constructores
        public UseCaseSystemImagesModified(InterfacesServicio repo) 
        {
            _Repositorio = repo;
        }
        #endregion

        #region Operaciones
        public void DoAction()
        {
            MensajeListaHashImagenesSistema mensaje = new MensajeListaHashImagenesSistema(_Repositorio.RepoImagenes, _LogEventos);
            IEnumerable<Consola> consolas = _Repositorio.RepoConsolas.GetAll();
            foreach (Consola consola in consolas)
            {
                _LogEventos.MensajeInformacion(consola.DireccionIP, consola.DireccionMAC, "Actualizando información de imágenes de sistema en consola", "0x00AC13");
                consola.EnviarMensaje(mensaje);
            }
        }
        #endregion
    }
}
