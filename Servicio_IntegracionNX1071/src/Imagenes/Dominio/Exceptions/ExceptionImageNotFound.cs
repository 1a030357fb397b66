/*
 * Exception for an image ID that is not found, either in the database or in the repository's
 * in-memory cache. Message is overridden so that the text always includes the stored ID.
 */
using System;

namespace Servicio_IntegracionNX1071.Imagenes.Dominio.Exceptions
{
    class ExceptionImageNotFound: Exception
    {
        #region Atributos
        private int _IDImagen = 0;
        #endregion

        #region Constructores
        public ExceptionImageNotFound(int idImagen)
        {
            _IDImagen = idImagen;
        }
        #endregion

        #region Propiedades
        public override string Message
        {
            get
            {
                return string.Format("No se ha podido encontrar la imagen con id {0}", _IDImagen);
            }
        }
        #endregion
    }
}
