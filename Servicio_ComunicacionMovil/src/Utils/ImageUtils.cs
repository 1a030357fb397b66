using System.Drawing;
using PGNucleo;

namespace Servicio_ComunicacionMovil.Utils
{
    /// <summary>Image helpers for the reasons' icons sent to the app.</summary>
    public static class ImageUtils
    {
        public static Bitmap GenerarBitmapDeImagen(this Image imagen, Size tamaño)
        {
            return PGUtilidades.GenerarBitmapDeImagen(imagen, tamaño);
        }

        /// <summary>A copy with each colour inverted (alpha kept).</summary>
        public static Bitmap InvertImageColors(this Image imagen)
        {
            Bitmap copia = new Bitmap(imagen);
            for (int x = 0; x < copia.Width; x++)
                for (int y = 0; y < copia.Height; y++)
                {
                    Color color = copia.GetPixel(x, y);
                    copia.SetPixel(x, y, Color.FromArgb(color.A, 255 - color.R, 255 - color.G, 255 - color.B));
                }
            return copia;
        }

        /// <summary>The same bitmap with its white pixels made transparent.</summary>
        public static Bitmap ConvertWhiteToTransparent(this Bitmap b)
        {
            b.MakeTransparent(Color.White);
            return b;
        }
    }
}
