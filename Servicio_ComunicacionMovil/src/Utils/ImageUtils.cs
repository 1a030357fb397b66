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
            Bitmap b = new Bitmap(imagen);
            for (int x = 0; x < b.Width; x++)
                for (int y = 0; y < b.Height; y++)
                {
                    Color c = b.GetPixel(x, y);
                    b.SetPixel(x, y, Color.FromArgb(c.A, 255 - c.R, 255 - c.G, 255 - c.B));
                }
            return b;
        }

        /// <summary>The same bitmap with its white pixels made transparent.</summary>
        public static Bitmap ConvertWhiteToTransparent(this Bitmap b)
        {
            b.MakeTransparent(Color.White);
            return b;
        }
    }
}
