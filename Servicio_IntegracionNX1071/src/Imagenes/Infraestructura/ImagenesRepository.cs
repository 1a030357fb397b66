using System;
using System.Collections.Generic;
using System.Linq;

using static PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.Imagenes.GestorImagen;
using Servicio_IntegracionNX1071.Imagenes.Dominio;
using Servicio_IntegracionNX1071.Imagenes.Dominio.DTO;
using Servicio_IntegracionNX1071.Imagenes.Dominio.Enum;
using Servicio_IntegracionNX1071.Imagenes.Dominio.Exceptions;
using Servicio_IntegracionNX1071.Shared.Loggers;

namespace Servicio_IntegracionNX1071.Imagenes.Infraestructura
{
    /// <summary>
    /// Keeps an in-memory cache of converted images found by ID, backed by IImagenesPersistence. A
    /// map from element type to configuration decides how each image is scaled and formatted when
    /// it is loaded. GetHash is the only operation that loads: it reloads the image using the
    /// configuration for the requested type and then hashes it. GetFormato and GetContenidoImagen
    /// only read the cache, so they throw ExceptionImageNotFound unless GetHash has already run for
    /// that ID. Code that touches the list locks on the list itself.
    /// </summary>
    public class ImagenesRepository : IImagenesRepository
    {
        #region Atributos
        private IImagenesPersistence _RepoPersistence;
        private List<Imagen> _Repo = new List<Imagen>();
        /// <summary>
        /// Each Set method overwrites the entry for its type. A type with no entry loads with the
        /// persistence defaults.
        /// </summary>
        private Dictionary<TipoElementoImagen, ConfiguracionImagen> ConfiguracionesImagenes = new Dictionary<TipoElementoImagen, ConfiguracionImagen>();
        private ILoggerEventos _LogEventos;
        private IHash _Hash;
        #endregion

        #region Constructores
        public ImagenesRepository(IImagenesPersistence repoPersistence, IHash hash, ILoggerEventos logEventos)
        {
            _Hash = hash;
            _LogEventos = logEventos;
            _RepoPersistence = repoPersistence;
        }
        #endregion

        #region Operaciones
        public void SetFormatoImagenSistema(ConfiguracionImagen config)
        {
            ConfiguracionesImagenes[TipoElementoImagen.Imagen_Sistema] = config;
        }

        public void SetFormatoImagenMotivo(ConfiguracionImagen config)
        {
            ConfiguracionesImagenes[TipoElementoImagen.Imagen_Motivo] = config;
        }

        public void SetFormatoImagenEmpleado(ConfiguracionImagen config)
        {
            ConfiguracionesImagenes[TipoElementoImagen.Imagen_Empleado] = config;
        }

        public void SetFormatoImagenPaciente(ConfiguracionImagen config)
        {
            ConfiguracionesImagenes[TipoElementoImagen.Imagen_Paciente] = config;
        }

        /// <summary>
        /// Not-found errors and other failures are logged under different codes, then rethrown
        /// unchanged.
        /// </summary>
        public string GetHash(int idImagen, TipoElementoImagen tipoImagen)
        {
            try
            {
                RefreshImagen(idImagen, tipoImagen);
                Imagen imagen = Get(idImagen);
                return imagen.GetHash(_Hash);
            }
            catch (ExceptionImageNotFound e)
            {
                _LogEventos.MensajeExcepcion("", "", String.Format("No se ha encontrado la imagen con ID {0}", idImagen), "0x003FFD", e);
                throw;
            }
            catch (Exception e)
            {
                _LogEventos.MensajeExcepcion("", "", String.Format("Error recuperando imagen con ID {0} de la BD. ", idImagen), "0x003FFC", e);
                throw;
            }

        }

        public TipoFormato GetFormato(int idImagen)
        {
            Imagen imagen = Get(idImagen);
            return imagen.Formato;
        }

        public string GetContenidoImagen(int idImagen)
        {
            Imagen imagen = Get(idImagen);
            return imagen.ImagenToString();
        }

        /// <summary>
        /// Any failure, including an ID that is not cached, is swallowed, so removing an absent
        /// image does nothing.
        /// </summary>
        public void RemoveImage(int idImagen)
        {
            try
            {
                Imagen imagen = Get(idImagen);
                lock (_Repo)
                {
                    _Repo.Remove(imagen);
                }
            }
            catch (Exception)
            { }
        }

        public List<int> GetIdImagenesPantallaCliente()
        {
            return _RepoPersistence.GetImagenesPantallaCliente();
        }

        public List<int> GetIdImagenesSalvaPantallas()
        {
            return _RepoPersistence.GetImagenesSalvaPantallas();
        }
        #endregion

        #region Métodos auxiliares
        /// <summary>
        /// Returns the first cached image with the ID. The lock covers only the search, and the
        /// not-found exception is thrown after the lock is released.
        /// </summary>
        private Imagen Get(int idImagen)
        {
            Imagen imagen = null;
            lock (_Repo)
            {
                imagen = _Repo.FirstOrDefault(x => x.IdImagen == idImagen);
            }
            if(imagen == null)
                throw new ExceptionImageNotFound(idImagen);
            return imagen;

        }

        /// <summary>
        /// Removes any cached copy before loading a fresh one, so the next Get finds the newly
        /// loaded image. If the persistence Get throws, the old copy is already gone and nothing is
        /// added in its place.
        /// </summary>
        private void RefreshImagen(int idImagen, TipoElementoImagen tipoImagen)
        {
            Imagen imagenBorrar = null;
            Imagen imagenAdd;
            try
            {
                imagenBorrar = Get(idImagen);
                lock (_Repo)
                {
                    _Repo.Remove(imagenBorrar);
                }
            }
            catch (ExceptionImageNotFound)
            { }
            catch (Exception e)
            {
                _LogEventos.MensajeExcepcion("", "", String.Format("Error recuperando imagen con ID {0}", idImagen), "0x003FFF", e);
            }
            // A type with no stored configuration passes null, which makes persistence keep the
            // 800x480 box and RGBA32.
            imagenAdd = _RepoPersistence.Get(idImagen, ConfiguracionesImagenes.ContainsKey(tipoImagen) ? ConfiguracionesImagenes[tipoImagen]: null);
            lock (_Repo)
            {
                _Repo.Add(imagenAdd);
            }
        }
        #endregion
    }
}
