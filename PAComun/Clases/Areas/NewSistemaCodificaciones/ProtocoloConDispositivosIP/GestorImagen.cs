using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace PAComun.Clases.Areas.NewSistemaCodificaciones.ProtocoloConDispositivosIP.Imagenes
{
    /// <summary>Turns a picture into the bytes that an IP device (console, terminal) shows: JPEG, or raw 32-bit pixels.</summary>
    public static class GestorImagen
    {
        public enum TipoFormato
        {
            Monocromo = 0,
            EscalaGrisesFondoBlanco = 1,
            RGB565 = 2,
            ARGB1555 = 3,
            JPEG = 4,
            EscalaGrisesFondoNegro = 5,
            RGBA32 = 6,
            ARGB32 = 7,
            Formato_Jpg = JPEG
        }

        /// <summary>Scales the picture to dimX x dimY and codes it; RGBA32/ARGB32 give 4 bytes a pixel, row by row.</summary>
        public static byte[] TransformarImagen(this Image imagen, int dimX, int dimY, TipoFormato formato)
        {
            using (Bitmap bmp = new Bitmap(imagen, System.Math.Max(1, dimX), System.Math.Max(1, dimY)))
            {
                if (formato != TipoFormato.RGBA32 && formato != TipoFormato.ARGB32)
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        bmp.Save(ms, ImageFormat.Jpeg);
                        return ms.ToArray();
                    }
                }
                byte[] buffer = new byte[bmp.Width * bmp.Height * 4];
                int i = 0;
                for (int y = 0; y < bmp.Height; y++)
                    for (int x = 0; x < bmp.Width; x++)
                    {
                        Color c = bmp.GetPixel(x, y);
                        byte[] pixel = formato == TipoFormato.RGBA32 ? new[] { c.R, c.G, c.B, c.A } : new[] { c.A, c.R, c.G, c.B };
                        pixel.CopyTo(buffer, i);
                        i += 4;
                    }
                return buffer;
            }
        }
    }
}
