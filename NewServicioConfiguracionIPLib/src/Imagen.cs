/*
 * Holds one picture with its role and identifier. Assigning Contenido fits the picture into
 * 800x480, keeps its proportions and stores the JPEG bytes in Buffer, which ImagenToString renders
 * as hex.
 */
using System.Drawing;

namespace NewServicioConfiguracionIPLib
{
    public class Imagen
    {
        public enum TipoFuncionalidadImagen
        {
            Salvapantallas = 0,
            ImagenPrincipal = 1
        }
        #region Variables
        private TipoFuncionalidadImagen _Funcionalidad;

        public TipoFuncionalidadImagen Funcionalidad
        {
            get { return _Funcionalidad; }
            set { _Funcionalidad = value; }
        }

        public int Identificador;
        /// <summary>
        /// Write-only. Null empties Buffer and zeroes the stored size, and any other picture is
        /// re-encoded at once.
        /// </summary>
        public System.Drawing.Image Contenido
        {
            set
            {
                if (value == null)
                {
                    Buffer = new byte[0];
                    _DimImagenX = 0;
                    _DimImagenY = 0;
                    return;
                }

                RecalcularDimImagen(value, out _DimImagenX, out _DimImagenY);
                Buffer = GestorImagen.TransformarImagen(value, _DimImagenX, _DimImagenY, GestorImagen.TipoFormato.JPEG);
            }
        }
        public byte[] Buffer { get; set; }

        private int _DimImagenX;
        private int _DimImagenY;

        /// <summary>
        /// Gives uppercase hex with no separators, so bytes 0xFF, 0xD8 become "FFD8"; returns null
        /// while Buffer has never been set.
        /// </summary>
        public string ImagenToString()
        {
            if(Buffer == null)
                return null;

            return System.BitConverter.ToString(Buffer).Replace("-", "");
        }
        /// <summary>
        /// Starts from the full height of 480 and caps the width at 800: 600x600 becomes 480x480,
        /// while 2000x1000 would reach a width of 960, so it is capped to 800x400.
        /// </summary>
        private void RecalcularDimImagen(System.Drawing.Image imagen, out int dimX, out int dimY)
        {
            int x = imagen.Width;
            int y = imagen.Height;

            double ratio = ((double) x)/((double) y);

            dimY = DimMaxImagenY;
            dimX = (int) (dimY*ratio);

            if (dimX >= DimMaxImagenX)
            {
                dimX = DimMaxImagenX;
                dimY = (int)(dimX / ratio);
            }
        }

        private readonly int DimMaxImagenX = 800;
        private readonly int DimMaxImagenY = 480;
        #endregion

    }
}
