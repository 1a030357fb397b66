/*
 * Builds the message that sends a system image known directly by id, so no owner lookup is needed
 * before fetching its hash and content.
 */
using PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.Imagenes;
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using Servicio_IntegracionNX1071.Shared;
using System;
using System.Collections.Generic;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeImagenSistema
{
    public class MensajeImagenSistema : MensajeAEnviar
    {
        private InterfacesServicio _Repo;

        public int IDImagenEnviada { get; internal set; } = 0;

        //Repositorios de la aplicación
        private Imagenes.Dominio.IImagenesRepository _RepoImagenes => _Repo.RepoImagenes;

        // Logger
        private Shared.Loggers.ILoggerEventos _LogEventos => _Repo.LogEventos;

        public override List<string> Mensaje
        {
            get
            {
                ImagenSistema MensajeSend = new ImagenSistema();
                // Unlike the other image messages, a failure here is only logged. The method still
                // serializes and returns one message, with IDImagen set and Hash or Img left unset
                // if their calls threw.
                try
                {
                    MensajeSend.IDImagen = _IDImagen;
                    MensajeSend.Hash = _RepoImagenes.GetHash(_IDImagen, Imagenes.Dominio.Enum.TipoElementoImagen.Imagen_Sistema);
                    MensajeSend.Img = _RepoImagenes.GetContenidoImagen(_IDImagen);
                    // Reached only when both image calls succeed; otherwise IDImagenEnviada keeps
                    // its previous value, which starts at 0.
                    this.IDImagenEnviada = _IDImagen;
                }
                catch (Exception ex)
                {
                    _LogEventos.MensajeExcepcion("", "", "Error al enviar a la consola la imagen de sistema", "0x000C90", ex);
                }

                List<string> mensajesRet = new List<string>();
                mensajesRet.Add(MensajeSend.Serializar());

                return mensajesRet;
            }
        }

        private int _IDImagen = 0;

        #region Constructors
        public MensajeImagenSistema(InterfacesServicio repo, int idImagen)
        {
            this._Repo = repo;
            this._IDImagen = idImagen;
        }
        #endregion
    }
}
