/*
 * Turns the bytes of a PAC_Imagen into an Image. A missing row, a missing column or empty data all
 * give null.
 */
using System.Drawing;
using System.IO;
using BD;

namespace PAComun
{
    public static partial class ExtensionBD
    {
        /// <summary>The picture that a PAC_Imagens row keeps, or null.</summary>
        public static Image LeerImagen(this PAC_Imagen imagen)
        {
            byte[] datos = imagen?.Imagen?.ToArray();
            if (datos == null || datos.Length == 0) return null;
            using (MemoryStream ms = new MemoryStream(datos))
                return new Bitmap(Image.FromStream(ms));
        }
    }
}
