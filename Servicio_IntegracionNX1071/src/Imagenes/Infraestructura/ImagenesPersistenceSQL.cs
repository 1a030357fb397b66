/*
 * Loads images from the database and turns them into Imagen objects ready for a console. It also
 * reads the configured client-screen and screensaver image IDs. Get reads the PAC_Imagen row and
 * takes the CodigoImagen of the first linked SBA_TipoMotivoAccion, if there is one.
 * TransformarImagenParaEnviarAConsola then chooses a bounding box and a pixel format from the
 * optional ConfiguracionImagen. SetContenido scales the decoded picture to fit that box and
 * converts it into a byte buffer. The two ID lookups read the core configuration from the database
 * on every call and return at most one ID each.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using BD;
using PAComun;
using static PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.Imagenes.GestorImagen;
using Servicio_IntegracionNX1071.Imagenes.Dominio;
using Servicio_IntegracionNX1071.Imagenes.Dominio.DTO;
using Servicio_IntegracionNX1071.Imagenes.Dominio.Enum;
using Servicio_IntegracionNX1071.Imagenes.Dominio.Exceptions;
using Servicio_IntegracionNX1071.Shared.Loggers;

namespace Servicio_IntegracionNX1071.Imagenes.Infraestructura
{
    class ImagenesPersistenceSQL: IImagenesPersistence
    {

        #region Atributos
        private ILoggerEventos _LogEventos;
        #endregion

        #region Constructores
        public ImagenesPersistenceSQL(ILoggerEventos logEventos) 
        {
            _LogEventos = logEventos;
        }
        #endregion
        #region Operaciones
        public Imagen Get(int idImagen, ConfiguracionImagen configImagen)
        {
            PAC_Imagen imagenBD = null;
            using (var context = new BDDataContext())
            {
                try
                {
                    // A query failure is only logged. imagenBD stays null, so the caller gets
                    // ExceptionImageNotFound instead of the database error.
                    imagenBD = context.PAC_Imagens.FirstOrDefault(x => x.ID == idImagen);
                }
                catch (Exception e) 
                {
                    _LogEventos.MensajeExcepcion("", "", String.Format("Error al leer de la BD la imagen con ID {0}", idImagen), "0x000D92", e);
                }
                if (imagenBD == null)
                    throw new ExceptionImageNotFound(idImagen);
                int? idImagenNX0389 = null;
                // The first linked motive's code becomes IDNX0389. With no linked rows it stays
                // null, and a PNG then keeps the RGBA32 format.
                if (imagenBD.SBA_TipoMotivoAccions.Count > 0)
                    idImagenNX0389 = imagenBD.SBA_TipoMotivoAccions.FirstOrDefault()?.CodigoImagen;
                return TransformarImagenParaEnviarAConsola(imagenBD, configImagen, idImagenNX0389);
            }
        }

        public List<int> GetImagenesPantallaCliente()
        {
            var result = new List<int>();
            var config = PGNucleo.PGConfiguracionNucleo.DeBD();
            // A null or zero ID means that no image is configured, so the list comes back empty.
            if ((config.IDImagenFondoPantallaCentro ?? 0) != 0)
                result.Add(config.IDImagenFondoPantallaCentro.Value);
            return result;
        }

        public List<int> GetImagenesSalvaPantallas()
        {
            var result = new List<int>();
            var config = PGNucleo.PGConfiguracionNucleo.DeBD();
            if ((config.IDImagenSalvaPantallaCentro ?? 0) != 0)
                result.Add(config.IDImagenSalvaPantallaCentro.Value);
            return result;
        }
        #endregion

        #region Métodos Auxiliares
        private Imagen TransformarImagenParaEnviarAConsola(PAC_Imagen imagenBD, ConfiguracionImagen configImagen, int? idImagenNX0389)
        {
            Imagen imagen = new Imagen();
            TipoFormato formatoImagen = TipoFormato.RGBA32;
            imagen.IDNX0389 = idImagenNX0389;
            imagen.IdImagen = imagenBD.ID;
            // Without a configuration, the defaults apply whatever the stored format is: an
            // 800x480 box and RGBA32.
            if (configImagen != null)
            {
                imagen.DimMaxImagenX = configImagen.Anchura;
                imagen.DimMaxImagenY = configImagen.Altura;
                TipoImagen tipoImagen = GetTipoImagenFromBD(imagenBD);
                formatoImagen = ConvertirTipoFormato(tipoImagen, imagen.IDNX0389);
            }
            SetContenido(imagen, imagenBD.LeerImagen(), formatoImagen);
            return imagen;
        }

        /// <summary>
        /// Maps the stored format text to TipoImagen. WMF is treated as EMF, and any unknown or
        /// null text falls back to Jpg.
        /// </summary>
        private TipoImagen GetTipoImagenFromBD(PAC_Imagen i)
        {
            switch (i.Formato)
            {
                case "JPG":
                    return TipoImagen.Jpg;
                case "BMP":
                    return TipoImagen.Bitmap;
                case "PNG":
                    return TipoImagen.Png;
                case "EMF":
                case "WMF":
                    return TipoImagen.Emf;
                default:
                    return TipoImagen.Jpg;
            }
        }

        /// <summary>
        /// Only a PNG with a linked motive code gets ARGB32. JPG, bitmap, EMF and a PNG without a
        /// code all get RGBA32.
        /// </summary>
        private TipoFormato ConvertirTipoFormato(TipoImagen tipo, int? idMotivoParaNX0389)
        {
            if (tipo == TipoImagen.Jpg)
                return TipoFormato.RGBA32;
            else if (tipo == TipoImagen.Png)
            {
                if (idMotivoParaNX0389.HasValue)
                    return TipoFormato.ARGB32;
                else
                    return TipoFormato.RGBA32;
            }
            else
                return TipoFormato.RGBA32;

        }

        private void SetContenido(Imagen imagen, System.Drawing.Image imagenBD, TipoFormato tipoFormato)
        {
            int anchura = 0;
            int altura = 0;
            // When LeerImagen returns null, the image gets an empty buffer in RGBA32 rather than a
            // null buffer. Later hashing and hex conversion then work on zero bytes instead of
            // taking their null branches.
            if (imagenBD == null)
            {
                imagen.Buffer = new byte[] { };
                imagen.Formato = TipoFormato.RGBA32;
            }
            else
            {
                RecalcularDimImagen(imagenBD, imagen.DimMaxImagenX, imagen.DimMaxImagenY, out anchura, out altura);
                imagen.Buffer = imagenBD.TransformarImagen( anchura, altura, tipoFormato);
                imagen.Formato = tipoFormato;
            }
        }

        /// <summary>
        /// Fits the picture inside the box and keeps its aspect ratio. It first uses the full
        /// height and derives the width; only if that width reaches or exceeds the maximum does it
        /// use the full width and derive the height. Casts truncate. Example: 1600x900 in 800x480
        /// gives a factor of 1.777…, a width of 853 (which is &gt;= 800), and so 800x450. 400x800
        /// gives 240x480. Smaller pictures are scaled up as well: 100x50 becomes 800x400.
        /// </summary>
        private void RecalcularDimImagen(System.Drawing.Image imagen, int maxAnchura, int maxAltura, out int anchura, out int altura)
        {
            int anchuraOriginal = imagen.Width;
            int alturaOriginal = imagen.Height;
            double factor = ((double)anchuraOriginal / (double)alturaOriginal);

            altura = maxAltura;
            anchura = (int)(altura * factor);
            if (anchura >= maxAnchura)
            {
                anchura = maxAnchura;
                altura = (int)(anchura / factor);
            }

        }
        #endregion
    }
}
