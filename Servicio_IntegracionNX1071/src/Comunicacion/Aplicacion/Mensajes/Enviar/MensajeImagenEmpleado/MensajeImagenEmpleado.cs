/*
 * Builds the message that sends an employee's image. Each read of Mensaje looks the employee up,
 * fetches the hash and content of the image it references and serializes them into one
 * ImagenEmpleado. Any failure on the way, including an employee without an image, is logged and
 * yields an empty list, so there is nothing to send. IDImagenEnviada records which image went out
 * and keeps its previous value when a read fails.
 */
using Servicio_IntegracionNX1071.Comunicacion.Dominio.Mensajes;
using Servicio_IntegracionNX1071.Imagenes.Dominio.Exceptions;
using Servicio_IntegracionNX1071.Shared;
using System;
using System.Collections.Generic;

namespace Servicio_IntegracionNX1071.Comunicacion.Aplicacion.Mensajes.Enviar.MensajeImagenEmpleado
{
    public class MensajeImagenEmpleado : MensajeAEnviar
    {
        private InterfacesServicio _Repo;

        private int _IDPersonal = 0;

        public int IDImagenEnviada { get; internal set; }

        //Repositorios de la aplicación
        private Imagenes.Dominio.IImagenesRepository _RepoImagenes => _Repo.RepoImagenes;
        /// <summary>
        /// Repositories and logger are read through _Repo on every access rather than captured in
        /// the constructor.
        /// </summary>
        private Empleados.Dominio.IEmpleadoRepository _RepoEmpleados => _Repo.RepoEmpleados;

        // Logger
        private Shared.Loggers.ILoggerEventos _LogEventos => _Repo.LogEventos;

        public override List<string> Mensaje
        {
            get
            {
                //Rellenamos el mensaje
                ImagenEmpleado MensajeSend = new ImagenEmpleado();
                try
                {
                    Empleados.Dominio.Empleado empl = _RepoEmpleados.Get(_IDPersonal);
                    MensajeSend.IDPersonal = _IDPersonal;
                    // A missing image id is turned into ExceptionImageNotFound so it takes the
                    // same log-and-return-empty path as repository errors.
                    if (empl.IDImagen == null)
                        throw new ExceptionImageNotFound(_IDPersonal);
                    MensajeSend.Hash = _RepoImagenes.GetHash(empl.IDImagen.Value, Imagenes.Dominio.Enum.TipoElementoImagen.Imagen_Empleado);
                    MensajeSend.Img = _RepoImagenes.GetContenidoImagen(empl.IDImagen.Value);

                    IDImagenEnviada = empl.IDImagen ?? 0;
                }
                catch (Exception ex)
                {
                    _LogEventos.MensajeExcepcion("", "", $"Error al enviar a la consola la imagen del motivo {_IDPersonal}", "0x000C90", ex);
                    return new List<string>();
                }

                List<string> mensajesRet = new List<string>();
                mensajesRet.Add(MensajeSend.Serializar());

                return mensajesRet;
            }
        }

        #region Constructors
        public MensajeImagenEmpleado(InterfacesServicio repo, int idEmpleado)
        {
            this._Repo = repo;
            this._IDPersonal = idEmpleado;
        }
        #endregion
    }
}
