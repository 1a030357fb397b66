/*
 * Builds the message that sends a coding reason's image. Each read of Mensaje fetches the
 * MotivoCodificacion, then the hash and content of its image, and serializes them as one
 * ImagenMotivo with the reason id. If the reason has no image or any call throws, the error is
 * logged and an empty list is returned. IDImagenEnviada is set only after both image reads
 * succeed.
 */
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using Servicio_IntegracionNX1071.Imagenes.Dominio.Exceptions;
using Servicio_IntegracionNX1071.MotivosCodificacion.Dominio;
using Servicio_IntegracionNX1071.Shared;
using System;
using System.Collections.Generic;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeImagenMotivo
{
    public class MensajeImagenMotivo : MensajeAEnviar
    {
        private InterfacesServicio _Repo;

        private int _IDMotivo = 0;

        public int IDImagenEnviada { get; internal set; }

        //Repositorios de la aplicación
        private Imagenes.Dominio.IImagenesRepository _RepoImagenes => _Repo.RepoImagenes;
        private IMotivosRepository _RepoMotivos => _Repo.RepoMotivos;

        // Logger
        private Shared.Loggers.ILoggerEventos _LogEventos => _Repo.LogEventos;

        public override List<string> Mensaje
        {
            get
            {
                //Rellenamos el mensaje
                ImagenMotivo MensajeSend = new ImagenMotivo();
                try
                {
                    MotivoCodificacion Motivo = _RepoMotivos.Get(_IDMotivo);
                    MensajeSend.IDMotivo = _IDMotivo;
                    if (Motivo.IDImagen == null)
                        throw new ExceptionImageNotFound(_IDMotivo);
                    // The hash is requested with the Imagen_Motivo element type, while the content
                    // is fetched by image id alone.
                    MensajeSend.Hash = _RepoImagenes.GetHash(Motivo.IDImagen.Value, Imagenes.Dominio.Enum.TipoElementoImagen.Imagen_Motivo);
                    MensajeSend.Img = _RepoImagenes.GetContenidoImagen(Motivo.IDImagen.Value);

                    // Set last, so a failure in either image call leaves the previous
                    // IDImagenEnviada untouched.
                    IDImagenEnviada = Motivo.IDImagen ?? 0;
                }
                catch (Exception ex)
                {
                    _LogEventos.MensajeExcepcion("", "", $"Error al enviar a la consola la imagen del motivo {_IDMotivo}", "0x000C90", ex);
                    return new List<string>();
                }

                List<string> mensajesRet = new List<string>();
                mensajesRet.Add(MensajeSend.Serializar());

                return mensajesRet;
            }
        }

        #region Constructors
        public MensajeImagenMotivo(InterfacesServicio repo, int idMotivo)
        {
            this._Repo = repo;
            this._IDMotivo = idMotivo;
        }
        #endregion
    }
}
