/*
 * Converts a picture into a byte buffer for a display. The picture may first be scaled to fit a
 * target box. It is then either encoded as JPEG or given a 17-byte header and written pixel by
 * pixel, rows top to bottom and pixels left to right. The Image and ratio overloads only wrap the
 * picture in a new Bitmap or compute a target size before reaching the main TransformarImagen.
 */
using System.Collections.Generic;
using System.Drawing;

namespace NewServicioConfiguracionIPLib
{
    public class GestorImagen
    {
        public enum TipoFormato
        {
            Monocromo = 0,
            EscalaGrisesFondoBlanco = 1,
            RGB565 = 2,
            ARGB1555 = 3,
            JPEG = 4,
            EscalaGrisesFondoNegro = 5
        }

        /// <summary>
        /// Uses the smaller of the two scale factors so the aspect ratio is kept. It writes the
        /// final size back through the ref parameters so the caller's header matches the pixels: a
        /// 400x300 image in a 200x200 box gives factors 0.5 and 0.667, so the result is 200x150.
        /// </summary>
        static private Bitmap EscalarImagen(Bitmap imagen, ref int dimX, ref int dimY)
        {
            double relacionX = (double)dimX / (double)imagen.Width;
            double relacionY = (double) dimY / (double)imagen.Height;

            double relacion = System.Math.Min(relacionX, relacionY);
            dimX = (int)(imagen.Width * relacion);
            dimY = (int) (imagen.Height * relacion);

            Bitmap transformada = new Bitmap(dimX, dimY);

            Graphics.FromImage(transformada).DrawImage(imagen, 0, 0, dimX, dimY);

            return transformada;
        }
        /// <summary>
        /// Keeps the top 5 bits of red and blue and the top 6 of green, with red in the high bits,
        /// and stores the low byte first: pure red gives 0xF800, stored as 0x00, 0xF8.
        /// </summary>
        static private byte[] TransformarPixelRGB565(byte bRojo, byte bVerde, byte bAzul)
        {
            byte[] bufferResultado = new byte[2];

            ushort colorPixel = (ushort) (((bAzul & 0xF8) >> 3) | ((bVerde & 0xFC) << 3) | ((bRojo & 0xF8) << 8));

            bufferResultado[0] = (byte)(colorPixel & 0x00FF);
            bufferResultado[1] = (byte)(colorPixel >> 8);

            return bufferResultado;
        }
        /// <summary>
        /// Keeps 5 bits per colour and sets the top bit only when alpha is above 128, storing the
        /// low byte first: opaque red gives 0xFC00, stored as 0x00, 0xFC, while alpha of exactly
        /// 128 leaves the top bit clear.
        /// </summary>
        static private byte[] TransformarPixelARGB1555(byte bRojo, byte bVerde, byte bAzul, byte bAlpha)
        {
            byte[] bufferResultado = new byte[2];

            ushort colorPixel = (ushort) ( ((bAzul & 0xF8) >> 3) |
                                ((bVerde & 0xF8) << 2) | ((bRojo & 0xF8) << 7) |
                                (bAlpha > 128 ? 1 << 15 : 0));

            bufferResultado[0] = (byte)(colorPixel & 0x00FF);
            bufferResultado[1] = (byte)(colorPixel >> 8);

            return bufferResultado;
        }
        /// <summary>
        /// True marks a dark pixel: an integer average of 127 gives true and 128 gives false.
        /// </summary>
        static private bool TransformarPixelMonoCromo(byte bRojo, byte bVerde, byte bAzul)
        {
            return 128 > ((bRojo + bVerde + bAzul) / 3) ? true : false;
        }
        static private byte TransformarPixelEscalaGrises(byte bRojo, byte bVerde, byte bAzul)
        {
            return (byte)((bRojo + bVerde + bAzul)/3);
        }
        /// <summary>
        /// Inverts the average and scales it by alpha: opaque black gives 255, opaque white gives
        /// 0, and a fully transparent pixel gives 0 whatever its colour.
        /// </summary>
        static private byte TransformarPixelEscalaGrisesConFondoBlanco(byte bRojo, byte bVerde, byte bAzul, byte alfa)
        {
            return (byte) ((((255 - (bRojo + bVerde + bAzul)/3))*alfa)/255.0);
        }
        /// <summary>
        /// Scales the average by alpha and truncates it: grey 200 at alpha 128 gives 25600/255,
        /// about 100.4, so 100.
        /// </summary>
        static private byte TransformarPixelEscalaGrisesConFondoNegro(byte bRojo, byte bVerde, byte bAzul, byte alfa)
        {
            return (byte)((((bRojo + bVerde + bAzul) / 3)*alfa) / 255.0);
        }
        /// <summary>
        /// Handles only the two 16-bit formats and returns null for any other, so callers must
        /// filter first, as TransformarImagen does.
        /// </summary>
        static private byte[] TransformarPixel(Color color, TipoFormato formato)
        {
            if(formato == TipoFormato.RGB565)
                return TransformarPixelRGB565(color.R, color.G, color.B);
            else if(formato == TipoFormato.ARGB1555)
                return TransformarPixelARGB1555(color.R, color.G, color.B, color.A);
            
            return null;
        }
        /// <summary>
        /// Width goes in bytes 4-5 and height in bytes 6-7 as 16-bit values in BitConverter's
        /// machine byte order. The last byte carries a per-format code and stays 0 for any format
        /// without a branch.
        /// </summary>
        static private byte[] GenerarCabecera(int dimX, int dimY, TipoFormato formato)
        {
            byte[] cabecera = new byte[17];

            cabecera[0] = 0x11;
            cabecera[1] = 0x00;
            cabecera[2] = 0x00;
            cabecera[3] = 0x00;

            byte[] auxiliar;

            auxiliar = System.BitConverter.GetBytes((ushort)dimX);
            cabecera[4] = auxiliar[0];
            cabecera[5] = auxiliar[1];

            auxiliar = System.BitConverter.GetBytes((ushort)dimY);
            cabecera[6] = auxiliar[0];
            cabecera[7] = auxiliar[1];

            cabecera[8] = 0x00;
            cabecera[9] = 0x00;
            cabecera[10] = 0x00;
            cabecera[11] = 0x00;
            cabecera[12] = 0x00;
            cabecera[13] = 0x00;
            cabecera[14] = 0x00;
            cabecera[15] = 0x00;

            if (formato == TipoFormato.RGB565)
                cabecera[16] = 0x87;
            else if (formato == TipoFormato.Monocromo)
                cabecera[16] = 0x01;
            else if(formato == TipoFormato.EscalaGrisesFondoBlanco)
                cabecera[16] = 0x83;
            else if(formato == TipoFormato.ARGB1555)
                cabecera[16] = 0x80;
            

            return cabecera;
        }
        static private byte[] GetImagenJPEG(Bitmap imagen)
        {
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            imagen.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);

            return ms.ToArray();
        }

        #region TransformarImagen
        static public byte[] TransformarImagen(Bitmap imagen, int dimX, int dimY, TipoFormato formato)
        {
            List<byte> bufferResul = new List<byte>();
            
            // Scales only when both target sizes are nonzero; otherwise the original bitmap is
            // used as it is.
            Bitmap imgEscalada = imagen;
            if (dimX != 0 && dimY != 0)
                imgEscalada = EscalarImagen(imagen, ref dimX, ref dimY);

            // JPEG output is the encoded file alone, with no header.
            if (formato == TipoFormato.JPEG)
                return GetImagenJPEG(imgEscalada); 

            bufferResul.AddRange(GenerarCabecera(dimX == 0 ? imagen.Width : dimX, dimY == 0 ? imagen.Height : dimY, formato));
            for (int fila = 0; fila < imgEscalada.Height; fila++)
            {
                // Collects monochrome bits most significant first and is reset for each row, so
                // every row starts on a fresh byte.
                byte tempBit = 0;

                for (int columna = 0; columna < imgEscalada.Width; columna++)
                {
                    Color pixel = imgEscalada.GetPixel(columna, fila);

                    if ((formato == TipoFormato.RGB565) || (formato == TipoFormato.ARGB1555))
                        bufferResul.AddRange(TransformarPixel(pixel, formato));

                    if(formato == TipoFormato.EscalaGrisesFondoBlanco)
                        bufferResul.Add(TransformarPixelEscalaGrisesConFondoBlanco(pixel.R, pixel.G, pixel.B, pixel.A));

                    if(formato == TipoFormato.EscalaGrisesFondoNegro)
                        bufferResul.Add(TransformarPixelEscalaGrisesConFondoNegro(pixel.R, pixel.G, pixel.B, pixel.A));

                    if (formato == TipoFormato.Monocromo)
                    { 
                        bool pixelBN = TransformarPixelMonoCromo(pixel.R, pixel.G, pixel.B);

                        tempBit = (byte)((tempBit << 1) | (byte)(pixelBN ? 0x01 : 0x00));

                        if((columna %8) == 7)
                        {  bufferResul.Add(tempBit);
                           tempBit = 0;
                        }
                    }
                }

                // Pads a partial last byte with zero bits on the right: in a 10-pixel row the two
                // leftover bits are shifted left by 6, so each row takes 2 bytes.
                if ((formato == TipoFormato.Monocromo) && ((imgEscalada.Width % 8) != 0))
                {
                    tempBit <<= (8 - (imgEscalada.Width % 8));
                    bufferResul.Add(tempBit);
                }
            }

            return bufferResul.ToArray();
        }
        /// <summary>
        /// Truncates each scaled side to an integer, so 640x480 at 0.5 becomes 320x240; a ratio
        /// that gives 0 on either side skips scaling.
        /// </summary>
        static public byte[] TransformarImagen(Bitmap imagen, double ratio, TipoFormato formato)
        {
            int x = (int) (imagen.Width*ratio);
            int y = (int)(imagen.Height*ratio);

            return TransformarImagen(imagen, x, y, formato);
        }
        static public byte[] TransformarImagen(Image imagen, int dimX, int dimY, TipoFormato formato)
        {
            return TransformarImagen(new Bitmap(imagen), dimX, dimY, formato);
        }
        static public byte[] TransformarImagen(Image imagen, double ratio, TipoFormato formato)
        {
            return TransformarImagen(new Bitmap(imagen), ratio, formato);
        }

        #endregion
    }
}
