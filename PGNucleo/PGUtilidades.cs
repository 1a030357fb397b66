using System.Drawing;

namespace PGNucleo
{
    /// <summary>Helpers shared by the services.</summary>
    public static partial class PGUtilidades
    {
        /// <summary>A bitmap of that size with the image drawn to fill it; transparent when the image is null.</summary>
        public static Bitmap GenerarBitmapDeImagen(Image imagen, Size tamaño)
        {
            Bitmap bitmap = new Bitmap(tamaño.Width, tamaño.Height);
            if (imagen != null)
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                    g.DrawImage(imagen, 0, 0, tamaño.Width, tamaño.Height);
            }
            return bitmap;
        }
    }
}
