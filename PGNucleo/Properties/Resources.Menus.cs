/*
 * Supplies the 16x16 menu and message bitmaps; each getter creates a new Bitmap on every read, so
 * two reads never share an image and whoever takes one owns it.
 */
using System.Drawing;

namespace PGNucleo.Properties
{
    public partial class Resources
    {
        /// <summary>Icons of the services' context menus (blank placeholders).</summary>
        public static Bitmap BotonEliminar => new Bitmap(16, 16);

        public static Bitmap PGMessageBox_Aviso => new Bitmap(16, 16);

        public static Bitmap Editar => new Bitmap(16, 16);

        public static Bitmap BotonNuevo => new Bitmap(16, 16);

        public static Bitmap PGMessageBox_Info => new Bitmap(16, 16);

        public static Bitmap PGMessageBox_Error => new Bitmap(16, 16);

        public static Bitmap Asignar => new Bitmap(16, 16);

        public static Bitmap Actualizar => new Bitmap(16, 16);

        public static Bitmap Iteracion => new Bitmap(16, 16);
    }
}
