/*
 * Holds an image as converted bytes, scaled to fit inside a maximum box while keeping its aspect
 * ratio. Setting Imagen computes the target size, stores it and converts the image. The EsIgual
 * overloads compare buffers byte by byte, and the Image overload reuses the size stored by the
 * last such assignment.
 */
using PGNucleo;
using System.Drawing;

namespace NewServicioConfiguracionIPLib.ObjetosConfiguracionTerminal.ConfiguracionMotivos
{
    public class ImagenMotivoCodificacion
    {
        public byte[] BufferImagen { get; set; }
        private int _DimImagenX;
        private int _DimImagenY;
        public int DimMaxImagenX { get; set; }
        public int DimMaxImagenY { get; set; }
        public int FormatoImagen { get; set; }

        /// <summary>
        /// Starts with an empty buffer rather than null and a 50 by 50 limit; FormatoImagen 0 is
        /// cast to the converter's format type.
        /// </summary>
        public ImagenMotivoCodificacion()
        {
            BufferImagen = new byte[0];
            DimMaxImagenX = 50;
            DimMaxImagenY = 50;
            FormatoImagen = 0;
        }

        /// <summary>
        /// Fits the image to the height limit first, then shrinks it to the width limit if that is
        /// exceeded. Example: 200 by 100 gives a ratio of 2.0, height 50 and width 100; 100 exceeds
        /// 50, so the result is 50 by 25. The int casts drop fractions.
        /// </summary>
        private void RecalcularDimImagen(Image imagen, out int dimX, out int dimY)
        {
            int dimImagenX = imagen.Width;
            int dimImagenY = imagen.Height;
            double proporcionImagen = (double)dimImagenX / (double)dimImagenY;
            //Establezco la nueva Y;
            dimY = DimMaxImagenY;
            dimX = (int)((double)dimY * proporcionImagen);
            if (dimX > DimMaxImagenX)
            {
                dimX = DimMaxImagenX;
                dimY = (int)((double)dimX / proporcionImagen);
            }
        }

        /// <summary>
        /// Null resets the object to an empty buffer and zero dimensions; otherwise the computed
        /// dimensions are kept for later EsIgual(Image) calls.
        /// </summary>
        public Image Imagen
        {
            set
            {
                if (value == null)
                {
                    BufferImagen = new byte[0];
                    _DimImagenX = 0;
                    _DimImagenY = 0;
                    return;
                }
                RecalcularDimImagen(value, out _DimImagenX, out _DimImagenY);
                BufferImagen = GestorImagen.TransformarImagen(value, _DimImagenX, _DimImagenY, (GestorImagen.TipoFormato)FormatoImagen);
            }
        }

        /// <summary>
        /// Two null buffers are equal and one null buffer is not, so an empty buffer differs from
        /// null.
        /// </summary>
        public bool EsIgual(byte[] newImagen)
        {
            if (BufferImagen == null && newImagen == null) return true;
            if (BufferImagen == null && newImagen != null) return false;
            if (BufferImagen != null && newImagen == null) return false;
            if (BufferImagen.Length != newImagen.Length) return false;
            for (int i = 0; i < BufferImagen.Length; i++)
            {
                if (BufferImagen[i] != newImagen[i]) return false;
            }
            return true;
        }
        /// <summary>
        /// Converts with the dimensions from the last Imagen assignment, not those of the passed
        /// image; they stay 0 if only BufferImagen was ever set.
        /// </summary>
        public bool EsIgual(Image imagen)
        {
            byte[] newImagen = GestorImagen.TransformarImagen(imagen, _DimImagenX, _DimImagenY, (GestorImagen.TipoFormato)FormatoImagen);
            return EsIgual(newImagen);
        }
        /// <summary>
        /// Returns false when exactly one side is missing (the other object or this buffer), then
        /// compares the two buffers.
        /// </summary>
        public bool EsIgual(ImagenMotivoCodificacion imagen)
        {
            if (imagen == null && BufferImagen != null) return false;
            if (imagen != null && BufferImagen == null) return false;
            return EsIgual(imagen.BufferImagen);
        }

    }
}
